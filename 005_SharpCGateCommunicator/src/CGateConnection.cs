/*
 * Maintains one client connection to a C-Gate server, over TLS or plain TCP, and exposes the
 * server's commands as methods. Connect opens the socket, optionally authenticates, starts a
 * self-renewing asynchronous read loop and then tags the session. Each chunk received is appended
 * to a line buffer and split on CRLF. Each complete line is routed, by the bracketed command id at
 * its start, to the callbacks and response list held in RspList. The public API methods build a
 * command object that points back at this connection and block in SyncExecute until that routing
 * marks the command complete or timed out. Writes from any thread pass through a single-slot
 * semaphore, so outgoing lines never interleave.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using SharpLogger;

namespace SharpCGateCommunicator
{
    /// <summary>
    /// One instance carries one session. RspList, the received-text tail and the send semaphore are
    /// shared between callers' threads and the I/O callback thread that runs ReceiveCallback and
    /// SendCallback.
    /// </summary>
    public class CGateConnection
    {
        #region Private fields

        /// <summary>
        /// TCP port read only when Connect runs, so changing it after connecting has no effect
        /// until the next Connect.
        /// </summary>
        private int port = 20123;
        /// <summary>
        /// May hold an IP literal or a host name; Connect tries to parse it as an address first and
        /// falls back to DNS.
        /// </summary>
        private string ipAddrStr = "127.0.0.1";
        /// <summary>
        /// Chosen before Connect: true wraps the socket in an SslStream. After that, reads and
        /// writes pick the TLS path by whether sslStream is set, not by this flag.
        /// </summary>
        private bool secureSocket = true;
        /// <summary>
        /// Set only by a secure Connect; its presence switches PrepareRx, ReceiveCallback and Send
        /// to the TLS path.
        /// </summary>
        private SslStream sslStream;
        /// <summary>
        /// Owns the socket; Connected, plain-mode reads and plain-mode sends all go through its
        /// Client.
        /// </summary>
        private TcpClient tcpClient;
        /// <summary>
        /// Unterminated tail of the received text, kept between reads until a CRLF completes it;
        /// PrepareRx resets it to empty.
        /// </summary>
        private string RspCurLine;

        #endregion Private fields

        #region Public properties

        public int Port
        {
            get { return port; }
            set { port = value; }
        }

        public string IPAddrStr
        {
            get { return ipAddrStr; }
            set { ipAddrStr = value; }
        }

        public bool SecureSocket
        {
            get { return secureSocket; }
            set { secureSocket = value; }
        }

        /// <summary>
        /// Registry of pending commands, their callbacks and their collected response lines;
        /// Connect replaces it with an empty one, so entries from an earlier session do not carry
        /// over.
        /// </summary>
        public CGateRspList RspList { get; set; }

        public bool Connected
        {
            get
            {
                // tcpClient is null before the first Connect, and its Client can be null once the
                // client has been closed; either case reports false instead of throwing.
                if (tcpClient == null || tcpClient.Client == null)
                {
                    return false;
                }

                // Socket.Connected reflects the state as of the last I/O, so a peer that has gone
                // away may still read as connected until a read or write fails.
                return tcpClient.Connected;
            }
        }

        #endregion Public properties

        #region Connection Control

        /// <summary>
        /// Never throws. Every failure, including DNS lookup, TCP connect and TLS authentication,
        /// is logged and swallowed, so callers must check Connected afterwards. The read loop is
        /// started before the session tag is sent because TagSessionId waits for a reply that can
        /// only arrive through that loop.
        /// </summary>
        public void Connect()
        {
            RspList = new CGateRspList();
            try
            {
                IPAddress ipAddr;

                try
                {
                    ipAddr =
                        IPAddress.Parse(IPAddrStr);
                }
                catch (Exception e)
                {
                    Log.LogException(e);

                    // Only the first resolved address is tried; if resolution itself fails, the
                    // exception reaches the outer catch and Connect returns with no connection.
                    IPHostEntry ipHostInfo = Dns.GetHostEntry(IPAddrStr);
                    ipAddr = ipHostInfo.AddressList[0];
                }

                Log.Debug("Connecting to {0}:{1}", ipAddr, Port);

                // Blocks until the TCP connection is made or fails; a failure is caught by the
                // outer handler.
                tcpClient = new TcpClient(ipAddr.ToString(), Port);

                if (SecureSocket)
                {
                    // false means closing the SslStream does not close the inner network stream,
                    // which is why Disconnect closes tcpClient separately. The two callbacks
                    // supply the server-certificate decision and the client certificate offered
                    // during the handshake.
                    sslStream = new SslStream(tcpClient.GetStream(), false,
                        ValidateServerCertificate, CertificateSelectionCallback);
                    try
                    {
                        try
                        {
                            Log.Debug(
                                String.Format("Authenticating with {0}:{1} (first attempt).", ipAddr,
                                    Port));

                            // The string is the target host name passed to the TLS handshake.
                            sslStream.AuthenticateAsClient("Kipper Client");
                        }
                        catch (Exception e)
                        {
                            Log.LogException(e);
                            if (e.InnerException != null)
                            {
                                Log.Fatal("Inner exception: {0}",
                                    e.InnerException.GetType().FullName);
                                Log.Fatal("Inner exception message: {0}", e.InnerException.Message);
                            }

                            // Waits two seconds, then retries once on the same SslStream; a second
                            // failure falls through to the outer catch below.
                            Thread.Sleep(2000);

                            Log.Debug(
                                String.Format("Authenticating with {0}:{1} (second attempt).",
                                    ipAddr, Port));

                            sslStream.AuthenticateAsClient("Kipper Client");
                        }
                    }
                    catch (Exception e)
                    {
                        Log.LogException(e);
                        if (e.InnerException != null)
                        {
                            Log.Fatal("Inner exception: {0}", e.InnerException.GetType().FullName);
                            Log.Fatal("Inner exception message: {0}", e.InnerException.Message);
                        }

                        Log.Fatal("Authentication FAILED. Closing the connection.");

                        // Closing here leaves Connected false; returning skips PrepareRx, so no
                        // read loop is started for this attempt.
                        tcpClient.Close();

                        return;
                    }
                }

                // Must run before TagSessionId: that command blocks for its reply, and replies are
                // read only by the loop started here.
                PrepareRx();

                // Every successful Connect sends this tag as its first command.
                TagSessionId("Toolkit-CSharp");
            }
            catch (Exception e)
            {
                Log.LogException(e);
            }
        }

        /// <summary>
        /// Tolerates being called before Connect, because each resource is checked for null first.
        /// Closing the TcpClient makes the pending read fail or return zero bytes, and either
        /// outcome ends the receive loop through ReceiveCallback's exception handlers or its
        /// zero-byte branch.
        /// </summary>
        public void Disconnect()
        {
            if (tcpClient != null)
            {
                tcpClient.Close();
            }

            if (sslStream != null)
            {
                // Flushed before closing so any buffered TLS data is pushed out.
                sslStream.Flush();
                sslStream.Close();
                sslStream.Dispose();
            }

            if (RspList != null)
            {
                RspList.Clear();
            }

            Log.Debug("Connection to {0}:{1} is closed.", ipAddrStr, port);
        }

        #endregion Connection Control

        #region Communication Features

        /// <summary>
        /// Prepare Rx data callback.
        /// It is a internal function which shouldn't be called outside.
        /// </summary>
        private void PrepareRx()
        {
            try
            {
                // Discards any partial line left from an earlier connection, so it is not joined
                // to the first line of this one.
                RspCurLine = "";

                // Create the state object.
                StateObject objStateObject = new StateObject {workSocket = tcpClient.Client};

                // Begin receiving the data from the remote device.
                if (sslStream != null)
                {
                    // Only one read is outstanding at a time; each completed read lands in
                    // ReceiveCallback, which issues the next one with the same state object.
                    sslStream.BeginRead(objStateObject.buffer, 0, StateObject.bufferSize,
                        ReceiveCallback, objStateObject);
                }
                else
                {
                    // Plain-mode reads go straight to the socket, using the same buffer and
                    // callback.
                    tcpClient.Client.BeginReceive(objStateObject.buffer, 0, StateObject.bufferSize, SocketFlags.None,
                    ReceiveCallback, objStateObject);
                }
            }
            catch (Exception e)
            {
                Log.Error(e.ToString());
                Log.LogException(e);
            }
        }

        /// <summary>
        /// Runs on an I/O thread for each completed read. It decodes the bytes as UTF-8, hands them
        /// to AddRsp, then starts the next read with the same state object and buffer. The loop
        /// stops without rearming when the socket reports disconnected, when zero bytes arrive, or
        /// when any exception is thrown. Only PrepareRx, called from Connect, starts a new loop.
        /// </summary>
        private void ReceiveCallback(IAsyncResult ar)
        {
            try
            {
                StateObject so = (StateObject) ar.AsyncState;

                Socket soc = so.workSocket;

                String content = "";

                if ((so == null) || (so.workSocket == null) || (so.workSocket.Connected != true))
                {
                    return;
                }
                if (sslStream != null)
                {
                    // EndRead completes the read begun on this same stream; bytesRead is at most
                    // StateObject.bufferSize.
                    int bytesRead = sslStream.EndRead(ar);

                    if (bytesRead > 0)
                    {
                        // Only the bytes actually read are decoded; the rest of the reused buffer
                        // still holds data from earlier reads.
                        content = Encoding.UTF8.GetString(so.buffer, 0, bytesRead);
                        AddRsp(content);
                    }
                    else
                    {
                        return; // the server closed the connection: no more data
                    }
                }
                else
                {
                    // Plain mode completes the read on the socket carried in the state object.
                    int bytesRead = soc.EndReceive(ar);

                    if (bytesRead > 0)
                    {
                        content = Encoding.UTF8.GetString(so.buffer, 0, bytesRead);
                        AddRsp(content);
                    }
                    else
                    {
                        return; // the server closed the connection: no more data
                    }
                }

                // Get the rest of the data.
                if (sslStream != null)
                {
                    // Rearmed only after AddRsp has returned, so lines are processed in arrival
                    // order by one callback at a time.
                    sslStream.BeginRead(so.buffer, 0, StateObject.bufferSize, ReceiveCallback, so);
                }
                else
                {
                    tcpClient.Client.BeginReceive(so.buffer, 0, StateObject.bufferSize, SocketFlags.None,
                        ReceiveCallback, so);
                }
            }
            catch (IOException ioe)
            {
                // A broken TLS or socket stream lands here. The loop is not rearmed, so no further
                // responses are read on this connection.
                Log.Error("CGate communication error.");
                Log.LogException(ioe);

                Log.Error("CGate communication error in ReceiveCallback");
                Log.Fatal(ioe.Message);

                if (ioe.InnerException != null)
                {
                    Log.Fatal(ioe.InnerException.Message);
                }
            }
            catch (Exception e)
            {
                // Other failures also end the loop, for example a stream disposed by Disconnect.
                Log.Error(e.ToString());
                Log.LogException(e);
            }
        }

        /// <summary>
        /// Joins the new text to the held tail and passes each complete CRLF-terminated line,
        /// without its terminator, to ProcessOneLineRsp; whatever follows the last CRLF stays in
        /// RspCurLine. Example: reads "[5] 200 O" then "K\r\n[6] 3". The first read processes
        /// nothing and peeks id 5. The second processes "[5] 200 OK", keeps "[6] 3" and peeks id 6.
        /// </summary>
        private void AddRsp(string strResponse)
        {
            RspCurLine += strResponse;

            // Ordinal search, so only the exact CR LF pair ends a line; a lone LF stays inside the
            // buffered text.
            int pos = RspCurLine.IndexOf("\r\n", StringComparison.Ordinal);

            while (pos >= 0)
            {
                try
                {
                    ProcessOneLineRsp(RspCurLine.Substring(0, pos));
                }
                catch (Exception e)
                {
                    // A line that cannot be processed (or a callback that throws) is logged and
                    // skipped; the lines after it, and the next reads, are still processed.
                    Log.LogException(e);
                }
                // Skips the two-character terminator. An empty line between two CRLFs is processed
                // as an empty string and rejected for having no id.
                RspCurLine = RspCurLine.Substring(pos + 2);
                pos = RspCurLine.IndexOf("\r\n", StringComparison.Ordinal);
            }

            // Runs on the unfinished tail, so a long reply that is still arriving keeps its
            // command's timeout from expiring.
            PeekCmdIDAndResetTimer(RspCurLine);
        }

        /// <summary>
        /// Only resets the timeout; it stores nothing in RspList and calls no response callback. An
        /// empty tail, or one whose bracketed id is not yet complete, yields id 0 and is ignored.
        /// </summary>
        private void PeekCmdIDAndResetTimer(string rspCurLine)
        {
            var cmdId = RspCmdID(rspCurLine);

            if (cmdId == 0)
            {
                return;
            }

            Log.Debug("Got PEEK CMD id:" + cmdId);

            ResetTimeoutCallBack delResetTimeout = RspList.FindResetTimeoutCallback(cmdId);
            if (delResetTimeout != null)
            {
                Log.Debug("Reset Timeout for CMD id:" + cmdId);
                delResetTimeout();
            }
        }

        /// <summary>
        /// Routes one complete line to its command by id, in this order: reset the timeout timer,
        /// drop the line if the command already timed out, let the per-line callback see it, store
        /// it, and, if it is the final line, take out the collected lines and run the completion
        /// callback. The completion callback therefore always runs after its last line has been
        /// added.
        /// </summary>
        private void ProcessOneLineRsp(string oneLineStr)
        {
            // Braces are doubled only in the logged copy, so the logger does not read them as
            // format placeholders; callbacks and RspList receive the original line.
            string xmlstr = oneLineStr.Replace("{", "{{").Replace("}", "}}");

            // Lines longer than 200 characters are cut to their first 200 in the log.
            Log.Debug("RX:" + (xmlstr.Length > 200 ? xmlstr.Substring(0, 200) + "......" : xmlstr));

            //得到rsp cmd id
            var cmdId = RspCmdID(oneLineStr);

            // Lines without a usable bracketed numeric id are logged and dropped here.
            if (cmdId == 0)
            {
                Log.Warn("Invalid rsp cmd id.");
                return;
            }

            ResetTimeoutCallBack delResetTimeout = RspList.FindResetTimeoutCallback(cmdId);
            if (delResetTimeout != null)
            {
                delResetTimeout();
            }

            // A command that has already timed out gets no callbacks and no stored line, even if
            // its reply arrives late.
            if (RspList.IsTimeout(cmdId))
            {
                return;
            }

            //找到对应的回调函数
            OneLineRspCallBack delOneLineRsp = RspList.FindOneLineRspCallback(cmdId);
            if (delOneLineRsp != null)
            {
                // Invoked synchronously on the read thread, so a slow handler delays every later
                // line. If it throws, AddRsp logs the exception and this line is never stored.
                delOneLineRsp(oneLineStr);
            }

            //将本行加入result表
            RspList.Add(cmdId, oneLineStr);

            //判断是否接收完毕一个请求
            var isLastCmd = IsLastRspLine(cmdId, oneLineStr);

            if (isLastCmd) //一个CMD的应答结束
            {
                //先找到处理函数
                RspCallBack delRsp = RspList.FindRspCallback(cmdId);

                //将已经接受得到的应答文本全部取出来
                //最后将这个Key从RspList中移除。
                RspList.FindRsp(cmdId);

                //处理函数不为空， 则调用
                if (delRsp != null)
                {
                    // Runs on the read thread after the collected lines have been taken out of
                    // RspList.
                    delRsp();
                }
            }
        }

        /// <summary>
        /// Decides completion from the character after the three-digit code that follows the id: a
        /// space ends the reply, and anything else, such as '-', means more lines follow. Example:
        /// in "[12] 200 OK", "[12]" is 4 characters at index 0, so index 0 + 4 + 4 = 8 holds ' '
        /// and the result is true. In "[12] 300-x", index 8 holds '-' and the result is false.
        /// </summary>
        private bool IsLastRspLine(ulong cmdId, string oneLineStr)
        {
            // Looks for the exact id in brackets, so a different bracketed number appearing
            // earlier in the line is not matched.
            var pos = oneLineStr.IndexOf("[" + cmdId + "]");
            if (pos < 0)
            {
                return false;
            }

            // If the line ends before that position, Substring throws; AddRsp catches and logs the
            // exception after the line has already been stored.
            string rspStr = oneLineStr.Substring(pos + ("[" + cmdId + "]").Length + 4, 1);

            if ((rspStr != null) && rspStr.Equals(" "))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the unsigned number between the first '[' and the next ']'; 0 means no id, so
        /// command ids in use are non-zero. Examples: "[42] 200 OK" gives 42; "[] x", "[4a] x", "no
        /// id" and a number above ulong.MaxValue all give 0.
        /// </summary>
        private ulong RspCmdID(string oneLineStr)
        {
            int leftbracket = oneLineStr.IndexOf("[");

            int rightbracket = -1;

            if (leftbracket >= 0)
            {
                rightbracket = oneLineStr.IndexOf("]", leftbracket);
            }
            else
            {
                return 0;
            }

            // A right bracket index of -1 means there is no closing bracket; a difference of 1
            // means the brackets are adjacent and empty.
            if ((rightbracket <= 0) || ((rightbracket - leftbracket) <= 1))
            {
                return 0;
            }

            string strCmdId = oneLineStr.Substring(leftbracket + 1, rightbracket - leftbracket - 1);
            ulong cmdID;

            // TryParse with default styles also accepts surrounding whitespace, so "[ 7 ]" gives
            // 7; text that is not an unsigned integer, or that overflows, gives 0.
            if (ulong.TryParse(strCmdId, out cmdID))
            {
                return cmdID;
            }

            return 0;
        }

        public static bool ValidateServerCertificate(object sender, X509Certificate certificate,
            X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            Log.Debug("Validating server certificate (sslPolicyErrors = {0})", sslPolicyErrors);

            return true;
        }

        /// <summary>
        /// Loads the client certificate offered in the TLS handshake from client.p12 in the
        /// executable's directory, reading the file on each call; the callback's arguments are not
        /// consulted.
        /// </summary>
        private X509Certificate CertificateSelectionCallback(object sender,
            string targethost, X509CertificateCollection localcertificates,
            X509Certificate remotecertificate, string[] acceptableissuers)
        {
            string certificatePath = Path.GetDirectoryName(Application.ExecutablePath) +
                                     (Path.DirectorySeparatorChar + "client.p12");
            X509Certificate2 cert = new X509Certificate2(certificatePath, "<certificate-password>");

            Log.Debug("Selected certificate: {0}", certificatePath);

            return cert;
        }

        /// <summary>
        /// Initial count 1: at most one Send writes at a time, and in plain mode the slot stays
        /// taken until SendCallback runs.
        /// </summary>
        private SemaphoreSlim sem = new SemaphoreSlim(1);

        /// <summary>
        /// Blocks the caller until earlier sends have released the semaphore. In TLS mode the bytes
        /// are written and flushed before Send returns. In plain mode Send returns once the send is
        /// queued, and a later failure appears only in the log. Exceptions raised while starting
        /// the write are logged and rethrown to the caller.
        /// </summary>
        public void Send(string sendData)
        {
            Log.Debug("Tx: to (" + IPAddrStr + ")" + sendData);

            // Each command is one newline-terminated line; a trailing newline already supplied by
            // the caller is kept, not doubled.
            if (!sendData.EndsWith("\n"))
            {
                sendData += '\n';
            }

            var byteData = Encoding.UTF8.GetBytes(sendData);

            //seqlize the send.
            sem.Wait();

            if (sslStream != null)
            {
                try
                {
                    // Written synchronously: Mono's SslStream queues BeginWrite behind the pending BeginRead.
                    sslStream.Write(byteData, 0, byteData.Length);
                    sslStream.Flush();
                }
                catch (Exception e)
                {
                    Log.LogException(e);

                    throw;
                }
                finally
                {
                    sem.Release();
                }
            }
            else
            {
                //non-secure mode
                try
                {
                    // tcpClient is passed as the async state; SendCallback uses the field directly
                    // instead.
                    tcpClient.Client.BeginSend(byteData, 0, byteData.Length, SocketFlags.None, SendCallback, tcpClient);
                }
                catch (Exception e)
                {
                    Log.LogException(e);

                    // SendCallback, which releases the semaphore, will not run.
                    sem.Release();
                    throw;
                }
            }
        }

        /// <summary>
        /// Completes a plain-mode send on an I/O thread. The finally block releases the slot
        /// whether or not EndSend succeeded, so one failed send does not block every later one.
        /// </summary>
        private void SendCallback(IAsyncResult ar)
        {
            try
            {
                tcpClient.Client.EndSend(ar);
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

        #endregion Communication Features

        #region CGate API

        /// <summary>
        /// Every API method follows one pattern. It creates a command, points it at this connection
        /// and sets its arguments. It then runs SyncExecute, which blocks until the command
        /// completes or times out, and returns its Result. None of these methods checks Connected
        /// first.
        /// </summary>
        public CGateRspResult DBGetXml(string dbAddress)
        {
            CommandDBGetXml cmdDbGetXml = new CommandDBGetXml();
            cmdDbGetXml.CGateConnection = this;
            cmdDbGetXml.DbAddress = dbAddress;
            cmdDbGetXml.SyncExecute();
            return cmdDbGetXml.Rsp.Result;
        }

        public CGateRspResult DBSave(string fileName)
        {
            CommandDBSave cmdDBSave = new CommandDBSave();
            cmdDBSave.CGateConnection = this;
            cmdDBSave.FileName = fileName;
            cmdDBSave.SyncExecute();
            return cmdDBSave.Rsp.Result;
        }

        public CGateRspResult DBSet(string address, string value)
        {
            CommandDBSet cmdDBSet = new CommandDBSet();
            cmdDBSet.CGateConnection = this;
            cmdDBSet.Address = address;
            cmdDBSet.Value = value;
            cmdDBSet.SyncExecute();
            return cmdDBSet.Rsp.Result;
        }

        public CGateRspResult Get(string objIdentifier)
        {
            CommandGet cmdGetMsg = new CommandGet();
            cmdGetMsg.CGateConnection = this;
            cmdGetMsg.ObjIdentifier = objIdentifier;
            cmdGetMsg.SyncExecute();
            return cmdGetMsg.Rsp.Result;
        }

        /// <summary>
        /// Unlike the one-argument overload, this one sets Parameter and a per-call GetCmdTimeout,
        /// which defaults to 10000.
        /// </summary>
        public CGateRspResult Get(string objIdentifier, string parameter, int timeout = 10000)
        {
            CommandGet cmdGetMsg = new CommandGet()
            {
                CGateConnection = this,
                ObjIdentifier = objIdentifier,
                Parameter = parameter,
                GetCmdTimeout = timeout
            };

            cmdGetMsg.SyncExecute();
            return cmdGetMsg.Rsp.Result;
        }

        public CGateRspResult NetOpen(string address)
        {
            CommandNetOpen cmdNetOpenMsg = new CommandNetOpen();
            cmdNetOpenMsg.CGateConnection = this;
            cmdNetOpenMsg.Address = address;
            cmdNetOpenMsg.SyncExecute();
            return cmdNetOpenMsg.Rsp.Result;
        }

        public CGateRspResult PPEnd(string progName)
        {
            CommandPPEnd cmdPPEndMsg = new CommandPPEnd();
            cmdPPEndMsg.CGateConnection = this;
            cmdPPEndMsg.ProgName = progName;
            cmdPPEndMsg.SyncExecute();
            return cmdPPEndMsg.Rsp.Result;
        }

        public CGateRspResult PPGet(string progName, string parameterName)
        {
            CommandPPGet cmdPPGet = new CommandPPGet();
            cmdPPGet.CGateConnection = this;
            cmdPPGet.ProgName = progName;
            cmdPPGet.ParameterName = parameterName;
            cmdPPGet.SyncExecute();
            return cmdPPGet.Rsp.Result;
        }

        public CGateRspResult PPLoad(string progName, string sourceAddress)
        {
            CommandPPLoad cmdPPLoad = new CommandPPLoad();
            cmdPPLoad.CGateConnection = this;
            cmdPPLoad.ProgName = progName;
            cmdPPLoad.SourceAddress = sourceAddress;
            cmdPPLoad.LoadAll = false;
            cmdPPLoad.Tags = null;
            cmdPPLoad.SyncExecute();
            return cmdPPLoad.Rsp.Result;
        }

        /// <summary>
        /// Sets RetryTimes to 0, which PPLoad leaves at the command's default, and hands the
        /// progress handler to the command as its OneLineRspHandler.
        /// </summary>
        public CGateRspResult PPLoadAll(string progName, string sourceAddress, OneLineRspCallBack loadSaveProgressHandler)
        {
            CommandPPLoad cmdPPLoad = new CommandPPLoad();
            cmdPPLoad.CGateConnection = this;
            cmdPPLoad.ProgName = progName;
            cmdPPLoad.SourceAddress = sourceAddress;
            cmdPPLoad.LoadAll = true;
            cmdPPLoad.Tags = null;
            cmdPPLoad.OneLineRspHandler = loadSaveProgressHandler;
            cmdPPLoad.RetryTimes = 0;
            cmdPPLoad.SyncExecute();
            return cmdPPLoad.Rsp.Result;
        }

        /// <summary>
        /// Same as the two-argument PPLoad, but restricted to the given tags instead of a null tag
        /// list.
        /// </summary>
        public CGateRspResult PPLoad(string progName, string sourceAddress, System.Collections.Generic.List<string> tags)
        {
            CommandPPLoad cmdPPLoad = new CommandPPLoad();
            cmdPPLoad.CGateConnection = this;
            cmdPPLoad.ProgName = progName;
            cmdPPLoad.SourceAddress = sourceAddress;
            cmdPPLoad.Tags = tags;
            cmdPPLoad.LoadAll = false;
            cmdPPLoad.SyncExecute();
            return cmdPPLoad.Rsp.Result;
        }

        /// <summary>
        /// Tagged form of PPLoadAll, also with RetryTimes 0 and the progress handler.
        /// </summary>
        public CGateRspResult PPLoadAll(string progName, string sourceAddress,
            System.Collections.Generic.List<string> tags, OneLineRspCallBack loadSaveProgressHandler)
        {
            CommandPPLoad cmdPPLoad = new CommandPPLoad();
            cmdPPLoad.CGateConnection = this;
            cmdPPLoad.ProgName = progName;
            cmdPPLoad.SourceAddress = sourceAddress;
            cmdPPLoad.Tags = tags;
            cmdPPLoad.LoadAll = true;
            cmdPPLoad.OneLineRspHandler = loadSaveProgressHandler;
            cmdPPLoad.RetryTimes = 0;
            cmdPPLoad.SyncExecute();
            return cmdPPLoad.Rsp.Result;
        }

        public CGateRspResult PPLock(string lockName, string address)
        {
            CommandPPLock cmdPPLock = new CommandPPLock();
            cmdPPLock.CGateConnection = this;
            cmdPPLock.LockName = lockName;
            cmdPPLock.Address = address;
            cmdPPLock.SyncExecute();
            return cmdPPLock.Rsp.Result;
        }

        /// <summary>
        /// Tags null selects the untagged save; the overload below passes a tag list.
        /// </summary>
        public CGateRspResult PPSave(string progName, string destAddress, OneLineRspCallBack loadSaveProgressHandler)
        {
            CommandPPSave cmdPPSave = new CommandPPSave();
            cmdPPSave.CGateConnection = this;
            cmdPPSave.ProgName = progName;
            cmdPPSave.DestinationAddress = destAddress;
            cmdPPSave.Tags = null;
            cmdPPSave.OneLineRspHandler = loadSaveProgressHandler;
            cmdPPSave.SyncExecute();
            return cmdPPSave.Rsp.Result;
        }

        public CGateRspResult PPSave(string progName, string destAddress,
            System.Collections.Generic.List<string> tags, OneLineRspCallBack loadSaveProgressHandler)
        {
            CommandPPSave cmdPPSave = new CommandPPSave();
            cmdPPSave.CGateConnection = this;
            cmdPPSave.ProgName = progName;
            cmdPPSave.DestinationAddress = destAddress;
            cmdPPSave.Tags = tags;
            cmdPPSave.OneLineRspHandler = loadSaveProgressHandler;
            cmdPPSave.SyncExecute();
            return cmdPPSave.Rsp.Result;
        }

        public CGateRspResult PPSet(string progName, string paraName, string newParaValue)
        {
            CommandPPSet cmdPPSet = new CommandPPSet();
            cmdPPSet.CGateConnection = this;
            cmdPPSet.ProgName = progName;
            cmdPPSet.ParaName = paraName;
            cmdPPSet.NewParaValue = newParaValue;
            cmdPPSet.SyncExecute();
            return cmdPPSet.Rsp.Result;
        }

        public CGateRspResult PPStart(string progName, string lockName)
        {
            CommandPPStart cmdPPStart = new CommandPPStart();
            cmdPPStart.CGateConnection = this;
            cmdPPStart.ProgName = progName;
            cmdPPStart.LockName = lockName;
            cmdPPStart.SyncExecute();
            return cmdPPStart.Rsp.Result;
        }

        public CGateRspResult PPUnits()
        {
            CommandPPUnits cmdPPUnits = new CommandPPUnits();
            cmdPPUnits.CGateConnection = this;
            cmdPPUnits.SyncExecute();
            return cmdPPUnits.Rsp.Result;
        }

        public CGateRspResult PPUnlock(string lockName)
        {
            CommandPPUnlock cmdPPUnlock = new CommandPPUnlock();
            cmdPPUnlock.CGateConnection = this;
            cmdPPUnlock.LockName = lockName;
            cmdPPUnlock.SyncExecute();
            return cmdPPUnlock.Rsp.Result;
        }

        public CGateRspResult ProjectLoad(string projectName)
        {
            CommandProjectLoad cmdProjectLoad = new CommandProjectLoad();
            cmdProjectLoad.CGateConnection = this;
            cmdProjectLoad.ProjectName = projectName;
            cmdProjectLoad.SyncExecute();
            return cmdProjectLoad.Rsp.Result;
        }

        public CGateRspResult ProjectSave(string projectName)
        {
            CommandProjectSave cmdProjectSave = new CommandProjectSave();
            cmdProjectSave.CGateConnection = this;
            cmdProjectSave.ProjectName = projectName;
            cmdProjectSave.SyncExecute();
            return cmdProjectSave.Rsp.Result;
        }

        public CGateRspResult DBGet(string address)
        {
            CommandDBGet cmdDBGet = new CommandDBGet();
            cmdDBGet.CGateConnection = this;
            cmdDBGet.Address = address;
            cmdDBGet.SyncExecute();
            return cmdDBGet.Rsp.Result;
        }

        public CGateRspResult ProjectUse(string projectName)
        {
            CommandProjectUse cmdProjectUse = new CommandProjectUse();
            cmdProjectUse.CGateConnection = this;
            cmdProjectUse.ProjectName = projectName;
            cmdProjectUse.SyncExecute();
            return cmdProjectUse.Rsp.Result;
        }

        /// <summary>
        /// Sends the command with ProjectName null, unlike the overload that names a project.
        /// </summary>
        public CGateRspResult ProjectUse()
        {
            CommandProjectUse cmdProjectUse = new CommandProjectUse();
            cmdProjectUse.CGateConnection = this;
            cmdProjectUse.ProjectName = null;
            cmdProjectUse.SyncExecute();
            return cmdProjectUse.Rsp.Result;
        }

        /// <summary>
        /// Get list of PPs which are in this C-Gate project which can be controlled
        /// via unit programming.
        /// </summary>
        public CGateRspResult PPGetUnitSpec(string unitSpecFile)
        {
            CommandPPGetUnitSpec cmdPPGetUnitSpec = new CommandPPGetUnitSpec();
            cmdPPGetUnitSpec.CGateConnection = this;
            cmdPPGetUnitSpec.UnitSpecFile = unitSpecFile;
            cmdPPGetUnitSpec.SyncExecute();
            return cmdPPGetUnitSpec.Rsp.Result;
        }

        public CGateRspResult PPInfo(string progName)
        {
            CommandPPInfo cmdPPInfo = new CommandPPInfo();
            cmdPPInfo.CGateConnection = this;
            cmdPPInfo.ProgName = progName;
            cmdPPInfo.SyncExecute();
            return cmdPPInfo.Rsp.Result;
        }

        /// <summary>
        /// On success, FileDownloadProjectImages reads the file content from Result.Dict under
        /// "Base64 File Info", base64-encoded.
        /// </summary>
        public CGateRspResult FileDownload(string filepath)
        {
            var cmdFileDownload = new CommandFileDownload();
            cmdFileDownload.CGateConnection = this;
            cmdFileDownload.filePath = filepath;
            cmdFileDownload.SyncExecute();
            return cmdFileDownload.Rsp.Result;
        }

        /// <summary>
        /// Lists the project's picture files with FileDirProjectImages, then downloads each one in
        /// turn with a blocking FileDownload. Downloads that do not succeed are skipped without
        /// error, so the result can be shorter than the listing. Each entry pairs the last four
        /// characters of the file name's text before its first dot with a decoded copy of the
        /// image. Example: "Home-DLTD-Pic0003.bmp" gives the key "0003".
        /// </summary>
        public System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, Image>> FileDownloadProjectImages(string strProject)
        {
            System.Collections.Generic.List<string> projImgLink = FileDirProjectImages(strProject);
            System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, Image>> projectImages = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, Image>>();
            foreach (string strImg in projImgLink)
            {
                // Builds the same %PROJ%-relative path that FileDirProjectImages listed from,
                // adding the file name.
                CGateRspResult rspR = FileDownload("%PROJ%/" + strProject + "/" + strImg);
                if (rspR.Status == ResultStatus.Succ)
                {
                    string base64String = rspR.Dict["Base64 File Info"];
                    // Malformed base64 throws FormatException, which is not caught in this method.
                    byte[] imageBytes = Convert.FromBase64String(base64String);
                    MemoryStream ms = new MemoryStream(imageBytes, 0, imageBytes.Length);

                    // Convert byte[] to Image: a copy, as an image read from a stream needs that
                    // stream for as long as it lives, and ms is closed below.
                    Image image;
                    using (Image streamed = Image.FromStream(ms))
                    {
                        image = new Bitmap(streamed);
                    }
                    string strImgName = strImg.Split('.')[0];
                    projectImages.Add(new System.Collections.Generic.KeyValuePair<string, Image>(strImgName.Substring(strImgName.Length - 4), image));
                    ms.Dispose();
                    ms.Close();
                }
            }

            return projectImages;
        }

        public CGateRspResult FileDir(string filepath)
        {
            var cmdFileDir = new CGateConnection.CommandFileDir();
            cmdFileDir.CGateConnection = this;
            cmdFileDir.filePath = filepath;
            cmdFileDir.SyncExecute();
            return cmdFileDir.Rsp.Result;
        }

        public System.Collections.Generic.List<string> FileDirProjectImages(string strProject)
        {
            // A failed listing returns an empty list rather than throwing.
            CGateRspResult rspD = FileDir("%PROJ%/" + strProject);
            System.Collections.Generic.List<string> projImgLink = new System.Collections.Generic.List<string>();
            if (rspD.Status == ResultStatus.Succ)
            {
                // Files are kept only when they start with the project name followed by
                // "-DLTD-Pic" and end with ".bmp"; both tests are case-sensitive. Example: for
                // project "Home", "Home-DLTD-Pic0001.bmp" is kept and "Home.xml" is not.
                string strImgName = strProject + "-DLTD-Pic";
                // The Dict keys are the file names that CommandFileDir parsed from its 305 lines.
                foreach (System.Collections.Generic.KeyValuePair<string, string> item in rspD.Dict)
                {
                    if (item.Key.EndsWith(".bmp") && item.Key.StartsWith(strImgName))
                        projImgLink.Add(item.Key);
                }
            }

            return projImgLink;
        }

        /// <summary>
        /// Set the label on the application address, e.g. Mains16.
        /// </summary>
        /// <param name="appAddress">Lighting application (1-255 or "LIGHTING") or Trigger application (202-239, 255 or "TRIGGER").</param>
        /// <param name="language">Language (0-11, "ENGLISH" or "CANTONESE" only).</param>
        /// <param name="groupNumber">Group Address (0-255 or address string)</param>
        /// <param name="variant">Variant (1 - n)</param>
        /// <param name="textLabel">The text label</param>
        /// <returns>The command response</returns>
        public CGateRspResult LightingLabel(string appAddress, int language, int groupNumber, int variant, string textLabel)
        {
            // Options "text" with UnicodeVersion false. The lighting variants pass ActionSelector
            // -1, while the trigger variants pass the caller's value through.
            CommandLabel cmdLightingLabel = new CommandLabel()
            {
                CGateConnection = this,
                UnicodeVersion = false,
                Options = "text",
                ActionSelector = -1,
                Application = "LIGHTING",
                ApplicationAddress = appAddress,
                GroupNumber = groupNumber,
                Language = language,
                Variant = variant,
                TextLabel = textLabel
            };

            cmdLightingLabel.SyncExecute();
            return cmdLightingLabel.Rsp.Result;
        }

        /// <summary>
        /// Choose language by Unicode string. Before using this command, the
        /// application must have been previously authenticated using either
        /// the LABEL STRING LANGUAGE or LABEL REAL LANGUAGE commands.
        /// </summary>
        /// <param name="appAddress">Lighting application (1-255 or "LIGHTING") or Trigger application (202-239, 255 or "TRIGGER").</param>
        /// <param name="language">Language (0-11, "ENGLISH" or "CANTONESE" only).</param>
        /// <param name="groupNumber">Group Address (0-255 or address string)</param>
        /// <param name="variant">Variant (1 - n)</param>
        /// <param name="textLabel">The text label</param>
        /// <returns>The command response</returns>
        public CGateRspResult LightingUnicodeLabel(string appAddress, int language, int groupNumber, int variant, string textLabel)
        {
            // Leaves Options unset and sets LabelCmdTimeout to 20000; the plain text variants keep
            // the command's default timeout.
            CommandLabel cmdLightingLabel = new CommandLabel()
            {
                CGateConnection = this,
                UnicodeVersion = true,
                ActionSelector = -1,
                Application = "LIGHTING",
                ApplicationAddress = appAddress,
                GroupNumber = groupNumber,
                Language = language,
                Variant = variant,
                TextLabel = textLabel,
                LabelCmdTimeout = 20000
            };

            cmdLightingLabel.SyncExecute();
            return cmdLightingLabel.Rsp.Result;
        }

        /// <summary>
        /// Set the label on the application address, e.g. GSM01.
        /// </summary>
        /// <param name="appAddress">Lighting application (1-255 or "LIGHTING") or Trigger application (202-239, 255 or "TRIGGER").</param>
        /// <param name="language">Language (0-11, "ENGLISH" or "CANTONESE" only).</param>
        /// <param name="groupNumber">Group Address (0-255 or address string)</param>
        /// <param name="actionSelector">Written into the flag field of name-change telegrams if "ACTION" keyword is specified. Ignored otherwise. Value is 0 to 248 or 255. If 255 is specified, it means the value is to be left unchanged</param>
        /// <param name="variant">Variant (1 - n)</param>
        /// <param name="textLabel">The text label</param>
        /// <returns>The command response</returns>
        public CGateRspResult TriggerLabel(string appAddress, int language, int groupNumber, int actionSelector, int variant, string textLabel)
        {
            // Same settings as LightingLabel, except that Application is "TRIGGER" and the
            // caller's actionSelector is passed through.
            CommandLabel cmdTriggerLabel = new CommandLabel()
            {
                CGateConnection = this,
                UnicodeVersion = false,
                Options = "text",
                ActionSelector = actionSelector,
                Application = "TRIGGER",
                ApplicationAddress = appAddress,
                GroupNumber = groupNumber,
                Language = language,
                Variant = variant,
                TextLabel = textLabel
            };

            cmdTriggerLabel.SyncExecute();
            return cmdTriggerLabel.Rsp.Result;
        }

        /// <summary>
        /// Choose language by Unicode string. Before using this command, the
        /// application must have been previously authenticated using either
        /// the LABEL STRING LANGUAGE or LABEL REAL LANGUAGE commands.
        /// </summary>
        /// <param name="appAddress">Lighting application (1-255 or "LIGHTING") or Trigger application (202-239, 255 or "TRIGGER").</param>
        /// <param name="language">Language (0-11, "ENGLISH" or "CANTONESE" only).</param>
        /// <param name="groupNumber">Group Address (0-255 or address string)</param>
        /// <param name="actionSelector">Written into the flag field of name-change telegrams if "ACTION" keyword is specified. Ignored otherwise. Value is 0 to 248 or 255. If 255 is specified, it means the value is to be left unchanged</param>
        /// <param name="variant">Variant (1 - n)</param>
        /// <param name="textLabel">The text label</param>
        /// <returns>The command response</returns>
        public CGateRspResult TriggerUnicodeLabel(string appAddress, int language, int groupNumber, int actionSelector, int variant, string textLabel)
        {
            // Same settings as LightingUnicodeLabel, except that Application is "TRIGGER" and the
            // caller's actionSelector is passed through.
            CommandLabel cmdTriggerLabel = new CommandLabel()
            {
                CGateConnection = this,
                UnicodeVersion = true,
                Application = "TRIGGER",
                ApplicationAddress = appAddress,
                GroupNumber = groupNumber,
                ActionSelector = actionSelector,
                Language = language,
                Variant = variant,
                TextLabel = textLabel,
                LabelCmdTimeout = 20000
            };

            cmdTriggerLabel.SyncExecute();
            return cmdTriggerLabel.Rsp.Result;
        }

        /// <summary>
        /// Set the dynamic label on the application address, e.g. Mains16.
        /// </summary>
        /// <param name="appAddress">Lighting application (1-255 or "LIGHTING") or Trigger application (202-239, 255 or "TRIGGER").</param>
        /// <param name="language">Language (0-11, "ENGLISH" or "CANTONESE" only).</param>
        /// <param name="groupNumber">Group Address (0-255 or address string)</param>
        /// <param name="variant">Variant (1 - n)</param>
        /// <param name="iconSelector">The standard icon selector, valid values are format [0x0000 - 0xFFFF]</param>
        /// <param name="verticalOffset">Vertical offset from top (0-12)</param>
        /// <param name="icon">Bitmap of the icon ([1-64] x [1-16])</param>
        /// <param name="overrideSizeLimits">Allowing more than 64x12 bitmap</param>
        /// <returns>The command response</returns>
        public CGateRspResult LightingDynamic(string appAddress, int language, int groupNumber, int variant,
                                              int iconSelector, int verticalOffset, Bitmap icon, bool overrideSizeLimits = false)
        {
            // The width value must be exactly divisible by eight (8).
            // Padding is added if necessary.
            int iconWidth = icon.Width % 8 == 0 ? icon.Width : ((icon.Width / 8) + 1) * 8;
            // Width example: a 20-pixel icon rounds up to 24, since 20 % 8 is 4 and (20 / 8 + 1) *
            // 8 = 24. A 70-pixel icon becomes 72 and then, without overrideSizeLimits, 64. The
            // height needs no rounding.
            int iconHeight = icon.Height;

            // With overrideSizeLimits true neither dimension is capped, so the encoded payload
            // grows with the full bitmap.
            if (!overrideSizeLimits)
            {
                // Limit the width and height to 64, 16
                if (iconWidth > 64)
                {
                    iconWidth = 64;
                }

                if (iconHeight > 16)
                {
                    iconHeight = 16;
                }
            }

            // Dynamic labels carry the bitmap itself as hex in IconBytes, with the padded width
            // and capped height sent alongside, and allow a 60000 command timeout.
            CommandLabel cmdLightingLabel = new CommandLabel()
            {
                CGateConnection = this,
                UnicodeVersion = false,
                Options = "dynamic",
                Application = "LIGHTING",
                ApplicationAddress = appAddress,
                GroupNumber = groupNumber,
                ActionSelector = -1, // Not applicable for LIGHTING. Check documentation
                Language = language,
                Variant = variant,
                IconSelector = iconSelector,
                IconWidth = iconWidth,
                IconHeight = iconHeight,
                VerticalOffset = verticalOffset,
                LabelCmdTimeout = 60000,
                IconBytes = EncodeIcon(icon, iconWidth, iconHeight)
            };

            cmdLightingLabel.SyncExecute();
            return cmdLightingLabel.Rsp.Result;
        }

        /// <summary>
        /// Set the dynamic label on the application address, e.g. GSM01.
        /// </summary>
        /// <param name="appAddress">Lighting application (1-255 or "LIGHTING") or Trigger application (202-239, 255 or "TRIGGER").</param>
        /// <param name="language">Language (0-11, "ENGLISH" or "CANTONESE" only).</param>
        /// <param name="groupNumber">Group Address (0-255 or address string)</param>
        /// <param name="actionSelector">Written into the flag field of name-change telegrams if "ACTION" keyword is specified. Ignored otherwise. Value is 0 to 248 or 255. If 255 is specified, it means the value is to be left unchanged</param>
        /// <param name="variant">Variant (1 - n)</param>
        /// <param name="iconSelector">The standard icon selector, valid values are format [0x0000 - 0xFFFF]</param>
        /// <param name="verticalOffset">Vertical offset from top (0-12)</param>
        /// <param name="icon">Bitmap of the icon ([1-64] x [1-16])</param>
        /// <returns>The command response</returns>
        public CGateRspResult TriggerDynamic(string appAddress, int language, int groupNumber, int actionSelector,
                                             int variant, int iconSelector, int verticalOffset, Bitmap icon)
        {
            // The width value must be exactly divisible by eight (8).
            // Padding is added if necessary.
            int iconWidth = icon.Width % 8 == 0 ? icon.Width : ((icon.Width / 8) + 1) * 8;

            // Limit the width and height to 64, 16
            if (iconWidth > 64)
            {
                iconWidth = 64;
            }

            // Unlike LightingDynamic, this method has no override, so icons are always cropped to
            // 64 by 16.
            int iconHeight = icon.Height;
            if (iconHeight > 16)
            {
                iconHeight = 16;
            }

            // Same command as LightingDynamic, except that Application is "TRIGGER" and the
            // caller's actionSelector is passed through.
            CommandLabel cmdTriggerLabel = new CommandLabel()
            {
                CGateConnection = this,
                UnicodeVersion = false,
                Options = "dynamic",
                Application = "TRIGGER",
                ApplicationAddress = appAddress,
                GroupNumber = groupNumber,
                ActionSelector = actionSelector,
                Language = language,
                Variant = variant,
                IconSelector = iconSelector,
                IconWidth = iconWidth,
                IconHeight = iconHeight,
                VerticalOffset = verticalOffset,
                LabelCmdTimeout = 60000,
                IconBytes = EncodeIcon(icon, iconWidth, iconHeight)
            };

            cmdTriggerLabel.SyncExecute();
            return cmdTriggerLabel.Rsp.Result;
        }

        /// <summary>
        /// Change a standard (ASCII) label to an icon, e.g. Mains16.
        /// </summary>
        /// <param name="appAddress">Lighting application (1-255 or "LIGHTING") or Trigger application (202-239, 255 or "TRIGGER").</param>
        /// <param name="language">Language (0-11, "ENGLISH" or "CANTONESE" only).</param>
        /// <param name="groupNumber">Group Address (0-255 or address string)</param>
        /// <param name="variant">Variant (1 - n)</param>
        /// <param name="iconSelector">The standard icon selector, valid values are format [0x0000 - 0xFFFF]</param>
        /// <returns>The command response</returns>
        public CGateRspResult LightingIcon(string appAddress, int language, int groupNumber, int variant, int iconSelector)
        {
            // The icon option sends only iconSelector; no bitmap or size is set on the command.
            CommandLabel cmdIconLabel = new CommandLabel()
            {
                CGateConnection = this,
                UnicodeVersion = false,
                Options = "icon",
                ActionSelector = -1, // Not applicable for LIGHTING. Check documentation
                Application = "LIGHTING",
                ApplicationAddress = appAddress,
                GroupNumber = groupNumber,
                Language = language,
                Variant = variant,
                IconSelector = iconSelector,
                LabelCmdTimeout = 60000
            };

            cmdIconLabel.SyncExecute();
            return cmdIconLabel.Rsp.Result;
        }

        /// <summary>
        /// Change a standard (ASCII) label to an icon, e.g. GSM01.
        /// </summary>
        /// <param name="appAddress">Lighting application (1-255 or "LIGHTING") or Trigger application (202-239, 255 or "TRIGGER").</param>
        /// <param name="language">Language (0-11, "ENGLISH" or "CANTONESE" only).</param>
        /// <param name="groupNumber">Group Address (0-255 or address string)</param>
        /// <param name="actionSelector">Written into the flag field of name-change telegrams if "ACTION" keyword is specified. Ignored otherwise. Value is 0 to 248 or 255. If 255 is specified, it means the value is to be left unchanged</param>
        /// <param name="variant">Variant (1 - n)</param>
        /// <param name="iconSelector">The standard icon selector, valid values are format [0x0000 - 0xFFFF]</param>
        /// <returns>The command response</returns>
        public CGateRspResult TriggerIcon(string appAddress, int language, int groupNumber, int actionSelector, int variant, int iconSelector)
        {
            // Trigger form of LightingIcon, passing the caller's actionSelector through.
            CommandLabel cmdIconLabel = new CommandLabel()
            {
                CGateConnection = this,
                UnicodeVersion = false,
                Options = "icon",
                ActionSelector = actionSelector,
                Application = "TRIGGER",
                ApplicationAddress = appAddress,
                GroupNumber = groupNumber,
                Language = language,
                Variant = variant,
                IconSelector = iconSelector,
                LabelCmdTimeout = 60000
            };

            cmdIconLabel.SyncExecute();
            return cmdIconLabel.Rsp.Result;
        }

        /// <summary>
        /// Packs the bitmap at one bit per pixel, row by row, with width / 8 bytes per row and the
        /// leftmost pixel in each byte's top bit. It returns the bytes as uppercase hex, two
        /// characters each, and any pixel whose ARGB differs from opaque white sets its bit.
        /// Example: width 24 and height 5 give 3 bytes per row, 15 bytes and 30 hex characters;
        /// pixel (10, 2) sets bit 0x20 of byte 3 * 2 + 10 / 8 = 7.
        /// </summary>
        private string EncodeIcon(Bitmap icon, int width, int height)
        {
            // Only pixels inside both the bitmap and the requested size are read. Columns added by
            // rounding the width up stay zero, and rows beyond a cropped height are not encoded.
            int heightToUse = (height < icon.Height) ? height : icon.Height;
            int widthToUse = (width < icon.Width) ? width : icon.Width;

            int actualWidth = width / 8;
            // Every caller in this class passes a width that is a multiple of 8, so width / 8
            // drops no columns.
            byte[] byteArray = new byte[actualWidth * height];
            for (int y = 0; y < heightToUse; y++)
            {
                for (int x = 0; x < widthToUse; x++)
                {
                    // Ignore white pixel
                    if (icon.GetPixel(x, y).ToArgb() != Color.White.ToArgb())
                    {
                        int arrayindex = actualWidth * y + x / 8;
                        byte data = (byte)(1 << (7 - (x % 8)));
                        byteArray[arrayindex] |= data;
                    }
                }
            }

            // Concatenates one pair of hex digits per byte, in array order, so the first row's
            // bytes come first.
            return byteArray.Aggregate("", (current, b) => current + String.Format("{0:X2}", b));
        }

        /// <summary>
        /// Blocking ramp; RampAsync below sends the same command without waiting for the reply.
        /// </summary>
        public CGateRspResult Ramp(string objectIdentifier, string rampLevel, string rampTime, bool force)
        {
            CommandRamp ramp = new CommandRamp();
            ramp.ObjectIdentifier = objectIdentifier;
            ramp.RampLevel = rampLevel;
            ramp.RampTime = rampTime;
            ramp.Force = force;
            ramp.CGateConnection = this;
            ramp.SyncExecute();
            return ramp.Rsp.Result;
        }

        /// <summary>
        /// Returns ASyncExecute's result straight away; the optional callback is handed to the
        /// command for its reply.
        /// </summary>
        public bool RampAsync(string objectIdentifier, string rampLevel, string rampTime,
            bool force, AsyncRspCallBack asyncResponseCallback = null)
        {
            CommandRamp ramp = new CommandRamp()
            {
                ObjectIdentifier = objectIdentifier,
                RampLevel = rampLevel,
                RampTime = rampTime,
                Force = force,
                CGateConnection = this,
                AsyncRspCallBackHandler = asyncResponseCallback
            };

            return ramp.ASyncExecute();
        }

        public CGateRspResult PPResetToDefaults(string progName)
        {
            CommandPPResetToDefaults cmdPPResetToDefaults = new CommandPPResetToDefaults();
            cmdPPResetToDefaults.CGateConnection = this;
            cmdPPResetToDefaults.ProgName = progName;
            cmdPPResetToDefaults.SyncExecute();
            return cmdPPResetToDefaults.Rsp.Result;
        }

        /// <summary>
        /// timeout defaults to 10000 and is stored as DoCmdTimeout.
        /// </summary>
        public CGateRspResult Do(string address, string method, int timeout = 10000)
        {
            CommandDo cmdDo = new CommandDo()
            {
                CGateConnection = this,
                Address = address,
                Method = method,
                DoCmdTimeout = timeout
            };

            cmdDo.SyncExecute();
            return cmdDo.Rsp.Result;
        }

        public CGateRspResult LabelClearEdlt(string address)
        {
            CommandLabelClearEdlt cmdLabelClearEdlt = new CommandLabelClearEdlt()
            {
                CGateConnection = this,
                Address = address
            };

            cmdLabelClearEdlt.SyncExecute();
            return cmdLabelClearEdlt.Rsp.Result;
        }

        /// <summary>
        /// Connect calls this right after starting the read loop, so Connect blocks until the reply
        /// arrives or the command times out.
        /// </summary>
        public CGateRspResult TagSessionId(string tagName)
        {
            CommandSessionIdTag cmdTagSessionId = new CommandSessionIdTag();
            cmdTagSessionId.CGateConnection = this;
            cmdTagSessionId.TagName = tagName;
            cmdTagSessionId.SyncExecute();
            return cmdTagSessionId.Rsp.Result;
        }

        /// <summary>
        /// targetCmdID is the bracketed id of an earlier command; the method returns without
        /// waiting for the stop to be confirmed.
        /// </summary>
        public bool StopAsync(ulong targetCmdID, AsyncRspCallBack asyncResponseCallback = null)
        {
            CommandStop cmdStop = new CommandStop()
            {
                TargetCmdID = targetCmdID,
                CGateConnection = this,
                AsyncRspCallBackHandler = asyncResponseCallback
            };

            return cmdStop.ASyncExecute();
        }

        /// <summary>
        /// Use this command to test accessing an address in a project
        /// without loading the project first. Sort of ping command.
        /// </summary>
        /// <param name="project">Project name</param>
        /// <param name="address">Network Address</param>
        /// <returns>Command response</returns>
        public CGateRspResult NetPingu(string project, string address)
        {
            CommandNetPingu cmdNetPingu = new CommandNetPingu()
            {
                CGateConnection = this,
                Address = address,
                Project = project
            };

            cmdNetPingu.SyncExecute();
            return cmdNetPingu.Rsp.Result;
        }

        public CGateRspResult NoOp()
        {
            CommandNoOp cmdNoOpMsg = new CommandNoOp();
            cmdNoOpMsg.CGateConnection = this;
            cmdNoOpMsg.SyncExecute();
            return cmdNoOpMsg.Rsp.Result;
        }

        public CGateRspResult GetAllSessions()
        {
            CommandSessionIdAll cmdGetAllSessions = new CommandSessionIdAll();
            cmdGetAllSessions.CGateConnection = this;
            cmdGetAllSessions.SyncExecute();
            return cmdGetAllSessions.Rsp.Result;
        }

        public CGateRspResult DBAdd(string address)
        {
            CommandDBAdd cmdDBAdd = new CommandDBAdd();
            cmdDBAdd.CGateConnection = this;
            cmdDBAdd.Address = address;
            cmdDBAdd.SyncExecute();
            return cmdDBAdd.Rsp.Result;
        }

        public CGateRspResult PPCancelLock(string address)
        {
            PPCancelLock cmdPPCancelLock = new PPCancelLock();
            cmdPPCancelLock.CGateConnection = this;
            cmdPPCancelLock.Address = address;
            cmdPPCancelLock.SyncExecute();
            return cmdPPCancelLock.Rsp.Result;
        }

        public CGateRspResult PPLockList()
        {
            CommandPPListLock cmdPPListLock = new CommandPPListLock();
            cmdPPListLock.CGateConnection = this;
            cmdPPListLock.SyncExecute();
            return cmdPPListLock.Rsp.Result;
        }

        #endregion

        #region Cmds

        /// <summary>
        /// Nested command for listing a server directory. Prepare formats the request line with the
        /// command id. Once the command has completed or timed out, ProcessResponses turns the
        /// collected reply lines into Result.Status and Result.Dict.
        /// </summary>
        public class CommandFileDir : CGateCommand
        {
            /// <summary>
            /// Appended unquoted after "File Dir "; FileDir sets it before SyncExecute.
            /// </summary>
            public string filePath;

            protected override void Prepare()
            {
                // Example: CmdID 7 and filePath "%PROJ%/Home" give "[7] File Dir %PROJ%/Home".
                SendData = "[" + CmdID + "] File Dir " + filePath;
            }

            protected override void ProcessResponses()
            {
                Log.Debug("Process from " + GetType() + " for [" + CmdID + "]");

                // Timeout is checked first, before RspCode is looked at.
                if (Rsp.CmdRspStatus == RspStatus.Timeout)
                {
                    Rsp.Result.Status = ResultStatus.Timeout;
                    return;
                }

                switch (Rsp.Result.RspCode)
                {
                    case (int)RspCodeEnum.InvalidRsp:
                        Rsp.Result.Status = ResultStatus.InvalidRsp;
                        return;

                    // Code 305 marks directory entry lines; every line with that code is read back
                    // from the response.
                    case 305:
                        {
                            Rsp.Result.Status = ResultStatus.Succ;
                            var rspList = Rsp.GetRspStrList(305);

                            foreach (string rsp in rspList)
                            {
                                // The name is the text inside the first pair of double quotes, and
                                // the value is what follows, up to the next quote or the end.
                                // Example: [7] 305-"a.bmp" 1024 splits into "[7] 305-", "a.bmp"
                                // and " 1024".
                                var rspparts = rsp.Split(new char[] { '"' });
                                Rsp.Result.Dict.Add(rspparts[1], rspparts[2]);
                            }
                        }
                        break;

                    // Any other code is a failure. Its number is stored under ErrorNo, and the
                    // lines for that code, joined by CatString, are stored under ErrorString, or
                    // null when there are none.
                    default:
                        {
                            Rsp.Result.Status = ResultStatus.Failed;
                            Rsp.Result.Dict.Add("ErrorNo", Rsp.Result.RspCode.ToString());
                            var RspTextList = Rsp.GetRspStrList(Rsp.Result.RspCode);
                            Rsp.Result.Dict.Add("ErrorString", RspTextList == null ? null : CatString(RspTextList));
                        }
                        break;
                }
            }
        }

        #endregion
    }
}
