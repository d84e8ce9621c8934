/*
 * Sends pp reset_to_defaults for the program named in ProgName and reports success only for
 * RspCode OK, adding no data. Timeouts and InvalidRsp get their own status, and other codes fail
 * with the code and its reply lines recorded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharpLogger;

namespace SharpCGateCommunicator
{
    public class CommandPPResetToDefaults : CGateCommand
    {
        protected override void Prepare()
        {
            // Timeout is not overridden here, so this command uses the base class's wait.
            SendData = "[" + CmdID + "] pp reset_to_defaults " + ProgName;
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
                    Rsp.Result.Status = ResultStatus.Failed;
                    // ErrorString is null when the reply holds no lines for the failing code.
                    Rsp.Result.Dict.Add("ErrorNo", Rsp.Result.RspCode.ToString());
                    List<string> errList = Rsp.GetRspStrList(Rsp.Result.RspCode);
                    Rsp.Result.Dict.Add("ErrorString", errList == null ? null : CatString(errList));
                    break;
            }
        }

        public String ProgName;
    };
}
