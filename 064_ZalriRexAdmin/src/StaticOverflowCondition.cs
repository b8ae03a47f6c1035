/*
 * Builds one row of the overflow-condition lookup table from an OverflowCondition value, pairing
 * its integer Id with a Resources description.
 */
using System;
using System.Reflection;

namespace ZalriRex.Admin
{
	using ZalriRex.Data;

	/// <summary>
	/// Static definition table. Defines overflow conditions.
	/// </summary>
	[Serializable, DBSerializable(Description = "Static definition table. Defines overflow conditions", TableName = "EnumOverflowConditions")]
	public class StaticOverflowCondition
	{
		#region Members

		private int m_Id;
		private string m_Description;

		#endregion

		#region Constructors/Destructor

		public StaticOverflowCondition(OverflowCondition val)
		{
			m_Id = (int)val;

			Type resType = typeof(Resources);
			Type valType = typeof(OverflowCondition);
			// The property name is OverflowCondition followed by the member name, e.g.
			// OverflowConditionName. A missing property throws from InvokeMember, and a null value
			// throws on ToString, since neither is caught here.
			m_Description = resType.InvokeMember(string.Format("{0}{1}", valType.Name, val.ToString()), BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.GetProperty, null, null, null).ToString();
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Overflow condition unique identifier.
		/// </summary>
		[DBPrimaryKeyField, DBSerializableField(Description = "Overflow condition unique identifier.", Nullable = false)]
		public int Id { get { return m_Id; } set { m_Id = value; } }
		
		/// <summary>
		/// Overflow condition description.
		/// </summary>
		[DBSerializableField(Length = 50, Description = "Overflow condition description.", Nullable = false)]
		public string Description { get { return m_Description; } set { m_Description = value; } }
		
		#endregion
	}
}
