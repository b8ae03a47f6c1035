/*
 * Holds a Require header value as text. The string constructor wraps the text in an HttpHeader
 * under HeaderName, so that BaseHeader reads its Value.
 */
using static ZalriRex.ApplicationServer.SipHeaders;

namespace ZalriRex.ApplicationServer
{
    public class RequireHeader : BaseHeader
    {
        public RequireHeader()
        {
        }

        public RequireHeader(IHttpHeader header) : base(header)
        {
        }

        public RequireHeader(string rawstring) : base(new HttpHeader(RequireHeader.HeaderName, rawstring))
        {
        }

        public static string HeaderName = "Require";
    }
}
