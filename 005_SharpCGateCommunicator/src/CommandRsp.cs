/*
 * Holds what one sent command collects. CGateRsp carries the command ID, the callbacks, the status
 * and the raw text. CGateRspDictList groups received lines by their numeric response code.
 * CGateRspResult receives the status, code and named values that each command's ProcessResponses
 * derives from those lines.
 */
using System;
using System.Collections.Generic;

namespace SharpCGateCommunicator
{
    public class CGateRspResult
    {
        public ResultStatus Status { get; set; }

        /// <summary>
        /// Dictionary.Add throws when a key is already present, so the ErrorNo, ErrorString and XML
        /// entries can be added only once per result.
        /// </summary>
        public Dictionary<string, String> Dict = new Dictionary<string, string>();

        public int RspCode { get; set; }

        /// <summary>
        /// Gives an empty string for Succ. Otherwise it gives " Result Status:X.", and for Failed
        /// it appends the stored values: for example, " Result Status:Failed. Error No:401 Error
        /// String:x". Reading Dict with the indexer throws KeyNotFoundException if ErrorNo or
        /// ErrorString was never added; a null ErrorString prints as nothing.
        /// </summary>
        public string GetErrorStr()
        {
            string returnStr = "";
            if (Status != ResultStatus.Succ)
            {
                returnStr = " Result Status:" + Status + ".";
                if (Status == ResultStatus.Failed)
                {
                    returnStr += " Error No:" + Dict["ErrorNo"] + " Error String:" + Dict["ErrorString"];
                }
            }
            return returnStr;
        }
    }

    /// <summary>
    /// Maps each response code to its lines in arrival order, so several lines under one code stay
    /// together.
    /// </summary>
    public class CGateRspDictList : System.Collections.Generic.Dictionary<Int32, System.Collections.Generic.List<string>>
    {
        internal void Add(Int32 rspCode, string rspString)
        {
            // The first line for a code creates its list, and later lines are appended; base.Add
            // is used for the new key.
            if (this.ContainsKey(rspCode))
            {
                this[rspCode].Add(rspString);
            }
            else
            {
                var dictList = new List<string>();
                dictList.Add(rspString);
                base.Add(rspCode,dictList);
            }
        }
    }
    public class CGateRsp
    {
        public UInt64 CmdID { get; set; }

        public RspCallBack RspCallBackHandler;

        public OneLineRspCallBack OneLineRspCallBack;

        public ResetTimeoutCallBack ResetTimeoutCallBackHandler;

        public RspStatus CmdRspStatus { get; set; }

        /// <summary>
        /// Raw Response, maybe useful for debug.
        /// </summary>
        public string RspString { get; set; }

        //Rsp=>Result
        public CGateRspResult Result = new CGateRspResult();

        public CGateRspDictList RspDictList = new CGateRspDictList();

        /// <summary>
        /// Get Response String List by Response Code
        /// </summary>
        public System.Collections.Generic.List<string> GetRspStrList(Int32 rspCode)
        {
            // Returns the stored list itself, not a copy, and null for a code that never arrived.
            // The command classes check for that null before calling CatString.
            if(RspDictList.ContainsKey(rspCode))
            {
                return RspDictList[rspCode];
            }
            return null;
        }
    }

}
