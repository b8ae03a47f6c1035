using System;

namespace ZalriRex.Admin
{
	/// <summary>
	/// What an agent looks an address book up for; an entry answers one goal or Both. The agent
	/// application's two renderings spell each goal two ways (Emergency/SuspectLitigant,
	/// Repatriation/Liveware, Callback/Service, Multimedia/Sender), sharing their values.
	/// </summary>
	[Flags]
	public enum AddressBookGoal
	{
		None = 0,
		Emergency = 1,
		SuspectLitigant = Emergency,
		Repatriation = 2,
		Liveware = Repatriation,
		Callback = 4,
		Service = Callback,
		Multimedia = 8,
		Sender = Multimedia,
		Both = Emergency | Repatriation | Callback | Multimedia
	}
}
