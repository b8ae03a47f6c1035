/*
 * Answers read-only queries over AdminAccess's in-memory configuration: arrays of areas, members,
 * skills, activities, plannings, numbering plan entries and more, plus the mOutboundActivities
 * collection keyed by activity id. Nearly every lookup takes a reader lock on mLock, scans
 * linearly and releases the lock in a finally block. Relation queries (members of an area, skill
 * or language) walk link arrays and resolve each id through a single-item getter, which takes the
 * reader lock again on the same thread. The planning methods resolve an activity to the first
 * planning named by its ClosedActions and ask that Planning whether a time is closed and which
 * closed action applies. CheckCachedPlanning reuses that answer per activity for 60 seconds
 * through ki. The originator methods turn raw originators or numbering plan entry ids into dial
 * strings and can filter the entries by destination and area rules.
 */
namespace ZalriRex.Admin
{
  using System;
  using System.ComponentModel;
  using System.Collections;
  using System.Collections.Generic;
  using System.Configuration;
  using System.Threading;
  using System.Security.Cryptography.X509Certificates;
  using System.Net.Security;
  using Newtonsoft.Json;

  public partial class AdminAccess
  {
    ////////////////////////////////////////////////////////// 
    public Preprocessor GetHiddenPreprocessor(MediaType media)
    {
      List<Preprocessor> list = new List<Preprocessor>();

      // Timeout.Infinite makes the call wait as long as a writer holds mLock, so the scan never
      // sees the arrays half-replaced. The finally block releases the lock even when the loop
      // returns from inside the try.
      mLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        // Matches the negated media value, so a media whose int value is 3 selects the first
        // preprocessor with MediaType -3. A preprocessor with MediaType 3 is not matched.
        for (int i = 0; i < mPreprocessors.Length; i++)
          if (mPreprocessors[i].MediaType == -(int)media)
            return mPreprocessors[i];
      }
      finally
      {
        mLock.ReleaseReaderLock();
      }

      // Reached only when no preprocessor carries the negated value.
      return null;
    }

    ////////////////////////////////////////////////////////// 
    public AppointmentsArea[] GetAppointmentsAreasFromContext(string id)
    {
      // Collects every area whose Context equals id, in array order. When nothing matches, the
      // result is an empty array rather than null.
      List<AppointmentsArea> list = new List<AppointmentsArea>();

      mLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        for(int i=0; i<this.mAppointmentsAreas.Length; i++)
        {
          if(this.mAppointmentsAreas[i].Context.Equals(id))
          {
              list.Add(this.mAppointmentsAreas[i]);
          }
        }
      }
      finally
      {
        mLock.ReleaseReaderLock();
      }

      // ToArray copies the list into a new array, so callers can resize or reorder the result
      // without touching mAppointmentsAreas. The elements are the same objects held in the cache.
      return list.ToArray();
    }

    ////////////////////////////////////////////////////////// 
    public AppointmentsMember[] GetAppointmentsMembersFromContext(string id)
    {
      // Same filter as the area lookup, applied to mAppointmentsMembers. It returns an empty array
      // when no member belongs to the context.
      List<AppointmentsMember> list = new List<AppointmentsMember>();

      mLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        for(int i=0; i<this.mAppointmentsMembers.Length; i++)
        {
          if(this.mAppointmentsMembers[i].Context.Equals(id))
          {
            list.Add(this.mAppointmentsMembers[i]);
          }
        }
      }
      finally
      {
        mLock.ReleaseReaderLock();
      }

      return list.ToArray();
    }

    ////////////////////////////////////////////////////////// 
    public AppointmentsSkill[] GetAppointmentsSkillsFromContext(string id)
    {
      // Same context filter over mAppointmentsSkills.
      List<AppointmentsSkill> list = new List<AppointmentsSkill>();

      mLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        for(int i=0; i<this.mAppointmentsSkills.Length; i++)
        {
          if(this.mAppointmentsSkills[i].Context.Equals(id))
          {
              list.Add(this.mAppointmentsSkills[i]);
          }
        }
      }
      finally
      {
        mLock.ReleaseReaderLock();
      }

      return list.ToArray();
    }

    ////////////////////////////////////////////////////////// 
    public AppointmentsLanguage[] GetAppointmentsLanguagesFromContext(string id)
    {
      // Same context filter over mAppointmentsLanguages.
      List<AppointmentsLanguage> list = new List<AppointmentsLanguage>();

      mLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        for(int i=0; i<this.mAppointmentsLanguages.Length; i++)
        {
          if(this.mAppointmentsLanguages[i].Context.Equals(id))
          {
              list.Add(this.mAppointmentsLanguages[i]);
          }
        }
      }
      finally
      {
        mLock.ReleaseReaderLock();
      }

      return list.ToArray();
    }

    ////////////////////////////////////////////////////////// 
    public AppointmentsMember[] GetAppointmentsMembersFromArea(string id)
    {
      List<AppointmentsMember> list = new List<AppointmentsMember>();

      mLock.AcquireReaderLock(Timeout.Infinite);
      try
      {

        // mAppointmentsRelations links members to areas. GetAppointmentsMember takes the reader lock again on this
        // thread, which ReaderWriterLock allows as a nested acquisition. A MemberId with no
        // matching member adds a null element.
        for (int i = 0; i < this.mAppointmentsRelations.Length; i++)
          if (this.mAppointmentsRelations[i].AreaId.Equals(id))
              list.Add(GetAppointmentsMember(this.mAppointmentsRelations[i].MemberId));
        
      }
      finally
      {
        mLock.ReleaseReaderLock();
      }

      // The result has one element per matching relation, so a member linked twice to the same
      // area appears twice.
      return list.ToArray();
    }

    ////////////////////////////////////////////////////////// 
    public AppointmentsMember[] GetAppointmentsMembersFromSkill(string id)
    {
      // Walks the member-skill link records rather than the members. Each MemberId is resolved
      // through GetAppointmentsMember under a nested reader lock, and an unknown MemberId adds a
      // null element.
      List<AppointmentsMember> list = new List<AppointmentsMember>();

      mLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        for(int i=0; i<this.mAppointmentsMemberSkills.Length; i++)
        {
          if(this.mAppointmentsMemberSkills[i].SkillId.Equals(id))
          {
              list.Add(GetAppointmentsMember(this.mAppointmentsMemberSkills[i].MemberId));
          }
        }
      }
      finally
      {
        mLock.ReleaseReaderLock();
      }

      return list.ToArray();
    }

    ////////////////////////////////////////////////////////// 
    public AppointmentsMember[] GetAppointmentsMembersFromLanguage(string id)
    {
      // Mirrors the skill lookup, using mAppointmentsMemberLanguages and LanguageId.
      List<AppointmentsMember> list = new List<AppointmentsMember>();

      mLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        for(int i=0; i<this.mAppointmentsMemberLanguages.Length; i++)
        {
          if(this.mAppointmentsMemberLanguages[i].LanguageId.Equals(id))
          {
            list.Add(GetAppointmentsMember(this.mAppointmentsMemberLanguages[i].MemberId));
          }
        }
      }
      finally
      {
        mLock.ReleaseReaderLock();
      }

      return list.ToArray();
    }

    ////////////////////////////////////////////////////////// 
    public AppointmentsArea[] GetAppointmentsAreasFromMember(string id)
    {
      // Inverse of GetAppointmentsMembersFromArea: it selects relations by MemberId and resolves
      // each AreaId through GetAppointmentsArea. A relation naming an unknown area yields a null
      // element.
      List<AppointmentsArea> list = new List<AppointmentsArea>();

      mLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        for(int i=0; i<this.mAppointmentsRelations.Length; i++)
        {
          if(this.mAppointmentsRelations[i].MemberId.Equals(id))
          {
              list.Add(GetAppointmentsArea(this.mAppointmentsRelations[i].AreaId));
          }
        }
      }
      finally
      {
        mLock.ReleaseReaderLock();
      }

      return list.ToArray();
    }


    ////////////////////////////////////////////////////////// 

    public IActivity[] GetSistersActivities(string activityId)
    {
      List<IActivity> list = new List<IActivity>();

      // GetActivity takes and releases the lock on its own before this method locks. An unknown or
      // null activityId leaves the list empty and returns an empty array.
      IActivity activity = this.GetActivity(activityId);
      if (activity != null)
      {
        // The campaign id is read once, and every candidate's CampaignId is compared with it.
        string campId = activity.CampaignId;

        mLock.AcquireReaderLock(Timeout.Infinite);
        try
        {
          foreach (var outba in this.mOutboundActivities)
          {
            if (outba.Value.CampaignId.Equals(campId))
            {
              // The activity itself is left out. All others in its campaign are returned, those
              // from mOutboundActivities first and then those from mInboundActivities.
              if (!outba.Value.Id.Equals(activityId))
              {
                list.Add(outba.Value);
              }
            }
          }

          // The inbound activities are kept in a plain array, so they are scanned by index after
          // the outbound collection.
          for (int i = 0; i < this.mInboundActivities.Length; i++)
          {
            if (this.mInboundActivities[i].CampaignId.Equals(campId))
            {
              if (!this.mInboundActivities[i].Id.Equals(activityId))
              {
                list.Add(this.mInboundActivities[i]);
              }
            }
          }
        }
        finally
        {
          mLock.ReleaseReaderLock();
        }
      }

      return list.ToArray();
    }

    public OutboundActivity[] GetSistersOutboundActivities(string activityId)
    {
      List<OutboundActivity> list = new List<OutboundActivity>();

      // Resolves the activity through GetActivity, so the given id may name an inbound activity.
      // In that case no outbound key equals it, and every outbound activity of its campaign is
      // returned.
      IActivity activity = this.GetActivity(activityId);
      if(activity != null)
      {
        string campId = activity.CampaignId;

        mLock.AcquireReaderLock(Timeout.Infinite);
        try
        {
          foreach (var outba in this.mOutboundActivities)
          {
            if (outba.Value.CampaignId.Equals(campId))
            {
              // The activity is excluded by its key in mOutboundActivities rather than by Value.Id
              // as in GetSistersActivities.
              if (!outba.Key.Equals(activityId))
              {
                list.Add(outba.Value);
              }
            }
          }
        }
        finally
        {
          mLock.ReleaseReaderLock();
        }
      }

      return list.ToArray();
    }

    ////////////////////////////////////////////////////////// 
    public OutboundActivity[] GetOutboundActivities(string campId)
    {
      // Returns every outbound activity in the campaign, whatever its State. An unknown campId
      // gives an empty array.
      List<OutboundActivity> list = new List<OutboundActivity>();

      mLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
          foreach (var outba in this.mOutboundActivities)
          {
          if (outba.Value.CampaignId.Equals(campId))
          {
            list.Add(outba.Value);
          }
        }
      }
      finally
      {
        mLock.ReleaseReaderLock();
      }

      return list.ToArray();
    }


    public OutboundActivity[] GetActiveOutboundActivities(string campId)
    {
      List<OutboundActivity> list = new List<OutboundActivity>();

      mLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
          foreach (var outba in this.mOutboundActivities)
          {
          if (outba.Value.CampaignId.Equals(campId))
          {
            // Only a State above zero counts as active. For example, State 1 is kept, while State
            // 0 or -1 is dropped.
            if(outba.Value.State > 0)
            list.Add(outba.Value);
          }
        }
      }
      finally
      {
        mLock.ReleaseReaderLock();
      }

      return list.ToArray();
    }
    ////////////////////////////////////////////////////////// 
    public ActivitySkill[] GetActivitySkills(string activityId)
    {
      // Returns the ActivitySkill link records for the activity, not the Skill objects; resolving
      // them is left to GetSkill.
      List<ActivitySkill> list = new List<ActivitySkill>();

      mLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        for (int i = 0; i < this.mActivitiesSkills.Length; i++)
          if (this.mActivitiesSkills[i].ActivityId.Equals(activityId))
            list.Add(this.mActivitiesSkills[i]);
      }
      finally
      {
        mLock.ReleaseReaderLock();
      }

      return list.ToArray();
    }

    ////////////////////////////////////////////////////////// 
    public ActivityLanguage[] GetActivityLanguages(string activityId)
    {
      // Returns the ActivityLanguage link records for the activity, filtered by ActivityId in the
      // same way as the skill links.
      List<ActivityLanguage> list = new List<ActivityLanguage>();

      mLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        for (int i = 0; i < this.mActivitiesLanguages.Length; i++)
          if (this.mActivitiesLanguages[i].ActivityId.Equals(activityId))
            list.Add(this.mActivitiesLanguages[i]);
      }
      finally
      {
        mLock.ReleaseReaderLock();
      }

      return list.ToArray();
    }

    ////////////////////////////////////////////////////////// 
    public IActivity[] GetActivities(string campId)
    {
      // Unlike GetSistersActivities, nothing is excluded. Outbound activities come first, followed
      // by inbound ones.
      List<IActivity> list = new List<IActivity>();

      mLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
          foreach (var outba in this.mOutboundActivities)
          {
          if (outba.Value.CampaignId.Equals(campId))
            list.Add(outba.Value);
        }

        for (int i = 0; i < this.mInboundActivities.Length; i++)
          if (this.mInboundActivities[i].CampaignId.Equals(campId))
            list.Add(this.mInboundActivities[i]);
      }
      finally
      {
        mLock.ReleaseReaderLock();
      }

      return list.ToArray();
    }

    ////////////////////////////////////////////////////////// 
    public bool IsPlanningClosed(string planningId, DateTime dt)
    {
      // A non-null result from Planning.CheckPlanning is a closed-reason id and means closed. An
      // unknown planning id is treated as open, so the method returns false.
      Planning planning = this.GetPlanning(planningId);
      if (planning != null)
      {
        if (planning.CheckPlanning(dt) != null)
          return true;
      }

      return false;
    }

    ////////////////////////////////////////////////////////// 
    public bool IsPlanningOpen(string planningId, DateTime dt, out DateTime nextCheck)
    {
      // An unknown planning also counts as open here: the method returns true and sets nextCheck
      // to DateTime.MaxValue, so no re-check time is ever due.
      Planning planning = this.GetPlanning(planningId);
      if (planning != null)
        return planning.IsOpen(dt, out nextCheck);

      nextCheck = DateTime.MaxValue;
      return true;
    }

    ////////////////////////////////////////////////////////// 
    public bool CheckPlanningClosed(string inactId, DateTime dt)
    {
      // The activity's planning is the first ClosedAction whose PlanningId resolves through
      // GetPlanning; the loop stops as soon as one does. For example, with PlanningIds "a"
      // (unknown) and "b" (known), planning "b" is used and any later ids are ignored.
      IActivity activity = this.GetActivity(inactId);

      Planning planning = null;
      // Only inbound and outbound activities have ClosedActions here. An unknown id or any other
      // IActivity type returns false.
      if(activity != null && activity is InboundActivity)
      {
        InboundActivity ina = activity as InboundActivity;
        for(int i=0; i<ina.ClosedActions.Count && planning == null; i++)
            planning = this.GetPlanning(ina.ClosedActions[i].PlanningId);

        if (planning != null)
        {
          if (planning.CheckPlanning(dt) != null)
            return true;
        }
      }
      else if(activity != null && activity is OutboundActivity)
      {
        OutboundActivity outba = activity as OutboundActivity;
        for(int i=0; i<outba.ClosedActions.Count && planning == null; i++)
            planning = this.GetPlanning(outba.ClosedActions[i].PlanningId);

        if (planning != null)
        {
          if (planning.CheckPlanning(dt) != null)
            return true;
        }
      }

      // Also reached when no ClosedAction names a known planning, or when that planning reports
      // open at dt.
      return false;
    }


    public string GetPlanningFromActivity(string inactId)
    {
      // Uses the same first-resolvable-planning rule as CheckPlanningClosed, but returns the
      // planning's Id instead of testing a time.
      IActivity activity = this.GetActivity(inactId);

      Planning planning = null;
      if(activity != null && activity is InboundActivity)
      {
        InboundActivity ina = activity as InboundActivity;
        for(int i=0; i<ina.ClosedActions.Count && planning == null; i++)
            planning = this.GetPlanning(ina.ClosedActions[i].PlanningId);
        if (planning != null)
        {
            return planning.Id;
        }
      }
      else if(activity != null && activity is OutboundActivity)
      {
        OutboundActivity outba = activity as OutboundActivity;
        for(int i=0; i<outba.ClosedActions.Count && planning == null; i++)
            planning = this.GetPlanning(outba.ClosedActions[i].PlanningId);

        if (planning != null)
        {
            return planning.Id;
        }
      }         

      // The result is null when the activity is unknown, is neither inbound nor outbound, or has
      // no resolvable planning.
      return null;
    }

    ////////////////////////////////////////////////////////// 
    public ClosedAction CheckPlanning(string inactId, DateTime dt)
    {
      // Finds the planning in the same way as CheckPlanningClosed. When that planning reports a
      // closed-reason id for dt, the method chooses the ClosedAction to apply.
      IActivity activity = this.GetActivity(inactId);

      Planning planning = null;
      if(activity != null && activity is InboundActivity)
      {
        InboundActivity ina = activity as InboundActivity;
        for(int i=0; i<ina.ClosedActions.Count && planning == null; i++)
            planning = this.GetPlanning(ina.ClosedActions[i].PlanningId);
        if (planning != null)
        {
          string closedReasonId = planning.CheckPlanning(dt);
          if (closedReasonId != null)
          {
            // Holds a fallback action: one with an empty or null ClosedReasonId and an active
            // type. It is used only when no action matches the reason exactly.
            ClosedAction defActiveAct = null;
            // For inbound activities, only actions with a non-empty PlanningId take part. An exact
            // reason match with ActionTypeValue not None is returned at once. Otherwise the last
            // active action with an empty reason becomes the default. For example, reason "R2"
            // with actions [R1, "", R2] returns the R2 action. If that R2 action's type is None,
            // the "" action is returned instead.
            foreach (ClosedAction ca in ina.ClosedActions)
            {
                if (ca.PlanningId != null && ca.PlanningId.Length > 0)
                  {
                    if (closedReasonId.Equals(ca.ClosedReasonId))
                    {
                      if (ca.ActionTypeValue != ClosedActionType.None)
                        return ca;
                    }
                    else if (ca.ClosedReasonId == null || ca.ClosedReasonId.Equals(""))
                    {
                      if (ca.ActionTypeValue != ClosedActionType.None)
                        defActiveAct = ca;
                    }
                  }
            }

            // Null when no action matches the reason and no reason-less default with an active
            // type exists.
            return defActiveAct;
          }
        }
      }
      else if(activity != null && activity is OutboundActivity)
      {
        OutboundActivity outba = activity as OutboundActivity;
        for(int i=0; i<outba.ClosedActions.Count && planning == null; i++)
            planning = this.GetPlanning(outba.ClosedActions[i].PlanningId);
        if (planning != null)
        {
          string closedReasonId = planning.CheckPlanning(dt);
          if (closedReasonId != null)
          {
            ClosedAction defActiveAct = null;
            // The outbound branch has no PlanningId filter and judges activity by
            // OutboundClosingActionValue instead of ActionTypeValue. Otherwise it follows the same
            // exact-match-then-default rule.
            foreach (ClosedAction ca in outba.ClosedActions)
            {
                if (closedReasonId.Equals(ca.ClosedReasonId))
                {
                  if (ca.OutboundClosingActionValue != OutboundClosingActionType.None)
                    return ca;
                }
                else if (ca.ClosedReasonId == null || ca.ClosedReasonId.Equals(""))
                {
                  if (ca.OutboundClosingActionValue != OutboundClosingActionType.None)
                    defActiveAct = ca;
                }
            }

            return defActiveAct;
          }
        }
      }         

      // Null when the activity is unknown, has no resolvable planning, or the planning is open at
      // dt.
      return null;
    }

    ////////////////////////////////////////////////////////// 
    public ClosedAction CheckCachedPlanning(string inactId, DateTime dt)
    {
      // ki maps an activity id to a two-element array: [0] is the DateTime of the last evaluation
      // and [1] is the ClosedAction it produced, which may be null.
      object[] currRes = null;
      DateTime prevTime = DateTime.MinValue;
      ClosedAction prevApplied = null;

      if (this.ki.TryGetValue(inactId, out currRes))
      {
        if (currRes != null)
        {
          prevTime = (DateTime)currRes[0];
          prevApplied = currRes[1] as ClosedAction;
          // Reuses the cached result while dt is less than 60 seconds after the cached time. For
          // example, cached at t, a call at t+45s returns the cached action, while t+60s
          // re-evaluates. A dt earlier than the cached time gives a negative difference and also
          // reuses the result.
          if (dt.Subtract(prevTime).TotalSeconds < 60.0)
          {
            return prevApplied;
          }
          else
          {
            // Re-evaluates and overwrites the entry with the new dt. A null result is cached too,
            // so an open planning is not rechecked within the next 60 seconds.
            prevApplied = this.CheckPlanning(inactId, dt);
            currRes = new object[2] { dt, prevApplied };
            this.ki[inactId] = currRes;
            return prevApplied;
          }
        }
        else
        {
          // A null value stored under the key is treated like a missing entry and replaced through
          // the indexer.
          prevApplied = this.CheckPlanning(inactId, dt);
          currRes = new object[2] { dt, prevApplied };
          this.ki[inactId] = currRes;
          return prevApplied;
        }
      }
      else
      {
        // The first call for an activity adds the key. Later calls replace the value through the
        // indexer.
        prevApplied = this.CheckPlanning(inactId, dt);
        currRes = new object[2] { dt, prevApplied };
        this.ki.Add(inactId, currRes);
        return prevApplied;
      }
    }

    ////////////////////////////////////////////////////////// 
    public ClosedAction[] GetClosedActions(string activityId)
    {
      List<ClosedAction> list = new List<ClosedAction>();

      mLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        // Filters the mClosedActions array by ActivityId. It does not read an activity's own ClosedActions,
        // which is what CheckPlanning uses.
        for (int i = 0; i < this.mClosedActions.Length; i++)
          if (this.mClosedActions[i].ActivityId.Equals(activityId))
            list.Add(this.mClosedActions[i]);
      }
      finally
      {
        mLock.ReleaseReaderLock();
      }

      return list.ToArray();
    }

    ////////////////////////////////////////////////////////// 
    public Attachment GetAttachment(string attachId)
    {
      // Each single-item getter from here on uses the same pattern: a linear scan returning the
      // first element whose Id equals the argument, or null after the lock is released. Returning
      // inside try still runs finally, so the lock is always released.
      mLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        for (int i = 0; i < this.mAttachments.Length; i++)
          if (this.mAttachments[i].Id.Equals(attachId))
          {
            return this.mAttachments[i];
          }
      }
      finally
      {
        mLock.ReleaseReaderLock();
      }

      return null;
    }

    ////////////////////////////////////////////////////////// 
    public PredefinedText GetPredefinedText(string predefinedId)
    {
      mLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        for (int i = 0; i < this.mPredefinedTexts.Length; i++)
          if (this.mPredefinedTexts[i].Id.Equals(predefinedId))
          {
            return this.mPredefinedTexts[i];
          }
      }
      finally
      {
        mLock.ReleaseReaderLock();
      }

      return null;
    }

    ////////////////////////////////////////////////////////// 
    public Campaign GetCampaign(string campaignId)
    {
      mLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        for (int i = 0; i < this.mCampaigns.Length; i++)
          if (this.mCampaigns[i].Id.Equals(campaignId))
                return this.mCampaigns[i];
      }
      finally
      {
        mLock.ReleaseReaderLock();
      }

      return null;
    }

    private Campaign FindCampaign(string campaignId)
    {
      // Scans campaigns rather than the mCampaigns array that GetCampaign uses, and takes no lock.
      for (int i = 0; i < this.campaigns.Length; i++)
        if (this.campaigns[i].Id.Equals(campaignId))
          return this.campaigns[i];
      return null;
    }

    ////////////////////////////////////////////////////////// 
    public virtual Agent GetAgent(string agentId)
    {
      // Virtual, so a subclass can replace how agents are looked up.
      mLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        for (int i = 0; i < this.mAgents.Length; i++)
          if (this.mAgents[i].Id.Equals(agentId))
                return this.mAgents[i];
      }
      finally
      {
        mLock.ReleaseReaderLock();
      }

      return null;
    }

    ////////////////////////////////////////////////////////// 
    public Right GetRight(string rightId)
    {
      // Looks rights up in the fh array.
      mLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        for (int i = 0; i < this.fh.Length; i++)
          if (this.fh[i].Id.Equals(rightId))
          {
            return this.fh[i];
          }
      }
      finally
      {
        mLock.ReleaseReaderLock();
      }

      return null;
    }

    ////////////////////////////////////////////////////////// 
    public Language GetLanguage(string languageId)
    {
      mLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        for (int i = 0; i < this.mLanguages.Length; i++)
          if (this.mLanguages[i].Id.Equals(languageId))
          {
            return this.mLanguages[i];
          }
      }
      finally
      {
        mLock.ReleaseReaderLock();
      }

      return null;
    }

    ////////////////////////////////////////////////////////// 
    public Skill GetSkill(string skillId)
    {
      mLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        for (int i = 0; i < this.mSkills.Length; i++)
          if (this.mSkills[i].Id.Equals(skillId))
          {
            return this.mSkills[i];
          }
      }
      finally
      {
        mLock.ReleaseReaderLock();
      }

      return null;
    }

    ////////////////////////////////////////////////////////// 
    public Prompt GetPrompt(string skillId)
    {
      // The parameter is named skillId, but it is compared with prompt Ids in mPrompts.
      mLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        for (int i = 0; i < this.mPrompts.Length; i++)
          if (this.mPrompts[i].Id.Equals(skillId))
          {
            return this.mPrompts[i];
          }
      }
      finally
      {
        mLock.ReleaseReaderLock();
      }

      return null;
    }

    ////////////////////////////////////////////////////////// 
    public Queue GetQueue(string queueId)
    {
      mLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        for (int i = 0; i < this.mQueues.Length; i++)
          if (this.mQueues[i].Id.Equals(queueId))
          {
            return this.mQueues[i];
          }
      }
      finally
      {
        mLock.ReleaseReaderLock();
      }

      return null;
    }

    ////////////////////////////////////////////////////////// 
    public Pause GetPause(string pauseId)
    {
      mLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        for (int i = 0; i < this.mPauses.Length; i++)
          if (this.mPauses[i].Id.Equals(pauseId))
          {
            return this.mPauses[i];
          }
      }
      finally
      {
        mLock.ReleaseReaderLock();
      }

      return null;
    }

    ////////////////////////////////////////////////////////// 
    public Setting GetSetting(string pauseId)
    {
      // The parameter is named pauseId, but it is compared with setting Ids in mSettings.
      mLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        for (int i = 0; i < this.mSettings.Length; i++)
          if (this.mSettings[i].Id.Equals(pauseId))
          {
            return this.mSettings[i];
          }
      }
      finally
      {
        mLock.ReleaseReaderLock();
      }

      return null;
    }

    ////////////////////////////////////////////////////////// 
    public Carrier GetCarrier(string carrierId)
    {
      mLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        for (int i = 0; i < this.mCarriers.Length; i++)
          if (this.mCarriers[i].Id.Equals(carrierId))
          {
            return mCarriers[i];
          }
      }
      finally
      {
        mLock.ReleaseReaderLock();
      }

      return null;
    }

    ////////////////////////////////////////////////////////// 
    public NumberingPlanEntry GetNumberingPlanEntry(string numberingPlanEntryId, string carrierID)
    {
      // An entry matches only when both its Id and its CarrierId agree. An entry with the right Id
      // under another carrier is skipped, and the scan goes on to a later entry that may match
      // both.
      mLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        for (int i = 0; i < this.mNumberingPlanEntries.Length; i++)
          if (this.mNumberingPlanEntries[i].Id.Equals(numberingPlanEntryId))
          {
            if (this.mNumberingPlanEntries[i].CarrierId.Equals(carrierID))
              return this.mNumberingPlanEntries[i];
          }
      }
      finally
      {
        mLock.ReleaseReaderLock();
      }

      return null;
    }

    ////////////////////////////////////////////////////////// 
    public string GetOriginator(string rawOriginatorOrNumberingPlanEntryId, string carrierId = "defaultcarrier++++++++++++++++++")
    {
      // When the argument is the id of a numbering plan entry for the carrier, its Entry is
      // returned. Otherwise the argument is passed back unchanged as a raw originator.
      NumberingPlanEntry npe = GetNumberingPlanEntry(rawOriginatorOrNumberingPlanEntryId, carrierId);
      if (npe != null)
        return npe.Entry;
      else
        return rawOriginatorOrNumberingPlanEntryId;
    }

    public string[] GetOriginators(string[] rawOriginatorOrNumberingPlanEntryIds, string carrierId = "defaultcarrier++++++++++++++++++")
    {
        // Produces one output per input, in the same order, each through GetOriginator with the
        // same carrier.
        List<string> l = new List<string>();

        foreach (string originator in rawOriginatorOrNumberingPlanEntryIds)
        {
          l.Add(GetOriginator(originator, carrierId));
        }

        return l.ToArray();
    }


    ////////////////////////////////////////////////////////// 
    public string[] GetCompatibleOriginators(string destination, string area, OutboundActivity outAct, string[] rawOriginatorOrNumberingPlanEntryIds, string carrierId = "defaultcarrier++++++++++++++++++")
    {
      // l first receives the raw originators, meaning inputs that are not entry ids for the
      // carrier. These are never filtered. The Entry values of the surviving entries are appended
      // after both filters.
      List<string> l = new List<string>();
      List<NumberingPlanEntry> npels = new List<NumberingPlanEntry>();

      foreach (string rawOriginatorOrNumberingPlanEntryId in rawOriginatorOrNumberingPlanEntryIds)
      {
          NumberingPlanEntry npe = GetNumberingPlanEntry(rawOriginatorOrNumberingPlanEntryId, carrierId);
          if (npe != null)
          {
              npels.Add(npe);
          }
          else
          {
              l.Add(rawOriginatorOrNumberingPlanEntryId);
          }
      }

      // Snapshot taken before destination filtering. If the filter removes every entry, the
      // snapshot is restored so that entries are never lost entirely.
      List<NumberingPlanEntry> reservePlan = new List<NumberingPlanEntry>(npels);
      NumberingPlanEntry npe2;
      NumberingPlanEntry npe3;
      int i;

      // Destination filtering happens only when the activity asks for it and a non-empty
      // destination is given. Otherwise all entries pass this stage.
      if (outAct.VerifyOriginatorDestinationCompatibility)
      {
        if (destination != null && !destination.Equals(""))
        {
          // i is advanced by hand. After RemoveAt, the i-- and the later i++ cancel out, so the
          // element that shifted into slot i is examined next. For example, removing index 1 of
          // [A,B,C] makes C the next element examined at index 1.
          for (i = 0; i < npels.Count; )
          {
            npe2 = npels[i] as NumberingPlanEntry;

            // Entries with an empty PhoneMatching always pass, as do entries whose operator is not
            // 1 to 4.
            if (!string.IsNullOrEmpty(npe2.PhoneMatching))
            {
              switch (npe2.PhoneMatchingOperator)
              {
                case 1: // equals
                  if (!npe2.PhoneMatching.Equals(destination))
                  {
                    npels.RemoveAt(i);
                    i--;
                  }
                  break;

                case 2: // startswith
                  if (!destination.StartsWith(npe2.PhoneMatching))
                  {
                    npels.RemoveAt(i);
                    i--;
                  }
                  break;

                case 3: // endswith
                  if (!destination.EndsWith(npe2.PhoneMatching))
                  {
                    npels.RemoveAt(i);
                    i--;
                  }
                  break;

                case 4: // regexp
                  // Regex.Matches searches anywhere in the destination unless the pattern is
                  // anchored. For example, pattern "33" keeps destination "413312".
                  if (System.Text.RegularExpressions.Regex.Matches(destination, npe2.PhoneMatching).Count <= 0)
                  {
                    npels.RemoveAt(i);
                    i--;
                  }
                  break;
              } // end of switch
            }

            i++;
          } // end of for
        } // end of if (destination != null && !destination.Equals(""))
      } // end of if(outAct.VerifyOriginatorDestinationCompatibility)

      // When every entry failed the destination rules, they all come back, so an originator is
      // still offered.
      if (npels.Count == 0)
          npels = reservePlan;

      // A new snapshot is taken after the destination stage, so an empty area result falls back to
      // the destination-filtered set, not to the original entries.
      reservePlan = new List<NumberingPlanEntry>(npels);

      // Area filtering applies the same four operators to AreaMatching against area, and only when
      // the activity enables it and area is non-empty.
      if (outAct.VerifyOriginatorAreaCompatibility)
      {
        if (area != null && !area.Equals(""))
        {
          // The index is handled the same way as in the destination loop: the i-- after RemoveAt
          // keeps the next shifted element from being skipped.
          for (i = 0; i < npels.Count; )
          {
            npe3 = npels[i] as NumberingPlanEntry;

            if (!string.IsNullOrEmpty(npe3.AreaMatching))
            {
              switch (npe3.AreaMatchingOperator)
              {
                case 1: // equals
                  if (!npe3.AreaMatching.Equals(area))
                  {
                    npels.RemoveAt(i);
                    i--;
                  }
                  break;

                case 2: // startswith
                  if (!area.StartsWith(npe3.AreaMatching))
                  {
                    npels.RemoveAt(i);
                    i--;
                  }
                  break;

                case 3: // endswith
                  if (!area.EndsWith(npe3.AreaMatching))
                  {
                    npels.RemoveAt(i);
                    i--;
                  }
                  break;

                case 4: // regexp
                  if (System.Text.RegularExpressions.Regex.Matches(area, npe3.AreaMatching).Count <= 0)
                  {
                    npels.RemoveAt(i);
                    i--;
                  }
                  break;
              } // end of switch
            }

            i++;
          } // end of for
        } // end of if (area != null && !area.Equals(""))
      } // end of if(outAct.VerifyOriginatorAreaCompatibility)

      // Fallback for the area stage: if no entry fits the area, the destination-filtered entries
      // are kept.
      if (npels.Count == 0)
          npels = reservePlan;

      // Example: inputs ["x","e1","e2"], where x is not an entry id, e1 has startswith "33" and e2
      // has startswith "44", with destination "3312" and checking enabled. The result is [x,
      // e1.Entry]. With destination "5512", both entries fail, the snapshot returns, and the
      // result is [x, e1.Entry, e2.Entry].
      foreach (NumberingPlanEntry npe in npels)
      {
          l.Add(npe.Entry);
      }

      return l.ToArray();
    }     

    ////////////////////////////////////////////////////////// 
    public NumberFormat GetNumberFormat(string numberFormatId)
    {
      // The three built-in formats are answered without the lock and without reading mNumberFormats, so they
      // take precedence over a configured format with the same id. Each is built on first request
      // and then reused from mx, my or mz.
      if ("Global++++++++++++++++++++++++++".Equals(numberFormatId))
      {
        if (mx == null)
        {
          mx = new NumberFormat();
          mx.Id = "Global++++++++++++++++++++++++++";
          mx.Description = "Global";
          // HandlerType stores the assembly-qualified name of the engine type, which Type.GetType
          // can resolve later.
          mx.HandlerType = typeof(GlobalFormatEngine).AssemblyQualifiedName;
        }
        return mx;
      }

      if ("GlobalNoPlus++++++++++++++++++++".Equals(numberFormatId))
      {
        if (my == null)
        {
          my = new NumberFormat();
          my.Id = "GlobalNoPlus++++++++++++++++++++";
          my.Description = "Global no plus";
          my.HandlerType = typeof(GlobalNoPlusFormatEngine).AssemblyQualifiedName;
        }
        return my;
      }

      if ("Neutral+++++++++++++++++++++++++".Equals(numberFormatId))
      {
        if (mz == null)
        {
          mz = new NumberFormat();
          mz.Id = "Neutral+++++++++++++++++++++++++";
          mz.Description = "Neutral";
          mz.HandlerType = typeof(NeutralFormatEngine).AssemblyQualifiedName;
        }
        return mz;
      }

      // Any other id is looked up in the configured mNumberFormats under the reader lock, and null
      // is returned when none matches.
      mLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        for (int i = 0; i < this.mNumberFormats.Length; i++)
          if (this.mNumberFormats[i].Id.Equals(numberFormatId))
          {
            return mNumberFormats[i];
          }
      }
      finally
      {
        mLock.ReleaseReaderLock();
      }

      return null;
    }

    ////////////////////////////////////////////////////////// 
    public virtual Qualification GetQualification(string qualificationId)
    {
      mLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        for (int i = 0; i < this.mQualifications.Length; i++)
          if (this.mQualifications[i].Id.Equals(qualificationId))
          {
            // Every successful lookup calls PrepareTree with Qualifications on the cached object
            // before returning it, while the reader lock is still held.
            mQualifications[i].PrepareTree(Qualifications);
            return mQualifications[i];
          }
      }
      finally
      {
        mLock.ReleaseReaderLock();
      }

      return null;
    }

    ////////////////////////////////////////////////////////// 
    public Phone GetPhone(string phoneId)
    {
      mLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        for (int i = 0; i < this.mPhones.Length; i++)
          if (this.mPhones[i].Id.Equals(phoneId))
          {
            return this.mPhones[i];
          }
      }
      finally
      {
        mLock.ReleaseReaderLock();
      }

      return null;
    }

    ////////////////////////////////////////////////////////// 
    public Location GetLocation(string locationId)
    {
      mLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        for (int i = 0; i < this.mLocations.Length; i++)
          if (this.mLocations[i].Id.Equals(locationId))
          {
            // The matching element is cast to Location before it is returned.
            return (Location)this.mLocations[i];
          }
      }
      finally
      {
        mLock.ReleaseReaderLock();
      }

      return null;
    }

    ////////////////////////////////////////////////////////// 
    public AppointmentsContext GetAppointmentsContext(string id)
    {
      mLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        for (int i = 0; i < this.mAppointmentsContexts.Length; i++)
          if (this.mAppointmentsContexts[i].Id.Equals(id))
          {
            return this.mAppointmentsContexts[i];
          }
      }
      finally
      {
        mLock.ReleaseReaderLock();
      }

      return null;
    }

    ////////////////////////////////////////////////////////// 
    public AppointmentsArea GetAppointmentsArea(string id)
    {
      mLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        for (int i = 0; i < this.mAppointmentsAreas.Length; i++)
          if (this.mAppointmentsAreas[i].Id.Equals(id))
          {
              return this.mAppointmentsAreas[i];
          }
      }
      finally
      {
        mLock.ReleaseReaderLock();
      }

      return null;
    }

    ////////////////////////////////////////////////////////// 
    public AppointmentsMember GetAppointmentsMember(string id)
    {
      mLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        for (int i = 0; i < this.mAppointmentsMembers.Length; i++)
          if (this.mAppointmentsMembers[i].Id.Equals(id))
          {
            return this.mAppointmentsMembers[i];
          }
      }
      finally
      {
        mLock.ReleaseReaderLock();
      }

      return null;
    }

    ////////////////////////////////////////////////////////// 
    public AppointmentsSkill GetAppointmentsSkill(string id)
    {
      mLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        for (int i = 0; i < this.mAppointmentsSkills.Length; i++)
          if (this.mAppointmentsSkills[i].Id.Equals(id))
          {
            return this.mAppointmentsSkills[i];
          }
      }
      finally
      {
        mLock.ReleaseReaderLock();
      }

      return null;
    }

    ////////////////////////////////////////////////////////// 
    public AppointmentsLanguage GetAppointmentsLanguage(string id)
    {
      mLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        for (int i = 0; i < this.mAppointmentsLanguages.Length; i++)
          if (this.mAppointmentsLanguages[i].Id.Equals(id))
          {
            return this.mAppointmentsLanguages[i];
          }
      }
      finally
      {
        mLock.ReleaseReaderLock();
      }

      return null;
    }

    ////////////////////////////////////////////////////////// 
    public virtual IActivity GetActivity(string activityId)
    {
      // A null id returns null immediately, before the lock is taken or mOutboundActivities is
      // read.
      if (activityId == null)
        return null;
            
      mLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        OutboundActivity outAct;
        // mOutboundActivities is keyed by activity id and searched first, so an id present in both mOutboundActivities and mInboundActivities
        // resolves to the outbound entry.
        if (this.mOutboundActivities.TryGetValue(activityId, out outAct))
        {
          return outAct;
        }

        // Inbound activities are searched only after the outbound collection misses, and the first
        // Id match is returned.
        for (int i = 0; i < this.mInboundActivities.Length; i++)
          if (this.mInboundActivities[i].Id.Equals(activityId))
          {
              return this.mInboundActivities[i];
          }
      }
      finally
      {
        mLock.ReleaseReaderLock();
      }

      return null;
    }

    ////////////////////////////////////////////////////////// 
    public virtual Team GetTeam(string teamId)
    {
      // Virtual, so a subclass can replace the team lookup. The base version does a first-match
      // scan of mTeams.
      mLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        for (int i = 0; i < this.mTeams.Length; i++)
          if (this.mTeams[i].Id.Equals(teamId))
          {
            return this.mTeams[i];
          }
      }
      finally
      {
        mLock.ReleaseReaderLock();
      }

      return null;
    }

    ////////////////////////////////////////////////////////// 
    public Resource GetResource(string resourceId)
    {
      mLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        for (int i = 0; i < this.mResources.Length; i++)
          if (this.mResources[i].Id.Equals(resourceId))
          {
            // The matching element is cast to Resource before it is returned.
            return (Resource)this.mResources[i];
          }
      }
      finally
      {
        mLock.ReleaseReaderLock();
      }

      return null;
    }
  }
}
