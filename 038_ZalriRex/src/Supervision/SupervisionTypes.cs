using System;
using ZalriRex.Dispatcher;

namespace ZalriRex.Supervision
{
    /// <summary>The kinds of object the supervisor publishes; the dispatcher item of one is "Kind.Id".</summary>
    public enum SupervisionDataClass
    {
        Agent,
        Contact,
        ContactHistory,
        Inbound,
        Outbound,
        Queue,
        Team,
        Campaign,
    }

    /// <summary>The parts of an object to publish again.</summary>
    [Flags]
    public enum SupervisionRefreshType
    {
        None = 0,
        Parameter = 1,
        Realtime = 2,
        History = 4,
        Production = 8,
    }

    /// <summary>What the dispatcher publisher does with an item.</summary>
    public enum DisptacherAction
    {
        Add,
        Update,
        Remove,
    }

    /// <summary>
    /// Whether an item's data is one key and value or arrays of them. The publisher also spells it
    /// DispatcherSetType (Value: one key and value).
    /// </summary>
    public enum DispatcherType
    {
        ArrayValue,
        SingleValue,
        Value = SingleValue,
    }

    /// <summary>
    /// The production figures, numbered from 0 without gaps: Production keeps one slot per name.
    /// Counts are doubles and the names ending in Time durations.
    /// </summary>
    public enum SupProduction
    {
        OfferedCount,
        OfferedAnsweredCount,
        OfferedNoAnswerCount,
        ReDialCount,
        AgentHandledCount,
        AgentAbandonedCount,
        AgentUnHandledCount,
        InQueueTime,
        IncomingActionTime,
        OnlineActionTime,
        OnlinePreviewActionTime,
        OnHoldActionTime,
        WrapUpActionTime,
        ServiceActionTime,
        TransferActionTime,
        ConferenceActionTime,
        proc_TasksTime,
        cal_CommunicationActionTime,
        cal_WorkActionTime,
        FollowUpActionTime,
        FollowUpActionArgTime,
        FollowUpActionNegTime,
        FollowUpActionPosTime,
        OutgoingActionTime,
        IncomingActionArgTime,
        OnlineActionArgTime,
        OnlinePreviewActionArgTime,
        OnHoldActionArgTime,
        WrapUpActionArgTime,
        ServiceActionArgTime,
        TransferActionArgTime,
        ConferenceActionArgTime,
        proc_TasksArgTime,
        cal_CommunicationActionArgTime,
        cal_WorkActionArgTime,
        FollowUpActionArgArgTime,
        FollowUpActionArgNegTime,
        FollowUpActionArgPosTime,
        QualifiedCount,
        NotQualifiedCount,
        ArguedCount,
        PositiveCount,
        NegativeCount,
        NeutralCount,
        PositiveArgCount,
        NegativeArgCount,
        NeutralArgCount,
        PositiveNegArgCount,
        PositiveNeuArgCount,
        NegativeNeuArgCount,
        ServiceCount,
        cal_AvgArgComTime,
        CompletedContacts,
        CompletedContactsTime,
        DialingActionArgTime,
        DialingActionNegTime,
        DialingActionPosTime,
        DialingActionTime,
        NegativeSum,
        OnHoldActionNegTime,
        OnHoldActionPosTime,
        OnlineActionNegTime,
        OnlineActionPosTime,
        PositiveSum,
        WrapUpActionNegTime,
        WrapUpActionPosTime,
        cal_AvgArgWorkTime,
        cal_AvgComTime,
        cal_AvgNegComTime,
        cal_AvgNegValue,
        cal_AvgNegWorkTime,
        cal_AvgPosComTime,
        cal_AvgPosValue,
        cal_AvgPosWorkTime,
        cal_CommunicationActionNegTime,
        cal_CommunicationActionPosTime,
        cal_RatioArg_Tot,
        cal_RatioArg_TotQual,
        cal_RatioNeg_Tot,
        cal_RatioNeg_TotQual,
        cal_RatioPos_Tot,
        cal_RatioPos_TotQual,
        cal_RatioTotQual_Tot,
        cal_RationNeg_Arg,
        cal_RationPos_Arg,
        cal_WorkActionNegTime,
        cal_WorkActionPosTime,
    }
}

namespace ZalriRex.Supervision
{
    /// <summary>An object whose parts (Refresh) changed and are to be published again.</summary>
    public class SupervisionChangeEventArgs : SupervisionEventArgs
    {
        public SupervisionChangeEventArgs(string identifier, SupervisionDataClass dataClass, SupervisionRefreshType refresh)
            : base(identifier, dataClass)
        {
            Refresh = refresh;
        }

        public SupervisionRefreshType Refresh { get; private set; }
    }
}
