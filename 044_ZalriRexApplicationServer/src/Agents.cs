using ZalriRex.Data;
using ZalriRex.Dispatcher;
using System;
using System.Linq;

namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// Controls Agent States by sending and receiving messages from the Contact Router Home Controller.
    /// </summary>
    public class Agents
    {
        // Fields
        private ControllerMessages m_ControllerMessages;

        /// <summary>
        /// Called from ZalriRex Home Controller server side when a chat activity is connected to an Agent.
        /// </summary>
        public event ContactToAgentDelegate ChatConnectedEvent;
        /// <summary>
        /// Called from ZalriRex Home Controller server side when a phone activity is connected to an Agent.
        /// </summary>
        public event ContactToAgentDelegate VoiceConnectedEvent;
        /// <summary>
        /// Called from ZalriRex Home Controller server side when an email activity is connected to an Agent.
        /// </summary>
        public event ContactToAgentDelegate MailConnectedEvent;

        /// <summary>
        /// Only connected triggers are handled here. Disconnections are only sent from this class,
        /// not received.
        /// </summary>
        internal Agents(ControllerMessages owner)
        {
            m_ControllerMessages = owner;
            m_ControllerMessages.DispatcherClient.RegisterTriggerTarget("@@ChatConnected", OnPreprocessChatConnected);
            m_ControllerMessages.DispatcherClient.RegisterTriggerTarget("@@VoiceConnected", OnPreprocessVoiceConnected);
            m_ControllerMessages.DispatcherClient.RegisterTriggerTarget("@@MailConnected", OnPreprocessMailConnected);
        }

        /// <summary>
        /// Sends a notification to the ZalriRex Home Controller server side that the associated agent is available to receive email activities.
        /// </summary>
        public void AvailableMail(string agentId, bool available, bool nopause, int dontknow)
        {
            m_ControllerMessages.DispatcherClient.SetAgentAvailable(agentId, new AgentMediaAvailability(MediaType.EmailNew, available, nopause, dontknow));
        }

        /// <summary>
        /// Sends a notification to the ZalriRex Home Controller server side that the associated agent is available to receive chat activities.
        /// </summary>
        public void AvailableChat(string agentId, bool available, bool nopause, int dontknow)
        {
            m_ControllerMessages.DispatcherClient.SetAgentAvailable(agentId, new AgentMediaAvailability(MediaType.Chat, available, nopause, dontknow));
        }

        /// <summary>
        /// Sends a notification to the ZalriRex Home Controller server side that the associated agent is available to receive voice activities.
        /// </summary>
        public void AvailableVoice(string agentId, bool available, bool nopause, int dontknow, bool restrictOutbound)
        {
            m_ControllerMessages.DispatcherClient.SetAgentAvailable(agentId, new AgentMediaAvailability(MediaType.Voice, available, nopause, dontknow, restrictOutbound));
        }

        /// <summary>
        /// Sends a notification to the ZalriRex Home Controller server side that the associated agent has an active warning.
        /// </summary>
        public void Warning(string agentId, string warning, params object[] warningParams)
        {
            m_ControllerMessages.DispatcherClient.SetAgentWarning(agentId, warning, warningParams);
        }

        /// <summary>
        /// Notifies the ZalriRex Home Controller server side that an email activity is connected to the associated agent.
        /// </summary>
        public void MailConnected(string agentId, string contactId)
        {
            // The trigger is sent to the agent item with the contact id as the parameter. This is
            // the agent-side shape that OnPreprocessMailConnected reads back.
            m_ControllerMessages.DispatcherClient.TriggerItem(DispatcherItemTypes.Agent, agentId, "@@MailConnected", contactId);
        }

        /// <summary>
        /// Notifies the ZalriRex Home Controller server side that an email activity is disconnected from the associated agent.
        /// </summary>
        public void MailDisconnected(string agentId, string contactId)
        {
            m_ControllerMessages.DispatcherClient.TriggerItem(DispatcherItemTypes.Agent, agentId, "@@MailDisconnected", contactId);
        }

        /// <summary>
        /// Notifies the ZalriRex Home Controller server side that a chat activity is connected to the associated agent.
        /// </summary>
        public void ChatConnected(string agentId, string contactId)
        {
            m_ControllerMessages.DispatcherClient.TriggerItem(DispatcherItemTypes.Agent, agentId, "@@ChatConnected", contactId);
        }

        /// <summary>
        /// Notifies the ZalriRex Home Controller server side that a chat activity is disconnected from the associated agent.
        /// </summary>
        public void ChatDisconnected(string agentId, string contactId)
        {
            m_ControllerMessages.DispatcherClient.TriggerItem(DispatcherItemTypes.Agent, agentId, "@@ChatDisconnected", contactId);
        }

        /// <summary>
        /// Notifies the ZalriRex Home Controller server side that a phone activity is connected to the associated agent.
        /// </summary>
        public void VoiceConnected(string agentId, string contactId)
        {
            m_ControllerMessages.DispatcherClient.TriggerItem(DispatcherItemTypes.Agent, agentId, "@@VoiceConnected", contactId);
        }

        /// <summary>
        /// Notifies the ZalriRex Home Controller server side that a phone activity is disconnected from the associated agent.
        /// </summary>
        public void VoiceDisconnected(string agentId, string contactId)
        {
            m_ControllerMessages.DispatcherClient.TriggerItem(DispatcherItemTypes.Agent, agentId, "@@VoiceDisconnected", contactId);
        }

        private void OnPreprocessChatConnected(DispatcherItemTypes itemType, string itemId, string triggerId, object parameters)
        {
            // On a contact item, parameters holds the agent id. On an agent item, it holds the
            // contact id. Only a plain string is accepted, and anything else gives a null id.
            ContactAgentArgs args = new ContactAgentArgs() { AgentId = (itemType == DispatcherItemTypes.Contact) ? parameters as string : itemId, ContactId = (itemType == DispatcherItemTypes.Contact) ? itemId : parameters as string };

            // Check if the contact was initiated by this instance of the Router component
            if (m_ControllerMessages.ControllerId.Equals(m_ControllerMessages.DispatcherClient.GetItemData(DispatcherItemTypes.Contact, args.ContactId, "@@ControllerId")))
            {
                OnChatConnected(args);
            }
        }

        private void OnPreprocessVoiceConnected(DispatcherItemTypes itemType, string itemId, string triggerId, object parameters)
        {
            ContactAgentArgs args = new ContactAgentArgs() { AgentId = (itemType == DispatcherItemTypes.Contact) ? parameters as string : itemId, ContactId = (itemType == DispatcherItemTypes.Contact) ? itemId : parameters as string };

            // Check if the contact was initiated by this instance of the Router component
            if (m_ControllerMessages.ControllerId.Equals(m_ControllerMessages.DispatcherClient.GetItemData(DispatcherItemTypes.Contact, args.ContactId, "@@ControllerId")))
            {
                OnVoiceConnected(args);
            }
        }

        private void OnPreprocessMailConnected(DispatcherItemTypes itemType, string itemId, string triggerId, object parameters)
        {
            ContactAgentArgs args = new ContactAgentArgs() { AgentId = (itemType == DispatcherItemTypes.Contact) ? parameters as string : itemId, ContactId = (itemType == DispatcherItemTypes.Contact) ? itemId : parameters as string };

            // Check if the contact was initiated by this instance of the Router component
            if (m_ControllerMessages.ControllerId.Equals(m_ControllerMessages.DispatcherClient.GetItemData(DispatcherItemTypes.Contact, args.ContactId, "@@ControllerId")))
            {
                OnMailConnected(args);
            }
        }

        /// <summary>
        /// The event is raised without any Cancel check or follow-up action, so subscribers can
        /// only observe it.
        /// </summary>
        protected virtual void OnChatConnected(ContactAgentArgs args)
        {
            m_ControllerMessages.Monitoring.Log(string.Format("Chat connected {0} {1}", args.ContactId, args.AgentId), m_ControllerMessages.ControllerName);
            if (ChatConnectedEvent != null)
                ChatConnectedEvent(this, args);
        }

        protected virtual void OnVoiceConnected(ContactAgentArgs args)
        {
            m_ControllerMessages.Monitoring.Log(string.Format("Voice connected {0} {1}", args.ContactId, args.AgentId), m_ControllerMessages.ControllerName);
            if (VoiceConnectedEvent != null)
                VoiceConnectedEvent(this, args);
        }

        protected virtual void OnMailConnected(ContactAgentArgs args)
        {
            m_ControllerMessages.Monitoring.Log(string.Format("Mail connected {0} {1}", args.ContactId, args.AgentId), m_ControllerMessages.ControllerName);
            if (MailConnectedEvent != null)
                MailConnectedEvent(this, args);
        }
    }
}
