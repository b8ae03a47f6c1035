/*
 * Turns voice-call commands from agent HTTP requests into dispatcher calls and local contact-state
 * updates. Each ProcessAction handler reads the AgentStateMachine stored under the session key
 * "agent" and parses its string parameters. Positional values carry the destination and contact
 * id, and "key=value" pairs carry the extra fields. The handler then checks the input, updates
 * ContactInfo flags or session events, and forwards the command through m_Dispatcher, either as an
 * "@@" item trigger or a dedicated Do* method. Some handlers chain into others: trial and new
 * calls may divert to ProcessActionRequestCall, and reboot runs search mode and then contact
 * termination.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Data.SqlClient;
using System.Runtime.CompilerServices;
using System.Web;
using ZalriRex.Admin;
using ZalriRex.ApplicationServer;
using ZalriRex.Dispatcher;
using Belnolia.Client;
using Belnolia.Applications.AgentExtensions;
using System.Security.Cryptography;
using System.Net.Mail;
using System.Xml.Serialization;


namespace Belnolia.Applications
{
    public partial class ClientApp : ClientBaseApplication, IAgentExtensionRegistrar
    {
        /// <summary>
        /// Cancels a pending wrap-up close and leaves the agent with Extend disabled and a cleared
        /// progress display. The progress event carries an empty text, -1 for both numeric values
        /// and "sec" as the unit. The progress start of every contact is reset only when the
        /// session holds a valid agent; otherwise only the cancel, the Extend change and the event
        /// happen.
        /// </summary>
        private void HandleWrapupCloseCancel(IHttpSession session)
        {
            WrapupCloseCancel(session);
            EnableAction(session, CommandCodes.Extend, false, true);
            session.AddEvent(new AgentProgressEvent(CommandCodes.Extend.ToString(), string.Empty, -1, -1, "sec"));

            AgentStateMachine agent = session["agent"] as AgentStateMachine;
            if ((agent != null) && agent.Valid)
            {
                foreach (ContactInfo contact in agent.Contacts)
                {
                    contact.ResetProgressStart();
                }
            }
        }

        /// <summary>
        /// Follows the same steps as HandleWrapupCloseCancel, but cancels a delayed auto-dial
        /// instead of a wrap-up close. The call handlers below run it just before they dial, so no
        /// queued automatic dial competes with the call the agent asked for.
        /// </summary>
        private void HandleDelayedAutoDialCancel(IHttpSession session)
        {
            DelayedAutoDialCancel(session);
            EnableAction(session, CommandCodes.Extend, false, true);
            session.AddEvent(new AgentProgressEvent(CommandCodes.Extend.ToString(), string.Empty, -1, -1, "sec"));

            AgentStateMachine agent = session["agent"] as AgentStateMachine;
            if ((agent != null) && agent.Valid)
            {
                foreach (ContactInfo contact in agent.Contacts)
                {
                    contact.ResetProgressStart();
                }
            }
        }

        /// <summary>
        /// Puts the agent into search mode. It answers 404 when there is no agent or no parameters
        /// at all.
        /// </summary>
        private void ProcessActionSearchMode(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
        {
            AgentStateMachine agent = request.Session["agent"] as AgentStateMachine;

            if ((agent == null) || (parameters.Length < 1))
            {
                request.Reject(404);
                return;
            }

            // With more than one parameter, the dispatcher is triggered even when CanGetMoreVoice
            // is false. The reboot handler relies on this: it always passes four values, so its
            // search request is never held back.
            if (CanGetMoreVoice(agent) || (parameters.Length > 1))
            {
                // Voice availability is switched off before entering search mode, so the agent is
                // not offered another voice contact while searching.
                if (agent.AvailableVoice)
                {
                    SetAvailableVoice(request.Session, agent, false, true);
                }

                m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, agent.AgentID, "@@EnterSearchMode", parameters);
            }

            // The SearchMode action is disabled whether or not the dispatcher was triggered.
            EnableAction(request.Session, CommandCodes.SearchMode, false);

            request.Reject(200);
        }

        /// <summary>
        /// Asks the dispatcher to pick up the contact named by the first parameter. Any further
        /// parameters are ignored.
        /// </summary>
        private void ProcessActionContactPickup(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
        {
            AgentStateMachine agent = request.Session["agent"] as AgentStateMachine;

            if ((agent == null) || (parameters.Length < 1))
            {
                request.Reject(404);
                return;
            }

            // The pickup runs only when CanGetMoreVoice allows another voice contact. Otherwise
            // the action is still disabled and the reply is still 200, so the client gets no sign
            // that nothing was triggered.
            if (CanGetMoreVoice(agent))
            {
                if (agent.AvailableVoice)
                {
                    SetAvailableVoice(request.Session, agent, false, true);
                }

                m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, agent.AgentID, "@@ContactPickup", parameters[0]);
            }

            EnableAction(request.Session, CommandCodes.ContactPickup, false);

            request.Reject(200);
        }

        /// <summary>
        /// Places a personal call. The first parameter is the destination, and an optional
        /// "Orig=value" pair anywhere in the list gives the origin.
        /// </summary>
        private void ProcessActionVoicePersonalCall(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
        {
            AgentStateMachine agent = request.Session["agent"] as AgentStateMachine;
            string destination = String.Empty;

            // Each parameter is unescaped in place with the JScript unescape function, which
            // decodes %XX and %uXXXX sequences; for example "%2B3312" becomes "+3312". Decoding
            // comes before the '=' test, so an escaped "%3D" in the first value turns it into a
            // key=value pair, and it is no longer a destination.
            for (int i = 0; i < parameters.Length; i++)
            {
                parameters[i] = Microsoft.JScript.GlobalObject.unescape(parameters[i]);
            }

            if ((parameters.Length > 0) && (!parameters[0].Contains("=")))
            {
                destination = parameters[0];
            }

            // The destination must be 1 to 50 characters after decoding. A first value such as
            // "Orig=5" leaves the destination empty, which gives a warning event and a 404.
            if ((parameters.Length < 1) || (destination.Length == 0) || (destination.Length > 50))
            {
                request.Session.AddEvent(new AgentWarningEvent(WarningCodes.InvalidDestination, "Invalid destination"));
                request.Reject(404);
                return;
            }

            string origin = null;
            for (int i = 0; i < parameters.Length; i++)
            {
                // Split keeps only the text between the first and second '=' as the value, so
                // "Orig=a=b" yields "a". When several Orig pairs are present, the last one wins.
                string[] parts = parameters[i].Split('=');
                if ((parts.Length > 1) && (parts[0].Equals("Orig")))
                {
                    origin = parts[1];
                }
            }

            m_Dispatcher.DoVoicePersonalCall(agent.AgentID, destination, origin);

            request.Reject(200);
        }


        /// <summary>
        /// Dials a trial call. The destination is the first positional value, and the contact is
        /// the second positional value or else the agent's active contact. A value containing '='
        /// is never taken as either.
        /// </summary>
        private void ProcessActionVoiceTrialCall(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
        {
            AgentStateMachine agent = request.Session["agent"] as AgentStateMachine;

            string contactId = agent.ActiveContactId;
            string destination = String.Empty;
            for (int i = 0; i < parameters.Length; i++)
            {
                parameters[i] = Microsoft.JScript.GlobalObject.unescape(parameters[i]);
            }

            if ((parameters.Length > 0) && (!parameters[0].Contains("=")))
            {
                destination = parameters[0];
            }

            if ((parameters.Length > 1) && (!parameters[1].Contains("=")))
            {
                contactId = parameters[1];
            }

            if ((parameters.Length < 1) || (destination.Length == 0) || (destination.Length > 50))
            {
                request.Session.AddEvent(new AgentWarningEvent(WarningCodes.InvalidDestination, "Invalid destination"));
                request.Reject(404);
                return;
            }

            // An agent forced to dial through a supervisor, and without the Supervisor role, does
            // not dial. The request becomes a call request shown to a supervisor, and the
            // already-unescaped parameter array is passed on.
            if ((agent.ForceDialThroughSup) && ((agent.Roles & ClientRoles.Supervisor) == 0))
            {
                ProcessActionRequestCall(request, commands, parameters);
                return;
            }

            // A trial call uses up one attempt of the contact's remaining MaxAttempts. If the
            // contact id is not found, no count changes, but the call is still placed.
            ContactInfo cc = agent.Contacts.Find(contactId);
            if (cc != null)
            {
                cc.MaxAttempts--;
            }

            // Extend is disabled and its progress cleared before the pending auto-dial is
            // cancelled. HandleDelayedAutoDialCancel then repeats the Extend update and resets
            // every contact's progress start before the dial goes out.
            EnableActionIfChanged(request.Session, CommandCodes.Extend, false, false);
            request.Session.AddEvent(new AgentProgressEvent(CommandCodes.Extend.ToString(), string.Empty, -1, -1, "sec"));
            HandleDelayedAutoDialCancel(request.Session);

            m_Dispatcher.DoVoiceTrialCall(agent.AgentID, destination, contactId);

            request.Reject(200);
        }

        /// <summary>
        /// Starts a consultation call, using the same destination and contact parsing and the same
        /// 1 to 50 character rule as the trial call. It does not divert to a supervisor and does
        /// not change any local contact state.
        /// </summary>
        private void ProcessActionVoiceConsultationCall(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
        {
            AgentStateMachine agent = request.Session["agent"] as AgentStateMachine;

            string contactId = agent.ActiveContactId;
            string destination = String.Empty;
            for (int i = 0; i < parameters.Length; i++)
            {
                parameters[i] = Microsoft.JScript.GlobalObject.unescape(parameters[i]);
            }

            if ((parameters.Length > 0) && (!parameters[0].Contains("=")))
            {
                destination = parameters[0];
            }

            if ((parameters.Length > 1) && (!parameters[1].Contains("=")))
            {
                contactId = parameters[1];
            }

            if ((parameters.Length < 1) || (destination.Length == 0) || (destination.Length > 50))
            {
                request.Session.AddEvent(new AgentWarningEvent(WarningCodes.InvalidDestination, "Invalid destination"));
                request.Reject(404);
                return;
            }

            m_Dispatcher.DoVoiceConsultationCall(agent.AgentID, destination, contactId);

            request.Reject(200);
        }

        /// <summary>
        /// Reconnects a contact to a destination. It parses its input like the trial call.
        /// </summary>
        private void ProcessActionVoiceReconnectCall(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
        {
            AgentStateMachine agent = request.Session["agent"] as AgentStateMachine;

            string contactId = agent.ActiveContactId;
            string destination = String.Empty;
            for (int i = 0; i < parameters.Length; i++)
            {
                parameters[i] = Microsoft.JScript.GlobalObject.unescape(parameters[i]);
            }

            if ((parameters.Length > 0) && (!parameters[0].Contains("=")))
            {
                destination = parameters[0];
            }

            if ((parameters.Length > 1) && (!parameters[1].Contains("=")))
            {
                contactId = parameters[1];
            }

            if ((parameters.Length < 1) || (destination.Length == 0) || (destination.Length > 50))
            {
                request.Session.AddEvent(new AgentWarningEvent(WarningCodes.InvalidDestination, "Invalid destination"));
                request.Reject(404);
                return;
            }


            ContactInfo cc = agent.Contacts.Find(contactId);

            if (cc != null)
            {
                // Before the dispatcher is asked to reconnect, a known contact gets
                // WasConnectedForListenAndRecording set to 2 and loses one of its MaxAttempts. An
                // unknown contact id still reaches the dispatcher.
                cc.WasConnectedForListenAndRecording = 2;
                cc.MaxAttempts--;
            }

            m_Dispatcher.DoVoiceReconnectCall(agent.AgentID, destination, contactId);

            request.Reject(200);
        }

        /// <summary>
        /// Restarts a call by sending the agent back into search mode for the same activity, list,
        /// destination and contact, and then ending the current contact. Unlike reconnect, an
        /// unknown contact id stops here with a 404.
        /// </summary>
        private void ProcessActionVoiceRebootCall(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
        {
            AgentStateMachine agent = request.Session["agent"] as AgentStateMachine;

            string contactId = agent.ActiveContactId;
            string destination = String.Empty;
            for (int i = 0; i < parameters.Length; i++)
            {
                parameters[i] = Microsoft.JScript.GlobalObject.unescape(parameters[i]);
            }

            if ((parameters.Length > 0) && (!parameters[0].Contains("=")))
            {
                destination = parameters[0];
            }

            if ((parameters.Length > 1) && (!parameters[1].Contains("=")))
            {
                contactId = parameters[1];
            }

            if ((parameters.Length < 1) || (destination.Length == 0) || (destination.Length > 50))
            {
                request.Session.AddEvent(new AgentWarningEvent(WarningCodes.InvalidDestination, "Invalid destination"));
                request.Reject(404);
                return;
            }

            ContactInfo cc = agent.Contacts.Find(contactId);
            if (cc == null)
            {
                request.Reject(404);
                return;
            }
            cc.WasConnectedForListenAndRecording = 2;

            string activityId = cc.ActivityId;
            string contactListId = cc.ContactListId;

            // The four-element array always takes the "more than one parameter" branch of
            // ProcessActionSearchMode. Search mode therefore starts even when CanGetMoreVoice is
            // false. That handler also issues its own Reject on the same request.
            ProcessActionSearchMode(request, commands, new string[] { activityId, contactListId, destination, contactId });

            // Termination runs after search mode is entered, with the reason "rebooted". The
            // contact's activity and list ids were read beforehand, so the search request does not
            // depend on the contact surviving termination.
            ProcessActionTerminateContact(request, commands, new string[] { contactId, "rebooted" });

            request.Reject(200);


        }

        /// <summary>
        /// Places a new outbound call. It may be placed on behalf of another agent and may reuse
        /// the context of a pending redial.
        /// </summary>
        private void ProcessActionVoiceNewCall(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
        {
            AgentStateMachine agent = request.Session["agent"] as AgentStateMachine;

            string contactId = agent.ActiveContactId;
            string destination = String.Empty;

            for (int i = 0; i < parameters.Length; i++)
            {
                parameters[i] = Microsoft.JScript.GlobalObject.unescape(parameters[i]);
            }

            if ((parameters.Length > 0) && (!parameters[0].Contains("=")))
            {
                destination = parameters[0];
            }

            if ((parameters.Length > 1) && (!parameters[1].Contains("=")))
            {
                contactId = parameters[1];
            }

            if ((parameters.Length < 1) || (destination.Length == 0) || (destination.Length > 50))
            {
                request.Session.AddEvent(new AgentWarningEvent(WarningCodes.InvalidDestination, "Invalid destination"));
                request.Reject(404);
                return;
            }

            if ((agent.ForceDialThroughSup) && ((agent.Roles & ClientRoles.Supervisor) == 0))
            {
                ProcessActionRequestCall(request, commands, parameters);
                return;
            }


            string activityId = null;
            string customerId = null;
            string contactListId = null;
            string originator = null;
            string origin = null;
            // Recognised keys are AcId, CuId, LsId or LiId (both fill the list id), OnBehalf and
            // Orig. For example, ["0123456", "C42", "AcId=7", "LiId=9"] gives destination
            // "0123456", contact "C42", activity "7" and list "9". Unknown keys are ignored, and
            // for a repeated key the last one wins.
            for (int i = 0; i < parameters.Length; i++)
            {
                string[] parts = parameters[i].Split('=');
                if (parts.Length > 1)
                {
                    if (parts[0].Equals("AcId"))
                    {
                        activityId = parts[1];
                    }
                    else if (parts[0].Equals("CuId"))
                    {
                        customerId = parts[1];
                    }
                    else if ((parts[0].Equals("LsId")) || (parts[0].Equals("LiId")))
                    {
                        contactListId = parts[1];
                    }
                    else if (parts[0].Equals("OnBehalf"))
                    {
                        originator = parts[1];
                    }
                    else if (parts[0].Equals("Orig"))
                    {
                        origin = parts[1];
                    }
                }
            }

            string agentId = agent.AgentID;
            // OnBehalf holds an account name, which admin access turns into an agent id. If the
            // account is not found, the call is triggered for the requesting agent.
            if (!String.IsNullOrEmpty(originator))
            {
                Agent originatorAgent = m_AdminAccess.GetAgentByAccount(originator);
                if (originatorAgent != null)
                {
                    agentId = originatorAgent.Id;
                }
            }

            //Check if contact is a pending contact redial
            ContactInfo ctInfo = null;
            // With auto-redial on, and with no activity or list given, the contact's own activity
            // and list are reused. This applies only when the contact is in state 'D', is not
            // inbound ("I") and is a voice ('V') contact. Any other contact leaves both ids null.
            if (agent.AutoRedial && contactId != null && activityId == null && contactListId == null)
            {
                ctInfo = agent.Contacts.Find(contactId);
                if (ctInfo != null && ctInfo.State == 'D' && ctInfo.Direction != "I" && ctInfo.Media == 'V')
                {
                    activityId = ctInfo.ActivityId;
                    contactListId = ctInfo.ContactListId;
                }
            }

            EnableActionIfChanged(request.Session, CommandCodes.Extend, false, false);
            request.Session.AddEvent(new AgentProgressEvent(CommandCodes.Extend.ToString(), string.Empty, -1, -1, "sec"));
            HandleDelayedAutoDialCancel(request.Session);

            // The payload order is contact, destination, activity, customer, list, origin. Any of
            // the last four may be null. The item is triggered on agentId, which may be the
            // on-behalf agent rather than the requester.
            m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, agentId, "@@DoNewCall", new string[] { contactId, destination, activityId, customerId, contactListId, origin });

            request.Reject(200);
        }

        /// <summary>
        /// Asks an available supervisor to place a call for this agent by putting a preview contact
        /// on the supervisor's session. Parameters are not unescaped here. When the call comes from
        /// the trial or new call handlers, the array was already decoded in place.
        /// </summary>
        private void ProcessActionRequestCall(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
        {
            AgentStateMachine agent = request.Session["agent"] as AgentStateMachine;
            string contactId = agent.ActiveContactId;


            string destination = String.Empty;

            if ((parameters.Length > 0) && (!parameters[0].Contains("=")))
            {
                destination = parameters[0];
            }

            if ((parameters.Length > 1) && (!parameters[1].Contains("=")))
            {
                contactId = parameters[1];
            }

            // Only an empty parameter list is rejected. Unlike the direct dial handlers, an empty
            // or over-long destination is accepted.
            if ((parameters.Length < 1))
            {
                request.Reject(404);
                return;
            }


            string activityId = null;
            string customerId = null;
            string contactListId = null;
            // Unlike the new-call handler, only LsId is read for the list id here, so a LiId pair
            // is ignored.
            for (int i = 0; i < parameters.Length; i++)
            {
                string[] parts = parameters[i].Split('=');
                if (parts.Length > 1)
                {
                    if (parts[0].Equals("AcId"))
                    {
                        activityId = parts[1];
                    }
                    else if (parts[0].Equals("CuId"))
                    {
                        customerId = parts[1];
                    }
                    else if (parts[0].Equals("LsId"))
                    {
                        contactListId = parts[1];
                    }
                }
            }

            IHttpSession findSupervisorSession = null;
            AgentStateMachine supervisorState = null;

            // m_IdentifiedSessions is locked while it is scanned, and the first matching session
            // wins. To match, a session must hold an agent whose active role includes Supervisor,
            // who is not paused, and whom SupCheckFilter allows to handle this agent. The choice
            // depends on the dictionary's enumeration order.
            lock (m_IdentifiedSessions)
            {
                foreach (IHttpSession session in m_IdentifiedSessions.Values)
                {
                    if (session.ContainsKey("agent"))
                    {
                        AgentStateMachine supervisorMachine = session["agent"] as AgentStateMachine;
                        if (((supervisorMachine.ActiveRole & ClientRoles.Supervisor) != 0) && (!supervisorMachine.Pause))
                        {
                            if (SupCheckFilter.IsAllowed(m_AdminAccess, supervisorMachine, agent.AgentID))
                            {
                                findSupervisorSession = session;
                                supervisorState = supervisorMachine;
                                break;
                            }
                        }
                    }
                }
            }

            if (findSupervisorSession != null)
            {
                // create a fake contact

                ContactInfo requestConsultationContact = ContactInfo.NewDummyContact('V');
                // The contact is marked pending ('P'), outbound and preview, with the requesting
                // agent's account as its origin. The supervisor therefore sees who asked for the
                // call and the number to dial.
                requestConsultationContact.State = 'P';
                requestConsultationContact.Direction = "O";
                requestConsultationContact.Destination = destination;
                requestConsultationContact.Origin = agent.Account;
                requestConsultationContact.Context = "Call request";
                requestConsultationContact.ContactListId = contactListId;
                requestConsultationContact.CustomerId = customerId;
                requestConsultationContact.ActivityId = activityId;
                requestConsultationContact.IsPreview = true;

                // The campaign id is filled only when an activity id was given and admin access
                // finds that activity. Otherwise it stays unset.
                if (!String.IsNullOrEmpty(requestConsultationContact.ActivityId))
                {
                    IActivity activity = m_AdminAccess.GetActivity(requestConsultationContact.ActivityId);

                    if (activity != null)
                    {
                        requestConsultationContact.CampaignId = activity.CampaignId;
                    }
                }

                // The contact is added to the supervisor's state before any events go out, so a
                // client reacting to the events can already find it.
                supervisorState.Contacts.Add(requestConsultationContact);

                // The data and state events are queued between LockEvents and ReleaseEvents so
                // they are delivered together. The finally block makes sure the supervisor's event
                // queue is released even if adding an event throws.
                findSupervisorSession.LockEvents();
                try
                {
                    findSupervisorSession.AddEvent(new ContactDataEvent(requestConsultationContact.ToString()));
                    findSupervisorSession.AddEvent(new ContactStateEvent(requestConsultationContact));
                }
                finally
                {
                    findSupervisorSession.ReleaseEvents();
                }
            }
            else
            {
                // With no matching supervisor, the requester receives a warning event. The reply
                // is still 200 in both cases.
                request.Session.AddEvent(new AgentWarningEvent(WarningCodes.NoSupToHandleRequest, "No supervisor available to handle request"));
            }

            request.Reject(200);
        }


        /// <summary>
        /// Puts a voice contact on hold, defaulting to the active contact when no id is given. An
        /// unknown contact gives a 404 and triggers nothing.
        /// </summary>
        private void ProcessActionVoiceHold(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
        {
            AgentStateMachine agent = request.Session["agent"] as AgentStateMachine;

            string contactId = agent.ActiveContactId;
            if (parameters.Length >= 1)
            {
                contactId = parameters[0];
            }

            ContactInfo contactInfo = agent.Contacts.Find(contactId);
            if (contactInfo == null)
            {
                request.Reject(404);
                return;
            }

            m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, agent.AgentID, "@@DoHold", contactId);

            // The local OnHold flag is set only for a connected ('C') contact that is not already
            // held. The dispatcher is triggered in every case, and a state event goes to the
            // client only when the flag changes.
            if (!contactInfo.OnHold && (contactInfo.State == 'C'))
            {
                contactInfo.OnHold = true;
                request.Session.AddEvent(new ContactStateEvent(contactInfo));
            }

            request.Reject(200);
        }

        /// <summary>
        /// Toggles voicemail playback. It sends the active contact, the inverse of the
        /// VoicemailListen action's current Active flag, and the agent's selected recording.
        /// </summary>
        private void ProcessActionVoicemailListen(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
        {
            AgentStateMachine agent = request.Session["agent"] as AgentStateMachine;
            m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, agent.AgentID, "@@DoVoicemailListen", new object[] { agent.ActiveContactId, !agent.StandardActions[CommandCodes.VoicemailListen].Active, agent.SelectedRecording });

            request.Reject(200);
        }

        /// <summary>
        /// Plays the recording whose id is the first parameter. The start/stop flag is taken from
        /// the VoicemailListen action's Active state.
        /// </summary>
        private void ProcessActionRecordingListen(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
        {
            AgentStateMachine agent = request.Session["agent"] as AgentStateMachine;
            m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, agent.AgentID, "@@DoRecordingListen", new object[] { agent.ActiveContactId, !agent.StandardActions[CommandCodes.VoicemailListen].Active, parameters[0] });

            request.Reject(200);
        }


        /// <summary>
        /// Requests a transcription. The reply body is "1" when the dispatcher accepts it and "0"
        /// otherwise.
        /// </summary>
        private void ProcessActionTranscribeRequest(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
        {
            AgentStateMachine agent = request.Session["agent"] as AgentStateMachine;
            Dictionary<string, string> mParams =
                new Dictionary<string, string>()
                {
                    {"AcId", null},
                    {"CtId", null},
                    {"QualId", null},
                    {"RecId", null}
                };

            // For each of the four keys, the first parameter starting with "key=" wins. Its whole
            // remainder is kept, so "RecId=a=b" yields "a=b". A key with no matching parameter
            // stays null and is passed on as null.
            foreach (string key in new List<string>(mParams.Keys))
            {
                foreach (string param in parameters)
                {
                    if (param.StartsWith(key + "="))
                    {
                        mParams[key] = param.Substring(key.Length + 1);
                        break;
                    }
                }
            }
            // The rule set is looked up from the qualification id and activity id before the
            // dispatcher is called with the contact, agent, recording and rule set.
            string ruleSet = m_AdminAccess.GetTranscribeRuleSet(mParams["QualId"], mParams["AcId"]);

            bool res = m_Dispatcher.Transcribe(mParams["CtId"], agent.AgentID, mParams["RecId"], ruleSet);

            request.Reject(200, res ? "1" : "0");
        }

        /// <summary>
        /// Toggles playback of the last conversation of a contact, which must belong to the agent.
        /// The flag sent is the inverse of the LastConversationListen action's Active state.
        /// </summary>
        private void ProcessActionLastConversationListen(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
        {
            AgentStateMachine agent = request.Session["agent"] as AgentStateMachine;

            string contactId = agent.ActiveContactId;
            if (parameters.Length >= 1)
            {
                contactId = parameters[0];
            }

            if (agent.Contacts.Find(contactId) == null)
            {
                request.Reject(404);
                return;
            }

            m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, agent.AgentID, "@@DoLastConversationListen", new object[] { contactId, !agent.StandardActions[CommandCodes.LastConversationListen].Active });

            request.Reject(200);
        }

        /// <summary>
        /// Takes a contact off hold. An unknown contact gives a 404 before anything is triggered.
        /// </summary>
        private void ProcessActionVoiceRetrieve(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
        {
            AgentStateMachine agent = request.Session["agent"] as AgentStateMachine;

            string contactId = agent.ActiveContactId;
            if (parameters.Length >= 1)
            {
                contactId = parameters[0];
            }

            ContactInfo contactInfo = agent.Contacts.Find(contactId);
            if (contactInfo == null)
            {
                request.Reject(404);
                return;
            }

            m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, agent.AgentID, "@@DoRetrieve", contactId);

            request.Session.LockEvents();
            try
            {
                // Only one voice contact stays off hold. When a held, connected contact is
                // retrieved, every other voice contact not yet held is marked held, and then this
                // contact is released. All resulting state events are queued as one batch under
                // the session's event lock.
                if (contactInfo.OnHold && (contactInfo.State == 'C'))
                {
                    foreach (ContactInfo cc in agent.Contacts)
                    {
                        if (!cc.Id.Equals(contactInfo.Id) && (cc.Media == 'V') && (!cc.OnHold))
                        {
                            cc.OnHold = true;
                            request.Session.AddEvent(new ContactStateEvent(cc));
                        }
                    }
                    contactInfo.OnHold = false;
                    request.Session.AddEvent(new ContactStateEvent(contactInfo));
                }
            }
            finally
            {
                request.Session.ReleaseEvents();
            }

            request.Reject(200);
        }

        /// <summary>
        /// Hangs up the given or active contact. With no contact id at all, nothing is triggered,
        /// yet the reply is still 200.
        /// </summary>
        private void ProcessActionVoiceHangup(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
        {
            AgentStateMachine agent = request.Session["agent"] as AgentStateMachine;

            string contactId = agent.ActiveContactId;
            if (parameters.Length >= 1)
            {
                contactId = parameters[0];
            }

            if (!String.IsNullOrEmpty(contactId))
            {
                m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, agent.AgentID, "@@DoHangup", contactId);

                // If the agent is listening to a supervised agent's voice, that listening is also
                // stopped after the hangup is triggered.
                if ((agent.SupervisionVoiceListenTarget != null) && (agent.SupervisionVoiceListening))
                {
                    m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, agent.AgentID, "@@VoiceListeningStop", null);
                }
            }

            request.Reject(200);
        }

        /// <summary>
        /// Transfers the given or active contact. ConsultedBy is cleared on a known contact first.
        /// The transfer is triggered even if the contact is not found.
        /// </summary>
        private void ProcessActionVoiceTransfer(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
        {
            AgentStateMachine agent = request.Session["agent"] as AgentStateMachine;

            string contactId = agent.ActiveContactId;
            if (parameters.Length >= 1)
            {
                contactId = parameters[0];
            }

            ContactInfo cc = agent.Contacts.Find(contactId);
            if (cc != null)
            {
                cc.ConsultedBy = null;
            }

            m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, agent.AgentID, "@@DoTransfer", contactId);

            request.Reject(200);
        }

        /// <summary>
        /// Forwards a contact. The destination is always the first parameter and the contact is the
        /// second, without unescaping or '=' filtering.
        /// </summary>
        private void ProcessActionVoiceForward(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
        {
            AgentStateMachine agent = request.Session["agent"] as AgentStateMachine;

            string contactId = agent.ActiveContactId;
            if (parameters.Length > 1)
            {
                contactId = parameters[1];
            }

            // An empty or over-50-character destination is reported through
            // DispatcherExtensions.SetAgentWarning, not a session event, and answered with a 404.
            if ((parameters.Length < 1) || (parameters[0].Length == 0) || (parameters[0].Length > 50))
            {
                ZalriRex.Dispatcher.DispatcherExtensions.SetAgentWarning(m_Dispatcher, agent.AgentID, "Invalid destination", new object[0]);
                request.Reject(404);
                return;
            }


            m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, agent.AgentID, "@@DoForward", new string[] { contactId, parameters[0] });

            request.Reject(200);
        }
    }
}
