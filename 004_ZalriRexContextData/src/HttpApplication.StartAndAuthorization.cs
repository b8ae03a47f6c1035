using System;

using ZalriRex.Admin;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Configuration;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Dispatcher;

namespace ZalriRex.ContextData
{
    /// <inheritdoc cref="BaseApplication" />
    public partial class HttpApplication : BaseApplication, IContextDataAccessor, Belnolia.Api.IBelnoliaDirectDataApi, Belnolia.Api.ContextData.IContextDataApi
    {
        #region implementation

        /// <summary>
        /// This function will keep the application up and running but will not open any network port
        /// </summary>
        /// <returns><b>true</b> success, <b>false</b> otherwise</returns>
        public override bool Start()
        {
            if (!base.Start()) return false;
            // A domain-shared AdminAccess is reused before opening a new one.
            m_AdminAccess = Domain["AdminAccess"] as AdminAccess;

            if (m_AdminAccess == null)
            {
                // If building or starting the connection throws, an alert is raised and the field
                // stays null, so Start still returns true and the AdminAccess property can be
                // null.
                try { m_AdminAccess = new AdminAccess(Data.DBConnectionHelper.GetDBConnectionProperties(m_DomainSettings, m_ApplicationDefinition, "adminConnection")); m_AdminAccess.Start(true, false); }
                catch (Exception e) { Monitoring.Alert(e, MonitoringLevel.High); m_AdminAccess = null; }
            }

            m_Dispatcher = new ZalriRex.Dispatcher.DispatcherClient(Domain["Dispatcher"] as ZalriRex.Dispatcher.IDispatcher);
            if (Domain["AgentSessionManager"] != null)
            {
                // Unlike the "as" casts above, this cast throws if the entry is not a ClientApp.
                var agentSessionManager = (Belnolia.Applications.ClientApp)Domain["AgentSessionManager"];
                agentSessionManager.RegisterExtensionFunction(new ContextDataExecute(this));
                agentSessionManager.RegisterExtensionFunction(new ContextDataListMatching(this));
            }
            return true;
        }

        /// <summary>
        /// Determines whether the specified request is authorized.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="user">The user.</param>
        /// <returns><c>true</c> if the specified request is authorized; otherwise, <c>false</c>.</returns>
        public override bool IsAuthorized(IHttpRequest request, IUserCredentials user)
        {
            // A non-empty "authorize" setting lets in only the requests that pass the base check
            // (credentials); an unset or empty value lets every request through.
            if (!string.IsNullOrEmpty(Settings["authorize"]) && !base.IsAuthorized(request, user)) return false;


            return true;
        }
        internal ZalriRex.Dispatcher.DispatcherClient Dispatcher { get { return m_Dispatcher; } }
        internal AdminAccess AdminAccess { get { return m_AdminAccess; } }

        #endregion implementation
    }


}
