using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using ZalriRex.ApplicationServer.Configuration;

namespace ZalriRex.Data
{
    public partial class CrEventServerConfig
    {
        /// <summary>
        /// Reads the event server's settings from the application's settings (http.config), on start and
        /// on every change. The events database takes the keys the reporting engine reads for it (it falls
        /// back to this application's EventDatabaseConnectionString): EventDatabaseConnectionString (over
        /// the domain's connection string), EventDatabaseType (SQL, ORACLE, OLEDB, ODBC or a datalink type
        /// name), EventDatabaseMultiTable, EventDatabaseTimeOut, EventDatabaseUpdate; secondary databases
        /// take the same keys ending in _2, _3, ... Every other setting takes the name of its property;
        /// times are given in milliseconds. A missing or unreadable value gives the default.
        /// </summary>
        private void ApplicationDefinition_SettingsChanged(BaseSettings settings)
        {
            NameValueCollection s = mAppDefinition.Settings;

            mEventDBType = DBType(s["EventDatabaseType"], Globals.cnDBEventsMSSQL);
            mMaxEventsPerTransaction = ParseInt32(s["MaxEventsPerTransaction"], 100);
            mEventMultiTable = ParseBool(s["EventDatabaseMultiTable"], false);
            mEventsDatabaseUpdate = ParseBool(s["EventDatabaseUpdate"], true);
            mEventsDatabaseTimeout = ParseInt32(s["EventDatabaseTimeOut"], 3600);
            mEventDBConnectionString = DBConnectionHelper.GetDBConnectionProperties(mDomainSettings, mAppDefinition, "EventDatabaseConnectionString");
            mPriEventConnectionInfo = new Shared.ConnectionInfo(mEventDBConnectionString, mEventDBType, true, mEventMultiTable, mEventsDatabaseTimeout, mEventsDatabaseUpdate);
            mSecEventConnectionInfo = new List<Shared.ConnectionInfo>();
            for (int i = 2; s["EventDatabaseConnectionString_" + i] != null; i++)
            {
                mSecEventConnectionInfo.Add(new Shared.ConnectionInfo(
                    DBConnectionHelper.GetDBConnectionProperties(mDomainSettings, mAppDefinition, "EventDatabaseConnectionString_" + i),
                    DBType(s["EventDatabaseType_" + i], Globals.cnDBEventsMSSQL), false, ParseBool(s["EventDatabaseMultiTable_" + i], false),
                    ParseInt32(s["EventDatabaseTimeOut_" + i], 3600), ParseBool(s["EventDatabaseUpdate_" + i], true)));
            }

            mConfigCheckInterval = ParseInt32AsTimeSpan(s["ConfigCheckInterval"], new TimeSpan(0, 0, 5));
            mDebugActive = ParseBool(s["DebugActive"], false);
            mDebug_Global = ParseBool(s["Debug_Global"], false);
            mDebug_Database = ParseBool(s["Debug_Database"], false);
            mDebug_DispatcherClientTriggers = ParseBool(s["Debug_DispatcherClientTriggers"], false);
            mDebug_DispatcherPublisher = ParseBool(s["Debug_DispatcherPublisher"], false);
            mDebug_EventServer = ParseBool(s["Debug_EventServer"], false);
            mDebug_StateMachine = ParseBool(s["Debug_StateMachine"], false);
            mDebug_LevelCritical = ParseBool(s["Debug_LevelCritical"], true);
            mDebug_LevelError = ParseBool(s["Debug_LevelError"], true);
            mDebug_LevelWarning = ParseBool(s["Debug_LevelWarning"], true);
            mDebug_LevelInfo = ParseBool(s["Debug_LevelInfo"], false);
            mDebug_LevelDebug = ParseBool(s["Debug_LevelDebug"], false);
            mDebug_LevelDetail = ParseBool(s["Debug_LevelDetail"], false);

            mStateMachineFolder = DefaultValue(s["StateMachineFolder"], "StateMachine");
            mAutoStopQueueIvrAfterAgentProcessing = ParseBool(s["AutoStopQueueIvrAfterAgentProcessing"], false);
            mStatemachineResetActive = ParseBool(s["StatemachineResetActive"], false);
            mStatemachineResetTime = ParseInt32AsTimeSpan(s["StatemachineResetTime"], TimeSpan.Zero);
            mSupervision_StateMachineReset = StateMachineFromString(DefaultValue(s["Supervision_StateMachineReset"], ""));
            mSupervision_AgentAutoLogin = ParseBool(s["Supervision_AgentAutoLogin"], false);
            mSupervision_AgentStateMinDuration = ParseInt32AsTimeSpan(s["Supervision_AgentStateMinDuration"], TimeSpan.Zero);
            mSupervision_ContactStateMinDuration = ParseInt32AsTimeSpan(s["Supervision_ContactStateMinDuration"], TimeSpan.Zero);
            mSupervision_ContactKeepHistory = ParseBool(s["Supervision_ContactKeepHistory"], false);
            mSupervision_ContactKeepHistoryParameters = DefaultValue(s["Supervision_ContactKeepHistoryParameters"], "");
            mSupervision_DispatchItems = ParseBool(s["Supervision_DispatchItems"], true);
            mSupervision_DispatchInterval = ParseInt32AsTimeSpan(s["Supervision_DispatchInterval"], new TimeSpan(0, 0, 5));
            mSupervision_DispatchStartDelay = ParseInt32AsTimeSpan(s["Supervision_DispatchStartDelay"], TimeSpan.Zero);
            mSupervision_DispatchPeakValue = ParseBool(s["Supervision_DispatchPeakValue"], true);
            mSupervision_DispatchPeakValueInterval = ParseInt32AsTimeSpan(s["Supervision_DispatchPeakValueInterval"], new TimeSpan(0, 1, 0));
            mSupervision_DispatchProductionInterval = ParseInt32AsTimeSpan(s["Supervision_DispatchProductionInterval"], new TimeSpan(0, 1, 0));
            mSupervision_DispatchProductionValueNotActiveAgents = ParseBool(s["Supervision_DispatchProductionValueNotActiveAgents"], false);
            mSupervision_IvrInfoPositive = DefaultValue(s["Supervision_IvrInfoPositive"], Globals.Properties.cnIvrInfoPositiveDefaultValue);
            mSupervision_LoginEventDelay = ParseInt32(s["Supervision_LoginEventDelay"], 2000);
            mSupervision_NotInQueueTime = ParseInt32(s["Supervision_NotInQueueTime"], 2000);
            mSupervision_OnLogOutDeleteAgent = ParseBool(s["Supervision_OnLogOutDeleteAgent"], false);
            mSupervision_OnLogOutDeleteAgentHistory = ParseBool(s["Supervision_OnLogOutDeleteAgentHistory"], false);
            mSupervision_QueueActive = ParseBool(s["Supervision_QueueActive"], true);
            mSupervision_SaveStateMachine = ParseBool(s["Supervision_SaveStateMachine"], true);
            mSupPauseStateInfo = ParseInt32(s["SupPauseStateInfo"], 0);
            mSupWaitingStateInfo = ParseInt32(s["SupWaitingStateInfo"], 0);
            mSystemProcessingTimeOut = ParseInt32AsTimeSpan(s["SystemProcessingTimeOut"], new TimeSpan(0, 10, 0));
            mSupervision_PriorityContactStateList = new List<ContactState>();
            foreach (string state in DefaultValue(s["Supervision_PriorityContactStateList"], "").Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                ContactState value;
                if (Enum.TryParse(state.Trim(), true, out value))
                    mSupervision_PriorityContactStateList.Add(value);
            }
        }

        /// <summary>The datalink type of a short database name, as the reporting engine maps them.</summary>
        private static string DBType(string value, string defaultValue)
        {
            switch (DefaultValue(value, "").ToUpper())
            {
                case "": return defaultValue;
                case Globals.cnSQLSQL: return Globals.cnDBEventsMSSQL;
                case Globals.cnSQLORACLE: return Globals.cnDBEventsORACLE;
                case Globals.cnSQLOLEDB: return Globals.cnDBEventsOLEDB;
                case Globals.cnSQLODBC: return Globals.cnDBEventsODBC;
                default: return value;
            }
        }
    }
}
