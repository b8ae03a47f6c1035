/*
 * Drives sample contacts through the contact center. Test creates either a custom contact or a
 * chat conversation with a simulated customer, registers it through ControllerMessages and puts it
 * on the activity's queue; TestQuitChat tears such a chat down again. Contact events raised by
 * ControllerMessages (initiated, hold, retrieve, hangup, forward) are handled by posting messages
 * into the matching ChatConversation or by changing its members. OnChatEvent makes the simulated
 * customer answer every message from others. TraceInfo renders an HTML page listing selected
 * loaded assemblies. The static Monitoring must be set before construction, because the
 * constructor copies it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Reflection;
using System.Security.Cryptography;

using ZalriRex.Admin;
using ZalriRex.Data;
using ZalriRex.Dispatcher;

using ZalriRex.ApplicationServer.Diagnostics;

using ZalriRex;
using CRAddOnHttpChat;

namespace ZalriRex.ApplicationServer
{
    public class SampleController
    {
        /// <summary>
        /// Chat application path segment used in the contact URLs that Test builds; when it is
        /// null, "chat" is used instead.
        /// </summary>
        private string m_ChatApp;
        /// <summary>
        /// Shared by all instances and read once by each constructor, so assigning a new value
        /// later does not reach ControllerMessages objects already created.
        /// </summary>
        private static IMonitoring m_Monitoring;
        private AdminAccess m_Admin;
        private ControllerMessages m_ControllerMessages;

        #region Monitoring

        /// <summary>
        /// The getter never returns null: a null field, whether never set or set to null, is
        /// replaced on the next read by a NullMonitoring with warning, error, information, service
        /// and debug levels all enabled.
        /// </summary>
        public static IMonitoring Monitoring
        {
            get
            {
                if (m_Monitoring == null)
                {
                    m_Monitoring = new NullMonitoring();
                    m_Monitoring.LogLevel = MonitoringLevel.Warning | MonitoringLevel.Error | MonitoringLevel.Information | MonitoringLevel.Service | MonitoringLevel.Debug;
                }
                return m_Monitoring;
            }
            set
            {
                m_Monitoring = value;
            }
        }

        public SampleController(string chatApp, AdminAccess adminAccess, IDispatcher mainDispatcher)
        {
            m_ChatApp = chatApp;
            m_Admin = adminAccess;
            // Identifies this controller to the dispatcher by name and a fixed key string;
            // Monitoring is assigned right after so its messages log through the shared instance.
            m_ControllerMessages = new ControllerMessages(mainDispatcher, "SampleController", "15a8b5456fd74dd4ae5a40453c753295");
            m_ControllerMessages.Monitoring = Monitoring;

            // Handlers are attached once here and never detached, and Stop does nothing, so they
            // stay active for as long as the ControllerMessages instance lives.
            m_ControllerMessages.Contacts.Initiated += Contacts_Initiated;
            m_ControllerMessages.Contacts.Hangup += Contacts_Hangup;
            m_ControllerMessages.Contacts.Hold += Contacts_Hold;
            m_ControllerMessages.Contacts.Retrieve += Contacts_Retrieve;
            m_ControllerMessages.Contacts.Forward += Contacts_Forward;
            m_ControllerMessages.Agents.ChatConnectedEvent += Agents_ChatConnectedEvent;
        }

        private void Agents_ChatConnectedEvent(object sender, ContactAgentArgs args)
        {

        }

        /// <summary>
        /// Handles a forward only for contacts that have a chat conversation; other contacts pass
        /// through untouched and the forward proceeds.
        /// </summary>
        private void Contacts_Forward(object sender, ForwardArgs args)
        {
            var conversation = ChatConversation.GetConversation(args.ContactId);
            if (conversation != null)
            {
                // Resolution runs only when the forward arrives without a destination type. An
                // existing agent or queue id is accepted as is; otherwise an agent account and
                // then a queue short code are tried and replaced by the matching Id. Example:
                // destination "200" that is no id but is a queue short code becomes that queue's
                // Id with type Direct.
                if(args.DestinationType == ForwardDestinationType.NotDefined)
                {
                    if (m_Admin.GetAgent(args.Destination) != null || m_Admin.GetQueue(args.Destination) != null)
                    {
                        args.DestinationType = ForwardDestinationType.Direct;
                    }
                    else
                    {
                        var a = m_Admin.GetAgentByAccount(args.Destination);
                        if (a != null)
                        {
                            args.Destination = a.Id;
                            args.DestinationType = ForwardDestinationType.Direct;
                        }
                        else
                        {
                            var q = m_Admin.GetQueueByShortCode(args.Destination);
                            if (q != null)
                            {
                                args.Destination = q.Id;
                                args.DestinationType = ForwardDestinationType.Direct;
                            }
                        }
                    }
                    // Nothing matched: the agent gets a warning and the forward is cancelled
                    // through args.Cancel before any member is removed.
                    if (args.DestinationType == ForwardDestinationType.NotDefined)
                    {
                        m_ControllerMessages.Agents.Warning(args.AgentId, "Invalid destination");
                        args.Cancel = true;
                        return;
                    }
                }
                // After a valid forward the forwarding agent leaves the chat; the loop stops at
                // the first member with that agent id, so only one member is removed.
                foreach(var m in conversation.Members)
                {
                    if(m.AgentId == args.AgentId)
                    {
                        conversation.RemoveMember(m, string.Format("{0} left the conversation due to forward", m.DisplayName, ""));
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// On retrieve from hold, the agent's member posts a back-online message into the chat;
        /// contacts without a conversation are ignored.
        /// </summary>
        private void Contacts_Retrieve(object sender, ContactAgentArgs args)
        {
            var conversation = ChatConversation.GetConversation(args.ContactId);
            if (conversation != null)
            {
                var roles = new StringBuilder();
                foreach (var m in conversation.Members)
                {
                    if (string.IsNullOrEmpty(m.AgentId))
                    {
                        if (roles.Length > 0)
                        {
                            roles.Append(", ");
                        }
                        roles.Append(m.DisplayName);
                    }
                }
                foreach (var m in conversation.Members)
                {
                    if (m.AgentId == args.AgentId)
                    {

                        conversation.Say(m, -1, string.Format("We are back online...", m.DisplayName, roles.ToString()));
                        break;
                    }
                }
            }

        }

        /// <summary>
        /// On hold, the agent's member asks the chat to wait; contacts without a conversation are
        /// ignored.
        /// </summary>
        private void Contacts_Hold(object sender, ContactAgentArgs args)
        {
            var conversation = ChatConversation.GetConversation(args.ContactId);
            if (conversation != null)
            {
                var roles = new StringBuilder();
                foreach (var m in conversation.Members)
                {
                    if (string.IsNullOrEmpty(m.AgentId))
                    {
                        if (roles.Length > 0)
                        {
                            roles.Append(", ");
                        }
                        roles.Append(m.DisplayName);
                    }
                }
                foreach (var m in conversation.Members)
                {
                    if (m.AgentId == args.AgentId)
                    {
                        conversation.Say(m, -1, string.Format("Please, wait...", m.DisplayName, roles.ToString()));
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Posts a farewell as the hanging-up agent and only then removes that member in a separate
        /// pass, so the message is sent while the agent is still part of the conversation.
        /// </summary>
        private void Contacts_Hangup(object sender, ContactAgentArgs args)
        {
            var conversation = ChatConversation.GetConversation(args.ContactId);
            if (conversation != null)
            {
                var roles = new StringBuilder();
                foreach (var m in conversation.Members)
                {
                    if(string.IsNullOrEmpty(m.AgentId))
                    {
                        if(roles.Length > 0)
                        {
                            roles.Append(", ");
                        }
                        roles.Append(m.DisplayName);
                    }
                }

                foreach (var m in conversation.Members)
                {
                    if(m.AgentId == args.AgentId)
                    {

                        conversation.Say(m, -1, string.Format("{0} byed the conversation", m.DisplayName, roles.ToString()));
                        break;
                    }
                }


                foreach (var m in conversation.Members)
                {
                    if (m.AgentId == args.AgentId )
                    {

                        conversation.RemoveMember(m, string.Format("{0} has left the conversation", m.DisplayName, ""));
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Once an agent has taken the contact, it is removed from the ACD queue.
        /// </summary>
        private void Contacts_Initiated(object sender, ContactAgentArgs args)
        {
            m_ControllerMessages.ACD.Dequeue(args.ContactId);
        }

        #endregion //../Monitoring

        /// <summary>
        /// All setup happens in the constructor; Start and Stop have no effect.
        /// </summary>
        public void Start()
        {

        }

        public void Stop()
        {

        }

        /// <summary>
        /// Creates one test contact for the given activity and queues it on the activity's QueueId.
        /// Custom activities return the new contact id; chat activities return an HTML link that
        /// ends the chat again.
        /// </summary>
        public string Test(string activityId, Uri url)
        {
            try
            {
                // Format "N" gives 32 hex digits without hyphens; in the chat branch this id is
                // replaced by the conversation id.
                var contactId = Guid.NewGuid().ToString("N");
                var activity = m_Admin.GetActivity(activityId);
                if (activity.Type == MediaType.Custom)
                {
                    m_ControllerMessages.Contacts.New(contactId, MediaType.Custom, "test", "test", activityId, activity.CampaignId, string.Format("/sampleController?id={0}&action=", contactId), "Belnolia.Client.Agent.SamplePanelControl, SamplePanelControl", 0);

                    var queueId = activity.QueueId;
                    m_ControllerMessages.ACD.Enqueue(contactId, queueId, 0, 0, null, null);
                }
                else if (activity.Type == MediaType.Chat)
                {
                    // Chat branch: the conversation id doubles as the contact id, so chat events
                    // and contact events find each other by the same value.
                    var conversation = ChatConversation.NewConversation(null);
                    contactId = conversation.ConversationId;
                    // Adds the simulated customer under session "FB_Session"; OnChatEvent receives
                    // its chat events, and both TestQuitChat and OnChatEvent find this member
                    // again by that session id.
                    conversation.AddMember("FB_Session", "FB_Name", null, "ABC", OnChatEvent, true);
                    // The format puts the app name in {1} and the id in {0} twice; with chatApp
                    // null and id C the URL is "/chat?id=C&conversationid=C&action=".
                    m_ControllerMessages.Contacts.New(conversation.ConversationId, MediaType.Chat, "test", "test", activityId, activity.CampaignId, string.Format("/{1}?id={0}&conversationid={0}&action=", conversation.ConversationId, m_ChatApp ?? "chat"), "Belnolia.Client.Agent.SamplePanelControl, SamplePanelControl", 0);

                    var queueId = activity.QueueId;
                    m_ControllerMessages.ACD.Enqueue(contactId, queueId, 0, 0, null, null);

                    conversation.SetWaitMessage("Please wait...");
                    // The link repeats the request URL plus "&delete&conversationId=<id>". Because
                    // that URL still carries action=test, ProcessRequest sends the click to
                    // TestQuitChat, and its lowercased keys match "conversationid". HTML-encoding
                    // keeps the ampersands intact inside the attribute.
                    return string.Format("<HTML><A href=\"{0}\">End chat conversation</A></HTML>", WebUtility.HtmlEncode(string.Format("{0}&delete&conversationId={1}", url.OriginalString, contactId)));
                }

                // For other media types nothing is created and the generated id is returned as is.
                return contactId;
            }
            catch (Exception x)
            {
                // The text of any exception becomes the response instead of propagating to the
                // HTTP layer.
                return x.ToString();
            }
        }

        /// <summary>
        /// Removes the simulated "FB_Session" customer and tells remaining agents the chat is over;
        /// the returned strings report which step failed, if any.
        /// </summary>
        public string TestQuitChat(string conversationId)
        {
            var conversation = ChatConversation.GetConversation(conversationId);
            if (conversation != null)
            {
                ChatConversation.ConversationMemberInfo outMember = null;
                foreach (var m in conversation.Members)
                {
                    if (m.SessionId == "FB_Session")
                    {
                        outMember = m;
                        break;
                    }
                }
                if (outMember == null)
                {
                    return "member not found";
                }
                conversation.RemoveMember(outMember, string.Format("{0} left the conversation", outMember.DisplayName));


                // Every member still in the conversation that has an agent id is sent a
                // chat-disconnected notice.
                foreach (var m in conversation.Members)
                {
                    if (m.AgentId != null)
                    {
                        m_ControllerMessages.Agents.ChatDisconnected(m.AgentId, conversation.ConversationId); 
                    }
                }

                // When the removed member is not an agent, the contact ends: it is dequeued only
                // if it is still waiting for an agent, then disconnected as a customer hangup.
                if(string.IsNullOrEmpty(outMember.AgentId))
                {
                    if (conversation.IsWaiting)
                    {
                        m_ControllerMessages.ACD.Dequeue(conversation.ConversationId);
                    }
                    m_ControllerMessages.Contacts.Disconnect(conversation.ConversationId, DisconnectParty.Customer, MappedReason.Hangup);
                }

                return "conversation removed";
            }
            return "conversation not found";
        }

        /// <summary>
        /// Makes the simulated customer echo every message it receives, prefixed with "Yes, ".
        /// </summary>
        void OnChatEvent(string conversationId, ChatEvent args)
        {
            var conversation = ChatConversation.GetConversation(conversationId);
            if (conversation != null)
            {
                ChatConversation.ConversationMemberInfo inMember = null;
                foreach (var m in conversation.Members)
                {
                    if (m.SessionId == "FB_Session")
                    {
                        inMember = m;
                        break;
                    }
                }
                // Messages sent by the simulated customer itself are skipped, so its own replies
                // do not trigger further replies.
                if (args.From.SessionId != "FB_Session")
                {
                    conversation.Say(inMember, -1, "Yes, " + args.Content);
                }
            }
        }

        public string TestDisplayText(string contactId)
        {
            return string.Format("Contact {0}", contactId);
        }


        /// <summary>
        /// Builds a fresh HTML report on each read: inline styles, a heading with the local time,
        /// one table row per matching assembly, and a final fingerprint row.
        /// </summary>
        public string TraceInfo
        {
            get
            {
                StringBuilder sb = null;

                sb = new StringBuilder(1024);
                sb.Append("<HTML><HEAD><TITLE>Sample controller information</TITLE>");
                sb.Append("<style type=\"text/css\"><!--h1{font-size: 20px}h2{font-size: 16px}p{font-size: 12px}");
                sb.Append("table {font-size:12px; border-width: 1px 1px 1px 1px;border-spacing: 2px;border-style: outset outset outset outset;border-color: gray gray gray gray;border-collapse: collapse;background-color: white;}");
                sb.Append("table th {border-width: 1px 1px 1px 1px;padding: 1px 1px 1px 1px;border-style: inset inset inset inset;border-color: gray gray gray gray;background-color: white;-moz-border-radius: 0px 0px 0px 0px;}");
                sb.Append("table td {vertical-align: top;border-width: 1px 1px 1px 1px;padding: 1px 1px 1px 1px;border-style: inset inset inset inset;border-color: gray gray gray gray;background-color: white;-moz-border-radius: 0px 0px 0px 0px;}--></style></HEAD><BODY>");

                sb.AppendFormat("<H1>Sample controller information {0}</H1>", DateTime.Now);

                // Only assemblies whose first AssemblyCompanyAttribute starts with one of two
                // fixed prefixes (case-insensitive) are listed, as "Name FileVersion", or just the
                // name when there is no file version.
                var assemblies = AppDomain.CurrentDomain.GetAssemblies();
                List<string> entries = new List<string>();
                foreach (var assembly in assemblies)
                {
                    var attribs = assembly.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
                    if (attribs.Length > 0)
                    {
                        var company = attribs[0] as AssemblyCompanyAttribute;
                        if (company != null &&
                            (company.Company.StartsWith("Belnolia", StringComparison.OrdinalIgnoreCase) ||
                             company.Company.StartsWith("Ralvavik", StringComparison.OrdinalIgnoreCase)))
                        {
                            var x = FileVersionInfo.GetVersionInfo(assembly.Location);
                            if (x != null && x.FileVersion != null)
                            {
                                entries.Add(assembly.GetName().Name + " " + x.FileVersion);
                            }
                            else
                            {
                                entries.Add(assembly.GetName().Name);
                            }
                        }
                    }
                }
                // Sorting makes the list and the fingerprint independent of assembly load order.
                entries.Sort();
                sb.Append("<TABLE>");
                foreach (var entry in entries)
                {
                    sb.AppendFormat("<TR><TD>{0}</TD></TR>", entry);
                }
                // The fingerprint is Base64 of an MD5 hash over the comma-joined sorted entries,
                // so two servers with the same assemblies and versions show the same string.
                sb.AppendFormat("<TR><TD>{0}</TD></TR>", Convert.ToBase64String(MD5.Create().ComputeHash(Encoding.Default.GetBytes(string.Join(",", entries.ToArray())))));
                sb.Append("</TABLE>");

                return sb.ToString();
            }
        }
    }
}
