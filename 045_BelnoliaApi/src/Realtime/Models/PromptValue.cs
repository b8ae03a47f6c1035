using System;
using System.IO;
using System.Runtime.Serialization;
using System.ComponentModel;
using Belnolia.Api.Admin.Models;

namespace Belnolia.Api.Realtime.Models
{
	[Serializable()]
#if BELNOLIA
    [DataContract(IsReference = true, Namespace = ApiConstants.ModelNamespace)]
#else
    [DataContract()]
#endif
	public class PromptValue
	{
		public PromptValue()
		{
        }

		[DataMember]
		[Description("Prompt identifier")]
		public string PromptId { get; set; }

        [DataMember(IsRequired = false)]
        [Description("Language")]
        public string Language { get; set; }

        [DataMember]
		[Description("File name from prompts folder")]
		public string FileName { get; set; }

		[DataMember]
		[Description("Domain of prompts folder")]
		public string Domain { get; set; }
	}
}
