/*
 * Handles the client's session-level HTTP actions: connect, login, logout, role changes,
 * persistent key/value data and disconnect. Connect and login each build a plain-text reply of
 * key=value lines in a StringBuilder. PrepareConnectOrLoginReply then adds the agent's state, and
 * the reply is sent with trailing whitespace trimmed. DoLogin authenticates the agent and evicts
 * any other session logged in as the same agent, using the lock-guarded m_IdentifiedSessions map.
 * It then stores the agent's data in the dispatcher and puts the AgentStateMachine into the
 * session under "agent", where the other actions read it back. Login and settings changes enable
 * actions between LockEvents and ReleaseEvents, so the events this queues are written into the
 * same reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using ZalriRex;
using ZalriRex.Admin;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Configuration;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Dispatcher;
using Microsoft.JScript;
using Belnolia.Applications.AgentExtensions;
using Belnolia.Client;

namespace Belnolia.Applications
{
	public partial class ClientApp : ClientBaseApplication, IAgentExtensionRegistrar
	{
		/// <summary>
		/// Replies to a connect request with server, client-app and session identifiers plus every
		/// client-prefixed setting, without needing a login. It reuses the session's
		/// AgentStateMachine or creates one bound to the session, and can record the caller's
		/// source address from an "ipendpoint" parameter.
		/// </summary>
		private void ProcessActionConnect(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
		{
			try
			{
				StringBuilder stringBuilder = new StringBuilder(1000);
				string fullName = Assembly.GetExecutingAssembly().FullName;
				// The assembly FullName has the form "Name, Version=a.b.c.d, Culture=…", so
				// skipping the 8 characters of "Version=" and cutting at the next comma leaves
				// just "a.b.c.d".
				string versionPart = fullName.Substring(fullName.IndexOf("Version=") + 8);
				string clientAppVersion = versionPart.Substring(0, versionPart.IndexOf(','));
				AgentStateMachine agentStateMachine = null;
				if (request.Session.ContainsKey("agent"))
				{
					agentStateMachine = (request.Session["agent"] as AgentStateMachine);
				}
				if (agentStateMachine == null)
				{
					agentStateMachine = new AgentStateMachine(this, request.Session);
				}
				// Failures while refreshing request info are swallowed so that a connect still
				// gets its reply.
				try
				{
					agentStateMachine.UpdateRequestInfo(request);
				}
				catch
				{
				}
				if (parameters != null && parameters.Length != 0)
				{
					foreach (string parameter in parameters)
					{
						string[] keyValue = parameter.Split(new char[]
						{
							'='
						}, 2);
						// Parameters are split at the first '=' only, so values may contain '='.
						// An ipendpoint of "host:port" keeps only "host", because the text is cut
						// at the first ':'.
						if (keyValue[0].Equals("ipendpoint", StringComparison.OrdinalIgnoreCase) && keyValue.Length > 1 && !string.IsNullOrEmpty(keyValue[1]))
						{
							agentStateMachine.SourceIP = keyValue[1].Split(new char[]
							{
								':'
							})[0];
						}
					}
				}
				stringBuilder.AppendLine("request=connect");
				// AppendFormat with no arguments writes the literal prefix, and AppendLine then
				// adds the value and a newline.
				stringBuilder.AppendFormat("server=", Array.Empty<object>()).AppendLine(BasePacket.ServerVersion);
				stringBuilder.AppendFormat("version=", Array.Empty<object>()).AppendLine(clientAppVersion);
				stringBuilder.AppendFormat("session=", Array.Empty<object>()).AppendLine(request.SessionID);
				// Settings whose keys start with "client." or "client_" (any case) are passed to
				// the client verbatim as key=value lines.
				foreach (string key in base.Settings.AllKeys)
				{
					if (key.StartsWith("client.", StringComparison.OrdinalIgnoreCase) || key.StartsWith("client_", StringComparison.OrdinalIgnoreCase))
					{
						stringBuilder.Append(key).Append('=').AppendLine(base.Settings[key]);
					}
				}
				this.PrepareConnectOrLoginReply(agentStateMachine, stringBuilder);
				request.Response.Headers.Add("content-type", "text/plain");
				// TrimEnd with an empty array removes trailing whitespace, which drops the newline
				// left by the last AppendLine.
				request.Response.SendText(stringBuilder.ToString().TrimEnd(Array.Empty<char>()));
			}
			catch (Exception ex)
			{
				BaseApplication.Monitoring.Log(ex);
				throw ex;
			}
		}

		/// <summary>
		/// Returns null on any lookup, activity or password failure, and otherwise returns the
		/// AgentStateMachine now stored in the session under "agent". When the session already held
		/// a state for the same agent, that earlier object is reused. Otherwise the earlier state
		/// is cleared, and any other session registered for this agent is closed and sent a
		/// SessionStolen warning.
		/// </summary>
		private AgentStateMachine DoLogin(IHttpRequest request, string userAccount, string password, string domain, string extension, ClientRoles roles)
		{
			AgentStateMachine previousAgentState = null;
			bool reusedState = false;
			// When the authentication provider yields credentials, the agent is found by their
			// UserId and the password check below is skipped. Otherwise the agent is found by
			// account name.
			IUserCredentials userCredentials = this.m_DomainSettings.AuthenticationProvider?.Authenticate(request);
			// The previous state is taken out of the session up front, so a failed login leaves
			// the session without an "agent" entry.
			if (request.Session.ContainsKey("agent"))
			{
				previousAgentState = (request.Session["agent"] as AgentStateMachine);
				request.Session.Remove("agent");
			}
			AgentStateMachine agentState = new AgentStateMachine(this, request.Session);
			Agent agent = null;
			try
			{
				agentState.UpdateRequestInfo(request);
			}
			catch
			{
			}
			try
			{
				if (userCredentials != null)
				{
					agent = this.m_AdminAccess.GetAgent(userCredentials.UserId);
				}
				else
				{
					agent = this.m_AdminAccess.GetAgentByAccount(userAccount);
				}
			}
			catch (Exception ex)
			{
				BaseApplication.Monitoring.Log(ex, MonitoringLevel.Error);
			}
			// Missing and inactive agents are treated alike.
			if (agent == null || !agent.Active)
			{
				BaseApplication.Monitoring.Log(string.Format("Agent {0} not found", userAccount));
				return null;
			}
			try
			{
				if (userCredentials == null)
				{
					IAuthenticationApp authenticationApp = null;
					try
					{
						authenticationApp = this.m_DomainSettings.GetApplicationSettingsByServiceId("signon").Application as IAuthenticationApp;
					}
					catch
					{
					}
					// Authentication goes through the "signon" application when one is configured,
					// trying AuthenticateUser with false and then with true. Otherwise the
					// password must match as given or in its EncryptPassword form. Any exception
					// counts as a failed login.
					if (authenticationApp != null)
					{
						if (!(authenticationApp.AuthenticateUser(agent, password, false) || authenticationApp.AuthenticateUser(agent, password, true)))
						{
							return null;
						}
					}
					else if (!this.m_AdminAccess.VerifyAgentPassword(agent, password) && !this.m_AdminAccess.VerifyAgentPassword(agent, this.m_AdminAccess.EncryptPassword(password)))
					{
						return null;
					}
				}
			}
			catch
			{
				return null;
			}
			// An extension of "*" is replaced by the short code of the agent's assigned phone, and
			// is left as "*" if that lookup fails.
			if (extension == "*")
			{
				try
				{
					extension = this.m_AdminAccess.GetPhone(agent.PhoneId).ShortCode;
				}
				catch
				{
				}
			}
			// The map is read under its lock, but the other session is closed outside it. The same
			// agent is checked again under the lock further down.
			IHttpSession existingSession = null;
			lock (this.m_IdentifiedSessions)
			{
				this.m_IdentifiedSessions.TryGetValue(agent.Id, out existingSession);
			}
			// Another session logged in as this agent is closed and told why. The message names
			// the new extension when one was given.
			if (existingSession != null && existingSession.SessionID != request.Session.SessionID)
			{
				try
				{
					this.OnSessionClosed(existingSession);
					if (string.IsNullOrEmpty(extension))
					{
						existingSession.AddEvent(new AgentWarningEvent(WarningCodes.SessionStolen, new string[]
						{
							"Session disconnected due to new login request"
						}));
					}
					else
					{
						existingSession.AddEvent(new AgentWarningEvent(WarningCodes.SessionStolen, new string[]
						{
							"Session disconnected due to new login request from {0}",
							extension
						}));
					}
				}
				catch (Exception ex)
				{
					BaseApplication.Monitoring.Log(ex, MonitoringLevel.Trace);
				}
			}
			// Extension hook failures are ignored so that they cannot block a login.
			if (this.m_ClientExtension != null)
			{
				try
				{
					this.m_ClientExtension.AgentLogin(agent, extension);
				}
				catch
				{
				}
			}
			agentState.FillAdminData(agent);
			agentState.SessionID = request.Session.SessionID;
			agentState.Extension = extension;
			// An agent with no teams still logs in, but ProcessActionLogin then queues an
			// IncorrectAdminSettings warning for it.
			if (agent.AgentTeams.Count < 1)
			{
				agentState.AdministrativeWarning = true;
			}
			// The agent is owned by this server instance when no "@@SessionManager" is recorded or
			// when it matches this instance's ApplicationServerInstanceId. Only then is it added
			// to the dispatcher.
			string sessionManager = this.m_Dispatcher.GetItemData(DispatcherItemTypes.BelnoliaAgent, agentState.AgentID, "@@SessionManager") as string;
			if (string.IsNullOrEmpty(sessionManager) || sessionManager.Equals(AppDomain.CurrentDomain.GetData("ApplicationServerInstanceId")))
			{
				agentState.OwnAgent = true;
				this.m_Dispatcher.AddItem(DispatcherItemTypes.BelnoliaAgent, agentState.AgentID);
			}
			// Without an extension, "@@Extension" is still set, to an empty string, so an earlier
			// extension does not linger.
			if (!string.IsNullOrEmpty(extension))
			{
				this.m_Dispatcher.SetItemData(DispatcherItemTypes.BelnoliaAgent, agentState.AgentID, "@@Extension", extension);
			}
			else
			{
				this.m_Dispatcher.SetItemData(DispatcherItemTypes.BelnoliaAgent, agentState.AgentID, "@@Extension", string.Empty);
			}
			// When the same agent logs in again on this session, the earlier state object is kept,
			// with its own field values, instead of the new one. This skips the "Connected"
			// trigger and the session bookkeeping below.
			if (previousAgentState != null)
			{
				if (previousAgentState.AgentID == agentState.AgentID)
				{
					agentState = previousAgentState;
					reusedState = true;
				}
				else
				{
					this.ClearState(previousAgentState, request.Session);
				}
			}
			string[] teamIds = new string[agent.AgentTeams.Count];
			for (int j = 0; j < teamIds.Length; j++)
			{
				teamIds[j] = agent.AgentTeams[j].TeamId;
			}
			// Clone gives this state its own copy of the restrictions array.
			agentState.ViewRestrictions = (this.m_AdminAccess.GetAgentViewRestrictions(agentState.AgentID).Clone() as ViewRestriction[]);
			agentState.Roles = roles;
			// A requested Supervisor role is removed from agents who are not supervisors, and
			// ActiveRole starts as all remaining roles.
			if (!this.m_AdminAccess.IsSupervisor(agentState.AgentID))
			{
				agentState.Roles &= ~ClientRoles.Supervisor;
			}
			agentState.ActiveRole = agentState.Roles;
			// The source IP falls back to the remote endpoint's address when no "ipendpoint" was
			// supplied on connect. The roles are stored as an int.
			this.m_Dispatcher.SetItemData(DispatcherItemTypes.BelnoliaAgent, agentState.AgentID, new string[]
			{
				"@@SessionManager",
				"@@SourceIP",
				"@@Account",
				"@@Teams",
				"@@ClientRoles"
			}, new object[]
			{
				AppDomain.CurrentDomain.GetData("ApplicationServerInstanceId") as string,
				(agentState.SourceIP ?? ((IPEndPoint)request.ClientChannel.ClientEndPoint).Address.ToString()),
				agentState.Account,
				teamIds,
				(int)agentState.Roles
			});
			if (!reusedState)
			{
				this.m_Dispatcher.TriggerItem(DispatcherItemTypes.BelnoliaAgent, agentState.AgentID, "@@SessionState", "Connected");
				lock (this.m_IdentifiedSessions)
				{
					IHttpSession identifiedSession;
					// This runs under the lock. If another session is registered for the agent,
					// this session replaces it, and ownership carries over when the old session's
					// state owned the agent. A session with no agent state also makes this one the
					// owner. Afterwards the old session is closed, its "agent" entry set to null
					// and a SessionStolen warning queued for it.
					if (this.m_IdentifiedSessions.TryGetValue(agentState.AgentID, out identifiedSession))
					{
						if (identifiedSession.SessionID != request.Session.SessionID)
						{
							try
							{
								this.m_IdentifiedSessions.Remove(agentState.AgentID);
							}
							catch
							{
							}
							this.m_IdentifiedSessions.Add(agentState.AgentID, request.Session);
							if (((IDictionary<string, object>)identifiedSession).ContainsKey("agent") && ((IDictionary<string, object>)identifiedSession)["agent"] != null)
							{
								if (((AgentStateMachine)((IDictionary<string, object>)identifiedSession)["agent"]).OwnAgent)
								{
									agentState.OwnAgent = true;
								}
								this.OnSessionClosed(identifiedSession);
								((IDictionary<string, object>)identifiedSession)["agent"] = null;
							}
							else
							{
								agentState.OwnAgent = true;
								BaseApplication.Monitoring.Log("Found identified session without agent state!", MonitoringLevel.Warning);
							}
							if (string.IsNullOrEmpty(extension))
							{
								identifiedSession.AddEvent(new AgentWarningEvent(WarningCodes.SessionStolen, new string[]
								{
									"Session disconnected due to new login request"
								}));
							}
							else
							{
								identifiedSession.AddEvent(new AgentWarningEvent(WarningCodes.SessionStolen, new string[]
								{
									"Session disconnected due to new login request from {0}",
									extension
								}));
							}
						}
					}
					else
					{
						this.m_IdentifiedSessions.Add(agentState.AgentID, request.Session);
					}
				}
			}
			((IDictionary<string, object>)request.Session)["agent"] = agentState;
			// The new or reused state was stored under "agent" just above, so later actions on
			// this session find it.
			return agentState;
		}

		private void ProcessActionLogin(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
		{
			StringBuilder stringBuilder = new StringBuilder(5000);
			string fullName = Assembly.GetExecutingAssembly().FullName;
			fullName = fullName.Substring(fullName.IndexOf("Version=") + 8);
			string clientAppVersion = fullName.Substring(0, fullName.IndexOf(','));
			AgentStateMachine agentStateMachine = null;
			if (request.Session.ContainsKey("agent"))
			{
				agentStateMachine = (request.Session["agent"] as AgentStateMachine);
			}
			if (parameters.Length < 1)
			{
				request.Reject(400);
				return;
			}
			string account = parameters[0];
			int domainSeparator = account.IndexOf('\\');
			int passwordSeparator = account.IndexOf(':');
			// The second parameter is the default extension, even in key=value form. A later
			// "extension=" entry overrides it.
			string extension = (parameters.Length > 1) ? parameters[1] : null;
			string activeRole = null;
			ClientRoles clientRoles = ClientRoles.None;
			for (int i = 1; i < parameters.Length; i++)
			{
				string[] keyValue = parameters[i].Split(new char[]
				{
					'='
				}, 2);
				if (keyValue[0].Equals("roles", StringComparison.OrdinalIgnoreCase))
				{
					try
					{
						// Enum.Parse accepts comma-separated names, case-insensitively, so
						// "agent,supervisor" yields both flags. Unparsable roles leave the value
						// unchanged.
						clientRoles = (ClientRoles)Enum.Parse(typeof(ClientRoles), keyValue[1], true);
						continue;
					}
					catch
					{
						continue;
					}
				}
				if (keyValue[0].Equals("extension", StringComparison.OrdinalIgnoreCase))
				{
					extension = keyValue[1];
				}
				else if (keyValue[0].Equals("activerole", StringComparison.OrdinalIgnoreCase))
				{
					activeRole = keyValue[1];
				}
			}
			// Without both separators, DoLogin is not called, and only a state already in the
			// session can satisfy the null check below.
			if (domainSeparator >= 0 && passwordSeparator >= 0)
			{
				agentStateMachine = this.DoLogin(request, account.Substring(domainSeparator + 1, passwordSeparator - (domainSeparator + 1)), account.Substring(passwordSeparator + 1), account.Substring(0, domainSeparator), extension, clientRoles);
			}
			if (agentStateMachine == null)
			{
				request.Reject(404, "Invalid user identification");
				return;
			}
			ClientRoles roles = agentStateMachine.Roles;
			if (!string.IsNullOrEmpty(activeRole))
			{
				try
				{
					// The requested active role is masked with Roles, so roles the agent lacks
					// drop out. Parse errors keep the ActiveRole set by DoLogin.
					agentStateMachine.ActiveRole = ((ClientRoles)Enum.Parse(typeof(ClientRoles), activeRole, true) & agentStateMachine.Roles);
				}
				catch
				{
				}
			}
			if (agentStateMachine.AdministrativeWarning)
			{
				request.Session.AddEvent(new AgentWarningEvent(WarningCodes.IncorrectAdminSettings, new string[]
				{
					"User could have incorrect administration settings, please contact your administrator"
				}));
			}
			this.PrepareConnectOrLoginReply(agentStateMachine, stringBuilder);
			// Events raised while the actions are enabled are held back, then written into the
			// reply in Compatible format by the finally block, even if a step throws.
			request.Session.LockEvents();
			try
			{
				// An agent with no channel available, no contacts and no pause code starts in the
				// Initial pause.
				if ((agentStateMachine.ActiveRole & ClientRoles.Agent) != ClientRoles.None && !agentStateMachine.AvailableVoice && !agentStateMachine.AvailableMail && !agentStateMachine.AvailableChat && agentStateMachine.Contacts.Count == 0 && agentStateMachine.PauseCodeId == null)
				{
					agentStateMachine.PauseCodeId = WellknownPauseIds.Initial;
				}
				this.SetAvailableState(request.Session, agentStateMachine);
				this.EnableAllActions(request.Session, false, new bool?(false), stringBuilder);
				// Role checks here use equality, so the agent-only and supervisor-only actions are
				// enabled only when exactly that single role is active.
				if (agentStateMachine.ActiveRole == ClientRoles.Agent)
				{
					bool canGetMoreVoice = this.CanGetMoreVoice(agentStateMachine);
					bool canGetMoreChat = this.CanGetMoreChat(agentStateMachine);
					bool canGetMoreMail = this.CanGetMoreMail(agentStateMachine);
					this.EnableAction(request.Session, CommandCodes.StartScript, true);
					this.EnableAction(request.Session, CommandCodes.TerminateContact, true);
					this.EnableAction(request.Session, CommandCodes.WaitForCall, canGetMoreVoice);
					this.EnableAction(request.Session, CommandCodes.WaitForChat, canGetMoreChat);
					this.EnableAction(request.Session, CommandCodes.WaitForMail, canGetMoreMail);
					this.EnableAction(request.Session, CommandCodes.Pause, true, new bool?(true));
					this.EnableAction(request.Session, CommandCodes.SearchMode, canGetMoreVoice);
					this.EnableAction(request.Session, CommandCodes.ContactPickup, canGetMoreVoice || canGetMoreChat || canGetMoreMail);
					this.EnableAction(request.Session, CommandCodes.Ready, canGetMoreVoice || canGetMoreChat || canGetMoreMail, new bool?(false));
					this.EnableAction(request.Session, CommandCodes.RequestAssistance, true);
				}
				if (agentStateMachine.ActiveRole == ClientRoles.Supervisor)
				{
					this.EnableAction(request.Session, CommandCodes.SupervisionSelect, true);
				}
				this.EnableAction(request.Session, CommandCodes.VoiceNewCall, true);
				this.EnableAction(request.Session, CommandCodes.VoicePersonalCall, true);
				this.EnableAction(request.Session, CommandCodes.VoiceTrialCall, false);
				this.EnableAction(request.Session, CommandCodes.VoiceConsultationCall, false);
				this.EnableAction(request.Session, CommandCodes.VoiceReconnectCall, false);
				this.EnableAction(request.Session, CommandCodes.VoiceRebootCall, false);
				this.EnableAction(request.Session, CommandCodes.RecordingSelect, true);
				this.EnableAction(request.Session, CommandCodes.RecordingListen, true);
				this.EnableAction(request.Session, CommandCodes.Transcribe, true);
			}
			finally
			{
				request.Session.ReleaseEvents(HttpSessionEventFormat.Compatible, stringBuilder);
			}
			// Optional list settings are appended after the events, and only when they are
			// configured.
			if (this.m_Settings["ManualCallList"] != null)
			{
				stringBuilder.Append("manualcalllist=").AppendLine(this.m_Settings["ManualCallList"]);
			}
			if (this.m_Settings["WellKnownChatList"] != null)
			{
				stringBuilder.Append("wellknownchatlist=").AppendLine(this.m_Settings["WellKnownChatList"]);
			}
			if (this.m_Settings["WellKnownMailList"] != null)
			{
				stringBuilder.Append("wellknownmaillist=").AppendLine(this.m_Settings["WellKnownMailList"]);
			}
			request.Response.Headers.Add("content-type", "text/plain");
			request.Response.SendText(stringBuilder.ToString().TrimEnd(Array.Empty<char>()));
		}

		/// <summary>
		/// Runs the session-closed handling but keeps the HTTP session itself.
		/// ProcessActionDisconnect is the action that disposes it.
		/// </summary>
		private void ProcessActionLogout(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
		{
			this.OnSessionClosed(request.Session);
			request.Reject(200);
		}

		/// <summary>
		/// Needs a logged-in session and at least one parameter, otherwise it rejects with 400. The
		/// roles are parsed in one pass and the active role in a second pass, so "activerole" is
		/// masked against the updated Roles whatever the parameter order.
		/// </summary>
		private void ProcessActionChangeSettings(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
		{
			AgentStateMachine agentStateMachine = null;
			if (request.Session.ContainsKey("agent"))
			{
				agentStateMachine = (request.Session["agent"] as AgentStateMachine);
			}
			if (agentStateMachine == null || parameters.Length < 1)
			{
				request.Reject(400);
				return;
			}
			ClientRoles clientRoles = ClientRoles.None;
			StringBuilder stringBuilder = new StringBuilder(1000);
			for (int i = 0; i < parameters.Length; i++)
			{
				string[] keyValue = parameters[i].Split(new char[]
				{
					'='
				}, 2);
				if (keyValue[0].Equals("roles", StringComparison.OrdinalIgnoreCase))
				{
					try
					{
						clientRoles = (ClientRoles)Enum.Parse(typeof(ClientRoles), keyValue[1], true);
					}
					catch
					{
					}
				}
			}
			// The Supervisor role is removed for non-supervisors before being merged, as in
			// DoLogin.
			if ((clientRoles & ClientRoles.Supervisor) != ClientRoles.None && !this.m_AdminAccess.IsSupervisor(agentStateMachine.AgentID))
			{
				clientRoles &= ~ClientRoles.Supervisor;
			}
			// The OR only adds roles. This action never removes a role granted earlier.
			agentStateMachine.Roles |= clientRoles;
			for (int k = 0; k < parameters.Length; k++)
			{
				string[] keyValue = parameters[k].Split(new char[]
				{
					'='
				}, 2);
				if (keyValue[0].Equals("activerole", StringComparison.OrdinalIgnoreCase))
				{
					try
					{
						agentStateMachine.ActiveRole = ((ClientRoles)Enum.Parse(typeof(ClientRoles), keyValue[1], true) & agentStateMachine.Roles);
					}
					catch
					{
					}
				}
			}
			request.Session.LockEvents();
			try
			{
				// Unlike at login, an existing pause code is overwritten with Initial here, and
				// the role must be exactly Agent.
				if (agentStateMachine.ActiveRole == ClientRoles.Agent && !agentStateMachine.AvailableVoice && !agentStateMachine.AvailableMail && !agentStateMachine.AvailableChat && agentStateMachine.Contacts.Count == 0)
				{
					agentStateMachine.PauseCodeId = WellknownPauseIds.Initial;
				}
				this.SetAvailableState(request.Session, agentStateMachine, false, false, stringBuilder);
				this.EnableAllActions(request.Session, false, new bool?(false), stringBuilder);
				if (agentStateMachine.ActiveRole == ClientRoles.Agent)
				{
					if (agentStateMachine.Teams.Count((TeamInfo t) => !t.Active) > 0)
					{
						request.Session.AddEvent(new AgentWarningEvent(WarningCodes.TeamSelection, new string[]
						{
							"Some teams were previously deselected!"
						}));
					}
					bool canGetMoreVoice = this.CanGetMoreVoice(agentStateMachine);
					bool canGetMoreChat = this.CanGetMoreChat(agentStateMachine);
					bool canGetMoreMail = this.CanGetMoreMail(agentStateMachine);
					this.EnableAction(request.Session, CommandCodes.StartScript, true, stringBuilder);
					this.EnableAction(request.Session, CommandCodes.TerminateContact, true, stringBuilder);
					this.EnableAction(request.Session, CommandCodes.WaitForCall, canGetMoreVoice, new bool?(agentStateMachine.AvailableVoice), stringBuilder);
					this.EnableAction(request.Session, CommandCodes.WaitForChat, canGetMoreChat, new bool?(agentStateMachine.AvailableChat), stringBuilder);
					this.EnableAction(request.Session, CommandCodes.WaitForMail, canGetMoreMail, new bool?(agentStateMachine.AvailableMail), stringBuilder);
					this.EnableAction(request.Session, CommandCodes.Pause, false, new bool?(true), stringBuilder);
					this.EnableAction(request.Session, CommandCodes.SearchMode, canGetMoreVoice, stringBuilder);
					this.EnableAction(request.Session, CommandCodes.ContactPickup, canGetMoreVoice || canGetMoreChat || canGetMoreMail, stringBuilder);
					// Ready reports true when voice, chat and mail are all available, null when
					// only some are, and false when none are.
					this.EnableAction(request.Session, CommandCodes.Ready, canGetMoreVoice || canGetMoreChat || canGetMoreMail, (agentStateMachine.AvailableVoice && agentStateMachine.AvailableChat && agentStateMachine.AvailableMail) ? new bool?(true) : ((agentStateMachine.AvailableVoice || agentStateMachine.AvailableChat || agentStateMachine.AvailableMail) ? null : new bool?(false)), stringBuilder);
					this.EnableAction(request.Session, CommandCodes.RequestAssistance, true, stringBuilder);
				}
				if (agentStateMachine.ActiveRole == ClientRoles.Supervisor)
				{
					this.EnableAction(request.Session, CommandCodes.SupervisionSelect, true);
				}
				this.EnableAction(request.Session, CommandCodes.VoiceNewCall, true);
				this.EnableAction(request.Session, CommandCodes.VoicePersonalCall, true);
				this.EnableAction(request.Session, CommandCodes.VoiceTrialCall, false);
				this.EnableAction(request.Session, CommandCodes.VoiceConsultationCall, false);
				this.EnableAction(request.Session, CommandCodes.VoiceReconnectCall, false);
				this.EnableAction(request.Session, CommandCodes.VoiceRebootCall, false);
				this.EnableAction(request.Session, CommandCodes.RecordingSelect, true);
				this.EnableAction(request.Session, CommandCodes.RecordingListen, true);
				this.EnableAction(request.Session, CommandCodes.Transcribe, true);
			}
			finally
			{
				request.Session.ReleaseEvents(HttpSessionEventFormat.Compatible, stringBuilder);
			}
			// Supervisors restart their supervision info at progress level 1.
			if (agentStateMachine.ActiveRole == ClientRoles.Supervisor)
			{
				agentStateMachine.SupInfoProgressLevel = 1;
			}
			// The dispatcher's "@@ClientRoles" entry now holds the active role, whereas DoLogin
			// stored the full Roles.
			this.m_Dispatcher.SetItemData(DispatcherItemTypes.BelnoliaAgent, agentStateMachine.AgentID, "@@ClientRoles", (int)agentStateMachine.ActiveRole);
			request.Response.Headers.Add("content-type", "text/plain");
			request.Response.SendText(stringBuilder.ToString().TrimEnd(Array.Empty<char>()));
		}

		/// <summary>
		/// Stores a value in the shared persistent-data dispatcher item and replies with the key
		/// used. The key and value come from the "key" and "value" commands, with the raw request
		/// body when no "value" is given, or else from parameters[0] and parameters[1]. An empty
		/// key is replaced by a new 32-hex-digit GUID, so the client learns the generated key from
		/// the reply.
		/// </summary>
		private void ProcessActionSaveData(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
		{
			string key = null;
			object value = null;
			if (commands.ContainsKey("key"))
			{
				key = commands["key"];
				if (string.IsNullOrEmpty(key))
				{
					key = Guid.NewGuid().ToString("N");
				}
				if (commands.ContainsKey("value"))
				{
					value = commands["value"];
				}
				else
				{
					value = request.RawData;
				}
			}
			else
			{
				if (parameters.Length < 1)
				{
					request.Reject(404, "No parameters");
					return;
				}
				key = parameters[0];
				if (string.IsNullOrEmpty(key))
				{
					key = Guid.NewGuid().ToString("N");
				}
				value = ((parameters.Length > 1) ? parameters[1] : null);
			}

		
			// Values are unescaped with JScript's unescape, which decodes %XX and %uXXXX
			// sequences. A null value is stored as null.
			m_Dispatcher.SetItemData(DispatcherItemTypes.PersistentData, "BelnoliaClientPersistentData", key, 
				(value == null) ? 
				null : 
				GlobalObject.unescape(value), true);

			request.Response.SendText(key);
		}

		/// <summary>
		/// Reads a key from the "key" command or parameters[0], rejecting with 404 when there is
		/// none.
		/// </summary>
		private void ProcessActionLoadData(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
		{
			string key = null;
			object data = null;
			if (commands.ContainsKey("key"))
			{
				key = commands["key"];
			}
			else if (parameters.Length != 0)
			{
				key = parameters[0];
			}
			if (key == null)
			{
				request.Reject(404, "No key");
				return;
			}
			// "SimulateChat" and "SimulateMail" are reserved keys that trigger a simulated contact
			// instead of a read.
			if (key.Equals("SimulateChat", StringComparison.OrdinalIgnoreCase))
			{
				this.SimulateChatContact(request.Session);
				request.Reject(200);
				return;
			}
			if (key.Equals("SimulateMail", StringComparison.OrdinalIgnoreCase))
			{
				this.SimulateMailContact(request.Session);
				request.Reject(200);
				return;
			}
			// A missing entry gives an empty 200 reply. Byte arrays are sent raw and other values
			// as their ToString text.
			data = this.m_Dispatcher.GetItemData(DispatcherItemTypes.PersistentData, "BelnoliaClientPersistentData", key);
			if (data == null)
			{
				request.Reject(200);
				return;
			}
			if (data is byte[])
			{
				request.Response.SendBuffer((byte[])data);
				return;
			}
			request.Response.SendText(data.ToString());
		}

		private void ProcessActionNewGuid(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
		{
			request.Response.SendText(Guid.NewGuid().ToString("N"));
		}

		/// <summary>
		/// Disposes the HTTP session itself, unlike logout, and then answers 200.
		/// </summary>
		private void ProcessActionDisconnect(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
		{
			((IDisposable)request.Session).Dispose();
			request.Reject(200);
		}

		/// <summary>
		/// Shorthand overload used by login, passing false for both flags and no reply builder.
		/// </summary>
		private void SetAvailableState(IHttpSession session, AgentStateMachine state)
		{
			this.SetAvailableState(session, state, false, false, null);
		}
	}
}
