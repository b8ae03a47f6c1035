/*
 * Declares the callback signature for chat events, keyed by conversation id, along with the kinds
 * of chat event and the activity states a member can show.
 */
namespace Belnolia.Plugins.Messaging
{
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
        Retrieve,
        PreprocessorNeeded,
        Summary,
        State,
        UploadRequest,
        AgentConnected,
        ContactEnqueued
    }

    public enum MemberState
    {
        idle,
        typing,
        thinking,
        ghosting
    }
}
