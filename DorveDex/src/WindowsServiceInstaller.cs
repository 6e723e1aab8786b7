using System.ServiceProcess;
using System.Configuration.Install;
using System.ComponentModel;
using System.Configuration;

namespace DorveDex {
    [RunInstaller(true)]
    public class WindowsServiceInstaller : Installer {
        public WindowsServiceInstaller() {
            // The file name is relative, so it resolves against the installer's working directory
            // rather than the service's folder.
            var exeConfigMap = new ExeConfigurationFileMap() { ExeConfigFilename = "DorveDex.exe.config" };
            System.Configuration.Configuration config = ConfigurationManager.OpenMappedExeConfiguration(exeConfigMap, ConfigurationUserLevel.None);
            string servicename;
            // The mapped exe config is read first because ConfigurationManager.AppSettings in the
            // installer process points at the installer's config, not the service's.
            if (config.AppSettings.Settings["ServiceName"] != null) { servicename = config.AppSettings.Settings["ServiceName"].Value; } else {
                servicename = Configuration.ServiceName;
            }

            var process = new ServiceProcessInstaller();
            var service = new ServiceInstaller();

            //set the privileges
            process.Account = ServiceAccount.LocalSystem;

            service.DisplayName = servicename;
            service.StartType = ServiceStartMode.Automatic;
            // DisplayName and ServiceName share one value, so the service is registered and shown
            // under the configured name.
            service.ServiceName = servicename;

            this.Installers.Add(process);
            this.Installers.Add(service);
        }
    }
}
