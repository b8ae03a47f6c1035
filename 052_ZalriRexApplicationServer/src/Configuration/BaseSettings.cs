using System;
using System.Xml;
using System.Security.Principal;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Data;

namespace ZalriRex.ApplicationServer.Configuration
{
    /// <summary>
    /// Base settings class.
    /// </summary>
    public class BaseSettings : MarshalByRefObject, IComparable
    {
        /// <summary>
        /// Gets the global monitoring.
        /// </summary>
        public static IMonitoring Monitoring;
        /// <summary>
        /// Unique identifier.
        /// </summary>
        private string m_Key;
        /// <summary>
        /// indication whether settings are valid (were already loaded)
        /// </summary>
        private bool m_Valid;
        /// <summary>
        /// revision (to determine whether settings have been reloaded)
        /// </summary>
        private int m_Revision;
        /// <summary>
        /// last loaded XML-String
        /// </summary>
        public string m_XmlValue;
        #region Monitoring

        /// <summary>
        /// Reads the monitor from the AppDomain data once per AppDomain; when none is stored there,
        /// Monitoring stays null and later calls to Log will throw.
        /// </summary>
        static BaseSettings()
        {
            try
            {
                Monitoring = AppDomain.CurrentDomain.GetData("Monitoring") as IMonitoring;
            }
            catch
            {
            }

        }
        #endregion


        /// <summary>
        /// Initializes the BaseSettings.
        /// </summary>
        /// <param name="key">unique identifier</param>
        public BaseSettings(string key)
        {
            m_Key = key;
        }

        #region Properties

        /// <summary>
        /// Gets a unique identifier identifying this settings-object.
        /// </summary>
        public string Key
        {
            get { return m_Key; }
        }
        /// <summary>
        /// Indicates whether configuration is valid (i.e. loaded from XML)
        /// </summary>
        public bool Valid
        {
            get { return m_Valid; }
        }

        /// <summary>
        /// Revision-identifier. Used to check hash is up to date.
        /// </summary>
        public int Revision
        {
            get { return m_Revision; }
        }
		object m_State;
		public object State
		{
			get
			{
				return m_State;
			}
			set
			{
				m_State = value;
			}
		}

        #endregion

        /// <summary>
        /// Marks this configuration as invalid.
        /// </summary>
        internal void Invalidate()
        {
            m_Valid = false;
        }

        /// <summary>
        /// Marks this configuration as valid.
        /// </summary>
        internal void Validate()
        {
            m_Valid = true;
        }

        /// <summary>
        /// Gets a key for an xmlNode.
        /// </summary>
        /// <param name="xmlNode"></param>
        internal static string GetKey(XmlNode xmlNode)
        {
            return ConfigurationHandler.AttributeValue(xmlNode, "key", string.Empty);
        }

        public SettingsChangedDelegate SettingsAdded;
        public SettingsChangedDelegate SettingsChanged;
        public SettingsChangedDelegate SettingsRemoved;
        /// <summary>
        /// Loads an XmlNode into this settings object.
        /// </summary>
        /// <param name="xmlNode"></param>
        public void Load(XmlNode xmlNode, bool isNew)
        {
            if (xmlNode != null)
            {
                string strRawValue = xmlNode.OuterXml;
                // Prepare runs only when the raw XML text changed; an identical node just becomes
                // valid again, still counts as a revision and raises its event.
                if (m_XmlValue != strRawValue)
                {
                    // xmlnode has changed
                    m_XmlValue = strRawValue;
                    // new call to prepare
                    Prepare(xmlNode);
                } // if
                // A null node never sets the flag, so the settings stay invalid while the revision
                // still increases.
                m_Valid = true;
            } // if
			// Incremented atomically so a reader comparing revisions sees every load, even one
			// that changed nothing.
			Interlocked.Increment(ref m_Revision);
            // Handler exceptions are swallowed so a failing subscriber cannot undo a load that
            // already took effect.
            try
            {
                if (isNew)
                {
                    if (SettingsAdded != null)
                        SettingsAdded(this);
                }
                else
                {
                    if (SettingsChanged != null)
                        SettingsChanged(this);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// invalidates and deactivates this settings object
        /// </summary>
        internal virtual void Unload()
        {
            // The flag is cleared before SettingsRemoved runs, so handlers already see the
            // settings as invalid.
            m_Valid = false;
            try
            {
                if (SettingsRemoved != null)
                    SettingsRemoved(this);
            }
            catch
            { 
            }
        }

        /// <summary>
        /// Method that is called when xmlnode has changed, e.g. in settings an attribute has been changed.
        /// </summary>
        /// <param name="xmlNode"></param>
        internal virtual void Prepare(XmlNode xmlNode)
        {
        }

        #region IComparable Members

        public int CompareTo(object obj)
        {
            // Accepts a plain key string or another settings object; any other type throws the
            // cast exception.
            if (obj is string)
                return m_Key.CompareTo(obj);
            else
                return m_Key.CompareTo(((BaseSettings)obj).Key);
        }

        #endregion

    }
}
