/*
 * Reacts to party state events in a CTI voice conversation (held, ringing, dialing, hidden
 * connected or disconnected), tracks conference state, and finishes pending consultations. The
 * conversation's user data, keyed by ConversationExtraData, is the shared state between handlers:
 * EvtPartyDialing sets the contact ID, customer GUID and cached activity, and the ringing and held
 * handlers read them later. Each dialing party gets a timeout in m_Delayer under a key built from
 * the conversation Id and the party's sequence number, and EvtPartyRinging passes that same key to
 * m_Delayer.Set with the ring-time timeout. EvtPartyHeld schedules FinalizeConsult through the
 * delayer, and FinalizeConsult uses a consult destination and requestor that must already be
 * stored in the conversation. Results go out through the dispatcher client, Stat* reporting calls
 * and Monitoring logs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using ZalriRex;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Dispatcher;
using System.Reflection;
using ZalriRex.ApplicationServer;
using ZalriRex.Admin;
using ZalriRex.Tools.Collections;

namespace ZalriRex.ApplicationServer
{
    public partial class TortaVik : ICtiController
    {
        /// <summary>
        /// Unpacks an object array and forwards it to one of two request handlers. A null state, a
        /// non-array state or an array that is too short throws inside the try and is ignored, as
        /// is any exception from the handlers.
        /// </summary>
        void FinalizeConsult2(object state)
        {
           
            try
            {
                object[] data = state as object[];


                // The type of element zero selects the shape. For example,
                // {DispatcherItemTypes.Contact, "a", "b", x} goes to OnDoNewCall, while {"a", "b",
                // "c"} goes to OnDoVoiceConsultationCall with three strings.
                if (data[0] is DispatcherItemTypes)
                {

                    OnDoNewCall(
                     (DispatcherItemTypes)data[0], 
                     data[1] as string, 
                     data[2] as string, 
                     data[3]
                 );
                }
                else
                {

                    OnDoVoiceConsultationCall(
                                            data[0] as string,
                                            data[1] as string,
                                            data[2] as string
                    );
                }
            }
            catch { } 
        }

        /// <summary>
        /// Runs from the delayer that EvtPartyHeld schedules, with the conversation as state. It
        /// places the consultation call only if a destination and requestor are pending, the
        /// requestor is holding every party, and the destination passes m_Core validation.
        /// </summary>
        void FinalizeConsult(object state)
        {
            try
            {
                ICtiConversation conversation = state as ICtiConversation;

                Destination destination = conversation.GetUserData(ConversationExtraData.EXTRADATA_Destination) as Destination;
                ICtiParty consultRequestor = conversation.GetUserData(ConversationExtraData.EXTRADATA_ConsultRequestor) as ICtiParty;

                // Both values are cleared before any checks run. A held event therefore uses a
                // pending consultation at most once: if it is rejected or invalid, it is not
                // retried on the next hold unless both values are stored again.
                conversation.SetUserData(ConversationExtraData.EXTRADATA_ConsultRequestor, null);
                conversation.SetUserData(ConversationExtraData.EXTRADATA_Destination, null);

                if (consultRequestor != null && destination != null)
                {
                    // If the requestor is not holding everyone, the consultation is dropped and
                    // only a log line is written. The pending data has already been cleared.
                    if (conversation.IsHoldingEveryone(consultRequestor))
                    {
                        // An invalid destination only produces a warning to the requestor's agent
                        // address. A failure to send that warning is ignored.
                        if (!m_Core.IsDestinationValid(destination.RawValue))
                        {
                            try
                            {
                                m_DispatcherClient.SetAgentWarning(consultRequestor.Address, "Consultation failed due to incorrect destination or lack of resource.");
                            }
                            catch
                            {
                            }
                        }
                        else
                        {
                            // Tags the conversation with this server's id before the outgoing leg
                            // is queued.
                            conversation.Properties.Add("x-cr-acc", m_Settings.ServerId);

                            // Carrier choice: if the destination needs a carrier, the fixed admin
                            // carrier is used and its code goes into "x-cr-prov". Otherwise an
                            // explicit CarrierIdentifier is looked up. If neither applies,
                            // carrierToUse stays null.
                            Carrier carrierToUse = null;
                            if (destination == null || destination.CarrierNeeded)
                            {
                                carrierToUse = m_Admin.GetCarrier("defaultcarrier++++++++++++++++++");
                                conversation.Properties.Add("x-cr-prov", carrierToUse.Code);
                            }
                            else if (destination != null && !string.IsNullOrEmpty(destination.CarrierIdentifier))
                            {
                                carrierToUse = m_Admin.GetCarrier(destination.CarrierIdentifier);
                            }

                            destination.ExternalLine = true;

                            // The confi flag passed to the delayed call is true only when the
                            // destination's role is PrivateParty.
                            bool confi = false;
                            if (destination.Role == PartyRole.PrivateParty)
                            {
                                confi = true;
                            }

                            // The call is not placed here. A DelayedConversationMakeCall is queued
                            // instead, and MakeCallPartyDone is given to it as the completion
                            // callback.
                            EnqueueDelayedRequest(new DelayedConversationMakeCall(this, conversation, consultRequestor, destination, confi, carrierToUse, MakeCallPartyDone), true);
                        }
                    }
                    else
                    {
                        Monitoring.Log("Rejecting consultation because the requestor is not holding all parties...", "TortaVik");
                    }
                }
            }
            catch (Exception ex)
            {
                Monitoring.Log(ex.ToString(), "TortaVik");
            }
        }


        /// <summary>
        /// Reports the hold to statistics and to the agent side, refreshes the allowed voice
        /// actions, then defers a consultation check for this conversation.
        /// </summary>
        public void EvtPartyHeld(ICtiConversation conversation, ICtiParty party)
        {
            string contactId = conversation.GetUserData(ConversationExtraData.EXTRADATA_ContactID) as string;

            // The contact ID may be null if no dialing handler stored one. It is passed on
            // unchanged.
            StatPhoneContactHeld(contactId);

            // The held notification goes to the conversation's agent address if there is an agent.
            // Otherwise it goes to the party's HeldByAssociationId. If neither exists, no held
            // notification is sent.
            ICtiParty agent = conversation.Agent;
            if (agent != null)
            {
                DispatchFutureAgentVoiceHeld(agent.Address, contactId, party.PublicSequenceNumber);
            }
            else if (party.HeldByAssociationId != null)
            {
                DispatchFutureAgentVoiceHeld(party.HeldByAssociationId, contactId, party.PublicSequenceNumber);
            }

            CheckAllowedVoiceActions(conversation);

            try
            {
                // Schedules FinalizeConsult with a null key and zero delay, so it runs through the
                // delayer rather than inline. Any exception while scheduling is ignored.
                m_Delayer.Add(null, conversation, 0, FinalizeConsult);
            }
            catch
            { }
        }

        /// <summary>
        /// Does the ringing work only when the party's state actually changed. Repeated events in
        /// the same state only log the progress step in the else branch.
        /// </summary>
        public void EvtPartyRinging(ICtiConversation conversation, ICtiParty party)
        {
            if (party.State != party.PreviousState)
            {
                Monitoring.Log(string.Format("Party {0}({3}) ringing in conversation {1} (controller {2})", party.DeviceDescription, conversation.Id, m_Settings.ServerId, party.Role), "TortaVik");

                string customerGuid = null;

                if (party.IsRoleCustomer)
                {
                    // Uses the same key format as EvtPartyDialing: conversation Id followed by
                    // sequence number. For example, "C12" and 3 give "C123". This addresses the
                    // timeout that dialing registered.
                    string idx = conversation.Id + party.SequenceNumber.ToString();

                    // The activity is taken from user data first. If it is missing, it is looked
                    // up by the "x-cr-act" property. A non-outbound activity becomes null through
                    // the cast.
                    var activity = conversation.GetUserData(ConversationExtraData.EXTRADATA_Activity) as OutboundActivity;
                    if (activity == null)
                    {
                        activity = m_Admin.GetActivity(conversation.Properties["x-cr-act"]) as OutboundActivity;
                    }

                    // RingTime is multiplied by 1000, so 25 gives 25000, the unit used by
                    // MainConnectionTimeout. A RingTime of zero or less keeps the default. Unlike
                    // the dialing handler, no minimum is applied here.
                    int connectionTimeout = m_Settings.MainConnectionTimeout;
                    if (activity != null && activity.RingTime > 0)
                    {
                        connectionTimeout = activity.RingTime * 1000;
                    }

                    // Updates the existing delayer entry for this party with the ringing timeout
                    // instead of adding a new callback.
                    m_Delayer.Set(idx, connectionTimeout);

                    if (party.IsRoleCustomer)
                    {
                        string contactId = conversation.GetUserData(ConversationExtraData.EXTRADATA_ContactID) as string;
                        StatPhoneContactRinging(contactId);

                        // Dialing progress and ringback are handled only when the conversation
                        // carries a call GUID.
                        string callGuid = conversation.GetUserData(ConversationExtraData.EXTRADATA_CallGuid) as string;

                        if (callGuid != null)
                        {
                            DispatchDialerSetCallProgress(callGuid, DialingState.Dialing, DialDisconnectionReason.Unknown);

                            // Ringback is considered only when the agent leg is active and no
                            // party with address "ringing" exists yet, so a second ringback leg is
                            // not started.
                            if (conversation.Agent != null && conversation.Agent.State == PartyState.Active && conversation.GetPartyByAddress("ringing") == null)
                            {
                                bool generateRingback = true;
                                // For remote early media, Send183SDP is called by reflection on
                                // the concrete conversation type. If it returns true, the agent
                                // already receives the remote media and no ringback is generated.
                                // If the method is missing or throws, the exception is logged and
                                // ringback stays enabled.
                                if (party.ProgressState == ProgressStep.RemoteEarlyMedia)
                                {
                                    try
                                    {
                                        object r = conversation.GetType().GetMethod("Send183SDP").Invoke(conversation, new object[] { conversation.Agent, party });
                                        if (r != null && (bool)r == true)
                                        {
                                            generateRingback = false;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Monitoring.Log(ex);
                                    }
                                }

                                // The ringback is a separate call from the agent to a "ringing"
                                // destination, checked by VerifyDestination. It is placed only
                                // when the RingbackResource setting is on.
                                if (m_Settings.RingbackResource && generateRingback)
                                {
                                    conversation.MakeCall(
                                        conversation.Agent,
                                        VerifyDestination(conversation, new Destination(string.Empty, PartyRole.Unknown, "ringing"))
                                    );
                                }
                            }
                        }
                    }
                }
                else if (party.IsRoleAgent)
                {
                    // An agent ringing with a known customer and customer GUID marks the customer
                    // contact as sent. Alerting and the Connection allowed-actions message go out
                    // only if InitialAgentConnection is not set.
                    customerGuid = conversation.GetUserData(ConversationExtraData.EXTRADATA_CustomerGUID) as string;
                   
                    if (!string.IsNullOrEmpty(customerGuid) && conversation != null && conversation.Customer != null)
                    {
                        conversation.SetUserData(ConversationExtraData.EXTRADATA_CustomerContactWasSent, true);
                        if (conversation.GetUserData(ConversationExtraData.EXTRADATA_InitialAgentConnection) == null)
                        {
                            DispatchAgentAlerting(party.Address, customerGuid);
                            DispatchContactVoiceAllowedActions(customerGuid, VoiceAllowedActions.Connection);
                        }
                    }

                    // Applies when the ringing agent party's address is "customer" and
                    // CustomerCallTcd is present. If the flag is true, the customer is sent to
                    // "systemhold" with the Hold role. If it is false, the customer is sent to
                    // "ringing".
                    if (party.Address == "customer" && conversation.GetUserData(ConversationExtraData.EXTRADATA_CustomerCallTcd) != null)
                    {
                        if ((bool)conversation.GetUserData(ConversationExtraData.EXTRADATA_CustomerCallTcd) == true)
                        {
                            conversation.MakeCall(
                                conversation.Customer,
                                VerifyDestination(conversation, new Destination(string.Empty, PartyRole.Hold, "systemhold"))
                            );
                        }
                        else
                        {
                            conversation.MakeCall(
                                conversation.Customer,
                                VerifyDestination(conversation, new Destination(string.Empty, PartyRole.Unknown, "ringing"))
                            );
                        }
                    }
                }
                else if (party.IsRoleConsultedAgent)
                {
                    // A consulted agent with no string ConsultationType is alerted with the
                    // customer GUID, and only in the full consultation model for a non-customer
                    // address. With a consultation type, the alert carries the contact ID instead.
                    if (!(conversation.GetUserData(ConversationExtraData.EXTRADATA_ConsultationType) is string))
                    {
                        if (m_Settings.ConsultationModelIsFull && !string.IsNullOrEmpty(party.Address) && party.Address != "customer")
                        {
                            customerGuid = conversation.GetUserData(ConversationExtraData.EXTRADATA_CustomerGUID) as string;

                            if (!string.IsNullOrEmpty(customerGuid) && conversation != null && conversation.Customer != null)
                            {
                                conversation.SetUserData(ConversationExtraData.EXTRADATA_CustomerContactWasSent, true);
                                DispatchConsultedAgentAlerting(party.Address, customerGuid);
                            }
                        }
                    }
                    else
                    {
                        DispatchConsultedAgentAlerting(party.Address, conversation.GetUserData(ConversationExtraData.EXTRADATA_ContactID) as string);
                    }

                    // Ringback for the active agent while the consulted agent rings. Unlike the
                    // customer branch, this does not check for an existing "ringing" party.
                    if (m_Settings.RingbackResource && conversation.Agent!=null && conversation.Agent.State == PartyState.Active)
                    {
                        conversation.MakeCall(
                            conversation.Agent,
                            VerifyDestination(conversation, new Destination(string.Empty, PartyRole.Unknown, "ringing"))
                        );
                    }
                }
            }
            else
            {
                Monitoring.Log(string.Format("Party {0} progressing[{3}] in conversation {1} (controller {2})", party.DeviceDescription, conversation.Id, m_Settings.ServerId, party.ProgressState), "TortaVik");

            }
        }

        /// <summary>
        /// Sets up the contact identity for the conversation, arms a per-party ClearMe timeout, and
        /// reports the dialing to statistics according to the party's role.
        /// </summary>
        public void EvtPartyDialing(ICtiConversation conversation, ICtiParty party)
        {
            Monitoring.Log(string.Format("Party {0}({3}) dialing in conversation {1} (controller {2})", party.DeviceDescription, conversation.Id, m_Settings.ServerId, party.Role), "TortaVik");

            // This key is shared with EvtPartyRinging, which updates the timeout registered under
            // it.
            string idx = conversation.Id + party.SequenceNumber.ToString();

            string customerGuid;
            string contactId = null;

            try
            {
                contactId = conversation.GetUserData(ConversationExtraData.EXTRADATA_ContactID) as string;
            }
            catch
            { }

            // The first dialing party in a conversation usually finds no contact ID. Worked
            // example: with CallGuid "g1", the contact ID becomes "g1" and the customer GUID
            // becomes "". A later party dialing in the same conversation finds "g1" and gets the
            // customer GUID "g1".
            if (contactId == null)
            {
                bool getCustomerFromConversation = false;
                try
                {
                    object bcc = conversation.GetUserData(ConversationExtraData.EXTRADATA_InternalGetCustomer);
                    if (bcc != null)
                    {
                        // The InternalGetCustomer flag is removed as soon as it is read, so it
                        // affects only this one dialing event.
                        conversation.RemoveUserData(ConversationExtraData.EXTRADATA_InternalGetCustomer);
                        getCustomerFromConversation = (bool)bcc;
                    }
                }
                catch { }

                // When the flag is true, no contact ID is stored and contactId stays null. This
                // skips the contact statistics block further down.
                if (!getCustomerFromConversation)
                {
                    contactId = conversation.GetUserData(ConversationExtraData.EXTRADATA_CallGuid) as string;

                    if (contactId == null)
                    {
                        // A fresh contact ID is generated only when the conversation has neither a
                        // contact ID nor a call GUID.
                        contactId = StatPhoneGetContactId();
                    }

                    conversation.SetUserData(ConversationExtraData.EXTRADATA_ContactID, contactId);
                }

                customerGuid = string.Empty;
            }
            else
            {
                customerGuid = contactId;
            }
            // CustomerGUID is overwritten on every dialing event, including with an empty string
            // for the first party.
            conversation.SetUserData(ConversationExtraData.EXTRADATA_CustomerGUID, customerGuid);

            if (party.IsRoleAgent)
            {
                // An agent leg is cleared by ClearMe after AgentConnectionTimeout unless something
                // updates or removes the entry first. CustomerContactWasSent is reset so the
                // ringing handler can set it again.
                m_Delayer.Add(idx, party, m_Settings.AgentConnectionTimeout, ClearMe);

                string aType = conversation.GetUserData(ConversationExtraData.EXTRADATA_ActivityType) as string;
                StatAgentDialing(customerGuid, party.Address, aType);

                conversation.SetUserData(ConversationExtraData.EXTRADATA_CustomerContactWasSent, false);
            }
            else if(party.IsRoleCustomer || party.IsRoleMonitoringServer)
            {
                // A dummy ringback for the agent is scheduled only when a positive delay is
                // configured and the conversation has an agent.
                if (m_Settings.GenerateDummyRingbackDelay > 0 && conversation.Agent != null)
                {
                    m_Delayer.Add(null, conversation.Agent, m_Settings.GenerateDummyRingbackDelay, GenerateRingback);
                }

                // Caches the looked-up activity, its id and its ListenAllowed flag in user data,
                // so later handlers can skip the admin lookup.
                OutboundActivity act = conversation.GetUserData(ConversationExtraData.EXTRADATA_Activity) as OutboundActivity;
                if (act == null)
                {
                    act = m_Admin.GetActivity(conversation.Properties["x-cr-act"]) as OutboundActivity;
                    if (act != null)
                    {
                        conversation.SetUserData(ConversationExtraData.EXTRADATA_ActivityId, act.Id);
                        conversation.SetUserData(ConversationExtraData.EXTRADATA_Activity, act);
                        conversation.SetUserData(ConversationExtraData.EXTRADATA_ListenAllowed, act.ListenAllowed);
                    }
                }

                // Same ring-time conversion as in the ringing handler, then raised to the
                // configured minimum. For example, RingTime 2 gives 2000, and with a minimum of
                // 5000 the timeout becomes 5000.
                int connectionTimeout = m_Settings.MainConnectionTimeout;
                if (act != null && act.RingTime > 0)
                {
                    connectionTimeout = act.RingTime * 1000;
                }

                if (connectionTimeout < m_Settings.MinimumConnectionTimeoutBeforeRing)
                {
                    connectionTimeout = m_Settings.MinimumConnectionTimeoutBeforeRing;
                }

                m_Delayer.Add(idx, party, connectionTimeout, ClearMe);

                // The reported ANI defaults to the party's DNIS. A ReportingANI user-data value
                // replaces it when present.
                string inboundAniToUse = party.DNIS;
                try
                {
                    if (conversation.GetUserData(ConversationExtraData.EXTRADATA_ReportingANI) != null)
                    {
                        inboundAniToUse = conversation.GetUserData(ConversationExtraData.EXTRADATA_ReportingANI) as string;
                    }
                }
                catch { }

                bool pauseRecordingOnStart = false;
                try
                {
                    if (conversation.GetUserData(ConversationExtraData.EXTRADATA_PauseRecordingOnStart) != null)
                    {
                        pauseRecordingOnStart = (bool)conversation.GetUserData(ConversationExtraData.EXTRADATA_PauseRecordingOnStart);
                    }
                }
                catch { }

                // Fills an empty "x-cr-rec" property from the RecordingId user data. Remove runs
                // before Add so the property is not added twice.
                if (string.IsNullOrEmpty(conversation.Properties["x-cr-rec"]))
                {
                    if (conversation.GetUserData(ConversationExtraData.EXTRADATA_RecordingId) != null)
                    {
                        conversation.Properties.Remove("x-cr-rec");
                        conversation.Properties.Add("x-cr-rec", conversation.GetUserData(ConversationExtraData.EXTRADATA_RecordingId).ToString());
                    }
                }
                // Cuts the recording id at the first dot. For example, "abc.wav" is reported as
                // "abc".
                string recordingId = conversation.Properties["x-cr-rec"];
                if (recordingId != null && recordingId.Contains("."))
                {
                    recordingId = recordingId.Substring(0, recordingId.IndexOf("."));
                }

                if (contactId != null)
                {
                    // The three requested fields come back in the order asked: index 0 is callback
                    // type, index 1 is UUI, index 2 is the manual flag. Each one is read only if
                    // the array is long enough. A failed cast leaves its default: -1 for cbtData,
                    // false for manual. A non-string UUI becomes null.
                    object[] ib = m_DispatcherClient.GetItemData(DispatcherItemTypes.Contact, contactId, "@@CallbackType", "@@UUI", "@@Manual");
                    int cbtData = -1;
                    try
                    {
                        if (ib != null && ib.Length >= 1 && ib[0] != null)
                        {
                            cbtData = (int)ib[0]; // callback type
                        }
                    }
                    catch { }
                    
                    string uuiToUse = string.Empty;
                    try
                    {
                        if (ib != null && ib.Length >= 2 && ib[1] != null)
                        {
                            uuiToUse = ib[1] as string;
                        }
                    }
                    catch { }

                    bool manual = false;
                    try
                    {
                        if (ib != null && ib.Length >= 3 && ib[2] != null)
                        {
                            manual = (bool)ib[2]; // manual preview
                        }
                    }
                    catch { }

                    // There are three reporting cases. With an outbound activity, its own mode is
                    // used, or Preview when the contact is flagged manual. With another activity
                    // found through "x-cr-act", Inbound mode is used with that activity's id and
                    // campaign. With no activity, Inbound mode is used with empty activity and
                    // campaign ids.
                    if (act != null)
                    {
                        StatPhoneContactDialing(
                            contactId,
                            party.IsRoleMonitoringServer,
                            inboundAniToUse,
                            party.ShortANI,
                            uuiToUse,
                            act.Id,
                            manual ? DialingMode.Preview : act.Mode,
                            act.CampaignId,
                            conversation.Id,
                            recordingId,
                            pauseRecordingOnStart,
                            cbtData,
                            !party.IsRoleMonitoringServer,
                            party.ResourceId,
                            act.PluginId
                        );
                    }
                    else
                    {
                        // Without an outbound activity, recording statistics start only if there
                        // is a recording id and the contact is not already marked @@IsRecording.
                        if (!string.IsNullOrEmpty(recordingId) && m_DispatcherClient.GetItemData(DispatcherItemTypes.Contact, contactId, "@@IsRecording") == null)
                        {
                            StatPhoneContactRecordingStart(contactId, recordingId, string.Empty);
                        }

                        IActivity dact = m_Admin.GetActivity(conversation.Properties["x-cr-act"]);
                        if (dact != null)
                        {
                            StatPhoneContactDialing(
                                contactId,
                                party.IsRoleMonitoringServer,
                                inboundAniToUse,
                                party.ShortANI,
                                uuiToUse,
                                dact.Id,
                                DialingMode.Inbound,
                                dact.CampaignId,
                                conversation.Id,
                                recordingId,
                                false,
                                cbtData,
                                !party.IsRoleMonitoringServer,
                                party.ResourceId,
                                dact.PluginId
                            );
                        }
                        else
                        {
                            StatPhoneContactDialing(
                                contactId,
                                party.IsRoleMonitoringServer,
                                inboundAniToUse,
                                party.ShortANI,
                                uuiToUse,
                                string.Empty,
                                DialingMode.Inbound,
                                string.Empty,
                                conversation.Id,
                                recordingId,
                                false,
                                cbtData,
                                !party.IsRoleMonitoringServer,
                                party.ResourceId
                            );
                        }
                    }
                    // The customer identifier and contact list are forwarded only when non-empty.
                    string customerIdentifier = conversation.GetUserData(ConversationExtraData.EXTRADATA_DispatcherUserData) as string;
                    if (!string.IsNullOrEmpty(customerIdentifier))
                    {
                        StatSetCustomerId(contactId, customerIdentifier);
                    }
                    string contactList = conversation.GetUserData(ConversationExtraData.EXTRADATA_ContactListId) as string;
                    if (!string.IsNullOrEmpty(contactList))
                    {
                        StatSetContactListId(contactId, contactList);
                    }

                    // With an active agent, the contact is also reported as processing by that
                    // agent. The sequence number comes from the party related to this one, and
                    // stays 0 if that lookup throws.
                    if (conversation.Agent != null && conversation.Agent.State==PartyState.Active)
                    {
                        int customerSeqNo = 0;
                        try
                        {
                            customerSeqNo = conversation.GetRelatedParty(party).PublicSequenceNumber;
                        }
                        catch
                        {

                        }
                        string aType = conversation.GetUserData(ConversationExtraData.EXTRADATA_ActivityType) as string;
                        string aid = conversation.GetUserData(ConversationExtraData.EXTRADATA_AgentActivityId) as string;
                        StatAgentProcessing(contactId, aid, customerSeqNo, aType);

                        try
                        {
                            // The monitoring group is sent at most once per conversation, because
                            // the "x-cr-mongroup" property it adds is checked first. The custom
                            // info goes to the customer either after SendMonGroupDelay or
                            // immediately. Any failure is ignored.
                            if (m_Settings.SendMonGroup &&
                            !conversation.Properties.Contains("x-cr-mongroup") &&
                            conversation.Customer != null &&
                            conversation.Properties["x-cr-act"] != null &&
                            conversation.Agent != null)
                            {
                                conversation.Properties.Add("x-cr-mongroup", conversation.Properties["x-cr-act"]);
                                if (m_Settings.SendMonGroupDelay > 0)
                                {
                                    m_Delayer.Add(null, conversation.Customer, m_Settings.SendMonGroupDelay, SendCustomInfo);
                                }
                                else
                                {
                                    conversation.Customer.SendCustomInfo();
                                }

                            }
                        }
                        catch
                        {

                        }
                    }
                }

                // Processing progress is reported for every customer or monitoring-server dialing.
                // The call GUID is passed even when it is null.
                DispatchDialerSetCallProgress(conversation.GetUserData(ConversationExtraData.EXTRADATA_CallGuid) as string, DialingState.Processing, DialDisconnectionReason.Unknown);
            }
            else if (party.IsRoleConsultedAgent)
            {
                string consultationType = conversation.GetUserData(ConversationExtraData.EXTRADATA_ConsultationType) as string;

                // In the full consultation model, a consulted agent with a real address is counted
                // as dialing. The activity type is included only when a consultation type is set.
                if (m_Settings.ConsultationModelIsFull && !string.IsNullOrEmpty(party.Address) && party.Address != "customer")
                {                   
                    string activityType = null;

                    if (consultationType != null)
                    {
                        activityType = conversation.GetUserData(ConversationExtraData.EXTRADATA_ActivityType) as string;
                    }

                    StatAgentDialing(customerGuid, party.Address, activityType);

                    conversation.SetUserData(ConversationExtraData.EXTRADATA_CustomerContactWasSent, false);
                }

                // The consulted leg gets a ClearMe timeout only when MainConnectionTimeout is
                // positive.
                if (m_Settings.MainConnectionTimeout > 0)
                {
                    m_Delayer.Add(idx, party, m_Settings.MainConnectionTimeout, ClearMe);
                }

                // Temporary-consult statistics are sent only when no consultation type is set. If
                // ShortDNIS is "consult", the conversation's activity is reported as the target.
                // Otherwise the party's DNIS is reported. Exceptions, such as a missing agent, are
                // ignored.
                if (consultationType == null)
                {
                    string recordingId = string.Empty;
                    try
                    {
                        recordingId = conversation.Properties["x-cr-rec"];
                    }
                    catch
                    { }

                    try
                    {
                        if (party.ShortDNIS.Equals("consult"))
                        {
                            StatTempConsultStarted(contactId, conversation.Properties["x-cr-act"], conversation.Agent.Address, recordingId);
                        }
                        else
                        {
                            StatTempConsultStarted(contactId, party.DNIS, conversation.Agent.Address, recordingId);
                        }
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Counts active parties and moves the conversation into or out of conference state. Agents
        /// are triggered only on a change, using the InConference flag. For example, three active
        /// parties in a conference trigger true once; dropping to two triggers false once.
        /// </summary>
        void CheckConferenceState(ICtiConversation conversation)
        {
            try
            {
                string cid = conversation.GetUserData(ConversationExtraData.EXTRADATA_ContactID) as string;

                int mustcount = 0;
                foreach (ICtiParty pt in conversation.Parties)
                {
                    if (pt.State == PartyState.Active)
                    {
                        mustcount++;
                    }
                }
                if (conversation.IsConference && mustcount >= 3)
                {
                    if (conversation.GetUserData(ConversationExtraData.EXTRADATA_InConference) == null || (bool)conversation.GetUserData(ConversationExtraData.EXTRADATA_InConference) == false)
                    {
                        conversation.SetUserData(ConversationExtraData.EXTRADATA_InConference, true);

                        if (conversation.Agent != null)
                        {
                            m_DispatcherClient.TriggerItem(Dispatcher.DispatcherItemTypes.Agent, conversation.Agent.Address, "@@VoiceConference", cid, true);
                        }

                        if (conversation.ConsultedAgent != null && conversation.ConsultedAgent.Address != "customer")
                        {
                            m_DispatcherClient.TriggerItem(Dispatcher.DispatcherItemTypes.Agent, conversation.ConsultedAgent.Address, "@@VoiceConference", cid, true);
                        }

                        // PreventPartyHoldInConference is reset when a conference starts. Its
                        // value at the time the conference ends is sent along with the false
                        // trigger.
                        conversation.SetUserData(ConversationExtraData.EXTRADATA_PreventPartyHoldInConference, false);
                    }
                }
                else
                {
                    // The exit notification is sent only if the conference was previously flagged.
                    // Without it, every non-conference call would trigger the agents.
                    if (conversation.GetUserData(ConversationExtraData.EXTRADATA_InConference) != null && (bool)conversation.GetUserData(ConversationExtraData.EXTRADATA_InConference) == true)
                    {
                        conversation.SetUserData(ConversationExtraData.EXTRADATA_InConference, false);
                        // Defaults to false when the flag was never set or is not a bool.
                        bool sForcedU = false;
                        try
                        {
                            if (conversation.GetUserData(ConversationExtraData.EXTRADATA_PreventPartyHoldInConference) != null)
                            {
                                sForcedU = (bool)conversation.GetUserData(ConversationExtraData.EXTRADATA_PreventPartyHoldInConference);
                            }
                        }
                        catch { }

                        if (conversation.Agent != null)
                        {
                            m_DispatcherClient.TriggerItem(Dispatcher.DispatcherItemTypes.Agent, conversation.Agent.Address, "@@VoiceConference", cid, false, sForcedU);
                        }

                        if (conversation.ConsultedAgent != null && conversation.ConsultedAgent.Address != "customer")
                        {
                            m_DispatcherClient.TriggerItem(Dispatcher.DispatcherItemTypes.Agent, conversation.ConsultedAgent.Address, "@@VoiceConference", cid, false, sForcedU);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Monitoring.Log(ex.ToString(), "TortaVik");
            }
        }

        /// <summary>
        /// When a hidden agent party connects, any stored availability data is consumed once and
        /// applied to that agent through the dispatcher.
        /// </summary>
        public void EvtHiddenPartyConnected(ICtiConversation conversation, ICtiParty party)
        {
            Monitoring.Log(string.Format("Hidden Party {0}({2}) connected in conversation {1}", party.DeviceDescription, conversation.Id, party.Role), "TortaVik");

            if (party.IsRoleAgent)
            {
                object agentAvailabilityData = conversation.GetUserData(ConversationExtraData.EXTRADATA_AgentAvailabilityData);
                if (agentAvailabilityData != null)
                {
                    conversation.RemoveUserData(ConversationExtraData.EXTRADATA_AgentAvailabilityData);

                    m_DispatcherClient.SetAgentAvailable(party.Address, agentAvailabilityData as IEnumerable<AgentMediaAvailability>);
                }
            }
        }

        /// <summary>
        /// When a PreConnection is configured, a hidden agent leg with an address that disconnects
        /// with any reason other than 499 forces the agent into pause, unless the agent is already
        /// paused.
        /// </summary>
        public void EvtHiddenPartyDisconnected(ICtiConversation conversation, ICtiParty party, int reason)
        {
            Monitoring.Log(string.Format("Hidden Party {0}({3}) disconnected in conversation {1} with reason {2}", party.DeviceDescription, conversation.Id, reason, party.Role), "TortaVik");

            if (!string.IsNullOrEmpty(m_Settings.PreConnection) && party.IsRoleAgent && !string.IsNullOrEmpty(party.Address) && reason != 499)
            {
                try
                {
                    // @@Pause is read as a string and parsed. A null or unparsable value throws,
                    // which is logged, and no pause is forced.
                    if (!bool.Parse(m_DispatcherClient.GetItemData(DispatcherItemTypes.Agent, party.Address, "@@Pause") as string))
                    {
                        m_DispatcherClient.TriggerItem(Dispatcher.DispatcherItemTypes.Agent, party.Address, "@@ForcePause", string.Format("Forced to pause because you dropped the line!"), -23);            
                    }
                }
                catch(Exception e) {
                    Monitoring.Log(e.ToString(), "TortaVik"); }
            }
        }
    }
}
