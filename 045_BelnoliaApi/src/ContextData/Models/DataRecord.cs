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
	public class DataRecord
	{
		[DataMember()]
		public string ContextId { get; set; }
		[DataMember()]
		public string InternalId { get; set; }

		[DataMember()]
        public object SystemData { get; set; }
		[DataMember()]
		public object UserData { get; set; }
	}
}
