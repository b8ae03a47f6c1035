/*
 * Builds one configuration-database DataManager per entity type, plus the retrieve managers that
 * read from them, and provides loaders that run a retrieve manager and cache its rows in a typed
 * array field of AdminAccess. InitializeDataManagers must run before any Load method, because each
 * loader reads a retrieve-manager field that InitializeDataManagers assigns; until then the field
 * is null and Execute would throw. Every loader follows one pattern: execute, log and return false
 * on error, otherwise replace the cached array with a typed copy, using an empty array when the
 * query yields null. A failed load leaves the previously cached array untouched. LoadQueues adds
 * one step: it refreshes the queues whose profit evaluator is active.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using ZalriRex;
using ZalriRex.Calling;
using ZalriRex.Data;
using ZalriRex.Data.Selection;
using ZalriRex.Email;
using ZalriRex.Events;
using ZalriRex.PluginTypes;
using ZalriRex.PluginTypes.AMD;
using ZalriRex.PluginTypes.EmailAnalyze;
using ZalriRex.Processing;
using ZalriRex.Processing.Models;
using ZalriRex.Reports;
using ZalriRex.Web;
using Microsoft.JScript;
using Newtonsoft.Json;

namespace ZalriRex.Admin {
	public partial class AdminAccess {
		#region Private Methods

		/// <summary>
		/// Creates every manager with the same four leading arguments (configuration purpose,
		/// connectionString, loadInterpreter) and the same trailing 600, varying only the entity
		/// type. Because connectionString and loadInterpreter are read here, they must be set
		/// before this runs. Retrieve managers come from CreateRetrieveManager on their own
		/// DataManager, and many of them get a State-not-equal-0 filter at creation, so every later
		/// Execute on them applies that filter. Calling this method again replaces each field with
		/// a new instance.
		/// </summary>
		private void InitializeDataManagers() {
			// These thirteen static lookup managers get no retrieve manager in this method, so
			// none of the loaders below reads from them.
			staticFrequencyManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(StaticFrequency), 600);
			staticAppointmentRuleManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(StaticAppointmentRule), 600);
			staticNumberingCallTypeManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(StaticNumberingCallType), 600);
			staticOverflowActionManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(StaticOverflowAction), 600);
			staticOutboundClosingActionManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(StaticOutboundClosingAction), 600);
			staticOverflowConditionManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(StaticOverflowCondition), 600);
			staticQualificationActionManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(StaticQualificationAction), 600);
			staticMediaTypesManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(StaticMediaTypes), 600);
			staticDialDisconnectionsManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(StaticDialDisconnections), 600);
			staticOutboundModesManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(StaticOutboundModes), 600);
			staticOutboundAbandonRateModesManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(StaticOutboundAbandonRateModes), 600);
			staticLanguageManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(StaticLanguage), 600);
			staticContactStatesManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(StaticContactStates), 600);
			// The queue retrieve manager feeds LoadQueues. It has no State filter, so queues are
			// returned whatever their State value.
			queueManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(Queue), 600);
			queueRetrieveManager = queueManager.CreateRetrieveManager();
			// Campaigns get both a retrieve manager, which LoadCampaigns uses, and the only add
			// manager created in this method.
			campaignManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(Campaign), 600);
			campaignRetrieveManager = campaignManager.CreateRetrieveManager();
			campaignAddManager = campaignManager.CreateAddManager();
			pauseManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(Pause), 600);
			pauseRetrieveManager = pauseManager.CreateRetrieveManager();
			settingManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(Setting), 600);
			settingRetrieveManager = settingManager.CreateRetrieveManager();
			// With this filter, LoadSettings receives only settings whose State differs from 0.
			// For example, rows with State 0, 1 and 2 yield two cached settings, those with 1 and
			// 2.
			int column7 = settingRetrieveManager.AddFilter("State", 0, SelectionOperation.NotEqual);
			carrierManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(Carrier), 600);
			carrierRetrieveManager = carrierManager.CreateRetrieveManager();
			// Carriers get the same State-not-equal-0 filter, so LoadCarriers leaves out rows
			// whose State is 0.
			carrierRetrieveManager.AddFilter("State", 0, SelectionOperation.NotEqual);
			numberingPlanEntryManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(NumberingPlanEntry), 600);
			numberingPlanEntryRetrieveManager = numberingPlanEntryManager.CreateRetrieveManager();
			int column8 = numberingPlanEntryRetrieveManager.AddFilter("State", 0, SelectionOperation.NotEqual);
			resourceCarrierManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(ResourceCarrier), 600);
			resourceCarrierRetrieveManager = resourceCarrierManager.CreateRetrieveManager();
			resourceCarrierRetrieveManager.AddFilter("State", 0, SelectionOperation.NotEqual);
			numberFormatManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(NumberFormat), 600);
			numberFormatRetrieveManager = numberFormatManager.CreateRetrieveManager();
			int column9 = numberFormatRetrieveManager.AddFilter("State", 0, SelectionOperation.NotEqual);
			viewRestrictionManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(ViewRestriction), 600);
			// View restrictions have no State filter, so LoadViewRestrictions caches every row the
			// retrieve manager returns.
			viewRestrictionRetrieveManager = viewRestrictionManager.CreateRetrieveManager();
			callbackRuleManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(CallbackRule), 600);
			callbackRuleRetrieveManager = callbackRuleManager.CreateRetrieveManager();
			callbackRuleRetrieveManager.AddFilter("State", 0, SelectionOperation.NotEqual);
			addressBookManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(AddressBook), 600);
			addressBookRetrieveManager = addressBookManager.CreateRetrieveManager();
			int column10 = addressBookRetrieveManager.AddFilter("State", 0, SelectionOperation.NotEqual);
			callbackRuleActionManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(CallbackRuleAction), 600);
			callbackRuleActionRetrieveManager = callbackRuleActionManager.CreateRetrieveManager();
			int column11 = callbackRuleActionRetrieveManager.AddFilter("State", 0, SelectionOperation.NotEqual);
			addressBookEntryManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(AddressBookEntry), 600);
			addressBookEntryRetrieveManager = addressBookEntryManager.CreateRetrieveManager();
			int column12 = addressBookEntryRetrieveManager.AddFilter("State", 0, SelectionOperation.NotEqual);
			importModelManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(ImportModel), 600);
			// Import models and their steps are retrieved without a State filter, unlike address
			// books and callback rule actions around them.
			importModelRetrieveManager = importModelManager.CreateRetrieveManager();
			importModelStepManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(ImportModelStep), 600);
			importModelStepRetrieveManager = importModelStepManager.CreateRetrieveManager();
			attachmentManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(Attachment), 600);
			attachmentRetrieveManager = attachmentManager.CreateRetrieveManager();
			attachmentRetrieveManager.AddFilter("State", 0, SelectionOperation.NotEqual);
			predefinedTextManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(PredefinedText), 600);
			predefinedTextRetrieveManager = predefinedTextManager.CreateRetrieveManager();
			int column13 = predefinedTextRetrieveManager.AddFilter("State", 0, SelectionOperation.NotEqual);
			qualificationManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(Qualification), 600);
			qualificationRetrieveManager = qualificationManager.CreateRetrieveManager();
			phoneManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(Phone), 600);
			phoneRetrieveManager = phoneManager.CreateRetrieveManager();
			int column14 = phoneRetrieveManager.AddFilter("State", 0, SelectionOperation.NotEqual);
			// The agent profile manager gets no retrieve manager in this method, so no loader here
			// reads agent profiles.
			agentProfileManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(AgentProfile), 600);
			numberingRuleManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(NumberingRule), 600);
			numberingRuleRetrieveManager = numberingRuleManager.CreateRetrieveManager();
			int column15 = numberingRuleRetrieveManager.AddFilter("State", 0, SelectionOperation.NotEqual);
			planningManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(Planning), 600);
			planningRetrieveManager = planningManager.CreateRetrieveManager();
			int column16 = planningRetrieveManager.AddFilter("State", 0, SelectionOperation.NotEqual);
			closedActionManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(ClosedAction), 600);
			closedActionRetrieveManager = closedActionManager.CreateRetrieveManager();
			int column17 = closedActionRetrieveManager.AddFilter("State", 0, SelectionOperation.NotEqual);
			appointmentsAreaManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(AppointmentsArea), 600);
			appointmentsAreaRetrieveManager = appointmentsAreaManager.CreateRetrieveManager();
			int column18 = appointmentsAreaRetrieveManager.AddFilter("State", 0, SelectionOperation.NotEqual);
			appointmentsContextManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(AppointmentsContext), 600);
			appointmentsContextRetrieveManager = appointmentsContextManager.CreateRetrieveManager();
			int column19 = appointmentsContextRetrieveManager.AddFilter("State", 0, SelectionOperation.NotEqual);
			appointmentsMemberManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(AppointmentsMember), 600);
			appointmentsMemberRetrieveManager = appointmentsMemberManager.CreateRetrieveManager();
			int column20 = appointmentsMemberRetrieveManager.AddFilter("State", 0, SelectionOperation.NotEqual);
			appointmentsRelationManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(AppointmentsRelation), 600);
			appointmentsRelationRetrieveManager = appointmentsRelationManager.CreateRetrieveManager();
			appointmentsRelationRetrieveManager.AddFilter("State", 0, SelectionOperation.NotEqual);
			appointmentsSkillManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(AppointmentsSkill), 600);
			appointmentsSkillRetrieveManager = appointmentsSkillManager.CreateRetrieveManager();
			appointmentsMemberSkillManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(AppointmentsMemberSkill), 600);
			appointmentsMemberSkillRetrieveManager = appointmentsMemberSkillManager.CreateRetrieveManager();
			appointmentsLanguageManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(AppointmentsLanguage), 600);
			appointmentsLanguageRetrieveManager = appointmentsLanguageManager.CreateRetrieveManager();
			int column21 = appointmentsLanguageRetrieveManager.AddFilter("State", 0, SelectionOperation.NotEqual);
			appointmentsMemberLanguageManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(AppointmentsMemberLanguage), 600);
			appointmentsMemberLanguageRetrieveManager = appointmentsMemberLanguageManager.CreateRetrieveManager();
			planningTimeSpanManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(PlanningTimeSpan), 600);
			planningTimeSpanRetrieveManager = planningTimeSpanManager.CreateRetrieveManager();
			int column22 = planningTimeSpanRetrieveManager.AddFilter("State", 0, SelectionOperation.NotEqual);
			specialDayManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(SpecialDay), 600);
			specialDayRetrieveManager = specialDayManager.CreateRetrieveManager();
			specialDayRetrieveManager.AddFilter("State", 0, SelectionOperation.NotEqual);
			reportSettingsManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(ReportSettings), 600);
			reportSettingsRetrieveManager = reportSettingsManager.CreateRetrieveManager();
			translationManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(Translation), 600);
			translationRetrieveManager = translationManager.CreateRetrieveManager();
			resourceManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(Resource), 600);
			resourceRetrieveManager = resourceManager.CreateRetrieveManager();
			resourceRetrieveManager.AddFilter("State", 0, SelectionOperation.NotEqual);
			locationManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(Location), 600);
			locationRetrieveManager = locationManager.CreateRetrieveManager();
			int column23 = locationRetrieveManager.AddFilter("State", 0, SelectionOperation.NotEqual);
			locationCostManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(LocationCost), 600);
			locationCostRetrieveManager = locationCostManager.CreateRetrieveManager();
			int column24 = locationCostRetrieveManager.AddFilter("State", 0, SelectionOperation.NotEqual);
			topicManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(Topic), 600);
			topicRetrieveManager = topicManager.CreateRetrieveManager();
			teamManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(Team), 600);
			teamRetrieveManager = teamManager.CreateRetrieveManager();
			int column25 = teamRetrieveManager.AddFilter("State", 0, SelectionOperation.NotEqual);
			roleManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(Role), 600);
			roleRetrieveManager = roleManager.CreateRetrieveManager();
			int column26 = roleRetrieveManager.AddFilter("State", 0, SelectionOperation.NotEqual);
			securityContextManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(SecurityContext), 600);
			securityContextRetrieveManager = securityContextManager.CreateRetrieveManager();
			int column27 = securityContextRetrieveManager.AddFilter("State", 0, SelectionOperation.NotEqual);
			roleMemberManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(RoleMember), 600);
			roleMemberRetrieveManager = roleMemberManager.CreateRetrieveManager();
			int column28 = roleMemberRetrieveManager.AddFilter("State", 0, SelectionOperation.NotEqual);
			objectSecurityManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(ObjectSecurity), 600);
			objectSecurityRetrieveManager = objectSecurityManager.CreateRetrieveManager();
			int column29 = objectSecurityRetrieveManager.AddFilter("State", 0, SelectionOperation.NotEqual);
			rightManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(Right), 600);
			rightRetrieveManager = rightManager.CreateRetrieveManager();
			int column30 = rightRetrieveManager.AddFilter("State", 0, SelectionOperation.NotEqual);
			// Report and recording filter managers are created without retrieve managers in this
			// method.
			reportsFilterManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(ReportsFilter), 600);
			recordingFilterManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(RecordingFilter), 600);
			skillManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(Skill), 600);
			skillRetrieveManager = skillManager.CreateRetrieveManager();
			int column31 = skillRetrieveManager.AddFilter("State", 0, SelectionOperation.NotEqual);
			languageManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(Language), 600);
			languageRetrieveManager = languageManager.CreateRetrieveManager();
			int column32 = languageRetrieveManager.AddFilter("State", 0, SelectionOperation.NotEqual);
			promptManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(Prompt), 600);
			promptRetrieveManager = promptManager.CreateRetrieveManager();
			int column33 = promptRetrieveManager.AddFilter("State", 0, SelectionOperation.NotEqual);
			promptLinkManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(PromptLink), 600);
			languageManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(Language), 600);
			teamCrossPointManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(TeamCrossPoint), 600);
			teamCrossPointRetrieveManager = teamCrossPointManager.CreateRetrieveManager();
			int column34 = teamCrossPointRetrieveManager.AddFilter("State", 0, SelectionOperation.NotEqual);
			agentTeamManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(AgentTeam), 600);
			agentTeamRetrieveManager = agentTeamManager.CreateRetrieveManager();
			int column35 = agentTeamRetrieveManager.AddFilter("State", 0, SelectionOperation.NotEqual);
			agentSkillManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(AgentSkill), 600);
			agentSkillRetrieveManager = agentSkillManager.CreateRetrieveManager();
			int column36 = agentSkillRetrieveManager.AddFilter("State", 0, SelectionOperation.NotEqual);
			activityQualificationExclusionManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(ActivityQualificationExclusion), 600);
			activityQualificationExclusionRetrieveManager = activityQualificationExclusionManager.CreateRetrieveManager();
			int column37 = activityQualificationExclusionRetrieveManager.AddFilter("State", 0, SelectionOperation.NotEqual);
			agentLanguageManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(AgentLanguage), 600);
			agentLanguageRetrieveManager = agentLanguageManager.CreateRetrieveManager();
			agentLanguageRetrieveManager.AddFilter("State", 0, SelectionOperation.NotEqual);
			activitySkillManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(ActivitySkill), 600);
			activitySkillRetrieveManager = activitySkillManager.CreateRetrieveManager();
			int column38 = activitySkillRetrieveManager.AddFilter("State", 0, SelectionOperation.NotEqual);
			activityLanguageManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(ActivityLanguage), 600);
			activityLanguageRetrieveManager = activityLanguageManager.CreateRetrieveManager();
			int column39 = activityLanguageRetrieveManager.AddFilter("State", 0, SelectionOperation.NotEqual);
			activityQueueManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(ActivityQueue), 600);
			activityQueueRetrieveManager = activityQueueManager.CreateRetrieveManager();
			// The agent retrieve manager has no State filter, and neither do the activity retrieve
			// managers below.
			agentManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(Agent), 600);
			agentRetrieveManager = agentManager.CreateRetrieveManager();
			preprocessorManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(Preprocessor), 600);
			preprocessorRetrieveManager = preprocessorManager.CreateRetrieveManager();
			int column40 = preprocessorRetrieveManager.AddFilter("State", 0, SelectionOperation.NotEqual);
			pluginManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(Plugin), 600);
			pluginRetrieveManager = pluginManager.CreateRetrieveManager();
			int column41 = pluginRetrieveManager.AddFilter("State", 0, SelectionOperation.NotEqual);
			// Only dynamic parameter links get a retrieve manager, which LoadDynamicParameterLinks
			// uses. The definition, list and list-item managers after it are plain managers.
			dynamicParameterLinkManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(DynamicParameterLink), 600);
			dynamicParameterLinkRetrieveManager = dynamicParameterLinkManager.CreateRetrieveManager();
			dynamicParameterDefinitionManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(DynamicParameterDefinition), 600);
			dynamicParameterListManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(DynamicParameterList), 600);
			dynamicParameterListItemManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(DynamicParameterListItem), 600);
			activityManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(Activity), 600);
			activityRetrieveManager = activityManager.CreateRetrieveManager();
			inboundActivityManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(InboundActivity), 600);
			inboundActivityRetrieveManager = inboundActivityManager.CreateRetrieveManager();
			outboundActivityManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(OutboundActivity), 600);
			outboundActivityRetrieveManager = outboundActivityManager.CreateRetrieveManager();
			amdSettingsManager = new DataManager(DatabasePurpose.Configuration, connectionString, loadInterpreter, typeof(AmdSettings), 600);
			amdSettingsRetrieveManager = amdSettingsManager.CreateRetrieveManager();
			// AMD settings are filtered like most entities here, so their retrieval excludes rows
			// with State 0.
			int column42 = amdSettingsRetrieveManager.AddFilter("State", 0, SelectionOperation.NotEqual);
		}

		/// <summary>
		/// Runs the campaign query and replaces the campaigns cache. If Execute returns three
		/// objects, campaigns becomes a new Campaign[3] holding them in the same order. A null
		/// result gives an empty array, so code that iterates campaigns needs no null check.
		/// </summary>
		private bool LoadCampaigns() {
			object[] array = campaignRetrieveManager.Execute();
			// The error flag is checked before the result is used, so a failed query never
			// replaces the cached campaigns; the previous array stays in place and false tells the
			// caller the load failed.
			if (campaignRetrieveManager.ErrorHasOccured) {
				Monitoring.Log($"Aborting update process due to error occured when loading Campaigns", "AdminAccess");
				return false;
			}
			if (array != null) {
				campaigns = new Campaign[array.Length];
				// Array.Copy casts each object to Campaign while copying and throws
				// InvalidCastException if any element is not a Campaign, so such a failure
				// propagates instead of returning false.
				Array.Copy(array, campaigns, campaigns.Length);
			}
			else {
				// An empty array rather than null keeps campaigns safe to read for Length and
				// foreach after a query that returned nothing.
				campaigns = new Campaign[0];
			}
			return true;
		}

		/// <summary>
		/// Loads queues the same way as campaigns, then refreshes only the queues whose
		/// ProfitEvaluatorActive flag is set. On error the old queues array is kept and no Refresh
		/// call happens.
		/// </summary>
		private bool LoadQueues() {
			object[] array = queueRetrieveManager.Execute();
			if (queueRetrieveManager.ErrorHasOccured) {
				Monitoring.Log($"Aborting update process due to error occured when loading Queues", "AdminAccess");
				return false;
			}
			if (array != null) {
				queues = new Queue[array.Length];
				Array.Copy(array, queues, queues.Length);
				// The refresh runs after the copy, so it acts on the objects now cached in queues.
				// For example, four queues with two evaluators active give two Refresh calls. An
				// exception from Refresh is not caught here and leaves this method without
				// returning a value.
				for (int i = 0; i < queues.Length; i++) {
					if (queues[i].ProfitEvaluatorActive) {
						queues[i].Refresh();
					}
				}
			}
			else {
				// When the query returns null, no queue is refreshed and the cache becomes an
				// empty array.
				queues = new Queue[0];
			}
			return true;
		}

		/// <summary>
		/// Replaces the pauses cache with the pause query result. The pause retrieve manager has no
		/// State filter, so every returned pause is cached; on error the old array remains and
		/// false is returned.
		/// </summary>
		private bool LoadPauses() {
			object[] array = pauseRetrieveManager.Execute();
			if (pauseRetrieveManager.ErrorHasOccured) {
				Monitoring.Log($"Aborting update process due to error occured when loading Pauses", "AdminAccess");
				return false;
			}
			if (array != null) {
				pauses = new Pause[array.Length];
				Array.Copy(array, pauses, pauses.Length);
			}
			else {
				pauses = new Pause[0];
			}
			return true;
		}

		/// <summary>
		/// Caches the dynamic parameter links. This is the only dynamic-parameter entity loaded
		/// here. Without a State filter, a null result becomes an empty array and an error keeps
		/// the previous links.
		/// </summary>
		private bool LoadDynamicParameterLinks() {
			object[] array = dynamicParameterLinkRetrieveManager.Execute();
			if (dynamicParameterLinkRetrieveManager.ErrorHasOccured) {
				Monitoring.Log($"Aborting update process due to error occured when loading DynamicParametersLinks", "AdminAccess");
				return false;
			}
			if (array != null) {
				dynamicParameterLinks = new DynamicParameterLink[array.Length];
				Array.Copy(array, dynamicParameterLinks, dynamicParameterLinks.Length);
			}
			else {
				dynamicParameterLinks = new DynamicParameterLink[0];
			}
			return true;
		}

		/// <summary>
		/// Caches settings whose State is not 0, per the filter set up in InitializeDataManagers.
		/// Two matching rows give a Setting[2]; no rows returned as null give Setting[0]; an error
		/// returns false and keeps the old settings.
		/// </summary>
		private bool LoadSettings() {
			object[] array = settingRetrieveManager.Execute();
			if (settingRetrieveManager.ErrorHasOccured) {
				Monitoring.Log($"Aborting update process due to error occured when loading Settings", "AdminAccess");
				return false;
			}
			if (array != null) {
				settings = new Setting[array.Length];
				Array.Copy(array, settings, settings.Length);
			}
			else {
				settings = new Setting[0];
			}
			return true;
		}

		/// <summary>
		/// Replaces carriers with the filtered carrier rows, those with State not 0. As with the
		/// other loaders, the old array survives a failed query, and a null result yields an empty
		/// array rather than null.
		/// </summary>
		private bool LoadCarriers() {
			object[] array = carrierRetrieveManager.Execute();
			if (carrierRetrieveManager.ErrorHasOccured) {
				Monitoring.Log($"Aborting update process due to error occured when loading Carriers", "AdminAccess");
				return false;
			}
			if (array != null) {
				carriers = new Carrier[array.Length];
				Array.Copy(array, carriers, carriers.Length);
			}
			else {
				carriers = new Carrier[0];
			}
			return true;
		}

		/// <summary>
		/// Caches numbering plan entries whose State is not 0. The retrieve manager's error flag
		/// decides between returning false with the old entries kept and replacing them with a
		/// fresh typed copy.
		/// </summary>
		private bool LoadNumberingPlanEntries() {
			object[] array = numberingPlanEntryRetrieveManager.Execute();
			if (numberingPlanEntryRetrieveManager.ErrorHasOccured) {
				Monitoring.Log($"Aborting update process due to error occured when loading Numbering plan entries", "AdminAccess");
				return false;
			}
			if (array != null) {
				numberingPlanEntries = new NumberingPlanEntry[array.Length];
				Array.Copy(array, numberingPlanEntries, numberingPlanEntries.Length);
			}
			else {
				numberingPlanEntries = new NumberingPlanEntry[0];
			}
			return true;
		}

		/// <summary>
		/// Caches the resource-carrier rows, filtered to State not 0. The log text calls them
		/// resource carrier links. A null query result yields ResourceCarrier[0].
		/// </summary>
		private bool LoadResourceCarriers() {
			object[] array = resourceCarrierRetrieveManager.Execute();
			if (resourceCarrierRetrieveManager.ErrorHasOccured) {
				Monitoring.Log($"Aborting update process due to error occured when loading resources carrier links", "AdminAccess");
				return false;
			}
			if (array != null) {
				resourceCarriers = new ResourceCarrier[array.Length];
				Array.Copy(array, resourceCarriers, resourceCarriers.Length);
			}
			else {
				resourceCarriers = new ResourceCarrier[0];
			}
			return true;
		}

		/// <summary>
		/// Replaces numberFormats with the filtered number-format rows. Each element must be a
		/// NumberFormat or Array.Copy throws; an error flag instead returns false and keeps the old
		/// array.
		/// </summary>
		private bool LoadNumberFormats() {
			object[] array = numberFormatRetrieveManager.Execute();
			if (numberFormatRetrieveManager.ErrorHasOccured) {
				Monitoring.Log($"Aborting update process due to error occured when loading number formats", "AdminAccess");
				return false;
			}
			if (array != null) {
				numberFormats = new NumberFormat[array.Length];
				Array.Copy(array, numberFormats, numberFormats.Length);
			}
			else {
				numberFormats = new NumberFormat[0];
			}
			return true;
		}

		/// <summary>
		/// Caches every view restriction the unfiltered retrieve manager returns, rows with State 0
		/// included. A null result gives an empty array; an error logs and keeps the previous
		/// array.
		/// </summary>
		private bool LoadViewRestrictions() {
			object[] array = viewRestrictionRetrieveManager.Execute();
			if (viewRestrictionRetrieveManager.ErrorHasOccured) {
				Monitoring.Log($"Aborting update process due to error occured when loading ViewRestrictions", "AdminAccess");
				return false;
			}
			if (array != null) {
				viewRestrictions = new ViewRestriction[array.Length];
				Array.Copy(array, viewRestrictions, viewRestrictions.Length);
			}
			else {
				viewRestrictions = new ViewRestriction[0];
			}
			return true;
		}

		/// <summary>
		/// Replaces callbackRules with the rules whose State is not 0. The callback rule actions
		/// are loaded separately by LoadCallbackRuleActions; this method does not link the two.
		/// </summary>
		private bool LoadCallbackRules() {
			object[] array = callbackRuleRetrieveManager.Execute();
			if (callbackRuleRetrieveManager.ErrorHasOccured) {
				Monitoring.Log($"Aborting update process due to error occured when loading CallbackRules", "AdminAccess");
				return false;
			}
			if (array != null) {
				callbackRules = new CallbackRule[array.Length];
				Array.Copy(array, callbackRules, callbackRules.Length);
			}
			else {
				callbackRules = new CallbackRule[0];
			}
			return true;
		}

		/// <summary>
		/// Caches address books whose State is not 0. Entries are loaded on their own by
		/// LoadAddressBookEntries, so the two arrays are filled independently and may come from
		/// different query runs.
		/// </summary>
		private bool LoadAddressBooks() {
			object[] array = addressBookRetrieveManager.Execute();
			if (addressBookRetrieveManager.ErrorHasOccured) {
				Monitoring.Log($"Aborting update process due to error occured when loading AddressBooks", "AdminAccess");
				return false;
			}
			if (array != null) {
				addressBooks = new AddressBook[array.Length];
				Array.Copy(array, addressBooks, addressBooks.Length);
			}
			else {
				addressBooks = new AddressBook[0];
			}
			return true;
		}

		/// <summary>
		/// Replaces callbackRuleActions with the filtered action rows. On error it returns false
		/// before touching the field, so the previous actions remain available.
		/// </summary>
		private bool LoadCallbackRuleActions() {
			object[] array = callbackRuleActionRetrieveManager.Execute();
			if (callbackRuleActionRetrieveManager.ErrorHasOccured) {
				Monitoring.Log($"Aborting update process due to error occured when loading CallbackRuleActions", "AdminAccess");
				return false;
			}
			if (array != null) {
				callbackRuleActions = new CallbackRuleAction[array.Length];
				Array.Copy(array, callbackRuleActions, callbackRuleActions.Length);
			}
			else {
				callbackRuleActions = new CallbackRuleAction[0];
			}
			return true;
		}

		/// <summary>
		/// Caches address book entries whose State is not 0. Five returned objects give an
		/// AddressBookEntry[5] in the order the query returned them; null gives an empty array.
		/// </summary>
		private bool LoadAddressBookEntries() {
			object[] array = addressBookEntryRetrieveManager.Execute();
			if (addressBookEntryRetrieveManager.ErrorHasOccured) {
				Monitoring.Log($"Aborting update process due to error occured when loading AddressBookEntries", "AdminAccess");
				return false;
			}
			if (array != null) {
				addressBookEntries = new AddressBookEntry[array.Length];
				Array.Copy(array, addressBookEntries, addressBookEntries.Length);
			}
			else {
				addressBookEntries = new AddressBookEntry[0];
			}
			return true;
		}

		/// <summary>
		/// Caches all import models, since their retrieve manager has no State filter. The steps
		/// are kept apart in importModelSteps, which LoadImportModelSteps fills.
		/// </summary>
		private bool LoadImportModels() {
			object[] array = importModelRetrieveManager.Execute();
			if (importModelRetrieveManager.ErrorHasOccured) {
				Monitoring.Log($"Aborting update process due to error occured when loading ImportModels", "AdminAccess");
				return false;
			}
			if (array != null) {
				importModels = new ImportModel[array.Length];
				Array.Copy(array, importModels, importModels.Length);
			}
			else {
				importModels = new ImportModel[0];
			}
			return true;
		}

		/// <summary>
		/// Replaces importModelSteps with every step the unfiltered query returns. A failed query
		/// logs, returns false and leaves the previous steps in place.
		/// </summary>
		private bool LoadImportModelSteps() {
			object[] array = importModelStepRetrieveManager.Execute();
			if (importModelStepRetrieveManager.ErrorHasOccured) {
				Monitoring.Log($"Aborting update process due to error occured when loading ImportModelSteps", "AdminAccess");
				return false;
			}
			if (array != null) {
				importModelSteps = new ImportModelStep[array.Length];
				Array.Copy(array, importModelSteps, importModelSteps.Length);
			}
			else {
				importModelSteps = new ImportModelStep[0];
			}
			return true;
		}

		/// <summary>
		/// Caches attachments whose State is not 0. Array.Copy requires each returned object to be
		/// an Attachment; a null result gives Attachment[0].
		/// </summary>
		private bool LoadAttachments() {
			object[] array = attachmentRetrieveManager.Execute();
			if (attachmentRetrieveManager.ErrorHasOccured) {
				Monitoring.Log($"Aborting update process due to error occured when loading Attachments", "AdminAccess");
				return false;
			}
			if (array != null) {
				attachments = new Attachment[array.Length];
				Array.Copy(array, attachments, attachments.Length);
			}
			else {
				attachments = new Attachment[0];
			}
			return true;
		}

		/// <summary>
		/// Replaces predefinedTexts with the filtered rows, those with State not 0. Like the other
		/// loaders, it returns true after storing either the typed copy or an empty array, and
		/// false only when the retrieve manager reports an error.
		/// </summary>
		private bool LoadPredefinedTexts() {
			object[] array = predefinedTextRetrieveManager.Execute();
			if (predefinedTextRetrieveManager.ErrorHasOccured) {
				Monitoring.Log($"Aborting update process due to error occured when loading PredefinedTexts", "AdminAccess");
				return false;
			}
			if (array != null) {
				predefinedTexts = new PredefinedText[array.Length];
				Array.Copy(array, predefinedTexts, predefinedTexts.Length);
			}
			else {
				predefinedTexts = new PredefinedText[0];
			}
			return true;
		}

		#endregion
	}
}
