namespace ZalriRex.Data
{
	/// <summary>
	/// Joins two conditions of a filtered command (FilteredAccessManager.AddBoolOperation).
	/// </summary>
	public enum BoolOperation
	{
		AND,
		OR
	}
}
