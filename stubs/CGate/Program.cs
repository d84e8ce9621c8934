// Stand-in for the C-Gate server: console program around CGateServer.
// Usage: CGateStandIn.exe [--port N] [--tls-port N] [--project DIR] [--trace]
using System;
using System.IO;
using System.Threading;

namespace CGateStandIn
{
    /// <summary>
    /// Parses the optional ports, the project folder and the trace flag, printing usage and
    /// returning 2 on any bad or missing argument. It then runs CGateServer until Ctrl+C, whose
    /// default exit is cancelled so that Stop runs first.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 20023, tlsPort = 20123;
            string project = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "project");
            bool trace = false;
            try
            {
                for (int i = 0; i < args.Length; i++)
                {
                    switch (args[i])
                    {
                        case "--port":
                            port = int.Parse(args[++i]);
                            break;
                        case "--tls-port":
                            tlsPort = int.Parse(args[++i]);
                            break;
                        case "--project":
                            project = args[++i];
                            break;
                        case "--trace":
                            trace = true;
                            break;
                        default:
                            throw new ArgumentException(args[i]);
                    }
                }
            }
            catch (Exception)
            {
                Console.Error.WriteLine("Usage: CGateStandIn.exe [--port N] [--tls-port N] [--project DIR] [--trace]");
                return 2;
            }

            CGateServer server = new CGateServer(project);
            if (trace)
            {
                server.Trace = line => Console.WriteLine(line);
            }

            server.Start(port, tlsPort);
            Console.WriteLine("C-Gate stand-in on 127.0.0.1: port {0} (plain), port {1} (TLS), project folder {2}",
                server.Port, server.TlsPort, server.ProjectFolder);
            ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            stop.WaitOne();
            server.Stop();
            return 0;
        }
    }
}
