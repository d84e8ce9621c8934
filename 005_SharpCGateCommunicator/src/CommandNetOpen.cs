/*
 * Sends a net open request for one address and records only whether it succeeded. A timeout
 * returns early, and code OK is the only success, adding no dictionary entries. InvalidRsp keeps
 * its own status, and any other code becomes Failed with ErrorNo and the joined lines for that
 * code as ErrorString.
 */
using System.Collections.Generic;
using SharpLogger;

namespace SharpCGateCommunicator
{
    public class CommandNetOpen : CGateCommand
    {
        public string Address;

        protected override void Prepare()
        {
            // For example, CmdID 2 and Address "n" give "[2] net open n".
            SendData = "[" + CmdID + "] net open " + Address;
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
                    // The error text comes only from lines received under this same failing code.
                    List<string> strList = Rsp.GetRspStrList(Rsp.Result.RspCode);
                    Rsp.Result.Dict.Add("ErrorString", strList == null ? null : CatString(strList));
                    break;
            }

        }

    }
}
