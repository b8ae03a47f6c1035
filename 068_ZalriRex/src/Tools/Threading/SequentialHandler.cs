/*
 * Runs work items on a fixed set of background threads, running items that share a group id one at
 * a time and in enqueue order. Enqueue gives an item straight to an idle ThreadHelper or appends
 * it to a shared queue. When a worker finishes, it calls ProcessNextWork, which either hands it a
 * queued item whose group no other worker holds or marks it idle by clearing GroupId. One
 * ReaderWriterLockSlim guards the queue and the GroupId states. Each instance joins a static
 * registry, so BeginStopAll and EndStopAll can stop every handler in two phases under one
 * deadline.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Collections;
using ZalriRex.Tools.Diagnostics;

namespace ZalriRex.Tools.Threading {

    public class SequentialHandler : IDisposable {

        internal const int DefaultDisposeTimeout = 10000;

        /// <summary>
        /// Owns one background thread. GroupId is null while idle, string.Empty for ungrouped work
        /// and the group id otherwise; the handler reads it to find idle workers and busy groups.
        /// </summary>
        public class ThreadHelper : IDisposable {
            public string GroupId { get; set; }
            private Thread m_Thread;
            private volatile bool m_Run = true;
            private AutoResetEvent m_SomethingToDo = new AutoResetEvent(false);
            private object m_ToDo;
            private WaitCallback m_Processor;
            private WaitCallback m_DefaultProcessor;
            private SequentialHandler m_SequentialHandler;
            public ThreadHelper(SequentialHandler sequentalhandler, string name, WaitCallback processor, ThreadPriority priority) {
                m_SequentialHandler = sequentalhandler;
                m_DefaultProcessor = processor;
                m_Thread = new Thread(new ThreadStart(DoWork));
                m_Thread.Name = name;
                m_Thread.Priority = priority;
                m_Thread.IsBackground = true;
                m_Thread.Start();
            }
            /// <summary>
            /// Waits for a signal, runs the item with its own processor or the default one, then
            /// asks the handler for more. Processor exceptions are traced under the thread name and
            /// swallowed, so the worker survives and still calls ProcessNextWork.
            /// </summary>
            public void DoWork() {
                while (m_Run) {
                    if (m_SomethingToDo.WaitOne()) {
                        // BeginDispose clears m_Run before signalling, so a wake during shutdown
                        // exits without running work.
                        if (!m_Run) break;
                        if (GroupId != null) {
                            try {
                                if (m_Processor != null)
                                    m_Processor(m_ToDo);
                                else m_DefaultProcessor(m_ToDo);
                            } catch (Exception e) {
                                System.Diagnostics.Trace.WriteLine(e.Message, Thread.CurrentThread.Name);
                            }
                            m_SequentialHandler.ProcessNextWork(this); /* if it didn't find anything else to do, it unset groupId under the lock */
                        }
                    }
                }
            }
            internal bool IsEnding { get { return !m_Run; } }
            /// <summary>
            /// Fields are written before Set, so the worker sees the new item and GroupId when it
            /// wakes. When ProcessNextWork calls this on the worker's own helper, the event is left
            /// set and the next WaitOne returns at once.
            /// </summary>
            public void Handle(string groupId, object toDo, WaitCallback processor) {
                if (!m_Run) return;
                m_ToDo = toDo;
                GroupId = groupId;
                m_Processor = processor;
                try {
                    m_SomethingToDo.Set();
                } catch (ObjectDisposedException) { } // if the process is being aborted the m_SomethingToDo may have been released
            }
            /// <summary>
            /// First stop phase: clears the run flag and wakes the thread so it can leave its loop,
            /// without waiting for it.
            /// </summary>
            internal void BeginDispose() {
                m_Run = false;
                try {
                    m_SomethingToDo.Set();
                } catch { } // fail to release threads waiting on this.
            }
            /// <summary>
            /// Second phase: joins the thread for up to timeout ms, with negative values treated as
            /// 0. The event is disposed only after the thread has exited, so a running worker never
            /// waits on a disposed event. Returns false if the thread is still alive.
            /// </summary>
            internal bool EndDispose(int timeout) {
                bool stopped = false;
                try {
                    stopped = m_Thread == null || m_Thread.Join(timeout < 0 ? 0 : timeout);
                } catch { }
                if (!stopped) return false;
                try {
                    m_SomethingToDo.Dispose();
                } catch { }
                return true;
            }
            public void Dispose() {
                BeginDispose();
                EndDispose(DefaultDisposeTimeout);
            }
        }

        private ThreadHelper[] m_Threads;
        private PerformanceCounter m_ThreadsCounter;
        /// <summary>
        /// Assigning a counter stores the worker count in it at once; counter errors are ignored.
        /// </summary>
        public PerformanceCounter ThreadsCounter {
            get { return m_ThreadsCounter; }
            set {
                m_ThreadsCounter = value;
                if (m_ThreadsCounter != null) {
                    try {
                        m_ThreadsCounter.RawValue = m_Threads.Length;
                    } catch { }
                }
            }
        }

        private PerformanceCounter m_QueueCounter;
        /// <summary>
        /// Initialises the counter to the current queue length, read under the read lock so writers
        /// cannot change the list meanwhile.
        /// </summary>
        public PerformanceCounter QueueCounter {
            get { return m_QueueCounter; }
            set {
                m_ReaderWriterLock.EnterReadLock();
                try {
                    m_QueueCounter = value;
                    if (m_QueueCounter != null) {
                        try {
                            m_QueueCounter.RawValue = m_ToDo.Count;
                        } catch { }
                    }
                } finally {
                    m_ReaderWriterLock.ExitReadLock();
                }
            }
        }
        private PerformanceCounter m_ProcessingCounter;
        public PerformanceCounter ProcessingCounter {
            get { return m_ProcessingCounter; }
            set {
                m_ProcessingCounter = value;
            }
        }

        /// <summary>
        /// Milliseconds that Dispose allows all workers together to stop.
        /// </summary>
        private int m_DisposeTimeout = DefaultDisposeTimeout;
        public int DisposeTimeout { 
            get { return m_DisposeTimeout; }
            set { m_DisposeTimeout = value; }
        }

        private static ArrayList m_Handlers = new ArrayList();

        private ReaderWriterLockSlim m_ReaderWriterLock = new ReaderWriterLockSlim();
        private List<Tuple<string, object, WaitCallback>> m_ToDo = new List<Tuple<string, object, WaitCallback>>();
        /// <summary>
        /// Only this many entries at the front of the queue are examined each time a worker looks
        /// for more work.
        /// </summary>
        private int m_MaxScanDepth = 50;
        /// <summary>
        /// Workers are named from name plus an index, for example "Io #0" and "Io #1" for name "Io"
        /// and two threads. With threadCount 0, every item stays queued.
        /// </summary>
        public SequentialHandler(int threadCount, string name, WaitCallback processor, ThreadPriority priority = ThreadPriority.Normal) {
            m_Threads = new ThreadHelper[threadCount];
            for (int i = 0; i < threadCount; i++) {
                m_Threads[i] = new ThreadHelper(this, name + " #" + i, processor, priority);
            }
            lock (m_Handlers)
                m_Handlers.Add(this);
            AppDomainMonitor.HasSequentialHandlers = true;
        }


        internal static void BeginStopAll() {
            foreach (SequentialHandler handler in Registered())
                try {
                    handler.BeginStop();
                } catch { }
        }
        /// <summary>
        /// All handlers share one deadline. With TimeOut 3000, if the first handler's joins take
        /// 2000 ms, the next handler gets about 1000 ms and later ones get 0.
        /// </summary>
        internal static void EndStopAll(int TimeOut) {
            DateTime maxTimeout = DateTime.Now.AddMilliseconds(TimeOut);
            foreach (SequentialHandler handle in Registered())
                try {
                    handle.EndStop(maxTimeout);
                } catch { }
        }
        private static SequentialHandler[] Registered() {
            lock (m_Handlers)
                return (SequentialHandler[])m_Handlers.ToArray(typeof(SequentialHandler));
        }


        /// <summary>
        /// Milliseconds left until MaxTime, or 0 once it has passed.
        /// </summary>
        private static int Remaining(DateTime MaxTime) {
            double r = MaxTime.Subtract(DateTime.Now).TotalMilliseconds;
            if (!(r > 0))
                return 0;
            return (int)r;
        }

        /// <summary>
        /// Takes the write lock so that no Enqueue or ProcessNextWork is part-way through while
        /// workers are flagged to stop. If the lock has already been disposed by Dispose, nothing
        /// is done.
        /// </summary>
        private void BeginStop() {
            try {
                m_ReaderWriterLock.EnterWriteLock();
            } catch (ObjectDisposedException) {
                // you're on your own
                return;
            }
            try {
                foreach (ThreadHelper th in m_Threads) {
                    th.BeginDispose();
                }
            } finally {
                m_ReaderWriterLock.ExitWriteLock();
            }
        }
        /// <summary>
        /// True only if every worker stopped before MaxTime.
        /// </summary>
        private bool EndStop(DateTime MaxTime) {
            bool endWell = true;
            foreach (ThreadHelper th in m_Threads) {
                if (!th.EndDispose(Remaining(MaxTime)))
                    endWell = false;
            }
            return endWell;
        }

        #region " Enqueue "

        public void Enqueue(object obj, string groupId) {
            Enqueue(obj, groupId, null);
        }

        /// <summary>
        /// A null group is treated as ungrouped. If any worker already holds this group, the item
        /// is queued, which keeps the group on one thread at a time. Otherwise the first idle
        /// worker gets the item, or it is queued when no worker is idle. Example: with one worker
        /// on "a" and one idle, an item for "a" is queued and an item for "b" goes to the idle
        /// worker.
        /// </summary>
        public void Enqueue(object obj, string groupId, WaitCallback processor) {
            if (groupId == null) { Enqueue(obj, processor); return; }
            bool queued = false;
            ThreadHelper available = null;
            m_ReaderWriterLock.EnterUpgradeableReadLock();
            try {
                foreach (ThreadHelper th in m_Threads) {
                    if (available == null && th.GroupId == null)
                        available = th;
                    if (groupId.Equals(th.GroupId)) {
                        m_ReaderWriterLock.EnterWriteLock();
                        try {
                            queued = true;
                            m_ToDo.Add(new Tuple<string, object, WaitCallback>(groupId, obj, processor));
                        } finally {
                            m_ReaderWriterLock.ExitWriteLock();
                        }
                        break;
                    }
                }
                if (!queued) {
                    m_ReaderWriterLock.EnterWriteLock();
                    try {
                        if (available != null)
                            available.Handle(groupId, obj, processor);
                        else {
                            queued = true;
                            m_ToDo.Add(new Tuple<string, object, WaitCallback>(groupId, obj, processor));
                        }
                    } finally {
                        m_ReaderWriterLock.ExitWriteLock();
                    }
                }
            } finally {
                m_ReaderWriterLock.ExitUpgradeableReadLock();
            }
            // Queued items count on the queue counter, and items handed straight to a worker count
            // on the processing counter; counter failures are ignored.
            try {
                if (queued) {
                    if (m_QueueCounter != null)
                        m_QueueCounter.Increment();
                } else {
                    if (m_ProcessingCounter != null)
                        m_ProcessingCounter.Increment();
                }
            } catch { }
        }
        /// <summary>
        /// Ungrouped items are tagged string.Empty, which ProcessNextWork does not count as a busy
        /// group, so any number of them can run in parallel.
        /// </summary>
        public void Enqueue(object obj, WaitCallback processor) {
            bool handled = false;
            m_ReaderWriterLock.EnterUpgradeableReadLock();
            try {
                foreach (ThreadHelper th in m_Threads) {
                    if (th.GroupId == null) {
                        m_ReaderWriterLock.EnterWriteLock();
                        try {
                            handled = true;
                            th.Handle(string.Empty, obj, processor);
                        } finally {
                            m_ReaderWriterLock.ExitWriteLock();
                        }
                        break;
                    }
                }
                if (!handled) m_ToDo.Add(new Tuple<string, object, WaitCallback>(string.Empty, obj, processor));
            } finally {
                m_ReaderWriterLock.ExitUpgradeableReadLock();
            }
            try {
                if (handled) {
                    if (m_ProcessingCounter != null)
                        m_ProcessingCounter.Increment();
                } else if (m_QueueCounter != null)
                    m_QueueCounter.Increment();
            } catch { }
        }
        public void Enqueue(object obj) {
            Enqueue(obj, (WaitCallback)null);
        }

        #endregion

        /// <summary>
        /// Gathers the non-empty groups held by the other workers and takes the first of the first
        /// m_MaxScanDepth queued items whose group is not among them. The worker's own group is not
        /// excluded. Example: for queue [a, a, b] while another worker holds a, this worker gets b.
        /// If nothing qualifies, GroupId is cleared while the upgradeable lock is still held.
        /// Enqueue takes the same lock, so it cannot queue behind this worker's group just before
        /// the worker goes idle.
        /// </summary>
        public bool ProcessNextWork(ThreadHelper th) {
            if (th.IsEnding)
                return false;
            bool handled = false;

            List<string> usedGroups = new List<string>();
            m_ReaderWriterLock.EnterUpgradeableReadLock();
            try {
                foreach (ThreadHelper check in m_Threads)
                    if (th != check && !string.IsNullOrEmpty(check.GroupId))
                        usedGroups.Add(check.GroupId);
                for (int scanDepth = 0; scanDepth < m_ToDo.Count && scanDepth < m_MaxScanDepth; scanDepth++) {
                    Tuple<string, object, WaitCallback> todo = m_ToDo[scanDepth];
                    if (!usedGroups.Contains(todo.Item1)) { /* no work for a group already being processed */
                        m_ReaderWriterLock.EnterWriteLock();
                        try {
                            m_ToDo.RemoveAt(scanDepth);
                            handled = true;
                            th.Handle(todo.Item1, todo.Item2, todo.Item3);
                        } finally {
                            m_ReaderWriterLock.ExitWriteLock();
                        }
                        break;
                    }
                }
                if (!handled) th.GroupId = null;
            } finally {
                m_ReaderWriterLock.ExitUpgradeableReadLock();
            }
            // An item moved from the queue to a worker goes from the queue counter to the
            // processing counter.
            if (handled) {
                try {
                    if (m_ProcessingCounter != null)
                        m_ProcessingCounter.Increment();
                    if (m_QueueCounter != null)
                        m_QueueCounter.Decrement();
                } catch { } // counters are informational only
                return true;
            }
            return false;
        }


        /// <summary>
        /// Stops the workers within DisposeTimeout and leaves the registry in every case. The lock
        /// is disposed only if every worker stopped, since a live worker can still call
        /// ProcessNextWork.
        /// </summary>
        public void Dispose() {
            BeginStop();
            bool complete = EndStop(DateTime.Now.AddMilliseconds(m_DisposeTimeout));
            lock (m_Handlers)
                m_Handlers.Remove(this); // remove self from global list so we're not refered to
            if (!complete) return;
            try {
                m_ReaderWriterLock.Dispose();
            } catch { }
        }



    }
}
