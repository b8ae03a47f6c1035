/*
 * Defines the request shapes from which MessagingMessage builds a message: an abstract base
 * carrying the sender id, plus text, event and notification subtypes. The runtime subtype decides
 * which payload MessagingMessage fills. Each subtype's key value (content, eventType,
 * notificationType) has a protected setter, so outside code sets it only through a constructor.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Belnolia.Api.Models.Messaging
{
    [Serializable]
    [DataContract]
    [Description("Messaging message")]
    public abstract class MessagingMessageCreate
    {
        public MessagingMessageCreate() { }

        [DataMember(EmitDefaultValue = false)]
        [Description("The party that sent the message")]
        public string senderId { get; set; }
    }

    [Serializable]
    [DataContract]
    [Description("Messaging text message")]
    public class MessagingTextMessageCreate : MessagingMessageCreate
    {
        /// <summary>
        /// This leaves content null. MessagingMessage reads content.text without a null check, so
        /// building a message from such a request throws NullReferenceException.
        /// </summary>
        public MessagingTextMessageCreate() : base() { }
        /// <summary>
        /// The optional file arguments default to null and go straight into the
        /// MessagingTextContent being built.
        /// </summary>
        public MessagingTextMessageCreate(string text, string fileUrl = null, string fileName = null, string mimeType = null) : this()
        {
            this.content = new MessagingTextContent(text, fileUrl, fileName, mimeType);
        }

        [DataMember(EmitDefaultValue = false)]
        public MessagingTextContent content { get; protected set; }
    }

    [Serializable]
    [DataContract]
    [Description("Messaging event message")]
    public class MessagingEventMessageCreate : MessagingMessageCreate
    {
        public MessagingEventMessageCreate()  : base() { }
        /// <summary>
        /// The @ prefix lets the parameter use the C# keyword event as its name.
        /// </summary>
        public MessagingEventMessageCreate(MessagingEventType @event) : this()
        {
            this.eventType = @event;
        }

        [DataMember(EmitDefaultValue = false)]
        public MessagingEventType eventType { get; protected set; }

        /// <summary>
        /// The remaining event members have public setters and may be filled after construction,
        /// and MessagingEventPayload copies each of them.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public object eventData { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string description { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string language { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string customerId { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string customerDescription { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public MessagingConversationCustomer customer { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public MessagingConversationContext context { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public Belnolia.Api.Models.Chat.SimpleChatConversationPreferences preferences { get; set; }
    }

    [Serializable]
    [DataContract()]
    [Description("Messaging notification message")]
    public class MessagingNotificationMessageCreate : MessagingMessageCreate
    {
        /// <summary>
        /// Leaves notificationType at its enum default.
        /// </summary>
        public MessagingNotificationMessageCreate() { }
        public MessagingNotificationMessageCreate(MessagingNotificationType notification) : this()
        {
            this.notificationType = notification;
        }

        [DataMember(EmitDefaultValue = false)]
        public MessagingNotificationType notificationType { get; protected set; }
    }
}
