namespace Belnolia.Api.Models.Messaging
{
#pragma warning disable CS1591

    /// <summary>
    /// Who opens a messaging conversation (002 opens them as system).
    /// </summary>
    public enum MessagingPartyType
    {
        system = 0,
        customer,
    }

    /// <summary>
    /// The section a messaging message carries (content, event or notification).
    /// </summary>
    public enum MessagingMessageType
    {
        message = 1,
        @event,
        notification,
    }

    /// <summary>
    /// Events of a messaging conversation: those a client posts (conversationEnd, conversationUpdate,
    /// presenceUpdate) and those the channel (055) notifies from its chat events. The message, event and
    /// notification types start at 1: their payloads leave a value of 0 out of the JSON.
    /// </summary>
    public enum MessagingEventType
    {
        conversationEnd = 1,
        conversationUpdate,
        presenceUpdate,
        ChatEvent,
        AgentConnected,
        Leave,
        Hold,
        Retrieve,
        PreprocessorNeeded,
        Summary,
        State,
        UploadRequest,
    }

    public enum MessagingNotificationType
    {
        delivered = 1,
        read,
    }

    public enum MessagingConversationState
    {
        pending = 0,
        connected,
        ended,
    }

    public enum MessagingPriority
    {
        normal = 0,
        low,
        high,
    }

#pragma warning restore CS1591
}
