using System;

namespace ZalriRex.Dispatcher
{
	/// <summary>
	/// The application-side view: the calls of IDispatcher, plus routing of incoming events to
	/// registered targets.
	/// </summary>
	public interface IDispatcherClient : IDisposable
	{
		/// <summary>
		/// A connection or disconnection event is triggered as the
		/// dispatcher is changed
		/// </summary>
		IDispatcher Dispatcher
		{
			set;
			get;
		}

		/// <summary>
		/// Adds an item of a given type
		/// </summary>
		/// <param name="item">item type</param>
		/// <param name="itemId">unique Id of the item</param>
		/// <returns></returns>
		/// <exception cref="ZalriRex.Dispatcher.DuplicatedItemException"></exception>
		bool AddItem(DispatcherItemTypes item, string itemId);

		/// <summary>
		/// Removes an item of a given type
		/// </summary>
		/// <param name="item">item type</param>
		/// <param name="itemId">unique ID of item</param>
		/// <returns></returns>
		/// <exception cref="ZalriRex.Dispatcher.ItemNotFoundException"></exception>
		bool RemoveItem(DispatcherItemTypes item, string itemId);

		/// <summary>
		/// Returns the items of the specified type
		/// </summary>
		/// <param name="item">type of item requested</param>
		/// <returns>array of items</returns>
		IDispatcherItem[] ListItems(DispatcherItemTypes item);

		/// <summary>
		/// Sets (adds or updates) a data item associated with an item
		/// </summary>
		/// <param name="item">item type</param>
		/// <param name="itemId">unique ID of item</param>
		/// <param name="key">data identifier ('property name')</param>
		/// <param name="value">property value</param>
		/// <returns>true on success, false otherwise</returns>
		/// <exception cref="ZalriRex.Dispatcher.ItemNotFoundException"></exception>
		bool SetItemData(DispatcherItemTypes item, string itemId,
			string key, object value);

		/// <summary>
		/// Sets (adds or updates) a data item associated with an item
		/// </summary>
		/// <param name="item">item type</param>
		/// <param name="itemId">unique ID of item</param>
		/// <param name="key">data identifier ('property name')</param>
		/// <param name="value">property value</param>
		/// <param name="persistent">true if value should be persistent</param>
		/// <returns>true on success, false otherwise</returns>
		/// <exception cref="ZalriRex.Dispatcher.ItemNotFoundException"></exception>
		bool SetItemData(DispatcherItemTypes item, string itemId,
			string key, object value, bool persistent);

		/// <summary>
		/// Sets (adds or updates) a data item associated with an item
		/// </summary>
		/// <param name="item">item type</param>
		/// <param name="itemId">unique ID of item</param>
		/// <param name="key">data identifier ('property name')</param>
		/// <param name="value">property value</param>
		/// <returns>true on success, false otherwise</returns>
		/// <exception cref="ZalriRex.Dispatcher.ItemNotFoundException"></exception>
		bool SetItemData(DispatcherItemTypes item, string itemId,
			string[] key, object[] value);
		/// <summary>
		/// Sets (adds or updates) a data item associated with an item
		/// </summary>
		/// <param name="item">item type</param>
		/// <param name="itemId">unique ID of item</param>
		/// <param name="key">data identifier ('property name')</param>
		/// <param name="value">property value</param>
		/// <param name="persistent">true if value should be persistent</param>
		/// <returns>true on success, false otherwise</returns>
		/// <exception cref="ZalriRex.Dispatcher.ItemNotFoundException"></exception>
		bool SetItemData(DispatcherItemTypes item, string itemId,
			string[] key, object[] value, bool persistent);

		/// <summary>
		/// Flags a notification requested for an item.
		/// The difference between this and the Execute method is that this is
		/// an one-way notification (no return value), while the other is a
		/// synchronous notification request.
		/// </summary>
		/// <param name="item">item type</param>
		/// <param name="itemId">unique ID of item</param>
		/// <param name="triggerId">the notification ID</param>
		/// <param name="parameters">notification contents</param>
		/// <returns></returns>
		/// <exception cref="ZalriRex.Dispatcher.ItemNotFoundException"></exception>
		bool TriggerItem(DispatcherItemTypes item, string itemId,
			string triggerId, object parameters);

		/// <summary>
		/// Flags a notification requested for an item.
		/// The difference with the Trigger method is this is a synchronous call
		/// that will return a value (usually the result of executing some user code).
		/// </summary>
		/// <param name="item">item type</param>
		/// <param name="itemId">unique ID of item</param>
		/// <param name="triggerId">the notification ID</param>
		/// <param name="parameters">notification contents</param>
		/// <returns></returns>
		/// <exception cref="ZalriRex.Dispatcher.ItemNotFoundException"></exception>
		object ExecuteItem(DispatcherItemTypes item, string itemId,
			string triggerId, object parameters);

		/// <summary>
		/// Returns the object associated with the given data key for a specified item
		/// </summary>
		/// <param name="item">item type</param>
		/// <param name="itemId">unique ID of item</param>
		/// <param name="key">name of the property to be remiseved</param>
		/// <returns>Value of the property, or null if not found</returns>
		/// <exception cref="ZalriRex.Dispatcher.ItemNotFoundException"></exception>
		object GetItemData(DispatcherItemTypes item, string itemId,
			string key);

		/// <summary>
		/// Values are returned in the order of keys.
		/// </summary>
		object[] GetItemData(DispatcherItemTypes item, string itemId,
			string[] keys);

		IDispatcherData[] ListItemData(DispatcherItemTypes item, string itemId);

		bool LockItem(DispatcherItemTypes item, string itemId);

		bool UnlockItem(DispatcherItemTypes item, string itemId);

		IDispatcherBatch BeginBatch();

		/// <summary>
		/// The overloads narrow the registration from any item, to one item type, to a single item.
		/// </summary>
		void RegisterTriggerTarget(DispatcherItemTypes item, string itemId,
			string triggerId, DispatcherTriggerDelegate target);
		void RegisterTriggerTarget(DispatcherItemTypes item, string triggerId,
			DispatcherTriggerDelegate target);
		void RegisterTriggerTarget(string triggerId, DispatcherTriggerDelegate target);

		void RegisterTriggerTarget(DispatcherItemTypes item, string itemId,
			string triggerId, DispatcherEventDelegate target);
		void RegisterTriggerTarget(DispatcherItemTypes item, string itemId,
			DispatcherEventDelegate target);
		void RegisterTriggerTarget(string triggerId, DispatcherEventDelegate target);

		/// <summary>
		/// The overloads narrow the registration in the same way as for triggers: any item, one
		/// item type, or a single item, always for the given data key.
		/// </summary>
		void RegisterDataChangeTarget(DispatcherItemTypes item, string itemId,
			string dataKey, DispatcherDataDelegate target);
		void RegisterDataChangeTarget(DispatcherItemTypes item,
			string dataKey, DispatcherDataDelegate target);
		void RegisterDataChangeTarget(string dataKey, DispatcherDataDelegate target);

		void RegisterDataChangeTarget(DispatcherItemTypes item, string itemId,
			string dataKey, DispatcherEventDelegate target);
		void RegisterDataChangeTarget(DispatcherItemTypes item, string dataKey,
			DispatcherEventDelegate target);
		void RegisterDataChangeTarget(string dataKey, DispatcherEventDelegate target);

		/// <summary>
		/// Entry points used to feed received events into the client, which then raises the events
		/// below.
		/// </summary>
		void OnAddItem(DispatcherItemTypes item, string itemId);
		void OnRemoveItem(DispatcherItemTypes item, string itemId);
		void OnDataChange(DispatcherItemTypes item, string itemId, string dataKey, object dataValue);
		void OnTrigger(DispatcherItemTypes sourceItem, string sourceId, string triggerId, object parameters);

		bool LoadDynamicAssembly(string fullName);

		event DispatcherItemDelegate ItemAdded;
		event DispatcherItemDelegate ItemRemoved;
		event DispatcherDataDelegate DataChanged;
		event DispatcherTriggerDelegate ItemTriggered;
	}
}
