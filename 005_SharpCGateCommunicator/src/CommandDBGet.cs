/*
 * Builds a dbget request for Address and turns the reply into a result. A timeout ends processing
 * at once. Code 342 counts as success and fills Rsp.Result.Dict from the reply. Any code other
 * than 342 or InvalidRsp is a failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharpLogger;

namespace SharpCGateCommunicator
{
    public class CommandDBGet : CGateCommand
    {
        protected override void Prepare()
        {
            // A null Address is concatenated as empty text, so CmdID 7 with no Address sends "[7]
            // dbget " with a trailing space.
            SendData = "[" + CmdID + "] dbget " + Address;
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
                case 342:
                    {
                        Rsp.Result.Status = ResultStatus.Succ;

                        // The separator "=" and the header "/" are literal strings passed as
                        // given, and both calls run only for code 342.
                        MakeResultDict("=");
                        StripRstDictKeyHeader("/");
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

        public String Address;
    };
}
