/*
 * Builds the stored form of a chat message from a SimpleChatMessageCreate request. The public
 * constructor stamps the conversation, a fresh message id, the current time and the sender. It
 * then checks the request's runtime type, fills one of three payload fields (content, event or
 * notification), and sets type to match. The other two fields stay null and, with EmitDefaultValue
 * off, are left out of serialized output.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Belnolia.Api.Models.Chat
{
	[Serializable]
	[DataContract(Name = "SimpleChatMessage")]
	[Description("Chat message")]
	public class SimpleChatMessage
	{
		[DataMember(EmitDefaultValue = false)]
		[Description("A unique identifier for the conversation")]
		public string conversationId { get; protected set; }

		[DataMember(EmitDefaultValue = false)]
		[Description("A unique identifier for the message")]
		public string messageId { get; protected set; }

		[DataMember(EmitDefaultValue = false)]
		[Description("The party that sent the message")]
		public string senderId { get; protected set; }

		[DataMember(EmitDefaultValue = false)]
		[Description("The message type")]
		public SimpleChatMessageType type { get; protected set; }

		[DataMember(EmitDefaultValue = false)]
		[Description("The time at which the message was sent")]
		public DateTime timestamp { get; protected set; } = DateTime.Now;


		[Serializable]
		[DataContract]
		[Description("Chat message content payload")]
		public abstract class SimpleChatMessagePayload
		{
			protected SimpleChatMessagePayload() { }
		}

		[Serializable]
		[DataContract]
		[Description("Chat message text content payload")]
		public class SimpleChatTextContentPayload
		{
			[DataMember(EmitDefaultValue = false)]
			[Description("The content of the message")]
			public string text { get; set; }

			public SimpleChatTextContentPayload(string text)
			{
				this.text = text;
			}
		}

		/// <summary>
		/// Set by the constructor only for text requests; otherwise it stays null and is omitted.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[Description("The message content")]
		public SimpleChatTextContentPayload content;


		[Serializable]
		[DataContract]
		[Description("Chat message event payload")]
		public class SimpleChatEventPayload : SimpleChatMessagePayload
		{
			public SimpleChatEventPayload(SimpleChatEventType eventType)
			{
				this.eventType = eventType;
			}
			/// <summary>
			/// Copies only the event type from the create request, through the constructor above; a
			/// null message throws when its eventType is read.
			/// </summary>
			public SimpleChatEventPayload(SimpleChatEventMessageCreate message) : this(message.eventType) { }

			[DataMember(EmitDefaultValue = false)]
			[Description("The content of the event message")]
			public SimpleChatEventType eventType { get; set; }
		}

		[DataMember(EmitDefaultValue = false)]
		[Description("The message event ")]
		public SimpleChatEventPayload @event;


		[Serializable]
		[DataContract]
		[Description("Chat message notification payload")]
		public class SimpleChatNotificationPayload : SimpleChatMessagePayload
		{
			/// <summary>
			/// Copies only the notification type, so message must be non-null.
			/// </summary>
			public SimpleChatNotificationPayload(SimpleChatNotificationMessageCreate message)
			{
				notificationType = message.notificationType;
			}

			[DataMember(EmitDefaultValue = false)]
			[Description("Chat notification")]
			public SimpleChatNotificationType notificationType { get; set; }
		}

		[DataMember(EmitDefaultValue = false)]
		[Description("The message notification")]
		public SimpleChatNotificationPayload notification;


		protected SimpleChatMessage() {}
		public SimpleChatMessage(string conversationId, string senderId, SimpleChatMessageCreate message) : this()
		{
			this.conversationId = conversationId;
			// Format N gives 32 hex digits with no hyphens, so each message gets a compact new id.
			this.messageId = Guid.NewGuid().ToString(@"N");
			// Sets the time again at this point, after the property initializer has already set it
			// once.
			this.timestamp = DateTime.Now;

			this.senderId = senderId;

			// A runtime type that matches no branch, including a null request, leaves type at its
			// default value and sets no payload.
			if (message is SimpleChatTextMessageCreate)
			{
				type = SimpleChatMessageType.message;
				// Copies only the text string into a new payload; the request's content must be
				// non-null here, or reading its text throws.
				content = new SimpleChatTextContentPayload(((SimpleChatTextMessageCreate) message).content.text);
			}
			else if (message is SimpleChatEventMessageCreate)
			{
				type = SimpleChatMessageType.@event;
				@event = new SimpleChatEventPayload((SimpleChatEventMessageCreate) message);
			}
			else if (message is SimpleChatNotificationMessageCreate)
			{
				type = SimpleChatMessageType.notification;
				notification = new SimpleChatNotificationPayload((SimpleChatNotificationMessageCreate) message);
			}
		}
	}
}
