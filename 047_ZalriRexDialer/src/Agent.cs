using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalriRex.Dialer
{
    /// <summary>The state of an agent as the dialer paces with it.</summary>
    public enum AgentState
    {
        LoggedOff = 0,
        NotReady = 1,
        Ready = 2,
        Online = 3,
        Wrapup = 4,
    }

    /// <summary>
    /// An agent as the dialer sees it: its availability (the "@@Available" triggers of its
    /// sessions, the "@@DialerAgentOnline"/"@@DialerAgentWrapup" triggers of the controller), the
    /// outbound queues it serves, and the lock a dialing group holds on it while a call is dialed
    /// for it.
    /// </summary>
    public class Agent
    {
        private AgentState m_State = AgentState.LoggedOff;
        private DateTime m_StateSince = DateTime.Now;
        private string m_Locked;
        private HashSet<MediaType> m_CallbacksToDo = new HashSet<MediaType>();

        public Agent(string id)
        {
            Id = id;
            LockingAllowed = true;
            LastRefusedLockRequest = DateTime.MinValue;
            AllowedMedias = MediaType.None;
            Skills = new List<AdminDialingGroup.AdminDialingGroupSkill>();
        }

        public string Id { get; private set; }

        public AgentState State
        {
            get { return m_State; }
            set
            {
                if (m_State != value)
                {
                    m_State = value;
                    m_StateSince = DateTime.Now;
                }
            }
        }

        /// <summary>Whole seconds in the current state.</summary>
        public int DurationInCurrentState { get { return (int)DateTime.Now.Subtract(m_StateSince).TotalSeconds; } }

        /// <summary>The medias the agent is available for.</summary>
        public MediaType AllowedMedias { get; set; }

        /// <summary>The contact the agent handles, when online or in wrap-up.</summary>
        public string ContactAssociation { get; set; }

        public string[] Teams { get; set; }

        public string[] ActiveOutboundQueues { get; set; }

        public string LocationId { get; set; }

        public List<AdminDialingGroup.AdminDialingGroupSkill> Skills { get; set; }

        /// <summary>False once the agent left its dialing group: no new lock is taken.</summary>
        public bool LockingAllowed { get; set; }

        /// <summary>The lock id the agent is locked under, or null.</summary>
        public string Locked { get { return m_Locked; } }

        public DateTime LastRefusedLockRequest { get; set; }

        /// <summary>True while a targeted callback waits for the agent on that media.</summary>
        public bool GetCallbackToDo(MediaType media)
        {
            lock (m_CallbacksToDo)
                return m_CallbacksToDo.Contains(media);
        }

        public void SetCallbackToDo(MediaType media, bool toDo)
        {
            lock (m_CallbacksToDo)
            {
                if (toDo)
                    m_CallbacksToDo.Add(media);
                else
                    m_CallbacksToDo.Remove(media);
            }
        }

        /// <summary>
        /// True when the agent serves the queue (among its active outbound queues) and, when both
        /// are known, dials from the location.
        /// </summary>
        public bool Handles(string queueId, string locationId)
        {
            string[] queues = ActiveOutboundQueues;
            if (queues == null || !queues.Contains(queueId))
                return false;
            return string.IsNullOrEmpty(LocationId) || string.IsNullOrEmpty(locationId) || LocationId == locationId;
        }

        /// <summary>
        /// Locks a ready, unlocked agent under lockId. A refused lock is stamped in
        /// LastRefusedLockRequest. With notify, the engine publishes the lock.
        /// </summary>
        public bool SetLocked(DialerEngine engine, string lockId, bool notify)
        {
            lock (this)
            {
                if (!LockingAllowed || m_Locked != null || State != AgentState.Ready)
                {
                    LastRefusedLockRequest = DateTime.Now;
                    return false;
                }
                m_Locked = lockId;
            }
            if (notify)
                engine.PublishAgentLock(Id, lockId);
            return true;
        }

        public void SetUnlocked(DialerEngine engine, bool notify)
        {
            lock (this)
                m_Locked = null;
            if (notify)
                engine.PublishAgentLock(Id, null);
        }
    }
}
