/*
 * Installs the service to start automatically. After the designer setup, the constructor overrides
 * the names, taking the service name from the same constant that ServiceMain uses.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace LandeNia
{
    [RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            InitializeComponent();
            serviceInstaller.ServiceName = NorneTia.Const.ServiceName;
            serviceInstaller.DisplayName = "B-rite Runtime";
            serviceInstaller.Description = "B-riteのライセンス制御を行います";
            serviceInstaller.StartType = ServiceStartMode.Automatic;
        }
    }
}
