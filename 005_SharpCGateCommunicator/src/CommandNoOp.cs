/*
 * Sends a bare noop request, which carries no fields beyond CmdID, and records whether the gateway
 * answered. OK is success, and a timeout or InvalidRsp gets its own status. Any other code is a
 * failure that adds the code and its reply lines to Rsp.Result.Dict.
 */
using System.Collections.Generic;
using System.Linq;
using SharpLogger;

namespace SharpCGateCommunicator
{
    public class CommandNoOp : CGateCommand
    {
        protected override void Prepare()
        {
            SendData = "[" + CmdID + "] noop";
        }

        protected override void ProcessResponses()
        {
            Log.Debug("Process from" + this.GetType());
            Log.Debug("Rsp.RspString=" + Rsp.RspString);

            // The timeout check returns before the switch, so RspCode is never read for a request
            // that got no reply.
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
                case (int)RspCodeEnum.OK:
                    Rsp.Result.Status = ResultStatus.Succ;
                    break;
                default:
                    Rsp.Result.Status = ResultStatus.Failed;
                    Rsp.Result.Dict.Add("ErrorNo", Rsp.Result.RspCode.ToString());
                    List<string> errList = Rsp.GetRspStrList(Rsp.Result.RspCode);
                    Rsp.Result.Dict.Add("ErrorString", errList == null ? null : CatString(errList));
                    break;
            }
        }
    }
}
