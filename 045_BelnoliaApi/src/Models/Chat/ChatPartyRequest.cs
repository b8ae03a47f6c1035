/*
 * Request to add a party to a conversation, giving the new party's name and role and the
 * credential that authorizes it. ChatConversationRequest extends it with a subject, and null
 * strings are omitted when serialized.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Belnolia.Api.Models.Chat
{
	[Serializable]
	[DataContract(Name = "ChatPartyRequest")]
	[Description("Request to add a chat conversation party")]
	public class ChatPartyRequest
	{
		[DataMember(EmitDefaultValue = false)]
		[Description("Public name of the new party")]
		public string Name { get; protected set; }

		[DataMember(EmitDefaultValue = false)]
		[Description("Role of the new party in the conversation")]
		public ChatPartyRole Role { get; protected set; }

		[DataMember(EmitDefaultValue = false)]
		[Description("Credential needed to authorize the request")]
		public string Credential { get; protected set; }
	}
}
