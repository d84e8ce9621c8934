/*
 * Entry point that installs or uninstalls this executable as a service when run from an
 * interactive session, and otherwise hands a LogService to the service control manager.
 * Interactive runs join all arguments and accept exactly "--install" or "--uninstall"; anything
 * else, including no arguments, returns -1. Both install and uninstall pass the assembly's own
 * path to ManagedInstallerClass.InstallHelper, which finds ProjectInstaller through its
 * RunInstaller attribute.
 */
using System.ServiceProcess;
using SharpLogger;
using System;

namespace TKLogService
{
    static class Program
    {

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static int Main(string[] args)
        {
            SharpLogger.UDPServerLog.Debug("GALDARA log Service main is running.");

            if (System.Environment.UserInteractive)
            {
                // Concat joins without separators, so the two arguments "--in" and "stall" also
                // match "--install", while no arguments gives an empty string that falls to
                // default.
                string parameter = string.Concat(args);
                switch (parameter)
                {
                    case "--install":
                        try
                        {
                            System.Configuration.Install.ManagedInstallerClass.InstallHelper(new string[]
                        {
                            System.Reflection.Assembly.GetExecutingAssembly().Location
                        });
                            SharpLogger.UDPServerLog.Debug("GALDARA Log Service installed.");
                        }
                        catch (Exception ex)
                        {
                            SharpLogger.UDPServerLog.Debug("GALDARA Log Service installation failed. Exception msg: " + ex.Message);
                            // Install failures are reported through the exit code -1 and a debug
                            // line rather than by rethrowing.
                            return -1;
                        }
                        return 0;
                    case "--uninstall":
                        try
                        {
                            // -u param will stop and remove the service
                            System.Configuration.Install.ManagedInstallerClass.InstallHelper(new string[]
                        {
                            "/u",
                            System.Reflection.Assembly.GetExecutingAssembly().Location
                        });
                            SharpLogger.UDPServerLog.Debug("GALDARA Log Service uninstalled.");
                        }
                        catch (Exception ex)
                        {
                            SharpLogger.UDPServerLog.Debug("GALDARA Log Service uninstallation failed. Exception msg: " + ex.Message);
                            return -1;
                        }
                        return 0;
                    default:
                        {
                            SharpLogger.UDPServerLog.Debug("Specified parameters not supported.");
                            return -1;
                        }
                }
            }

            // One service in the array; Run dispatches control requests to its On* methods.
            ServiceBase[] servicesToRun = new ServiceBase[]
                    {
                       new LogService()
                    };

            SharpLogger.UDPServerLog.Debug("GALDARA Log Service is ready to start.");
            try
            {
                // Blocks until the service has stopped, then returns.
                ServiceBase.Run(servicesToRun);
            }
            catch(Exception ex)
            {
                SharpLogger.UDPServerLog.Debug("GALDARA Log Service quit unexpectedly because of exception: " + ex.Message);
                return -1;
            }

            SharpLogger.UDPServerLog.Debug("GALDARA Log Service quit unexpectedly.");
            // Reached after Run returns normally, giving exit code 0.
            return 0;
          
        }
    }
}
