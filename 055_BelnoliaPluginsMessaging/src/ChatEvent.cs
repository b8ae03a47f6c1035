namespace Belnolia.Plugins.Messaging
{
    /// <summary>
    /// One event of a conversation's history: its type, who caused it (From) and to whom (To), its content and
    /// data (the payload of a notified event), its one-based index in the history (EventIndex) and the flags
    /// computed for the member it is handed to (1 from that member, 2 from an agent, 4 to that member, 8 to an
    /// agent, 16 from the bot, 32 from the assistant).
    /// </summary>
    public class ChatEvent
    {
        public ChatEvent(ChatEventType eventType, ChatConversation.ConversationMemberInfo from, ChatConversation.ConversationMemberInfo to, ChatEventContent content)
        {
            EventType = eventType;
            From = from;
            To = to;
            Content = content;
        }

        public ChatEvent(ChatEvent source)
            : this(source.EventType, source.From, source.To, source.Content)
        {
            Data = source.Data;
            EventIndex = source.EventIndex;
            Flags = source.Flags;
        }

        public ChatEventType EventType { get; private set; }
        public ChatConversation.ConversationMemberInfo From { get; private set; }
        public ChatConversation.ConversationMemberInfo To { get; private set; }
        public ChatEventContent Content { get; set; }
        public object Data { get; set; }
        public int EventIndex { get; set; }
        public int Flags { get; set; }
    }

    /// <summary>
    /// What a message says: its text and, for an attachment, the file's address, name, MIME type and id.
    /// </summary>
    public class ChatEventContent
    {
        public ChatEventContent(string text)
            : this(text, null, null, null, null)
        {
        }

        public ChatEventContent(string text, string fileUrl, string fileName, string fileMimeType, string fileId)
        {
            Text = text;
            FileUrl = fileUrl;
            FileName = fileName;
            FileMimeType = fileMimeType;
            FileId = fileId;
        }

        public string Text { get; private set; }
        public string FileUrl { get; private set; }
        public string FileName { get; private set; }
        public string FileMimeType { get; private set; }
        public string FileId { get; private set; }
    }
}
