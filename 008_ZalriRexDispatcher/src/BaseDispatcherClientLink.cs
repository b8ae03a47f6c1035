/*
 * Client side of a dispatcher: an abstract link whose public IDispatcher calls count a request,
 * read or update a local cache of items and their data, and hand the real work to abstract Do
 * methods that a derived transport implements. Incoming events enter through DispatchEvent, which
 * updates the cache and queues a NotificationInfo on this instance's background queue thread. That
 * thread passes each event on to the client sinks added through RegisterEventSink. All client
 * sinks are merged into one combined registration with the transport. The sink list, item cache
 * and assembly list are each locked on the collection itself.
 */
namespace ZalriRex.Dispatcher
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Threading;
    using System.Reflection;

    using ZalriRex.Tools.Diagnostics;
    using ZalriRex.Tools.Collections;
    using ZalriRex.Tools.Threading;

    /// <summary>
    /// Derived classes supply the transport through the abstract Do members and feed server events
    /// back in through DispatchEvent. This base class adds request counting, a cache of known items
    /// and their data that can answer reads locally, and sink fan-out on its own queue thread.
    /// </summary>
    public abstract class BaseDispatcherClientLink : IDispatcher, IDisposable
    {
        #region performance counters

        /// <summary>
        /// These static counters stay null unless the binding in the static constructor assigns
        /// them, so the counting code checks them for null before calling Increment or Decrement.
        /// </summary>
        public static PerformanceCounter NotificationsPerSec;
        public static PerformanceCounter NotificationThreads;
        public static PerformanceCounter NotificationQueue;
		public static PerformanceCounter RequestsPerSec;
		public static PerformanceCounter ServiceItems;
		public static PerformanceCounter ContactItems;
		public static PerformanceCounter AgentItems;
		public static PerformanceCounter DataItems;
		public static PerformanceCounter SupervisionItems;

		static BaseDispatcherClientLink()
		{
			// Counter binding only runs when the AppDomain data slot "PerfCountersEnabled" holds a
			// boxed true; a missing or non-bool value yields false through GetValueOrDefault. Any
			// failure while binding is swallowed, so the counters stay null and the class still
			// works.
			if((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault())
			{
				try
				{
					ZalriRex.Dispatcher.Diagnostics.PerformanceCounters.CommonCounters.Bind(typeof(BaseDispatcherClientLink), true);
				}
				catch{}
			}
			// The wait handle pool is created on every path, whether or not counters are enabled,
			// so GetWaitHandleFromPool can always be called. ManualResetEvent is registered with
			// the argument false.
			m_WaitHandlesPool = new ObjectPool();
			m_WaitHandlesPool.RegisterType(typeof(ManualResetEvent), new object[] { false });
		}

		#endregion

		/// <summary>
		/// Derived classes must apply this mode themselves; the AsyncMode setter calls it only when
		/// the value actually changes.
		/// </summary>
		protected abstract void SetAsyncMode(bool asyncMode);

        /// <summary>
        /// Receives the combined items, types and data mode of all client sinks plus the current
        /// supervising id. Whatever id it returns replaces m_SinkId from then on.
        /// </summary>
        protected abstract string DoRegisterEventSink(DispatcherItemTypes items, DispatcherEventTypes types, DispatcherDataModes dataMode, string sinkId);
		protected abstract void DoUnregisterEventSink(string sinkId);

		protected abstract bool DoAddItem(DispatcherItemTypes item, string itemId);
		protected abstract bool DoRemoveItem(DispatcherItemTypes item, string itemId);

		protected abstract bool DoLockItem(DispatcherItemTypes item, string itemId);
		protected abstract bool DoUnlockItem(DispatcherItemTypes item, string itemId);
		protected abstract IDispatcherItem[] DoListItems(DispatcherItemTypes item);

		protected abstract bool DoSetItemData(DispatcherItemTypes item, string itemId, string key, object value, bool persistent);
		protected abstract bool DoSetItemData(DispatcherItemTypes item, string itemId, string[] key, object[] value, bool persistent);
		protected abstract bool DoTriggerItem(DispatcherItemTypes item, string itemId, string triggerId, object parameters);
		protected abstract object DoExecuteItem(DispatcherItemTypes item, string itemId, string triggerId, object parameters);
		protected abstract object DoGetItemData(DispatcherItemTypes item, string itemId, string key);
		protected abstract IDispatcherData[] DoListItemData(DispatcherItemTypes item, string itemId);
		protected abstract object[] DoGetItemData(DispatcherItemTypes item, string itemId, string[] keys);

		protected abstract bool DoLoadDynamicAssembly(string fullName);
		protected abstract bool DoLoadDynamicAssembly(string fullName, byte[] rawAssembly);
		protected abstract byte[] DoGetRawAssembly(string fullName);

		protected abstract bool DoGetItemOpaqueData(DispatcherItemTypes item, string itemId, string key, out byte[] value);
		protected abstract bool DoSetItemOpaqueData(DispatcherItemTypes item, string itemId, string key, byte[] value);

		protected abstract IDispatcherBatch DoBeginBatch();

		/// <summary>
		/// Pool of wait handles
		/// </summary>
		private static ObjectPool m_WaitHandlesPool;
		/// <summary>
		/// Access to the shared pool is serialized on the pool object, because it is static and
		/// shared by every link instance. The result is cast with "as", so it is null if the pool
		/// hands back something other than a ManualResetEvent.
		/// </summary>
		public static ManualResetEvent GetWaitHandleFromPool()
		{
			lock (m_WaitHandlesPool)
			{
				return m_WaitHandlesPool.GetObject(typeof(ManualResetEvent)) as ManualResetEvent;
			}
		}
		/// <summary>
		/// Null is ignored, so callers may release a handle they never obtained.
		/// </summary>
		public static void ReleaseToPool(ManualResetEvent waitHandle)
		{
			if (waitHandle != null)
			{
				lock (m_WaitHandlesPool)
				{
					m_WaitHandlesPool.ReleaseObject(waitHandle);
				}
			}
		}

        /// <summary>
        /// The queue thread is started with NotifySinks as its handler, so queued NotificationInfo
        /// items are delivered there. RegisterEventSink instead passes NotifyNewSink explicitly
        /// along with its item.
        /// </summary>
        protected BaseDispatcherClientLink()
        {
            m_NotificationThread = (QueueProcessingThread)
				new QueueProcessingThread(NotifySinks, "Dispatcher notification", System.Threading.ThreadPriority.Normal).Start();
            if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault())
            {
				m_NotificationThread.QueueCounter = NotificationQueue;
            }
        }

		#region notification queue

		/// <summary>
		/// Combined registration sent to the transport: the union of every client sink's items and
		/// types and the highest data mode among them. Types always include LoadAssembly, both here
		/// and when UnregisterEventSink recomputes them. m_SinkId is null while no supervising
		/// registration exists.
		/// </summary>
		private DispatcherItemTypes m_SinkItems;
		private DispatcherEventTypes m_SinkTypes = DispatcherEventTypes.LoadAssembly;
		private DispatcherDataModes m_SinkDataMode;
		private string m_SinkId;

		/// <summary>
		/// Client sinks keyed by sink id. Registering an id that already exists replaces the
		/// earlier sink.
		/// </summary>
		private SortedList<string, EventSink> m_ClientSinks = new SortedList<string, EventSink>();
		/// <summary>
		/// Item cache keyed by item id. It records each item's type, its owning sink and any data
		/// values learned from calls or events, and ListItems and the GetItemData overloads can
		/// answer from it.
		/// </summary>
		private SortedList<string, ItemInfo> m_Infos = new SortedList<string, ItemInfo>();

		/// <summary>
		/// Names of assemblies announced by LoadAssembly events, without duplicates. They are
		/// replayed to every newly registered sink.
		/// </summary>
		private List<string> m_Assemblies = new List<string>();

		/// <summary>
		/// Queue handler for one event. It loads an announced assembly first. Then it offers the
		/// event to the owning sink, and, unless the item is private, to every other matching sink.
		/// The first sink that returns non-null stops delivery, and that value stays in
		/// info.ReturnValue.
		/// </summary>
		private void NotifySinks(object state)
		{
			NotificationInfo info = state as NotificationInfo;
			int i;
			try
			{
                #region dynamic assembly
                // Loading is tried by name first; only if that fails are the raw bytes fetched
                // through GetRawAssembly and loaded. The name is recorded in m_Assemblies even
                // when both attempts fail, so new sinks are still told about it.
                if (info.EventInfo.EventType == DispatcherEventTypes.LoadAssembly && !string.IsNullOrEmpty(info.DataKey as string))
                {
                    // Try to load assembly from common folder
                    Assembly sinkAssembly = null;
                    try
                    {
                        sinkAssembly = Assembly.Load(info.DataKey as string);
                    }
                    catch { }
                    if (sinkAssembly == null)
                    {
                        // Try to load assembly directly
                        byte[] rawAssembly = GetRawAssembly(info.DataKey as string);
                        try
                        {
                            sinkAssembly = Assembly.Load(rawAssembly);
                        }
                        catch { }
                    }
                    lock (m_Assemblies)
                    {
                        if (!m_Assemblies.Contains(info.DataKey as string))
                            m_Assemblies.Add(info.DataKey as string);
                    }
                }
				#endregion

                #region owner sink
                // The owning sink is always called first and always gets the full DataValue,
                // whatever its registered data mode. An exception here is swallowed and delivery
                // moves on to the other sinks.
                if (info.Info.OwnerSink != null && info.Info.OwnerSink.Sink != null)
				{
					try
					{
                        info.ReturnValue = info.Info.OwnerSink.Sink(info.Info.OwnerSink.Id, info.EventInfo, info.DataKey as string, info.DataValue);
						if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault() && NotificationsPerSec != null)
							NotificationsPerSec.Increment();
						if (info.ReturnValue != null)
							return;
					}
					catch {}
				}
				#endregion

                #region all sinks

                // Private items are never broadcast; only their owner, called above, hears about
                // them.
                if ((info.Info.Item & DispatcherItemTypes.Private) == DispatcherItemTypes.Private)
                    return;
                 
                // Waits up to 250 ms and then blocks without limit, so either way the loop runs
                // with the lock held.
                if (!Monitor.TryEnter(m_ClientSinks, 250))
				    Monitor.Enter(m_ClientSinks);

				// The lock is held only while reading entry i and is released around the callback,
				// so other threads can register or unregister sinks during slow callbacks. If the
				// list has shrunk, reading entry i throws; sink stays null, and the null access
				// below lands in the swallowed catch.
				for (i = 0; i < m_ClientSinks.Count; i++)
				{
					EventSink sink = null;
					try
					{
						sink = m_ClientSinks.Values[i];
					}
					catch { }

					Monitor.Exit(m_ClientSinks);

					try
					{
						// A sink matches when its Items overlap the item's type and its Types
						// overlap the event type. The owner is skipped because it was already
						// called. Sinks registered without the Data mode get null instead of the
						// value.
						if ((sink.Items & info.Info.Item) != 0 && (sink.Types & info.EventInfo.EventType) != 0 &&
							(info.Info.OwnerSink == null || info.Info.OwnerSink.Sink == null || 
							sink.Id != info.Info.OwnerSink.Id))
						{
							info.ReturnValue = sink.Sink(sink.Id, info.EventInfo, info.DataKey as string, sink.DataMode==DispatcherDataModes.Data?info.DataValue:null);
							if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault() && NotificationsPerSec != null)
								NotificationsPerSec.Increment();
							if (info.ReturnValue != null)
								return;
						}
					}
					catch { }

					if (!Monitor.TryEnter(m_ClientSinks, 250))
						Monitor.Enter(m_ClientSinks);
				}

				// Reached only when no sink returned a value. Each path ends with the lock
				// released, including the early returns, which happen while it is not held.
				Monitor.Exit(m_ClientSinks);
                #endregion
            }
            finally
            {
                // Runs on every path, including private items, early returns and exceptions, so a
                // caller waiting on the handle is always released.
                if (info.WaitHandle != null)
                    info.WaitHandle.Set();
            }
        }

		/// <summary>
		/// Brings a newly registered sink up to date on the queue thread. First it replays each
		/// recorded assembly name as a LoadAssembly event with empty ids. Then it replays each
		/// cached, non-private item whose type overlaps the sink's Items as an AddItem event. Both
		/// steps depend on the sink having subscribed to that event type.
		/// </summary>
		private void NotifyNewSink(object state)
		{
			EventSink newSink = state as EventSink;

			#region assemblies
			int i = 0;
			int j = 0;
			// j walks m_Assemblies and i walks m_Infos. As in NotifySinks, each lock is held only
			// between callbacks and is taken again before the loop test.
			Monitor.Enter(m_Assemblies);
			while (j < m_Assemblies.Count)
			{
				string assembly = m_Assemblies[j];
				Monitor.Exit(m_Assemblies);

				try
				{
					if ((newSink.Types & DispatcherEventTypes.LoadAssembly) != 0)
					{
						newSink.Sink(newSink.Id, new DispatcherEventInfo("",DispatcherEventTypes.LoadAssembly, DispatcherItemTypes.None,""), assembly, null);
						if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault() && NotificationsPerSec != null)
							NotificationsPerSec.Increment();
					}
				}
				catch{}

				j++;
				Monitor.Enter(m_Assemblies);
			}
			Monitor.Exit(m_Assemblies);
			#endregion

			#region items
			Monitor.Enter(m_Infos);
			while (i < m_Infos.Count)
			{
				ItemInfo info = null;
				try
				{
					info = m_Infos.Values[i];
				}
				catch { }

				Monitor.Exit(m_Infos);

				try
				{
					if ((newSink.Items & info.Item) != 0 &&
						(info.Item & DispatcherItemTypes.Private) != DispatcherItemTypes.Private &&
						(newSink.Types & DispatcherEventTypes.AddItem) != 0)
					{
						// The source id is the owning sink's id, or "" for items with no owner.
						newSink.Sink(newSink.Id, new DispatcherEventInfo(info.OwnerSink==null?"":info.OwnerSink.Id,DispatcherEventTypes.AddItem, info.Item, info.ItemId), null, null);
						if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault() && NotificationsPerSec != null)
							NotificationsPerSec.Increment();
					}
				}
				catch { }

				i++;
				Monitor.Enter(m_Infos);
			}
			Monitor.Exit(m_Infos);
			#endregion
		}

		/// <summary>
		/// Sends one event to a single sink, carried as info.DataValue. The sink is called once per
		/// cached non-private item whose type overlaps EventInfo.SourceType. Each call passes
		/// info.EventInfo unchanged, with null key and value.
		/// </summary>
		private void NotifyList(object state)
		{
			NotificationInfo info = state as NotificationInfo;

			EventSink sink = info.DataValue as EventSink;

			int i = 0;
			Monitor.Enter(m_Infos);
			try
			{
				while (i < m_Infos.Count)
				{
					ItemInfo item = null;
					try
					{
						item = m_Infos.Values[i];
					}
					catch { }

					Monitor.Exit(m_Infos);

					try
					{
						if ((info.EventInfo.SourceType & item.Item) != 0 && (item.Item & DispatcherItemTypes.Private) != DispatcherItemTypes.Private)
						{
							sink.Sink(sink.Id, info.EventInfo, null, null);
							if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault() && NotificationsPerSec != null)
								NotificationsPerSec.Increment();
						}
					}
					catch { }

					i++;
					Monitor.Enter(m_Infos);
				}
			}
			finally
			{
				// The loop always exits with the lock held, so this single Exit balances the last
				// Enter. The wait handle is set afterwards.
				Monitor.Exit(m_Infos);
                if (info.WaitHandle != null)
                    info.WaitHandle.Set();
            }
        }

		#endregion

		#region IDispatcher Members

		/// <summary>
		/// Under the sink lock, the combined registration is widened to include the new sink, and
		/// the transport is re-registered only if something changed. The sink is then stored and
		/// its replay is queued. Example: with Items=Service and Types=LoadAssembly|AddItem
		/// registered, a sink for Agent/AddItem widens Items to Service|Agent, Types stay the same,
		/// and DoRegisterEventSink runs once.
		/// </summary>
		public string RegisterEventSink(DispatcherItemTypes items,
			DispatcherEventTypes types, 
			DispatcherDataModes dataMode,
			string sinkId, DispatcherSinkDelegate sink)
		{
			string id = sinkId;
            bool changedType = false;

			lock (m_ClientSinks)
			{
				// register supervising sink, if not yet done
				if (m_SinkId == null)
				{
					m_SinkId = System.Guid.NewGuid().ToString("N");
					changedType = true;
				}

				// check if items must be included
				if ((items & m_SinkItems) != items)
				{
					m_SinkItems |= items;
					changedType = true;
				}
				// check if types must be included
				if ((types & m_SinkTypes) != types)
				{
					m_SinkTypes |= types;
					changedType = true;
				}
				// check if data transfering mode must be included
				if (dataMode > m_SinkDataMode)
				{
					m_SinkDataMode = dataMode;
					changedType = true;
				}

				// apply new registration
				if (changedType)
					m_SinkId = DoRegisterEventSink(m_SinkItems, m_SinkTypes, m_SinkDataMode, m_SinkId);

				// generate new sink id, if neccessary
				if (string.IsNullOrEmpty(id))
					id = System.Guid.NewGuid().ToString("N");

				// add new sink
				if (m_ClientSinks.ContainsKey(id))
					m_ClientSinks.Remove(id);
				EventSink eventSink = new EventSink(id, items, types, dataMode, sink);
				m_ClientSinks.Add(id, eventSink );

				// notify new sink
				m_NotificationThread.Enqueue(eventSink, NotifyNewSink);
			}

			return id;
		}

		/// <summary>
		/// Unknown ids are ignored. When the last sink leaves, the supervising registration is
		/// dropped and m_SinkId becomes null. m_SinkItems, m_SinkTypes and m_SinkDataMode keep
		/// their values, so the next RegisterEventSink re-registers with them still included.
		/// </summary>
		public void UnregisterEventSink(string sinkId)
		{
			lock (m_ClientSinks)
			{
				if (m_ClientSinks.ContainsKey(sinkId))
				{
					m_ClientSinks.Remove(sinkId);

					// exclude items
					DispatcherItemTypes items = DispatcherItemTypes.None;
					DispatcherEventTypes types = DispatcherEventTypes.LoadAssembly;
					DispatcherDataModes dataMode = DispatcherDataModes.NoData;

					if (m_ClientSinks.Count == 0)
					{
						DoUnregisterEventSink(m_SinkId);
						m_SinkId = null;
					}
					else
					{
						// Otherwise the combined values are rebuilt from the remaining sinks.
						// Unlike registration, this can narrow them, and the transport is
						// re-registered only when the result differs.
						for (int i = 0; i < m_ClientSinks.Count; i++)
						{
							EventSink sink = m_ClientSinks.Values[i];
							items |= sink.Items;
							types |= sink.Types;
							if (sink.DataMode > dataMode)
								dataMode = sink.DataMode;
						}

						// apply new registration
						if (items != m_SinkItems || types != m_SinkTypes || dataMode != m_SinkDataMode)
						{
							m_SinkItems = items;
							m_SinkTypes = types;
							m_SinkDataMode = dataMode;
							m_SinkId = DoRegisterEventSink(m_SinkItems, m_SinkTypes, m_SinkDataMode, m_SinkId);
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns false at once for an item id already in the cache, without asking the transport.
		/// An unknown ownerSinkId simply leaves the owner null.
		/// </summary>
		public bool AddItem(DispatcherItemTypes item, string itemId, string ownerSinkId)
		{
            // increment performance monitor
			if((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault() && RequestsPerSec!=null)
			{
				try{RequestsPerSec.Increment();}catch{}
			}

			ItemInfo info = null;
            EventSink sink = null;

			lock (m_Infos)
			{
				if (m_Infos.TryGetValue(itemId, out info))
					return false;
			}

            if (ownerSinkId != null)
            {
                lock (m_ClientSinks)
                {
                    m_ClientSinks.TryGetValue(ownerSinkId, out sink);
                }
            }

			// The cache is checked again after DoAddItem, because an AddItem event passed to
			// DispatchEvent may already have inserted the item. In that case only its owner is set
			// and the item counter is not bumped a second time.
			if (DoAddItem(item, itemId))
			{
				#region add item
				lock (m_Infos)
				{
					if (!m_Infos.ContainsKey(itemId))
					{
						m_Infos.Add(itemId, new ItemInfo(item, itemId, sink));
						ItemsCounter.Increment(item);
					}
					else
						m_Infos[itemId].OwnerSink = sink;
				}
				#endregion
				return true;
			}
			return false;
		}

		public bool RemoveItem(DispatcherItemTypes item, string itemId)
		{
            // increment performance monitor
			if((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault() && RequestsPerSec!=null)
			{
				try{RequestsPerSec.Increment();}catch{}
			}

			// The transport's result is returned, but the cache entry is dropped regardless of
			// that result.
			bool result = DoRemoveItem(item, itemId);
			lock (m_Infos)
			{
				if (m_Infos.ContainsKey(itemId))
				{
					m_Infos.Remove(itemId);
					ItemsCounter.Decrement(item);
				}
			}
			return result;
		}

		public bool LockItem(DispatcherItemTypes item, string itemId)
		{
            // increment performance monitor
			if((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault() && RequestsPerSec!=null)
			{
				try{RequestsPerSec.Increment();}catch{}
			}

			return DoLockItem(item, itemId);
		}

		public bool UnlockItem(DispatcherItemTypes item, string itemId)
		{
            // increment performance monitor
			if((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault() && RequestsPerSec!=null)
			{
				try{RequestsPerSec.Increment();}catch{}
			}

			return DoUnlockItem(item, itemId);
		}

		public IDispatcherItem[] ListItems(DispatcherItemTypes item)
		{
            // increment performance monitor
			if((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault() && RequestsPerSec!=null)
			{
				try{RequestsPerSec.Increment();}catch{}
			}
			#region readonly mode?
			// The cache answers only when the combined registration covers this item type and both
			// AddItem and RemoveItem, so cached membership follows the server's. Entries are
			// matched on exactly equal type. For example, item=Service returns entries whose Item
			// is Service and nothing else.
			lock (m_Infos)
			{
				if ((m_SinkItems & item) != 0 && 
					(m_SinkTypes & DispatcherEventTypes.AddItem) != 0 &&
					(m_SinkTypes & DispatcherEventTypes.RemoveItem) != 0)
				{
					List<IDispatcherItem> list = new List<IDispatcherItem>();
					foreach (ItemInfo info in m_Infos.Values)
					{
						if (info.Item == item)
							list.Add(new BaseDispatcherItem(info.Item, info.ItemId));
					}
					return list.ToArray();
				}
			}
			#endregion

			return DoListItems(item);
		}

		public bool SetItemData(DispatcherItemTypes item, string itemId,
			string key, object value)
		{
            // increment performance monitor
			if((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault() && RequestsPerSec!=null)
			{
				try{RequestsPerSec.Increment();}catch{}
			}

			return SetItemData(item, itemId, key, value, false);
		}

		public bool SetItemData(DispatcherItemTypes item, string itemId,
			string key, object value, bool persistent)
		{
            // increment performance monitor
			if((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault() && RequestsPerSec!=null)
			{
				try{RequestsPerSec.Increment();}catch{}
			}

			// The cache is only touched after the transport accepts the value. An item not yet
			// cached is added with no owner.
			bool result = DoSetItemData(item, itemId, key, value, persistent);
			if (result)
			{
				#region update cache
				lock (m_Infos)
				{
					ItemInfo info;
					if (!m_Infos.TryGetValue(itemId, out info))
					{
						m_Infos.Add(itemId, info = new ItemInfo(item, itemId, null));
						ItemsCounter.Increment(item);
					}
					info.SetData(key, value);
				}
				#endregion
			}
			
			return result;
		}

		public bool SetItemData(DispatcherItemTypes item, string itemId,
			string[] key, object[] value)
		{
			return SetItemData(item, itemId, key, value, false);
		}

		public bool SetItemData(DispatcherItemTypes item, string itemId,
			string[] key, object[] value, bool persistent)
		{
            // increment performance monitor
			if((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault() && RequestsPerSec!=null)
			{
				try{RequestsPerSec.Increment();}catch{}
			}

			bool result = DoSetItemData(item, itemId, key, value, persistent);
			if (result)
			{
				#region update cache
				lock (m_Infos)
				{
					ItemInfo info;
					if (!m_Infos.TryGetValue(itemId, out info))
					{
						m_Infos.Add(itemId, info = new ItemInfo(item, itemId, null));
						ItemsCounter.Increment(item);
					}
					// Keys and values are paired by index, so value needs at least key.Length
					// entries.
					for (int i = 0; i < key.Length; i++)
						info.SetData(key[i], value[i]);
				}
				#endregion
			}

			return result;
		}

        public bool TriggerItem(DispatcherItemTypes item, string itemId, string triggerId, object parameters)
        {
            // increment performance monitor
            if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault() && RequestsPerSec != null)
            {
                try { RequestsPerSec.Increment(); }
                catch { }
            }

            return DoTriggerItem(item, itemId, triggerId, parameters);
        }
        public object ExecuteItem(DispatcherItemTypes item, string itemId, string triggerId, object parameters)
        {
            // increment performance monitor
            if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault() && RequestsPerSec != null)
            {
                try { RequestsPerSec.Increment(); }
                catch { }
            }

            return DoExecuteItem(item, itemId, triggerId, parameters);
        }

		public object GetItemData(DispatcherItemTypes item, string itemId, string key)
		{
            // increment performance monitor
			if(RequestsPerSec!=null)
			{
				try{RequestsPerSec.Increment();}catch{}
			}

			#region readonly mode?
			ItemInfo info = null;
			lock (m_Infos)
			{
				object o = null;
				// A cached value is returned only when the item is cached and the combined
				// registration covers its type and ChangeData events in Data mode, so that pushed
				// changes carry values. The key must also already be known. Otherwise the
				// transport is asked, and the answer is written into the cached item if there is
				// one.
				if (m_Infos.TryGetValue(itemId, out info) && (m_SinkItems & item) != 0 && 
					(m_SinkTypes & DispatcherEventTypes.ChangeData) != 0 &&
					m_SinkDataMode == DispatcherDataModes.Data &&
					info.GetData(key, out o))
				{
					return o;
				}
			}
			#endregion
			
			object result = DoGetItemData(item, itemId, key);
			if(info != null)
				info.SetData(key, result);
			return result;
		}

		public IDispatcherData[] ListItemData(DispatcherItemTypes item, string itemId)
		{
            // increment performance monitor
			if((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault() && RequestsPerSec!=null)
			{
				try{RequestsPerSec.Increment();}catch{}
			}

			#region readonly mode?
			ItemInfo info = null;
			lock (m_Infos)
			{
				// Uses the same conditions as the single-key read, except that no particular key
				// has to be present; the whole cached list is returned.
				if (m_Infos.TryGetValue(itemId, out info) && (m_SinkItems & item) != 0 && 
					(m_SinkTypes & DispatcherEventTypes.ChangeData) != 0 && m_SinkDataMode == DispatcherDataModes.Data)
				{
					return info.ListData();
				}
			}
			#endregion

			return DoListItemData(item, itemId);
		}

		public object[] GetItemData(DispatcherItemTypes item, string itemId, string[] keys)
		{
            // increment performance monitor
			if((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault() && RequestsPerSec!=null)
			{
				try{RequestsPerSec.Increment();}catch{}
			}

			#region readonly mode?
			ItemInfo info = null;
			bool hasInfo = false;
			lock (m_Infos)
			{
				if (m_Infos.TryGetValue(itemId, out info) && (m_SinkItems & item) != 0 && 
					(m_SinkTypes & DispatcherEventTypes.ChangeData) != 0 && m_SinkDataMode == DispatcherDataModes.Data)
				{
					hasInfo = true;
				}
			}
			object[] arr = null;
			// The answer is all or nothing. For keys {a, b} with a cached and b not, the partial
			// array is discarded, both are fetched from the transport, and each is then added to
			// the cached item.
			if (hasInfo)
			{
				arr = new object[keys.Length];
				for (int i = 0; i < keys.Length; i++)
				{
					if (!info.GetData(keys[i], out arr[i]))
					{
						arr = null;
						break;
					}
				}
			}
			if (arr == null)
			{
				arr = DoGetItemData(item, itemId, keys);
				if (hasInfo)
				{
					for (int i = 0; i < keys.Length; i++)
					{
						info.AddData(keys[i], arr[i]);
					}
				}
			}
			return arr;
			#endregion
		}

		public bool LoadDynamicAssembly(string fullName)
		{
            // increment performance monitor
			if((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault() && RequestsPerSec!=null)
			{
				try{RequestsPerSec.Increment();}catch{}
			}

			if (DoLoadDynamicAssembly(fullName))
				return true;

			return false;
		}

		public bool LoadDynamicAssembly(string fullName, byte[] rawAssembly)
		{
			return DoLoadDynamicAssembly(fullName, rawAssembly);
		}

		public byte[] GetRawAssembly(string fullName)
		{
            // increment performance monitor
			if((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault() && RequestsPerSec!=null)
			{
				try{RequestsPerSec.Increment();}catch{}
			}

			return DoGetRawAssembly(fullName);
		}

		public bool GetItemOpaqueData(DispatcherItemTypes item, string itemId, string key, out byte[] value)
		{
			return DoGetItemOpaqueData(item, itemId, key, out value);
		}

		public bool SetItemOpaqueData(DispatcherItemTypes item, string itemId, string key, byte[] value)
		{
			return DoSetItemOpaqueData(item, itemId, key, value);
		}

		#endregion

		#region BaseDispatcherClientLink methods
		/// <summary>
		/// Called by derived classes for each server event. Only the bits covered by
		/// DispatcherEventTypes.All decide the event kind. A RemoveItem event drops the cache
		/// entry. Any other event adds the item if it is unknown, and a ChangeData event also
		/// stores the value. The event is then queued for NotifySinks, flagged persistent when the
		/// Persistent bit is set.
		/// </summary>
		protected void DispatchEvent(DispatcherEventInfo eventInfo, string key, object value)
		{
			ItemInfo info = null;
			#region lookup info
			lock (m_Infos)
			{
				if (!m_Infos.TryGetValue(eventInfo.SourceId, out info))
				{
					// For a RemoveItem on an unknown item, a temporary ItemInfo is still built, so
					// the queued notification has a type to filter on even though nothing is
					// cached.
					info = new ItemInfo(eventInfo.SourceType, eventInfo.SourceId, null);
					if ((eventInfo.EventType & DispatcherEventTypes.All) != DispatcherEventTypes.RemoveItem)
					{
						m_Infos.Add(eventInfo.SourceId, info);
						ItemsCounter.Increment(info.Item);
					}
				}
				else
				{
					if ((eventInfo.EventType & DispatcherEventTypes.All) == DispatcherEventTypes.RemoveItem)
					{
						m_Infos.Remove(eventInfo.SourceId);
						ItemsCounter.Decrement(eventInfo.SourceType);
					}
				}
			}
			#endregion
			if (info != null && (eventInfo.EventType & DispatcherEventTypes.All) == DispatcherEventTypes.ChangeData)
				info.SetData(key, value);
			m_NotificationThread.Enqueue(new NotificationInfo(eventInfo, info, key, value, 
                (eventInfo.EventType & DispatcherEventTypes.Persistent) != 0));
		}

		#region IDispatcher Members

		public IDispatcherBatch BeginBatch()
		{
			return DoBeginBatch();
		}

		#endregion

		#endregion

		private bool m_Disposed = false;

		#region IDisposable Members

        /// <summary>
        /// Maps an item type to its per-type count by using the enum value directly as an index
        /// into a 17-slot table. The slots are copied from the static counters the first time this
        /// class is used, so a counter assigned later is not picked up.
        /// </summary>
        private static class ItemsCounter
        {
			private static PerformanceCounter[] MapPerf = new PerformanceCounter[17];

			static ItemsCounter()
			{
				MapPerf[(int)(DispatcherItemTypes.Service)] = ServiceItems;
				MapPerf[(int)(DispatcherItemTypes.Contact)] = ContactItems;
				MapPerf[(int)(DispatcherItemTypes.Agent)] = AgentItems;
				MapPerf[(int)(DispatcherItemTypes.Data)] = DataItems;
				MapPerf[(int)(DispatcherItemTypes.Supervision)] = SupervisionItems;
			}

			public static void Increment(DispatcherItemTypes itemType)
			{
				if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault())
				{
					// A private or combined item type has no slot of its own, and so no counter.
					var itemsCounter = (int)itemType < MapPerf.Length ? MapPerf[(int)itemType] : null;
					if (itemsCounter != null)
					{
						try { itemsCounter.Increment(); }
						catch { }
					}
				}
			}
			public static void Decrement(DispatcherItemTypes itemType)
			{
				if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault())
				{
					// A private or combined item type has no slot of its own, and so no counter.
					var itemsCounter = (int)itemType < MapPerf.Length ? MapPerf[(int)itemType] : null;
					if (itemsCounter != null)
					{
						try { itemsCounter.Decrement(); }
						catch { }
					}
				}
			}
		}

		/// <summary>
		/// Runs only once. Switching AsyncMode off reaches SetAsyncMode only if it was on. The
		/// queue thread is then stopped, and any failure while stopping is swallowed.
		/// </summary>
		public virtual void Dispose()
		{
            if (!m_Disposed)
            {
                m_Disposed = true;
                this.AsyncMode = false;
                try
                {
                    m_NotificationThread.Stop();
                }
                catch { }
                GC.SuppressFinalize(this);
            }
		}

		#endregion

		#region IDispatcher Members


		/// <summary>
		/// The setter forwards a new value to the derived SetAsyncMode only when it differs from
		/// the stored one, so setting the same value twice costs nothing.
		/// </summary>
		public bool AsyncMode
		{
			get { return m_AsyncMode; }
            set
            {
                if (value != m_AsyncMode)
                {
                    m_AsyncMode = value;
                    this.SetAsyncMode(m_AsyncMode);
                }
            }
		}

        #endregion

        private QueueProcessingThread m_NotificationThread = null;
        /// <summary>
        /// Starts false, so the first assignment of false never reaches SetAsyncMode.
        /// </summary>
        private bool m_AsyncMode;
    }
}
