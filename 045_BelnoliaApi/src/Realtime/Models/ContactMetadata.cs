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
    [Description("Contact metadata")]
    public class ContactMetadata
    {
        [DataMember(IsRequired = true)]
        [Description("Metadata identifier")]
        public string Key { get; set; }

        [DataMember(IsRequired = true)]
        [Description("Metadata value")]
        public object Value { get; set; }
    }
}
