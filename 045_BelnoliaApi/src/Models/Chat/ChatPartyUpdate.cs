/*
 * Update request carrying only a new state for a chat party; a state at the enum's zero value is
 * omitted when serialized.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Belnolia.Api.Models.Chat
{
	[Serializable]
	[DataContract(Name = "ChatPartyUpdate")]
	[Description("Request to publish a chat action")]
	public class ChatPartyUpdate
	{
		[DataMember(EmitDefaultValue = false)]
		[Description("State of the party in the conversation")]
		public ChatPartyState State { get; protected set; }
	}
}
