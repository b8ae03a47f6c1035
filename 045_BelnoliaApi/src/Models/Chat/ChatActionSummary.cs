/*
 * Describes a posted chat action in two layers. ChatActionSummary carries the identity, time and
 * type, plus the posting and related parties. ChatAction inherits all of that and adds the same
 * two content fields that a ChatActionRequest carries.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Belnolia.Api.Models.Chat
{
	[Serializable]
	[DataContract(Name = "ChatActionSummary")]
	[Description("Summary of a chat action")]
	public class ChatActionSummary
	{
		[DataMember(EmitDefaultValue = false)]
		[Description("Identifier of the action")]
		public string ActionId { get; protected set; }

		/// <summary>
		/// An unset time stays DateTime.MinValue, which is the default value, so it is left out of
		/// serialized output.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[Description("Creation time of the action")]
		public DateTime ActionTime { get; protected set; }

		[DataMember(EmitDefaultValue = false)]
		[Description("Type of the action")]
		public ChatActionType ActionType { get; protected set; }

		[DataMember(EmitDefaultValue = false)]
		[Description("Unique identifier of the party posting the action")]
		public string PostingPartyId { get; protected set; }

		[DataMember(EmitDefaultValue = false)]
		[Description("Unique identifier of the party related the action")]
		public string RelatedPartyId { get; protected set; }
	}

	/// <summary>
	/// The full form of a summary: it is serialized under the contract name ChatAction, with the
	/// inherited members plus both content fields.
	/// </summary>
	[Serializable]
	[DataContract(Name = "ChatAction")]
	[Description("Description of a chat action")]
	public class ChatAction : ChatActionSummary
	{
		[DataMember(EmitDefaultValue = false)]
		[Description("User-readable content of the action")]
		public string Content { get; protected set; }

		[DataMember(EmitDefaultValue = false)]
		[Description("Additional content of the action, used to transmit system to system data")]
		public string SystemContent { get; protected set; }
	}
}
