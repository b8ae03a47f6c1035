using System;
using ZalriRex.Data;
using ZalriRex.Supervision;

namespace ZalriRex.Statistics
{
    /// <summary>
    /// An outbound activity, published with its real-time, history and production figures, like
    /// Inbound.
    /// </summary>
    [Serializable]
    [DispatcherSerializable(KeyName = "@@Parameters")]
    public class Outbound : Activity
    {
        public Outbound()
        {
            RealTime = new InboundRealTime();
            History = new OutboundHistory();
            Production = new Production();
        }

        [DispatcherSerializableField]
        public OutboundMode Mode { get; set; }
        [DispatcherSerializableField]
        public bool Running { get; set; }
        public InboundRealTime RealTime { get; set; }
        public OutboundHistory History { get; set; }
        public Production Production { get; set; }
    }

    /// <summary>
    /// The finished contacts of an outbound activity by end state, with their total time, since the
    /// last reset.
    /// </summary>
    [Serializable]
    [DispatcherSerializable(KeyName = "@@History", Prefix = "History")]
    public class OutboundHistory : SupervisionBaseClass
    {
        [DispatcherSerializableField] public int Dialed { get; set; }
        [DispatcherSerializableField] public TimeSpan DialedTime { get; set; }
        [DispatcherSerializableField] public int EndInSystemProcessing { get; set; }
        [DispatcherSerializableField] public TimeSpan EndInSystemProcessingTime { get; set; }
        [DispatcherSerializableField] public int EndInIvr { get; set; }
        [DispatcherSerializableField] public TimeSpan EndInIvrTime { get; set; }
        [DispatcherSerializableField] public int IvrFinish { get; set; }
        [DispatcherSerializableField] public TimeSpan IvrFinishTime { get; set; }
        [DispatcherSerializableField] public int IvrAbandon { get; set; }
        [DispatcherSerializableField] public TimeSpan IvrAbandonTime { get; set; }
        [DispatcherSerializableField] public int Abandoned { get; set; }
        [DispatcherSerializableField] public TimeSpan AbandonedTime { get; set; }
        [DispatcherSerializableField] public int ToAgent { get; set; }
        [DispatcherSerializableField] public TimeSpan ToAgentTime { get; set; }
        [DispatcherSerializableField] public int Waiting { get; set; }
        [DispatcherSerializableField] public TimeSpan WaitingTime { get; set; }
        [DispatcherSerializableField] public int Direct { get; set; }
        [DispatcherSerializableField] public TimeSpan DirectTime { get; set; }
        [DispatcherSerializableField] public int Transfer { get; set; }
        [DispatcherSerializableField] public TimeSpan TransferTime { get; set; }
        [DispatcherSerializableField] public int OverflowedCount { get; set; }
        [DispatcherSerializableField] public int OverflowedContact { get; set; }
    }
}
