/*
 * Installer found through the RunInstaller attribute when InstallHelper runs; it registers the
 * service to run as LocalSystem and start automatically. ServiceName here must equal the one set
 * in LogService's InitializeComponent, or the installed entry and the running service won't match.
 */
using System.Configuration.Install;
using System.ServiceProcess;

namespace TKLogService
{
    [System.ComponentModel.RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Both installers are created in InitializeComponent and added to Installers, which runs
        /// them in list order.
        /// </summary>
        System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller1;
        System.ServiceProcess.ServiceInstaller serviceInstaller1;

        public ProjectInstaller()
        {
            InitializeComponent();
            SharpLogger.UDPServerLog.Debug("GALDARA log Service ProjectInstaller is running.");
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
            this.serviceInstaller1 = new System.ServiceProcess.ServiceInstaller();

            // 
            // serviceProcessInstaller1
            // 
            this.serviceProcessInstaller1.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;

            // 
            // serviceInstaller1
            // 
            this.serviceInstaller1.Description = "Provides logging services to C-Bus desktop applications";
            this.serviceInstaller1.DisplayName = "C-Bus Logging Service";
            this.serviceInstaller1.ServiceName = "TKLogService";
            this.serviceInstaller1.StartType = System.ServiceProcess.ServiceStartMode.Automatic;

            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            
            this.serviceProcessInstaller1,
            this.serviceInstaller1});

        }

        #endregion
    }
}
