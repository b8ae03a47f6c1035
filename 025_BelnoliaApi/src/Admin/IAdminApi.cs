/*
 * Declares the contract for an administration client: each region groups the members that read or
 * change one kind of configuration entity, or a link between two entities, on behalf of the user
 * named by authenticatedUser. Most read members take an allowOutdated flag that defaults to false,
 * and most list readers also return an ETag string through an out parameter. Entity writes take a
 * transactionId string, and the Transaction region has members to create, list, commit and roll
 * back transactions by id. Update, replace and delete members also take a Func predicate over the
 * entity type. The CampaignData region differs: its bulk operations take filter or settings
 * objects and no transactionId.
 */
using Belnolia.Api.Admin.Models;
using System;
using System.Collections.Generic;
using System.Data;

namespace Belnolia.Api.Admin
{
    /// <summary>
    /// Default values on the optional parameters below come from the static type used at the call
    /// site. A call made through IAdminApi always gets the defaults declared here, such as
    /// allowOutdated = false, even if an implementing class declares other defaults. Changing a
    /// default therefore means editing this interface.
    /// </summary>
    public interface IAdminApi
    {
        #region DynamicParameterDefinition
        /// <summary>
        /// Looks a definition up by a single id. Unlike nearly every other member, it takes no
        /// authenticatedUser, so callers need no user name for it.
        /// </summary>
        DynamicParameterDefinition GetDynamicParameterDefinition(string id, bool allowOutdated = false);
        /// <summary>
        /// Second lookup path, which finds the definition by a parent id plus a short code instead
        /// of its own id. The optional allowOutdated flag is last, so a call with two strings and a
        /// bool binds to this overload, not the first.
        /// </summary>
        DynamicParameterDefinition GetDynamicParameterDefinition(string parentId, string shortCode, bool allowOutdated = false);
        #endregion

        #region General
        /// <summary>
        /// Configures the client instead of an entity. It takes an IApiUriBuilder, returns nothing,
        /// and has no user or transaction parameter.
        /// </summary>
        void SetUriBuilder(IApiUriBuilder uriBuilder);
        #endregion

        #region Transaction
        /// <summary>
        /// Lists transaction summaries for the given user. Unlike the entity list readers, it has
        /// no ETag out parameter and no allowOutdated flag.
        /// </summary>
        IEnumerable<TransactionSummary> GetTransactionsList(string authenticatedUser);
        /// <summary>
        /// Fetches one transaction by its id for the given user. The id parameter is spelled
        /// tranactionId, and callers that use named arguments must use that spelling.
        /// </summary>
        Transaction GetTransaction(string authenticatedUser, string tranactionId);
        /// <summary>
        /// Takes only the user and returns a Transaction. The entity write members further down
        /// expect a transactionId string, which a caller can obtain by creating a transaction here.
        /// </summary>
        Transaction CreateTransaction(string authenticatedUser);
        /// <summary>
        /// Rollback and commit both report their outcome only as a bool. Neither returns the
        /// Transaction object, so a caller that needs its state after the call must read it again
        /// with GetTransaction.
        /// </summary>
        bool RollbackTransaction(string authenticatedUser, string transactionId);
        bool CommitTransaction(string authenticatedUser, string transactionId);
        #endregion

        #region User
        /// <summary>
        /// Typical list reader: the out ETag must be supplied before the optional flag, for example
        /// GetUsersList(user, out var tag) or out _ to discard it. Passing true as a third argument
        /// sets allowOutdated, because the out slot cannot be skipped.
        /// </summary>
        IEnumerable<UserSummary> GetUsersList(string authenticatedUser, out string ETag, bool allowOutdated = false);
        User GetUser(string authenticatedUser, string userId, bool allowOutdated = false);
        /// <summary>
        /// Create takes only creation data and no userId and no validate predicate, so the caller
        /// does not choose the new id. Compare CreateOrReplaceUser, which takes an explicit id and
        /// a predicate.
        /// </summary>
        User CreateUser(string authenticatedUser, string transactionId, UserCreationData data);
        /// <summary>
        /// Update takes UserData, while the create members take UserCreationData, so partial-change
        /// and creation payloads are separate types. The validate predicate is typed over User, the
        /// existing entity.
        /// </summary>
        User UpdateUser(string authenticatedUser, string transactionId, string userId, UserData data, Func<User, bool> validate);
        /// <summary>
        /// Takes an explicit userId together with full creation data and a User predicate. This is
        /// the path for writing an entity under an id the caller chooses.
        /// </summary>
        User CreateOrReplaceUser(string authenticatedUser, string transactionId, string userId,
            UserCreationData data, Func<User, bool> validate);
        /// <summary>
        /// Top-level delete with a cascade flag and no default value, so every caller must decide
        /// it explicitly. The bool return is the only outcome reported.
        /// </summary>
        bool DeleteUser(string authenticatedUser, string transactionId, string userId, Func<User, bool> validate, bool cascade);
        #endregion

        #region Agent
        /// <summary>
        /// Agent members follow the same pattern as the User members: a list with ETag, a get by
        /// id, create without an id, update with AgentData, create-or-replace with an id, and
        /// delete with cascade.
        /// </summary>
        IEnumerable<AgentSummary> GetAgentsList(string authenticatedUser, out string ETag, bool allowOutdated = false);
        Agent GetAgent(string authenticatedUser, string agentId, bool allowOutdated = false);
        Agent CreateAgent(string authenticatedUser, string transactionId, AgentCreationData data);
        Agent UpdateAgent(string authenticatedUser, string transactionId, string agentId, AgentData data, Func<Agent, bool> validate);
        Agent CreateOrReplaceAgent(string authenticatedUser, string transactionId, string agentId, AgentCreationData data, Func<Agent, bool> validate);
        bool DeleteAgent(string authenticatedUser, string transactionId, string agentId, Func<Agent, bool> validate, bool cascade);
        #endregion

        #region Skill
        /// <summary>
        /// Skill members repeat the same pattern: a list with ETag, a get by id, create without an
        /// id, update, create-or-replace with an id, and delete with cascade.
        /// </summary>
        IEnumerable<SkillSummary> GetSkillsList(string authenticatedUser, out string ETag, bool allowOutdated = false);
        Skill GetSkill(string authenticatedUser, string skillId, bool allowOutdated = false);
        Skill CreateSkill(string authenticatedUser, string transactionId, SkillCreationData data);
        Skill UpdateSkill(string authenticatedUser, string transactionId, string skillId, SkillData data, Func<Skill, bool> validate);
        Skill CreateOrReplaceSkill(string authenticatedUser, string transactionId, string skillId, SkillCreationData data, Func<Skill, bool> validate);
        bool DeleteSkill(string authenticatedUser, string transactionId, string skillId, Func<Skill, bool> validate, bool cascade);
        #endregion

        #region AgentSkill
        /// <summary>
        /// Agent-to-skill links are addressed by the agent id first and the skill id second. The
        /// list is scoped to one agent, so it takes agentId before the out ETag.
        /// </summary>
        IEnumerable<AgentSkillSummary> GetAgentSkillsList(string authenticatedUser, string agentId, out string ETag, bool allowOutdated = false);
        AgentSkill GetAgentSkill(string authenticatedUser, string agentId, string skillId, bool allowOutdated = false);
        /// <summary>
        /// Link writes come in two forms that take the same AgentSkillData. There is CreateOrUpdate
        /// and CreateOrReplace, but no plain Create that omits the ids.
        /// </summary>
        AgentSkill CreateOrUpdateAgentSkill(string authenticatedUser, string transactionId, string agentId, string skillId, AgentSkillData data, Func<AgentSkill, bool> validate);
        AgentSkill CreateOrReplaceAgentSkill(string authenticatedUser, string transactionId, string agentId, string skillId, AgentSkillData data, Func<AgentSkill, bool> validate);
        /// <summary>
        /// Link delete has no cascade flag, unlike the entity deletes above. It is identified by
        /// the pair agentId and skillId.
        /// </summary>
        bool DeleteAgentSkill(string authenticatedUser, string transactionId, string agentId, string skillId, Func<AgentSkill, bool> validate);
        #endregion

        #region AgentSkill reverse
        /// <summary>
        /// Reverse view keyed by skill: the same two kinds of ids appear in the opposite order,
        /// with skillId first, and it uses its own SkillAgent types.
        /// </summary>
        IEnumerable<SkillAgentSummary> GetSkillAgentsList(string authenticatedUser, string skillId, out string ETag, bool allowOutdated = false);
        SkillAgent GetSkillAgent(string authenticatedUser, string skillId, string agentId, bool allowOutdated = false);
        SkillAgent CreateOrUpdateSkillAgent(string authenticatedUser, string transactionId, string skillId, string agentId, SkillAgentData data, Func<SkillAgent, bool> validate);
        SkillAgent CreateOrReplaceSkillAgent(string authenticatedUser, string transactionId, string skillId, string agentId, SkillAgentData data, Func<SkillAgent, bool> validate);
        /// <summary>
        /// Parameter order here is user, skillId, transactionId, agentId. In the forward
        /// DeleteAgentSkill, transactionId comes right after the user. Positional callers must
        /// follow each signature as declared, or use named arguments.
        /// </summary>
        bool DeleteSkillAgent(string authenticatedUser, string skillId, string transactionId, string agentId, Func<SkillAgent, bool> validate);
        #endregion

        #region Language
        /// <summary>
        /// Language members follow the entity pattern, with one difference in replace, noted on
        /// that line.
        /// </summary>
        IEnumerable<LanguageSummary> GetLanguagesList(string authenticatedUser, out string ETag, bool allowOutdated = false);
        Language GetLanguage(string authenticatedUser, string languageId, bool allowOutdated = false);
        Language CreateLanguage(string authenticatedUser, string transactionId, LanguageCreationData data);
        Language UpdateLanguage(string authenticatedUser, string transactionId, string languageId, LanguageData data, Func<Language, bool> validate);
        /// <summary>
        /// Replace takes LanguageReplacementData rather than LanguageCreationData. In this region,
        /// the payload for create-or-replace is a different type from the payload for create.
        /// </summary>
        Language CreateOrReplaceLanguage(string authenticatedUser, string transactionId, string languageId, LanguageReplacementData data, Func<Language, bool> validate);
        bool DeleteLanguage(string authenticatedUser, string transactionId, string languageId, Func<Language, bool> validate, bool cascade);
        #endregion

        #region Agent Languages
        /// <summary>
        /// Agent-language links mirror the agent-skill links: the agent id is first, the list is
        /// scoped to one agent, and there are CreateOrUpdate and CreateOrReplace writes plus a
        /// delete without cascade.
        /// </summary>
        IEnumerable<AgentLanguageSummary> GetAgentLanguagesList(string authenticatedUser, string agentId, out string ETag, bool allowOutdated = false);
        AgentLanguage GetAgentLanguage(string authenticatedUser, string agentId, string languageId, bool allowOutdated = false);
        AgentLanguage CreateOrUpdateAgentLanguage(string authenticatedUser, string transactionId, string agentId, string languageId, AgentLanguageData data, Func<AgentLanguage, bool> validate);
        AgentLanguage CreateOrReplaceAgentLanguage(string authenticatedUser, string transactionId, string agentId, string languageId, AgentLanguageData data, Func<AgentLanguage, bool> validate);
        bool DeleteAgentLanguage(string authenticatedUser, string transactionId, string agentId, string languageId, Func<AgentLanguage, bool> validate);
        #endregion

        #region Language Agents
        /// <summary>
        /// Reverse view of the agent-language links keyed by language id first, with its own
        /// LanguageAgent types.
        /// </summary>
        IEnumerable<LanguageAgentSummary> GetLanguageAgentsList(string authenticatedUser, string languageId, out string ETag, bool allowOutdated = false);
        LanguageAgent GetLanguageAgent(string authenticatedUser, string languageId, string agentId, bool allowOutdated = false);
        LanguageAgent CreateOrUpdateLanguageAgent(string authenticatedUser, string transactionId, string languageId, string agentId, LanguageAgentData data, Func<LanguageAgent, bool> validate);
        LanguageAgent CreateOrReplaceLanguageAgent(string authenticatedUser, string transactionId, string languageId, string agentId, LanguageAgentData data, Func<LanguageAgent, bool> validate);
        /// <summary>
        /// As in the other reverse deletes, transactionId comes after languageId, not right after
        /// the user.
        /// </summary>
        bool DeleteLanguageAgent(string authenticatedUser, string languageId, string transactionId, string agentId, Func<LanguageAgent, bool> validate);
        #endregion

        #region PauseGroup
        /// <summary>
        /// Pause groups are read-only through this interface. The list has no ETag out parameter,
        /// and the region has no create, update or delete members.
        /// </summary>
        IEnumerable<PauseGroupSummary> GetPauseGroupsList(string authenticatedUser, bool allowOutdated = false);
        PauseGroup GetPauseGroup(string authenticatedUser, string pauseGroupId, bool allowOutdated = false);
        /// <summary>
        /// Returns the members of one pause group as PauseSummary items. The type is written with
        /// its full namespace, and it resolves to the same Belnolia.Api.Admin.Models.PauseSummary
        /// that GetPausesList returns.
        /// </summary>
        IEnumerable<Belnolia.Api.Admin.Models.PauseSummary> GetPauseGroupMembers(string authenticatedUser, string pauseGroupId, bool allowOutdated = false);
        #endregion

        #region Pause
        /// <summary>
        /// Pause members follow the full entity pattern, unlike pause groups: a list with ETag,
        /// get, create, update, create-or-replace and delete with cascade.
        /// </summary>
        IEnumerable<PauseSummary> GetPausesList(string authenticatedUser, out string ETag, bool allowOutdated = false);
        Pause GetPause(string authenticatedUser, string pauseId, bool allowOutdated = false);
        Pause CreatePause(string authenticatedUser, string transactionId, PauseCreationData data);
        Pause UpdatePause(string authenticatedUser, string transactionId, string pauseId, PauseData data, Func<Pause, bool> validate);
        Pause CreateOrReplacePause(string authenticatedUser, string transactionId, string pauseId, PauseCreationData data, Func<Pause, bool> validate);
        bool DeletePause(string authenticatedUser, string transactionId, string pauseId, Func<Pause, bool> validate, bool cascade);
        #endregion

        #region Team
        /// <summary>
        /// Team members follow the entity pattern: a list with ETag, a get by id, create without an
        /// id, update, create-or-replace with an id, and delete with cascade.
        /// </summary>
        IEnumerable<TeamSummary> GetTeamsList(string authenticatedUser, out string ETag, bool allowOutdated = false);
        Team GetTeam(string authenticatedUser, string teamId, bool allowOutdated = false);
        Team CreateTeam(string authenticatedUser, string transactionId, TeamCreationData data);
        Team UpdateTeam(string authenticatedUser, string transactionId, string teamId, TeamData data, Func<Team, bool> validate);
        Team CreateOrReplaceTeam(string authenticatedUser, string transactionId, string teamId, TeamCreationData data, Func<Team, bool> validate);
        bool DeleteTeam(string authenticatedUser, string transactionId, string teamId, Func<Team, bool> validate, bool cascade);
        #endregion

        #region AgentTeam
        /// <summary>
        /// Agent-team links, keyed by agent id then team id. They offer CreateOrUpdate,
        /// CreateOrReplace and a delete without cascade, all sharing AgentTeamData.
        /// </summary>
        IEnumerable<AgentTeamSummary> GetAgentTeamsList(string authenticatedUser, string agentId, out string ETag, bool allowOutdated = false);
        AgentTeam GetAgentTeam(string authenticatedUser, string agentId, string teamId, bool allowOutdated = false);
        AgentTeam CreateOrUpdateAgentTeam(string authenticatedUser, string transactionId, string agentId, string teamId, AgentTeamData data, Func<AgentTeam, bool> validate);
        AgentTeam CreateOrReplaceAgentTeam(string authenticatedUser, string transactionId, string agentId, string teamId, AgentTeamData data, Func<AgentTeam, bool> validate);
        bool DeleteAgentTeam(string authenticatedUser, string transactionId, string agentId, string teamId, Func<AgentTeam, bool> validate);
        #endregion

        #region AgentTeam reverse
        /// <summary>
        /// Reverse view keyed by team first. In its delete, transactionId again follows teamId.
        /// </summary>
        IEnumerable<TeamAgentSummary> GetTeamAgentsList(string authenticatedUser, string teamId, out string ETag, bool allowOutdated = false);
        TeamAgent GetTeamAgent(string authenticatedUser, string teamId, string agentId, bool allowOutdated = false);
        TeamAgent CreateOrUpdateTeamAgent(string authenticatedUser, string transactionId, string teamId, string agentId, TeamAgentData data, Func<TeamAgent, bool> validate);
        TeamAgent CreateOrReplaceTeamAgent(string authenticatedUser, string transactionId, string teamId, string agentId, TeamAgentData data, Func<TeamAgent, bool> validate);
        bool DeleteTeamAgent(string authenticatedUser, string teamId, string transactionId, string agentId, Func<TeamAgent, bool> validate);
        #endregion

        #region Queue
        /// <summary>
        /// Queue members follow the entity pattern, including delete with a cascade flag.
        /// </summary>
        IEnumerable<QueueSummary> GetQueuesList(string authenticatedUser, out string ETag, bool allowOutdated = false);
        Queue GetQueue(string authenticatedUser, string queueId, bool allowOutdated = false);
        Queue CreateQueue(string authenticatedUser, string transactionId, QueueCreationData data);
        Queue UpdateQueue(string authenticatedUser, string transactionId, string queueId, QueueData data, Func<Queue, bool> validate);
        Queue CreateOrReplaceQueue(string authenticatedUser, string transactionId, string queueId, QueueCreationData data, Func<Queue, bool> validate);
        bool DeleteQueue(string authenticatedUser, string transactionId, string queueId, Func<Queue, bool> validate, bool cascade);
        #endregion

        #region QueueTeam
        /// <summary>
        /// Queue-team links differ from the agent link regions: there is an Update member and a
        /// CreateOrReplace that takes QueueTeamCreationData, but no CreateOrUpdate.
        /// </summary>
        IEnumerable<QueueTeamSummary> GetQueueTeamsList(string authenticatedUser, string queueId, out string ETag, bool allowOutdated = false);
        QueueTeam GetQueueTeam(string authenticatedUser, string queueId, string teamId, bool allowOutdated = false);
        /// <summary>
        /// Update takes QueueTeamData, while the replace below takes QueueTeamCreationData. So
        /// updating a link and fully writing it use different payload types.
        /// </summary>
        QueueTeam UpdateQueueTeam(string authenticatedUser, string transactionId, string queueId, string teamId, QueueTeamData data, Func<QueueTeam, bool> validate);
        QueueTeam CreateOrReplaceQueueTeam(string authenticatedUser, string transactionId, string queueId, string teamId, QueueTeamCreationData data, Func<QueueTeam, bool> validate);
        bool DeleteQueueTeam(string authenticatedUser, string transactionId, string queueId, string teamId, Func<QueueTeam, bool> validate);
        #endregion

        #region QueueTeam reverse
        /// <summary>
        /// Reverse queue-team view keyed by team id first, with the same Update and CreateOrReplace
        /// split and its own TeamQueue data types.
        /// </summary>
        IEnumerable<TeamQueueSummary> GetTeamQueuesList(string authenticatedUser, string teamId, out string ETag, bool allowOutdated = false);
        TeamQueue GetTeamQueue(string authenticatedUser, string teamId, string queueId, bool allowOutdated = false);
        TeamQueue UpdateTeamQueue(string authenticatedUser, string transactionId, string teamId, string queueId, TeamQueueData data, Func<TeamQueue, bool> validate);
        TeamQueue CreateOrReplaceTeamQueue(string authenticatedUser, string transactionId, string teamId, string queueId, TeamQueueCreationData data, Func<TeamQueue, bool> validate);
        /// <summary>
        /// transactionId follows teamId in this delete, matching the other reverse-link deletes.
        /// </summary>
        bool DeleteTeamQueue(string authenticatedUser, string teamId, string transactionId, string queueId, Func<TeamQueue, bool> validate);
        #endregion

        #region Campaign
        /// <summary>
        /// Campaign members follow the entity pattern. Fields, activities, prompts and data
        /// operations below are all addressed under a campaignId.
        /// </summary>
        IEnumerable<CampaignSummary> GetCampaignsList(string authenticatedUser, out string ETag, bool allowOutdated = false);
        Campaign GetCampaign(string authenticatedUser, string campaignId, bool allowOutdated = false);
        Campaign CreateCampaign(string authenticatedUser, string transactionId, CampaignCreationData data);
        Campaign UpdateCampaign(string authenticatedUser, string transactionId, string campaignId, CampaignData data, Func<Campaign, bool> validate);
        Campaign CreateOrReplaceCampaign(string authenticatedUser, string transactionId, string campaignId, CampaignCreationData data, Func<Campaign, bool> validate);
        bool DeleteCampaign(string authenticatedUser, string transactionId, string campaignId, Func<Campaign, bool> validate, bool cascade);
        #endregion

        #region CampaignField
        /// <summary>
        /// This campaign field list returns no ETag, unlike most other list readers in this
        /// interface.
        /// </summary>
        IEnumerable<CampaignFieldSummary> GetCampaignFieldsList(string authenticatedUser, string campaignId, bool allowOutdated = false);
        CampaignField GetCampaignField(string authenticatedUser, string campaignId, string fieldId, bool allowOutdated = false);
        CampaignField UpdateCampaignField(string authenticatedUser, string transactionId, string campaignId, string fieldId, CampaignFieldData data, Func<CampaignField, bool> validate);
        /// <summary>
        /// The only create that takes a validate predicate, and that predicate is typed over
        /// Campaign, the parent, not over CampaignField. The new field's id is not passed in, only
        /// the campaignId and the creation data.
        /// </summary>
        CampaignField CreateCampaignField(string authenticatedUser, string transactionId, string campaignId, CampaignFieldCreationData data, Func<Campaign, bool> validate);
        /// <summary>
        /// Field delete is keyed by campaignId and fieldId and has no cascade flag.
        /// </summary>
        bool DeleteCampaignField(string authenticatedUser, string transactionId, string campaignId, string fieldId, Func<CampaignField, bool> validate);
        #endregion

        #region Activity
        /// <summary>
        /// Two list readers share ActivitySummary: one is scoped to a campaign and the other is
        /// unscoped. Both return an ETag.
        /// </summary>
        IEnumerable<ActivitySummary> GetCampaignActivitiesList(string authenticatedUser, string campaignId, out string ETag, bool allowOutdated = false);
        IEnumerable<ActivitySummary> GetActivitiesList(string authenticatedUser, out string ETag, bool allowOutdated = false);
        /// <summary>
        /// Returns only a summary and needs just the activityId. The full inbound or outbound
        /// objects require the campaignId as well, through the regions below.
        /// </summary>
        ActivitySummary GetActivitySummary(string authenticatedUser, string activityId, bool allowOutdated = false);
        #endregion

        #region OutboundActivity
        /// <summary>
        /// Outbound activities are addressed by campaignId plus activityId, and their delete takes
        /// a cascade flag, like the top-level entities.
        /// </summary>
        OutboundActivity GetOutboundActivity(string authenticatedUser, string campaignId, string activityId, bool allowOutdated = false);
        OutboundActivity CreateOutboundActivity(string authenticatedUser, string transactionId, string campaignId, OutboundActivityCreationData data);
        OutboundActivity UpdateOutboundActivity(string authenticatedUser, string transactionId, string campaignId, string activityId, OutboundActivityData data, Func<OutboundActivity, bool> validate);
        OutboundActivity CreateOrReplaceOutboundActivity(string authenticatedUser, string transactionId, string campaignId,
            string activityId, OutboundActivityCreationData data, Func<OutboundActivity, bool> validate);
        bool DeleteOutboundActivity(string authenticatedUser, string transactionId, string campaignId, string activityId, Func<OutboundActivity, bool> validate, bool cascade);
        #endregion

        #region InboundActivity
        /// <summary>
        /// Inbound activities have the same shape as outbound ones, with their own InboundActivity
        /// data types.
        /// </summary>
        InboundActivity GetInboundActivity(string authenticatedUser, string campaignId, string activityId, bool allowOutdated = false);
        InboundActivity CreateInboundActivity(string authenticatedUser, string transactionId, string campaignId, InboundActivityCreationData data);
        InboundActivity UpdateInboundActivity(string authenticatedUser, string transactionId, string campaignId, string activityId, InboundActivityData data, Func<InboundActivity, bool> validate);
        InboundActivity CreateOrReplaceInboundActivity(string authenticatedUser, string transactionId, string campaignId,
            string activityId, InboundActivityCreationData data, Func<InboundActivity, bool> validate);
        bool DeleteInboundActivity(string authenticatedUser, string transactionId, string campaignId, string activityId, Func<InboundActivity, bool> validate, bool cascade);
        #endregion

        #region Location
        /// <summary>
        /// Location members follow the entity pattern. Transport costs and resource links below are
        /// scoped by locationId.
        /// </summary>
        IEnumerable<LocationSummary> GetLocationsList(string authenticatedUser, out string ETag, bool allowOutdated = false);
        Location GetLocation(string authenticatedUser, string locationId, bool allowOutdated = false);
        Location CreateLocation(string authenticatedUser, string transactionId, LocationCreationData data);
        /// <summary>
        /// The id parameter is named locatioId here. Callers that use named arguments must use that
        /// exact name.
        /// </summary>
        Location UpdateLocation(string authenticatedUser, string transactionId, string locatioId, LocationData data, Func<Location, bool> validate);
        Location CreateOrReplaceLocation(string authenticatedUser, string transactionId, string locationId, LocationCreationData data, Func<Location, bool> validate);
        bool DeleteLocation(string authenticatedUser, string transactionId, string locationId, Func<Location, bool> validate, bool cascade);
        #endregion

        #region TransportCost
        /// <summary>
        /// Transport costs are between a location and a related location. The list is scoped to one
        /// locationId and returns an ETag.
        /// </summary>
        IEnumerable<TransportCostSummary> GetTransportCostList(string authenticatedUser, string locationId, out string ETag, bool allowOutdated = false);
        TransportCost GetTransportCost(string authenticatedUser, string locationId, string relatedLocationId, bool allowOutdated = false);
        /// <summary>
        /// Update and Replace both take TransportCostData, and this region has no create or delete,
        /// so costs are only read or rewritten through the location pair.
        /// </summary>
        TransportCost UpdateTransportCost(string authenticatedUser, string transactionId, string locationId, string relatedLocationId, TransportCostData data, Func<TransportCost, bool> validate);
        TransportCost ReplaceTransportCost(string authenticatedUser, string transactionId, string locationId, string relatedLocationId, TransportCostData data, Func<TransportCost, bool> validate);
        #endregion

        #region Prompt
        /// <summary>
        /// Prompt members cover the entity pattern, plus voice content and child prompts addressed
        /// under a parent promptId.
        /// </summary>
        IEnumerable<PromptSummary> GetPromptsList(string authenticatedUser, out string ETag, bool allowOutdated = false);
        Prompt GetPrompt(string authenticatedUser, string promptId, bool allowOutdated = false);
        Prompt CreatePrompt(string authenticatedUser, string transactionId, PromptCreationData data);
        Prompt UpdatePrompt(string authenticatedUser, string transactionId, string promptId, PromptData data, Func<Prompt, bool> validate);
        Prompt CreateOrReplacePrompt(string authenticatedUser, string transactionId, string promptId, PromptCreationData data, Func<Prompt, bool> validate);
        bool DeletePrompt(string authenticatedUser, string transactionId, string promptId, Func<Prompt, bool> validate, bool cascade);
        /// <summary>
        /// Voice content is passed as a filePath string and the result is a bool, while the read
        /// below returns a string. The validate predicate is typed over Prompt.
        /// </summary>
        bool UpdatePromptVoiceContent(string authenticatedUser, string transactionId, string promptId, string filePath, Func<Prompt, bool> validate);
        string GetPromptVoiceContent(string authenticatedUser, string promptId);
        /// <summary>
        /// Child prompts reuse PromptSummary, Prompt, PromptData and PromptCreationData. Each child
        /// is addressed by the parent promptId plus a childId.
        /// </summary>
        IEnumerable<PromptSummary> GetPromptChildrenList(string authenticatedUser, string promptId, out string ETag, bool allowOutdated = false);
        Prompt GetPromptChild(string authenticatedUser, string promptId, string childId, bool allowOutdated = false);
        Prompt UpdatePromptChild(string authenticatedUser, string transactionId, string promptId, string childId, PromptData data, Func<Prompt, bool> validate);
        Prompt CreateOrReplacePromptChild(string authenticatedUser, string transactionId, string promptId, string childId, PromptCreationData data, Func<Prompt, bool> validate);
        /// <summary>
        /// Child delete has no cascade flag, unlike DeletePrompt for a top-level prompt.
        /// </summary>
        bool DeletePromptChild(string authenticatedUser, string transactionId, string promptId, string childId, Func<Prompt, bool> validate);
        bool UpdatePromptChildVoiceContent(string authenticatedUser, string transactionId, string promptId, string childId, string filePath, Func<Prompt, bool> validate);
        string GetPromptChildVoiceContent(string authenticatedUser, string promptId, string childId);
        #endregion

        #region Qualification
        IEnumerable<QualificationSummary> GetQualificationsList(string authenticatedUser, out string ETag, bool allowOutdated = false);
        /// <summary>
        /// includeChildren comes before allowOutdated, so GetQualification(user, id, true) sets
        /// includeChildren and leaves allowOutdated false. To set only allowOutdated, use a named
        /// argument.
        /// </summary>
        Qualification GetQualification(string authenticatedUser, string qualificationId, bool includeChildren = false, bool allowOutdated = false);
        Qualification CreateQualification(string authenticatedUser, string transactionId, QualificationCreationData data);
        Qualification UpdateQualification(string authenticatedUser, string transactionId, string qualificationId, QualificationData data, Func<Qualification, bool> validate);
        Qualification CreateOrReplaceQualification(string authenticatedUser, string transactionId, string qualificationId, QualificationCreationData data, Func<Qualification, bool> validate);
        bool DeleteQualification(string authenticatedUser, string transactionId, string qualificationId, Func<Qualification, bool> validate, bool cascade);

        /// <summary>
        /// Qualifications are attached to an inbound activity through campaignId plus activityId.
        /// The list returns QualificationSummary items with an ETag.
        /// </summary>
        IEnumerable<QualificationSummary> GetInboundActivityQualificationsList(string authenticatedUser, string campaignId, string activityId, out string ETag, bool allowOutdated = false);
        /// <summary>
        /// Enable returns the attached QualificationSummary and Disable returns a bool. Neither
        /// takes a validate predicate, and both name the qualification by id.
        /// </summary>
        QualificationSummary EnableInboundActivityQualification(string authenticatedUser, string transactionId, string campaignId, string activityId, string qualificationId);
        bool DisableInboundActivityQualification(string authenticatedUser, string transactionId, string campaignId, string activityId, string qualificationId);

        /// <summary>
        /// Outbound counterpart of the inbound qualification members, with the same campaignId and
        /// activityId addressing and the same enable and disable split.
        /// </summary>
        IEnumerable<QualificationSummary> GetOutboundActivityQualificationsList(string authenticatedUser, string campaignId, string activityId, out string ETag, bool allowOutdated = false);
        QualificationSummary EnableOutboundActivityQualification(string authenticatedUser, string transactionId, string campaignId, string activityId, string qualificationId);
        bool DisableOutboundActivityQualification(string authenticatedUser, string transactionId, string campaignId, string activityId, string qualificationId);
        #endregion

        #region Resource
        IEnumerable<ResourceSummary> GetResourcesList(string authenticatedUser, out string ETag, bool allowOutdated = false);
        /// <summary>
        /// Reads one resource. Its id parameter is named locationId, so named-argument callers must
        /// use that name, although the write members take resourceId.
        /// </summary>
        Resource GetResource(string authenticatedUser, string locationId, bool allowOutdated = false);
        Resource CreateResource(string authenticatedUser, string transactionId, ResourceCreationData data);
        Resource UpdateResource(string authenticatedUser, string transactionId, string resourceId, ResourceData data, Func<Resource, bool> validate);
        Resource CreateOrReplaceResource(string authenticatedUser, string transactionId, string resourceId, ResourceCreationData data, Func<Resource, bool> validate);
        bool DeleteResource(string authenticatedUser, string transactionId, string resourceId, Func<Resource, bool> validate, bool cascade);
        #endregion

        #region Carrier
        IEnumerable<CarrierSummary> GetCarriersList(string authenticatedUser, out string ETag, bool allowOutdated = false);
        /// <summary>
        /// Reads one carrier. As in GetResource, its id parameter is named locationId, while the
        /// writes take carrierId.
        /// </summary>
        Carrier GetCarrier(string authenticatedUser, string locationId, bool allowOutdated = false);
        Carrier CreateCarrier(string authenticatedUser, string transactionId, CarrierCreationData data);
        Carrier UpdateCarrier(string authenticatedUser, string transactionId, string carrierId, CarrierData data, Func<Carrier, bool> validate);
        Carrier CreateOrReplaceCarrier(string authenticatedUser, string transactionId, string carrierId, CarrierCreationData data, Func<Carrier, bool> validate);
        bool DeleteCarrier(string authenticatedUser, string transactionId, string carrierId, Func<Carrier, bool> validate, bool cascade);
        #endregion

        #region NumberingPlanEntry (in Carrier)
        /// <summary>
        /// Numbering plan entries are read-only and scoped by carrierId. The single-entry getter
        /// takes the entry id in a parameter named numberingPlanEntry.
        /// </summary>
        IEnumerable<NumberingPlanEntrySummary> GetCarrierNumberingPlanEntryList(string authenticatedUser, string carrierId, out string ETag, bool allowOutdated = false);
        NumberingPlanEntry GetCarrierNumberingPlanEntry(string authenticatedUser, string carrierId, string numberingPlanEntry, bool allowOutdated = false);
        #endregion

        #region Carrier Resources
        IEnumerable<CarrierResourceSummary> GetCarrierResourcesList(string authenticatedUser, string carrierId, out string ETag, bool allowOutdated = false);
        CarrierResource GetCarrierResource(string authenticatedUser, string carrierId, string resourceId, bool allowOutdated = false);
        /// <summary>
        /// Creating a carrier-resource link takes only the two ids and no data payload or validate
        /// predicate, and it returns the CarrierResource.
        /// </summary>
        CarrierResource CreateCarrierResource(string authenticatedUser, string transactionId, string carrierId, string resourceId);
        bool DeleteCarrierResource(string authenticatedUser, string transactionId, string carrierId, string resourceId, Func<CarrierResource, bool> validate);
        #endregion

        #region Reverse Carrier Resources
        /// <summary>
        /// Reverse view of the carrier-resource links keyed by resource id first. Its create and
        /// delete mirror the forward ones with the ids swapped.
        /// </summary>
        IEnumerable<ResourceCarrierSummary> GetResourceCarriersList(string authenticatedUser, string resourceId, out string ETag, bool allowOutdated = false);
        ResourceCarrier GetResourceCarrier(string authenticatedUser, string resourceId, string carrierId, bool allowOutdated = false);
        ResourceCarrier CreateResourceCarrier(string authenticatedUser, string transactionId, string resourceId, string carrierId);
        bool DeleteResourceCarrier(string authenticatedUser, string transactionId, string resourceId, string carrierId, Func<ResourceCarrier, bool> validate);
        #endregion

        #region Location Resources
        /// <summary>
        /// Location-resource links are created from two ids with no payload and deleted with a
        /// LocationResource predicate. There is no reverse region for them here.
        /// </summary>
        IEnumerable<LocationResourceSummary> GetLocationResourcesList(string authenticatedUser, string locationId, out string ETag, bool allowOutdated = false);
        LocationResource GetLocationResource(string authenticatedUser, string locationId, string resourceId, bool allowOutdated = false);
        LocationResource CreateLocationResource(string authenticatedUser, string transactionId, string locationId, string resourceId);
        bool DeleteLocationResource(string authenticatedUser, string transactionId, string locationId, string resourceId, Func<LocationResource, bool> validate);
        #endregion
        
        #region AnsweringMachineDetector
        /// <summary>
        /// Answering machine detector members follow the full entity pattern.
        /// </summary>
        IEnumerable<AnsweringMachineDetectorSummary> GetAnsweringMachineDetectorsList(string authenticatedUser, out string ETag, bool allowOutdated = false);
        AnsweringMachineDetector GetAnsweringMachineDetector(string authenticatedUser, string answeringMachineDetectorId, bool allowOutdated = false);
        AnsweringMachineDetector CreateAnsweringMachineDetector(string authenticatedUser, string transactionId, AnsweringMachineDetectorCreationData data);
        AnsweringMachineDetector UpdateAnsweringMachineDetector(string authenticatedUser, string transactionId, string answeringMachineDetectorId, AnsweringMachineDetectorData data, Func<AnsweringMachineDetector, bool> validate);
        AnsweringMachineDetector CreateOrReplaceAnsweringMachineDetector(string authenticatedUser, string transactionId, string answeringMachineDetectorId, AnsweringMachineDetectorCreationData data, Func<AnsweringMachineDetector, bool> validate);
        bool DeleteAnsweringMachineDetector(string authenticatedUser, string transactionId, string answeringMachineDetectorId, Func<AnsweringMachineDetector, bool> validate, bool cascade);
        #endregion

        #region Processor
        /// <summary>
        /// Processor members follow the full entity pattern.
        /// </summary>
        IEnumerable<ProcessorSummary> GetProcessorsList(string authenticatedUser, out string ETag, bool allowOutdated = false);
        Processor GetProcessor(string authenticatedUser, string processorId, bool allowOutdated = false);
        Processor CreateProcessor(string authenticatedUser, string transactionId, ProcessorCreationData data);
        Processor UpdateProcessor(string authenticatedUser, string transactionId, string processorId, ProcessorData data, Func<Processor, bool> validate);
        Processor CreateOrReplaceProcessor(string authenticatedUser, string transactionId, string processorId, ProcessorCreationData data, Func<Processor, bool> validate);
        bool DeleteProcessor(string authenticatedUser, string transactionId, string processorId, Func<Processor, bool> validate, bool cascade);
        #endregion

        #region Planning
        /// <summary>
        /// Planning members follow the entity pattern. Time spans and special days below belong to
        /// a planning.
        /// </summary>
        IEnumerable<PlanningSummary> GetPlanningsList(string authenticatedUser, out string ETag, bool allowOutdated = false);
        Planning GetPlanning(string authenticatedUser, string planningId, bool allowOutdated = false);
        Planning CreatePlanning(string authenticatedUser, string transactionId, PlanningCreationData data);
        Planning UpdatePlanning(string authenticatedUser, string transactionId, string planningId, PlanningData data, Func<Planning, bool> validate);
        Planning CreateOrReplacePlanning(string authenticatedUser, string transactionId, string planningId, PlanningCreationData data, Func<Planning, bool> validate);
        bool DeletePlanning(string authenticatedUser, string transactionId, string planningId, Func<Planning, bool> validate, bool cascade);
        #endregion

        #region NumberFormat
        /// <summary>
        /// Number formats are read-only here. The single getter takes its id in a parameter named
        /// numberFormat.
        /// </summary>
        IEnumerable<NumberFormatSummary> GetNumberFormatList(string authenticatedUser, out string ETag, bool allowOutdated = false);
        NumberFormat GetNumberFormat(string authenticatedUser, string numberFormat, bool allowOutdated = false);
        #endregion

        #region PlanningTimeSpan
        /// <summary>
        /// The list is scoped by planningId, but get, update and delete take only the
        /// planningTimeSpanId. Only CreateOrReplace needs both ids.
        /// </summary>
        IEnumerable<PlanningTimeSpanSummary> GetPlanningTimeSpansList(string authenticatedUser, string planningId, out string ETag, bool allowOutdated = false);
        PlanningTimeSpan GetPlanningTimeSpan(string authenticatedUser, string planningTimeSpanId, bool allowOutdated = false);
        PlanningTimeSpan UpdatePlanningTimeSpan(string authenticatedUser, string transactionId, string planningTimeSpanId, PlanningTimeSpanData data, Func<PlanningTimeSpan, bool> validate);
        PlanningTimeSpan CreateOrReplacePlanningTimeSpan(string authenticatedUser, string transactionId, string planningId, string planningTimeSpanId,
            PlanningTimeSpanCreationData data, Func<PlanningTimeSpan, bool> validate);
        bool DeletePlanningTimeSpan(string authenticatedUser, string transactionId, string planningTimeSpanId, Func<PlanningTimeSpan, bool> validate);
        #endregion

        #region PlanningSpecialDay
        /// <summary>
        /// Special days use the same split as time spans: planningId is needed only for the list
        /// and for CreateOrReplace.
        /// </summary>
        IEnumerable<PlanningSpecialDaySummary> GetPlanningSpecialDaysList(string authenticatedUser, string planningId, out string ETag, bool allowOutdated = false);
        PlanningSpecialDay GetPlanningSpecialDay(string authenticatedUser, string planningSpecialDayId, bool allowOutdated = false);
        PlanningSpecialDay UpdatePlanningSpecialDay(string authenticatedUser, string transactionId, string planningSpecialDayId, PlanningSpecialDayData data, Func<PlanningSpecialDay, bool> validate);
        PlanningSpecialDay CreateOrReplacePlanningSpecialDay(string authenticatedUser, string transactionId, string planningId, string planningSpecialDayId,
            PlanningSpecialDayCreationData data, Func<PlanningSpecialDay, bool> validate);
        bool DeletePlanningSpecialDay(string authenticatedUser, string transactionId, string planningSpecialDayId, Func<PlanningSpecialDay, bool> validate);
        #endregion

        #region Phone
        /// <summary>
        /// Phone members follow the full entity pattern.
        /// </summary>
        IEnumerable<PhoneSummary> GetPhonesList(string authenticatedUser, out string ETag, bool allowOutdated = false);
        Phone GetPhone(string authenticatedUser, string phoneId, bool allowOutdated = false);
        Phone CreatePhone(string authenticatedUser, string transactionId, PhoneCreationData data);
        Phone UpdatePhone(string authenticatedUser, string transactionId, string phoneId, PhoneData data, Func<Phone, bool> validate);
        Phone CreateOrReplacePhone(string authenticatedUser, string transactionId, string phoneId, PhoneCreationData data, Func<Phone, bool> validate);
        bool DeletePhone(string authenticatedUser, string transactionId, string phoneId, Func<Phone, bool> validate, bool cascade);
        #endregion

        #region Plugin
        /// <summary>
        /// Plugins can be listed, read and updated, but this interface has no create, replace or
        /// delete member for them.
        /// </summary>
        IEnumerable<PluginSummary> GetPluginsList(string authenticatedUser, out string ETag, bool allowOutdated = false);
        Plugin GetPlugin(string authenticatedUser, string pluginId, bool allowOutdated = false);
        Plugin UpdatePlugin(string authenticatedUser, string transactionId, string pluginId, PluginData data, Func<Plugin, bool> validate);
        #endregion

        #region AddressBook
        IEnumerable<AddressBookSummary> GetAddressBooksList(string authenticatedUser, out string ETag, bool allowOutdated = false);
        AddressBook GetAddressBook(string authenticatedUser, string addressBookId, bool allowOutdated = false);
        AddressBook CreateAddressBook(string authenticatedUser, string transactionId, AddressBookCreationData data);
        AddressBook UpdateAddressBook(string authenticatedUser, string transactionId, string addressBookId, AddressBookData data, Func<AddressBook, bool> validate);
        AddressBook CreateOrReplaceAddressBook(string authenticatedUser, string transactionId, string addressBookId, AddressBookCreationData data, Func<AddressBook, bool> validate);
        bool DeleteAddressBook(string authenticatedUser, string transactionId, string addressBookId, Func<AddressBook, bool> validate, bool cascade);
        #endregion

        #region AddressBookEntry
        /// <summary>
        /// Entries are listed by address book id, but get, update and delete take a single entry
        /// id. That id parameter is named addressbookSpecialDayId, and named-argument callers must
        /// use that spelling.
        /// </summary>
        IEnumerable<AddressBookEntrySummary> GetAddressBookEntrysList(string authenticatedUser, string addressbookId, out string ETag, bool allowOutdated = false);
        AddressBookEntry GetAddressBookEntry(string authenticatedUser, string addressbookSpecialDayId, bool allowOutdated = false);
        AddressBookEntry UpdateAddressBookEntry(string authenticatedUser, string transactionId, string addressbookSpecialDayId, AddressBookEntryData data, Func<AddressBookEntry, bool> validate);
        /// <summary>
        /// Only this member takes both the address book id and the entry id, along with full
        /// creation data.
        /// </summary>
        AddressBookEntry CreateOrReplaceAddressBookEntry(string authenticatedUser, string transactionId, string addressbookId, string addressbookSpecialDayId,
            AddressBookEntryCreationData data, Func<AddressBookEntry, bool> validate);
        bool DeleteAddressBookEntry(string authenticatedUser, string transactionId, string addressbookSpecialDayId, Func<AddressBookEntry, bool> validate);
        #endregion

        #region Role
        IEnumerable<RoleSummary> GetRolesList(string authenticatedUser, out string ETag, bool allowOutdated = false);
        Role GetRole(string authenticatedUser, string roleId, bool allowOutdated = false);
        Role CreateRole(string authenticatedUser, string transactionId, RoleCreationData data);
        Role UpdateRole(string authenticatedUser, string transactionId, string roleId, RoleData data, Func<Role, bool> validate);
        Role CreateOrReplaceRole(string authenticatedUser, string transactionId, string roleId, RoleCreationData data, Func<Role, bool> validate);
        bool DeleteRole(string authenticatedUser, string transactionId, string roleId, Func<Role, bool> validate, bool cascade);
        #endregion

        #region UserRole
        /// <summary>
        /// User-role links are created from the two ids alone. The list is scoped to one user and
        /// returns an ETag.
        /// </summary>
        IEnumerable<UserRoleSummary> GetUserRolesList(string authenticatedUser, string userId, out string ETag, bool allowOutdated = false);
        UserRole GetUserRole(string authenticatedUser, string userId, string roleId, bool allowOutdated = false);
        UserRole CreateUserRole(string authenticatedUser, string transactionId, string userId, string roleId);
        bool DeleteUserRole(string authenticatedUser, string transactionId, string userId, string roleId, Func<UserRole, bool> validate);
        #endregion

        #region RoleUser
        /// <summary>
        /// Reverse view keyed by role id first. Its delete places transactionId after roleId.
        /// </summary>
        IEnumerable<RoleUserSummary> GetRoleUsersList(string authenticatedUser, string roleId, out string ETag, bool allowOutdated = false);
        RoleUser GetRoleUser(string authenticatedUser, string roleId, string userId, bool allowOutdated = false);
        RoleUser CreateRoleUser(string authenticatedUser, string transactionId, string roleId, string userId);
        bool DeleteRoleUser(string authenticatedUser, string roleId, string transactionId, string userId, Func<RoleUser, bool> validate);
        #endregion

        #region CampaignPrompt
        /// <summary>
        /// Campaign, activity and queue prompt links all share PromptLink and PromptLinkSummary and
        /// differ only in the owning id. Creation takes just the owner id and the prompt id.
        /// </summary>
        IEnumerable<PromptLinkSummary> GetCampaignPromptsList(string authenticatedUser, string campaignId, out string ETag, bool allowOutdated = false);
        PromptLink GetCampaignPrompt(string authenticatedUser, string campaignId, string promptId, bool allowOutdated = false);
        PromptLink CreateCampaignPrompt(string authenticatedUser, string transactionId, string campaignId, string promptId);
        bool DeleteCampaignPrompt(string authenticatedUser, string transactionId, string campaignId, string promptId, Func<PromptLink, bool> validate);
        #endregion

        #region ActivityPrompt
        /// <summary>
        /// Activity prompt links are keyed by activityId alone, with no campaignId, unlike the
        /// inbound and outbound activity members.
        /// </summary>
        IEnumerable<PromptLinkSummary> GetActivityPromptsList(string authenticatedUser, string activityId, out string ETag, bool allowOutdated = false);
        PromptLink GetActivityPrompt(string authenticatedUser, string activityId, string promptId, bool allowOutdated = false);
        PromptLink CreateActivityPrompt(string authenticatedUser, string transactionId, string activityId, string promptId);
        bool DeleteActivityPrompt(string authenticatedUser, string transactionId, string activityId, string promptId, Func<PromptLink, bool> validate);
        #endregion

        #region QueuePrompt
        /// <summary>
        /// Queue prompt links have the same shape as the campaign and activity prompt links.
        /// </summary>
        IEnumerable<PromptLinkSummary> GetQueuePromptsList(string authenticatedUser, string queueId, out string ETag, bool allowOutdated = false);
        PromptLink GetQueuePrompt(string authenticatedUser, string queueId, string promptId, bool allowOutdated = false);
        PromptLink CreateQueuePrompt(string authenticatedUser, string transactionId, string queueId, string promptId);
        bool DeleteQueuePrompt(string authenticatedUser, string transactionId, string queueId, string promptId, Func<PromptLink, bool> validate);
        #endregion

        #region SystemField
        /// <summary>
        /// System fields are returned as CampaignField types. Unusually, the single-item getter
        /// below also returns an ETag, and it has to be supplied before the optional flag.
        /// </summary>
        IEnumerable<CampaignFieldSummary> GetSystemFieldList(string authenticatedUser, out string ETag, bool allowOutdated = false);
        CampaignField GetSystemField(string authenticatedUser, string systemFieldId, out string ETag, bool allowOutdated = false);
        #endregion

        #region CampaignData
        /// <summary>
        /// Returns a DataSet for one campaign, filtered by a FilterNode and taking an int count.
        /// None of the CampaignData members take a transactionId or a validate predicate.
        /// </summary>
        DataSet CampaignDataPreview(string authenticatedUser, string campaignId, int count, FilterNode data);
        /// <summary>
        /// Most members here return Nullable&lt;int&gt;, so callers must handle null as well as a
        /// numeric result.
        /// </summary>
        Nullable<int> CampaignDataCount(string authenticatedUser, string campaignId, FilterNode data);
        /// <summary>
        /// A single bool, include, selects between the two operations in the name for the rows the
        /// filter matches.
        /// </summary>
        Nullable<int> CampaignDataIncludeExclude(string authenticatedUser, string campaignId, FilterNode data, bool include);
        /// <summary>
        /// Recycling takes an activityId in addition to the filter.
        /// </summary>
        Nullable<int> CampaignDataRecycle(string authenticatedUser, string campaignId, FilterNode data, string activityId);
        Nullable<int> CampaignDataRemoveTimeConstraints(string authenticatedUser, string campaignId, FilterNode data);
        Nullable<int> CampaignDataDelete(string authenticatedUser, string campaignId, FilterNode data);
        /// <summary>
        /// Anonymizing takes AnonymizationSettings instead of a FilterNode, so it does not use the
        /// filter tree that the other data operations share.
        /// </summary>
        Nullable<int> CampaignDataAnonymize(string authenticatedUser, string campaignId, AnonymizationSettings data);
        /// <summary>
        /// Takes a target agentId in addition to the filter.
        /// </summary>
        Nullable<int> CampaignDataReaffectCB(string authenticatedUser, string campaignId, FilterNode data, string agentId);
        /// <summary>
        /// Import takes ImportSettings and returns an ImportResult object instead of a nullable
        /// count.
        /// </summary>
        ImportResult CampaignDataImport(string authenticatedUser, string campaignId, ImportSettings data);
        #endregion
    }
}
