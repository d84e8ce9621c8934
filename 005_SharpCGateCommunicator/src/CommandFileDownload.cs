/*
 * Requests a file download by path. On reply code 346 it stores the lines held under code 347,
 * joined by CatString, as the "Base64 File Info" entry; timeout, InvalidRsp and other codes set
 * their own statuses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharpLogger;

namespace SharpCGateCommunicator
{
    public class CommandFileDownload : CGateCommand
    {
        protected override void Prepare()
        {
            // filePath is appended as given after "File Download", and a path containing spaces is
            // not quoted.
            SendData = "[" + CmdID + "] File Download " + filePath;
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
                case 346:
                    {
                        Rsp.Result.Status = ResultStatus.Succ;
                        // Success is decided by code 346, but the data is read from the separate
                        // 347 lines of the same reply.
                        List<string> strList = Rsp.GetRspStrList(347);
                        Rsp.Result.Dict.Add("Base64 File Info", CatString(strList));
                    }
                    break;
                default:
                    // Failure stores the code as "ErrorNo" text, and the joined lines for that
                    // code, or null when there are none, as "ErrorString".
                    Rsp.Result.Status = ResultStatus.Failed;
                    Rsp.Result.Dict.Add("ErrorNo", Rsp.Result.RspCode.ToString());
                    List<string> errList = Rsp.GetRspStrList(Rsp.Result.RspCode);
                    Rsp.Result.Dict.Add("ErrorString", errList == null ? null : CatString(errList));
                    break;
            }
        }

        public String filePath;
    };
}
