using System;
using System.Collections.Generic;
using System.Diagnostics;

using ZalriRex.Admin;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Dispatcher;
using ZalriRex.Tools;
using ZalriRex.Tools.Collections;

using Renci.SshNet;

namespace ZalriRex.ApplicationServer
{
    public partial class TortaVik : ICtiController
    {
        #region InternalFunctionality

        /// <summary>
        /// Attempt to perform transfer to specified address
        /// If the destination is a CallRouter entity, the conversation should be successfully forwarded to it.
        /// preferred entities are: InboundActivity, Agent, Queue
        ///                         IVR squence
        ///                         IPOI
        ///                         no known entity, if 
        /// </summary>
        /// <param name="conversation">The conversation that contains the agent requesting the transfer and the caller. Conversation may be on hold, or in other conference situation</param>
        /// <param name="requestor">The agent initiating the transfer</param>
        /// <param name="destination">The destination address, could be an agent, queue, IVR, complex transfer spec or a number that is not a member of call router</param>
        /// <param name="agentRequest">Parameter to tell if the transfer is requested by an agent or not</param>
        /// <returns>true when the transfer was initiated (not neccessarily completed). false when the transfer to an internal destination was not performed or the destination is not allowed</returns>
        internal bool TransferRequested(ICtiConversation conversation, ICtiParty requestor, string destination, bool agentRequest)
        {
            bool retVal = false;

            Monitoring.Log(string.Format("Transfer requested to {0} in conversation {1}", destination, conversation.Id), "TortaVik");

            // Removed on every transfer request, including ones rejected below.
            conversation.Properties.Remove("x-cr-rec");

            //get dispatcher data for contact id, the iEvtsLink will add this information to the cticonversation however
            //is must be queried for explicitly in other places like skillcontroller etc.
            string contactId = conversation.GetUserData(ConversationExtraData.ContactId) as string;
            Destination requestedDestination = null;
            // Recorded before any check, so it is set even when the request is rejected or returns
            // early.
            conversation.SetUserData(ConversationExtraData.AgentRequestedTransfer, agentRequest);

            if (requestor != null && destination != null)
            {
                NumberingRule rule = null;
                //these may be null if the requestor is a routing point
                Agent requestorAgent = m_Admin.GetAgent(requestor.Address);
                // The forward start statistic is written before the destination is resolved, so
                // rejected forwards also produce one.
                StatTempForwardStart(contactId, destination, requestor.Address);

                // this is either an attempt to go to a thing in CallRouter
                Agent toAgent = m_Admin.GetAgentByAccount(destination);
                // Agents are matched by account first, then by id. Queues are matched by short
                // code first, then by id. An activity that is not inbound gives null from the cast
                // below.
                if (toAgent == null)
                {
                    toAgent = m_Admin.GetAgent(destination);
                }

                Queue toQueue = m_Admin.GetQueueByShortCode(destination);
                if (toQueue == null)
                {
                    toQueue = m_Admin.GetQueue(destination);
                }

                InboundActivity toInboundActivity =
                    m_Admin.GetInboundActivity(destination, MediaType.Voice, null);
                if (toInboundActivity == null)
                {
                    toInboundActivity = m_Admin.GetActivity(destination) as InboundActivity;
                }

                if (toAgent == null && toQueue == null && toInboundActivity == null)
                {
                    //we didnt find a thing in CallRouter, lets see if it is a thing on the PBX by applying numbering
                    if (!string.IsNullOrEmpty(requestor.Location))
                    {
                        if (requestorAgent != null)
                        {
                            rule =
                                m_Admin.GetMatchingNumberingRule(requestor.Location, requestorAgent.Account, destination,
                                                                 NumberingCallType.Forward);
                        }

                        // The rule for the agent's account wins. The requestor's ShortDNIS is
                        // tried only when no agent rule matched. Without a location no rule is
                        // applied at all.
                        if (rule == null)
                        {
                            rule =
                                m_Admin.GetMatchingNumberingRule(requestor.Location, requestor.ShortDNIS, destination,
                                                                 NumberingCallType.Forward);
                        }
                    }

                    if (rule != null)
                    {
                        // A disallowed rule rejects the forward before the blacklist is checked.
                        // The warning is only sent when the requestor is a known agent, since a
                        // routing point has none.
                        if (!rule.Allowed)
                        {
                            if(requestorAgent != null)
                            {
                                WarningDestinationNotAllowed(requestorAgent.Id);
                            }
                            return false;
                        }

                        if (!string.IsNullOrEmpty(rule.DestinationReplace))
                        {
                            destination = rule.ApplyDestinationReplacement(destination);
                        }
                    }

                    // CheckBlackList returns 0 if everything is fine, -1 if black list is not active and
                    // over 0 if the destination is not allowed

                    if (CheckBlackList(contactId, null, destination, -1) > 0)
                    {
                        if(requestorAgent != null)
                        {
                        WarningDestinationNotAllowed(requestorAgent.Id);
                        }
                        return false;
                    }


                    //ok we found something CallRouter knows how to route

                    toAgent = m_Admin.GetAgentByAccount(destination);
                    // These lookups repeat the ones above on the destination after numbering
                    // replacement, so a rule can rewrite an outside number into the name of an
                    // agent, queue or inbound activity, which is then routed internally.
                    if (toAgent == null)
                    {
                        toAgent = m_Admin.GetAgent(destination);
                    }

                    toQueue = m_Admin.GetQueueByShortCode(destination);
                    if (toQueue == null)
                    {
                        toQueue = m_Admin.GetQueue(destination);
                    }

                    toInboundActivity = m_Admin.GetInboundActivity(destination, MediaType.Voice, null);
                    if (toInboundActivity == null)
                    {
                        toInboundActivity = m_Admin.GetActivity(destination) as InboundActivity;
                    }
                }

                try
                {
                    #region Agent Destination
                    // Precedence when several entities match the same destination: agent, then
                    // queue, then inbound activity, then SIP mapping, then external forward.
                    if (toAgent != null)
                    {
                        // A conversation already queued by a numbering rule is not forwarded
                        // again. retVal is still false here, so the request reports that nothing
                        // was done.
                        if (conversation.GetUserData(ConversationExtraData.QueuedByNumberingRule) != null)
                        {
                            //avoid second forward for ex. ivm ship is queued and transferred
                            return retVal;
                        }

                        // Overflow data for agent queues is added only when the setting is
                        // positive. The requesting agent is kept as the origin of the overflow.
                        if (m_Settings.AgentQueuesMaxWaitOverflow > 0)
                        {
                            conversation.SetUserData(ConversationExtraData.OvfOrgCallingAgent, requestor.Address);
                            conversation.Properties.Add("@@MaxWaitOverflow", m_Settings.AgentQueuesMaxWaitOverflow.ToString());
                        }

                        //this is going to a queue without a wait state, short cut the protocol here
                        conversation.Properties.Add("CRIVRqueue", toAgent.Id);
                        conversation.SetUserData(ConversationExtraData.TransferQueue, toAgent.Id);

                        // An agent destination goes through the generic wait resource. The agent
                        // id placed in CRIVRqueue is what directs the queued call to that agent.
                        requestedDestination = VerifyDestination(conversation, new Destination(conversation.GetResourceUri(ResourceRole.Wait), PartyRole.PstnEndpoint, string.Empty));

                        conversation.SetUserData(ConversationExtraData.TransferDestinationId, toAgent.Id);
                        Monitoring.Log(string.Format("Adding InternalTransfer {0}", toAgent.Id), "TortaVik");

                        //to send mediatype also, and also we should send TransferQueue changes too as CrSkillController will make further "smart checks"
                        //on queue settings...
                        EnsureQueueSettingsDefined(conversation, conversation.GetUserData(ConversationExtraData.Activity) as IActivity);

                        retVal = InternalEvtTransferRequested(conversation, requestor, requestedDestination);

                        string conId = m_DispatcherClient.GetItemData(DispatcherItemTypes.ContactItem, contactId, "@@LowerLevelInfo") as string;
                        Monitoring.Log(string.Format("Got conversationId {0}", conId), "TortaVik");

                        /* Force reset of languages and skills as the wait resource store most recent skills and languages deleting instead possibly valid ones there */
                        if (m_Settings.ResetSkillsOnQueueForward)
                        {
                            // The key is removed and re-added empty so the enqueue below sends no
                            // skills, not the ones left by the wait resource.
                            conversation.Properties.Remove("CRIVRskills");
                            conversation.Properties.Add("CRIVRskills", string.Empty);
                        }
                        if (m_Settings.ResetLanguagesOnQueueForward)
                        {
                            conversation.Properties.Remove("CRIVRlan");
                            conversation.Properties.Add("CRIVRlan", string.Empty);
                        }

                        DispatchACDContactEnqueue(contactId, conId, conversation.Properties.ToNameValueCollection());

                        return retVal;
                    }
                    #endregion //Agent Destination

                    #region Queue Destination
                    if (toQueue != null)
                    {
                        if (conversation.GetUserData(ConversationExtraData.QueuedByNumberingRule) != null)
                        {
                            //avoid second forward for ex. ivm ship is queued and transferred
                            return retVal;
                        }

                        conversation.Properties.Add("CRIVRqueue", toQueue.Id);
                        conversation.SetUserData(ConversationExtraData.TransferQueue, toQueue.Id);
                        // A queue without its own wait resource uses the conversation's default
                        // wait resource.
                        if (!string.IsNullOrEmpty(toQueue.WaitResource))
                        {
                            // not the default queue
                            requestedDestination = VerifyDestination(conversation, new Destination(toQueue.WaitResource, PartyRole.PstnEndpoint, string.Empty));
                        }
                        else
                        {
                            // the default queue, no sequence attached
                            requestedDestination = VerifyDestination(conversation, new Destination(conversation.GetResourceUri(ResourceRole.Wait), PartyRole.PstnEndpoint, string.Empty));
                        }

                        conversation.SetUserData(ConversationExtraData.TransferDestinationId, toQueue.Id);
                        Monitoring.Log(string.Format("Adding InternalTransfer {0}", toQueue.Id), "TortaVik");

                        EnsureQueueSettingsDefined(conversation, conversation.GetUserData(ConversationExtraData.Activity) as IActivity);

                        retVal = InternalEvtTransferRequested(conversation, requestor, requestedDestination);

                        string conId = m_DispatcherClient.GetItemData(DispatcherItemTypes.ContactItem, contactId, "@@LowerLevelInfo") as string;
                        Monitoring.Log(string.Format("Got conversationId {0}", conId), "TortaVik");

                        /* Force reset of languages and skills as the wait resource store most recent skills and languages deleting instead possibly valid ones there */
                        if (m_Settings.ResetSkillsOnQueueForward)
                        {
                            conversation.Properties.Remove("CRIVRskills");
                            conversation.Properties.Add("CRIVRskills", string.Empty);
                        }
                        if (m_Settings.ResetLanguagesOnQueueForward)
                        {
                            conversation.Properties.Remove("CRIVRlan");
                            conversation.Properties.Add("CRIVRlan", string.Empty);
                        }

                        Monitoring.Log(string.Format("Checking overflow on contact {0}, conversation {1}", contactId, conId), "TortaVik");

                        /* Reset possibly existing overflow settings */
                        // Remove enqueued overflow timer event
                        try
                        {
                            // Only one overflow check may be pending per contact: the timer keyed
                            // "Ovf" plus contact id is removed before being re-armed below with
                            // the same key. Errors from the removal are ignored so a missing timer
                            // does not abort the forward.
                            AsyncExecutionTimer.Global.Remove(string.Format("Ovf{0}", contactId));
                        }
                        catch
                        {
                        }

                        // conv is looked up from the id the dispatcher reported after the transfer
                        // and can be a different object from conversation, so the skill and
                        // language resets are applied to both.
                        ICtiConversation conv = m_Core.GetConversation(conId);

                        /* Force reset of languages and skills as the wait resource store most recent skills and languages deleting instead possibly valid ones there */
                        if (m_Settings.ResetSkillsOnQueueForward)
                        {
                            conv.Properties.Remove("CRIVRskills");
                            conv.Properties.Add("CRIVRskills", string.Empty);
                        }
                        if (m_Settings.ResetLanguagesOnQueueForward)
                        {
                            conv.Properties.Remove("CRIVRlan");
                            conv.Properties.Add("CRIVRlan", string.Empty);
                        }

                        conv.SetUserData(ConversationExtraData.ConnectedToCsr, true);
                        ResetOverflowConditions(conv, toQueue.Id);

                        // Re-arms the overflow check to run VerifyOverflow on conv after 10000 ms,
                        // i.e. 10 seconds. The key format must match the removal above.
                        AsyncExecutionTimer.Global.Add(string.Format("Ovf{0}", contactId), conv, 10000, VerifyOverflow);

                        // Only the queue path passes true as the last argument, and it sends the
                        // properties of conv rather than of conversation.
                        DispatchACDContactEnqueue(contactId, conId, conv.Properties.ToNameValueCollection(), true);

                        return retVal;
                    }
                    #endregion //Queue Destination

                    #region Activity Destination
                    if (toInboundActivity != null)
                    {
                        conversation.SetUserData(ConversationExtraData.ActivityDestinationId, toInboundActivity.Id);

                        // The activity id is stored before the clear so it is already on the
                        // conversation when the clear with code 409 is handled. No transfer is
                        // made here.
                        conversation.Clear(conversation.Agent, 409);
                        return true;
                    }
                    #endregion //Activity Destination

                    #region SIP Destination Mapping
                    // Maps a plain destination to a SIP address to find an agent by association
                    // id. For example, "1234" with DefaultDoNewCallSuffix "hostA;hostB" becomes
                    // "sip:1234@hostA", and "1234@hostA" becomes "sip:1234@hostA".
                    if (m_Settings.MapExtToAgtForBlind)
                    {
                        // map = "53500005"    <=>  "sip:53500005@127.0.0.1"   <=>  Agent.Account = "53500005
                        string map = null;
                        // DSF1108902 - only map target if an AOR Assoc Id does not already exist for the destination
                        if (destination.Contains("@"))
                        {
                            // But do let it take precedence if it starts with "sip:"
                            if (!destination.StartsWith("sip:"))
                            {
                                map = "sip:" + destination;
                            }
                            else
                            {
                                // formatted correctly to find the AOR
                                map = destination;
                            }
                        }
                        else
                        {
                            // We don't know where the endpoint is so have to make a balanced guess.
                            // Since there may be multiple values, just use the first one.
                            string dest = m_Settings.DefaultDoNewCallSuffix;
                            string [] lAddr =
                              dest.Split (new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                            if (lAddr.Length > 0)
                            {
                                dest = lAddr[0];
                            }
                            map = "sip:" + destination + "@" + dest;
                        }
                        // end DSF1108902
                        string newdest = m_Core.GetAssociationId(map);

                        if (!string.IsNullOrEmpty(newdest))
                        {
                            toAgent = m_Admin.GetAgent(newdest);

                            if (toAgent != null)
                            {
                                //this is going to a queue without a wait state, short cut the protocol here
                                conversation.Properties.Add("CRIVRqueue", toAgent.Id);
                                conversation.SetUserData(ConversationExtraData.TransferQueue, toAgent.Id);

                                requestedDestination =
                                    VerifyDestination(conversation, new Destination(conversation.GetResourceUri(ResourceRole.Wait), PartyRole.PstnEndpoint, string.Empty));

                                conversation.SetUserData(ConversationExtraData.TransferDestinationId, toAgent.Id);
                                Monitoring.Log(string.Format("Adding InternalTransfer {0}", toAgent.Id), "TortaVik");

                                retVal = InternalEvtTransferRequested(conversation, requestor, requestedDestination);

                                string conId = m_DispatcherClient.GetItemData(DispatcherItemTypes.ContactItem, contactId, "@@LowerLevelInfo") as string;
                                Monitoring.Log(string.Format("Got conversationId {0}", conId), "TortaVik");

                                /* Force reset of languages and skills as the wait resource store most recent skills and languages deleting instead possibly valid ones there */
                                if (m_Settings.ResetSkillsOnQueueForward)
                                {
                                    conversation.Properties.Remove("CRIVRskills");
                                }
                                if (m_Settings.ResetLanguagesOnQueueForward)
                                {
                                    conversation.Properties.Remove("CRIVRlan");
                                }

                                DispatchACDContactEnqueue(contactId, conId, conversation.Properties.ToNameValueCollection());

                                return retVal;
                            }
                        }
                    }
                    #endregion //Sip Address Mapping Destination
                }
                catch (Exception ex)
                {
                    // Any exception while routing internally is only logged, and the request then
                    // falls through to the external forward below.
                    Monitoring.Log(ex, "TortaVik");
                }

                //it doesnt matter what it was going to we are now going to forward it with the Core to a PSTN number
                //set the defaults Prefix and Provider code from the Admin settings
                Carrier carrierNeeded = null;
                // The default carrier is fetched up front because it serves both as the fallback
                // carrier and for the provider header added late in the method.
                Carrier defaultCarrier = m_Admin.GetCarrier("defaultcarrier++++++++++++++++++");
                string badge = GetCallerIdentification(m_Core.UriByAssociationId(requestor.Address), requestor.Address, true,
                                                       conversation.GetUserData(ConversationExtraData.Activity) as IActivity, null);
                bool carrierLookup = false;

                if (rule != null)
                {
                    //we have a rule, make the applications
                    if (!string.IsNullOrEmpty(rule.SourceReplace))
                    {
                        badge = rule.ApplySourceReplacement(badge);
                    }

                    if (!string.IsNullOrEmpty(rule.CarrierSelection))
                    {
                        Destination destination2 = null;
                        string dest2 = null;
                        // If no carrier is configured under the rule's selection, the selection
                        // text itself is used as the provider code. If one is found, its code and
                        // prefix are used instead, e.g. prefix "010" and destination "5551234"
                        // give "0105551234".
                        string code = rule.CarrierSelection;
                        Admin.Carrier carrier = m_Admin.GetCarrier(rule.CarrierSelection);
                        if (carrier != null)
                        {
                            //we found a carrier for the selection of the rule
                            if (!string.IsNullOrEmpty(carrier.Prefix))
                            {
                                destination = carrier.Prefix + destination;
                            }
                            
                            code = carrier.Code;
                            carrierNeeded = carrier;
                        }

                        //create a distination from the original destination
                        destination2 = InterpretDestination(destination, requestor.Location, rule.CarrierSelection);
                        //reinit the destination for further processing
                        dest2 = destination2.RawValue;

                        //now we know if we need the carrier code or not, if so replace the destination with possibly new destination
                        //that includes the correct carrier selection
                        if (!string.IsNullOrEmpty(code) && (destination2 == null || destination2.CarrierNeeded))
                        {
                            destination = IncludeHeaders(dest2, new string[] { "x-cr-prov=" + code });
                            // Extended carrier settings may rewrite the destination through the
                            // ref argument. When they apply, the carrier is kept on the
                            // conversation for later processing.
                            if(HandleExtendedCarrierSettings(m_Admin, null, carrier, ref destination))
                            {
                                conversation.SetUserData(ConversationExtraData.ExtendedCarrierSelection, carrier);
                            }

                            // Marks that a provider header is already on the destination, which
                            // skips the default carrier block and the default header added further
                            // down.
                            carrierLookup = true;
                        }
                        else
                        {
                            // DSF1109945 - handle extended carrier options
                            if(HandleExtendedCarrierSettings(m_Admin, null, carrier, ref dest2))
                            {
                                conversation.SetUserData(ConversationExtraData.ExtendedCarrierSelection, carrier);
                                destination = dest2;
                                carrierLookup = true;
                            }
                        }
                    }
                }

                // The default carrier is used when there is no rule, the rule has no carrier
                // selection, or that selection produced no provider header.
                if (!carrierLookup)
                {
                    //no rule or no usable carrier selection from numbering
                    //Just use the default carrier
                    Admin.Carrier carrier = defaultCarrier;
                    carrierNeeded = carrier;

                    if (!string.IsNullOrEmpty(carrier.Prefix))
                    {
                        destination = carrier.Prefix + destination;
                    }

                    Destination destination2 = InterpretDestination(destination, requestor.Location, "defaultcarrier++++++++++++++++++");
                    string dest2 = destination2.RawValue;

                    if (destination2 == null || destination2.CarrierNeeded)
                    {
                        //carrier needed code header to the tranfer destination
                        destination = IncludeHeaders(dest2, new string[] { "x-cr-prov=" + defaultCarrier.Code });
                        carrierLookup = true;
                    }
                }

                // The customer's caller id replaces the identity only for agent requests, and it
                // is applied after the rule's source replacement, so that replacement never alters
                // it.
                if (agentRequest)
                {
                    string cstId = GetCustomerCallerIdToPresent(conversation, m_Settings.UseCustomerCallerIdOnForward);

                    if (cstId != null)
                    {
                        Monitoring.Log(string.Format("Forward in conversation {0} presents the customer caller id {1} instead of {2}", conversation.Id, cstId, badge), "TortaVik");
                        badge = cstId;
                    }
                }

                if (!string.IsNullOrEmpty(badge))
                {
                    // OutboundOriginatorPattern is used as a format string with the identity as
                    // argument {0}.
                    destination = IncludeHeaders(destination, new string[] { string.Format(m_Settings.OutboundOriginatorPattern, badge) });
                }

                //we must make shure thqt the do new call interface will recognize the conversation uri
                //that is send in the x-cr-conv header
                //this overrules setting in the header
                requestedDestination = InterpretDestination(destination, requestor.Location, null);

                // The agent special header is added after interpretation so that interpretation
                // cannot drop or override it.
                requestedDestination.RawValue = IncludeHeaders(requestedDestination.RawValue, new string[] { m_Settings.AgentSpecialHeader });

                //and we will let the destination interpretor figure out what this new itern really is
                //and perhaps even throw other header data in there, like provider, if the proxy does not
                //do it for us already
                if (requestedDestination == null || requestedDestination.CarrierNeeded)
                {
                    // The default provider header is added only when no carrier header was added
                    // earlier, so the destination never carries two x-cr-prov values.
                    if(!carrierLookup)
                    {
                        // DSF1109945
                        requestedDestination.RawValue = IncludeHeaders(requestedDestination.RawValue, new string[] { "x-cr-prov=" + defaultCarrier.Code });
                        carrierNeeded = defaultCarrier;
                    }
                }

                //make shure transfer failure ends call as it should!
                requestedDestination.AutoAnswer = false;
                requestedDestination.ExternalLine = true;

                // Marks the conversation as forwarded externally. The requesting agent's address
                // is kept only for agent parties, so it can be reset if the forward fails.
                conversation.SetUserData(ConversationExtraData.ExternalTransferRequested, true);

                //allow for reset when the transfer fails
                if (requestor.IsRoleAgent && !string.IsNullOrEmpty(requestor.Address))
                {
                    conversation.SetUserData(ConversationExtraData.AgentRequestedExternalCall, requestor.Address);
                }

                requestedDestination.Role = PartyRole.EndpointAgent;

                // The external forward is queued as a delayed request rather than run here, so the
                // true returned below means the forward was scheduled, not that it succeeded.
                EnqueueDelayedRequest(new DelayedInternalEvtTransferRequested(this, conversation, requestor, requestedDestination, carrierNeeded, null), true);

                return true;
            }

            return true;
        }

        /// <summary>
        /// Failure is reported only through the log and a warning to the conversation's agent. The
        /// return value is always true.
        /// </summary>
        internal bool InternalEvtTransferRequested(ICtiConversation conversation, ICtiParty requestor,
                                                 Destination destination)
        {
            ConversationResult result = conversation.Transfer(requestor, destination);
            if (result.IsSuccess)
            {
                if (m_Settings.StopRecordingOnExternalTransfer)
                {
                    // Recording is stopped on the conversation returned by the transfer, which is
                    // not necessarily the one passed in.
                    result.Conversation.StopRecording(RecordingAuthorizationMode.RecordRequested);
                }

                DispatchAgentVoiceDisconnected(requestor.Address, conversation.GetUserData(ConversationExtraData.ContactId) as string);
                // One future disconnect is dispatched per party, each keyed by that party's public
                // sequence number and all under the requestor's address.
                for (int p = 0; p < conversation.Parties.Length; p++)
                {
                    DispatchFutureAgentVoiceDisconnected(requestor.Address, conversation.GetUserData(ConversationExtraData.ContactId) as string, conversation.Parties[p].PublicSequenceNumber);
                }

                StatAgentVoiceDisconnected(conversation.GetUserData(ConversationExtraData.ContactId) as string, requestor.Address);
            }
            else
            {
                Monitoring.Log(string.Format("Transfer is failed ({0}) in conversation {1}", result.Description, conversation.Id), "TortaVik");
                DispatcherExtensions.SetAgentWarning(m_DispatcherClient, conversation.Agent.Address, "Forward failed: incorrect destination");
            }

            return true; // This method always returns true
        }

        #endregion //InternalFunctionality

        #region Controller Event Handlers
        public bool EvtSubscriptionRequested(string subscriptionResource, string requestor, string subscriptionEvent)
        {
            Monitoring.Log(string.Format("{0} requested from {1} on {2}", subscriptionResource, requestor, subscriptionEvent), "Subscription");

            if (subscriptionEvent != null && subscriptionEvent.Equals("presence"))
            {
                // Only the exact, case-sensitive event "presence" is granted. For a resource with
                // "@", the part before it, with "sip:" removed, must be an agent account, e.g.
                // "sip:1234@host" is checked as "1234". A resource without "@" is always accepted.
                int atPlace = subscriptionResource.IndexOf('@');
                if (atPlace >= 0)
                {
                    string associationId = subscriptionResource.Substring(0, atPlace);
                    associationId = associationId.Replace("sip:", string.Empty);

                    if (m_Admin.GetAgentByAccount(associationId) != null)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }

                return true;
            }

            return false;
        }
        #endregion //Controller Event Handlers

        #region Local Helper Methods
        /// <summary>
        /// Handle the state machine and supress event propagation if the 
        /// involved parties are in a state where achange is required
        /// </summary>
        /// <param name="conversation"></param>
        private void CheckAllowedVoiceActions(ICtiConversation conversation)
        {
            // With no contact id there is nothing to address the allowed actions to, so nothing is
            // dispatched.
            if (conversation != null)
            {
                string contactId = conversation.GetUserData(ConversationExtraData.ContactId) as string;
                if (string.IsNullOrEmpty(contactId))
                {
                    return;
                }

                ICtiParty agent = null;

                ICtiParty party = conversation.Agent;
                agent = party;

                //Dont call this if the agent is no longer with us!
                if (agent != null && agent.State != PartyState.Disconnected)
                {
                    // More than two active parties is treated as a conference, where removing a
                    // party must stay possible. With two or fewer, the options for leaving a
                    // conference are not relevant.
                    if (conversation.ActiveParties > 2)
                    {
                        //if it is confernced we must be able to back off    
                        if (conversation.IsHoldingEveryone(agent))
                        {
                            DispatchContactVoiceAllowedActions(contactId,
                                                                       VoiceAllowedActions.NoDrop |
                                                                       VoiceAllowedActions.NoResume |
                                                                       VoiceAllowedActions.NoWrap |
                                                                       VoiceAllowedActions.NoForward);
                        }
                        else
                        {
                            DispatchContactVoiceAllowedActions(contactId,
                                                                           VoiceAllowedActions.NoResume |
                                                                           VoiceAllowedActions.NoWrap |
                                                                           VoiceAllowedActions.NoForward |
                                                                           VoiceAllowedActions.NoHold |
                                                                           VoiceAllowedActions.NoUnconference);
                        }
                    }
                    else
                    {
                        //if it is NOT confernced we should not get option to remove a party from a conference
                        if (conversation.IsHoldingEveryone(agent))
                        {
                            DispatchContactVoiceAllowedActions(contactId,
                                                                       VoiceAllowedActions.NoResume |
                                                                       VoiceAllowedActions.NoWrap |
                                                                       VoiceAllowedActions.NoHold);
                        }
                        else
                        {
                            DispatchContactVoiceAllowedActions(contactId,
                                                                           VoiceAllowedActions.NoWrap |
                                                                           VoiceAllowedActions.NoForward |
                                                                           VoiceAllowedActions.NoHold);
                        }
                    }
                }
            }
        }
        #endregion //Local Helper Methods

        /// <summary>
        /// In this method we broadcast all DTMFs to all agents which are not originally connected to the
        /// customer. This means that all agent who are listening to the agents speaking to customer
        /// will hear it on their devices.
        /// </summary>
        /// <param name="conversation">The currently active converation</param>
        /// <param name="party">The party that is distributing the DTMF</param>
        /// <param name="dtmf">The DTMF item that was received</param>
        public void EvtDtmfReceived(ICtiConversation conversation, ICtiParty party, string dtmf)
        {
            /* DSF1108904 - check for listening agent case first 
             * as this allows us to assign an agent who is not
             * registered as agent to perform advanced monitoring
             * Detect listenIVR by looking for 
             * m_AonName = "53500503_ListenIvr2" at incoming
             */
            string aorName = null;
            // A called AOR name marks a monitoring call. The DTMF is then read as a monitoring
            // command and is never relayed to other parties.
            if ((aorName = conversation.GetUserData(ConversationExtraData.CalledAorName) as string) != null)
            {
                // Binds the party to the called AOR name so that a party not registered as an
                // agent can still monitor.
                if (!string.IsNullOrEmpty(aorName) && !aorName.Equals(party.Address))
                {
                    Monitoring.Log(string.Format("Ensuring associationid for agent: party ({0} {1}) -> {2}", party.ANI, party.Address, aorName), "ListenIVR2");
                    m_Core.EnsureAgent(party, aorName, null);
                }
                // end DSF1108904, DSF1108902

                if (dtmf.StartsWith(m_Settings.MonitorNext) || dtmf.StartsWith(m_Settings.MonitorPrevious))
                {
                    // A next or previous command cancels any wait for the next call from this
                    // monitor.
                    if (m_AgentsWaitingForNext.ContainsKey(aorName))
                    {
                        m_AgentsWaitingForNext.Remove(aorName);
                    }

                    object cdPeriod =
                      conversation.GetUserData(ConversationExtraData.LocateActivityPeriod);
                    object cdLevel =
                      conversation.GetUserData(ConversationExtraData.CalledAorName);

                    SortedList<ConversationExtraData, object> cd =
                      new SortedList<ConversationExtraData, object>();
                    cd.Add(ConversationExtraData.CalledAorName, cdLevel);
                    // A missing period is passed as DateTime.MinValue. The last argument is true
                    // for next and false for previous.
                    ListenRequested(aorName,
                        (cdPeriod == null ? DateTime.MinValue : (DateTime)cdPeriod),
                        cd,
                        dtmf.StartsWith(m_Settings.MonitorNext));
                }
                else if (dtmf.StartsWith(m_Settings.MonitorWarn) && conversation.GetUserData(ConversationExtraData.CrossedConversationId) != null)
                {
                    // Warn is only acted on when a crossed conversation exists. The trigger
                    // carries that conversation's contact id, not this one's.
                    ICtiConversation tmp = m_Core.GetConversation(conversation.GetUserData(ConversationExtraData.CrossedConversationId) as string);

                    if (tmp != null)
                    {
                        m_DispatcherClient.TriggerItem(DispatcherItemTypes.AorItem, aorName, "@@MonitorWarn", tmp.GetUserData(ConversationExtraData.ContactId));
                        Monitoring.Log(string.Format("Triggering @@MonitorWarn on {0} with param {1}",
                            aorName, tmp.GetUserData(ConversationExtraData.ContactId)),
                            "TortaVik");
                    }
                }
                else if (dtmf.StartsWith(m_Settings.MonitorWaitNext))
                {
                    /* Needed as PulseRun and DispatcherMonitoring are now used */
                    object listenIvrData = conversation.GetUserData(ConversationExtraData.CalledAorName);
                    SortedList<ConversationExtraData, object> mData = new SortedList<ConversationExtraData, object>();
                    mData.Add(ConversationExtraData.CalledAorName, listenIvrData);

                    // A monitor already waiting only gets its data refreshed. A new entry is added
                    // only for a non-empty AOR name.
                    if (m_AgentsWaitingForNext.ContainsKey(aorName))
                    {
                        m_AgentsWaitingForNext[aorName].UserData = mData;
                    }
                    else
                    {
                        Monitoring.Log(string.Format("Adding {0} in AgentsWaitingForNext collection due to DTMF 8", aorName), "ListenIVR2");
                        if (!string.IsNullOrEmpty(aorName))
                        {
                            m_AgentsWaitingForNext.Add(aorName, new AgentMonitoringHelper(mData));
                        }
                        else
                        {
                            Monitoring.Log("No effective add done due to empty value!", "ListenIVR2");
                        }
                    }
                }
            } // DSF1108904
            else if (m_Settings.BroadcastDTMFs)
            {
                // In a secondary conversation, only tones from non-agent parties are relayed, and
                // they go into the primary conversation's preprocessor.
                if (conversation.GetUserData(ConversationExtraData.PrimaryConversation) != null)
                {
                    if (!party.IsRoleAgent)
                    {
                        (conversation.GetUserData(ConversationExtraData.PrimaryConversation) as ICtiConversation).Preprocessor.SendDtmf(dtmf);
                    }
                }
                else
                {
                    foreach (ICtiParty dtmfTarget in conversation.AllParties)
                    {
                        if (dtmfTarget != party)
                        {
                            // Tones reach every other party except agent endpoints. An agent
                            // endpoint still receives them when its address is null or "customer".
                            if (dtmfTarget.Role != PartyRole.EndpointAgent ||
                                dtmfTarget.Address == null || dtmfTarget.Address == "customer")
                            {
                                dtmfTarget.SendDtmf(dtmf);
                            }
                        }
                    }
                }
            }
            else
            {
                ICtiParty related = null;

                // Without broadcasting, the tone goes only to the party related to the sender, if
                // there is one.
                related = conversation.GetRelatedParty(party);
                if (related != null)
                {
                    related.SendDtmf(dtmf);
                }
            }
        }        

        /// <summary>
        /// Implementation of onContactPropertiesUpdated
        /// </summary>
        /// <param name="contactId"></param>
        /// <param name="properties"></param>
        public void OnContactPropertiesUpdated(string contactId, Dictionary<string, string> properties)
        {
            ConversationProperties cp = new ConversationProperties();
            cp.Add("x-cr-con", contactId);

            // The conversation is found by its x-cr-con property. Updates for a contact with no
            // live conversation are dropped.
            ICtiConversation conv = m_Core.GetConversation(cp);

            if (conv != null)
            {
                ConversationProperties updates = new ConversationProperties();
                foreach (KeyValuePair<string, string> p in properties)
                {
                    updates.Add(p.Key, p.Value);
                }

                ((ConversationProperties)conv.Properties).Merge(updates);

                // Only the changed properties are reported, not the full merged set.
                this.EvtConversationDataChanged(conv, updates);
            }
        }
    }
}
