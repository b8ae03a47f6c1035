using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// Keeps the sessions of one HTTP domain, by session group (the application's session key).
    /// </summary>
    public interface ISessionMaster
    {
        HttpSessionGroup this[string sessionGroup] { get; }
    }

    public interface ISessionMaster2 : ISessionMaster
    {
        /// <summary>
        /// Length of the events queue given to each new session.
        /// </summary>
        int MaxEventsQueueLength { get; set; }
    }

    /// <summary>
    /// The sessions sharing one session key.
    /// </summary>
    public class HttpSessionGroup : IEnumerable<IHttpSession>
    {
        private HttpSessionMaster m_Master;
        private string m_SessionGroup;
        private Dictionary<string, HttpSession> m_Sessions = new Dictionary<string, HttpSession>();

        internal HttpSessionGroup(HttpSessionMaster master, string sessionGroup)
        {
            m_Master = master;
            m_SessionGroup = sessionGroup;
        }

        public int Count
        {
            get { lock (m_Sessions) { return m_Sessions.Count; } }
        }

        /// <summary>
        /// The session with this id, or null when there is none (unknown or expired).
        /// </summary>
        public IHttpSession this[string sessionID]
        {
            get
            {
                HttpSession session;
                lock (m_Sessions)
                {
                    m_Sessions.TryGetValue(sessionID, out session);
                }
                return session;
            }
        }

        /// <summary>
        /// Creates a session for the request: under the id the request brings when it has one
        /// (reused session id), else under a new id.
        /// </summary>
        public IHttpSession NewSession(IHttpRequest request)
        {
            string sessionID = string.IsNullOrEmpty(request.SessionID) ? Guid.NewGuid().ToString("N") : request.SessionID;
            IHttpHeader userAgent = request.Headers["User-Agent"];
            lock (m_Sessions)
            {
                HttpSession session;
                if (!m_Sessions.TryGetValue(sessionID, out session))
                {
                    session = new HttpSession(m_Master, m_SessionGroup, sessionID, m_Master.MaxEventsQueueLength, new BrowserType(userAgent == null ? null : userAgent.Value));
                    m_Sessions.Add(sessionID, session);
                }
                return session;
            }
        }

        /// <summary>
        /// Answers the event requests that waited their time (their own timeout, else the
        /// session's) with no events, and ends the sessions idle longer than their timeout.
        /// </summary>
        internal void Sweep()
        {
            List<HttpSession> expired = new List<HttpSession>();
            List<HttpSession> waited = new List<HttpSession>();
            DateTime now = DateTime.UtcNow;
            lock (m_Sessions)
            {
                foreach (HttpSession session in m_Sessions.Values)
                {
                    IHttpRequest eventRequest = session.EventRequest;
                    if (eventRequest != null)
                    {
                        TimeSpan wait = eventRequest.Timeout > TimeSpan.Zero ? eventRequest.Timeout : session.Timeout;
                        if (now.Subtract(session.EventRequestTime) >= wait)
                            waited.Add(session);
                    }
                    else if (now.Subtract(session.LastRequestTime) > session.Timeout)
                    {
                        expired.Add(session);
                    }
                }
                foreach (HttpSession session in expired)
                    m_Sessions.Remove(session.SessionID);
            }
            foreach (HttpSession session in waited)
            {
                session.RefreshTimeout();
                session.SetEventRequest(null, 0, null);
            }
            foreach (HttpSession session in expired)
            {
                try { session.Dispose(); } catch { }
            }
        }

        public IEnumerator<IHttpSession> GetEnumerator()
        {
            List<IHttpSession> sessions;
            lock (m_Sessions)
            {
                sessions = new List<IHttpSession>(m_Sessions.Values);
            }
            return sessions.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Session master of an HTTP domain (the domain's sessiontype). A timer sweeps the groups
    /// every second for waited event requests and expired sessions.
    /// </summary>
    public class HttpSessionMaster : ISessionMaster2
    {
        private Dictionary<string, HttpSessionGroup> m_Groups = new Dictionary<string, HttpSessionGroup>(StringComparer.OrdinalIgnoreCase);
        private Timer m_SweepTimer;
        private int m_MaxEventsQueueLength = 10000;

        public HttpSessionMaster()
        {
            m_SweepTimer = new Timer(Sweep, null, 1000, 1000);
        }

        public int MaxEventsQueueLength
        {
            get { return m_MaxEventsQueueLength; }
            set { m_MaxEventsQueueLength = value; }
        }

        public HttpSessionGroup this[string sessionGroup]
        {
            get
            {
                lock (m_Groups)
                {
                    HttpSessionGroup group;
                    if (!m_Groups.TryGetValue(sessionGroup, out group))
                    {
                        group = new HttpSessionGroup(this, sessionGroup);
                        m_Groups.Add(sessionGroup, group);
                    }
                    return group;
                }
            }
        }

        private void Sweep(object state)
        {
            HttpSessionGroup[] groups;
            lock (m_Groups)
            {
                groups = new HttpSessionGroup[m_Groups.Count];
                m_Groups.Values.CopyTo(groups, 0);
            }
            foreach (HttpSessionGroup group in groups)
            {
                try { group.Sweep(); } catch { }
            }
        }
    }
}
