/*
 * Wraps the records a Search returns in one serializable contract; Records stays null if it is
 * never set.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Belnolia.Api.Models.ContextData
{
    [System.Serializable]
    [DataContract]
    public class SearchResult
    {
        [DataMember]
        public IEnumerable<DataRecord> Records { get; set; }
    }
}
