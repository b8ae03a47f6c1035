using System;

namespace ZalriRex.Supervision
{
	/// <summary>
	/// Property attribute.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class DispatcherSerializableFieldAttribute : Attribute
	{
		/// <summary>
		/// Reads as empty, not null, when the attribute usage does not name a field.
		/// </summary>
		private string _Name = string.Empty;
		/// <summary>
		/// Both flags default to false when unset, which the property comments define as taking the
		/// whole list without URL encoding.
		/// </summary>
		private bool _PeakValue;
		private bool _UrlEncoding;

		/// <summary>
		/// Class constructor.
		/// </summary>
		public DispatcherSerializableFieldAttribute()
		{
		}

		/// <summary>
		/// Name to use in the serialization.
		/// </summary>
		public string Name
		{
			get { return _Name; }
			set { _Name = value; }
		}

		/// <summary>
		/// True to just get first value in list, i.e. get [0].
		/// False to get entire list.
		/// </summary>
		public bool PeakValue
		{
			get { return _PeakValue; }
			set { _PeakValue = value; }
		}

		/// <summary>
		/// Get or set property.
		/// True to url encode
		/// </summary>
		public bool UrlEncoding
		{
			get { return _UrlEncoding;	}
			set	{ _UrlEncoding = value;	}
		}
	}
}
