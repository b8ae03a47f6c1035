/*
 * A data contract of inbound totals. Most outcomes come as a count followed by a TimeSpan at the
 * next Order. These are followed by overflow and message counters, an SLA count and two float
 * percentages. Every value is supplied from outside; nothing is derived here.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace Belnolia.Api.Supervision.Models
{
    [Serializable, DataContract, Description("Inbound history")]
    public class InboundHistory
    {
        /// <summary>
        /// Counts and durations pair by adjacent Orders; for example, Received at 0 goes with
        /// ReceivedTime at 1, and Abandoned at 12 with AbandonedTime at 13.
        /// </summary>
        [DataMember(Order = 0)]
        public int Received { get; set; }

        [DataMember(Order = 1)]
        public TimeSpan ReceivedTime { get; set; }

        [DataMember(Order = 2)]
        public int Closed { get; set; }

        [DataMember(Order = 3)]
        public TimeSpan ClosedTime { get; set; }

        [DataMember(Order = 4)]
        public int EndInSystemProcessing { get; set; }

        [DataMember(Order = 5)]
        public TimeSpan EndInSystemProcessingTime { get; set; }

        [DataMember(Order = 6)]
        public int EndInIvr { get; set; }

        [DataMember(Order = 7)]
        public TimeSpan EndInIvrTime { get; set; }

        [DataMember(Order = 8)]
        public int IvrFinish { get; set; }

        [DataMember(Order = 9)]
        public TimeSpan IvrFinishTime { get; set; }

        [DataMember(Order = 10)]
        public int IvrAbandoned { get; set; }

        [DataMember(Order = 11)]
        public TimeSpan IvrAbandonedTime { get; set; }

        [DataMember(Order = 12)]
        public int Abandoned { get; set; }

        [DataMember(Order = 13)]
        public TimeSpan AbandonedTime { get; set; }

        [DataMember(Order = 14)]
        public int HandledByAgent { get; set; }

        [DataMember(Order = 15)]
        public TimeSpan HandledByAgentTime { get; set; }

        /// <summary>
        /// OverflowedCount and OverflowedContact are two separate counts with no duration, which
        /// breaks the count-then-time pattern.
        /// </summary>
        [DataMember(Order = 16)]
        public int OverflowedCount { get; set; }

        [DataMember(Order = 17)]
        public int OverflowedContact { get; set; }

        [DataMember(Order = 18)]
        public int Waiting { get; set; }

        [DataMember(Order = 19)]
        public TimeSpan WaitingTime { get; set; }

        [DataMember(Order = 20)]
        public int Direct { get; set; }

        [DataMember(Order = 21)]
        public TimeSpan DirectTime { get; set; }

        [DataMember(Order = 22)]
        public int Transfer { get; set; }

        [DataMember(Order = 23)]
        public TimeSpan TransferTime { get; set; }

        [DataMember(Order = 24)]
        public int ContactMsgSend { get; set; }

        [DataMember(Order = 25)]
        public int ContactMsgReceived { get; set; }

        /// <summary>
        /// A plain count with no duration. The two percentage members after it are separate values
        /// that nothing here computes from it.
        /// </summary>
        [DataMember(Order = 26)]
        public int ContactsHandledInSLATime { get; set; }

        /// <summary>
        /// A float keeps about seven significant digits. The Denominator setting is read by
        /// ConversionHelper, not by this class.
        /// </summary>
        [DataMember(Order = 27), ConversionHelper(Denominator = 100000)]
        public float PercentageContactsHandled { get; set; }

        [DataMember(Order = 28), ConversionHelper(Denominator = 100000)]
        public float PercentageContactsHandledInTime { get; set; }

    }
}
