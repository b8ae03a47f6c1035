/*
 * Reads the realm from a WWW-Authenticate challenge. It skips the scheme up to the first space or
 * tab, splits the rest on every comma, and collects name=value pairs under lower-cased names.
 * Unlike the Proxy-Authenticate parser it ignores quotes when splitting, and any exception makes
 * Realm return null.
 */
using System;

namespace ZalriRex.ApplicationServer
{
    public class WWWAuthenticateHeader : BaseHeader
    {
        public static string HeaderName = "WWW-Authenticate";

        public WWWAuthenticateHeader() : base() { }
        public WWWAuthenticateHeader(IHttpHeader header) : base(header) { }
        public WWWAuthenticateHeader(string rawString) : base(new HttpHeader(HeaderName, rawString)) { }

        public string Realm
        {
            get
            {
                try
                {
                    char[] PADDING = new char[] { ' ', '\t' };
                    char[] NAME_VALUE_SEPARATOR = new char[] { '=' };
                    char[] PAIR_SEPARATOR = new char[] { ' ', '\t', '\"' };

                    // Example: Digest realm="lab", nonce="n1" yields lab. A value with no space or
                    // tab returns null.
                    int idxSpace = m_HeaderValue.IndexOfAny(PADDING);
                    if (idxSpace < 0)
                    {
                        return null;
                    }

                    System.Collections.Specialized.StringDictionary args = new System.Collections.Specialized.StringDictionary();

                    // Commas inside quoted values also split here, so a pair can lack '='; such
                    // fragments are skipped.
                    string[] pairs = m_HeaderValue.Substring(idxSpace + 1).Split(new char[] { ',' });
                    foreach (string pair in pairs)
                    {
                        string[] nameValue = pair.Split(NAME_VALUE_SEPARATOR, 2);
                        if (nameValue.Length < 2)
                        {
                            continue;
                        }
                        // StringDictionary.Add throws on a repeated name, which lands in the catch
                        // and yields null for the whole lookup.
                        args.Add(nameValue[0].Trim(PAIR_SEPARATOR).ToLowerInvariant(), nameValue[1].Trim(PAIR_SEPARATOR));
                    }

                    // Returns null when no realm pair was collected.
                    return args["realm"];
                }
                catch
                {
                    return null;
                }
            }
        }
    }
}
