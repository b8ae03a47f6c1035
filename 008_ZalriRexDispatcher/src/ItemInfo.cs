using System;
using System.Collections.Generic;
using System.Threading;

namespace ZalriRex.Dispatcher
{
    /// <summary>
    /// Value container w/ opaque flag
    /// </summary>
    internal class ValueInfo
    {
        public bool IsOpaque;
        public object Value;

        public ValueInfo(bool isOpaque, object value)
        {
            IsOpaque = isOpaque;
            Value = value;
        }
    }

	/// <summary>
	/// One shared item and its keyed values. Values are kept sorted by key, so ListData always
	/// returns them in key order.
	/// </summary>
	internal class ItemInfo
	{
        private bool m_Persistent;
        private bool m_Deleted;
        private int m_LockCount;

        private SortedDictionary<string, ValueInfo> m_Values;
        private DateTime m_LockTime;

        public string ItemId;
        public DispatcherItemTypes Item;
        public EventSink OwnerSink;

        public ItemInfo(DispatcherItemTypes item, string itemId, EventSink ownerSink)
		{
            ItemId = itemId;
            Item = item;
            OwnerSink = ownerSink;

            m_Values = new SortedDictionary<string,ValueInfo>();
            m_LockTime = DateTime.Now;
        }

        public ItemInfo(DispatcherItemTypes item, string itemId, EventSink ownerSink, bool persistent) : this(item, itemId, ownerSink)
        {
            this.m_Persistent = persistent;
        }

        #region *** Idle and Lock Control Functions ***
        /// <summary>
        /// Lock the item.
        /// </summary>
        /// <returns>New lock count.</returns>
        public int Lock()
        {
            // Touching the item restarts the idle clock, so an item is timed from its last lock or
            // unlock, not from when it was deleted.
            this.m_LockTime = DateTime.Now;
            // Interlocked keeps the count exact when several threads lock at once; the time stamp
            // beside it is not guarded the same way.
            return Interlocked.Increment(ref this.m_LockCount);
        }

        /// <summary>
        /// Unlock the item.
        /// </summary>
        /// <returns>New lock count.</returns>
        public int Unlock()
        {
            this.m_LockTime = DateTime.Now;
            // Nothing stops the count going below zero; OutOfTime treats only exactly zero as
            // unlocked.
            return Interlocked.Decrement(ref this.m_LockCount);
        }

        /// <summary>
        /// Status of being deleted.
        /// </summary>
        public bool Deleted
        {
            get
            {
                return m_Deleted;
            }
            set
            {
                if (value)
                {
                    // Deleting twice changes nothing, so a repeated delete does not restart the
                    // idle clock.
                    if (this.m_Deleted != true)
                    {
                        this.m_Deleted = true;
                        // The persistent flag stays: the dispatcher's RemoveItem notification
                        // deletes a persistent item from the repository, then clears it so that
                        // the item can expire.
                        // When locks are still held, the clock is restarted instead by the final
                        // Unlock.
                        if (this.m_LockCount == 0)  // not locked, start idle timer
                        {
                            this.m_LockTime = DateTime.Now;
                        }
                    }
                }
                else
                {
                    this.m_Deleted = false;
                    // Undeleting the item stops expiry, because OutOfTime only counts deleted
                    // items.
                    this.m_LockTime = DateTime.Now;  // ready to be locked again, start clock
                }
            }
        }

        /// <summary>
        /// Status of if-persistent.
        /// </summary>
        public bool Persistent
        {
            get
            {
                return m_Persistent;
            }
            set
            {
                m_Persistent = value;
            }
        }

        /// <summary>
        /// Status of lock count.
        /// </summary>
        public int LockCount
        {
            get
            {
                return m_LockCount;
            }
        }

        /// <summary>
        /// Status of time being deleted while not locked.
        /// </summary>
        public bool OutOfTime
        {
            // True only for a non-persistent, deleted, unlocked item idle more than 60 seconds.
            // For example, deleted at 10:00:00 and unlocked at 10:00:30 gives true after 10:01:30.
            get
            {
                if (m_Persistent) { return false; }
                if (m_Deleted && (m_LockCount == 0))
                {
                    // Local time is used on both sides, so a clock change or a daylight-saving
                    // shift moves the expiry.
                    return (DateTime.Now.Subtract(m_LockTime)).TotalSeconds > 60d;
                }
                return false;
            }
        }
        #endregion

        #region *** Data Access Functions ***
        /// <summary>
        /// Replace or Add a new data element, replacing any existing element of the same name.
        /// </summary>
        /// <param name="dataKey">key</param>
        /// <param name="dataValue">value</param>
        public void SetData(string dataKey, object dataValue)
        {
            lock (m_Values)
            {
                // Remove then Add replaces the entry, including its opaque flag, so a plain value
                // can overwrite an opaque one of the same key.
                if (m_Values.ContainsKey(dataKey)) m_Values.Remove(dataKey);

                m_Values.Add(dataKey, new ValueInfo(false, dataValue));
            }
        }

        /// <summary>
        /// Replace or Add a new data element only if it doesn't exist.
        /// </summary>
        /// <param name="dataKey">key</param>
        /// <param name="dataValue">value</param>
        public void AddData(string dataKey, object dataValue)
        {
            lock (m_Values)
            {
                // An existing entry, opaque or not, is left as it is.
                if (!m_Values.ContainsKey(dataKey))
                {
                    m_Values.Add(dataKey, new ValueInfo(false, dataValue));
                }
            }
        }

        /// <summary>
        /// Replace or Add a new opaque data element, replacing any existing element of the same name.
        /// </summary>
        /// <param name="dataKey">key</param>
        /// <param name="dataValue">value</param>
        public void SetOpaqueData(string dataKey, byte[] dataValue)
        {
            lock (m_Values)
            {
                if (m_Values.ContainsKey(dataKey)) m_Values.Remove(dataKey);

                m_Values.Add(dataKey, new ValueInfo(true, dataValue));
            }
        }

        /// <summary>
        /// Try to get the value of an element by key, only non-opaque data.
        /// </summary>
        /// <param name="dataKey">element key</param>
        /// <param name="dataValue">element value</param>
        /// <returns>success</returns>
        public bool GetData(string dataKey, out object dataValue)
        {
            lock (m_Values)
            {
                ValueInfo valueInfo = null;
                if (m_Values.TryGetValue(dataKey, out valueInfo))
                {
                    if (valueInfo.IsOpaque)
                    {
                        dataValue = null;
                        return false;
                    }

                    dataValue = valueInfo.Value;
                    return true;
                }

                dataValue = null;
                return false;
            }
        }

        /// <summary>
        /// Try to get the opaque value of an element by key, only opaque data.
        /// </summary>
        /// <param name="dataKey">element key</param>
        /// <param name="dataValue">element value</param>
        /// <returns>success</returns>
        public bool GetOpaqueData(string dataKey, out byte[] dataValue)
        {
            lock (m_Values)
            {
                ValueInfo valueInfo = null;
                if (m_Values.TryGetValue(dataKey, out valueInfo))
                {
                    if (!valueInfo.IsOpaque)
                    {
                        dataValue = null;
                        return false;
                    }

                    // The cast holds because opaque entries are only created by SetOpaqueData with
                    // a byte array.
                    dataValue = (byte[])valueInfo.Value;
                    return true;
                }

                dataValue = null;
                return false;
            }
        }

        /// <summary>
        /// Get all the elements with key and value.
        /// </summary>
        /// <returns>array of all internal elements</returns>
        public IDispatcherData[] ListData()
        {
            lock (m_Values)
            {
                IDispatcherData[] results = new IDispatcherData[m_Values.Count];

                int intr = 0;
                foreach (KeyValuePair<string, ValueInfo> kvp in m_Values)
                {
                    // Opaque entries are listed too, with their raw byte array as the value.
                    results[intr++] = new BaseDispatcherData(Item, ItemId, kvp.Key, kvp.Value.Value);
                }

                return results;
            }
        }

        /// <summary>
        /// Get all the elements specified in the key array, value or null.
        /// </summary>
        /// <param name="keys">array of elements to query for</param>
        /// <returns>array of values or null</returns>
        public object[] ListData(string[] keys)
        {
            lock (m_Values)
            {
                // The result has one slot per requested key, in the same order; an unknown key
                // gives null, as does a stored null, and opaque values are returned as well.
                object[] results = new Object[keys.Length];

                for (int intr=0; intr<keys.Length; intr++)
                {
                    ValueInfo valueInfo = null;
                    if (m_Values.TryGetValue(keys[intr], out valueInfo))
                    {
                        results[intr] = valueInfo.Value;
                    }
                    else
                    {
                        results[intr] = null;
                    }
                }

                return results;
            }
        }

        #endregion
    }
}
