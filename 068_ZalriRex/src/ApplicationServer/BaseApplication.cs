/*
 * Base for hosted HTTP applications. It records the ID, settings and domain given to Load, and
 * logs each lifecycle step through a monitoring service shared by all instances. It also keeps a
 * per-application key/value store. Derived classes must implement ProcessRequest; the other
 * members are overridable defaults.
 */
using System;
using System.Collections;
using ZalriRex.ApplicationServer.Diagnostics;
using System.Collections.Specialized;

namespace ZalriRex.ApplicationServer
{
    /// <summary>Base application HTTP </summary>
    public abstract class BaseApplication : IApplication
    {
        /// <summary>service monitoring local</summary>
        protected static IMonitoring Monitoring = AppDomain.CurrentDomain.GetData("Monitoring") as IMonitoring;

        /// <summary>
        /// Runs after the field initializer. A missing or wrongly typed "Monitoring" entry in the
        /// AppDomain data is replaced by NullMonitoring, so the logging calls below find a service.
        /// </summary>
        static BaseApplication()
        {
            Monitoring = AppDomain.CurrentDomain.GetData("Monitoring") as IMonitoring;
            if (Monitoring == null)
                Monitoring = new NullMonitoring();
        }

        /// <summary>
        /// Overrides should call this first: ApplicationID, Settings and Domain read the fields set
        /// here and stay null until then.
        /// </summary>
        public virtual bool Load(string appID, IApplicationDefinition appDefinition)
        {
            m_AppID = appID;
            m_Settings = appDefinition.Settings;
            m_Domain = appDefinition.Domain;

            Monitoring.Log(string.Format("Application {0} loading...", m_AppID), "CrAppServer");
            return true;
        }

        public virtual bool Start()
        {
            Monitoring.Log(string.Format("Application {0} starting...", m_AppID), "CrAppServer");
            return true;
        }

        public virtual bool Unload()
        {
            Monitoring.Log(string.Format("Application {0} unloading...", m_AppID), "CrAppServer");
            return true;
        }

        public abstract void ProcessRequest(IHttpRequest request);

        public virtual void Add(string key, string value)
        {
            // SortedList.Add throws on a key already present, whereas the indexer setter
            // overwrites it.
            m_Data.Add(key, value);
        }

        public virtual void Remove(string key)
        {
            m_Data.Remove(key);
        }

        protected string m_AppID;
        protected NameValueCollection m_Settings;
        protected IDomain m_Domain;

        protected SortedList m_Data = new SortedList();

        #region IApplication Members

        public string ApplicationID
        {
            get { return m_AppID; }
        }

        public NameValueCollection Settings
        {
            get { return m_Settings; }
        }

        public IDomain Domain
        {
            get { return m_Domain; }
        }

        public virtual bool AcceptBodyTransfer(IHttpRequest request)
        {
            return true;
        }

        public virtual bool IsAuthorized(IHttpRequest request, IUserCredentials user)
        {
            // By default any non-null credentials are accepted.
            return user != null;
        }

        public virtual string this[string key]
        {
            get
            {
                // Null for a missing key or for a stored value that is not a string.
                return m_Data[key] as string;
            }
            set
            {
                m_Data[key] = value;
            }
        }

        #endregion
    }
}
