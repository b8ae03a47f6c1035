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
	[DBSerializable(TableName="EnumOutboundClosingActions",Description="Static definition table. Defines outbound actions")]
	public class StaticOutboundClosingAction
	{
		private int m_Id;
		private string m_Description;

		/// <summary>
		/// The description comes from the Resources property named OutboundClosingAction followed
		/// by the value name. If that property is missing the reflection call throws, and the
		/// object is not built.
		/// </summary>
		public StaticOutboundClosingAction(OutboundClosingAction val)
		{
			m_Id=(int)val;
			m_Description=(typeof(Resources)).InvokeMember(String.Format("{0}{1}",typeof(OutboundClosingAction).Name,val.ToString()),System.Reflection.BindingFlags.GetProperty | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic,null,null,null).ToString();
		}

		[DBPrimaryKeyField()]
		[DBSerializableField(Description="Outbound action unique identifier.",Nullable=false)]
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

		[DBSerializableField(Description="Outbound action description.",Length=50,Nullable=false)]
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
