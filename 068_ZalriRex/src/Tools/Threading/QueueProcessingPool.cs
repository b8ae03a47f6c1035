using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using ZalriRex.Tools.Diagnostics;
using PerformanceCounter = ZalriRex.Tools.Diagnostics.PerformanceCounter;

namespace ZalriRex.Tools.Threading
{
    /// <summary>
    /// A set of QueueProcessingThreads sharing one processor. An item goes to a free thread, or
    /// waits in the pool until one is free; items given the same sequence id run on the thread
    /// already handling that sequence, in the order they were queued. With ExecuteSynchronously
    /// the items run on the caller's thread instead, one at a time.
    /// </summary>
    public class QueueProcessingPool : IDisposable
    {
        private static ArrayList m_Pools = new ArrayList();

        private readonly List<QueueProcessingThread> m_Threads = new List<QueueProcessingThread>();
        private readonly List<QueueProcessingThread> m_Retiring = new List<QueueProcessingThread>();
        private readonly LinkedList<QueueProcessingWorkItem> m_Pending = new LinkedList<QueueProcessingWorkItem>();
        private readonly object m_SyncRoot = new object();
        private readonly WaitCallback m_Processor;
        private readonly ThreadPriority m_Priority;
        private String m_Name;
        private Int32 m_Created;
        private Int32 m_Synchronous;
        private Boolean m_ExecuteSynchronously;
        private Boolean m_Disposed;
        private PerformanceCounter m_QueueCounter;
        private PerformanceCounter m_ProcessingCounter;
        private PerformanceCounter m_ThreadsCounter;

        public QueueProcessingPool(Int32 ThreadCount, WaitCallback Processor, String Name, ThreadPriority Priority)
        {
            m_Processor = Processor;
            m_Name = Name;
            m_Priority = Priority;
            this.ThreadCount = ThreadCount < 1 ? 1 : ThreadCount;
            lock (m_Pools) { m_Pools.Add(this); }
            AppDomainMonitor.HasProcessingThreads = true;
        }

        public String Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        /// <summary>
        /// Items waiting or running, in the pool and in its threads.
        /// </summary>
        public Int32 Count
        {
            get
            {
                lock (m_SyncRoot)
                {
                    Int32 count = m_Pending.Count + m_Synchronous;
                    foreach (QueueProcessingThread t in m_Threads) { count += t.Count; }
                    foreach (QueueProcessingThread t in m_Retiring) { count += t.Count; }
                    return count;
                }
            }
        }

        public Int32 ThreadCount
        {
            get { lock (m_SyncRoot) { return m_Threads.Count; } }
            set
            {
                lock (m_SyncRoot)
                {
                    if (m_Disposed) { throw new ObjectDisposedException(m_Name); }
                    while (m_Threads.Count < value)
                    {
                        QueueProcessingThread t = new QueueProcessingThread(this, m_Processor, m_Name + " #" + (m_Created++), m_Priority);
                        if (m_ProcessingCounter != null) { t.ProcessingCounter = m_ProcessingCounter; }
                        m_Threads.Add(t.Start());
                        DispatchPending(t);
                    }
                    // Surplus threads leave the pool at once and stop when their queue is empty.
                    while (m_Threads.Count > value && value > 0)
                    {
                        QueueProcessingThread t = m_Threads[m_Threads.Count - 1];
                        m_Threads.RemoveAt(m_Threads.Count - 1);
                        if (t.Count == 0) { t.BeginStop(); } else { m_Retiring.Add(t); }
                    }
                    if (m_ThreadsCounter != null) { try { m_ThreadsCounter.RawValue = m_Threads.Count; } catch { } }
                }
            }
        }

        public Boolean ExecuteSynchronously
        {
            get { return m_ExecuteSynchronously; }
            set { m_ExecuteSynchronously = value; }
        }

        public PerformanceCounter QueueCounter
        {
            get { return m_QueueCounter; }
            set
            {
                lock (m_SyncRoot)
                {
                    m_QueueCounter = value;
                    if (m_QueueCounter != null) { try { m_QueueCounter.RawValue = m_Pending.Count; } catch { } }
                }
            }
        }

        public PerformanceCounter ProcessingCounter
        {
            get { return m_ProcessingCounter; }
            set
            {
                lock (m_SyncRoot)
                {
                    m_ProcessingCounter = value;
                    foreach (QueueProcessingThread t in m_Threads) { t.ProcessingCounter = value; }
                }
            }
        }

        public PerformanceCounter ThreadsCounter
        {
            get { return m_ThreadsCounter; }
            set
            {
                lock (m_SyncRoot)
                {
                    m_ThreadsCounter = value;
                    if (m_ThreadsCounter != null) { try { m_ThreadsCounter.RawValue = m_Threads.Count; } catch { } }
                }
            }
        }

        public void Enqueue(Object WorkItem)
        {
            Enqueue(WorkItem, null, null);
        }

        public void Enqueue(Object WorkItem, WaitCallback Processor)
        {
            Enqueue(WorkItem, null, Processor);
        }

        public void Enqueue(Object WorkItem, Object SequenceID)
        {
            Enqueue(WorkItem, SequenceID, null);
        }

        public void Enqueue(Object WorkItem, Object SequenceID, WaitCallback Processor)
        {
            if (m_Disposed) { throw new ObjectDisposedException(m_Name); }
            QueueProcessingWorkItem item;
            item.WorkItem = WorkItem;
            item.SequenceID = SequenceID;
            item.Processor = Processor ?? m_Processor;
            item.ProcessMinTime = DateTime.MinValue;
            if (m_ExecuteSynchronously)
            {
                Interlocked.Increment(ref m_Synchronous);
                try
                {
                    lock (m_Processor ?? (object)m_SyncRoot)
                    {
                        try { item.Processor.Invoke(item.WorkItem); }
                        catch (Exception e) { System.Diagnostics.Trace.WriteLine(e.Message, m_Name); }
                    }
                    if (m_ProcessingCounter != null) { try { m_ProcessingCounter.Increment(); } catch { } }
                }
                finally { Interlocked.Decrement(ref m_Synchronous); }
                return;
            }
            lock (m_SyncRoot)
            {
                QueueProcessingThread target = null;
                if (SequenceID != null)
                {
                    foreach (QueueProcessingThread t in m_Threads)
                    {
                        if (SequenceID.Equals(t.SequenceID)) { target = t; break; }
                    }
                    // A sequence already waiting in the pool keeps waiting behind its earlier items.
                    if (target == null)
                    {
                        foreach (QueueProcessingWorkItem p in m_Pending)
                        {
                            if (SequenceID.Equals(p.SequenceID)) { m_Pending.AddLast(item); CountQueued(); return; }
                        }
                    }
                }
                if (target == null)
                {
                    foreach (QueueProcessingThread t in m_Threads)
                    {
                        if (t.SequenceID == null && t.Count == 0) { target = t; break; }
                    }
                }
                if (target == null) { m_Pending.AddLast(item); CountQueued(); return; }
                target.SequenceID = SequenceID;
                target.EnqueueFromPool(item);
            }
        }

        private void CountQueued()
        {
            if (m_QueueCounter != null) { try { m_QueueCounter.Increment(); } catch { } }
        }

        /// <summary>
        /// Hands the first waiting item, and every waiting item of its sequence, to a free thread.
        /// Called with m_SyncRoot held.
        /// </summary>
        private void DispatchPending(QueueProcessingThread thread)
        {
            if (m_Pending.Count == 0) { return; }
            QueueProcessingWorkItem first = m_Pending.First.Value;
            m_Pending.RemoveFirst();
            thread.SequenceID = first.SequenceID;
            thread.EnqueueFromPool(first);
            Int32 moved = 1;
            if (first.SequenceID != null)
            {
                LinkedListNode<QueueProcessingWorkItem> node = m_Pending.First;
                while (node != null)
                {
                    LinkedListNode<QueueProcessingWorkItem> next = node.Next;
                    if (first.SequenceID.Equals(node.Value.SequenceID))
                    {
                        thread.EnqueueFromPool(node.Value);
                        m_Pending.Remove(node);
                        moved++;
                    }
                    node = next;
                }
            }
            if (m_QueueCounter != null) { try { m_QueueCounter.IncrementBy(-moved); } catch { } }
        }

        internal void MemberThreadExecutedOne(QueueProcessingThread Thread)
        {
        }

        internal void MemberThreadFree(QueueProcessingThread Thread)
        {
            lock (m_SyncRoot)
            {
                if (Thread.Count > 0) { return; }
                Thread.SequenceID = null;
                if (m_Retiring.Remove(Thread)) { Thread.BeginStop(); return; }
                if (m_Threads.Contains(Thread)) { DispatchPending(Thread); }
            }
        }

        private void BeginStop()
        {
            lock (m_SyncRoot)
            {
                m_Disposed = true;
                foreach (QueueProcessingThread t in m_Threads) { t.BeginStop(); }
                foreach (QueueProcessingThread t in m_Retiring) { t.BeginStop(); }
            }
        }

        private void EndStop(Int32 TimeOut)
        {
            QueueProcessingThread[] threads;
            lock (m_SyncRoot)
            {
                m_Threads.AddRange(m_Retiring);
                m_Retiring.Clear();
                threads = m_Threads.ToArray();
                m_Threads.Clear();
                m_Pending.Clear();
            }
            foreach (QueueProcessingThread t in threads) { try { t.EndStop(TimeOut); } catch { } }
            lock (m_Pools) { m_Pools.Remove(this); }
        }

        public void Stop()
        {
            BeginStop();
            EndStop(10000);
        }

        public void Dispose()
        {
            Stop();
        }

        internal static void BeginStopAll()
        {
            foreach (QueueProcessingPool pool in Registered()) { try { pool.BeginStop(); } catch { } }
        }

        internal static void EndStopAll(Int32 TimeOut)
        {
            DateTime maxTime = DateTime.UtcNow.AddMilliseconds(TimeOut);
            foreach (QueueProcessingPool pool in Registered())
            {
                Int32 remaining = (Int32)Math.Max(0, maxTime.Subtract(DateTime.UtcNow).TotalMilliseconds);
                try { pool.EndStop(remaining); } catch { }
            }
        }

        private static QueueProcessingPool[] Registered()
        {
            lock (m_Pools) { return (QueueProcessingPool[])m_Pools.ToArray(typeof(QueueProcessingPool)); }
        }
    }
}
