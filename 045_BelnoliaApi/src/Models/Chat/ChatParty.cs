/*
 * Describes one party's membership in a conversation: the conversation and party identifiers,
 * public name, role and state, when it joined, its latest action, and a signature key. It
 * implements IChatParty. Its setters are protected, so a serializer or a subclass supplies the
 * values.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Belnolia.Api.Models.Chat
{
	[Serializable]
	[DataContract(Name = "ChatParty")]
	[Description("Description of a chat conversation party")]
	public class ChatParty : IChatParty
	{
		[DataMember(EmitDefaultValue = false)]
		[Description("Unique identifier of the conversation")]
		public string ConversationId { get; protected set; }

		[DataMember(EmitDefaultValue = false)]
		[Description("Unique identifier of the party")]
		public string PartyId { get; protected set; }

		[DataMember(EmitDefaultValue = false)]
		[Description("Public name of the party")]
		public string Name { get; protected set; }

		[DataMember(EmitDefaultValue = false)]
		[Description("Role of the party in the conversation")]
		public ChatPartyRole Role { get; protected set; }

		/// <summary>
		/// An enum at its zero value counts as default and is omitted from output.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[Description("State of the party in the conversation")]
		public ChatPartyState State { get; protected set; }

		/// <summary>
		/// Stays DateTime.MinValue when unset, and is then omitted like the other default-valued
		/// members.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[Description("Time when the party joined the conversation")]
		public DateTime ConnectionTime { get; protected set; }

		[DataMember(EmitDefaultValue = false)]
		[Description("Identifier of the last action")]
		public DateTime LastActionId { get; protected set; }

		[DataMember(EmitDefaultValue = false)]
		[Description("Time of the last action")]
		public DateTime LastActionTime { get; protected set; }

		[DataMember(EmitDefaultValue = false)]
		[Description("Signature key of the party")]
		public string Signature { get; protected set; }
	}
}
