/*
 * Turns a manual dial request from a desktop app into a call, and separately handles a personal
 * voice call for an agent. OnDoNewCall reads the lower-level info and preview flag stored on the
 * request's conversation event, and these choose one of three paths. A direct or preview dial is
 * checked against numbering rules and the blacklist and then handed to DispatchDialerManualDial. A
 * request naming a live conversation becomes a consultation to an activity, a queue, an agent or
 * an external number, ending in EvtMakeCallRequested or an enqueue on the dispatcher. A request
 * naming no live conversation either plays a recording or is policy-checked and dialed. All paths
 * share the admin, dispatcher client, core, settings and location lookup held by the class.
 */
using System;
using System.Collections.Generic;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Dispatcher;
using ZalriRex.Admin;

namespace ZalriRex.ApplicationServer
{
    public partial class TortaVik : ICtiController
    {
        #region Agent and Location Pool direct dial pre processing
        /// <summary>
        /// Acts only when item is DispatcherItem; any other item type returns without doing
        /// anything. parameters must be a string[] laid out by ManualDialInformation, with an
        /// optional sixth element (index 5) that, when non-empty, overrides the originator on the
        /// paths that read it. itemId identifies the requesting agent or resource throughout, both
        /// for location and URI lookups and as the consultation requestor.
        /// </summary>
        internal void OnDoNewCall (DispatcherItemTypes item, string itemId, string triggerId, object parameters)
        {
            // A manual call has been placed from a desktop App and directed to a resource. Need to process that...

            if (item == DispatcherItemTypes.DispatcherItem)
            {
                // Get the originating and destination strings...
                Carrier dc = m_Admin.GetCarrier("defaultcarrier++++++++++++++++++");
                // When parameters is not a string[], xa is null, so this cast is a precondition
                // for every index access below.
                string[] xa = parameters as string[];

                string lowerLevelInfo = null;
                bool preview = false;
                // The two keys are read in this order, so extra[0] is the lower-level info and
                // extra[1] is the preview flag. Both come from the conversation event named by
                // ConversationEventId, not from the request itself.
                object[] extra = m_DispatcherClient.GetItemData(DispatcherItemTypes.ConversationEvent, xa[(int)ManualDialInformation.ConversationEventId], new string[] { "@@LowerLevelInfo", "@@Preview" });
                string destination = xa[(int)ManualDialInformation.Destination];
                if (destination != null)
                {
                    // Removes surrounding whitespace and every inner space before any rule
                    // matching. For example, " 0 612 34 " becomes "061234".
                    destination = destination.Trim().Replace(" ", string.Empty);
                }
                // Stays empty unless an activity, the agent, a carrier or an explicit selection
                // supplies one. This value is passed to numbering rules and to the dispatcher.
                string originator = string.Empty;

                if (extra != null)
                {
                    // A non-string value yields null here, which sends the request down the
                    // direct-dial path at the branch below.
                    lowerLevelInfo = extra[0] as string;
                }
                try
                {
                    // If the stored preview value is not a bool, the cast throws, and the empty
                    // catch leaves preview false.
                    if ((extra != null) && (extra[1] != null))
                    {
                        preview = (bool)extra[1];
                    }
                }
                catch
                {
                }
                try
                {
                    // Logging failures are swallowed so that they cannot abort the dial request.
                    Monitoring.Log(string.Format("OnDoNewCall {0} {1} {2}: {3}", itemId, lowerLevelInfo, preview, string.Join(", ", xa)), "DispatcherEvt");
                }
                catch
                {
                }
                // A destination of exactly "$" requests a high-priority pickup for this item, and
                // nothing else is evaluated.
                if (destination.Equals("$"))
                {
                    DispatchHighPriorityPickup(itemId);
                    return;
                }

                // Only a non-null rule whose Allowed is false blocks a call. A null rule, meaning
                // no match, lets the call through.
                NumberingRule numberingRule = null;

                // The non-short-circuit | evaluates both sides. The direct path is taken when
                // there is no lower-level info, or in preview mode even when lower-level info is
                // present.
                if (string.IsNullOrEmpty(lowerLevelInfo) | preview)
                {
                    string agentLocation = null;
                    // When the item has no known location, agentLocation stays null. The numbering
                    // and blacklist checks are then skipped entirely, but the dispatch below still
                    // runs.
                    m_LocationAgentLookup.TryGetValue(itemId, out agentLocation);
                    string resourceUri = m_Core.UriByAssociationId(itemId);

                    Monitoring.Log(String.Format("Location:{0} From:{1}", agentLocation, resourceUri), "TortaVik");
                    // Policy checks run only when both a location and a resource URI are known.
                    if (!string.IsNullOrEmpty(agentLocation) && !string.IsNullOrEmpty(resourceUri))
                    {
                        // agent may be null here. The originator fallback to
                        // agent.CallerIdentification is reached only when an activity exists but
                        // has no originator.
                        Agent agent = m_Admin.GetAgent(itemId);
                        OutboundActivity activity = null;
                        if (preview)
                        {
                            try
                            {
                                // In preview mode, a missing ActivityId is filled from the
                                // conversation event. CustomerId and ContactListId are overwritten
                                // only when the stored values are non-null. Any failure is
                                // swallowed, and xa keeps the values that were sent.
                                if (string.IsNullOrEmpty(xa[(int)ManualDialInformation.ActivityId]))
                                {
                                    object[] extra2 = m_DispatcherClient.GetItemData(DispatcherItemTypes.ConversationEvent, xa[(int)ManualDialInformation.ConversationEventId], new string[] { "@@ActivityId", "@@CustomerId", "@@ContactListId" });
                                    xa[(int)ManualDialInformation.ActivityId] = extra2[0] as string;
                                    if (extra2[1] != null)
                                    {
                                        xa[(int)ManualDialInformation.CustomerId] = extra2[1] as string;
                                    }
                                    if (extra2[2] != null)
                                    {
                                        xa[(int)ManualDialInformation.ContactListId] = extra2[2] as string;
                                    }
                                }
                            }
                            catch
                            {
                            }
                            if (!string.IsNullOrEmpty(xa[(int)ManualDialInformation.ActivityId]))
                            {
                                // The as-cast leaves activity null when the id names a
                                // non-outbound activity, and the checks below then use the raw
                                // destination.
                                activity = m_Admin.GetActivity(xa[(int)ManualDialInformation.ActivityId]) as OutboundActivity;
                            }

                            string testDestination = destination;
                            // The activity's location replaces the agent's location when it is
                            // set. The originator is chosen in priority order: the activity's own
                            // originator, then the agent's caller identification, then the
                            // activity carrier's default originator.
                            if (!(activity is null))
                            {
                                if (!(activity.LocationId is null))
                                {
                                    agentLocation = activity.LocationId;
                                }

                                if (!string.IsNullOrEmpty(activity.Originator))
                                {
                                    // Only the first semicolon-separated originator is used,
                                    // resolved for the activity's carrier. For example, "A1;A2"
                                    // resolves "A1".
                                    originator = m_Admin.GetOriginator(activity.Originator.Split(';')[0], activity.CarrierId);
                                }
                                else if (!string.IsNullOrEmpty(agent.CallerIdentification))
                                {
                                    originator = agent.CallerIdentification;
                                }
                                else
                                {
                                    Carrier carrier = m_Admin.GetCarrier(activity.CarrierId);
                                    if (!(carrier is null))
                                    {
                                        if (!string.IsNullOrEmpty(carrier.DefaultOriginator))
                                            originator = m_Admin.GetOriginator(carrier.DefaultOriginator, activity.CarrierId);
                                    }
                                }
                                // The campaign's number format is applied only to the copy used
                                // for rule matching. The destination that is dialed stays
                                // unformatted.
                                testDestination = HandleNumberFormat(destination, activity.CampaignId, agentLocation);
                            }
                            // Preview calls are always matched as AgentCall, with the raw
                            // destination and empty originator when there is no activity.
                            numberingRule = m_Admin.GetMatchingNumberingRule(agentLocation, originator, testDestination, NumberingCallType.AgentCall);
                        }
                        else
                        {
                            // Outside preview mode the activity comes only from the ActivityId
                            // sent in the request; no conversation event lookup is made.
                            if (!string.IsNullOrEmpty(xa[(int)ManualDialInformation.ActivityId]))
                            {
                                activity = m_Admin.GetActivity(xa[(int)ManualDialInformation.ActivityId]) as OutboundActivity;
                            }

                            string testDestination = destination;
                            if (!(activity is null))
                            {
                                if (!(activity.LocationId is null))
                                {
                                    agentLocation = activity.LocationId;
                                }

                                if (!string.IsNullOrEmpty(activity.Originator))
                                {
                                    originator = m_Admin.GetOriginator(activity.Originator.Split(';')[0], activity.CarrierId);
                                }
                                else if (!string.IsNullOrEmpty(agent.CallerIdentification))
                                {
                                    originator = agent.CallerIdentification;
                                }
                                else
                                {
                                    Carrier carrier = m_Admin.GetCarrier(activity.CarrierId);
                                    if (!(carrier is null))
                                    {
                                        if (!string.IsNullOrEmpty(carrier.DefaultOriginator))
                                            originator = m_Admin.GetOriginator(carrier.DefaultOriginator, activity.CarrierId);
                                    }
                                }

                                // An explicit selection in the sixth element wins over every
                                // originator resolved above.
                                if (xa.Length > 5 && !string.IsNullOrEmpty(xa[5]))
                                {
                                    originator = xa[5];
                                }

                                testDestination = HandleNumberFormat(destination, activity.CampaignId, agentLocation);
                                // With an activity, the rule is matched as an AgentCall against
                                // the formatted destination.
                                numberingRule = m_Admin.GetMatchingNumberingRule(agentLocation, originator, testDestination, NumberingCallType.AgentCall);
                            }
                            else if (!(agent is null))
                            {
                                // For an agent without an activity, the originator is built in
                                // increasing priority: the default carrier's originator, then the
                                // agent's caller identification, then the explicit selection. Each
                                // later step overwrites the earlier one.
                                originator = string.IsNullOrEmpty(dc.DefaultOriginator) ? null : m_Admin.GetOriginator(dc.DefaultOriginator, "defaultcarrier++++++++++++++++++");
                                if (!string.IsNullOrEmpty(agent.CallerIdentification))
                                {
                                    originator = agent.CallerIdentification;
                                }

                                if (xa.Length > 5 && !string.IsNullOrEmpty(xa[5]))
                                {
                                    originator = xa[5];
                                }
                                // Calls without an activity are matched as OutboundCall against
                                // the unformatted destination.
                                numberingRule = m_Admin.GetMatchingNumberingRule(agentLocation, originator, destination, NumberingCallType.OutboundCall);
                            }
                            // When nothing matched, a second attempt uses the user part of the
                            // resource URI as the originator. This fallback exists only on the
                            // non-preview path.
                            if (numberingRule is null)
                            {
                                resourceUri = ExtractUserFromUriString(resourceUri);
                                if (!string.IsNullOrEmpty(resourceUri))
                                {
                                    numberingRule = m_Admin.GetMatchingNumberingRule(agentLocation, resourceUri, destination, NumberingCallType.OutboundCall);
                                }
                            }
                        }

                        // A matching rule that forbids the destination ends the request. The
                        // warning is sent only when the agent record is known.
                        if (!(numberingRule is null) && !numberingRule.Allowed)
                        {
                            if (!(agent is null))
                            {
                                WarningDestinationNotAllowed(agent.Id);
                            }
                            return;
                        }

                        // A result above zero from CheckBlackList means the destination is blocked
                        // for this event and activity. The check runs after the numbering rule, so
                        // a forbidden rule returns first.
                        if (CheckBlackList(xa[(int)ManualDialInformation.ConversationEventId], activity, destination, -1) > 0)
                        {
                            if (!(agent is null))
                            {
                                WarningDestinationNotAllowed(agent.Id);
                            }
                            return;
                        }
                    }

                    // Dispatch exceptions are logged rather than propagated to the dispatcher
                    // event caller.
                    try
                    {
                        if (preview)
                        {
                            // The activity data is filled again here because the earlier lookup is
                            // skipped when location or URI is unknown. Here all three fields are
                            // taken from the event.
                            if (string.IsNullOrEmpty(xa[(int)ManualDialInformation.ActivityId]))
                            {
                                object[] extra2 = m_DispatcherClient.GetItemData(DispatcherItemTypes.ConversationEvent, xa[(int)ManualDialInformation.ConversationEventId], new string[] { "@@ActivityId", "@@CustomerId", "@@ContactListId" });
                                xa[(int)ManualDialInformation.ActivityId] = extra2[0] as string;
                                xa[(int)ManualDialInformation.CustomerId] = extra2[1] as string;
                                xa[(int)ManualDialInformation.ContactListId] = extra2[2] as string;
                            }
                            string pluginId = null;
                            if (!string.IsNullOrEmpty(xa[(int)ManualDialInformation.ActivityId]))
                            {
                                try
                                {
                                    // The plugin id comes from the activity. Any failure, such as
                                    // an unknown id, leaves it null.
                                    pluginId = m_Admin.GetActivity(xa[(int)ManualDialInformation.ActivityId]).PluginId;
                                }
                                catch
                                {
                                }
                            }

                            // A preview dial passes the conversation event id and the plugin id,
                            // and false in the tenth argument, where the non-preview calls pass
                            // true and an empty plugin id.
                            DispatchDialerManualDial(xa[(int)ManualDialInformation.ConversationEventId], destination, MediaType.Phone, null,
                                itemId, null, xa[(int)ManualDialInformation.ActivityId], xa[(int)ManualDialInformation.CustomerId],
                                        xa[(int)ManualDialInformation.ContactListId], false, agentLocation, false, pluginId, originator, false, false);
                        }
                        else
                        {
                            // Without an activity, no conversation event id is passed to the
                            // dialer. With one, the request's event id is forwarded.
                            if (string.IsNullOrEmpty(xa[(int)ManualDialInformation.ActivityId]))
                            {
                                DispatchDialerManualDial(null, destination, MediaType.Phone, null, itemId, null, xa[(int)ManualDialInformation.ActivityId],
                                        xa[(int)ManualDialInformation.CustomerId], xa[(int)ManualDialInformation.ContactListId], true, agentLocation, false, string.Empty,
                                            originator, false, false);
                            }
                            else
                            {
                                DispatchDialerManualDial(xa[(int)ManualDialInformation.ConversationEventId], destination, MediaType.Phone, null, itemId,
                                              null, xa[(int)ManualDialInformation.ActivityId], xa[(int)ManualDialInformation.CustomerId],
                                              xa[(int)ManualDialInformation.ContactListId], true, agentLocation, false, string.Empty, originator, false, false);
                            }
                        }
                    }
                    catch(Exception e) 
                    {
                        Monitoring.Log(e);
                    }
                }
                else
                {
                    // The call is requested from within an existing conversation of the agent: a consultation
                    // to an activity, a queue, an agent or an external destination.
                    string localDestination = destination;

                    // The lower-level info is used as the core's conversation key. A null result
                    // leads to the recording and outside-conversation handling.
                    ICtiConversation conversation = m_Core.GetConversation(lowerLevelInfo);
                    if (!(conversation is null))
                    {
                        ICtiParty party = conversation.GetPartyByAddress(itemId);
                        // When the agent is not a party of the conversation, the original
                        // arguments are stored under SavedEvent and a retrieve is issued instead
                        // of a dial.
                        if (party is null)
                        {
                            // Store the event information in the conversation's user data and retrieve the call first
                            conversation.SetUserData(ConversationExtraData.SavedEvent,
                                    new object[] { item, itemId, triggerId, parameters });
                            OnDoRetrieve(item, itemId, string.Empty, xa[(int)ManualDialInformation.ConversationEventId]);
                            return;
                        }
                        // Always true at this point, since a null party has already returned.
                        if (!(party is null))
                        {
                            // A consultation request that carries an ActivityId is ignored.
                            if (!string.IsNullOrEmpty(xa[(int)ManualDialInformation.ActivityId]))
                            {
                                return;
                            }

                            //=========================================================================
                            // Identify the destination of the consult call: an activity, a queue,
                            // an agent or any other destination.
                            //=========================================================================
                            IActivity callActivity = m_Admin.GetActivity(localDestination);
                            // The destination is first tried as an activity id, then as the key of
                            // an inbound phone activity.
                            if (callActivity is null)
                            {
                                callActivity = m_Admin.GetInboundActivity(localDestination, MediaType.Phone);
                            }
                            if (!(callActivity is null))
                            {
                                // A consultation to an activity interprets the fixed "consult"
                                // destination from the party's location, not the dialed string.
                                Destination destination2 = InterpretDestination("consult", party.Location, conversation);
                                destination2.Role = PartyRole.Destination;
                                // When neither API nor SIP-server recording is enabled, a
                                // recording id is created here only if the activity needs
                                // recording; otherwise it is empty. The id is stored on the
                                // conversation and sent as the x-cr-rec header. With either mode
                                // enabled, no rec header is sent and the property is set empty.
                                if (((m_Admin.RecordingSettings.Mode & RecordingModes.Api) == 0) &&
                                    ((m_Admin.RecordingSettings.Mode & RecordingModes.SipServer) == 0))
                                {
                                    string tempRec;
                                    tempRec = m_Admin.RecordingNeeded(callActivity.Id) ?
                                           Guid.NewGuid().ToString("N") : string.Empty;

                                    conversation.Properties.Add("x-cr-rec"
                                            , tempRec);
                                    // The headers carry the customer's short ANI, the server id,
                                    // the activity id and the conversation id, so that the
                                    // receiving activity can link the consultation to this
                                    // conversation.
                                    destination2.RawValue = IncludeHeaders(destination2.RawValue, $"{m_Settings.AgentSpecialHeader}", $"x-cr-ani={conversation.Customer.ShortANI}", $"x-cr-rec={tempRec}", $"x-cr-acc={m_Settings.ServerId}", $"x-cr-act={callActivity.Id}", $"x-cr-con={conversation.GetUserData(ConversationExtraData.Id)}");
                                }
                                else
                                {
                                    destination2.RawValue = IncludeHeaders(destination2.RawValue, $"{m_Settings.AgentSpecialHeader}", $"x-cr-ani={conversation.Customer.ShortANI}", $"x-cr-acc={m_Settings.ServerId}", $"x-cr-act={callActivity.Id}", $"x-cr-con={conversation.GetUserData(ConversationExtraData.Id)}");
                                    conversation.Properties.Add("x-cr-rec", string.Empty);
                                }
                                // Auto-answer is switched off for the consultation leg.
                                destination2.AutoAnswer = false;
                                EvtMakeCallRequested(conversation, party, destination2);
                                return;
                            }

                            //=========================================================================
                            // IS THE DESTINATION A POINTER TO A QUEUE?
                            //=========================================================================
                            Queue queue = m_Admin.GetQueueByShortCode(localDestination);
                            if (queue is null)
                            {
                                queue = m_Admin.GetQueue(localDestination);
                            }
                            if (!(queue is null))
                            {
                                // The order of steps matters. The customer call is put on hold, a
                                // fresh contact id is stored on the conversation, and a new
                                // conversation event is created, filled with data and only then
                                // triggered with @@Enqueue.
                                OnDoHold(DispatcherItemTypes.DispatcherItem, itemId, null,
                                        conversation.GetUserData(ConversationExtraData.Id) as string);
                                string nowContactId = StatPhoneGetContactId();
                                conversation.SetUserData(ConversationExtraData.ContactId, nowContactId);

                                string consultationRequestor = itemId;
                                m_DispatcherClient.AddItem(DispatcherItemTypes.ConversationEvent, nowContactId);
                                // The values match the keys by position. For example, the
                                // lower-level info ties the new event back to the held
                                // conversation, and itemId is recorded as the consultation
                                // requestor.
                                m_DispatcherClient.SetItemData(DispatcherItemTypes.ConversationEvent, nowContactId,
                                        new string[] { "@@Queue", "@@Media", "@@LowerLevelInfo",
                                             "@@ConsultationRequestor", "@@AgentConnectionTimeout" },
                                        new object[] { queue.Id, MediaType.Phone, lowerLevelInfo,
                                             consultationRequestor, m_Settings.AgentConnectionTimeout });

                                m_DispatcherClient.TriggerItem(DispatcherItemTypes.ConversationEvent, nowContactId,
                                    "@@Enqueue", null);
                                string customerRecId = string.Empty;
                                try
                                {
                                    // The x-cr-rec property may be absent; a failed read leaves
                                    // the id empty.
                                    customerRecId = conversation.Properties["x-cr-rec"];
                                }
                                catch
                                {
                                }
                                try
                                {
                                    // A statistics failure does not undo the consultation that was
                                    // already enqueued.
                                    StatTempConsultStarted(conversation.GetUserData(ConversationExtraData.Id) as string,
                                                          queue.Id, conversation.Agent.Address, customerRecId, true);
                                }
                                catch
                                {
                                }
                                return;
                            }

                            //=========================================================================
                            // IS THE DESTINATION A POINTER TO AN AGENT ACCOUNT?
                            //=========================================================================
                            Agent agent = m_Admin.GetAgentByAccount(localDestination);
                            if (agent is null)
                            {
                                agent = m_Admin.GetAgent(localDestination);
                            }

                            // Numbering rules and the blacklist apply only when the destination is
                            // not an agent.
                            if (agent is null)
                            {
                                // Only if the destination is not an agent the numbering rules and the
                                // blocked destinations are evaluated for the new call.
                                originator = GetCallerIdentification(
                                            m_Core.UriByAssociationId(party.Address), party.Address,
                                            isOnConsult: true,
                                            activity: (conversation.GetUserData(ConversationExtraData.Activity) is IActivity a) ? a : null, 
                                            selected: xa.Length > 5 && !string.IsNullOrEmpty(xa[5]) ? xa[5] : null);

                                // The warning target is the requesting agent when that agent is
                                // known.
                                if (!(m_Admin.GetAgent(itemId) is Agent agentOriginator))
                                {
                                    agentOriginator = agent;
                                }
                                // A rule is matched only when the party has a location. Without
                                // one, numberingRule stays null and the call is allowed.
                                if (!string.IsNullOrEmpty(party.Location))
                                {
                                    numberingRule = m_Admin.GetMatchingNumberingRule(party.Location, originator, localDestination, NumberingCallType.OutboundCall);
                                }

                                if (!(numberingRule is null))
                                {
                                    if (!numberingRule.Allowed)
                                    {
                                        if (!(agentOriginator is null))
                                        {
                                            WarningDestinationNotAllowed(agentOriginator.Id);
                                        }
                                        return;
                                    }
                                    else
                                    {
                                        // Replacements run only for an allowed rule and before the
                                        // blacklist check, so the blacklist sees the rewritten
                                        // destination.
                                        if (!string.IsNullOrEmpty(numberingRule.DestinationReplace))
                                        {
                                            localDestination = numberingRule.ApplyDestinationReplacement(localDestination);
                                        }
                                        if (!string.IsNullOrEmpty(numberingRule.SourceReplace))
                                        {
                                            originator = numberingRule.ApplySourceReplacement(originator);
                                        }
                                    }
                                }

                                // The blacklist check passes no activity, unlike the direct-dial
                                // checks.
                                if (CheckBlackList(xa[(int)ManualDialInformation.ConversationEventId], null, localDestination, -1) > 0)
                                {
                                    if (!(agentOriginator is null))
                                    {
                                        WarningDestinationNotAllowed(agentOriginator.Id);
                                    }
                                    return;
                                }

                                // We have to check it again, if the number replacement caused a match or not with an agent...
                                agent = m_Admin.GetAgentByAccount(localDestination);
                                if (agent is null)
                                    agent = m_Admin.GetAgent(localDestination);
                            }

                            // Mirrors the queue consultation, but puts the agent id into the
                            // @@Queue slot of the new conversation event.
                            if (!(agent is null))
                            {
                                OnDoHold(DispatcherItemTypes.DispatcherItem, itemId, null, conversation.GetUserData(ConversationExtraData.Id) as string);
                                string nowContactId = StatPhoneGetContactId();
                                conversation.SetUserData(ConversationExtraData.ContactId, nowContactId);

                                string consultationRequestor = itemId;
                                m_DispatcherClient.AddItem(DispatcherItemTypes.ConversationEvent, nowContactId);
                                m_DispatcherClient.SetItemData(DispatcherItemTypes.ConversationEvent, nowContactId,
                                        new string[] { "@@Queue", "@@Media", "@@LowerLevelInfo",
                                             "@@ConsultationRequestor", "@@AgentConnectionTimeout" },
                                        new object[] { agent.Id, MediaType.Phone, lowerLevelInfo,
                                             consultationRequestor, m_Settings.AgentConnectionTimeout });

                                m_DispatcherClient.TriggerItem(DispatcherItemTypes.ConversationEvent, nowContactId,
                                    "@@Enqueue", null);
                                string customerRecId = string.Empty;
                                try
                                {
                                    customerRecId = conversation.Properties["x-cr-rec"];
                                }
                                catch
                                {
                                }
                                try
                                {
                                    StatTempConsultStarted(conversation.GetUserData(ConversationExtraData.Id) as string,
                                                          agent.Id, conversation.Agent.Address, customerRecId, true);
                                }
                                catch
                                {
                                }
                                return;
                            }
                            // needRoute records whether a carrier header or extended carrier
                            // settings were applied. When false, the default carrier is used
                            // below.
                            bool needRoute = false;
                            if (!(numberingRule is null))
                            {
                                if (!string.IsNullOrEmpty(numberingRule.CarrierSelection))
                                {
                                    Destination d = null;       
                                    string routedDestination = null;

                                    // The carrier code starts as the raw selection and becomes the
                                    // carrier's Code when the carrier exists. The carrier's prefix
                                    // is prepended first; for example, prefix "9" and destination
                                    // "0612" give "90612".
                                    string ocarrier = numberingRule.CarrierSelection;
                                    Carrier carrier = m_Admin.GetCarrier(numberingRule.CarrierSelection);
                                    if (!(carrier is null))
                                    {
                                        if (!string.IsNullOrEmpty(carrier.Prefix))
                                            localDestination = carrier.Prefix + localDestination;
                                        ocarrier = carrier.Code;
                                    }

                                    d = InterpretDestination(localDestination, party.Location, numberingRule.CarrierSelection);
                                    routedDestination = d.RawValue;

                                    // The x-cr-prov header is added when a carrier code exists and
                                    // the interpreted destination needs a carrier. If extended
                                    // carrier settings then apply, the carrier is stored on the
                                    // conversation.
                                    if (!string.IsNullOrEmpty(ocarrier) && (d is null || d.CarrierNeeded))
                                    {
                                        localDestination = IncludeHeaders(routedDestination, new string[] { $"x-cr-prov={ocarrier}" });
                                        if (HandleExtendedCarrierSettings(m_Admin, null, carrier, ref localDestination))
                                        {
                                            conversation.SetUserData(ConversationExtraData.SelectedCarrier, carrier );
                                        }
                                        needRoute = true;
                                    }
                                    else
                                    {
                                        // Store SelectCarrier anyway just in case some event needs to call plugin functions
                                        if (HandleExtendedCarrierSettings(m_Admin, null, carrier, ref routedDestination))
                                        {
                                            // In this branch, the routed destination is adopted
                                            // only when the extended settings were applied.
                                            localDestination = routedDestination;
                                            needRoute = true;
                                            conversation.SetUserData(ConversationExtraData.SelectedCarrier, carrier);
                                        }
                                    }
                                }
                            }
                            // Fallback routing uses the default carrier: its prefix is prepended,
                            // and its code goes into x-cr-prov when a carrier is needed.
                            if (!needRoute)
                            {
                                Carrier defaultCarrier = m_Admin.GetCarrier("defaultcarrier++++++++++++++++++");
                                if (!(defaultCarrier is null) && !string.IsNullOrEmpty(defaultCarrier.Prefix))
                                    localDestination = defaultCarrier.Prefix + localDestination;
                                Destination d = InterpretDestination(localDestination, party.Location, "defaultcarrier++++++++++++++++++");
                                string routedDestination = d.RawValue;

                                if (d is null || d.CarrierNeeded)
                                {
                                    localDestination = IncludeHeaders(routedDestination, new string[] { $"x-cr-prov={m_Admin.GetCarrier("defaultcarrier++++++++++++++++++").Code}" });
                                    needRoute = true;
                                }
                            }

                            IConversationProperties conversationProperties = conversation.Properties;
                            // Each external consultation gets a newly generated recording id on
                            // the conversation.
                            conversationProperties.Add("x-cr-rec", Guid.NewGuid().ToString("N"));
                            // The final destination is interpreted against the conversation and
                            // marked with the agent special header.
                            Destination consultDestination = InterpretDestination(localDestination, party.Location, conversation);
                            consultDestination.Role = PartyRole.Destination;
                            consultDestination.RawValue = IncludeHeaders(consultDestination.RawValue, $"{m_Settings.AgentSpecialHeader}");

                            // The auto-answer state does not cross consultation calls.
                            consultDestination.AutoAnswer = false;

                            // The customer's caller id can replace the originator only when no
                            // explicit selection was sent. A null result keeps the resolved
                            // originator.
                            if (xa.Length <= 5 || string.IsNullOrEmpty(xa[5]))
                            {
                                string customerCallerId = GetCustomerCallerIdToPresent(conversation, m_Settings.UseCustomerCallerIdOnConsult);
                                if (customerCallerId != null)
                                {
                                    Monitoring.Log(string.Format("Consultation in conversation {0} presents the customer caller id {1} instead of {2}", conversation.Id, customerCallerId, originator), "TortaVik");
                                    originator = customerCallerId;
                                }
                            }
                            // The originator header is added only when a pattern is configured,
                            // with the originator inserted as {0}. For example, "x-orig={0}" and
                            // "1234" give "x-orig=1234".
                            if (!string.IsNullOrEmpty(m_Settings.OutboundOriginatorPattern))
                            {
                                consultDestination.RawValue = IncludeHeaders(consultDestination.RawValue, string.Format(m_Settings.OutboundOriginatorPattern, originator));
                            }

                            EvtMakeCallRequested(conversation, party, consultDestination);
                        }
                    }
                    else
                    {
                        // A destination starting with * requests listening to a recording
                        if (localDestination.StartsWith("*"))
                        {
                            if (localDestination.Equals("*"))
                            {
                                ListenLastConversationRecording(itemId, xa[(int)ManualDialInformation.ConversationEventId]);
                                return;
                            }
                            else
                            {
                                string[] destToSplit = localDestination.Substring(1).Split(';');
                                if (destToSplit.Length == 2)
                                {
                                    ListenRecording(itemId, destToSplit[0], destToSplit[1]);
                                    return;
                                }
                                else if (destToSplit.Length == 1)
                                {
                                    ListenRecording(itemId, destToSplit[0], null);
                                    return;
                                }
                            }
                        }
                        else
                        {
                            // We are outside of a conversation. Ask if the policy allows to call the destination
                            try
                            {
                                // Mirrors the direct-dial checks, but every rule here is matched
                                // as OutboundCall.
                                string agentLocation = null;
                                m_LocationAgentLookup.TryGetValue(itemId, out agentLocation);
                                string resourceUri = m_Core.UriByAssociationId(itemId);

                                Monitoring.Log(String.Format("Location:{0} From:{1}", agentLocation, resourceUri), "TortaVik");
                                Agent agent = null;
                                OutboundActivity activity = null;

                                if (!string.IsNullOrEmpty(agentLocation) && !string.IsNullOrEmpty(resourceUri))
                                {
                                    agent = m_Admin.GetAgent(itemId);
                                    if (!string.IsNullOrEmpty(xa[(int)ManualDialInformation.ActivityId]))
                                    {
                                        activity = m_Admin.GetActivity(xa[(int)ManualDialInformation.ActivityId]) as OutboundActivity;
                                    }

                                    string testDestination = localDestination;
                                    if (!(activity is null))
                                    { 
                                        // As on the direct path, the campaign format changes only
                                        // the copy used for rule matching.
                                        testDestination = HandleNumberFormat(localDestination, activity.CampaignId, agentLocation);
                                    }

                                    if (!(agent is null))
                                    {
                                        // The originator comes from the activity carrier's
                                        // default, or else from the default carrier. The agent's
                                        // caller identification is not used on this path.
                                        if (!(activity is null))
                                        {
                                            Carrier carrier = m_Admin.GetCarrier(activity.CarrierId);
                                            if (!(carrier is null))
                                            {
                                                originator = string.IsNullOrEmpty(carrier.DefaultOriginator) ? null : m_Admin.GetOriginator(carrier.DefaultOriginator, activity.CarrierId);
                                            }
                                        }
                                        if (string.IsNullOrEmpty(originator))
                                        {
                                            originator = string.IsNullOrEmpty(dc.DefaultOriginator) ? null : m_Admin.GetOriginator(dc.DefaultOriginator, "defaultcarrier++++++++++++++++++");
                                        }

                                        numberingRule = m_Admin.GetMatchingNumberingRule(agentLocation, originator, testDestination, NumberingCallType.OutboundCall);
                                    }

                                    // When nothing matched, the user part of the resource URI is
                                    // tried as the originator.
                                    if (numberingRule is null)
                                    {
                                        resourceUri = ExtractUserFromUriString(resourceUri);
                                        if (!string.IsNullOrEmpty(resourceUri))
                                        {
                                            numberingRule = m_Admin.GetMatchingNumberingRule(agentLocation, resourceUri, testDestination, NumberingCallType.OutboundCall);
                                        }
                                    }

                                    if (!(numberingRule is null) && !numberingRule.Allowed)
                                    {
                                        if (!(agent is null))
                                        {
                                            WarningDestinationNotAllowed(agent.Id);
                                        }
                                        return;
                                    }
                                }

                                // The blacklist check runs even when location or URI is unknown;
                                // activity is then null.
                                if (CheckBlackList(xa[(int)ManualDialInformation.ConversationEventId], activity, localDestination, -1) > 0)
                                {
                                    if (!(agent is null))
                                    {
                                        WarningDestinationNotAllowed(agent.Id);
                                    }
                                    return;
                                }

                                // The dispatch passes true in the twelfth argument, where the
                                // direct path passes false.
                                if (string.IsNullOrEmpty(xa[(int)ManualDialInformation.ActivityId]))
                                {
                                    DispatchDialerManualDial(null, localDestination, MediaType.Phone, null, itemId, null,
                                            xa[(int)ManualDialInformation.ActivityId], xa[(int)ManualDialInformation.CustomerId],
                                            xa[(int)ManualDialInformation.ContactListId], true, agentLocation, true, null,
                                                originator, false, false);
                                }
                                else
                                {
                                    DispatchDialerManualDial(xa[(int)ManualDialInformation.ConversationEventId], localDestination, MediaType.Phone, null, itemId,
                                                    null, xa[(int)ManualDialInformation.ActivityId], xa[(int)ManualDialInformation.CustomerId],
                                                    xa[(int)ManualDialInformation.ContactListId], true, agentLocation, true, null, originator, false, false);
                                }
                            }
                            catch (Exception e)
                            {
                                Monitoring.Log(e);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Places a personal voice call for an agent after the same numbering-rule check used for
        /// direct dials. The originator argument is overwritten whenever the agent record is known;
        /// the passed value survives only when the location, URI or agent is missing. No blacklist
        /// check is made on this path.
        /// </summary>
        private void OnDoVoicePersonalCall(string agentId, string destination, string originator) {
            Carrier dc = m_Admin.GetCarrier("defaultcarrier++++++++++++++++++");
            if (destination != null)
            {
                // Spaces are stripped as in OnDoNewCall, so " 06 12 " becomes "0612".
                destination = destination.Trim().Replace(" ", string.Empty);
            }
            Monitoring.Log(string.Format("OnDoVoicePersonalCall {0} {1} {2}", agentId, destination, originator), "DispatcherEvt");

            NumberingRule numberingRule = null;
            // agentLocation stays null for an agent with no known location, which skips the policy
            // check but not the dial.
            m_LocationAgentLookup.TryGetValue(agentId, out string agentLocation);
            string resourceUri = m_Core.UriByAssociationId(agentId);

            Monitoring.Log(String.Format("Location:{0} From:{1}", agentLocation, resourceUri), "TortaVik");
            if (!string.IsNullOrEmpty(agentLocation) && !string.IsNullOrEmpty(resourceUri))
            {
                Agent agent = m_Admin.GetAgent(agentId);
                if (!(agent is null))
                {
                    // The default carrier's originator is used first, then replaced by the agent's
                    // caller identification when it is set.
                    originator = string.IsNullOrEmpty(dc.DefaultOriginator) ? null : m_Admin.GetOriginator(dc.DefaultOriginator, "defaultcarrier++++++++++++++++++");
                    if (!string.IsNullOrEmpty(agent.CallerIdentification))
                    {
                        originator = agent.CallerIdentification;
                    }

                    numberingRule = m_Admin.GetMatchingNumberingRule(agentLocation, originator, destination, NumberingCallType.OutboundCall);
                }

                // When nothing matched, the user part of the resource URI is tried as the
                // originator.
                if (numberingRule is null)
                {
                    resourceUri = ExtractUserFromUriString(resourceUri);
                    if (!string.IsNullOrEmpty(resourceUri))
                    {
                        numberingRule = m_Admin.GetMatchingNumberingRule(agentLocation, resourceUri, destination, NumberingCallType.OutboundCall);
                    }
                }
                // A forbidding rule stops the call before dispatch.
                if (!(numberingRule is null) && !numberingRule.Allowed)
                {
                    if (!(agent is null))
                    {
                        WarningDestinationNotAllowed(agent.Id);
                    }
                    return;
                }
            }

            try
            {
                // The dispatch runs with whatever location was found, which may be null. Any
                // failure is logged.
                DispatchDialerVoicePersonalDial(agentId, destination, originator, agentLocation);
            }
            catch (Exception e)
            {
                Monitoring.Log(e);
            }
        }
        #endregion
    }
}
