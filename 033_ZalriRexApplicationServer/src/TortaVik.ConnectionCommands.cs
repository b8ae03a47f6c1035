/*
 * Handles dispatcher triggers by turning agent commands into operations on conversations. Most
 * handlers take a connection id from the parameters and read the connection's "@@LowerLevelInfo"
 * item data, which holds the conversation id. They look that conversation up in m_Core, find the
 * agent's party by address, and then hang up, hold, retrieve, alternate, conference, transfer or
 * forward it. The external spy handler starts or stops a monitoring call and keeps the spy
 * conversation in the original conversation's user data so a later stop trigger can clear it. The
 * voice listening handlers and HandleNumberFormat also catch and log their own exceptions, and
 * HandleNumberFormat falls back to the unchanged destination.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using ZalriRex.Dispatcher;
using ZalriRex.Admin;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Diagnostics;

namespace ZalriRex.ApplicationServer
{
    public partial class TortaVik : ICtiController
    {
        #region Dispatcher Trigger event handlers
        /// <summary>
        /// Receives the connection id as a plain string in parameters and picks how much of the
        /// conversation to clear from the agent party's state and role. Lookups that find no
        /// conversation or no conversation id end the handler without action.
        /// </summary>
        void OnDoHangup(DispatcherItemTypes item, string itemId, string triggerId, object parameters)
        {
            if (item == DispatcherItemTypes.Agent)
            {
                var connId = (string)parameters;
                Monitoring.Log(String.Format("OnDoHangup {0} {1}", itemId, connId), "DispatcherEvt");

                // Asks for two keys in one call, so the result is an object array in key order;
                // element 0 is the lower-level info value used as the conversation id.
                object[] initParams = (object[])m_DispatcherClient.GetItemData(DispatcherItemTypes.Connection, connId, new string[] { "@@LowerLevelInfo", "@@Preview" });
                string conversationId = initParams[0] as string;
                if (!string.IsNullOrEmpty(conversationId))
                {
                    var conv = m_Core.GetConversation(conversationId);

                    if (conv != null)
                    {
                        var party = conv.GetPartyByAddress(itemId);
                        
                        if (party != null)
                        {
                            // State is tested before role, so a party that has not answered yet is
                            // cleared with 480 whatever role it holds.
                            if (party.State == PartyState.Waiting || party.State == PartyState.Ringing)
                            {
                                //agent tried to cancel the pending call - use NoAnswer response code.
                                conv.Clear(party, 480);
                            }
                            else if (m_Settings.ConsultationModelIsFull && party.IsRoleConsultedAgent)
                            {
                                // Under the full consultation model only the consulted agent's
                                // party is cleared, and the conversation is left to the other
                                // parties.
                                conv.Clear(party, 409); //Conflict
                            }
                            else if (party.IsRoleCustomer)
                            {
                                //customer went away - mark agent as available
                                if (party.IsRoleAgent)
                                    conv.SetUserData(ConversationExtraData.AgentReleased, party.Address);
                                // A parameterless Clear drops the whole conversation;
                                // AgentReleased is written first so the released agent's address
                                // is already recorded when clearing starts.
                                conv.Clear();
                            }
                            else
                            {
                                //hangup by an agent (agent or consulted agent).
                                var activity = conv.GetUserData(ConversationExtraData.Activity) as IActivity;
                                // All three conditions must hold, meaning an activity with a
                                // postprocessor and a customer still present; only then is the
                                // customer party cleared instead of the hanging-up agent.
                                if (activity != null && activity.Postprocessor != null && conv.Customer != null)
                                {
                                    //stay with the customer for the postprocessing
                                    conv.Clear(conv.Customer);
                                }
                                else
                                {
                                    var masterAgent = conv.Announcer; //the previous/master agent (used for announcement, consultation or bridging)
                                    // With an announcer present, both it and the hanging-up agent
                                    // are cleared with 409, the announcer first; without one, only
                                    // the hanging-up party is cleared with the default code.
                                    if (masterAgent != null)
                                    {
                                        conv.Clear(masterAgent, 409); // Conflict - avoid post agent release from admin
                                        conv.Clear(party, 409);
                                    }
                                    else
                                    {
                                        conv.Clear(party);
                                    }
                                }
                            }
                        }
                        else
                        {
                            //If at least one of the parties clears the call, clear the conversation.
                            if (!m_Settings.SecureManualCalls)
                            { 
                                // Reached when itemId matches no party in the conversation; with
                                // SecureManualCalls set the hangup trigger is ignored entirely.
                                conv.Clear();
                            }
                        }
                    }
                 }
            }
        }

        /// <summary>
        /// Chooses a music-on-hold class, stores it as the "x-cr-moh" property and then holds the
        /// agent's party. The class comes from the CRIVRmusic property first, or else from the
        /// activity's HoldPrompt and then its MusicPrompt. Each candidate is resolved through
        /// m_Admin.GetMohClass with the CRIVRlan language property.
        /// </summary>
        void OnDoHold(DispatcherItemTypes item, string itemId, string triggerId, object parameters)
        {
            if (item == DispatcherItemTypes.Agent)
            {
                var connId = (string)parameters;
                Monitoring.Log(String.Format("OnDoHold {0} {1}", itemId, connId), "DispatcherEvt");

                // With a single key, GetItemData returns the value itself, not the array seen in
                // OnDoHangup.
                var conversationId = m_DispatcherClient.GetItemData(DispatcherItemTypes.Connection, connId, "@@LowerLevelInfo") as string;
                var conv = m_Core.GetConversation(conversationId);
                if (conv != null)
                {
                    var party = conv.GetPartyByAddress(itemId);
                    if (party != null)
                    {
                        String mohClass = null;
                        mohClass = conv.Properties["CRIVRmusic"];
                        // The activity prompts are consulted only when CRIVRmusic is empty; a
                        // non-empty CRIVRmusic that maps to no class leaves x-cr-moh unset rather
                        // than falling back.
                        if (!string.IsNullOrEmpty(mohClass))
                        {
                            if (!string.IsNullOrEmpty(m_Admin.GetMohClass(mohClass, conv.Properties["CRIVRlan"])))
                            {
                                conv.Properties.Add("x-cr-moh", m_Admin.GetMohClass(mohClass, conv.Properties["CRIVRlan"]));
                            }
                        }
                        else
                        {
                            var activity = conv.GetUserData(ConversationExtraData.Activity) as IActivity;
                            if (activity != null)
                            {
                                // MusicPrompt is tried only when HoldPrompt resolves to an empty
                                // class for the current language.
                                if (!string.IsNullOrEmpty(m_Admin.GetMohClass(activity.HoldPrompt, conv.Properties["CRIVRlan"])))
                                {
                                    conv.Properties.Add("x-cr-moh", m_Admin.GetMohClass(activity.HoldPrompt, conv.Properties["CRIVRlan"]));
                                }
                                else if (!string.IsNullOrEmpty(m_Admin.GetMohClass(activity.MusicPrompt, conv.Properties["CRIVRlan"])))
                                {
                                    conv.Properties.Add("x-cr-moh", m_Admin.GetMohClass(activity.MusicPrompt, conv.Properties["CRIVRlan"]));
                                }
                            }
                        }
                        // Hold is issued whether or not a class was found, so property setup must
                        // finish before this call.
                        conv.Hold(party);
                    }
                }
            }
        }

        /// <summary>
        /// If the agent is a party of the conversation, that party is simply retrieved. Otherwise
        /// the agent is called back in: a destination is built for the agent's station and dialled
        /// from the party the conversation reports as waiting to be retrieved.
        /// </summary>
        void OnDoRetrieve(DispatcherItemTypes item, string itemId, string triggerId, object parameters)
        {
            if (item == DispatcherItemTypes.Agent)
            {
                var connId = (string)parameters;
                Monitoring.Log(String.Format("OnDoRetrieve {0} {1}", itemId, connId), "DispatcherEvt");

                var conversationId = m_DispatcherClient.GetItemData(DispatcherItemTypes.Connection, connId, "@@LowerLevelInfo") as string;
                var conv = m_Core.GetConversation(conversationId);
                if (conv != null)
                {
                    var party = conv.GetPartyByAddress(itemId);

                    if (party != null)
                    {
                        conv.Retrieve(party);
                    }
                    else
                    {
                        // location stays null when m_LocationAgentLookup has no entry for itemId,
                        // and InterpretDestination then receives a null location.
                        var uri = m_Core.UriByAssociationId(itemId);
                        var location = null as string;
                        m_LocationAgentLookup.TryGetValue(itemId, out location);
                        // The interpreted raw destination gets AgentSpecialHeader appended, and
                        // uri is reused to hold the final dial string.
                        uri = IncludeHeaders(InterpretDestination(uri, location, null).RawValue, m_Settings.AgentSpecialHeader);

                        var toBeRetrieved = conv.GetToBeRetrieved();
                        // When the conversation has nothing waiting to be retrieved, the trigger
                        // has no effect.
                        if (toBeRetrieved != null)
                        {
                            conv.MakeCall(toBeRetrieved, new Destination(uri, PartyRole.Agent, itemId, false), true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolves conversation and party the same way as OnDoHold; unknown connections or agents
        /// not in the conversation are ignored.
        /// </summary>
        void OnDoAlternate(DispatcherItemTypes item, string itemId, string triggerId, object parameters)
        {
            if (item == DispatcherItemTypes.Agent)
            {
                var connId = (string)parameters;
                Monitoring.Log(String.Format("OnDoAlternate {0} {1}", itemId, connId), "DispatcherEvt");

                var conversationId = m_DispatcherClient.GetItemData(DispatcherItemTypes.Connection, connId, "@@LowerLevelInfo") as string;
                var conv = m_Core.GetConversation(conversationId);
                if (conv != null)
                {
                    var party = conv.GetPartyByAddress(itemId);
                    if (party != null)
                    {
                        conv.Alternate(party);
                    }
                }
            }
        }

        void OnDoConference(DispatcherItemTypes item, string itemId, string triggerId, object parameters)
        {
            if (item == DispatcherItemTypes.Agent)
            {
                var connId = (string)parameters;
                Monitoring.Log(String.Format("OnDoConference {0} {1}", itemId, connId), "DispatcherEvt");

                var conversationId = m_DispatcherClient.GetItemData(DispatcherItemTypes.Connection, connId, "@@LowerLevelInfo") as string;

                var conv = m_Core.GetConversation(conversationId);
                if (conv != null)
                {
                    var party = conv.GetPartyByAddress(itemId);
                    if (party != null)
                    {
                        // A real conference needs more than two parties; with two or fewer, the
                        // request is treated as a retrieve of the agent's own party.
                        if (conv.Parties.Length > 2)
                            conv.Conference(party);
                        else
                            OnDoRetrieve(item, itemId, null, parameters);
                    }
                    else if (conv.Parties.Length == 1)
                    {
                        // When the agent is not in a one-party conversation, for example a
                        // customer left alone on hold, OnDoRetrieve takes its branch for absent
                        // agents and dials the agent back to that party.
                        OnDoRetrieve(item, itemId, null, parameters);
                    }
                }
            }
            
        }
        
        /// <summary>
        /// The application makes a spy call from outside the CR AS
        /// </summary>
        /// <param name="item">Type of the dispatcher item</param>
        /// <param name="monitorId">Identifier of the spy party (AgentId)</param>
        /// <param name="triggerId">Name of the trigger that originated this call</param>
        /// <param name="parameters">array of strings with parameters both needed and optional</param>
        void OnExternalSpy(DispatcherItemTypes item, string monitorId, string triggerId, object parameters)
        {
            // The parameter count selects the mode: one element stops spying, and two or more
            // start it with para[1] as the action and the optional para[2] as the spy option.
            if (item == DispatcherItemTypes.Agent)
            {
                var para = parameters as string[];


                // A missing or empty array is logged and dropped before any lookup happens.
                if (para == null || para.Length < 1)
                {
                    Monitoring.Log(String.Format("OnExternalSpy {0}: Not enough parameters!", monitorId), "TortaVik");
                    return;
                }
                var connectionId = para[0]; //no check required since always exists.

                var conversationId = m_DispatcherClient.GetItemData(DispatcherItemTypes.Connection, connectionId, "@@LowerLevelInfo") as string;

                var conv = m_Core.GetConversation(conversationId);

                //Check if this is a 'stop spy' trigger
                if (para.Length < 2)
                {
                    // Stop mode: a stored spy conversation is cleared; failing that, the first
                    // party holding the HoldServer role causes the agent to be retrieved, and the
                    // loop stops there.
                    if (conv == null)
                        return;

                    var oldSpyConv = conv.GetUserData(ConversationExtraData.SpyCallId) as ICtiConversation;
                    if (oldSpyConv != null)
                    {
                        oldSpyConv.Clear();
                    }
                    else
                    {
                        foreach (ICtiParty p in conv.AllParties)
                        {
                            if (p.IsRoleHoldServer)
                            {
                                conv.Retrieve(conv.Agent);
                                break;
                            }
                        }
                    }
                    return;
                }

                // action doubles as the access number dialled for the monitor and as the argument
                // passed to Hold in the "H" case.
                string action = para[1];
                string param = null;

                if (para.Length > 2)
                {
                    param = para[2];
                }

                Monitoring.Log(String.Format("OnExternalSpy {0} {1}", monitorId, connectionId), "TortaVik");

                // Start mode needs both the conversation and a party for monitorId inside it;
                // otherwise nothing further happens after the log above.
                if (conv != null)
                {
                    var mon = conv.GetPartyByAddress(monitorId);

                    if (mon != null)
                    {
                        // Option "H" places no spy call: it forgets any stored spy conversation
                        // and holds the monitor party, passing action to Hold.
                        if (param == "H")
                        {
                            conv.SetUserData(ConversationExtraData.SpyCallId, null);
                            conv.Hold(mon, action);

                        }
                        else
                        {
                            var monitorIdValue = null as string;
                            var monitorUri = null as string;


                            // The monitor zone supplies both the monitor id and the monitoring
                            // resource uri; both must be non-empty or the spy call is abandoned
                            // with a log entry.
                            var monZone = conv.MonitorId;
                            if (monZone != null)
                            {
                                monitorIdValue = monZone.MonitorId;
                                monitorUri = conv.GetResourceUri(ResourceRole.Monitoring, monZone);
                            }

                            if (string.IsNullOrEmpty(monitorIdValue))
                            {
                                Monitoring.Log("Could not start 'OnExternalSpy' because there is no x-cr-mon property", "TortaVik");
                                return;
                            }
                            if (string.IsNullOrEmpty(monitorUri))
                            {
                                Monitoring.Log("Could not start 'OnExternalSpy' because there is no accessible monitoring resource", "TortaVik");
                                return;
                            }

                            // monitorIdValue is reused to hold the full destination: uri
                            // "sip:mon", id "42" and param "L" give
                            // "sip:mon?x-cr-mon=42&x-cr-spyoptions=L", while an empty param omits
                            // the options part.
                            monitorIdValue = String.Format("{0}?x-cr-mon={1}{2}", monitorUri, monitorIdValue,
                                string.IsNullOrEmpty(param) ? string.Empty : "&x-cr-spyoptions=" + param);

                            Monitoring.Log(String.Format("OnExternalSpy destination set to {0}", monitorIdValue), "TortaVik");

                            // parameters1 holds the headers sent with the new call, and max holds
                            // extra data for the new conversation: the original id, the
                            // silent-intervention flag and the resolved access number.
                            NameValueCollection parameters1 = new NameValueCollection();
                            SortedList<ConversationExtraData, object> max = new SortedList<ConversationExtraData, object>();

                            max[ConversationExtraData.SpyOriginalConversationId] = conv.Id; //ORIGINAL CONVERSATION ID

                            max[ConversationExtraData.IsSilentIntervention] = conv.GetUserData(ConversationExtraData.SilentIntervention); //FLAG TO AVOID PLAYING PUBLISHED ACTIVITY

                            var accessNumber = action;
                            // The access number is interpreted against the monitor party's
                            // location, then AgentSpecialHeader and "x-cr-acc" with the server id
                            // are appended.
                            accessNumber = IncludeHeaders(InterpretDestination(accessNumber, mon.Location, null).RawValue, m_Settings.AgentSpecialHeader, "x-cr-acc=" + m_Settings.ServerId);

                            max[ConversationExtraData.Destination] = accessNumber;

                            if (!String.IsNullOrEmpty(m_Settings.HttpServerRoot))
                                parameters1.Add("x-cr-hsr", m_Settings.HttpServerRoot);
                            parameters1.Add("x-cr-acdagt", monitorId);
                            parameters1.Add("x-cr-con", connectionId);
                            parameters1.Add("x-cr-spyid", conv.Id);


                            // result.Conversation is stored on the original conversation whatever
                            // IsSuccess reports; a later one-parameter stop trigger clears
                            // whatever is stored there.
                            var result = m_Core.MakeCall(new Destination(monitorIdValue, PartyRole.ExternalMon, "externalmon", false), this, parameters1, max, true);
                            //store association between agent and spy call conv id
                            conv.SetUserData(ConversationExtraData.SpyCallId, result.Conversation);
                            if (!result.IsSuccess)
                                Monitoring.Log(result.Description, "TortaVik");
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Marks the conversation as an external transfer that the given agent started, optionally
        /// stops recording, and then either moves the customer into a consulted conversation or
        /// transfers the party directly.
        /// </summary>
        void OnDoTransfer(DispatcherItemTypes item, string transferredId, string triggerId, object parameters)
        {
            if (item == DispatcherItemTypes.Agent)
            {
                var connId = (string)parameters;
                Monitoring.Log(String.Format("OnDoTransfer {0} {1}", transferredId, connId), "DispatcherEvt");

                var conversationId = m_DispatcherClient.GetItemData(DispatcherItemTypes.Connection, connId, "@@LowerLevelInfo") as string;
                var conv = m_Core.GetConversation(conversationId);
                if (conv != null)
                {
                    ICtiParty party = conv.GetPartyByAddress(transferredId);
                    if (party != null)
                    {
                        // record the agent id of the transferring agent, will be needed for repeat of consultation
                        conv.SetUserData(ConversationExtraData.TransferFromParty, transferredId);
                        // These user data entries are set before either transfer path runs, so
                        // they are present on the conversation whichever branch follows.
                        conv.SetUserData(ConversationExtraData.ExternalTransferCall, true);

                        // Recording stops only when the setting is on and the consulted agent's
                        // address is literally "customer".
                        if (m_Settings.StopRecordingOnExternalTransfer)
                        {
                            ICtiParty consultedAgent = conv.ConsultedAgent;
                            if (consultedAgent != null && consultedAgent.Address == "customer")
                            {
                                conv.StopRecording( RecordingAuthorizationMode.ToCustomer);
                            }
                        }

                        // with a consulted conversation, hand the customer over to it
                        var consultedTransferConv = conv.GetUserData(ConversationExtraData.ConsultedTransferConversation) as string;
                        // Consulted path: the consulted conversation's customer is replaced by
                        // this conversation's customer, then this conversation's consulted agent
                        // is cleared with 487; that clear happens even when the consulted
                        // conversation id no longer resolves.
                        if (consultedTransferConv != null)
                        {
                            Monitoring.Log(string.Format("Consulted conversation id {0}", consultedTransferConv), "ActivityTransfer");
                            ICtiConversation cons = m_Core.GetConversation(consultedTransferConv);
                            if (cons != null)
                                cons.Replace(cons.Customer, conv.Customer);
                            conv.Clear(conv.ConsultedAgent, 487);
                        }
                        else
                        {
                            // Without a stored consulted conversation, the conversation performs
                            // the transfer of the party itself.
                            conv.Transfer(party);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Expects a string array of connection id and destination, and hands the cleaned
        /// destination to TransferRequested with the final flag set to true.
        /// </summary>
        void OnDoForward(DispatcherItemTypes item, string forwardedId, string triggerId, object parameters)
        {
            if (item == DispatcherItemTypes.Agent)
            {
                var p = parameters as string[];
                var connId = p[0];
                Monitoring.Log(String.Format("OnDoForward {0} {1}", forwardedId, connId), "DispatcherEvt");

                var conversationId = m_DispatcherClient.GetItemData(DispatcherItemTypes.Connection, p[0], "@@LowerLevelInfo") as string;
                var destination = p[1];
                if (destination != null)
                {
                    // Trim removes surrounding whitespace of any kind and Replace removes inner
                    // spaces, so " 0 12 34 " becomes "01234"; inner tabs are kept.
                    destination = destination.Trim().Replace(" ", string.Empty);
                }
                var conv = m_Core.GetConversation(conversationId);
                if (conv != null)
                {
                    var party = conv.GetPartyByAddress(forwardedId);
                    
                    if (party != null)
                    {
                        this.TransferRequested(conv, party, destination, true);
                    }
                }
            }
        }

        /// <summary>
        /// The first element is the campaign id, and up to three optional values follow; missing
        /// ones become null, so ["C1","X"] gives xcrcid "X" with xcrcr and xcrbl null.
        /// </summary>
        void OnEnterSearchMode(DispatcherItemTypes item, string itemId, string triggerId, object parameters)
        {
            if (item == DispatcherItemTypes.Agent)
            {
                var parms = parameters as string[];
                string campaignId = parms[0];
                string xcrcid = parms.Length > 1? parms[1]: null;
                string xcrcr = parms.Length > 2 ? parms[2] : null;
                string xcrbl = parms.Length > 3 ? parms[3] : null;

               var pluginId = null as string;
               // pluginId stays null when the campaign id is empty or no activity exists under it,
               // and the dial request is still dispatched with that null.
               if(!String.IsNullOrEmpty(campaignId))
               {
                   var activity = m_Admin.GetActivity(campaignId);
                   if (activity != null)
                   {
                       pluginId = activity.PluginId;
                   }
               }

               DispatchDialerSearchDial(itemId, campaignId, xcrcid, xcrcr, xcrbl,pluginId);
            }
        }
        /// <summary>
        /// Converts a destination from the campaign's number format into the format of the given
        /// location. The converted string is returned only when every lookup succeeds, the engines
        /// can convert, and the result is non-empty. Every other outcome, including a thrown
        /// exception, returns the input unchanged.
        /// </summary>
        string HandleNumberFormat(string destination, string campaignId, string location)
        {
            try
            {
                var campaign = m_Admin.GetCampaign(campaignId);
                if (campaign != null && !String.IsNullOrEmpty(campaign.NumberFormat))
                {
                    var nfm = m_Admin.GetNumberFormat(campaign.NumberFormat);
                    if (nfm != null)
                    {
                        var nfSite = m_Admin.GetLocation(location);
                        if (nfSite == null)
                        {
                            Monitoring.Log("No localtion found for " + location, "TortaVik");
                        }
                        else
                        {
                            var resultNfm = m_Admin.GetNumberFormat(nfSite.NumberFormat);
                            if (resultNfm == null)
                            {
                                Monitoring.Log("No number format found for " + nfSite.NumberFormat);
                            }
                            else if (nfm.Engine.CanConvertTo(resultNfm.Engine))
                            {
                                // Example: a campaign engine that can convert to the site's engine
                                // turns the stored number into the site's notation; an empty
                                // result is logged and discarded.
                                var after = nfm.Engine.ConvertTo(destination, resultNfm.Engine);

                                if (String.IsNullOrEmpty(after))
                                {
                                    Monitoring.Log(String.Format("Number format conversion returned empty string. Campaign NF: {0}, Location NF: {1}, Destination: {2}", nfm.Id, resultNfm.Id, destination), "TortaVik");
                                }
                                else
                                    return after;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Monitoring.Log(ex, "TortaVik");
            }

            return destination;
        }

        void OnVoiceListeningStart(DispatcherItemTypes item, string agentAddress, string triggerId, object parameters)
        {
            try
            {
                var origConvId = (string)parameters;
                var conv = m_Core.GetConversationByAssociationId(origConvId);
                if (conv != null)
                {
                    if (origConvId.Equals(agentAddress))
                    {
                        Monitoring.Log("Refusing listen request because target conversation is requestor's conversation!", "TortaVik");
                        return;
                    }
                    var activity = conv.GetUserData(ConversationExtraData.Activity) as IActivity;
                    // A conversation without an activity allows listening; only an activity with
                    // ListenAllowed false refuses it.
                    if (activity != null && !activity.ListenAllowed)
                    {
                        Monitoring.Log("Refusing listen request because target conversation's activity does not allow listening", "TortaVik");
                        try
                        {
                            m_DispatcherClient.SetAgentWarning(agentAddress, "Rejected listen request because activity does not allow listening!");
                        }
                        catch {}
                        return;
                    }

                    
                    try
                    {
                        Listen(conv, agentAddress, null); 
                    }
                    catch 
                    {
                        // The nested try keeps a failing warning or trigger call from reaching the
                        // outer catch, so a Listen failure is never logged there.
                        try
                        {
                        m_DispatcherClient.SetAgentWarning(agentAddress, "Voice listen failed! Please, check your station.");
                        m_DispatcherClient.TriggerItem(DispatcherItemTypes.Agent, agentAddress, "@@DisableVoiceListen", null);
                        }
                        catch {}
                    }
                }
            }
            catch (Exception ex)
            {
                Monitoring.Log(ex.ToString(), "TortaVik");
            }
        }

        void OnVoiceListeningStop(DispatcherItemTypes item, string agentAddress, string triggerId, object parameters)
        {
            try
            {
                // The listening call is found under the agent's own association id; the
                // SpyOriginalConversationId link is removed before the whole conversation is
                // cleared, and nothing happens when no conversation is found.
                var conv = m_Core.GetConversationByAssociationId(agentAddress);
                if (conv != null)
                {
                    conv.RemoveUserData(ConversationExtraData.SpyOriginalConversationId);
                    conv.Clear();
                }

            }
            catch (Exception ex)
            {
                Monitoring.Log(ex.ToString(), "TortaVik");
            }
        }


        #endregion

    }
}
