/*
 * Sends a pp lock request naming a lock and an address and maps the reply onto a result status. A
 * timeout is checked first and returns. Code OK is the only success, InvalidRsp keeps its own
 * status, and any other code becomes Failed with ErrorNo and ErrorString, which GetErrorStr later
 * reads.
 */
using System.Collections.Generic;
using SharpLogger;

namespace SharpCGateCommunicator
{
    public class CommandPPLock : CGateCommand
    {
        public string LockName { get; set; }
        public string Address { get; set; }

        protected override void Prepare()
        {
            // For example, CmdID 1, LockName "l" and Address "a" give "[1] pp lock l a".
            SendData = "[" + CmdID + "] pp lock " + LockName + " " + Address;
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
                    // The failing code's own lines supply the error text; when there are none,
                    // ErrorString is null.
                    List<string> strList = Rsp.GetRspStrList(Rsp.Result.RspCode);
                    Rsp.Result.Dict.Add("ErrorString", strList == null ? null : CatString(strList));
                    break;
            }


        }

    }

}
