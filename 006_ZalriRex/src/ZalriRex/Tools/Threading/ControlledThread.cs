/*
 * Runs a delegate on a background thread that is asked to stop through a manual-reset event and is
 * aborted if it does not finish in time. Start must come before any Wait or Stop, since it creates
 * the event. The delegate is expected to poll Wait and return once it reports false. Each running
 * thread registers itself in the static m_RunningThreads list for its lifetime, keeping the
 * optional counter and log in step. StopAll signals every registered thread, polls until the list
 * empties or time runs out, then aborts the rest.
 */
using System;
using System.Collections;
using System.Threading;
using System.Net.Sockets;
using ZalriRex.Tools.Diagnostics;

namespace ZalriRex.Tools.Threading
{

	public class ControlledThread
	{

		/// <summary>
		/// Threads currently inside ThreadMethod; this list is also the lock for the other statics.
		/// </summary>
		private static ArrayList					m_RunningThreads		= new ArrayList();
		private static PerformanceCounter			m_ThreadsCounter		= null;
		private static IMonitoring					m_Monitoring			= null;

		private Thread								m_Thread				= null;
		private ControlledThreadStart				m_Start					= null;
		private ManualResetEvent					m_StopEvent				= null;

		public static int ThreadCount
		{
			get
			{
				lock (m_RunningThreads)
				{
					return m_RunningThreads.Count;
				}
			}
		}

		public static PerformanceCounter ThreadsCounter
		{
			get
			{
				return m_ThreadsCounter;
			}
			set
			{
				lock (m_RunningThreads)
				{
					m_ThreadsCounter = value;
					if (m_ThreadsCounter != null)
					{
						try
						{
							// Seeds the counter with the current count so the Increment and
							// Decrement calls in ThreadMethod keep it accurate.
							m_ThreadsCounter.RawValue = m_RunningThreads.Count;
						}
						catch {}
					}
				}
			}
		}

		public static IMonitoring Monitoring
		{
			get
			{
				lock (m_RunningThreads)
				{
					return m_Monitoring;
				}
			}
			set
			{
				lock (m_RunningThreads)
				{
					m_Monitoring = value;
				}
			}
		}

		public static void StopAll(TimeSpan Timeout)
		{
			BeginStopAll();
			EndStopAll((int) Timeout.TotalMilliseconds);
		}

		public static void StopAll(int Timeout)
		{
			BeginStopAll();
			EndStopAll(Timeout);
		}

		internal static void BeginStopAll()
		{
			lock (m_RunningThreads)
			{
				for (int i = 0; i < m_RunningThreads.Count; ++i)
				{
					try
					{
						ControlledThread ct = (ControlledThread)m_RunningThreads[i];
						lock (ct)
						{
							ct.m_StopEvent.Set();
						}
					}
					catch {}
				}
			}
		}

		internal static void EndStopAll(int Timeout)
		{
			int i;

			// Polls in 100 ms steps: a Timeout of 1000 allows 10 checks, one under 100 allows
			// none.
			for (i = 0; i < (Timeout / 100); ++i)
			{
				lock (m_RunningThreads)
				{
					if (m_RunningThreads.Count == 0)
						break;
				}

				Thread.Sleep(100);
			}

			// Each aborted thread removes itself in its finally block.
			lock (m_RunningThreads)
			{
				for (i = 0; i < m_RunningThreads.Count; ++i)
				{
					try
					{
						((ControlledThread)m_RunningThreads[i]).m_Thread.Abort();
					}
					catch {}
				}
			}
		}

		protected ControlledThread() {}

		public ControlledThread(ControlledThreadStart Start)
			: this(Start, String.Empty, ThreadPriority.Normal)
		{}

		public ControlledThread(ControlledThreadStart Start, String Name)
			: this(Start, Name, ThreadPriority.Normal)
		{}

		public ControlledThread(ControlledThreadStart Start, String Name, ThreadPriority Priority)
		{
			m_Start = Start;
			m_Thread = new Thread(new ThreadStart(this.ThreadMethod));
			m_Thread.Name = Name;
			m_Thread.Priority = Priority;
			// Background, so a running thread does not keep the process alive.
			m_Thread.IsBackground = true;

			AppDomainMonitor.HasControlledThreads = true;
		}

		public WaitHandle StopWaitHandle
		{
			get
			{
				return m_StopEvent;
			}
		}

		//public method to wait indefinitely for stop event
		public bool Wait()
		{
			//fine since member never changes
			return m_StopEvent.WaitOne();
		}

		// public methods to wait for the stop event
		public bool Wait(int Timeout)
		{
			//fine since member never changes
			return !m_StopEvent.WaitOne(Timeout, false);
		}

		// public methods to wait for the stop event
		public bool Wait(TimeSpan Timeout)
		{
			//fine since member never changes
			return !m_StopEvent.WaitOne(Timeout, false);
		}

		// public methods to wait for the stop event
		public bool Wait(int Timeout, bool ExitContext)
		{
			//fine since member never changes
			return !m_StopEvent.WaitOne(Timeout, ExitContext);
		}

		// public methods to wait for the stop event
		public bool Wait(TimeSpan Timeout, bool ExitContext)
		{
			//fine since member never changes
			return !m_StopEvent.WaitOne(Timeout, ExitContext);
		}

		public ControlledThread Start()
		{
			// lock the instance while starting
			lock (this)
			{
				// create a new stop event
				m_StopEvent = new ManualResetEvent(false);
				// start the thread
				m_Thread.Start();
			}

			// Returns the instance so construction and start can be chained.
			return this;
		}

		public void Stop(int Timeout)
		{
			// lock the instance while stopping
			lock (this)
			{
				// Makes the delegate's Wait calls return false; the loop then sleeps in 100 ms
				// steps, so a Timeout of 250 waits at most 200 ms.
				m_StopEvent.Set();

				// wait for the thread to finish
				for (int i = 0; i < Timeout / 100 && m_Thread != null; ++i)
					Thread.Sleep(100);

				// ThreadMethod clears m_Thread when it ends, so a value still set here means the
				// thread outlived the timeout.
				if (m_Thread != null)
				{
					try
					{
						m_Thread.Abort();
					}
					catch {}
				}

				// With the event closed and nulled and m_Thread cleared, this instance can no
				// longer be waited on or started.
				m_StopEvent.Close();
				m_StopEvent = null;
				m_Thread = null;
			}
		}

		public void Stop(TimeSpan Timeout)
		{
			Stop((int)Timeout.TotalMilliseconds);
		}

		protected void ThreadMethod()
		{
			lock (m_RunningThreads)
			{
				if (m_Monitoring != null)
				{
					try
					{
						m_Monitoring.Log(String.Format("Controlled thread '{0}' started, fxid {1}/0x{1:x}, sysid {2}/0x{2:x}",
							Thread.CurrentThread.Name, Thread.CurrentThread.ManagedThreadId, AppDomainMonitor.GetCurrentThreadId()));
					}
					catch {}
				}

				m_RunningThreads.Add(this);
				if (m_ThreadsCounter != null)
				{
					try
					{
						// update the counter with new count
						m_ThreadsCounter.Increment();
					}
					catch {}
				}
			}

			try
			{
				// Passes this instance so the delegate can poll the stop event.
				m_Start(this);

				lock (m_RunningThreads)
				{
				}
			}
			catch (ThreadAbortException)
			{
				// Abort lands here; the runtime rethrows ThreadAbortException once this catch
				// ends, after the finally has run.
				lock (m_RunningThreads)
				{
					if (m_Monitoring != null)
					{
						try
						{
							m_Monitoring.Log(String.Format("Controlled thread '{0}' aborted, fxid {1}/0x{1:x}, sysid {2}/0x{2:x}",
								Thread.CurrentThread.Name, Thread.CurrentThread.ManagedThreadId, AppDomainMonitor.GetCurrentThreadId()));
						}
						catch {}
					}
				}
			}
			finally
			{
				lock (m_RunningThreads)
				{
					// Removal is what ThreadCount and EndStopAll see as the thread having
					// finished.
					m_RunningThreads.Remove(this);
					if (m_ThreadsCounter != null)
					{
						try
						{
							// update the counter with new count
							m_ThreadsCounter.Decrement();
						}
						catch {}
					}

					if (m_Monitoring != null)
					{
						try
						{
							m_Monitoring.Log(String.Format("Controlled thread '{0}' terminated, fxid {1}/0x{1:x}, sysid {2}/0x{2:x}",
								Thread.CurrentThread.Name, Thread.CurrentThread.ManagedThreadId, AppDomainMonitor.GetCurrentThreadId()));
						}
						catch {}
					}

					m_Thread = null;
				}
			}
		}

	}
}
