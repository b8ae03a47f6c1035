namespace Belnolia.Api.Admin
{
    using System;
    using System.Xml;

    /// <summary>
    /// IApiUriBuilder
    /// 
    /// Supervisor Administration Api URI Builder Utility
    /// </summary>
    public interface IApiUriBuilder
    {
        /// <summary>
        /// Ides the Object
        /// </summary>
        /// <param name="strObjectContent">strObjectContent</param>
        /// <returns>object</returns>
        object ToObject(string strObjectContent);

        /// <summary>
        /// Ides a ToJson
        /// </summary>
        /// <param name="node">node</param>
        /// <returns>string</returns>
        string ToJson(XmlNode node);

        /// <summary>
        /// Ides ToXml
        /// </summary>
        /// <param name="str">str</param>
        /// <returns>string</returns>
        string ToXml(string str);

        /// <summary>
        /// Ides ExtractId
        /// </summary>
        /// <param name="uri">uri</param>
        /// <returns>string</returns>
        string ExtractId(Uri uri);

        /// <summary>
        /// Ides BuildUserUri
        /// </summary>
        /// <param name="userId">userId</param>
        /// <returns>Uri</returns>
        Uri BuildUserUri(string userId);

        /// <summary>
        /// Ides BuildAgentUri
        /// </summary>
        /// <param name="agentId">agentId</param>
        /// <returns>Uri</returns>
        Uri BuildAgentUri(string agentId);

        /// <summary>
        /// Ides BuildAddressBookUri
        /// </summary>
        /// <param name="addressBookId">addressBookId</param>
        /// <returns>Uri</returns>
        Uri BuildAddressBookUri(string addressBookId);

        /// <summary>
        /// Ides BuildUserProfileUri
        /// </summary>
        /// <param name="userProfileId">userProfileId</param>
        /// <returns>Uri</returns>
        Uri BuildUserProfileUri(string userProfileId);

        /// <summary>
        /// Ides BuildAgentSkillUri
        /// </summary>
        /// <param name="agentId">agentId</param>
        /// <param name="skillId">skillId</param>
        /// <returns>Uri</returns>
        Uri BuildAgentSkillUri(string agentId, string skillId);

        /// <summary>
        /// Ides BuildSkillUri
        /// </summary>
        /// <param name="skillId">skillId</param>
        /// <returns>Uri</returns>
        Uri BuildSkillUri(string skillId);

        /// <summary>
        /// Ides BuildAgentLanguageUri
        /// </summary>
        /// <param name="agentId">agentId</param>
        /// <param name="languageId">languageId</param>
        /// <returns>Uri</returns>
        Uri BuildAgentLanguageUri(string agentId, string languageId);

        /// <summary>
        /// Ides BuildLanguageUri
        /// </summary>
        /// <param name="languageId">languageId</param>
        /// <returns>Uri</returns>
        Uri BuildLanguageUri(string languageId);

        /// <summary>
        /// Ides BuildTransactionUri
        /// </summary>
        /// <param name="transactionId">transactionId</param>
        /// <returns>Uri</returns>
        Uri BuildTransactionUri(string transactionId);

        /// <summary>
        /// Ides BuildPauseUri
        /// </summary>
        /// <param name="pauseId">pauseId</param>
        /// <returns>Uri</returns>
        Uri BuildPauseUri(string pauseId);

        /// <summary>
        /// Ides BuildPauseGroupUri
        /// </summary>
        /// <param name="pauseGroupId">pauseGroupId</param>
        /// <returns>Uri</returns>
        Uri BuildPauseGroupUri(string pauseGroupId);

        /// <summary>
        /// Ides BuildAgentTeamUri
        /// </summary>
        /// <param name="agentId">agentId</param>
        /// <param name="teamId">teamId</param>
        /// <returns>Uri</returns>
        Uri BuildAgentTeamUri(string agentId, string teamId);

        /// <summary>
        /// Ides BuildTeamUri
        /// </summary>
        /// <param name="teamId">teamId</param>
        /// <returns>Uri</returns>
        Uri BuildTeamUri(string teamId);

        /// <summary>
        /// Ides BuildCampaignUri
        /// </summary>
        /// <param name="campaignId">campaignId</param>
        /// <returns>Uri</returns>
        Uri BuildCampaignUri(string campaignId);

        /// <summary>
        /// Ides BuildSecurityContextUri
        /// </summary>
        /// <param name="securityContextId">securityContextId</param>
        /// <returns>Uri</returns>
        Uri BuildSecurityContextUri(string securityContextId);

        /// <summary>
        /// Ides BuildQueueUri
        /// </summary>
        /// <param name="queueId">queueId</param>
        /// <returns>Uri</returns>
        Uri BuildQueueUri(string queueId);

        /// <summary>
        /// Ides BuildQueueTeamUri
        /// </summary>
        /// <param name="queueId">queueId</param>
        /// <param name="teamId">teamId</param>
        /// <returns>Uri</returns>
        Uri BuildQueueTeamUri(string queueId, string teamId);

        /// <summary>
        /// Ides BuildAppointmentsContextUri
        /// </summary>
        /// <param name="appointmentsContextId">appointmentsContextId</param>
        /// <returns>Uri</returns>
        Uri BuildAppointmentsContextUri(string appointmentsContextId);

        /// <summary>
        /// Ides BuildNumberFormatUri
        /// </summary>
        /// <param name="numberFormatId">numberFormatId</param>
        /// <returns>Uri</returns>
        Uri BuildNumberFormatUri(string numberFormatId);

        /// <summary>
        /// Ides BuildGDPRProviderUri
        /// </summary>
        /// <param name="GDPRProviderId">GDPRProviderId</param>
        /// <returns>Uri</returns>
        Uri BuildGDPRProviderUri(string GDPRProviderId);

        /// <summary>
        /// Ides BuildCampaignFieldUri
        /// </summary>
        /// <param name="campaignId">campaignId</param>
        /// <param name="fieldId">fieldId</param>
        /// <returns>Uri</returns>
        Uri BuildCampaignFieldUri(string campaignId, string fieldId);

        /// <summary>
        /// Ides BuildInboundActivityUri
        /// </summary>
        /// <param name="campaignId">campaignId</param>
        /// <param name="activityId">activityId</param>
        /// <returns>Uri</returns>
        Uri BuildInboundActivityUri(string campaignId, string activityId);

        /// <summary>
        /// Ides BuildOutboundActivityUri
        /// </summary>
        /// <param name="campaignId">campaignId</param>
        /// <param name="activityId">activityId</param>
        /// <returns>Uri</returns>
        Uri BuildOutboundActivityUri(string campaignId, string activityId);

        /// <summary>
        /// Ides BuildProcessorUri
        /// </summary>
        /// <param name="processorId">processorId</param>
        /// <returns>Uri</returns>
        Uri BuildProcessorUri(string processorId);

        /// <summary>
        /// Ides BuildScriptUri
        /// </summary>
        /// <param name="scriptId">scriptId</param>
        /// <returns>Uri</returns>
        Uri BuildScriptUri(string scriptId);

        /// <summary>
        /// Ides BuildQualificationUri
        /// </summary>
        /// <param name="qualificationId">qualificationId</param>
        /// <returns>Uri</returns>
        Uri BuildQualificationUri(string qualificationId);

        /// <summary>
        /// Ides BuildPromptUri
        /// </summary>
        /// <param name="promptId">promptId</param>
        /// <returns>Uri</returns>
        Uri BuildPromptUri(string promptId);

        /// <summary>
        /// Ides BuildWaitMusicProcessorUri
        /// </summary>
        /// <param name="waitMusicProcessorId">waitMusicProcessorId</param>
        /// <returns>Uri</returns>
        Uri BuildWaitMusicProcessorUri(string waitMusicProcessorId);

        /// <summary>
        /// Ides BuildAnsweringMachineDetectorUri
        /// </summary>
        /// <param name="amdId">amdId</param>
        /// <returns>Uri</returns>
        Uri BuildAnsweringMachineDetectorUri(string amdId);

        /// <summary>
        /// Ides BuildLocationUri
        /// </summary>
        /// <param name="locationId">locationId</param>
        /// <returns>Uri</returns>
        Uri BuildLocationUri(string locationId);

        /// <summary>
        /// Ides BuildResourceUri
        /// </summary>
        /// <param name="resourceId">resourceId</param>
        /// <returns>Uri</returns>
        Uri BuildResourceUri(string resourceId);

        /// <summary>
        /// Ides BuildCarrierUri
        /// </summary>
        /// <param name="carrierId">carrierId</param>
        /// <returns>Uri</returns>
        Uri BuildCarrierUri(string carrierId);

        /// <summary>
        /// Ides BuildNumberingPlanEntryUri
        /// </summary>
        /// <param name="carrierId">carrierId</param>
        /// <param name="numberingPlanEntry">numberingPlanEntry</param>
        /// <returns>Uri</returns>
        Uri BuildNumberingPlanEntryUri(string carrierId, string numberingPlanEntry);

        /// <summary>
        /// Ides BuildCallbackRulesetUri
        /// </summary>
        /// <param name="callbackRulesId">callbackRulesId</param>
        /// <returns>Uri</returns>
        Uri BuildCallbackRulesetUri(string callbackRulesId);

        /// <summary>
        /// Ides BuildCarrierResourceUri
        /// </summary>
        /// <param name="carrierId">carrierId</param>
        /// <param name="resourceId">resourceId</param>
        /// <returns>Uri</returns>
        Uri BuildCarrierResourceUri(string carrierId, string resourceId);

        /// <summary>
        /// Ides BuildResourceCarrierUri
        /// </summary>
        /// <param name="resourceId">resourceId</param>
        /// <param name="carrierId">carrierId</param>
        /// <returns>Uri</returns>
        Uri BuildResourceCarrierUri(string resourceId, string carrierId);

        /// <summary>
        /// Ides BuildLocationResourceUri
        /// </summary>
        /// <param name="locationId">locationId</param>
        /// <param name="resourceId">resourceId</param>
        /// <returns>Uri</returns>
        Uri BuildLocationResourceUri(string locationId, string resourceId);

        /// <summary>
        /// Ides BuildTransportCostUri
        /// </summary>
        /// <param name="locationId">locationId</param>
        /// <param name="relatedLocationId">relatedLocationId</param>
        /// <returns>Uri</returns>
        Uri BuildTransportCostUri(string locationId, string relatedLocationId);

        /// <summary>
        /// Ides BuildPromptChildUri
        /// </summary>
        /// <param name="promptId">promptId</param>
        /// <param name="childId">childId</param>
        /// <returns>Uri</returns>
        Uri BuildPromptChildUri(string promptId, string childId);

        /// <summary>
        /// Ides BuildWorkflowUri
        /// </summary>
        /// <param name="workflowId">workflowId</param>
        /// <returns>Uri</returns>
        Uri BuildWorkflowUri(string workflowId);

        /// <summary>
        /// Ides BuildPlanningUri
        /// </summary>
        /// <param name="planningId">planningId</param>
        /// <returns>Uri</returns>
        Uri BuildPlanningUri(string planningId);

        /// <summary>
        /// Ides BuildPlanningTimeSpanUri
        /// </summary>
        /// <param name="planningId">planningId</param>
        /// <param name="planningTimeSpanId">planningTimeSpanId</param>
        /// <returns>Uri</returns>
        Uri BuildPlanningTimeSpanUri(string planningId, string planningTimeSpanId);

        /// <summary>
        /// Ides BuildPlanningSpecialDayUri
        /// </summary>
        /// <param name="planningId">planningId</param>
        /// <param name="planningSpecialDayId">planningSpecialDayId</param>
        /// <returns>Uri</returns>
        Uri BuildPlanningSpecialDayUri(string planningId, string planningSpecialDayId);

        /// <summary>
        /// Ides BuildPhoneUri
        /// </summary>
        /// <param name="phoneId">phoneId</param>
        /// <returns>Uri</returns>
        Uri BuildPhoneUri(string phoneId);

        /// <summary>
        /// Ides BuildAddressBookEntryUri
        /// </summary>
        /// <param name="addressBookId">addressBookId</param>
        /// <param name="addressBookEntryId">addressBookEntryId</param>
        /// <returns>Uri</returns>
        Uri BuildAddressBookEntryUri(string addressBookId, string addressBookEntryId);

        /// <summary>
        /// Ides BuildUserRoleUri
        /// </summary>
        /// <param name="userId">userId</param>
        /// <param name="roleId">roleId</param>
        /// <returns>Uri</returns>
        Uri BuildUserRoleUri(string userId, string roleId);

        /// <summary>
        /// Ides BuildRoleUri
        /// </summary>
        /// <param name="roleId">roleId</param>
        /// <returns>Uri</returns>
        Uri BuildRoleUri(string roleId);

        /// <summary>
        /// Ides BuildPluginUri
        /// </summary>
        /// <param name="pluginId">pluginId</param>
        /// <returns>Uri</returns>
        Uri BuildPluginUri(string pluginId);

        /// <summary>
        /// Ides BuildSystemFieldUri
        /// </summary>
        /// <param name="numberFormatId">numberFormatId</param>
        /// <returns>Uri</returns>
        Uri BuildSystemFieldUri(string numberFormatId);
    }
}
