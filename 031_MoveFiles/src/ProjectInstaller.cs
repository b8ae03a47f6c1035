/*
 * Installation tooling finds this class through RunInstaller, and the constructor adds the service
 * installers built by the designer.
 */
using System.ComponentModel;

namespace MoveFiles
{
    [RunInstaller(true)]
    public partial class ProjectInstaller : System.Configuration.Install.Installer
    {
        public ProjectInstaller()
        {
            InitializeComponent();
        }

    }
}
