/*
 * Keyed in-memory store whose entries expire either at a fixed time or after a period without
 * reads. Entries live in a SortedList ordered by their IComparable keys, and every access locks
 * the cache instance. Expired entries are removed only when a read finds them, and each read of a
 * sliding entry pushes its deadline forward.
 */
using System;
using System.Collections.Generic;

namespace ZalriRex.Tools.Collections
{
    public class Cache
    {
        static Cache()
        { }

        protected class CacheItem
        {
            public IComparable Key;
            public object Value;
            public List<CacheItem> Dependencies;
            public TimeSpan SlidingExpiration;
            public DateTime AbsoluteExpiration;

            /// <summary>
            /// A sliding entry starts with a deadline of now plus the window, so a zero window
            /// behaves as an absolute deadline at the moment of adding. Absolute entries get a zero
            /// window, which the indexer reads as never extending.
            /// </summary>
            public CacheItem(IComparable key, object value, TimeSpan slidingExpiration)
            {
                Key = key;
                Value = value;
                SlidingExpiration = slidingExpiration;
                AbsoluteExpiration = DateTime.Now.Add(slidingExpiration);
            }

            public CacheItem(IComparable key, object value, DateTime absoluteExpiration)
            {
                Key = key;
                Value = value;
                SlidingExpiration = TimeSpan.Zero;
                AbsoluteExpiration = absoluteExpiration;
            }
        }

        /// <summary>
        /// Keys must be non-null and comparable with each other, because SortedList orders them on
        /// insert and lookup.
        /// </summary>
        private SortedList<IComparable, CacheItem> m_Cache = new SortedList<IComparable, CacheItem>();

        public Cache()
        {
        }

        public Cache(bool noDefaultCleaningThread)
        {
        }

        /// <summary>
        /// An entry with the same key is replaced, taking the new value and expiry.
        /// </summary>
        protected void Add(CacheItem item)
        {
            lock (this)
            {
                if (m_Cache.ContainsKey(item.Key))
                {
                    Remove(item.Key);
                }
                m_Cache.Add(item.Key, item);
            }
        }

        public void Add(IComparable key, object value, TimeSpan slidingExpiration)
        {
            Add(new CacheItem(key, value, slidingExpiration));
        }

        public void Add(IComparable key, object value, DateTime absoluteExpiration)
        {
            Add(new CacheItem(key, value, absoluteExpiration));
        }

        /// <summary>
        /// Returns the removed value, or null when the key is absent, which reads the same as a
        /// stored null value.
        /// </summary>
        public object Remove(IComparable key)
        {
            lock (this)
            {
                CacheItem item;
                m_Cache.TryGetValue(key, out item);
                if (item == null)
                {
                    return null;
                }
                m_Cache.Remove(key);
                return item.Value;
            }
        }

        /// <summary>
        /// Returns null for a missing or expired key; an entry expires only once its deadline is
        /// strictly in the past. Reading a sliding entry resets its deadline: with a 5-minute
        /// window, a read at 10:03 moves it to 10:08. The lock is re-entrant, so the Remove call
        /// inside it does not block.
        /// </summary>
        public object this[IComparable key]
        {
            get
            {
                lock (this)
                {
                    CacheItem item;
                    m_Cache.TryGetValue(key, out item);
                    DateTime now = DateTime.Now;
                    if (item == null)
                    {
                        return null;
                    }
                    if (item.AbsoluteExpiration < now)
                    {
                        // Expired entry, remove it from cache and return null.
                        Remove(key);
                        return null;
                    }

                    // Only reset the expiration time if the sliding expiration is non-zero.
                    if (item.SlidingExpiration != TimeSpan.Zero)
                    {
                        item.AbsoluteExpiration = now.Add(item.SlidingExpiration);
                    }

                    return item.Value;
                }
            }
        }
    }
}
