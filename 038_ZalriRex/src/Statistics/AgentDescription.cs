using System;
using System.Collections.Generic;
using ZalriRex.Admin;
using ZalriRex.Data;
using ZalriRex.Supervision;

namespace ZalriRex.Statistics
{
    /// <summary>
    /// The state machines' record of one agent: its parameters, its state and waiting timelines, the
    /// contacts it works on, its media availability, and the supervisor's history and production
    /// figures. [Serializable], as the state machine files hold it.
    /// </summary>
    [Serializable]
    public class AgentDescription
    {
        private AgentGlobalInformation m_Parameters = new AgentGlobalInformation();
        private ListAgentState m_AgentStateList = new ListAgentState();
        private ListAgentWaiting m_AgentWaitingList = new ListAgentWaiting();
        private SortedList<string, ContactDescription> m_CurrentContacts = new SortedList<string, ContactDescription>();
        private Dictionary<MediaType, AgentStateMediaItem> m_ContactTypeState = new Dictionary<MediaType, AgentStateMediaItem>();
        private List<string> m_MonitoringSup = new List<string>();
        private List<string> m_ListeningSup = new List<string>();
        private List<string> m_ViewingSup = new List<string>();
        private List<string> m_RecordingSup = new List<string>();

        /// <summary>
        /// A new agent has no state yet (its first state opens the timeline) and one media entry per
        /// media value but All, none available.
        /// </summary>
        public AgentDescription(string agentId)
        {
            m_Parameters.AgentId = agentId;
            foreach (MediaType media in Enum.GetValues(typeof(MediaType)))
            {
                if (media != MediaType.All && !m_ContactTypeState.ContainsKey(media))
                    m_ContactTypeState.Add(media, new AgentStateMediaItem(media));
            }
            SupervisionHistory = new AgentSupervisionHistory();
            Production = new Production();
            SoftphoneStats = new List<AgentSoftphoneNetworkInfo>();
            AgtCounterHelper = new BaseCounterHelper(m_Parameters);
            RealTime = new AgentRealTime(this);
        }

        public AgentGlobalInformation Parameters { get { return m_Parameters; } set { m_Parameters = value; } }
        public ListAgentState AgentStateList { get { return m_AgentStateList; } set { m_AgentStateList = value; } }
        public ListAgentWaiting AgentWaitingList { get { return m_AgentWaitingList; } set { m_AgentWaitingList = value; } }
        public SortedList<string, ContactDescription> CurrentContacts { get { return m_CurrentContacts; } }
        public Dictionary<MediaType, AgentStateMediaItem> ContactTypeState { get { return m_ContactTypeState; } }
        public long CurrentEventId { get; set; }
        public string CurrentWaitingId { get; set; }
        public string CurrentWaitingDescription { get; set; }
        public ConfigParameters.StateInfoDisplay DisplayPauseState { get; set; }
        public ConfigParameters.StateInfoDisplay DisplayWaitingState { get; set; }
        public bool DeleteAgent { get; set; }
        public Queue PersonnelQueue { get; set; }
        public AgentRealTime RealTime { get; private set; }
        public AgentSupervisionHistory SupervisionHistory { get; set; }
        public Production Production { get; set; }
        public BaseCounterHelper AgtCounterHelper { get; private set; }
        public DateTime LastPublished { get; set; }

        /// <summary>The reporting row id of the agent's last online voice action.</summary>
        public int LastOnlineAction { get; set; }
        public List<AgentSoftphoneNetworkInfo> SoftphoneStats { get; private set; }
        public int SoftphoneQualityLevel { get; set; }
        public int SoftphoneAvgInputBitRate { get; set; }
        public int SoftphoneAvgOutputBitRate { get; set; }
        public int SoftphoneAvgJitter { get; set; }
        public int SoftphoneMaxJitter { get; set; }
        public int SoftphoneAvgLoss { get; set; }
        public int SoftphoneMaxLoss { get; set; }

        /// <summary>
        /// Records a new state. The pause code is the data of a pause, the waiting code that of any
        /// other state. True when an entry went to the history.
        /// </summary>
        public bool AgentStateChange(AgentStates state, DateTime changeTime, TimeSpan timeZone, string pauseId, string waitingId)
        {
            return m_AgentStateList.ValueChange(state, changeTime, timeZone, (state == AgentStates.Pause ? pauseId : waitingId) ?? "");
        }

        public bool AgentWaitingChange(AgentWaitingAction action, DateTime changeTime, TimeSpan timeZone)
        {
            return m_AgentWaitingList.ValueChange(action, changeTime, timeZone, CurrentWaitingId ?? "");
        }

        public bool AddMonitoringSup(string supervisorId) { return AddSup(m_MonitoringSup, supervisorId); }
        public bool RemoveMonitoringSup(string supervisorId) { return m_MonitoringSup.Remove(supervisorId); }
        public bool AddListeningSup(string supervisorId) { return AddSup(m_ListeningSup, supervisorId); }
        public bool RemoveListeningSup(string supervisorId) { return m_ListeningSup.Remove(supervisorId); }
        public bool AddViewingSup(string supervisorId) { return AddSup(m_ViewingSup, supervisorId); }
        public bool RemoveViewingSup(string supervisorId) { return m_ViewingSup.Remove(supervisorId); }
        public bool AddRecordingSup(string supervisorId) { return AddSup(m_RecordingSup, supervisorId); }
        public bool RemoveRecordingSup(string supervisorId) { return m_RecordingSup.Remove(supervisorId); }

        /// <summary>The supervisors following the agent, by kind: monitoring, listening, viewing and recording.</summary>
        internal string[] Supervisors()
        {
            return new string[] { string.Join(",", m_MonitoringSup), string.Join(",", m_ListeningSup), string.Join(",", m_ViewingSup), string.Join(",", m_RecordingSup) };
        }

        private static bool AddSup(List<string> list, string supervisorId)
        {
            if (list.Contains(supervisorId))
                return false;
            list.Add(supervisorId);
            return true;
        }
    }

    /// <summary>
    /// The agent's parameters, published as the agent item's "@@Parameters", in the order of the
    /// supervision model Agent (Belnolia.Api.Supervision.Models, DataMember Order = position; 0 is
    /// the id), which the supervision add-ons read; Roles follows.
    /// </summary>
    [Serializable]
    [DispatcherSerializable(KeyName = "@@Parameters", Prefix = "Parameters")]
    public class AgentGlobalInformation : SupervisionBaseClass
    {
        private List<string> m_Teams = new List<string>();

        [DispatcherSerializableField] public string AgentId { get; set; }
        [DispatcherSerializableField] public string AgentAccount { get; set; }
        [DispatcherSerializableField] public string AgentFirstName { get; set; }
        [DispatcherSerializableField] public string AgentLastName { get; set; }
        [DispatcherSerializableField] public string SiteId { get; set; }
        [DispatcherSerializableField] public string ServerId { get; set; }
        [DispatcherSerializableField] public List<string> Teams { get { return m_Teams; } set { m_Teams = value; } }
        [DispatcherSerializableField] public string CurrentPauseId { get; set; }
        [DispatcherSerializableField] public string CurrentPauseDescription { get; set; }
        [DispatcherSerializableField] public string Group { get; set; }
        [DispatcherSerializableField] public bool Active { get; set; }
        [DispatcherSerializableField] public DateTime LastLoginTime { get { return LastLoginTimeUtc == DateTime.MinValue ? LastLoginTimeUtc : LastLoginTimeUtc + LastLoginTimeTimeZone; } }
        [DispatcherSerializableField] public DateTime LastLoginTimeUtc { get; set; }
        [DispatcherSerializableField] public string IpAddress { get; set; }
        [DispatcherSerializableField] public string Extenstion { get; set; }
        [DispatcherSerializableField] public string SupGroup { get; set; }
        public UserRoles UserRoles { get; set; }
        [DispatcherSerializableField] public int Roles { get { return (int)UserRoles; } }
        public TimeSpan LastLoginTimeTimeZone { get; set; }
    }

    /// <summary>
    /// The agent's state now, published as the agent item's "@@RealTime" in the order of the model
    /// AgentRealTime: the state (number, name, since when in UTC), each media's state and
    /// availability, the pause code (9), the contacts it works on, its personal queue, the custom
    /// figures and the supervisors following it. What the supervisor does not count (the targeted
    /// callbacks) goes empty. The pause text, waiting code and the lists of contacts and supervisors
    /// follow.
    /// </summary>
    [Serializable]
    [DispatcherSerializable(KeyName = "@@RealTime", Prefix = "RealTime")]
    public class AgentRealTime : SupervisionBaseClass
    {
        private readonly AgentDescription m_Agent;

        public AgentRealTime(AgentDescription agent)
        {
            m_Agent = agent;
        }

        [DispatcherSerializableField] public int StateId { get { return (int)m_Agent.AgentStateList.Current.Value; } }
        [DispatcherSerializableField] public string State { get { return m_Agent.AgentStateList.Current.Value.ToString(); } }
        [DispatcherSerializableField] public DateTime StateStart { get { return m_Agent.AgentStateList.Current.StartTime; } }
        [DispatcherSerializableField] public string VoiceState { get { return m_Agent.ContactTypeState[MediaType.Voice].AgentMediaState.ToString(); } }
        [DispatcherSerializableField] public bool VoiceAvailable { get { return m_Agent.ContactTypeState[MediaType.Voice].Available; } }
        [DispatcherSerializableField] public string ChatState { get { return m_Agent.ContactTypeState[MediaType.Chat].AgentMediaState.ToString(); } }
        [DispatcherSerializableField] public bool ChatAvailable { get { return m_Agent.ContactTypeState[MediaType.Chat].Available; } }
        [DispatcherSerializableField] public string EmailState { get { return m_Agent.ContactTypeState[MediaType.Mail].AgentMediaState.ToString(); } }
        [DispatcherSerializableField] public bool EmailAvailable { get { return m_Agent.ContactTypeState[MediaType.Mail].Available; } }
        [DispatcherSerializableField] public string PauseId { get { return m_Agent.Parameters.CurrentPauseId; } }
        [DispatcherSerializableField] public string ActiveContactInfo { get { return string.Join(",", m_Agent.CurrentContacts.Keys); } }
        [DispatcherSerializableField] public int PerQueWaiting { get { return m_Agent.PersonnelQueue == null ? 0 : m_Agent.PersonnelQueue.RealTime.Waiting; } }
        [DispatcherSerializableField] public int PerQueAbandoned { get { return m_Agent.PersonnelQueue == null ? 0 : m_Agent.PersonnelQueue.History.Abandoned; } }
        [DispatcherSerializableField] public int PerQueProcessed { get { return m_Agent.PersonnelQueue == null ? 0 : m_Agent.PersonnelQueue.History.Processed; } }
        [DispatcherSerializableField] public int PerQueEnQueue { get { return m_Agent.PersonnelQueue == null ? 0 : m_Agent.PersonnelQueue.History.Received; } }
        [DispatcherSerializableField] public int AlertLevel { get; set; }
        [DispatcherSerializableField] public int NumericCustom1 { get; set; }
        [DispatcherSerializableField] public int NumericCustom2 { get; set; }
        [DispatcherSerializableField] public int NumericCustom3 { get; set; }
        [DispatcherSerializableField] public int NumericCustom4 { get; set; }
        [DispatcherSerializableField] public int NumericCustom5 { get; set; }
        [DispatcherSerializableField] public int NumericCustom6 { get; set; }
        [DispatcherSerializableField] public int NumericCustom7 { get; set; }
        [DispatcherSerializableField] public int NumericCustom8 { get; set; }
        [DispatcherSerializableField] public int NumericCustom9 { get; set; }
        [DispatcherSerializableField] public int NumericCustom10 { get; set; }
        [DispatcherSerializableField] public string MonitoringSupervisors { get { return m_Agent.Supervisors()[0]; } }
        [DispatcherSerializableField] public string RecordingSupervisors { get { return m_Agent.Supervisors()[3]; } }
        [DispatcherSerializableField] public bool IsRecording { get { return m_Agent.Supervisors()[3].Length > 0; } }
        [DispatcherSerializableField] public string ViewingSupervisors { get { return m_Agent.Supervisors()[2]; } }
        [DispatcherSerializableField] public string ListeningSupervisors { get { return m_Agent.Supervisors()[1]; } }
        [DispatcherSerializableField] public string ActiveTargetedCallbacks { get { return null; } }
        [DispatcherSerializableField] public string PauseDescription { get { return m_Agent.Parameters.CurrentPauseDescription; } }
        [DispatcherSerializableField] public string WaitingId { get { return m_Agent.CurrentWaitingId; } }
        [DispatcherSerializableField] public List<string> Contacts { get { return new List<string>(m_Agent.CurrentContacts.Keys); } }
        [DispatcherSerializableField] public List<string> Supervisors { get { return new List<string>(m_Agent.Supervisors()); } }
    }

    /// <summary>
    /// The agent's handled contacts and messages since the last reset, published as the agent item's
    /// "@@History" in the order of the model AgentHistory. The supervisor counts the handled
    /// contacts and messages; the counts and times by state (undefined, pause, ..., alerting) it does
    /// not keep go empty.
    /// </summary>
    [Serializable]
    [DispatcherSerializable(KeyName = "@@History", Prefix = "History")]
    public class AgentSupervisionHistory : SupervisionBaseClass
    {
        [DispatcherSerializableField] public string Undefined { get { return null; } }
        [DispatcherSerializableField] public string Pause { get { return null; } }
        [DispatcherSerializableField] public string Off { get { return null; } }
        [DispatcherSerializableField] public string Waiting { get { return null; } }
        [DispatcherSerializableField] public string Wrapup { get { return null; } }
        [DispatcherSerializableField] public string WrapupInbound { get { return null; } }
        [DispatcherSerializableField] public string WrapupOutbound { get { return null; } }
        [DispatcherSerializableField] public string WrapupEMail { get { return null; } }
        [DispatcherSerializableField] public string WrapupChat { get { return null; } }
        [DispatcherSerializableField] public string Online { get { return null; } }
        [DispatcherSerializableField] public string HandlingInbound { get { return null; } }
        [DispatcherSerializableField] public string HandlingOutbound { get { return null; } }
        [DispatcherSerializableField] public string HandlingEMail { get { return null; } }
        [DispatcherSerializableField] public string HandlingChat { get { return null; } }
        [DispatcherSerializableField] public int ContactHandled { get; set; }
        [DispatcherSerializableField] public int ContactInboundHandled { get; set; }
        [DispatcherSerializableField] public int ContactOutboundHandled { get; set; }
        [DispatcherSerializableField] public int ContactEMailHandled { get; set; }
        [DispatcherSerializableField] public int ContactChatHandled { get; set; }
        [DispatcherSerializableField] public int ContactMsgSend { get; set; }
        [DispatcherSerializableField] public int ContactMsgReceived { get; set; }
        [DispatcherSerializableField] public string UndefinedTime { get { return null; } }
        [DispatcherSerializableField] public string PauseTime { get { return null; } }
        [DispatcherSerializableField] public string OffTime { get { return null; } }
        [DispatcherSerializableField] public string WaitingTime { get { return null; } }
        [DispatcherSerializableField] public string WrapupStateTime { get { return null; } }
        [DispatcherSerializableField] public string WrapupInboundTime { get { return null; } }
        [DispatcherSerializableField] public string WrapupOutboundTime { get { return null; } }
        [DispatcherSerializableField] public string WrapupEMailTime { get { return null; } }
        [DispatcherSerializableField] public string WrapupChatTime { get { return null; } }
        [DispatcherSerializableField] public string OnlineTime { get { return null; } }
        [DispatcherSerializableField] public string HandlingInboundTime { get { return null; } }
        [DispatcherSerializableField] public string HandlingOutboundTime { get { return null; } }
        [DispatcherSerializableField] public string HandlingEMailTime { get { return null; } }
        [DispatcherSerializableField] public string HandlingChatTime { get { return null; } }
        [DispatcherSerializableField] public TimeSpan ContactHandledTime { get; set; }
        [DispatcherSerializableField] public TimeSpan ContactInboundHandledTime { get; set; }
        [DispatcherSerializableField] public TimeSpan ContactOutboundHandledTime { get; set; }
        [DispatcherSerializableField] public TimeSpan ContactEMailHandledTime { get; set; }
        [DispatcherSerializableField] public TimeSpan ContactChatHandledTime { get; set; }
        [DispatcherSerializableField] public string Preview { get { return null; } }
        [DispatcherSerializableField] public string PreviewTime { get { return null; } }
        [DispatcherSerializableField] public string Alerting { get { return null; } }
        [DispatcherSerializableField] public string AlertingTime { get { return null; } }
    }

    /// <summary>
    /// The agent's availability and state on one media.
    /// </summary>
    [Serializable]
    public class AgentStateMediaItem
    {
        public AgentStateMediaItem(MediaType contactType)
        {
            ContactType = contactType;
        }

        public MediaType ContactType { get; private set; }
        public bool Available { get; set; }
        public AgentStates AgentMediaState { get; set; }
    }

    /// <summary>
    /// Reports the agent's readiness to the teams it belongs to: the supervisor keeps the number of
    /// ready agents of each team (TeamRealTime.AgentInReady) through the callback. An agent counts in
    /// a team while it is ready on at least one media.
    /// </summary>
    [Serializable]
    public class BaseCounterHelper
    {
        private readonly AgentGlobalInformation m_Agent;
        private readonly List<MediaType> m_ReadyMedia = new List<MediaType>();

        public BaseCounterHelper(AgentGlobalInformation agent)
        {
            m_Agent = agent;
        }

        public void SetReadyState(AdminAccess admin, MediaType media, bool ready, ReadyCounterImpactedDelegate counterImpactDelegate)
        {
            bool wasReady = m_ReadyMedia.Count > 0;
            if (ready && !m_ReadyMedia.Contains(media))
                m_ReadyMedia.Add(media);
            else if (!ready)
                m_ReadyMedia.Remove(media);
            if (wasReady != (m_ReadyMedia.Count > 0))
            {
                foreach (string teamId in m_Agent.Teams)
                    counterImpactDelegate(DispatcherRefreshItem.Teams, teamId, ready ? 1 : -1);
            }
        }

        public void SetTeamState(AdminAccess admin, string teamId, bool member, ReadyCounterImpactedDelegate counterImpactDelegate)
        {
            if (m_ReadyMedia.Count > 0)
                counterImpactDelegate(DispatcherRefreshItem.Teams, teamId, member ? 1 : -1);
        }
    }

    public delegate void ReadyCounterImpactedDelegate(DispatcherRefreshItem refreshItem, string id, int valueToSum);
}
