/*
 * Builds one contacts data source for each datasources/datasource node of an XML configuration,
 * creating it by reflection from a type name. Each source is initialized through the most specific
 * Initialize overload its interfaces offer. Every source is stored twice under its Id: once raw,
 * and once wrapped in a CachedDataSource for the same media and activity. Callers receive array
 * copies of either list. Monitoring comes from the AppDomain's "Monitoring" data slot, or a
 * NullMonitoring when that slot is empty, and is set on every new source. Dispose releases the
 * wrappers before the raw sources.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml;
using ZalriRex;
using ZalriRex.Admin;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Tools;

namespace ZalriRex.Dialer {

    public class DBContactsProvider : IContactsProvider, IDisposable {

        /// <summary>
        /// Disposes the cached wrappers first, so each unlocks its cached contacts through its raw
        /// source, then the raw sources.
        /// </summary>
        public void Dispose() {

            for (int i = 0; i < m_CachedSources.Count; i++) {
                m_CachedSources.Values[i].Dispose();
            }

            for (int i = 0; i < m_Sources.Count; i++) {
                m_Sources.Values[i].Dispose();
            }

        }

        public DBContactsProvider(XmlDocument configuration, MediaType media, IDialerSettings settings, string activityId, NameValueCollection extraData, AdminAccess admin) {

            m_Sources = new SortedList<string, ZalriRex.Dialer.IContactsDataSource>();
            m_CachedSources = new SortedList<string, ZalriRex.Dialer.IContactsDataSource>();

            // GetData returns null when the slot is unset, and the as-cast gives null when it
            // holds something other than IMonitoring; both cases fall back to NullMonitoring.
            m_Monitoring = AppDomain.CurrentDomain.GetData("Monitoring") as IMonitoring;

            if (m_Monitoring == null)
                m_Monitoring = new NullMonitoring();

            m_Admin = admin;
            IContactsDataSource newDataSource = null;
            Type customDataSourceType = null;

            // A null configuration leaves both lists empty rather than failing.
            if (configuration != null) {
                foreach(XmlNode node in  configuration.SelectNodes("datasources/datasource")) {

                    // An attribute suffixed with the activity id overrides the plain one; for
                    // activity "A7", "typeA7" is used if present, otherwise "type".
                    if (node.Attributes["type" + activityId] != null) {
                        customDataSourceType = Type.GetType(node.Attributes["type" + activityId].Value);
                    } else {
                        customDataSourceType = Type.GetType(node.Attributes["type"].Value);
                    }
                    // If Type.GetType cannot resolve the name, CreateInstance throws. If the type
                    // does not implement IContactsDataSource, the as-cast yields null and the next
                    // line throws a NullReferenceException.
                    newDataSource = Activator.CreateInstance(customDataSourceType) as IContactsDataSource;
                    newDataSource.Monitoring = this.Monitoring;
                    newDataSource.UseConnectionPool = settings.UseConnectionPool;

                    // IContactsDataSource5 is tested first, so a type implementing it takes this
                    // branch even if it also implements IContactsDataSource4. Only this branch
                    // honours the activity-specific "source" attribute and receives the admin
                    // access.
                    if (newDataSource is IContactsDataSource5) {
                        if (node.Attributes["source" + activityId] != null) {
                            ((IContactsDataSource5)newDataSource).Initialize(node.Attributes["id"].Value, node.Attributes["connection"].Value, node.Attributes["source" + activityId].Value, node.ChildNodes, extraData, m_Admin);
                        } else {
                            ((IContactsDataSource5)newDataSource).Initialize(node.Attributes["id"].Value, node.Attributes["connection"].Value, node.Attributes["source"].Value, node.ChildNodes, extraData, m_Admin);
                        }
                    } else if (newDataSource is IContactsDataSource4) {
                        ((IContactsDataSource4)newDataSource).Initialize(node.Attributes["id"].Value, new ZalriRex.Data.DBConnectionProperties(node.Attributes["connection"].Value), node.Attributes["source"].Value, node.ChildNodes, extraData);
                    } else {
                        newDataSource.Initialize(node.Attributes["id"].Value, node.Attributes["connection"].Value, node.Attributes["source"].Value, node.ChildNodes, extraData);
                    }

                    // These thresholds are applied after Initialize, so they overwrite any values
                    // the source set while reading its configuration.
                    newDataSource.MaxConsecutiveEndDetections = settings.EndDetectionTreshold;
                    newDataSource.MaxRetrievalSkipped = settings.EndRetrieveFrequency;
                    // Adding a duplicate Id throws ArgumentException and aborts construction; the
                    // cached wrapper for that source is never created.
                    m_Sources.Add(newDataSource.Id, newDataSource);
                    m_CachedSources.Add(newDataSource.Id, new CachedDataSource(newDataSource, media, activityId));
                }
            }
        }

        /// <summary>
        /// The constructor always assigns a monitor, so the getter's fallback only applies after
        /// null has been set.
        /// </summary>
        public IMonitoring Monitoring {
            get {
                if (m_Monitoring == null) {
                    m_Monitoring = new NullMonitoring();
                    m_Monitoring.LogLevel = MonitoringLevel.Log;
                }

                return m_Monitoring;
            }
            set {
                // Only the raw sources are updated. The wrappers read and write Monitoring on the
                // same objects, so they see the change too.
                m_Monitoring = value;

                for (int i = 0; i < m_Sources.Count; i++) {
                    m_Sources.Values[i].Monitoring = value;
                }
            }
        }


        public IContactsDataSource[] DataSources {
            get {

                // Returns a fresh array in the SortedList's key order, so changing it does not
                // alter the provider's lists.
                IContactsDataSource[] sources = new IContactsDataSource[m_Sources.Count];
                m_Sources.Values.CopyTo(sources, 0);
                return sources;
            }
        }

        public IContactsDataSource[] CachedDataSources {
            get {
                IContactsDataSource[] sources = new IContactsDataSource[m_CachedSources.Count];
                m_CachedSources.Values.CopyTo(sources, 0);
                return sources;
            }
        }



        SortedList<string, IContactsDataSource> m_Sources;
        SortedList<string, IContactsDataSource> m_CachedSources;
        IMonitoring m_Monitoring;
        protected AdminAccess m_Admin;

    }

}
