/*
 * Checks an agent's password against a directory in one of two ways, chosen by the authMode
 * setting. DS mode, which is also used when the setting is missing, validates through a
 * PrincipalContext. LDAP mode binds an LdapConnection. Both try the agent's Account first and fall
 * back to its ExternalEmployeeId with the same password. The server, domain, contextType and
 * contextOptions settings steer where and how each attempt connects, and any other authMode value
 * yields false.
 */
using ZalriRex.Admin;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Configuration;
using System;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices.Protocols;
using System.Net;
using System.Security.Principal;

namespace Belnolia.Applications
{
    public class LdapAuthenticationApp : AuthenticationApp
    {
        public LdapAuthenticationApp(IDomain domain, HttpDomainSettings domainSettings) : base(domain, domainSettings)
        {
        }


        /// <summary>
        /// Returns true on the first identity that validates and false when both are rejected. LDAP
        /// errors other than result 49, and exceptions thrown by ValidateCredentials, reach the
        /// caller.
        /// </summary>
        public override bool AuthenticateUser(Agent agent, string password, bool trustedAuthentication)
        {
            // A missing or unparsable contextType falls back to Machine, the local computer's
            // account store.
            if (!Enum.TryParse<ContextType>(Settings["contextType"], out var contextType))
                contextType = ContextType.Machine; //To keep it consistent with the contextoptions. 

            // The password is percent-decoded before any check, so "p%40ss" is validated as
            // "p@ss".
            var pwd = System.Uri.UnescapeDataString(password);

            
            if (Settings["authMode"]==null || 
                Settings["authMode"].Equals("DS", StringComparison.OrdinalIgnoreCase))
            {
                // Here contextOptions parses as ContextOptions and defaults to Negotiate. It is
                // passed only to the ExternalEmployeeId attempt; the Account attempt uses the
                // two-argument overload and its default options.
                if (!Enum.TryParse<ContextOptions>(Settings["contextOptions"], out var contextOptions))
                    contextOptions = ContextOptions.Negotiate;

                PrincipalContext ctx = null;


                // A server setting takes precedence over domain; with neither, the context targets
                // the default store for contextType.
                if (Settings["server"] == null)
                {
                    if (Settings["domain"] == null)
                    {
                        ctx = new PrincipalContext(contextType);
                    }
                    else
                    {
                       ctx = new PrincipalContext(contextType, Settings["domain"]);
                    }
                }
                else
                   ctx = new PrincipalContext(contextType, Settings["server"]);
                
                // The finally disposes the context on every exit, including both early returns and
                // any exception.
                try
                {
                    if (ctx.ValidateCredentials(agent.Account, pwd))
                        return true; // Authenticated
                    if (ctx.ValidateCredentials(agent.ExternalEmployeeId, pwd, contextOptions))
                        return true; // Authenticated
                }
                finally
                {
                    ctx.Dispose();
                }
            }
            else if (Settings["authMode"].Equals("LDAP", StringComparison.OrdinalIgnoreCase))
            {
                // LDAP mode reads the same contextOptions key but parses it as an AuthType, so
                // values such as Basic or Kerberos apply here. Unparsable values fall back to
                // Negotiate.
                if (!Enum.TryParse<AuthType>(Settings["contextOptions"], out var contextOptions))
                    contextOptions = AuthType.Negotiate;

                if (string.IsNullOrEmpty(pwd))
                    return false;

                var creds = new NetworkCredential(agent.Account, pwd, Settings["domain"]);

                LdapDirectoryIdentifier ldid;
                if (Settings["server"] == null)
                    ldid = new LdapDirectoryIdentifier(Settings["domain"]);
                else
                    ldid = new LdapDirectoryIdentifier(Settings["server"]);

                using (var ldapConnection = new LdapConnection(ldid, creds, contextOptions))
                {
                    // Sealing and signing are only requested for Kerberos or Negotiate.
                    if (contextOptions == AuthType.Kerberos || contextOptions == AuthType.Negotiate)
                    {
                        ldapConnection.SessionOptions.Sealing = true;
                        ldapConnection.SessionOptions.Signing = true;
                    }

                    try
                    {
                        ldapConnection.Bind();
                        // ok
                        return true;
                    }
                    catch (LdapException le)
                    {
                        // LDAP result code 49 means invalid credentials; only that code triggers
                        // the retry with ExternalEmployeeId, and every other error is rethrown
                        // unchanged.
                        if (le.ErrorCode == 49)
                        {
                            // Invalid credentials. Try alternative id.
                            try
                            {
                                var credsAlt = new System.Net.NetworkCredential(agent.ExternalEmployeeId, pwd, Settings["domain"]);

                                // Swapping Credential and binding again reuses the open
                                // connection, keeping the sealing and signing options set above.
                                ldapConnection.Credential = credsAlt;
                                ldapConnection.Bind();
                                // ok
                                return true;
                            }
                            catch (LdapException le2)
                            {
                                if (le2.ErrorCode == 49)
                                {
                                    // Invalid credentials. 
                                    return false;
                                }
                                else
                                {
                                    throw;
                                }
                            }
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
            }

            // Reached when DS validation rejects both identities or when authMode is neither DS
            // nor LDAP.
            return false;
        }

        /// <summary>
        /// The passwords are the directory's: a new one has nowhere to be stored.
        /// </summary>
        public override bool StorePassword(Agent agent, string passkey)
        {
            return false;
        }
      
    }
}
