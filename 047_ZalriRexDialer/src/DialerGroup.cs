/*
 * Runs one dialing group's share of an outbound dialer. It holds the group's agents and
 * activities, keeps them in step with the admin configuration, and on each DoWork call gives the
 * turn to one activity and decides how many lines that activity may dial. CheckAdminConformity
 * fills and prunes _Agents and _Activities from the admin group and the engine's pool of
 * unaffected agents, and DoWork reads what it leaves. Activities take turns through _TurnToTake,
 * which MoveTurnToTake advances and Current wraps back to zero. Progressive work locks ready
 * agents before asking the activity to dial, predictive work computes an over-dial count and
 * adjusts a per-activity IM value kept across calls, and warnings gathered during a pass are
 * written to the activity in a finally block.
 */
using ZalriRex.Admin;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace ZalriRex.Dialer
{
    /// <summary>
    /// Agents and activities are kept in SortedLists, so activities are visited in key order and
    /// _TurnToTake is a position in that order rather than an id.
    /// </summary>
    public class DialerGroup
    {
        /// <summary>
        /// A fresh Guid per instance, passed as the group identity to every Activity call in this
        /// class (DialLocked, DialUnlocked, CancelDial, PredictedConnected,
        /// LockedConnectedOrProgressing).
        /// </summary>
        private string _Id;
        /// <summary>
        /// Becomes null once FlagForDeletion runs; several paths then use an empty skills signature
        /// or skip the locking and dialing steps.
        /// </summary>
        private AdminDialingGroup _DialingGroup;
        private DialerEngine _DialerEngine;
        /// <summary>
        /// Per-activity IM value, adjusted after each prediction and clamped between the
        /// IMMinimumValue and IMMaximumValue settings; removing an entry makes the next read fall
        /// back to IMInitialValue.
        /// </summary>
        private SortedList<string, float> _ActivityIMValues = new SortedList<string, float>();
        /// <summary>
        /// Per-activity countCallsInCaseOfSuccess from the previous prediction, compared with the
        /// new one to decide whether the IM value goes up or down.
        /// </summary>
        private SortedList<string, int> _ActivityIMNumberOfCalls = new SortedList<string, int>();
        /// <summary>
        /// Last time DoWork handled the activity with at least one eligible agent; a gap longer
        /// than IMMinutesBeforeReset minutes discards the stored IM value.
        /// </summary>
        private SortedList<string, DateTime> _ActivityIMLastRefresh = new SortedList<string, DateTime>();
        /// <summary>
        /// Position of the activity that owns the turn within _Activities.Values; it may run past
        /// the end, and Current wraps it to 0.
        /// </summary>
        private int _TurnToTake;
        /// <summary>
        /// Agents of this group keyed by agent id; they leave only through CheckAdminConformity,
        /// which returns them to the engine pool, or through RemoveAgent.
        /// </summary>
        private SortedList<string, Agent> _Agents = new SortedList<string, Agent>();
        private SortedList<string, Activity> _Activities = new SortedList<string, Activity>();
        /// <summary>
        /// Holds the moment the current turn started, reset by MoveTurnToTake;
        /// CheckExpiryForTurnToTakeOnZeroCallsToMake measures elapsed time from it.
        /// </summary>
        private DateTime _TurnOwnershipExpiry = DateTime.Now;
        #region Accessors

        /// <summary>
        /// Only stores its inputs; the group has no agents or activities until CheckAdminConformity
        /// runs.
        /// </summary>
        public DialerGroup(AdminDialingGroup group, DialerEngine dialerEngine)
        {
            _Id = Guid.NewGuid().ToString();
            _DialingGroup = group;
            _DialerEngine = dialerEngine;
            _TurnToTake = 0;
        }

        /// <summary>
        /// Exposes the per-instance Guid, which differs for every DialerGroup object even when two
        /// are built from the same admin group.
        /// </summary>
        public string Id { get { return _Id; } }

        /// <summary>
        /// Returns the SortedList's read-only key view, so callers see later adds and removals
        /// rather than a snapshot.
        /// </summary>
        public IList<string> Agents { get { return _Agents.Keys; } }
        /// <summary>
        /// whether there are both predicting and progressive activities in the group
        /// </summary>
        private bool MixedModePredictive
        {
            get
            {
                int predictive = 0;
                int nonPredictive = 0;

                // The loop stops as soon as both counters are non-zero; an empty list or one where
                // every activity has the same IsProgressiveDialing value yields false.
                for (int i = 0; i < _Activities.Count && (predictive == 0 || nonPredictive == 0); i++)
                {
                    if (_Activities.Values[i].IsProgressiveDialing)
                        predictive++;
                    else
                        nonPredictive++;
                }
                return ((nonPredictive > 0) && (predictive > 0));
            }
        }

        /// <summary>
        /// Average AvgDialingDuration over activities with IsPredictive set, using integer
        /// division: durations 12 and 17 give 29 / 2 = 14, and no qualifying activity gives 0.
        /// DoWork uses the result as the horizon passed to PredictedConnected and to the
        /// agent-readiness probabilities.
        /// </summary>
        private int AvgDialingTimeForPredictiveDialing
        {
            get
            {
                int totalDialingInterval = 0;
                int numCalls = 0;

                int dialingInterval = 0;

                for (int i = 0; i < _Activities.Count; i++)
                {
                    Activity dialerActivity = _Activities.Values[i];

                    if (dialerActivity.IsPredictive)
                    {
                        dialingInterval = dialerActivity.AvgDialingDuration;
                        // Negative durations are left out of both the sum and the count, so an
                        // activity reporting -1 does not lower the average.
                        if (dialingInterval >= 0)
                        {
                            totalDialingInterval += dialingInterval;
                            numCalls += 1;
                        }
                    }
                }
                if (numCalls > 0)
                    return totalDialingInterval / numCalls;
                else
                    return 0;

            }
        }

        /// <summary>
        /// Returns the activity that owns the turn, or null when the group has none. Reading it
        /// also normalizes _TurnToTake: with 3 activities and _TurnToTake at 3 after MoveTurnToTake
        /// on the last one, it resets to 0 and returns the first.
        /// </summary>
        private Activity Current
        {
            get
            {
                Activity ret = null;

                if (_TurnToTake < 0 || _TurnToTake >= _Activities.Count)
                    _TurnToTake = 0;

                if (_Activities.Count > 0)
                    ret = _Activities.Values[_TurnToTake];

                return ret;
            }
        }
        /// <summary>
        /// True only after FlagForDeletion and once every agent has left; CheckAdminConformity
        /// keeps agents that still hold a lock, so a flagged group stays until a later pass finds
        /// them unlocked and removes them.
        /// </summary>
        public bool ToDelete { get { return (_DialingGroup == null && _Agents.Count == 0); } }

        #region Locking agent supporting methods

        /// <summary>
        /// Tries to lock up to countToLock agents able to take a call of mediaType on the given
        /// queue and location, longest in their current state first. Returns the lock ids of the
        /// agents actually locked, possibly fewer than asked or none; listSkills receives the
        /// matching agents' skills in the same order, so index i of both belongs to one agent.
        /// </summary>
        private string[] PreLockAgent(int countToLock, MediaType mediaType, string queueId, string locationId, out List<List<AdminDialingGroup.AdminDialingGroupSkill>> listSkills)
        {
            listSkills = new List<List<AdminDialingGroup.AdminDialingGroupSkill>>();
            List<string> ret = new List<string>();
            string lockId;
            // The loop looks at each agent at most once and ends early once enough locks are held;
            // i indexes the descending-duration order, which is rebuilt on each pass.
            for (int i = 0; i < _Agents.Count && ret.Count < countToLock; i++)
            {
                // OrderBy followed by Reverse puts the agent longest in its current state first;
                // among equal durations the agent later in key order comes first.
                Agent agent = _Agents.Values.OrderBy(A => A.DurationInCurrentState).Reverse().ElementAt(i);
                // An agent qualifies only when it has no callback pending for this media, is
                // Ready, holds no lock, handles the queue and location, and its AllowedMedias
                // flags include every bit of mediaType.
                if (agent.GetCallbackToDo(mediaType) == false && agent.State == AgentState.Ready && agent.Locked == null && agent.Handles(queueId, locationId) && (agent.AllowedMedias & mediaType) == mediaType)
                {
                    // An agent that refused a lock request less than 1000 ms ago is passed over in
                    // this call, e.g. one refused 400 ms ago gets no attempt now.
                    if (DateTime.Now.Subtract(agent.LastRefusedLockRequest).TotalMilliseconds >= 1000)
                    {
                        lockId = Guid.NewGuid().ToString();
                        // When SetLocked refuses, nothing is added and the attempt is logged as
                        // Critical, so the result can be shorter than countToLock even with enough
                        // qualifying agents.
                        if (agent.SetLocked(_DialerEngine, lockId, false))
                        {
                            ret.Add(lockId);
                            listSkills.Add(agent.Skills);
                        }
                        else
                            DialerEngine.Monitoring.Log($"PreLockAgent May have attempted locking '{agent.Id}' with Guid='{lockId}', but attempt failed.", "Critical");
                    }
                }
            }
            return ret.ToArray();
        }

        /// <summary>
        /// Releases each agent whose current lock id appears in locks; ids that match no agent are
        /// ignored, and null or empty input does nothing.
        /// </summary>
        private void UnLockAgents(string[] locks)
        {
            if (locks == null || locks.Length == 0)
                return;

            // Working copy so ids can be struck off as they match without touching the caller's
            // array; the scan stops once the copy is empty.
            List<string> locksToRelease = new List<string>(locks);

            for (int i = 0; i < _Agents.Count && locksToRelease.Count > 0; i++)
            {
                Agent agent = _Agents.Values[i];
                if (locksToRelease.Remove(agent.Locked))
                    agent.SetUnlocked(_DialerEngine, false);
            }
        }

        /// <summary>
        /// Passes the turn to the next activity and restarts the turn timer; the index is wrapped
        /// by Current on its next read, not here.
        /// </summary>
        private void MoveTurnToTake()
        {
            _TurnToTake += 1;
            _TurnOwnershipExpiry = DateTime.Now;
        }

        /// <summary>
        /// Lets an activity keep the turn while it has nothing to dial only up to
        /// ActivityMaximumLockDuration milliseconds; a setting of 0 or less turns the limit off.
        /// With 5000 and a turn that started 6 s ago, the turn moves on.
        /// </summary>
        private void CheckExpiryForTurnToTakeOnZeroCallsToMake()
        {
            if (_DialerEngine.DialerSettings.ActivityMaximumLockDuration > 0)
            {
                if ((DateTime.Now.Subtract(_TurnOwnershipExpiry).TotalMilliseconds > _DialerEngine.DialerSettings.ActivityMaximumLockDuration))
                    MoveTurnToTake();

            }
        }
        #endregion
        /// <summary>
        /// Hands the lock ids of pre-locked agents and their skills to the current activity's
        /// DialLocked, with an empty skills signature when the group is flagged for deletion.
        /// DoWork unlocks the ids that come back; with no current activity the input array is
        /// returned unchanged with skipped count 0, so every lock is released.
        /// </summary>
        private string[] BeforeDialingLockLines(string[] locks, List<List<AdminDialingGroup.AdminDialingGroupSkill>> agentSkills, out int outSkippedCount)
        {
            outSkippedCount = 0;
            Activity ola = Current;
            if (ola != null)
                return ola.DialLocked(_Id, locks, _DialingGroup == null ? "" : _DialingGroup.SkillsAndLanguagesSignature, agentSkills, out outSkippedCount);
            else
                return locks;
        }

        /// <summary>
        /// Asks the current activity's DialUnlocked for lineCount lines without agent locks,
        /// passing predictFrequency through. With no current activity it returns lineCount
        /// unchanged and skipped count 0.
        /// </summary>
        private int AfterDialingUnlockLines(int lineCount, float predictFrequency, out int outSkippedCount)
        {
            outSkippedCount = 0;
            Activity currentActivity = Current;
            if (currentActivity != null)
                return currentActivity.DialUnlocked(_Id, lineCount, predictFrequency, _DialingGroup == null ? "" : _DialingGroup.SkillsAndLanguagesSignature, out outSkippedCount);
            else
                return lineCount;
        }

        /// <summary>
        /// Calls CancelDial on the current activity for lockCount of this group's calls; does
        /// nothing when the group has no activities.
        /// </summary>
        private void CancelLockOnTargetedCalls(int lockCount)
        {
            Activity currentActivity = Current;
            if (currentActivity != null)
                currentActivity.CancelDial(_Id, lockCount);
        }

        /// <summary>
        /// Aligns _Agents and _Activities with the admin configuration. Agents that must leave lose
        /// LockingAllowed first; only those holding no lock move to the engine's pool now, and
        /// locked ones remain until a later call finds them unlocked. Agents listed by the admin
        /// group are taken from the pool, refreshed and added, and activities are dropped, created
        /// or updated to match.
        /// </summary>
        public void CheckAdminConformity()
        {
            Agent agent = null;

            // Group flagged for deletion: every agent is treated as in excess and every activity
            // is dropped.
            if (_DialingGroup == null)
            {
                for (int i = 0; i < _Agents.Count; i++)
                {
                    agent = _Agents.Values[i];
                    // LockingAllowed is cleared even for agents that stay because they still hold
                    // a lock.
                    agent.LockingAllowed = false;
                    // are there agents in excess?
                    if (agent.Locked == null)
                    {
                        // Decrementing i after RemoveAt keeps the index on the element that slid
                        // into this slot, so no agent is skipped.
                        _Agents.RemoveAt(i);
                        i--;

                        _DialerEngine.AddToUnacffectedAgentsPool(agent);
                    }
                }
                // Removes every activity; the i-- holds i at 0, so the loop ends only when the
                // list is empty.
                for (int i = 0; i < _Activities.Count; i++)
                {
                    _Activities.RemoveAt(i);
                    i--;
                }
            }
            else
            {
                for (int i = 0; i < _Agents.Count; i++)
                {
                    // Only agents no longer in the admin group are released; the others keep their
                    // state and lock.
                    if (_DialingGroup.ContainsAgent(_Agents.Keys[i]) == false)
                    {
                        agent = _Agents.Values[i];
                        agent.LockingAllowed = false;
                        // are there agents in excess?
                        if (agent.Locked == null)
                        {
                            _Agents.RemoveAt(i);
                            i--;

                            _DialerEngine.AddToUnacffectedAgentsPool(agent);
                        }
                    }
                }
                for (int i = 0; i < _DialingGroup.Agents.Count; i++)
                {
                    // A null result leaves that listed agent out of this pass.
                    agent = _DialerEngine.RetrieveUnaffectedAgentFromPool(_DialingGroup.Agents[i].Id);
                    if (agent != null)
                    {
                        // Active outbound queues are refreshed only for Ready agents that have
                        // teams, while skills are reassigned from the admin group for every agent
                        // taken from the pool.
                        if (agent.State == AgentState.Ready && agent.Teams != null)
                            agent.ActiveOutboundQueues = _DialerEngine.Admin.GetActiveOutboundQueues(agent.Id, agent.Teams);

                        agent.Skills = _DialingGroup.RetrieveSkill(agent.Id);


                        // An id already present is overwritten in place and logged as Critical;
                        // otherwise the agent is added.
                        if (_Agents.ContainsKey(agent.Id))
                        {
                            DialerEngine.Monitoring.Log($"CheckAdminConformity May be replacing '{agent.Id}' without checking for locks!", "Critical");
                            _Agents[agent.Id] = agent;
                        }
                        else
                            _Agents.Add(agent.Id, agent);
                    }
                }

                // Activities the admin group no longer lists are dropped, with the same i--
                // adjustment as for agents.
                for (int i = 0; i < _Activities.Count; i++)
                {
                    if (_DialingGroup.ContainsActivity(_Activities.Keys[i]) == false)
                    {
                        _Activities.RemoveAt(i);
                        i--;
                    }
                }

                // Activities new to the admin group get an Activity built from the admin record;
                // existing ones receive Update with that record instead of being rebuilt.
                for (int i = 0; i < _DialingGroup.Activities.Count; i++)
                {
                    if (_Activities.ContainsKey(_DialingGroup.Activities[i].Id) == false)
                    {
                        Activity activity = new Activity(_DialingGroup.Activities[i], _DialerEngine);
                        _Activities.Add(activity.Id, activity);
                    }
                    else
                    {
                        _Activities[_DialingGroup.Activities[i].Id].Update(_DialingGroup.Activities[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Any exception from Activity.SetWarning, including one from a null activity, is swallowed
        /// so the warning step in DoWork's finally block cannot throw.
        /// </summary>
        private void SetWarning(Activity targetedActivity, string warning, bool dialingAllowed)
        {
            try
            {
                targetedActivity.SetWarning(warning, dialingAllowed);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Stamps the time this group last checked the activity; exceptions are swallowed as in
        /// SetWarning.
        /// </summary>
        private void UpdateLastChecked(Activity targetedActivity)
        {
            try
            {
                targetedActivity.LastDialingGroupCheck = DateTime.Now;
            }
            catch
            {
            }
        }

        /// <summary>
        /// One scheduling pass for the activity that owns the turn. It counts eligible agents, then
        /// takes one route: cancel the surplus when locked calls outnumber locked agents,
        /// lock-then-dial for progressive activities or for ones needing progressive dialing, or
        /// predict-then-dial otherwise. Exits that call MoveTurnToTake hand the next call to the
        /// next activity, while the others leave the same activity in place; sb, when non-null,
        /// receives a markup trace and diag receives counters and flags.
        /// </summary>
        public void DoWork(StringBuilder sb, int outLicenses, DialerDiagnostics diag)
        {

            // Start time for the serviceTime checkpoints, each the elapsed milliseconds at a
            // stage; they reach sb only when the pass runs to the end without returning early.
            DateTime start = DateTime.Now;
            List<double> serviceTime = new List<double>();

            Activity currentActivity = Current;
            int readyAgents = 0;
            int wrapupAgents = 0;
            int lockedAgents = 0;
            int callbackAgents = 0;
            float wrapupAgentsReadyProb = 0;
            // Prediction horizon taken from the average dialing duration; it is reset to -1 below
            // for activities that are neither predictive nor restricted power, which also turns
            // off the wrapup and online readiness probabilities.
            int countAgentsTargeted = AvgDialingTimeForPredictiveDialing;
            int countAgentsTotal = 0;
            List<string> dialGroupWarnings = new List<string>();
            Activity dialingActivity = null;
            // Passed as SetWarning's dialingAllowed argument in finally; it becomes true once a
            // congestion alert or warning has raised the alert level.
            bool dialingActivityAlreadyAlerted = false;


            try
            {
                // A null or paused activity goes to the else branch, which only writes to sb and
                // advances _TurnToTake.
                if (currentActivity != null && currentActivity.Paused == false)
                {

                    if (diag != null)
                        diag.CurrentActivity = currentActivity.Id;

                    // Set before any early return so the finally block writes the warnings to this
                    // activity.
                    dialingActivity = currentActivity;


                    UpdateLastChecked(currentActivity);



                    // When dialing is not allowed, the turn passes on at once.
                    if (currentActivity.DialingAllowed == false)
                    {
                        currentActivity.DialCounterIncrement(); // Needs to be incremented or the activity will never leave the DialingAllowed false
                        MoveTurnToTake();
                        return;
                    }

                    // Counted once per pass that gets past the DialingAllowed check, before any
                    // license, congestion or back-off exit.
                    currentActivity.DialCounterIncrement();

                    // These modes need an outbound license; with outLicenses 0 the pass returns
                    // without moving the turn, so the same activity is tried again on the next
                    // call.
                    if (currentActivity.DialMode == DialingMode.Automatic || currentActivity.DialMode == DialingMode.Predictive || currentActivity.DialMode == DialingMode.UnattendedAutomatic || currentActivity.DialMode == DialingMode.UnattendedPower || currentActivity.DialMode == DialingMode.UnattendedPredictive)
                    {
                        if (outLicenses == 0)
                            // 0 (zero) outbound license count is not legal. If we have ZERO we cannot make dials - return.
                            return;
                    }

                    // The alert level is cleared on every pass and raised to 255 below only while
                    // the congestion moving average exceeds a threshold.
                    currentActivity.SetAlertLevel(0);
                    // The average is scaled by 100 before the comparison: 0.04 becomes 4.0, which
                    // beats an alert threshold of 3, raises the alert and ends this activity's
                    // pass with the turn moved. A threshold of 0 or less skips the check.
                    if (currentActivity.MainDialerEngine.Admin.DefaultCongestionRatioAlertThreshold > 0.0 && currentActivity.CongestionsPercentageMovingAverage * 100.0 > currentActivity.MainDialerEngine.Admin.DefaultCongestionRatioAlertThreshold)
                    {
                        dialGroupWarnings.Add("Target Abandon Rate exceeded for group/activity");
                        dialingActivity.SetAlertLevel(255);
                        dialingActivityAlreadyAlerted = true;
                        MoveTurnToTake();
                        return;
                    }
                    else if (currentActivity.MainDialerEngine.Admin.DefaultCongestionRatioWarningThreshold > 0.0 && currentActivity.CongestionsPercentageMovingAverage * 100.0 > currentActivity.MainDialerEngine.Admin.DefaultCongestionRatioWarningThreshold)
                    {
                        dialGroupWarnings.Add("Abandon Rate approaching Target Abandon Rate for group/activity");
                        dialingActivity.SetAlertLevel(255);
                        dialingActivityAlreadyAlerted = true;
                    }

                    // While CapsBackoffUntil lies in the future, compared in UTC, the turn passes
                    // on without dialing.
                    if (currentActivity.CapsBackoffUntil > DateTime.UtcNow)
                    {
                        dialGroupWarnings.Add("Carrier Caps Back-off");
                        if (diag != null)
                            diag.LimitedByCarrierCaps = true;
                        MoveTurnToTake();
                        return;
                    }

                    // Unattended activities request one unlocked line per pass and never use the
                    // agent counts below.
                    if (currentActivity.IsUnattendedDialing == true)
                    {
                        if (currentActivity.MaxNewDialingLines > 0)
                        {
                            int dummy;
                            // The count returned through dummy decides the outcome: 0 moves the
                            // turn with no back-off, 1 sets caps back-off and moves the turn, 2 or
                            // more sets back-off and keeps the turn.
                            AfterDialingUnlockLines(1, 1.0f, out dummy);
                            if (dummy > 0)
                            {
                                dialGroupWarnings.Add("Carrier Caps Back-off");
                                if (diag != null)
                                    diag.LimitedByCarrierCaps = true;
                                currentActivity.SetCapsBackoff();
                            }

                            if (dummy <= 1)
                                MoveTurnToTake();

                            return; // let's consider this attempt and leave
                        }
                        else
                        {
                            // With MaxNewDialingLines at 0 or less, only a warning is recorded and
                            // the turn is kept.
                            dialGroupWarnings.Add("Dialing Restriction Maximum New Dialing Lines reached");
                        }
                        return;
                    }
                    else
                    {
                        // Activities that are neither predictive nor restricted power skip the
                        // readiness probabilities by using -1.
                        if (currentActivity.IsPredictive == false && currentActivity.IsRestrictedPower == false)
                            countAgentsTargeted = -1;
                    }

                    // Counts only agents whose AllowedMedias cover the activity's media and who
                    // handle its queue and location; for non-progressive activities an agent with
                    // a pending callback is counted apart and nowhere else. Five eligible agents
                    // with 2 Ready, 1 in Wrapup, 1 locked and 1 with a callback give ready 2,
                    // wrapup 1, locked 1, callback 1, total 5.
                    foreach (Agent agent in _Agents.Values)
                    {
                        if ((agent.AllowedMedias & currentActivity.Media) == currentActivity.Media && agent.Handles(currentActivity.QueueId, currentActivity.LocationId))
                        {
                            countAgentsTotal += 1;
                            if (currentActivity.IsProgressiveDialing == false && agent.GetCallbackToDo(currentActivity.Media) == true)
                                callbackAgents++;
                            else
                            {
                                if (agent.Locked == null)
                                {
                                    if (agent.State == AgentState.Ready)
                                        readyAgents += 1;
                                    else if (agent.State == AgentState.Wrapup)
                                    {
                                        // Wrapup agents always count in wrapupAgents but add their
                                        // probability of becoming ready only when a prediction
                                        // horizon is set.
                                        if(countAgentsTargeted >= 0)
                                            wrapupAgentsReadyProb += currentActivity.MainDialerEngine.DialerStats.AgtGetReadyProbabilityFromWrapup(agent.Id, currentActivity.Media, agent.DurationInCurrentState, countAgentsTargeted, agent.ContactAssociation);
                                        wrapupAgents += 1;
                                    }
                                    else if (agent.State == AgentState.Online && countAgentsTargeted >= 0 && _DialerEngine.DialerSettings.IncludeOnlineInPredictiveComputations)
                                        wrapupAgentsReadyProb += currentActivity.MainDialerEngine.DialerStats.AgtGetReadyProbabilityFromOnline(agent.Id, currentActivity.Media, agent.DurationInCurrentState, countAgentsTargeted, agent.ContactAssociation);
                                }
                                else
                                    lockedAgents += 1;
                            }
                        }
                    }

                    if (diag != null)
                    {
                        diag.AgentsLocked = lockedAgents;
                        diag.AgentsReady = readyAgents;
                        diag.AgentsTargeted = callbackAgents;
                        diag.AgentsTotal = countAgentsTotal; ;
                        diag.AgentsWrapup = wrapupAgents;
                    }

                    // First checkpoint, taken once the agents have been counted.
                    serviceTime.Add(DateTime.Now.Subtract(start).TotalMilliseconds);


                    // IM bookkeeping runs only when some agent is eligible, so the reset gap is
                    // measured between such passes.
                    if (countAgentsTotal > 0)
                    {

                        DateTime utnow = DateTime.Now;
                        DateTime lastIMRefresh = utnow;

                        // With IMMinutesBeforeReset 30 and a last refresh 45 minutes ago, the
                        // stored IM value is dropped so the next prediction starts from
                        // IMInitialValue; in both cases the refresh time becomes now.
                        if (_ActivityIMLastRefresh.TryGetValue(currentActivity.Id, out lastIMRefresh) == true)
                        {
                            if (utnow.Subtract(lastIMRefresh).TotalMinutes > _DialerEngine.DialerSettings.IMMinutesBeforeReset)
                            {
                                DialerEngine.Monitoring.Log($"Resetting IM value of {currentActivity.Id} to its default value", "Verbose");
                                _ActivityIMValues.Remove(currentActivity.Id);
                            }

                            _ActivityIMLastRefresh[currentActivity.Id] = utnow;
                        }
                        else
                        {
                            // First sight of this activity: any stored IM value is dropped and
                            // tracking starts now.
                            DialerEngine.Monitoring.Log($"Resetting IM value of {currentActivity.Id} to its default value", "Verbose");
                            _ActivityIMValues.Remove(currentActivity.Id);
                            _ActivityIMLastRefresh.Add(currentActivity.Id, utnow);
                        }

                    }

                    // Summed over every activity of the group, not just the current one.
                    int lockedConnectedOrProgressing = LockedConnectedOrProgressing();
                    if (diag != null)
                        diag.LockedConnectedOrProgressingCalls = lockedConnectedOrProgressing;

                    // Diagnostic trace: one entry per activity with its predicted connects at
                    // horizon -1 and its lines in use, then the agent counts for the current
                    // activity.
                    if (sb != null)
                    {
                        List<string> activitiesConnects = new List<string>();
                        foreach (Activity activityElt in _Activities.Values)
                        {
                            activitiesConnects.Add(string.Format("{0}={1}({2}#)", activityElt.Description, (int)activityElt.PredictedConnected(_Id, -1), activityElt.LinesInUse));
                        }

                        sb.Append("<Alert>");
                        sb.AppendFormat("<Group id=\"{0}\"><Activities>{1}</Activities>", _DialingGroup != null ? _DialingGroup.Id : "", string.Join(",", activitiesConnects.ToArray()));
                        sb.AppendFormat("<Stage>Online-Predict-Locked=>Dialing</Stage><Agents Activity=\"{0}\" Total=\"{1}\"", currentActivity.Description, _Agents.Count);
                        sb.AppendFormat(" Idle=\"{0}\" Locked=\"{1}\" Wrapup=\"~{2:F1}\" Local=\"{3}\" />", readyAgents, lockedAgents, wrapupAgentsReadyProb, callbackAgents);
                        sb.AppendFormat("<Connects Lockd=\"{0}\" />", lockedConnectedOrProgressing);
                        sb.AppendFormat("<Limits ToDial=\"{0}\" />", currentActivity.MaxNewDialingLines);
                        sb.Append("</Alert>");
                    }


                    // More locked, connected or progressing calls than locked agents: the
                    // difference goes to CancelDial on the current activity and the turn moves.
                    // This branch does not return, so the pass ends with the velocity trace.
                    if (lockedConnectedOrProgressing > lockedAgents)
                    {
                        dialGroupWarnings.Add("Waiting for ready Agents");

                        // E.g. 4 such calls and 1 locked agent give 3.
                        int newAgents = lockedConnectedOrProgressing - lockedAgents;

                        DialerEngine.Monitoring.Log($"Attempt lock of {newAgents} for progressing calls (PC={lockedConnectedOrProgressing}, LA={lockedAgents}, UT={callbackAgents}), {currentActivity.Id}, mode={currentActivity.DialMode}", "Verbose");
                        if (sb != null)
                        {
                            sb.AppendFormat("<LockForProgressive available=\"{0}\" />Contacts Connected/Waiting:<Records>", newAgents);
                            // Built only for the trace; it walks every activity's contacts.
                            List<Contact> connectedContacts = LockedConnectedOrProgressingDetails();
                            sb.Append("<Alert>");
                            sb.AppendLine("DialerID;EntityID;Destination;ActivityId;Cancelled;State;DialingStart;Lock");
                            foreach (Contact contact in connectedContacts)
                            {
                                sb.AppendFormat("<Record>{0}.{1}.{2}.{3}.{4}.{5}.{6:HH:mm:ss}.{7}</Record>", contact.DialId, contact.ContactId, contact.Destination, contact.ActivityId, contact.Cancelled.ToString(), contact.State.ToString(), contact.DialingStart, contact.LockId);

                            }
                            sb.Append("</Alert>");

                        }

                        // Only the current activity is asked to cancel, even though the surplus
                        // was counted over all activities.
                        CancelLockOnTargetedCalls(newAgents);
                        MoveTurnToTake(); // based on the assumption the whole line count will be used - we add lines instantly to counter to insure next time next activity is spotted
                    }
                    else
                    {
                        // Progressive route: wants one line per ready agent, capped by
                        // MaxNewDialingLines. With 5 ready and a cap of 3, PreLockAgent is asked
                        // for 3 locks; a cap of 0 moves the turn without dialing.
                        if (currentActivity.IsProgressiveDialing == true)
                        {
                            if (diag != null)
                                diag.IsProgressive = true;

                            if (sb != null)
                            {
                                sb.AppendFormat("<ProgressiveCaseRoot />");
                            }
                            int newAgents = readyAgents;
                            if (newAgents > 0)
                            {

                                int maximumTargetedCalls = currentActivity.MaxNewDialingLines;



                                if (newAgents > maximumTargetedCalls)
                                {
                                    newAgents = maximumTargetedCalls;
                                    dialGroupWarnings.Add("Dialing Restriction Maximum New Dialing Lines reached");
                                }

                                if (newAgents <= 0)
                                {
                                    MoveTurnToTake();
                                    return;
                                }
                                else
                                {

                                    // With the group flagged for deletion nothing is locked, and
                                    // the pass returns without moving the turn.
                                    if (_DialingGroup != null)
                                    {
                                        List<List<AdminDialingGroup.AdminDialingGroupSkill>> agentSkills;
                                        // Agents are locked before lines are requested, so each
                                        // dialed line can have an agent waiting.
                                        string[] locks = PreLockAgent(newAgents, currentActivity.Media, currentActivity.QueueId, currentActivity.LocationId, out agentSkills);
                                        if (diag != null)
                                            diag.NewAgentsLocks = locks.Length;
                                        serviceTime.Add(DateTime.Now.Subtract(start).TotalMilliseconds);

                                        if (sb != null)
                                        {
                                            sb.AppendFormat("<ProLockAgent val=\"{0}\" />", locks.Length);
                                        }

                                        int skippedCount;
                                        // DialLocked receives the lock ids with the matching
                                        // skills lists; its result lists the locks to release.
                                        string[] callerastrunk = BeforeDialingLockLines(locks, agentSkills, out skippedCount);

                                        serviceTime.Add(DateTime.Now.Subtract(start).TotalMilliseconds);
                                        if (sb != null)
                                        {
                                            sb.AppendFormat("<ProLock val=\"{0}\" />", callerastrunk.Length);
                                        }

                                        // A non-empty result longer than the reported skipped
                                        // count is flagged as a shortage of dialable records.
                                        if ((callerastrunk != null) && (callerastrunk.Length > 0) && (callerastrunk.Length > skippedCount))
                                        {
                                            dialGroupWarnings.Add("Limited by Amount of Dialable Records");
                                            if (diag != null)
                                                diag.LimitedByAmountOfDialableRecords = true;
                                        }

                                        // Releases the agents whose locks came back; without this
                                        // they would keep their lock, and both PreLockAgent and
                                        // the Ready count would pass them over.
                                        this.UnLockAgents(callerastrunk);
                                        serviceTime.Add(DateTime.Now.Subtract(start).TotalMilliseconds);

                                        // Some lock taken and a skipped count below the lock
                                        // count: the turn moves. If every lock was reported
                                        // skipped, e.g. 2 locks and skipped 2, caps back-off is
                                        // set and the turn is kept; with no lock at all nothing
                                        // happens and the turn is kept.
                                        if ((locks.Length > 0) && (skippedCount < locks.Length)) // case were some lines were blocked be due to insufficient skills record level, there is no point in adding more lock when there is more skilled agents resulting in more lock than lines dial available
                                        {
                                            MoveTurnToTake();
                                            return;
                                        }
                                        else
                                        {
                                            if (locks.Length > 0)
                                            {
                                                dialGroupWarnings.Add("Carrier Caps Back-off");
                                                if (diag != null)
                                                    diag.LimitedByCarrierCaps = true;
                                                currentActivity.SetCapsBackoff();
                                            }
                                        }
                                    }
                                }


                                return; // inspecting next entry only in next service, avoiding every activity to be check in same service execution : choosen taradeoff to reduce useless double checking per activity in exchange to a slight slower service execution
                            }
                            else
                            {
                                // No ready agent: only the turn timer can move the turn, once
                                // ActivityMaximumLockDuration has passed.
                                if (diag != null)
                                    diag.WaitingForAgent = true;

                                CheckExpiryForTurnToTakeOnZeroCallsToMake();
                            }
                        }
                        else if (readyAgents > 0 && _DialingGroup != null && currentActivity.NeedsProgressiveDialing(_DialingGroup.SkillsAndLanguagesSignature))
                        {
                            // A non-progressive activity that reports needing progressive dialing
                            // for the group's skills signature takes the same lock-then-dial flow
                            // as above, and also records the lines cap in diag.
                            if (diag != null)
                                diag.IsNeedingProgressive = true;
                            if (sb != null)
                            {
                                sb.AppendFormat("<ProgressiveConsume />");
                            }
                            int newAgents = readyAgents;
                            if (newAgents > 0)
                            {
                                int maximumTargetedCalls = currentActivity.MaxNewDialingLines;

                                if (newAgents > maximumTargetedCalls)
                                {
                                    newAgents = maximumTargetedCalls;
                                    dialGroupWarnings.Add("Dialing Restriction Maximum New Dialing Lines reached");
                                    if (diag != null)
                                        diag.LimitedByLinesRestriction = true;
                                }

                                if (newAgents <= 0)
                                {
                                    MoveTurnToTake();
                                    return;
                                }
                                else
                                {
                                    if (_DialingGroup != null)
                                    {
                                        List<List<AdminDialingGroup.AdminDialingGroupSkill>> agentSkills;
                                        string[] locks = PreLockAgent(newAgents, currentActivity.Media, currentActivity.QueueId, currentActivity.LocationId, out agentSkills);
                                        if (diag != null)
                                            diag.NewAgentsLocks = locks.Length;

                                        serviceTime.Add(DateTime.Now.Subtract(start).TotalMilliseconds);

                                        int skippedCount;
                                        string[] callerastrunk = BeforeDialingLockLines(locks, agentSkills, out skippedCount);

                                        serviceTime.Add(DateTime.Now.Subtract(start).TotalMilliseconds);

                                        if ((callerastrunk != null) && (callerastrunk.Length > 0) && (callerastrunk.Length > skippedCount))
                                        {
                                            dialGroupWarnings.Add("Limited by Amount of Dialable Records");
                                            if (diag != null)
                                                diag.LimitedByAmountOfDialableRecords = true;
                                        }

                                        this.UnLockAgents(callerastrunk);
                                        serviceTime.Add(DateTime.Now.Subtract(start).TotalMilliseconds);

                                        // Same outcome rules as the progressive route: the turn
                                        // moves when the skipped count is below the lock count,
                                        // caps back-off is set when every lock was skipped.
                                        if ((locks.Length > 0) && (skippedCount < locks.Length)) // case were some lines were blocked be due to insufficient skills record level, there is no point in adding more lock when there is more skilled agents resulting in more lock than lines dial available
                                        {
                                            MoveTurnToTake();
                                            return;
                                        }
                                        else
                                        {
                                            if (locks.Length > 0)
                                            {
                                                dialGroupWarnings.Add("Carrier Caps Back-off");
                                                if (diag != null)
                                                    diag.LimitedByCarrierCaps = true;
                                                currentActivity.SetCapsBackoff();
                                            }
                                        }
                                    }
                                }


                                return; // inspecting next entry only in next service, avoiding every activity to be check in same service execution : choosen taradeoff to reduce useless double checking per activity in exchange to a slight slower service execution
                            }
                            else
                            {
                                if (diag != null)
                                    diag.WaitingForAgent = true;

                                CheckExpiryForTurnToTakeOnZeroCallsToMake();
                            }

                        }
                        else if (currentActivity.IsProgressiveDialing == false)
                        {
                            // Both figures sum every activity of the group; the first uses the
                            // horizon from AvgDialingTimeForPredictiveDialing, the second uses -1
                            // and is truncated to int.
                            float predictedConnected = PredictedConnected(countAgentsTargeted);
                            int currentlyConnected = (int)PredictedConnected(-1); // count the ones that may be about to be targeted

                            float numOverdial = 0;
                            int countCallsInCaseOfSuccess = 0;
                            int countCallsIfNoOverdial = 0;
                            bool abandonRate = false;
                            float numNeedToBeLocked;
                            Activity.RestrictionReason overDialRestrictionReason = Activity.RestrictionReason.None;
                            float imIncrementDecrement = 0;
                            // Starting value, replaced by the stored IM value when the activity
                            // has one.
                            float imEffectiveValue = _DialerEngine.DialerSettings.IMInitialValue;

                            /*
                            * possible mixed group (both prog and dial)
                            * this case should not occure anymore : a admistrator cannot configure a mixed mode group (prog and pred)
                            */
                            if (MixedModePredictive)
                            {

                                // Taken when the group holds activities on both sides of
                                // IsProgressiveDialing.
                                if (diag != null)
                                    diag.IsMixedModePredictive = true;

                                if (sb != null)
                                {
                                    sb.AppendFormat("<Predict val=\"X zeroed as not any more in use and not supported anymore\" />", countAgentsTargeted);
                                }

                                // Prediction goes ahead only if ready agents plus expected wrapup
                                // readiness exceed predicted connects by at least one, e.g. 2 +
                                // 0.6 - 1.2 = 1.4 proceeds.
                                if ((readyAgents + wrapupAgentsReadyProb - predictedConnected) >= 1)
                                {
                                    /*
                                    * well not really supposed to stand in a service that not only lock, but does predictions
                                    * however can be usefull when settings are mixed between predictive and progressive activies in the same group
                                    */
                                    if (_ActivityIMValues.TryGetValue(currentActivity.Id, out imEffectiveValue) == false)
                                        imEffectiveValue = _DialerEngine.DialerSettings.IMInitialValue;
                                    // CheckOverDialWork returns the number of extra lines as a
                                    // float and reports the success call count, whether the
                                    // abandon rate limited it, the restriction reason and the
                                    // value later passed to DialUnlocked as predictFrequency.
                                    numOverdial = currentActivity.CheckOverDialWork(countAgentsTotal, readyAgents, wrapupAgents, currentlyConnected, (int)PredictedConnected(Current.Id, -1), wrapupAgentsReadyProb, predictedConnected, sb, out countCallsInCaseOfSuccess, out abandonRate, imEffectiveValue, out overDialRestrictionReason, out numNeedToBeLocked);

                                    if (diag != null)
                                        diag.DialPrediction = (int)numOverdial;

                                    serviceTime.Add(DateTime.Now.Subtract(start).TotalMilliseconds);

                                    if ((int)numOverdial > 0)
                                    {
                                        // Only these two reasons add a warning; any other reason
                                        // adds none.
                                        switch (overDialRestrictionReason)
                                        {
                                            case Activity.RestrictionReason.AbandonRate:
                                                dialGroupWarnings.Add("Limited by Hourly Abandon Rate");
                                                if (diag != null)
                                                    diag.LimitedByAbandonRate = true;
                                                break;
                                            case Activity.RestrictionReason.MaxDialPerAgent:
                                                dialGroupWarnings.Add("Limited by Maximum Predictive Dials Allowed per Agent");
                                                if (diag != null)
                                                    diag.LimitedByMaxDialPerAgent = true;
                                                break;

                                        }
                                        // The previous success count is read before being
                                        // replaced; on an activity's first prediction TryGetValue
                                        // leaves it at 0.
                                        if (_ActivityIMNumberOfCalls.TryGetValue(currentActivity.Id, out countCallsIfNoOverdial) == true)
                                            _ActivityIMNumberOfCalls[currentActivity.Id] = countCallsInCaseOfSuccess;
                                        else
                                            _ActivityIMNumberOfCalls.Add(currentActivity.Id, countCallsInCaseOfSuccess);

                                        // If the success count did not drop and the abandon rate
                                        // did not limit it, IMIncrementValue is added; if it
                                        // dropped, IMDecrementValue times the drop is added, e.g.
                                        // previous 6 and now 4 give IMDecrementValue * 2. A
                                        // non-drop under an abandon-rate limit leaves IM
                                        // unchanged.
                                        if (countCallsIfNoOverdial <= countCallsInCaseOfSuccess)
                                        {
                                            if (abandonRate == false)
                                                imIncrementDecrement = _DialerEngine.DialerSettings.IMIncrementValue;
                                        }
                                        else
                                            imIncrementDecrement = (_DialerEngine.DialerSettings.IMDecrementValue * ((-countCallsInCaseOfSuccess) + countCallsIfNoOverdial));

                                    }


                                    // Clamped to the IMMinimumValue..IMMaximumValue range and
                                    // stored; 1.0 plus an increment of 0.1 with a maximum of 1.05
                                    // stores 1.05.
                                    if (imIncrementDecrement != 0)
                                    {
                                        imEffectiveValue += imIncrementDecrement;

                                        if (imEffectiveValue < _DialerEngine.DialerSettings.IMMinimumValue) imEffectiveValue = _DialerEngine.DialerSettings.IMMinimumValue;
                                        if (imEffectiveValue > _DialerEngine.DialerSettings.IMMaximumValue) imEffectiveValue = _DialerEngine.DialerSettings.IMMaximumValue;

                                        if (_ActivityIMValues.ContainsKey(currentActivity.Id))
                                            _ActivityIMValues[currentActivity.Id] = imEffectiveValue;
                                        else
                                            _ActivityIMValues.Add(currentActivity.Id, imEffectiveValue);


                                    }

                                    int maximumTargetedCalls = currentActivity.MaxNewDialingLines;

                                    // The prediction is truncated to int before the cap: 3.7 dials
                                    // as 3, and with MaxNewDialingLines 2 it becomes 2 with a
                                    // lines-restriction warning.
                                    if ((int)numOverdial > maximumTargetedCalls)
                                    {
                                        numOverdial = maximumTargetedCalls;
                                        dialGroupWarnings.Add("Dialing Restriction Maximum New Dialing Lines reached");
                                        if (diag != null)
                                            diag.LimitedByLinesRestriction = true;
                                    }


                                    // Because of the int truncation, a prediction of 0.9 moves the
                                    // turn without dialing.
                                    if ((int)numOverdial <= 0)
                                    {
                                        MoveTurnToTake();
                                        return;
                                    }
                                    else
                                    {
                                        serviceTime.Add(DateTime.Now.Subtract(start).TotalMilliseconds);

                                        if (_DialingGroup != null)
                                        {
                                            int availableLocksCount;
                                            // numNeedToBeLocked goes in as DialUnlocked's
                                            // predictFrequency.
                                            availableLocksCount = AfterDialingUnlockLines((int)numOverdial, numNeedToBeLocked, out int outSkippedCount);

                                            serviceTime.Add(DateTime.Now.Subtract(start).TotalMilliseconds);
                                            // A result above zero and above the skipped count
                                            // raises the dialable-records warning.
                                            if (availableLocksCount > 0 && availableLocksCount > outSkippedCount)
                                            {
                                                dialGroupWarnings.Add("Limited by Amount of Dialable Records");
                                                if (diag != null)
                                                    diag.LimitedByAmountOfDialableRecords = true;
                                            }

                                            // Unless every requested line is reported skipped, the
                                            // turn moves; when all are, e.g. 3 requested and 3
                                            // skipped, caps back-off is set and the turn is kept.
                                            if (outSkippedCount != (int)numOverdial)
                                            {
                                                MoveTurnToTake();
                                                return;
                                            }
                                            else
                                            {
                                                if (numOverdial > 0)
                                                {
                                                    dialGroupWarnings.Add("Carrier Caps Back-off");
                                                    if (diag != null)
                                                        diag.LimitedByCarrierCaps = true;
                                                    currentActivity.SetCapsBackoff();
                                                }
                                            }

                                        }
                                    }

                                    // Also reached when the group is flagged for deletion, in
                                    // which case nothing is dialed and the turn stays.
                                    return;
                                }
                                else
                                {
                                    // Not enough spare agents: the turn stays until the timer in
                                    // CheckExpiryForTurnToTakeOnZeroCallsToMake expires.
                                    CheckExpiryForTurnToTakeOnZeroCallsToMake();

                                    if (diag != null)
                                        diag.WaitingForAgent = true;
                                }
                            }
                            else
                            {
                                /*
                                * normal activity (no mixed prog/pred settings)
                                */

                                if (diag != null)
                                    diag.IsNonMixedModePredictive = true;

                                if (sb != null)
                                {
                                    sb.AppendFormat("<SelfPredict val=\"{0}\" />", countAgentsTargeted);
                                }

                                // On a miss TryGetValue sets the out value to 0, so the initial
                                // value has to be assigned again on the next line.
                                if (_ActivityIMValues.TryGetValue(currentActivity.Id, out imEffectiveValue) == false)
                                    imEffectiveValue = _DialerEngine.DialerSettings.IMInitialValue;

                                // Same computation as in the mixed branch but without the
                                // spare-agent gate; the IM update, cap and dialing steps below
                                // follow the same rules.
                                numOverdial = currentActivity.CheckOverDialWork(countAgentsTotal, readyAgents, wrapupAgents, currentlyConnected, (int)PredictedConnected(Current.Id, -1), wrapupAgentsReadyProb, predictedConnected, sb, out countCallsInCaseOfSuccess, out abandonRate, imEffectiveValue, out overDialRestrictionReason, out numNeedToBeLocked);

                                if (diag != null)
                                    diag.DialPrediction = (int)numOverdial;

                                if (numOverdial >= 1)
                                {
                                    switch (overDialRestrictionReason)
                                    {
                                        case Activity.RestrictionReason.AbandonRate:
                                            dialGroupWarnings.Add("Limited by Hourly Abandon Rate");
                                            if (diag != null)
                                                diag.LimitedByAbandonRate = true;
                                            break;
                                        case Activity.RestrictionReason.MaxDialPerAgent:
                                            dialGroupWarnings.Add("Limited by Maximum Predictive Dials Allowed per Agent");
                                            if (diag != null)
                                                diag.LimitedByMaxDialPerAgent = true;
                                            break;

                                    }

                                    if (_ActivityIMNumberOfCalls.TryGetValue(currentActivity.Id, out countCallsIfNoOverdial) == true)
                                        _ActivityIMNumberOfCalls[currentActivity.Id] = countCallsInCaseOfSuccess;
                                    else
                                        _ActivityIMNumberOfCalls.Add(currentActivity.Id, countCallsInCaseOfSuccess);

                                    if (countCallsIfNoOverdial <= countCallsInCaseOfSuccess)
                                    {
                                        if (abandonRate == false)
                                            imIncrementDecrement = _DialerEngine.DialerSettings.IMIncrementValue;
                                    }
                                    else
                                        imIncrementDecrement = (_DialerEngine.DialerSettings.IMDecrementValue * ((-countCallsInCaseOfSuccess) + countCallsIfNoOverdial));

                                    if (imIncrementDecrement != 0)
                                    {
                                        imEffectiveValue += imIncrementDecrement;

                                        if (imEffectiveValue < _DialerEngine.DialerSettings.IMMinimumValue) imEffectiveValue = _DialerEngine.DialerSettings.IMMinimumValue;
                                        if (imEffectiveValue > _DialerEngine.DialerSettings.IMMaximumValue) imEffectiveValue = _DialerEngine.DialerSettings.IMMaximumValue;

                                        if (_ActivityIMValues.ContainsKey(currentActivity.Id))
                                            _ActivityIMValues[currentActivity.Id] = imEffectiveValue;
                                        else
                                            _ActivityIMValues.Add(currentActivity.Id, imEffectiveValue);


                                    }


                                    int maximumTargetedCalls = currentActivity.MaxNewDialingLines;

                                    if ((int)numOverdial > maximumTargetedCalls)
                                    {
                                        numOverdial = maximumTargetedCalls;
                                        dialGroupWarnings.Add("Dialing Restriction Maximum New Dialing Lines reached");
                                        if (diag != null)
                                            diag.LimitedByLinesRestriction = true;
                                    }
                                    // Only a cap of 0 or less can bring the value below one here,
                                    // and it moves the turn.
                                    if (numOverdial <= 0)
                                    {
                                        MoveTurnToTake();
                                        return;
                                    }
                                    else
                                    {
                                        serviceTime.Add(DateTime.Now.Subtract(start).TotalMilliseconds);
                                        if (_DialingGroup != null)
                                        {
                                            int availableLocksCount;
                                            availableLocksCount = AfterDialingUnlockLines((int)numOverdial, numNeedToBeLocked, out int outSkippedCount);

                                            serviceTime.Add(DateTime.Now.Subtract(start).TotalMilliseconds);
                                            if (availableLocksCount > 0 && availableLocksCount > outSkippedCount)
                                            {
                                                dialGroupWarnings.Add("Limited by Amount of Dialable Records");
                                                if (diag != null)
                                                    diag.LimitedByAmountOfDialableRecords = true;
                                            }

                                            // Same outcome rules as in the mixed branch: the turn
                                            // moves unless every requested line was reported
                                            // skipped.
                                            if (outSkippedCount != (int)numOverdial)
                                            {
                                                MoveTurnToTake();
                                                return;
                                            }
                                            else
                                            {
                                                if (numOverdial > 0)
                                                {
                                                    dialGroupWarnings.Add("Carrier Caps Back-off");
                                                    if (diag != null)
                                                        diag.LimitedByCarrierCaps = true;
                                                    currentActivity.SetCapsBackoff();
                                                }
                                            }
                                        }
                                    }

                                    return;
                                }
                                else // not enough records to match desired predicitve number
                                {
                                    // Prediction below one line: the turn stays until the turn
                                    // timer expires.
                                    CheckExpiryForTurnToTakeOnZeroCallsToMake();
                                    if (diag != null)
                                        diag.WaitingForAgent = true;
                                }
                            }
                        }
                    }

                    // Reached only by passes that went through every branch without returning.
                    if (sb != null)
                    {
                        sb.AppendFormat("<ProcessingVelocityTime>{0}</ProcessingVelocityTime>", string.Join(";", serviceTime));
                    }
                }
                else
                {
                    if (sb != null)
                        if (currentActivity == null)
                            sb.AppendFormat("<CurrentActivity>null</CurrentActivity>");
                        else
                            sb.AppendFormat("<Dialer id=\"{0}\" paused=\"True\" />", currentActivity.Id);
                    // Advances the turn without restarting the turn timer, unlike MoveTurnToTake;
                    // dialingActivity stays null, so no warning is written.
                    _TurnToTake += 1;
                }
            }
            finally
            {
                // Runs on every exit, including early returns and exceptions; repeated warnings
                // are collapsed with Distinct and joined with " / ".
                if (dialGroupWarnings.Count > 0 && dialingActivity != null)
                    SetWarning(dialingActivity, string.Join(" / ", dialGroupWarnings.Distinct()), dialingActivityAlreadyAlerted);
            }
        }
        /// <summary>
        /// Predicted number of contacts that will be connected for this group for the next time period
        /// </summary>
        public float PredictedConnected(int predictTime)
        {
            float predictedConnected = 0F;
            // Sums each activity's prediction for this group's id; DoWork calls it with the
            // average dialing duration as horizon and with -1.
            for (int i = 0; i < _Activities.Count; i++)
            {
                predictedConnected += _Activities.Values[i].PredictedConnected(_Id, predictTime);
            }

            return predictedConnected;
        }

        /// <summary>
        /// Prediction for one activity of this group; the SortedList indexer throws
        /// KeyNotFoundException for an id not in _Activities.
        /// </summary>
        public float PredictedConnected(string activity, int predictTime)
        {
            return _Activities[activity].PredictedConnected(_Id, predictTime);
        }

        /// <summary>
        /// Total, over all activities, of this group's locked calls that are connected or
        /// progressing; DoWork compares it with the number of locked agents.
        /// </summary>
        public int LockedConnectedOrProgressing()
        {
            int lockedConnectedOrProgressing = 0;
            for (int i = 0; i < _Activities.Count; i++)
            {
                lockedConnectedOrProgressing += _Activities.Values[i].LockedConnectedOrProgressing(_Id);
            }
            return lockedConnectedOrProgressing;
        }

        /// <summary>
        /// Concatenates each activity's contacts in activity key order; DoWork uses it only for the
        /// trace.
        /// </summary>
        public List<Contact> LockedConnectedOrProgressingDetails()
        {
            List<Contact> lockedConnectedOrProgressingDetails = new List<Contact>();
            for (int i = 0; i < _Activities.Count; i++)
            {
                lockedConnectedOrProgressingDetails.AddRange(_Activities.Values[i].LockedConnectedOrProgressingDetails(_Id));
            }
            return lockedConnectedOrProgressingDetails;
        }

        /// <summary>
        /// Takes the new admin record only when the group is not flagged, the new record is
        /// non-null and it matches the current one in activities and skills; false covers every
        /// other case and leaves the stored record untouched.
        /// </summary>
        public bool UpdateFromAdmin(AdminDialingGroup group)
        {
            if (_DialingGroup != null && group != null && _DialingGroup.EqualsInTermOfActivitiesAndSkills(group))
            {
                _DialingGroup = group;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Clearing the admin record makes the next CheckAdminConformity release unlocked agents
        /// and drop all activities; ToDelete becomes true once no agent is left.
        /// </summary>
        public void FlagForDeletion()
        {
            _DialingGroup = null;
        }

        /// <summary>
        /// Drops the agent by id without unlocking it or returning it to the engine pool; returns
        /// false when the id is absent.
        /// </summary>
        public bool RemoveAgent(string agentId)
        {
            return _Agents.Remove(agentId);
        }
        #endregion
    }
}
