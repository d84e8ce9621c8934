/*
 * A console program that opens one CGateConnection to a C-Gate server and prints the status and
 * values of a fixed series of commands. The series is a no-op, level reads, a parameter read
 * through a locked pp program, a database XML fetch, a lighting label and a ramp. It returns 1
 * when no connection can be made and 0 otherwise, whatever the individual commands answer.
 */
using System;
using System.Collections.Generic;
using SharpCGateCommunicator;

namespace CGateExample
{
    /// <summary>
    /// A few C-Gate commands through CGateConnection, against the C-Gate stand-in (stubs/CGate) or
    /// a C-Gate server: TLS by default, plain with --plain.
    /// Usage: CGateExample.exe [--plain] [--host ADDRESS] [--port N]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            bool plain = Array.IndexOf(args, "--plain") >= 0;
            int hostIndex = Array.IndexOf(args, "--host");
            int portIndex = Array.IndexOf(args, "--port");
            CGateConnection connection = new CGateConnection
            {
                IPAddrStr = hostIndex >= 0 ? args[hostIndex + 1] : "127.0.0.1",
                Port = portIndex >= 0 ? int.Parse(args[portIndex + 1]) : (plain ? 20023 : 20123),
                SecureSocket = !plain
            };

            Console.WriteLine("Connecting to {0}:{1} ({2})", connection.IPAddrStr, connection.Port, plain ? "plain" : "TLS");
            connection.Connect();
            if (!connection.Connected)
            {
                Console.WriteLine("Not connected.");
                return 1;
            }

            Print("NoOp", connection.NoOp());
            Print("Get //HOME/254/56/1 level", connection.Get("//HOME/254/56/1", "level"));

            // A unit's parameters are read through a pp program: lock the unit, start, load, get, end, unlock.
            Print("PPLock EXLOCK //HOME/254/p/10", connection.PPLock("EXLOCK", "//HOME/254/p/10"));
            Print("PPStart EXAMPLE EXLOCK", connection.PPStart("EXAMPLE", "EXLOCK"));
            Print("PPLoad EXAMPLE //HOME/254/p/10 FirmwareVersion SerialNumber",
                connection.PPLoad("EXAMPLE", "//HOME/254/p/10", new List<string> { "FirmwareVersion", "SerialNumber" }));
            Print("PPGet EXAMPLE FirmwareVersion", connection.PPGet("EXAMPLE", "FirmwareVersion"));
            Print("PPEnd EXAMPLE", connection.PPEnd("EXAMPLE"));
            Print("PPUnlock EXLOCK", connection.PPUnlock("EXLOCK"));

            Print("DBGetXml //HOME/254/56/1", connection.DBGetXml("//HOME/254/56/1"));
            Print("LightingLabel group 1 \"Kitchen\"", connection.LightingLabel("56", 0, 1, 1, "Kitchen"));
            Print("Ramp //HOME/254/56/1 to 128 in 4s", connection.Ramp("//HOME/254/56/1", "128", "4s", false));
            // Reading the level again after the ramp shows what level the server now reports for
            // the group.
            Print("Get //HOME/254/56/1 level", connection.Get("//HOME/254/56/1", "level"));
            Print("Get //HOME/254/56/99 level", connection.Get("//HOME/254/56/99", "level"));

            connection.Disconnect();
            return 0;
        }

        /// <summary>
        /// Prints the command, its status and its error text. The key/value lines are listed only
        /// on success; any other result is shown by its error text alone.
        /// </summary>
        private static void Print(string command, CGateRspResult result)
        {
            Console.WriteLine("{0}: {1}{2}", command, result.Status, result.GetErrorStr());
            if (result.Status == ResultStatus.Succ)
            {
                foreach (KeyValuePair<string, string> value in result.Dict)
                {
                    Console.WriteLine("    {0} = {1}", value.Key, value.Value);
                }
            }
        }
    }
}
