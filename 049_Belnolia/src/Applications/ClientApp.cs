/*
 * Hosts the agent-facing client application in the application server. It maps "~"-prefixed action
 * names to handler methods, registers itself in the domain as the single "AgentSessionManager",
 * and wires together the dispatcher, admin access and an optional service extension. Load must run
 * before Start: Load applies settings such as the static file path, admin connection, debug flags
 * and extension type. Start then creates the dispatcher client, falls back to the domain's shared
 * admin access when no private connection is set, and registers trigger handlers and the
 * supervision thread only if every earlier step succeeded. Settings events re-enter
 * SettingsChanged while running, so admin access and the extension can be replaced live. Unload
 * stops the supervision thread, unloads the extension, then unloads the base.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Text.RegularExpressions;
using System.Runtime.Serialization.Json;
using System.Threading;
using ZalriRex.Tools.Threading;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Configuration;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.ApplicationServer.Applications;
using ZalriRex.Dispatcher;
using ZalriRex.Admin;
using ZalriRex.Data;
using Belnolia.Client;
using Belnolia.Applications.AgentExtensions;
using System.Linq;
using System.Collections;
using System.Collections.Concurrent;

namespace Belnolia.Applications
{
    public partial class ClientApp : ClientBaseApplication, IAgentExtensionRegistrar
    {
        /// <summary>
        /// Optional extension created from the "clientServiceExtensionType" setting. It is replaced
        /// or unloaded whenever that setting changes, and Load is called on it from both
        /// SettingsChanged and Start.
        /// </summary>
        IBelnoliaClientServiceExtension m_ClientExtension;
        /// <summary>
        /// Registry that outside code fills through the IAgentExtensionRegistrar methods below.
        /// </summary>
        private ExtensionFunctions ExtensionFunctions = new ExtensionFunctions();

        /// <summary>
        /// Background thread running SupervisionLoop. It is created only at the end of a successful
        /// Start and stopped in Unload.
        /// </summary>
        private ControlledThread m_SupervisionLoop = null;

        /// <summary>
        /// Table from action name to handler that the constructor fills. SortedDictionary.Add
        /// throws on a repeated key, so each name added there must be unique or construction fails.
        /// </summary>
        private SortedDictionary<string, ActionInfo> m_SystemActions = new SortedDictionary<string,ActionInfo>();

        /// <summary>
        /// Holds the private admin connection built from the "adminConnection" setting. It stays
        /// null when that setting is absent, and then Start uses the shared admin access.
        /// </summary>
        private DBConnectionProperties m_AdminConnectionProperties = null;
        /// <summary>
        /// Either a private AdminAccess created in SettingsChanged or the shared one taken from the
        /// domain in Start.
        /// </summary>
        private AdminAccess m_AdminAccess = null;
        private DebugFlags m_DebugFlags = DebugFlags.DebugLevel0;
        /// <summary>
        /// Created in Start. While it is still null, SettingsChanged skips subscribing to team
        /// changes, because Start does that subscription itself.
        /// </summary>
        private DispatcherClient m_Dispatcher = null;

        /// <summary>
        /// Sessions keyed by agent id, shared by dispatcher callbacks and admin events. Every
        /// access locks this dictionary.
        /// </summary>
        private SortedDictionary<string, IHttpSession> m_IdentifiedSessions = new SortedDictionary<string, IHttpSession>();

        /// <summary>
        /// Builds the action table before any load or start, so the handlers are available as soon
        /// as the object exists.
        /// </summary>
        public ClientApp()
            : base()
        {
            m_SystemActions.Add("~connect", new ActionInfo(ProcessActionConnect));
            m_SystemActions.Add("~disconnect", new ActionInfo(ProcessActionDisconnect));
            m_SystemActions.Add("~activecontact", new ActionInfo(ProcessActionActiveContact));
            m_SystemActions.Add("~getstate", new ActionInfo(ProcessActionGetState));
            m_SystemActions.Add("~systemstate", new ActionInfo(ProcessActionGetSystemState));
            m_SystemActions.Add("~js", new ActionInfo(ProcessActionJS));
            m_SystemActions.Add("~login", new ActionInfo(ProcessActionLogin));
            m_SystemActions.Add("~logout", new ActionInfo(ProcessActionLogout));
            m_SystemActions.Add("~changesettings", new ActionInfo(ProcessActionChangeSettings));
            m_SystemActions.Add("~savedata", new ActionInfo(ProcessActionSaveData));
            m_SystemActions.Add("~loaddata", new ActionInfo(ProcessActionLoadData));
            m_SystemActions.Add("~newguid", new ActionInfo(ProcessActionNewGuid));
            m_SystemActions.Add("~getinfo", new ActionInfo(ProcessActionGetInfo));
            m_SystemActions.Add("~activateteam", new ActionInfo(ProcessActionActivateTeam));
            m_SystemActions.Add("~activateteams", new ActionInfo(ProcessActionActivateTeams));
            m_SystemActions.Add("~setinfo", new ActionInfo(ProcessActionSetInfo));
            m_SystemActions.Add("~sendmessage", new ActionInfo(ProcessActionSendMessage));
            m_SystemActions.Add("~requestcall", new ActionInfo(ProcessActionRequestCall));
            m_SystemActions.Add("~senddtmf", new ActionInfo(ProcessActionSendDtmf));
            m_SystemActions.Add("~servertime", new ActionInfo(ProcessActionServerTime));
            //server monitoring
            m_SystemActions.Add("~supervision", new ActionInfo(ProcessActionSupervision));
            // The supervision action names are constants declared below. Being const, they are
            // already set when this constructor runs.
            m_SystemActions.Add(SupForcePauseAction, new ActionInfo(ProcessActionSupForcePause));
            m_SystemActions.Add(SupSetReadyAction, new ActionInfo(ProcessActionSupSetReady));
            m_SystemActions.Add(SupDisconnectAgentAction, new ActionInfo(ProcessActionSupDisconnectAgent));
            // Sip
            m_SystemActions.Add("~sip_login", new ActionInfo(ProcessActionSipLogin));
            m_SystemActions.Add("~sip_logout", new ActionInfo(ProcessActionSipLogout));
            m_SystemActions.Add("~watchme", new ActionInfo(ProcessActionWatchMe));
        }

        internal const string SupForcePauseAction = "~supforcepause";
        internal const string SupSetReadyAction = "~supsetready";
        internal const string SupDisconnectAgentAction = "~supdisconnectagent";

        // codes de retours
        internal const int SupForcePauseFailureCode = -30;


        /// <summary>
        /// Chains to the parameterless constructor so the action table is built first. It then
        /// keeps the domain settings, which SettingsChanged later passes to DBConnectionHelper when
        /// it builds the admin connection.
        /// </summary>
        public ClientApp(ZalriRex.ApplicationServer.IDomain domain, ZalriRex.ApplicationServer.Configuration.HttpDomainSettings domainSettings) : this()
        {
            m_DomainSettings = domainSettings;
        }

        private static char[] QuerySeparator = new char[] { '&' };
        private static char[] ValueSeparator = new char[] { '=' };

        /// <summary>
        /// Static, so this counter is shared by every ClientApp instance in the process.
        /// </summary>
        private static int ChatSimCounter = 0;

        private int m_MaxHistorySize = 50;

        /// <summary>
        /// Cache used by the supervision code.
        /// </summary>
        private SupInfoCache m_SupInfoCache = new SupInfoCache();

        /// <summary>
        /// Items handled by the supervision loop.
        /// </summary>
        private List<SupervisionLoopItem> m_SupEventsList = new List<SupervisionLoopItem>(0);

        /// <summary>
        /// Agent state machines keyed by a string, kept for the "~sip_login" and "~sip_logout"
        /// actions.
        /// </summary>
        private SortedDictionary<string, AgentStateMachine> m_SipRegistrations = new SortedDictionary<string, AgentStateMachine>();

#region ContactDataKeys
        /// <summary>
        /// Contact data keys. They use the same "@@" prefix as the dispatcher trigger names
        /// registered in Start.
        /// </summary>
        private static string[] ContactDataKeys = {
            "@@Originator",
            "@@Destination",
            "@@UUI",
            "@@ActivityId",
            "@@Queue",
            "@@Direction",
            "@@CustomerId",
            "@@ContentLink",
            "@@ContactListId",
            "@@ContentType",
            "@@CustomerDescription",
            "@@ContactType",
            "@@DisplayDestination",
            "@@Language",
            "@@ContentHandler",
            "@@ScriptParams",
            "@@AgentConnectionTimeout",
            "@@Script",
            "@@RebootedId",
            "@@RelatedId",
            "@@MaxTrials",
            "@@TryCount",
            "@@MinCBDate",
            "@@RestrictedDialStartDate",
            "@@AttachmentSupported"
        };
#endregion

        /// <summary>
        /// Static lock, so it serializes static-file work across all instances rather than per
        /// instance.
        /// </summary>
        private static object m_StaticFilesLock = new object();
        private StaticFilesProcessor m_StaticFilesProcessor;
        private string m_StaticFilesPath;
        private string m_StaticFilesSettings;

        private ZalriRex.ApplicationServer.Configuration.HttpDomainSettings m_DomainSettings;
        private IApplicationDefinition m_ApplicationDefinition;
        private EventShipping m_EventShipping;

        #region IAgentExtensionRegistrar Members

        /// <summary>
        /// Adds the function to the shared registry; removal and lookup below go through the same
        /// collection.
        /// </summary>
        public void RegisterExtensionFunction(IExtensionFunction extensionFunction)
        {
            ExtensionFunctions.Add(extensionFunction);
        }

        public void UnregisterExtensionFunction(IExtensionFunction extensionFunction)
        {
            ExtensionFunctions.Remove(extensionFunction);
        }

        public bool IsExtensionFunctionRegistered(IExtensionFunction extensionFunction)
        {
            return ExtensionFunctions.Contains(extensionFunction);
        }

        #endregion

        #region Operations
        
        /// <summary>
        /// Loads the base application first, then this application's own base. The
        /// application-specific setup runs only when both report success. Any exception turns the
        /// result into false instead of escaping.
        /// </summary>
        public override bool Load(string appID, IApplicationDefinition appDefinition)
        {
            bool bRes = base.Load(appID, appDefinition);
            try
            {
                m_ApplicationDefinition = appDefinition;

                if (!this.BaseLoad(appID, appDefinition))
                    bRes = false;

                if (bRes)
                {
                    ClientApp.Monitoring.Log("Loading Belnolia Client Application", MonitoringLevel.Low);

                    // Guards against a second instance. Whichever instance loads first registers
                    // itself under "AgentSessionManager" at the end of this method, and any later
                    // instance fails its load here.
                    if (Domain["AgentSessionManager"] != null)
                    {
                        ClientApp.Monitoring.Log("Another instance of Client Application is already loaded", MonitoringLevel.High);
                        bRes = false;
                    }
                    else
                    {
                        // Subscribes to added, changed and removed settings so that later
                        // configuration edits go through SettingsChanged.
                        if (appDefinition is BaseSettings)
                        {
                            ((BaseSettings)appDefinition).SettingsAdded += new SettingsChangedDelegate(SettingsChanged);
                            ((BaseSettings)appDefinition).SettingsChanged += new SettingsChangedDelegate(SettingsChanged);
                            ((BaseSettings)appDefinition).SettingsRemoved += new SettingsChangedDelegate(SettingsChanged);
                        }
                        // Applies the current settings once right away, because the events above
                        // fire only on later changes. The static path logged next is the one this
                        // call set.
                        SettingsChanged((BaseSettings)appDefinition);

                        Monitoring.Log("\tStatic files location: " + m_StaticFilesPath, MonitoringLevel.Low);

                        // Registered last, so the single-instance check above only sees an
                        // instance that got through setup without throwing.
                        Domain.Add("AgentSessionManager", this);
                        
                    }
                }
            }
            catch
            {
                bRes = false;
            }
            return bRes;
        }

        /// <summary>
        /// Handles only HttpApplicationSettings; other settings objects are ignored. It may run
        /// during Load and again at any later settings change, so each step either keeps the
        /// current value or replaces it.
        /// </summary>
        private void SettingsChanged(BaseSettings settings)
        {
            if (settings is HttpApplicationSettings)
            {
                HttpApplicationSettings aSettings = (HttpApplicationSettings)settings;

                try
                {
                    // GetFullPath throws on a null or malformed path. The empty catch then keeps
                    // the previous m_StaticFilesPath.
                    m_StaticFilesPath = System.IO.Path.GetFullPath(aSettings.Settings["filesPath"]);
                }
                catch { }
                m_StaticFilesSettings = aSettings.Settings["filesSettings"];

                if (aSettings.Settings["adminConnection"] != null)
                {
                    // Rebuilds admin access only when the configured connection differs from the
                    // current one. On the first call m_AdminConnectionProperties is null, the ?.
                    // yields null, and any non-null setting counts as different.
                    if (aSettings.Settings["adminConnection"] != m_AdminConnectionProperties?.GetConnectionString())
                    {
                        m_AdminConnectionProperties = DBConnectionHelper.GetDBConnectionProperties(m_DomainSettings, m_ApplicationDefinition, "adminConnection");

                        Monitoring.Log("\tUsing private admin access", MonitoringLevel.Low);
                        m_AdminAccess = new AdminAccess(m_AdminConnectionProperties);
                        m_AdminAccess.InitializedEvent += new InitializedDelegate(AdminAccess_Initialized);
                        // Before Start, m_Dispatcher is null and Start subscribes to team changes
                        // itself. After Start, a replacement admin access must be subscribed here.
                        if (m_Dispatcher != null)
                            m_AdminAccess.AgentTeamChangedEvent += new AgentTeamChangedDelegate(AdminAccess_AgentTeamChangedEvent);
                        m_AdminAccess.Start();
                    }
                }

                try
                {
                    if (aSettings.Settings["debugFlags"] != null)
                    {
                        // Parsing ignores case, and an unknown name throws into the empty catch.
                        // Either way the previous flags stay in force.
                        m_DebugFlags = (DebugFlags)Enum.Parse(typeof(DebugFlags), aSettings.Settings["debugFlags"], true);
                    }
                }
                catch { }

                string extType = aSettings.Settings["clientServiceExtensionType"];
                if(!string.IsNullOrWhiteSpace(extType))
                {
                    try
                    {
                        // Type.GetType returns null when the name cannot be resolved.
                        var targetType = Type.GetType(extType);
                        if (m_ClientExtension != null)
                        {
                            // Drops the current extension when the new type cannot be resolved or
                            // the extension is not an instance of it. The same type keeps the
                            // existing instance, so it is not loaded again.
                            if (targetType == null || !targetType.IsInstanceOfType(m_ClientExtension))
                            {
                                m_ClientExtension.Unload();
                                m_ClientExtension = null;
                            }
                        }
                        if (targetType != null && m_ClientExtension == null)
                        {
                            // A type that does not implement IBelnoliaClientServiceExtension
                            // yields null here. The Load call below then throws, the catch logs
                            // it, and no extension stays loaded.
                            m_ClientExtension = Activator.CreateInstance(targetType) as IBelnoliaClientServiceExtension;
                            // Runs before Start has set m_Dispatcher, so during Load the extension
                            // gets a null dispatcher; Start calls Load again with the real one.
                            m_ClientExtension.Load(m_AdminAccess, m_Dispatcher);
                        }
                    }
                    catch(Exception ex)
                    {
                        // Errors from creating or loading the extension are only logged; settings
                        // handling does not fail.
                        Monitoring.Log(ex, "AgentExtension");
                    }
                }
                else if(m_ClientExtension != null)
                {
                    // An empty or missing type setting unloads any extension that is loaded.
                    m_ClientExtension.Unload();
                    m_ClientExtension = null;
                }
            }
        }

        /// <summary>
        /// Order matters: base start, then the dispatcher, then admin access, which must be set
        /// before team changes are subscribed. Trigger handlers and the supervision thread come
        /// last and only when bRes is still true, so a failed start leaves no callbacks registered.
        /// </summary>
        public override bool Start()
        {
            bool bRes = base.Start();
            try
            {
                if (!this.BaseStart())
                    bRes = false;

                if (bRes)
                {
                    ClientApp.Monitoring.Log("Starting Belnolia Client Application", MonitoringLevel.Low);

                    // INITIALIZE THE DISPATCHER, ADMIN & STATES
                    m_Dispatcher = new DispatcherClient(Domain["Dispatcher"] as IDispatcher, DispatcherItemTypes.All, DispatcherEventTypes.All, DispatcherDataModes.Raw);
                    if (m_Dispatcher == null)
                        bRes = false;
                    else
                    {
                        // Item added to this dispatcher client's subscriptions.
                        m_Dispatcher.AddItem(DispatcherItemTypes.Queue, "9dea5ecb-f513-4542-a4da-1b88ab8cca58");
                        // Group subscription for persistent client data.
                        m_Dispatcher.AddItem(DispatcherItemTypes.Group, "BelnoliaClientPersistentData");

                        // No private admin connection was configured, so the instance published in
                        // the domain under "AdminAccess" is reused.
                        if (m_AdminAccess == null)
                        {
                            Monitoring.Log("\tUsing shared admin access", MonitoringLevel.Low);

                            lock (System.AppDomain.CurrentDomain)
                            {
                                m_AdminAccess = Domain["AdminAccess"] as AdminAccess;
                            }   
                        }
                    }

                    
                    m_AdminAccess.AgentTeamChangedEvent += new AgentTeamChangedDelegate(AdminAccess_AgentTeamChangedEvent);
                }

                // Gives an extension loaded during SettingsChanged the dispatcher and the final
                // admin access. A failure is logged and does not fail the start.
                if(m_ClientExtension != null)
                {
                    try
                    {
                        m_ClientExtension.Load(m_AdminAccess, m_Dispatcher);
                    }
                    catch(Exception ex)
                    {
                        Monitoring.Log(ex, "AgentExtension");
                    }
                    
                }
            }
            catch
            {
                bRes = false;
            }
            if (bRes)
            {
                m_Dispatcher.RegisterTriggerTarget("@@Preview", new DispatcherTriggerDelegate(OnPreview));
                m_Dispatcher.RegisterTriggerTarget("@@Alerting", new DispatcherTriggerDelegate(OnAlerting));
                m_Dispatcher.RegisterTriggerTarget("@@VoiceConnected", new DispatcherTriggerDelegate(OnVoiceConnected));
                m_Dispatcher.RegisterTriggerTarget("@@ListeningRecording", new DispatcherTriggerDelegate(OnListeningRecording));
                m_Dispatcher.RegisterTriggerTarget("@@VoiceDisconnected", new DispatcherTriggerDelegate(OnVoiceDisconnected));
                // Agent-available and warning handlers are attached through DispatcherExtensions
                // rather than by a trigger name.
                DispatcherExtensions.RegisterAgentAvailableHandler(m_Dispatcher, OnAgentAvailable);
                DispatcherExtensions.RegisterWarningHandler(m_Dispatcher, OnWarning);
                DispatcherExtensions.RegisterWarningHandler(m_Dispatcher, OnCallWarning);
                m_Dispatcher.RegisterTriggerTarget("@@OOBInfo", new DispatcherTriggerDelegate(OnOOBInfo));
                m_Dispatcher.RegisterTriggerTarget("@@ForcePause", new DispatcherTriggerDelegate(OnForcePause));
                m_Dispatcher.RegisterTriggerTarget("@@MailConnected", new DispatcherTriggerDelegate(OnMailConnected));
                m_Dispatcher.RegisterTriggerTarget("@@MailDisconnected", new DispatcherTriggerDelegate(OnMailDisconnected));
                m_Dispatcher.RegisterTriggerTarget("@@ChatConnected", new DispatcherTriggerDelegate(OnChatConnected));
                m_Dispatcher.RegisterTriggerTarget("@@ChatDisconnected", new DispatcherTriggerDelegate(OnChatDisconnected));
                m_Dispatcher.RegisterTriggerTarget("@@ChatMessage", new DispatcherTriggerDelegate(OnChatMessage));
                m_Dispatcher.RegisterTriggerTarget("@@ConsultedAlerting", new DispatcherTriggerDelegate(OnConsultedAlerting));
                m_Dispatcher.RegisterTriggerTarget("@@ConsultedVoiceConnected", new DispatcherTriggerDelegate(OnConsultedVoiceConnected));
                m_Dispatcher.RegisterTriggerTarget("@@ConsultedVoiceDisconnected", new DispatcherTriggerDelegate(OnConsultedVoiceDisconnected));
                m_Dispatcher.RegisterTriggerTarget("@@MonitorStart", new DispatcherTriggerDelegate(OnMonitorStart));
                m_Dispatcher.RegisterTriggerTarget("@@MonitorEnd", new DispatcherTriggerDelegate(OnMonitorEnd));
                m_Dispatcher.RegisterTriggerTarget("@@DisableVoiceListen", new DispatcherTriggerDelegate(OnDisableVoiceListen));
                m_Dispatcher.RegisterTriggerTarget("@@ViewScreenStart", new DispatcherTriggerDelegate(OnViewScreenStart));
                m_Dispatcher.RegisterTriggerTarget("@@ViewScreenStop", new DispatcherTriggerDelegate(OnViewScreenStop));
                m_Dispatcher.RegisterTriggerTarget("@@RecordingStart", new DispatcherTriggerDelegate(OnRecordingStart));
                m_Dispatcher.RegisterTriggerTarget("@@RecordingStop", new DispatcherTriggerDelegate(OnRecordingStop));
                m_Dispatcher.RegisterTriggerTarget("@@VoiceConference", new DispatcherTriggerDelegate(OnVoiceConference));
                m_Dispatcher.RegisterTriggerTarget("@@ConsultationStart", new DispatcherTriggerDelegate(OnConsultationStart));
                m_Dispatcher.RegisterTriggerTarget("@@ConsultationStop", new DispatcherTriggerDelegate(OnConsultationStop));

                // Transciption trigger
                DispatcherExtensions.RegisterTranscribeStartedHandler(m_Dispatcher, OnTranscriptionStarted);
                DispatcherExtensions.RegisterTranscribeFailedHandler(m_Dispatcher, OnTranscriptionFailed);
                DispatcherExtensions.RegisterTranscribeCompletedHandler(m_Dispatcher, OnTranscriptionCompleted);

                m_Dispatcher.RegisterTriggerTarget("@@AgentDistriFailedNoACDReactivate", new DispatcherTriggerDelegate(OnAgentDistriFailedNoACDReactivate));
                m_Dispatcher.RegisterTriggerTarget("@@SetQualification", new DispatcherTriggerDelegate(OnSetQualification));
                // Besides the named triggers, every data change and item removal from the
                // dispatcher reaches this class.
                m_Dispatcher.DataChanged += new DispatcherDataDelegate(OnDispatcherDataChanged);
                m_Dispatcher.ItemRemoved += new DispatcherItemDelegate(OnDispatcherItemRemoved);
                // The supervision thread starts only after all handlers are in place.
                m_SupervisionLoop = new ControlledThread(new ControlledThreadStart(SupervisionLoop), "Supervision async pool", ThreadPriority.Normal).Start();

            }
            return bRes;
        }
        /// <summary>
        /// All three transcription callbacks wrap their arguments in a TranscriptionProgressEvent
        /// and go through OnTranscriptionProgress; they differ only in which event fields they
        /// fill.
        /// </summary>
        private void OnTranscriptionCompleted(string transcriptionId
                                            , string transcription
                                            , string transcriptionDetails
                                            , string transcriptionScore
                                            , string transcriptionFollowUp
                                            , string transcriptionSummary
                                            , string transcriptionTags)
        {
            OnTranscriptionProgress(new TranscriptionProgressEvent(transcriptionId
                                                                , transcription
                                                                , transcriptionDetails
                                                                , transcriptionScore
                                                                , transcriptionFollowUp
                                                                , transcriptionSummary
                                                                , transcriptionTags));
        }

        private void OnTranscriptionFailed(string transcriptionId, string message)
        {
            OnTranscriptionProgress(new TranscriptionProgressEvent(transcriptionId, message));
        }

        private void OnTranscriptionStarted(string contactId, string transcriptionId, string requestor, string recordingId, string transcriptionRuleSet)
        {
            // The start event carries contact and recording ids; requestor and rule set are not
            // passed on.
            OnTranscriptionProgress(new TranscriptionProgressEvent(transcriptionId: transcriptionId, contactId: contactId, recordingId: recordingId));
        }

        /// <summary>
        /// Copies the sessions under the lock and then iterates the copy. AddEvent therefore runs
        /// without holding the lock, and sessions added or removed meanwhile do not affect the
        /// loop. Only sessions whose agent is in the QualityController role receive the event.
        /// </summary>
        private void OnTranscriptionProgress(BaseSessionEvent transcriptionProgressEvent)
        {
            IHttpSession[] sessions = null;

            lock (m_IdentifiedSessions)
            {
                sessions = new IHttpSession[m_IdentifiedSessions.Count];
                m_IdentifiedSessions.Values.CopyTo(sessions, 0);
            }
            foreach (IHttpSession session in sessions)
            {
                if (session.ContainsKey("agent"))
                {
                    var agent = session["agent"] as AgentStateMachine;
                    if (agent != null && agent.ActiveRole == ClientRoles.QualityController)
                        session.AddEvent(transcriptionProgressEvent);
                }
            }
        }

        /// <summary>
        /// The extension's Unload is wrapped so that an exception there is logged and BaseUnload
        /// and base.Unload still run.
        /// </summary>
        public override bool Unload()
        {
            if (m_SupervisionLoop != null)
            {
                // Stops the supervision thread before the rest of teardown, so the loop is no
                // longer running while the rest is unloaded.
                m_SupervisionLoop.Stop(1000);
            };

            if(m_ClientExtension != null)
            {
                try
                {
                    m_ClientExtension.Unload();
                }
                catch(Exception ex)
                {
                    Monitoring.Log(ex, "AgentExtension");
                }
            }

            BaseUnload();
            return base.Unload();
        }

        // Publish the agent's active teams
        private void PublishActiveTeams(string agentId, TeamCollection teams)
        {
            List<string> activeTeams = new List<string>();
            for (int i = 0; i < teams.Count; i++)
            {
                if (teams[i].Active)
                    activeTeams.Add(teams[i].TeamId);
            }

            m_Dispatcher.SetItemData(DispatcherItemTypes.Agent, agentId, "@@Teams", activeTeams.ToArray());
        }

        /// <summary>
        /// Rebuilds the agent's team list from the admin data when that agent has an identified
        /// session. Agents without a session, or sessions without an AgentStateMachine, are
        /// ignored. Exceptions are logged so the admin event source is not disrupted.
        /// </summary>
        private void AdminAccess_AgentTeamChangedEvent(Agent oldValue, Agent newValue)
        {
            try
            {
                IHttpSession session = null;

                lock (m_IdentifiedSessions)
                {
                    if (m_IdentifiedSessions.ContainsKey(newValue.Id))
                        session = m_IdentifiedSessions[newValue.Id];
                }

                if (session != null)
                {
                    AgentStateMachine state = session["agent"] as AgentStateMachine;
                    if (state != null)
                    {
                        // Update teams list....
                        TeamCollection teams = new TeamCollection();
                        // Each team keeps its previous Active flag when the agent already had it,
                        // and a new team starts active. Teams whose Team object is null are
                        // dropped. For example, old {A inactive} and new {A, B} give {A inactive,
                        // B active}.
                        for (int i = 0; i < newValue.AgentTeams.Count; i++)
                        {
                            TeamInfo team = null;
                            if (state.Teams.Contains(newValue.AgentTeams[i].TeamId))
                                team = state.Teams[newValue.AgentTeams[i].TeamId];

                            if (newValue.AgentTeams[i].Team != null)
                                teams.Add(new TeamInfo(newValue.AgentTeams[i].TeamId, team != null ? team.Active : true, newValue.AgentTeams[i].Team.Description));
                        }
                        state.Teams = teams;

                        // Notify of change
                        if(state.AllowTeamSelection)
                            session.AddEvent(new AgentTeamsChangedEvent(teams));

                        PublishActiveTeams(newValue.Id, teams);
                    }
                }
            }
            catch (Exception ex)
            {
                Monitoring.Log(ex);
            }
        }

        /// <summary>
        /// Handler for the private admin access's initialized event; it only logs.
        /// </summary>
        private void AdminAccess_Initialized()
        {
            Monitoring.Log("Admin access initialized", MonitoringLevel.Low);
        }
        #endregion
    }
}
