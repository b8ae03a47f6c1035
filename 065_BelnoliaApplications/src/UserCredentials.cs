/*
 * Holds a user's session identity fields, which only this assembly can set through internal
 * setters; Mode is always Insecure and SystemIdentity always null.
 */
using ZalriRex;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Configuration;
using System;
using System.Security.Principal;

namespace Belnolia.Applications
{
    public class UserCredentials: IUserCredentials
    {
 
        
        public UserCredentials()
        {
        }

        /// <summary>
        /// Issuer stays null when the parameterless constructor is used.
        /// </summary>
        public UserCredentials(IAuthenticationProvider provider)
        {
            Issuer = provider;
        }

        public AuthenticationMode Mode => AuthenticationMode.Insecure;

        public IAuthenticationProvider Issuer { get; protected set; }

        public string UserId { get; internal set; }
        public string UserAccount { get; internal set; }
        
        public string SessionId { get; internal set; }

        public DateTime IssuedAt { get; internal set; }

        public DateTime ExpiresAt { get; internal set; }

        public IIdentity SystemIdentity => null;

    }
}
