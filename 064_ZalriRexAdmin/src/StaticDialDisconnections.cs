/*
 * Builds one row of the dial-disconnection lookup table from a DialDisconnectionReason value: Id
 * is its integer and Description comes from a Resources property.
 */
using System;
using System.Reflection;

namespace ZalriRex.Admin
{
	using ZalriRex.Data;

	/// <summary>
	/// Static definition table. Defines dial disconnections.
	/// </summary>
	[Serializable, DBSerializable(Description = "Static definition table. Defines dial disconnections.", TableName = "EnumDialDisconnections")]
	public class StaticDialDisconnections
	{
		#region Members

		private int m_Id;
		private string m_Description;

		#endregion

		#region Constructors/Destructor

		public StaticDialDisconnections(DialDisconnectionReason val)
		{
			// Id is set before the lookup, so it holds even if the lookup fails.
			m_Id = (int)val;

			Type resType = typeof(Resources);
			Type valType = typeof(DialDisconnectionReason);
			try
			{
				// Reads the non-public static property DialDisconnectionReason plus the member
				// name, e.g. DialDisconnectionReasonName. The empty catch swallows any failure,
				// such as a missing property, leaving Description null.
				m_Description = resType.InvokeMember(string.Format("{0}{1}", valType.Name, val.ToString()), BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.GetProperty, null, null, null).ToString();
			}
			catch {}
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Dial disconnection unique identifier.
		/// </summary>
		[DBSerializableField(Description = "Dial disconnection unique identifier.", Nullable = false), DBPrimaryKeyField]
		public int Id { get { return m_Id; } set { m_Id = value; } }
		
		/// <summary>
		/// Dial disconnection description or name.
		/// </summary>
		[DBSerializableField(Length = 50, Description = "Dial disconnection description or name.", Nullable = false)]
		public string Description { get { return m_Description; } set { m_Description = value; } }
		
		#endregion
	}
}
