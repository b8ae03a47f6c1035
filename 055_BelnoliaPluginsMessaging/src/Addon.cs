/*
 * Lets the application server create HttpApplication instances through TypeFactory, which is
 * registered under the key "MessagingApp" when the addon loads and removed when it stops.
 * Separately, a static constructor reads a monitoring object from the current AppDomain's data
 * once, when the type is first used.
 */
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Diagnostics;
using System;

namespace Belnolia.Plugins.Messaging
{
    public class Addon : BaseApplicationServerAddon<MessagingSettings>
    {
        private static IMonitoring Monitoring;
        static Addon()
        {
            try
            {
                // The as-cast leaves Monitoring null if the AppDomain has no "Monitoring" entry or
                // it holds another type, and the empty catch leaves it null on any exception.
                Monitoring = AppDomain.CurrentDomain.GetData("Monitoring") as IMonitoring;
            }
            catch { }
        }
        public override void OnLoad(IApplicationServer mainApplication, MessagingSettings config)
        {
            mainApplication.RegisterTypeFactory("MessagingApp", new TypeFactory());
        }

        public override void OnStart(IApplicationServer mainApplication)
        {

        }

        public override void OnStop(IApplicationServer mainApplication)
        {
            mainApplication.UnregisterTypeFactory("MessagingApp");
        }

    }

    public class TypeFactory : ZalriRex.ApplicationServer.IApplicationServerTypeFactory
    {
        public Type GetRealType()
        {
            return typeof(HttpApplication);
        }

        public object CreateInstance(object[] activationData)
        {
            // activationData is ignored, and each call returns a new instance.
            return new HttpApplication();
        }
    }
}
