namespace ZalriRex.Admin
{
	/// <summary>
	/// Whether the recordings of a qualification, an activity or a campaign are transcribed; Default
	/// hands the decision to the next level.
	/// </summary>
	public enum AutomaticTranscriptionBehavior
	{
		Default = 0,
		YesTranscription = 1,
		NoTranscription = 2,
		ForceYesTranscription = 3
	}
}
