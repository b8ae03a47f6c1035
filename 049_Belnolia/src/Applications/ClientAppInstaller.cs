/*
 * Adds the installer of BelnoliaClient's counter registration so install tools run it.
 */
using System.Configuration.Install;
using System.ComponentModel;

namespace Belnolia.Applications {
	[RunInstaller(true)]
	public class ClientAppInstaller : Installer {
		public ClientAppInstaller() {
			Installers.Add(BelnoliaClient.InstancesCounters.Installer);
		}
	}
}
