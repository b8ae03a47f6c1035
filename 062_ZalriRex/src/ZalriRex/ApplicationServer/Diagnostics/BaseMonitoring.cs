/*
 * Formats log and alert records and hands them to a low-priority background queue thread, which
 * passes each record to the derived class's TraceItem. Every Log or Alert call builds a
 * five-element record holding the alert flag, the call time, a snapshot of the calling thread's
 * context path, the text and the managed thread id. The context stack, its cached joined string, a
 * hold queue and a lock count are kept per thread, in a data slot owned by this instance. While a
 * thread's lock count is above zero, its records wait in the hold queue, and they are queued
 * together when LeaveLock brings the count back to zero.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Diagnostics;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using System.Threading;


using ZalriRex.Tools.Threading;


namespace ZalriRex.ApplicationServer.Diagnostics
{

	public abstract class BaseMonitoring
		: MarshalByRefObject, IMonitoring 
	{
		/// <summary>
		/// Shared by every instance and read by derived writers as a composite format string. The
		/// default prints the time as day-month-year with milliseconds and the thread id as four
		/// hex digits, followed by the context and the text.
		/// </summary>
		protected static string m_LogFormat;

		static BaseMonitoring()
		{

			// Errors while reading configuration are ignored, so a missing or unreadable setting
			// falls through to the default below.
			try
			{
				m_LogFormat = ConfigurationManager.AppSettings["MonitoringFormat"];

			}
			catch
			{
			}

			if (string.IsNullOrEmpty(m_LogFormat))
			{
				m_LogFormat = "{0:dd-MM-yyyy HH:mm:ss.fff}\t{1:X4}\t{2}\t{3}";
			}
		}

		[DllImport("kernel32.dll")] private static extern int GetCurrentThreadId();

		private MonitoringLevel m_LogLevel;
		private MonitoringLevel m_AlertLevel;
		/// <summary>
		/// Defaults to true; derived writers such as ConsoleMonitoring read it through LogAlerts to
		/// decide whether alert records are written.
		/// </summary>
		private bool m_LogAlerts = true;
		private QueueProcessingThread m_Thread;
		private LocalDataStoreSlot m_DataSlot;
		/// <summary>
		/// Joins stacked contexts in ContextString; with "A" entered and then "B", the path is
		/// "B/A", because the most recent context comes first.
		/// </summary>
		private string m_ContextSeparator = "/";

		
		protected abstract void TraceItem(object[] logData);

		/// <summary>
		/// The worker thread is started before any record can be queued. A fresh unnamed slot per
		/// instance keeps each monitor's per-thread context separate from other monitors.
		/// </summary>
		protected BaseMonitoring()
		{
			m_Thread = new QueueProcessingThread(new WaitCallback(InternalTraceItem), 
              "Monitoring thread", ThreadPriority.Lowest);
			m_Thread.Start();
			m_DataSlot = Thread.AllocateDataSlot();
		}

		protected class ContextData
		{
			public Stack m_ContextStack;
			public string m_ContextString;
			public Queue m_TempQueue;
			public int m_LockCount;
		}

		/// <summary>
		/// Lazily creates the calling thread's state on first use, so each thread starts with an
		/// empty context and a lock count of zero.
		/// </summary>
		protected ContextData GetContextData()
		{
			ContextData contextData = (ContextData)Thread.GetData(m_DataSlot);
			if (contextData==null)
			{
				contextData = new ContextData();
				contextData.m_ContextStack = new Stack();
				contextData.m_ContextString = null;
				contextData.m_TempQueue = new Queue();
				contextData.m_LockCount = 0;
				Thread.SetData(m_DataSlot,contextData);
			}
			return contextData;
		}

		
		#region IMonitoring Verbose

		public MonitoringLevel LogLevel
		{
			get { return m_LogLevel; }
			set { m_LogLevel = value; }
		}

		/// <summary>
		/// Runs on the queue thread; swallowing exceptions keeps one failing record from reaching
		/// that thread.
		/// </summary>
		private void InternalTraceItem(Object logData)
		{
			try
			{
				TraceItem((object [])logData);
			}
			catch
			{
			}
		}

		/// <summary>
		/// If Enqueue throws OperationCanceledException or NullReferenceException, the record is
		/// dropped and the logging call still returns normally.
		/// </summary>
		private void EnqueueLogData(object [] data)
		{
			try
			{
				m_Thread.Enqueue(data);
			}
			catch(OperationCanceledException)
			{

			}
			catch(NullReferenceException)
			{
			}
		}

		/// <summary>
		/// Indices into the record array built by NewLogData; derived TraceItem implementations
		/// read fields by these constants.
		/// </summary>
		protected static class LogData
		{
			public const int IsAlert = 0;
			public const int Time = 1;
			public const int ContextString = 2;
			public const int Text = 3;
			public const int ThreadID = 4;

			public static object[] NewLogData(bool isAlert, string contextString, string text)
			{
				// The time and thread id are taken at the call, not when the queue thread writes
				// the record.
				return new object[]{isAlert,DateTime.Now,contextString,text,Thread.CurrentThread.ManagedThreadId};
			}
		}

		public void Log(string text)
		{
			ContextData contextData = GetContextData();
			object [] data = LogData.NewLogData(
				false,
				this.ContextString,
				text);
			// Inside an EnterLock/LeaveLock span the record is held per thread rather than queued,
			// so held lines are queued later as one group.
			if (contextData.m_LockCount==0)
			{
				EnqueueLogData(data);
			} 
			else
			{
				contextData.m_TempQueue.Enqueue(data);
			}
		}

		public void Log(string text, MonitoringLevel level)
		{
			// Levels are bit flags: a call passes when any of its bits is also set in LogLevel.
			if((level & m_LogLevel) != 0)
				Log(text);
		}

		/// <summary>
		/// The context is pushed only for this one record and popped right after; ContextString is
		/// captured inside Log(text).
		/// </summary>
		public void Log(string text, string context)
		{
			EnterContext(context);
			Log(text);   
			LeaveContext();
		}

		

		public void Log(string text, string context, MonitoringLevel level)
		{
			// Filtering happens before the push, so a rejected call leaves the context stack
			// untouched.
			if((level & m_LogLevel) != 0)
			{
				EnterContext(context);
				Log(text);
				LeaveContext();
			}
		}

		#endregion

		#region IMonitoring Item

		public void Log(object item)
		{
			if (item!=null)
			{
				try
				{
					// Each array element becomes its own record by recursion, so nested arrays are
					// flattened. Elements arrive typed as object, so a byte inside an array is
					// logged through ToString, not as hex. Null elements are skipped by the null
					// check.
					if (item.GetType().IsArray)
					{
						IEnumerator enumerator = ((Array)item).GetEnumerator();
                        
						if (enumerator!=null)
						{
							while (enumerator.MoveNext())
							{
								Log(enumerator.Current);
							}
						}
					}
					else
					{
						// Exceptions thrown by ToString are caught below and the item is silently
						// not logged.
						Log(item.ToString());
					}
				}
				catch
				{


				}
			}
		}

		public void Log(object item, MonitoringLevel level)
		{
			if((level & m_LogLevel) != 0)
				Log(item);
		}

		public void Log(object item, string context)
		{
			EnterContext(context);
			Log(item);   
			LeaveContext();
		}

		public void Log(object item, string context, MonitoringLevel level)
		{
			if((level & m_LogLevel) != 0)
			{
				EnterContext(context);
				Log(item);
				LeaveContext();
			}
		}

		#endregion

		#region IMonitoring Binary

		public void Log(byte[] data)
		{
			if (data != null)
			{
				// Encodes each byte as two uppercase hex digits, high nibble first. For 0x3C, the
				// high nibble 3 gives '0'+3 = '3', and the low nibble 12 gives 'A'+12-10 = 'C'. An
				// empty array logs an empty string; a null array logs nothing.
				char[] charData = new char[data.Length*2];
				int nSrc = 0;
				int nDst = 0;
				while(nSrc< data.Length)
				{
					int c;
					c = ((data[nSrc]>>4) & 0x0f);
					charData[nDst] = (char)(c>9?'A'+c-10:'0'+c);
					c = (data[nSrc] & 0x0f);
					charData[nDst+1] = (char)(c>9?'A'+c-10:'0'+c);
					nSrc++;
					nDst += 2;
				}
				
				Log(new String(charData));
			}
		}

		public void Log(byte[] data, MonitoringLevel level)
		{
			if((level & m_LogLevel) != 0)
				Log(data);
		}

		public void Log(byte[] data, string context)
		{
			EnterContext(context);
			Log(data);   
			LeaveContext();
		}

		public void Log(byte[] data, string context,MonitoringLevel level)
		{
			if((level & m_LogLevel) != 0)
			{
				EnterContext(context);
				Log(data);
				LeaveContext();
			}
		}

		#endregion

		#region IMonitoring Exception

		/// <summary>
		/// With the Exception flag in LogLevel, the message is logged with its stack trace
		/// flattened to one line, then one "INNER: " record for the direct inner exception.
		/// Otherwise only the message is logged, so this overload never drops the exception
		/// entirely. The item is dereferenced without a null check.
		/// </summary>
		public void Log(Exception item)
		{
			if ((m_LogLevel & MonitoringLevel.Exception) != 0)
			{
				if (item.StackTrace!=null)
				{
					Log(item.Message+item.StackTrace.Replace("\r\n",","));
				}
				else
				{
					Log(item.Message);
				}

				if (item.InnerException!=null)
				{
					if (item.InnerException.StackTrace!=null)
					{
						Log("INNER: "+item.InnerException.Message+item.InnerException.StackTrace.Replace("\r\n",","));
					}
					else
					{
						Log("INNER: "+item.InnerException.Message);
					}
				}
			}
			else
			{
				Log(item.Message);
			}
		}

		public void Log(Exception item, MonitoringLevel level)
		{
			if((level & m_LogLevel) != 0)
				Log(item);
		}

		public void Log(Exception item, string context)
		{
			EnterContext(context);
			Log(item);   
			LeaveContext();
		}

		public void Log(Exception item, string context, MonitoringLevel level)
		{
			if((level & m_LogLevel) != 0)
			{
				EnterContext(context);
				Log(item);
				LeaveContext();
			}
		}

		#endregion

		#region IMonitoring Context

		/// <summary>
		/// A null context is pushed as an empty string, so every push has a matching pop. Clearing
		/// the cache forces ContextString to rebuild on its next read.
		/// </summary>
		public void EnterContext(string context)
		{
			ContextData contextData = GetContextData();
			if (context != null)
			{
				contextData.m_ContextStack.Push(context);
			}
			else
			{
				contextData.m_ContextStack.Push(string.Empty);
			}
			contextData.m_ContextString = null;
		}

		/// <summary>
		/// Must be balanced with a prior EnterContext on the same thread; Stack.Pop throws on an
		/// empty stack.
		/// </summary>
		public void LeaveContext()
		{
			ContextData contextData = GetContextData();
			contextData.m_ContextStack.Pop();
			contextData.m_ContextString = null;
		}

		public string [] Context
		{
			get
			{
				ContextData contextData = GetContextData();
				string [] strings = new string[contextData.m_ContextStack.Count];
				// Stack.CopyTo copies in pop order, so the array starts with the innermost
				// context.
				contextData.m_ContextStack.CopyTo(strings,0);
				return strings;
			}
		}

		public string ContextString
		{
			get
			{
				ContextData contextData = GetContextData();
				// The joined path is rebuilt only after EnterContext or LeaveContext has cleared
				// it, which keeps repeated logging under one context cheap.
				if (contextData.m_ContextString==null)
				{
					string [] strings = new string[contextData.m_ContextStack.Count];
					contextData.m_ContextStack.CopyTo(strings,0);
					contextData.m_ContextString = string.Join(m_ContextSeparator,strings);
				}
				return contextData.m_ContextString;
			}
		}

		#endregion

		#region IMonitoring Alert

		/// <summary>
		/// Зохих лог бичих түвшин.
		/// </summary>
		public MonitoringLevel AlertLevel
		{
			get { return m_AlertLevel; }
			set { m_AlertLevel = value; }
		}

		/// <summary>
		/// Анхааруулга газруулах.
		/// </summary>
		/// <param name="text"></param>
		public void Alert(string text)
		{
			// Same path as Log(string) except the flag marks the record as an alert; level
			// filtering for alerts uses AlertLevel instead of LogLevel.
			ContextData contextData = GetContextData();
			object [] data = LogData.NewLogData(
				true,
				this.ContextString,
				text);
			if (contextData.m_LockCount==0)
			{
				EnqueueLogData(data);
			} 
			else
			{
				contextData.m_TempQueue.Enqueue(data);
			}
		}

		/// <summary>
		/// Тохирох түвшинээс хамааран анхааруулга бичнэ.
		/// </summary>
		/// <param name="text"></param>
		/// <param name="level"></param>
		public void Alert(string text, MonitoringLevel level)
		{
			if ((level & m_AlertLevel) != 0)
			{
				Alert(text);
			}
		}

		public void Alert(string text, string context)
		{
			EnterContext(context);
			Alert(text);   
			LeaveContext();
		}

		public void Alert(string text, string context, MonitoringLevel level)
		{
			if ((level & m_AlertLevel) != 0)
			{
				EnterContext(context);
				Alert(text);
				LeaveContext();
			}
		}
		
		/// <summary>
		/// Анхааруулга газруулах.
		/// </summary>
		/// <param name="item"></param>
		public void Alert(object item)
		{
			if (item!=null)
			{
				try
				{
					if (item.GetType().IsArray)
					{
						IEnumerator enumerator = ((Array)item).GetEnumerator();
                        
						if (enumerator!=null)
						{
							while (enumerator.MoveNext())
							{
								Alert(enumerator.Current);
							}
						}
					}
					else
					{
						Alert(item.ToString());
					}
				}
				catch
				{


				}
			}
		}

		/// <summary>
		/// Тохирох түвшинээс хамааран анхааруулга бичнэ.
		/// </summary>
		/// <param name="item"></param>
		/// <param name="level"></param>
		public void Alert(object item, MonitoringLevel level)
		{
			if ((level & m_AlertLevel) != 0)
			{
				Alert(item);
			}
		}

		public void Alert(object item, string context)
		{
			EnterContext(context);
			Alert(item);   
			LeaveContext();
		}

		public void Alert(object item, string context, MonitoringLevel level)
		{
			if ((level & m_AlertLevel) != 0)
			{
				EnterContext(context);
				Alert(item);
				LeaveContext();
			}
		}

		/// <summary>
		/// Анхааруулга газруулах.
		/// </summary>
		/// <param name="data"></param>
		public void Alert(byte[] data)
		{
			if (data != null)
			{
				char[] charData = new char[data.Length*2];
				int nSrc = 0;
				int nDst = 0;
				while(nSrc< data.Length)
				{
					int c;
					c = ((data[nSrc]>>4) & 0x0f);
					charData[nDst] = (char)(c>9?'A'+c-10:'0'+c);
					c = (data[nSrc] & 0x0f);
					charData[nDst+1] = (char)(c>9?'A'+c-10:'0'+c);
					nSrc++;
					nDst += 2;
				}
				
				Alert(new String(charData));
			}
		}

		/// <summary>
		/// Тохирох түвшинээс хамааран анхааруулга бичнэ.
		/// </summary>
		/// <param name="data"></param>
		/// <param name="level"></param>

		public void Alert(byte[] data, MonitoringLevel level)
		{
			if ((level & m_AlertLevel) != 0)
			{
				Alert(data);
			}
		}

		public void Alert(byte[] data, string context)
		{
			EnterContext(context);
			Alert(data);   
			LeaveContext();
		}

		public void Alert(byte[] data, string context,MonitoringLevel level)
		{
			if ((level & m_AlertLevel) != 0)
			{
				EnterContext(context);
				Alert(data);
				LeaveContext();
			}
		}

		/// <summary>
		/// Анхааруулга газруулах.
		/// </summary>
		/// <param name="item"></param>
		public void Alert(Exception item)
		{
			// Whether the stack trace is appended depends on LogLevel's Exception flag, not on
			// AlertLevel. No inner-exception record is produced here.
			if ((m_LogLevel & MonitoringLevel.Exception) != 0 && item.StackTrace != null)
			{
				Alert(item.Message+item.StackTrace.Replace("\r\n",","));
			}
			else
			{
				Alert(item.Message);
			}
			
		}

		/// <summary>
		/// Тохирох түвшинээс хамааран анхааруулга бичнэ.
		/// </summary>
		/// <param name="item"></param>
		/// <param name="level"></param>
		public void Alert(Exception item, MonitoringLevel level)
		{
			if ((level & m_AlertLevel) != 0)
			{
				Alert(item);
			}
		}

		public void Alert(Exception item, string context)
		{
			EnterContext(context);
			Alert(item);   
			LeaveContext();
		}

		public void Alert(Exception item, string context, MonitoringLevel level)
		{
			if ((level & m_AlertLevel) != 0)
			{
				EnterContext(context);
				Alert(item);
				LeaveContext();
			}
	

		}

		/// <summary>
		/// Анхааруулга бичихгүй болговол <code>false</code>, үгүй бол 
		/// <code>true</code> утга олгох.
		/// </summary>
		public bool LogAlerts
		{
			get { return m_LogAlerts; }
			set { m_LogAlerts = value; }
		}

		#endregion

		#region IMonitoring Locked

		/// <summary>
		/// Counts nest: two calls give 2, and held records are queued only when LeaveLock returns
		/// to 0. Returns the new count.
		/// </summary>
		public int EnterLock()
		{
			ContextData contextData = GetContextData();
			int count = contextData.m_LockCount;
			++count;
			contextData.m_LockCount = count;
			return count;
		}

		public int EnterLock(string context)
		{
			ContextData contextData = GetContextData();
			// Pushes the context in addition to raising the count; LeaveLock does not pop it.
			EnterContext(context);
			int count = contextData.m_LockCount;
			++count;
			contextData.m_LockCount = count;
			return count;
		}

		public int LeaveLock()
		{
			ContextData contextData = GetContextData();
			int count = contextData.m_LockCount;
			--count;
			contextData.m_LockCount = count;
			// Example: EnterLock gives 1, two Log calls are held, and LeaveLock gives 0, so both
			// records go to the worker in a single EnqueueList call.
			if (count == 0)
			{
				try
				{
					m_Thread.EnqueueList(contextData.m_TempQueue);
				}
				catch(OperationCanceledException)
				{

				}
				catch(NullReferenceException)
				{
				}
				// Cleared even when EnqueueList threw, so those held records are discarded rather
				// than carried into the next lock span.
				contextData.m_TempQueue.Clear();
			}
			return contextData.m_LockCount;
		}

		#endregion

		#region IMonitoring Thread

		/// <summary>
		/// Reads and sets the priority of the worker thread started in the constructor, which
		/// begins at Lowest.
		/// </summary>
		public ThreadPriority Priority
		{
			get 
			{  
				return m_Thread.Priority;   
			}

			set 
			{ 
				m_Thread.Priority = value; 
			}
		}

		#endregion
	}
}
