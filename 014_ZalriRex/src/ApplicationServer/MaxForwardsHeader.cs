/*
 * Holds the Max-Forwards value as an unparsed string; no numeric check is made, so any text passed
 * in is kept as is.
 */
using static ZalriRex.ApplicationServer.SipHeaders;

namespace ZalriRex.ApplicationServer
{
    public class MaxForwardsHeader : BaseHeader
    {
        public MaxForwardsHeader() : base() { }

        public MaxForwardsHeader(string value)
        {
            m_HeaderValue = value;
        }

        public MaxForwardsHeader(IHttpHeader header) : base (header) { }

        public static string HeaderName = "Max-Forwards";
    }
}
