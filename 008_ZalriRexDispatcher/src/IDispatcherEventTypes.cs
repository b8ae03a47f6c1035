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
		NONE = None,
		Service = 1,
		// The other spellings the tree uses for a service item (device, slot, controller,
		// client-request facility, application setting).
		DeviceType = Service,
		Slot = Service,
		Controller = Service,
		ClientRequest = Service,
		ApplicationSetting = Service,
		Contact = 2,
		// The other spellings the tree uses for a contact item (its ids are contact, conversation,
		// connection or interaction ids).
		DSPTCH_CONTACT = Contact,
		ContactItem = Contact,
		Call = Contact,
		Conversation = Contact,
		DispatcherItemType_Conversation = Contact,
		ConversationEvent = Contact,
		Connection = Contact,
		Interaction = Contact,
		IXN = Contact,
		Item = Contact,
		DispatcherItem = Contact,
		Dispatcher = Contact,
		Action = Contact,
		Activity = Contact,
		CampaignIndex = Contact,
		Queue = Contact,
		QueueType = Contact,
		Agent = 4,
		// The other spellings the tree uses for an agent item (its ids are agent ids).
		AGENT = Agent,
		DSPTCH_AGENT = Agent,
		BelnoliaAgent = Agent,
		AgentType = Agent,
		Person = Agent,
		Session = Agent,
		HighPriorityPickup = Agent,
		AorItem = Agent,
		Data = 8,
		// The other spellings the tree uses for a persistent data holder item.
		PersistentData = Data,
		Persistent = Data,
		Persistence = Data,
		Custom = Data,
		Global = Data,
		Event = Data,
		Group = Data,
		Miscellaneous = Data,
		API = Data,
		Supervision = 0x10,
		// The other spellings the tree uses for a supervision item.
		SupervisionItem = Supervision,
		Monitor = Supervision,
		Domain = Supervision,
		DispatcherNotification = Supervision,
		Supervised = Supervision,
		DspItemTypeStateMachine = Supervision,
		StateMachine = Supervision,
		ContactInitial = 0x20,
		SupervisionHistory = 0x40,
		ZONE_EVENT = 0x80,
		/// <summary>
		/// All covers the low 12 bits, so it excludes Private.
		/// </summary>
		All = 0xfff,
		General = All,
		// The items a controller server follows (ControllerMessages' sink: its contacts and the agents' triggers).
		Server = All,
		Private = 0x1000,				// added OR'ed with other item type for private only events
	}

	public enum DispatcherDataModes
	{
		NoData,				// only events specification for the item for add and remove events
		Data,				// events specification for the moment of item add
		// The other spellings the tree uses for the two modes.
		None = NoData,
		Full = Data,
		Raw = Data,
		ReadOnly = Data,
		Register = Data,
		OnChange = Data,
		All = Data,
		Memory = Data,
		Loading = Data,
		Start = Data,
		Medium = Data,
		CompositeValues = Data,
	}

	[Flags]
	public enum DispatcherEventTypes
	{
		None = 0,
		NONE = None,
		AddItem = 1,		// add an item - specify dataKey & dataValue for
							// extra initial properties
		New = AddItem,
		Existing = AddItem,
		RemoveItem = 2,		// remove an item
		ItemRemoved = RemoveItem,
		ChangeData = 4,		// add or change a property for an existing item
		DataChanged = ChangeData,
		Changed = ChangeData,
		Trigger = 8,		// trigger an event for a specific item
		Triggered = Trigger,
		LockItem = 0x10,
		UnlockItem = 0x20,
		LoadAssembly = 0x40,
		Execute = 0x80,
		Executed = Execute,
		CommitCommand = 0x100,
		/// <summary>
		/// Persistent lies outside All and is removed by an All mask.
		/// </summary>
		Persistent = 0x4000,
		All = 0xfff,
		ALL = All,
		Completed = All,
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
