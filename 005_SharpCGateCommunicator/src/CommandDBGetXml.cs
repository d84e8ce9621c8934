/*
 * Sends a dbgetxml request for one database address and turns the replies into a result. Code
 * DBXmlReturned counts as success: the lines received under the DBContentsXML code are joined by
 * CatString and stored under "XML". A timeout is checked before the response code and returns at
 * once. InvalidRsp keeps its own status, and any other code is recorded as Failed with its number
 * and text.
 */
using System.Collections.Generic;
using SharpLogger;

namespace SharpCGateCommunicator
{
    public class CommandDBGetXml : CGateCommand
    {
        public string DbAddress { get; set; }
        /// <summary>
        /// Fixed at 11 * 1000 = 11000, above CommandGet's default GetCmdTimeout of 10000.
        /// </summary>
        public override int Timeout { get { return 11 * 1000; } }

        protected override void Prepare()
        {
            // For example, CmdID 7 and DbAddress "x" give "[7] dbgetxml x"; the bracketed ID lets
            // replies be matched to this command.
            SendData = "[" + CmdID + "] dbgetxml " + DbAddress;
        }

        /// <summary>
        /// Process the result from responses.
        /// </summary>
        protected override void ProcessResponses()
        {
            Log.Debug("Process from " + GetType() + " for [" + CmdID + "]");
            if (Rsp.CmdRspStatus == RspStatus.Timeout)
            {
                Rsp.Result.Status = ResultStatus.Timeout;
                return;
            }
            switch (Rsp.Result.RspCode)
            {
                case (int)RspCodeEnum.InvalidRsp:
                    Rsp.Result.Status = ResultStatus.InvalidRsp;
                    break;
                case (int)RspCodeEnum.DBXmlReturned://344
                    Rsp.Result.Status = ResultStatus.Succ;
                    // The XML is read from the DBContentsXML lines, not from lines stored under
                    // the DBXmlReturned code itself.
                    List<string> strList = Rsp.GetRspStrList((int)RspCodeEnum.DBContentsXML);
                    Rsp.Result.Dict.Add("XML", CatString(strList));
                    break;
                default:
                    Rsp.Result.Status = ResultStatus.Failed;
                    Rsp.Result.Dict.Add("ErrorNo", Rsp.Result.RspCode.ToString());
                    List<string> errorStrList = Rsp.GetRspStrList(Rsp.Result.RspCode);
                    // Null when no line arrived under the failing code, because GetRspStrList
                    // returns null for an absent code.
                    Rsp.Result.Dict.Add("ErrorString", errorStrList == null ? null : CatString(errorStrList));
                    break;
            }
        }

    }

}
