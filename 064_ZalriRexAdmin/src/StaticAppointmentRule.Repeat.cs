using System;
using System.Data;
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
	[DBSerializable(TableName="EnumAppointmentRules",Description="Static definition table. Defines appointment rules")]
	public class StaticAppointmentRule
	{
		private int m_Id;
		private string m_Description;

		/// <summary>
		/// Loads the description from the Resources property AppointmentRule plus the value name.
		/// When the property is absent the reflection call throws, and construction fails with it.
		/// </summary>
		public StaticAppointmentRule(AppointmentRule val)
		{
			m_Id=(int)val;
			m_Description=(typeof(Resources)).InvokeMember(String.Format("{0}{1}",typeof(AppointmentRule).Name,val.ToString()),System.Reflection.BindingFlags.GetProperty | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic,null,null,null).ToString();
		}

		[DBSerializableField(Description="Appointment rule unique identifier.",Nullable=false)]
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


		[DBSerializableField(Description="Rule description.",Length=50,Nullable=false)]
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
