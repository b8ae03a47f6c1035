namespace ZalriRex.Admin
{
	using System;
	using System.Data;
	using System.Runtime.Serialization;
	using System.Xml;
	using ZalriRex.Data;

	/// <summary>
	/// A queue the contacts of activities wait in (table Queues), with its overflow rule and the
	/// estimated-waiting-time settings the ACD applies.
	/// </summary>
	[Serializable]
	[DBSerializable(TableName = "Queues", Description = "The definitions of queues.")]
	public class Queue : AdminObject
	{
		private string m_Id;
		private string m_Description;
		private string m_ShortCode;
		private string m_GroupKey;
		private string m_SupGroupKey;
		private string m_SecurityContextId;
		private string m_OwnerUserId;
		private bool m_Active = true;
		private int m_Type = (int)ZalriRex.MediaType.Voice;
		private bool m_HighPriority;
		private bool m_PickupAllowed;
		private string m_WaitResource;
		private int m_OverflowActionType;
		private string m_OverflowParam;
		private string m_OverflowRerouteParam;
		private string m_OverflowPreprocessorParams;
		private int m_OverflowCondition;
		private float m_OverflowConditionParam;
		private int m_MaxAllowedEWT;
		private int m_EWTDefaultServiceTime = 60;
		private int m_EWTHistoryDuration = 3600;
		private int m_EWTHistoryLength = 10;
		private string m_TimeDependentProfitEvaluator;
		private XmlDocument m_ProfitEvaluatorDefinition;
		private bool? m_PromptForOverflowOverride;
		private string m_OverflowPrompt;
		private int m_OverflowPromptStartingLoop;

		public Queue()
		{
		}

		public Queue(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		[DBPrimaryKeyField]
		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Nullable = false, Description = "The queue unique identifier.")]
		public string Id { get { return m_Id; } set { m_Id = value; } }

		[DBSerializableField(Length = 250, Description = "The description of the queue.")]
		public string Description { get { return m_Description; } set { m_Description = value; } }

		[DBSerializableField(Length = 50, Description = "The short code agents dial to reach the queue.")]
		public string ShortCode { get { return m_ShortCode; } set { m_ShortCode = value; } }

		[DBSerializableField(Length = 100, Description = "The group key.")]
		public string GroupKey { get { return m_GroupKey; } set { m_GroupKey = value; } }

		[DBSerializableField(Length = 100, Description = "The supervision group key.")]
		public string SupGroupKey { get { return m_SupGroupKey; } set { m_SupGroupKey = value; } }

		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Description = "The security context. To be related to SecurityContexts.Id.")]
		public string SecurityContextId { get { return m_SecurityContextId; } set { m_SecurityContextId = value; } }

		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Description = "The owner. To be related to Agents.Id.")]
		public string OwnerUserId { get { return m_OwnerUserId; } set { m_OwnerUserId = value; } }

		[DBSerializableField(Default = "1", Nullable = false, Description = "Indicates if the queue is active.")]
		public bool Active { get { return m_Active; } set { m_Active = value; } }

		[DBSerializableField(Default = "1", Nullable = false, Description = "The media of the queue. To be related to EnumMediaTypes.Id.")]
		public int MediaType { get { return m_Type; } set { m_Type = value; } }

		public MediaType Type { get { return (MediaType)m_Type; } set { m_Type = (int)value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "Indicates if the queue is served first.")]
		public bool HighPriority { get { return m_HighPriority; } set { m_HighPriority = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "Indicates if agents may pick up waiting contacts.")]
		public bool PickupAllowed { get { return m_PickupAllowed; } set { m_PickupAllowed = value; } }

		[DBSerializableField(Length = 250, Description = "The resource playing the waiting.")]
		public string WaitResource { get { return m_WaitResource; } set { m_WaitResource = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "The overflow action. To be related to EnumOverflowActions.Id.")]
		public int OverflowActionType { get { return m_OverflowActionType; } set { m_OverflowActionType = value; } }

		public OverflowAction OverflowActionTypeValue { get { return (OverflowAction)m_OverflowActionType; } set { m_OverflowActionType = (int)value; } }

		[DBSerializableField(Length = 250, Description = "The parameter of the overflow action.")]
		public string OverflowParam { get { return m_OverflowParam; } set { m_OverflowParam = value; } }

		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Description = "The overflow reroute parameter.")]
		public string OverflowRerouteParam { get { return m_OverflowRerouteParam; } set { m_OverflowRerouteParam = value; } }

		[DBSerializableField(Length = -1, Description = "The overflow preprocessor parameters.")]
		public string OverflowPreprocessorParams { get { return m_OverflowPreprocessorParams; } set { m_OverflowPreprocessorParams = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "The overflow condition. To be related to EnumOverflowConditions.Id.")]
		public int OverflowCondition { get { return m_OverflowCondition; } set { m_OverflowCondition = value; } }

		public ZalriRex.OverflowCondition OverflowConditionValue { get { return (ZalriRex.OverflowCondition)m_OverflowCondition; } set { m_OverflowCondition = (int)value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "The threshold of the overflow condition.")]
		public float OverflowConditionParam { get { return m_OverflowConditionParam; } set { m_OverflowConditionParam = value; } }

		[DBSerializableField(Nullable = true, Description = "Overrides the activity's overflow prompt: true plays this queue's prompt, false none; empty keeps the activity's.")]
		public bool? PromptForOverflowOverride { get { return m_PromptForOverflowOverride; } set { m_PromptForOverflowOverride = value; } }

		[DBSerializableField(Length = 250, Nullable = true, Description = "The overflow prompt of this queue.")]
		public string OverflowPrompt { get { return m_OverflowPrompt; } set { m_OverflowPrompt = value; } }

		[DBSerializableField(Default = "0", Nullable = true, Description = "The number of queue loops to skip before prompting for overflow.")]
		public int OverflowPromptStartingLoop { get { return m_OverflowPromptStartingLoop; } set { m_OverflowPromptStartingLoop = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "The highest estimated waiting time accepted (0: no limit).")]
		public int MaxAllowedEWT { get { return m_MaxAllowedEWT; } set { m_MaxAllowedEWT = value; } }

		[DBSerializableField(Default = "60", Nullable = false, Description = "The service time assumed while no history exists.")]
		public int EWTDefaultServiceTime { get { return m_EWTDefaultServiceTime; } set { m_EWTDefaultServiceTime = value; } }

		[DBSerializableField(Default = "3600", Nullable = false, Description = "The duration of the waiting time history.")]
		public int EWTHistoryDuration { get { return m_EWTHistoryDuration; } set { m_EWTHistoryDuration = value; } }

		[DBSerializableField(Default = "10", Nullable = false, Description = "The number of contacts of the waiting time history.")]
		public int EWTHistoryLength { get { return m_EWTHistoryLength; } set { m_EWTHistoryLength = value; } }

		[DBSerializableField(Length = -1, Description = "The definition of the time dependent profit evaluator.")]
		public string TimeDependentProfitEvaluator { get { return m_TimeDependentProfitEvaluator; } set { m_TimeDependentProfitEvaluator = value; } }

		/// <summary>
		/// The queue has a profit evaluator when its definition is set.
		/// </summary>
		public bool ProfitEvaluatorActive { get { return !string.IsNullOrEmpty(m_TimeDependentProfitEvaluator); } }

		/// <summary>
		/// The profit evaluator definition, parsed by InitializeProfitEvaluator.
		/// </summary>
		public XmlDocument ProfitEvaluatorDefinition { get { return m_ProfitEvaluatorDefinition; } }

		/// <summary>
		/// Parses the profit evaluator definition once per load; a definition that is no XML leaves
		/// ProfitEvaluatorDefinition null.
		/// </summary>
		public void InitializeProfitEvaluator()
		{
			m_ProfitEvaluatorDefinition = null;
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(m_TimeDependentProfitEvaluator);
				m_ProfitEvaluatorDefinition = doc;
			}
			catch (XmlException ex)
			{
				AdminAccess.Monitoring.Log(string.Format("Queue {0}: invalid profit evaluator: {1}", m_Id, ex.Message), "AdminAccess");
			}
		}

		protected override string FullTypeName
		{
			get { return "Queue"; }
		}
	}
}
