/*
 * Holds the event server's settings as typed values that are publicly readable and settable only
 * from inside the assembly. The constructor stores the application definition and domain settings.
 * When the definition is a BaseSettings, it subscribes one handler to the added, changed and
 * removed events and runs that handler once so values are loaded at once. Private static helpers
 * turn setting strings into bools, ints, millisecond TimeSpans and state-machine names, each
 * falling back to a caller-supplied default. A small attribute type in namespace A is also
 * declared here; it takes a string and keeps nothing.
 */
using System;

using System.Resources;

using System.Collections.Generic;


using ZalriRex.ApplicationServer.Diagnostics;

using ZalriRex.ApplicationServer;
using ZalriRex.Data;
using ZalriRex.Tools.Threading;


using System.Reflection;
using ZalriRex.ApplicationServer.Configuration;


namespace A
{
	/// <summary>
	/// Assembly information
	/// </summary>
    internal class AssemblyInfoAttribute : Attribute
	{		
		/// <summary>
		/// The string argument is discarded, so the attribute carries no data beyond its presence
		/// on the target.
		/// </summary>
		public AssemblyInfoAttribute(string str)
		{
		}		
	}
}


namespace ZalriRex.Data
{
    public partial class CrEventServerConfig : ConfigBase
    {
		/// <exclude/>
		HttpDomainSettings mDomainSettings;
		/// <exclude/>
		private ZalriRex.ApplicationServer.IApplicationDefinition mAppDefinition;

		#region Configuration Properties
		/// <exclude/>
		private bool mAutoStopQueueIvrAfterAgentProcessing;
		/// <exclude/>
		private TimeSpan mConfigCheckInterval;
		/// <exclude/>
		private bool mDebug_Database;
		/// <exclude/>
		private bool mDebug_DispatcherClientTriggers;
		/// <exclude/>
		private bool mDebug_DispatcherPublisher;
		/// <exclude/>
		private bool mDebug_EventServer;
		/// <exclude/>
		private bool mDebug_Global;
		/// <exclude/>
		private bool mDebug_LevelCritical;
		/// <exclude/>
		private bool mDebug_LevelDebug;
		/// <exclude/>
		private bool mDebug_LevelDetail;
		/// <exclude/>
		private bool mDebug_LevelError;
		/// <exclude/>
		private bool mDebug_LevelInfo;
		/// <exclude/>
		private bool mDebug_LevelWarning;
		/// <exclude/>
		private bool mDebug_StateMachine;
		/// <exclude/>
		private bool mDebugActive;
		/// <exclude/>
		private DBConnectionProperties mEventDBConnectionString;
		/// <exclude/>
		private string mEventDBType;
		/// <exclude/>
		private int mMaxEventsPerTransaction;
		/// <exclude/>
		private bool mEventMultiTable;
		/// <exclude/>
		private int mEventsDatabaseTimeout;
		/// <exclude/>
		private bool mEventsDatabaseUpdate;
		/// <exclude/>
		private Shared.ConnectionInfo mPriEventConnectionInfo;
		/// <exclude/>
		private List<Shared.ConnectionInfo> mSecEventConnectionInfo;
		/// <exclude/>
		private bool mStatemachineResetActive;
		/// <exclude/>
		private TimeSpan mStatemachineResetTime;
		/// <exclude/>
		private bool mSupervision_AgentAutoLogin;
		/// <exclude/>
		private TimeSpan mSupervision_AgentStateMinDuration;
		/// <exclude/>
		private bool mSupervision_ContactKeepHistory;
		/// <exclude/>
		private string mSupervision_ContactKeepHistoryParameters;
		/// <exclude/>
		private TimeSpan mSupervision_ContactStateMinDuration;
		/// <exclude/>
		private TimeSpan mSupervision_DispatchInterval;
		/// <exclude/>
		private bool mSupervision_DispatchItems;
		/// <exclude/>
		private bool mSupervision_DispatchPeakValue;
		/// <exclude/>
		private TimeSpan mSupervision_DispatchPeakValueInterval;
		/// <exclude/>
		private TimeSpan mSupervision_DispatchProductionInterval;
		/// <exclude/>
		private bool mSupervision_DispatchProductionValueNotActiveAgents;
		/// <exclude/>
		private TimeSpan mSupervision_DispatchStartDelay;
		/// <exclude/>
		private string mSupervision_IvrInfoPositive;
		/// <exclude/>
		private int mSupervision_LoginEventDelay;
		/// <exclude/>
		private int mSupervision_NotInQueueTime;
		/// <exclude/>
		private bool mSupervision_OnLogOutDeleteAgent;
		/// <exclude/>
		private bool mSupervision_OnLogOutDeleteAgentHistory;
		/// <summary>
		/// A list of ContactState values exposed through Supervision_PriorityContactStateList; like
		/// every field here, it stays at its type default (null for this list) until something
		/// assigns it.
		/// </summary>
		private List<ContactState> mSupervision_PriorityContactStateList;
		/// <exclude/>
		private bool mSupervision_QueueActive;
		/// <exclude/>
		private bool mSupervision_SaveStateMachine;
		/// <exclude/>
		private string mSupervision_StateMachineReset;
		/// <exclude/>
		private int mSupPauseStateInfo;
		/// <exclude/>
		private int mSupWaitingStateInfo;
		/// <exclude/>
		private TimeSpan mSystemProcessingTimeOut;
		/// <exclude/>
		private string mStateMachineFolder;
		#endregion

		/// <summary>
		/// Both arguments are kept for the object's lifetime, and the object stays subscribed to
		/// the definition's events, so the definition holds a reference to this instance through
		/// those handlers.
		/// </summary>
		public CrEventServerConfig(ApplicationServer.IApplicationDefinition appDefinition, HttpDomainSettings domainSettings)
		{
			// Both fields are assigned before the handler is invoked below, so they are already
			// set when that first call runs.
			mAppDefinition = appDefinition;
			mDomainSettings = domainSettings;

			// If the definition is not a BaseSettings, nothing is subscribed and the handler is
			// not run. Every property then keeps its type default (false, 0, TimeSpan.Zero or
			// null) unless it is set through an internal setter.
			if (appDefinition is BaseSettings)
			{
				((BaseSettings)appDefinition).SettingsAdded += ApplicationDefinition_SettingsChanged;
				((BaseSettings)appDefinition).SettingsChanged += ApplicationDefinition_SettingsChanged;
				((BaseSettings)appDefinition).SettingsRemoved += ApplicationDefinition_SettingsChanged;
				// This initial call fills the properties now instead of waiting for the first
				// settings event. The same handler serves add, change and remove, so any of those
				// events can refresh the values.
				ApplicationDefinition_SettingsChanged((BaseSettings)appDefinition);
			}
		}

        #region Private Methods
		/// <summary>
		/// Returns the fallback only for null or "", so a whitespace-only value such as " " is
		/// passed through unchanged.
		/// </summary>
		private static string DefaultValue(string aString, string aDefaultValue)
		{
			// string.IsNullOrEmpty covers both the missing-setting case (null) and the blank case
			// ("").
			if (String.IsNullOrEmpty(aString))
			{
				return aDefaultValue;
			}
			else
			{
				return aString;
			}
		}

		/// <summary>
		/// bool.TryParse accepts "true" or "false" in any letter case, with surrounding whitespace
		/// allowed. Values such as "1", "yes" or null return aDefaultValue.
		/// </summary>
		private static bool ParseBool(string aString, bool aDefaultValue)
		{
			bool result;
			// TryParse never throws, so a malformed setting quietly becomes the default instead of
			// stopping configuration loading.
			if (bool.TryParse(aString, out result))
				return result;
			else
				return aDefaultValue;
		}

		/// <summary>
		/// The integer is read as milliseconds. For example, "1500" gives 1.5 seconds and "-200"
		/// gives a negative TimeSpan of 0.2 seconds. Null, non-numeric or out-of-range text returns
		/// aDefaultValue.
		/// </summary>
		private static TimeSpan ParseInt32AsTimeSpan(string aString, TimeSpan aDefaultValue)
		{
			int result;
			// Int32.TryParse fails on values beyond the int range, such as "3000000000", so those
			// also fall back to the default instead of wrapping around.
			if (Int32.TryParse(aString, out result))
				return new TimeSpan(0,0,0,0, result);
			else
				return aDefaultValue;
		}

		/// <summary>
		/// Same pattern as ParseInt32AsTimeSpan, but the raw integer is returned without unit
		/// conversion. Null, empty, decimal ("2.5") or overflowing text returns aDefaultValue.
		/// </summary>
		private static int ParseInt32(string aString, int aDefaultValue)
		{
			int result;
			if (int.TryParse(aString, out result))
				return result;
			else
				return aDefaultValue;
		}

        /// <summary>
        /// Maps four recognized state names to replacement strings. The input is compared after
        /// conversion to upper case, so matching ignores letter case. A null argument throws at
        /// ToUpper, so callers must pass a non-null string.
        /// </summary>
        private static string StateMachineFromString(string stateInfo)
		{
			string result = "";
            // ToUpper uses the current culture, so the uppercased form, and therefore whether a
            // value matches, can depend on the culture the process runs under.
            string upperStateInfo = stateInfo.ToUpper();
            // The four comparisons are checked in order and at most one branch runs. The first
            // match wins, and ordinal string equality is used.
            if (upperStateInfo == global::A.JH.A(698))
			{
				result = global::A.JH.A(738);
			}
            else if (upperStateInfo == global::A.JH.A(705))
			{
				result = global::A.JH.A(821);
			}
            else if (upperStateInfo == global::A.JH.A(718))
			{
				result = global::A.JH.A(910);
			}
            else if (upperStateInfo == global::A.JH.A(729))
			{
				result = global::A.JH.A(997);
			}
			else
			{
				// An unrecognized value is returned with its original casing, not the uppercased
				// copy used for comparison.
				result = stateInfo;
			}
			return result;
		}

		#endregion
        #region Public Properties

		/// <summary>
		/// Every property below follows the same pattern: a public getter and an internal setter
		/// over its backing field. Code outside this assembly can read the values but cannot change
		/// them.
		/// </summary>
		public bool AutoStopQueueIvrAfterAgentProcessing
		{
			get { return mAutoStopQueueIvrAfterAgentProcessing; }
			internal set { mAutoStopQueueIvrAfterAgentProcessing = value; }
		}

		/// <summary>
		/// Stored as a TimeSpan, so consumers get a ready-made interval instead of a raw number.
		/// </summary>
		public TimeSpan ConfigCheckInterval
		{
			get { return mConfigCheckInterval; }
			internal set { mConfigCheckInterval = value; }
		}

		public bool Debug_Database
		{
			get { return mDebug_Database; }
			internal set { mDebug_Database = value; }
		}

		public bool Debug_DispatcherClientTriggers
		{
			get { return mDebug_DispatcherClientTriggers; }
			internal set { mDebug_DispatcherClientTriggers = value; }
		}

		public bool Debug_DispatcherPublisher
		{
			get { return mDebug_DispatcherPublisher; }
			internal set { mDebug_DispatcherPublisher = value; }
		}

		public bool Debug_EventServer
		{
			get { return mDebug_EventServer; }
			internal set { mDebug_EventServer = value; }
		}

		public bool Debug_Global
		{
			get { return mDebug_Global; }
			internal set { mDebug_Global = value; }
		}

		public bool Debug_LevelCritical
		{
			get { return mDebug_LevelCritical; }
			internal set { mDebug_LevelCritical = value; }
		}

		public bool Debug_LevelDebug
		{
			get { return mDebug_LevelDebug; }
			internal set { mDebug_LevelDebug = value; }
		}

		public bool Debug_LevelDetail
		{
			get { return mDebug_LevelDetail; }
			internal set { mDebug_LevelDetail = value; }
		}

		public bool Debug_LevelError
		{
			get { return mDebug_LevelError; }
			internal set { mDebug_LevelError = value; }
		}

		public bool Debug_LevelInfo
		{
			get { return mDebug_LevelInfo; }
			internal set { mDebug_LevelInfo = value; }
		}

		public bool Debug_LevelWarning
		{
			get { return mDebug_LevelWarning; }
			internal set { mDebug_LevelWarning = value; }
		}

		public bool Debug_StateMachine
		{
			get { return mDebug_StateMachine; }
			internal set { mDebug_StateMachine = value; }
		}

		public bool DebugActive
		{
			get { return mDebugActive; }
			internal set { mDebugActive = value; }
		}

		/// <summary>
		/// Despite its name, this returns a DBConnectionProperties object rather than a string.
		/// </summary>
		public DBConnectionProperties EventDBConnectionString
		{
			get { return mEventDBConnectionString; }
			internal set { mEventDBConnectionString = value; }
		}

		public string EventDBType
		{
			get { return mEventDBType; }
			internal set { mEventDBType = value; }
		}

		public int MaxEventsPerTransaction
		{
			get { return mMaxEventsPerTransaction; }
			internal set { mMaxEventsPerTransaction = value; }
		}

		public bool EventMultiTable
		{
			get { return mEventMultiTable; }
			internal set { mEventMultiTable = value; }
		}

		public int EventsDatabaseTimeout
		{
			get { return mEventsDatabaseTimeout; }
			internal set { mEventsDatabaseTimeout = value; }
		}

		public bool EventsDatabaseUpdate
		{
			get { return mEventsDatabaseUpdate; }
			internal set { mEventsDatabaseUpdate = value; }
		}

		/// <summary>
		/// Returns whatever ConnectionInfo was last assigned, or null if none has been set.
		/// </summary>
		public Shared.ConnectionInfo PriEventConnectionInfo
		{
			get { return mPriEventConnectionInfo; }
			internal set { mPriEventConnectionInfo = value; }
		}

		/// <summary>
		/// The getter returns the list reference itself, not a copy, so any caller can add or
		/// remove entries and every other reader of this property sees the change.
		/// </summary>
		public List<Shared.ConnectionInfo> SecEventConnectionInfo
		{
			get { return mSecEventConnectionInfo; }
			internal set { mSecEventConnectionInfo = value; }
		}

		public bool StatemachineResetActive
		{
			get { return mStatemachineResetActive; }
			internal set { mStatemachineResetActive = value; }
		}

		/// <summary>
		/// Like the other TimeSpan settings, this stays TimeSpan.Zero until it is assigned.
		/// </summary>
		public TimeSpan StatemachineResetTime
		{
			get { return mStatemachineResetTime; }
			internal set { mStatemachineResetTime = value; }
		}

		public bool Supervision_AgentAutoLogin
		{
			get { return mSupervision_AgentAutoLogin; }
			internal set { mSupervision_AgentAutoLogin = value; }
		}

		public TimeSpan Supervision_AgentStateMinDuration
		{
			get { return mSupervision_AgentStateMinDuration; }
			internal set { mSupervision_AgentStateMinDuration = value; }
		}

		public bool Supervision_ContactKeepHistory
		{
			get { return mSupervision_ContactKeepHistory; }
			internal set { mSupervision_ContactKeepHistory = value; }
		}

		/// <summary>
		/// Holds the raw text as assigned. Nothing shown here parses or checks its contents.
		/// </summary>
		public string Supervision_ContactKeepHistoryParameters
		{
			get { return mSupervision_ContactKeepHistoryParameters; }
			internal set { mSupervision_ContactKeepHistoryParameters = value; }
		}

		public TimeSpan Supervision_ContactStateMinDuration
		{
			get { return mSupervision_ContactStateMinDuration; }
			internal set { mSupervision_ContactStateMinDuration = value; }
		}

		public TimeSpan Supervision_DispatchInterval
		{
			get { return mSupervision_DispatchInterval; }
			internal set { mSupervision_DispatchInterval = value; }
		}

		public bool Supervision_DispatchItems
		{
			get { return mSupervision_DispatchItems; }
			internal set { mSupervision_DispatchItems = value; }
		}

		public bool Supervision_DispatchPeakValue
		{
			get { return mSupervision_DispatchPeakValue; }
			internal set { mSupervision_DispatchPeakValue = value; }
		}

		public TimeSpan Supervision_DispatchPeakValueInterval
		{
			get { return mSupervision_DispatchPeakValueInterval; }
			internal set { mSupervision_DispatchPeakValueInterval = value; }
		}

		public TimeSpan Supervision_DispatchProductionInterval
		{
			get { return mSupervision_DispatchProductionInterval; }
			internal set { mSupervision_DispatchProductionInterval = value; }
		}

		public bool Supervision_DispatchProductionValueNotActiveAgents
		{
			get { return mSupervision_DispatchProductionValueNotActiveAgents; }
			internal set { mSupervision_DispatchProductionValueNotActiveAgents = value; }
		}

		public TimeSpan Supervision_DispatchStartDelay
		{
			get { return mSupervision_DispatchStartDelay; }
			internal set { mSupervision_DispatchStartDelay = value; }
		}

		public string Supervision_IvrInfoPositive
		{
			get { return mSupervision_IvrInfoPositive; }
			internal set { mSupervision_IvrInfoPositive = value; }
		}

		public int Supervision_LoginEventDelay
		{
			get { return mSupervision_LoginEventDelay; }
			internal set { mSupervision_LoginEventDelay = value; }
		}

		/// <summary>
		/// A plain int with no unit conversion, unlike the TimeSpan-typed supervision settings
		/// above.
		/// </summary>
		public int Supervision_NotInQueueTime
		{
			get { return mSupervision_NotInQueueTime; }
			internal set { mSupervision_NotInQueueTime = value; }
		}

		public bool Supervision_OnLogOutDeleteAgent
		{
			get { return mSupervision_OnLogOutDeleteAgent; }
			internal set { mSupervision_OnLogOutDeleteAgent = value; }
		}

		public bool Supervision_OnLogOutDeleteAgentHistory
		{
			get { return mSupervision_OnLogOutDeleteAgentHistory; }
			internal set { mSupervision_OnLogOutDeleteAgentHistory = value; }
		}

		/// <summary>
		/// As with SecEventConnectionInfo, the list reference is shared with callers, so changes
		/// made through it affect this configuration directly.
		/// </summary>
		public List<ContactState> Supervision_PriorityContactStateList
		{
			get { return mSupervision_PriorityContactStateList; }
			internal set { mSupervision_PriorityContactStateList = value; }
		}

		public bool Supervision_QueueActive
		{
			get { return mSupervision_QueueActive; }
			internal set { mSupervision_QueueActive = value; }
		}

		public bool Supervision_SaveStateMachine
		{
			get { return mSupervision_SaveStateMachine; }
			internal set { mSupervision_SaveStateMachine = value; }
		}

		/// <summary>
		/// Holds the raw state-name text as assigned. StateMachineFromString is not applied in this
		/// accessor.
		/// </summary>
		public string Supervision_StateMachineReset
		{
			get { return mSupervision_StateMachineReset; }
			internal set { mSupervision_StateMachineReset = value; }
		}

		public int SupPauseStateInfo
		{
			get { return mSupPauseStateInfo; }
			internal set { mSupPauseStateInfo = value; }
		}

		public int SupWaitingStateInfo
		{
			get { return mSupWaitingStateInfo; }
			internal set { mSupWaitingStateInfo = value; }
		}

		public TimeSpan SystemProcessingTimeOut
		{
			get { return mSystemProcessingTimeOut; }
			internal set { mSystemProcessingTimeOut = value; }
		}

		/// <summary>
		/// A null or empty folder is stored as given, because this setter does no validation.
		/// </summary>
		public string StateMachineFolder
		{
			get { return mStateMachineFolder; }
			internal set { mStateMachineFolder = value; }
		}
        #endregion
	}
}
