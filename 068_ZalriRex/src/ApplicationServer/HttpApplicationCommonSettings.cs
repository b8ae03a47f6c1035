using System;

namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// Settings of an HTTP application added by a plug-in at run time
    /// (HttpDomainSettings.AddOrUpdateApplication) instead of an http.config application element.
    /// The members mirror that element's attributes, with the same defaults; GetPluginType names
    /// the application's type or registered factory.
    /// </summary>
    [Serializable]
    public abstract class HttpApplicationCommonSettings
    {
        protected HttpApplicationCommonSettings()
        {
            Debug = 0;
            RedirectOnSessionExpired = string.Empty;
            SessionKey = string.Empty;
            ServiceId = string.Empty;
            ServiceClientType = string.Empty;
            AllowedVerbs = "GET;POST";
            MatchRefererOnVerbs = string.Empty;
            AllowedOrigins = string.Empty;
            AllowedHeaders = "*";
        }

        public abstract string GetPluginType();

        /// <summary>
        /// Application id: the first path segment that routes to it.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Id of the plug-in the application belongs to.
        /// </summary>
        public string PluginId { get; set; }

        public int Debug { get; set; }
        public bool SessionLess { get; set; }
        public string RedirectOnSessionExpired { get; set; }
        public bool Preload { get; set; }
        public string SessionKey { get; set; }
        public bool ReuseSessionId { get; set; }
        public bool Shared { get; set; }
        public AuthenticationMode? Authentication { get; set; }
        public string ServiceId { get; set; }
        public string ServiceClientType { get; set; }

        /// <summary>
        /// Session timeout in seconds; null keeps the domain's.
        /// </summary>
        public int? SessionTimeout { get; set; }

        public string AllowedVerbs { get; set; }
        public string MatchRefererOnVerbs { get; set; }
        public string AllowedOrigins { get; set; }
        public string AllowedHeaders { get; set; }
    }
}
