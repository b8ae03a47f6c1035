namespace ZalriRex.Admin
{
	using System;
	using System.Data;
	using System.Runtime.Serialization;
	using ZalriRex.Data;

	/// <summary>
	/// A dynamic parameter that DynamicParameterLinks set on objects (table
	/// DynamicParameterDefinitions); a list parameter takes its values from a DynamicParameterList.
	/// </summary>
	[Serializable]
	[DBSerializable(TableName = "DynamicParameterDefinitions", Description = "Defines dynamic parameters")]
	public class DynamicParameterDefinition : AdminObject
	{
		private string m_Id;
		private string m_Description;
		private int m_Type;
		private string m_ListId;
		private string m_DefaultValue;
		private string m_ShortCode;
		private string m_ParentId;

		public DynamicParameterDefinition()
		{
		}

		public DynamicParameterDefinition(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		[DBPrimaryKeyField]
		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Nullable = false, Description = "The parameter unique identifier.")]
		public string Id { get { return m_Id; } set { m_Id = value; } }

		[DBSerializableField(Length = 250, Description = "The description of the parameter.")]
		public string Description { get { return m_Description; } set { m_Description = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "The type of the parameter.")]
		public int Type { get { return m_Type; } set { m_Type = value; } }

		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Description = "The list of values. To be related to DynamicParameterLists.Id.")]
		public string ListId { get { return m_ListId; } set { m_ListId = value; } }

		[DBSerializableField(Length = -1, Description = "The default value.")]
		public string DefaultValue { get { return m_DefaultValue; } set { m_DefaultValue = value; } }

		[DBSerializableField(Length = 50, Description = "The short code of the parameter among the children of its parent.")]
		public string ShortCode { get { return m_ShortCode; } set { m_ShortCode = value; } }

		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Description = "The parent parameter (none for a top-level one). To be related to DynamicParameterDefinitions.Id.")]
		public string ParentId { get { return m_ParentId; } set { m_ParentId = value; } }

		protected override string FullTypeName
		{
			get { return "DynamicParameterDefinition"; }
		}
	}

	/// <summary>
	/// A list of values of dynamic parameters (table DynamicParameterLists).
	/// </summary>
	[Serializable]
	[DBSerializable(TableName = "DynamicParameterLists", Description = "Defines lists of dynamic parameter values")]
	public class DynamicParameterList : AdminObject
	{
		private string m_Id;
		private string m_Description;

		public DynamicParameterList()
		{
		}

		public DynamicParameterList(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		[DBPrimaryKeyField]
		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Nullable = false, Description = "The list unique identifier.")]
		public string Id { get { return m_Id; } set { m_Id = value; } }

		[DBSerializableField(Length = 250, Description = "The description of the list.")]
		public string Description { get { return m_Description; } set { m_Description = value; } }

		protected override string FullTypeName
		{
			get { return "DynamicParameterList"; }
		}
	}

	/// <summary>
	/// A value of a list of dynamic parameter values (table DynamicParameterListItems).
	/// </summary>
	[Serializable]
	[DBSerializable(TableName = "DynamicParameterListItems", Description = "Defines the values of dynamic parameter lists")]
	public class DynamicParameterListItem : AdminObject
	{
		private string m_Id;
		private string m_ListId;
		private string m_Value;
		private string m_Description;

		public DynamicParameterListItem()
		{
		}

		public DynamicParameterListItem(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		[DBPrimaryKeyField]
		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Nullable = false, Description = "The item unique identifier.")]
		public string Id { get { return m_Id; } set { m_Id = value; } }

		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Nullable = false, Description = "The list. To be related to DynamicParameterLists.Id.")]
		public string ListId { get { return m_ListId; } set { m_ListId = value; } }

		[DBSerializableField(Length = -1, Description = "The value.")]
		public string Value { get { return m_Value; } set { m_Value = value; } }

		[DBSerializableField(Length = 250, Description = "The description of the value.")]
		public string Description { get { return m_Description; } set { m_Description = value; } }

		protected override string FullTypeName
		{
			get { return "DynamicParameterListItem"; }
		}
	}
}
