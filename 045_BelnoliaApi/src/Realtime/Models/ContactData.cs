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
	[Description("Information about a realtime contact")]
    [TrackModifiedProperties(true)]
    public class ContactData
    {
		public ContactData() { }

		[DataMember(IsRequired = false)]
		[Description("(Deprecated, kept for backward compatibility, replaced by Languages) Language affected to the contact.")]
		public string Language { get; set; }

		[DataMember(IsRequired = false)]
		[Description("Indicates the skills associated with the contact.")]
		public SkillOrLanguageData[] Skills { get; set; }

		[DataMember(IsRequired = false)]
		[Description("Indicates the languages associated with the contact.")]
		public SkillOrLanguageData[] Languages { get; set; }
    }
}
