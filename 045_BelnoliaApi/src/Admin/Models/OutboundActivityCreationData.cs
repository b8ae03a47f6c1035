/*
 * Carries the fields for creating an outbound activity: only Description is required and every
 * other member may be left out. Links to other objects are plain identifiers, nested settings use
 * their own creation-data types, and many members carry attributes declaring a default value.
 * Member names and Order values match OutboundActivityData one for one, but that class declares no
 * defaults and requires nothing.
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
	[Description("Represents outbound activity creation data")]
	public class OutboundActivityCreationData
	{
		/// <summary>
		/// The single required member: deserializing a payload without a Description element
		/// throws, while every optional member is simply left unset.
		/// </summary>
		[DataMember(Order = 12, IsRequired = true)]
		[Description("Activity description")]
		public string Description { get; set; }

		[DataMember(Order = 13, IsRequired = false)]
		[Description("Activity's administration group")]
		public string GroupKey { get; set; }

		/// <summary>
		/// Nullable, so an omitted link stays null rather than taking some default identifier.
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
		/// DefaultValue from System.ComponentModel is metadata only and does not assign the
		/// property, so a new or deserialized object holds null here unless a value is set;
		/// EmitDefaultValue = true is the serializer's own default and writes the member even when
		/// null.
		/// </summary>
		[DataMember(Order = 21, IsRequired = false, EmitDefaultValue = true)]
		[DefaultValue("queue-v2")]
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
		/// Nullable with a declared default of false: null means the flag was not supplied, while
		/// an explicit true or false is kept exactly as sent.
		/// </summary>
		[DataMember(Order = 26, IsRequired = false, EmitDefaultValue = true)]
		[DefaultValue(false)]
		[Description("Indicates if choosing a qualification is mandatory for contacts related to this activity")]
		public bool? QualificationRequired { get; set; }

		[DataMember(Order = 27, IsRequired = false, EmitDefaultValue = true)]
		[DefaultValue(false)]
		[Description("Indicates if agent can manually select a qualification for contacts related to this activity")]
		public bool? DisableManualQualification { get; set; }

		/// <summary>
		/// Nested settings use the creation-data type here, while the update model takes
		/// AddressBookSettingsData for the same Order.
		/// </summary>
		[DataMember(Order = 32, IsRequired = false)]
		[Description("Address book settings for agents handling contacts related to this activity")]
		public AddressBookSettingsCreationData AddressBookSettings { get; set; }

		[DataMember(Order = 35, IsRequired = false)]
		[Description("Indicates recording behavior for contacts related to this activity")]
		public bool? AutomaticRecording { get; set; }

		[DataMember(Order = 36, IsRequired = false, EmitDefaultValue = true)]
		[DefaultValue(true)]
		[Description("Indicates if listen is allowed on contacts related to this activity")]
		public bool? ListenAllowed { get; set; }

		/// <summary>
		/// Null when omitted; the declared default of -1 is only attribute metadata, so code
		/// reading Lines sees null, not -1, unless it consults the attribute.
		/// </summary>
		[DataMember(Order = 37, IsRequired = false, EmitDefaultValue = true)]
		[DefaultValue(-1)]
		[Description("Activity's lines restrictions")]
		public int? Lines { get; set; }

		[DataMember(Order = 38, IsRequired = false, EmitDefaultValue = true)]
		[DefaultValue(0)]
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

		[DataMember(Order = 43, IsRequired = false, EmitDefaultValue = true)]
		[DefaultValue(true)]
		[Description("Indicates if history playback is allowed for activity")]
		public bool? HistoryPlaybackAllowed { get; set; }

		/// <summary>
		/// Typed as object, so only runtime types the serializer knows can round-trip; any other
		/// type makes serialization fail.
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
		public PostWrapupSettingsCreationData PostWrapupSettings { get; set; }

		/// <summary>
		/// HelperDefaultValue receives a Type because an attribute argument must be a constant, a
		/// typeof expression or an array; a settings object cannot be passed there directly.
		/// </summary>
		[DataMember(Order = 49, IsRequired = false, EmitDefaultValue = true)]
		[HelperDefaultValue(typeof(DialSettingsCreationData))]
		[Description("Activity's dialing settings")]
		public DialSettingsCreationData DialSettings { get; set; }

		[DataMember(Order = 54, IsRequired = false)]
		[Description("Activity's AMD settings")]
		public AnsweringMachineDetectionSettingsCreationData AnsweringMachineDetectionSettings { get; set; }

		/// <summary>
		/// The default identifier is given to its attribute as a string constant; the serializer
		/// itself never fills it in, so an omitted ruleset stays null.
		/// </summary>
		[DataMember(Order = 55, IsRequired = false, EmitDefaultValue = true)]
		[IdentifierDefaultValue("defaultcbrules++++++++++++++++++")]
		[Description("Activity's callback and re-dial rules")]
		public Identifier? CallbackRuleset { get; set; }

		[DataMember(Order = 56, IsRequired = false, EmitDefaultValue = true)]
		[IdentifierDefaultValue("defaultlocation+++++++++++++++++")]
		[Description("Activity's location")]
		public Identifier? Location { get; set; }

		[DataMember(Order = 57, IsRequired = false, EmitDefaultValue = true)]
		[HelperDefaultValue(typeof(CallbackSettingsCreationData))]
		[Description("Activity's callbacks settings")]
		public CallbackSettingsCreationData CallbackSettings { get; set; }

		[DataMember(Order = 58, IsRequired = false, EmitDefaultValue = true)]
		[HelperDefaultValue(typeof(PreviewSettingsCreationData))]
		[Description("Activity's preview related settings")]
		public PreviewSettingsCreationData PreviewSettings { get; set; }

		[DataMember(Order = 59, IsRequired = false)]
		[Description("Activity's informational language")]
		public Identifier? InformationalLanguage { get; set; }

		[DataMember(Order = 60, IsRequired = false)]
		[Description("Activity's originator")]
		public string Originator { get; set; }

		/// <summary>
		/// Not nullable, unlike most members: an omitted ring time deserializes as 0 and a new
		/// instance starts at 0, since DefaultValue(20) does not assign the property, and a 0 sent
		/// on purpose looks the same.
		/// </summary>
		[DataMember(Order = 61, IsRequired = false, EmitDefaultValue = true)]
		[DefaultValue(20)]
		[Description("Activity's ring time")]
		public int RingTime { get; set; }

		/// <summary>
		/// Also non-nullable: left unset it is false, the opposite of its declared default of true,
		/// and the object cannot show whether the caller sent false or nothing.
		/// </summary>
		[DataMember(Order = 62, IsRequired = false, EmitDefaultValue = true)]
		[DefaultValue(true)]
		[Description("Indicates if activity is paused")]
		public bool Paused { get; set; }

		[DataMember(Order = 63, IsRequired = false, EmitDefaultValue = true)]
		[DefaultValue(false)]
		[Description("Indicates if activity can be used in search mode")]
		public bool AllowSearchMode { get; set; }

		/// <summary>
		/// Highest Order in the class, 64, matching Carrier in OutboundActivityData; as members are
		/// written by ascending Order, this element comes last.
		/// </summary>
		[DataMember(Order = 64, IsRequired = false, EmitDefaultValue = true)]
		[IdentifierDefaultValue("defaultcarrier++++++++++++++++++")]
		[Description("Activity's carrier")]
		public Identifier? Carrier { get; set; }
	}
}
