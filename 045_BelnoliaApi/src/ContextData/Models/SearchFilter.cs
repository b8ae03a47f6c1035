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
    public class SearchFilter
    {
        public SearchFilter()
        {
            Limit = -1;
        }
        [DataMember()]
        public FilterTypes FilterType { get; set; }
        [DataMember(IsRequired = false)]
        public System.Collections.Generic.IEnumerable<string> Fields { get; set; }
        [DataMember()]
        public System.Collections.Generic.IEnumerable<string> Values { get; set; }
        [DataMember()]
        public int Limit { get; set; }
    }
}
