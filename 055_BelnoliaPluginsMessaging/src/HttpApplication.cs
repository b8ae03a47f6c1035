/*
 * Connects a web chat front end and a messaging API to the dispatcher. Conversations are created
 * either by HTTP query actions in ProcessRequestAsync or by the IMessagingApi methods
 * (BeginConversation, CreateConversation, SendMessage). The private BeginConversation then
 * registers each one as an IXN dispatcher item, writes its routing data and enqueues it.
 * Dispatcher triggers registered in Start come back into the On… handlers, which act only on items
 * whose @@ControllerId equals this plugin's id: they update the ChatConversation, say prompts and
 * publish @@StatEvent statistics. Shared state is the dispatcher client and admin access set up in
 * Start, the conversation registry behind ChatConversation.GetConversation, and a lazily created
 * static HttpClient that pushes events to notification URIs. Start must have run before triggers
 * or requests are handled, and Unload clears the trigger registrations.
 */
using ZalriRex;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Dispatcher;
using ZalriRex.Admin;
using Microsoft.JScript;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Belnolia.Api.Channels;
using Belnolia.Api.Models.Messaging;
using Belnolia.Applications.AgentExtensions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using ZalriRex.Data;
using System.Threading.Tasks;
using OverflowAction = ZalriRex.Admin.OverflowAction;

namespace Belnolia.Plugins.Messaging
{
    /// <summary>
    /// Observer plugin, watching the dispatcher for agents that becomes
    /// available and chats that need agents.
    /// </summary>
    public partial class HttpApplication : BaseApplication2<MessagingSettings>, IMessagingApi
    {
        /// <summary>
        /// ProcessRequestAsync splits the raw query string into pairs on '&amp;'.
        /// </summary>
        private static char[] QuerySeparator = new char[] { '&' };
        /// <summary>
        /// Each pair is split only once on '=', so a value may itself contain '=' characters.
        /// </summary>
        private static char[] ValueSeparator = new char[] { '=' };

        /// <summary>
        /// Set from the domain in Start, and fetched again by ProcessRequestAsync if it is still
        /// null. Every prompt text, agent, queue, activity and planning lookup in this class goes
        /// through it.
        /// </summary>
        private ZalriRex.Admin.AdminAccess m_AdminAccess;
        /// <summary>
        /// Created in Start to watch IXN and AGENT items. All item data reads and writes, triggers
        /// and stat events go through this client, so no handler or API method can work before
        /// Start has run.
        /// </summary>
        private DispatcherClient m_Dispatcher;

        /// <summary>
        /// Used to push chat events to a customer's notification URI. ConvEventHandler or
        /// SendChatEvent creates it on first use, and later calls reuse it.
        /// </summary>
        public static HttpClient HttpClient { get; private set; }

        #region Implementation of DispatcherObserver events

        #region Enqueuing the chat

        private void OnEnqueued(DispatcherItemTypes itemType, string itemId, string triggerId, object parameters)
        {
            // Every exception is swallowed, so a failed lookup or dispatcher call never reaches
            // the dispatcher that raised the trigger.
            try
            {
                // BeginConversation writes this plugin's id as @@ControllerId. Items routed by
                // another controller fail this test and are left alone.
                if (m_Dispatcher.GetItemData(DispatcherItemTypes.IXN, itemId, "@@ControllerId") as string == base.PluginSettings.PluginId)
                {
                    // Null when no live conversation has this id; in that case no stat or event is
                    // produced.
                    ChatConversation conversation = ChatConversation.GetConversation(this, itemId);

                    if (conversation != null)
                    {
                        // The values come back in the order of the requested names: index 0 is
                        // @@Queue, 1 is @@Position, 2 is @@EstimatedWait and 5 is
                        // @@ForwardingAgent.
                        object[] values = m_Dispatcher.GetItemData(itemType, itemId, new string[] { "@@Queue", "@@Position", "@@EstimatedWait", "@@SecurePosition", "@@SecureEstimatedWait", "@@ForwardingAgent" });

                        int[] integers = new int[values.Length];
                        // TryParse leaves 0 in the slot for a missing or non-numeric value. For
                        // example, a null @@Position gives QueuePosition 0, and the queue id at
                        // index 0 also parses to 0.
                        for (int i = 0; i < values.Length; i++) int.TryParse(values[i] as string, out integers[i]);

                        // Only the queue id, position and estimated wait go into the Enqueue stat.
                        Enqueue enqueue = new Enqueue
                        {
                            ContactId = itemId,
                            QueueId = values[0] as string,
                            QueuePosition = integers[1],
                            EstimatedWaiting = integers[2]
                        };
                        // The stat is raised on the IXN item itself, as every @@StatEvent in this
                        // class is.
                        m_Dispatcher.TriggerItem(DispatcherItemTypes.IXN, itemId, "@@StatEvent", enqueue);

                        object infoArg = null;
                        try
                        {
                            // The same three values go to the member as event info. infoArg stays
                            // null only if building the object throws.
                            infoArg = new { queueId = enqueue.QueueId, queuePosition = enqueue.QueuePosition, estimatedWaiting = enqueue.EstimatedWaiting };
                        }
                        catch { }

                        // The lookup uses the item id, which is the conversation id. Only
                        // conversations whose customer was added under that id, as
                        // CreateConversation does, receive ContactEnqueued here.
                        ChatConversation.ConversationMemberInfo member = conversation.GetMember(itemId);
                        if (member != null)
                        {
                            conversation.NotifyEvent(member, -1, ChatEventType.ContactEnqueued, infoArg);
                        }

                        // The length check gives no agent when the dispatcher returns fewer values
                        // than were requested. OnForward sets @@ForwardingAgent before
                        // re-enqueueing, so a non-empty value lets the forwarding agent drop the
                        // chat once it is queued again.
                        var agentId = values.Length > 5 ? values[5] as string : null;
                        if (!String.IsNullOrEmpty(agentId))
                        {
                            m_Dispatcher.TriggerItem(DispatcherItemTypes.AGENT, agentId, "@@ChatDisconnected", itemId);
                        }
                    }
                }
            }
            catch { }			// ignore - chat may be driven by another plugin
        }

        private void OnDequeued(DispatcherItemTypes itemType, string itemId, string triggerId, object parameters)
        {
            try
            {
                if (m_Dispatcher.GetItemData(DispatcherItemTypes.IXN, itemId, "@@ControllerId") as string == base.PluginSettings.PluginId)
                {
                    ChatConversation conversation = ChatConversation.GetConversation(this, itemId);

                    if (conversation != null)
                    {
                        // The same names as in OnEnqueued without @@ForwardingAgent, so indexes 0
                        // to 4 keep the same meaning.
                        object[] values = m_Dispatcher.GetItemData(itemType, itemId, new string[] { "@@Queue", "@@Position", "@@EstimatedWait", "@@SecurePosition", "@@SecureEstimatedWait" });

                        int[] integers = new int[values.Length];
                        for (int i = 0; i < values.Length; i++) int.TryParse(values[i] as string, out integers[i]);

                        // Values {"Q1","3","40","2","30"} give QueuePosition 3, EstimatedWaiting
                        // 40, BroadcastedQueuePosition 2 and BroadcastedEstimatedWaiting 30. The
                        // queue id is taken as a string from index 0.
                        Dequeue dequeue = new Dequeue
                        {
                            ContactId = itemId,
                            QueueId = values[0] as string,
                            QueuePosition = integers[1],
                            EstimatedWaiting = integers[2],
                            BroadcastedQueuePosition = integers[3],
                            BroadcastedEstimatedWaiting = integers[4]
                        };
                        m_Dispatcher.TriggerItem(DispatcherItemTypes.IXN, itemId, "@@StatEvent", dequeue);
                    }
                }
            }
            catch { }			// ignore - chat may be driven by another plugin
        }

        #endregion

        #region Connecting the chat to an agent

        /// <summary>
        /// Runs when the dispatcher has picked an agent for the chat, with the agent id as a string
        /// in parameters. A conversation that still has members is linked to the agent and
        /// announced to the customer. An empty conversation is torn down instead of being offered.
        /// </summary>
        private void OnDistributionFound(DispatcherItemTypes itemType, string itemId, string triggerId, object parameters)
        {
            try
            {
                if (m_Dispatcher.GetItemData(DispatcherItemTypes.IXN, itemId, "@@ControllerId") as string == base.PluginSettings.PluginId)
                {
                    ChatConversation conversation = ChatConversation.GetConversation(this, itemId);

                    if (conversation != null)
                    {
                        // A conversation whose members have all left is not given to the agent.
                        if (conversation.Members.Count > 0)
                        {
                            // The agent side opens this relative link. It leads to the join action
                            // of ProcessRequestAsync, for example "/<settings
                            // id>/?conversationid=abc&agent=42&action=join". That join adds the
                            // agent as a member.
                            m_Dispatcher.SetItemData(DispatcherItemTypes.IXN, itemId, "@@ContentLink", "/" + base.PluginSettings.Id + "/" + "?conversationid=" + conversation.ConversationId + "&agent=" + (parameters as string) + "&action=join");
                            // A content handler from the conversation metadata, when there is one,
                            // is published next to the link as JSON.
                            if (conversation.metadata.contentHandler != null)
                            {
                                m_Dispatcher.SetItemData(DispatcherItemTypes.IXN, itemId, "@@ContentHandler", JsonConvert.SerializeObject(conversation.metadata.contentHandler));
                            }

                            // The agent's messaging availability is set first, and then the agent
                            // item receives @@ChatConnected with the conversation id.
                            m_Dispatcher.SetAgentAvailable(parameters as string, new AgentMediaAvailability(MediaType.Messaging, false, true, 1));
                            m_Dispatcher.TriggerItem(DispatcherItemTypes.AGENT, parameters as string, "@@ChatConnected", itemId);

                            object infoArg = null;
                            try
                            {
                                // The admin agent record supplies the profile sent to the
                                // customer. If anything in this block throws, infoArg stays null
                                // and AgentConnected is still sent.
                                ZalriRex.Admin.Agent agent = m_AdminAccess.GetAgent(parameters as string);
                                List<object> languages = new List<object>();
                                if (agent != null)
                                {
                                    if (agent.AgentLanguages != null)
                                    {
                                        // Negating the level sorts the languages by descending
                                        // level. For example, levels 50, 100 and 80 come out as
                                        // 100, 80, 50.
                                        foreach (var language in agent.AgentLanguages.OrderBy(l => -l.Level))
                                        {
                                            languages.Add(new { id = language.LanguageId, level = language.Level });
                                        }
                                    }
                                }
                                else
                                {
                                    // An unknown agent gives a null languages field. A known agent
                                    // with no languages gives an empty array.
                                    languages = null;
                                }
                                // Null-conditional access lets an unknown agent still produce an
                                // info object in which only the id is set.
                                infoArg = new
                                {
                                    id = parameters as string,
                                    account = agent?.Account,
                                    firstName = agent?.FirstName,
                                    lastName = agent?.LastName,
                                    description = agent?.Description,
                                    language = agent?.GuiLanguage,
                                    languages = languages?.ToArray()
                                };
                            }
                            catch { }

                            // HandledByAgent makes a later customer conversationEnd in SendMessage
                            // keep the dispatcher item instead of removing it and disposing the
                            // conversation.
                            conversation.HandledByAgent = true;

                            ChatConversation.ConversationMemberInfo member = conversation.GetMember(itemId);
                            if (member != null)
                            {
                                // The AgentConnected event reaches only the member registered
                                // under the conversation id.
                                conversation.NotifyEvent(member, -1, ChatEventType.AgentConnected, infoArg);
                            }
                        }
                        else
                        {
                            // With no members left, the item is dequeued and removed and the
                            // conversation is disposed. The chosen agent never gets
                            // @@ChatConnected.
                            m_Dispatcher.TriggerItem(DispatcherItemTypes.IXN, itemId, "@@Dequeue", null);
                            m_Dispatcher.RemoveItem(DispatcherItemTypes.IXN, conversation.ConversationId);
                            conversation.Dispose();
                        }
                    }
                }
            }
            catch { }			// ignore - chat may be driven by another plugin
        }

        #endregion

        #region Hanging up the chat after wrap-up

        private void OnHangup(DispatcherItemTypes itemType, string itemId, string triggerId, object parameters)
        {
            try
            {
                // For an IXN trigger the item is the conversation and parameters holds the agent
                // id. For an AGENT trigger the roles swap, so realItem is always the conversation
                // and accessory is always the agent.
                string realItem = itemType == DispatcherItemTypes.IXN ? itemId : parameters as string;
                string accessory = itemType == DispatcherItemTypes.IXN ? parameters as string : itemId;

                if (m_Dispatcher.GetItemData(DispatcherItemTypes.IXN, realItem, "@@ControllerId") as string == base.PluginSettings.PluginId)
                {
                    ChatConversation conv = ChatConversation.GetConversation(this, realItem);
                    if (conv != null)
                    {
                        AgentHangup(conv, accessory, !String.IsNullOrEmpty(conv.Activity.ByePrompt) ? m_AdminAccess.GetPromptText(conv.Activity.ByePrompt, MediaType.Messaging, conv.Language) : null);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Ends one agent's part in a conversation. The agent says the bye message, the agent item
        /// is disconnected, an agent-side ContactDisconnected stat is published, and the agent
        /// member is removed with the leave prompt. The conversation and its dispatcher item stay
        /// alive.
        /// </summary>
        public void AgentHangup(ChatConversation conv, string agentId, string byeMessage)
        {
            try
            {
                if (conv != null)
                {
                    // Customers are the members without an agent id. For customers Ann and Bob the
                    // list reads "Ann, Bob".
                    StringBuilder customerList = new StringBuilder();
                    foreach (var m in conv.Members)
                    {
                        if (string.IsNullOrEmpty(m.AgentId))
                        {
                            if (customerList.Length > 0) customerList.Append(", ");
                            customerList.Append(m.DisplayName);
                        }
                    }

                    foreach (var member in conv.Members)
                    {
                        // byeMessage is a format string: {0} is the agent's display name and {1}
                        // is the customer list. Only the first member with the agent's id speaks
                        // it, and a null byeMessage skips this step.
                        if (member.AgentId == agentId && byeMessage != null)
                        {
                            conv.Say(member, -1, new MessagingMessage.MessagingTextContentPayload(String.Format(byeMessage, member.DisplayName, customerList.ToString())));
                            break;
                        }
                    }

                    // The agent item is told the chat is gone even when no member matched the
                    // agent id.
                    m_Dispatcher.TriggerItem(DispatcherItemTypes.AGENT, agentId, "@@ChatDisconnected", conv.ConversationId);

                    // The disconnect is attributed to the agent, with reason EndChat.
                    var endInfoArg = new ZalriRex.Data.ContactDisconnected
                    {
                        ContactId = conv.ConversationId,
                        DisconnectParty = ZalriRex.Data.DisconnectParty.Agent,
                        MappedReason = MappedReason.EndChat
                    };
                    m_Dispatcher.TriggerItem(DispatcherItemTypes.IXN, conv.ConversationId, "@@StatEvent", endInfoArg);

                    // The leave prompt is formatted with the display name as {0} and an empty {1}.
                    var leavePromptText = m_AdminAccess.GetPromptText(conv.Activity.LeavePrompt, MediaType.Messaging, conv.Language);
                    foreach (var member in conv.Members)
                    {
                        if (member.AgentId == agentId)
                        {
                            // Passes true as the last argument, while OnForward passes false when
                            // it removes the forwarding agent.
                            conv.RemoveMember(member, String.Format(leavePromptText, member.DisplayName, ""), true);
                            break;
                        }
                    }
                }
            }
            catch { }
        }

        #endregion

        #region Holding and retrieving the chat

        private void OnHold(DispatcherItemTypes itemType, string itemId, string triggerId, object parameters)
        {
            try
            {
                string realItem = itemType == DispatcherItemTypes.IXN ? itemId : parameters as string;
                string accessory = itemType == DispatcherItemTypes.IXN ? parameters as string : itemId;

                if (m_Dispatcher.GetItemData(DispatcherItemTypes.IXN, realItem, "@@ControllerId") as string == base.PluginSettings.PluginId)
                {
                    ChatConversation conv = ChatConversation.GetConversation(this, realItem);
                    if (conv != null)
                    {
                        // The customer list is built from members without an agent id and fills
                        // {1} of the hold prompt.
                        StringBuilder customerList = new StringBuilder();
                        foreach (var m in conv.Members)
                        {
                            if (string.IsNullOrEmpty(m.AgentId))
                            {
                                if (customerList.Length > 0) customerList.Append(", ");
                                customerList.Append(m.DisplayName);
                            }
                        }

                        // Only the first member whose agent id exactly equals the accessory id is
                        // used. With no match, no prompt is resolved and nothing is said or
                        // notified.
                        foreach (var member in conv.Members)
                        {
                            if (member.AgentId == accessory)
                            {
                                var holdPromptText = m_AdminAccess.GetPromptText(conv.Activity.HoldPrompt, MediaType.Messaging, conv.Language);
                                // {0} is the agent's display name and {1} the customer list.
                                conv.Say(member, -1, new MessagingMessage.MessagingTextContentPayload(String.Format(holdPromptText, member.DisplayName, customerList.ToString())));
                                conv.NotifyEvent(member, -1, ChatEventType.Hold);
                                break;
                            }
                        }
                    }
                }
            }
            catch { }
        }

        private void OnRetrieve(DispatcherItemTypes itemType, string itemId, string triggerId, object parameters)
        {
            try
            {
                string realItem = itemType == DispatcherItemTypes.IXN ? itemId : parameters as string;
                string accessory = itemType == DispatcherItemTypes.IXN ? parameters as string : itemId;

                if (m_Dispatcher.GetItemData(DispatcherItemTypes.IXN, realItem, "@@ControllerId") as string == base.PluginSettings.PluginId)
                {
                    ChatConversation conv = ChatConversation.GetConversation(this, realItem);
                    if (conv != null)
                    {
                        StringBuilder customerList = new StringBuilder();
                        foreach (var m in conv.Members)
                        {
                            if (string.IsNullOrEmpty(m.AgentId))
                            {
                                if (customerList.Length > 0) customerList.Append(", ");
                                customerList.Append(m.DisplayName);
                            }
                        }

                        foreach (var member in conv.Members)
                        {
                            // The agent id must match exactly; no other member is checked after
                            // the first match.
                            if (member.AgentId == accessory)
                            {
                                var retreivePromptText = m_AdminAccess.GetPromptText(conv.Activity.RetrievePrompt, MediaType.Messaging, conv.Language);
                                // Formatted like the hold prompt: {0} is the agent's name and {1}
                                // the customer list.
                                conv.Say(member, -1, new MessagingMessage.MessagingTextContentPayload(String.Format(retreivePromptText, member.DisplayName, customerList.ToString())));
                                conv.NotifyEvent(member, -1, ChatEventType.Retrieve);
                                break;
                            }
                        }
                    }
                }
            }
            catch { }
        }

        #endregion

        #region Forwarding the chat

        private void OnForward(DispatcherItemTypes itemType, string itemId, string triggerId, object parameters)
        {
            try
            {
                // parameters is either a string array of [other item id, destination] or a single
                // string. The destination is read from parms[1], so with the single-string form
                // that read throws and the catch ends the handler without effect.
                string[] parms = parameters is string[] ? (string[])parameters : new string[] { parameters as string };

                // As in the other handlers, realItem ends up as the conversation id and accessory
                // as the agent id, whichever item type raised the trigger.
                string realItem = itemType == DispatcherItemTypes.IXN ? itemId : parms[0];
                string accessory = itemType == DispatcherItemTypes.IXN ? parms[0] : itemId;

                if (m_Dispatcher.GetItemData(DispatcherItemTypes.IXN, realItem, "@@ControllerId") as string == base.PluginSettings.PluginId)
                {
                    ChatConversation conv = ChatConversation.GetConversation(this, realItem);
                    if (conv != null)
                    {
                        // The destination is tried, in order, as an agent id, an agent account, a
                        // queue short code and a queue id. The first match's Id becomes the new
                        // @@Queue, so forwarding to an agent queues the chat under that agent's
                        // id.
                        string forwardedQueueId = null;
                        ZalriRex.Admin.Agent otherAgent = m_AdminAccess.GetAgent(parms[1]);
                        if (otherAgent != null)
                        {
                            forwardedQueueId = otherAgent.Id;
                        }
                        else
                        {
                            // try to find the agent by account
                            otherAgent = m_AdminAccess.GetAgentByAccount(parms[1]);
                            if (otherAgent != null)
                            {
                                forwardedQueueId = otherAgent.Id;
                            }
                            else
                            {
                                ZalriRex.Admin.Queue otherQueue = m_AdminAccess.GetQueueByShortCode(parms[1]);
                                if (otherQueue != null)
                                {
                                    forwardedQueueId = otherQueue.Id;
                                }
                                else
                                {
                                    otherQueue = m_AdminAccess.GetQueue(parms[1]);
                                    if (otherQueue != null)
                                    {
                                        forwardedQueueId = otherQueue.Id;
                                    }
                                }
                            }
                        }

                        // When no destination matches, the forwarding agent gets a warning and the
                        // chat stays as it is.
                        if (String.IsNullOrEmpty(forwardedQueueId))
                        {
                            m_Dispatcher.SetAgentWarning(accessory, "Invalid destination");
                            return;
                        }

                        // @@ForwardingAgent is written before the @@Enqueue trigger, so OnEnqueued
                        // can read it and disconnect the forwarding agent once the chat is back in
                        // queue.
                        m_Dispatcher.SetItemData(DispatcherItemTypes.IXN, realItem, new string[] { "@@Queue", "@@ForwardingAgent" }, new object[] { forwardedQueueId, accessory });
                        m_Dispatcher.TriggerItem(DispatcherItemTypes.IXN, realItem, "@@Enqueue", accessory);

                        // Only the forwarding agent's member is removed; the customer stays in the
                        // conversation while it waits again.
                        foreach (var member in conv.Members)
                        {
                            if (member.AgentId == accessory)
                            {
                                var forwardPromptText = m_AdminAccess.GetPromptText(conv.Activity.ForwardPrompt, MediaType.Messaging, conv.Language);
                                // The forward prompt is formatted with the agent's display name as
                                // {0} and an empty {1}.
                                conv.RemoveMember(member, String.Format(forwardPromptText, member.DisplayName, ""), false);
                                break;
                            }
                        }
                    }
                }
            }
            catch { }
        }

        #endregion

        #region Notify contact initiated and terminated

        /// <summary>
        /// Runs when the dispatcher reports that an agent has started handling the contact. The
        /// conversation is dequeued and an AgentProcessing stat is published with the agent and
        /// team.
        /// </summary>
        private void OnContactInitiated(DispatcherItemTypes itemType, string itemId, string triggerId, object parameters)
        {
            try
            {
                // For an AGENT trigger, parameters must be an object array whose first element is
                // the conversation id. Any other shape throws, and the catch drops the trigger.
                string realItem = itemType == DispatcherItemTypes.IXN ? itemId : (parameters as object[])[0] as string;
                string accessory = itemType == DispatcherItemTypes.IXN ? parameters as string : itemId;

                if (m_Dispatcher.GetItemData(DispatcherItemTypes.IXN, realItem, "@@ControllerId") as string == base.PluginSettings.PluginId)
                {
                    ChatConversation conversation = ChatConversation.GetConversation(this, realItem);

                    if (conversation != null)
                    {
                        // The dequeue happens before the stat is published, so the queue state is
                        // already cleared when AgentProcessing is recorded.
                        m_Dispatcher.TriggerItem(DispatcherItemTypes.IXN, realItem, "@@Dequeue", null);

                        // @@Team is index 5 of the requested names and fills TeamId.
                        object[] values = m_Dispatcher.GetItemData(DispatcherItemTypes.IXN, realItem, new string[] { "@@Queue", "@@Position", "@@EstimatedWait", "@@SecurePosition", "@@SecureEstimatedWait", "@@Team" });

                        int[] integers = new int[values.Length];
                        for (int i = 0; i < values.Length; i++) int.TryParse(values[i] as string, out integers[i]);

                        AgentProcessing agentProcessing = new AgentProcessing
                        {
                            ContactId = realItem,
                            AgentId = accessory,
                            TeamId = values[5] as string,
                        };
                        m_Dispatcher.TriggerItem(DispatcherItemTypes.IXN, realItem, "@@StatEvent", agentProcessing);
                    }
                }
            }
            catch { }
        }

        private void OnContactTerminated(DispatcherItemTypes itemType, string itemId, string triggerId, object parameters)
        {
            try
            {
                // The partner id may arrive either as a plain string or as the first element of an
                // object array, for both trigger orders. An empty array leaves it null.
                string realItem, accessory;
                if (itemType == DispatcherItemTypes.IXN)
                {
                    realItem = itemId;
                    accessory = parameters as string;
                    if (accessory == null)
                    {
                        var ps = parameters as object[];
                        if (ps != null && ps.Length > 0)
                            accessory = ps[0] as string;
                    }
                }
                else
                {
                    realItem = parameters as string;
                    if (realItem == null)
                    {
                        var ps = parameters as object[];
                        if (ps != null && ps.Length > 0)
                            realItem = ps[0] as string;
                    }
                    accessory = itemId;
                }

                if (m_Dispatcher.GetItemData(DispatcherItemTypes.IXN, realItem, "@@ControllerId") as string == base.PluginSettings.PluginId)
                {
                    ChatConversation conv = ChatConversation.GetConversation(this, realItem);
                    if (conv != null)
                    {
                        // This pass also builds the customer list for the bye prompt. Agent ids
                        // are compared case-insensitively here, while hold, retrieve and forward
                        // use exact comparison.
                        bool found = false;
                        StringBuilder customerList = new StringBuilder();
                        foreach (var m in conv.Members)
                        {
                            if (string.IsNullOrEmpty(m.AgentId))
                            {
                                if (customerList.Length > 0) customerList.Append(", ");
                                customerList.Append(m.DisplayName);
                            }
                            else if (m.AgentId.Equals(accessory, StringComparison.OrdinalIgnoreCase))
                            {
                                found = true;
                            }
                        }
                        // If the agent is no longer a member, for example after AgentHangup
                        // removed it, nothing further happens and the conversation stays alive.
                        if (found)
                        {
                            if (!String.IsNullOrEmpty(conv.Activity.ByePrompt))
                            {
                                var byePromptText = m_AdminAccess.GetPromptText(conv.Activity.ByePrompt, MediaType.Messaging, conv.Language);
                                // The bye prompt is spoken by the first member with a non-empty
                                // agent id. With several agents present, that need not be the
                                // terminating one.
                                foreach (var member in conv.Members)
                                {
                                    if (!String.IsNullOrEmpty(member.AgentId))
                                    {
                                        conv.Say(member, -1, new MessagingMessage.MessagingTextContentPayload(String.Format(byePromptText, member.DisplayName, customerList.ToString())));
                                        break;
                                    }
                                }
                            }

                            var leavePromptText = m_AdminAccess.GetPromptText(conv.Activity.LeavePrompt, MediaType.Messaging, conv.Language);
                            // Only the first member with a non-null agent id is removed. Any other
                            // members are released together with the conversation by the Dispose
                            // below.
                            foreach (var member in conv.Members)
                            {
                                if (member.AgentId != null)
                                {
                                    conv.RemoveMember(member, String.Format(leavePromptText, member.DisplayName, ""), true);
                                    break;
                                }
                            }

                            // The dispatcher item is removed before the conversation is disposed.
                            m_Dispatcher.RemoveItem(DispatcherItemTypes.IXN, conv.ConversationId);
                            conv.Dispose();
                        }
                    }
                }
            }
            catch { }
        }

        #endregion

        #endregion

        #region Implementation of IMessagingApi

        /// <summary>
        /// True when the conversation exists, has members, and either includes an agent member or
        /// is still waiting. For example, a customer alone after the agent has left and no longer
        /// waiting gives false.
        /// </summary>
        public bool IsConversationActive(string conversationId)
        {
            ChatConversation conv = ChatConversation.GetConversation(this, conversationId);
            if (conv == null) return false;
            if (conv.Members.Count == 0) return false;

            bool agentFound = false;
            // The member scan runs under a lock on the conversation instance.
            lock (conv)
            {
                foreach (var m in conv.Members)
                {
                    if (!String.IsNullOrEmpty(m.AgentId))
                    {
                        agentFound = true;
                        break;
                    }
                }
            }

            // IsWaiting is set to false by the join action of ProcessRequestAsync.
            if (!agentFound && !conv.IsWaiting) return false;

            return true;
        }

        /// <summary>
        /// Posts plain text as the given member. Member ids are whatever was passed to AddMember: a
        /// session id, the conversation id, or ids such as "bot". Returns false when the
        /// conversation or member is unknown.
        /// </summary>
        public bool SayInConversation(string conversationId, string MemberId, string content)
        {
            ChatConversation conv = ChatConversation.GetConversation(this, conversationId);
            if (conv == null) return false;

            ChatConversation.ConversationMemberInfo m = conv.GetMember(MemberId);

            if (m == null)
            {
                return false;
            }

            conv.Say(m, -1, new MessagingMessage.MessagingTextContentPayload(content));
            return true;
        }

        public bool LeaveConversation(string conversationId, string MemberId)
        {
            ChatConversation conv = ChatConversation.GetConversation(this, conversationId);
            if (conv == null) return false;

            ChatConversation.ConversationMemberInfo m = conv.GetMember(MemberId);

            if (m == null)
            {
                return false;
            }

            conv.RemoveMember(m);

            foreach (var cm in conv.Members)
            {
                if (cm.AgentId != null)
                {
                    m_Dispatcher.TriggerItem(DispatcherItemTypes.AGENT, cm.AgentId, "@@ChatDisconnected", conv.ConversationId);
                }
            }

            return true;
        }

        /// <summary>
        /// Starts a conversation without copying any earlier history.
        /// </summary>
        public string BeginConversation(string memberId, string displayName, ChatEventHandler eventHandler, bool smsMode)
        {
            return BeginConversation(memberId, displayName, eventHandler, smsMode, (ChatConversation)null);
        }

        /// <summary>
        /// An unknown history source id resolves to null, so no history is copied.
        /// </summary>
        public string BeginConversation(string memberId, string displayName, ChatEventHandler eventHandler, bool smsMode, string initialHistorySourceId)
        {
            return BeginConversation(memberId, displayName, eventHandler, smsMode, ChatConversation.GetConversation(this, initialHistorySourceId));
        }

        /// <summary>
        /// Adds the caller as the first member; AddMember receives the negation of smsMode as its
        /// last argument. On success the history is copied if a source was given and routing starts
        /// with content type 65 in SMS mode or 1 otherwise. A refused AddMember disposes the new
        /// conversation and returns null.
        /// </summary>
        public string BeginConversation(string memberId, string displayName, ChatEventHandler eventHandler, bool smsMode, ChatConversation initialHistorySource)
        {
            ChatConversation conv = ChatConversation.NewConversation(this, null);
            if (conv.AddMember(memberId, displayName, null, null, eventHandler, !smsMode))
            {
                if (initialHistorySource != null)
                {
                    conv.CopyHistory(initialHistorySource);
                }

                BeginConversation(conv, displayName, smsMode ? 65 : 1);
                return conv.ConversationId;
            }
            else
            {
                conv.Dispose();
                return null;
            }
        }

        /// <summary>
        /// API entry for a new conversation. It picks the inbound activity of this plugin whose
        /// provider config declares an Endpoint element with id equal to request.endpoint, creates
        /// the conversation from the request and starts routing. Without an endpoint or a matching
        /// activity it logs and returns null.
        /// </summary>
        public MessagingConversation CreateConversation(string partyName, MessagingPartyType partyType, MessagingConversationCreate request)
        {
            var chatMessageJson = JsonConvert.SerializeObject(request, new StringEnumConverter());
            Log("Conversation create " + chatMessageJson);

            InboundActivity convActivity = null;

            Uri notificationUri = null;
            // A malformed notification URI is logged, and the conversation goes on without one.
            if (!String.IsNullOrEmpty(request.notificationUri))
            {
                try
                {
                    notificationUri = new Uri(request.notificationUri);
                }
                catch (Exception ex)
                {
                    BaseApplication.Monitoring.Log(ex, "messaging");
                }
            }
            if (request.endpoint != null)
            {
                // The loop does not break, so if several activities declare the same endpoint id
                // the last one enumerated is used.
                foreach (var activity in m_AdminAccess.GetActivitiesByPluginId(base.PluginSettings.PluginId))
                {
                    if (activity is ZalriRex.Admin.InboundActivity chatActivity)
                    {
                        if (chatActivity.ProviderConfigSettings != null && chatActivity.ProviderConfigSettings.SelectNodes("/Root/Config/Endpoint").OfType<System.Xml.XmlElement>().Any(e => e.GetAttributeNode("id")?.Value == request.endpoint))
                        {
                            convActivity = chatActivity;
                        }
                    }
                }
                if (convActivity != null)
                {
                    var conv = ChatConversation.NewConversation(this, convActivity, request);
                    // The customer member's id is the conversation id itself, which is why the
                    // handlers and SendMessage find the customer with GetMember(conversationId).
                    // Its events go to ConvEventHandler.
                    if (conv.AddMember(conv.conversationId, partyName, null, null, new ChatEventHandler(ConvEventHandler), true, notificationUri))
                    {
                        BeginConversation(conv, partyName, 1);
                    }
                    // The conversation is returned even when AddMember fails; in that case routing
                    // was never started.
                    return conv;
                }
            }

            BaseApplication.Monitoring.Log(string.Format("No activity matching {0}!", request.endpoint), "messaging", MonitoringLevel.NormalVerbose);
            return null;
        }

        /// <summary>
        /// Event sink for customers created by CreateConversation. It builds a notification from
        /// the chat event and posts it as JSON to the conversation's notification URI when the
        /// member has one. The post is started without awaiting its response.
        /// </summary>
        private void ConvEventHandler(string conversationId, ChatEvent chatEvent)
        {
            var conv = ChatConversation.GetConversation(conversationId);
            if (conv != null)
            {
                var member = conv.GetMember(conversationId);
                if (member != null)
                {
                    if (member.NotificationUri != null)
                    {
                        // The shared client is created the first time any notification is needed.
                        if (HttpClient == null) HttpClient = new HttpClient();

                        var notification = new MessagingMessageNotification(conversationId, chatEvent);
                        // Events that map to neither an event nor content produce no request.
                        if (notification.@event != null || notification.content != null)
                        {
                            // Only exceptions thrown while serializing or starting the post reach
                            // this catch.
                            try
                            {
                                var notificationJson = JsonConvert.SerializeObject(notification, new StringEnumConverter());
                                BaseApplication.Monitoring.Log($"Conversation {conversationId}: Notifying {notificationJson} to {conv.notificationUri}", "messaging", MonitoringLevel.NormalVerbose);

                                HttpClient.PostAsync(conv.notificationUri,
                                                     new StringContent(notificationJson, System.Text.Encoding.UTF8, "application/json"));
                            }
                            catch (Exception ex)
                            {
                                BaseApplication.Monitoring.Log(ex, "messaging");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Entry for messages coming from the external side; they are logged as "Received".
        /// </summary>
        public MessagingMessage SendMessage(string conversationId, MessagingMessageCreate message)
        {
            return SendMessage(conversationId, message, false);
        }

        /// <summary>
        /// Resolves the sender to a member, then acts on the message. Content is spoken,
        /// conversationEnd removes the sender and closes the customer side, conversationUpdate
        /// writes routing data and enqueues, and presenceUpdate changes the member's state.
        /// BeginConversation calls this with fromNCS true to end or prompt a closed conversation.
        /// Returns null for an unknown conversation and throws for an unknown sender.
        /// </summary>
        internal MessagingMessage SendMessage(string conversationId, MessagingMessageCreate message, bool fromNCS)
        {
            MessagingMessage messagingMessage = null;

            ChatConversation conv = ChatConversation.GetConversation(conversationId);
            var chatMessageJson = JsonConvert.SerializeObject(message, new StringEnumConverter());
            if (fromNCS)
                BaseApplication.Monitoring.Log($"Conversation {conversationId}: Send {chatMessageJson}", "messaging", MonitoringLevel.NormalVerbose);
            else
                BaseApplication.Monitoring.Log($"Conversation {conversationId}: Received {chatMessageJson}", "messaging", MonitoringLevel.NormalVerbose);

            if (conv != null)
            {
                ChatConversation.ConversationMemberInfo member = null;
                // Bot and assistant senders are added with fixed display names, and the final else
                // branch resolves them through GetMember(senderId).
                if ("bot" == message.senderId)
                {
                    conv.AddMember(message.senderId, "Bot");
                }

                if ("assistant" == message.senderId)
                {
                    conv.AddMember(message.senderId, "Assistant");
                }

                // "agent" maps to the first agent member already present. If there is none, a
                // member with id and agent id "agent" is added and used.
                if ("agent" == message.senderId)
                {
                    member = conv.GetFirstAgentMember();
                    if (member == null)
                    {
                        conv.AddMember(message.senderId, "Agent", "agent", null, null, true);
                        member = conv.GetMember(message.senderId);
                    }
                }
                else if ("client" == message.senderId)
                {
                    member = conv.GetMember(conversationId);
                }
                else
                {
                    // A null sender also falls back to the customer member under the conversation
                    // id.
                    member = conv.GetMember(message.senderId ?? conversationId);
                }

                if (member != null)
                {
                    messagingMessage = new MessagingMessage(conversationId, conversationId, message);
                }
                else
                {
                    // An unresolved sender throws to the caller before anything is spoken or
                    // changed.
                    throw new Exception($"Conversation {conversationId}: Member {message.senderId} not found");
                }

                if (messagingMessage.content != null)
                {
                    // A content message first returns the sender to idle and announces the State
                    // change, so a "typing" state set by notify ends before the text appears.
                    if (member.State != MemberState.idle)
                    {
                        member.State = MemberState.idle;
                        conv.NotifyEvent(member, -1, ChatEventType.State, member.State.ToString());
                    }
                    conv.Say(member, -1, messagingMessage.content);
                }
                else if (messagingMessage.@event != null)
                {
                    // Ending the conversation: the sender goes idle, a Leave event is sent and the
                    // sender is removed with the leave prompt. A still-waiting conversation is
                    // then dequeued and every agent member is disconnected.
                    if(messagingMessage.@event.eventType == MessagingEventType.conversationEnd)
                    {
                        if (member.State != MemberState.idle)
                        {
                            member.State = MemberState.idle;
                            conv.NotifyEvent(member, -1, ChatEventType.State, member.State.ToString());
                        }
                        conv.NotifyEvent(member, -1, ChatEventType.Leave);
                        var leavePromptText = m_AdminAccess.GetPromptText(conv.Activity.LeavePrompt, MediaType.Messaging, conv.Language);
                        // Passes true as the last argument, as AgentHangup and
                        // WebMemberDisconnected do.
                        conv.RemoveMember(member, String.Format(leavePromptText, member.DisplayName, ""), true);

                        if (conv.IsWaiting)
                        {
                            m_Dispatcher.TriggerItem(DispatcherItemTypes.IXN, conv.ConversationId, "@@Dequeue", null);
                        }

                        foreach (var cm in conv.Members)
                        {
                            if (cm.AgentId != null)
                            {
                                m_Dispatcher.TriggerItem(DispatcherItemTypes.AGENT, cm.AgentId, "@@ChatDisconnected", conv.ConversationId);
                            }
                        }

                        // The disconnect is attributed to the customer, with reason EndChat.
                        var endInfoArg = new ZalriRex.Data.ContactDisconnected
                        {
                            ContactId = conv.ConversationId,
                            DisconnectParty = ZalriRex.Data.DisconnectParty.Customer,
                            MappedReason = MappedReason.EndChat
                        };
                        m_Dispatcher.TriggerItem(DispatcherItemTypes.IXN, conv.ConversationId, "@@StatEvent", endInfoArg);

                        // If no agent ever connected (HandledByAgent is set only in
                        // OnDistributionFound), the item and conversation are released here.
                        // Otherwise they are left for the agent-side handlers such as
                        // OnContactTerminated.
                        if (!conv.HandledByAgent)
                        {
                            m_Dispatcher.RemoveItem(DispatcherItemTypes.IXN, conv.ConversationId);
                            try
                            {
                                conv.Dispose();
                            }
                            catch { }
                        }
                    }
                    else if (messagingMessage.@event.eventType == MessagingEventType.conversationUpdate)
                    {
                        // Set only when a languages array is written to @@Language. It stops
                        // event.language from replacing that value further down.
                        bool skillsChanged = false;
                        #region Custom data
                        if (messagingMessage.@event.eventData != null)
                        {
                            try
                            {
                                // eventData must be a Dictionary<string, object>; any other shape
                                // skips all custom data.
                                var cdata = messagingMessage.@event.eventData as Dictionary<string, Object>;
                                if (cdata != null)
                                {
                                    if (cdata.ContainsKey("queue"))
                                    {
                                        // A non-string or empty queue value leaves @@Queue
                                        // unchanged.
                                        string cur = (cdata["queue"] as string);
                                        if (!String.IsNullOrEmpty(cur))
                                        {
                                            m_Dispatcher.SetItemData(DispatcherItemTypes.IXN, conv.ConversationId, "@@Queue", cur);
                                            BaseApplication.Monitoring.Log($"Conversation {conversationId}: Set @@Queue to {cur}", "messaging", MonitoringLevel.NormalVerbose);
                                        }
                                    }
                                    if (cdata.ContainsKey("skills"))
                                    {
                                        object skills = cdata["skills"];
                                        if (skills != null)
                                        {
                                            // Only a JArray is read. Any other value under
                                            // "skills" is ignored.
                                            JArray jsk = skills as JArray;
                                            if (jsk != null)
                                            {
                                                List<string> cur = new List<string>();
                                                foreach (var skill in jsk)
                                                {
                                                    // Each object skill becomes "id level minLevel
                                                    // (decreaseDuration)", with defaults 100, 0 and 0.
                                                    if (skill.Type == JTokenType.Object)
                                                    {
                                                        var obj = (skill as JObject);
                                                        var skillId = ((skill as JObject)?["id"])?.ToString();
                                                        var skillLevel = obj["level"]?.Value<int>() ?? 100;
                                                        var skillMinLevel = obj["minLevel"]?.Value<int>() ?? 0;
                                                        var skillSilenceDuration = obj["decreaseDuration"]?.Value<int>() ?? 0;
                                                        
                                                        cur.Add(string.Format("{0} {1} {2} ({3})", skillId, skillLevel, skillMinLevel, skillSilenceDuration));
                                                    }
                                                    else if (skill.Type == JTokenType.String)
                                                    {
                                                        // A plain string skill gets the default levels. For
                                                        // example, [{"id":"S1","level":80},"S2"] gives "S1
                                                        // 80 0 (0) S2 100 0 (0)". Tokens that are neither
                                                        // objects nor strings are skipped.
                                                        var skillId = skill.Value<string>();
                                                        cur.Add(skillId + " 100 0 (0)");
                                                    }
                                                }
                                                // An array without usable entries leaves @@Skills
                                                // untouched.
                                                if (cur.Count > 0)
                                                {
                                                    var skillsString = string.Join(" ", cur);
                                                    m_Dispatcher.SetItemData(DispatcherItemTypes.IXN, conv.ConversationId, "@@Skills", skillsString);
                                                    BaseApplication.Monitoring.Log($"Conversation {conversationId}: Set @@Skills to {skillsString}", "messaging", MonitoringLevel.NormalVerbose);
                                                }
                                            }
                                        }
                                    }
                                    if (cdata.ContainsKey("languages"))
                                    {
                                        object languages = cdata["languages"];
                                        if (languages != null)
                                        {
                                            JArray jls = languages as JArray;
                                            if (jls != null)
                                            {
                                                List<string> cur = new List<string>();
                                                // Languages use the same "id level minLevel
                                                // (decreaseDuration)" format and defaults as skills,
                                                // and are joined with spaces into @@Language.
                                                foreach (var language in jls)
                                                {
                                                    if (language.Type == JTokenType.Object)
                                                    {
                                                        var obj = (language as JObject);
                                                        var languageId = ((language as JObject)?["id"])?.ToString();
                                                        var languageLevel = obj["level"]?.Value<int>() ?? 100;
                                                        var languageMinLevel = obj["minLevel"]?.Value<int>() ?? 0;
                                                        var languageSilenceDuration = obj["decreaseDuration"]?.Value<int>() ?? 0;
                                                        cur.Add(string.Format("{0} {1} {2} ({3})", languageId, languageLevel, languageMinLevel, languageSilenceDuration));
                                                    }
                                                    else if (language.Type == JTokenType.String)
                                                    {
                                                        var languageId = language.Value<string>();
                                                        cur.Add(languageId + " 100 0 (0)");
                                                    }
                                                }
                                                if (cur.Count > 0)
                                                {
                                                    var languageString = string.Join(" ", cur);
                                                    m_Dispatcher.SetItemData(DispatcherItemTypes.IXN, conv.ConversationId, "@@Language", languageString);
                                                    BaseApplication.Monitoring.Log($"Conversation {conversationId}: Set @@Language to {languageString}", "messaging", MonitoringLevel.NormalVerbose);
                                                    // skillsChanged is set only here, by languages, not
                                                    // by the skills block above.
                                                    skillsChanged = true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Log($"Error parsing eventData: {ex.Message}");
                            }
                        }
                        #endregion
                        #region Chat Context
                        // A non-empty description is passed to members as a Summary event.
                        if (!string.IsNullOrEmpty(messagingMessage.@event.description))
                        {
                            conv.NotifyEvent(member, -1, ChatEventType.Summary, messagingMessage.@event.description);
                        }
                        // All context values are collected here and written in a single
                        // SetItemData call after the customer, context and preferences data.
                        Dictionary<string, object> parameters = new Dictionary<string, object>();
                        // event.language becomes "lang 100 1", so "fr" gives "fr 100 1". It also
                        // becomes the conversation language used for prompts, unless a languages
                        // array has already set @@Language.
                        if (!skillsChanged && !string.IsNullOrEmpty(messagingMessage.@event.language))
                        {
                            parameters.Add("@@Language", messagingMessage.@event.language + " 100 1");
                            conv.Language = messagingMessage.@event.language;
                        }
                        if (!string.IsNullOrEmpty(messagingMessage.@event.customerId))
                        {
                            parameters.Add("@@CustomerId", messagingMessage.@event.customerId);
                        }
                        // The customer description becomes @@Originator and the display name of
                        // the customer member under the conversation id.
                        if (!string.IsNullOrEmpty(messagingMessage.@event.customerDescription))
                        {
                            parameters.Add("@@Originator", messagingMessage.@event.customerDescription);
                            var chatConversationMemberInfo = conv.GetMember(conversationId);
                            if (chatConversationMemberInfo != null)
                            {
                                chatConversationMemberInfo.DisplayName = messagingMessage.@event.customerDescription;
                            }
                        }
                        // customer.id and customer.name replace any @@CustomerId or @@Originator
                        // set from the flat fields, and the name also replaces the customer's
                        // display name. Dictionary.Add throws on a repeated key, so an 'others'
                        // entry named "id" or "name" collides with the fixed keys added after the
                        // loop.
                        if (messagingMessage.@event.customer != null)
                        {
                            if (messagingMessage.@event.customer.others != null)
                            {
                                foreach (var kp in messagingMessage.@event.customer.others)
                                {
                                    // Each extra customer field is published under a
                                    // "messaging_customer_" prefix, so "tier" becomes
                                    // messaging_customer_tier.
                                    parameters.Add("messaging_customer_" + kp.Key, kp.Value);
                                }
                            }
                            parameters.Add("messaging_customer_id", messagingMessage.@event.customer.id);
                            if (parameters.ContainsKey("@@CustomerId"))
                            {
                                parameters["@@CustomerId"] = messagingMessage.@event.customer.id;
                            }
                            else
                            {
                                parameters.Add("@@CustomerId", messagingMessage.@event.customer.id);
                            }
                            parameters.Add("messaging_customer_name", messagingMessage.@event.customer.name);
                            if (parameters.ContainsKey("@@Originator"))
                            {
                                parameters["@@Originator"] = messagingMessage.@event.customer.name;
                            }
                            else
                            {
                                parameters.Add("@@Originator", messagingMessage.@event.customer.name);
                            }
                            var chatConversationMemberInfo = conv.GetMember(conversationId);
                            if (chatConversationMemberInfo != null)
                            {
                                chatConversationMemberInfo.DisplayName = messagingMessage.@event.customer.name;
                            }
                        }
                        // Context fields are published with a "messaging_context_" prefix. The
                        // four named fields are always added, even when they are null.
                        if (messagingMessage.@event.context != null)
                        {
                            if (messagingMessage.@event.context.others != null)
                            {
                                foreach (var kp in messagingMessage.@event.context.others)
                                {
                                    parameters.Add("messaging_context_" + kp.Key, kp.Value);
                                }
                            }
                            parameters.Add("messaging_context_description", messagingMessage.@event.context.description);
                            parameters.Add("messaging_context_issueType", messagingMessage.@event.context.issueType);
                            parameters.Add("messaging_context_priority", messagingMessage.@event.context.priority);
                            parameters.Add("messaging_context_source", messagingMessage.@event.context.source);
                        }
                        // A preferred language takes priority over event.language and replaces any
                        // @@Language already collected, including one set by a languages array.
                        if (messagingMessage.@event.preferences != null)
                        {
                            if (messagingMessage.@event.preferences.language != null)
                            {
                                if (parameters.ContainsKey("@@Language"))
                                {
                                    parameters["@@Language"] = messagingMessage.@event.preferences.language + " 100 1";
                                }
                                else
                                {
                                    parameters.Add("@@Language", messagingMessage.@event.preferences.language + " 100 1");
                                }
                                conv.Language = messagingMessage.@event.preferences.language;
                            }
                        }

                        // Keys and Values of the same dictionary enumerate in matching order, so
                        // names and values stay paired.
                        m_Dispatcher.SetItemData(DispatcherItemTypes.IXN, conversationId, parameters.Keys.ToArray(), parameters.Values.ToArray());
                        #endregion
                        #region Prepocessor
                        // A pending preprocessor is closed with an EndIVR stat and its id cleared,
                        // so a second update does not end it again. BeginConversation records the
                        // id when it asks for the preprocessor.
                        if (!string.IsNullOrEmpty(conv.PreprocessorIvrId))
                        {
                            var preprocessorIvrInfo = new ZalriRex.Data.EndIVR
                            {
                                ContactId = conv.ConversationId,
                                IvrId = conv.PreprocessorIvrId
                            };

                            m_Dispatcher.TriggerItem(DispatcherItemTypes.IXN, conv.ConversationId, "@@StatEvent", preprocessorIvrInfo);

                            conv.PreprocessorIvrId = null;
                        }
                        // After the preprocessor step the conversation is enqueued. Only a
                        // successful trigger sets the wait message from the music prompt, with an
                        // empty {0} and the customer's display name as {1}.
                        if (m_Dispatcher.TriggerItem(DispatcherItemTypes.IXN, conv.ConversationId, "@@Enqueue", null))
                        {
                            Log(string.Format("Conversation {0} wait state switched from {1} to {2}", conv.ConversationId, conv.IsWaiting, true));
                            var waitingPromptText = m_AdminAccess.GetPromptText(conv.Activity.MusicPrompt, MediaType.Messaging, conv.Language);
                            conv.SetWaitMessage(String.Format(waitingPromptText, "", conv.GetMember(conversationId)?.DisplayName));
                        }
                        #endregion
                    }
                    else if (messagingMessage.@event.eventType == MessagingEventType.presenceUpdate)
                    {
                        // eventData must be a string naming a MemberState value, and Enum.Parse
                        // compares case-sensitively. Anything else throws, the exception is
                        // swallowed and the state is kept.
                        var availability = member.State;
                        try
                        {
                             availability = (MemberState)Enum.Parse(typeof(MemberState), (String)messagingMessage.@event.eventData);
                        }
                        catch { }
                        // Only a real change is stored and announced as a State event.
                        if (availability != member.State)
                        {
                            member.State = availability;
                            conv.NotifyEvent(member, -1, ChatEventType.State, member.State.ToString());
                        }
                    }
                }
            }
            else
            {
                Log("Conversation with id " + conversationId + " cannot be found!");
            }

            return messagingMessage;
        }

        /// <summary>
        /// Blocking counterpart of ConvEventHandler. It posts the event as JSON to the notification
        /// URI, waits for the reply and returns its body text. Returns null for an unknown
        /// conversation, a member without a notification URI, or any failure.
        /// </summary>
        public string SendChatEvent(string conversationId, ChatEvent content)
        {
            var conv = ChatConversation.GetConversation(conversationId);
            if (conv != null)
            {
                var member = conv.GetMember(conversationId);
                if (member != null)
                {
                    if (member.NotificationUri != null)
                    {
                        if (HttpClient == null) HttpClient = new HttpClient();

                        try
                        {
                            JsonConverter[] serializerOptions = { new StringEnumConverter() };

                            var notificationJson = JsonConvert.SerializeObject(new MessagingMessageNotification(conversationId, content), serializerOptions);
                            BaseApplication.Monitoring.Log($"Conversation {conversationId}: Sending {notificationJson} to {conv.notificationUri}", "messaging", MonitoringLevel.NormalVerbose);

                            // .Result blocks the calling thread until the HTTP exchange and the
                            // body read complete.
                            var response = HttpClient.PostAsync(conv.notificationUri, new StringContent(notificationJson, Encoding.UTF8, "application/json")).Result;
                            var responseText = response?.Content?.ReadAsStringAsync().Result;
                            if (responseText != null)
                            {
                                BaseApplication.Monitoring.Log($"Conversation {conversationId}: Received response {responseText}", "messaging", MonitoringLevel.NormalVerbose);
                                return responseText;
                            }
                            else
                            {
                                BaseApplication.Monitoring.Log($"Conversation {conversationId}: No response received ({response?.StatusCode.ToString() ?? "null"})", "messaging", MonitoringLevel.NormalVerbose);
                            }
                        }
                        catch (Exception ex)
                        {
                            BaseApplication.Monitoring.Log(ex);
                        }
                    }
                }
            }
            return null;
        }

        #endregion

        /// <summary>
        /// Gives callers of the messaging API the shared monitoring instance.
        /// </summary>
        public IMonitoring ChatMonitoring => BaseApplication.Monitoring;

        #region Overrides of BaseApplication

        /// <summary>
        /// After base loading succeeds, registers the four agent-side conversation functions with
        /// the domain's agent session manager. A missing manager is only logged, and registration
        /// errors are logged while Load still returns true.
        /// </summary>
        public override bool Load(string appID, IApplicationDefinition appDefinition)
        {
            if (base.Load(appID, appDefinition))
            {
                Log($"Loading application with settings {PluginSettings}");
                if (Domain["AgentSessionManager"] != null)
                {
                    try
                    {
                        var agentSessionManager = (Belnolia.Applications.ClientApp)Domain["AgentSessionManager"];

                        var messagingExtendedFunctions = new List<IExtensionFunction>();
                        messagingExtendedFunctions.Add(new JoinConversation());
                        messagingExtendedFunctions.Add(new SayInConversation());
                        messagingExtendedFunctions.Add(new LeaveConversation());
                        messagingExtendedFunctions.Add(new SpyConversation());

                        foreach (var func in messagingExtendedFunctions)
                        {
                            // An already registered function is unregistered first, so loading
                            // again does not leave a double registration.
                            if (agentSessionManager.IsExtensionFunctionRegistered(func))
                            {
                                agentSessionManager.UnregisterExtensionFunction(func);
                            }

                            agentSessionManager.RegisterExtensionFunction(func);
                        }

                    Log("Chat extensions registered with agent session manager");
                    }
                    catch (Exception e)
                    {
                        Log(e.ToString());
                    }
                }
                else
                    Log("No agent session manager available, chat extensions not registered");

                return true;
            }
            return false;
        }
    
        /// <summary>
        /// Startup, start watching observable parameters.
        /// </summary>
        public override bool Start()
        {
            // A missing dispatcher is only logged, and the client below is still built from a null
            // IDispatcher.
            if (Domain["Dispatcher"] == null)
                Log("\tNo dispatcher provided by domain");

            // Watches IXN and AGENT items for all event types, with data reported on change.
            m_Dispatcher = new DispatcherClient(Domain["Dispatcher"] as IDispatcher, DispatcherItemTypes.IXN | DispatcherItemTypes.AGENT, DispatcherEventTypes.All, DispatcherDataModes.OnChange);

            if (m_Dispatcher == null)
            {
                Log("\tUnable to create dispatcher client");
                return false;
            }
            m_Dispatcher.AddItem(DispatcherItemTypes.API, "MessagingPersistentData");
            // Without admin access Start fails before any trigger is registered, so no handler can
            // run.
            m_AdminAccess = Domain["AdminAccess"] as ZalriRex.Admin.AdminAccess;
            if (m_AdminAccess == null)
            {
                Log("Could not start sample controller addon because there is no available admin access module");
                return false;
            }

            // These three triggers are registered for IXN items only, so their handlers always
            // receive a conversation id as itemId.
            m_Dispatcher.RegisterTriggerTarget(DispatcherItemTypes.IXN, "@@Enqueued", new DispatcherTriggerDelegate(OnEnqueued));
            m_Dispatcher.RegisterTriggerTarget(DispatcherItemTypes.IXN, "@@Dequeued", new DispatcherTriggerDelegate(OnDequeued));
            m_Dispatcher.RegisterTriggerTarget(DispatcherItemTypes.IXN, "@@DistributionFound", new DispatcherTriggerDelegate(OnDistributionFound));

            // These are registered without an item type, so they fire for IXN and AGENT items
            // alike. That is why their handlers swap the meanings of itemId and parameters.
            m_Dispatcher.RegisterTriggerTarget("@@DoHangup", new DispatcherTriggerDelegate(OnHangup));
            m_Dispatcher.RegisterTriggerTarget("@@DoHold", new DispatcherTriggerDelegate(OnHold));
            m_Dispatcher.RegisterTriggerTarget("@@DoRetrieve", new DispatcherTriggerDelegate(OnRetrieve));
            m_Dispatcher.RegisterTriggerTarget("@@DoForward", new DispatcherTriggerDelegate(OnForward));

            m_Dispatcher.RegisterTriggerTarget("@@ContactInitiated", new DispatcherTriggerDelegate(OnContactInitiated));
            m_Dispatcher.RegisterTriggerTarget("@@ContactTerminated", new DispatcherTriggerDelegate(OnContactTerminated));

            Log("Starting...");

            // The base start runs only after all triggers are in place.
            return base.Start();
        }

        /// <summary>
        /// Handle PluginSettingsChanged event from base class
        /// </summary>
        /// <remarks>
        /// Not much interesting here - we just log.
        /// </remarks>
        public override void PluginSettingsChanged(MessagingSettings oldValue, MessagingSettings newValue)
        {
            Log("Settings changed");
        }


        /// <summary>
        /// Close down
        /// </summary>
        public override bool Unload()
        {
            Log("Unloading...");
            // unregister event hooks
            if (m_Dispatcher != null)
            {
                // Registering null for each trigger name used in Start detaches every handler
                // before the base unload.
                m_Dispatcher.RegisterTriggerTarget(DispatcherItemTypes.IXN, "@@Enqueued", (DispatcherEventDelegate)null);
                m_Dispatcher.RegisterTriggerTarget(DispatcherItemTypes.IXN, "@@Dequeued", (DispatcherEventDelegate)null);
                m_Dispatcher.RegisterTriggerTarget(DispatcherItemTypes.IXN, "@@DistributionFound", (DispatcherEventDelegate)null);

                m_Dispatcher.RegisterTriggerTarget("@@DoHangup", (DispatcherEventDelegate)null);
                m_Dispatcher.RegisterTriggerTarget("@@DoHold", (DispatcherEventDelegate)null);
                m_Dispatcher.RegisterTriggerTarget("@@DoRetrieve", (DispatcherEventDelegate)null);
                m_Dispatcher.RegisterTriggerTarget("@@DoForward", (DispatcherEventDelegate)null);

                m_Dispatcher.RegisterTriggerTarget("@@ContactInitiated", (DispatcherEventDelegate)null);
                m_Dispatcher.RegisterTriggerTarget("@@ContactTerminated", (DispatcherEventDelegate)null);
            }

            if (base.Unload())
            {
                return true;
            }
            return false;
        }

        #region Processing HTTP requests

        public override void ProcessRequest(IHttpRequest request)
        {
            // Synchronous entry from the base class; it blocks until the async handler finishes.
            ProcessRequestAsync(request).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Web chat protocol handler. getEndpoints and getContexts return JSON. A bare or
        /// activity-only query stores the activity in the session. Every other action acts on a
        /// conversation found through conversationid and on the member tied to the session id;
        /// errors inside the action block end in 404.
        /// </summary>
        public async Task ProcessRequestAsync(IHttpRequest request)
        {
            if (request.Session == null)
            {
                request.Reject(500, "<html><head></head><body><h2>No valid session</h2></body></html>");
                return;
            }

            // The handler is hooked once per new session, so a closed browser session disconnects
            // its members from every conversation.
            if (request.Session.IsNewSession)
                request.Session.SessionClosed += OnSessionClosed;

            if (m_AdminAccess == null)
            {
                // If Start could not obtain admin access, it is fetched again here under a lock on
                // the current AppDomain. Requests get 400 while it stays unavailable.
                lock (AppDomain.CurrentDomain)
                {
                    m_AdminAccess = Domain["AdminAccess"] as ZalriRex.Admin.AdminAccess;
                }

                if (m_AdminAccess == null)
                {
                    request.Reject(400, "<html><head></head><body>Administrative data is not accessible</body></html>");
                    return;
                }
            }

            // parse request 
            if (request.Url.Segments.Length < 2)
            {
                // A path with fewer than two segments, such as just "/", is refused.
                request.Reject(400, "<html><head></head><body>Invalid request: " + request.Url.AbsolutePath + "</body></html>");
                return;
            }

            // parse query and start setting stuff
            SortedDictionary<string, string> query = new SortedDictionary<string, string>();
            if (!string.IsNullOrEmpty(request.Url.Query))
            {
                // Keys are lowercased and values stay raw and undecoded;
                // "?Action=say&conversationId=a=b" gives action → "say" and conversationid →
                // "a=b". SortedDictionary.Add throws on a repeated key, so a query naming the same
                // key twice fails before any action runs.
                var queries = request.Url.Query.Substring(1).Split(QuerySeparator, StringSplitOptions.RemoveEmptyEntries);
                foreach (var q in queries)
                {
                    string[] parts = q.Split(ValueSeparator, 2);
                    query.Add(parts[0].ToLowerInvariant(), parts.Length > 1 ? parts[1] : string.Empty);
                }
            }

            // The action value is compared case-sensitively here, while the later actions ignore
            // case.
            if (request.Verb.Equals("GET", StringComparison.OrdinalIgnoreCase) && query.ContainsKey("action") && query["action"].Equals("getEndpoints"))
            {
                // The "r" format gives an RFC 1123 date. Setting expires to the same moment, with
                // no-cache, keeps the JSON from being cached.
                string date = DateTime.Now.ToString("r");
                request.Response.Headers.Add("date", date);
                request.Response.Headers.Add("cache-control", "no-cache");
                request.Response.Headers.Add("expires", date);
                request.Response.Headers.Add("Content-Type", "application/json");
                try
                {
                    // Any failure while fetching or serializing the providers answers 500.
                    var providers = await ProviderInfo.GetProviders(PluginSettings);
                    var json = JsonConvert.SerializeObject(providers);
                    request.Response.SendBuffer(Encoding.UTF8.GetBytes(json));
                }
                catch (Exception ex)
                {
                    Log(ex.ToString());
                    request.Response.SendError(500);
                }
            }
            else if (request.Verb.Equals("GET", StringComparison.OrdinalIgnoreCase) && query.ContainsKey("action") && query["action"].Equals("getContexts"))
            {
                string date = DateTime.Now.ToString("r");
                request.Response.Headers.Add("date", date);
                request.Response.Headers.Add("cache-control", "no-cache");
                request.Response.Headers.Add("expires", date);
                request.Response.Headers.Add("Content-Type", "application/json");
                try
                {
                    var contexts = await ContextInfo.GetContexts(PluginSettings);
                    var json = JsonConvert.SerializeObject(contexts);
                    request.Response.SendBuffer(Encoding.UTF8.GetBytes(json));
                }
                catch (Exception ex)
                {
                    Log(ex.ToString());
                    request.Response.SendError(500);
                }
            }
            else if (string.IsNullOrEmpty(request.Url.Query) || (query.Count == 1 && query.ContainsKey("activity")))
            {
                // no query or only query is activity, just put the activity id in the session and go
                if (query.ContainsKey("activity"))
                {
                    // A page first loads with ?activity=X, and the later begin action reads that
                    // activity from the session.
                    if (request.Session.ContainsKey("activity"))
                        request.Session["activity"] = query["activity"];
                    else
                        request.Session.Add("activity", query["activity"]);
                }

                // Ends the request with status 200.
                request.Reject(200);
            }
            else if (!query.ContainsKey("action"))
            {
                // A query without an action is answered with 200 and ignored.
                request.Reject(200);
                return;
            }
            else		// all stuff here is when you have a proper query with action, etc
            {
                // we do not cache by default
                string date = DateTime.Now.ToString("r");
                // Every action response carries the same anti-caching headers.
                request.Response.Headers.Add("date", date);
                request.Response.Headers.Add("cache-control", "no-cache");
                request.Response.Headers.Add("expires", date);

                string[] requestLines = new string[0];

                // A POST body is read after waiting up to 5000 ms for it to complete. It is split
                // into lines on CR and LF with empty lines dropped. A GET, or a body not complete
                // in time, leaves requestLines empty.
                if (request.Verb.Equals("POST", StringComparison.OrdinalIgnoreCase) && request.WaitForCompletion(5000))		// not much expected here
                {
                    // request data handling
                    if (request.RawData != null)
                    {
                        requestLines = UTF8Encoding.UTF8.GetString(request.RawData).TrimEnd('\r', '\n').Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

                        // With fmt=uri each body line is decoded with the JScript unescape
                        // function, so "a%20b" becomes "a b".
                        if (query.ContainsKey("fmt") && query["fmt"] == "uri")
                        {
                            for (int i = 0; i < requestLines.Length; i++)
                            {
                                requestLines[i] = Microsoft.JScript.GlobalObject.unescape(requestLines[i]);
                            }
                        }
                    }
                }

                try
                {
                    string action = query["action"];

                    bool sendRedirect = true;

                    // Marks the session as a chat participant, so OnSessionClosed scans the
                    // conversations for it. Only the key's presence is ever checked.
                    if (!request.Session.ContainsKey("chatConversation"))
                        request.Session["chatConversation"] = "RealObjectHere";

                    // redirect defaults to true, and an unparsable value also means true. Only a
                    // case-insensitive "false" turns it off.
                    if (query.ContainsKey("redirect") && !bool.TryParse(query["redirect"], out sendRedirect))
                        sendRedirect = true;

                    if (action.Equals("begin", StringComparison.OrdinalIgnoreCase))
                    {
                        // start conversation - depending on session
                        InboundActivity act = null;
                        // The activity is looked up first as an inbound messaging activity, then
                        // as any activity cast to InboundActivity.
                        if (request.Session.ContainsKey("activity"))
                        {
                            string activity = request.Session["activity"] as string;
                            act = m_AdminAccess.GetInboundActivity(activity, MediaType.Messaging);
                            if (act == null)
                                act = m_AdminAccess.GetActivity(activity) as InboundActivity;
                        }

                        if (act == null)
                        {
                            request.Reject(400, "<html><head></head><body>No activity or inexisting activity specified!</body></html>");
                            return;
                        }

                        // The conversation is created before its first member is added, so a
                        // refused AddMember must dispose it.
                        var conv = ChatConversation.NewConversation(this, act);

                        string nickName = null;
                        string agentAccount = null;
                        // With an agent parameter, the agent account becomes the member's agent id
                        // and the nickname comes from GetAgentNickName. Otherwise the unescaped
                        // nickname parameter is used, and a missing one throws and ends in 404.
                        if (query.ContainsKey("agent"))
                        {
                            agentAccount = query["agent"];
                            nickName = GetAgentNickName(agentAccount, conv.ConversationId); 
                        }
                        else nickName = Microsoft.JScript.GlobalObject.unescape(query["nickname"]);

                        // The member is keyed by the HTTP session id, and the later actions find
                        // it with GetMember(request.SessionID).
                        if (conv.AddMember(request.SessionID, nickName, agentAccount, null, null, true))
                        {
                            int contentType = 1;
                            // contenttype defaults to 1. A failed TryParse leaves 0 in
                            // contentType, which is then reset to 1.
                            if (query.ContainsKey("contenttype") && !int.TryParse(query["contenttype"], out contentType))
                            {
                                contentType = 1;
                            }
                            BeginConversation(conv, nickName, contentType);

                            string host = ApplyForwardedHeaders(request).AbsoluteUri;
                            host = host.Substring(0, host.Length - request.Url.Query.Length).TrimEnd('/');
                            string url = host.Insert(host.IndexOf('/', host.IndexOf("//") + 2), "/~" + request.SessionID);

                            if (sendRedirect)
                            {
                                // The browser is sent back to the page root with the new
                                // conversation and session ids in the query.
                                request.Redirect(new Uri(host + "/?conversationId=" + conv.ConversationId).ToString() + "&sessionId=" + request.SessionID);
                            }
                            else
                            {
                                // responsetype 1, the default, returns only the conversation id. 2
                                // returns four lines: conversation id, session id, host and url.
                                // Any other value sends no body.
                                int responseType = 1;
                                if (query.ContainsKey("responsetype") && !int.TryParse(query["responsetype"], out responseType))
                                {
                                    responseType = 1;
                                }
                                if (responseType == 1)
                                {
                                    request.Response.SendText(conv.ConversationId, ".txt");
                                }
                                else if (responseType == 2)
                                {
                                    request.Response.SendText(string.Join("\n", conv.ConversationId, request.SessionID, host, url), ".txt");
                                }
                            }
                        }
                        else
                        {
                            // A refused member disposes the unused conversation and answers 404.
                            conv.Dispose();
                            request.Reject(404);
                        }
                    }
                    else if (action.Equals("join", StringComparison.OrdinalIgnoreCase))
                    {
                        // join chat
                        ChatConversation conv = null;
                        // The conversationid key is lowercase because every query key was
                        // lowercased when parsed.
                        if (!query.ContainsKey("conversationid") || (conv = ChatConversation.GetConversation(this, (string)query["conversationid"])) == null)
                        {
                            request.Reject(400, "<html><head></head><body>Invalid request: " + request.Url.AbsolutePath + "</body></html>");
                            return;
                        }

                        string nickName = null;
                        string agentAccount = null;
                        if (query.ContainsKey("agent"))
                        {
                            agentAccount = query["agent"];
                            nickName = GetAgentNickName(agentAccount, conv.ConversationId); 
                            // The agent item remembers the nickname under which it joined.
                            m_Dispatcher.SetItemData(DispatcherItemTypes.AGENT, agentAccount, "@@nickname", nickName);
                        }
                        else nickName = (string)query["nickname"];

                        // Every current member is listed here, agents included. The joining agent
                        // is not counted because it is only added below.
                        StringBuilder customerList = new StringBuilder();
                        foreach (var m in conv.Members)
                        {
                            if (customerList.Length > 0) customerList.Append(", ");
                            customerList.Append(m.DisplayName);
                        }

                        var agentInitialPrompt = m_AdminAccess.GetPromptText(conv.Activity.AgentInitialPrompt, MediaType.Messaging, conv.Language);
                        // {0} is the joining nickname and {1} the member list; the formatted text
                        // goes to AddMember with the new member.
                        agentInitialPrompt = String.Format(agentInitialPrompt, nickName, customerList.ToString());

                        if (conv.AddMember(request.SessionID, nickName, agentAccount, agentInitialPrompt, null, true))
                        {
                            Log(string.Format("Conversation {0} wait state switched from {1} to {2}", conv.ConversationId, conv.IsWaiting, false));
                            // A successful join ends the waiting state. IsConversationActive and
                            // the customer-leave paths read IsWaiting.
                            conv.IsWaiting = false;

                            if (sendRedirect)
                            {
                                Uri requestUrl = ApplyForwardedHeaders(request);
                                // The page parameter is used only when resolving it against the
                                // request URL keeps the same authority. A relative "/other.html"
                                // stays on this host, and a page on another host falls back to the
                                // default redirect.
                                if (query.ContainsKey("page") && new Uri(requestUrl, query["page"]).Authority == requestUrl.Authority)
                                {
                                    request.Redirect(new Uri(requestUrl, query["page"].ToString() + "?conversationId=" + conv.ConversationId).ToString() + "&nickName=" + nickName);
                                }
                                else
                                {
                                    // The default redirect keeps the path without its query, and
                                    // trailing double slashes are trimmed until one remains.
                                    string final = ApplyForwardedHeaders(request).ToString();
                                    final = final.Substring(0, final.Length - request.Url.Query.Length);
                                    while (final.EndsWith("//"))
                                    {
                                        final = final.Substring(0, final.Length - 1);
                                    }
                                    request.Redirect(new Uri(final + "?conversationId=" + conv.ConversationId).ToString() + "&nickName=" + nickName);
                                }
                            }
                            else
                            {
                                request.Response.SendText(conv.ConversationId, ".txt");
                            }
                        }
                        else
                        {
                            request.Reject(404);
                        }
                    }
                    else if (action.Equals("say", StringComparison.OrdinalIgnoreCase))
                    {
                        // say something
                        ChatConversation conv = null;
                        if (!query.ContainsKey("conversationid") || (conv = ChatConversation.GetConversation(this, (string)query["conversationid"])) == null)
                        {
                            request.Reject(400, "<html><head></head><body>Invalid request: " + request.Url.AbsolutePath + "</body></html>");
                            return;
                        }

                        // A session that is not a member sends nothing but still receives the
                        // history below.
                        ChatConversation.ConversationMemberInfo m = conv.GetMember(request.SessionID);

                        if (m != null)
                        {
                            if (query.ContainsKey("transmitid") && query.ContainsKey("message"))
                            {
                                // A single message can also come through the query. Its text is
                                // used as given, and a non-numeric transmitid throws and ends in
                                // 404.
                                conv.Say(m, System.Convert.ToInt32(query["transmitid"]), new MessagingMessage.MessagingTextContentPayload(query["message"]));
                            }
                            else
                            {
                                foreach (string l in requestLines)
                                {
                                    // Body lines look like "say:<transmit id>:<fields>", split
                                    // into at most three parts so the fields may contain colons.
                                    string[] them = l.Split(new char[] { ':' }, 3);
                                    if (them[0].Equals("say", StringComparison.OrdinalIgnoreCase))
                                    {
                                        // The fields split on 'é' into at least five escaped
                                        // parts; fewer than five throw and end in 404. When part 4
                                        // is set and part 1 is empty, part 4 names a stored
                                        // attachment whose location and description replace parts
                                        // 1 and 2. Otherwise all five parts are unescaped and
                                        // passed in order, with empty parts as null.
                                        string[] parts = them[2].Split('é');
                                        if (!String.IsNullOrEmpty(parts[4]) && String.IsNullOrEmpty(parts[1]))
                                        {
                                            var attachment = m_AdminAccess.GetAttachment(GlobalObject.unescape(parts[4]));
                                            conv.Say(m, System.Convert.ToInt32(them[1]), new MessagingMessage.MessagingTextContentPayload(String.IsNullOrEmpty(parts[0]) ? null : GlobalObject.unescape(parts[0]), attachment.Location, attachment.Description, String.IsNullOrEmpty(parts[3]) ? null : GlobalObject.unescape(parts[3])));
                                        }
                                        else
                                        {
                                            conv.Say(m, System.Convert.ToInt32(them[1]), new MessagingMessage.MessagingTextContentPayload(String.IsNullOrEmpty(parts[0]) ? null : GlobalObject.unescape(parts[0]), String.IsNullOrEmpty(parts[1]) ? null : GlobalObject.unescape(parts[1]), String.IsNullOrEmpty(parts[2]) ? null : GlobalObject.unescape(parts[2]), String.IsNullOrEmpty(parts[3]) ? null : GlobalObject.unescape(parts[3]), String.IsNullOrEmpty(parts[4]) ? null : GlobalObject.unescape(parts[4])));
                                        }
                                    }
                                    else if (them[0].Equals("reset", StringComparison.OrdinalIgnoreCase))
                                    {
                                        // reset sets both of the member's history and transmit
                                        // markers to -1 before the history is built below.
                                        m.LastHistory = -1;
                                        m.LastTransmit = -1;
                                    }
                                    else if (them[0].Equals("disconnect", StringComparison.OrdinalIgnoreCase))
                                    {
                                        // disconnect removes the member inside this same request,
                                        // and the history is still returned afterwards.
                                        WebMemberDisconnected(conv, m);
                                    }
                                }
                            }
                        }

                        StringBuilder sb = new StringBuilder();
                        // history gives the starting event index and defaults to 0. A non-numeric
                        // value throws and ends in 404.
                        if (query.ContainsKey("history"))
                            BuildHistory(request, conv, System.Convert.ToInt32(query["history"]), sb);
                        else
                            BuildHistory(request, conv, 0, sb);

                        request.Response.SendText(sb.ToString());
                    }
                    else if (action.Equals("getUploadUrl", StringComparison.OrdinalIgnoreCase))
                    {
                        ChatConversation conv = null;
                        if (!query.ContainsKey("conversationid") || (conv = ChatConversation.GetConversation(this, (string)query["conversationid"])) == null)
                        {
                            request.Reject(400, "<html><head></head><body>Invalid request: " + request.Url.AbsolutePath + "</body></html>");
                            return;
                        }
                        string fileName = null, mimeType = null;
                        long fileSize = 0;
                        // Body lines are "name:value", split once so a value may contain colons.
                        // fileSize must parse as Int64.
                        foreach (var line in requestLines)
                        {
                            string[] parts = line.Split(new char[] { ':' }, 2);
                            if (parts[0].Equals("fileName", StringComparison.OrdinalIgnoreCase))
                                fileName = parts[1];
                            else if (parts[0].Equals("mimeType", StringComparison.OrdinalIgnoreCase))
                                mimeType = parts[1];
                            else if (parts[0].Equals("fileSize", StringComparison.OrdinalIgnoreCase))
                                fileSize = System.Convert.ToInt64(parts[1]);
                        }

                        ChatConversation.ConversationMemberInfo m = conv.GetMember(request.SessionID);

                        string s = null;
                        if (m != null)
                        {                            
                            // A null member or a null reply from the conversation leads to the 400
                            // answer below.
                            s = conv.GetUploadUrlInfoAsJsonString(m, fileName, mimeType, fileSize);
                        }
                        
                        if (s != null)
                        {
                            try
                            {
                                // The JSON reply is turned into "key:value" lines with
                                // JScript-escaped values for fileId, uploadUrl and fileUrl, each
                                // present only when non-empty. A parsing error is only written to
                                // Trace and no response is sent.
                                dynamic o = JsonConvert.DeserializeObject(s);
                                StringBuilder s1 = new StringBuilder();

                                var i = (string)o.fileId;
                                if (!String.IsNullOrEmpty(i))
                                {
                                    s1.Append("fileId:").Append(GlobalObject.escape(i)).AppendLine();
                                }
                                i = (string)o.uploadUrl;
                                if (!String.IsNullOrEmpty(i))
                                {
                                    s1.Append("uploadUrl:").Append(GlobalObject.escape(i)).AppendLine();
                                }
                                i = (string)o.fileUrl;
                                if (!String.IsNullOrEmpty(i))
                                {
                                    s1.Append("fileUrl:").Append(GlobalObject.escape(i)).AppendLine();
                                }

                                request.Response.SendText(s1.ToString().TrimEnd());
                            }
                            catch (Exception ex)
                            {
                                Trace.WriteLine(ex);
                            }
                        }
                        else
                        {
                            request.Reject(400, "<html><head></head><body>Cannot get an upload URL</body></html>");
                        }
                    }
                    else if (action.Equals("notify", StringComparison.OrdinalIgnoreCase))
                    {
                        // notify something
                        ChatConversation conv = null;
                        if (!query.ContainsKey("conversationid") || (conv = ChatConversation.GetConversation(this, (string)query["conversationid"])) == null)
                        {
                            request.Reject(400, "<html><head></head><body>Invalid request: " + request.Url.AbsolutePath + "</body></html>");
                            return;
                        }

                        ChatConversation.ConversationMemberInfo m = conv.GetMember(request.SessionID);

                        if (m != null)
                        {
                            // Only the first body line is read. "typing:<x>:1" sends a State event
                            // "typing", and any other third field sends "idle"; the middle field
                            // is not used.
                            if (requestLines.Length > 0 && !string.IsNullOrEmpty(requestLines[0]))
                            {
                                string[] them = requestLines[0].Split(new char[] { ':' }, 3);
                                if (them.Length == 3 && them[0].Equals("typing", StringComparison.OrdinalIgnoreCase))
                                {
                                    conv.NotifyEvent(m, -1, ChatEventType.State, them[2] == "1" ? "typing" : "idle");
                                }
                            }
                        }
                        // Answered with 200 even when the session is not a member.
                        request.Reject(200);
                    }
                    else if (action.Equals("do", StringComparison.OrdinalIgnoreCase))
                    {
                        // Same as say, except that the third field of each say line is sent
                        // verbatim as text, with no 'é' split or unescaping.
                        ChatConversation conv = null;
                        if (!query.ContainsKey("conversationid") || (conv = ChatConversation.GetConversation(this, (string)query["conversationid"])) == null)
                        {
                            request.Reject(400, "<html><head></head><body>Invalid request: " + request.Url.AbsolutePath + "</body></html>");
                            return;
                        }

                        ChatConversation.ConversationMemberInfo m = conv.GetMember(request.SessionID);

                        if (m != null)
                        {
                            foreach (var l in requestLines)
                            {
                                string[] them = l.Split(new char[] { ':' }, 3);
                                if (them[0].Equals("say", StringComparison.OrdinalIgnoreCase))
                                {
                                    conv.Say(m, System.Convert.ToInt32(them[1]), new MessagingMessage.MessagingTextContentPayload(them[2]));
                                }
                                else if (them[0].Equals("reset", StringComparison.OrdinalIgnoreCase))
                                {
                                    m.LastHistory = -1;
                                    m.LastTransmit = -1;
                                }
                                else if (them[0].Equals("disconnect", StringComparison.OrdinalIgnoreCase))
                                {
                                    WebMemberDisconnected(conv, m);
                                }
                            }
                        }

                        StringBuilder sb = new StringBuilder();
                        if (query.ContainsKey("history"))
                            BuildHistory(request, conv, System.Convert.ToInt32(query["history"]), sb);
                        else
                            BuildHistory(request, conv, 0, sb);

                        request.Response.SendText(sb.ToString());
                    }
                    else if (action.Equals("leave", StringComparison.OrdinalIgnoreCase))
                    {
                        // leave chat
                        ChatConversation conv = null;
                        if (!query.ContainsKey("conversationid") || (conv = ChatConversation.GetConversation(this, (string)query["conversationid"])) == null)
                        {
                            request.Reject(400, "<html><head></head><body>Invalid request: " + request.Url.AbsolutePath + "</body></html>");
                            return;
                        }

                        ChatConversation.ConversationMemberInfo m = conv.GetMember(request.SessionID);

                        // A session that is not a member passes a null member,
                        // WebMemberDisconnected throws on it and the outer catch answers 404.
                        WebMemberDisconnected(conv, m);
                        request.Reject(200);
                    }
                    else if (action.Equals("keepalive", StringComparison.OrdinalIgnoreCase))
                    {

                        // keepalive only answers 206.
                        request.Reject(206);
                    }
                    else
                    {
                        // Unknown actions get 400.
                        request.Reject(400);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception inside an action, including conversion and indexing errors, is
                    // logged and answered with 404.
                    Log(ex.ToString());
                    request.Reject(404);
                }
            }
        }

        #region internal subs
        private void BeginConversation(ChatConversation conv, string nickName, int contentType)
        {
            int tries = 0;
            string ivrId = null;
            string ivrParameters = null;
            ClosedAction closedAction = null;
            bool rerouted = true;
            // tries++ < 10 allows at most ten passes. Each reroute replaces conv.Activity and
            // loops again, and a reroute whose lookup returns null ends the loop.
            while (rerouted && conv.Activity != null && tries++ < 10)
            {
                rerouted = false;
                closedAction = null;
                // These names pair by position with paramValues below: twelve fixed values plus
                // the profit give thirteen. Every name appended later is added in the same step as
                // its value.
                List<string> paramNames = new List<string> { "@@Originator", "@@Destination", "@@UUI", "@@ActivityId", "@@Queue", "@@Direction", "@@CustomerId", "@@Media", "@@ContentLink", "@@ContentType", "@@ControllerId", "@@PluginId", "@@InitialProfit" };

                // The offer stat and dynamic parameters are published only when AddItem returns
                // true.
                bool createdItem = m_Dispatcher.AddItem(DispatcherItemTypes.IXN, conv.ConversationId);

                Log(string.Format("New conversation {0} for {1} linked to activity {2}", conv.ConversationId, nickName, conv.Activity.Id));

                if (createdItem)
                {
                    EvaluateAndPublishDynamicParameters(conv.ConversationId, null, null, conv.Activity.Id);

                    // The originator is the nickname, and the destination is this application's
                    // id.
                    var contactOfferInfoArg = new ZalriRex.Data.ChatContactOffered 
                    { 
                        ContactType = MediaType.Messaging,
                        ContactId = conv.ConversationId,
                        ActivityId = conv.Activity.Id,
                        CampaignId = conv.Activity.CampaignId,
                        Originator = nickName,
                        Destination = base.ApplicationID,
                        ThreadId = conv.threadId
                    }; 
                    m_Dispatcher.TriggerItem(DispatcherItemTypes.IXN, conv.ConversationId, "@@StatEvent", contactOfferInfoArg);
                }

                string customerId = null;
                try
                {
                    customerId = conv.metadata?.customer?.id;
                }
                catch { }
                // Without customer metadata, @@CustomerId is written as an empty string.
                if (customerId == null) customerId = "";

                // @@ContentLink starts empty until OnDistributionFound writes the join URL.
                // @@ControllerId is this plugin's id, which every trigger handler checks.
                List<object> paramValues = new List<object> { nickName, base.ApplicationID, "", conv.Activity.Id, conv.Activity.QueueId, "I", customerId, MediaType.Messaging, "", contentType.ToString(), base.PluginSettings.PluginId, conv.Activity.PluginId };
                // The alternate profit applies when the activity's regex matches the nickname.
                // With a rule "^VIP" and nickname "VIP Ann" it is chosen; an empty rule or
                // nickname keeps the normal profit.
                if (!String.IsNullOrEmpty(conv.Activity.AlternateInitialProfitRule) && !String.IsNullOrEmpty(nickName) && Regex.Matches(nickName, conv.Activity.AlternateInitialProfitRule).Count > 0)
                {
                    paramValues.Add(conv.Activity.AlternateInitialProfit);
                }
                else
                {
                    paramValues.Add(conv.Activity.InitialProfit);
                }
                // Customer metadata from CreateConversation is published with the same
                // "messaging_customer_" names that conversationUpdate writes in SendMessage.
                if (conv.metadata?.customer != null)
                {
                    if (conv.metadata.customer.others != null)
                    {
                        foreach (var kp in conv.metadata.customer.others)
                        {
                            paramNames.Add("messaging_customer_" + kp.Key);
                            paramValues.Add(kp.Value);
                        }
                    }
                    paramNames.Add("messaging_customer_id");
                    paramValues.Add(conv.metadata.customer.id);
                    paramNames.Add("messaging_customer_name");
                    paramValues.Add(conv.metadata.customer.name);
                }
                if (conv.metadata?.context != null)
                {
                    if (conv.metadata.context.others != null)
                    {
                        foreach (var kp in conv.metadata.context.others)
                        {
                            paramNames.Add("messaging_context_" + kp.Key);
                            paramValues.Add(kp.Value);
                        }
                    }
                    paramNames.Add("messaging_context_description");
                    paramValues.Add(conv.metadata.context.description);
                    paramNames.Add("messaging_context_issueType");
                    paramValues.Add(conv.metadata.context.issueType);
                    paramNames.Add("messaging_context_priority");
                    paramValues.Add(conv.metadata.context.priority);
                    paramNames.Add("messaging_context_source");
                    paramValues.Add(conv.metadata.context.source);
                }

                // The data is written on every pass, so after a reroute the item carries the new
                // activity's queue and ids.
                m_Dispatcher.SetItemData(DispatcherItemTypes.IXN, conv.ConversationId, paramNames.ToArray(), paramValues.ToArray());

                // A rejecting activity removes all members with an empty message and records an
                // engine-side disconnect. Nothing is enqueued, and the dispatcher item is not
                // removed here.
                if (conv.Activity.Reject)
                {
                    // we are not supposed to be here
                    Log(string.Format("Conversation {0} disconnected due to rejection", conv.ConversationId));
                    while (conv.Members.Count > 0)
                    {
                        conv.RemoveMember(conv.Members[0], "", true);
                    }

                    var leaveInfoArg = new ZalriRex.Data.ContactDisconnected
                    {
                        ContactId = conv.ConversationId,
                        MappedReason = MappedReason.AgentCouldNotTalk,
                        DisconnectParty = DisconnectParty.Engine,
                        EndReason = 0
                    };
                    m_Dispatcher.TriggerItem(DispatcherItemTypes.IXN, conv.ConversationId, "@@StatEvent", leaveInfoArg);
                    return;
                }

                // CheckPlanning returns null while the activity is open, which ends the loop and
                // goes on to preprocessing or enqueuing.
                closedAction = m_AdminAccess.CheckPlanning(conv.Activity.Id, DateTime.Now);
                if (closedAction == null) break;

                #region Activity is closed: certainly an IVR to play
                Log(string.Concat("Conversation:", conv.ConversationId, ": Closed"));
                // The closure is recorded with its reaction and parameter before it is acted upon.
                var activityClosedInfoArg = new ZalriRex.Data.ActivityIsClosed
                {
                    ContactId = conv.ConversationId,
                    Reaction = (Reaction)closedAction.ActionTypeValue,
                    ReactionValue = closedAction.Param
                };
                m_Dispatcher.TriggerItem(DispatcherItemTypes.IXN, conv.ConversationId, "@@StatEvent", activityClosedInfoArg);
                switch (closedAction.ActionTypeValue)
                {
                    case OverflowAction.Disconnect:
                        Log(string.Format("Conversation {0} disconnected due to closing", conv.ConversationId));
                        // The end is sent as if from the member registered under the conversation
                        // id, so SendMessage runs its normal customer-end teardown.
                        var closeEvent = new MessagingEventMessageCreate(MessagingEventType.conversationEnd) { senderId = conv.ConversationId };
                        SendMessage(conv.ConversationId, closeEvent , true);
                        return;

                    case OverflowAction.TextOnly:
                        Log(string.Format("Conversation {0} message played due to closing", conv.ConversationId));
                        // The closed action's parameter names the prompt. An empty prompt text
                        // skips the message, and the conversation still ends.
                        var promptText = m_AdminAccess.GetPromptText(closedAction.Param, MediaType.Messaging, conv.Language);
                        if(!String.IsNullOrEmpty(promptText))
                        {
                            var messageText = new MessagingTextMessageCreate(promptText);
                            messageText.senderId = conv.ConversationId;
                            SendMessage(conv.ConversationId, messageText, true);
                        }
                        
                        var closingEvent = new MessagingEventMessageCreate(MessagingEventType.conversationEnd) { senderId = conv.ConversationId };
                        SendMessage(conv.ConversationId, closingEvent, true);
                        return;

                    // PreprocessorIVR leaves the loop with the closure's IVR and parameters. The
                    // preprocessor request below then also carries closed = true.
                    case OverflowAction.PreprocessorIVR:
                        ivrId = closedAction.Param;
                        ivrParameters = closedAction.PreprocessorParams;
                        break;

                    case OverflowAction.Reroute:
                        Log(string.Format("Conversation {0} rerouted due to closing", conv.ConversationId));
                        // The loop runs again with the new activity and re-evaluates its data and
                        // planning.
                        conv.Activity = m_AdminAccess.GetInboundActivity(closedAction.Param, MediaType.Messaging);
                        rerouted = true;
                        break;
                    // Any other closure action continues to the preprocessor or enqueue steps as
                    // if the activity were open.
                    default:
                        break;
                }
                #endregion

            }

            if (conv.Activity != null)
            {
                // An IVR chosen by a closure takes priority; otherwise the activity's own
                // preprocessor and parameters are used.
                if (ivrId == null)
                {
                    ivrId = conv.Activity.PreprocessorId;
                    ivrParameters = conv.Activity.PreprocessorParams;
                }

                if (!String.IsNullOrEmpty(ivrId))
                {
                    var preprocessorInfo = m_AdminAccess.GetPreprocessor(ivrId);

                    Dictionary<string, object> preprocParams = null;
                    // The parameters must be a JSON object. A parse failure is logged and an empty
                    // dictionary is used.
                    if (!String.IsNullOrEmpty(ivrParameters))
                    {
                        try
                        {
                            preprocParams = JsonConvert.DeserializeObject<Dictionary<string, object>>(ivrParameters);
                        }
                        catch (Exception ex)
                        {
                            BaseApplication.Monitoring.Log(ex.ToString(), "messaging");
                        }
                    }
                    if (preprocParams == null)
                    {
                        preprocParams = new Dictionary<string, object>();
                    }
                    // Dictionary.Add throws if the parameter JSON already holds a "preprocessor",
                    // "closed", "endpoint" or "planningId" key.
                    preprocParams.Add("preprocessor", new { id = conv.Activity.PreprocessorId, resource = preprocessorInfo?.Resource, description = preprocessorInfo?.Description });
                    if (closedAction != null)
                    {
                        preprocParams.Add("closed", true);
                    }
                    preprocParams.Add("endpoint", conv.endpoint);
                    var planningId = m_AdminAccess.GetPlanningFromActivity(conv.Activity.Id);
                    if (!String.IsNullOrEmpty(planningId))
                    {
                        preprocParams.Add("planningId", planningId);
                    }
                    // The first member is the one added just before BeginConversation was called.
                    conv.NotifyEvent(conv.Members[0], -1, ChatEventType.PreprocessorNeeded, preprocParams);
                    // The id is kept so the next conversationUpdate in SendMessage publishes
                    // EndIVR and then enqueues.
                    conv.PreprocessorIvrId = ivrId;
                    var startInfo = new ZalriRex.Data.StartIVR
                    {
                        ContactId = conv.ConversationId,
                        IvrId = ivrId
                    };
                    // StartIVR and the IVRInfo flag are both recorded before returning. Enqueuing
                    // is left to the conversationUpdate that follows the preprocessor.
                    m_Dispatcher.TriggerItem(DispatcherItemTypes.IXN, conv.ConversationId, "@@StatEvent", startInfo);

                    var ivrInfoArg = new ZalriRex.Data.IVRInfo
                    {
                        ContactId = conv.ConversationId,
                        IvrId = ivrId,
                        Property = "CRIVRpositive",
                        Value = "1",
                    };
                    m_Dispatcher.TriggerItem(DispatcherItemTypes.IXN, conv.ConversationId, "@@StatEvent", ivrInfoArg);
                    return;
                }
            }

            // finally, enqueue if it got here
            if (m_Dispatcher.TriggerItem(DispatcherItemTypes.IXN, conv.ConversationId, "@@Enqueue", null))
            {
                // The log shows the old waiting state. The music prompt is formatted with an empty
                // {0} and the nickname as {1}.
                Log(string.Format("Conversation {0} wait state switched from {1} to {2}", conv.ConversationId, conv.IsWaiting, true));
                var waitingPromptText = m_AdminAccess.GetPromptText(conv.Activity.MusicPrompt, MediaType.Messaging, conv.Language);
                conv.SetWaitMessage(String.Format(waitingPromptText, "", nickName));
            }
        }

        private void EvaluateAndPublishDynamicParameters(string contactId, string locationId, string preprocessorId, string activityId)
        {
            // The current collection is null when the item holds none or holds another type. The
            // evaluated result replaces it.
            System.Collections.Specialized.NameValueCollection parameters = m_Dispatcher.GetItemData(DispatcherItemTypes.IXN, contactId, "@@DynamicParameters") as System.Collections.Specialized.NameValueCollection;
            m_Dispatcher.SetItemData(DispatcherItemTypes.IXN, contactId, "@@DynamicParameters", m_AdminAccess.EvaluateDynamicParameters(locationId, preprocessorId, activityId, parameters));
        }

        public void DispatchChatEvent(ChatConversation conv, ChatEvent evt)
        {
            if (evt.EventType == ChatEventType.Say || evt.EventType == ChatEventType.Whisper)
            {
                string fromId = "";
                List<string> toIds = new List<string>();
                // A sender without an agent id leaves fromId empty. An agent sender is left out of
                // its own recipient list.
                if (evt.From != null && evt.From.AgentId != null)
                {
                    fromId = evt.From.AgentId;
                }

                foreach (ChatConversation.ConversationMemberInfo m in conv.Members)
                {
                    if (!String.IsNullOrEmpty(m.AgentId) && m.AgentId != fromId)
                    {
                        toIds.Add(m.AgentId);
                    }
                }

                // A null text is sent as an empty string.
                m_Dispatcher.TriggerItem(DispatcherItemTypes.IXN, conv.ConversationId, "@@ChatMessage", new string[] { ((int)evt.EventType).ToString(), fromId, string.Join(",", toIds.ToArray()), evt.Flags.ToString(), evt.Content.Text == null ? "" : evt.Content.Text });
            }
        }

        /// <summary>
        /// When a marked session closes, its members are disconnected from every conversation. An
        /// error in one conversation does not stop the scan of the others.
        /// </summary>
        private void OnSessionClosed(IHttpSession session)
        {
            if (session.ContainsKey("chatConversation"))
            {
                foreach (var conv in ChatConversation.Conversations)
                {
                    try
                    {
                        var member = conv.GetMember(session.SessionID);
                        if (member != null)
                        {
                            WebMemberDisconnected(conv, member);
                        }
                    }
                    catch { };
                }
                // The marker is removed so the scan does not repeat for this session.
                session.Remove("chatConversation");
            }
        }

        /// <summary>
        /// Removes a web member with the leave prompt and disconnects every remaining agent member.
        /// When the leaving member is a customer, a waiting conversation is also dequeued and a
        /// customer-side ContactDisconnected stat is published.
        /// </summary>
        private void WebMemberDisconnected(ChatConversation conv, ChatConversation.ConversationMemberInfo member)
        {
            Log(string.Format("Conversation {0} member {1}/{2}/{3} disconnected", conv.ConversationId, member.SessionId, member.DisplayName ?? "", member.AgentId ?? ""));
            var leavePromptText = m_AdminAccess.GetPromptText(conv.Activity.LeavePrompt, MediaType.Messaging, conv.Language);
            conv.RemoveMember(member, String.Format(leavePromptText, member.DisplayName, ""), true);

            foreach (var m in conv.Members)
            {
                if (m.AgentId != null)
                {
                    m_Dispatcher.TriggerItem(DispatcherItemTypes.AGENT, m.AgentId, "@@ChatDisconnected", conv.ConversationId);
                }
            }

            // Agents leaving through the web get no disconnect stat or dequeue here.
            if (string.IsNullOrEmpty(member.AgentId))
            {
                if (conv.IsWaiting)
                {
                    m_Dispatcher.TriggerItem(DispatcherItemTypes.IXN, conv.ConversationId, "@@Dequeue", null);
                }

                var infoArg = new ZalriRex.Data.ContactDisconnected 
                { 
                    ContactId = conv.ConversationId, 
                    DisconnectParty = DisconnectParty.Customer, 
                    MappedReason = MappedReason.EndChat
                };
                m_Dispatcher.TriggerItem(DispatcherItemTypes.IXN, conv.ConversationId, "@@StatEvent", infoArg);
            }
        }

        /// <summary>
        /// Writes one line per event from fromIndex as
        /// "&lt;kind&gt;:index&amp;code&amp;from&amp;to&amp;text&amp;fileUrl&amp;fileName&amp;mime",
        /// all values JScript-escaped. code is (flags &lt;&lt; 8) | event type, so flags 1 and type
        /// 3 give 259. Events without content end after the "to" field with a trailing '&amp;'.
        /// </summary>
        private void BuildHistory(IHttpRequest request, ChatConversation conv, int fromIndex, StringBuilder sb)
        {
            var conversationEvents = conv.GetMyHistory(request.SessionID, fromIndex);

            if (conversationEvents != null)
            {
                for (int i = 0; i < conversationEvents.Length; i++)
                {
                    if (conversationEvents[i].EventType == ChatEventType.Activate)
                        sb.Append("ACTIVATE:");
                    else if (conversationEvents[i].EventType == ChatEventType.Wait)
                        sb.Append("WAIT:");
                    else
                        sb.Append("HISTORY:");

                    if (conversationEvents[i].Content != null)
                    {
                        sb.Append(conversationEvents[i].EventIndex).Append('&')
                          .Append(((conversationEvents[i].Flags << 8) | (int)conversationEvents[i].EventType).ToString())
                          .Append('&').Append(GlobalObject.escape(conversationEvents[i].From == null ? string.Empty : conversationEvents[i].From.DisplayName))
                          .Append('&').Append(GlobalObject.escape(conversationEvents[i].To == null ? string.Empty : conversationEvents[i].To.DisplayName))
                          .Append('&').Append(GlobalObject.escape(conversationEvents[i].Content.Text ?? ""))
                          .Append('&').Append(GlobalObject.escape(conversationEvents[i].Content.FileUrl ?? ""))
                          .Append('&').Append(GlobalObject.escape(conversationEvents[i].Content.FileName ?? ""))
                          .Append('&').Append(GlobalObject.escape(conversationEvents[i].Content.FileMimeType ?? ""));
                    }
                    else
                    {
                        sb.Append(conversationEvents[i].EventIndex).Append('&')
                          .Append(((conversationEvents[i].Flags << 8) | (int)conversationEvents[i].EventType).ToString())
                          .Append('&').Append(GlobalObject.escape(conversationEvents[i].From == null ? string.Empty : conversationEvents[i].From.DisplayName))
                          .Append('&').Append(GlobalObject.escape(conversationEvents[i].To == null ? string.Empty : conversationEvents[i].To.DisplayName))
                          .Append('&');
                    }
                    sb.AppendLine();
                }
            }

            // When the customer's typing state must be shown, a final line "STATE:&&<escaped
            // name>&&<state>" is added, for example "STATE:&&Ann&&typing".
            var m = conv.GetCustomerIfTypingNotificationNeeded(request.SessionID);

            if (m != null)
            {
                sb.Append("STATE:");
                sb.Append('&').Append('&').Append(GlobalObject.escape(m.DisplayName)).Append('&').Append('&').Append(m.State.ToString());

                sb.AppendLine();
            }
        }

        private string GetAgentNickName(string agentId, string conversationId)
        {
            var adminagent = m_AdminAccess.GetAgent(agentId);

            string activityid = null;
            ZalriRex.Admin.IActivity activity = null;
            string agentnickName = agentId;

            if (!String.IsNullOrEmpty(conversationId))
            {
                activityid = m_Dispatcher.GetItemData(DispatcherItemTypes.IXN, conversationId, "@@ActivityId") as String;

                if (!String.IsNullOrEmpty(activityid))
                {
                    activity = m_AdminAccess.GetActivity(activityid);
                }
            }

            // An unknown agent takes the activity description, or keeps the raw id when there is
            // no activity.
            if (adminagent == null)
            {
                if (activity != null)
                {
                    agentnickName = activity.Description;
                }
            }
            else
            {
                // The AgentNickName setting is a format string with {0} account, {1} first name,
                // {2} last name, {3} description, {4} display text and {5} activity description,
                // which is empty without an activity. "{1} ({5})" gives "Ann (Support)".
                if (!string.IsNullOrEmpty(PluginSettings.AgentNickName))
                {
                    if (activity == null)
                    {
                        agentnickName = String.Format(PluginSettings.AgentNickName, adminagent.Account, adminagent.FirstName, adminagent.LastName, adminagent.Description, adminagent.DisplayText, "");
                    }
                    else
                    {
                        agentnickName = String.Format(PluginSettings.AgentNickName, adminagent.Account, adminagent.FirstName, adminagent.LastName, adminagent.Description, adminagent.DisplayText, activity.Description);
                    }
                }
                else if (!string.IsNullOrEmpty(adminagent.DisplayText))
                {
                    agentnickName = adminagent.DisplayText;
                }
                else
                {
                    // Without a setting or display text the name is "First Last", with a single
                    // space.
                    agentnickName = adminagent.FirstName + " " + adminagent.LastName;
                }
            }
            return agentnickName;
        }

        /// <summary>
        /// Rebuilds the URL the client used from proxy headers. The Forwarded header is preferred,
        /// with X-Forwarded-Proto and X-Forwarded-Host as a fallback; any failure returns the
        /// request URL unchanged.
        /// </summary>
        private Uri ApplyForwardedHeaders(IHttpRequest request)
        {
            try
            {
                var scheme = request.Url.Scheme;
                var host = request.Url.Host;
                var port = request.Url.Port;
                bool hasPort = false;
                var headerForwarded = request.Headers["Forwarded"];
                if (headerForwarded != null)
                {
                    // https://tools.ietf.org/html/rfc7239
                    foreach (var part in headerForwarded.Value.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        var partParts = part.Trim().Split(new char[] { '=' }, 2);
                        if (partParts.Length == 2)
                        {
                            if (partParts[0].Equals("proto", StringComparison.OrdinalIgnoreCase))
                                scheme = partParts[1].Trim().Trim('"');
                            else if (partParts[0].Equals("host", StringComparison.OrdinalIgnoreCase))
                            {
                                var host2 = partParts[1].Trim().Trim('"');
                                // The text after the last colon is taken as a port only when it
                                // parses as an integer; otherwise the whole value becomes the
                                // host.
                                if (host2.Contains(":"))
                                {
                                    var idx = host2.LastIndexOf(":");
                                    int p;
                                    if (int.TryParse(host2.Substring(idx + 1), out p))
                                    {
                                        host = host2.Substring(0, idx);
                                        port = p;
                                        hasPort = true;
                                    }
                                    else
                                    {
                                        host = host2;
                                    }
                                }
                                else
                                {
                                    host = host2;
                                }
                            }
                        }
                    }
                }
                else
                {
                    var headerScheme = request.Headers["X-Forwarded-Proto"];
                    if(headerScheme !=null)
                        scheme = headerScheme.Value.Split(new char[] { ',' })[0].Trim();

                    var headerHost = request.Headers["X-Forwarded-Host"];
                    if(headerHost != null)
                    {
                        var host2 = headerHost.Value.Split(new char[] { ',' })[0].Trim();
                        // Port handling matches the Forwarded branch above: a numeric suffix after
                        // the last colon becomes the port.
                        if (host2.Contains(":"))
                        {
                            var idx = host2.LastIndexOf(":");
                            int p;
                            if (int.TryParse(host2.Substring(idx + 1), out p))
                            {
                                host = host2.Substring(0, idx);
                                port = p;
                                hasPort = true;
                            }
                            else
                            {
                                host = host2;
                            }
                        }
                        else
                        {
                            host = host2;
                        }
                    }
                }
                var uriBuilder = new UriBuilder(request.Url);
                uriBuilder.Scheme = scheme;
                uriBuilder.Host = host;
                // An explicit forwarded port is applied. A changed scheme without a port sets -1,
                // so the new scheme's default port is used.
                if (hasPort)
                    uriBuilder.Port = port;
                else if (scheme != request.Url.Scheme)
                    uriBuilder.Port = -1;
                return uriBuilder.Uri;
            }
            catch
            {
                // Any malformed value makes the request URL itself the result.
                return request.Url;
            }
        }
        #endregion

        #endregion

        #endregion


        /// <summary>
        /// Exposes the recording path from the plugin settings.
        /// </summary>
        public string RecordingPath => PluginSettings.RecordingPath;
    }
}
