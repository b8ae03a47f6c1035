/*
 * Request to open a conversation: it inherits a party's name, role and credential from
 * ChatPartyRequest and adds the conversation subject.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Belnolia.Api.Models.Chat
{
	[Serializable]
	[DataContract(Name = "ChatConversationRequest")]
	[Description("Request to create a new conversation")]
	public class ChatConversationRequest : ChatPartyRequest
	{
		[DataMember(EmitDefaultValue = false)]
		[Description("Subject of the conversation")]
		public string Subject { get; protected set; }
	}
}
