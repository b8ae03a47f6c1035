/*
 * Parses one route entry into a display name, a SipURI and a parameter collection, and writes it
 * back in the same shape. The entry may be a name and '<uri>' followed by parameters, or a bare
 * 'uri;params'. The string constructor scans for an angle-bracket pair outside quotes, and
 * ToString re-quotes a display name that had no quotes. Both route collections create their
 * entries through the string constructor.
 */
using System;

using static ZalriRex.ApplicationServer.SipHeaders;

namespace ZalriRex.ApplicationServer
{
    public class RouteHeader
    {
        protected string m_DisplayName;
        protected SipURI m_Uri;
        protected string m_strParams;
        /// <summary>
        /// Null when the entry has no parameter text; Parameters exposes this null as is, and
        /// ToString checks for it.
        /// </summary>
        protected HeaderParametersCollection m_Params;

        /// <summary>
        /// Set when a double quote appears before the scan stops. DisplayName then still carries
        /// its quotes and trailing space, so ToString writes it unchanged.
        /// </summary>
        protected bool m_isQuoted = false;

        /// <summary>
        /// Leaves m_Params null, so a default entry prints as '&lt;' + uri + '&gt;'.
        /// </summary>
        public RouteHeader()
        {
            m_DisplayName = string.Empty;
            m_Uri = new SipURI();
            m_strParams = string.Empty;
        }

        public RouteHeader(string rawstring)
        {
            try
            {
                int posstart = -1;
                int posend = -1;
                bool inquote = false;

                // Each quote toggles inquote, so '<' and '>' inside a quoted name are ignored. A
                // later unquoted '<' replaces posstart, and a '>' seen before any '<' is skipped.
                // The loop stops at the first '>' that closes a '<'.
                for (int i = 0; i < rawstring.Length; i++)
                {
                    if (rawstring[i] == '\"')
                    {
                        inquote = !inquote;
                        if (inquote)
                        {
                            m_isQuoted = true;
                        }
                        continue;
                    }
                    if (rawstring[i] == '<')
                    {
                        if (inquote == false)
                        {
                            posstart = i;
                        }
                        continue;
                    }
                    if (rawstring[i] == '>')
                    {
                        if (inquote == false)
                        {
                            if (posstart > -1)
                            {
                                posend = i;
                                break;
                            }
                        }
                        continue;
                    }
                }

                // For '"Desk" <sip:a@b>;lr' the scan finds '<' at 7 and '>' at 15. DisplayName
                // becomes '"Desk" ', keeping quotes and trailing space, the URI is the 7
                // characters 'sip:a@b', and m_strParams is ';lr', leading ';' included.
                if ((posstart > -1) && (posend > -1))
                {
                    //this record HAS a name..
                    if (m_isQuoted)
                    {
                        m_DisplayName = rawstring.Substring(0, posstart);
                    }
                    else
                    {
                        m_DisplayName = rawstring.Substring(0, posstart).Trim();
                    }

                    m_Uri = new SipURI(rawstring.Substring(posstart + 1, posend - (posstart + 1)));
                    m_strParams = rawstring.Substring(posend + 1);
                }
                else
                {
                    //this record HAS NO name...
                    m_DisplayName = string.Empty;

                    // Without brackets, the first ';' splits the URI from its parameters:
                    // 'sip:a@b;lr' gives URI 'sip:a@b' and m_strParams 'lr', without the ';'. A
                    // ';' at index 0 fails the > 0 test, so the whole string goes to SipURI.
                    posstart = rawstring.IndexOf(';');

                    if (posstart > 0)
                    {
                        string uri = rawstring.Substring(0, posstart);
                        m_Uri = new SipURI(uri);
                        m_strParams = rawstring.Substring(posstart + 1);
                    }
                    else
                    {
                        m_Uri = new SipURI(rawstring);
                        m_strParams = string.Empty;
                    }
                }

                // An empty parameter string leaves m_Params null instead of an empty collection.
                if (String.IsNullOrEmpty(m_strParams))
                {
                    m_Params = null;
                }
                else
                {
                    m_Params = new HeaderParametersCollection(m_strParams);
                }
            }
            catch (Exception ex)
            {
                // After a logged failure only the display name, URI and parameter text are
                // backfilled. m_Params may stay null, and m_isQuoted keeps whatever the scan
                // reached. A null rawstring lands here with all three set to empty values.
                Monitoring.Log(ex);
                if (m_DisplayName == null)
                    m_DisplayName = string.Empty;
                if (m_Uri == null)
                    m_Uri = new SipURI();
                if (m_strParams == null)
                    m_strParams = string.Empty;
            }
        }

        public string DisplayName
        {
            get
            {
                return m_DisplayName;
            }
        }

        public SipURI Uri
        {
            get
            {
                return m_Uri;
            }
            set
            {
                m_Uri = value;
            }
        }

        /// <summary>
        /// Writes one of three shapes. With no name it writes '&lt;uri&gt;', plus ';' and the
        /// parameters when they exist. A quoted name is written raw, since it already holds its
        /// quotes and space. An unquoted name is wrapped as '"name" &lt;uri&gt;'.
        /// </summary>
        public override string ToString()
        {
            if (m_DisplayName.Length == 0)
            {
                if (Parameters == null)
                    return "<" + m_Uri + ">";
                else
                    return "<" + m_Uri + ">;" + Parameters.ToString();
            }
            else
            {
                if (m_isQuoted)
                {
                    if (Parameters == null)
                        return m_DisplayName + "<" + m_Uri + ">";
                    else
                        return m_DisplayName + "<" + m_Uri + ">;" + Parameters.ToString();
                }
                else
                {
                    if (Parameters == null)
                        return "\"" + m_DisplayName + "\" <" + m_Uri + ">";
                    else
                        return "\"" + m_DisplayName + "\" <" + m_Uri + ">;" + Parameters.ToString();
                }
            }
        }

        public HeaderParametersCollection Parameters
        {
            get
            {
                return m_Params;
            }
        }
    }
}
