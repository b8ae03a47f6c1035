namespace ZalriRex.Admin
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Runtime.Serialization;
	using System.Xml;
	using ZalriRex.Data;

	/// <summary>
	/// A user of the suite: agent, supervisor or administrator (table Agents). The level columns
	/// are the pre-role rights that the rights converter (043) turns into role memberships.
	/// </summary>
	[Serializable]
	[DBSerializable(TableName = "Agents", Description = "The definitions of agents.")]
	public class Agent : AdminObject
	{
		private string m_Id;
		private string m_Account;
		private string m_PassKey;
		private string m_FirstName;
		private string m_LastName;
		private string m_Description;
		private bool m_Active = true;
		private bool m_Expert;
		private int m_AdministrationLevel;
		private int m_SupervisionLevel;
		private int m_ReportingLevel;
		private int m_RecordingPlaybackLevel;
		private int m_CustomerVisibilityLevel;
		private string m_GroupKey;
		private string m_SupGroupKey;
		private string m_SecurityContextId;
		private string m_OwnerUserId;
		private string m_CallerIdentification;
		private string m_PhoneId;
		private string m_GuiLanguage;
		private string m_Theme;
		private string m_ExternalEmployeeId;
		private int m_AutoReadyDelay = -1;
		private bool? m_WrapupExtendable;
		private int m_WrapupTime = -1;
		private int m_PostWrapupOptionsValue;
		private int m_AddressBookOptionsValue;
		private string m_AddressBookId;
		private XmlDocument m_ExternalData;

		private List<AgentTeam> m_AgentTeams = new List<AgentTeam>();
		private List<AgentSkill> m_AgentSkills = new List<AgentSkill>();
		private List<AgentLanguage> m_AgentLanguages = new List<AgentLanguage>();

		public Agent()
		{
		}

		public Agent(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		[DBPrimaryKeyField]
		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Nullable = false, Description = "The agent unique identifier.")]
		public string Id { get { return m_Id; } set { m_Id = value; } }

		[DBSerializableField(Length = 100, Description = "The account the agent logs in with.")]
		public string Account { get { return m_Account; } set { m_Account = value; } }

		[DBSerializableField(Length = 250, Description = "The agent's password, as AdminAccess.EncryptPassword stores it.")]
		public string PassKey { get { return m_PassKey; } set { m_PassKey = value; } }

		[DBSerializableField(Length = 100, Description = "The first name.")]
		public string FirstName { get { return m_FirstName; } set { m_FirstName = value; } }

		[DBSerializableField(Length = 100, Description = "The last name.")]
		public string LastName { get { return m_LastName; } set { m_LastName = value; } }

		[DBSerializableField(Length = 250, Description = "The description of the agent.")]
		public string Description { get { return m_Description; } set { m_Description = value; } }

		[DBSerializableField(Default = "1", Nullable = false, Description = "Indicates if the agent is active.")]
		public bool Active { get { return m_Active; } set { m_Active = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "Indicates if the agent is an expert.")]
		public bool Expert { get { return m_Expert; } set { m_Expert = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "The administration level.")]
		public int AdministrationLevel { get { return m_AdministrationLevel; } set { m_AdministrationLevel = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "The supervision level.")]
		public int SupervisionLevel { get { return m_SupervisionLevel; } set { m_SupervisionLevel = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "The reporting level.")]
		public int ReportingLevel { get { return m_ReportingLevel; } set { m_ReportingLevel = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "The recording playback level.")]
		public int RecordingPlaybackLevel { get { return m_RecordingPlaybackLevel; } set { m_RecordingPlaybackLevel = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "The customer visibility level.")]
		public int CustomerVisibilityLevel { get { return m_CustomerVisibilityLevel; } set { m_CustomerVisibilityLevel = value; } }

		[DBSerializableField(Length = 100, Description = "The group key.")]
		public string GroupKey { get { return m_GroupKey; } set { m_GroupKey = value; } }

		[DBSerializableField(Length = 100, Description = "The supervision group key.")]
		public string SupGroupKey { get { return m_SupGroupKey; } set { m_SupGroupKey = value; } }

		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Description = "The security context. To be related to SecurityContexts.Id.")]
		public string SecurityContextId { get { return m_SecurityContextId; } set { m_SecurityContextId = value; } }

		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Description = "The owner. To be related to Agents.Id.")]
		public string OwnerUserId { get { return m_OwnerUserId; } set { m_OwnerUserId = value; } }

		[DBSerializableField(Length = 100, Description = "The number presented when the agent calls.")]
		public string CallerIdentification { get { return m_CallerIdentification; } set { m_CallerIdentification = value; } }

		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Description = "The agent's phone. To be related to Phones.Id.")]
		public string PhoneId { get { return m_PhoneId; } set { m_PhoneId = value; } }

		[DBSerializableField(Length = 50, Description = "The language of the agent's interface.")]
		public string GuiLanguage { get { return m_GuiLanguage; } set { m_GuiLanguage = value; } }

		[DBSerializableField(Length = 100, Description = "The theme of the agent's interface.")]
		public string Theme { get { return m_Theme; } set { m_Theme = value; } }

		[DBSerializableField(Length = 100, Description = "The agent's identifier in external systems.")]
		public string ExternalEmployeeId { get { return m_ExternalEmployeeId; } set { m_ExternalEmployeeId = value; } }

		[DBSerializableField(Default = "-1", Nullable = false, Description = "Delay before the agent is ready again (-1: not set).")]
		public int AutoReadyDelay { get { return m_AutoReadyDelay; } set { m_AutoReadyDelay = value; } }

		[DBSerializableField(Description = "Indicates if the wrapup can be extended; null takes the default.")]
		public bool? WrapupExtendable { get { return m_WrapupExtendable; } set { m_WrapupExtendable = value; } }

		[DBSerializableField(Default = "-1", Nullable = false, Description = "The wrapup time (-1: not set).")]
		public int WrapupTime { get { return m_WrapupTime; } set { m_WrapupTime = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "The post wrapup options.")]
		public int PostWrapupOptionsValue { get { return m_PostWrapupOptionsValue; } set { m_PostWrapupOptionsValue = value; } }

		public PostWrapupOption AllowedPostWrapupOptions { get { return PostWrapupOptionHelper.AllowedOptions(m_PostWrapupOptionsValue); } }

		public PostWrapupOption DeniedPostWrapupOptions { get { return PostWrapupOptionHelper.DeniedOptions(m_PostWrapupOptionsValue); } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "The address book options.")]
		public int AddressBookOptionsValue { get { return m_AddressBookOptionsValue; } set { m_AddressBookOptionsValue = value; } }

		public AddressBookOption AddressBookOptions { get { return (AddressBookOption)m_AddressBookOptionsValue; } set { m_AddressBookOptionsValue = (int)value; } }

		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Description = "The address book. To be related to AddressBooks.Id.")]
		public string AddressBookId { get { return m_AddressBookId; } set { m_AddressBookId = value; } }

		[DBSerializableField(Description = "External data.")]
		public XmlDocument ExternalData { get { return m_ExternalData; } set { m_ExternalData = value; } }

		/// <summary>
		/// First and last name, or the account when both are empty.
		/// </summary>
		public string ShortDisplayText
		{
			get
			{
				string name = string.Format("{0} {1}", m_FirstName, m_LastName).Trim();
				return name.Length > 0 ? name : m_Account;
			}
		}

		/// <summary>
		/// The account followed by the names, as lists show an agent.
		/// </summary>
		public string DisplayText
		{
			get { return string.Format("{0} - {1}", m_Account, ShortDisplayText); }
		}

		public List<AgentTeam> AgentTeams { get { return m_AgentTeams; } }

		public List<AgentSkill> AgentSkills { get { return m_AgentSkills; } }

		public List<AgentLanguage> AgentLanguages { get { return m_AgentLanguages; } }

		internal void Load(AgentTeam[] teams)
		{
			m_AgentTeams = new List<AgentTeam>();
			for (int i = 0; i < teams.Length; i++)
				if (teams[i].AgentId.Equals(m_Id))
					m_AgentTeams.Add(teams[i]);
		}

		internal void Load(AgentSkill[] skills)
		{
			m_AgentSkills = new List<AgentSkill>();
			for (int i = 0; i < skills.Length; i++)
				if (skills[i].AgentId.Equals(m_Id))
					m_AgentSkills.Add(skills[i]);
		}

		internal void Load(AgentLanguage[] languages)
		{
			m_AgentLanguages = new List<AgentLanguage>();
			for (int i = 0; i < languages.Length; i++)
				if (languages[i].AgentId.Equals(m_Id))
					m_AgentLanguages.Add(languages[i]);
		}

		/// <summary>
		/// True when this agent and the other one do not belong to the same set of teams.
		/// </summary>
		public bool CheckTeamChanged(Agent other)
		{
			if (other == null || other.m_AgentTeams.Count != m_AgentTeams.Count)
				return true;
			foreach (AgentTeam team in m_AgentTeams)
				if (!other.m_AgentTeams.Exists(t => t.TeamId == team.TeamId))
					return true;
			return false;
		}

		protected override string FullTypeName
		{
			get { return "Agent"; }
		}
	}

	/// <summary>
	/// An agent's membership of a team (table AgentsTeams).
	/// </summary>
	[Serializable]
	[DBSerializable(TableName = "AgentsTeams", Description = "The teams of the agents.")]
	public class AgentTeam : AdminObject
	{
		private string m_AgentId;
		private string m_TeamId;
		private float m_BaseLevel;
		private Team m_Team;

		public AgentTeam()
		{
		}

		public AgentTeam(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		[DBPrimaryKeyField(Ordinal = 0)]
		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Nullable = false, Description = "The agent. To be related to Agents.Id.")]
		public string AgentId { get { return m_AgentId; } set { m_AgentId = value; } }

		[DBPrimaryKeyField(Ordinal = 1)]
		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Nullable = false, Description = "The team. To be related to Teams.Id.")]
		public string TeamId { get { return m_TeamId; } set { m_TeamId = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "The level of the agent in the team.")]
		public float BaseLevel { get { return m_BaseLevel; } set { m_BaseLevel = value; } }

		[DBXmlIgnore]
		public Team Team { get { return m_Team; } }

		internal void Load(Team[] teams)
		{
			m_Team = null;
			for (int i = 0; i < teams.Length; i++)
				if (teams[i].Id.Equals(m_TeamId))
				{
					m_Team = teams[i];
					return;
				}
		}

		protected override string FullTypeName
		{
			get { return "AgentTeam"; }
		}
	}

	/// <summary>
	/// A skill of an agent, with its level (table AgentsSkills).
	/// </summary>
	[Serializable]
	[DBSerializable(TableName = "AgentsSkills", Description = "The skills of the agents.")]
	public class AgentSkill : AdminObject
	{
		private string m_AgentId;
		private string m_SkillId;
		private float m_Level;
		private Skill m_Skill;

		public AgentSkill()
		{
		}

		public AgentSkill(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		[DBPrimaryKeyField(Ordinal = 0)]
		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Nullable = false, Description = "The agent. To be related to Agents.Id.")]
		public string AgentId { get { return m_AgentId; } set { m_AgentId = value; } }

		[DBPrimaryKeyField(Ordinal = 1)]
		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Nullable = false, Description = "The skill. To be related to Skills.Id.")]
		public string SkillId { get { return m_SkillId; } set { m_SkillId = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "The level of the agent in the skill.")]
		public float Level { get { return m_Level; } set { m_Level = value; } }

		[DBXmlIgnore]
		public Skill Skill { get { return m_Skill; } }

		internal void Load(Skill[] skills)
		{
			m_Skill = null;
			for (int i = 0; i < skills.Length; i++)
				if (skills[i].Id.Equals(m_SkillId))
				{
					m_Skill = skills[i];
					return;
				}
		}

		protected override string FullTypeName
		{
			get { return "AgentSkill"; }
		}
	}

	/// <summary>
	/// The settings an agent's client keeps between sessions (table AgentProfile).
	/// </summary>
	[Serializable]
	[DBSerializable(TableName = "AgentProfile", Description = "The profiles of the agents.")]
	public class AgentProfile : AdminObject
	{
		private string m_AgentId;
		private XmlDocument m_Profile;

		public AgentProfile()
		{
		}

		public AgentProfile(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		[DBPrimaryKeyField]
		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Nullable = false, Description = "The agent. To be related to Agents.Id.")]
		public string AgentId { get { return m_AgentId; } set { m_AgentId = value; } }

		[DBSerializableField(Description = "The profile.")]
		public XmlDocument Profile { get { return m_Profile; } set { m_Profile = value; } }

		protected override string FullTypeName
		{
			get { return "AgentProfile"; }
		}
	}
}
