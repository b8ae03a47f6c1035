/*
 * Exposes dialer tuning values read from an application's settings and refreshes them whenever
 * that settings object reports a change. The constructor stores the domain settings and
 * application definition. It attaches one handler to the added, changed and removed events, then
 * runs that handler once so values are present right away. The handler rebuilds the fixed retry
 * rules, then reads each keyed string through typed GetValue overloads that fall back to a default
 * when the text is empty or does not parse. Consumers see the values only through the get-only
 * IDialerSettings contract, while the setters stay internal to the assembly.
 */
using System;
using System.Diagnostics;
using ZalriRex.Data;
using ZalriRex.ApplicationServer.Configuration;
using ZalriRex.ApplicationServer;

namespace ZalriRex.Dialer
{
    public class DialerSettings2 : IDialerSettings
    {
        /// <summary>
        /// Both fields are read on every reload to build DialerConnection, so they must hold their
        /// values before the first SettingsChanged call.
        /// </summary>
        private HttpDomainSettings m_DomainSettings;
        private IApplicationDefinition m_AppDefinition;

        /// <summary>
        /// Treats both null and an empty string as missing, so an empty configured value yields
        /// defaultValue rather than an empty string.
        /// </summary>
        private static string GetValue(string strVal, string defaultValue)
        {
            if (string.IsNullOrEmpty(strVal))
                return defaultValue;
            else
                return strVal;
        }
        /// <summary>
        /// bool.TryParse accepts only "true" or "false" in any letter case; anything else, such as
        /// "1" or "yes", returns defaultValue.
        /// </summary>
        private static bool GetValue(string strVal, bool defaultValue)
        {
            bool result;
            if (bool.TryParse(strVal, out result))
                return result;
            else
                return defaultValue;
        }
        /// <summary>
        /// Reads an integer string as a count of milliseconds: "1500" gives a TimeSpan of 1.5
        /// seconds, and non-integer text returns defaultValue.
        /// </summary>
        private static TimeSpan GetValue(string strVal, TimeSpan defaultValue)
        {
            int result;
            if (Int32.TryParse(strVal, out result))
                return new TimeSpan(0, 0, 0, 0, result);
            else
                return defaultValue;
        }
        /// <summary>
        /// Text outside the Int32 range, such as "3000000000", or with a decimal part, such as
        /// "2.5", fails to parse and returns defaultValue instead of throwing.
        /// </summary>
        private static int GetValue(string strVal, int defaultValue)
        {
            int result;
            if (Int32.TryParse(strVal, out result))
                return result;
            else
                return defaultValue;
        }
        /// <summary>
        /// The parse uses the invariant culture ("." as decimal separator), as DialerSettings does
        /// and the 1.20.2.9 update writes.
        /// </summary>
        private static float GetValue(string strVal, float defaultValue)
        {
            float result;
            // NumberStyles.Float allows a sign, a decimal point and an exponent but no thousands
            // separator, so "1e-1" parses to 0.1 while "0,5" falls back to defaultValue.
            if (float.TryParse(strVal, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out result))
                return result;
            else
                return defaultValue;
        }

        /// <summary>
        /// Handles all three settings events as well as the constructor's initial load. Only an
        /// HttpApplicationSettings argument triggers a reload; any other BaseSettings leaves every
        /// property unchanged.
        /// </summary>
        private void SettingsChanged(BaseSettings settings)
        {
            try
            {
                if (settings is HttpApplicationSettings)
                {
                    var settings1 = (HttpApplicationSettings)settings;
                    // The ten rules are not read from the settings. Every reload recreates them
                    // with the same fixed arguments, replacing any value assigned through the
                    // internal setters.
                    AbandonedRule = new DialerSettings.DialerRuleDefinition("SuggestRetryNotBefore", 60, 0, 0);
                    AgentUnavailableRule = new DialerSettings.DialerRuleDefinition("SuggestRetryNotBefore", 30, 0, 0);
                    AnsweringMachineRule = new DialerSettings.DialerRuleDefinition("SuggestRetryNotBefore", 120, 0, 0);
                    BusyRule = new DialerSettings.DialerRuleDefinition("SuggestRetryNotBefore", 10, 0, 0);
                    CallbackRule = new DialerSettings.DialerRuleDefinition("SuggestCallback", 60, 75, 0);
                    DisturbedRule = new DialerSettings.DialerRuleDefinition("SuggestDoNotRetry", 0, 0, 0);
                    FaxRule = new DialerSettings.DialerRuleDefinition("SuggestRetryNotBefore", 120, 0, 0);
                    MissedRule = new DialerSettings.DialerRuleDefinition("SuggestCallback", 60, 75, 0);
                    NoAnswerRule = new DialerSettings.DialerRuleDefinition("SuggestRetryNotBefore", 120, 0, 0);
                    ValidityEllapsedRule = new DialerSettings.DialerRuleDefinition("", 0, 0, 0);

                    // Each key is looked up by its exact string. When the returned text is null,
                    // empty or fails to parse, the literal default applies; for example,
                    // congestionDelay set to "abc" leaves CongestionDelay at 2000.
                    ActivityMaximumLockDuration = GetValue(settings1.Settings["activityMaximumLockDuration"], -1);
                    CongestionDelay = GetValue(settings1.Settings["congestionDelay"], 2000);
                    CongestionDelayDeviation = GetValue(settings1.Settings["congestionDelayDeviation"], 0);
                    ContactsProviderType = GetValue(settings1.Settings["contactsProviderType"], (string)null);
                    DBAction = GetValue(settings1.Settings["DBAction"], string.Empty);
                    DBActionActivities = GetValue(settings1.Settings["DBActionActivities"], string.Empty);
                    DBActionDelay = GetValue(settings1.Settings["DBActionDelay"], 10);
                    DefaultCallbackValidity = GetValue(settings1.Settings["defaultCallbackValidity"], 30);
                    // Unlike the other values, the connection is not taken from settings1. It is
                    // resolved from the stored domain settings and application definition under
                    // the "dialerConnection" name.
                    DialerConnection = DBConnectionHelper.GetDBConnectionProperties(m_DomainSettings, m_AppDefinition, "dialerConnection");
                    DialingDelay = GetValue(settings1.Settings["dialingDelay"], 0);
                    EndDetectionTreshold = GetValue(settings1.Settings["endDetectionTreshold"], -1);
                    EndRetrieveFrequency = GetValue(settings1.Settings["endRetrieveFrequency"], 60000);
                    IgnoreCallbackRulesInSearchMode = GetValue(settings1.Settings["ignoreCallbackRulesInSearchMode"], true);
                    ReEvaluateBlackListAfterNumberingRules = GetValue(settings1.Settings["reEvaluateBlackListAfterNumberingRules"], false);
                    // Float keys are parsed with the invariant culture, so a value such as "-0.15"
                    // must use a dot; written with a comma, it keeps the -0.2 default.
                    IMDecrementValue = GetValue(settings1.Settings["IMDecrementValue"], -0.2f);
                    IMIncrementValue = GetValue(settings1.Settings["IMIncrementValue"], 0.05f);
                    IMInitialValue = GetValue(settings1.Settings["IMInitialValue"], 0.75f);
                    AbandonProximityCoef = GetValue(settings1.Settings["AbandonProximityCoef"], 1f);
                    IMMaximumValue = GetValue(settings1.Settings["IMMaximumValue"], 5f);
                    IMMinimumValue = GetValue(settings1.Settings["IMMinimumValue"], 0.5f);
                    IMMinutesBeforeReset = GetValue(settings1.Settings["IMMinutesBeforeReset"], 5);
                    IncludeOnlineInPredictiveComputations = GetValue(settings1.Settings["includeOnlineInPredictiveComputations"], true);
                    SendDialInfoToAgents = GetValue(settings1.Settings["sendDialInfoToAgents"], false);
                    SendDialInfoToAgentsMaxRate = GetValue(settings1.Settings["sendDialInfoToAgentsMaxRate"], 1000);
                    IncludeWrapupInPowerDialing = GetValue(settings1.Settings["includeWrapupInPowerDialing"], false);
                    IncludeWrapupInRestrictedPowerDialing = GetValue(settings1.Settings["includeWrapupInRestrictedPowerDialing"], false);
                    MaxConsecutiveCongestions = GetValue(settings1.Settings["maxConsecutiveCongestions"], 10);
                    LegacyDialingCount = GetValue(settings1.Settings["legacyDialingCount"], false);
                    DialerStatsMaxActivityDialingSamples = GetValue(settings1.Settings["dialerStatsMaxActivityDialingSamples"], 50);
                    // This key goes through the float overload and the result widens to the double
                    // property, so the stored default is the float nearest 0.9 rather than the
                    // double 0.9.
                    DialerStatsMovingAverageInertia = GetValue(settings1.Settings["dialerStatsMovingAverageInertia"], 0.9f);
                    DialerStatsMaxAgentsTransitionsSamples = GetValue(settings1.Settings["dialerStatsMaxAgentsTransitionsSamples"], 25);
                    MinimumDurationBeforeCancel = GetValue(settings1.Settings["minimumDurationBeforeCancel"], 10);
                    NeverNeedsProgressive = GetValue(settings1.Settings["neverNeedsProgressive"], false);
                    SupInfoDelay = GetValue(settings1.Settings["supInfoDelay"], 10);
                    UseConnectionPool = GetValue(settings1.Settings["useConnectionPool"], true);
                }
            }
            catch (Exception excep)
            {
                // An exception stops the reload where it occurred. Properties assigned before it
                // keep their new values, later ones keep their previous values, and the error only
                // goes to the trace under this category.
                Trace.WriteLine(excep.ToString(), "CrEventServerConfig");
            }
        }
        /// <summary>
        /// If appDefinition is not a BaseSettings, no handler is attached and nothing is loaded.
        /// Every property then keeps its type default (null, 0 or false) unless set internally.
        /// </summary>
        public DialerSettings2(HttpDomainSettings domainSettings, IApplicationDefinition appDefinition)
        {
            m_AppDefinition = appDefinition;
            m_DomainSettings = domainSettings;
            if(appDefinition is BaseSettings)
            {
                ((BaseSettings)appDefinition).SettingsAdded += SettingsChanged;
                ((BaseSettings)appDefinition).SettingsChanged += SettingsChanged;
                ((BaseSettings)appDefinition).SettingsRemoved += SettingsChanged;
                // Runs the handler once so properties hold values before any event fires. It must
                // follow the field assignments, because the reload reads both fields to build
                // DialerConnection.
                SettingsChanged((BaseSettings)appDefinition);
            }
        }
        #region IDialerSettings Members

        /// <summary>
        /// Every setter is internal: code in this assembly can overwrite a value, but the next
        /// reload from an HttpApplicationSettings replaces it.
        /// </summary>
        public DialerSettings.DialerRuleDefinition AbandonedRule
        {
            get;
            internal set;
        }

        public DialerSettings.DialerRuleDefinition AgentUnavailableRule
        {
            get;
            internal set;
        }

        public DialerSettings.DialerRuleDefinition AnsweringMachineRule
        {
            get;
            internal set;
        }

        public DialerSettings.DialerRuleDefinition BusyRule
        {
            get;
            internal set;
        }

        public DialerSettings.DialerRuleDefinition CallbackRule
        {
            get;
            internal set;
        }

        public DialerSettings.DialerRuleDefinition DisturbedRule
        {
            get;
            internal set;
        }

        public DialerSettings.DialerRuleDefinition FaxRule
        {
            get;
            internal set;
        }

        public DialerSettings.DialerRuleDefinition MissedRule
        {
            get;
            internal set;
        }

        public DialerSettings.DialerRuleDefinition NoAnswerRule
        {
            get;
            internal set;
        }

        public DialerSettings.DialerRuleDefinition ValidityEllapsedRule
        {
            get;
            internal set;
        }

        public int ActivityMaximumLockDuration
        {
            get;
            internal set;
        }

        public int CongestionDelay
        {
            get;
            internal set;
        }

        public int CongestionDelayDeviation
        {
            get;
            internal set;
        }

        public string ContactsProviderType
        {
            get;
            internal set;
        }

        public string DBAction
        {
            get;
            internal set;
        }

        public string DBActionActivities
        {
            get;
            internal set;
        }

        public int DBActionDelay
        {
            get;
            internal set;
        }

        public int DefaultCallbackValidity
        {
            get;
            internal set;
        }

        /// <summary>
        /// Reassigned from DBConnectionHelper on each reload rather than parsed from a settings
        /// string.
        /// </summary>
        public DBConnectionProperties DialerConnection
        {
            get;
            internal set;
        }

        public int DialingDelay
        {
            get;
            internal set;
        }

        public int EndDetectionTreshold
        {
            get;
            internal set;
        }

        public int EndRetrieveFrequency
        {
            get;
            internal set;
        }

        public bool IgnoreCallbackRulesInSearchMode
        {
            get;
            internal set;
        }
        public bool ReEvaluateBlackListAfterNumberingRules
        {
            get;
            internal set;
        }

        public float IMDecrementValue
        {
            get;
            internal set;
        }

        public float IMIncrementValue
        {
            get;
            internal set;
        }

        public float IMInitialValue
        {
            get;
            internal set;
        }

        public float IMMaximumValue
        {
            get;
            internal set;
        }

        public float IMMinimumValue
        {
            get;
            internal set;
        }

        public int IMMinutesBeforeReset
        {
            get;
            internal set;
        }

        public bool SendDialInfoToAgents
        {
            get;
            internal set;
        }

        public int SendDialInfoToAgentsMaxRate
        {
            get;
            internal set;
        }

        public bool IncludeOnlineInPredictiveComputations
        {
            get;
            internal set;
        }

        public bool IncludeWrapupInPowerDialing
        {
            get;
            internal set;
        }

        public bool IncludeWrapupInRestrictedPowerDialing
        {
            get;
            internal set;
        }

        public int MaxConsecutiveCongestions
        {
            get;
            internal set;
        }

        public int MinimumDurationBeforeCancel
        {
            get;
            internal set;
        }

        public bool NeverNeedsProgressive
        {
            get;
            internal set;
        }

        public int SupInfoDelay
        {
            get;
            internal set;
        }

        public bool UseConnectionPool
        {
            get;
            internal set;
        }

        public int DialerStatsMaxActivityDialingSamples
        {
            get;
            internal set;
        }

        public int DialerStatsMaxAgentsTransitionsSamples
        {
            get;
            internal set;
        }

        public double DialerStatsMovingAverageInertia
        {
            get;
            internal set;
        }

        #endregion
        /// <summary>
        /// This property and LegacyDialingCount sit outside the region, yet both are also
        /// IDialerSettings members, implemented implicitly by these public getters.
        /// </summary>
        public float AbandonProximityCoef
        {
            get;
            internal set;
        }

        public bool LegacyDialingCount
        {
            get;
            internal set;
        }
    }
}
