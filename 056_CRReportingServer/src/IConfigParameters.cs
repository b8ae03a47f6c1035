/*
 * Defines the read-only configuration that the reporting engine reads in Start and ImportEvents.
 * CRReportingEngine holds it either as a ReportConfigParameters built from application settings or
 * as a ConfigParameters read from a settings file. Callers see only getters, so the implementation
 * alone decides where values come from and when they change.
 */
using System;
using ZalriRex.Data;
using ZalriRex.ApplicationServer;

namespace CRReportingServer
{
    public interface IConfigParameters
    {
        /// <summary>
        /// Used to open the admin access; ReportConfigParameters also takes AdminDbNameAndPrefix
        /// from its catalog.
        /// </summary>
        DBConnectionProperties AdminConnectionProperties 
        { 
            get;
        }

        string AdminDbNameAndPrefix
        {
            get;
        }

        DBConnectionProperties AgendaConnectionString
        {
            get;
        }

        string AgendaDbNameAndPrefix
        {
            get;
        }
        
        bool AgendaDbScriptUpdate
        {
            get;
        }

        bool AgentSplitWaitingVoiceState
        {
            get;
        }

        bool AutoStopQueueIvrAfterAgentProcessing
        {
            get;
        }

        bool CalculateIvrTimeUseContact
        {
            get;
        }

        bool CalculateOnHoldTimeUseContact
        {
            get;
        }

        bool CalculateOnlineTimeUseContact
        {
            get;
        }

        bool CalculatePreviewTimeUseContact
        {
            get;
        }

        bool CalculateQueueTimeUseContact
        {
            get;
        }

        bool CalculateWrapUpTimeUseContact
        {
            get;
        }

        /// <summary>
        /// In ReportConfigParameters this is already formatted with the domain id.
        /// </summary>
        string CampaignsDbNameAndPrefix
        {
            get;
        }

        string MailsDbNameAndPrefix
        {
            get;
        }

        string StateMachineFolder
        {
            get;
        }

        bool CommonDbScriptUpdate
        { 
            get;
        }

        string ZalriRexReportName
        {
            get;
        }

        bool DebugLevelCritical
        {
            get;
        }

        bool DebugLevelDebug
        {
            get;
        }

        bool DebugLevelError
        {
            get;
        }

        bool DebugLevelInfo
        {
            get;
        }

        bool DebugLevelWarning
        {
            get;
        }

        bool EventDatabaseUpdate
        {
            get;
        }

        DBConnectionProperties EventDbConnectionString
        {
            get;
        }

        int EventDbTimeOut
        {
            get;
        }

        /// <summary>
        /// A datalink type name; ReportConfigParameters expands the aliases SQL, ORACLE, OLEDB and
        /// FLAT.
        /// </summary>
        string EventDbType
        {
            get;
        }

        /// <summary>
        /// Serves both as the batch size given to EventImport and as the queue length above which
        /// ImportEvents skips a load.
        /// </summary>
        int EventLoadingAmount
        {
            get;
        }

        /// <summary>
        /// Base polling interval that ImportEvents returns to after a read with data.
        /// </summary>
        int EventLoadingCycle
        {
            get;
        }
        
        int EventLoadingCycleIncreaseTime
        {
            get;
        }

        int EventLoadingCycleMax
        {
            get;
        }

        /// <summary>
        /// Zero or below turns the adaptive polling interval off.
        /// </summary>
        int EventLoadingCycleTries
        {
            get;
        }
     
        System.Threading.ThreadPriority EventLoadingPriority
        {
            get;
        }

        bool EventMultiTable
        {
            get;
        }

        /// <summary>
        /// ReportConfigParameters reads this from a millisecond setting.
        /// </summary>
        TimeSpan EventSqlQueryWrnTime
        {
            get;
        }

        bool BelnoliaReportingDatabaseUpdate
        {
            get;
        }

        DBConnectionProperties BelnoliaReportingDbConnectionString
        {
            get;
        }

        bool OverwriteMemoWhenEmpty
        {
            get;
        }

        bool Processing_UseVoiceReconnectForSetup
        {
            get;
        }

        bool RecordingDbScriptUpdate
        {
            get;
        }

        bool ReportingDatabaseUpdate 
        {
            get;
        }

        DBConnectionProperties ReportingDbConnectionString
        {
            get;
        }

        int ReportingDbTimeOut
        {
            get;
        }

        string ReportingDbType
        {
            get;
        }

        bool SaveIvrInfo
        {
            get;
        }

        bool Statemachine_AutologinAgent
        {
            get;
        }
 
        bool Statemachine_InsertInToAgentActions
        {
            get;
        }

        bool Statemachine_InsertInToAgentStat
        {
            get;
        }

        bool Statemachine_InsertInToAgentStates
        {
            get;
        }

        TimeSpan Statemachine_LoginEventDelay
        {
            get;
        }

        bool Statemachine_QualificationToTopic
        {
            get;
        }

        bool Statemachine_QualificationToTopicOnlyLastOne
        {
            get;
        }

        TimeSpan SystemProcessingTimeOut
        {
            get;
        }

        bool UseMemoAsTopic
        {
            get;
        }

        /// <summary>
        /// Stored into StateMachine.Version at start. In ReportConfigParameters a non-empty value
        /// also makes the agent-action and agent-state inserts default to true.
        /// </summary>
        string Version
        {
            get;
        }

        bool WriteLogEvents
        {
            get;
        }

        /// <summary>
        /// Copied into the state machine's DebugActive at start.
        /// </summary>
        bool Debug_Global
        {
            get;
        } 
    }
}
