/*
 * Adds the SIP instance performance counter installer, so installing this assembly through
 * RunInstaller(true) also installs those counters.
 */
using System.ComponentModel;
using System.Configuration.Install;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Diagnostics;

namespace ZalriRex.SipServer
{
	[RunInstaller(true)]
	public class SipServerInstaller : Installer
	{
		public SipServerInstaller()
		{
            Installers.Add(PerformanceCounters.SipInstanceCounters.Installer);
		}
	}
}
