/*
 * Keeps shared agent and contact state and turns incoming event objects into calls on per-event
 * handlers. ProcessEvent is the single entry point: it maps the event's class name to an
 * EventClassNames value, logs it, advances the current and previous event ids, runs Cleaning, then
 * dispatches to the matching handler. The agent and contact dictionaries, the event ids, the
 * configuration and the dispatcher objects are protected or internal state shared by those
 * handlers and by derived classes. CheckAgentState derives an agent's state from its contacts,
 * roles and media availability. Reacting to state changes, resetting, and reading and writing
 * stored values are left to subclasses through the abstract members.
 */
namespace ZalriRex.Statistics
{
    using System;
    using System.Collections.Generic;
    using ZalriRex.Admin;
    using ZalriRex.ApplicationServer.Diagnostics;
    using ZalriRex.Dispatcher;
    using ZalriRex.Data;
    using ZalriRex.Supervision;

    public abstract partial class StateMachine
    {
        /// <summary>
        /// The backing field is static, so one Version value is shared by every StateMachine
        /// instance and every subclass.
        /// </summary>
        private static string s_Version;
        public static string Version
        {
            get => s_Version;
            set => s_Version = value;
        }

        protected List<string> m_ContactsInSystemProcessing;
        protected IMonitoring m_Monitoring;
        protected MessageList m_MessageList;
        /// <summary>
        /// -1 means no event id has been taken yet; ProcessEvent copies the current value into
        /// m_PreviousEventId before storing the new one, so after events 41 and then 42 the pair
        /// holds 42 and 41.
        /// </summary>
        protected long m_CurrentEventId = -1L;
        protected long m_PreviousEventId = -1L;
        protected Dictionary<string, AgentDescription> m_AgentList;
        protected Dictionary<string, ContactDescription> m_ContactList;
        /// <summary>
        /// Created by field initializers rather than in Initialize; field initializers run before
        /// any constructor body, so both dictionaries exist whichever constructor is used.
        /// </summary>
        protected Dictionary<string, ContactInitiated> m_ContactInitiatedReceivedTooEarly = new Dictionary<string, ContactInitiated>();
        protected Dictionary<string, ContactDisconnected> m_ContactDisconnectedReceivedTooEarly = new Dictionary<string, ContactDisconnected>();
        protected ConfigParameters m_Config;
        internal long m_LastSavedEventId;
        protected long m_LastProcessedEvent;
        protected IDispatcherClient _DispatcherClient;
        protected DispatcherPublisher _DispatcherPublisher;
        internal Dictionary<string, string> m_ValueMap;
        internal AdminAccess m_AdminAccess;
        protected bool m_StartUp;

        /// <summary>
        /// The client is stored before Initialize runs because Initialize builds the
        /// DispatcherPublisher from _DispatcherClient; reversing the two steps would hand the
        /// publisher a null client.
        /// </summary>
        public StateMachine(IDispatcherClient dispatcherClient)
        {
            _DispatcherClient = dispatcherClient;
            Initialize();
        }

        /// <summary>
        /// Leaves _DispatcherClient null, so the publisher built in Initialize receives null; the
        /// Dispatcher setter changes only the field and does not rebuild the publisher.
        /// </summary>
        public StateMachine()
        {
            Initialize();
        }

        /// <summary>
        /// Shared by both constructors and run once per instance, after any client has been stored.
        /// </summary>
        private void Initialize()
        {
            m_MessageList = new MessageList(MessageList.MessageListType.AGENTEVENT);
            // Can leave m_Monitoring null when the app domain slot is empty or holds another type,
            // because the "as" cast yields null instead of throwing; the Monitoring getter retries
            // later.
            m_Monitoring = AppDomain.CurrentDomain.GetData(A.YN.A(273)) as ZalriRex.ApplicationServer.Diagnostics.IMonitoring;
            m_Config = new ConfigParameters();
            m_AgentList = new Dictionary<string, AgentDescription>();
            m_ContactList = new Dictionary<string, ContactDescription>();
            m_ContactsInSystemProcessing = new List<string>();
            // The publisher is created once here from whatever client is set at this moment; later
            // changes through the Dispatcher property do not reach it.
            _DispatcherPublisher = new DispatcherPublisher(_DispatcherClient);
            m_ValueMap = new Dictionary<string, string>();
        }

        /// <summary>
        /// Returns the live dictionary rather than a copy, so callers that add or remove entries
        /// change this state machine's own agent state; ContactList and ContactsInSystemProcessing
        /// behave the same way.
        /// </summary>
        public Dictionary<string, AgentDescription> AgentList => m_AgentList;

        public Dictionary<string, ContactDescription> ContactList => m_ContactList;

        public List<string> ContactsInSystemProcessing => m_ContactsInSystemProcessing;

        /// <summary>
        /// Resolves monitoring lazily, stopping at the first non-null result: the same app domain
        /// slot Initialize reads, then the "Monitoring" slot, then a new instance of a type loaded
        /// by name. Once a value is cached, later reads skip every lookup.
        /// </summary>
        public ZalriRex.ApplicationServer.Diagnostics.IMonitoring Monitoring
        {
            get
            {
                if (m_Monitoring == null)
                {
                    m_Monitoring = AppDomain.CurrentDomain.GetData(A.YN.A(273)) as ZalriRex.ApplicationServer.Diagnostics.IMonitoring;
                }

                // The hidden slot and type names above are not decoded, so the process's monitoring
                // (the "Monitoring" slot the other parts read) serves before the named type is tried.
                if (m_Monitoring == null)
                {
                    m_Monitoring = AppDomain.CurrentDomain.GetData("Monitoring") as ZalriRex.ApplicationServer.Diagnostics.IMonitoring;
                }

                if (m_Monitoring == null)
                {
                    // Only an instance created here has its LogLevel set, to FULLDETAILVERBOSE; an
                    // instance found in the app domain keeps whatever level it already has.
                    m_Monitoring = Activator.CreateInstance(Type.GetType(A.YN.A(294))) as ZalriRex.ApplicationServer.Diagnostics.IMonitoring;
                    m_Monitoring.LogLevel = MonitoringLevel.FULLDETAILVERBOSE;
                }

                return m_Monitoring;
            }
            // Assigning null makes the next read run the lookup chain again.
            set => m_Monitoring = value;
        }

        public IDispatcherClient Dispatcher
        {
            get => _DispatcherClient;
            set => _DispatcherClient = value;
        }

        public ConfigParameters Config
        {
            get => m_Config;
            set => m_Config = value;
        }

        public DispatcherPublisher DispatcherPublisher => _DispatcherPublisher;

        /// <summary>
        /// The event's class name must match an EventClassNames member exactly, since Enum.Parse is
        /// case-sensitive here and throws ArgumentException before anything is logged; the default
        /// branch is therefore reached only by enum members that have no case.
        /// </summary>
        public virtual void ProcessEvent(object obj)
        {
            Type et = obj.GetType();
            EventClassNames ec = (EventClassNames)Enum.Parse(typeof(EventClassNames), obj.GetType().Name);
            string ident = "";
            try
            {
                // Only the direct base class is compared, so an event that derives from
                // AgentEvents or ContactEvents through an intermediate class leaves ident empty.
                // Any exception while reading the id is swallowed, because ident is used only in
                // the trace message.
                if (obj.GetType().BaseType == typeof(AgentEvents))
                {
                    ident = ((AgentEvents)obj).AgentId;
                }
                else if (obj.GetType().BaseType == typeof(ContactEvents))
                {
                    ident = ((ContactEvents)obj).ContactId;
                }
            }
            catch
            {
            }

            // Event types whose full name starts with a set prefix are not trace-logged; every
            // other event is logged with its type, its id and DetailedInfo, or with a fixed text
            // when the object is not an Events.
            if (!et.ToString().StartsWith(A.YN.A(438)))
            {
                Events evInfo = obj as Events;
                MonitoringLog(string.Format(A.YN.A(499), et.ToString(), ident, evInfo == null ? A.YN.A(618) : evInfo.DetailedInfo()), MonitoringLevel.TRACE);
            }

            // The two control events skip id bookkeeping and Cleaning, so the ids always describe
            // the last real event. Every other event must derive from both BaseEvent and Events,
            // because the casts below are unguarded and an invalid cast would escape ProcessEvent.
            if (ec != EventClassNames.StateMachineSetValues && ec != EventClassNames.StateMachineSendValuesToDispatcher)
            {
                m_PreviousEventId = m_CurrentEventId;
                m_CurrentEventId = ((BaseEvent)obj).EventId;
                try
                {
                    // Cleaning runs before the handler. Its failures are logged at FULLDETAIL and
                    // then ignored, so the event is still dispatched below.
                    Cleaning((Events)obj);
                }
                catch (Exception ex)
                {
                    MonitoringLog(string.Format(A.YN.A(621), ex.ToString()), MonitoringLevel.FULLDETAIL);
                }
            }

            object co = obj;
            switch (ec)
            {
                case EventClassNames.AgentLogin:
                    AgentLogin((AgentLogin)co);
                    break;
                case EventClassNames.AgentClientRoles:
                    AgentClientRoles((AgentClientRoles)co);
                    break;
                case EventClassNames.AgentActiveContact:
                    AgentActiveContact((AgentActiveContact)co);
                    break;
                case EventClassNames.AgentLogout:
                    AgentLogout((AgentLogout)co);
                    break;
                case EventClassNames.AgentReady:
                    AgentReady((AgentReady)co);
                    break;
                case EventClassNames.AgentSoftphoneNetworkInfo:
                    AgentSoftphoneNetworkInfo((AgentSoftphoneNetworkInfo)co);
                    break;
                case EventClassNames.AgentNotReady:
                    AgentNotReady((AgentNotReady)co);
                    break;
                case EventClassNames.AgentDialing:
                    AgentDialing((AgentDialing)co);
                    break;
                case EventClassNames.AgentUnreachable:
                    AgentUnreachable((AgentUnreachable)co);
                    break;
                case EventClassNames.PhoneContactDialing:
                    PhoneContactDialing((PhoneContactDialing)co);
                    break;
                case EventClassNames.ContactPreview:
                    ContactPreview((ContactPreview)co);
                    break;
                case EventClassNames.PhoneContactRinging:
                    PhoneContactRinging((PhoneContactRinging)co);
                    break;
                case EventClassNames.PhoneContactConnected:
                    PhoneContactConnected((PhoneContactConnected)co);
                    break;
                case EventClassNames.AgentProcessing:
                    AgentProcessing((AgentProcessing)co);
                    break;
                case EventClassNames.ContactDisconnected:
                    ContactDisconnected((ContactDisconnected)co);
                    break;
                case EventClassNames.AgentSetPauseCodeId:
                    AgentSetPauseCodeId((AgentSetPauseCodeId)co);
                    break;
                case EventClassNames.ChatContactOffered:
                    ChatContactOffered((ChatContactOffered)co);
                    break;
                case EventClassNames.ContactHeld:
                    ContactHeld((ContactHeld)co);
                    break;
                case EventClassNames.ContactTopic:
                    ContactTopic((ContactTopic)co);
                    break;
                case EventClassNames.ContactQualification:
                    ContactQualification((ContactQualification)co);
                    break;
                case EventClassNames.ContactTerminated:
                    ContactTerminated((ContactTerminated)co);
                    break;
                case EventClassNames.VoiceDisconnected:
                    VoiceDisconnected((VoiceDisconnected)co);
                    break;
                case EventClassNames.Dequeue:
                    Dequeue((Dequeue)co);
                    break;
                case EventClassNames.EMailContactOffered:
                    EMailContactOffered((EMailContactOffered)co);
                    break;
                case EventClassNames.EndConsult:
                    EndConsult((EndConsult)co);
                    break;
                case EventClassNames.EndIVR:
                    EndIVR((EndIVR)co);
                    break;
                case EventClassNames.DialingFinished:
                    DialingFinished((DialingFinished)co);
                    break;
                case EventClassNames.Enqueue:
                    Enqueue((Enqueue)co);
                    break;
                case EventClassNames.IVRInfo:
                    IVRInfo((IVRInfo)co);
                    break;
                case EventClassNames.ActivityIsClosed:
                    ActivityIsClosed((ActivityIsClosed)co);
                    break;
                case EventClassNames.Overflow:
                    Overflow((Overflow)co);
                    break;
                case EventClassNames.PhoneContactAccepted:
                    PhoneContactAccepted((PhoneContactAccepted)co);
                    break;
                case EventClassNames.PhoneContactOffered:
                    PhoneContactOffered((PhoneContactOffered)co);
                    break;
                case EventClassNames.QueuePositionChanged:
                    QueuePositionChanged((QueuePositionChanged)co);
                    break;
                case EventClassNames.SendAutoAnswer:
                    SendAutoAnswer((SendAutoAnswer)co);
                    break;
                case EventClassNames.SendAutoReceive:
                    SendAutoReceive((SendAutoReceive)co);
                    break;
                case EventClassNames.SetLanguage:
                    SetLanguage((SetLanguage)co);
                    break;
                case EventClassNames.StartIVR:
                    StartIVR((StartIVR)co);
                    break;
                case EventClassNames.StartPhoneConsult:
                    StartPhoneConsult((StartPhoneConsult)co);
                    break;
                case EventClassNames.SetCustomerId:
                    SetCustomerId((SetCustomerId)co);
                    break;
                case EventClassNames.SetScreenRecording:
                    SetScreenRecording((SetScreenRecording)co);
                    break;
                case EventClassNames.SetContactListId:
                    SetContactListId((SetContactListId)co);
                    break;
                case EventClassNames.ContactInitiated:
                    ContactInitiated((ContactInitiated)co);
                    break;
                case EventClassNames.VoiceConference:
                    VoiceConference((VoiceConference)co);
                    break;
                case EventClassNames.StateMachineSetValues:
                    // Saves with m_CurrentEventId, which this event did not change: after event
                    // 42, a StateMachineSetValues event saves with 42.
                    SaveStateMachine(m_CurrentEventId);
                    break;
                case EventClassNames.StateMachineSendValuesToDispatcher:
                    SendPeakValuesToDispatcher();
                    break;
                case EventClassNames.StateMachineReset:
                    StateMachineReset((StateMachineReset)co);
                    break;
                case EventClassNames.StateMachineSendDispatcher:
                    SendDispatcherMethodCallback((StateMachineSendDispatcher)co);
                    break;
                case EventClassNames.StateMachineDispatchSupValues:
                    StateMachineDispatchSupValues();
                    break;
                case EventClassNames.AgentTeamChange:
                    AgentTeamChange((AgentTeamChange)co);
                    break;
                case EventClassNames.tempConsultEnd:
                    tempConsultEnd((tempConsultEnd)co);
                    break;
                case EventClassNames.tempConsultNew:
                    tempConsultNew((tempConsultNew)co);
                    break;
                case EventClassNames.Reconnect:
                    Reconnect((Reconnect)co);
                    break;
                case EventClassNames.tempForwardRequest:
                    tempForwardRequest((tempForwardRequest)co);
                    break;
                case EventClassNames.tempForwardResult:
                    tempForwardResult((tempForwardResult)co);
                    break;
                case EventClassNames.tempConsultProgress:
                    tempConsultProgress((tempConsultProgress)co);
                    break;
                case EventClassNames.ContactRelationship:
                    ContactRelationship((ContactRelationship)co);
                    break;
                case EventClassNames.AgentSetWaitingCodeId:
                    AgentSetWaitingCodeId((AgentSetWaitingCodeId)co);
                    break;
                case EventClassNames.EventserverStateChange:
                    EventserverStateChange((EventserverStateChange)co);
                    break;
                case EventClassNames.ChatMessage:
                    ChatMessage((ChatMessage)co);
                    break;
                case EventClassNames.SetUui:
                    SetUui((SetUui)co);
                    break;
                case EventClassNames.LogEvent:
                    LogEvent((LogEvent)co);
                    break;
                case EventClassNames.RecordingEvent:
                    RecordingEvent((RecordingEvent)co);
                    break;
                case EventClassNames.TranscriptionStartedEvent:
                    TranscriptionStartedEvent((TranscriptionStartedEvent)co);
                    break;
                case EventClassNames.TranscriptionFailedEvent:
                    TranscriptionFailedEvent((TranscriptionFailedEvent)co);
                    break;
                case EventClassNames.TranscriptionCompletedEvent:
                    TranscriptionCompletedEvent((TranscriptionCompletedEvent)co);
                    break;
                case EventClassNames.ContactExtraData:
                    ContactExtraData((ContactExtraData)co);
                    break;
                case EventClassNames.DialerAction:
                    DialerAction((DialerAction)co);
                    break;
                case EventClassNames.AnswerMachineDetectionStart:
                    AnswerMachineDetectionStart((AnswerMachineDetectionStart)co);
                    break;
                case EventClassNames.AnswerMachineInfo:
                    AnswerMachineInfo((AnswerMachineInfo)co);
                    break;
                case EventClassNames.MonitorEnd:
                    MonitorEnd((MonitorEnd)co);
                    break;
                case EventClassNames.MonitorStart:
                    MonitorStart((MonitorStart)co);
                    break;
                case EventClassNames.MonitorWarning:
                    MonitorWarning((MonitorWarning)co);
                    break;
                case EventClassNames.VoiceListeningStart:
                    VoiceListeningStart((VoiceListeningStart)co);
                    break;
                case EventClassNames.VoiceListeningStop:
                    VoiceListeningStop((VoiceListeningStop)co);
                    break;
                case EventClassNames.AddRecordingRequest:
                    AddRecordingRequest((AddRecordingRequest)co);
                    break;
                case EventClassNames.RemoveRecordingRequest:
                    RemoveRecordingRequest((RemoveRecordingRequest)co);
                    break;
                case EventClassNames.ViewScreenStart:
                    ViewScreenStart((ViewScreenStart)co);
                    break;
                case EventClassNames.ViewScreenStop:
                    ViewScreenStop((ViewScreenStop)co);
                    break;
                case EventClassNames.PhoneContactReconnect:
                    PhoneContactReconnect((PhoneContactReconnect)co);
                    break;
                case EventClassNames.RecordingStart:
                    RecordingStart((RecordingStart)co);
                    break;
                case EventClassNames.RecordingStop:
                    RecordingStop((RecordingStop)co);
                    break;
                case EventClassNames.SetRecordingResourceId:
                    SetRecordingResourceId((SetRecordingResourceId)co);
                    break;
                case EventClassNames.SetRecordingForbidden:
                    SetRecordingForbidden((SetRecordingForbidden)co);
                    break;
                // By this point the event ids have already advanced and Cleaning has already run,
                // so an unhandled event still moves m_CurrentEventId even though it only produces
                // message 11000 at INFO.
                default:
                    MonitoringLog(string.Format(m_MessageList.Message(11000), et.ToString()), MonitoringLevel.INFO);
                    break;
            }
        }

        /// <summary>
        /// Counts the contact's agent entries whose role is anything but MONITORING. For example,
        /// three entries with one monitoring agent give 2, and an empty agent list gives 0.
        /// </summary>
        protected int ContactWorkingAgentCount(ContactDescription contact)
        {
            int result = 0;
            foreach (ContactAgentActionList item in contact.CurrentAgentList.Values)
            {
                if (item.Role != AgentContactRole.MONITORING)
                {
                    result++;
                }
            }

            return result;
        }

        /// <summary>
        /// Calls CheckAgentMediaStates first so that an override can refresh per-media availability
        /// before ContactTypeState is read below; the base version does nothing.
        /// </summary>
        protected virtual AgentStates CheckAgentState(AgentDescription agent)
        {
            CheckAgentMediaStates(agent);
            bool isTalking = false;
            bool isWaiting = false;
            bool isProcessing = false;
            bool hasPreview = false;
            bool isUnreachable = false;
            if (agent.CurrentContacts.Count > 0)
            {
                foreach (ContactDescription contact in agent.CurrentContacts.Values)
                {
                    // Each contact can set several flags, and the flags are combined across all of
                    // the agent's contacts before any state is chosen.
                    ContactAgentActionList agentActions;
                    // Any PREVIEW contact in the agent's list sets hasPreview, even when the agent
                    // has no entry in that contact's agent list.
                    if (contact.Parameters.DialingMode == OutboundMode.PREVIEW)
                    {
                        // Any PREVIEW contact in the agent's list sets hasPreview, even when the
                        // agent has no entry in that contact's agent list.
                        hasPreview = true;
                    }

                    if (contact.CurrentAgentList.TryGetValue(agent.Parameters.AgentId, out agentActions))
                    {
                        if (agentActions.Current.Value == AgentContactAction.AGENT_CONNECTED || agentActions.Current.Value == AgentContactAction.AGENT_DIALING)
                        {
                            isTalking = true;
                        }

                        if (agentActions.Current.Value == AgentContactAction.VOICE_WHILE_PROCESSING || agentActions.Current.Value == AgentContactAction.READY)
                        {
                            isWaiting = true;
                        }

                        if (agentActions.Current.Value == AgentContactAction.DISCONNECTED || agentActions.Current.Value == AgentContactAction.PROCESSING)
                        {
                            isProcessing = true;
                        }

                        if (agentActions.Current.Value == AgentContactAction.UNREACHABLE)
                        {
                            isUnreachable = true;
                        }
                    }
                }

                // The flags are checked in a fixed priority: processing, then talking, then
                // preview dialing, then waiting. For example, one DISCONNECTED contact and one
                // AGENT_CONNECTED contact give PROCESSING, not TALKING.
                if (isProcessing)
                {
                    return AgentStates.PROCESSING;
                }

                if (isTalking)
                {
                    return AgentStates.TALKING;
                }

                if (hasPreview)
                {
                    return AgentStates.DIALING;
                }

                // With AgentSplitWaitingVoiceState on, a waiting agent becomes WAITINGVOICE only
                // when voice is available; every other waiting case gives WAITING.
                if (isWaiting)
                {
                    if (m_Config.AgentSplitWaitingVoiceState)
                    {
                        if (agent.ContactTypeState[MediaType.VOICE].Available)
                        {
                            return AgentStates.WAITINGVOICE;
                        }

                        return AgentStates.WAITING;
                    }

                    return AgentStates.WAITING;
                }

                // Contacts that set no flag at all, for example when the agent has no entry in any
                // of its contacts' agent lists, still give PROCESSING. Control reaches the role
                // and availability checks with contacts present only when some contact marked the
                // agent UNREACHABLE and no higher flag was set.
                if (!isUnreachable)
                {
                    return AgentStates.PROCESSING;
                }
            }

            // (roles | VOICE) != roles holds exactly when the VOICE bit is absent. The first
            // matching role among EMAIL, CHAT, FAX and SOCIALNETWORK then wins, so EMAIL|CHAT
            // gives NOCONTACTEMAIL; with none of them set, control falls through to the
            // availability checks.
            if ((agent.Parameters.UserRoles | UserRoles.VOICE) != agent.Parameters.UserRoles)
            {
                if ((agent.Parameters.UserRoles | UserRoles.EMAIL) == agent.Parameters.UserRoles)
                {
                    return AgentStates.NOCONTACTEMAIL;
                }

                if ((agent.Parameters.UserRoles | UserRoles.CHAT) == agent.Parameters.UserRoles)
                {
                    return AgentStates.NOCONTACTCHAT;
                }

                if ((agent.Parameters.UserRoles | UserRoles.FAX) == agent.Parameters.UserRoles)
                {
                    return AgentStates.NOCONTACTFAX;
                }

                if ((agent.Parameters.UserRoles | UserRoles.SOCIALNETWORK) == agent.Parameters.UserRoles)
                {
                    return AgentStates.NOCONTACTSOCIAL;
                }
            }

            // With the split option on, voice availability sets only isVoiceAvailable, so
            // WAITINGVOICE wins even when email or social network is also available. With the
            // option off, voice counts like email and social network toward WAITING, and an agent
            // with none of the three available is READY.
            bool isAvailable = false;
            bool isVoiceAvailable = false;
            if (m_Config.AgentSplitWaitingVoiceState)
            {
                if (agent.ContactTypeState[MediaType.VOICE].Available)
                {
                    isVoiceAvailable = true;
                }
            }
            else if (agent.ContactTypeState[MediaType.VOICE].Available)
            {
                isAvailable = true;
            }

            if (agent.ContactTypeState[MediaType.EMAIL].Available)
            {
                isAvailable = true;
            }

            if (agent.ContactTypeState[MediaType.SOCIALNETWORK].Available)
            {
                isAvailable = true;
            }

            if (isVoiceAvailable)
            {
                return AgentStates.WAITINGVOICE;
            }

            if (isAvailable)
            {
                return AgentStates.WAITING;
            }

            return AgentStates.READY;
        }

        protected virtual void CheckAgentMediaStates(AgentDescription agent)
        {
        }

        /// <summary>
        /// Returns true only when it clears the pause fields, which happens when the agent leaves
        /// READY while a pause id is set. For example, previous READY, current TALKING and pause id
        /// "3" clear both fields and return true; every other combination changes nothing and
        /// returns false.
        /// </summary>
        protected virtual bool AgentStateChanged(AgentDescription agt)
        {
            if (agt.AgentStateList.Previous.Value == AgentStates.READY && agt.AgentStateList.Current.Value != AgentStates.READY && !string.IsNullOrEmpty(agt.Parameters.CurrentPauseId))
            {
                agt.Parameters.CurrentPauseId = "";
                agt.Parameters.CurrentPauseDescription = "";
                return true;
            }

            return false;
        }

        /// <summary>
        /// Available media are ORed together, so voice plus email gives VOICE|EMAIL. AUTREMEDIA is
        /// used only when none of the three media is available, and it is then the only flag set.
        /// </summary>
        protected virtual AgentWaitingAction CheckAgentWaitingState(AgentDescription agent)
        {
            AgentWaitingAction agentWaitingAction = AgentWaitingAction.NONE;
            if (agent.ContactTypeState[MediaType.VOICE].Available)
            {
                agentWaitingAction |= AgentWaitingAction.VOICE;
            }

            if (agent.ContactTypeState[MediaType.SOCIALNETWORK].Available)
            {
                agentWaitingAction |= AgentWaitingAction.SOCIALNETWORK;
            }

            if (agent.ContactTypeState[MediaType.EMAIL].Available)
            {
                agentWaitingAction |= AgentWaitingAction.EMAIL;
            }

            if (agentWaitingAction == AgentWaitingAction.NONE)
            {
                agentWaitingAction = AgentWaitingAction.AUTREMEDIA;
            }

            return agentWaitingAction;
        }

        protected virtual void AgentWaitingStateChanged(AgentDescription agt)
        {
        }

        /// <summary>
        /// First records a change to AUTREMEDIA at the event's time; the loop runs afterwards so
        /// that any entry this call records is covered by the marking below.
        /// </summary>
        protected virtual void AgentWaitingSaveAll(AgentDescription agt, Events info)
        {
            agt.AgentWaitingChange(AgentWaitingAction.AUTREMEDIA, info.UTCDateTime, info.TimezoneOffset);
            // Walks from the newest entry backward and marks entries until it meets the first one
            // that is already allowed. A history of [allowed, not, not] gets its last two entries
            // marked, and the loop stops at index 0; an empty history runs no iterations.
            for (int num = agt.AgentWaitingList.History.Count - 1; num >= 0; num--)
            {
                if (agt.AgentWaitingList.History[num].SaveAllowed)
                {
                    break;
                }

                agt.AgentWaitingList.History[num].SaveAllowed = true;
            }

            // The hook runs before the history is replaced so that it sees the newly marked
            // entries; afterwards the agent starts over with a fresh ListAgentWaiting.
            AgentWaitingStateChanged(agt);
            agt.AgentWaitingList = new ListAgentWaiting();
        }

        protected virtual void DeleteAgent(string agentId)
        {
        }

        protected virtual void CheckAgentGlobalState(string agtId, AgentContactAction action, DateTime date, TimeSpan timezone)
        {
        }

        /// <summary>
        /// A null or empty id does nothing. Otherwise the method builds a login and then a ready
        /// event and calls the handlers directly, not through ProcessEvent, so no trace log is
        /// written, Cleaning does not run and m_CurrentEventId stays unchanged.
        /// </summary>
        protected virtual void AutoLoginAgent(string agentId, string serverId, string siteId, TimeSpan timezoneOffset, DateTime utcDateTime, MediaType media)
        {
            if (string.IsNullOrEmpty(agentId))
            {
                return;
            }

            MonitoringLog(string.Format(A.YN.A(696), agentId), MonitoringLevel.INFO);
            AgentLogin agentLogin = new AgentLogin();
            agentLogin.AgentId = agentId;
            // Both built events carry EventId 0 and take their server, site, time and offset from
            // the arguments.
            agentLogin.EventId = 0L;
            agentLogin.ServerId = serverId;
            agentLogin.SiteId = siteId;
            agentLogin.TimezoneOffset = timezoneOffset;
            agentLogin.UTCDateTime = utcDateTime;
            // The built login always declares only the VOICE role with an empty extension and IP
            // address, whatever media is passed; only the ready event carries the given media.
            agentLogin.UserRoles = UserRoles.VOICE;
            agentLogin.Extension = "";
            agentLogin.IpAddress = "";
            AgentLogin(agentLogin);
            AgentReady agentReady = new AgentReady();
            agentReady.AgentId = agentId;
            agentReady.EventId = 0L;
            agentReady.ServerId = serverId;
            agentReady.SiteId = siteId;
            agentReady.TimezoneOffset = timezoneOffset;
            agentReady.UTCDateTime = utcDateTime;
            agentReady.Media = media;
            AgentReady(agentReady);
        }

        protected virtual void CalculateRealTimeTeamAgentInfo(AgentDescription agent)
        {
        }

        protected virtual void UpdateTeam_AgentInfo(AgentDescription item, string[] oldTeams)
        {
        }

        protected virtual void RemoveRealTimeTeamAgentInfo(AgentDescription item)
        {
        }

        /// <summary>
        /// Each concrete state machine must supply these members: reactions to contact action and
        /// agent state changes, reset handling, and the key, value and event id accessors.
        /// </summary>
        protected abstract void AgentContactActionChanged(ContactDescription contact, string agtId);

        protected abstract void AgentEventChanged(AgentDescription agt, AgentStates agtState);

        internal abstract void StateMachineReset(StateMachineReset reset);

        internal abstract string[] GetStateKeys();

        internal abstract object GetStateValue(string key);

        internal abstract void SetStateValue(object value);

        internal abstract long GetStateEventId();

        public abstract void SaveCurrentProgress(object value);
    }
}
