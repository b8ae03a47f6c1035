using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using Belnolia.Api.Admin.Models;

namespace Belnolia.Api.Admin.Models
{
    /// <summary>
    /// Represents answering machine detection settings
    /// </summary>
    [DataContract, Serializable, Description("Represents answering machine detection settings")]
    [TrackModifiedProperties(true)]
    public class AnsweringMachineDetectionSettingsData
    {
        /// <summary>
        /// AMD engine
        /// </summary>
        [DataMember(Order = 1, IsRequired = false), Description("AMD engine")]        
        public Identifier? Engine { get; set; }

        /// <summary>
        /// AMD prompt
        /// </summary>
        [DataMember(Order = 2, IsRequired = false), Description("AMD prompt")]        
        public Identifier? Prompt { get; set; }
    }

    /// <summary>
    /// Represents dial settings
    /// </summary>
    [DataContract, Serializable, Description("Represents dial settings")]
    [TrackModifiedProperties(true)]
    public class DialSettingsData
    {
        /// <summary>
        /// Activity's dialing mode
        /// </summary>
        [DataMember(Order = 1, IsRequired = false), Description("Activity's dialing mode")]        
        public DialingMode? DialingMode { get; set; }

        /// <summary>
        /// Activity's abandon rate interpretation
        /// </summary>
        [DataMember(Order = 2, IsRequired = false), Description("Activity's abandon rate interpretation")]        
        public OutboundAbandonRateMode? AbandonRateInterpretation { get; set; }

        /// <summary>
        /// Activity's target abandon rate (in percents)
        /// </summary>
        [DataMember(Order = 3, IsRequired = false), Description("Activity's target abandon rate (in percents)")]        
        public int? TargetAbandons { get; set; }

        /// <summary>
        /// Activity's maximum abandon rate (in percents)
        /// </summary>
        [DataMember(Order = 4, IsRequired = false), Description("Activity's maximum abandon rate (in percents)")]        
        public int? MaxAbandons { get; set; }

        /// <summary>
        /// Activity's dialing lines per agents (in power related modes)
        /// </summary>
        [DataMember(Order = 5, IsRequired = false), Description("Activity's dialing lines per agents (in power related modes)")]        
        public int? DialPerAgent { get; set; }

        /// <summary>
        /// Activity's maximum number of dialing lines per agents
        /// </summary>
        [DataMember(Order = 6, IsRequired = false), Description("Activity's maximum number of dialing lines per agents")]        
        public int? MaxDialPerAgent { get; set; }
    }
}
