/*
 * Answers settings and permission questions for the admin layer: targeted-callback eligibility,
 * which prompt variant to use for a language, default values taken from the first Settings entry,
 * recording modes, campaign insertion and role-based rights. The three prompt resolvers share one
 * pattern. They gather the prompt and its non-deleted related prompts whose language matches the
 * first word of the requested language, fall back to the base prompt when nothing matches, and
 * pick at random among several matches. The role checks scan ff for entries with the agent's
 * AgentId, then fg for entries with the same RoleId and a given right id, holding mLock's reader
 * lock and releasing it in a finally block. Supervisor rights are a nullable tri-state in which
 * null means undecided; they combine an own-affectation default, results inherited from related
 * teams and the object's own supervisor right.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Belnolia.Client;
using Belnolia.Client.Admin;
using ZalriRex.Data;

namespace ZalriRex.Admin
{
    public partial class AdminAccess
    {
        #region Destinations

        /// <summary>
        /// Returns true whenever the agent or the activity cannot be found, or the activity does
        /// not require team membership. Otherwise the agent qualifies only if one of its teams has
        /// a cross point whose QueueId equals the activity's QueueId. For example, if the activity
        /// uses queue Q and the agent's only team has cross points to queues P and Q, the second
        /// cross point matches and the result is true.
        /// </summary>
        public bool IsTargetedCallbackCompatible(string agentId, string activityId)
        {
            Agent agent = GetAgent(agentId);
            OutboundActivity activity = GetOutboundActivity(activityId);

            if (activity != null && agent != null)
            {
                if (activity.TargetedCallbacksRequireTeamMembership)
                {
                    string queueId = activity.QueueId;
                    
                    // Scans every team of the agent and every cross point of each team, returning
                    // true at the first matching queue. An agent with no teams falls through to
                    // false.
                    for(int i = 0; i < agent.AgentTeams.Count; i++)
                        for (int j = 0; j < agent.AgentTeams[i].Team.CrossPoints.Count; j++)
                            if (agent.AgentTeams[i].Team.CrossPoints[j].QueueId.Equals(queueId))
                                return true;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Same rule as the two-argument overload, but only teams whose Id appears in the teams
        /// array can supply the matching cross point. A null array lets no team qualify, so the
        /// result is false whenever membership is required.
        /// </summary>
        public bool IsTargetedCallbackCompatible(string agentId, string activityId, string[] teams)
        {
            Agent agent = GetAgent(agentId);
            OutboundActivity activity = GetOutboundActivity(activityId);

            if (activity != null && agent != null)
            {
                if (activity.TargetedCallbacksRequireTeamMembership)
                {
                    string queueId = activity.QueueId;

                    for (int i = 0; i < agent.AgentTeams.Count; i++)
                        for (int j = 0; j < agent.AgentTeams[i].Team.CrossPoints.Count; j++)
                            if (teams != null && teams.Contains(agent.AgentTeams[i].Team.Id))
                                if (agent.AgentTeams[i].Team.CrossPoints[j].QueueId.Equals(queueId))
                                    return true;
                    return false;
                }
            }
            return true;
        }

        #endregion

        #region Prompts

        /// <summary>
        /// Resolves the prompt through CheckPrompt and returns the chosen variant's RelativePath.
        /// Outside V2, or when no prompt is found, the input string is returned unchanged, so
        /// callers always get a usable path string back.
        /// </summary>
        public string CheckPath(string strPrompt, string language)
        {
            if (IsV2)
            {
                var p = CheckPrompt(strPrompt, language);
                if (p != null)
                    return p.RelativePath;
            }
            return strPrompt;
        }

        /// <summary>
        /// Returns null outside V2 mode, and also when GetPrompt finds nothing, because the final
        /// return passes the null prompt through. A prompt with no related prompts is returned as
        /// is, without any language check.
        /// </summary>
        public Prompt CheckPrompt(string strPrompt, string language)
        {
            if (IsV2)
            {
                Prompt prompt = GetPrompt(strPrompt);

                if (prompt != null)
                {
                    if (prompt.RelatedPrompts.Count == 0)
                        return prompt;

                    var list = new List<Prompt>();

                    // With no language requested, candidates are the prompt and its related
                    // prompts that have no language of their own.
                    if (string.IsNullOrEmpty(language))
                    {
                        if (string.IsNullOrEmpty(prompt.Language))
                            list.Add(prompt);
                        foreach (var relatedPrompt in prompt.RelatedPrompts)
                        {
                            // Only related prompts whose State orders after BackupState.Deleted
                            // are considered. The base prompt's own State is not tested.
                            if (relatedPrompt.State > BackupState.Deleted)
                            {
                                if (string.IsNullOrEmpty(relatedPrompt.Language))
                                    list.Add(relatedPrompt);
                            }
                        }
                    }

                    else
                    {
                        // Only the first space-separated word of the language is compared, with
                        // case-sensitive string equality. For example, "fr-FR French" is compared
                        // as "fr-FR".
                        string idlang = language.Split(' ')[0];

                        if (idlang.Equals(prompt.Language))
                            list.Add(prompt);
                        foreach (var relatedPrompt in prompt.RelatedPrompts)
                        {
                            if (relatedPrompt.State > BackupState.Deleted)
                            {
                                if (idlang.Equals(relatedPrompt.Language))
                                    list.Add(relatedPrompt);
                            }
                        }
                    }

                    
                    // When no candidate matches, the base prompt is used regardless of its
                    // language, so a lookup that found a prompt never returns null here.
                    if (list.Count == 0)
                        return prompt; 
                    if (list.Count == 1)
                        return list[0];

                    // Several candidates are picked uniformly: with three matches, Next(3) yields
                    // index 0, 1 or 2. Repeated calls may therefore return different variants.
                    return list[new Random().Next(list.Count)];
                }
                return prompt;
            }
            return null;
        }

        /// <summary>
        /// Unlike CheckPrompt, this method is not gated by IsV2. A candidate must match the
        /// language and also carry text usable for the media. That means generic text, or
        /// asynchronous text when media has the Mail flag, or synchronous text when it has the Chat
        /// flag. Returns an empty string when the prompt is not found or no text applies.
        /// </summary>
        public string GetPromptText(string strPrompt, MediaType media, string language)
        {
            Prompt prompt = GetPrompt(strPrompt);

            if (prompt != null)
            {
                if (prompt.RelatedPrompts.Count > 0)
                {
                    var list = new List<Prompt>();

                    if (string.IsNullOrEmpty(language))
                    {
                        // Because && binds tighter than ||, the test reads as: generic text, or
                        // (asynchronous text and Mail), or (synchronous text and Chat).
                        if (string.IsNullOrEmpty(prompt.Language))
                            if (!string.IsNullOrEmpty(prompt.GenericTextContent) ||
                                (!string.IsNullOrEmpty(prompt.AsynchronousTextContent) && (((int)media & (int)MediaType.Mail) != 0) ||
                                (!string.IsNullOrEmpty(prompt.SynchronousTextContent) && (((int)media & (int)MediaType.Chat) != 0))))
                                list.Add(prompt);
                        foreach (var relatedPrompt in prompt.RelatedPrompts)
                        {
                            if (relatedPrompt.State > BackupState.Deleted)
                            {
                                if (string.IsNullOrEmpty(relatedPrompt.Language))
                                    if (!string.IsNullOrEmpty(relatedPrompt.GenericTextContent) ||
                                        (!string.IsNullOrEmpty(relatedPrompt.AsynchronousTextContent) && (((int)media & (int)MediaType.Mail) != 0) ||
                                        (!string.IsNullOrEmpty(relatedPrompt.SynchronousTextContent) && (((int)media & (int)MediaType.Chat) != 0))))
                                        list.Add(relatedPrompt);
                            }
                        }
                    }
                    else
                    {
                        string idlang = language.Split(' ')[0];
                        if (idlang.Equals(prompt.Language))
                            if (!string.IsNullOrEmpty(prompt.GenericTextContent) ||
                                        (!string.IsNullOrEmpty(prompt.AsynchronousTextContent) && (((int)media & (int)MediaType.Mail) != 0) ||
                                        (!string.IsNullOrEmpty(prompt.SynchronousTextContent) && (((int)media & (int)MediaType.Chat) != 0))))
                                list.Add(prompt);
                        foreach (var relatedPrompt in prompt.RelatedPrompts)
                        {
                            if (relatedPrompt.State > BackupState.Deleted)
                            {
                                if (idlang.Equals(relatedPrompt.Language))
                                    if (!string.IsNullOrEmpty(relatedPrompt.GenericTextContent) ||
                                        (!string.IsNullOrEmpty(relatedPrompt.AsynchronousTextContent) && (((int)media & (int)MediaType.Mail) != 0) ||
                                        (!string.IsNullOrEmpty(relatedPrompt.SynchronousTextContent) && (((int)media & (int)MediaType.Chat) != 0))))
                                        list.Add(relatedPrompt);
                            }
                        }
                    }

                    // With no qualifying candidate, the base prompt is kept even if its language
                    // or text does not match. The checks below then decide whether any text comes
                    // back.
                    if (list.Count > 0)
                    {
                        if (list.Count == 1)
                            prompt = list[0];
                        else
                            prompt = list[new Random().Next(list.Count)];
                    }
                }
                // Text is chosen in a fixed order: asynchronous for Mail, then synchronous for
                // Chat, then generic. If media carries both flags and both texts exist, the
                // asynchronous text wins.
                if (!string.IsNullOrEmpty(prompt.AsynchronousTextContent) && (((int)media & (int)MediaType.Mail) != 0))
                    return prompt.AsynchronousTextContent;
                if (!string.IsNullOrEmpty(prompt.SynchronousTextContent) && (((int)media & (int)MediaType.Chat) != 0))
                    return prompt.SynchronousTextContent;
                if (!string.IsNullOrEmpty(prompt.GenericTextContent))
                    return prompt.GenericTextContent;
            }

            return string.Empty;
        }

        /// <summary>
        /// Uses the same selection rules as CheckPrompt but returns the chosen prompt's Id. Returns
        /// null outside V2 or when the prompt is not found, and returns the base Id directly when
        /// there are no related prompts.
        /// </summary>
        public string GetMohClass(string strPrompt, string language)
        {
            if (IsV2)
            {
                Prompt prompt = GetPrompt(strPrompt);

                if (prompt != null)
                {
                    if (prompt.RelatedPrompts.Count == 0)
                        return prompt.Id;

                    var list = new List<string>();

                    if (string.IsNullOrEmpty(language))
                    {
                        if (string.IsNullOrEmpty(prompt.Language))
                            list.Add(prompt.Id);
                        foreach (var relatedPrompt in prompt.RelatedPrompts)
                        {
                            if (relatedPrompt.State > BackupState.Deleted)
                            {
                                if (string.IsNullOrEmpty(relatedPrompt.Language))
                                    list.Add(relatedPrompt.Id);
                            }
                        }
                    }

                    else
                    {
                        string idlang = language.Split(' ')[0];
                        if (idlang.Equals(prompt.Language))
                            list.Add(prompt.Id);
                        foreach (var relatedPrompt in prompt.RelatedPrompts)
                        {
                            if (relatedPrompt.State > BackupState.Deleted)
                            {
                                if (idlang.Equals(relatedPrompt.Language))
                                    list.Add(relatedPrompt.Id);
                            } 
                        }
                    }

                    // No language match falls back to the base prompt's Id.
                    if (list.Count == 0)
                        return prompt.Id;
                    if (list.Count == 1)
                        return list[0];

                    // Several matching Ids are picked at random, as in CheckPrompt.
                    return list[new Random().Next(list.Count)];
                }
            }
            return null;
        }

        #endregion

        #region ManualCallsScript
        /// <summary>
        /// Like the settings getters that follow, reads the first Settings entry. It returns the
        /// default when Settings is empty, and the empty catch also turns any exception thrown
        /// while reading into that default.
        /// </summary>
        public string ManualCallsScript
        {
            get
            {
                try
                {
                    if (Settings.Length > 0)
                        return Settings[0].Script;
                }
                catch { }
                return null;
            }
        }
        #endregion

        #region ManualCallsPredefindedScript
        /// <summary>
        /// Returns null when there is no first Settings entry or reading it throws.
        /// </summary>
        public Preprocessor ManualCallsPredefindedScript
        {
            get
            {
                try
                {
                    if (Settings.Length > 0)
                        return Settings[0].PredefinedScript;
                }
                catch { }
                return null;
            }
        }
        #endregion

        #region ManualCallsScriptParams
        /// <summary>
        /// Returns null when there is no first Settings entry or reading it throws.
        /// </summary>
        public string ManualCallsScriptParams
        {
            get
            {
                try
                {
                    if (Settings.Length > 0)
                        return Settings[0].ScriptParams;
                }
                catch { }
                return null;
            }
        }
        #endregion

        #region GlobalWorkflow
        /// <summary>
        /// Returns null when there is no first Settings entry or reading it throws.
        /// </summary>
        public string GlobalWorkflow
        {
            get
            {
                try
                {
                    if (Settings.Length > 0)
                        return Settings[0].Workflow;
                }
                catch { }
                return null;
            }
        }
        #endregion

        #region DefaultOriginator
        /// <summary>
        /// Returns null when there is no first Settings entry or reading it throws.
        /// </summary>
        public string DefaultOriginator
        {
            get
            {
                try
                {
                    if (Settings.Length > 0)
                        return Settings[0].Originator;
                }
                catch { }
                return null;
            }
        }
        #endregion

        #region DefaultCongestionRatioAlertThreshold
        /// <summary>
        /// Falls back to -1 rather than 0 when settings are missing or unreadable. Callers can
        /// therefore tell the fallback apart from a stored zero.
        /// </summary>
        public int DefaultCongestionRatioAlertThreshold
        {
            get
            {
                try
                {
                    if (Settings.Length > 0)
                        return Settings[0].CongestionRatioAlertThreshold;
                }
                catch { }
                return -1;
            }
        }
        #endregion

        #region DefaultCongestionRatioWarningThreshold
        /// <summary>
        /// Also falls back to -1 when settings are missing or unreadable.
        /// </summary>
        public int DefaultCongestionRatioWarningThreshold
        {
            get
            {
                try
                {
                    if (Settings.Length > 0)
                        return Settings[0].CongestionRatioWarningThreshold;
                }
                catch { }
                return -1;
            }
        }
        #endregion

        #region InboundAutoReadyDelay
        /// <summary>
        /// Virtual, so a derived class can supply its own delay. The base version falls back to 0.
        /// </summary>
        public virtual int InboundAutoReadyDelay
        {
            get
            {
                try
                {
                    if (Settings.Length > 0)
                        return Settings[0].InboundAutoReadyDelay;
                }
                catch { }
                return 0;
            }
        }
        #endregion

        #region OutboundAutoReadyDelay
        /// <summary>
        /// Virtual like the inbound delay, and falls back to 0.
        /// </summary>
        public virtual int OutboundAutoReadyDelay
        {
            get
            {
                try
                {
                    if (Settings.Length > 0)
                        return Settings[0].OutboundAutoReadyDelay;
                }
                catch { }
                return 0;
            }
        }
        #endregion

        #region WrapupExtendable
        /// <summary>
        /// Although the property is nullable, the fallback is false, not null, when settings are
        /// missing or reading them throws.
        /// </summary>
        public bool? WrapupExtendable
        {
            get
            {
                try
                {
                    if (Settings.Length > 0)
                        return Settings[0].WrapupExtendable;
                }
                catch { }
                return false;
            }
        }
        #endregion

        #region AddressBookOptionsValue
        /// <summary>
        /// Raw integer behind AddressBookOptions; it falls back to 0.
        /// </summary>
        public int AddressBookOptionsValue
        {
            get
            {
                try
                {
                    if (Settings.Length > 0)
                        return Settings[0].AddressBookOptionsValue;
                }
                catch { }
                return 0;
            }
        }
        #endregion

        #region AddressBookDefaultActivityClosedBehaviorValue
        /// <summary>
        /// Raw integer behind AddressBookDefaultActivityClosedBehavior; it falls back to 0.
        /// </summary>
        public int AddressBookDefaultActivityClosedBehaviorValue
        {
            get
            {
                try
                {
                    if (Settings.Length > 0)
                        return Settings[0].AddressBookActivityClosedBehaviorValue;
                }
                catch { }
                return 0;
            }
        }
        #endregion

        #region AddressBookDefaultActivityClosedBehavior
        /// <summary>
        /// Casts the stored integer without validation, so a value with no named member passes
        /// through unchanged. Missing settings yield the enum value 0.
        /// </summary>
        public ZalriRex.AddressBookActivityClosedBehavior AddressBookDefaultActivityClosedBehavior
        {
            get
            {
                return (ZalriRex.AddressBookActivityClosedBehavior)AddressBookDefaultActivityClosedBehaviorValue;
            }
        }
        #endregion

        #region AddressBookId
        /// <summary>
        /// Returns null when settings are missing or unreadable.
        /// </summary>
        public string AddressBookId
        {
            get
            {
                try
                {
                    if (Settings.Length > 0)
                        return Settings[0].AddressBookId;
                }
                catch { }
                return null;
            }
        }
        #endregion

        #region AddressBookOptions
        /// <summary>
        /// Same unchecked cast as the closed-behavior property, applied to AddressBookOptionsValue.
        /// </summary>
        public AddressBookOption AddressBookOptions
        {
            get { return (AddressBookOption)AddressBookOptionsValue; }
        }
        #endregion

        #region WrapupTime
        /// <summary>
        /// Falls back to 0 when settings are missing or unreadable.
        /// </summary>
        public int WrapupTime
        {
            get
            {
                try
                {
                    if (Settings.Length > 0)
                        return Settings[0].WrapupTime;
                }
                catch { }
                return 0;
            }
        }
        #endregion

        #region KeepRecording
        /// <summary>
        /// Falls back to 0 when settings are missing or unreadable.
        /// </summary>
        public int KeepRecording
        {
            get
            {
                try
                {
                    if (Settings.Length > 0)
                        return Settings[0].KeepRecording;
                }
                catch { }
                return 0;
            }
        }
        #endregion

        #region AllowedPostWrapupOptions
        /// <summary>
        /// Virtual, and falls back to PostWrapupOption.None.
        /// </summary>
        public virtual PostWrapupOption AllowedPostWrapupOptions
        {
            get
            {
                try
                {
                    if (Settings.Length > 0)
                        return Settings[0].AllowedPostWrapupOptions;
                }
                catch { }
                return PostWrapupOption.None;
            }
        }
        #endregion

        #region DeniedPostWrapupOptions
        /// <summary>
        /// Virtual, and falls back to PostWrapupOption.None.
        /// </summary>
        public virtual PostWrapupOption DeniedPostWrapupOptions
        {
            get
            {
                try
                {
                    if (Settings.Length > 0)
                        return Settings[0].DeniedPostWrapupOptions;
                }
                catch { }
                return PostWrapupOption.None;
            }
        }
        #endregion

        /// <summary>
        /// Combines the AutomaticRecording values of the global setting, the activity and its
        /// campaign, where null means no opinion. A false at any level forces false. A true keeps
        /// the earlier value, or sets true if there was none. Examples: global true, activity null,
        /// campaign false gives false; global null, activity true gives true; all null gives false.
        /// Requires at least one Settings entry, since Settings[0] is read without a length check.
        /// </summary>
        public bool RecordingNeeded(string activityid)
        {
            bool? eOR = null;

            eOR = Settings[0].AutomaticRecording;

            if (!String.IsNullOrEmpty(activityid))
            {
                IActivity activity = null;

                activity = GetActivity(activityid);

                if (activity != null)
                {
                    // Once eOR is false it stays false, because a true lower down keeps the
                    // existing value instead of replacing it.
                    if (activity.AutomaticRecording != null)
                        if (eOR != null)
                            eOR = activity.AutomaticRecording.Value ? eOR : false;
                        else
                            eOR = activity.AutomaticRecording.Value;

                    // The campaign is consulted only when the activity exists and names a
                    // CampaignId.
                    if (!String.IsNullOrEmpty(activity.CampaignId))
                    {
                        Campaign campaign = GetCampaign(activity.CampaignId);

                        if (campaign != null)
                        {
                            if (campaign.AutomaticRecording != null)
                                if (eOR != null)
                                    eOR = campaign.AutomaticRecording.Value ? eOR : false;
                                else
                                    eOR = campaign.AutomaticRecording.Value;
                        }
                    }
                }
            }

            if (eOR != null)
                return eOR.Value;

            return false;
        }

        /// <summary>
        /// Merges the screen-recording modes of the global setting, the activity and its campaign.
        /// Missing activity or campaign values stay at Default. Like RecordingNeeded, it reads
        /// Settings[0] directly, so at least one Settings entry must exist.
        /// </summary>
        public Belnolia.Client.ScreenRecorderMode ScreenRecorderMode(string activityid)
        {
            Belnolia.Client.ScreenRecorderMode sRSetting = Settings[0].ScreenRecording;

            Belnolia.Client.ScreenRecorderMode actMod = Belnolia.Client.ScreenRecorderMode.Default;
            Belnolia.Client.ScreenRecorderMode camMod = Belnolia.Client.ScreenRecorderMode.Default;

            if (!String.IsNullOrEmpty(activityid))
            {
                IActivity activity = null;

                activity = GetActivity(activityid);

                if (activity != null)
                {
                    actMod = activity.ScreenRecording;

                    if (!String.IsNullOrEmpty(activity.CampaignId))
                    {
                        Campaign campaign = GetCampaign(activity.CampaignId);
                        if (campaign != null)
                        {
                            camMod = campaign.ScreenRecording;
                        }
                    }

                }
            }

            // Never at any of the three levels wins over everything else.
            if (camMod == Belnolia.Client.ScreenRecorderMode.Never || actMod == Belnolia.Client.ScreenRecorderMode.Never || sRSetting == Belnolia.Client.ScreenRecorderMode.Never)
                return Belnolia.Client.ScreenRecorderMode.Never;

            // If all three levels are Default, the result is Never rather than Default.
            if (camMod == Belnolia.Client.ScreenRecorderMode.Default && actMod == Belnolia.Client.ScreenRecorderMode.Default && sRSetting == Belnolia.Client.ScreenRecorderMode.Default)
                return Belnolia.Client.ScreenRecorderMode.Never;
            // Otherwise the result is the mode with the largest underlying integer. Default takes
            // part in this comparison by its own numeric value.
            return (Belnolia.Client.ScreenRecorderMode)Math.Max((int)camMod, Math.Max((int)actMod, (int)sRSetting));
        }

        #region AddCampaign + AddCampaigns
        /// <summary>
        /// Wraps one campaign in an array and returns its Id, whether it was generated or already
        /// set. The insert is followed by SyncUpdate.
        /// </summary>
        public string AddCampaign(Campaign campaign)
        {
            string[] ids = AddCampaigns(new Campaign[] { campaign });

            if (ids.Length > 0)
                return ids[0];

            return null;
        }

        /// <summary>
        /// The public batch entry always runs SyncUpdate after inserting.
        /// </summary>
        public string[] AddCampaigns(Campaign[] campaigns)
        {
            return AddCampaigns(campaigns, true);
        }

        /// <summary>
        /// For each campaign it makes sure there is an Id and records it. It then prepares
        /// campaignAdder with all fields and that campaign, executes it, and calls
        /// UpdateCampaignDatabase. The returned Ids follow the input order, one per campaign. An
        /// exception partway leaves the earlier campaigns already executed.
        /// </summary>
        private string[] AddCampaigns(Campaign[] campaigns, bool sync)
        {
            List<string> resultIds = new List<string> { };

            for (int i = 0; i < campaigns.Length; i++)
            {
                // A missing Id is replaced by a new GUID in "N" format: 32 hexadecimal digits with
                // no hyphens. The Id is written into the caller's own Campaign object.
                if (string.IsNullOrEmpty(campaigns[i].Id))
                    campaigns[i].Id = Guid.NewGuid().ToString("N");

                resultIds.Add(campaigns[i].Id);

                // AddAllFields runs before SetObject on every pass, so each campaign is bound with
                // the full field set.
                campaignAdder.AddAllFields();
                campaignAdder.SetObject(campaigns[i]);

                int nbRawRowsEffected = campaignAdder.Execute();

                UpdateCampaignDatabase(campaigns[i]);
            }

            // SyncUpdate runs once per batch, after all campaigns are inserted, not once per
            // campaign.
            if (sync)
                SyncUpdate();

            return resultIds.ToArray();
        }

        /// <summary>
        /// Builds an UPDATE statement by substitution after doubling single quotes in both values;
        /// for example a'b becomes a''b. Null arguments become empty strings, and the scalar result
        /// is ignored.
        /// </summary>
        public void UpdateAppointmentContextDatabase(string contextId, string databaseName)
        {
            string safeDatabaseName = (databaseName ?? string.Empty).Replace("'", "''");
            string safeContextId = (contextId ?? string.Empty).Replace("'", "''");
            Object result = appointmentsContextManager.ExecuteScalar(String.Format("UPDATE AppointmentsContexts SET DatabaseName ='{0}' WHERE Id='{1}'", safeDatabaseName, safeContextId));
        }        
        #endregion

        #region Get Theme for user

        /// <summary>
        /// Read theme from general setting
        /// </summary>

        public string Theme(string agentId)
        {
            // The agent's own non-empty Theme wins. Otherwise the first Settings entry's Theme is
            // used. Exceptions from either lookup are swallowed, and null comes back if neither
            // gives a value.
            try
            {
                Agent agent = GetAgent(agentId);
                if (agent != null && !string.IsNullOrEmpty(agent.Theme))
                    return agent.Theme;
            }
            catch { }
            try
            {
                if (Settings.Length > 0)
                    return Settings[0].Theme;
            }
            catch { }
            return null;

        }

        #endregion

        #region IsAdmin
        /// <summary>
        /// The fixed agent id below is granted admin immediately, before any right lookup. For any
        /// other agent, all eight admin rights must exist, or the result is false even if the agent
        /// holds one of them.
        /// </summary>
        public bool IsAdmin(string agentId)
        {

            if ("defaultagent++++++++++++++++++++".Equals(agentId))
                return true;


            Right admin = GetRight("admin+++++++++++++++++++++++++++");
            Right adminagents = GetRight("adminagents+++++++++++++++++++++");
            Right adminteams = GetRight("adminteams++++++++++++++++++++++");
            Right adminqueues = GetRight("adminqueues+++++++++++++++++++++");
            Right admincampaigns = GetRight("admincampaigns++++++++++++++++++");
            Right adminactivities = GetRight("adminactivities+++++++++++++++++");
            Right adminothers = GetRight("adminothers+++++++++++++++++++++");
            Right adminobject = GetRight("adminobject+++++++++++++++++++++");

            if (admin == null) return false;
            if (adminagents == null) return false;
            if (adminteams == null) return false;
            if (adminqueues == null) return false;
            if (admincampaigns == null) return false;
            if (adminactivities == null) return false;
            if (adminothers == null) return false;
            if (adminobject == null) return false;

            // The reader lock is held for the whole scan and released in the finally block,
            // including on each early return. Timeout.Infinite means the call waits as long as a
            // writer holds the lock.
            mLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                for (int i = 0; i < ff.Length; i++)
                {
                    if (ff[i].AgentId == agentId)
                    {
                        for (int k = 0; k < fg.Length; k++)
                        {
                            // One matching entry is enough. For the first seven rights the entry
                            // must target the default-setting secured object and have some of that
                            // right's MeaningfulProperties.
                            if (fg[k].RoleId == ff[i].RoleId &&
                                    fg[k].SecuredAdminObjectId == "defaultsetting++++++++++++++++++" &&
                                    fg[k].RightId == admin.Id && fg[k].HasSomeRights(admin.MeaningfulProperties))
                                return true;
                            if (fg[k].RoleId == ff[i].RoleId &&
                                    fg[k].SecuredAdminObjectId == "defaultsetting++++++++++++++++++" &&
                                    fg[k].RightId == adminagents.Id && fg[k].HasSomeRights(adminagents.MeaningfulProperties))
                                return true;
                            if (fg[k].RoleId == ff[i].RoleId &&
                                    fg[k].SecuredAdminObjectId == "defaultsetting++++++++++++++++++" &&
                                    fg[k].RightId == adminteams.Id && fg[k].HasSomeRights(adminteams.MeaningfulProperties))
                                return true;
                            if (fg[k].RoleId == ff[i].RoleId &&
                                    fg[k].SecuredAdminObjectId == "defaultsetting++++++++++++++++++" &&
                                    fg[k].RightId == adminqueues.Id && fg[k].HasSomeRights(adminqueues.MeaningfulProperties))
                                return true;
                            if (fg[k].RoleId == ff[i].RoleId &&
                                    fg[k].SecuredAdminObjectId == "defaultsetting++++++++++++++++++" &&
                                    fg[k].RightId == admincampaigns.Id && fg[k].HasSomeRights(admincampaigns.MeaningfulProperties))
                                return true;
                            if (fg[k].RoleId == ff[i].RoleId &&
                                    fg[k].SecuredAdminObjectId == "defaultsetting++++++++++++++++++" &&
                                    fg[k].RightId == adminactivities.Id && fg[k].HasSomeRights(adminactivities.MeaningfulProperties))
                                return true;
                            if (fg[k].RoleId == ff[i].RoleId &&
                                    fg[k].SecuredAdminObjectId == "defaultsetting++++++++++++++++++" &&
                                    fg[k].RightId == adminothers.Id && fg[k].HasSomeRights(adminothers.MeaningfulProperties))
                                return true;
                            // The adminobject right is accepted on any secured object, since no
                            // SecuredAdminObjectId condition applies.
                            if (fg[k].RoleId == ff[i].RoleId &&
                                    fg[k].RightId == adminobject.Id && fg[k].HasSomeRights(adminobject.MeaningfulProperties))
                                return true;
                        }
                    }
                }

                return false;
            }
            finally
            {
                mLock.ReleaseReaderLock();
            }
        }

        #endregion

        #region IsSupervisor
        /// <summary>
        /// Both rights must exist or the result is false. Here the lock is taken before the rights
        /// are looked up, and the early returns still release it through finally.
        /// </summary>
        public bool IsSupervisor(string agentId)
        {
            mLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                Right supervisorownrights = GetRight("supervisorown+++++++++++++++++++");
                if (supervisorownrights == null) return false;

                Right supervisor = GetRight("supervisor++++++++++++++++++++++");
                if (supervisor == null) return false;

                for (int i = 0; i < ff.Length; i++)
                {
                    if (ff[i].AgentId == agentId)
                    {
                        for (int k = 0; k < fg.Length; k++)
                        {
                            // The supervisorown right counts only on the default-setting secured
                            // object, while the supervisor right below counts on any object.
                            if (fg[k].RoleId == ff[i].RoleId &&
                                    fg[k].RightId == supervisorownrights.Id && fg[k].HasSomeRights(supervisorownrights.MeaningfulProperties) &&
                                    fg[k].SecuredAdminObjectId == "defaultsetting++++++++++++++++++")
                                return true;
                            if (fg[k].RoleId == ff[i].RoleId &&
                                    fg[k].RightId == supervisor.Id && fg[k].HasSomeRights(supervisor.MeaningfulProperties))
                                return true;
                        }
                    }
                }

                return false;
            }
            finally
            {
                mLock.ReleaseReaderLock();
            }
        }
        #endregion

        #region IsAgent
        /// <summary>
        /// True when any entry for the agent's roles carries the agent right with some of its
        /// MeaningfulProperties. False if that right does not exist.
        /// </summary>
        public bool IsAgent(string agentId)
        {
            mLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                Right agentRights = GetRight("agent+++++++++++++++++++++++++++");
                if (agentRights == null) return false;

                for (int i = 0; i < ff.Length; i++)
                {
                    if (ff[i].AgentId == agentId)
                    {
                        for (int k = 0; k < fg.Length; k++)
                        {
                            if (fg[k].RoleId == ff[i].RoleId &&
                                    fg[k].RightId == agentRights.Id && fg[k].HasSomeRights(agentRights.MeaningfulProperties))
                                return true;
                        }
                    }
                }

                return false;
            }
            finally
            {
                mLock.ReleaseReaderLock();
            }
        }
        #endregion

        #region IsReporter
        /// <summary>
        /// Same scan as IsAgent, using the reporting right.
        /// </summary>
        public bool IsReporter(string agentId)
        {
            mLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                Right reportingRights = GetRight("reporting+++++++++++++++++++++++");
                if (reportingRights == null) return false;

                for (int i = 0; i < ff.Length; i++)
                {
                    if (ff[i].AgentId == agentId)
                    {
                        for (int k = 0; k < fg.Length; k++)
                        {
                            if (fg[k].RoleId == ff[i].RoleId &&
                                    fg[k].RightId == reportingRights.Id && fg[k].HasSomeRights(reportingRights.MeaningfulProperties))
                                return true;
                        }
                    }
                }

                return false;
            }
            finally
            {
                mLock.ReleaseReaderLock();
            }
        }
        #endregion

        #region IsRecorder
        /// <summary>
        /// Same scan, using the recording right and its MeaningfulProperties.
        /// </summary>
        public bool IsRecorder(string agentId)
        {
            mLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                Right recordingRights = GetRight("recording+++++++++++++++++++++++");
                if (recordingRights == null) return false;

                for (int i = 0; i < ff.Length; i++)
                {
                    if (ff[i].AgentId == agentId)
                    {
                        for (int k = 0; k < fg.Length; k++)
                        {
                            if (fg[k].RoleId == ff[i].RoleId &&
                                    fg[k].RightId == recordingRights.Id && fg[k].HasSomeRights(recordingRights.MeaningfulProperties))
                                return true;
                        }
                    }
                }
                return false;
            }
            finally
            {
                mLock.ReleaseReaderLock();
            }
        }
        #endregion

        #region IsPowerRecorder
        /// <summary>
        /// Uses the same recording right as IsRecorder but requires RightPropertes.Power
        /// specifically. A recorder without Power is therefore not a power recorder.
        /// </summary>
        public bool IsPowerRecorder(string agentId)
        {
            mLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                Right recordingRights = GetRight("recording+++++++++++++++++++++++");
                if (recordingRights == null) return false;

                for (int i = 0; i < ff.Length; i++)
                {
                    if (ff[i].AgentId == agentId)
                    {
                        for (int k = 0; k < fg.Length; k++)
                        {
                            if (fg[k].RoleId == ff[i].RoleId &&
                                    fg[k].RightId == recordingRights.Id && fg[k].HasSomeRights(RightPropertes.Power))
                                return true;
                        }
                    }
                }

                return false;
            }
            finally
            {
                mLock.ReleaseReaderLock();
            }
        }
        #endregion

        #region CustomerVisibilityLevel
        /// <summary>
        /// Returns 1 when any entry for the agent's roles has RightId equal to the agent right
        /// literal and PowerUser set to true; otherwise 0. Here RightId is compared to the literal
        /// directly, with no GetRight lookup, and a null PowerUser counts as false.
        /// </summary>
        public int CustomerVisibilityLevel(string agentId)
        {
            mLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                for (int i = 0; i < ff.Length; i++)
                {
                    if (ff[i].AgentId == agentId)
                    {
                        for (int k = 0; k < fg.Length; k++)
                        {
                            if (fg[k].RoleId == ff[i].RoleId &&
                                fg[k].RightId == ("agent+++++++++++++++++++++++++++") &&
                                fg[k].PowerUser.GetValueOrDefault(false))
                                return 1;
                        }
                    }
                }

                return 0;
            }
            finally
            {
                mLock.ReleaseReaderLock();
            }
        }
        #endregion

        /// <summary>
        /// The four activity kinds share GetActivity, and the as cast yields null for an activity
        /// that is not an AdminObject. Any other target type is logged and gives null.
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
                default:
                    Monitoring.Log(string.Format("Could not find object with id {0} of type {1}", id, targetType), "AdminAccess");
                    return null;
            }
        }

        #region Rights
        /// <summary>
        /// Delegates to GetObjectRights for the agent right and returns its tri-state result
        /// unchanged.
        /// </summary>
        private bool? HasAgentRightsOnAdminObject(string userid, AdminObject admobj, RightAction action)
        {
            return GetObjectRights(userid, admobj, "agent+++++++++++++++++++++++++++", action);
        }
        #endregion

        #region Supervisor Rights
        /// <summary>
        /// First, a non-null supervisorown default right decides alone when the object relates to
        /// the user's own affectations. For agents and queues, the related teams are then checked
        /// recursively. Any explicit team denial returns false, and any team grant sets
        /// teamWithFlag. Example: an agent in team A (granted) and team B (undecided), with no own
        /// right, yields true; if B is denied, the result is false. Recursion stops after one
        /// level, because a Team takes the final branch.
        /// </summary>
        private bool? HasSupervisorRight(string userid, AdminObject admobj, RightAction action)
        {
            bool? supervisorOwnResult = GetObjectDefaultRights(userid, admobj, "supervisorown+++++++++++++++++++", action);
            if (supervisorOwnResult != null && IsRelatedToOwnAffectations(userid, admobj))
            {
                return supervisorOwnResult;
            }

            if (admobj is Agent || admobj is Queue)
            {
                bool teamWithFlag = false;
                if (admobj is Agent)
                {
                    // An agent's related teams are the teams in its AgentTeams.
                    foreach (AgentTeam team in ((Agent)admobj).AgentTeams)
                    {
                        bool? eTeamRights = HasSupervisorRight(userid, team.Team, action);
                        if (eTeamRights != null)
                        {
                            if (!eTeamRights.Value)
                                return false;

                            if (eTeamRights.Value)
                                teamWithFlag = true;
                        }
                    }
                }
                else if (admobj is Queue)
                {
                    Queue queue = (Queue)admobj;
                    // A queue's related teams are all Teams with a cross point to it. A team with
                    // two cross points to the same queue is evaluated twice, with the same result.
                    foreach (Team team in Teams)
                    {
                        foreach (TeamCrossPoint crosspoint in team.CrossPoints)
                        {
                            if (crosspoint.QueueId == queue.Id)
                            {
                                bool? eTeamRights = HasSupervisorRight(userid, team, action);
                                if (eTeamRights != null)
                                {
                                    if (!eTeamRights.Value)
                                        return false;
                                    else if (eTeamRights.Value)
                                        teamWithFlag = true;
                                }
                            }
                        }
                    }
                }
                // The object's own supervisor right takes precedence when it is decided, so an
                // explicit false overrides team grants. A team grant only fills in for an
                // undecided own right.
                var baseResult = GetObjectRights(userid, admobj, "supervisor++++++++++++++++++++++", action);
                if (baseResult == null && teamWithFlag)
                {
                    return true;
                }
                return baseResult;
            }
            return GetObjectRights(userid, admobj, "supervisor++++++++++++++++++++++", action);
        }

        /// <summary>
        /// Read-level supervisor check, in the same tri-state form.
        /// </summary>
        public bool? HasSupervisorReadRight(string userid, AdminObject admobj)
        {
            return HasSupervisorRight(userid, admobj, RightAction.Read);
        }
        /// <summary>
        /// Power-level supervisor check. SupervisorCanListen relies on it.
        /// </summary>
        public bool? HasSupervisorPowerRight(string userid, AdminObject admobj)
        {
            return HasSupervisorRight(userid, admobj, RightAction.Power);
        }
        /// <summary>
        /// Checks power rights on the activity, queue, team and agent, in that order, skipping any
        /// that do not resolve. Any denial returns false immediately.
        /// </summary>
        public bool SupervisorCanListen(string userid, string activityId, string queueId, string teamId, string agentId)
        {
            AdminObject actvAdmObj = GetActivity(activityId) as AdminObject;
            AdminObject queueAdmObj = GetQueue(queueId);
            AdminObject teamAdmObj = GetTeam(teamId);
            AdminObject agentAdmObj = GetAgent(agentId);

            bool? hasRight = null;
            bool hasRightWithValue = false;
            if (actvAdmObj != null)
            {
                // GetValueOrDefault turns an undecided null into false. Any resolved object
                // without an explicit grant therefore ends the check with false.
                hasRight = HasSupervisorPowerRight(userid, actvAdmObj).GetValueOrDefault();
                if (hasRight != null)
                {
                    if (hasRight.Value)
                        hasRightWithValue = true;
                    else
                        return false;
                }
            }
            if (queueAdmObj != null)
            {
                hasRight = HasSupervisorPowerRight(userid, queueAdmObj).GetValueOrDefault();
                if (hasRight != null)
                {
                    if (hasRight.Value)
                        hasRightWithValue = true;
                    else
                        return false;
                }
            }
            if (teamAdmObj != null)
            {
                hasRight = HasSupervisorPowerRight(userid, teamAdmObj).GetValueOrDefault();
                if (hasRight != null)
                {
                    if (hasRight.Value)
                        hasRightWithValue = true;
                    else
                        return false;
                }
            }
            if (agentAdmObj != null)
            {
                hasRight = HasSupervisorPowerRight(userid, agentAdmObj).GetValueOrDefault();
                if (hasRight != null)
                {
                    if (hasRight.Value)
                        hasRightWithValue = true;
                    else
                        return false;
                }
            }

            // True only if at least one object resolved and granted power. If none of the four ids
            // resolves, the result is false.
            if(hasRightWithValue)
                return true;
            return false;
        }
        /// <summary>
        /// Full-level supervisor check, in the same tri-state form.
        /// </summary>
        public bool? HasSupervisorFullRight(string userid, AdminObject admobj)
        {
            return HasSupervisorRight(userid, admobj, RightAction.Full);
        }
        #endregion
    }
}
