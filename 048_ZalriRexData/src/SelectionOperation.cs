namespace ZalriRex.Data
{
	/// <summary>
	/// Comparison used by a filter of the command builders; AccessManager.Operation gives its SQL.
	/// </summary>
	public enum SelectionOperation
	{
		Equal,
		NotEqual,
		Greater,
		GreaterOrEqual,
		Inferior,
		InferiorOrEqual,
		Like
	}
}
