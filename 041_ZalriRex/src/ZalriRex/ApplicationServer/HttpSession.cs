using System;
using System.Text;

namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// Session of the HTTP server: a BaseSession that knows the client's browser and when its
    /// pending event request (long poll) started, so the session master can answer it in time.
    /// </summary>
    public class HttpSession : BaseSession
    {
        private BrowserType m_Browser;
        private DateTime m_EventRequestTime = DateTime.UtcNow;

        public HttpSession(object sessionMaster, string sessionGroup, string sessionID, int maxEventsListLength, BrowserType browser)
            : base(sessionMaster, sessionGroup, sessionID, maxEventsListLength)
        {
            m_Browser = browser;
        }

        public BrowserType Browser
        {
            get { return m_Browser; }
        }

        /// <summary>
        /// Set by the application when the session's events are also delivered through the
        /// grouped event request (__groupevents).
        /// </summary>
        public bool WantsGroupedEvents { get; set; }

        internal DateTime EventRequestTime
        {
            get { return m_EventRequestTime; }
        }

        public override void SetEventRequest(IHttpRequest request, ulong lastKnownSequence, EventRequestHandler handler)
        {
            m_EventRequestTime = DateTime.UtcNow;
            base.SetEventRequest(request, lastKnownSequence, handler);
        }

        public new void SendEvents(HttpSessionEventFormat format, StringBuilder sb)
        {
            base.SendEvents(format, sb);
        }
    }
}
