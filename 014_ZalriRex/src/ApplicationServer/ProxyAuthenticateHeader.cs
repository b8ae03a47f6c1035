/*
 * Reads the realm from a Proxy-Authenticate challenge. It skips the scheme up to the first space
 * or tab, splits the rest into name=value pairs on commas outside quotes, and looks up "realm" by
 * its lower-cased name. Any parsing error makes Realm return null.
 */
using System;

namespace ZalriRex.ApplicationServer
{
    public class ProxyAuthenticateHeader : BaseHeader
    {
        public static string HeaderName = "Proxy-Authenticate";

        public ProxyAuthenticateHeader() : base() { }
        public ProxyAuthenticateHeader(IHttpHeader header) : base(header) { }
        public ProxyAuthenticateHeader(string rawString) : base(new HttpHeader(HeaderName, rawString)) { }

        public string Realm
        {
            get
            {
                try
                {
                    char[] PADDING = new char[] { ' ', '\t' };
                    char[] NAME_VALUE_SEPARATOR = new char[] { '=' };
                    char[] PAIR_SEPARATOR = new char[] { ' ', '\t', '\"' };

                    // With no space or tab, no parameters follow the scheme, so there is no realm
                    // to find.
                    int idxSpace = m_HeaderValue.IndexOfAny(PADDING);
                    if (idxSpace < 0)
                    {
                        return null;
                    }

                    System.Collections.Specialized.StringDictionary args = new System.Collections.Specialized.StringDictionary();

                    // Pairs are split on commas outside quoted values, so quoted commas stay
                    // within their pair.
                    string[] pairs = SplitOutsideQuotes(m_HeaderValue.Substring(idxSpace + 1));
                    // A pair without '=' throws on nameValue[1], and a repeated name makes Add
                    // throw. Either case lands in the catch and returns null for the whole lookup.
                    foreach (string pair in pairs)
                    {
                        string[] nameValue = pair.Split(NAME_VALUE_SEPARATOR, 2);
                        // Trimming spaces, tabs and quote marks turns ' realm="lab"' into the key
                        // realm with the value lab.
                        args.Add(nameValue[0].Trim(PAIR_SEPARATOR).ToLowerInvariant(), nameValue[1].Trim(PAIR_SEPARATOR));
                    }

                    // The indexer returns null when no realm pair was collected.
                    return args["realm"];
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Example: a="x,y", b=z splits into a="x,y" and " b=z". A backslash inside quotes skips
        /// the next character, so an escaped quote does not end the quoted value. The final part is
        /// always added, so empty input yields one empty string.
        /// </summary>
        private static string[] SplitOutsideQuotes(string value)
        {
            System.Collections.Generic.List<string> parts = new System.Collections.Generic.List<string>();
            bool inQuotes = false;
            int start = 0;
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                if (c == '\\' && inQuotes)
                {
                    i++;
                }
                else if (c == '\"')
                {
                    inQuotes = !inQuotes;
                }
                else if (c == ',' && !inQuotes)
                {
                    parts.Add(value.Substring(start, i - start));
                    start = i + 1;
                }
            }
            parts.Add(value.Substring(start));
            return parts.ToArray();
        }
    }
}
