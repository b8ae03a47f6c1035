/*
 * Models the To header, using the same tag-aware parameter collection as FromHeader. It adds a
 * constructor that copies another To header and sets the tag on it. Params gives the parameter
 * text, or null when the collection is empty.
 */
using System;

using static ZalriRex.ApplicationServer.SipHeaders;

namespace ZalriRex.ApplicationServer
{
    public class ToHeader : IdentityHeader
    {
        public static string HeaderName = "To";
        public static string CompactHeaderName = "t";

        private IdentityHeaderParametersCollection m_Params;

        public ToHeader()
        {
            m_Params = new IdentityHeaderParametersCollection();
        }

        public ToHeader(SipURI Uri)
        {
            m_Uri = Uri;
            m_Params = new IdentityHeaderParametersCollection();
        }

        /// <summary>
        /// m_Params is taken by reference, not copied, so setting the tag here also changes the
        /// source header's parameters. The indexer assignment replaces any tag already present.
        /// Surrounding quotes on the trimmed name are dropped, so '"Desk"' becomes 'Desk'.
        /// </summary>
        public ToHeader(ToHeader header, string tag)
        {
            string name = header.m_DisplayName.Trim();

            if (name.StartsWith("\"") && name.EndsWith("\""))
                m_DisplayName = name.Substring(1, name.Length - 2);
            else
                m_DisplayName = header.m_DisplayName;

            this.m_Uri = header.m_Uri;
            this.m_Params = header.m_Params;
            this.m_Params.Parameters[TagHeaderParameter.ParamName] = new TagHeaderParameter(tag);
        }

        /// <summary>
        /// Builds the parameters from the text the base constructor left in m_strParams; a failure
        /// is logged and leaves m_Params null.
        /// </summary>
        public ToHeader(IHttpHeader header)
            : base(header.Value)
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

        public ToHeader(string rawString)
            : base(rawString)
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
