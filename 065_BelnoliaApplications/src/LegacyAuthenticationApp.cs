using ZalriRex.Admin;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Configuration;

namespace Belnolia.Applications
{
    /// <summary>
    /// The sign-on of older clients, which send the password already in its stored form (as
    /// AdminAccess.EncryptPassword makes it), and so a new one to store; trusted sign-ins as in AuthenticationApp.
    /// </summary>
    public class LegacyAuthenticationApp : AuthenticationApp
    {
        public LegacyAuthenticationApp(IDomain domain, HttpDomainSettings domainSettings) : base(domain, domainSettings) { }

        public override bool AuthenticateUser(Agent agent, string password, bool trustedAuthentication)
        {
            if (trustedAuthentication)
                return base.AuthenticateUser(agent, password, true);
            return agent != null && AdminAccess.VerifyAgentPassword(agent, password);
        }

        /// <summary>
        /// The password arrives in its stored form.
        /// </summary>
        public override string EncryptStorage(string userId, string passkey)
        {
            return passkey;
        }
    }
}
