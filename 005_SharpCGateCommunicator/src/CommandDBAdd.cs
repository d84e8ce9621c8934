/*
 * Builds a dbadd request for one address and turns the reply into a result status and a result
 * dictionary. Prepare writes SendData from CmdID and Address. ProcessResponses then reads Rsp,
 * which it uses as already filled: a timeout is checked before the reply code is looked at.
 */
using SharpLogger;
using System.Collections.Generic;

namespace SharpCGateCommunicator
{
    //dbadd <address> [<type>]
    //db（数据库) pp（四方协议
    //pp deliver 方式和 Cgate 通信使用长连接 ， 正式从中间件的表中读取到数据并按4方协议通讯过程中，方式和 CGate 通信使用段链接方式
    //dbadd <地址> [<状态>]   添加pp表数据， 状态 default（默认）， active （活跃）， deny（拒绝）（实际没用 ）
    public class CommandDBAdd : CGateCommand
    {  
        public string Address;
     
        protected override void Prepare()
        {
            // With CmdID 7 and Address "A1", the text sent is "[7] dbadd A1". A null Address
            // concatenates as an empty string and leaves a trailing space.
            SendData = "[" + this.CmdID + "]" + " dbadd "  + Address ;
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
                    case ResultCodes.Code301: //(None)更新数据 弹窗时更新
                        Rsp.Result.Status = ResultStatus.Succ;
                        // Only code 301 succeeds. The reply is split with "=" into
                        // Rsp.Result.Dict, and then "/" is stripped from the front of the keys.
                        this.MakeResultDict("=");
                      this.StripRstDictKeyHeader("/");
                      
                        break;
                    default:
                        Rsp.Result.Status = ResultStatus.Failed;
                        Rsp.Result.Dict.Add("ErrorNo", Rsp.Result.RspCode.ToString());
                        // ErrorString is null when GetRspStrList has no lines for the code;
                        // otherwise it holds those lines joined by CatString.
                        List<string> ErrorRspStrList = Rsp.GetRspStrList(Rsp.Result.RspCode);
                        Rsp.Result.Dict.Add("ErrorString", ErrorRspStrList == null ? null : CatString(ErrorRspStrList));
                        break;
                }
            }
        }
    }
}
