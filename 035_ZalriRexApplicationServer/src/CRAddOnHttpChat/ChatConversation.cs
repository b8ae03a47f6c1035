using System;
using System.Collections.Generic;

namespace CRAddOnHttpChat
{
    /// <summary>
    /// A member's view of what happens in a conversation: who did it and what was said.
    /// </summary>
    public delegate void ChatEventHandler(string conversationId, ChatEvent chatEvent);

    public enum ChatEventType
    {
        Enter,
        Leave,
        Say,
        Wait,
    }

    /// <summary>
    /// One event of a chat conversation, handed to the members' handlers.
    /// </summary>
    public class ChatEvent
    {
        public ChatEvent(ChatEventType eventType, ChatConversation.ConversationMemberInfo from, string content)
        {
            EventType = eventType;
            From = from;
            Content = content;
        }

        public ChatEventType EventType { get; private set; }
        public ChatConversation.ConversationMemberInfo From { get; private set; }
        public string Content { get; private set; }
    }

    /// <summary>
    /// An in-process chat conversation between a customer session and agents, as the sample controller
    /// (035) drives it: members join and leave, say things that reach every other member's handler, and
    /// the conversation waits (with its wait message) while no agent has joined.
    /// </summary>
    public class ChatConversation
    {
        private static readonly Dictionary<string, ChatConversation> s_Conversations = new Dictionary<string, ChatConversation>();

        private readonly List<ConversationMemberInfo> m_Members = new List<ConversationMemberInfo>();
        private readonly List<ChatEvent> m_History = new List<ChatEvent>();
        private string m_WaitMessage;

        public class ConversationMemberInfo
        {
            public string SessionId;
            public string DisplayName;
            public string AgentId;
            public ChatEventHandler EventHandler;
            public bool Verbose;
        }

        private ChatConversation()
        {
            ConversationId = Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// A new conversation, known by its id until its last member leaves. The application that
        /// hosts it may be null.
        /// </summary>
        public static ChatConversation NewConversation(object application)
        {
            var conversation = new ChatConversation();
            lock (s_Conversations)
                s_Conversations[conversation.ConversationId] = conversation;
            return conversation;
        }

        public static ChatConversation GetConversation(string conversationId)
        {
            ChatConversation conversation;
            lock (s_Conversations)
                return conversationId != null && s_Conversations.TryGetValue(conversationId, out conversation) ? conversation : null;
        }

        public string ConversationId { get; private set; }

        public IList<ConversationMemberInfo> Members
        {
            get { lock (m_Members) return m_Members.ToArray(); }
        }

        /// <summary>
        /// True while no agent is a member.
        /// </summary>
        public bool IsWaiting
        {
            get { lock (m_Members) return !m_Members.Exists(m => !string.IsNullOrEmpty(m.AgentId)); }
        }

        public bool AddMember(string sessionId, string displayName, string agentId, string welcomeMessage, ChatEventHandler eventHandler, bool verbose)
        {
            var member = new ConversationMemberInfo { SessionId = sessionId, DisplayName = displayName, AgentId = agentId, EventHandler = eventHandler, Verbose = verbose };
            lock (m_Members)
            {
                if (m_Members.Exists(m => m.SessionId == sessionId))
                    return false;
                m_Members.Add(member);
            }
            Notify(new ChatEvent(ChatEventType.Enter, member, welcomeMessage));
            return true;
        }

        public void RemoveMember(ConversationMemberInfo member, string leaveMessage)
        {
            bool last;
            lock (m_Members)
            {
                if (member == null || !m_Members.Remove(member))
                    return;
                last = m_Members.Count == 0;
            }
            Notify(new ChatEvent(ChatEventType.Leave, member, leaveMessage));
            if (last)
                lock (s_Conversations)
                    s_Conversations.Remove(ConversationId);
        }

        /// <summary>
        /// Says content as member; every member but the speaker gets it. The sequence is the
        /// speaker's message number, -1 when the server speaks for it.
        /// </summary>
        public bool Say(ConversationMemberInfo member, int sequence, string content)
        {
            if (member == null)
                return false;
            Notify(new ChatEvent(ChatEventType.Say, member, content));
            return true;
        }

        /// <summary>
        /// The message the waiting members get until an agent joins.
        /// </summary>
        public void SetWaitMessage(string message)
        {
            m_WaitMessage = message;
            if (IsWaiting)
                Notify(new ChatEvent(ChatEventType.Wait, null, message));
        }

        private void Notify(ChatEvent chatEvent)
        {
            lock (m_History)
                m_History.Add(chatEvent);
            foreach (var m in Members)
            {
                if (m == chatEvent.From || m.EventHandler == null)
                    continue;
                try
                {
                    m.EventHandler(ConversationId, chatEvent);
                }
                catch
                {
                    // One member's failing handler does not keep the others from the event.
                }
            }
        }
    }
}
