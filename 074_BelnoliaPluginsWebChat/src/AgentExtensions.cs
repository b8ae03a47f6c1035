using System;
using System.Collections.Generic;
using Belnolia.Applications.AgentExtensions;
using ZalriRex;
using ZalriRex.ApplicationServer;

namespace Belnolia.Plugins.WebChat
{
    /// <summary>
    /// The agent extension functions the application registers on the domain's ClientApp: an agent session
    /// takes part in a web chat conversation through its own session, as the "join", "say" and "leave" actions
    /// let a browser do. Each takes the conversation id first; an unknown conversation, or a session that is
    /// no member where one is needed, throws (ClientApp answers 404 with the message). Join, Say and Spy
    /// answer the conversation's history lines as the "say" action writes them
    /// (HISTORY:|WAIT:|ACTIVATE:index&amp;(flags&lt;&lt;8|type)&amp;from&amp;to&amp;text, escaped).
    /// </summary>
    public abstract class ConversationFunction : IExtensionFunction
    {
        public string Name
        {
            get { return GetType().Name; }
        }

        public virtual ExtensionParameter[] Parameters
        {
            get { return new ExtensionParameter[] { new ExtensionParameter(SimpleDataType.String, "conversationId") }; }
        }

        public object Invoke(IHttpSession session, IAgentInfo agentInfo, object[] parameters)
        {
            string conversationId = parameters.Length > 0 ? parameters[0] as string : null;
            ChatConversation conversation = ChatConversation.GetConversation(conversationId);
            if (conversation == null || conversation.Application == null)
                throw new ArgumentException("Unknown conversation " + conversationId);
            return Invoke(conversation, session, agentInfo, parameters);
        }

        protected abstract object Invoke(ChatConversation conversation, IHttpSession session, IAgentInfo agentInfo, object[] parameters);

        protected static ChatConversation.ConversationMemberInfo Member(ChatConversation conversation, IHttpSession session)
        {
            ChatConversation.ConversationMemberInfo member = conversation.GetMember(session.SessionID);
            if (member == null)
                throw new ArgumentException("Not a member of conversation " + conversation.ConversationId);
            return member;
        }

        /// <summary>
        /// The history lines of the events from the member's last read on, which becomes the end.
        /// </summary>
        protected static string[] History(ChatConversation conversation, ChatConversation.ConversationMemberInfo member)
        {
            ChatEvent[] events = conversation.GetMyHistory(member.SessionId, Math.Max(member.LastHistory, 0));
            if (events != null && events.Length > 0)
                member.LastHistory = events[events.Length - 1].EventIndex;
            return Lines(events);
        }

        protected static string[] Lines(ChatEvent[] events)
        {
            List<string> lines = new List<string>();
            foreach (ChatEvent e in events ?? new ChatEvent[0])
            {
                lines.Add((e.EventType == ChatEventType.Activate ? "ACTIVATE:" : e.EventType == ChatEventType.Wait ? "WAIT:" : "HISTORY:")
                    + e.EventIndex + "&" + ((e.Flags << 8) | (int)e.EventType) + "&"
                    + Microsoft.JScript.GlobalObject.escape(e.From == null ? string.Empty : e.From.DisplayName) + "&"
                    + Microsoft.JScript.GlobalObject.escape(e.To == null ? string.Empty : e.To.DisplayName) + "&"
                    + Microsoft.JScript.GlobalObject.escape(e.Content ?? string.Empty));
            }
            return lines.ToArray();
        }
    }

    /// <summary>
    /// JoinConversation(conversationId): the agent joins as the "join" action makes an agent join (its nick
    /// name, the activity's agent initial prompt, the wait ends); answers the history.
    /// </summary>
    public class JoinConversation : ConversationFunction
    {
        protected override object Invoke(ChatConversation conversation, IHttpSession session, IAgentInfo agentInfo, object[] parameters)
        {
            if (!conversation.Application.AgentJoin(conversation, session.SessionID, agentInfo.AgentID))
                throw new ArgumentException("Already a member of conversation " + conversation.ConversationId);
            return History(conversation, conversation.GetMember(session.SessionID));
        }
    }

    /// <summary>
    /// SayInConversation(conversationId, text): the agent says the text (nothing when empty); answers the
    /// history since the agent's last read.
    /// </summary>
    public class SayInConversation : ConversationFunction
    {
        public override ExtensionParameter[] Parameters
        {
            get { return new ExtensionParameter[] { new ExtensionParameter(SimpleDataType.String, "conversationId"), new ExtensionParameter(SimpleDataType.String, "text") }; }
        }

        protected override object Invoke(ChatConversation conversation, IHttpSession session, IAgentInfo agentInfo, object[] parameters)
        {
            ChatConversation.ConversationMemberInfo member = Member(conversation, session);
            string text = parameters.Length > 1 ? parameters[1] as string : null;
            if (!string.IsNullOrEmpty(text))
                conversation.Application.SayInConversation(conversation.ConversationId, member.SessionId, text);
            return History(conversation, member);
        }
    }

    /// <summary>
    /// LeaveConversation(conversationId): the agent leaves; the other agents are told (@@ChatDisconnected).
    /// </summary>
    public class LeaveConversation : ConversationFunction
    {
        protected override object Invoke(ChatConversation conversation, IHttpSession session, IAgentInfo agentInfo, object[] parameters)
        {
            conversation.Application.LeaveConversation(conversation.ConversationId, Member(conversation, session).SessionId);
            return null;
        }
    }

    /// <summary>
    /// SpyConversation(conversationId): the whole history, without joining (a supervisor's view).
    /// </summary>
    public class SpyConversation : ConversationFunction
    {
        protected override object Invoke(ChatConversation conversation, IHttpSession session, IAgentInfo agentInfo, object[] parameters)
        {
            return Lines(conversation.GetHistory());
        }
    }

    public partial class HttpApplication
    {
        /// <summary>
        /// The agent of the session joins the conversation as the "join" action makes an agent join; false when
        /// the session is a member already.
        /// </summary>
        internal bool AgentJoin(ChatConversation conv, string sessionId, string agentId)
        {
            string nickName = GetAgentNickName(agentId, conv.ConversationId);
            List<string> names = new List<string>();
            foreach (ChatConversation.ConversationMemberInfo info in conv.Members)
                names.Add(info.DisplayName);
            string s = conv.Activity == null ? string.Empty : m_AdminAccess.GetPromptText(conv.Activity.AgentInitialPrompt, MediaType.Chat, null);
            if (!conv.AddMember(sessionId, nickName, agentId, string.Format(s, nickName, string.Join(", ", names)), null, true))
                return false;
            conv.IsWaiting = false;
            return true;
        }
    }
}
