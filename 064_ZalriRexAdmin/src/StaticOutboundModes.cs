/*
 * Builds one row of the outbound-mode lookup table from a DialingMode value, storing its integer
 * as Id and a Resources text as Description.
 */
using System;
using System.Reflection;

namespace ZalriRex.Admin
{
	using ZalriRex.Data;

	/// <summary>
	/// Static definition table. Defines outbound modes.
	/// </summary>
	[Serializable, DBSerializable(Description = "Static definition table. Defines outbound modes.", TableName = "EnumOutboundModes")]
	public class StaticOutboundModes
	{
		#region Members

		private int m_Id;
		private string m_Description;

		#endregion

		#region Constructors/Destructor

		public StaticOutboundModes(DialingMode val)
		{
			m_Id = (int)val;

			Type resType = typeof(Resources);
			Type valType = typeof(DialingMode);
			// The name joins the enum type name DialingMode, not the class name, with the member,
			// e.g. DialingModeName. An unmatched name throws from InvokeMember and ends
			// construction.
			m_Description = resType.InvokeMember(string.Format("{0}{1}", valType.Name, val.ToString()), BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.GetProperty, null, null, null).ToString();
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Outbound mode unique identifier.
		/// </summary>
		[DBSerializableField(Description = "Outbound mode unique identifier.", Nullable = false), DBPrimaryKeyField]
		public int Id { get { return m_Id; } set { m_Id = value; } }
		
		/// <summary>
		/// Outbound mode description or name.
		/// </summary>
		[DBSerializableField(Length = 50, Description = "Outbound mode description or name.", Nullable = false)]
		public string Description { get { return m_Description; } set { m_Description = value; } }
		
		#endregion
	}
}
