namespace ZalriRex.Admin
{
	/// <summary>
	/// Values of AdminObject.State (as the API's AdminObjectState names them): an object whose state is above
	/// Inactive is in use.
	/// </summary>
	public static class ObjectState
	{
		public const int Inactive = 0;
	}
}
