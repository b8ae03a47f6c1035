/*
 * Classifies a Content-Type value by a case-insensitive prefix match against SDP, plain text, DTMF
 * relay and a custom application type. Each flag's setter replaces the whole stored value with
 * that type.
 */
using System;

namespace ZalriRex.ApplicationServer
{
    public class ContentTypeHeader : BaseHeader
    {
        public static string HeaderName = "Content-Type";
        public static string CompactHeaderName = "c";

        public ContentTypeHeader() : base() { }
        /// <summary>
        /// Runs the parameterless base constructor and then stores the value directly, without
        /// wrapping it in an HttpHeader.
        /// </summary>
        public ContentTypeHeader(string value)
        {
            m_HeaderValue = value;
        }
        public ContentTypeHeader(IHttpHeader header) : base(header) { }

        public bool IsSdp
        {
            get { return m_HeaderValue.StartsWith(SessionDescription.MimeType, StringComparison.OrdinalIgnoreCase); }
            set { m_HeaderValue = SessionDescription.MimeType; }
        }

        public bool IsPlainText
        {
            // Because this is a prefix match, "TEXT/PLAIN; charset=utf-8" still counts. Like the
            // other flags, it throws if the stored value is null.
            get { return m_HeaderValue.StartsWith("text/plain", StringComparison.OrdinalIgnoreCase); }
            set { m_HeaderValue = ("text/plain"); }
        }

        public bool IsDtmf
        {
            get { return m_HeaderValue.StartsWith(DtmfRelay.MimeType, StringComparison.OrdinalIgnoreCase); }
            set { m_HeaderValue = DtmfRelay.MimeType; }
        }

        public bool IsCustomInfo
        {
            get { return m_HeaderValue.StartsWith("application/zalrirex", StringComparison.OrdinalIgnoreCase); }
            set { m_HeaderValue = "application/zalrirex"; }
        }

    }
}
