/*
 * Declares a read-only key and value that belong to one dispatcher item.
 */
namespace ZalriRex.Dispatcher
{
	public interface IDispatcherData
	{
		IDispatcherItem Item
		{
			get;
		}
		string Key
		{
			get;
		}
		object Value
		{
			get;
		}
	}
}
