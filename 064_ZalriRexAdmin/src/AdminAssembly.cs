/*
 * Declares three database-mapped admin entities (skills, special days and team-to-queue
 * crosspoints), the callback signatures for entity change events and dialer rule evaluation, and a
 * set of enumerations. Each entity keeps private fields behind plain properties; attributes on the
 * class name its table, and attributes on each property give the column's length, collation,
 * nullability and default. Equality and hashing of each entity are passed straight to the base
 * class. TeamCrossPoint also holds an in-memory Queue reference, which LinkQueue resolves by
 * matching QueueId against a supplied array.
 */
using System;
namespace ZalriRex.Admin
{
	#region Types

	/// <summary>
	/// A skill row in the Skills table, keyed by its fixed-length Id.
	/// </summary>
	[Serializable]
	[ZalriRex.Data.DBSerializable(Description="Defines the skills.",TableName="Skills")]
	public class Skill : AdminObject
	{
		private string m_Id;
		private string m_Description;
		private System.String m_GroupKey;
		private System.Xml.XmlDocument m_ExternalData;
		private bool m_RelatedToOutboundAvailability;

		public Skill()
		{
		}

		/// <summary>
		/// Assigns none of the fields declared in this class; all restoration is left to the base
		/// constructor.
		/// </summary>
		public Skill(System.Runtime.Serialization.SerializationInfo info,System.Runtime.Serialization.StreamingContext context) : base(info,context)
		{
		}

		/// <summary>
		/// Copies each field by assignment, so the clone and the source share one XmlDocument
		/// instance, and an edit to ExternalData through either one shows in both.
		/// </summary>
		public Skill(Skill src) : base(src)
		{
			m_Id=src.m_Id;
			m_Description=src.m_Description;
			m_GroupKey=src.m_GroupKey;
			m_ExternalData=src.m_ExternalData;
			m_RelatedToOutboundAvailability=src.m_RelatedToOutboundAvailability;
		}

		/// <summary>
		/// Primary key stored as char(32) with a binary collation, so SQL comparisons of ids are
		/// case-sensitive and shorter ids are space-padded to 32 characters in the column.
		/// </summary>
		[ZalriRex.Data.DBPrimaryKeyField]
		[ZalriRex.Data.DBSerializableField(Length=32,Collate="Latin1_General_BIN",Nullable=false,FieldType=System.Data.SqlDbType.Char,Description="The skill identifier.")]
		public string Id
		{
			get
			{
				return m_Id;
			}
			set
			{
				m_Id=value;
			}
		}

		[ZalriRex.Data.DBSerializableField(Length=250,Description="The description of the skill.")]
		public string Description
		{
			get
			{
				return m_Description;
			}
			set
			{
				m_Description=value;
			}
		}

		[ZalriRex.Data.DBSerializableField(Length=100,Description="Skill group key")]
		public System.String GroupKey
		{
			get
			{
				return m_GroupKey;
			}
			set
			{
				m_GroupKey = value;
			}
		}

		/// <summary>
		/// The column is nullable and defaults to 0, but the field is a plain bool, so an object
		/// built in code starts as false.
		/// </summary>
		[ZalriRex.Data.DBSerializableField(Default="0",Description="Indicates if the skill must interpreted as available for outbound",Nullable=true)]
		public bool RelatedToOutboundAvailability
		{
			get
			{
				return m_RelatedToOutboundAvailability;
			}
			set
			{
				m_RelatedToOutboundAvailability = value;
			}
		}

		/// <summary>
		/// Stored as a whole XML document; null is kept as null by the property itself.
		/// </summary>
		[ZalriRex.Data.DBSerializableField(Description="External data.")]
		public System.Xml.XmlDocument ExternalData
		{
			get
			{
				return m_ExternalData;
			}
			set
			{
				m_ExternalData=value;
			}
		}
	
		/// <summary>
		/// Equals and GetHashCode both pass to the base, which keeps the pair consistent for use in
		/// hashed collections.
		/// </summary>
		public override bool Equals(object obj)
		{
			return(base.Equals(obj));
		}

		public override int GetHashCode()
		{
			return(base.GetHashCode());
		}
	
		/// <summary>
		/// A fixed short type code; the three classes here each return a different one ("aa", "o"
		/// and "ae").
		/// </summary>
		protected override System.String FullTypeName
		{
			get { return("aa"); }
		}
	}

	/// <summary>
	/// The date is split into separate Day, Month and Year integers with no range or calendar
	/// check, so any combination set here is kept as given.
	/// </summary>
	[Serializable]
	[ZalriRex.Data.DBSerializable(Description="Defines special days",TableName="SpecialDays")]
	public class SpecialDay : AdminObject
	{
		private string m_Id;
		private string m_PlanningId;
		private string m_Description;
		private string m_PlanningToApply;
		private int m_Day;
		private int m_Month;
		private int m_Year;
		/// <summary>
		/// Has no column attribute and is not assigned anywhere in this class; it is filled only
		/// through the PlanningObjToApply setter.
		/// </summary>
		private Planning m_PlanningObjToApply;
		private bool m_Closed;
		private int m_StartRange;
		private int m_EndRange;

		public SpecialDay()
		{
		}

		public SpecialDay(System.Runtime.Serialization.SerializationInfo info,System.Runtime.Serialization.StreamingContext context) : base(info,context)
		{
		}

		[ZalriRex.Data.DBSerializableField(Length=32,Collate="Latin1_General_BIN",Nullable=false,FieldType=System.Data.SqlDbType.Char,Description="The special day unique identifier.")]
		[ZalriRex.Data.DBPrimaryKeyField]
		public string Id
		{
			get
			{
				return m_Id;
			}
			set
			{
				m_Id=value;
			}
		}

		[ZalriRex.Data.DBSerializableField(Length=250,Description="Special day description.")]
		public string Description
		{
			get
			{
				return m_Description;
			}
			set
			{
				m_Description=value;
			}
		}

		/// <summary>
		/// Required column naming the planning that owns this special day.
		/// </summary>
		[ZalriRex.Data.DBSerializableField(Length=32,Collate="Latin1_General_BIN",Nullable=false,FieldType=System.Data.SqlDbType.Char,Description="The planning id of the owning planning.")]
		public string PlanningId
		{
			get
			{
				return m_PlanningId;
			}
			set
			{
				m_PlanningId=value;
			}
		}

		/// <summary>
		/// Nullable, unlike PlanningId, so a special day may name no planning to apply.
		/// </summary>
		[ZalriRex.Data.DBSerializableField(Length=32,Collate="Latin1_General_BIN",Nullable=true,FieldType=System.Data.SqlDbType.Char,Description="The planning id of the planning to apply.")]
		public string PlanningTopApply
		{
			get
			{
				return m_PlanningToApply;
			}
			set
			{
				m_PlanningToApply=value;
			}
		}

		[ZalriRex.Data.DBSerializableField(Description="The day part of the special day.",Nullable=false)]
		public int Day
		{
			get
			{
				return m_Day;
			}
			set
			{
				m_Day=value;
			}
		}

		[ZalriRex.Data.DBSerializableField(Description="The month part of the special day.",Nullable=false)]
		public int Month
		{
			get
			{
				return m_Month;
			}
			set
			{
				m_Month=value;
			}
		}

		[ZalriRex.Data.DBSerializableField(Description="The year part of the special day.",Nullable=false)]
		public int Year
		{
			get
			{
				return m_Year;
			}
			set
			{
				m_Year=value;
			}
		}

		/// <summary>
		/// Column default is 1, while the bool field starts as false for an object built in code.
		/// </summary>
		[ZalriRex.Data.DBSerializableField(Default="1",Description="Indicates if the special day defines a closed day.",Nullable=true)]
		public bool Closed
		{
			get
			{
				return m_Closed;
			}
			set
			{
				m_Closed = value;
			}
		}

		/// <summary>
		/// Nullable column backed by a non-nullable int, which starts at 0 for an object built in
		/// code.
		/// </summary>
		[ZalriRex.Data.DBSerializableField(Description="The starting time of the special day.",Nullable=true)]
		public int StartRange
		{
			get
			{
				return m_StartRange;
			}
			set
			{
				m_StartRange = value;
			}
		}

		[ZalriRex.Data.DBSerializableField(Description="The end time of the special day.",Nullable=true)]
		public int EndRange
		{
			get
			{
				return m_EndRange;
			}
			set
			{
				m_EndRange = value;
			}
		}

		/// <summary>
		/// Has no column attribute and lives only in memory next to the PlanningTopApply id.
		/// </summary>
		public Planning PlanningObjToApply
		{
			get { return(m_PlanningObjToApply); }
			set { m_PlanningObjToApply=value; }
		}

		public override bool Equals(object obj)
		{
			return(base.Equals(obj));
		}

		public override int GetHashCode()
		{
			return(base.GetHashCode());
		}

		
		protected override System.String FullTypeName
		{
			get { return("o"); }
		}
	}

	/// <summary>
	/// Links a team to a queue with a base level and a wait-time window, optionally scoped to a
	/// planning.
	/// </summary>
	[Serializable]
	[ZalriRex.Data.DBSerializable(Description="Defines how teams are related to queues.",TableName="TeamsCrossPoints")]
	public class TeamCrossPoint : AdminObject
	{
		private string m_Id;
		private string m_TeamId;
		private string m_QueueId;
		private float m_BaseLevel;
		private Queue m_Queue;
		private string m_PlanningId;
		private float m_MaxWaitTime;
		private float m_MinWaitTime;

		public TeamCrossPoint()
		{
		}

		public TeamCrossPoint(System.Runtime.Serialization.SerializationInfo info,System.Runtime.Serialization.StreamingContext context) : base(info,context)
		{
		}

		/// <summary>
		/// The default asks the database to generate a new GUID and strip its dashes, which leaves
		/// 32 hex characters to fill the char(32) key.
		/// </summary>
		[ZalriRex.Data.DBSerializableField(Default="#replace(CONVERT([char](50),newid(),(0)),'-','')",Length=32,Collate="Latin1_General_BIN",Nullable=false,FieldType=System.Data.SqlDbType.Char,Description="The unique identifier of the crosspoint.")]
		[ZalriRex.Data.DBPrimaryKeyField]
		public string Id
		{
			get
			{
				return m_Id;
			}
			set
			{
				m_Id=value;
			}
		}
		
		[ZalriRex.Data.DBSerializableField(Length=32,Collate="Latin1_General_BIN",Nullable=false,FieldType=System.Data.SqlDbType.Char,Description="The identifier of a queue related to the current crosspoint. (To relate to Queues.Id)")]
		public string QueueId
		{
			get
			{
				return m_QueueId;
			}
			set
			{
				m_QueueId=value;
			}
		}

		/// <summary>
		/// Unlike QueueId, this column does not set Nullable=false.
		/// </summary>
		[ZalriRex.Data.DBSerializableField(Length=32,Collate="Latin1_General_BIN",FieldType=System.Data.SqlDbType.Char,Description="The identifier of the team related to the current crosspoint. (To relate with Teams.Id)")]
		public string TeamId
		{
			get
			{
				return m_TeamId;
			}
			set
			{
				m_TeamId=value;
			}
		}

		[ZalriRex.Data.DBSerializableField(Length=32,Collate="Latin1_General_BIN",FieldType=System.Data.SqlDbType.Char,Description="The identifier of a planning related with the current crosspoint.")]
		public string PlanningId
		{
			get
			{
				return m_PlanningId;
			}
			set
			{
				m_PlanningId=value;
			}
		}

		/// <summary>
		/// Stored in a SQL float column while the field is a single-precision float.
		/// </summary>
		[ZalriRex.Data.DBSerializableField(Description="The level of the team on the queue. This is the starting value as it can be time dependant.",Nullable=false,FieldType=System.Data.SqlDbType.Float)]
		public float BaseLevel
		{
			get
			{
				return m_BaseLevel;
			}
			set
			{
				m_BaseLevel=value;
			}
		}

		[ZalriRex.Data.DBSerializableField(Description="The maximum waiting time allowed on the current crosspoint (after that treshold, the crosspoint becomes inactive).",Nullable=false,FieldType=System.Data.SqlDbType.Float)]
		public float MaxWaitTime
		{
			get
			{
				return m_MaxWaitTime;
			}
			set
			{
				m_MaxWaitTime=value;
			}
		}

		[ZalriRex.Data.DBSerializableField(Description="The minimum waiting time required to activate the current crosspoint.",Nullable=false,FieldType=System.Data.SqlDbType.Float)]
		public float MinWaitTime
		{
			get
			{
				return m_MinWaitTime;
			}
			set
			{
				m_MinWaitTime=value;
			}
		}

		/// <summary>
		/// Not mapped to a column; it is set by LinkQueue or through this setter.
		/// </summary>
		public Queue Queue
		{
			get
			{
				return m_Queue;
			}
			set
			{
				m_Queue=value;
			}
		}

		/// <summary>
		/// Resolves m_Queue from m_QueueId by a linear scan, and the first match wins. For example,
		/// with QueueId "Q2" and queues whose ids are Q1, Q2 and Q2 again, it links the first Q2.
		/// The array, and every element and its Id up to the match, must be non-null or the scan
		/// throws.
		/// </summary>
		internal void LinkQueue(Queue[] queues)
		{
			// Cleared first so that a link from an earlier call does not survive when no queue
			// matches now, or when QueueId is null.
			m_Queue=null;

			for(int i=0;i < queues.Length;i++)
			{
				// string.Equals is ordinal and case-sensitive, matching the binary collation of
				// the id columns; a null m_QueueId never matches.
				if(queues[i].Id.Equals(m_QueueId))
				{
					m_Queue=queues[i];
					break;
				}
			}
		}
	
		public override bool Equals(object obj)
		{
			return(base.Equals(obj));
		}

		public override int GetHashCode()
		{
			return(base.GetHashCode());
		}
	
		protected override System.String FullTypeName
		{
			get
			{
				return("ae");
			}
		}
	}

	#endregion

	#region Delegates

	/// <summary>
	/// Added and Deleted handlers receive the single affected object, while Updated and TeamChanged
	/// handlers receive both the old and the new value.
	/// </summary>
	public delegate void AddressBookAddedDelegate(AddressBook added);
	public delegate void AddressBookDeletedDelegate(AddressBook deleted);
	public delegate void AddressBookUpdatedDelegate(AddressBook oldValue,AddressBook newValue);
	public delegate void AgentAddedDelegate(Agent added);
	public delegate void AgentDeletedDelegate(Agent deleted);
	public delegate void AgentTeamChangedDelegate(Agent oldValue,Agent newValue);
	public delegate void AgentUpdatedDelegate(Agent oldValue,Agent newValue);
	public delegate void AmdSettingsAddedDelegate(AmdSettings added);
	public delegate void AmdSettingsDeletedDelegate(AmdSettings deleted);
	public delegate void AmdSettingsUpdatedDelegate(AmdSettings oldValue,AmdSettings newValue);
	public delegate void AppointmentsContextAddedDelegate(AppointmentsContext added);
	public delegate void AppointmentsContextDeletedDelegate(AppointmentsContext deleted);
	public delegate void AppointmentsContextUpdatedDelegate(AppointmentsContext oldValue,AppointmentsContext newValue);
	public delegate void CallbackRuleAddedDelegate(CallbackRule added);
	public delegate void CallbackRuleDeletedDelegate(CallbackRule deleted);
	public delegate void CallbackRuleUpdatedDelegate(CallbackRule oldValue,CallbackRule newValue);
	public delegate void CampaignAddedDelegate(Campaign added);
	public delegate void CampaignDeletedDelegate(Campaign deleted);
	public delegate void CampaignUpdatedDelegate(Campaign oldValue,Campaign newValue);
	public delegate void CarrierAddedDelegate(Carrier added);
	public delegate void CarrierDeletedDelegate(Carrier deleted);
	public delegate void CarrierUpdatedDelegate(Carrier oldValue,Carrier newValue);
	public delegate int CheckBlackListDelegate(string destination,int dialingMode);
	public delegate void DialingGroupComputationNeededDelegate();
	/// <summary>
	/// The ref parameters let a handler rewrite the destination, originator, carrier, resource and
	/// selected carrier in place. blackListed is an out parameter, so every handler must assign it,
	/// and blacklistMethod is passed in for the handler to call for the check.
	/// </summary>
	public delegate void EvaluateDialerNumberingRulesDelegate(OutboundActivity outact,IActivity act,string dialId,string strLocationId,ref string destination,ref string strOriginator,ref string strCarrierId,ref string strResourceId,bool blackListVerified,bool preventBlackListReEvaluation,ref string selectedCarrier,out bool blackListed,CheckBlackListDelegate blacklistMethod,int dialingMode);

	#endregion

	#region Enumerations

	public enum AddressBookOption
	{
		None,
		Append,
		Subtract,
		Replace
	}

	public enum AppointmentRule
	{
		None,
		FirstFreeSlot,
		FillFactor,
		RestrictedFillFactor
	}

	public enum AdministrationLevel
	{
		None,
		ReadOnly,
		ModifyOnly,
		Full,
		Restricted
	}
	/// <summary>
	/// The values are powers of two so they combine bitwise; HumanResources | DataManagement is 3,
	/// and None (0) means no restriction bit is set.
	/// </summary>
	[Flags]
	public enum AdministrationRestriction : int
	{
		None							= 0,
		HumanResources					= 1,
		DataManagement					= 2
	}
	public enum DataManagementAction
	{
		None,
		Recycle,
		Include,
		Exclude,
		Delete,
		ChangeTargetHandler,
		Export,
		EvaluateAreas,
		SetMaxDialAttempts,
		RecycleTargetedCallbacks
	}

	#endregion
}
