using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Belnolia.Api.Admin;
using Belnolia.Api.Admin.Models;

namespace Belnolia.Applications
{
    /// <summary>
    /// The admin application is the domain's IAdminApi (the Web API finds it among the domain's applications).
    /// Its callers in the tree, the dynamic parameter services of the Web API, read only the dynamic parameter
    /// definitions: those of the admin database, through AdminAccess, read at each call (so none is outdated).
    /// The other members are not supported.
    /// </summary>
    public partial class CrAdminHttpApplication : IAdminApi
    {
        /// <summary>The definition of the id; null when there is none.</summary>
        public DynamicParameterDefinition GetDynamicParameterDefinition(string id, bool allowOutdated = false)
        {
            return ToApiModel(AdminAccess.GetDynamicParameterDefinitions().FirstOrDefault(d => d.Id == id));
        }

        /// <summary>The definition of the short code among the children of the parent (parentId null: among the top-level ones).</summary>
        public DynamicParameterDefinition GetDynamicParameterDefinition(string parentId, string shortCode, bool allowOutdated = false)
        {
            return shortCode == null ? null : ToApiModel(AdminAccess.GetDynamicParameterDefinitions().FirstOrDefault(d => d.ShortCode == shortCode && (d.ParentId ?? string.Empty) == (parentId ?? string.Empty)));
        }

        private static DynamicParameterDefinition ToApiModel(ZalriRex.Admin.DynamicParameterDefinition definition)
        {
            if (definition == null)
                return null;
            return new DynamicParameterDefinition
            {
                Id = definition.Id,
                Name = definition.Description,
                Description = definition.Description,
                Type = (DynamicParameterType)definition.Type,
                ShortCode = definition.ShortCode,
                ListId = definition.ListId,
                ParentId = definition.ParentId
            };
        }

        void IAdminApi.SetUriBuilder(IApiUriBuilder uriBuilder) { throw new NotSupportedException(); }
        IEnumerable<TransactionSummary> IAdminApi.GetTransactionsList(string authenticatedUser) { throw new NotSupportedException(); }
        Transaction IAdminApi.GetTransaction(string authenticatedUser, string tranactionId) { throw new NotSupportedException(); }
        Transaction IAdminApi.CreateTransaction(string authenticatedUser) { throw new NotSupportedException(); }
        bool IAdminApi.RollbackTransaction(string authenticatedUser, string transactionId) { throw new NotSupportedException(); }
        bool IAdminApi.CommitTransaction(string authenticatedUser, string transactionId) { throw new NotSupportedException(); }
        IEnumerable<UserSummary> IAdminApi.GetUsersList(string authenticatedUser, out string ETag, bool allowOutdated) { throw new NotSupportedException(); }
        User IAdminApi.GetUser(string authenticatedUser, string userId, bool allowOutdated) { throw new NotSupportedException(); }
        User IAdminApi.CreateUser(string authenticatedUser, string transactionId, UserCreationData data) { throw new NotSupportedException(); }
        User IAdminApi.UpdateUser(string authenticatedUser, string transactionId, string userId, UserData data, Func<User, bool> validate) { throw new NotSupportedException(); }
        User IAdminApi.CreateOrReplaceUser(string authenticatedUser, string transactionId, string userId, UserCreationData data, Func<User, bool> validate) { throw new NotSupportedException(); }
        bool IAdminApi.DeleteUser(string authenticatedUser, string transactionId, string userId, Func<User, bool> validate, bool cascade) { throw new NotSupportedException(); }
        IEnumerable<AgentSummary> IAdminApi.GetAgentsList(string authenticatedUser, out string ETag, bool allowOutdated) { throw new NotSupportedException(); }
        Agent IAdminApi.GetAgent(string authenticatedUser, string agentId, bool allowOutdated) { throw new NotSupportedException(); }
        Agent IAdminApi.CreateAgent(string authenticatedUser, string transactionId, AgentCreationData data) { throw new NotSupportedException(); }
        Agent IAdminApi.UpdateAgent(string authenticatedUser, string transactionId, string agentId, AgentData data, Func<Agent, bool> validate) { throw new NotSupportedException(); }
        Agent IAdminApi.CreateOrReplaceAgent(string authenticatedUser, string transactionId, string agentId, AgentCreationData data, Func<Agent, bool> validate) { throw new NotSupportedException(); }
        bool IAdminApi.DeleteAgent(string authenticatedUser, string transactionId, string agentId, Func<Agent, bool> validate, bool cascade) { throw new NotSupportedException(); }
        IEnumerable<SkillSummary> IAdminApi.GetSkillsList(string authenticatedUser, out string ETag, bool allowOutdated) { throw new NotSupportedException(); }
        Skill IAdminApi.GetSkill(string authenticatedUser, string skillId, bool allowOutdated) { throw new NotSupportedException(); }
        Skill IAdminApi.CreateSkill(string authenticatedUser, string transactionId, SkillCreationData data) { throw new NotSupportedException(); }
        Skill IAdminApi.UpdateSkill(string authenticatedUser, string transactionId, string skillId, SkillData data, Func<Skill, bool> validate) { throw new NotSupportedException(); }
        Skill IAdminApi.CreateOrReplaceSkill(string authenticatedUser, string transactionId, string skillId, SkillCreationData data, Func<Skill, bool> validate) { throw new NotSupportedException(); }
        bool IAdminApi.DeleteSkill(string authenticatedUser, string transactionId, string skillId, Func<Skill, bool> validate, bool cascade) { throw new NotSupportedException(); }
        IEnumerable<AgentSkillSummary> IAdminApi.GetAgentSkillsList(string authenticatedUser, string agentId, out string ETag, bool allowOutdated) { throw new NotSupportedException(); }
        AgentSkill IAdminApi.GetAgentSkill(string authenticatedUser, string agentId, string skillId, bool allowOutdated) { throw new NotSupportedException(); }
        AgentSkill IAdminApi.CreateOrUpdateAgentSkill(string authenticatedUser, string transactionId, string agentId, string skillId, AgentSkillData data, Func<AgentSkill, bool> validate) { throw new NotSupportedException(); }
        AgentSkill IAdminApi.CreateOrReplaceAgentSkill(string authenticatedUser, string transactionId, string agentId, string skillId, AgentSkillData data, Func<AgentSkill, bool> validate) { throw new NotSupportedException(); }
        bool IAdminApi.DeleteAgentSkill(string authenticatedUser, string transactionId, string agentId, string skillId, Func<AgentSkill, bool> validate) { throw new NotSupportedException(); }
        IEnumerable<SkillAgentSummary> IAdminApi.GetSkillAgentsList(string authenticatedUser, string skillId, out string ETag, bool allowOutdated) { throw new NotSupportedException(); }
        SkillAgent IAdminApi.GetSkillAgent(string authenticatedUser, string skillId, string agentId, bool allowOutdated) { throw new NotSupportedException(); }
        SkillAgent IAdminApi.CreateOrUpdateSkillAgent(string authenticatedUser, string transactionId, string skillId, string agentId, SkillAgentData data, Func<SkillAgent, bool> validate) { throw new NotSupportedException(); }
        SkillAgent IAdminApi.CreateOrReplaceSkillAgent(string authenticatedUser, string transactionId, string skillId, string agentId, SkillAgentData data, Func<SkillAgent, bool> validate) { throw new NotSupportedException(); }
        bool IAdminApi.DeleteSkillAgent(string authenticatedUser, string skillId, string transactionId, string agentId, Func<SkillAgent, bool> validate) { throw new NotSupportedException(); }
        IEnumerable<LanguageSummary> IAdminApi.GetLanguagesList(string authenticatedUser, out string ETag, bool allowOutdated) { throw new NotSupportedException(); }
        Language IAdminApi.GetLanguage(string authenticatedUser, string languageId, bool allowOutdated) { throw new NotSupportedException(); }
        Language IAdminApi.CreateLanguage(string authenticatedUser, string transactionId, LanguageCreationData data) { throw new NotSupportedException(); }
        Language IAdminApi.UpdateLanguage(string authenticatedUser, string transactionId, string languageId, LanguageData data, Func<Language, bool> validate) { throw new NotSupportedException(); }
        Language IAdminApi.CreateOrReplaceLanguage(string authenticatedUser, string transactionId, string languageId, LanguageReplacementData data, Func<Language, bool> validate) { throw new NotSupportedException(); }
        bool IAdminApi.DeleteLanguage(string authenticatedUser, string transactionId, string languageId, Func<Language, bool> validate, bool cascade) { throw new NotSupportedException(); }
        IEnumerable<AgentLanguageSummary> IAdminApi.GetAgentLanguagesList(string authenticatedUser, string agentId, out string ETag, bool allowOutdated) { throw new NotSupportedException(); }
        AgentLanguage IAdminApi.GetAgentLanguage(string authenticatedUser, string agentId, string languageId, bool allowOutdated) { throw new NotSupportedException(); }
        AgentLanguage IAdminApi.CreateOrUpdateAgentLanguage(string authenticatedUser, string transactionId, string agentId, string languageId, AgentLanguageData data, Func<AgentLanguage, bool> validate) { throw new NotSupportedException(); }
        AgentLanguage IAdminApi.CreateOrReplaceAgentLanguage(string authenticatedUser, string transactionId, string agentId, string languageId, AgentLanguageData data, Func<AgentLanguage, bool> validate) { throw new NotSupportedException(); }
        bool IAdminApi.DeleteAgentLanguage(string authenticatedUser, string transactionId, string agentId, string languageId, Func<AgentLanguage, bool> validate) { throw new NotSupportedException(); }
        IEnumerable<LanguageAgentSummary> IAdminApi.GetLanguageAgentsList(string authenticatedUser, string languageId, out string ETag, bool allowOutdated) { throw new NotSupportedException(); }
        LanguageAgent IAdminApi.GetLanguageAgent(string authenticatedUser, string languageId, string agentId, bool allowOutdated) { throw new NotSupportedException(); }
        LanguageAgent IAdminApi.CreateOrUpdateLanguageAgent(string authenticatedUser, string transactionId, string languageId, string agentId, LanguageAgentData data, Func<LanguageAgent, bool> validate) { throw new NotSupportedException(); }
        LanguageAgent IAdminApi.CreateOrReplaceLanguageAgent(string authenticatedUser, string transactionId, string languageId, string agentId, LanguageAgentData data, Func<LanguageAgent, bool> validate) { throw new NotSupportedException(); }
        bool IAdminApi.DeleteLanguageAgent(string authenticatedUser, string languageId, string transactionId, string agentId, Func<LanguageAgent, bool> validate) { throw new NotSupportedException(); }
        IEnumerable<PauseGroupSummary> IAdminApi.GetPauseGroupsList(string authenticatedUser, bool allowOutdated) { throw new NotSupportedException(); }
        PauseGroup IAdminApi.GetPauseGroup(string authenticatedUser, string pauseGroupId, bool allowOutdated) { throw new NotSupportedException(); }
        IEnumerable<Belnolia.Api.Admin.Models.PauseSummary> IAdminApi.GetPauseGroupMembers(string authenticatedUser, string pauseGroupId, bool allowOutdated) { throw new NotSupportedException(); }
        IEnumerable<PauseSummary> IAdminApi.GetPausesList(string authenticatedUser, out string ETag, bool allowOutdated) { throw new NotSupportedException(); }
        Pause IAdminApi.GetPause(string authenticatedUser, string pauseId, bool allowOutdated) { throw new NotSupportedException(); }
        Pause IAdminApi.CreatePause(string authenticatedUser, string transactionId, PauseCreationData data) { throw new NotSupportedException(); }
        Pause IAdminApi.UpdatePause(string authenticatedUser, string transactionId, string pauseId, PauseData data, Func<Pause, bool> validate) { throw new NotSupportedException(); }
        Pause IAdminApi.CreateOrReplacePause(string authenticatedUser, string transactionId, string pauseId, PauseCreationData data, Func<Pause, bool> validate) { throw new NotSupportedException(); }
        bool IAdminApi.DeletePause(string authenticatedUser, string transactionId, string pauseId, Func<Pause, bool> validate, bool cascade) { throw new NotSupportedException(); }
        IEnumerable<TeamSummary> IAdminApi.GetTeamsList(string authenticatedUser, out string ETag, bool allowOutdated) { throw new NotSupportedException(); }
        Team IAdminApi.GetTeam(string authenticatedUser, string teamId, bool allowOutdated) { throw new NotSupportedException(); }
        Team IAdminApi.CreateTeam(string authenticatedUser, string transactionId, TeamCreationData data) { throw new NotSupportedException(); }
        Team IAdminApi.UpdateTeam(string authenticatedUser, string transactionId, string teamId, TeamData data, Func<Team, bool> validate) { throw new NotSupportedException(); }
        Team IAdminApi.CreateOrReplaceTeam(string authenticatedUser, string transactionId, string teamId, TeamCreationData data, Func<Team, bool> validate) { throw new NotSupportedException(); }
        bool IAdminApi.DeleteTeam(string authenticatedUser, string transactionId, string teamId, Func<Team, bool> validate, bool cascade) { throw new NotSupportedException(); }
        IEnumerable<AgentTeamSummary> IAdminApi.GetAgentTeamsList(string authenticatedUser, string agentId, out string ETag, bool allowOutdated) { throw new NotSupportedException(); }
        AgentTeam IAdminApi.GetAgentTeam(string authenticatedUser, string agentId, string teamId, bool allowOutdated) { throw new NotSupportedException(); }
        AgentTeam IAdminApi.CreateOrUpdateAgentTeam(string authenticatedUser, string transactionId, string agentId, string teamId, AgentTeamData data, Func<AgentTeam, bool> validate) { throw new NotSupportedException(); }
        AgentTeam IAdminApi.CreateOrReplaceAgentTeam(string authenticatedUser, string transactionId, string agentId, string teamId, AgentTeamData data, Func<AgentTeam, bool> validate) { throw new NotSupportedException(); }
        bool IAdminApi.DeleteAgentTeam(string authenticatedUser, string transactionId, string agentId, string teamId, Func<AgentTeam, bool> validate) { throw new NotSupportedException(); }
        IEnumerable<TeamAgentSummary> IAdminApi.GetTeamAgentsList(string authenticatedUser, string teamId, out string ETag, bool allowOutdated) { throw new NotSupportedException(); }
        TeamAgent IAdminApi.GetTeamAgent(string authenticatedUser, string teamId, string agentId, bool allowOutdated) { throw new NotSupportedException(); }
        TeamAgent IAdminApi.CreateOrUpdateTeamAgent(string authenticatedUser, string transactionId, string teamId, string agentId, TeamAgentData data, Func<TeamAgent, bool> validate) { throw new NotSupportedException(); }
        TeamAgent IAdminApi.CreateOrReplaceTeamAgent(string authenticatedUser, string transactionId, string teamId, string agentId, TeamAgentData data, Func<TeamAgent, bool> validate) { throw new NotSupportedException(); }
        bool IAdminApi.DeleteTeamAgent(string authenticatedUser, string teamId, string transactionId, string agentId, Func<TeamAgent, bool> validate) { throw new NotSupportedException(); }
        IEnumerable<QueueSummary> IAdminApi.GetQueuesList(string authenticatedUser, out string ETag, bool allowOutdated) { throw new NotSupportedException(); }
        Queue IAdminApi.GetQueue(string authenticatedUser, string queueId, bool allowOutdated) { throw new NotSupportedException(); }
        Queue IAdminApi.CreateQueue(string authenticatedUser, string transactionId, QueueCreationData data) { throw new NotSupportedException(); }
        Queue IAdminApi.UpdateQueue(string authenticatedUser, string transactionId, string queueId, QueueData data, Func<Queue, bool> validate) { throw new NotSupportedException(); }
        Queue IAdminApi.CreateOrReplaceQueue(string authenticatedUser, string transactionId, string queueId, QueueCreationData data, Func<Queue, bool> validate) { throw new NotSupportedException(); }
        bool IAdminApi.DeleteQueue(string authenticatedUser, string transactionId, string queueId, Func<Queue, bool> validate, bool cascade) { throw new NotSupportedException(); }
        IEnumerable<QueueTeamSummary> IAdminApi.GetQueueTeamsList(string authenticatedUser, string queueId, out string ETag, bool allowOutdated) { throw new NotSupportedException(); }
        QueueTeam IAdminApi.GetQueueTeam(string authenticatedUser, string queueId, string teamId, bool allowOutdated) { throw new NotSupportedException(); }
        QueueTeam IAdminApi.UpdateQueueTeam(string authenticatedUser, string transactionId, string queueId, string teamId, QueueTeamData data, Func<QueueTeam, bool> validate) { throw new NotSupportedException(); }
        QueueTeam IAdminApi.CreateOrReplaceQueueTeam(string authenticatedUser, string transactionId, string queueId, string teamId, QueueTeamCreationData data, Func<QueueTeam, bool> validate) { throw new NotSupportedException(); }
        bool IAdminApi.DeleteQueueTeam(string authenticatedUser, string transactionId, string queueId, string teamId, Func<QueueTeam, bool> validate) { throw new NotSupportedException(); }
        IEnumerable<TeamQueueSummary> IAdminApi.GetTeamQueuesList(string authenticatedUser, string teamId, out string ETag, bool allowOutdated) { throw new NotSupportedException(); }
        TeamQueue IAdminApi.GetTeamQueue(string authenticatedUser, string teamId, string queueId, bool allowOutdated) { throw new NotSupportedException(); }
        TeamQueue IAdminApi.UpdateTeamQueue(string authenticatedUser, string transactionId, string teamId, string queueId, TeamQueueData data, Func<TeamQueue, bool> validate) { throw new NotSupportedException(); }
        TeamQueue IAdminApi.CreateOrReplaceTeamQueue(string authenticatedUser, string transactionId, string teamId, string queueId, TeamQueueCreationData data, Func<TeamQueue, bool> validate) { throw new NotSupportedException(); }
        bool IAdminApi.DeleteTeamQueue(string authenticatedUser, string teamId, string transactionId, string queueId, Func<TeamQueue, bool> validate) { throw new NotSupportedException(); }
        IEnumerable<CampaignSummary> IAdminApi.GetCampaignsList(string authenticatedUser, out string ETag, bool allowOutdated) { throw new NotSupportedException(); }
        Campaign IAdminApi.GetCampaign(string authenticatedUser, string campaignId, bool allowOutdated) { throw new NotSupportedException(); }
        Campaign IAdminApi.CreateCampaign(string authenticatedUser, string transactionId, CampaignCreationData data) { throw new NotSupportedException(); }
        Campaign IAdminApi.UpdateCampaign(string authenticatedUser, string transactionId, string campaignId, CampaignData data, Func<Campaign, bool> validate) { throw new NotSupportedException(); }
        Campaign IAdminApi.CreateOrReplaceCampaign(string authenticatedUser, string transactionId, string campaignId, CampaignCreationData data, Func<Campaign, bool> validate) { throw new NotSupportedException(); }
        bool IAdminApi.DeleteCampaign(string authenticatedUser, string transactionId, string campaignId, Func<Campaign, bool> validate, bool cascade) { throw new NotSupportedException(); }
        IEnumerable<CampaignFieldSummary> IAdminApi.GetCampaignFieldsList(string authenticatedUser, string campaignId, bool allowOutdated) { throw new NotSupportedException(); }
        CampaignField IAdminApi.GetCampaignField(string authenticatedUser, string campaignId, string fieldId, bool allowOutdated) { throw new NotSupportedException(); }
        CampaignField IAdminApi.UpdateCampaignField(string authenticatedUser, string transactionId, string campaignId, string fieldId, CampaignFieldData data, Func<CampaignField, bool> validate) { throw new NotSupportedException(); }
        CampaignField IAdminApi.CreateCampaignField(string authenticatedUser, string transactionId, string campaignId, CampaignFieldCreationData data, Func<Campaign, bool> validate) { throw new NotSupportedException(); }
        bool IAdminApi.DeleteCampaignField(string authenticatedUser, string transactionId, string campaignId, string fieldId, Func<CampaignField, bool> validate) { throw new NotSupportedException(); }
        IEnumerable<ActivitySummary> IAdminApi.GetCampaignActivitiesList(string authenticatedUser, string campaignId, out string ETag, bool allowOutdated) { throw new NotSupportedException(); }
        IEnumerable<ActivitySummary> IAdminApi.GetActivitiesList(string authenticatedUser, out string ETag, bool allowOutdated) { throw new NotSupportedException(); }
        ActivitySummary IAdminApi.GetActivitySummary(string authenticatedUser, string activityId, bool allowOutdated) { throw new NotSupportedException(); }
        OutboundActivity IAdminApi.GetOutboundActivity(string authenticatedUser, string campaignId, string activityId, bool allowOutdated) { throw new NotSupportedException(); }
        OutboundActivity IAdminApi.CreateOutboundActivity(string authenticatedUser, string transactionId, string campaignId, OutboundActivityCreationData data) { throw new NotSupportedException(); }
        OutboundActivity IAdminApi.UpdateOutboundActivity(string authenticatedUser, string transactionId, string campaignId, string activityId, OutboundActivityData data, Func<OutboundActivity, bool> validate) { throw new NotSupportedException(); }
        OutboundActivity IAdminApi.CreateOrReplaceOutboundActivity(string authenticatedUser, string transactionId, string campaignId, string activityId, OutboundActivityCreationData data, Func<OutboundActivity, bool> validate) { throw new NotSupportedException(); }
        bool IAdminApi.DeleteOutboundActivity(string authenticatedUser, string transactionId, string campaignId, string activityId, Func<OutboundActivity, bool> validate, bool cascade) { throw new NotSupportedException(); }
        InboundActivity IAdminApi.GetInboundActivity(string authenticatedUser, string campaignId, string activityId, bool allowOutdated) { throw new NotSupportedException(); }
        InboundActivity IAdminApi.CreateInboundActivity(string authenticatedUser, string transactionId, string campaignId, InboundActivityCreationData data) { throw new NotSupportedException(); }
        InboundActivity IAdminApi.UpdateInboundActivity(string authenticatedUser, string transactionId, string campaignId, string activityId, InboundActivityData data, Func<InboundActivity, bool> validate) { throw new NotSupportedException(); }
        InboundActivity IAdminApi.CreateOrReplaceInboundActivity(string authenticatedUser, string transactionId, string campaignId, string activityId, InboundActivityCreationData data, Func<InboundActivity, bool> validate) { throw new NotSupportedException(); }
        bool IAdminApi.DeleteInboundActivity(string authenticatedUser, string transactionId, string campaignId, string activityId, Func<InboundActivity, bool> validate, bool cascade) { throw new NotSupportedException(); }
        IEnumerable<LocationSummary> IAdminApi.GetLocationsList(string authenticatedUser, out string ETag, bool allowOutdated) { throw new NotSupportedException(); }
        Location IAdminApi.GetLocation(string authenticatedUser, string locationId, bool allowOutdated) { throw new NotSupportedException(); }
        Location IAdminApi.CreateLocation(string authenticatedUser, string transactionId, LocationCreationData data) { throw new NotSupportedException(); }
        Location IAdminApi.UpdateLocation(string authenticatedUser, string transactionId, string locatioId, LocationData data, Func<Location, bool> validate) { throw new NotSupportedException(); }
        Location IAdminApi.CreateOrReplaceLocation(string authenticatedUser, string transactionId, string locationId, LocationCreationData data, Func<Location, bool> validate) { throw new NotSupportedException(); }
        bool IAdminApi.DeleteLocation(string authenticatedUser, string transactionId, string locationId, Func<Location, bool> validate, bool cascade) { throw new NotSupportedException(); }
        IEnumerable<TransportCostSummary> IAdminApi.GetTransportCostList(string authenticatedUser, string locationId, out string ETag, bool allowOutdated) { throw new NotSupportedException(); }
        TransportCost IAdminApi.GetTransportCost(string authenticatedUser, string locationId, string relatedLocationId, bool allowOutdated) { throw new NotSupportedException(); }
        TransportCost IAdminApi.UpdateTransportCost(string authenticatedUser, string transactionId, string locationId, string relatedLocationId, TransportCostData data, Func<TransportCost, bool> validate) { throw new NotSupportedException(); }
        TransportCost IAdminApi.ReplaceTransportCost(string authenticatedUser, string transactionId, string locationId, string relatedLocationId, TransportCostData data, Func<TransportCost, bool> validate) { throw new NotSupportedException(); }
        IEnumerable<PromptSummary> IAdminApi.GetPromptsList(string authenticatedUser, out string ETag, bool allowOutdated) { throw new NotSupportedException(); }
        Prompt IAdminApi.GetPrompt(string authenticatedUser, string promptId, bool allowOutdated) { throw new NotSupportedException(); }
        Prompt IAdminApi.CreatePrompt(string authenticatedUser, string transactionId, PromptCreationData data) { throw new NotSupportedException(); }
        Prompt IAdminApi.UpdatePrompt(string authenticatedUser, string transactionId, string promptId, PromptData data, Func<Prompt, bool> validate) { throw new NotSupportedException(); }
        Prompt IAdminApi.CreateOrReplacePrompt(string authenticatedUser, string transactionId, string promptId, PromptCreationData data, Func<Prompt, bool> validate) { throw new NotSupportedException(); }
        bool IAdminApi.DeletePrompt(string authenticatedUser, string transactionId, string promptId, Func<Prompt, bool> validate, bool cascade) { throw new NotSupportedException(); }
        bool IAdminApi.UpdatePromptVoiceContent(string authenticatedUser, string transactionId, string promptId, string filePath, Func<Prompt, bool> validate) { throw new NotSupportedException(); }
        string IAdminApi.GetPromptVoiceContent(string authenticatedUser, string promptId) { throw new NotSupportedException(); }
        IEnumerable<PromptSummary> IAdminApi.GetPromptChildrenList(string authenticatedUser, string promptId, out string ETag, bool allowOutdated) { throw new NotSupportedException(); }
        Prompt IAdminApi.GetPromptChild(string authenticatedUser, string promptId, string childId, bool allowOutdated) { throw new NotSupportedException(); }
        Prompt IAdminApi.UpdatePromptChild(string authenticatedUser, string transactionId, string promptId, string childId, PromptData data, Func<Prompt, bool> validate) { throw new NotSupportedException(); }
        Prompt IAdminApi.CreateOrReplacePromptChild(string authenticatedUser, string transactionId, string promptId, string childId, PromptCreationData data, Func<Prompt, bool> validate) { throw new NotSupportedException(); }
        bool IAdminApi.DeletePromptChild(string authenticatedUser, string transactionId, string promptId, string childId, Func<Prompt, bool> validate) { throw new NotSupportedException(); }
        bool IAdminApi.UpdatePromptChildVoiceContent(string authenticatedUser, string transactionId, string promptId, string childId, string filePath, Func<Prompt, bool> validate) { throw new NotSupportedException(); }
        string IAdminApi.GetPromptChildVoiceContent(string authenticatedUser, string promptId, string childId) { throw new NotSupportedException(); }
        IEnumerable<QualificationSummary> IAdminApi.GetQualificationsList(string authenticatedUser, out string ETag, bool allowOutdated) { throw new NotSupportedException(); }
        Qualification IAdminApi.GetQualification(string authenticatedUser, string qualificationId, bool includeChildren, bool allowOutdated) { throw new NotSupportedException(); }
        Qualification IAdminApi.CreateQualification(string authenticatedUser, string transactionId, QualificationCreationData data) { throw new NotSupportedException(); }
        Qualification IAdminApi.UpdateQualification(string authenticatedUser, string transactionId, string qualificationId, QualificationData data, Func<Qualification, bool> validate) { throw new NotSupportedException(); }
        Qualification IAdminApi.CreateOrReplaceQualification(string authenticatedUser, string transactionId, string qualificationId, QualificationCreationData data, Func<Qualification, bool> validate) { throw new NotSupportedException(); }
        bool IAdminApi.DeleteQualification(string authenticatedUser, string transactionId, string qualificationId, Func<Qualification, bool> validate, bool cascade) { throw new NotSupportedException(); }
        IEnumerable<QualificationSummary> IAdminApi.GetInboundActivityQualificationsList(string authenticatedUser, string campaignId, string activityId, out string ETag, bool allowOutdated) { throw new NotSupportedException(); }
        QualificationSummary IAdminApi.EnableInboundActivityQualification(string authenticatedUser, string transactionId, string campaignId, string activityId, string qualificationId) { throw new NotSupportedException(); }
        bool IAdminApi.DisableInboundActivityQualification(string authenticatedUser, string transactionId, string campaignId, string activityId, string qualificationId) { throw new NotSupportedException(); }
        IEnumerable<QualificationSummary> IAdminApi.GetOutboundActivityQualificationsList(string authenticatedUser, string campaignId, string activityId, out string ETag, bool allowOutdated) { throw new NotSupportedException(); }
        QualificationSummary IAdminApi.EnableOutboundActivityQualification(string authenticatedUser, string transactionId, string campaignId, string activityId, string qualificationId) { throw new NotSupportedException(); }
        bool IAdminApi.DisableOutboundActivityQualification(string authenticatedUser, string transactionId, string campaignId, string activityId, string qualificationId) { throw new NotSupportedException(); }
        IEnumerable<ResourceSummary> IAdminApi.GetResourcesList(string authenticatedUser, out string ETag, bool allowOutdated) { throw new NotSupportedException(); }
        Resource IAdminApi.GetResource(string authenticatedUser, string locationId, bool allowOutdated) { throw new NotSupportedException(); }
        Resource IAdminApi.CreateResource(string authenticatedUser, string transactionId, ResourceCreationData data) { throw new NotSupportedException(); }
        Resource IAdminApi.UpdateResource(string authenticatedUser, string transactionId, string resourceId, ResourceData data, Func<Resource, bool> validate) { throw new NotSupportedException(); }
        Resource IAdminApi.CreateOrReplaceResource(string authenticatedUser, string transactionId, string resourceId, ResourceCreationData data, Func<Resource, bool> validate) { throw new NotSupportedException(); }
        bool IAdminApi.DeleteResource(string authenticatedUser, string transactionId, string resourceId, Func<Resource, bool> validate, bool cascade) { throw new NotSupportedException(); }
        IEnumerable<CarrierSummary> IAdminApi.GetCarriersList(string authenticatedUser, out string ETag, bool allowOutdated) { throw new NotSupportedException(); }
        Carrier IAdminApi.GetCarrier(string authenticatedUser, string locationId, bool allowOutdated) { throw new NotSupportedException(); }
        Carrier IAdminApi.CreateCarrier(string authenticatedUser, string transactionId, CarrierCreationData data) { throw new NotSupportedException(); }
        Carrier IAdminApi.UpdateCarrier(string authenticatedUser, string transactionId, string carrierId, CarrierData data, Func<Carrier, bool> validate) { throw new NotSupportedException(); }
        Carrier IAdminApi.CreateOrReplaceCarrier(string authenticatedUser, string transactionId, string carrierId, CarrierCreationData data, Func<Carrier, bool> validate) { throw new NotSupportedException(); }
        bool IAdminApi.DeleteCarrier(string authenticatedUser, string transactionId, string carrierId, Func<Carrier, bool> validate, bool cascade) { throw new NotSupportedException(); }
        IEnumerable<NumberingPlanEntrySummary> IAdminApi.GetCarrierNumberingPlanEntryList(string authenticatedUser, string carrierId, out string ETag, bool allowOutdated) { throw new NotSupportedException(); }
        NumberingPlanEntry IAdminApi.GetCarrierNumberingPlanEntry(string authenticatedUser, string carrierId, string numberingPlanEntry, bool allowOutdated) { throw new NotSupportedException(); }
        IEnumerable<CarrierResourceSummary> IAdminApi.GetCarrierResourcesList(string authenticatedUser, string carrierId, out string ETag, bool allowOutdated) { throw new NotSupportedException(); }
        CarrierResource IAdminApi.GetCarrierResource(string authenticatedUser, string carrierId, string resourceId, bool allowOutdated) { throw new NotSupportedException(); }
        CarrierResource IAdminApi.CreateCarrierResource(string authenticatedUser, string transactionId, string carrierId, string resourceId) { throw new NotSupportedException(); }
        bool IAdminApi.DeleteCarrierResource(string authenticatedUser, string transactionId, string carrierId, string resourceId, Func<CarrierResource, bool> validate) { throw new NotSupportedException(); }
        IEnumerable<ResourceCarrierSummary> IAdminApi.GetResourceCarriersList(string authenticatedUser, string resourceId, out string ETag, bool allowOutdated) { throw new NotSupportedException(); }
        ResourceCarrier IAdminApi.GetResourceCarrier(string authenticatedUser, string resourceId, string carrierId, bool allowOutdated) { throw new NotSupportedException(); }
        ResourceCarrier IAdminApi.CreateResourceCarrier(string authenticatedUser, string transactionId, string resourceId, string carrierId) { throw new NotSupportedException(); }
        bool IAdminApi.DeleteResourceCarrier(string authenticatedUser, string transactionId, string resourceId, string carrierId, Func<ResourceCarrier, bool> validate) { throw new NotSupportedException(); }
        IEnumerable<LocationResourceSummary> IAdminApi.GetLocationResourcesList(string authenticatedUser, string locationId, out string ETag, bool allowOutdated) { throw new NotSupportedException(); }
        LocationResource IAdminApi.GetLocationResource(string authenticatedUser, string locationId, string resourceId, bool allowOutdated) { throw new NotSupportedException(); }
        LocationResource IAdminApi.CreateLocationResource(string authenticatedUser, string transactionId, string locationId, string resourceId) { throw new NotSupportedException(); }
        bool IAdminApi.DeleteLocationResource(string authenticatedUser, string transactionId, string locationId, string resourceId, Func<LocationResource, bool> validate) { throw new NotSupportedException(); }
        IEnumerable<AnsweringMachineDetectorSummary> IAdminApi.GetAnsweringMachineDetectorsList(string authenticatedUser, out string ETag, bool allowOutdated) { throw new NotSupportedException(); }
        AnsweringMachineDetector IAdminApi.GetAnsweringMachineDetector(string authenticatedUser, string answeringMachineDetectorId, bool allowOutdated) { throw new NotSupportedException(); }
        AnsweringMachineDetector IAdminApi.CreateAnsweringMachineDetector(string authenticatedUser, string transactionId, AnsweringMachineDetectorCreationData data) { throw new NotSupportedException(); }
        AnsweringMachineDetector IAdminApi.UpdateAnsweringMachineDetector(string authenticatedUser, string transactionId, string answeringMachineDetectorId, AnsweringMachineDetectorData data, Func<AnsweringMachineDetector, bool> validate) { throw new NotSupportedException(); }
        AnsweringMachineDetector IAdminApi.CreateOrReplaceAnsweringMachineDetector(string authenticatedUser, string transactionId, string answeringMachineDetectorId, AnsweringMachineDetectorCreationData data, Func<AnsweringMachineDetector, bool> validate) { throw new NotSupportedException(); }
        bool IAdminApi.DeleteAnsweringMachineDetector(string authenticatedUser, string transactionId, string answeringMachineDetectorId, Func<AnsweringMachineDetector, bool> validate, bool cascade) { throw new NotSupportedException(); }
        IEnumerable<ProcessorSummary> IAdminApi.GetProcessorsList(string authenticatedUser, out string ETag, bool allowOutdated) { throw new NotSupportedException(); }
        Processor IAdminApi.GetProcessor(string authenticatedUser, string processorId, bool allowOutdated) { throw new NotSupportedException(); }
        Processor IAdminApi.CreateProcessor(string authenticatedUser, string transactionId, ProcessorCreationData data) { throw new NotSupportedException(); }
        Processor IAdminApi.UpdateProcessor(string authenticatedUser, string transactionId, string processorId, ProcessorData data, Func<Processor, bool> validate) { throw new NotSupportedException(); }
        Processor IAdminApi.CreateOrReplaceProcessor(string authenticatedUser, string transactionId, string processorId, ProcessorCreationData data, Func<Processor, bool> validate) { throw new NotSupportedException(); }
        bool IAdminApi.DeleteProcessor(string authenticatedUser, string transactionId, string processorId, Func<Processor, bool> validate, bool cascade) { throw new NotSupportedException(); }
        IEnumerable<PlanningSummary> IAdminApi.GetPlanningsList(string authenticatedUser, out string ETag, bool allowOutdated) { throw new NotSupportedException(); }
        Planning IAdminApi.GetPlanning(string authenticatedUser, string planningId, bool allowOutdated) { throw new NotSupportedException(); }
        Planning IAdminApi.CreatePlanning(string authenticatedUser, string transactionId, PlanningCreationData data) { throw new NotSupportedException(); }
        Planning IAdminApi.UpdatePlanning(string authenticatedUser, string transactionId, string planningId, PlanningData data, Func<Planning, bool> validate) { throw new NotSupportedException(); }
        Planning IAdminApi.CreateOrReplacePlanning(string authenticatedUser, string transactionId, string planningId, PlanningCreationData data, Func<Planning, bool> validate) { throw new NotSupportedException(); }
        bool IAdminApi.DeletePlanning(string authenticatedUser, string transactionId, string planningId, Func<Planning, bool> validate, bool cascade) { throw new NotSupportedException(); }
        IEnumerable<NumberFormatSummary> IAdminApi.GetNumberFormatList(string authenticatedUser, out string ETag, bool allowOutdated) { throw new NotSupportedException(); }
        NumberFormat IAdminApi.GetNumberFormat(string authenticatedUser, string numberFormat, bool allowOutdated) { throw new NotSupportedException(); }
        IEnumerable<PlanningTimeSpanSummary> IAdminApi.GetPlanningTimeSpansList(string authenticatedUser, string planningId, out string ETag, bool allowOutdated) { throw new NotSupportedException(); }
        PlanningTimeSpan IAdminApi.GetPlanningTimeSpan(string authenticatedUser, string planningTimeSpanId, bool allowOutdated) { throw new NotSupportedException(); }
        PlanningTimeSpan IAdminApi.UpdatePlanningTimeSpan(string authenticatedUser, string transactionId, string planningTimeSpanId, PlanningTimeSpanData data, Func<PlanningTimeSpan, bool> validate) { throw new NotSupportedException(); }
        PlanningTimeSpan IAdminApi.CreateOrReplacePlanningTimeSpan(string authenticatedUser, string transactionId, string planningId, string planningTimeSpanId, PlanningTimeSpanCreationData data, Func<PlanningTimeSpan, bool> validate) { throw new NotSupportedException(); }
        bool IAdminApi.DeletePlanningTimeSpan(string authenticatedUser, string transactionId, string planningTimeSpanId, Func<PlanningTimeSpan, bool> validate) { throw new NotSupportedException(); }
        IEnumerable<PlanningSpecialDaySummary> IAdminApi.GetPlanningSpecialDaysList(string authenticatedUser, string planningId, out string ETag, bool allowOutdated) { throw new NotSupportedException(); }
        PlanningSpecialDay IAdminApi.GetPlanningSpecialDay(string authenticatedUser, string planningSpecialDayId, bool allowOutdated) { throw new NotSupportedException(); }
        PlanningSpecialDay IAdminApi.UpdatePlanningSpecialDay(string authenticatedUser, string transactionId, string planningSpecialDayId, PlanningSpecialDayData data, Func<PlanningSpecialDay, bool> validate) { throw new NotSupportedException(); }
        PlanningSpecialDay IAdminApi.CreateOrReplacePlanningSpecialDay(string authenticatedUser, string transactionId, string planningId, string planningSpecialDayId, PlanningSpecialDayCreationData data, Func<PlanningSpecialDay, bool> validate) { throw new NotSupportedException(); }
        bool IAdminApi.DeletePlanningSpecialDay(string authenticatedUser, string transactionId, string planningSpecialDayId, Func<PlanningSpecialDay, bool> validate) { throw new NotSupportedException(); }
        IEnumerable<PhoneSummary> IAdminApi.GetPhonesList(string authenticatedUser, out string ETag, bool allowOutdated) { throw new NotSupportedException(); }
        Phone IAdminApi.GetPhone(string authenticatedUser, string phoneId, bool allowOutdated) { throw new NotSupportedException(); }
        Phone IAdminApi.CreatePhone(string authenticatedUser, string transactionId, PhoneCreationData data) { throw new NotSupportedException(); }
        Phone IAdminApi.UpdatePhone(string authenticatedUser, string transactionId, string phoneId, PhoneData data, Func<Phone, bool> validate) { throw new NotSupportedException(); }
        Phone IAdminApi.CreateOrReplacePhone(string authenticatedUser, string transactionId, string phoneId, PhoneCreationData data, Func<Phone, bool> validate) { throw new NotSupportedException(); }
        bool IAdminApi.DeletePhone(string authenticatedUser, string transactionId, string phoneId, Func<Phone, bool> validate, bool cascade) { throw new NotSupportedException(); }
        IEnumerable<PluginSummary> IAdminApi.GetPluginsList(string authenticatedUser, out string ETag, bool allowOutdated) { throw new NotSupportedException(); }
        Plugin IAdminApi.GetPlugin(string authenticatedUser, string pluginId, bool allowOutdated) { throw new NotSupportedException(); }
        Plugin IAdminApi.UpdatePlugin(string authenticatedUser, string transactionId, string pluginId, PluginData data, Func<Plugin, bool> validate) { throw new NotSupportedException(); }
        IEnumerable<AddressBookSummary> IAdminApi.GetAddressBooksList(string authenticatedUser, out string ETag, bool allowOutdated) { throw new NotSupportedException(); }
        AddressBook IAdminApi.GetAddressBook(string authenticatedUser, string addressBookId, bool allowOutdated) { throw new NotSupportedException(); }
        AddressBook IAdminApi.CreateAddressBook(string authenticatedUser, string transactionId, AddressBookCreationData data) { throw new NotSupportedException(); }
        AddressBook IAdminApi.UpdateAddressBook(string authenticatedUser, string transactionId, string addressBookId, AddressBookData data, Func<AddressBook, bool> validate) { throw new NotSupportedException(); }
        AddressBook IAdminApi.CreateOrReplaceAddressBook(string authenticatedUser, string transactionId, string addressBookId, AddressBookCreationData data, Func<AddressBook, bool> validate) { throw new NotSupportedException(); }
        bool IAdminApi.DeleteAddressBook(string authenticatedUser, string transactionId, string addressBookId, Func<AddressBook, bool> validate, bool cascade) { throw new NotSupportedException(); }
        IEnumerable<AddressBookEntrySummary> IAdminApi.GetAddressBookEntrysList(string authenticatedUser, string addressbookId, out string ETag, bool allowOutdated) { throw new NotSupportedException(); }
        AddressBookEntry IAdminApi.GetAddressBookEntry(string authenticatedUser, string addressbookSpecialDayId, bool allowOutdated) { throw new NotSupportedException(); }
        AddressBookEntry IAdminApi.UpdateAddressBookEntry(string authenticatedUser, string transactionId, string addressbookSpecialDayId, AddressBookEntryData data, Func<AddressBookEntry, bool> validate) { throw new NotSupportedException(); }
        AddressBookEntry IAdminApi.CreateOrReplaceAddressBookEntry(string authenticatedUser, string transactionId, string addressbookId, string addressbookSpecialDayId, AddressBookEntryCreationData data, Func<AddressBookEntry, bool> validate) { throw new NotSupportedException(); }
        bool IAdminApi.DeleteAddressBookEntry(string authenticatedUser, string transactionId, string addressbookSpecialDayId, Func<AddressBookEntry, bool> validate) { throw new NotSupportedException(); }
        IEnumerable<RoleSummary> IAdminApi.GetRolesList(string authenticatedUser, out string ETag, bool allowOutdated) { throw new NotSupportedException(); }
        Role IAdminApi.GetRole(string authenticatedUser, string roleId, bool allowOutdated) { throw new NotSupportedException(); }
        Role IAdminApi.CreateRole(string authenticatedUser, string transactionId, RoleCreationData data) { throw new NotSupportedException(); }
        Role IAdminApi.UpdateRole(string authenticatedUser, string transactionId, string roleId, RoleData data, Func<Role, bool> validate) { throw new NotSupportedException(); }
        Role IAdminApi.CreateOrReplaceRole(string authenticatedUser, string transactionId, string roleId, RoleCreationData data, Func<Role, bool> validate) { throw new NotSupportedException(); }
        bool IAdminApi.DeleteRole(string authenticatedUser, string transactionId, string roleId, Func<Role, bool> validate, bool cascade) { throw new NotSupportedException(); }
        IEnumerable<UserRoleSummary> IAdminApi.GetUserRolesList(string authenticatedUser, string userId, out string ETag, bool allowOutdated) { throw new NotSupportedException(); }
        UserRole IAdminApi.GetUserRole(string authenticatedUser, string userId, string roleId, bool allowOutdated) { throw new NotSupportedException(); }
        UserRole IAdminApi.CreateUserRole(string authenticatedUser, string transactionId, string userId, string roleId) { throw new NotSupportedException(); }
        bool IAdminApi.DeleteUserRole(string authenticatedUser, string transactionId, string userId, string roleId, Func<UserRole, bool> validate) { throw new NotSupportedException(); }
        IEnumerable<RoleUserSummary> IAdminApi.GetRoleUsersList(string authenticatedUser, string roleId, out string ETag, bool allowOutdated) { throw new NotSupportedException(); }
        RoleUser IAdminApi.GetRoleUser(string authenticatedUser, string roleId, string userId, bool allowOutdated) { throw new NotSupportedException(); }
        RoleUser IAdminApi.CreateRoleUser(string authenticatedUser, string transactionId, string roleId, string userId) { throw new NotSupportedException(); }
        bool IAdminApi.DeleteRoleUser(string authenticatedUser, string roleId, string transactionId, string userId, Func<RoleUser, bool> validate) { throw new NotSupportedException(); }
        IEnumerable<PromptLinkSummary> IAdminApi.GetCampaignPromptsList(string authenticatedUser, string campaignId, out string ETag, bool allowOutdated) { throw new NotSupportedException(); }
        PromptLink IAdminApi.GetCampaignPrompt(string authenticatedUser, string campaignId, string promptId, bool allowOutdated) { throw new NotSupportedException(); }
        PromptLink IAdminApi.CreateCampaignPrompt(string authenticatedUser, string transactionId, string campaignId, string promptId) { throw new NotSupportedException(); }
        bool IAdminApi.DeleteCampaignPrompt(string authenticatedUser, string transactionId, string campaignId, string promptId, Func<PromptLink, bool> validate) { throw new NotSupportedException(); }
        IEnumerable<PromptLinkSummary> IAdminApi.GetActivityPromptsList(string authenticatedUser, string activityId, out string ETag, bool allowOutdated) { throw new NotSupportedException(); }
        PromptLink IAdminApi.GetActivityPrompt(string authenticatedUser, string activityId, string promptId, bool allowOutdated) { throw new NotSupportedException(); }
        PromptLink IAdminApi.CreateActivityPrompt(string authenticatedUser, string transactionId, string activityId, string promptId) { throw new NotSupportedException(); }
        bool IAdminApi.DeleteActivityPrompt(string authenticatedUser, string transactionId, string activityId, string promptId, Func<PromptLink, bool> validate) { throw new NotSupportedException(); }
        IEnumerable<PromptLinkSummary> IAdminApi.GetQueuePromptsList(string authenticatedUser, string queueId, out string ETag, bool allowOutdated) { throw new NotSupportedException(); }
        PromptLink IAdminApi.GetQueuePrompt(string authenticatedUser, string queueId, string promptId, bool allowOutdated) { throw new NotSupportedException(); }
        PromptLink IAdminApi.CreateQueuePrompt(string authenticatedUser, string transactionId, string queueId, string promptId) { throw new NotSupportedException(); }
        bool IAdminApi.DeleteQueuePrompt(string authenticatedUser, string transactionId, string queueId, string promptId, Func<PromptLink, bool> validate) { throw new NotSupportedException(); }
        IEnumerable<CampaignFieldSummary> IAdminApi.GetSystemFieldList(string authenticatedUser, out string ETag, bool allowOutdated) { throw new NotSupportedException(); }
        CampaignField IAdminApi.GetSystemField(string authenticatedUser, string systemFieldId, out string ETag, bool allowOutdated) { throw new NotSupportedException(); }
        DataSet IAdminApi.CampaignDataPreview(string authenticatedUser, string campaignId, int count, FilterNode data) { throw new NotSupportedException(); }
        Nullable<int> IAdminApi.CampaignDataCount(string authenticatedUser, string campaignId, FilterNode data) { throw new NotSupportedException(); }
        Nullable<int> IAdminApi.CampaignDataIncludeExclude(string authenticatedUser, string campaignId, FilterNode data, bool include) { throw new NotSupportedException(); }
        Nullable<int> IAdminApi.CampaignDataRecycle(string authenticatedUser, string campaignId, FilterNode data, string activityId) { throw new NotSupportedException(); }
        Nullable<int> IAdminApi.CampaignDataRemoveTimeConstraints(string authenticatedUser, string campaignId, FilterNode data) { throw new NotSupportedException(); }
        Nullable<int> IAdminApi.CampaignDataDelete(string authenticatedUser, string campaignId, FilterNode data) { throw new NotSupportedException(); }
        Nullable<int> IAdminApi.CampaignDataAnonymize(string authenticatedUser, string campaignId, AnonymizationSettings data) { throw new NotSupportedException(); }
        Nullable<int> IAdminApi.CampaignDataReaffectCB(string authenticatedUser, string campaignId, FilterNode data, string agentId) { throw new NotSupportedException(); }
        ImportResult IAdminApi.CampaignDataImport(string authenticatedUser, string campaignId, ImportSettings data) { throw new NotSupportedException(); }
    }
}
