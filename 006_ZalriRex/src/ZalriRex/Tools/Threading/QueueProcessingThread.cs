/*
 * Runs one background thread that drains a FIFO of work items, handing each to a default callback
 * or to a per-item one, optionally no earlier than a fixed delay after it was queued. Callers add
 * items through Enqueue or EnqueueList, and a pool adds them through EnqueueFromPool. All of them
 * share m_Queue as both the store and the lock, and a manual-reset event wakes the loop when the
 * queue turns non-empty. Start must run before enqueuing unless AllowEnqueueBeforeStart is set.
 * Stop, or BeginStop followed by EndStop, ends the loop and aborts the thread if it outlives the
 * timeout. Threads without a pool are kept in a static list so BeginStopAll and EndStopAll can
 * stop them together.
 */
using System;
using System.Threading;
using System.Collections;
using ZalriRex.Tools.Diagnostics;

namespace ZalriRex.Tools.Threading
{	
	public class QueueProcessingThread
	{
		/// <summary>
		/// Set only by the internal pool constructor. When it is non-null, Enqueue refuses work,
		/// items arrive through EnqueueFromPool, and the loop reports each item and each drain back
		/// to the pool.
		/// </summary>
		private QueueProcessingPool m_Pool = null;
		/// <summary>
		/// Holds raw objects or QueueProcessingWorkItem values. It is also the lock for queue,
		/// event, counter and stop changes on this instance.
		/// </summary>
		private Queue m_Queue = null;
		private Thread m_Thread = null;
		/// <summary>
		/// Manual-reset, so it stays signaled until the loop resets it under the lock. Start
		/// creates it, and Enqueue recreates it whenever it rebuilds the thread.
		/// </summary>
		private ManualResetEvent m_QueueEvent = null;
		private WaitCallback m_Processor = null;
		/// <summary>
		/// Milliseconds each item must wait after being queued before it is processed; 0 means no
		/// wait.
		/// </summary>
		private int m_ProcessingDelay = 0;
		/// <summary>
		/// The item the loop is running outside the lock; Count and the QueueCounter setter include
		/// it.
		/// </summary>
		private object m_CurrentItem = null;
		private DateTime m_LastIdle = DateTime.UtcNow;
		/// <summary>
		/// ProcessingLoop sets this true once it is running, and Start polls for that. BeginStop or
		/// BeginStopAll clear it to end the loop.
		/// </summary>
		private bool m_Running = false;
		private PerformanceCounter m_QueueCounter = null;
		private PerformanceCounter m_ProcessingCounter = null;
		private PerformanceCounter m_TotalCounter = null;
		private bool m_AllowEnqueueBeforeStart = false;
		/// <summary>
		/// Filled from the thread's name and priority as the loop exits, and used when Enqueue
		/// builds a replacement thread.
		/// </summary>
		private string m_ThreadName = "QueueProcessingThread";
		private ThreadPriority m_ThreadPriority = ThreadPriority.Normal;
		internal object SequenceID = null;
		/// <summary>
		/// Non-pool threads from Start until their loop exits. It also serves as the lock guarding
		/// m_Monitoring.
		/// </summary>
		private static ArrayList m_OutOfPoolThreads = new ArrayList();
		private static IMonitoring m_Monitoring = null;

		/// <summary>
		/// Only signals: it clears m_Running and wakes each listed thread so its loop exits after
		/// the current item. Pair it with EndStopAll to wait and abort.
		/// </summary>
		internal static void BeginStopAll()
		{
			lock (m_OutOfPoolThreads)
				try
				{
					for (int i = 0; i < m_OutOfPoolThreads.Count; i++)
					{
						QueueProcessingThread pt = (QueueProcessingThread) m_OutOfPoolThreads[i];
						if (pt.m_Running)
						{
                            System.Diagnostics.Debug.WriteLine(String.Format("QueueProcessingThread {0} must stop now", pt.m_Thread.Name));
							pt.m_Running = false;
							pt.m_QueueEvent.Set();
						}
					}
				}
				catch {}
		}

		internal static void EndStopAll(int TimeOut)
		{
			// Checks every 100 ms, at most TimeOut/100 times, whether the loops have removed
			// themselves from the list; for example, TimeOut 5000 allows 50 checks.
			for (int i = 0; i < TimeOut/100; i++)
				lock (m_OutOfPoolThreads)
					try
					{
						if (m_OutOfPoolThreads.Count == 0)
                        {
                            break;
                        }
						else Thread.Sleep(100);
					}
					catch {}

			lock (m_OutOfPoolThreads)
				try
				{
					// Any thread still listed after the wait is aborted and its event closed.
					for (int i = 0; i < m_OutOfPoolThreads.Count; i++)
					{
						QueueProcessingThread pt = (QueueProcessingThread) m_OutOfPoolThreads[i];
						lock (pt.m_Queue)
							try
							{
								pt.m_Thread.Abort();
								pt.m_QueueEvent.Close();
								pt.m_QueueEvent = null;
							}
							catch {}
					}
				}
				catch {}
		}

		public static IMonitoring Monitoring
		{
			get
			{
				lock (m_OutOfPoolThreads)
					return m_Monitoring;
			}
			set
			{
				lock (m_OutOfPoolThreads)
					m_Monitoring = value;
			}
		}

		public QueueProcessingThread()
			: this(null, "QueueProcessingThread", ThreadPriority.Normal, 0)
		{

		}

		public QueueProcessingThread(string Name)
			: this(null, "QueueProcessingThread", ThreadPriority.Normal, 0)
		{
		}

		public QueueProcessingThread(WaitCallback Processor)
			: this(Processor, "QueueProcessingThread", ThreadPriority.Normal, 0)
		{
		}

		public QueueProcessingThread(WaitCallback Processor, int ProcessingDelay)
			: this(Processor, "QueueProcessingThread", ThreadPriority.Normal, ProcessingDelay)
		{
		}

		public QueueProcessingThread(WaitCallback Processor, string Name)
			: this(Processor, Name, ThreadPriority.Normal, 0)
		{
		}

		public QueueProcessingThread(WaitCallback Processor, string Name, int ProcessingDelay)
			: this(Processor, Name, ThreadPriority.Normal, ProcessingDelay)
		{
		}

		public QueueProcessingThread(WaitCallback Processor, ThreadPriority Priority)
			: this(Processor, "QueueProcessingThread", Priority, 0)
		{
		}

		public QueueProcessingThread(WaitCallback Processor, ThreadPriority Priority, int ProcessingDelay)
			: this(Processor, "QueueProcessingThread", Priority, ProcessingDelay)
		{
		}

		public QueueProcessingThread(WaitCallback Processor, string Name, ThreadPriority Priority)
			: this(Processor, Name, Priority, 0)
		{
		}

		/// <summary>
		/// The thread is created here but only started by Start. It is a background thread, so it
		/// does not keep the process alive.
		/// </summary>
		public QueueProcessingThread(WaitCallback Processor, string Name, ThreadPriority Priority, int ProcessingDelay)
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

		/// <summary>
		/// Pool members keep a processing delay of 0, and Start does not add them to the static
		/// list.
		/// </summary>
		internal QueueProcessingThread(QueueProcessingPool Pool, WaitCallback Processor, string Name, ThreadPriority Priority)
		{
			m_Pool = Pool;
			m_Queue = new Queue();
			m_Thread = new Thread(new ThreadStart(ProcessingLoop));

			m_Processor = Processor;
			
			m_Thread.Name = Name;
			m_Thread.IsBackground = true;
			m_Thread.Priority = Priority;
		}

		public string Name
		{
			get { return m_Thread.Name; }
			set { m_Thread.Name = value; }
		}

		public int Count
		{
			// Includes the item being processed, so the value is zero only when the queue is empty
			// and the loop is idle.
			get	{ return m_Queue.Count + ((m_CurrentItem == null) ? 0 : 1); }
		}

		public TimeSpan IdleTime
		{
			// Measured from the last time the loop finished draining the queue, or from
			// construction if it has not drained yet.
			get	{ return DateTime.UtcNow - this.m_LastIdle; }
		}

		public PerformanceCounter QueueCounter
		{
			get	{ return this.m_QueueCounter; }
			set	
			{
				lock (this.m_Queue)
					try
					{
						// Seeds the new counter with the current backlog so later Increment and
						// Decrement calls stay in step with it.
						int n = this.m_Queue.Count + ((this.m_CurrentItem == null) ? 0 : 1);
						this.m_QueueCounter = value;
						if (this.m_QueueCounter != null)
							try { this.m_QueueCounter.RawValue = n; }
							catch {}
					}
					catch (Exception) {}
			}
		}

		public PerformanceCounter TotalCounter
		{
			get	{ return this.m_TotalCounter; }
			set	{ lock (this.m_Queue) this.m_TotalCounter = value; }
		}

		public PerformanceCounter ProcessingCounter
		{
			get	{ return this.m_ProcessingCounter; }
			set	{ lock (this.m_Queue) this.m_ProcessingCounter = value; }
		}

		public ThreadPriority Priority
		{
			get	{ return this.m_Thread.Priority; }
			set	{ this.m_Thread.Priority = value; }
		}

		/// <summary>
		/// Specify if enqueue operations are allowed until the thread is started (otherwise they are allowed only after the thread is started)
		/// </summary>
		public bool AllowEnqueueBeforeStart
		{
			get { return this.m_AllowEnqueueBeforeStart;  }
			set { this.m_AllowEnqueueBeforeStart = value; }
		}

		public QueueProcessingThread Start()
		{
			lock (m_Queue)
			{
				if (!m_Running)
				{
					// Created signaled if items were queued before the start, so the loop runs
					// them without waiting for another Enqueue.
					m_QueueEvent = new ManualResetEvent(m_Queue.Count > 0);
					m_Thread.Start();
					// wait for the thread to start
					for (int i = 0; i < 1000 && !m_Running; i++) Thread.Sleep(10);
					// If the loop has not set m_Running within about 10 s (1000 polls of 10 ms),
					// Start only logs a message and returns.
					if (!m_Running)
					{
                        System.Diagnostics.Debug.WriteLine(String.Format("QueueProcessingThread {0} did not report start", m_Thread.Name));
                    }
				}
				// Only threads without a pool are tracked for BeginStopAll and EndStopAll.
				if (m_Pool == null)
					lock (m_OutOfPoolThreads)
						m_OutOfPoolThreads.Add(this);
			}
			return this;
		}

		public void Stop()
		{
			this.BeginStop();
			// The timeout allows one full processing delay on top of 10 s.
			this.EndStop(10000 + this.m_ProcessingDelay);
		}

		public void BeginStop()
		{
			if (m_Running)
			{
                System.Diagnostics.Debug.WriteLine(String.Format("QueueProcessingThread {0} must stop now", m_Thread.Name));
				lock (m_Queue)
					try
					{
						m_Running = false;
						// Cleared so no further items are accepted while not running once stopping
						// has begun.
						m_AllowEnqueueBeforeStart = false;
						m_QueueEvent.Set();
					}
					catch {}
			}
		}

		internal void EndStop(int TimeOut)
		{
			// Waits in 100 ms steps for ProcessingLoop to clear m_Thread on exit. A thread still
			// present afterwards is aborted.
			for (int i = 0; i < TimeOut/100; i++)
			{
				if (m_Thread == null)
                {
                    break;
                }
				else Thread.Sleep(100);
			}

			lock (m_Queue)
				try
				{
					if (m_Thread != null) m_Thread.Abort();
					if (m_QueueEvent != null) m_QueueEvent.Close();
				}
				finally
				{
					m_QueueEvent = null;
				}
		}

		public void Enqueue(object WorkItem)
		{
			this.Enqueue(WorkItem, (WaitCallback) null);
		}

		public void Enqueue(object WorkItem, WaitCallback Processor)
		{
			// Pool members accept work only through EnqueueFromPool.
			if (m_Pool != null) throw new NotSupportedException();
			if (!m_Running && !m_AllowEnqueueBeforeStart) throw new OperationCanceledException();

			lock (m_Queue)
			{
				try
				{
					if (m_Running)
					{
						// If the instance is running but its thread is gone or no longer a
						// background thread, it gets a new thread with the saved name and
						// priority. It also gets a fresh event, which is signaled if items are
						// already waiting.
						if (m_Thread == null || (m_Thread.ThreadState & ThreadState.Background) == 0)
						{
                            System.Diagnostics.Trace.WriteLine("Invalid queue processing thread state");
							try { m_Thread.Abort(); m_QueueEvent.Close(); }
							catch {}
							m_Thread = new Thread(new ThreadStart(this.ProcessingLoop));
							m_Thread.Name = m_ThreadName;
							m_Thread.IsBackground = true;
							m_Thread.Priority = m_ThreadPriority;
							m_QueueEvent = new ManualResetEvent(m_Queue.Count > 0);
							m_Thread.Start();
						}
					}

					// A per-item processor is always wrapped with a deadline: with a delay of 500
					// ms, an item queued at time T runs no earlier than T + 500 ms.
					if (Processor != null)
					{
						QueueProcessingWorkItem ListItem;
						ListItem.WorkItem = WorkItem;
						ListItem.SequenceID = null;
						ListItem.Processor = Processor;
						ListItem.ProcessMinTime = (m_ProcessingDelay > 0) ? DateTime.UtcNow.AddMilliseconds(m_ProcessingDelay) : DateTime.MinValue;

						m_Queue.Enqueue(ListItem);
					}
					else
					{
						if (m_ProcessingDelay > 0)
						{
							QueueProcessingWorkItem ListItem;
							ListItem.WorkItem = WorkItem;
							ListItem.SequenceID = null;
							ListItem.Processor = m_Processor;
							ListItem.ProcessMinTime = DateTime.UtcNow.AddMilliseconds(m_ProcessingDelay);
							m_Queue.Enqueue(ListItem);
						}
						else
						{
							// With no delay and no custom processor, the item is stored raw and
							// goes to the default processor. An object that is already a
							// QueueProcessingWorkItem is unwrapped by the loop instead.
							m_Queue.Enqueue(WorkItem);
						}
					}
	                    
					// The event is set only on the change from empty to one item, because the loop
					// drains the whole queue each time it wakes.
					if (m_Queue.Count == 1 && m_QueueEvent != null)
						m_QueueEvent.Set();
				}
				catch {}
			}

			if (m_QueueCounter != null)
				try { m_QueueCounter.Increment(); }
				catch {}
		}

		public void EnqueueList(Queue WorkItem)
		{
			this.EnqueueList(WorkItem, null);
		}

		public void EnqueueList(Queue WorkItem, WaitCallback Processor)
		{
			// Holding the lock across the whole list keeps its items together in the queue.
			// Enqueue's own lock re-enters, because Monitor locks are reentrant.
			lock (m_Queue)
            {
                if (m_Running)
                {
                    if (m_Thread == null || (m_Thread.ThreadState & ThreadState.Background) == 0)
                    {
                        throw new InvalidOperationException("Invalid thread state");
				    }
                }
                    
				while (WorkItem.Count > 0)
				{
					// Calling Peek before Dequeue leaves an item in the source queue if Enqueue
					// throws, for example when the thread is not running.
					this.Enqueue(WorkItem.Peek(), Processor);
					WorkItem.Dequeue();
				}
			}
		}

		public void EnqueueList<T>(System.Collections.Generic.Queue<T> WorkItem)
		{
			this.EnqueueList<T>(WorkItem, null);
		}

		public void EnqueueList<T>(System.Collections.Generic.Queue<T> WorkItem, WaitCallback Processor)
		{
			lock (m_Queue)
			{
				if (m_Running)
				{
					if (m_Thread == null || (m_Thread.ThreadState & ThreadState.Background) == 0)
					{
						throw new InvalidOperationException("Invalid thread state");
					}
				}

				while (WorkItem.Count > 0)
				{
					this.Enqueue(WorkItem.Peek(), Processor);
					WorkItem.Dequeue();
				}
			}
		}

		internal void EnqueueFromPool(QueueProcessingWorkItem WorkItem)
		{
			lock (m_Queue)
			{
				if (m_Running)
				{
					if (m_Thread == null || (m_Thread.ThreadState & ThreadState.Background) == 0)
					{
						throw new InvalidOperationException("Invalid thread state");
					}
				}

				try
				{
					// Items that already carry a deadline keep it; only undated items get this
					// thread's delay.
					if (m_ProcessingDelay > 0 && WorkItem.ProcessMinTime == DateTime.MinValue)
						WorkItem.ProcessMinTime = DateTime.UtcNow.AddMilliseconds(m_ProcessingDelay);
					m_Queue.Enqueue(WorkItem);
					if (m_Queue.Count == 1) m_QueueEvent.Set();
				}
				catch (Exception) {}
			}

			if (m_QueueCounter != null)
				try { m_QueueCounter.Increment(); }
				catch {}
		}

		private void ProcessingLoop()
		{
			// Start waits for this assignment before it returns.
			m_Running = true;
            System.Diagnostics.Debug.WriteLine(String.Format("QueueProcessingThread {0} started", Thread.CurrentThread.Name));

			if (m_Monitoring != null)
				try
				{
					if (m_Pool == null)
						m_Monitoring.Log(string.Format("Queue processing thread '{0}' started standalone, fxid {1}/0x{1:x}, sysid {2}/0x{2:x}",
							Thread.CurrentThread.Name, Thread.CurrentThread.ManagedThreadId,
							AppDomainMonitor.GetCurrentThreadId()));
					else
						m_Monitoring.Log(string.Format("Queue processing thread '{0}' started for pool '{3}', fxid {1}/0x{1:x}, sysid {2}/0x{2:x}",
							Thread.CurrentThread.Name, Thread.CurrentThread.ManagedThreadId,
							AppDomainMonitor.GetCurrentThreadId(), m_Pool.Name));
				}
				catch {}

			try
			{
				while (m_Running)
				{
					m_QueueEvent.WaitOne();

					lock (m_Queue)
					{
						// The reset happens under the same lock Enqueue uses to set the event. An
						// item added later is therefore either seen by the inner loop or sets the
						// event again.
						m_QueueEvent.Reset();
						while (m_Running && m_Queue.Count > 0)
						{
							m_CurrentItem = m_Queue.Dequeue();

							// The lock is released while the item runs so callers can keep
							// enqueuing. It is taken again before the next Count check.
							Monitor.Exit(m_Queue);
							if (m_QueueCounter != null)
								try { m_QueueCounter.Decrement(); }
								catch {}

							try
							{
								if (m_CurrentItem is QueueProcessingWorkItem)
								{
									QueueProcessingWorkItem ProcItem = (QueueProcessingWorkItem) m_CurrentItem;

									// Sleeps only for whatever remains until the deadline; a
									// deadline already past gives no sleep.
									if (ProcItem.ProcessMinTime != DateTime.MinValue)
									{
										TimeSpan SleepSpan;
										try
										{
											SleepSpan = ProcItem.ProcessMinTime.Subtract(DateTime.UtcNow);
											long mSleepSpan = (long) SleepSpan.TotalMilliseconds;
											if (mSleepSpan > 0) Thread.Sleep(SleepSpan);
										}
										catch {}
									}
									ProcItem.Processor(ProcItem.WorkItem);
								}
								else
								{
									m_Processor(m_CurrentItem);
								}
							}
							catch (Exception x) { System.Diagnostics.Trace.WriteLine(x.Message); }
							if (m_ProcessingCounter != null)
								try { m_ProcessingCounter.Increment(); }
								catch {}
							if (m_TotalCounter != null)
								try { m_TotalCounter.Increment(); }
								catch {}

							if (m_Pool != null)
                            {
                                m_Pool.MemberThreadExecutedOne(this);
                            }

							Monitor.Enter(m_Queue);
							m_CurrentItem = null;
						}
					}

					// Reached when the queue is drained or a stop was requested. When m_Running is
					// false, any remaining items stay queued.
					m_LastIdle = DateTime.UtcNow;

					if (m_Pool != null)
					{
						m_Pool.MemberThreadFree(this);
					}
				}

                System.Diagnostics.Debug.WriteLine(String.Format("QueueProcessingThread {0} stopped", Thread.CurrentThread.Name));
			}
			catch (Exception x)	{ System.Diagnostics.Trace.WriteLine(x.Message, Thread.CurrentThread.Name); }

			if (m_Pool == null)
				lock (m_OutOfPoolThreads)
					m_OutOfPoolThreads.Remove(this);
			// Saved so Enqueue can rebuild a thread with the same name and priority.
			m_ThreadName = Thread.CurrentThread.Name;
			m_ThreadPriority = Thread.CurrentThread.Priority;
			// A null m_Thread is the exit signal EndStop polls for.
			m_Thread = null;

			if (m_Monitoring != null)
				try
				{
					if (m_Pool == null)
						m_Monitoring.Log(string.Format("Queue processing thread '{0}' stopped, fxid {1}/0x{1:x}, sysid {2}/0x{2:x}",
							Thread.CurrentThread.Name, Thread.CurrentThread.ManagedThreadId, 
							AppDomainMonitor.GetCurrentThreadId()));
				}
				catch {}
		}
	}		
}
