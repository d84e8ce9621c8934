/*
 * Sends a label clearedlt request for Address and sets the result status from the reply. RspCode
 * OK is success with no data. Any code other than OK or InvalidRsp is a failure that records the
 * code and its joined reply lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharpLogger;

namespace SharpCGateCommunicator
{
    public class CommandLabelClearEdlt : CGateCommand
    {
        protected override void Prepare()
        {
            // Address follows one space, so a null Address leaves "[n] label clearedlt " with a
            // trailing space.
            SendData = "[" + CmdID + "] label clearedlt " + Address;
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
                    Rsp.Result.Dict.Add("ErrorNo", Rsp.Result.RspCode.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    List<string> errList = Rsp.GetRspStrList(Rsp.Result.RspCode);
                    Rsp.Result.Dict.Add("ErrorString", errList == null ? null : CatString(errList));
                    break;
            }
        }

        public String Address;
    };
}
