/*
 * Requests all session ids. Reply code 300 is success and fills the result dictionary from the
 * reply, using a single space as the separator; timeout, InvalidRsp and other codes set their own
 * statuses.
 */
using System.Collections.Generic;
using System.Linq;
using SharpLogger;

namespace SharpCGateCommunicator
{
    public class CommandSessionIdAll : CGateCommand
    {
        protected override void Prepare()
        {
            // No fields are needed, so the text is fixed apart from CmdID, for example "[5]
            // session_id all".
            SendData = "[" + CmdID + "] session_id all";
        }

        protected override void ProcessResponses()
        {
            Log.Debug("Process from" + this.GetType());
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
                case 300:
                    {
                        Rsp.Result.Status = ResultStatus.Succ;
                        MakeResultDict(" ");
                    }
                    break;
                default:
                    // Unlike most commands here, RspCode OK is not a success code for this
                    // request.
                    Rsp.Result.Status = ResultStatus.Failed;
                    Rsp.Result.Dict.Add("ErrorNo", Rsp.Result.RspCode.ToString());
                    List<string> errList = Rsp.GetRspStrList(Rsp.Result.RspCode);
                    Rsp.Result.Dict.Add("ErrorString", errList == null ? null : CatString(errList));
                    break;
            }
        }
    }
}
