using System;
using ZalriRex.ApplicationServer.Diagnostics;

namespace ZalriRex.ApplicationServer.Configuration
{
    /// <summary>
    /// Container for instances. I.e. holds a settings object for a type.
    /// The instance of the type is created when "instance" property is accessed.
    /// </summary>
    public class BaseInstanceSettings : BaseSettings
    {
        /// <summary>
        /// Type of the instance.
        /// </summary>
        private Type m_InstanceType;
        /// <summary>
        /// Instance of type "m_InstanceType".
        /// </summary>
        private object m_Instance;
        /// <summary>
        /// Indication whether this instance type is always loaded.
        /// </summary>
        private bool m_AutoLoad;
        /// <summary>
        /// <see cref="IDomain"/> to which the instance belongs.
        /// </summary>
        private IDomain m_Domain;
        /// <summary>
        /// Initializes the instance settings class.
        /// </summary>
        /// <param name="key">Unique identifier.</param>
        public BaseInstanceSettings(string key, Type domainType)
            : base(key)
        {
            m_Domain = Domains.GetDomain(key, domainType);
        }
        /// <summary>
        /// Initializes the instance settings class.
        /// </summary>
        /// <param name="key">Unique identifier.</param>
        public BaseInstanceSettings(string key)
            : base(key)
        {
            m_Domain = Domains.GetDomain(key, true);
        }
        /// <summary>
        /// Initializes the instance settings class.
        /// </summary>
        /// <param name="key">unique identifier</param>
        /// <param name="autoLoad">load type upon creation of this object</param>
        public BaseInstanceSettings(string key, bool autoLoad, Type domainType)
            : base(key)
        {
            m_Domain = Domains.GetDomain(key, domainType);
            m_AutoLoad = autoLoad;
        }
        /// <summary>
        /// Initializes the instance settings class.
        /// </summary>
        /// <param name="key">unique identifier</param>
        /// <param name="autoLoad">load type upon creation of this object</param>
        public BaseInstanceSettings(string key, bool autoLoad)
            : base(key)
        {
            m_Domain = Domains.GetDomain(key, true);
            m_AutoLoad = autoLoad;
        }

        /// <summary>
        /// Gets or sets the instance type.
        /// </summary>
        public Type InstanceType
        {
            get
            {
                return m_InstanceType;
            }
            set
            {
                // Setting the same type by full name again keeps the existing instance; a new type
                // drops it.
                if (m_InstanceType == null || m_InstanceType.FullName != value.FullName)
                {
                    m_InstanceType = value;
                    m_Instance = null;
                    if (m_AutoLoad)
                    {
                        lock (this)
                        {
                            // Reading Instance here creates the object at once when AutoLoad is
                            // set.
                            if (Instance == null)
                            {
                                // warn when instance could not be loaded
                                Monitoring.Log(string.Format("Unable to load type {0}", m_InstanceType.FullName), MonitoringLevel.Error);
                            }
                        } // lock;
                    }
                }
            }
        }
        /// <summary>
        /// Gets the instance, definded by type <see cref="InstanceType"/>.
        /// </summary>
        public object Instance
        {
            get
            {
                lock (this)
                {
                    if (m_Instance == null)
                    {
                        try
                        {
                            // The type needs a constructor taking the domain and this settings
                            // object; a failure is logged and leaves the instance null, so it is
                            // retried on the next read.
                            m_Instance = Activator.CreateInstance(m_InstanceType, new object[2] { m_Domain, this });
                        }
                        catch (Exception e)
                        {
                            Monitoring.Log(e);
                        } // try
                    } // if

                    return m_Instance;
                } // lock
            } // get
        }

        /// <summary>
        /// Gets the domain to which this instance belongs.
        /// </summary>
        public virtual IDomain Domain
        {
            get
            {
                return m_Domain;
            }
        }

        /// <summary>
        /// Gets or sets whether the instance of type <see cref="InstanceType"/> is created along with this settings object.
        /// </summary>
        public bool AutoLoad
        {
            get
            {
                return m_AutoLoad;
            }
            set
            {
                m_AutoLoad = value;
                if (m_AutoLoad)
                {
                    lock (this)
                    {
                        // Turning AutoLoad on creates the instance at once when a type is already
                        // set.
                        if (InstanceType != null && Instance == null) // Touch instance
                        {
                            // warn when instance could not be loaded
                            Monitoring.Log(string.Format("Unable to load type {0}", m_InstanceType.FullName), MonitoringLevel.Error);
                        }
                    } // lock;
                }
            }
        }
    }
}
