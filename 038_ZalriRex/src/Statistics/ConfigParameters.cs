/*
 * Holds the statistics settings as a mutable set of properties, each backed by a private field
 * that carries its default. Callers assign values after construction, and nothing here loads,
 * validates or persists them. Only the StateMachineFolder setter has a side effect: it rebuilds
 * File_Path from the working directory, so the order in which these two are assigned matters. The
 * constructor seeds PriorityContactStateList with eleven ContactState values in a fixed order.
 */
using ZalriRex.Data;
using System;
using System.Collections.Generic;
using System.IO;

namespace ZalriRex.Statistics
{
    public class ConfigParameters
    {
        /// <summary>
        /// Picks how much of a pause or waiting state is shown. The two fields of this type have no
        /// initializer, so both start at StateOnly, the first member and the enum's zero value.
        /// </summary>
        public enum StateInfoDisplay
        {
            StateOnly,
            InfoOnly,
            All,
        }


        /// <summary>
        /// This default name reaches File_Path only when the StateMachineFolder setter runs,
        /// because _File_Path below is initialized without it.
        /// </summary>
        private string _StateMachineFolder = "StateMachine";

        /// <summary>
        /// Captured once, when the object is built, from the process working directory, with no
        /// trailing separator, unlike the value the StateMachineFolder setter produces.
        /// </summary>
        private String _File_Path = Directory.GetCurrentDirectory();
        /// <summary>
        /// Both extension defaults include the leading dot.
        /// </summary>
        private String _File_Extention = ".txt";
        private String _File_ExtentionBackup = ".bak";

        /// <summary>
        /// The logout cleanup and contact history options all default to false.
        /// </summary>
        private bool _OnLogOutDeleteAgent = false;
        private bool _OnLogOutDeleteAgentHistory = false;
        private bool _ContactKeepHistory = false;
        /// <summary>
        /// Stored and returned as an opaque string; nothing in this class parses it or ties it to
        /// ContactKeepHistory.
        /// </summary>
        private string _ContactKeepHistoryParameters = "work<#<";

        private bool _SaveStateMachine = true;
        private bool _AutoLoginAgent = true;
        
        private bool _SendPeakValues = true;

        /// <summary>
        /// The five-argument TimeSpan constructor takes days, hours, minutes, seconds and
        /// milliseconds, so 2000 ms gives a two-second delay; MinQueueDuration below gets the same
        /// two seconds.
        /// </summary>
        private TimeSpan _Global_LoginEventDelay = new TimeSpan(0, 0, 0, 0, 2000);

        private TimeSpan _MinQueueDuration = new TimeSpan(0, 0, 0, 0, 2000 );

        /// <summary>
        /// The three-argument constructor means hours, minutes and seconds, so this timeout is ten
        /// minutes.
        /// </summary>
        private TimeSpan _SystemProcessingTimeOut = new TimeSpan(0, 10, 0);

        private StateInfoDisplay _DisplayPauseState;
        private StateInfoDisplay _DisplayWaitingState;

        /// <summary>
        /// The two qualification flags are independent fields, so OnlyLastOne keeps its value even
        /// when SaveQualificationInTopic is false.
        /// </summary>
        private bool _SaveQualificationInTopic = true;
        private bool _SaveQualificationInTopicOnlyLastOne = true;

        /// <summary>
        /// UseMemoAsTopic starts off while OverwriteMemoWhenEmpty starts on; setting one never
        /// changes the other.
        /// </summary>
        private bool _UseMemoAsTopic = false;
        private bool _OverwriteMemoWhenEmpty = true;
        private bool _SaveIvrInfo = false;





        private bool _WriteLogEvents = true;               
        /// <summary>
        /// Both batch sizes default to ten; no setter here rejects zero or negative values.
        /// </summary>
        private int _DispatchPubItemsAtOnes = 10;
        private int _Processing_ItemsAtOnes = 10;
        /// <summary>
        /// Hours, minutes, seconds: a one-second trigger.
        /// </summary>
        private TimeSpan _ProcessingIdelTrigger = new TimeSpan(0, 0, 1);
        private bool _AutoStopQueueIvrAfterAgentProcessing = false;
        private bool _DispatchPubInParts = true;
        private bool _DebugLevelDetail = false;
        private bool _Processing_UseVoiceReconnectForSetup = true;


        /// <summary>
        /// Field initializers, including the empty list declared further down, run before this body
        /// wherever they appear in the class, so the list is already non-null when entries are
        /// added.
        /// </summary>
        public ConfigParameters()
        {



            // Entries are appended, so List insertion order is the only order kept: stateAlerting
            // is at index 0 and stateIdleOnline at index 10. The blank lines group the states
            // visually only.
            _PriorityContactStateList.Add(ContactState.stateAlerting);
            _PriorityContactStateList.Add(ContactState.statePassiveCallInit);
            _PriorityContactStateList.Add(ContactState.stateWrapUp);
            _PriorityContactStateList.Add(ContactState.stateManagementDone);

            _PriorityContactStateList.Add(ContactState.statePreview);
            _PriorityContactStateList.Add(ContactState.stateAlertPreview);
            _PriorityContactStateList.Add(ContactState.stateTalking);

            _PriorityContactStateList.Add(ContactState.stateManagement);
            _PriorityContactStateList.Add(ContactState.stateManagementPending);
            _PriorityContactStateList.Add(ContactState.stateProcessing);

            _PriorityContactStateList.Add(ContactState.stateIdleOnline);
        }




        public bool DispatchPubInParts { get => _DispatchPubInParts; set => _DispatchPubInParts = value; }
        public int DispatchPubItemsAtOnes { get => _DispatchPubItemsAtOnes; set => _DispatchPubItemsAtOnes = value; }
                
        public bool Processing_UseVoiceReconnectForSetup { get => _Processing_UseVoiceReconnectForSetup; set => _Processing_UseVoiceReconnectForSetup = value; }

        /// <summary>
        /// These text defaults are stored verbatim; nothing in this class matches or splits them.
        /// </summary>
        string _IvrInfoPositive = "Aftersamtale;Ja";
        public string IvrInfoPositive { get => _IvrInfoPositive; set => _IvrInfoPositive = value; }

        String _IvrInfoStart = "IVR_Ringer_tilbage_start";
        public string IvrInfoStart { get => _IvrInfoStart; set => _IvrInfoStart = value; }

        String _IvrInfoEnd = "IVR_Ringer_tilbage_slut";
        public string IvrInfoEnd { get => _IvrInfoEnd; set => _IvrInfoEnd = value; }

        //DispatchSupValue
        TimeSpan _DispatchSupValue = new TimeSpan(0, 0, 1);
        /// <summary>
        /// One second, from the hours, minutes, seconds constructor.
        /// </summary>
        public TimeSpan DispatchSupValue { get => _DispatchSupValue; set => _DispatchSupValue = value; }


        //PriorityContactStateList
        List<ContactState> _PriorityContactStateList = new List<ContactState>();
        /// <summary>
        /// The getter returns the live list, so a caller that adds or removes items changes what
        /// every other reader sees. The setter replaces the whole list with whatever it is given,
        /// without a null check.
        /// </summary>
        public List<ContactState> PriorityContactStateList { get => _PriorityContactStateList; set => _PriorityContactStateList = value; }

        public bool InsertInToAgentStat { get => _InsertInToAgentStat; set => _InsertInToAgentStat = value; }
        public bool InsertInToAgentStates { get => _InsertInToAgentStates; set => _InsertInToAgentStates = value; }
        public bool InsertInToAgentActions { get => _InsertInToAgentActions; set => _InsertInToAgentActions = value; }


        /// <summary>
        /// These three flags default to true. Declaring them after the properties that use them is
        /// legal in C#.
        /// </summary>
        bool _InsertInToAgentStat = true;
        bool _InsertInToAgentStates = true;
        bool _InsertInToAgentActions = true;

    
        //SaveQualificationInTopic
        public bool SaveQualificationInTopic { get => _SaveQualificationInTopic; set => _SaveQualificationInTopic = value; }

        //SaveQualificationInTopicOnlyLastOne
        public bool SaveQualificationInTopicOnlyLastOne { get => _SaveQualificationInTopicOnlyLastOne; set => _SaveQualificationInTopicOnlyLastOne = value; }


        public bool SaveIvrInfo { get => _SaveIvrInfo; set => _SaveIvrInfo = value; }
        public bool AutoStopQueueIvrAfterAgentProcessing { get => _AutoStopQueueIvrAfterAgentProcessing; set => _AutoStopQueueIvrAfterAgentProcessing = value; }
        public bool DebugActive { get => _DebugActive; set => _DebugActive = value; }

        /// <summary>
        /// DebugActive starts on, while DebugLevelDetail starts off.
        /// </summary>
        bool _DebugActive = true;

        /// <summary>
        /// A plain field accessor. The StateMachineFolder setter also writes this field, so when
        /// both are assigned, the later assignment wins.
        /// </summary>
        public String File_Path
        {
            get { return _File_Path; }
            set { _File_Path = value; }
        }
        public String File_Extention
        {
            get { return _File_Extention; }
            set { _File_Extention = value; }
        }
        public String File_ExtentionBackup
        {
            get { return _File_ExtentionBackup; }
            set { _File_ExtentionBackup = value; }
        }
        public bool OnLogOutDeleteAgent
        {
            get { return _OnLogOutDeleteAgent; }
            set { _OnLogOutDeleteAgent = value; }
        }
        public bool OnLogOutDeleteAgentHistory
        {
            get { return _OnLogOutDeleteAgentHistory; }
            set { _OnLogOutDeleteAgentHistory = value; }
        }
        public string ContactKeepHistoryParameters
        {
            get { return _ContactKeepHistoryParameters; }
            set { _ContactKeepHistoryParameters = value; }
        }
        public bool ContactKeepHistory
        {
            get { return _ContactKeepHistory; }
            set { _ContactKeepHistory = value; }
        }
        public bool SaveStateMachine
        {
            get { return _SaveStateMachine; }
            set { _SaveStateMachine = value; }
        }
        /// <summary>
        /// Relative path to the state machine files
        /// </summary>
        public string StateMachineFolder
        {
            get { return _StateMachineFolder; }
            set
            {
                //Make relative paths for the state machine files
                _StateMachineFolder = value;
                // The working directory is read at assignment time, not at construction, and a
                // separator is appended. For example, folder StateMachine under working directory
                // /app gives /app/StateMachine/. Path.Combine returns a rooted value unchanged, so
                // an absolute folder replaces the working directory instead of nesting under it,
                // and a null value makes Path.Combine throw.
                _File_Path = Path.Combine(Directory.GetCurrentDirectory(), _StateMachineFolder) + Path.DirectorySeparatorChar;
            }
        }
        public bool AutoLoginAgent
        {
            get { return _AutoLoginAgent; }
            set { _AutoLoginAgent = value; }
        }
        public bool SendPeakValues
        {
            get { return _SendPeakValues; }
            set { _SendPeakValues = value; }
        }
        public TimeSpan Global_LoginEventDelay
        {
            get { return _Global_LoginEventDelay; }
            set { _Global_LoginEventDelay = value; }
        }
        public TimeSpan MinQueueDuration
        {
            get { return _MinQueueDuration; }
            set { _MinQueueDuration = value; }
        }
        public TimeSpan SystemProcessingTimeOut
        {
            get { return _SystemProcessingTimeOut; }
            set { _SystemProcessingTimeOut = value; }
        }
        public StateInfoDisplay DisplayPauseState
        {
            get { return _DisplayPauseState; }
            set { _DisplayPauseState = value; }
        }
        public StateInfoDisplay DisplayWaitingState
        {
            get { return _DisplayWaitingState; }
            set { _DisplayWaitingState = value; }
        }

        public bool DebugLevelDetail { get => _DebugLevelDetail; set => _DebugLevelDetail = value; }

        public bool UseMemoAsTopic { get => _UseMemoAsTopic; set => _UseMemoAsTopic = value; }
        public bool OverwriteMemoWhenEmpty { get => _OverwriteMemoWhenEmpty; set => _OverwriteMemoWhenEmpty = value; }


        public bool WriteLogEvents { get => _WriteLogEvents; set => _WriteLogEvents = value; }
        


        //What shall be calculate from contact


        public bool CalculateIvrTimeUseContact { get => _CalculateIvrTimeUseContact; set => _CalculateIvrTimeUseContact = value; }
        /// <summary>
        /// Of the six contact-based calculation flags, only the IVR and queue ones default to true.
        /// </summary>
        public bool CalculateQueueTimeUseContact { get => _CalculateQueueTimeUseContact; set => _CalculateQueueTimeUseContact = value; }
        public bool CalculateOnlineTimeUseContact { get => _CalculateOnlineTimeUseContact; set => _CalculateOnlineTimeUseContact = value; }
        public bool CalculateWrapUpTimeUseContact { get => _CalculateWrapUpTimeUseContact; set => _CalculateWrapUpTimeUseContact = value; }
        public bool CalculatePreviewTimeUseContact { get => _CalculatePreviewTimeUseContact; set => _CalculatePreviewTimeUseContact = value; }
        public bool CalculateOnHoldTimeUseContact { get => _CalculateOnHoldTimeUseContact; set => _CalculateOnHoldTimeUseContact = value; }

        bool _CalculateIvrTimeUseContact = true;            //Ivr
        bool _CalculateQueueTimeUseContact = true;          //queue
        bool _CalculateOnlineTimeUseContact = false;        //IdleFree + talk
        bool _CalculateWrapUpTimeUseContact = false;        //WrapUp + mgmtDone
        bool _CalculatePreviewTimeUseContact = false;       //Preview                        
        bool _CalculateOnHoldTimeUseContact = false;        //OnHold

        /// <summary>
        /// Defaults to false, from the field declared below it.
        /// </summary>
        public bool AgentSplitWaitingVoiceState { get => _AgentSplitWaitingVoiceState; set => _AgentSplitWaitingVoiceState = value; }

        //Agent and queue data
        bool _AgentSplitWaitingVoiceState = false;          //Split Idle/Contact VoiceIdle





    }
}
