using System;
using System.Collections.Generic;
using PerformanceCounter = ZalriRex.Tools.Diagnostics.PerformanceCounter;

namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// A pool of reusable objects: Pop hands out a free one, or a new one when none is free; Push
    /// gives it back. The optional counters follow allocations, free items, pushes and pops.
    /// </summary>
    public class Pool<T> where T : class, new()
    {
        private readonly Stack<T> m_Free = new Stack<T>();

        public PerformanceCounter AllocatedItemsCounter { get; set; }
        public PerformanceCounter FreeItemsCounter { get; set; }
        public PerformanceCounter PushCounter { get; set; }
        public PerformanceCounter PopCounter { get; set; }

        public int Count
        {
            get { lock (m_Free) { return m_Free.Count; } }
        }

        public T Pop()
        {
            T item = null;
            lock (m_Free)
            {
                if (m_Free.Count > 0)
                {
                    item = m_Free.Pop();
                    Bump(FreeItemsCounter, -1);
                }
            }
            if (item == null)
            {
                item = new T();
                Bump(AllocatedItemsCounter, 1);
            }
            Bump(PopCounter, 1);
            return item;
        }

        public void Push(T item)
        {
            if (item == null) return;
            lock (m_Free)
            {
                m_Free.Push(item);
            }
            Bump(FreeItemsCounter, 1);
            Bump(PushCounter, 1);
        }

        private static void Bump(PerformanceCounter counter, long value)
        {
            if (counter != null) { try { counter.IncrementBy(value); } catch { } }
        }
    }
}
