using System;
using System.Collections.Generic;

namespace DalmeNix.Collections
{
    #region Cache


    /// <summary>
    /// Provides an in-memory cache backed by a SortedList
    /// </summary>
    public class Cache
    {
        #region // regions

        /// <summary>
        /// Represents an item in the cache
        /// </summary>
        protected class CacheItem
        {
            /// <summary>
            /// Identifier of the item
            /// </summary>
            public IComparable Key;
            /// <summary>
            /// Value stored in the cache
            /// </summary>
            public object Value;
            /// <summary>
            /// Collection of items that the item is dependent on
            /// </summary>
            public List<CacheItem> Dependencies;
            /// <summary>
            /// Length of time to wait in the cache before the value is timed out if the cache is not accessed
            /// </summary>
            public TimeSpan SlidingExpiration;
            /// <summary>
            /// Value indicating the length of time that the cache can exist before expiring
            /// </summary>
            public DateTime AbsoluteExpiration;
            /// <summary>
            /// Constructor for sliding expiration items
            /// </summary>
            /// <param name="key">Identifier of the item</param>
            /// <param name="value">Value stored in the cache</param>
            /// <param name="slidingExpiration">Length of time to wait in the cache before the value is timed out if the cache is not accessed</param>
            public CacheItem(IComparable key, object value, TimeSpan slidingExpiration)
            {
                Key = key;
                Value = value;
                SlidingExpiration = slidingExpiration;
                // The sliding period is stored as a deadline from creation, so a sliding item that
                // is never read expires like an absolute one.
                AbsoluteExpiration = DateTime.Now.Add(slidingExpiration);
            }
            /// <summary>
            /// Constructor for absolute expiration items
            /// </summary>
            /// <param name="key">Identifier of the item</param>
            /// <param name="value">Value stored in the cache</param>
            /// <param name="absoluteExpiration">Absolute time that the cache should exist</param>
            public CacheItem(IComparable key, object value, DateTime absoluteExpiration)
            {
                Key = key;
                Value = value;
                // A zero sliding period is the marker that this item never has its deadline
                // renewed on read.
                SlidingExpiration = new TimeSpan();
                AbsoluteExpiration = absoluteExpiration;
            }
            
        }

        #endregion

        // These values define the behavior of the cache
        private SortedList<IComparable, CacheItem> m_Cache = new SortedList<IComparable, CacheItem>();


        /// <summary>
        /// Default constructor
        /// </summary>
        public Cache()
        {
        }


        /// <summary>
        /// Constructor kept for compatibility
        /// </summary>
        /// <param name="noDefaultCleaningThread">Not used</param>
        public Cache(bool noDefaultCleaningThread)
        {
        }


        /// <summary>
        /// Add the specified cache item to the cache
        /// </summary>
        /// <param name="item">Cache item to add to the cache</param>
        /// <remarks>Replaces existing items if the ID already exists</remarks>
        protected void Add(CacheItem item)
        {
            // Remove takes the same lock again, which is allowed because Monitor locks are
            // re-entrant on one thread, so the check, removal and insert form one step.
            lock (this)
            {
                // Replace the item if it already exists
                if (m_Cache.ContainsKey(item.Key))
                    Remove(item.Key);

                // Add the item
                m_Cache.Add(item.Key, item);
            }
        }


        /// <summary>
        /// Add an object to the cache with a sliding expiration
        /// </summary>
        /// <param name="key">Identifier of the item</param>
        /// <param name="value">Value stored in the cache</param>
        /// <param name="slidingExpiration">Length of time to wait in the cache before the value is timed out if the cache is not accessed</param>
        public void Add(IComparable key, object value, TimeSpan slidingExpiration)
        {
            Add(new CacheItem(key, value, slidingExpiration));
        }


        /// <summary>
        /// Add an object to the cache that will be removed at the specific time
        /// </summary>
        /// <param name="key">Identifier of the item</param>
        /// <param name="value">Value stored in the cache</param>
        /// <param name="absoluteExpiration">Absolute time that the cache should exist</param>
        public void Add(IComparable key, object value, DateTime absoluteExpiration)
        {
            Add(new CacheItem(key, value, absoluteExpiration));
        }


        /// <summary>
        /// Remove the item with the specified key
        /// </summary>
        /// <param name="key">Identifier of the item to remove from the cache</param>
        /// <returns>Removed item</returns>
        public object Remove(IComparable key)
        {
            lock (this)
            {
                CacheItem item;
                // A missing key leaves item null, so removing an absent key returns null without
                // changing the list; a stored null value also returns null, so the result cannot
                // tell the two apart.
                m_Cache.TryGetValue(key, out item);
                if (item == null) return null;

                m_Cache.Remove(key);
                return item.Value;
            }
        }


        /// <summary>
        /// Indexer for the cache
        /// </summary>
        public object this[IComparable key]
        {
            get
            {
                lock (this)
                {
                    CacheItem item;
                    m_Cache.TryGetValue(key, out item);
                    // The time is read once so the expiry check and the renewed deadline use the
                    // same instant.
                    DateTime now = DateTime.Now;
                    if (item == null) return null;

                    // An entry is stale once its deadline equals or passes the read time, and it
                    // is dropped here so later reads and replacing adds skip it; entries never
                    // read are never removed, since nothing else purges them.
                    if (item.AbsoluteExpiration <= now)
                    {
                        Remove(key);
                        return null;
                    }

                    // If the value has a sliding expiration
                    if (item.SlidingExpiration != new TimeSpan())
                        // Reset the object's lifetime
                        item.AbsoluteExpiration = now.Add(item.SlidingExpiration);

                    // Return the item
                    return item.Value;
                }
            }
        }
    }
    #endregion
}
