using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using ZalriRex.Admin;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Dispatcher;
using ZalriRex.Tools.Collections;

namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// The dispatcher triggers the controller takes besides the desktop commands: the agents' sessions,
    /// availability and wrap-up, logins, the ACD's queue events on the controller's contacts, and the
    /// dialer's dial requests.
    /// </summary>
    public partial class TortaVik : ICtiController
    {
        #region Agents
        /// <summary>
        /// The agent's desktop session is "Connected" or "Disconnected"; a disconnected agent no longer
        /// waits to listen.
        /// </summary>
        private void OnSessionState(DispatcherItemTypes item, string itemId, string triggerId, object parameters)
        {
            Monitoring.Log(string.Format("SessionState {0} {1}", itemId, parameters), "DispatcherEvt");
            if ("Disconnected".Equals(parameters as string))
            {
                lock (m_AgentsWaitingForNext)
                    m_AgentsWaitingForNext.Remove(itemId);
            }
        }

        /// <summary>
        /// An agent no longer available for voice keeps no idle phone connection when
        /// DropConnectionOnPause says so.
        /// </summary>
        private void OnAgentAvailable(string agentId, IEnumerable<AgentMediaAvailability> availabilities)
        {
            if (availabilities == null)
                return;
            foreach (AgentMediaAvailability availability in availabilities)
            {
                Monitoring.Log(string.Format("Available {0} {1} {2}", agentId, availability.MediaType, availability.Available), "DispatcherEvt");
                if ((availability.MediaType & MediaType.Voice) != 0 && !availability.Available)
                    OnVoiceConnectionNotNeeded(DispatcherItemTypes.Agent, agentId, null, null);
            }
        }

        private void OnIndirectAgentAvailable(string agentId, IEnumerable<AgentMediaAvailability> availabilities)
        {
            OnAgentAvailable(agentId, availabilities);
        }

        /// <summary>
        /// The agent entered (true) or left (false) its wrap-up; kept as the agent's @@Wrapup data.
        /// </summary>
        private void OnAgentWrapupStateChanged(DispatcherItemTypes item, string itemId, string triggerId, object parameters)
        {
            Monitoring.Log(string.Format("WrapupStateChanged {0} {1}", itemId, parameters), "DispatcherEvt");
            if (parameters is bool)
                m_DispatcherClient.SetItemData(DispatcherItemTypes.Agent, itemId, "@@Wrapup", (bool)parameters);
        }

        private void OnPauseChanged(DispatcherItemTypes item, string itemId, string propertyName, object value)
        {
            bool paused;
            if (item == DispatcherItemTypes.Agent && value != null && bool.TryParse(value.ToString(), out paused) && paused)
                OnVoiceConnectionNotNeeded(item, itemId, propertyName, value);
        }

        /// <summary>
        /// @@DoLogin on an agent's item: the agent takes the station (parameter: the station, or
        /// [station]) as its phone. @@DoLogout: the agent leaves its phone.
        /// </summary>
        private void OnDoLogin(DispatcherItemTypes item, string itemId, string triggerId, object parameters)
        {
            string station = parameters as string ?? ((parameters as object[])?.FirstOrDefault() as string);
            Monitoring.Log(string.Format("OnDoLogin {0} {1}", itemId, station), "DispatcherEvt");
            if (item != DispatcherItemTypes.Agent || string.IsNullOrEmpty(station))
                return;
            bool found;
            m_Core.SetAssociationId(station, itemId, out found, false);
            if (found)
                m_DispatcherClient.SetItemData(DispatcherItemTypes.Agent, itemId, "@@Station", station);
            else
                m_DispatcherClient.SetAgentWarning(itemId, "Unknown station {0}", station);
        }

        private void OnDoLogout(DispatcherItemTypes item, string itemId, string triggerId, object parameters)
        {
            Monitoring.Log(string.Format("OnDoLogout {0}", itemId), "DispatcherEvt");
            if (item == DispatcherItemTypes.Agent)
                LogoutRequested(itemId);
        }

        /// <summary>
        /// A recording forbidden on a contact stops the contact's recording.
        /// </summary>
        private void OnRecordingForbidden(DispatcherItemTypes item, string itemId, string propertyName, object value)
        {
            RecordingAuthorizationMode mode;
            if (value is RecordingAuthorizationMode)
                mode = (RecordingAuthorizationMode)value;
            else if (value is int)
                mode = (RecordingAuthorizationMode)(int)value;
            else if (value == null || !Enum.TryParse(value.ToString(), true, out mode))
                return;
            if (mode != RecordingAuthorizationMode.Allowed && mode != RecordingAuthorizationMode.None)
                StatPhoneContactRecordingStop(itemId);
        }

        /// <summary>
        /// An agent's item removed (the agent left): its phone is no longer its.
        /// </summary>
        private void OnItemRemoved(DispatcherItemTypes item, string itemId)
        {
            if (item == DispatcherItemTypes.Agent && m_Core != null)
            {
                m_Core.RemoveAssociationId(itemId);
                lock (m_AgentsWaitingForNext)
                    m_AgentsWaitingForNext.Remove(itemId);
            }
        }
        #endregion

        #region ACD
        /// <summary>
        /// The data of one of this controller's contacts (@@ControllerId is the server id), with the
        /// conversation it lives in (@@LowerLevelInfo); null for another controller's contact.
        /// </summary>
        private object[] GetOwnContactData(string contactId, out ICtiConversation conversation, params string[] keys)
        {
            conversation = null;
            object[] values = m_DispatcherClient.GetItemData(DispatcherItemTypes.Contact, contactId, new string[] { "@@ControllerId", "@@LowerLevelInfo" }.Concat(keys).ToArray());
            if (values == null || !m_Settings.ServerId.Equals(values[0]))
                return null;
            conversation = m_Core.GetConversation(values[1] as string);
            return values.Skip(2).ToArray();
        }

        private static int ToInt(object value, int otherwise = 0)
        {
            int result;
            return value is int ? (int)value : (value != null && int.TryParse(value.ToString(), out result) ? result : otherwise);
        }

        /// <summary>
        /// The ACD queued the contact (@@Queue, @@Position, @@EstimatedWait): the statistics' queue
        /// start, and after InboundQueueMusicDelay the customer gets its queue's music.
        /// </summary>
        private void OnACDEnqueued(DispatcherItemTypes item, string itemId, string triggerId, object parameters)
        {
            ICtiConversation conversation;
            object[] data = GetOwnContactData(itemId, out conversation, "@@Queue", "@@Position", "@@EstimatedWait");
            if (data == null)
                return;
            string queueId = data[0] as string;
            int position = ToInt(data[1]), ewt = ToInt(data[2]);
            Monitoring.Log(string.Format("Enqueued {0} {1} {2} {3}", itemId, queueId, position, ewt), "DispatcherEvt");
            StatPhoneContactQueueStarted(itemId, queueId, m_Admin.GetQueue(queueId) == null && m_Admin.GetAgent(queueId) != null, position, ewt);
            if (conversation != null)
            {
                conversation.SetUserData(ConversationExtraData.Enqueued, queueId);
                m_Delayer.Add(null, new EnqueuedInfo(itemId, conversation.Id, queueId, position, ewt), Math.Max(m_Settings.InboundQueueMusicDelay, 1), QueueMusicNeeded);
            }
        }

        private void OnACDDequeued(DispatcherItemTypes item, string itemId, string triggerId, object parameters)
        {
            ICtiConversation conversation;
            object[] data = GetOwnContactData(itemId, out conversation, "@@Queue", "@@Position", "@@EstimatedWait", "@@SecurePosition", "@@SecureEstimatedWait");
            if (data == null)
                return;
            string queueId = data[0] as string;
            Monitoring.Log(string.Format("Dequeued {0} {1}", itemId, queueId), "DispatcherEvt");
            StatPhoneContactQueueEnded(itemId, queueId, m_Admin.GetQueue(queueId) == null && m_Admin.GetAgent(queueId) != null, ToInt(data[1]), ToInt(data[2]), ToInt(data[3]), ToInt(data[4]));
            if (conversation != null)
                conversation.SetUserData(ConversationExtraData.Enqueued, null);
        }

        /// <summary>
        /// The contact's new place in its queue, given to the customer's queue announcements (x-cr-pos,
        /// x-cr-ewt).
        /// </summary>
        private void OnACDQueuePositionChanged(DispatcherItemTypes item, string itemId, string triggerId, object parameters)
        {
            ICtiConversation conversation;
            object[] data = GetOwnContactData(itemId, out conversation, "@@Queue", "@@Position", "@@EstimatedWait", "@@SecurePosition", "@@SecureEstimatedWait");
            if (data == null)
                return;
            StatPhoneContactQueuePositionChanged(itemId, data[0] as string, false, ToInt(data[1]), ToInt(data[2]), ToInt(data[3]), ToInt(data[4]));
            if (conversation != null)
            {
                conversation.Properties.Add("x-cr-pos", ToInt(data[1]).ToString());
                conversation.Properties.Add("x-cr-ewt", ToInt(data[2]).ToString());
            }
        }

        /// <summary>
        /// The ACD chose an agent (@@Agent, @@Team) for the contact: its phone is called for the
        /// customer (the agent's desktop is alerted when it rings). A conversation gone meanwhile is
        /// dequeued when DequeueOnDistributedNullConversation; an agent without a phone is unreachable
        /// and the contact goes back to its queue.
        /// </summary>
        private void OnACDDistributionFound(DispatcherItemTypes item, string itemId, string triggerId, object parameters)
        {
            ICtiConversation conversation;
            object[] data = GetOwnContactData(itemId, out conversation, "@@Agent", "@@Team");
            if (data == null)
                return;
            string agentId = data[0] as string;
            Monitoring.Log(string.Format("DistributionFound {0} {1}", itemId, agentId), "DispatcherEvt");
            if (conversation == null || conversation.Customer == null)
            {
                if (m_Settings.DequeueOnDistributedNullConversation)
                    DispatchACDContactDequeue(itemId);
                return;
            }
            if (string.IsNullOrEmpty(agentId))
                return;
            string agentUri = m_Core.UriByAssociationId(agentId);
            if (string.IsNullOrEmpty(agentUri))
            {
                StatAgentUnreachable(itemId, agentId);
                DispatchACDContactEnqueue(itemId, conversation.Id, conversation.Properties.ToNameValueCollection());
                return;
            }
            AsyncExecutionTimer.Global.Remove(string.Format("Ovf{0}", itemId));
            conversation.SetUserData(ConversationExtraData.AgentDistributedTo, agentId);
            conversation.SetUserData(ConversationExtraData.TeamId, data[1] as string);
            conversation.SetUserData(ConversationExtraData.EXTRADATA_CustomerGUID, itemId);
            Destination agent = new Destination(IncludeHeaders(agentUri, m_Settings.AgentSpecialHeader, "x-cr-con=" + itemId), PartyRole.Agent, agentId);
            PartyResult res = conversation.MakeCall(conversation.Customer, agent);
            if (res == null || !res.IsSuccess)
            {
                StatAgentUnreachable(itemId, agentId);
                DispatchACDContactEnqueue(itemId, conversation.Id, conversation.Properties.ToNameValueCollection());
            }
        }
        #endregion

        #region Dialer
        /// <summary>
        /// The dialer asks for a dial (@@RequestDial on the dial's item, whose data is the request,
        /// DialRequestData.ItemDataKeys): queued for the dialer processing thread.
        /// </summary>
        private void OnDialerRequestDial(DispatcherItemTypes item, string itemId, string triggerId, object parameters)
        {
            if (string.IsNullOrEmpty(itemId))
                return;
            DialRequestData request = DialRequestData.FromItemData(itemId, m_DispatcherClient.GetItemData(DispatcherItemTypes.Contact, itemId, DialRequestData.ItemDataKeys));
            Monitoring.Log(string.Format("RequestDial {0} {1} {2}", itemId, request.Destination, request.ActivityId), "DispatcherEvt");
            m_DialerProcessingThread.Enqueue(request);
        }

        /// <summary>
        /// The dialer takes the dial back: a call of it that no agent took yet is cleared.
        /// </summary>
        private void OnDialerCancelDial(DispatcherItemTypes item, string itemId, string triggerId, object parameters)
        {
            Monitoring.Log(string.Format("CancelDial {0}", itemId), "DispatcherEvt");
            foreach (ICtiConversation conversation in m_Core.GetConversations(ConversationExtraData.DialId, itemId))
            {
                if (conversation.GetUserData(ConversationExtraData.ConnectedToCsr) == null)
                    conversation.Clear();
            }
            DispatchDialerSetCallProgress(itemId, DialingState.Finish, DialDisconnectionReason.Abandoned);
        }

        /// <summary>
        /// Places one requested dial: the numbering rules, carrier and black list of its activity
        /// (EvaluateDialerNumberingRules), the statistics' dialing, then the customer's call; when it
        /// answers the contact goes to the requested agent, else to the requested queue.
        /// </summary>
        private void ProcessDialerRequest(object state)
        {
            DialRequestData request = state as DialRequestData;
            if (request == null)
                return;
            try
            {
                IActivity activity = m_Admin.GetActivity(request.ActivityId);
                OutboundActivity outboundActivity = activity as OutboundActivity;
                string destination = request.Destination;
                string originator = request.Originator;
                string carrierId = request.CarrierId;
                string resourceId = request.ResourceId;
                string selectedCarrier = null;
                bool blackListed = false;
                if (!request.NumberingRulesEvaluated)
                {
                    EvaluateDialerNumberingRules(outboundActivity, activity, request.DialId, request.LocationId, ref destination, ref originator, ref carrierId, ref resourceId,
                        request.BlacklistVerified, request.BlacklistVerified, ref selectedCarrier, out blackListed, null, outboundActivity == null ? 0 : (int)outboundActivity.Mode);
                }
                if (blackListed || string.IsNullOrEmpty(destination))
                    return;

                string recordingId = Guid.NewGuid().ToString("N");
                NameValueCollection properties = new NameValueCollection();
                properties.Add("x-cr-acc", m_Settings.ServerId);
                properties.Add("x-cr-con", request.DialId);
                properties.Add("x-cr-rec", recordingId);
                if (activity != null)
                    properties.Add("x-cr-act", activity.Id);
                // The x-cr- headers the rules put on the destination (the provider, an extended
                // carrier's settings) are the call's properties too.
                int query = destination.IndexOf('?');
                if (query >= 0)
                {
                    foreach (string header in destination.Substring(query + 1).Split('&'))
                    {
                        string[] pair = header.Split(new char[] { '=' }, 2);
                        if (pair.Length == 2 && pair[0].StartsWith("x-cr-"))
                            properties[pair[0]] = pair[1];
                    }
                }

                SortedList<ConversationExtraData, object> userData = new SortedList<ConversationExtraData, object>();
                userData[ConversationExtraData.ContactId] = request.DialId;
                userData[ConversationExtraData.DialId] = request.DialId;
                userData[ConversationExtraData.CustomerId] = request.CustomerId;
                userData[ConversationExtraData.ContactListId] = request.ContactListId;
                userData[ConversationExtraData.LockedDialing] = request.LockedDialing;
                if (outboundActivity != null)
                {
                    userData[ConversationExtraData.Activity] = outboundActivity;
                    userData[ConversationExtraData.ActivityId] = outboundActivity.Id;
                }
                if (!string.IsNullOrEmpty(request.TargetWorkerId))
                    userData[ConversationExtraData.AgentRequest] = request.TargetWorkerId;
                if (!string.IsNullOrEmpty(request.TargetQueueId))
                    userData[ConversationExtraData.QueueId] = request.TargetQueueId;
                Carrier carrier = string.IsNullOrEmpty(selectedCarrier) ? null : m_Admin.GetCarrier(selectedCarrier);
                if (carrier != null)
                    userData[ConversationExtraData.RoutedCarrier] = carrier;

                Destination customer = new Destination(destination, PartyRole.Customer, "customer");
                customer.ExternalLine = true;
                customer.DialerRequest = true;
                customer.ResourceId = resourceId;
                if (!string.IsNullOrEmpty(request.LocationId))
                    properties.Add("x-cr-loc", request.LocationId);

                ConversationResult res = m_Core.MakeCall(customer, this, properties, userData, false);
                if (res == null || !res.IsSuccess)
                {
                    Monitoring.Log(string.Format("Dial {0} to {1} failed: {2}", request.DialId, destination, res == null ? null : res.Description), "TortaVik");
                    DispatchDialerSetCallProgress(request.DialId, DialingState.Finish, DialDisconnectionReason.Congestion);
                    DispatchContactDisconnected(request.DialId);
                    return;
                }
                DispatchDialerSetCallProgress(request.DialId, DialingState.Dialing, DialDisconnectionReason.Unknown, request.TargetWorkerId);
                StatPhoneContactDialing(request.DialId, false, destination, originator, null, request.ActivityId, outboundActivity == null ? DialingMode.Inbound : outboundActivity.Mode,
                    activity == null ? null : activity.CampaignId, res.Conversation == null ? null : res.Conversation.Id, recordingId, request.LockedDialing, 0, true, resourceId, activity == null ? null : activity.PluginId);
            }
            catch (Exception ex)
            {
                Monitoring.Log(ex, "TortaVik");
            }
        }
        #endregion
    }
}
