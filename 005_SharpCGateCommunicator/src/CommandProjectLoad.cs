/*
 * Loads a project by name and allows 15 seconds for the reply. OK is success with no data. Any
 * code other than OK or InvalidRsp is a failure that carries the code and its reply lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharpLogger;

namespace SharpCGateCommunicator
{
    public class CommandProjectLoad : CGateCommand
    {
        public override int Timeout
        {
            get
            {
                // Fixed at 15000 milliseconds, which is longer than the ten-second defaults of the
                // label and do commands.
                return 15000;
            }
        }

        protected override void Prepare()
        {
            // ProjectName is appended as given, so CmdID 1 and ProjectName "P" give "[1] project
            // load P".
            SendData = "[" + CmdID + "] project load " + ProjectName;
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
                    List<string> errList = Rsp.GetRspStrList(Rsp.Result.RspCode);
                    Rsp.Result.Dict.Add("ErrorString", errList == null ? null : CatString(errList));
                    break;
            }
        }

        public String ProjectName;
    };
}
