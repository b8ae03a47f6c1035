/*
 * Adds the CommonCounters performance-counter installer, so running this installer also installs
 * those counters.
 */
using System.ComponentModel;
using System.Configuration.Install;

namespace ZalriRex.Dispatcher
{
	[RunInstaller(true)]
	public class ProjectInstaller : System.Configuration.Install.Installer
	{
		public ProjectInstaller()
		{
            Installers.Add((Installer)Diagnostics.PerformanceCounters.CommonCounters.Installer);
        }
	}
}
