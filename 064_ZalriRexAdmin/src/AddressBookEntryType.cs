namespace ZalriRex.Admin
{
	/// <summary>
	/// What an address book entry points to (AddressBookEntry.Type). The values of the members the API
	/// model also has are the API's; Number and StaticTeam are the agent application's other spellings
	/// of Phone and Team.
	/// </summary>
	public enum AddressBookEntryType
	{
		Phone = 0,
		Number = Phone,
		Agent = 1,
		Team = 2,
		StaticTeam = Team,
		Queue = 3,
		Contact = 4,
		Activity = 5,
		ScheduledLookup = 6,
		ExternalLine = 7,
		LongListeningActivity = 8
	}
}
