/*
 * Stores one header as plain text. Subclasses fill m_HeaderValue directly or through the
 * IHttpHeader constructor, and both Value and ToString return that same string unchanged.
 */
using System;

using static ZalriRex.ApplicationServer.SipHeaders;

namespace ZalriRex.ApplicationServer
{
    public class BaseHeader
    {
        protected string m_HeaderValue;

        public BaseHeader()
        {
            m_HeaderValue = string.Empty;
        }

        public BaseHeader(IHttpHeader header)
        {
            try
            {
                m_HeaderValue = header.Value;
            }
            catch (Exception ex)
            {
                // If reading header.Value throws, the error is only logged and m_HeaderValue stays
                // null, so Value and ToString then return null.
                Monitoring.Log(ex);
            }
        }

        public virtual string Value
        {
            get
            {
                return m_HeaderValue;
            }
            set
            {
                m_HeaderValue = value;
            }
        }

        public override string ToString()
        {
            return m_HeaderValue;
        }
    }
}
