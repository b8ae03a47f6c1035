namespace ZalriRex.Admin
{
	using System;
	using System.Data;
	using System.Runtime.Serialization;
	using ZalriRex.Data;

	/// <summary>
	/// A right that roles grant on objects (table Rights). Ids are padded with '+', as
	/// "admin+++++++++++++++++++++++++++"; MeaningfulProperties tells which actions count for it.
	/// </summary>
	[Serializable]
	[DBSerializable(TableName = "Rights", Description = "The definitions of rights.")]
	public class Right : AdminObject
	{
		private string m_Id;
		private string m_Description;
		private int m_MeaningfulPropertiesValue = (int)(RightPropertes.List | RightPropertes.Read | RightPropertes.Write | RightPropertes.Create | RightPropertes.Delete | RightPropertes.Power | RightPropertes.Full);

		public Right()
		{
		}

		public Right(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		[DBPrimaryKeyField]
		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Nullable = false, Description = "The right unique identifier.")]
		public string Id { get { return m_Id; } set { m_Id = value; } }

		[DBSerializableField(Length = 250, Description = "The description of the right.")]
		public string Description { get { return m_Description; } set { m_Description = value; } }

		[DBSerializableField(Default = "127", Nullable = false, Description = "The actions (RightPropertes flags) that are meaningful for this right.")]
		public int MeaningfulPropertiesValue { get { return m_MeaningfulPropertiesValue; } set { m_MeaningfulPropertiesValue = value; } }

		public RightPropertes MeaningfulProperties { get { return (RightPropertes)m_MeaningfulPropertiesValue; } set { m_MeaningfulPropertiesValue = (int)value; } }

		protected override string FullTypeName
		{
			get { return "Right"; }
		}
	}

	/// <summary>
	/// An agent's membership of a role (table RoleMembers).
	/// </summary>
	[Serializable]
	[DBSerializable(TableName = "RoleMembers", Description = "The members of the roles.")]
	public class RoleMember : AdminObject
	{
		private string m_AgentId;
		private string m_RoleId;

		public RoleMember()
		{
		}

		public RoleMember(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		[DBPrimaryKeyField(Ordinal = 0)]
		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Nullable = false, Description = "The member. To be related to Agents.Id.")]
		public string AgentId { get { return m_AgentId; } set { m_AgentId = value; } }

		[DBPrimaryKeyField(Ordinal = 1)]
		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Nullable = false, Description = "The role. To be related to Roles.Id.")]
		public string RoleId { get { return m_RoleId; } set { m_RoleId = value; } }

		protected override string FullTypeName
		{
			get { return "RoleMember"; }
		}
	}

	/// <summary>
	/// What a role may do with a right on a secured object (table ObjectsSecurity). Each action is
	/// granted (true), denied (false) or left to the other roles (null). The secured object is
	/// "defaultsetting++++++++++++++++++" for the role's general rights, otherwise a security context.
	/// </summary>
	[Serializable]
	[DBSerializable(TableName = "ObjectsSecurity", Description = "The rights of the roles on the secured objects.")]
	public class ObjectSecurity : AdminObject
	{
		private string m_RoleId;
		private string m_SecuredAdminObjectId;
		private string m_RightId;
		private bool? m_ListAllowed;
		private bool? m_ReadAllowed;
		private bool? m_WriteAllowed;
		private bool? m_CreateAllowed;
		private bool? m_DeleteAllowed;
		private bool? m_PowerUser;
		private bool? m_FullControl;

		public ObjectSecurity()
		{
		}

		public ObjectSecurity(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		[DBPrimaryKeyField(Ordinal = 0)]
		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Nullable = false, Description = "The role. To be related to Roles.Id.")]
		public string RoleId { get { return m_RoleId; } set { m_RoleId = value; } }

		[DBPrimaryKeyField(Ordinal = 1)]
		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Nullable = false, Description = "The secured object: a security context or the default setting.")]
		public string SecuredAdminObjectId { get { return m_SecuredAdminObjectId; } set { m_SecuredAdminObjectId = value; } }

		[DBPrimaryKeyField(Ordinal = 2)]
		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Nullable = false, Description = "The right. To be related to Rights.Id.")]
		public string RightId { get { return m_RightId; } set { m_RightId = value; } }

		[DBSerializableField(Description = "List right.")]
		public bool? ListAllowed { get { return m_ListAllowed; } set { m_ListAllowed = value; } }

		[DBSerializableField(Description = "Read right.")]
		public bool? ReadAllowed { get { return m_ReadAllowed; } set { m_ReadAllowed = value; } }

		[DBSerializableField(Description = "Write right.")]
		public bool? WriteAllowed { get { return m_WriteAllowed; } set { m_WriteAllowed = value; } }

		[DBSerializableField(Description = "Create right.")]
		public bool? CreateAllowed { get { return m_CreateAllowed; } set { m_CreateAllowed = value; } }

		[DBSerializableField(Description = "Delete right.")]
		public bool? DeleteAllowed { get { return m_DeleteAllowed; } set { m_DeleteAllowed = value; } }

		[DBSerializableField(Description = "Power user right.")]
		public bool? PowerUser { get { return m_PowerUser; } set { m_PowerUser = value; } }

		[DBSerializableField(Description = "Full control right.")]
		public bool? FullControl { get { return m_FullControl; } set { m_FullControl = value; } }

		/// <summary>
		/// The value held for one action.
		/// </summary>
		public bool? GetRight(RightAction action)
		{
			switch (action)
			{
				case RightAction.List: return m_ListAllowed;
				case RightAction.Read: return m_ReadAllowed;
				case RightAction.Write: return m_WriteAllowed;
				case RightAction.Create: return m_CreateAllowed;
				case RightAction.Delete: return m_DeleteAllowed;
				case RightAction.Power: return m_PowerUser;
				case RightAction.Full: return m_FullControl;
			}
			return null;
		}

		/// <summary>
		/// True when at least one of the given actions is granted.
		/// </summary>
		public bool HasSomeRights(RightPropertes properties)
		{
			foreach (RightAction action in Enum.GetValues(typeof(RightAction)))
				if ((properties & (RightPropertes)(1 << (int)action)) != 0 && GetRight(action) == true)
					return true;
			return false;
		}

		protected override string FullTypeName
		{
			get { return "ObjectSecurity"; }
		}
	}

	/// <summary>
	/// A group of objects secured together (table SecurityContexts); objects name theirs in
	/// SecurityContextId.
	/// </summary>
	[Serializable]
	[DBSerializable(TableName = "SecurityContexts", Description = "The security contexts.")]
	public class SecurityContext : AdminObject
	{
		private string m_Id;
		private string m_Description;
		private string m_GroupKey;

		public SecurityContext()
		{
		}

		public SecurityContext(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		[DBPrimaryKeyField]
		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Nullable = false, Description = "The security context unique identifier.")]
		public string Id { get { return m_Id; } set { m_Id = value; } }

		[DBSerializableField(Length = 250, Description = "The description of the security context.")]
		public string Description { get { return m_Description; } set { m_Description = value; } }

		[DBSerializableField(Length = 100, Description = "The group key.")]
		public string GroupKey { get { return m_GroupKey; } set { m_GroupKey = value; } }

		protected override string FullTypeName
		{
			get { return "SecurityContext"; }
		}
	}

	/// <summary>
	/// What a supervisor may see (table ViewRestrictions): a target of TargetType, allowed or not,
	/// the restrictions of one user applying in Precedence order.
	/// </summary>
	[Serializable]
	[DBSerializable(TableName = "ViewRestrictions", Description = "The view restrictions of the supervisors.")]
	public class ViewRestriction : AdminObject
	{
		private string m_UserId;
		private string m_TargetId;
		private int m_TargetType;
		private bool m_Allowed = true;
		private int m_Precedence;
		private bool m_IncludeChildren;
		private int m_InformationLevel;

		public ViewRestriction()
		{
		}

		public ViewRestriction(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		[DBPrimaryKeyField(Ordinal = 0)]
		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Nullable = false, Description = "The restricted user. To be related to Agents.Id.")]
		public string UserId { get { return m_UserId; } set { m_UserId = value; } }

		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Description = "The target of the restriction.")]
		public string TargetId { get { return m_TargetId; } set { m_TargetId = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "The type of the target (RestrictionTargetType).")]
		public int TargetType { get { return m_TargetType; } set { m_TargetType = value; } }

		public RestrictionTargetType TargetTypeValue { get { return (RestrictionTargetType)m_TargetType; } set { m_TargetType = (int)value; } }

		[DBSerializableField(Default = "1", Nullable = false, Description = "Indicates if the target is allowed or denied.")]
		public bool Allowed { get { return m_Allowed; } set { m_Allowed = value; } }

		[DBPrimaryKeyField(Ordinal = 1)]
		[DBSerializableField(Default = "0", Nullable = false, Description = "The order in which the user's restrictions apply.")]
		public int Precedence { get { return m_Precedence; } set { m_Precedence = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "Indicates if the restriction applies to the target's children.")]
		public bool IncludeChildren { get { return m_IncludeChildren; } set { m_IncludeChildren = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "The level of information shown.")]
		public int InformationLevel { get { return m_InformationLevel; } set { m_InformationLevel = value; } }

		public RestrictionInformationLevel InformationLevelValue { get { return (RestrictionInformationLevel)m_InformationLevel; } set { m_InformationLevel = (int)value; } }

		protected override string FullTypeName
		{
			get { return "ViewRestriction"; }
		}
	}
}
