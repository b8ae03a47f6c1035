using System;
using ZalriRex.Data;

namespace ZalriRex.Admin
{
#if false // Repeats StaticMediaTypes.cs's class; kept out of the build.
	/// <summary>
	/// This class is a container used to mask the meta data attributes required to allow
	/// serialization operation in a backward compatible manner on static table.
	/// Static table are special writable tables that contains data defined by the executable itself and
	/// are used for example to create ID/Name pairs of enums that can be easily queried using SQL operations.
	/// </summary>
	[Serializable()]
	[DBSerializable(TableName="EnumMediaTypes",Description="Static definition table. Defines media types.")]
	public class StaticMediaTypes
	{
		private int m_Id;
		private string m_Description;

		/// <summary>
		/// Unlike the other static tables, a failed resource lookup is swallowed here, leaving
		/// Description null even though its column is declared non-nullable.
		/// </summary>
		public StaticMediaTypes(ZalriRex.MediaType val)
		{
			m_Id=(int)val;
			try
			{
				m_Description=(typeof(Resources)).InvokeMember(String.Format("{0}{1}",typeof(ZalriRex.MediaType).Name,val.ToString()),System.Reflection.BindingFlags.GetProperty | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic,null,null,null).ToString();
			}
			catch {}
		}

		/// <summary>
		/// Lets callers supply an id and description directly, without a resource lookup, e.g. for
		/// values that have no resource entry.
		/// </summary>
		public StaticMediaTypes(int value,string description)
		{
			m_Id=value;
			m_Description=description;
		}

		[DBPrimaryKeyField()]
		[DBSerializableField(Description="Media type unique identifier.",Nullable=false)]
		public int Id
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

		[DBSerializableField(Description="Media type description or name.",Length=50,Nullable=false)]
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
	}
#endif
}
