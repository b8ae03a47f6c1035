using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Belnolia.Api.Models.Chat;

namespace Belnolia.Plugins.WebChat
{
    /// <summary>
    /// A web chat conversation, as the messaging channel (055) keeps its own: the registry of the live
    /// conversations by id, the members (keyed by their session id; the customer of the simple chat API by the
    /// conversation id), the history of events handed to the members' handlers and the application, the wait
    /// state with its message, and the transcript "&lt;id&gt;.txt" under the application's RecordingPath (a line
    /// per event: ms since 1970, event type, agent id, escaped name, escaped text).
    /// </summary>
    public class ChatConversation : SimpleChatConversation, IDisposable
    {
        static SortedList<string, ChatConversation> m_Conversations = new SortedList<string, ChatConversation>();

        HttpApplication m_Application;
        SortedList<string, ConversationMemberInfo> m_Members = new SortedList<string, ConversationMemberInfo>();
        List<ChatEvent> m_History = new List<ChatEvent>();
        bool m_Disposed;
        string m_RecordingFile;
        bool m_IsWaiting;
        string m_WaitMessage;

        public ZalriRex.Admin.InboundActivity Activity { get; set; }

        ChatConversation(HttpApplication application, ZalriRex.Admin.InboundActivity activity)
        {
            Activity = activity;
            m_Application = application;
            base.conversationId = Guid.NewGuid().ToString("N");
            try
            {
                string path = application.RecordingPath;
                if (!string.IsNullOrEmpty(path))
                    m_RecordingFile = Path.Combine(path, ConversationId + ".txt");
            }
            catch { }
        }

        public static ChatConversation NewConversation(HttpApplication application, ZalriRex.Admin.InboundActivity activity)
        {
            ChatConversation chat = new ChatConversation(application, activity);
            lock (m_Conversations)
                m_Conversations.Add(chat.ConversationId, chat);
            return chat;
        }

        public static ChatConversation NewConversation(HttpApplication application, ZalriRex.Admin.InboundActivity activity, SimpleChatConversationCreate request)
        {
            ChatConversation chat = new ChatConversation(application, activity);
            chat.metadata = request;
            chat.topic = request.topic;
            chat.notificationUri = request.notificationUri;
            chat.state = SimpleChatConversationState.connected;
            chat.startTime = DateTime.Now;
            lock (m_Conversations)
                m_Conversations.Add(chat.ConversationId, chat);
            return chat;
        }

        public static ChatConversation GetConversation(string conversationId)
        {
            ChatConversation chat = null;
            lock (m_Conversations)
                if (conversationId != null)
                    m_Conversations.TryGetValue(conversationId, out chat);
            return chat;
        }

        /// <summary>
        /// The conversation, unless another application owns it.
        /// </summary>
        public static ChatConversation GetConversation(HttpApplication application, string conversationId)
        {
            ChatConversation chat = GetConversation(conversationId);
            if (chat != null && chat.m_Application != null && application != null && chat.m_Application.ApplicationID != application.ApplicationID)
                return null;
            return chat;
        }

        public static ChatConversation[] Conversations
        {
            get
            {
                lock (m_Conversations)
                {
                    ChatConversation[] conversations = new ChatConversation[m_Conversations.Count];
                    m_Conversations.Values.CopyTo(conversations, 0);
                    return conversations;
                }
            }
        }

        public string ConversationId
        {
            get { return conversationId; }
        }

        public HttpApplication Application
        {
            get { return m_Application; }
        }

        public IList<ConversationMemberInfo> Members
        {
            get
            {
                lock (m_Members)
                    return new List<ConversationMemberInfo>(m_Members.Values);
            }
        }

        public ConversationMemberInfo GetMember(string sessionId)
        {
            ConversationMemberInfo member;
            lock (m_Members)
                return sessionId != null && m_Members.TryGetValue(sessionId, out member) ? member : null;
        }

        /// <summary>
        /// Adds a member; false when its session is already a member. A new member ends the wait; the welcome
        /// message, if any, is said by the new member.
        /// </summary>
        public bool AddMember(string sessionId, string displayName, string agentId, string welcomeMessage, ChatEventHandler eventHandler, bool verbose, Uri notificationUri = null)
        {
            ConversationMemberInfo member = new ConversationMemberInfo(sessionId, displayName, eventHandler, verbose, notificationUri);
            member.AgentId = agentId;
            lock (m_Members)
            {
                if (m_Members.ContainsKey(sessionId))
                {
                    Trace.WriteLine(string.Format("Session {0} is already member of conversation {1}", sessionId, ConversationId), "webchat");
                    return false;
                }
                m_Members.Add(sessionId, member);
            }
            IsWaiting = false;
            if (welcomeMessage != null)
                Record(new ChatEvent(ChatEventType.Say, member, null, welcomeMessage), true, true);
            return true;
        }

        public void RemoveMember(ConversationMemberInfo member)
        {
            RemoveMember(member, null);
        }

        /// <summary>
        /// Records the member's Leave (with the leave message), then removes it and tells the others.
        /// </summary>
        public void RemoveMember(ConversationMemberInfo member, string leaveMessage)
        {
            ChatEvent leaveEvent = Record(new ChatEvent(ChatEventType.Leave, member, null, leaveMessage ?? ""), true, false);
            lock (m_Members)
                m_Members.Remove(member.SessionId);
            Notify(leaveEvent, member);
        }

        /// <summary>
        /// Says content as the member: a sequence above the member's last one (or -1, said for it by the server)
        /// is recorded and handed to every member; a repeated sequence is ignored.
        /// </summary>
        public bool Say(ConversationMemberInfo member, int sequence, string content)
        {
            if (sequence > member.LastTransmit || sequence < 0)
            {
                member.LastTransmit = sequence;
                if (content != null)
                    Record(new ChatEvent(ChatEventType.Say, member, null, content), true, true);
            }
            return true;
        }

        /// <summary>
        /// Records an event of the member (hold, retrieve, leave...) and hands it to every member; a Leave is
        /// not kept in the history.
        /// </summary>
        public bool NotifyEvent(ConversationMemberInfo member, int sequence, ChatEventType eventType)
        {
            if (sequence > member.LastTransmit || sequence < 0)
            {
                member.LastTransmit = sequence;
                ChatEvent notifyingEvent = new ChatEvent(eventType, member, null, null);
                if (eventType == ChatEventType.Leave)
                {
                    notifyingEvent.EventIndex = m_History.Count + 1;
                    if (m_Application != null)
                        m_Application.DispatchChatEvent(this, notifyingEvent);
                    Notify(notifyingEvent, member);
                }
                else
                {
                    Record(notifyingEvent, false, true);
                }
            }
            return true;
        }

        public void SetWaitMessage(string message)
        {
            m_WaitMessage = message;
            IsWaiting = true;
        }

        /// <summary>
        /// Waiting for an agent: entering the wait records a Wait event with the wait message; leaving it records
        /// an empty Wait and an Activate with the message, handed to the members.
        /// </summary>
        public bool IsWaiting
        {
            get { return m_IsWaiting; }
            set
            {
                if (m_IsWaiting == value)
                    return;
                m_IsWaiting = value;
                if (m_IsWaiting)
                {
                    Record(new ChatEvent(ChatEventType.Wait, null, null, m_WaitMessage), true, false);
                }
                else
                {
                    Record(new ChatEvent(ChatEventType.Wait, null, null, ""), false, false);
                    Record(new ChatEvent(ChatEventType.Activate, null, null, m_WaitMessage), false, true);
                }
            }
        }

        /// <summary>
        /// The history from fromIndex on, with the flags for the member of that session; null when the session
        /// is no member or nothing is new.
        /// </summary>
        public ChatEvent[] GetMyHistory(string sessionId, int fromIndex)
        {
            if (GetMember(sessionId) == null)
                return null;
            lock (m_History)
            {
                if (fromIndex < 0)
                    fromIndex = 0;
                if (fromIndex >= m_History.Count)
                    return null;
                ChatEvent[] copy = m_History.GetRange(fromIndex, m_History.Count - fromIndex).ConvertAll(e => new ChatEvent(e)).ToArray();
                foreach (ChatEvent e in copy)
                {
                    e.Flags = 0;
                    if (e.From != null && e.From.SessionId == sessionId) e.Flags |= 1;
                    if (e.From != null && !string.IsNullOrEmpty(e.From.AgentId)) e.Flags |= 2;
                    if (e.To != null && e.To.SessionId == sessionId) e.Flags |= 4;
                    if (e.To != null && !string.IsNullOrEmpty(e.To.AgentId)) e.Flags |= 8;
                }
                return copy;
            }
        }

        /// <summary>
        /// The whole history, for a reader that is no member (flags 2 from an agent, 8 to an agent).
        /// </summary>
        public ChatEvent[] GetHistory()
        {
            lock (m_History)
            {
                return m_History.ConvertAll(e => new ChatEvent(e)
                {
                    Flags = (e.From != null && !string.IsNullOrEmpty(e.From.AgentId) ? 2 : 0) | (e.To != null && !string.IsNullOrEmpty(e.To.AgentId) ? 8 : 0)
                }).ToArray();
            }
        }

        /// <summary>
        /// Appends a copy of the source's history; answers the new length.
        /// </summary>
        public int CopyHistory(ChatConversation source)
        {
            lock (m_History)
            {
                lock (source.m_History)
                {
                    foreach (ChatEvent ce in source.m_History)
                    {
                        ChatEvent item = new ChatEvent(ce);
                        m_History.Add(item);
                        item.EventIndex = m_History.Count;
                    }
                }
                return m_History.Count;
            }
        }

        public void Dispose()
        {
            if (m_Disposed)
                return;
            m_Disposed = true;
            GC.SuppressFinalize(this);
            lock (m_Conversations)
                m_Conversations.Remove(ConversationId);
        }

        /// <summary>
        /// Writes the event to the transcript (when asked), adds it to the history, hands it to the application
        /// and, when asked, to every member's handler.
        /// </summary>
        private ChatEvent Record(ChatEvent chatEvent, bool transcript, bool notify)
        {
            lock (m_History)
            {
                if (m_RecordingFile != null && transcript)
                {
                    try
                    {
                        File.AppendAllText(m_RecordingFile, (DateTime.UtcNow.Ticks - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks) / 10000 + ","
                            + ((int)chatEvent.EventType).ToString() + "," + (chatEvent.From == null ? "" : chatEvent.From.AgentId ?? "") + ","
                            + Microsoft.JScript.GlobalObject.escape(chatEvent.From == null ? "" : chatEvent.From.DisplayName ?? "") + ","
                            + Microsoft.JScript.GlobalObject.escape(chatEvent.Content ?? "") + "\r\n");
                    }
                    catch { }
                }
                m_History.Add(chatEvent);
                chatEvent.EventIndex = m_History.Count;
            }
            if (m_Application != null)
                m_Application.DispatchChatEvent(this, chatEvent);
            if (notify)
                Notify(chatEvent, chatEvent.From);
            return chatEvent;
        }

        /// <summary>
        /// Hands the event to the members that have a handler (flag 2 when it comes from an agent).
        /// </summary>
        private void Notify(ChatEvent chatEvent, ConversationMemberInfo from)
        {
            foreach (ConversationMemberInfo target in Members)
            {
                if (target.EventHandler == null)
                    continue;
                chatEvent.Flags = from != null && !string.IsNullOrEmpty(from.AgentId) ? 2 : 0;
                try
                {
                    target.EventHandler(ConversationId, chatEvent);
                }
                catch { }
            }
        }

        /// <summary>
        /// A member: its session, name, agent (null for a customer), handler and webhook, and the last
        /// sequence it sent (-1 lets its first message through) and history index it read.
        /// </summary>
        public class ConversationMemberInfo
        {
            public string SessionId;
            public string DisplayName;
            public int LastHistory;
            public string AgentId;
            public ChatEventHandler EventHandler;
            public Uri NotificationUri;
            public int LastTransmit = -1;
            public bool Verbose = true;

            public ConversationMemberInfo(string sessionId, string displayName, ChatEventHandler eventHandler, bool verbose, Uri notificationUri = null)
            {
                SessionId = sessionId;
                DisplayName = displayName;
                EventHandler = eventHandler;
                Verbose = verbose;
                NotificationUri = notificationUri;
            }
        }
    }
}
