/*
 * Holds the dialer's tunable settings, each seeded with a default in its field initializer and
 * overwritten from the appSettings add/@key entries of an XML configuration file. Load reads the
 * file one key at a time and leaves a field untouched when its key is absent or its value fails to
 * parse. VerifyValidity reloads lazily: when more than 30 seconds have passed since the last check
 * and the file's last-write time differs from the stored one, it calls Load again. Only some
 * getters call VerifyValidity; the rest return whatever the most recent load, triggered by one of
 * those getters, left behind. The nested DialerRuleDefinition turns one rule entry into an action,
 * a time window and an optional dialing-mode override.
 */
using System;
using System.Xml;
using ZalriRex.Data;
using System.Diagnostics;
using System.Globalization;
using ZalriRex.ApplicationServer.Configuration;
using System.IO;

namespace ZalriRex.Dialer
{
	/// <summary>
	/// Every field below keeps its initializer value until Load finds a parsable entry for it. A
	/// later reload that no longer finds the key keeps the last value read rather than going back
	/// to the default, because Load never resets fields.
	/// </summary>
	public class DialerSettings : IDialerSettings
	{
		private bool m_IncludeOnlineInPredictiveComputations = true;
		private int m_SendDialInfoToAgentsMaxRate = 1000;
		private int m_EndDetectionTreshold = 100;
		private int m_EndRetrieveFrequency = 10;
		private bool m_UseConnectionPool = true;
		private int m_MinimumDurationBeforeCancel = 10;
		/// <summary>
		/// Both timestamps start at DateTime.MinValue, so the first VerifyValidity call always
		/// passes the 30-second test and sees the file's write time as changed, which performs the
		/// initial Load.
		/// </summary>
		private DateTime m_LastCheck = DateTime.MinValue;
		private DateTime m_LastModified = DateTime.MinValue;
		private int m_DefaultCallbackValidity = 30;
		/// <summary>
		/// No initializer, so the dialing delay is 0 until a dialingDelay entry is read.
		/// </summary>
		private int m_DialingDelay;
		private int m_SupInfoDelay = 10; // 10 seconds
		private int m_DBActionDelay = 10; // in seconds
		private string m_DBAction = String.Empty;
		private string m_DBActionActivities = String.Empty;
		private int m_CongestionDelay = 2000; // minimum 2 seconds before expediting the call to agent (should be at least 500 milliseconds)
		private int m_CongestionDelayDeviation = 0;
		private int m_ActivityMaximumLockDuration = -1;
		private int m_MaxConsecutiveCongestions = 10;
		private int m_DialerStatsMaxActivityDialingSamples = 50;
		private int m_DialerStatsMaxAgentsTransitionsSamples = 25;
		/// <summary>
		/// Load has no key for this value, so it stays 0.9 for the lifetime of the object.
		/// </summary>
		private double m_DialerStatsMovingAverageInertia = 0.9;
	    private bool m_ReEvaluateBlackListAfterNumberingRules = false;
		private bool m_IgnoreCallbackRulesInSearchMode = true;
		private bool m_LegacyDialingCount = false;

		private int m_IMMinutesBeforeReset = 5; // 5 minutes
		/// <summary>
		/// The IM floats are parsed with the invariant culture in Load, so "0.75" reads as 0.75
		/// even on a machine whose culture uses a comma as decimal separator.
		/// </summary>
		private float m_IMMinimumValue = 0.5f;
		private float m_IMMaximumValue = 5.0f;
		private float m_IMInitialValue = 0.75f;
		private float m_IMDecrementValue = -0.2f;
		private float m_IMIncrementValue = 0.05f;
		private float m_AbandonProximityCoef = 1.0f;
		private bool m_NeverNeedsProgressive = false;

		/// <summary>
		/// Stays null when the file has no contactsProviderType entry, unlike DBAction and
		/// DBActionActivities, which start as empty strings.
		/// </summary>
		private string m_ContactsProviderType;

		bool m_IncludeWrapupInPowerDialing = false;
		bool m_IncludeWrapupInRestrictedPowerDialing = false;
		bool m_SendDialInfoToAgents = false;

		/// <summary>
		/// Remains null until a dialerConnection entry is resolved without an exception.
		/// </summary>
		private DBConnectionProperties m_DialerConnection = null;
		private string m_ConfigFile;
		private HttpDomainSettings m_DomainSettings;
		private string m_ApplicationId;

		/// <summary>
		/// Each rule stays null when its key is missing or its entry cannot be turned into a
		/// DialerRuleDefinition.
		/// </summary>
		private DialerRuleDefinition m_FaxRule;
		private DialerRuleDefinition m_BusyRule;
		private DialerRuleDefinition m_DisturbedRule;
		private DialerRuleDefinition m_NoAnswerRule;
		private DialerRuleDefinition m_AnsweringMachineRule;
		private DialerRuleDefinition m_ValidityEllapsedRule;
		private DialerRuleDefinition m_AgentUnavailableRule;
		private DialerRuleDefinition m_AbandonedRule;
		private DialerRuleDefinition m_CallbackRule;
		private DialerRuleDefinition m_MissedRule;

		/// <summary>
		/// Only stores its arguments; nothing is read from disk until a getter that calls
		/// VerifyValidity runs.
		/// </summary>
		public DialerSettings(string configFile, HttpDomainSettings domainSettings, string appId)
		{
			m_ConfigFile = configFile;
			m_DomainSettings = domainSettings;
			m_ApplicationId = appId;
		}

		/// <summary>
		/// Parses the whole file on every call. An exception from XmlDocument.Load is not caught
		/// here and reaches whichever getter triggered the reload, while problems with individual
		/// entries are swallowed key by key.
		/// </summary>
		private void Load()
		{
            XmlDocument doc = new XmlDocument();
            doc.Load(m_ConfigFile);

            XmlNode node = null;

            // Each block selects the add element whose key attribute matches exactly (XPath string
            // comparison is case-sensitive) and reads its value attribute. The field keeps its
            // previous value if the element is missing, lacks a value attribute (the .Value access
            // then throws and is caught), or the text does not parse.
            node = doc.SelectSingleNode("configuration/appSettings/add[@key='IMMinutesBeforeReset']");
            if (node != null)
            {
                try
                {
                    // Int32.Parse here uses the current culture, while the float settings below
                    // use the invariant one.
                    m_IMMinutesBeforeReset = Int32.Parse(node.Attributes["value"].Value);
                }
                catch
                {
                }
            }

            node = doc.SelectSingleNode("configuration/appSettings/add[@key='IMMinimumValue']");
            if (node != null)
            {
                try
                {
                    m_IMMinimumValue = float.Parse(node.Attributes["value"].Value, NumberFormatInfo.InvariantInfo);
                }
                catch
                {
                }
            }

            node = doc.SelectSingleNode("configuration/appSettings/add[@key='IMMaximumValue']");
            if (node != null)
            {
                try
                {
                    m_IMMaximumValue = float.Parse(node.Attributes["value"].Value, NumberFormatInfo.InvariantInfo);
                }
                catch
                {
                }
            }

            node = doc.SelectSingleNode("configuration/appSettings/add[@key='IMInitialValue']");
            if (node != null)
            {
                try
                {
                    m_IMInitialValue = float.Parse(node.Attributes["value"].Value, NumberFormatInfo.InvariantInfo);
                }
                catch
                {
                }
            }

            node = doc.SelectSingleNode("configuration/appSettings/add[@key='AbandonProximityCoef']");
            if (node != null)
            {
                try
                {
                    m_AbandonProximityCoef = float.Parse(node.Attributes["value"].Value, NumberFormatInfo.InvariantInfo);
                }
                catch
                {
                }
            }

            node = doc.SelectSingleNode("configuration/appSettings/add[@key='IMDecrementValue']");
            if (node != null)
            {
                try
                {
                    m_IMDecrementValue = float.Parse(node.Attributes["value"].Value, NumberFormatInfo.InvariantInfo);
                }
                catch
                {
                }
            }

            node = doc.SelectSingleNode("configuration/appSettings/add[@key='IMIncrementValue']");
            if (node != null)
            {
                try
                {
                    m_IMIncrementValue = float.Parse(node.Attributes["value"].Value, NumberFormatInfo.InvariantInfo);
                }
                catch
                {
                }
            }

			// dialer connection
			node = doc.SelectSingleNode("configuration/appSettings/add[@key='dialerConnection']");
			if (node != null)
			{
				try
				{
					// The lookup is delegated to DBConnectionHelper with the domain settings and
					// application id from the constructor. Any failure leaves the previous
					// connection properties, or null on the first load.
					m_DialerConnection = DBConnectionHelper.GetDBConnectionProperties(m_DomainSettings, m_ApplicationId, node.Attributes["value"].Value);
				}
				catch
				{
				}
			}

			// endDetectionTreshold
			node = doc.SelectSingleNode("configuration/appSettings/add[@key='endDetectionTreshold']");
			if (node != null)
			{
				try
				{
					m_EndDetectionTreshold = Int32.Parse(node.Attributes["value"].Value);
				}
				catch
				{
				}
			}

			// useConnectionPool
			node = doc.SelectSingleNode("configuration/appSettings/add[@key='useConnectionPool']");
			if (node != null)
			{
				try
				{
					// Boolean.Parse accepts only true or false, in any letter case and with
					// surrounding whitespace; text such as 1 or yes throws and the previous value
					// stays.
					m_UseConnectionPool = Boolean.Parse(node.Attributes["value"].Value);
				}
				catch
				{
				}
			}

			// endRetrieveFrequency
			node = doc.SelectSingleNode("configuration/appSettings/add[@key='endRetrieveFrequency']");
			if (node != null)
			{
				try
				{
					m_EndRetrieveFrequency = Int32.Parse(node.Attributes["value"].Value);
				}
				catch
				{
				}
			}

			// minimumDurationBeforeCancel
			node = doc.SelectSingleNode("configuration/appSettings/add[@key='minimumDurationBeforeCancel']");
			if (node != null)
			{
				try
				{
					m_MinimumDurationBeforeCancel = Int32.Parse(node.Attributes["value"].Value);
				}
				catch
				{
				}
			}

			// includeWrapupInPowerDialing
			node = doc.SelectSingleNode("configuration/appSettings/add[@key='includeWrapupInPowerDialing']");
			if (node != null)
			{
				try
				{
					m_IncludeWrapupInPowerDialing = Boolean.Parse(node.Attributes["value"].Value);
				}
				catch
				{
				}
			}

			// neverNeedsProgressive
			node = doc.SelectSingleNode("configuration/appSettings/add[@key='neverNeedsProgressive']");
			if (node != null)
			{
				try
				{
					m_NeverNeedsProgressive = Boolean.Parse(node.Attributes["value"].Value);
				}
				catch
				{
				}
			}

			// includeWrapupInRestrictedPowerDialing
			node = doc.SelectSingleNode("configuration/appSettings/add[@key='includeWrapupInRestrictedPowerDialing']");
			if (node != null)
			{
				try
				{
					m_IncludeWrapupInRestrictedPowerDialing = Boolean.Parse(node.Attributes["value"].Value);
				}
				catch
				{
				}
			}

			// includeOnlineInPredictiveComputations
			node = doc.SelectSingleNode("configuration/appSettings/add[@key='includeOnlineInPredictiveComputations']");
			if (node != null)
			{
				try
				{
					m_IncludeOnlineInPredictiveComputations = Boolean.Parse(node.Attributes["value"].Value);
				}
				catch
				{
				}
			}

			// sendDialInfoToAgents
			node = doc.SelectSingleNode("configuration/appSettings/add[@key='sendDialInfoToAgents']");
			if (node != null)
			{
				try
				{
					m_SendDialInfoToAgents = Boolean.Parse(node.Attributes["value"].Value);
				}
				catch
				{
				}
			}

			// sendDialInfoToAgentsMaxRate
			node = doc.SelectSingleNode("configuration/appSettings/add[@key='sendDialInfoToAgentsMaxRate']");
			if (node != null)
			{
				try
				{
					// Parsed like the other integers, with no range check, so zero or negative
					// values are stored as given.
					m_SendDialInfoToAgentsMaxRate = Int32.Parse(node.Attributes["value"].Value);
				}
				catch
				{
				}
			}

			// dialer rules
			node = doc.SelectSingleNode("configuration/appSettings/add[@key='Fax']");
			if (node != null)
			{
				try
				{
					// The rule constructor throws when the entry has no action attribute. Unlike
					// the plain settings, that failure is written to the trace output before being
					// ignored, and the previously loaded rule object is kept.
					m_FaxRule = new DialerRuleDefinition(node);
				}
				catch (Exception e)
				{
					Trace.WriteLine(e.ToString());
				}
			}

			node = doc.SelectSingleNode("configuration/appSettings/add[@key='Disturbed']");
			if (node != null)
			{
				try
				{
					m_DisturbedRule = new DialerRuleDefinition(node);
				}
				catch (Exception e)
				{
					Trace.WriteLine(e.ToString());
				}
			}

			node = doc.SelectSingleNode("configuration/appSettings/add[@key='NoAnswer']");
			if (node != null)
			{
				try
				{
					m_NoAnswerRule = new DialerRuleDefinition(node);
				}
				catch (Exception e)
				{
					Trace.WriteLine(e.ToString());
				}
			}

			node = doc.SelectSingleNode("configuration/appSettings/add[@key='AnsweringMachine']");
			if (node != null)
			{
				try
				{
					m_AnsweringMachineRule = new DialerRuleDefinition(node);
				}
				catch (Exception e)
				{
					Trace.WriteLine(e.ToString());
				}
			}

			node = doc.SelectSingleNode("configuration/appSettings/add[@key='Busy']");
			if (node != null)
			{
				try
				{
					m_BusyRule = new DialerRuleDefinition(node);
				}
				catch (Exception e)
				{
					Trace.WriteLine(e.ToString());
				}
			}

			node = doc.SelectSingleNode("configuration/appSettings/add[@key='ValidityEllapsed']");
			if (node != null)
			{
				try
				{
					m_ValidityEllapsedRule = new DialerRuleDefinition(node);
				}
				catch (Exception e)
				{
					Trace.WriteLine(e.ToString());
				}
			}

			node = doc.SelectSingleNode("configuration/appSettings/add[@key='AgentUnavailable']");
			if (node != null)
			{
				try
				{
					m_AgentUnavailableRule = new DialerRuleDefinition(node);
				}
				catch (Exception e)
				{
					Trace.WriteLine(e.ToString());
				}
			}

			node = doc.SelectSingleNode("configuration/appSettings/add[@key='Abandoned']");
			if (node != null)
			{
				try
				{
					m_AbandonedRule = new DialerRuleDefinition(node);
				}
				catch (Exception e)
				{
					Trace.WriteLine(e.ToString());
				}
			}

			node = doc.SelectSingleNode("configuration/appSettings/add[@key='Callback']");
			if (node != null)
			{
				try
				{
					m_CallbackRule = new DialerRuleDefinition(node);
				}
				catch (Exception e)
				{
					Trace.WriteLine(e.ToString());
				}
			}

			node = doc.SelectSingleNode("configuration/appSettings/add[@key='Missed']");
			if (node != null)
			{
				try
				{
					m_MissedRule = new DialerRuleDefinition(node);
				}
				catch (Exception e)
				{
					Trace.WriteLine(e.ToString());
				}
			}
			

			// defaultCallbackValidity
			node = doc.SelectSingleNode("configuration/appSettings/add[@key='defaultCallbackValidity']");
			if (node != null)
			{
				try
				{
					// Read on every load, but its getter does not call VerifyValidity, so a change
					// is seen only after some checking getter reloads the file.
					m_DefaultCallbackValidity = Int32.Parse(node.Attributes["value"].Value);
				}
				catch
				{
				}
			}

			// dialingDelay
			node = doc.SelectSingleNode("configuration/appSettings/add[@key='dialingDelay']");
			if (node != null)
			{
				try
				{
					m_DialingDelay = Int32.Parse(node.Attributes["value"].Value);
				}
				catch
				{
				}
			}

			// ignoreCallbackRulesInSearchMode
			node = doc.SelectSingleNode("configuration/appSettings/add[@key='ignoreCallbackRulesInSearchMode']");
			if (node != null)
			{
				try
				{
					m_IgnoreCallbackRulesInSearchMode = Boolean.Parse(node.Attributes["value"].Value);
				}
				catch
				{
				}
			}
		    //reEvaluateBlackListAfterNumberingRules
            node = doc.SelectSingleNode("configuration/appSettings/add[@key='reEvaluateBlackListAfterNumberingRules']");
            if (node != null)
            {
                try
                {
                    m_ReEvaluateBlackListAfterNumberingRules = Boolean.Parse(node.Attributes["value"].Value);
                }
                catch
                {
                }
            }

			// legacyDialingCount
			node = doc.SelectSingleNode("configuration/appSettings/add[@key='legacyDialingCount']");
			if (node != null)
			{
				try
				{
					m_LegacyDialingCount = Boolean.Parse(node.Attributes["value"].Value);
				}
				catch
				{
				}
			}


			// supInfoDelay
			node = doc.SelectSingleNode("configuration/appSettings/add[@key='supInfoDelay']");
			if (node != null)
			{
				try
				{
					m_SupInfoDelay = Int32.Parse(node.Attributes["value"].Value);
				}
				catch
				{
				}
			}

            // Clamped after parsing, so a configured 0 or -5 becomes 1 while 15 stays 15. The
            // default of 10 passes the clamp unchanged.
            if (m_SupInfoDelay < 1)
                m_SupInfoDelay = 1;

			// DBActionDelay
			node = doc.SelectSingleNode("configuration/appSettings/add[@key='DBActionDelay']");
			if (node != null)
			{
				try
				{
					m_DBActionDelay = Int32.Parse(node.Attributes["value"].Value);
				}
				catch
				{
				}
			}

            // Same lower bound of 1 for DBActionDelay, applied on every load whether or not the
            // key was present.
            if (m_DBActionDelay < 1)
                m_DBActionDelay = 1;

			// congestionDelay
			node = doc.SelectSingleNode("configuration/appSettings/add[@key='congestionDelay']");
			if (node != null)
			{
				try
				{
					// Stored as read, with no clamping, unlike supInfoDelay and DBActionDelay.
					m_CongestionDelay = Int32.Parse(node.Attributes["value"].Value);
				}
				catch
				{
				}
			}

			// contactsProviderType
			node = doc.SelectSingleNode("configuration/appSettings/add[@key='contactsProviderType']");
			if (node != null)
			{
				try
				{
					// Taken verbatim as a string. Only a missing value attribute, which throws on
					// .Value, leaves the previous value.
					m_ContactsProviderType = node.Attributes["value"].Value;
				}
				catch
				{
				}
			}

			// DBAction
			node = doc.SelectSingleNode("configuration/appSettings/add[@key='DBAction']");
			if (node != null)
			{
				try
				{
					m_DBAction = node.Attributes["value"].Value;
				}
				catch
				{
				}
			}

			// DBActionActivities
			node = doc.SelectSingleNode("configuration/appSettings/add[@key='DBActionActivities']");
			if (node != null)
			{
				try
				{
					m_DBActionActivities = node.Attributes["value"].Value;
				}
				catch
				{
				}
			}

			// congestionDelayDeviation
			node = doc.SelectSingleNode("configuration/appSettings/add[@key='congestionDelayDeviation']");
			if (node != null)
			{
				try
				{
					m_CongestionDelayDeviation = Int32.Parse(node.Attributes["value"].Value);
				}
				catch
				{
				}
			}

			// activityMaximumLockDuration
			node = doc.SelectSingleNode("configuration/appSettings/add[@key='activityMaximumLockDuration']");
			if (node != null)
			{
				try
				{
					// Whatever integer the file gives, negative included, replaces the -1 default
					// without any range check.
					m_ActivityMaximumLockDuration = Int32.Parse(node.Attributes["value"].Value);
				}
				catch
				{
				}
			}

			// maxConsecutiveCongestions
			node = doc.SelectSingleNode("configuration/appSettings/add[@key='maxConsecutiveCongestions']");
			if (node != null)
			{
				try
				{
					m_MaxConsecutiveCongestions = Int32.Parse(node.Attributes["value"].Value);
				}
				catch
				{
				}
			}

			// dialerStatsMaxActivityDialingSamples
			node = doc.SelectSingleNode("configuration/appSettings/add[@key='dialerStatsMaxActivityDialingSamples']");
			if (node != null)
			{
				try
				{
					m_DialerStatsMaxActivityDialingSamples = Int32.Parse(node.Attributes["value"].Value);
				}
				catch
				{
				}
			}

			// dialerStatsMaxAgentsTransitionsSamples
			node = doc.SelectSingleNode("configuration/appSettings/add[@key='dialerStatsMaxAgentsTransitionsSamples']");
			if (node != null)
			{
				try
				{
					m_DialerStatsMaxAgentsTransitionsSamples = Int32.Parse(node.Attributes["value"].Value);
				}
				catch
				{
				}
			}

		}

		/// <summary>
		/// Throttles file checks to one per 30 seconds. If the last check was 20 seconds ago, the
		/// getter returns cached data at once. If it was 31 seconds ago, the new check time is
		/// recorded and the file's last-write time is compared with the stored one.
		/// </summary>
		private void VerifyValidity()
		{
			DateTime now = DateTime.Now;

			if (now.Subtract(m_LastCheck).TotalSeconds > 30.0)
			{

				// m_LastCheck is set before the file is touched, so the next 30 seconds skip the
				// check even if reading the write time or Load throws.
				m_LastCheck = now;

				// DateTime.Equals compares ticks, so any change to the write time, forward or
				// backward, counts as a modification and triggers Load.
				if (!File.GetLastWriteTime(m_ConfigFile).Equals(m_LastModified))
				{
					// The write time is read again here, and this reading is stored before Load
					// runs.
					m_LastModified = File.GetLastWriteTime(m_ConfigFile);
					Load();
				}
			}
		}

		/// <summary>
		/// This getter and the ones through SendDialInfoToAgentsMaxRate, the rule getters, and the
		/// IM, AbandonProximityCoef and NeverNeedsProgressive getters call VerifyValidity first.
		/// Reading them may therefore perform a file read and an XML parse.
		/// </summary>
		public bool UseConnectionPool
		{
			get
			{
				VerifyValidity();
				return m_UseConnectionPool;
			}
		}
		public int EndDetectionTreshold
		{
			get
			{
				VerifyValidity();
				return m_EndDetectionTreshold;
			}
		}

		public int EndRetrieveFrequency
		{
			get
			{
				VerifyValidity();
				return m_EndRetrieveFrequency;
			}
		}

		public int MinimumDurationBeforeCancel
		{
			get
			{
				VerifyValidity();
				return m_MinimumDurationBeforeCancel;
			}
		}

		public DBConnectionProperties DialerConnection
		{
			get
			{
				VerifyValidity();
				return m_DialerConnection;
			}
		}

		public bool IncludeWrapupInPowerDialing
		{
			get
			{
				VerifyValidity();
				return m_IncludeWrapupInPowerDialing;
			}
		}

		public bool IncludeWrapupInRestrictedPowerDialing
		{
			get
			{
				VerifyValidity();
				return m_IncludeWrapupInRestrictedPowerDialing;
			}
		}

		public bool IncludeOnlineInPredictiveComputations
		{
			get
			{
				VerifyValidity();
				return m_IncludeOnlineInPredictiveComputations;
			}
		}

		public bool SendDialInfoToAgents
		{
			get
			{
				VerifyValidity();
				return m_SendDialInfoToAgents;
			}
		}

		public int SendDialInfoToAgentsMaxRate
		{
			get
			{
				VerifyValidity();
				return m_SendDialInfoToAgentsMaxRate;
			}
		}

		

		/// <summary>
		/// Rule getters return null when the matching key is absent or its entry could not be
		/// constructed.
		/// </summary>
		public DialerRuleDefinition FaxRule
		{
			get
			{
				VerifyValidity();
				return m_FaxRule;
			}
		}

		public DialerRuleDefinition DisturbedRule
		{
			get
			{
				VerifyValidity();
				return m_DisturbedRule;
			}
		}

		public DialerRuleDefinition BusyRule
		{
			get
			{
				VerifyValidity();
				return m_BusyRule;
			}
		}

		public DialerRuleDefinition NoAnswerRule
		{
			get
			{
				VerifyValidity();
				return m_NoAnswerRule;
			}
		}

		public DialerRuleDefinition AnsweringMachineRule
		{
			get
			{
				VerifyValidity();
				return m_AnsweringMachineRule;
			}
		}

		public DialerRuleDefinition ValidityEllapsedRule
		{
			get
			{
				VerifyValidity();
				return m_ValidityEllapsedRule;
			}
		}

		public DialerRuleDefinition AgentUnavailableRule
		{
			get
			{
				VerifyValidity();
				return m_AgentUnavailableRule;
			}
		}

		public DialerRuleDefinition AbandonedRule
		{
			get
			{
				VerifyValidity();
				return m_AbandonedRule;
			}
		}

		public DialerRuleDefinition CallbackRule
		{
			get
			{
				VerifyValidity();
				return m_CallbackRule;
			}
		}

		public DialerRuleDefinition MissedRule
		{
			get
			{
				VerifyValidity();
				return m_MissedRule;
			}
		}

		/// <summary>
		/// This getter and the ones through MaxConsecutiveCongestions, plus ContactsProviderType,
		/// skip VerifyValidity. They return what the last load stored, or the field defaults if no
		/// checking getter has run yet, and never trigger a reload themselves.
		/// </summary>
		public int DefaultCallbackValidity
		{
			get
			{
				return m_DefaultCallbackValidity;
			}
		}

		public int DialingDelay
		{
			get
			{
				return m_DialingDelay;
			}
		}

		public bool IgnoreCallbackRulesInSearchMode
		{
			get
			{
				return m_IgnoreCallbackRulesInSearchMode;
			}
		}

        public bool ReEvaluateBlackListAfterNumberingRules
        {
            get
            {
                return m_ReEvaluateBlackListAfterNumberingRules;
            }
        }

		public bool LegacyDialingCount
		{
			get
			{
				return m_LegacyDialingCount;
			}
		}

		/// <summary>
		/// At least 1 once any load has run, because of the clamp in Load; before that it is the
		/// default 10.
		/// </summary>
		public int SupInfoDelay
		{
			get
			{
				return m_SupInfoDelay;
			}
		}

		public int DBActionDelay
		{
			get
			{
				return m_DBActionDelay;
			}
		}

		public string DBAction
		{
			get
			{
				return m_DBAction;
			}
		}

		public string DBActionActivities
		{
			get
			{
				return m_DBActionActivities;
			}
		}

		public int CongestionDelay
		{
			get
			{
				return m_CongestionDelay;
			}
		}

		public int CongestionDelayDeviation
		{
			get
			{
				return m_CongestionDelayDeviation;
			}
		}

		public int ActivityMaximumLockDuration
		{
			get
			{
				return m_ActivityMaximumLockDuration;
			}
		}

		public int DialerStatsMaxActivityDialingSamples
		{
			get
			{
				return m_DialerStatsMaxActivityDialingSamples;
			}
		}

		public double DialerStatsMovingAverageInertia
		{
			get
			{
				return m_DialerStatsMovingAverageInertia;
			}
		}

		public int DialerStatsMaxAgentsTransitionsSamples
		{
			get
			{
				return m_DialerStatsMaxAgentsTransitionsSamples;
			}
		}

		public int MaxConsecutiveCongestions
		{
			get
			{
				return m_MaxConsecutiveCongestions;
			}
		}

		/// <summary>
		/// The IM and coefficient getters check the file again before returning, like the first
		/// group of getters.
		/// </summary>
		public int IMMinutesBeforeReset
		{
			get
			{
				VerifyValidity();
				return m_IMMinutesBeforeReset;
			}
		}

		public float IMMinimumValue
		{
			get
			{
				VerifyValidity();
				return m_IMMinimumValue;
			}
		}

		public float IMMaximumValue
		{
			get
			{
				VerifyValidity();
				return m_IMMaximumValue;
			}
		}

		public float IMInitialValue
		{
			get
			{
				VerifyValidity();
				return m_IMInitialValue;
			}
		}

		public float AbandonProximityCoef
		{
			get
			{
				VerifyValidity();
				return m_AbandonProximityCoef;
			}
		}

		public float IMDecrementValue
		{
			get
			{
				VerifyValidity();
				return m_IMDecrementValue;
			}
		}

		public float IMIncrementValue
		{
			get
			{
				VerifyValidity();
				return m_IMIncrementValue;
			}
		}

		public bool NeverNeedsProgressive
		{
			get
			{
				VerifyValidity();
				return m_NeverNeedsProgressive;
			}
		}

        /// <summary>
        /// Returns null if no load has run yet or the file has no contactsProviderType entry.
        /// </summary>
        public string ContactsProviderType
        {
            get
            {
                return m_ContactsProviderType;
            }
        }

		/// <summary>
		/// One outcome rule: an action string, start and end times as integers, and a dialing-mode
		/// override stored as an int that is 0 unless set.
		/// </summary>
		public class DialerRuleDefinition
		{
			string m_Action;
			int m_StartTime;
			int m_EndTime;
			/// <summary>
			/// Left at 0 unless the XML entry asks for progressive dialing.
			/// </summary>
			int m_DialingModeOverride;
			public string Action
			{
				get
				{
					return m_Action;
				}
			}
			public int StartTime
			{
				get
				{
					return m_StartTime;
				}
			}
			public int EndTime
			{
				get
				{
					return m_EndTime;
				}
			}
			public int DialingModeOverride
			{
				get
				{
					return m_DialingModeOverride;
				}
			}

			/// <summary>
			/// Takes all four values as given, without the defaults or parsing applied by the XML
			/// constructor.
			/// </summary>
			public DialerRuleDefinition(string action, int startTime, int endtime, int dialingModeOverride)
			{
				m_Action = action;
				m_StartTime = startTime;
				m_EndTime = endtime;
				m_DialingModeOverride = dialingModeOverride;
			}

			/// <summary>
			/// The action attribute is required. Without it, Attributes["action"] is null and
			/// reading .Value throws, which Load catches and traces.
			/// </summary>
			public DialerRuleDefinition(XmlNode nde)
			{
				m_Action = nde.Attributes["action"].Value;
				bool intoProg; 
				// dialInProgressive can only switch the override on. "true" in any case sets it to
				// DialingMode.Progressive cast to int, while "false", unparsable text or a missing
				// attribute all leave it at 0.
				if (nde.Attributes["dialInProgressive"]!=null)
					if (Boolean.TryParse(nde.Attributes["dialInProgressive"].Value,out intoProg)) // ignore bad values
						if (intoProg) m_DialingModeOverride = (int)ZalriRex.Admin.DialingMode.Progressive;
				// StartTime has three outcomes: an absent attribute gives 0, "30" gives 30, and
				// text like "abc" gives the fallback 60. TryParse writes 0 into the field before
				// the fallback overwrites it.
				if (nde.Attributes["startTime"]!=null)
					if (!Int32.TryParse(nde.Attributes["startTime"].Value,out m_StartTime)) // default value if badvalue
					m_StartTime = 60;
				// EndTime follows the same pattern: 0 when the attribute is absent, the parsed
				// number when valid, and 120 for unparsable text.
				if (nde.Attributes["endTime"] != null)
					if (!Int32.TryParse(nde.Attributes["endTime"].Value,out m_EndTime)) // default is bad value
						m_EndTime = 120;
				
			}
		}
	}
}
