/*
 * Models a conversation for API responses. ChatConversationSummary holds identity, subject, owner,
 * state and timing, and exposes its parties only as a count. The parties themselves sit in a
 * protected sequence that is not serialized. ChatConversation derives from the summary and
 * publishes that same sequence as a data member, so both views read one stored list.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Linq;

namespace Belnolia.Api.Models.Chat
{
	[Serializable]
	[DataContract(Name = "ChatConversationSummary")]
	[Description("Description of a chat conversation")]
	public class ChatConversationSummary
	{
		[DataMember(EmitDefaultValue = false)]
		[Description("Unique identifier of the conversation")]
		public string ConversationId { get; protected set; }

		[DataMember(EmitDefaultValue = false)]
		[Description("Subject of the conversation")]
		public string Subject { get; protected set; }

		[DataMember(EmitDefaultValue = false)]
		[Description("Party owning the conversation")]
		public ChatParty Owner { get; protected set; }

		[DataMember(EmitDefaultValue = false)]
		[Description("Current state of the conversation")]
		public ChatConversationState State { get; protected set; }

		[DataMember(EmitDefaultValue = false)]
		[Description("Time of the last change of state")]
		public DateTime StateTime { get; protected set; }

		[DataMember(EmitDefaultValue = false)]
		[Description("Count of parties in the conversation")]
		public int PartiesCount { get { return Parties == null ? 0 : Parties.Count(); } }

		[DataMember(EmitDefaultValue = false)]
		[Description("Time of the beginning of the conversation")]
		public DateTime StartTime { get; protected set; } = DateTime.Now;
				
		[DataMember(EmitDefaultValue = false)]
		[Description("Identifier of the last action")]
		public DateTime LastActionId { get; protected set; }

		[DataMember(EmitDefaultValue = false)]
		[Description("Time of the last action")]
		public DateTime LastActionTime { get; protected set; }

		protected IEnumerable<ChatParty> Parties { get; set; }


		/// <summary>
		/// Field initializers run before this body, so StateTime starts equal to StartTime, the
		/// local time of construction.
		/// </summary>
		public ChatConversationSummary() {
			StateTime = StartTime;
		}
	}

	[Serializable]
	[DataContract(Name = "ChatConversation")]
	[Description("Description of a chat conversation")]
	public class ChatConversation : ChatConversationSummary
	{
		[DataMember(EmitDefaultValue = false)]
		[Description("Parties in the conversation")]
		public new IEnumerable<ChatParty> Parties { get { return base.Parties; } protected set { base.Parties = value; } }
	}
}
