using System;

namespace ZalriRex.Supervision
{
	/// <summary>
	/// Class attribute identifying serializable classes.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class DispatcherSerializableAttribute : Attribute
	{
		/// <summary>
		/// Both read as empty, not null, when the attribute usage leaves them unset, so callers can
		/// test length without a null check.
		/// </summary>
		private string _Prefix = string.Empty;
		private string _KeyName = string.Empty;

		/// <summary>
		/// Class constructor.
		/// </summary>
		public DispatcherSerializableAttribute()
		{
		}

		/// <summary>
		/// Prefix string this class with this string value.
		/// </summary>
		public string Prefix
		{
			get { return _Prefix; }
			set { _Prefix = value; }
		}

		/// <summary>
		/// Key name for a keyed serializable class.
		/// </summary>
		public string KeyName
		{
			get { return _KeyName; }
			set { _KeyName = value; }
		}
	}
}
