using System;
using System.Diagnostics;
using System.Threading;

namespace ZalriRex.Tools.Threading
{
    /// <summary>
    /// Lock bookkeeping used to trace dead locks: a held lock records its owner thread and, while
    /// KeepStackTrace is on, the stack it was taken from, which DeadLockException reports.
    /// </summary>
    public static class Lock
    {
        private static volatile Boolean m_KeepStackTrace;

        public static Boolean KeepStackTrace
        {
            get { return m_KeepStackTrace; }
            set { m_KeepStackTrace = value; }
        }

        public class ThreadLock
        {
            public ThreadLock(Object target)
            {
                Target = target;
                OwnerThread = Thread.CurrentThread;
                if (m_KeepStackTrace) { Stack = new StackTrace(1, true); }
            }

            public Object Target { get; private set; }
            public Thread OwnerThread { get; private set; }
            public StackTrace Stack { get; private set; }
        }

        public static String GetThreadLockStackString(ThreadLock threadLock)
        {
            if (threadLock == null || threadLock.Stack == null) { return String.Empty; }
            return threadLock.Stack.ToString();
        }
    }
}
