/*
 * Declares a read-only set of event server settings: debug switches, event database access and
 * limits, event connection endpoints, state machine reset timing, and supervision dispatch
 * behaviour. Every member is getter-only, so consumers can read values through this interface but
 * cannot assign them. Durations are typed as TimeSpan, while some other counts and delays are
 * plain ints.
 */
using System;
using System.Collections.Generic;

namespace ElmeVex
{
  /// <summary>
  /// Internal, so only code in the same assembly can implement or consume it.
  /// </summary>
  internal interface IEventServerSettings
  {
    bool AutoStopQueueIvrAfterAgentProcessing { get; }

    TimeSpan ConfigCheckInterval { get; }

    bool Debug_Database { get; }

    bool Debug_DispatcherClientTriggers { get; }

    bool Debug_DispatcherPublisher { get; }

    bool Debug_EventServer { get; }

    bool Debug_Global { get; }

    bool Debug_LevelCritical { get; }

    bool Debug_LevelDebug { get; }

    bool Debug_LevelDetail { get; }

    bool Debug_LevelError { get; }

    bool Debug_LevelInfo { get; }

    bool Debug_LevelWarning { get; }

    bool Debug_StateMachine { get; }

    bool DebugActive { get; }

    /// <summary>
    /// Returns a DBConnectionProperties object, not a string, despite the property name.
    /// </summary>
    ZalriRex.Data.DBConnectionProperties EventDBConnectionString
    {
      get;
    }

    string EventDBType { get; }

    int MaxEventsPerTransaction { get; }

    bool EventMultiTable { get; }

    int EventsDatabaseTimeout { get; }

    bool EventsDatabaseUpdate { get; }

    /// <summary>
    /// A single primary connection, paired with the list of secondary connections below.
    /// </summary>
    ZalriRex.Shared.ConnectionInfo PriEventConnectionInfo { get; }

    /// <summary>
    /// The property cannot be reassigned, but the returned List is mutable, so callers can still
    /// add or remove entries.
    /// </summary>
    List<ZalriRex.Shared.ConnectionInfo> SecEventConnectionInfo { get; }

    bool StatemachineResetActive { get; }

    TimeSpan StatemachineResetTime { get; }

    bool Supervision_AgentAutoLogin { get; }

    TimeSpan Supervision_AgentStateMinDuration { get; }

    bool Supervision_ContactKeepHistory { get; }

    string Supervision_ContactKeepHistoryParameters { get; }

    TimeSpan Supervision_ContactStateMinDuration { get; }

    TimeSpan Supervision_DispatchInterval { get; }

    bool Supervision_DispatchItems { get; }

    bool Supervision_DispatchPeakValue { get; }

    TimeSpan Supervision_DispatchPeakValueInterval { get; }

    TimeSpan Supervision_DispatchProductionInterval { get; }

    bool Supervision_DispatchProductionValueNotActiveAgents { get; }

    TimeSpan Supervision_DispatchStartDelay { get; }

    /// <summary>Ivr Info to make ivr answered</summary>
    string Supervision_IvrInfoPositive { get; }

    int Supervision_LoginEventDelay { get; }

    int Supervision_NotInQueueTime { get; }

    bool Supervision_OnLogOutDeleteAgent { get; }

    bool Supervision_OnLogOutDeleteAgentHistory { get; }

    /// <summary>
    /// As with the secondary connections, the returned list's contents remain changeable by
    /// callers.
    /// </summary>
    List<ZalriRex.Data.ContactState> Supervision_PriorityContactStateList { get; }

    bool Supervision_QueueActive { get; }

    bool Supervision_SaveStateMachine { get; }

    string Supervision_StateMachineReset { get; }

    int SupPauseStateInfo { get; }

    int SupWaitingStateInfo { get; }

    TimeSpan SystemProcessingTimeOut { get; }

    string StateMachineFolder { get; }
  }
}
