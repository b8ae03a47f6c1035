/*
 * Holds one HTTP application's configuration inside a domain and manages the lifetime of its
 * handler object. Settings arrive by one of two paths: from an XML application element through
 * Prepare, or from a plug-in settings object through Load. Both paths resolve the handler type
 * first, because resolving it through a type factory can force preload, handler sharing and an
 * authentication mode, which the setters called afterwards must respect. The domain settings
 * supply the default session timeout and authentication mode. The handler is created lazily by
 * Application, or at once when preload is on, under a lock on this instance. Shared handlers are
 * kept in a sorted list stored in the domain, keyed by type full name, and reused across
 * applications. The verb, origin and header lists parsed at load time back the request-check
 * methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Collections.Specialized;
using ZalriRex.ApplicationServer.Diagnostics;

namespace ZalriRex.ApplicationServer.Configuration
{    
    using SortedList = System.Collections.Generic.SortedList<string, IApplication>;
	/// <summary>
    /// Application Settings
    /// </summary>
    public class HttpApplicationSettings : BaseSettings, IApplicationDefinition
    {
        #region Private variables
        private string m_ApplicationID;
        private string m_SessionID;
        private string m_Name;
        private string m_HandlerTypeName;
        /// <summary>
        /// Whether the handler is created as soon as settings are loaded rather than on first
        /// access to Application; HandlerType forces it true when the type factory requires
        /// preloading.
        /// </summary>
        private bool m_Preload;
        private bool m_SharedHandler;
        /// <summary>
        /// Set from a type factory that demands sharing; while true, SetSharedHandler refuses to
        /// clear m_SharedHandler.
        /// </summary>
        private bool m_MustShareHandler;
        private int m_DebugLevel;
        private bool m_SessionLess;
        private string m_RedirectOnSessionExpired;
        /// <summary>
        /// Null until configuration or the domain fallback sets it; Authentication reports Server
        /// while it is null.
        /// </summary>
        private AuthenticationMode? m_AuthenticationMode;
        private IApplication m_Application;
        /// <summary>
        /// True once Start has returned true, or as soon as a shared handler is taken from the
        /// domain list, in which case Start is not called.
        /// </summary>
        private bool m_ApplicationStarted;
        /// <summary>
        /// Holds the result of Load for a handler this instance created; it is not set when an
        /// existing shared handler is reused.
        /// </summary>
        private bool m_ApplicationLoaded;
        private NameValueCollection m_Settings;
        private HttpDomainSettings m_DomainSettings;
        private bool m_ReuseSessionId;
        /// <summary>
        /// Compatibility-mode entries come from the comma/semicolon separated service id list;
        /// other entries come from service child elements. The list is rebuilt on every Load or
        /// Prepare.
        /// </summary>
        private List<HttpServiceDescription> m_Services;
        private bool m_MustPreload;
        /// <summary>
        /// Authentication mode demanded by the type factory; when it has a value, SetAuthentication
        /// keeps that mode.
        /// </summary>
        private AuthenticationMode? m_MustAuthenticate;
        /// <summary>
        /// The verb lists are stored upper-cased and the origin and header lists lower-cased,
        /// exactly as split from configuration.
        /// </summary>
        private string[] m_AllowedVerbs;
        private string[] m_MatchRefererOnVerbs;
        private string[] m_AllowedOrigins;
        private string[] m_AllowedHeaders;     
        private bool m_IsPluginRelated;
        #endregion
        #region Public properties
        /// <summary>
        /// Plugin settings
        /// </summary>
        public HttpApplicationCommonSettings PluginSettings { get; set; }
        /// <summary>
        /// Is this application a plugin or needs to interact with a plugin
        /// </summary>
        public bool IsPluginRelated { get { return m_IsPluginRelated; } set { m_IsPluginRelated = value; } }
        /// <summary>
        /// Walks the base-type chain starting at toCheck itself, comparing each type's open generic
        /// definition (or the type itself when not generic) with generic. An open type such as
        /// BaseApplication2&lt;&gt; therefore matches any class deriving from a closed form of it.
        /// For example, a handler deriving from BaseApplication2&lt;X&gt; reaches
        /// BaseApplication2&lt;X&gt;, whose definition equals BaseApplication2&lt;&gt;, and the
        /// method returns true. The walk stops at object or null and returns false.
        /// </summary>
        private static bool IsSubclassOfRawGeneric(System.Type generic, System.Type toCheck)
        {
            while (toCheck != null && toCheck != typeof(object))
            {
                var cur = toCheck.IsGenericType ? toCheck.GetGenericTypeDefinition() : toCheck;
                if (generic == cur)
                {
                    return true;
                }
                toCheck = toCheck.BaseType;
            }
            return false;
        }
        /// <summary>
        /// Applies a plug-in supplied settings object, mirroring Prepare but reading properties
        /// instead of XML attributes. base.Load gets no node, and Validate runs before anything is
        /// copied. Unlike Prepare, m_Settings is cleared and not refilled, and no service elements
        /// are added. A missing session timeout keeps the current value, which starts as the
        /// domain's. Finally config replaces PluginSettings, and a running plug-in handler is
        /// notified.
        /// </summary>
        public void Load(HttpApplicationCommonSettings config, bool isNew)
        {
            base.Load(null, isNew);
            Validate();
            m_HandlerTypeName = config.GetPluginType();
            // Reading HandlerType is what consults the type factory and sets the must-preload,
            // must-share and must-authenticate fields, so it has to run before SetPreload,
            // SetSharedHandler and SetAuthentication below.
            if (HandlerType == null)
            {
                Monitoring.Alert(string.Format("Invalid type for application {0}", m_ApplicationID), MonitoringLevel.CriticalError);
            }
            m_DebugLevel = config.Debug;
            m_SessionLess = config.SessionLess;
            m_RedirectOnSessionExpired = config.RedirectOnSessionExpired;
            SetPreload(config.Preload);
            m_SessionID = config.SessionKey;
            m_Name = config.Id;
            m_ReuseSessionId = config.ReuseSessionId;
            SetSharedHandler(config.Shared);
            m_Services = new List<HttpServiceDescription>(50);
            SetAuthentication(config.Authentication);
            // No mode from config and none forced by the factory: fall back to the domain's
            // authentication mode.
            if (!m_AuthenticationMode.HasValue)
            {
                m_AuthenticationMode = m_DomainSettings.Authentication;
            }
            // Splitting on comma or semicolon and dropping empty pieces turns "a;;b," into "a" and
            // "b"; every id shares the single client type.
            string[] list = config.ServiceId.Split(new Char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
            string clientType = config.ServiceClientType;
            foreach (string serviceId in list)
            {
                if (!string.IsNullOrEmpty(serviceId))
                {
                    m_Services.Add(new HttpServiceDescription() { CompatibilityMode = true, Id = serviceId, ClientType = clientType });
                }
            }
            if (config.SessionTimeout.HasValue)
            {
                // The value is in seconds, so 1800 gives a 30-minute timeout.
                m_SessionTimeout = new TimeSpan(0, 0, config.SessionTimeout.Value);
            }
            // An empty session key falls back to the application id.
            if (m_SessionID.Length == 0)
            {
                m_SessionID = m_ApplicationID;
            }
            m_AllowedVerbs = config.AllowedVerbs.ToUpper().Split(new Char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
            m_MatchRefererOnVerbs = config.MatchRefererOnVerbs.ToUpper().Split(new Char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
            m_AllowedOrigins = config.AllowedOrigins.ToLower().Split(new Char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
            m_AllowedHeaders = config.AllowedHeaders.ToLower().Split(new Char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
            // Clearing removes settings left by an earlier Prepare; this path adds none back.
            m_Settings.Clear();
            HttpApplicationCommonSettings old = PluginSettings;
            PluginSettings = config;
            // A handler that is already running receives both the previous and the new settings;
            // the previous settings are null on the first load.
            if (m_Application is BaseApplication2)
            {
                (m_Application as BaseApplication2).InternalPluginSettingsChanged(old, PluginSettings);
            }
            if (m_Preload)
            {
                // Locks the same object as the Application getter, so preloading and lazy creation
                // cannot both build a handler.
                lock (this)
                {
                    InternalLoadApplication();
                }
            }
        }
        /// <summary>
        /// Set to the domain's timeout by the constructor and replaced only by a configured value.
        /// </summary>
        private TimeSpan m_SessionTimeout = TimeSpan.Zero;
        /// <summary>
        /// Instantiates the ApplicationSettings class.
        /// </summary>
        /// <param name="applicationID">The identifier for the application server settings.</param>
        public HttpApplicationSettings(string applicationID, HttpDomainSettings domainSettings) :
            base(applicationID)
        {
            m_ApplicationID = applicationID;
            m_Settings = new NameValueCollection();
            m_DomainSettings = domainSettings;
            m_SessionTimeout = domainSettings.SessionTimeout;
        }
        /// <summary>
        /// ApplicationID
        /// </summary>
        public string ApplicationID
        {
            get
            {
                return m_ApplicationID;
            }
        }
        /// <summary>
        /// SessionID
        /// </summary>
        public string SessionID
        {
            get
            {
                return m_SessionID;
            }
        }
        public string Name
        {
            get 
            { 
                return m_Name; 
            }
        }
        public IDomain Domain
        {
            get
            {
                return m_DomainSettings.Domain;
            }
        }
        public string[] ServiceIds
        {
            get
            {
                // Only compatibility-mode entries are returned, i.e. ids from the service id list,
                // not from service child elements.
                return (from  sd in m_Services where sd.CompatibilityMode  select sd.Id).ToArray();
            }
        }
        public string ServiceClientType
        {
            get
            {
                // Every compatibility entry is created with the same client type, so the first one
                // is representative; the result is empty when there are none.
                var firstOrDefault = m_Services.FirstOrDefault(sd => sd.CompatibilityMode);
                return firstOrDefault != null ? firstOrDefault.ClientType : string.Empty;
            }
        }
        internal void SetName(string value)
        {
            m_Name = value;
        }
        /// <summary>
        /// Handler type
        /// </summary>
        public Type HandlerType
        {
            // Resolves the type on every read. It asks the server object stored in the AppDomain
            // data slot "ApplicationServer" for a type factory by name. Factories that implement
            // the optional interfaces 2, 3 or 4 force preload, sharing or an authentication mode
            // by writing the fields directly, bypassing the guarded setters. If the factory path
            // yields nothing or throws, the name is tried with Type.GetType. Exceptions are
            // swallowed, and a null result is logged as critical. Each read repeats these field
            // writes, including reads inside InternalLoadApplication.
            get
            {
                Type retval = null;
                try
                {
                    // If the slot holds no such server, the as-cast gives null and the call throws
                    // NullReferenceException, which the empty catch absorbs before the
                    // Type.GetType fallback.
                    IApplicationServerTypeFactory factory = (AppDomain.CurrentDomain.GetData("ApplicationServer") as IApplicationServer).GetTypeFactory(m_HandlerTypeName);
                    if(factory != null)
                    {
                        if (factory is IApplicationServerTypeFactory2)
                        {
                            m_MustPreload = (factory as IApplicationServerTypeFactory2).MustPreload;
                            if (m_MustPreload)
                            {
                                m_Preload = true;
                            }
                        }
                        if (factory is IApplicationServerTypeFactory3)
                        {
                            m_MustShareHandler = (factory as IApplicationServerTypeFactory3).MustShareHandler;
                            if (m_MustShareHandler)
                            {
                                m_SharedHandler = true;
                            }
                        }
                        if (factory is IApplicationServerTypeFactory4)
                        {
                            m_MustAuthenticate = (factory as IApplicationServerTypeFactory4).MustAuthenticate;
                            if (m_MustAuthenticate.HasValue)
                            {
                                m_AuthenticationMode = m_MustAuthenticate.Value;
                            }
                        }
                        retval = factory.GetRealType();
                    }
                }
                catch { }
                if (retval == null)
                {
                    try
                    {
                        // Type.GetType needs an assembly-qualified name unless the type lives in
                        // the calling assembly or the core library.
                        retval = Type.GetType(m_HandlerTypeName);
                    }
                    catch { }
                }
                if (retval == null)
                {
                    Monitoring.Log("Unable to resolve application type: " + m_HandlerTypeName, MonitoringLevel.CriticalError);
                }
                return retval;
            }
        }
        /// <summary>
        /// Preload
        /// </summary>
        public bool Preload
        {
            get
            {
                return m_Preload;
            }
        }
        /// <summary>
        /// SharedHandler
        /// </summary>
        public  bool SharedHandler
        {
            get
            {
                return m_SharedHandler;
            }
        }
        internal void SetPreload(bool value)
        {
            // Turning preload on is always accepted; turning it off is refused and logged when the
            // factory requires preload.
            if (m_MustPreload && !value)
            {
                Monitoring.Log("Cannot reset application preload value when type factory requires preload");
                return;
            }
            m_Preload = value;
        }
        internal void SetSharedHandler(bool value)
        {
            // Same rule as SetPreload: clearing the shared flag is refused while the factory
            // requires sharing.
            if (m_MustShareHandler && !value)
            {
                Monitoring.Log("Cannot reset application shared value when type factory requires sharing handlers");
                return;
            }
            m_SharedHandler = value;
        }
        /// <summary>
        /// DebugMode
        /// </summary>
        public bool DebugMode
        {
            get
            {
                // Any positive level counts as debug mode.
                return m_DebugLevel > 0;
            }
        }
        /// <summary>
        /// Enabling keeps an existing positive level (3 stays 3) and raises zero or a negative
        /// level to 1; disabling always sets 0.
        /// </summary>
        internal void SetDebugMode(bool value)
        {
            if (value)
            {
                if (m_DebugLevel <= 0)
                {
                    m_DebugLevel = 1;
                }
            }
            else
            {
                m_DebugLevel = 0;
            }
        }
        /// <summary>
        /// DebugLevel
        /// </summary>
        public int DebugLevel
        {
            get
            {
                return m_DebugLevel;
            }
        }
        internal void SetDebugLevel(int value)
        {
            m_DebugLevel = value;
        }
        /// <summary>
        /// SessionLess
        /// </summary>
        public bool SessionLess
        {
            get
            {
                return m_SessionLess;
            }
        }
        internal void SetSessionLess(bool value)
        {
            m_SessionLess = value;
        }
        /// <summary>
        /// RedirectOnSessionExpired
        /// </summary>
        public string RedirectOnSessionExpired
        {
            get
            {
                return m_RedirectOnSessionExpired;
            }
        }
        public TimeSpan SessionTimeout
        {
            get { return m_SessionTimeout; }
        }
        /// <summary>
        /// whether to reuse client's SessionId or generate a new one.
        /// </summary>
        public bool ReuseSessionId
        {
            get
            {
                return m_ReuseSessionId;
            }
        }
        internal void SetRedirectOnSessionExpired(string value)
        {
            m_RedirectOnSessionExpired = value;
        }
        /// <summary>
        /// Authentication
        /// </summary>
        public AuthenticationMode Authentication
        {
            get
            {
                if (!m_AuthenticationMode.HasValue)
                {
                    return AuthenticationMode.Server;
                }
                return m_AuthenticationMode.Value;
            }
        }
        /// <summary>
        /// When the factory requires a mode, a different non-null value is refused and logged. A
        /// matching or null value changes nothing, since HandlerType has already stored the
        /// required mode. Otherwise the value is stored even when null, so the caller's fallback to
        /// the domain mode then applies.
        /// </summary>
        internal void SetAuthentication(AuthenticationMode? value)
        {
            if (m_MustAuthenticate.HasValue)
            {
                if (value.HasValue && m_MustAuthenticate.Value != value.Value)
                {
                    Monitoring.Log("Cannot reset application authentication value when type factory requires one");
                    return;
                }
            }
            else
            {
                m_AuthenticationMode = value;
            }
        }
        /// <summary>
        /// Application
        /// </summary>
        public IApplication Application
        {
            // Creates the handler under lock(this) if needed, then calls Start on every access
            // until Start returns true. Exceptions from Start are logged and the handler is still
            // returned. If loading left no handler, the Start call throws NullReferenceException,
            // which is logged, and null is returned.
            get
            {
                lock (this)
                {
                    if (m_Application == null)
                    {
                        InternalLoadApplication();
                    }
                    if (!m_ApplicationStarted)
                    {
                        try
                        {
                            m_ApplicationStarted = m_Application.Start();
                        }
                        catch (Exception e)
                        {
                            Monitoring.Log(e);
                        }
                    }
                }
                return m_Application;
            }
        }
        /// <summary>
        /// IsApplicationCreator
        /// </summary>
        public bool IsApplicationCreator
        {
            get
            {
                return m_ApplicationLoaded;
            }
        }
        /// <summary>
        /// ApplicationStarted
        /// </summary>
        public bool ApplicationStarted
        {
            get
            {
                return m_ApplicationStarted;
            }
        }
        /// <summary>
        /// Settings
        /// </summary>
        public NameValueCollection Settings
        {
            get
            {
                return m_Settings;
            }
        }
        /// <summary>
        /// DomainSettings
        /// </summary>
        public HttpDomainSettings DomainSettings
        {
            get
            {
                return m_DomainSettings;
            }
        }
        /// <summary>
        /// Allowed Methods
        /// </summary>
        public string[] AllowedVerbs
        {
            get
            {
                return m_AllowedVerbs;
            }
        }
        /// <summary>
        /// Verbs which requires referer match
        /// </summary>
        public string[] MatchRefererOnVerbs
        {
            get
            {
                return m_MatchRefererOnVerbs;
            }
        }
        /// <summary>
        /// Allowed Origins
        /// </summary>
        public string[] AllowedOrigins
        {
            get
            {
                return m_AllowedOrigins;
            }
        }
        /// <summary>
        /// Allowed Headers
        /// </summary>
        public string[] AllowedHeaders
        {
            get
            {
                return m_AllowedHeaders;
            }
        }
        /// <summary>
        /// Linear, case-insensitive search; an empty list means no verb needs a referer match.
        /// </summary>
        public bool IsMatchRefererNeeded(string verb)
        {
            for (int i = 0; i < m_MatchRefererOnVerbs.Length; i++)
            {
                if (m_MatchRefererOnVerbs[i].Equals(verb, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Linear, case-insensitive search; Prepare defaults the list to GET and POST, so PUT is
        /// rejected unless configured.
        /// </summary>
        public bool IsAllowedVerb(string verb)
        {
            for (int i = 0; i < m_AllowedVerbs.Length; i++)
            {
                if (m_AllowedVerbs[i].Equals(verb, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
        public bool IsAllowedOrigin(string origin)
        {
            string matching = null;
            return IsAllowedOrigin(origin, out matching);
        }
        /// <summary>
        /// A null or empty origin is treated as "*", which only a "*" entry can match. Entries are
        /// checked in configured order and the first match wins; matching returns that entry, or
        /// null when the list is empty or nothing matches.
        /// </summary>
        public bool IsAllowedOrigin(string origin, out string matching)
        {
            if (string.IsNullOrEmpty(origin))
            {
                origin = "*";
            }
            for (int i = 0; i < m_AllowedOrigins.Length; i++)
            {
                if (m_AllowedOrigins[i] == "*")
                {
                    matching = m_AllowedOrigins[i];
                    return true;
                }
                if (MatchesOrigin(origin, m_AllowedOrigins[i]))
                {
                    matching = m_AllowedOrigins[i];
                    return true;
                }
            }
            matching = null;
            return false;
        }
        private static bool MatchesOrigin(string origin, string allowed)
        {
            if (!origin.StartsWith(allowed, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            if (origin.Length == allowed.Length || allowed.EndsWith("/") || allowed.EndsWith(":"))
            {
                return true;
            }
            // Indexing is in range here because the origin starts with allowed and is longer than
            // it.
            char next = origin[allowed.Length];
            return next == ':' || next == '/';
        }
        /// <summary>
        /// A "*" entry, the default Prepare uses, allows every header; otherwise the comparison is
        /// case-insensitive.
        /// </summary>
        public bool IsAllowedHeader(string header)
        {
            for (int i = 0; i < m_AllowedHeaders.Length; i++)
            {
                if (m_AllowedHeaders[i] == "*")
                {
                    return true;
                }
                if (m_AllowedHeaders[i].Equals(header, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Reads an XML application element, after base.Prepare has handled the node. Attribute
        /// defaults: not sessionless, no preload, not shared, session key equal to the application
        /// id, name equal to the application id, verbs GET;POST, no referer verbs, no origins, and
        /// all headers. After the attributes, the child elements fill m_Settings and the service
        /// list. A plug-in handler then gets its settings object built from m_Settings, and preload
        /// runs last so the handler sees all settings.
        /// </summary>
        internal override void Prepare(XmlNode xmlNode)
        {
            base.Prepare(xmlNode);
            m_HandlerTypeName = ConfigurationHandler.AttributeValue(xmlNode, "type", string.Empty);
            // As in Load, this HandlerType read must come before the guarded setters so factory
            // requirements are already in place.
            if (HandlerType == null)
            {
                Monitoring.Alert(string.Format("Invalid type for application {0}", m_ApplicationID), MonitoringLevel.CriticalError);
            }
            // When the integer read gives a negative value, such as the -1 default, the attribute
            // is read as a boolean instead and mapped to level 1 or 0.
            int debug = ConfigurationHandler.AttributeValue(xmlNode, "debug", -1);
            if (debug < 0)
            {
                m_DebugLevel = ConfigurationHandler.AttributeValue(xmlNode, "debug", false) ? 1 : 0;
            }
            else
            {
                m_DebugLevel = debug;
            }
            m_SessionLess = ConfigurationHandler.AttributeValue(xmlNode, "sessionless", false);
            m_RedirectOnSessionExpired = ConfigurationHandler.AttributeValue(xmlNode, "redirectonsessionexpired", "");
            SetPreload(ConfigurationHandler.AttributeValue(xmlNode, "preload", false));
            m_SessionID = ConfigurationHandler.AttributeValue(xmlNode, "sessionkey", string.Empty);
            m_Name = ConfigurationHandler.AttributeValue(xmlNode, "name", m_ApplicationID);
            m_ReuseSessionId = ConfigurationHandler.AttributeValue(xmlNode, "reusesessionid", false);
            SetSharedHandler(ConfigurationHandler.AttributeValue(xmlNode, "shared", false));
            m_Services = new List<HttpServiceDescription>(50);
            string authentication = ConfigurationHandler.AttributeValue(xmlNode, "authentication", "");
            // Parsing ignores case; an unknown name throws, and the catch stores null so the
            // domain fallback below applies. A blank attribute skips both branches.
            try
            {
                if (!string.IsNullOrEmpty(authentication))
                {
                    SetAuthentication((AuthenticationMode?)System.Enum.Parse(typeof(AuthenticationMode), authentication, true));
                }
            }
            catch
            {
                SetAuthentication(null);
            }
            if (!m_AuthenticationMode.HasValue)
            {
                m_AuthenticationMode = m_DomainSettings.Authentication;
            }
            string[] list = ConfigurationHandler.AttributeValue(xmlNode, "serviceid", "").Split(new Char[]{',', ';'}, StringSplitOptions.RemoveEmptyEntries);
            string clientType = ConfigurationHandler.AttributeValue(xmlNode, "serviceclienttype", "");
            foreach (string serviceId in list)
            {
                if (!string.IsNullOrEmpty(serviceId))
                {
                    m_Services.Add(new HttpServiceDescription() { CompatibilityMode = true, Id = serviceId, ClientType = clientType });
                }
            }
            // Zero or negative keeps the current timeout.
            int sessionTimeout = ConfigurationHandler.AttributeValue(xmlNode, "sessiontimeout", 0);
            if (sessionTimeout > 0)
            {
                m_SessionTimeout = new TimeSpan(0, 0, sessionTimeout);
            }
            if (m_SessionID.Length == 0)
            {
                m_SessionID = m_ApplicationID;
            }
            m_AllowedVerbs = ConfigurationHandler.AttributeValue(xmlNode, "allowedverbs", "GET;POST").ToUpper().Split(new Char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
            m_MatchRefererOnVerbs = ConfigurationHandler.AttributeValue(xmlNode, "matchrefereronverbs", "").ToUpper().Split(new Char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
            m_AllowedOrigins = ConfigurationHandler.AttributeValue(xmlNode, "allowedorigins", "").ToLower().Split(new Char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
            m_AllowedHeaders = ConfigurationHandler.AttributeValue(xmlNode, "allowedheaders", "*").ToLower().Split(new Char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
            // Cleared before refilling so repeated Prepare calls do not accumulate settings.
            m_Settings.Clear();
            foreach (XmlNode node in xmlNode.ChildNodes)
            {
                if (node.Name == "add")
                {
                    string key = ConfigurationHandler.AttributeValue(node, "key", string.Empty);
                    if (key.Length > 0)
                    {
                        // Set replaces, so for repeated add keys the last value wins.
                        m_Settings.Set(key, ConfigurationHandler.AttributeValue(node, "value", string.Empty));
                    }
                }
                else if (node.Name == "service" && ConfigurationHandler.AttributeValue(node, "id", null) != null)
                {
                    string serviceId = ConfigurationHandler.AttributeValue(node, "id", string.Empty);
                    if (serviceId.Length > 0)
                    {
                        var sd = new HttpServiceDescription()
                        {
                            Id = serviceId,
                            CompatibilityMode = false,
                            ClientType = ConfigurationHandler.AttributeValue(node, "clienttype", string.Empty)
                        };
                        // A service element takes its client settings from every "add" child of
                        // the application element, not from its own children.
                        foreach (XmlNode userNode in xmlNode.ChildNodes)
                        {
                            if (userNode.Name == "add")
                            {
                                string key = ConfigurationHandler.AttributeValue(userNode, "key", string.Empty);
                                if (key.Length > 0)
                                {
                                    sd.ClientSettings.Add(key, ConfigurationHandler.AttributeValue(userNode, "value", string.Empty));
                                }
                            }
                        }
                        m_Services.Add(sd);
                    }                    
                }
                else if (node.NodeType == XmlNodeType.Element)
                {
                    // Other elements use Add, so repeated element names accumulate values, which
                    // NameValueCollection returns joined by commas.
                    string value = node.InnerText;
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        m_Settings.Add(node.Name, value);
                    }
                    if (node.Attributes != null)
                    {
                        foreach (XmlAttribute attr in node.Attributes)
                        {
                            // Each attribute becomes a key of the form "element.attribute", e.g.
                            // "db.timeout".
                            m_Settings.Add(node.Name + "." + attr.Name, attr.Value);
                        }
                    }
                }
            }
            // A plug-in application (BaseApplication2<T>) configured here gets its T from this element.
            Type handler = HandlerType;
            // The check guarantees that SetPluginSettings' climb up the base types reaches
            // BaseApplication2<T>.
            if (handler != null && IsSubclassOfRawGeneric(typeof(BaseApplication2<>), handler))
            {
                SetPluginSettings(handler);
            }
            // Preloading after the plug-in settings are set means a newly created handler sees
            // them.
            if (m_Preload)
            {
                lock (this)
                {
                    InternalLoadApplication();
                }
            }
        }
        /// <summary>
        /// The plug-in settings of a BaseApplication2&lt;T&gt; handler from its application element: a new T with
        /// the application id and, for each "add" setting, the property of that name (any case) set from the
        /// value's invariant text; a running handler is told, as for settings a plug-in hands in.
        /// </summary>
        private void SetPluginSettings(Type handler)
        {
            // Climbs from the handler type to the closed BaseApplication2<T> to read T.
            while (!handler.IsGenericType || handler.GetGenericTypeDefinition() != typeof(BaseApplication2<>))
            {
                handler = handler.BaseType;
            }
            // T needs a public parameterless constructor; any exception here or in the conversions
            // below leaves Prepare, which has no catch around this call.
            HttpApplicationCommonSettings config = (HttpApplicationCommonSettings)Activator.CreateInstance(handler.GetGenericArguments()[0]);
            config.Id = m_ApplicationID;
            foreach (string key in m_Settings.AllKeys)
            {
                // Keys holding a dot, such as "element.attribute", cannot name a property, so only
                // add keys and plain element names can set values.
                System.Reflection.PropertyInfo property = config.GetType().GetProperty(key, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase);
                if (property != null && property.CanWrite)
                {
                    property.SetValue(config, System.ComponentModel.TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(m_Settings[key]));
                }
            }
            HttpApplicationCommonSettings old = PluginSettings;
            PluginSettings = config;
            if (m_Application is BaseApplication2)
            {
                (m_Application as BaseApplication2).InternalPluginSettingsChanged(old, PluginSettings);
            }
        }
        /// <summary>
        /// Creates the handler if none exists; callers hold lock(this). A shared handler is looked
        /// up in, or added to, the domain's list under the key of the handler type's full name,
        /// with the list locked so applications in the domain do not race. Construction first tries
        /// a (domain, domain settings) constructor and then a parameterless one. Errors are logged
        /// and alerted, not thrown; if Load throws, m_Application keeps the created object.
        /// </summary>
        private void InternalLoadApplication()
        {
            if (m_Application == null)
            {
                try
                {
                    if (m_SharedHandler)
                    {
                        var handlers = Domain["SharedHttpApplicationHandlers"] as SortedList; 
                        if (handlers == null)
                        {
                            handlers = new SortedList();
                            Domain.Add("SharedHttpApplicationHandlers", handlers);
                        }
                        lock (handlers)
                        {
                            if (handlers.ContainsKey(HandlerType.FullName))
                            {
                                m_Application = handlers[HandlerType.FullName];
                                // A reused shared handler is marked started without calling Start.
                                m_ApplicationStarted = true;
                            }
                            else
                            {                                
                                try
                                {
                                    // Any exception from this attempt, including one thrown inside
                                    // a matching constructor, triggers the parameterless retry.
                                    m_Application = Activator.CreateInstance(HandlerType, Domain, m_DomainSettings) as IApplication;
                                }
                                catch
                                {
                                    m_Application = Activator.CreateInstance(HandlerType) as IApplication;
                                }
                                m_ApplicationLoaded = m_Application.Load(m_ApplicationID, this);
                                // The handler is listed whatever Load returned.
                                handlers.Add(HandlerType.FullName, m_Application);
                            }
                        }
                    }
                    else
                    {
                        try
                        {
                            m_Application = Activator.CreateInstance(HandlerType, Domain, m_DomainSettings) as IApplication;
                        }
                        catch
                        {
                            m_Application = Activator.CreateInstance(HandlerType) as IApplication;
                        }
                        m_ApplicationLoaded = m_Application.Load(m_ApplicationID, this);
                        // Only a successfully loaded handler whose id equals the domain's plug-in
                        // handler id receives the application server reference.
                        if( m_ApplicationLoaded && m_Application.ApplicationID == m_DomainSettings.PluginHandler)
                        {
                            (m_Application as IPluginHandler).CrAppServer = m_DomainSettings.ApplicationServer;
                        }
                    }
                }
                catch(Exception e)
                {
                    Monitoring.Log(string.Format("While loading {0}: {1}", m_ApplicationID, e));
                    Monitoring.Alert(string.Format("Error loading application {0}", m_ApplicationID), MonitoringLevel.CriticalError);
                }
            }
        }
        internal override void Unload()
        {
            // Base unloading runs before the handler is released.
            base.Unload();
            try
            {
                // Errors from the handler's own unload are swallowed so the reference is always
                // cleared; a shared handler is unloaded, and leaves the domain's list, only with the
                // last application of the domain that uses it.
                if (m_Application != null && (!m_SharedHandler || !m_DomainSettings.Applications.Any(a => a != this && a.m_Application == m_Application)))
                {
                    if (m_SharedHandler)
                    {
                        var handlers = Domain["SharedHttpApplicationHandlers"] as SortedList;
                        lock (handlers)
                            handlers.Remove(m_Application.GetType().FullName);
                    }
                    m_Application.Unload();
                }
            }
            catch { }
            // Clearing the reference makes the next Application access create or look up a handler
            // again.
            m_Application = null;
        }
        #endregion
    }
}
