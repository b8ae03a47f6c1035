/*
 * Models the From header, together with the tag-aware parameter collection that the To header also
 * uses. FromHeader builds its IdentityHeaderParametersCollection in one of four ways: empty, from
 * a URI, from a name, URI and tag, or from the m_strParams text left after the IdentityHeader base
 * constructor runs. Params turns the collection back into text, or null when it is empty.
 */
using System;

using static ZalriRex.ApplicationServer.SipHeaders;

namespace ZalriRex.ApplicationServer
{
    public class IdentityHeaderParametersCollection : HeaderParametersCollection
    {
        public IdentityHeaderParametersCollection(string rawstring) : base(rawstring) { }

        public IdentityHeaderParametersCollection() : base() { }

        /// <summary>
        /// Tag follows the same rule as the other typed accessors: a miss reads as null. The setter
        /// inserts a new TagHeaderParameter when none exists and otherwise overwrites the existing
        /// one's Value.
        /// </summary>
        public string Tag
        {
            get
            {
                HeaderParameter param = null;
                m_Params.TryGetValue(TagHeaderParameter.ParamName, out param);
                if (param != null)
                    return param.Value;
                else
                    return null;
            }
            set
            {
                if (!m_Params.ContainsKey(TagHeaderParameter.ParamName))
                {
                    m_Params[TagHeaderParameter.ParamName] = new TagHeaderParameter(value);
                }
                else
                {
                    m_Params[TagHeaderParameter.ParamName].Value = value;
                }
            }
        }
    }

    public class FromHeader : IdentityHeader
    {
        public static string HeaderName = "From";
        public static string CompactHeaderName = "f";

        private IdentityHeaderParametersCollection m_Params;

        public FromHeader()
        {
            m_Params = new IdentityHeaderParametersCollection();
        }

        public FromHeader(SipURI Uri)
        {
            m_Uri = Uri;
            m_Params = new IdentityHeaderParametersCollection();
        }

        /// <summary>
        /// Drops one pair of surrounding double quotes from the trimmed name, so '"Desk"' becomes
        /// 'Desk'. An unquoted name is stored untrimmed, so ' Desk ' keeps its spaces.
        /// </summary>
        public FromHeader(string displayname, SipURI Uri, string tag) : this(Uri)
        {
            string name = displayname.Trim();

            if (name.StartsWith("\"") && name.EndsWith("\""))
                m_DisplayName = name.Substring(1, name.Length - 2);
            else
                m_DisplayName = displayname;

            // this(Uri) has just created an empty collection, so the tag becomes its only
            // parameter.
            m_Params.Add(new TagHeaderParameter(tag));
        }

        /// <summary>
        /// Parses header.Value through the IdentityHeader string constructor, then builds the
        /// parameters from m_strParams. A failure is logged and leaves m_Params null.
        /// </summary>
        public FromHeader(IHttpHeader header) : base(header.Value)
        {
            try
            {
                m_Params = new IdentityHeaderParametersCollection(m_strParams);
            }
            catch (Exception ex)
            {
                Monitoring.Log(ex);
            }
        }

        public FromHeader(string rawstring) : base(rawstring)
        {
            try
            {
                m_Params = new IdentityHeaderParametersCollection(m_strParams);
            }
            catch (Exception ex)
            {
                Monitoring.Log(ex);
            }
        }

        public IdentityHeaderParametersCollection Parameters
        {
            get { return m_Params; }
        }

        /// <summary>
        /// Null signals that there is no parameter text, as opposed to an empty string.
        /// </summary>
        protected override string Params
        {
            get
            {
                if (m_Params.Parameters.Count > 0)
                    return m_Params.ToString(); 
                else
                    return null;
            }
        }
    }
}
