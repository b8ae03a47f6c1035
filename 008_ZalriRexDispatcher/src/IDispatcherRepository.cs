
namespace ZalriRex.Dispatcher
{
	/// <summary>
	/// Persistent storage for items and their data.
	/// </summary>
	public interface IDispatcherRepository
	{
		/// <summary>
		/// Stores a specific item entry
		/// </summary>
		/// <param name="item">item type</param>
		/// <param name="itemId">item identifier</param>
		/// <returns></returns>
		bool Store(DispatcherItemTypes item, string itemId);
		/// <summary>
		/// Stores one key and value for the item.
		/// </summary>
		bool Store(DispatcherItemTypes item, string itemId, string key, object value);
		object Retrieve(DispatcherItemTypes item, string itemId, string key);
		/// <summary>
		/// Returns all stored data for the item.
		/// </summary>
		IDispatcherData[] Retrieve(DispatcherItemTypes item, string itemId);
		IDispatcherItem[] ListItems();
		bool Remove(DispatcherItemTypes item, string itemId);
		/// <summary>
		/// Removes one key only, leaving the item in place.
		/// </summary>
		bool Remove(DispatcherItemTypes item, string itemId, string key);
	}
}
