/*
 * Registers three authentication application types with the application server under fixed names,
 * each backed by a factory that creates the matching app class, and removes those names again when
 * the server stops. OnLoad must run before OnStart: OnLoad stores the settings argument, and
 * OnStart falls back to authentication.config beside the entry assembly only when nothing was
 * stored. A static Monitoring reference is read once from the AppDomain data for other code to
 * use.
 */
#region

using System;
using System.IO;
using System.Reflection;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Diagnostics;

#endregion

namespace Belnolia.Applications
{
    public class AuthenticationAddOn : IApplicationServerAddOn
    {
        public static IMonitoring Monitoring;
        private string m_SettingsFile;

        static AuthenticationAddOn()
        {
            try
            {
                // Stays null when the domain holds no "Monitoring" entry or the entry isn't an
                // IMonitoring, since as yields null instead of throwing.
                Monitoring = AppDomain.CurrentDomain.GetData("Monitoring") as IMonitoring;
            }
            catch
            {
            }
        }

        #region IApplicationServerAddOn Members

        public void OnLoad(IApplicationServer mainApplication, string[] args, string settings)
        {
            mainApplication.RegisterTypeFactory("DefaultAuthentication", new BelnoliaAuthenticationAppTypeFactory(typeof(DefaultAuthenticationApp)));
            mainApplication.RegisterTypeFactory("LegacyAuthentication", new BelnoliaAuthenticationAppTypeFactory(typeof(LegacyAuthenticationApp)));
            mainApplication.RegisterTypeFactory("LdapAuthentication", new BelnoliaAuthenticationAppTypeFactory(typeof(LdapAuthenticationApp)));
            m_SettingsFile = settings;
        }

        public void OnStart(IApplicationServer mainApplication)
        {
            if (m_SettingsFile == null)
            {
                m_SettingsFile = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "authentication.config");
            }
        }

        public void OnStop(IApplicationServer mainApplication)
        {
            // These names must match the ones registered in OnLoad exactly, or those registrations
            // stay in place after stop.
            mainApplication.UnregisterTypeFactory("DefaultAuthentication");
            mainApplication.UnregisterTypeFactory("LegacyAuthentication");
            mainApplication.UnregisterTypeFactory("LdapAuthentication");
        }

        #endregion
    }

}
