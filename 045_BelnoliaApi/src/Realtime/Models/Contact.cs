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
	[Description("Information about a realtime contact")]
	public class Contact
	{
		public Contact() { }

		[DataMember(IsRequired = true)]
		[Description("Unique identifier of the contact")]
		public string ContactId { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[Description("(Deprecated, kept for backward compatibility, replaced by Languages) Language affected to the contact.")]
		public string Language { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[Description("Indicates the skills associated with the contact.")]
		public SkillOrLanguage[] Skills { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[Description("Indicates the languages associated with the contact.")]
		public SkillOrLanguage[] Languages { get; set; }
	}
}
