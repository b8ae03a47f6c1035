/*
 * Defines a read-only view of dialer options: retry rule definitions, integer delays and counts,
 * float coefficients, boolean switches, statistics sampling limits and the dialer database
 * connection. Every member is a getter, so consumers cannot change values through this contract;
 * DialerSettings2 fills them from application settings and reloads them when those settings
 * change.
 */
using ZalriRex.Data;

namespace ZalriRex.Dialer
{
    public interface IDialerSettings
    {
        /// <summary>
        /// The ten rule members use a type nested in DialerSettings, so every implementation
        /// depends on that class as well.
        /// </summary>
        DialerSettings.DialerRuleDefinition AbandonedRule { get; }
        DialerSettings.DialerRuleDefinition AgentUnavailableRule { get; }
        DialerSettings.DialerRuleDefinition AnsweringMachineRule { get; }
        DialerSettings.DialerRuleDefinition BusyRule { get; }
        DialerSettings.DialerRuleDefinition CallbackRule { get; }
        DialerSettings.DialerRuleDefinition DisturbedRule { get; }
        DialerSettings.DialerRuleDefinition FaxRule { get; }
        DialerSettings.DialerRuleDefinition MissedRule { get; }
        DialerSettings.DialerRuleDefinition NoAnswerRule { get; }
        DialerSettings.DialerRuleDefinition ValidityEllapsedRule { get; }
        int ActivityMaximumLockDuration { get; }
        int CongestionDelay { get; }
        int CongestionDelayDeviation { get; }
        string ContactsProviderType { get; }
        string DBAction { get; }
        string DBActionActivities { get; }
        int DBActionDelay { get; }
        int DefaultCallbackValidity { get; }
        /// <summary>
        /// DialerSettings2 resolves this connection through DBConnectionHelper rather than from a
        /// plain setting string.
        /// </summary>
        DBConnectionProperties DialerConnection { get; }
        int DialingDelay { get; }
        int EndDetectionTreshold { get; }
        int EndRetrieveFrequency { get; }
        bool IgnoreCallbackRulesInSearchMode { get; }
        bool LegacyDialingCount { get; }
        float IMDecrementValue { get; }
        float IMIncrementValue { get; }
        float IMInitialValue { get; }
        float AbandonProximityCoef { get; }
        float IMMaximumValue { get; }
        float IMMinimumValue { get; }
        int IMMinutesBeforeReset { get; }
        bool SendDialInfoToAgents { get; }
        int SendDialInfoToAgentsMaxRate { get; }
        bool IncludeOnlineInPredictiveComputations { get; }
        bool IncludeWrapupInPowerDialing { get; }
        bool IncludeWrapupInRestrictedPowerDialing { get; }
        int MaxConsecutiveCongestions { get; }
        int MinimumDurationBeforeCancel { get; }
        bool NeverNeedsProgressive { get; }
        int SupInfoDelay { get; }
        bool UseConnectionPool { get; }
        int DialerStatsMaxActivityDialingSamples { get; }
        int DialerStatsMaxAgentsTransitionsSamples { get; }
        /// <summary>
        /// The only double member; DialerSettings2 fills it from a float parse.
        /// </summary>
        double DialerStatsMovingAverageInertia { get; }
        bool ReEvaluateBlackListAfterNumberingRules { get; }
    }
}
