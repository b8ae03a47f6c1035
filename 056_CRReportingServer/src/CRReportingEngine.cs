/*
 * Runs a reporting server that reads call-centre events from an events database and feeds them to
 * a statistics state machine, which writes its results to a reporting database. The host creates a
 * CRReportingEngine, calls Load to record an optional settings file, then calls Start. Start reads
 * the configuration, either from that file or, when none is named, from the application and domain
 * settings through ReportConfigParameters. It then opens the admin access, builds the
 * StateMachineReporting and loads its saved state, and creates an EventImport that resumes from
 * the last saved event id. A background thread runs ImportEvents: it polls the events database,
 * lengthens its interval while reads return nothing, and saves progress after each useful pass.
 * Sponsor keeps the remoting leases of the objects the engine receives from another application
 * domain alive.
 */
using System;
using System.Diagnostics;
using ZalriRex.ApplicationServer;
using System.Threading;

using ZalriRex.Admin;
using ZalriRex.Reporting;
using ZalriRex.Data;
using ZalriRex.Tools.Threading;
using ZalriRex.ApplicationServer.Diagnostics;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using System.Security.Permissions;
using ZalriRex.Statistics;
using ZalriRex.ApplicationServer.Configuration;

namespace CRReportingServer
{
    /// <summary>
    /// Turns the string settings of an HttpApplicationSettings into typed properties, falling back
    /// to the settings of other services in the same domain and then to built-in defaults; a later
    /// SettingsChanged call can assign every value again.
    /// </summary>
    public class ReportConfigParameters : IConfigParameters
    {
        /// <summary>
        /// Used to find the settings of other services by service id and to get the DomainId that
        /// is put into the campaigns database name.
        /// </summary>
        HttpDomainSettings m_DomainSettings = null;
        IApplicationDefinition m_AppDefinition = null;

        /// <summary>
        /// Treats both null and "" as missing, so an empty setting falls back to the default.
        /// </summary>
        private static string GetValue(string strVal, string defaultValue)
        {
            if(string.IsNullOrEmpty(strVal))
            {
                return defaultValue;
            }
            
            return strVal;
        }

        /// <summary>
        /// bool.TryParse accepts only "true" or "false" in any letter case; "1", "yes" or null give
        /// the default.
        /// </summary>
        private static bool GetValue(string strVal, bool defaultValue)
        {
            bool bVal;

            if (bool.TryParse(strVal, out bVal))
            {
                return bVal;
            }

            return defaultValue;
        }

        /// <summary>
        /// Reads the setting as a whole number of milliseconds, so "1500" gives 1.5 seconds; text
        /// in time format such as "00:01:00" fails int.TryParse and gives the default.
        /// </summary>
        private static TimeSpan GetValue(string strVal, TimeSpan defaultValue)
        {
            int iVal;

            if (int.TryParse(strVal, out iVal))
            {
                return new TimeSpan(0, 0, 0, 0, iVal);
            }
            return defaultValue;
        }

        /// <summary>
        /// Any value that is not a valid Int32, including one that overflows, gives the default.
        /// </summary>
        private static int GetValue(string strVal, int defaultValue)
        {
            int iVal;

            if (int.TryParse(strVal, out iVal))
            {
                return iVal;
            }
            return defaultValue;
        }

        /// <summary>
        /// Parses against the enum type of the default, so the default also picks the target type;
        /// it accepts a member name (case-sensitive) or a numeric string. Null or any value that
        /// fails to parse returns the default.
        /// </summary>
        private static Enum GetValue(string strVal, Enum defaultValue)
        {
            try
            {
                if (strVal != null)
                {
                    // Enum.Parse throws on an unknown name, and the empty catch below turns that
                    // into the default.
                    return (Enum)Enum.Parse(defaultValue.GetType(), strVal);
                }
            }
            catch
            {
            }

            return defaultValue;
        }

        /// <summary>
        /// Maps the short names SQL, ORACLE, OLEDB and FLAT, in any letter case, to datalink type
        /// names; any other text is returned unchanged, so a full type name can be configured
        /// directly. For example, "oracle" gives the OracleDatalink type name.
        /// </summary>
        private static string GetDbTypeString(string dbType)
        {
            string retProvider = "";

            switch (dbType.ToUpper())
            {
                case "SQL":
                    retProvider = "ZalriRex.Data.SQLDatalink, CRDatalink";
                    break;

                case "ORACLE":
                    retProvider = "ZalriRex.Data.OracleDatalink, CRDatalink";
                    break;

                case "OLEDB":
                    retProvider = "ZalriRex.Data.OleDBDatalink, CRDatalink";
                    break;

                case "FLAT":
                    retProvider = "ZalriRex.Data.DatalinkFlatFile, CRDatalink";
                    break;

                default:
                    retProvider = dbType;
                    break;
            }

            return retProvider;
        }

        /// <summary>
        /// Does nothing for settings that are not HttpApplicationSettings. Any exception is written
        /// to the trace and stops the remaining assignments, so properties set before the failure
        /// keep their new values and later ones keep their previous values, or stay at their type
        /// defaults on the first call.
        /// </summary>
        public void SettingsChanged(IApplicationDefinition settings)
        {
            try
            {
                if (settings is HttpApplicationSettings)
                {
                    HttpApplicationSettings appDef = (HttpApplicationSettings)settings;

                    // Each database below follows the same order. If this application has its own
                    // connection-string setting, it is read from the stored m_AppDefinition.
                    // Otherwise the connection of the service registered under the given id
                    // ("admin" here) is used, and if no such service exists, the code falls back
                    // to this application's own key.
                    string strCheck = GetValue(appDef.Settings["AdminDatabaseConnectionString"], string.Empty);
                    if (string.IsNullOrEmpty(strCheck))
                    {
                        HttpApplicationSettings RefServer = m_DomainSettings.GetApplicationSettingsByServiceId("admin");
                        if (RefServer != null)
                        {
                            AdminConnectionProperties = DBConnectionHelper.GetDBConnectionProperties(RefServer.DomainSettings, RefServer.ApplicationID, RefServer.Settings["connection"]);
                        }
                        else
                        {
                            AdminConnectionProperties = DBConnectionHelper.GetDBConnectionProperties(m_DomainSettings, m_AppDefinition, "AdminDatabaseConnectionString");
                        }
                    }
                    else
                    {
                        AdminConnectionProperties = DBConnectionHelper.GetDBConnectionProperties(m_DomainSettings, m_AppDefinition, "AdminDatabaseConnectionString");
                    }

                    // The admin catalog name from this connection is passed to the state machine
                    // as AdminDbNameAndPrefix.
                    AdminDbNameAndPrefix = AdminConnectionProperties.GetInitialCatalog(); 

                    strCheck = GetValue(appDef.Settings["MailsDatabaseConnectionString"], string.Empty);
                    if (string.IsNullOrEmpty(strCheck))
                    {
                        HttpApplicationSettings RefServer = m_DomainSettings.GetApplicationSettingsByServiceId("mail");
                        if (RefServer != null)
                        {
                            MailsConnectionProperties = DBConnectionHelper.GetDBConnectionProperties(RefServer.DomainSettings, RefServer.ApplicationID, RefServer.Settings["connection"]);
                        }
                        else
                        {
                            MailsConnectionProperties = DBConnectionHelper.GetDBConnectionProperties(m_DomainSettings, m_AppDefinition, "MailsDatabaseConnectionString");
                        }
                    }
                    else
                    {
                        MailsConnectionProperties = DBConnectionHelper.GetDBConnectionProperties(m_DomainSettings, m_AppDefinition, "MailsDatabaseConnectionString");
                    }

                    MailsDbNameAndPrefix = MailsConnectionProperties.GetInitialCatalog(); 
                    
                    strCheck = GetValue(appDef.Settings["AgendaConnectionString"], string.Empty);
                    if (string.IsNullOrEmpty(strCheck))
                    {
                        HttpApplicationSettings RefServer = m_DomainSettings.GetApplicationSettingsByServiceId("agenda");
                        if (RefServer != null)
                        {
                            AgendaConnectionString = DBConnectionHelper.GetDBConnectionProperties(RefServer.DomainSettings,RefServer.ApplicationID, RefServer.Settings["connection"]);
                        }
                        else
                        {
                            AgendaConnectionString = DBConnectionHelper.GetDBConnectionProperties(m_DomainSettings, m_AppDefinition, "AgendaConnectionString");
                        }
                    }
                    else
                    {
                        AgendaConnectionString = DBConnectionHelper.GetDBConnectionProperties(m_DomainSettings, m_AppDefinition, "AgendaConnectionString");
                    }

                    AgendaDbNameAndPrefix = AgendaConnectionString.GetInitialCatalog();

                    strCheck = GetValue(appDef.Settings["EventDatabaseConnectionString"], string.Empty);
                    if (string.IsNullOrEmpty(strCheck))
                    {
                        // Unlike the admin, mail and agenda lookups, which read the other
                        // service's "connection" setting, this one reads the event server's
                        // "EventDatabaseConnectionString" setting.
                        HttpApplicationSettings RefServer = m_DomainSettings.GetApplicationSettingsByServiceId("eventserver");
                        if (RefServer != null)
                        {
                            EventDbConnectionString = DBConnectionHelper.GetDBConnectionProperties(RefServer.DomainSettings, RefServer.ApplicationID, RefServer.Settings["EventDatabaseConnectionString"]);
                        }
                        else
                        {
                            EventDbConnectionString = DBConnectionHelper.GetDBConnectionProperties(m_DomainSettings, m_AppDefinition, "EventDatabaseConnectionString");
                        }
                    }
                    else
                    {
                        EventDbConnectionString = DBConnectionHelper.GetDBConnectionProperties(m_DomainSettings, m_AppDefinition, "EventDatabaseConnectionString");
                    }

                    // These two connections have no lookup of another service and are always read
                    // from this application's own keys.
                    BelnoliaReportingDbConnectionString = DBConnectionHelper.GetDBConnectionProperties(m_DomainSettings, m_AppDefinition, "BelnoliaReportingDatabaseConnectionString");
                    ReportingDbConnectionString = DBConnectionHelper.GetDBConnectionProperties(m_DomainSettings, m_AppDefinition, "ReportingDatabaseConnectionString");
                    // The report name is the catalog of the reporting connection.
                    ZalriRexReportName = ReportingDbConnectionString.GetInitialCatalog();

                    // A missing or empty folder setting becomes "StateMachine".
                    StateMachineFolder = GetValue(appDef.Settings["StateMachineFolder"], "StateMachine"); 
                    AgendaDbScriptUpdate = GetValue(appDef.Settings["AgendaDbScriptUpdate"], true);
                    AgentSplitWaitingVoiceState = GetValue(appDef.Settings["AgentSplitWaitingVoiceState"], false);

                    AutoStopQueueIvrAfterAgentProcessing = GetValue(appDef.Settings["AutoStopQueueIvrAfterAgentProcessing"], false);
                    CalculateIvrTimeUseContact = GetValue(appDef.Settings["CalculateIvrTimeUseContact"], true);
                    CalculateOnHoldTimeUseContact = GetValue(appDef.Settings["CalculateOnHoldTimeUseContact"], false);
                    CalculateOnlineTimeUseContact = GetValue(appDef.Settings["CalculateOnlineTimeUseContact"], false);
                    CalculatePreviewTimeUseContact = GetValue(appDef.Settings["CalculatePreviewTimeUseContact"], false);
                    CalculateQueueTimeUseContact = GetValue(appDef.Settings["CalculateQueueTimeUseContact"], true);
                    CalculateWrapUpTimeUseContact = GetValue(appDef.Settings["CalculateWrapUpTimeUseContact"], false);

                    // The campaigns prefix comes from this application's own setting first, then
                    // from the admin service's "campaignDatabasePatern" setting, and otherwise
                    // defaults to "Data_".
                    strCheck = GetValue(appDef.Settings["CampaignsDbNameAndPrefix"], string.Empty);
                    if (string.IsNullOrEmpty(strCheck))
                    {
                        HttpApplicationSettings RefServer = m_DomainSettings.GetApplicationSettingsByServiceId("admin");
                        if (RefServer != null)
                        {
                            CampaignsDbNameAndPrefix = GetValue(RefServer.Settings["campaignDatabasePatern"], "Data_");
                        }
                        else
                        {
                            CampaignsDbNameAndPrefix = "Data_";
                        }
                    }
                    else
                    {
                        CampaignsDbNameAndPrefix = strCheck;
                    }

                    // The prefix is used as a format pattern with the domain id as argument {0}.
                    // For example, "Data_{0}" with domain id 7 becomes "Data_7", while "Data_" has
                    // no placeholder and stays the same. A stray brace makes string.Format throw,
                    // which the outer catch traces, leaving the remaining settings unassigned.
                    CampaignsDbNameAndPrefix = string.Format(CampaignsDbNameAndPrefix, this.m_DomainSettings.Domain.DomainId);
                    CommonDbScriptUpdate = GetValue(appDef.Settings["CommonDbScriptUpdate"], true);
                    Debug_Global = GetValue(appDef.Settings["Debug_Global"], false);
                    DebugLevelCritical = GetValue(appDef.Settings["DebugLevelCritical"], true);
                    DebugLevelDebug = GetValue(appDef.Settings["DebugLevelDebug"], true);
                    DebugLevelError = GetValue(appDef.Settings["DebugLevelError"], true);
                    DebugLevelInfo = GetValue(appDef.Settings["DebugLevelInfo"], true);
                    DebugLevelWarning = GetValue(appDef.Settings["DebugLevelWarning"], true);
                    EventDatabaseUpdate = GetValue(appDef.Settings["EventDatabaseUpdate"], true);
                    EventDbTimeOut = GetValue(appDef.Settings["EventDatabaseTimeOut"], 3600);
                    // The default is already a full type name, so it passes through the default
                    // branch of GetDbTypeString unchanged.
                    EventDbType = GetDbTypeString(GetValue(appDef.Settings["EventDatabaseType"], "ZalriRex.Data.SQLDatalink, CRDatalink"));
                    // EventLoadingAmount is used both as the batch size given to EventImport and
                    // as the queue-length limit in ImportEvents.
                    EventLoadingAmount = GetValue(appDef.Settings["EventLoadingAmount"], 20000);
                    // The cycle values pace the polling in ImportEvents: the base interval, the
                    // step added after repeated empty reads, the cap, and how many empty reads
                    // trigger each step.
                    EventLoadingCycle = GetValue(appDef.Settings["EventLoadingCycle"], 10000);
                    EventLoadingCycleIncreaseTime = GetValue(appDef.Settings["EventLoadingCycleIncreaseTime"], 5000);
                    EventLoadingCycleMax = GetValue(appDef.Settings["EventLoadingCycleMax"], 60000);
                    EventLoadingCycleTries = GetValue(appDef.Settings["EventLoadingCycleTries"], 5);
                    // The Enum overload returns Enum, so the result is cast back; the setting
                    // takes a ThreadPriority name such as "Lowest".
                    EventLoadingPriority = (ThreadPriority)GetValue(appDef.Settings["ThreadPriorityEventPooling"], ThreadPriority.BelowNormal);
                    EventMultiTable = GetValue(appDef.Settings["EventDatabaseMultiTable"], false);
                    // The setting is in milliseconds; the default is 60 seconds.
                    EventSqlQueryWrnTime = GetValue(appDef.Settings["EventSqlQueryWrnTime"], new TimeSpan(0, 0, 60));
                    BelnoliaReportingDatabaseUpdate = GetValue(appDef.Settings["BelnoliaReportingDatabaseUpdate"], true);
                    OverwriteMemoWhenEmpty = GetValue(appDef.Settings["OverwriteMemoWhenEmpty"], true);
                    // The property name differs from its setting key,
                    // "Processing_AddReconnectToSetupDuration".
                    Processing_UseVoiceReconnectForSetup = GetValue(appDef.Settings["Processing_AddReconnectToSetupDuration"], true);
                    RecordingDbScriptUpdate = GetValue(appDef.Settings["RecordingDbScriptUpdate"], true);
                    ReportingDatabaseUpdate = GetValue(appDef.Settings["ReportingDatabaseUpdate"], true);
                    ReportingDbTimeOut = GetValue(appDef.Settings["ReportingDatabaseTimeOut"], 3600);
                    ReportingDbType = GetDbTypeString(GetValue(appDef.Settings["ReportingDatabaseType"], "ZalriRex.Data.TransactedSQLDataLink, CRDatalink"));
                    SaveIvrInfo = GetValue(appDef.Settings["SaveIvrInfo"], false);
                    Statemachine_AutologinAgent = GetValue(appDef.Settings["Statemachine_AutologinAgent"], true);

                    // Version is read before the two insert flags below because their defaults
                    // depend on it: they default to true only when a version is configured.
                    Version = GetValue(appDef.Settings["version"], string.Empty);

                    Statemachine_InsertInToAgentActions = GetValue(appDef.Settings["Statemachine_InsertInToAgentActions"], !string.IsNullOrEmpty(Version));
                    Statemachine_InsertInToAgentStat = GetValue(appDef.Settings["Statemachine_InsertInToAgentStat"], true);
                    Statemachine_InsertInToAgentStates = GetValue(appDef.Settings["Statemachine_InsertInToAgentStates"], !string.IsNullOrEmpty(Version));
                    // Default is 2 seconds; 272 defaults to 10 minutes.
                    Statemachine_LoginEventDelay = GetValue(appDef.Settings["Statemachine_LoginEventDelay"], new TimeSpan(0, 0, 2));
                    Statemachine_QualificationToTopic = GetValue(appDef.Settings["Statemachine_QualificationToTopic"], true);
                    Statemachine_QualificationToTopicOnlyLastOne = GetValue(appDef.Settings["Statemachine_QualificationToTopicOnlyLastOne"], true);
                    SystemProcessingTimeOut = GetValue(appDef.Settings["SystemProcessingTimeOut"], new TimeSpan(0, 10, 0));
                    UseMemoAsTopic = GetValue(appDef.Settings["UseMemoAsTopic"], false);
                    WriteLogEvents = GetValue(appDef.Settings["WriteLogEvents"], true);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString(), "CrEventServerConfig");
            }
        }

        /// <summary>
        /// Both fields have to be set before SettingsChanged runs, because it reads them for the
        /// service lookups and the domain id.
        /// </summary>
        public ReportConfigParameters(IApplicationDefinition appDefinition, HttpDomainSettings domainSettings)
        {
            m_AppDefinition = appDefinition;
            m_DomainSettings = domainSettings;
            SettingsChanged(appDefinition);
        }

        /// <summary>
        /// The setters are internal, so code outside this assembly can only read the values through
        /// IConfigParameters.
        /// </summary>
        public DBConnectionProperties AdminConnectionProperties { get; internal set; }
        public string AdminDbNameAndPrefix { get; internal set; }
        public DBConnectionProperties AgendaConnectionString { get; internal set; }
        public string AgendaDbNameAndPrefix { get; internal set; }
        public DBConnectionProperties MailsConnectionProperties { get; internal set; }
        public string MailsDbNameAndPrefix { get; internal set; }
        public DBConnectionProperties EventDbConnectionString { get; internal set; }
        public DBConnectionProperties BelnoliaReportingDbConnectionString { get; internal set; }
        public DBConnectionProperties ReportingDbConnectionString { get; internal set; }
        public bool AgendaDbScriptUpdate { get; internal set; }        
        public bool AgentSplitWaitingVoiceState { get; internal set; }
        public bool AutoStopQueueIvrAfterAgentProcessing { get; internal set; }
        public bool CalculateIvrTimeUseContact { get; internal set; }
        public bool CalculateOnHoldTimeUseContact { get; internal set; }
        public bool CalculateOnlineTimeUseContact { get; internal set; }
        public bool CalculatePreviewTimeUseContact { get; internal set; }
        public bool CalculateQueueTimeUseContact { get; internal set; }
        public bool CalculateWrapUpTimeUseContact { get; internal set; }
        public string CampaignsDbNameAndPrefix { get; internal set; }
        public bool CommonDbScriptUpdate { get; internal set; }
        public string ZalriRexReportName { get; internal set; }
        public bool DebugLevelCritical { get; internal set; }
        public bool DebugLevelDebug { get; internal set; }
        public bool DebugLevelError { get; internal set; }
        public bool DebugLevelInfo { get; internal set; }
        public bool DebugLevelWarning { get; internal set; }
        public bool EventDatabaseUpdate { get; internal set; }
        public int EventDbTimeOut { get; internal set; }
        public string EventDbType { get; internal set; }
        public int EventLoadingAmount { get; internal set; }
        public int EventLoadingCycle { get; internal set; }
        public int EventLoadingCycleIncreaseTime { get; internal set; }
        public int EventLoadingCycleMax { get; internal set; }
        public int EventLoadingCycleTries { get; internal set; }
        public ThreadPriority EventLoadingPriority { get; internal set; }
        public bool EventMultiTable { get; internal set; }
        public TimeSpan EventSqlQueryWrnTime { get; internal set; }
        public bool BelnoliaReportingDatabaseUpdate { get; internal set; }
        public bool OverwriteMemoWhenEmpty { get; internal set; }
        public bool Processing_UseVoiceReconnectForSetup { get; internal set; }
        public bool RecordingDbScriptUpdate { get; internal set; }
        public bool ReportingDatabaseUpdate { get; internal set; }        
        public int ReportingDbTimeOut { get; internal set; }
        public string ReportingDbType { get; internal set; }
        public bool SaveIvrInfo { get; internal set; }   
        public bool Statemachine_AutologinAgent { get; internal set; }          
        public bool Statemachine_InsertInToAgentActions { get; internal set; }
        public bool Statemachine_InsertInToAgentStat { get; internal set; }
        public bool Statemachine_InsertInToAgentStates { get; internal set; }
        public TimeSpan Statemachine_LoginEventDelay { get; internal set; }
        public bool Statemachine_QualificationToTopic { get; internal set; }
        public bool Statemachine_QualificationToTopicOnlyLastOne { get; internal set; }
        public TimeSpan SystemProcessingTimeOut { get; internal set; }
        public bool UseMemoAsTopic { get; internal set; }
        public string Version { get; internal set; }
        public bool WriteLogEvents { get; internal set; }

        public string StateMachineFolder { get; internal set; } 
        public bool Debug_Global { get; internal set; } 
    }

    /// <summary>
    /// Marked Serializable so an instance can be handed to a lease that lives in another
    /// application domain.
    /// </summary>
    [Serializable]
    public class Sponsor : ISponsor
    {
        /// <summary>
        /// When set to true, later renewals return zero, which lets the sponsored lease expire.
        /// </summary>
        public bool Release { get; set; }

        [SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.Infrastructure)]
        public TimeSpan Renewal(ILease lease)
        {
            if (lease == null || Release)
                return TimeSpan.Zero;

            return LifetimeServices.RenewOnCallTime;
        }

    }

    /// <summary>
    /// Derives from MarshalByRefObject so the host can call the engine across application domains
    /// by reference.
    /// </summary>
    public class CRReportingEngine : MarshalByRefObject, ICrossAppDomainApplication
    {
        /// <summary>
        /// Static, so it is shared by every engine in this application domain; the last non-null
        /// monitoring passed to a constructor replaces the earlier one.
        /// </summary>
        public static IMonitoring m_Monitoring;
        /// <summary>
        /// Holds either a ReportConfigParameters or a file-based ConfigParameters, depending on
        /// whether a settings file was named.
        /// </summary>
        IConfigParameters m_ConfigReportingServer = null;
        public StateMachineReporting m_ReportingProcessing = null;
        ControlledThread m_LoadEventThread = null;
        EventImport m_EventImport = null;
        public AdminAccess _AdminAccessObj = null;

        HttpDomainSettings m_DomainSettings = null;
        IApplicationDefinition m_AppDefinition = null;

        /// <summary>
        /// Null or empty means the configuration comes from the application settings instead of a
        /// file.
        /// </summary>
        string m_ConfigFile;

        /// <summary>
        /// Starts at 0 and is changed only by the adaptive logic in ImportEvents, so the first wait
        /// receives 0.
        /// </summary>
        int _CurrentCycleTime;


        /// <summary>
        /// _AdminAccessObj is created in Start, so calling this before a successful Start throws a
        /// NullReferenceException.
        /// </summary>
        public void EnqueueAdminUpdate()
        {
            _AdminAccessObj.EnqueueUpdate();
        }

        /// <summary>
        /// This constructor leaves m_DomainSettings and m_AppDefinition null, so Start passes a
        /// null db management addon and needs a settings file to read its configuration.
        /// </summary>
        public CRReportingEngine( string configFile)
        {            
            m_ConfigFile = configFile;
        }

        /// <summary>
        /// Registers a Sponsor on the leases of the monitoring object and the domain settings so
        /// these remote objects stay reachable while the engine uses them.
        /// </summary>
        public CRReportingEngine(HttpDomainSettings domainSettings, IApplicationDefinition appDefinition, IMonitoring monitoring)
        {          
            m_DomainSettings = domainSettings;

            if (monitoring != null)
            {
                m_Monitoring = monitoring;
                (RemotingServices.GetLifetimeService(m_Monitoring as MarshalByRefObject) as ILease).Register(new Sponsor());
            }

            (RemotingServices.GetLifetimeService(m_DomainSettings) as ILease).Register(new Sponsor());

            m_AppDefinition = appDefinition;     
        }

        /// <summary>
        /// Records only the settings-file path from the "settingsFile" setting; an empty value
        /// makes Start use ReportConfigParameters.
        /// </summary>
        public bool Load(string appID, IApplicationDefinition appDefinition)
        {
            m_ConfigFile = appDefinition.Settings["settingsFile"];

            return true;
        }

        public void Stop()
        {
        }

        /// <summary>
        /// Reads the configuration (the settings file of the application's "settingsFile" setting,
        /// else the application's settings), opens the admin configuration, creates the reporting
        /// state machine on the reporting database and loads its saved state, then starts the import
        /// thread, which reads the events database from the saved position on and hands the events
        /// to the state machine through the "Reporting" queue.
        /// </summary>
        public bool Start()
        {
            try
            {
                // Publishes the monitoring object on the current AppDomain under the name
                // "Monitoring" so code in this domain can fetch it.
                if (m_Monitoring != null)
                    AppDomain.CurrentDomain.SetData("Monitoring", m_Monitoring);
                if (string.IsNullOrEmpty(m_ConfigFile))
                    m_ConfigReportingServer = new ReportConfigParameters(m_AppDefinition, m_DomainSettings);
                else
                    m_ConfigReportingServer = new ConfigParameters(m_ConfigFile, true);
                IConfigParameters config = m_ConfigReportingServer;
                // Without domain settings, the admin access, state machine and event import all
                // receive a null addon.
                IDbManagementAddon dbManagementAddon = m_DomainSettings == null ? null : m_DomainSettings.DbManagementAddon;

                _AdminAccessObj = new AdminAccess(dbManagementAddon, config.AdminConnectionProperties);
                _AdminAccessObj.Start(true, false);

                // The version is stored on the static StateMachine before the reporting state
                // machine is created.
                StateMachine.Version = config.Version;
                m_ReportingProcessing = new StateMachineReporting(dbManagementAddon, config.ReportingDbType, config.ReportingDbConnectionString, _AdminAccessObj,
                    config.ReportingDatabaseUpdate, config.AdminDbNameAndPrefix, config.CampaignsDbNameAndPrefix, config.MailsDbNameAndPrefix, config.StateMachineFolder);
                if (m_Monitoring != null)
                    m_ReportingProcessing.Monitoring = m_Monitoring;
                // These values are copied once into the state machine's own configuration before
                // the import thread starts; a later SettingsChanged does not refresh them.
                ZalriRex.Statistics.ConfigParameters smConfig = m_ReportingProcessing.Config;
                smConfig.DebugActive = config.Debug_Global;
                smConfig.AgentSplitWaitingVoiceState = config.AgentSplitWaitingVoiceState;
                smConfig.AutoStopQueueIvrAfterAgentProcessing = config.AutoStopQueueIvrAfterAgentProcessing;
                smConfig.CalculateIvrTimeUseContact = config.CalculateIvrTimeUseContact;
                smConfig.CalculateOnHoldTimeUseContact = config.CalculateOnHoldTimeUseContact;
                smConfig.CalculateOnlineTimeUseContact = config.CalculateOnlineTimeUseContact;
                smConfig.CalculatePreviewTimeUseContact = config.CalculatePreviewTimeUseContact;
                smConfig.CalculateQueueTimeUseContact = config.CalculateQueueTimeUseContact;
                smConfig.CalculateWrapUpTimeUseContact = config.CalculateWrapUpTimeUseContact;
                smConfig.OverwriteMemoWhenEmpty = config.OverwriteMemoWhenEmpty;
                smConfig.Processing_UseVoiceReconnectForSetup = config.Processing_UseVoiceReconnectForSetup;
                smConfig.SaveIvrInfo = config.SaveIvrInfo;
                smConfig.AutoLoginAgent = config.Statemachine_AutologinAgent;
                smConfig.InsertInToAgentActions = config.Statemachine_InsertInToAgentActions;
                smConfig.InsertInToAgentStat = config.Statemachine_InsertInToAgentStat;
                smConfig.InsertInToAgentStates = config.Statemachine_InsertInToAgentStates;
                smConfig.Global_LoginEventDelay = config.Statemachine_LoginEventDelay;
                smConfig.SaveQualificationInTopic = config.Statemachine_QualificationToTopic;
                smConfig.SaveQualificationInTopicOnlyLastOne = config.Statemachine_QualificationToTopicOnlyLastOne;
                smConfig.SystemProcessingTimeOut = config.SystemProcessingTimeOut;
                smConfig.UseMemoAsTopic = config.UseMemoAsTopic;
                smConfig.WriteLogEvents = config.WriteLogEvents;

                // The id returned with the saved state becomes the start position of EventImport,
                // so after a restart the import resumes after the last event that was saved.
                long lastEventId = LoadStateMachine();
                m_EventImport = new EventImport(dbManagementAddon, config.EventDbType, config.EventDbConnectionString, config.EventMultiTable,
                    config.EventLoadingAmount, config.EventDbTimeOut, lastEventId, config.EventDatabaseUpdate);
                m_EventImport.InfoSqlQueryWrnTime = config.EventSqlQueryWrnTime;
                // Each event loaded by EventImport is passed to ProcessEvent of the state machine.
                m_EventImport.SetCallbackQueue(new WaitCallback(m_ReportingProcessing.ProcessEvent));

                // The thread is started last, after the state machine and the callback are wired
                // up, so no event arrives at an unconfigured state machine.
                m_LoadEventThread = new ControlledThread(new ControlledThreadStart(ImportEvents), "Reporting event import", config.EventLoadingPriority).Start();
                return true;
            }
            catch (Exception e)
            {
                // The exception is logged only when monitoring is set. Objects already created,
                // such as the started admin access, are kept.
                if (m_Monitoring != null)
                    m_Monitoring.Log(e.ToString(), "CRReportingEngine", MonitoringLevel.Error);
                return false;
            }
        }

        /// <summary>
        /// Only application-settings configuration follows live changes; a file-based configuration
        /// ignores this call.
        /// </summary>
        public void SettingsChanged(IApplicationDefinition settings)
        {            
            if (m_ConfigReportingServer is ReportConfigParameters)
            {
                ((ReportConfigParameters)m_ConfigReportingServer).SettingsChanged(settings);
            }
        }

        public bool Unload()
        {
            return true;
        }

        /// <summary>
        /// Loops while owner.Wait(_CurrentCycleTime) returns true. A pass loads events only when
        /// the import queue holds no more than EventLoadingAmount entries, which limits how far
        /// loading can run ahead of processing.
        /// </summary>
        private void ImportEvents(ControlledThread owner)
        {
            while (owner.Wait(_CurrentCycleTime))
            {
                if (m_EventImport.GetQueueCount() <= m_ConfigReportingServer.EventLoadingAmount)
                {
                    // The load runs inside a reporting-database transaction that is committed
                    // below. An exception from LoadEventFormDB is logged and the events read
                    // before it are committed and saved as usual.
                    m_ReportingProcessing.ReportingDatabase.BeginTransaction();

                    try
                    {
                        m_EventImport.LoadEventFormDB();
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(ex.ToString(), "CRReportingEngine");
                    }

                    // The interval adapts only when EventLoadingCycleTries is above zero;
                    // otherwise _CurrentCycleTime keeps its starting value of 0. Any read with
                    // data resets the interval to EventLoadingCycle. After EventLoadingCycleTries
                    // empty reads in a row, the increase step is added, capped at the maximum.
                    // With the defaults, after 5 empty reads 10000 becomes 15000, then 20000, and
                    // so on up to 60000.
                    if (m_ConfigReportingServer.EventLoadingCycleTries > 0)
                    {
                        if (m_EventImport.InfoReadsWihtoutData == 0)
                        {
                            _CurrentCycleTime = m_ConfigReportingServer.EventLoadingCycle;
                        }
                        else if (m_EventImport.InfoReadsWihtoutData >= m_ConfigReportingServer.EventLoadingCycleTries)
                            if (_CurrentCycleTime < m_ConfigReportingServer.EventLoadingCycleMax)
                            {
                                _CurrentCycleTime += m_ConfigReportingServer.EventLoadingCycleIncreaseTime;

                                if (_CurrentCycleTime > m_ConfigReportingServer.EventLoadingCycleMax)
                                    _CurrentCycleTime = m_ConfigReportingServer.EventLoadingCycleMax;

                                // Resetting the counter means the next step needs another full run
                                // of empty reads. It also lets the save below run on this pass.
                                m_EventImport.InfoReadsWihtoutData = 0;
                            }
                    }

                    // The commit also runs after a failed load, so events read before the
                    // exception are kept.
                    m_ReportingProcessing.ReportingDatabase.CommitTransaction();

                    // Progress is saved only when the last read returned data or the counter was
                    // just reset. CurrentEventId is stored both as progress and with the
                    // state-machine state.
                    if (m_EventImport.InfoReadsWihtoutData == 0)
                    {
                        m_ReportingProcessing.SaveCurrentProgress(m_EventImport.CurrentEventId);
                        m_ReportingProcessing.SaveStateMachine(m_EventImport.CurrentEventId);
                    }
                }
            };
        }
        private long LoadStateMachine()
        {
            return m_ReportingProcessing.LoadStatMachine();
        }

        private void SetDebugLevels()
        {
        }
    }
}
