/*
 * An application server add-on that offers ClientApp instances under the type name
 * "BelnoliaClientApp" and binds performance counters. OnLoad registers the factory, binds the
 * counter registration to this class and keeps the settings string. OnStart falls back to a config
 * file beside the entry assembly when no settings were given, and OnStop removes the factory
 * registration. ClientAppTypeFactory creates a fresh ClientApp for each request and ignores the
 * activation data.
 */
using System;
using System.Configuration.Install;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.Xml.Serialization;

using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Tools.Diagnostics;

using Belnolia.Client;

namespace Belnolia.Applications {
    /// <summary>
    /// BelnoliaClient AddOn.
    /// </summary>
    /// <remark>
    /// The AddOn registers the client app factory and binds the instance counters.
    /// </remark>
    public class BelnoliaClient : IApplicationServerAddOn {
        /// <summary>
        /// Empty, so the counter registration below is built with no counter definitions.
        /// </summary>
        static GlobalCounterInfo[] InstancesCountersInfo = new GlobalCounterInfo[0];

        /// <summary>
        /// Just BelnoliaClient counter registration
        /// </summary>
        public static CounterRegistration InstancesCounters = new CounterRegistration(
            "Belnolia Agent Service", "No help available",
            true, BelnoliaClient.InstancesCountersInfo);

        /// <summary>
        /// Number of agents logged in application server
        /// </summary>
        public static PerformanceCounter LoggedInAgents;

        /// <summary>
        /// ApplicationServer monitoring interface
        /// </summary>
        private static IMonitoring Monitoring;

        /// <summary>
        /// Monitoring is read from app domain data. A failed read leaves it null instead of
        /// breaking type initialisation.
        /// </summary>
        static BelnoliaClient() {
            try {
                Monitoring = AppDomain.CurrentDomain.GetData("Monitoring") as IMonitoring;
            } catch { }
        }

        private string m_SettingsFile;

        public BelnoliaClient() {
        }

        public void OnLoad(IApplicationServer mainApplication, string[] args, string settings) {
            mainApplication.RegisterTypeFactory("BelnoliaClientApp", new ClientAppTypeFactory());

            // A binding failure is only traced, so loading continues with the factory already
            // registered. The inner exception is written when there is one.
            try {
                BelnoliaClient.InstancesCounters.Bind(typeof(BelnoliaClient), true);
            } catch (Exception e) {
				System.Diagnostics.Trace.WriteLine((e.InnerException ?? e).ToString());
            }

            m_SettingsFile = settings;
        }

        public void OnStart(IApplicationServer mainApplication) {
            // Only a null value is replaced; an empty settings string from OnLoad is kept.
            if (m_SettingsFile == null) {
                m_SettingsFile = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "nixxisclient.config");
            }
        }

        public void OnStop(IApplicationServer mainApplication) {
            mainApplication.UnregisterTypeFactory("BelnoliaClientApp");
        }
    }

    public class ClientAppTypeFactory : IApplicationServerTypeFactory {
        public ClientAppTypeFactory() {
        }

        public Type GetRealType() {
            return typeof(ClientApp);
        }

        public object CreateInstance(object[] activationData) {
            return new ClientApp();
        }
    }

}
