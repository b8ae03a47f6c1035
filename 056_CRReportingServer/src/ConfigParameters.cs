/*
 * Loads the reporting server's settings from an XML configuration file into private fields, which
 * get/set properties expose. GetConfig loads the document, then reads each setting from a
 * configuration/appSettings/add element chosen by its key attribute. It reads them through
 * ReadBoolValue, ReadIntValue, ReadStringValue and ReadTimeSpanValue; each keeps a supplied
 * default when the node is absent or its value attribute is missing or unparsable, and logs the
 * outcome through MonitoringLog. Database type settings pass through GetDbTypeString, which turns
 * short aliases into assembly-qualified type names. Some defaults depend on values read earlier,
 * so the order of reads in GetConfig matters.
 */
using System;
using System.Data;
using System.Threading;

using ZalriRex.ApplicationServer.Diagnostics;

using System.Xml;
using ZalriRex.Data;


namespace CRReportingServer
{
	/// <summary>
	/// ConfigParameters.
	/// </summary>
    public class ConfigParameters : IConfigParameters
    {
        /// <summary>
        /// Path given to the constructor; the parameterless GetConfig overload reloads from it.
        /// </summary>
        private string _ConfigFile;

        /// <summary>
        /// When read is false, every property keeps its field initial value (false, 0, null, or
        /// empty for Version) until GetConfig is called. When read is true, the file is loaded at
        /// once, and any exception from XmlDocument.Load leaves the constructor.
        /// </summary>
        public ConfigParameters(string configFile, bool read)
        {
            InitializeComponent();
            _ConfigFile = configFile;
            if (read)
            {
                this.GetConfig(_ConfigFile);
            }
        }

        public void InitializeComponent()
        {
        }

        /// <summary>
        /// Cache behind the Monitoring property; it stays null until the first get or an explicit
        /// set.
        /// </summary>
        ZalriRex.ApplicationServer.Diagnostics.IMonitoring _Monitoring = null;
        public ZalriRex.ApplicationServer.Diagnostics.IMonitoring Monitoring
        {
            get
            {
                // First looks for an object the host stored in the current AppDomain under the key
                // "Monitoring". If none is there, or it does not implement IMonitoring, the `as`
                // cast leaves the field null.
                if(_Monitoring == null)
                {
                    _Monitoring = AppDomain.CurrentDomain.GetData("Monitoring") as ZalriRex.ApplicationServer.Diagnostics.IMonitoring;
                }

                // Fallback: builds the trace monitor by reflection from its assembly-qualified
                // name. If that type cannot be resolved, Type.GetType returns null and
                // Activator.CreateInstance throws, so the getter throws instead of returning null.
                if(_Monitoring == null)
                {
                    _Monitoring = Activator.CreateInstance(Type.GetType("ZalriRex.ApplicationServer.Diagnostics.TraceMonitoring, CrAppServer")) as ZalriRex.ApplicationServer.Diagnostics.IMonitoring;
                    // MonitoringLevel is combined with bitwise OR, so it is used as a flag set;
                    // this mask turns on Debug, Information, Warning and Error, but not Critical.
                    _Monitoring.LogLevel = ZalriRex.ApplicationServer.Diagnostics.MonitoringLevel.Debug | ZalriRex.ApplicationServer.Diagnostics.MonitoringLevel.Information | ZalriRex.ApplicationServer.Diagnostics.MonitoringLevel.Warning | ZalriRex.ApplicationServer.Diagnostics.MonitoringLevel.Error;
                    
                }

                return _Monitoring;
            }
            // Replaces the cached instance. Assigning null makes the next get resolve the monitor
            // again from the AppDomain or by reflection.
            set
            {
                _Monitoring = value;
            }
        }

        // Get or sets botdebug level bit debug
        public bool DebugLevelDebug
        {
            get { return m_DebugLevelDebug; }
            set { m_DebugLevelDebug = value; }
        }

        // Get or sets botdebug level bit info
        public bool DebugLevelInfo
        {
            get { return m_DebugLevelInfo; }
            set { m_DebugLevelInfo = value; }
        }

        // Get or sets botdebug level bit warning
        public bool DebugLevelWarning
        {
            get { return m_DebugLevelWarning; }
            set { m_DebugLevelWarning = value; }
        }

        // Get or sets botdebug level error
        public bool DebugLevelError
        {
            get { return m_DebugLevelError; }
            set { m_DebugLevelError = value; }
        }

        // Get or sets botdebug level critical
        public bool DebugLevelCritical
        {
            get { return m_DebugLevelCritical; }
            set { m_DebugLevelCritical = value; }
        }

        // Get or sets the type of the EventDB
        public string EventDbType
        {
            get { return m_EventDbType; }
            set
            {
                m_EventDbType = value;
            }
        }

        // Get or sets the connect string to the eventdatabase
        public ZalriRex.Data.DBConnectionProperties EventDbConnectionString
        {
            // Built by GetConfig from the raw connection string, which is read with hideValue set,
            // so the string itself never reaches the log.
            get { return m_EventDbConnectionString; }
            set { m_EventDbConnectionString = value; }
        }

        // Get or sets the event database timeout time
        public int EventDbTimeOut
        {
            // GetConfig defaults this to 60 * 60 = 3600 when the key is absent or not an integer;
            // this class applies no unit to the number.
            get { return m_EventDbTimeOut; }
            set { m_EventDbTimeOut = value; }
        }

        // Get or sets the eventdatabase update flag
        public bool EventDatabaseUpdate
        {
            get { return m_EventDatabaseUpdate; }
            set { m_EventDatabaseUpdate = value; }
        }

        /// <summary>
        /// GetConfig defaults this to false, unlike most flags here, which default to true.
        /// </summary>
        public bool EventMultiTable
        {
            get { return m_EventMultiTable; }
            set { m_EventMultiTable = value; }
        }

        /// <summary>
        /// Holds the type name after GetDbTypeString has run, so "oracle" in the file is stored as
        /// "ZalriRex.Data.OracleDatalink, CRDatalink"; any other text is stored as written.
        /// </summary>
        public string ReportingDbType
        {
            get { return m_ReportingDbType; }
            set
            {
                m_ReportingDbType = value;
            }
        }

        // Get or sets the connect string to the report database
        public ZalriRex.Data.DBConnectionProperties ReportingDbConnectionString
        {
            get { return m_ReportingDbConnectionString; }
            set { m_ReportingDbConnectionString = value; }
        }

        /// <summary>
        /// GetConfig reads only a connection string and an update flag for this database; it has no
        /// type setting of its own.
        /// </summary>
        public ZalriRex.Data.DBConnectionProperties BelnoliaReportingDbConnectionString
        {
            get { return m_BelnoliaReportingDbConnectionString; }
            set { m_BelnoliaReportingDbConnectionString = value; }
        }

        // Get or sets the report database timeout time
        public int ReportingDbTimeOut
        {
            get { return m_ReportingDbTimeOut; }
            set { m_ReportingDbTimeOut = value; }
        }

        // Get or sets the reportingdatabase update flag
        public bool ReportingDatabaseUpdate
        {
            get { return m_ReportingDatabaseUpdate; }
            set { m_ReportingDatabaseUpdate = value; }
        }

        public bool BelnoliaReportingDatabaseUpdate
        {
            get { return m_BelnoliaReportingDatabaseUpdate; }
            set { m_BelnoliaReportingDatabaseUpdate = value; }
        }

        // Get or sets the connect string to the admin database
        public ZalriRex.Data.DBConnectionProperties AdminConnectionProperties
        {
            get { return m_AdminConnectionProperties; }
            set { m_AdminConnectionProperties = value; }
        }

        // Get or sets the connect string to the agenda database
        public ZalriRex.Data.DBConnectionProperties AgendaConnectionString
        {
            get { return m_AgendaConnectionString; }
            set { m_AgendaConnectionString = value; }
        }

        public ZalriRex.Data.DBConnectionProperties MailsConnectionProperties
        {
            get { return m_MailsConnectionProperties; }
            set { m_MailsConnectionProperties = value; }
        }

        /// <summary>
        /// The four name/prefix settings default in GetConfig to "Admin", "Mail", "Data_" and
        /// "Agenda_"; a value="" attribute in the file yields an empty string, not the default.
        /// </summary>
        public string AdminDbNameAndPrefix
        {
            get { return m_AdminDbNameAndPrefix; }
            set { m_AdminDbNameAndPrefix = value; }
        }

        public string MailsDbNameAndPrefix
        {
            get { return m_MailsDbNameAndPrefix; }
            set { m_MailsDbNameAndPrefix = value; }
        }

        public string CampaignsDbNameAndPrefix
        {
            get { return m_CampaignsDbNameAndPrefix; }
            set { m_CampaignsDbNameAndPrefix = value; }
        }

        public string AgendaDbNameAndPrefix
        {
            get { return m_AgendaDbNameAndPrefix; }
            set { m_AgendaDbNameAndPrefix = value; }
        }

        public string ZalriRexReportName
        {
            get { return m_ZalriRexReportName; }
            set { m_ZalriRexReportName = value; }
        }

        public bool RecordingDbScriptUpdate
        {
            get { return m_RecordingDbScriptUpdate; }
            set { m_RecordingDbScriptUpdate = value; }
        }

        public bool CommonDbScriptUpdate
        {
            get { return m_CommonDbScriptUpdate; }
            set { m_CommonDbScriptUpdate = value; }
        }

        public bool AgendaDbScriptUpdate
        {
            get { return m_AgendaDbScriptUpdate; }
            set { m_AgendaDbScriptUpdate = value; }
        }

        // Get or sets the amount if event to load on a thread
        public int EventLoadingAmount
        {
            // GetConfig defaults this to 20000.
            get { return m_EventLoadingAmount; }
            set { m_EventLoadingAmount = value; }
        }

        // Get or sets the waittime if there are no events in the queue
        public int EventLoadingCycle
        {
            // GetConfig defaults the loading-cycle group to Cycle 10000, Max 60000, IncreaseTime
            // 5000 and Tries 5. Nothing here checks that Cycle is at most Max or that the values
            // are positive, so 0 or a negative number from the file passes through unchanged.
            get { return m_EventLoadingCycle; }
            set { m_EventLoadingCycle = value; }
        }

        // Get or sets the waittime if there are no events in the queue
        public int EventLoadingCycleMax
        {
            get { return m_EventLoadingCycleMax; }
            set { m_EventLoadingCycleMax = value; }
        }

        // Get or sets the waittime if there are no events in the queue
        public int EventLoadingCycleIncreaseTime
        {
            get { return m_EventLoadingCycleIncreaseTime; }
            set { m_EventLoadingCycleIncreaseTime = value; }
        }

        public int EventLoadingCycleTries
        {
            get { return m_EventLoadingCycleTries; }
            set { m_EventLoadingCycleTries = value; }
        }

        /// <summary>
        /// Read in milliseconds mode with a default of 60 seconds; a file value of 500 gives half a
        /// second.
        /// </summary>
        public TimeSpan EventSqlQueryWrnTime
        {
            get { return m_EventSqlQueryWrnTime; }
            set { m_EventSqlQueryWrnTime = value; }
        }

        /// <summary>
        /// Filled from the key ThreadPriorityEventPooling, not from a key matching this property's
        /// name.
        /// </summary>
        public ThreadPriority EventLoadingPriority
        {
            get { return m_EventLoadingPriority; }
            set { m_EventLoadingPriority = value; }
        }

        // Get or sets the version is set for the SQL versio other then default
        public string Version
        {
            // The 'version' setting also passes through GetDbTypeString, so an alias such as "sql"
            // is replaced by a datalink type name. Whether this value is empty decides the
            // defaults of Statemachine_InsertInToAgentStates and
            // Statemachine_InsertInToAgentActions.
            get { return m_Version; }
            set { m_Version = value; }
        }

        public bool AutoStopQueueIvrAfterAgentProcessing
        {
            get { return m_AutoStopQueueIvrAfterAgentProcessing; }
            set { m_AutoStopQueueIvrAfterAgentProcessing = value; }
        }

        /// <summary>
        /// Read in seconds mode, unlike the other TimeSpan settings: a file value of 30 gives 30
        /// seconds. The default is 10 minutes.
        /// </summary>
        public TimeSpan SystemProcessingTimeOut
        {
            get { return m_SystemProcessingTimeOut; }
            set { m_SystemProcessingTimeOut = value; }
        }

        public bool Statemachine_QualificationToTopic
        {
            get { return m_Statemachine_QualificationToTopic; }
            set { m_Statemachine_QualificationToTopic = value; }
        }

        public bool Statemachine_QualificationToTopicOnlyLastOne
        {
            get { return m_Statemachine_QualificationToTopicOnlyLastOne; }
            set { m_Statemachine_QualificationToTopicOnlyLastOne = value; }
        }

        public bool UseMemoAsTopic
        {
            get { return m_UseMemoAsTopic; }
            set { m_UseMemoAsTopic = value; }
        }

        public bool Statemachine_AutologinAgent
        {
            get { return m_Statemachine_AutologinAgent; }
            set { m_Statemachine_AutologinAgent = value; }
        }

        public bool Statemachine_InsertInToAgentStat
        {
            get { return m_Statemachine_InsertInToAgentStat; }
            set { m_Statemachine_InsertInToAgentStat = value; }
        }

        /// <summary>
        /// Defaults to true only when Version is non-empty at the time GetConfig reads this key;
        /// Statemachine_InsertInToAgentActions follows the same rule.
        /// </summary>
        public bool Statemachine_InsertInToAgentStates
        {
            get { return m_Statemachine_InsertInToAgentStates; }
            set { m_Statemachine_InsertInToAgentStates = value; }
        }

        public bool Statemachine_InsertInToAgentActions
        {
            get { return m_Statemachine_InsertInToAgentActions; }
            set { m_Statemachine_InsertInToAgentActions = value; }
        }

        public bool SaveIvrInfo
        {
            get { return m_SaveIvrInfo; }
            set { m_SaveIvrInfo = value; }
        }

        /// <summary>
        /// Read in milliseconds with a default of 2 seconds, so a file value of 2000 equals the
        /// default.
        /// </summary>
        public TimeSpan Statemachine_LoginEventDelay
        {
            get { return m_Statemachine_LoginEventDelay; }
            set { m_Statemachine_LoginEventDelay = value; }
        }

        /// <summary>
        /// Among the Calculate...UseContact flags, GetConfig defaults the Ivr and Queue ones to
        /// true and the Online, WrapUp, OnHold and Preview ones to false.
        /// </summary>
        public bool CalculateIvrTimeUseContact
        {
            get { return m_CalculateIvrTimeUseContact; }
            set { m_CalculateIvrTimeUseContact = value; }
        }

        public bool CalculateQueueTimeUseContact
        {
            get { return m_CalculateQueueTimeUseContact; }
            set { m_CalculateQueueTimeUseContact = value; }
        }

        public bool CalculateOnlineTimeUseContact
        {
            get { return m_CalculateOnlineTimeUseContact; }
            set { m_CalculateOnlineTimeUseContact = value; }
        }

        public bool CalculateWrapUpTimeUseContact
        {
            get { return m_CalculateWrapUpTimeUseContact; }
            set { m_CalculateWrapUpTimeUseContact = value; }
        }

        public bool CalculatePreviewTimeUseContact
        {
            get { return m_CalculatePreviewTimeUseContact; }
            set { m_CalculatePreviewTimeUseContact = value; }
        }

        public bool CalculateOnHoldTimeUseContact
        {
            get { return m_CalculateOnHoldTimeUseContact; }
            set { m_CalculateOnHoldTimeUseContact = value; }
        }

        /// <summary>
        /// Filled from the key Processing_AddReconnectToSetupDuration; a key named after this
        /// property would not be read.
        /// </summary>
        public bool Processing_UseVoiceReconnectForSetup
        {
            get { return m_Processing_UseVoiceReconnectForSetup; }
            set { m_Processing_UseVoiceReconnectForSetup = value; }
        }

        public bool OverwriteMemoWhenEmpty
        {
            get { return m_OverwriteMemoWhenEmpty; }
            set { m_OverwriteMemoWhenEmpty = value; }
        }

        public bool WriteLogEvents
        {
            get { return m_WriteLogEvents; }
            set { m_WriteLogEvents = value; }
        }

        public bool AgentSplitWaitingVoiceState
        {
            get { return m_AgentSplitWaitingVoiceState; }
            set { m_AgentSplitWaitingVoiceState = value; }
        }

        /// <summary>
        /// Takes the first node matching the XPath, relative to the document root. A missing node
        /// keeps the default. If the value attribute is absent, the null dereference is caught and
        /// the default is kept.
        /// </summary>
        public bool ReadBoolValue(XmlDocument doc, string node, bool defaultValue)
        {
            
            XmlNode attNode = doc.SelectSingleNode(node);
            bool ret = defaultValue;
            if (attNode != null)
            {
                try
                {
                    // Convert.ToBoolean accepts "true"/"false" in any letter case, with
                    // surrounding whitespace. Values such as "1" or "yes" throw, and the default
                    // is kept.
                    ret = Convert.ToBoolean(attNode.Attributes["value"].Value);
                }
                catch
                {
                }
            }
            // Logs the final value with the XPath first, for example "Config
            // configuration/appSettings/add[@key='X']:True". The line looks the same whether the
            // value came from the file or from the default.
            MonitoringLog(string.Format("Config {1}:{0}", ret.ToString(),node), MonitoringLevel.Information);
            return ret;
        }

        /// <summary>
        /// Shorthand for the milliseconds form of ReadTimeSpanValue.
        /// </summary>
        public TimeSpan ReadTimeSpanValue(XmlDocument doc, string node, TimeSpan defaultValue)
        {
            return ReadTimeSpanValue(doc, node, defaultValue, false);
        }

        /// <summary>
        /// The value attribute is one integer whose unit depends on useSeconds: "120" gives two
        /// minutes when true and 120 milliseconds when false. A decimal such as "1.5" fails
        /// Convert.ToInt32, and the default is kept. Negative numbers give negative TimeSpans
        /// without complaint.
        /// </summary>
        public TimeSpan ReadTimeSpanValue(XmlDocument doc, string node, TimeSpan defaultValue, bool useSeconds)
        {

            XmlNode attNode = doc.SelectSingleNode(node);
            TimeSpan ret = defaultValue;
            if (attNode != null)
            {
                try
                {
                    if (useSeconds)
                    {
                        ret = new TimeSpan(0, 0, Convert.ToInt32(attNode.Attributes["value"].Value));
                    }
                    else
                    {
                        ret = new TimeSpan(0, 0, 0, 0, Convert.ToInt32(attNode.Attributes["value"].Value));
                    }
                }
                catch
                {
                }
            }
            // Always logs TotalMilliseconds, so a seconds-mode value of 30 appears in the log as
            // 30000.
            MonitoringLog(string.Format("Config {1}:{0}", ret.TotalMilliseconds.ToString(), node), MonitoringLevel.Information);
            return ret;
        }

        /// <summary>
        /// Logs the value itself; use the four-argument overload with hideValue set for anything
        /// that must stay out of the log.
        /// </summary>
        public string ReadStringValue(XmlDocument doc, string node, string defaultValue)
        {
            return ReadStringValue(doc, node, defaultValue, false);
        }

        /// <summary>
        /// With hideValue set, only the extraInfo text is logged, never the string. An absent node
        /// keeps the initial "No string value found" text. A missing value attribute is caught and
        /// keeps the default. An empty value="" counts as found and returns "".
        /// </summary>
        public string ReadStringValue(XmlDocument doc, string node, string defaultValue, bool hideValue)
        {
            XmlNode attNode = doc.SelectSingleNode(node);
            string ret = defaultValue;
            string extraInfo = "No string value found !!!!";
            if (attNode != null)
            {
                try
                {
                    ret = attNode.Attributes["value"].Value;
                    extraInfo = "String value found.";
                }
                catch
                {
                    extraInfo = "No string value found !!!!";
                }
            }
            if (hideValue)
            {
                MonitoringLog(string.Format("Config {1}:{0}", extraInfo, node), MonitoringLevel.Information);
            }
            else
            {
                // Calls ToString on the result, so with hideValue false the defaultValue must not
                // be null when the key can be missing.
                MonitoringLog(string.Format("Config {1}:{0}", ret.ToString(), node), MonitoringLevel.Information);
            }
            return ret;
        }

        /// <summary>
        /// Convert.ToInt32 parses the attribute with the current culture and integer style. "1,000"
        /// or "10.0" throw, and so do numbers outside the int range through OverflowException. All
        /// of these are caught, leaving the default, for example 20000 for EventLoadingAmount.
        /// </summary>
        public int ReadIntValue(XmlDocument doc, string node, int defaultValue)
        {

            XmlNode attNode = doc.SelectSingleNode(node);
            int ret = defaultValue;
            if (attNode != null)
            {
                try
                {
                    ret = Convert.ToInt32(attNode.Attributes["value"].Value);
                }
                catch
                {
                }
            }
            MonitoringLog(string.Format("Config {1}:{0}", ret.ToString(), node), MonitoringLevel.Information);
            return ret;
        }

        /// <summary>
        /// Reloads from the path given to the constructor. Fields are overwritten one by one, so
        /// while it runs the properties hold a mix of old and new values.
        /// </summary>
        public void GetConfig()
        {
            GetConfig(_ConfigFile);
        }

        /// <summary>
		/// Get the config file
		/// </summary>
		/// <param name="configFile">Xml file path</param>
        public void GetConfig(string configFile)
        {
            MonitoringLog("--->> Loading reporting server config...", MonitoringLevel.Information);

            XmlDocument doc = new XmlDocument();
            // A null XmlResolver stops Load from fetching external DTDs or entities that the file
            // references.
            doc.XmlResolver = null;
            // A missing file or malformed XML throws here, before any field is assigned, and the
            // exception leaves GetConfig uncaught.
            doc.Load(configFile);
            // Reused below to hold the thread priority text before it is parsed.
            string extra = "";

            // debug options
            m_DebugLevelDebug = ReadBoolValue(doc, "configuration/appSettings/add[@key='DebugLevelDebug']", true);
            m_DebugLevelInfo = ReadBoolValue(doc, "configuration/appSettings/add[@key='DebugLevelInfo']", true);
            m_DebugLevelWarning = ReadBoolValue(doc, "configuration/appSettings/add[@key='DebugLevelWarning']", true);
            m_DebugLevelError = ReadBoolValue(doc, "configuration/appSettings/add[@key='DebugLevelError']", true);
            m_DebugLevelCritical = ReadBoolValue(doc, "configuration/appSettings/add[@key='DebugLevelCritical']", true);
            // The key DebugGlobal feeds m_Debug_Global. MonitoringLog checks none of these debug
            // flags; it uses _DebugActive.
            m_Debug_Global = ReadBoolValue(doc, "configuration/appSettings/add[@key='DebugGlobal']", true);

            // database options
            m_Version = GetDbTypeString(ReadStringValue(doc, "configuration/appSettings/add[@key='version']", String.Empty));
            // The default is already a full type name, so GetDbTypeString returns it unchanged
            // through its default branch.
            m_EventDbType = GetDbTypeString(ReadStringValue(doc, "configuration/appSettings/add[@key='EventDatabaseType']", "ZalriRex.Data.SQLDatalink, CRDatalink"));
            // Read with hideValue set. When the key is absent, DBConnectionProperties is built
            // from an empty string instead of the property staying null.
            m_EventDbConnectionString = new ZalriRex.Data.DBConnectionProperties(ReadStringValue(doc, "configuration/appSettings/add[@key='EventDatabaseConnectionString']", "", true));
            m_EventMultiTable = ReadBoolValue(doc, "configuration/appSettings/add[@key='EventDatabaseMultiTable']", false);
            // 60 * 60 = 3600, the same default as ReportingDatabaseTimeOut.
            m_EventDbTimeOut = ReadIntValue(doc, "configuration/appSettings/add[@key='EventDatabaseTimeOut']", 60 * 60);
            m_EventDatabaseUpdate = ReadBoolValue(doc, "configuration/appSettings/add[@key='EventDatabaseUpdate']", true);

            m_ReportingDbType = GetDbTypeString(ReadStringValue(doc, "configuration/appSettings/add[@key='ReportingDatabaseType']", "ZalriRex.Data.SQLDatalink, CRDatalink"));
            m_ReportingDbConnectionString = new ZalriRex.Data.DBConnectionProperties(ReadStringValue(doc, "configuration/appSettings/add[@key='ReportingDatabaseConnectionString']", "", true));
            m_ReportingDbTimeOut = ReadIntValue(doc, "configuration/appSettings/add[@key='ReportingDatabaseTimeOut']", 60 * 60);
            m_ReportingDatabaseUpdate = ReadBoolValue(doc, "configuration/appSettings/add[@key='ReportingDatabaseUpdate']", true);

            // Has no type key; only this connection string and the update flag below are read for
            // this database.
            m_BelnoliaReportingDbConnectionString = new ZalriRex.Data.DBConnectionProperties(ReadStringValue(doc, "configuration/appSettings/add[@key='BelnoliaReportingDatabaseConnectionString']", "", true));
            m_BelnoliaReportingDatabaseUpdate = ReadBoolValue(doc, "configuration/appSettings/add[@key='BelnoliaReportingDatabaseUpdate']", true);

            m_AdminConnectionProperties = new ZalriRex.Data.DBConnectionProperties(ReadStringValue(doc, "configuration/appSettings/add[@key='AdminDatabaseConnectionString']", "", true));
            m_MailsConnectionProperties = new ZalriRex.Data.DBConnectionProperties(ReadStringValue(doc, "configuration/appSettings/add[@key='MailsDatabaseConnectionString']", "", true));
            m_AgendaConnectionString = new ZalriRex.Data.DBConnectionProperties(ReadStringValue(doc, "configuration/appSettings/add[@key='AgendaConnectionString']", "", true));
            m_AdminDbNameAndPrefix = ReadStringValue(doc, "configuration/appSettings/add[@key='AdminDbNameAndPrefix']", "Admin");
            m_MailsDbNameAndPrefix = ReadStringValue(doc, "configuration/appSettings/add[@key='MailsDbNameAndPrefix']", "Mail");
            m_CampaignsDbNameAndPrefix = ReadStringValue(doc, "configuration/appSettings/add[@key='CampaignsDbNameAndPrefix']", "Data_");
            m_AgendaDbNameAndPrefix = ReadStringValue(doc, "configuration/appSettings/add[@key='AgendaDbNameAndPrefix']", "Agenda_");

            // Defaults to "ZalriRexReport" when the key is absent.
            m_ZalriRexReportName = ReadStringValue(doc, "configuration/appSettings/add[@key='ZalriRexReportName']", "ZalriRexReport");

            // These three script-update flags all default to true.
            m_RecordingDbScriptUpdate = ReadBoolValue(doc, "configuration/appSettings/add[@key='RecordingDbScriptUpdate']", true);
            m_CommonDbScriptUpdate = ReadBoolValue(doc, "configuration/appSettings/add[@key='CommonDbScriptUpdate']", true);
            m_AgendaDbScriptUpdate = ReadBoolValue(doc, "configuration/appSettings/add[@key='AgendaDbScriptUpdate']", true);

            // event loading options
            m_EventLoadingAmount = ReadIntValue(doc, "configuration/appSettings/add[@key='EventLoadingAmount']", 20000);
            m_EventLoadingCycle = ReadIntValue(doc, "configuration/appSettings/add[@key='EventLoadingCycle']", 10000);
            m_EventLoadingCycleMax = ReadIntValue(doc, "configuration/appSettings/add[@key='EventLoadingCycleMax']", 60000);
            m_EventLoadingCycleIncreaseTime = ReadIntValue(doc, "configuration/appSettings/add[@key='EventLoadingCycleIncreaseTime']", 5000);
            m_EventLoadingCycleTries = ReadIntValue(doc, "configuration/appSettings/add[@key='EventLoadingCycleTries']", 5);
            // Milliseconds mode, default 60 seconds.
            m_EventSqlQueryWrnTime = ReadTimeSpanValue(doc, "configuration/appSettings/add[@key='EventSqlQueryWrnTime']", new TimeSpan(0, 0, 60));

            // Read as text first and parsed below. Enum.Parse is case-sensitive here, so
            // "belownormal" throws and falls back to BelowNormal. A numeric string such as "9"
            // parses to that number even though it names no defined priority.
            extra = ReadStringValue(doc, "configuration/appSettings/add[@key='ThreadPriorityEventPooling']", "BelowNormal");
            try
            {
                m_EventLoadingPriority = (ThreadPriority)Enum.Parse(typeof(ThreadPriority), extra);
            }
            catch
            {
                m_EventLoadingPriority = ThreadPriority.BelowNormal;
            }
            m_AutoStopQueueIvrAfterAgentProcessing = ReadBoolValue(doc, "configuration/appSettings/add[@key='AutoStopQueueIvrAfterAgentProcessing']", false);
            // The only read in seconds mode; its default is 10 minutes.
            m_SystemProcessingTimeOut = ReadTimeSpanValue(doc, "configuration/appSettings/add[@key='SystemProcessingTimeOut']", new TimeSpan(0, 10, 0), true);
            m_Statemachine_QualificationToTopic = ReadBoolValue(doc, "configuration/appSettings/add[@key='Statemachine_QualificationToTopic']", true);
            m_Statemachine_QualificationToTopicOnlyLastOne = ReadBoolValue(doc, "configuration/appSettings/add[@key='Statemachine_QualificationToTopicOnlyLastOne']", true);
            m_UseMemoAsTopic = ReadBoolValue(doc, "configuration/appSettings/add[@key='UseMemoAsTopic']", false);
            m_Statemachine_AutologinAgent = ReadBoolValue(doc, "configuration/appSettings/add[@key='Statemachine_AutologinAgent']", true);
            m_Statemachine_InsertInToAgentStat = ReadBoolValue(doc, "configuration/appSettings/add[@key='Statemachine_InsertInToAgentStat']", true);
            // Must stay after the version read at the top of the database block. Its default
            // depends on m_Version, and an earlier read would see the empty initial value or, on a
            // reload, the previous file's version.
            m_Statemachine_InsertInToAgentStates = ReadBoolValue(doc, "configuration/appSettings/add[@key='Statemachine_InsertInToAgentStates']", !String.IsNullOrEmpty(m_Version));
            m_Statemachine_InsertInToAgentActions = ReadBoolValue(doc, "configuration/appSettings/add[@key='Statemachine_InsertInToAgentActions']", !String.IsNullOrEmpty(m_Version));
            // The key name differs from the field name; see Processing_UseVoiceReconnectForSetup.
            m_Processing_UseVoiceReconnectForSetup = ReadBoolValue(doc, "configuration/appSettings/add[@key='Processing_AddReconnectToSetupDuration']", true);
            m_SaveIvrInfo = ReadBoolValue(doc, "configuration/appSettings/add[@key='SaveIvrInfo']", false);
            // Milliseconds mode, default 2 seconds.
            m_Statemachine_LoginEventDelay = ReadTimeSpanValue(doc, "configuration/appSettings/add[@key='Statemachine_LoginEventDelay']", new TimeSpan(0, 0, 2));
            m_CalculateIvrTimeUseContact = ReadBoolValue(doc, "configuration/appSettings/add[@key='CalculateIvrTimeUseContact']", true);
            m_CalculateQueueTimeUseContact = ReadBoolValue(doc, "configuration/appSettings/add[@key='CalculateQueueTimeUseContact']", true);
            m_CalculateOnlineTimeUseContact = ReadBoolValue(doc, "configuration/appSettings/add[@key='CalculateOnlineTimeUseContact']", false);
            m_CalculateWrapUpTimeUseContact = ReadBoolValue(doc, "configuration/appSettings/add[@key='CalculateWrapUpTimeUseContact']", false);
            m_CalculateOnHoldTimeUseContact = ReadBoolValue(doc, "configuration/appSettings/add[@key='CalculateOnHoldTimeUseContact']", false);
            m_CalculatePreviewTimeUseContact = ReadBoolValue(doc, "configuration/appSettings/add[@key='CalculatePreviewTimeUseContact']", false);
            m_OverwriteMemoWhenEmpty = ReadBoolValue(doc, "configuration/appSettings/add[@key='OverwriteMemoWhenEmpty']", true);
            m_WriteLogEvents = ReadBoolValue(doc, "configuration/appSettings/add[@key='WriteLogEvents']", true);
            m_AgentSplitWaitingVoiceState = ReadBoolValue(doc, "configuration/appSettings/add[@key='AgentSplitWaitingVoiceState']", false);
            // Exposed only through the read-only StateMachineFolder property; the default is
            // "StateMachine".
            m_StateMachineFolder = ReadStringValue(doc, "configuration/appSettings/add[@key='StateMachineFolder']", "StateMachine");
        }

        /// <summary>
        /// Uppercases the input, so aliases match in any case: "Oracle" and "ORACLE" both map to
        /// the Oracle datalink. Any other text, including an empty string and full type names, is
        /// returned as given. A null argument would throw at ToUpper.
        /// </summary>
        private string GetDbTypeString(string dbType)
        {
            string ret = "";
            switch (dbType.ToUpper())
            {
                case "SQL":
                    ret = "ZalriRex.Data.SQLDatalink, CRDatalink";
                    break;
                case "ORACLE":
                    ret = "ZalriRex.Data.OracleDatalink, CRDatalink";
                    break;
                case "OLEDB":
                    ret = "ZalriRex.Data.OleDBDatalink, CRDatalink";
                    break;
                case "FLAT":
                    ret = "ZalriRex.Data.DatalinkFlatFile, CRDatalink";
                    break;
                default:
                    ret = dbType;
                    break;
            }
            return ret;
        }

        /// <summary>
        /// MonitoringLog
        /// </summary>
        /// <param name="text"></param>
        public void MonitoringLog(string text, MonitoringLevel monLevel)
        {
            // When _DebugActive is true, every level is logged under the source "EventServer".
            // Otherwise only a level exactly equal to Error or Critical is logged, under
            // "EventServer!"; a combined value such as Error | Warning fails both comparisons.
            // Reading Monitoring may build the fallback monitor on first use.
            if (_DebugActive)
            {
                Monitoring.Log(text, "EventServer", monLevel);
            }
            else
            {
                if (monLevel == MonitoringLevel.Error || monLevel == MonitoringLevel.Critical)
                {
                    Monitoring.Log(text, "EventServer!", monLevel);
                }
            }
        }

        /// <summary>
        /// Only this initializer sets it; nothing in this class changes it, so MonitoringLog logs
        /// at every level.
        /// </summary>
        private bool _DebugActive = true;
        /// <summary>
        /// Starts empty, so Version returns an empty string before GetConfig runs.
        /// </summary>
        private string m_Version = String.Empty;
        // debug leven
        private bool m_DebugLevelDebug;
        private bool m_DebugLevelInfo;
        private bool m_DebugLevelWarning;
        private bool m_DebugLevelError;
        private bool m_DebugLevelCritical;

        // determine global debug mode
        private bool m_Debug_Global;

        // the connect string to the eventdatabase
        private string m_EventDbType;
        private ZalriRex.Data.DBConnectionProperties m_EventDbConnectionString;
        private int m_EventDbTimeOut;

        // event database update flag
        private bool m_EventDatabaseUpdate;
        private bool m_EventMultiTable;

        // the connect string to the reporting database
        private string m_ReportingDbType;
        private ZalriRex.Data.DBConnectionProperties m_ReportingDbConnectionString;
        private int m_ReportingDbTimeOut;
        private bool m_ReportingDatabaseUpdate;

        private ZalriRex.Data.DBConnectionProperties m_BelnoliaReportingDbConnectionString;
        private bool m_BelnoliaReportingDatabaseUpdate;
        // the connect string to the Admin database
        private ZalriRex.Data.DBConnectionProperties m_AdminConnectionProperties;
        private ZalriRex.Data.DBConnectionProperties m_AgendaConnectionString;
        private ZalriRex.Data.DBConnectionProperties m_MailsConnectionProperties;

        private string m_AdminDbNameAndPrefix;
        private string m_MailsDbNameAndPrefix;
        private string m_CampaignsDbNameAndPrefix;
        private string m_AgendaDbNameAndPrefix;

        private string m_ZalriRexReportName;

        private bool m_RecordingDbScriptUpdate;
        private bool m_CommonDbScriptUpdate;
        private bool m_AgendaDbScriptUpdate;

        // the amount (of events) every thread should process at a time (wait time if no events in queue)
        private int m_EventLoadingAmount;
        private int m_EventLoadingCycle;
        private int m_EventLoadingCycleMax;
        private int m_EventLoadingCycleIncreaseTime;
        private int m_EventLoadingCycleTries;
        private TimeSpan m_EventSqlQueryWrnTime;
        private ThreadPriority m_EventLoadingPriority;

        //Stop ivr queue when a agent is start processing
        private bool m_AutoStopQueueIvrAfterAgentProcessing = false;

        private TimeSpan m_SystemProcessingTimeOut;
        private bool m_Statemachine_QualificationToTopic;
        private bool m_Statemachine_QualificationToTopicOnlyLastOne;
        private bool m_UseMemoAsTopic = false;
        private bool m_Statemachine_AutologinAgent;
        private bool m_Statemachine_InsertInToAgentStat;
        private bool m_Statemachine_InsertInToAgentStates;
        private bool m_Statemachine_InsertInToAgentActions;
        private bool m_SaveIvrInfo = false;
        private TimeSpan m_Statemachine_LoginEventDelay;
        private string m_StateMachineFolder;
        private bool m_CalculateIvrTimeUseContact;
        private bool m_CalculateQueueTimeUseContact;
        private bool m_CalculateOnlineTimeUseContact;
        private bool m_CalculateWrapUpTimeUseContact;
        private bool m_CalculatePreviewTimeUseContact;
        private bool m_CalculateOnHoldTimeUseContact;
        private bool m_Processing_UseVoiceReconnectForSetup;
        private bool m_OverwriteMemoWhenEmpty;
        private bool m_WriteLogEvents;
        private bool m_AgentSplitWaitingVoiceState = false;

        /// <summary>
        /// Read-only; null until GetConfig has run.
        /// </summary>
        public string StateMachineFolder { get { return m_StateMachineFolder; } }
        /// <summary>
        /// Filled from the key DebugGlobal, which defaults to true.
        /// </summary>
        public bool Debug_Global { get => m_Debug_Global; set => m_Debug_Global = value; }
    }

    /// ConfigParameters class end
}
