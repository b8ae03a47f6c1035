using System;
using ZalriRex.Data;

namespace ZalriRex.Admin
{
	/// <summary>
	/// This class is a container used to mask the meta data attributes required to allow
	/// serialization operation in a backward compatible manner on static table.
	/// Static table are special writable tables that contains data defined by the executable itself and
	/// are used for example to create ID/Name pairs of enums that can be easily queried using SQL operations.
	/// </summary>
	[Serializable()]
	[DBSerializable(TableName="EnumOverflowActions",Description="Static definition table. Defines overflow actions")]
	public class StaticOverflowAction
	{
		private int m_Id;
		private string m_Description;

		/// <summary>
		/// The description is read from a static non-public Resources property named after the enum
		/// type and value, e.g. OverflowAction plus the member name. A missing property throws,
		/// which aborts construction.
		/// </summary>
		public StaticOverflowAction(OverflowAction val)
		{
			m_Id=(int)val;
			m_Description=(typeof(Resources)).InvokeMember(String.Format("{0}{1}",typeof(OverflowAction).Name,val.ToString()),System.Reflection.BindingFlags.GetProperty | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic,null,null,null).ToString();
		}

		[DBPrimaryKeyField()]
		[DBSerializableField(Description="Overflow action unique identifier.",Nullable=false)]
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

		[DBSerializableField(Description="Overflow action description.",Length=50,Nullable=false)]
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
}
