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
	[DBSerializable(TableName="EnumDialDisconnections",Description="Static definition table. Defines dial disconnections.")]
	public class StaticDialDisconnections
	{
		private int m_Id;
		private string m_Description;

		/// <summary>
		/// A failed lookup of the Resources property DialDisconnectionReason plus the value name is
		/// swallowed, leaving Description null despite its non-nullable column.
		/// </summary>
		public StaticDialDisconnections(ZalriRex.DialDisconnectionReason val)
		{
			m_Id=(int)val;
			try
			{
				m_Description=(typeof(Resources)).InvokeMember(String.Format("{0}{1}",typeof(ZalriRex.DialDisconnectionReason).Name,val.ToString()),System.Reflection.BindingFlags.GetProperty | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic,null,null,null).ToString();
			}
			catch {}
		}
		
		[DBSerializableField(Description="Dial disconnection unique identifier.",Nullable=false)]
		[DBPrimaryKeyField()]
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

		[DBSerializableField(Description="Dial disconnection description or name.",Length=50,Nullable=false)]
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
