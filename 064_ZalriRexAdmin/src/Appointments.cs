namespace ZalriRex.Admin
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Runtime.Serialization;
	using System.Xml;
	using ZalriRex.Data;

	/// <summary>
	/// The settings of an appointments agenda (table AppointmentsContexts): its opening times, slot
	/// granularity, areas, members, skills and languages, and the database holding the appointments.
	/// </summary>
	[Serializable]
	[DBSerializable(TableName = "AppointmentsContexts", Description = "Defines appointments settings contexts")]
	public class AppointmentsContext : AdminObject
	{
		private string m_Id;
		private string m_Description;
		private string m_GroupKey;
		private string m_DatabaseName;
		private string m_PlanningId;
		private int m_StartTime = 8 * 60;
		private int m_EndTime = 18 * 60;
		private int m_Granularity = 15;
		private int m_DefaultAppointmentDuration = 30;
		private int m_InitialDelay;
		private List<AppointmentsArea> m_Areas = new List<AppointmentsArea>();
		private List<AppointmentsMember> m_Members = new List<AppointmentsMember>();
		private List<AppointmentsSkill> m_Skills = new List<AppointmentsSkill>();
		private List<AppointmentsLanguage> m_Languages = new List<AppointmentsLanguage>();

		public AppointmentsContext()
		{
		}

		public AppointmentsContext(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		[DBPrimaryKeyField]
		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Nullable = false, Description = "The context unique identifier.")]
		public string Id { get { return m_Id; } set { m_Id = value; } }

		[DBSerializableField(Length = 250, Description = "The description of the context.")]
		public string Description { get { return m_Description; } set { m_Description = value; } }

		[DBSerializableField(Length = 100, Description = "The group key.")]
		public string GroupKey { get { return m_GroupKey; } set { m_GroupKey = value; } }

		[DBSerializableField(Length = 250, Description = "The database holding the appointments.")]
		public string DatabaseName { get { return m_DatabaseName; } set { m_DatabaseName = value; } }

		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Description = "The planning of the context. To be related to Planning.Id.")]
		public string PlanningId { get { return m_PlanningId; } set { m_PlanningId = value; } }

		[DBSerializableField(Default = "480", Nullable = false, Description = "The first time of the day, in minutes from midnight.")]
		public int StartTime { get { return m_StartTime; } set { m_StartTime = value; } }

		[DBSerializableField(Default = "1080", Nullable = false, Description = "The last time of the day, in minutes from midnight.")]
		public int EndTime { get { return m_EndTime; } set { m_EndTime = value; } }

		/// <summary>
		/// A time of the day (StartTime, EndTime) as a date whose TimeOfDay it is.
		/// </summary>
		public static DateTime ConvertToDateTime(int minutesOfDay)
		{
			return DateTime.MinValue.AddMinutes(minutesOfDay);
		}

		[DBSerializableField(Default = "15", Nullable = false, Description = "The length of a slot in minutes.")]
		public int Granularity { get { return m_Granularity; } set { m_Granularity = value; } }

		[DBSerializableField(Default = "30", Nullable = false, Description = "The length of an appointment in minutes.")]
		public int DefaultAppointmentDuration { get { return m_DefaultAppointmentDuration; } set { m_DefaultAppointmentDuration = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "The hours before the first slot that can be taken.")]
		public int InitialDelay { get { return m_InitialDelay; } set { m_InitialDelay = value; } }

		public List<AppointmentsArea> Areas { get { return m_Areas; } }

		public List<AppointmentsMember> Members { get { return m_Members; } }

		public List<AppointmentsSkill> Skills { get { return m_Skills; } }

		public List<AppointmentsLanguage> Languages { get { return m_Languages; } }

		internal void Load(AppointmentsMember[] members)
		{
			m_Members = new List<AppointmentsMember>();
			foreach (AppointmentsMember member in members)
				if (m_Id.Equals(member.Context))
					m_Members.Add(member);
		}

		internal void Load(AppointmentsArea[] areas)
		{
			m_Areas = new List<AppointmentsArea>();
			foreach (AppointmentsArea area in areas)
				if (m_Id.Equals(area.Context))
					m_Areas.Add(area);
			m_Areas.Sort((a, b) => a.DisplayOrder.CompareTo(b.DisplayOrder));
		}

		internal void Load(AppointmentsSkill[] skills)
		{
			m_Skills = new List<AppointmentsSkill>();
			foreach (AppointmentsSkill skill in skills)
				if (m_Id.Equals(skill.Context))
					m_Skills.Add(skill);
		}

		internal void Load(AppointmentsLanguage[] languages)
		{
			m_Languages = new List<AppointmentsLanguage>();
			foreach (AppointmentsLanguage language in languages)
				if (m_Id.Equals(language.Context))
					m_Languages.Add(language);
		}

		/// <summary>
		/// The first area, in display order, that matches the contact's values; values holds the
		/// contact's field values keyed by field meaning.
		/// </summary>
		public AppointmentsArea GetMatchingArea(SortedList<int, string> values)
		{
			foreach (AppointmentsArea area in m_Areas)
			{
				string value;
				if (values.TryGetValue(area.AssociatedFieldMeaning, out value) && area.Matches(value))
					return area;
			}
			return null;
		}

		/// <summary>
		/// Same, the values coming from a contact document holding one element "_&lt;meaning&gt;" per
		/// field meaning (as the context data application writes it).
		/// </summary>
		public AppointmentsArea GetMatchingArea(XmlDocument contact)
		{
			SortedList<int, string> values = new SortedList<int, string>();
			foreach (AppointmentsArea area in m_Areas)
			{
				if (values.ContainsKey(area.AssociatedFieldMeaning))
					continue;
				XmlNode node = contact.SelectSingleNode("//_" + ((FieldMeanings)area.AssociatedFieldMeaning).ToString().Replace(" ", ""));
				if (node != null)
					values.Add(area.AssociatedFieldMeaning, node.InnerText);
			}
			return GetMatchingArea(values);
		}

		protected override string FullTypeName
		{
			get { return "AppointmentsContext"; }
		}
	}

	/// <summary>
	/// A geographic area of an agenda (table AppointmentsAreas): the contacts whose field of
	/// AssociatedFieldMeaning matches one of its values ('*' ending a value matches a prefix), the
	/// members serving it and the appointments it takes.
	/// </summary>
	[Serializable]
	[DBSerializable(TableName = "AppointmentsAreas", Description = "Defines appointments settings areas")]
	public class AppointmentsArea : AdminObject
	{
		private string m_Id;
		private string m_Context;
		private string m_Description;
		private int m_DisplayOrder;
		private int m_AssociatedFieldMeaning;
		private string m_Values;
		private int m_MaxAppointments = -1;
		private int m_MaxConcurentAppointments = -1;
		private List<AppointmentsMember> m_Members = new List<AppointmentsMember>();

		public AppointmentsArea()
		{
		}

		public AppointmentsArea(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		[DBPrimaryKeyField]
		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Nullable = false, Description = "The area unique identifier.")]
		public string Id { get { return m_Id; } set { m_Id = value; } }

		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Nullable = false, Description = "The context. To be related to AppointmentsContexts.Id.")]
		public string Context { get { return m_Context; } set { m_Context = value; } }

		[DBSerializableField(Length = 250, Description = "The description of the area.")]
		public string Description { get { return m_Description; } set { m_Description = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "The position of the area.")]
		public int DisplayOrder { get { return m_DisplayOrder; } set { m_DisplayOrder = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "The field meaning (FieldMeanings) the area is matched on.")]
		public int AssociatedFieldMeaning { get { return m_AssociatedFieldMeaning; } set { m_AssociatedFieldMeaning = value; } }

		[DBSerializableField(Length = -1, Description = "The values of the area, separated by commas.")]
		public string Values { get { return m_Values; } set { m_Values = value; } }

		[DBSerializableField(Default = "-1", Nullable = false, Description = "The appointments the area takes per slot (-1: no limit).")]
		public int MaxAppointments { get { return m_MaxAppointments; } set { m_MaxAppointments = value; } }

		[DBSerializableField(Default = "-1", Nullable = false, Description = "The appointments the area takes at the same time (-1: no limit).")]
		public int MaxConcurentAppointments { get { return m_MaxConcurentAppointments; } set { m_MaxConcurentAppointments = value; } }

		public List<AppointmentsMember> Members { get { return m_Members; } }

		/// <summary>
		/// True when value is one of the area's values, or starts with a value ending in '*'.
		/// </summary>
		public bool Matches(string value)
		{
			if (value == null || string.IsNullOrEmpty(m_Values))
				return false;
			foreach (string part in m_Values.Split(','))
			{
				string pattern = part.Trim();
				if (pattern.Length == 0)
					continue;
				if (pattern.EndsWith("*") ? value.Trim().StartsWith(pattern.Substring(0, pattern.Length - 1), StringComparison.OrdinalIgnoreCase) : string.Equals(value.Trim(), pattern, StringComparison.OrdinalIgnoreCase))
					return true;
			}
			return false;
		}

		internal void Load(AppointmentsMember[] members, AppointmentsRelation[] relations)
		{
			m_Members = new List<AppointmentsMember>();
			foreach (AppointmentsRelation relation in relations)
				if (m_Id.Equals(relation.AreaId))
					foreach (AppointmentsMember member in members)
						if (member.Id.Equals(relation.MemberId) && !m_Members.Contains(member))
							m_Members.Add(member);
		}

		protected override string FullTypeName
		{
			get { return "AppointmentsArea"; }
		}
	}

	/// <summary>
	/// A member serving an area (table AppointmentsRelations).
	/// </summary>
	[Serializable]
	[DBSerializable(TableName = "AppointmentsRelations", Description = "Defines appointments settings links between areas and members")]
	public class AppointmentsRelation : AdminObject
	{
		private string m_AreaId;
		private string m_MemberId;

		public AppointmentsRelation()
		{
		}

		public AppointmentsRelation(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		[DBPrimaryKeyField(Ordinal = 0)]
		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Nullable = false, Description = "The area. To be related to AppointmentsAreas.Id.")]
		public string AreaId { get { return m_AreaId; } set { m_AreaId = value; } }

		[DBPrimaryKeyField(Ordinal = 1)]
		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Nullable = false, Description = "The member. To be related to AppointmentsMembers.Id.")]
		public string MemberId { get { return m_MemberId; } set { m_MemberId = value; } }

		protected override string FullTypeName
		{
			get { return "AppointmentsRelation"; }
		}
	}

	/// <summary>
	/// A language of an agenda (table AppointmentsLanguages).
	/// </summary>
	[Serializable]
	[DBSerializable(TableName = "AppointmentsLanguages", Description = "Defines appointments settings languages")]
	public class AppointmentsLanguage : AdminObject
	{
		private string m_Id;
		private string m_Context;
		private string m_Description;

		public AppointmentsLanguage()
		{
		}

		public AppointmentsLanguage(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		[DBPrimaryKeyField]
		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Nullable = false, Description = "The language unique identifier.")]
		public string Id { get { return m_Id; } set { m_Id = value; } }

		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Nullable = false, Description = "The context. To be related to AppointmentsContexts.Id.")]
		public string Context { get { return m_Context; } set { m_Context = value; } }

		[DBSerializableField(Length = 250, Description = "The description of the language.")]
		public string Description { get { return m_Description; } set { m_Description = value; } }

		protected override string FullTypeName
		{
			get { return "AppointmentsLanguage"; }
		}
	}

	/// <summary>
	/// A skill of an agenda member, with its level (table AppointmentsMemberSkills).
	/// </summary>
	[Serializable]
	[DBSerializable(TableName = "AppointmentsMemberSkills", Description = "Defines appointments settings links between members and skills")]
	public class AppointmentsMemberSkill : AdminObject
	{
		private string m_MemberId;
		private string m_SkillId;
		private float m_Level;
		private AppointmentsSkill m_Skill;

		public AppointmentsMemberSkill()
		{
		}

		public AppointmentsMemberSkill(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		[DBPrimaryKeyField(Ordinal = 0)]
		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Nullable = false, Description = "The member. To be related to AppointmentsMembers.Id.")]
		public string MemberId { get { return m_MemberId; } set { m_MemberId = value; } }

		[DBPrimaryKeyField(Ordinal = 1)]
		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Nullable = false, Description = "The skill. To be related to AppointmentsSkills.Id.")]
		public string SkillId { get { return m_SkillId; } set { m_SkillId = value; } }

		[DBSerializableField(Nullable = false, FieldType = SqlDbType.Float, Description = "The member's level in the skill.")]
		public float Level { get { return m_Level; } set { m_Level = value; } }

		[DBXmlIgnore]
		public AppointmentsSkill Skill { get { return m_Skill; } }

		internal void Load(AppointmentsSkill[] skills)
		{
			m_Skill = null;
			foreach (AppointmentsSkill skill in skills)
				if (skill.Id.Equals(m_SkillId))
				{
					m_Skill = skill;
					return;
				}
		}

		protected override string FullTypeName
		{
			get { return "AppointmentsMemberSkill"; }
		}
	}
}
