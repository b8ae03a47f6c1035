/*
 * Hosts the agent-facing client application inside an application server domain: it maps
 * "~"-prefixed action names to handlers, applies settings, connects to a dispatcher and an admin
 * data source, and pushes events into agent HTTP sessions. Load must run before Start: Load
 * applies the settings and registers the instance in the domain as "AgentSessionManager", so a
 * second instance in the same domain refuses to load. Start then creates the dispatcher client,
 * falls back to the domain's shared admin access when no private one was configured, registers
 * trigger handlers and starts the supervision thread. Unload stops that thread and the service
 * extension before the base teardown. The session table m_IdentifiedSessions is shared across
 * threads and is only read or copied under its own lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Configuration;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Dispatcher;
using ZalriRex.Tools.Serialization;
using ZalriRex.Admin;
using ServerApp = ZalriRex.IntegrationServices.ServerApp;
using ZalriRex.Tools.Threading;
using System.Threading;

using ZalriRex.Data;
using ZalriRex.ApplicationServer.Applications;
using Belnolia.Applications.AgentExtensions;
using ZalriRex.Tools.ContentData;
using ZalriRex.Tools;
using Belnolia.Client;
using ContentAccess = Belnolia.Client.ContentAccess;
using ContentActiveObject = Belnolia.Client.ContentActiveObject;
using ContentActiveObjects = Belnolia.Client.ContentActiveObjects;
using ContentFormat = Belnolia.Client.ContentFormat;
using ContentGlobalRange = Belnolia.Client.ContentGlobalRange;
using ContentLists = Belnolia.Client.ContentLists;
using ContentRanges = Belnolia.Client.ContentRanges;
using DataAccess = Belnolia.Client.DataAccess;
using Filter = Belnolia.Client.Filter;
using InteractionInfo = Belnolia.Client.InteractionInfo;
using InteractionState = Belnolia.Client.InteractionState;
using InteractionType = Belnolia.Client.InteractionType;
using IResult = Belnolia.Client.IResult;
using PauseReason = Belnolia.Client.PauseReason;
using Range = Belnolia.Client.Range;
using ScriptItem = Belnolia.Client.ScriptItem;
using ScriptMenuDefinitions = Belnolia.Client.ScriptMenuDefinitions;
using SupervisionChangedEvent = Belnolia.Client.SupervisionChangedEvent;
using SupervisionFilterType = Belnolia.Client.SupervisionFilterType;
using SupervisionInfo = Belnolia.Client.SupervisionInfo;
using SupervisionLoopItem = Belnolia.Client.SupervisionLoopItem;
using SupervisionOptions = Belnolia.Client.SupervisionOptions;
using SupervisionInfoCache = Belnolia.Client.SupervisionInfoCache;
using TreeAccess = Belnolia.Client.TreeAccess;
using Belnolia.Client.Campaign;
using Belnolia.Tools;
using ZalriRex.Dispatcher.DataTypes;
using Belnolia.Client.Debug;
using Belnolia.Client.Integration;
using Belnolia.Client.Debug.Integration;
using Belnolia.Applications;

namespace Belnolia.Applications
{
	public partial class ClientApp: ClientBaseApplication, IAgentExtensionRegistrar
	{
        /// <summary>
        /// Optional service extension built from the "clientServiceExtensionType" setting;
        /// SettingsChanged may replace or unload it, Start calls Load on it again once the
        /// dispatcher exists, and Unload unloads it.
        /// </summary>
        private IBelnoliaClientServiceExtension m_ClientExtension;

        #region Constructors

		/// <summary>
		/// Fills the action table keyed by the literal action name, including the "~" prefix;
		/// SortedDictionary.Add throws on a duplicate key, so every name added here must be unique.
		/// </summary>
		public ClientApp() : base()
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

            m_SystemActions.Add("~supervision", new ActionInfo(ProcessActionSupervision));
            m_SystemActions.Add("~sip_login", new ActionInfo(ProcessActionSipLogin));
            m_SystemActions.Add("~sip_logout", new ActionInfo(ProcessActionSipLogout));
            m_SystemActions.Add("~watchme", new ActionInfo(ProcessActionWatchMe));
        }

        /// <summary>
        /// The domain settings kept here are later passed to DBConnectionHelper by SettingsChanged
        /// when a private admin connection is configured; the parameterless constructor leaves them
        /// null.
        /// </summary>
        public ClientApp(IDomain domain, HttpDomainSettings domainSettings)
            : this()
        {
            m_DomainSettings = domainSettings;
        }

        #endregion

        #region Extension Interface Implementation

        /// <summary>
        /// The field name is the same as its type name; the three registrar methods below simply
        /// delegate to this collection.
        /// </summary>
        private ExtensionFunctions ExtensionFunctions = new ExtensionFunctions();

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

        /// <summary>
        /// Fails when either the base load or BaseLoad fails, when another instance is already
        /// registered under "AgentSessionManager", or when any step throws, since the catch turns
        /// every exception into false.
        /// </summary>
        public override bool Load(string appID, IApplicationDefinition appDefinition)
        {
            bool result = base.Load(appID, appDefinition);
            
            try
            {
                m_ApplicationDefinition = appDefinition;

                if (BaseLoad(appID, appDefinition) == false)
                    result = false;

                if (result == true)
                {
                    Monitoring.Log("Loading Belnolia Client Application", MonitoringLevel.INFORMATIONAL);

                    // The domain entry acts as a single-instance guard: only the first
                    // successfully loaded instance registers itself at the end of this branch.
                    if (Domain["AgentSessionManager"] != null)
                    {
                        Monitoring.Log("Another instance of Client Application is already loaded", MonitoringLevel.FAIL);
                        result = false;

                    }
                    else
                    {
                        // Subscribing to add, change and remove with one handler means every
                        // settings edit re-runs the whole SettingsChanged pass, not just the
                        // changed key.
                        var settings = appDefinition as BaseSettings;
                        if (settings != null)
                        {
                            settings.SettingsAdded += new SettingsChangedDelegate(SettingsChanged);
                            settings.SettingsChanged += new SettingsChangedDelegate(SettingsChanged);
                            settings.SettingsRemoved += new SettingsChangedDelegate(SettingsChanged);
                        }

                        // Applies the current settings once so the fields are ready before Start;
                        // a definition that is not BaseSettings makes this cast throw, which the
                        // catch turns into a false result.
                        SettingsChanged((BaseSettings)appDefinition);

                        Monitoring.Log("\tStatic files location: " + m_StaticFilesPath, MonitoringLevel.INFORMATIONAL);

                        // Registered last, so a failure earlier in this branch leaves the guard
                        // entry absent and a later load can still succeed.
                        Domain.Add("AgentSessionManager", this);
                    }
                }
            }
            catch
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Connection properties of the private admin database; compared against the
        /// "adminConnection" setting to decide whether AdminAccess has to be rebuilt.
        /// </summary>
        ZalriRex.Data.DBConnectionProperties m_AdminConnectionProperties;

        ControlledThread m_SupervisionLoop;         
        AdminAccess m_AdminAccess;
        DebugFlags m_DebugFlags;
        DispatcherClient m_Dispatcher;
        StaticFilesProcessor m_StaticFilesProcessor;
        string m_StaticFilesPath;
        string m_StaticFilesSettings;
        HttpDomainSettings m_DomainSettings;
        IApplicationDefinition m_ApplicationDefinition;

        /// <summary>
        /// Action name to handler table filled by the constructor.
        /// </summary>
        SortedDictionary<string, ActionInfo> m_SystemActions = new SortedDictionary<string, ActionInfo>();
        /// <summary>
        /// Live sessions keyed by agent id; every read and copy locks the dictionary itself.
        /// </summary>
        SortedDictionary<string, IHttpSession> m_IdentifiedSessions = new SortedDictionary<string, IHttpSession>();

        int m_MaxHistorySize = 50;
        SupInfoCache m_SupInfoCache = new SupInfoCache();

        List<SupervisionLoopItem> m_SupEventsList = new List<SupervisionLoopItem>(0);
        SortedDictionary<string, AgentStateMachine> m_SipRegistrations = new SortedDictionary<string, AgentStateMachine>();
        EventShipping m_EventShipping;
        /// <summary>
        /// Separators for splitting query strings of the form name=value&amp;name=value.
        /// </summary>
        private static char[] QuerySeparator = new char[] { '&' };
        private static char[] ValueSeparator = new char[] { '=' };
        private static int ChatSimCounter = 0;

        /// <summary>
        /// Names of the "@@"-prefixed contact data keys, held in one static array shared by all
        /// instances.
        /// </summary>
        private static string[] ContactDataKeys = new string[]
                                                  {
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
                                                      "@@AttachmentSupported",
                                                  };

        /// <summary>
        /// Static, so it serialises static-file work across every ClientApp instance in the
        /// process.
        /// </summary>
        private static object m_StaticFilesLock = new object();

        /// <summary>
        /// Only HttpApplicationSettings are applied; any other settings type leaves all fields
        /// unchanged.
        /// </summary>
        private void SettingsChanged(BaseSettings settings)
        {
            if (settings is HttpApplicationSettings)
            {
                HttpApplicationSettings m_Settings = (HttpApplicationSettings)settings;

                try
                {
                    // GetFullPath throws on a missing or malformed "filesPath"; the empty catch
                    // keeps the previous path, which stays null if no valid path was ever seen.
                    m_StaticFilesPath = Path.GetFullPath(m_Settings.Settings["filesPath"]);
                }
                catch
                {
                }
                m_StaticFilesSettings = m_Settings.Settings["filesSettings"];

                if (m_Settings.Settings["adminConnection"] != null)
                {
                    // A new AdminAccess is built only when no properties exist yet or the setting
                    // differs from the current connection string, so re-saving unchanged settings
                    // keeps the running instance.
                    if (m_AdminConnectionProperties == null || m_Settings.Settings["adminConnection"] != m_AdminConnectionProperties.GetConnectionString(null, null))
                    {
                        m_AdminConnectionProperties = DBConnectionHelper.GetDBConnectionProperties(m_DomainSettings, m_ApplicationDefinition, "adminConnection");
                        Monitoring.Log("\tUsing private admin access", MonitoringLevel.INFORMATIONAL);
                        m_AdminAccess = new AdminAccess(m_AdminConnectionProperties);
                        m_AdminAccess.InitializedEvent += new InitializedDelegate(AdminAccess_Initialized);
                        // Before Start the dispatcher is still null and Start subscribes the
                        // team-change handler itself; this branch covers an admin connection that
                        // changes after Start, so the replacement instance is also subscribed.
                        if (m_Dispatcher != null)
                            m_AdminAccess.AgentTeamChangedEvent += new AgentTeamChangedDelegate(AdminAccess_AgentTeamChangedEvent);
                        m_AdminAccess.Start(true, false);
                    }
                }

                try
                {
                    if (m_Settings.Settings["debugFlags"] != null)
                    {
                        // Parsed case-insensitively, so a value such as "trace" matches a member
                        // named Trace; an unknown value throws and the empty catch keeps the
                        // previous flags.
                        m_DebugFlags = (DebugFlags)Enum.Parse(typeof(DebugFlags), m_Settings.Settings["debugFlags"], true);                        
                    }
                }
                catch { }

                //AgentExtensions
                string extensionServiceType = m_Settings.Settings["clientServiceExtensionType"];
                // An empty or whitespace type name unloads any current extension in the else
                // branch below.
                if (!string.IsNullOrWhiteSpace(extensionServiceType))
                {
                    try
                    {

                        // Type.GetType returns null for an unresolvable name instead of throwing.
                        var typeExtension = Type.GetType(extensionServiceType);

                        if (m_ClientExtension != null)
                        {
                            // The current extension is kept only when the configured type resolves
                            // and the instance is of that type; otherwise it is unloaded before a
                            // new one is created.
                            if (typeExtension == null || !typeExtension.IsInstanceOfType(m_ClientExtension))
                            {
                                m_ClientExtension.Unload();
                                m_ClientExtension = null;
                            }
                        }

                        if (typeExtension != null && m_ClientExtension == null)
                        {
                            // A type that does not implement IBelnoliaClientServiceExtension
                            // leaves the field null, so the Load call below throws and is logged
                            // by the catch.
                            m_ClientExtension = Activator.CreateInstance(typeExtension) as IBelnoliaClientServiceExtension;
                            // During Load the dispatcher is still null here, so the extension
                            // receives null for it; Start calls Load again on the same instance
                            // with the created dispatcher.
                            m_ClientExtension.Load(m_AdminAccess, m_Dispatcher);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors from type lookup, creation or Load are logged and do not stop the
                        // rest of the settings pass.
                        Monitoring.Log(ex, "AgentExtension");
                    }
                }
                else
                {
                    if (m_ClientExtension != null)
                    {
                        m_ClientExtension.Unload();
                        m_ClientExtension = null;
                    }
                }
            }
        }

        /// <summary>
        /// Fails when the base start or BaseStart fails or when any step throws; dispatcher
        /// triggers and the supervision thread are set up only after every earlier step succeeded.
        /// </summary>
        public override bool Start()
        {
            bool result = base.Start();

            try
            {
                if (BaseStart() == false)
                    result = false;

                if (result == true)
                {
                    Monitoring.Log("Starting Belnolia Client Application", MonitoringLevel.INFORMATIONAL);

                    // Subscribes to every dispatcher item type except ContactInitial and to every
                    // event type, in read-only data mode.
                    m_Dispatcher = new DispatcherClient(Domain["Dispatcher"] as IDispatcher, DispatcherItemTypes.All & ~DispatcherItemTypes.ContactInitial, DispatcherEventTypes.All, DispatcherDataModes.ReadOnly);
                    if (m_Dispatcher == null)
                        result = false;
                    else
                    {
                        m_Dispatcher.AddItem(DispatcherItemTypes.ApplicationSetting, "9dea5ecb-f513-4542-a4da-1b88ab8cca58");
                        m_Dispatcher.AddItem(DispatcherItemTypes.Persistence, "BelnoliaClientPersistentData");

                        // Without an "adminConnection" setting no private AdminAccess was built in
                        // SettingsChanged, so the instance published in the domain under
                        // "AdminAccess" is used, read under a process-wide lock.
                        if (m_AdminAccess == null)
                        {
                            Monitoring.Log("\tUsing shared admin access", MonitoringLevel.INFORMATIONAL);
                            lock (AppDomain.CurrentDomain)
                            {
                                m_AdminAccess = Domain["AdminAccess"] as AdminAccess;
                            }

                        }
                    }
                    // If no admin access was found either way, this throws and the catch makes
                    // Start return false.
                    m_AdminAccess.AgentTeamChangedEvent += new AgentTeamChangedDelegate(AdminAccess_AgentTeamChangedEvent);
                }
                // Reloads an extension created during Load, now that m_Dispatcher is set; a
                // failure is logged but does not fail Start.
                if (m_ClientExtension != null)
                {
                    try
                    {
                        m_ClientExtension.Load(m_AdminAccess, m_Dispatcher);
                    }
                    catch (Exception ex)
                    {
                        Monitoring.Log(ex, "AgentExtension");
                    }
                }
            }
            catch
            {
                result = false;
            }

            if (result == true)
            {
                // Each "@@" trigger name is routed to its handler on this instance; everything
                // from here down runs only when result is still true.
                m_Dispatcher.RegisterTriggerTarget("@@Preview", OnPreview);
                m_Dispatcher.RegisterTriggerTarget("@@Alerting", OnAlerting);
                m_Dispatcher.RegisterTriggerTarget("@@VoiceConnected", OnVoiceConnected);
                m_Dispatcher.RegisterTriggerTarget("@@ListeningRecording", OnListeningRecording);
                m_Dispatcher.RegisterTriggerTarget("@@VoiceDisconnected", OnVoiceDisconnected);
                DispatcherExtensions.RegisterAgentAvailableHandler(m_Dispatcher, OnAgentAvailable);

                DispatcherExtensions.RegisterWarningHandler(m_Dispatcher, OnWarning);
                DispatcherExtensions.RegisterWarningHandler(m_Dispatcher, OnCallWarning);

                m_Dispatcher.RegisterTriggerTarget("@@OOBInfo", OnOOBInfo);
                m_Dispatcher.RegisterTriggerTarget("@@ForcePause", OnForcePause);

                m_Dispatcher.RegisterTriggerTarget("@@MailConnected", OnMailConnected);
                m_Dispatcher.RegisterTriggerTarget("@@MailDisconnected", OnMailDisconnected);

                m_Dispatcher.RegisterTriggerTarget("@@ChatConnected", OnChatConnected);
                m_Dispatcher.RegisterTriggerTarget("@@ChatDisconnected", OnChatDisconnected);
                m_Dispatcher.RegisterTriggerTarget("@@ChatMessage", OnChatMessage);

                m_Dispatcher.RegisterTriggerTarget("@@ConsultedAlerting", OnConsultedAlerting);
                m_Dispatcher.RegisterTriggerTarget("@@ConsultedVoiceConnected", OnConsultedVoiceConnected);
                m_Dispatcher.RegisterTriggerTarget("@@ConsultedVoiceDisconnected", OnConsultedVoiceDisconnected);

                m_Dispatcher.RegisterTriggerTarget("@@MonitorStart", OnMonitorStart);
                m_Dispatcher.RegisterTriggerTarget("@@MonitorEnd", OnMonitorEnd);
                m_Dispatcher.RegisterTriggerTarget("@@DisableVoiceListen", OnDisableVoiceListen);

                m_Dispatcher.RegisterTriggerTarget("@@ViewScreenStart", OnViewScreenStart);
                m_Dispatcher.RegisterTriggerTarget("@@ViewScreenStop", OnViewScreenStop);

                m_Dispatcher.RegisterTriggerTarget("@@RecordingStart", OnRecordingStart);
                m_Dispatcher.RegisterTriggerTarget("@@RecordingStop", OnRecordingStop);

                m_Dispatcher.RegisterTriggerTarget("@@VoiceConference", OnVoiceConference);
                m_Dispatcher.RegisterTriggerTarget("@@ConsultationStart", OnConsultationStart);
                m_Dispatcher.RegisterTriggerTarget("@@ConsultationStop", OnConsultationStop);

                DispatcherExtensions.RegisterTranscribeStartedHandler(m_Dispatcher, OnTranscriptionStarted);
                DispatcherExtensions.RegisterTranscribeFailedHandler(m_Dispatcher, OnTranscriptionFailed);
                DispatcherExtensions.RegisterTranscribeCompletedHandler(m_Dispatcher, OnTranscriptionCompleted);

                m_Dispatcher.RegisterTriggerTarget("@@AgentDistriFailedNoACDReactivate", OnAgentDistriFailedNoACDReactivate);
                m_Dispatcher.RegisterTriggerTarget("@@SetQualification", OnSetQualification);

                // Data changes and item removals from the dispatcher are delivered to the two
                // handlers below.
                m_Dispatcher.DataChanged += new DispatcherDataDelegate(OnDispatcherDataChanged);
                m_Dispatcher.ItemRemoved += new DispatcherItemDelegate(OnDispatcherItemRemoved);

                // Started last, so the supervision loop only runs once the dispatcher, admin
                // access and every trigger handler are in place.
                m_SupervisionLoop = new ControlledThread(SupervisionLoop, "Supervision async pool", ThreadPriority.Normal).Start();
            }

            return result;
        }

        /// <summary>
        /// The three transcription callbacks each wrap their arguments in a
        /// TranscriptionProgressEvent through a different constructor overload and pass it to
        /// OnTranscriptionProgress.
        /// </summary>
        private void OnTranscriptionCompleted(string transcriptionId, string transcription,
            string transcriptionDetails, string transcriptionScore,
            string transcriptionFollowUp, string transcriptionSummary, string transcriptionTags)
        {
            OnTranscriptionProgress(new TranscriptionProgressEvent(transcriptionId, transcription,
                transcriptionDetails, transcriptionScore, transcriptionFollowUp, transcriptionSummary, transcriptionTags));
        }

        private void OnTranscriptionFailed(string transcriptionId, string message)
        {
            OnTranscriptionProgress(new TranscriptionProgressEvent(transcriptionId, message));
        }

        private void OnTranscriptionStarted(string contactId, string transcriptionId,
            string requestor, string recordingId, string transcriptionRuleSet)
        {
            OnTranscriptionProgress(
            new TranscriptionProgressEvent(transcriptionId, contactId, recordingId));
        }

        /// <summary>
        /// Sends the same event object to every session whose agent is currently acting as quality
        /// controller; sessions without an "agent" entry or with a different role get nothing.
        /// </summary>
        private void OnTranscriptionProgress(BaseSessionEvent transcriptionProgressEvent)
        {
            IHttpSession[] sessions = null;
            // Search for the agent session where the event may be issued
            lock (m_IdentifiedSessions)
            {
                // Copies the sessions under the lock so AddEvent runs outside it and cannot block
                // other threads that need the table.
                sessions = new IHttpSession[m_IdentifiedSessions.Count];
                m_IdentifiedSessions.Values.CopyTo(sessions, 0);
            }
            foreach (var session in sessions)
            {
                if (session.ContainsKey("agent"))
                {
                    var agentStateMachine = session["agent"] as AgentStateMachine;
                    if (agentStateMachine != null)
                    {
                        // Only for quality agent
                        if (agentStateMachine.ActiveRole == ClientRoles.QualityController)
                        {
                            session.AddEvent(transcriptionProgressEvent);
                        }
                    }
                }
            }
        }


		/// <summary>
		/// Tears down in reverse of Start: the supervision thread first, then the extension, then
		/// the base layers; Stop is given a limit of 1000.
		/// </summary>
		public override bool Unload()
		{
            if (m_SupervisionLoop != null)
            {
                m_SupervisionLoop.Stop(1000);
            }
		
			if (m_ClientExtension != null)
			{
				// Catching here lets BaseUnload and base.Unload still run when the extension
				// throws.
				try
				{
					m_ClientExtension.Unload();
				}
				catch (Exception ex)
				{
					Monitoring.Log(ex, "AgentExtension");
				}
			}
            BaseUnload();
			return base.Unload();
		}

        private void PublishActiveTeams(string agentId, TeamCollection teams)
        {
            List<string> actualTeams = new List<string>();
            for (int i = 0; i < teams.Count; i++)
            {
                if (teams[i].Active == true)
                    actualTeams.Add(teams[i].TeamId);
            }

            m_Dispatcher.SetItemData(DispatcherItemTypes.Person, agentId, "@@Teams", actualTeams.ToArray());
        }

        /// <summary>
        /// Rebuilds the logged-in agent's team list when an admin change arrives; agents without an
        /// identified session are ignored.
        /// </summary>
        private void AdminAccess_AgentTeamChangedEvent(Agent oldValue, Agent newValue)
        {
            try
            {
                IHttpSession session = null;

                lock (m_IdentifiedSessions)
                {
                    // The session table is keyed by agent id, so newValue.Id selects the session
                    // of the changed agent.
                    if (m_IdentifiedSessions.ContainsKey(newValue.Id) == true)
                        session = m_IdentifiedSessions[newValue.Id];
                }

                if (session != null)
                {
                    AgentStateMachine user = session["agent"] as AgentStateMachine;
                    if (user != null)
                    {
                        // Keeps each already known team's Active flag and marks newly assigned
                        // teams active; for known team A (inactive) plus a new team D, the result
                        // is A inactive and D active.
                        TeamCollection newTeams = new TeamCollection();
                        for (int i = 0; i < newValue.AgentTeams.Count; i++)
                        {
                            TeamInfo existingTeam = null;
                            if (user.Teams.Contains(newValue.AgentTeams[i].TeamId))
                                existingTeam = user.Teams[newValue.AgentTeams[i].TeamId];
                            // Assignments whose Team record is null are dropped from the new list.
                            if (newValue.AgentTeams[i].Team != null)
                                newTeams.Add(new TeamInfo(newValue.AgentTeams[i].TeamId, existingTeam != null ? existingTeam.Active : true, newValue.AgentTeams[i].Team.Description));
                        }

                        user.Teams = newTeams;
                        // The session is told of the new list only when the agent may choose
                        // teams, but the active teams are published to the dispatcher in every
                        // case.
                        if (user.AllowTeamSelection == true)
                            session.AddEvent(new AgentTeamsChangedEvent(newTeams));

                        PublishActiveTeams(newValue.Id, newTeams);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a missing session entry or dispatcher, is logged without
                // reaching the caller.
                Monitoring.Log(ex);
            }
        }

        /// <summary>
        /// Only logs; it is attached to each private AdminAccess created in SettingsChanged.
        /// </summary>
        private void AdminAccess_Initialized()
        {
            Monitoring.Log("Admin access initialized", MonitoringLevel.INFORMATIONAL);
        }
    }
}
