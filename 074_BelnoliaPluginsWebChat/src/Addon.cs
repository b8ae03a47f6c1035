/*
 * Plugs the web chat into the application server: loading registers a factory under "WebChatApp",
 * stopping unregisters it, and starting does nothing.
 */
using System;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Diagnostics;

namespace Belnolia.Plugins.WebChat
{
    public class Addon : BaseApplicationServerAddon<WebChatSettings>
    {
        static IMonitoring Monitoring;
        static Addon()
        {
            try
            {
                // A stored value that is not an IMonitoring yields null through as, and any
                // exception is swallowed, so Monitoring may stay null.
                Monitoring = AppDomain.CurrentDomain.GetData("Monitoring") as IMonitoring;
            }
            catch { }
        }
        public override void OnLoad(IApplicationServer mainApplication, WebChatSettings config)
        {
            mainApplication.RegisterTypeFactory("WebChatApp", new TypeFactory());
        }

        public override void OnStart(IApplicationServer mainApplication)
        {
        }

        public override void OnStop(IApplicationServer mainApplication)
        {
            mainApplication.UnregisterTypeFactory("WebChatApp");
        }
    }
}
