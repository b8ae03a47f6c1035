/*
 * Builds one row of the outbound closing-action lookup table: Id is the OutboundClosingAction
 * integer and Description its text from a Resources property.
 */
using System;
using System.Reflection;

namespace ZalriRex.Admin
{
	using ZalriRex.Data;

	/// <summary>
	/// Static definition table. Defines outbound actions.
	/// </summary>
	[Serializable, DBSerializable(Description = "Static definition table. Defines outbound actions", TableName = "EnumOutboundClosingActions")]
	public class StaticOutboundClosingAction
	{
		#region Members

		private int m_Id;
		private string m_Description;

		#endregion

		#region Constructors/Destructor

		public StaticOutboundClosingAction(OutboundClosingAction val)
		{
			m_Id = (int)val;

			Type resType = typeof(Resources);
			Type valType = typeof(OutboundClosingAction);
			// Property name is OutboundClosingAction plus the member name, e.g.
			// OutboundClosingActionName. Nothing catches here, so a missing property throws out of
			// the constructor, and a null property value throws on ToString.
			m_Description = resType.InvokeMember(string.Format("{0}{1}", valType.Name, val.ToString()), BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.GetProperty, null, null, null).ToString();
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Outbound action unique identifier.
		/// </summary>
		[DBPrimaryKeyField, DBSerializableField(Description = "Outbound action unique identifier.", Nullable = false)]
		public int Id { get { return m_Id; } set { m_Id = value; } }
		
		/// <summary>
		/// Outbound action description.
		/// </summary>
		[DBSerializableField(Length = 50, Description = "Outbound action description.", Nullable = false)]
		public string Description { get { return m_Description; } set { m_Description = value; } }

		#endregion
	}
}
