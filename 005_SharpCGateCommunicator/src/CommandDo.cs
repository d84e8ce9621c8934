/*
 * Sends a do request that asks Address to run Method and maps the reply code to a status. Code 202
 * is success with no data, and timeout and InvalidRsp get their own statuses. Any other code is a
 * failure that carries the code and its joined reply lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharpLogger;

namespace SharpCGateCommunicator
{
    public class CommandDo : CGateCommand
    {
        /// <summary>
        /// The Timeout override reads this field, so setting it on an instance changes how long
        /// that instance waits; the default is ten seconds.
        /// </summary>
        public Int32 DoCmdTimeout = 10000; //miliseconds

        public override int Timeout
        {
            get
            {
                return DoCmdTimeout;
            }
        }

        protected override void Prepare()
        {
            // Address and Method are joined by one space, so CmdID 4, Address "X" and Method "Y"
            // give "[4] do X Y".
            SendData = "[" + CmdID + "] do " + Address + " " + Method;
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
                case 202:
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

        public String Address;
        public String Method;
    };
}
