using System;

namespace ZalriRex.Data
{
	[Flags]
	public enum ContactTypes
	{
		// This is a flags Enum, which means that only one digit will be set, so the
		//	not operator (~) can be used and the bits will reset all the others
		Undefined = 0,
		/// <summary>
		/// Keep each value a distinct power of two so combinations and ~ masks stay separable.
		/// </summary>
		Voice = 0x1,
		EMail = 0x2,
		Chat  = 0x4,
	}

	[Flags]
	public enum ContactDirection
	{
		Undefined = 0,
		Inbound =  0x1,
		Outbound = 0x2,
		Both = Inbound | Outbound,

		// The other spellings the state machines (038) use.
		None = Undefined,
		Other = Undefined,
		Incoming = Inbound,
		Outgoing = Outbound,
	}

	/// <summary>
	/// Sequential codes, not flags: EMail_Inbound is 4, while EMail | Inbound would be 3.
	/// </summary>
	public enum ContactExternalTypes
	{
		Undefined = 0,
		Voice_Inbound  = 1,
		Voice_Outbound = 2,
		Voice_Outbound_Trails = 3,
		EMail_Inbound  = 4,
		EMail_Outbound = 5,
		Chat_Inbound   = 6,
		Chat_Outbound  = 7,
	}
}
