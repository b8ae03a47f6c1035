/*
 * Answers authenticate requests that carry "username" and "pass" by looking up the agent, checking
 * the password and sending back the agent's id, or rejecting the request. Any other request goes
 * to the base handler. Also checks an agent's password, with a separate check for trusted logins.
 */
using System.Collections.Generic;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Configuration;
using ZalriRex.Admin;


namespace Belnolia.Applications
{
    public class BasicAuthenticationApp : AuthenticationApp
    {


        public BasicAuthenticationApp(IDomain domain, HttpDomainSettings domainSettings) : base(domain, domainSettings) { }

        public override void ProcessAuthenticateRequest(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
        {
            // Requests that also carry "password" fall through to the base class handling.
            if (commands.ContainsKey("username") && commands.ContainsKey("pass") && !commands.ContainsKey("password"))
            {


                string accountId = commands["username"];
                // A missing agent yields 404; a wrong password yields 403.
                Agent agent = AdminAccess.GetAgentByAccount(accountId);
                if (agent != null)
                {

                    string password = commands["pass"];
                    // The raw password goes through EncryptPassword before it is compared.
                    if (AdminAccess.VerifyAgentPassword(agent, AdminAccess.EncryptPassword(password)))
                        request.Response.SendText(agent.Id);
                    else
                        request.Reject(403);
                }
                else
                    request.Reject(404);




            }
            else
                base.ProcessAuthenticateRequest(request, commands, parameters);
        }

        public override bool AuthenticateUser(Agent agent, string password, bool trustedAuthentication)
        {
            // Trusted logins compare against a fixed value through LoginEncrypter, not the agent's
            // stored password; otherwise the password is passed on unchanged.
            if (trustedAuthentication)
                return AdminAccess.LoginEncrypter.VerifyPassword(password, "<TRUSTED_AUTHENTICATION_SECRET>", true);
            else
                return AdminAccess.VerifyAgentPassword(agent, password);
        }

    }
}
