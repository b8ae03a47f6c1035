/*
 * Maps appointment members, and the links between members and languages, onto database tables
 * through DBSerializable attributes, each class deriving from AdminObject. A member holds scalar
 * columns plus skill and language lists that carry no column attributes. A loader fills those
 * lists by passing whole arrays of link rows to the internal Populate overloads, and each overload
 * keeps only the rows whose MemberId matches this member's Id. A member-language link is filled
 * the same way: its Populate receives all languages and keeps those whose Id equals LanguageId. Id
 * and LanguageId must be set before Populate runs, because matching reads them.
 */
using System;
using System.Data;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ZalriRex.Data;

namespace ZalriRex.Admin
{
	/// <summary>
	/// Id is the primary key. Id, Context and PlanningId are fixed 32-character columns with a
	/// binary collation, so SQL comparisons on them are case-sensitive.
	/// </summary>
	[Serializable()]
	[DBSerializable(TableName="AppointmentsMembers",Description="Defines appointments settings members")]
	public class AppointmentsMember:AdminObject
	{
		private string m_Id;
		private string m_Context;
		private string m_Description;
		private string m_MailboxId;
		private string m_Password;
		private string m_PlanningId;

		#region Skills and Languages
		/// <summary>
		/// Both lists start empty rather than null, so callers can enumerate them before Populate
		/// runs; the setters below can still replace them with null.
		/// </summary>
		private List<AppointmentsMemberSkill> m_Skills=new List<AppointmentsMemberSkill>();
		private List<AppointmentsMemberLanguage> m_Languages=new List<AppointmentsMemberLanguage>();
		#endregion
		
		public AppointmentsMember()
		{
		}

		/// <summary>
		/// Only forwards to the base constructor; no field of this class is read from info here.
		/// </summary>
		public AppointmentsMember(SerializationInfo info,StreamingContext context):base(info,context)
		{
		}

		[DBPrimaryKeyField()]
		[DBSerializableField(Description="The member unique identifier.",Length=32,Collate="Latin1_General_BIN",FieldType=SqlDbType.Char,Nullable=false)]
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

		[DBSerializableField(Description="The id of the owning context.",Length=32,Collate="Latin1_General_BIN",FieldType=SqlDbType.Char,Nullable=false)]
		public string Context
		{
			get
			{
				return m_Context;
			}
			set
			{
				m_Context=value;
			}
		}

		[DBSerializableField(Description="Member description.",Length=250)]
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

		[DBSerializableField(Description="Mailbox id.",Length=250)]
		public string MailboxId
		{
			get
			{
				return m_MailboxId;
			}
			set
			{
				m_MailboxId=value;
			}
		}

		[DBSerializableField(Description="Password.",Length=250)]
		public string Password
		{
			get
			{
				return m_Password;
			}
			set
			{
				m_Password=value;
			}
		}

		[DBSerializableField(Description="The planning associated to the context.",Length=32,Collate="Latin1_General_BIN",FieldType=SqlDbType.Char,Nullable=true)]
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

		public List<AppointmentsMemberSkill> Skills
		{
			get
			{
				return m_Skills;
			}
			set
			{
				m_Skills=value;
			}
		}

		public List<AppointmentsMemberLanguage> Languages
		{
			get
			{
				return m_Languages;
			}
			set
			{
				m_Languages=value;
			}
		}

		#region Internals
		/// <summary>
		/// Builds a new list instead of appending, so a second call discards earlier results. For
		/// example, with rows whose MemberId values are A, B, A and m_Id equal to A, the result
		/// holds the first and third rows in input order. An empty array yields an empty list, and
		/// a row with a null MemberId throws NullReferenceException.
		/// </summary>
		internal void Populate(AppointmentsMemberSkill[] knowledges)
		{
			//
			// Select only our skills.
			//
			List<AppointmentsMemberSkill> result=new List<AppointmentsMemberSkill>();
			for (int loop=0;loop<knowledges.Length;loop++)
			{
				if (knowledges[loop].MemberId.Equals(m_Id))
				{
					result.Add(knowledges[loop]);
				}
			}
			m_Skills=result;
		}

		/// <summary>
		/// Filters language links exactly as the skill overload filters skills, and likewise
		/// replaces the previous list.
		/// </summary>
		internal void Populate(AppointmentsMemberLanguage[] languages)
		{
			//
			// Select only our languages.
			//
			List<AppointmentsMemberLanguage> result=new List<AppointmentsMemberLanguage>();
			for (int loop=0;loop<languages.Length;loop++)
			{
				if (languages[loop].MemberId.Equals(m_Id))
				{
					result.Add(languages[loop]);
				}
			}
			m_Languages=result;
		}
		#endregion

		public override bool Equals(object obj)
		{
			return base.Equals(obj);
		}
		
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		#region AdminObject Members
		protected override string FullTypeName
		{
			get { return "g"; }
		}
		#endregion
	}

	[Serializable()]
	[DBSerializable(TableName="AppointmentsMemberLanguages",Description="Defines appointments settings links between members and languages")]
	public class AppointmentsMemberLanguage:AdminObject
	{
		private string m_MemberId;
		private string m_LanguageId;
		private float m_Level;

		#region Translation
		/// <summary>
		/// Filled by Populate with the AppointmentsLanguage rows whose Id matches LanguageId; if
		/// several input rows share that Id, all of them are kept.
		/// </summary>
		private List<AppointmentsLanguage> m_Languages=new List<AppointmentsLanguage>();
		#endregion

		public AppointmentsMemberLanguage()
		{
		}

		public AppointmentsMemberLanguage(SerializationInfo info,StreamingContext context):base(info,context)
		{
		}

		[DBSerializableField(Description="The id of the related member.",Length=32,Collate="Latin1_General_BIN",FieldType=SqlDbType.Char,Nullable=false)]
		public string MemberId
		{
			get
			{
				return m_MemberId;
			}
			set
			{
				m_MemberId=value;
			}
		}

		[DBSerializableField(Description="The id of the related language.",Length=32,Collate="Latin1_General_BIN",FieldType=SqlDbType.Char,Nullable=false)]
		public string LanguageId
		{
			get
			{
				return m_LanguageId;
			}
			set
			{
				m_LanguageId=value;
			}
		}
		
		[DBSerializableField(Description="The agent level on the specified language.",Nullable=false,FieldType=SqlDbType.Float)]
		public float Level
		{
			get
			{
				return m_Level;
			}
			set
			{
				m_Level=value;
			}
		}

		#region Internals
		/// <summary>
		/// Calls Equals on each language's Id with m_LanguageId as the argument, so a null Id in
		/// the input throws, and a null m_LanguageId matches no row.
		/// </summary>
		internal void Populate(AppointmentsLanguage[] languages)
		{
			//
			// Select only our language.
			//
			List<AppointmentsLanguage> result=new List<AppointmentsLanguage>();
			for (int loop=0;loop<languages.Length;loop++)
			{
				if (languages[loop].Id.Equals(m_LanguageId))
				{
					result.Add(languages[loop]);
				}
			}
			m_Languages=result;
		}
		#endregion

		public override bool Equals(object obj)
		{
			return base.Equals(obj);
		}
		
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		#region AdminObject Members
		protected override string FullTypeName
		{
			get { return "i"; }
		}
		#endregion
	}
}
