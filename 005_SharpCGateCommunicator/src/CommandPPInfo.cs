/*
 * Requests pp info for ProgName and waits up to 15 seconds. On reply code 344 it stores the joined
 * lines held under code 347 as the "XML" entry of the result; timeout, InvalidRsp and other codes
 * map to their own statuses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharpLogger;

namespace SharpCGateCommunicator
{
    public class CommandPPInfo : CGateCommand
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
            // ProgName is appended as given, so CmdID 6 and ProgName "X" give "[6] pp info X".
            SendData = "[" + CmdID + "] pp info " + ProgName;
        }

        protected override void ProcessResponses()
        {
            // Only the type and CmdID are logged, not the reply text itself.
            Log.Debug("Process from " + this.GetType() + " for [" + CmdID + "]");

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
                case 344:
                    {
                        Rsp.Result.Status = ResultStatus.Succ;
                        List<string> strList = Rsp.GetRspStrList(347);
                        Rsp.Result.Dict.Add("XML", CatString(strList));
                    }
                    break;
                default:
                    // Failure records the code under "ErrorNo" and its joined lines, or null,
                    // under "ErrorString".
                    Rsp.Result.Status = ResultStatus.Failed;
                    Rsp.Result.Dict.Add("ErrorNo", Rsp.Result.RspCode.ToString());
                    List<string> errList = Rsp.GetRspStrList(Rsp.Result.RspCode);
                    Rsp.Result.Dict.Add("ErrorString", errList == null ? null : CatString(errList));
                    break;
            }
        }

        public String ProgName { get; set; }
    };
}
