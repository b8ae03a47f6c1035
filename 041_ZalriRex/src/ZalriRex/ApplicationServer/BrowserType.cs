using System;

namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// Browser variants named in the conditional lines of templates (<!IS_BROWSER IE,Firefox>).
    /// </summary>
    public enum BrowserVariants
    {
        Unknown = 0,
        IE = 1,
        Edge = 2,
        Firefox = 3,
        Chrome = 4,
        Safari = 5,
        Opera = 6
    }

    /// <summary>
    /// Browser detection from the User-Agent header: the engine family and the browser variant,
    /// used to build and name the browser specific copy of a template.
    /// </summary>
    public class BrowserType
    {
        private string m_UserAgent;
        private string m_Family;
        private BrowserVariants m_Variant;

        public BrowserType(string userAgent)
        {
            m_UserAgent = userAgent ?? string.Empty;

            // Order matters: Edge and Opera also name Chrome, Chrome also names Safari.
            if (Has("MSIE ") || Has("Trident/"))
            {
                m_Family = "Trident";
                m_Variant = BrowserVariants.IE;
            }
            else if (Has("Edge/"))
            {
                m_Family = "EdgeHTML";
                m_Variant = BrowserVariants.Edge;
            }
            else if (Has("Edg/"))
            {
                m_Family = "Blink";
                m_Variant = BrowserVariants.Edge;
            }
            else if (Has("OPR/"))
            {
                m_Family = "Blink";
                m_Variant = BrowserVariants.Opera;
            }
            else if (Has("Opera"))
            {
                m_Family = "Presto";
                m_Variant = BrowserVariants.Opera;
            }
            else if (Has("Firefox/"))
            {
                m_Family = "Gecko";
                m_Variant = BrowserVariants.Firefox;
            }
            else if (Has("Chrome/"))
            {
                m_Family = "Blink";
                m_Variant = BrowserVariants.Chrome;
            }
            else if (Has("Safari/"))
            {
                m_Family = "WebKit";
                m_Variant = BrowserVariants.Safari;
            }
            else
            {
                m_Family = "Unknown";
                m_Variant = BrowserVariants.Unknown;
            }
        }

        private bool Has(string token)
        {
            return m_UserAgent.IndexOf(token, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public string UserAgent { get { return m_UserAgent; } }

        public string Family { get { return m_Family; } }

        public BrowserVariants Variant { get { return m_Variant; } }
    }
}
