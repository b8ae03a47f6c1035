/*
 * Holds a Call-ID value as plain text, built empty, from a string or from an IHttpHeader;
 * CompactHeaderName gives the short header name.
 */
using static ZalriRex.ApplicationServer.SipHeaders;

namespace ZalriRex.ApplicationServer
{
    public class CallIDHeader : BaseHeader
    {

        public CallIDHeader() : base() { }

        public CallIDHeader(string value)
        {
            m_HeaderValue = value;
        }

        public CallIDHeader(IHttpHeader header) : base (header) { }

        public static string HeaderName = "Call-Id";
        public static string CompactHeaderName = "i";
    }
}
