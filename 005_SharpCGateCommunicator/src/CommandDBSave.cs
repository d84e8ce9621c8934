/*
 * Sends a dbsave request naming a file and maps the reply onto a result status. A timeout is
 * checked first and ends processing. Response code OK is the only success and adds nothing to the
 * result dictionary. InvalidRsp keeps its own status, and any other code is stored as Failed with
 * ErrorNo and ErrorString, the two keys GetErrorStr reads.
 */
using System.Collections.Generic;
using SharpLogger;

namespace SharpCGateCommunicator
{
    public class CommandDBSave : CGateCommand
    {
        public string FileName;

        protected override void Prepare()
        {
            // FileName is appended after one space; for example, CmdID 3 and "f" give "[3] dbsave
            // f".
            SendData = "[" + CmdID + "] dbsave " + FileName;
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
                    // Only lines received under the failing code are used for the error text; a
                    // null list gives a null ErrorString.
                    List<string> strList = Rsp.GetRspStrList(Rsp.Result.RspCode);
                    Rsp.Result.Dict.Add("ErrorString", strList == null ? null : CatString(strList));
                    break;
            }

        }

    }
}
