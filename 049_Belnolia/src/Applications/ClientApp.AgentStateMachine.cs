using System;
using System.Collections.Generic;
using ZalriRex;
using ZalriRex.Admin;
using ZalriRex.ApplicationServer;
using Belnolia.Client;
using Belnolia.Applications.AgentExtensions;

namespace Belnolia.Applications
{
    public partial class ClientApp
    {
        /// <summary>
        /// The state of one client session (session["agent"]): who is logged in and with which
        /// roles, the agent's contacts, availability per media, pause, timers, supervision
        /// selections, and the agent commands (StandardActions) with the state last sent to the
        /// client. It is created on ~connect or ~login and becomes Valid once the admin data of the
        /// agent is filled in; ClearState ends it. Extension functions see it as IAgentInfo.
        /// </summary>
        internal class AgentStateMachine : IAgentInfo
        {
            private readonly ClientApp m_App;

            public AgentStateMachine(ClientApp app, IHttpSession session)
            {
                m_App = app;
                SessionID = session.SessionID;
                Contacts = new ContactsList(session, this);
                StandardActions = new SortedDictionary<CommandCodes, ActionInfo>();
                Action(CommandCodes.WaitForCall, app.ProcessActionAvailableVoice);
                Action(CommandCodes.WaitForChat, app.ProcessActionAvailableChat);
                Action(CommandCodes.WaitForMail, app.ProcessActionAvailableMail);
                Action(CommandCodes.Ready, app.ProcessActionReady);
                Action(CommandCodes.Pause, app.ProcessActionPause);
                Action(CommandCodes.SearchMode, app.ProcessActionSearchMode);
                Action(CommandCodes.ContactPickup, app.ProcessActionContactPickup);
                Action(CommandCodes.PriorityPickup, app.ProcessActionPriorityPickup);
                Action(CommandCodes.StartScript, app.ProcessActionStartScript);
                Action(CommandCodes.TerminateContact, app.ProcessActionTerminateContact);
                Action(CommandCodes.SetQualification, app.ProcessActionSetQualification);
                Action(CommandCodes.Extend, app.ProcessActionExtend);
                Action(CommandCodes.ShowHistory, app.ProcessActionShowHistory);
                Action(CommandCodes.RequestAssistance, app.ProcessActionRequestAssistance);
                Action(CommandCodes.VoiceNewCall, app.ProcessActionVoiceNewCall);
                Action(CommandCodes.VoicePersonalCall, app.ProcessActionVoicePersonalCall);
                Action(CommandCodes.VoiceTrialCall, app.ProcessActionVoiceTrialCall);
                Action(CommandCodes.VoiceConsultationCall, app.ProcessActionVoiceConsultationCall);
                Action(CommandCodes.VoiceReconnectCall, app.ProcessActionVoiceReconnectCall);
                Action(CommandCodes.VoiceRebootCall, app.ProcessActionVoiceRebootCall);
                Action(CommandCodes.VoiceFeedbackCall, null);
                Action(CommandCodes.VoiceHold, app.ProcessActionVoiceHold);
                Action(CommandCodes.VoiceRetrieve, app.ProcessActionVoiceRetrieve);
                Action(CommandCodes.VoiceHangup, app.ProcessActionVoiceHangup);
                Action(CommandCodes.VoiceTransfer, app.ProcessActionVoiceTransfer);
                Action(CommandCodes.VoiceForward, app.ProcessActionVoiceForward);
                Action(CommandCodes.VoiceConference, app.ProcessActionVoiceConference);
                Action(CommandCodes.VoiceRecord, app.ProcessActionVoiceRecord);
                Action(CommandCodes.VoiceListen, app.ProcessActionVoiceListen);
                Action(CommandCodes.ForbidRecording, app.ProcessActionForbidRecording);
                Action(CommandCodes.SuspendRecording, app.ProcessActionSuspendRecording);
                Action(CommandCodes.VoicemailListen, app.ProcessActionVoicemailListen);
                Action(CommandCodes.RecordingSelect, app.ProcessActionRecordingSelect);
                Action(CommandCodes.RecordingListen, app.ProcessActionRecordingListen);
                Action(CommandCodes.LastConversationListen, app.ProcessActionLastConversationListen);
                Action(CommandCodes.Transcribe, app.ProcessActionTranscribeRequest);
                Action(CommandCodes.ChatNewCall, null);
                Action(CommandCodes.ChatHold, app.ProcessActionChatHold);
                Action(CommandCodes.ChatRetrieve, app.ProcessActionChatRetrieve);
                Action(CommandCodes.ChatHangup, app.ProcessActionChatHangup);
                Action(CommandCodes.ChatForward, app.ProcessActionChatForward);
                Action(CommandCodes.ChatSpy, app.ProcessActionChatSpy);
                Action(CommandCodes.MailNewMail, null);
                Action(CommandCodes.MailReply, app.ProcessActionMailReply);
                Action(CommandCodes.MailReplySender, app.ProcessActionMailReplySender);
                Action(CommandCodes.MailForward, app.ProcessActionMailForward);
                Action(CommandCodes.SupervisionSelect, app.ProcessActionSupervisionSelect);
                Action(CommandCodes.ViewScreen, app.ProcessActionViewScreen);
                Action(CommandCodes.ExternalSpy, app.ProcessActionVoiceExternalSpy);
                Action(CommandCodes.GetCallback, null);
            }

            private void Action(CommandCodes code, ActionHandler handler)
            {
                StandardActions.Add(code, new ActionInfo(handler));
            }

            #region IAgentInfo
            public string SessionID { get; set; }
            public string AgentID { get; set; }
            public string Account { get; set; }
            public object AdminAgent { get; set; }
            #endregion

            /// <summary>
            /// The agent commands of this session, with the state last sent to its client.
            /// </summary>
            public SortedDictionary<CommandCodes, ActionInfo> StandardActions;

            public ContactsList Contacts;
            public string ActiveContactId;
            public ContactInfo OfferedContact;

            public bool Valid;
            public bool OwnAgent;
            public bool AdministrativeWarning;
            public string Name;
            public string Description;
            public string Extension;
            public object AdminPhone;
            public ClientRoles Roles;
            public ClientRoles ActiveRole;
            public TeamCollection Teams = new TeamCollection();
            public ViewRestriction[] ViewRestrictions = new ViewRestriction[0];
            /// <summary>Cache of SupCheckFilter: supervision source and information to allowed.</summary>
            public Dictionary<string, bool> AllowedViews = new Dictionary<string, bool>();

            /// <summary>Where the client first came from (for scripts and the softphone gateway).</summary>
            public string SourceIP;
            public string InitialHost;
            public Uri InitialUri;

            // Availability, pause and state sent to the client
            public bool AvailableVoice, AvailableMail, AvailableChat;
            public bool AutoReadyVoice, AutoReadyMail, AutoReadyChat;
            public bool RestrictedOutbound;
            public bool IndirectAvailable;
            public bool Pause;
            public string PauseCodeId;
            public AgentsStateCode LastAgentStateCode;
            public string LastPauseCodeId;
            public bool WrapupVoice;

            // Pending timers (AsyncExecutionTimer entries of the agent)
            public bool DelayedAutoReady, DelayedWrapupClose, DelayedAutoDial;

            // Options of the agent's client. The admin data holds none of them, so they keep these
            // defaults: nothing extra allowed, no automatic ready (-1).
            public bool AllowTeamSelection, PersistTeamSelection, AllowSupTeamSelection;
            public bool AllowDialOnBehalf, ForceDialThroughSup;
            public bool AllowConsultInConference, AllowConsultOnPersonalCall;
            public bool RestrictRebootToMaxAttempts, RestrictReconnectToMaxAttempts;
            public bool AutoDialPreview, AutoRedial, HideNumbers, NotifyForcePause;
            public int AutoReady = -1;
            public int AutoReadyAfterForcePause = -1;
            public string[] ViewClientAddons = new string[0];
            public string[] ViewServerAddons = new string[0];

            // Supervision
            public int SupInfoProgressLevel;
            public string SupervisionSelectedAgentId;
            public string SupervisionSelectedObjectId;
            public SupervisionCategory SupervisionSelectedObjectType;
            public int SupervisionSelectedProperty = -1;
            public string SupervisionViewScreenTarget;
            public bool SupervisionViewing;
            public string SupervisionVoiceListenTarget;
            public bool SupervisionVoiceListening;
            public List<string> SupervisionVoiceRecordTargets = new List<string>();
            public string ChatSpyAgentId;
            public string SelectedRecording;
            /// <summary>Supervisors selecting, listening to or viewing this agent (Interlocked).</summary>
            public int SupervisorsSelecting, SupervisorsListening, SupervisorsViewing;

            /// <summary>
            /// Takes the agent's identity, phone and teams from the admin data; the session is then
            /// valid.
            /// </summary>
            public void FillAdminData(Agent agent)
            {
                AdminAgent = agent;
                AgentID = agent.Id;
                Account = agent.Account;
                Name = agent.Description;
                Description = agent.Description;
                AdminPhone = string.IsNullOrEmpty(agent.PhoneId) ? null : m_App.m_AdminAccess.GetPhone(agent.PhoneId);
                var teams = new TeamCollection();
                foreach (AgentTeam t in agent.AgentTeams)
                {
                    if (t.Team != null && !teams.Contains(t.TeamId))
                        teams.Add(new TeamInfo(t.TeamId, true, t.Team.Description));
                }
                Teams = teams;
                Valid = true;
            }

            /// <summary>
            /// Remembers the address the client first used (InitialUri, InitialHost).
            /// </summary>
            public void UpdateRequestInfo(IHttpRequest request)
            {
                if (InitialUri == null)
                {
                    InitialUri = request.Url;
                    InitialHost = request.Url.Host;
                }
            }

            /// <summary>Whether the agent has full rights on the activity or queue (admin rights).</summary>
            public bool ReadAdminFullFlag(string activityId, string queueId)
            {
                return m_App.m_AdminAccess.AgentFullFlag(AgentID, activityId, queueId);
            }

            /// <summary>Whether the agent has power rights on the activity or queue (admin rights).</summary>
            public bool ReadAdminPowerFlag(string activityId, string queueId)
            {
                return m_App.m_AdminAccess.AgentPowerFlag(AgentID, activityId, queueId);
            }
        }
    }
}
