/*
 * Stores one action of a callback rule as a row of the CallbackRuleActions table, keyed by the
 * rule reference together with a precedence number. Its columns hold an end reason with a
 * consecutive-occurrence count and a callback flag, plus an action code with its delay, fixed
 * time, validity, dialing-mode override and flags. The int codes for end reason and action also
 * have enum views that share their backing fields. Instances are built empty, copied field by
 * field from another instance, or created through AdminObject's deserialization constructor.
 */
namespace ZalriRex.Admin
{
	using System;
	using System.Data;
	using System.Runtime.Serialization;
	using ZalriRex.Data;

	[Serializable()]
	[DBSerializable(TableName = "CallbackRuleActions", Description = "Defines callback rule actions")]
	public class CallbackRuleAction : AdminObject
	{
		// Attributes
		private string m_CallbackRule;
		private int m_Precedence;
		private int m_ConsecutiveStatusCount;
		private int m_EndReason;
		private bool m_Callback;
		private int m_Action;
		private int m_RelativeDelay;
		private int m_FixedTime;
		private int m_Validity;
		private int m_DialingModeOverride;
		private bool m_ForceProgressive;
		private bool m_LooseTarget;
		private bool m_GenerateSupervisionAlert;
		private string m_Id;

		// Constructors
		public CallbackRuleAction()
		{}

		/// <summary>
		/// Copies all fourteen backing fields, including the key pair CallbackRule and Precedence
		/// and the Id, so the copy carries the same primary key values as src until they are
		/// changed. AdminObject state is not taken from src, and a null src throws
		/// NullReferenceException.
		/// </summary>
		public CallbackRuleAction(CallbackRuleAction src)
		{
			this.m_CallbackRule = src.m_CallbackRule;
			this.m_Precedence = src.m_Precedence;
			this.m_ConsecutiveStatusCount = src.m_ConsecutiveStatusCount;
			this.m_EndReason = src.m_EndReason;
			this.m_Callback = src.m_Callback;
			this.m_Action = src.m_Action;
			this.m_RelativeDelay = src.m_RelativeDelay;
			this.m_FixedTime = src.m_FixedTime;
			this.m_Validity = src.m_Validity;
			this.m_ForceProgressive = src.m_ForceProgressive;
			this.m_DialingModeOverride = src.m_DialingModeOverride;
			this.m_LooseTarget = src.m_LooseTarget;
			this.m_GenerateSupervisionAlert = src.m_GenerateSupervisionAlert;
			this.m_Id = src.m_Id;
		}

		/// <summary>
		/// Passes the serialization data to AdminObject's constructor; this body reads no field
		/// itself.
		/// </summary>
		public CallbackRuleAction(SerializationInfo info, StreamingContext context)
			: base( info, context )
		{}

		// Properties
		[DBSerializableField(Nullable = false, FieldType = SqlDbType.Char, Length = 32
			, Description = "The reference to the callback rule.", Collate = "Latin1_General_BIN")]
		[DBPrimaryKeyField(Ordinal = 0)]
		public string CallbackRule
		{
			get { return m_CallbackRule; }
			set { m_CallbackRule = value; }
		}

		/// <summary>
		/// Id is not part of the primary key and is nullable. Its column default builds an
		/// identifier from SQL Server's newid() with the hyphens stripped out by replace.
		/// </summary>
		[DBSerializableField(Nullable = true, FieldType = SqlDbType.Char, Length = 32
			, Description = "The unique identifier."
			, Collate = "Latin1_General_BIN", Default="#replace(CONVERT([char](50),newid(),(0)),'-','')")]
		public string Id
		{
			get { return m_Id; }
			set { m_Id = value; }
		}

		/// <summary>
		/// Second key column after CallbackRule at ordinal 0, so each pair must be unique: rule R
		/// can have rows with precedence 1 and 2, but not two rows with 1.
		/// </summary>
		[DBSerializableField(Nullable = false
			, Description = "Defines the order of the rules")]
		[DBPrimaryKeyField(Ordinal = 1)]
		public int Precedence
		{
			get { return m_Precedence; }
			set { m_Precedence = value; }
		}

		[DBSerializableField(Nullable = false
			, Description = "Indicates the number of consecutive end reasons detected")]
		public int ConsecutiveStatusCount
		{
			get { return m_ConsecutiveStatusCount; }
			set { m_ConsecutiveStatusCount = value; }
		}

		[DBSerializableField(Nullable = false
			, Description = "Indicates the end reason associated to the rule")]
		public int EndReason
		{
			get { return m_EndReason; }
			set { m_EndReason = value; }
		}

		/// <summary>
		/// Enum view of m_EndReason with no column attribute. Setting EndReason to 5 makes this
		/// return (DialDisconnectionReason)5, whether or not that value is a named member.
		/// </summary>
		public DialDisconnectionReason DialDisconnectionReason
		{
			get { return (DialDisconnectionReason)m_EndReason; }
			set { m_EndReason = (int)value; }
		}

		[DBSerializableField(Nullable = false
			, Description = "Specify if the endreaon applies to callback")]
		public bool Callback
		{
			get { return m_Callback; }
			set { m_Callback = value; }
		}

		[DBSerializableField(Nullable = false
			, Description = "Indicates the action to take when the rule matches")]
		public int Action
		{
			get { return m_Action; }
			set { m_Action = value; }
		}

		/// <summary>
		/// Enum view over m_Action, the same field the Action column exposes, so writing either
		/// property changes both.
		/// </summary>
		public QualificationAction ActionValue
		{
			get { return (QualificationAction)m_Action; }
			set { m_Action = (int)value; }
		}

		[DBSerializableField(Nullable = false
			, Description = "Indicates the relative delay associated to the action")]
		public int RelativeDelay
		{
			get { return m_RelativeDelay; }
			set { m_RelativeDelay = value; }
		}

		[DBSerializableField(Nullable = false
			, Description = "Indicates when the action should take place")]
		public int FixedTime
		{
			get { return m_FixedTime; }
			set { m_FixedTime = value; }
		}

		[DBSerializableField(Nullable = false
			, Description = "The callback validity associated to the rule")]
		public int Validity
		{
			get { return m_Validity; }
			set { m_Validity = value; }
		}

		[DBSerializableField(Nullable = false
			, Description = "Indicates if the new action must be done in progressive")]
		public bool ForceProgressive
		{ 
			get { return m_ForceProgressive; }
			set { m_ForceProgressive = value; }
		}

		/// <summary>
		/// Nullable column over a plain int field, which reads 0 in a new instance until set.
		/// </summary>
		[DBSerializableField(Nullable = true
			, Description = "Indicates if the new action must be done in progressive")]
		public int DialingModeOverride
		{
			get { return m_DialingModeOverride;	}
			set { m_DialingModeOverride = value; }
		}

		/// <summary>
		/// Like GenerateSupervisionAlert below, this column is nullable, but the bool field reads
		/// false until set.
		/// </summary>
		[DBSerializableField(Nullable = true
			, Description = "Indicates if target handler is reset when reprogramming a callback")]
		public bool LooseTarget
		{
			get { return m_LooseTarget; }
			set { m_LooseTarget = value; }
		}
		
		[DBSerializableField(Nullable = true
			, Description = "Indicates if a supervision alert must be generated when the rule is applied.")]
		public bool GenerateSupervisionAlert
		{
			get { return m_GenerateSupervisionAlert; }
			set { m_GenerateSupervisionAlert = value; }
		}

		public override bool Equals(Object obj)
		{
			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		#region Specific to GenericAdmin

		protected override string FullTypeName
		{
			get { return "Admin.DataBaseImpl.CallbackRuleAction"; }
		}

		#endregion
	}
}
