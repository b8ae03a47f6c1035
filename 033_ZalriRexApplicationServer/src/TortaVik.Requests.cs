using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.Threading;
using ZalriRex.Admin;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Dispatcher;

namespace ZalriRex.ApplicationServer
{
    public partial class TortaVik : ICtiController
    {
        /// <summary>
        /// The name the controller gives itself in the traces and in the agents' warnings.
        /// </summary>
        private string m_AonName = "TortaVik";

        #region Delayed requests
        /// <summary>
        /// Queues a call that leaves through a carrier. With paced carriers (DialRequestEnqueuedByCarriers
        /// and a carrier with a dialing delay) the calls of one carrier run one after the other on the
        /// carrier's pool thread, each at least the carrier's dialing delay after the one before;
        /// otherwise, or without paceByCarrier, the call is placed at once.
        /// </summary>
        private void EnqueueDelayedRequest(DelayedRequest request, bool paceByCarrier)
        {
            if (paceByCarrier && m_Settings.DialRequestEnqueuedByCarriers && request.Carrier != null && request.Carrier.DialingDelay > 0)
            {
                m_CapsDelayHelper.Enqueue(request, request.Carrier.Id);
            }
            else
            {
                ProcessDelayedRequest(request);
            }
        }

        /// <summary>
        /// Runs one queued call, first waiting what remains of its carrier's dialing delay.
        /// </summary>
        private void ProcessDelayedRequest(object state)
        {
            DelayedRequest request = state as DelayedRequest;
            if (request == null)
                return;
            try
            {
                if (request.Carrier != null && request.Carrier.DialingDelay > 0)
                {
                    CarrierDelayInfo info = m_CarrierDelayInfos.GetOrAdd(request.Carrier.Id, id => new CarrierDelayInfo());
                    TimeSpan wait = info.LastCall.AddMilliseconds(request.Carrier.DialingDelay) - DateTime.UtcNow;
                    if (wait > TimeSpan.Zero)
                    {
                        // A wait longer than the allowed minimum is a carrier overload: warned once a minute.
                        if (wait.TotalMilliseconds > m_Settings.CarrierOverloadMinimumDelay && DateTime.UtcNow - m_LastCarrierOverloadWarning > TimeSpan.FromMinutes(1))
                        {
                            m_LastCarrierOverloadWarning = DateTime.UtcNow;
                            Monitoring.Log(string.Format("Carrier {0} overloaded, calls delayed by {1} ms", request.Carrier.Id, (int)wait.TotalMilliseconds), "TortaVik", MonitoringLevel.Warning);
                        }
                        Thread.Sleep(wait);
                    }
                    info.LastCall = DateTime.UtcNow;
                }
                request.Execute();
            }
            catch (Exception ex)
            {
                Monitoring.Log(ex, "TortaVik");
            }
        }

        /// <summary>
        /// The result of a consultation placed for an agent: a failure is told to the agent.
        /// </summary>
        internal void MakeCallQueued(PartyResult res)
        {
            MakeCallPartyDone(res);
        }

        internal void MakeCallPartyDone(PartyResult res)
        {
            if (res == null || res.IsSuccess)
                return;
            Monitoring.Log(string.Format("Call failed: {0} {1}", res.Code, res.Description), "TortaVik");
            ICtiParty party = res.Party;
            ICtiConversation conversation = party == null ? null : party.Conversation;
            if (conversation != null && conversation.Agent != null)
            {
                try
                {
                    m_DispatcherClient.SetAgentWarning(conversation.Agent.Address, "Call failed: {0}", res.Description ?? res.Code.ToString());
                }
                catch { }
            }
        }
        #endregion

        #region Destinations
        private Destination InterpretDestination(string destination, string location)
        {
            return InterpretDestination(destination, location, (ICtiConversation)null, null);
        }

        private Destination InterpretDestination(string destination, string location, string carrierId)
        {
            return InterpretDestination(destination, location, (ICtiConversation)null, carrierId);
        }

        /// <summary>
        /// What a destination typed by an agent or given by a rule stands for, in this order: a SIP
        /// address is taken as it is; the registration id of a phone is that phone (an insider); an
        /// agent's account is the agent's phone (the agent); a number (digits, with '+', '*', '#') is an
        /// outside line at the outbound gateway of the carrier (the given one, else the default; the
        /// gateway's address holds {0} for the number, its resource is the destination's) that needs a
        /// carrier (the given one, else the conversation's x-cr-prov); any other word is a logical
        /// destination that the core maps (GetInternalDestinationMapping).
        /// Null for an empty destination.
        /// </summary>
        private Destination InterpretDestination(string destination, string location, ICtiConversation conversation, string carrierId)
        {
            if (string.IsNullOrEmpty(destination))
                return null;
            destination = destination.Trim();

            if (destination.StartsWith("sip:", StringComparison.OrdinalIgnoreCase) || destination.StartsWith("sips:", StringComparison.OrdinalIgnoreCase))
            {
                string association = m_Core == null ? null : m_Core.GetAssociationId(ExtractUserFromUriString(destination));
                return new Destination(destination, string.IsNullOrEmpty(association) ? PartyRole.Outsider : PartyRole.Insider, string.IsNullOrEmpty(association) ? CleanVoiceDestination(destination) : association);
            }

            string phoneUri = m_Core == null ? null : m_Core.UriByRegistrationId(destination);
            if (!string.IsNullOrEmpty(phoneUri))
            {
                string association = m_Core.GetAssociationId(destination);
                return new Destination(phoneUri, PartyRole.Insider, string.IsNullOrEmpty(association) ? destination : association);
            }

            Agent agent = m_Admin == null ? null : m_Admin.GetAgentByAccount(destination);
            if (agent != null)
            {
                string agentUri = m_Core == null ? null : m_Core.UriByAssociationId(agent.Id);
                return new Destination(string.IsNullOrEmpty(agentUri) ? destination : agentUri, PartyRole.Agent, agent.Id);
            }

            if (IsPhoneNumber(destination))
            {
                string resource = null;
                string gateway = m_Core == null ? null : conversation != null ? conversation.GetOutboundGateway(carrierId, out resource) : m_Core.GetOutboundGateway(location, carrierId, out resource);
                Destination outside = new Destination(string.IsNullOrEmpty(gateway) ? destination : string.Format(gateway, destination), PartyRole.Outsider, destination);
                outside.ExternalLine = true;
                outside.ResourceId = resource;
                outside.CarrierNeeded = true;
                outside.CarrierIdentifier = !string.IsNullOrEmpty(carrierId) ? carrierId : (conversation == null ? null : conversation.Properties["x-cr-prov"]);
                return outside;
            }

            return new Destination(destination, PartyRole.Insider, destination);
        }

        private static bool IsPhoneNumber(string destination)
        {
            int digits = 0;
            for (int i = 0; i < destination.Length; i++)
            {
                char c = destination[i];
                if (char.IsDigit(c))
                    digits++;
                else if (!(c == '+' && i == 0) && c != '*' && c != '#')
                    return false;
            }
            return digits > 0;
        }

        /// <summary>
        /// Tells the agent that a numbering rule or the black list refused the destination.
        /// </summary>
        private void WarningDestinationNotAllowed(string agentId)
        {
            if (string.IsNullOrEmpty(agentId))
                return;
            try
            {
                m_DispatcherClient.SetAgentWarning(agentId, "Destination not allowed.");
            }
            catch { }
        }

        /// <summary>
        /// The level at which the outbound activity's black list holds the number: above 0 the number
        /// must not be called; -1 when it can't be checked (no number, no activity or black list, no
        /// black list application in the domain).
        /// </summary>
        private int CheckBlackList(string contactId, OutboundActivity outboundActivity, string destination, string category)
        {
            int value;
            return CheckBlackList(contactId, outboundActivity, destination, int.TryParse(category, out value) ? value : -1);
        }

        private int CheckBlackList(string contactId, OutboundActivity outboundActivity, string destination, int category)
        {
            if (string.IsNullOrEmpty(destination) || outboundActivity == null || outboundActivity.BlackListProvider == null)
                return -1;
            IBlackListFactory factory = m_Settings.Domain["BlackListProcessor"] as IBlackListFactory;
            if (factory == null)
                return -1;
            try
            {
                IBlackListProvider provider = factory.GetBlackListProvider(outboundActivity.BlackListProvider);
                if (provider == null)
                    return -1;
                int level = provider.CheckNumber(CleanVoiceDestination(destination), FieldMeanings.None, category < 0 ? (int?)null : category, outboundActivity.Mode, null);
                if (level > 0)
                {
                    Monitoring.Log(string.Format("{0} is black listed (level {1}) for {2}", destination, level, contactId), "TortaVik");
                }
                return level;
            }
            catch (Exception ex)
            {
                Monitoring.Log(ex, "TortaVik");
                return -1;
            }
        }
        #endregion

        #region Contacts
        /// <summary>
        /// A new contact id: 32 hex digits, as the other controllers make them.
        /// </summary>
        private string StatPhoneGetContactId()
        {
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// The dynamic parameters of the contact (its location, preprocessor and activity), merged into
        /// those it already has, as its @@DynamicParameters data.
        /// </summary>
        private void EvaluateAndPublishDynamicParameters(string contactId, string locationId, string preprocessorId, string activityId)
        {
            if (string.IsNullOrEmpty(contactId))
                return;
            try
            {
                NameValueCollection userData = m_DispatcherClient.GetItemData(DispatcherItemTypes.Contact, contactId, "@@DynamicParameters") as NameValueCollection;
                m_DispatcherClient.SetItemData(DispatcherItemTypes.Contact, contactId, "@@DynamicParameters", m_Admin.EvaluateDynamicParameters(locationId, preprocessorId, activityId, userData));
            }
            catch (Exception ex)
            {
                Monitoring.Log(ex, "TortaVik");
            }
        }
        #endregion

        #region Phone and presence commands
        /// <summary>
        /// Logs the agent of this account in on the station (its phone): the station's phone is
        /// associated with the agent. The agent's id, or null when the account or the station is unknown.
        /// </summary>
        private string LoginRequested(string account, string password, string station)
        {
            Agent agent = m_Admin.GetAgentByAccount(account);
            if (agent == null)
            {
                Monitoring.Log(string.Format("Login refused: unknown account {0}", account), "TortaVik");
                return null;
            }
            bool found;
            m_Core.SetAssociationId(station, agent.Id, out found, false);
            if (!found)
            {
                Monitoring.Log(string.Format("Login refused: unknown station {0} for {1}", station, account), "TortaVik");
                return null;
            }
            m_DispatcherClient.AddItem(DispatcherItemTypes.Agent, agent.Id);
            m_DispatcherClient.SetItemData(DispatcherItemTypes.Agent, agent.Id, "@@Station", station);
            return agent.Id;
        }

        private void LogoutRequested(string agentId)
        {
            if (string.IsNullOrEmpty(agentId))
                return;
            m_Core.RemoveAssociationId(agentId);
            m_DispatcherClient.SetItemData(DispatcherItemTypes.Agent, agentId, "@@Station", string.Empty);
        }

        /// <summary>
        /// The agent is ready for calls, or paused, as its phone asked.
        /// </summary>
        private void ReadyRequested(string agentId)
        {
            if (!string.IsNullOrEmpty(agentId))
                m_DispatcherClient.SetAgentAvailable(agentId, new AgentMediaAvailability(MediaType.Voice, true, false, 0));
        }

        private void PauseRequested(string agentId)
        {
            if (!string.IsNullOrEmpty(agentId))
                m_DispatcherClient.SetAgentAvailable(agentId, new AgentMediaAvailability(MediaType.Voice, false, false, 0));
        }

        /// <summary>
        /// A supervisor (agentId) asks to listen to the next (or the previous) conversation started
        /// since a time: the most recent one of the conversations the core says can be listened to, other
        /// than the one the supervisor listens to already; with none, the supervisor waits for the next.
        /// </summary>
        private void ListenRequested(string agentId, DateTime since, SortedList<ConversationExtraData, object> userData, bool next)
        {
            ICtiConversation candidate = null;
            ICtiConversation current = m_Core.GetConversationByAssociationId(agentId);
            foreach (ICtiConversation conv in m_Core.GetPotentialConversationsToListen())
            {
                if (conv == current || conv.Agent == null || conv.Agent.Address == agentId)
                    continue;
                if (next ? conv.CreationTime <= since : conv.CreationTime >= since)
                    continue;
                if (candidate == null || (next ? conv.CreationTime < candidate.CreationTime : conv.CreationTime > candidate.CreationTime))
                    candidate = conv;
            }
            if (candidate == null)
            {
                lock (m_AgentsWaitingForNext)
                    m_AgentsWaitingForNext[agentId] = new AgentMonitoringHelper(userData);
                return;
            }
            if (userData == null)
                userData = new SortedList<ConversationExtraData, object>();
            userData[ConversationExtraData.TimeStamp] = candidate.CreationTime;
            Listen(candidate, agentId, userData);
        }
        #endregion

        #region ICtiController
        /// <summary>
        /// An HTML summary of the controller: its server, the conversations it knows and the agents
        /// waiting to listen.
        /// </summary>
        public string TraceInfo
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("<H2>{0} {1}</H2>", m_AonName, m_Settings.ServerId);
                sb.AppendFormat("<P>Subscriptions: {0}, agents waiting to listen: {1}, carriers paced: {2}</P>", m_Subscriptions.Count, m_AgentsWaitingForNext.Count, m_CarrierDelayInfos.Count);
                return sb.ToString();
            }
        }

        /// <summary>
        /// Properties changed on the conversation (by a party, an IVR): the new values are kept on the
        /// conversation and those of the contact are published on its item; IVR results (CRIVR...) also
        /// go to the statistics.
        /// </summary>
        public void EvtConversationDataChanged(ICtiConversation conversation, IConversationProperties newProperties)
        {
            if (conversation == null || newProperties == null)
                return;
            string contactId = conversation.GetUserData(ConversationExtraData.ContactId) as string;
            NameValueCollection values = newProperties.ToNameValueCollection();
            foreach (string key in values.AllKeys)
            {
                if (key == null)
                    continue;
                conversation.Properties.Add(key, values[key]);
                if (string.IsNullOrEmpty(contactId))
                    continue;
                DispatchContactProperty(contactId, key, values[key]);
                if (key.StartsWith("CRIVR"))
                {
                    ICtiParty ivr = conversation.Preprocessor;
                    StatPhoneContactIVRInfo(contactId, ivr == null ? null : ivr.ResourceId, key, values[key]);
                    if (key == "CRIVRlan" && !string.IsNullOrEmpty(values[key]))
                        StatPhoneContactSetLanguage(contactId, values[key]);
                }
            }
        }
        #endregion
    }
}
