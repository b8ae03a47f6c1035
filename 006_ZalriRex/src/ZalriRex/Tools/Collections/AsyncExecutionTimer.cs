/*
 * Runs a timeout callback for each registered call whose deadline passes before the call is
 * removed. Add puts a call in a key index, when its key is not null, and in a list kept sorted by
 * deadline. A sweeping thread, either private or supplied through ThreadStart, takes expired calls
 * off the head of that list and runs their callbacks. Remove marks a call processed so its
 * callback is skipped, and Set moves a deadline. The m_SortedCalls lock guards both collections.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Collections;

namespace ZalriRex.Tools.Collections
{
	using Threading;

	/// <summary>
	/// Class to watch the execution of any arbitrary code.
	/// </summary>
	internal class AsyncExecutionCall : IComparable
	{
		/// <summary>
		/// TimeOut is an absolute UTC deadline set timeOut milliseconds after creation; CompareTo
		/// orders calls by it for BinarySearch and Sort.
		/// </summary>
		internal AsyncExecutionCall(object key, object state, int timeOut, AsyncExecutionTimeoutDelegate timeoutDelegate)
		{
			Key = key;
			State = state;
			TimeoutDelegate = timeoutDelegate;
			TimeOut = DateTime.UtcNow.AddMilliseconds(timeOut);
			Processed = false;
		}

		internal DateTime TimeOut;
		internal object Key;
		internal object State;
		internal AsyncExecutionTimeoutDelegate TimeoutDelegate;
		internal bool Processed;

		/// <summary>
		/// Compares the sort modes (dates in this case) for sorting purposes
		/// </summary>
		public int CompareTo(object obj)
		{
			if (obj is AsyncExecutionCall)
				return TimeOut.CompareTo(((AsyncExecutionCall)obj).TimeOut);
			else
				return TimeOut.CompareTo(obj);
		}
	}

	/// <summary>
	/// AsynExecutionTimer, class to time out asynchronous timers.
	/// </summary>
	/// <remarks>Once a timeout state is created, it is returned to the
	/// application on the same thread. If the state needs to be deleted
	/// from the list, use the Remove method.
	/// 
	/// The disappearance of the AsyncExecutionTimer imposed by the Dispose
	/// method will cause the elimination of the thread. This mechanism
	/// forces a cancellation of the timer.
	/// </remarks>
	public class AsyncExecutionTimer : IDisposable
	{
		#region Static accessors

		private static AsyncExecutionTimer m_GlobalPool;

		public static AsyncExecutionTimer Global
		{
			get
			{
				// Created lazily under a lock on the type, the same lock Dispose takes.
				lock (typeof(AsyncExecutionTimer))
				{
					if (m_GlobalPool == null)
						m_GlobalPool = new AsyncExecutionTimer();
					return m_GlobalPool;
				}
			}
			set
			{
				lock (typeof(AsyncExecutionTimer))
				{
					m_GlobalPool = value;
				}
			}
		}
		#endregion

		#region Construction
		/// <summary>
		/// Milliseconds between sweeps; Dispose also waits this plus 1000 ms for the thread to
		/// stop, 1100 ms by default.
		/// </summary>
		private int m_CheckTime = 100;
		private SortedList m_SortedCalls = new SortedList();
		private ArrayList m_TimedCalls = new ArrayList();
		private Tools.Threading.ControlledThread m_Thread;

		public AsyncExecutionTimer()
			: this(true)
		{
		}

		public AsyncExecutionTimer(int checkTime)
			: this(true)
		{
			m_CheckTime = checkTime;
		}

		/// <summary>
		/// With no private thread, expiries are only processed when the caller runs the delegate
		/// from ThreadStart on its own ControlledThread.
		/// </summary>
		public AsyncExecutionTimer(bool privateThread)
		{
			if (privateThread)
			{
				m_Thread = new ControlledThread(new ControlledThreadStart(CheckTimeout), "AsyncExecutionPool", ThreadPriority.BelowNormal);
				m_Thread.Start();
			}
		}

		~AsyncExecutionTimer()
		{
			Dispose();
		}

		public ControlledThreadStart ThreadStart
		{
			get
			{
				return new ControlledThreadStart(CheckTimeout);
			}
		}
		#endregion

		#region Timeout Monitor
		/// <summary>
		/// The inner loop drains every expired call from the head of the deadline list. The outer
		/// loop repeats after each Wait that returns true, and does a single sweep when owner is
		/// null.
		/// </summary>
		private void CheckTimeout(ControlledThread owner)
		{
			AsyncExecutionCall call = null;
			do
			{
				while (true)
				{
					#region Get Expired Call
					lock (m_SortedCalls)
					{
						if (m_TimedCalls.Count == 0)
							break;

						call = (AsyncExecutionCall)m_TimedCalls[0];
						if (call.TimeOut > DateTime.UtcNow)
							break;

						m_TimedCalls.RemoveAt(0);
						// A call already marked processed was dropped from the key index by
						// Remove.
						if (call.Key != null &&
							!call.Processed)
						{
							if (m_SortedCalls.ContainsKey(call.Key))
								m_SortedCalls.Remove(call.Key);
						}
					}
					#endregion
					#region Execute Timeout Call
					// The callback runs outside the lock, so other threads are not held up while
					// it runs; a failure is logged and the sweep goes on.
					try
					{
						if (!call.Processed)
						{
							call.TimeoutDelegate(call.State);
						}
					}
					catch (Exception e)
					{
						Debug.WriteLine(e.ToString(), "AsyncExecutionTimer");
					}
					#endregion
				}
			} while (owner != null && owner.Wait(m_CheckTime));
		}
		#endregion

		#region Public Access Rules (this[], Add (...), Remove (...))
		/// <summary>
		/// Access to the AsyncExecutionState
		/// </summary>
		public object this[object key]
		{
			get
			{
				AsyncExecutionCall call;
				lock (m_SortedCalls)
				{
					call = (AsyncExecutionCall)m_SortedCalls[key];
					if (call != null)
						return call.State;
				}
				return null;
			}
		}

		/// <summary>
		/// Creates an AsyncExecutionState and starts the timeout.
		/// </summary>
		public void Add(object key, object state, int timeout, AsyncExecutionTimeoutDelegate timeoutDelegate)
		{
			AsyncExecutionCall call;
			int index;
			lock (m_SortedCalls)
			{
				call = new AsyncExecutionCall(key, state, timeout, timeoutDelegate);
				// A null key is allowed, but such a call can't be reached by the indexer, Set or
				// Remove. A duplicate key throws here, before the call reaches the deadline list.
				if (call.Key != null)
					m_SortedCalls.Add(key, call);
				// A negative result is the complement of the insert point. Example: deadlines t1
				// and t3 with a new t2 give ~1, so the call goes at index 1; an equal deadline is
				// inserted before the match.
				if ((index = m_TimedCalls.BinarySearch(call)) < 0)
					m_TimedCalls.Insert(~index, call);
				else
					m_TimedCalls.Insert(index, call);
			}
		}

		/// <summary>
		/// Updates the timeout of an existing AsyncExecutionState.
		/// </summary>
		public bool Set(object key, int timeout)
		{
			int index;
			AsyncExecutionCall call;
			lock (m_SortedCalls)
			{
				index = m_SortedCalls.IndexOfKey(key);
				if (index >= 0)
				{
					call = (AsyncExecutionCall)m_SortedCalls.GetByIndex(index);
					if (call != null)
					{
						call.TimeOut = DateTime.UtcNow.AddMilliseconds(timeout);
						// The changed deadline leaves the entry out of order, so the whole list is
						// re-sorted.
						m_TimedCalls.Sort();
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Removes an existing AsyncExecutionState 
		/// </summary>
		public object Remove(object key)
		{
			int index;
			AsyncExecutionCall call;
			lock (m_SortedCalls)
			{
				index = m_SortedCalls.IndexOfKey(key);
				if (index >= 0)
				{
					call = (AsyncExecutionCall)m_SortedCalls.GetByIndex(index);
					if (call != null)
					{
						// The call stays in the deadline list; this flag makes the sweep drop it
						// without running its callback.
						call.Processed = true;
						m_SortedCalls.RemoveAt(index);
						return call.State;
					}
				}
				return null;
			}
		}

		#endregion

		#region Cleanup (IDisposable)
		/// <summary>
		/// I need to clean the garbage of the thread API to allow the calling executable
		/// to end properly.
		/// </summary>
		public void Dispose()
		{
			lock (typeof(AsyncExecutionTimer))
			{
				if (m_Thread != null)
				{
					m_Thread.Stop(m_CheckTime + 1000);
					m_Thread = null;
				}
				GC.SuppressFinalize(this);
			}
		}
		#endregion
	}
}
