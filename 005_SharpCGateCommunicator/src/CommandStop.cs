/*
 * Asks the gateway to stop an earlier command identified by TargetCmdID. Reply code 207 is success
 * with no data, and timeout, InvalidRsp and other codes set their own statuses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharpLogger;

namespace SharpCGateCommunicator
{
    public class CommandStop : CGateCommand
    {
        protected override void Prepare()
        {
            // TargetCmdID is numeric, so it is always sent as digits; a value never set sends 0,
            // for example "[9] stop 0".
            SendData = "[" + CmdID + "] stop " + TargetCmdID;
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
                case 207:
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

        /// <summary>
        /// Holds the CmdID of the command to stop, not the CmdID of this command.
        /// </summary>
        public UInt64 TargetCmdID;
    };
}
