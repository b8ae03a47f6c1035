using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Microsoft.JScript;
using Belnolia.Applications.AgentExtensions;
using ZalriRex;
using ZalriRex.Admin;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Dispatcher;
using Belnolia.Client;

namespace Belnolia.Applications
{
    public partial class ClientApp : ClientBaseApplication, IAgentExtensionRegistrar
    {
        #region Action processors

        private void ProcessActionSuspendRecording(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
        {
			AgentStateMachine state = request.Session["agent"] as AgentStateMachine;

			if (state != null && state.Valid)
			{
				string contactID = state.ActiveContactId;
				// A second parameter names the contact; without it the active contact is used. An
				// unknown id gets 404.
				if (parameters.Length > 1)
					contactID = parameters[1];
				ContactInfo contact = state.Contacts.Find(contactID);
				if (contact == null)
				{
					request.Reject(404);
					return;
				}
				// Only UserDisallowed counts as suspended, so every other mode, including one set
				// elsewhere, is switched to UserDisallowed by the else branch.
				if (contact.RecordingForbidden == RecordingAuthorizationMode.UserDisallowed)
				{
					contact.RecordingForbidden = RecordingAuthorizationMode.Allowed;
					m_Dispatcher.SetItemData(DispatcherItemTypes.Interaction, contact.Id, "@@RecordingForbidden", RecordingAuthorizationMode.Allowed);
                    // Only resuming sends a trigger; suspending is expressed solely through the
                    // interaction data set below.
                    m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, state.AgentID, "@@DoStartRecording", contactID);
				}
				else
				{
					contact.RecordingForbidden = RecordingAuthorizationMode.UserDisallowed;
					m_Dispatcher.SetItemData(DispatcherItemTypes.Interaction, contact.Id, "@@RecordingForbidden", RecordingAuthorizationMode.UserDisallowed);
				}
				// Both button states are read from contact.RecordingForbidden, so they must be
				// refreshed after it changes.
				EnableAction(request.Session, CommandCodes.VoiceRecord, AgentRecordingAllowed(contact, state), AgentRecordingFeedback(contact, state));
				EnableActionIfChanged(request.Session, CommandCodes.SuspendRecording, RecordingSuspendedAllowed(contact, state), contact.RecordingForbidden == RecordingAuthorizationMode.UserDisallowed);
			}

			// A missing or invalid session also ends here with 200 and nothing changed.
			request.Reject(200);
		}		
		private void ProcessActionViewScreen(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
		{
			ProcessActionViewScreen(request.Session, commands, parameters);
			// 200 is sent even when authorization fails; the refusal reaches the client as a
			// warning event on the session.
			request.Reject(200);
		} 

		private void ProcessActionViewScreen(IHttpSession Session, SortedDictionary<string, string> commands, string[] parameters)
		{
			AgentStateMachine led = Session["agent"] as AgentStateMachine;

			if (led != null && (led.ActiveRole & ClientRoles.Supervisor) != 0 && led.Valid)
			{
				// An empty or missing target means stop viewing.
				if (parameters.Length < 1 || string.IsNullOrEmpty(parameters[0]))
				{
					BaseApplication.Monitoring.Log(string.Format("Processing request to stop viewing screen (Supervisor={0})", led.AgentID), "ClientApp");
					if (!string.IsNullOrEmpty(led.SupervisionViewScreenTarget))
					{
						// If agent still logged
						IHttpSession agentSession = null;
						AgentStateMachine agentState = null;
						lock (m_IdentifiedSessions)
						{
							if (m_IdentifiedSessions.TryGetValue(led.SupervisionViewScreenTarget, out agentSession) && agentSession != null && agentSession.ContainsKey("agent"))
							{
								agentState = agentSession["agent"] as AgentStateMachine;
							}
						}
						// The stop trigger is sent only while the viewed agent still has an
						// identified session, but the target is cleared either way.
						if (agentState != null)
						{
							m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, led.AgentID, "@@ViewScreenStop", null);
						}
						led.SupervisionViewScreenTarget = null;
					}
					HandleViewScreenEnableState(Session);
				}
				else
				{
					Agent agent = m_AdminAccess.GetAgent(parameters[0]);
					// A null answer from HasSupervisorPowerRight counts as refused.
					bool allowed = agent != null && m_AdminAccess.HasSupervisorPowerRight(led.AgentID, agent).GetValueOrDefault(false);
					if (allowed)
					{
						BaseApplication.Monitoring.Log(string.Format("Processing request to start viewing screen (Supervisor={0}, Agent={1})", led.AgentID, parameters[0]), "ClientApp");
						// The target is set before the enable state is refreshed, because that
						// refresh reads it to offer 'stop'.
						led.SupervisionViewScreenTarget = parameters[0];
						HandleViewScreenEnableState(Session);
						// If agent still logged
						IHttpSession agentSession = null;
						AgentStateMachine agentState = null;
						lock (m_IdentifiedSessions)
						{
							if (m_IdentifiedSessions.TryGetValue(parameters[0], out agentSession))
							{
								agentState = agentSession["agent"] as AgentStateMachine;
							}
						}
						if (agentState != null)
						{
							// Parameters after the agent id are forwarded to the agent's session
							// unchanged.
							agentSession.AddEvent(new ViewServerOperation(led.AgentID, true, parameters.Skip(1).ToArray(), agentState.ViewServerAddons));
						}
					}
					else
						Session.AddEvent(new AgentWarningEvent(WarningCodes.NotAuthorized, new string[] { "Not authorized." }));
				}
			}
		}

		private void ProcessActionVoiceListen(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
		{
			ProcessActionVoiceListen(request.Session, commands, parameters);

			request.Reject(200);
		}

		private void ProcessActionVoiceListen(IHttpSession Session, SortedDictionary<string, string> commands, string[] parameters)
		{
			AgentStateMachine state = Session["agent"] as AgentStateMachine;
			int mode = 1;

			if (state != null && (state.ActiveRole & ClientRoles.Supervisor) != 0 && state.Valid)
			{
				// The optional second parameter is a mode. 0 means stop, as does an empty target.
				// Non-numeric text makes int.Parse throw.
				if (parameters.Length > 1)
					mode = int.Parse(parameters[1]);
				if (parameters.Length < 1 || string.IsNullOrEmpty(parameters[0]) || mode == 0)
				{
					state.SupervisionVoiceListenTarget = null;
					HandleVoiceListenEnableState(Session);
					// The stop trigger is sent whether or not a listen target was set.
					m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, state.AgentID, "@@VoiceListeningStop", null);
				}
				else
				{
					Agent agent = m_AdminAccess.GetAgent(parameters[0]);
					bool? allowed = agent != null ? m_AdminAccess.HasSupervisorPowerRight(state.AgentID, agent) : null;
					if (allowed.GetValueOrDefault(false))
					{
						state.SupervisionVoiceListenTarget = parameters[0];
						HandleVoiceListenEnableState(Session);
						m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, state.AgentID, "@@VoiceListeningStart", state.SupervisionVoiceListenTarget);
					}
					else
						Session.AddEvent(new AgentWarningEvent(WarningCodes.NotAuthorized, new string[] { "Not authorized." }));
				}
			}
		}
		
		private void ProcessActionSupervisionSelect(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
		{
			AgentStateMachine led = request.Session["agent"] as AgentStateMachine;

			if (led != null && (led.ActiveRole & ClientRoles.Supervisor) != 0 && led.Valid && parameters.Length > 1)
			{
				string type = parameters[0];
				string id = parameters[1];
				string prop = parameters.Length > 2 ? parameters[2] : null;
				string previousAgentId = null;
				bool selectionChanged = false;

				led.SupervisionSelectedObjectId = id;
				// TryParse writes straight into the field even when it fails, so the fallback
				// assignment is what leaves -1 for a missing or unparsable property.
				if (prop == null || !Int32.TryParse(prop, out led.SupervisionSelectedProperty))
					led.SupervisionSelectedProperty = -1;
				// An empty or unknown type name is stored as Root.
				if (string.IsNullOrEmpty(type) || !Enum.TryParse(type, out led.SupervisionSelectedObjectType))
					led.SupervisionSelectedObjectType = SupervisionCategory.Root;
				// Only the exact text "Agent" selects an agent; any other type clears the selected
				// agent.
				if (type == "Agent" && !string.IsNullOrEmpty(id))
				{
					if (!id.Equals(led.SupervisionSelectedAgentId))
					{
						previousAgentId = led.SupervisionSelectedAgentId;
						led.SupervisionSelectedAgentId = id;
						selectionChanged = true;
					}
				}
				else if (led.SupervisionSelectedAgentId != null)
				{
					previousAgentId = led.SupervisionSelectedAgentId;
					led.SupervisionSelectedAgentId = null;
					selectionChanged = true;
				}
				// The counter is raised for the agent now selected and lowered for the one just
				// left, inside the same lock as the session lookups. An agent with no identified
				// session has no counter changed. Reselecting the same agent changes nothing.
				if (selectionChanged)
				{
					lock (m_IdentifiedSessions)
					{
						if (!string.IsNullOrEmpty(led.SupervisionSelectedAgentId) && m_IdentifiedSessions.ContainsKey(led.SupervisionSelectedAgentId))
						{
							AgentStateMachine agentState = m_IdentifiedSessions[led.SupervisionSelectedAgentId]["agent"] as AgentStateMachine;
							if (agentState != null)
								Interlocked.Increment(ref agentState.SupervisorsSelecting);
						}
						if (!string.IsNullOrEmpty(previousAgentId) && m_IdentifiedSessions.ContainsKey(previousAgentId))
						{
							AgentStateMachine agentState = m_IdentifiedSessions[previousAgentId]["agent"] as AgentStateMachine;
							if (agentState != null)
								Interlocked.Decrement(ref agentState.SupervisorsSelecting);
						}
					}
				}
			}

			StringBuilder SB = new StringBuilder();
			var relatedCommands = new List<string>();

			// Some selection related commands are already included in the message below (standard commands)
			HandleVoiceListenEnableState(request.Session, SB, relatedCommands);
			HandleVoiceRecordEnableState(request.Session, SB, relatedCommands);
			HandleViewScreenEnableState(request.Session, SB, relatedCommands);
			HandleTeamSelectionEnableState(request.Session, SB, relatedCommands);

			HandleSupAgentStateCommands(request.Session, relatedCommands);

			// For any selected type other than Agent, the standard commands gathered above are
			// dropped and only extension actions can be sent.
			if (led != null && (led.ActiveRole & ClientRoles.Supervisor) != 0 && led.Valid && !string.IsNullOrEmpty(led.SupervisionSelectedObjectId))
			{
				if (led.SupervisionSelectedObjectType == SupervisionCategory.Agent)
				{
					// This event carries the standard commands. The same list then receives
					// extension actions, so the event below repeats these commands with the
					// additions whenever the list is not empty.
					SB.Append("event=");
					new SelectionRelatedCommands(led.SupervisionSelectedObjectId, relatedCommands).ToStringBuilder(HttpSessionEventFormat.JavaScript, SB);
				}
				else
					relatedCommands.Clear();
				// Generate addon related actions in the same format as the standard commands
				foreach (IExtensionFunction func in ExtensionFunctions)
				{
					if (func is IExtensionFunction3)
						(func as IExtensionFunction3).PopulateSupActions(led.AgentID, led.SupervisionSelectedObjectId, led.SupervisionSelectedObjectType, relatedCommands);
				}
				if (relatedCommands.Count > 0)
				{
					SB.Append("event=");
					new SelectionRelatedCommands(led.SupervisionSelectedObjectId, relatedCommands).ToStringBuilder(HttpSessionEventFormat.JavaScript, SB);
				}
			}

			request.Response.Headers.Add("content-type", "text/plain");
			// TrimEnd removes the whitespace left after the last appended event.
			request.Response.SendText(SB.ToString().TrimEnd());
		}

		private void ProcessActionRecordingSelect(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
		{
			AgentStateMachine state = request.Session["agent"] as AgentStateMachine;

			if (state != null && state.Valid)
			{
				// Without a parameter the selected recording is cleared.
				if (parameters.Length > 0)
				{
					state.SelectedRecording = parameters[0];
					// Voicemail listening is re-evaluated only while neither listen action is
					// active.
					if (!state.StandardActions[CommandCodes.VoicemailListen].Active.GetValueOrDefault() && !state.StandardActions[CommandCodes.LastConversationListen].Active.GetValueOrDefault())
					{
						ContactInfo contact = null;
						// Contacts are read under the state lock, as HasContacts does.
						lock (state)
						{
							contact = state.Contacts.Find(state.ActiveContactId);
						}

						// if there is no preceding contact, we allow the listening of a vmail notification
						bool toEnable = true;
						if (contact != null)
						{
							// With an active contact, listening is enabled only in state 'D' or
							// 'P'.
							toEnable = contact.State == 'D' || contact.State == 'P';
						}
						EnableActionIfChanged(request.Session, CommandCodes.VoicemailListen, toEnable);
					}
				}
				else
					state.SelectedRecording = null;
			}

			request.Reject(200);
		}
		#endregion

		#region Supervisor related commands

		private void HandleVoiceListenEnableState(IHttpSession Session)
		{
			HandleVoiceListenEnableState(Session, null, null);
		}

		/// <summary>
		/// SB and relatedCommands may be null. Then nothing is appended or offered, and only the
		/// action state changes.
		/// </summary>
		private void HandleVoiceListenEnableState(IHttpSession Session, StringBuilder SB, List<string> relatedCommands)
		{
            AgentStateMachine state = Session["agent"] as AgentStateMachine;
            if (state != null && (state.ActiveRole & ClientRoles.Supervisor) != 0 && state.Valid)
            {
				if (state.SupervisionVoiceListenTarget != null)
				{
					// When listening, always activate action 'stop listening'
					EnableAction(Session, CommandCodes.VoiceListen, true, state.SupervisionVoiceListening ? new bool?(true) : default(bool?), SB);
					// 'Stop listen' is offered only when the listened agent is also the selected
					// one. While listening, the action stays enabled whatever is selected.
					if (relatedCommands != null && state.SupervisionVoiceListenTarget.Equals(state.SupervisionSelectedAgentId))
						relatedCommands.Add(GlobalObject.escape("Stop listen") + "," + GlobalObject.escape("#VoiceListen"));
				}
				else if (!string.IsNullOrEmpty(state.SupervisionSelectedAgentId))
				{
					Agent agent = m_AdminAccess.GetAgent(state.SupervisionSelectedAgentId);
					if (agent != null)
					{
						bool? allowed = m_AdminAccess.HasSupervisorPowerRight(state.AgentID, agent);
						// A supervisor is never offered listening to an agent that shares its own
						// account.
						if (allowed.GetValueOrDefault(false) && !agent.Account.Equals(state.Account))
						{
							EnableAction(Session, CommandCodes.VoiceListen, true, new bool?(false), SB);
							if (relatedCommands != null)
								relatedCommands.Add(GlobalObject.escape("Start listen") + "," + GlobalObject.escape("#VoiceListen"));
						}
						else
							EnableAction(Session, CommandCodes.VoiceListen, false, new bool?(false), SB);
					}
					else
						EnableAction(Session, CommandCodes.VoiceListen, false, new bool?(false), SB);
				}
				else
					EnableAction(Session, CommandCodes.VoiceListen, false, new bool?(false), SB);
			}
		}
		
		private void HandleViewScreenEnableState(IHttpSession Session)
		{
			HandleViewScreenEnableState(Session, null, null);
		}

		private void HandleViewScreenEnableState(IHttpSession Session, StringBuilder SB, List<string> relatedCommands)
		{
			AgentStateMachine state = Session["agent"] as AgentStateMachine;

			if (state != null && (state.ActiveRole & ClientRoles.Supervisor) != 0 && state.Valid)
			{
				if (state.SupervisionViewScreenTarget != null)
				{
					// When viewing screen, always activate action 'stop monitoring'
					EnableAction(Session, CommandCodes.ViewScreen, true, state.SupervisionViewing ? new bool?(true) : default(bool?), SB);
					if (relatedCommands != null && state.SupervisionViewScreenTarget.Equals(state.SupervisionSelectedAgentId))
						relatedCommands.Add(GlobalObject.escape("Stop monitoring") + "," + GlobalObject.escape("#ViewScreen"));
				}
				else if (!string.IsNullOrEmpty(state.SupervisionSelectedAgentId))
				{
					Agent agent = m_AdminAccess.GetAgent(state.SupervisionSelectedAgentId);
					if (agent != null)
					{
						bool? allowed = m_AdminAccess.HasSupervisorPowerRight(state.AgentID, agent);
						if (allowed.GetValueOrDefault(false) && !agent.Account.Equals(state.Account))
						{
							IHttpSession agentSession = null;
							AgentStateMachine agentState = null;
							lock (m_IdentifiedSessions)
							{
								if (m_IdentifiedSessions.TryGetValue(state.SupervisionSelectedAgentId, out agentSession) && agentSession != null && agentSession.ContainsKey("agent"))
								{
									agentState = agentSession["agent"] as AgentStateMachine;
								}
							}
							// An agent with no identified session leaves agentState null and so
							// reaches the enabling branch below.
							if (agentState != null && (agentState.SupervisorsViewing > 0 || (agentState.Roles & ClientRoles.Supervisor) == ClientRoles.Supervisor))
							{
								// Si un autre superviseur voit déjà l'agent ou si l'agent est lui-même un superviseur,
								// on ne permet pas un autre superviseur de voir l’agent pour éviter une récursion infinie (chacun voyant l’autre)
								EnableAction(Session, CommandCodes.ViewScreen, false, new bool?(false), SB);
							}
							else
							{
								EnableAction(Session, CommandCodes.ViewScreen, true, new bool?(false), SB);
								if (relatedCommands != null)
									relatedCommands.Add(GlobalObject.escape("Start monitoring") + "," + GlobalObject.escape("#ViewScreen"));
							}
						}
						else
							EnableAction(Session, CommandCodes.ViewScreen, false, new bool?(false), SB);
					}
					else
						EnableAction(Session, CommandCodes.ViewScreen, false, new bool?(false), SB);
				}
				else
					EnableAction(Session, CommandCodes.ViewScreen, false, new bool?(false), SB);
			}
		}

		private void HandleTeamSelectionEnableState(IHttpSession Session, StringBuilder SB, List<string> relatedCommands)
		{
			AgentStateMachine superviser = Session["agent"] as AgentStateMachine;
			// Team selection is offered only when AllowSupTeamSelection is set and the same
			// power-right and account checks as listening pass.
			if (superviser != null && superviser.AllowSupTeamSelection && (superviser.ActiveRole & ClientRoles.Supervisor) != 0 && superviser.Valid &&
				!string.IsNullOrEmpty(superviser.SupervisionSelectedAgentId))
			{
				Agent selectedAgent = m_AdminAccess.GetAgent(superviser.SupervisionSelectedAgentId);
				if (selectedAgent != null)
				{
					bool? allowed = m_AdminAccess.HasSupervisorPowerRight(superviser.AgentID, selectedAgent);
					if (allowed.GetValueOrDefault(false) && !selectedAgent.Account.Equals(superviser.Account))
					{
						// relatedCommands is used without a null check, so callers must pass a
						// list.
						relatedCommands.Add(GlobalObject.escape("Team selection") + "," + GlobalObject.escape("#TeamSelection"));
					}
				}
			}
		}

		// Common validation used by the supervisor "Agent management" actions:
		// the supervisor session must be valid and have supervisor power on the selected agent,
		// the selected agent must have another account than the supervisor and a logged session.
		// Populates the supervisor and agent states and returns true when every check passed.
		private bool TryGetSupervisedAgent(IHttpSession supSession, string agentId, out AgentStateMachine supState, out IHttpSession agentSession, out AgentStateMachine agentState)
		{
			// Every out parameter is assigned before any return.
			supState = supSession == null ? null : supSession["agent"] as AgentStateMachine;
			agentSession = null;
			agentState = null;
			if (supState == null || (supState.ActiveRole & ClientRoles.Supervisor) == 0 || !supState.Valid || string.IsNullOrEmpty(agentId))
				return false;

			Agent agent = m_AdminAccess.GetAgent(agentId);
			// A null answer from HasSupervisorPowerRight counts as refused. An agent sharing the
			// supervisor's account is refused too.
			if (agent == null || !(m_AdminAccess.HasSupervisorPowerRight(supState.AgentID, agent) ?? false) || agent.Account.Equals(supState.Account))
				return false;

			lock (m_IdentifiedSessions)
			{
				if (m_IdentifiedSessions.TryGetValue(agentId, out agentSession) && agentSession != null && agentSession.ContainsKey("agent"))
				{
					agentState = agentSession["agent"] as AgentStateMachine;
				}
			}
			// agentSession can be non-null on a false return when that session holds no usable
			// agent state.
			return agentState != null;
		}

		private static bool HasContacts(AgentStateMachine state)
		{
			lock (state)
			{
				return state.Contacts.Count > 0;
			}
		}

		private static string SupervisorDisplayName(AgentStateMachine supState)
		{
			// An empty description falls back to the account name.
			if (!string.IsNullOrEmpty(supState.Description))
				return supState.Description;
			return supState.Account;
		}

		// Adds the "Manage agent" entries for the selected agent: Force pause or Set ready
		// (depending on the pause state) and Disconnect agent (only when the agent is handling no contact).
		// Entries are plain "label,~command,targetAgentId" strings, so the ',' and '~' separators are never escaped.
		private void HandleSupAgentStateCommands(IHttpSession Session, List<string> relatedCommands)
		{
			AgentStateMachine supState = Session["agent"] as AgentStateMachine;
			AgentStateMachine agentState;
			IHttpSession agentSession;
			// supState is reloaded by TryGetSupervisedAgent. When it returns false, no command is
			// added.
			if (supState == null || !TryGetSupervisedAgent(Session, supState.SupervisionSelectedAgentId, out supState, out agentSession, out agentState))
				return;

			if (!agentState.Pause)
			{
				relatedCommands.Add(GlobalObject.escape("Force pause") + ",~supforcepause," + agentState.AgentID);
			}
			else
				relatedCommands.Add(GlobalObject.escape("Set ready") + ",~supsetready," + agentState.AgentID);

			// Disconnect is offered only while the agent holds no contact.
			if (!HasContacts(agentState))
				relatedCommands.Add(GlobalObject.escape("Disconnect agent") + ",~supdisconnectagent," + agentState.AgentID);
		}

		// Supervisor action: force the selected agent into pause with a reason.
		private void ProcessActionSupForcePause(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
		{
			string agentId = parameters.Length > 0 ? parameters[0] : null;
			AgentStateMachine supState, agentState;
			IHttpSession agentSession;
			if (!TryGetSupervisedAgent(request.Session, agentId, out supState, out agentSession, out agentState))
			{
				BaseApplication.Monitoring.Log(string.Format("Supervisor force pause of agent {0} refused: not allowed or agent not logged in", agentId), MonitoringLevel.Administrative);
				// A refusal and an agent not logged in both give 404, so the client cannot tell
				// them apart.
				request.Reject(404);
				return;
			}

			BaseApplication.Monitoring.Log(string.Format("Supervisor {0} forces agent {1} ({2}) to pause", supState.Account, agentState.Account, agentId));
			// The payload is the reason text for the pause followed by SupForcePauseFailureCode.
			OnForcePause(DispatcherItemTypes.Agent, agentId, "@@ForcePause", new object[] { string.Format("Forced to pause by supervisor {0}", SupervisorDisplayName(supState)), SupForcePauseFailureCode });
			request.Reject(200);
		}

		// Supervisor action: set the selected agent ready on the agent's behalf.
		private void ProcessActionSupSetReady(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
		{
			string agentId = parameters.Length > 0 ? parameters[0] : null;
			AgentStateMachine supState, agentState;
			IHttpSession agentSession;
			if (!TryGetSupervisedAgent(request.Session, agentId, out supState, out agentSession, out agentState))
			{
				BaseApplication.Monitoring.Log(string.Format("Supervisor set ready of agent {0} refused: not allowed or agent not logged in", agentId), MonitoringLevel.Administrative);
				request.Reject(404);
				return;
			}

			BaseApplication.Monitoring.Log(string.Format("Supervisor {0} sets agent {1} ({2}) ready", supState.Account, agentState.Account, agentId));
			SetReady(agentSession, agentState, true);
			request.Reject(200);
		}

		// Supervisor action: close the session of an agent that is not handling any contact.
		private void ProcessActionSupDisconnectAgent(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
		{
			string agentId = parameters.Length > 0 ? parameters[0] : null;
			AgentStateMachine supState, agentState;
			IHttpSession agentSession;
			if (!TryGetSupervisedAgent(request.Session, agentId, out supState, out agentSession, out agentState))
			{
				BaseApplication.Monitoring.Log(string.Format("Supervisor disconnection of agent {0} refused: not allowed or agent not logged in", agentId), MonitoringLevel.Administrative);
				request.Reject(404);
				return;
			}

			// Never yank a contact away: reject even if the client-side guard is bypassed
			if (HasContacts(agentState))
			{
				BaseApplication.Monitoring.Log(string.Format("Supervisor {0} disconnection of agent {1} ({2}) refused: the agent is handling a contact", supState.Account, agentState.Account, agentId), MonitoringLevel.Administrative);
				// 409 separates "agent is handling a contact" from the 404 refusals above.
				request.Reject(409);
				return;
			}

			BaseApplication.Monitoring.Log(string.Format("Supervisor {0} disconnects agent {1} ({2})", supState.Account, agentState.Account, agentId));
			try
			{
				// The session is closed first and then warned. An exception from either is logged,
				// and the request still gets 200.
				OnSessionClosed(agentSession);
				agentSession.AddEvent(new AgentWarningEvent(WarningCodes.SessionStolen, new string[] { "Session disconnected by supervisor {0}", SupervisorDisplayName(supState) }));
			}
			catch (Exception e)
			{
				BaseApplication.Monitoring.Log(e, MonitoringLevel.Administrative);
			}
			request.Reject(200);
		}

		private void HandleVoiceRecordEnableState(IHttpSession Session)
		{
			HandleVoiceRecordEnableState(Session, null, null);
		}
		#endregion
	}
}
