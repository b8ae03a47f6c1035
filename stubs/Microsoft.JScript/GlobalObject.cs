// Stand-in for Microsoft.JScript.GlobalObject of the .NET Framework's Microsoft.JScript.dll,
// which Mono does not ship: the JScript global functions the project calls (escape, unescape,
// encodeURIComponent, decodeURIComponent), with the JScript behaviour.
using System;
using System.Text;

namespace Microsoft.JScript
{
    public class GlobalObject
    {
        private const string EscapeUnreserved = "@*_+-./";
        private const string UriUnreserved = "-_.!~*'()";

        /// <summary>
        /// Letters, digits and @*_+-./ stay; other characters below 256 become %XX, the rest
        /// %uXXXX (hex in upper case).
        /// </summary>
        public static string escape(object @string)
        {
            string s = Convert.ToString(@string);
            StringBuilder sb = new StringBuilder(s.Length);
            foreach (char c in s)
            {
                if (IsAsciiLetterOrDigit(c) || EscapeUnreserved.IndexOf(c) >= 0) sb.Append(c);
                else if (c < 256) sb.Append('%').Append(((int)c).ToString("X2"));
                else sb.Append("%u").Append(((int)c).ToString("X4"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Turns %XX and %uXXXX back into characters; a % not followed by valid hex stays as it is.
        /// </summary>
        public static string unescape(object @string)
        {
            string s = Convert.ToString(@string);
            StringBuilder sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                int value;
                if (c == '%')
                {
                    if (i + 5 < s.Length && s[i + 1] == 'u' && TryHex(s, i + 2, 4, out value)) { sb.Append((char)value); i += 5; continue; }
                    if (i + 2 < s.Length && TryHex(s, i + 1, 2, out value)) { sb.Append((char)value); i += 2; continue; }
                }
                sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// UTF-8 bytes percent-encoded, except letters, digits and -_.!~*'().
        /// </summary>
        public static string encodeURIComponent(object encodedURIString)
        {
            string s = Convert.ToString(encodedURIString);
            StringBuilder sb = new StringBuilder(s.Length);
            byte[] bytes = Encoding.UTF8.GetBytes(s);
            foreach (byte b in bytes)
            {
                char c = (char)b;
                if (b < 128 && (IsAsciiLetterOrDigit(c) || UriUnreserved.IndexOf(c) >= 0)) sb.Append(c);
                else sb.Append('%').Append(b.ToString("X2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Decodes percent-encoded UTF-8 sequences; throws UriFormatException on a malformed one,
        /// as JScript raises a URI error.
        /// </summary>
        public static string decodeURIComponent(object encodedURI)
        {
            string s = Convert.ToString(encodedURI);
            byte[] buffer = new byte[s.Length];
            StringBuilder sb = new StringBuilder(s.Length);
            int count = 0;
            for (int i = 0; i < s.Length; i++)
            {
                int value;
                if (s[i] == '%')
                {
                    if (i + 2 >= s.Length || !TryHex(s, i + 1, 2, out value)) throw new UriFormatException("Malformed URI sequence");
                    buffer[count++] = (byte)value;
                    i += 2;
                    continue;
                }
                Flush(buffer, ref count, sb);
                sb.Append(s[i]);
            }
            Flush(buffer, ref count, sb);
            return sb.ToString();
        }

        private static void Flush(byte[] buffer, ref int count, StringBuilder sb)
        {
            if (count == 0) return;
            sb.Append(new UTF8Encoding(false, true).GetString(buffer, 0, count));
            count = 0;
        }

        private static bool IsAsciiLetterOrDigit(char c)
        {
            return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9');
        }

        private static bool TryHex(string s, int start, int length, out int value)
        {
            value = 0;
            if (start + length > s.Length) return false;
            for (int i = start; i < start + length; i++)
            {
                int d = Uri.IsHexDigit(s[i]) ? Uri.FromHex(s[i]) : -1;
                if (d < 0) return false;
                value = value * 16 + d;
            }
            return true;
        }
    }
}
