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
	[Description("Settings used by Ivr to request a planning verification")]
	public class PlanningSettings
	{
		[DataMember(IsRequired = true)]
		[Description("Specifies the identifier of the planning to check at end of Ivr.")]
		public string Planning { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[Description("Overwrites the action to take when planning is closed.")]
		public PlanningOverflowAction? ClosedAction { get; set; }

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
    [Description("Settings used by Ivr to request a planning verification")]
    public class PlanningSettingsData
    {
        [DataMember(IsRequired = true)]
        [Description("Specifies the identifier of the planning to check at end of Ivr.")]
        public string Planning { get; set; }

        [DataMember(IsRequired = false)]
        [Description("Overwrites the action to take when planning is closed.")]
        public PlanningOverflowAction? ClosedAction { get; set; }

        [DataMember(IsRequired = false)]
        [Description("Specifies the parameter of the action.")]
        public string ActionParameter { get; set; }

        [DataMember(IsRequired = false)]
        [Description("Specifies the message to be played during the rerouting (if chosen).")]
        public string RerouteMessage { get; set; }
    }
}
