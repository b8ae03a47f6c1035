using System;

namespace ZalriRex.Dispatcher
{
    /// <summary>
    /// Mutable per-channel state with public setters and no locking; callers sharing one instance
    /// must coordinate their own updates. Serializable: the "@@Available" trigger carries it through
    /// the dispatcher's links.
    /// </summary>
    [Serializable]
    public class AgentMediaAvailability
    {
        private MediaType m_MediaType;
        private Boolean m_Available;         // set to true if agent is available
        private Boolean m_NoPause;           // not pausable
        /// <summary>
        /// Stored as given with no range check, and kept even when the agent is available.
        /// </summary>
        private int m_Reason;
        private Boolean m_RestrictOutbound;

        public AgentMediaAvailability(MediaType mediaType, Boolean available, Boolean noPause, int reason)
        {
            m_MediaType = mediaType;
            m_Available = available;
            m_NoPause = noPause;
            m_Reason = reason;
        }

        /// <summary>
        /// Only this overload sets the outbound restriction; the four-argument constructor leaves
        /// it false, so existing callers get unrestricted agents.
        /// </summary>
        public AgentMediaAvailability(MediaType mediaType, Boolean available, Boolean noPause, int reason, Boolean restrictOutbound) :
            this(mediaType, available, noPause, reason)
        {
            m_RestrictOutbound = restrictOutbound;
        }

        public Boolean Available
        {
            get { return m_Available; }
            set { m_Available = value; }
        }

        public Boolean NoPause
        {
            get { return m_NoPause; }
            set { m_NoPause = value; }
        }

        public int Reason
        {
            get { return m_Reason; }
            set { m_Reason = value; }
        }

        public Boolean RestrictOutbound
        {
            get { return m_RestrictOutbound; }
            set { m_RestrictOutbound = value; }
        }

        public MediaType MediaType
        {
            get { return m_MediaType; }
            set { m_MediaType = value; }
        }
    }
}
