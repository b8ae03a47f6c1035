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
	[DBSerializable(TableName="EnumFrequency",Description="Static definition table. Defines frequencies")]
	public class StaticFrequency
	{
		private int m_Id;
		private string m_Description;

		/// <summary>
		/// Takes the description from the Resources property Frequency plus the value name. The
		/// resource lookup runs during construction, so an absent property makes the constructor
		/// throw.
		/// </summary>
		public StaticFrequency(ZalriRex.Frequency val)
		{
			m_Id=(int)val;
			m_Description=(typeof(Resources)).InvokeMember(String.Format("{0}{1}",typeof(ZalriRex.Frequency).Name,val.ToString()),System.Reflection.BindingFlags.GetProperty | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic,null,null,null).ToString();
		}

		[DBSerializableField(Description="Frequency unique identifier.",Nullable=false)]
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


		[DBSerializableField(Description="Frequency description.",Length=50,Nullable=false)]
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
