using System;
using System.Collections.Generic;
using ZalriRex.Diagnostics;
using ZalriRex.Data;
using ZalriRex.Configuration;
using ZalriRex.DispatcherEvents;
using ZalriRex.StateMachine;
using ZalriRex.TraceMachine;
using ZalriRex.BusinessControl;
using ZalriRex.Reporting;
using ZalriRex.Localization;
using Db = ZalriRex.Data.DataDb;
using ZalriRex.CRM.DataBase;


namespace ZalriRex.Statistics
{
    /// <summary>
    /// Contact reconnect item
    /// </summary>
    [Serializable]
    public class ContactReconnectItem
    {
        private string m_Destination = "";
        /// <summary>
        /// DateTime.MaxValue marks a reconnect time that has not been set yet; readers should treat
        /// it as "no value" rather than a real instant.
        /// </summary>
        private DateTime m_DateTimeValue = DateTime.MaxValue;
        /// <summary>
        /// Stored separately from DateTimeValue so the absolute time stays comparable across sites;
        /// local time is DateTimeValue plus this offset, e.g. 10:00 plus +02:00 gives 12:00.
        /// </summary>
        private TimeSpan m_TimeZone;        // datetime + timezone = localtime
        /// <summary>
        /// Starts at DateTime.MaxValue and has no property in this class, so its value only travels
        /// with serialization of the object.
        /// </summary>
        private DateTime m_ConferenceStart = DateTime.MaxValue;
        private bool m_IsSaved;
        /// <summary>
        /// Zero is the default when no end reason has been assigned, so a stored 0 cannot be told
        /// apart from an unset value.
        /// </summary>
        private int m_EndReason;
        /// <summary>
        /// Strings start empty rather than null so serialized output and string comparisons see ""
        /// when nothing was assigned.
        /// </summary>
        private string _Originator = "";

        // Voice Stuff
        private string _RecordingId = "";
        private string _LastRecordingSuffix = "";
        

        /// <summary>
        /// Parameterless constructor kept so the serializer can rebuild the item; all state is then
        /// filled through the properties.
        /// </summary>
        public ContactReconnectItem()
        {
        }
        public string LastRecordingSuffix
        {
            get { return _LastRecordingSuffix; }
            set { _LastRecordingSuffix = value; }
        }
        public string RecordingId
        {
            get { return _RecordingId; }
            set { _RecordingId = value; }
        }
        /// <summary>
        /// Contact reconnect destination id property.
        /// </summary>
        public string Destination
        {
            get { return m_Destination; }
            set { m_Destination = value; }
        }

        /// <summary>
        /// Contact reconnect destination id DateTimeValue property.
        /// </summary>
        public DateTime DateTimeValue
        {
            get { return m_DateTimeValue; }
            set { m_DateTimeValue = value; }
        }

        /// <summary>
        /// Contact reconnect destination id TimeZoneset property.
        /// </summary>
        public TimeSpan TimeZone
        {
            get { return m_TimeZone; }
            set { m_TimeZone = value; }
        }

        /// <summary>
        /// Contact Consult destination id unique AgentSession key Property
        /// </summary>
        public string Originator
        {
            get { return _Originator; }
            set { _Originator = value; }
        }

        /// <summary>
        /// Set once the reconnect leg has been written out, so the same leg is not stored a second
        /// time.
        /// </summary>
        public bool IsSaved
        {
            get { return m_IsSaved; }
            set { m_IsSaved = value; }
        }
        public int EndReason
        {
            get { return m_EndReason; }
            set { m_EndReason = value; }
        }
    }

    /// <summary>
    /// Contact consult destination id Item
    /// </summary>
    [Serializable]
    public class ContactConsultItem
    {
        private string m_Destination = "";
        /// <summary>
        /// DateTime.MaxValue is the "not set" marker for every time field in this class, including
        /// the connect and conference times.
        /// </summary>
        private DateTime m_DateTimeValue = DateTime.MaxValue;
        /// <summary>
        /// Absolute time plus this offset gives the local time of the destination, e.g. 08:30 plus
        /// -05:00 gives 03:30.
        /// </summary>
        private TimeSpan m_TimeZone;        // datetime + timezone = localtime
        private DateTime m_ConferenceStart = DateTime.MaxValue;
        /// <summary>
        /// Duration fields are plain integers whose unit is set by whoever fills them; all three
        /// start at zero for a leg that never dialled, connected or conferenced.
        /// </summary>
        private int m_ConferenceDuration;
        private int m_DiallingDuration;
        private bool m_Transfered;
        private int m_ConsultDuration;
        /// <summary>
        /// Backing field for Connected; the property name is the one serialized consumers see.
        /// </summary>
        private bool _Connteced;
        /// <summary>
        /// Stays at DateTime.MaxValue until the consult connects, so it should only be read when
        /// Connected is true.
        /// </summary>
        private DateTime _ConnectDateTimeValue = DateTime.MaxValue;
        private string _Originator = "";
        private bool m_IsSaved;
        private bool m_IsForward;
        /// <summary>
        /// -1 means no agent action has been recorded yet; valid action codes are expected to be
        /// non-negative.
        /// </summary>
        private int m_FirstConsultedAgentAction = -1;
        private bool m_DestinationIsInternal;

        // Voice Stuff
        private string _RecordingId = "";


        /// <summary>
        /// Parameterless constructor required for deserialization; the defaults above apply until
        /// properties are assigned.
        /// </summary>
        public ContactConsultItem()
        {
        }

        public string RecordingId
        {
            get { return _RecordingId; }
            set { _RecordingId = value; }
        }
        /// <summary>
        /// Contact consult destination id property.
        /// </summary>
        public string Destination
        {
            get { return m_Destination; }
            set { m_Destination = value; }
        }

        /// <summary>
        /// Contact reconnect destination id DateTimeValue property.
        /// </summary>
        public DateTime DateTimeValue
        {
            get { return m_DateTimeValue; }
            set { m_DateTimeValue = value; }
        }

        /// <summary>
        /// Destination id conference start time Property
        /// </summary>
        public DateTime ConferenceStart
        {
            get { return m_ConferenceStart; }
            set { m_ConferenceStart = value; }
        }

        /// <summary>
        /// Destination id time zone offset property.
        /// </summary>
        public TimeSpan TimeZone
        {
            get { return m_TimeZone; }
            set { m_TimeZone = value; }
        }

        /// <summary>
        /// Destination id Dailing Duration Property
        /// </summary>
        public int DiallingDuration
        {
            get { return m_DiallingDuration; }
            set { m_DiallingDuration = value; }
        }

        /// <summary>
        /// [Destination id Conference Duration Property   ]
        /// </summary>
        public int ConferenceDuration
        {
            get { return m_ConferenceDuration; }
            set { m_ConferenceDuration = value; }
        }

        /// <summary>
        /// Was destination id transfered Property
        /// </summary>
        public bool Transfered
        {
            get { return m_Transfered; }
            set { m_Transfered = value; }
        }

        /// <summary>
        /// Destination id Consult Duration Property
        /// </summary>
        public int ConsultDuration
        {
            get { return m_ConsultDuration; }
            set { m_ConsultDuration = value; }
        }

        /// <summary>
        /// Did destination id consult connect Property
        /// </summary>
        public bool Connected
        {
            get { return _Connteced; }
            set { _Connteced = value; }
        }

        /// <summary>
        /// Destination id consult connect date time value Property
        /// </summary>
        public DateTime ConnectDateTimeValue
        {
            // Check Connected before using this value, because an unconnected consult still holds
            // DateTime.MaxValue here.
            get { return _ConnectDateTimeValue; }
            set { _ConnectDateTimeValue = value; }
        }

        /// <summary>
        /// Contact Consult destination id unique AgentSession key Property
        /// </summary>
        public string Originator
        {
            get { return _Originator; }
            set { _Originator = value; }
        }
        
        /// <summary>
        /// TRUE if the consult item has been narchived
        /// </summary>
        public bool IsSaved
        {
            // Set once the consult leg has been stored, so later passes skip it instead of writing
            // a duplicate.
            get { return m_IsSaved; }
            set { m_IsSaved = value; }
        }

        /// <summary>
        /// Whether consult is forward operation
        /// </summary>
        public bool IsForward
        {
            get { return m_IsForward; }
            set { m_IsForward = value; }
        }

        /// <summary>
        /// What agent action were use to start consult tab
        /// </summary>
        public int FirstConsultedAgentAction
        {
            // -1 until the first agent action that opened the consult tab is stored; later actions
            // do not need to overwrite it.
            get { return m_FirstConsultedAgentAction; }
            set { m_FirstConsultedAgentAction = value; }
        }

        /// <summary>
        /// There the consult destination is internal
        /// </summary>
        public bool DestinationIsInternal
        {
            get { return m_DestinationIsInternal; }
            set { m_DestinationIsInternal = value; }
        }
    }


    /// <summary>
    /// Designated <see cref="ItemDescription{T}"/> for recording <see cref="AgentContactAction"/> state changes.
    /// </summary>
    /// <remarks>Used in place of <see cref="DefaultListInformation"/> since it doesn't serialize or deserialize enumeration properties.</remarks>
    [Serializable]
    public class ContactAgentActionItem : ItemDescription<AgentContactAction>
    {
        /// <summary>
        /// Holds only the part of Duration counted as useful work, so it is expected to be no
        /// larger than the full Duration passed to the base.
        /// </summary>
        private TimeSpan m_UsefullDuration;

        /// <summary>
        /// Deserializer constructor.
        /// </summary>
        public ContactAgentActionItem() { }

        /// <summary>
        /// Initializes an instance of <see cref="ContactAgentActionItem"/>.
        /// </summary>
        /// <param name="value">Initial enumeration value.</param>
        /// <param name="startTime">Absolute start time.</param>
        /// <param name="duration">Duration time.</param>
        /// <param name="timeZone">Local time zone offset.</param>
        public ContactAgentActionItem(AgentContactAction value, DateTime startTime, TimeSpan duration, TimeSpan timeZone, TimeSpan usefullDuration)
            : base(value, startTime, duration, timeZone)
        {
            // The other values are kept by the base item; only the useful duration is stored here.
            m_UsefullDuration = usefullDuration;
        }

        public TimeSpan UsefullDuration
        {
            get { return m_UsefullDuration; }
            set { m_UsefullDuration = value; }

        }
    }


    /// <summary>
    /// Implementation of <see cref="DefaultListInformation"/> for recording specific information about a contact queue.
    /// </summary>
    [Serializable]
    public class ContactQueueInformation : DefaultListInformation
    {
        /// <summary>
        /// Starts at 1 so the first queue visit of a contact is numbered 1; the constructor always
        /// overwrites it with the caller's value.
        /// </summary>
        int m_Sequence = 1;
        /// <summary>
        /// Positions and estimates stay at 0 until the queue reports them, so 0 means "not
        /// reported" as well as a literal zero.
        /// </summary>
        int m_QueuePostion = 0;
        int m_QueueEstWaiting = 0;
        /// <summary>
        /// The broadcast values are kept apart from the internal ones because they are the figures
        /// shown to media-enabled users, which can differ from the real position and wait.
        /// </summary>
        int m_BroadcastedQueuePosition = 0;
        int m_BroadcastedQueueEstWaiting = 0;
        bool m_IsToOverflow;
        QueueReason m_Reason;
        QueueType m_QueueType;
        /// <summary>
        /// Zero means no adjustment was applied to this queue stay.
        /// </summary>
        int m_Adjustment = 0;
        /// <summary>
        /// Both flags start false, so a stay counts as abandoned or within SLA only when set
        /// explicitly.
        /// </summary>
        bool m_Abandoned = false;
        bool m_RespectingSLATime = false;
        /// <summary>
        /// Message counters start at zero and are only raised by priority actions during this queue
        /// stay.
        /// </summary>
        int m_MsgReceived = 0;
        int m_MsgSend = 0;

        /// <summary>
        /// Initializes an instance of <see cref="ContactQueueInformation"/>.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="startDateTime"></param>
        /// <param name="timeZone"></param>
        /// <param name="duration"></param>
        /// <param name="sequence"></param>
        public ContactQueueInformation(string id, DateTime startDateTime, TimeSpan timeZone, TimeSpan duration, int sequence, QueueReason reason, QueueType queueType)
            : base(id, startDateTime, timeZone, duration)
        {
            // Reason and queue type are fixed at creation, though they stay writable through their
            // properties.
            m_Sequence = sequence;
            m_Reason = reason;
            m_QueueType = queueType;
        }

        /// <summary>
        /// Gets/Sets positioning of queue.
        /// </summary>
        public int Sequence
        {
            get { return m_Sequence; }
            set { m_Sequence = value; }
        }

        /// <summary>
        /// Queue Position
        /// </summary>
        public int QueuePostion
        {
            get { return m_QueuePostion; }
            set { m_QueuePostion = value; }
        }

        /// <summary>
        /// Estimates Time waiting left in queue
        /// </summary>
        public int QueueEstWaiting
        {
            get { return m_QueueEstWaiting; }
            set { m_QueueEstWaiting = value; }
        }

        /// <summary>
        /// Queue Position for service contact type
        /// media enabled user
        /// </summary>
        public int BroadcastedQueuePosition
        {
            get { return m_BroadcastedQueuePosition; }
            set { m_BroadcastedQueuePosition = value; }
        }

        /// <summary>
        /// Estimates Time waiting left in queue for service contact type
        /// media enabled user
        /// </summary>
        public int BroadcastedQueueEstWaiting
        {
            get { return m_BroadcastedQueueEstWaiting; }
            set { m_BroadcastedQueueEstWaiting = value; }
        }

        /// <summary>
        /// Represent queue which will take contact to overflow
        /// </summary>
        public bool IsToOverflow
        {
            get { return m_IsToOverflow; }
            set { m_IsToOverflow = value; }
        }

        /// <summary>
        /// Gets/Sets the queue reason.
        /// </summary>
        public QueueReason Reason
        {
            get { return m_Reason; }
            set { m_Reason = value; }
        }

        /// <summary>
        /// Gets/Sets the queue type.
        /// </summary>
        public QueueType QueueType
        {
            get { return m_QueueType; }
            set { m_QueueType = value; }
        }

        /// <summary>
        /// Queue Adjustment
        /// </summary>
        public int Adjustment
        {
            get { return m_Adjustment; }
            set { m_Adjustment = value; }
        }

        /// <summary>
        /// Abandoned indicator
        /// </summary>
        public bool Abandoned
        {
            get { return m_Abandoned; }
            set { m_Abandoned = value; }
        }

        /// <summary>
        /// AES indicator
        /// </summary>
        public bool RespectingSLATime
        {
            get { return m_RespectingSLATime; }
            set { m_RespectingSLATime = value; }
        }

        /// <summary>
        /// Number of messages received and queued
        /// as result of the priority actions
        /// </summary>
        public int MsgReceived
        {
            get { return m_MsgReceived; }
            set { m_MsgReceived = value; }
        }

        /// <summary>
        /// Number of messages send
        /// as result of the priority actions
        /// </summary>
        public int MsgSend
        {
            get { return m_MsgSend; }
            set { m_MsgSend = value; }
        }
    }


    /// <summary>
    /// Implementation of <see cref="DefaultListInformation"/> for recording contact postprocessor events.
    /// </summary>
    [Serializable]
    public class ContactIvrInformation : DefaultListInformation
    {
        int m_EndState;
        /// <summary>
        /// Always replaced in the constructor, so a constructed instance never exposes a null list.
        /// </summary>
        ContactIvrInfoList m_IvrInfoList = null;
        bool m_IsPostProcessor;
        IvrType m_IvrType;
        int m_MsgReceived = 0;
        int m_MsgSend = 0;

        /// <summary>
        /// Initializes an instance of <see cref="ContactIvrInformation"/>.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="startDateTime"></param>
        /// <param name="timeZone"></param>
        /// <param name="duration"></param>
        /// <param name="property"></param>
        /// <param name="value"></param>
        /// <param name="isPostProcessor"></param>
        /// <param name="type"></param>
        public ContactIvrInformation(string id, DateTime startDateTime, TimeSpan timeZone, TimeSpan duration, string property, string value, bool isPostProcessor, IvrType type)
            : base(id, startDateTime, timeZone, duration)
        {
            m_IsPostProcessor = isPostProcessor;
            // A new list is made per IVR step so collected values are never shared between steps.
            m_IvrInfoList = new ContactIvrInfoList();
            // The first collected property is recorded at the step start with zero duration, so
            // the list is never empty after construction.
            m_IvrInfoList.ValueChange(new ContactIvrInfoItem(property, value, startDateTime, TimeSpan.Zero, timeZone));
            m_IvrType = type;
        }

        /// <summary>
        /// Gets an <see cref="ContactIvrInfoList"/> containing audit items.
        /// </summary>
        public ContactIvrInfoList IvrInfoList
        {
            // Read-only so callers can add entries but cannot swap or clear the list reference.
            get { return m_IvrInfoList; }
        }

        /// <summary>
        /// Get/Set the state number that should be returned to the state machine after the PostProcessor has finished.
        /// </summary>
        public int EndState
        {
            get { return m_EndState; }
            set { m_EndState = value; }
        }

        /// <summary>
        /// Gets/Sets whether the postprocessor is actually used as a postprocessor (like out bound script).
        /// </summary>
        public bool IsPostProcessor
        {
            get { return m_IsPostProcessor; }
            set { m_IsPostProcessor = value; }
        }

        /// <summary>
        /// Gets/Sets <see cref="IvrType"/>
        /// </summary>
        public IvrType IvrType
        {
            get { return m_IvrType; }
            set { m_IvrType = value; }
        }

        /// <summary>
        /// Number of messages received and queued
        /// as result of the priority actions
        /// </summary>
        public int MsgReceived
        {
            get { return m_MsgReceived; }
            set { m_MsgReceived = value; }
        }

        /// <summary>
        /// Number of messages send
        /// as result of the priority actions
        /// </summary>
        public int MsgSend
        {
            get { return m_MsgSend; }
            set { m_MsgSend = value; }
        }

        /// <summary>
        /// Each added value is a zero-duration entry at the given time; repeated property names are
        /// passed to ValueChange as is, and that list decides how they are kept.
        /// </summary>
        public void AddProperty(string property, string value, DateTime dateTime, TimeSpan timeZoneOffset)
        {
            // Duration is always TimeSpan.Zero because a collected value is a point-in-time event,
            // not a span.
            m_IvrInfoList.ValueChange(new ContactIvrInfoItem(property, value, dateTime, TimeSpan.Zero, timeZoneOffset));
        }
    }


    /// <summary>
    /// Info field items for <see cref="ContactIvrInformation"/>.
    /// </summary>
    [Serializable]
    public class ContactIvrInfoItem : ItemDescription<string>
    {
        /// <summary>
        /// Starts empty so a deserialized item with no stored value reads "" rather than null.
        /// </summary>
        private string m_ValueField = "";

        /// <summary>
        /// Deserializer constructor.
        /// </summary>
        public ContactIvrInfoItem() { }

        /// <summary>
        /// Initializes an instance of <see cref="ContactIvrInfoItem"/>.
        /// </summary>
        /// <param name="property"></param>
        /// <param name="value"></param>
        /// <param name="startTime"></param>
        /// <param name="duration"></param>
        /// <param name="timeZone"></param>
        public ContactIvrInfoItem(string property, string value, DateTime startTime, TimeSpan duration, TimeSpan timeZone)
            : base(property, startTime, duration, timeZone)
        {
            // The property name goes to the base as the item's value, while the collected value is
            // kept here.
            m_ValueField = value;
        }

        /// <summary>
        /// Gets/Sets the field value.
        /// </summary>
        public string ValueField
        {
            get { return m_ValueField; }
            set { m_ValueField = value; }
        }
    }


    /// <summary>
    /// Implementation of <see cref="DefaultListInformation"/> for recording "IN Proccess" state, for IVRAction
    /// </summary>
    [Serializable]
    public class ContactSystemProcessing : DefaultListInformation
    {
        /// <summary>
        /// False by default, including after deserialization, until the processing value is marked
        /// as set.
        /// </summary>
        bool m_ValueSet;

        /// <summary>
        /// Default constuctor for serialization
        /// </summary>
        public ContactSystemProcessing() { }

        /// <summary>
        /// Initializes an instance of <see cref="ContactSystemProcessing"/>.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="startDateTime"></param>
        /// <param name="timeZone"></param>
        /// <param name="duration"></param>
        /// <param name="valueSet"></param>
        public ContactSystemProcessing(string id, DateTime startDateTime, TimeSpan timeZone, TimeSpan duration, bool valueSet)
            : base(id, startDateTime, timeZone, duration)
        {
            m_ValueSet = valueSet;
        }

        /// <summary>
        /// Gets/Sets whether the ProcessingValue has been set.
        /// </summary>
        public bool ValueSet
        {
            get { return m_ValueSet; }
            set { m_ValueSet = value; }
        }
    }
}
