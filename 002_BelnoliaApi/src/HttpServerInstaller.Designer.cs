using System.ComponentModel;
using System.Configuration.Install;

namespace Belnolia.Api
{
	[RunInstaller(true)]
	public class HttpServerInstaller : Installer
	{
		public HttpServerInstaller()
		{
			try
			{
				Context.LogMessage(string.Format("Installer for {0}", this.GetType().Name));
			}
			catch { }
		}
	}
}
