/*
 * Pings one unit through a NET PINGU request addressed as //Project/Address. On RspCode OK it
 * stores the key and value found in the reply's 302 lines. Timeouts, InvalidRsp and all other
 * codes set the matching status, and failures record the code and its reply lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharpLogger;

namespace SharpCGateCommunicator
{
    public class CommandNetPingu : CGateCommand
    {
        protected override void Prepare()
        {
            // Project "P" and Address "A" with CmdID 2 give "[2] NET PINGU //P/A". A null value in
            // either field leaves its slot empty.
            SendData = "[" + CmdID + "] NET PINGU //" + Project + "/" + Address;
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
                    {
                        Rsp.Result.Status = ResultStatus.Succ;

                        // The result is read from the lines under 302 and joined, then split at
                        // "=". With no 302 line or no "=", nothing is added; with more than one
                        // "=", only the first two parts are kept.
                        var pingInfo = Rsp.GetRspStrList(302);
                        // The ?? turns a null join from CatString into an empty string, which
                        // Split makes into one element, so nothing is added.
                        var pingArr = (CatString(pingInfo) ?? "").Split('=');
                        if (pingArr.Length > 1)
                            Rsp.Result.Dict.Add(pingArr[0], pingArr[1]);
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

        public String Project;
        public String Address;
    }
}
