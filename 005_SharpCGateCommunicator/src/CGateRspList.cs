/*
 * Keeps the pending responses of sent commands in a list where every public operation waits on one
 * SemaphoreSlim of count one. A sender adds a CGateRsp, incoming lines are appended to its
 * RspString by command ID, its status is later set to ready or timed out, and callers poll that
 * status, fetch its callbacks or the whole entry, and finally remove it. Each lookup uses the
 * first entry whose CmdID matches. Every operation logs and swallows exceptions, and then returns
 * false or null.
 */
using System;
using System.Linq;
using System.Threading;
using SharpLogger;
using System.Collections.Generic;

namespace SharpCGateCommunicator
{
    /// <summary>
    /// The semaphore is not reentrant. A member that, from inside its try block, called another
    /// member of this class that also waits on it would block forever.
    /// </summary>
    public class CGateRspList : System.Collections.Generic.List<CGateRsp>
    {
        //SemaphoreSlim is used instead of lock, because lock is not easily accomodated with async await operations.
        private SemaphoreSlim sem = new SemaphoreSlim(1);

        /// <summary>
        /// Wait blocks the calling thread until no other operation on this list is running. An
        /// empty list, an unknown ID or a caught exception all give false.
        /// </summary>
        public bool Contains(UInt64 cmdId)
        {
            bool bRes = false;

            sem.Wait();

            CGateRsp rspRes = null;
			try
			{
                if (this != null && this.Count > 0)
                    rspRes = this.FirstOrDefault(e => e.CmdID == cmdId);

                if (rspRes != null)
                    bRes = true;
            }
			catch (Exception e)
			{
				Log.Error(e.ToString());
				Log.LogException(e);
			}
			finally
			{
				sem.Release();
			}

            return bRes;
        }

        /// <summary>
        /// The new modifier only hides List.Add, so a call made through a List&lt;CGateRsp&gt;
        /// reference runs the base method without the semaphore. No check is made for an existing
        /// CmdID, so a second entry with the same ID is never reached by any lookup here.
        /// </summary>
        public new void Add(CGateRsp rsp)
        {
            sem.Wait();
			
            try
            {
                base.Add(rsp);
			}
			catch (Exception e)
			{
				Log.Error(e.ToString());
				Log.LogException(e);
			}
			finally
			{
				sem.Release();
			}
        }

        /// <summary>
        /// Appends one received line to the matching entry, separating lines with CRLF. With
        /// RspString null or empty, adding "a" gives "a"; then adding "b" gives "a\r\nb". A line
        /// whose ID has no entry is dropped without a log message.
        /// </summary>
        public void Add(UInt64 cmdId, string rspOneLine)
        {
            sem.Wait();
            CGateRsp rspRes = null;
			try
			{
                if (this != null && this.Count > 0)
                    rspRes = this.FirstOrDefault(e => e.CmdID == cmdId);

                if (rspRes != null)
                {
                    if (String.IsNullOrEmpty(rspRes.RspString))
                        rspRes.RspString = rspOneLine;
                    else
                        rspRes.RspString = rspRes.RspString + "\r\n" + rspOneLine;
                }
			}
			catch (Exception e)
			{
				Log.Error(e.ToString());
				Log.LogException(e);
			}
			finally
			{
				sem.Release();
			}
        }

        /// <summary>
        /// Only returns the delegate and does not invoke it. The caller runs it after the semaphore
        /// is released, so a callback that uses this list again does not block.
        /// </summary>
        public RspCallBack FindRspCallback(UInt64 cmdId)
        {
            RspCallBack cb = null;

            sem.Wait();

            CGateRsp rspRes = null;
			try
			{
                if (this != null && this.Count > 0)
                    rspRes = this.FirstOrDefault(e => e.CmdID == cmdId);

                if (rspRes != null)
                    cb = rspRes.RspCallBackHandler;
			}
			catch (Exception e)
			{
				Log.Error(e.ToString());
				Log.LogException(e);
			}
			finally
			{
				sem.Release();
			}

            return cb;
        }

        /// <summary>
        /// Same lookup as FindRspCallback, but returns the per-line delegate; null when the ID is
        /// unknown or the entry has none.
        /// </summary>
        public OneLineRspCallBack FindOneLineRspCallback(UInt64 cmdId)
        {
            OneLineRspCallBack cb = null;

            sem.Wait();

            CGateRsp rspRes = null;
            try
            {
                if (this != null && this.Count > 0)
                    rspRes = this.FirstOrDefault(e => e.CmdID == cmdId);

                if (rspRes != null)
                    cb = rspRes.OneLineRspCallBack;
            }
            catch (Exception e)
            {
                Log.Error(e.ToString());
                Log.LogException(e);
            }
            finally
            {
                sem.Release();
            }

            return cb;
        }

        /// <summary>
        /// Remove(rspRes) binds to List&lt;CGateRsp&gt;.Remove, because a CGateRsp cannot convert
        /// to UInt64, so it does not wait on the semaphore a second time. Only the first matching
        /// entry is removed.
        /// </summary>
        public void Remove(UInt64 cmdId)
        {
            sem.Wait();

            CGateRsp rspRes = null;
			try
			{
                if (this != null && this.Count > 0)
                    rspRes = this.FirstOrDefault(e => e.CmdID == cmdId);

                if (rspRes != null)
                    Remove(rspRes);
			}
			catch (Exception e)
			{
				Log.Error(e.ToString());
				Log.LogException(e);
			}
			finally
			{
				sem.Release();
			}
        }


        /// <summary>
        /// Hides List.Clear so that clearing waits its turn behind other operations on this list;
        /// through a base-class reference the lock is skipped.
        /// </summary>
        public new void Clear()
        {
            sem.Wait();
			try
			{
                base.Clear();
			}
			catch (Exception e)
			{
				Log.Error(e.ToString());
				Log.LogException(e);
			}
			finally
			{
				sem.Release();
			}
        }

        /// <summary>
        /// Gives false both for an unknown ID and for an entry in any status other than RspReady,
        /// so a poller cannot tell a missing entry from a pending one.
        /// </summary>
        public bool RspReady(UInt64 cmdId)
        {
            bool bRes = false;

            sem.Wait();

            CGateRsp rspRes = null;
			try
			{
                if (this != null && this.Count > 0)
                    rspRes = this.FirstOrDefault(e => e.CmdID == cmdId);

                if (rspRes == null)
                    bRes = false;
                else
                    bRes = (rspRes.CmdRspStatus == RspStatus.RspReady);
			}
			catch (Exception e)
			{
				Log.Error(e.ToString());
				Log.LogException(e);
			}
			finally
			{
				sem.Release();
			}

            return bRes;
        }

        /// <summary>
        /// Returns the stored CGateRsp object itself, since it is a class. Reads and writes made
        /// through it after this call are not covered by the semaphore.
        /// </summary>
        public CGateRsp FindRsp(UInt64 cmdId)
        {
            sem.Wait();

            CGateRsp rspRes = null;
			try
			{
                if (this != null && this.Count > 0)
                    rspRes = this.FirstOrDefault(e => e.CmdID == cmdId);
			}
			catch (Exception e)
			{
				Log.Error(e.ToString());
				Log.LogException(e);
			}
			finally
			{
				sem.Release();
			}

            return rspRes;
        }

        /// <summary>
        /// Sets the status only when an entry exists; an unknown ID is ignored silently.
        /// </summary>
        public void MarkRspReady(UInt64 cmdId)
        {
            sem.Wait();
            CGateRsp rspRes = null;
			try
			{
                if (this != null && this.Count > 0)
                    rspRes = this.FirstOrDefault(e => e.CmdID == cmdId);

                if (rspRes != null)
                    rspRes.CmdRspStatus = RspStatus.RspReady;
			}
			catch (Exception e)
			{
				Log.Error(e.ToString());
				Log.LogException(e);
			}
			finally
			{
				sem.Release();
			}
        }

        /// <summary>
        /// Like MarkRspReady, but sets Timeout, which IsTimeout reports and each command's
        /// ProcessResponses checks first.
        /// </summary>
        public void MarkTimeout(UInt64 cmdId)
        {
            sem.Wait();
            CGateRsp rspRes = null;
			try
			{
                if (this != null && this.Count > 0)
                    rspRes = this.FirstOrDefault(e => e.CmdID == cmdId);

                if (rspRes != null)
                    rspRes.CmdRspStatus = RspStatus.Timeout;
			}
			catch (Exception e)
			{
				Log.Error(e.ToString());
				Log.LogException(e);
			}
			finally
			{
				sem.Release();
			}
        }

        /// <summary>
        /// Returns the entry's ResetTimeoutCallBackHandler, or null for an unknown ID, for the
        /// caller to invoke outside the lock.
        /// </summary>
        public ResetTimeoutCallBack FindResetTimeoutCallback(UInt64 cmdId)
        {
            ResetTimeoutCallBack cb = null;


            sem.Wait();

            CGateRsp rspRes = null;
			try
			{
                if (this != null && this.Count > 0)
                    rspRes = this.FirstOrDefault(e => e.CmdID == cmdId);

                if (rspRes != null)
                    cb = rspRes.ResetTimeoutCallBackHandler;
			}
			catch (Exception e)
			{
				Log.Error(e.ToString());
				Log.LogException(e);
			}
			finally
			{
				sem.Release();
			}
            return cb;
        }

        /// <summary>
        /// The return inside try still runs the finally block, so the semaphore is released on this
        /// path too.
        /// </summary>
        public bool IsTimeout(UInt64 cmdId)
        {
            sem.Wait();

            CGateRsp rspRes = null;
			try
			{
                if (this != null && this.Count > 0)
                    rspRes = this.FirstOrDefault(e => e.CmdID == cmdId);

                if (rspRes != null)
                    return (rspRes.CmdRspStatus == RspStatus.Timeout);
			}
			catch (Exception e)
			{
				Log.Error(e.ToString());
				Log.LogException(e);
			}
			finally
			{
				sem.Release();
			}

            return false;
        }

    }
}
