namespace ZalriRex.Admin
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Runtime.Serialization;
	using System.Xml;
	using ZalriRex.Data;

	/// <summary>
	/// A team of agents (table Teams); its cross points tell which queues it serves.
	/// </summary>
	[Serializable]
	[DBSerializable(TableName = "Teams", Description = "The definitions of teams.")]
	public class Team : AdminObject
	{
		private string m_Id;
		private string m_Description;
		private string m_GroupKey;
		private string m_SecurityContextId;
		private string m_OwnerUserId;
		private float m_Cost;
		private string m_PauseGroup;
		private int m_AutoReadyDelay = -1;
		private bool? m_WrapupExtendable;
		private int m_WrapupTime = -1;
		private int m_PostWrapupOptionsValue;
		private int m_AddressBookOptionsValue;
		private string m_AddressBookId;
		private XmlDocument m_ExternalData;
		private List<TeamCrossPoint> m_CrossPoints = new List<TeamCrossPoint>();

		public Team()
		{
		}

		public Team(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		[DBPrimaryKeyField]
		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Nullable = false, Description = "The team unique identifier.")]
		public string Id { get { return m_Id; } set { m_Id = value; } }

		[DBSerializableField(Length = 250, Description = "The description of the team.")]
		public string Description { get { return m_Description; } set { m_Description = value; } }

		[DBSerializableField(Length = 100, Description = "The group key.")]
		public string GroupKey { get { return m_GroupKey; } set { m_GroupKey = value; } }

		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Description = "The security context. To be related to SecurityContexts.Id.")]
		public string SecurityContextId { get { return m_SecurityContextId; } set { m_SecurityContextId = value; } }

		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Description = "The owner. To be related to Agents.Id.")]
		public string OwnerUserId { get { return m_OwnerUserId; } set { m_OwnerUserId = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "The cost of the team.")]
		public float Cost { get { return m_Cost; } set { m_Cost = value; } }

		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Description = "The group of the pauses the team's agents may take. To be related to Pauses.GroupId.")]
		public string PauseGroup { get { return m_PauseGroup; } set { m_PauseGroup = value; } }

		[DBSerializableField(Default = "-1", Nullable = false, Description = "Delay before the agents are ready again (-1: not set).")]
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

		public List<TeamCrossPoint> CrossPoints { get { return m_CrossPoints; } }

		internal void Load(TeamCrossPoint[] crossPoints)
		{
			m_CrossPoints = new List<TeamCrossPoint>();
			for (int i = 0; i < crossPoints.Length; i++)
				if (crossPoints[i].TeamId.Equals(m_Id))
					m_CrossPoints.Add(crossPoints[i]);
		}

		protected override string FullTypeName
		{
			get { return "Team"; }
		}
	}
}
