namespace ZalriRex.Admin
{
	/// <summary>
	/// State values a prompt row compares with (AdminObject.State is an int, 0 for a deleted row as the
	/// loaders' "State &lt;&gt; 0" filters show). A related prompt takes part in the choice once its state
	/// is past Created, that is while it is not deleted.
	/// </summary>
	public static class PromptState
	{
		public const int Created = 0;
	}
}
