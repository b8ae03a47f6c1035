using System;
using System.ComponentModel;

namespace Belnolia.Api.Models.Chat
{
#pragma warning disable CS1591

    /// <summary>
    /// A party of a chat conversation (ChatParty).
    /// </summary>
    public interface IChatParty
    {
        string ConversationId { get; }
        string PartyId { get; }
        string Name { get; }
        ChatPartyRole Role { get; }
        ChatPartyState State { get; }
    }

    [Flags]
    [Description("Role of a party in a chat conversation")]
    public enum ChatPartyRole
    {
        Undefined = 0,
        Host = 1 << 0,
        Participant = 1 << 1,
        Guest = 1 << 2,
        Viewer = 1 << 3,
        Bot = 1 << 4,
        Recorder = 1 << 5,
    }

    [Description("State of a party in a chat conversation")]
    public enum ChatPartyState
    {
        Unknown = 0,
        Available,
        Away,
        Disconnected,
    }

    [Description("State of a chat conversation")]
    public enum ChatConversationState
    {
        Unknown = 0,
        Active,
        Ended,
    }

    [Description("Type of a chat action")]
    public enum ChatActionType
    {
        Unknown = 0,
        Message,
        Event,
        Join,
        Leave,
    }

    /// <summary>
    /// Who opens a simple chat conversation (002 opens them as system).
    /// </summary>
    public enum SimpleChatPartyType
    {
        system = 0,
        customer,
    }

    /// <summary>
    /// The section a simple chat message carries (content, event or notification).
    /// </summary>
    public enum SimpleChatMessageType
    {
        message = 1,
        @event,
        notification,
    }

    /// <summary>
    /// Events of a simple chat conversation: those the channel (074) notifies from its chat events and
    /// Leave, which a party posts to leave. The message, event and notification types start at 1: their payloads
    /// leave a value of 0 out of the JSON.
    /// </summary>
    public enum SimpleChatEventType
    {
        AgentWaiting = 1,
        AgentIsTyping,
        ChatResuming,
        ChatEnded,
        Leave,
    }

    public enum SimpleChatNotificationType
    {
        delivered = 1,
        read,
    }

    public enum SimpleChatConversationState
    {
        pending = 0,
        connected,
        ended,
    }

    public enum SimpleChatPriority
    {
        normal = 0,
        low,
        high,
    }

#pragma warning restore CS1591
}
