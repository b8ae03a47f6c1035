using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using Belnolia.Api.Admin.Models;

namespace Belnolia.Api.Admin.Models
{
    /// <summary>
    /// Represents post wrapup and autoready settings
    /// </summary>
    [DataContract, Serializable, Description("Represents post wrapup and autoready settings")]
    [TrackModifiedProperties(true)]
    public class PostWrapupSettingsCreationData
    {
        /// <summary>
        /// Indicates if wrapup allowed time can be extended
        /// </summary>
        [DataMember(Order = 1, IsRequired = false), Description("Indicates if wrapup allowed time can be extended")]        
        public bool? WrapupExtendable { get; set; }

        /// <summary>
        /// Allowed wrapup time
        /// </summary>
        [DataMember(Order = 2, IsRequired = false, EmitDefaultValue = true), Description("Allowed wrapup time")]
        [DefaultValue(0)]
        public int? WrapupTime { get; set; }

        /// <summary>
        /// Auto ready delay
        /// </summary>
        [DataMember(Order = 3, IsRequired = false, EmitDefaultValue = true), Description("Auto ready delay")]
        [DefaultValue(0)]
        public int? AutoReadyDelay { get; set; }

        /// <summary>
        /// Post wrapup options
        /// </summary>
        [DataMember(Order = 4, IsRequired = false), Description("Post wrapup options")]        
        public PostWrapupOptionRestricted? PostWrapupOptions { get; set; }
    }

    /// <summary>
    /// Represents inbound activity creation data
    /// </summary>
    [DataContract, Serializable, TrackModifiedProperties(true), Description("Represents inbound activity creation data")]    
    public class InboundActivityCreationData
    {
        #region Common
        /// <summary>
        /// Activity description
        /// </summary>
        [DataMember(Order = 12, IsRequired = true), Description("Activity description")]
        public string Description { get; set; }

        /// <summary>
        /// Activity's administration group
        /// </summary>
        [DataMember(Order = 13, IsRequired = false), Description("Activity's administration group")]
        public string GroupKey { get; set; }

        /// <summary>
        /// Activity's preprocessor
        /// </summary>
        [DataMember(Order = 16, IsRequired = false), Description("Activity's preprocessor")]
        public Identifier? Preprocessor { get; set; }

        /// <summary>
        /// Activity's preprocessor parameters
        /// </summary>
        [DataMember(Order = 17, IsRequired = false), Description("Activity's preprocessor parameters")]
        public string PreprocessorParams { get; set; }

        /// <summary>
        /// Activity's postprocessor
        /// </summary>
        [DataMember(Order = 18, IsRequired = false), Description("Activity's postprocessor")]
        public Identifier? Postprocessor { get; set; }

        /// <summary>
        /// Activity's postprocessor parameters
        /// </summary>
        [DataMember(Order = 19, IsRequired = false), Description("Activity's postprocessor parameters")]
        public string PostprocessorParams { get; set; }

        /// <summary>
        /// Activity's queue
        /// </summary>
        [DataMember(Order = 20, IsRequired = false), Description("Activity's queue")]
        public Identifier? Queue { get; set; }

        /// <summary>
        /// Activity's wait resource
        /// </summary>
        [DataMember(Order = 21, IsRequired = false, EmitDefaultValue = true), Description("Activity's wait resource")]
        [DefaultValue("queue-v2")]
        public string WaitResource { get; set; }

        /// <summary>
        /// Activity's predefined script
        /// </summary>
        [DataMember(Order = 22, IsRequired = false), Description("Activity's predefined script")]
        public Identifier? PredefinedScript { get; set; }

        /// <summary>
        /// Activity's script
        /// </summary>
        [DataMember(Order = 23, IsRequired = false), Description("Activity's script")]
        public string Script { get; set; }

        /// <summary>
        /// Activity's script parameters
        /// </summary>
        [DataMember(Order = 24, IsRequired = false), Description("Activity's script parameters")]
        public string ScriptParams { get; set; }
        #endregion
        #region Qualification
        /// <summary>
        /// Indicates if choosing a qualification is mandatory for contacts related to this activity
        /// </summary>
        [DataMember(Order = 26, IsRequired = false, EmitDefaultValue = true), Description("Indicates if choosing a qualification is mandatory for contacts related to this activity")]
        [DefaultValue(false)]
        public bool? QualificationRequired { get; set; }

        /// <summary>
        /// Indicates if agent can manually select a qualification for contacts related to this activity
        /// </summary>
        [DataMember(Order = 27, IsRequired = false, EmitDefaultValue = true), Description("Indicates if agent can manually select a qualification for contacts related to this activity")]
        [DefaultValue(false)]
        public bool? DisableManualQualification { get; set; }
        #endregion
        #region Application Screen
        /// <summary>
        /// Address book settings for agents handling contacts related to this activity
        /// </summary>
        [DataMember(Order = 32, IsRequired = false), Description("Address book settings for agents handling contacts related to this activity")]
        public AddressBookSettingsCreationData AddressBookSettings { get; set; }

        /// <summary>
        /// Indicates recording behavior for contacts related to this activity
        /// </summary>
        [DataMember(Order = 35, IsRequired = false), Description("Indicates recording behavior for contacts related to this activity")]
        public bool? AutomaticRecording { get; set; }

        /// <summary>
        /// Indicates if listen is allowed on contacts related to this activity
        /// </summary>
        [DataMember(Order = 36, IsRequired = false, EmitDefaultValue = true), Description("Indicates if listen is allowed on contacts related to this activity")]
        [DefaultValue(true)]
        public bool? ListenAllowed { get; set; }

        /// <summary>
        /// Activity's lines restrictions
        /// </summary>
        [DataMember(Order = 37, IsRequired = false, EmitDefaultValue = true), Description("Activity's lines restrictions")]
        [DefaultValue(-1)]
        public int? Lines { get; set; }

        /// <summary>
        /// Activity's time offset (time zone)
        /// </summary>
        [DataMember(Order = 38, IsRequired = false, EmitDefaultValue = true), Description("Activity's time offset (time zone)")]
        [DefaultValue(0)]
        public int? TimeOffset { get; set; }

        /// <summary>
        /// Activity's workflow
        /// </summary>
        [DataMember(Order = 39, IsRequired = false), Description("Activity's workflow")]
        public Identifier? Workflow { get; set; }

        /// <summary>
        /// Activity wait music prompt
        /// </summary>
        [DataMember(Order = 41, IsRequired = false), Description("Activity wait music prompt")]
        public Identifier? MusicPrompt { get; set; }

        /// <summary>
        /// Activity processor for waiting music
        /// </summary>
        [DataMember(Order = 42, IsRequired = false), Description("Activity processor for waiting music")]
        public Identifier? WaitMusicProcessor { get; set; }
        #endregion
        #region Advanced
        /// <summary>
        /// Indicates if history playback is allowed for activity
        /// </summary>
        [DataMember(Order = 43, IsRequired = false, EmitDefaultValue = true), Description("Indicates if history playback is allowed for activity")]
        [DefaultValue(true)]
        public bool? HistoryPlaybackAllowed { get; set; }

        /// <summary>
        /// Activity provider's settings
        /// </summary>
        [DataMember(Order = 44, IsRequired = false), Description("Activity provider's settings")]
        public object ProviderConfigSettings { get; set; }

        /// <summary>
        /// Activity announce prompt
        /// </summary>
        [DataMember(Order = 45, IsRequired = false), Description("Activity announce prompt")]
        public Identifier? Announce { get; set; }

        /// <summary>
        /// Activity's owner
        /// </summary>
        [DataMember(Order = 46, IsRequired = false), Description("Activity's owner")]
        public Identifier? OwnerUser { get; set; }

        /// <summary>
        /// Activity's security context
        /// </summary>
        [DataMember(Order = 47, IsRequired = false), Description("Activity's security context")]
        public Identifier? SecurityContext { get; set; }

        /// <summary>
        /// Activity's post wrapup settings
        /// </summary>
        [DataMember(Order = 48, IsRequired = false), Description("Activity's post wrapup settings")]
        public PostWrapupSettingsCreationData PostWrapupSettings { get; set; }

        /// <summary>
        /// Activity's overflow settings
        /// </summary>
        [DataMember(Order = 49, IsRequired = false), Description("Activity's overflow settings")]
        public ActivityOverflowSettingsCreationData OverflowSettings { get; set; }
        #endregion        
    }
}
