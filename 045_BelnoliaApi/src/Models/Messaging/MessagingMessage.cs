/*
 * Turns a MessagingMessageCreate request into a message. The public constructor stamps a fresh id
 * and the current local time. It then checks the request's runtime type, fills at most one of
 * content, event or notification, and sets type to match. Nested payload classes copy the
 * request's fields, and a text payload builds an attachment only when a file URL or file id is
 * present. Every member omits its default value when serialized, so unused payloads are left out
 * of the output.
 */
using Belnolia.Api.Models.Chat;
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Belnolia.Api.Models.Messaging
{
    [Serializable]
    [DataContract]
    [Description("Messaging message")]
    public class MessagingMessage
    {
        /// <summary>
        /// conversationId, messageId, timestamp, senderId and type have protected setters, so after
        /// construction only this class and its subclasses can change them.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [Description("A unique identifier for the conversation")]
        public string conversationId { get; protected set; }

        [DataMember(EmitDefaultValue = false)]
        [Description("A unique identifier for the message")]
        public string messageId { get; protected set; }

        /// <summary>
        /// The initializer sets this to local time and the public constructor sets it again. Only
        /// the protected constructor leaves the initializer's value in place.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [Description("The time at which the message was sent")]
        public DateTime timestamp { get; protected set; } = DateTime.Now;

        [DataMember(EmitDefaultValue = false)]
        [Description("The party that sent the message")]
        public string senderId { get; protected set; }

        /// <summary>
        /// It stays at its enum default when the request matches none of the three create types,
        /// and it is then omitted from serialized output.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [Description("The message type")]
        public MessagingMessageType type { get; protected set; }

        [DataMember(EmitDefaultValue = false)]
        [Description("The message content")]
        public MessagingTextContentPayload content;

        [DataMember(EmitDefaultValue = false)]
        [Description("The message event ")]
        public MessagingEventPayload @event;
        [DataMember(EmitDefaultValue = false)]
        [Description("The message notification")]
        public MessagingNotificationPayload notification;

        /// <summary>
        /// It sets nothing itself, but field initializers still run, so timestamp is already set.
        /// The public constructor chains to it through this().
        /// </summary>
        protected MessagingMessage() { }
        public MessagingMessage(string conversationId, string senderId, MessagingMessageCreate message)
            : this()
        {
            this.conversationId = conversationId;
            // The N format gives 32 hexadecimal digits with no hyphens, and each message gets a
            // new value.
            this.messageId = Guid.NewGuid().ToString("N");
            this.timestamp = DateTime.Now;
            // This comes from the senderId argument; the request's own senderId property is not
            // read.
            this.senderId = senderId;
            // The checks run in this order and stop at the first match. A null request, or a
            // subtype not listed, matches none of them, so type keeps its default and all three
            // payloads stay null.
            if (message is MessagingTextMessageCreate)
            {
                MessagingTextMessageCreate msg = (MessagingTextMessageCreate)message;
                this.type = MessagingMessageType.message;
                // Copies the text and file details from the request's content, which must not be
                // null. It passes a null fileId, so an attachment is built only when fileUrl is
                // non-empty.
                this.content = new MessagingTextContentPayload(msg.content.text, msg.content.fileUrl, msg.content.fileName, msg.content.mimeType, null);
            }
            else if (message is MessagingEventMessageCreate)
            {
                this.type = MessagingMessageType.@event;
                // The payload constructor copies all nine event fields from the request.
                this.@event = new MessagingEventPayload((MessagingEventMessageCreate)message);
            }
            else if (message is MessagingNotificationMessageCreate)
            {
                this.type = MessagingMessageType.notification;
                this.notification = new MessagingNotificationPayload((MessagingNotificationMessageCreate)message);
            }
        }

        /// <summary>
        /// This is the shared base for the event and notification payloads; the text and attachment
        /// payloads do not derive from it.
        /// </summary>
        [Serializable]
        [DataContract]
        [Description("Messaging message content payload")]
        public abstract class MessagingMessagePayload
        {
            protected MessagingMessagePayload() { }
        }

        [Serializable]
        [DataContract]
        [Description("Messaging message attachment content payload")]
        public class MessagingAttachmentContentPayload
        {
            [DataMember(EmitDefaultValue = false)]
            [Description("The attachment content of the message")]
            public string fileUrl { get; set; }
            [DataMember(EmitDefaultValue = false)]
            [Description("The name of attachment of the message")]
            public string fileName { get; set; }
            [DataMember(EmitDefaultValue = false)]
            [Description("The mime type of the attachment of the message")]
            public string mimeType { get; set; }
            [DataMember(EmitDefaultValue = false)]
            [Description("The file id of the attachment of the message")]
            public string fileId { get; set; }
            /// <summary>
            /// Stores all four values as given, without checks, and any of them may be null.
            /// </summary>
            public MessagingAttachmentContentPayload(string fileUrl, string fileName, string mimeType, string fileId)
            {
                this.fileUrl = fileUrl;
                this.fileName = fileName;
                this.mimeType = mimeType;
                this.fileId = fileId;
            }
        }


        [Serializable]
        [DataContract]
        [Description("Messaging message text content payload")]
        public class MessagingTextContentPayload
        {
            /// <summary>
            /// Example: with text "hi", fileUrl "", fileName "a.png" and fileId null, both file
            /// checks fail. The attachment is then null, and the file name and mime type are
            /// dropped.
            /// </summary>
            public MessagingTextContentPayload(string text, string fileUrl, string fileName, string mimeType, string fileId = null)
            {
                this.text = text;
                if (!string.IsNullOrEmpty(fileId) || !string.IsNullOrEmpty(fileUrl))
                {
                    this.attachment = new MessagingAttachmentContentPayload(fileUrl, fileName, mimeType, fileId);
                }
                else
                {
                    this.attachment = null;
                }
            }
            /// <summary>
            /// Text only: all file arguments are null, so attachment is always null.
            /// </summary>
            public MessagingTextContentPayload(string text) : this(text, null, null, null, null) { }

            [DataMember(EmitDefaultValue = false)]
            [Description("The text content of the message")]
            public string text { get; set; }
            [DataMember(EmitDefaultValue = false)]
            [Description("The attachment content of the message")]
            public MessagingAttachmentContentPayload attachment { get; set; }
        }

        [Serializable]
        [DataContract]
        [Description("Messaging message event payload")]
        public class MessagingEventPayload : MessagingMessagePayload
        {
            /// <summary>
            /// Every argument except eventType is optional and defaults to null, and all are stored
            /// unchanged.
            /// </summary>
            public MessagingEventPayload(MessagingEventType eventType,
                                         object data = null,
                                         string description = null,
                                         string language = null,
                                         string customerId = null,
                                         string customerDescription = null,
                                         MessagingConversationCustomer customer = null,
                                         MessagingConversationContext context = null,
                                         SimpleChatConversationPreferences preferences = null)
            {
                this.eventType = eventType;
                this.eventData = data;
                this.description = description;
                this.language = language;
                this.customerId = customerId;
                this.customerDescription = customerDescription;
                this.customer = customer;
                this.context = context;
                this.preferences = preferences;
            }

            /// <summary>
            /// Passes the request's fields to the main constructor in order. A null request throws
            /// NullReferenceException while message.eventType is read.
            /// </summary>
            public MessagingEventPayload(MessagingEventMessageCreate message)
                : this(message.eventType,
                    message.eventData,
                    message.description,
                    message.language,
                    message.customerId,
                    message.customerDescription,
                    message.customer,
                    message.context,
                    message.preferences)
            {

            }

            [DataMember(EmitDefaultValue = false)]
            [Description("The content of the event message")]
            public MessagingEventType eventType { get; set; }

            [DataMember(EmitDefaultValue = false)]
            [Description("The data linked to the event")]
            public object eventData { get; set; }

            /// <summary>
            /// Customer, context and preferences have protected setters, so outside code sets them
            /// only through a constructor.
            /// </summary>
            [DataMember(EmitDefaultValue = false)]
            [Description("The customer involved in the conversation")]
            public MessagingConversationCustomer customer { get; protected set; }

            [DataMember(EmitDefaultValue = false)]
            [Description("The context of the conversation")]
            public MessagingConversationContext context { get; protected set; }

            [DataMember(EmitDefaultValue = false)]
            [Description("Distribution preferences")]
            public SimpleChatConversationPreferences preferences { get; protected set; }

            [DataMember(EmitDefaultValue = false)]
            [Description("The description linked with the event")]
            public string description { get; set; }
            [DataMember(EmitDefaultValue = false)]
            [Description("The language linked with the event")]
            public string language { get; set; }
            [DataMember(EmitDefaultValue = false)]
            [Description("The customer Id linked with the event")]
            public string customerId { get; set; }
            [DataMember(EmitDefaultValue = false)]
            [Description("The customer description linked with the event")]
            public string customerDescription { get; set; }
        }

        [Serializable]
        [DataContract()]
        [Description("Messaging message notification payload")]
        public class MessagingNotificationPayload : MessagingMessagePayload
        {
            /// <summary>
            /// Copies only the notification type, and a null request throws NullReferenceException.
            /// </summary>
            public MessagingNotificationPayload(MessagingNotificationMessageCreate message)
            {
                this.notificationType = message.notificationType;
            }

            [DataMember(EmitDefaultValue = false)]
            [Description("Messaging notification")]
            public MessagingNotificationType notificationType { get; set; }
        }
    }
}
