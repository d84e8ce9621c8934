/*
 * Runs one command against a CGateConnection and collects its reply. Each run calls init, which
 * connects if needed, takes a new ID from CGateCmdID and registers a fresh CGateRsp in the
 * connection's RspList with callbacks into this object. Send then lets a subclass fill SendData in
 * Prepare and transmits it with a priority prefix. SyncExecute polls RspList until
 * RspCallBackHandler marks the ID ready or Timeout passes, retrying per RetryTimes. ASyncExecute
 * returns at once and leaves RspCallBackHandler to process the reply and invoke
 * AsyncRspCallBackHandler. Reply lines carry the ID in square brackets followed by a three-digit
 * code, which FindRspCode and StripRspHeader parse.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Threading;

using SharpLogger;

namespace SharpCGateCommunicator
{
    /// <summary>
    /// Hands out command IDs. The counter is raised under a lock, so concurrent callers get
    /// distinct values, and the first value returned is 1.
    /// </summary>
    public static class CGateCmdID
    {
        private static object CmdIDLock = new object();
        private static UInt64 CmdID;
        public static UInt64 Get()
        {
            UInt64 cmdid;
            lock (CmdIDLock)
            {
                cmdid = ++CmdID;
            }
            return cmdid;
        }
    }

    public class CGateCommand : ICGateCommand
    {
        public CGateConnection CGateConnection { get; set; }

        /// <summary>
        /// Called with the result only for ASyncExecute, after ProcessResponses has run and the
        /// entry has left RspList.
        /// </summary>
        public AsyncRspCallBack AsyncRspCallBackHandler;
        public OneLineRspCallBack OneLineRspHandler;

        public CGateRsp Rsp;

        public string ErrorString { get; set; }

        /// <summary>
        /// Extra attempts SyncExecute makes after the first; with the default 1, a command is sent
        /// at most twice.
        /// </summary>
        private ushort retryTimes = 1;
        public ushort RetryTimes
        {
            get
            {
                return this.retryTimes;
            }
            set
            {
                this.retryTimes = value;
            }
        }

        public CGateCmdSyncType CmdSyncType { get; set; }

        /// <summary>
        /// Milliseconds SyncExecute waits for a reply, counted from the last reset of TimePast;
        /// subclasses can override it.
        /// </summary>
        public virtual int Timeout
        {
            get
            {
                return 10000;
            }
        }

        /// <summary>
        /// Digit written after the ampersand at the start of every sent line; subclasses can
        /// override it.
        /// </summary>
        public virtual int CmdPriority
        {
            get
            {
                return 0x4;
            }
        }

        /// <summary>
        /// Time spent waiting for the current reply. The polling loop adds to it and
        /// ResetTimeoutCallBackHandler zeroes it from the reply side, so both go through
        /// lockResetTime.
        /// </summary>
        private TimeSpan timePast;

        private object lockResetTime = new object();
        public TimeSpan TimePast
        {
            get
            {
                TimeSpan timePassed;
                lock (lockResetTime)
                {
                    timePassed = timePast;
                }
                return timePassed;
            }
            set
            {
                lock (lockResetTime)
                {
                    timePast = value;
                }
            }
        }

        protected virtual string CommandName
        {
            get
            {
                return this.GetType().ToString();
            }
        }

        protected string SendData { get; set; }

        public UInt64 CmdID { get; set; }

        #region RspReady
        /// <summary>
        /// Registered on the response object in init and called through it. It takes the result
        /// code from the final reply line, builds the dict list from all reply lines and marks the
        /// ID ready. For Sync, marking is enough, because ProcessOrWaitForTimeout is polling for
        /// it. For ASync nothing polls, so this method processes the reply, removes the entry and
        /// calls the callback itself.
        /// </summary>
        public void RspCallBackHandler()
        {
            Rsp.Result.RspCode = FindRspCode(Rsp.RspString, this.CmdID);
            Rsp.RspDictList = GenerateRspDictList();

            this.CGateConnection.RspList.MarkRspReady(this.CmdID);
            if (CmdSyncType == CGateCmdSyncType.ASync)
            {
                this.ProcessResponses();

                this.CGateConnection.RspList.Remove(this.CmdID);
                Log.Debug("Remove from RspList for [" + this.CmdID + "]");

                if (AsyncRspCallBackHandler != null)
                {
                    AsyncRspCallBackHandler(Rsp.Result);
                }
            }
        }
        #endregion

        /// <summary>
        /// Registered in init as the response object's one-line callback; the base version does
        /// nothing.
        /// </summary>
        protected virtual void ProcessOneLineRsp(string oneLineString)
        {
        }

        //find rspstring like [CmdID] XXX
        public int FindRspCode(string rawStr, UInt64 CmdID)
        {
            if (rawStr == null)
            {
                return -1;
            }


            //strip ending \n
            rawStr = rawStr.Trim('\r', '\n');

            //strip string to last line only
            string seperator = Environment.NewLine;
            // Only the final line counts: the text after the last Environment.NewLine is kept, so
            // earlier lines of a multi-line reply are ignored.
            int lastIndex = rawStr.LastIndexOf(seperator);
            if (lastIndex >= 0)
            {
                try
                {
                    rawStr = rawStr.Substring(lastIndex + seperator.Length);
                }
                catch (Exception)
                {
                    return -1;
                }
            }

            int rspCode;
            // Example for CmdID 12 and "[12] 200 OK": the tag is found at 0, and the code starts
            // after the four-character tag and one space, at index 5. The three characters "200"
            // parse to 200. A line too short to hold three characters there makes Substring throw;
            // the exception is logged and -1 is returned.
            int rawStrIndex = rawStr.IndexOf("[" + CmdID.ToString() + "]");
            if (rawStrIndex < 0)
            {
                return -1;  //not find, i.e. []
            }

            string rspStr = null;
            try
            {
                rspStr = rawStr.Substring(rawStrIndex + ("[" + CmdID.ToString() + "]").Length + 1, 3);
            }
            catch (Exception ex)
            {
                SharpLogger.Log.Error(ex.ToString());
            }

            if (rspStr != null && int.TryParse(rspStr, out rspCode))
            {
                return rspCode;
            }
            else
            {
                return -1;	//not find
            }
        }

        /// <summary>
        /// Collects every reply line that carries this command's tag and a parsable code, keyed by
        /// that code with the text after the header. Returns null when there is no reply text or no
        /// line qualifies, so callers must check for null.
        /// </summary>
        protected CGateRspDictList GenerateRspDictList()
        {
            CGateRspDictList dicts = new CGateRspDictList();
            if (Rsp == null || Rsp.RspString == null)
            {
                return null;
            }
            string[] lines = Rsp.RspString.Split(
                new[] { "\r\n", "\n" }, StringSplitOptions.None);
            if (lines == null || lines.Count() == 0)
            {
                return null;
            }
            foreach (string line in lines)
            {
                int rspCode = FindRspCode(line, this.CmdID);
                if (rspCode != -1)
                {
                    string rspStr = StripRspHeader(line);
                    if (rspStr != null)
                    {
                        dicts.Add(rspCode, rspStr);
                    }
                }
            }

            if (dicts.Count == 0)
            {
                return null;
            }
            return dicts;
        }

        /// <summary>
        /// Drops the tag and five more characters: the space, the three-digit code and one
        /// separator. For "[12] 200 OK" that is 4 + 5 = 9 characters, leaving "OK". A line ending
        /// right after the code, such as "[12] 200", makes Substring throw; the exception is
        /// logged, null is returned and GenerateRspDictList skips the line.
        /// </summary>
        private string StripRspHeader(string rawStr)
        {
            if (rawStr == null)
            {
                return null;
            }

            int rawStrIndex = rawStr.IndexOf("[" + this.CmdID.ToString() + "]");
            if (rawStrIndex < 0)
                return null;  //not find, i.e. []

            string rspStr = null;
            try
            {
                rspStr = rawStr.Substring(rawStrIndex + ("[" + this.CmdID.ToString() + "]").Length + 5);
            }
            catch (Exception ex)
            {
                SharpLogger.Log.LogException(ex);
            }

            return rspStr;
        }


        #region intextern func

        /// <summary>
        /// Blocks until a reply arrives or every attempt times out, then returns false. The loop
        /// runs while the post-incremented counter is within RetryTimes: with 1, cnt becomes 1 and
        /// then 2, giving two attempts; with 0, one attempt. Each attempt gets a new CmdID and
        /// response entry from init.
        /// </summary>
        public bool SyncExecute()
        {
            this.CmdSyncType = CGateCmdSyncType.Sync;

            int cnt = 0;
            while (cnt++ <= this.RetryTimes)
            {
                if (cnt > 1)
                {
                    Log.Warn("Retry(" + (cnt - 1) + ") CGate Cmd " + this.GetType());
                }

                init();
                Send();

                if (ProcessOrWaitForTimeout())
                {
                    return true;
                }

                Log.Warn("CGate Cmd " + this.GetType() + " rsp timeout.");
            }
            return false;
        }

        /// <summary>
        /// Sends once and returns true at once, with no retry or timeout; the outcome arrives later
        /// through RspCallBackHandler and AsyncRspCallBackHandler.
        /// </summary>
        public bool ASyncExecute()
        {
            this.CmdSyncType = CGateCmdSyncType.ASync;

            init();
            Send();

            return true;
        }

        private void Send()
        {
            this.Prepare();

            // Example: with the default priority 4 and SendData "get x", the sent line is "&4get
            // x". The prefix goes onto whatever SendData holds, so Prepare has to assign SendData
            // afresh for each attempt.
            this.SendData = "&" + this.CmdPriority + this.SendData;
            CGateConnection.Send(this.SendData);

            string cmdtype = (this.CmdSyncType == CGateCmdSyncType.Sync ? "Sync" : "Async");
            Log.Debug($"Issued {this.CommandName} with CmdID:{this.CmdID} with{cmdtype}");
        }

        protected virtual void Prepare()
        {
        }

        /// <summary>
        /// Polls about every millisecond for this CmdID's ready mark. On success, a failed result
        /// gets default ErrorNo and ErrorString entries where they are missing. On timeout, the
        /// entry is marked, a stop is sent for this ID without a callback and ProcessResponses runs
        /// on whatever arrived. In both cases the entry is then removed from RspList.
        /// </summary>
        private bool ProcessOrWaitForTimeout()
        {
            DateTime lastChecked = DateTime.Now;
            this.TimePast = new TimeSpan(0);
            Log.Debug("Timeout for CmdID:" + this.CmdID + " is " + this.Timeout + "ms");
            while (this.TimePast.TotalMilliseconds < this.Timeout)
            {
                if (CGateConnection.RspList.RspReady(this.CmdID))
                {
                    this.ProcessResponses();
                    if (Rsp.Result.Status == ResultStatus.Failed)
                    {
                        //All failures assume error no and error string

                        if (!Rsp.Result.Dict.ContainsKey("ErrorNo"))
                        {
                            Rsp.Result.Dict.Add("ErrorNo", "9999");
                        }
                        if (!Rsp.Result.Dict.ContainsKey("ErrorString"))
                        {
                            Rsp.Result.Dict.Add("ErrorString", "Unspecified error");
                        }
                    }

                    CGateConnection.RspList.Remove(this.CmdID);
                    Log.Debug("Remove from RspList for [" + this.CmdID + "]");

                    return true;
                }
                Thread.Sleep(1);
                // Only the time since the last check is added, so a reset to 0 by an intermediate reply line holds.
                DateTime now = DateTime.Now;
                lock (lockResetTime)
                {
                    timePast += now - lastChecked;
                }
                lastChecked = now;
            }

            Log.Debug("CmdID:" + this.CmdID + " waiting for rsp is timeout!");

            this.CGateConnection.RspList.MarkTimeout(this.CmdID);
            this.CGateConnection.StopAsync(this.CmdID, null);   //no callback
            this.ProcessResponses();

            CGateConnection.RspList.Remove(this.CmdID);
            Log.Debug("Remove from RspList for [" + this.CmdID + "]");

            return false;
        }


        protected virtual void ProcessResponses()
        {
        }

        /// <summary>
        /// Clears ErrorString, connects if the connection is down and throws
        /// CGateUnrecoverableConnectionException if it is still down. CommandStop is not registered
        /// and keeps whatever CmdID it already holds. Every other command gets a new ID and a fresh
        /// response entry wired back to this object, added to RspList before Send runs.
        /// </summary>
        private void init()
        {
            this.ErrorString = String.Empty;

            if (this.CGateConnection.Connected == false)
            {
                this.CGateConnection.Connect();
            }
            if (this.CGateConnection.Connected == false)
            {
                throw new CGateUnrecoverableConnectionException(UnrecoverableConnectionErrorType.SocketUnrecoverableError);
            }

            if (this.GetType() != typeof(CommandStop))
            {
                this.CmdID = CGateCmdID.Get();

                this.Rsp = new CGateRsp();
                this.Rsp.CmdID = this.CmdID;
                this.Rsp.RspCallBackHandler = new RspCallBack(RspCallBackHandler);
                this.Rsp.OneLineRspCallBack = new OneLineRspCallBack(ProcessOneLineRsp);
                this.Rsp.ResetTimeoutCallBackHandler = new ResetTimeoutCallBack(ResetTimeoutCallBackHandler);
                this.Rsp.CmdRspStatus = RspStatus.WaitForRsp;

                this.CGateConnection.RspList.Add(this.Rsp);
            }
            else
            {
                Log.Debug("STOP cmd. Won't be put into RspList");
            }
        }

        #endregion

        #region EventHandler
        private void ResetTimeoutCallBackHandler()
        {
            this.TimePast = new TimeSpan(0);
        }
        #endregion

        #region Utility
        /// <summary>
        /// Joins the strings with no separator; returns null, not an empty string, for a null or
        /// empty list.
        /// </summary>
        public string CatString(List<string> rspStrList)
        {
            if (rspStrList == null || rspStrList.Count == 0)
            {
                return null;
            }
            string rtn = null;
            foreach (string str in rspStrList)
            {
                rtn += str;
            }
            return rtn;
        }

        /// <summary>
        /// Splits each non-empty reply line for the current result code at the first separator into
        /// a Result.Dict entry: with "=", the line "a=b=c" gives key "a" and value "b=c". Lines
        /// without the separator or with an empty key are skipped.
        /// </summary>
        protected virtual void MakeResultDict(string seperator)
        {
            if (string.IsNullOrEmpty(seperator))
            {
                SharpLogger.Log.Error("No seperator and therefore will not make ResultDict.");
                return;
            }
            foreach (string line in this.Rsp.GetRspStrList(this.Rsp.Result.RspCode))
            {
                if (string.IsNullOrEmpty(line) == false)
                {
                    int indexOfSeperator = line.IndexOf(seperator);
                    if (indexOfSeperator >= 0)
                    {
                        string key = line.Substring(0, indexOfSeperator);
                        string value = line.Substring(indexOfSeperator + seperator.Length);
                        if (string.IsNullOrEmpty(key) == false)
                        {
                            this.Rsp.Result.Dict.Add(key, value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds Result.Dict with each key cut to the part after its last separator. Keys that
        /// collapse to one name have their values joined by semicolons in enumeration order: with
        /// "/", keys "x/1/level" and "y/2/level" holding "10" and "20" become "level" with "10;20".
        /// Keys without the separator are kept unchanged.
        /// </summary>
        protected void StripRstDictKeyHeader(string seprator)
        {
            Dictionary<string, string> newDict = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(seprator) || this.Rsp.Result.Dict.Count == 0)
            {
                SharpLogger.Log.Error("seprator/Result.Dict is IsNullOrEmpty! Will not strip off header.");
                return;
            }

            foreach (string key in this.Rsp.Result.Dict.Keys)
            {
                int indexOfSeperator = key.LastIndexOf(seprator);
                if (indexOfSeperator < 0)
                {
                    newDict.Add(key, this.Rsp.Result.Dict[key]);
                    continue;
                }

                string newKeyString = key.Substring(indexOfSeperator + seprator.Length);
                string newValueString = this.Rsp.Result.Dict[key];

                //add new kvp
                if (newDict.ContainsKey(newKeyString))
                {
                    newDict[newKeyString] += ";" + newValueString;
                }
                else
                {
                    newDict.Add(newKeyString, newValueString);
                }
            }
            this.Rsp.Result.Dict = newDict;
        }

        #endregion
    }
}
