/*
 * Wraps a Subject header value in the shared base header type, built empty, from an existing
 * header, or from a raw value.
 */
namespace ZalriRex.ApplicationServer
{
    public class SubjectHeader : BaseHeader
    {
        public static string HeaderName = "Subject";
        public static string CompactHeaderName = "s";

        public SubjectHeader() : base() { }
        public SubjectHeader(IHttpHeader header) : base(header) { }
        public SubjectHeader(string rawString) : base(new HttpHeader(HeaderName, rawString)) { }

    }
}
