/*
 * Builds an outgoing messaging message from one chat event in a conversation. The event index
 * becomes the message id, and the sender is mapped to one of four role names. The event type then
 * decides whether the message gets text content or an event payload.
 */
using System;
using System.Linq;
using Belnolia.Api.Models.Messaging;

namespace Belnolia.Plugins.Messaging {
    internal class MessagingMessageNotification : MessagingMessage {
        public MessagingMessageNotification (string conversationId, ChatEvent chatEvent) {
            this.conversationId = conversationId;
            this.messageId = chatEvent.EventIndex.ToString ();
            this.senderId = chatEvent.From?.SessionId;
            // Any sender id outside the four role names is compared with the conversation id: a
            // match becomes "client" and anything else, including a null From, becomes "agent".
            // conversationId must be non-null here, or Equals throws.
            if (!new[] {"client","bot","agent","assistant"}.Contains(this.senderId)) {
                if (this.conversationId.Equals(this.senderId)) {
                    this.senderId = "client";
                }
                else {
                    this.senderId = "agent";
                }
            }
            // Only Say assigns content, and the other listed types assign @event instead. Types
            // with no case assign neither field here.
            switch (chatEvent.EventType) {
                case ChatEventType.Leave:
                    // Leave, Hold and Retrieve carry no data, while the cases below pass
                    // chatEvent.Data through.
                    this.@event = new MessagingEventPayload (MessagingEventType.Leave);
                    break;
                case ChatEventType.Say:
                    // Text and all file fields are copied into one payload, and chatEvent.Content
                    // must be non-null for Say.
                    this.content = new MessagingTextContentPayload (chatEvent.Content.Text, chatEvent.Content.FileUrl, chatEvent.Content.FileName, chatEvent.Content.FileMimeType, chatEvent.Content.FileId);
                    break;
                case ChatEventType.Hold:
                    this.@event = new MessagingEventPayload (MessagingEventType.Hold);
                    break;
                case ChatEventType.Retrieve:
                    this.@event = new MessagingEventPayload (MessagingEventType.Retrieve);
                    break;
                case ChatEventType.PreprocessorNeeded:
                    this.@event = new MessagingEventPayload (MessagingEventType.PreprocessorNeeded, data: chatEvent.Data);
                    break;
                case ChatEventType.Summary:
                    this.@event = new MessagingEventPayload (MessagingEventType.Summary, data: chatEvent.Data);
                    break;
                case ChatEventType.State:
                    this.@event = new MessagingEventPayload (MessagingEventType.State, data: chatEvent.Data);
                    break;
                case ChatEventType.UploadRequest:
                    this.@event = new MessagingEventPayload (MessagingEventType.UploadRequest, data: chatEvent.Data);
                    break;
                case ChatEventType.AgentConnected:
                    this.@event = new MessagingEventPayload (MessagingEventType.AgentConnected, data: chatEvent.Data);
                    break;
                case ChatEventType.ContactEnqueued:
                // These five types all map to the generic ChatEvent type with their data, and the
                // original type is not passed to the payload.
                case ChatEventType.Enter:
                case ChatEventType.Whisper:
                case ChatEventType.Activate:
                case ChatEventType.Wait:
                    this.@event = new MessagingEventPayload (MessagingEventType.ChatEvent, data: chatEvent.Data);
                    break;
            }
        }
    }
}
