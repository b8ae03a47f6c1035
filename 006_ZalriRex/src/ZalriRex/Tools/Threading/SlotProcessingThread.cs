/*
 * Runs one background thread fed through a single hand-off slot rather than a queue. Process
 * places an item in m_NextItem and blocks the caller while the slot is still occupied. The loop
 * moves the slot's item to m_CurrentItem and signals an auto-reset idle event so one waiting
 * caller can refill the slot. It then runs the item outside the lock. The instance itself is the
 * lock for the slot, the events and the running flag. Start must be called before Process, which
 * otherwise throws. Stop clears the running flag, waits up to 10 s and then aborts the thread if
 * it is still there.
 */
using System;
using System.Threading;
using System.Collections;
using ZalriRex.Tools.Diagnostics;

namespace ZalriRex.Tools.Threading
{
	public class SlotProcessingThread
	{
		private Thread m_Thread = null;
		private ManualResetEvent m_QueueEvent = null;
		/// <summary>
		/// Auto-reset: each Set releases one blocked Process call, which then retries the slot.
		/// </summary>
		private AutoResetEvent m_IdleEvent = null;
		private WaitCallback m_Processor = null;
		/// <summary>
		/// The hand-off slot, where null means empty; this is why Process wraps a null item instead
		/// of storing it.
		/// </summary>
		private object m_NextItem = null;
		private object m_CurrentItem = null;
		private DateTime m_LastIdle = DateTime.Now;
		private bool m_Running = false;
		private PerformanceCounter m_BlockingCounter = null;
		private PerformanceCounter m_ProcessingCounter = null;
		private PerformanceCounter m_TotalCounter = null;
		internal object SequenceID = null;
		private static ArrayList m_OutOfPoolThreads = new ArrayList();

		internal static void BeginStopAll()
		{
			lock (m_OutOfPoolThreads)
				try
				{
					for (int i = 0; i < m_OutOfPoolThreads.Count; i++)
					{
						SlotProcessingThread pt = (SlotProcessingThread) m_OutOfPoolThreads[i];
						if (pt.m_Running)
						{
							pt.m_Running = false;
							pt.m_QueueEvent.Set();
						}
					}
				}
				catch {}
		}

		internal static void EndStopAll(int TimeOut)
		{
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
					for (int i = 0; i < m_OutOfPoolThreads.Count; i++)
					{
						SlotProcessingThread pt = (SlotProcessingThread) m_OutOfPoolThreads[i];
						lock (pt)
							try
							{
								pt.m_Thread.Abort();
								pt.m_QueueEvent.Close();
								pt.m_QueueEvent = null;
								pt.m_IdleEvent.Close();
								pt.m_IdleEvent = null;
							}
							catch {}
					}
				}
				catch {}
		}

		public SlotProcessingThread()
			: this(null, "QueueProcessingThread", ThreadPriority.Normal)
		{

		}

		public SlotProcessingThread(string Name)
			: this(null, "QueueProcessingThread", ThreadPriority.Normal)
		{

		}

		public SlotProcessingThread(WaitCallback Processor)
			: this(Processor, "QueueProcessingThread", ThreadPriority.Normal)
		{

		}

		public SlotProcessingThread(WaitCallback Processor, string Name)
			: this(Processor, Name, ThreadPriority.Normal)
		{

		}

		public SlotProcessingThread(WaitCallback Processor, ThreadPriority Priority)
			: this(Processor, "QueueProcessingThread", Priority)
		{
		}

		public SlotProcessingThread(WaitCallback Processor, string Name, ThreadPriority Priority)
		{
			m_Thread = new Thread(new ThreadStart(ProcessingLoop));

			m_Processor = Processor;
			m_Thread.Name = Name;
			m_Thread.IsBackground = true;
			m_Thread.Priority = Priority;
			AppDomainMonitor.HasSlotThreads = true;
		}

		public string Name
		{
			get { return m_Thread.Name; }
			set { m_Thread.Name = value; }
		}

		public int Count
		{
			// Is 1 while an item waits in the slot; the item being processed is not counted.
			get	{ return (m_NextItem == null) ? 0 : 1; }
		}

		public TimeSpan IdleTime
		{
			get	{ return DateTime.Now - this.m_LastIdle; }
		}

		public PerformanceCounter BlockingCounter
		{
			get	{ return this.m_BlockingCounter;	}
			set	{ lock (this) this.m_BlockingCounter = value; }
		}

		public PerformanceCounter TotalCounter
		{
			get	{ return this.m_TotalCounter;	}
			set	{ lock (this) this.m_TotalCounter = value; }
		}

		public PerformanceCounter ProcessingCounter
		{
			get	{ return this.m_ProcessingCounter; }
			set	{ lock (this) this.m_ProcessingCounter = value; }
		}

		public ThreadPriority Priority
		{
			get	{ return this.m_Thread.Priority; }
			set	{ this.m_Thread.Priority = value; }
		}

		public SlotProcessingThread Start()
		{
			lock (this)
				if (!m_Running)
				{
					m_QueueEvent = new ManualResetEvent(false);
					// Created signaled, so the first blocked Process call may wake once early. It
					// then finds the slot full and waits again.
					m_IdleEvent = new AutoResetEvent(true);
					m_Thread.Start();	
					// wait for the thread to start
					for (int i = 0; i < 1000 && !m_Running; i++)
						Thread.Sleep(10);
				}
			return this;
		}

		public void Stop()
		{
			this.BeginStop();
			this.EndStop(10000);
		}

		public void BeginStop()
		{
			if (m_Running)
				lock (this)
					try
					{
						m_Running = false;
						m_QueueEvent.Set();
					}
					catch {}
		}

		internal void EndStop(int TimeOut)
		{
			// Stops waiting early once the loop has cleared m_Thread or the thread is no longer
			// alive; 10000 ms allows 100 checks.
			for (int i = 0; i < TimeOut/100; i++)
			{
				Thread t = m_Thread;
				if (t == null || !t.IsAlive)
                {
                    break;
                }
				else Thread.Sleep(100);
			}

			lock (this)
				try
				{
					if (m_Thread != null) m_Thread.Abort();
					if (m_QueueEvent != null) m_QueueEvent.Close();
					if (m_IdleEvent != null) m_IdleEvent.Close();
				}
				finally
				{
					m_QueueEvent = null;
					m_IdleEvent  = null;
				}
		}

		public void Process(object WorkItem)
		{
			this.Process(WorkItem, null);
		}

		public void Process(object WorkItem, WaitCallback Processor)
		{
			if (Processor != null)
			{
				QueueProcessingWorkItem ListItem;
				ListItem.WorkItem = WorkItem;
				ListItem.SequenceID = null;
				ListItem.Processor = Processor;
				ListItem.ProcessMinTime = DateTime.MinValue;
				WorkItem = ListItem;
			}
			else if (WorkItem == null)
			{
				// A null item with no processor is wrapped with the default processor. It can then
				// occupy the slot and still reach the callback as null.
				QueueProcessingWorkItem ListItem;
				ListItem.WorkItem = null;
				ListItem.SequenceID = null;
				ListItem.Processor = m_Processor;
				ListItem.ProcessMinTime = DateTime.MinValue;
				WorkItem = ListItem;
			}
			
			if (m_QueueEvent == null || m_IdleEvent == null)
				throw new InvalidOperationException("The processing thread is not running.");

			bool Blocked = false;
			while (WorkItem != null)
			{
				lock (this)
					try
					{
						if (m_NextItem == null)
						{
							m_NextItem = WorkItem;
							// While an item is in progress the event is not set, because the loop
							// rechecks the slot after it takes the lock again.
							if (m_CurrentItem == null) m_QueueEvent.Set();
							WorkItem = null;
						}
						else
						{
							// Counts blocked callers rather than waits: raised once per blocked
							// call and lowered when that call finally hands off its item.
							if (!Blocked && m_BlockingCounter != null)
							{
								Blocked = true;
								m_BlockingCounter.Increment();
							}
						}
					}
					catch {}

				try
				{
					// Waits outside the lock until the loop empties the slot, then loops to try
					// again.
					if (WorkItem != null) m_IdleEvent.WaitOne();
				}
				catch {}
			}

			if (Blocked && m_BlockingCounter != null)
			{
				m_BlockingCounter.Decrement();
			}
		}

		private void ProcessingLoop()
		{
			m_Running = true;
			
			while (m_Running)
			{
				m_QueueEvent.WaitOne();

				lock (this)
				{
					// The reset happens under the lock Process uses to set the event, so a
					// hand-off made during processing is found by the inner loop.
					m_QueueEvent.Reset();
					while (m_Running && m_NextItem != null)
					{
						m_CurrentItem = m_NextItem;
						m_NextItem = null;
						// Releases one waiting Process call as soon as the slot is free, before
						// the current item runs.
						m_IdleEvent.Set();

						Monitor.Exit(this);
						try
						{
							if (m_CurrentItem is QueueProcessingWorkItem)
							{
								QueueProcessingWorkItem SeqItem = (QueueProcessingWorkItem) m_CurrentItem;
								// Process always stores DateTime.MinValue, so only items passed in
								// already wrapped with a deadline reach this sleep, which uses
								// local time.
								if (SeqItem.ProcessMinTime != DateTime.MinValue)
								{
									TimeSpan SleepSpan;
									try
									{
											SleepSpan = SeqItem.ProcessMinTime.Subtract(DateTime.Now);
											// A deadline already past gives a negative span that
											// Thread.Sleep rejects, and the catch then skips the
											// wait.
											Thread.Sleep(SleepSpan);
									}
									catch {}
								}
								SeqItem.Processor(SeqItem.WorkItem);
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

						Monitor.Enter(this);

						m_CurrentItem = null;
					}
				}
				m_LastIdle = DateTime.Now;
			}

			// Removed from the static list on exit, and m_Thread is cleared so EndStop stops
			// waiting.
			lock (m_OutOfPoolThreads)
				m_OutOfPoolThreads.Remove(this);

			m_Thread = null;
		}
	}
}
