/*
 * Holds two persisted records for appointment settings: a member with its skills and languages,
 * and a link that gives a member a level in one language. Both derive from AdminObject, so binary
 * serialization goes through its reflection-based constructor and GetObjectData, and Equals
 * compares TimeStamp bytes. The Set methods filter a caller-supplied array down to the entries
 * that point at this record and replace the held list. The matching id field must already be set
 * before they are called.
 */
using System;
using System.Collections.Generic;

using ZalriRex.Data;

namespace ZalriRex.Admin
{
	/// <summary>
	/// Defines appointments settings members.
	/// </summary>
	[Serializable, DBSerializable(Description = "Defines appointments settings members", TableName = "AppointmentsMembers")]
	public class AppointmentsMember: AdminObject
	{
		#region Members

		/// <summary>
		/// Key that SetMemberSkills and SetMemberLanguages compare each entry's MemberId against.
		/// </summary>
		private string m_Id;
		private string m_Context;
		private string m_Description;
		private string m_MailboxId;
		private string m_Password;
		private string m_PlanningId;
		/// <summary>
		/// Both lists start empty, so a member that was never filled reports no skills or languages
		/// rather than null. The property setters can still assign null.
		/// </summary>
		private List<AppointmentsMemberSkill> m_Skills = new List<AppointmentsMemberSkill>();
		private List<AppointmentsMemberLanguage> m_Languages = new List<AppointmentsMemberLanguage>();

		#endregion

		#region Constructors/Destructor

		/// <summary>
		/// Inherited CreationDate and LastModification start at DateTime.Now, as initialised in
		/// AdminObject.
		/// </summary>
		public AppointmentsMember() {}

		/// <summary>
		/// AdminObject reads each serializable member back under its position in the member list
		/// ("0", "1", …). Stored data therefore only matches while this class's field list stays
		/// the same.
		/// </summary>
		public AppointmentsMember(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {}

		#endregion

		#region Public properties

		/// <summary>
		/// The member unique identifier.
		/// </summary>
		[DBPrimaryKeyField, DBSerializableField(Length = 32, Collate = "Latin1_General_BIN", Nullable=false, FieldType=System.Data.SqlDbType.Char, Description = "The member unique identifier.")]
		public string Id { get { return m_Id; } set { m_Id = value; } }

		/// <summary>
		/// The id of the owning context.
		/// </summary>
		[DBSerializableField(Length = 32, Collate = "Latin1_General_BIN", Nullable = false, FieldType = System.Data.SqlDbType.Char, Description = "The id of the owning context.")]
		public string Context { get { return m_Context; } set { m_Context = value; } }

		/// <summary>
		/// Member description.
		/// </summary>
		[DBSerializableField(Length = 250, Description = "Member description.")]
		public string Description { get { return m_Description; } set { m_Description = value; } }

		/// <summary>
		/// Mailbox id.
		/// </summary>
		[DBSerializableField(Length = 250, Description = "Mailbox id.")]
		public string MailboxId { get { return m_MailboxId; } set { m_MailboxId = value; } }

		/// <summary>
		/// Password.
		/// </summary>
		[DBSerializableField(Length = 250, Description = "Password.")]
		public string Password { get { return m_Password; } set { m_Password = value; } }

		/// <summary>
		/// The planning associated to the context.
		/// </summary>
		[DBSerializableField(Length = 32, Collate = "Latin1_General_BIN", Nullable = true, FieldType = System.Data.SqlDbType.Char, Description = "The planning associated to the context.")]
		public string PlanningId { get { return m_PlanningId; } set { m_PlanningId = value; } }

		/// <summary>
		/// Defines the member skills.
		/// </summary>
		public List<AppointmentsMemberSkill> Skills { get { return m_Skills; } set { m_Skills = value; } }

		/// <summary>
		/// Defines the member languages.
		/// </summary>
		public List<AppointmentsMemberLanguage> Languages { get { return m_Languages; } set { m_Languages = value; } }

		#endregion

		#region Internal methods

		/// <summary>
		/// Keeps, in input order, the skills whose MemberId equals m_Id. For example, with m_Id "A"
		/// and entries for A, B, A, the list holds the two A entries. Every entry needs a non-null
		/// MemberId, because Equals is called on it. An empty array gives an empty list.
		/// </summary>
		internal void SetMemberSkills(AppointmentsMemberSkill[] skills)
		{
			List<AppointmentsMemberSkill> list = new List<AppointmentsMemberSkill>();
			for (int i=0;i<skills.Length;i++)
			{
				if (skills[i].MemberId.Equals(m_Id))
				{
					list.Add(skills[i]);
				}
			}

			// A new list is assigned rather than the old one being cleared, so a list obtained
			// earlier from Skills is no longer this member's list.
			m_Skills = list;
		}

		/// <summary>
		/// Same filter as SetMemberSkills, applied to languages by MemberId. Each entry's MemberId
		/// must be non-null.
		/// </summary>
		internal void SetMemberLanguages(AppointmentsMemberLanguage[] languages)
		{
			List<AppointmentsMemberLanguage> list = new List<AppointmentsMemberLanguage>();
			for (int i=0;i<languages.Length;i++)
			{
				if (languages[i].MemberId.Equals(m_Id))
				{
					list.Add(languages[i]);
				}
			}

			m_Languages = list;
		}

		#endregion

		#region Overriden members

		/// <summary>
		/// AdminObject compares timestamps: equal only when both TimeStamp arrays are non-null with
		/// the same length and bytes. Null gives false.
		/// </summary>
		public override bool Equals(object obj)
		{
			return base.Equals(obj);
		}

		/// <summary>
		/// Returns the hash from object, not one derived from TimeStamp.
		/// </summary>
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>
		/// Required by the abstract base; returns the literal "g".
		/// </summary>
		protected override string FullTypeName
		{
			get { return "g"; }
		}

		#endregion
	}

	/// <summary>
	/// Defines appointments settings links between members and languages
	/// </summary>
	[Serializable, DBSerializable(Description = "Defines appointments settings links between members and languages", TableName = "AppointmentsMemberLanguages")]
	public class AppointmentsMemberLanguage: AdminObject
	{
		#region Members

		/// <summary>
		/// Links this record to AppointmentsMember.Id.
		/// </summary>
		private string m_MemberId;
		private string m_LanguageId;
		private float m_Level;
		/// <summary>
		/// No property exposes this list here; only SetLanguageMember fills it.
		/// </summary>
		private List<AppointmentsLanguage> m_Languages = new List<AppointmentsLanguage>();

		#endregion

		#region Constructors/Destructor

		public AppointmentsMemberLanguage() {}

		public AppointmentsMemberLanguage(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {}

		#endregion

		#region Public properties

		/// <summary>
		/// The id of the related member.
		/// </summary>
		[DBSerializableField(Length = 32, Collate = "Latin1_General_BIN", Nullable = false, FieldType = System.Data.SqlDbType.Char, Description = "The id of the related member.")]
		public string MemberId { get { return m_MemberId; } set { m_MemberId = value; } }

		/// <summary>
		/// The id of the related language.
		/// </summary>
		[DBSerializableField(Length = 32, Collate = "Latin1_General_BIN", Nullable = false, FieldType = System.Data.SqlDbType.Char, Description = "The id of the related language.")]
		public string LanguageId { get { return m_LanguageId; } set { m_LanguageId = value; } }
		
		/// <summary>
		/// The agent level on the specified language.
		/// </summary>
		[DBSerializableField(Description = "The agent level on the specified language.", Nullable = false, FieldType = System.Data.SqlDbType.Float)]
		public float Level { get { return m_Level; } set { m_Level = value; } }

		#endregion

		#region Internal methods

		/// <summary>
		/// Collects the languages whose Id equals m_LanguageId. One match is kept as a one-item
		/// list, no match leaves an empty list, and repeated ids keep every copy. Each entry's Id
		/// must be non-null.
		/// </summary>
		internal void SetLanguageMember(AppointmentsLanguage[] languages)
		{
			List<AppointmentsLanguage> list = new List<AppointmentsLanguage>();
			for (int i=0;i<languages.Length;i++)
			{
				if (languages[i].Id.Equals(m_LanguageId))
				{
					list.Add(languages[i]);
				}
			}

			m_Languages = list;
		}

		#endregion

		#region Overriden members

		public override bool Equals(object obj)
		{
			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		protected override string FullTypeName
		{
			get { return "i"; }
		}

		#endregion
	}
}
