/*
 * Request body for publishing a chat action, with user-readable text and system-to-system text;
 * with EmitDefaultValue off, a null field is left out of serialized output.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Belnolia.Api.Models.Chat
{
	[Serializable]
	[DataContract(Name = "ChatActionRequest")]
	[Description("Request to publish a chat action")]
	public class ChatActionRequest
	{
		[DataMember(EmitDefaultValue = false)]
		[Description("User-readable content of the action")]
		public string Content { get; protected set; }

		[DataMember(EmitDefaultValue = false)]
		[Description("Additional content of the action, used to transmit system to system data")]
		public string SystemContent { get; protected set; }
	}
}
