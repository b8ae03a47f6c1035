using System;

using static ZalriRex.ApplicationServer.SipHeaders;

namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// A name-addr or addr-spec header value (From, To, Contact, Refer-To...):
    /// <c>"Display name" &lt;sip:user@host&gt;;params</c> or <c>sip:user@host;params</c>.
    /// Without angle brackets the parameters after the first ';' belong to the header, not to
    /// the URI (RFC 3261 20.10). A Contact of "*" is the star form.
    /// </summary>
    public class IdentityHeader
    {
        protected string m_DisplayName = string.Empty;
        protected SipURI m_Uri;
        protected string m_strParams = string.Empty;
        protected bool m_IsStar;

        public IdentityHeader()
        {
        }

        public IdentityHeader(string rawstring)
        {
            try
            {
                string value = rawstring == null ? string.Empty : rawstring.Trim();
                if (value == "*")
                {
                    m_IsStar = true;
                    return;
                }
                int lt = IndexOutsideQuotes(value, '<');
                if (lt >= 0)
                {
                    int gt = value.IndexOf('>', lt);
                    if (gt < 0) gt = value.Length;
                    string name = value.Substring(0, lt).Trim();
                    if (name.Length > 1 && name.StartsWith("\"") && name.EndsWith("\"")) name = name.Substring(1, name.Length - 2);
                    m_DisplayName = name;
                    m_Uri = new SipURI(value.Substring(lt + 1, gt - lt - 1).Trim());
                    string rest = gt < value.Length ? value.Substring(gt + 1).Trim() : string.Empty;
                    m_strParams = rest.StartsWith(";") ? rest.Substring(1) : rest;
                }
                else
                {
                    int semi = value.IndexOf(';');
                    m_Uri = new SipURI(semi < 0 ? value : value.Substring(0, semi));
                    m_strParams = semi < 0 ? string.Empty : value.Substring(semi + 1);
                }
            }
            catch (Exception ex)
            {
                Monitoring.Log(ex);
            }
        }

        private static int IndexOutsideQuotes(string value, char c)
        {
            bool inQuotes = false;
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] == '"') inQuotes = !inQuotes;
                else if (value[i] == c && !inQuotes) return i;
            }
            return -1;
        }

        public SipURI Uri
        {
            get { return m_Uri; }
            set { m_Uri = value; }
        }

        public string DisplayName
        {
            get { return m_DisplayName; }
            set { m_DisplayName = value ?? string.Empty; }
        }

        /// <summary>True for the Contact "*" of a REGISTER removing every binding.</summary>
        public bool IsStar
        {
            get { return m_IsStar; }
        }

        /// <summary>
        /// The parameter text written after the address, or null for none.
        /// </summary>
        protected virtual string Params
        {
            get { return string.IsNullOrEmpty(m_strParams) ? null : m_strParams; }
        }

        public override string ToString()
        {
            if (m_IsStar) return "*";
            string text = string.IsNullOrEmpty(m_DisplayName)
                ? "<" + m_Uri + ">"
                : "\"" + m_DisplayName + "\" <" + m_Uri + ">";
            string prms = Params;
            return prms == null ? text : text + ";" + prms;
        }
    }
}
