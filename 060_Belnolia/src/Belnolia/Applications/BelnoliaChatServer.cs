/*
 * Application-server add-on that makes ChatApp available under a registered type name. OnLoad
 * registers a ChatAppTypeFactory and binds the instance counters. OnStart falls back to a default
 * settings path when none was given. OnStop unregisters the factory under the same name. The
 * factory builds each ChatApp from the server's activation data.
 */
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Configuration;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Tools.Diagnostics;
using A;
using System;
using System.Configuration.Install;
using System.IO;
using System.Reflection;
using System.Web;

[assembly: AssemblyVersion("3.3.*")]

namespace Belnolia.Applications
{
    public class BelnoliaChatServer : IApplicationServerAddOn
    {
        private static GlobalCounterInfo[] counterInfos = new GlobalCounterInfo[] { };
        /// <summary>
        /// Public and static so the installer can add this registration's counter installer. It
        /// defines no counters, because counterInfos is empty.
        /// </summary>
        public static CounterRegistration InstancesCounters = new CounterRegistration("Belnolia.ChatApp3.Instances", "Belnolia ChatApp Instances", true, counterInfos);
        private static IMonitoring monitoring;
        private string settingsPath;
        static BelnoliaChatServer()
        {
            try
            {
                // Monitoring is optional: it stays null if the domain holds no IMonitoring under
                // this key or if reading the data fails.
                monitoring = AppDomain.CurrentDomain.GetData("Belnolia.ApplicationServerMonitoring") as IMonitoring;
            }
            catch
            {
            }
        }
        public BelnoliaChatServer()
        {
        }
        public void OnLoad(ZalriRex.ApplicationServer.IApplicationServer mainApplication,
            string[] args, string settings)
        {
            mainApplication.RegisterTypeFactory("Belnolia.Applications.ChatApp.ChatApp3",
                new ChatAppTypeFactory());
            InstancesCounters.Bind(typeof(BelnoliaChatServer), true);
            this.settingsPath = settings;
        }
        public void OnStart(ZalriRex.ApplicationServer.IApplicationServer mainApplication)
        {
            if (settingsPath == null)
            {
                // The default is the XML file beside the entry executable, so a host run from
                // folder D gives D\ZalriRex.Applications.ChatApp.xml.
                settingsPath = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "ZalriRex.Applications.ChatApp.xml");
            }
        }
        public void OnStop(ZalriRex.ApplicationServer.IApplicationServer mainApplication)
        {
            // This must use the exact name passed to RegisterTypeFactory in OnLoad.
            mainApplication.UnregisterTypeFactory("Belnolia.Applications.ChatApp.ChatApp3");
        }
    }

    public class ChatAppTypeFactory : IApplicationServerTypeFactory3, IApplicationServerTypeFactory2, IApplicationServerTypeFactory
    {
        public ChatAppTypeFactory()
        {

        }
        public Type GetRealType()
        {
            return typeof(ChatApp);
        }
        public object CreateInstance(object[] activationData)
        {
            // Expects at least two items. An item of the wrong type is passed on as null because
            // of the as casts.
            return new ChatApp(activationData[0] as IDomain,
                activationData[1] as HttpDomainSettings);
        }
        public void OnRegister()
        {
        }
        public void OnUnregister()
        {
        }
        public bool MustPreload
        {
            get
            {
                return true;
            }
        }
        public bool MustShareHandler
        {
            get
            {
                return false;
            }
        }
    }
}
