using System;
using System.Runtime.Serialization;

namespace Belnolia.Api.ContextData.Models
{
    [Serializable()]
#if BELNOLIA
    [DataContract(IsReference = true, Namespace = ApiConstants.ModelNamespace)]
#else
    [DataContract()]
#endif
    public class SearchResult
    {
        [DataMember()]
        public System.Collections.Generic.IEnumerable<DataRecord> Records { get; set; }
    }
}
