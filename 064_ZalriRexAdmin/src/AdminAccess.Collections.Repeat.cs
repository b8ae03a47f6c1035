using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Resources;
using System.Reflection;
using System.Threading;
using System.Data;
using System.Linq;
using ZalriRex.ApplicationServer.Diagnostics;
namespace ZalriRex.Admin
{
	/// <summary>
	/// This object will be used to access the data
	/// useable by administration clients : local and distant.
	/// </summary>
	public partial class AdminAccess
	{
		/// <summary>
		/// Resolved lazily. A monitor stored in the AppDomain data under "Monitoring" is used
		/// first, and only when none is there is a TraceMonitoring created from the CrAppServer
		/// assembly by name. Either way the log level is forced to Info, Warning, Error and Debug.
		/// </summary>
		public static IMonitoring Monitoring
		{
			get
			{
				if(m_Monitoring == null )
					m_Monitoring = AppDomain.CurrentDomain.GetData("Monitoring") as IMonitoring;
				if( m_Monitoring == null )
				{
					// If CrAppServer cannot be loaded, Type.GetType returns null and
					// Activator.CreateInstance throws, so the getter fails with no further
					// fallback.
					m_Monitoring = Activator.CreateInstance(Type.GetType("ZalriRex.ApplicationServer.Diagnostics.TraceMonitoring, CrAppServer")) as IMonitoring;
					m_Monitoring.LogLevel = MonitoringLevel.Info|MonitoringLevel.Warning|MonitoringLevel.Error|MonitoringLevel.Debug;
				}
				return m_Monitoring;
			}
			set
			{
				// The assigned monitor must not be null, since its LogLevel is set at once. Any
				// level the caller configured on it beforehand is overwritten.
				m_Monitoring = value;
				m_Monitoring.LogLevel = MonitoringLevel.Info|MonitoringLevel.Warning|MonitoringLevel.Error|MonitoringLevel.Debug;
			}
		}
		/// <summary>
		/// Returns attachments that are allowed to be added to activities
		/// </summary>
		public Attachment[] Attachments
		{
			get
			{
				// The reader lock only guards reading the field. The array itself is returned, not
				// a copy, so every caller shares the same instance and must not change its
				// elements in place. Timeout.Infinite makes the call wait for as long as a writer
				// holds the lock. The other array getters below follow the same rule.
				m_rwLock.AcquireReaderLock(Timeout.Infinite);
				try
				{
					return m_rAttachments;
				}
				finally
				{
					m_rwLock.ReleaseReaderLock();
				}
			}
		}
		/// <summary>
		/// Returns available predefined texts
		/// </summary>
		public PredefinedText[] PredefinedTexts
		{
			get
			{
				m_rwLock.AcquireReaderLock(Timeout.Infinite);
				try
				{
					return m_rPredefinedTexts;
				}
				finally
				{
					m_rwLock.ReleaseReaderLock();
				}
			}
		}
		/// <summary>
		/// Returns available campaigns
		/// </summary>
		public Campaign[] Campaigns
		{
			get
			{
				m_rwLock.AcquireReaderLock(Timeout.Infinite);
				try
				{
					return m_rCampaigns;
				}
				finally
				{
					m_rwLock.ReleaseReaderLock();
				}
			}
		}
		public Queue[] Queues
		{
			get
			{
				m_rwLock.AcquireReaderLock(Timeout.Infinite);
				try
				{
					return m_rQueues;
				}
				finally
				{
					m_rwLock.ReleaseReaderLock();
				}
			}
		}
		/// <summary>
		/// Returns available pause types
		/// </summary>
		public Pause[] Pauses
		{
			get
			{
				m_rwLock.AcquireReaderLock(Timeout.Infinite);
				try
				{
					return m_rPauses;
				}
				finally
				{
					m_rwLock.ReleaseReaderLock();
				}
			}
		}
		/// <summary>
		/// Returns links between dynamic parameters and output dynamic parameters
		/// </summary>
		public DynamicParameterLink[] DynamicParameterLinks
		{
			get
			{
				m_rwLock.AcquireReaderLock(Timeout.Infinite);
				try
				{
					return m_rLinks;
				}
				finally
				{
					m_rwLock.ReleaseReaderLock();
				}
			}
		}
		/// <summary>
		/// Returns free static settings
		/// </summary>
		public Setting[] Settings
		{
			get
			{
				m_rwLock.AcquireReaderLock(Timeout.Infinite);
				try
				{
					return m_rSettings;
				}
				finally
				{
					m_rwLock.ReleaseReaderLock();
				}
			}
		}
		/// <summary>
		/// Returns available Carriers
		/// </summary>
		public Carrier[] Carriers
		{
			get
			{
				m_rwLock.AcquireReaderLock(Timeout.Infinite);
				try
				{
					return m_rCarriers;
				}
				finally
				{
					m_rwLock.ReleaseReaderLock();
				}
			}
		}
		/// <summary>
		/// Returns phone number entries that are inside
		/// the NumberingPlan and not after <see cref="ResourcesCarriers"/> or <see cref="NumberFormats"/>.
		/// </summary>
		public NumberingPlanEntry[] NumberingPlanEntries
		{
			get
			{
				m_rwLock.AcquireReaderLock(Timeout.Infinite);
				try
				{
					return m_rNumberingPlanEntries;
				}
				finally
				{
					m_rwLock.ReleaseReaderLock();
				}
			}
		}
		/// <summary>
		/// Returns a list of resources for each carrier in Carriers
		/// </summary>
		public ResourceCarrier[] ResourcesCarriers
		{
			get
			{
				m_rwLock.AcquireReaderLock(Timeout.Infinite);
				try
				{
					return m_rResourcesCarriers;
				}
				finally
				{
					m_rwLock.ReleaseReaderLock();
				}
			}
		}
		/// <summary>
		/// Returns a list of phone number changes for each resource
		/// </summary>
		public NumberFormat[] NumberFormats
		{
			get
			{
				m_rwLock.AcquireReaderLock(Timeout.Infinite);
				try
				{
					return m_rNumberFormats;
				}
				finally
				{
					m_rwLock.ReleaseReaderLock();
				}
			}
		}
		/// <summary>
		/// Gets all view restrictions
		/// </summary>
		public ViewRestriction[] ViewRestrictions
		{
			get
			{
				m_rwLock.AcquireReaderLock(Timeout.Infinite);
				try
				{
					return m_rViewRestrictions;
				}
				finally
				{
					m_rwLock.ReleaseReaderLock();
				}
			}
		}
		/// <summary>
		/// Returns all callback rules
		/// </summary>
		public CallbackRule[] CallbackRules
		{
			get
			{
				m_rwLock.AcquireReaderLock(Timeout.Infinite);
				try
				{
					return m_rCallbackRules;
				}
				finally
				{
					m_rwLock.ReleaseReaderLock();
				}
			}
		}
		/// <summary>
		/// Returns all addressbooks
		/// </summary>
		public AddressBook[] AddressBooks
		{
			get
			{
				m_rwLock.AcquireReaderLock(Timeout.Infinite);
				try
				{
					return m_rAddressBooks;
				}
				finally
				{
					m_rwLock.ReleaseReaderLock();
				}
			}
			internal set { m_rAddressBooks = value; }
		}
		/// <summary>
		/// Returns all importmodels
		/// </summary>
		public ImportModel[] ImportModels
		{
			get
			{
				m_rwLock.AcquireReaderLock(Timeout.Infinite);
				try
				{
					return m_rImportModels;
				}
				finally
				{
					m_rwLock.ReleaseReaderLock();
				}
			}
		}
		/// <summary>
		/// Returns all importmodel steps
		/// </summary>
		public ImportModelStep[] ImportModelSteps
		{
			get
			{
				m_rwLock.AcquireReaderLock(Timeout.Infinite);
				try
				{
					return m_rImportModelSteps;
				}
				finally
				{
					m_rwLock.ReleaseReaderLock();
				}
			}
		}
		public ClosedAction[] ClosedActions
		{
			get
			{
				m_rwLock.AcquireReaderLock(Timeout.Infinite);
				try
				{
					return m_rClosedActions;
				}
				finally
				{
					m_rwLock.ReleaseReaderLock();
				}
			}
		}
		public AppointmentsArea[] AppointmentsAreas
		{
			get
			{
				m_rwLock.AcquireReaderLock(Timeout.Infinite);
				try
				{
					return m_rAppointmentsAreas;
				}
				finally
				{
					m_rwLock.ReleaseReaderLock();
				}
			}
		}
		public AppointmentsMember[] AppointmentsMembers
		{
			get
			{
				m_rwLock.AcquireReaderLock(Timeout.Infinite);
				try
				{
					return m_rAppointmentsMembers;
				}
				finally
				{
					m_rwLock.ReleaseReaderLock();
				}
			}
		}
		public AppointmentsSkill[] AppointmentsSkills
		{
			get
			{
				m_rwLock.AcquireReaderLock(Timeout.Infinite);
				try
				{
					return m_rAppointmentsSkills;
				}
				finally
				{
					m_rwLock.ReleaseReaderLock();
				}
			}
		}
		public AppointmentsLanguage[] AppointmentsLanguages
		{
			get
			{
				m_rwLock.AcquireReaderLock(Timeout.Infinite);
				try
				{
					return m_rAppointmentsLanguages;
				}
				finally
				{
					m_rwLock.ReleaseReaderLock();
				}
			}
		}
		public AppointmentsContext[] AppointmentsContexts
		{
			get
			{
				m_rwLock.AcquireReaderLock(Timeout.Infinite);
				try
				{
					return m_rAppointmentsContexts;
				}
				finally
				{
					m_rwLock.ReleaseReaderLock();
				}
			}
		}
		public AppointmentsRelation[] AppointmentsRelations
		{
			get
			{
				m_rwLock.AcquireReaderLock(Timeout.Infinite);
				try
				{
					return m_rAppointmentsRelations;
				}
				finally
				{
					m_rwLock.ReleaseReaderLock();
				}
			}
		}
		public AppointmentsMemberSkill[] AppointmentsMemberSkills
		{
			get
			{
				m_rwLock.AcquireReaderLock(Timeout.Infinite);
				try
				{
					return m_rAppointmentsMemberSkills;
				}
				finally
				{
					m_rwLock.ReleaseReaderLock();
				}
			}
		}
		public AppointmentsMemberLanguage[] AppointmentsMemberLanguages
		{
			get
			{
				m_rwLock.AcquireReaderLock(Timeout.Infinite);
				try
				{
					return m_rAppointmentsMemberLanguages;
				}
				finally
				{
					m_rwLock.ReleaseReaderLock();
				}
			}
		}
		public Qualification[] Qualifications
		{
			get
			{
				m_rwLock.AcquireReaderLock(Timeout.Infinite);
				try
				{
					return m_rQualifications;
				}
				finally
				{
					m_rwLock.ReleaseReaderLock();
				}
			}
			internal set{m_rQualifications=value;}
		}
		/// <summary>
		/// Returns all phones
		/// </summary>
		public Phone[] Phones
		{
			get
			{
				m_rwLock.AcquireReaderLock(Timeout.Infinite);
				try
				{
					return m_rPhones;
				}
				finally
				{
					m_rwLock.ReleaseReaderLock();
				}
			}
		}
		/// <summary>
		/// Returns all numberingrule
		/// </summary>
		public NumberingRule[] NumberingRules
		{
			get
			{
				m_rwLock.AcquireReaderLock(Timeout.Infinite);
				try
				{
					return m_rNumberingRules;
				}
				finally
				{
					m_rwLock.ReleaseReaderLock();
				}
			}
		}
		/// <summary>
		/// Returns all planning rules
		/// </summary>
		public Planning[] Plannings
		{
			get
			{
				m_rwLock.AcquireReaderLock(Timeout.Infinite);
				try
				{
					return m_rPlannings;
				}
				finally
				{
					m_rwLock.ReleaseReaderLock();
				}
			}
		}
		public ReportSettings[] ReportsSettings
		{
			get
			{
				m_rwLock.AcquireReaderLock(Timeout.Infinite);
				try
				{
					return m_rReportsSettings;
				}
				finally
				{
					m_rwLock.ReleaseReaderLock();
				}
			}
		}
		public Translation[] Translations
		{
			get
			{
				m_rwLock.AcquireReaderLock(Timeout.Infinite);
				try
				{
					return m_rTranslations;
				}
				finally
				{
					m_rwLock.ReleaseReaderLock();
				}
			}
		}
		public Resource[] Resources
		{
			get
			{
				m_rwLock.AcquireReaderLock(Timeout.Infinite);
				try
				{
					return m_rResources;
				}
				finally
				{
					m_rwLock.ReleaseReaderLock();
				}
			}
		}
		public Location[] Locations
		{
			get
			{
				m_rwLock.AcquireReaderLock(Timeout.Infinite);
				try
				{
					return m_rLocations;
				}
				finally
				{
					m_rwLock.ReleaseReaderLock();
				}
			}
		}
		public LocationCost[] LocationCosts
		{
			get
			{
				m_rwLock.AcquireReaderLock(Timeout.Infinite);
				try
				{
					return m_rLocationCosts;
				}
				finally
				{
					m_rwLock.ReleaseReaderLock();
				}
			}
		}
		public Topic[] Topics
		{
			get
			{
				m_rwLock.AcquireReaderLock(Timeout.Infinite);
				try
				{
					return m_rTopics;
				}
				finally
				{
					m_rwLock.ReleaseReaderLock();
				}
			}
		}
		/// <summary>
		/// Gets all available teams.
		/// </summary>
		public Team[] Teams
		{
			get
			{
				m_rwLock.AcquireReaderLock(Timeout.Infinite);
				try
				{
					return m_rTeams;
				}
				finally
				{
					m_rwLock.ReleaseReaderLock();
				}
			}
		}
		/// <summary>
		/// Gets all available skills.
		/// </summary>
		public Skill[] Skills
		{
			get
			{
				m_rwLock.AcquireReaderLock(Timeout.Infinite);
				try
				{
					return m_rSkills;
				}
				finally
				{
					m_rwLock.ReleaseReaderLock();
				}
			}
		}
		/// <summary>
		/// Gets all available languages.
		/// </summary>
		public Language[] Languages
		{
			get
			{
				m_rwLock.AcquireReaderLock(Timeout.Infinite);
				try
				{
					return m_rLanguages;
				}
				finally
				{
					m_rwLock.ReleaseReaderLock();
				}
			}
		}
		/// <summary>
		/// Returns all prompts
		/// </summary>
		public Prompt[] Prompts
		{
			get
			{
				m_rwLock.AcquireReaderLock(Timeout.Infinite);
				try
				{
					return m_rPrompts;
				}
				finally
				{
					m_rwLock.ReleaseReaderLock();
				}
			}
		}


		/// <summary>
		/// Gets all crosspoints between a selected team and other.
		/// </summary>
		public TeamCrossPoint[] CrossPoints
		{
			get
			{
				m_rwLock.AcquireReaderLock(Timeout.Infinite);
				try
				{
					return m_rCrossPoints;
				}
				finally
				{
					m_rwLock.ReleaseReaderLock();
				}
			}
		}
		/// <summary>
		/// Gets all agents.
		/// </summary>
		public Agent[] Agents
		{
			get
			{
				m_rwLock.AcquireReaderLock(Timeout.Infinite);
				try
				{
					return m_rAgents;
				}
				finally
				{
					m_rwLock.ReleaseReaderLock();
				}
			}
		}
		/// <summary>
		/// Gets all active agents.
		/// </summary>
		public Agent[] ActiveAgents
		{
			get
			{
				// Step 1, Build a new list from the allagents list
				List<Agent> agents = new List<Agent>();

				// The lock covers only the copy into the local list. The Active filter runs on
				// that copy after release, so the result reflects the array as it stood when
				// copied.
				m_rwLock.AcquireReaderLock(Timeout.Infinite);

				try
				{
					// Copy the agents
					agents.AddRange(m_rAgents);
				}
				finally
				{
					m_rwLock.ReleaseReaderLock();
				}

				// Step 2: Remove inactive agents
				for (int i = 0; i < agents.Count; i++)
				{
					if (!agents[i].Active)
					{
						agents.RemoveAt(i);
						// RemoveAt shifts every later agent down one slot, so the index steps back
						// to test the agent that has just moved into slot i. With [A inactive, B
						// inactive, C], removing A puts B at 0. Without the step back the loop
						// would move on to 1 and keep B.
						i -= 1;
					}
				}

				// return resulting agents
				return agents.ToArray();
			}
		}
		/// <summary>
		/// Gets all agents assigned to teams.
		/// </summary>
		public AgentTeam[] AgentsTeams
		{
			get
			{
				m_rwLock.AcquireReaderLock(Timeout.Infinite);
				try
				{
					return m_rAgentsTeams;
				}
				finally
				{
					m_rwLock.ReleaseReaderLock();
				}
			}
		}
		/// <summary>
		/// Gets all agents assigned to skills.
		/// </summary>
		public AgentSkill[] AgentsSkills
		{
			get
			{
				m_rwLock.AcquireReaderLock(Timeout.Infinite);
				try
				{
					return m_rAgentsSkills;
				}
				finally
				{
					m_rwLock.ReleaseReaderLock();
				}
			}
		}
		/// <summary>
		/// Gets all Activities qualifications exclusions.
		/// </summary>
		public ActivityQualificationExclusion[] ActivitiesQualificationsExclusions
		{
			get
			{
				m_rwLock.AcquireReaderLock(Timeout.Infinite);
				try
				{
					return m_rActivitiesQualificationsExclusions;
				}
				finally
				{
					m_rwLock.ReleaseReaderLock();
				}
			}
		}
		/// <summary>
		/// Gets all agents assigned to languages.
		/// </summary>
		public AgentLanguage[] AgentLanguages
		{
			get
			{
				m_rwLock.AcquireReaderLock(Timeout.Infinite);
				try
				{
					return m_rAgentLanguages;
				}
				finally
				{
					m_rwLock.ReleaseReaderLock();
				}
			}
		}
		/// <summary>
		/// Gets all activities assigned to skills.
		/// </summary>
		public ActivitySkill[] ActivitiesSkills
		{
			get
			{
				m_rwLock.AcquireReaderLock(Timeout.Infinite);
				try
				{
					return m_rActivitiesSkills;
				}
				finally
				{
					m_rwLock.ReleaseReaderLock();
				}
			}
		}
		/// <summary>
		/// Gets all activities assigned to languages.
		/// </summary>
		public ActivityLanguage[] ActivitiesLanguages
		{
			get
			{
				m_rwLock.AcquireReaderLock(Timeout.Infinite);
				try
				{
					return m_rActivitiesLanguages;
				}
				finally
				{
					m_rwLock.ReleaseReaderLock();
				}
			}
		}

		/// <summary>
		/// Gets all activities assigned to queues.
		/// </summary>
		public ActivityQueue[] ActivitiesQueues
		{
			get
			{
				m_rwLock.AcquireReaderLock(Timeout.Infinite);
				try
				{
					return m_rActivitiesQueues;
				}
				finally
				{
					m_rwLock.ReleaseReaderLock();
				}
			}
		}
		/// <summary>
		/// Gets all Preprocessors.
		/// </summary>
		public Preprocessor[] Preprocessors
		{
			get
			{
				m_rwLock.AcquireReaderLock(Timeout.Infinite);
				try
				{
					return m_rPreprocessors;
				}
				finally
				{
					m_rwLock.ReleaseReaderLock();
				}
			}
		}
		public Plugin[] Plugins
		{
			get
			{
				m_rwLock.AcquireReaderLock(Timeout.Infinite);
				try
				{
					return m_rPlugins;
				}
				finally
				{
					m_rwLock.ReleaseReaderLock();
				}
			}
		}
		public InboundActivity[] InboundActivities
		{
			get
			{
				m_rwLock.AcquireReaderLock(Timeout.Infinite);
				try
				{
					return m_rInboundActivities;
				}
				finally
				{
					m_rwLock.ReleaseReaderLock();
				}
			}
		}
		public OutboundActivity[] OutboundActivities
		{
			get
			{
				m_rwLock.AcquireReaderLock(Timeout.Infinite);
				try
				{
					// Unlike the other getters, this builds a fresh array from the dictionary
					// values on every call. The array comes out in the dictionary's enumeration
					// order.
					return m_OutboundActivities.Values.ToArray();
				}
				finally
				{
					m_rwLock.ReleaseReaderLock();
				}
			}
		}
		public AmdSettings[] AmdSettings
		{
			get
			{
				m_rwLock.AcquireReaderLock(Timeout.Infinite);
				try
				{
					return m_rAmdSettings;
				}
				finally
				{
					m_rwLock.ReleaseReaderLock();
				}
			}
		}

		public StaticFrequency[] StaticFrequencies
		{
			get
			{
				// The static lists are read without the reader lock. ToArray gives each caller its
				// own copy, so changing the result does not touch the list.
				return m_rStaticFrequencies.ToArray();
			}
		}
		public StaticAppointmentRule[] StaticAppointmentRules
		{
			get
			{
				return m_rStaticAppointmentRules.ToArray();
			}
		}

		public StaticOverflowAction[] StaticOverflowActions
		{
            get
            {
                return m_rStaticOverflowActions.ToArray();
            }
        }

		public StaticOutboundClosingAction[] StaticOutboundClosingActions
		{
			get
			{
				return m_rStaticOutboundClosingActions.ToArray();
			}
		}

		public StaticOverflowCondition[] StaticOverflowConditions
		{
			get
			{
				return m_rStaticOverflowConditions.ToArray();
			}
		}
		
		public StaticNumberingCallType[] StaticNumberingCallTypes
		{
			get
			{
				return m_rStaticNumberingCallTypes.ToArray();
			}
		}
		
		public StaticQualificationAction[] StaticQualificationsActions
		{
			get
			{
				return m_rStaticQualificationActions.ToArray();
			}
		}

		public StaticLanguage[] StaticLanguages
		{
			get
			{
				return m_rStaticLanguages.ToArray();
			}
		}
		public StaticMediaTypes[] StaticMediaTypes
		{
			get
			{
				return m_rStaticMediaTypes.ToArray();
			}
		}
		public StaticDialDisconnections[] StaticDialDisconnections
		{
			get
			{
				return m_rStaticDialDisconnections.ToArray();
			}
		}

		public StaticOutboundAbandonRateModes[] StaticOutboundAbandonRateModes
		{
			get
			{
				return m_rStaticOutboundAbandonRateModes.ToArray();
			}
		}
		public StaticOutboundModes[] StaticOutboundModes
		{
			get
			{
				return m_rStaticOutboundModes.ToArray();
			}
		}

		public string[] GroupKeys
		{
			get
			{
				// The shared array is returned directly, not copied.
				return ftKeys;
			}
		}
		/// <summary>
		/// Per-type keys are used only when caching is done and a type is given; otherwise all keys
		/// come back. The lookup uses the type's ToString(), which is its full name. The indexer
		/// throws KeyNotFoundException for a type with no entry.
		/// </summary>
		public string[] TypedGroupKeys(Type tpe)
		{
			if(m_bIsCached)
			{
				if(tpe != null)
				{	
					return ftKeyByType[tpe.ToString()].ToArray();
				}
			}
			return ftKeys;
		}
		
		public string DefaultAgentAccount
		{
			get
			{
				// One above the highest known account, as text. With 1040 as the highest, the
				// default is "1041".
				return (highestAgentAccount+1).ToString();
			}
		}

		public Resource[] GetCompatibleResources(string pluginName)
		{
			// Takes one snapshot through the locked property, and the loop then runs without the
			// lock. An empty array results when no resource lists the plugin.
			Resource[] resources = Resources;
			List<Resource> compatibleResources = new List<Resource>();
			for (int i = 0; i < resources.Length; i++)
			{
				if (resources[i].AddonsCompatibility.Contains(pluginName))
				{
					compatibleResources.Add(resources[i]);
				}
			}

			return compatibleResources.ToArray();
		}

		public Queue[] GetActiveQueues(MediaType media)
		{
			List<Queue> retVal = new List<Queue>();
			 
			m_rwLock.AcquireReaderLock(Timeout.Infinite);
			try
			{
				for (int i = 0; i < m_rQueues.Length; i++)
				{
					// A queue must be both active and of the requested media type.
					if (m_rQueues[i].Active && m_rQueues[i].Type==media)
						retVal.Add(m_rQueues[i]);
				}
			}
			finally
			{
				m_rwLock.ReleaseReaderLock();
			}

			return retVal.ToArray();
		}

		public Preprocessor[] GetPreprocessors(MediaType media)
		{
			List<Preprocessor> retVal = new List<Preprocessor>();

			m_rwLock.AcquireReaderLock(Timeout.Infinite);
			try
			{
				for (int i = 0; i < m_rPreprocessors.Length; i++)
				{
					// Only the media type is checked here; there is no Active test as in
					// GetActiveQueues.
					if (m_rPreprocessors[i].Type == media)
						retVal.Add(m_rPreprocessors[i]);
				}
			}
			finally
			{
				m_rwLock.ReleaseReaderLock();
			}

			return retVal.ToArray();
		}

		/// <summary>
		/// Compares two lists of Team objects and compares them
		/// using the Equals function. Items of oldItems that are not in newItems are
		/// reported through the Removed event, items of newItems that are not in oldItems are
		/// reported through the Added event and items that are in oldItems and not equal
		/// to the same ID item in newItems are reported through the Modified event.
		/// </summary>
		private bool CompareTeams(Team[] oldItems, Team[] newItems)
		{
			bool Changed = false;
			bool found;
			SortedList<string,Team> List2 = new SortedList<string,Team>();
			int i,j;
			for(i=0;i<newItems.Length;i++)
			{
				// Every new item is seeded here. Matches found below are taken out, so whatever is
				// left after the old-item loop is exactly the set of additions. SortedList.Add
				// throws ArgumentException when two new items share an Id, and
				// ArgumentNullException for a null Id.
				List2.Add(newItems[i].Id, newItems[i]);
			}
			for(i=0;i<oldItems.Length;i++)
			{
				found = false;
				// The inner search is linear, so the cost grows with old count times new count.
				for(j=0;j<newItems.Length;j++)
				{
					if(newItems[j].Id.Equals(oldItems[i].Id))
					{
						// An Id repeated in oldItems matches the same new item again. Removing an
						// absent key from SortedList does nothing, so there is no exception, but
						// Modified can fire once per duplicate.
						List2.Remove(newItems[j].Id);
						found = true;
						if(!newItems[j].Equals(oldItems[i]))
						{
							Changed = true;
							if(ModifiedTeam != null)
								ModifiedTeam(oldItems[i],newItems[j]);
						}
						break;
					}
				}
				if(!found)
				{
					Changed = true;
					if(RemovedTeam != null)
						RemovedTeam(oldItems[i]);
				}
			}

			// Additions are raised after all modifications and removals. They come in ascending Id
			// order as kept by the SortedList, not in the order of newItems.
			for(i=0;i<List2.Count;i++)
			{
				Changed = true;
				if(AddedTeam != null)
					AddedTeam(List2.Values[i]);
			}
			// True when any difference was found, whether or not a handler was attached.
			return Changed;
		}
		/// <summary>
		/// Compares two lists of Skill objects and compares them
		/// using the Equals function. Items of oldItems that are not in newItems are
		/// reported through the Removed event, items of newItems that are not in oldItems are
		/// reported through the Added event and items that are in oldItems and not equal
		/// to the same ID item in newItems are reported through the Modified event.
		/// </summary>
		private bool CompareSkills(Skill[] oldItems, Skill[] newItems)
		{
			bool Changed = false;
			bool found;
			SortedList<string,Skill> List2 = new SortedList<string,Skill>();
			int i,j;
			for(i=0;i<newItems.Length;i++)
			{
				// Same rules as CompareTeams. A duplicate Id among newItems makes Add throw, and
				// additions follow all removals and modifications in Id order.
				List2.Add(newItems[i].Id, newItems[i]);
			}
			for(i=0;i<oldItems.Length;i++)
			{
				found = false;
				for(j=0;j<newItems.Length;j++)
				{
					if(newItems[j].Id.Equals(oldItems[i].Id))
					{
						List2.Remove(newItems[j].Id);
						found = true;
						if(!newItems[j].Equals(oldItems[i]))
						{
							Changed = true;
							if(ModifiedSkill != null)
								ModifiedSkill(oldItems[i],newItems[j]);
						}
						break;
					}
				}
				if(!found)
				{
					Changed = true;
					if(RemovedSkill != null)
						RemovedSkill(oldItems[i]);
				}
			}

			for(i=0;i<List2.Count;i++)
			{
				Changed = true;
				if(AddedSkill != null)
					AddedSkill(List2.Values[i]);
			}
			return Changed;
		}
		/// <summary>
		/// Compares two lists of Language objects and compares them
		/// using the Equals function. Items of oldItems that are not in newItems are
		/// reported through the Removed event, items of newItems that are not in oldItems are
		/// reported through the Added event and items that are in oldItems and not equal
		/// to the same ID item in newItems are reported through the Modified event.
		/// </summary>
		private bool CompareLanguages(Language[] oldItems, Language[] newItems)
		{
			bool Changed = false;
			bool found;
			SortedList<string,Language> List2 = new SortedList<string,Language>();
			int i,j;
			for(i=0;i<newItems.Length;i++)
			{
				// Same rules as CompareTeams. A duplicate Id among newItems makes Add throw, and
				// additions come last in Id order.
				List2.Add(newItems[i].Id, newItems[i]);
			}
			for(i=0;i<oldItems.Length;i++)
			{
				found = false;
				for(j=0;j<newItems.Length;j++)
				{
					if(newItems[j].Id.Equals(oldItems[i].Id))
					{
						List2.Remove(newItems[j].Id);
						found = true;
						if(!newItems[j].Equals(oldItems[i]))
						{
							Changed = true;
							if(ModifiedLanguage != null)
								ModifiedLanguage(oldItems[i],newItems[j]);
						}
						break;
					}
				}
				if(!found)
				{
					Changed = true;
					if(RemovedLanguage != null)
						RemovedLanguage(oldItems[i]);
				}
			}

			for(i=0;i<List2.Count;i++)
			{
				Changed = true;
				if(AddedLanguage != null)
					AddedLanguage(List2.Values[i]);
			}
			return Changed;
		}
		/// <summary>
		/// Compares two lists of Agent objects and compares them
		/// using the Equals function. Items of oldItems that are not in newItems are
		/// reported through the Removed event, items of newItems that are not in oldItems are
		/// reported through the Added event and items that are in oldItems and not equal
		/// to the same ID item in newItems are reported through the Modified event.
		/// </summary>
		private bool CompareAgents(Agent[] oldItems, Agent[] newItems)
		{
			bool Changed = false;
			bool found;
			SortedList<string,Agent> List2 = new SortedList<string,Agent>();
			int i,j;
			for(i=0;i<newItems.Length;i++)
			{
				// Same rules as CompareTeams. A duplicate agent Id among newItems makes Add throw,
				// and additions come last in Id order.
				List2.Add(newItems[i].Id, newItems[i]);
			}
			for(i=0;i<oldItems.Length;i++)
			{
				found = false;
				for(j=0;j<newItems.Length;j++)
				{
					if(newItems[j].Id.Equals(oldItems[i].Id))
					{
						List2.Remove(newItems[j].Id);
						found = true;
						if(!newItems[j].Equals(oldItems[i]))
						{
							Changed = true;
							if(ModifiedAgent != null)
								ModifiedAgent(oldItems[i],newItems[j]);
						}
						break;
					}
				}
				if(!found)
				{
					Changed = true;
					if(RemovedAgent != null)
						RemovedAgent(oldItems[i]);
				}
			}

			for(i=0;i<List2.Count;i++)
			{
				Changed = true;
				if(AddedAgent != null)
					AddedAgent(List2.Values[i]);
			}
			return Changed;
		}

		/// <summary>
		/// Raises ModifiedTeamChange for agents present in both arrays whose teams differ as judged
		/// by CheckTeamChanged. Agents found in only one array are ignored here; CompareAgents
		/// reports those.
		/// </summary>
		private bool CompareAgentTeamChanges(Agent[] oldItems, Agent[] newItems)
		{
			bool Changed = false;
			int i,j;
			for(i=0;i<oldItems.Length;i++)
			{
				for(j=0;j<newItems.Length;j++)
				{
					if(newItems[j].Id.Equals(oldItems[i].Id))
					{
						if(newItems[j].CheckTeamChanged(oldItems[i]))
						{
							Changed = true;
							if(ModifiedTeamChange != null)
								ModifiedTeamChange(oldItems[i],newItems[j]);
						}
						break;
					}
				}
			}
			return Changed;
		}

		/// <summary>
		/// Compares two lists of InboundActivity objects and compares them
		/// using the Equals function. Items of oldItems that are not in newItems are
		/// reported through the Removed event, items of newItems that are not in oldItems are
		/// reported through the Added event and items that are in oldItems and not equal
		/// to the same ID item in newItems are reported through the Modified event.
		/// </summary>
		private bool CompareInboundActivities(InboundActivity[] oldItems, InboundActivity[] newItems)
		{
			bool Changed = false;
			bool found;
			SortedList<string,InboundActivity> List2 = new SortedList<string,InboundActivity>();
			int i,j;
			for(i=0;i<newItems.Length;i++)
			{
				// Same rules as CompareTeams. A duplicate Id among newItems makes Add throw, and
				// additions come last in Id order.
				List2.Add(newItems[i].Id, newItems[i]);
			}
			for(i=0;i<oldItems.Length;i++)
			{
				found = false;
				for(j=0;j<newItems.Length;j++)
				{
					if(newItems[j].Id.Equals(oldItems[i].Id))
					{
						List2.Remove(newItems[j].Id);
						found = true;
						if(!newItems[j].Equals(oldItems[i]))
						{
							Changed = true;
							if(ModifiedInboundActivity != null)
								ModifiedInboundActivity(oldItems[i],newItems[j]);
						}
						break;
					}
				}
				if(!found)
				{
					Changed = true;
					if(RemovedInboundActivity != null)
						RemovedInboundActivity(oldItems[i]);
				}
			}

			for(i=0;i<List2.Count;i++)
			{
				Changed = true;
				if(AddedInboundActivity != null)
					AddedInboundActivity(List2.Values[i]);
			}
			return Changed;
		}
		/// <summary>
		/// Compares two dictionaries of OutboundActivity objects and compares them
		/// using the Equals function. Items of oldItems that are not in newItems are
		/// reported through the Removed event, items of newItems that are not in oldItems are
		/// reported through the Added event and items that are in oldItems and not equal
		/// to the same key item in newItems are reported through the Modified event.
		/// </summary>
		private bool CompareOutboundActivities(Dictionary<string, OutboundActivity> oldItems, Dictionary<string, OutboundActivity> newItems)
		{
			var Changed = false;
			
			// Working copy, so that removing matched keys leaves the caller's newItems untouched.
			// The keys left over are the additions.
			var copyChanged = new Dictionary<string, OutboundActivity>(newItems);

			foreach(KeyValuePair<string, OutboundActivity> item in oldItems)
            {
                if (newItems.ContainsKey(item.Key))
                {
					copyChanged.Remove(item.Key);

                    // Equals alone decides modification, and an equal pair raises nothing.
                    if (!newItems[item.Key].Equals(item.Value))
                    {	
						Changed = true;
						if (ModifiedOutboundActivity != null)
							ModifiedOutboundActivity(item.Value, newItems[item.Key]);
                    }
                }
				else
                {
					Changed = true;
					if (RemovedOutboundActivity != null)
						RemovedOutboundActivity(item.Value);
                }
			}

			// Additions follow the dictionary's enumeration order, so unlike the array comparers
			// they are not sorted by key.
			foreach(KeyValuePair<string, OutboundActivity> item in copyChanged)
            {
				Changed = true;
				if (AddedOutboundActivity != null)
					AddedOutboundActivity(item.Value);
			}
			return Changed;
		}

		private void CompareClosedActions(ClosedAction[] oldItems, ClosedAction[] newItems)
		{
		}
		/// <summary>
		/// Compares two lists of AppointmentsContext objects and compares them
		/// using the Equals function. Items of oldItems that are not in newItems are
		/// reported through the Removed event, items of newItems that are not in oldItems are
		/// reported through the Added event and items that are in oldItems and not equal
		/// to the same ID item in newItems are reported through the Modified event.
		/// </summary>
		private bool CompareAppointmentsContexts(AppointmentsContext[] oldItems, AppointmentsContext[] newItems)
		{
			bool Changed = false;
			bool found;
			SortedList<string,AppointmentsContext> List2 = new SortedList<string,AppointmentsContext>();
			int i,j;
			for(i=0;i<newItems.Length;i++)
			{
				// Same rules as CompareTeams. A duplicate Id among newItems makes Add throw, and
				// additions come last in Id order.
				List2.Add(newItems[i].Id, newItems[i]);
			}
			for(i=0;i<oldItems.Length;i++)
			{
				found = false;
				for(j=0;j<newItems.Length;j++)
				{
					if(newItems[j].Id.Equals(oldItems[i].Id))
					{
						List2.Remove(newItems[j].Id);
						found = true;
						if(!newItems[j].Equals(oldItems[i]))
						{
							Changed = true;
							if(ModifiedAppointmentsContext != null)
								ModifiedAppointmentsContext(oldItems[i],newItems[j]);
						}
						break;
					}
				}
				if(!found)
				{
					Changed = true;
					if(RemovedAppointmentsContext != null)
						RemovedAppointmentsContext(oldItems[i]);
				}
			}

			for(i=0;i<List2.Count;i++)
			{
				Changed = true;
				if(AddedAppointmentsContext != null)
					AddedAppointmentsContext(List2.Values[i]);
			}
			return Changed;
		}
		/// <summary>
		/// Raises a Modified event for one item of the named table. The current instance is passed
		/// as both old and new, since no earlier snapshot is at hand. A null or unknown table name,
		/// or an id the lookup does not find, raises nothing.
		/// </summary>
		private void RaiseModified(string id, string table)
		{
			if (table == null)
				return;
			switch (table)
			{
				case "AppointmentsContexts":
					{
						AppointmentsContext context = GetAppointmentsContext(id);
						if (context != null && ModifiedAppointmentsContext != null)
							ModifiedAppointmentsContext(context, context);
					}
					break;
				case "Agents":
					{
						Agent agent = GetAgent(id);
						if (agent != null && ModifiedAgent != null)
							ModifiedAgent(agent, agent);
					}
					break;
				case "Queues":
					{
						Queue queue = GetQueue(id);
						if (queue != null && ModifiedQueue != null)
							ModifiedQueue(queue, queue);
					}
					break;
				case "Activities":
					{
						IActivity activity = GetActivity(id);
						if (activity != null)
						{
							// Inbound is tested first. An activity that is neither inbound nor
							// outbound raises nothing.
							if (activity is InboundActivity)
							{
								if (ModifiedInboundActivity != null)
									ModifiedInboundActivity(activity as InboundActivity, activity as InboundActivity);
							}
							else if (activity is OutboundActivity && ModifiedOutboundActivity != null)
							{
								ModifiedOutboundActivity(activity as OutboundActivity, activity as OutboundActivity);
							}
						}
					}
					break;
				case "Teams":
					{
						Team team = GetTeam(id);
						if (team != null && ModifiedTeam != null)
							ModifiedTeam(team, team);
					}
					break;
				case "Skills":
					{
						Skill skill = GetSkill(id);
						if (skill != null && ModifiedSkill != null)
							ModifiedSkill(skill, skill);
					}
					break;
				case "Phones":
					{
						Phone phone = GetPhone(id);
						if (phone != null && ModifiedPhone != null)
							ModifiedPhone(phone, phone);
					}
					break;
				case "NumberingRules":
					{
						NumberingRule numberingRule = GetNumberingRule(id);
						if (numberingRule != null && ModifiedNumberingRule != null)
							ModifiedNumberingRule(numberingRule, numberingRule);
					}
					break;
				case "Plannings":
					{
						Planning planning = GetPlanning(id);
						if (planning != null && ModifiedPlanning != null)
							ModifiedPlanning(planning, planning);
					}
					break;
				case "Resources":
					{
						Resource resource = GetResource(id);
						if (resource != null && ModifiedResource != null)
							ModifiedResource(resource, resource);
					}
					break;
				case "Campaigns":
					{
						Campaign campaign = GetCampaign(id);
						if (campaign != null && ModifiedCampaign != null)
							ModifiedCampaign(campaign, campaign);
					}
					break;
				case "Pauses":
					{
						Pause pause = GetPause(id);
						if (pause != null && ModifiedPause != null)
							ModifiedPause(pause, pause);
					}
					break;
				case "Settings":
					{
						Setting setting = GetSetting(id);
						if (setting != null && ModifiedSetting != null)
							ModifiedSetting(setting, setting);
					}
					break;
				case "ViewRestrictions":
					{
						ViewRestriction viewRestriction = GetViewRestriction(id);
						if (viewRestriction != null && ModifiedViewRestriction != null)
							ModifiedViewRestriction(viewRestriction, viewRestriction);
					}
					break;
				case "CallbackRules":
					{
						CallbackRule callbackRule = GetCallbackRule(id);
						if (callbackRule != null && ModifiedCallbackRule != null)
							ModifiedCallbackRule(callbackRule, callbackRule);
					}
					break;
				case "AddressBooks":
					{
						AddressBook addressBook = GetAddressBook(id);
						if (addressBook != null && ModifiedAddressBook != null)
							ModifiedAddressBook(addressBook, addressBook);
					}
					break;
				case "AmdSettings":
					{
						AmdSettings amdSettings = GetAmdSettings(id);
						if (amdSettings != null && ModifiedAmdSetting != null)
							ModifiedAmdSetting(amdSettings, amdSettings);
					}
					break;
				case "Preprocessors":
					{
						Preprocessor preprocessor = GetPreprocessor(id);
						if (preprocessor != null && ModifiedPreprocessor != null)
							ModifiedPreprocessor(preprocessor, preprocessor);
					}
					break;
				case "Plugins":
					{
						Plugin plugin = GetPlugin(id);
						if (plugin != null && ModifiedPlugin != null)
							ModifiedPlugin(plugin, plugin);
					}
					break;
				case "Qualifications":
					{
						Qualification qualification = GetQualification(id);
						if (qualification != null && ModifiedQualification != null)
							ModifiedQualification(qualification, qualification);
					}
					break;
				case "Topics":
					{
						Topic topic = GetTopic(id);
						if (topic != null && ModifiedTopic != null)
							ModifiedTopic(topic, topic);
					}
					break;
				case "Locations":
					{
						Location location = GetLocation(id);
						if (location != null && ModifiedLocation != null)
							ModifiedLocation(location, location);
					}
					break;
			}
		}
		private Assembly ResolveAssembly(object sender, ResolveEventArgs args)
		{
			// Only an exact request for "a" is answered with the executing assembly. Any other
			// name, including one carrying version or culture parts, gets null, which leaves the
			// request unresolved by this handler.
			if(args.Name.Equals("a"))
			{
				return Assembly.GetExecutingAssembly();
			}
			else
			{
				return null;
			}
		}
	}
}
