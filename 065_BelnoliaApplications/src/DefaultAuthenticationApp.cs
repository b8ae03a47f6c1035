using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Configuration;

namespace Belnolia.Applications
{
    /// <summary>
    /// The default sign-on: agents of the admin database, passwords checked in their stored form,
    /// trusted sign-ins by the domain's bearer tokens (AuthenticationApp).
    /// </summary>
    public class DefaultAuthenticationApp : AuthenticationApp
    {
        public DefaultAuthenticationApp(IDomain domain, HttpDomainSettings domainSettings) : base(domain, domainSettings) { }
    }
}
