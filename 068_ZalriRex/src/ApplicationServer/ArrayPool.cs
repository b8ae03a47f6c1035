/*
 * Keeps a shared stack of reusable arrays that all have one fixed length, so callers can Pop an
 * array, use it and Push it back instead of allocating each time. Pop hands out a stacked array
 * when there is one and otherwise allocates a new one. Both methods take the stack's lock only
 * around the stack call itself. Four optional counters track free, allocated, pushed and popped
 * arrays. Each counter is updated outside the lock, and any exception a counter throws is
 * swallowed.
 */
using System.Collections.Generic;
using ZalriRex.Tools.Diagnostics;

namespace ZalriRex.ApplicationServer
{
    public class ArrayPool<T> where T : struct
    {
        /// <summary>
        /// Length of every array the pool allocates, fixed at construction.
        /// </summary>
        private int m_ArraySize;
        /// <summary>
        /// The stack is also the lock object and is exposed as SyncRoot, so outside code that locks
        /// SyncRoot blocks Push and Pop.
        /// </summary>
        private Stack<T[]> m_Stack;

        public PerformanceCounter m_FreeItemsCounter;
        public PerformanceCounter m_AllocatedItemsCounter;
        public PerformanceCounter m_PushCounter;
        public PerformanceCounter m_PopCounter;

        public ArrayPool(int arraySize)
        {
            m_ArraySize = arraySize;
            m_Stack = new Stack<T[]>();
        }

        /// <summary>
        /// Pre-fills the stack so the first initialCapacity Pops allocate nothing; for example,
        /// (1024, 8) creates eight 1024-element arrays up front. A negative initialCapacity makes
        /// the Stack constructor throw.
        /// </summary>
        public ArrayPool(int arraySize, int initialCapacity)
        {
            m_ArraySize = arraySize;
            m_Stack = new Stack<T[]>(initialCapacity);

            // Prepopulate the stack
            for (int i = 0; i < initialCapacity; ++i)
            {
                m_Stack.Push(new T[m_ArraySize]);
            }
        }

        public int ArraySize
        {
            get
            {
                return m_ArraySize;
            }
        }

        public object SyncRoot
        {
            get
            {
                return m_Stack;
            }
        }

        public PerformanceCounter FreeItemsCounter
        {
            get { return m_FreeItemsCounter; }
            set
            {
                m_FreeItemsCounter = value;

                // Assigning a counter seeds it under the lock with the current stack count, so
                // later Increment and Decrement calls start from the real number.
                if (m_FreeItemsCounter != null)
                {
                    try
                    {
                        lock (m_Stack)
                        {
                            m_FreeItemsCounter.RawValue = m_Stack.Count;
                        }
                    }
                    catch { }
                }
            }
        }

        public PerformanceCounter AllocatedItemsCounter
        {
            get { return m_AllocatedItemsCounter; }
            set
            {
                m_AllocatedItemsCounter = value;

                if (m_AllocatedItemsCounter != null)
                {
                    try
                    {
                        lock (m_Stack)
                        {
                            m_AllocatedItemsCounter.RawValue = m_Stack.Count;
                        }
                    }
                    catch { }
                }
            }
        }

        public PerformanceCounter PushCounter
        {
            get { return m_PushCounter; }
            set { m_PushCounter = value; }
        }

        public PerformanceCounter PopCounter
        {
            get { return m_PopCounter; }
            set { m_PopCounter = value; }
        }

        /// <summary>
        /// Push accepts any array without checking its length, and Pop later hands it out as it is.
        /// A null pushed here is later popped as null, which Pop treats like an empty stack and
        /// replaces with a new array.
        /// </summary>
        public void Push(T[] item)
        {
            if (m_FreeItemsCounter != null)
            {
                try
                {
                    m_FreeItemsCounter.Increment();
                }
                catch { }
            }

            if (m_PushCounter != null)
            {
                try
                {
                    m_PushCounter.Increment();
                }
                catch { }
            }

            lock (m_Stack)
            {
                m_Stack.Push(item);
            }
        }

        public T[] Pop()
        {
            T[] item = null;

            if (m_PopCounter != null)
            {
                try
                {
                    m_PopCounter.Increment();
                }
                catch { }
            }

            lock (m_Stack)
            {
                // If there are any items, we grab one
                if (m_Stack.Count > 0)
                {
                    item = m_Stack.Pop();
                }
            }

            // New instance required
            if (item == null)
            {
                // Reached when the stack was empty or held a null. The new array joins the stack
                // only if the caller pushes it later.
                item = new T[m_ArraySize];
                if (m_AllocatedItemsCounter != null)
                {
                    try
                    {
                        m_AllocatedItemsCounter.Increment();
                    }
                    catch { }
                }
            }
            else
            {
                // A reused array leaves the free set, so the free counter drops by one, matching
                // the increment made in Push.
                if (m_FreeItemsCounter != null)
                {
                    try
                    {
                        m_FreeItemsCounter.Decrement();
                    }
                    catch { }
                }
            }

            return item;
        }
    }
}
