/*
 * Holds a Refer-To header value as text. The string constructor wraps the text in an HttpHeader
 * under HeaderName, so that BaseHeader reads its Value.
 */
using static ZalriRex.ApplicationServer.SipHeaders;

namespace ZalriRex.ApplicationServer
{
    public class ReferToHeader : BaseHeader
    {
        public ReferToHeader()
        {
        }

        public ReferToHeader(IHttpHeader header)
            : base(header)
        {
        }

        public ReferToHeader(string rawString) : base(new HttpHeader(ReferToHeader.HeaderName, rawString))
        {
        }

        public static string HeaderName = "Refer-To";
    }
}
