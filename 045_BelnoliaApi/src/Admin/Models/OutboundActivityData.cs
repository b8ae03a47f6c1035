/*
 * Carries changes to an outbound activity: every member is optional and none declares a default,
 * so an absent element leaves its property null, or 0 or false for the three non-nullable members.
 * Names and Order values match OutboundActivityCreationData one for one, while nested settings use
 * the Data types instead of the CreationData ones. Links are identifiers rather than the summary
 * objects that InboundActivity exposes.
 */
using Belnolia.Api.Models;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace Belnolia.Api.Admin.Models
{
	[Serializable]
	[DataContract]
	[TrackModifiedProperties(true)]
	[Description("Represents outbound activity updatabale data")]
	public class OutboundActivityData
	{
		/// <summary>
		/// Optional here though required in the creation model, so a change can leave out the
		/// description entirely, in which case it is null.
		/// </summary>
		[DataMember(Order = 12, IsRequired = false)]
		[Description("Activity description")]
		public string Description { get; set; }

		[DataMember(Order = 13, IsRequired = false)]
		[Description("Activity's administration group")]
		public string GroupKey { get; set; }

		/// <summary>
		/// Null means the payload carried no preprocessor element or an explicit nil element; both
		/// deserialize to null, so the property alone cannot tell them apart.
		/// </summary>
		[DataMember(Order = 16, IsRequired = false)]
		[Description("Activity's preprocessor")]
		public Identifier? Preprocessor { get; set; }

		[DataMember(Order = 17, IsRequired = false)]
		[Description("Activity's preprocessor parameters")]
		public string PreprocessorParams { get; set; }

		[DataMember(Order = 18, IsRequired = false)]
		[Description("Activity's postprocessor")]
		public Identifier? Postprocessor { get; set; }

		[DataMember(Order = 19, IsRequired = false)]
		[Description("Activity's postprocessor parameters")]
		public string PostprocessorParams { get; set; }

		[DataMember(Order = 20, IsRequired = false)]
		[Description("Activity's queue")]
		public Identifier? Queue { get; set; }

		/// <summary>
		/// No default is declared here, unlike the creation model, so an omitted wait resource
		/// stays null.
		/// </summary>
		[DataMember(Order = 21, IsRequired = false)]
		[Description("Activity's wait resource")]
		public string WaitResource { get; set; }

		[DataMember(Order = 22, IsRequired = false)]
		[Description("Activity's predefined script")]
		public Identifier? PredefinedScript { get; set; }

		[DataMember(Order = 23, IsRequired = false)]
		[Description("Activity's script")]
		public string Script { get; set; }

		[DataMember(Order = 24, IsRequired = false)]
		[Description("Activity's script parameters")]
		public string ScriptParams { get; set; }

		/// <summary>
		/// Nullable, so leaving the flag out is distinct from sending false.
		/// </summary>
		[DataMember(Order = 26, IsRequired = false)]
		[Description("Indicates if choosing a qualification is mandatory for contacts related to this activity")]
		public bool? QualificationRequired { get; set; }

		[DataMember(Order = 27, IsRequired = false)]
		[Description("Indicates if agent can manually select a qualification for contacts related to this activity")]
		public bool? DisableManualQualification { get; set; }

		/// <summary>
		/// Nested update type; when present it is deserialized as a whole object, and when absent
		/// the property is null.
		/// </summary>
		[DataMember(Order = 32, IsRequired = false)]
		[Description("Address book settings for agents handling contacts related to this activity")]
		public AddressBookSettingsData AddressBookSettings { get; set; }

		[DataMember(Order = 35, IsRequired = false)]
		[Description("Indicates recording behavior for contacts related to this activity")]
		public bool? AutomaticRecording { get; set; }

		[DataMember(Order = 36, IsRequired = false)]
		[Description("Indicates if listen is allowed on contacts related to this activity")]
		public bool? ListenAllowed { get; set; }

		[DataMember(Order = 37, IsRequired = false)]
		[Description("Activity's lines restrictions")]
		public int? Lines { get; set; }

		[DataMember(Order = 38, IsRequired = false)]
		[Description("Activity's time offset (time zone)")]
		public int? TimeOffset { get; set; }

		[DataMember(Order = 39, IsRequired = false)]
		[Description("Activity's workflow")]
		public Identifier? Workflow { get; set; }

		[DataMember(Order = 41, IsRequired = false)]
		[Description("Activity wait music prompt")]
		public Identifier? MusicPrompt { get; set; }

		[DataMember(Order = 42, IsRequired = false)]
		[Description("Activity processor for waiting music")]
		public Identifier? WaitMusicProcessor { get; set; }

		[DataMember(Order = 43, IsRequired = false)]
		[Description("Indicates if history playback is allowed for activity")]
		public bool? HistoryPlaybackAllowed { get; set; }

		/// <summary>
		/// Typed as object, so only runtime types the serializer knows can round-trip; others make
		/// serialization fail.
		/// </summary>
		[DataMember(Order = 44, IsRequired = false)]
		[Description("Activity provider's settings")]
		public object ProviderConfigSettings { get; set; }

		[DataMember(Order = 45, IsRequired = false)]
		[Description("Activity announce prompt")]
		public Identifier? Announce { get; set; }

		[DataMember(Order = 46, IsRequired = false)]
		[Description("Activity's owner")]
		public Identifier? OwnerUser { get; set; }

		[DataMember(Order = 47, IsRequired = false)]
		[Description("Activity's security context")]
		public Identifier? SecurityContext { get; set; }

		[DataMember(Order = 48, IsRequired = false)]
		[Description("Activity's post wrapup settings")]
		public PostWrapupSettingsData PostWrapupSettings { get; set; }

		/// <summary>
		/// No helper default is declared here, so an update without dial settings leaves this null.
		/// </summary>
		[DataMember(Order = 49, IsRequired = false)]
		[Description("Activity's dialing settings")]
		public DialSettingsData DialSettings { get; set; }

		[DataMember(Order = 54, IsRequired = false)]
		[Description("Activity's AMD settings")]
		public AnsweringMachineDetectionSettingsData AnsweringMachineDetectionSettings { get; set; }

		[DataMember(Order = 55, IsRequired = false)]
		[Description("Activity's callback and re-dial rules")]
		public Identifier? CallbackRuleset { get; set; }

		[DataMember(Order = 56, IsRequired = false)]
		[Description("Activity's location")]
		public Identifier? Location { get; set; }

		[DataMember(Order = 57, IsRequired = false)]
		[Description("Activity's callbacks settings")]
		public CallbackSettingsData CallbackSettings { get; set; }

		[DataMember(Order = 58, IsRequired = false)]
		[Description("Activity's preview related settings")]
		public PreviewSettingsData PreviewSettings { get; set; }

		[DataMember(Order = 59, IsRequired = false)]
		[Description("Activity's informational language")]
		public Identifier? InformationalLanguage { get; set; }

		[DataMember(Order = 60, IsRequired = false)]
		[Description("Activity's originator")]
		public string Originator { get; set; }

		/// <summary>
		/// Non-nullable: an update that leaves out the ring time still yields 0, indistinguishable
		/// from a request for 0.
		/// </summary>
		[DataMember(Order = 61, IsRequired = false)]
		[Description("Activity's ring time")]
		public int RingTime { get; set; }

		/// <summary>
		/// Likewise a missing element yields false, the same as sending false; AllowSearchMode
		/// below behaves the same way.
		/// </summary>
		[DataMember(Order = 62, IsRequired = false)]
		[Description("Indicates if activity is paused")]
		public bool Paused { get; set; }

		[DataMember(Order = 63, IsRequired = false)]
		[Description("Indicates if activity can be used in search mode")]
		public bool AllowSearchMode { get; set; }

		/// <summary>
		/// Highest Order, 64, as in the creation model; members are written by ascending Order, so
		/// this element comes last.
		/// </summary>
		[DataMember(Order = 64, IsRequired = false)]
		[Description("Activity's carrier")]
		public Identifier? Carrier { get; set; }
	}
}
