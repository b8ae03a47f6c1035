using System.Diagnostics;
using ZalriRex.Tools.Diagnostics;

namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// The controller's performance counters, bound (when the host enables counters, AppDomain data
    /// "PerfCountersEnabled") to the TortaVik fields of the same names, one instance per server id.
    /// </summary>
    public class ControllerPerformanceCounters
    {
        public static CounterRegistration CommonCounters;
        static private GlobalCounterInfo[] CommonCountersInfo = new GlobalCounterInfo[] {
            new GlobalCounterInfo("StatsEventsQueueLength", "Statistics events queue length", "", PerformanceCounterType.NumberOfItems32),
            new GlobalCounterInfo("DialerRequestsQueueLength", "Dialer requests queue length", "", PerformanceCounterType.NumberOfItems32),
        };

        static ControllerPerformanceCounters()
        {
            CommonCounters = new CounterRegistration("ZalriRex TortaVik", "No help available", true, CommonCountersInfo);
        }
    }
}
