/*
 * Keeps one TCP connection to a server on the loopback address, optionally wrapped in TLS, and
 * turns its byte stream into text lines. StartClient connects and, when secure, authenticates. It
 * then starts a read loop in which ReceiveCallback decodes each chunk as UTF-8, splits it on CRLF
 * and raises ReceivedMessage once per complete non-empty line, carrying any partial line into the
 * next read. Send adds a newline and writes through the TLS stream under a semaphore or with an
 * asynchronous socket send, reconnecting and retrying on certain exceptions. Exceptions caught in
 * the connect, receive and send-completion paths are passed to ReceivedMessage as text, so
 * handlers see them as ordinary lines.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

using SharpLogger;

namespace SharpCGateCommunicator
{
    public class AsynchronousClient
    {

        // The port number for CGate service
        private const int Port = 20023;
        /// <summary>
        /// Used instead of Port when StartClient is asked for a secure socket.
        /// </summary>
        private const int SecurePort = 20123;
        /// <summary>
        /// Remembered by StartClient so that Send can reconnect in the same mode when it retries.
        /// </summary>
        private bool SecureSocket = false;

        /// <summary>
        /// Non-null only after a secure StartClient; every read and write path tests it to choose
        /// between TLS and the plain socket.
        /// </summary>
        private SslStream sslStream;
        /// <summary>
        /// Replaced on every StartClient call, including the reconnects Send makes while retrying.
        /// </summary>
        private TcpClient tcpClient;

        // ManualResetEvent instances signal completion.
        private static readonly ManualResetEvent ConnectDone = new ManualResetEvent(false);
        private static readonly ManualResetEvent SendDone = new ManualResetEvent(false);

        /// <summary>
        /// Connects to Port or SecurePort on the loopback address. For a secure socket it finishes
        /// TLS authentication before any read is started, and it returns without starting the read
        /// loop if both authentication attempts fail.
        /// </summary>
        public void StartClient(bool bSecureSocket)
        {
            try
            {
                SecureSocket = bSecureSocket;
                // Establish the remote endpoint for the socket.

                IPAddress ip = IPAddress.Loopback;
                int port = Port;

                if (bSecureSocket)
                {
                    port = SecurePort;
                }

                SharpLogger.Log.Debug("Connecting to {0}:{1}", ip, port);

                // The TcpClient constructor connects synchronously, so a refused connection throws
                // here and ends in the outer catch, which reports the exception text through
                // ReceivedMessage.
                tcpClient = new TcpClient(ip.ToString(), port);
                if (bSecureSocket)
                {
                    // The two callbacks run inside AuthenticateAsClient: ValidateServerCertificate
                    // rules on the server certificate and CertificateSelectionCallback supplies
                    // the client certificate.
                    sslStream = new SslStream(
                        tcpClient.GetStream(),
                        false,
                        new RemoteCertificateValidationCallback(ValidateServerCertificate),
                        new LocalCertificateSelectionCallback(CertificateSelectionCallback)
                        );

                    try
                    {
                        //
                        // Authentication has been moved off the receive
                        // thread to prevent deadlocks over the receive.
                        //

                        try
                        {
                            SharpLogger.Log.Debug($"Authenticating with {ip}:{port} (first attempt).");
                            sslStream.AuthenticateAsClient("Kipper Client");
                        }
                        catch (Exception e)
                        {
                            //
                            // Log this error and retry, often the issue
                            // is due to resolution of the ip address.
                            //
                            SharpLogger.Log.LogException(e);

                            if (e.InnerException != null)
                            {
                                SharpLogger.Log.Fatal("Inner exception: {0}", e.InnerException.GetType().FullName);
                                SharpLogger.Log.Fatal("Inner exception message: {0}", e.InnerException.Message);
                            }

                            // Waits two seconds and makes one more attempt on the same stream; an
                            // exception from this second attempt falls to the enclosing catch.
                            Thread.Sleep(2000);

                            SharpLogger.Log.Debug($"Authenticating with {ip}:{port} (second attempt).");
                            sslStream.AuthenticateAsClient("Kipper Client");
                        }
                    }
                    catch (Exception e)
                    {
                        //
                        // There was a problem authenticating this socket,
                        // close the socket here.
                        //

                        SharpLogger.Log.LogException(e);

                        if (e.InnerException != null)
                        {
                            SharpLogger.Log.Fatal("Inner exception: {0}", e.InnerException.GetType().FullName);
                            SharpLogger.Log.Fatal("Inner exception message: {0}", e.InnerException.Message);
                        }

                        SharpLogger.Log.Fatal("Authentication FAILED. Closing the connection.");

                        tcpClient.Close();
                        // Returning here skips Receive, so no read loop is started on this
                        // connection.
                        return;
                    }
                }

                // Issues the first read; every later read is issued by ReceiveCallback, so only
                // one read is pending at a time.
                Receive();
            }
            catch (Exception e)
            {
                SharpLogger.Log.LogException(e);
                OnReceivedMessage(e.ToString());
            }
        }

        /// <summary>
        /// Closes the TLS stream, when there is one, before the TcpClient that carries it.
        /// </summary>
        public void Disconnect()
        {
            if (sslStream != null)
            {
                sslStream.Close();
            }

            tcpClient.Close();

            SharpLogger.Log.Debug("Disconnected from C-Gate");
        }

        private void ConnectCallback(IAsyncResult ar)
        {
            try
            {
                // Retrieve the socket from the state object.
                Socket client = (Socket)ar.AsyncState;

                // Complete the connection.
                client.EndConnect(ar);

                // Signal that the connection has been made.
                ConnectDone.Set();

            }
            catch (Exception e)
            {
                SharpLogger.Log.LogException(e);
                OnReceivedMessage(e.ToString());
            }
        }

        /// <summary>
        /// Starts the first asynchronous read into a fresh StateObject, through sslStream when it
        /// exists and otherwise straight on the socket; ReceiveCallback completes both kinds.
        /// </summary>
        private void Receive()
        {
            try
            {
                // Create the state object.
                StateObject state = new StateObject
                {
                    workSocket = tcpClient.Client
                };

                if (sslStream != null)
                {
                    sslStream.BeginRead(
                        state.buffer,
                        0,
                        StateObject.bufferSize,
                        new AsyncCallback(ReceiveCallback),
                        state
                        );
                }
                else
                {
                    tcpClient.Client.BeginReceive(
                        state.buffer,
                        0,
                        StateObject.bufferSize,
                        SocketFlags.None,
                        new AsyncCallback(ReceiveCallback),
                        state
                        );
                }
            }
            catch (Exception e)
            {
                SharpLogger.Log.LogException(e);
                OnReceivedMessage(e.ToString());
            }
        }

        /// <summary>
        /// Completes one read, emits every complete line gathered so far and issues the next read
        /// with the same StateObject, so a partial line survives between reads. The loop stops
        /// without another read when the stream cannot be read, the peer sends zero bytes or there
        /// is no socket. An exception also stops it, after being reported through ReceivedMessage.
        /// </summary>
        private void ReceiveCallback(IAsyncResult ar)
        {
            try
            {
                // Retrieve the state object and the client socket
                // from the asynchronous state object.
                StateObject state = (StateObject)ar.AsyncState;
                // The TcpClient's socket as captured by Receive; only the plain-socket branch
                // reads through it.
                Socket client = state.workSocket;

                string strData = "";

                {
                    // Read data from the remote device.
                    if (sslStream != null)
                    {
                        // A stream that can no longer be read ends the loop here without
                        // completing the read.
                        if (!sslStream.CanRead)
                        {
                            return;
                        }

                        int bytesRead = sslStream.EndRead(ar);

                        if (bytesRead > 0)
                        {
                            // There might be more data, so store the data received so far.
                            strData = Encoding.UTF8.GetString(state.buffer, 0, bytesRead);
                            state.Sb.Append(strData);
                        }
                        else
                        {
                            return; // the server closed the connection: no more data
                        }
                    }
                    else if (client != null)
                    {
                        int bytesRead = client.EndReceive(ar);

                        if (bytesRead > 0)
                        {
                            // There might be more data, so store the data received so far.
                            strData = Encoding.UTF8.GetString(state.buffer, 0, bytesRead);
                            state.Sb.Append(strData);
                        }
                        else
                        {
                            return; // the server closed the connection: no more data
                        }
                    }
                    else
                    {
                        return;
                    }

                    // Example: the text "A\r\nB\r\nC" splits into A, B and C. It does not end in a
                    // newline, so C counts as incomplete: A and B are raised and C stays in Sb for
                    // the next read. The text "A\r\n" splits into A and an empty string; both are
                    // visited, and the empty one is skipped.
                    if (state.Sb.Length > 0)
                    {
                        int incompleteLines = 0;
                        Regex rxSplit = new Regex("\r\n");
                        string[] strList = rxSplit.Split(state.Sb.ToString());
                        if (!state.Sb.ToString().EndsWith(Environment.NewLine))
                        {
                            incompleteLines = 1;
                        }

                        for (int i = 0; i < strList.Length - incompleteLines; i++)
                        {
                            if (strList[i].Length > 0)
                            {
                                OnReceivedMessage(strList[i]);
                            }
                        }

                        // Sb is emptied and, when the last piece was incomplete, refilled with
                        // just that piece, so lines already raised are never raised again.
                        state.Sb.Clear();
                        if (incompleteLines > 0)
                        {
                            state.Sb.Append(strList[strList.Length - 1]);
                        }
                    }
                }

                // Re-arms the read on the same transport with the same state object; this is the
                // only place later reads are issued.
                if (sslStream != null)
                {
                    sslStream.BeginRead(state.buffer, 0, StateObject.bufferSize, new AsyncCallback(ReceiveCallback), state);
                }
                else
                {
                    tcpClient.Client.BeginReceive(
                        state.buffer,
                        0,
                        StateObject.bufferSize,
                        SocketFlags.None,
                        new AsyncCallback(ReceiveCallback),
                        state
                        );
                }
            }
            catch (Exception e)
            {
                SharpLogger.Log.LogException(e);
                OnReceivedMessage(e.ToString());
            }
        }

        static string ReadMessage(SslStream sslStream)
        {
            // Read the  message sent by the server.
            byte[] buffer = new byte[2048];
            StringBuilder messageData = new StringBuilder();
            int bytes;
            do
            {
                bytes = sslStream.Read(buffer, 0, buffer.Length);

                // Use Decoder class to convert from bytes to UTF8
                // in case a character spans two buffers.
                Decoder decoder = Encoding.UTF8.GetDecoder();
                char[] chars = new char[decoder.GetCharCount(buffer, 0, bytes)];
                decoder.GetChars(buffer, 0, bytes, chars, 0);
                messageData.Append(chars);

            } while (messageData.ToString().IndexOf('\n') == -1 && bytes != 0);

            return messageData.ToString();
        }


        /// <summary>
        /// Lets only one Write and Flush pair run on sslStream at a time, so writes from concurrent
        /// Send calls do not interleave.
        /// </summary>
        private SemaphoreSlim _sem = new SemaphoreSlim(1);

        /// <summary>
        /// Sends one line and appends a newline when it is missing. Over TLS it writes
        /// synchronously; otherwise it starts an asynchronous send that SendCallback completes. On
        /// the caught exception types it waits one second, calls StartClient with the remembered
        /// mode and resends with retries raised by one. From the default of 0 this allows three
        /// retries, after which the exception is rethrown.
        /// </summary>
        public void Send(string strMessage, int retries = 0)
        {
            TextWriter sw = new StreamWriter("test.txt", true);
            sw.WriteLine(strMessage);
            sw.Flush();
            sw.Dispose();

            // Add '\n' to trigger read on the remote server
            if (!strMessage.EndsWith("\n"))
            {
                strMessage += '\n';
            }
            byte[] byteData = Encoding.UTF8.GetBytes(strMessage);

            if (sslStream != null)
            {
                try
                {
                    _sem.Wait();
                    try
                    {
                        // Written synchronously: Mono's SslStream queues BeginWrite behind the pending BeginRead.
                        sslStream.Write(byteData, 0, byteData.Length);
                        sslStream.Flush();
                    }
                    finally
                    {
                        _sem.Release();
                    }
                }
                catch (NotSupportedException ex)
                {
                    // The message box is modal, so this thread waits until it is dismissed before
                    // the retry begins.
                    MessageBox.Show(ex.Message);
                    if (retries < 3)
                    {
                        Thread.Sleep(1000);
                        StartClient(SecureSocket);
                        // The message already ends with a newline here, so the retry sends it
                        // unchanged.
                        Send(strMessage, ++retries);
                    }
                    else
                    {
                        throw;
                    }
                }
                catch (SocketException)
                {
                    if (retries < 3)
                    {

                        Thread.Sleep(1000);
                        StartClient(SecureSocket);
                        Send(strMessage, ++retries);
                    }
                    else
                    {
                        throw;
                    }
                }

                catch (NullReferenceException)
                {
                    if (retries < 3)
                    {

                        Thread.Sleep(1000);
                        StartClient(SecureSocket);
                        Send(strMessage, ++retries);
                    }
                    else
                    {
                        throw;
                    }
                }
            }
            else
            {
                try
                {
                    tcpClient.Client.BeginSend(byteData, 0, byteData.Length, SocketFlags.None, new AsyncCallback(SendCallback), tcpClient);
                }
                catch (NotSupportedException)
                {
                    if (retries < 3)
                    {
                        Thread.Sleep(1000);
                        StartClient(SecureSocket);
                        Send(strMessage, ++retries);
                    }
                    else
                    {
                        throw;
                    }
                }
                catch (SocketException)
                {
                    if (retries < 3)
                    {
                        Thread.Sleep(1000);
                        StartClient(SecureSocket);
                        Send(strMessage, ++retries);
                    }
                    else
                    {
                        throw;
                    }
                }

                catch (NullReferenceException)
                {
                    if (retries < 3)
                    {
                        Thread.Sleep(1000);
                        StartClient(SecureSocket);
                        Send(strMessage, ++retries);
                    }
                    else
                    {
                        // This plain-socket path alone ends without rethrowing: after three
                        // retries it reports a fixed error line through ReceivedMessage.
                        OnReceivedMessage("SHARKPIT Error Communicating with C-Gate");
                    }
                }
            }
        }

        /// <summary>
        /// Completes the plain-socket send on the callback thread. Failures there cannot reach
        /// Send's retry handlers, so they are reported through ReceivedMessage instead.
        /// </summary>
        private void SendCallback(IAsyncResult ar)
        {
            try
            {
                // Complete sending the data to the remote device.
                tcpClient.Client.EndSend(ar);

                // Signal that all bytes have been sent.
                SendDone.Set();
            }
            catch (Exception e)
            {
                SharpLogger.Log.LogException(e);
                OnReceivedMessage(e.ToString());
            }
        }

        /// <summary>
        /// Logs the policy errors and returns true, so authentication goes on whatever
        /// sslPolicyErrors holds.
        /// </summary>
        public static bool ValidateServerCertificate(
      object sender,
      X509Certificate certificate,
      X509Chain chain,
      SslPolicyErrors sslPolicyErrors)
        {
            SharpLogger.Log.Debug($"Validating server certificate (sslPolicyErrors = {sslPolicyErrors})");

            return true;
        }


        /// <summary>
        /// Loads client.p12 from the folder of the running executable each time TLS asks for a
        /// client certificate; the candidate certificates passed in are not consulted.
        /// </summary>
        private X509Certificate CertificateSelectionCallback(object sender, string targethost, X509CertificateCollection localcertificates, X509Certificate remotecertificate, string[] acceptableissuers)
        {
            string certPath = Path.GetDirectoryName(Application.ExecutablePath) + Path.DirectorySeparatorChar + "client.p12";
            X509Certificate2 selectedCertificate = new X509Certificate2(certPath, "CLIENT_CERTIFICATE_PASSWORD");
            SharpLogger.Log.Debug("Selected certificate: {0}", certPath);

            return selectedCertificate;
        }

        /// <summary>
        /// Raised once per received line and also with exception text from the callbacks; handlers
        /// run on whichever thread runs that callback.
        /// </summary>
        public event Action<object, string> ReceivedMessage;

        /// <summary>
        /// Copies the delegate to a local before the null test, so a handler removed between the
        /// test and the call cannot cause a null invocation. The contravariant Action type lets the
        /// Action&lt;object, string&gt; field be stored as Action&lt;AsynchronousClient,
        /// string&gt;.
        /// </summary>
        public void OnReceivedMessage(string message)
        {
            Action<AsynchronousClient, string> handler = this.ReceivedMessage;
            if (handler != null)
            {
                handler(this, message);
            }
        }
    }
}
