namespace Belnolia.Applications
{
#if false // Repeats ChatAppInstaller.cs's class; kept out of the build.
	using System.Configuration.Install;
 	using System.ComponentModel;

	/// <summary>
	/// RunInstaller makes install tools register the chat server's performance counters.
	/// </summary>
	[System.ComponentModel.RunInstaller(true)]
	public class ChatAppInstaller : System.Configuration.Install.Installer
	{
		public ChatAppInstaller()
		{
			Installers.Add(BelnoliaChatServer.InstancesCounters.Installer);
		}
	}
#endif
}
