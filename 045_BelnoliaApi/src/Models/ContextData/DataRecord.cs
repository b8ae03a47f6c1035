/*
 * Data contract for one record: its context id, internal id, and untyped system and user payloads,
 * each serialized as a data member.
 */
using System.Runtime.Serialization;

namespace Belnolia.Api.Models.ContextData
{
    [System.Serializable]
    [DataContract]
    public class DataRecord
    {
        [DataMember]
        public string ContextId { get; set; }
        [DataMember]
        public string InternalId { get; set; }
        [DataMember]
        public object SystemData { get; set; }
        [DataMember]
        public object UserData { get; set; }
    }
}
