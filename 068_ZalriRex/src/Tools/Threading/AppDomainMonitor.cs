using System;
using System.Threading;

namespace ZalriRex.Tools.Threading
{
    /// <summary>
    /// Notes which kinds of worker threads the current AppDomain has started. A domain other than
    /// the default one stops them all (ThreadingShutdown) when it is unloaded, so its threads do
    /// not hold the unload up.
    /// </summary>
    public static class AppDomainMonitor
    {
        private static Int32 m_Hooked;
        private static volatile Boolean m_HasControlledThreads;
        private static volatile Boolean m_HasProcessingThreads;
        private static volatile Boolean m_HasSlotThreads;
        private static volatile Boolean m_HasSequentialHandlers;

        public static Boolean HasControlledThreads { get { return m_HasControlledThreads; } set { m_HasControlledThreads = value; Hook(); } }
        public static Boolean HasProcessingThreads { get { return m_HasProcessingThreads; } set { m_HasProcessingThreads = value; Hook(); } }
        public static Boolean HasSlotThreads { get { return m_HasSlotThreads; } set { m_HasSlotThreads = value; Hook(); } }
        public static Boolean HasSequentialHandlers { get { return m_HasSequentialHandlers; } set { m_HasSequentialHandlers = value; Hook(); } }

        /// <summary>
        /// Id of the calling thread, as written in the log lines of the worker threads.
        /// </summary>
        public static Int32 GetCurrentThreadId()
        {
            return Thread.CurrentThread.ManagedThreadId;
        }

        private static void Hook()
        {
            if (AppDomain.CurrentDomain.IsDefaultAppDomain()) { return; }
            if (Interlocked.Exchange(ref m_Hooked, 1) == 0)
            {
                AppDomain.CurrentDomain.DomainUnload += delegate { ThreadingShutdown.StopAll(10000); };
            }
        }
    }
}
