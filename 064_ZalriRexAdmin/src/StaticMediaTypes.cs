/*
 * Builds one row of the media-type lookup table, either from a MediaType value with a description
 * taken from Resources, or from an explicit id and text.
 */
using System;
using System.Reflection;

namespace ZalriRex.Admin
{
	using ZalriRex.Data;

	/// <summary>
	/// Static definition table. Defines media types.
	/// </summary>
	[Serializable, DBSerializable(Description = "Static definition table. Defines media types.", TableName = "EnumMediaTypes")]
	public class StaticMediaTypes
	{
		#region Members

		private int m_Id;
		private string m_Description;

		#endregion

		#region Constructors/Destructor

		public StaticMediaTypes(MediaType val)
		{
			m_Id = (int)val;

			Type resType = typeof(Resources);
			Type valType = typeof(MediaType);
			try
			{
				// Looks up MediaType plus the member name; any failure is swallowed by the empty
				// catch and Description stays null.
				m_Description = resType.InvokeMember(string.Format("{0}{1}", valType.Name, val.ToString()), BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.GetProperty, null, null, null).ToString();
			}
			catch {}
		}

		/// <summary>
		/// Bypasses the Resources lookup: the id need not be a defined MediaType and the
		/// description is stored as given, null included.
		/// </summary>
		public StaticMediaTypes(int value, string description)
		{
			m_Id = value;
			m_Description = description;
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Media type unique identifier.
		/// </summary>
		[DBSerializableField(Description = "Media type unique identifier.", Nullable = false), DBPrimaryKeyField]
		public int Id { get { return m_Id; } set { m_Id = value; } }
		
		/// <summary>
		/// Media type description or name.
		/// </summary>
		[DBSerializableField(Length = 50, Description = "Media type description or name.", Nullable = false)]
		public string Description { get { return m_Description; } set { m_Description = value; } }
		
		#endregion
	}
}
