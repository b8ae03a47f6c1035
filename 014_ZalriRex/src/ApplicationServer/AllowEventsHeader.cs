/*
 * Wraps an Allow-Events header value in the shared base header type, built empty, from an existing
 * header, or from a raw value string.
 */
namespace ZalriRex.ApplicationServer
{
    public class AllowEventsHeader : BaseHeader
    {
        public static string HeaderName = "Allow-Events";
        public static string CompactHeaderName = "u";

        public AllowEventsHeader() : base() { }

        public AllowEventsHeader(IHttpHeader header)
            : base(header)
        {
        }

        public AllowEventsHeader(string rawstring)
            : base(new HttpHeader(HeaderName, rawstring))
        {
        }
    }
}
