/*
 * Keeps an in-memory table of typed items with key/value data and passes each addition, removal,
 * data change, trigger and execute request to registered sink delegates on a background processing
 * pool. Public calls update m_Items and m_ItemsKeys under m_ReaderWriterLock, release it, and then
 * queue a NotificationInfo. NotifySinks delivers it first to the item's owner sink and then to
 * matching subscribed sinks, stopping at the first non-null return. Removal has two phases:
 * RemoveItem and UnlockItem only mark and announce, while TimeoutLoop on its own thread later
 * evicts items that report OutOfTime. An optional repository seeds items at construction and
 * receives persistent data changes and removals, and ExecuteItem waits on a pooled handle for the
 * queued call's result.
 */
using ZalriRex.Tools.Collections;
using ZalriRex.Tools.Diagnostics;
using ZalriRex.Tools.Threading;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Threading;
using PerformanceCounter = ZalriRex.Tools.Diagnostics.PerformanceCounter;

namespace ZalriRex.Dispatcher
{
  /// <summary>
  /// Central dispatcher. The item table is guarded by m_ReaderWriterLock, the sink list by Monitor
  /// on m_EventSinks, and the assembly list by Monitor on m_Assemblies. Sink callbacks always run
  /// on the processing pool or the caller's own path, never while the item lock is held.
  /// </summary>
  public class MainDispatcher : IDispatcher, IMasterDispatcher
  {
    /// <summary>
    /// These counters are null until something outside this class assigns them. Uses here test the
    /// PerfCountersEnabled flag and null first, or go through ItemsCounter, which returns no
    /// counter for null.
    /// </summary>
    public static PerformanceCounter NotificationsPerSec = null;
    public static PerformanceCounter RepositoryAccessPerSec = null;
    public static PerformanceCounter NotificationThreads = null;
    public static PerformanceCounter NotificationQueue = null;
    public static PerformanceCounter RequestsPerSec = null;
    public static PerformanceCounter ServiceItems = null;
    public static PerformanceCounter ContactItems = null;
    public static PerformanceCounter AgentItems = null;
    public static PerformanceCounter DataItems = null;
    public static PerformanceCounter SupervisionItems = null;

    /// <summary>
    /// Created with SourceLevels.Off, so the TraceEvent calls in this class emit nothing unless its
    /// level is raised elsewhere.
    /// </summary>
    private static TraceSource m_TraceSource = new TraceSource("ZalriRex.Dispatcher", SourceLevels.Off);
    /// <summary>
    /// Shared by all dispatcher instances. Every access goes through the two helpers below, which
    /// lock on the pool object.
    /// </summary>
    private static ObjectPool m_WaitHandlesPool = null;
    private SequentialHandler m_ProcessingPool = null;
    /// <summary>
    /// Sinks keyed by id. A SortedList is used so NotifySinks can walk it by index while dropping
    /// the lock between callbacks. It is guarded by Monitor on this list.
    /// </summary>
    private SortedList<String, EventSink> m_EventSinks = null;
    /// <summary>
    /// Parallel to m_ItemsKeys: each add or eviction updates both. The key list gives a positional
    /// index for TimeoutLoop's round-robin scan and for the replay in NotifyNewSink.
    /// </summary>
    private Dictionary<String, ItemInfo> m_Items = null;
    private List<String> m_ItemsKeys = null;
    private ControlledThread m_TimeoutThread = null;
    private IDispatcherRepository m_Repository = null;
    /// <summary>
    /// Names recorded by LoadDynamicAssembly and replayed to each new sink as LoadAssembly events.
    /// It is guarded by Monitor on the list itself.
    /// </summary>
    private List<String> m_Assemblies = null;
    private List<NotifySinksTimeoutState> m_TimeoutStates = null;
    private ReaderWriterLockSlim m_ReaderWriterLock = new ReaderWriterLockSlim();

    #region Wait handle pool
    /// <summary>
    /// Returns a ManualResetEvent from the shared pool. A reused handle may still be signaled from
    /// earlier use, so callers reset it before waiting.
    /// </summary>
    public static System.Threading.ManualResetEvent GetWaitHandleFromPool()
    {
      lock (m_WaitHandlesPool)
      {
        return m_WaitHandlesPool.GetObject(typeof(System.Threading.ManualResetEvent)) as System.Threading.ManualResetEvent;
      }
    }

    /// <summary>
    /// A null handle is ignored, so callers can release in a finally block without checking.
    /// </summary>
    public static void ReleaseToPool(System.Threading.ManualResetEvent waitHandle)
    {
      if (waitHandle != null)
      {
        lock (m_WaitHandlesPool)
        {
          m_WaitHandlesPool.ReleaseObject(waitHandle);
        }
      }
    }
    #endregion

    /// <summary>
    /// Errors binding the counters are swallowed, so type initialization cannot fail over
    /// performance counters. The pool is registered with the constructor argument false, so each
    /// event it creates starts unsignaled.
    /// </summary>
    static MainDispatcher()
    {
      try
      {
        Diagnostics.PerformanceCounters.CommonCounters.Bind(typeof(MainDispatcher), true);
      }
      catch { }
      m_WaitHandlesPool = new ObjectPool();
      m_WaitHandlesPool.RegisterType(typeof(System.Threading.ManualResetEvent), new object[] { false });
    }

    // Reader-Writer lock rules: access to Items, either new or existing elements,
    // must be controlled by m_ReaderWriterLock.
    public MainDispatcher()
    {
      m_EventSinks = new SortedList<string, EventSink>();
      m_Items = new Dictionary<string, ItemInfo>();
      m_ItemsKeys = new List<string>();
      m_Assemblies = new List<string>();
      m_TimeoutStates = new List<NotifySinksTimeoutState>();

      // The dispatcher registers itself as a Service item under a random 32-digit hex id. When the
      // host has an entry assembly, its full name is stored under "assembly" so sinks can read it.
      ItemInfo info = new ItemInfo(DispatcherItemTypes.Service, Guid.NewGuid().ToString("N"), null);
      if (Assembly.GetEntryAssembly() != null)
        info.SetData("assembly", Assembly.GetEntryAssembly().FullName);
      m_Items.Add(info.ItemId, info);
      m_ItemsKeys.Add(info.ItemId);
      ItemsCounter.Increment(DispatcherItemTypes.Service);

      m_TraceSource.TraceInformation("Main dispatcher starting");
      // Queued notifications go to NotifySinks unless an entry supplies its own callback, as
      // RegisterEventSink does with NotifyNewSink.
      m_ProcessingPool = new SequentialHandler(8, "Notification pool", new WaitCallback(NotifySinks), ThreadPriority.Normal);
      // The AppDomain value is read as a nullable bool, so a missing entry or any value other than
      // a boxed true counts as disabled.
      if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault())
      {
        m_ProcessingPool.QueueCounter = NotificationQueue;
        m_ProcessingPool.ThreadsCounter = NotificationThreads;
      }
      // Started last because TimeoutLoop begins with a zero wait and reads m_Items and m_ItemsKeys
      // at once.
      m_TimeoutThread = new ControlledThread(this.TimeoutLoop, "Dispatcher timeout control", ThreadPriority.Lowest).Start();
      m_TraceSource.TraceInformation("Main dispatcher started");
    }

    /// <summary>
    /// Runs the parameterless constructor first, so the service item, pool and timeout thread exist
    /// before stored items are loaded. With a null repository it behaves the same as that
    /// constructor.
    /// </summary>
    public MainDispatcher(IDispatcherRepository repository)
      : this()
    {
      m_Repository = repository;
      if (m_Repository != null)
      {
        // Each repository call, one listing plus one Retrieve per item, bumps
        // RepositoryAccessPerSec when counters are on.
        IDispatcherItem[] items = m_Repository.ListItems();
        if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault() && RepositoryAccessPerSec != null)
          RepositoryAccessPerSec.Increment();
        if (items != null)
        {
          foreach (IDispatcherItem item in items)
          {
            ItemInfo iiter = new ItemInfo(item.ItemType, item.ItemId, null, true);
            IDispatcherData[] data = m_Repository.Retrieve(item.ItemType, item.ItemId);
            if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault() && RepositoryAccessPerSec != null)
              RepositoryAccessPerSec.Increment();
            if (data != null)
            {
              // Stored pairs are copied into the new ItemInfo before it becomes visible in
              // m_Items.
              foreach (IDispatcherData ditem in data)
                iiter.AddData(ditem.Key, ditem.Value);
            }
            // Dictionary.Add throws ArgumentException on a duplicate id, so two stored items with
            // the same id abort construction.
            m_Items.Add(item.ItemId, iiter);
            m_ItemsKeys.Add(item.ItemId);

            ItemsCounter.Increment(iiter.Item);
          }
        }
      }
    }

    /// <summary>
    /// Background loop on the ControlledThread. On each pass it logs an hourly census, checks at
    /// most one item for expiry, and then paces itself so the whole table is swept about every 30
    /// seconds. It keeps running while owner.Wait returns true.
    /// </summary>
    private void TimeoutLoop(ControlledThread owner)
    {
      int sleepTime = 0;
      int iterator = 0;
      bool warned = false;
      // Starts at -1 so the first pass always logs the census.
      int lastHour = -1;

      while (owner.Wait(sleepTime))
      {
        int itemsCount;
        ItemInfo info = null;
        bool canDelete = false;

        var now = DateTime.Now;
        var currentHour = now.Hour;
        // Local clock hour: the census runs on the first pass after each hour changes.
        if (currentHour != lastHour)
        {
          lastHour = currentHour;
          try
          {
            // One slot per numeric item-type value. A type value outside 0..255 throws inside the
            // try, and the catch then skips that census.
            var counter = new int[256];
            for (int i = 0; i < counter.Length; i++)
              counter[i] = 0;
            m_ReaderWriterLock.EnterReadLock();
            try
            {
              foreach (var itemInfo in m_Items.Values)
              {
                counter[(int)itemInfo.Item]++;
              }
            }
            finally
            {
              m_ReaderWriterLock.ExitReadLock();
            }
            for (int i = 0; i < counter.Length; i++)
            {
              if (counter[i] > 0)
              {
                // Uses Trace rather than m_TraceSource, so it reaches the Trace listeners even
                // while the trace source is off.
                Trace.WriteLine($"Current dispatcher {((DispatcherItemTypes)i).ToString()} count: {counter[i]}");
              }
            }
          }
          catch { }
        }

        // An upgradeable read lets the loop check the current item and escalate to a write lock
        // only when evicting, without releasing in between. Only one thread can hold upgradeable
        // mode at a time.
        m_ReaderWriterLock.EnterUpgradeableReadLock();
        try
        {
          itemsCount = m_Items.Count;
          // The iterator is a cursor into m_ItemsKeys. When it runs past the end, including after
          // evictions shrink the list, it wraps to 0 on the next pass.
          if (iterator < itemsCount)
          {
            string currentKey = m_ItemsKeys[iterator];
            info = m_Items[currentKey];
            if (info.OutOfTime)
            {
              m_ReaderWriterLock.EnterWriteLock();
              try
              {
                // Decides whether eviction still has to announce a removal. If the item is Deleted
                // with no locks, RemoveItem or UnlockItem already queued the RemoveItem event. If
                // it is undeleted, or deleted but still locked, nothing was announced yet.
                canDelete = !info.Deleted || info.LockCount > 0;

                // Force deletion of item
                m_Items.Remove(currentKey);
                m_ItemsKeys.RemoveAt(iterator);

                // The event id is the type's current counter value, or -1 when there is none.
                m_TraceSource.TraceEvent(TraceEventType.Information, ItemsCounter.Get(info.Item), "Destroying {0} {1} (owd={2}, olc={3})", info.Item, info.ItemId, info.Deleted, info.LockCount);
                ItemsCounter.Decrement(info.Item);
              }
              finally
              {
                m_ReaderWriterLock.ExitWriteLock();
              }
            }
            iterator++;
          }
          else
            iterator = 0;
        }
        finally
        {
          m_ReaderWriterLock.ExitUpgradeableReadLock();
        }

        // Queued after all locks are released, so the owner, the sinks and the repository removal
        // in NotifySinks run without holding the item lock.
        if (canDelete)
        {
          m_ProcessingPool.Enqueue(new NotificationInfo(new DispatcherEventInfo(null, DispatcherEventTypes.RemoveItem, info.Item, info.ItemId), info, null, null, false), info.ItemId);
        }

        // Example: with 100 items, 30000 / 100 = 300 ms between passes, so each item is revisited
        // about every 30 s. With 10000 items the quotient 3 is raised to the 5 ms floor, and the
        // overload warning is written once until the interval rises back to 5 ms or more.
        if (itemsCount > 0)
        {
          // Each item should be checked every 30 seconds (approx.)
          sleepTime = 30 * 1000 / itemsCount;

          // Check that we don't loop too fast (5 milliseconds) and warn
          if (sleepTime < 5)
          {
            sleepTime = 5;
            if (!warned)
            {
              warned = true;
              Trace.WriteLine("Possible dispatcher overload detected");
            }
          }
          else
            warned = false;
        }
        else
          sleepTime = 30 * 1000;

        try
        {
          // Flags stale in-use timeout states. Any error here is ignored so the loop keeps
          // running.
          NotifySinksTimeoutState.Check();
        }
        catch { }
      }
    }

    /// <summary>
    /// Pool callback for each queued NotificationInfo. First it writes or removes persistent data
    /// in the repository, then it offers the event to the owner sink, then to every other matching
    /// sink. The first non-null return value ends the dispatch and is left in info.ReturnValue for
    /// ExecuteItem.
    /// </summary>
    private void NotifySinks(object state)
    {
      NotificationInfo info = state as NotificationInfo;
      int iterator = 0;

      try
      {
        // Masking with All keeps only the base event type, so flag bits such as Persistent do not
        // stop the ChangeData match.
        if ((info.EventInfo.EventType & DispatcherEventTypes.All) == DispatcherEventTypes.ChangeData)
        {
          // The persistent request may come from the event type's Persistent bit or from the flag
          // passed to SetItemData.
          if ((info.EventInfo.EventType & DispatcherEventTypes.Persistent) != 0 || info.Persistent)
          {
            if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault() && RepositoryAccessPerSec != null)
              RepositoryAccessPerSec.Increment();
            // Marking the ItemInfo persistent makes a later RemoveItem notification delete it from
            // the repository too.
            info.Info.Persistent = true;
            try
            {
              m_Repository.Store(info.Info.Item, info.Info.ItemId, info.DataKey, info.DataValue);
            }
            catch
            {
              // No need to handle repository errors here
            }
          }
        }
        // Is necessary to delete persistent elements when they have been notified ...
        if ((info.EventInfo.EventType & DispatcherEventTypes.All) == DispatcherEventTypes.RemoveItem && info.Info.Persistent)
        {
          if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault() && RepositoryAccessPerSec != null)
            RepositoryAccessPerSec.Increment();
          // Cleared before the repository call, so a second removal notification for the same item
          // makes no further repository call.
          info.Info.Persistent = false;
          try
          {
            m_Repository.Remove(info.Info.Item, info.Info.ItemId);
          }
          catch
          {
            // No need to handle repository errors here
          }
        }
        // First, notify the owner
        if (info.Info != null && info.Info.OwnerSink != null && info.Info.OwnerSink.Sink != null)
        {
          try
          {
            // The owner always receives the data value, whatever DataMode it registered with.
            info.ReturnValue = info.Info.OwnerSink.Sink(info.Info.OwnerSink.Id, info.EventInfo, info.DataKey, info.DataValue);
            if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault() && NotificationsPerSec != null)
              NotificationsPerSec.Increment();
            // A non-null answer from the owner skips all other sinks. The finally block still
            // signals any waiter.
            if (info.ReturnValue != null)
              return;
          }
          catch
          {
            // Ignore, not our business
          }
        }
        // Events on Private items reach only the owner. Events with no ItemInfo, such as assembly
        // loads, go to every matching sink.
        if (info.Info == null || (info.Info.Item & DispatcherItemTypes.Private) != DispatcherItemTypes.Private)
        {
          // Both branches end with the lock held. The timed attempt only comes before the blocking
          // one.
          if (!Monitor.TryEnter(m_EventSinks, 250))
            Monitor.Enter(m_EventSinks);
          // Count is read again after each reacquire, because callbacks run without the lock and
          // sinks may be added or removed meanwhile.
          while (iterator < m_EventSinks.Count)
          {
            EventSink sink = null;
            try
            {
              sink = m_EventSinks.Values[iterator];
              // A sink is skipped when its item mask does not overlap the source type, its event
              // mask does not overlap the event type, or it is the owner sink that was already
              // called above.
              if ((sink.Items & info.EventInfo.SourceType) == 0 || (sink.Types & info.EventInfo.EventType) == 0 || (info.Info != null && info.Info.OwnerSink != null && info.Info.OwnerSink.Sink != null && sink.Id == info.Info.OwnerSink.Id))
              {
                iterator++;
                continue;
              }
            }
            catch
            {
              // We didn't enough? Let lint smash us!
            }
            // The lock is released before calling out, so a sink can register, unregister or call
            // back into the dispatcher without blocking on m_EventSinks.
            Monitor.Exit(m_EventSinks);
            try
            {
              // Only sinks registered with DispatcherDataModes.Data receive the value. The others
              // get the key alone.
              info.ReturnValue = sink.Sink(sink.Id, info.EventInfo, info.DataKey, sink.DataMode == DispatcherDataModes.Data ? info.DataValue : null);

              if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault() && NotificationsPerSec != null)
                NotificationsPerSec.Increment();
              // Returning here is fine because m_EventSinks is not held at this point.
              if (info.ReturnValue != null)
                return;
            }
            catch
            {
              // Again, not our business
            }
            iterator++;
            // Reacquired before the loop reads Count and Values again.
            if (!Monitor.TryEnter(m_EventSinks, 250))
              Monitor.Enter(m_EventSinks);
          }
          Monitor.Exit(m_EventSinks);
        }
      }
      finally
      {
        // Runs on every path, including early returns and swallowed sink exceptions, so a blocked
        // ExecuteItem caller always wakes.
        if (info.WaitHandle != null)
          info.WaitHandle.Set();
      }
    }

    /// <summary>
    /// Runs on the pool after a sink registers. It replays state the sink missed: each recorded
    /// assembly as a LoadAssembly event, then each existing non-private item of a subscribed type
    /// as an AddItem event.
    /// </summary>
    private void NotifyNewSink(object state)
    {
      EventSink sink = state as EventSink;
      int iterator = 0;

      Monitor.Enter(m_Assemblies);
      int itiIterator = 0;
      // Same pattern as NotifySinks: the list lock is dropped around each callback and retaken
      // before reading Count again.
      while (itiIterator < m_Assemblies.Count)
      {
        String item = m_Assemblies[itiIterator];
        Monitor.Exit(m_Assemblies);
        try
        {
          if ((sink.Types & DispatcherEventTypes.LoadAssembly) != 0)
          {
            // The assembly name travels as the data key, with empty originator and source ids.
            sink.Sink(sink.Id, new DispatcherEventInfo("", DispatcherEventTypes.LoadAssembly, DispatcherItemTypes.None, ""), item, null);
            if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault() && NotificationsPerSec != null)
              NotificationsPerSec.Increment();
          }
        }
        catch
        {
          // Ignore, not our business
        }
        itiIterator++;
        Monitor.Enter(m_Assemblies);
      }
      Monitor.Exit(m_Assemblies);

      // The read lock is released around each callback, so items added or evicted during the
      // replay may be missed or reported at shifted positions.
      m_ReaderWriterLock.EnterReadLock();
      while (iterator < m_Items.Count)
      {
        ItemInfo info = null;
        try
        {
          info = m_Items[m_ItemsKeys[iterator]];
        }
        catch
        {
          // We didn't enough? Let lint smash us!
        }
        m_ReaderWriterLock.ExitReadLock();
        try
        {
          // Items still in the table but marked Deleted are replayed as well, because only
          // eviction removes them.
          if ((sink.Items & info.Item) != 0 && (info.Item & DispatcherItemTypes.Private) != DispatcherItemTypes.Private && (sink.Types & DispatcherEventTypes.AddItem) != 0)
          {
            sink.Sink(sink.Id, new DispatcherEventInfo(info.OwnerSink == null ? "" : info.OwnerSink.Id, DispatcherEventTypes.AddItem, info.Item, info.ItemId), null, null);
            if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault() && NotificationsPerSec != null)
              NotificationsPerSec.Increment();
          }
        }
        catch
        {
          // Again, not our business
        }
        iterator++;
        m_ReaderWriterLock.EnterReadLock();
      }
      m_ReaderWriterLock.ExitReadLock();
    }

    private void NotifyList(object state)
    {
      NotificationInfo info = state as NotificationInfo;
      EventSink sink = info.DataValue as EventSink;
      int iterator = 0;
      m_ReaderWriterLock.EnterReadLock();
      try
      {
        while (iterator < m_Items.Count)
        {
          ItemInfo item = null;
          try
          {
            item = m_Items[m_ItemsKeys[iterator]];
          }
          catch
          {
            // We didn't enough? Let lint smash us!
          }
          m_ReaderWriterLock.ExitReadLock();
          try
          {
            if ((info.EventInfo.SourceType & item.Item) != 0 && (item.Item & DispatcherItemTypes.Private) != DispatcherItemTypes.Private)
            {
              sink.Sink(sink.Id, new DispatcherEventInfo(info.EventInfo, DispatcherEventTypes.AddItem), null, null);
              if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault() && NotificationsPerSec != null)
                NotificationsPerSec.Increment();
            }
          }
          catch
          {
            // Again, not our business
          }
          iterator++;
          m_ReaderWriterLock.EnterReadLock();
        }
      }
      finally
      {
        m_ReaderWriterLock.ExitReadLock();
        if (info.WaitHandle != null)
          info.WaitHandle.Set();
      }
    }

    #region Public interface
    /// <summary>
    /// Adds a sink, or reconfigures an existing one with the same id, and queues a replay of
    /// current assemblies and items to it. It returns the sink id, generated when sinkId is null.
    /// </summary>
    public string RegisterEventSink(DispatcherItemTypes items, DispatcherEventTypes types, DispatcherDataModes dataMode, string sinkId, DispatcherSinkDelegate sink)
    {
      EventSink eSink = null;

      if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault() && RequestsPerSec != null)
        try
        {
          RequestsPerSec.Increment();
        }
        catch { }
      eSink = null;

      if (sinkId == null)
        sinkId = Guid.NewGuid().ToString("N");
      lock (m_EventSinks)
        m_EventSinks.TryGetValue(sinkId, out eSink);
      if (eSink != null)
      {
        try
        {
          // Before its settings are replaced, the old delegate receives a RemoveItem for Service
          // "*" as a reset signal. Any exception it throws is ignored.
          eSink.Sink(eSink.Id, new DispatcherEventInfo(eSink.Id, DispatcherEventTypes.RemoveItem, DispatcherItemTypes.Service, "*"), null, null);
        }
        catch { }
        // The existing EventSink object is updated in place, so its position in m_EventSinks is
        // unchanged.
        eSink.Items = items;
        eSink.Types = types;
        eSink.DataMode = dataMode;
        eSink.Sink = sink;
      }
      else
      {
        eSink = new EventSink(sinkId, items, types, dataMode, sink);
        lock (m_EventSinks)
          m_EventSinks.Add(eSink.Id, eSink);
      }
      // A null key is passed, and this entry names NotifyNewSink as its callback instead of
      // NotifySinks.
      m_ProcessingPool.Enqueue(eSink, null, new WaitCallback(this.NotifyNewSink));
      return eSink.Id;
    }

    /// <summary>
    /// Removing an unknown id does nothing, and the exception from a null id is swallowed. A
    /// NotifySinks pass that already read this sink before the removal may still call it once.
    /// </summary>
    public void UnregisterEventSink(string sinkId)
    {
      if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault() && RequestsPerSec != null)
        try
        {
          RequestsPerSec.Increment();
        }
        catch { }
      lock (m_EventSinks)
      {
        try
        {
          m_EventSinks.Remove(sinkId);
        }
        catch { }
      }
    }

    public bool AddItem(DispatcherItemTypes item, string itemId, string ownerSinkId)
    {
      // Packs the arguments into an AddItem event. ownerSinkId becomes the originator, and when it
      // names a registered sink that sink becomes the item's owner.
      return AddItem(new DispatcherEventInfo(ownerSinkId, DispatcherEventTypes.AddItem, item, itemId));
    }

    public bool AddItem(DispatcherEventInfo eventInfo)
    {
      EventSink sink = null;
      ItemInfo info = null;
      bool newinfo = true;

      if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault() && RequestsPerSec != null)
        try
        {
          RequestsPerSec.Increment();
        }
        catch { }

      sink = null;
      info = null;
      newinfo = true;
      // An originator id that names no registered sink leaves the item without an owner, so events
      // on it go only to subscribed sinks.
      if (!string.IsNullOrEmpty(eventInfo.OriginatorSinkId))
      {
        lock (m_EventSinks)
          if (m_EventSinks.TryGetValue(eventInfo.OriginatorSinkId, out sink))
            info = new ItemInfo(eventInfo.SourceType, eventInfo.SourceId, sink);
          else
            info = new ItemInfo(eventInfo.SourceType, eventInfo.SourceId, null);
      }
      else
        info = new ItemInfo(eventInfo.SourceType, eventInfo.SourceId, null);
      m_ReaderWriterLock.EnterWriteLock();
      try
      {
        m_TraceSource.TraceEvent(TraceEventType.Information, ItemsCounter.Get(info.Item), "Request add {0} {1}", info.Item.ToString(), info.ItemId);
        try
        {
          ItemInfo oldinfo = null;
          // Existing ids are matched by id alone, whatever their type. Re-adding a live item only
          // clears nothing and announces nothing. Re-adding one marked Deleted revives it,
          // clearing Deleted and announcing AddItem again.
          if (m_Items.TryGetValue(eventInfo.SourceId, out oldinfo))
          {
            newinfo = oldinfo.Deleted;
            oldinfo.Deleted = false;
            m_TraceSource.TraceEvent(TraceEventType.Verbose, ItemsCounter.Get(info.Item), "Add {0} {1} reactivated existing item (owd={2})", info.Item.ToString(), info.ItemId, newinfo);
          }
          else
          {
            m_Items.Add(eventInfo.SourceId, info);
            m_ItemsKeys.Add(eventInfo.SourceId);
            ItemsCounter.Increment(info.Item);
          }
        }
        catch (Exception ex)
        {
          m_TraceSource.TraceEvent(TraceEventType.Start, ItemsCounter.Get(info.Item), "Add {0} {1} failed: {2}", info.Item.ToString(), info.ItemId, ex.ToString());
          // False is returned only when the table update throws. Adding an existing id still
          // returns true.
          return false;
        }
      }
      finally
      {
        m_ReaderWriterLock.ExitWriteLock();
      }

      if (newinfo)
      {
        // Queued after the write lock is released, keyed by item id.
        m_ProcessingPool.Enqueue(new NotificationInfo(new DispatcherEventInfo(eventInfo, DispatcherEventTypes.AddItem), info, null, null, false), eventInfo.SourceId);
      }

      return true;
    }

    /// <summary>
    /// Marks the item Deleted and, when it is not locked and not already deleted, queues a
    /// RemoveItem notification. The entry stays in m_Items until TimeoutLoop evicts it.
    /// </summary>
    public bool RemoveItem(DispatcherItemTypes item, string itemId)
    {
      if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault() && RequestsPerSec != null)
        try
        {
          RequestsPerSec.Increment();
        }
        catch { }

      ItemInfo info = null;
      bool removeInfo = true;

      m_ReaderWriterLock.EnterWriteLock();
      try
      {
        m_TraceSource.TraceEvent(TraceEventType.Start, ItemsCounter.Get(item), "Request remove {0} {1}", item.ToString(), itemId);
        try
        {
          m_Items.TryGetValue(itemId, out info);
          // Bits outside DispatcherItemTypes.All are dropped before the type is compared, so a
          // flag such as Private in the stored type does not make the caller's plain type miss.
          if (info == null || (info.Item & DispatcherItemTypes.All) != item)
          {
            m_TraceSource.TraceEvent(TraceEventType.Start, ItemsCounter.Get(item), "Remove {0} {1} failed: No such item", item.ToString(), itemId);
            return false;
          }
          // Example: with LockCount 2 the removal is only marked, and UnlockItem announces it when
          // the count reaches 0. A second RemoveItem on a Deleted item returns true but queues
          // nothing.
          removeInfo = !info.Deleted && info.LockCount == 0;
          if (!removeInfo)
            m_TraceSource.TraceEvent(TraceEventType.Start, ItemsCounter.Get(item), "Remove {0} {1} delayed (owd={2}, olc={3})", item.ToString(), itemId, info.Deleted, info.LockCount);
          // Always set, so later get, set and trigger calls on the id still succeed until
          // eviction.
          info.Deleted = true;
        }
        catch (Exception ex)
        {
          m_TraceSource.TraceEvent(TraceEventType.Start, ItemsCounter.Get(item), "Remove {0} {1} failed: {2}", item.ToString(), itemId, ex.ToString());
          return false;
        }
      }
      finally
      {
        m_ReaderWriterLock.ExitWriteLock();
      }

      if (removeInfo)
      {
        m_ProcessingPool.Enqueue(new NotificationInfo(new DispatcherEventInfo(info.OwnerSink == null ? "" : info.OwnerSink.Id, DispatcherEventTypes.RemoveItem, info.Item, info.ItemId), info, null, null, false), info.ItemId);
      }

      return true;
    }

    /// <summary>
    /// Same rules as the overload above, but the caller's event info is kept for the notification
    /// instead of one rebuilt from the owner.
    /// </summary>
    public bool RemoveItem(DispatcherEventInfo eventInfo)
    {
      if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault() && RequestsPerSec != null)
        try
        {
          RequestsPerSec.Increment();
        }
        catch { }

      ItemInfo info = null;
      bool removeInfo = true;

      m_ReaderWriterLock.EnterWriteLock();
      try
      {
        m_TraceSource.TraceEvent(TraceEventType.Start, ItemsCounter.Get(eventInfo.SourceType), "Request remove {0} {1}", eventInfo.SourceType.ToString(), eventInfo.SourceId);
        try
        {
          m_Items.TryGetValue(eventInfo.SourceId, out info);
          if (info == null || (info.Item & DispatcherItemTypes.All) != eventInfo.SourceType)
          {
            m_TraceSource.TraceEvent(TraceEventType.Start, ItemsCounter.Get(eventInfo.SourceType), "Remove {0} {1} failed: No such item", eventInfo.SourceType.ToString(), eventInfo.SourceId);
            return false;
          }
          removeInfo = !info.Deleted && info.LockCount == 0;
          if (!removeInfo)
            m_TraceSource.TraceEvent(TraceEventType.Start, ItemsCounter.Get(eventInfo.SourceType), "Remove {0} {1} delayed (owd={2}, olc={3})", eventInfo.SourceType.ToString(), eventInfo.SourceId, info.Deleted, info.LockCount);
          info.Deleted = true;
        }
        catch (Exception ex)
        {
          m_TraceSource.TraceEvent(TraceEventType.Start, ItemsCounter.Get(eventInfo.SourceType), "Remove {0} {1} failed: {2}", eventInfo.SourceType.ToString(), eventInfo.SourceId, ex.ToString());
          return false;
        }
      }
      finally
      {
        m_ReaderWriterLock.ExitWriteLock();
      }

      if (removeInfo)
      {
        m_ProcessingPool.Enqueue(new NotificationInfo(new DispatcherEventInfo(eventInfo, DispatcherEventTypes.RemoveItem), info, null, null, false), info.ItemId);
      }

      return true;
    }

    /// <summary>
    /// Increments the item's lock count, which holds back the RemoveItem announcement until
    /// UnlockItem brings the count back to 0.
    /// </summary>
    public bool LockItem(DispatcherItemTypes item, string itemId)
    {
      if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault() && RequestsPerSec != null)
        try
        {
          RequestsPerSec.Increment();
        }
        catch { }

      ItemInfo info = null;

      // The dictionary itself is not changed, so a read lock is enough. The count changes inside
      // ItemInfo.Lock.
      m_ReaderWriterLock.EnterReadLock();
      try
      {
        m_TraceSource.TraceEvent(TraceEventType.Start, ItemsCounter.Get(item), "Request lock {0} {1}", item.ToString(), itemId);
        try
        {
          m_Items.TryGetValue(itemId, out info);
          if (info == null || (info.Item & DispatcherItemTypes.All) != item)
          {
            m_TraceSource.TraceEvent(TraceEventType.Start, ItemsCounter.Get(item), "Lock {0} {1} failed: No such item", item.ToString(), itemId);
            return false;
          }
          int lockCount = info.Lock();
          m_TraceSource.TraceEvent(TraceEventType.Start, ItemsCounter.Get(item), "Lock {0} {1} succeeded: {2}", item.ToString(), itemId, lockCount);
        }
        catch (Exception ex)
        {
          m_TraceSource.TraceEvent(TraceEventType.Start, ItemsCounter.Get(item), "Lock {0} {1} failed: {2}", item.ToString(), itemId, ex.ToString());
          return false;
        }
      }
      finally
      {
        m_ReaderWriterLock.ExitReadLock();
      }
      return true;
    }

    /// <summary>
    /// Decrements the lock count. If it reaches 0 on an item already marked Deleted, it queues the
    /// RemoveItem notification that RemoveItem postponed.
    /// </summary>
    public bool UnlockItem(DispatcherItemTypes item, string itemId)
    {
      if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault() && RequestsPerSec != null)
        try
        {
          RequestsPerSec.Increment();
        }
        catch { }

      ItemInfo info = null;
      bool removeInfo = false;

      m_ReaderWriterLock.EnterReadLock();
      try
      {
        m_TraceSource.TraceEvent(TraceEventType.Start, ItemsCounter.Get(item), "Request unlock {0} {1}", item.ToString(), itemId);
        try
        {
          m_Items.TryGetValue(itemId, out info);
          if (info == null || (info.Item & DispatcherItemTypes.All) != item)
          {
            m_TraceSource.TraceEvent(TraceEventType.Start, ItemsCounter.Get(item), "Unlock {0} {1} failed: No such item", item.ToString(), itemId);
            return false;
          }
          int lockCount = info.Unlock();
          m_TraceSource.TraceEvent(TraceEventType.Start, ItemsCounter.Get(item), "Unlock {0} {1} succeeded: {2} (owd={3})", item.ToString(), itemId, lockCount, info.Deleted);
          // Example: Lock, Lock, RemoveItem (delayed), Unlock gives a count of 1 with no event,
          // and a second Unlock gives 0 and queues the removal.
          if (lockCount == 0 && info.Deleted)
            removeInfo = true;
        }
        catch (Exception ex)
        {
          m_TraceSource.TraceEvent(TraceEventType.Start, ItemsCounter.Get(item), "Unlock {0} {1} failed: {2}", item.ToString(), itemId, ex.ToString());
          return false;
        }
      }
      finally
      {
        m_ReaderWriterLock.ExitReadLock();
      }

      if (removeInfo)
      {
        m_ProcessingPool.Enqueue(new NotificationInfo(new DispatcherEventInfo(info.OwnerSink == null ? "" : info.OwnerSink.Id, DispatcherEventTypes.RemoveItem, info.Item, info.ItemId), info, null, null, false), info.ItemId);
      }

      return true;
    }

    /// <summary>
    /// Matches the stored type exactly, without masking, so items carrying extra flag bits are
    /// listed only when the caller passes the same combined value. It returns new snapshot objects
    /// that carry only type and id.
    /// </summary>
    public IDispatcherItem[] ListItems(DispatcherItemTypes item)
    {
      if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault() && RequestsPerSec != null)
        try
        {
          RequestsPerSec.Increment();
        }
        catch { }
      List<IDispatcherItem> items = new List<IDispatcherItem>();
      m_ReaderWriterLock.EnterReadLock();
      try
      {
        foreach (ItemInfo info in m_Items.Values)
        {
          if (info.Item == item)
            items.Add(new BaseDispatcherItem(item, info.ItemId) as IDispatcherItem);
        }
      }
      finally
      {
        m_ReaderWriterLock.ExitReadLock();
      }
      return items.ToArray();
    }

    public bool SetItemData(DispatcherItemTypes item, string itemId, string key, object value)
    {
      return SetItemData(item, itemId, key, value, false);
    }

    /// <summary>
    /// Stores the value and queues a ChangeData notification. With persistent true, NotifySinks
    /// also writes the pair to the repository and marks the item persistent.
    /// </summary>
    public bool SetItemData(DispatcherItemTypes item, string itemId, string key, object value, bool persistent)
    {
      if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault() && RequestsPerSec != null)
        try
        {
          RequestsPerSec.Increment();
        }
        catch { }

      ItemInfo info = null;

      m_ReaderWriterLock.EnterReadLock();
      try
      {
        m_Items.TryGetValue(itemId, out info);
        if (info == null || (info.Item & DispatcherItemTypes.All) != item)
          return false;
        // Stored before the notification is queued, so a reader can see the new value before any
        // sink is told.
        info.SetData(key, value);
      }
      catch
      {
        return false;
      }
      finally
      {
        m_ReaderWriterLock.ExitReadLock();
      }
      m_ProcessingPool.Enqueue(new NotificationInfo(new DispatcherEventInfo(info.OwnerSink == null ? "" : info.OwnerSink.Id, DispatcherEventTypes.ChangeData, info.Item, info.ItemId), info, key, value, persistent), info.ItemId);
      return true;
    }

    public bool SetItemData(DispatcherItemTypes item, string itemId, string[] key, object[] value)
    {
      return SetItemData(item, itemId, key, value, false);
    }

    /// <summary>
    /// key and value are parallel arrays, and one ChangeData notification is queued per pair while
    /// the read lock is held. If value is shorter than key, the index error returns false after
    /// earlier pairs were already stored and queued.
    /// </summary>
    public bool SetItemData(DispatcherItemTypes item, string itemId, string[] key, object[] value, bool persistent)
    {
      if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault() && RequestsPerSec != null)
        try
        {
          RequestsPerSec.Increment();
        }
        catch { }

      ItemInfo info = null;

      m_ReaderWriterLock.EnterReadLock();
      try
      {
        m_Items.TryGetValue(itemId, out info);
        if (info == null || (info.Item & DispatcherItemTypes.All) != item)
          return false;
        for (int i = 0; i < key.Length; i++)
        {
          info.SetData(key[i], value[i]);
          m_ProcessingPool.Enqueue(new NotificationInfo(new DispatcherEventInfo(info.OwnerSink == null ? "" : info.OwnerSink.Id, DispatcherEventTypes.ChangeData, info.Item, info.ItemId), info, key[i], value[i], persistent), info.ItemId);
        }
      }
      catch
      {
        return false;
      }
      finally
      {
        m_ReaderWriterLock.ExitReadLock();
      }

      return true;
    }

    public bool SetItemData(DispatcherEventInfo eventInfo, string key, object value)
    {
      return SetItemData(eventInfo, key, value, false);
    }

    /// <summary>
    /// Same as the id-based overload, but the notification keeps the caller's event info, such as
    /// its originator id.
    /// </summary>
    public bool SetItemData(DispatcherEventInfo eventInfo, string key, object value, bool persistent)
    {
      if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault() && RequestsPerSec != null)
        try
        {
          RequestsPerSec.Increment();
        }
        catch { }

      ItemInfo info = null;

      m_ReaderWriterLock.EnterReadLock();
      try
      {
        m_Items.TryGetValue(eventInfo.SourceId, out info);
        if (info == null || (info.Item & DispatcherItemTypes.All) != eventInfo.SourceType)
          return false;
        info.SetData(key, value);
      }
      catch
      {
        return false;
      }
      finally
      {
        m_ReaderWriterLock.ExitReadLock();
      }
      m_ProcessingPool.Enqueue(new NotificationInfo(new DispatcherEventInfo(eventInfo, DispatcherEventTypes.ChangeData), info, key, value, persistent), info.ItemId);
      return true;
    }

    public bool SetItemData(DispatcherEventInfo eventInfo, string[] key, object[] value)
    {
      return SetItemData(eventInfo, key, value, false);
    }

    /// <summary>
    /// Array form of the event-info overload. Its partial-failure behaviour is the same as the
    /// id-based array overload.
    /// </summary>
    public bool SetItemData(DispatcherEventInfo eventInfo, string[] key, object[] value, bool persistent)
    {
      if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault() && RequestsPerSec != null)
        try
        {
          RequestsPerSec.Increment();
        }
        catch { }

      ItemInfo info = null;

      m_ReaderWriterLock.EnterReadLock();
      try
      {
        m_Items.TryGetValue(eventInfo.SourceId, out info);
        if (info == null || (info.Item & DispatcherItemTypes.All) != eventInfo.SourceType)
          return false;
        for (int i = 0; i < key.Length; i++)
        {
          info.SetData(key[i], value[i]);
          m_ProcessingPool.Enqueue(new NotificationInfo(new DispatcherEventInfo(eventInfo, DispatcherEventTypes.ChangeData), info, key[i], value[i], persistent), info.ItemId);
        }
      }
      catch
      {
        return false;
      }
      finally
      {
        m_ReaderWriterLock.ExitReadLock();
      }

      return true;
    }

    /// <summary>
    /// Stores a byte array through the opaque store and announces it as ChangeData. The repository
    /// flag is always false here.
    /// </summary>
    public bool SetItemOpaqueData(DispatcherItemTypes item, string itemId, string key, byte[] value)
    {
      if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault() && RequestsPerSec != null)
        try
        {
          RequestsPerSec.Increment();
        }
        catch { }

      ItemInfo info = null;

      m_ReaderWriterLock.EnterReadLock();
      try
      {
        m_Items.TryGetValue(itemId, out info);
        if (info == null || (info.Item & DispatcherItemTypes.All) != item)
          return false;
        info.SetOpaqueData(key, value);
      }
      catch
      {
        return false;
      }
      finally
      {
        m_ReaderWriterLock.ExitReadLock();
      }

      m_ProcessingPool.Enqueue(new NotificationInfo(new DispatcherEventInfo(info.OwnerSink == null ? "" : info.OwnerSink.Id, DispatcherEventTypes.ChangeData, info.Item, info.ItemId), info, key, value, false), info.ItemId);
      return true;
    }

    /// <summary>
    /// Returns null when the id is unknown, the type does not match, or GetData finds nothing for
    /// the key.
    /// </summary>
    public object GetItemData(DispatcherItemTypes item, string itemId, string key)
    {
      if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault() && RequestsPerSec != null)
        try
        {
          RequestsPerSec.Increment();
        }
        catch { }

      ItemInfo info = null;
      object obj = null;

      m_ReaderWriterLock.EnterReadLock();
      try
      {
        m_Items.TryGetValue(itemId, out info);
        if (info != null && (info.Item & DispatcherItemTypes.All) == item)
          info.GetData(key, out obj);
      }
      catch
      {
        return false;
      }
      finally
      {
        m_ReaderWriterLock.ExitReadLock();
      }

      return obj;
    }

    /// <summary>
    /// Returns false for an unknown or mismatched item. The opaque value itself is read after the
    /// read lock is released.
    /// </summary>
    public bool GetItemOpaqueData(DispatcherItemTypes item, string itemId, string key, out byte[] value)
    {
      if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault() && RequestsPerSec != null)
        try
        {
          RequestsPerSec.Increment();
        }
        catch { }

      ItemInfo info = null;
      value = null;

      m_ReaderWriterLock.EnterReadLock();
      try
      {
        m_Items.TryGetValue(itemId, out info);
        if (info == null || (info.Item & DispatcherItemTypes.All) != item)
          return false;

      }
      catch
      {
        return false;
      }
      finally
      {
        m_ReaderWriterLock.ExitReadLock();
      }

      return info.GetOpaqueData(key, out value);
    }

    /// <summary>
    /// Looks up by id only. It returns null when the id is absent, otherwise the item's data list.
    /// </summary>
    public IDispatcherData[] ListItemData(DispatcherItemTypes item, string itemId)
    {
      if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault() && RequestsPerSec != null)
        try
        {
          RequestsPerSec.Increment();
        }
        catch { }

      m_ReaderWriterLock.EnterReadLock();
      try
      {
        if (!m_Items.ContainsKey(itemId))
          return null;
        return m_Items[itemId].ListData();
      }
      finally
      {
        m_ReaderWriterLock.ExitReadLock();
      }
    }

    /// <summary>
    /// Returns the values for the given keys from ListData, or null when the id is absent.
    /// </summary>
    public object[] GetItemData(DispatcherItemTypes item, string itemId, string[] keys)
    {
      if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault() && RequestsPerSec != null)
        try
        {
          RequestsPerSec.Increment();
        }
        catch { }

      m_ReaderWriterLock.EnterReadLock();
      try
      {
        if (!m_Items.ContainsKey(itemId))
          return null;
        return m_Items[itemId].ListData(keys);
      }
      finally
      {
        m_ReaderWriterLock.ExitReadLock();
      }
    }

    /// <summary>
    /// Fire-and-forget: triggerId travels as the data key and parameters as the value. True means
    /// the notification was queued, not that any sink handled it.
    /// </summary>
    public bool TriggerItem(DispatcherItemTypes item, string itemId, string triggerId, object parameters)
    {
      if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault() && RequestsPerSec != null)
        try
        {
          RequestsPerSec.Increment();
        }
        catch { }

      ItemInfo info = null;

      m_ReaderWriterLock.EnterReadLock();
      try
      {
        if (!m_Items.TryGetValue(itemId, out info))
          return false;
        if (info == null || (info.Item & DispatcherItemTypes.All) != item)
          return false;
      }
      catch
      {
        return false;
      }
      finally
      {
        m_ReaderWriterLock.ExitReadLock();
      }

      m_ProcessingPool.Enqueue(new NotificationInfo(new DispatcherEventInfo(info.OwnerSink == null ? "" : info.OwnerSink.Id, DispatcherEventTypes.Trigger, info.Item, info.ItemId), info, triggerId, parameters, false), info.ItemId);
      return true;
    }

    public bool TriggerItem(DispatcherEventInfo eventInfo, string triggerId, object parameters)
    {
      if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault() && RequestsPerSec != null)
        try
        {
          RequestsPerSec.Increment();
        }
        catch { }

      ItemInfo info = null;

      m_ReaderWriterLock.EnterReadLock();
      try
      {
        if (!m_Items.TryGetValue(eventInfo.SourceId, out info))
          return false;
        if (info == null || (info.Item & DispatcherItemTypes.All) != eventInfo.SourceType)
          return false;
      }
      catch
      {
        return false;
      }
      finally
      {
        m_ReaderWriterLock.ExitReadLock();
      }
      m_ProcessingPool.Enqueue(new NotificationInfo(new DispatcherEventInfo(eventInfo, DispatcherEventTypes.Trigger), info, triggerId, parameters, false), info.ItemId);
      return true;
    }

    /// <summary>
    /// Synchronous form of TriggerItem. It queues an Execute notification and blocks until
    /// NotifySinks finishes, returning the first non-null sink answer, or null if no sink gave one.
    /// </summary>
    public object ExecuteItem(DispatcherItemTypes item, string itemId, string triggerId, object parameters)
    {
      if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault() && RequestsPerSec != null)
        try
        {
          RequestsPerSec.Increment();
        }
        catch { }

      ItemInfo info = null;

      m_ReaderWriterLock.EnterReadLock();
      try
      {
        if (!m_Items.TryGetValue(itemId, out info))
          return false;
        if (info == null || (info.Item & DispatcherItemTypes.All) != item)
          return false;
      }
      catch
      {
        return false;
      }
      finally
      {
        m_ReaderWriterLock.ExitReadLock();
      }

      object returnValue = null;

      ManualResetEvent waitHandle = GetWaitHandleFromPool();
      try
      {
        NotificationInfo notification = new NotificationInfo(new DispatcherEventInfo(info.OwnerSink == null ? "" : info.OwnerSink.Id, DispatcherEventTypes.Execute, info.Item, info.ItemId), info, triggerId, parameters, false);
        // A pooled handle may still be signaled from earlier use, so it is reset before
        // NotifySinks can see it.
        waitHandle.Reset();
        notification.WaitHandle = waitHandle;
        m_ProcessingPool.Enqueue(notification, info.ItemId);
        // Waits with no timeout. The only signal comes from the finally block in NotifySinks.
        waitHandle.WaitOne();
        returnValue = notification.ReturnValue;
      }
      finally
      {
        // The handle goes back to the pool even if queueing or waiting throws.
        ReleaseToPool(waitHandle);
      }
      return returnValue;
    }

    /// <summary>
    /// Same blocking flow as the overload above, keeping the caller's event info in the Execute
    /// notification.
    /// </summary>
    public object ExecuteItem(DispatcherEventInfo eventInfo, string triggerId, object parameters)
    {
      if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault() && RequestsPerSec != null)
        try
        {
          RequestsPerSec.Increment();
        }
        catch { }

      ItemInfo info = null;

      m_ReaderWriterLock.EnterReadLock();
      try
      {
        if (!m_Items.TryGetValue(eventInfo.SourceId, out info))
          return false;
        if (info == null || (info.Item & DispatcherItemTypes.All) != eventInfo.SourceType)
          return false;
      }
      catch
      {
        return false;
      }
      finally
      {
        m_ReaderWriterLock.ExitReadLock();
      }

      object returnValue = null;

      ManualResetEvent waitHandle = GetWaitHandleFromPool();
      try
      {
        NotificationInfo notification = new NotificationInfo(new DispatcherEventInfo(eventInfo, DispatcherEventTypes.Execute), info, triggerId, parameters, false);
        waitHandle.Reset();
        notification.WaitHandle = waitHandle;
        m_ProcessingPool.Enqueue(notification, info.ItemId);
        waitHandle.WaitOne();
        returnValue = notification.ReturnValue;
      }
      finally
      {
        ReleaseToPool(waitHandle);
      }
      return returnValue;
    }

    public IDispatcherBatch BeginBatch()
    {
      // The batch applies each call to this dispatcher immediately. Nothing is deferred to
      // Execute.
      return new DummyBatch(this) as IDispatcherBatch;
    }

    /// <summary>
    /// Loads an assembly by full name, or finds it already loaded, and announces LoadAssembly with
    /// no item info, so every sink subscribed to that event type hears it.
    /// </summary>
    public bool LoadDynamicAssembly(string fullName)
    {
      if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault() && RequestsPerSec != null)
        try
        {
          RequestsPerSec.Increment();
        }
        catch { }

      Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();

      lock (m_Assemblies)
      {
        // The name is recorded before any load attempt, with a case-sensitive match, so it is kept
        // and replayed to new sinks even if the load below fails.
        if (!m_Assemblies.Contains(fullName))
          m_Assemblies.Add(fullName);
      }

      foreach (Assembly ass in assemblies) {
          // Already-loaded assemblies are matched by name case-insensitively, and no second load
          // is made.
          if (ass.FullName.Equals(fullName, StringComparison.OrdinalIgnoreCase))
          {
              m_ProcessingPool.Enqueue(new NotificationInfo(new DispatcherEventInfo("", DispatcherEventTypes.LoadAssembly, DispatcherItemTypes.None, ""), fullName, null, false));
              return true;
          }
      }
      try
      {
        Assembly.Load(fullName);
        m_ProcessingPool.Enqueue(new NotificationInfo(new DispatcherEventInfo("", DispatcherEventTypes.LoadAssembly, DispatcherItemTypes.None, ""), fullName, null, false));
        return true;
      }
      catch (Exception)
      {
        // Load failures of any kind become false. The recorded name is not removed.
        return false;
      }
    }

    /// <summary>
    /// Loads from raw bytes. The notification carries the bytes as its value and a null key.
    /// </summary>
    public bool LoadDynamicAssembly(string fullName, byte[] rawAssembly)
    {
      if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault() && RequestsPerSec != null)
        try
        {
          RequestsPerSec.Increment();
        }
        catch { }

      lock (m_Assemblies)
      {
        if (!m_Assemblies.Contains(fullName))
          m_Assemblies.Add(fullName);
      }

      try
      {
        Assembly.Load(rawAssembly);
        m_ProcessingPool.Enqueue(new NotificationInfo(new DispatcherEventInfo("", DispatcherEventTypes.LoadAssembly, DispatcherItemTypes.None, ""), null, rawAssembly, false));
        return true;
      }
      catch (Exception)
      {
        return false;
      }
    }

    /// <summary>
    /// Returns the file bytes of an assembly found by case-insensitive full name, loading it by
    /// name if needed. It returns null when it cannot be found or loaded, or when it spans more
    /// than one file.
    /// </summary>
    public byte[] GetRawAssembly(string fullName)
    {
      if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault() && RequestsPerSec != null)
        try
        {
          RequestsPerSec.Increment();
        }
        catch { }
      Assembly ass = null;
      foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
      {
        if (assembly.FullName.Equals(fullName, StringComparison.OrdinalIgnoreCase))
        {
          ass = assembly;
          break;
        }
      }
      if (ass == null)
      {
        try
        {
          ass = Assembly.Load(fullName);
        }
        catch (Exception) { }
      }
      if (ass == null)
        return null;

      FileStream[] files = ass.GetFiles();
      if (files.Length > 1)
        return null;

      // The buffer is sized to the single module file's full length and filled in one Read call.
      byte[] rawAssembly = new byte[files[0].Length];
      files[0].Read(rawAssembly, 0, rawAssembly.Length);
      return rawAssembly;
    }
    #endregion
    #region Dummy batch
    /// <summary>
    /// Pass-through batch. Each method calls the dispatcher at once, and return values are
    /// discarded.
    /// </summary>
    protected class DummyBatch : IDispatcherBatch
    {
      IDispatcher m_Dispatcher = null;

      public DummyBatch(IDispatcher dispatcher)
      {
        m_Dispatcher = dispatcher;
      }

      public void AddItem(DispatcherItemTypes item, string itemId)
      {
        m_Dispatcher.AddItem(item, itemId, null);
      }

      public void RemoveItem(DispatcherItemTypes item, string itemId)
      {
        m_Dispatcher.RemoveItem(item, itemId);
      }

      public void LockItem(DispatcherItemTypes item, string itemId)
      {
        m_Dispatcher.LockItem(item, itemId);
      }

      public void UnlockItem(DispatcherItemTypes item, string itemId)
      {
        m_Dispatcher.UnlockItem(item, itemId);
      }

      public void SetItemData(DispatcherItemTypes item, string itemId, string key, object value)
      {
        m_Dispatcher.SetItemData(item, itemId, key, value);
      }

      public void SetItemData(DispatcherItemTypes item, string itemId, string[] key, object[] value)
      {
        m_Dispatcher.SetItemData(item, itemId, key, value);
      }

      public void TriggerItem(DispatcherItemTypes item, string itemId, string triggerId, object parameters)
      {
        m_Dispatcher.TriggerItem(item, itemId, triggerId, parameters);
      }

      public object ExecuteItem(DispatcherItemTypes item, string itemId, string triggerId, object parameters)
      {
        // Execute needs a result, which a batch cannot return, so this call always throws.
        throw new NotSupportedException("Cannot execute from batch");
      }

      public bool Execute()
      {
        // Only drops the dispatcher reference. Later calls on this batch would find it null.
        m_Dispatcher = null;
        return true;
      }
    }
    #endregion
    #region Performance Items counters
    /// <summary>
    /// Maps item types to their per-type performance counters by integer value; a type above
    /// Supervision's value has no counter. Get returns -1 when there is no counter, and that value
    /// is used as the trace event id.
    /// </summary>
    static class ItemsCounter
    {
      static PerformanceCounter[] MapPerf;

      /// <summary>
      /// The static counter fields are copied at this class's first use, so counters assigned after
      /// that point are not seen here.
      /// </summary>
      static ItemsCounter()
      {
        MapPerf = new PerformanceCounter[(int)DispatcherItemTypes.Supervision + 1];
        MapPerf[(int)DispatcherItemTypes.Service] = ServiceItems;
        MapPerf[(int)DispatcherItemTypes.Contact] = ContactItems;
        MapPerf[(int)DispatcherItemTypes.Agent] = AgentItems;
        MapPerf[(int)DispatcherItemTypes.Data] = DataItems;
        MapPerf[(int)DispatcherItemTypes.Supervision] = SupervisionItems;
      }
      // A private or combined item type has no slot of its own, and so no counter.
      static PerformanceCounter Map(DispatcherItemTypes itemType)
      {
        return (int)itemType >= 0 && (int)itemType < MapPerf.Length ? MapPerf[(int)itemType] : null;
      }
      public static void Increment(DispatcherItemTypes itemType)
      {
          if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault())
          {
              PerformanceCounter pc = Map(itemType);
              if (pc != null)
              {
                  try
                  {
                      pc.Increment();
                  }
                  catch {}
              }
          }
      }
      public static void Decrement(DispatcherItemTypes itemType)
      {
          if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault())
          {
              PerformanceCounter pc = Map(itemType);
              if (pc != null)
              {
                  try
                  {
                      pc.Decrement();
                  }
                  catch {}
              }
          }
      }
      /// <summary>
      /// Reads the raw value of the type's counter, truncated to int. It returns -1 when there is
      /// no counter or the read throws.
      /// </summary>
      public static int Get(DispatcherItemTypes itemType)
      {
        PerformanceCounter pc = Map(itemType);
        if (pc != null)
        {
          try
          {
            return (int)pc.RawValue;
          }
          catch
          {
          }
        }
        return -1;
      }
    }
    #endregion
    #region Notification sinks tracing
    /// <summary>
    /// Pool of slots that record which notification and sink a thread is handling and when it
    /// started. Check flags the ones outstanding for more than 30 seconds.
    /// </summary>
    class NotifySinksTimeoutState
    {
      static List<NotifySinksTimeoutState> m_States = new List<NotifySinksTimeoutState>();

      int InUse = 0;
      long StartTicks = 0;
      int ThreadId = 0;
      NotificationInfo Info = null;
      EventSink Sink = null;
      bool Traced = false;

      public static NotifySinksTimeoutState Get(NotificationInfo info, EventSink sink)
      {
        NotifySinksTimeoutState retVal = null;
        for (int i = 0; i < m_States.Count; i++)
        {
          // A slot is claimed by atomically swapping InUse from 0 to 1, so two threads cannot take
          // the same free slot.
          if (Interlocked.Exchange(ref m_States[i].InUse, 1) == 0)
          {
            retVal = m_States[i];
            break;
          }
        }
        if (retVal == null)
        {
          // Above 1000 slots no new one is made. A warning is written and null is returned, which
          // Release accepts.
          if (m_States.Count > 1000)
          {
            Trace.WriteLine($"Dispatcher notify state info too high");
          }
          else
          {
            lock (m_States)
            {
              retVal = new NotifySinksTimeoutState();
              retVal.InUse = 1;
              m_States.Add(retVal);
            }
          }
        }
        if (retVal != null)
        {
          retVal.ThreadId = Thread.CurrentThread.ManagedThreadId;
          retVal.StartTicks = DateTime.UtcNow.Ticks;
          retVal.Info = info;
          retVal.Sink = sink;
          retVal.Traced = false;
        }
        return retVal;
      }

      public static void Release(NotifySinksTimeoutState state)
      {
        if (state != null)
        {
          // Marking Traced before freeing keeps Check from flagging a slot that has just finished.
          state.Traced = true;
          Interlocked.Exchange(ref state.InUse, 0);
        }
      }

      public static void Check()
      {
        var now = DateTime.UtcNow.Ticks;
        for (int i = 0; i < m_States.Count; i++)
        {
          if (m_States[i].InUse == 1 && !m_States[i].Traced)
          {
            // Example: a slot started 31000 ms ago passes the 30000 ms test and is marked Traced,
            // so it is considered only once.
            if ((now - m_States[i].StartTicks) / TimeSpan.TicksPerMillisecond > 30000)
            {
              m_States[i].Traced = true;
            }
          }
        }
      }
    }


    /// <summary>
    /// Per-second call statistics. Each counter is a bucket named "ItemType-EventType" holding
    /// per-key hit counts, and completed seconds are archived in a bounded history that Dump writes
    /// out as CSV.
    /// </summary>
    public class NotifySinksMeasure
    {
      static List<Tuple<DateTime, ConcurrentDictionary<string, ConcurrentDictionary<string, long>>>> m_AccessHistory;
      static ConcurrentDictionary<string, ConcurrentDictionary<string, long>> m_AccessCounters;

      static long m_LastHistoryTime;

      static NotifySinksMeasure()
      {
        m_AccessHistory = new List<Tuple<DateTime, ConcurrentDictionary<string, ConcurrentDictionary<string, long>>>>(600);
        m_AccessCounters = NewCounters();
      }

      static ConcurrentDictionary<string, ConcurrentDictionary<string, long>> NewCounters()
      {
        // One bucket is made in advance for every pair of enum names. A type or event value whose
        // ToString is not a single name, such as a combination, has no bucket, and the indexer in
        // AddMeasure throws for it.
        var retVal = new ConcurrentDictionary<string, ConcurrentDictionary<string, long>>(10, 100);
        foreach (var d0 in Enum.GetNames(typeof(DispatcherItemTypes)))
        {
          foreach (var d1 in Enum.GetNames(typeof(DispatcherEventTypes)))
          {
            retVal.TryAdd(CounterName(d0, d1), new ConcurrentDictionary<string, long>(10, 10000));
          }
        }
        return retVal;
      }

      static string CounterName(DispatcherItemTypes itemType, DispatcherEventTypes eventType)
      {
        return itemType.ToString() + "-" + eventType.ToString();
      }

      static string CounterName(string itemType, string eventType)
      {
        return itemType + "-" + eventType;
      }

      static Tuple<string, string> SplitCounterName(string counterName)
      {
        // Splits on the first '-' only. Enum names cannot contain '-', so the pair comes back
        // intact.
        var parts = counterName.Split(new[] { '-' }, 2);
        return new Tuple<string, string>(parts[0], parts.Length > 1 ? parts[1] : "");
      }

      /// <summary>
      /// Counts one hit for the key, with null counted under "". The first call in a new second
      /// swaps in fresh counters and archives the previous ones.
      /// </summary>
      public static void AddMeasure(DispatcherItemTypes itemType, DispatcherEventTypes eventType, string key = null)
      {
        var now = DateTime.Now;
        var ticks = now.Ticks;
        // Whole seconds since DateTime's epoch, in local time.
        var timeTicks = ticks / TimeSpan.TicksPerSecond;
        if (m_LastHistoryTime != timeTicks)
        {
          // Only the thread whose exchange actually changes the stored second archives. The 0 test
          // skips archiving on the very first call, when there is nothing yet to keep.
          if (Interlocked.Exchange(ref m_LastHistoryTime, timeTicks) != timeTicks && m_LastHistoryTime != 0)
          {
            var oldCounters = m_AccessCounters;
            Interlocked.Exchange(ref m_AccessCounters, NewCounters());
            lock (m_AccessHistory)
            {
              // Keeps at most 300 archived seconds by dropping the oldest first. Idle seconds
              // produce no entry.
              if (m_AccessHistory.Count >= 300)
              {
                m_AccessHistory.RemoveAt(0);
              }
              // The stored time is that of the call that closed the period, not the period's
              // start.
              m_AccessHistory.Add(new Tuple<DateTime, ConcurrentDictionary<string, ConcurrentDictionary<string, long>>>(new DateTime(ticks), oldCounters));
            }

          }
        }
        m_AccessCounters[CounterName(itemType, eventType)].AddOrUpdate(key ?? "", 1, (k, v) => v + 1);
      }

      /// <summary>
      /// Overwrites fileName with one CSV row per period, counter and key. The history is copied
      /// under its lock so writing the file does not block AddMeasure.
      /// </summary>
      public static void Dump(string fileName)
      {
        using (var stream = File.CreateText(fileName))
        {
          stream.WriteLine("Period,ItemType,EventType,Key,Count");
          Tuple<DateTime, ConcurrentDictionary<string, ConcurrentDictionary<string, long>>>[] periods;
          lock (m_AccessHistory)
          {
            periods = m_AccessHistory.ToArray();
          }
          foreach (var period in periods.ToArray())
          {
            foreach (var counter in period.Item2.ToArray())
            {
              var counterNames = SplitCounterName(counter.Key);
              foreach (var item in counter.Value.ToArray())
              {
                // The period is printed as HH:mm:ss. Text fields are quoted and the count is not.
                stream.WriteLine($"\"{period.Item1.ToString("HH:mm:ss")}\",\"{counterNames.Item1}\",\"{counterNames.Item2}\",\"{item.Key}\",{item.Value}");
              }
            }
          }
        }
      }
    }
    #endregion
  }
}
