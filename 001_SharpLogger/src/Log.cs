/*
 * Sends log lines as UDP datagrams to a fixed local port. The level methods format and tag a line,
 * and sendLog splits it into BlockLength-character pieces. sendLogUnit prefixes each piece with
 * process and thread ids, encrypts it with LogPassword and hands the bytes to split for
 * datagram-sized chunks. One UdpClient from the static constructor is shared by every caller until
 * ShutdownLog closes it.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Text;


namespace SharpLogger
{
    /// <summary>
    /// Represents log functions that send encrypted log messages over UDP to a local log server.
    /// </summary>
    public static class Log 
    {
        static Log()
        {
            sock = new UdpClient();

            // The client is never bound or connected; each Send names this endpoint on port 9050.
            iep = new IPEndPoint(IPAddress.Parse("127.0.0.1"), 9050);
        }

        public static void ShutdownLog()
        {
            // After this, every Send throws and sendLogUnit swallows the exception, so later log
            // calls are dropped without notice.
            sock.Close();
        }

        public const String LogPassword = "LOG_PASSWORD_PLACEHOLDER";

        private static void sendLog(string logStr)
        {
            int pos = 0;
            while (true)
            {

                // With BlockLength 256, a 600-character line sends pieces at 0 and 256, stops at
                // 512, and then sends the last 88 characters below. A 512-character line ends with
                // an empty piece that carries only the prefix.
                if (pos + CryptTool.BlockLength > logStr.Length)
                    break;

                string curstr = logStr.Substring(pos, CryptTool.BlockLength);

                sendLogUnit(curstr);

                pos += CryptTool.BlockLength;
            }

            string laststr = logStr.Substring(pos);
            sendLogUnit(laststr);
        }

        private static void sendLogUnit(string logStr)
        {
            if(logStr.Length> CryptTool.BlockLength)
            logStr = logStr.Substring(0, CryptTool.BlockLength);

            // The prefix has 27 fixed characters plus the digits of both ids, at most 47 with
            // ten-digit ids. So a full 256-character piece stays within the 306 characters that
            // Encrypt keeps whole.
            logStr = String.Format("Process Id:[{0}] Thread ID:[{1}] {2}", Process.GetCurrentProcess().Id,
                         Thread.CurrentThread.ManagedThreadId, logStr);

            logStr = CryptTool.Encrypt(logStr, LogPassword);            
            // Base64 contains no braces, so this changes only the plain-text message returned when
            // encryption fails.
            logStr = logStr.Replace("{", "{{").Replace("}", "}}");

            Byte[] sendBytes = System.Text.Encoding.UTF8.GetBytes(logStr);

            // A range of 1 means 1000-byte chunks. A full unit of at most 303 characters is 606
            // UTF-16 bytes, 608 after padding and 812 Base64 bytes, so it normally fits in one
            // datagram. An empty result from a failed Encrypt yields no chunks, so nothing is
            // sent.
            var sendBytesList = split(sendBytes, 1);

            foreach (byte[] sendBytesUnit in sendBytesList)
            {
                try
                {
                    sock.Send(sendBytesUnit, sendBytesUnit.Length, iep);
                }
                catch (Exception)
                {
                }
            }
        }

        private static ArrayList split(byte[] bytes, int range)
        {
            // For example, 2500 bytes give chunks of 1000, 1000 and 500, and an empty array gives
            // an empty list.
            range = range * 1000;

            int _bytesLen = bytes.Length;

            int _size = 0;

            ArrayList _list = new ArrayList();

            while (_bytesLen > 0)
            {

                byte[] _chunk = new byte[Math.Min(_bytesLen, range)];

                Array.Copy(bytes, _size, _chunk, 0, _chunk.Length);

                _list.Add(_chunk);

                _size += _chunk.Length;

                _bytesLen = bytes.Length - _size;
            }
            return _list;
        }

        static UdpClient sock;
        static IPEndPoint iep;

        /// <summary>
        /// Trace for DEBUG lvl
        /// </summary>
        public static void Debug(string format, params object[] args)
        {
            string content = format;
            // Formatting only when arguments are given lets braces in a plain message pass
            // untouched. With arguments, unbalanced braces throw FormatException to the caller,
            // and a null args array throws on Length.
            if (args.Length > 0)
            {
                content = string.Format(format, args);
            }

            sendLog("(DEBUG) " + content);
        }

        /// <summary>
        /// Trace for ERROR lvl
        /// </summary>
        public static void Error(string format, params object[] args)
        {
            string content = format;
            if (args.Length > 0)
            {
                content = string.Format(format, args);
            }

            sendLog("(ERROR) " + content);
        }


        /// <summary>
        /// Trace for FATAL lvl
        /// </summary>
        public static void Fatal(string format, params object[] args)
        {
            string content = format;
            if (args.Length > 0)
            {
                content = string.Format(format, args);
            }
            sendLog("(FATAL) " + content);
        }

        /// <summary>
        /// Trace for INFO lvl
        /// </summary>
        public static void Info(string format, params object[] args)
        {
            string content = format;
            if (args.Length > 0)
            {
                content = string.Format(format, args);
            }

            sendLog("(INFO) " + content);
        }

        public static void LogException(Exception e)
        {
            string msg = "";
            if (e != null)
            {
                // Exception.ToString already includes the stack trace and inner exception, so
                // these appear more than once. A null exception sends only the level tag.
                msg = "Exception Msg: " + e.ToString() + " StackTrace:" + e.StackTrace;
            }

            if (e != null && e.InnerException != null)
            {
                msg += " InnerException:" + e.InnerException.ToString();
            }

            Fatal(msg);
        }

        /// <summary>
        /// Trace for WARN lvl
        /// </summary>
        public static void Warn(string format, params object[] args)
        {
            string content = format;
            if (args.Length > 0)
            {
                content = string.Format(format, args);
            }

            sendLog("(WARN) " + content);
        }
    }
}
