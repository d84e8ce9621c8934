/*
 * Runs SharpCGateCommunicator's CGateConnection against the CGateServer that CGateServerFixture
 * shares with the "CGate" collection, over the plain port and the TLS port. Each test opens a
 * connection through Connect and sends one command family. It checks the values in the success
 * reply's Dict, then the ErrorNo of one failing command, then disconnects. The timeout test runs
 * its own TcpListener thread to produce replies the fixture's server never sends. The last test
 * starts its own server on the fixed ports that AsynchronousClient dials.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using CGateStandIn;
using SharpCGateCommunicator;
using Xunit;

namespace FrontEnd.Tests
{
    /// <summary>
    /// SharpCGateCommunicator against the C-Gate stand-in: one test per command family, each with
    /// its success reply and one failure reply.
    /// </summary>
    [Collection("CGate")]
    public class CGateConnectionTests
    {
        /// <summary>
        /// xUnit injects this fixture once for the whole "CGate" collection, so tests in that
        /// collection do not run in parallel. It supplies both ports and the server whose Labels
        /// the label test reads back.
        /// </summary>
        private readonly CGateServerFixture fixture;

        public CGateConnectionTests(CGateServerFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// SecureSocket and the port follow the same flag, so a TLS connection always goes to
        /// TlsPort and a plain one to Port. Connect has already run when the object is returned,
        /// and each test calls Disconnect on it itself.
        /// </summary>
        private CGateConnection Connect(bool tls = false)
        {
            CGateConnection connection = new CGateConnection
            {
                IPAddrStr = "127.0.0.1",
                Port = tls ? fixture.TlsPort : fixture.Port,
                SecureSocket = tls
            };
            connection.Connect();
            return connection;
        }

        private static void AssertSucc(CGateRspResult result)
        {
            // GetErrorStr becomes the assertion message, so a failed command shows why it failed.
            Assert.True(result.Status == ResultStatus.Succ, result.GetErrorStr());
        }

        private static void AssertFailed(CGateRspResult result, string errorNo)
        {
            // A failure must carry both the expected ErrorNo and a non-empty ErrorString in the
            // reply's Dict.
            Assert.Equal(ResultStatus.Failed, result.Status);
            Assert.Equal(errorNo, result.Dict["ErrorNo"]);
            Assert.False(string.IsNullOrEmpty(result.Dict["ErrorString"]));
        }

        /// <summary>
        /// Runs once over the plain port and once over TLS.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task ConnectTagsTheSession_NoOpAndSessions(bool tls)
        {
            CGateConnection connection = Connect(tls);
            Assert.True(connection.Connected);
            AssertSucc(connection.NoOp());
            CGateRspResult sessions = connection.GetAllSessions();
            AssertSucc(sessions);
            // Connect leaves the session tagged "Toolkit-CSharp", and that tag appears among the
            // values of the session list.
            Assert.Contains("Toolkit-CSharp", sessions.Dict.Values);
            // An empty tag is refused with 400.
            AssertFailed(connection.TagSessionId(""), "400");
            connection.Disconnect();
            Assert.False(connection.Connected);
            // A send on the closed connection fails, and leaves the line free for the next one.
            for (int i = 0; i < 2; i++)
            {
                // Each send runs on a pool thread and races a 5 s delay: a hung send would let
                // WhenAny return the delay task and fail Assert.Same. The second pass shows that
                // the first failed send left nothing held that blocks the next one.
                Task send = Task.Run(() => connection.Send("[1] noop"));
                Assert.Same(send, await Task.WhenAny(send, Task.Delay(5000)));
                // The send ends faulted, with an exception, rather than returning quietly.
                Assert.True(send.IsFaulted);
            }
        }

        [Fact]
        public void ProjectCommands()
        {
            CGateConnection connection = Connect();
            AssertSucc(connection.ProjectLoad("HOME"));
            AssertSucc(connection.ProjectUse("HOME"));
            // Called without a name, ProjectUse reports the current project under the "project"
            // key.
            CGateRspResult current = connection.ProjectUse();
            AssertSucc(current);
            Assert.Equal("HOME", current.Dict["project"]);
            AssertSucc(connection.ProjectSave("HOME"));
            // A project the server does not have fails with 401.
            AssertFailed(connection.ProjectLoad("NOSUCH"), "401");
            connection.Disconnect();
        }

        [Fact]
        public void NetCommands()
        {
            CGateConnection connection = Connect();
            AssertSucc(connection.NetOpen("254"));
            // The ping reply is keyed by the unit's full object path, "//HOME/254/10", and holds
            // the unit type as its value.
            CGateRspResult ping = connection.NetPingu("HOME", "254/10");
            AssertSucc(ping);
            Assert.Equal("EDLT", ping.Dict["//HOME/254/10"]);
            // Opening network 99 fails with 401.
            AssertFailed(connection.NetOpen("99"), "401");
            connection.Disconnect();
        }

        [Fact]
        public void DbCommands_SetIsReadBack()
        {
            CGateConnection connection = Connect();
            // A get of a single field's path returns that field under its last path segment, here
            // "Type".
            Assert.Equal("EDLT", connection.DBGet("//HOME/254/p/10/Type").Dict["Type"]);
            AssertSucc(connection.DBAdd("//HOME/254/56/99"));
            AssertSucc(connection.DBSet("//HOME/254/56/99/TagName", "Shed light"));
            // A get of the group's own path returns all its fields, so the TagName set just above
            // can be read back from it.
            Assert.Equal("Shed light", connection.DBGet("//HOME/254/56/99").Dict["TagName"]);
            CGateRspResult xml = connection.DBGetXml("//HOME/254");
            AssertSucc(xml);
            // The XML text sits under the "XML" key; its root is the network element, with an
            // Address child and Group elements below it.
            XElement network = XElement.Parse(xml.Dict["XML"]);
            Assert.Equal("254", network.Element("Address").Value);
            Assert.Contains(network.Descendants("Group"), g => g.Element("TagName").Value == "Shed light");
            AssertSucc(connection.DBSave("HOME.xml"));
            // A group that was never added fails with 401.
            AssertFailed(connection.DBGet("//HOME/254/56/98"), "401");
            // Adding the same group a second time fails with 409.
            AssertFailed(connection.DBAdd("//HOME/254/56/99"), "409");
            connection.Disconnect();
        }

        [Fact]
        public void GetDoRamp_RampAsyncCallsBack()
        {
            CGateConnection connection = Connect();
            // Setting level 100 at once ("0s") gives the ramp below a known starting level.
            AssertSucc(connection.Ramp("//HOME/254/56/6", "100", "0s", false));
            Assert.Equal("100", connection.Get("//HOME/254/56/6", "level").Dict["level"]);
            CGateRspResult asyncResult = null;
            // The callback runs on another thread; the event hands its result back to the test,
            // and WaitOne caps the wait at 5 s, longer than the 4 s ramp.
            ManualResetEvent done = new ManualResetEvent(false);
            Assert.True(connection.RampAsync("//HOME/254/56/6", "50%", "4s", true, r =>
            {
                asyncResult = r;
                done.Set();
            }));
            Assert.True(done.WaitOne(5000));
            AssertSucc(asyncResult);
            // 50% of 255 is 127.5, and the level reads back as "128".
            Assert.Equal("128", connection.Get("//HOME/254/56/6").Dict["level"]);
            AssertSucc(connection.Do("//HOME/254/56/6", "off"));
            Assert.Equal("0", connection.Get("//HOME/254/56/6", "level").Dict["level"]);
            AssertFailed(connection.Get("//HOME/254/56/42", "level"), "401");
            // A level of 300, above 255, is refused with 406.
            AssertFailed(connection.Ramp("//HOME/254/56/6", "300", "0s", false), "406");
            AssertFailed(connection.Do("//HOME/254/56/42", "on"), "401");
            connection.Disconnect();
        }

        [Fact]
        public void PPCommands_LoadSetSaveWithProgress()
        {
            CGateConnection connection = Connect();
            // The locking, loading, saving and database read-back all use this one unit address.
            const string unit = "//HOME/254/p/21";
            AssertSucc(connection.PPLock("T1", unit));
            // PPLockList maps the lock name to the locked unit, and PPUnits maps the unit's type
            // name to its address.
            Assert.Equal(unit, connection.PPLockList().Dict["T1"]);
            Assert.Equal(unit, connection.PPUnits().Dict["Dimmer 6ch"]);
            // Session PT1 is started under lock T1 before any command names PT1.
            AssertSucc(connection.PPStart("PT1", "T1"));
            List<string> progress = new List<string>();
            // Progress arrives as strings through the callback, and the last one of a finished
            // load is "100".
            AssertSucc(connection.PPLoadAll("PT1", unit, p => progress.Add(p)));
            Assert.Equal("100", progress.Last());
            Assert.Equal("DIMAR6", connection.PPGet("PT1", "Type").Dict["Type"]);
            // The original PartName is kept so it can be written back after the save below.
            string partName = connection.PPGet("PT1", "PartName").Dict["PartName"];
            AssertSucc(connection.PPSet("PT1", "PartName", "HALL DIMMER"));
            progress.Clear();
            AssertSucc(connection.PPSave("PT1", unit, p => progress.Add(p)));
            Assert.Equal("100", progress.Last());
            // The saved name reaches the database, as a DBGet of the unit's PartName shows.
            Assert.Equal("HALL DIMMER", connection.DBGet(unit + "/PartName").Dict["PartName"]);
            AssertSucc(connection.PPSet("PT1", "PartName", partName));
            // This save names only PartName and passes null for the progress callback.
            AssertSucc(connection.PPSave("PT1", unit, new List<string> { "PartName" }, null));
            Assert.Contains("Name=\"PartName\"", connection.PPInfo("PT1").Dict["XML"]);
            Assert.Contains("DIMAR6", connection.PPGetUnitSpec("DIMAR6").Dict["XML"]);
            AssertSucc(connection.PPResetToDefaults("PT1"));
            AssertFailed(connection.PPGet("PT1", "NoSuchParameter"), "406");
            AssertSucc(connection.PPEnd("PT1"));
            // Once PPEnd has closed PT1, a get on that session fails with 401.
            AssertFailed(connection.PPGet("PT1", "Type"), "401");
            AssertSucc(connection.PPCancelLock(unit));
            // After PPCancelLock on the unit, unlocking T1 fails with 401.
            AssertFailed(connection.PPUnlock("T1"), "401");
            connection.Disconnect();
        }

        [Fact]
        public void Labels_TextUnicodeDynamicIcon()
        {
            CGateConnection connection = Connect();
            // The server's Labels dictionary records what each label command set, under keys such
            // as "LIGHTING/1/0/F1".
            AssertSucc(connection.LightingLabel("56", 0, 1, 1, "Kitchen lights!"));
            // The stored label lacks the trailing "!" of the text that was sent.
            Assert.Equal("Kitchen lights", fixture.Server.Labels["LIGHTING/1/0/F1"]);
            // Unicode text, an umlaut and U+2600, is stored unchanged.
            AssertSucc(connection.TriggerUnicodeLabel("202", 1, 1, 2, 1, "Küche \u2600"));
            Assert.Equal("Küche \u2600", fixture.Server.Labels["TRIGGER/1/1/F1"]);
            // A 10x4 bitmap, all white except one black pixel at the top-left corner.
            using (Bitmap icon = new Bitmap(10, 4))
            using (Graphics graphics = Graphics.FromImage(icon))
            {
                graphics.Clear(Color.White);
                icon.SetPixel(0, 0, Color.Black);
                AssertSucc(connection.LightingDynamic("56", 0, 2, 1, 7, 0, icon));
                // The image is stored at one bit per pixel. Each 10-pixel row is padded to 16
                // bits, which gives "16x4", and 4 rows of 2 bytes make 8 bytes. The one black
                // pixel is the top bit of the first byte (0x80), and every other bit is 0.
                Assert.Equal("dynamic 7 16x4 8000000000000000", fixture.Server.Labels["LIGHTING/2/0/F1"]);
            }

            AssertSucc(connection.TriggerIcon("202", 0, 2, 255, 1, 12));
            Assert.Equal("icon 12", fixture.Server.Labels["TRIGGER/2/0/F1"]);
            AssertSucc(connection.LabelClearEdlt("//HOME/254/p/10"));
            // Group 200 fails with 401.
            AssertFailed(connection.LightingIcon("56", 0, 200, 1, 12), "401");
            // Clearing labels on unit p/99 fails with 401.
            AssertFailed(connection.LabelClearEdlt("//HOME/254/p/99"), "401");
            connection.Disconnect();
        }

        [Fact]
        public void FileDirAndDownload_ProjectImages()
        {
            CGateConnection connection = Connect();
            // The HOME project's image folder holds exactly one file.
            Assert.Equal(new[] { "HOME-DLTD-Pic0001.bmp" }, connection.FileDirProjectImages("HOME"));
            // Each download is keyed by the number in its file name ("0001" from
            // HOME-DLTD-Pic0001.bmp), with the decoded Image as its value.
            KeyValuePair<string, Image> image = connection.FileDownloadProjectImages("HOME").Single();
            Assert.Equal("0001", image.Key);
            Assert.Equal(16, image.Value.Width);
            AssertFailed(connection.FileDir("%PROJ%/NOSUCH"), "401");
            AssertFailed(connection.FileDownload("%PROJ%/HOME/NOSUCH.bmp"), "401");
            connection.Disconnect();
        }

        [Fact]
        public void SyncTimeout_RetriesThenSendsStop_RepliesTheStandInNeverGives()
        {
            // Answers the session tag, a noop, a group 2 get slowly, a ping without its 302 line and a group 3
            // get with a cut line; every other line is recorded and left unanswered.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint when
            // the connection is built.
            listener.Start();
            // Holds every line the listener thread has read. It is locked because the test thread
            // counts it while that thread may still be adding.
            List<string> received = new List<string>();
            Thread thread = new Thread(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    NetworkStream stream = client.GetStream();
                    StreamReader reader = new StreamReader(stream);
                    string line;
                    // Every line is recorded before any reply is sent, so unanswered lines such as
                    // stop are counted too.
                    while ((line = reader.ReadLine()) != null)
                    {
                        lock (received)
                        {
                            received.Add(line);
                        }

                        // The command's id is cut from the received line and put in front of every
                        // reply to it.
                        string id = line.Substring(2, line.IndexOf(']') - 1);
                        Action<string> reply = text =>
                        {
                            // Replies are ASCII, end in "\r\n", and go straight to the stream the
                            // reader reads from.
                            byte[] data = System.Text.Encoding.ASCII.GetBytes(id + text + "\r\n");
                            stream.Write(data, 0, data.Length);
                        };
                        if (line.Contains("session_id tag") || line.Contains("noop") || line.Contains("NET PINGU"))
                        {
                            reply(" 200 OK.");
                        }
                        else if (line.Contains("get //HOME/254/56/2 level"))
                        {
                            // Each line comes before the 300 ms timeout, all of them after it.
                            for (int i = 0; i < 5; i++)
                            {
                                // Five lines sent 100 ms apart put the final 300 line about 500 ms
                                // after the command, well past a single 300 ms timeout.
                                reply(" 300-//HOME/254/56/2: step" + i + "=" + i);
                                Thread.Sleep(100);
                            }
                            reply(" 300 //HOME/254/56/2: level=9");
                        }
                        else if (line.Contains("get //HOME/254/56/3 level"))
                        {
                            // After the id comes only " 20", which is too short to hold a reply
                            // code.
                            reply(" 20");
                        }
                    }
                }
            }) { IsBackground = true };
            // The thread is a background thread, so a read that never ends cannot keep the test
            // process alive.
            thread.Start();

            CGateConnection connection = new CGateConnection { IPAddrStr = "127.0.0.1", Port = ((IPEndPoint)listener.LocalEndpoint).Port, SecureSocket = false };
            connection.Connect();
            // The third argument, 300, is this get's timeout, the 300 ms the listener's comments
            // refer to; group 1 is never answered.
            CGateRspResult result = connection.Get("//HOME/254/56/1", "level", 300);
            Assert.Equal(ResultStatus.Timeout, result.Status);
            // Gives the listener thread time to read the stop lines sent after the timeout before
            // they are counted.
            Thread.Sleep(200);
            lock (received)
            {
                // The unanswered get goes out twice and a stop goes out twice before Get returns
                // Timeout.
                Assert.Equal(2, received.Count(l => l.Contains("] get //HOME/254/56/1 level")));
                Assert.Equal(2, received.Count(l => l.Contains("] stop ")));
            }

            // Intermediate lines restart the timeout.
            Assert.Equal(ResultStatus.Succ, connection.Get("//HOME/254/56/2", "level", 300).Status);
            // The listener answers this ping with the 200 line alone, without a 302 line, and the
            // ping still succeeds.
            Assert.Equal(ResultStatus.Succ, connection.NetPingu("HOME", "254/10").Status);
            // A line too short to read is skipped: the connection goes on receiving.
            Assert.Equal(ResultStatus.Timeout, connection.Get("//HOME/254/56/3", "level", 300).Status);
            // The noop after the cut line succeeds, so that line did not stop the connection's
            // reading.
            Assert.Equal(ResultStatus.Succ, connection.NoOp().Status);

            connection.Disconnect();
            listener.Stop();
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task AsynchronousClient_SendsAndReceives(bool tls)
        {
            // AsynchronousClient connects to the fixed ports 20023 and 20123 only (or to a stand-in already there).
            CGateServer server = new CGateServer(fixture.Server.ProjectFolder);
            try
            {
                server.Start(20023, 20123);
            }
            catch (SocketException)
            {
                // If the fixed ports are already taken, the test talks to whatever server holds
                // them; null keeps the finally block from stopping a server this test did not
                // start.
                server = null;
            }

            try
            {
                AsynchronousClient client = new AsynchronousClient();
                List<string> lines = new List<string>();
                ManualResetEvent answered = new ManualResetEvent(false);
                // Lines arrive through the ReceivedMessage event, whose handler runs off the test
                // thread.
                client.ReceivedMessage += (sender, line) =>
                {
                    lines.Add(line);
                    // "[7" matches both [77] and [78], so the event is set by either reply.
                    if (line.StartsWith("[7"))
                    {
                        answered.Set();
                    }
                };
                client.StartClient(tls);
                client.Send("[77] get //HOME/254/p/11 Type");
                Assert.True(answered.WaitOne(5000));
                // The reset makes the next wait need a new reply.
                answered.Reset();
                // The reply read, a read is pending again when the second command goes out.
                Task send = Task.Run(() => client.Send("[78] get //HOME/254/p/10 Type"));
                // The send runs on a pool thread and races a 5 s delay, so a send that blocks
                // shows up as the delay winning.
                Assert.Same(send, await Task.WhenAny(send, Task.Delay(5000)));
                Assert.True(answered.WaitOne(5000));
                Assert.Contains("[77] 300 //HOME/254/p/11: Type=EDLT", lines);
                Assert.Contains("[78] 300 //HOME/254/p/10: Type=EDLT", lines);
                client.Disconnect();
            }
            finally
            {
                // Stops only a server that this test started.
                server?.Stop();
            }
        }
    }
}
