/*
 * Builds statistics events for each step of a contact's life and publishes them through the
 * dispatcher client. Those steps are offered, dialing, ringing, connected, held, IVR,
 * answer-machine detection, queueing, consultation, forward, disconnect and recording. Most
 * primitive-argument methods drop calls with an empty contact id, log a line under the "Stats"
 * category and fill a Data object. They stamp it through PrepareContactEvent or PrepareAgentEvent
 * and pass it to a typed overload, which triggers "@@StatEvent" on the contact's dispatcher item,
 * or on the agent's item for AgentDialing. Several also call a Dispatch* method first or write
 * item data such as "@@ResourceId" or the recording flags.
 */
using System;

namespace ZalriRex.ApplicationServer
{
    public partial class TortaVik : ICtiController
    {
        /// <summary>
        /// Turns a dialled destination into a resource URI for the party role. A value that already
        /// looks like a SIP URI is returned unchanged. Otherwise the first matching role picks a
        /// URI template from the conversation and formats it with the destination as argument {0}.
        /// If no role matches, the destination is returned as it came in.
        /// </summary>
        private string GetResourceUri(ICtiConversation conversation, string destination, PartyRole role)
        {
            // A null destination is treated as empty so the string calls below cannot throw. If no
            // role then matches, the result is an empty string.
            if(destination == null)
                destination = string.Empty;
            
            // Only strings starting with lowercase "sip:" and containing "@" skip the role lookup;
            // the StartsWith test is case-sensitive.
            if(destination.StartsWith("sip:") && destination.Contains("@"))
                return destination;
            
            string uri;

            // Both flags must be set. A role with AGENT but without DONOTHING fails this test and
            // goes on to the later checks. If several role flags are set together with DONOTHING,
            // the order of these checks decides the result, with AGENT first.
            if ((role & (PartyRole.AGENT | PartyRole.DONOTHING)) == (PartyRole.AGENT | PartyRole.DONOTHING))
            {
                // The conversation supplies the template; null or empty means this role has no
                // resource configured.
                uri = conversation.GetResourceUri(ResourceRole.USER_AGENT);
                // A missing template yields an empty string rather than falling back to the raw
                // destination.
                if (String.IsNullOrEmpty(uri))
                    return string.Empty;
                
                // The destination fills the {0} slot of the template, so "1001" replaces {0}
                // wherever it appears. A template without {0} comes back unchanged.
                return String.Format(uri, destination);
            }
            
            // Queue role maps to the default-queue resource template, with the same both-flags
            // rule as above.
            if ((role & (PartyRole.QUEUE | PartyRole.DONOTHING)) == (PartyRole.QUEUE | PartyRole.DONOTHING))
            {
                uri = conversation.GetResourceUri(ResourceRole.USER_DEFAULT_QUEUE);
                if (String.IsNullOrEmpty(uri))
                    return string.Empty;
                
                return String.Format(uri, destination);
            }
            
            // The SURVEY role is paired with the USER_QUEUE1 template.
            if ((role & (PartyRole.SURVEY | PartyRole.DONOTHING)) == (PartyRole.SURVEY | PartyRole.DONOTHING))
            {
                uri = conversation.GetResourceUri(ResourceRole.USER_QUEUE1);
                if (String.IsNullOrEmpty(uri))
                    return string.Empty;
                
                return String.Format(uri, destination);
            }
            
            // The IVR role is paired with the USER_VOICE template.
            if ((role & (PartyRole.IVR | PartyRole.DONOTHING)) == (PartyRole.IVR | PartyRole.DONOTHING))
            {
                uri = conversation.GetResourceUri(ResourceRole.USER_VOICE);
                if (String.IsNullOrEmpty(uri))
                    return string.Empty;
                
                return String.Format(uri, destination);
            }
            
            // The VOICEMAIL role is paired with the USER_NOANSWER template.
            if ((role & (PartyRole.VOICEMAIL | PartyRole.DONOTHING)) == (PartyRole.VOICEMAIL | PartyRole.DONOTHING))
            {
                uri = conversation.GetResourceUri(ResourceRole.USER_NOANSWER);
                if (String.IsNullOrEmpty(uri))
                    return String.Empty;
                
                return String.Format(uri, destination);
            }
            
            // The TEST role is paired with the USER_SIP template.
            if ((role & (PartyRole.TEST | PartyRole.DONOTHING)) == (PartyRole.TEST | PartyRole.DONOTHING))
            {
                uri = conversation.GetResourceUri(ResourceRole.USER_SIP);
                if (String.IsNullOrEmpty(uri))
                    return String.Empty;
                
                return String.Format(uri, destination);
            }
            
            // No role combination matched, so the destination is used as given.
            return destination;
        }

        /// <summary>
        /// Stamps the site and server ids from m_Settings and the contact id onto a contact event.
        /// Every contact-scoped event here passes through this before publishing. The typed
        /// overloads key the dispatcher trigger on ContactId, so skipping this step would publish
        /// under an unset id.
        /// </summary>
        private void PrepareContactEvent(ZalriRex.Data.ContactEvents obj, string contactId)
        {
            obj.SiteId = this.m_Settings.SiteId;
            obj.ServerId = this.m_Settings.ServerId;
            obj.ContactId = contactId;
        }

        /// <summary>
        /// Agent-scoped counterpart of PrepareContactEvent: same site and server stamping, but it
        /// fills AgentId. Callers set ContactId themselves afterwards.
        /// </summary>
        private void PrepareAgentEvent(ZalriRex.Data.AgentEvents obj, string agentId)
        {
            obj.SiteId = this.m_Settings.SiteId;
            obj.ServerId = this.m_Settings.ServerId;
            obj.AgentId = agentId;
        }

        /// <summary>
        /// Reports that an activity was closed with the given reaction. An empty contact id
        /// produces neither a log line nor an event.
        /// </summary>
        private void StatActivityClosed(string contactId, ZalriRex.Admin.OverflowAction action, string actionParam)
        {
            if (String.IsNullOrEmpty(contactId))
                return;

            this.Monitoring.Log(string.Format("ActivityIsClosed {0}", contactId), "Stats");

            Data.ActivityIsClosed obj = new ZalriRex.Data.ActivityIsClosed();

            this.PrepareContactEvent(obj, contactId);

            // Converts between the admin and data enums by underlying value, so OverflowAction and
            // Reaction must keep matching numeric values.
            obj.Reaction = (ZalriRex.Data.Reaction)action;
            obj.ReactionValue = actionParam;

            this.StatActivityClosed(obj);
        }

        /// <summary>
        /// Reports an overflow: who triggered it, under which condition and with what reaction. The
        /// event records the originator, the condition and its value, and the reaction with its
        /// parameter.
        /// </summary>
        private void StatPhoneContactOverflow(string contactId, ZalriRex.Data.OriginatorType originatorType, string originatorId, ZalriRex.OverflowCondition condition, string conditionParameter, string conditionValue, ZalriRex.Admin.OverflowAction action, string actionParam)
        {
            if (String.IsNullOrEmpty(contactId))
                return;

            // The log line shows the contact, the condition, the originator id and the action,
            // e.g. "Overflowing c1 due to X triggered by q1 -> Y".
            this.Monitoring.Log(string.Format("Overflowing {0} due to {1} triggered by {2} -> {3}", contactId, condition, originatorId, action), "Stats");

            ZalriRex.Data.Overflow obj = new ZalriRex.Data.Overflow();

            this.PrepareContactEvent(obj, contactId);

            obj.OriginatorId = originatorId;
            obj.OriginatorType = originatorType;
            obj.Condition = condition;
            obj.ConditionValue = conditionValue;
            // Same enum-by-value cast as in StatActivityClosed.
            obj.Reaction = (ZalriRex.Data.Reaction)action;
            obj.ReactionValue = actionParam;

            this.StatPhoneContactOverflow(obj);
        }

        /// <summary>
        /// Handles an offered inbound contact in three steps. It updates dispatcher state through
        /// DispatchContactOffered, publishes a PhoneContactOffered event, and optionally publishes
        /// a relationship event to a related contact. It then stores the resource id on the contact
        /// item.
        /// </summary>
        private void StatPhoneContactOffered(string contactId, string relatedContactId, ZalriRex.Data.RelationTypes relationType, string destination, string originator, string UUI, string activityId, string campaignId, string lowerLevelInfo, string location, string recordingId, string restrictedOriginator, string resourceId, string pluginId = null)
        {
            if (String.IsNullOrEmpty(contactId))
                return;

            // Dispatcher state is updated before the stat event is built. The campaign id,
            // recording id and resource id are not passed to the dispatch call.
            this.DispatchContactOffered(contactId, relatedContactId, destination, originator, UUI, activityId, lowerLevelInfo, location, restrictedOriginator, pluginId);

            this.Monitoring.Log(string.Format("Offered {0} {1} {2} {3}", contactId, destination, originator, resourceId), "Stats");

            ZalriRex.Data.PhoneContactOffered obj = new ZalriRex.Data.PhoneContactOffered();

            this.PrepareContactEvent(obj, contactId);

            // Destination and originator pass through CleanVoiceDestination before being stored;
            // UUI and the other fields are copied as given.
            obj.Destination = CleanVoiceDestination(destination);
            obj.Originator = CleanVoiceDestination(originator);
            obj.UUI = UUI;

            obj.ActivityId = activityId;
            obj.LowLevelInfo = lowerLevelInfo;
            obj.CampaignId = campaignId;

            // A recording id is attached only when the recording mode has neither the CALL_END nor
            // the CONSULT bit and the activity needs recording. Otherwise RecordingId keeps its
            // default.
            if (((this.m_Admin.RecordingSettings.Mode & RecordingMode.CALL_END) == 0) && ((this.m_Admin.RecordingSettings.Mode & RecordingMode.CONSULT) == 0))
            {
                if (this.m_Admin.RecordingNeeded(activityId))
                    obj.RecordingId = recordingId;
            }

            this.StatPhoneContactOffered(obj);

            // The relationship event is only sent when a related contact exists, and always after
            // the offered event for the same contact.
            if (!String.IsNullOrEmpty(relatedContactId))
            {
                ZalriRex.Data.ContactRelationship linkedObj = new ZalriRex.Data.ContactRelationship();

                // The relationship event carries the offered contact's id; the related contact
                // goes in RelationshipId.
                this.PrepareContactEvent(linkedObj, contactId);

                linkedObj.RelationshipId = relatedContactId;
                linkedObj.RelationshipType = relationType;

                // Published directly through the dispatcher client, not through a typed overload,
                // on the same contact item and trigger name as the other stat events.
                this.m_DispatcherClient.TriggerItem(Dispatcher.DispatcherItemTypes.DSPTCH_CONTACT, obj.ContactId, "@@StatEvent", linkedObj);
            }

            // The resource id is written to the contact item whether or not a relationship event
            // was sent.
            this.m_DispatcherClient.SetItemData(Dispatcher.DispatcherItemTypes.DSPTCH_CONTACT, obj.ContactId, "@@ResourceId", resourceId);
        }

        /// <summary>
        /// Reports acceptance: dispatcher state first, then a PhoneContactAccepted event that
        /// carries only the stamped ids.
        /// </summary>
        private void StatPhoneContactAccepted(string contactId)
        {
            if (String.IsNullOrEmpty(contactId))
                return;

            this.DispatchContactAccepted(contactId);

            this.Monitoring.Log(string.Format("Accepted {0}", contactId), "Stats");

            ZalriRex.Data.PhoneContactAccepted obj = new ZalriRex.Data.PhoneContactAccepted();

            this.PrepareContactEvent(obj, contactId);

            this.StatPhoneContactAccepted(obj);
        }

        /// <summary>
        /// Reports ringing: dispatcher state first, then a PhoneContactRinging event with only the
        /// stamped ids.
        /// </summary>
        private void StatPhoneContactRinging(string contactId)
        {
            if(String.IsNullOrEmpty(contactId))
                return;
            
            this.DispatchContactRinging(contactId);
            
            this.Monitoring.Log(string.Format("Ringing {0}", contactId), "Stats");
            
            ZalriRex.Data.PhoneContactRinging obj = new ZalriRex.Data.PhoneContactRinging();
            
            this.PrepareContactEvent(obj, contactId);
            
            this.StatPhoneContactRinging(obj);
        }

        /// <summary>
        /// Both ids are required; an empty customer id produces no event. Unlike most methods here
        /// it writes no log line.
        /// </summary>
        private void StatSetCustomerId(string contactId, string customerId)
        {
            if (String.IsNullOrEmpty(contactId) || String.IsNullOrEmpty(customerId))
                return;

            ZalriRex.Data.SetCustomerId obj = new Data.SetCustomerId();
            
            this.PrepareContactEvent(obj, contactId);

            obj.CustomerId = customerId;

            this.StatSetCustomerId(obj);
        }

        /// <summary>
        /// Both ids are required; an empty contact list id produces no log line and no event.
        /// </summary>
        private void StatSetContactListId(string contactId, string contactListId)
        {
            if (String.IsNullOrEmpty(contactId) || String.IsNullOrEmpty(contactListId))
                return;

            this.Monitoring.Log("Set contact list id " + contactId + " -> " + contactListId, "Stats");

            Data.SetContactListId obj = new ZalriRex.Data.SetContactListId();
            
            this.PrepareContactEvent(obj, contactId);

            obj.ContactListId = contactListId;

            this.StatSetContactListId(obj);
        }

        private void StatPhoneContactDialing(string contactId, bool isMonitoringConversation, string destination, string originator, string UUI, string activityId, Admin.DialingMode outmode, string campaignId, string lowerLevelInfo, string recordingId, bool lockedDialing, int callback, bool generateStatEvent, string resourceId, string pluginId = null)
        {
            if (String.IsNullOrEmpty(contactId))
                return;

            // Dispatching happens even when generateStatEvent is false, so dispatcher state tracks
            // the dial regardless of statistics.
            this.DispatchContactDialing(contactId, isMonitoringConversation, destination, originator, UUI, activityId, lowerLevelInfo);

            this.Monitoring.Log(string.Format("Dialing {0}, {1}, {2}, {3} ", contactId, destination, originator, resourceId), "Stats");

            if (generateStatEvent)
            {
                ZalriRex.Data.PhoneContactDialing obj = new ZalriRex.Data.PhoneContactDialing();

                this.PrepareContactEvent(obj, contactId);

                obj.ActivityId = activityId;

                obj.Destination = CleanVoiceDestination(destination);
                obj.Originator = CleanVoiceDestination(originator);
                obj.UUI = UUI;

                obj.LowLevelInfo = lowerLevelInfo;
                obj.CampaignId = campaignId;
                obj.PluginId = pluginId;
                
                // Same rule as in StatPhoneContactOffered, written as one mask: if either CALL_END
                // or CONSULT is set, no recording id is attached here.
                if ((this.m_Admin.RecordingSettings.Mode & (RecordingMode.CALL_END | RecordingMode.CONSULT)) == 0)
                {
                    if (this.m_Admin.RecordingNeeded(activityId))
                        obj.RecordingId = recordingId;
                }

                // The admin dialing mode is cast by value to the data OutboundMode, so both enums
                // must keep the same numbering.
                obj.DialingMode = (ZalriRex.Data.OutboundMode)outmode;
                obj.LockedDialing = lockedDialing;
                // Events built here always report EnqueuedCallback as false. The callback argument
                // is stored as DialReason.
                obj.EnqueuedCallback = false;
                obj.DialReason = callback;

                this.StatPhoneContactDialing(obj);

                // Unlike StatPhoneContactOffered, the resource id is stored only when the stat
                // event was generated.
                this.m_DispatcherClient.SetItemData(Dispatcher.DispatcherItemTypes.DSPTCH_CONTACT, obj.ContactId, "@@ResourceId", resourceId);
            }
        }

        /// <summary>
        /// Reports that the phone contact connected: dispatcher state first, then an event with
        /// only the stamped ids.
        /// </summary>
        private void StatPhoneContactConnected(string contactId)
        {
            if (String.IsNullOrEmpty(contactId))
                return;

            this.DispatchContactConnected(contactId);

            this.Monitoring.Log(string.Format("Phone contact connected {0}", contactId), "Stats");

            ZalriRex.Data.PhoneContactConnected obj = new ZalriRex.Data.PhoneContactConnected();

            this.PrepareContactEvent(obj, contactId);

            this.StatPhoneContactConnected(obj);
        }

        /// <summary>
        /// Disconnect by contact id. This overload has no once-only guard, so each call publishes
        /// another ContactDisconnected event.
        /// </summary>
        private void StatPhoneContactDisconnected(string contactId, string originator, ZalriRex.Data.DisconnectParty party, int endReason, ZalriRex.Data.MappedReason mappedReason)
        {
            if (String.IsNullOrEmpty(contactId))
                return;

            this.Monitoring.Log(string.Format("Disconnected {0}", contactId), "Stats");

            ZalriRex.Data.ContactDisconnected obj = new ZalriRex.Data.ContactDisconnected();

            this.PrepareContactEvent(obj, contactId);

            obj.Originator = originator;
            obj.EndReason = endReason;
            obj.DisconnectParty = party;
            obj.MappedReason = mappedReason;

            this.StatPhoneContactDisconnected(obj);
        }

        /// <summary>
        /// Disconnect for a conversation. It releases any ACD chain and reads the contact id from
        /// the conversation's user data. It reports the disconnect at most once per conversation.
        /// </summary>
        private void StatPhoneContactDisconnected(ICtiConversation conversation, string originator, ZalriRex.Data.DisconnectParty party, int endReason, ZalriRex.Data.MappedReason mappedReason)
        {
            // A chain id in the user data means the contact is still tracked by ACD. It is
            // dequeued and cleared before the contact-id check, so the cleanup runs even when no
            // contact id is set.
            string chainId = conversation.GetUserData(ConversationExtraData.CHAIN_ID) as string;

            if(chainId != null)
            {
                this.DispatchACDContactDequeue(chainId);
                // Clearing the chain id makes a repeated call skip the dequeue.
                conversation.SetUserData(ConversationExtraData.CHAIN_ID, null);
            }

            string contactId = conversation.GetUserData(ConversationExtraData.CONTACT_ID) as string;

            if(String.IsNullOrEmpty(contactId))
                return;

            // The "as bool?" cast gives null when the flag is absent, and null compares unequal to
            // true. Only a stored true blocks the event.
            if((conversation.GetUserData(ConversationExtraData.CONTACT_DISCONNECTED) as bool?) == true)
                return;

            // The flag is set before publishing, so a later call for the same conversation returns
            // early instead of sending a second disconnect.
            conversation.SetUserData(ConversationExtraData.CONTACT_DISCONNECTED, true);
            
            this.Monitoring.Log(string.Format("Disconnected {0}", contactId), "Stats");
            
            ZalriRex.Data.ContactDisconnected obj = new ZalriRex.Data.ContactDisconnected();
            
            this.PrepareContactEvent(obj, contactId);
            
            obj.Originator = originator;
            obj.EndReason = endReason;
            obj.DisconnectParty = party;
            obj.MappedReason = mappedReason;
            
            this.StatPhoneContactDisconnected(obj);
        }

        /// <summary>
        /// Reports a hold, dispatcher first. The reason is always VOICE_APPLICATION in this method.
        /// </summary>
        private void StatPhoneContactHeld(string contactId)
        {
            if (String.IsNullOrEmpty(contactId))
                return;

            this.DispatchContactHeld(contactId);

            this.Monitoring.Log(string.Format("Held {0}", contactId), "Stats");

            ZalriRex.Data.ContactHeld obj = new ZalriRex.Data.ContactHeld();

            this.PrepareContactEvent(obj, contactId);

            obj.ContactHeldReason = ZalriRex.Data.ContactHeldReason.VOICE_APPLICATION;

            this.StatPhoneContactHeld(obj);
        }

        /// <summary>
        /// Reports that an IVR started for the contact, either as pre-processing or as
        /// post-processing according to isPostProcessor.
        /// </summary>
        private void StatPhoneContactIVRStarted(string contactId, string IVRId, bool isPostProcessor)	
        {
            if (String.IsNullOrEmpty(contactId))
                return;

            // Any exception from setting the "CRIVRstate" property is swallowed. A failure there
            // still lets the preprocessing dispatch and the stat event go out.
            try
            {
                this.DispatchContactProperty(contactId, "CRIVRstate", "1");
            }catch(Exception)
            {

            }

            // The preprocessing dispatch receives the IVR id but not the post-processor flag; that
            // flag goes only into the stat event.
            this.DispatchContactPreprocessing(contactId, IVRId);

            this.Monitoring.Log(string.Format("StartIvr {0}", contactId), "Stats");

            ZalriRex.Data.StartIVR obj = new ZalriRex.Data.StartIVR();

            this.PrepareContactEvent(obj, contactId);

            obj.IvrId = IVRId;
            obj.IsPostProcessor = isPostProcessor;

            this.StatPhoneContactIVRStarted(obj);
        }

        /// <summary>
        /// Reports one IVR property. Only names starting with "CRIVR" are forwarded, so
        /// "CRIVRstate" passes and "score" is dropped silently, as are empty names.
        /// </summary>
        private void StatPhoneContactIVRInfo(string contactId, string IvrId, string propertyName, string propertyValue)
        {
            if (String.IsNullOrEmpty(contactId) || String.IsNullOrEmpty(propertyName) || !propertyName.StartsWith("CRIVR"))
                return;

            this.Monitoring.Log(string.Format("IvrInfo {0}", contactId), "Stats");

            ZalriRex.Data.IVRInfo obj = new ZalriRex.Data.IVRInfo();

            this.PrepareContactEvent(obj, contactId);

            obj.Property = propertyName;
            obj.Value = propertyValue;
            
            obj.IvrId = IvrId;

            this.StatPhoneContactIVRInfo(obj);
        }

        /// <summary>
        /// Reports IVR end. Setting IvrId before PrepareContactEvent is harmless because that
        /// method writes only the site, server and contact fields.
        /// </summary>
        private void StatPhoneContactIVREnded(string contactId, string IvrId)
        {
            if (String.IsNullOrEmpty(contactId))
                return;

            this.Monitoring.Log(string.Format("EndIvr {0}", contactId), "Stats");

            ZalriRex.Data.EndIVR obj = new ZalriRex.Data.EndIVR();

            obj.IvrId = IvrId;

            this.PrepareContactEvent(obj, contactId);

            this.StatPhoneContactIVREnded(obj);
        }

        /// <summary>
        /// Reports the start of answer-machine detection identified by amdId.
        /// </summary>
        private void StatPhoneContactAmdAnalysisStarted(string contactId, string amdId)
        {
            if (String.IsNullOrEmpty(contactId))
                return;
            
            this.Monitoring.Log(string.Format("AmdStarted {0}", contactId), "Stats");
            
            ZalriRex.Data.AnswerMachineDetectionStart obj = new ZalriRex.Data.AnswerMachineDetectionStart();
            
            obj.AmdId = amdId;
            
            this.PrepareContactEvent(obj, contactId);
            
            this.StatPhoneContactAmdAnalysisStarted(obj);
        }

        /// <summary>
        /// Reports the detection outcome with its result, description and the same amdId, which
        /// ties it to the start event.
        /// </summary>
        private void StatPhoneContactAmdResult(string contactId, string amdId, ZalriRex.Data.AmdResult result, string description)
        {
            if (String.IsNullOrEmpty(contactId))
                return;
            
            this.Monitoring.Log(string.Format("AmdResult {0}", contactId), "Stats");
            
            ZalriRex.Data.AnswerMachineInfo obj = new ZalriRex.Data.AnswerMachineInfo();
            
            this.PrepareContactEvent(obj, contactId);
            
            obj.Description = description;
            obj.AmdResult = result;
            
            obj.AmdId = amdId;
            
            this.StatPhoneContactAmdResult(obj);
        }

        /// <summary>
        /// Reports the contact's language, keeping only the text before the first space.
        /// </summary>
        private void StatPhoneContactSetLanguage(string contactId, string rawLanguage)
        {
            if (String.IsNullOrEmpty(contactId))
                return;

            this.Monitoring.Log(string.Format("SetLanguage {0}", contactId), "Stats");

            ZalriRex.Data.SetLanguage obj = new ZalriRex.Data.SetLanguage();

            this.PrepareContactEvent(obj, contactId);

            // "en-US voice2" becomes "en-US", a value without spaces is kept whole, and an empty
            // string gives an empty code.
            obj.LangCode = rawLanguage.Split(' ')[0];

            this.StatPhoneContactSetLanguage(obj);
        }

        /// <summary>
        /// Reports queue entry with the queue id, the position and the estimated wait passed as
        /// EWT.
        /// </summary>
        private void StatPhoneContactQueueStarted(string contactId, string queueId, bool privateQueue, int position, int EWT)
        {
            if (String.IsNullOrEmpty(contactId))
                return;

            this.Monitoring.Log(string.Format("QueueStarted {0}", contactId), "Stats");

            ZalriRex.Data.Enqueue obj = new ZalriRex.Data.Enqueue();

            this.PrepareContactEvent(obj, contactId);

            obj.EstimatedWaiting = EWT;
            obj.QueueId = queueId;
            obj.QueuePosition = position;

            // QueueType is only set for private queues; otherwise it keeps the Enqueue type's
            // default.
            if (privateQueue)
                obj.QueueType = ZalriRex.Data.QueueType.PRIVATE_QUEUE;

            this.StatPhoneContactQueueStarted(obj);
        }

        /// <summary>
        /// Reports queue exit. The plain position and wait and the "secure" position and wait are
        /// sent as two separate pairs.
        /// </summary>
        private void StatPhoneContactQueueEnded(string contactId, string queueId, bool privateQueue, int position, int EWT, int securePosition, int secureEWT)
        {
            if (String.IsNullOrEmpty(contactId))
                return;

            this.Monitoring.Log(string.Format("QueueEnded {0}", contactId), "Stats");

            ZalriRex.Data.Dequeue obj = new ZalriRex.Data.Dequeue();

            this.PrepareContactEvent(obj, contactId);

            obj.QueueId = queueId;
            // The secure values go to the Broadcasted* fields, while the plain position and wait
            // go to QueuePosition and EstimatedWaiting.
            obj.BroadcastedQueuePosition = securePosition;

            obj.EstimatedWaiting = EWT;
            obj.QueuePosition = position;


            if (privateQueue)
                obj.QueueType = ZalriRex.Data.QueueType.PRIVATE_QUEUE;
            
            obj.BroadcastedEstimatedWaiting = secureEWT;

            this.StatPhoneContactQueueEnded(obj);
        }

        private void StatPhoneContactQueuePositionChanged(string contactId, string queueId, bool privateQueue, int position, int EWT, int securePosition, int secureEWT)
        {
        }

        private void StatPhoneContactTransferring(string contactId, string agentId, bool disconnectNeeded)
        {
            if (String.IsNullOrEmpty(contactId))
                return;
            
            this.Monitoring.Log(string.Format("Transferring {0}", contactId), "Stats");

            if (disconnectNeeded)
            {
                this.StatTempConsultEnd(contactId, agentId, true);
            }
        }

        /// <summary>
        /// Logs the activity transfer request only; no event is published.
        /// </summary>
        private void StatPhoneContactActivityTransferRequested(string contactId, string activityId)
        {
            if (String.IsNullOrEmpty(contactId))
                return;

            this.Monitoring.Log(string.Format("ActivityTransferRequested {0} {1}", contactId, activityId), "Stats");
        }

        /// <summary>
        /// Logs the transfer request and its destination only; no event is published.
        /// </summary>
        private void StatPhoneContactTransferRequested(string contactId, string destination)
        {
            if (String.IsNullOrEmpty(contactId))
                return;
            
            this.Monitoring.Log(string.Format("TransferRequested {0} {1}", contactId, destination), "Stats");
        }

        /// <summary>
        /// Reports an agent taking over the contact. A null agent id or the literal "customer" is
        /// skipped, so the customer leg is never reported as agent processing.
        /// </summary>
        private void StatAgentProcessing(string contactId, string agentId, int seqNum, string teamId)
        {
            if(String.IsNullOrEmpty(contactId))
                return;

            if(agentId == null || agentId.Equals("customer"))
                return;

            this.Monitoring.Log(string.Format("AgentProcessing {0}", contactId), "Stats");

            ZalriRex.Data.AgentProcessing obj = new ZalriRex.Data.AgentProcessing();

            this.PrepareContactEvent(obj, contactId);

            obj.AgentId = agentId;
            obj.TeamId = teamId;

            this.StatAgentProcessing(obj);
        }

        /// <summary>
        /// Reports that the agent's voice leg dropped for the contact. Unlike most methods here it
        /// writes no log line.
        /// </summary>
        private void StatAgentVoiceDisconnected(string contactId, string agentId)
        {
            if(String.IsNullOrEmpty(contactId))
                return;
            
            ZalriRex.Data.VoiceDisconnected obj = new ZalriRex.Data.VoiceDisconnected();

            this.PrepareContactEvent(obj, contactId);

            obj.AgentId = agentId;

            this.StatAgentVoiceDisconnected(obj);
        }

        /// <summary>
        /// Agent-scoped event published on the agent's dispatcher item through the typed overload
        /// at the end of the file. It is the one method here with no empty-contact-id check.
        /// </summary>
        private void StatAgentDialing(string contactId, string agentId, string teamId)
        {
            this.Monitoring.Log(string.Format("AgentDialing {0}", contactId), "Stats");

            ZalriRex.Data.AgentDialing obj = new ZalriRex.Data.AgentDialing();

            this.PrepareAgentEvent(obj, agentId);

            obj.ContactId = contactId;
            obj.TeamId = teamId;

            this.StatAgentDialing(obj);
        }

        /// <summary>
        /// Stamps the event with the agent id through PrepareAgentEvent, then attaches the contact
        /// id.
        /// </summary>
        private void StatAgentUnreachable(string contactId, string agentId)
        {
            if(String.IsNullOrEmpty(contactId))
                return;

            this.Monitoring.Log(string.Format("AgentUnreachable {0}", contactId), "Stats");

            ZalriRex.Data.AgentUnreachable obj = new ZalriRex.Data.AgentUnreachable();

            this.PrepareAgentEvent(obj, agentId);

            obj.ContactId = contactId;
            
            this.StatAgentUnreachable(obj);
        }

        public void StatPhoneContactRecordingStart(string contactId, string fileName, string counter)
        {
            if (String.IsNullOrEmpty(contactId))
                return;

            // Auto-recording is recognised only when counter is exactly an empty string. A null
            // counter is not treated as auto-recording, although it still gets the file-name
            // fallback below.
            bool autorec = counter == string.Empty;
            // With no counter given, the text after the first dot becomes the counter:
            // "call.3.wav" gives "3", and "call.wav" gives "wav".
            if(String.IsNullOrEmpty(counter) && fileName != null && fileName.Contains("."))
            {
                string[] tmp = fileName.Split('.');
                if (tmp.Length > 1)
                    counter = tmp[1];
            }
            // A counter of "0" is reported as empty, so the first recording carries no suffix.
            if(counter == "0")
                counter = string.Empty;

            // Auto recordings also set "@@AutoRecordedMode0", which StatPhoneContactRecordingStop
            // checks later.
            if(autorec)
                this.m_DispatcherClient.SetItemData(Dispatcher.DispatcherItemTypes.DSPTCH_CONTACT, contactId, new string[] { "@@LastRecordingFile", "@@IsRecording", "@@AutoRecordedMode0" }, new object[] { fileName, true, true });
            else
                this.m_DispatcherClient.SetItemData(Dispatcher.DispatcherItemTypes.DSPTCH_CONTACT, contactId, new string[] { "@@LastRecordingFile", "@@IsRecording" }, new object[] { fileName, true });

            this.m_DispatcherClient.TriggerItem(Dispatcher.DispatcherItemTypes.DSPTCH_CONTACT, contactId, "@@RecordingStart", new string[] { fileName, counter });
            this.Monitoring.Log(string.Format("Recording start {0} {1} {2}", contactId, fileName, counter), "Stats");
        }

        public void StatPhoneContactRecordingStop(string contactId)
        {
            if (String.IsNullOrEmpty(contactId))
                return;

            if (this.m_DispatcherClient.GetItemData(Dispatcher.DispatcherItemTypes.DSPTCH_CONTACT, contactId, "@@AutoRecordedMode0") == null)
            {
                this.m_DispatcherClient.SetItemData(Dispatcher.DispatcherItemTypes.DSPTCH_CONTACT, contactId, "@@IsRecording", false);
                this.m_DispatcherClient.TriggerItem(Dispatcher.DispatcherItemTypes.DSPTCH_CONTACT, contactId, "@@RecordingStop");
                this.Monitoring.Log(string.Format("Recording stop {0}", contactId), "Stats");
            }
        }

        private void StatTempConsultStarted(string contactId, string destination, string agentId, string recId, bool destinationIsInternal = false)
        {
            if (String.IsNullOrEmpty(contactId))
                return;

            // The agent trigger runs before the destination is shortened, so it sees the original
            // string.
            this.m_DispatcherClient.TriggerItem(Dispatcher.DispatcherItemTypes.DSPTCH_AGENT, agentId, "@@ConsultationStart", new object[] { contactId, destination });

            // Splitting "sip:1234@host" on ':' and '@' gives three parts, and the middle one,
            // "1234", is kept. A plain "1234" gives one part and is stored unchanged.
            string[] destParts = destination.Split(':', '@');
            if(destParts.Length >= 3)
                destination = destParts[1];

            ZalriRex.Data.tempConsultNew obj = new ZalriRex.Data.tempConsultNew();
            
            this.PrepareContactEvent(obj, contactId);
            
            obj.Destination = destination;
            obj.DestinationIsInternal = destinationIsInternal;
            // The consulting agent is recorded as the originator of the consultation.
            obj.Originator = agentId;
            obj.RecordingId = recId;
            this.StatTempConsultStarted(obj);
        }

        /// <summary>
        /// Reports a reconnect to the given destination, with the agent stored as originator. No
        /// log line is written.
        /// </summary>
        private void StatReconnect(string contactId, string destination, string agentId)
        {
            if (String.IsNullOrEmpty(contactId))
                return;

            ZalriRex.Data.Reconnect obj = new ZalriRex.Data.Reconnect();

            this.PrepareContactEvent(obj, contactId);

            obj.Destination = destination;
            obj.Originator = agentId;

            this.StatReconnect(obj);
        }

        /// <summary>
        /// Reports whether the consultation connected and which agent was consulted.
        /// </summary>
        private void StatTempConsultProgress(string contactId, bool connected, string consultedAgent)
        {
            if(String.IsNullOrEmpty(contactId))
                return;

            ZalriRex.Data.tempConsultProgress obj = new ZalriRex.Data.tempConsultProgress();
            
            this.PrepareContactEvent(obj, contactId);
            
            obj.Connected = connected;
            obj.ConsultedAgent = consultedAgent;
            
            this.StatTempConsultProgress(obj);
        }

        private void StatTempConsultEnd(string contactId, string agentId, bool transfered)
        {
            if (String.IsNullOrEmpty(contactId))
                return;

            this.m_DispatcherClient.TriggerItem(Dispatcher.DispatcherItemTypes.DSPTCH_AGENT, agentId, "@@ConsultationStop", new object[] { contactId });

            ZalriRex.Data.tempConsultEnd obj = new ZalriRex.Data.tempConsultEnd();
            
            this.PrepareContactEvent(obj, contactId);
            obj.Transfer = transfered;
            
            this.StatTempConsultEnd(obj);
        }

        /// <summary>
        /// Reports a forward request. The requesting party's id is stored as AgentId.
        /// </summary>
        private void StatTempForwardStart(string contactId, string destination, string requestorId)
        {
            if(String.IsNullOrEmpty(contactId))
                return;

            ZalriRex.Data.tempForwardRequest obj = new ZalriRex.Data.tempForwardRequest();

            this.PrepareContactEvent(obj, contactId);

            obj.AgentId = requestorId;
            obj.Destination = destination;

            this.StatTempForwardStart(obj);
        }

        /// <summary>
        /// Reports whether the forward succeeded and whether it went to an external target.
        /// </summary>
        private void StatTempForwardResult(string contactId, bool success, bool external)
        {
            if(String.IsNullOrEmpty(contactId))
                return;

            ZalriRex.Data.tempForwardResult obj = new ZalriRex.Data.tempForwardResult();

            this.PrepareContactEvent(obj, contactId);

            obj.Transfered = success;
            obj.External = external;

            this.StatTempForwardResult(obj);
        }

        private void StatPhoneContactOverflow(ZalriRex.Data.Overflow obj)
        {
            this.m_DispatcherClient.TriggerItem(Dispatcher.DispatcherItemTypes.DSPTCH_CONTACT, obj.ContactId, "@@StatEvent", obj);
        }

        private void StatActivityClosed(Data.ActivityIsClosed obj)
        {
            this.m_DispatcherClient.TriggerItem(Dispatcher.DispatcherItemTypes.DSPTCH_CONTACT, obj.ContactId, "@@StatEvent", obj);
        }

        private void StatPhoneContactOffered(ZalriRex.Data.PhoneContactOffered obj)
        {
            this.m_DispatcherClient.TriggerItem(Dispatcher.DispatcherItemTypes.DSPTCH_CONTACT, obj.ContactId, "@@StatEvent", obj);
        }

        private void StatPhoneContactAccepted(Data.PhoneContactAccepted obj)
        {
            this.m_DispatcherClient.TriggerItem(Dispatcher.DispatcherItemTypes.DSPTCH_CONTACT, obj.ContactId, "@@StatEvent", obj);
        }

        private void StatPhoneContactRinging(Data.PhoneContactRinging obj)
        {
            m_DispatcherClient.TriggerItem(Dispatcher.DispatcherItemTypes.DSPTCH_CONTACT, obj.ContactId, "@@StatEvent", obj);
        }

        private void StatSetCustomerId(Data.SetCustomerId obj)
        {
            this.m_DispatcherClient.TriggerItem(Dispatcher.DispatcherItemTypes.DSPTCH_CONTACT, obj.ContactId, "@@StatEvent", obj);
        }

        private void StatSetContactListId(Data.SetContactListId obj)
        {
            this.m_DispatcherClient.TriggerItem(Dispatcher.DispatcherItemTypes.DSPTCH_CONTACT, obj.ContactId, "@@StatEvent", obj);
        }

        private void StatPhoneContactDialing(Data.PhoneContactDialing obj)
        {
            this.m_DispatcherClient.TriggerItem(Dispatcher.DispatcherItemTypes.DSPTCH_CONTACT, obj.ContactId, "@@StatEvent", obj);
        }

        private void StatPhoneContactConnected(Data.PhoneContactConnected obj)
        {
            this.m_DispatcherClient.TriggerItem(Dispatcher.DispatcherItemTypes.DSPTCH_CONTACT, obj.ContactId, "@@StatEvent", obj);
        }

        private void StatPhoneContactDisconnected(Data.ContactDisconnected obj)
        {
            this.m_DispatcherClient.TriggerItem(Dispatcher.DispatcherItemTypes.DSPTCH_CONTACT, obj.ContactId, "@@StatEvent", obj);
        }

        private void StatPhoneContactHeld(Data.ContactHeld obj)
        {
            this.m_DispatcherClient.TriggerItem(Dispatcher.DispatcherItemTypes.DSPTCH_CONTACT, obj.ContactId, "@@StatEvent", obj);
        }

        private void StatPhoneContactIVRStarted(Data.StartIVR obj)
        {
            this.m_DispatcherClient.TriggerItem(Dispatcher.DispatcherItemTypes.DSPTCH_CONTACT, obj.ContactId, "@@StatEvent", obj);
        }

        private void StatPhoneContactIVRInfo(Data.IVRInfo obj)
        {
            this.m_DispatcherClient.TriggerItem(Dispatcher.DispatcherItemTypes.DSPTCH_CONTACT, obj.ContactId, "@@StatEvent", obj);
        }

        private void StatPhoneContactIVREnded(Data.EndIVR obj)
        {
            this.m_DispatcherClient.TriggerItem(Dispatcher.DispatcherItemTypes.DSPTCH_CONTACT, obj.ContactId, "@@StatEvent", obj);
        }

        private void StatPhoneContactAmdResult(Data.AnswerMachineInfo obj)
        {
            this.m_DispatcherClient.TriggerItem(Dispatcher.DispatcherItemTypes.DSPTCH_CONTACT, obj.ContactId, "@@StatEvent", obj);
        }

        private void StatPhoneContactAmdAnalysisStarted(Data.AnswerMachineDetectionStart obj)
        {
            this.m_DispatcherClient.TriggerItem(Dispatcher.DispatcherItemTypes.DSPTCH_CONTACT, obj.ContactId, "@@StatEvent", obj);
        }

        private void StatPhoneContactSetLanguage(Data.SetLanguage obj)
        {
            this.m_DispatcherClient.TriggerItem(Dispatcher.DispatcherItemTypes.DSPTCH_CONTACT, obj.ContactId, "@@StatEvent", obj);
        }

        private void StatPhoneContactQueueStarted(Data.Enqueue obj)
        {
            this.m_DispatcherClient.TriggerItem(Dispatcher.DispatcherItemTypes.DSPTCH_CONTACT, obj.ContactId, "@@StatEvent", obj);
        }

        private void StatPhoneContactQueueEnded(Data.Dequeue obj)
        {
            this.m_DispatcherClient.TriggerItem(Dispatcher.DispatcherItemTypes.DSPTCH_CONTACT, obj.ContactId, "@@StatEvent", obj);
        }

        /// <summary>
        /// Publishes a QueuePositionChanged event the same way as the other contact-scoped
        /// overloads.
        /// </summary>
        private void StatPhoneContactQueuePositionChanged(Data.QueuePositionChanged obj)
        {
            this.m_DispatcherClient.TriggerItem(Dispatcher.DispatcherItemTypes.DSPTCH_CONTACT, obj.ContactId, "@@StatEvent", obj);
        }

        private void StatAgentProcessing(Data.AgentProcessing obj)
        {
            this.m_DispatcherClient.TriggerItem(Dispatcher.DispatcherItemTypes.DSPTCH_CONTACT, obj.ContactId, "@@StatEvent", obj);
        }

        private void StatAgentVoiceDisconnected(Data.VoiceDisconnected obj)
        {
            this.m_DispatcherClient.TriggerItem(Dispatcher.DispatcherItemTypes.DSPTCH_CONTACT, obj.ContactId, "@@StatEvent", obj);
        }

        /// <summary>
        /// The only typed overload here keyed on the agent. It triggers on the agent's item through
        /// AgentId, which PrepareAgentEvent filled.
        /// </summary>
        private void StatAgentDialing(ZalriRex.Data.AgentDialing obj)
        {
            this.m_DispatcherClient.TriggerItem(ZalriRex.Dispatcher.DispatcherItemTypes.DSPTCH_AGENT, obj.AgentId, "@@StatEvent", obj);
        }
    }
}
