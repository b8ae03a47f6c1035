/*
 * Turns one conversation history event into a simple chat message: the message id is the event's
 * index, the sender becomes "client" or "agent", and the event type picks either a text payload or
 * a status event payload.
 */
using Belnolia.Api.Models.Chat;
using System;

namespace Belnolia.Plugins.WebChat
{
    class SimpleChatMessageNotification : SimpleChatMessage
    {
        public SimpleChatMessageNotification(string conversationId, ChatEvent chatEvent)
        {
            this.conversationId = conversationId;
            messageId = $"{chatEvent.EventIndex}";
            senderId = chatEvent.From?.SessionId;
            // A sender whose session id equals the conversation id is the client; any other
            // sender, including a missing one, becomes "agent".
            if (this.conversationId.Equals(this.senderId))
                this.senderId = "client";
            else
                this.senderId = "agent";

            // Whisper has no case, so it leaves both content and event unset.
            switch (chatEvent.EventType)
            {
                case ChatEventType.Say:

                    content = new SimpleChatTextContentPayload(chatEvent.Content);
                    break;
                case ChatEventType.Activate:
                case ChatEventType.Wait:
                case ChatEventType.Enter:
                    @event = new SimpleChatEventPayload(SimpleChatEventType.AgentWaiting);
                    break;
                case ChatEventType.Leave:
                    @event = new SimpleChatEventPayload(SimpleChatEventType.ChatEnded);
                    break;
                case ChatEventType.Hold:
                    @event = new SimpleChatEventPayload(SimpleChatEventType.AgentIsTyping);
                    break;
                case ChatEventType.Retrieve:
                    @event = new SimpleChatEventPayload(SimpleChatEventType.ChatResuming);
                    break;
            }
        }
    }
}
