/*
 * Installer picked up by install tools; its constructor builds the service installers.
 */
using System.Configuration.Install;

namespace FileArchiverSvc
{
    [System.ComponentModel.RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            InitializeComponent();
        }
    }
}
