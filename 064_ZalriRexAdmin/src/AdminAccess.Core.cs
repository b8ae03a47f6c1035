using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Data;
using ZalriRex.Tools.Threading;

namespace ZalriRex.Admin
{
	/// <summary>
	/// The core of AdminAccess that the pieces of the class share: the fields (named as the pieces
	/// that read and write them name them), the constructors, the refresh thread and the helpers the
	/// pieces call and no piece holds.
	///
	/// How a refresh runs: the constructor starts a thread that invokes ap every 100 ms; Start
	/// attaches Initialize to ap. Initialize (AdminAccess.Refresh.cs) does nothing until an update is
	/// requested (an): the constructor requests the first one, EnqueueUpdate the next ones, and
	/// SyncUpdate runs one at once. An update loads every table into the "new" arrays (attachments..dx), and
	/// sh (AdminAccess.Rebuild.cs) links the objects, publishes them in the "current" arrays (mAttachments..gk)
	/// under the lock mLock and raises the Added, Updated and Deleted events.
	/// </summary>
	public partial class AdminAccess
	{
		#region Fields

		/// <summary>Guards the published arrays: readers take the reader lock, sh the writer lock.</summary>
		private ReaderWriterLock mLock = new ReaderWriterLock();
		/// <summary>Held by a refresh, so Initialize and SyncUpdate never load at the same time.</summary>
		private object av = new object();

		/// <summary>The management add-on told of the databases the admin creates.</summary>
		private IDbManagementAddon dataConnection;
		/// <summary>The admin database.</summary>
		private DBConnectionProperties dataSession;
		/// <summary>The admin database, as design connection (the same properties).</summary>
		private DBConnectionProperties ar;

		private bool aa;                    // TraceMemoryUsage
		private string ab = "{0}";          // CampaignDatabasePatern
		private string ac;                  // SystemTableNamePatern
		private string ad;                  // QuotasTableNamePatern
		private string ae;                  // DomainId
		private string af;                  // AttachmentFtpServer
		private string ag;                  // AttachmentFtpUser
		private string ah;                  // AttachmentFtpPassword
		private bool ai;                    // ensureVersion given to Start
		private bool aj;                    // updateStructure given to Start
		private bool ak;                    // ForceUpdateStructure
		private bool al;                    // the first load is done
		private volatile bool an;           // a refresh is requested
		private Action ap;                  // run by the refresh thread on every tick
		private int mLastAgentAccount;                     // highest numeric agent account
		private bool ax;                    // RestrictedGroups
		private string na;                  // AdminDbPrefix
		private string qf;                  // SyncCredentials
		private string qg;                  // PostConversationCommandCredentials
		private string qh;                  // SyncKeyPath
		private static string qi;           // Version
		private DateTime mw;                // last run of the maintenance check
		/// <summary>
		/// The application domain's "6829ac25-..." slot (an int) at this and the previous refresh;
		/// a change forces sh to rebuild.
		/// </summary>
		private int? t;
		private int? u;

		// Maintenance (InitMaintenance).
		private DateTime gn;
		private string go;
		private string gp;
		private string gq;
		private int gr;
		private int gs;
		private List<int> gt = new List<int>();
		private List<int> gu = new List<int>();
		private List<int> gv = new List<int>();
		private int gw;
		private bool gx;

		/// <summary>Long jobs (imports, area computations) by job id.</summary>
		private Dictionary<string, JobStatus> v = new Dictionary<string, JobStatus>();
		/// <summary>CheckCachedPlanning's answers by activity: { time, ClosedAction }.</summary>
		private ConcurrentDictionary<string, object[]> ki = new ConcurrentDictionary<string, object[]>();
		/// <summary>The built-in Global, GlobalNoPlus and Neutral number formats.</summary>
		private NumberFormat mx;
		private NumberFormat my;
		private NumberFormat mz;
		/// <summary>Draws the random part of the KeepRecording decisions.</summary>
		private Random ql = new Random();

		private ControlledThread m_RefreshThread;
		private static IMonitoring mMonitoring;

		#endregion

		#region Loaded arrays (filled by the Load methods, read by sh)

		private Attachment[] attachments = new Attachment[0];
		private PredefinedText[] predefinedTexts = new PredefinedText[0];
		private Campaign[] campaigns = new Campaign[0];
		private Queue[] queues = new Queue[0];
		private Pause[] pauses = new Pause[0];
		private DynamicParameterLink[] dynamicParameterLinks = new DynamicParameterLink[0];
		private Setting[] settings = new Setting[0];
		private Carrier[] carriers = new Carrier[0];
		private NumberingPlanEntry[] numberingPlanEntries = new NumberingPlanEntry[0];
		private ResourceCarrier[] resourceCarriers = new ResourceCarrier[0];
		private NumberFormat[] numberFormats = new NumberFormat[0];
		private ViewRestriction[] viewRestrictions = new ViewRestriction[0];
		private CallbackRule[] callbackRules = new CallbackRule[0];
		private AddressBook[] addressBooks = new AddressBook[0];
		private CallbackRuleAction[] callbackRuleActions = new CallbackRuleAction[0];
		private AddressBookEntry[] addressBookEntries = new AddressBookEntry[0];
		private ImportModel[] importModels = new ImportModel[0];
		private ImportModelStep[] importModelSteps = new ImportModelStep[0];
		private Qualification[] cd = new Qualification[0];
		private Phone[] ce = new Phone[0];
		private NumberingRule[] cf = new NumberingRule[0];
		private Planning[] cg = new Planning[0];
		private PlanningTimeSpan[] ch = new PlanningTimeSpan[0];
		private SpecialDay[] ci = new SpecialDay[0];
		private ReportSettings[] cj = new ReportSettings[0];
		private Translation[] ck = new Translation[0];
		private Resource[] cl = new Resource[0];
		private Location[] cm = new Location[0];
		private LocationCost[] cn = new LocationCost[0];
		private Topic[] co = new Topic[0];
		private Team[] cp = new Team[0];
		private Role[] cq = new Role[0];
		private SecurityContext[] cr = new SecurityContext[0];
		private RoleMember[] cs = new RoleMember[0];
		private ObjectSecurity[] ct = new ObjectSecurity[0];
		private Right[] cu = new Right[0];
		private Skill[] cv = new Skill[0];
		private Language[] cw = new Language[0];
		private Prompt[] cx = new Prompt[0];
		private TeamCrossPoint[] cy = new TeamCrossPoint[0];
		private Agent[] cz = new Agent[0];
		private AgentTeam[] da = new AgentTeam[0];
		private AgentSkill[] db = new AgentSkill[0];
		private ActivityQualificationExclusion[] dc = new ActivityQualificationExclusion[0];
		private AgentLanguage[] dd = new AgentLanguage[0];
		private ActivitySkill[] de = new ActivitySkill[0];
		private ActivityLanguage[] df = new ActivityLanguage[0];
		private ActivityQueue[] dg = new ActivityQueue[0];
		private Activity[] dh = new Activity[0];
		private InboundActivity[] di = new InboundActivity[0];
		private OutboundActivity[] dj = new OutboundActivity[0];
		private Preprocessor[] dk = new Preprocessor[0];
		private Plugin[] dl = new Plugin[0];
		private AmdSettings[] dm = new AmdSettings[0];
		private ClosedAction[] dn = new ClosedAction[0];
		private AppointmentsArea[] dp = new AppointmentsArea[0];
		private AppointmentsContext[] dq = new AppointmentsContext[0];
		private AppointmentsMember[] dr = new AppointmentsMember[0];
		private AppointmentsRelation[] ds = new AppointmentsRelation[0];
		private AppointmentsSkill[] du = new AppointmentsSkill[0];
		private AppointmentsMemberSkill[] dv = new AppointmentsMemberSkill[0];
		private AppointmentsLanguage[] dw = new AppointmentsLanguage[0];
		private AppointmentsMemberLanguage[] dx = new AppointmentsMemberLanguage[0];

		#endregion

		#region Published arrays (swapped in by sh under the writer lock, read by the lookups)

		private Attachment[] mAttachments = new Attachment[0];
		private PredefinedText[] mPredefinedTexts = new PredefinedText[0];
		private Campaign[] mCampaigns = new Campaign[0];
		private Queue[] mQueues = new Queue[0];
		private Pause[] mPauses = new Pause[0];
		private DynamicParameterLink[] mDynamicParameterLinks = new DynamicParameterLink[0];
		private Setting[] mSettings = new Setting[0];
		private Carrier[] mCarriers = new Carrier[0];
		private NumberingPlanEntry[] mNumberingPlanEntries = new NumberingPlanEntry[0];
		private ResourceCarrier[] mResourcesCarriers = new ResourceCarrier[0];
		private NumberFormat[] mNumberFormats = new NumberFormat[0];
		private ViewRestriction[] mViewRestrictions = new ViewRestriction[0];
		private CallbackRule[] mCallbackRules = new CallbackRule[0];
		private AddressBook[] mAddressBooks = new AddressBook[0];
		private CallbackRuleAction[] em = new CallbackRuleAction[0];
		private AddressBookEntry[] en = new AddressBookEntry[0];
		private ImportModel[] mImportModels = new ImportModel[0];
		private ImportModelStep[] mImportModelSteps = new ImportModelStep[0];
		private Qualification[] mQualifications = new Qualification[0];
		private Phone[] mPhones = new Phone[0];
		private NumberingRule[] mNumberingRules = new NumberingRule[0];
		private Planning[] mPlannings = new Planning[0];
		private PlanningTimeSpan[] eu = new PlanningTimeSpan[0];
		private SpecialDay[] ev = new SpecialDay[0];
		private ReportSettings[] mReportsSettings = new ReportSettings[0];
		private Translation[] mTranslations = new Translation[0];
		private Resource[] mResources = new Resource[0];
		private Location[] mLocations = new Location[0];
		private LocationCost[] mLocationCosts = new LocationCost[0];
		private Topic[] mTopics = new Topic[0];
		private Team[] mTeams = new Team[0];
		private Role[] fd = new Role[0];
		private SecurityContext[] fe = new SecurityContext[0];
		private RoleMember[] ff = new RoleMember[0];
		private ObjectSecurity[] fg = new ObjectSecurity[0];
		private Right[] fh = new Right[0];
		private Skill[] mSkills = new Skill[0];
		private Language[] mLanguages = new Language[0];
		private Prompt[] mPrompts = new Prompt[0];
		private TeamCrossPoint[] mCrossPoints = new TeamCrossPoint[0];
		private Agent[] mAgents = new Agent[0];
		private AgentTeam[] mAgentsTeams = new AgentTeam[0];
		private AgentSkill[] mAgentsSkills = new AgentSkill[0];
		private ActivityQualificationExclusion[] mActivitiesQualificationsExclusions = new ActivityQualificationExclusion[0];
		private AgentLanguage[] mAgentLanguages = new AgentLanguage[0];
		private ActivitySkill[] mActivitiesSkills = new ActivitySkill[0];
		private ActivityLanguage[] mActivitiesLanguages = new ActivityLanguage[0];
		private ActivityQueue[] mActivitiesQueues = new ActivityQueue[0];
		private Activity[] fu = new Activity[0];
		private InboundActivity[] mInboundActivities = new InboundActivity[0];
		private Dictionary<string, OutboundActivity> mOutboundActivities = new Dictionary<string, OutboundActivity>();
		/// <summary>Phones by address, or by the canonical form of their address (fy).</summary>
		private Dictionary<string, Phone> fx = new Dictionary<string, Phone>();
		/// <summary>CanonicalFormater.</summary>
		private Func<string, string> fy;
		private Preprocessor[] mPreprocessors = new Preprocessor[0];
		private Plugin[] mPlugins = new Plugin[0];
		private AmdSettings[] mAmdSettings = new AmdSettings[0];
		private ClosedAction[] mClosedActions = new ClosedAction[0];
		private AppointmentsArea[] mAppointmentsAreas = new AppointmentsArea[0];
		private AppointmentsContext[] mAppointmentsContexts = new AppointmentsContext[0];
		private AppointmentsMember[] mAppointmentsMembers = new AppointmentsMember[0];
		private AppointmentsRelation[] mAppointmentsRelations = new AppointmentsRelation[0];
		private AppointmentsSkill[] mAppointmentsSkills = new AppointmentsSkill[0];
		private AppointmentsMemberSkill[] mAppointmentsMemberSkills = new AppointmentsMemberSkill[0];
		private AppointmentsLanguage[] mAppointmentsLanguages = new AppointmentsLanguage[0];
		private AppointmentsMemberLanguage[] mAppointmentsMemberLanguages = new AppointmentsMemberLanguage[0];
		private string[] mGroupKeys = new string[0];
		private SortedList<string, List<string>> mTypedGroupKeys;
		/// <summary>Whether the group keys have been collected (the typed group keys are set by sh).</summary>
		private bool mGroupsLoaded { get { return mTypedGroupKeys != null; } }

		#endregion

		#region Event handlers (the accessors are in AdminAccess.WarningsAndEvents.cs and AdminAccess.Lifecycle.cs)

		private CampaignAddedDelegate campaignAdded;
		private CampaignUpdatedDelegate campaignDataChanged;
		private CampaignDeletedDelegate campaignDeleted;
		private QueueAddedDelegate queueAdded;
		private QueueUpdatedDelegate queueDataChanged;
		private QueueDeletedDelegate queueDeleted;
		private PauseAddedDelegate pauseAdded;
		private PauseUpdatedDelegate pauseDataChanged;
		private PauseDeletedDelegate pauseDeleted;
		private SettingAddedDelegate settingAdded;
		private SettingUpdatedDelegate settingDataChanged;
		private SettingDeletedDelegate settingDeleted;
		private PreprocessorAddedDelegate preprocessorAdded;
		private PreprocessorUpdatedDelegate preprocessorDataChanged;
		private PreprocessorDeletedDelegate preprocessorDeleted;
		private PluginAddedDelegate pluginAdded;
		private PluginUpdatedDelegate pluginDataChanged;
		private PluginDeletedDelegate pluginDeleted;
		private AmdSettingsAddedDelegate amdSettingsAdded;
		private AmdSettingsUpdatedDelegate amdSettingsDataChanged;
		private AmdSettingsDeletedDelegate amdSettingsDeleted;
		private QualificationAddedDelegate qualificationAdded;
		private QualificationUpdateDelegate qualificationDataChanged;
		private QualificationDeletedDelegate qualificationDeleted;
		private TeamUpdatedDelegate teamDataChanged;
		private TeamDeletedDelegate teamDeleted;
		private SkillAddedDelegate skillAdded;
		private SkillUpdatedDelegate skillDataChanged;
		private SkillDeletedDelegate skillDeleted;
		private LanguageAddedDelegate languageAdded;
		private LanguageUpdatedDelegate languageDataChanged;
		private LanguageDeletedDelegate languageDeleted;
		private AppointmentsContextAddedDelegate appointmentsContextAdded;
		private AppointmentsContextUpdatedDelegate appointmentsContextChanged;
		private AppointmentsContextDeletedDelegate appointmentsContextDeleted;
		private AgentAddedDelegate agentAdded;
		private AgentUpdatedDelegate agentDataChanged;
		private AgentDeletedDelegate agentDeleted;
		private AgentTeamChangedDelegate agentTeamDataChanged;
		private InboundActivityAddedDelegate inboundActivityAdded;
		private InboundActivityUpdatedDelegate inboundActivityDataChanged;
		private InboundActivityDeletedDelegate inboundActivityDeleted;
		private OutboundActivityAddedDelegate outboundActivityAdded;
		private OutboundActivityUpdatedDelegate outboundActivityDataChanged;
		private OutboundActivityDeletedDelegate outboundActivityDeleted;
		private InitializedDelegate initialized;
		private DialingGroupComputationNeededDelegate dialingGroupComputationNeeded;
		private CarrierAddedDelegate carrierAdded;
		private CarrierUpdatedDelegate carrierDataChanged;
		private CarrierDeletedDelegate carrierDeleted;
		private TraceAdminEventDelegate traceAdminEvent;
		private SetupHighAvailabilityEventDelegate setupHighAvailability;

		#endregion

		#region Data managers (created by InitializeDataManagers, AdminAccess.DataManagers.cs)

		private DataManager staticFrequencyManager, staticAppointmentRuleManager, staticNumberingCallTypeManager, staticOverflowActionManager,
			staticOutboundClosingActionManager, staticOverflowConditionManager, staticQualificationActionManager, staticMediaTypesManager,
			staticDialDisconnectionsManager, staticOutboundModesManager, staticOutboundAbandonRateModesManager, staticLanguageManager,
			staticContactStatesManager;
		private DataManager queueManager, campaignManager, pauseManager, settingManager, carrierManager, numberingPlanEntryManager,
			resourceCarrierManager, numberFormatManager, viewRestrictionManager, callbackRuleManager, addressBookManager,
			callbackRuleActionManager, addressBookEntryManager, importModelManager, importModelStepManager, attachmentManager,
			predefinedTextManager, qualificationManager, phoneManager, agentProfileManager, numberingRuleManager, planningManager,
			closedActionManager, appointmentsAreaManager, appointmentsContextManager, appointmentsMemberManager,
			appointmentsRelationManager, appointmentsSkillManager, appointmentsMemberSkillManager, appointmentsLanguageManager,
			appointmentsMemberLanguageManager, planningTimeSpanManager, specialDayManager, reportSettingsManager, translationManager,
			resourceManager, locationManager, locationCostManager, topicManager, teamManager, roleManager, securityContextManager,
			roleMemberManager, objectSecurityManager, rightManager, reportsFilterManager, recordingFilterManager, skillManager,
			languageManager, promptManager, promptLinkManager, teamCrossPointManager, agentTeamManager, agentSkillManager,
			activityQualificationExclusionManager, agentLanguageManager, activitySkillManager, activityLanguageManager,
			activityQueueManager, agentManager, preprocessorManager, pluginManager, dynamicParameterLinkManager,
			dynamicParameterDefinitionManager, dynamicParameterListManager, dynamicParameterListItemManager, activityManager,
			inboundActivityManager, outboundActivityManager, amdSettingsManager;
		private RetrieveManager queueRetriever, campaignRetriever, pauseRetriever, settingRetriever, carrierRetriever,
			numberingPlanEntryRetriever, resourceCarrierRetriever, numberFormatRetriever, viewRestrictionRetriever,
			callbackRuleRetriever, addressBookRetriever, callbackRuleActionRetriever, addressBookEntryRetriever,
			importModelRetriever, importModelStepRetriever, attachmentRetriever, predefinedTextRetriever, qualificationRetriever,
			phoneRetriever, numberingRuleRetriever, planningRetriever, closedActionRetriever, appointmentsAreaRetriever,
			appointmentsContextRetriever, appointmentsMemberRetriever, appointmentsRelationRetriever, appointmentsSkillRetriever,
			appointmentsMemberSkillRetriever, appointmentsLanguageRetriever, appointmentsMemberLanguageRetriever,
			planningTimeSpanRetriever, specialDayRetriever, reportSettingsRetriever, translationRetriever, resourceRetriever,
			locationRetriever, locationCostRetriever, topicRetriever, teamRetriever, roleRetriever, securityContextRetriever,
			roleMemberRetriever, objectSecurityRetriever, rightRetriever, skillRetriever, languageRetriever, promptRetriever,
			teamCrossPointRetriever, agentTeamRetriever, agentSkillRetriever, activityQualificationExclusionRetriever,
			agentLanguageRetriever, activitySkillRetriever, activityLanguageRetriever, activityQueueRetriever, agentRetriever,
			preprocessorRetriever, pluginRetriever, dynamicParameterLinkRetriever, activityRetriever, inboundActivityRetriever,
			outboundActivityRetriever, amdSettingsRetriever;
		private AddManager campaignAdder;

		/// <summary>The rows of the static tables (EnumXxx), built from their enums by si.</summary>
		private List<StaticMediaTypes> mStaticMediaTypes = new List<StaticMediaTypes>();
		private List<StaticDialDisconnections> mStaticDialDisconnections = new List<StaticDialDisconnections>();
		private List<StaticOutboundAbandonRateModes> mStaticOutboundAbandonRateModes = new List<StaticOutboundAbandonRateModes>();
		private List<StaticOutboundModes> mStaticOutboundModes = new List<StaticOutboundModes>();
		private List<StaticFrequency> mStaticFrequencies = new List<StaticFrequency>();
		private List<StaticAppointmentRule> mStaticAppointmentRules = new List<StaticAppointmentRule>();
		private List<StaticOverflowAction> mStaticOverflowActions = new List<StaticOverflowAction>();
		private List<StaticOutboundClosingAction> mStaticOutboundClosingActions = new List<StaticOutboundClosingAction>();
		private List<StaticOverflowCondition> mStaticOverflowConditions = new List<StaticOverflowCondition>();
		private List<StaticNumberingCallType> mStaticNumberingCallTypes = new List<StaticNumberingCallType>();
		private List<StaticQualificationAction> mStaticQualificationsActions = new List<StaticQualificationAction>();
		private List<StaticLanguage> mStaticLanguages = new List<StaticLanguage>();
		private List<StaticContactStates> mStaticContactStates = new List<StaticContactStates>();

		#endregion

		#region Constructors

		/// <summary>
		/// The shared constructor of AdminAccess(DBConnectionProperties) and
		/// AdminAccess(IDbManagementAddon, DBConnectionProperties) (AdminAccess.FieldsAndConstructors.cs): the admin
		/// database, the add-on told of the databases created, and the domain id that campaign
		/// database names are made of (CampaignDatabasePatern). Nothing is read yet: Start (or
		/// SyncUpdate) loads.
		/// </summary>
		public AdminAccess(IDbManagementAddon dbManagementAddon, DBConnectionProperties connectionProperties, string domainId)
		{
			dataConnection = dbManagementAddon;
			dataSession = ar = connectionProperties;
			ae = domainId;
			InitializeDataManagers();
			an = true;
			m_RefreshThread = new ControlledThread(new ControlledThreadStart(A), "AdminAccess").Start();
		}

		/// <summary>
		/// For the tools that hold a plain connection string (the V2 migration).
		/// </summary>
		public AdminAccess(string connectionString, string domainId)
			: this(null, new DBConnectionProperties(connectionString), domainId)
		{
		}

		#endregion

		/// <summary>
		/// Requests a refresh: the refresh thread runs it on its next tick (Initialize, once Started).
		/// </summary>
		public void EnqueueUpdate()
		{
			an = true;
		}

		/// <summary>
		/// The first refresh's one-time work: with updateStructure (or ForceUpdateStructure) the
		/// admin tables are created or brought up to date from the entities (A()), then the static
		/// tables are filled from their enums.
		/// </summary>
		private void si()
		{
			if (aj || ak)
				A();
			BuildStaticTables(aj || ak);
		}

		/// <summary>
		/// Creates or updates every admin table from the DB* attributes of its entity. A refresh
		/// that failed runs it before the next try. Returns false when a table could not be
		/// verified.
		/// </summary>
		private bool A()
		{
			bool ok = true;
			foreach (System.Reflection.FieldInfo field in typeof(AdminAccess).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic))
			{
				DataManager manager = field.FieldType == typeof(DataManager) ? field.GetValue(this) as DataManager : null;
				if (manager != null && !manager.VerifyAndUpdateStructure())
				{
					Monitoring.Log(string.Format("Structure of {0} could not be verified", field.Name), "AdminAccess");
					ok = false;
				}
			}
			return ok;
		}

		/// <summary>
		/// Fills the static lists from the enums whose members the Resources name; with
		/// writeRows the rows are also written to the EnumXxx tables (rows already there stay).
		/// </summary>
		private void BuildStaticTables(bool writeRows)
		{
			AddStatic(mStaticMediaTypes, typeof(MediaType), v => new StaticMediaTypes((MediaType)v), writeRows ? staticMediaTypesManager : null);
			AddStatic(mStaticDialDisconnections, typeof(DialDisconnectionReason), v => new StaticDialDisconnections((DialDisconnectionReason)v), writeRows ? staticDialDisconnectionsManager : null);
			AddStatic(mStaticOutboundAbandonRateModes, typeof(AbandonRateMode), v => new StaticOutboundAbandonRateModes((AbandonRateMode)v), writeRows ? staticOutboundAbandonRateModesManager : null);
			AddStatic(mStaticOutboundModes, typeof(DialingMode), v => new StaticOutboundModes((DialingMode)v), writeRows ? staticOutboundModesManager : null);
			AddStatic(mStaticFrequencies, typeof(Frequency), v => new StaticFrequency((Frequency)v), writeRows ? staticFrequencyManager : null);
			AddStatic(mStaticAppointmentRules, typeof(AppointmentRule), v => new StaticAppointmentRule((AppointmentRule)v), writeRows ? staticAppointmentRuleManager : null);
			AddStatic(mStaticOverflowActions, typeof(OverflowAction), v => new StaticOverflowAction((OverflowAction)v), writeRows ? staticOverflowActionManager : null);
			AddStatic(mStaticOutboundClosingActions, typeof(OutboundClosingAction), v => new StaticOutboundClosingAction((OutboundClosingAction)v), writeRows ? staticOutboundClosingActionManager : null);
			AddStatic(mStaticOverflowConditions, typeof(OverflowCondition), v => new StaticOverflowCondition((OverflowCondition)v), writeRows ? staticOverflowConditionManager : null);
			AddStatic(mStaticNumberingCallTypes, typeof(NumberingCallType), v => new StaticNumberingCallType((NumberingCallType)v), writeRows ? staticNumberingCallTypeManager : null);
			AddStatic(mStaticQualificationsActions, typeof(QualificationAction), v => new StaticQualificationAction((QualificationAction)v), writeRows ? staticQualificationActionManager : null);
			AddStatic(mStaticContactStates, typeof(ContactState), v => new StaticContactStates((ContactState)v), writeRows ? staticContactStatesManager : null);
		}

		/// <summary>
		/// One row per value of the enum that the Resources describe under one of its names; a value
		/// whose row can't be built (no description) is left out.
		/// </summary>
		private void AddStatic<T>(List<T> list, Type enumType, Func<object, T> create, DataManager manager)
		{
			list.Clear();
			AddManager adder = manager == null ? null : manager.CreateAddManager();
			if (adder != null)
				adder.CheckPKBeforeInsert = true;
			List<object> done = new List<object>();
			foreach (string name in Enum.GetNames(enumType))
			{
				object value = Enum.Parse(enumType, name);
				if (done.Contains(value) || typeof(Resources).GetProperty(enumType.Name + name, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic) == null)
					continue;
				try
				{
					// The enum constructors look their description up under value.ToString(), which is
					// one of the value's names only; the row then takes the name found here.
					T row;
					try
					{
						row = create(value);
					}
					catch (Exception)
					{
						row = (T)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(T));
						typeof(T).GetProperty("Id").SetValue(row, Convert.ToInt32(value), null);
					}
					System.Reflection.PropertyInfo description = typeof(T).GetProperty("Description");
					if (description.GetValue(row, null) == null)
						description.SetValue(row, typeof(Resources).GetProperty(enumType.Name + name, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null, null), null);
					done.Add(value);
					list.Add(row);
					if (adder != null)
					{
						adder.AddAllFields();
						adder.SetObject(row);
						adder.Execute();
					}
				}
				catch (Exception ex)
				{
					Monitoring.Log(string.Format("Static {0}.{1}: {2}", enumType.Name, name, ex.Message), "AdminAccess");
				}
			}
		}

		/// <summary>
		/// The description (ShortDisplayText) of the agent whose id is given, from the names sh
		/// collects; null for no or an unknown id.
		/// </summary>
		private string A(string agentId, Dictionary<string, string> agentNames)
		{
			string name;
			return agentId != null && agentNames.TryGetValue(agentId, out name) ? name : null;
		}

		#region Members other applications call

		/// <summary>
		/// How agents' passwords are encrypted and compared.
		/// </summary>
		public LoginEncryption LoginEncrypter
		{
			get
			{
				if (_loginEncryption == null)
					_loginEncryption = new LoginEncryption();
				return _loginEncryption;
			}
		}

		/// <summary>
		/// The stored form of a password (Agents.PassKey).
		/// </summary>
		public string EncryptPassword(string password)
		{
			return LoginEncrypter.EncryptPassword(password);
		}

		/// <summary>
		/// True when password is the agent's stored password; an agent without a password accepts
		/// an empty one. Callers pass the password as typed or encrypted (EncryptPassword).
		/// </summary>
		public bool VerifyAgentPassword(Agent agent, string password)
		{
			if (agent == null)
				return false;
			return LoginEncrypter.VerifyPassword(password ?? string.Empty, agent.PassKey ?? string.Empty, false);
		}

		/// <summary>
		/// Stores the agent's password, in its stored form, in the admin database (Agents.PassKey)
		/// and on the agent.
		/// </summary>
		public void SetAgentPassKey(Agent agent, string passKey)
		{
			using (SqlConnection connection = dataSession.CreateConnection())
			{
				connection.Open();
				using (SqlCommand command = connection.CreateCommand())
				{
					command.CommandText = "update Agents set PassKey = @passkey where Id = @id";
					command.Parameters.AddWithValue("@passkey", passKey);
					command.Parameters.AddWithValue("@id", agent.Id);
					command.ExecuteNonQuery();
				}
			}
			agent.PassKey = passKey;
		}

		/// <summary>
		/// The settings of a workflow (a plugin) for an object: the plugin's own settings for the
		/// general workflow (no object), else the campaign's or the activity's settings of the plugin.
		/// </summary>
		public object GetWorkflowSettings(string objectId, string workflowId)
		{
			if (string.IsNullOrEmpty(workflowId))
				return null;
			if (objectId == null)
			{
				Plugin plugin = GetPlugin(workflowId);
				return plugin == null ? null : plugin.Settings;
			}
			if (GetCampaign(objectId) != null)
				return GetCampaignPluginSettings(objectId, workflowId);
			if (GetActivity(objectId) != null)
				return GetActivityPluginSettings(objectId, workflowId);
			return null;
		}

		/// <summary>
		/// The columns of an exported data set, from the schema preceding its rows: the elements of the
		/// row element (the schema's inner complex types), in order, with their XML type names. Names
		/// are decoded (First_x0020_Name is the column First Name), as the row elements are matched.
		/// </summary>
		private static void AddResource(System.Xml.Schema.XmlSchema schema, List<string> types, List<string> names)
		{
			System.Xml.Schema.XmlSchemaSet set = new System.Xml.Schema.XmlSchemaSet();
			set.Add(schema);
			set.Compile();
			foreach (System.Xml.Schema.XmlSchemaElement root in schema.Elements.Values)
				AddColumns(root, types, names, 0);
		}

		private static void AddColumns(System.Xml.Schema.XmlSchemaElement element, List<string> types, List<string> names, int depth)
		{
			System.Xml.Schema.XmlSchemaComplexType complex = element.ElementSchemaType as System.Xml.Schema.XmlSchemaComplexType;
			if (complex == null)
			{
				if (depth > 0)
				{
					names.Add(System.Xml.XmlConvert.DecodeName(element.Name));
					types.Add(element.ElementSchemaType == null ? "string" : element.ElementSchemaType.TypeCode.ToString().Replace("DateTime", "datetime").ToLowerInvariant());
				}
				return;
			}
			System.Xml.Schema.XmlSchemaGroupBase group = complex.ContentTypeParticle as System.Xml.Schema.XmlSchemaGroupBase;
			if (group == null)
				return;
			foreach (System.Xml.Schema.XmlSchemaObject item in group.Items)
				if (item is System.Xml.Schema.XmlSchemaElement)
					AddColumns((System.Xml.Schema.XmlSchemaElement)item, types, names, depth + 1);
		}

		#endregion

		#region Campaign databases

		/// <summary>
		/// The server, without database: the campaign databases are opened by ChangeDatabase.
		/// </summary>
		private string GetConnectionString()
		{
			return dataSession.GetDesignConnectionStringNoInitialCatalog();
		}

		/// <summary>
		/// A database name as ChangeDatabase and sysdatabases take it, without brackets.
		/// </summary>
		private string RemoveProcess(string databaseName)
		{
			return databaseName == null ? null : databaseName.Trim().TrimStart('[').TrimEnd(']');
		}

		/// <summary>
		/// The admin connection properties on another database.
		/// </summary>
		private DBConnectionProperties GetConnectionProperties(string databaseName)
		{
			DBConnectionProperties properties = new DBConnectionProperties(dataSession);
			properties.Load(string.Format("Initial Catalog={0};", RemoveProcess(databaseName)));
			return properties;
		}

		/// <summary>
		/// The database of a campaign being loaded (the new campaigns first, then the published
		/// ones); see ResolveDatabaseName.
		/// </summary>
		private Campaign sl(string campaignId)
		{
			Campaign[] loaded = campaigns;
			for (int i = 0; i < loaded.Length; i++)
				if (loaded[i] != null && loaded[i].Id == campaignId)
					return loaded[i];
			return GetCampaign(campaignId);
		}

		/// <summary>
		/// The connection properties of a campaign's database, given to the campaign by sh.
		/// </summary>
		private DBConnectionProperties sr(string campaignId)
		{
			return GetConnectionProperties(ResolveDatabaseName(campaignId));
		}

		private string GetAdminDatabaseName(string name)
		{
			return RemoveProcess(name);
		}

		private string GetActivityDatabaseName(string name)
		{
			return RemoveProcess(GetDatabaseName(name));
		}

		/// <summary>
		/// Runs once a new campaign database exists: the management add-on sets up its users.
		/// </summary>
		private void ClusterCreateDatabase(string databaseName)
		{
			if (dataConnection == null)
				return;
			using (SqlConnection connection = GetConnectionProperties(databaseName).CreateConnection())
			{
				connection.Open();
				dataConnection.DatabaseCreated(connection, DatabasePurpose.ZalriRexProject);
			}
		}

		/// <summary>
		/// Creates or updates the database of a campaign: its system, contact and quotas tables and
		/// procedures (ClusterCreateDatabase_ext), then the columns of its field configuration.
		/// </summary>
		private void A(Campaign campaign)
		{
			string databaseName = ResolveDatabaseName(campaign.Id);
			ClusterCreateDatabase_ext(databaseName, campaign.SystemTable, campaign.UserTable, campaign.QuotasTable);
			DataFieldsConfiguration configuration = campaign.DataFieldsConfiguration;
			if (configuration != null && !string.IsNullOrEmpty(campaign.UserTable))
				AddFieldsToDataStructureCore(configuration, campaign.Id, campaign.SystemTable, campaign.UserTable);
		}

		/// <summary>
		/// Regenerates a campaign's field configuration from the columns of its contact table,
		/// keeping the meaning of the fields already configured, and stores it in Campaigns.
		/// </summary>
		private void G(string campaignId, string systemTable, string userTable, string quotasTable)
		{
			if (string.IsNullOrEmpty(userTable))
				return;
			try
			{
				Campaign campaign = sl(campaignId);
				DataFieldsConfiguration current = campaign == null ? null : campaign.DataFieldsConfiguration;
				DataFieldsConfiguration generated = new DataFieldsConfiguration();
				using (SqlConnection connection = new SqlConnection(GetConnectionString()))
				{
					connection.Open();
					connection.ChangeDatabase(GetDatabaseName(campaignId));
					using (SqlCommand command = connection.CreateCommand())
					{
						command.CommandText = string.Format("SELECT TOP 0 * FROM [{0}]", userTable.Replace("]", "]]"));
						using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.SchemaOnly))
						{
							DataTable schema = reader.GetSchemaTable();
							foreach (DataRow column in schema.Rows)
							{
								string name = (string)column["ColumnName"];
								if (name.StartsWith("Internal__"))
									continue;
								DataFieldsConfiguration.FieldConfig field = new DataFieldsConfiguration.FieldConfig();
								field.Name = name;
								field.DBType = ToDBType((Type)column["DataType"]);
								field.Length = column["ColumnSize"] is int ? (int)column["ColumnSize"] : 0;
								DataFieldsConfiguration.FieldConfig known = current == null ? null : current.Fields.Find(f => f.Name == name);
								field.FieldMeaning = known == null ? FieldMeanings.Unknown : known.FieldMeaning;
								generated.Fields.Add(field);
							}
						}
					}
				}
				using (SqlConnection connection = dataSession.CreateConnection())
				{
					connection.Open();
					using (SqlCommand command = connection.CreateCommand())
					{
						command.CommandText = "update Campaigns set FieldsConfig = @config where Id = @id";
						command.Parameters.AddWithValue("@config", generated.ToXml().OuterXml);
						command.Parameters.AddWithValue("@id", campaignId);
						command.ExecuteNonQuery();
					}
				}
			}
			catch (Exception ex)
			{
				Monitoring.Log(ex, "AdminAccess");
			}
		}

		private static DataFieldsConfiguration.DBTypes ToDBType(Type type)
		{
			if (type == typeof(bool)) return DataFieldsConfiguration.DBTypes.Boolean;
			if (type == typeof(int) || type == typeof(long) || type == typeof(short) || type == typeof(byte)) return DataFieldsConfiguration.DBTypes.Integer;
			if (type == typeof(double) || type == typeof(float) || type == typeof(decimal)) return DataFieldsConfiguration.DBTypes.Float;
			if (type == typeof(DateTime)) return DataFieldsConfiguration.DBTypes.Datetime;
			if (type == typeof(string)) return DataFieldsConfiguration.DBTypes.String;
			return DataFieldsConfiguration.DBTypes.Unknown;
		}

		/// <summary>
		/// Adds to a campaign's contact table the fields of its configuration (CreateUserDataTable,
		/// AdminAccess.UserDataTable.cs); the extra table, when given, gets the same fields.
		/// </summary>
		private void AddFieldsToDataStructureCore(DataFieldsConfiguration configuration, string campaignId, string systemDataTableName, string userDataTableName, string extraTableName = null)
		{
			CreateUserDataTable(configuration, campaignId, systemDataTableName, userDataTableName);
			if (!string.IsNullOrEmpty(extraTableName))
				CreateUserDataTable(configuration, campaignId, systemDataTableName, extraTableName);
		}

		#endregion
	}
}
