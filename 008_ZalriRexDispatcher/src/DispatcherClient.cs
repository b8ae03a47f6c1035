/*
 * Connects to an IDispatcher as a named event sink, fans incoming dispatcher events out to local
 * handlers, and passes every item operation straight through to that dispatcher. Assigning
 * Dispatcher registers OnDispatcherEvent as the sink callback under a fixed sink id.
 * OnDispatcherEvent then switches on the event type to the add, remove, data-change, trigger or
 * execute path. Each of the last three paths first calls a virtual hook that raises the matching
 * public event. It then looks up registered targets in sorted lists keyed by item type, item id
 * and trigger or data key, from the most to the least specific key. Registration and lookup can
 * happen on different threads, so the trigger and data-change lists each have their own
 * reader-writer lock. Dispose releases the locks and unregisters the sink.
 */
using System;
using System.Collections; 
using System.Collections.Generic; 
using System.Threading;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Serialization.Formatters.Binary;

namespace ZalriRex.Dispatcher
{
    /// <summary>
    /// This is a client class registering an event sink with a dispatcher and routing
    /// dispatcher events to registered targets, while forwarding item operations
    /// to the dispatcher.</summary>
    public class DispatcherClient : IDispatcherClient, IDisposable
    {
        /// <summary>	The dispatcher to call through. </summary>
        private IDispatcher m_Dispatcher = null;

        /// <summary>	Identifier for the sink. </summary>
        private string m_SinkId;
        /// <summary>
        /// Values handed, together with the sink id, to RegisterEventSink whenever Dispatcher is
        /// assigned. They are set only in the constructor, so changing what this sink registers for
        /// needs a new client.
        /// </summary>
        private DispatcherItemTypes m_SinkItems;
        private DispatcherEventTypes m_SinkTypes;
        private DispatcherDataModes m_SinkDataMode;
        /// <summary>	True if disposed. </summary>
        private bool m_Disposed = false;

        /// <summary>	Destructor. </summary>
        ~DispatcherClient()
        {
            // Runs Dispose when the client was never disposed explicitly. An explicit Dispose
            // suppresses finalization, so this path is then skipped.
            this.Dispose();
        }
        /// <summary>	Default constructor. </summary>
        public DispatcherClient()
            : this(null, DispatcherItemTypes.None, DispatcherEventTypes.None, DispatcherDataModes.NoData)
        { }

        /// <summary>	Constructor taking item, type, and data mode. </summary>
        ///
        /// <param name="items">   	The item. </param>
        /// <param name="types">   	The types. </param>
        /// <param name="dataMode">	The data mode. </param>
        public DispatcherClient(DispatcherItemTypes items, DispatcherEventTypes types, DispatcherDataModes dataMode)
            : this(null, items, types, dataMode, Guid.NewGuid().ToString("N"))
        { }

        /// <summary>	The rwls triggers. </summary>
        private System.Threading.ReaderWriterLockSlim m_RWLS_Triggers = new ReaderWriterLockSlim();

        /// <summary>	The rwls data changes. </summary>
        private System.Threading.ReaderWriterLockSlim m_RWLS_DataChanges = new ReaderWriterLockSlim();

        /// <summary>	List containing all of the triggers. </summary>
        private SortedList<string, Delegate> m_Triggers = new SortedList<string, Delegate>();

        /// <summary>	List containing all of the data changes. </summary>
        private SortedList<string, Delegate> m_DataChanges = new SortedList<string, Delegate>();

        /// <summary>	List containing all of the executes. </summary>
        private SortedList<string, Delegate> m_Executes = new SortedList<string, Delegate>();

        /// <summary>	Constructor taking dispatcher, item, type, data mode and sink identifier,
        /// 			registering the event sink with the dispatcher. </summary>
        ///
        /// <param name="dispatcher">	The dispatcher. </param>
        /// <param name="items">	 	The item. </param>
        /// <param name="types">	 	The types. </param>
        /// <param name="dataMode">  	The data mode. </param>
        /// <param name="sinkId">		Identifier for this sink.</param>
        public DispatcherClient(IDispatcher dispatcher, DispatcherItemTypes items, DispatcherEventTypes types, DispatcherDataModes dataMode, string sinkId)
        {
            // Every constructor chain ends here. The lock and list field initializers run before
            // this body even though they are declared further down, so they exist before the
            // Dispatcher setter registers the callback that uses them. When no sink id is given,
            // the chained constructors supply a GUID in format "N", which is 32 hex digits without
            // hyphens.
            m_SinkId = sinkId;
            m_SinkItems = items;
            m_SinkTypes = types;
            m_SinkDataMode = dataMode;
            // The three sink values must be set before this assignment, because the setter passes
            // them to RegisterEventSink. A null dispatcher, as the parameterless constructor
            // gives, registers nothing.
            this.Dispatcher = dispatcher;
        }

        /// <summary>	Constructor taking dispatcher, item, type and data mode, using a new
        /// 			guid as the sink identifier for the dispatcher client. </summary>
        ///
        /// <param name="dispatcher">	The dispatcher. </param>
        /// <param name="items">	 	The item. </param>
        /// <param name="types">	 	The types. </param>
        /// <param name="dataMode">  	The data mode. </param>
        public DispatcherClient(IDispatcher dispatcher, DispatcherItemTypes items, DispatcherEventTypes types, DispatcherDataModes dataMode)
            : this(dispatcher, items, types, dataMode, Guid.NewGuid().ToString("N"))
        { }

        /// <summary>	Constructor taking only the dispatcher: a client that forwards item operations
        /// 			and receives no events. </summary>
        ///
        /// <param name="dispatcher">	The dispatcher. </param>
        public DispatcherClient(IDispatcher dispatcher)
            : this(dispatcher, DispatcherItemTypes.None, DispatcherEventTypes.None, DispatcherDataModes.NoData)
        { }

        /// <summary>	Executes the on dispatcher event action. </summary>
        ///
        /// <param name="eventInfo">   	Information describing the event. </param>
        /// <param name="dataKey">	   	The data key. </param>
        /// <param name="dataValue">   	The data value. </param>
        private object OnDispatcherEvent(string targetSinkId, DispatcherEventInfo eventInfo, string dataKey, object dataValue)
        {
            // Masking with All clears any bits outside that set before the switch, so only a value
            // equal to exactly one listed type reaches its handler.
            switch (eventInfo.EventType & DispatcherEventTypes.All)
            {
                case DispatcherEventTypes.AddItem: this.OnAddItem(eventInfo.SourceType, eventInfo.SourceId);
                break;
                case DispatcherEventTypes.RemoveItem: this.OnRemoveItem(eventInfo.SourceType, eventInfo.SourceId);
                break;
                case DispatcherEventTypes.ChangeData: this.OnDataChangeEvent(eventInfo, dataKey, dataValue);
                break;
                case DispatcherEventTypes.Trigger: this.OnTriggerEvent(eventInfo, dataKey, dataValue);
                break;
                case DispatcherEventTypes.Execute: return this.OnExecuteEvent(eventInfo, dataKey, dataValue);
            }
            // Only the execute path returns a value to the dispatcher. Add, remove, data-change
            // and trigger events return null here, as does any masked value that matches none of
            // the cases.
            return null;
        }

        /// <summary>	Executes the trigger event action. </summary>
        ///
        /// <param name="eventInfo">   	Information describing the event. </param>
        /// <param name="triggerId">   	Identifier for the trigger. </param>
        /// <param name="parameters">  	Options for controlling the operation. </param>
        private void OnTriggerEvent(DispatcherEventInfo eventInfo, string triggerId, object parameters)
        {
            // This is the most specific key: the item type as an integer, the source id and the
            // trigger id, joined by "##". For example, type value 2, source "A7" and trigger "go"
            // give "2##A7##go", which matches a target registered for exactly that item.
            string triggerKey=((int)eventInfo.SourceType)+"##"+eventInfo.SourceId+"##"+triggerId;
            Delegate trigger = null;

            // The overridable hook and its ItemTriggered event run before any registered target,
            // whether or not a target exists for this trigger.
            OnTrigger(eventInfo.SourceType, eventInfo.SourceId, triggerId, parameters);
            // find trigger target, if registered...
            this.m_RWLS_Triggers.EnterReadLock();
            try
            {
                // The read lock is held only for the lookup and released before the target runs. A
                // target may therefore register or replace targets without colliding with the
                // write lock.
                this.m_Triggers.TryGetValue(triggerKey, out trigger);
            }
            finally { this.m_RWLS_Triggers.ExitReadLock(); }
            if (trigger != null)
            {
                try
                {
                    // A DispatcherTriggerDelegate is called directly with item type, source id,
                    // trigger id and parameters. Any other delegate, such as one stored through
                    // the DispatcherEventDelegate overloads, goes through DynamicInvoke with event
                    // info, trigger id and parameters, so it must accept those three arguments in
                    // that order. Exceptions are swallowed, so a failing target does not stop the
                    // lookups after it.
                    if (trigger is DispatcherTriggerDelegate)
                        ((DispatcherTriggerDelegate)trigger)(eventInfo.SourceType, eventInfo.SourceId, triggerId, parameters);
                    else
                        trigger.DynamicInvoke(new object[] { eventInfo, triggerId, parameters });
                }
                catch { }
            }
            trigger = null;
            // This key covers the whole item type: the item id part is empty, which matches
            // registrations made with a null itemId. With type value 2 and trigger "go" it is
            // "2####go". When SourceId is null or empty, the first key already equals this one, so
            // the same target runs twice.
            triggerKey=((int)eventInfo.SourceType)+"####"+triggerId;
            // find trigger target, if registered...
            this.m_RWLS_Triggers.EnterReadLock();
            try
            {
                this.m_Triggers.TryGetValue(triggerKey, out trigger);
            }
            finally { this.m_RWLS_Triggers.ExitReadLock(); }
            if (trigger != null)
            {
                try
                {
                    if (trigger is DispatcherTriggerDelegate)
                        ((DispatcherTriggerDelegate)trigger)(eventInfo.SourceType, eventInfo.SourceId, triggerId, parameters);
                    else
                        trigger.DynamicInvoke(new object[] { eventInfo, triggerId, parameters });
                }
                catch { }
            }
            trigger = null;
            // find trigger target, if registered...
            this.m_RWLS_Triggers.EnterReadLock();
            try
            {
                // Last comes the bare trigger id, which matches targets registered with
                // DispatcherItemTypes.None. All three matches run, not just the most specific one.
                this.m_Triggers.TryGetValue(triggerId, out trigger);
            }
            finally { this.m_RWLS_Triggers.ExitReadLock(); }
            if (trigger != null)
            {
                try
                {
                    if (trigger is DispatcherTriggerDelegate)
                        ((DispatcherTriggerDelegate)trigger)(eventInfo.SourceType, eventInfo.SourceId, triggerId, parameters);
                    else
                        trigger.DynamicInvoke(new object[] { eventInfo, triggerId, parameters });
                }
                catch { }
            }
        }

        /// <summary>	Executes the execute event action. </summary>
        ///
        /// <param name="eventInfo">   	Information describing the event. </param>
        /// <param name="triggerId">   	Identifier for the trigger. </param>
        /// <param name="parameters">  	Options for controlling the operation. </param>
        private object OnExecuteEvent(DispatcherEventInfo eventInfo, string triggerId, object parameters)
        {
            string triggerKey = ((int)eventInfo.SourceType).ToString()+"##"+eventInfo.SourceId+"##"+triggerId;
            Delegate trigger = null;
            object output = null;

            // The hook's result is the default answer. A target found under the item-specific key
            // replaces it, even with null. A target that throws leaves the previous value in
            // place.
            output = OnExecute(eventInfo.SourceType, eventInfo.SourceId, triggerId, parameters);
            // find trigger target, if registered...
            lock (this.m_Executes)
                this.m_Executes.TryGetValue(triggerKey, out trigger);
            // Execute targets are looked up under a monitor lock on m_Executes itself rather than
            // a reader-writer lock. The lock is released before the target runs.
            if (trigger != null)
            {
                try
                {
                    if (trigger is DispatcherExecuteDelegate)
                        output = ((DispatcherExecuteDelegate)trigger)(eventInfo.SourceType, eventInfo.SourceId, triggerId, parameters);
                    else
                        output = trigger.DynamicInvoke(new object[] { eventInfo, triggerId, parameters });
                }
                catch { }
            }
            // The first non-null result ends the search, so a less specific target runs only when
            // everything before it gave null. For example, if OnExecute returns null, no
            // item-specific target exists and the type target returns 5, then 5 is returned and
            // the bare-id target is never called.
            if (output != null)
                return output;
            trigger = null;
            triggerKey = ((int)eventInfo.SourceType).ToString()+"####" + triggerId;
            // find trigger target, if registered...
            lock (this.m_Executes)
                this.m_Executes.TryGetValue(triggerKey, out trigger);
            if (trigger != null)
            {
                try
                {
                    if (trigger is DispatcherExecuteDelegate)
                        output = ((DispatcherExecuteDelegate)trigger)(eventInfo.SourceType, eventInfo.SourceId, triggerId, parameters);
                    else
                        output = trigger.DynamicInvoke(new object[] { eventInfo, triggerId, parameters });
                }
                catch { }
            }
            if (output != null)
                return output;
            trigger = null;
            // find trigger target, if registered...
            lock (this.m_Executes)
                this.m_Executes.TryGetValue(triggerId, out trigger);
            if (trigger != null)
            {
                try
                {
                    if (trigger is DispatcherExecuteDelegate)
                        output = ((DispatcherExecuteDelegate)trigger)(eventInfo.SourceType, eventInfo.SourceId, triggerId, parameters);
                    else
                        output = trigger.DynamicInvoke(new object[] { eventInfo, triggerId, parameters });
                }
                catch { }
            }
            // The result is null when neither the hook nor any target produced a value.
            return output;
        }

        /// <summary>	Executes the data change event action. </summary>
        ///
        /// <param name="eventInfo">   	Information describing the event. </param>
        /// <param name="dataKey">	   	The data key. </param>
        /// <param name="dataValue">   	The data value. </param>
        private void OnDataChangeEvent(DispatcherEventInfo eventInfo, string dataKey, object dataValue)
        {
            // Data changes use the same three-level key scheme as triggers, with the data key in
            // place of the trigger id. For example, type value 3, item "B" and key "temp" are
            // tried as "3##B##temp", then "3####temp", then "temp".
            string triggerKey = ((int)eventInfo.SourceType).ToString() + "##" + eventInfo.SourceId + "##" + dataKey;
            Delegate trigger = null;

            // OnDataChange and its DataChanged event always run first, for every data-change event
            // this sink receives.
            OnDataChange(eventInfo.SourceType, eventInfo.SourceId, dataKey, dataValue);
            // find trigger target, if registered...
            this.m_RWLS_DataChanges.EnterReadLock();
            try
            {
                this.m_DataChanges.TryGetValue(triggerKey, out trigger);
            }
            finally { this.m_RWLS_DataChanges.ExitReadLock(); }
            if (trigger != null)
            {
                try
                {
                    // A DispatcherDataDelegate receives item type, source id, data key and value.
                    // Other delegates are called through DynamicInvoke with event info, data key
                    // and value, and their exceptions are swallowed.
                    if (trigger is DispatcherDataDelegate)
                        ((DispatcherDataDelegate)trigger)(eventInfo.SourceType, eventInfo.SourceId, dataKey, dataValue);
                    else
                        trigger.DynamicInvoke(new object[] { eventInfo, dataKey, dataValue });
                }
                catch { }
            }
            trigger = null;
            triggerKey = ((int)eventInfo.SourceType).ToString() + "####" + dataKey;
            // find trigger target, if registered...
            this.m_RWLS_DataChanges.EnterReadLock();
            try
            {
                this.m_DataChanges.TryGetValue(triggerKey, out trigger);
            }
            finally { this.m_RWLS_DataChanges.ExitReadLock(); }
            if (trigger != null)
            {
                try
                {
                    if (trigger is DispatcherDataDelegate)
                        ((DispatcherDataDelegate)trigger)(eventInfo.SourceType, eventInfo.SourceId, dataKey, dataValue);
                    else
                        trigger.DynamicInvoke(new object[] { eventInfo, dataKey, dataValue });
                }
                catch { }
            }
            trigger = null;
            // find trigger target, if registered...
            this.m_RWLS_DataChanges.EnterReadLock();
            try
            {
                // The bare data-key lookup matches targets registered with
                // DispatcherItemTypes.None. As with triggers, every matching level runs.
                this.m_DataChanges.TryGetValue(dataKey, out trigger);
            }
            finally { this.m_RWLS_DataChanges.ExitReadLock(); }
            if (trigger != null)
            {
                try
                {
                    if (trigger is DispatcherDataDelegate)
                        ((DispatcherDataDelegate)trigger)(eventInfo.SourceType, eventInfo.SourceId, dataKey, dataValue);
                    else
                        trigger.DynamicInvoke(new object[] { eventInfo, dataKey, dataValue });
                }
                catch { }
            }
        }

        #region IDispatcherClient Members
        /// <summary>	Gets the identifier of the sink. </summary>
        ///
        /// <value>	The identifier of the sink. </value>
        public string SinkId
        { get { return m_SinkId; } }

        /// <summary>	This is a property to get/set the dispatcher to call through. </summary>
        ///
        /// <value>	The dispatcher. </value>
        public IDispatcher Dispatcher
        {
            get
            { return m_Dispatcher; }
            // Assigning the same instance does nothing. A different instance first unregisters
            // this sink id from the old dispatcher, then registers it on the new one with the
            // constructor's values and OnDispatcherEvent, so the sink never stays registered with
            // both. Assigning null only unregisters.
            set 
            {
                //connection should only be created once, but this is a safeguard for reconnectiong
                if (this.m_Dispatcher != value)
                {
                    //unregister current dispatcher
                    if (this.m_Dispatcher != null)
                        this.m_Dispatcher.UnregisterEventSink(this.m_SinkId);
                    this.m_Dispatcher = value;
                    //register new dispatcher
                    if (this.m_Dispatcher != null)
                        this.m_Dispatcher.RegisterEventSink(m_SinkItems, m_SinkTypes, m_SinkDataMode, m_SinkId, new DispatcherSinkDelegate(OnDispatcherEvent));
                }
            }
        }

        /// <summary>	Register for dispatcher trigger events by trigger identifier,
        /// 			regardless of the originating item. </summary>
        ///
        /// <param name="triggerId">	Identifier for the trigger. </param>
        /// <param name="target">   	Target for the. </param>
        public void RegisterTriggerTarget(string triggerId, DispatcherTriggerDelegate target)
        {
            // Item type None selects the bare-key form, so this target fires for the trigger id
            // whatever item raised it.
            RegisterTriggerTarget(DispatcherItemTypes.None, null, triggerId, target);
        }

        /// <summary>	Registers the trigger target for an item type. </summary>
        ///
        /// <param name="item">			The item. </param>
        /// <param name="triggerId">	Identifier for the trigger. </param>
        /// <param name="target">   	Target for the. </param>
        public void RegisterTriggerTarget(DispatcherItemTypes item, string triggerId, DispatcherTriggerDelegate target)
        {
            // A null item id produces the "<type>####<trigger>" key, which matches trigger events
            // from every item of that type.
            RegisterTriggerTarget(item, null, triggerId, target);
        }

        /// <summary>	Registers the trigger target for a specific item. </summary>
        ///
        /// <param name="item">			The item. </param>
        /// <param name="itemId">  		Identifier for the item. </param>
        /// <param name="triggerId">   	Identifier for the trigger. </param>
        /// <param name="target">	   	Target for the. </param>
        public void RegisterTriggerTarget(DispatcherItemTypes item, string itemId, string triggerId, DispatcherTriggerDelegate target)
        {
            string triggerKey;
            // With an item type the key is "<int>##<itemId>##<triggerId>", with a null itemId
            // written as empty. With None the key is the trigger id alone, and any itemId is
            // ignored.
            if (item != DispatcherItemTypes.None)
                triggerKey = ((int)item).ToString() + "##" + (itemId == null ? "" : itemId) + "##" + triggerId;
            else
                triggerKey = triggerId;
            // The write lock keeps event-side lookups out during the replace, so no lookup sees
            // the key missing between Remove and Add.
            this.m_RWLS_Triggers.EnterWriteLock();
            try
            {
                // Remove followed by Add replaces any earlier target under the same key, so each
                // key holds one delegate and the last registration wins. The
                // DispatcherEventDelegate overloads share this list, so either kind replaces the
                // other. A null key, from item None with a null triggerId, makes the SortedList
                // throw ArgumentNullException.
                if (this.m_Triggers.ContainsKey(triggerKey))
                    this.m_Triggers.Remove(triggerKey);
                this.m_Triggers.Add(triggerKey, target);
            }
            finally { this.m_RWLS_Triggers.ExitWriteLock(); }
        }

        /// <summary>	Registers the trigger target. </summary>
        ///
        /// <param name="triggerId">	Identifier for the trigger. </param>
        /// <param name="target">   	Target for the. </param>
        public void RegisterTriggerTarget(string triggerId, DispatcherEventDelegate target)
        {
            // This stores a non-trigger delegate, which trigger events later reach through
            // DynamicInvoke rather than a direct call.
            RegisterTriggerTarget(DispatcherItemTypes.None, null, triggerId, target);
        }

        /// <summary>	Registers the trigger target. </summary>
        ///
        /// <param name="item">			The item. </param>
        /// <param name="triggerId">	Identifier for the trigger. </param>
        /// <param name="target">   	Target for the. </param>
        public void RegisterTriggerTarget(DispatcherItemTypes item, string triggerId, DispatcherEventDelegate target)
        {
            RegisterTriggerTarget(item, null, triggerId, target);
        }

        /// <summary>	Registers the trigger target. </summary>
        ///
        /// <param name="item">			The item. </param>
        /// <param name="itemId">  		Identifier for the item. </param>
        /// <param name="triggerId">   	Identifier for the trigger. </param>
        /// <param name="target">	   	Target for the. </param>
        public void RegisterTriggerTarget(DispatcherItemTypes item, string itemId, string triggerId, DispatcherEventDelegate target)
        {
            string triggerKey;
            // The key rules match the DispatcherTriggerDelegate overload. Because the stored
            // delegate is not a DispatcherTriggerDelegate, OnTriggerEvent invokes it with event
            // info, trigger id and parameters.
            if (item != DispatcherItemTypes.None)
                triggerKey = ((int)item).ToString() + "##" + (itemId == null ? "" : itemId) + "##" + triggerId;
            else
                triggerKey = triggerId;
            this.m_RWLS_Triggers.EnterWriteLock();
            try
            {
                if (this.m_Triggers.ContainsKey(triggerKey))
                    this.m_Triggers.Remove(triggerKey);
                this.m_Triggers.Add(triggerKey, target);
            }
            finally { this.m_RWLS_Triggers.ExitWriteLock(); }
        }

        /// <summary>	Registers the data change target. </summary>
        ///
        /// <param name="dataKey">	The data key. </param>
        /// <param name="target"> 	Target for the. </param>
        public void RegisterDataChangeTarget(string dataKey, DispatcherDataDelegate target)
        {
            // Item type None gives the bare data-key form, which matches changes to that key on
            // any item.
            RegisterDataChangeTarget(DispatcherItemTypes.None, null, dataKey, target);
        }

        /// <summary>	Registers the data change target. </summary>
        ///
        /// <param name="item">   	The item. </param>
        /// <param name="dataKey">	The data key. </param>
        /// <param name="target"> 	Target for the. </param>
        public void RegisterDataChangeTarget(DispatcherItemTypes item, string dataKey, DispatcherDataDelegate target)
        {
            RegisterDataChangeTarget(item, null, dataKey, target);
        }

        /// <summary>	Registers the data change target. </summary>
        ///
        /// <param name="item">   	The item. </param>
        /// <param name="itemId"> 	Identifier for the item. </param>
        /// <param name="dataKey">	The data key. </param>
        /// <param name="target"> 	Target for the. </param>
        public void RegisterDataChangeTarget(DispatcherItemTypes item, string itemId, string dataKey, DispatcherDataDelegate target)
        {
            string triggerKey;
            // Keys follow the trigger format with the data key in place of the trigger id. They
            // live in the separate m_DataChanges list, so a data key and a trigger id with the
            // same text never replace each other.
            if (item != DispatcherItemTypes.None)
                triggerKey = ((int)item).ToString() + "##" + (itemId == null ? "" : itemId) + "##" + dataKey;
            else
                triggerKey = dataKey;
            this.m_RWLS_DataChanges.EnterWriteLock();
            try
            {
                // Replacing under the write lock keeps one target per key, and the last
                // registration wins.
                if (this.m_DataChanges.ContainsKey(triggerKey))
                    this.m_DataChanges.Remove(triggerKey);
                this.m_DataChanges.Add(triggerKey, target);
            }
            finally { this.m_RWLS_DataChanges.ExitWriteLock(); }
        }

        /// <summary>	Registers the data change target. </summary>
        ///
        /// <param name="dataKey">	The data key. </param>
        /// <param name="target"> 	Target for the. </param>
        public void RegisterDataChangeTarget(string dataKey, DispatcherEventDelegate target)
        {
            RegisterDataChangeTarget(DispatcherItemTypes.None, null, dataKey, target);
        }

        /// <summary>	Registers the data change target. </summary>
        ///
        /// <param name="item">   	The item. </param>
        /// <param name="dataKey">	The data key. </param>
        /// <param name="target"> 	Target for the. </param>
        public void RegisterDataChangeTarget(DispatcherItemTypes item, string dataKey, DispatcherEventDelegate target)
        {
            RegisterDataChangeTarget(item, null, dataKey, target);
        }

        /// <summary>	Registers the data change target. </summary>
        ///
        /// <param name="item">   	The item. </param>
        /// <param name="itemId"> 	Identifier for the item. </param>
        /// <param name="dataKey">	The data key. </param>
        /// <param name="target"> 	Target for the. </param>
        public void RegisterDataChangeTarget(DispatcherItemTypes item, string itemId, string dataKey, DispatcherEventDelegate target)
        {
            string triggerKey;
            // This overload shares m_DataChanges and the key format with the
            // DispatcherDataDelegate overload. The stored delegate is later called through
            // DynamicInvoke with event info, data key and value.
            if (item != DispatcherItemTypes.None)
                triggerKey = ((int)item).ToString() + "##" + (itemId == null ? "" : itemId) + "##" + dataKey;
            else
                triggerKey = dataKey;
            this.m_RWLS_DataChanges.EnterWriteLock();
            try
            {
                if (this.m_DataChanges.ContainsKey(triggerKey))
                    this.m_DataChanges.Remove(triggerKey);
                this.m_DataChanges.Add(triggerKey, target);
            }
            finally { this.m_RWLS_DataChanges.ExitWriteLock(); }
        }

        /// <summary>
        /// Groups an item type, an item id and a trigger delegate, each filled by the constructor.
        /// </summary>
        private class TriggerInfo
        {
            public DispatcherItemTypes Item;
            public string ItemId;
            public DispatcherTriggerDelegate Target;

            public TriggerInfo(DispatcherItemTypes item, string itemId, DispatcherTriggerDelegate target)
            { Item = item; ItemId = itemId; Target = target; }
        }
        #endregion IDispatcherClient member

        #region Overridables
        /// <summary>	Executes the item added action when the dispatcher notifies the client
        /// 			endpoint, so that callers can override this function. </summary>
        ///
        /// <param name="item">		   	The item. </param>
        /// <param name="itemId">	   	Identifier for the item. </param>
        public virtual void OnAddItem(DispatcherItemTypes item, string itemId)
        {
            // The null check skips an event with no subscribers. Exceptions are swallowed; with
            // several subscribers, those after the one that threw are not called.
            if (ItemAdded != null)
                try { ItemAdded(item, itemId); }
                catch { }
        }

        /// <summary>	Executes the item removed action when the dispatcher notifies the client
        /// 			endpoint, so that callers can override this function. </summary>
        ///
        /// <param name="item">		   	The item. </param>
        /// <param name="itemId">	   	Identifier for the item. </param>
        public virtual void OnRemoveItem(DispatcherItemTypes item, string itemId)
        {
            // Raised for RemoveItem events, with the same null check and exception swallowing as
            // OnAddItem.
            if (ItemRemoved != null)
                try { ItemRemoved(item, itemId); }
                catch { }
        }

        /// <summary>	Executes the data changed action when the dispatcher notifies the client
        /// 			endpoint, so that callers can override this function. </summary>
        ///
        /// <param name="item">		   	The item. </param>
        /// <param name="itemId">	   	Identifier for the item. </param>
        /// <param name="dataKey">	   	The data key. </param>
        /// <param name="dataValue">	The data value. </param>
        public virtual void OnDataChange(DispatcherItemTypes item, string itemId, string dataKey, object dataValue)
        {
            // An override that skips this base call silences DataChanged, but not the registered
            // data-change targets, which OnDataChangeEvent looks up after this returns.
            if (DataChanged != null)
                try { DataChanged(item, itemId, dataKey, dataValue); }
                catch { }
        }

        /// <summary>	Executes the trigger action when the dispatcher notifies the client endpoint,
        /// 			so that callers can override this function. </summary>
        ///
        /// <param name="sourceItem">  	Source item. </param>
        /// <param name="sourceId">		Source identifier. </param>
        /// <param name="triggerId">	Identifier for the trigger. </param>
        /// <param name="parameters">  	Options for controlling the operation. </param>
        public virtual void OnTrigger(DispatcherItemTypes sourceItem, string sourceId, string triggerId, object parameters)
        {
            // An override that skips this base call silences ItemTriggered, but the registered
            // trigger targets still run afterwards.
            if (ItemTriggered != null)
                try { ItemTriggered(sourceItem, sourceId, triggerId, parameters); }
                catch { }
        }

        /// <summary>	Executes the execute action when the dispatcher notifies the client endpoint,
        /// 			so that callers can override this function. </summary>
        ///
        /// <param name="sourceItem">  	Source item. </param>
        /// <param name="sourceId">		Source identifier. </param>
        /// <param name="triggerId">	Identifier for the trigger. </param>
        /// <param name="parameters">  	Options for controlling the operation. </param>
        public virtual object OnExecute(DispatcherItemTypes sourceItem, string sourceId, string triggerId, object parameters)
        {
            object output = null;
            // With several ItemExecuted subscribers the value comes from the last one in the
            // invocation list. If any subscriber throws, output stays null.
            if (ItemExecuted != null)
                try { output = ItemExecuted(sourceItem, sourceId, triggerId, parameters); }
                catch { }
            // A non-null result here goes back to the dispatcher, unless an item-specific execute
            // target replaces it.
            return output;
        }
        #endregion Overridables

        #region IDisposable Members
        /// <summary>	Raised when an item is added. </summary>
        public event DispatcherItemDelegate ItemAdded;

        /// <summary>	Raised when an item is removed. </summary>
        public event DispatcherItemDelegate ItemRemoved;

        /// <summary>	Raised when item data changes. </summary>
        public event DispatcherDataDelegate DataChanged;

        /// <summary>	Raised when an item is triggered. </summary>
        public event DispatcherTriggerDelegate ItemTriggered;

        /// <summary>	Raised when an item is executed. </summary>
        public event DispatcherExecuteDelegate ItemExecuted;

        /// <summary>	Dispose. </summary>
        public void Dispose()
        {
            // The flag is set before any cleanup, so repeated calls do nothing.
            if (!this.m_Disposed)
            {
                this.m_Disposed = true;
                // Each step has its own catch, so one failure still lets the rest run. The locks
                // are disposed before the sink is unregistered, and any failure while
                // unregistering, including having no dispatcher, is swallowed.
                try { if (this.m_RWLS_Triggers != null)this.m_RWLS_Triggers.Dispose(); }
                catch { }
                try { if (this.m_RWLS_DataChanges != null)this.m_RWLS_DataChanges.Dispose(); }
                catch { }
                try { this.m_Dispatcher.UnregisterEventSink(this.m_SinkId); }
                catch { }

                // Suppressing finalization here keeps the finalizer from calling Dispose a second
                // time.
                GC.SuppressFinalize(this);
            }
        }

        #endregion

        #region IDispatcher
        /// <summary>	Executes the add item action. </summary>
        ///
        /// <param name="item">		   	The item. </param>
        /// <param name="itemId">	   	Identifier for the item. </param>
        public bool AddItem(DispatcherItemTypes item, string itemId)
        {
            // This client's sink id is passed along with the new item, while RemoveItem passes
            // none. Like every forwarding method below, this needs Dispatcher to be set, otherwise
            // it throws NullReferenceException.
            return this.m_Dispatcher.AddItem(item, itemId, this.m_SinkId);
        }

        /// <summary>	Executes the remove item action. </summary>
        ///
        /// <param name="item">		   	The item. </param>
        /// <param name="itemId">	   	Identifier for the item. </param>
        public bool RemoveItem(DispatcherItemTypes item, string itemId)
        {
            return this.m_Dispatcher.RemoveItem(item, itemId);
        }

        /// <summary>	List the items. </summary>
        ///
        /// <param name="item">	The item. </param>
        public IDispatcherItem[] ListItems(DispatcherItemTypes item)
        {
            return this.m_Dispatcher.ListItems(item);
        }

        /// <summary>	Set the item data. </summary>
        ///
        /// <param name="item">	  	The item. </param>
        /// <param name="itemId"> 	Identifier for the item. </param>
        /// <param name="key">	  	The key. </param>
        /// <param name="value">	The value. </param>
        public bool SetItemData(DispatcherItemTypes item, string itemId, string key, object value)
        {
            // The single-key form passes no persistence flag, leaving that choice to the
            // dispatcher's overload.
            return this.m_Dispatcher.SetItemData(item, itemId, key, value);
        }

        /// <summary>	Set the item data. </summary>
        ///
        /// <param name="item">  	  	The item. </param>
        /// <param name="itemId">	  	Identifier for the item. </param>
        /// <param name="key">	  	  	The key. </param>
        /// <param name="value"> 	  	The value. </param>
        /// <param name="persistent"> 	true to make the data persistent. </param>
        public bool SetItemData(DispatcherItemTypes item, string itemId, string key, object value, bool persistent)
        {
            return this.m_Dispatcher.SetItemData(item, itemId, key, value, persistent);
        }

        /// <summary>	Set the item data. </summary>
        ///
        /// <param name="item">	  	The item. </param>
        /// <param name="itemId"> 	Identifier for the item. </param>
        /// <param name="keys">	  	The keys. </param>
        /// <param name="values"> 	The values. </param>
        public bool SetItemData(DispatcherItemTypes item, string itemId, string[] keys, object[] values)
        {
            return this.m_Dispatcher.SetItemData(item, itemId, keys, values);
        }

        /// <summary>	Set the item data. </summary>
        ///
        /// <param name="item">  	  	The item. </param>
        /// <param name="itemId">	  	Identifier for the item. </param>
        /// <param name="keys">	  	  	The keys. </param>
        /// <param name="values"> 	  	The values. </param>
        /// <param name="persistent"> 	true to make the data persistent. </param>
        public bool SetItemData(DispatcherItemTypes item, string itemId, string[] keys, object[] values, bool persistent)
        {
            // The keys and values arrays are passed as they are. Pairing them and checking their
            // lengths is left to the dispatcher.
            return this.m_Dispatcher.SetItemData(item, itemId, keys, values, persistent);
        }

        /// <summary>	Executes the trigger item operation. </summary>
        ///
        /// <param name="item">		   	The item. </param>
        /// <param name="itemId">	   	Identifier for the item. </param>
        /// <param name="triggerId">   	Identifier for the trigger. </param>
        /// <param name="parameters">  	Options for controlling the operation. </param>
        public bool TriggerItem(DispatcherItemTypes item, string itemId, string triggerId, object parameters)
        {
            return this.m_Dispatcher.TriggerItem(item, itemId, triggerId, parameters);
        }

        /// <summary>	Executes the trigger item operation with several parameters, handed on as one object
        /// array, or with none (null parameters). </summary>
        public bool TriggerItem(DispatcherItemTypes item, string itemId, string triggerId, params object[] parameters)
        {
            // Extra arguments travel as one object[]; no arguments, or a null array, become null.
            // For example, TriggerItem(t, "A", "go", 1, 2) sends object[] { 1, 2 }. A single
            // non-array argument binds to the object overload above instead.
            return this.m_Dispatcher.TriggerItem(item, itemId, triggerId, parameters == null || parameters.Length == 0 ? null : (object)parameters);
        }

        /// <summary>	Execute the item operation. </summary>
        ///
        /// <param name="item">		   	The item. </param>
        /// <param name="itemId">	   	Identifier for the item. </param>
        /// <param name="triggerId">   	Identifier for the trigger. </param>
        /// <param name="parameters">  	Options for controlling the operation. </param>
        public object ExecuteItem(DispatcherItemTypes item, string itemId, string triggerId, object parameters)
        {
            // The dispatcher's result is returned as is, and null is a possible value.
            return this.m_Dispatcher.ExecuteItem(item, itemId, triggerId, parameters);
        }

        /// <summary>	Locks the item. </summary>
        ///
        /// <param name="item">	  	The item. </param>
        /// <param name="itemId"> 	Identifier for the item. </param>
        public bool LockItem(DispatcherItemTypes item, string itemId)
        {
            return this.m_Dispatcher.LockItem(item, itemId);
        }

        /// <summary>	Unlocks the item. </summary>
        ///
        /// <param name="item">	  	The item. </param>
        /// <param name="itemId"> 	Identifier for the item. </param>
        public bool UnlockItem(DispatcherItemTypes item, string itemId)
        {
            // Both LockItem and UnlockItem return whatever the dispatcher reports, with no local
            // record of lock state.
            return this.m_Dispatcher.UnlockItem(item, itemId);
        }

        /// <summary>	Get the item data. </summary>
        ///
        /// <param name="item">	  	The item. </param>
        /// <param name="itemId"> 	Identifier for the item. </param>
        /// <param name="key">	  	The key. </param>
        ///
        /// <returns>	The item data. </returns>
        public object GetItemData(DispatcherItemTypes item, string itemId, string key)
        {
            return this.m_Dispatcher.GetItemData(item, itemId, key);
        }

        /// <summary>	List the item data. </summary>
        ///
        /// <param name="item">  	The item. </param>
        /// <param name="itemId">	Identifier for the item. </param>
        public IDispatcherData[] ListItemData(DispatcherItemTypes item, string itemId)
        {
            return this.m_Dispatcher.ListItemData(item, itemId);
        }

        /// <summary>	Get the item data. </summary>
        ///
        /// <param name="item">  	The item. </param>
        /// <param name="itemId">	Identifier for the item. </param>
        /// <param name="keys">	 	The keys. </param>
        public object[] GetItemData(DispatcherItemTypes item, string itemId, params string[] keys)
        {
            // A call with exactly one string key binds to the single-key overload above, which
            // returns an object rather than an array.
            return this.m_Dispatcher.GetItemData(item, itemId, keys);
        }

        public IDispatcherBatch BeginBatch()
        {
            // The batch object comes straight from the dispatcher. This client keeps no reference
            // to it.
            return this.m_Dispatcher.BeginBatch();
        }

        #endregion IDispatcher Members

        #region IDispatchFileSync Members

        /// <summary>	Load a dynamic assembly. </summary>
        ///
        /// <param name="fullName">	Full path and name of the file. </param>
        ///
        /// <returns>	True if it succeeds, false if it fails. </returns>
        public bool LoadDynamicAssembly(string fullName)
        {
            // fullName is passed unchanged, and the dispatcher's success flag is returned.
            return this.m_Dispatcher.LoadDynamicAssembly(fullName);
        }
        #endregion
    }
}
