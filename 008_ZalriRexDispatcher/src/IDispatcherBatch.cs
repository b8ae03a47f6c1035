/*
 * Declares a batch counterpart of IDispatcher's item operations. Add, remove, set and trigger
 * return nothing and take no owner sink or persistence flag, while ExecuteItem still returns an
 * object. The argument-less Execute returns one bool for the whole batch.
 */
namespace ZalriRex.Dispatcher
{
	public interface IDispatcherBatch
	{
		void AddItem(DispatcherItemTypes item, string itemId);
		void RemoveItem(DispatcherItemTypes item, string itemId);
		void SetItemData(DispatcherItemTypes item, string itemId,
			string key, object value);
		void SetItemData(DispatcherItemTypes item, string itemId,
			string[] key, object[] value);

		void TriggerItem(DispatcherItemTypes item, string itemId, string triggerId,
			object parameters);
		object ExecuteItem(DispatcherItemTypes item, string itemId,
			string triggerId, object parameters);

		bool Execute();
	}

}
