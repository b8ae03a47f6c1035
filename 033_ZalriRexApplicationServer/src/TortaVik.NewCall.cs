/*
 * Turns an agent's dispatcher request into an outgoing call, and handles a separate personal voice
 * call request. OnDoNewCall reads the contact's "@@LowerLevelInfo" and "@@Preview" data. It then
 * takes one of several routes: a high-priority pickup for "$", a checked manual dial when there is
 * no lower-level conversation or the preview flag is set, or a consultation from an existing
 * conversation toward an activity, queue, agent or external number. When the conversation can't be
 * found, it plays back a recording for "*" destinations or makes a manual dial. Before any
 * external dial, the numbering rules and the blacklist can stop the call. OnDoVoicePersonalCall
 * runs the same rule check and then hands off to DispatchDialerVoicePersonalDial.
 */
using System;
using System.Collections.Generic;
using ZalriRex;
using ZalriRex.Admin;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Dispatcher;

namespace ZalriRex.ApplicationServer
{
    public partial class TortaVik : ICtiController
    {
        /// <summary>
        /// Acts only for Agent items, so itemId is used as the agent id. parameters is cast to
        /// string[]. Judged by how the code reads it, index 0 is the contact id, 1 the destination,
        /// 2 the activity id, 3 the customer id and 4 the contact list id. An optional index 5
        /// overrides the originator.
        /// </summary>
        private void OnDoNewCall(DispatcherItemTypes item, string itemId, string triggerId, object parameters)
        {
            if (item == DispatcherItemTypes.Agent)
            {
                // Fetched once up front because its DefaultOriginator is the last-resort
                // originator in both the preview-less manual dial and the fallback manual dial
                // further down.
                Carrier carrier = m_Admin.GetCarrier("defaultcarrier++++++++++++++++++");
                string[] destinationParts = parameters as string[];
                string lli = null;
                bool isCR = false;
                // The two values come back in request order: data[0] is used as lli (the
                // conversation key) and data[1] as the preview flag.
                object[] data = m_DispatcherClient.GetItemData(DispatcherItemTypes.Contact, destinationParts[0], new string[] { "@@LowerLevelInfo", "@@Preview" });
                string destination = destinationParts[1];

                if (destination != null)
                {
                    // Removes all spaces, not just the outer ones: " 0612 34 56 " becomes "0612345
                    // 6" without its inner space, i.e. "06123456", so rule matching and dialing
                    // see one compact number.
                    destination = destination.Trim().Replace(" ", string.Empty);
                }
                string originator = string.Empty;
                if (data != null)
                {
                    lli = data[0] as string;
                }
                // The unboxing cast throws if the stored value is not a bool; the empty catch then
                // leaves isCR false, so the call is treated as non-preview.
                try
                {
                    if (data != null && data[1] != null)
                    {
                        isCR = (bool)data[1];
                    }
                }
                catch
                {
                }

                // Logging failures are swallowed so they can never prevent the call from being
                // placed.
                try
                {
                    Monitoring.Log(string.Format("OnDoNewCall {0} {1} {2}: {3}", itemId, lli, isCR, string.Join(", ", destinationParts)), "DispatcherEvt");
                }
                catch
                {
                }
                // "$" is a reserved destination that triggers a high-priority pickup for this
                // agent instead of a dial.
                if (destination.Equals("$"))
                {
                    DispatchHighPriorityPickup(itemId);
                }
                else
                {
                    // Shared by every branch below; it stays null unless a branch finds a matching
                    // numbering rule, and a null rule means no rule-based restriction.
                    NumberingRule rule = null;
                    // The non-short-circuit "|" evaluates both operands; either an empty lli or
                    // the preview flag sends the request down the dialer path, even when lli names
                    // a conversation.
                    if (string.IsNullOrEmpty(lli) | isCR)
                    {
                        string location = null;
                        // location stays null when the agent has no entry; the rule checks below
                        // then get skipped, but the dial still happens with a null location.
                        m_LocationAgentLookup.TryGetValue(itemId, out location);

                        // The agent's URI; together with location it gates the rule checks, and
                        // its user part is the fallback originator for rule matching.
                        string from = m_Core.UriByAssociationId(itemId);
                        Monitoring.Log(string.Format("Location:{0} From:{1}", location, from), "TortaVik");

                        // Rule and blacklist checks run only when both location and URI are known;
                        // otherwise control goes straight to the dial step.
                        if (!string.IsNullOrEmpty(location) && !string.IsNullOrEmpty(from))
                        {
                            Agent agent = m_Admin.GetAgent(itemId);
                            OutboundActivity outboundActivity = null;
                            // Preview path: the activity, and from it the location and originator,
                            // are resolved before matching an OutboundCR rule.
                            if (isCR)
                            {
                                // Missing activity, customer and contact list ids are filled from
                                // the contact's dispatcher data. Any failure is ignored and leaves
                                // the parts unchanged, so the activity lookup below may simply
                                // find nothing.
                                try
                                {
                                    if (string.IsNullOrEmpty(destinationParts[2]))
                                    {
                                        var dd = m_DispatcherClient.GetItemData(DispatcherItemTypes.Contact, destinationParts[0], new string[] { "@@ActivityId", "@@CustomerId", "@@ContactListId" });
                                        destinationParts[2] = dd[0] as String;
                                        if (dd[1] != null) destinationParts[3] = dd[1] as String;
                                        if (dd[2] != null) destinationParts[4] = dd[2] as String;
                                    }
                                }
                                catch
                                {

                                }

                                // The "as" cast yields null when the activity exists but is not an
                                // OutboundActivity, and the carrier and originator lookups are
                                // then skipped.
                                if (!string.IsNullOrEmpty(destinationParts[2]))
                                {
                                    outboundActivity = m_Admin.GetActivity(destinationParts[2]) as OutboundActivity;
                                }

                                var destPart = destination;
                                if (outboundActivity != null)
                                {
                                    // An activity with its own location overrides the agent's
                                    // location for both rule matching and the dial.
                                    if (outboundActivity.LocationId != null)
                                        location = outboundActivity.LocationId;

                                    // Originator may hold several ';'-separated values and only
                                    // the first is resolved: "A;B" resolves "A". The fallbacks are
                                    // the agent's caller identification, then the activity
                                    // carrier's default originator.
                                    if (!string.IsNullOrEmpty(outboundActivity.Originator))
                                    {
                                        originator = m_Admin.GetOriginator(outboundActivity.Originator.Split(';')[0], outboundActivity.CarrierId);

                                    }
                                    else
                                    {

                                        if (!string.IsNullOrEmpty(agent.CallerIdentification))
                                        {
                                            originator = agent.CallerIdentification;
                                        }
                                        else
                                        {
                                            Carrier outboundCarrier = m_Admin.GetCarrier(outboundActivity.CarrierId);
                                            if (outboundCarrier != null)
                                            {
                                                if (!string.IsNullOrEmpty(outboundCarrier.DefaultOriginator))
                                                {
                                                    originator = m_Admin.GetOriginator(outboundCarrier.DefaultOriginator, outboundActivity.CarrierId);
                                                }
                                            }
                                        }
                                    }

                                    // The reformatted number is used only to match the numbering
                                    // rule; the dial itself still uses the raw destination.
                                    destPart = HandleNumberFormat(destination, outboundActivity.CampaignId, location);
                                }
                                // Looked up even without an activity, in which case the raw
                                // destination and a possibly empty originator are matched against
                                // OutboundCR rules.
                                rule = m_Admin.GetMatchingNumberingRule(location, originator, destPart, NumberingCallType.OutboundCR);
                            }

                            else
                            {
                                // Non-preview path with a missing or empty lli: an outbound
                                // activity, when present, is matched as OutboundCR; otherwise a
                                // known agent's call is matched as InboundCR.
                                if (!string.IsNullOrEmpty(destinationParts[2]))
                                {
                                    outboundActivity = m_Admin.GetActivity(destinationParts[2]) as OutboundActivity;
                                }
                                var destPart = destination;
                                if (outboundActivity != null)
                                {
                                    if (outboundActivity.LocationId != null)
                                        location = outboundActivity.LocationId;
                                    if (!string.IsNullOrEmpty(outboundActivity.Originator))
                                    {
                                        originator = m_Admin.GetOriginator(outboundActivity.Originator.Split(';')[0], outboundActivity.CarrierId);
                                    }
                                    else
                                    {
                                        if (!string.IsNullOrEmpty(agent.CallerIdentification))
                                        {
                                            originator = agent.CallerIdentification;
                                        }
                                        else
                                        {
                                            Carrier outboundCarrier = m_Admin.GetCarrier(outboundActivity.CarrierId);
                                            if (outboundCarrier != null)
                                            {
                                                if (!string.IsNullOrEmpty(outboundCarrier.DefaultOriginator))
                                                {
                                                    originator = m_Admin.GetOriginator(outboundCarrier.DefaultOriginator, outboundActivity.CarrierId);
                                                }
                                            }
                                        }
                                    }
                                    // An explicit originator in index 5 wins over every value
                                    // derived above, but only when the array has more than five
                                    // elements.
                                    if (destinationParts.Length > 5 && !string.IsNullOrEmpty(destinationParts[5]))
                                    {
                                        originator = destinationParts[5];
                                    }
                                    // As in the preview path, the formatted number feeds rule
                                    // matching only.
                                    destPart = HandleNumberFormat(destination, outboundActivity.CampaignId, location);
                                    rule = m_Admin.GetMatchingNumberingRule(location, originator, destPart, NumberingCallType.OutboundCR);
                                }
                                else if (agent != null)
                                {
                                    // Precedence for a plain agent call: default-carrier
                                    // originator, then the agent's caller identification, then the
                                    // explicit index 5 value; each later value overwrites the
                                    // earlier one.
                                    originator = string.IsNullOrEmpty(carrier.DefaultOriginator) ? null : m_Admin.GetOriginator(carrier.DefaultOriginator, "defaultcarrier++++++++++++++++++");
                                    if (!string.IsNullOrEmpty(agent.CallerIdentification))
                                    {
                                        originator = agent.CallerIdentification;
                                    }

                                    if (destinationParts.Length > 5 && !string.IsNullOrEmpty(destinationParts[5]))
                                    {
                                        originator = destinationParts[5];
                                    }

                                    rule = m_Admin.GetMatchingNumberingRule(location, originator, destPart, NumberingCallType.InboundCR);
                                }

                                // InboundCR
                                if (rule == null)
                                {
                                    // When no rule matched, the agent's own URI is reduced by
                                    // ExtractUserFromUriString and tried as the originator. This
                                    // fallback exists only in the non-preview branch.
                                    from = ExtractUserFromUriString(from);
                                    if (!string.IsNullOrEmpty(from))
                                    {
                                        rule = m_Admin.GetMatchingNumberingRule(location, from, destPart, NumberingCallType.InboundCR);
                                    }
                                }
                            }
                            // A matched rule that is not Allowed warns the agent and ends the
                            // request without dialing; no rule at all means the call proceeds.
                            if (rule != null)
                            {
                                if (!rule.Allowed)
                                {
                                    if (agent != null)
                                    {
                                        WarningDestinationNotAllowed(agent.Id);
                                    }
                                    return;
                                }
                            }
                            // A positive result from CheckBlackList for this contact and
                            // destination also ends the request, after warning the agent.
                            if (CheckBlackList(destinationParts[0], outboundActivity, destination, -1) > 0)
                            {
                                if (agent != null)
                                {
                                    WarningDestinationNotAllowed(agent.Id);
                                }
                                return;
                            }

                        }
                        // Reached for every request on this path that was not rejected above,
                        // including when location or URI were missing.
                        try
                        {
                            if (isCR)
                            {
                                // Repeats the id fill-in because the earlier attempt only runs
                                // when location and URI are known. A failure here is caught by the
                                // enclosing handler, which logs it and skips the dial.
                                if (string.IsNullOrEmpty(destinationParts[2]))
                                {
                                    var dd = m_DispatcherClient.GetItemData(DispatcherItemTypes.Contact, destinationParts[0], new string[] { "@@ActivityId", "@@CustomerId", "@@ContactListId" });
                                    destinationParts[2] = dd[0] as String;
                                     destinationParts[3] = dd[1] as String;
                                    destinationParts[4] = dd[2] as String;
                                }

                                // The activity's PluginId is passed to the dialer; a failing
                                // lookup leaves it null.
                                string pluginId = null;
                                if (!string.IsNullOrEmpty(destinationParts[2]))
                                {
                                    try
                                    {
                                        pluginId = m_Admin.GetActivity(destinationParts[2]).PluginId;
                                    }
                                    catch
                                    {
                                    }
                                }
                                // The preview dial always passes the contact id and the activity's
                                // plugin id, and passes false where the non-preview dials pass
                                // true.
                                DispatchDialerManualDial(destinationParts[0], destination, MediaType.Voice, null, itemId, null, destinationParts[2], destinationParts[3], destinationParts[4], false, location, false, pluginId, originator, false, false);
                            }
                            else
                            {
                                // Without an activity id the contact id is passed as null, so the
                                // dialer gets no contact to attach the call to.
                                if (string.IsNullOrEmpty(destinationParts[2]))
                                {
                                    DispatchDialerManualDial(null, destination, MediaType.Voice, null, itemId, null, destinationParts[2], destinationParts[3], destinationParts[4], true, location, false, string.Empty, originator, false, false);
                                }
                                else
                                {
                                    DispatchDialerManualDial(destinationParts[0], destination, MediaType.Voice, null, itemId, null, destinationParts[2], destinationParts[3], destinationParts[4], true, location, false, string.Empty, originator, false, false);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // Any dialing exception is only logged, so the dispatcher request ends
                            // quietly.
                            Monitoring.Log(e);
                        }
                    }
                    else
                    {
                        // lli names an existing conversation, so the request becomes a
                        // consultation from that conversation.
                        ICtiConversation conversation = m_Core.GetConversation(lli);
                        if (conversation != null)
                        {
                            // Looks up the requesting agent as a party of the conversation.
                            ICtiParty party = conversation.GetPartyByAddress(itemId);
                            if (party == null)
                            {
                                // The agent is not yet a party, so the full original request
                                // (item, itemId, triggerId, parameters) is stored on the
                                // conversation as PartyAddedEventPending, and OnDoRetrieve is
                                // asked to bring the contact back.
                                conversation.SetUserData(ConversationExtraData.PartyAddedEventPending, new object[] { item, itemId, triggerId, parameters });
                                OnDoRetrieve(item, itemId, string.Empty, destinationParts[0]);
                            }
                            else
                            {
                                if (party != null)
                                {
                                    // A consultation request that carries an activity id is
                                    // ignored.
                                    if (!string.IsNullOrEmpty(destinationParts[2]))
                                    {
                                        return;
                                    }

                                    // The destination is first tried as an activity id, then as
                                    // the voice inbound activity it maps to; a match makes the
                                    // consultation target an activity.
                                    IActivity activity = m_Admin.GetActivity(destination);
                                    if (activity == null)
                                    {
                                        activity = m_Admin.GetInboundActivity(destination, MediaType.Voice);
                                    }
                                    string param;
                                    if (activity != null)
                                    {
                                        // Builds the consult destination from the party's
                                        // location; it is marked as an agent party with
                                        // auto-answer off before the call request is raised.
                                        Destination dest = InterpretDestination("consult", party.Location, conversation, null);
                                        dest.Role = PartyRole.Agent;
                                        // Recording headers are added only when neither the
                                        // FlowDirection nor the DoNotRecord bit is set. With
                                        // DoNotRecord set, the AND is non-zero and the else branch
                                        // stores an empty "x-cr-rec" instead.
                                        if ((m_Admin.RecordingSettings.Mode & (DebugMode.FlowDirection | DebugMode.DoNotRecord)) == 0)
                                        {
                                            String recordId;
                                            // An activity that needs no recording still gets an
                                            // "x-cr-rec" header, but with an empty id.
                                            if (!m_Admin.RecordingNeeded(activity.Id))
                                            {
                                                recordId = String.Empty;
                                            }
                                            else
                                            {
                                                // Format "N" gives 32 hex digits without hyphens;
                                                // the same id goes into the conversation properties
                                                // and the SIP header.
                                                recordId = Guid.NewGuid().ToString("N");
                                            }

                                            conversation.Properties.Add("x-cr-rec", recordId);
                                            // Besides the agent header, the headers carry the
                                            // customer's short ANI, the record id, this server's
                                            // id, the activity id and the conversation source id.
                                            dest.RawValue = IncludeHeaders(dest.RawValue, m_Settings.AgentSpecialHeader, "x-cr-ani=" + conversation.Customer.ShortANI, "x-cr-rec=" + recordId, "x-cr-acc=" + m_Settings.ServerId, "x-cr-act=" + activity.Id, "x-cr-con=" + conversation.GetUserData(ConversationExtraData.ConversationSourceId));
                                        }
                                        else
                                        {
                                            dest.RawValue = IncludeHeaders(dest.RawValue, m_Settings.AgentSpecialHeader, "x-cr-ani=" + conversation.Customer.ShortANI, "x-cr-acc=" + m_Settings.ServerId, "x-cr-act=" + activity.Id, "x-cr-con=" + conversation.GetUserData(ConversationExtraData.ConversationSourceId));
                                            conversation.Properties.Add("x-cr-rec", string.Empty);
                                        }
                                        dest.AutoAnswer = false;
                                        EvtMakeCallRequested(conversation, party, dest);
                                    }
                                    else
                                    {
                                        // The destination is tried as a queue short code before
                                        // being tried as a queue id.
                                        Queue queue = m_Admin.GetQueueByShortCode(destination);
                                        if (queue == null)
                                        {
                                            queue = m_Admin.GetQueue(destination);
                                        }
                                        if (queue != null)
                                        {
                                            // Puts the current call on hold, then creates a new
                                            // contact item with a fresh id. The id is stored as
                                            // ConsultationConversationId so the consultation can
                                            // be found from the original conversation.
                                            OnDoHold(DispatcherItemTypes.Agent, itemId, null, conversation.GetUserData(ConversationExtraData.ConversationSourceId) as string);
                                            string internalConversationId = StatPhoneGetContactId();
                                            conversation.SetUserData(ConversationExtraData.ConsultationConversationId, internalConversationId);
                                            m_DispatcherClient.AddItem(DispatcherItemTypes.Contact, internalConversationId);
                                            // The new contact carries the target queue, voice
                                            // media, the original lli, the requesting agent and
                                            // the connection timeout, so the dispatcher can route
                                            // it back to this conversation.
                                            m_DispatcherClient.SetItemData(DispatcherItemTypes.Contact, internalConversationId, new string[] { "@@Queue", "@@Media", "@@LowerLevelInfo", "@@ConsultationRequestor", "@@AgentConnectionTimeout" }, new object[] { queue.Id, MediaType.Voice, lli, itemId, m_Settings.AgentConnectionTimeout });

                                             // Enqueueing happens only after the item data is set,
                                             // because the dispatcher routes on those values.
                                             m_DispatcherClient.TriggerItem(DispatcherItemTypes.Contact, internalConversationId, "@@Enqueue", null);
                                            string rec = string.Empty;
                                            try
                                            {
                                                // The indexer throws when no "x-cr-rec" was stored;
                                                // the catch leaves rec empty.
                                                rec = conversation.Properties["x-cr-rec"];
                                            }
                                            catch
                                            {
                                            }

                                            try
                                            {
                                                // Reporting the consultation start is done on a
                                                // best-effort basis; failures never cancel the
                                                // enqueued consultation.
                                                StatTempConsultStarted(conversation.GetUserData(ConversationExtraData.ConversationSourceId) as String, queue.Id, conversation.Agent.Address, rec, true);

                                            }
                                            catch
                                            {
                                            }
                                        }
                                        else
                                        {
                                            // The destination is tried as an agent account, then
                                            // as an agent id; no match means an external number.
                                            Agent agent = m_Admin.GetAgentByAccount(destination);
                                            if (agent == null)
                                            {
                                                agent = m_Admin.GetAgent(destination);
                                            }

                                            if (agent == null)
                                            {
                                                // The originator comes from GetCallerIdentification
                                                // for this party, using the activity stored as
                                                // ConsultationRequestedActivity. The index 5 value
                                                // is passed in only when present.
                                                originator = GetCallerIdentification(m_Core.UriByAssociationId(party.Address), party.Address, true, conversation.GetUserData(ConversationExtraData.ConsultationRequestedActivity) as IActivity, destinationParts.Length > 5 && !string.IsNullOrEmpty(destinationParts[5])?destinationParts[5] : null);
                                                Agent agent2 = m_Admin.GetAgent(itemId);
                                                // Rule matching needs the party's location; without
                                                // one, rule stays null and no rule restriction or
                                                // replacement applies.
                                                if (!string.IsNullOrEmpty(party.Location))
                                                {
                                                    rule = m_Admin.GetMatchingNumberingRule(party.Location, originator, destination, NumberingCallType.InboundCR);
                                                }
                                                if (rule != null)
                                                {
                                                    if (!rule.Allowed)
                                                    {
                                                        if (agent2 != null)
                                                        {
                                                            WarningDestinationNotAllowed(agent2.Id);
                                                        }
                                                        return;
                                                    }
                                                    // The rule may rewrite the destination and the
                                                    // originator before the blacklist check and the
                                                    // dial.
                                                    if (!string.IsNullOrEmpty(rule.DestinationReplace))
                                                    {
                                                        destination = rule.ApplyDestinationReplacement(destination);
                                                    }
                                                    if (!string.IsNullOrEmpty(rule.SourceReplace))
                                                    {
                                                        originator = rule.ApplySourceReplacement(originator);
                                                    }
                                                }
                                                // The blacklist is checked against the already
                                                // rewritten destination, with no activity.
                                                if (CheckBlackList(destinationParts[0], null, destination, -1) > 0)
                                                {
                                                    if (agent2 != null)
                                                    {
                                                        WarningDestinationNotAllowed(agent2.Id);
                                                    }
                                                    return;
                                                }
                                                // Re-run on the rewritten destination, so a
                                                // replacement that yields an agent account or id
                                                // turns the call into an internal agent
                                                // consultation.
                                                agent = m_Admin.GetAgentByAccount(destination);
                                                if (agent == null)
                                                {
                                                    agent = m_Admin.GetAgent(destination);
                                                }
                                            }

                                            param = string.Empty;
                                            if (agent != null)
                                            {
                                                OnDoHold(DispatcherItemTypes.Agent, itemId, null, conversation.GetUserData(ConversationExtraData.ConversationSourceId) as string);
                                                string internalConversationId = StatPhoneGetContactId();
                                                conversation.SetUserData(ConversationExtraData.ConsultationConversationId, internalConversationId);
                                                m_DispatcherClient.AddItem(DispatcherItemTypes.Contact, internalConversationId);
                                                // Same consultation setup as for a queue, but
                                                // "@@Queue" holds the agent id, which targets that
                                                // agent directly.
                                                m_DispatcherClient.SetItemData(DispatcherItemTypes.Contact, internalConversationId, new string[] { "@@Queue", "@@Media", "@@LowerLevelInfo", "@@ConsultationRequestor", "@@AgentConnectionTimeout" }, new object[] { agent.Id, MediaType.Voice, lli, itemId, m_Settings.AgentConnectionTimeout });
                                                m_DispatcherClient.TriggerItem(DispatcherItemTypes.Contact, internalConversationId, "@@Enqueue", null);
                                                string rec = string.Empty;
                                                try
                                                {
                                                    rec = conversation.Properties["x-cr-rec"];
                                                }
                                                catch
                                                {
                                                }

                                                try
                                                {
                                                    StatTempConsultStarted(conversation.GetUserData(ConversationExtraData.ConversationSourceId) as String, agent.Id, conversation.Agent.Address, rec, true);
                                                }
                                                catch
                                                {
                                                }
                                            }
                                            else
                                            {
                                                // External consultation: the rule's
                                                // CarrierSelection, when set, picks the carrier;
                                                // otherwise the default carrier is used.
                                                bool personalCarrierUsed = false;
                                                if (rule != null && !string.IsNullOrEmpty(rule.CarrierSelection))
                                                {
                                                    Destination d = null;
                                                    string unmananged = null;
                                                    string prov = rule.CarrierSelection;

                                                    // When the selected carrier is unknown, prov keeps
                                                    // the raw CarrierSelection value and no prefix is
                                                    // added.
                                                    Carrier carrier2 = m_Admin.GetCarrier(rule.CarrierSelection);
                                                    if (carrier2 != null)
                                                    {
                                                        if (!string.IsNullOrEmpty(carrier2.Prefix))
                                                        {
                                                            // The carrier prefix is prepended: prefix "9" and
                                                            // destination "0612" give "90612".
                                                            destination = carrier2.Prefix + destination;
                                                        }
                                                        prov = carrier2.Code;
                                                    }

                                                    d = InterpretDestination(destination, party.Location, rule.CarrierSelection);
                                                    unmananged = d.RawValue;
                                                    // When a provider is known and the destination needs
                                                    // a carrier, an "x-cr-prov" header naming it is
                                                    // added to the raw destination.
                                                    if (!string.IsNullOrEmpty(prov) && (d == null || d.CarrierNeeded))
                                                    {
                                                        destination = IncludeHeaders(unmananged, "x-cr-prov=" + prov);
                                                        // When HandleExtendedCarrierSettings returns true,
                                                        // the carrier is stored as ConversationCarrierAPI on
                                                        // the conversation.
                                                        if (HandleExtendedCarrierSettings(m_Admin, null, carrier2, ref destination))
                                                        {
                                                            conversation.SetUserData(ConversationExtraData.ConversationCarrierAPI, carrier2);
                                                        }
                                                        personalCarrierUsed = true;
                                                    }
                                                    else
                                                    {
                                                        // Without a provider header, the carrier counts as
                                                        // used only when HandleExtendedCarrierSettings
                                                        // accepts the raw destination, which then replaces
                                                        // the destination.
                                                        if (HandleExtendedCarrierSettings(m_Admin, null, carrier2, ref unmananged))
                                                        {
                                                            destination = unmananged;
                                                            personalCarrierUsed = true;
                                                            conversation.SetUserData(ConversationExtraData.ConversationCarrierAPI, carrier2);
                                                        }
                                                    }
                                                }
                                                if (!personalCarrierUsed)
                                                {
                                                    // The default-carrier fallback applies its prefix
                                                    // and adds its code as "x-cr-prov" when a carrier is
                                                    // needed.
                                                    Carrier CarrierForDestination = m_Admin.GetCarrier("defaultcarrier++++++++++++++++++");
                                                    if (CarrierForDestination != null && !string.IsNullOrEmpty(CarrierForDestination.Prefix))
                                                    {
                                                        destination = CarrierForDestination.Prefix + destination;
                                                    }
                                                    Destination dest = InterpretDestination(destination, party.Location, "defaultcarrier++++++++++++++++++");
                                                    string unmanaged = dest.RawValue;
                                                    if (dest == null || dest.CarrierNeeded)
                                                    {
                                                        destination = IncludeHeaders(unmanaged, "x-cr-prov=" + m_Admin.GetCarrier("defaultcarrier++++++++++++++++++").Code);
                                                    }
                                                }
                                                param = destination;
                                                // An external consultation always gets a fresh
                                                // record id, whatever the recording settings.
                                                conversation.Properties.Add("x-cr-rec", Guid.NewGuid().ToString("N"));

                                                // Dest ready to used 
                                                Destination destination2 = InterpretDestination(param, party.Location, conversation, null);
                                                destination2.Role = PartyRole.Agent;
                                                // Only the agent special header is added here, with
                                                // none of the "x-cr-*" values used for activity
                                                // consultations.
                                                destination2.RawValue = IncludeHeaders(destination2.RawValue, m_Settings.AgentSpecialHeader);

                                                destination2.AutoAnswer = false;
                                                if (agent != null && m_Settings.ConsultationModelIsFull)
                                                {
                                                    destination2.Address = agent.Id;
                                                }
                                                // OutboundOriginatorPattern is a format string whose
                                                // {0} receives the originator: a pattern
                                                // "x-orig={0}" with originator "123" adds
                                                // "x-orig=123".
                                                if (!string.IsNullOrEmpty(m_Settings.OutboundOriginatorPattern))
                                                {
                                                    destination2.RawValue = IncludeHeaders(destination2.RawValue, string.Format(m_Settings.OutboundOriginatorPattern, originator));
                                                }
                                                EvtMakeCallRequested(conversation, party, destination2);
                                            }
                                        }
                                    }

                                }
                            }
                        }
                        else if (destination.StartsWith("*"))
                        {
                            // "*" alone plays the last recording for the contact. "*X;Y" calls
                            // ListenRecording with "X" and "Y", and "*X" calls it with a null
                            // direction. Three or more parts do nothing.
                            if (destination.Equals("*"))
                            {
                                ListenLastConversationRecording(itemId, destinationParts[0]);
                            }
                            else
                            {
                                string[] destAndDir = destination.Substring(1).Split(new char[] { ';' });
                                if (destAndDir.Length == 2)
                                {
                                    ListenRecording(itemId, destAndDir[0], destAndDir[1]);
                                }
                                else
                                {
                                    if (destAndDir.Length == 1)
                                    {
                                        // Dir is missing
                                        ListenRecording(itemId, destAndDir[0], null);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Manual dial
                            try
                            {
                                // Manual dial for a vanished conversation, using the same location
                                // and URI gating as the first path.
                                string location = null;
                                m_LocationAgentLookup.TryGetValue(itemId, out location);

                                string from = m_Core.UriByAssociationId(itemId);
                                Monitoring.Log(string.Format("Location:{0} From:{1}", location, from), "TortaVik");
                                Agent agent = null;
                                OutboundActivity outboundActivity = null;

                                if (!string.IsNullOrEmpty(location) && !string.IsNullOrEmpty(from))
                                {
                                    agent = m_Admin.GetAgent(itemId);

                                    if (!string.IsNullOrEmpty(destinationParts[2]))
                                    {
                                        outboundActivity = m_Admin.GetActivity(destinationParts[2]) as OutboundActivity;
                                    }

                                    string destPart = destination;
                                    if (outboundActivity != null)
                                    {
                                        // The formatted number feeds rule matching only; the dial
                                        // uses the raw destination.
                                        destPart = HandleNumberFormat(destination, outboundActivity.CampaignId, location);
                                    }


                                    if (agent != null)
                                    {
                                        // Here the originator comes only from the activity
                                        // carrier's default originator, then the default
                                        // carrier's. Neither the agent's caller identification nor
                                        // the index 5 value is used.
                                        if (outboundActivity != null)
                                        {
                                            Carrier outboundCarrier = m_Admin.GetCarrier(outboundActivity.CarrierId);
                                            if (outboundCarrier != null)
                                            {
                                                originator = string.IsNullOrEmpty(outboundCarrier.DefaultOriginator) ? null : m_Admin.GetOriginator(outboundCarrier.DefaultOriginator, outboundActivity.CarrierId);
                                            }
                                        }
                                        if (string.IsNullOrEmpty(originator))
                                        {
                                            originator = string.IsNullOrEmpty(carrier.DefaultOriginator) ? null : m_Admin.GetOriginator(carrier.DefaultOriginator, "defaultcarrier++++++++++++++++++");
                                        }


                                        // Always matched as InboundCR, even when an outbound
                                        // activity was found.
                                        rule = m_Admin.GetMatchingNumberingRule(location, originator, destPart, NumberingCallType.InboundCR);
                                    }
                                    // Same URI user-part fallback as in the non-preview path.
                                    if (rule == null)
                                    {
                                        from = ExtractUserFromUriString(from);
                                        if (!string.IsNullOrEmpty(from))
                                        {
                                            rule = m_Admin.GetMatchingNumberingRule(location, from, destPart, NumberingCallType.InboundCR);
                                        }
                                    }
                                    if (rule != null)
                                    {
                                        if (!rule.Allowed)
                                        {
                                            if (agent != null)
                                            {
                                                WarningDestinationNotAllowed(agent.Id);
                                            }
                                            return;
                                        }
                                    }

                                }
                                // Runs even when location or URI were missing, in which case agent
                                // is null and the request ends without a warning.
                                if (CheckBlackList(destinationParts[0], outboundActivity, destination, -1) > 0)
                                {
                                    if (agent != null)
                                    {
                                        WarningDestinationNotAllowed(agent.Id);
                                    }
                                    return;
                                }

                                if (string.IsNullOrEmpty(destinationParts[2]))
                                {
                                    // This dial passes true where the dials in the first path pass
                                    // false, and passes a null plugin id.
                                    DispatchDialerManualDial(null, destination, MediaType.Voice, null, itemId, null, destinationParts[2], destinationParts[3], destinationParts[4], true, location, true, null, originator, false, false);
                                }
                                else
                                {
                                    DispatchDialerManualDial(destinationParts[0], destination, MediaType.Voice, null, itemId, null, destinationParts[2], destinationParts[3], destinationParts[4], true, location, true, null, originator, false, false);
                                }

                            }
                            catch (Exception e)
                            {
                                // Failures anywhere in this path, including the rule and blacklist
                                // lookups, are only logged.
                                Monitoring.Log(e);
                            }

                        }
                    }
                }
            }
        }


        /// <summary>
        /// Personal voice call: applies the same default-carrier originator, caller identification
        /// and InboundCR rule check as an agent manual dial, then passes the call to
        /// DispatchDialerVoicePersonalDial.
        /// </summary>
        private void OnDoVoicePersonalCall(string agentId, string destination, string originator)
        {
            // Supplies the default originator used for rule matching when the agent is known.
            Carrier carrier = m_Admin.GetCarrier("defaultcarrier++++++++++++++++++");

            if (destination != null)
            {
                destination = destination.Trim().Replace(" ", string.Empty);
            }

            // Logs the originator as received, before it may be replaced below.
            Monitoring.Log(string.Format("OnDoVoicePersonalCall {0} {1} {2}", agentId, destination, originator), "DispatcherEvt");

            NumberingRule rule = null;
            string location = null;
            m_LocationAgentLookup.TryGetValue(agentId, out location);

            string from = m_Core.UriByAssociationId(agentId);
            Monitoring.Log(string.Format("Location:{0} From:{1}", location, from), "TortaVik");


            // The rule check runs only when the agent has both a location and a URI; otherwise the
            // call is dialed without it.
            if (!string.IsNullOrEmpty(location) && !string.IsNullOrEmpty(from))
            {
                Agent agent = m_Admin.GetAgent(agentId);
                if (agent != null)
                {
                    // For a known agent, the passed-in originator is replaced by the default
                    // carrier's originator, or by the agent's caller identification when one is
                    // set, and this value is also what gets dialed.
                    originator = string.IsNullOrEmpty(carrier.DefaultOriginator) ? null : m_Admin.GetOriginator(carrier.DefaultOriginator, "defaultcarrier++++++++++++++++++");

                    if (!string.IsNullOrEmpty(agent.CallerIdentification))
                    {
                        originator = agent.CallerIdentification;
                    }

                    // For an unknown agent, rule stays null here and only the URI fallback below
                    // can match.
                    rule = m_Admin.GetMatchingNumberingRule(location, originator, destination, NumberingCallType.InboundCR);
                }
                if (rule == null)
                {
                    // The user part of the agent's URI becomes the originator for a second
                    // InboundCR match.
                    from = ExtractUserFromUriString(from);
                    if (!string.IsNullOrEmpty(from))
                    {
                        rule = m_Admin.GetMatchingNumberingRule(location, from, destination, NumberingCallType.InboundCR);
                    }
                }
                if (rule != null)
                {
                    // A denying rule warns the agent, when known, and drops the call.
                    if (!rule.Allowed)
                    {
                        if (agent != null)
                        {
                            WarningDestinationNotAllowed(agent.Id);
                        }
                        return;
                    }
                }
            }
            try
            {
                // Dialing errors are logged and not rethrown.
                DispatchDialerVoicePersonalDial(agentId, destination, originator, location);

            }
            catch (Exception e)
            {
                Monitoring.Log(e);
            }
        }
    }
}
