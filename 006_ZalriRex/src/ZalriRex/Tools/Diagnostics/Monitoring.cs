/*
 * Log and Alert overloads turn strings, objects, arrays, bytes and exceptions into records, and a
 * low-priority queue thread passes each record to a subclass's TraceItem. Each record is an object
 * array stamped at call time with the time, the managed thread id and the calling thread's context
 * string. Context names and a lock counter are kept per thread in a data slot, so nesting on one
 * thread never affects another. While a thread's lock count is above zero, its records are held
 * back and then released together when the count returns to zero. Console, Trace and
 * reflection-based subclasses supply the output.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;

namespace ZalriRex.Tools.Diagnostics
{

	/// <summary>
	/// Summary description for Monitoring.
	/// </summary>
	public abstract class BaseMonitoring: IMonitoring

    {

        //Make sure these variables are created before any other static variable and methods as well as the static constructor!
        protected static string m_LogFormat;

        /// <summary>
        /// If MonitoringFormat is empty or missing, the fallback format is: time as day-month-year
        /// with milliseconds, managed thread id as four hex digits (thread 10 prints 000A),
        /// context, then text, separated by tabs.
        /// </summary>
        static BaseMonitoring()
        {
            try
            {
                m_LogFormat = System.Configuration.ConfigurationManager.AppSettings["MonitoringFormat"];
            }
            catch { };
            if (String.IsNullOrEmpty(m_LogFormat)) m_LogFormat = "{0:dd-MM-yyyy HH:mm:ss.fff}\t{1:X4}\t{2}\t{3}";
        }

        private MonitoringLevel m_LogLevel;
        private MonitoringLevel m_AlertLevel;
        private bool m_LogAlerts = true;

        private ZalriRex.Tools.Threading.QueueProcessingThread m_Thread;
        private string m_ContextSeparator = "/";

        private LocalDataStoreSlot m_DataSlot;

		protected BaseMonitoring()
		{
            // Each instance owns its own queue thread and data slot, so contexts and held records
            // from different instances never mix. InternalTraceItem runs on that queue thread.
            m_Thread=new ZalriRex.Tools.Threading.QueueProcessingThread(new WaitCallback(InternalTraceItem), "Monitoring thread", ThreadPriority.Lowest);
			m_Thread.Start();
            m_DataSlot = Thread.AllocateDataSlot();
		}

        /// <summary>
        /// Creates the calling thread's ContextData on first use, so every public method can rely
        /// on it being there.
        /// </summary>
        protected ContextData GetContextData()
        {
            ContextData data = (ContextData)Thread.GetData(m_DataSlot);
            if (data==null)
            {
                data=new ContextData();
                data.m_ContextStack = new Stack();
                data.m_ContextString = null;
                data.m_TempQueue=new Queue();
                data.m_LockCount=0;
                Thread.SetData(m_DataSlot, data);
            }
            return data;
        }

        protected class ContextData
        {
            public Stack m_ContextStack;
            public string m_ContextString;
            public Queue m_TempQueue;
            public int m_LockCount;
        }

        /// <summary>
        /// Index of each field in a record array; NewLogData must build the array in this same
        /// order. Each TraceItem chooses its own format argument order.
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
                return new object[] { isAlert, DateTime.Now, contextString, text, Thread.CurrentThread.ManagedThreadId };
            }
        }

        public MonitoringLevel LogLevel { get { return m_LogLevel; } set { m_LogLevel = value; } }

        protected abstract void TraceItem(object[] logData);

        /// <summary>
        /// Exceptions from TraceItem are discarded here so they do not escape into the queue
        /// thread.
        /// </summary>
        private void InternalTraceItem(object logData)
        {
            try
            {
                TraceItem((object[])logData);
            }
            catch { };
        }

		/// <summary>
		/// ContextString is read now, on the caller's thread, because the context stack is per
		/// thread and the queue thread has its own empty one.
		/// </summary>
		public void Log(string text) 
		{
            ContextData data = GetContextData();
			object[] o=LogData.NewLogData(false, ContextString, text);
            if (data.m_LockCount == 0)
                m_Thread.Enqueue(o);
            else
                data.m_TempQueue.Enqueue(o);
		}

        /// <summary>
        /// Passes when level shares at least one flag with LogLevel. For example, level Debug is
        /// logged when LogLevel includes Debug and dropped otherwise.
        /// </summary>
        public void Log(string text, MonitoringLevel level)
        {
            if ((level & m_LogLevel) != MonitoringLevel.None)
            {
                Log(text);
            }
        }

        /// <summary>
        /// The context is pushed only for this one record, so it appears in that record's context
        /// string and is popped straight after.
        /// </summary>
        public void Log(string text, string context)
        {
            EnterContext(context);
            Log(text);
            LeaveContext();
        }

        public void Log(string text, string context, MonitoringLevel level)
        {
            if ((level & m_LogLevel) != MonitoringLevel.None)
            {
                EnterContext(context);
                Log(text);
                LeaveContext();
            }
        }

        /// <summary>
        /// Arrays are walked element by element, and each element goes back through this method as
        /// its own record. As a result, nested arrays are flattened and null elements are skipped.
        /// Any other object logs its ToString, and exceptions from enumeration or ToString are
        /// swallowed.
        /// </summary>
        public void Log(object item)
        {
            if (item != null)
            {
                try
                {
                    if (item.GetType().IsArray)
                    {
                        IEnumerator itemEnumerator = ((Array)item).GetEnumerator();
                        if (itemEnumerator != null)
                        {
                            while (itemEnumerator.MoveNext()) Log(itemEnumerator.Current);
                        }
                    }
                    else
                    {
                        Log(item.ToString());
                    }
                }
                catch { }
            }
        }

        public void Log(object item, MonitoringLevel level)
        {
            if ((level & m_LogLevel) != MonitoringLevel.None)
            {
                Log(item);
            }
        }

        public void Log(object item, string context)
        {
            EnterContext(context);
            Log(item);
            LeaveContext();
        }

        public void Log(object item, string context, MonitoringLevel level)
        {
            if ((level & m_LogLevel) != MonitoringLevel.None)
            {
                EnterContext(context);
                Log(item);
                LeaveContext();
            }
        }

        /// <summary>
        /// Hex-encodes the bytes as two uppercase digits per byte, high nibble first. For example,
        /// 0x3F gives '3' from 3 and 'F' from 'A' + 15 - 10. An empty array logs an empty string.
        /// </summary>
        public void Log(byte[] data)
        {
            if (data != null)
            {
                char[] tmp = new char[data.Length * 2];
                for (int i = 0, j = 0; i < data.Length; i++, j += 2)
                {
                    int hexa = (data[i] >> 4) & 0x0F;
                    tmp[j] = (char)(hexa > 9 ? ('A' + hexa - 10) : ('0' + hexa));
                    hexa = data[i] & 0x0F;
                    tmp[j + 1] = (char)(hexa > 9 ? ('A' + hexa - 10) : ('0' + hexa));
                }
                Log(new string(tmp));
            }
        }

        public void Log(byte[] data, MonitoringLevel level)
        {
            if ((level & m_LogLevel) != MonitoringLevel.None)
            {
                Log(data);
            }
        }

        public void Log(byte[] data, string context)
        {
            EnterContext(context);
            Log(data);
            LeaveContext();
        }

        public void Log(byte[] data, string context, MonitoringLevel level)
        {
            if ((level & m_LogLevel) != MonitoringLevel.None)
            {
                EnterContext(context);
                Log(data);
                LeaveContext();
            }
        }

        /// <summary>
        /// The stack trace is appended only when LogLevel includes Debug, with each CRLF turned
        /// into a comma so the record stays on one line.
        /// </summary>
        public void Log(Exception item)
        {
            if ((m_LogLevel & MonitoringLevel.Debug) != MonitoringLevel.None)
            {
                Log(item.Message + (item.StackTrace ?? string.Empty).Replace("\r\n", ","));
            }
            else
            {
                Log(item.Message);
            }
        }

        public void Log(Exception item, MonitoringLevel level)
        {
            if ((level & m_LogLevel) != MonitoringLevel.None)
            {
                Log(item);
            }
        }

        public void Log(Exception item, string context)
        {
            EnterContext(context);
            Log(item);
            LeaveContext();
        }

        public void Log(Exception item, string context, MonitoringLevel level)
        {
            if ((level & m_LogLevel) != MonitoringLevel.None)
            {
                EnterContext(context);
                Log(item);
                LeaveContext();
            }
        }

        /// <summary>
        /// A null context is pushed as an empty string so the join still has an entry in that
        /// position. The cached string is cleared so it is rebuilt on the next read.
        /// </summary>
        public void EnterContext(string context)
        {
            ContextData data = GetContextData();
            if (context != null)
                data.m_ContextStack.Push(context);
            else
                data.m_ContextStack.Push(string.Empty);
            data.m_ContextString = null;
        }

        /// <summary>
        /// Must be paired with an earlier EnterContext on the same thread, because Pop on an empty
        /// Stack throws InvalidOperationException.
        /// </summary>
        public void LeaveContext()
        {
            ContextData data = GetContextData();
            data.m_ContextStack.Pop();
            data.m_ContextString = null;
        }

        /// <summary>
        /// Returns a copy with the innermost context first, which is Stack's enumeration order.
        /// </summary>
        public string[] Context
        {
            get
            {
                ContextData data = GetContextData();
                string[] tmp = new string[data.m_ContextStack.Count];
                data.m_ContextStack.CopyTo(tmp, 0);
                return tmp;
            }
        }

        /// <summary>
        /// Builds and caches the joined context. Stack.CopyTo writes the top first, so after
        /// EnterContext("A") and then EnterContext("B") the string is "B/A". EnterContext and
        /// LeaveContext clear the cache.
        /// </summary>
        public string ContextString
        {
            get
            {
                ContextData data = GetContextData();
                if (data.m_ContextString == null)
                {
                    string[] tmp = new string[data.m_ContextStack.Count];
                    data.m_ContextStack.CopyTo(tmp, 0);
                    data.m_ContextString = string.Join(m_ContextSeparator, tmp);
                }
                return data.m_ContextString;
            }
        }

        /// <summary>
        /// Gates the leveled Alert overloads in the same way LogLevel gates Log.
        /// </summary>
        public MonitoringLevel AlertLevel
        {
            get { return m_AlertLevel; }
            set { m_AlertLevel = value; }
        }

        /// <summary>
        /// Follows the same path as Log, except the record's IsAlert flag is true, which TraceItem
        /// implementations check against LogAlerts.
        /// </summary>
        public void Alert(string text)
        {
            ContextData data = GetContextData();
            object[] o = LogData.NewLogData(true, ContextString, text);
            if (data.m_LockCount == 0)
                m_Thread.Enqueue(o);
            else
                data.m_TempQueue.Enqueue(o);
        }

        public void Alert(string text, MonitoringLevel level)
        {
            if ((level & m_AlertLevel) != MonitoringLevel.None)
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
            if ((level & m_AlertLevel) != MonitoringLevel.None)
            {
                EnterContext(context);
                Alert(text);
                LeaveContext();
            }
        }

        public void Alert(object item)
        {
            if (item != null)
            {
                try
                {
                    if (item.GetType().IsArray)
                    {
                        IEnumerator itemEnumerator = ((Array)item).GetEnumerator();
                        if (itemEnumerator != null)
                        {
                            while (itemEnumerator.MoveNext()) Alert(itemEnumerator.Current);
                        }
                    }
                    else
                    {
                        Alert(item.ToString());
                    }
                }
                catch { }
            }
        }

        public void Alert(object item, MonitoringLevel level)
        {
            if ((level & m_AlertLevel) != MonitoringLevel.None)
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
            if ((level & m_AlertLevel) != MonitoringLevel.None)
            {
                EnterContext(context);
                Alert(item);
                LeaveContext();
            }
        }

        public void Alert(byte[] data)
        {
            if (data != null)
            {
                char[] tmp = new char[data.Length * 2];
                for (int i = 0, j = 0; i < data.Length; i++, j += 2)
                {
                    int hexa = (data[i] >> 4) & 0x0F;
                    tmp[j] = (char)(hexa > 9 ? ('A' + hexa - 10) : ('0' + hexa));
                    hexa = data[i] & 0x0F;
                    tmp[j + 1] = (char)(hexa > 9 ? ('A' + hexa - 10) : ('0' + hexa));
                }
                Alert(new string(tmp));
            }
        }

        public void Alert(byte[] data, MonitoringLevel level)
        {
            if ((level & m_AlertLevel) != MonitoringLevel.None)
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

        public void Alert(byte[] data, string context, MonitoringLevel level)
        {
            if ((level & m_AlertLevel) != MonitoringLevel.None)
            {
                EnterContext(context);
                Alert(data);
                LeaveContext();
            }
        }

        /// <summary>
        /// Whether the stack trace is included depends on LogLevel's Debug flag, not on AlertLevel.
        /// </summary>
        public void Alert(Exception item)
        {
            if ((m_LogLevel & MonitoringLevel.Debug) != MonitoringLevel.None)
            {
                Alert(item.Message + (item.StackTrace ?? string.Empty).Replace("\r\n", ","));
            }
            else
            {
                Alert(item.Message);
            }
        }

        public void Alert(Exception item, MonitoringLevel level)
        {
            if ((level & m_AlertLevel) != MonitoringLevel.None)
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
            if ((level & m_AlertLevel) != MonitoringLevel.None)
            {
                EnterContext(context);
                Alert(item);
                LeaveContext();
            }
        }

        /// <summary>
        /// When false, the Console, Trace and File variants drop alert records at output time;
        /// Alert calls are still queued.
        /// </summary>
        public bool LogAlerts { get { return m_LogAlerts; } set { m_LogAlerts = value; } }

        /// <summary>
        /// Starts holding back this thread's records. Calls nest, and each returns the new depth.
        /// </summary>
        public int EnterLock()
        {
            ContextData data = GetContextData();
            return data.m_LockCount = data.m_LockCount + 1;
        }

        /// <summary>
        /// Also pushes the context, which LeaveLock does not pop, so a matching LeaveContext is
        /// needed.
        /// </summary>
        public int EnterLock(string context)
        {
            ContextData data = GetContextData();
            EnterContext(context);
            return data.m_LockCount = data.m_LockCount + 1;
        }

        /// <summary>
        /// When the depth returns to zero, the held records go to the queue thread in one
        /// EnqueueList call and the holding queue is emptied. At any other depth, including below
        /// zero, records keep being held.
        /// </summary>
        public int LeaveLock()
        {
            ContextData data = GetContextData();
            if ((data.m_LockCount = data.m_LockCount - 1) == 0)
            {
                m_Thread.EnqueueList(data.m_TempQueue);
                data.m_TempQueue.Clear();
            }
            return data.m_LockCount;
        }

        /// <summary>
        /// Forwards to the queue thread's priority, which starts at Lowest.
        /// </summary>
        public ThreadPriority Priority { get { return m_Thread.Priority; } set { m_Thread.Priority = value; } }
	}

    /// <summary>
    /// Writes each record to the console using the shared format.
    /// </summary>
    public class ConsoleMonitoring : BaseMonitoring
    {
        protected override void TraceItem(object[] logData)
        {
            if (((bool)logData[LogData.IsAlert] == false) || this.LogAlerts)
                Console.WriteLine(string.Format(m_LogFormat, logData[LogData.Time], logData[LogData.ThreadID],
                    logData[LogData.ContextString], logData[LogData.Text]));
        }
    }

    /// <summary>
    /// Uses the same formatting as ConsoleMonitoring but writes to Trace listeners.
    /// </summary>
    public class TraceMonitoring : BaseMonitoring
    {
        protected override void TraceItem(object[] logData)
        {
            if (((bool)logData[LogData.IsAlert] == false) || this.LogAlerts)
                Trace.WriteLine(string.Format(m_LogFormat, logData[LogData.Time], logData[LogData.ThreadID],
                    logData[LogData.ContextString], logData[LogData.Text]));
        }
    }

    /// <summary>
    /// Forwards each record to a non-public instance method named TraceItem, found by reflection on
    /// another object such as another BaseMonitoring subclass. LogAlerts is not checked here; the
    /// target decides.
    /// </summary>
    public class ExternalMonitoring : BaseMonitoring
    {
        private object m_ExternalMonitoring;
        private System.Reflection.MethodInfo m_ExternalTraceItem;

        private ExternalMonitoring()
        {
        }

        public ExternalMonitoring(object externalMonitoring)
        {
            m_ExternalMonitoring = externalMonitoring;
            // If no such method exists, this field is null and each later Invoke throws, which
            // InternalTraceItem discards.
            m_ExternalTraceItem = m_ExternalMonitoring.GetType().GetMethod("TraceItem", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.InvokeMethod);
        }

        protected override void TraceItem(object[] logData)
        {
            m_ExternalTraceItem.Invoke(m_ExternalMonitoring, new object[] { logData });
        }
    }
}
