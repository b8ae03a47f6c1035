using System.Collections.Generic;
using ZalriRex.ApplicationServer.Diagnostics;

namespace ZalriRex.ApplicationServer.Configuration
{
    /// <summary>
    /// Describes one service endpoint and what a client needs to build a proxy for it.
    /// </summary>
    public class HttpServiceDescription
    {
        public HttpServiceDescription()
        {
            // Starts with an empty settings dictionary, so ClientSettings is never null after
            // construction.
            ClientSettings = new Dictionary<string, string>(10);
        }

        /// <summary>
        /// source service id of endpoint
        /// </summary>
        public string Id
        {
            get;
            internal set;
        }
        /// <summary>
        /// type of service client for proxy-generation
        /// </summary>
        public string ClientType
        {
            get;
            internal set;
        }
        /// <summary>
        /// key-value-pairs for client configuration of proxy
        /// </summary>
        public IDictionary<string, string> ClientSettings
        {
            get;
            internal set;
        }
        /// <summary>
        /// legacy format for WebMethod REST-Services (obsolete)
        /// </summary>
        internal bool CompatibilityMode;
    }
}
