using System;

namespace ZalriRex.Data
{
    // The rows the reporting state machine writes to the reporting database, one table per class
    // (ReportingDatabase). Times are UTC with their time zone in minutes, durations in seconds, and
    // LastEventId the events database id of the event that closed the row.

    /// <summary>A contact: the fields every media shares.</summary>
    [Serializable]
    public class db_Contact
    {
        public string Id { get; set; }
        public string ThreadId { get; set; }
        public string SiteId { get; set; }
        public string ServerId { get; set; }
        public int ContactTypeId { get; set; }
        public int ContactStateId { get; set; }
        public DateTime DateTimeValue { get; set; }
        public string DateTimeString { get; set; }
        public int TimeZone { get; set; }
        public int Duration { get; set; }
        public string ActivityId { get; set; }
        public string CampaignId { get; set; }
        public string Originator { get; set; }
        public string Destination { get; set; }
        public string AssData { get; set; }
        public string ContactListId { get; set; }
        public string CustomerId { get; set; }
        public long RecordingMarker { get; set; }
        public string RecordingId { get; set; }
        public string LastRecordingSuffix { get; set; }
        public string LastResourceId { get; set; }
        public bool RecordingForbidden { get; set; }
        public bool KeepRecording { get; set; }
        public string ScreenRecording { get; set; }
        /// <summary>Milliseconds.</summary>
        public int SetupDuration { get; set; }
        /// <summary>Milliseconds.</summary>
        public int ComDuration { get; set; }
        public int IvrTime { get; set; }
        public int QueueTime { get; set; }
        public int OnlineTime { get; set; }
        public int WrapUpTime { get; set; }
        public int OnHoldTime { get; set; }
        public int ActiveTime { get; set; }
        public int PreviewTime { get; set; }
        public bool RespectingSLATime { get; set; }
        public int EndReason { get; set; }
        public int LastAgentActionId { get; set; }
        public string Memo { get; set; }
        public int DialerAction { get; set; }
        public string DialerActivityChange { get; set; }
        public DateTime DialerActionTime { get; set; }
        public bool Argued { get; set; }
        public int Positive { get; set; }
        public string ContactQualificationId { get; set; }
        public string QualOriginatorId { get; set; }
        public int QualOriginatorTypeId { get; set; }
        public string OrigContactQualificationId { get; set; }
        public string OrigQualOriginatorId { get; set; }
        public int OrigQualOriginatorTypeId { get; set; }
        public string RelationContactId { get; set; }
        public string RelationOriginatorId { get; set; }
        public int RelationOriginatorTypeId { get; set; }
        public int RelationTypeId { get; set; }
    }

    [Serializable]
    public class db_VoiceContact : db_Contact
    {
        public int DialingModeId { get; set; }
        public bool LockedDialing { get; set; }
        public int DialReasonId { get; set; }
        public string Uui { get; set; }
        public int DisconnectPartyId { get; set; }
        public long LastEventId { get; set; }
    }

    [Serializable]
    public class db_EMailContact : db_Contact
    {
    }

    [Serializable]
    public class db_ChatContact : db_Contact
    {
        public string Uui { get; set; }
        public int MsgReceived { get; set; }
        public int MsgSend { get; set; }
        public int DisconnectPartyId { get; set; }
    }

    [Serializable]
    public class db_ContactUserData
    {
        public string Id { get; set; }
        public string Memo { get; set; }
    }

    /// <summary>A state (IsState) or a contact action of an agent, with its duration.</summary>
    [Serializable]
    public class db_Agent
    {
        public db_Agent(string siteId, string serverId, string contactId, DateTime dateTimeValue, TimeSpan timeZone, string agentId, int stateId, int actionId, int stateDuration, int actionDuration, bool isState, string data, string teamId, long lastEventId)
        {
            SiteId = siteId; ServerId = serverId; ContactId = contactId; DateTimeValue = dateTimeValue; TimeZone = (int)timeZone.TotalMinutes;
            AgentId = agentId; StateId = stateId; ActionId = actionId; StateDuration = stateDuration; ActionDuration = actionDuration;
            IsState = isState; Data = data; TeamId = teamId; LastEventId = lastEventId;
        }

        public string SiteId { get; set; }
        public string ServerId { get; set; }
        public string ContactId { get; set; }
        public DateTime DateTimeValue { get; set; }
        public int TimeZone { get; set; }
        public string AgentId { get; set; }
        public int StateId { get; set; }
        public int ActionId { get; set; }
        public int StateDuration { get; set; }
        public int ActionDuration { get; set; }
        public bool IsState { get; set; }
        public string Data { get; set; }
        public string TeamId { get; set; }
        public string Extension { get; set; }
        public long LastEventId { get; set; }
    }

    /// <summary>An action of an agent on a contact, or a waiting period (Busy), with its media.</summary>
    [Serializable]
    public class db_AgentActions
    {
        public db_AgentActions(string siteId, string serverId, string contactId, DateTime dateTimeValue, TimeSpan timeZone, string agentId, int actionId, int duration, string teamId, long lastEventId)
        {
            SiteId = siteId; ServerId = serverId; ContactId = contactId; DateTimeValue = dateTimeValue; TimeZone = (int)timeZone.TotalMinutes;
            AgentId = agentId; ActionId = actionId; Duration = duration; TeamId = teamId; LastEventId = lastEventId;
        }

        public string SiteId { get; set; }
        public string ServerId { get; set; }
        public string ContactId { get; set; }
        public DateTime DateTimeValue { get; set; }
        public int TimeZone { get; set; }
        public string AgentId { get; set; }
        public int ActionId { get; set; }
        public int Duration { get; set; }
        public string TeamId { get; set; }
        public bool Voice { get; set; }
        public bool Chat { get; set; }
        public bool Mail { get; set; }
        public string Extension { get; set; }
        public long LastEventId { get; set; }
    }

    /// <summary>A state of an agent (AgentStates), with its duration and its pause code.</summary>
    [Serializable]
    public class db_AgentStates
    {
        public db_AgentStates(string siteId, string serverId, DateTime dateTimeValue, TimeSpan timeZone, string agentId, int stateId, int duration, string data, long lastEventId)
        {
            SiteId = siteId; ServerId = serverId; DateTimeValue = dateTimeValue; TimeZone = (int)timeZone.TotalMinutes;
            AgentId = agentId; StateId = stateId; Duration = duration; Data = data; LastEventId = lastEventId;
        }

        public string SiteId { get; set; }
        public string ServerId { get; set; }
        public DateTime DateTimeValue { get; set; }
        public int TimeZone { get; set; }
        public string AgentId { get; set; }
        public int StateId { get; set; }
        public int Duration { get; set; }
        public string Data { get; set; }
        public string Extension { get; set; }
        public long LastEventId { get; set; }
    }

    [Serializable]
    public class db_SoftphoneStats
    {
        public db_SoftphoneStats(string siteId, string serverId, string contactId, DateTime dateTimeValue, TimeSpan timeZone, string agentId, int agentActionId, string sessionId, int qualityLevel, int avgInputBitRate, int avgOutputBitRate, int avgJitter, int avgLoss, int maxJitter, int maxLoss)
        {
            SiteId = siteId; ServerId = serverId; ContactId = contactId; DateTimeValue = dateTimeValue; TimeZone = (int)timeZone.TotalMinutes;
            AgentId = agentId; AgentActionId = agentActionId; SessionId = sessionId; QualityLevel = qualityLevel; AvgInputBitRate = avgInputBitRate;
            AvgOutputBitRate = avgOutputBitRate; AvgJitter = avgJitter; AvgLoss = avgLoss; MaxJitter = maxJitter; MaxLoss = maxLoss;
        }

        public string SiteId { get; set; }
        public string ServerId { get; set; }
        public string ContactId { get; set; }
        public DateTime DateTimeValue { get; set; }
        public int TimeZone { get; set; }
        public string AgentId { get; set; }
        public int AgentActionId { get; set; }
        public string SessionId { get; set; }
        public int QualityLevel { get; set; }
        public int AvgInputBitRate { get; set; }
        public int AvgOutputBitRate { get; set; }
        public int AvgJitter { get; set; }
        public int AvgLoss { get; set; }
        public int MaxJitter { get; set; }
        public int MaxLoss { get; set; }
    }

    /// <summary>A stay of a contact in a queue.</summary>
    [Serializable]
    public class db_Queue
    {
        public string ContactId { get; set; }
        public string QueueId { get; set; }
        public int QueueTypeId { get; set; }
        public DateTime DateTimeValue { get; set; }
        public string DateTimeString { get; set; }
        public int TimeZone { get; set; }
        public int Duration { get; set; }
        public int Reason { get; set; }
        public int Sequence { get; set; }
        public bool Abandoned { get; set; }
        public bool RespectingSLATime { get; set; }
        public int MsgReceived { get; set; }
        public int MsgSend { get; set; }
    }

    /// <summary>An IVR step of a contact.</summary>
    [Serializable]
    public class db_IVR
    {
        public string ContactId { get; set; }
        public string IvrId { get; set; }
        public int IvrTypeId { get; set; }
        public DateTime DateTimeValue { get; set; }
        public string DateTimeString { get; set; }
        public int TimeZone { get; set; }
        public int Duration { get; set; }
        public int EndState { get; set; }
        public int MsgReceived { get; set; }
        public int MsgSend { get; set; }
    }

    /// <summary>A property an IVR step collected; IvrId is the id of its IVR row.</summary>
    [Serializable]
    public class db_IvrInfo
    {
        public int IvrId { get; set; }
        public string Property { get; set; }
        public string ValueField { get; set; }
        public DateTime DateTimeValue { get; set; }
        public string DateTimeString { get; set; }
        public int TimeZone { get; set; }
        public int Duration { get; set; }
    }

    [Serializable]
    public class db_Consult
    {
        public string ContactId { get; set; }
        public DateTime DateTimeValue { get; set; }
        public string DateTimeString { get; set; }
        public int TimeZone { get; set; }
        public string Originator { get; set; }
        public string Destination { get; set; }
        public bool Connected { get; set; }
        public bool Transfered { get; set; }
        public bool IsForward { get; set; }
        public int DiallingDuration { get; set; }
        public int ConsultDuration { get; set; }
        public int ConferenceDuration { get; set; }
        public string RecordingId { get; set; }
        public int FirstConsultedAgentAction { get; set; }
    }

    [Serializable]
    public class db_Reconnect
    {
        public string ContactId { get; set; }
        public DateTime DateTimeValue { get; set; }
        public string DateTimeString { get; set; }
        public int TimeZone { get; set; }
        public string Originator { get; set; }
        public string Destination { get; set; }
        public string RecordingId { get; set; }
        public string LastRecordingSuffix { get; set; }
        public int EndReason { get; set; }
    }

    /// <summary>A topic (or qualification) given to a contact.</summary>
    [Serializable]
    public class db_Topic
    {
        public db_Topic(string contactId, TopicDataType topic, int originatorType, string originatorId)
        {
            ContactId = contactId; TopicId = topic.TopicId; Topic = topic.Topic; Comment = topic.Comment; Logic = topic.Logic;
            Quantity = topic.Quantity; MoneyValue = topic.MoneyValue; MoneySymbol = topic.MoneySymbol; LanguageId = topic.LanguageId;
            Positive = topic.Positive; Argued = topic.Argued; IsContactQualification = topic.IsContactQualification;
            OriginatorTypeId = originatorType; OriginatorId = originatorId;
        }

        public string ContactId { get; set; }
        public string TopicId { get; set; }
        public string Topic { get; set; }
        public string Comment { get; set; }
        public bool Logic { get; set; }
        public double Quantity { get; set; }
        public decimal MoneyValue { get; set; }
        public string MoneySymbol { get; set; }
        public string LanguageId { get; set; }
        public int Positive { get; set; }
        public bool Argued { get; set; }
        public bool IsContactQualification { get; set; }
        public int OriginatorTypeId { get; set; }
        public string OriginatorId { get; set; }
        /// <summary>Kept in memory only: saved, and the row id.</summary>
        public bool sysIsSaved;
        public int sysIdentity = -1;
    }

    /// <summary>An overflow (or the closing) of a contact.</summary>
    [Serializable]
    public class db_Overflow
    {
        public db_Overflow(string contactId, DateTime dateTimeValue, TimeSpan timeZone, int originatorTypeId, string originatorId, int conditionId, string conditionValue, int reactionId, string reactionValue)
        {
            ContactId = contactId; DateTimeValue = dateTimeValue; TimeZone = (int)timeZone.TotalMinutes; OriginatorTypeId = originatorTypeId;
            OriginatorId = originatorId; ConditionId = conditionId; ConditionValue = conditionValue; ReactionId = reactionId; ReactionValue = reactionValue;
        }

        public string ContactId { get; set; }
        public DateTime DateTimeValue { get; set; }
        public int TimeZone { get; set; }
        public int OriginatorTypeId { get; set; }
        public string OriginatorId { get; set; }
        public int ConditionId { get; set; }
        public string ConditionValue { get; set; }
        public int ReactionId { get; set; }
        public string ReactionValue { get; set; }
        /// <summary>Kept in memory only.</summary>
        public bool sysIsSaved;
    }

    [Serializable]
    public class db_LogEvent
    {
        public db_LogEvent(DateTime dateTimeValue, TimeSpan timeZone, string userId, string id, string category, int type, string message)
        {
            DateTimeValue = dateTimeValue; TimeZone = (int)timeZone.TotalMinutes; UserId = userId; LogId = id; Category = category; Type = type; Message = message;
        }

        public DateTime DateTimeValue { get; set; }
        public int TimeZone { get; set; }
        public string UserId { get; set; }
        /// <summary>The log event's id (column LogId: the historical supervision reads [LogEvent] by it).</summary>
        public string LogId { get; set; }
        public string Category { get; set; }
        public int Type { get; set; }
        public string Message { get; set; }
    }

    [Serializable]
    public class db_RecordingEvent
    {
        public db_RecordingEvent(DateTime dateTimeValue, TimeSpan timeZone, string userId, string contactId, string recordingId, int type)
        {
            DateTimeValue = dateTimeValue; TimeZone = (int)timeZone.TotalMinutes; UserId = userId; ContactId = contactId; RecordingId = recordingId; Type = type;
        }

        public DateTime DateTimeValue { get; set; }
        public int TimeZone { get; set; }
        public string UserId { get; set; }
        public string ContactId { get; set; }
        public string RecordingId { get; set; }
        public int Type { get; set; }
    }

    /// <summary>A transcription: Status 0 started, -1 failed (Message), 1 completed (the results).</summary>
    [Serializable]
    public class db_Transcription
    {
        public db_Transcription(DateTime dateTimeValue, TimeSpan timeZone, string id, string requestor, string contactId, string recordingId, string ruleSet, int status,
            string transcription, string transcriptionDetails, string transcriptionScore, string transcriptionFollowUp, string transcriptionSummary, string transcriptionTags, string message)
        {
            DateTimeValue = dateTimeValue; TimeZone = (int)timeZone.TotalMinutes; Id = id; Requestor = requestor; ContactId = contactId; RecordingId = recordingId;
            RuleSet = ruleSet; Status = status; Transcription = transcription; TranscriptionDetails = transcriptionDetails; TranscriptionScore = transcriptionScore;
            TranscriptionFollowUp = transcriptionFollowUp; TranscriptionSummary = transcriptionSummary; TranscriptionTags = transcriptionTags; Message = message;
        }

        public DateTime DateTimeValue { get; set; }
        public int TimeZone { get; set; }
        public string Id { get; set; }
        public string Requestor { get; set; }
        public string ContactId { get; set; }
        public string RecordingId { get; set; }
        public string RuleSet { get; set; }
        public int Status { get; set; }
        public DateTime UpdateDateTime { get; set; }
        public string Transcription { get; set; }
        public string TranscriptionDetails { get; set; }
        public string TranscriptionScore { get; set; }
        public string TranscriptionFollowUp { get; set; }
        public string TranscriptionSummary { get; set; }
        public string TranscriptionTags { get; set; }
        public string Message { get; set; }
    }
}
