/*
 * Keeps a supervision view of agents, queues, inbound and outbound activities, teams and
 * campaigns, and turns changes into supervision added, changed and removed events. Every
 * constructor runs Initialize, which registers the dispatcher data-change handlers, creates the
 * keyed lists, opens the notifications file and queues two publisher messages. When an AdminAccess
 * is given, StartHandlingAdminChanges then subscribes to its add, delete and update events and
 * replays each object it already holds through those same handlers. The Add, Update and Delete
 * handlers share the id-keyed lists, copy admin fields into supervision objects and take campaign
 * names from the campaign list. CheckAgentState reduces an agent's current contacts, leave roles
 * and per-media availability to one state in a fixed priority order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Admin;
using ZalriRex.Data;
using ZalriRex.Dispatcher;
using ZalriRex.Supervision;
using Common.Tools;

namespace ZalriRex.Statistics
{
    /// <summary>A State Machine to Supervise handling of Contacts by Agents and in queues.</summary>
    public partial class StateMachineSupervisor : StateMachine
    {
        #region Private Members
        /// <summary>
        /// Supervision objects keyed by their admin id. These lists stay null until Initialize
        /// creates them, so nothing may read them before Initialize has run in the constructor.
        /// </summary>
        private SortedList<string, ContactDescription> _Contact;
        private SortedList<string, Inbound> _Inbound;
        private SortedList<string, Queue> _Queue;
        private SortedList<string, Outbound> _Outbound;
        private SortedList<string, TeamDescription> _Team;
        private SortedList<string, CampaignDescription> _Campaign;
        /// <summary>
        /// Created when the field is initialized, unlike the other lists, which Initialize creates.
        /// </summary>
        private SortedList<string, DispatcherPublisherArg> _DispatcherPublisherArgs = new SortedList<string, DispatcherPublisherArg>();
        private long _LastTime;
        private string _CachePath;
        private string _CacheFile;
        private NotificationsFile _NotificationsFile;
        private int _MaxPerSec = -1;
        private int _MaxPerSecTime = -1;
        #endregion
        #region Public Properties

        /// <summary>The Inbound Activities configured in Universal Routing.</summary>
        public SortedList<string, Inbound> Inbound
        {
            // Returns the live internal list rather than a copy, so changes a caller makes to it
            // change the state machine's own data.
            get { return _Inbound; }
        }
        /// <summary>The Queues configured in Universal Routing.</summary>
        public SortedList<string, Queue> Queue
        {
            get { return _Queue; }
        }
        /// <summary>The Outbound Activities configured in Universal Routing.</summary>
        public SortedList<string, Outbound> Outbound
        {
            get { return _Outbound; }
        }
        /// <summary>The Teams configured in Universal Routing</summary>
        public SortedList<string, TeamDescription> Teams
        {
            get { return _Team; }
        }
        #endregion

        #region Constructors
        /// <summary>The minimal constructor where the State Machine is constructed so that it can be used without Admin Access, as for instance the
        /// Universal Routing Server when the Admin Access is created there, and the Client Side of the Admin Access will not be in use.</summary>
        /// <param name="dispatcherClient">A Dispatcher Client Instance which will be used to retrieve KPIs about Agents, Queues, Activities etc.</param>
        public StateMachineSupervisor(IDispatcherClient dispatcherClient)
            : base(dispatcherClient)
        {
            // m_StartUp stays true for the whole of Initialize, so any code that checks it can
            // tell start-up work apart from normal operation.
            m_StartUp = true;
            Initialize();
            m_StartUp = false;
        }

        /// <summary>The standard constructor where the State Machine is constructed so that it can be used with Admin Access, as for instance the
        /// Supervior.</summary>
        /// <param name="dispatcherClient">A Dispatcher Client Instance which will be used to retrieve KPIs about Agents, Queues, Activities etc.</param>
        /// <param name="adminAccess">An AdminAccess object to be used to retrieve information about existing objects configured in Universal Routing Sevrer.</param>
        public StateMachineSupervisor(IDispatcherClient dispatcherClient, AdminAccess adminAccess)
            : base(dispatcherClient)
        {
            // Initialize runs before the admin handlers are attached, so the lists the handlers
            // write to already exist when the first admin object is replayed.
            m_StartUp = true;
            Initialize();
            try
            {
                // If subscribing or replaying throws, the failure is logged and m_AdminAccess is
                // set back to null, so the state machine keeps running on dispatcher data alone.
                m_AdminAccess = adminAccess;
                StartHandlingAdminChanges();
            }
            catch (Exception e)
            {
                MonitoringLog(m_MessageList.Message(Err.Supervision_YouCantStartTheSupervisorBecauseThe), MonitoringLevel.Interoperation);
                MonitoringLog(e.ToString(), MonitoringLevel.Interoperation);
                m_AdminAccess = null;
            }
            m_StartUp = false;
        }

        /// <summary>A constructor where the State Machine is constructed so that it can be used with Admin Access, as for instance the
        /// Supervior.</summary>
        /// <remarks>Please notice that this constructor is not intended for use outside UR.</remarks>
        /// <param name="dispatcherClient">A Dispatcher Client Instance which will be used to retrieve KPIs about Agents, Queues, Activities etc.</param>
        public StateMachineSupervisor(IDispatcherClient dispatcherClient, AdminAccess adminAccess, string stateMachineFolder)
            : base(dispatcherClient)
        {
            m_StartUp = true;
            // The folder is set and the directory made before Initialize because Initialize builds
            // the notifications file path from m_Config.File_Path.
            m_Config.StateMachineFolder = stateMachineFolder;
            if (Directory.Exists(m_Config.File_Path) == false)
            {
                Directory.CreateDirectory(m_Config.File_Path);
            }
            Initialize();
            try
            {
                m_AdminAccess = adminAccess;
                StartHandlingAdminChanges();
            }
            catch (Exception e)
            {
                // Same recovery as the standard constructor, but the failure is logged at the
                // Terminal level rather than Interoperation.
                MonitoringLog(m_MessageList.Message(Err.Supervision_YouCantStartTheSupervisorBecauseThe), MonitoringLevel.Terminal);
                MonitoringLog(e.ToString(), MonitoringLevel.Terminal);
                m_AdminAccess = null;
            }
            m_StartUp = false;
        }
        #endregion

        #region Process incoming Client messages
        /// <summary>An agent's client roles has been changed.</summary>
        /// <param name="info">The AgentClientRoles object containing the client roles.</param>
        /// <returns>True if the client roles has been changed since the last time, else false.</returns>
        protected override bool AgentClientRoles(AgentClientRoles info)
        {
            // A change event is raised only when the base class reports that the roles differ from
            // the last ones seen, so an unchanged role message causes no refresh.
            if (base.AgentClientRoles(info) == true)
            {
                this.OnSupervisionItemChanged(new SupervisionChangeEventArgs(info.AgentId, SupervisionDataClass.Agent, SupervisionRefreshType.Realtime));
                return true;
            }
            return false;
        }

        #endregion

        #region Check States
        /// <summary>Examines the agent and determines its current state.</summary>
        /// <param name="agent">The AgentDescription object to examine.</param>
        protected override AgentStates CheckAgentState(AgentDescription agent)
        {
            //Check MediaState for each type

            CheckAgentMediaStates(agent);
            //Check Contacts to correct
            bool agentWork = false, agentBusy = false, agentBlocked = false, outbound = false, agentIdle = false;
            // Contact flags are read in this priority order: blocked, then busy, then predictive
            // outbound, then work. For example, an agent with one contact Waiting and another
            // Connected gets AgentBlockedByContact, because Connected sets agentBlocked and that
            // is tested first.
            if (agent.CurrentContacts.Count > 0)
            {
                foreach (ContactDescription contact in agent.CurrentContacts.Values)
                {
                    // The predictive flag is set from the contact itself, even when the agent is
                    // not in that contact's CurrentAgentList.
                    if (contact.Parameters.DialingMode == OutboundMode.Predictive)
                    {
                        outbound = true;
                    }
                    ContactAgentActionList currentAgent;
                    // Only this agent's own current action on the contact counts. Contacts that do
                    // not list the agent leave all four action flags unchanged.
                    if (contact.CurrentAgentList.TryGetValue(agent.Parameters.AgentId, out currentAgent))
                    {
                        switch (currentAgent.Current.Value)
                        {
                            case AgentContactAction.Waiting:
                            case AgentContactAction.OnHold:
                                {
                                    agentWork = true;
                                    break;
                                }
                            case AgentContactAction.WorkingOnContact:
                            case AgentContactAction.Requested:
                                {
                                    agentBusy = true;
                                    break;
                                }
                            case AgentContactAction.Retrieved:
                            case AgentContactAction.Connected:
                                {
                                    agentBlocked = true;
                                    break;
                                }
                            // WrapUp is the only action that lets an agent with contacts fall
                            // through to the role and media checks. It does so only when no other
                            // flag was set.
                            case AgentContactAction.WrapUp:
                                {
                                    agentIdle = true;
                                    break;
                                }
                            default:
                                break;
                        }
                    }
                }
                if (agentBlocked == true)
                {
                    return AgentStates.AgentBlockedByContact;
                }
                if (agentBusy == true)
                {
                    return AgentStates.Busy;
                }
                if (outbound == true)
                {
                    return AgentStates.BusyOutBound;
                }
                if (agentWork == true)
                {
                    return AgentStates.WorkingOnContact;
                }
                // The agent has contacts, but none produced a known action; for example, no
                // contact lists the agent and none is predictive. Such an agent counts as blocked
                // rather than falling through to the availability checks.
                if (agentIdle == false)
                {
                    return AgentStates.AgentBlockedByContact;
                }
            }
            // (roles | flag) == roles holds exactly when that flag is already set in roles. The
            // leave checks therefore run only for agents without the AgentEmail role. Within them,
            // Break is tested first, then Lunch, Meeting and Other; an agent whose roles hold both
            // LeaveForLunch and LeaveForMeeting gets LunchDevice.
            if((agent.Parameters.UserRoles | UserRoles.AgentEmail) != agent.Parameters.UserRoles)
            {
                if ((agent.Parameters.UserRoles | UserRoles.LeaveForBreak) == agent.Parameters.UserRoles)
                {
                    return AgentStates.BreakDevice;
                }
                if ((agent.Parameters.UserRoles | UserRoles.LeaveForLunch) == agent.Parameters.UserRoles)
                {
                    return AgentStates.LunchDevice;
                }
                if ((agent.Parameters.UserRoles | UserRoles.LeaveForMeeting) == agent.Parameters.UserRoles)
                {
                    return AgentStates.MeetingDevice;
                }
                if ((agent.Parameters.UserRoles | UserRoles.LeaveForOtherReason) == agent.Parameters.UserRoles)
                {
                    return AgentStates.OtherDevice;
                }
            }

            //Not in contact
            bool available = false;
            bool availableWaitingVoice = false;
            
            // With AgentSplitWaitingVoiceState on, voice availability yields WaitingForVoice. That
            // state is returned ahead of Waiting even when Internal or Email media are also
            // available. With the option off, voice counts toward plain Waiting like the other
            // media.
            if (m_Config.AgentSplitWaitingVoiceState == true)
            {
                //Check MediaState
                if (agent.ContactTypeState[MediaType.Voice].Available == true)
                {
                    availableWaitingVoice = true;
                }
            }
            else
            {
                //Check MediaState
                if (agent.ContactTypeState[MediaType.Voice].Available == true)
                {
                    available = true;
                }
            }
            if(agent.ContactTypeState[MediaType.Internal].Available == true)
            {
                available = true;
            }
            if (agent.ContactTypeState[MediaType.Email].Available == true)
            {
                available = true;
            }
            if (availableWaitingVoice == true)
            {
                return AgentStates.WaitingForVoice;
            }
            if (available == true)
            {
                return AgentStates.Waiting;
            }
            // No tested media is available, so the agent is out of service. This is reached only
            // when the contact and leave-role checks above returned nothing.
            return AgentStates.OutOfService;
        }
        #endregion

        #region Manage Administrative changes
        /// <summary>Starts listening to Administration Changes, in case that the State Machine is created with Admin Access.</summary>
        private void StartHandlingAdminChanges()
        {
            //Register admin access notification delegates
            //Agents
            m_AdminAccess.AgentAddedEvent += new AgentAddedDelegate(AgentAddListener);
            // Handlers are attached before the existing objects are replayed, so an object added
            // during the replay is still seen. The Add handlers for queues and activities update
            // an entry that already exists instead of adding it again. That way an event and the
            // replay for the same id do not make SortedList.Add throw a duplicate-key exception.
            m_AdminAccess.AgentDeletedEvent += new AgentDeletedDelegate(AgentDeleteListener);
            m_AdminAccess.AgentUpdatedEvent += new AgentUpdatedDelegate(AgentListener);
            //Inbound
            m_AdminAccess.InboundActivityAddedEvent += new InboundActivityAddedDelegate(AddInboundActivity);
            m_AdminAccess.InboundActivityDeletedEvent += new InboundActivityDeletedDelegate(DeleteInboundActivity);
            m_AdminAccess.InboundActivityUpdatedEvent += new InboundActivityUpdatedDelegate(UpdateInboundActivity);
            //Outbound
            m_AdminAccess.OutboundActivityAddedEvent += new OutboundActivityAddedDelegate(AddOutboundActivity);
            m_AdminAccess.OutboundActivityDeletedEvent += new OutboundActivityDeletedDelegate(DeleteOutboundActivity);
            m_AdminAccess.OutboundActivityUpdatedEvent += new OutboundActivityUpdatedDelegate(UpdateOutboundActivity);
            //Queues
            m_AdminAccess.QueueAddedEvent += new QueueAddedDelegate(AddQueue);
            m_AdminAccess.QueueDeletedEvent += new QueueDeletedDelegate(DeleteQueue);
            m_AdminAccess.QueueUpdatedEvent += new QueueUpdatedDelegate(UpdateQueue);
            //Teams
            m_AdminAccess.TeamAddedEvent += new TeamAddedDelegate(TeamAddListener);
            m_AdminAccess.TeamDeletedEvent += new TeamDeletedDelegate(TeamDeleteListener);
            m_AdminAccess.TeamUpdatedEvent += new TeamUpdatedDelegate(TeamListener);
            //Campaigns
            m_AdminAccess.CampaignAddedEvent += new CampaignAddedDelegate(CampaignAddListener);
            m_AdminAccess.CampaignDeletedEvent += new CampaignDeletedDelegate(CampaignDeleteListener);
            m_AdminAccess.CampaignUpdatedEvent += new CampaignUpdatedDelegate(CampaignListener);
            //Qualifications
            m_AdminAccess.QualificationAddedEvent += new QualificationAddedDelegate(QualificationAddListener);
            m_AdminAccess.QualificationDeletedEvent += new QualificationDeletedDelegate(QualificationDeleteListener);
            m_AdminAccess.QualificationUpdatedEvent += new QualificationUpdateDelegate(QualificationListener);

            //Initialize with objects which exists allready
            //Teams
            foreach (Team value in m_AdminAccess.Teams)
            {
                // Existing objects are replayed in this order: teams, queues, campaigns, inbound,
                // outbound, agents, qualifications. Campaigns come before the activities, whose
                // CampaignName is looked up in _Campaign when each activity is added.
                TeamAddListener(value);
            }
            //Queues
            foreach (Admin.Queue value in m_AdminAccess.Queues)
            {
                AddQueue(value);
            }
            //Campaigns
            foreach (Campaign value in m_AdminAccess.Campaigns)
            {
                CampaignAddListener(value);
            }
            //Inbound
            foreach (InboundActivity value in m_AdminAccess.InboundActivities)
            {
                AddInboundActivity(value);
            }
            //Outbound
            foreach (OutboundActivity value in m_AdminAccess.OutboundActivities)
            {
                AddOutboundActivity(value);
            }
            //Agents
            foreach (Agent value in m_AdminAccess.Agents)
            {
                AgentAddListener(value);
            }
            //Qualifications
            foreach (Qualification value in m_AdminAccess.Qualifications)
            {
                QualificationAddListener(value);
            }
        }
        #endregion

        #region Private
        /// <summary>
        /// Sets up the dispatcher subscriptions, empty lists, notifications file and start-up
        /// publisher messages. Every constructor calls it once while m_StartUp is true.
        /// </summary>
        private void Initialize()
        {
            MonitoringLog(string.Format(m_MessageList.Message(Inf.Supervision_STSetForType), "Statistics.StateMachineSupervisor"), MonitoringLevel.Interoperation);
            // Contact data from both the Supervision and SupervisionHistory item types goes to one
            // handler. History agent data has its own handler, separate from realtime agent data.
            _DispatcherClient.RegisterDataChangeTarget(DispatcherItemTypes.Supervision, null, "AgentDescription", new DispatcherDataDelegate(DispatcherClient_AgentDataChanged));
            _DispatcherClient.RegisterDataChangeTarget(DispatcherItemTypes.Supervision, null, "ContactDescription", new DispatcherDataDelegate(DispatcherClient_ContactDataChanged));
            _DispatcherClient.RegisterDataChangeTarget(DispatcherItemTypes.SupervisionHistory, null, "ContactDescription", new DispatcherDataDelegate(DispatcherClient_ContactDataChanged));
            _DispatcherClient.RegisterDataChangeTarget(DispatcherItemTypes.SupervisionHistory, null, "AgentDescription", new DispatcherDataDelegate(DispatcherClient_HistoryAgentDataChanged));

            _Contact = new SortedList<string, ContactDescription>();
            _Inbound = new SortedList<string, Inbound>();
            _Queue = new SortedList<string, Queue>();
            _Outbound = new SortedList<string, Outbound>();
            _Team = new SortedList<string, TeamDescription>();
            _Campaign = new SortedList<string, CampaignDescription>();
            _CachePath = "SupervisorCache";
            _CacheFile = "DataCache";
            // Notifications written to this file are handed to OnSupervisorPause.
            _NotificationsFile = new NotificationsFile(m_Config.File_Path + "\\Supervisor.notifications");
            _NotificationsFile.Notification += new NotificationsFile.NotificationDelegate(OnSupervisorPause);
            DispatcherPublisherArg arg1 = new DispatcherPublisherArg();
            arg1.Action = DisptacherAction.Add;
            arg1.Identifier = "AddUsedAssemblyToStateMachines";
            arg1.DispatcherItemTypes = DispatcherItemTypes.Supervision;
            arg1.Keys = new string[]{"Assemblies"};
            arg1.Values = new object[]{new string[] { typeof(StateMachine).Assembly.ToString() }};
            // Two messages share the identifier "AddUsedAssemblyToStateMachines" and are queued in
            // order. The first adds this assembly's name under "Assemblies", and the second then
            // updates "LastSeen" with the current UTC time.
            _DispatcherPublisher.AddToQueue(arg1);
            DispatcherPublisherArg arg2 = new DispatcherPublisherArg();
            arg2.Action = DisptacherAction.Update;
            arg2.Identifier = "AddUsedAssemblyToStateMachines";
            arg2.DispatcherItemTypes = DispatcherItemTypes.Supervision;
            arg2.Keys = new string[] { "LastSeen"};
            arg2.Values = new object[] { new string[] { DateTime.UtcNow.ToArrayString() } };
            _DispatcherPublisher.AddToQueue(arg2);
        }
        
        /// <summary>Makes sure that the data is recentered.</summary>
        /// <param name="type">The type of data to scan for.</param>
        /// <param name="second">The number of seconds to accept with no update.</param>
        private void FreshenerDispatcher(Type type, int second)
        {
            // The staleness check uses one timestamp for the whole scan, so every entry is
            // measured against the same moment.
            DateTime now = DateTime.Now;

            if (type == typeof(AgentDescription))
            {
                foreach (string key in m_AgentList.Keys)
                {
                    if (now.Subtract(m_AgentList[key].LastPublished).TotalSeconds > second)
                    {
                        OnSupervisionItemChanged(new SupervisionChangeEventArgs(key, SupervisionDataClass.Agent, SupervisionRefreshType.Parameter | SupervisionRefreshType.Realtime | SupervisionRefreshType.History | SupervisionRefreshType.Production));
                    }
                }
            }
            else if (type == typeof(Inbound))
            {
                foreach (string key in _Inbound.Keys)
                {
                    if (now.Subtract(_Inbound[key].LastPublished).TotalSeconds > second)
                    {
                        OnSupervisionItemChanged(new SupervisionChangeEventArgs(key, SupervisionDataClass.Inbound, SupervisionRefreshType.Parameter | SupervisionRefreshType.Realtime | SupervisionRefreshType.History | SupervisionRefreshType.Production));
                    }
                }
            }
            else if (type == typeof(Outbound))
            {
                foreach (string key in _Outbound.Keys)
                {
                    if (now.Subtract(_Outbound[key].LastPublished).TotalSeconds > second)
                    {
                        OnSupervisionItemChanged(new SupervisionChangeEventArgs(key, SupervisionDataClass.Outbound, SupervisionRefreshType.Parameter | SupervisionRefreshType.Realtime | SupervisionRefreshType.History | SupervisionRefreshType.Production));
                    }
                }
            }
            else if (type == typeof(Queue))
            {
                foreach (string key in _Queue.Keys)
                {
                    if (now.Subtract(_Queue[key].LastPublished).TotalSeconds > second)
                    {
                        OnSupervisionItemChanged(new SupervisionChangeEventArgs(key, SupervisionDataClass.Queue, SupervisionRefreshType.Parameter | SupervisionRefreshType.Realtime | SupervisionRefreshType.History | SupervisionRefreshType.Production));
                    }
                }
            }
            else if (type == typeof(CampaignDescription))
            {
                // Campaigns are matched on typeof(CampaignDescription), the type stored in
                // _Campaign. The other branches match on the stored types Inbound, Outbound and
                // Queue, and agents on AgentDescription.
                foreach (string key in _Campaign.Keys)
                {
                    if (now.Subtract(_Campaign[key].LastPublished).TotalSeconds > second)
                    {
                        OnSupervisionItemChanged(new SupervisionChangeEventArgs(key, SupervisionDataClass.Campaign, SupervisionRefreshType.Parameter | SupervisionRefreshType.Realtime | SupervisionRefreshType.History | SupervisionRefreshType.Production));
                    }
                }
            }
        }

        #endregion

        #region Update from Admin
        /// <summary>
        /// An update can do four things. An active queue that is known gets its fields refreshed. A
        /// known queue that became inactive is removed. An unknown queue that is active is created.
        /// An unknown queue that is inactive is ignored. Only the new value is read.
        /// </summary>
        private void UpdateQueue(Admin.Queue oldValue, Admin.Queue newValue)
        {
            MonitoringLog(string.Format(m_MessageList.Message(Inf.Supervision_UpdateQueue), newValue.Id), MonitoringLevel.Interoperation);
            if (_Queue.TryGetValue(newValue.Id, out Queue value))
            {
                if (newValue.Active == true)
                {
                    value.Description = newValue.Description;
                    value.GroupKey = newValue.GroupKey;
                    value.SupGroup= newValue.SupGroupKey;
                    OnSupervisionItemChanged(new SupervisionChangeEventArgs(newValue.Id, SupervisionDataClass.Queue, SupervisionRefreshType.Parameter));
                }
                else
                {
                    // Removing an inactive queue raises a removed event rather than a change
                    // event, so listeners drop it just as they would for a delete.
                    _Queue.RemoveAt(_Queue.IndexOfKey(newValue.Id));
                    OnSupervisionItemRemoved(new SupervisionEventArgs(newValue.Id, SupervisionDataClass.Queue));
                }
            }
            else
            {
                if (newValue.Active == true)
                {
                    _Queue.Add(newValue.Id, new Queue());
                    _Queue[newValue.Id].Id = newValue.Id;
                    _Queue[newValue.Id].Description = newValue.Description;
                    _Queue[newValue.Id].GroupKey = newValue.GroupKey;
                    _Queue[newValue.Id].SupGroup = newValue.SupGroupKey;
                    // A queue built from admin data has an Unknown type, because the admin object
                    // carries no queue type.
                    _Queue[newValue.Id].Type = QueueType.Unknown;
                    OnSupervisionItemAdded(new SupervisionEventArgs(newValue.Id, SupervisionDataClass.Queue));
                }
            }
        }

        private void DeleteQueue(Admin.Queue value)
        {
            MonitoringLog(string.Format(m_MessageList.Message(Inf.Supervision_DeleteQueue), value.Id), MonitoringLevel.Interoperation);
            // Deleting an id that is not in the list does nothing and raises no event, so repeated
            // deletes are harmless.
            if (_Queue.TryGetValue(value.Id, out Queue value1))
            {
                _Queue.RemoveAt(_Queue.IndexOfKey(value.Id));
                OnSupervisionItemRemoved(new SupervisionEventArgs(value.Id, SupervisionDataClass.Queue));
            }
        }

        private void AddQueue(Admin.Queue value)
        {
            MonitoringLog(string.Format(m_MessageList.Message(Inf.Supervision_AddQueue), value.Id), MonitoringLevel.Interoperation);
            // If the queue is already known, its descriptive fields are refreshed and a Parameter
            // change is raised. This branch does not look at Active and does not touch Type. Only
            // a queue not yet known is checked for Active before it is created.
            if (_Queue.TryGetValue(value.Id, out Queue value1))
            {
                value1.Description = value.Description;
                value1.GroupKey = value.GroupKey;
                value1.SupGroup = value.SupGroupKey;
                OnSupervisionItemChanged(new SupervisionChangeEventArgs(value.Id, SupervisionDataClass.Queue, SupervisionRefreshType.Parameter));
            }
            else
            {
                if (value.Active == true)
                {
                    _Queue.Add(value.Id, new Queue());
                    _Queue[value.Id].Id = value.Id;
                    _Queue[value.Id].Description = value.Description;
                    _Queue[value.Id].GroupKey = value.GroupKey;
                    _Queue[value.Id].SupGroup = value.SupGroupKey;
                    _Queue[value.Id].Type = QueueType.Unknown;
                    OnSupervisionItemAdded(new SupervisionEventArgs(value.Id, SupervisionDataClass.Queue));
                }
            }
        }

        /// <summary>
        /// Follows the same four cases as UpdateQueue, keyed on the activity id and its Active
        /// flag.
        /// </summary>
        private void UpdateOutboundActivity(OutboundActivity oldValue, OutboundActivity newValue)
        {
            MonitoringLog(string.Format(m_MessageList.Message(Inf.Supervision_UpdateOutbound), newValue.Id), MonitoringLevel.Interoperation);
            if (_Outbound.TryGetValue(newValue.Id, out Outbound value))
            {
                if (newValue.Active == true)
                {
                    value.Description = newValue.Description;
                    value.CampaignId = newValue.CampaignId;
                    // The campaign name comes from the campaign already held in _Campaign. If the
                    // campaign id is not there yet, the name is an empty string.
                    // UpdateCampaignName fills it in later if the campaign arrives.
                    value.CampaignName = _Campaign.ContainsKey(newValue.CampaignId) ? _Campaign[newValue.CampaignId].Description : "";
                    value.GroupKey = newValue.GroupKey;
                    value.SupGroup= newValue.SupGroupKey;
                    // The admin dialing mode is converted through its enum name. Running is the
                    // inverse of the admin Paused flag, so a paused activity shows as not running.
                    value.Mode = ConvertList.DialingModeToOutboundMode(newValue.Mode.ToString());
                    value.Running = !(newValue.Paused);
                    value.MediaType = (MediaType)newValue.MediaType;
                    value.PluginId = newValue.PluginId;
                    OnSupervisionItemChanged(new SupervisionChangeEventArgs(newValue.Id, SupervisionDataClass.Outbound, SupervisionRefreshType.Parameter));
                }
                else
                {
                    _Outbound.RemoveAt(_Outbound.IndexOfKey(newValue.Id));
                    OnSupervisionItemRemoved(new SupervisionEventArgs(newValue.Id, SupervisionDataClass.Outbound));
                }
            }
            else
            {
                if (newValue.Active == true)
                {
                    // The entry is added first and then filled in through the indexer. Listeners
                    // are told only after every field is set, so they never see a half-filled
                    // activity.
                    _Outbound.Add(newValue.Id, new Outbound());
                    _Outbound[newValue.Id].Id = newValue.Id;
                    _Outbound[newValue.Id].Description = newValue.Description;
                    _Outbound[newValue.Id].GroupKey = newValue.GroupKey;
                    _Outbound[newValue.Id].SupGroup = newValue.SupGroupKey;
                    _Outbound[newValue.Id].CampaignId = newValue.CampaignId;
                    _Outbound[newValue.Id].MediaType = (MediaType)newValue.MediaType;
                    _Outbound[newValue.Id].PluginId = newValue.PluginId;
                    _Outbound[newValue.Id].CampaignName = _Campaign.ContainsKey(newValue.CampaignId) ? _Campaign[newValue.CampaignId].Description : "";
                    _Outbound[newValue.Id].Mode = ConvertList.DialingModeToOutboundMode(newValue.Mode.ToString());
                    _Outbound[newValue.Id].Running = !(newValue.Paused);
                    OnSupervisionItemAdded(new SupervisionEventArgs(newValue.Id, SupervisionDataClass.Outbound));
                }
            }
        }

        private void DeleteOutboundActivity(OutboundActivity value)
        {
            MonitoringLog(string.Format(m_MessageList.Message(Inf.Supervision_DeleteOutbound), value.Id), MonitoringLevel.Interoperation);
            // Deleting an unknown id is a silent no-op, as it is for queues and inbound
            // activities.
            if (_Outbound.TryGetValue(value.Id, out Outbound value1))
            {
                _Outbound.RemoveAt(_Outbound.IndexOfKey(value.Id));
                OnSupervisionItemRemoved(new SupervisionEventArgs(value.Id, SupervisionDataClass.Outbound));
            }

        }

        private void AddOutboundActivity(OutboundActivity value)
        {
            MonitoringLog(string.Format(m_MessageList.Message(Inf.Supervision_AddOutbound), value.Id), MonitoringLevel.Interoperation);
            // An activity that is already known gets its descriptive and campaign fields
            // refreshed. Mode and Running keep their current values in this branch; only the
            // update handler and the create branch below set them.
            if (_Outbound.TryGetValue(value.Id, out Outbound value1))
            {
                value1.Description = value.Description;
                value1.GroupKey = value.GroupKey;
                value1.SupGroup = value.SupGroupKey;
                value1.CampaignId = value.CampaignId;
                value1.MediaType = (MediaType)value.MediaType;
                value1.PluginId = value.PluginId;
                value1.CampaignName = _Campaign.ContainsKey(value.CampaignId) ? _Campaign[value.CampaignId].Description : "";
                OnSupervisionItemChanged(new SupervisionChangeEventArgs(value.Id, SupervisionDataClass.Outbound, SupervisionRefreshType.Parameter));
            }
            else
            {
                if (value.Active == true)
                {
                    _Outbound.Add(value.Id, new Outbound());
                    _Outbound[value.Id].Id = value.Id;
                    _Outbound[value.Id].Description = value.Description;
                    _Outbound[value.Id].GroupKey = value.GroupKey;
                    _Outbound[value.Id].SupGroup = value.SupGroupKey;
                    _Outbound[value.Id].CampaignId = value.CampaignId;
                    _Outbound[value.Id].Mode = ConvertList.DialingModeToOutboundMode(value.Mode.ToString());
                    _Outbound[value.Id].Running = !(value.Paused);
                    _Outbound[value.Id].MediaType = (MediaType)value.MediaType;
                    _Outbound[value.Id].PluginId = value.PluginId;
                    _Outbound[value.Id].CampaignName = _Campaign.ContainsKey(value.CampaignId) ? _Campaign[value.CampaignId].Description : "";
                    OnSupervisionItemAdded(new SupervisionEventArgs(value.Id, SupervisionDataClass.Outbound));
                }
            }
        }

        /// <summary>
        /// Follows the same four cases as UpdateQueue, and also copies the service-level settings.
        /// </summary>
        private void UpdateInboundActivity(InboundActivity oldValue, InboundActivity newValue)
        {
            MonitoringLog(string.Format(m_MessageList.Message(Inf.Supervision_UpdateInbound), newValue.Id), MonitoringLevel.Interoperation);
            if (_Inbound.TryGetValue(newValue.Id, out Inbound value))
            {
                if (newValue.Active == true)
                {
                    value.Description = newValue.Description;
                    value.GroupKey = newValue.GroupKey;
                    value.SupGroup = newValue.SupGroupKey;
                    value.CampaignId = newValue.CampaignId;
                    value.MediaType = (MediaType)newValue.MediaType;
                    value.PluginId = newValue.PluginId;
                    value.CampaignName = _Campaign.ContainsKey(newValue.CampaignId) ? _Campaign[newValue.CampaignId].Description : "";
                    value.Sla_PercentageHandledInTime = newValue.SlaPercentageHandledInTime;
                    value.Sla_PercentageToHandle = newValue.SlaPercentageToHandle;
                    // SlaTime is a number of seconds; new TimeSpan(0, 0, s) normalizes it, so 20
                    // becomes 00:00:20 and 90 becomes 00:01:30.
                    value.Sla_Time = new TimeSpan(0, 0, newValue.SlaTime);
                    value.Sla_Mode = newValue.SlaMode;
                    value.Sla_IncludeOverflow = newValue.SlaIncludeOverflow;
                    OnSupervisionItemChanged(new SupervisionChangeEventArgs(newValue.Id, SupervisionDataClass.Inbound, SupervisionRefreshType.Parameter));
                }
                else
                {
                    _Inbound.RemoveAt(_Inbound.IndexOfKey(newValue.Id));
                    OnSupervisionItemRemoved(new SupervisionEventArgs(newValue.Id, SupervisionDataClass.Inbound));
                }
            }
            else
            {
                if (newValue.Active == true)
                {
                    _Inbound.Add(newValue.Id, new Inbound());
                    _Inbound[newValue.Id].Id = newValue.Id;
                    _Inbound[newValue.Id].Description = newValue.Description;
                    _Inbound[newValue.Id].GroupKey = newValue.GroupKey;
                    _Inbound[newValue.Id].SupGroup = newValue.SupGroupKey;
                    _Inbound[newValue.Id].CampaignId = newValue.CampaignId;
                    _Inbound[newValue.Id].MediaType = (MediaType)newValue.MediaType;
                    _Inbound[newValue.Id].PluginId = newValue.PluginId;
                    _Inbound[newValue.Id].CampaignName = _Campaign.ContainsKey(newValue.CampaignId) ? _Campaign[newValue.CampaignId].Description : "";
                    _Inbound[newValue.Id].Sla_PercentageHandledInTime = newValue.SlaPercentageHandledInTime;
                    _Inbound[newValue.Id].Sla_PercentageToHandle = newValue.SlaPercentageToHandle;
                    _Inbound[newValue.Id].Sla_Time = new TimeSpan(0, 0, newValue.SlaTime);
                    _Inbound[newValue.Id].Sla_Mode = newValue.SlaMode;
                    _Inbound[newValue.Id].Sla_IncludeOverflow = newValue.SlaIncludeOverflow;
                    OnSupervisionItemAdded(new SupervisionEventArgs(newValue.Id, SupervisionDataClass.Inbound));
                }
            }
        }

        private void DeleteInboundActivity(InboundActivity value)
        {
            MonitoringLog(string.Format(m_MessageList.Message(Inf.Supervision_DeleteInbound), value.Id), MonitoringLevel.Interoperation);
            // Deleting an unknown id is a silent no-op.
            if (_Inbound.TryGetValue(value.Id, out Inbound value1))
            {
                _Inbound.RemoveAt(_Inbound.IndexOfKey(value.Id));
                OnSupervisionItemRemoved(new SupervisionEventArgs(value.Id, SupervisionDataClass.Inbound));
            }
        }

        private void AddInboundActivity(InboundActivity value)
        {
            MonitoringLog(string.Format(m_MessageList.Message(Inf.Supervision_AddInbound), value.Id), MonitoringLevel.Interoperation);
            // An inbound activity that is already known is refreshed whatever its Active flag
            // says, including the service-level fields. An activity not yet known is created only
            // when it is active.
            if (_Inbound.TryGetValue(value.Id, out Inbound value1))
            {
                value1.Description = value.Description;
                value1.GroupKey = value.GroupKey;
                value1.SupGroup = value.SupGroupKey;
                value1.CampaignId = value.CampaignId;
                value1.MediaType = (MediaType)value.MediaType;
                value1.PluginId = value.PluginId;
                value1.CampaignName = _Campaign.ContainsKey(value.CampaignId) ? _Campaign[value.CampaignId].Description : "";
                value1.Sla_PercentageHandledInTime = value.SlaPercentageHandledInTime;
                value1.Sla_PercentageToHandle = value.SlaPercentageToHandle;
                value1.Sla_Time = new TimeSpan(0, 0, value.SlaTime);
                value1.Sla_Mode = value.SlaMode;
                value1.Sla_IncludeOverflow = value.SlaIncludeOverflow;
                OnSupervisionItemChanged(new SupervisionChangeEventArgs(value.Id, SupervisionDataClass.Inbound, SupervisionRefreshType.Parameter));
            }
            else
            {
                if (value.Active == true)
                {
                    _Inbound.Add(value.Id, new Inbound());
                    _Inbound[value.Id].Id = value.Id;
                    _Inbound[value.Id].Description = value.Description;
                    _Inbound[value.Id].GroupKey = value.GroupKey;
                    _Inbound[value.Id].SupGroup = value.SupGroupKey;
                    _Inbound[value.Id].CampaignId = value.CampaignId;
                    _Inbound[value.Id].MediaType = (MediaType)value.MediaType;
                    _Inbound[value.Id].PluginId = value.PluginId;
                    _Inbound[value.Id].CampaignName = _Campaign.ContainsKey(value.CampaignId) ? _Campaign[value.CampaignId].Description : "";
                    _Inbound[value.Id].Sla_PercentageHandledInTime = value.SlaPercentageHandledInTime;
                    _Inbound[value.Id].Sla_PercentageToHandle = value.SlaPercentageToHandle;
                    _Inbound[value.Id].Sla_Time = new TimeSpan(0, 0, value.SlaTime);
                    _Inbound[value.Id].Sla_Mode = value.SlaMode;
                    _Inbound[value.Id].Sla_IncludeOverflow = value.SlaIncludeOverflow;
                    OnSupervisionItemAdded(new SupervisionEventArgs(value.Id, SupervisionDataClass.Inbound));
                }
            }
        }
        #endregion
        #region Campaign
        /// <summary>
        /// Passes a campaign's description on to every inbound and outbound activity that refers to
        /// that campaign id. For example, when campaign "C1" is renamed, each activity with
        /// CampaignId "C1" and a different stored name takes the new name and raises one Parameter
        /// change.
        /// </summary>
        private void UpdateCampaignName(string CampaignId, string CampaignName)
        {
            foreach (Inbound value in _Inbound.Values)
            {
                if (value.CampaignId == CampaignId)
                {
                    // Activities that already hold the same name are skipped, so a repeated rename
                    // raises no extra events.
                    if (value.CampaignName != CampaignName)
                    {
                        value.CampaignName = CampaignName;
                        OnSupervisionItemChanged(new SupervisionChangeEventArgs(value.Id, SupervisionDataClass.Inbound, SupervisionRefreshType.Parameter));
                    }
                }
            }
            // Outbound activities are handled the same way as the inbound ones above, and raise
            // their events under the Outbound data class.
            foreach (Outbound value in _Outbound.Values)
            {
                if (value.CampaignId == CampaignId)
                {
                    if (value.CampaignName != CampaignName)
                    {
                        value.CampaignName = CampaignName;
                        OnSupervisionItemChanged(new SupervisionChangeEventArgs(value.Id, SupervisionDataClass.Outbound, SupervisionRefreshType.Parameter));
                    }
                }
            }
        }
        #endregion
    }
}
