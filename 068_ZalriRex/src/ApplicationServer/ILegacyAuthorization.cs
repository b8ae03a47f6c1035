using System.Net;

namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// Digest authentication by an application (LegacyDigestAuthentication): GetCredential gives the
    /// known credential of a user name (null when unknown), Authorize says whether the validated
    /// credential (null for an anonymous request) may use the session.
    /// </summary>
    public interface ILegacyAuthorization
    {
        NetworkCredential GetCredential(string userName, IHttpSession session);
        bool Authorize(NetworkCredential credential, IHttpSession session);
    }
}
