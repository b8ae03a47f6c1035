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
	[DBSerializable(TableName="EnumOutboundModes",Description="Static definition table. Defines outbound modes.")]
	public class StaticOutboundModes
	{
		private int m_Id;
		private string m_Description;

		/// <summary>
		/// The lookup uses the type name DialingMode, not the class name, so resources must be
		/// named DialingMode plus the value name. A missing one throws during construction.
		/// </summary>
		public StaticOutboundModes(DialingMode val)
		{
			m_Id=(int)val;
			m_Description=(typeof(Resources)).InvokeMember(String.Format("{0}{1}",typeof(DialingMode).Name,val.ToString()),System.Reflection.BindingFlags.GetProperty | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic,null,null,null).ToString();
		}
		
		[DBPrimaryKeyField()]
		[DBSerializableField(Description="Outbound mode unique identifier.",Nullable=false)]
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

		[DBSerializableField(Description="Outbound mode description or name.",Length=50,Nullable=false)]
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
