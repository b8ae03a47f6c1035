/*
 * Creation request for a messaging conversation: all the metadata fields from
 * MessagingConversationData, plus a webhook URI and any messages already exchanged, given as
 * history; a null history is omitted from output.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace Belnolia.Api.Models.Messaging
{
	[Serializable]
	[DataContract]
	[Description("Messaging conversation")]
	public class MessagingConversationCreate : MessagingConversationData
	{
		[DataMember(EmitDefaultValue = false)]
		[Description("Uri intended to receive Webhooks")]
		public string notificationUri { get; protected set; }

		[DataMember(EmitDefaultValue = false)]
		[Description("An array of messages that already exist in the conversation")]
		public IEnumerable<MessagingMessage> history { get; protected set; }
	}
}
