using System;

namespace ZalriRex.Dispatcher
{
	/// <summary>
	/// Bit flags, so several types can be OR'ed into one subscription.
	/// </summary>
	[Flags]
	public enum DispatcherItemTypes
	{
		None = 0,
		Service = 1,
		Contact = 2,
		Agent = 4,
		Data = 8,
		Supervision = 0x10,
		/// <summary>
		/// All covers the low 12 bits, so it excludes Private.
		/// </summary>
		All = 0xfff,
		Private = 0x1000,				// added OR'ed with other item type for private only events
	}

	public enum DispatcherDataModes
	{
		NoData,				// only events specification for the item for add and remove events
		Data,				// events specification for the moment of item add
	}

	[Flags]
	public enum DispatcherEventTypes
	{
		None = 0,
		AddItem = 1,		// add an item - specify dataKey & dataValue for
							// extra initial properties
		RemoveItem = 2,		// remove an item
		ChangeData = 4,		// add or change a property for an existing item
		Trigger = 8,		// trigger an event for a specific item
		LockItem = 0x10,
		UnlockItem = 0x20,
		LoadAssembly = 0x40,
		Execute = 0x80,
		/// <summary>
		/// Persistent lies outside All and is removed by an All mask.
		/// </summary>
		Persistent = 0x4000,
		All = 0xfff,
	}

	[Flags]
	public enum DispatcherDataId : byte
	{
		Custom = 0,
		Multiple = 0xff,
	}

	public delegate void DispatcherItemDelegate(DispatcherItemTypes sourceItem, 
		string sourceId);

	public delegate void DispatcherDataDelegate(DispatcherItemTypes sourceItem,
		string sourceId, string dataKey, object dataValue);

	public delegate void DispatcherEventDelegate(DispatcherEventInfo eventInfo,
		string key, object value);

	public delegate void DispatcherTriggerDelegate(DispatcherItemTypes sourceItem,
		string sourceId, string triggerId, object parameters);

	public delegate object DispatcherExecuteDelegate(DispatcherItemTypes sourceItem,
		string sourceId, string triggerId, object parameters);

	public delegate object DispatcherSinkDelegate(string targetSinkId, DispatcherEventInfo eventInfo,
		string dataKey, object dataValue);
}
