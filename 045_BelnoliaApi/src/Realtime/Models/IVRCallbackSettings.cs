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
	[Description("Settings used by Ivr to program a callback")]
	public class IVRCallbackSettings
	{
		[DataMember(IsRequired = true)]
		[Description("Specifies the number to call back.")]
		public string DestinationNumber { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[Description("Specifies the date to call back (in format YYYYMMdd).")]
		public string Date { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[Description("Specifies the time to call back (in format HHmm).")]
		public string Time { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[Description("Specifies if the callback is enqueued.")]
		public bool? UseEnqueuedCallback { get; set; }
	}

    [Serializable()]
#if BELNOLIA
    [DataContract(IsReference = true, Namespace = ApiConstants.ModelNamespace)]
#else
    [DataContract()]
#endif
    [Description("Settings used by Ivr to program a callback")]
    public class IVRCallbackSettingsData
    {
        [DataMember(IsRequired = true)]
        [Description("Specifies the number to call back.")]
        public string DestinationNumber { get; set; }

        [DataMember(IsRequired = false)]
        [Description("Specifies the date to call back (in format YYYYMMdd).")]
        public string Date { get; set; }

        [DataMember(IsRequired = false)]
        [Description("Specifies the time to call back (in format HHmm).")]
        public string Time { get; set; }

        [DataMember(IsRequired = false)]
        [Description("Specifies if the callback is enqueued.")]
        public bool? UseEnqueuedCallback { get; set; }
    }
}
