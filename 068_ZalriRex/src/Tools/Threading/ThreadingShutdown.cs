using System;

namespace ZalriRex.Tools.Threading
{
    /// <summary>
    /// Stops every worker thread of the AppDomain: all kinds are asked to stop first, then each is
    /// waited for within what is left of the timeout (milliseconds), and aborted after it.
    /// </summary>
    public static class ThreadingShutdown
    {
        public static void StopAll(Int32 TimeOut)
        {
            DateTime maxTime = DateTime.UtcNow.AddMilliseconds(TimeOut);
            if (AppDomainMonitor.HasProcessingThreads) { QueueProcessingPool.BeginStopAll(); QueueProcessingThread.BeginStopAll(); }
            if (AppDomainMonitor.HasSlotThreads) { SlotProcessingThread.BeginStopAll(); }
            if (AppDomainMonitor.HasSequentialHandlers) { SequentialHandler.BeginStopAll(); }
            if (AppDomainMonitor.HasControlledThreads) { ControlledThread.BeginStopAll(); }

            if (AppDomainMonitor.HasProcessingThreads) { QueueProcessingPool.EndStopAll(Remaining(maxTime)); QueueProcessingThread.EndStopAll(Remaining(maxTime)); }
            if (AppDomainMonitor.HasSlotThreads) { SlotProcessingThread.EndStopAll(Remaining(maxTime)); }
            if (AppDomainMonitor.HasSequentialHandlers) { SequentialHandler.EndStopAll(Remaining(maxTime)); }
            if (AppDomainMonitor.HasControlledThreads) { ControlledThread.EndStopAll(Remaining(maxTime)); }
        }

        public static void StopAll(TimeSpan TimeOut)
        {
            StopAll((Int32)TimeOut.TotalMilliseconds);
        }

        private static Int32 Remaining(DateTime maxTime)
        {
            Double r = maxTime.Subtract(DateTime.UtcNow).TotalMilliseconds;
            return r > 0 ? (Int32)r : 0;
        }
    }
}
