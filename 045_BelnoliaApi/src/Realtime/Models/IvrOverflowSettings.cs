using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Belnolia.Api.Realtime.Models
{
    [Serializable()]
#if BELNOLIA
    [DataContract(IsReference = true, Namespace = ApiConstants.ModelNamespace)]
#else
    [DataContract()]
#endif
	[Description("Settings used by Ivr to force overflow")]
	public class IvrOverflowSettings
	{
		[DataMember(IsRequired = true)]
		[Description("Specifies if overflow must be triggered at end of Ivr.")]
		public bool ForceOverflow { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[Description("Overwrites the action to take when overflowing.")]
		public PlanningOverflowAction? OverflowAction { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[Description("Specifies the parameter of the action.")]
		public string ActionParameter { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[Description("Specifies the message to be played during the rerouting (if chosen).")]
		public string RerouteMessage { get; set; }
    }

    [Serializable()]
#if BELNOLIA
    [DataContract(IsReference = true, Namespace = ApiConstants.ModelNamespace)]
#else
    [DataContract()]
#endif
    [Description("Settings used by Ivr to force overflow")]
    public class IvrOverflowSettingsData
    {
        [DataMember(IsRequired = true)]
        [Description("Specifies if overflow must be triggered at end of Ivr.")]
        public bool ForceOverflow { get; set; }

        [DataMember(IsRequired = false)]
        [Description("SOverwrites the action to take when overflowing.")]
        public PlanningOverflowAction? OverflowAction { get; set; }

        [DataMember(IsRequired = false)]
        [Description("Specifies the parameter of the action.")]
        public string ActionParameter { get; set; }

        [DataMember(IsRequired = false)]
        [Description("Specifies the message to be played during the rerouting (if chosen).")]
        public string RerouteMessage { get; set; }
    }
}
