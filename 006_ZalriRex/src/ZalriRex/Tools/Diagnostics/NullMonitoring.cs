/*
 * Implements IMonitoring as a monitor that discards every log and alert call and keeps no context.
 * It reports None for its levels and false for LogAlerts. Its only real state is a lock counter,
 * changed atomically by EnterLock and LeaveLock, each of which returns the count after its change.
 */
using System;
using System.Threading;

namespace ZalriRex.Tools.Diagnostics
{
    public class NullMonitoring : IMonitoring
    {
        /// <summary>
        /// Number of EnterLock calls not yet matched by LeaveLock. It is changed only through
        /// Interlocked, so concurrent callers each get a distinct result.
        /// </summary>
        private int m_LockCount = 0;

        #region IMonitoring Members

        /// <summary>
        /// Reads always give None and assignments are dropped, so setting a level and then reading
        /// it still gives None.
        /// </summary>
        public MonitoringLevel LogLevel
        {
            get
            {
                return MonitoringLevel.None;
            }
            set
            {
            }
        }

        /// <summary>
        /// Every Log overload ignores its arguments, including null text, items or data, and
        /// returns at once.
        /// </summary>
        public void Log(string text)
        {
        }

        public void Log(string text, MonitoringLevel level)
        {
        }

        public void Log(string text, string context)
        {
        }

        public void Log(string text, string context, MonitoringLevel level)
        {
        }

        public void Log(object item)
        {
        }

        public void Log(object item, MonitoringLevel level)
        {
        }

        public void Log(object item, string context)
        {
        }

        public void Log(object item, string context, MonitoringLevel level)
        {
        }

        public void Log(byte[] data)
        {
        }

        public void Log(byte[] data, MonitoringLevel level)
        {
        }

        public void Log(byte[] data, string context)
        {
        }

        public void Log(byte[] data, string context, MonitoringLevel level)
        {
        }

        public void Log(Exception item)
        {
        }

        public void Log(Exception item, MonitoringLevel level)
        {
        }

        public void Log(Exception item, string context)
        {
        }

        public void Log(Exception item, string context, MonitoringLevel level)
        {
        }

        /// <summary>
        /// Entering and leaving a context records nothing, so Context and ContextString stay empty
        /// whatever was entered.
        /// </summary>
        public void EnterContext(string context)
        {
        }

        public void LeaveContext()
        {
        }

        /// <summary>
        /// Each read builds a new empty array, so a caller that changes the array does not affect
        /// later reads.
        /// </summary>
        public string[] Context { get { return new string[0]; } }
        public string ContextString { get { return string.Empty; } }

        public MonitoringLevel AlertLevel { get { return MonitoringLevel.None; } }

        /// <summary>
        /// Like Log, every Alert overload discards its input whatever level is passed.
        /// </summary>
        public void Alert(string text)
        {
        }

        public void Alert(string text, MonitoringLevel level)
        {
        }

        public void Alert(string text, string context)
        {
        }

        public void Alert(string text, string context, MonitoringLevel level)
        {
        }

        public void Alert(object item)
        {
        }

        public void Alert(object item, MonitoringLevel level)
        {
        }

        public void Alert(object item, string context)
        {
        }

        public void Alert(object item, string context, MonitoringLevel level)
        {
        }

        public void Alert(byte[] data)
        {
        }

        public void Alert(byte[] data, MonitoringLevel level)
        {
        }

        public void Alert(byte[] data, string context)
        {
        }

        public void Alert(byte[] data, string context, MonitoringLevel level)
        {
        }

        public void Alert(Exception item)
        {
        }

        public void Alert(Exception item, MonitoringLevel level)
        {
        }

        public void Alert(Exception item, string context)
        {
        }

        public void Alert(Exception item, string context, MonitoringLevel level)
        {
        }

        public bool LogAlerts { get { return false; } }
        #endregion

        /// <summary>
        /// Returns the count after the increment: starting from zero, two calls return 1 and then
        /// 2.
        /// </summary>
        public int EnterLock()
        {
            return Interlocked.Increment(ref m_LockCount);
        }

        public int EnterLock(string context)
        {
            // EnterContext keeps nothing here, so this overload counts exactly like EnterLock()
            // and the context name has no effect.
            this.EnterContext(context);
            return Interlocked.Increment(ref m_LockCount);

        }

        public int LeaveLock()
        {
            // Returns the count after the decrement: after two enters, one call returns 1. The
            // count is not held at zero, so more leaves than enters make it negative.
            return Interlocked.Decrement(ref m_LockCount);
        }

        /// <summary>
        /// Reads always give Normal, and the setter drops the value.
        /// </summary>
        public ThreadPriority Priority { get { return ThreadPriority.Normal; } set { } }
    }
}
