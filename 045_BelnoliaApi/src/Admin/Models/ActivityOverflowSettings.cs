/*
 * Holds one set of activity overflow settings in three data-contract shapes. The read shape has
 * all members required and holds prompts as full PromptSummary objects. The creation shape has
 * every member optional, and three of them carry default values. The update shape has the same
 * optional members but no defaults. The creation and update shapes refer to prompts only by
 * nullable Identifier, and both are marked TrackModifiedProperties(true).
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Belnolia.Api.Admin.Models
{
    /// <summary>
    /// IsRequired = true is set on all seven members, so a data-contract deserializer fails on a
    /// payload that lacks any of them. Order fixes their element sequence from 1 to 7.
    /// </summary>
    [DataContract]
    [Serializable]
    [Description("Represents activity overflow settings")]
    public class ActivityOverflowSettings
    {
        [DataMember(Order = 1, IsRequired = true)]
        [Description("Prompt asking for overflow")]
        public PromptSummary Prompt { get; set; }

        [DataMember(Order = 2, IsRequired = true)]
        [Description("Overflow DTMFs triggering action")]
        public string DTMFs { get; set; }

        [DataMember(Order = 3, IsRequired = true)]
        [Description("Overflow prompt starting loop")]
        public int PromptStartingLoop { get; set; }

        [DataMember(Order = 4, IsRequired = true)]
        [Description("Action taken when overflow is triggered")]
        public OverflowAction Action { get; set; }

        [DataMember(Order = 5, IsRequired = true)]
        [Description("Parameter for overflow action")]
        public string Params { get; set; }

        [DataMember(Order = 6, IsRequired = true)]
        [Description("Parameters of preprocessor related to overflow")]
        public string PreprocessorParams { get; set; }

        [DataMember(Order = 7, IsRequired = true)]
        [Description("Prompt to be used during rerouting")]
        public PromptSummary ReroutePrompt { get; set; }
    }

    /// <summary>
    /// PromptStartingLoop and Action are nullable here, unlike the read shape, so a payload can
    /// leave them out.
    /// </summary>
    [DataContract]
    [Serializable]
    [Description("Represents activity overflow settings")]
    [TrackModifiedProperties(true)]
    public class ActivityOverflowSettingsCreationData
    {
        [DataMember(Order = 1, IsRequired = false)]
        [Description("Prompt asking for overflow")]
        public Identifier? Prompt { get; set; }

        /// <summary>
        /// DefaultValue only describes the expected default and does not assign it, so a new
        /// instance still has a null DTMFs. EmitDefaultValue = true makes the member be written
        /// even when it is null.
        /// </summary>
        [DataMember(Order = 2, IsRequired = false, EmitDefaultValue = true)]        
        [Description("Overflow DTMFs triggering action")]
        [DefaultValue("0123456789*#")]
        public string DTMFs { get; set; }

        [DataMember(Order = 3, IsRequired = false, EmitDefaultValue = true)]        
        [Description("Overflow prompt starting loop")]
        [DefaultValue(0)]
        public int? PromptStartingLoop { get; set; }

        /// <summary>
        /// This member is written even when null, like DTMFs and PromptStartingLoop. The
        /// OverflowAction.None default is descriptive metadata, not an initial value.
        /// </summary>
        [DataMember(Order = 4, IsRequired = false, EmitDefaultValue = true)]        
        [Description("Action taken when overflow is triggered")]
        [DefaultValue(OverflowAction.None)]
        public OverflowAction? Action { get; set; }

        [DataMember(Order = 5, IsRequired = false)]
        [Description("Parameter for overflow action")]
        public string Params { get; set; }

        [DataMember(Order = 6, IsRequired = false)]
        [Description("Parameters of preprocessor related to overflow")]
        public string PreprocessorParams { get; set; }

        [DataMember(Order = 7, IsRequired = false)]
        [Description("Prompt to be used during rerouting")]
        public Identifier? ReroutePrompt { get; set; }
    }

    /// <summary>
    /// It has the same members as the creation shape but no DefaultValue or EmitDefaultValue
    /// settings, so nothing here documents a default.
    /// </summary>
    [DataContract]
    [Serializable]
    [Description("Represents activity overflow settings")]
    [TrackModifiedProperties(true)]
    public class ActivityOverflowSettingsData
    {
        [DataMember(Order = 1, IsRequired = false)]
        [Description("Prompt asking for overflow")]
        public Identifier? Prompt { get; set; }

        [DataMember(Order = 2, IsRequired = false)]
        [Description("Overflow DTMFs triggering action")]
        public string DTMFs { get; set; }

        [DataMember(Order = 3, IsRequired = false)]
        [Description("Overflow prompt starting loop")]
        public int? PromptStartingLoop { get; set; }

        [DataMember(Order = 4, IsRequired = false)]        
        [Description("Action taken when overflow is triggered")]
        public OverflowAction? Action { get; set; }

        [DataMember(Order = 5, IsRequired = false)]
        [Description("Parameter for overflow action")]
        public string Params { get; set; }

        [DataMember(Order = 6, IsRequired = false)]
        [Description("Parameters of preprocessor related to overflow")]
        public string PreprocessorParams { get; set; }

        [DataMember(Order = 7, IsRequired = false)]
        [Description("Prompt to be used during rerouting")]
        public Identifier? ReroutePrompt { get; set; }
    }
}
