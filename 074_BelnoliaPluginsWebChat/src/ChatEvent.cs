namespace Belnolia.Plugins.WebChat
{
    /// <summary>
    /// conversationId is the value SimpleChatMessageNotification compares with the sender's session
    /// id.
    /// </summary>
    public delegate void ChatEventHandler(string conversationId, ChatEvent chatEvent);

    public enum ChatEventType
    {
        Enter,
        Leave,
        Say,
        Whisper,
        Activate,
        Wait,
        Hold,
        Retrieve
    }

    /// <summary>
    /// One event of a conversation's history: its type, who caused it (From) and to whom (To), its text, its
    /// one-based index in the history (EventIndex) and the flags computed for the member it is handed to (1 from
    /// that member, 2 from an agent, 4 to that member, 8 to an agent).
    /// </summary>
    public class ChatEvent
    {
        public ChatEvent(ChatEventType eventType, ChatConversation.ConversationMemberInfo from, ChatConversation.ConversationMemberInfo to, string content)
        {
            EventType = eventType;
            From = from;
            To = to;
            Content = content;
        }

        public ChatEvent(ChatEvent source)
            : this(source.EventType, source.From, source.To, source.Content)
        {
            EventIndex = source.EventIndex;
            Flags = source.Flags;
        }

        public ChatEventType EventType { get; private set; }
        public ChatConversation.ConversationMemberInfo From { get; private set; }
        public ChatConversation.ConversationMemberInfo To { get; private set; }
        public string Content { get; set; }
        public int EventIndex { get; set; }
        public int Flags { get; set; }
    }
}
