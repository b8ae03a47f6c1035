using System.Collections.Generic;
using System.Threading;
using ZalriRex.Data;

namespace ZalriRex.Admin
{
	/// <summary>
	/// The pieces of AdminAccess name the same fields in three ways: the short names of most pieces
	/// (declared in AdminAccess.Core.cs), the names of AdminAccess.DataManagers.cs (the loaders of the first
	/// tables and the data managers) and the names of AdminAccess.Collections.cs (the array properties and
	/// the comparisons). These properties join the three, so that every piece reads and writes the
	/// one field.
	/// </summary>
	public partial class AdminAccess
	{
		#region AdminAccess.DataManagers.cs

		private IDbManagementAddon dataConnection { get { return at; } }
		private DBConnectionProperties dataSession { get { return aq; } }
		private Attachment[] attachments { get { return bk; } set { bk = value; } }
		private PredefinedText[] predefinedTexts { get { return bl; } set { bl = value; } }
		private Campaign[] campaigns { get { return bm; } set { bm = value; } }
		private Queue[] queues { get { return bn; } set { bn = value; } }
		private Pause[] pauses { get { return bo; } set { bo = value; } }
		private DynamicParameterLink[] dynamicParameterLinks { get { return bp; } set { bp = value; } }
		private Setting[] settings { get { return bq; } set { bq = value; } }
		private Carrier[] carriers { get { return br; } set { br = value; } }
		private NumberingPlanEntry[] numberingPlanEntries { get { return bs; } set { bs = value; } }
		private ResourceCarrier[] resourceCarriers { get { return bt; } set { bt = value; } }
		private NumberFormat[] numberFormats { get { return bu; } set { bu = value; } }
		private ViewRestriction[] viewRestrictions { get { return bv; } set { bv = value; } }
		private CallbackRule[] callbackRules { get { return bw; } set { bw = value; } }
		private AddressBook[] addressBooks { get { return bx; } set { bx = value; } }
		private CallbackRuleAction[] callbackRuleActions { get { return bz; } set { bz = value; } }
		private AddressBookEntry[] addressBookEntries { get { return ca; } set { ca = value; } }
		private ImportModel[] importModels { get { return cb; } set { cb = value; } }
		private ImportModelStep[] importModelSteps { get { return cc; } set { cc = value; } }

		#endregion

		#region Retrievers and managers as AdminAccess.Loaders.cs, AdminAccess.PromptsAndRights.cs and AdminAccess.Refresh.cs name them

		private RetrieveManager ld { get { return qualificationRetriever; } }
		private RetrieveManager le { get { return phoneRetriever; } }
		private RetrieveManager lf { get { return numberingRuleRetriever; } }
		private RetrieveManager lg { get { return planningRetriever; } }
		private RetrieveManager lh { get { return planningTimeSpanRetriever; } }
		private RetrieveManager li { get { return specialDayRetriever; } }
		private RetrieveManager lj { get { return reportSettingsRetriever; } }
		private RetrieveManager lk { get { return translationRetriever; } }
		private RetrieveManager ll { get { return resourceRetriever; } }
		private RetrieveManager lm { get { return locationRetriever; } }
		private RetrieveManager ln { get { return locationCostRetriever; } }
		private RetrieveManager lo { get { return topicRetriever; } }
		private RetrieveManager lp { get { return teamRetriever; } }
		private RetrieveManager lq { get { return roleRetriever; } }
		private RetrieveManager lr { get { return securityContextRetriever; } }
		private RetrieveManager ls { get { return roleMemberRetriever; } }
		private RetrieveManager lt { get { return objectSecurityRetriever; } }
		private RetrieveManager lu { get { return rightRetriever; } }
		private RetrieveManager lv { get { return skillRetriever; } }
		private RetrieveManager lw { get { return languageRetriever; } }
		private RetrieveManager lx { get { return promptRetriever; } }
		private RetrieveManager ly { get { return teamCrossPointRetriever; } }
		private RetrieveManager lz { get { return agentRetriever; } }
		private RetrieveManager ma { get { return agentTeamRetriever; } }
		private RetrieveManager mb { get { return agentSkillRetriever; } }
		private RetrieveManager mc { get { return activityQualificationExclusionRetriever; } }
		private RetrieveManager md { get { return agentLanguageRetriever; } }
		private RetrieveManager me { get { return activitySkillRetriever; } }
		private RetrieveManager mf { get { return activityLanguageRetriever; } }
		private RetrieveManager mg { get { return activityQueueRetriever; } }
		private RetrieveManager mh { get { return activityRetriever; } }
		private RetrieveManager mi { get { return inboundActivityRetriever; } }
		private RetrieveManager mj { get { return outboundActivityRetriever; } }
		private RetrieveManager mk { get { return preprocessorRetriever; } }
		private RetrieveManager ml { get { return pluginRetriever; } }
		private RetrieveManager mm { get { return amdSettingsRetriever; } }
		private RetrieveManager mn { get { return closedActionRetriever; } }
		private RetrieveManager mo { get { return appointmentsAreaRetriever; } }
		private RetrieveManager mp { get { return appointmentsContextRetriever; } }
		private RetrieveManager mq { get { return appointmentsMemberRetriever; } }
		private RetrieveManager mr { get { return appointmentsRelationRetriever; } }
		private RetrieveManager ms { get { return appointmentsSkillRetriever; } }
		private RetrieveManager mt { get { return appointmentsMemberSkillRetriever; } }
		private RetrieveManager mu { get { return appointmentsLanguageRetriever; } }
		private RetrieveManager mv { get { return appointmentsMemberLanguageRetriever; } }
		private AddManager hb { get { return campaignAdder; } }
		private DataManager hc { get { return campaignManager; } }
		private DataManager jo { get { return appointmentsContextManager; } }

		#endregion

		#region AdminAccess.Collections.cs

		private Attachment[] mAttachments { get { return dy; } }
		private PredefinedText[] mPredefinedTexts { get { return dz; } }
		private Campaign[] mCampaigns { get { return ea; } }
		private Queue[] mQueues { get { return eb; } }
		private Pause[] mPauses { get { return ec; } }
		private DynamicParameterLink[] mDynamicParameterLinks { get { return ed; } }
		private Setting[] mSettings { get { return ee; } }
		private Carrier[] mCarriers { get { return ef; } }
		private NumberingPlanEntry[] mNumberingPlanEntries { get { return eg; } }
		private ResourceCarrier[] mResourcesCarriers { get { return eh; } }
		private NumberFormat[] mNumberFormats { get { return ei; } }
		private ViewRestriction[] mViewRestrictions { get { return ej; } }
		private CallbackRule[] mCallbackRules { get { return ek; } }
		private AddressBook[] mAddressBooks { get { return el; } set { el = value; } }
		private ImportModel[] mImportModels { get { return eo; } }
		private ImportModelStep[] mImportModelSteps { get { return ep; } }
		private Qualification[] mQualifications { get { return eq; } set { eq = value; } }
		private Phone[] mPhones { get { return er; } }
		private NumberingRule[] mNumberingRules { get { return es; } }
		private Planning[] mPlannings { get { return et; } }
		private ReportSettings[] mReportsSettings { get { return ew; } }
		private Translation[] mTranslations { get { return ex; } }
		private Resource[] mResources { get { return ey; } }
		private Location[] mLocations { get { return ez; } }
		private LocationCost[] mLocationCosts { get { return fa; } }
		private Topic[] mTopics { get { return fb; } }
		private Team[] mTeams { get { return fc; } }
		private Skill[] mSkills { get { return fi; } }
		private Language[] mLanguages { get { return fj; } }
		private Prompt[] mPrompts { get { return fk; } }
		private TeamCrossPoint[] mCrossPoints { get { return fl; } }
		private Agent[] mAgents { get { return fm; } }
		private AgentTeam[] mAgentsTeams { get { return fn; } }
		private AgentSkill[] mAgentsSkills { get { return fo; } }
		private ActivityQualificationExclusion[] mActivitiesQualificationsExclusions { get { return fp; } }
		private AgentLanguage[] mAgentLanguages { get { return fq; } }
		private ActivitySkill[] mActivitiesSkills { get { return fr; } }
		private ActivityLanguage[] mActivitiesLanguages { get { return fs; } }
		private ActivityQueue[] mActivitiesQueues { get { return ft; } }
		private InboundActivity[] mInboundActivities { get { return fv; } }
		private Dictionary<string, OutboundActivity> mOutboundActivities { get { return fw; } }
		private Preprocessor[] mPreprocessors { get { return fz; } }
		private Plugin[] mPlugins { get { return ga; } }
		private AmdSettings[] mAmdSettings { get { return gb; } }
		private ClosedAction[] mClosedActions { get { return gc; } }
		private AppointmentsArea[] mAppointmentsAreas { get { return gd; } }
		private AppointmentsContext[] mAppointmentsContexts { get { return ge; } }
		private AppointmentsMember[] mAppointmentsMembers { get { return gf; } }
		private AppointmentsRelation[] mAppointmentsRelations { get { return gg; } }
		private AppointmentsSkill[] mAppointmentsSkills { get { return gh; } }
		private AppointmentsMemberSkill[] mAppointmentsMemberSkills { get { return gi; } }
		private AppointmentsLanguage[] mAppointmentsLanguages { get { return gj; } }
		private AppointmentsMemberLanguage[] mAppointmentsMemberLanguages { get { return gk; } }
		private string[] mGroupKeys { get { return gl; } }
		private SortedList<string, List<string>> mTypedGroupKeys { get { return gm; } }
		private ReaderWriterLock mLock { get { return au; } }
		private int mLastAgentAccount { get { return aw; } }
		private bool mGroupsLoaded { get { return gm != null; } }
		private CampaignUpdatedDelegate campaignDataChanged { get { return nc; } }
		private QueueUpdatedDelegate queueDataChanged { get { return nf; } }
		private PauseUpdatedDelegate pauseDataChanged { get { return ni; } }
		private SettingUpdatedDelegate settingDataChanged { get { return nl; } }
		private PreprocessorUpdatedDelegate preprocessorDataChanged { get { return no; } }
		private PluginUpdatedDelegate pluginDataChanged { get { return nr; } }
		private AmdSettingsUpdatedDelegate amdSettingsDataChanged { get { return nu; } }
		private QualificationUpdateDelegate qualificationDataChanged { get { return nx; } }
		private PhoneUpdatedDelegate phoneDataChanged { get { return oa; } }
		private NumberingRuleUpdatedDelegate numberingRuleDataChanged { get { return od; } }
		private ViewRestrictionUpdatedDelegate viewRestrictionDataChanged { get { return og; } }
		private CallbackRuleUpdatedDelegate callbackRuleDataChanged { get { return oj; } }
		private AddressBookUpdatedDelegate addressBookDataChanged { get { return om; } }
		private PlanningUpdatedDelegate planningDataChanged { get { return oq; } }
		private ResourceUpdatedDelegate resourceDataChanged { get { return ov; } }
		private LocationUpdatedDelegate locationDataChanged { get { return oy; } }
		private TopicAddedDelegate topicAdded { get { return pb; } }
		private TopicUpdatedDelegate topicDataChanged { get { return pc; } }
		private TopicDeletedDelegate topicDeleted { get { return pd; } }
		private TeamAddedDelegate teamAdded { get { return pe; } }
		private TeamUpdatedDelegate teamDataChanged { get { return pf; } }
		private TeamDeletedDelegate teamDeleted { get { return pg; } }
		private SkillAddedDelegate skillAdded { get { return ph; } }
		private SkillUpdatedDelegate skillDataChanged { get { return pi; } }
		private SkillDeletedDelegate skillDeleted { get { return pj; } }
		private LanguageAddedDelegate languageAdded { get { return pk; } }
		private LanguageUpdatedDelegate languageDataChanged { get { return pl; } }
		private LanguageDeletedDelegate languageDeleted { get { return pm; } }
		private AppointmentsContextAddedDelegate appointmentsContextAdded { get { return pn; } }
		private AppointmentsContextUpdatedDelegate appointmentsContextChanged { get { return po; } }
		private AppointmentsContextDeletedDelegate appointmentsContextDeleted { get { return pp; } }
		private AgentAddedDelegate agentAdded { get { return pq; } }
		private AgentUpdatedDelegate agentDataChanged { get { return pr; } }
		private AgentDeletedDelegate agentDeleted { get { return ps; } }
		private AgentTeamChangedDelegate agentTeamDataChanged { get { return pt; } }
		private InboundActivityAddedDelegate inboundActivityAdded { get { return pu; } }
		private InboundActivityUpdatedDelegate inboundActivityDataChanged { get { return pv; } }
		private InboundActivityDeletedDelegate inboundActivityDeleted { get { return pw; } }
		private OutboundActivityAddedDelegate outboundActivityAdded { get { return px; } }
		private OutboundActivityUpdatedDelegate outboundActivityDataChanged { get { return py; } }
		private OutboundActivityDeletedDelegate outboundActivityDeleted { get { return pz; } }

		#endregion

		#region The events of AdminAccess.Events.cs, as the comparisons of AdminAccess.Refresh.cs raise them

		private PhoneAddedDelegate nz { get { return PhoneAddedEvent; } }
		private PhoneUpdatedDelegate oa { get { return PhoneUpdatedEvent; } }
		private PhoneDeletedDelegate ob { get { return PhoneDeletedEvent; } }
		private NumberingRuleAddedDelegate oc { get { return NumberingRuleAddedEvent; } }
		private NumberingRuleUpdatedDelegate od { get { return NumberingRuleUpdatedEvent; } }
		private NumberingRuleDeletedDelegate oe { get { return NumberingRuleDeletedEvent; } }
		private ViewRestrictionAddedDelegate of { get { return ViewRestrictionAddedEvent; } }
		private ViewRestrictionUpdatedDelegate og { get { return ViewRestrictionUpdatedEvent; } }
		private ViewRestrictionDeletedDelegate oh { get { return ViewRestrictionDeletedEvent; } }
		private CallbackRuleAddedDelegate oi { get { return CallbackRuleAddedEvent; } }
		private CallbackRuleUpdatedDelegate oj { get { return CallbackRuleUpdatedEvent; } }
		private CallbackRuleDeletedDelegate ok { get { return CallbackRuleDeletedEvent; } }
		private AddressBookAddedDelegate ol { get { return AddressBookAddedEvent; } }
		private AddressBookUpdatedDelegate om { get { return AddressBookUpdatedEvent; } }
		private AddressBookDeletedDelegate oo { get { return AddressBookDeletedEvent; } }
		private PlanningAddedDelegate op { get { return PlanningAddedEvent; } }
		private PlanningUpdatedDelegate oq { get { return PlanningUpdatedEvent; } }
		private PlanningDeletedDelegate os { get { return PlanningDeletedEvent; } }
		private ResourceAddedDelegate ot { get { return ResourceAddedEvent; } }
		private ResourceUpdatedDelegate ov { get { return ResourceUpdatedEvent; } }
		private ResourceDeletedDelegate ow { get { return ResourceDeletedEvent; } }
		private LocationAddedDelegate ox { get { return LocationAddedEvent; } }
		private LocationUpdatedDelegate oy { get { return LocationUpdatedEvent; } }
		private LocationCostsUpdatedDelegate oz { get { return LocationCostsUpdatedEvent; } }
		private LocationDeletedDelegate pa { get { return LocationDeletedEvent; } }
		private TopicAddedDelegate pb { get { return TopicAddedEvent; } }
		private TopicUpdatedDelegate pc { get { return TopicUpdatedEvent; } }
		private TopicDeletedDelegate pd { get { return TopicDeletedEvent; } }
		private TeamAddedDelegate pe { get { return TeamAddedEvent; } }

		#endregion
	}
}
