/*
 * Describes an inbound activity as a data contract: identifier, state and timestamp first, then
 * the activity's settings, then its creator and last modifier with their times. Links to other
 * objects, such as the campaign, queue, prompts, workflow and owner, are held as summary objects,
 * whereas the outbound creation and update models take bare identifiers for the same kinds of
 * link. Every member is marked required, so the data contract serializers reject an incoming
 * payload in which any of these elements is absent.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace Belnolia.Api.Admin.Models
{
	/// <summary>
	/// Both attributes apply: Serializable lets runtime binary serialization copy the auto-property
	/// backing fields, while DataContract limits the data contract serializers to the DataMember
	/// properties below.
	/// </summary>
	[Serializable]
	[DataContract]
	[Description("Represents an inbound activity")]
	public class InboundActivity : IAdministeredObject
	{
		[DataMember(Order = 0, IsRequired = true)]
		[Description("The activity's identifier")]
		public string Id { get; set; }

		[DataMember(Order = 1, IsRequired = true)]
		[Description("The activity's state")]
		public AdminObjectState State { get; set; }

		/// <summary>
		/// A byte array travels as base64 text in DataContract XML; the auto-property getter hands
		/// back the stored array itself, so changes made through it are seen by every holder of
		/// this object.
		/// </summary>
		[DataMember(Order = 2, IsRequired = true)]
		[Description("The activity's timestamp")]
		public byte[] TimeStamp { get; set; }

		/// <summary>
		/// Order only ranks members: they are written by ascending Order, so gaps such as 2 to 12
		/// or 27 to 32 add no elements, and a member given a number inside a gap lands between its
		/// neighbours.
		/// </summary>
		[DataMember(Order = 12, IsRequired = true)]
		[Description("Activity description")]
		public string Description { get; set; }

		[DataMember(Order = 13, IsRequired = true)]
		[Description("Activity's administration group")]
		public string GroupKey { get; set; }

		/// <summary>
		/// Required means the element must appear, not that it holds a value: a null summary is
		/// written as a nil element and still passes the check.
		/// </summary>
		[DataMember(Order = 14, IsRequired = true)]
		[Description("Activity's related campaign")]
		public CampaignSummary Campaign { get; set; }

		[DataMember(Order = 15, IsRequired = true)]
		[Description("Activity's media type")]
		public MediaType MediaType { get; set; }

		[DataMember(Order = 16, IsRequired = true)]
		[Description("Activity's preprocessor")]
		public ProcessorSummary Preprocessor { get; set; }

		[DataMember(Order = 17, IsRequired = true)]
		[Description("Activity's preprocessor parameters")]
		public string PreprocessorParams { get; set; }

		[DataMember(Order = 18, IsRequired = true)]
		[Description("Activity's postprocessor")]
		public ProcessorSummary Postprocessor { get; set; }

		[DataMember(Order = 19, IsRequired = true)]
		[Description("Activity's postprocessor parameters")]
		public string PostprocessorParams { get; set; }

		[DataMember(Order = 20, IsRequired = true)]
		[Description("Activity's queue")]
		public QueueSummary Queue { get; set; }

		[DataMember(Order = 21, IsRequired = true)]
		[Description("Activity's wait resource")]
		public string WaitResource { get; set; }

		[DataMember(Order = 22, IsRequired = true)]
		[Description("Activity's predefined script")]
		public ScriptSummary PredefinedScript { get; set; }

		[DataMember(Order = 23, IsRequired = true)]
		[Description("Activity's script")]
		public string Script { get; set; }

		[DataMember(Order = 24, IsRequired = true)]
		[Description("Activity's script parameters")]
		public string ScriptParams { get; set; }

		[DataMember(Order = 26, IsRequired = true)]
		[Description("Indicates if choosing a qualification is mandatory for contacts related to this activity")]
		public bool QualificationRequired { get; set; }

		[DataMember(Order = 27, IsRequired = true)]
		[Description("Indicates if agent can manually select a qualification for contacts related to this activity")]
		public bool DisableManualQualification { get; set; }

		[DataMember(Order = 32, IsRequired = true)]
		[Description("Address book settings for agents handling contacts related to this activity")]
		public AddressBookSettings AddressBookSettings { get; set; }

		/// <summary>
		/// Unlike the other flags this one is nullable, so it has three states; null still
		/// satisfies IsRequired because it is sent as a nil element.
		/// </summary>
		[DataMember(Order = 35, IsRequired = true)]
		[Description("Indicates recording behavior for contacts related to this activity")]
		public bool? AutomaticRecording { get; set; }

		[DataMember(Order = 36, IsRequired = true)]
		[Description("Indicates if listen is allowed on contacts related to this activity")]
		public bool ListenAllowed { get; set; }

		[DataMember(Order = 37, IsRequired = true)]
		[Description("Activity's lines restrictions")]
		public int Lines { get; set; }

		[DataMember(Order = 38, IsRequired = true)]
		[Description("Activity's time offset (time zone)")]
		public int TimeOffset { get; set; }

		[DataMember(Order = 39, IsRequired = true)]
		[Description("Activity's workflow")]
		public WorkflowSummary Workflow { get; set; }

		[DataMember(Order = 41, IsRequired = true)]
		[Description("Activity wait music prompt")]
		public PromptSummary MusicPrompt { get; set; }

		[DataMember(Order = 42, IsRequired = true)]
		[Description("Activity processor for waiting music")]
		public WaitMusicProcessorSummary WaitMusicProcessor { get; set; }

		[DataMember(Order = 43, IsRequired = true)]
		[Description("Indicates if history playback is allowed for activity")]
		public bool HistoryPlaybackAllowed { get; set; }

		/// <summary>
		/// Typed as object, so the serializer records the runtime type; a value whose type is
		/// neither primitive nor a known type of the contract makes serialization fail.
		/// </summary>
		[DataMember(Order = 44, IsRequired = true)]
		[Description("Activity provider's settings")]
		public object ProviderConfigSettings { get; set; }

		[DataMember(Order = 45, IsRequired = true)]
		[Description("Activity announce prompt")]
		public PromptSummary Announce { get; set; }

		[DataMember(Order = 46, IsRequired = true)]
		[Description("Activity's owner")]
		public UserSummary OwnerUser { get; set; }

		[DataMember(Order = 47, IsRequired = true)]
		[Description("Activity's security context")]
		public SecurityContextSummary SecurityContext { get; set; }

		[DataMember(Order = 48, IsRequired = true)]
		[Description("Activity's post wrapup settings")]
		public PostWrapupSettings PostWrapupSettings { get; set; }

		[DataMember(Order = 49, IsRequired = true)]
		[Description("Activity's overflow settings")]
		public ActivityOverflowSettings OverflowSettings { get; set; }

		/// <summary>
		/// Orders 200 to 203 place the creator and modification members after every settings
		/// member, so any member with a lower Order is written before them.
		/// </summary>
		[DataMember(Order = 200, IsRequired = true)]
		[Description("The activity's creator")]
		public UserSummary CreatedBy { get; set; }

		/// <summary>
		/// Non-nullable, so an unset value is DateTime.MinValue rather than missing, and the
		/// required check cannot tell it from a real time.
		/// </summary>
		[DataMember(Order = 201, IsRequired = true)]
		[Description("The activity's creation time")]
		public DateTime Created { get; set; }

		[DataMember(Order = 202, IsRequired = true)]
		[Description("The activity's last modificator")]
		public UserSummary ModifiedBy { get; set; }

		[DataMember(Order = 203, IsRequired = true)]
		[Description("The activity's last modification time")]
		public DateTime Modified { get; set; }
	}
}
