/*
 * Handles the call-control callbacks of a CTI controller and the helpers they use. Transfer events
 * update contact statistics and dispatcher item data, and they clear a source conversation once it
 * has been emptied. A failed transfer puts the customer back into a queue. Destination mapping
 * sends an inbound number to an IVR, to a queue hold or to a registered phone. Presence
 * subscriptions become login, ready, pause and logout requests. Private helpers place outbound
 * listen, recording and playback calls through m_Core.MakeCall, and the timer callbacks receive
 * their party or queue info as an object state. Conversations are linked to each other and to
 * dispatcher contacts through ConversationExtraData user data and conversation properties.
 */
namespace ZalriRex.ApplicationServer
{
    using System;
    using System.Diagnostics;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;


    using ZalriRex.Admin;
    using Queue = ZalriRex.Admin.Queue;
	

    using ZalriRex.ApplicationServer.Diagnostics;
    using ZalriRex.Tools.Threading;
    using System.Security.Cryptography;


    using ZalriRex.Dispatcher;
    /// <summary>
    /// Default implementation of the ctiController with minimal configurability
    /// </summary>
    public partial class TortaVik : ICtiController
    {

        #region ICtiController Members

        /// <summary>
        /// Called after the control system has conferenced two paries together
        /// </summary>
        /// <param name="conversation"></param>
        /// <param name="created"></param>
        public void EvtConferenceStatusChanged(ICtiConversation conversation, bool created)
        {
        }

        /// <summary>
        /// Called after the control system has transfered one party to another
        /// through the conversations Transfer or Join methods.
        /// </summary>
        /// <param name="from">From whom did the transfer originate</param>
        /// <param name="removedParties">Which parties were removed from the 'from' conversation</param>
        /// <param name="to">To whom did the transfer or join go</param>
        /// <param name="addedParties">Which parties were added to the 'to' conversation</param>
        public void EvtTransferring(ICtiConversation from, ICtiParty[] removedParties, ICtiConversation to, ICtiParty[] addedParties)
        {
            // Set only when exactly one party was removed and that party is the customer. The
            // external-transfer branch below then also records the contact as disconnected.
            bool transferCustomerRemoval = false;
            
            // Each removed and added party is rendered as "description(role)" for the log line.
            // For example, a party with DeviceDescription "Desk 12" and role Customer becomes
            // "Desk 12(Customer)", and several parties are joined with commas.
            string[] removed = new string[removedParties.Length];
            if (removedParties.Length == 1 && removedParties[0].Role == PartyRole.Customer)
            {
                transferCustomerRemoval = true;
            }
            for (int i = 0; i < removed.Length; i++)
            {
                removed[i] = string.Format("{0}({1})", removedParties[i].DeviceDescription, removedParties[i].Role);
            }
            string[] added = new string[addedParties.Length];
            for (int i = 0; i < added.Length; i++)
            {
                added[i] = string.Format("{0}({1})", addedParties[i].DeviceDescription, addedParties[i].Role);
            }
            Monitoring.Log(string.Format("Transferring parties from conversation {0} to conversation {1} (removed:{2}, added:{3})", from.Id, to.Id, string.Join(",", removed), string.Join(",", added)), "TortaVik");
            string transfertype = null;
            // If reading the InternalTransfer marker throws, transfertype stays null, and the
            // transfer is handled as an external one.
            try
            {
                transfertype = from.GetUserData(ConversationExtraData.InternalTransfer) as string;
            }
            catch { }
            // A non-empty InternalTransfer marker, which EvtTransferFailed sets after
            // re-enqueueing, selects the internal path. That path records a forward result of
            // (true, false) and a transferring statistic with false. The external path records
            // transferring with true and, on a lone customer removal, a disconnect.
            if (!string.IsNullOrEmpty(transfertype))
            {
                
                StatTempForwardResult(from.GetUserData(ConversationExtraData.ContactId) as string, true, false);
                Monitoring.Log(string.Format("Transfer is internal {0}", transfertype), "TortaVik");
                StatPhoneContactTransferring(from.GetUserData(ConversationExtraData.ContactId) as string, (from.Agent == null) ? string.Empty : from.Agent.Address, false);
            }
            else
            {
                string contactId = from.GetUserData(ConversationExtraData.ContactId) as string;
                StatPhoneContactTransferring(contactId, (from.Agent == null) ? string.Empty : from.Agent.Address, true);
                if (transferCustomerRemoval)
                {
                    // The disconnect is booked with an empty agent string, DisconnectParty.Other,
                    // a zero value and MappedReason.END.
                    StatPhoneContactDisconnected(contactId, string.Empty, ZalriRex.Data.DisconnectParty.Other, 0, ZalriRex.Data.MappedReason.END);
                }

            }

            //
            // inform dispatcher that this contact has more information
            //
            try
            {
                // Stores the target conversation id under "@@LowerLevelInfo" on the contact's
                // dispatcher item. Exceptions are swallowed so that a dispatcher failure does not
                // stop the party cleanup below.
                m_DispatcherClient.SetItemData(DispatcherItemTypes.Contact, from.GetUserData(ConversationExtraData.ContactId) as string, "@@LowerLevelInfo", to.Id);
            }
            catch
            {
            }

            // Each added party gets its HeldByAssociationId reset inside its own try, so one
            // failing party does not skip the others.
            for (int i = 0; i < addedParties.Length; i++)
            {
                try
                {
                    addedParties[i].HeldByAssociationId = null;
                }
                catch { }
            }

            for (int i = 0; i < removedParties.Length; i++)
            {
                try
                {
                    // Only removed parties with a nonzero PublicSequenceNumber trigger a future
                    // voice-disconnect dispatch. Any exception, for example from reading
                    // from.Agent, skips just that party.
                    if (removedParties[i].PublicSequenceNumber != 0)
                    {
                        DispatchFutureAgentVoiceDisconnected(from.Agent.Address, from.GetUserData(ConversationExtraData.ContactId) as string, removedParties[i].PublicSequenceNumber);
                    }
                }
                catch { }

            }

            // Defaults to true. Only a non-null stored value overrides it, and a stored value that
            // cannot be cast to bool throws inside the try and leaves the value at true.
            bool agentLeavingNormally = true;
            try
            {
                if (from.GetUserData(ConversationExtraData.AgentLeavingNormally) != null)
                {
                    agentLeavingNormally = (bool)from.GetUserData(ConversationExtraData.AgentLeavingNormally);
                }
            }
            catch { }
            // The source conversation is cleared only when at most one party remains and the agent
            // is leaving normally. If the single removed party is an agent, its voice disconnect
            // is dispatched before from.Clear() runs.
            if ((from.Parties.Length <= 1) && agentLeavingNormally)
            {
                if (removedParties.Length == 1 && removedParties[0].IsRoleAgent)
                {
                    DispatchAgentVoiceDisconnected(removedParties[0].Address, from.GetUserData(ConversationExtraData.ContactId) as string);
                }
                from.Clear();
            }
        }

        /// <summary>
        /// Called after a transfer initiated by the from party has sucessfully
        /// taken place.
        /// After a transfer initiated by the from party the Soure conversation will be
        /// empty, and the target conversation will contain all the parties.
        /// </summary>
        /// <param name="conv"></param>
        public void EvtTransferSucceeded(ICtiConversation conv)
        {
            // Records a forward result of (true, true) for the conversation's contact. Any
            // exception is logged rather than raised to the caller.
            Monitoring.Log(string.Format("Transfer succeeded in conversation {0}", conv.Id), "TortaVik");
            try
            {
                string contactId = conv.GetUserData(ConversationExtraData.ContactId) as string;
                StatTempForwardResult(contactId, true, true);
            }
            catch (Exception ex)
            {
                this.Monitoring.Log(ex.ToString(), "TortaVik");
            }
        }

        /// <summary>
        /// Called after the transfer was initiated by the from parties has failed.
        /// </summary>
        /// <param name="conversation"></param>
        public void EvtTransferFailed(ICtiConversation conversation)
        {
            // The failed forward result (false, true) is recorded before any condition is checked,
            // even when contactId is null.
            Monitoring.Log(string.Format("Transfer failed in conversation {0}", conversation.Id), "TortaVik");
            string transferQueue = conversation.GetUserData(ConversationExtraData.InternalTransferQueue) as string;
            string contactId = conversation.GetUserData(ConversationExtraData.ContactId) as string;
            StatTempForwardResult(contactId, false, true);
            // The customer is re-enqueued only when a transfer queue was stored, a contact id
            // exists and a non-idle customer is still present. Otherwise the method only logs and
            // records the statistic.
            if (transferQueue != null && contactId != null && conversation.Customer != null && conversation.Customer.State != PartyState.Idle)
            {
                // The queue id is written both as the "CRIVRqueue" property and as QueueId user
                // data. The property has to be added first, because the enqueue call receives the
                // properties as a NameValueCollection.
                conversation.Properties.Add("CRIVRqueue", transferQueue);
                conversation.SetUserData(ConversationExtraData.QueueId, transferQueue);
                DispatchACDContactEnqueue(contactId, conversation.Id, conversation.Properties.ToNameValueCollection());

                VerifyDestination(conversation, new Destination(conversation.GetResourceUri(ResourceRole.Voice), PartyRole.SoftHold, string.Empty));
                // Setting InternalTransfer to the queue id makes a later EvtTransferring on this
                // conversation take the internal branch.
                conversation.SetUserData(ConversationExtraData.InternalTransfer, transferQueue);
                Monitoring.Log(string.Format("Adding InternalTransfer {0}", transferQueue), "TortaVik");
            }
        }

        /// <summary>
        /// Find the resource to satisfy the requirements of the role in the conversation.
        /// </summary>
        public Destination GetResource(ICtiConversation conversation, PartyRole role)
        {
            // Role is tested as a bit flag, so any role containing the Hold bits matches here.
            // Hold is tested before Vmail, so a role that carries both gets a hold resource.
            if ((role & PartyRole.Hold) == PartyRole.Hold)
            {
                string holdMusic = null;
                object queueInfo = conversation.GetUserData(ConversationExtraData.InboundActivity);                
                // A non-empty "CRIVRmusic" property becomes the hold destination and is resolved
                // through VerifyDestination. Without one, the conversation's voice resource URI is
                // returned without that resolution.
                holdMusic = conversation.Properties["CRIVRmusic"];                
                if (!string.IsNullOrEmpty(holdMusic))
                {
                    return VerifyDestination(conversation, new Destination(holdMusic, role, holdMusic));
                }
                string resource = conversation.GetResourceUri(ResourceRole.Voice);

                return new Destination(resource, role, resource);

            }
            if ((role & PartyRole.Vmail) == PartyRole.Vmail)
            {
                // Voicemail roles are sent to the conversation's MediaStore resource. A role
                // matching neither flag gets null.
                string resource = conversation.GetResourceUri(ResourceRole.MediaStore);
                return new Destination(resource, role, resource);
            }
            return null;
        }

        /// <summary>
        /// Called when a registration is added
        /// </summary>
        /// <param name="registrationId"></param>
        public void EvtRegistrationAdded(string registrationId)
        {

        }

        /// <summary>
        /// Called when a registration is removed
        /// </summary>
        /// <param name="registrationId"></param>
        public void EvtRegistrationRemoved(string registrationId)
        {

        }

        /// <summary>
        /// Called when a registration is updated
        /// </summary>
        /// <param name="registrationId"></param>
        public void EvtRegistrationUpdated(string registrationId)
        {
        }

        /// <summary>
        /// Stop
        /// </summary>
        public void Stop()
        {
            // Stops the dialer processing thread first and then the contact terminator.
            m_DialerProcessingThread.Stop();
            m_ContactTerminator.Stop();
        }

        /// <summary>
        /// Registers the subscription under its key while holding the m_Subscriptions lock, and
        /// then reacts according to the handler type. A message-waiting handler is reset to no
        /// waiting messages. A presence handler triggers a login.
        /// </summary>
        public void EvtSubscriptionInitiated(ICtiSubscription subscription)
        {
            Monitoring.Log(string.Format("{0} initiated", subscription.Key), "Subscription");
            lock (m_Subscriptions)
            {
                m_Subscriptions.Add(subscription.Key, subscription);
            }
            if (subscription.EventPackageHandler is ICtiMessageWaitingSubscription)
            {
                (subscription.EventPackageHandler as ICtiMessageWaitingSubscription).MessagesWaiting = false;
            }
            else if (subscription.EventPackageHandler is ICtiPresenceSubscription)
            {
                ICtiPresenceSubscription presSub = subscription.EventPackageHandler as ICtiPresenceSubscription;
                Monitoring.Log(string.Format("Login {0} on {1}", presSub.User, presSub.Station), "TortaVik");
                // LoginRequested is called with the presence user, an empty second argument and
                // the station. The returned agent id is stored on the subscription only when it is
                // non-empty, so later notifications and the logout on termination use it.
                string agentId = LoginRequested(presSub.User, string.Empty, presSub.Station);
                if (!string.IsNullOrEmpty(agentId))
                {
                    presSub.AgentId = agentId;
                }

            }
        }

        /// <summary>
        /// Removes the subscription under the same lock used when it was added. For presence
        /// handlers it then logs out the agent id that was stored at initiation.
        /// </summary>
        public void EvtSubscriptionTerminated(ICtiSubscription subscription)
        {
            Monitoring.Log(string.Format("{0} terminated", subscription.Key), "Subscription");
            lock (m_Subscriptions)
            {
                m_Subscriptions.Remove(subscription.Key);
            }
            if (subscription.EventPackageHandler is ICtiPresenceSubscription)
            {
                ICtiPresenceSubscription presSub = subscription.EventPackageHandler as ICtiPresenceSubscription;
                Monitoring.Log(string.Format("Logout (subscription terminated) {0}", presSub.AgentId), "TortaVik");
                LogoutRequested(presSub.AgentId);
            }
        }


        public void EvtNotificationReceived(ICtiSubscription subscription)
        {
            Monitoring.Log(string.Format("Notification {0} received: {1}", subscription.Key, subscription.EventPackageHandler.ToString()), "Subscription");
            if (subscription.EventPackageHandler is ICtiPresenceSubscription)
            {
                ICtiPresenceSubscription presSub = subscription.EventPackageHandler as ICtiPresenceSubscription;
                // The log line calls every state other than "open" a pause, but only "open" leads
                // to ReadyRequested and only "closed" leads to PauseRequested. Any other state
                // changes nothing.
                Monitoring.Log(string.Format("Agent {0} request {1}", presSub.AgentId, (presSub.State.Equals("open")) ? "ready" : "pause"), "TortaVik");
                if (presSub.State.Equals("open"))
                {
                    ReadyRequested(presSub.AgentId);
                }
                else if (presSub.State.Equals("closed"))
                {
                    PauseRequested(presSub.AgentId);
                }
            }
        }


        /// <summary>
        /// Called when an incoming call presents a destination that needs to be translated to an external/internal destination
        /// </summary>
        /// <param name="conversation"></param>
        /// <param name="destination"></param>
        /// <returns></returns>
        public Destination GetInternalDestinationMapping(ICtiConversation conversation, Destination destination, string internalDestination)
        {
            // Any exception raised while building the log line is ignored, so mapping continues.
            try
            {
                Monitoring.Log(string.Format("GetInternalDestinationMapping {0} ({1})", destination.RawValue, internalDestination), "TortaVik");
            }
            catch { }

            



            // Looks up an inbound voice activity for the internal destination. When one is found,
            // the activity, its id and its ListenAllowed flag are stored in user data before the
            // Reject check, so a rejected call still carries them.
            InboundActivity activity = m_Admin.GetInboundActivity(internalDestination, MediaType.Voice, null);
            string contactId = conversation.GetUserData(ConversationExtraData.ContactId) as string;

            if (activity != null)
            {
                conversation.SetUserData(ConversationExtraData.InboundActivity, activity);
                conversation.SetUserData(ConversationExtraData.InboundActivityId, activity.Id);
                conversation.SetUserData(ConversationExtraData.agtListenAllowed, activity.ListenAllowed);
                if (activity.Reject)
                {
                    // A rejecting activity yields null, and no activity or contact properties are
                    // added.
                    return null;
                }
                conversation.Properties.Add("x-cr-act", activity.Id);
                conversation.Properties.Add("x-cr-con", contactId);
                // A preprocessor takes precedence over a queue. The call is routed to the
                // preprocessor resource with the IVR role, and the preprocessor is kept as IVR
                // user data.
                if (activity.Preprocessor != null)
                {
                    conversation.Properties.Add("x-cr-ivr", activity.PreprocessorId);
                    conversation.SetUserData(ConversationExtraData.IVR, activity.Preprocessor);
                    return VerifyDestination(conversation, new Destination(activity.Preprocessor.Resource, PartyRole.IVR, activity.Preprocessor.Resource));

                }
                else if (activity.Queue != null)
                {
                    // With a queue and no preprocessor, the contact is enqueued at the dispatcher
                    // and the call goes to a SoftHold destination. Its empty raw value is replaced
                    // by the URI that VerifyDestination resolves.
                    conversation.Properties.Add("CRIVRqueue", activity.QueueId);
                    conversation.SetUserData(ConversationExtraData.QueueId, activity.QueueId);
                    DispatchACDContactEnqueue(contactId, conversation.Id, conversation.Properties.ToNameValueCollection());
                    return VerifyDestination(conversation, new Destination(string.Empty, PartyRole.SoftHold, string.Empty));
                }
                // An activity with neither a preprocessor nor a queue produces null.
                return null;
            }

            // Without a matching activity, the raw destination is treated as a registration id.
            return GetInternalDestinationMapping(destination);
        }

        private Destination GetInternalDestinationMapping(Destination destination)
        {

            // A raw value that has no registered URI maps to null. A registered URI is always
            // returned with CarrierNeeded set to false.
            string uri = m_Core.UriByRegistrationId(destination.RawValue);
            if (!string.IsNullOrEmpty(uri))
            {
                string aid = m_Core.GetAssociationId(destination.RawValue);
                // The caller's role and address are kept when the registration has no association
                // id or when the role includes ConsultedAgent. Otherwise the role becomes Agent
                // and the address becomes the association id.
                if (string.IsNullOrEmpty(aid) || (destination.Role & PartyRole.ConsultedAgent) == PartyRole.ConsultedAgent)
                {
                    Monitoring.Log(string.Format("Giving ConsultedAgent mapping to {0}", destination.RawValue), "Mapping");
                    return new Destination(uri, destination.Role, destination.Address) { CarrierNeeded = false };
                }
                Monitoring.Log(string.Format("Giving agent mapping to {0}", destination.RawValue), "Mapping");
                return new Destination(uri, PartyRole.Agent, aid) { CarrierNeeded = false };
            }
            return null;
        }

        public bool OnRegistrationRequest(string registrationId)
        {
            // A REGISTER is accepted only when the admin data knows a phone with that address.
            // Rejections are logged.
            bool isValidAccount = (this.m_Admin.GetPhoneByAddress(registrationId) != null);
            if (!isValidAccount)
            {
                this.Monitoring.Log(string.Format("Rejecting REGISTER request on {0}", registrationId), "TortaVik");
            }
           
            return isValidAccount;
        }

        /// <summary>
        /// Main handle for initiating a 'listen' presentation for an agent
        /// </summary>
        /// <param name="conversationToListenTo"></param>
        /// <param name="strAgtRequestingListen"></param> 
        /// <param name="userDataToAdd"></param> 
        private void Listen(ICtiConversation conversationToListenTo, string strAgtRequestingListen, SortedList<ConversationExtraData, object> userDataToAdd)
        {
            // An empty requesting agent ends the request at once. Otherwise the agent is removed
            // from m_AgentsWaitingForNext before anything else is checked.
            if (String.IsNullOrEmpty(strAgtRequestingListen))
            {
                this.Monitoring.Log("Ignoring listen request as we don't know the requesting agent!", "ListenIVR2");
                return;
            }
            if (m_AgentsWaitingForNext.ContainsKey(strAgtRequestingListen))
            {
                m_AgentsWaitingForNext.Remove(strAgtRequestingListen);
            }

            //
            // sometimes a conversation is still active (agent disconnected via CTI) in this case drop the active conversation
            //
            try
            {
                // The requesting agent may still be in a conversation. If that conversation
                // already monitors the requested one, the request is ignored.
                ICtiConversation conv = m_Core.GetConversationByAssociationId(strAgtRequestingListen);
                if (conv != null)
                {
                    if (conv.GetUserData(ConversationExtraData.ConversationToMonitor) != null)
                    {
                        if (conv.GetUserData(ConversationExtraData.ConversationToMonitor).Equals(conversationToListenTo.Id))
                        {
                            this.Monitoring.Log("Ignoring listen request as it is a request to listen to the current monitored conversation!", "ListenIVR2");
                            return;
                        }
                    }


                    // A conversation that is not a quality conversation is booked as disconnected
                    // with MappedReason.Retransferred, and the agent's voice disconnect is
                    // dispatched. A quality conversation is instead remembered in
                    // m_AgentsConversationCleanup with its contact id, at most once per agent. All
                    // errors in this block are swallowed.
                    if (conv.GetUserData(ConversationExtraData.AgtInQualityConversation) == null)
                    {
                        StatPhoneContactDisconnected(conv, strAgtRequestingListen, ZalriRex.Data.DisconnectParty.Other, 0, ZalriRex.Data.MappedReason.Retransferred);
                        DispatchAgentVoiceDisconnected(strAgtRequestingListen, conv.GetUserData(ConversationExtraData.ContactId) as string);
                    }
                    else
                    {

                        try
                        {
                            if (!this.m_AgentsConversationCleanup.ContainsKey(strAgtRequestingListen))
                            {
                                this.m_AgentsConversationCleanup.Add(strAgtRequestingListen, conv.GetUserData(ConversationExtraData.ContactId) as string);
                            }
                        }
                        catch { }
                    }
                    
                }
            }
            catch { }

            Monitoring.Log(string.Format("Listen requested {0}", strAgtRequestingListen), "TortaVik");
            if (conversationToListenTo == null)
            {
                Monitoring.Log("Could not start 'listen' because the conversation is null", "TortaVik");
                return;
            }
            string monitorID = null;
            string monitorResource = null;

            // Both the monitor id of the conversation's MonitorId party and a monitoring resource
            // URI for that party are required. If either is missing, the method logs and returns.
            ICtiParty listenTo = conversationToListenTo.MonitorId;
            if (listenTo != null)
            {
                monitorID = listenTo.MonitorId;
                monitorResource = conversationToListenTo.GetResourceUri(ResourceRole.Monitoring, listenTo);
            }

            if (string.IsNullOrEmpty(monitorID))
            {
                Monitoring.Log("Could not start 'listen' because there is no x-cr-mon property", "TortaVik");
                return;
            }
            if (string.IsNullOrEmpty(monitorResource))
            {
                Monitoring.Log("Could not start 'listen' because there is no accessible monitoring resource", "TortaVik");
                return;
            }
            // Builds the monitoring address as resource?x-cr-mon=id. For example, resource
            // "sip:mon@host" and id "abc" give "sip:mon@host?x-cr-mon=abc", which is stored as
            // ResourceId.
            monitorID = string.Format("{0}?x-cr-mon={1}", monitorResource, monitorID);
            NameValueCollection dspProps = new NameValueCollection();
            SortedList<ConversationExtraData, object> conversationInfo = new SortedList<ConversationExtraData, object>();

            // The listen leg gets a fresh contact id. A dispatcher contact item is created for it,
            // with "@@listening" pointing at the monitored conversation's contact id.
            string contactId = StatPhoneGetContactId();
            conversationInfo[ConversationExtraData.ListenContactId] = contactId;
            m_DispatcherClient.AddItem(DispatcherItemTypes.Contact, contactId);
            m_DispatcherClient.SetItemData(DispatcherItemTypes.Contact, contactId, "@@listening", (conversationToListenTo.GetUserData(ConversationExtraData.ContactId) as string));
            conversationInfo[ConversationExtraData.ResourceId] = monitorID;
            Monitoring.Log(string.Format("Listen destination set to {0}", monitorID), "TortaVik");

            conversationInfo[ConversationExtraData.ConversationToMonitor] = conversationToListenTo.Id;
            conversationInfo[ConversationExtraData.MonitoredContactId] = conversationToListenTo.GetUserData(ConversationExtraData.ContactId);
            // The agent's destination comes from the URI of its association id and its location in
            // m_LocationAgentLookup. The location is null when the agent has no entry.
            string strLoginUri = m_Core.UriByAssociationId(strAgtRequestingListen);
            string strLoginLoc = null;
            m_LocationAgentLookup.TryGetValue(strAgtRequestingListen, out strLoginLoc);
            Destination dest = InterpretDestination(strLoginUri, strLoginLoc, null);
            if (dest == null)
            {
                Monitoring.Log("Could not start 'listen' because the agent destination is unknown", "TortaVik");
                return;
            }
            // If the resolved raw value names a known agent or queue, no call is made. A lookup
            // exception lets the call go ahead.
            try
            {
                // Never call 
                if (m_Admin.GetAgent(dest.RawValue) != null || m_Admin.GetQueue(dest.RawValue) != null)
                {
                    return;
                }
            }
            catch { }
            if (dest == null || dest.CarrierNeeded)
            {
                // When a carrier is needed, both an account header and a provider header with the
                // default carrier's code are appended. Otherwise only the account header is
                // appended. The agent special header is included in both cases.
                strLoginUri = IncludeHeaders(dest.RawValue,m_Settings.AgentSpecialHeader, "x-cr-acc=" + m_Settings.ServerId, "x-cr-prov=" + m_Admin.GetCarrier("defaultcarrier++++++++++++++++++").Code);
            }
            else
            {
                strLoginUri = IncludeHeaders(dest.RawValue, m_Settings.AgentSpecialHeader, "x-cr-acc=" + m_Settings.ServerId);
            }
            // Copy over extra data
            if (userDataToAdd != null)
            {
                // Extra user data is merged in, but keys this method has already set keep their
                // values.
                foreach (KeyValuePair<ConversationExtraData, object> kv in userDataToAdd)
                {
                    if (!conversationInfo.ContainsKey(kv.Key))
                    {
                        conversationInfo.Add(kv.Key, kv.Value);
                    }
                }
            }

            // The "x-cr-hsr" dispatch property is added only when HttpServerRoot is configured.
            if (!string.IsNullOrEmpty(m_Settings.HttpServerRoot))
            {
                dspProps.Add("x-cr-hsr", m_Settings.HttpServerRoot);

            }

            // The agent leg is placed with the Agent role and the requesting agent as its address.
            // A failed result is only logged.
            ConversationResult r = this.m_Core.MakeCall(new Destination(strLoginUri, PartyRole.Agent, strAgtRequestingListen, true), this, dspProps, conversationInfo, true);
            if (!r.IsSuccess)
            {
                Monitoring.Log(r.Description, "TortaVik");
            }
        }

        private void StartRecording(ICtiConversation conversation)
        {
            // Recording runs only when ControlledRecording is enabled, and it is skipped for
            // conversations that are themselves monitoring legs, which is when
            // ConversationToMonitor is set.
            if (!m_Settings.ControlledRecording)
            {
                return;
            }

            if (conversation == null)
            {
                Monitoring.Log("Could not start 'recording' because the conversation is null", "TortaVik");
                return;
            }

            if (null != conversation.GetUserData(ConversationExtraData.ConversationToMonitor))
            {
                Monitoring.Log("Avoid start 'recording' because the conversation is already monitored", "TortaVik");
                return;
            }

            string monitorID = null;
            string monitorResource = null;

            ICtiParty listenTo = conversation.MonitorId;
            if (listenTo != null)
            {
                monitorID = listenTo.MonitorId;
                monitorResource = conversation.GetResourceUri(ResourceRole.Monitoring, listenTo);
            }
            // The "x-cr-rec" property may be absent. In that case the recording address ends in an
            // empty x-cr-rec value.
            string recid = conversation.Properties["x-cr-rec"];
            string recResource = conversation.GetResourceUri(ResourceRole.Recording);

            if (string.IsNullOrEmpty(monitorID))
            {
                Monitoring.Log("Could not start 'recording' because there is no x-cr-mon property", "TortaVik");
                return;
            }
            if (string.IsNullOrEmpty(monitorResource))
            {
                Monitoring.Log("Could not start 'recording' because there is no accessible monitoring resource", "TortaVik");
                return;
            }
            // A monitor id, a monitoring resource and a recording resource are all required. Each
            // missing one is logged and ends the attempt.
            if (string.IsNullOrEmpty(recResource))
            {
                Monitoring.Log("Could not start 'recording' because there is no accessible recording resource", "TortaVik");
                return;
            }
            monitorID = string.Format("{0}?x-cr-mon={1}", monitorResource, monitorID);
            // The recording address is recResource?x-cr-rec=id and is stored as ResourceId. The
            // call itself goes to the monitoring address with the Recorder role.
            recid = string.Format("{0}?x-cr-rec={1}", recResource, recid);
            NameValueCollection dspProps = new NameValueCollection();
            SortedList<ConversationExtraData, object> conversationInfo = new SortedList<ConversationExtraData, object>();

            string contactId = StatPhoneGetContactId();
            conversationInfo[ConversationExtraData.ListenContactId] = contactId;
            m_DispatcherClient.AddItem(DispatcherItemTypes.Contact, contactId);
            m_DispatcherClient.SetItemData(DispatcherItemTypes.Contact, contactId, "@@listening", (conversation.GetUserData(ConversationExtraData.ContactId) as string));
            conversationInfo[ConversationExtraData.ResourceId] = recid;
            conversationInfo[ConversationExtraData.ConversationToMonitor] = conversation.Id;
            // Here MonitoredContactId is set to the new leg's own contact id, while "@@listening"
            // on the dispatcher carries the recorded conversation's contact id.
            conversationInfo[ConversationExtraData.MonitoredContactId] = contactId;

            if (!string.IsNullOrEmpty(m_Settings.HttpServerRoot))
            {
                dspProps.Add("x-cr-hsr", m_Settings.HttpServerRoot);
            }

            ConversationResult r = this.m_Core.MakeCall(new Destination(monitorID, PartyRole.Recorder, monitorID), this, dspProps, conversationInfo);
            if (!r.IsSuccess)
            {
                this.Monitoring.Log(r.Description, "TortaVik");
            }

        }
        /// <summary>
        /// Plays back the last recording of a contact to an agent
        /// </summary>
        /// <param name="agentId"></param>
        /// <param name="recContactId"></param> 
        private void ListenLastConversationRecording(string agentId, string recContactId)
        {
            // Reads "@@recordingId" and "@@recordingLocation" from the contact's dispatcher item.
            // A missing id ends playback, but a missing location is still passed to
            // GetResourceUri.
            if (String.IsNullOrEmpty(recContactId))
            {
                this.Monitoring.Log("Could not start 'play back' because the contactId is null", "TortaVik");
                return;
            }

            string recordingId = m_DispatcherClient.GetItemData(DispatcherItemTypes.Contact, recContactId, "@@recordingId") as string;
            if (String.IsNullOrEmpty(recordingId))
            {
                this.Monitoring.Log("Could not start 'play back' because the recordingId is null", "TortaVik");
                return;
            }
            if (!String.IsNullOrEmpty(m_Settings.RecordingFolderName))
            {
                // With a configured folder, the id becomes folder/id. For example, folder "rec"
                // and id "42" give "rec/42".
                recordingId = string.Format("{0}/{1}", m_Settings.RecordingFolderName, recordingId);
            }
            string recordingLocation = m_DispatcherClient.GetItemData(DispatcherItemTypes.Contact, recContactId, "@@recordingLocation") as string;
            if (string.IsNullOrEmpty(recordingLocation))
            {
                this.Monitoring.Log("Could not retrieve recording location, will try default...", "TortaVik");
            }
            string playbackResource = m_Core.GetResourceUri(ResourceRole.Playback, recordingLocation);
            ListenRecording(agentId, recordingId, playbackResource);
        }

        /// <summary>
        /// Plays back a recording to an agent
        /// </summary>
        /// <param name="agentId"></param>
        /// <param name="recId"></param> 
        /// <param name="playbackresource"></param> 
        private void ListenRecording(string agentId, string recId, string playbackresource)
        {
            if (string.IsNullOrEmpty(recId))
            {
                Monitoring.Log("Could not start 'play back' because the recordingId is null", "TortaVik");
                return;
            }
            string playbackResource = null;
            // An empty playback resource argument falls back to m_Core's default playback URI. If
            // that is empty too, playback is abandoned.
            if (string.IsNullOrEmpty(playbackresource))
            {
                playbackResource = m_Core.GetResourceUri(ResourceRole.Playback);
            }
            else
            {
                playbackResource = playbackresource;
            }

            if (string.IsNullOrEmpty(playbackResource))
            {
                Monitoring.Log("Could not start 'play back' because there is no accessible play back resource", "TortaVik");
                return;
            }
            // For example, resource "sip:pb@host", recording "rec/42" and server "S1" give
            // "sip:pb@host?x-cr-rec=rec/42&x-cr-acc=S1".
            string strDestination = string.Format("{0}?x-cr-rec={1}&x-cr-acc={2}", playbackResource, recId, m_Settings.ServerId);
            NameValueCollection dspProps = new NameValueCollection();
            SortedList<ConversationExtraData, object> conversationInfo = new SortedList<ConversationExtraData, object>();

            string contactId = StatPhoneGetContactId();
            conversationInfo[ConversationExtraData.ListenContactId] = contactId;
            m_DispatcherClient.AddItem(DispatcherItemTypes.Contact, contactId);
            m_DispatcherClient.SetItemData(DispatcherItemTypes.Contact, contactId, "@@playingBack", recId);
            conversationInfo[ConversationExtraData.ResourceId] = strDestination;
            // For playback, ConversationToMonitor holds the recording id rather than a
            // conversation id, and "@@playingBack" on the dispatcher holds the same id.
            conversationInfo[ConversationExtraData.ConversationToMonitor] = recId;
            conversationInfo[ConversationExtraData.MonitoredContactId] = contactId;
            conversationInfo[ConversationExtraData.RecordingId] = recId;


            string strLoginUri = m_Core.UriByAssociationId(agentId);
            string strLoginLoc = null;
            m_LocationAgentLookup.TryGetValue(agentId, out strLoginLoc);
            Destination dest = InterpretDestination(strLoginUri, strLoginLoc, null);
            if (dest == null)
            {
                Monitoring.Log("Could not start 'play back' because the agent destination is unknown", "TortaVik");
                return;
            }

            // The agent special header is always added. The default carrier's provider header is
            // appended afterwards only when the destination needs a carrier.
            strLoginUri = IncludeHeaders(dest.RawValue, m_Settings.AgentSpecialHeader);

            if (dest == null || dest.CarrierNeeded)
            {
                strLoginUri = IncludeHeaders(strLoginUri, "x-cr-prov=" + m_Admin.GetCarrier("defaultcarrier++++++++++++++++++").Code);
            }

            if (!string.IsNullOrEmpty(m_Settings.HttpServerRoot))
            {
                dspProps.Add("x-cr-hsr", m_Settings.HttpServerRoot);
            }

            // dspProps is created fresh in this method, so "x-cr-acc" is added here unless
            // "x-cr-hsr" handling had already added that key.
            if (dspProps["x-cr-acc"] == null)
            {
                dspProps.Add("x-cr-acc", m_Settings.ServerId);
            }

            ConversationResult r = this.m_Core.MakeCall(new Destination(strLoginUri, PartyRole.Agent, agentId, true), this, dspProps, conversationInfo);
            if (!r.IsSuccess)
            {
                Monitoring.Log(r.Description, "TortaVik");
            }
            else
            {

                // On success, the new conversation id is stored on the agent's person item as
                // "@@ActiveRecordingListenConversation".
                m_DispatcherClient.SetItemData(DispatcherItemTypes.Person, agentId, "@@ActiveRecordingListenConversation", r.Conversation.Id);
            }

        }


        /// <summary>
        /// Called when we receive a phone command from an agent
        /// </summary>
        /// <param name="command"></param>
        /// <param name="station"></param>
        /// <param name="agentId"></param>
        private bool HandlePhoneCommand(string command, string station, string agentId)
        {
            Monitoring.Log(string.Format("Processing phone command {0} {1} {2}", command, station, agentId), "TortaVik", MonitoringLevel.Debug);
            // An empty command returns true without any action.
            if (string.IsNullOrEmpty(command))
            {
                return true;
            }
            string processCommand = string.Empty;
            // The prefix is stripped only when present. Without it, processCommand stays empty,
            // and only a configured command string that is empty can match, because any string
            // starts with the empty string.
            if (command.StartsWith(m_Settings.PhoneCommandsPrefix))
            {
                processCommand = command.Substring(m_Settings.PhoneCommandsPrefix.Length);
            }
            // Login takes the text after the login command as the LoginRequested argument, with
            // the station. Login and listen return false. Logout, ready, pause and unmatched
            // commands return true.
            if (processCommand.StartsWith(m_Settings.PhoneCommandLogin))
            {
                processCommand = processCommand.Substring(m_Settings.PhoneCommandLogin.Length);
                LoginRequested(processCommand,string.Empty, station);
                return false;
            }
            else if (processCommand.StartsWith(m_Settings.PhoneCommandLogout))
            {
                // agentId will be set as header
                LogoutRequested(agentId);                
                return true;
            }
            if (processCommand.StartsWith(m_Settings.PhoneCommandListen))
            {
                return false;
            }
            else if (processCommand.StartsWith(m_Settings.PhoneCommandReady))
            {
                ReadyRequested(agentId);
                return true;
            }
            else if (processCommand.StartsWith(m_Settings.PhoneCommandPause))
            {
                PauseRequested(agentId);
                return true;
            }

			return true;
        }


        /// <summary>
        /// Method that can be passed to a timer that makes a specified party hangup
        /// </summary>
        /// <param name="state"></param>
        private void ClearMe(object state)
        {
            // A party still in a conversation is cleared with code 409. A detached party whose
            // address is exactly 32 characters long is only looked up by association id and logged
            // at debug level.
            ICtiParty party = state as ICtiParty;
            if (party != null && party.Conversation != null)
            {
                party.Conversation.Clear(party, 409);
            }
            else if (party != null && !string.IsNullOrEmpty(party.Address) && party.Address.Length == 32)
            {
                ICtiConversation conv = m_Core.GetConversationByAssociationId(party.Address);
                if (conv != null)
                {
                    Monitoring.Log(string.Format("Would like to clean conversation {0} from associationid {1}", conv.Id, party.Address), "TortaVik", MonitoringLevel.Debug);
                }
            }
        }



        private void GenerateRingback(object state)
        {
            try
            {
                // Raises EvtPartyRinging for the customer only while the customer is still
                // Dialing. All exceptions are swallowed, since the callback takes its party as an
                // object state.
                ICtiParty party = state as ICtiParty;
                if (((party != null) && (party.Conversation != null)) && ((party.Conversation.Customer != null) && (party.Conversation.Customer != null)) && (party.Conversation.Customer.State == PartyState.Dialing))
                {
                    this.Monitoring.Log(string.Format("Generating dummy ringback on {0}", party.Conversation.Id), "TortaVik");
                    this.EvtPartyRinging(party.Conversation, party.Conversation.Customer);
                }
            }
            catch
            {
            }
        }

        private void EnsureQueueSettingsDefined(ICtiConversation conversation, IActivity activity)
        {
            // Sets "x-cr-hmt" from an inbound activity's wait music length. "x-cr-moh" comes from
            // the "CRIVRmusic" property when the admin data has a music-on-hold class for it in
            // the "CRIVRlan" language, and otherwise from the activity's MusicPrompt when no
            // "CRIVRmusic" is set.
            if (activity != null && activity is InboundActivity)
            {
                InboundActivity inboundActivity = activity as InboundActivity;
                conversation.Properties.Add("x-cr-hmt", inboundActivity.WaitMusicLength.ToString());
            }
            string holdMusic = null;
            holdMusic = conversation.Properties["CRIVRmusic"];
            if (!string.IsNullOrEmpty(holdMusic) && !string.IsNullOrEmpty(m_Admin.GetMohClass(holdMusic, conversation.Properties["CRIVRlan"])))
            {
                conversation.Properties.Add("x-cr-moh", m_Admin.GetMohClass(holdMusic, conversation.Properties["CRIVRlan"]));
            }
            if (activity != null && string.IsNullOrEmpty(holdMusic) && !string.IsNullOrEmpty(m_Admin.GetMohClass(activity.MusicPrompt, conversation.Properties["CRIVRlan"])))
            {
                conversation.Properties.Add("x-cr-moh", m_Admin.GetMohClass(activity.MusicPrompt, conversation.Properties["CRIVRlan"]));
            }
        }

        /// <summary>
        /// Generates music needed event that will try to dequeue a waiting party
        /// </summary>
        /// <param name="state"></param>
        private void QueueMusicNeeded(object state)
        {

            try
            {
                EnqueuedInfo enqued = state as EnqueuedInfo;
                if (enqued != null)
                {
                    Monitoring.Log(string.Format("Queue music needed {0} {1}", enqued.ContactId, enqued.ConversationId), "TortaVik");
                }
                ICtiConversation conv = m_Core.GetConversation(enqued.ConversationId);
                if (conv != null)
                {
                    // Nothing is done when a queue server already handles the conversation or when
                    // ControlBlindTransfer is not set.
                    if (conv.QueueServer != null)
                    {
                        return;
                    }
                    if (conv.GetUserData(ConversationExtraData.ControlBlindTransfer) == null)
                    {
                        return;
                    }
                    string contactId = conv.GetUserData(ConversationExtraData.ContactId) as string;
                    IActivity activity = null;


                    activity = conv.GetUserData(ConversationExtraData.InboundActivity) as IActivity;


                    Queue queue = m_Admin.GetQueue(enqued.QueueId);
                    conv.Properties.Add("x-cr-acc", m_Settings.ServerId);
                    if (activity != null && activity is InboundActivity)
                    {
                        InboundActivity inboundActivity = activity as InboundActivity;
                        conv.Properties.Add("x-cr-hmt", inboundActivity.WaitMusicLength.ToString());
                        // For "queue-v2" wait resources, EWT and position are sent only when their
                        // frequency is not NoShow, with the "x-cr-rew" and "x-cr-rpo" flags set to
                        // "1" only for Initial. Other wait resources always get all four values,
                        // with the frequencies as integers.
                        if (inboundActivity.WaitResource == "queue-v2")
                        {
                            if (inboundActivity.EWTTransmitFrequency != Frequency.NoShow)
                            {
                                conv.Properties.Add("x-cr-ewt", enqued.EWT.ToString());
                                if (inboundActivity.EWTTransmitFrequency == Frequency.Initial)
                                {

                                    conv.Properties.Add("x-cr-rew", "1");
                                }
                            }
                            if (inboundActivity.PositionTransmitFrequency != Frequency.NoShow)
                            {
                                conv.Properties.Add("x-cr-pos", enqued.Position.ToString());
                                if (inboundActivity.PositionTransmitFrequency == Frequency.Initial)
                                {
                                    conv.Properties.Add("x-cr-rpo", "1");
                                }
                            }

                        }
                        else
                        {
                            conv.Properties.Add("x-cr-ewt", enqued.EWT.ToString());
                            conv.Properties.Add("x-cr-rew", ((int)inboundActivity.EWTTransmitFrequency).ToString());
                            conv.Properties.Add("x-cr-pos", enqued.Position.ToString());
                            conv.Properties.Add("x-cr-rpo", ((int)inboundActivity.PositionTransmitFrequency).ToString());
                        }
                        
                        // A queue override decides the overflow prompt whenever it has a value.
                        // True adds the queue's prompt and starting loop. False suppresses the
                        // prompt even if the activity would add one. Without a queue or an
                        // override, the activity's own overflow prompt settings apply.
                        if (queue != null)
                        {
                            if (queue.PromptForOverflowOverride.HasValue)
                            {
                                if (queue.PromptForOverflowOverride.Value)
                                {
                                    conv.Properties.Add("x-cr-lqp", m_Admin.CheckPath(queue.OverflowPrompt, conv.Properties["CRIVRlan"]));
                                    conv.Properties.Add("x-cr-lqs", queue.OverflowPromptStartingLoop.ToString());
                                }
                            }
                            else if (inboundActivity.PromptForOverflow && !string.IsNullOrEmpty(inboundActivity.OverflowPrompt))
                            {
                                conv.Properties.Add("x-cr-lqp", m_Admin.CheckPath(inboundActivity.OverflowPrompt, conv.Properties["CRIVRlan"]));
                                conv.Properties.Add("x-cr-lqs", inboundActivity.OverflowPromptStartingLoop.ToString());
                            }
                        }
                        else if (inboundActivity.PromptForOverflow && !string.IsNullOrEmpty(inboundActivity.OverflowPrompt))
                        {
                            conv.Properties.Add("x-cr-lqp", m_Admin.CheckPath(inboundActivity.OverflowPrompt, conv.Properties["CRIVRlan"]));
                            conv.Properties.Add("x-cr-lqs", inboundActivity.OverflowPromptStartingLoop.ToString());
                        }
                    }


                    // The music-on-hold class is chosen in the same way as in
                    // EnsureQueueSettingsDefined: "CRIVRmusic" first, then the activity's
                    // MusicPrompt.
                    string holdMusic = null;
                    holdMusic = conv.Properties["CRIVRmusic"];
                    if (!string.IsNullOrEmpty(holdMusic) && !string.IsNullOrEmpty(m_Admin.GetMohClass(holdMusic, conv.Properties["CRIVRlan"])))
                    {
                        conv.Properties.Add("x-cr-moh", m_Admin.GetMohClass(holdMusic, conv.Properties["CRIVRlan"]));
                    }
                    if (activity != null)
                    {


                        if (string.IsNullOrEmpty(holdMusic) && !string.IsNullOrEmpty(m_Admin.GetMohClass(activity.MusicPrompt, conv.Properties["CRIVRlan"])))
                        {
                            conv.Properties.Add("x-cr-moh", m_Admin.GetMohClass(activity.MusicPrompt, conv.Properties["CRIVRlan"]));
                        }

                        // The customer is reconnected to the first available resource: the
                        // activity's WaitResource, then its queue's WaitResource, both resolved
                        // through VerifyDestination, and finally the plain voice resource URI with
                        // the SoftHold role.
                        if (!String.IsNullOrEmpty(activity.WaitResource))
                        {
                            conv.SecureReconnect(conv.Customer, VerifyDestination(conv, new Destination(activity.WaitResource, PartyRole.SoftHold, activity.WaitResource)));
                        }
                        else if (activity.Queue != null && !String.IsNullOrEmpty(activity.Queue.WaitResource))
                        {
                            conv.SecureReconnect(conv.Customer, VerifyDestination(conv, new Destination(activity.Queue.WaitResource, PartyRole.SoftHold, activity.Queue.WaitResource)));
                        }
                        else
                        {
                            string resource = conv.GetResourceUri(ResourceRole.Voice);
                            conv.SecureReconnect(conv.Customer, new Destination(resource, PartyRole.SoftHold, resource));
                        }
                    }
                    else
                    {
                        string resource = conv.GetResourceUri(ResourceRole.Voice);
                        conv.SecureReconnect(conv.Customer, new Destination(resource, PartyRole.SoftHold, resource));
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions, including the one raised when the state is not an EnqueuedInfo, are
                // logged and never propagate out of the callback.
                Monitoring.Log(ex, "TortaVik");
            }
        }

        private Destination VerifyDestination(ICtiConversation conversation, Destination dest)
        {
            // Replaces RawValue on the passed Destination itself with the URI resolved for its
            // role, and returns that same object. Callers therefore receive the mutated instance.
            string strResourceUri = GetResourceUri(conversation, dest.RawValue, dest.Role);
            dest.RawValue = strResourceUri;
            return dest;

        }

        #endregion
    }

}
