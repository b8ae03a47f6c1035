/*
 * A data contract of per-agent counters and durations, laid out by Order. Integer counts sit at
 * Orders 0 to 20, TimeSpan durations at 21 to 39, and the Preview and Alerting count-and-time
 * pairs at 40 to 43. Each property serializes under its own name. DataContractSerializer expects
 * elements in Order sequence when reading, so renumbering changes the wire layout. The class
 * computes nothing; every value is set by whatever fills it.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Belnolia.Api.Supervision.Models
{
    [Serializable, DataContract, Description("Agent history")]
    public class AgentHistory
    {
        /// <summary>
        /// Counts default to zero. None is marked IsRequired, so a member missing from the input
        /// stays zero after deserialization.
        /// </summary>
        [DataMember(Order = 0)]
        public int Undefined { get; set; }

        [DataMember(Order = 1)]
        public int Pause { get; set; }

        [DataMember(Order = 2)]
        public int Off { get; set; }

        [DataMember(Order = 3)]
        public int Waiting { get; set; }

        [DataMember(Order = 4)]
        public int Wrapup { get; set; }

        /// <summary>
        /// The wrap-up counts per channel are separate members, and nothing here keeps them in step
        /// with Wrapup.
        /// </summary>
        [DataMember(Order = 5)]
        public int WrapupInbound { get; set; }

        [DataMember(Order = 6)]
        public int WrapupOutbound { get; set; }

        [DataMember(Order = 7)]
        public int WrapupEMail { get; set; }

        [DataMember(Order = 8)]
        public int WrapupChat { get; set; }

        [DataMember(Order = 9)]
        public int Online { get; set; }

        [DataMember(Order = 10)]
        public int HandlingInbound { get; set; }

        [DataMember(Order = 11)]
        public int HandlingOutbound { get; set; }

        [DataMember(Order = 12)]
        public int HandlingEMail { get; set; }

        [DataMember(Order = 13)]
        public int HandlingChat { get; set; }

        [DataMember(Order = 14)]
        public int ContactHandled { get; set; }

        [DataMember(Order = 15)]
        public int ContactInboundHandled { get; set; }

        [DataMember(Order = 16)]
        public int ContactOutboundHandled { get; set; }

        [DataMember(Order = 17)]
        public int ContactEMailHandled { get; set; }

        [DataMember(Order = 18)]
        public int ContactChatHandled { get; set; }

        [DataMember(Order = 19)]
        public int ContactMsgSend { get; set; }

        [DataMember(Order = 20)]
        public int ContactMsgReceived { get; set; }

        /// <summary>
        /// Durations serialize as xs:duration text; for example, 1 hour 30 minutes becomes PT1H30M.
        /// A member absent on read stays TimeSpan.Zero.
        /// </summary>
        [DataMember(Order = 21)]
        public TimeSpan UndefinedTime { get; set; }

        [DataMember(Order = 22)]
        public TimeSpan PauseTime { get; set; }

        [DataMember(Order = 23)]
        public TimeSpan OffTime { get; set; }

        [DataMember(Order = 24)]
        public TimeSpan WaitingTime { get; set; }

        /// <summary>
        /// The duration paired with Wrapup is named WrapupStateTime, not WrapupTime, and that name
        /// is what appears in the serialized form.
        /// </summary>
        [DataMember(Order = 25)]
        public TimeSpan WrapupStateTime { get; set; }

        [DataMember(Order = 26)]
        public TimeSpan WrapupInboundTime { get; set; }

        [DataMember(Order = 27)]
        public TimeSpan WrapupOutboundTime { get; set; }

        [DataMember(Order = 28)]
        public TimeSpan WrapupEMailTime { get; set; }

        [DataMember(Order = 29)]
        public TimeSpan WrapupChatTime { get; set; }

        [DataMember(Order = 30)]
        public TimeSpan OnlineTime { get; set; }

        [DataMember(Order = 31)]
        public TimeSpan HandlingInboundTime { get; set; }

        [DataMember(Order = 32)]
        public TimeSpan HandlingOutboundTime { get; set; }

        [DataMember(Order = 33)]
        public TimeSpan HandlingEMailTime { get; set; }

        [DataMember(Order = 34)]
        public TimeSpan HandlingChatTime { get; set; }

        [DataMember(Order = 35)]
        public TimeSpan ContactHandledTime { get; set; }

        [DataMember(Order = 36)]
        public TimeSpan ContactInboundHandledTime { get; set; }

        [DataMember(Order = 37)]
        public TimeSpan ContactOutboundHandledTime { get; set; }

        [DataMember(Order = 38)]
        public TimeSpan ContactEMailHandledTime { get; set; }

        [DataMember(Order = 39)]
        public TimeSpan ContactChatHandledTime { get; set; }

        /// <summary>
        /// Preview and Alerting come after the duration block at higher Orders, so every earlier
        /// member keeps its position in the serialized sequence.
        /// </summary>
        [DataMember(Order = 40)]
        public int Preview { get; set; }

        [DataMember(Order = 41)]
        public TimeSpan PreviewTime { get; set; }

        [DataMember(Order = 42)]
        public int Alerting { get; set; }

        [DataMember(Order = 43)]
        public TimeSpan AlertingTime { get; set; }

    }
}
