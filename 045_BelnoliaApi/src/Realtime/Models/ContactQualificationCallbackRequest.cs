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
	[Description("Information about a contact callback qualification")]
	public class ContactQualificationCallbackRequest
	{
		public ContactQualificationCallbackRequest() { }

		[DataMember(IsRequired = true)]
		[Description("Date and time of the callback")]
		public DateTime CallbackDate { get; set; }

		[DataMember(IsRequired = false)]
		[Description("Phone number to callback")]
		public string CallbackPhone { get; set; }

		[DataMember(IsRequired = false)]
		[Description("Agent to affect personal callback")]
		public string CallbackTargetAgent { get; set; }
	}
}
