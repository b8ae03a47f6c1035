
/*
 * Declares item operations addressed by a DispatcherEventInfo instead of a separate item type and
 * id. It mirrors IDispatcher's add, remove, trigger, execute and set calls, with persistent and
 * plain overloads for both single and multiple keys.
 */
namespace ZalriRex.Dispatcher
{
	public interface IMasterDispatcher
	{
		bool AddItem(DispatcherEventInfo eventInfo);
		bool RemoveItem(DispatcherEventInfo eventInfo);
		bool TriggerItem(DispatcherEventInfo eventInfo, string triggerId,
			object parameters);
		object ExecuteItem(DispatcherEventInfo eventInfo, string triggerId,
			object parameters);
		bool SetItemData(DispatcherEventInfo eventInfo, string key,
			object value, bool persistent);
		bool SetItemData(DispatcherEventInfo eventInfo, string key,
			object value);
		bool SetItemData(DispatcherEventInfo eventInfo, string[] key,
			object[] value, bool persistent);
		bool SetItemData(DispatcherEventInfo eventInfo, string[] key,
			object[] value);
	}
}
