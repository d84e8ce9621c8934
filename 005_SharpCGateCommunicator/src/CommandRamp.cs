/*
 * Sends a ramp request for one object, level and time, all passed as strings, with an optional
 * force flag. It reports success only for RspCode OK.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharpLogger;

namespace SharpCGateCommunicator
{
    public class CommandRamp : CGateCommand
    {
        protected override void Prepare()
        {
            // No value is checked or converted. ObjectIdentifier "A", RampLevel "100", RampTime
            // "2" and Force set with CmdID 3 give "[3] ramp A 100 2 force " with a trailing space;
            // without Force the text ends at "2".
            SendData = "[" + CmdID + "] ramp " + ObjectIdentifier + " " + RampLevel + " " + RampTime + (Force ? " force " : "");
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
                    // Other codes become failures that carry the code and its reply lines.
                    Rsp.Result.Status = ResultStatus.Failed;
                    Rsp.Result.Dict.Add("ErrorNo", Rsp.Result.RspCode.ToString());
                    List<string> errList = Rsp.GetRspStrList(Rsp.Result.RspCode);
                    Rsp.Result.Dict.Add("ErrorString", errList == null ? null : CatString(errList));
                    break;
            }
        }

        public String ObjectIdentifier { get; set; }

        public String RampLevel { get; set; }

        public String RampTime { get; set; }

        public Boolean Force { get; set; }
    };
}
