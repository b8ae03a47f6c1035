/*
 * Holds one row of the PromptsLinks table. It pairs a required PromptId with an optional LinkId,
 * both declared as 32-character binary-collated columns like Prompt.Id. Equality and hashing defer
 * to AdminObject.
 */
using System;
using System.Data;
using System.Security.Cryptography;
using System.Runtime.Serialization;

using ZalriRex.Data;

namespace ZalriRex.Admin 
{
	[Serializable()]
	[DBSerializable(TableName="PromptsLinks", Description="Defines the prompts links.")]
	public class PromptLink : AdminObject
	{
		protected override string FullTypeName { get { return "ppp" ; } }

		public PromptLink()
		{
		}
		public PromptLink(SerializationInfo info, StreamingContext context)
			: base(info,context)
		{
		}
		/// <summary>
		/// Copies only the two link fields, by assignment. Unlike Prompt's copy constructor, it
		/// calls the parameterless base constructor rather than passing src to the base.
		/// </summary>
		public PromptLink(PromptLink src)
		{
			m_PromptId = src.m_PromptId;
			m_LinkId = src.m_LinkId;
		}
		[DBSerializableField(Description="The skill identifier.", Nullable=false, Length=32, FieldType=System.Data.SqlDbType.Char, Collate="Latin1_General_BIN")]
		public string PromptId
		{
			set { m_PromptId = value; }
			get { return m_PromptId; }
		}
		[DBSerializableField(Description="The skill identifier.", Nullable=true, Length=32, FieldType=System.Data.SqlDbType.Char, Collate="Latin1_General_BIN")]
		public string LinkId
		{
			set { m_LinkId = value; }
			get { return m_LinkId; }
		}
		public override bool Equals( object obj )
		{
			return base.Equals( obj );
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
		private string m_PromptId;
		private string m_LinkId;
	}
}
