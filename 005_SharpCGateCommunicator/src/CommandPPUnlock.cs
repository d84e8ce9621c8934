/*
 * Releases a pp lock by name and sets the result status from the reply code. OK is success with no
 * data. Any code other than OK or InvalidRsp is a failure that records the code and its joined
 * reply lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharpLogger;

namespace SharpCGateCommunicator
{
    public class CommandPPUnlock : CGateCommand
    {
        protected override void Prepare()
        {
            // LockName is appended after one space, so a null value yields "[n] pp unlock " with
            // nothing after it.
            SendData = "[" + CmdID + "] pp unlock " + LockName;
        }

        protected override void ProcessResponses()
        {
            Log.Debug("Process from" + this.GetType());
            Log.Debug("Rsp.RspString=" + Rsp.RspString);

            // On timeout only the status is set, and the dictionary gets no entries.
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

        public String LockName { get; set; }
    };
}
