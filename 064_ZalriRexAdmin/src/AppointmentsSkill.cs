/*
 * Holds one appointments skill record, made of a string identifier, the identifier of its owning
 * context and a free-text description. The DBSerializable attributes map it onto the
 * AppointmentsSkills table with Id as primary key and declare both identifiers as non-null
 * 32-character binary-collated columns.
 */
namespace ZalriRex.Admin
{
	using System;
	using System.Data;
	using System.Runtime.Serialization;
	using ZalriRex.Data;

	[Serializable()]
	[DBSerializable(TableName = "AppointmentsSkills", Description = "Defines appointments settings skills")]
	public class AppointmentsSkill : AdminObject
	{
		// Attributes
		private string m_Id;
		private string m_Context;
		private string m_Description;

		// Constructors
		public AppointmentsSkill()
		{}

		/// <summary>
		/// Deserialization path: the data goes straight to AdminObject's constructor, and this body
		/// reads no field itself.
		/// </summary>
		public AppointmentsSkill(SerializationInfo info, StreamingContext context)
			: base( info, context )
		{}

		// Properties
		[DBSerializableField(Nullable = false, FieldType = SqlDbType.Char, Length = 32
			, Description = "The skill unique identifier.", Collate = "Latin1_General_BIN")]
		[DBPrimaryKeyField()]
		public string Id
		{
			get { return m_Id; }
			set { m_Id = value; }
		}

		[DBSerializableField(Nullable = false, FieldType = SqlDbType.Char, Length = 32
			, Description = "The id of the owning context.", Collate = "Latin1_General_BIN")]
		public string Context
		{
			get { return m_Context; }
			set { m_Context = value; }
		}

		[DBSerializableField(Length = 250
			, Description = "Skill description.")]
		public string Description
		{
			get { return m_Description; }
			set { m_Description = value; }
		}

		/// <summary>
		/// Equals and GetHashCode both defer to AdminObject, so they stay consistent with each
		/// other and add no comparison of Id, Context or Description here.
		/// </summary>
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
			get { return "Admin.DataBaseImpl.AppointmentsSkill"; }
		}

		#endregion
	}
}
