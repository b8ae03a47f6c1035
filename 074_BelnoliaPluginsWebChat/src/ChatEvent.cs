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
}
