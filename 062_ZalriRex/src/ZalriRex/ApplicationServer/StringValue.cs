using System;

namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// A header value written between quote characters when quoted (an ETag: "1234").
    /// </summary>
    [Serializable]
    public class StringValue : HttpHeaderValue
    {
        public StringValue(string value, bool quoted, char quote)
            : base(quoted ? quote + value + quote : value)
        {
        }
    }
}
