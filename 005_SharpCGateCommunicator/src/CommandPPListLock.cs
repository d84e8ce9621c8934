/*
 * Sends "pp list_lock" and turns the reply into a result status. Both 121 (locked) and 122 (not
 * locked) count as success, so callers tell the two cases apart by RspCode or by whether the
 * dictionary has entries.
 */
using SharpLogger;
using System.Collections.Generic;

namespace SharpCGateCommunicator
{
    //peer command
    //pp list_lock
    public class CommandPPListLock : CGateCommand
    {
        protected override void Prepare()
        {
            // The request has no arguments; with CmdID 3 it reads "[3] pp list_lock".
            SendData = "[" + this.CmdID + "]" + " pp list_lock" ;
        }

        protected override void ProcessResponses()
        {
            Log.Debug("Process from" + this.GetType());
            Log.Debug("Rsp.RspString=" + Rsp.RspString);
            if (Rsp.CmdRspStatus == RspStatus.Timeout)
            {
                Rsp.Result.Status = ResultStatus.Timeout;
            }
            else
            {
                switch (Rsp.Result.RspCode)
                {
                    case ResultCodes.UndefinedCode:
                        Rsp.Result.Status = ResultStatus.InvalidRsp;
                        break;
                    case ResultCodes.Code121: //(None) 已经被锁

                        Rsp.Result.Status = ResultStatus.Succ;
                        // The entries for the locked case are split on " address=", and then the
                        // "name=" prefix is removed from each key.
                        this.MakeResultDict(" address=");
                        this.StripRstDictKeyHeader("name=");
                   
                        break;
                    case ResultCodes.Code122: //(None) 没有被锁
                        // The not-locked case fills no dictionary entries.
                        Rsp.Result.Status = ResultStatus.Succ;

                        break;
                    default:
                        // Any other code is a failure; the code is stored as text under ErrorNo,
                        // along with its reply lines under ErrorString.
                        Rsp.Result.Status = ResultStatus.Failed;
                        Rsp.Result.Dict.Add("ErrorNo", Rsp.Result.RspCode.ToString());
                        List<string> ErrorRspStrList = Rsp.GetRspStrList(Rsp.Result.RspCode);
                        Rsp.Result.Dict.Add("ErrorString", ErrorRspStrList == null ? null : CatString(ErrorRspStrList));
                        break;
                }
            }
        }
    }
}
