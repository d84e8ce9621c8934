/*
 * Sends a pp get request for one parameter of a program and fills the result dictionary with
 * MakeResultDict using "=". Two codes are treated as success: the obtained code, and the not-set
 * code, which is rewritten to the obtained code first. A timeout returns early, InvalidRsp is kept
 * apart, and any other code is Failed with its number and text.
 */
using System.Collections.Generic;
using SharpLogger;

namespace SharpCGateCommunicator
{
    public class CommandPPGet : CGateCommand
    {
        public string ProgName { get; set; }
        public string ParameterName { get; set; }

        protected override void Prepare()
        {
            // For example, CmdID 8, ProgName "p" and ParameterName "q" give "[8] pp get p q".
            SendData = "[" + CmdID + "] pp get " + ProgName + " " + ParameterName;
        }

        /// <summary>
        /// Process the result from responses.
        /// </summary>
        protected override void ProcessResponses()
        {
            Log.Debug("Process from" + GetType());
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
                case (int)RspCodeEnum.ParameterValueNotSet://462
                    Rsp.Result.Status = ResultStatus.Succ;
                    // The code is rewritten before MakeResultDict, so callers see
                    // ParameterIsObtained in both success cases and cannot tell an unset value
                    // from a set one by RspCode.
                    Rsp.Result.RspCode = (int)RspCodeEnum.ParameterIsObtained;
                    MakeResultDict("=");
                    Log.Debug("Rsp.RspString=" + Rsp.Result.RspCode.ToString());
                    break;
                case (int)RspCodeEnum.ParameterIsObtained: //315 "Line 1: Parameter is obtained.
                    Rsp.Result.Status = ResultStatus.Succ;
                    MakeResultDict("=");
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
