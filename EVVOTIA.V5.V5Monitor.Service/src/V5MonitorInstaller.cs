/*
 * Registers the Windows service with the install tools: RunInstaller exposes this installer, and
 * InitializeComponent installs "V5MonitorService" under LocalSystem with a display name and a
 * description.
 */
using System.Configuration.Install;
using System.ServiceProcess;

namespace EVVOTIA.V5.V5Monitor.Service
{
    using System.ComponentModel;

    [RunInstaller(true)]
    public class V5MonitorInstaller : Installer
    {
        public V5MonitorInstaller()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
            this.v5Installer = new System.ServiceProcess.ServiceInstaller();
            // 
            // serviceProcessInstaller1
            // 
            this.serviceProcessInstaller1.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;
            // 
            // V5Installer
            // 
            this.v5Installer.Description = "EVVOTIA V5 Monitor and Notification service";
            this.v5Installer.DisplayName = "EVVOTIA V5 Monitor Service";
            this.v5Installer.ServiceName = "V5MonitorService";
            // 
            // V5MonitorInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.serviceProcessInstaller1,
            this.v5Installer});

        }

        private System.ComponentModel.IContainer components;
        private ServiceProcessInstaller serviceProcessInstaller1;
        private ServiceInstaller v5Installer;
    }
}
