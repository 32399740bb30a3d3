/*
 * Installs the program as a Windows service that runs as LocalSystem and starts automatically,
 * then starts it once installation commits. The constructor creates both installers in
 * InitializeComponent, takes the display name, description and service name from the assembly's
 * own .config file, and adds both installers to Installers. Commit reads the same file again to
 * find the service to start.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace Drarador.ApplicationCenter.Service.Instrumentation
{
    [RunInstaller(true)]
    public class MaintenanceServiceInstaller : Installer
    {
        private IContainer components = null;
        private ServiceProcessInstaller processInstaller;
        private ServiceInstaller serviceInstaller;

        public MaintenanceServiceInstaller()
        {
            InitializeComponent();

            // The settings are read by explicit path from the assembly's .config file, because
            // this code runs inside the installing process, whose own configuration is a different
            // file.
            var properties = GetProperties();
            serviceInstaller.DisplayName = properties.ServiceDisplayName;
            serviceInstaller.Description = properties.ServiceDescription;
            serviceInstaller.ServiceName = properties.GetServiceName();

            processInstaller.Account = ServiceAccount.LocalSystem;

            Installers.AddRange(new Installer[] { processInstaller, serviceInstaller });
        }

        public override void Commit(IDictionary savedState)
        {
            // base.Commit runs first so the service is registered before ServiceController looks
            // it up by name.
            base.Commit(savedState);

            var properties = GetProperties();
            using (var serviceController = new ServiceController(properties.GetServiceName()))
            {
                serviceController.Start();
            }
        }

        private static ApplicationCenterProperties GetProperties()
        {
            // CodeBase is a file URI, and Uri.LocalPath turns it into a plain path ending in the
            // executable's name, so appending ".config" gives the configuration file beside it.
            var localPath = new UriBuilder(System.Reflection.Assembly.GetExecutingAssembly().CodeBase).Uri.LocalPath;
            var configFile = localPath + ".config";
            return ApplicationCenterProperties.GetDirectly(configFile);
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    if (processInstaller != null)
                        processInstaller.Dispose();
                    if (serviceInstaller != null)
                        serviceInstaller.Dispose();
                    if (components != null)
                        components.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        private void InitializeComponent()
        {
            this.processInstaller = new ServiceProcessInstaller();
            this.serviceInstaller = new ServiceInstaller();

            this.processInstaller.Password = null;
            this.processInstaller.Username = null;
            this.serviceInstaller.StartType = ServiceStartMode.Automatic;
        }
    }
}
