/*
 * Checks the UDP logging path from end to end. Log and CryptTool send, a UdpClient bound to port
 * 9050 receives, and UDPServerLog and TKLogService.LogService write through log4net to
 * TKLogService.log. xUnit builds a fresh class instance for each test, so the constructor reloads
 * the service's log4net configuration before every test. This matters after
 * ServiceRecordsDatagramsAndStops has stopped the service. Any test that binds port 9050 releases
 * it in a using or finally block, because the next test, or another class in the same collection,
 * binds it again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using SharpLogger;
using Xunit;

namespace FrontEnd.Tests
{
    /// <summary>
    /// SharpLogger and TKLogService: both use UDP port 9050, so they share one collection.
    /// </summary>
    [Collection("UdpPort9050")]
    public class LoggingTests
    {
        private static string LogFile
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TKLogService.log"); }
        }

        public LoggingTests()
        {
            // The service's own App.config (again after a test's OnStop shut log4net down): its
            // RollingFileAppender writes TKLogService.log beside the program.
            log4net.Config.XmlConfigurator.Configure(log4net.LogManager.GetRepository(typeof(UDPServerLog).Assembly),
                new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TKLogService.exe.config")));
        }

        private static string ReadLogFile()
        {
            // FileShare.ReadWrite lets this read open the file while the rolling appender still
            // holds it open for writing.
            using (var stream = new FileStream(LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        [Fact]
        public void LogSendsEncryptedUnitsOf256Characters()
        {
            // Binding loopback port 9050 makes this client the receiver of the datagrams Log sends
            // during the test.
            using (var listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, 9050)))
            {
                // Each Receive gives up after two seconds with a SocketException, which ends the
                // loop below if fewer than three matching units arrive.
                listener.Client.ReceiveTimeout = 2000;
                // The numbers 0 to 119, each written with four digits, join into a 480-character
                // text.
                string longText = string.Concat(Enumerable.Range(0, 120).Select(i => i.ToString("D4")));
                Log.Debug("Short {0} line {1}", "formatted", 42);
                Log.Error(longText);

                // Every datagram starts with the sender's process id and managed thread id. Only
                // datagrams with this test's prefix are kept, so log output from other threads is
                // skipped.
                string mine = "Process Id:[" + System.Diagnostics.Process.GetCurrentProcess().Id + "] Thread ID:[" +
                              Thread.CurrentThread.ManagedThreadId + "] ";
                var units = new List<string>();
                var sender = new IPEndPoint(IPAddress.Any, 0);
                try
                {
                    while (units.Count < 3)
                    {
                        // Each datagram is UTF-8 text, which CryptTool decrypts with the shared
                        // Log.LogPassword.
                        string text = CryptTool.Decrypt(Encoding.UTF8.GetString(listener.Receive(ref sender)), Log.LogPassword);
                        if (text.StartsWith(mine))
                        {
                            units.Add(text.Substring(mine.Length));
                        }
                    }
                }
                catch (SocketException)
                {
                }

                Assert.Equal("(DEBUG) Short formatted line 42", units[0]);
                // "(ERROR) " and 480 characters: one full unit of 256 and the rest.
                Assert.Equal(2, units.Count - 1);
                // "(ERROR) " is 8 characters, so the 488-character message splits into a first
                // unit of exactly 256 and a second of 232, and joined they give the whole message
                // back.
                Assert.Equal(256, units[1].Length);
                Assert.Equal("(ERROR) " + longText, units[1] + units[2]);
            }
        }

        [Fact]
        public void CryptToolRoundTripsAndAnswersBadInput()
        {
            // The encrypted form must differ from the plain text and decrypt back to it exactly,
            // braces included.
            string encrypted = CryptTool.Encrypt("Unit 12 {saved}", Log.LogPassword);
            Assert.NotEqual("Unit 12 {saved}", encrypted);
            Assert.Equal("Unit 12 {saved}", CryptTool.Decrypt(encrypted, Log.LogPassword));

            // A text longer than a block and its margin is cut and tagged.
            string cut = CryptTool.Decrypt(CryptTool.Encrypt(new string('a', 400), Log.LogPassword), Log.LogPassword);
            // The expected result keeps BlockLength + 50 of the 400 characters and appends six
            // dots.
            Assert.Equal(new string('a', CryptTool.BlockLength + 50) + "......", cut);

            // Input that cannot be decrypted yields a text starting with this phrase instead of an
            // exception, and a null plain text encrypts to an empty string.
            Assert.StartsWith("Wrong Input in Decrypt.", CryptTool.Decrypt("not base64 !", Log.LogPassword));
            Assert.Equal("", CryptTool.Encrypt(null, Log.LogPassword));
        }

        [Fact]
        public void UDPServerLogWritesToTheConfiguredFile()
        {
            // Both calls go through the appender configured in the constructor. The assertions
            // look for the level name before the formatted message, and for the exception's type
            // and message.
            UDPServerLog.Debug("Formatted {0} of {1}", "line", "UDPServerLog");
            UDPServerLog.Error(new InvalidOperationException("Failure for the log file"));

            string content = ReadLogFile();
            Assert.Contains("DEBUG Formatted line of UDPServerLog", content);
            Assert.Contains("System.InvalidOperationException: Failure for the log file", content);
        }

        [Fact]
        public void ServiceRecordsDatagramsAndStops()
        {
            var service = new TKLogService.LogService();
            // OnStart and OnStop are non-public, so they are reached by reflection. OnStart takes
            // one string[] argument, hence the empty array wrapped in an object array.
            MethodInfo onStart = typeof(TKLogService.LogService).GetMethod("OnStart", BindingFlags.Instance | BindingFlags.NonPublic);
            MethodInfo onStop = typeof(TKLogService.LogService).GetMethod("OnStop", BindingFlags.Instance | BindingFlags.NonPublic);
            onStart.Invoke(service, new object[] { new string[0] });
            try
            {
                using (var client = new UdpClient())
                {
                    byte[] data = Encoding.UTF8.GetBytes("datagram for the service");
                    // The datagram is resent up to 20 times, 100 ms apart, because the service's
                    // listener may not be bound yet when the first one goes out. A UDP datagram
                    // sent to an unbound port is lost. The loop stops as soon as the log shows the
                    // line.
                    for (int i = 0; i < 20 && !ReadLogFile().Contains("DEBUG datagram for the service"); i++)
                    {
                        client.Send(data, data.Length, new IPEndPoint(IPAddress.Loopback, 9050));
                        Thread.Sleep(100);
                    }
                }
                Assert.Contains("DEBUG datagram for the service", ReadLogFile());
            }
            finally
            {
                // Calling OnStop in finally frees port 9050 even when the assertion fails, so
                // later tests can bind it.
                onStop.Invoke(service, null);
            }

            string content = ReadLogFile();
            // The service writes this line when its listening thread ends; binding the port right
            // after would throw a SocketException if the listener still held it.
            Assert.Contains("Now listening thread finished.", content);
            // The listener is closed: the port is free again.
            using (new UdpClient(new IPEndPoint(IPAddress.Loopback, 9050)))
            {
            }
        }
    }
}
