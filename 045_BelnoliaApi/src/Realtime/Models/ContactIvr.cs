using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using Belnolia.Api.Admin.Models;

namespace Belnolia.Api.Realtime.Models
{
	[Serializable()]
#if BELNOLIA
	[DataContract(IsReference = true, Namespace = ApiConstants.ModelNamespace)]
#else
	[DataContract()]
#endif
	[Description("Ivr related information about a realtime contact")]
	public class ContactIvr
	{
		public ContactIvr() { }

		[DataMember(IsRequired = true)]
		[Description("Unique identifier of the contact")]
		public string ContactId { get; set; }

		[DataMember(IsRequired = true, EmitDefaultValue = true)]
		[DefaultValue(IvrState.None)]
		[Description("Indicates the Ivr state of the contact.")]
		public IvrState State { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[Description("Indicates in which queue the contact will be placed at Ivr end.")]
		public string Queue { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[Description("Indicates that a new activity must be used at Ivr end.")]
		public string Activity { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[Description("Specifies the waiting music to play if contact is enqueued.")]
		public string WaitMusic { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[Description("Indicates the profit requested by Ivr.")]
		public float Profit { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[Description("Specifies an inital contact wait duration (in seconds).")]
		public float WaitDuration { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[Description("Indicates if the contact must be dropped at end of Ivr.")]
		public bool? HangupCall { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[Description("Specifies if the Ivr is allowed to hangup the call.")]
		public bool? HangupAllowed { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[Description("Specifies a character to trigger overflow (as while waiting in queue).")]
		public string DtmfActivatedOverflow { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[Description("Specifies the name of the voicemail.")]
		public string Voicemail { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[Description("Specifies the value of the call (for Ivr reporting purpose)")]
		public int Value { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[Description("Settings to program a callback.")]
		public IVRCallbackSettings Callback { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[Description("Indicates the skills requested by Ivr.")]
		public SkillOrLanguage[] Skills { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[Description("Indicates the languages requested by Ivr.")]
		public SkillOrLanguage[] Languages { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[Description("Specifies a planning to check for closing at end of Ivr.")]
		public PlanningSettings CheckPlanning { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[Description("Specifies overflow behavior at end of Ivr.")]
		public IvrOverflowSettings Overflow { get; set; }

		[DataMember(IsRequired = true)]
		[Description("Indicates the Ivr settings for the contact.")]
		public IvrParameters Parameters { get; set; }
    }

    [Serializable()]
#if BELNOLIA
    [DataContract(IsReference = true, Namespace = ApiConstants.ModelNamespace)]
#else
    [DataContract()]
#endif
    [Description("Ivr related information about a realtime contact")]
    [TrackModifiedProperties(true)]
    public class ContactIvrData
    {
        public ContactIvrData() { }

        [DataMember(IsRequired = false)]
        [Description("Indicates the Ivr state of the contact.")]
        public IvrState State { get; set; }

        [DataMember(IsRequired = false)]
        [Description("Indicates in which queue the contact will be placed at Ivr end.")]
        public string Queue { get; set; }

        [DataMember(IsRequired = false)]
        [Description("Indicates that a new activity must be used at Ivr end.")]
        public string Activity { get; set; }

        [DataMember(IsRequired = false)]
        [Description("Specifies the waiting music to play if contact is enqueued.")]
        public string WaitMusic { get; set; }

        [DataMember(IsRequired = false)]
        [Description("Indicates the profit requested by Ivr.")]
        public float Profit { get; set; }

        [DataMember(IsRequired = false)]
        [Description("Specifies an inital contact wait duration (in seconds).")]
        public float WaitDuration { get; set; }

        [DataMember(IsRequired = false)]
        [Description("Indicates if the contact must be dropped at end of Ivr.")]
        public bool? HangupCall { get; set; }

        [DataMember(IsRequired = false)]
        [Description("Specifies if the Ivr is allowed to hangup the call.")]
        public bool? HangupAllowed { get; set; }

        [DataMember(IsRequired = false)]
        [Description("Specifies a character to trigger overflow (as while waiting in queue).")]
        public string DtmfActivatedOverflow { get; set; }

        [DataMember(IsRequired = false)]
        [Description("Specifies the name of the voicemail.")]
        public string Voicemail { get; set; }

        [DataMember(IsRequired = false)]
        [Description("Specifies the value of the call (for Ivr reporting purpose)")]
        public int? Value { get; set; }

        [DataMember(IsRequired = false)]
        [Description("Specifies a value for Ivr logging (Ivr reporting purpose)")]
        public string LogEntry { get; set; }

        [DataMember(IsRequired = false)]
        [Description("Settings to program a callback.")]
        public IVRCallbackSettingsData Callback { get; set; }

        [DataMember(IsRequired = false)]
        [Description("Indicates the skills requested by Ivr.")]
        public SkillOrLanguageData[] Skills { get; set; }

        [DataMember(IsRequired = false)]
        [Description("Indicates the languages requested by Ivr.")]
        public SkillOrLanguageData[] Languages { get; set; }

        [DataMember(IsRequired = false)]
        [Description("Specifies a planning to check for closing at end of Ivr.")]
        public PlanningSettingsData CheckPlanning { get; set; }

        [DataMember(IsRequired = false)]
        [Description("Specifies overflow behavior at end of Ivr.")]
        public IvrOverflowSettingsData Overflow { get; set; }
    }
}
