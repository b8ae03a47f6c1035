/*
 * Resolves prompts and their language variants, reads defaults from the first Settings entry,
 * combines recording options across settings, activity and campaign, adds campaigns, and answers
 * permission questions for agents, supervisors and other roles. Prompt lookups go through
 * GetPrompt and pick among a prompt and its RelatedPrompts. Settings getters swallow exceptions
 * and fall back to fixed defaults. The role checks resolve a Right by id through GetRight, then
 * match entries of ff and fg by AgentId, RoleId and RightId while holding the reader lock mLock.
 * Supervisor rights on agents and queues are derived from rights on their linked teams before the
 * object's own supervisor right is consulted.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ZalriRex;
using Belnolia.Client;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Data;

namespace ZalriRex.Admin
{
    public partial class AdminAccess
    {
        #region Methods

        #region Public Methods


        /// <summary>
        /// Returns true unless the activity demands team membership for targeted callbacks; in that
        /// case the agent must belong to some team with a cross point on the activity's queue. An
        /// unknown agent or activity also yields true, so only a found activity with the flag set
        /// can refuse. Example: activity queue Q1, agent in team A (cross point Q2) and team B
        /// (cross points Q1, Q3) gives true at B's first cross point.
        /// </summary>
        public bool IsTargetedCallbackCompatible(string agentId, string activityId)
        {
            Agent currentAgent = GetAgent(agentId);
            OutboundActivity currentActivity = GetOutboundActivity(activityId);

            // Both lookups must succeed before the team rule is applied at all.
            if (currentActivity != null && currentAgent != null)
            {
                if (currentActivity.TargetedCallbacksRequireTeamMembership)
                {
                    string campaignQueue = currentActivity.QueueId;

                    for (int i = 0; i < currentAgent.AgentTeams.Count; i++)
                    {

                        for (int j = 0; j < currentAgent.AgentTeams[i].Team.CrossPoints.Count; j++)
                        {
                            // Queue ids are compared with string.Equals, so matching is exact and
                            // case-sensitive.
                            if (currentAgent.AgentTeams[i].Team.CrossPoints[j].QueueId.Equals(campaignQueue))
                            {
                                return true;
                            }
                        }
                    }

                    // Reached only when the flag is set and no cross point of any of the agent's
                    // teams matched, which includes an agent with no teams.
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// Same rule as the two-argument overload, but only the agent's teams whose Id appears in
        /// teams are counted. A null teams array makes every team ineligible, so the result is
        /// false when membership is required. When membership is not required, teams is never read
        /// and the result is true. Example: agent in teams A and B, only B crosses the queue, teams
        /// = { A } gives false.
        /// </summary>
        public bool IsTargetedCallbackCompatible(string agentId, string activityId, string[] teams)
        {
            Agent currentAgent = GetAgent(agentId);
            OutboundActivity currentActivity = GetOutboundActivity(activityId);

            if (currentActivity != null && currentAgent != null)
            {
                if (currentActivity.TargetedCallbacksRequireTeamMembership)
                {
                    string campaignQueue = currentActivity.QueueId;

                    for (int i = 0; i < currentAgent.AgentTeams.Count; i++)
                    {
                        for (int j = 0; j < currentAgent.AgentTeams[i].Team.CrossPoints.Count; j++)
                        {
                            // A team outside teams contributes none of its cross points. Contains
                            // is the LINQ extension on the array and uses exact string equality.
                            if (teams != null && teams.Contains(currentAgent.AgentTeams[i].Team.Id))
                            {
                                if (currentAgent.AgentTeams[i].Team.CrossPoints[j].QueueId.Equals(campaignQueue))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Maps a prompt id to the relative path of the variant chosen by CheckPrompt. When IsV2 is
        /// false, or no prompt is found, the input string is returned unchanged, so an unresolved
        /// value passes through as is.
        /// </summary>
        public string CheckPath(string strPrompt, string language)
        {
            if (IsV2)
            {
                Prompt prompt = CheckPrompt(strPrompt, language);
                if (prompt != null)
                {
                    return prompt.RelativePath;
                }
            }
            return strPrompt;

        }
        /// <summary>
        /// Chooses which prompt to use among a prompt and its RelatedPrompts for a language.
        /// Returns null when IsV2 is false, and returns the GetPrompt result, possibly null, when
        /// the prompt is missing or has no related prompts. Otherwise it builds a candidate list:
        /// the parent if its language matches, plus each child past the Created state whose
        /// language matches. With no candidate the parent is returned, with one candidate that one,
        /// and with several a random pick.
        /// </summary>
        public Prompt CheckPrompt(string strPrompt, string language)
        {
            if (IsV2)
            {
                Prompt prompt = GetPrompt(strPrompt);
                if (prompt != null)
                {
                    // A prompt with no related prompts is returned as is, whatever its language or
                    // state.
                    if (prompt.RelatedPrompts.Count == 0)
                        return prompt;
                    else
                    {


                        List<Prompt> prompts = new List<Prompt>();

                        // With no language requested, only prompts without a language of their own
                        // qualify; a parent that has a language is not a candidate here.
                        if (string.IsNullOrEmpty(language))
                        {
                            if (string.IsNullOrEmpty(prompt.Language))
                            {
                                prompts.Add(prompt);
                            }

                            foreach (Prompt childPrompt in prompt.RelatedPrompts)
                            {
                                // Children whose state does not compare greater than
                                // PromptState.Created are skipped; the parent is not subject to
                                // this state check.
                                if (childPrompt.State > PromptState.Created)
                                {
                                    if (string.IsNullOrEmpty(childPrompt.Language))
                                    {
                                        prompts.Add(childPrompt);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Only the text before the first space is compared, so a requested "fr
                            // FR" matches prompts whose Language is exactly "fr". A value with no
                            // space is used whole.
                            string prompLanguage = language.Split(' ')[0];
                            if (prompLanguage.Equals(prompt.Language))
                            {
                                prompts.Add(prompt);
                            }
                            foreach (Prompt childPrompt in prompt.RelatedPrompts)
                            {
                                if (childPrompt.State > PromptState.Created)
                                {
                                    if (prompLanguage.Equals(childPrompt.Language))
                                    {
                                        prompts.Add(childPrompt);
                                    }
                                }
                            }
                        }

                        // No variant matched the language, so the parent itself is returned even
                        // if its language differs.
                        if (prompts.Count == 0)
                        {
                            return prompt;
                        }

                        if (prompts.Count == 1)
                        {
                            return prompts[0];
                        }

                        // A new Random is created per call and Next(n) returns 0 to n-1, so each
                        // candidate has an equal chance. Example: parent plus two matching
                        // children gives each a one-in-three chance.
                        return prompts[(new Random()).Next(prompts.Count)];
                    }
                }
                return prompt;
            }
            return null;

        }
        /// <summary>
        /// Returns the text to present for a prompt on the given media. It selects among the prompt
        /// and its language variants like CheckPrompt, with two differences: it does not check
        /// IsV2, and a candidate must also carry text usable for the media. Returns an empty string
        /// when the prompt is not found or the chosen prompt has no usable text.
        /// </summary>
        public string GetPromptText(string strPrompt, MediaType media, string language)
        {
            Prompt prompt = GetPrompt(strPrompt);
            if (prompt != null)
            {
                // Without related prompts the parent is used directly, and only its text fields
                // are tested further below.
                if (prompt.RelatedPrompts.Count != 0)
                {

                    List<Prompt> prompts = new List<Prompt>();

                    if (string.IsNullOrEmpty(language))
                    {
                        if (string.IsNullOrEmpty(prompt.Language))
                        {
                            // A prompt qualifies if it has generic text, or asynchronous text
                            // while media includes eM_INTERNET, or synchronous text while media
                            // includes eM_PHONE. Media is tested as a bit set, so a value with
                            // both bits lets either text count.
                            if (!string.IsNullOrEmpty(prompt.GenericTextContent)
                                || (!string.IsNullOrEmpty(prompt.AsynchronousTextContent) && (media & MediaType.eM_INTERNET) == MediaType.eM_INTERNET)
                                || (!string.IsNullOrEmpty(prompt.SynchronousTextContent) && (media & MediaType.eM_PHONE) == MediaType.eM_PHONE))
                                prompts.Add(prompt);
                        }

                        foreach (Prompt childPrompt in prompt.RelatedPrompts)
                        {
                            if (childPrompt.State > PromptState.Created)
                            {
                                if (string.IsNullOrEmpty(childPrompt.Language))
                                {
                                    // This is the inverse of the qualification test, written as a
                                    // skip: a child with no generic text and no text for any
                                    // requested media bit is passed over.
                                    if (string.IsNullOrEmpty(childPrompt.GenericTextContent)
                                        && (string.IsNullOrEmpty(childPrompt.AsynchronousTextContent) || (media & MediaType.eM_INTERNET) != MediaType.eM_INTERNET)
                                        && (string.IsNullOrEmpty(childPrompt.SynchronousTextContent) || (media & MediaType.eM_PHONE) != MediaType.eM_PHONE))
                                        continue;

                                    prompts.Add(childPrompt);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Same first-token language match as in CheckPrompt.
                        string prompLanguage = language.Split(' ')[0];
                        if (prompLanguage.Equals(prompt.Language))
                        {
                            if (!string.IsNullOrEmpty(prompt.GenericTextContent)
                                || (!string.IsNullOrEmpty(prompt.AsynchronousTextContent) && (media & MediaType.eM_INTERNET) == MediaType.eM_INTERNET)
                                || (!string.IsNullOrEmpty(prompt.SynchronousTextContent) && (media & MediaType.eM_PHONE) == MediaType.eM_PHONE))
                                prompts.Add(prompt);
                        }
                        foreach (Prompt childPrompt in prompt.RelatedPrompts)
                        {
                            if (childPrompt.State > PromptState.Created)
                            {
                                if (prompLanguage.Equals(childPrompt.Language))
                                {
                                    if (!string.IsNullOrEmpty(childPrompt.GenericTextContent)
                                        || (!string.IsNullOrEmpty(childPrompt.AsynchronousTextContent) && (media & MediaType.eM_INTERNET) == MediaType.eM_INTERNET)
                                        || (!string.IsNullOrEmpty(childPrompt.SynchronousTextContent) && (media & MediaType.eM_PHONE) == MediaType.eM_PHONE))
                                        prompts.Add(childPrompt);
                                }
                            }
                        }
                    }

                    // With no qualifying candidate, prompt stays the parent, and the text
                    // selection below may still find nothing and return an empty string.
                    if (prompts.Count > 0)
                    {
                        if (prompts.Count == 1)
                        {
                            prompt = prompts[0];
                        }
                        else
                        {
                            prompt = prompts[(new Random()).Next(prompts.Count)];
                        }
                    }
                }

                // Text priority is asynchronous for internet, then synchronous for phone, then
                // generic. Example: media with both eM_INTERNET and eM_PHONE and a prompt holding
                // both texts returns the asynchronous text. Phone-only media skips to the
                // synchronous text, then to the generic text.
                if (!string.IsNullOrEmpty(prompt.AsynchronousTextContent) && (media & MediaType.eM_INTERNET) == MediaType.eM_INTERNET)
                {
                    return prompt.AsynchronousTextContent;
                }
                if (!string.IsNullOrEmpty(prompt.SynchronousTextContent) && (media & MediaType.eM_PHONE) == MediaType.eM_PHONE)
                {
                    return prompt.SynchronousTextContent;
                }

                if (!string.IsNullOrEmpty(prompt.GenericTextContent))
                {
                    return prompt.GenericTextContent;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Applies the same variant selection as CheckPrompt but returns the chosen prompt's Id.
        /// Returns null when IsV2 is false or the prompt is not found. When no variant matches, it
        /// returns the parent's Id.
        /// </summary>
        public string GetMohClass(string strPrompt, string language)
        {
            if (IsV2)
            {
                Prompt prompt = GetPrompt(strPrompt);
                if (prompt != null)
                {
                    // With no related prompts, the parent's Id is returned regardless of language.
                    if (prompt.RelatedPrompts.Count == 0)
                        return prompt.Id;
                    else
                    {
                        List<string> prompts = new List<string>();

                        if (string.IsNullOrEmpty(language))
                        {
                            if (string.IsNullOrEmpty(prompt.Language))
                            {
                                prompts.Add(prompt.Id);
                            }

                            foreach (Prompt childPrompt in prompt.RelatedPrompts)
                            {
                                if (childPrompt.State > PromptState.Created)
                                {
                                    if (string.IsNullOrEmpty(childPrompt.Language))
                                    {
                                        prompts.Add(childPrompt.Id);
                                    }
                                }
                            }
                        }
                        else
                        {
                            string prompLanguage = language.Split(' ')[0];
                            if (prompLanguage.Equals(prompt.Language))
                            {
                                prompts.Add(prompt.Id);
                            }

                            foreach (Prompt childPrompt in prompt.RelatedPrompts)
                            {
                                if (childPrompt.State > PromptState.Created)
                                {
                                    if (prompLanguage.Equals(childPrompt.Language))
                                    {
                                        prompts.Add(childPrompt.Id);
                                    }
                                }
                            }
                        }

                        // No variant matched the language, so the parent's Id is returned.
                        if (prompts.Count == 0)
                        {
                            return prompt.Id;
                        }

                        if (prompts.Count == 1)
                        {
                            return prompts[0];
                        }

                        return prompts[(new Random()).Next(prompts.Count)];
                    }

                }
            }
            return null;
        }

        /// <summary>
        /// The settings getters from here on read the first Settings entry. An empty array, or any
        /// exception such as a null Settings, yields the getter's fixed default, which is null
        /// here.
        /// </summary>
        public string ManualCallsScript
        {
            get
            {
                try
                {
                    if (this.Settings.Length > 0)
                        return this.Settings[0].Script;
                }
                catch (Exception)
                { }

                return null;
            }
        }
        /// <summary>
        /// Same guarded read of Settings[0]; null when settings are unavailable.
        /// </summary>
        public Preprocessor ManualCallsPredefindedScript
        {
            get
            {
                try
                {
                    if (this.Settings.Length > 0)
                        return this.Settings[0].PredefinedScript;
                }
                catch (Exception)
                { }

                return null;
            }
        }
        /// <summary>
        /// Same guarded read; null when settings are unavailable.
        /// </summary>
        public string ManualCallsScriptParams
        {
            get
            {
                try
                {
                    if (this.Settings.Length > 0)
                        return this.Settings[0].ScriptParams;
                }
                catch (Exception)
                { }

                return null;
            }
        }
        /// <summary>
        /// Same guarded read; null when settings are unavailable.
        /// </summary>
        public string GlobalWorkflow
        {
            get
            {
                try
                {
                    if (this.Settings.Length > 0)
                        return this.Settings[0].Workflow;
                }
                catch (Exception)
                { }

                return null;
            }
        }
        /// <summary>
        /// Same guarded read; null when settings are unavailable.
        /// </summary>
        public string DefaultOriginator
        {
            get
            {
                try
                {
                    if (this.Settings.Length > 0)
                        return this.Settings[0].Originator;
                }
                catch (Exception)
                { }

                return null;
            }
        }
        /// <summary>
        /// Falls back to -1 rather than 0 when settings are unavailable.
        /// </summary>
        public int DefaultCongestionRatioAlertThreshold
        {
            get
            {
                try
                {
                    if (this.Settings.Length > 0)
                        return this.Settings[0].CongestionRatioAlertThreshold;
                }
                catch (Exception)
                { }

                return -1;
            }
        }
        /// <summary>
        /// Falls back to -1 rather than 0 when settings are unavailable.
        /// </summary>
        public int DefaultCongestionRatioWarningThreshold
        {
            get
            {
                try
                {
                    if (this.Settings.Length > 0)
                        return this.Settings[0].CongestionRatioWarningThreshold;
                }
                catch (Exception)
                { }

                return -1;
            }
        }
        /// <summary>
        /// Virtual, so a subclass can replace the settings lookup; falls back to 0.
        /// </summary>
        public virtual int InboundAutoReadyDelay
        {
            get
            {
                try
                {
                    if (this.Settings.Length > 0)
                        return this.Settings[0].InboundAutoReadyDelay;
                }
                catch (Exception)
                { }

                return 0;
            }
        }
        /// <summary>
        /// Virtual; falls back to 0 when settings are unavailable.
        /// </summary>
        public virtual int OutboundAutoReadyDelay
        {
            get
            {
                try
                {
                    if (this.Settings.Length > 0)
                        return this.Settings[0].OutboundAutoReadyDelay;
                }
                catch (Exception)
                { }

                return 0;
            }
        }
        /// <summary>
        /// The fallback is false rather than null, but a null WrapupExtendable stored in
        /// Settings[0] is returned as null, so callers still see all three values.
        /// </summary>
        public bool? WrapupExtendable
        {
            get
            {
                try
                {
                    if (this.Settings.Length > 0)
                        return this.Settings[0].WrapupExtendable;
                }
                catch (Exception)
                { }

                return false;
            }
        }
        /// <summary>
        /// Raw integer behind AddressBookOptions; 0 when settings are unavailable.
        /// </summary>
        public int AddressBookOptionsValue
        {
            get
            {
                try
                {
                    if (this.Settings.Length > 0)
                        return this.Settings[0].AddressBookOptionsValue;
                }
                catch (Exception)
                { }
                return 0;
            }
        }
        /// <summary>
        /// Raw integer behind AddressBookDefaultActivityClosedBehavior; 0 when settings are
        /// unavailable.
        /// </summary>
        public int AddressBookDefaultActivityClosedBehaviorValue
        {
            get
            {
                try
                {
                    if (this.Settings.Length > 0)
                        return this.Settings[0].AddressBookActivityClosedBehaviorValue;
                }
                catch (Exception)
                { }
                return 0;
            }
        }
        /// <summary>
        /// Casts the stored integer to the enum, and C# performs no range check on the cast. An
        /// undefined value stays a plain number typed as the enum, and the 0 fallback becomes the
        /// enum's zero value.
        /// </summary>
        public AddressBookActivityClosedBehavior AddressBookDefaultActivityClosedBehavior
        {
            get
            {
                return (AddressBookActivityClosedBehavior)this.AddressBookDefaultActivityClosedBehaviorValue;
            }

        }
        /// <summary>
        /// Same guarded read; null when settings are unavailable.
        /// </summary>
        public string AddressBookId
        {
            get
            {
                try
                {
                    if (this.Settings.Length > 0)
                        return this.Settings[0].AddressBookId;
                }
                catch (Exception)
                { }
                return null;
            }
        }
        /// <summary>
        /// Same integer-to-enum cast as above, applied to AddressBookOptionsValue.
        /// </summary>
        public AddressBookOption AddressBookOptions
        {
            get
            {
                return (AddressBookOption)this.AddressBookOptionsValue;
            }
        }
        /// <summary>
        /// Falls back to 0 when settings are unavailable.
        /// </summary>
        public int WrapupTime
        {
            get
            {
                try
                {
                    if (this.Settings.Length > 0)
                        return this.Settings[0].WrapupTime;
                }
                catch (Exception)
                { }
                return 0;
            }
        }
        /// <summary>
        /// Falls back to 0 when settings are unavailable.
        /// </summary>
        public int KeepRecording
        {
            get
            {
                try
                {
                    if (this.Settings.Length > 0)
                        return this.Settings[0].KeepRecording;
                }
                catch (Exception)
                { }
                return 0;
            }
        }
        /// <summary>
        /// Virtual; falls back to PostWrapupOption.None.
        /// </summary>
        public virtual PostWrapupOption AllowedPostWrapupOptions
        {
            get
            {
                try
                {
                    if (this.Settings.Length > 0)
                        return this.Settings[0].AllowedPostWrapupOptions;
                }
                catch (Exception)
                { }
                return PostWrapupOption.None;
            }
        }
        /// <summary>
        /// Virtual; falls back to PostWrapupOption.None.
        /// </summary>
        public virtual PostWrapupOption DeniedPostWrapupOptions
        {
            get
            {
                try
                {
                    if (this.Settings.Length > 0)
                        return this.Settings[0].DeniedPostWrapupOptions;
                }
                catch (Exception)
                { }
                return PostWrapupOption.None;
            }
        }
        /// <summary>
        /// Combines the automatic-recording setting of settings, activity and campaign, each of
        /// which is nullable. A null level is ignored, a false at any level forces false, and a
        /// true takes effect only when no earlier level set a value. Example: settings null,
        /// activity true, campaign false gives false. Settings true with activity and campaign null
        /// gives true. All null gives false.
        /// </summary>
        public bool RecordingNeeded(string activityid)
        {
            bool? needed = null;
            needed = this.Settings[0].AutomaticRecording;
            if (!string.IsNullOrEmpty(activityid))
            {
                IActivity currentActivity = null;
                currentActivity = GetActivity(activityid);
                if (currentActivity != null)
                {
                    if (currentActivity.AutomaticRecording != null)
                    {
                        if (needed != null)
                        {
                            // A true activity value keeps whatever settings decided; only a false
                            // value overrides it.
                            needed = currentActivity.AutomaticRecording.Value ? needed : false;
                        }
                        else
                        {
                            needed = currentActivity.AutomaticRecording;
                        }
                    }

                    // campaignid for this activity
                    if (!string.IsNullOrEmpty(currentActivity.CampaignId))
                    {
                        // The campaign is reached only through the activity's CampaignId, so
                        // without an activity id no campaign is considered.
                        Campaign currentCampaign = GetCampaign(currentActivity.CampaignId);
                        if (currentCampaign != null)
                        {
                            if (currentCampaign.AutomaticRecording != null)
                            {
                                if (needed != null)
                                {
                                    needed = currentCampaign.AutomaticRecording.Value ? needed : false;
                                }
                                else
                                {
                                    needed = currentCampaign.AutomaticRecording.Value;
                                }
                            }
                        }
                    }
                }
            }
            // When no level set any value, recording is off.
            return needed != null ? needed.Value : false;
        }

        /// <summary>
        /// Combines the screen-recording modes of settings, activity and the activity's campaign.
        /// PowerOnly at any level wins. If all three levels are Unknown, the result is also
        /// PowerOnly. Otherwise the mode with the largest underlying integer value among the three
        /// is returned.
        /// </summary>
        public ScreenRecorderMode ScreenRecorderMode(string activityid)
        {
            ScreenRecorderMode settingsMode = this.Settings[0].ScreenRecording;
            // These stay 0 when the activity or campaign is not found, so a missing level takes
            // part in the maximum as the enum's zero value.
            ScreenRecorderMode activityMode = 0;
            ScreenRecorderMode campaignMode = 0;

            // activityid argument
            if (!string.IsNullOrEmpty(activityid))
            {
                IActivity currentActivity = null;
                currentActivity = GetActivity(activityid);
                if (currentActivity != null)
                {
                    // Activity mode is taken as is; unlike AutomaticRecording it has no null state
                    // here.
                    activityMode = currentActivity.ScreenRecording;
                    // campaignid for this activity
                    if (!string.IsNullOrEmpty(currentActivity.CampaignId))
                    {
                        Campaign currentCampaign = GetCampaign(currentActivity.CampaignId);
                        if (currentCampaign != null)
                        {
                            campaignMode = currentCampaign.ScreenRecording;
                        }
                    }
                }
            }

            // PowerOnly is checked first, so it beats any mode with a larger numeric value.
            if (campaignMode == Belnolia.Client.ScreenRecorderMode.PowerOnly || activityMode == Belnolia.Client.ScreenRecorderMode.PowerOnly || settingsMode == Belnolia.Client.ScreenRecorderMode.PowerOnly)
            {
                return Belnolia.Client.ScreenRecorderMode.PowerOnly;
            }

            // When no level specifies a mode, PowerOnly is the result as well.
            if (campaignMode == Belnolia.Client.ScreenRecorderMode.Unknown && activityMode == Belnolia.Client.ScreenRecorderMode.Unknown && settingsMode == Belnolia.Client.ScreenRecorderMode.Unknown)
            {
                return Belnolia.Client.ScreenRecorderMode.PowerOnly;
            }

            // Relies on the numeric order of the enum members: the level with the larger integer
            // value wins. Example: a campaign mode numerically above the settings mode overrides
            // it, whichever level is more specific.
            return (Belnolia.Client.ScreenRecorderMode)(Math.Max((int)campaignMode, Math.Max((int)activityMode, (int)settingsMode)));
        }



        /// <summary>
        /// Adds one campaign through AddCampaigns and returns its id, which may have been
        /// generated; null only if no id came back.
        /// </summary>
        public string AddCampaign(Campaign campaign)
        {
            string[] ids = this.AddCampaigns(new Campaign[] { campaign });
            if (ids.Length > 0)
            {
                return ids[0];
            }
            return null;
        }
        /// <summary>
        /// Public entry point that always runs SyncUpdate after the batch.
        /// </summary>
        public string[] AddCampaigns(Campaign[] campaigns)
        {
            return AddCampaigns(campaigns, true);
        }
        /// <summary>
        /// Writes each campaign through campaignAdder in input order and collects their ids in the
        /// same order. The caller's objects are changed in place when an id is generated.
        /// SyncUpdate runs once after the whole batch, and only when syncUpdate is true. An
        /// exception from the adder ends the loop before SyncUpdate. An empty array returns an
        /// empty array.
        /// </summary>
        private string[] AddCampaigns(Campaign[] campaigns, bool syncUpdate)
        {

            List<string> ids = new List<string>();
            for (int i = 0; i < campaigns.Length; i++)
            {
                // If no i.d. provided generate an i.d.
                if (string.IsNullOrEmpty(campaigns[i].Id))
                {
                    // Format "N" gives 32 hexadecimal digits with no hyphens.
                    campaigns[i].Id = System.Guid.NewGuid().ToString("N");
                }
                ids.Add(campaigns[i].Id);
                // The same campaignAdder is reused for every campaign, so it is reconfigured with
                // AddAllFields and SetObject before each Execute.
                this.campaignAdder.AddAllFields();
                this.campaignAdder.SetObject(campaigns[i]);
                int number = this.campaignAdder.Execute();


                this.A(campaigns[i]);
            }
            if (syncUpdate)
            {
                SyncUpdate();
            }
            return ids.ToArray();
        }


        /// <summary>
        /// Sets DatabaseName on the AppointmentsContexts row whose Id equals contextId. Single
        /// quotes in both values are doubled so they stay inside the quoted SQL literals. A null
        /// value interpolates as an empty string; for example, a null databaseName stores an empty
        /// name. The result of ExecuteScalar is discarded.
        /// </summary>
        public void UpdateAppointmentContextDatabase(string contextId, string databaseName)
        {
            this.appointmentsContextManager.ExecuteScalar($"UPDATE AppointmentsContexts SET DatabaseName ='{databaseName?.Replace("'", "''")}' WHERE Id='{contextId?.Replace("'", "''")}'");

        }


        /// <summary>
        /// Returns the agent's own Theme when it is non-empty, otherwise the Theme of Settings[0],
        /// otherwise null. Each step swallows exceptions, so a failing agent lookup still falls
        /// through to the settings theme.
        /// </summary>
        public string Theme(string agentId)
        {
            try
            {
                Agent currentAgent = GetAgent(agentId);
                if (currentAgent != null)
                {
                    if (!string.IsNullOrEmpty(currentAgent.Theme))
                    {
                        return currentAgent.Theme;
                    }
                }
            }
            catch (Exception)
            { }

            try
            {
                if (this.Settings.Length > 0)
                    return this.Settings[0].Theme;
            }
            catch (Exception)
            { }

            return null;
        }
        /// <summary>
        /// Grants admin status if agentId equals the fixed default agent id, or if any role of the
        /// agent holds one of eight admin rights with some of that right's meaningful properties.
        /// All eight rights must resolve through GetRight. If any one is missing, the answer is
        /// false for every other agent, even one holding the others. Seven of the rights count only
        /// on the fixed default-setting object; the last counts on any secured object.
        /// </summary>
        public bool IsAdmin(string agentId)
        {
            if ("defaultagent++++++++++++++++++++".Equals(agentId))
            {
                return true;
            }
            Right currentRight = this.GetRight("admin+++++++++++++++++++++++++++");
            if (currentRight == null)
            {
                return false;
            }
            Right currentRight2 = this.GetRight("adminagents+++++++++++++++++++++");
            if (currentRight2 == null)
            {
                return false;
            }
            Right currentRight3 = this.GetRight("adminteams++++++++++++++++++++++");
            if (currentRight3 == null)
            {
                return false;
            }
            Right currentRight4 = this.GetRight("adminqueues+++++++++++++++++++++");
            if (currentRight4 == null)
            {
                return false;
            }
            Right currentRight5 = this.GetRight("admincampaigns++++++++++++++++++");
            if (currentRight5 == null)
            {
                return false;
            }
            Right currentRight6 = this.GetRight("adminactivities+++++++++++++++++");
            if (currentRight6 == null)
            {
                return false;
            }
            Right currentRight7 = this.GetRight("adminothers+++++++++++++++++++++");
            if (currentRight7 == null)
            {
                return false;
            }
            Right currentRight8 = this.GetRight("adminobject+++++++++++++++++++++");
            if (currentRight8 == null)
            {
                return false;
            }
            // The rights are resolved before the reader lock is taken, and -1 waits with no
            // timeout. The lock is released in finally, which also covers the early returns inside
            // the loops.
            this.mLock.AcquireReaderLock(-1);
            bool result;
            try
            {
                // Nested scan: each entry of ff with this AgentId, then each entry of fg with the
                // same RoleId. The first entry that satisfies any check returns true.
                for (int i = 0; i < this.ff.Length; i++)
                {
                    if (this.ff[i].AgentId == agentId)
                    {
                        for (int k = 0; k < this.fg.Length; k++)
                        {
                            if (this.fg[k].RoleId == this.ff[i].RoleId)
                            {
                                if (this.fg[k].SecuredAdminObjectId == "defaultsetting++++++++++++++++++" && this.fg[k].RightId == currentRight.Id && this.fg[k].HasSomeRights(currentRight.MeaningfulProperties))
                                {
                                    result = true;
                                    return result;
                                }
                                if (this.fg[k].SecuredAdminObjectId == "defaultsetting++++++++++++++++++" && this.fg[k].RightId == currentRight2.Id && this.fg[k].HasSomeRights(currentRight2.MeaningfulProperties))
                                {
                                    result = true;
                                    return result;
                                }
                                if (this.fg[k].SecuredAdminObjectId == "defaultsetting++++++++++++++++++" && this.fg[k].RightId == currentRight3.Id && this.fg[k].HasSomeRights(currentRight3.MeaningfulProperties))
                                {
                                    result = true;
                                    return result;
                                }
                                if (this.fg[k].SecuredAdminObjectId == "defaultsetting++++++++++++++++++" && this.fg[k].RightId == currentRight4.Id && this.fg[k].HasSomeRights(currentRight4.MeaningfulProperties))
                                {
                                    result = true;
                                    return result;
                                }
                                if (this.fg[k].SecuredAdminObjectId == "defaultsetting++++++++++++++++++" && this.fg[k].RightId == currentRight5.Id && this.fg[k].HasSomeRights(currentRight5.MeaningfulProperties))
                                {
                                    result = true;
                                    return result;
                                }
                                if (this.fg[k].SecuredAdminObjectId == "defaultsetting++++++++++++++++++" && this.fg[k].RightId == currentRight6.Id && this.fg[k].HasSomeRights(currentRight6.MeaningfulProperties))
                                {
                                    result = true;
                                    return result;
                                }
                                if (this.fg[k].SecuredAdminObjectId == "defaultsetting++++++++++++++++++" && this.fg[k].RightId == currentRight7.Id && this.fg[k].HasSomeRights(currentRight7.MeaningfulProperties))
                                {
                                    result = true;
                                    return result;
                                }
                                // Unlike the seven checks above, no SecuredAdminObjectId condition
                                // applies here.
                                if (this.fg[k].RightId == currentRight8.Id && this.fg[k].HasSomeRights(currentRight8.MeaningfulProperties))
                                {
                                    result = true;
                                    return result;
                                }
                            }
                        }
                    }
                }
                result = false;
            }
            finally
            {
                this.mLock.ReleaseReaderLock();
            }
            return result;
        }
        /// <summary>
        /// True when a role of the agent holds the supervisorown right on the default-setting
        /// object, or the supervisor right on any object. Both rights must resolve; if either is
        /// missing the result is false. Unlike IsAdmin, GetRight is called while the reader lock is
        /// held.
        /// </summary>
        public bool IsSupervisor(string agentId)
        {
            this.mLock.AcquireReaderLock(-1);
            bool result;
            try
            {
                Right currentRight = this.GetRight("supervisorown+++++++++++++++++++");
                if (currentRight == null)
                {
                    result = false;
                }
                else
                {
                    Right currentRight2 = this.GetRight("supervisor++++++++++++++++++++++");
                    if (currentRight2 != null)
                    {
                        for (int i = 0; i < this.ff.Length; i++)
                        {
                            if (this.ff[i].AgentId == agentId)
                            {
                                for (int k = 0; k < this.fg.Length; k++)
                                {
                                    if (this.fg[k].RoleId == this.ff[i].RoleId)
                                    {
                                        if (this.fg[k].SecuredAdminObjectId == "defaultsetting++++++++++++++++++" && this.fg[k].RightId == currentRight.Id && this.fg[k].HasSomeRights(currentRight.MeaningfulProperties))
                                        {
                                            result = true;
                                            return result;
                                        }
                                        if (this.fg[k].RightId == currentRight2.Id && this.fg[k].HasSomeRights(currentRight2.MeaningfulProperties))
                                        {
                                            result = true;
                                            return result;
                                        }
                                    }
                                }
                            }
                        }
                        result = false;
                    }
                    else
                    {
                        result = false;
                    }
                }
            }
            finally
            {
                this.mLock.ReleaseReaderLock();
            }
            return result;
        }
        /// <summary>
        /// True when any role of the agent holds the agent right with some of its meaningful
        /// properties, on any secured object. False when the right does not resolve or no entries
        /// match the agent.
        /// </summary>
        public bool IsAgent(string agentId)
        {
            this.mLock.AcquireReaderLock(-1);
            bool result;
            try
            {
                Right currentRight = this.GetRight("agent+++++++++++++++++++++++++++");
                if (currentRight == null)
                {
                    result = false;
                }
                else
                {
                    for (int i = 0; i < this.ff.Length; i++)
                    {
                        if (this.ff[i].AgentId == agentId)
                        {
                            for (int k = 0; k < this.fg.Length; k++)
                            {
                                if (this.fg[k].RoleId == this.ff[i].RoleId)
                                {
                                    if (this.fg[k].RightId == currentRight.Id && this.fg[k].HasSomeRights(currentRight.MeaningfulProperties))
                                    {
                                        result = true;
                                        return result;
                                    }
                                }
                            }
                        }
                    }
                    result = false;
                }
            }
            finally
            {
                this.mLock.ReleaseReaderLock();
            }
            return result;
        }
        /// <summary>
        /// Same scan as IsAgent, applied to the reporting right.
        /// </summary>
        public bool IsReporter(string agentId)
        {
            this.mLock.AcquireReaderLock(-1);
            bool result;
            try
            {
                Right currentRight = this.GetRight("reporting+++++++++++++++++++++++");
                if (currentRight == null)
                {
                    result = false;
                }
                else
                {
                    for (int i = 0; i < this.ff.Length; i++)
                    {
                        if (this.ff[i].AgentId == agentId)
                        {
                            for (int k = 0; k < this.fg.Length; k++)
                            {
                                if (this.fg[k].RoleId == this.ff[i].RoleId)
                                {
                                    if (this.fg[k].RightId == currentRight.Id && this.fg[k].HasSomeRights(currentRight.MeaningfulProperties))
                                    {
                                        result = true;
                                        return result;
                                    }
                                }
                            }
                        }
                    }
                    result = false;
                }
            }
            finally
            {
                this.mLock.ReleaseReaderLock();
            }
            return result;
        }
        /// <summary>
        /// Same scan as IsAgent, applied to the recording right with its meaningful properties.
        /// </summary>
        public bool IsRecorder(string agentId)
        {
            this.mLock.AcquireReaderLock(-1);
            bool result;
            try
            {
                Right currentRight = this.GetRight("recording+++++++++++++++++++++++");
                if (currentRight == null)
                {
                    result = false;
                }
                else
                {
                    for (int i = 0; i < this.ff.Length; i++)
                    {
                        if (this.ff[i].AgentId == agentId)
                        {
                            for (int k = 0; k < this.fg.Length; k++)
                            {
                                if (this.fg[k].RoleId == this.ff[i].RoleId)
                                {
                                    if (this.fg[k].RightId == currentRight.Id && this.fg[k].HasSomeRights(currentRight.MeaningfulProperties))
                                    {
                                        result = true;
                                        return result;
                                    }
                                }
                            }
                        }
                    }
                    result = false;
                }
            }
            finally
            {
                this.mLock.ReleaseReaderLock();
            }
            return result;
        }
        /// <summary>
        /// Differs from IsRecorder only in the property tested: the recording right must carry
        /// RightPropertes.Power rather than any of its meaningful properties.
        /// </summary>
        public bool IsPowerRecorder(string agentId)
        {
            this.mLock.AcquireReaderLock(-1);
            bool result;
            try
            {
                Right currentRight = this.GetRight("recording+++++++++++++++++++++++");
                if (currentRight == null)
                {
                    result = false;
                }
                else
                {
                    for (int i = 0; i < this.ff.Length; i++)
                    {
                        if (this.ff[i].AgentId == agentId)
                        {
                            for (int k = 0; k < this.fg.Length; k++)
                            {
                                if (this.fg[k].RoleId == this.ff[i].RoleId)
                                {
                                    if (this.fg[k].RightId == currentRight.Id && this.fg[k].HasSomeRights(RightPropertes.Power))
                                    {
                                        result = true;
                                        return result;
                                    }
                                }
                            }
                        }
                    }
                    result = false;
                }
            }
            finally
            {
                this.mLock.ReleaseReaderLock();
            }
            return result;
        }
        /// <summary>
        /// Returns 1 when any role of the agent holds the agent right with PowerUser set, otherwise
        /// 0; a null PowerUser counts as false. The right id is compared as a literal string
        /// without GetRight, so the result does not depend on that right resolving.
        /// </summary>
        public int CustomerVisibilityLevel(string agentId)
        {
            this.mLock.AcquireReaderLock(-1);
            int result;
            try
            {
                for (int i = 0; i < this.ff.Length; i++)
                {
                    if (this.ff[i].AgentId == agentId)
                    {
                        for (int k = 0; k < this.fg.Length; k++)
                        {
                            if (this.fg[k].RoleId == this.ff[i].RoleId && this.fg[k].RightId == "agent+++++++++++++++++++++++++++")
                            {
                                if (this.fg[k].PowerUser.GetValueOrDefault(false))
                                {
                                    result = 1;
                                    return result;
                                }
                            }
                        }
                    }
                }
                result = 0;
            }
            finally
            {
                this.mLock.ReleaseReaderLock();
            }
            return result;
        }
        /// <summary>
        /// Resolves an id to an admin object by target type. The four activity kinds all go through
        /// GetActivity and become null if the activity is not an AdminObject. Only a target type
        /// outside the listed cases is logged; a listed type whose lookup finds nothing returns
        /// null without logging.
        /// </summary>
        public AdminObject GetObject(RestrictionTargetType targetType, string id)
        {
            switch (targetType)
            {
                case RestrictionTargetType.Campaign:
                    return GetCampaign(id);

                case RestrictionTargetType.Inbound:
                case RestrictionTargetType.Outbound:
                case RestrictionTargetType.Mail:
                case RestrictionTargetType.Chat:
                    return GetActivity(id) as AdminObject;

                case RestrictionTargetType.Queue:
                    return GetQueue(id);

                case RestrictionTargetType.Team:
                    return GetTeam(id);

                case RestrictionTargetType.Agent:
                    return GetAgent(id);
            }

            Monitoring.Log(string.Format("Could not find object with id {0} of type {1}", id, targetType), "AdminAccess");
            return null;
        }
        /// <summary>
        /// Agent rights come straight from GetObjectRights with the agent right id; null means no
        /// rule applied.
        /// </summary>
        private bool? GetAgentObjectRights(string userId, AdminObject adminObject, RightAction action)
        {
            return GetObjectRights(userId, adminObject, "agent+++++++++++++++++++++++++++", action);
        }
        /// <summary>
        /// Decides a supervisor's right on an object as a three-state value: true, false, or null
        /// when nothing applies. A default supervisorown rule is used only if the object relates to
        /// the user's own affectations. For agents and queues, rights on linked teams are folded
        /// in: any team explicitly false returns false, and any team true sets flag. The object's
        /// own supervisor right is then read; it wins when set, and flag turns a null into true.
        /// </summary>
        private bool? GetSupervisorObjectRights(string userId, AdminObject adminObject, RightAction action)
        {
            bool? result = GetObjectDefaultRights(userId, adminObject, "supervisorown+++++++++++++++++++", action);
            if (result != null)
            {
                // A default rule found for an object outside the user's own affectations is
                // dropped, and evaluation continues below.
                if (IsRelatedToOwnAffectations(userId, adminObject))
                {
                    return new bool?(result.Value);
                }
            }
            if (adminObject is Agent || adminObject is Queue)
            {
                bool flag = false;
                if (adminObject is Agent)
                {
                    // Recursion is one level deep: a Team is neither an Agent nor a Queue, so the
                    // nested call goes straight to the default-rule step and the final
                    // GetObjectRights step.
                    foreach (AgentTeam agentTeam in ((Agent)adminObject).AgentTeams)
                    {
                        bool? objectRights_ = this.GetSupervisorObjectRights(userId, agentTeam.Team, action);
                        if (objectRights_ != null)
                        {
                            if (!objectRights_.Value)
                            {
                                return new bool?(false);
                            }
                            if (objectRights_.Value)
                            {
                                flag = true;
                            }
                        }
                    }
                }
                else
                {
                    if (adminObject is Queue)
                    {
                        Queue queue = (Queue)adminObject;
                        // A queue is linked to every team in Teams that has a cross point carrying
                        // its Id.
                        foreach (Team team in Teams)
                        {
                            foreach (TeamCrossPoint crosspoint in team.CrossPoints)
                            {
                                if (crosspoint.QueueId == queue.Id)
                                {
                                    bool? objectRights_2 = this.GetSupervisorObjectRights(userId, team, action);
                                    if (objectRights_2 != null)
                                    {
                                        if (!objectRights_2.Value)
                                        {
                                            return new bool?(false);
                                        }
                                        if (objectRights_2.Value)
                                        {
                                            flag = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Example: agent in teams A (true) and B (null) with own supervisor right null
                // gives true. The same teams with own right false gives false. If team B were
                // false instead, the method would return false before reaching this point.
                bool? objectRights = GetObjectRights(userId, adminObject, "supervisor++++++++++++++++++++++", action);
                // The non-short-circuit & evaluates both sides; with bool operands the result
                // equals that of &&.
                if (objectRights == null & flag)
                {
                    return new bool?(true);
                }
                return objectRights;
            }
            return GetObjectRights(userId, adminObject, "supervisor++++++++++++++++++++++", action);
        }
        /// <summary>
        /// Null means no rule decided the read right; each caller chooses how to treat it.
        /// </summary>
        public bool? HasSupervisorReadRight(string userid, AdminObject admobj)
        {
            return this.GetSupervisorObjectRights(userid, admobj, RightAction.Read);
        }
        /// <summary>
        /// Power right with the same linked-team folding; null when undecided.
        /// </summary>
        public bool? HasSupervisorPowerRight(string userid, AdminObject admobj)
        {
            return this.GetSupervisorObjectRights(userid, admobj, RightAction.Power);
        }
        /// <summary>
        /// Resolves the activity, queue, team and agent ids and requires the supervisor power right
        /// on each one that is found, treating null as denial. Any found object without the right
        /// returns false at once. If none are found, the result is false. Example: activity
        /// granted, queue id unknown, team granted, agent id unknown gives true; adding a found
        /// agent without the right gives false.
        /// </summary>
        public bool SupervisorCanListen(string userid, string activityId, string queueId, string teamId, string agentId)
        {
            AdminObject adminObject = GetActivity(activityId) as AdminObject;
            AdminObject adminObject2 = GetQueue(queueId);
            AdminObject adminObject3 = GetTeam(teamId);
            AdminObject adminObject4 = GetAgent(agentId);
            bool? flag = default;
            bool flag2 = false;
            if (adminObject != null)
            {
                // The ?? false turns an undecided right into a denial for listening.
                flag = new bool?(HasSupervisorPowerRight(userid, adminObject) ?? false);
                if (flag.HasValue && flag.GetValueOrDefault())
                {
                    flag2 = true;
                }
                else
                {
                    return false;
                }
            }
            if (adminObject2 != null)
            {
                flag = new bool?(HasSupervisorPowerRight(userid, adminObject2) ?? false);
                if (flag.HasValue && flag.GetValueOrDefault())
                {
                    flag2 = true;
                }
                else
                {
                    return false;
                }
            }
            if (adminObject3 != null)
            {
                flag = new bool?(HasSupervisorPowerRight(userid, adminObject3) ?? false);
                if (flag.HasValue && flag.GetValueOrDefault())
                {
                    flag2 = true;
                }
                else
                {
                    return false;
                }
            }
            if (adminObject4 != null)
            {
                flag = new bool?(HasSupervisorPowerRight(userid, adminObject4) ?? false);
                if (flag.HasValue && flag.GetValueOrDefault())
                {
                    flag2 = true;
                }
                else
                {
                    return false;
                }
            }
            // flag2 is set only after some object passed, so a call where every id stays
            // unresolved lands on false.
            if (flag2)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Full right on an object, with the same linked-team folding as the read and power checks.
        /// </summary>
        public bool? HasSupervisorFullRight(string userid, AdminObject admobj)
        {
            return this.GetSupervisorObjectRights(userid, admobj, RightAction.Full);
        }

        #endregion Public Methods

        #endregion Methods
    }
}
