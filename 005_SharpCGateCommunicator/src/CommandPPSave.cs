using System.Collections.Generic;
using System;
using System.Globalization;
using SharpLogger;

namespace SharpCGateCommunicator
{
    /// <summary>
    /// Sends a pp save request and reports progress while the save runs. Prepare builds the request
    /// from the program name, the destination and optional tags. While lines arrive,
    /// ProcessOneLineRsp turns each saved progress line into a whole percentage string for
    /// OneLineRspHandler. ProcessResponses then reduces the final reply to a status. A timeout
    /// returns early, code OK is the only success, InvalidRsp is kept apart, and every other code
    /// is stored as Failed.
    /// </summary>
    public class CommandPPSave : CGateCommand
    {
        public string ProgName;
        public string DestinationAddress;
        public List<string> Tags;

        /// <summary>
        /// Override timeout as save takes a while
        /// </summary>
        public override int Timeout
        {
            // 20000, shorter than the pp load timeout of 60000.
            get { return 20000; }
        }

        protected override void Prepare()
        {
            // Same tag joining as pp load: single spaces between tags, with the final space
            // trimmed.
            string strTag = "";
            if (Tags != null)
            {
                foreach (var tag in Tags)
                {
                    strTag = strTag + tag + " ";
                }
                strTag = strTag.TrimEnd(' ');
            }
            // Unlike pp load, no "all" flag is added. For example, CmdID 5, ProgName "p",
            // DestinationAddress "d" and Tags ["a"] give "[5] pp save p d a ", ending in a space.
            SendData = "[" + CmdID + "] pp save " + ProgName + " " + DestinationAddress + " " + (Tags == null ? "" : (strTag + " "));
        }

        /// <summary>
        /// Trigger callback with current progress
        /// </summary>
        protected override void ProcessOneLineRsp(string oneLineRsp)
        {
            // The marker must appear after the first character; a line that starts with
            // "120-saved" sends no progress.
            if (oneLineRsp.IndexOf("120-saved", StringComparison.Ordinal) > 0)
            {
                int space = oneLineRsp.LastIndexOf(' ');
                int slash = oneLineRsp.LastIndexOf('/');
                // For "[5] 120-saved 7/14", the text after the last space and before the last
                // slash is "7", and the text after the slash is "14".
                string numString1 = oneLineRsp.Substring(space + 1, slash - space - 1);
                string numString2 = oneLineRsp.Substring(slash + 1, oneLineRsp.Length - slash-1);
                try
                {
                    int curr = Convert.ToInt32(numString1);
                    int tot = Convert.ToInt32(numString2);
                    if (OneLineRspHandler != null)
                    {
                        // 100 * 7 / 14 = 50, sent as "50"; fractions are truncated by integer
                        // division.
                        OneLineRspHandler((100 * curr/tot).ToString(CultureInfo.InvariantCulture));
                    }
                }
                catch (Exception e)
                {
                    // A conversion or division failure sends no percentage for that line and
                    // leaves the save itself running.
                    Log.Warn("Error parsing pp save progress: " + oneLineRsp + ", error: " + e.Message);
                }
            }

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
                    List<string> strList = Rsp.GetRspStrList(Rsp.Result.RspCode);
                    Rsp.Result.Dict.Add("ErrorString", strList == null ? null : CatString(strList));
                    break;
            }


        }

    }


}
