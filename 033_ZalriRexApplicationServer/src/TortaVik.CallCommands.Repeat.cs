/*
 * Handles dispatcher requests for an agent's voice work: consultation calls, dialer trial and
 * reconnect dials, DTMF, starting and stopping recordings, and playback of recordings, voicemails
 * and last conversations, plus a few dialer notifications sent back to the dispatcher. Each
 * request reads contact data from m_DispatcherClient through "@@" keys, finds the application
 * server conversation through m_Core using the contact's "@@LowerLevelInfo" value, and asks
 * m_Admin for activities, queues, agents, numbering rules, carriers, resources and recording
 * settings. A consultation tries the destination as an activity, then a queue, then an agent, then
 * an external number, and stops at the first match. External numbers go through numbering rules,
 * the blacklist and carrier selection before EvtMakeCallRequested. Starting a recording writes the
 * returned sequence back onto the contact, so a later start on the same contact reuses it as the
 * recording type.
 */
using System;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Admin;
using ZalriRex.Dispatcher;

namespace ZalriRex.ApplicationServer
{
    public partial class TortaVik : ICtiController
    {
        #region DispatcherItemTypes.Call actions
        internal void OnDoVoiceConsultationCall(string agentId, string destination, string activeContactId)
        {
            // Get default carrier
            Carrier carrier = m_Admin.GetCarrier("defaultcarrier++++++++++++++++++");

            // Get LowerLevelInfo (UniqueId) from contact to use on App. Server
            string uniqueId = null;
            // Values are read by position in the order of the requested keys, so components[0] is
            // the LowerLevelInfo unique id. If the lookup returns null, uniqueId stays null.
            object[] components = m_DispatcherClient.GetItemData(DispatcherItemTypes.Call, activeContactId, new string[] { "@@LowerLevelInfo" });

            if (destination != null)
            {
                // Trims the destination and removes every inner space before any lookup, so " 91
                // 555 12 " becomes "9155512". A null destination stays null.
                destination = destination.Trim().Replace(" ", String.Empty);
            }

            // Stays empty unless the external-number branch computes it from the agent's address.
            // It is later used for numbering rules and for the originator header.
            string callerIdentification = string.Empty;

            if (components != null)
            {
                // Get LowerLevelInfo (UniqueId) from contact to use on App. Server
                uniqueId = components[0] as string;
            }

            // A failure while logging is swallowed so that it cannot abort the consultation.
            try
            {
                Monitoring.Log(String.Format("OnDoVoiceConsultationCall {0} {1} {2} {3}", agentId, activeContactId, destination, uniqueId), "DispatcherEvt");
            }
            catch { }

            // Set only in the external-number branch when the agent party has a location. The
            // carrier selection further down reads it, and null there means the default carrier
            // path is used.
            NumberingRule rule = null;

            // Uses Application Server
            ICtiConversation conv = m_Core.GetConversation(uniqueId);
            if (conv != null)
            {
                // Finds the agent's own party in the conversation, using the agent id as the
                // address.
                ICtiParty ageParty = conv.GetPartyByAddress(agentId);
                if (ageParty == null)
                {
                    // The agent id, destination and contact id are stored under ConsultationData,
                    // and a retrieve of the agent's conversation is requested. No consultation
                    // call is placed on this pass.
                    conv.SetUserData(ConversationExtraData.ConsultationData, new object[]
                    {
                        agentId, destination, activeContactId
                    });
                    OnDoRetrieve(DispatcherItemTypes.Conversation, agentId, string.Empty, activeContactId);
                    return;
                }

                if (ageParty != null)
                {
                    // Check if destination is an activity
                    IActivity targetActivity = m_Admin.GetActivity(destination);
                    // The destination is first tried as an activity id, and then as the short code
                    // of an inbound voice activity.
                    if (targetActivity == null)
                    {
                        targetActivity = m_Admin.GetInboundActivity(destination /*Code (ShortCode)*/, MediaType.Voice /*Media*/);
                    }
                    // Activity destination: a "consult" destination is built from the agent
                    // party's location and the conversation, given the Agent role, tagged with
                    // routing headers and requested with auto-answer off.
                    if (targetActivity != null)
                    {
                        Destination activityDest;
                        string recordingSession;

                        activityDest = InterpretDestination("consult", ageParty.Location, conv, null);
                        activityDest.Role = PartyRole.Agent;

                        // The "x-cr-rec" header is sent only when neither the Session bit nor the
                        // OnDemand bit is set in the recording mode. In that case a new 32-digit
                        // hex Guid ("N" format) is generated if the activity needs recording, and
                        // an empty string is used if it does not.
                        if ( ((int)m_Admin.RecordingSettings.Mode & (int)RecordingMode.Session) == 0 &&
                             ((int)m_Admin.RecordingSettings.Mode & (int)RecordingMode.OnDemand) == 0)
                        { 
                            recordingSession = m_Admin.RecordingNeeded(targetActivity.Id) ? Guid.NewGuid().ToString("N") : string.Empty;
                            // Keeps the recording id on the conversation. The queue and agent
                            // branches read "x-cr-rec" back for consult statistics.
                            conv.Properties.Add("x-cr-rec", recordingSession);

                            // Headers sent: the agent special header, the customer's short ANI,
                            // the recording id, this server's id, the target activity id and the
                            // conversation id. A missing conversation id yields a bare "x-cr-con="
                            // because of the null-conditional ToString.
                            activityDest.RawValue = IncludeHeaders(activityDest.RawValue, new string[] {m_Settings.AgentSpecialHeader,
                                                                                        "x-cr-ani=" + conv.Customer.ShortANI,
                                                                                        "x-cr-rec=" + recordingSession,
                                                                                        "x-cr-acc=" + m_Settings.ServerId,
                                                                                        "x-cr-act=" + targetActivity.Id,
                                                                                        "x-cr-con=" + conv.GetUserData(ConversationExtraData.ConversationId)?.ToString()});
                        }
                        else
                        {
                            // With Session or OnDemand recording active, the same headers are sent
                            // without "x-cr-rec", and the conversation property is still set to an
                            // empty string.
                            activityDest.RawValue = IncludeHeaders(activityDest.RawValue, new string[] {m_Settings.AgentSpecialHeader,
                                                                                        "x-cr-ani=" + conv.Customer.ShortANI,
                                                                                        "x-cr-acc=" + m_Settings.ServerId,
                                                                                        "x-cr-act=" + targetActivity.Id,
                                                                                        "x-cr-con=" + conv.GetUserData(ConversationExtraData.ConversationId)?.ToString()});
                            conv.Properties.Add("x-cr-rec", string.Empty);
                        }

                        activityDest.AutoAnswer = false;
                        // Asks the application server to place the consult call from the agent
                        // party to the activity destination.
                        EvtMakeCallRequested(conv, ageParty, activityDest);
                        return;
                    }

                    // Check if destination is a queue
                    Queue destQueue = m_Admin.GetQueueByShortCode(destination);
                    if (destQueue == null)
                    {
                        destQueue = m_Admin.GetQueue(destination);
                    }

                    // Queue branch: the agent's current conversation is put on hold, then a new
                    // dispatcher Call item is created under a fresh contact id. That item gets the
                    // queue, the voice media, the same LowerLevelInfo, the requesting agent and
                    // the connection timeout, and is then enqueued. The item is added before its
                    // data is set and before the "@@Enqueue" trigger.
                    if (destQueue != null)
                    {
                        // Calling a queue means and enqueueing call
                        string dialingId, tempConsultRecordingId;

                        // Hold agent first.
                        OnDoHold(DispatcherItemTypes.Conversation, agentId, null, conv.GetUserData(ConversationExtraData.ConversationId) as string);
                        
                        // Create and enqueue new call related to the queue
                        dialingId = StatPhoneGetContactId();
                        // Stores the new contact id on the conversation as DialingId, which links
                        // the consult leg to the original conversation.
                        conv.SetUserData(ConversationExtraData.DialingId, dialingId);

                        m_DispatcherClient.AddItem(DispatcherItemTypes.Call, dialingId);
                        m_DispatcherClient.SetItemData(DispatcherItemTypes.Call, dialingId, new string[] { "@@Queue", "@@Media", "@@LowerLevelInfo", "@@ConsultationRequestor", "@@AgentConnectionTimeout" },
                                                                                            new object[] { destQueue.Id, MediaType.Voice, uniqueId, agentId, m_Settings.AgentConnectionTimeout });
                        m_DispatcherClient.TriggerItem(DispatcherItemTypes.Call, dialingId, "@@Enqueue", null);

                        tempConsultRecordingId = string.Empty;
                        // If "x-cr-rec" was never set, the failing indexer is caught and the
                        // recording id stays empty. Failures in the statistics call are swallowed
                        // as well.
                        try { tempConsultRecordingId = conv.Properties["x-cr-rec"]; } catch { }
                        // Records that a temporary consult started, using the conversation id, the
                        // queue id, the agent's address and the recording id.
                        try { StatTempConsultStarted(conv.GetUserData(ConversationExtraData.ConversationId) as string, destQueue.Id, conv.Agent.Address, tempConsultRecordingId, true); } catch { }

                        return;
                    }

                    // Check if the destination is an agent
                    Agent destAgent = m_Admin.GetAgentByAccount(destination);
                    if (destAgent == null)
                    {
                        destAgent = m_Admin.GetAgent(destination);
                    }

                    // External-number path: the caller id is derived from the agent party's URI
                    // and address, a Consult numbering rule is applied for the agent's location,
                    // and the blacklist is checked. The possibly rewritten destination is then
                    // looked up as an agent again.
                    if (destAgent == null)
                    {
                        // Dirty, Some stuff for numbering rules
                        callerIdentification = GetCallerIdentification(m_Core.UriByAssociationId(ageParty.Address), ageParty.Address /*address*/, true, conv.GetUserData(ConversationExtraData.Activity) as IActivity, null);

                        Agent agent = m_Admin.GetAgent(agentId);

                        if (!String.IsNullOrEmpty(ageParty.Location))
                        {
                            // A rule is matched only when the agent party has a location. Without
                            // a location, rule stays null and no restrictions or replacements
                            // apply.
                            rule = m_Admin.GetMatchingNumberingRule(ageParty.Location, callerIdentification, destination, NumberingCallType.Consult);
                        }
                        if (rule != null)
                        {
                            // A disallowed destination warns the agent when the agent record
                            // exists, and the consultation is abandoned.
                            if (!rule.Allowed)
                            {
                                if (agent != null)
                                {
                                    WarningDestinationNotAllowed(agent.Id);
                                }
                                return;
                            }

                            // Rewrites are applied only when the rule defines them. The
                            // destination and the caller id are replaced independently.
                            if (!String.IsNullOrEmpty(rule.DestinationReplace))
                            {
                                destination = rule.ApplyDestinationReplacement(destination);
                            }

                            if (!String.IsNullOrEmpty(rule.SourceReplace))
                            {
                                callerIdentification = rule.ApplySourceReplacement(callerIdentification);
                            }
                        }
                        // Normalization was done at the IVR level
                        // and therefore does not have to change anything here

                        // Check if the destination is blacklisted
                        if (CheckBlackList(activeContactId, null, destination, -1) > 0)
                        {
                            if (agent != null)
                            {
                                WarningDestinationNotAllowed(agent.Id);
                            }
                            return;
                        }

                        // Check if the destination is an agent again
                        destAgent = m_Admin.GetAgentByAccount(destination);
                        if (destAgent == null)
                        {
                            // Search an extension too
                            destAgent = m_Admin.GetAgent(destination);
                        }
                    }

                    string calledNumber = string.Empty;
                    // Agent branch: works like the queue branch, except that the agent id is
                    // written into "@@Queue" and reported to the consult statistics.
                    if (destAgent != null)
                    {
                        // it's an agent.
                        string dialingId, tempConsultRecordingId;

                        // Hold agent first.
                        OnDoHold(DispatcherItemTypes.Conversation, agentId, null, conv.GetUserData(ConversationExtraData.ConversationId) as string);

                        // Create and enqueue new call related to the queue
                        dialingId = StatPhoneGetContactId();
                        conv.SetUserData(ConversationExtraData.DialingId, dialingId);

                        m_DispatcherClient.AddItem(DispatcherItemTypes.Call, dialingId);
                        m_DispatcherClient.SetItemData(DispatcherItemTypes.Call, dialingId, new string[] { "@@Queue", "@@Media", "@@LowerLevelInfo", "@@ConsultationRequestor", "@@AgentConnectionTimeout" },
                                                                                            new object[] { destAgent.Id, MediaType.Voice, uniqueId, agentId, m_Settings.AgentConnectionTimeout });
                        m_DispatcherClient.TriggerItem(DispatcherItemTypes.Call, dialingId, "@@Enqueue", null);

                        tempConsultRecordingId = string.Empty;
                        try { tempConsultRecordingId = conv.Properties["x-cr-rec"]; } catch { }
                        try { StatTempConsultStarted(conv.GetUserData(ConversationExtraData.ConversationId) as string, destAgent.Id, conv.Agent.Address, tempConsultRecordingId, true); } catch { }
                        // After a sucessfully routed conversation will receive notifications for being dequeued.
                        return;
                    }

                    // Records whether a carrier header or extended carrier handling was applied
                    // from the rule. While it is false, the default carrier block below runs.
                    bool selectedCarrier = false;

                    // The rule names a carrier. If that carrier exists, its prefix is added and
                    // its Code is used. If it does not exist, the raw CarrierSelection string
                    // serves as the code and no prefix is added.
                    if (rule != null && !String.IsNullOrEmpty(rule.CarrierSelection))
                    {
                        Destination destObj = null;
                        string dest1Str = null;
                        Carrier rulesCarrier;
                        string carrierCode = rule.CarrierSelection;

                        rulesCarrier = m_Admin.GetCarrier(rule.CarrierSelection);
                        if (rulesCarrier != null)
                        {
                            // Add carrier prefix:
                            if (!String.IsNullOrEmpty(rulesCarrier.Prefix))
                            {
                                // Example: with prefix "1010" and destination "5551234", the
                                // number dialled becomes "10105551234".
                                destination = rulesCarrier.Prefix + destination;
                            }
                            carrierCode = rulesCarrier.Code;
                        }

                        // Check to see if device stil needs to establish connection
                        destObj = InterpretDestination(destination, ageParty.Location, rule.CarrierSelection);
                        dest1Str = destObj.RawValue;

                        // When a carrier code exists and the destination needs a carrier,
                        // "x-cr-prov=<code>" is added to the interpreted value.
                        // HandleExtendedCarrierSettings may then edit it by reference. The carrier
                        // is stored on the conversation only if that call returns true, but
                        // selectedCarrier is set either way.
                        if (!String.IsNullOrEmpty(carrierCode) && (destObj == null || destObj.CarrierNeeded))
                        {
                            destination = IncludeHeaders(dest1Str, new string[] { "x-cr-prov=" + carrierCode });
                            if (HandleExtendedCarrierSettings(m_Admin, null, rulesCarrier, ref destination))
                            {
                                conv.SetUserData(ConversationExtraData.Carrier, rulesCarrier);
                            }
                            selectedCarrier = true;
                        }
                        else if (HandleExtendedCarrierSettings(m_Admin, null, rulesCarrier, ref dest1Str))
                        {
                            destination = dest1Str;
                            selectedCarrier = true;
                            conv.SetUserData(ConversationExtraData.Carrier, rulesCarrier);
                        }
                    }

                    // If no rule has selected a carrier, then the default one will be applied always:
                    if ( selectedCarrier == false )
                    {
                        Carrier defCarrier = m_Admin.GetCarrier("defaultcarrier++++++++++++++++++");
                        if (defCarrier != null && !string.IsNullOrEmpty(defCarrier.Prefix))
                        {
                            destination = defCarrier.Prefix + destination; // Add carrier prefix
                        }

                        Destination destObj = InterpretDestination(destination, ageParty.Location, "defaultcarrier++++++++++++++++++");
                        string dest1 = destObj.RawValue;

                        if (defCarrier != null && (destObj == null || destObj.CarrierNeeded))
                        {
                            // The default carrier's Code is sent only when a default carrier
                            // is configured.
                            destination = IncludeHeaders(dest1, new string[] { "x-cr-prov=" + defCarrier.Code });
                            selectedCarrier = true;
                        }
                    }

                    // At this point calledNumber may already carry headers added during carrier
                    // selection.
                    calledNumber = destination;

                    // External consults always get a fresh recording id, whatever the recording
                    // mode, unlike the activity branch.
                    conv.Properties.Add("x-cr-rec", Guid.NewGuid().ToString("N"));

                    //Parse destination
                    Destination dest = InterpretDestination(calledNumber, ageParty.Location, conv, null);
                    dest.Role = PartyRole.Agent;
                    dest.RawValue = IncludeHeaders(dest.RawValue, new string[] { m_Settings.AgentSpecialHeader });
                    dest.AutoAnswer = false;

                    //Consult Call media:
                    if (destAgent != null && m_Settings.ConsultationModelIsFull)
                    {
                        dest.Address = destAgent.Id;
                    }

                    // For external numbers, GetCustomerCallerIdToPresent can replace the caller id
                    // according to UseCustomerCallerIdOnConsult. A null result keeps the caller id
                    // computed from the agent.
                    if (destAgent == null)
                    {
                        string newCallerIDToPresent = GetCustomerCallerIdToPresent(conv, m_Settings.UseCustomerCallerIdOnConsult);
                        if (newCallerIDToPresent != null)
                        {
                            Monitoring.Log($"Consultation in conversation {conv.Id} presents the customer caller id {newCallerIDToPresent} instead of {callerIdentification}", "TortaVik");
                            callerIdentification = newCallerIDToPresent;
                        }
                    }

                    // OutboundOriginatorPattern is a format string: its {0} receives the caller
                    // id, and the formatted text is added as one more header.
                    if (!string.IsNullOrEmpty(m_Settings.OutboundOriginatorPattern))
                    {
                        dest.RawValue = IncludeHeaders(dest.RawValue, new string[] { string.Format(m_Settings.OutboundOriginatorPattern, callerIdentification) });
                    }

                    // Asks the application server to dial the external consult leg from the agent
                    // party.
                    EvtMakeCallRequested(conv, ageParty, dest);
                }
            }
        }

        /// <summary>
        /// Requests a dialer trial dial for an agent. The agent needs both an entry in
        /// m_LocationAgentLookup and a URI from m_Core; without either, nothing is dialled. The
        /// location and caller id are resolved from the contact's outbound activity, then the
        /// numbering rule and the blacklist are checked before DispatchDialerTrialDial.
        /// </summary>
        private void OnDoVoiceTrialCall(string agentId, string destination, string activeContactId)
        {
            if (destination != null)
            {
                // Same normalisation as for consultations: the destination is trimmed and all
                // spaces are removed.
                destination = destination.Trim().Replace(" ", String.Empty);
            }
            string callerIdentification = string.Empty;

            // Necessary parameters:
            string location = null;
            string activityId = null;
            string customerId = null;

            try
            {
                Monitoring.Log(String.Format("OnDoVoiceTrialCall {0} {1} {2}", agentId, destination, activeContactId), "DispatcherEvt");
            }
            catch { }

            // Search agent in Location Agent lookup
            m_LocationAgentLookup.TryGetValue(agentId, out location);

            // With away from desk, there could be another Location, etc. other stuff
            NumberingRule r;
            string uri = m_Core.UriByAssociationId(agentId);

            Monitoring.Log($"Location:{location} From:{uri}", "TortaVik");
            if (!String.IsNullOrEmpty(location) && !String.IsNullOrEmpty(uri))
            {
                Agent agent = m_Admin.GetAgent(agentId);
                OutboundActivity activity = null;

                try
                {
                    // Reads the contact's activity id and customer id. Any failure, including a
                    // null result, leaves both null and the dial continues without an activity.
                    object[] components = m_DispatcherClient.GetItemData(DispatcherItemTypes.Call, activeContactId, new string[] { "@@ActivityId", "@@CustomerId" });
                    activityId = components[0] as string;
                    if (components[1] != null)
                    {
                        customerId = components[1] as string;
                    }
                }
                catch { }

                if( !String.IsNullOrEmpty(activityId))
                {
                    // Only outbound activities are used here. Any other activity type becomes null
                    // through the as-cast.
                    activity = m_Admin.GetActivity(activityId) as OutboundActivity;
                }

                string formattedDestination = destination;

                if ( activity!=null)
                {
                    // When the activity has a location, it replaces the agent's location for rule
                    // matching and for the dial.
                    if (activity.LocationId != null)
                    {
                        // Location of Activity has higher value than the one assigned to the agent
                        location = activity.LocationId;
                    }

                    // Caller id precedence: first the activity's originator, using only the text
                    // before the first ";" (so "A;B" uses "A"), then the agent's own
                    // CallerIdentification, then the default originator of the activity's carrier.
                    // If none applies, the caller id stays empty.
                    if (!String.IsNullOrEmpty(activity.Originator))
                    {
                        callerIdentification = m_Admin.GetOriginator(activity.Originator.Split(new string[] { ";" }, StringSplitOptions.None)[0], activity.CarrierId);
                    }
                    else if (agent != null && !String.IsNullOrEmpty(agent.CallerIdentification))
                    {
                        callerIdentification = agent.CallerIdentification;
                    }
                    else
                    {
                        Carrier carrier = m_Admin.GetCarrier(activity.CarrierId);
                        if (carrier != null && !String.IsNullOrEmpty(carrier.DefaultOriginator))
                        {
                            callerIdentification = m_Admin.GetOriginator(carrier.DefaultOriginator /*Carrier Originator*/, activity.CarrierId);
                        }
                    }

                    // Once location and originator are resolved changes the format of the destionation number to obtain a consistent format
                    formattedDestination = HandleNumberFormat(destination, activity.CampaignId, location);
                }
                // A null result means no rule matched, and the dial is allowed.
                r = m_Admin.GetMatchingNumberingRule(location, callerIdentification, formattedDestination, NumberingCallType.Call);

                if (r != null && !r.Allowed)
                {
                    if (agent != null)
                    {
                        WarningDestinationNotAllowed(agent.Id);
                    }
                    return;
                }

                // Check if the destination is blacklisted
                if (CheckBlackList(activeContactId, activity, destination, -1) > 0)
                {
                    if (agent != null)
                    {
                        WarningDestinationNotAllowed(agent.Id);
                    }
                    return;
                }

                // Hands the trial dial to the dialer with the resolved location, activity,
                // customer and caller id.
                DispatchDialerTrialDial(activeContactId, destination, MediaType.Voice, agentId, null, activityId, customerId, location, false, callerIdentification);
            }

            return;
        }

        /// <summary>
        /// Requests a dialer reconnect dial. When the agent has both a location and a URI, a
        /// Consult numbering rule is checked first. If either is missing, the reconnect is still
        /// dispatched, without a rule check and with whatever location the lookup gave. Exceptions
        /// in this path are logged, not thrown.
        /// </summary>
        private void OnDoVoiceReconnectCall(string agentId, string destination, string activeContactId)
        {
            // Get default carrier
            Carrier carrier = m_Admin.GetCarrier("defaultcarrier++++++++++++++++++");

            // Get LowerLevelInfo (UniqueId) from contact to use on App. Server
            string uniqueId = null;
            // The unique id read here is used only in the log line below.
            object[] components = m_DispatcherClient.GetItemData(DispatcherItemTypes.Call, activeContactId, new string[] { "@@LowerLevelInfo" });

            if (destination != null)
            {
                // The destination is trimmed and all spaces are removed, as in the other voice
                // handlers.
                destination = destination.Trim().Replace(" ", String.Empty);
            }

            string callerIdentification = string.Empty;

            if (components != null)
            {
                // Get LowerLevelInfo (UniqueId) from contact to use on App. Server
                uniqueId = components[0] as string;
            }

            Monitoring.Log(String.Format("OnDoVoiceReconnectCall {0} {1} {2} {3}", agentId, destination, activeContactId,uniqueId), "DispatcherEvt");

            NumberingRule rule = null;

            try
            {
                string location = null;
                // Search agent in Location Agent lookup
                m_LocationAgentLookup.TryGetValue(agentId, out location);

                // With away from desk, there could be another Location, etc. other stuff
                string uri = m_Core.UriByAssociationId(agentId);

                Monitoring.Log($"Location:{location} From:{uri}", "TortaVik");

                Agent agent = null;
                // The rule check runs only with both a location and a URI for the agent.
                if ( !String.IsNullOrEmpty(location) && !String.IsNullOrEmpty(uri))
                {
                    agent = m_Admin.GetAgent(agentId);

                    string formattedDestination = destination;

                    if (agent != null)
                    {
                        if( String.IsNullOrEmpty(callerIdentification))
                        {
                            //last attempt to fill in callerIdentification
                            callerIdentification = (carrier == null || String.IsNullOrEmpty(carrier.DefaultOriginator)) ? null : m_Admin.GetOriginator(carrier.DefaultOriginator /*Carrier Originator*/, "defaultcarrier++++++++++++++++++");
                        }

                        // The rule is matched by caller id only when the agent record exists.
                        rule = m_Admin.GetMatchingNumberingRule(location, callerIdentification, formattedDestination, NumberingCallType.Consult);
                    }

                    // Fallback: if no rule matched, or the agent is unknown, matching is retried
                    // with the value ExtractUserFromUriString returns for the agent's URI as the
                    // source.
                    if (rule == null)
                    {
                        string agentId1 = ExtractUserFromUriString(uri);
                        if (!String.IsNullOrEmpty(agentId1))
                        {
                            rule = m_Admin.GetMatchingNumberingRule(location, agentId1, formattedDestination, NumberingCallType.Consult);
                        }
                    }
                    // A disallowed destination warns the agent when the agent record exists, and
                    // the reconnect is skipped.
                    if (rule != null && rule.Allowed == false)
                    {
                        if (agent != null)
                        {
                            WarningDestinationNotAllowed(agent.Id);
                        }
                        return;
                    }
                }

                // Reached both after a passing rule check and when the location or URI was
                // missing.
                DispatchDialerReconnectDial(activeContactId, destination, MediaType.Voice, agentId, location);
            }
            catch (Exception ex)
            {
                Monitoring.Log(ex);
            }

        }

        /// <summary>
        /// Sends DTMF digits for Call items only, with the parameters taken as a string. The digits
        /// go to the party related to the agent when the conversation has an agent, or to the
        /// customer otherwise. With an agent but no related party, nothing is sent. Errors are
        /// logged at Error level.
        /// </summary>
        private void OnDoSendDtmf(DispatcherItemTypes item, string itemId, string triggerId, object parameters)
        {
            try
            {
                if (item == DispatcherItemTypes.Call)
                {
                    // The contact's LowerLevelInfo is the conversation id on the application
                    // server.
                    string componentLowerLevelInfo = m_DispatcherClient.GetItemData(item, itemId, "@@LowerLevelInfo") as string;
                    Monitoring.Log(String.Format("OnDoSendDtmf {0} {1}", itemId, parameters), "DispatcherEvt");

                    // Uses Application Server
                    ICtiConversation conv = m_Core.GetConversation(componentLowerLevelInfo);
                    if (conv != null)
                    {
                        ICtiParty agentParty = conv.Agent;
                        ICtiParty relatedParty = null;
                        if (agentParty != null)
                        {
                            relatedParty = conv.GetRelatedParty(agentParty);
                            if (relatedParty != null)
                            {
                                relatedParty.SendDtmf(parameters as string);
                            }
                        }
                        else if (conv.Customer != null)
                        {
                            conv.Customer.SendDtmf(parameters as string);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Monitoring.Log(ex.ToString(), "TortaVik", MonitoringLevel.Error);
            }
        }

        /// <summary>
        /// When DropConnectionOnPause is on, a Conversation item whose application server
        /// conversation has no parties left is killed. A conversation that still has any party is
        /// kept.
        /// </summary>
        private void OnVoiceConnectionNotNeeded(DispatcherItemTypes item, string itemId, string propertyName, object value)
        {
            if (m_Settings.DropConnectionOnPause == true && item == DispatcherItemTypes.Conversation)
            {
                ICtiConversation conv = m_Core.GetConversationByAssociationId(itemId);
                if (conv != null && conv.Parties.Length == 0)
                {
                    conv.Kill();
                }
            }
        }

        private void OnDoStartRecording(DispatcherItemTypes item, string itemId, string triggerId, object parameters)
        {
            if (item == DispatcherItemTypes.Conversation)
            {
                string componentItemId = (string)parameters;
                int recSequence = -1;
                RecordingAuthorizationMode recAuthorization = RecordingAuthorizationMode.Allowed;

                Monitoring.Log(String.Format("OnDoStartRecording {0} {1}", itemId, componentItemId), "DispatcherEvt");

                object[] components = m_DispatcherClient.GetItemData(DispatcherItemTypes.Call, componentItemId, new string[] { "@@LowerLevelInfo", "@@RecordingSequence", "@@RecordingForbidden" });
                string uniqueId = components[0] as string;

                if (components[1] != null)
                {
                    // The sequence is unboxed directly as int. While absent, it stays -1, which
                    // means no explicit recording type.
                    recSequence = (int)components[1];
                }

                // The authorisation may be stored as the enum, as an int or as an enum name
                // string. Any other type keeps Allowed, and Enum.Parse throws on a name that is
                // not a member.
                if (components[2] != null)
                {
                    //parameter is set by contact objects as int so on next brench enum value will not be properly recognized
                    if (components[2] is RecordingAuthorizationMode)
                    {
                        recAuthorization = (RecordingAuthorizationMode)(components[2]);
                    }
                    else if (components[2] is int)
                    {
                        recAuthorization = (RecordingAuthorizationMode)((int)components[2]);
                    }
                    else if (components[2] is string)
                    {
                        recAuthorization = (RecordingAuthorizationMode)Enum.Parse(typeof(RecordingAuthorizationMode), ((string)components[2]));
                    }
                }

                // Uses Application Server
                ICtiConversation conv = m_Core.GetConversation(uniqueId);
                // Without an application server conversation, nothing is recorded and the contact
                // is not updated.
                if (conv == null)
                {
                    return;
                }

                IActivity activity = null;
                try
                {
                    activity = conv.GetUserData(ConversationExtraData.Activity) as IActivity;
                }
                catch { }

                // How the recording type is chosen: a stored sequence of 0 or more is used as is,
                // so 3 gives type 3. Otherwise the activity's RecordingNeeded decides between 1
                // and 0, and without an activity the global RecordingNeeded(null) decides.
                int recType = 1;
                if (recSequence > -1)
                {
                    recType = recSequence; //If this is set, then it will always override the default recording type
                }
                else if (activity != null)
                { //If no recSequence is set, then the recording will be configured per activity.
                    if (m_Admin.RecordingNeeded(activity.Id))
                    {
                        recType = 1;
                    }
                    else
                    {
                        recType = 0;
                    }
                }
                else
                {
                    if (m_Admin.RecordingNeeded(null))
                    {
                        recType = 1;
                    }
                    else
                    {
                        recType = 0;
                    }
                }

                int retSequence;

                // In SingleFile mode, a one-shot "@@IgnoreNextRecordingSingleFileMode" flag on the
                // contact is passed to StartRecording. A missing value or a failed read counts as
                // false.
                if (((int)(m_Admin.RecordingSettings.Mode) & (int)RecordingMode.SingleFile)!=0)
                {
                    bool singleFileModeIgnore = false;
                    try
                    {
                        object singleFileModeIgnoreObj = m_DispatcherClient.GetItemData(DispatcherItemTypes.Call, componentItemId, "@@IgnoreNextRecordingSingleFileMode");
                        if (singleFileModeIgnoreObj != null)
                        {
                            singleFileModeIgnore = (bool)singleFileModeIgnoreObj;
                        }
                    }
                    catch { }

                    retSequence = conv.StartRecording(recType, recAuthorization, m_Admin.RecordingSettings, singleFileModeIgnore);

                    if (singleFileModeIgnore)
                    {
                        // The flag is reset after use, so it affects only this one start.
                        m_DispatcherClient.SetItemData(DispatcherItemTypes.Call, componentItemId, "@@IgnoreNextRecordingSingleFileMode", false);
                    }
                }
                else
                {
                    retSequence = conv.StartRecording(recType, recAuthorization, m_Admin.RecordingSettings, false);
                }

                // A negative return stores nothing. Otherwise the sequence is saved on the
                // contact, and the next start on this contact takes it as its recording type.
                if (retSequence >= 0)
                {
                    m_DispatcherClient.SetItemData(DispatcherItemTypes.Call, componentItemId, "@@RecordingSequence", retSequence);
                }
            }
        }

        /// <summary>
        /// Stops recording for a Call component. Its id comes from parameters for Conversation
        /// items and from the item id for Call items, and any other item type is ignored. The
        /// authorisation is decoded as in OnDoStartRecording, and a missing conversation stops
        /// nothing.
        /// </summary>
        private void OnDoStopRecording(DispatcherItemTypes item, string itemId, string triggerId, object parameters)
        {
            string componentId = null;

            if (item == DispatcherItemTypes.Conversation)
            {
                componentId = (string)parameters;
            }
            else if (item == DispatcherItemTypes.Call)
            {
                componentId = itemId;
            }
            if (componentId != null)
            {
                Monitoring.Log(String.Format("OnDoStopRecording {0} {1}", itemId , componentId), "DispatcherEvt");

                object[] components = m_DispatcherClient.GetItemData(DispatcherItemTypes.Call, componentId, new string[] { "@@LowerLevelInfo", "@@RecordingSequence", "@@RecordingForbidden" });
                ICtiConversation conv = m_Core.GetConversation(components[0] as string);
                RecordingAuthorizationMode recAuthorization = RecordingAuthorizationMode.Allowed;

                if (components[2] != null)
                {
                    //parameter is set by contact objects as int so on next brench enum value will not be properly recognized
                    if (components[2] is RecordingAuthorizationMode)
                    {
                        recAuthorization = (RecordingAuthorizationMode)(components[2]);
                    }
                    else if (components[2] is int)
                    {
                        recAuthorization = (RecordingAuthorizationMode)((int)components[2]);
                    }
                    else if (components[2] is string)
                    {
                        recAuthorization = (RecordingAuthorizationMode)Enum.Parse(typeof(RecordingAuthorizationMode), ((string)components[2]));
                    }
                }

                conv?.StopRecording(recAuthorization);
            }
        }

        /// <summary>
        /// Starts or stops playback of a stored recording for a Conversation item. The parameters
        /// are an object array of agent id, enable flag and recording path. Enabling plays the
        /// recording through the player server of the resource named in the path. Disabling clears
        /// the active listen conversation.
        /// </summary>
        private void OnDoRecordingListen(DispatcherItemTypes item, string itemId, string triggerId, object parameters)
        {
            if ( item == DispatcherItemTypes.Conversation)
            {
                object[] parms = parameters as object[];
                string agentId=parms[0] as string;
                bool listenEnabled = (bool)parms[1];
                string recording = parms[2] as string;

                Monitoring.Log(String.Format("OnDoRecordingListen {0} {1} {2}", itemId, agentId, listenEnabled), "DispatcherEvt");
                if ( recording!=null)
                {
                    if (listenEnabled)
                    {
                        try
                        {
                            // The path is split on '/': the first part is the resource id and the
                            // second part is the recording passed to ListenRecording. "a/b/c"
                            // plays "b", and a path with no '/' throws on data[1], which is caught
                            // and logged.
                            string[] data = recording.Split(new char[] { '/' });
                            if (!String.IsNullOrEmpty(data[0]))
                            {
                                Resource resource = m_Admin.GetResource(data[0]);
                                if (resource != null)
                                {
                                    string playerServer = resource.RecordingPlayer;
                                    ListenRecording(itemId, data[1], playerServer);
                                }
                                else
                                {
                                    Monitoring.Log(String.Format("Could not retrive resource with id {0}", data[0]), "TortaVik");
                                }
                            }
                            else
                            {
                                Monitoring.Log(string.Format("No resource id found in {0}", recording),"TortaVik");
                            }
                        }
                        catch (Exception ex)
                        {
                            Monitoring.Log(ex, "TortaVik");
                        }
                    }
                    else
                    {
                        // The listen session's conversation id is kept on the item. That
                        // conversation is cleared only when it has no customer party.
                        string listenConversationId = m_DispatcherClient.GetItemData(item, itemId, "@@ActiveRecordingListenConversation") as string;
                        if (!String.IsNullOrEmpty(listenConversationId))
                        {
                            // Uses Application Server
                            ICtiConversation conv = m_Core.GetConversation(listenConversationId);
                            if (conv != null)
                            {
                                if (conv.Customer == null)
                                {
                                    conv.Clear();
                                }
                            }
                        }
                    }
                }
                else
                {
                    Monitoring.Log( string.Format("No recording is specified while  requesting recording listen"), "TortaVik");
                }
            }
        }

        private void OnDoVoicemailListen(DispatcherItemTypes item, string itemId, string triggerId, object parameters)
        {
            if (item == DispatcherItemTypes.Conversation)
            {
                object[] parms = parameters as object[];
                string contactId = parms[0] as string;
                bool listenEnabled = (bool)parms[1];
                string recording = parms[2] as string ;

                Monitoring.Log(String.Format("OnDoVoicemailListen {0} {1} {2}", itemId, contactId, listenEnabled), "DispatcherEvt");
                if (recording != null)
                {
                    if (listenEnabled)
                    {
                        try
                        {
                            // Same "resource/recording" split as recording playback: a path
                            // without '/' throws, and the error is caught and logged.
                            string[] data = recording.Split(new char[] { '/' });
                            if (!String.IsNullOrEmpty(data[0]))
                            {
                                Resource resource = m_Admin.GetResource(data[0]);
                                if (resource != null)
                                {
                                    string playerServer = resource.RecordingPlayer;
                                    ListenRecording(itemId, data[1], playerServer);
                                }
                                else
                                {
                                    Monitoring.Log(string.Format("Could not retrive resource with id {0}", data[0]), "TortaVik");
                                }
                            }
                            else
                            {
                                Monitoring.Log(string.Format("No resource id found in {0}", recording), "TortaVik");
                            }
                        }
                        catch (Exception ex)
                        {
                            Monitoring.Log(ex, "TortaVik");
                        }
                    }
                    else
                    {
                        // Disabling clears the listen conversation only when it has no customer
                        // party.
                        string listenConversationId = m_DispatcherClient.GetItemData(item, itemId, "@@ActiveRecordingListenConversation") as string;
                        if (!String.IsNullOrEmpty(listenConversationId))
                        {
                            // Uses Application Server
                            ICtiConversation conv = m_Core.GetConversation(listenConversationId);
                            if (conv != null)
                            {
                                if (conv.Customer == null)
                                {
                                    conv.Clear();
                                }
                            }
                        }
                    }
                }
                else
                {
                    object[] components;
                    // The voicemail fallback needs a contact id to read voicemail data from, so it
                    // returns early without one.
                    if (String.IsNullOrEmpty(contactId))
                    {
                        Monitoring.Log("ContactId not specified while handling OnDoVoicemailListen!", "TortaVik");
                        return;
                    }

                    if (listenEnabled)
                    {
                        try
                        {
                            // Obtenemos el filename del voicemail y el Player server donde están los WAVs

                            components = m_DispatcherClient.GetItemData(DispatcherItemTypes.Call, contactId, new string[] { "@@Voicemail", "@@VoicemailResource" });

                            // The call has an @@VoiceMailResource parameter. This is the CR Path Of the Resource
                            string resourceId = components[1] as string;
                            if ( !string.IsNullOrEmpty(resourceId))
                            {
                                Resource resource = m_Admin.GetResource(resourceId);
                                if (resource != null)
                                {
                                    string playerServer = resource.RecordingPlayer;
                                    ListenRecording(itemId, components[0] as string, playerServer);
                                }
                                else
                                {
                                    Monitoring.Log(string.Format("Could not retrive resource with id {0}", resourceId), "TortaVik");
                                }
                            }
                            else
                            {
                                Monitoring.Log(string.Format("@@VoicemailResource is not  available on the dispatcher for contact {0}",contactId), "TortaVik");
                            }
                        }
                        catch (Exception ex)
                        {
                            Monitoring.Log(ex, "TortaVik");
                        }
                    }
                    else
                    {
                        // Disabling here also clears the listen conversation only when it has no
                        // customer party.
                        string listenConversationId = m_DispatcherClient.GetItemData(item, itemId, "@@ActiveRecordingListenConversation") as string;
                        if (!String.IsNullOrEmpty(listenConversationId))
                        {
                            // Uses Application Server
                            ICtiConversation conv = m_Core.GetConversation(listenConversationId);
                            if (conv != null)
                            {
                                if (conv.Customer == null)
                                {
                                    conv.Clear();
                                }
                            }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Starts or stops playback of an agent's last conversation recording. The parameters are
        /// agent id and enable flag. Enabling delegates to ListenLastConversationRecording, with
        /// errors logged. Disabling clears the active listen conversation the same way as the other
        /// listen handlers.
        /// </summary>
        private void OnDoDoLastConversationListen(DispatcherItemTypes item, string itemId, string triggerId, object parameters)
        {
            if (item == DispatcherItemTypes.Conversation)
            {
                object[] parms = parameters as object[];
                string agentId = parms[0] as string;
                bool listenEnabled = (bool)parms[1];

                Monitoring.Log(String.Format("OnDoDoLastConversationListen {0} {1} {2}", itemId, agentId, listenEnabled), "DispatcherEvt");
                if (listenEnabled)
                {
                    try
                    {
                        ListenLastConversationRecording(itemId, agentId);
                    }
                    catch (Exception ex)
                    {
                        Monitoring.Log(ex, "TortaVik");
                    }
                }
                else
                {
                    string listenConversationId = m_DispatcherClient.GetItemData(item, itemId, "@@ActiveRecordingListenConversation") as string;
                    if (!String.IsNullOrEmpty(listenConversationId))
                    {
                        // Uses Application Server
                        ICtiConversation conv = m_Core.GetConversation(listenConversationId);
                        if (conv != null)
                        {
                            if (conv.Customer == null)
                            {
                                conv.Clear();
                            }
                        }
                    }
                }
            }
        }

        private void DispatchDialerSetCallProgress(string dialId, DialingState state, DialDisconnectionReason reason, string relatedAgent)
        {
            if (string.IsNullOrEmpty(dialId))
            {
                return;
            }

            try
            {
                m_DispatcherClient.SetItemData(DispatcherItemTypes.Call, dialId, "@@DialState", state.ToString());
                if (state == DialingState.NotConnected)
                {
                    m_DispatcherClient.SetItemData(DispatcherItemTypes.Call, dialId, "@@DisconnectReason", reason.ToString());
                }
                Monitoring.Log(String.Format("DialingProgress {0} {1} {2}", dialId, state.ToString(), reason.ToString()), "DispatcherCmd");
                m_DispatcherClient.TriggerItem(DispatcherItemTypes.Call, dialId, "@@DialingProgress", new string[] { state.ToString(), reason.ToString(), relatedAgent });
            }
            catch (Exception ex)
            {
                Monitoring.Log(ex, "TortaVik");
            }
        }
        private void DispatchDialerSetAgentOnline(string agentId, IActivity act)
        {
            try
            {
                Monitoring.Log(String.Format("DialerAgentOnline {0} {1}", agentId, act == null ? string.Empty : act.Id), "DispatcherCmd");
                m_DispatcherClient.TriggerItem(DispatcherItemTypes.Conversation, agentId, "@@DialerAgentOnline", act == null ? string.Empty : act.Id);
            }
            catch (Exception ex)
            {
                Monitoring.Log(ex, "TortaVik");
            }
        }
        private void DispatchDialerSetAgentWrapup(string agentId)
        {
            try
            {
                Monitoring.Log(String.Format("DialerAgentWrapup {0}", agentId), "DispatcherCmd");
                m_DispatcherClient.TriggerItem(DispatcherItemTypes.Conversation, agentId, "@@DialerAgentWrapup", null);
            }
            catch (Exception ex)
            {
                Monitoring.Log(ex, "TortaVik");
            }
        }
        #endregion
    }
}
