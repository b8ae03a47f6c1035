namespace ZalriRex.Dispatcher
{
	/// <summary>
	/// An entity that provides notifications for various events
	/// requested by other dispatch clients.
	/// </summary>
	public interface IDispatcherLink
	{
		/// <summary>
		/// Connect this client to the dispatcher service
		/// </summary>
		/// <returns>true if successful, false if another instance
		/// is found or and error is encountered</returns>
		/// <remarks>If this returns false, the client should stop the
		/// initialization procedure and enter an abnormal termination.
		/// Connect can be simply called again in 
		/// it the client.</remarks>
		bool Connect();

		/// <summary>
		/// Disconnect from the dispatcher service
		/// </summary>
		/// <remarks>
		/// Disconnect from the dispatcher immediately and should
		/// be called just before an instance is destroyed.</remarks>
		void Disconnect();
	}
}
