using System;
using ZalriRex.Data;

namespace ZalriRex.Statistics
{
    /// <summary>
    /// One agent's part in a contact: its role and the timeline of its actions on the contact.
    /// </summary>
    [Serializable]
    public class ContactAgentActionList : ListItems<ContactAgentActionItem, AgentContactAction>
    {
        public string AgentId { get; set; }
        public string TeamId { get; set; }
        public AgentContactRole Role { get; set; }
        /// <summary>True once the agent was connected to the contact.</summary>
        public bool Connected { get; set; }
        public bool ScriptPopup { get; set; }
        public string ScriptId { get; set; }

        /// <summary>
        /// As ListItems: the first action opens the timeline; a new action closes the current one,
        /// with its duration, into the history and returns true.
        /// </summary>
        public override bool ValueChange(AgentContactAction newValue, DateTime changeTime, TimeSpan timeZone)
        {
            if (m_Current == null)
            {
                m_Current = new ContactAgentActionItem(newValue, changeTime, TimeSpan.Zero, timeZone, TimeSpan.Zero);
                TimeLineDuration = new Duration(changeTime);
                return false;
            }
            if (m_Current.Value.Equals(newValue))
            {
                return false;
            }
            m_Previous = m_Current;
            m_Current = new ContactAgentActionItem(newValue, changeTime, TimeSpan.Zero, timeZone, TimeSpan.Zero);
            m_Previous.Duration = TimeLineDuration.Add(changeTime);
            History.Add(m_Previous);
            return true;
        }
    }

    /// <summary>
    /// The properties an IVR step collected, each a point item of the history.
    /// </summary>
    [Serializable]
    public class ContactIvrInfoList : ListItems<ContactIvrInfoItem, string>
    {
        public bool ValueChange(ContactIvrInfoItem item)
        {
            History.Add(item);
            return true;
        }
    }

    /// <summary>
    /// What the state machines know of a contact from its events.
    /// </summary>
    [Serializable]
    public class ContactGlobalInformation
    {
        public string ContactId { get; set; } = "";
        public string ThreadId { get; set; } = "";
        public MediaType ContactType { get; set; }
        public ContactDirection ContactDirection { get; set; }
        public ContactExternalTypes ContactExternalType { get; set; }
        public string ActivityId { get; set; } = "";
        public string CampaignId { get; set; } = "";
        public string Originator { get; set; } = "";
        public string Destination { get; set; } = "";
        public string Subject { get; set; } = "";
        public string UUI { get; set; } = "";
        public string AssData { get; set; } = "";
        public string ServerId { get; set; } = "";
        public string SiteId { get; set; } = "";
        public string RecordingId { get; set; } = "";
        public string LastRecordingSuffix { get; set; } = "";
        public string LastResourceId { get; set; } = "";
        public bool RecordingForbidden { get; set; }
        public string ScreenRecording { get; set; } = "";
        public string CustomerId { get; set; } = "";
        public string ContactListId { get; set; } = "";
        public string Memo { get; set; } = "";
        public OutboundMode DialingMode { get; set; }
        public bool LockedDialing { get; set; }
        public int DialReason { get; set; }
        /// <summary>An outbound contact the dialer placed on its own (predictive or power).</summary>
        public bool IsAutomatedDialing { get { return DialingMode == OutboundMode.Predictive || DialingMode == OutboundMode.Power; } }
        public int DisconnectReasons { get; set; }
        public DisconnectParty DisconnectParty { get; set; }
        public MappedReason MappedReason { get; set; }
        public int LastAgentActionId { get; set; }
        public int LastAgentDialingActionId { get; set; }
        public string DialerActionTriggerName { get; set; } = "";
        public int DialerAction { get; set; }
        public string DialerActionActivityChange { get; set; } = "";
        public DateTime DialerActionTime { get; set; }
    }
}
