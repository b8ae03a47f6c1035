namespace ZalriRex.Dispatcher
{
	/// <summary>
	/// Command byte of the HTTP link's binary requests, with the codes BaseDispatcherBatch writes
	/// (1 add, 2 remove, 4 set data, 8 trigger); PersistentItemData is a flag OR'ed with
	/// SetItemData.
	/// </summary>
	public enum DispatcherCommandItems : byte
	{
		None = 0,
		AddItem = 1,
		RemoveItem = 2,
		ItemLock = 3,
		SetItemData = 4,
		ItemUnlock = 5,
		ExecuteItem = 6,
		LoadAssembly = 7,
		TriggerItem = 8,
		PersistentItemData = 0x80,
	}
}
