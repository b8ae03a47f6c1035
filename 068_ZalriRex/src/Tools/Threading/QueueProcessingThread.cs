/*
 * Runs work items on dedicated background threads through WaitCallback delegates.
 * QueueProcessingThread buffers items in a FIFO queue and uses that queue object as its lock. A
 * ManualResetEvent wakes its loop, which drains the queue and releases the lock around each
 * callback; an item can carry an earliest run time. Standalone instances are kept in a static
 * list, so BeginStopAll can signal every one and EndStopAll can later abort those still alive;
 * pool members are fed and notified by their QueueProcessingPool instead. SlotProcessingThread
 * holds at most one pending item and makes Process callers block until the loop takes it. For both
 * classes, Start must run before work is accepted, and stopping is BeginStop (signal) followed by
 * EndStop (wait, then abort).
 */
using System;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using ZalriRex.Tools.Diagnostics;
using PerformanceCounter = ZalriRex.Tools.Diagnostics.PerformanceCounter;

namespace ZalriRex.Tools.Threading
{
    /// <summary>
    /// One worker thread that drains a queue of work items in arrival order. It runs either
    /// standalone or as a member of a QueueProcessingPool.
    /// </summary>
    public class QueueProcessingThread
    {
        private QueueProcessingPool m_Pool;
        /// <summary>
        /// Holds raw work objects or QueueProcessingWorkItem structs. It is also the lock guarding
        /// this instance's queue, event and counters.
        /// </summary>
        private Queue m_Queue;
        private Thread m_Thread;
        /// <summary>
        /// Set when the queue goes from empty to one item or when a stop is requested. The loop
        /// resets it under the lock before draining.
        /// </summary>
        private ManualResetEvent m_QueueEvent;
        private WaitCallback m_Processor;
        /// <summary>
        /// Minimum milliseconds between enqueue and processing; zero or less means items run as
        /// soon as the loop reaches them.
        /// </summary>
        private int m_ProcessingDelay;
        /// <summary>
        /// Non-null only while an item is being handled, so Count includes the in-progress item.
        /// </summary>
        private Object m_CurrentItem;
        /// <summary>
        /// Volatile because the worker loop reads it while stop methods and Start's wait loop
        /// access it from other threads, sometimes without the queue lock.
        /// </summary>
        private volatile Boolean m_Running;
        private PerformanceCounter m_QueueCounter;
        private PerformanceCounter m_ProcessingCounter;
        private PerformanceCounter m_TotalCounter;
        /// <summary>
        /// Lets Enqueue accept items before Start; BeginStop clears it so a stopped thread rejects
        /// new work.
        /// </summary>
        private Boolean m_AllowEnqueueBeforeStart;
        /// <summary>
        /// Name and priority reused when Enqueue recreates the worker thread; the loop copies the
        /// live thread's values here as it exits.
        /// </summary>
        private String m_ThreadName = "QueueProcessingThread";
        private ThreadPriority m_ThreadPriority = ThreadPriority.Normal;
        internal Object SequenceID;

        /// <summary>
        /// Polling granularity in milliseconds for stop waits and for sleeping out processing
        /// delays.
        /// </summary>
        private const Int32 ProcessMinTimeSlice = 100;

        /// <summary>
        /// Static registry of started standalone instances. Its monitor also guards the shared
        /// Monitoring reference.
        /// </summary>
        private static ArrayList m_OutOfPoolThreads = new ArrayList();
        private static IMonitoring m_Monitoring = null;

        #region Stop All infrastructure

        /// <summary>
        /// Signals every registered standalone thread to stop without waiting for any of them.
        /// Clearing the flag and setting the event wakes a loop blocked in WaitOne so it can fall
        /// out of its outer while.
        /// </summary>
        internal static void BeginStopAll()
        {
            Monitor.Enter(m_OutOfPoolThreads); try
            {
                for (Int32 i=0;i<m_OutOfPoolThreads.Count;i++)
                {
                    QueueProcessingThread t = (QueueProcessingThread)m_OutOfPoolThreads[i];
                    if (t.m_Running)
                    {
                        t.m_Running = false;
                        t.m_QueueEvent.Set();
                    }
                }
            }
            catch {}
            finally { Monitor.Exit(m_OutOfPoolThreads); } 
        }

        /// <summary>
        /// Polls every 100 ms for up to TimeOut ms for the registry to empty, since each loop
        /// removes itself as it exits. For example, TimeOut 5000 gives at most 50 checks. Instances
        /// still registered afterwards are aborted and their events closed.
        /// </summary>
        internal static void EndStopAll(Int32 TimeOut)
        {
            for (Int32 i=0;i<TimeOut/ProcessMinTimeSlice;i++)
            {
                Monitor.Enter(m_OutOfPoolThreads); try
                {
                    if (m_OutOfPoolThreads.Count==0) { break; }
                }
                catch {}
                finally { Monitor.Exit(m_OutOfPoolThreads); } 
                Thread.Sleep(ProcessMinTimeSlice);
            }

            Monitor.Enter(m_OutOfPoolThreads); try
            {
                for (Int32 i=0;i<m_OutOfPoolThreads.Count;i++)
                {
                    QueueProcessingThread t = (QueueProcessingThread)m_OutOfPoolThreads[i];
                    // Taking the instance's queue lock keeps Enqueue, which uses m_QueueEvent
                    // under the same lock, from running while the event is being closed and
                    // nulled.
                    Monitor.Enter(t.m_Queue); try
                    {
                        // Any failure, such as m_Thread already nulled by a loop that has just
                        // finished, is swallowed and the next entry is handled.
                        try { t.m_Thread.Abort(); t.m_QueueEvent.Close(); t.m_QueueEvent = null; }
                        catch {}
                    }
                    finally { Monitor.Exit(t.m_Queue); } 
                }
            }
            catch {}
            finally { Monitor.Exit(m_OutOfPoolThreads); } 
        }

        #endregion

        /// <summary>
        /// One monitoring sink shared by all instances. The loop reads the field directly when
        /// logging start and stop.
        /// </summary>
        public static IMonitoring Monitoring
        {
            get
            {
                Monitor.Enter(m_OutOfPoolThreads); try
                {
                    return m_Monitoring;
                }
                finally { Monitor.Exit(m_OutOfPoolThreads); } 
            }
            set
            {
                Monitor.Enter(m_OutOfPoolThreads); try
                {
                    m_Monitoring = value;
                }
                finally { Monitor.Exit(m_OutOfPoolThreads); } 
            }
        }

        #region Out-of-pool thread

        /// <summary>
        /// All convenience overloads chain to the four-argument constructor with the default name,
        /// Normal priority or zero delay.
        /// </summary>
        public QueueProcessingThread():this(null, "QueueProcessingThread", ThreadPriority.Normal, 0) {}
        public QueueProcessingThread(String Name):this(null, Name, ThreadPriority.Normal, 0) {}
        public QueueProcessingThread(WaitCallback Processor):this(Processor, "QueueProcessingThread", ThreadPriority.Normal, 0) {}
        public QueueProcessingThread(WaitCallback Processor, Int32 ProcessingDelay):this(Processor, "QueueProcessingThread", ThreadPriority.Normal, ProcessingDelay) {}
        public QueueProcessingThread(WaitCallback Processor, String Name):this(Processor, Name, ThreadPriority.Normal, 0) {}
        public QueueProcessingThread(WaitCallback Processor, String Name, Int32 ProcessingDelay):this(Processor, Name, ThreadPriority.Normal, ProcessingDelay) {}
        public QueueProcessingThread(WaitCallback Processor, ThreadPriority Priority):this(Processor, "QueueProcessingThread", Priority, 0) {}
        public QueueProcessingThread(WaitCallback Processor, ThreadPriority Priority, Int32 ProcessingDelay):this(Processor, "QueueProcessingThread", Priority, ProcessingDelay) {}
        public QueueProcessingThread(WaitCallback Processor, String Name, ThreadPriority Priority):this(Processor, Name, Priority, 0) {}

        private DateTime m_LastIdle = DateTime.UtcNow;

        /// <summary>
        /// Creates the worker thread without starting it. It is a background thread, so it does not
        /// keep the process alive. Also sets AppDomainMonitor.HasProcessingThreads.
        /// </summary>
        public QueueProcessingThread(WaitCallback Processor, String Name, ThreadPriority Priority, Int32 ProcessingDelay)
        {
            m_Queue = new Queue();
            m_Thread = new Thread(new ThreadStart(ProcessingLoop));
            m_Processor = Processor;
            m_ProcessingDelay = ProcessingDelay;
            m_Thread.Name = Name;
            m_Thread.IsBackground = true;
            m_Thread.Priority = Priority;
            AppDomainMonitor.HasProcessingThreads = true;
        }

        #endregion

        #region In-pool thread

        /// <summary>
        /// Pool-member constructor: no processing delay, no AppDomainMonitor flag and no registry
        /// entry. Work arrives only through EnqueueFromPool.
        /// </summary>
        internal QueueProcessingThread(QueueProcessingPool Pool, WaitCallback Processor, String Name, ThreadPriority Priority)
        {
            m_Pool = Pool;
            m_Queue = new Queue();
            m_Thread = new Thread(new ThreadStart(ProcessingLoop));
            m_Processor = Processor;
            m_Thread.Name = Name;
            m_Thread.IsBackground = true;
            m_Thread.Priority = Priority;
        }

        #endregion

        public String Name
        {
            get { return m_Thread.Name; }
            set { m_Thread.Name = value; }
        }

        /// <summary>
        /// Waiting items plus one for the item in progress. It is read without the lock, so it is
        /// only a snapshot.
        /// </summary>
        public Int32 Count
        {
            get { return m_Queue.Count + (m_CurrentItem!=null ? 1 : 0); }
        }

        /// <summary>
        /// Time since the loop last emptied its queue, or since construction if it never has.
        /// </summary>
        public TimeSpan IdleTime
        {
            get { return DateTime.UtcNow - m_LastIdle; }
        }

        /// <summary>
        /// The setter seeds the new counter with the current depth under the queue lock, so later
        /// increments in Enqueue and decrements in the loop start from a matching value. For
        /// example, 3 queued items plus one in progress gives RawValue 4.
        /// </summary>
        public PerformanceCounter QueueCounter
        {
            get { return m_QueueCounter; }
            set
            {
                Monitor.Enter(m_Queue); try
                {
                    Int32 count = m_Queue.Count + (m_CurrentItem!=null ? 1 : 0);
                    m_QueueCounter = value;
                    if (m_QueueCounter!=null) { try { m_QueueCounter.RawValue = count; } catch {} }
                }
                catch (Exception e) {}
                finally { Monitor.Exit(m_Queue); }
            }
        }

        public PerformanceCounter TotalCounter
        {
            get { return m_TotalCounter; }
            set
            {
                Monitor.Enter(m_Queue); try
                {	
                    m_TotalCounter = value;
                }
                finally { Monitor.Exit(m_Queue); }
            }
        }

        public PerformanceCounter ProcessingCounter
        {
            get { return m_ProcessingCounter; }
            set
            {
                Monitor.Enter(m_Queue); try
                {	
                    m_ProcessingCounter = value;
                }
                finally { Monitor.Exit(m_Queue); }
            }
        }

        public ThreadPriority Priority
        {
            get { return m_Thread.Priority; }
            set { m_Thread.Priority = value; }
        }

        public Boolean AllowEnqueueBeforeStart
        {
        	get { return m_AllowEnqueueBeforeStart; }
        	set { m_AllowEnqueueBeforeStart = value; }
        }
        
        /// <summary>
        /// Creates the event already set if items were queued beforehand (AllowEnqueueBeforeStart),
        /// then starts the thread. It waits up to 1000 × 10 ms for the loop to set m_Running, so an
        /// Enqueue right after Start is not rejected. Standalone instances are added to the
        /// stop-all registry.
        /// </summary>
        public QueueProcessingThread Start()
        {
            Monitor.Enter(m_Queue); try
            {
                if (!m_Running)
                {
                    m_QueueEvent = new ManualResetEvent(m_Queue.Count>0);
                    m_Thread.Start();
                    for (Int32 i=0;i<1000;i++) { if (m_Running) { break; } Thread.Sleep(10); }
                }
            }
            finally { Monitor.Exit(m_Queue); }
            if (m_Pool==null) { Monitor.Enter(m_OutOfPoolThreads); try { m_OutOfPoolThreads.Add(this); } finally { Monitor.Exit(m_OutOfPoolThreads); } }
            return this;
        }

        /// <summary>
        /// The timeout grows with the processing delay. For example, a 2000 ms delay gives 12000
        /// ms, which is 120 polls.
        /// </summary>
        public void Stop()
        {
            BeginStop(); EndStop(10000 + m_ProcessingDelay);
        }

        /// <summary>
        /// Only signals. The loop finishes the callback it is running and then exits; items still
        /// queued are not processed, because the drain loop checks m_Running first.
        /// </summary>
        public void BeginStop()
        {
            if (m_Running) { Monitor.Enter(m_Queue); try { m_Running = false; m_AllowEnqueueBeforeStart = false; m_QueueEvent.Set(); } catch {} finally { Monitor.Exit(m_Queue); } }
        }

        /// <summary>
        /// Polls until the loop nulls m_Thread on exit, then aborts any thread still present and
        /// closes the event. A TimeOut below 100 gives zero polls and an immediate abort.
        /// </summary>
        internal void EndStop(Int32 TimeOut)
        {
            for (Int32 i=0;i<TimeOut/ProcessMinTimeSlice;i++) { if (m_Thread==null) { break; } Thread.Sleep(ProcessMinTimeSlice); }
            Monitor.Enter(m_Queue); try
            {	
                if (m_Thread!=null) { m_Thread.Abort(); }
                if (m_QueueEvent!=null) { m_QueueEvent.Close(); }
            }
            finally
            {
                m_QueueEvent = null;
                Monitor.Exit(m_Queue);
            }	
        }

        public void Enqueue(Object WorkItem)
        {
            Enqueue(WorkItem, null);
        }

        /// <summary>
        /// Pool members throw NotSupportedException, because their pool feeds them. A stopped or
        /// unstarted thread throws OperationCanceledException unless pre-start enqueueing is
        /// allowed. An explicit Processor, or a nonzero delay, wraps the item in a struct carrying
        /// its callback and due time; otherwise the raw object is queued for m_Processor.
        /// Exceptions inside the lock are swallowed, and the counter is still incremented.
        /// </summary>
        public void Enqueue(Object WorkItem, WaitCallback Processor)
        {
            if (m_Pool!=null) { throw new NotSupportedException(); }
            if (!m_Running && !m_AllowEnqueueBeforeStart) { throw new OperationCanceledException(); }
            Monitor.Enter(m_Queue); try
            {
                // If the loop is marked running but its thread is gone, or its ThreadState no
                // longer has the Background bit, a replacement thread and event are created with
                // the remembered name and priority.
                if (m_Running && (m_Thread==null || ((m_Thread.ThreadState & System.Threading.ThreadState.Background)==0)))
                {
                    try { m_Thread.Abort(); m_QueueEvent.Close(); }
                    catch {}
                    m_Thread = new Thread(new ThreadStart(ProcessingLoop));
                    m_Thread.Name = m_ThreadName; m_Thread.IsBackground = true; m_Thread.Priority = m_ThreadPriority;
                    m_QueueEvent = new ManualResetEvent(m_Queue.Count>0);
                    m_Thread.Start();
                }
                if (Processor!=null)
                {
                    QueueProcessingWorkItem item;
                    item.WorkItem = WorkItem;
                    item.SequenceID = null;
                    item.Processor = Processor;
                    item.ProcessMinTime = (m_ProcessingDelay>0 ? DateTime.UtcNow.AddMilliseconds(m_ProcessingDelay) : DateTime.MinValue);
                    m_Queue.Enqueue(item);
                }
                else if (m_ProcessingDelay>0) 
                {
                    QueueProcessingWorkItem item;
                    item.WorkItem = WorkItem;
                    item.SequenceID = null;
                    item.Processor = m_Processor;
                    item.ProcessMinTime = DateTime.UtcNow.AddMilliseconds(m_ProcessingDelay);
                    m_Queue.Enqueue(item);
                }
                else { m_Queue.Enqueue(WorkItem); }
                // Only the 0-to-1 transition signals. With more items the loop has already been
                // woken and rechecks the count under the lock before going idle. Before Start the
                // event is null, and Start creates it already set instead.
                if (m_Queue.Count==1 && m_QueueEvent!=null) { m_QueueEvent.Set(); }
            }
            catch {}
            finally { Monitor.Exit(m_Queue); }
            if (m_QueueCounter!=null) { try { m_QueueCounter.Increment(); } catch {} }
        }

        public void EnqueueList(Queue WorkItem)
        {
            EnqueueList(WorkItem, null);
        }

        /// <summary>
        /// Holding the queue lock across the batch keeps its items contiguous relative to other
        /// producers; Monitor is re-entrant, so the nested locking in Enqueue is allowed. Peek
        /// before Dequeue removes an item only after Enqueue returns, so if Enqueue throws, that
        /// item and the rest stay in the source queue.
        /// </summary>
        public void EnqueueList(Queue WorkItem, WaitCallback Processor)
        {
            Monitor.Enter(m_Queue); try
            {
                while (WorkItem.Count>0) { Enqueue(WorkItem.Peek(), Processor); WorkItem.Dequeue(); }
            }
            finally { Monitor.Exit(m_Queue); }
        }

        public void EnqueueList<T>(Queue<T> WorkItem)
        {
            EnqueueList<T>(WorkItem, null);
        }

        /// <summary>
        /// Same as the non-generic version; each item is passed to Enqueue as an Object.
        /// </summary>
        public void EnqueueList<T>(Queue<T> WorkItem, WaitCallback Processor)
        {
            Monitor.Enter(m_Queue); try
            {
                while (WorkItem.Count > 0) { Enqueue(WorkItem.Peek(), Processor); WorkItem.Dequeue(); }
            }
            finally { Monitor.Exit(m_Queue); }
        }

        #region Pool methods

        /// <summary>
        /// Used by the owning pool. The local delay is applied only when the item has no due time
        /// yet (MinValue), so an earlier time set by the pool is kept.
        /// </summary>
        internal void EnqueueFromPool(QueueProcessingWorkItem WorkItem)
        {
            Monitor.Enter(m_Queue); try
            {
                if (m_ProcessingDelay>0 && WorkItem.ProcessMinTime==DateTime.MinValue) { WorkItem.ProcessMinTime = DateTime.UtcNow.AddMilliseconds(m_ProcessingDelay); }
                m_Queue.Enqueue(WorkItem);
                if (m_Queue.Count==1) { m_QueueEvent.Set(); }
            }
            catch (Exception e) {}
            finally { Monitor.Exit(m_Queue); }
            if (m_QueueCounter!=null) { try { m_QueueCounter.Increment(); } catch {} }
        }

        #endregion

        #region Working

        /// <summary>
        /// Returns true once the due time has passed, and false if a stop is requested first, which
        /// skips the item. It sleeps in slices of at most 100 ms so a stop is noticed promptly. For
        /// example, a due time 250 ms away sleeps 100, 100 and 50 ms, then returns true. Arithmetic
        /// or sleep exceptions also return true.
        /// </summary>
        private Boolean WaitProcessMinTime(DateTime processMinTime)
        {
            if (processMinTime==DateTime.MinValue) { return true; }
            while (true)
            {
                Double totalMilliseconds;
                try 
                { 
                    TimeSpan t = processMinTime.Subtract(DateTime.UtcNow); 
                    totalMilliseconds = t.TotalMilliseconds; 
                }
                catch { return true; }
                if (totalMilliseconds<=0) { return true; }
                if (!m_Running) { return false; }
                try { Thread.Sleep(totalMilliseconds>ProcessMinTimeSlice ? ProcessMinTimeSlice : (Int32)totalMilliseconds); }
                catch { return true; }
            }
        }

        /// <summary>
        /// The thread sets m_Running itself, which is what Start's wait loop watches for.
        /// </summary>
        private void ProcessingLoop()
        {
            m_Running = true;
            if (m_Monitoring!=null)
            {
                try
                {
                    if (m_Pool==null) { m_Monitoring.Log(String.Format("Queue processing thread '{0}' started standalone, fxid {1}/0x{1:x}, sysid {2}/0x{2:x}", Thread.CurrentThread.Name, Thread.CurrentThread.ManagedThreadId, AppDomainMonitor.GetCurrentThreadId())); }
                    else { m_Monitoring.Log(String.Format("Queue processing thread '{0}' started for pool '{3}', fxid {1}/0x{1:x}, sysid {2}/0x{2:x}", Thread.CurrentThread.Name, Thread.CurrentThread.ManagedThreadId, AppDomainMonitor.GetCurrentThreadId(), m_Pool.Name)); }
                }
                catch {}
            }
            try
            {
                while (m_Running)
                {
                    m_QueueEvent.WaitOne();
                    Monitor.Enter(m_Queue); try
                    {
                        // The reset happens under the lock before draining. Any later Enqueue is
                        // either seen by the inner while or, finding an empty queue, sets the
                        // event again, so no wake-up is lost.
                        m_QueueEvent.Reset();
                        while (m_Running && m_Queue.Count>0)
                        {
                            // The lock is released for the callback so producers can enqueue
                            // meanwhile. It is re-entered after the item is handled, and the
                            // finally's Exit pairs with that Enter.
                            m_CurrentItem = m_Queue.Dequeue();
                            Monitor.Exit(m_Queue);
                            if (m_QueueCounter!=null) { try { m_QueueCounter.Decrement(); } catch {} }
                            try
                            {
                                if (m_CurrentItem is QueueProcessingWorkItem)
                                {
                                    QueueProcessingWorkItem item = (QueueProcessingWorkItem)m_CurrentItem;
                                    // A delayed item whose wait is cut short by a stop is dropped
                                    // without running.
                                    if (WaitProcessMinTime(item.ProcessMinTime)) { item.Processor.Invoke(item.WorkItem); }
                                }
                                else { m_Processor.Invoke(m_CurrentItem); }
                            }
                            catch(Exception e) { Trace.WriteLine(e.Message); }
                            if (m_ProcessingCounter!=null) { try { m_ProcessingCounter.Increment(); } catch {} }
                            if (m_TotalCounter!=null) { try { m_TotalCounter.Increment(); } catch {} }
                            // After each item the pool is told this member executed one, and once
                            // the queue is drained it is told the member is free.
                            if (m_Pool!=null) { m_Pool.MemberThreadExecutedOne(this); }
                            Monitor.Enter(m_Queue);
                            m_CurrentItem = null;
                        }
                    }
                    finally { Monitor.Exit(m_Queue); }
                    m_LastIdle = DateTime.UtcNow;
                    if (m_Pool!=null) { m_Pool.MemberThreadFree(this); }
                }
            }
            catch (Exception e) { Trace.WriteLine(e.Message, Thread.CurrentThread.Name); }
            // Removing itself lets EndStopAll see an empty registry and finish early.
            if (m_Pool==null) { Monitor.Enter(m_OutOfPoolThreads); try { m_OutOfPoolThreads.Remove(this); } finally { Monitor.Exit(m_OutOfPoolThreads); } }
            m_ThreadName = Thread.CurrentThread.Name; m_ThreadPriority = Thread.CurrentThread.Priority;
            // A null m_Thread is what EndStop polls for to know the loop has finished.
            m_Thread = null;
            if (m_Monitoring!=null)
            {
                try
                {
                    if (m_Pool==null) { m_Monitoring.Log(String.Format("Queue processing thread '{0}' stopped, fxid {1}/0x{1:x}, sysid {2}/0x{2:x}", Thread.CurrentThread.Name, Thread.CurrentThread.ManagedThreadId, AppDomainMonitor.GetCurrentThreadId())); }
                }
                catch {}
            }
        }

        #endregion
    }

    /// <summary>
    /// Single-slot variant: at most one pending item plus one in progress. Process blocks its
    /// caller while the slot is full. The instance itself is the lock.
    /// </summary>
    public class SlotProcessingThread
    {
        private Thread m_Thread;
        private ManualResetEvent m_QueueEvent;
        /// <summary>
        /// Starts set. The loop sets it each time it takes the pending item, releasing one blocked
        /// Process caller.
        /// </summary>
        private AutoResetEvent m_IdleEvent;
        private WaitCallback m_Processor;
        /// <summary>
        /// The slot; null means empty, so Process wraps a null work item to keep the slot visibly
        /// occupied.
        /// </summary>
        private Object m_NextItem;
        private Object m_CurrentItem;
        private volatile Boolean m_Running;
        /// <summary>
        /// Tracks how many Process callers are currently waiting for the slot.
        /// </summary>
        private PerformanceCounter m_BlockingCounter;
        private PerformanceCounter m_ProcessingCounter;
        private PerformanceCounter m_TotalCounter;
        internal Object SequenceID;

        private const Int32 ProcessMinTimeSlice = 100;

        /// <summary>
        /// Registry of started SlotProcessingThread instances for BeginStopAll and EndStopAll.
        /// </summary>
        private static ArrayList m_OutOfPoolThreads = new ArrayList();

        #region Stop All infrastructure

        /// <summary>
        /// Signals every registered slot thread to stop by clearing its flag and waking its loop,
        /// without waiting.
        /// </summary>
        internal static void BeginStopAll()
        {
            Monitor.Enter(m_OutOfPoolThreads); try
            {
                for (Int32 i=0;i<m_OutOfPoolThreads.Count;i++)
                {
                    SlotProcessingThread t = (SlotProcessingThread)m_OutOfPoolThreads[i];
                    if (t.m_Running)
                    {
                        t.m_Running = false;
                        t.m_QueueEvent.Set();
                    }
                }
            }
            catch {}
            finally { Monitor.Exit(m_OutOfPoolThreads); } 
        }

        /// <summary>
        /// Waits in 100 ms steps for the registry to empty, then aborts survivors and closes both
        /// of their events under each instance's lock.
        /// </summary>
        internal static void EndStopAll(Int32 TimeOut)
        {
            for (Int32 i=0;i<TimeOut/ProcessMinTimeSlice;i++)
            {
                Monitor.Enter(m_OutOfPoolThreads); try
                {
                    if (m_OutOfPoolThreads.Count==0) { break; }
                }
                catch {}
                finally { Monitor.Exit(m_OutOfPoolThreads); } 
                Thread.Sleep(ProcessMinTimeSlice);
            }

            Monitor.Enter(m_OutOfPoolThreads); try
            {
                for (Int32 i=0;i<m_OutOfPoolThreads.Count;i++)
                {
                    SlotProcessingThread t = (SlotProcessingThread)m_OutOfPoolThreads[i];
                    Monitor.Enter(t); try
                    {
                        try { t.m_Thread.Abort(); t.m_QueueEvent.Close(); t.m_QueueEvent = null; t.m_IdleEvent.Close(); t.m_IdleEvent = null; }
                        catch {}
                    }
                    finally { Monitor.Exit(t); } 
                }
            }
            catch {}
            finally { Monitor.Exit(m_OutOfPoolThreads); } 
        }

        #endregion

        #region Out-of-pool thread

        /// <summary>
        /// All convenience overloads chain to the three-argument constructor with the default name
        /// or Normal priority.
        /// </summary>
        public SlotProcessingThread():this(null, "QueueProcessingThread", ThreadPriority.Normal) {}
        public SlotProcessingThread(String Name):this(null, Name, ThreadPriority.Normal) {}
        public SlotProcessingThread(WaitCallback Processor):this(Processor, "QueueProcessingThread", ThreadPriority.Normal) {}
        public SlotProcessingThread(WaitCallback Processor, String Name):this(Processor, Name, ThreadPriority.Normal) {}
        public SlotProcessingThread(WaitCallback Processor, ThreadPriority Priority):this(Processor, "QueueProcessingThread", Priority) {}

        private DateTime m_LastIdle = DateTime.Now;

        /// <summary>
        /// Creates the background thread without starting it and sets
        /// AppDomainMonitor.HasSlotThreads.
        /// </summary>
        public SlotProcessingThread(WaitCallback Processor, String Name, ThreadPriority Priority)
        {
            m_Thread = new Thread(new ThreadStart(ProcessingLoop));
            m_Processor = Processor;
            m_Thread.Name = Name;
            m_Thread.IsBackground = true;
            m_Thread.Priority = Priority;
            AppDomainMonitor.HasSlotThreads = true;
        }

        #endregion

        public String Name
        {
            get { return m_Thread.Name; }
            set { m_Thread.Name = value; }
        }

        /// <summary>
        /// Counts only the pending slot, not the item in progress, so it is 0 or 1.
        /// </summary>
        public Int32 Count
        {
            get { return m_NextItem!=null ? 1 : 0; }
        }

        public TimeSpan IdleTime
        {
            get { return DateTime.Now - m_LastIdle; }
        }

        public PerformanceCounter BlockingCounter
        {
            get { return m_BlockingCounter; }
            set
            {
                Monitor.Enter(this); try
                {	
                    m_BlockingCounter = value;
                }
                finally { Monitor.Exit(this); }
            }
        }

        public PerformanceCounter TotalCounter
        {
            get { return m_TotalCounter; }
            set
            {
                Monitor.Enter(this); try
                {	
                    m_TotalCounter = value;
                }
                finally { Monitor.Exit(this); }
            }
        }

        public PerformanceCounter ProcessingCounter
        {
            get { return m_ProcessingCounter; }
            set
            {
                Monitor.Enter(this); try
                {	
                    m_ProcessingCounter = value;
                }
                finally { Monitor.Exit(this); }
            }
        }

        public ThreadPriority Priority
        {
            get { return m_Thread.Priority; }
            set { m_Thread.Priority = value; }
        }

        /// <summary>
        /// Creates both events and starts the thread, waiting up to 10 s for the loop to mark
        /// itself running. It registers only when this call actually started the thread.
        /// </summary>
        public SlotProcessingThread Start()
        {
            Boolean started = false;
            Monitor.Enter(this); try
            {
                if (!m_Running)
                {
                    m_QueueEvent = new ManualResetEvent(false);
                    m_IdleEvent = new AutoResetEvent(true);
                    m_Thread.Start();
                    for (Int32 i=0;i<1000;i++) { if (m_Running) { break; } Thread.Sleep(10); }
                    started = true;
                }
            }
            finally { Monitor.Exit(this); }
            if (started) { Monitor.Enter(m_OutOfPoolThreads); try { m_OutOfPoolThreads.Add(this); } finally { Monitor.Exit(m_OutOfPoolThreads); } }
            return this;
        }

        public void Stop()
        {
            BeginStop(); EndStop(10000);
        }

        /// <summary>
        /// Signals only; the pending slot item is left unprocessed once the loop sees the cleared
        /// flag.
        /// </summary>
        public void BeginStop()
        {
            if (m_Running) { Monitor.Enter(this); try { m_Running = false; m_QueueEvent.Set(); } catch {} finally { Monitor.Exit(this); } }
        }

        /// <summary>
        /// Also treats a thread that is no longer alive as finished, then aborts anything left and
        /// closes and nulls both events.
        /// </summary>
        internal void EndStop(Int32 TimeOut)
        {
            for (Int32 i=0;i<TimeOut/ProcessMinTimeSlice;i++) { Thread t = m_Thread; if (t==null || !t.IsAlive) { break; } Thread.Sleep(ProcessMinTimeSlice); }
            Monitor.Enter(this); try
            {	
                if (m_Thread!=null) { m_Thread.Abort(); }
                if (m_QueueEvent!=null) { m_QueueEvent.Close(); }
                if (m_IdleEvent!=null) { m_IdleEvent.Close(); }
            }
            finally
            {
                m_QueueEvent = null;
                m_IdleEvent = null;
                Monitor.Exit(this);
            }	
        }

        public void Process(Object WorkItem)
        {
            Process(WorkItem, null);
        }

        /// <summary>
        /// Throws InvalidOperationException if the events do not exist, meaning before Start or
        /// after EndStop. Under the lock, an empty slot takes the item; otherwise the caller is
        /// counted once as blocking and waits on the idle event outside the lock, then retries.
        /// AutoResetEvent releases one waiter per hand-off, and that waiter rechecks the slot
        /// because another caller may have filled it first.
        /// </summary>
        public void Process(Object WorkItem, WaitCallback Processor)
        {
            Object item;
            Boolean counted = false;
            // An explicit processor, or a null item, becomes a struct with no due time, so
            // WaitProcessMinTime returns at once.
            if (Processor!=null) 
            { 
                QueueProcessingWorkItem it;
                it.WorkItem = WorkItem;
                it.SequenceID = null;
                it.Processor = Processor;
                it.ProcessMinTime = DateTime.MinValue;
                item = it;
            }
            else if (WorkItem==null)
            {
                QueueProcessingWorkItem it;
                it.WorkItem = null;
                it.SequenceID = null;
                it.Processor = m_Processor;
                it.ProcessMinTime = DateTime.MinValue;
                item = it;
            }
            else { item = WorkItem; }
            if (m_QueueEvent==null || m_IdleEvent==null) { throw new InvalidOperationException("The processing thread is not running."); }
            while (item!=null)
            {
                Monitor.Enter(this); try
                {
                    if (m_NextItem==null) 
                    { 
                        m_NextItem = item;
                        // If an item is in progress, the loop is inside its drain loop and will
                        // take the slot when it re-locks, so no signal is needed.
                        if (m_CurrentItem==null) { m_QueueEvent.Set(); }
                        item = null;
                    }
                    else if (!counted && m_BlockingCounter!=null) { counted = true; m_BlockingCounter.Increment(); }
                }
                catch {}
                finally { Monitor.Exit(this); }
                // Exceptions from the wait are ignored and the slot is checked again.
                try { if (item!=null) { m_IdleEvent.WaitOne(); } }
                catch {}
            }
            // The blocking count is undone only if this caller was counted.
            if (counted && m_BlockingCounter!=null) { m_BlockingCounter.Decrement(); }
        }

        #region Working

        /// <summary>
        /// Same rules as the queue variant: true when the due time has passed or on error, false if
        /// stopped while waiting, sleeping at most 100 ms at a time.
        /// </summary>
        private Boolean WaitProcessMinTime(DateTime processMinTime)
        {
            if (processMinTime==DateTime.MinValue) { return true; }
            while (true)
            {
                Double totalMilliseconds;
                try 
                { 
                    TimeSpan t = processMinTime.Subtract(DateTime.UtcNow); 
                    totalMilliseconds = t.TotalMilliseconds; 
                }
                catch { return true; }
                if (totalMilliseconds<=0) { return true; }
                if (!m_Running) { return false; }
                try { Thread.Sleep(totalMilliseconds>ProcessMinTimeSlice ? ProcessMinTimeSlice : (Int32)totalMilliseconds); }
                catch { return true; }
            }
        }

        /// <summary>
        /// Sets m_Running for Start's wait loop, then alternates between waiting on the queue event
        /// and draining the slot until stopped.
        /// </summary>
        private void ProcessingLoop()
        {
            m_Running = true;
            while (m_Running)
            {
                m_QueueEvent.WaitOne();
                Monitor.Enter(this); try
                {
                    m_QueueEvent.Reset();
                    while (m_Running && m_NextItem!=null)
                    {
                        // Emptying the slot and setting the idle event before releasing the lock
                        // lets one blocked producer fill the slot while this item runs.
                        m_CurrentItem = m_NextItem;
                        m_NextItem = null;
                        m_IdleEvent.Set();
                        Monitor.Exit(this);
                        try
                        {
                            if (m_CurrentItem is QueueProcessingWorkItem)
                            {
                                QueueProcessingWorkItem item = (QueueProcessingWorkItem)m_CurrentItem;
                                if (WaitProcessMinTime(item.ProcessMinTime)) { item.Processor.Invoke(item.WorkItem); }
                            }
                            else { m_Processor.Invoke(m_CurrentItem); }
                        }
                        catch (Exception e) { Trace.WriteLine(e.Message); }
                        if (m_ProcessingCounter!=null) { try { m_ProcessingCounter.Increment(); } catch {} }
                        if (m_TotalCounter!=null) { try { m_TotalCounter.Increment(); } catch {} }
                        // Re-locks before clearing m_CurrentItem and rechecking the slot; the
                        // finally's Exit pairs with this Enter.
                        Monitor.Enter(this);
                        m_CurrentItem = null;
                    }
                }
                finally { Monitor.Exit(this); }
                // IdleTime is measured from this local-time mark.
                m_LastIdle = DateTime.Now;
            }
            // Leaving the registry lets EndStopAll finish early, and nulling m_Thread tells
            // EndStop the loop has ended.
            Monitor.Enter(m_OutOfPoolThreads); try { m_OutOfPoolThreads.Remove(this); } finally { Monitor.Exit(m_OutOfPoolThreads); } 
            m_Thread = null;
        }

        #endregion
    }
}
