/*
 * Describes one agent's skill in one language as a row of the AgentsLanguages table. Attributes on
 * each property give its column type, collation, length and nullability, and how it appears in XML
 * under the "language" element. Equality and serialization are left to AdminObject.
 */
using System;
using System.Runtime.Serialization;
using System.Data;

using ZalriRex.Data;

namespace ZalriRex.Admin
{
	[DBXmlElement("language")]
	[DBSerializable(TableName = "AgentsLanguages", Description = "Defines the languages knowledge of agents."), Serializable]
	public class AgentLanguage : AdminObject
	{
		private string m_LanguageId;
		private string m_AgentId;
		private float m_Level;

		public AgentLanguage() { }
		/// <summary>
		/// Reads no fields itself; all restoring is done by the AdminObject constructor.
		/// </summary>
		public AgentLanguage(SerializationInfo info, StreamingContext context) : base(info, context) { }

		#region Backing Store

		[
		DBSerializableField(Nullable = false, FieldType = SqlDbType.VarChar, Collate = "Latin1_General_BIN", Length = 10,
			Description = "The language iso code. A link can be made to the EnumLanguages table to get the full description."),
		DBXmlForeignReference(RefName = "iso")
		]
		public string LanguageId { get { return m_LanguageId; } set { m_LanguageId = value; } }

		/// <summary>
		/// Kept out of the XML output but still stored as a non-null 32-character column.
		/// </summary>
		[
		DBXmlIgnore,
		DBSerializableField(Nullable = false, FieldType = SqlDbType.Char, Collate = "Latin1_General_BIN", Length = 32,
			Description = "Agent unique identifier. To be related to Agents.Id")
		]
		public string AgentId { get { return m_AgentId; } set { m_AgentId = value; } }

		[
		DBSerializableField(Nullable = false, FieldType = SqlDbType.Float,
			Description = "The agent level on the specified language.")
		]
		public float Level { get { return m_Level; } set { m_Level = value; } }

		#endregion

		#region Object Equals implementation

		/// <summary>
		/// Compares as AdminObject does, not by agent, language or level.
		/// </summary>
		public override bool Equals(object obj)
		{
			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		#endregion

		#region Custom Serialization

		protected override string FullTypeName => "u";

		#endregion
	}
}
