/*
 * Plugs a supervision HTTP application into the application server. Loading registers a factory
 * under "SupervisionApp" and keeps the settings path, starting defaults that path beside the entry
 * assembly when none was given, and stopping unregisters the factory.
 */
using System;
using System.IO;
using System.Reflection;

using ZalriRex.ApplicationServer.Configuration;
using ZalriRex.ApplicationServer.Diagnostics;

namespace ZalriRex.ApplicationServer
{
    public class SupervisionAddon : IApplicationServerAddOn
    {
        private static IMonitoring Monitoring;
        private string m_SettingsFile;
        
        /// <summary>
        /// Picks up a monitoring object stored on the current AppDomain under "Monitoring". A
        /// missing or non-IMonitoring value leaves the field null, and exceptions are swallowed so
        /// type initialization cannot fail here.
        /// </summary>
        static SupervisionAddon()
        {
            try
            {
                AppDomain currentDomain = AppDomain.CurrentDomain;
                string name = "Monitoring";
                Monitoring = currentDomain.GetData(name) as IMonitoring;
            }
            catch
            {
            }
        }
        
        public void OnLoad(IApplicationServer mainApplication, string[] args, string settings)
        {
            mainApplication.RegisterTypeFactory("SupervisionApp", new SupervisionTypeFactory());
            m_SettingsFile = settings;
        }

        public void OnStart(IApplicationServer mainApplication)
        {
            if (m_SettingsFile == null)
            {
                // Runs only when OnLoad received null settings, so an entry assembly in folder D
                // yields D/supervision.config.
                m_SettingsFile = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "supervision.config");
            }
        }

        public void OnStop(IApplicationServer mainApplication)
        {
            mainApplication.UnregisterTypeFactory("SupervisionApp");
        }
    }
    
    public class SupervisionTypeFactory : IApplicationServerTypeFactory
    {
        public Type GetRealType()
        {
            return typeof(SupervisionHttpApplication);
        }

        public object CreateInstance(object[] activationData)
        {
            // Slot 0 must hold the domain and slot 1 the HTTP settings. A wrong type passes null
            // instead of throwing, but an array shorter than two throws IndexOutOfRangeException.
            return new SupervisionHttpApplication(activationData[0] as IDomain, activationData[1] as HttpDomainSettings);
        }
    }
}
