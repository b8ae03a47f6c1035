/*
 * Describes the full read shape of an outbound activity. Identity, state and timestamp come first,
 * then plain settings, nested settings objects and references to other admin objects as Summary
 * subtypes, and finally audit members. Every member is required, so a document omitting any of
 * them fails to deserialize. Reference-typed members and the nullable AutomaticRecording may still
 * appear as nil. Order values leave gaps, such as 2 to 12 and 49 to 54; only their relative order
 * decides the sequence in which members are written.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Belnolia.Api.Admin.Models
{
    /// <summary>
    /// Shares with AgentLanguage, the other IAdministeredObject here, the State, TimeStamp and
    /// audit members at orders 200 to 203.
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents an outbound activity")]
    public class OutboundActivity : IAdministeredObject
    {
        [DataMember(Order = 0, IsRequired = true), Description("The activity's identifier")]
        public string Id { get; set; }

        [DataMember(Order = 1, IsRequired = true), Description("The activity's state")]
        public AdminObjectState State { get; set; }

        [DataMember(Order = 2, IsRequired = true), Description("The activity's timestamp")]
        public byte[] TimeStamp { get; set; }

        [DataMember(Order = 12, IsRequired = true), Description("Activity description")]
        public string Description { get; set; }

        [DataMember(Order = 13, IsRequired = true), Description("Activity's administration group")]
        public string GroupKey { get; set; }

        /// <summary>
        /// The campaign is carried as a CampaignSummary, so an activity holds the campaign's Id,
        /// Uri and Description but none of its CampaignData settings.
        /// </summary>
        [DataMember(Order = 14, IsRequired = true), Description("Activity's related campaign")]
        public CampaignSummary Campaign { get; set; }

        [DataMember(Order = 15, IsRequired = true), Description("Activity's media type")]
        public MediaType MediaType { get; set; }

        /// <summary>
        /// Each processor reference is paired with a separate free-form parameter string. Nothing
        /// in this type parses the string or checks it against the processor.
        /// </summary>
        [DataMember(Order = 16, IsRequired = true), Description("Activity's preprocessor")]
        public ProcessorSummary Preprocessor { get; set; }

        [DataMember(Order = 17, IsRequired = true), Description("Activity's preprocessor parameters")]
        public string PreprocessorParams { get; set; }

        [DataMember(Order = 18, IsRequired = true), Description("Activity's postprocessor")]
        public ProcessorSummary Postprocessor { get; set; }

        [DataMember(Order = 19, IsRequired = true), Description("Activity's postprocessor parameters")]
        public string PostprocessorParams { get; set; }

        [DataMember(Order = 20, IsRequired = true), Description("Activity's queue")]
        public QueueSummary Queue { get; set; }

        [DataMember(Order = 21, IsRequired = true), Description("Activity's wait resource")]
        public string WaitResource { get; set; }

        /// <summary>
        /// PredefinedScript and Script are independent members. Both may hold values at once, and
        /// nothing here chooses between them.
        /// </summary>
        [DataMember(Order = 22, IsRequired = true), Description("Activity's predefined script")]
        public ScriptSummary PredefinedScript { get; set; }

        [DataMember(Order = 23, IsRequired = true), Description("Activity's script")]
        public string Script { get; set; }

        [DataMember(Order = 24, IsRequired = true), Description("Activity's script parameters")]
        public string ScriptParams { get; set; }

        /// <summary>
        /// The two qualification flags are independent bools, so all four combinations are
        /// representable.
        /// </summary>
        [DataMember(Order = 26, IsRequired = true), Description("Indicates if choosing a qualification is mandatory for contacts related to this activity")]
        public bool QualificationRequired { get; set; }

        [DataMember(Order = 27, IsRequired = true), Description("Indicates if agent can manually select a qualification for contacts related to this activity")]
        public bool DisableManualQualification { get; set; }

        [DataMember(Order = 32, IsRequired = true), Description("Address book settings for agents handling contacts related to this activity")]
        public AddressBookSettings AddressBookSettings { get; set; }

        /// <summary>
        /// Unlike the other value members, this one is nullable. IsRequired demands that the
        /// element be present, yet it may be nil, which gives three states: true, false or none.
        /// </summary>
        [DataMember(Order = 35, IsRequired = true), Description("Indicates recording behavior for contacts related to this activity")]
        public bool? AutomaticRecording { get; set; }

        [DataMember(Order = 36, IsRequired = true), Description("Indicates if listen is allowed on contacts related to this activity")]
        public bool ListenAllowed { get; set; }

        /// <summary>
        /// Lines, TimeOffset and RingTime are plain ints with no range or unit enforced here; zero
        /// and negative values pass through unchanged.
        /// </summary>
        [DataMember(Order = 37, IsRequired = true), Description("Activity's lines restrictions")]
        public int Lines { get; set; }

        [DataMember(Order = 38, IsRequired = true), Description("Activity's time offset (time zone)")]
        public int TimeOffset { get; set; }

        [DataMember(Order = 39, IsRequired = true), Description("Activity's workflow")]
        public WorkflowSummary Workflow { get; set; }

        [DataMember(Order = 41, IsRequired = true), Description("Activity wait music prompt")]
        public PromptSummary MusicPrompt { get; set; }

        [DataMember(Order = 42, IsRequired = true), Description("Activity processor for waiting music")]
        public WaitMusicProcessorSummary WaitMusicProcessor { get; set; }

        [DataMember(Order = 43, IsRequired = true), Description("Indicates if history playback is allowed for activity")]
        public bool HistoryPlaybackAllowed { get; set; }

        /// <summary>
        /// Typed as object, so the serializer must be able to resolve the runtime type stored here
        /// when writing or reading the activity.
        /// </summary>
        [DataMember(Order = 44, IsRequired = true), Description("Activity provider's settings")]
        public object ProviderConfigSettings { get; set; }

        [DataMember(Order = 45, IsRequired = true), Description("Activity announce prompt")]
        public PromptSummary Announce { get; set; }

        [DataMember(Order = 46, IsRequired = true), Description("Activity's owner")]
        public UserSummary OwnerUser { get; set; }

        [DataMember(Order = 47, IsRequired = true), Description("Activity's security context")]
        public SecurityContextSummary SecurityContext { get; set; }

        [DataMember(Order = 48, IsRequired = true), Description("Activity's post wrapup settings")]
        public PostWrapupSettings PostWrapupSettings { get; set; }

        [DataMember(Order = 49, IsRequired = true), Description("Activity's dialing settings")]
        public DialSettings DialSettings { get; set; }

        [DataMember(Order = 54, IsRequired = true), Description("Activity's AMD settings")]
        public AnsweringMachineDetectionSettings AnsweringMachineDetectionSettings { get; set; }

        [DataMember(Order = 55, IsRequired = true), Description("Activity's callback and re-dial rules")]
        public CallbackRulesetSummary CallbackRuleset { get; set; }

        [DataMember(Order = 56, IsRequired = true), Description("Activity's location")]
        public LocationSummary Location { get; set; }

        [DataMember(Order = 57, IsRequired = true), Description("Activity's callbacks settings")]
        public CallbackSettings CallbackSettings { get; set; }

        [DataMember(Order = 58, IsRequired = true), Description("Activity's preview related settings")]
        public PreviewSettings PreviewSettings { get; set; }

        /// <summary>
        /// Language, location, carrier and the other Summary-typed members carry only Id, Uri and
        /// Description of the referenced object.
        /// </summary>
        [DataMember(Order = 59, IsRequired = true), Description("Activity's informational language")]
        public LanguageSummary InformationalLanguage { get; set; }

        [DataMember(Order = 60, IsRequired = true), Description("Activity's originator")]
        public string Originator { get; set; }

        [DataMember(Order = 61, IsRequired = true), Description("Activity's ring time")]
        public int RingTime { get; set; }

        [DataMember(Order = 62, IsRequired = true), Description("Indicates if activity is paused")]
        public bool Paused { get; set; }

        [DataMember(Order = 63, IsRequired = true), Description("Indicates if activity can be used in search mode")]
        public bool AllowSearchMode { get; set; }

        [DataMember(Order = 64, IsRequired = true), Description("Activity's carrier")]
        public CarrierSummary Carrier { get; set; }


        /// <summary>
        /// The audit members use orders 200 to 203, so they are written after every settings
        /// member.
        /// </summary>
        [DataMember(Order = 200, IsRequired = true), Description("The activity's creator")]
        public UserSummary CreatedBy { get; set; }

        [DataMember(Order = 201, IsRequired = true), Description("The activity's creation time")]
        public DateTime Created { get; set; }

        [DataMember(Order = 202, IsRequired = true), Description("The activity's last modificator")]
        public UserSummary ModifiedBy { get; set; }

        [DataMember(Order = 203, IsRequired = true), Description("The activity's last modification time")]
        public DateTime Modified { get; set; }
    }
}
