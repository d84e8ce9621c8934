/*
 * Sends a get request for one parameter of one object and turns the reply into result entries. A
 * timeout ends processing at once. Two response codes count as success, and they differ only in
 * the separator given to MakeResultDict before StripRstDictKeyHeader runs with ": ". InvalidRsp
 * keeps its own status, and any other code is stored as Failed with its number and text.
 */
using System.Collections.Generic;
using SharpLogger;

namespace SharpCGateCommunicator
{
    public class CommandGet : CGateCommand
    {
        public string ObjIdentifier;
        public string Parameter;
        /// <summary>
        /// Public and writable, so a caller can change the wait for one command before sending; the
        /// default is 10 * 1000 = 10000.
        /// </summary>
        public int GetCmdTimeout = 10 * 1000;

        public override int Timeout
        {
            // Returning the field, not a constant, lets each instance carry its own timeout.
            get { return this.GetCmdTimeout; }
        }

        protected override void Prepare()
        {
            // Object and parameter are separated by single spaces; for example, CmdID 9,
            // ObjIdentifier "o" and Parameter "p" give "[9] get o p".
            SendData = "[" + CmdID + "] get " + ObjIdentifier + " " + Parameter;
        }

        /// <summary>
        /// Process the result from responses.
        /// </summary>
        protected override void ProcessResponses()
        {
            Log.Debug("Process from" + GetType());
            // RspString may still be null here, for example when no line arrived before a timeout,
            // so the debug log is skipped then.
            if (Rsp.RspString != null)
            {
                Log.Debug("Rsp.RspString=" + Rsp.RspString);
            }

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
                case (int)RspCodeEnum.ParameterIsDisplayed://300 Line 1: Parameter is displayed.
                    Rsp.Result.Status = ResultStatus.Succ;
                    MakeResultDict("=");
                    base.StripRstDictKeyHeader(": ");
                    break;
                case (int)RspCodeEnum.ParameterOnReturnedWithDataItemIncorrect://102 Line 1: Parameter on returned with data item incorrect.
                      Rsp.Result.Status = ResultStatus.Succ;
                    // This code's lines are split with " - " instead of "=", yet the result is
                    // still marked Succ.
                    MakeResultDict(" - ");
                    base.StripRstDictKeyHeader(": ");
                    break;
                default:
                    Rsp.Result.Status = ResultStatus.Failed;
                    Rsp.Result.Dict.Add("ErrorNo", Rsp.Result.RspCode.ToString());
                    List<string> strList = Rsp.GetRspStrList(Rsp.Result.RspCode);
                    Rsp.Result.Dict.Add("ErrorString", strList == null ? null : CatString(strList));
                    break;
            }
        }

    }
}
