using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using Belnolia.Api.Admin.Models;

namespace Belnolia.Api.Realtime.Models
{
	[Serializable()]
#if BELNOLIA
    [DataContract(IsReference = true, Namespace = ApiConstants.ModelNamespace)]
#else
    [DataContract()]
#endif
	public class DynamicParameterValue
	{
		public DynamicParameterValue()
		{

		}

		[DataMember()]
		public string ParameterId { get; set; }

		[DataMember()]
		public string ParameterCode { get; set; }

		[DataMember()]
		public string ParameterName { get; set; }

		[DataMember()]
		public DynamicParameterType ParameterType { get; set; }

		[DataMember()]
		public string ParameterRawValue { get; set; }

		[DataMember()]
		public string ParameterValue { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public IEnumerable<DynamicParameterValue> ParameterDetails { get; set; }
	}
}
