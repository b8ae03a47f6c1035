using System;
using System.Threading;
using ZalriRex.Admin;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Configuration;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Dispatcher;
using ZalriRex.Statistics;

namespace ZalriRex.Data
{
    /// <summary>
    /// The event server add-on: registers the application type "CrEventServer", whose application
    /// (CrEventServerApplication) starts the event server's pieces.
    /// </summary>
    public class CrEventServerAddon : IApplicationServerAddOn
    {
        public void OnLoad(IApplicationServer mainApplication, string[] args, string settings)
        {
            mainApplication.RegisterTypeFactory("CrEventServer", new CrEventServerTypeFactory());
        }

        public void OnStart(IApplicationServer mainApplication)
        {
        }

        public void OnStop(IApplicationServer mainApplication)
        {
            mainApplication.UnregisterTypeFactory("CrEventServer");
        }
    }

    public class CrEventServerTypeFactory : IApplicationServerTypeFactory
    {
        public Type GetRealType()
        {
            return typeof(CrEventServerApplication);
        }

        public object CreateInstance(object[] activationData)
        {
            return new CrEventServerApplication(activationData[0] as IDomain, activationData[1] as HttpDomainSettings);
        }
    }

    /// <summary>
    /// The event server: EventsDispatcher takes the agents' and contacts' dispatcher triggers and data
    /// (the "@@StatEvent" event objects of the controllers included) and hands the events to
    /// EventShipping, which queues each to EventProcessing (the events database, read later by the
    /// reporting engine) and to the supervision state machine (StateMachineSupervisor), which publishes
    /// the agents', queues' and activities' KPIs as dispatcher items. Timers send the supervisor its
    /// control events: publish the changed items (Supervision_DispatchInterval), the peak values
    /// (Supervision_DispatchPeakValueInterval); on unload it saves its state, which the next start
    /// loads again.
    /// </summary>
    public class CrEventServerApplication : BaseApplication
    {
        private const string EventProcessingQueue = "EventProcessing";
        private const string SupervisorQueue = "Supervisor";

        private readonly HttpDomainSettings m_DomainSettings;
        private CrEventServerConfig m_Config;
        private DispatcherClient m_DispatcherClient;
        private EventShipping m_EventShipping;
        private EventProcessing m_EventProcessing;
        private EventsDispatcher m_EventsDispatcher;
        private StateMachineSupervisor m_Supervisor;
        private Timer m_DispatchTimer;
        private Timer m_PeakTimer;

        public CrEventServerApplication(IDomain domain, HttpDomainSettings domainSettings)
        {
            m_DomainSettings = domainSettings;
        }

        public override bool Load(string appID, IApplicationDefinition appDefinition)
        {
            if (!base.Load(appID, appDefinition))
                return false;
            m_Config = new CrEventServerConfig(appDefinition, m_DomainSettings);
            return true;
        }

        public override bool Start()
        {
            IDispatcher dispatcher = Domain["Dispatcher"] as IDispatcher;
            if (dispatcher == null)
            {
                Monitoring.Log("Could not start the event server: no dispatcher in the domain", "CrEventServer", MonitoringLevel.Error);
                return false;
            }
            m_DispatcherClient = new DispatcherClient(dispatcher, DispatcherItemTypes.Agent | DispatcherItemTypes.Contact | DispatcherItemTypes.StateMachine | DispatcherItemTypes.ClientRequest,
                DispatcherEventTypes.Trigger | DispatcherEventTypes.ChangeData, DispatcherDataModes.Data);
            m_EventShipping = new EventShipping();

            m_EventProcessing = new EventProcessing(m_DomainSettings.DbManagementAddon, m_Config.PriEventConnectionInfo, m_Config.SecEventConnectionInfo);
            m_EventProcessing.Monitoring = Monitoring;
            m_EventProcessing.DebugActive = m_Config.Debug_Database;
            m_EventProcessing.MaxEventsPerTransaction = m_Config.MaxEventsPerTransaction;
            m_EventShipping.AddCallbackQueue(EventProcessingQueue, m_EventProcessing.ProcessEvent);
            m_EventProcessing.ProcessingPool = m_EventShipping.QueuePool(EventProcessingQueue);

            m_Supervisor = new StateMachineSupervisor(m_DispatcherClient, Domain["AdminAccess"] as AdminAccess, m_Config.StateMachineFolder);
            m_Supervisor.Monitoring = Monitoring;
            ZalriRex.Supervision.DispatcherPublisher.Monitoring = Monitoring;
            ConfigParameters config = m_Supervisor.Config;
            config.DebugActive = m_Config.Debug_StateMachine;
            config.DebugLevelDetail = m_Config.Debug_LevelDetail;
            config.AutoStopQueueIvrAfterAgentProcessing = m_Config.AutoStopQueueIvrAfterAgentProcessing;
            config.AutoLoginAgent = m_Config.Supervision_AgentAutoLogin;
            config.ContactKeepHistory = m_Config.Supervision_ContactKeepHistory;
            config.ContactKeepHistoryParameters = m_Config.Supervision_ContactKeepHistoryParameters;
            config.OnLogOutDeleteAgent = m_Config.Supervision_OnLogOutDeleteAgent;
            config.OnLogOutDeleteAgentHistory = m_Config.Supervision_OnLogOutDeleteAgentHistory;
            config.SaveStateMachine = m_Config.Supervision_SaveStateMachine;
            config.SendPeakValues = m_Config.Supervision_DispatchPeakValue;
            config.Global_LoginEventDelay = TimeSpan.FromMilliseconds(m_Config.Supervision_LoginEventDelay);
            config.MinQueueDuration = TimeSpan.FromMilliseconds(m_Config.Supervision_NotInQueueTime);
            config.SystemProcessingTimeOut = m_Config.SystemProcessingTimeOut;
            config.DispatchSupValue = m_Config.Supervision_DispatchInterval;
            config.IvrInfoPositive = m_Config.Supervision_IvrInfoPositive;
            config.DisplayPauseState = (ConfigParameters.StateInfoDisplay)m_Config.SupPauseStateInfo;
            config.DisplayWaitingState = (ConfigParameters.StateInfoDisplay)m_Config.SupWaitingStateInfo;
            if (m_Config.Supervision_PriorityContactStateList.Count > 0)
                config.PriorityContactStateList = m_Config.Supervision_PriorityContactStateList;
            if (config.SaveStateMachine)
                m_Supervisor.LoadStatMachine();
            m_Supervisor.DispatcherPublisher.DispatchEvents = m_Config.Supervision_DispatchItems;
            m_Supervisor.DispatcherPublisher.StartProcessing();
            m_EventShipping.AddCallbackQueue(SupervisorQueue, m_Supervisor.ProcessEvent);

            m_EventsDispatcher = new EventsDispatcher(m_DispatcherClient, m_EventShipping);
            m_EventsDispatcher.DebugActive = m_Config.Debug_EventServer;
            Register(m_EventsDispatcher);

            m_DispatchTimer = Every(m_Config.Supervision_DispatchStartDelay, m_Config.Supervision_DispatchInterval, typeof(StateMachineDispatchSupValues));
            if (m_Config.Supervision_DispatchPeakValue)
                m_PeakTimer = Every(m_Config.Supervision_DispatchStartDelay, m_Config.Supervision_DispatchPeakValueInterval, typeof(StateMachineSendPeakValues));
            m_EventsDispatcher.OnEventserverStateChange(true);
            return base.Start();
        }

        /// <summary>The dispatcher triggers and data the event server takes, each to its handler.</summary>
        private void Register(EventsDispatcher events)
        {
            DispatcherClient client = m_DispatcherClient;
            client.RegisterTriggerTarget("@@StatEvent", events.OnStateEvent);
            client.RegisterTriggerTarget("@@SessionState", events.OnSessionState);
            client.RegisterTriggerTarget("@@ContactTerminated", events.OnContactTerminated);
            client.RegisterTriggerTarget("@@ContactRelationship", events.OnContactRelationship);
            client.RegisterTriggerTarget("@@ChatDisconnected", events.OnChatDisconnected);
            client.RegisterTriggerTarget("@@ContactExtraData", events.OnContactExtraData);
            client.RegisterTriggerTarget("@@ContactInitiated", events.OnContactInitiated);
            client.RegisterTriggerTarget("@@VoiceConference", events.OnVoiceConference);
            client.RegisterTriggerTarget("@@Preview", events.OnPreview);
            client.RegisterTriggerTarget("@@ChatMessage", events.OnChatMessage);
            client.RegisterTriggerTarget(WellKnownValueNames.ProjectTriggers.SystemActionTimeBased, events.OnDialerAction_SystemActionTimeBased);
            client.RegisterTriggerTarget(WellKnownValueNames.ProjectTriggers.SystemActionNoTime, events.OnDialerAction_SystemActionNoTime);
            client.RegisterTriggerTarget("@@VoiceReconnect", events.OnVoiceReconnect);
            client.RegisterTriggerTarget("@@RecordingStart", events.OnRecordingStart);
            client.RegisterTriggerTarget("@@RecordingStop", events.OnRecordingStop);
            client.RegisterTriggerTarget("@@AddRecordingRequest", events.OnAddRecordingRequest);
            client.RegisterTriggerTarget("@@RemoveRecordingRequest", events.OnRemoveRecordingRequest);
            client.RegisterTriggerTarget("@@MonitorWarn", events.OnMonitorWarn);
            client.RegisterTriggerTarget("@@MonitorStart", events.OnMonitorStart);
            client.RegisterTriggerTarget("@@MonitorEnd", events.OnMonitorEnd);
            client.RegisterTriggerTarget("@@VoiceListeningStart", events.OnVoiceListeningStart);
            client.RegisterTriggerTarget("@@VoiceListeningStop", events.OnVoiceListeningStop);
            client.RegisterTriggerTarget("@@ViewScreenStart", events.OnViewScreenStart);
            client.RegisterTriggerTarget("@@ViewScreenStop", events.OnViewScreenStop);
            client.RegisterAgentAvailableHandler(new DispatcherExtensions.AgentAvailableEventHandlerDelegate(events.OnAgentAvailable));
            client.RegisterAgentSoftphoneNetworkInfoHandler(new DispatcherExtensions.AgentSoftphoneNetworkInfoEventHandlerDelegate(events.OnAgentSoftphoneNetworkInfo));

            client.RegisterDataChangeTarget("@@PauseCodeId", events.OnSetPauseCodeId);
            client.RegisterDataChangeTarget("@@WaitingCodeId", events.OnSetWaitingCodeId);
            client.RegisterDataChangeTarget("@@ClientRoles", events.OnClientRoles);
            client.RegisterDataChangeTarget(WellKnown.ContactMetadataKey.SourceCustomerList, new DispatcherDataDelegate(events.OnCustomerId));
            client.RegisterDataChangeTarget("@@ScreenRecording", new DispatcherDataDelegate(events.OnSetScreenRecording));
            client.RegisterDataChangeTarget("@@ActiveContact", events.OnActiveContact);
            client.RegisterDataChangeTarget(Keys.ViewableTeamsString, events.OnAgentTeamsChanged);
            client.RegisterDataChangeTarget(WellKnown.ContactMetadataKey.SourceTargetList, events.OnContactListId);
            client.RegisterDataChangeTarget("@@ResourceId", events.OnResourceId);
            client.RegisterDataChangeTarget("@@RecordingForbidden", events.OnRecordingForbidden);
            client.RegisterDataChangeTarget(WellKnown.ContactMetadataKey.SourceUuiList, events.OnUui);
        }

        /// <summary>
        /// A timer that queues a new control event of the given type to the supervisor, in line with
        /// the events; none when the interval is not positive.
        /// </summary>
        private Timer Every(TimeSpan delay, TimeSpan interval, Type controlEvent)
        {
            if (interval <= TimeSpan.Zero)
                return null;
            return new Timer(state => m_EventShipping.QueuePool(SupervisorQueue).Enqueue(Activator.CreateInstance(controlEvent)),
                null, delay < TimeSpan.Zero ? TimeSpan.Zero : delay, interval);
        }

        public override bool Unload()
        {
            if (m_DispatchTimer != null) m_DispatchTimer.Dispose();
            if (m_PeakTimer != null) m_PeakTimer.Dispose();
            if (m_EventsDispatcher != null)
            {
                m_EventsDispatcher.OnEventserverStateChange(false);
                m_DispatcherClient.Dispose();
                if (m_Supervisor.Config.SaveStateMachine)
                {
                    // The save runs on the supervisor's queue, after the events already queued.
                    using (ManualResetEvent saved = new ManualResetEvent(false))
                    {
                        m_EventShipping.QueuePool(SupervisorQueue).Enqueue(new StateMachineSave(), state => { try { m_Supervisor.ProcessEvent(state); } finally { saved.Set(); } });
                        saved.WaitOne(TimeSpan.FromSeconds(30));
                    }
                }
            }
            return base.Unload();
        }

        /// <summary>The event server has no page to serve.</summary>
        public override void ProcessRequest(IHttpRequest request)
        {
            request.Reject(404);
        }
    }
}
