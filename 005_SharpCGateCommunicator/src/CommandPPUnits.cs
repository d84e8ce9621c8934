/*
 * Lists pp units. Code 122 is success with no entries, and code 121 is success with entries built
 * from the reply; timeout, InvalidRsp and other codes set their own statuses.
 */
using System.Collections.Generic;
using System.Linq;
using SharpLogger;

namespace SharpCGateCommunicator
{
    public class CommandPPUnits : CGateCommand
    {
        protected override void Prepare()
        {
            SendData = "[" + CmdID + "] pp units";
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
                // Codes 122 and 121 both mean success, but only 121 fills the result dictionary.
                case 122:
                    Rsp.Result.Status = ResultStatus.Succ;
                    break;
                case 121:
                    Rsp.Result.Status = ResultStatus.Succ;

                    // The separator passed is " address=" with its leading space, and the header
                    // passed afterwards is "name="; both are literal strings passed as given.
                    MakeResultDict(" address=");
                    StripRstDictKeyHeader("name=");
                    break;
                default:
                    Rsp.Result.Status = ResultStatus.Failed;
                    Rsp.Result.Dict.Add("ErrorNo", Rsp.Result.RspCode.ToString());
                    List<string> errList = Rsp.GetRspStrList(Rsp.Result.RspCode);
                    Rsp.Result.Dict.Add("ErrorString", errList == null ? null : CatString(errList));
                    break;
            }
        }
    };
}
