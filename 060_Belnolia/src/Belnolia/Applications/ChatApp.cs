using System;
using System.Linq;
using System.Text;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Configuration;
using Belnolia.Applications.AgentExtensions;
using CRAddOnHttpChat;

namespace Belnolia.Applications
{
    /// <summary>
    /// The chat server application (factory "Belnolia.Applications.ChatApp.ChatApp3", preloaded). It
    /// registers the agent extension function ExternalExtension1 on the domain's agent session manager
    /// (ClientApp), through which an agent's client tells which chat conversation it shows, and answers
    /// on a conversation (?conversationid=): its state, members and the agents showing it.
    /// </summary>
    public class ChatApp : BaseApplication
    {
        private readonly AgentExtensionLink m_Info;

        public ChatApp(IDomain domain, HttpDomainSettings domainSettings)
        {
            m_Info = new AgentExtensionLink(this);
        }

        public override bool Load(string appID, IApplicationDefinition appDefinition)
        {
            if (!base.Load(appID, appDefinition))
                return false;
            m_Info.Register();
            return true;
        }

        public override bool Unload()
        {
            m_Info.Unregister();
            return base.Unload();
        }

        public override bool IsAuthorized(IHttpRequest request, IUserCredentials user)
        {
            return true;
        }

        public override void ProcessRequest(IHttpRequest request)
        {
            string conversationId = System.Web.HttpUtility.ParseQueryString(request.Url.Query)["conversationid"];
            ChatConversation conversation = ChatConversation.GetConversation(conversationId);
            if (conversation == null)
            {
                request.Reject(404, "Unknown conversation");
                return;
            }
            var sb = new StringBuilder();
            sb.Append("conversation=").AppendLine(conversation.ConversationId);
            sb.Append("waiting=").AppendLine(conversation.IsWaiting.ToString());
            foreach (var member in conversation.Members)
                sb.Append("member=").AppendLine(member.DisplayName);
            lock (A.ConversationView.Views)
            {
                foreach (var view in A.ConversationView.Views.Where(v => v.ConversationId == conversation.ConversationId))
                    sb.Append("agent=").AppendLine(view.AgentId);
            }
            request.Response.SendText(sb.ToString());
        }

        /// <summary>
        /// The chat server's side of the agent session manager: the extension function it registers.
        /// </summary>
        internal class AgentExtensionLink
        {
            private readonly ChatApp m_App;
            private readonly IExtensionFunction m_Extension;

            internal AgentExtensionLink(ChatApp app)
            {
                m_App = app;
                m_Extension = new A.ConversationTrackingExtension(this);
            }

            private IAgentExtensionRegistrar Registrar
            {
                get { return m_App.Domain["AgentSessionManager"] as IAgentExtensionRegistrar; }
            }

            internal void Register()
            {
                IAgentExtensionRegistrar registrar = Registrar;
                if (registrar == null)
                {
                    Monitoring.Log("No agent session manager: ExternalExtension1 is not registered", "ChatApp");
                    return;
                }
                if (!registrar.IsExtensionFunctionRegistered(m_Extension))
                    registrar.RegisterExtensionFunction(m_Extension);
            }

            internal void Unregister()
            {
                IAgentExtensionRegistrar registrar = Registrar;
                if (registrar != null && registrar.IsExtensionFunctionRegistered(m_Extension))
                    registrar.UnregisterExtensionFunction(m_Extension);
            }
        }
    }
}

namespace A
{
    /// <summary>
    /// The conversation an agent's client shows (ExternalExtension1): agent id, its session,
    /// conversation id. Views holds one entry per agent; lock it to use it.
    /// </summary>
    class ConversationView
    {
        internal static readonly System.Collections.Generic.List<ConversationView> Views = new System.Collections.Generic.List<ConversationView>();

        internal string AgentId;
        internal string SessionId;
        internal string ConversationId;
    }
}
