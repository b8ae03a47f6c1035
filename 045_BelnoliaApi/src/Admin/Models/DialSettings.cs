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
    public class AnsweringMachineDetectionSettings
    {
        /// <summary>
        /// AMD engine
        /// </summary>
        [DataMember(Order = 1, IsRequired = true), Description("AMD engine")]        
        public AnsweringMachineDetectorSummary Engine { get; set; }

        /// <summary>
        /// AMD prompt
        /// </summary>
        [DataMember(Order = 2, IsRequired = true), Description("AMD prompt")]        
        public PromptSummary Prompt { get; set; }
    }

    /// <summary>
    /// Represents dial settings
    /// </summary>
    [DataContract, Serializable, Description("Represents dial settings")]    
    public class DialSettings
    {
        /// <summary>
        /// Activity's dialing mode
        /// </summary>
        [DataMember(Order = 1, IsRequired = true), Description("Activity's dialing mode")]        
        public DialingMode DialingMode { get; set; }

        /// <summary>
        /// Activity's abandon rate interpretation
        /// </summary>
        [DataMember(Order = 2, IsRequired = true), Description("Activity's abandon rate interpretation")]        
        public OutboundAbandonRateMode AbandonRateInterpretation { get; set; }

        /// <summary>
        /// Activity's target abandon rate (in percents)
        /// </summary>
        [DataMember(Order = 3, IsRequired = true), Description("Activity's target abandon rate (in percents)")]        
        public int TargetAbandons { get; set; }

        /// <summary>
        /// Activity's maximum abandon rate (in percents)
        /// </summary>
        [DataMember(Order = 4, IsRequired = true), Description("Activity's maximum abandon rate (in percents)")]        
        public int MaxAbandons { get; set; }

        /// <summary>
        /// Activity's dialing lines per agents (in power related modes)
        /// </summary>
        [DataMember(Order = 5, IsRequired = true), Description("Activity's dialing lines per agents (in power related modes)")]        
        public int DialPerAgent { get; set; }

        /// <summary>
        /// Activity's maximum number of dialing lines per agents
        /// </summary>
        [DataMember(Order = 6, IsRequired = true), Description("Activity's maximum number of dialing lines per agents")]        
        public int MaxDialPerAgent { get; set; }
    }
}
