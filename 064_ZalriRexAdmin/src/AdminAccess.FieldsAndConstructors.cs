/*
 * Holds the instance and static state of the AdminAccess partial class, plus its two shortest
 * constructors, which forward to a three-argument constructor and pass null for every argument
 * they do not take. The fields fall into groups: database connection settings; lifecycle and
 * worker-thread flags; a default array and a current array for most entity kinds; name-keyed
 * lookup dictionaries; numbered DataManager and RetrieveManager references; and private delegate
 * fields for added, updated and deleted notifications. Because the class is partial, every
 * instance field here is shared with the other parts of AdminAccess. _monitoring and
 * _adldsConnectionString are static, so every AdminAccess instance in the process shares them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.DirectoryServices;
using System.Diagnostics;
using System.Threading;
using ZalriRex.Data;
using ZalriRex.Tools;
using ZalriRex.Tools.Threading;

using Microsoft.JScript;

using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Diagnostics;

using Microsoft.Win32;
using Newtonsoft.Json;

using DataRow = System.Data.DataRow;
using Time = System.DateTime;

using Thread = ZalriRex.Tools.Threading.ControlledThread;
using ThreadPriority = System.Threading.ThreadPriority;


namespace ZalriRex.Admin
{
	public partial class AdminAccess
	{
		/// <summary>
		/// A nullable int, so null means no limit has been set, which the type keeps distinct from
		/// a limit of 0; the same holds for the second limit below.
		/// </summary>
		private int? _firstOptionalLimit;
		private int? _secondOptionalLimit;
		/// <summary>
		/// Keys are job names, kept in order by the default string comparer. Adding a name that is
		/// already present throws ArgumentException, so a second job with the same name needs a
		/// Remove or an indexer assignment first.
		/// </summary>
		private SortedList<string, JobStatus> _runningJobs; // contains current running jobs by name
		/// <summary>
		/// Keyed by the same job names as _runningJobs, but the two lists are separate objects, so
		/// adding or removing a name in one does not change the other.
		/// </summary>
		private SortedList<string, IAsyncResult> _runningJobResults;// contains current run result jobs by name
		// we need to have a debug file on server so we can see what the service is doing
		private static ZalriRex.ApplicationServer.Diagnostics.IMonitoring _monitoring;// Monitoring.

		private bool _serviceDebugEnabled;																// used to determine if the debug file for service is on and only if the adminaccess has been created.
		/// <summary>
		/// These connection identity strings are null until assigned, like every reference field in
		/// this class.
		/// </summary>
		private string _serverName;
		private string _databaseName;

		private string _userName;

		private string _instanceName;

		private string _statusText;

		private string _currentRecordTable;
		private string _tableBeingLoaded;

		/// <summary>
		/// Separate flags for initialization finished and initialization in progress; both start
		/// false because bool fields default to false.
		/// </summary>
		private bool _isInitialized;
		private bool _isInitializing;

		/// <summary>
		/// Stopping and stopped are separate flags, so a reader can tell a stop that is under way
		/// from one that has completed.
		/// </summary>
		private bool _isStopping;
		private bool _isStopped;
		/// <summary>
		/// Declared with the full ControlledThread type name. In this file the name Thread is also
		/// aliased to ControlledThread, so System.Threading.Thread has to be written out in full
		/// here.
		/// </summary>
		private ControlledThread _workerThread;
		private bool _workerRunning;
		/// <summary>
		/// A delegate with no arguments and no result; invoking it while it is still null throws
		/// NullReferenceException.
		/// </summary>
		private Action _workerAction;


		// This connection is the connection data for every iteration and for most activity
		private DBConnectionProperties _connectionProperties;
		// This connection is the Adminaccess connection, which handles all of the extra stuff that the AdminAccess does.
		private DBConnectionProperties _adminConnectionProperties;
		private IDbManagementAddon _dbManagementAddon;
		/// <summary>
		/// ReaderWriterLock lets many readers or a single writer hold the lock at once; its acquire
		/// calls take a timeout, and a lock must be released on the thread that acquired it.
		/// </summary>
		private ReaderWriterLock _dataLock;
		private object _syncRoot;
		private int _lockTimeout;
		private bool _isDirty;

		// static arrays
		List<StaticMediaTypes> _staticMediaTypes;		///< This supplies the media type ID's necessary for CAMPAIGNS
		/// <summary>
		/// These lists are instance fields with no access modifier, so they are private and each
		/// AdminAccess holds its own references. All of them are null until assigned.
		/// </summary>
		List<StaticDialDisconnections> _staticDialDisconnections;
		List<StaticFrequency> _staticFrequencies;
		List<StaticAppointmentRule> _staticAppointmentRules;
		List<StaticOverflowAction> _staticOverflowActions;
		List<StaticOutboundClosingAction> _staticOutboundClosingActions;
		List<StaticOverflowCondition> _staticOverflowConditions;
		List<StaticQualificationAction> _staticQualificationActions;
		List<StaticLanguage> _staticLanguages;
		List<StaticOutboundAbandonRateModes> _staticOutboundAbandonRateModes;
		List<StaticOutboundModes> _staticOutboundModes;
		List<StaticNumberingCallType> _staticNumberingCallTypes;

		#region Default values for AdminAccess dataset
		/// <summary>
		/// The default arrays mirror the current arrays in the next region, with matching element
		/// types. Outbound activities are the exception: they are held here as an array, while the
		/// current side keeps them only through _outboundActivityLookup.
		/// </summary>
		private Attachment[] _defaultAttachments;
		private PredefinedText[] _defaultPredefinedTexts;

		private Campaign[] _defaultCampaigns;
		private Queue[] _defaultQueues;
		private Pause[] _defaultPauses;
		private DynamicParameterLink[] _defaultDynamicParameterLinks;
		private Setting[] _defaultSettings;
		private Carrier[] _defaultCarriers;
		private NumberingPlanEntry[] _defaultNumberingPlanEntries;
		private ResourceCarrier[] _defaultResourceCarriers;
		private NumberFormat[] _defaultNumberFormats;
		private ViewRestriction[] _defaultViewRestrictions;
		private CallbackRule[] _defaultCallbackRules;
		private AddressBook[] _defaultAddressBooks;
		private CallbackRuleAction[] _defaultCallbackRuleActions;
		private AddressBookEntry[] _defaultAddressBookEntries;
		private ImportModel[] _defaultImportModels;
		private ImportModelStep[] _defaultImportModelSteps;
		private Qualification[] _defaultQualifications;
		private Phone[] _defaultPhones;
		private NumberingRule[] _defaultNumberingRules;

		private Planning[] _defaultPlannings;
		private PlanningTimeSpan[] _defaultPlanningTimeSpans;
		private SpecialDay[] _defaultSpecialDays;

		private ReportSettings[] _defaultReportSettings;
		private Translation[] _defaultTranslations;

		private Resource[] _defaultResources;
		private Location[] _defaultLocations;
		private LocationCost[] _defaultLocationCosts;

		private Topic[] _defaultTopics;

		private Team[] _defaultTeams;
		private Role[] _defaultRoles;
		private SecurityContext[] _defaultSecurityContexts;
		private RoleMember[] _defaultRoleMembers;
		private ObjectSecurity[] _defaultObjectSecurities;
		private Right[] _defaultRights;

		private Skill[] _defaultSkills;
		private Language[] _defaultLanguages;

		private Prompt[] _defaultPrompts;

		private TeamCrossPoint[] _defaultTeamCrossPoints;
		private Agent[] _defaultAgents;
		private AgentTeam[] _defaultAgentTeams;
		private AgentSkill[] _defaultAgentSkills;
		private ActivityQualificationExclusion[] _defaultActivityQualificationExclusions;
		private AgentLanguage[] _defaultAgentLanguages;
		private ActivitySkill[] _defaultActivitySkills;
		private ActivityLanguage[] _defaultActivityLanguages;
		private ActivityQueue[] _defaultActivityQueues;
		private Activity[] _defaultActivities;
		private InboundActivity[] _defaultInboundActivities;
		private OutboundActivity[] _defaultOutboundActivities;
		private Preprocessor[] _defaultPreprocessors;
		private Plugin[] _defaultPlugins;
		private AmdSettings[] _defaultAmdSettings;
		private ClosedAction[] _defaultClosedActions;

		private AppointmentsArea[] _defaultAppointmentsAreas;
		private AppointmentsContext[] _defaultAppointmentsContexts;
		private AppointmentsMember[] _defaultAppointmentsMembers;
		private AppointmentsRelation[] _defaultAppointmentsRelations;
		private AppointmentsSkill[] _defaultAppointmentsSkills;
		private AppointmentsMemberSkill[] _defaultAppointmentsMemberSkills;
		private AppointmentsLanguage[] _defaultAppointmentsLanguages;
		private AppointmentsMemberLanguage[] _defaultAppointmentsMemberLanguages;
		#endregion
		#region Current values for AdminAccess dataset
		/// <summary>
		/// Current arrays start null. Arrays have a fixed length, so changing the number of entries
		/// of a kind means replacing the whole array reference.
		/// </summary>
		private Attachment[] _attachments;
		private PredefinedText[] _predefinedTexts;

		private Campaign[] _campaigns;
		private Queue[] _queues;
		private Pause[] _pauses;
		private DynamicParameterLink[] _dynamicParameterLinks;
		private Setting[] _settings;
		private Carrier[] _carriers;
		private NumberingPlanEntry[] _numberingPlanEntries;
		private ResourceCarrier[] _resourceCarriers;
		private NumberFormat[] _numberFormats;
		private ViewRestriction[] _viewRestrictions;
		private CallbackRule[] _callbackRules;
		private AddressBook[] _addressBooks;
		private CallbackRuleAction[] _callbackRuleActions;
		private AddressBookEntry[] _addressBookEntries;
		private ImportModel[] _importModels;
		private ImportModelStep[] _importModelSteps;
		private Qualification[] _qualifications;
		private Phone[] _phones;
		private NumberingRule[] _numberingRules;

		private Planning[] _plannings;
		private PlanningTimeSpan[] _planningTimeSpans;
		private SpecialDay[] _specialDays;

		private ReportSettings[] _reportSettings;
		private Translation[] _translations;

		private Resource[] _resources;
		private Location[] _locations;
		private LocationCost[] _locationCosts;

		private Topic[] _topics;

		private Team[] _teams;
		private Role[] _roles;
		private SecurityContext[] _securityContexts;
		private RoleMember[] _roleMembers;
		private ObjectSecurity[] _objectSecurities;
		private Right[] _rights;

		private Skill[] _skills;
		private Language[] _languages;

		private Prompt[] _prompts;

		private TeamCrossPoint[] _teamCrossPoints;
		private Agent[] _agents;
		private AgentTeam[] _agentTeams;
		private AgentSkill[] _agentSkills;
		private ActivityQualificationExclusion[] _activityQualificationExclusions;
		private AgentLanguage[] _agentLanguages;
		private ActivitySkill[] _activitySkills;
		private ActivityLanguage[] _activityLanguages;
		private ActivityQueue[] _activityQueues;
		private Activity[] _activities;
		private InboundActivity[] _inboundActivities;

		// Added this to dramatically speed up outcall read for opcos with lots of outbounds.
		private Dictionary<string, OutboundActivity> _outboundActivityLookup;
		/// <summary>
		/// A Dictionary with the default comparer for string keys, which is ordinal and
		/// case-sensitive. The indexer throws KeyNotFoundException for a missing key, while
		/// TryGetValue returns false instead; Add with an existing key throws ArgumentException.
		/// </summary>
		private Dictionary<string, Phone> _phoneLookup;
		/// <summary>
		/// Takes one string and returns one string; calling it while null throws
		/// NullReferenceException.
		/// </summary>
		private Func<string, string> _nameTransform;

		private Preprocessor[] _preprocessors;
		private Plugin[] _plugins;
		private AmdSettings[] _amdSettings;
		private ClosedAction[] _closedActions;

		private AppointmentsArea[] _appointmentsAreas;
		private AppointmentsContext[] _appointmentsContexts;
		private AppointmentsMember[] _appointmentsMembers;
		private AppointmentsRelation[] _appointmentsRelations;
		private AppointmentsSkill[] _appointmentsSkills;
		private AppointmentsMemberSkill[] _appointmentsMemberSkills;
		private AppointmentsLanguage[] _appointmentsLanguages;
		private AppointmentsMemberLanguage[] _appointmentsMemberLanguages;

		#endregion


		private string[] _schemaTables; // SchemaTables

		/// <summary>
		/// Each key holds one List&lt;string&gt;. SortedList rejects a second Add of the same key
		/// with ArgumentException, so several strings under one key have to go into that key's
		/// list.
		/// </summary>
		private SortedList<string, List<string>> _denormalizationPath; // _denormalizationPath


		/// <summary>
		/// Time is this file's alias for System.DateTime, so this field and _lastRefreshTime hold
		/// DateTime.MinValue until assigned.
		/// </summary>
		private Time _lastLoadTime;
		private string _loadStatus;
		private string _loadMessage;

		// If we cannot connect to the DB,  keep trying.  Have a flag so we keep the alarm sounding to highlight the error. 
		private string _connectionError;
		/// <summary>
		/// Both counters start at 0 because int fields default to 0.
		/// </summary>
		private int _connectionRetryCount;
		private int _connectionRetryDelay;
		/// <summary>
		/// Three independent id lists. List&lt;int&gt; neither rejects duplicates nor checks the
		/// other lists, so the same id can appear twice in one list or in more than one list.
		/// </summary>
		private List<int> _addedIds;
		private List<int> _updatedIds;
		private List<int> _deletedIds;
		private int _refreshCount;

		private bool _connectionAlarmRaised;

		/// <summary>
		/// There are eighty-three numbered DataManager fields, _dataManager01 through
		/// _dataManager83, with _addManager declared between 03 and 04. All are null until
		/// assigned.
		/// </summary>
		private DataManager _dataManager01;
		private DataManager _dataManager02;
		private DataManager _dataManager03;

		private AddManager _addManager;

		private DataManager _dataManager04;
		private DataManager _dataManager05;
		private DataManager _dataManager06;
		private DataManager _dataManager07;
		private DataManager _dataManager08;
		private DataManager _dataManager09;
		private DataManager _dataManager10;
		private DataManager _dataManager11;
		private DataManager _dataManager12;
		private DataManager _dataManager13;
		private DataManager _dataManager14;
		private DataManager _dataManager15;
		private DataManager _dataManager16;
		private DataManager _dataManager17;
		private DataManager _dataManager18;
		private DataManager _dataManager19;
		private DataManager _dataManager20;
		private DataManager _dataManager21;
		private DataManager _dataManager22;
		private DataManager _dataManager23;
		private DataManager _dataManager24;
		private DataManager _dataManager25;
		private DataManager _dataManager26;
		private DataManager _dataManager27;
		private DataManager _dataManager28;
		private DataManager _dataManager29;
		private DataManager _dataManager30;
		private DataManager _dataManager31;
		private DataManager _dataManager32;
		private DataManager _dataManager33;
		private DataManager _dataManager34;
		private DataManager _dataManager35;
		private DataManager _dataManager36;
		private DataManager _dataManager37;
		private DataManager _dataManager38;
		private DataManager _dataManager39;
		private DataManager _dataManager40;
		private DataManager _dataManager41;
		private DataManager _dataManager42;


		private DataManager _dataManager43;
		private DataManager _dataManager44;
		private DataManager _dataManager45;
		private DataManager _dataManager46;
		private DataManager _dataManager47;
		private DataManager _dataManager48;
		private DataManager _dataManager49;
		private DataManager _dataManager50;
		private DataManager _dataManager51;
		private DataManager _dataManager52;
		private DataManager _dataManager53;
		private DataManager _dataManager54;
		private DataManager _dataManager55;
		private DataManager _dataManager56;
		private DataManager _dataManager57;
		private DataManager _dataManager58;
		private DataManager _dataManager59;
		private DataManager _dataManager60;
		private DataManager _dataManager61;
		private DataManager _dataManager62;
		private DataManager _dataManager63;
		private DataManager _dataManager64;
		private DataManager _dataManager65;
		private DataManager _dataManager66;
		private DataManager _dataManager67;
		private DataManager _dataManager68;
		private DataManager _dataManager69;
		private DataManager _dataManager70;
		private DataManager _dataManager71;
		private DataManager _dataManager72;
		private DataManager _dataManager73;
		private DataManager _dataManager74;

		private DataManager _dataManager75;
		private DataManager _dataManager76;
		private DataManager _dataManager77;
		private DataManager _dataManager78;
		private DataManager _dataManager79;
		private DataManager _dataManager80;
		private DataManager _dataManager81;
		private DataManager _dataManager82;
		private DataManager _dataManager83;


		/// <summary>
		/// Keyed by string, with object arrays as values. Arrays are reference types, so each
		/// lookup hands back the cached array itself, and changing its elements changes the cached
		/// row.
		/// </summary>
		private Dictionary<string, object[]> _rowCache;

		private ADContext _adContext;
		private LoginEncryption _loginEncryption;
		/// <summary>
		/// There are sixty-three numbered RetrieveManager fields, _retrieveManager01 through
		/// _retrieveManager63, all null until assigned.
		/// </summary>
		private RetrieveManager _retrieveManager01;
		private RetrieveManager _retrieveManager02;
		private RetrieveManager _retrieveManager03;
		private RetrieveManager _retrieveManager04;
		private RetrieveManager _retrieveManager05;
		private RetrieveManager _retrieveManager06;
		private RetrieveManager _retrieveManager07;
		private RetrieveManager _retrieveManager08;
		private RetrieveManager _retrieveManager09;
		private RetrieveManager _retrieveManager10;
		private RetrieveManager _retrieveManager11;
		private RetrieveManager _retrieveManager12;
		private RetrieveManager _retrieveManager13;
		private RetrieveManager _retrieveManager14;
		private RetrieveManager _retrieveManager15;
		private RetrieveManager _retrieveManager16;
		private RetrieveManager _retrieveManager17;
		private RetrieveManager _retrieveManager18;
		private RetrieveManager _retrieveManager19;
		private RetrieveManager _retrieveManager20;
		private RetrieveManager _retrieveManager21;
		private RetrieveManager _retrieveManager22;
		private RetrieveManager _retrieveManager23;
		private RetrieveManager _retrieveManager24;
		private RetrieveManager _retrieveManager25;
		private RetrieveManager _retrieveManager26;
		private RetrieveManager _retrieveManager27;
		private RetrieveManager _retrieveManager28;
		private RetrieveManager _retrieveManager29;
		private RetrieveManager _retrieveManager30;
		private RetrieveManager _retrieveManager31;
		private RetrieveManager _retrieveManager32;
		private RetrieveManager _retrieveManager33;
		private RetrieveManager _retrieveManager34;
		private RetrieveManager _retrieveManager35;
		private RetrieveManager _retrieveManager36;
		private RetrieveManager _retrieveManager37;
		private RetrieveManager _retrieveManager38;
		private RetrieveManager _retrieveManager39;
		private RetrieveManager _retrieveManager40;
		private RetrieveManager _retrieveManager41;
		private RetrieveManager _retrieveManager42;
		private RetrieveManager _retrieveManager43;
		private RetrieveManager _retrieveManager44;
		private RetrieveManager _retrieveManager45;
		private RetrieveManager _retrieveManager46;
		private RetrieveManager _retrieveManager47;
		private RetrieveManager _retrieveManager48;
		private RetrieveManager _retrieveManager49;
		private RetrieveManager _retrieveManager50;
		private RetrieveManager _retrieveManager51;
		private RetrieveManager _retrieveManager52;
		private RetrieveManager _retrieveManager53;
		private RetrieveManager _retrieveManager54;
		private RetrieveManager _retrieveManager55;
		private RetrieveManager _retrieveManager56;
		private RetrieveManager _retrieveManager57;
		private RetrieveManager _retrieveManager58;
		private RetrieveManager _retrieveManager59;
		private RetrieveManager _retrieveManager60;
		private RetrieveManager _retrieveManager61;
		private RetrieveManager _retrieveManager62;
		private RetrieveManager _retrieveManager63;

		private Time _lastRefreshTime;
		/// <summary>
		/// These three NumberFormat references and the name string are separate from the
		/// _numberFormats array, so replacing that array does not update them.
		/// </summary>
		private NumberFormat _defaultNumberFormat;
		private NumberFormat _internalNumberFormat;
		private NumberFormat _externalNumberFormat;
		private string _numberFormatName;

		// Data Changed Notification Events
		private CampaignAddedDelegate _campaignAdded;
		/// <summary>
		/// The notification fields come in added, updated and deleted triples for each entity kind,
		/// with extra fields for location costs and agent team changes. Each is a private delegate
		/// field that stays null until a handler is assigned or combined in. Invoking a null
		/// delegate throws NullReferenceException, so a caller has to check for null first.
		/// </summary>
		private CampaignUpdatedDelegate _campaignUpdated;
		private CampaignDeletedDelegate _campaignDeleted;

		private QueueAddedDelegate _queueAdded;
		private QueueUpdatedDelegate _queueUpdated;
		private QueueDeletedDelegate _queueDeleted;

		private PauseAddedDelegate _pauseAdded;
		private PauseUpdatedDelegate _pauseUpdated;
		private PauseDeletedDelegate _pauseDeleted;

		private SettingAddedDelegate _settingAdded;
		private SettingUpdatedDelegate _settingUpdated;
		private SettingDeletedDelegate _settingDeleted;

		private PreprocessorAddedDelegate _preprocessorAdded;
		private PreprocessorUpdatedDelegate _preprocessorUpdated;
		private PreprocessorDeletedDelegate _preprocessorDeleted;

		private PluginAddedDelegate _pluginAdded;
		private PluginUpdatedDelegate _pluginUpdated;
		private PluginDeletedDelegate _pluginDeleted;

		private AmdSettingsAddedDelegate _amdSettingsAdded;
		private AmdSettingsUpdatedDelegate _amdSettingsUpdated;
		private AmdSettingsDeletedDelegate _amdSettingsDeleted;

		private QualificationAddedDelegate _qualificationAdded;
		private QualificationUpdateDelegate _qualificationUpdated;
		private QualificationDeletedDelegate _qualificationDeleted;

		private PhoneAddedDelegate _phoneAdded;
		private PhoneUpdatedDelegate _phoneUpdated;
		private PhoneDeletedDelegate _phoneDeleted;

		private NumberingRuleAddedDelegate _numberingRuleAdded;
		private NumberingRuleUpdatedDelegate _numberingRuleUpdated;
		private NumberingRuleDeletedDelegate _numberingRuleDeleted;

		private ViewRestrictionAddedDelegate _viewRestrictionAdded;
		private ViewRestrictionUpdatedDelegate _viewRestrictionUpdated;
		private ViewRestrictionDeletedDelegate _viewRestrictionDeleted;

		private CallbackRuleAddedDelegate _callbackRuleAdded;
		private CallbackRuleUpdatedDelegate _callbackRuleUpdated;
		private CallbackRuleDeletedDelegate _callbackRuleDeleted;

		private AddressBookAddedDelegate _addressBookAdded;
		private AddressBookUpdatedDelegate _addressBookUpdated;
		private AddressBookDeletedDelegate _addressBookDeleted;

		private PlanningAddedDelegate _planningAdded;
		private PlanningUpdatedDelegate _planningUpdated;
		private PlanningDeletedDelegate _planningDeleted;

		private ResourceAddedDelegate _resourceAdded;
		private ResourceUpdatedDelegate _resourceUpdated;
		private ResourceDeletedDelegate _resourceDeleted;

		private LocationAddedDelegate _locationAdded;
		private LocationUpdatedDelegate _locationUpdated;
		/// <summary>
		/// Locations carry a fourth notification for cost updates, in addition to the usual three.
		/// </summary>
		private LocationCostsUpdatedDelegate _locationCostsUpdated;
		private LocationDeletedDelegate _locationDeleted;

		private TopicAddedDelegate _topicAdded;
		private TopicUpdatedDelegate _topicUpdated;
		private TopicDeletedDelegate _topicDeleted;

		private TeamAddedDelegate _teamAdded;
		private TeamUpdatedDelegate _teamUpdated;
		private TeamDeletedDelegate _teamDeleted;

		private SkillAddedDelegate _skillAdded;
		private SkillUpdatedDelegate _skillUpdated;
		private SkillDeletedDelegate _skillDeleted;

		private LanguageAddedDelegate _languageAdded;
		private LanguageUpdatedDelegate _languageUpdated;
		private LanguageDeletedDelegate _languageDeleted;

		private AppointmentsContextAddedDelegate _appointmentsContextAdded;
		private AppointmentsContextUpdatedDelegate _appointmentsContextUpdated;
		private AppointmentsContextDeletedDelegate _appointmentsContextDeleted;

		private AgentAddedDelegate _agentAdded;
		private AgentUpdatedDelegate _agentUpdated;
		private AgentDeletedDelegate _agentDeleted;
		/// <summary>
		/// Agents carry a fourth notification for team membership changes.
		/// </summary>
		private AgentTeamChangedDelegate _agentTeamChanged;

		private InboundActivityAddedDelegate _inboundActivityAdded;
		private InboundActivityUpdatedDelegate _inboundActivityUpdated;
		private InboundActivityDeletedDelegate _inboundActivityDeleted;

		private OutboundActivityAddedDelegate _outboundActivityAdded;
		private OutboundActivityUpdatedDelegate _outboundActivityUpdated;
		private OutboundActivityDeletedDelegate _outboundActivityDeleted;

		/// <summary>
		/// These two notifications sit outside the added, updated and deleted pattern and stand
		/// alone.
		/// </summary>
		private InitializedDelegate _initialized;
		private DialingGroupComputationNeededDelegate _dialingGroupComputationNeeded;

		private CarrierAddedDelegate _carrierAdded;
		private CarrierUpdatedDelegate _carrierUpdated;
		private CarrierDeletedDelegate _carrierDeleted;

		// For Recording Data Access
		public RecordingSettings RecordingSettings = new RecordingSettings();

		/// <summary>
		/// The public RecordingSettings field above is created by a field initializer, so it is
		/// non-null before any constructor body runs. These three strings start null and are
		/// separate fields, so assigning one does not change RecordingSettings.
		/// </summary>
		private string _recordingRoot;
		private string _recordingFolder;
		private string _recordingFormat;

		//adlds connection properties
		private static string _adldsConnectionString;

		/// <summary>
		/// Private delegate fields for trace and high-availability events, null until a handler is
		/// assigned.
		/// </summary>
		private TraceAdminEventDelegate _traceAdminEvent;
		private SetupHighAvailabilityEventDelegate _setupHighAvailabilityEvent;
		
		/// <summary>
		/// A public field whose name matches its delegate type. C# allows this: inside the class
		/// the name resolves to the field where a value is expected and to the type where a type is
		/// expected. Since it is a plain public field rather than an event, any holder of an
		/// AdminAccess can replace or clear it.
		/// </summary>
		public EvaluateDialerNumberingRulesDelegate
			EvaluateDialerNumberingRulesDelegate;

		/// <summary>
		/// System.Random is not thread-safe, and concurrent calls on one instance can corrupt its
		/// state, so use from several threads needs a lock around it.
		/// </summary>
		private Random _random;

		/// <summary>
		/// Create a new AdminAccess object
		/// </summary>
		///
		/// <remarks>
		/// Generally this method should be called from the application's init/background thread,because 
		/// it expects the event queue's thread to be the window thread.
		/// </remarks>
		public AdminAccess(DBConnectionProperties connectionProperties)
			: this(null, connectionProperties, null)
		{
		}

		/// <summary>
		/// Forwards to the three-argument constructor with the given addon and null as the third
		/// argument. The one-argument constructor above makes the same call with null in place of
		/// the addon. Neither body does any further work.
		/// </summary>
		public AdminAccess(IDbManagementAddon dbManagementAddon, DBConnectionProperties connectionProperties)
			: this(dbManagementAddon, connectionProperties, null)
		{
		}
	}
}
