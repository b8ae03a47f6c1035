/*
 * Answers read-only queries against the configuration AdminAccess keeps in memory: queues,
 * preprocessors, appointment entities and their relation rows, activities, plannings and closed
 * actions, numbering plans, number formats, and single items looked up by id. Nearly every method
 * takes the shared mLock reader lock, scans linearly, and returns either the first item whose Id
 * equals the argument or a new array of all matches. If ids repeat, the earliest entry wins. The
 * appointment relation lookups call GetAppointmentsMember or GetAppointmentsArea while already
 * holding the reader lock, so that lock is taken again on the same thread. CheckCachedPlanning
 * keeps a sixty-second result per activity in ki on top of CheckPlanning. GetCompatibleOriginators
 * narrows numbering-plan entries by destination and area, but a filter never leaves the candidate
 * list empty.
 */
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
        /// All lookups in this class read the cached arrays under the mLock reader lock with an
        /// infinite timeout (-1), and release it in finally so an exception cannot leave the lock
        /// held. Results are copied into new arrays, but the objects inside them are shared with
        /// the cache.
        /// </summary>
        public Queue[] GetActiveQueues(MediaType media)
        {
            List<Queue> Found = new List<Queue>();

            mLock.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < mQueues.Length; i++)
                {
                    // A queue is returned only when it is Active and its Type equals media, so
                    // inactive queues of the requested media are left out; the result keeps cache
                    // order and is empty when nothing matches.
                    if (mQueues[i].Active)
                    {
                        if (mQueues[i].Type == media)
                        {
                            Found.Add(mQueues[i]);
                        }
                    }
                }
            }
            finally
            {
                mLock.ReleaseReaderLock();
            }

            return (Found.ToArray());
        }

        /// <summary>
        /// Scans the campaigns array without taking mLock itself and returns the first entry whose
        /// Id equals A, or null when there is none.
        /// </summary>
        private Campaign GetCampaignInLockedZone(string A)
        {
            for (int i = 0; i < campaigns.Length; i++)
            {
                if (campaigns[i].Id.Equals(A))
                {
                    return (campaigns[i]);
                }
            }
            return (null);
        }

        #region Preprocessors

        public Preprocessor[] GetPreprocessors(MediaType media)
        {
            List<Preprocessor> Found = new List<Preprocessor>();

            mLock.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < mPreprocessors.Length; i++)
                {
                    // Compares the Type property. GetHiddenPreprocessor instead compares the
                    // integer MediaType with the negated media value.
                    if (mPreprocessors[i].Type == media)
                    {
                        Found.Add(mPreprocessors[i]);
                    }
                }
            }
            finally
            {
                mLock.ReleaseReaderLock();
            }

            return (Found.ToArray());
        }

        public Preprocessor GetHiddenPreprocessor(MediaType media)
        {
            mLock.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < mPreprocessors.Length; i++)
                {
                    // Matches when the integer MediaType is the negation of media's value. For a
                    // media value of 3, the entry whose MediaType is -3 is returned.
                    if (mPreprocessors[i].MediaType == -(int)media)
                    {
                        // Returning from inside try still runs the finally block, so the reader
                        // lock is released on this early-return path as well; null comes back only
                        // after the whole array was scanned.
                        return (mPreprocessors[i]);
                    }
                }
            }
            finally
            {
                mLock.ReleaseReaderLock();
            }

            return (null);
        }

        #endregion

        #region Appointments

        public AppointmentsArea[] GetAppointmentsAreasFromContext(string id)
        {
            List<AppointmentsArea> Found = new List<AppointmentsArea>();

            mLock.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < mAppointmentsAreas.Length; i++)
                {
                    // Context.Equals(id) is called on each cached area, so an area with a null
                    // Context would throw here; matching areas are collected in cache order.
                    if (mAppointmentsAreas[i].Context.Equals(id))
                    {
                        Found.Add(mAppointmentsAreas[i]);
                    }
                }
            }
            finally
            {
                mLock.ReleaseReaderLock();
            }

            return (Found.ToArray());
        }

        public AppointmentsMember[] GetAppointmentsMembersFromContext(string id)
        {
            List<AppointmentsMember> Found = new List<AppointmentsMember>();

            mLock.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < mAppointmentsMembers.Length; i++)
                {
                    if (mAppointmentsMembers[i].Context.Equals(id))
                    {
                        Found.Add(mAppointmentsMembers[i]);
                    }
                }
            }
            finally
            {
                mLock.ReleaseReaderLock();
            }

            return (Found.ToArray());
        }

        public AppointmentsSkill[] GetAppointmentsSkillsFromContext(string id)
        {
            List<AppointmentsSkill> Found = new List<AppointmentsSkill>();

            mLock.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < mAppointmentsSkills.Length; i++)
                {
                    if (mAppointmentsSkills[i].Context.Equals(id))
                    {
                        Found.Add(mAppointmentsSkills[i]);
                    }
                }
            }
            finally
            {
                mLock.ReleaseReaderLock();
            }

            return (Found.ToArray());
        }

        public AppointmentsLanguage[] GetAppointmentsLanguagesFromContext(string id)
        {
            List<AppointmentsLanguage> Found = new List<AppointmentsLanguage>();

            mLock.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < mAppointmentsLanguages.Length; i++)
                {
                    if (mAppointmentsLanguages[i].Context.Equals(id))
                    {
                        Found.Add(mAppointmentsLanguages[i]);
                    }
                }
            }
            finally
            {
                mLock.ReleaseReaderLock();
            }

            return (Found.ToArray());
        }

        public AppointmentsMember[] GetAppointmentsMembersFromArea(string id)
        {
            List<AppointmentsMember> Found = new List<AppointmentsMember>();

            mLock.AcquireReaderLock(-1);
            try
            {
                // Each row of mAppointmentsRelations links one area id to one member id, and every
                // row whose AreaId equals id contributes one entry to the result.
                for (int i = 0; i < mAppointmentsRelations.Length; i++)
                {
                    if (mAppointmentsRelations[i].AreaId.Equals(id))
                    {
                        // GetAppointmentsMember takes the reader lock again while this method
                        // holds it; ReaderWriterLock lets the same thread reacquire a reader lock
                        // and counts each release. A relation whose MemberId matches no member
                        // adds null, and a member linked twice appears twice.
                        Found.Add(GetAppointmentsMember(mAppointmentsRelations[i].MemberId));
                    }
                }
            }
            finally
            {
                mLock.ReleaseReaderLock();
            }

            return (Found.ToArray());
        }

        public AppointmentsMember[] GetAppointmentsMembersFromSkill(string id)
        {
            List<AppointmentsMember> Found = new List<AppointmentsMember>();

            mLock.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < mAppointmentsMemberSkills.Length; i++)
                {
                    if (mAppointmentsMemberSkills[i].SkillId.Equals(id))
                    {
                        // Same pattern over mAppointmentsMemberSkills: every row with this SkillId
                        // is resolved to its member, so unresolved member ids add null and
                        // duplicate rows give duplicate members.
                        Found.Add(GetAppointmentsMember(mAppointmentsMemberSkills[i].MemberId));
                    }
                }
            }
            finally
            {
                mLock.ReleaseReaderLock();
            }

            return (Found.ToArray());
        }

        public AppointmentsMember[] GetAppointmentsMembersFromLanguage(string id)
        {
            List<AppointmentsMember> Found = new List<AppointmentsMember>();

            mLock.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < mAppointmentsMemberLanguages.Length; i++)
                {
                    if (mAppointmentsMemberLanguages[i].LanguageId.Equals(id))
                    {
                        // Same pattern over mAppointmentsMemberLanguages, keyed on LanguageId,
                        // with the same null and duplicate behaviour.
                        Found.Add(GetAppointmentsMember(mAppointmentsMemberLanguages[i].MemberId));
                    }
                }
            }
            finally
            {
                mLock.ReleaseReaderLock();
            }

            return (Found.ToArray());
        }

        public AppointmentsArea[] GetAppointmentsAreasFromMember(string id)
        {
            List<AppointmentsArea> Found = new List<AppointmentsArea>();

            mLock.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < mAppointmentsRelations.Length; i++)
                {
                    if (mAppointmentsRelations[i].MemberId.Equals(id))
                    {
                        // This is the reverse of GetAppointmentsMembersFromArea over the same
                        // relation rows. Each matching row resolves its AreaId through
                        // GetAppointmentsArea, which re-enters the reader lock. An area id with no
                        // cached area adds null.
                        Found.Add(GetAppointmentsArea(mAppointmentsRelations[i].AreaId));
                    }
                }
            }
            finally
            {
                mLock.ReleaseReaderLock();
            }

            return (Found.ToArray());
        }

        #endregion

        #region Activities

        /// <summary>
        /// Returns the other activities in the same campaign, outbound first and then those in mInboundActivities,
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

                mLock.AcquireReaderLock(-1);
                try
                {
                    foreach (KeyValuePair<string, OutboundActivity> kvp in mOutboundActivities)
                    {
                        // The exclusion compares the activity's own Id, whereas
                        // GetSistersOutboundActivities compares the dictionary key.
                        if (kvp.Value.CampaignId.Equals(campaignId) && !kvp.Value.Id.Equals(activityId))
                        {
                            Found.Add(kvp.Value);
                        }
                    }
                    for (int i = 0; i < mInboundActivities.Length; i++)
                    {
                        if (mInboundActivities[i].CampaignId.Equals(campaignId) && !mInboundActivities[i].Id.Equals(activityId))
                        {
                            Found.Add(mInboundActivities[i]);
                        }
                    }
                }
                finally
                {
                    mLock.ReleaseReaderLock();
                }
            }

            return (Found.ToArray());
        }

        public OutboundActivity[] GetSistersOutboundActivities(string activityId)
        {
            List<OutboundActivity> Found = new List<OutboundActivity>();
            IActivity activity = GetActivity(activityId);

            // When GetActivity finds nothing, the lock is never taken and an empty array comes
            // back. A known inbound activity still yields only outbound sisters here.
            if (activity != null)
            {
                string campaignId = activity.CampaignId;

                mLock.AcquireReaderLock(-1);
                try
                {
                    foreach (KeyValuePair<string, OutboundActivity> kvp in mOutboundActivities)
                    {
                        // The given activity is excluded by dictionary key rather than by the
                        // value's Id.
                        if (kvp.Value.CampaignId.Equals(campaignId) && !kvp.Key.Equals(activityId))
                        {
                            Found.Add(kvp.Value);
                        }
                    }
                }
                finally
                {
                    mLock.ReleaseReaderLock();
                }
            }

            return (Found.ToArray());
        }

        public OutboundActivity[] GetOutboundActivities(string campId)
        {
            List<OutboundActivity> Found = new List<OutboundActivity>();

            mLock.AcquireReaderLock(-1);
            try
            {
                // Results follow the dictionary's enumeration order rather than any array order.
                foreach (KeyValuePair<string, OutboundActivity> kvp in mOutboundActivities)
                {
                    if (kvp.Value.CampaignId.Equals(campId))
                    {
                        Found.Add(kvp.Value);
                    }
                }
            }
            finally
            {
                mLock.ReleaseReaderLock();
            }

            return (Found.ToArray());
        }

        public OutboundActivity[] GetActiveOutboundActivities(string campId)
        {
            List<OutboundActivity> Found = new List<OutboundActivity>();

            mLock.AcquireReaderLock(-1);
            try
            {
                foreach (KeyValuePair<string, OutboundActivity> kvp in mOutboundActivities)
                {
                    // An outbound activity counts as active only when its State is greater than
                    // zero; zero and negative states are left out.
                    if (kvp.Value.CampaignId.Equals(campId) && kvp.Value.State > 0)
                    {
                        Found.Add(kvp.Value);
                    }
                }
            }
            finally
            {
                mLock.ReleaseReaderLock();
            }

            return (Found.ToArray());
        }

        public ActivitySkill[] GetActivitySkills(string activityId)
        {
            List<ActivitySkill> Found = new List<ActivitySkill>();

            mLock.AcquireReaderLock(-1);
            try
            {
                foreach (ActivitySkill activitySkill in mActivitiesSkills)
                {
                    // Returns the ActivitySkill entries themselves, not resolved Skill objects,
                    // for every entry whose ActivityId equals activityId.
                    if (activitySkill.ActivityId.Equals(activityId))
                    {
                        Found.Add(activitySkill);
                    }
                }
            }
            finally
            {
                mLock.ReleaseReaderLock();
            }

            return (Found.ToArray());
        }

        public ActivityLanguage[] GetActivityLanguages(string activityId)
        {
            List<ActivityLanguage> Found = new List<ActivityLanguage>();

            mLock.AcquireReaderLock(-1);
            try
            {
                foreach (ActivityLanguage activityLanguage in mActivitiesLanguages)
                {
                    // Returns the ActivityLanguage entries themselves for this activity id, in
                    // enumeration order, without resolving them to Language objects.
                    if (activityLanguage.ActivityId.Equals(activityId))
                    {
                        Found.Add(activityLanguage);
                    }
                }
            }
            finally
            {
                mLock.ReleaseReaderLock();
            }

            return (Found.ToArray());
        }

        /// <summary>
        /// Outbound activities come first in the result, followed by those from mInboundActivities.
        /// </summary>
        public IActivity[] GetActivities(string campId)
        {
            List<IActivity> Found = new List<IActivity>();

            mLock.AcquireReaderLock(-1);
            try
            {
                // No activity is excluded here, unlike GetSistersActivities, and no state test is
                // applied to outbound entries.
                foreach (KeyValuePair<string, OutboundActivity> kvp in mOutboundActivities)
                {
                    if (kvp.Value.CampaignId.Equals(campId))
                    {
                        Found.Add(kvp.Value);
                    }
                }
                for (int i = 0; i < mInboundActivities.Length; i++)
                {
                    if (mInboundActivities[i].CampaignId.Equals(campId))
                    {
                        Found.Add(mInboundActivities[i]);
                    }
                }
            }
            finally
            {
                mLock.ReleaseReaderLock();
            }

            return (Found.ToArray());
        }

        #endregion

        #region Plannings

        public bool IsPlanningClosed(string planningId, DateTime dt)
        {
            Planning planning = GetPlanning(planningId);

            // A planning counts as closed when its CheckPlanning returns a non-null reason for dt;
            // an unknown planning id is reported as not closed.
            return (planning != null && planning.CheckPlanning(dt) != null);
        }

        public bool IsPlanningOpen(string planningId, DateTime dt, out DateTime nextCheck)
        {
            Planning planning = GetPlanning(planningId);

            if (planning != null)
            {
                return (planning.IsOpen(dt, out nextCheck));
            }

            // With no planning found, the time is reported as open and nextCheck is set to the
            // latest representable DateTime, so no earlier re-check time is suggested.
            nextCheck = DateTime.MaxValue;
            return (true);
        }

        public bool CheckPlanningClosed(string inactId, DateTime dt)
        {
            IActivity activity = GetActivity(inactId);
            Planning planning = null;

            if (activity is InboundActivity)
            {
                InboundActivity inAct = (InboundActivity)activity;

                // Only the first ClosedAction whose PlanningId resolves through GetPlanning
                // decides; the loop stops once planning is non-null and later actions' plannings
                // are never consulted. No actions, or none resolving, give false.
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

            // Unknown ids and activities that are neither InboundActivity nor OutboundActivity are
            // never reported closed.
            return (false);
        }

        public string GetPlanningFromActivity(string inactId)
        {
            IActivity activity = GetActivity(inactId);
            Planning planning = null;

            if (activity is InboundActivity)
            {
                InboundActivity inAct = (InboundActivity)activity;

                // Same first-resolving-planning rule as CheckPlanningClosed; returns that
                // planning's Id, or null when no action's PlanningId resolves.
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

        public ClosedAction CheckPlanning(string inactId, DateTime dt)
        {
            IActivity activity = GetActivity(inactId);
            Planning planning = null;

            if (activity is InboundActivity)
            {
                InboundActivity inAct = (InboundActivity)activity;

                // The planning is chosen as in CheckPlanningClosed: the first ClosedAction whose
                // PlanningId resolves.
                for (int i = 0; i < inAct.ClosedActions.Count && planning == null; i++)
                {
                    planning = GetPlanning(inAct.ClosedActions[i].PlanningId);
                }

                if (planning == null)
                    return (null);

                // CheckPlanning on the planning yields a closed-reason id for dt, or null when the
                // planning is not closed then; null means no action applies.
                string closedReason = planning.CheckPlanning(dt);

                if (closedReason == null)
                    return (null);

                ClosedAction defaultAction = null;

                // Inbound actions with an empty PlanningId are skipped. The first action whose
                // ClosedReasonId equals the reason and whose ActionTypeValue is non-zero wins at
                // once. Otherwise, the last action with an empty ClosedReasonId and a non-zero
                // value is the fallback. Example: for reason R2 with actions (R1,5), (empty,3),
                // (R2,0), (empty,7), the (empty,7) action is returned, because (R2,0) has a zero
                // value.
                foreach (ClosedAction closedAction in inAct.ClosedActions)
                {
                    if (!string.IsNullOrEmpty(closedAction.PlanningId))
                    {
                        if (closedReason.Equals(closedAction.ClosedReasonId) && closedAction.ActionTypeValue != 0)
                        {
                            return (closedAction);
                        }
                        if (string.IsNullOrEmpty(closedAction.ClosedReasonId) && closedAction.ActionTypeValue != 0)
                        {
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

                // Outbound selection follows the same exact-then-default rule but tests
                // OutboundClosingActionValue and does not skip actions whose PlanningId is empty.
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

            // Unknown ids and other activity types give null.
            return (null);
        }

        public ClosedAction CheckCachedPlanning(string inactId, DateTime dt)
        {
            object[] cached = null;

            // ki maps an activity id to a two-element array: the dt of the last evaluation and the
            // ClosedAction it produced, which may be null.
            if (ki.TryGetValue(inactId, out cached) && cached != null)
            {
                DateTime lastCheck = (DateTime)cached[0];
                ClosedAction cachedAction = cached[1] as ClosedAction;

                // A cached result is reused while dt is under 60 seconds after the stored time. If
                // stored at t, a call at t+45s returns the cache and a call at t+60s re-evaluates.
                // A dt earlier than the stored time gives a negative difference and also reuses
                // the cache. A cached null is returned too, so a not-closed answer is remembered
                // as well.
                if (dt.Subtract(lastCheck).TotalSeconds < 60d)
                {
                    return (cachedAction);
                }
            }

            // On a miss or an expired entry, the full check runs and the entry is overwritten with
            // the new dt, restarting the 60-second window.
            ClosedAction result = CheckPlanning(inactId, dt);
            ki[inactId] = new object[] { dt, result };
            return (result);
        }

        /// <summary>
        /// Reads mClosedActions directly, unlike CheckPlanning, which uses the activity's own ClosedActions
        /// list.
        /// </summary>
        public ClosedAction[] GetClosedActions(string activityId)
        {
            List<ClosedAction> Found = new List<ClosedAction>();

            mLock.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < mClosedActions.Length; i++)
                {
                    // Every entry of mClosedActions with this ActivityId is returned in cache
                    // order, including entries with an empty PlanningId or a zero action value
                    // that CheckPlanning would never select.
                    if (mClosedActions[i].ActivityId.Equals(activityId))
                    {
                        Found.Add(mClosedActions[i]);
                    }
                }
            }
            finally
            {
                mLock.ReleaseReaderLock();
            }

            return (Found.ToArray());
        }

        #endregion

        public Attachment GetAttachment(string attachId)
        {
            mLock.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < mAttachments.Length; i++)
                {
                    // Returns the first attachment whose Id equals attachId; null only after every
                    // entry was compared.
                    if (mAttachments[i].Id.Equals(attachId))
                    {
                        return (mAttachments[i]);
                    }
                }
            }
            finally
            {
                mLock.ReleaseReaderLock();
            }
            return (null);
        }

        public PredefinedText GetPredefinedText(string predefinedId)
        {
            mLock.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < mPredefinedTexts.Length; i++)
                {
                    if (mPredefinedTexts[i].Id.Equals(predefinedId))
                    {
                        return (mPredefinedTexts[i]);
                    }
                }
            }
            finally
            {
                mLock.ReleaseReaderLock();
            }
            return (null);
        }

        public Campaign GetCampaign(string campaignId)
        {
            mLock.AcquireReaderLock(-1);
            try
            {
                // Unlike GetCampaignInLockedZone, this takes the reader lock itself and scans
                // mCampaigns.
                for (int i = 0; i < mCampaigns.Length; i++)
                {
                    if (mCampaigns[i].Id.Equals(campaignId))
                    {
                        return (mCampaigns[i]);
                    }
                }
            }
            finally
            {
                mLock.ReleaseReaderLock();
            }
            return (null);
        }

        #endregion

        public virtual Agent GetAgent(string agentId)
        {
            mLock.AcquireReaderLock(-1);
            try
            {
                // The method is virtual, so a derived class can replace this lookup; the base
                // version returns the first agent whose Id equals agentId.
                for (int i = 0; i < mAgents.Length; i++)
                {
                    if (mAgents[i].Id.Equals(agentId))
                    {
                        return (mAgents[i]);
                    }
                }
            }
            finally
            {
                mLock.ReleaseReaderLock();
            }
            return (null);
        }

        public Right GetRight(string rightId)
        {
            mLock.AcquireReaderLock(-1);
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
                mLock.ReleaseReaderLock();
            }
            return (null);
        }

        public Language GetLanguage(string languageId)
        {
            mLock.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < mLanguages.Length; i++)
                {
                    if (mLanguages[i].Id.Equals(languageId))
                    {
                        return (mLanguages[i]);
                    }
                }
            }
            finally
            {
                mLock.ReleaseReaderLock();
            }
            return (null);
        }

        public Skill GetSkill(string skillId)
        {
            mLock.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < mSkills.Length; i++)
                {
                    if (mSkills[i].Id.Equals(skillId))
                    {
                        return (mSkills[i]);
                    }
                }
            }
            finally
            {
                mLock.ReleaseReaderLock();
            }
            return (null);
        }

        public Prompt GetPrompt(string skillId)
        {
            mLock.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < mPrompts.Length; i++)
                {
                    // The skillId argument is compared with each Prompt's Id in mPrompts; the
                    // first match is returned, or null.
                    if (mPrompts[i].Id.Equals(skillId))
                    {
                        return (mPrompts[i]);
                    }
                }
            }
            finally
            {
                mLock.ReleaseReaderLock();
            }
            return (null);
        }

        public Queue GetQueue(string queueId)
        {
            mLock.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < mQueues.Length; i++)
                {
                    if (mQueues[i].Id.Equals(queueId))
                    {
                        return (mQueues[i]);
                    }
                }
            }
            finally
            {
                mLock.ReleaseReaderLock();
            }
            return (null);
        }

        public Pause GetPause(string pauseId)
        {
            mLock.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < mPauses.Length; i++)
                {
                    if (mPauses[i].Id.Equals(pauseId))
                    {
                        return (mPauses[i]);
                    }
                }
            }
            finally
            {
                mLock.ReleaseReaderLock();
            }
            return (null);
        }

        public Setting GetSetting(string pauseId)
        {
            mLock.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < mSettings.Length; i++)
                {
                    // The pauseId argument is compared with each Setting's Id in mSettings; the
                    // first match is returned, or null.
                    if (mSettings[i].Id.Equals(pauseId))
                    {
                        return (mSettings[i]);
                    }
                }
            }
            finally
            {
                mLock.ReleaseReaderLock();
            }
            return (null);
        }

        public Carrier GetCarrier(string carrierId)
        {
            mLock.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < mCarriers.Length; i++)
                {
                    if (mCarriers[i].Id.Equals(carrierId))
                    {
                        return (mCarriers[i]);
                    }
                }
            }
            finally
            {
                mLock.ReleaseReaderLock();
            }
            return (null);
        }

        #region Numbering

        public NumberingPlanEntry GetNumberingPlanEntry(string numberingPlanEntryId, string carrierID)
        {
            mLock.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < mNumberingPlanEntries.Length; i++)
                {
                    // An entry matches only when both its Id and its CarrierId are equal to the
                    // arguments, so the same Id under another carrier is not returned.
                    if (mNumberingPlanEntries[i].Id.Equals(numberingPlanEntryId) && mNumberingPlanEntries[i].CarrierId.Equals(carrierID))
                    {
                        return (mNumberingPlanEntries[i]);
                    }
                }
            }
            finally
            {
                mLock.ReleaseReaderLock();
            }
            return (null);
        }

        public string GetOriginator(string rawOriginatorOrNumberingPlanEntryId, string carrierId = "defaultcarrier++++++++++++++++++")
        {
            // When no numbering-plan entry with this id exists for the carrier, the argument is
            // taken as an already raw originator and returned unchanged; otherwise the entry's
            // Entry value replaces it.
            NumberingPlanEntry entry = GetNumberingPlanEntry(rawOriginatorOrNumberingPlanEntryId, carrierId);

            if (entry != null)
            {
                return (entry.Entry);
            }
            return (rawOriginatorOrNumberingPlanEntryId);
        }

        public string[] GetOriginators(string[] rawOriginatorOrNumberingPlanEntryIds, string carrierId = "defaultcarrier++++++++++++++++++")
        {
            List<string> Found = new List<string>();

            // Each item is resolved on its own, so the output keeps input order and length; a null
            // array argument throws when enumerated.
            foreach (string originator in rawOriginatorOrNumberingPlanEntryIds)
            {
                Found.Add(GetOriginator(originator, carrierId));
            }

            return (Found.ToArray());
        }

        public string[] GetCompatibleOriginators(string destination, string area, OutboundActivity outAct, string[] rawOriginatorOrNumberingPlanEntryIds, string carrierId = "defaultcarrier++++++++++++++++++")
        {
            List<string> Found = new List<string>();
            List<NumberingPlanEntry> entries = new List<NumberingPlanEntry>();

            // Inputs that resolve to no entry count as raw originators. They go straight into the
            // result, ahead of every resolved entry, and are never filtered.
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

            // previous snapshots the candidates before a filter pass and is restored if that pass
            // removes every entry, so filtering can narrow the choice but never empty it.
            List<NumberingPlanEntry> previous = new List<NumberingPlanEntry>(entries);

            // Destination filtering runs only when the activity's
            // VerifyOriginatorDestinationCompatibility flag is set and a destination is given.
            if (outAct.VerifyOriginatorDestinationCompatibility && !string.IsNullOrEmpty(destination))
            {
                for (int i = 0; i < entries.Count; i++)
                {
                    NumberingPlanEntry entry = entries[i];

                    // Entries without a PhoneMatching pattern always survive this pass.
                    if (string.IsNullOrEmpty(entry.PhoneMatching))
                        continue;

                    bool matches;

                    // Operator 1 needs an exact match, 2 a prefix, 3 a suffix, and 4 a
                    // regular-expression match anywhere in the destination. Any other value keeps
                    // the entry. Example: destination 33612345678 with PhoneMatching 336 is kept
                    // under operator 2 and dropped under operator 3.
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
                            // Count > 0 means the pattern matched somewhere in the destination; a
                            // pattern Regex cannot parse throws ArgumentException out of this
                            // method.
                            matches = Regex.Matches(destination, entry.PhoneMatching).Count > 0;
                            break;
                        default:
                            matches = true;
                            break;
                    }

                    if (!matches)
                    {
                        // After RemoveAt the next entry shifts into index i, so i is decremented
                        // to examine it on the following iteration.
                        entries.RemoveAt(i);
                        i--;
                    }
                }
            }

            // Example: if both resolved entries fail the destination test, entries is reset to
            // those two entries.
            if (entries.Count == 0)
            {
                entries = previous;
            }

            // The snapshot is retaken after the destination pass. The area pass can therefore fall
            // back only to the destination-filtered list, not to the original entries.
            previous = new List<NumberingPlanEntry>(entries);

            // The area pass mirrors the destination pass, using AreaMatching and
            // AreaMatchingOperator against area, and runs only when
            // VerifyOriginatorAreaCompatibility is set and area is non-empty.
            if (outAct.VerifyOriginatorAreaCompatibility && !string.IsNullOrEmpty(area))
            {
                for (int i = 0; i < entries.Count; i++)
                {
                    NumberingPlanEntry entry = entries[i];

                    if (string.IsNullOrEmpty(entry.AreaMatching))
                        continue;

                    bool matches;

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
                            // Example: AreaMatching ^75 with operator 4 keeps an entry for area
                            // 75001 and drops it for 92100.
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

            // Same fallback: an area pass that rejects every candidate restores the
            // destination-filtered list.
            if (entries.Count == 0)
            {
                entries = previous;
            }

            // Final order is the raw originators first, then the Entry strings of surviving
            // entries in their input order.
            foreach (NumberingPlanEntry entry in entries)
            {
                Found.Add(entry.Entry);
            }

            return (Found.ToArray());
        }

        /// <summary>
        /// The three built-in format ids are answered without consulting mNumberFormats or taking the lock.
        /// Each is created on first request and the same instance is returned afterwards.
        /// </summary>
        public NumberFormat GetNumberFormat(string numberFormatId)
        {
            // The literal is the receiver of Equals, so a null numberFormatId matches no built-in
            // id and falls through to the locked scan, which then returns null.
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

            // Any other id is searched in mNumberFormats under the reader lock; the built-in ids
            // are never looked for there.
            mLock.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < mNumberFormats.Length; i++)
                {
                    if (mNumberFormats[i].Id.Equals(numberFormatId))
                    {
                        return (mNumberFormats[i]);
                    }
                }
            }
            finally
            {
                mLock.ReleaseReaderLock();
            }
            return (null);
        }

        #endregion

        public virtual Qualification GetQualification(string qualificationId)
        {
            mLock.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < mQualifications.Length; i++)
                {
                    if (mQualifications[i].Id.Equals(qualificationId))
                    {
                        // PrepareTree is called with the Qualifications collection on the found
                        // qualification, while the reader lock is still held. This happens on
                        // every lookup, not only the first.
                        mQualifications[i].PrepareTree(Qualifications);
                        return (mQualifications[i]);
                    }
                }
            }
            finally
            {
                mLock.ReleaseReaderLock();
            }
            return (null);
        }

        public Phone GetPhone(string phoneId)
        {
            mLock.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < mPhones.Length; i++)
                {
                    if (mPhones[i].Id.Equals(phoneId))
                    {
                        return (mPhones[i]);
                    }
                }
            }
            finally
            {
                mLock.ReleaseReaderLock();
            }
            return (null);
        }

        public Location GetLocation(string locationId)
        {
            mLock.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < mLocations.Length; i++)
                {
                    if (mLocations[i].Id.Equals(locationId))
                    {
                        return (mLocations[i]);
                    }
                }
            }
            finally
            {
                mLock.ReleaseReaderLock();
            }
            return (null);
        }

        public AppointmentsContext GetAppointmentsContext(string id)
        {
            mLock.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < mAppointmentsContexts.Length; i++)
                {
                    if (mAppointmentsContexts[i].Id.Equals(id))
                    {
                        return (mAppointmentsContexts[i]);
                    }
                }
            }
            finally
            {
                mLock.ReleaseReaderLock();
            }
            return (null);
        }

        public AppointmentsArea GetAppointmentsArea(string id)
        {
            mLock.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < mAppointmentsAreas.Length; i++)
                {
                    // GetAppointmentsAreasFromMember also calls this while it holds the reader
                    // lock, so it can run with the lock already taken on the same thread.
                    if (mAppointmentsAreas[i].Id.Equals(id))
                    {
                        return (mAppointmentsAreas[i]);
                    }
                }
            }
            finally
            {
                mLock.ReleaseReaderLock();
            }
            return (null);
        }

        public AppointmentsMember GetAppointmentsMember(string id)
        {
            mLock.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < mAppointmentsMembers.Length; i++)
                {
                    // The member relation lookups also call this while they hold the reader lock,
                    // so it can run with the lock already taken on the same thread.
                    if (mAppointmentsMembers[i].Id.Equals(id))
                    {
                        return (mAppointmentsMembers[i]);
                    }
                }
            }
            finally
            {
                mLock.ReleaseReaderLock();
            }
            return (null);
        }

        public AppointmentsSkill GetAppointmentsSkill(string id)
        {
            mLock.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < mAppointmentsSkills.Length; i++)
                {
                    if (mAppointmentsSkills[i].Id.Equals(id))
                    {
                        return (mAppointmentsSkills[i]);
                    }
                }
            }
            finally
            {
                mLock.ReleaseReaderLock();
            }
            return (null);
        }

        public AppointmentsLanguage GetAppointmentsLanguage(string id)
        {
            mLock.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < mAppointmentsLanguages.Length; i++)
                {
                    if (mAppointmentsLanguages[i].Id.Equals(id))
                    {
                        return (mAppointmentsLanguages[i]);
                    }
                }
            }
            finally
            {
                mLock.ReleaseReaderLock();
            }
            return (null);
        }
    }
}
