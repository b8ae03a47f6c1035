using System;

namespace Belnolia.Client
{
	/// <summary>
	/// The kind of a message between agents and supervisors (first field of a message).
	/// </summary>
	public enum MessageType
	{
		Default,
		HelpRequest,
	}

	/// <summary>
	/// The level of a message the server itself sends to the supervisors.
	/// </summary>
	public enum MessageLevels
	{
		Information,
		Warning,
	}

	/// <summary>
	/// Who a message goes to; Supervisors may be combined with the kind of its source.
	/// </summary>
	[Flags]
	public enum MessageDestinations
	{
		None = 0,
		Agent = 1,
		Supervisors = 2,
	}

	/// <summary>
	/// The media of a contact (ContactInfo.Media).
	/// </summary>
	public static class ContactMedias
	{
		public const char Voice = 'V';
		public const char Mail = 'M';
		public const char Chat = 'C';
	}

	/// <summary>
	/// The states of a contact (ContactInfo.State).
	/// </summary>
	public static class ContactStates
	{
		public const char Connected = 'C';
	}
}
