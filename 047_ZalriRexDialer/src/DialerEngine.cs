using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ZalriRex.Admin;
using ZalriRex.ApplicationServer.Configuration;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Dispatcher;
using ZalriRex.Tools.Threading;

namespace ZalriRex.Dialer
{
    /// <summary>
    /// The dialer of a domain: the dialing groups of the admin configuration paced on a thread
    /// (DialerGroup.DoWork), one ActivityEngine per outbound activity, the manual dials, the
    /// dialer's agents, and the dispatcher: dial requests go out as "@@RequestDial" triggers
    /// (DialerClient), the controller's "@@DialingProgress" and the agents' availability and
    /// requests come in as triggers.
    /// </summary>
    public partial class DialerEngine : IDisposable
    {
        /// <summary>
        /// The AppDomain slot of the dialer licence count (the "license dialer" figure the HTTP
        /// server reports). Nothing sets it here, so the licensed modes do not dial.
        /// </summary>
        public const string DialerLicenseKey = "69ac5015-05aa-4d2e-839f-1f9ee0a509eb";

        private static IMonitoring s_Monitoring;

        public static IMonitoring Monitoring
        {
            get
            {
                if (s_Monitoring == null)
                    s_Monitoring = AppDomain.CurrentDomain.GetData("Monitoring") as IMonitoring ?? new NullMonitoring();
                return s_Monitoring;
            }
            set { s_Monitoring = value; }
        }

        private SortedList<string, ActivityEngine> m_ActivityEngines = new SortedList<string, ActivityEngine>();
        private List<DialerGroup> m_Groups = new List<DialerGroup>();
        private Dictionary<string, DialerGroup> m_GroupByAdminId = new Dictionary<string, DialerGroup>();
        private Dictionary<string, Agent> m_Agents = new Dictionary<string, Agent>();
        private Dictionary<string, Agent> m_UnaffectedAgents = new Dictionary<string, Agent>();
        private Dictionary<string, string> m_DialUUI = new Dictionary<string, string>();
        private ManualEngine m_Manual;
        private ControlledThread m_Thread;
        private volatile bool m_GroupsOutdated = true;

        internal DispatcherClient m_MainDispatcher;

        public DialerEngine(AdminAccess admin, IDispatcher dispatcher, IDialerSettings settings, HttpDomainSettings domainSettings)
        {
            Admin = admin;
            DialerSettings = settings;
            DomainSettings = domainSettings;
            DialerStats = new DialerStats(settings);
            m_Manual = new ManualEngine(this);
            m_MainDispatcher = new DispatcherClient(dispatcher, DispatcherItemTypes.Contact | DispatcherItemTypes.Agent, DispatcherEventTypes.Trigger, DispatcherDataModes.Data);
            Client = new DialerClient(this);
        }

        public AdminAccess Admin { get; private set; }
        public IDialerSettings DialerSettings { get; private set; }
        public DialerStats DialerStats { get; private set; }
        public HttpDomainSettings DomainSettings { get; private set; }
        public DialerClient Client { get; private set; }
        public ManualEngine Manual { get { return m_Manual; } }

        /// <summary>A dialing-attempt cycle per activity (0: off); see Activity.DialingAllowed.</summary>
        public int MaxDialCounter { get; set; }

        /// <summary>The licensed count of dialer lines, as the licence gives it (0 without one).</summary>
        public int OutboundLicenses
        {
            get { return AppDomain.CurrentDomain.GetData(DialerLicenseKey) as int? ?? 0; }
        }

        #region Start and the pacing loop

        public void Start()
        {
            m_MainDispatcher.RegisterTriggerTarget("@@DialingProgress", OnDialingProgress);
            m_MainDispatcher.RegisterTriggerTarget("@@DialerManualDial", OnManualDial);
            m_MainDispatcher.RegisterTriggerTarget("@@DialerAgentOnline", OnAgentOnline);
            m_MainDispatcher.RegisterTriggerTarget("@@DialerAgentWrapup", OnAgentWrapup);
            m_MainDispatcher.RegisterAgentAvailableHandler(OnAgentAvailable);
            m_MainDispatcher.RegisterTriggerTarget("@@DialerQualificationGiven", OnContactQualificationGiven);
            m_MainDispatcher.RegisterTriggerTarget("@@DialerDoNotRetryRequest", OnContactDoNotRetryRequested);
            m_MainDispatcher.RegisterTriggerTarget("@@DialerRetryAtRequest", OnContactRetryAtRequested);
            m_MainDispatcher.RegisterTriggerTarget("@@DialerRetryNotBeforeRequest", OnContactRetryNotBeforeRequested);
            m_MainDispatcher.RegisterTriggerTarget("@@DialerCallbackRequest", OnContactCallbackRequested);
            m_MainDispatcher.RegisterTriggerTarget("@@DialerActivityChangeRequest", OnContactActivityChangeRequested);
            m_MainDispatcher.RegisterTriggerTarget("@@DialerBlacklistRequest", OnContactBlackListRequested);
            Admin.DialingGroupComputationNeededEvent += OnDialingGroupComputationNeeded;
            m_Thread = new ControlledThread(Work, "Dialer", System.Threading.ThreadPriority.Normal).Start();
        }

        public void Stop()
        {
            Admin.DialingGroupComputationNeededEvent -= OnDialingGroupComputationNeeded;
            if (m_Thread != null)
                m_Thread.Stop(5000);
            m_Thread = null;
        }

        public void Dispose()
        {
            Stop();
            lock (m_ActivityEngines)
            {
                foreach (ActivityEngine engine in m_ActivityEngines.Values)
                    engine.Dispose();
                m_ActivityEngines.Clear();
            }
            m_MainDispatcher.Dispose();
        }

        private void OnDialingGroupComputationNeeded()
        {
            m_GroupsOutdated = true;
        }

        private void Work(ControlledThread owner)
        {
            do
            {
                try
                {
                    DoWork(null);
                }
                catch (Exception ex)
                {
                    Monitoring.Log(ex, "Dialer");
                }
            }
            while (owner.Wait(Math.Max(DialerSettings.DialingDelay, 100)));
        }

        /// <summary>
        /// One pass: the groups brought in line with the admin configuration, a pacing step of
        /// each group, the manual dials, then each activity's housekeeping (cleanup, supervision
        /// figures, the settings' DBAction).
        /// </summary>
        public void DoWork(StringBuilder sb)
        {
            if (m_GroupsOutdated)
            {
                m_GroupsOutdated = false;
                RefreshGroups();
            }
            int licenses = OutboundLicenses;
            DialerGroup[] groups;
            lock (m_Groups)
                groups = m_Groups.ToArray();
            foreach (DialerGroup group in groups)
            {
                group.CheckAdminConformity();
                group.DoWork(sb, licenses, null);
                if (group.ToDelete)
                    lock (m_Groups)
                        m_Groups.Remove(group);
            }
            m_Manual.Distribute(sb);
            foreach (ActivityEngine engine in ActivityEngines)
            {
                engine.Clean();
                engine.SystemDataRetrieve();
                engine.DBAction();
            }
        }

        public ActivityEngine[] ActivityEngines
        {
            get
            {
                lock (m_ActivityEngines)
                    return m_ActivityEngines.Values.ToArray();
            }
        }

        /// <summary>
        /// Brings the dialing groups and the activity engines in line with the admin
        /// configuration: a group whose activities or skills changed is replaced, a group gone is
        /// flagged for deletion (it ends once its agents are released).
        /// </summary>
        private void RefreshGroups()
        {
            List<AdminDialingGroup> adminGroups = AdminDialingGroup.Compute(Admin);
            HashSet<string> activityIds = new HashSet<string>();
            foreach (AdminDialingGroup adminGroup in adminGroups)
            {
                foreach (AdminDialingGroup.AdminDialingGroupActivity activity in adminGroup.Activities)
                {
                    activityIds.Add(activity.Id);
                    IActivity adminActivity = Admin.GetActivity(activity.Id);
                    lock (m_ActivityEngines)
                    {
                        ActivityEngine engine;
                        if (m_ActivityEngines.TryGetValue(activity.Id, out engine))
                            engine.Update(adminActivity);
                        else
                        {
                            engine = new ActivityEngine(new DialerActivity(adminActivity, Admin), DialerSettings.DialerConnection, this);
                            engine.Monitoring = Monitoring;
                            m_ActivityEngines.Add(activity.Id, engine);
                        }
                    }
                }
                foreach (ZalriRex.Admin.Agent admin in adminGroup.Agents)
                    KnownAgent(admin.Id);
            }
            lock (m_ActivityEngines)
                foreach (string id in m_ActivityEngines.Keys.Where(id => !activityIds.Contains(id)).ToArray())
                {
                    m_ActivityEngines[id].Dispose();
                    m_ActivityEngines.Remove(id);
                }
            lock (m_Groups)
            {
                foreach (KeyValuePair<string, DialerGroup> entry in m_GroupByAdminId.ToArray())
                {
                    AdminDialingGroup adminGroup = adminGroups.FirstOrDefault(g => g.Id == entry.Key);
                    if (adminGroup != null && entry.Value.UpdateFromAdmin(adminGroup))
                        adminGroups.Remove(adminGroup);
                    else
                    {
                        entry.Value.FlagForDeletion();
                        m_GroupByAdminId.Remove(entry.Key);
                    }
                }
                foreach (AdminDialingGroup adminGroup in adminGroups)
                {
                    DialerGroup group = new DialerGroup(adminGroup, this);
                    m_GroupByAdminId[adminGroup.Id] = group;
                    m_Groups.Add(group);
                }
            }
        }

        public ActivityEngine GetActivityEngine(string activityId)
        {
            ActivityEngine engine;
            lock (m_ActivityEngines)
                return activityId != null && m_ActivityEngines.TryGetValue(activityId, out engine) ? engine : null;
        }

        /// <summary>The engine dialing (or having dialed) a dial id.</summary>
        private ActivityEngine EngineOf(string dialId)
        {
            ActivityEngine[] engines = ActivityEngines;
            return engines.FirstOrDefault(e => e.Handles(dialId)) ?? engines.FirstOrDefault(e => e.WasHandling(dialId));
        }

        #endregion

        #region Agents

        /// <summary>The dialer's agent of an admin agent, created (in the unaffected pool) when new.</summary>
        private Agent KnownAgent(string agentId)
        {
            lock (m_Agents)
            {
                Agent agent;
                if (!m_Agents.TryGetValue(agentId, out agent))
                {
                    agent = new Agent(agentId);
                    ZalriRex.Admin.Agent admin = Admin.GetAgent(agentId);
                    if (admin != null)
                        agent.Teams = admin.AgentTeams.Where(t => t != null).Select(t => t.TeamId).ToArray();
                    agent.ActiveOutboundQueues = Admin.GetActiveOutboundQueues(agentId, agent.Teams);
                    m_Agents.Add(agentId, agent);
                    lock (m_UnaffectedAgents)
                        m_UnaffectedAgents[agentId] = agent;
                }
                return agent;
            }
        }

        public void AddToUnacffectedAgentsPool(Agent agent)
        {
            lock (m_UnaffectedAgents)
                m_UnaffectedAgents[agent.Id] = agent;
        }

        public Agent RetrieveUnaffectedAgentFromPool(string agentId)
        {
            lock (m_UnaffectedAgents)
            {
                Agent agent;
                if (m_UnaffectedAgents.TryGetValue(agentId, out agent))
                    m_UnaffectedAgents.Remove(agentId);
                return agent;
            }
        }

        /// <summary>Releases the agent locked under lockId.</summary>
        public void UnlockAgent(string lockId, bool notify)
        {
            if (string.IsNullOrEmpty(lockId))
                return;
            Agent agent;
            lock (m_Agents)
                agent = m_Agents.Values.FirstOrDefault(a => a.Locked == lockId);
            if (agent != null)
                agent.SetUnlocked(this, notify);
        }

        /// <summary>The agent holding a lock (null when none).</summary>
        public string GetLockedAgent(string lockId)
        {
            if (string.IsNullOrEmpty(lockId))
                return null;
            lock (m_Agents)
                return m_Agents.Values.Where(a => a.Locked == lockId).Select(a => a.Id).FirstOrDefault();
        }

        public string[] GetAgentsInDialingGroup(string dialGroup)
        {
            lock (m_Groups)
            {
                DialerGroup group = m_Groups.FirstOrDefault(g => g.Id == dialGroup);
                return group == null ? new string[0] : group.Agents.ToArray();
            }
        }

        /// <summary>Publishes an agent's dialer lock on its dispatcher item ("@@LockId").</summary>
        public void PublishAgentLock(string agentId, string lockId)
        {
            m_MainDispatcher.AddItem(DispatcherItemTypes.Agent, agentId);
            m_MainDispatcher.SetItemData(DispatcherItemTypes.Agent, agentId, "@@LockId", lockId);
        }

        /// <summary>
        /// "@@Available" of an agent's session: the medias it is available for (outbound ones only
        /// when not restricted). Available for none, a ready agent is not ready any more.
        /// </summary>
        private void OnAgentAvailable(string agentId, IEnumerable<AgentMediaAvailability> availabilities)
        {
            if (string.IsNullOrEmpty(agentId) || availabilities == null)
                return;
            Agent agent = KnownAgent(agentId);
            MediaType medias = agent.AllowedMedias;
            foreach (AgentMediaAvailability availability in availabilities)
            {
                if (availability.Available && !availability.RestrictOutbound)
                    medias |= availability.MediaType;
                else
                    medias &= ~availability.MediaType;
            }
            agent.AllowedMedias = medias;
            if (medias != MediaType.None)
            {
                if (agent.State != AgentState.Ready)
                {
                    DialerStats.AgtAddTransition(agentId, agent.State, agent.DurationInCurrentState);
                    agent.ActiveOutboundQueues = Admin.GetActiveOutboundQueues(agentId, agent.Teams);
                    agent.State = AgentState.Ready;
                }
            }
            else if (agent.State == AgentState.Ready)
                agent.State = AgentState.NotReady;
        }

        /// <summary>"@@DialerAgentOnline" of the controller: the agent got a call.</summary>
        private void OnAgentOnline(DispatcherItemTypes item, string agentId, string triggerId, object parameters)
        {
            Agent agent = KnownAgent(agentId);
            agent.ContactAssociation = parameters as string;
            agent.State = AgentState.Online;
        }

        /// <summary>"@@DialerAgentWrapup" of the controller: the agent's call ended.</summary>
        private void OnAgentWrapup(DispatcherItemTypes item, string agentId, string triggerId, object parameters)
        {
            Agent agent = KnownAgent(agentId);
            DialerStats.AgtAddTransition(agentId, agent.State, agent.DurationInCurrentState);
            agent.State = AgentState.Wrapup;
        }

        #endregion

        #region Lines

        /// <summary>The lines the dialer's activities at a location use.</summary>
        public int GetOutboundLinesInUse(string locationId)
        {
            return ActivityEngines.Where(e => e.LocationId == locationId).Sum(e => e.LinesInUse);
        }

        /// <summary>The lines used at a location, the manual dials included.</summary>
        public int GetLinesInUse(string locationId)
        {
            return GetOutboundLinesInUse(locationId) + m_Manual.LinesInUse(locationId);
        }

        #endregion

        #region Dials

        /// <summary>Keeps what the contact's dial carries for the requests made during the call.</summary>
        public void AddDialData(string dialId, string contactId, int datasourceIndex, string contactListId, string activityId, ContactDestinationRole role, ContactDestinationType type, MediaType media)
        {
            m_MainDispatcher.AddItem(DispatcherItemTypes.Call, dialId);
            m_MainDispatcher.SetItemData(DispatcherItemTypes.Call, dialId, new string[] { "@@ActivityId", "@@ContactListId", "@@InternalId" }, new object[] { activityId, contactListId, contactId });
        }

        internal void SetUUI(string dialId, string uui)
        {
            lock (m_DialUUI)
                m_DialUUI[dialId] = uui;
        }

        public string GetUUI(string dialId)
        {
            string uui;
            lock (m_DialUUI)
                return dialId != null && m_DialUUI.TryGetValue(dialId, out uui) ? uui : null;
        }

        internal void DialFinished(string dialId)
        {
            lock (m_DialUUI)
                m_DialUUI.Remove(dialId);
        }

        /// <summary>
        /// The contact of a dial the global workflow reworks: the workflow the domain offers
        /// under that id (an IContactInformationWorkflow), the contact as it is without one.
        /// </summary>
        public ContactInformation WorkflowContactInformation(ContactInformation ci, string workflowId)
        {
            IContactInformationWorkflow workflow = DomainSettings == null || DomainSettings.Domain == null ? null : DomainSettings.Domain[workflowId] as IContactInformationWorkflow;
            return workflow == null ? ci : workflow.Process(ci);
        }

        /// <summary>
        /// A dial's progress: to the activity dialing it, to the activity that dialed it when the
        /// line is still counted after the agent took the call, and to the manual dials.
        /// </summary>
        public void DialingProgress(string dialId, DialerClient client, DialingState state, DialDisconnectionReason reason, string relatedAgent)
        {
            ActivityEngine engine = ActivityEngines.FirstOrDefault(e => e.Handles(dialId));
            if (engine != null)
            {
                Contact contact = engine.GetContact(dialId);
                if (contact != null && (state == DialingState.Connected || state == DialingState.Undialed))
                    DialerStats.ActAddDialResult(engine.Id, engine.Media, state, reason, contact.DialingDuration);
                engine.DialingProgress(dialId, client, state, reason, relatedAgent);
            }
            else
            {
                engine = ActivityEngines.FirstOrDefault(e => e.WasHandling(dialId));
                if (engine != null)
                    engine.HandleLinesInUseAfterAgent(dialId, client, state, reason, relatedAgent);
            }
            m_Manual.DialingProgress(dialId, client, state, reason, relatedAgent);
        }

        private void OnDialingProgress(DispatcherItemTypes item, string dialId, string triggerId, object parameters)
        {
            object[] args = Args(parameters);
            DialingState state;
            DialDisconnectionReason reason;
            if (args.Length < 1 || !Enum.TryParse(Convert.ToString(args[0]), true, out state))
                return;
            if (args.Length < 2 || !Enum.TryParse(Convert.ToString(args[1]), true, out reason))
                reason = DialDisconnectionReason.None;
            DialingProgress(dialId, Client, state, reason, args.Length > 2 ? args[2] as string : null);
        }

        /// <summary>
        /// "@@DialerManualDial" of the controller: the dial it asks for (the data of its item)
        /// goes to the manual dials.
        /// </summary>
        private void OnManualDial(DispatcherItemTypes item, string dialId, string triggerId, object parameters)
        {
            object[] data = m_MainDispatcher.GetItemData(item, dialId, "@@Destination", "@@Media", "@@TargetQueue", "@@TargetWorker", "@@CustomerDescription", "@@ActivityId", "@@CustomerId", "@@ContactListId", "@@Location", "@@Originator", "@@DialHistory");
            if (data == null || data.Length < 11)
                return;
            MediaType media = data[1] is MediaType ? (MediaType)data[1] : MediaType.Voice;
            m_Manual.RequestDial(dialId, Client, data[0] as string, media, data[2] as string, null, null, data[3] as string, data[4] as string, data[5] as string, data[6] as string, data[7] as string, data[8] as string, false, data[9] as string, data[10] as string, null);
        }

        #endregion

        #region Requests on contacts

        private static object[] Args(object parameters)
        {
            if (parameters is object[])
                return (object[])parameters;
            if (parameters is System.Collections.IEnumerable && !(parameters is string))
                return ((System.Collections.IEnumerable)parameters).Cast<object>().ToArray();
            return parameters == null ? new object[0] : new object[] { parameters };
        }

        private static T Arg<T>(object[] args, int index, T defaultValue)
        {
            if (index >= args.Length || args[index] == null)
                return defaultValue;
            try
            {
                if (typeof(T).IsEnum)
                    return args[index] is string ? (T)Enum.Parse(typeof(T), (string)args[index], true) : (T)Enum.ToObject(typeof(T), Convert.ToInt32(args[index]));
                return (T)Convert.ChangeType(args[index], Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>The qualification an agent gave: qualification id, argued, positive, exportable.</summary>
        public void OnContactQualificationGiven(DispatcherItemTypes item, string dialId, string triggerId, object parameters)
        {
            object[] args = Args(parameters);
            ActivityEngine engine = EngineOf(dialId);
            if (engine != null)
                engine.ContactQualificationGiven(dialId, Arg<string>(args, 0, null), Arg(args, 1, false), Arg(args, 2, 0), Arg(args, 3, true));
        }

        /// <summary>Do not retry: agent, contact state.</summary>
        public void OnContactDoNotRetryRequested(DispatcherItemTypes item, string dialId, string triggerId, object parameters)
        {
            object[] args = Args(parameters);
            ActivityEngine engine = EngineOf(dialId);
            if (engine != null)
                engine.ContactDoNotRetryRequested(dialId, null, Arg(args, 1, ContactState.None), Arg<string>(args, 0, null), true);
        }

        /// <summary>Retry at: contact state, date, dialing-mode override, agent, new activity, ignore the attempts limit.</summary>
        public void OnContactRetryAtRequested(DispatcherItemTypes item, string dialId, string triggerId, object parameters)
        {
            object[] args = Args(parameters);
            ActivityEngine engine = EngineOf(dialId);
            if (engine != null)
                engine.ContactRetryAtRequested(dialId, null, Arg(args, 5, false), Arg(args, 0, ContactState.None), Arg<string>(args, 3, null), Arg(args, 1, DateTime.Now), Arg(args, 2, 0), Arg<string>(args, 4, null), true);
        }

        /// <summary>Retry not before: same arguments as retry at.</summary>
        public void OnContactRetryNotBeforeRequested(DispatcherItemTypes item, string dialId, string triggerId, object parameters)
        {
            object[] args = Args(parameters);
            ActivityEngine engine = EngineOf(dialId);
            if (engine != null)
                engine.ContactRetryNotBeforeRequested(dialId, null, Arg(args, 6, false), Arg(args, 0, ContactState.None), Arg<string>(args, 3, null), Arg(args, 1, DateTime.Now), Arg(args, 2, 0), Arg<string>(args, 4, null), true);
        }

        /// <summary>
        /// Callback: agent, target agent, destination, start, end (the settings' default validity
        /// after the start when none), dialing-mode override, new activity, ignore the attempts
        /// limit.
        /// </summary>
        public void OnContactCallbackRequested(DispatcherItemTypes item, string dialId, string triggerId, object parameters)
        {
            object[] args = Args(parameters);
            ActivityEngine engine = EngineOf(dialId);
            if (engine == null)
                return;
            DateTime start = Arg(args, 3, DateTime.Now);
            DateTime end = Arg(args, 4, start.AddMinutes(DialerSettings.DefaultCallbackValidity));
            engine.ContactCallbackRequested(dialId, null, Arg(args, 7, false), Arg<string>(args, 0, null), Arg<string>(args, 1, null), Arg<string>(args, 2, null), start, end, Arg(args, 5, 0), Arg<string>(args, 6, null), true, null, null, null, GetUUI(dialId), false);
        }

        /// <summary>Activity change: contact state, new activity, handler activity, handler.</summary>
        public void OnContactActivityChangeRequested(DispatcherItemTypes item, string dialId, string triggerId, object parameters)
        {
            object[] args = Args(parameters);
            ActivityEngine engine = EngineOf(dialId);
            if (engine != null)
                engine.ContactActivityChangeRequested(dialId, null, false, Arg<string>(args, 1, null), Arg(args, 0, ContactState.None), Arg<string>(args, 2, null), Arg<string>(args, 3, null));
        }

        /// <summary>
        /// Black list: the number the contact was dialed on goes to its activity's black list,
        /// and the contact is not retried.
        /// </summary>
        public void OnContactBlackListRequested(DispatcherItemTypes item, string dialId, string triggerId, object parameters)
        {
            object[] args = Args(parameters);
            ActivityEngine engine = EngineOf(dialId);
            if (engine == null)
                return;
            Contact contact = engine.GetContact(dialId) ?? engine.GetPreviousContact(dialId);
            if (contact != null && contact.DestinationsDialed.Length > 0 && engine.IsAbleToCheckBlackList)
                engine.BlackListProvider.AddNumber(contact.DestinationsDialed[contact.DestinationsDialed.Length - 1], 1, null, null, DateTime.Now, 0, contact.ContactId);
            engine.ContactDoNotRetryRequested(dialId, null, ContactState.BlackListed, Arg<string>(args, 0, null), true);
        }

        #endregion

        #region Supervision

        /// <summary>Publishes an activity's remarks and rates on its dispatcher item.</summary>
        public void DispatchActivityRemarks(string activityId, string remarks, int connectionProbability, int congestionRatio, int alertLevel)
        {
            m_MainDispatcher.AddItem(DispatcherItemTypes.Activity, activityId);
            m_MainDispatcher.SetItemData(DispatcherItemTypes.Activity, activityId, new string[] { "@@Remarks", "@@ConnectionProbability", "@@CongestionRatio", "@@AlertLevel" }, new object[] { remarks, connectionProbability, congestionRatio, alertLevel });
        }

        /// <summary>Publishes an activity's contact counts on its dispatcher item ("@@ContactListInfo").</summary>
        public void DispatchSupInfo(SystemDataInformation sdi)
        {
            m_MainDispatcher.AddItem(DispatcherItemTypes.Activity, sdi.ActivityId);
            m_MainDispatcher.SetItemData(DispatcherItemTypes.Activity, sdi.ActivityId, "@@ContactListInfo", new int[] { sdi.CampaignTotal, sdi.CampaignToCall, sdi.CampaignFresh, sdi.CampaignCalbacks, sdi.ActTotal, sdi.ActToCall, sdi.ActFresh, sdi.ActCallbacks, sdi.AvgQuotaProgress });
        }

        /// <summary>Callbacks whose window ended are checked when the settings give a Missed rule.</summary>
        public bool DateRangeExitedCallbackcheckNeeded(string campaignId)
        {
            return DialerSettings.MissedRule != null;
        }

        #endregion
    }
}
