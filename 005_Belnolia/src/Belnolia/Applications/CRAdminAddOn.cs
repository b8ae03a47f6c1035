/*
 * Plugs the admin HTTP application into the application server. OnLoad registers the type factory
 * under a key and applies the executable's remoting configuration. OnStart supplies a default
 * settings path when none was given. OnStop removes the factory under the same key. The monitoring
 * sink is read once per type from the AppDomain data slot.
 */
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Diagnostics;
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting;
namespace Belnolia.Applications
{
    public class CRAdminAddOn : IApplicationServerAddOn
    {
        private static IMonitoring Monitoring;

        static CRAdminAddOn()
        {
            try
            {
                // Any failure here is swallowed, and a missing or mismatched slot leaves the field
                // null.
                Monitoring = AppDomain.CurrentDomain.GetData("Monitoring") as IMonitoring;
            }
            catch { }
        }

        public CRAdminAddOn()
        {
        }

        private string m_SettingsFile;

        public void OnLoad(IApplicationServer mainApplication, string[] args, string settings)
        {
            mainApplication.RegisterTypeFactory("BelnoliaAdminApp", new AdminAppTypeFactory());
            m_SettingsFile = settings;
            // Remoting is configured only while no application name is set, so an earlier
            // configuration in the process is not repeated.
            if (RemotingConfiguration.ApplicationName == null)
            {
                try
                {
                    Configuration c = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                    RemotingConfiguration.Configure(c.FilePath, false);
                }
                catch (Exception e)
                {
                    Monitoring.Log(e.ToString(), "CrAdminServer");
                }
            }
        }

        public void OnStart(IApplicationServer mainApplication)
        {
            // A null settings argument from OnLoad falls back to a fixed file name in the entry
            // assembly's directory.
            if (m_SettingsFile == null)
                m_SettingsFile = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "nixxisadmin.config");
        }

        public void OnStop(IApplicationServer mainApplication)
        {
            mainApplication.UnregisterTypeFactory("BelnoliaAdminApp");
        }
    }
}
