/*
 * Serializable event payload classes describing a contact's path through queueing, overflow, agent
 * handling, qualification, consultation, dialing and recording, plus log, event-server state and
 * state-machine signals. Each class is a plain property bag: every property reads or writes
 * exactly one private field, with no validation, conversion or side effects, so whatever a caller
 * sets is what a reader gets back. Most classes derive from ContactEvents. ContactExtraData,
 * LogEvent and EventserverStateChange derive from Events, and the two state-machine classes derive
 * from BaseEvent. Because of [Serializable], runtime serializers store the private fields
 * themselves, so renaming or retyping a field changes the serialized shape.
 */
using System;
using System.Data.SqlTypes;

namespace ZalriRex.Data
{
	#region Enqueue
	/// <summary>
	/// Records a contact entering a queue. The position, waiting estimate and adjustment are stored
	/// as given, and nothing here keeps them consistent with each other.
	/// </summary>
	[Serializable]
	public class Enqueue : ContactEvents
	{
		/// <summary>
		/// The queue identifier starts as null. A reader cannot tell whether the event was raised
		/// without a queue unless it checks for null.
		/// </summary>
		private string	m_QueueId						= null;
		private int		m_QueuePosition					= 0;
		private int		m_EstimatedWaiting				= 0;
		/// <summary>
		/// Defaults to QueueType.Standard, so an event whose sender never sets the type reads as a
		/// standard queue rather than an undefined enum value.
		/// </summary>
		private QueueType	m_QueueType						= QueueType.Standard;
		private int		m_RepresentativeCountAdjustment	= 0;
		/// <summary>
		/// Defaults to SQL Server's smallest datetime rather than DateTime.MinValue, so an
		/// untouched value still fits a SQL datetime column. A field left unset equals
		/// (DateTime)SqlDateTime.MinValue, which is the value to compare against when testing
		/// whether an override was supplied.
		/// </summary>
		private DateTime m_UTCDateTimeOverride			= ((DateTime)SqlDateTime.MinValue);

		public string QueueId
		{
			get {return m_QueueId;}
			set {m_QueueId = value;}
		}

		public int QueuePosition
		{
			get {return m_QueuePosition;}
			set {m_QueuePosition = value;}
		}

		public int EstimatedWaiting
		{
			get {return m_EstimatedWaiting;}
			set {m_EstimatedWaiting = value;}
		}
		
		public QueueType QueueType
		{
			get {return m_QueueType;}
			set {m_QueueType = value;}
		}
		
		public int RepresentativeCountAdjustment
		{
			get {return m_RepresentativeCountAdjustment;}
			set {m_RepresentativeCountAdjustment = value;}
		}
				
		public DateTime UTCDateTimeOverride
		{
			get{return m_UTCDateTimeOverride;}
			set{m_UTCDateTimeOverride = value;}
		}
	}
	#endregion

	#region QueuePositionChanged
	/// <summary>
	/// Carries a queue position and waiting estimate alongside separate broadcasted copies of both.
	/// Nothing in this class keeps the copies in step, so the sender must set all four.
	/// </summary>
	[Serializable]
	public class QueuePositionChanged : ContactEvents
	{
		private int		m_QueuePosition					= 0;
		/// <summary>
		/// Independent of m_QueuePosition, so the two fields can differ. For example, QueuePosition
		/// 3 with BroadcastedQueuePosition 5 is stored exactly as given.
		/// </summary>
		private int		m_BroadcastedQueuePosition		= 0;
		private int		m_EstimatedWaiting				= 0;
		private int		m_BroadcastedEstimatedWaiting	= 0;
		private QueueType	m_QueueType						= QueueType.Standard;
		private string	m_QueueId						= null;
		/// <summary>
		/// Enqueue and QueuePositionChanged share this field name, but Dequeue splits it into
		/// RepresentativeCount and Adjustment. Code that maps between these events has to use each
		/// class's own names.
		/// </summary>
		private int		m_RepresentativeCountAdjustment	= 0;

		public int QueuePosition
		{
			get {return m_QueuePosition;}
			set {m_QueuePosition = value;}
		}

		public int BroadcastedQueuePosition
		{
			get {return m_BroadcastedQueuePosition;}
			set {m_BroadcastedQueuePosition = value;}
		}

		public int EstimatedWaiting
		{
			get {return m_EstimatedWaiting;}
			set {m_EstimatedWaiting = value;}
		}
		
		public int BroadcastedEstimatedWaiting
		{
			get {return m_BroadcastedEstimatedWaiting;}
			set {m_BroadcastedEstimatedWaiting = value;}
		}
		
		public QueueType QueueType
		{
			get {return m_QueueType;}
			set {m_QueueType = value;}
		}
		
		public string QueueId
		{
			get {return m_QueueId;}
			set {m_QueueId = value;}
		}
		
		public int RepresentativeCountAdjustment
		{
			get {return m_RepresentativeCountAdjustment;}
			set {m_RepresentativeCountAdjustment = value;}
		}
	}
	#endregion

	#region Dequeue
	/// <summary>
	/// Records a contact leaving a queue. It repeats the queue figures from QueuePositionChanged
	/// and adds an activity identifier and a contact direction.
	/// </summary>
	[Serializable]
	public class Dequeue : ContactEvents
	{
		private string	m_QueueId					= null;              
		private int		m_QueuePosition				= 0;      
		private int		m_BroadcastedQueuePosition	= 0;
		private int		m_EstimatedWaiting			= 0;
		private int		m_BroadcastedEstimatedWaiting = 0;        
		/// <summary>
		/// A count and a separate adjustment, unlike the single combined adjustment field on
		/// Enqueue and QueuePositionChanged.
		/// </summary>
		private int		m_RepresentativeCount		= 0;
		private QueueType	m_QueueType					= QueueType.Standard;
		private int		m_Adjustment				= 0;
		private string	m_ActivityId				= null;
		/// <summary>
		/// Initialised with the literal 0, which C# converts implicitly to any enum. The field
		/// therefore holds the zero value whether or not ContactDirection names a member for it.
		/// </summary>
		private ContactDirection m_Direction			= 0;

		#region Properties
		public string QueueId
		{
			get {return m_QueueId;}
			set {m_QueueId = value;}
		}

		public int QueuePosition
		{
			get {return m_QueuePosition;}
			set {m_QueuePosition = value;}
		}

		public int BroadcastedQueuePosition
		{
			get {return m_BroadcastedQueuePosition;}
			set {m_BroadcastedQueuePosition = value;}
		}

		public int EstimatedWaiting
		{
			get {return m_EstimatedWaiting;}
			set {m_EstimatedWaiting = value;}
		}
		
		public int BroadcastedEstimatedWaiting
		{
			get {return m_BroadcastedEstimatedWaiting;}
			set {m_BroadcastedEstimatedWaiting = value;}
		}
		
		public QueueType QueueType
		{
			get {return m_QueueType;}
			set {m_QueueType = value;}
		}
		
		public int RepresentativeCount
		{
			get {return m_RepresentativeCount;}
			set {m_RepresentativeCount = value;}
		}
		
	
		public int Adjustment
		{
			get{return m_Adjustment;}
			set{m_Adjustment = value;}
		}

		public string ActivityId		
		{
			get{return m_ActivityId;}
			set{m_ActivityId = value;}
		}				

		public ContactDirection Direction
		{
			get{return m_Direction;}
			set{m_Direction = value;}
		}
		#endregion

	}
	#endregion

	#region ActivityIsClosed
	/// <summary>
	/// Carries a Reaction together with a free-text value. The string is not parsed or checked
	/// against the chosen reaction.
	/// </summary>
	[Serializable]
	public class ActivityIsClosed : ContactEvents
	{
		/// <summary>
		/// Zero-initialised enum; see the note on Dequeue.m_Direction.
		/// </summary>
		private Reaction m_Reaction = 0;
		private string m_ReactionValue = null;

		public Reaction Reaction
		{
			get{return m_Reaction;}
			set{m_Reaction = value;}
		}
		
		public string ReactionValue
		{
			get{return m_ReactionValue;}
			set{m_ReactionValue = value;}
		}
	}
	#endregion

	#region Overflow
	/// <summary>
	/// Describes an overflow: who caused it (originator type and id), the condition with its value,
	/// and the reaction with its value. Each pair is an enum plus an unchecked string.
	/// </summary>
	[Serializable]
	public class Overflow : ContactEvents
	{
		private OriginatorType m_OriginatorType = 0;
		private string m_OriginatorId = null;
		private OverflowCondition m_Condition = 0;
		private string m_ConditionValue = null;
		private Reaction m_Reaction = 0;
		private string m_ReactionValue = null;

		public OriginatorType OriginatorType
		{
			get{return m_OriginatorType;}
			set{m_OriginatorType = value;}
		}
		
		public string OriginatorId
		{
			get{return m_OriginatorId;}
			set{m_OriginatorId = value;}
		}
		
		public OverflowCondition Condition
		{
			get{return m_Condition;}
			set{m_Condition = value;}
		}
		
		public string ConditionValue
		{
			get{return m_ConditionValue;}
			set{m_ConditionValue = value;}
		}
		
		public Reaction Reaction
		{
			get{return m_Reaction;}
			set{m_Reaction = value;}
		}
		
		public string ReactionValue
		{
			get{return m_ReactionValue;}
			set{m_ReactionValue = value;}
		}
	}
	#endregion

	#region AgentProcessing
	/// <summary>
	/// Names the agent and team handling the contact. Both identifiers stay null until set.
	/// </summary>
	[Serializable]
	public class AgentProcessing : ContactEvents
	{
		private string m_AgentId = null;
		private string m_TeamId = null;

		public string AgentId
		{
			get{return m_AgentId;}
			set{m_AgentId = value;}
		}

		public string TeamId
		{
			get{return m_TeamId;}
			set{m_TeamId = value;}
		}
	}
	#endregion

	#region VoiceDisconnected
	[Serializable]
	public class VoiceDisconnected : ContactEvents
	{
		private string m_AgentId = null;

		public string AgentId
		{
			get{return m_AgentId;}
			set{m_AgentId = value;}
		}
	}
	#endregion

	#region ContactTerminated
	/// <summary>
	/// RelatedContactId links this terminated contact to another one. It is null when the sender
	/// gives no relation.
	/// </summary>
	[Serializable]
	public class ContactTerminated : ContactEvents
	{
		private string m_AgentId = null;
		private string m_RelatedContactId = null;

		public string AgentId
		{
			get{return m_AgentId;}
			set{m_AgentId = value;}
		}

		public string RelatedContactId
		{
			get{return m_RelatedContactId;}
			set{m_RelatedContactId = value;}
		}
	}
	#endregion

	#region ContactQualification
	/// <summary>
	/// Qualification result for a contact. Positive is an int while Argued is a bool, so callers
	/// must not treat the two fields the same way.
	/// </summary>
	[Serializable]
	public class ContactQualification : ContactEvents
	{
		private int m_Positive = 0;
		private bool m_Argued = false;
		private string m_ContactQualificationId = null;
		private OriginatorType m_OriginatorType = 0;
		private string m_OriginatorId = null;
		/// <summary>
		/// Action and SystemMapping are plain ints with no enum or range check, so any integer
		/// round-trips unchanged.
		/// </summary>
		private int m_Action = 0;
		private int m_SystemMapping = 0;
		private string m_Parameters = null;
		/// <summary>
		/// Memo is the only field this class has beyond ContactReQualification, which otherwise
		/// mirrors it field for field.
		/// </summary>
		private string m_Memo = null;

		public int Positive
		{
			get{return m_Positive;}
			set{m_Positive = value;}
		}

		public bool Argued
		{
			get{return m_Argued;}
			set{m_Argued = value;}
		}

		public string ContactQualificationId
		{
			get{return m_ContactQualificationId;}
			set{m_ContactQualificationId = value;}
		}

		public OriginatorType OriginatorType
		{
			get{return m_OriginatorType;}
			set{m_OriginatorType = value;}
		}

		public string OriginatorId
		{
			get{return m_OriginatorId;}
			set{m_OriginatorId = value;}
		}

		public int Action
		{
			get{return m_Action;}
			set{m_Action = value;}
		}

		public int SystemMapping
		{
			get{return m_SystemMapping;}
			set{m_SystemMapping = value;}
		}

		public string Parameters
		{
			get{return m_Parameters;}
			set{m_Parameters = value;}
		}

		public string Memo
		{
			get{return m_Memo;}
			set{m_Memo = value;}
		}
	}
	#endregion

	#region ContactTopic
	/// <summary>
	/// Topic attached to a contact. It repeats the qualification fields (Positive, Argued,
	/// originator) and adds IsContactQualification, so a topic can also be flagged as a
	/// qualification.
	/// </summary>
	[Serializable]
	public class ContactTopic : ContactEvents
	{
		private string	m_Comment			= null;
		private string	m_LanguageId		= null;
		private bool	m_Logic				= false;
		private string	m_MoneySymbol		= null;
		/// <summary>
		/// Money is held as decimal, which is exact in base 10, while Quantity is a double. For
		/// example, 0.1 stored in Quantity is only the nearest binary value, but 0.1M here is
		/// exact.
		/// </summary>
		private decimal	m_MoneyValue		= 0M;
		private double	m_Quantity			= 0.0;
		private string	m_Topic				= null;
		private string	m_TopicId			= null;
		private OriginatorType	m_OriginatorType	= 0;
		private string	m_OriginatorId		= null;
		private int		m_Positive			= 0;
		private bool	m_Argued			= false;
		/// <summary>
		/// Defaults to false, so a topic counts as a qualification only when a sender explicitly
		/// sets this flag.
		/// </summary>
		private bool	m_IsContactQualification	= false;

		public string Comment
		{
			set{m_Comment = value;}
			get{return m_Comment;}
		}

		public string LanguageId
		{
			set{m_LanguageId = value;}
			get{return m_LanguageId;}
		}

		public bool Logic
		{
			set{m_Logic = value;}
			get{return m_Logic;}
		}

		public string MoneySymbol
		{
			set{m_MoneySymbol = value;}
			get{return m_MoneySymbol;}
		}

		public decimal MoneyValue
		{
			set{m_MoneyValue = value;}
			get{return m_MoneyValue;}
		}

		public double Quantity
		{
			set{m_Quantity = value;}
			get{return m_Quantity;}
		}

		public string Topic
		{
			set{m_Topic = value;}
			get{return m_Topic;}
		}

		public string TopicId
		{
			set{m_TopicId = value;}
			get{return m_TopicId;}
		}

		public OriginatorType OriginatorType
		{
			set{m_OriginatorType = value;}
			get{return m_OriginatorType;}
		}

		public string OriginatorId
		{
			set{m_OriginatorId = value;}
			get{return m_OriginatorId;}
		}

		public int Positive
		{
			set{m_Positive = value;}
			get{return m_Positive;}
		}

		public bool Argued
		{
			set{m_Argued = value;}
			get{return m_Argued;}
		}

		public bool IsContactQualification
		{
			set{m_IsContactQualification = value;}
			get{return m_IsContactQualification;}
		}
	}
	#endregion

	#region ContactRelationship
	/// <summary>
	/// Links a contact to another entity through a relationship type and id, and records which
	/// originator created the link.
	/// </summary>
	[Serializable]
	public class ContactRelationship : ContactEvents
	{
		private OriginatorType m_OriginatorType	= 0;
		private string m_OriginatorId			= null;
		private RelationTypes m_RelationshipType	= 0;
		private string m_RelationshipId			= null;

		public OriginatorType OriginatorType
		{
			set{m_OriginatorType = value;}
			get{return m_OriginatorType;}
		}

		public string OriginatorId
		{
			set{m_OriginatorId = value;}
			get{return m_OriginatorId;}
		}

		public RelationTypes RelationshipType
		{
			set{m_RelationshipType = value;}
			get{return m_RelationshipType;}
		}
		
		public string RelationshipId
		{
			set{m_RelationshipId = value;}
			get{return m_RelationshipId;}
		}
	}
	#endregion

	#region StartPhoneConsult
	/// <summary>
	/// Starts a phone consultation. Destination and ConsultationContactId are independent strings
	/// that stay null until set.
	/// </summary>
	[Serializable]
	public class StartPhoneConsult : ContactEvents
	{
		private string m_Destination = null;
		private string m_ConsultationContactId = null;
		public string Destination
		{
			get {return m_Destination;}
			set {m_Destination = value;}
		}
		public string ConsultationContactId
		{
			get {return m_ConsultationContactId;}
			set {m_ConsultationContactId = value;}
		}
	}
	#endregion

	#region EndConsult
	/// <summary>
	/// No fields of its own: the type alone signals the consultation's end, and any contact data
	/// comes from the base class. The same pattern holds for the other empty classes below.
	/// </summary>
	[Serializable]
	public class EndConsult : ContactEvents
	{
	}
	#endregion

	#region SendAutoReceive
	[Serializable]
	public class SendAutoReceive : ContactEvents
	{
	}
	#endregion

	#region SendAutoAnswer
	[Serializable]
	public class SendAutoAnswer : ContactEvents
	{
	}
	#endregion

	#region ContactInitiated
	/// <summary>
	/// Fields here use an underscore prefix rather than m_. Serialized data therefore carries those
	/// exact field names.
	/// </summary>
	[Serializable]
	public class ContactInitiated : ContactEvents
	{
		private string	_AgentId  = null;
		private string	_ScriptId = null;

		public string ScriptId
		{
			get{return _ScriptId;}
			set{_ScriptId = value;}
		}

		public string AgentId
		{
			get{return _AgentId;}
			set{_AgentId = value;}
		}
	}
	#endregion

	#region VoiceConference
	/// <summary>
	/// Two independent flags with the agent id. ConferenceStarted and Transferred can both be true,
	/// and nothing here rules that out.
	/// </summary>
	[Serializable]
	public class VoiceConference : ContactEvents
	{
		private string	_AgentId				= null;
		private bool	_ConferenceStarted		= false;
		private bool	_Transferred			= false;

		public bool ConferenceStarted
		{
			get{return _ConferenceStarted;}
			set{_ConferenceStarted = value;}
		}

		public string AgentId
		{
			get{return _AgentId;}
			set{_AgentId = value;}
		}

		public bool Transferred
		{
			get{return _Transferred;}
			set{_Transferred = value;}
		}
	}
	#endregion

	#region ContactReQualification
	/// <summary>
	/// Same fields and types as ContactQualification except Memo. A copy between the two classes
	/// must drop or supply that field.
	/// </summary>
	[Serializable]
	public class ContactReQualification : ContactEvents
	{
		private int m_Positive = 0;
		private bool m_Argued = false;
		private string m_ContactQualificationId = null;
		private OriginatorType m_OriginatorType = 0;
		private string m_OriginatorId = null;
		private int m_Action = 0;
		private int m_SystemMapping = 0;
		private string m_Parameters = null;				

		public int Positive
		{
			get{return m_Positive;}
			set{m_Positive = value;}
		}

		public bool Argued
		{
			get{return m_Argued;}
			set{m_Argued = value;}
		}

		public string ContactQualificationId
		{
			get{return m_ContactQualificationId;}
			set{m_ContactQualificationId = value;}
		}

		public OriginatorType OriginatorType
		{
			get{return m_OriginatorType;}
			set{m_OriginatorType = value;}
		}

		public string OriginatorId
		{
			get{return m_OriginatorId;}
			set{m_OriginatorId = value;}
		}

		public int Action
		{
			get{return m_Action;}
			set{m_Action = value;}
		}

		public int SystemMapping
		{
			get{return m_SystemMapping;}
			set{m_SystemMapping = value;}
		}

		public string Parameters
		{
			get{return m_Parameters;}
			set{m_Parameters = value;}
		}
	}
	
	#endregion

	#region DialerAction
	/// <summary>
	/// A dialer trigger with an integer action, a time and a free-text activity change.
	/// </summary>
	[Serializable]
	public class DialerAction : ContactEvents
	{
		private string m_TriggerName = null;
		private int m_Action = 0;
		/// <summary>
		/// Defaults to DateTime.MinValue, unlike Enqueue's override, which defaults to
		/// SqlDateTime.MinValue. The two "unset" values differ, and DateTime.MinValue lies below
		/// the SQL datetime range.
		/// </summary>
		private DateTime m_Time = DateTime.MinValue;
		private string m_ActivityChange = null;

		public string TriggerName
		{
			get{return m_TriggerName;}
			set{m_TriggerName = value;}
		}

		public int Action
		{
			get{return m_Action;}
			set{m_Action = value;}
		}

		public DateTime Time
		{
			get{return m_Time;}
			set{m_Time = value;}
		}		

		public string ActivityChange
		{
			get{return m_ActivityChange;}
			set{m_ActivityChange = value;}
		}
	}
	#endregion
		
	#region RecordingStart
	/// <summary>
	/// Filename and Counter are both strings, so the counter is not treated as a number here.
	/// </summary>
	[Serializable]
	public class RecordingStart : ContactEvents
	{
		private string m_Filename = null;
		private string m_Counter = null;

		public string Filename
		{
			get{return m_Filename;}
			set{m_Filename = value;}
		}

		public string Counter
		{
			get{return m_Counter;}
			set{m_Counter = value;}
		}
	}
	#endregion

	#region RecordingStop
	[Serializable]
	public class RecordingStop : ContactEvents
	{		
	}
	#endregion
	
	#region SetRecordingResourceId
	/// <summary>
	/// Sets which resource a recording belongs to. The id stays null until assigned.
	/// </summary>
	[Serializable]
	public class SetRecordingResourceId : ContactEvents
	{
		private string m_ResourceId = null;

		public string ResourceId
		{
			get{return m_ResourceId;}
			set{m_ResourceId = value;}
		}
	}
	#endregion

	#region SetRecordingForbidden
	/// <summary>
	/// Defaults to false, so recording counts as forbidden only when a sender sets the flag to
	/// true.
	/// </summary>
	[Serializable]
	public class SetRecordingForbidden : ContactEvents
	{
		private bool m_RecordingForbidden = false;

		public bool RecordingForbidden
		{
			get{return m_RecordingForbidden;}
			set{m_RecordingForbidden = value;}
		}
	}
	#endregion

	#region ContactExtraData
	/// <summary>
	/// Derives from Events rather than ContactEvents, so it carries its own ContactId. It adds a
	/// name/value pair tagged with an external contact type.
	/// </summary>
	[Serializable]
	public class ContactExtraData : Events
	{
		/// <summary>
		/// No initialisers: the strings and object start as null and the enum as its zero value,
		/// the same as explicit defaults would give.
		/// </summary>
		private string m_ContactId;
        private ContactExternalTypes m_ContactExternalType;
		private string m_PropertyName;
		/// <summary>
		/// Typed as object, so the runtime serializers behind [Serializable] succeed only if the
		/// stored value's own type is serializable. Otherwise serializing the event throws.
		/// </summary>
		private object m_PropertyValue;
		
        public string ContactId
        {
            get{return m_ContactId;}
            set{m_ContactId = value;}
		}

		public ContactExternalTypes ContactExternalType
		{
			get{return m_ContactExternalType;}
			set{m_ContactExternalType = value;}
		}

		public string PropertyName
		{
			get{return m_PropertyName;}
			set{m_PropertyName = value;}
		}

		public object PropertyValue
		{
			get{return m_PropertyValue;}
			set{m_PropertyValue = value;}
		}		
	}
	#endregion

	#region LogEvent
	/// <summary>
	/// Log entry carried as an event. Type is a bare int with no enum, and the meaning of its
	/// values is not defined in this class.
	/// </summary>
	[Serializable]
	public class LogEvent : Events
	{		
		private string m_Id;
		private string m_UserId;
		private string m_Category;
		private int m_Type;		
		private string m_Message;

		/// <summary>
		/// Explicit public parameterless constructor. Keeping it means adding another constructor
		/// later will not remove parameterless construction.
		/// </summary>
		public LogEvent()
		{
		}
		
		public string Id
		{
			get{return m_Id;}
			set{m_Id = value;}
		}		

		public string UserId
		{
			get{return m_UserId;}
			set{m_UserId = value;}
		}		

		public string Category
		{
			get{return m_Category;}
			set{m_Category = value;}
		}

		public int Type
		{
			get{return m_Type;}
			set{m_Type = value;}
		}
		
		public string Message
		{
			get{return m_Message;}
			set{m_Message = value;}
		}
	}
	#endregion
	
	#region EventserverStateChange
	/// <summary>
	/// Signals an event-server start or stop, depending on whether IsStarted is true or false.
	/// </summary>
	[Serializable]
	public class EventserverStateChange : Events
	{
		/// <summary>
		/// Defaults to false, so an event sent without setting the flag reads as a stop.
		/// </summary>
		private bool m_IsStarted = false;

		public bool IsStarted
		{
			get{return m_IsStarted;}
			set{m_IsStarted = value;}
		}		
	}
	#endregion

	#region StateMachineSave
	/// <summary>
	/// Derives directly from BaseEvent with no fields. The type itself is the whole message.
	/// </summary>
	[Serializable]
	public class StateMachineSave : BaseEvent
	{
	}
	#endregion

	#region StateMachineSendPeakValues
	/// <summary>
	/// Same empty shape as StateMachineSave. Receivers tell the two apart only by their type.
	/// </summary>
	[Serializable]
	public class StateMachineSendPeakValues : BaseEvent
	{
	}
	#endregion
}
