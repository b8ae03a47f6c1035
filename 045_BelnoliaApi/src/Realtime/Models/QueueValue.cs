using System;
using System.Runtime.Serialization;
using System.ComponentModel;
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
	public class QueueValue
	{
		public QueueValue()
		{
		}

		[DataMember]
		[Description("Queue description")]
		public string Description { get; set; }

		[DataMember]
		[Description("Maximum waiting time (in seconds)")]
		public float MaxWait { get; set; }

		[DataMember]
		[Description("Number of items in queue")]
		public int Items { get; set; }

		[DataMember]
		[Description("Estimated waiting time for an item that would be added to queue (in last position)")]
		public int EWT { get; set; }

		[DataMember]
		[Description("Related agents")]
		public int RelatedAgents { get; set; }
	}
}
