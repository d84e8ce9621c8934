/*
 * Starts a pp program under a lock name and sets the result status from the reply. RspCode OK is
 * the only success and adds no data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharpLogger;

namespace SharpCGateCommunicator
{
    public class CommandPPStart : CGateCommand
    {
        protected override void Prepare()
        {
            // ProgName and LockName are separated by one space, so with no LockName the text ends
            // in a space, for example "[8] pp start X ".
            SendData = "[" + CmdID + "] pp start " + ProgName + " " + LockName;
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
                case (int)RspCodeEnum.OK:
                    Rsp.Result.Status = ResultStatus.Succ;
                    break;
                default:
                    // Any code other than OK or InvalidRsp is a failure and records the code with
                    // its reply lines.
                    Rsp.Result.Status = ResultStatus.Failed;
                    Rsp.Result.Dict.Add("ErrorNo", Rsp.Result.RspCode.ToString());
                    List<string> errList = Rsp.GetRspStrList(Rsp.Result.RspCode);
                    Rsp.Result.Dict.Add("ErrorString", errList == null ? null : CatString(errList));
                    break;
            }
        }

        public String ProgName { get; set; }

        public String LockName { get; set; }
    };
}
