/*
 * Holds the shared state of EventShipping. Two SortedLists are keyed by the same queue id: one
 * holds each id's WaitCallback and the other its processing pool. A monitoring sink is read from
 * AppDomain data when an instance is built. A static constructor runs once, before the type is
 * first used, and binds the Reporting performance counters when the AppDomain's
 * PerfCountersEnabled entry is true.
 */
using System;
using System.Collections.Generic;
using ZalriRex.Tools;
using ZalriRex.Tools.Threading;
using System.Threading;
using ZalriRex.Tools.Diagnostics;
using System.Diagnostics;
using ZalriRex;

namespace ZalriRex.Data
{
    public partial class EventShipping
    {
        private SortedList<string, WaitCallback> m_WaitCallback = new SortedList<string, WaitCallback>();
        /// <summary>
        /// Every event method enumerates this list's Keys and ships to each pool, so its key order
        /// decides the order in which pools receive an event.
        /// </summary>
        private SortedList<string, QueueProcessingPool> m_QueueProcessing =
            new SortedList<string, QueueProcessingPool>();

        private IMonitoring m_Monitoring;
        /// <summary>
        /// These counters are static, so the Reporting pools of every EventShipping instance share
        /// them.
        /// </summary>
        private static ZalriRex.Tools.Diagnostics.PerformanceCounter ReportingQueueLength;
        private static ZalriRex.Tools.Diagnostics.PerformanceCounter ReportingProcessingCounter;

        public EventShipping()
        {
            // This is read once per instance. If the AppDomain has no "Monitoring" entry, or the
            // entry is not an IMonitoring, the field stays null.
            m_Monitoring = AppDomain.CurrentDomain.GetData("Monitoring") as IMonitoring;
        }

        static EventShipping()
        {
            // This uses the same boxed-bool test as AddCallbackQueue, but it is evaluated only
            // once, when the type is initialized.
            if (AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as Boolean? == true)
            {
                try
                {
                    ZalriRex.ApplicationServer.Diagnostics.PerformanceCounters.ReportingCounters.Bind(typeof(EventShipping));
                }
                catch (Exception e)
                {
                    // When an inner exception exists it is traced instead of the outer one, so the
                    // trace shows the error raised inside Bind.
                    Trace.WriteLine((e.InnerException != null ? e.InnerException : e).ToString());
                }
            }
        }
    }
}
