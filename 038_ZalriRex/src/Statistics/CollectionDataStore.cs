/*
 * Two serializable classes hold statistics state. ContactDescription is the record for one
 * contact: its state history, its IVR, queue, agent, consult and reconnect lists, per-agent active
 * start times and a set of flags. Its time getters add up the durations of finished history
 * entries, taken either from the contact-state history or from the per-IVR, per-queue or per-agent
 * histories. QueueRealTime holds live queue counters. Some setters raise the inherited Update flag
 * when a value changes, and every setter raises a paired peak value. Reading a peak property
 * returns the peak and then resets it to the current value, so each read starts a new peak window.
 */
using ZalriRex.Data;
using ZalriRex.Supervision;
using System;
using System.Collections.Generic;

namespace ZalriRex.Statistics
{
    /// <summary>
    /// Holds everything recorded about one contact. Every collection except the active-time map and
    /// IsRelatedTo is created in Constructor(), so the object is usable only once Constructor has
    /// run, which the public constructor does.
    /// </summary>
    [Serializable]
    public class ContactDescription
    {
        private bool m_EnqueuedCallback = false;
        private ContactGlobalInformation m_Parameters;
        private ListItems<ContactState> m_ContactStateList;
        private ContactQualification _ContactQualification;
        private SortedList<string, db_Topic> m_TopicList;
        private List<db_Overflow> m_OverflowList;
        /// <summary>
        /// Starts at -1 and changes only through the CurrentEventId setter.
        /// </summary>
        private long m_CurrentEventId = -1;
        private List<ContactIvrInformation> m_HistoryIvrList;
        private Dictionary<string, ContactIvrInformation> m_CurrentIvrList;
        private List<ContactQueueInformation> m_HistoryQueueList;
        private Dictionary<string, ContactQueueInformation> m_CurrentQueueList;
        private List<ContactAgentActionList> m_HistoryAgentList;
        private Dictionary<string, ContactAgentActionList> m_CurrentAgentList;
        private List<ContactConsultItem> m_CurrentConsultList;
        private List<ContactReconnectItem> m_CurrentReconnectList;
        private List<ContactConsultItem> m_HistoryConsultList;
        private List<ContactReconnectItem> m_HistoryReconnectList;
        /// <summary>
        /// Starts empty rather than null, so ClosingReactionValue can be read before anything is
        /// assigned.
        /// </summary>
        private string _ClosingReactionValue = "";
        /// <summary>
        /// A new contact starts with IsConnected true and IsDisconnected false. The two flags are
        /// separate fields and are never kept in sync with each other.
        /// </summary>
        private bool m_Disconnected = false;
        private bool m_Connected = true;
        private bool _IsQualified = false;
        private bool _IsTransferd = false;
        private bool _IsInAnswerMachineDetection = false;
        private bool _IsOnHold = false;
        private bool _IsClosed = false;
        private bool _IsIvrPositive = false;
        private bool _IsDialingFinished = false;
        
        public bool IsRecording { get; set; }
        public bool IsWritable { get; set; }

        private ContactInternalDialingState m_DialingState;

        /// <summary>
        /// An agent counts as active when it has a stored start time other than DateTime.MaxValue.
        /// An unknown agent, an agent last passed to SetInactive, and an agent given MaxValue as
        /// its start all return false.
        /// </summary>
        public bool GetActive(string agentId)
        {
            return GetActiveStartTime(agentId) != DateTime.MaxValue;               
        }

        /// <summary>
        /// Returns the stored start time, or DateTime.MaxValue when the map is null or has no entry
        /// for the agent. MaxValue is the "not active" marker that GetActive tests for.
        /// </summary>
        public DateTime GetActiveStartTime(string agentId)
        {
            if (m_ActiveInfo != null)
            {
                if (m_ActiveInfo.ContainsKey(agentId))
                {
                    return m_ActiveInfo[agentId];
                }
            }
            return DateTime.MaxValue;
        }

        /// <summary>
        /// Records when the agent became active, overwriting any earlier start. It adds the key
        /// first so that the indexer assignment always finds it. A duplicate call for the same
        /// agent just moves the start time.
        /// </summary>
        public void SetActive(string agentId, DateTime start)
        {
            if (!m_ActiveInfo.ContainsKey(agentId))
            {
                // The placeholder MaxValue is replaced straight away on the next line, so the end
                // result is the same for new and existing agents.
                m_ActiveInfo.Add(agentId, DateTime.MaxValue);
            }                                           
            m_ActiveInfo[agentId] = start;             
        }
        /// <summary>
        /// Marks the agent inactive by storing DateTime.MaxValue, the same marker
        /// GetActiveStartTime returns for unknown agents. The agent's key stays in the map.
        /// </summary>
        public void SetInactive(string agentId, DateTime start)
        {
            if (!m_ActiveInfo.ContainsKey(agentId))
            {
                m_ActiveInfo.Add(agentId, DateTime.MaxValue);
            }
            // Whatever start is passed, the stored value becomes MaxValue, so GetActive returns
            // false for this agent afterwards.
            m_ActiveInfo[agentId] = DateTime.MaxValue;
        }

        /// <summary>
        /// Maps agent id to the time that agent became active, with DateTime.MaxValue meaning
        /// inactive. It is built by its field initializer, not by Constructor(), so re-running
        /// Constructor() keeps it.
        /// </summary>
        private Dictionary<string, DateTime> m_ActiveInfo = new Dictionary<string, DateTime>();
        /// <summary>
        /// DateTime.MinValue stands for "no reconnect recorded yet" until the setter assigns a
        /// time.
        /// </summary>
        private DateTime m_FirstReconnectUtcDateTime = DateTime.MinValue;
        public DateTime FirstReconnectUtcDateTime
        { 
            get
            {
                return m_FirstReconnectUtcDateTime;
            }
            set
            {
                m_FirstReconnectUtcDateTime = value;
            }
        }

        public bool IsInAnswerMachineDetection
        {
            get { return _IsInAnswerMachineDetection; }
            set { _IsInAnswerMachineDetection = value; }
        }

        public ContactInternalDialingState DialingState 
        {
            get { return m_DialingState; }
            set { m_DialingState = value; }
        }

        public TimeSpan WaitingTime
        {
            get
            {
                return m_WaitingTime;
            }
            set
            {
                m_WaitingTime = value;
            }
        }

        public int ContactMsgSend
        {
            get
            {
                return m_ContactMsgSend;
            }
            set
            {
                m_ContactMsgSend = value;
            }
        }

        public int ContactMsgReceived
        {
            get
            {
                return m_ContactMsgReceived;
            }
            set
            {
                m_ContactMsgReceived = value;
            }
        }


        public bool IsDialingFinished
        {
            get
            {
                return _IsDialingFinished;
            }
            set
            {
                _IsDialingFinished = value;
            }
        }

        public bool EnqueuedCallback
        {
            get
            {
                return m_EnqueuedCallback;
            }
            set
            {
                m_EnqueuedCallback = value;
            }
        }

        /// <summary>
        /// A plain stored duration that starts at TimeSpan.Zero. Nothing in this class derives it
        /// from SetupStart or from the state history.
        /// </summary>
        public TimeSpan SetupDuration
        {
            get
            {
                return _SetupDuration;
            }
            set
            {
                _SetupDuration = value;
            }
        }

        private TimeSpan _SetupDuration = TimeSpan.Zero;

        public DateTime SetupStart
        {
            get
            {
                return _SetupStart;
            }
            set
            {
                _SetupStart = value;
            }
        }

        /// <summary>
        /// MinValue until a setup start time is assigned.
        /// </summary>
        private DateTime _SetupStart = DateTime.MinValue;

        public TimeSpan ComDuration
        {
            get
            {
                return _ComDuration;
            }
            set
            {
                _ComDuration = value;
            }
        }

        public DateTime ComStartTime
        {
            get
            {
                return _ComStartTime;
            }
            set
            {
                _ComStartTime = value;
            }
        }

        /// <summary>
        /// Backed by c_EnQueueTime, which defaults to one second (1000 ms), not zero.
        /// </summary>
        public TimeSpan EnQueueTime
        {
            get
            {
                return c_EnQueueTime;
            }
            set
            {
                c_EnQueueTime = value;
            }
        }

        public string RelatedContactId
        {
            get
            {
                return m_RelatedContactId;
            }
            set
            {
                m_RelatedContactId = value;
            }
        }

        public string RebootedContactId
        {
            get
            {
                return m_RebootedContactId;
            }
            set
            {
                m_RebootedContactId = value;
            }
        }

        public bool HasRelated
        {
            get
            {
                return m_HasRelated;
            }
            set
            {
                m_HasRelated = value;
            }
        }

        /// <summary>
        /// Global Data information
        /// </summary>
        public ContactGlobalInformation Parameters
        {
            get
            {
                return m_Parameters;
            }
            set
            {
                m_Parameters = value;
            }
        }

        /// <summary>
        /// Holds the contact's state entries. Its History entries feed every duration getter that
        /// takes useContactStates, and its Current entry is read only by TimeTotalContact.
        /// </summary>
        public ListItems<ContactState> ContactStateList
        {
            get
            {
                return m_ContactStateList;
            }
            set
            {
                m_ContactStateList = value;
            }
        }

        public ContactQualification ContactQualification
        {
            get
            {
                return _ContactQualification;
            }
            set
            {
                _ContactQualification = value;
            }
        }

        public SortedList<string, db_Topic> TopicList
        {
            get
            {
                return m_TopicList;
            }
            set
            {
                m_TopicList = value;
            }
        }

        public List<db_Overflow> OverflowList
        {
            get
            {
                return m_OverflowList;
            }
            set
            {
                m_OverflowList = value;
            }
        }

        public List<ContactIvrInformation> HistoryIvrList
        {
            get
            {
                return m_HistoryIvrList;
            }
            set
            {
                m_HistoryIvrList = value;
            }
        }

        /// <summary>
        /// IVR entries still in progress, keyed by string. Finished ones go in HistoryIvrList, and
        /// only that list is summed by GetTimeIvr(false).
        /// </summary>
        public Dictionary<string, ContactIvrInformation> CurrentIvrList
        {
            get
            {
                return m_CurrentIvrList;
            }
            set
            {
                m_CurrentIvrList = value;
            }
        }

        /// <summary>
        /// Queue information History Data for each Queue
        /// </summary>
        public List<ContactQueueInformation> HistoryQueueList
        {
            get
            {
                return m_HistoryQueueList;
            }
            set
            {
                m_HistoryQueueList = value;
            }
        }

        /// <summary>
        /// Queue entries still in progress, keyed by string. Only HistoryQueueList is read by
        /// GetTimeQueue(false) and sWaitInQueue.
        /// </summary>
        public Dictionary<string, ContactQueueInformation> CurrentQueueList
        {
            get
            {
                return m_CurrentQueueList;
            }
            set
            {
                m_CurrentQueueList = value;
            }
        }

        /// <summary>
        /// Agent Record Information
        /// Historical Agent State Data                
        /// </summary>
        public List<ContactAgentActionList> HistoryAgentList
        {
            get
            {
                return m_HistoryAgentList;
            }
            set
            {
                m_HistoryAgentList = value;
            }
        }

        /// <summary>
        /// Per-agent action lists for agents on the contact now, keyed by the same agent id the
        /// ValueChange overload looks up. CountAgentOnWrapup reads this map. The duration getters
        /// read HistoryAgentList instead.
        /// </summary>
        public Dictionary<string, ContactAgentActionList> CurrentAgentList
        {
            get
            {
                return m_CurrentAgentList;
            }
            set
            {
                m_CurrentAgentList = value;
            }
        }

        public List<ContactConsultItem> CurrentConsultList
        {
            get
            {
                return m_CurrentConsultList;
            }
            set
            {
                m_CurrentConsultList = value;
            }
        }
       
        public List<ContactReconnectItem> CurrentReconnectList
        {
            get
            {
                return m_CurrentReconnectList;
            }
            set
            {
                m_CurrentReconnectList = value;
            }
        }

        public List<ContactConsultItem> HistoryConsultList
        {
            get
            {
                return m_HistoryConsultList;
            }
            set
            {
                m_HistoryConsultList = value;
            }
        }

        public List<ContactReconnectItem> HistoryReconnectList
        {
            get
            {
                return m_HistoryReconnectList;
            }
            set
            {
                m_HistoryReconnectList = value;
            }
        }

        /// <summary>
        /// Created by its field initializer rather than in Constructor(), so it is never null after
        /// construction.
        /// </summary>
        private RelationshipItem _IsRelatedTo = new RelationshipItem();

        public RelationshipItem IsRelatedTo
        {
            get
            {
                return _IsRelatedTo;
            }
            set
            {
                _IsRelatedTo = value;
            }
        }

        public bool IsDisconnected
        {
            get
            {
                return m_Disconnected;
            }
            set
            {
                m_Disconnected = value;
            }
        }

        public bool IsConnected
        {
            get
            {
                return m_Connected;
            }
            set
            {
                m_Connected = value;
            }
        }

        public long CurrentEventId
        {
            get
            {
                return m_CurrentEventId;
            }
            set
            {
                m_CurrentEventId = value;
            }
        }

        /// <summary>
        /// Counts the agents in CurrentAgentList whose current action is Wrapup. Agents already
        /// moved to HistoryAgentList are not counted. An empty map gives 0.
        /// </summary>
        public int CountAgentOnWrapup
        {
            get
            {
                int retCount = 0;
                // Each entry's Current must be non-null, because its Value is read without a
                // check.
                foreach (ContactAgentActionList cal in m_CurrentAgentList.Values)
                {
                    if (cal.Current.Value == AgentContactAction.Wrapup)
                        ++retCount;
                }
                return retCount;
            }
        }

        public bool IsQualified
        {
            get
            {
                return _IsQualified;
            }
            set
            {
                _IsQualified = value;
            }
        }

        public bool IsClosed
        {
            get
            {
                return _IsClosed;
            }
            set
            {
                _IsClosed = value;
            }
        }

        public bool IsTransferd
        {
            get
            {
                return _IsTransferd;
            }
            set
            {
                _IsTransferd = value;
            }
        }

        public bool IsOnHold
        {
            get
            {
                return _IsOnHold;
            }
            set
            {
                _IsOnHold = value;
            }
        }

        public bool IsIvrPositive
        {
            get
            {
                return _IsIvrPositive;
            }
            set
            {
                _IsIvrPositive = value;
            }
        }

        /// <summary>
        /// True as soon as any finished queue visit lasted longer than zero. An empty
        /// HistoryQueueList, or visits that all have zero duration, give false.
        /// </summary>
        public bool sWaitInQueue
        {
            get
            {
                bool retVal = false;
                // The loop stops at the first positive duration. Order does not change the result,
                // only how many entries are checked.
                for (int ndx = 0; ndx < HistoryQueueList.Count; ++ndx)
                {
                    if (HistoryQueueList[ndx].Duration > TimeSpan.Zero)
                    {
                        retVal = true;
                        break;
                    }
                }
                return retVal;
            }

        }

        private long _RecordingMarker;

        public long RecordingMarker
        {
            get
            {
                return _RecordingMarker;
            }
            set
            {
                _RecordingMarker = value;
            }
        }

        private Reaction _ClosingReaction;
        
        public Reaction ClosingReaction
        {
            get
            {
                return _ClosingReaction;
            }
            set
            {
                _ClosingReaction = value;
            }
        }

        /// <summary>
        /// Starts as an empty string.
        /// </summary>
        public string ClosingReactionValue
        {
            get
            {
                return _ClosingReactionValue;
            }
            set
            {
                _ClosingReactionValue = value;
            }
        }


        /// <summary>
        /// total time the contact spent in System
        /// </summary>
        public TimeSpan TimeContactStateSystemProcessing
        {
            // Adds up only finished SystemProcessing entries in History. Time in a
            // SystemProcessing state that is still the current entry is not included.
            get
            {
                TimeSpan ret;
                ret = TimeSpan.Zero;

                foreach (ItemDescription<ContactState> id in this.ContactStateList.History)
                {
                    if (id.Value == ContactState.SystemProcessing)
                        ret += id.Duration;
                }

                return ret;
            }
        }
        /// <summary>
        /// Time contact was in IVR
        /// </summary>
        public TimeSpan GetTimeIvr(bool useContactStates)
        {
            // Two sources can be chosen. With useContactStates, IVR and IVRSpeaking history
            // entries are added together, for example 20 s IVR plus 15 s IVRSpeaking gives 35 s.
            // Otherwise the duration of every finished IVR visit is added. Entries still current
            // are left out either way.
            TimeSpan ret = TimeSpan.Zero;

            if (useContactStates)
            {
                foreach (ItemDescription<ContactState> id in ContactStateList.History)
                {
                    switch (id.Value)
                    {
                        case ContactState.IVR:
                        case ContactState.IVRSpeaking:
                            ret += id.Duration;
                            break;
                        default:
                            break;
                    }
                }
            }
            else
            {
                foreach (ContactIvrInformation ivr in HistoryIvrList)
                    ret += ivr.Duration;
            }

            return ret;
        }

        /// <summary>
        /// Time contact was waiting in queue
        /// </summary>
        public TimeSpan GetTimeQueue(bool useContactStates)
        {
            // With useContactStates, only QueuedAllIdle history entries count. Otherwise every
            // entry in HistoryQueueList is added, whatever kind of queue time it was. The two
            // choices can therefore give different totals for the same contact.
            TimeSpan ret = TimeSpan.Zero;

            if (useContactStates)
            {
                foreach (ItemDescription<ContactState> id in ContactStateList.History)
                {
                    switch (id.Value)
                    {
                        case ContactState.QueuedAllIdle:
                            ret += id.Duration;
                            break;
                        default:
                            break;
                    }
                }
            }
            else
            {
                foreach (ContactQueueInformation que in this.HistoryQueueList)
                    ret += que.Duration;
            }
            return ret;
        }

        /// <summary>
        /// Interval the contact was connected
        /// </summary>
        public TimeSpan GetTimeOnline(bool useContactStates)
        {
            // With useContactStates, only Online history entries count. Otherwise Talking and Hold
            // actions are added across every finished agent list. For example, 3 min talking plus
            // 1 min hold gives 4 min.
            TimeSpan ret = TimeSpan.Zero;

            if (useContactStates)
            {
                foreach (ItemDescription<ContactState> id in ContactStateList.History)
                {
                    switch (id.Value)
                    {
                        case ContactState.Online:
                            ret += id.Duration;
                            break;
                        default:
                            break;
                    }
                }
            }
            else
            {
                // Durations are added per agent. If two agents talked on the contact at the same
                // time, both spans count, so this total can exceed the contact's wall-clock online
                // time.
                foreach (ContactAgentActionList agent in HistoryAgentList)
                {
                    foreach (ContactAgentActionItem item in agent.History)
                    {
                        switch (item.Value)
                        {
                            case AgentContactAction.Talking:
                                ret += item.Duration;
                                break;
                            case AgentContactAction.Hold:
                                ret += item.Duration;
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Interval the contact was in wrapup
        /// </summary>
        public TimeSpan GetTimeWrapup(bool useContactStates)
        {
            // With useContactStates, Wrapup history entries are added. Otherwise Wrapup actions
            // from every finished agent list are added, so each agent's wrap-up counts separately.
            // Agents still in CurrentAgentList are not included.
            TimeSpan ret = TimeSpan.Zero;

            if (useContactStates)
            {
                foreach (ItemDescription<ContactState> id in ContactStateList.History)
                {
                    switch (id.Value)
                    {
                        case ContactState.Wrapup:
                            ret += id.Duration;
                            break;
                        default:
                            break;
                    }
                }
            }
            else
            {
                foreach (ContactAgentActionList agent in HistoryAgentList)
                {
                    foreach (ContactAgentActionItem item in agent.History)
                    {
                        switch (item.Value)
                        {
                            case AgentContactAction.Wrapup:
                                ret += item.Duration;
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Interval the contact was in preview
        /// </summary>
        public TimeSpan GetTimePreview(bool useContactStates)
        {
            // With useContactStates, Preview history entries are added. Otherwise AgentPreview
            // actions from every finished agent list are added.
            TimeSpan ret = TimeSpan.Zero;

            if (useContactStates)
            {
                foreach (ItemDescription<ContactState> id in ContactStateList.History)
                {
                    switch (id.Value)
                    {
                        case ContactState.Preview:
                            ret += id.Duration;
                            break;
                        default:
                            break;
                    }
                }
            }
            else
            {
                foreach (ContactAgentActionList agent in HistoryAgentList)
                {
                    foreach (ContactAgentActionItem item in agent.History)
                    {
                        switch (item.Value)
                        {
                            case AgentContactAction.AgentPreview:
                                ret += item.Duration;
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            return ret;
        }


        /// <summary>
        /// Interval the contact was on hold
        /// </summary>
        public TimeSpan GetTimeOnHold(bool useContactStates)
        {
            // With useContactStates, this gives the same sum as GetTimeHold(). Otherwise it adds
            // Hold actions from the finished agent lists, which GetTimeOnline(false) also counts
            // within its online total.
            TimeSpan ret = TimeSpan.Zero;

            if (useContactStates)
            {
                foreach (ItemDescription<ContactState> id in ContactStateList.History)
                {
                    switch (id.Value)
                    {
                        case ContactState.OnHold:
                            ret += id.Duration;
                            break;
                        default:
                            break;
                    }
                }
            }
            else
            {
                foreach (ContactAgentActionList agent in HistoryAgentList)
                {
                    foreach (ContactAgentActionItem item in agent.History)
                    {
                        switch (item.Value)
                        {
                            case AgentContactAction.Hold:
                                ret += item.Duration;
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            return ret;
        }

        public TimeSpan TimeActive
        {
            get
            {
                return m_TimeActive;
            }
            set
            {
                m_TimeActive = value;
            }
        }

        /// <summary>
        /// Always uses the contact-state history, with the same result as GetTimeOnHold(true).
        /// </summary>
        public TimeSpan GetTimeHold()
        {
            TimeSpan retTime = TimeSpan.Zero;

            foreach (ItemDescription<ContactState> id in ContactStateList.History)
            {
                switch (id.Value)
                {
                    case ContactState.OnHold:
                        retTime += id.Duration;
                        break;
                    default:
                        break;
                }
            }

            return retTime;
        }

        /// <summary>
        /// Adds AgentDialing actions from HistoryAgentList only, so agents still in
        /// CurrentAgentList contribute nothing. With no agent history the result is TimeSpan.Zero.
        /// </summary>
        public TimeSpan TimeAgentDialing
        {
            get
            {
                TimeSpan ret = TimeSpan.Zero;
                foreach (ContactAgentActionList agent in HistoryAgentList)
                {
                    foreach (ContactAgentActionItem item in agent.History)
                    {
                        if (item.Value == AgentContactAction.AgentDialing)
                            ret += item.Duration;
                    }
                }
                return ret;
            }
        }


        /// <summary>
        /// Wall-clock span from the last Connected entry in the history (a call's offer or
        /// dialling), or from the first entry when there is none (a chat's or mail's offer), to the
        /// last Disconnected entry (its end), or to the current entry's start when the contact is
        /// disconnected right now. For example, offered at 10:00:00 and disconnected at 10:04:30
        /// gives 4 minutes 30 seconds.
        /// </summary>
        public TimeSpan TimeTotalContact
        {
            get
            {
                // The start defaults to the first history entry, or to the current entry when
                // History is empty. A later Connected entry in the loop replaces it, so the last
                // Connected entry wins.
                DateTime conn = ContactStateList.History.Count > 0 ? ContactStateList.History[0].StartTime : ContactStateList.Current.StartTime;
                // A default DateTime is DateTime.MinValue. If neither History nor the current
                // entry is Disconnected, that value is used in the subtraction below and the
                // result is negative.
                DateTime disc = new DateTime();

                // Total Time the Contact was connected
                foreach (ItemDescription<ContactState> id in ContactStateList.History)
                {
                    switch (id.Value)
                    {
                        case ContactState.Connected:
                            conn = id.StartTime;
                            break;
                        case ContactState.Disconnected:
                            disc = id.StartTime;
                            break;
                        default:
                            break;
                    }
                }
                // A current Disconnected state overrides any Disconnected entry found in History,
                // because it is the latest one.
                if (ContactStateList.Current.Value == ContactState.Disconnected)
                {
                    disc = ContactStateList.Current.StartTime;
                }

                // For example, with conn at 09:15:00 and disc at 09:17:10 the result is 2 minutes
                // 10 seconds.
                return disc.Subtract(conn);

            }
        }

        /// <summary>
        /// Passes the state change to the contact-state list and returns whatever that list
        /// reports.
        /// </summary>
        internal bool ValueChange(ContactState cs, DateTime timestamp, TimeSpan dur)
        {
            return ContactStateList.ValueChange(cs, timestamp, dur);
        }

        /// <summary>
        /// The Dictionary indexer throws KeyNotFoundException when agentId is not in
        /// CurrentAgentList, so the agent must be added there before its actions are recorded.
        /// </summary>
        internal bool ValueChange(string agentId, AgentContactAction aca, DateTime timestamp, TimeSpan dur)
        {
            return CurrentAgentList[agentId].ValueChange(aca, timestamp, dur);
        }

        #region _________Constructor______________________________

        /// <summary>
        /// 1000 milliseconds, so EnQueueTime reads one second until it is set.
        /// </summary>
        private TimeSpan c_EnQueueTime = new TimeSpan(0, 0, 0, 0, 1000);
        /// <summary>
        /// new DateTime() is DateTime.MinValue, the value ComStartTime returns until it is set.
        /// </summary>
        private DateTime _ComStartTime = new DateTime();
        private TimeSpan _ComDuration = TimeSpan.Zero; 
        private int m_ContactMsgSend;
        private int m_ContactMsgReceived;
        private TimeSpan m_WaitingTime;
        private string m_RelatedContactId;
        private string m_RebootedContactId;
        private bool m_HasRelated;
        private TimeSpan m_TimeActive;

        /// <summary>
        /// Builds every collection at once, so the list and map properties can be read straight
        /// after construction without null checks.
        /// </summary>
        public ContactDescription()
        {
            Constructor();
        }

        /// <summary>
        /// Assigns a fresh instance to each collection field. Calling it again replaces those
        /// collections and drops their contents. Flags, timers, the active-time map and IsRelatedTo
        /// are not reset.
        /// </summary>
        internal void Constructor()
        {
            m_Parameters = new ContactGlobalInformation();

            _ContactQualification = new ContactQualification();

            m_TopicList = new SortedList<string, db_Topic>();
            m_OverflowList = new List<db_Overflow>();

            m_HistoryIvrList = new List<ContactIvrInformation>();
            m_CurrentIvrList = new Dictionary<string, ContactIvrInformation>();

            m_HistoryQueueList = new List<ContactQueueInformation>();
            m_CurrentQueueList = new Dictionary<string, ContactQueueInformation>();

            m_HistoryAgentList = new List<ContactAgentActionList>();
            m_CurrentAgentList = new Dictionary<string, ContactAgentActionList>();

            m_CurrentConsultList = new List<ContactConsultItem>();
            m_CurrentReconnectList = new List<ContactReconnectItem>();

            m_HistoryConsultList = new List<ContactConsultItem>();
            m_HistoryReconnectList = new List<ContactReconnectItem>();

            // The state list is created empty, yet TimeTotalContact reads its Current entry, so a
            // state change must be recorded before that property is read.
            m_ContactStateList = new ListItems<ContactState>();            
        }

        #endregion
    }


    /// <summary>
    /// Live counters for one queue. Changing Waiting, OldestEnqueue, AgentInReady or AlertLevel
    /// sets the inherited Update flag. Every counter keeps a peak, which is the highest value seen,
    /// or the lowest for OldestEnqueue.
    /// </summary>
    [Serializable]
    [DispatcherSerializable(KeyName = "@@RealTime", Prefix = "RealTime")]
    public class QueueRealTime : SupervisionBaseClass
    {
        public QueueRealTime()
        {
            // DateTime.MaxValue converted to whole seconds is the largest second count a DateTime
            // can hold. Starting both fields there means OldestEnqueue and its peak begin above
            // any real value, so the first real value lowers the peak.
            this.m_OldestEnqueue = DateTime.MaxValue.Ticks / TimeSpan.TicksPerSecond;
            this.m_PeakOldestEnqueue = DateTime.MaxValue.Ticks / TimeSpan.TicksPerSecond;
        }

        #region Values
        /// <summary>
        /// The current values. Each has a peak field below that its setter pushes outward.
        /// </summary>
        private int m_Waiting;
        private long m_OldestEnqueue;
        private int m_AgentInReady;
        private int m_PeakWaiting;
        private long m_PeakOldestEnqueue;
        private int m_PeakAgentInReady;
        #endregion

        #region Fileds

        [DispatcherSerializableField]
        public int Waiting
        {
            get
            {
                return m_Waiting;
            }
            set
            {
                // Update is only set to true here, never cleared, so clearing it is up to code
                // outside this setter. Assigning the same value leaves the flag as it was.
                if (m_Waiting != value)
                {
                    this.Update = true;
                }
                m_Waiting = value;
                // The peak only rises. For example, setting 3, then 7, then 2 leaves m_Waiting at
                // 2 and m_PeakWaiting at 7 until PeakWaiting is read.
                if (m_PeakWaiting < value)
                {
                    m_PeakWaiting = value;
                }
            }
        }

        /// <summary>
        /// Unlike the other counters, its peak tracks the smallest value seen.
        /// </summary>
        [DispatcherSerializableField]
        public long OldestEnqueue
        {
            get
            {
                return m_OldestEnqueue;
            }
            set
            {
                if (m_OldestEnqueue != value)
                {
                    this.Update = true;
                }
                m_OldestEnqueue = value;
                // The comparison is reversed compared with the other setters. For example, values
                // 500 then 450 then 480 leave the peak at 450.
                if (m_PeakOldestEnqueue > value)
                {
                    m_PeakOldestEnqueue = value;
                }
            }
        }

        [DispatcherSerializableField]
        public int AgentInReady
        {
            get
            {
                return m_AgentInReady;
            }
            // Works the same way as Waiting: Update is raised on any change, and the peak is
            // raised only when the new value is higher.
            set
            {
                if (m_AgentInReady != value)
                {
                    this.Update = true;
                }
                m_AgentInReady = value;
                if (m_PeakAgentInReady < value)
                {
                    m_PeakAgentInReady = value;
                }
            }
        }

        #endregion 

        #region Alert level and custom fields
        /// <summary>
        /// Current alert level and ten custom numeric values. Each one is paired with a peak field
        /// below.
        /// </summary>
        private int m_AlertLevel;
        private int m_NumericCustom1;
        private int m_NumericCustom2;
        private int m_NumericCustom3;
        private int m_NumericCustom4;
        private int m_NumericCustom5;
        private int m_NumericCustom6;
        private int m_NumericCustom7;
        private int m_NumericCustom8;
        private int m_NumericCustom9;
        private int m_NumericCustom10;

        /// <summary>
        /// Peak partners of the fields above, all starting at 0. A counter that only ever holds
        /// negative values keeps a peak of 0 until its peak property is read and copies the current
        /// value.
        /// </summary>
        private int m_PeakAlertLevel;
        private int m_PeakNumericCustom1;
        private int m_PeakNumericCustom2;
        private int m_PeakNumericCustom3;
        private int m_PeakNumericCustom4;
        private int m_PeakNumericCustom5;
        private int m_PeakNumericCustom6;
        private int m_PeakNumericCustom7;
        private int m_PeakNumericCustom8;
        private int m_PeakNumericCustom9;
        private int m_PeakNumericCustom10;

        [DispatcherSerializableField]
        public int AlertLevel
        {
            get
            {
                return m_AlertLevel;
            }
            set
            {
                // Same pattern as Waiting: Update on change, and the peak raised when exceeded.
                if (m_AlertLevel != value)
                {
                    this.Update = true;
                }
                m_AlertLevel = value;

                if (m_PeakAlertLevel < value)
                {
                    m_PeakAlertLevel = value;
                }
            }
        }

        [DispatcherSerializableField]
        public int NumericCustom1
        {
            get
            {
                return m_NumericCustom1;
            }
            set
            {
                // Unlike the counters above, this setter stores the value and raises its peak
                // without touching the Update flag. The same holds for NumericCustom2 through
                // NumericCustom10.
                m_NumericCustom1 = value;

                // For example, setting 10 and then 4 leaves the peak at 10 until
                // PeakNumericCustom1 is read.
                if (m_PeakNumericCustom1 < value)
                {
                    m_PeakNumericCustom1 = value;
                }
            }
        }

        [DispatcherSerializableField]
        public int NumericCustom2
        {
            get
            {
                return m_NumericCustom2;
            }
            set
            {
                m_NumericCustom2 = value;

                if (m_PeakNumericCustom2 < value)
                {
                    m_PeakNumericCustom2 = value;
                }
            }
        }

        [DispatcherSerializableField]
        public int NumericCustom3
        {
            get
            {
                return m_NumericCustom3;
            }
            set
            {
                m_NumericCustom3 = value;

                if (m_PeakNumericCustom3 < value)
                {
                    m_PeakNumericCustom3 = value;
                }
            }
        }

        [DispatcherSerializableField]
        public int NumericCustom4
        {
            get
            {
                return m_NumericCustom4;
            }
            set
            {
                m_NumericCustom4 = value;

                if (m_PeakNumericCustom4 < value)
                {
                    m_PeakNumericCustom4 = value;
                }
            }
        }

        [DispatcherSerializableField]
        public int NumericCustom5
        {
            get
            {
                return m_NumericCustom5;
            }
            set
            {
                m_NumericCustom5 = value;

                if (m_PeakNumericCustom5 < value)
                {
                    m_PeakNumericCustom5 = value;
                }
            }
        }

        [DispatcherSerializableField]
        public int NumericCustom6
        {
            get
            {
                return m_NumericCustom6;
            }
            set
            {
                m_NumericCustom6 = value;

                if (m_PeakNumericCustom6 < value)
                {
                    m_PeakNumericCustom6 = value;
                }
            }
        }

        [DispatcherSerializableField]
        public int NumericCustom7
        {
            get
            {
                return m_NumericCustom7;
            }
            set
            {
                m_NumericCustom7 = value;

                if (m_PeakNumericCustom7 < value)
                {
                    m_PeakNumericCustom7 = value;
                }
            }
        }

        [DispatcherSerializableField]
        public int NumericCustom8
        {
            get
            {
                return m_NumericCustom8;
            }
            set
            {
                m_NumericCustom8 = value;

                if (m_PeakNumericCustom8 < value)
                {
                    m_PeakNumericCustom8 = value;
                }
            }
        }

        [DispatcherSerializableField]
        public int NumericCustom9
        {
            get
            {
                return m_NumericCustom9;
            }
            set
            {
                m_NumericCustom9 = value;

                if (m_PeakNumericCustom9 < value)
                {
                    m_PeakNumericCustom9 = value;
                }
            }
        }

        [DispatcherSerializableField]
        public int NumericCustom10
        {
            get
            {
                return m_NumericCustom10;
            }
            set
            {
                m_NumericCustom10 = value;

                if (m_PeakNumericCustom10 < value)
                {
                    m_PeakNumericCustom10 = value;
                }
            }
        }
        #endregion

        #region Peak Values

        /// <summary>
        /// Reading this has a side effect: it returns the peak collected since the last read, then
        /// resets the peak to the current Waiting value. Two reads in a row with no set in between
        /// return the stored peak first and the current value second.
        /// </summary>
        [DispatcherSerializableField(PeakValue = true)]
        public int PeakWaiting
        {
            get
            {
                int ret = m_PeakWaiting;

                // This reset starts the next window from the present level rather than from zero.
                // A queue that stays at 5 waiting therefore reports a peak of 5 in every window.
                m_PeakWaiting = m_Waiting;

                return ret;
            }
        }

        /// <summary>
        /// Returns the lowest OldestEnqueue seen since the last read, then resets the peak to the
        /// current value. Before any set, this returns the constructor's maximum-seconds starting
        /// value.
        /// </summary>
        [DispatcherSerializableField(PeakValue = true)]
        public long PeakOldestEnqueue
        {
            get
            {
                long ret = m_PeakOldestEnqueue;

                // After this reset, the next window's minimum can only be at or below the current
                // OldestEnqueue.
                m_PeakOldestEnqueue = m_OldestEnqueue;

                return ret;
            }
        }

        /// <summary>
        /// Same read-and-reset behaviour as PeakWaiting, applied to AgentInReady.
        /// </summary>
        [DispatcherSerializableField(PeakValue = true)]
        public int PeakAgentInReady
        {
            get
            {
                int ret = m_PeakAgentInReady;

                m_PeakAgentInReady = m_AgentInReady;

                return ret;
            }
        }

        /// <summary>
        /// Returns the highest alert level since the last read, then resets the peak to the current
        /// level.
        /// </summary>
        [DispatcherSerializableField(PeakValue = true)]
        public int PeakAlertLevel
        {
            get
            {
                int ret = m_PeakAlertLevel;

                m_PeakAlertLevel = m_AlertLevel;

                return ret;
            }
        }

        /// <summary>
        /// Read-and-reset peak of NumericCustom1. Each read closes one window, so only one consumer
        /// should read it.
        /// </summary>
        [DispatcherSerializableField(PeakValue = true)]
        public int PeakNumericCustom1
        {
            get
            {
                int ret = m_PeakNumericCustom1;

                m_PeakNumericCustom1 = m_NumericCustom1;

                return ret;
            }
        }

        /// <summary>
        /// Read-and-reset peak for NumericCustom2, following the same window rule.
        /// </summary>
        [DispatcherSerializableField(PeakValue = true)]
        public int PeakNumericCustom2
        {
            get
            {
                int ret = m_PeakNumericCustom2;

                m_PeakNumericCustom2 = m_NumericCustom2;

                return ret;
            }
        }

        /// <summary>
        /// Read-and-reset peak for NumericCustom3.
        /// </summary>
        [DispatcherSerializableField(PeakValue = true)]
        public int PeakNumericCustom3
        {
            get
            {
                int ret = m_PeakNumericCustom3;

                m_PeakNumericCustom3 = m_NumericCustom3;

                return ret;
            }
        }

        /// <summary>
        /// Read-and-reset peak for NumericCustom4.
        /// </summary>
        [DispatcherSerializableField(PeakValue = true)]
        public int PeakNumericCustom4
        {
            get
            {
                int ret = m_PeakNumericCustom4;

                m_PeakNumericCustom4 = m_NumericCustom4;

                return ret;
            }
        }

        /// <summary>
        /// Read-and-reset peak for NumericCustom5.
        /// </summary>
        [DispatcherSerializableField(PeakValue = true)]
        public int PeakNumericCustom5
        {
            get
            {
                int ret = m_PeakNumericCustom5;

                m_PeakNumericCustom5 = m_NumericCustom5;

                return ret;
            }
        }

        /// <summary>
        /// Read-and-reset peak for NumericCustom6.
        /// </summary>
        [DispatcherSerializableField(PeakValue = true)]
        public int PeakNumericCustom6
        {
            get
            {
                int ret = m_PeakNumericCustom6;

                m_PeakNumericCustom6 = m_NumericCustom6;

                return ret;
            }
        }

        /// <summary>
        /// Read-and-reset peak for NumericCustom7.
        /// </summary>
        [DispatcherSerializableField(PeakValue = true)]
        public int PeakNumericCustom7
        {
            get
            {
                int ret = m_PeakNumericCustom7;

                m_PeakNumericCustom7 = m_NumericCustom7;

                return ret;
            }
        }

        /// <summary>
        /// Read-and-reset peak for NumericCustom8.
        /// </summary>
        [DispatcherSerializableField(PeakValue = true)]
        public int PeakNumericCustom8
        {
            get
            {
                int ret = m_PeakNumericCustom8;

                m_PeakNumericCustom8 = m_NumericCustom8;

                return ret;
            }
        }

        /// <summary>
        /// Read-and-reset peak for NumericCustom9.
        /// </summary>
        [DispatcherSerializableField(PeakValue = true)]
        public int PeakNumericCustom9
        {
            get
            {
                int ret = m_PeakNumericCustom9;

                m_PeakNumericCustom9 = m_NumericCustom9;

                return ret;
            }
        }

        /// <summary>
        /// Read-and-reset peak for NumericCustom10. Like every other peak property here, it has a
        /// getter only, so a peak can only be raised through the matching setter or lowered by
        /// reading it.
        /// </summary>
        [DispatcherSerializableField(PeakValue = true)]
        public int PeakNumericCustom10
        {
            get
            {
                int ret = m_PeakNumericCustom10;

                m_PeakNumericCustom10 = m_NumericCustom10;

                return ret;
            }
        }

        #endregion

    }

}
