namespace ZalriRex.Admin
{
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using global::ZalriRex;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    public partial class AdminAccess
    {
        #region Get

        /// <summary>
        /// All lookups in this class read the cached arrays under the au reader lock with an
        /// infinite timeout (-1), and release it in finally so an exception cannot leave the lock
        /// held. Results are copied into new arrays, but the objects inside them are shared with
        /// the cache.
        /// </summary>
        public Queue[] GetActiveQueues(MediaType media)
        {
            List<Queue> Found = new List<Queue>();

            // The -1 timeout means this call waits for a writer indefinitely instead of timing
            // out.
            au.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < eb.Length; i++)
                {
                    // Only queues that are both active and of the requested media type are
                    // returned.
                    if (eb[i].Active)
                    {
                        if (eb[i].Type == media)
                        {
                            Found.Add(eb[i]);
                        }
                    }
                }
            }
            finally
            {
                au.ReleaseReaderLock();
            }

            return (Found.ToArray());
        }

        private Campaign GetCampaignInLockedZone(string A)
        {
            for (int i = 0; i < bm.Length; i++)
            {
                if (bm[i].Id.Equals(A))
                {
                    return (bm[i]);
                }
            }
            return (null);
        }

        #region Preprocessors

        public Preprocessor[] GetPreprocessors(MediaType media)
        {
            List<Preprocessor> Found = new List<Preprocessor>();

            au.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < fz.Length; i++)
                {
                    if (fz[i].Type == media)
                    {
                        Found.Add(fz[i]);
                    }
                }
            }
            finally
            {
                au.ReleaseReaderLock();
            }

            return (Found.ToArray());
        }

        /// <summary>
        /// The hidden preprocessor for a media type is stored with the negated value of that media
        /// type in MediaType. Example: a media value of 2 matches an entry whose MediaType is -2.
        /// </summary>
        public Preprocessor GetHiddenPreprocessor(MediaType media)
        {
            au.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < fz.Length; i++)
                {
                    if (fz[i].MediaType == -(int)media)
                    {
                        return (fz[i]);
                    }
                }
            }
            finally
            {
                au.ReleaseReaderLock();
            }

            return (null);
        }

        #endregion

        #region Appointments

        /// <summary>
        /// Each lookup by id uses string Equals, so a null id matches nothing and gives an empty
        /// result instead of throwing.
        /// </summary>
        public AppointmentsArea[] GetAppointmentsAreasFromContext(string id)
        {
            List<AppointmentsArea> Found = new List<AppointmentsArea>();

            au.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < gd.Length; i++)
                {
                    if (gd[i].Context.Equals(id))
                    {
                        Found.Add(gd[i]);
                    }
                }
            }
            finally
            {
                au.ReleaseReaderLock();
            }

            return (Found.ToArray());
        }

        public AppointmentsMember[] GetAppointmentsMembersFromContext(string id)
        {
            List<AppointmentsMember> Found = new List<AppointmentsMember>();

            au.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < gf.Length; i++)
                {
                    if (gf[i].Context.Equals(id))
                    {
                        Found.Add(gf[i]);
                    }
                }
            }
            finally
            {
                au.ReleaseReaderLock();
            }

            return (Found.ToArray());
        }

        public AppointmentsSkill[] GetAppointmentsSkillsFromContext(string id)
        {
            List<AppointmentsSkill> Found = new List<AppointmentsSkill>();

            au.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < gh.Length; i++)
                {
                    if (gh[i].Context.Equals(id))
                    {
                        Found.Add(gh[i]);
                    }
                }
            }
            finally
            {
                au.ReleaseReaderLock();
            }

            return (Found.ToArray());
        }

        public AppointmentsLanguage[] GetAppointmentsLanguagesFromContext(string id)
        {
            List<AppointmentsLanguage> Found = new List<AppointmentsLanguage>();

            au.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < gj.Length; i++)
                {
                    if (gj[i].Context.Equals(id))
                    {
                        Found.Add(gj[i]);
                    }
                }
            }
            finally
            {
                au.ReleaseReaderLock();
            }

            return (Found.ToArray());
        }

        /// <summary>
        /// The member lookups below take the reader lock again on the same thread. A
        /// ReaderWriterLock allows this nesting. A link whose MemberId is not found adds a null
        /// element, so the array can contain nulls.
        /// </summary>
        public AppointmentsMember[] GetAppointmentsMembersFromArea(string id)
        {
            List<AppointmentsMember> Found = new List<AppointmentsMember>();

            au.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < gg.Length; i++)
                {
                    if (gg[i].AreaId.Equals(id))
                    {
                        Found.Add(GetAppointmentsMember(gg[i].MemberId));
                    }
                }
            }
            finally
            {
                au.ReleaseReaderLock();
            }

            return (Found.ToArray());
        }

        /// <summary>
        /// As with the area lookup, an unknown MemberId in a skill link adds a null element.
        /// </summary>
        public AppointmentsMember[] GetAppointmentsMembersFromSkill(string id)
        {
            List<AppointmentsMember> Found = new List<AppointmentsMember>();

            au.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < gi.Length; i++)
                {
                    if (gi[i].SkillId.Equals(id))
                    {
                        Found.Add(GetAppointmentsMember(gi[i].MemberId));
                    }
                }
            }
            finally
            {
                au.ReleaseReaderLock();
            }

            return (Found.ToArray());
        }

        /// <summary>
        /// As with the area lookup, an unknown MemberId in a language link adds a null element.
        /// </summary>
        public AppointmentsMember[] GetAppointmentsMembersFromLanguage(string id)
        {
            List<AppointmentsMember> Found = new List<AppointmentsMember>();

            au.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < gk.Length; i++)
                {
                    if (gk[i].LanguageId.Equals(id))
                    {
                        Found.Add(GetAppointmentsMember(gk[i].MemberId));
                    }
                }
            }
            finally
            {
                au.ReleaseReaderLock();
            }

            return (Found.ToArray());
        }

        /// <summary>
        /// An unknown AreaId in a link adds a null element to the result.
        /// </summary>
        public AppointmentsArea[] GetAppointmentsAreasFromMember(string id)
        {
            List<AppointmentsArea> Found = new List<AppointmentsArea>();

            au.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < gg.Length; i++)
                {
                    if (gg[i].MemberId.Equals(id))
                    {
                        Found.Add(GetAppointmentsArea(gg[i].AreaId));
                    }
                }
            }
            finally
            {
                au.ReleaseReaderLock();
            }

            return (Found.ToArray());
        }

        #endregion

        #region Activities

        /// <summary>
        /// Returns the other activities in the same campaign, outbound first and then those in fv,
        /// excluding the given activity itself. An unknown activity gives an empty array. The
        /// campaign is read before the lock is taken.
        /// </summary>
        public IActivity[] GetSistersActivities(string activityId)
        {
            List<IActivity> Found = new List<IActivity>();
            IActivity activity = GetActivity(activityId);

            if (activity != null)
            {
                string campaignId = activity.CampaignId;

                au.AcquireReaderLock(-1);
                try
                {
                    foreach (KeyValuePair<string, OutboundActivity> kvp in fw)
                    {
                        if (kvp.Value.CampaignId.Equals(campaignId) && !kvp.Value.Id.Equals(activityId))
                        {
                            Found.Add(kvp.Value);
                        }
                    }
                    for (int i = 0; i < fv.Length; i++)
                    {
                        if (fv[i].CampaignId.Equals(campaignId) && !fv[i].Id.Equals(activityId))
                        {
                            Found.Add(fv[i]);
                        }
                    }
                }
                finally
                {
                    au.ReleaseReaderLock();
                }
            }

            return (Found.ToArray());
        }

        /// <summary>
        /// Outbound siblings only. Here exclusion compares the dictionary key, whereas
        /// GetSistersActivities compares Value.Id.
        /// </summary>
        public OutboundActivity[] GetSistersOutboundActivities(string activityId)
        {
            List<OutboundActivity> Found = new List<OutboundActivity>();
            IActivity activity = GetActivity(activityId);

            if (activity != null)
            {
                string campaignId = activity.CampaignId;

                au.AcquireReaderLock(-1);
                try
                {
                    foreach (KeyValuePair<string, OutboundActivity> kvp in fw)
                    {
                        if (kvp.Value.CampaignId.Equals(campaignId) && !kvp.Key.Equals(activityId))
                        {
                            Found.Add(kvp.Value);
                        }
                    }
                }
                finally
                {
                    au.ReleaseReaderLock();
                }
            }

            return (Found.ToArray());
        }

        public OutboundActivity[] GetOutboundActivities(string campId)
        {
            List<OutboundActivity> Found = new List<OutboundActivity>();

            au.AcquireReaderLock(-1);
            try
            {
                foreach (KeyValuePair<string, OutboundActivity> kvp in fw)
                {
                    if (kvp.Value.CampaignId.Equals(campId))
                    {
                        Found.Add(kvp.Value);
                    }
                }
            }
            finally
            {
                au.ReleaseReaderLock();
            }

            return (Found.ToArray());
        }

        /// <summary>
        /// Only activities with State above zero count as active.
        /// </summary>
        public OutboundActivity[] GetActiveOutboundActivities(string campId)
        {
            List<OutboundActivity> Found = new List<OutboundActivity>();

            au.AcquireReaderLock(-1);
            try
            {
                foreach (KeyValuePair<string, OutboundActivity> kvp in fw)
                {
                    if (kvp.Value.CampaignId.Equals(campId) && kvp.Value.State > 0)
                    {
                        Found.Add(kvp.Value);
                    }
                }
            }
            finally
            {
                au.ReleaseReaderLock();
            }

            return (Found.ToArray());
        }

        public ActivitySkill[] GetActivitySkills(string activityId)
        {
            List<ActivitySkill> Found = new List<ActivitySkill>();

            au.AcquireReaderLock(-1);
            try
            {
                foreach (ActivitySkill activitySkill in fr)
                {
                    if (activitySkill.ActivityId.Equals(activityId))
                    {
                        Found.Add(activitySkill);
                    }
                }
            }
            finally
            {
                au.ReleaseReaderLock();
            }

            return (Found.ToArray());
        }

        public ActivityLanguage[] GetActivityLanguages(string activityId)
        {
            List<ActivityLanguage> Found = new List<ActivityLanguage>();

            au.AcquireReaderLock(-1);
            try
            {
                foreach (ActivityLanguage activityLanguage in fs)
                {
                    if (activityLanguage.ActivityId.Equals(activityId))
                    {
                        Found.Add(activityLanguage);
                    }
                }
            }
            finally
            {
                au.ReleaseReaderLock();
            }

            return (Found.ToArray());
        }

        /// <summary>
        /// Outbound activities come first in the result, followed by those from fv.
        /// </summary>
        public IActivity[] GetActivities(string campId)
        {
            List<IActivity> Found = new List<IActivity>();

            au.AcquireReaderLock(-1);
            try
            {
                foreach (KeyValuePair<string, OutboundActivity> kvp in fw)
                {
                    if (kvp.Value.CampaignId.Equals(campId))
                    {
                        Found.Add(kvp.Value);
                    }
                }
                for (int i = 0; i < fv.Length; i++)
                {
                    if (fv[i].CampaignId.Equals(campId))
                    {
                        Found.Add(fv[i]);
                    }
                }
            }
            finally
            {
                au.ReleaseReaderLock();
            }

            return (Found.ToArray());
        }

        #endregion

        #region Plannings

        /// <summary>
        /// A planning is closed when CheckPlanning returns a non-null reason. An unknown planning
        /// id counts as not closed.
        /// </summary>
        public bool IsPlanningClosed(string planningId, DateTime dt)
        {
            Planning planning = GetPlanning(planningId);

            return (planning != null && planning.CheckPlanning(dt) != null);
        }

        /// <summary>
        /// An unknown planning is treated as always open, with nextCheck set to DateTime.MaxValue
        /// so the caller never needs to re-check.
        /// </summary>
        public bool IsPlanningOpen(string planningId, DateTime dt, out DateTime nextCheck)
        {
            Planning planning = GetPlanning(planningId);

            if (planning != null)
            {
                return (planning.IsOpen(dt, out nextCheck));
            }

            nextCheck = DateTime.MaxValue;
            return (true);
        }

        /// <summary>
        /// True only when the activity's first resolvable planning reports a closed reason at dt.
        /// An unknown activity, or one with no resolvable planning, counts as not closed.
        /// </summary>
        public bool CheckPlanningClosed(string inactId, DateTime dt)
        {
            IActivity activity = GetActivity(inactId);
            Planning planning = null;

            if (activity is InboundActivity)
            {
                InboundActivity inAct = (InboundActivity)activity;

                // Stops at the first ClosedAction whose PlanningId resolves. Later actions never
                // supply the planning, even if they reference a different one.
                for (int i = 0; i < inAct.ClosedActions.Count && planning == null; i++)
                {
                    planning = GetPlanning(inAct.ClosedActions[i].PlanningId);
                }

                return (planning != null && planning.CheckPlanning(dt) != null);
            }

            if (activity is OutboundActivity)
            {
                OutboundActivity outAct = (OutboundActivity)activity;

                for (int i = 0; i < outAct.ClosedActions.Count && planning == null; i++)
                {
                    planning = GetPlanning(outAct.ClosedActions[i].PlanningId);
                }

                return (planning != null && planning.CheckPlanning(dt) != null);
            }

            return (false);
        }

        /// <summary>
        /// Returns the id of the planning that CheckPlanningClosed and CheckPlanning would use, or
        /// null if there is none.
        /// </summary>
        public string GetPlanningFromActivity(string inactId)
        {
            IActivity activity = GetActivity(inactId);
            Planning planning = null;

            if (activity is InboundActivity)
            {
                InboundActivity inAct = (InboundActivity)activity;

                for (int i = 0; i < inAct.ClosedActions.Count && planning == null; i++)
                {
                    planning = GetPlanning(inAct.ClosedActions[i].PlanningId);
                }

                return (planning != null ? planning.Id : null);
            }

            if (activity is OutboundActivity)
            {
                OutboundActivity outAct = (OutboundActivity)activity;

                for (int i = 0; i < outAct.ClosedActions.Count && planning == null; i++)
                {
                    planning = GetPlanning(outAct.ClosedActions[i].PlanningId);
                }

                return (planning != null ? planning.Id : null);
            }

            return (null);
        }

        /// <summary>
        /// Returns the closed action that applies at dt, or null when the activity is open,
        /// unknown, or has no planning that resolves. The planning comes from the first closed
        /// action whose PlanningId resolves. An action whose ClosedReasonId equals the reason from
        /// CheckPlanning wins immediately. Otherwise the last action with an empty reason is
        /// returned as the default. Actions whose action value is 0 never qualify.
        /// </summary>
        public ClosedAction CheckPlanning(string inactId, DateTime dt)
        {
            IActivity activity = GetActivity(inactId);
            Planning planning = null;

            if (activity is InboundActivity)
            {
                InboundActivity inAct = (InboundActivity)activity;

                for (int i = 0; i < inAct.ClosedActions.Count && planning == null; i++)
                {
                    planning = GetPlanning(inAct.ClosedActions[i].PlanningId);
                }

                if (planning == null)
                    return (null);

                string closedReason = planning.CheckPlanning(dt);

                if (closedReason == null)
                    return (null);

                ClosedAction defaultAction = null;

                foreach (ClosedAction closedAction in inAct.ClosedActions)
                {
                    // For inbound activities, only actions that carry a PlanningId are considered.
                    // The outbound branch below has no such filter.
                    if (!string.IsNullOrEmpty(closedAction.PlanningId))
                    {
                        if (closedReason.Equals(closedAction.ClosedReasonId) && closedAction.ActionTypeValue != 0)
                        {
                            return (closedAction);
                        }
                        if (string.IsNullOrEmpty(closedAction.ClosedReasonId) && closedAction.ActionTypeValue != 0)
                        {
                            // No break here. A later default-reason action replaces an earlier
                            // one, while a reason-specific match still returns at once.
                            defaultAction = closedAction;
                        }
                    }
                }

                return (defaultAction);
            }

            if (activity is OutboundActivity)
            {
                OutboundActivity outAct = (OutboundActivity)activity;

                for (int i = 0; i < outAct.ClosedActions.Count && planning == null; i++)
                {
                    planning = GetPlanning(outAct.ClosedActions[i].PlanningId);
                }

                if (planning == null)
                    return (null);

                string closedReason = planning.CheckPlanning(dt);

                if (closedReason == null)
                    return (null);

                ClosedAction defaultAction = null;

                // Outbound activities are judged on OutboundClosingActionValue instead of
                // ActionTypeValue.
                foreach (ClosedAction closedAction in outAct.ClosedActions)
                {
                    if (closedReason.Equals(closedAction.ClosedReasonId) && closedAction.OutboundClosingActionValue != 0)
                    {
                        return (closedAction);
                    }
                    if (string.IsNullOrEmpty(closedAction.ClosedReasonId) && closedAction.OutboundClosingActionValue != 0)
                    {
                        defaultAction = closedAction;
                    }
                }

                return (defaultAction);
            }

            return (null);
        }

        /// <summary>
        /// Caches the result of CheckPlanning for each activity in ki for 60 seconds, so frequent
        /// callers do not re-evaluate the planning on every call. A null result is cached too, so
        /// "not closed" is also reused for the window. The age is measured against the caller's dt,
        /// not the wall clock, so a dt earlier than the cached check gives a negative age and still
        /// hits the cache. Example: a check at 10:00:00 is reused for dt 10:00:59 but recomputed at
        /// 10:01:00.
        /// </summary>
        public ClosedAction CheckCachedPlanning(string inactId, DateTime dt)
        {
            object[] cached = null;

            if (ki.TryGetValue(inactId, out cached) && cached != null)
            {
                DateTime lastCheck = (DateTime)cached[0];
                ClosedAction cachedAction = cached[1] as ClosedAction;

                if (dt.Subtract(lastCheck).TotalSeconds < 60d)
                {
                    return (cachedAction);
                }
            }

            ClosedAction result = CheckPlanning(inactId, dt);
            // The entry is replaced whole rather than edited, so a reader never sees a new time
            // paired with an old action.
            ki[inactId] = new object[] { dt, result };
            return (result);
        }

        /// <summary>
        /// Reads gc directly, unlike CheckPlanning, which uses the activity's own ClosedActions
        /// list.
        /// </summary>
        public ClosedAction[] GetClosedActions(string activityId)
        {
            List<ClosedAction> Found = new List<ClosedAction>();

            au.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < gc.Length; i++)
                {
                    if (gc[i].ActivityId.Equals(activityId))
                    {
                        Found.Add(gc[i]);
                    }
                }
            }
            finally
            {
                au.ReleaseReaderLock();
            }

            return (Found.ToArray());
        }

        #endregion

        /// <summary>
        /// Single-item lookups return the first match by id, or null when nothing matches.
        /// </summary>
        public Attachment GetAttachment(string attachId)
        {
            au.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < dy.Length; i++)
                {
                    if (dy[i].Id.Equals(attachId))
                    {
                        return (dy[i]);
                    }
                }
            }
            finally
            {
                au.ReleaseReaderLock();
            }
            return (null);
        }

        public PredefinedText GetPredefinedText(string predefinedId)
        {
            au.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < dz.Length; i++)
                {
                    if (dz[i].Id.Equals(predefinedId))
                    {
                        return (dz[i]);
                    }
                }
            }
            finally
            {
                au.ReleaseReaderLock();
            }
            return (null);
        }

        public Campaign GetCampaign(string campaignId)
        {
            au.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < ea.Length; i++)
                {
                    if (ea[i].Id.Equals(campaignId))
                    {
                        return (ea[i]);
                    }
                }
            }
            finally
            {
                au.ReleaseReaderLock();
            }
            return (null);
        }

        #endregion

        public virtual Agent GetAgent(string agentId)
        {
            au.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < fm.Length; i++)
                {
                    if (fm[i].Id.Equals(agentId))
                    {
                        return (fm[i]);
                    }
                }
            }
            finally
            {
                au.ReleaseReaderLock();
            }
            return (null);
        }

        public Right GetRight(string rightId)
        {
            au.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < fh.Length; i++)
                {
                    if (fh[i].Id.Equals(rightId))
                    {
                        return (fh[i]);
                    }
                }
            }
            finally
            {
                au.ReleaseReaderLock();
            }
            return (null);
        }

        public Language GetLanguage(string languageId)
        {
            au.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < fj.Length; i++)
                {
                    if (fj[i].Id.Equals(languageId))
                    {
                        return (fj[i]);
                    }
                }
            }
            finally
            {
                au.ReleaseReaderLock();
            }
            return (null);
        }

        public Skill GetSkill(string skillId)
        {
            au.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < fi.Length; i++)
                {
                    if (fi[i].Id.Equals(skillId))
                    {
                        return (fi[i]);
                    }
                }
            }
            finally
            {
                au.ReleaseReaderLock();
            }
            return (null);
        }

        /// <summary>
        /// The parameter is a prompt id, matched against the prompt Id.
        /// </summary>
        public Prompt GetPrompt(string skillId)
        {
            au.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < fk.Length; i++)
                {
                    if (fk[i].Id.Equals(skillId))
                    {
                        return (fk[i]);
                    }
                }
            }
            finally
            {
                au.ReleaseReaderLock();
            }
            return (null);
        }

        public Queue GetQueue(string queueId)
        {
            au.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < eb.Length; i++)
                {
                    if (eb[i].Id.Equals(queueId))
                    {
                        return (eb[i]);
                    }
                }
            }
            finally
            {
                au.ReleaseReaderLock();
            }
            return (null);
        }

        public Pause GetPause(string pauseId)
        {
            au.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < ec.Length; i++)
                {
                    if (ec[i].Id.Equals(pauseId))
                    {
                        return (ec[i]);
                    }
                }
            }
            finally
            {
                au.ReleaseReaderLock();
            }
            return (null);
        }

        /// <summary>
        /// The parameter is a setting id, matched against the setting Id.
        /// </summary>
        public Setting GetSetting(string pauseId)
        {
            au.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < ee.Length; i++)
                {
                    if (ee[i].Id.Equals(pauseId))
                    {
                        return (ee[i]);
                    }
                }
            }
            finally
            {
                au.ReleaseReaderLock();
            }
            return (null);
        }

        public Carrier GetCarrier(string carrierId)
        {
            au.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < ef.Length; i++)
                {
                    if (ef[i].Id.Equals(carrierId))
                    {
                        return (ef[i]);
                    }
                }
            }
            finally
            {
                au.ReleaseReaderLock();
            }
            return (null);
        }

        #region Numbering

        /// <summary>
        /// Both the entry id and the carrier must match, so the same entry id can map to different
        /// numbers for different carriers.
        /// </summary>
        public NumberingPlanEntry GetNumberingPlanEntry(string numberingPlanEntryId, string carrierID)
        {
            au.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < eg.Length; i++)
                {
                    if (eg[i].Id.Equals(numberingPlanEntryId) && eg[i].CarrierId.Equals(carrierID))
                    {
                        return (eg[i]);
                    }
                }
            }
            finally
            {
                au.ReleaseReaderLock();
            }
            return (null);
        }

        /// <summary>
        /// Resolves a numbering plan entry id for the carrier to its number. An id that does not
        /// resolve is returned unchanged, so raw numbers pass straight through. The default carrier
        /// id is a fixed 32-character key.
        /// </summary>
        public string GetOriginator(string rawOriginatorOrNumberingPlanEntryId, string carrierId = "defaultcarrier++++++++++++++++++")
        {
            NumberingPlanEntry entry = GetNumberingPlanEntry(rawOriginatorOrNumberingPlanEntryId, carrierId);

            if (entry != null)
            {
                return (entry.Entry);
            }
            return (rawOriginatorOrNumberingPlanEntryId);
        }

        /// <summary>
        /// Keeps input order and length: each element becomes either its resolved number or itself.
        /// </summary>
        public string[] GetOriginators(string[] rawOriginatorOrNumberingPlanEntryIds, string carrierId = "defaultcarrier++++++++++++++++++")
        {
            List<string> Found = new List<string>();

            foreach (string originator in rawOriginatorOrNumberingPlanEntryIds)
            {
                Found.Add(GetOriginator(originator, carrierId));
            }

            return (Found.ToArray());
        }

        /// <summary>
        /// Returns caller numbers suited to a destination and area. Ids that resolve to a numbering
        /// plan entry for the carrier are filtered. Anything else is passed through as a raw
        /// number, unfiltered and ahead of the filtered entries. Each filter is applied only if the
        /// activity enables it and the input is non-empty. A filter that would leave no entries is
        /// undone, so filtering can narrow the choice but never empties it.
        /// </summary>
        public string[] GetCompatibleOriginators(string destination, string area, OutboundActivity outAct, string[] rawOriginatorOrNumberingPlanEntryIds, string carrierId = "defaultcarrier++++++++++++++++++")
        {
            List<string> Found = new List<string>();
            List<NumberingPlanEntry> entries = new List<NumberingPlanEntry>();

            foreach (string originator in rawOriginatorOrNumberingPlanEntryIds)
            {
                NumberingPlanEntry entry = GetNumberingPlanEntry(originator, carrierId);

                if (entry != null)
                {
                    entries.Add(entry);
                }
                else
                {
                    Found.Add(originator);
                }
            }

            // Snapshot taken before the destination filter so that it can be restored if the
            // filter removes every entry.
            List<NumberingPlanEntry> previous = new List<NumberingPlanEntry>(entries);

            if (outAct.VerifyOriginatorDestinationCompatibility && !string.IsNullOrEmpty(destination))
            {
                for (int i = 0; i < entries.Count; i++)
                {
                    NumberingPlanEntry entry = entries[i];

                    // An entry with no destination pattern is kept, so it stays compatible with
                    // every destination.
                    if (string.IsNullOrEmpty(entry.PhoneMatching))
                        continue;

                    bool matches;

                    // Operator 1 is exact equality, 2 is prefix, 3 is suffix and 4 is a regular
                    // expression found anywhere in the destination. Any other value keeps the
                    // entry. Example: pattern "33" with operator 2 keeps destination "33612..."
                    // and drops "4420...". An invalid regular expression makes Regex throw
                    // ArgumentException.
                    switch (entry.PhoneMatchingOperator)
                    {
                        case 1:
                            matches = string.Equals(entry.PhoneMatching, destination);
                            break;
                        case 2:
                            matches = destination.StartsWith(entry.PhoneMatching);
                            break;
                        case 3:
                            matches = destination.EndsWith(entry.PhoneMatching);
                            break;
                        case 4:
                            matches = Regex.Matches(destination, entry.PhoneMatching).Count > 0;
                            break;
                        default:
                            matches = true;
                            break;
                    }

                    if (!matches)
                    {
                        entries.RemoveAt(i);
                        // Steps back after RemoveAt so the element that shifted into slot i is
                        // still tested.
                        i--;
                    }
                }
            }

            // If the destination filter rejected every entry, fall back to the unfiltered list
            // rather than returning no numbers.
            if (entries.Count == 0)
            {
                entries = previous;
            }

            // The area filter starts from whatever survived the destination step, so destination
            // compatibility takes priority over area compatibility.
            previous = new List<NumberingPlanEntry>(entries);

            if (outAct.VerifyOriginatorAreaCompatibility && !string.IsNullOrEmpty(area))
            {
                for (int i = 0; i < entries.Count; i++)
                {
                    NumberingPlanEntry entry = entries[i];

                    // An entry with no area pattern is kept for every area.
                    if (string.IsNullOrEmpty(entry.AreaMatching))
                        continue;

                    bool matches;

                    // Uses the same operator codes as the destination filter: 1 exact, 2 prefix, 3
                    // suffix, 4 regular expression, anything else keeps the entry.
                    switch (entry.AreaMatchingOperator)
                    {
                        case 1:
                            matches = string.Equals(entry.AreaMatching, area);
                            break;
                        case 2:
                            matches = area.StartsWith(entry.AreaMatching);
                            break;
                        case 3:
                            matches = area.EndsWith(entry.AreaMatching);
                            break;
                        case 4:
                            matches = Regex.Matches(area, entry.AreaMatching).Count > 0;
                            break;
                        default:
                            matches = true;
                            break;
                    }

                    if (!matches)
                    {
                        entries.RemoveAt(i);
                        i--;
                    }
                }
            }

            // If the area filter rejected every entry, fall back to the result of the destination
            // step.
            if (entries.Count == 0)
            {
                entries = previous;
            }

            foreach (NumberingPlanEntry entry in entries)
            {
                Found.Add(entry.Entry);
            }

            return (Found.ToArray());
        }

        /// <summary>
        /// The three built-in format ids are answered without consulting ei or taking the lock.
        /// Each is created on first request and the same instance is returned afterwards.
        /// </summary>
        public NumberFormat GetNumberFormat(string numberFormatId)
        {
            if ("Global++++++++++++++++++++++++++".Equals(numberFormatId))
            {
                if (mx == null)
                {
                    mx = new NumberFormat() { Id = "Global++++++++++++++++++++++++++", Description = "Global", HandlerType = typeof(GlobalFormatEngine).AssemblyQualifiedName };
                }
                return (mx);
            }

            if ("GlobalNoPlus++++++++++++++++++++".Equals(numberFormatId))
            {
                if (my == null)
                {
                    my = new NumberFormat() { Id = "GlobalNoPlus++++++++++++++++++++", Description = "Global no plus", HandlerType = typeof(GlobalNoPlusFormatEngine).AssemblyQualifiedName };
                }
                return (my);
            }

            if ("Neutral+++++++++++++++++++++++++".Equals(numberFormatId))
            {
                if (mz == null)
                {
                    mz = new NumberFormat() { Id = "Neutral+++++++++++++++++++++++++", Description = "Neutral", HandlerType = typeof(NeutralFormatEngine).AssemblyQualifiedName };
                }
                return (mz);
            }

            // Ids other than the built-in ones are looked up in the cached formats. An unknown id
            // gives null.
            au.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < ei.Length; i++)
                {
                    if (ei[i].Id.Equals(numberFormatId))
                    {
                        return (ei[i]);
                    }
                }
            }
            finally
            {
                au.ReleaseReaderLock();
            }
            return (null);
        }

        #endregion

        /// <summary>
        /// Prepares the qualification tree against the full Qualifications set on every lookup,
        /// while the reader lock is still held, before returning it.
        /// </summary>
        public virtual Qualification GetQualification(string qualificationId)
        {
            au.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < eq.Length; i++)
                {
                    if (eq[i].Id.Equals(qualificationId))
                    {
                        eq[i].PrepareTree(Qualifications);
                        return (eq[i]);
                    }
                }
            }
            finally
            {
                au.ReleaseReaderLock();
            }
            return (null);
        }

        public Phone GetPhone(string phoneId)
        {
            au.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < er.Length; i++)
                {
                    if (er[i].Id.Equals(phoneId))
                    {
                        return (er[i]);
                    }
                }
            }
            finally
            {
                au.ReleaseReaderLock();
            }
            return (null);
        }

        public Location GetLocation(string locationId)
        {
            au.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < ez.Length; i++)
                {
                    if (ez[i].Id.Equals(locationId))
                    {
                        return (ez[i]);
                    }
                }
            }
            finally
            {
                au.ReleaseReaderLock();
            }
            return (null);
        }

        public AppointmentsContext GetAppointmentsContext(string id)
        {
            au.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < ge.Length; i++)
                {
                    if (ge[i].Id.Equals(id))
                    {
                        return (ge[i]);
                    }
                }
            }
            finally
            {
                au.ReleaseReaderLock();
            }
            return (null);
        }

        public AppointmentsArea GetAppointmentsArea(string id)
        {
            au.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < gd.Length; i++)
                {
                    if (gd[i].Id.Equals(id))
                    {
                        return (gd[i]);
                    }
                }
            }
            finally
            {
                au.ReleaseReaderLock();
            }
            return (null);
        }

        public AppointmentsMember GetAppointmentsMember(string id)
        {
            au.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < gf.Length; i++)
                {
                    if (gf[i].Id.Equals(id))
                    {
                        return (gf[i]);
                    }
                }
            }
            finally
            {
                au.ReleaseReaderLock();
            }
            return (null);
        }

        public AppointmentsSkill GetAppointmentsSkill(string id)
        {
            au.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < gh.Length; i++)
                {
                    if (gh[i].Id.Equals(id))
                    {
                        return (gh[i]);
                    }
                }
            }
            finally
            {
                au.ReleaseReaderLock();
            }
            return (null);
        }

        public AppointmentsLanguage GetAppointmentsLanguage(string id)
        {
            au.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < gj.Length; i++)
                {
                    if (gj[i].Id.Equals(id))
                    {
                        return (gj[i]);
                    }
                }
            }
            finally
            {
                au.ReleaseReaderLock();
            }
            return (null);
        }
    }
}
