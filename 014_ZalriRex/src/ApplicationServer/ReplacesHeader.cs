/*
 * Splits a Replaces header value into a call ID, a to-tag, a from-tag and an early-only flag, and
 * rebuilds the text from those parts. Both parsing constructors run the same loop over the
 * ';'-separated pieces, and the first piece always becomes the call ID. BaseHeader keeps the
 * original text in Value, while ToString builds fresh text from the fields. The two can therefore
 * differ once a property is changed.
 */
using System;

using static ZalriRex.ApplicationServer.SipHeaders;

namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// http://tools.ietf.org/html/rfc3891
    /// </summary>
    public class ReplacesHeader : BaseHeader
    {
        public static string HeaderName = "Replaces";
        private string m_CallId;
        private string m_ToTag;
        private string m_FromTag;
        private bool m_EarlyOnly;

        public ReplacesHeader() : base()
        {
            m_CallId = string.Empty;
            m_ToTag = string.Empty;
            m_FromTag = string.Empty;
            m_EarlyOnly = false;
        }

        public ReplacesHeader(IHttpHeader header) : base(header)
        {
            // Any parse error is silently ignored, and fields not yet reached keep their defaults.
            // In this constructor those defaults are null for both tags, since only the
            // parameterless constructor sets them to empty.
            string rawREF = header.Value;

            try
            {
                string[] purge = rawREF.Split(new char[] { ';' });

                CallId = purge[0];
                m_EarlyOnly = false;

                for (int i = 1; i < purge.Length; i++)
                {
                    if (purge[i].StartsWith("to-tag=", StringComparison.OrdinalIgnoreCase))
                    {
                        // 7 is the length of 'to-tag=', so 'to-tag=t9' stores 't9'. The prefix
                        // match ignores case, but pieces are not trimmed, so ' to-tag=t9' does not
                        // match.
                        m_ToTag = purge[i].Substring(7);
                        continue;
                    }

                    if (purge[i].StartsWith("from-tag=", StringComparison.OrdinalIgnoreCase))
                    {
                        // 9 is the length of 'from-tag=', so 'from-tag=f2' stores 'f2'.
                        m_FromTag = purge[i].Substring(9);
                        continue;
                    }

                    // Only a piece that equals 'early-only', ignoring case, sets the flag; any
                    // other piece is skipped.
                    if (purge[i].Equals("early-only", StringComparison.OrdinalIgnoreCase))
                        m_EarlyOnly = true;
                }

            }
            catch
            {
            }
        }

        /// <summary>
        /// Same parsing as the IHttpHeader constructor, but it reads rawString directly. The base
        /// wraps rawString first, so Value holds the unparsed text.
        /// </summary>
        public ReplacesHeader(string rawString) : base(new HttpHeader(ReplacesHeader.HeaderName, rawString))
        {
            try
            {
                string[] purge = rawString.Split(new char[] { ';' });

                CallId = purge[0];
                m_EarlyOnly = false;

                for (int i = 1; i < purge.Length; i++)
                {
                    if (purge[i].StartsWith("to-tag=", StringComparison.OrdinalIgnoreCase))
                    {
                        m_ToTag = purge[i].Substring(7);
                        continue;
                    }

                    if (purge[i].StartsWith("from-tag=", StringComparison.OrdinalIgnoreCase))
                    {
                        m_FromTag = purge[i].Substring(9);
                        continue;
                    }

                    if (purge[i].Equals("early-only", StringComparison.OrdinalIgnoreCase))
                        m_EarlyOnly = true;
                }

            }
            catch
            {
            }
        }

        public string CallId
        {
            get { return m_CallId; }
            set { m_CallId = value; }
        }

        public string ToTag
        {
            get { return m_ToTag; }
            set { m_ToTag = value; }
        }

        public string FromTag
        {
            get { return m_FromTag; }
            set { m_FromTag = value; }
        }

        public bool EarlyOnly
        {
            get { return m_EarlyOnly; }
            set { m_EarlyOnly = value; }
        }

        public string DialogKey
        {
            // Joins call ID, from-tag and to-tag with no separator: 'c1', 'f2' and 't3' give
            // 'c1f2t3'.
            get { return string.Format("{0}{1}{2}", m_CallId, m_FromTag, m_ToTag); }
        }

        public override string ToString()
        {
            // Always writes both tag parameters, even when empty, and adds ';early-only' only when
            // the flag is set. Call ID 'c1', to-tag 't3' and from-tag 'f2' give
            // 'c1;to-tag=t3;from-tag=f2'.
            return m_CallId + ";to-tag=" + m_ToTag + ";from-tag=" + m_FromTag + (m_EarlyOnly ? ";early-only" : string.Empty);
        }
    }
}
