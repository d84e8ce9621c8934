/*
 * Checks how CGateCommand parses a reply and how CGateRspList keeps track of replies, using
 * hand-written reply strings and no connection. ReplyCommand is given a command id and a raw
 * reply. Its Parse then reads the reply code, builds the per-code line lists, builds the result
 * dictionary and strips the key headers.
 */
using SharpCGateCommunicator;
using Xunit;

namespace FrontEnd.Tests
{
    /// <summary>
    /// The reply handling every command rests on, through 005's classes without a server.
    /// </summary>
    public class CGateReplyRulesTests
    {
        /// <summary>
        /// Exposes the reply steps of CGateCommand; the reply is given up front instead of arriving
        /// from a server.
        /// </summary>
        private class ReplyCommand : CGateCommand
        {
            public ReplyCommand(ulong cmdId, string reply)
            {
                CmdID = cmdId;
                Rsp = new CGateRsp { CmdID = cmdId, RspString = reply };
            }

            /// <summary>
            /// seperator splits each line's key from its value, and everything up to and including
            /// header is cut from the front of each key; the test below passes "=" and ": ".
            /// </summary>
            public void Parse(string seperator, string header)
            {
                Rsp.Result.RspCode = FindRspCode(Rsp.RspString, CmdID);
                Rsp.RspDictList = GenerateRspDictList();
                MakeResultDict(seperator);
                StripRstDictKeyHeader(header);
            }
        }

        [Fact]
        public void FindRspCodeReadsTheLastLineOfThisCommand()
        {
            var cmd = new ReplyCommand(7, null);
            // The code, 200, comes from the last line of command 7, not from the 300 line before
            // it.
            Assert.Equal(200, cmd.FindRspCode("[7] 300-//HOME/254/56/1: level=0\r\n[7] 200 OK.", 7));
            // A reply for another id, a code that is not a number and a null reply all give -1.
            Assert.Equal(-1, cmd.FindRspCode("[8] 200 OK.", 7));
            Assert.Equal(-1, cmd.FindRspCode("[7] 2x0 OK.", 7));
            Assert.Equal(-1, cmd.FindRspCode(null, 7));
        }

        [Fact]
        public void RepliesAreGroupedByCodeAndTheirKeysStripped()
        {
            // The line ends mix "\r\n" and "\n", and one line belongs to command 13 and must be
            // left out.
            var cmd = new ReplyCommand(12, "[12] 300-//HOME/254/56/1: level=128\r\n[12] 300-//HOME/254/56/2: level=0\n" +
                                           "[13] 300-//HOME/254/56/3: level=9\r\n[12] 300 //HOME/254/202/1: level=255");
            cmd.Parse("=", ": ");

            // Both the "300-" continuation lines and the final "300 " line are grouped under 300,
            // with their "[12] 300-" or "[12] 300 " prefix removed.
            Assert.Equal(new[] { "//HOME/254/56/1: level=128", "//HOME/254/56/2: level=0", "//HOME/254/202/1: level=255" },
                         cmd.Rsp.GetRspStrList(300));
            // A code with no lines in the reply gives null.
            Assert.Null(cmd.Rsp.GetRspStrList(200));
            // Keys lose their object header; values of keys that meet are joined by ';'.
            Assert.Single(cmd.Rsp.Result.Dict);
            // For example, "//HOME/254/56/1: level=128" loses everything up to ": " and splits at
            // "=", so all three lines meet on the key "level".
            Assert.Equal("128;0;255", cmd.Rsp.Result.Dict["level"]);
        }

        [Fact]
        public void RspListFindsMarksAndRemovesByCommandId()
        {
            var list = new CGateRspList();
            var rsp = new CGateRsp { CmdID = 5, CmdRspStatus = RspStatus.WaitForRsp };
            list.Add(rsp);
            // Lines added by id are appended to the reply already registered for that id, joined
            // by "\r\n".
            list.Add(5, "[5] 300-a");
            list.Add(5, "[5] 200 OK.");
            // A line for id 6, which has no registered reply, is not kept.
            list.Add(6, "[6] 200 OK.");

            Assert.Equal("[5] 300-a\r\n[5] 200 OK.", list.FindRsp(5).RspString);
            // Adding lines does not mark a reply ready; MarkRspReady does.
            Assert.False(list.RspReady(5));
            list.MarkRspReady(5);
            Assert.True(list.RspReady(5));
            Assert.False(list.Contains(6));
            Assert.Null(list.FindRspCallback(6));

            list.Remove(5);
            Assert.False(list.Contains(5));
            Assert.Null(list.FindRsp(5));
        }
    }
}
