/*
 * A data contract for an agent's live status, carried but not computed or cross-checked. It holds
 * the overall status as both an index and a text, the voice, chat and email states with
 * availability flags, and queue counters. It also holds ten generic numeric slots and fields for
 * supervisor activity.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Belnolia.Api.Supervision.Models
{
    [Serializable, DataContract, Description("Agent real time")]
    public class AgentRealTime
    {
        /// <summary>
        /// Stored as an int. The AgentState enum is named only in the ConversionHelper attribute,
        /// and nothing here keeps this index consistent with Status.
        /// </summary>
        [DataMember(Order = 0), ConversionHelper(Enum = typeof(AgentState))]
        public int StatusIndex { get; set; }

        [DataMember(Order = 1), StringLength(50)]
        public string Status { get; set; }

        /// <summary>
        /// Nullable, so a missing start time serializes as nil. The setter does not check
        /// DateTime.Kind, so the UTC suffix is not enforced.
        /// </summary>
        [DataMember(Order = 2)]
        public DateTime? StatusStartTimeUTC { get; set; }

        [DataMember(Order = 3), StringLength(50)]
        public string VoiceState { get; set; }

        [DataMember(Order = 4)]
        public bool VoiceAvailable { get; set; }

        [DataMember(Order = 5), StringLength(50)]
        public string ChatState { get; set; }

        [DataMember(Order = 6)]
        public bool ChatAvailable { get; set; }

        [DataMember(Order = 7), StringLength(50)]
        public string EmailState { get; set; }

        [DataMember(Order = 8)]
        public bool EmailAvailable { get; set; }

        /// <summary>
        /// Order jumps from 8 to 10. Gaps are allowed because only the relative order of members
        /// matters when serializing.
        /// </summary>
        [DataMember(Order = 10)]
        public string ActiveContactInfo { get; set; }

        [DataMember(Order = 11)]
        public int PerQueWaiting { get; set; }

        [DataMember(Order = 12)]
        public int PerQueAbandoned { get; set; }

        [DataMember(Order = 13)]
        public int PerQueProcessed { get; set; }

        [DataMember(Order = 14)]
        public int PerQueEnQueue { get; set; }

        [DataMember(Order = 15)]
        public int AlertLevel { get; set; }

        /// <summary>
        /// Ten generic integer slots whose meaning this class does not define. InboundRealTime has
        /// the same ten slots at different Orders.
        /// </summary>
        [DataMember(Order = 16)]
        public int NumericCustom1 { get; set; }

        [DataMember(Order = 17)]
        public int NumericCustom2 { get; set; }

        [DataMember(Order = 18)]
        public int NumericCustom3 { get; set; }

        [DataMember(Order = 19)]
        public int NumericCustom4 { get; set; }

        [DataMember(Order = 20)]
        public int NumericCustom5 { get; set; }

        [DataMember(Order = 21)]
        public int NumericCustom6 { get; set; }

        [DataMember(Order = 22)]
        public int NumericCustom7 { get; set; }

        [DataMember(Order = 23)]
        public int NumericCustom8 { get; set; }

        [DataMember(Order = 24)]
        public int NumericCustom9 { get; set; }

        [DataMember(Order = 25)]
        public int NumericCustom10 { get; set; }

        /// <summary>
        /// Supervisor fields are single strings, unlike the string arrays in Agent and Team.
        /// Splitting them into individual names is left to the code that reads them.
        /// </summary>
        [DataMember(Order = 26)]
        public string MonitoringSupervisors { get; set; }

        [DataMember(Order = 27)]
        public string RecordingSupervisors { get; set; }

        [DataMember(Order = 28)]
        public bool IsRecording { get; set; }

        [DataMember(Order = 29)]
        public string ViewingSupervisors { get; set; }

        [DataMember(Order = 30)]
        public string SupervisorsRequestingMonitor { get; set; }

        [DataMember(Order = 31)]
        public int ActiveTargetedCallbacks { get; set; }
    }
}
