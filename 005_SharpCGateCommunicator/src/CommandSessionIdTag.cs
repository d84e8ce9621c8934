/*
 * Tags the session with TagName and sets the result status from the reply. RspCode OK is success
 * with no data. Any code other than OK or InvalidRsp is a failure that records the code and its
 * joined reply lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharpLogger;

namespace SharpCGateCommunicator
{
    public class CommandSessionIdTag : CGateCommand
    {
        protected override void Prepare()
        {
            // TagName is appended as given after one space, and a value containing spaces is sent
            // unquoted.
            SendData = "[" + CmdID + "] session_id tag " + TagName;
        }

        protected override void ProcessResponses()
        {
            Log.Debug("Process from" + this.GetType());
            Log.Debug("Rsp.RspString=" + Rsp.RspString);

            // A timeout returns before any dictionary entry is added, so callers see only the
            // Timeout status.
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

        public String TagName;
    };
}
