/*
 * Holds an Authorization header value as text. The string constructor wraps the text in an
 * HttpHeader under HeaderName, so that BaseHeader can read its Value.
 */
using static ZalriRex.ApplicationServer.SipHeaders;

namespace ZalriRex.ApplicationServer
{
    public class AuthorizationHeader : BaseHeader
    {
        public AuthorizationHeader() : base() { }

        public AuthorizationHeader(IHttpHeader header) : base(header) { }

        public AuthorizationHeader(string rawString) : base (new HttpHeader(AuthorizationHeader.HeaderName, rawString)) { }

        public static string HeaderName = "Authorization";
    }
}
