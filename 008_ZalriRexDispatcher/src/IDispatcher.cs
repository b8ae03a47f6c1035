
namespace ZalriRex.Dispatcher
{
	/// <summary>
	/// The operations that any dispatcher connection, local or remote, must provide.
	/// </summary>
	public interface IDispatcher
	{
		/// <summary>
		/// Register a sink that receives events from the dispatcher service
		/// </summary>
		/// <param name="items">one or more (OR'ed) DispatcherItemTypes values</param>
		/// <param name="types">one or more (OR'ed) DispatcherEventTypes values</param>
		/// <param name="dataMode">specfies if data (extra properties) should follow add event</param>
		/// <param name="sinkId">a unique ID of this sink</param>
		/// <param name="sink">the receiver of the events; see DispatcherSinkDelegate for details</param>
		/// <returns>The sink ID or null on failure</returns>
		string RegisterEventSink(DispatcherItemTypes items, DispatcherEventTypes types,
			DispatcherDataModes dataMode, string sinkId, DispatcherSinkDelegate sink);
		/// <summary>
		/// No result is returned; a failure is not reported to the caller.
		/// </summary>
		void UnregisterEventSink(string sinkId);

		/// <summary>
		/// Adds an entity that will generate events of interest (pre-registered on client)
		/// </summary>
		/// <param name="item">item type, one of the DispatcherItemTypes enum items</param>
		/// <param name="itemId">uniquely identifies the item; duplicates generate an error</param>
		/// <returns>true if success, false otherwise</returns>
		bool AddItem(DispatcherItemTypes item, string itemId, string ownerSinkId);

		/// <summary>
		/// Removes an entity that will no longer generate events
		/// </summary>
		bool RemoveItem(DispatcherItemTypes item, string itemId);

		/// <summary>
		/// Lists the known items of the given type or types.
		/// </summary>
		IDispatcherItem[] ListItems(DispatcherItemTypes item);

		/// <summary>
		/// Explicitely generate an event describing a changed property
		/// </summary>
		/// <param name="item">one or more of DispatcherItemTypes</param>
		/// <param name="itemId"></param>
		/// <param name="key">property name</param>
		/// <param name="value">property value</param>
		/// <returns>true if success, false otherwise</returns>
		/// <remarks>Care must be taken when using this routine to set transient data
		/// (non-persistent data) because that can cause deadlocks on the dispatcher.
		/// For example, a data event that is generated as a result of another data
		/// events is bad (can deadlock), especially if the generating event is a 
		/// persistent event.
		/// Similarly, any interactions with external dispatch clients from within
		/// the event sink delegate can also cause deadlocks, so care should be taken
		/// also in that case (as a rule of thumb, simply avoid interacting (sending
		/// requests, receiving events) from within the event sink.</remarks>

		bool TriggerItem(DispatcherItemTypes item, string itemId, string triggerId, object parameters);

		/// <summary>
		/// The synchronous form of TriggerItem, which returns a value.
		/// </summary>
		object ExecuteItem(DispatcherItemTypes item, string itemId, string triggerId, object parameters);

		bool LockItem(DispatcherItemTypes item, string itemId);

		bool UnlockItem(DispatcherItemTypes item, string itemId);

		/// <summary>
		/// The overloads without persistent are expected to mean a persistent value of false. The
		/// array forms pair key[n] with value[n].
		/// </summary>
		bool SetItemData(DispatcherItemTypes item, string itemId,
			string key, object value, bool persistent);
		bool SetItemData(DispatcherItemTypes item, string itemId,
			string key, object value);
		bool SetItemData(DispatcherItemTypes item, string itemId,
			string[] key, object[] value, bool persistent);
		bool SetItemData(DispatcherItemTypes item, string itemId,
			string[] key, object[] value);
	
		object GetItemData(DispatcherItemTypes item, string itemId,
			string key);
		object[] GetItemData(DispatcherItemTypes item, string itemId,
			string[] keys);

		IDispatcherData[] ListItemData(DispatcherItemTypes item, string itemId);

		bool LoadDynamicAssembly(string fullName);

		bool LoadDynamicAssembly(string fullName, byte[] rawAssembly);
		byte[] GetRawAssembly(string fullName);

		/// <summary>
		/// Opaque byte data is stored separately from ordinary values under the same key.
		/// </summary>
		bool GetItemOpaqueData(DispatcherItemTypes item, string itemId,
			string key, out byte[] value);
		bool SetItemOpaqueData(DispatcherItemTypes item, string itemId,
			string key, byte[] value);

		/// <summary>
		/// Starts a group of operations that are sent together by Execute.
		/// </summary>
		IDispatcherBatch BeginBatch();

	}
}
