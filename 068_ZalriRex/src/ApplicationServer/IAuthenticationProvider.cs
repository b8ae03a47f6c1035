namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// A domain's authentication provider: Authenticate gives the credentials carried by a request
    /// (null when none), RequestAuthentication the status code to answer a request that must
    /// authenticate.
    /// </summary>
    public interface IAuthenticationProvider
    {
        IUserCredentials Authenticate(IHttpRequest request);
        int RequestAuthentication(IHttpRequest request);
    }
}
