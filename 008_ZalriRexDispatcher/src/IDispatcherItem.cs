/*
 * Declares a read-only dispatcher item exposing its id and its item type.
 */
namespace ZalriRex.Dispatcher
{
	public interface IDispatcherItem
	{
		string ItemId
		{
			get;
		}
		DispatcherItemTypes ItemType
		{
			get;
		}
	}
}
