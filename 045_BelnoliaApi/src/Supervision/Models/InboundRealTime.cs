/*
 * A data contract for a live inbound snapshot. It holds integer contact counts for each stage,
 * agents in ready, message counters, an alert level, ten generic numeric slots and the time of the
 * oldest enqueued contact.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace Belnolia.Api.Supervision.Models
{
    [Serializable, DataContract, Description("Inbound real time")]
    public class InboundRealTime
    {
        /// <summary>
        /// The stage counts are independent values, and ActiveContacts is not recalculated from
        /// them.
        /// </summary>
        [DataMember(Order = 0)]
        public int ActiveContacts { get; set; }

        [DataMember(Order = 1)]
        public int SystemPreprocessing { get; set; }

        [DataMember(Order = 2)]
        public int Closing { get; set; }

        [DataMember(Order = 3)]
        public int Ivr { get; set; }

        [DataMember(Order = 4)]
        public int Waiting { get; set; }

        [DataMember(Order = 5)]
        public int Online { get; set; }

        [DataMember(Order = 6)]
        public int WrapUp { get; set; }

        [DataMember(Order = 7)]
        public int Overflowing { get; set; }

        [DataMember(Order = 8)]
        public int Transfer { get; set; }

        /// <summary>
        /// Nullable, so an absent time serializes as nil rather than as DateTime.MinValue.
        /// </summary>
        [DataMember(Order = 9)]
        public DateTime? OldestEnqueuedUTC { get; set; }

        [DataMember(Order = 10)]
        public int AgentInReady { get; set; }

        [DataMember(Order = 11)]
        public int ContactMsgSend { get; set; }

        [DataMember(Order = 12)]
        public int ContactMsgReceived { get; set; }

        [DataMember(Order = 13)]
        public int AlertLevel { get; set; }

        /// <summary>
        /// These are the same ten generic slots as in AgentRealTime, but at Orders 14 to 23 instead
        /// of 16 to 25, so the two types do not share a member layout.
        /// </summary>
        [DataMember(Order = 14)]
        public int NumericCustom1 { get; set; }

        [DataMember(Order = 15)]
        public int NumericCustom2 { get; set; }

        [DataMember(Order = 16)]
        public int NumericCustom3 { get; set; }

        [DataMember(Order = 17)]
        public int NumericCustom4 { get; set; }

        [DataMember(Order = 18)]
        public int NumericCustom5 { get; set; }

        [DataMember(Order = 19)]
        public int NumericCustom6 { get; set; }

        [DataMember(Order = 20)]
        public int NumericCustom7 { get; set; }

        [DataMember(Order = 21)]
        public int NumericCustom8 { get; set; }

        [DataMember(Order = 22)]
        public int NumericCustom9 { get; set; }

        [DataMember(Order = 23)]
        public int NumericCustom10 { get; set; }
    }
}
