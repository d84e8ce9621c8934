/*
 * Runs as a Windows service that receives UDP datagrams on port 9050 from any local interface and
 * writes each non-empty one, decoded as UTF-8, to UDPServerLog at debug level, while recording
 * lifecycle milestones in the TKLog event log. OnStart reports start-pending through
 * SetServiceStatus, starts a worker thread running Listen, waits until that thread is alive, then
 * reports running. Listen and RequestListenStop share _newsock, _listenThread and the _stopListen
 * flag: the stop path sets the flag, closes the socket to break a blocked Receive, then joins the
 * thread. OnStop calls RequestListenStop before shutting down UDPServerLog, so the worker's last
 * log writes come first. Pause and continue only report state; the listener keeps running
 * throughout.
 */
using System.Diagnostics;
using System.ServiceProcess;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SharpLogger;
using System.Text;
using System;

namespace TKLogService
{
    #region ENUM
    /// <summary>
    /// Values are the Win32 service state codes that SetServiceStatus expects in dwCurrentState, so
    /// they must keep these exact numbers.
    /// </summary>
    public enum ServiceState
    {
        ServiceStopped = 0x00000001,
        ServiceStartPending = 0x00000002,
        ServiceStopPending = 0x00000003,
        ServiceRunning = 0x00000004,
        ServiceContinuePending = 0x00000005,
        ServicePausePending = 0x00000006,
        ServicePaused = 0x00000007,
    }
    #endregion

    #region STRUCTURES

    /// <summary>
    /// Sequential layout keeps the fields in declaration order so the struct marshals by ref as the
    /// native service status record; field order and int sizes must match it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ServiceStatus
    {
        /// <summary>
        /// Every caller in this class leaves this at 0; only dwCurrentState and dwWaitHint are ever
        /// assigned.
        /// </summary>
        public int dwServiceType;
        public ServiceState dwCurrentState;
        public int dwControlsAccepted;
        public int dwWin32ExitCode;
        public int dwServiceSpecificExitCode;
        public int dwCheckPoint;
        public int dwWaitHint;
    };

    #endregion

    /// <summary>
    /// One instance is built by Program.Main and handed to ServiceBase.Run, which invokes the On*
    /// overrides when the service control manager sends commands.
    /// </summary>
    public class LogService : ServiceBase
    {
        #region Constructor

        public LogService()
        {
            // Must come first because InitializeComponent creates eventLog1, which the lines below
            // configure.
            InitializeComponent();

            // Create the source, if it does not already exist.
            if (!EventLog.SourceExists("TKLogSource"))
            {
                //An event log source should not be created and immediately used.
                //There is a latency time to enable the source, it should be created
                //prior to executing the application that uses the source.
                EventLog.CreateEventSource("TKLogSource", "TKLog");
            }

            // Create an EventLog instance and assign its source.
            eventLog1.Source = "TKLogSource";
            // Source and Log must match the pair passed to CreateEventSource above so entries land
            // in the TKLog log.
            eventLog1.Log = "TKLog";
        }


        #endregion


        #region Start & Stop Commands
        // Service Start Command
        protected override void OnStart(string[] args)
        {
            // Update the service state to start pending.
            eventLog1.WriteEntry("Service is starting.",EventLogEntryType.Information);
            // A fresh struct has every field zeroed, so only the state and wait hint set below
            // reach the service control manager.
            ServiceStatus serviceStatus = new ServiceStatus();
            serviceStatus.dwCurrentState = ServiceState.ServiceStartPending;
            // The hint is in milliseconds: 60000 asks the manager to wait up to 60 seconds for the
            // next status update.
            serviceStatus.dwWaitHint = 60000;
            SetServiceStatus(this.ServiceHandle, ref serviceStatus);

            UDPServerLog.Debug("In OnStart");

            // Set the stopListen flag to off which is set to on when
            // RequestListenStop is called
            _stopListen = false;

            // Start a child thread to listen on UDP port which waiting for receiving the log data.
            _listenThread = new Thread(Listen);
            // A new Thread is foreground by default, so the process stays up while Listen is still
            // looping.
            _listenThread.Start();
          
            // Main Thread: Wait until the listening thread is started.
            UDPServerLog.Debug("Main Thread: Starting listening thread...");
            // Spins, writing a debug line on each pass, until the worker reports alive; IsAlive
            // turns true once the thread has begun, not once Listen has bound its socket, so
            // Running may be reported before port 9050 is open.
            while (!_listenThread.IsAlive)
            {
                UDPServerLog.Debug("Main Thread: Loop until listening thread activates");
            }
            UDPServerLog.Debug("Main Thread: Listening thread started...");
            eventLog1.WriteEntry("Service is ready to accept connections.", EventLogEntryType.Information);

            // Update the service state to running.
            serviceStatus.dwCurrentState = ServiceState.ServiceRunning;
            // The same struct is reused, so the 60000 wait hint is still present when Running is
            // reported.
            SetServiceStatus(this.ServiceHandle, ref serviceStatus);

            eventLog1.WriteEntry("Service started successfully.", EventLogEntryType.Information);
        }

        // Service Stop Command
        protected override void OnStop()
        {
            eventLog1.WriteEntry("Service is stopping.");
            ServiceStatus serviceStatus = new ServiceStatus();
            serviceStatus.dwCurrentState = ServiceState.ServiceStopPending;
            serviceStatus.dwWaitHint = 60000;
            // RequestListenStop, called next, blocks on Join until Listen returns, so the stop
            // takes as long as the worker needs to exit.
            SetServiceStatus(this.ServiceHandle, ref serviceStatus);

            // Call RequestListenStop, which stops listening thread
            RequestListenStop();

            // Shut down Log4Net
            UDPServerLog.Debug("Now try to shut down the log4net.");
            // Logging is shut down only after the worker has been joined, so the worker's final
            // Debug call is written before the logger closes.
            try
            {
                SharpLogger.UDPServerLog.ShutdownLog();
                eventLog1.WriteEntry("Logging was shutdown successfully.", EventLogEntryType.Information);
            }
            catch(Exception ex)
            {
                UDPServerLog.Debug("Exception happens when  try to shut down the log4net: " + ex);
                eventLog1.WriteEntry("Failed to shutdown logging due to the following error:\n" + ex.Message, EventLogEntryType.Error);
            }

            serviceStatus.dwCurrentState = ServiceState.ServiceStopped;
            SetServiceStatus(this.ServiceHandle, ref serviceStatus);
            eventLog1.WriteEntry("Service stopped.");
        }

        /// <summary>
        /// Reports ContinuePending and then Running only; OnPause never halted the listener, so
        /// there is nothing to restart.
        /// </summary>
        protected override void OnContinue()
        {
            eventLog1.WriteEntry("Service is resuming.", EventLogEntryType.Information);
            ServiceStatus serviceStatus = new ServiceStatus();
            serviceStatus.dwCurrentState = ServiceState.ServiceContinuePending;
            serviceStatus.dwWaitHint = 60000;
            SetServiceStatus(this.ServiceHandle, ref serviceStatus);

            UDPServerLog.Debug("In OnContinue.");

            serviceStatus.dwCurrentState = ServiceState.ServiceRunning;
            SetServiceStatus(this.ServiceHandle, ref serviceStatus);
            eventLog1.WriteEntry("Service resumed.", EventLogEntryType.Information);
        }
        /// <summary>
        /// Changes only the reported state; the UDP thread keeps receiving and logging datagrams
        /// while the service shows as paused.
        /// </summary>
        protected override void OnPause()
        {
            eventLog1.WriteEntry("Service is pausing.", EventLogEntryType.Information);
            ServiceStatus serviceStatus = new ServiceStatus();
            serviceStatus.dwCurrentState = ServiceState.ServicePausePending;
            serviceStatus.dwWaitHint = 60000;
            SetServiceStatus(this.ServiceHandle, ref serviceStatus);

            UDPServerLog.Debug("In OnPause.");

            serviceStatus.dwCurrentState = ServiceState.ServicePaused;
            SetServiceStatus(this.ServiceHandle, ref serviceStatus);
            eventLog1.WriteEntry("Service paused.", EventLogEntryType.Information);
        }

        /// <summary>
        /// Writes entries only; it neither calls RequestListenStop nor reports a status through
        /// SetServiceStatus.
        /// </summary>
        protected override void OnShutdown()
        {
            eventLog1.WriteEntry("Service is shutting down.", EventLogEntryType.Information);
            UDPServerLog.Debug("In OnShutdown.");
            eventLog1.WriteEntry("Service shutdown complete.", EventLogEntryType.Information);
        }
        #endregion

        #region UDP Log Receiving Methods

        /// <summary>
        /// This method is executed by the listening thread, which listens for
        /// and records messages received on UDP port
        /// </summary>
        private void Listen()
        {
            // Construct an IP and UDP terminator at port udpPORT
            _ipep = new IPEndPoint(IPAddress.Any, udpPORT);

            // Construct a new socket and bind it to the UDP terminator
            _newsock = new UdpClient(_ipep);

            // Construct a new terminator 
            _sender = new IPEndPoint(IPAddress.Any, 0);

            // Wait for a message, then log it
            // This loops until stopListen is set to true by RequestListenStop
            UDPServerLog.Debug("Worker Thread: Listening...");
            // By now _newsock is bound to port 9050 on all local interfaces; _sender starts as
            // Any:0 and each Receive overwrites it with the datagram's source, which is not used
            // further.
            eventLog1.WriteEntry("Logging thread is listening for data.", EventLogEntryType.Information);

            // While Receive is blocked the flag cannot be checked; a stop is noticed only after
            // Close makes Receive throw, the catch logs it, and the loop then reads _stopListen as
            // true.
            while (!_stopListen)
            {
                try
                {
                    // Receive returns a new array sized to the datagram, so the 1024-byte buffer
                    // assigned to _data at construction is replaced on the first message.
                    _data = _newsock.Receive(ref _sender);

                    if (_data != null && _data.Length != 0)
                    {
                        // The whole datagram is decoded as UTF-8; for example, bytes 0x68 0x69 are
                        // logged as "hi".
                        UDPServerLog.Debug(Encoding.UTF8.GetString(_data, 0, _data.Length));
                    }
                }
                catch(Exception ex)
                {
                    // Every exception lands here, including the one raised when RequestListenStop
                    // closes the socket, and the loop then continues or exits depending on
                    // _stopListen.
                    UDPServerLog.Error(ex);
                    eventLog1.WriteEntry("The following error occurred when processing the received data:\n" + ex.Message, EventLogEntryType.Error);
                }
            }
            // A stop requested before the socket was made closed nothing: close it here
            _newsock.Close();
            UDPServerLog.Debug("Listening thread stopped.");
            eventLog1.WriteEntry("Logging thread stopped.", EventLogEntryType.Information);
        }

        /// <summary>
        /// This function may be called by a foreground thread to stoplisteningThread.
        /// </summary>
        public void RequestListenStop()
        {
            UDPServerLog.Debug("Request listening thread to stop.");

            // Set the stopListen flag to true.
            UDPServerLog.Debug("Set stopListen flag to true.");
            eventLog1.WriteEntry("Attempting to stop logging thread.", EventLogEntryType.Information);
            // The flag is set before the socket is closed, so when Receive throws the loop exits
            // instead of calling Receive again.
            _stopListen = true;

            // Close the connection which generates an exception in the Listen thread
            try
            {
                UDPServerLog.Debug("Try to close connection.");
                eventLog1.WriteEntry("Attempting to close network communications.", EventLogEntryType.Information);
                // Closing the socket unblocks the worker's pending Receive by making it throw; a
                // failure here is caught so that Join below still runs.
                _newsock.Close();
                eventLog1.WriteEntry("Network communications closed.", EventLogEntryType.Information);
            }
            catch(Exception ex)
            {
                UDPServerLog.Debug("Exception happens when close UDP server's connection: " + ex);
                eventLog1.WriteEntry("Failed to close network communications due to the following error:\n" + ex.Message, EventLogEntryType.Error);
            }

            // Call join on the _listenThread to wait for it to finish
            UDPServerLog.Debug("Now wait to join the listening thread");
            // Blocks the caller, which is OnStop on the service's control thread, until Listen has
            // returned.
            _listenThread.Join();
            UDPServerLog.Debug("Now listening thread finished.");
        }

        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.eventLog1 = new System.Diagnostics.EventLog();
            ((System.ComponentModel.ISupportInitialize)(this.eventLog1)).BeginInit();
            // 
            // LogService
            // 
            this.ServiceName = "TKLogService";
            this.CanPauseAndContinue = true;
            ((System.ComponentModel.ISupportInitialize)(this.eventLog1)).EndInit();

        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion


        /// <summary>
        /// Sends the filled status struct to the service control manager for the handle supplied by
        /// ServiceBase.ServiceHandle.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool SetServiceStatus(IntPtr handle, ref ServiceStatus serviceStatus);

        private const int udpPORT = 9050;
        private byte[] _data = new byte[1024];
        private UdpClient _newsock;
        private IPEndPoint _sender;
        private IPEndPoint _ipep;
        private Thread _listenThread;
        /// <summary>
        /// Written by OnStart and RequestListenStop on the control thread and read by Listen on the
        /// worker thread on each loop pass.
        /// </summary>
        private bool _stopListen;
        private System.ComponentModel.IContainer components = null;
        private System.Diagnostics.EventLog eventLog1;
        

    }
}
