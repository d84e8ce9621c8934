/*
 * Asks for a unit specification by file name with a fixed 15-second timeout. On code 344 it puts
 * the lines held under code 347 into the result as one joined "XML" entry; other codes set a
 * timeout, invalid-reply or failure status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharpLogger;

namespace SharpCGateCommunicator
{
    public class CommandPPGetUnitSpec : CGateCommand
    {
        public override int Timeout
        {
            get
            {
                // This value is fixed; unlike the label and do commands, there is no field to
                // change it.
                return 15000;
            }
        }

        protected override void Prepare()
        {
            SendData = "[" + CmdID + "] pp get_unit_spec " + UnitSpecFile;
        }

        protected override void ProcessResponses()
        {
            // Only the command type and CmdID are logged here, not the reply text.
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
                        // Success is judged by code 344, but the content comes from the 347 lines.
                        List<string> strList = Rsp.GetRspStrList(347);
                        Rsp.Result.Dict.Add("XML", CatString(strList));
                    }
                    break;
                default:
                    Rsp.Result.Status = ResultStatus.Failed;
                    Rsp.Result.Dict.Add("ErrorNo", Rsp.Result.RspCode.ToString());
                    List<string> errList = Rsp.GetRspStrList(Rsp.Result.RspCode);
                    Rsp.Result.Dict.Add("ErrorString", errList == null ? null : CatString(errList));
                    break;
            }
        }

        public String UnitSpecFile { get; set; }
    };
}
