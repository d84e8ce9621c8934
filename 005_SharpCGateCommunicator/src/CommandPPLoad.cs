using System;
using System.Collections.Generic;
using System.Globalization;
using SharpLogger;

namespace SharpCGateCommunicator
{
    /// <summary>
    /// Sends a pp load request and reports progress while the load runs. Prepare joins the optional
    /// tags and appends "all" when LoadAll is set. While lines arrive, ProcessOneLineRsp turns each
    /// read progress line into a whole percentage string for OneLineRspHandler. Once the reply is
    /// complete, ProcessResponses reduces it to a status. A timeout returns early, code OK is the
    /// only success, and other codes become Failed with ErrorNo and ErrorString.
    /// </summary>
    public class CommandPPLoad : CGateCommand
    {
        public List<string> Tags { get; set; }
        public string ProgName { get; set; }
        public string SourceAddress { get; set; }
        public bool LoadAll { get; set; }

        /// <summary>
        /// Override timeout as load takes a while
        /// </summary>
        public override int Timeout
        {
            // 60000, the longest timeout among these commands.
            get { return 60000; }
        }

        protected override void Prepare()
        {
            // Tags are joined by single spaces, and the final space is trimmed before the line is
            // built.
            string strTag = "";
            if (Tags != null)
            {
                foreach (var tag in Tags)
                {
                    strTag = strTag + tag + " ";
                }
                strTag = strTag.TrimEnd(' ');
            }
            // For example, CmdID 5, ProgName "p", SourceAddress "s", Tags ["a","b"] and LoadAll
            // true give "[5] pp load p s a b all". With Tags null and LoadAll false, the line ends
            // in a space after "s". A non-null empty Tags list adds one more space.
            SendData = "[" + CmdID + "] pp load " + ProgName + " " + SourceAddress + " " + (Tags == null ? "" : strTag + " ") + (LoadAll ? "all" : "");
        }

        /// <summary>
        /// Trigger callback with current progress
        /// </summary>
        protected override void ProcessOneLineRsp(string oneLineRsp)
        {
            // The test is > 0, not >= 0, so the marker must come after at least one character; a
            // line that begins with "120-read" is ignored.
            if (oneLineRsp.IndexOf("120-read", StringComparison.Ordinal) > 0)
            {
                int space = oneLineRsp.LastIndexOf(' ');
                int slash = oneLineRsp.LastIndexOf('/');
                // The text between the last space and the last slash is the current count, and the
                // text after the slash is the total. For "[5] 120-read 30/120", this gives "30"
                // and "120".
                string numString1 = oneLineRsp.Substring(space + 1, slash - space - 1);
                string numString2 = oneLineRsp.Substring(slash + 1, oneLineRsp.Length - slash-1);
                try
                {
                    int curr = Convert.ToInt32(numString1);
                    int tot = Convert.ToInt32(numString2);
                    if (OneLineRspHandler != null)
                    {
                        // Integer arithmetic truncates: 30 of 120 gives 100 * 30 / 120 = 25, sent
                        // as "25". A zero total throws DivideByZeroException, which the catch
                        // below logs.
                        OneLineRspHandler((100 * curr/tot).ToString(CultureInfo.InvariantCulture));
                    }
                }
                catch (Exception e)
                {
                    // A progress line that cannot be converted or divided is only logged as a
                    // warning; the load itself continues and no percentage is sent for that line.
                    Log.Warn("Error parsing pp load progress: " + oneLineRsp + ", error: " + e.Message);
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
