/*
 * Holds a Proxy-Authorization header value as text. The string constructor wraps the text in an
 * HttpHeader under HeaderName, so that BaseHeader reads its Value.
 */
using static ZalriRex.ApplicationServer.SipHeaders;

namespace ZalriRex.ApplicationServer
{
    public class ProxyAuthorizationHeader : BaseHeader
    {
        public ProxyAuthorizationHeader() : base() { }

        public ProxyAuthorizationHeader(IHttpHeader header) : base(header) { }

        public ProxyAuthorizationHeader(string rawString) : base (new HttpHeader(ProxyAuthorizationHeader.HeaderName, rawString)) { }

        public static string HeaderName = "Proxy-Authorization";
    }
}
