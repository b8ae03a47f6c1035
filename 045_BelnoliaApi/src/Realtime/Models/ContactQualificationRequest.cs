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
	[Description("Information about a contact qualification")]
	public class ContactQualificationRequest
	{
		public ContactQualificationRequest() { }

		[DataMember(IsRequired = true)]
		[Description("Identifier of the qualification, or custom value")]
		public string QualificationId { get; set; }

		[DataMember(IsRequired = false)]
		[Description("User comment text value")]
		public string UUI { get; set; }

		[DataMember(IsRequired = false)]
		[Description("Qualification value override")]
		public int? QualificationValue { get; set; }

		[DataMember(IsRequired = false)]
		[Description("Additional data for callbacks")]
		public ContactQualificationCallbackRequest CallbackRequest { get; set; }
	}
}
