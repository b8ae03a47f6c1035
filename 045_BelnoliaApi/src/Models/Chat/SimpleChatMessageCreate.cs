/*
 * Defines the requests for creating a chat message: an abstract base with text, event and
 * notification subclasses, each holding the one value its kind needs, plus a list type for
 * returning messages. SimpleChatMessage's constructor tests which subclass it receives to choose
 * the message type and payload.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace Belnolia.Api.Models.Chat
{
	[Serializable]
	[DataContract]
	[Description("Chat message")]
	public abstract class SimpleChatMessageCreate
	{
		public SimpleChatMessageCreate() { }
	}

	[Serializable]
	[DataContract]
	[Description("Chat text message")]
	public class SimpleChatTextMessageCreate : SimpleChatMessageCreate
	{
		/// <summary>
		/// The parameterless constructor leaves content null, and SimpleChatMessage would then fail
		/// when reading its text.
		/// </summary>
		public SimpleChatTextMessageCreate() { }
		public SimpleChatTextMessageCreate(string text) : this() {
			// Wraps the text in a SimpleChatTextContent; SimpleChatMessage later copies that text
			// out.
			content = new SimpleChatTextContent(text);
		}

		[DataMember(EmitDefaultValue = false)]
		public SimpleChatTextContent content { get; protected set; }
	}

	[Serializable]
	[DataContract]
	[Description("Chat event message")]
	public class SimpleChatEventMessageCreate : SimpleChatMessageCreate
	{
		public SimpleChatEventMessageCreate() { }
		public SimpleChatEventMessageCreate(SimpleChatEventType @event) : this()
		{
			eventType = @event;
		}

		[DataMember(EmitDefaultValue = false)]
		public SimpleChatEventType eventType { get; protected set; }
	}

	[Serializable]
	[DataContract]
	[Description("Chat notification message")]
	public class SimpleChatNotificationMessageCreate : SimpleChatMessageCreate
	{
		public SimpleChatNotificationMessageCreate() { }
		public SimpleChatNotificationMessageCreate(SimpleChatNotificationType notification) : this()
		{
			notificationType = notification;
		}

		[DataMember(EmitDefaultValue = false)]
		public SimpleChatNotificationType notificationType { get; protected set; }
	}

	/// <summary>
	/// CollectionDataContract makes the list serialize as a plain sequence of SimpleChatMessage
	/// items.
	/// </summary>
	[Serializable]
	[CollectionDataContract]
	[Description("Chat messages list")]
	public class SimpleChatMessageList : List<SimpleChatMessage>
	{
		public SimpleChatMessageList() { }
	}
}
