using System;
using System.Data;

namespace ZalriRex.Data
{
	/// <summary>
	/// Marks a class whose instances are stored in one table; DataManager builds the table from
	/// the DB* attributes of its properties.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = true)]
	public class DBSerializableAttribute : Attribute
	{
		public DBSerializableAttribute()
		{
		}

		public DBSerializableAttribute(string tableName)
		{
			TableName = tableName;
		}

		public string TableName { get; set; }
		public string Description { get; set; }
		/// <summary>
		/// Stored in the table's 'version' property; a different value makes the structure be
		/// updated again.
		/// </summary>
		public string Version { get; set; }
	}

	/// <summary>
	/// A property stored in a column named after it. Without FieldType the column type follows the
	/// property type (DataManager.GetSqlDbType). Length applies to the character and binary types,
	/// -1 meaning MAX.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, Inherited = true)]
	public class DBSerializableFieldAttribute : Attribute
	{
		SqlDbType m_FieldType;
		bool m_HasFieldType;

		public DBSerializableFieldAttribute()
		{
			Nullable = true;
		}

		public DBSerializableFieldAttribute(int length) : this()
		{
			Length = length;
		}

		public SqlDbType FieldType {
			get { return m_FieldType; }
			set { m_FieldType = value; m_HasFieldType = true; }
		}

		internal bool HasFieldType {
			get { return m_HasFieldType; }
		}

		public int Length { get; set; }
		public bool Nullable { get; set; }
		public string Collate { get; set; }
		/// <summary>
		/// The column default; quoted for character columns unless it starts with '#'.
		/// </summary>
		public string Default { get; set; }
		public string Description { get; set; }
	}

	/// <summary>
	/// A column of the primary key; Ordinal orders the key columns.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, Inherited = true)]
	public class DBPrimaryKeyFieldAttribute : Attribute
	{
		public int Ordinal { get; set; }
	}

	/// <summary>
	/// An IDENTITY(1, 1) column.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, Inherited = true)]
	public class DBIdentityFieldAttribute : Attribute
	{
	}

	/// <summary>
	/// A column of the nonclustered index IndexName; the properties naming one index form its
	/// columns in property order.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = true)]
	public class DBIndexFieldAttribute : Attribute
	{
		public string IndexName { get; set; }
	}

	/// <summary>
	/// Leaves a property out of XmlManager.ToXml.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, Inherited = true)]
	public class DBXmlIgnoreAttribute : Attribute
	{
	}

	public enum DBXmlElementType
	{
		Objects
	}

	/// <summary>
	/// On a class: the element name of its instances in XmlManager.ToXml. On a property: the
	/// element holding its objects.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, Inherited = true)]
	public class DBXmlElementAttribute : Attribute
	{
		public DBXmlElementAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
		public DBXmlElementType ElementType { get; set; }
	}

	/// <summary>
	/// A property holding the key of another object, written by XmlManager.ToXml under RefName.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, Inherited = true)]
	public class DBXmlForeignReferenceAttribute : Attribute
	{
		public string RefName { get; set; }
	}
}
