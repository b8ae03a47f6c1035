/*
 * Installer, marked for installation tools, that adds the chat server's instance
 * performance-counter installer.
 */
using System.Configuration.Install;
using System.ComponentModel;

namespace Belnolia.Applications
{
    [RunInstaller(true)]
    public class ChatAppInstaller : Installer
    {
        public ChatAppInstaller()
        {
            Installers.Add(BelnoliaChatServer.InstancesCounters.Installer);
        }
    }

}
