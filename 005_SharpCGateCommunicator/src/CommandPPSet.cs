/*
 * Sends a pp set request that assigns a new value to one program parameter and maps the reply onto
 * a result status. A timeout ends processing at once. Only code OK is a success, InvalidRsp keeps
 * its own status, and any other code is stored as Failed with its number and the lines received
 * for it.
 */
using System.Collections.Generic;
using SharpLogger;

namespace SharpCGateCommunicator
{
    public class CommandPPSet : CGateCommand
    {

        public string ProgName;
        public string ParaName { get; set; }
        public string NewParaValue { get; set; }

        protected override void Prepare()
        {
            // The new value goes between double quotes as given. For example, CmdID 2, ProgName
            // "p", ParaName "n" and NewParaValue "1 2" give [2] pp set p n "1 2".
            SendData = "[" + CmdID + "] pp set " + ProgName + " " + ParaName + " \"" + NewParaValue + "\"";
        }

        /// <summary>
        /// Process the result from responses.
        /// </summary>
        protected override void ProcessResponses()
        {
            Log.Debug("Process from" + GetType());
            Log.Debug("Rsp.RspString=" + Rsp.RspString);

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
                case (int)RspCodeEnum.OK://200 OK.
                    Rsp.Result.Status = ResultStatus.Succ;

                    break;
                default:
                    Rsp.Result.Status = ResultStatus.Failed;
                    Rsp.Result.Dict.Add("ErrorNo", Rsp.Result.RspCode.ToString());
                    // When no line arrived under the failing code, the list is null and
                    // ErrorString is stored as null.
                    List<string> strList = Rsp.GetRspStrList(Rsp.Result.RspCode);
                    Rsp.Result.Dict.Add("ErrorString", strList == null ? null : CatString(strList));
                    break;
            }

        }

    }
}
