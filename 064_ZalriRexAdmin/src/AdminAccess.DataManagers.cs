/*
 * Builds one data manager for each configuration record type on the shared connection and session,
 * then reloads several of those record sets into typed array fields of AdminAccess.
 * InitializeDataManagers has to run first. It creates the managers, derives retrieve managers from
 * most of them (plus one add manager for campaigns), and puts a State filter on many of the
 * retrievers. Each Load method then runs its stored retriever. On an error it logs and returns
 * false; otherwise it replaces its array field with a fresh typed copy, which is empty when
 * nothing came back. GetDynamicParameterDefinitions instead reads on demand through a new
 * retriever each time and stores nothing.
 */
namespace ZalriRex.Admin
{
    using System;
    using ZalriRex.Data;

    public partial class AdminAccess
    {
        /// <summary>
        /// Must run before any Load method or GetDynamicParameterDefinitions, because those
        /// dereference the manager and retriever fields assigned here. dataConnection and
        /// dataSession must already be set, since every manager is constructed with them. Each call
        /// builds new managers and retrievers and overwrites the fields, so calling it again does
        /// not add filters to the retrievers a previous call built.
        /// </summary>
        private void InitializeDataManagers()
        {
            // Every manager in this method is built the same way: the Configuration purpose, the
            // shared connection and session, the record type it maps, and 600. These thirteen
            // static types, down to contact states, get a manager but no retriever or filter here.
            this.staticFrequencyManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(StaticFrequency), 600);
            this.staticAppointmentRuleManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(StaticAppointmentRule), 600);
            this.staticNumberingCallTypeManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(StaticNumberingCallType), 600);
            this.staticOverflowActionManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(StaticOverflowAction), 600);
            this.staticOutboundClosingActionManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(StaticOutboundClosingAction), 600);
            this.staticOverflowConditionManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(StaticOverflowCondition), 600);
            this.staticQualificationActionManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(StaticQualificationAction), 600);
            this.staticMediaTypesManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(StaticMediaTypes), 600);
            this.staticDialDisconnectionsManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(StaticDialDisconnections), 600);
            this.staticOutboundModesManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(StaticOutboundModes), 600);
            this.staticOutboundAbandonRateModesManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(StaticOutboundAbandonRateModes), 600);
            this.staticLanguageManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(StaticLanguage), 600);
            this.staticContactStatesManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(StaticContactStates), 600);
            // Each retriever is derived from its manager, so the manager field must be assigned
            // before CreateRetrieveManager is called on it. LoadQueues runs this queue retriever.
            // No State filter is added to it, so queues are not limited by State the way most
            // types below are.
            this.queueManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(Queue), 600);
            this.queueRetriever = this.queueManager.CreateRetrieveManager();
            // Campaigns are the only type in this method that also gets an add manager besides its
            // retriever. The campaign retriever has no State filter, so LoadCampaigns receives
            // rows of any State.
            this.campaignManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(Campaign), 600);
            this.campaignRetriever = this.campaignManager.CreateRetrieveManager();
            this.campaignAdder = this.campaignManager.CreateAddManager();
            // The pause retriever used by LoadPauses is left without a State filter.
            this.pauseManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(Pause), 600);
            this.pauseRetriever = this.pauseManager.CreateRetrieveManager();
            this.settingManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(Setting), 600);
            this.settingRetriever = this.settingManager.CreateRetrieveManager();
            // The filter is added once, at setup. It excludes rows whose State equals 0, and
            // LoadSettings calls Execute without adding any other filter, so this is what limits
            // settings. The same call follows many retrievers below. Those without it here include
            // queues, campaigns, pauses, view restrictions, import models and their steps, and
            // qualifications.
            this.settingRetriever.AddFilter("State", 0, SelectionOperation.NotEqual);
            this.carrierManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(Carrier), 600);
            this.carrierRetriever = this.carrierManager.CreateRetrieveManager();
            // Carriers, numbering plan entries, resource carriers and number formats are each
            // limited by State in the same way before their Load methods read them.
            this.carrierRetriever.AddFilter("State", 0, SelectionOperation.NotEqual);
            this.numberingPlanEntryManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(NumberingPlanEntry), 600);
            this.numberingPlanEntryRetriever = this.numberingPlanEntryManager.CreateRetrieveManager();
            this.numberingPlanEntryRetriever.AddFilter("State", 0, SelectionOperation.NotEqual);
            this.resourceCarrierManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(ResourceCarrier), 600);
            this.resourceCarrierRetriever = this.resourceCarrierManager.CreateRetrieveManager();
            this.resourceCarrierRetriever.AddFilter("State", 0, SelectionOperation.NotEqual);
            this.numberFormatManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(NumberFormat), 600);
            this.numberFormatRetriever = this.numberFormatManager.CreateRetrieveManager();
            this.numberFormatRetriever.AddFilter("State", 0, SelectionOperation.NotEqual);
            // The view restriction retriever gets no State filter, so LoadViewRestrictions keeps
            // every row it returns.
            this.viewRestrictionManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(ViewRestriction), 600);
            this.viewRestrictionRetriever = this.viewRestrictionManager.CreateRetrieveManager();
            // Callback rules and their actions, and address books and their entries, are each
            // filtered on State separately. Both parents and children are therefore limited by the
            // same State rule.
            this.callbackRuleManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(CallbackRule), 600);
            this.callbackRuleRetriever = this.callbackRuleManager.CreateRetrieveManager();
            this.callbackRuleRetriever.AddFilter("State", 0, SelectionOperation.NotEqual);
            this.addressBookManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(AddressBook), 600);
            this.addressBookRetriever = this.addressBookManager.CreateRetrieveManager();
            this.addressBookRetriever.AddFilter("State", 0, SelectionOperation.NotEqual);
            this.callbackRuleActionManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(CallbackRuleAction), 600);
            this.callbackRuleActionRetriever = this.callbackRuleActionManager.CreateRetrieveManager();
            this.callbackRuleActionRetriever.AddFilter("State", 0, SelectionOperation.NotEqual);
            this.addressBookEntryManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(AddressBookEntry), 600);
            this.addressBookEntryRetriever = this.addressBookEntryManager.CreateRetrieveManager();
            this.addressBookEntryRetriever.AddFilter("State", 0, SelectionOperation.NotEqual);
            // Import models and import model steps are both left unfiltered, unlike attachments
            // and predefined texts just below.
            this.importModelManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(ImportModel), 600);
            this.importModelRetriever = this.importModelManager.CreateRetrieveManager();
            this.importModelStepManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(ImportModelStep), 600);
            this.importModelStepRetriever = this.importModelStepManager.CreateRetrieveManager();
            this.attachmentManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(Attachment), 600);
            this.attachmentRetriever = this.attachmentManager.CreateRetrieveManager();
            this.attachmentRetriever.AddFilter("State", 0, SelectionOperation.NotEqual);
            this.predefinedTextManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(PredefinedText), 600);
            this.predefinedTextRetriever = this.predefinedTextManager.CreateRetrieveManager();
            this.predefinedTextRetriever.AddFilter("State", 0, SelectionOperation.NotEqual);
            // The qualification retriever is created without a filter, and no Load method in this
            // file reads it.
            this.qualificationManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(Qualification), 600);
            this.qualificationRetriever = this.qualificationManager.CreateRetrieveManager();
            this.phoneManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(Phone), 600);
            this.phoneRetriever = this.phoneManager.CreateRetrieveManager();
            this.phoneRetriever.AddFilter("State", 0, SelectionOperation.NotEqual);
            // Agent profiles get a manager only; no retriever is derived from it here.
            this.agentProfileManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(AgentProfile), 600);
            this.numberingRuleManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(NumberingRule), 600);
            this.numberingRuleRetriever = this.numberingRuleManager.CreateRetrieveManager();
            this.numberingRuleRetriever.AddFilter("State", 0, SelectionOperation.NotEqual);
            // Planning, closed actions and the appointments area, context, member and relation
            // retrievers are all limited by State.
            this.planningManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(Planning), 600);
            this.planningRetriever = this.planningManager.CreateRetrieveManager();
            this.planningRetriever.AddFilter("State", 0, SelectionOperation.NotEqual);
            this.closedActionManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(ClosedAction), 600);
            this.closedActionRetriever = this.closedActionManager.CreateRetrieveManager();
            this.closedActionRetriever.AddFilter("State", 0, SelectionOperation.NotEqual);
            this.appointmentsAreaManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(AppointmentsArea), 600);
            this.appointmentsAreaRetriever = this.appointmentsAreaManager.CreateRetrieveManager();
            this.appointmentsAreaRetriever.AddFilter("State", 0, SelectionOperation.NotEqual);
            this.appointmentsContextManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(AppointmentsContext), 600);
            this.appointmentsContextRetriever = this.appointmentsContextManager.CreateRetrieveManager();
            this.appointmentsContextRetriever.AddFilter("State", 0, SelectionOperation.NotEqual);
            this.appointmentsMemberManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(AppointmentsMember), 600);
            this.appointmentsMemberRetriever = this.appointmentsMemberManager.CreateRetrieveManager();
            this.appointmentsMemberRetriever.AddFilter("State", 0, SelectionOperation.NotEqual);
            this.appointmentsRelationManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(AppointmentsRelation), 600);
            this.appointmentsRelationRetriever = this.appointmentsRelationManager.CreateRetrieveManager();
            this.appointmentsRelationRetriever.AddFilter("State", 0, SelectionOperation.NotEqual);
            // Appointments skills and member skills get retrievers without a State filter.
            // Appointments languages just below are filtered, but member languages are not.
            this.appointmentsSkillManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(AppointmentsSkill), 600);
            this.appointmentsSkillRetriever = this.appointmentsSkillManager.CreateRetrieveManager();
            this.appointmentsMemberSkillManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(AppointmentsMemberSkill), 600);
            this.appointmentsMemberSkillRetriever = this.appointmentsMemberSkillManager.CreateRetrieveManager();
            this.appointmentsLanguageManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(AppointmentsLanguage), 600);
            this.appointmentsLanguageRetriever = this.appointmentsLanguageManager.CreateRetrieveManager();
            this.appointmentsLanguageRetriever.AddFilter("State", 0, SelectionOperation.NotEqual);
            this.appointmentsMemberLanguageManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(AppointmentsMemberLanguage), 600);
            this.appointmentsMemberLanguageRetriever = this.appointmentsMemberLanguageManager.CreateRetrieveManager();
            // Planning time spans and special days are filtered by State like the planning
            // retriever above.
            this.planningTimeSpanManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(PlanningTimeSpan), 600);
            this.planningTimeSpanRetriever = this.planningTimeSpanManager.CreateRetrieveManager();
            this.planningTimeSpanRetriever.AddFilter("State", 0, SelectionOperation.NotEqual);
            this.specialDayManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(SpecialDay), 600);
            this.specialDayRetriever = this.specialDayManager.CreateRetrieveManager();
            this.specialDayRetriever.AddFilter("State", 0, SelectionOperation.NotEqual);
            // Report settings and translations get unfiltered retrievers.
            this.reportSettingsManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(ReportSettings), 600);
            this.reportSettingsRetriever = this.reportSettingsManager.CreateRetrieveManager();
            this.translationManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(Translation), 600);
            this.translationRetriever = this.translationManager.CreateRetrieveManager();
            // Resources, locations and location costs are all limited by State.
            this.resourceManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(Resource), 600);
            this.resourceRetriever = this.resourceManager.CreateRetrieveManager();
            this.resourceRetriever.AddFilter("State", 0, SelectionOperation.NotEqual);
            this.locationManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(Location), 600);
            this.locationRetriever = this.locationManager.CreateRetrieveManager();
            this.locationRetriever.AddFilter("State", 0, SelectionOperation.NotEqual);
            this.locationCostManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(LocationCost), 600);
            this.locationCostRetriever = this.locationCostManager.CreateRetrieveManager();
            this.locationCostRetriever.AddFilter("State", 0, SelectionOperation.NotEqual);
            // Topics are the one type in this group whose retriever has no State filter. Teams,
            // roles, security contexts, role members, object security and rights all get one.
            this.topicManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(Topic), 600);
            this.topicRetriever = this.topicManager.CreateRetrieveManager();
            this.teamManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(Team), 600);
            this.teamRetriever = this.teamManager.CreateRetrieveManager();
            this.teamRetriever.AddFilter("State", 0, SelectionOperation.NotEqual);
            this.roleManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(Role), 600);
            this.roleRetriever = this.roleManager.CreateRetrieveManager();
            this.roleRetriever.AddFilter("State", 0, SelectionOperation.NotEqual);
            this.securityContextManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(SecurityContext), 600);
            this.securityContextRetriever = this.securityContextManager.CreateRetrieveManager();
            this.securityContextRetriever.AddFilter("State", 0, SelectionOperation.NotEqual);
            this.roleMemberManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(RoleMember), 600);
            this.roleMemberRetriever = this.roleMemberManager.CreateRetrieveManager();
            this.roleMemberRetriever.AddFilter("State", 0, SelectionOperation.NotEqual);
            this.objectSecurityManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(ObjectSecurity), 600);
            this.objectSecurityRetriever = this.objectSecurityManager.CreateRetrieveManager();
            this.objectSecurityRetriever.AddFilter("State", 0, SelectionOperation.NotEqual);
            this.rightManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(Right), 600);
            this.rightRetriever = this.rightManager.CreateRetrieveManager();
            this.rightRetriever.AddFilter("State", 0, SelectionOperation.NotEqual);
            // Report filters and recording filters get managers only, with no retriever derived
            // here.
            this.reportsFilterManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(ReportFilter), 600);
            this.recordingFilterManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(RecordingFilter), 600);
            // Skills, languages and prompts are filtered by State. The prompt link manager below
            // gets no retriever.
            this.skillManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(Skill), 600);
            this.skillRetriever = this.skillManager.CreateRetrieveManager();
            this.skillRetriever.AddFilter("State", 0, SelectionOperation.NotEqual);
            this.languageManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(Language), 600);
            this.languageRetriever = this.languageManager.CreateRetrieveManager();
            this.languageRetriever.AddFilter("State", 0, SelectionOperation.NotEqual);
            this.promptManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(Prompt), 600);
            this.promptRetriever = this.promptManager.CreateRetrieveManager();
            this.promptRetriever.AddFilter("State", 0, SelectionOperation.NotEqual);
            this.promptLinkManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(PromptLink), 600);
            // Team cross points and the agent-to-team, agent-to-skill, agent-to-language and
            // activity-to-skill/language link retrievers are all limited by State, as are the
            // activity qualification exclusions.
            this.teamCrossPointManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(TeamCrossPoint), 600);
            this.teamCrossPointRetriever = this.teamCrossPointManager.CreateRetrieveManager();
            this.teamCrossPointRetriever.AddFilter("State", 0, SelectionOperation.NotEqual);
            this.agentTeamManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(AgentTeam), 600);
            this.agentTeamRetriever = this.agentTeamManager.CreateRetrieveManager();
            this.agentTeamRetriever.AddFilter("State", 0, SelectionOperation.NotEqual);
            this.agentSkillManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(AgentSkill), 600);
            this.agentSkillRetriever = this.agentSkillManager.CreateRetrieveManager();
            this.agentSkillRetriever.AddFilter("State", 0, SelectionOperation.NotEqual);
            this.activityQualificationExclusionManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(ActivityQualificationExclusion), 600);
            this.activityQualificationExclusionRetriever = this.activityQualificationExclusionManager.CreateRetrieveManager();
            this.activityQualificationExclusionRetriever.AddFilter("State", 0, SelectionOperation.NotEqual);
            this.agentLanguageManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(AgentLanguage), 600);
            this.agentLanguageRetriever = this.agentLanguageManager.CreateRetrieveManager();
            this.agentLanguageRetriever.AddFilter("State", 0, SelectionOperation.NotEqual);
            this.activitySkillManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(ActivitySkill), 600);
            this.activitySkillRetriever = this.activitySkillManager.CreateRetrieveManager();
            this.activitySkillRetriever.AddFilter("State", 0, SelectionOperation.NotEqual);
            this.activityLanguageManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(ActivityLanguage), 600);
            this.activityLanguageRetriever = this.activityLanguageManager.CreateRetrieveManager();
            this.activityLanguageRetriever.AddFilter("State", 0, SelectionOperation.NotEqual);
            // Activity queues and agents get retrievers without a State filter.
            this.activityQueueManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(ActivityQueue), 600);
            this.activityQueueRetriever = this.activityQueueManager.CreateRetrieveManager();
            this.agentManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(Agent), 600);
            this.agentRetriever = this.agentManager.CreateRetrieveManager();
            // Preprocessors and plugins are filtered by State.
            this.preprocessorManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(Preprocessor), 600);
            this.preprocessorRetriever = this.preprocessorManager.CreateRetrieveManager();
            this.preprocessorRetriever.AddFilter("State", 0, SelectionOperation.NotEqual);
            this.pluginManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(Plugin), 600);
            this.pluginRetriever = this.pluginManager.CreateRetrieveManager();
            this.pluginRetriever.AddFilter("State", 0, SelectionOperation.NotEqual);
            // LoadDynamicParameterLinks runs this retriever. No State filter is added to it.
            this.dynamicParameterLinkManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(DynamicParameterLink), 600);
            this.dynamicParameterLinkRetriever = this.dynamicParameterLinkManager.CreateRetrieveManager();
            // Definitions, lists and list items get managers without stored retrievers.
            // GetDynamicParameterDefinitions derives a fresh retriever from the definition manager
            // each time it is called.
            this.dynamicParameterDefinitionManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(DynamicParameterDefinition), 600);
            this.dynamicParameterListManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(DynamicParameterList), 600);
            this.dynamicParameterListItemManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(DynamicParameterListItem), 600);
            // The general, inbound and outbound activity retrievers all come without a State
            // filter.
            this.activityManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(Activity), 600);
            this.activityRetriever = this.activityManager.CreateRetrieveManager();
            this.inboundActivityManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(InboundActivity), 600);
            this.inboundActivityRetriever = this.inboundActivityManager.CreateRetrieveManager();
            this.outboundActivityManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(OutboundActivity), 600);
            this.outboundActivityRetriever = this.outboundActivityManager.CreateRetrieveManager();
            // The last entry, AMD settings, gets a State filter like most other retrievers in this
            // method.
            this.amdSettingsManager = new DataManager(DatabasePurpose.Configuration, this.dataConnection, this.dataSession, typeof(AmdSettings), 600);
            this.amdSettingsRetriever = this.amdSettingsManager.CreateRetrieveManager();
            this.amdSettingsRetriever.AddFilter("State", 0, SelectionOperation.NotEqual);
        }

        /// <summary>
        /// Every Load method below follows this pattern. It runs the stored retriever, checks its
        /// ErrorHasOccured flag, and only on success replaces the field, returning true. On error
        /// it logs and returns false. Each Load method stands alone, so related sets loaded by
        /// separate calls reflect different moments if one call fails and another succeeds.
        /// </summary>
        private bool LoadCampaigns()
        {
            // Execute returns untyped objects. They become Campaign elements only in the copy
            // below.
            object[] campaignArr = this.campaignRetriever.Execute();
            // The flag is checked before the result is used. On failure the campaigns field keeps
            // whatever it held before, such as the array from the last successful load, and
            // nothing from this attempt is stored.
            if (this.campaignRetriever.ErrorHasOccured)
            {
                // The log source is the fixed "AdminAccess" tag. string.Format gets no arguments
                // here, so the message text is used as written.
                Monitoring.Log(
                    string.Format("Aborting update process due to error occured when loading Campaigns"),
                    "AdminAccess");
                return false;
            }
            else
            {
                if (campaignArr != null)
                {
                    // A new array is allocated instead of reusing the old one, so code holding the
                    // previous array keeps its old contents. Example: if Execute returns 3
                    // objects, the field becomes a new Campaign[3] holding them in the same order.
                    this.campaigns = new Campaign[campaignArr.Length];
                    // Array.Copy casts each element from object to Campaign. An element of another
                    // type makes it throw, rather than returning false.
                    Array.Copy(campaignArr, this.campaigns, this.campaigns.Length);
                }
                else
                {
                    // A null result with no error counts as an empty set, so after a true return
                    // the campaigns field is never null.
                    this.campaigns = new Campaign[0];
                }
                return true;
            }
        }
        /// <summary>
        /// Same load pattern as LoadCampaigns, plus one pass over the loaded queues. Returns false
        /// without touching queues when the retriever reports an error.
        /// </summary>
        private bool LoadQueues()
        {
            object[] queueArr = this.queueRetriever.Execute();
            if (this.queueRetriever.ErrorHasOccured)
            {
                Monitoring.Log(
                    string.Format("Aborting update process due to error occured when loading Queues"),
                    "AdminAccess");
                return false;
            }
            else
            {
                if (queueArr != null)
                {
                    this.queues = new Queue[queueArr.Length];
                    Array.Copy(queueArr, this.queues, this.queues.Length);
                    // This pass runs after the copy, so it works on the queue objects the field
                    // now holds. Only queues whose ProfitEvaluatorActive is set get
                    // InitializeProfitEvaluator; the rest stay as loaded. Example: with 4 queues
                    // where the 2nd and 4th are active, the call is made for indexes 1 and 3.
                    for (int i = 0; i < this.queues.Length; i++)
                    {
                        if (this.queues[i].ProfitEvaluatorActive)
                        {
                            this.queues[i].InitializeProfitEvaluator();
                        }
                    }
                }
                else
                {
                    // With no rows the field becomes an empty array and no queue is initialized.
                    this.queues = new Queue[0];
                }
                return true;
            }
        }
        /// <summary>
        /// Loads pauses through the unfiltered pause retriever, using the same error, null and copy
        /// handling as LoadCampaigns.
        /// </summary>
        private bool LoadPauses()
        {
            object[] pauseArr = this.pauseRetriever.Execute();
            if (this.pauseRetriever.ErrorHasOccured)
            {
                Monitoring.Log(
                    string.Format("Aborting update process due to error occured when loading Pauses"),
                    "AdminAccess");
                return false;
            }
            else
            {
                if (pauseArr != null)
                {
                    // A fresh Pause array sized to the result replaces the field. Example: 5
                    // objects returned gives Pause[5].
                    this.pauses = new Pause[pauseArr.Length];
                    Array.Copy(pauseArr, this.pauses, this.pauses.Length);
                }
                else
                {
                    // After a successful load the pauses field is an empty array rather than null.
                    this.pauses = new Pause[0];
                }
                return true;
            }
        }
        /// <summary>
        /// Fills dynamicParameterLinks from a retriever with no State filter, so rows of any State
        /// are kept.
        /// </summary>
        private bool LoadDynamicParameterLinks()
        {
            object[] dynamicParameterLinkArr = this.dynamicParameterLinkRetriever.Execute();
            if (this.dynamicParameterLinkRetriever.ErrorHasOccured)
            {
                Monitoring.Log(
                    string.Format("Aborting update process due to error occured when loading DynamicParametersLinks"),
                    "AdminAccess");
                return false;
            }
            else
            {
                if (dynamicParameterLinkArr != null)
                {
                    // The copy casts each object to DynamicParameterLink, as the other Load
                    // methods do for their types.
                    this.dynamicParameterLinks = new DynamicParameterLink[dynamicParameterLinkArr.Length];
                    Array.Copy(dynamicParameterLinkArr, this.dynamicParameterLinks, this.dynamicParameterLinks.Length);
                }
                else
                {
                    this.dynamicParameterLinks = new DynamicParameterLink[0];
                }
                return true;
            }
        }
        /// <summary>
        /// The dynamic parameter definitions as the admin database holds them now (the configuration keeps none);
        /// none when they can't be read.
        /// </summary>
        public DynamicParameterDefinition[] GetDynamicParameterDefinitions()
        {
            // A fresh retriever is derived on each call with no filter added, so results are not
            // limited by State and nothing is kept between calls. Two calls query the store twice.
            object[] definitionArr = this.dynamicParameterDefinitionManager.CreateRetrieveManager().Execute();
            // Only a null result gives the empty array; the retriever's error flag is not read
            // here. Otherwise Array.ConvertAll casts each object into a new
            // DynamicParameterDefinition array, and an element of another type throws
            // InvalidCastException.
            return definitionArr == null ? new DynamicParameterDefinition[0] : Array.ConvertAll(definitionArr, d => (DynamicParameterDefinition)d);
        }
        /// <summary>
        /// Loads settings through the State filter added in InitializeDataManagers. A failed read
        /// leaves the settings field as it was.
        /// </summary>
        private bool LoadSettings()
        {
            object[] settingArr = this.settingRetriever.Execute();
            if (this.settingRetriever.ErrorHasOccured)
            {
                Monitoring.Log(
                    string.Format("Aborting update process due to error occured when loading Settings"),
                    "AdminAccess");
                return false;
            }
            else
            {
                if (settingArr != null)
                {
                    // The new Setting array has exactly as many slots as objects returned, so
                    // Array.Copy fills it completely.
                    this.settings = new Setting[settingArr.Length];
                    Array.Copy(settingArr, this.settings, this.settings.Length);
                }
                else
                {
                    this.settings = new Setting[0];
                }
                return true;
            }
        }
        /// <summary>
        /// Reloads carriers whose State is not 0. The log, return and empty-array handling match
        /// the other loads.
        /// </summary>
        private bool LoadCarriers()
        {
            object[] carrierArr = this.carrierRetriever.Execute();
            if (this.carrierRetriever.ErrorHasOccured)
            {
                Monitoring.Log(
                    string.Format("Aborting update process due to error occured when loading Carriers"),
                    "AdminAccess");
                return false;
            }
            else
            {
                if (carrierArr != null)
                {
                    this.carriers = new Carrier[carrierArr.Length];
                    Array.Copy(carrierArr, this.carriers, this.carriers.Length);
                }
                else
                {
                    // An empty Carrier array keeps callers from having to handle null after a true
                    // return.
                    this.carriers = new Carrier[0];
                }
                return true;
            }
        }
        /// <summary>
        /// Reloads numbering plan entries through their State-filtered retriever into a fresh typed
        /// array.
        /// </summary>
        private bool LoadNumberingPlanEntries()
        {
            object[] numberingPlanEntryArr = this.numberingPlanEntryRetriever.Execute();
            if (this.numberingPlanEntryRetriever.ErrorHasOccured)
            {
                Monitoring.Log(
                    string.Format("Aborting update process due to error occured when loading Numbering plan entries"),
                    "AdminAccess");
                return false;
            }
            else
            {
                if (numberingPlanEntryArr != null)
                {
                    this.numberingPlanEntries = new NumberingPlanEntry[numberingPlanEntryArr.Length];
                    Array.Copy(numberingPlanEntryArr, this.numberingPlanEntries, this.numberingPlanEntries.Length);
                }
                else
                {
                    // No rows and no error leave an empty NumberingPlanEntry array, not null.
                    this.numberingPlanEntries = new NumberingPlanEntry[0];
                }
                return true;
            }
        }
        /// <summary>
        /// Reloads the resource-to-carrier links. These are filtered on State independently of the
        /// carriers, which LoadCarriers reads on its own.
        /// </summary>
        private bool LoadResourceCarriers()
        {
            object[] resourceCarrierArr = this.resourceCarrierRetriever.Execute();
            if (this.resourceCarrierRetriever.ErrorHasOccured)
            {
                Monitoring.Log(
                    string.Format("Aborting update process due to error occured when loading resources carrier links"),
                    "AdminAccess");
                return false;
            }
            else
            {
                if (resourceCarrierArr != null)
                {
                    this.resourceCarriers = new ResourceCarrier[resourceCarrierArr.Length];
                    // Array.Copy casts each object to ResourceCarrier while copying into the new
                    // array.
                    Array.Copy(resourceCarrierArr, this.resourceCarriers, this.resourceCarriers.Length);
                }
                else
                {
                    this.resourceCarriers = new ResourceCarrier[0];
                }
                return true;
            }
        }
        /// <summary>
        /// Reloads number formats whose State is not 0. The field is replaced only when the
        /// retriever reports no error.
        /// </summary>
        private bool LoadNumberFormats()
        {
            object[] numberFormatArr = this.numberFormatRetriever.Execute();
            if (this.numberFormatRetriever.ErrorHasOccured)
            {
                Monitoring.Log(
                    string.Format("Aborting update process due to error occured when loading number formats"),
                    "AdminAccess");
                return false;
            }
            else
            {
                if (numberFormatArr != null)
                {
                    this.numberFormats = new NumberFormat[numberFormatArr.Length];
                    Array.Copy(numberFormatArr, this.numberFormats, this.numberFormats.Length);
                }
                else
                {
                    // An empty result still counts as success, so this returns true.
                    this.numberFormats = new NumberFormat[0];
                }
                return true;
            }
        }
        /// <summary>
        /// Reloads view restrictions. Their retriever has no State filter, so every returned row is
        /// kept.
        /// </summary>
        private bool LoadViewRestrictions()
        {
            object[] viewRestrictionArr = this.viewRestrictionRetriever.Execute();
            if (this.viewRestrictionRetriever.ErrorHasOccured)
            {
                Monitoring.Log(
                    string.Format("Aborting update process due to error occured when loading ViewRestrictions"),
                    "AdminAccess");
                return false;
            }
            else
            {
                if (viewRestrictionArr != null)
                {
                    // A fresh array replaces the field, so a caller holding the previous
                    // ViewRestriction array does not see the new rows.
                    this.viewRestrictions = new ViewRestriction[viewRestrictionArr.Length];
                    Array.Copy(viewRestrictionArr, this.viewRestrictions, this.viewRestrictions.Length);
                }
                else
                {
                    this.viewRestrictions = new ViewRestriction[0];
                }
                return true;
            }
        }
        /// <summary>
        /// Reloads callback rules limited by State. LoadCallbackRuleActions reads the actions
        /// separately, and nothing here ties the two loads together.
        /// </summary>
        private bool LoadCallbackRules()
        {
            object[] callbackRuleArr = this.callbackRuleRetriever.Execute();
            if (this.callbackRuleRetriever.ErrorHasOccured)
            {
                Monitoring.Log(
                    string.Format("Aborting update process due to error occured when loading CallbackRules"),
                    "AdminAccess");
                return false;
            }
            else
            {
                if (callbackRuleArr != null)
                {
                    this.callbackRules = new CallbackRule[callbackRuleArr.Length];
                    Array.Copy(callbackRuleArr, this.callbackRules, this.callbackRules.Length);
                }
                else
                {
                    // On an empty result callbackRules becomes a zero-length array.
                    this.callbackRules = new CallbackRule[0];
                }
                return true;
            }
        }
        /// <summary>
        /// Reloads address books limited by State. Their entries come from LoadAddressBookEntries,
        /// a separate call that can succeed or fail on its own.
        /// </summary>
        private bool LoadAddressBooks()
        {
            object[] addressBookArr = this.addressBookRetriever.Execute();
            if (this.addressBookRetriever.ErrorHasOccured)
            {
                Monitoring.Log(
                    string.Format("Aborting update process due to error occured when loading AddressBooks"),
                    "AdminAccess");
                return false;
            }
            else
            {
                if (addressBookArr != null)
                {
                    // The array length equals the number of objects Execute returned. Example: 2
                    // books gives AddressBook[2].
                    this.addressBooks = new AddressBook[addressBookArr.Length];
                    Array.Copy(addressBookArr, this.addressBooks, this.addressBooks.Length);
                }
                else
                {
                    this.addressBooks = new AddressBook[0];
                }
                return true;
            }
        }
        /// <summary>
        /// Reloads callback rule actions through their State-filtered retriever, using the same
        /// false-on-error contract.
        /// </summary>
        private bool LoadCallbackRuleActions()
        {
            object[] callbackRuleActionArr = this.callbackRuleActionRetriever.Execute();
            if (this.callbackRuleActionRetriever.ErrorHasOccured)
            {
                Monitoring.Log(
                    string.Format("Aborting update process due to error occured when loading CallbackRuleActions"),
                    "AdminAccess");
                return false;
            }
            else
            {
                if (callbackRuleActionArr != null)
                {
                    this.callbackRuleActions = new CallbackRuleAction[callbackRuleActionArr.Length];
                    // Each object is cast to CallbackRuleAction while copying into the new array.
                    Array.Copy(callbackRuleActionArr, this.callbackRuleActions, this.callbackRuleActions.Length);
                }
                else
                {
                    this.callbackRuleActions = new CallbackRuleAction[0];
                }
                return true;
            }
        }
        /// <summary>
        /// Reloads address book entries limited by State. A failure here leaves the previous
        /// entries in place even if LoadAddressBooks has just refreshed the books.
        /// </summary>
        private bool LoadAddressBookEntries()
        {
            object[] addressBookEntryArr = this.addressBookEntryRetriever.Execute();
            if (this.addressBookEntryRetriever.ErrorHasOccured)
            {
                Monitoring.Log(
                    string.Format("Aborting update process due to error occured when loading AddressBookEntries"),
                    "AdminAccess");
                return false;
            }
            else
            {
                if (addressBookEntryArr != null)
                {
                    this.addressBookEntries = new AddressBookEntry[addressBookEntryArr.Length];
                    Array.Copy(addressBookEntryArr, this.addressBookEntries, this.addressBookEntries.Length);
                }
                else
                {
                    // An empty result gives a zero-length AddressBookEntry array, so the field is
                    // not null after success.
                    this.addressBookEntries = new AddressBookEntry[0];
                }
                return true;
            }
        }
        /// <summary>
        /// Reloads import models from an unfiltered retriever, keeping rows of every State.
        /// </summary>
        private bool LoadImportModels()
        {
            object[] importModelArr = this.importModelRetriever.Execute();
            if (this.importModelRetriever.ErrorHasOccured)
            {
                Monitoring.Log(
                    string.Format("Aborting update process due to error occured when loading ImportModels"),
                    "AdminAccess");
                return false;
            }
            else
            {
                if (importModelArr != null)
                {
                    // A fresh ImportModel array sized to the result replaces the field.
                    this.importModels = new ImportModel[importModelArr.Length];
                    Array.Copy(importModelArr, this.importModels, this.importModels.Length);
                }
                else
                {
                    this.importModels = new ImportModel[0];
                }
                return true;
            }
        }
        /// <summary>
        /// Reloads import model steps, also unfiltered, separately from LoadImportModels. The two
        /// arrays can come from different reads.
        /// </summary>
        private bool LoadImportModelSteps()
        {
            object[] importModelStepArr = this.importModelStepRetriever.Execute();
            if (this.importModelStepRetriever.ErrorHasOccured)
            {
                Monitoring.Log(
                    string.Format("Aborting update process due to error occured when loading ImportModelSteps"),
                    "AdminAccess");
                return false;
            }
            else
            {
                if (importModelStepArr != null)
                {
                    this.importModelSteps = new ImportModelStep[importModelStepArr.Length];
                    Array.Copy(importModelStepArr, this.importModelSteps, this.importModelSteps.Length);
                }
                else
                {
                    // Empty steps still count as a successful load and return true.
                    this.importModelSteps = new ImportModelStep[0];
                }
                return true;
            }
        }
        /// <summary>
        /// Reloads attachments whose State is not 0, using the shared error and empty handling.
        /// </summary>
        private bool LoadAttachments()
        {
            object[] attachmentArr = this.attachmentRetriever.Execute();
            if (this.attachmentRetriever.ErrorHasOccured)
            {
                Monitoring.Log(
                    string.Format("Aborting update process due to error occured when loading Attachments"),
                    "AdminAccess");
                return false;
            }
            else
            {
                if (attachmentArr != null)
                {
                    this.attachments = new Attachment[attachmentArr.Length];
                    // Array.Copy casts each object to Attachment while filling the new array.
                    Array.Copy(attachmentArr, this.attachments, this.attachments.Length);
                }
                else
                {
                    this.attachments = new Attachment[0];
                }
                return true;
            }
        }
        /// <summary>
        /// Reloads predefined texts limited by State. Like every Load method here, it returns false
        /// and keeps the old field if the retriever reports an error.
        /// </summary>
        private bool LoadPredefinedTexts()
        {
            object[] predefinedTextArr = this.predefinedTextRetriever.Execute();
            if (this.predefinedTextRetriever.ErrorHasOccured)
            {
                Monitoring.Log(
                    string.Format("Aborting update process due to error occured when loading PredefinedTexts"),
                    "AdminAccess");
                return false;
            }
            else
            {
                if (predefinedTextArr != null)
                {
                    // The new PredefinedText array has one slot per returned object. Example: 4
                    // objects gives PredefinedText[4].
                    this.predefinedTexts = new PredefinedText[predefinedTextArr.Length];
                    Array.Copy(predefinedTextArr, this.predefinedTexts, this.predefinedTexts.Length);
                }
                else
                {
                    // With no rows the field becomes an empty array, so callers can iterate it
                    // after a true return without a null check.
                    this.predefinedTexts = new PredefinedText[0];
                }
                return true;
            }
        }
    }
}
