using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using ZalriRex.Dispatcher;

namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// What the controller publishes on the dispatcher: each contact is an item (its id the contact
    /// id) holding the contact's data and state, owned by this controller (@@ControllerId, the server
    /// id); the agents' desktops get triggers on their agent's item (@@Alerting, @@VoiceDisconnected...,
    /// parameter the contact id, or [contact id, party number]); the ACD gets @@Enqueue / @@Dequeue
    /// triggers on the contact, after the contact's queue, skills, languages and profit.
    /// </summary>
    public partial class TortaVik : ICtiController
    {
        #region Contacts
        private void DispatchContactOffered(string contactId, string relatedContactId, string destination, string originator, string UUI, string activityId, string lowerLevelInfo, string location, string restrictedOriginator, string pluginId)
        {
            m_DispatcherClient.AddItem(DispatcherItemTypes.Contact, contactId);
            m_DispatcherClient.SetItemData(DispatcherItemTypes.Contact, contactId,
                new string[] { "@@ControllerId", "@@Media", "@@Direction", "@@State", "@@Destination", "@@Originator", "@@RestrictedOriginator", "@@UUI", "@@ActivityId", "@@LowerLevelInfo", "@@Location", "@@RelatedContactId", "@@PluginId" },
                new object[] { m_Settings.ServerId, MediaType.Voice, "I", "Offered", destination, originator, restrictedOriginator, UUI, activityId, lowerLevelInfo, location, relatedContactId, pluginId });
        }

        private void DispatchContactDialing(string contactId, bool isMonitoringConversation, string destination, string originator, string UUI, string activityId, string lowerLevelInfo)
        {
            m_DispatcherClient.AddItem(DispatcherItemTypes.Contact, contactId);
            m_DispatcherClient.SetItemData(DispatcherItemTypes.Contact, contactId,
                new string[] { "@@ControllerId", "@@Media", "@@Direction", "@@State", "@@Destination", "@@Originator", "@@UUI", "@@ActivityId", "@@LowerLevelInfo", "@@Monitoring" },
                new object[] { m_Settings.ServerId, MediaType.Voice, "O", "Dialing", destination, originator, UUI, activityId, lowerLevelInfo, isMonitoringConversation });
        }

        private void DispatchContactAccepted(string contactId)
        {
            DispatchContactProperty(contactId, "@@State", "Accepted");
        }

        private void DispatchContactRinging(string contactId)
        {
            DispatchContactProperty(contactId, "@@State", "Ringing");
        }

        private void DispatchContactConnected(string contactId)
        {
            DispatchContactProperty(contactId, "@@State", "Connected");
        }

        private void DispatchContactHeld(string contactId)
        {
            DispatchContactProperty(contactId, "@@State", "Held");
        }

        private void DispatchContactPreprocessing(string contactId, string preprocessorId)
        {
            if (string.IsNullOrEmpty(contactId))
                return;
            m_DispatcherClient.SetItemData(DispatcherItemTypes.Contact, contactId, new string[] { "@@State", "@@Preprocessor" }, new object[] { "Preprocessing", preprocessorId });
        }

        /// <summary>
        /// The contact ended: its state says so at once, and its item is removed an hour later (the
        /// contact terminator's delay), once the desktops and the supervision are done with it.
        /// </summary>
        private void DispatchContactDisconnected(string contactId)
        {
            if (string.IsNullOrEmpty(contactId))
                return;
            DispatchContactProperty(contactId, "@@State", "Disconnected");
            m_ContactTerminator.Enqueue(contactId);
        }

        private void ProcessContactRemoval(object state)
        {
            string contactId = state as string;
            if (!string.IsNullOrEmpty(contactId))
                m_DispatcherClient.RemoveItem(DispatcherItemTypes.Contact, contactId);
        }

        private void DispatchContactProperty(string contactId, string key, object value)
        {
            if (string.IsNullOrEmpty(contactId) || string.IsNullOrEmpty(key))
                return;
            m_DispatcherClient.SetItemData(DispatcherItemTypes.Contact, contactId, key, value);
        }

        /// <summary>
        /// Every property of the conversation as the data of its contact (x-cr-..., CRIVR...).
        /// </summary>
        private void DispatchAllContactProperties(ICtiConversation conversation)
        {
            string contactId = conversation.GetUserData(ConversationExtraData.ContactId) as string;
            if (string.IsNullOrEmpty(contactId))
                return;
            NameValueCollection properties = conversation.Properties.ToNameValueCollection();
            List<string> keys = new List<string>();
            List<object> values = new List<object>();
            foreach (string key in properties.AllKeys)
            {
                if (key == null)
                    continue;
                keys.Add(key);
                values.Add(properties[key]);
            }
            if (keys.Count > 0)
                m_DispatcherClient.SetItemData(DispatcherItemTypes.Contact, contactId, keys.ToArray(), values.ToArray());
        }

        private void DispatchContactVoiceAllowedActions(string contactId, VoiceAllowedActions actions)
        {
            DispatchContactProperty(contactId, "@@VoiceAllowedActions", (int)actions);
        }
        #endregion

        #region ACD
        /// <summary>
        /// Hands the contact to the ACD: its queue (CRIVRqueue), skills, languages and initial profit
        /// from the conversation's properties, the overflow limits (the @@ properties), the conversation
        /// it lives in; then @@Enqueue. The conversation keeps the contact as its ACD chain, dequeued
        /// when the contact ends.
        /// </summary>
        private void DispatchACDContactEnqueue(string contactId, string conversationId, NameValueCollection properties, bool initial = false)
        {
            if (string.IsNullOrEmpty(contactId))
                return;
            List<string> keys = new List<string> { "@@ControllerId", "@@Media", "@@LowerLevelInfo", "@@Queue", "@@Skills", "@@Language", "@@InitialProfit" };
            List<object> values = new List<object> { m_Settings.ServerId, MediaType.Voice, conversationId, properties["CRIVRqueue"], properties["CRIVRskills"], properties["CRIVRlan"], properties["CRIVRprof"] };
            if (initial)
            {
                keys.Add("@@InitialWait");
                values.Add("0");
            }
            foreach (string key in properties.AllKeys)
            {
                if (key != null && key.StartsWith("@@") && !keys.Contains(key))
                {
                    keys.Add(key);
                    values.Add(properties[key]);
                }
            }
            m_DispatcherClient.AddItem(DispatcherItemTypes.Contact, contactId);
            m_DispatcherClient.SetItemData(DispatcherItemTypes.Contact, contactId, keys.ToArray(), values.ToArray());
            ICtiConversation conversation = m_Core.GetConversation(conversationId);
            if (conversation != null)
            {
                conversation.SetUserData(ConversationExtraData.CHAIN_ID, contactId);
                conversation.SetUserData(ConversationExtraData.QueueId, properties["CRIVRqueue"]);
            }
            Monitoring.Log(string.Format("Enqueue {0} on {1}", contactId, properties["CRIVRqueue"]), "DispatcherCmd");
            m_DispatcherClient.TriggerItem(DispatcherItemTypes.Contact, contactId, "@@Enqueue", null);
        }

        private void DispatchACDContactDequeue(string contactId)
        {
            if (string.IsNullOrEmpty(contactId))
                return;
            Monitoring.Log(string.Format("Dequeue {0}", contactId), "DispatcherCmd");
            m_DispatcherClient.TriggerItem(DispatcherItemTypes.Contact, contactId, "@@Dequeue", null);
        }
        #endregion

        #region Agents
        private void DispatchAgentAlerting(string agentId, string contactId)
        {
            DispatchAgentTrigger(agentId, "@@Alerting", contactId);
        }

        private void DispatchConsultedAgentAlerting(string agentId, string contactId)
        {
            DispatchAgentTrigger(agentId, "@@ConsultedAlerting", contactId);
        }

        private void DispatchAgentVoiceConnected(string agentId, string contactId)
        {
            DispatchAgentTrigger(agentId, "@@VoiceConnected", contactId);
        }

        private void DispatchAgentVoiceDisconnected(string agentId, string contactId)
        {
            DispatchAgentTrigger(agentId, "@@VoiceDisconnected", contactId);
        }

        /// <summary>
        /// The party with this public number of the agent's contact was held / left; the desktop
        /// tells it from the other parties of the contact by the number.
        /// </summary>
        private void DispatchFutureAgentVoiceHeld(string agentId, string contactId, int partyNumber)
        {
            DispatchAgentTrigger(agentId, "@@VoiceHeld", new string[] { contactId, partyNumber.ToString() });
        }

        private void DispatchFutureAgentVoiceDisconnected(string agentId, string contactId, int partyNumber)
        {
            DispatchAgentTrigger(agentId, "@@VoiceDisconnected", new string[] { contactId, partyNumber.ToString() });
        }

        private void DispatchHighPriorityPickup(string agentId)
        {
            DispatchAgentTrigger(agentId, "@@HighPriorityPickup", null);
        }

        private void DispatchAgentTrigger(string agentId, string triggerId, object parameters)
        {
            if (string.IsNullOrEmpty(agentId) || agentId == "customer")
                return;
            Monitoring.Log(string.Format("{0} {1}", triggerId, agentId), "DispatcherCmd");
            m_DispatcherClient.TriggerItem(DispatcherItemTypes.Agent, agentId, triggerId, parameters);
        }
        #endregion
    }
}
