/*
 * Selects a project by name and accepts two success codes. Code 123 fills the result from the
 * reply split at "=", and OK succeeds with no entries. Timeout, InvalidRsp and other codes set
 * their own statuses, and failures record the code and its reply lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharpLogger;

namespace SharpCGateCommunicator
{
    public class CommandProjectUse : CGateCommand
    {
        protected override void Prepare()
        {
            SendData = "[" + CmdID + "] project use " + ProjectName;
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
                // The order of the 123 and OK cases does not matter, because each ends in its own
                // break.
                case 123:
                    Rsp.Result.Status = ResultStatus.Succ;

                    // Only this branch calls MakeResultDict, with "=" as the separator.
                    MakeResultDict("=");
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

        public String ProjectName;
    };
}
