/*
 * Sends a cancel-lock request for one address and maps the reply to a result status. No dictionary
 * entries are added on success; only the failure path fills ErrorNo and ErrorString.
 */
using SharpLogger;
using System.Collections.Generic;

namespace SharpCGateCommunicator
{
    //peer command
    //PP KICKOUT <address>  t踢人功能实际不存在
    //pp cancel_lock  <address>    取消锁定  status  ==》icon 会上下左右转动 就是不响应
    public class PPCancelLock : CGateCommand
    {
        public string Address { get; set; }
        protected override void Prepare()
        {
            // Unlike the other commands, this text is upper case. With CmdID 5 and Address "B2",
            // it reads "[5] PP CANCEL_LOCK B2".
            SendData = "[" + this.CmdID + "]" + " PP CANCEL_LOCK " + Address;
          }

        protected override void ProcessResponses()
        {
            Log.Debug("Process from" + this.GetType());
            Log.Debug("Rsp.RspString=" + Rsp.RspString);
            if (Rsp.CmdRspStatus == RspStatus.Timeout)
            {
                Rsp.Result.Status = ResultStatus.Timeout;
            }
            else
            {
                switch (Rsp.Result.RspCode)
                {
                    case ResultCodes.UndefinedCode:
                        Rsp.Result.Status = ResultStatus.InvalidRsp;
                        break;
                    // Only code 200 counts as success here. Any other defined code, including 121
                    // or 122, falls to the failure branch.
                    case ResultCodes.Code200: //取消成功

                        Rsp.Result.Status = ResultStatus.Succ;
                        break;

                    default:
                        Rsp.Result.Status = ResultStatus.Failed;
                        Rsp.Result.Dict.Add("ErrorNo", Rsp.Result.RspCode.ToString());
                        List<string> ErrorRspStrList = Rsp.GetRspStrList(Rsp.Result.RspCode);
                        Rsp.Result.Dict.Add("ErrorString", ErrorRspStrList == null ? null : CatString(ErrorRspStrList));
                        break;
                }
            }
        }
    }
}
