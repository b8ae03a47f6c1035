using System;
using System.Security.Principal;

namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// An authenticated user, as an authentication provider hands it to the HTTP server and its
    /// applications.
    /// </summary>
    public interface IUserCredentials
    {
        AuthenticationMode Mode { get; }
        IAuthenticationProvider Issuer { get; }
        string UserId { get; }
        string UserAccount { get; }
        string SessionId { get; }
        DateTime IssuedAt { get; }
        DateTime ExpiresAt { get; }
        IIdentity SystemIdentity { get; }
    }
}
