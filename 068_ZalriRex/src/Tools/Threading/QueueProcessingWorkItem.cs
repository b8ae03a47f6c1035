using System;
using System.Threading;

namespace ZalriRex.Tools.Threading
{
    /// <summary>
    /// An item queued with its own processor, the sequence it belongs to (items of one sequence
    /// run on one thread, in order) and the earliest time it may run (DateTime.MinValue: at once).
    /// </summary>
    public struct QueueProcessingWorkItem
    {
        public Object WorkItem;
        public Object SequenceID;
        public WaitCallback Processor;
        public DateTime ProcessMinTime;
    }
}
