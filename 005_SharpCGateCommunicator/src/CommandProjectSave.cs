/*
 * Saves the project named in ProjectName with a fixed 15-second timeout and reports success only
 * for RspCode OK. Timeouts and InvalidRsp set their own status, and other codes fail with
 * "ErrorNo" and "ErrorString" entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharpLogger;

namespace SharpCGateCommunicator
{
    public class CommandProjectSave : CGateCommand
    {
        public override int Timeout
        {
            get
            {
                return 15000;
            }
        }

        protected override void Prepare()
        {
            // A null ProjectName leaves "[n] project save " with a trailing space and nothing
            // after the command words.
            SendData = "[" + CmdID + "] project save " + ProjectName;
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
                    Rsp.Result.Dict.Add("ErrorNo", Rsp.Result.RspCode.ToString());
                    // GetRspStrList can give null, and that null is stored as the ErrorString
                    // instead of being passed to CatString.
                    List<string> errList = Rsp.GetRspStrList(Rsp.Result.RspCode);
                    Rsp.Result.Dict.Add("ErrorString", errList == null ? null : CatString(errList));
                    break;
            }
        }

        public String ProjectName;
    };
}
