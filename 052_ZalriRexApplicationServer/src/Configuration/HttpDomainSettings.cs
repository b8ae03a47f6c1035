/*
 * Holds one HTTP domain's configuration, read from a domain XML element, together with the list of
 * application settings under it. Prepare runs when the Load inherited from BaseSettings sees a
 * change in the element's outer XML. It reads the domain attributes, credentials and API keys. It
 * then reconciles m_Applications against the child application elements: non-plugin entries are
 * invalidated, matching ones are reloaded or created, and entries still invalid are unloaded and
 * dropped. The AddOrUpdateApplication and RemoveApplication overloads change single entries at
 * runtime, and entries they create are flagged plugin-related so a later Prepare keeps them. Every
 * read or write of the application list locks on that list.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Linq;
using System.Xml;
using ZalriRex.ApplicationServer.Configuration;
using ZalriRex.Data;

namespace ZalriRex.ApplicationServer.Configuration
{
	/// <summary>
	/// Container for application settings
	/// </summary>
	public class HttpDomainSettings : BaseDomainSettings
	{
		/// <summary>
		/// Doubles as the lock object for every read or change of the application list, so callers
		/// outside this class should only use the snapshot from Applications.
		/// </summary>
		List<HttpApplicationSettings> m_Applications = new List<HttpApplicationSettings>();
		private HttpSettingsContainer m_SettingsContainer;
		private Type m_SessionType;
		/// <summary>
		/// Stays zero until a positive sessiontimeout attribute is read; a later zero or negative
		/// value leaves the previous timeout in place.
		/// </summary>
		private TimeSpan m_SessionTimeout = TimeSpan.Zero;
		private string m_DefaultApp;
		private string m_ConnectionString;
		private string m_ExtendedConnectionString;
		private string m_PluginHandler;
		private bool m_Allow304 = true;
		private bool m_TrustChannel;
		private List<string> m_AuthorizedChannels;
		private List<UserCredential> m_Credentials;
		private NameValueCollection m_ApiKeys;
		private string m_Name;
		private int m_MaxEventsQueueLength = 10000;
		/// <summary>
		/// Null means no authentication attribute was given; the Authentication property then
		/// reports Rest.
		/// </summary>
		private AuthenticationMode? m_AuthenticationMode;

		/// <summary>
		/// Gets authentication provider
		/// </summary>
		public IAuthenticationProvider AuthenticationProvider
		{
			get;
			set;
		}
		/// <summary>
		/// gets database user constraint that is used when an administrator uses the reporting service
		/// </summary>
		public UserCredential DefaultReportingCredential { get; private set; }
		/// <summary>
		/// Gets the credentials that are used to access the database.
		/// </summary>
		public IEnumerable<UserCredential> Credentials
		{
			get { return m_Credentials; }
		}
		/// <summary>
		/// api keys of the configuration domain
		/// </summary>
		public NameValueCollection ApiKeys
		{
			get { return m_ApiKeys; }
		}
		/// <summary>
		/// Gets the application server this domain belongs to
		/// </summary>
		public IApplicationServer ApplicationServer
		{
			get { return m_ApplicationServer; }
		}
		
		string m_DbManagementAddonType;
		IDbManagementAddon m_DbManagementAddon;
		private IApplicationServer m_ApplicationServer;

		/// <summary>
		/// Initializes a new instance of the <see cref="T:ZalriRex.ApplicationServer.Configuration.HttpDomainSettings"/> class.
		/// </summary>
		/// <param name="key"></param>
		/// <param name="settingsContainer"></param>
		public HttpDomainSettings(string key, HttpSettingsContainer settingsContainer, IApplicationServer applicationServer) :
			base(key)
		{
			m_ApplicationServer = applicationServer;
			m_SettingsContainer = settingsContainer;
		}
		/// <summary>
		/// Gets all applications
		/// </summary>
		public HttpApplicationSettings[] Applications
		{
			get
			{
				lock (m_Applications)
				{
					// Returns a copy, so callers can enumerate it while Prepare or the add and
					// remove methods change the list.
					return m_Applications.ToArray();
				} // lock
			}
		}

		/// <summary>
		/// Order matters here: domain attributes and the management addon are set up before the
		/// child elements are walked, so the credentials branch can pass the finished list to an
		/// addon that already exists.
		/// </summary>
		internal override void Prepare(System.Xml.XmlNode xmlNode)
		{
			base.Prepare(xmlNode);

			string strType = ConfigurationHandler.AttributeValue(xmlNode, "type", string.Empty);
			string strSessionType = ConfigurationHandler.AttributeValue(xmlNode, "sessiontype", string.Empty);
			string strHosts = ConfigurationHandler.AttributeValue(xmlNode, "host", string.Empty);
			DomainType = ConfigurationHandler.AttributeValue(xmlNode, "domaintype", "any");
			int iSessionTimeout = ConfigurationHandler.AttributeValue(xmlNode, "sessiontimeout", 0);
			// The attribute is in seconds: a value of 90 gives a TimeSpan of 1 minute 30 seconds.
			if (iSessionTimeout > 0)
				m_SessionTimeout = new TimeSpan(0, 0, iSessionTimeout);
			m_DefaultApp = ConfigurationHandler.AttributeValue(xmlNode, "defaultapp", "");
			m_Allow304 = ConfigurationHandler.AttributeValue(xmlNode, "allow304", true);
			m_MaxEventsQueueLength = ConfigurationHandler.AttributeValue(xmlNode, "maxeventsqueuelength", 10000);
			m_ConnectionString = ConfigurationHandler.AttributeValue(xmlNode, "connectionstring", null);
			m_ExtendedConnectionString = ConfigurationHandler.AttributeValue(xmlNode, "extendedconnectionstring", null);
			m_PluginHandler = ConfigurationHandler.AttributeValue(xmlNode, "pluginhandler", null);
			// A missing pluginhandler attribute falls back to "admin", and a missing
			// dbmanagementaddontype falls back to the built-in type name below.
			if (m_PluginHandler == null)
				m_PluginHandler = "admin";
			m_DbManagementAddonType = ConfigurationHandler.AttributeValue(xmlNode, "dbmanagementaddontype", null);
			if(m_DbManagementAddonType == null)
				m_DbManagementAddonType = "ZalriRex.Data.BaseDbManagement, CrAppServerSettings";
			m_Name = ConfigurationHandler.AttributeValue(xmlNode, "name", "");
			var authModeStr = ConfigurationHandler.AttributeValue(xmlNode, "authentication", "");
			// Enum.Parse throws on a name it does not recognise, and that exception is not caught
			// inside Prepare; an empty attribute clears the mode back to null.
			m_AuthenticationMode = authModeStr != "" ? Enum.Parse(typeof(AuthenticationMode), authModeStr) as AuthenticationMode? : null;
			// If the type cannot be resolved or constructed, the problem is logged and
			// m_DbManagementAddon keeps whatever value it had before.
			try
			{
				if (!string.IsNullOrEmpty(m_DbManagementAddonType))
				{
					var type = Type.GetType(m_DbManagementAddonType);
					if (type != null)
						m_DbManagementAddon = Activator.CreateInstance(type) as IDbManagementAddon;
					else
						BaseSettings.Monitoring.Log(string.Format("{0} type is incorrect", m_DbManagementAddonType), "CrAdminServer");
				}
			}
			catch (Exception ex)
			{
				BaseSettings.Monitoring.Log(ex.ToString(), "HttpSettings");
			}
			// Hosts are rebuilt from scratch: all are invalidated, each listed one is revalidated,
			// and the rest are removed. The host list is lower-cased and split on both commas and
			// semicolons, so "A.com;b.com" yields "a.com" and "b.com".
			InvalidateHosts();
			if (strHosts != null)
				foreach (string strHost in strHosts.ToLowerInvariant().Split(',', ';'))
					ValidateHost(strHost);
			RemoveInvalidHosts();

			try
			{
				// The server is read from AppDomain data rather than from m_ApplicationServer; if
				// it is missing, the resulting exception is swallowed and InstanceType is left
				// unchanged.
				IApplicationServer appServer = AppDomain.CurrentDomain.GetData("ApplicationServer") as
					IApplicationServer;
				InstanceType = appServer.GetTypeFactory(strType).GetRealType();
			}
			catch
			{
			}

			// Any exception while resolving the session type is swallowed, which leaves the
			// previous session type in place in that case.
			try
			{
				m_SessionType = Type.GetType(strSessionType);
			}
			catch
			{
			}

			lock (m_Applications)
			{
				// Only configuration-file applications are invalidated; plugin-related ones added
				// at runtime stay valid, so the final sweep keeps them even though they have no
				// element here.
				for (int i = 0; i < m_Applications.Count; i++)
				{
					var appSettings = m_Applications[i];
					if (!appSettings.IsPluginRelated)
						appSettings.Invalidate();
				}

				foreach (XmlNode childNode in xmlNode.ChildNodes)
				{
					if (childNode.Name == "application")
					{
						// Ids are lower-cased and matched without regard to case, so "Shop" and
						// "shop" refer to the same entry; elements with an empty id are ignored.
						string strAppID = ConfigurationHandler.AttributeValue(childNode, "id", string.Empty).ToLowerInvariant();
						if (strAppID.Length > 0)
						{
							int iFind = -1;
							HttpApplicationSettings appSettings = null;
							for (iFind = m_Applications.Count - 1; iFind >= 0; iFind--)
							{
								if (m_Applications[iFind].Key.Equals(strAppID, StringComparison.OrdinalIgnoreCase))
									break;
							}
							if (iFind >= 0)
							{
								appSettings = m_Applications[iFind];
							}
							else
							{
								appSettings = new HttpApplicationSettings(strAppID.ToLowerInvariant(), this);
								m_Applications.Add(appSettings);
							}
							// The second argument is true only for a newly created entry, so Load
							// can tell an addition from a change.
							appSettings.Load(childNode, (iFind < 0));
							if (!appSettings.Valid)
								m_Applications.Remove(appSettings);
						} // if
					}
					else if (childNode.Name == "credentials")
					{
						// A credentials element replaces the whole list rather than merging with
						// it.
						m_Credentials = new List<UserCredential>();
						foreach (XmlNode credentialNode in childNode.ChildNodes)
						{
							var key = ConfigurationHandler.AttributeValue(credentialNode, "key", null);
							var user = ConfigurationHandler.AttributeValue(credentialNode, "credential", null);
							var roles = ConfigurationHandler.AttributeValue(credentialNode, "roles", null);
							AutoCreateLevel autoCreateLevel;
							// A missing or unparsable autocreate attribute falls back to
							// AutoCreateLevel.All.
							if(!Enum.TryParse(ConfigurationHandler.AttributeValue(credentialNode, "autocreate", null), out autoCreateLevel))
								autoCreateLevel = AutoCreateLevel.All;
							// Roles are parsed with Enum.Parse, so a comma-separated list of flag
							// names such as "A, B" combines them.
							var credential = UserCredential.ParseUserCredential(key, user, (DbRole) Enum.Parse(typeof (DbRole), roles), autoCreateLevel);
							// If several credentials carry the Reports role, the last one read
							// becomes the default reporting credential.
							if(credential.Roles.HasFlag(DbRole.Reports))
								DefaultReportingCredential = credential;
							m_Credentials.Add(credential);
						}
						// The addon is initialised only after every credential in the element has
						// been parsed, so it receives the complete list.
						if (m_DbManagementAddon != null)
							m_DbManagementAddon.Init(Domain.DomainId, m_Credentials);
					}
					else if (childNode.Name == "apikeys")
					{
						// NameValueCollection keeps duplicate keys by joining their values, so two
						// entries with key k and roles r1 and r2 read back as "r1,r2".
						m_ApiKeys = new NameValueCollection(childNode.ChildNodes.Count);
						foreach (XmlNode credentialNode in childNode.ChildNodes)
						{
							var key = ConfigurationHandler.AttributeValue(credentialNode, "key", null);
							var role = ConfigurationHandler.AttributeValue(credentialNode, "role", null);
							m_ApiKeys.Add(key, role);
						}
					}
				}

				// Sweep: entries that were invalidated above and not found again in the XML are
				// unloaded and removed.
				for (int i = 0; i < m_Applications.Count; i++)
				{
					var appSettings = m_Applications[i];
					if (!appSettings.Valid)
					{
						appSettings.Unload();
						// The index is stepped back so the element that shifts into slot i is
						// checked on the next pass.
						m_Applications.RemoveAt(i--);
					} // if
					else if (appSettings.Preload && appSettings.Application == null)
					{
						// Only logs; it does not try to start the application.
						BaseSettings.Monitoring.Log("Application should be loaded !");
					}
				} // for
			} // lock
		}

		/// <summary>
		/// Looks the application up by its id attribute without regard to case, unloads it, then
		/// removes it; an unknown id is only logged.
		/// </summary>
		public void RemoveApplication(XmlNode config)
		{
			if (config == null)
			{
				BaseSettings.Monitoring.Log("While removing application: no configuration provided!", "HttpDomainSettings");
				return;
			}

			string appID = config.Attributes["id"].Value;
			if (string.IsNullOrEmpty(appID))
			{
				BaseSettings.Monitoring.Log("Application id is not set while removing application!", "HttpDomainSettings");
				return;
			}

			lock (m_Applications)
			{
				int iFind;
				for (iFind = m_Applications.Count - 1; iFind >= 0; iFind--)
				{
					if (m_Applications[iFind].Key.Equals(appID, StringComparison.OrdinalIgnoreCase))
						break;
				}
				if (iFind >= 0)
				{
					m_Applications[iFind].Unload();
					m_Applications.RemoveAt(iFind);
					return;
				}
				BaseSettings.Monitoring.Log(
					String.Format("Application {0} not found while removing application!", appID), "HttpDomainSettings");
			}
		}

		/// <summary>
		/// Reloads an existing entry or creates a new one. New entries are flagged plugin-related
		/// so the next configuration-file Prepare does not invalidate and drop them.
		/// </summary>
		public void AddOrUpdateApplication(XmlNode config)
		{
			if (config == null)
			{
				BaseSettings.Monitoring.Log("While adding application: no configuration provided!", "HttpDomainSettings");
				return;
			}

			string appID = config.Attributes["id"].Value;
			if (string.IsNullOrEmpty(appID))
			{
				BaseSettings.Monitoring.Log("Application id is not set while adding application!", "HttpDomainSettings");
				return;
			}
			int iFind;
			HttpApplicationSettings appSettings = null;
			lock (m_Applications)
			{
				for (iFind = m_Applications.Count - 1; iFind >= 0; iFind--)
				{
					if (m_Applications[iFind].Key.Equals(appID, StringComparison.OrdinalIgnoreCase))
						break;
				}
				if (iFind >= 0)
				{
					appSettings = m_Applications[iFind];
				}
				else
				{
					appSettings = new HttpApplicationSettings(appID.ToLowerInvariant(), this);
					appSettings.IsPluginRelated = true;
					m_Applications.Add(appSettings);
				}
				// Runs inside the lock, so no lookup can see the entry before it is loaded.
				appSettings.Load(config, (iFind < 0));

				if (!appSettings.Valid)
				{
					m_Applications.Remove(appSettings);
				}

				// This check also runs for an entry that was just removed as invalid.
				if (appSettings.Application == null)
				{
					BaseSettings.Monitoring.Log(String.Format("Application {0} cannot be started", appID), "HttpDomainSettings");
				}
			}
		}

		/// <summary>
		/// Same lookup-or-create flow as the XML overload, but driven by an
		/// HttpApplicationCommonSettings object.
		/// </summary>
		public bool AddOrUpdateApplication(HttpApplicationCommonSettings config)
		{
			int iFind;
			HttpApplicationSettings appSettings = null;
			lock (m_Applications)
			{
				for (iFind = m_Applications.Count - 1; iFind >= 0; iFind--)
				{
					if (m_Applications[iFind].Key.Equals(config.Id, StringComparison.OrdinalIgnoreCase))
						break;
				}
				if (iFind >= 0)
				{
					appSettings = m_Applications[iFind];
				}
				else
				{
					appSettings = new HttpApplicationSettings(config.Id.ToLowerInvariant(), this);
					appSettings.IsPluginRelated = true;
					m_Applications.Add(appSettings);
				}
				appSettings.Load(config, (iFind < 0));

				if (!appSettings.Valid)
				{
					m_Applications.Remove(appSettings);
				}

				if (appSettings.Application == null)
				{
					BaseSettings.Monitoring.Log(String.Format("Application {0} cannot be started", config.Id), "HttpDomainSettings");
					return false;
				}
			}
			// Returns true only when a new entry was added and its application exists. An update
			// of an existing id, or an application that cannot start, returns false.
			if (iFind < 0)
				return true;
			return false;
		}

		/// <summary>
		/// Same as the XML overload, except the id comes from config.Id.
		/// </summary>
		public void RemoveApplication(HttpApplicationCommonSettings config)
		{
			if (config == null)
			{
				BaseSettings.Monitoring.Log("While removing application: no configuration provided!", "HttpDomainSettings");
				return;
			}

			string appID = config.Id;
			if (string.IsNullOrEmpty(appID))
			{
				BaseSettings.Monitoring.Log("Application id is not set while removing application!", "HttpDomainSettings");
				return;
			}

			lock (m_Applications)
			{
				int iFind;
				for (iFind = m_Applications.Count - 1; iFind >= 0; iFind--)
				{
					if (m_Applications[iFind].Key.Equals(appID, StringComparison.OrdinalIgnoreCase))
						break;
				}
				if (iFind >= 0)
				{
					m_Applications[iFind].Unload();
					m_Applications.RemoveAt(iFind);
					return;
				}
				BaseSettings.Monitoring.Log(
					String.Format("Application {0} not found while removing application!", appID), "HttpDomainSettings");
			}
		}

		/// <summary>
		/// Unloads each application from the front of the list until it is empty, and only then
		/// lets the base mark this domain invalid and raise SettingsRemoved.
		/// </summary>
		internal override void Unload()
		{
			lock (m_Applications)
			{
				while (m_Applications.Count > 0)
				{
					m_Applications[0].Unload();
					m_Applications.RemoveAt(0);
				} // while
			} // lock

			base.Unload();
		}

		/// <summary>
		/// Gets application by name.
		/// </summary>
		/// <param name="appID"></param>
		/// <returns></returns>
		public HttpApplicationSettings GetApplicationSettings(string appID)
		{
			lock (m_Applications)
			{
				// Scans from the end without regard to case and returns null when no key matches.
				for (int i = m_Applications.Count - 1; i >= 0; i--)
				{
					if (m_Applications[i].Key.Equals(appID, StringComparison.OrdinalIgnoreCase))
						return m_Applications[i];
				} // for
			} // lock

			return null;
		}
		/// <summary>
		/// Gets application by service id.
		/// </summary>
		/// <param name="serviceId"></param>
		/// <returns></returns>
		virtual public HttpApplicationSettings GetApplicationSettingsByServiceId(string serviceId)
		{
			lock (m_Applications)
			{
				// Returns the first application, counting from the last one, that lists the
				// service id; null if none does.
				for (int i = m_Applications.Count - 1; i >= 0; i--)
				{
					for (int j = 0; j < m_Applications[i].ServiceIds.Length; j++)
					{
						if (m_Applications[i].ServiceIds[j].Equals(serviceId, StringComparison.OrdinalIgnoreCase))
							return m_Applications[i];
					}
				} // for
			} // lock

			return null;
		}

		/// <summary>
		/// Gets all services that are registered in all applications.
		/// </summary>
		/// <returns></returns>
		public NameValueCollection GetServices()
		{
			// The result maps service id to application id. Ids that are empty or end with "$" are
			// left out. Because apps are scanned from last to first, a service "s" in apps "a"
			// (index 0) and "b" (index 1) reads back as "b,a".
			NameValueCollection services = new NameValueCollection();

			lock (m_Applications)
			{
				for (int i = m_Applications.Count - 1; i >= 0; i--)
				{
					for (int j = 0; j < m_Applications[i].ServiceIds.Length; j++)
					{
						if (!string.IsNullOrEmpty(m_Applications[i].ServiceIds[j]) &&
							!m_Applications[i].ServiceIds[j].EndsWith("$"))
							services.Add(m_Applications[i].ServiceIds[j], m_Applications[i].ApplicationID);
					} // for 
				} // for
			} // lock

			return services;
		}

		/// <summary>
		/// Gets session type
		/// </summary>
		public Type SessionType
		{
			get { return m_SessionType; }
		}
		/// <summary>
		/// Gets session timeout
		/// </summary>
		public TimeSpan SessionTimeout
		{
			get { return m_SessionTimeout; }
		}
		/// <summary>
		/// Gets default application
		/// </summary>
		public string DefaultApp
		{
			get { return m_DefaultApp; }
		}
		/// <summary>
		/// Gets indication of whether to generate 304-status.
		/// </summary>
		public bool Allow304
		{
			get { return m_Allow304; }
		}
		/// <summary>
		/// gets max length of internal events queue
		/// </summary>
		public int MaxEventsQueueLength
		{
			get { return m_MaxEventsQueueLength; }
		}

		/// <summary>
		/// Gets connectionstring or null
		/// </summary>
		virtual public string ConnectionString
		{
			get { return m_ConnectionString; }
		}
		
		/// <summary>
		/// Gets the extended connection string or null
		/// </summary>
		public string ExtendedConnectionString
		{
			get { return m_ExtendedConnectionString; }
		}

		/// <summary>
		/// Gets the plugin handler
		/// </summary>
		public string PluginHandler
		{
			get { return m_PluginHandler; }
		}

		/// <summary>
		/// db management addon
		/// </summary>
		public IDbManagementAddon DbManagementAddon
		{
			get { return m_DbManagementAddon; }
		}
		/// <summary>
		/// name of the domain
		/// </summary>
		public string Name
		{
			get { return m_Name; }
		}
        /// <summary>
        /// authentication model the domain supports
        /// </summary>
        public AuthenticationMode Authentication
        {
            // Falls back to Rest when no authentication attribute was configured.
            get
            { if (m_AuthenticationMode == null)
                return AuthenticationMode.Rest;
              return m_AuthenticationMode.Value;
            }
        }
	}
}
