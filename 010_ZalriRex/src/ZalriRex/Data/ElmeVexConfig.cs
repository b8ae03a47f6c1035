/*
 * Loads the event-database, secondary event-server, debug and supervision settings from one XML
 * configuration file and exposes them as properties. GetConfig parses the file with XmlDocument
 * and looks up each setting by XPath. It first sets a built-in default and keeps it whenever a
 * node or its value attribute is missing or will not convert. The primary and numbered secondary
 * event-server values are combined into ConnectionInfo objects once their parts are read. Reads
 * are traced through MonitoringLog, which writes to the Monitoring object fetched lazily from the
 * AppDomain. Both constructors run InitializeComponent first, so the priority contact-state list
 * holds its eleven defaults before any load, and GetConfig can be called again to reload the
 * fields in place.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;
using ZalriRex.Shared;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.ApplicationServer.Configuration;
using System.Security.Cryptography;
using ZalriRex.Data;

namespace ZalriRex.Data
{
    /// <summary>
    /// Holds one snapshot of the settings. Most properties are plain field accessors. The Debug_
    /// level and area flags are gated by Debug_Global. The connection-info and state-machine-reset
    /// values are read-only and are filled only by GetConfig.
    /// </summary>
    public class ElmeVexConfig : ConfigBase
    {
        #region Private Variables

        // Application configuration file
        string sAppConfigFile;
        // Domain Names List
        HttpDomainSettings sDomainSettings = null;
        // Application Id
        string sAppId;

        // Miscellaneous
        bool mDC = true;
        // The trace category of the settings read while DebugActive is set.
        internal const string CfgLog = "AppServerCore.CrEvs.Config";
        MessageList mMessageList;
        /// <summary>
        /// Cached by the Monitoring getter after the first successful lookup, so the AppDomain slot
        /// and the reflection fallback are consulted only while this is null.
        /// </summary>
        IMonitoring mMonitor = null;

        /// <summary>
        /// GetConfig reads it in milliseconds through ReadTimeSpanValue, so 2000 in the file means
        /// two seconds; it defaults to 5 seconds.
        /// </summary>
        TimeSpan mConfigCheckInterval;       // How often the configuration is checked for changes

        // Events Database parameters
        string mDatabaseDBType;   // DBEventsODBC, DBEventsMSSQL
        /// <summary>
        /// Defaults to 100 when the CrEventDB_MaxPerTransaction key is absent or not an integer.
        /// Any integer is accepted as read, including zero or negatives.
        /// </summary>
        int mMaxEventsPerTransaction;

        // SQLServer details
        // Current SQL Server
        DBConnectionProperties mConnectionProperties = null;

        // ConnectionInfo Object
        ConnectionInfo mPriConnectionInfo = null;

        // Is this Instance multiple Table or Single Table
        bool mIsMultiTable = false;

        // Update the EventsDatabase with events
        bool mDatabaseEventsServerUpdate;
        /// <summary>
        /// Integer from CrEventServer_DatabaseTimeout, default 3600, passed unchanged into the
        /// primary ConnectionInfo; each secondary server reads its own value with the same default.
        /// </summary>
        int mDatabaseEventsServerTimeout;

        // Secondary Event Server connection details
        List<ConnectionInfo> mSecEventServerConnectionInfo = null;

        // Statemachine parameters
        string mStateMachineFolder;

        // Supervision parameters
        bool mSupervisionQueueActive;
        /// <summary>
        /// Defaults to 1 second; the XML value is milliseconds, so 250 gives a quarter of a second.
        /// </summary>
        TimeSpan mSupervisionAgentStateMinDuration; // Minimum Duration of an Agent State in the Agent Dashboard
        bool mSupervisionAgentAutoLogin;
        bool mContactKeepHistory;
        string mContactKeepHistoryParameters;
        /// <summary>
        /// Defaults to 1 second, read in milliseconds like the agent minimum duration above.
        /// </summary>
        TimeSpan mSupervisionContactStateMinDuration;
        /// <summary>
        /// Defaults to 1 second, read in milliseconds.
        /// </summary>
        TimeSpan mSupervisionDispatchStartDelay;
        bool mSupervisionDispatchItems;         // Dispatch Items on Running event (standard = true)

        /// <summary>
        /// Read first from DispatchInterval/TimeSpan and, while that yields exactly 1 second, from
        /// the DispatchInterval node itself; both forms are milliseconds.
        /// </summary>
        TimeSpan mSupervisionDispatchInterval;
        /// <summary>
        /// Only the DispatchProductionInterval/TimeSpan child is read, in milliseconds, with a
        /// 60-second default.
        /// </summary>
        TimeSpan mSupervisionDispatchProductionInterval;
        /// <summary>
        /// Exposed as Supervision_DispatchProductionValueNotActiveAgents and read from the node of
        /// that name; default true.
        /// </summary>
        bool mSupervisionDispatchProductionValueIsAgentFree;
        /// <summary>
        /// Comes either from a whole-seconds DispatchPeakValueInterval value or from its TimeSpan
        /// child in milliseconds; the default is 300 seconds either way.
        /// </summary>
        TimeSpan mSupervisionDispatchPeakValueInterval;
        bool mSupervisionDispatchPeakValue;
        /// <summary>
        /// Read in whole seconds, unlike the settings that go through ReadTimeSpanValue; defaults
        /// to 10 minutes.
        /// </summary>
        TimeSpan mSystemProcessingTimeOut;

        /// <summary>
        /// This and mSupWaitingStateInfo both default to 1 when their nodes are missing or not
        /// integers.
        /// </summary>
        int mSupPauseStateInfo;
        int mSupWaitingStateInfo;
        /// <summary>
        /// Defaults to 1000 when the node is missing or not an integer.
        /// </summary>
        int mSupervisionNotInQueueTime;
        /// <summary>
        /// Both logout flags default to false when their nodes are missing or unparsable.
        /// </summary>
        bool mSupervisionOnLogOutDeleteAgent;
        bool mSupervisionOnLogOutDeleteAgentHistory;
        /// <summary>
        /// Defaults to true.
        /// </summary>
        bool mSupervisionSaveStateMachine;
        /// <summary>
        /// Defaults to 2000 when the node is missing or not an integer.
        /// </summary>
        int mSupervision_LoginEventDelay;
        /// <summary>
        /// Raw text of the StateMachineReset setting, kept as read; m_StateMachineResetActive and
        /// m_StateMachineResetTime hold what GetConfig derives from it. The default text is 0215.
        /// </summary>
        string mSupervisionStateMachineReset;

        /// <summary>
        /// Priority order of contact states. InitializeComponent fills eleven defaults, and
        /// GetConfig replaces the whole list only when all eleven configured entries parse.
        /// </summary>
        List<ContactState> mContactStateList = new List<ContactState>();

        /// <summary>
        /// Defaults to false when the node is missing or unparsable.
        /// </summary>
        bool m_AutoStopQueueIvrAfterAgentProcessing = false;

        /// <summary>
        /// Defaults to Globals.Properties.cnIvrInfoPositiveDefaultValue; otherwise holds the raw
        /// attribute text.
        /// </summary>
        string m_IvrInfoPositive;

        // Debug parameters
        bool aDebug_Global = false;
        /// <summary>
        /// Each level and area flag below is combined with aDebug_Global in its getter, so it
        /// reports false while the global flag is off. The initializers make all of them false
        /// before any load, and GetConfig defaults them to true.
        /// </summary>
        bool aDebug_LevelDebug = false;
        bool aDebug_LevelInfo = false;
        bool aDebug_LevelWarning = false;
        bool aDebug_LevelError = false;
        bool aDebug_LevelCritical = false;

        bool aDebug_StateMachine = false;
        bool aDebug_DispatcherPublisher = false;
        bool aDebug_DispatchClientTriggers = false;
        bool aDebug_Database = false;
        bool aDebug_EventServer = false;

        /// <summary>
        /// Not gated by aDebug_Global. It is read from DebugDetailInfo with a default of false.
        /// </summary>
        bool aDebug_LevelDetail = false;

        /// <summary>
        /// Starts false, but GetConfig sets it true unless the reset setting is exactly OFF.
        /// </summary>
        bool m_StateMachineResetActive = false;
        /// <summary>
        /// Time of day of the reset. GetConfig sets 02:15 by default and 00:00 when the configured
        /// text fails to parse.
        /// </summary>
        TimeSpan m_StateMachineResetTime = new TimeSpan(0, 0, 0);

        #endregion Private Variables

        #region Constructors
        /// <summary>
        /// Builds an instance with only the default contact-state list and no file path. Nothing is
        /// read here, so the caller must load through GetConfig(string).
        /// </summary>
        public ElmeVexConfig()
            : base()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
        }
        #region public ElmeVexConfig(string configFile, bool read, HttpDomainSettings domainSettings, string appId)
        /// <summary>
        /// Stores what later loads need and, when read is true, loads at once. An exception from
        /// XmlDocument.Load inside GetConfig is not caught and escapes the constructor.
        /// </summary>
        public ElmeVexConfig(string configFile, bool read, HttpDomainSettings domainSettings, string appId)
        {
            // This call is required by the Windows Form Designer.
            InitializeComponent();

            // These are assigned before GetConfig runs because the connection lookups inside it
            // read sDomainSettings and sAppId.
            sAppConfigFile = configFile;
            sDomainSettings = domainSettings;
            sAppId = appId;

            if (read)
            {
                GetConfig(sAppConfigFile);
            }

        }
        #endregion public ElmeVexConfig(string configFile, bool read, HttpDomainSettings domainSettings, string appId)
        #endregion Constructor

        #region public void InitializeComponent()
        /// <summary>
        /// Appends the eleven default priority states in order, from CSDISCONNECTING at index 0 to
        /// CSPENDING at index 10. The list is not cleared first, so a second call would append
        /// eleven more.
        /// </summary>
        public void InitializeComponent()
        {
            mMessageList = new MessageList(MessageList.MessageListType.AppServerCore);
            mContactStateList.Add(ContactState.CSDISCONNECTING);
            mContactStateList.Add(ContactState.CSPROCESSING);
            mContactStateList.Add(ContactState.CSBUSY);
            mContactStateList.Add(ContactState.CSCONNECTING);
            mContactStateList.Add(ContactState.CSSUSPENDED);
            mContactStateList.Add(ContactState.CSRING);
            mContactStateList.Add(ContactState.CSWAITING);
            mContactStateList.Add(ContactState.CSIVR);
            mContactStateList.Add(ContactState.CSACTIVE);
            mContactStateList.Add(ContactState.CSNONE);
            mContactStateList.Add(ContactState.CSPENDING);
        }
        #endregion public void InitializeComponent()

        #region public bool DebugActive
        /// <summary>
        /// Controls MonitoringLog through mDC: true logs every level, and false keeps only Error
        /// and Critical. Setting it to false before GetConfig silences the per-setting Debug
        /// traces.
        /// </summary>
        public bool DebugActive
        {
            get { return mDC; }
            set { mDC = value; }
        }
        #endregion public bool DebugActive

        #region public IMonitoring Monitoring
        /// <summary>
        /// Resolves the logger lazily. It first takes the object stored in the current AppDomain
        /// under Globals.gMonitoringAppDomainName; otherwise it creates an instance by reflection
        /// from its type name and sets LogLevel to all. The result is cached in mMonitor.
        /// </summary>
        public IMonitoring Monitoring
        {
            get
            {
                if (mMonitor == null)
                {
                    mMonitor = AppDomain.CurrentDomain.GetData(Globals.gMonitoringAppDomainName) as IMonitoring;
                }


                // Reached when the AppDomain slot held nothing or held an object that is not
                // IMonitoring, since the as-cast yields null in both cases.
                if (mMonitor == null)
                {
                    mMonitor = Activator.CreateInstance(Type.GetType("ZalriRex.ApplicationServer.Diagnostics.CrMonitoring")) as IMonitoring;
                    mMonitor.LogLevel = Globals.gMonitoring.All;
                }
                return mMonitor;
            }
            // An assigned logger replaces the cached one; assigning null makes the next get repeat
            // the lookup.
            set
            {
                mMonitor = value;
            }
        }
        #endregion public IMonitoring Monitoring

        #region public string EventDBType
        /// <summary>
        /// Holds the database type after Transform has mapped it; GetConfig defaults it to
        /// Globals.cnDBEventsODBC.
        /// </summary>
        public string EventDBType
        {
            get { return mDatabaseDBType; }
            set { mDatabaseDBType = value; }
        }
        #endregion public string EventDBType

        #region public int MaxEventsPerTransaction
        public int MaxEventsPerTransaction
        {
            get { return mMaxEventsPerTransaction; }
            set { mMaxEventsPerTransaction = value; }
        }
        #endregion public int MaxEventsPerTransaction

        #region public DBConnectionProperties EventDBConnectionString
        /// <summary>
        /// Returns the DBConnectionProperties resolved from the CrEventDB_ConnectionStringName key.
        /// It is null when that key was missing or DBConnectionHelper threw.
        /// </summary>
        public DBConnectionProperties EventDBConnectionString
        {
            get { return mConnectionProperties; }
            set { mConnectionProperties = value; }
        }
        #endregion public DBConnectionProperties EventDBConnectionString

        #region public bool EventMultiTable
        /// <summary>
        /// Defaults to false and is also passed into the primary ConnectionInfo.
        /// </summary>
        public bool EventMultiTable
        {
            get { return mIsMultiTable; }
            set { mIsMultiTable = value; }
        }
        #endregion public bool EventMultiTable

        #region public bool EventsDatabaseUpdate
        /// <summary>
        /// Defaults to true from CrEventServer_DatabaseUpdate and is passed into the primary
        /// ConnectionInfo.
        /// </summary>
        public bool EventsDatabaseUpdate
        {
            get { return mDatabaseEventsServerUpdate; }
            set { mDatabaseEventsServerUpdate = value; }
        }
        #endregion public bool EventsDatabaseUpdate

        #region public int EventsDatabaseTimeout
        public int EventsDatabaseTimeout
        {
            get { return mDatabaseEventsServerTimeout; }
            set { mDatabaseEventsServerTimeout = value; }
        }
        #endregion public int EventsDatabaseTimeout
      

        #region public ConnectionInfo PriEventConnectionInfo
        /// <summary>
        /// Gets the primary event connection info.
        /// </summary>
        public ConnectionInfo PriEventConnectionInfo
        {
            // Built right after the primary event-database reads. If the ConnectionInfo
            // constructor throws, it keeps its previous value, which is null before the first
            // load.
            get { return mPriConnectionInfo; }
        }
        #endregion public ConnectionInfo PriEventConnectionInfo

        #region public List<ConnectionInfo> SecEventConnectionInfo
        /// <summary>
        /// Gets the secondary event connection info.
        /// </summary>
        public List<ConnectionInfo> SecEventConnectionInfo
        {
            // Returns the same list object across reloads, because GetConfig clears and refills
            // it, so callers holding a reference see the new entries. It is null until GetConfig
            // has run.
            get { return mSecEventServerConnectionInfo; }
        }
        #endregion public List<ConnectionInfo> SecEventConnectionInfo

        #region public TimeSpan ConfigCheckInterval
        public TimeSpan ConfigCheckInterval
        {
            get { return mConfigCheckInterval; }
            set { mConfigCheckInterval = value; }
        }
        #endregion public TimeSpan ConfigCheckInterval

        #region public string StateMachineFolder
        /// <summary>
        /// Defaults to string.Empty when the StateMachineFolder node is missing.
        /// </summary>
        public string StateMachineFolder
        {
            get { return mStateMachineFolder; }
            set { mStateMachineFolder = value; }
        }
        #endregion public string StateMachineFolder

        #region public bool Supervision_QueueActive
        public bool Supervision_QueueActive
        {
            get { return mSupervisionQueueActive; }
            set { mSupervisionQueueActive = value; }
        }
        #endregion public bool Supervision_QueueActive

        #region public TimeSpan Supervision_AgentStateMinDuration
        public TimeSpan Supervision_AgentStateMinDuration
        {
            get { return mSupervisionAgentStateMinDuration; }
            set { mSupervisionAgentStateMinDuration = value; }
        }
        #endregion public TimeSpan Supervision_AgentStateMinDuration

        #region public bool Supervision_AgentAutoLogin
        public bool Supervision_AgentAutoLogin
        {
            get { return mSupervisionAgentAutoLogin; }
            set { mSupervisionAgentAutoLogin = value; }
        }
        #endregion public bool Supervision_AgentAutoLogin

        #region public bool Supervision_ContactKeepHistory
        public bool Supervision_ContactKeepHistory
        {
            get { return mContactKeepHistory; }
            set { mContactKeepHistory = value; }
        }
        #endregion public bool Supervision_ContactKeepHistory

        #region public string Supervision_ContactKeepHistoryParameters
        /// <summary>
        /// Raw text with a default of HH when the node is missing; it is not validated here.
        /// </summary>
        public string Supervision_ContactKeepHistoryParameters
        {
            get { return mContactKeepHistoryParameters; }
            set { mContactKeepHistoryParameters = value; }
        }
        #endregion public string Supervision_ContactKeepHistoryParameters

        #region public TimeSpan Supervision_ContactStateMinDuration
        public TimeSpan Supervision_ContactStateMinDuration
        {
            get { return mSupervisionContactStateMinDuration; }
            set { mSupervisionContactStateMinDuration = value; }
        }
        #endregion public TimeSpan Supervision_ContactStateMinDuration

        #region public TimeSpan Supervision_DispatchStartDelay
        public TimeSpan Supervision_DispatchStartDelay
        {
            get { return mSupervisionDispatchStartDelay; }
            set { mSupervisionDispatchStartDelay = value; }
        }
        #endregion public TimeSpan Supervision_DispatchStartDelay

        #region public bool Supervision_DispatchItems
        public bool Supervision_DispatchItems
        {
            get { return mSupervisionDispatchItems; }
            set { mSupervisionDispatchItems = value; }
        }
        #endregion public bool Supervision_DispatchItems

        #region public TimeSpan Supervision_DispatchInterval
        public TimeSpan Supervision_DispatchInterval
        {
            get { return mSupervisionDispatchInterval; }
            set { mSupervisionDispatchInterval = value; }
        }
        #endregion public TimeSpan Supervision_DispatchInterval

        #region public TimeSpan Supervision_DispatchProductionInterval
        public TimeSpan Supervision_DispatchProductionInterval
        {
            get { return mSupervisionDispatchProductionInterval; }
            set { mSupervisionDispatchProductionInterval = value; }
        }
        #endregion public TimeSpan Supervision_DispatchProductionInterval

        #region public bool Supervision_DispatchProductionValueNotActiveAgents
        /// <summary>
        /// Backed by mSupervisionDispatchProductionValueIsAgentFree.
        /// </summary>
        public bool Supervision_DispatchProductionValueNotActiveAgents
        {
            get { return mSupervisionDispatchProductionValueIsAgentFree; }
            set { mSupervisionDispatchProductionValueIsAgentFree = value; }
        }
        #endregion public bool Supervision_DispatchProductionValueNotActiveAgents

        #region public TimeSpan Supervision_DispatchPeakValueInterval
        public TimeSpan Supervision_DispatchPeakValueInterval
        {
            get { return mSupervisionDispatchPeakValueInterval; }
            set { mSupervisionDispatchPeakValueInterval = value; }
        }
        #endregion public TimeSpan Supervision_DispatchPeakValueInterval

        #region public bool Supervision_DispatchPeakValue
        public bool Supervision_DispatchPeakValue
        {
            get { return mSupervisionDispatchPeakValue; }
            set { mSupervisionDispatchPeakValue = value; }
        }
        #endregion public bool Supervision_DispatchPeakValue

        #region public TimeSpan SystemProcessingTimeOut
        /// <summary>
        /// Read in whole seconds, so 90 in the file gives 00:01:30.
        /// </summary>
        public TimeSpan SystemProcessingTimeOut
        {
            get { return mSystemProcessingTimeOut; }
            set { mSystemProcessingTimeOut = value; }
        }
        #endregion public TimeSpan SystemProcessingTimeOut

        #region public int SupPauseStateInfo
        public int SupPauseStateInfo
        {
            get { return mSupPauseStateInfo; }
            set { mSupPauseStateInfo = value; }
        }
        #endregion public int SupPauseStateInfo

        #region public int SupWaitingStateInfo
        public int SupWaitingStateInfo
        {
            get { return mSupWaitingStateInfo; }
            set { mSupWaitingStateInfo = value; }
        }
        #endregion public int SupWaitingStateInfo

        #region public int Supervision_NotInQueueTime
        public int Supervision_NotInQueueTime
        {
            get { return mSupervisionNotInQueueTime; }
            set { mSupervisionNotInQueueTime = value; }
        }
        #endregion public int Supervision_NotInQueueTime

        #region public bool Supervision_OnLogOutDeleteAgent
        public bool Supervision_OnLogOutDeleteAgent
        {
            get { return mSupervisionOnLogOutDeleteAgent; }
            set { mSupervisionOnLogOutDeleteAgent = value; }
        }
        #endregion public bool Supervision_OnLogOutDeleteAgent

        #region public bool Supervision_OnLogOutDeleteAgentHistory
        public bool Supervision_OnLogOutDeleteAgentHistory
        {
            get { return mSupervisionOnLogOutDeleteAgentHistory; }
            set { mSupervisionOnLogOutDeleteAgentHistory = value; }
        }
        #endregion public bool Supervision_OnLogOutDeleteAgentHistory

        #region public bool Supervision_SaveStateMachine
        public bool Supervision_SaveStateMachine
        {
            get { return mSupervisionSaveStateMachine; }
            set { mSupervisionSaveStateMachine = value; }
        }
        #endregion public bool Supervision_SaveStateMachine

        #region public int Supervision_LoginEventDelay
        public int Supervision_LoginEventDelay
        {
            get { return mSupervision_LoginEventDelay; }
            set { mSupervision_LoginEventDelay = value; }
        }
        #endregion public int Supervision_LoginEventDelay
        #region public string Supervision_StateMachineReset
        /// <summary>
        /// Raw text kept as read, including OFF; StatemachineResetActive and StatemachineResetTime
        /// hold the parsed result.
        /// </summary>
        public string Supervision_StateMachineReset
        {
            get { return mSupervisionStateMachineReset; }
            set { mSupervisionStateMachineReset = value; }
        }
        #endregion public string Supervision_StateMachineReset
        #region public List<ContactState> Supervision_PriorityContactStateList
        public List<ContactState> Supervision_PriorityContactStateList
        {
            get { return mContactStateList; }
            set { mContactStateList = value; }
        }
        #endregion public List<ContactState> Supervision_PriorityContactStateList

        #region public bool AutoStopQueueIvrAfterAgentProcessing
        public bool AutoStopQueueIvrAfterAgentProcessing
        {
            get { return m_AutoStopQueueIvrAfterAgentProcessing; }
            set { m_AutoStopQueueIvrAfterAgentProcessing = value; }
        }
        #endregion public bool AutoStopQueueIvrAfterAgentProcessing

        #region public string Supervision_IvrInfoPositive
        public string Supervision_IvrInfoPositive
        {
            get { return m_IvrInfoPositive; }
            set { m_IvrInfoPositive = value; }
        }
        #endregion public string Supervision_IvrInfoPositive

        #region public bool Debug_Global
        public bool Debug_Global
        {
            get { return aDebug_Global; }
            set { aDebug_Global = value; }
        }
        #endregion public bool Debug_Global

        #region public bool Debug_LevelDebug
        /// <summary>
        /// Each Debug_ level and area getter returns its flag only while Debug_Global is true. The
        /// setters store the flag alone, so turning Debug_Global back on restores the stored
        /// values.
        /// </summary>
        public bool Debug_LevelDebug
        {
            get { return aDebug_Global && aDebug_LevelDebug; }
            set { aDebug_LevelDebug = value; }
        }
        #endregion public bool Debug_LevelDebug

        #region public bool Debug_LevelInfo
        public bool Debug_LevelInfo
        {
            get { return aDebug_Global && aDebug_LevelInfo; }
            set { aDebug_LevelInfo = value; }
        }
        #endregion public bool Debug_LevelInfo

        #region public bool Debug_LevelWarning
        public bool Debug_LevelWarning
        {
            get { return aDebug_Global && aDebug_LevelWarning; }
            set { aDebug_LevelWarning = value; }
        }
        #endregion public bool Debug_LevelWarning

        #region public bool Debug_LevelError
        public bool Debug_LevelError
        {
            get { return aDebug_Global && aDebug_LevelError; }
            set { aDebug_LevelError = value; }
        }
        #endregion public bool Debug_LevelError

        #region public bool Debug_LevelCritical
        public bool Debug_LevelCritical
        {
            get { return aDebug_Global && aDebug_LevelCritical; }
            set { aDebug_LevelCritical = value; }
        }
        #endregion public bool Debug_LevelCritical

        #region public bool Debug_StateMachine
        public bool Debug_StateMachine
        {
            get { return aDebug_Global && aDebug_StateMachine; }
            set { aDebug_StateMachine = value; }
        }
        #endregion public bool Debug_StateMachine

        #region public bool Debug_DispatcherPublisher
        public bool Debug_DispatcherPublisher
        {
            get { return aDebug_Global && aDebug_DispatcherPublisher; }
            set { aDebug_DispatcherPublisher = value; }
        }
        #endregion public bool Debug_DispatcherPublisher

        #region public bool Debug_DispatcherClientTriggers
        public bool Debug_DispatcherClientTriggers
        {
            get { return aDebug_Global && aDebug_DispatchClientTriggers; }
            set { aDebug_DispatchClientTriggers = value; }
        }
        #endregion public bool Debug_DispatcherClientTriggers

        #region public bool Debug_Database
        public bool Debug_Database
        {
            get { return aDebug_Global && aDebug_Database; }
            set { aDebug_Database = value; }
        }
        #endregion public bool Debug_Database

        #region public bool Debug_EventServer
        public bool Debug_EventServer
        {
            get { return aDebug_Global && aDebug_EventServer; }
            set { aDebug_EventServer = value; }
        }
        #endregion public bool Debug_EventServer

        #region public bool Debug_LevelDetail
        /// <summary>
        /// Not combined with Debug_Global, unlike the other Debug_ flags.
        /// </summary>
        public bool Debug_LevelDetail
        {
            get { return aDebug_LevelDetail; }
            set { aDebug_LevelDetail = value; }
        }
        #endregion public bool Debug_LevelDetail

        #region public bool StatemachineResetActive
        /// <summary>
        /// Read-only; only GetConfig changes it.
        /// </summary>
        public bool StatemachineResetActive
        {
            get { return m_StateMachineResetActive; }
        }
        #endregion public bool StatemachineResetActive

        #region public TimeSpan StatemachineResetTime
        /// <summary>
        /// Parsed from the HHMM text; for 0215 this is 02:15:00.
        /// </summary>
        public TimeSpan StatemachineResetTime
        {
            get { return m_StateMachineResetTime; }
        }
        #endregion public TimeSpan StatemachineResetTime

        #region public bool ReadBoolValue(XmlDocument doc, string node, bool defaultValue)
        /// <summary>
        /// Returns Convert.ToBoolean of the node's value attribute, which accepts true or false in
        /// any letter case. It returns defaultValue when the node or attribute is missing or the
        /// text is anything else, so 1 or yes fall back to the default. The outcome is traced at
        /// Debug level.
        /// </summary>
        public bool ReadBoolValue(XmlDocument doc, string node, bool defaultValue)
        {
            XmlNode xNode = doc.SelectSingleNode(node);
            bool aVal = defaultValue;
            if (xNode != null)
            {
                // A missing attribute yields null, so reading .Value throws
                // NullReferenceException, and bad text throws FormatException. Both are swallowed
                // so the default stands.
                try
                {
                    aVal = Convert.ToBoolean(xNode.Attributes[Globals.Values.cnValue].Value);
                }
                catch
                {
                }
            }

            MonitoringLog(String.Format("Value={0} for {1}", aVal.ToString(), node), MonitoringLevel.Debug);
            return aVal;
        }
        #endregion public bool ReadBoolValue(XmlDocument doc, string node, bool defaultValue)

        #region public TimeSpan ReadTimeSpanValue(XmlDocument doc, string node, TimeSpan defaultValue)
        /// <summary>
        /// Treats the value attribute as an integer number of milliseconds: 1500 gives 00:00:01.5.
        /// A missing node or attribute, a non-integer, or a number beyond Int32 keeps defaultValue.
        /// The trace shows total milliseconds.
        /// </summary>
        public TimeSpan ReadTimeSpanValue(XmlDocument doc, string node, TimeSpan defaultValue)
        {
            XmlNode xNode = doc.SelectSingleNode(node);
            TimeSpan aVal = defaultValue;
            if (xNode != null)
            {
                try
                {
                    aVal = new TimeSpan(0, 0, 0, 0, Convert.ToInt32(xNode.Attributes[Globals.Values.cnValue].Value));
                }
                catch
                {
                }
            }

            MonitoringLog(String.Format("Value={0} for {1}", aVal.TotalMilliseconds.ToString(), node), MonitoringLevel.Debug);
            return aVal;

        }
        #endregion public TimeSpan ReadTimeSpanValue(XmlDocument doc, string node, TimeSpan defaultValue)
        #region public string ReadStringValue(XmlDocument doc, string node, string defaultValue)
     
        /// <summary>
        /// Returns the attribute text as is, without trimming. defaultValue remains only when the
        /// node or attribute is missing; an empty attribute yields an empty string, not the
        /// default.
        /// </summary>
        public string ReadStringValue(XmlDocument doc, string node, string defaultValue)
        {
            XmlNode xNode = doc.SelectSingleNode(node);
            string aVal = defaultValue;
            if (xNode != null)
            {
                try
                {
                    aVal = xNode.Attributes[Globals.Values.cnValue].Value;
                }
                catch
                {
                }
            }

            MonitoringLog(String.Format("Value={0} for {1}", aVal.ToString(), node), MonitoringLevel.Debug);
            return aVal;
        }
        #endregion public string ReadStringValue(XmlDocument doc, string node, string defaultValue)

        #region public int ReadIntValue(XmlDocument doc, string node, int defaultValue)
        /// <summary>
        /// Uses the same pattern with Convert.ToInt32: 42 gives 42, while 4.2, an empty value or a
        /// number beyond Int32 keeps defaultValue.
        /// </summary>
        public int ReadIntValue(XmlDocument doc, string node, int defaultValue)
        {
            XmlNode xNode = doc.SelectSingleNode(node);
            int aVal = defaultValue;
            if (xNode != null)
            {
                try
                {
                    aVal = Convert.ToInt32(xNode.Attributes[Globals.Values.cnValue].Value);
                }
                catch
                {
                }
            }

            MonitoringLog(String.Format("Value={0} for {1}", aVal.ToString(), node), MonitoringLevel.Debug);
            return aVal;

        }
        #endregion public int ReadIntValue(XmlDocument doc, string node, int defaultValue)

        #region public void GetConfig()
        /// <summary>
        /// Reloads from the path stored by the four-argument constructor.
        /// </summary>
        public void GetConfig()
        {
            GetConfig(sAppConfigFile);
        }
        #endregion public void GetConfig()

        #region public void GetConfig(string configFile)
        /// <summary>
        /// Reads the settings in a fixed order: config check interval, primary event database,
        /// numbered secondary servers, debug flags, then supervision. Most fields are first reset
        /// to their default and then overwritten if the node parses. So a setting removed from the
        /// file reverts to its default on reload instead of keeping the old value.
        /// </summary>
        public void GetConfig(string configFile)
        {
            MonitoringLog("Getting Configuration", MonitoringLevel.Debug);

            XmlDocument doc = new XmlDocument();
            // Load throws on a missing or malformed file. Nothing here catches it, and no setting
            // field has been changed when it propagates.
            doc.Load(configFile);

            string sHostName = "";
            XmlNode xNode = null;

            // The XML gives milliseconds; an absent or bad value leaves a 5-second interval.
            mConfigCheckInterval = ReadTimeSpanValue(doc, "configuration/domains/config/property[@name='CRConfigCheckTimer']", new TimeSpan(0, 0, 5));

            // Event Database, General
            xNode = doc.SelectSingleNode("configuration/applicationSettings/settings/add[@key='CrEventDB_DatabaseType']");
            // ODBC is the default type. A configured name is mapped by Transform, and an exception
            // there, such as from a missing attribute, leaves ODBC.
            mDatabaseDBType = Globals.cnDBEventsODBC;
            if (xNode != null)
            {
                try
                {
                    mDatabaseDBType = Transform(xNode.Attributes[Globals.Values.cnValue].Value);
                }
                catch
                {
                }
            }
            MonitoringLog("Database Type=" + mDatabaseDBType, MonitoringLevel.Debug);

            xNode = doc.SelectSingleNode("configuration/applicationSettings/settings/add[@key='CrEventDB_MaxPerTransaction']");
            mMaxEventsPerTransaction = 100;
            if (xNode != null)
            {
                try
                {
                    mMaxEventsPerTransaction = Convert.ToInt32(xNode.Attributes[Globals.Values.cnValue].Value);
                }
                catch
                {
                }
            }
            MonitoringLog("MaxEventsPerTransaction=" + mMaxEventsPerTransaction, MonitoringLevel.Debug);

            xNode = doc.SelectSingleNode("configuration/applicationSettings/settings/add[@key='CrEventDB_ConnectionStringName']");
            // Reset to null before the lookup so a failed or missing name does not carry over
            // properties from a previous load.
            mConnectionProperties = null;
            // sHostName only feeds the trace: it stays cnUnavailable unless DBConnectionHelper
            // returns without throwing, in which case it becomes OK.
            sHostName = Globals.Properties.cnUnavailable;

            if (xNode != null)
            {
                try
                {
                    // DBConnectionHelper resolves the configured connection-string name using the
                    // domain settings and application id passed to the constructor.
                    mConnectionProperties = DBConnectionHelper.GetDBConnectionProperties(sDomainSettings, sAppId, xNode.Attributes[Globals.Values.cnValue].Value);
                    sHostName = "OK";
                }
                catch { }
            }

            MonitoringLog("ConnectionProperties =" + sHostName, MonitoringLevel.Debug);

            xNode = doc.SelectSingleNode("configuration/applicationSettings/settings/add[@key='CrEventDB_MultiTable']");
            mIsMultiTable = false;
            if (xNode != null)
            {
                try
                {
                    mIsMultiTable = Convert.ToBoolean(xNode.Attributes[Globals.Values.cnValue].Value);
                }
                catch
                {
                }

            }
            MonitoringLog("IsMultiTableInstance =" + mIsMultiTable, MonitoringLevel.Debug);

            xNode = doc.SelectSingleNode("configuration/applicationSettings/settings/add[@key='CrEventServer_DatabaseUpdate']");
            mDatabaseEventsServerUpdate = true;
            if (xNode != null)
            {
                try
                {
                    mDatabaseEventsServerUpdate = Convert.ToBoolean(xNode.Attributes[Globals.Values.cnValue].Value);
                }
                catch
                {
                }

            }
            MonitoringLog("DatabaseEventsServerUpdate =" + mDatabaseEventsServerUpdate, MonitoringLevel.Debug);

            xNode = doc.SelectSingleNode("configuration/applicationSettings/settings/add[@key='CrEventServer_DatabaseTimeout']");
            mDatabaseEventsServerTimeout = 3600;
            if (xNode != null)
            {
                try
                {
                    mDatabaseEventsServerTimeout = Convert.ToInt32(xNode.Attributes[Globals.Values.cnValue].Value);
                }
                catch
                {
                }

            }
            MonitoringLog("DatabaseEventsServerTimeout =" + mDatabaseEventsServerTimeout, MonitoringLevel.Debug);

            //  Primary event server setup
            try
            {
                // Combines the values just read into one ConnectionInfo. The true argument here is
                // where the primary differs from the secondary entries, which pass false.
                mPriConnectionInfo = new ConnectionInfo(mConnectionProperties, mDatabaseDBType, true, mIsMultiTable, mDatabaseEventsServerTimeout, mDatabaseEventsServerUpdate);
            }
            catch (Exception ee)
            {
                // Do not add
            }

            // aNext ends the loop. Numbering starts at 2, so the keys read are
            // CrEventServerSec_2_DatabaseType, then CrEventServerSec_3_DatabaseType, and so on.
            bool aNext = true;
            int iCounter = 2;
            try
            {
                // The existing list is cleared rather than replaced, so the object returned by
                // SecEventConnectionInfo stays the same across reloads.
                if (mSecEventServerConnectionInfo != null)
                {
                    mSecEventServerConnectionInfo.Clear();
                }
                else
                {
                    mSecEventServerConnectionInfo = new List<ConnectionInfo>();
                }
                // Each pass reads the five keys for one index. A missing key clears aNext, so that
                // index is not added and the loop stops; a key that is present but unparsable only
                // keeps its default. Example: complete sets for 2 and 3 and nothing for 4 add two
                // entries and stop after reading index 4.
                while (aNext)
                {

                    MonitoringLog("Secondary Event Server:" + iCounter.ToString(), MonitoringLevel.Debug);

                    // Database Type
                    xNode = doc.SelectSingleNode("configuration/applicationSettings/settings/add[@key='CrEventServerSec_" + iCounter.ToString() + "_DatabaseType']");
                    // Since a missing node stops the loop, this ORACLE default only survives into
                    // an added entry when the node exists but its value attribute is missing.
                    string aDatabaseDBType = Globals.cnDBEventsORACLE;
                    if (xNode != null)
                    {
                        try
                        {
                            aDatabaseDBType = Transform(xNode.Attributes[Globals.Values.cnValue].Value);
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        aNext = false;
                    }
                    MonitoringLog("Database Type=" + aDatabaseDBType + " for " + iCounter.ToString(), MonitoringLevel.Debug);

                    // Database Connection String
                    xNode = doc.SelectSingleNode("configuration/applicationSettings/settings/add[@key='CrEventServerSec_" + iCounter.ToString() + "_ConnectionStringName']");
                    string aHostName = Globals.Properties.cnUnavailable;
                    // A failed lookup leaves these properties null but does not clear aNext. If
                    // the other keys exist, the entry is still added with null properties.
                    DBConnectionProperties aConnectionProperties = null;

                    if (xNode != null)
                    {
                        try
                        {
                            aConnectionProperties = DBConnectionHelper.GetDBConnectionProperties(sDomainSettings, sAppId, xNode.Attributes[Globals.Values.cnValue].Value);
                            aHostName = "OK";
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        aNext = false;
                    }

                    MonitoringLog("ConnectionProperties=" + aHostName + " for " + iCounter.ToString(), MonitoringLevel.Debug);

                    // Read IsMultiTable
                    xNode = doc.SelectSingleNode("configuration/applicationSettings/settings/add[@key='CrEventServerSec_" + iCounter.ToString() + "_MultiTable']");
                    bool isMultiTable = false;
                    if (xNode != null)
                    {
                        try
                        {
                            isMultiTable = Convert.ToBoolean(xNode.Attributes[Globals.Values.cnValue].Value);
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        aNext = false;
                    }
                    MonitoringLog("IsMultiTableInstance=" + isMultiTable.ToString() + " for " + iCounter.ToString(), MonitoringLevel.Debug);

                    // Read IsDatabase Update
                    xNode = doc.SelectSingleNode("configuration/applicationSettings/settings/add[@key='CrEventServerSec_" + iCounter.ToString() + "_DatabaseUpdate']");
                    bool isDatabaseUpdate = true;
                    if (xNode != null)
                    {
                        try
                        {
                            isDatabaseUpdate = Convert.ToBoolean(xNode.Attributes[Globals.Values.cnValue].Value);
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        aNext = false;
                    }
                    MonitoringLog("IsDatabaseUpdate =" + isDatabaseUpdate.ToString() + " for " + iCounter.ToString(), MonitoringLevel.Debug);

                    // Read IsDatabase Timeout
                    xNode = doc.SelectSingleNode("configuration/applicationSettings/settings/add[@key='CrEventServerSec_" + iCounter.ToString() + "_DatabaseTimeout']");
                    int aDbTimeout = 3600;
                    if (xNode != null)
                    {
                        try
                        {
                            aDbTimeout = Convert.ToInt32(xNode.Attributes[Globals.Values.cnValue].Value);
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        aNext = false;
                    }
                    MonitoringLog("DatabaseTimout=" + aDbTimeout.ToString() + " for " + iCounter.ToString(), MonitoringLevel.Debug);
                    // Only an index with all five keys present reaches the list.
                    if (aNext)
                    {
                        mSecEventServerConnectionInfo.Add(new ConnectionInfo(aConnectionProperties, aDatabaseDBType, false, isMultiTable, aDbTimeout, isDatabaseUpdate));
                    }

                    iCounter += 1;
                }
            }
            catch (Exception ee)
            { }

            //  Debug Info
            (aDebug_LevelDetail) = ReadBoolValue(doc, "configuration/debug/DebugDetailInfo", false);

            // Debug flags default to true when their node is missing or unparsable, so a file with
            // no debug section enables every area and level.
            xNode = doc.SelectSingleNode("configuration/debug/DebugGlobal");
            aDebug_Global = true;
            if (xNode != null)
            {
                try
                {
                    aDebug_Global = Convert.ToBoolean(xNode.Attributes[Globals.Values.cnValue].Value);
                }
                catch
                {
                }
            }
            MonitoringLog(String.Format("aDebug_Global = {0}", aDebug_Global), MonitoringLevel.Debug);

            xNode = doc.SelectSingleNode("configuration/debug/DebugLevelDebug");
            aDebug_LevelDebug = true;
            if (xNode != null)
            {
                try
                {
                    aDebug_LevelDebug = Convert.ToBoolean(xNode.Attributes[Globals.Values.cnValue].Value);
                }
                catch
                {
                }
            }
            MonitoringLog(String.Format("aDebug_LevelDebug = {0}", aDebug_LevelDebug), MonitoringLevel.Debug);

            xNode = doc.SelectSingleNode("configuration/debug/DebugLevelInfo");
            aDebug_LevelInfo = true;
            if (xNode != null)
            {
                try
                {
                    aDebug_LevelInfo = Convert.ToBoolean(xNode.Attributes[Globals.Values.cnValue].Value);
                }
                catch
                {
                }
            }
            MonitoringLog(String.Format("aDebug_LevelInfo = {0}", aDebug_LevelInfo), MonitoringLevel.Debug);

            xNode = doc.SelectSingleNode("configuration/debug/DebugLevelWarning");
            aDebug_LevelWarning = true;
            if (xNode != null)
            {
                try
                {
                    aDebug_LevelWarning = Convert.ToBoolean(xNode.Attributes[Globals.Values.cnValue].Value);
                }
                catch
                {
                }
            }
            MonitoringLog(String.Format("aDebug_LevelWarning = {0}", aDebug_LevelWarning), MonitoringLevel.Debug);

            xNode = doc.SelectSingleNode("configuration/debug/DebugLevelError");
            aDebug_LevelError = true;
            if (xNode != null)
            {
                try
                {
                    aDebug_LevelError = Convert.ToBoolean(xNode.Attributes[Globals.Values.cnValue].Value);
                }
                catch
                {
                }

                // This trace sits inside the node check, so nothing is logged for DebugLevelError
                // when that node is absent.
                MonitoringLog(String.Format("aDebug_LevelError = {0}", aDebug_LevelError), MonitoringLevel.Debug);
            }

            xNode = doc.SelectSingleNode("configuration/debug/DebugLevelCritical");
            aDebug_LevelCritical = true;
            if (xNode != null)
            {
                try
                {
                    aDebug_LevelCritical = Convert.ToBoolean(xNode.Attributes[Globals.Values.cnValue].Value);
                }
                catch
                {
                }
            }
            MonitoringLog(String.Format("aDebug_LevelCritical = {0}", aDebug_LevelCritical), MonitoringLevel.Debug);

            xNode = doc.SelectSingleNode("configuration/debug/DebugStateMachine");
            aDebug_StateMachine = true;
            if (xNode != null)
            {
                try
                {
                    aDebug_StateMachine = Convert.ToBoolean(xNode.Attributes[Globals.Values.cnValue].Value);
                }
                catch
                {
                }
            }
            MonitoringLog(String.Format("aDebug_StateMachine = {0}", aDebug_StateMachine), MonitoringLevel.Debug);

            xNode = doc.SelectSingleNode("configuration/debug/DebugDispatcherPublisher");
            aDebug_DispatcherPublisher = true;
            if (xNode != null)
            {
                try
                {
                    aDebug_DispatcherPublisher = Convert.ToBoolean(xNode.Attributes[Globals.Values.cnValue].Value);
                }
                catch
                {
                }
            }
            MonitoringLog(String.Format("aDebug_DispatcherPublisher = {0}", aDebug_DispatcherPublisher), MonitoringLevel.Debug);

            xNode = doc.SelectSingleNode("configuration/debug/DebugDispatcherClientTriggers");
            aDebug_DispatchClientTriggers = true;
            if (xNode != null)
            {
                try
                {
                    aDebug_DispatchClientTriggers = Convert.ToBoolean(xNode.Attributes[Globals.Values.cnValue].Value);
                }
                catch
                {
                }
            }
            MonitoringLog(String.Format("aDebug_DispatchClientTriggers = {0}", aDebug_DispatchClientTriggers), MonitoringLevel.Debug);

            xNode = doc.SelectSingleNode("configuration/debug/DebugDatabase");
            aDebug_Database = true;
            if (xNode != null)
            {
                try
                {
                    aDebug_Database = Convert.ToBoolean(xNode.Attributes[Globals.Values.cnValue].Value);
                }
                catch
                {
                }
            }
            MonitoringLog(String.Format("aDebug_Database = {0}", aDebug_Database), MonitoringLevel.Debug);

            xNode = doc.SelectSingleNode("configuration/debug/DebugEventServer");
            aDebug_EventServer = true;
            if (xNode != null)
            {
                try
                {
                    aDebug_EventServer = Convert.ToBoolean(xNode.Attributes[Globals.Values.cnValue].Value);
                }
                catch
                {
                }
            }
            MonitoringLog(String.Format("aDebug_EventServer = {0}", aDebug_EventServer), MonitoringLevel.Debug);


            // Supervision

            mStateMachineFolder = ReadStringValue(doc, "configuration/supervision/StateMachineFolder", string.Empty);
            // Supervision settings go through the Read helpers, which log the result and fall back
            // to the given default; the TimeSpan ones take milliseconds.
            mSupervisionQueueActive = ReadBoolValue(doc, "configuration/supervision/QueueActive", true);
            mSupervisionAgentAutoLogin = ReadBoolValue(doc, "configuration/supervision/AgentAutoLogin", true);
            mSupervisionAgentStateMinDuration = ReadTimeSpanValue(doc, "configuration/supervision/AgentStateMinDuration", new TimeSpan(0, 0, 1));
            mContactKeepHistory = ReadBoolValue(doc, "configuration/supervision/ContactKeepHistory", false);
            // HH is the default parameter text when the node is missing.
            mContactKeepHistoryParameters = ReadStringValue(doc, "configuration/supervision/ContactKeepHistoryParameters", "HH");
            mSupervisionContactStateMinDuration = ReadTimeSpanValue(doc, "configuration/supervision/ContactStateMinDuration", new TimeSpan(0, 0, 1));
            mSupervisionDispatchStartDelay = ReadTimeSpanValue(doc, "configuration/supervision/DispatchStartDelay", new TimeSpan(0, 0, 1));
            mSupervisionDispatchItems = ReadBoolValue(doc, "configuration/supervision/DispatchItems", true);

            mSupervisionDispatchInterval = ReadTimeSpanValue(doc, "configuration/supervision/DispatchInterval/TimeSpan", new TimeSpan(0, 0, 1));
            // A result of exactly 1 second, whether defaulted or configured as 1000, triggers the
            // fallback to the DispatchInterval node itself, also in milliseconds. Example: with no
            // TimeSpan child and a DispatchInterval value of 500, the interval is half a second.
            if (mSupervisionDispatchInterval == new TimeSpan(0, 0, 1))
            {
                mSupervisionDispatchInterval = ReadTimeSpanValue(doc, "configuration/supervision/DispatchInterval", new TimeSpan(0, 0, 1));
            }
            else
            {
                // Reached when the TimeSpan child gave anything other than 1 second.
                MonitoringLog(string.Format("FAP-Supervision/DispatchInterval is not in TimeSpan value."), MonitoringLevel.Debug);
            }
            mSupervisionDispatchProductionInterval = ReadTimeSpanValue(doc, "configuration/supervision/DispatchProductionInterval/TimeSpan", new TimeSpan(0, 0, 60));
            mSupervisionDispatchProductionValueIsAgentFree = ReadBoolValue(doc, "configuration/supervision/DispatchProductionValueNotActiveAgents", true);

            // The bare DispatchPeakValueInterval value is whole seconds, default 300. Any other
            // number is used directly, so 120 gives 2 minutes. A value of 300, configured or
            // defaulted, looks the same as absence, so the TimeSpan child is then read in
            // milliseconds with a 300-second default.
            int intValue = ReadIntValue(doc, "configuration/supervision/DispatchPeakValueInterval", 300);
            if (intValue == 300)
            {
                mSupervisionDispatchPeakValueInterval = ReadTimeSpanValue(doc, "configuration/supervision/DispatchPeakValueInterval/TimeSpan", new TimeSpan(0, 0, 300));
            }
            else
            {
                mSupervisionDispatchPeakValueInterval = new TimeSpan(0, 0, intValue);
                MonitoringLog(string.Format("FAP-Supervision/DispatchPeakValueInterval is not in TimeSpan value."), MonitoringLevel.Debug);
            }
            mSupervisionDispatchPeakValue = ReadBoolValue(doc, "configuration/supervision/DispatchPeakValue", true);

            xNode = doc.SelectSingleNode("configuration/supervision/AutoStopQueueIvrAfterAgentProcessing");
            m_AutoStopQueueIvrAfterAgentProcessing = false;
            if (xNode != null)
            {
                try
                {
                    m_AutoStopQueueIvrAfterAgentProcessing = Convert.ToBoolean(xNode.Attributes[Globals.Values.cnValue].Value);
                }
                catch
                {
                }
            }
            MonitoringLog(String.Format("AutoStopQueueIvrAfterAgentProcessing = {0}", m_AutoStopQueueIvrAfterAgentProcessing), MonitoringLevel.Debug);

            xNode = doc.SelectSingleNode("configuration/supervision/SupPauseStateInfo");
            mSupPauseStateInfo = 1;
            if (xNode != null)
            {
                try
                {
                    mSupPauseStateInfo = Convert.ToInt32(xNode.Attributes[Globals.Values.cnValue].Value);
                }
                catch
                {
                }
            }
            MonitoringLog(String.Format("SupPauseStateInfo = {0}", mSupPauseStateInfo), MonitoringLevel.Debug);

            xNode = doc.SelectSingleNode("configuration/supervision/SupWaitingStateInfo");
            mSupWaitingStateInfo = 1;
            if (xNode != null)
            {
                try
                {
                    mSupWaitingStateInfo = Convert.ToInt32(xNode.Attributes[Globals.Values.cnValue].Value);
                }
                catch
                {
                }

            }
            MonitoringLog(String.Format("SupWaitingStateInfo = {0}", mSupWaitingStateInfo), MonitoringLevel.Debug);

            xNode = doc.SelectSingleNode("configuration/supervision/SupervisionNotInQueueTime");
            mSupervisionNotInQueueTime = 1000;
            if (xNode != null)
            {
                try
                {
                    mSupervisionNotInQueueTime = Convert.ToInt32(xNode.Attributes[Globals.Values.cnValue].Value);
                }
                catch
                {
                }

            }
            MonitoringLog(String.Format("SupervisionNotInQueueTime = {0}", mSupervisionNotInQueueTime), MonitoringLevel.Debug);

            xNode = doc.SelectSingleNode("configuration/supervision/SupervisionOnLogOutDeleteAgent");
            mSupervisionOnLogOutDeleteAgent = false;
            if (xNode != null)
            {
                try
                {
                    mSupervisionOnLogOutDeleteAgent = Convert.ToBoolean(xNode.Attributes[Globals.Values.cnValue].Value);
                }
                catch
                {
                }
            }
            MonitoringLog(String.Format("SupervisionOnLogOutDeleteAgent = {0}", mSupervisionOnLogOutDeleteAgent), MonitoringLevel.Debug);

            xNode = doc.SelectSingleNode("configuration/supervision/SupervisionOnLogOutDeleteAgentHistory");
            mSupervisionOnLogOutDeleteAgentHistory = false;
            if (xNode != null)
            {
                try
                {
                    mSupervisionOnLogOutDeleteAgentHistory = Convert.ToBoolean(xNode.Attributes[Globals.Values.cnValue].Value);
                }
                catch
                {
                }
            }
            MonitoringLog(String.Format("SupervisionOnLogOutDeleteAgentHistory = {0}", mSupervisionOnLogOutDeleteAgentHistory), MonitoringLevel.Debug);

            xNode = doc.SelectSingleNode("configuration/supervision/SupervisionSaveStateMachine");
            mSupervisionSaveStateMachine = true;
            if (xNode != null)
            {
                try
                {
                    mSupervisionSaveStateMachine = Convert.ToBoolean(xNode.Attributes[Globals.Values.cnValue].Value);
                }
                catch
                {
                }
            }
            MonitoringLog(String.Format("SupervisionSaveStateMachine = {0}", mSupervisionSaveStateMachine), MonitoringLevel.Debug);

            xNode = doc.SelectSingleNode("configuration/supervision/SupervisionLoginEventDelay");
            mSupervision_LoginEventDelay = 2000;
            if (xNode != null)
            {
                try
                {
                    mSupervision_LoginEventDelay = Convert.ToInt32(xNode.Attributes[Globals.Values.cnValue].Value);
                }
                catch
                {
                }
            }
            MonitoringLog(String.Format("SupervisionLoginEventDelay = {0}", mSupervision_LoginEventDelay), MonitoringLevel.Debug);

            xNode = doc.SelectSingleNode("configuration/supervision/StateMachineReset");
            // Defaults are set before the node check: the reset is active at 02:15, built from
            // hours 02 and minutes 15 of the HHMM text.
            m_StateMachineResetActive = true;
            mSupervisionStateMachineReset = "0215";
            m_StateMachineResetTime = new TimeSpan(Convert.ToInt16(mSupervisionStateMachineReset.Substring(0, 2)), Convert.ToInt16(mSupervisionStateMachineReset.Substring(2, 2)), 0);
            if (xNode != null)
            {
                try
                {
                    // A missing value attribute restores the 0215 text in the catch below, which
                    // then parses to 02:15.
                    mSupervisionStateMachineReset = xNode.Attributes[Globals.Values.cnValue].Value;
                }
                catch
                {
                    mSupervisionStateMachineReset = "0215";
                }
                try
                {
                    // Only the exact text OFF disables the reset. off or Off go to the HHMM
                    // branch, fail to parse and end in the catch.
                    if (mSupervisionStateMachineReset == "OFF")
                    {
                        m_StateMachineResetActive = false;
                        m_StateMachineResetTime = new TimeSpan();
                    }
                    else
                    {
                        m_StateMachineResetActive = true;
                        // The first four characters are read as HHMM, so 0330 gives 03:30 and
                        // characters after the fourth are ignored. Text shorter than four
                        // characters or with non-digits throws. Values are not range-checked, so
                        // 2590 becomes 1.02:30:00.
                        m_StateMachineResetTime = new TimeSpan(Convert.ToInt16(mSupervisionStateMachineReset.Substring(0, 2)), Convert.ToInt16(mSupervisionStateMachineReset.Substring(2, 2)), 0);
                    }
                }
                catch (Exception ee)
                {
                    // A parse failure keeps the reset active but at 00:00, not at the 02:15
                    // default, and logs the exception text.
                    m_StateMachineResetActive = true;
                    m_StateMachineResetTime = new TimeSpan(0, 0, 0);
                    MonitoringLog(String.Format("Exception in SupervisionStateMachineReset {0}: {1}", mSupervisionStateMachineReset, ee.ToString()), MonitoringLevel.Debug);
                }
            }

            MonitoringLog(String.Format("SupervisionStateMachineReset = {0}", mSupervisionStateMachineReset), MonitoringLevel.Debug);
            MonitoringLog(String.Format(">>> StateMachineResetActive = {0}", m_StateMachineResetActive), MonitoringLevel.Debug);
            MonitoringLog(String.Format(">>> StateMachineResetTime = {0}", m_StateMachineResetTime), MonitoringLevel.Debug);

            xNode = doc.SelectSingleNode("configuration/supervision/SystemProcessingTimeOut");
            // Defaults to 10 minutes; the configured integer is whole seconds, so 90 gives
            // 00:01:30.
            mSystemProcessingTimeOut = new TimeSpan(0, 10, 0);
            if (xNode != null)
            {
                try
                {
                    mSystemProcessingTimeOut = new TimeSpan(0, 0, Convert.ToInt32(xNode.Attributes[Globals.Values.cnValue].Value));
                }
                catch
                {
                }
            }
            MonitoringLog(String.Format("SystemProcessingTimeOut = {0}", mSystemProcessingTimeOut.ToString()), MonitoringLevel.Debug);

            // A candidate list is built so that the current one is replaced only when all eleven
            // entries parse.
            List<ContactState> aCsList = new List<ContactState>();
            bool aOK = true;

            // Eleven matches the number of defaults added in InitializeComponent; ContactState_0
            // through ContactState_10 are read.
            int aLenght = 11;

            for (int i = 0; i < aLenght; i++)
            {
                xNode = doc.SelectSingleNode("configuration/supervision/PriorityContactStateList/ContactState_" + i.ToString());
                if (xNode != null)
                {
                    try
                    {
                        // Enum.Parse is case-sensitive and also accepts numeric text, so CSRING or
                        // its underlying number works, while csring throws and stops the read.
                        aCsList.Add((ContactState)Enum.Parse(typeof(ContactState), xNode.Attributes[Globals.Values.cnValue].Value));
                    }
                    catch
                    {
                        aOK = false;
                        break;
                    }

                }
                else
                {
                    aOK = false;
                    break;
                }
            }

            // On any gap or bad name the previous list stays: the InitializeComponent default on
            // the first load, or the list from an earlier successful load or the setter.
            if (aOK)
            {
                mContactStateList = aCsList;
            }

            // Traces whichever list is current and reads indices 0 through 10, so it expects that
            // list to hold at least eleven entries.
            for (int i = 0; i < aLenght; i++)
            {
                MonitoringLog(String.Format("ContactState: {0} = {1}", mContactStateList[i].ToString(), i), MonitoringLevel.Debug);
            }

            xNode = doc.SelectSingleNode("configuration/supervision/IvrInfoPositive");
            // The Globals default applies when the node is absent or lacks a value attribute.
            m_IvrInfoPositive = Globals.Properties.cnIvrInfoPositiveDefaultValue;
            if (xNode != null)
            {
                try
                {
                    m_IvrInfoPositive = xNode.Attributes[Globals.Values.cnValue].Value;
                }
                catch
                {
                }
            }
            MonitoringLog(String.Format("IvrInfoPositive = {0}", m_IvrInfoPositive), MonitoringLevel.Debug);
        }
        #endregion public void GetConfig(string configFile)

        #region private string Transform(string val)
        /// <summary>
        /// Maps a provider name, compared after upper-casing, to the matching Globals.cnDBEvents
        /// constant. A null argument throws, which the callers' try blocks absorb by keeping their
        /// defaults.
        /// </summary>
        private string Transform(string val)
        {
            string result = "";
            switch (val.ToUpper())
            {
                case Globals.cnSQLODBC:
                    result = Globals.cnDBEventsODBC;
                    break;
                case Globals.cnSQLOLEDB:
                    result = Globals.cnDBEventsOLEDB;
                    break;
                case Globals.cnSQLSQL:
                    result = Globals.cnDBEventsMSSQL;
                    break;
                case Globals.cnSQLORACLE:
                    result = Globals.cnDBEventsORACLE;
                    break;
                // Unrecognised text passes through as written, not upper-cased.
                default:
                    result = val;
                    break;
            }
            return result;
        }
        #endregion private string Transform(string val)

        #region public void MonitoringLog(string text, MonitoringLevel monLevel)
        /// <summary>
        /// While mDC is true, every level is logged under CfgLog. Otherwise only Error and Critical
        /// are logged, under the AppServerCore.CrEvs.Cfg category. Every call in this class uses
        /// Debug, so with DebugActive false they log nothing.
        /// </summary>
        public void MonitoringLog(string text, MonitoringLevel monLevel)
        {
            if (mDC)
            {
                // Reading Monitoring here creates and caches the logger on first use if none was
                // resolved yet.
                Monitoring.Log(text, ElmeVexConfig.CfgLog, monLevel);
            }
            else if ((monLevel == MonitoringLevel.Error) || (monLevel == MonitoringLevel.Critical))
            {
                Monitoring.Log(text, "AppServerCore.CrEvs.Cfg", monLevel);
            }
        }
        #endregion public void MonitoringLog(string text, MonitoringLevel monLevel)
    }
}
