/*
 * Sends a dbset request that writes one value to a database address and maps the reply onto a
 * result status. A timeout returns early, only code OK is a success, InvalidRsp is kept apart, and
 * every other code becomes Failed with ErrorNo and ErrorString filled in.
 */
using System.Collections.Generic;
using SharpLogger;

namespace SharpCGateCommunicator
{
    public class CommandDBSet : CGateCommand
    {
        public string Address;
        public string Value;

        protected override void Prepare()
        {
            // The value goes between double quotes as given, so it may contain spaces. For
            // example, CmdID 4, Address "a" and Value "b c" give [4] dbset a "b c".
            SendData = "[" + CmdID + "] dbset " + Address + " \"" + Value + "\"";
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
                case (int)RspCodeEnum.OK://200 OK.
                    Rsp.Result.Status = ResultStatus.Succ;

                    break;
                default:
                    Rsp.Result.Status = ResultStatus.Failed;
                    Rsp.Result.Dict.Add("ErrorNo", Rsp.Result.RspCode.ToString());
                    // A null list from GetRspStrList is passed on as a null ErrorString rather
                    // than joined.
                    List<string> strList = Rsp.GetRspStrList(Rsp.Result.RspCode);
                    Rsp.Result.Dict.Add("ErrorString", strList == null ? null : CatString(strList));
                    break;
            }
        }
		


    }
}
