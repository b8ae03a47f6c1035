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
	[Description("Ivr parameters")]
	public class IvrParameters
	{
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[Description("Main language suggested by activity")]
		[ReadOnly(true)]
		public string ActivityLanguage { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[Description("Suggested language")]
		[ReadOnly(true)]
		public string Language { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[Description("Call-ID of the customer's leg (Sip Header value)")]
		[ReadOnly(true)]
		public string CallId { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[Description("Carrier code.")]
		[ReadOnly(true)]
		public string CarrierCode { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[Description("Channel identifier.")]
		[ReadOnly(true)]
		public string Channel { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[Description("Activity identifier.")]
		[ReadOnly(true)]
		public string Activity { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[Description("Ani: caller identification.")]
		[ReadOnly(true)]
		public string Ani { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[Description("Dnis: called number.")]
		[ReadOnly(true)]
		public string Dnis { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[Description("Account code")]
		[ReadOnly(true)]
		public string AccountCode { get; set; }

		[DataMember(IsRequired = false)]
		[Description("Ivr identifier")]
		[ReadOnly(true)]
		public string Ivr { get; set; }

		[DataMember(IsRequired = false)]
		[Description("Ivr configuration file")]
		[ReadOnly(true)]
		public string IvrConfig { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[Description("Ivr configuration folder")]
		[ReadOnly(true)]
		public string IvrFolder { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue =  false)]
		[Description("Activity used before the activity change occured (if any).")]
		[ReadOnly(true)]
		public string PreviousActivity { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[Description("Contact identifier used before the activity change occured (if any).")]
		[ReadOnly(true)]
		public string RelatedContactId { get; set; }
	}
}
