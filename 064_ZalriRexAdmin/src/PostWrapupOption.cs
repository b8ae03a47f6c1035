using System;

namespace ZalriRex.Admin
{
	/// <summary>
	/// What an agent may do once the wrapup of a contact is over. Flags of 16 bits at most: the encoded
	/// form keeps the allowed options in the lower 16 bits and the denied ones in the upper 16
	/// (PostWrapupOptionHelper).
	/// </summary>
	[Flags]
	public enum PostWrapupOption
	{
		None = 0,
		Ready = 1 << 0,
		WrapupTimeSet = 1 << 1,
		WrapupTimeIncrement = 1 << 2,
		WrapupTimeDecrement = 1 << 3,
		AutoReadySet = 1 << 4,
		AutoReadyIncrement = 1 << 5,
		AutoReadyDecrement = 1 << 6,
		SupervisorWarning = 1 << 7,
		AgentWarning = 1 << 8,
		MaintainedWhenEmpty = 1 << 9,
		ForceTerminate = 1 << 10,
		ForceReady = 1 << 11
	}
}
