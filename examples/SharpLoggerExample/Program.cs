using System;
using SharpLogger;

namespace SharpLoggerExample
{
    /// <summary>
    /// Sends a few lines through Log to the running TKLogService (UDP 127.0.0.1:9050).
    /// </summary>
    static class Program
    {
        static void Main()
        {
            Log.Info("SharpLogger example started.");
            Log.Debug("Unit {0} on network {1} loaded in {2} ms.", 12, 254, 340);
            Log.Error("A long line follows: " + new string('x', 300));
            Log.ShutdownLog();
            Console.WriteLine("Sent 3 log lines to 127.0.0.1:9050.");
        }
    }
}
