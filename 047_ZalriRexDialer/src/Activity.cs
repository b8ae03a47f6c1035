/*
 * Holds one dialing group activity's settings, copied from an admin record by Update, and answers
 * the dialer's questions about how and how much to dial for it. Runtime state such as lines in
 * use, warnings, CAPS backoff and contact dialing lives in an ActivityEngine. That engine is
 * looked up from the owning DialerEngine by activity id on each access, so most members fall back
 * to 0, -1, false, an empty list or their input when none is found. Several mode properties first
 * check the admin's cached planning for the current local time, where a ChangeDialingMode closing
 * action overrides the configured mode with its Param parsed as an integer. CheckOverDialWork
 * turns agent counts, predictions and abandon-rate statistics into a number of new calls.
 * DialLocked, DialUnlocked and CancelDial then hand that work to the engine.
 */
using System;
using System.Collections.Generic;
using System.Text;

using static ZalriRex.Dialer.AdminDialingGroup;

namespace ZalriRex.Dialer
{
	public class Activity
	{
		private string m_Id;
		private MediaType m_Type;
		private string m_QueueId;
		private string m_Description;
        /// <summary>
        /// Configured dialing mode. Mode properties and CheckOverDialWork fall back to it when no
        /// ChangeDialingMode planning action is active.
        /// </summary>
        private ZalriRex.Admin.DialingMode m_Mode;
		private bool m_Paused;
		private string m_LocationId;
		/// <summary>
		/// Per-activity line cap used by MaxNewDialingLines; a negative value means the activity
		/// itself sets no limit.
		/// </summary>
		private int m_Lines;
		/// <summary>
		/// Cap on dials per agent in CheckOverDialWork; zero or less turns the cap off.
		/// </summary>
		private int m_MaxDialPerAgent;
		/// <summary>
		/// Multiplier applied to ready agents in plain RestrictedPower mode.
		/// </summary>
		private int m_DialPerAgent;
		private AbandonRateMode m_AbandonRateInterpretation;
		/// <summary>
		/// Abandon limit passed to the statistics to get the hard dial ceiling that
		/// CheckOverDialWork enforces.
		/// </summary>
		private int m_MaxAbandons;
		/// <summary>
		/// Abandon target used for the softer ceiling that only raises AbandonRateIsTheLimit, and
		/// for AbandonProximity when it is above zero.
		/// </summary>
		private int m_TargetAbandons;
		private DialerEngine m_MainDialerEngine;
        /// <summary>
        /// Counts dials between resets; DialCounterIncrement wraps it at MaxDialCounter and
        /// DialingAllowed compares it with the engine's InitialProfit.
        /// </summary>
        private int m_DialCounter;
        /// <summary>
        /// Last debug line written by CheckOverDialWork. All three mode branches share it, so an
        /// identical message is written only once until the text changes.
        /// </summary>
        private string m_lastAbandonRateLog = string.Empty;

        /// <summary>
        /// Reported by CheckOverDialWork; when both caps apply, the later per-agent cap overwrites
        /// AbandonRate.
        /// </summary>
        public enum RestrictionReason { None = 0, AbandonRate, MaxDialPerAgent }

		/// <summary>
		/// Update runs before the engine is stored. This works because Update only writes fields
		/// and logs through the static DialerEngine.Monitoring.
		/// </summary>
		public Activity(AdminDialingGroupActivity adminActivity, DialerEngine mainEngine)
		{
			this.Update(adminActivity);
			m_MainDialerEngine = mainEngine;
		}

        #region Monitorizing properties

        /// <summary>
        /// Unlike most members below, this forwards with no null check, so the activity engine must
        /// exist or a NullReferenceException follows.
        /// </summary>
        public DateTime LastDialingGroupCheck
        {
            get { return this.ActivityEngine.LastDialingGroupCheck; }
            set { this.ActivityEngine.LastDialingGroupCheck = value; }
        }

        /// <summary>
        /// During the back off period, we suppose max CAPS is about to be surpassed, so we don't make new calls.
        /// Once the back off period is over, we (re)initialize the ready field again.
        /// This should avoid NCS to send phone calls after agents that just answered a call.
        /// </summary>
        public DateTime CapsBackoffUntil
        {
            get { return this.ActivityEngine.CapsBackoffUntil; }
            set { this.ActivityEngine.CapsBackoffUntil = value; }
        }

        /// <summary>
        /// Sets the CAPS backoff time, a minimum time to wait after exceeding calls per second.
        /// </summary>
        public void SetCapsBackoff()
        {
            // The delay comes from the carrier of the matching outbound activity and is clamped to
            // 100..1000 ms. A missing activity or carrier, or a delay of 0, gives 100 ms, 2500
            // gives 1000 ms and 300 stays 300 ms.
            int backoffTime = 0;
            ZalriRex.Admin.OutboundActivity adminOActivity = m_MainDialerEngine.Admin.GetOutboundActivity(this.Id);

            ZalriRex.Admin.Carrier carrier = null;
            if(adminOActivity != null)
                carrier = m_MainDialerEngine.Admin.GetCarrier(adminOActivity.CarrierId);

            if (carrier != null)
            {
                backoffTime = carrier.DialingDelay;
            }

            if (backoffTime <= 0)
                backoffTime = 100;
            else if (backoffTime > 1000)
                backoffTime = 1000;

            // Uses UTC, so readers of CapsBackoffUntil must compare it against UtcNow.
            this.CapsBackoffUntil = DateTime.UtcNow.AddMilliseconds(backoffTime);
        }

		public string Warning
		{
			get { return this.ActivityEngine.Warning; }
		}

		public void SetWarning(string strWarning, bool notify)
		{
			this.ActivityEngine.SetWarning(strWarning, notify);
		}

		public void SetAlertLevel(int level)
		{
			this.ActivityEngine.AlertLevel = level;
		}

		/// <summary>
		/// Looked up afresh on every access and may be null once the activity is gone. Callers copy
		/// it into a local so that one call works against a single engine instance.
		/// </summary>
		private ActivityEngine ActivityEngine
		{
			get { return m_MainDialerEngine.GetActivityEngine(m_Id); }
		}

		#endregion Monitorizing properties

		#region Properties

		public string Id { get { return m_Id; } }

		public bool DialingAllowed
		{
			get 
			{
                // A MaxDialCounter of 0 turns throttling off. Otherwise dialing is allowed while
                // the counter is below the engine's InitialProfit. With InitialProfit 3 and
                // MaxDialCounter 10, counts 0..2 may dial, 3..9 may not, and the count wraps to 0
                // at 10.
                if (m_MainDialerEngine.MaxDialCounter == 0)
                    return true;
                else
                {
                    var ae = ActivityEngine;
                    // With no engine the activity is not throttled.
                    return ae == null || m_DialCounter < ae.InitialProfit;
                }
			}
		}

        public Boolean Paused
        {
            get
            {
                // Planning is checked against local time, not UTC. int.Parse throws if the Param
                // of a ChangeDialingMode action is not numeric, which holds for every mode
                // property below.
                ZalriRex.Admin.ClosedAction cAction = m_MainDialerEngine.Admin.CheckCachedPlanning(this.Id, DateTime.Now);
                if (cAction != null)
                {
                    if (cAction.OutboundClosingActionValue == ZalriRex.Admin.OutboundClosingAction.RedirectToActivity)
                        return true;
                }
                // With an active ChangeDialingMode override, the configured Disabled mode is not
                // consulted. Only Param 8 pauses in that case; otherwise the stored paused flag
                // decides.
                if ((cAction != null) && (cAction.OutboundClosingActionValue == ZalriRex.Admin.OutboundClosingAction.ChangeDialingMode))
                {
                    if (int.Parse(cAction.Param) == 8)
                        return true;
                }
                else if (m_Mode == ZalriRex.Admin.DialingMode.Disabled)
                    return true;

                return m_Paused;
            }
        }

        public Boolean IsUnattendedDialing
        {
            get
            {
                // An active ChangeDialingMode override decides alone, so an override to any other
                // value returns false even when the configured mode is unattended.
                ZalriRex.Admin.ClosedAction cAction = m_MainDialerEngine.Admin.CheckCachedPlanning(this.Id, DateTime.Now);
                if (cAction != null)
                {
                    if (cAction.OutboundClosingActionValue == ZalriRex.Admin.OutboundClosingAction.ChangeDialingMode)
                    {
                        return int.Parse(cAction.Param) == 6 ||
                            int.Parse(cAction.Param) == 9;
                    }
                }

                return m_Mode == ZalriRex.Admin.DialingMode.UnattendedPredictive ||
                    m_Mode == ZalriRex.Admin.DialingMode.Voicemail;
            }
        }

		public MediaType Media { get { return m_Type; } }

		public string QueueId { get { return m_QueueId; } }

		public string LocationId { get { return m_LocationId; } }

        public Boolean IsPredictive
        {
            get
            {
                // As with the other mode checks, an active ChangeDialingMode override replaces the
                // configured mode entirely; here only Param 5 counts as predictive.
                ZalriRex.Admin.ClosedAction cAction = m_MainDialerEngine.Admin.CheckCachedPlanning(this.Id, DateTime.Now);
                if (cAction != null)
                {
                    if (cAction.OutboundClosingActionValue == ZalriRex.Admin.OutboundClosingAction.ChangeDialingMode)
                    {
                        return int.Parse(cAction.Param) == 5;
                    }
                }

                return (m_Mode == ZalriRex.Admin.DialingMode.Predictive);
            }
        }

        public Boolean IsRestrictedPower
        {
            get
            {
                // Param 7 is the same override value that CheckOverDialWork accepts for its
                // RestrictedPowerAbandonRate branch, which this property matches.
                ZalriRex.Admin.ClosedAction cAction = m_MainDialerEngine.Admin.CheckCachedPlanning(this.Id, DateTime.Now);
                if (cAction != null)
                {
                    if (cAction.OutboundClosingActionValue == ZalriRex.Admin.OutboundClosingAction.ChangeDialingMode)
                    {
                        return int.Parse(cAction.Param) == 7;
                    }
                }

                return (m_Mode == ZalriRex.Admin.DialingMode.RestrictedPowerAbandonRate);
            }
        }

        public Boolean IsProgressiveDialing
        {
            get
            {
                ZalriRex.Admin.ClosedAction cAction = null;
                cAction = this.MainDialerEngine.Admin.CheckCachedPlanning(this.m_Id, DateTime.Now);
                if (cAction != null)
                {
                    if (cAction.OutboundClosingActionValue == ZalriRex.Admin.OutboundClosingAction.ChangeDialingMode)
                    {
                        // Four override values count as progressive; without an override, the four
                        // progressive configured modes are accepted.
                        return int.Parse(cAction.Param) == 1 ||
                            int.Parse(cAction.Param) == 3 ||
                            int.Parse(cAction.Param) == 2 ||
                            int.Parse(cAction.Param) == 8; // Unattended progressive dialing mode
                    }
                }

                return (m_Mode == ZalriRex.Admin.DialingMode.Progressive) ||
                    (m_Mode == ZalriRex.Admin.DialingMode.Progressive2) ||
                    (m_Mode == ZalriRex.Admin.DialingMode.ProgressiveLimited) ||
                    (m_Mode == ZalriRex.Admin.DialingMode.UnattendedProgressive);
            }
        }

        public ZalriRex.Admin.DialingMode DialMode
        {
            get
            {
                ZalriRex.Admin.ClosedAction cAction = this.MainDialerEngine.Admin.CheckCachedPlanning(this.m_Id, DateTime.Now);
                if (cAction != null)
                {
                    if (cAction.OutboundClosingActionValue == ZalriRex.Admin.OutboundClosingAction.ChangeDialingMode)
                    {
                        // The override Param is cast straight to the enum, so a number with no
                        // named DialingMode member is returned as-is.
                        return (ZalriRex.Admin.DialingMode)int.Parse(cAction.Param);
                    }
                }
                return m_Mode;
            }
        }

		public bool NeedsProgressiveDialing(string skillsSignature)
		{
			// The global setting short-circuits before the engine is looked up.
			if (m_MainDialerEngine.DialerSettings.NeverNeedsProgressive)
				return false;

			var ae = ActivityEngine;
			if (ae != null)
				return ae.ProgressiveDialingNeeded(skillsSignature);
			return false;
		}

		/// <summary>
		/// The average dialing duration (called by Backoff to synchronize)
		/// </summary>
		public Int32 AvgDialingDuration
		{
			get
			{
				var ae = ActivityEngine;
				// -1 signals that no engine is available, as distinct from a real zero average.
				return ae != null ? ae.GetAvgDialingDuration() : -1;
			}
		}

		/// <summary>
		/// The average percentage of congested calls (called by Backoff to detect new lines releases)
		/// </summary>
		public double CongestionsPercentageMovingAverage
		{
			get
			{
				var ae = ActivityEngine;
				return ae != null ? ae.GetCongestionsPercentageMovingAverage() : 0.0D;
			}
		}
        public string Description { get { return m_Description; } }

        public DialerEngine MainDialerEngine { get { return m_MainDialerEngine; } }

        public int LinesInUse
        {
            get
            {
				try
				{
					// The catch-all turns both a missing engine (null reference) and any engine
					// exception into 0 lines in use.
					return ActivityEngine.LinesInUse; // should throw an exception if activity is not available anymore => return 0
				}
				catch { }
				return 0;
            }
        }

        /// <summary>
		/// 'max_lines' MIN 'max_out_lines' MIN 'pa_lines'
        /// </summary>
        /// 
        public int MaxNewDialingLines
        {
            get
            {
                // Int32.MinValue is a sentinel for no location limit found yet, distinct from a
                // real negative remainder.
                int nbLines = Int32.MinValue;
                bool bLimited;

                ZalriRex.Admin.Location location = m_MainDialerEngine.Admin.GetLocation(m_LocationId);
                bLimited = false;
                if (location != null)
                {
                    // A negative location limit means unlimited and is skipped; the remainder can
                    // itself go negative when more lines are busy than allowed.
                    if (location.MaxOutLines >= 0)
                    {
                        nbLines = location.MaxOutLines;

                        nbLines -= m_MainDialerEngine.GetOutboundLinesInUse(location.Id);

                        bLimited = true;
                    }
                }
                if (location != null && location.MaxLines >= 0)
                {
                    int nbMaxLines = location.MaxLines;

                    nbMaxLines -= m_MainDialerEngine.GetLinesInUse(location.Id);

                    // The sentinel check makes the total-line remainder win when no outbound limit
                    // was set.
                    if (nbMaxLines < nbLines || nbLines == Int32.MinValue)
                        nbLines = nbMaxLines;

                    bLimited = true;
                }

                if (m_Lines >= 0)
                {
                    int nbMaxActLines = m_Lines - this.LinesInUse;

                    if (bLimited)
                    {
                        if (nbMaxActLines < nbLines)
                            return nbMaxActLines;

                        return nbLines;
                    }

                    return (nbMaxActLines);
                }

                if (bLimited)
                    return nbLines;

                // No limit at any level.
                return (int.MaxValue);
            }
        }

        public float PredictedConnected(string dialGroup, int predictTime)
        {
            ActivityEngine ae = this.ActivityEngine;
            if (ae != null)
                return ae.PredictedConnected(dialGroup, predictTime);
            return 0F;
        }

		public int LockedConnectedOrProgressing(string dialGroup)
		{
			var ae = ActivityEngine;
			return ae != null ? ae.LockedConnectedOrProgressing(dialGroup) : 0;
		}

		public List<Contact> LockedConnectedOrProgressingDetails(string dialGroup)
		{
			var ae = ActivityEngine;
			if (ae != null)
				return ae.LockedConnectedOrProgressingDetails(dialGroup);
			return new List<Contact>();
		}

        /// <summary>
        /// Calculs if an activity can dial more lots or not
        /// </summary>
        /// <param name="totalAgents">Total number of agents</param>
        /// <param name="effectiveReadys">Number of readys effectifs</param>
        /// <param name="agentsInWrapup">Number of agents in wrapup</param>
        /// <param name="effectiveDialing">Number of effectif dialing calls</param>
        /// <param name="effectiveDialingActivity">Number of effectif dialing calls in activity</param>
        /// <param name="predictedAgentsReady">Predicted Agents Ready</param>
        /// <param name="predictedConnectedCalls">Predicated Connected Calls</param>
        /// <param name="sb">StringBuilder</param>
        /// <param name="MaxDialToRespectAbandon">Output, Maximum dial to respect the abandon rate</param>
        /// <param name="AbandonRateIsTheLimit">Output, Maximum dial linked to abandon rate</param>
        /// <param name="inertialMultiplicator">Latency between the connection between the call and the establishment of the call (base value:2)</param>
        /// <param name="restrictReason">Restriction on the number of AbandonRate Dial</param>
        /// <param name="AbandonProximity">Abandon rate proxmity</param>
        /// <returns>Nombre d'appels maximum à mettre en attente pour le groupe courant</returns>
        public float CheckOverDialWork(int totalAgents, int effectiveReadys, int agentsInWrapup,
            int effectiveDialing, int effectiveDialingActivity, float predictedAgentsReady,
            float predictedConnectedCalls, StringBuilder sb, out int MaxDialToRespectAbandon,
            out Boolean AbandonRateIsTheLimit, float inertialMultiplicator, out RestrictionReason restrictReason,
            out Single AbandonProximity)
        {
            restrictReason = RestrictionReason.None;
            MaxDialToRespectAbandon = 0;
            AbandonRateIsTheLimit = false;
            AbandonProximity = 0;

            // Nothing to staff and nothing predicted, so no calls are requested and all outputs
            // stay at their defaults.
            if (effectiveReadys == 0 && effectiveDialing == 0 && predictedAgentsReady == 0 && agentsInWrapup == 0 && predictedConnectedCalls == 0)
                return 0;

            float nbCalls;

            int nbMaxDialPerAgent = m_MaxDialPerAgent;

            // Each mode branch below is taken only when the configured mode matches and there is
            // either no ChangeDialingMode override or the override names the same mode (4, 7 or
            // 5). An override naming another mode skips every branch and ends in 0.
            ZalriRex.Admin.ClosedAction cAction = this.MainDialerEngine.Admin.CheckCachedPlanning(this.m_Id, DateTime.Now);

            #region Restricted Power. All agents ready


            if (m_Mode == ZalriRex.Admin.DialingMode.RestrictedPower)
            {
                if(cAction == null ||
                    cAction.OutboundClosingActionValue != ZalriRex.Admin.OutboundClosingAction.ChangeDialingMode ||
                    int.Parse(cAction.Param) == 4)
                {
                    // Plain restricted power ignores predictions and abandon rate. For example, 3
                    // ready agents with DialPerAgent 2 and 1 call already dialing give 3*2-1 = 5.
                    // The result can be negative when more calls are in progress than allowed.
                    if (m_MainDialerEngine.DialerSettings.IncludeWrapupInRestrictedPowerDialing)
                        nbCalls = (effectiveReadys + agentsInWrapup) * m_DialPerAgent - effectiveDialing;
                    else
                        nbCalls = effectiveReadys * m_DialPerAgent - effectiveDialing;

                    if (sb != null)
                        sb.AppendFormat("P[{0}(R)+{1}(W)-{2}(D):{3}(PR)+{4}(PC)={5}] ",
                            effectiveReadys, agentsInWrapup, effectiveDialing, predictedAgentsReady, predictedConnectedCalls, nbCalls);


                    string logg = string.Format("{6} restricted power for {5} calls, {0} readys, {1} in wrapup, {2} calls currently being dialed, with {3} PA, {4}PConnectedCalls",
                        effectiveReadys, agentsInWrapup, effectiveDialing, predictedAgentsReady, predictedConnectedCalls, nbCalls, m_Id);

                    // Logged only when the text differs from the previous message, to keep
                    // repeated identical decisions out of the debug log.
                    if (!m_lastAbandonRateLog.Equals(logg))
                    {
                        m_lastAbandonRateLog = logg;
                        DialerEngine.Monitoring.Log(m_lastAbandonRateLog, "Debug");
                    }

                    return nbCalls;
                }

            }
            #endregion

            #region Restricte power with Abandon rate

            if (m_Mode == ZalriRex.Admin.DialingMode.RestrictedPowerAbandonRate)
            {
                if (cAction == null ||
                    cAction.OutboundClosingActionValue != ZalriRex.Admin.OutboundClosingAction.ChangeDialingMode ||
                    int.Parse(cAction.Param) == 7)
                {
                    int nbMaxDialRespectAbandonRate;
                    int nbMaxDialRespectAbandonRateGlobal;

                    // Two ceilings are fetched: the first, from MaxAbandons, caps the result; the
                    // second, from TargetAbandons, only sets AbandonRateIsTheLimit.
                    nbMaxDialRespectAbandonRate = m_MainDialerEngine.DialerStats.ActGetMaxDialsForAbandonRate(this.Id, m_Type, m_AbandonRateInterpretation, m_MaxAbandons);

                    nbMaxDialRespectAbandonRateGlobal = m_MainDialerEngine.DialerStats.ActGetMaxDialsForAbandonRate(this.Id, m_Type, m_AbandonRateInterpretation, m_TargetAbandons);

                    if (m_TargetAbandons > 0)
                    {
                        // Proximity is the real abandon rate as a fraction of the target, held
                        // just below 1. A real rate of 2 against a target of 4 gives 0.5.
                        float fRealAbandonRate = m_MainDialerEngine.DialerStats.ActGetAbandonRate(this.Id, m_Type, m_AbandonRateInterpretation);
                        if (fRealAbandonRate >= m_TargetAbandons)
                            AbandonProximity = 0.99999F;
                        else
                            AbandonProximity = fRealAbandonRate / m_TargetAbandons;
                    }

                    // Reported before subtracting calls already dialing, so the caller sees the
                    // full statistical ceiling.
                    MaxDialToRespectAbandon = nbMaxDialRespectAbandonRate;

                    nbMaxDialRespectAbandonRate -= effectiveDialingActivity;
                    nbMaxDialRespectAbandonRateGlobal -= effectiveDialingActivity;

                    float prob = m_MainDialerEngine.DialerStats.ActGetConnectionProbability(this.m_Id, this.m_Type);

                    // The base is ready agents, plus wrap-up agents if the setting asks, times the
                    // inertial multiplier, less calls already predicted to connect. It is then
                    // scaled up by the connection probability. With 4 readys, multiplier 2 and 2
                    // predicted connections the base is 6; at probability 0.5 that gives 12 calls.
                    if (m_MainDialerEngine.DialerSettings.IncludeWrapupInRestrictedPowerDialing)
                        nbCalls = ((effectiveReadys + agentsInWrapup) * inertialMultiplicator) - predictedConnectedCalls;
                    else
                        nbCalls = ((effectiveReadys) * inertialMultiplicator) - predictedConnectedCalls;
                    // A zero or negative base is not divided, so it keeps its sign and size.
                    if (nbCalls > 0)
                        nbCalls = nbCalls / prob;

                    // Exceeding the target-based ceiling only flags the limit; the number is not
                    // cut here.
                    if (nbCalls > nbMaxDialRespectAbandonRateGlobal)
                        AbandonRateIsTheLimit = true;

                    // Continuing the example, a remaining abandon ceiling of 8 cuts 12 down to 8.
                    if (nbCalls > nbMaxDialRespectAbandonRate)
                    {
                        restrictReason = RestrictionReason.AbandonRate;
                        nbCalls = nbMaxDialRespectAbandonRate;
                        AbandonRateIsTheLimit = true;
                    }

                    // The per-agent cap counts calls already dialing for the activity. With a cap
                    // of 3, 3 agents and 2 in progress, 8+2 > 9 cuts the result to 7.
                    if (nbMaxDialPerAgent > 0)
                    {
                        if (nbCalls + effectiveDialingActivity > (nbMaxDialPerAgent * totalAgents))
                        {
                            restrictReason = RestrictionReason.MaxDialPerAgent;
                            nbCalls = (nbMaxDialPerAgent * totalAgents) - effectiveDialingActivity;
                        }
                    }

                    // This floor comes after both caps, so every ready agent not already covered
                    // by a dialing call gets at least one call even when that exceeds the caps.
                    // With 4 readys and 2 dialing the floor is 2, and 7 is kept.
                    if (nbCalls < effectiveReadys - effectiveDialingActivity)
                        nbCalls = effectiveReadys - effectiveDialingActivity;

                    if (sb != null)
                        sb.AppendFormat("R[{0}(R)+{1}(W)-{2}(D):{3}(PR)+{4}(PC)={5}&{6}*{7}] ",
                            effectiveReadys, agentsInWrapup, effectiveDialing, predictedAgentsReady, predictedConnectedCalls,
                            nbCalls, nbMaxDialRespectAbandonRate, inertialMultiplicator);

                    string logg = string.Format("{8} restricted power with abandon rate for {5} calls, {0} readys, {1} in wrapup, {2} calls currently being dialed, with {3} PA, {4}PConnectedCalls, {6}MaxDialRespectAbandonRate, {7} IMultiplicator",
                        effectiveReadys, agentsInWrapup, effectiveDialing, predictedAgentsReady, predictedConnectedCalls, nbCalls, nbMaxDialRespectAbandonRate, inertialMultiplicator, m_Id);

                    if (!m_lastAbandonRateLog.Equals(logg))
                    {
                        m_lastAbandonRateLog = logg;
                        DialerEngine.Monitoring.Log(m_lastAbandonRateLog, "Debug");
                    }

                    return nbCalls;
                }
            }
            #endregion

            #region Predictive dialing

            if (m_Mode == ZalriRex.Admin.DialingMode.Predictive)
            {
                if (cAction == null ||
                    cAction.OutboundClosingActionValue != ZalriRex.Admin.OutboundClosingAction.ChangeDialingMode ||
                    int.Parse(cAction.Param) == 5)
                {
                    int nbMaxDialRespectAbandonRate;
                    int nbMaxDialRespectAbandonRateGlobal;

                    nbMaxDialRespectAbandonRate = m_MainDialerEngine.DialerStats.ActGetMaxDialsForAbandonRate(Id, m_Type, m_AbandonRateInterpretation, m_MaxAbandons);
                    nbMaxDialRespectAbandonRateGlobal = m_MainDialerEngine.DialerStats.ActGetMaxDialsForAbandonRate(this.Id, m_Type, m_AbandonRateInterpretation, m_TargetAbandons);

                    if (m_TargetAbandons > 0)
                    {
                        float fRealAbandonRate = m_MainDialerEngine.DialerStats.ActGetAbandonRate(this.Id, m_Type, m_AbandonRateInterpretation);
                        if (fRealAbandonRate >= m_TargetAbandons)
                            AbandonProximity = 0.99999F;
                        else
                            AbandonProximity = fRealAbandonRate / m_TargetAbandons;
                    }

                    MaxDialToRespectAbandon = nbMaxDialRespectAbandonRate;

                    nbMaxDialRespectAbandonRate -= effectiveDialingActivity;
                    nbMaxDialRespectAbandonRateGlobal -= effectiveDialingActivity;

                    float prob = m_MainDialerEngine.DialerStats.ActGetConnectionProbability(this.m_Id, this.m_Type);

                    // Predictive mode follows the same steps as restricted power with abandon
                    // rate. The differences are that predicted ready agents are added to current
                    // ready agents and wrap-up agents are never counted.
                    nbCalls = ((predictedAgentsReady + effectiveReadys) * inertialMultiplicator) - predictedConnectedCalls;
                    if (nbCalls > 0)
                        nbCalls = nbCalls / prob;

                    if (nbCalls > nbMaxDialRespectAbandonRateGlobal)
                        AbandonRateIsTheLimit = true;

                    if (nbCalls > nbMaxDialRespectAbandonRate)
                    {
                        restrictReason = RestrictionReason.AbandonRate;
                        nbCalls = nbMaxDialRespectAbandonRate;
                        AbandonRateIsTheLimit = true;
                    }

                    if (nbMaxDialPerAgent > 0)
                    {
                        if (nbCalls + effectiveDialingActivity > (nbMaxDialPerAgent * totalAgents))
                        {
                            restrictReason = RestrictionReason.MaxDialPerAgent;
                            nbCalls = (nbMaxDialPerAgent * totalAgents) - effectiveDialingActivity;
                        }
                    }

                    if (nbCalls < effectiveReadys - effectiveDialingActivity)
                        nbCalls = effectiveReadys - effectiveDialingActivity;

                    if (sb != null)
                        sb.AppendFormat("P[{0}(R)+{1}(W)-{2}(D):{3}(PR)+{4}(PC)={5}&{6}*{7}, {9}] ",
                            effectiveReadys, agentsInWrapup, effectiveDialing, predictedAgentsReady,
                            predictedConnectedCalls, nbCalls, nbMaxDialRespectAbandonRate, inertialMultiplicator, effectiveDialingActivity, prob);

                    string logg = string.Format("{8} predictive for {5} calls, {0} readys, {1} in wrapup, {2} calls currently being dialed, with {3} PA, {4}PConnectedCalls, {6}MaxDialRespectAbandonRate, {7} IMultiplicator, {10}ContactDuration",
                        effectiveReadys, agentsInWrapup, effectiveDialing, predictedAgentsReady, predictedConnectedCalls, nbCalls, nbMaxDialRespectAbandonRate, inertialMultiplicator, m_Id, prob, effectiveDialingActivity);
                    if (!m_lastAbandonRateLog.Equals(logg))
                    {
                        m_lastAbandonRateLog = logg;
                        DialerEngine.Monitoring.Log(m_lastAbandonRateLog, "Debug");
                    }

                    return nbCalls;
                }
            }

            #endregion

            // Progressive and other modes, and overrides naming a different mode, request no
            // over-dial from this method.
            return 0;
        }

        /// <summary>
        /// Call locked backend method to lock contacts
        /// </summary>
        /// <param name="dialGroup">Dial group name or identifier</param>
        /// <param name="lockedIds">Outputs, ids of locked Contacts</param>
        /// <param name="skillsSignature">skillSignature</param>
		/// <param name="lockedAgentsSkills">lockedAgentsSkills</param>
        /// <param name="notDialedDueToCAPS">Output, number of product that couldn't be locked because of CAPS</param>
        /// <returns>Locked contact IDs if locking was successfull; otherwise nulll</returns>
		public string[] DialLocked(string dialGroup, string[] lockedIds, string skillsSignature,
			List<List<AdminDialingGroupSkill>> lockedAgentsSkills, out Int32 notDialedDueToCAPS)
        { 
            // Zeroed first so the out value is defined on the path with no engine.
            notDialedDueToCAPS = 0;

			var ae = ActivityEngine;
			if (ae != null)
				return ae.DialLocked(dialGroup, lockedIds, skillsSignature, lockedAgentsSkills, out notDialedDueToCAPS);
			// With no engine the input ids are returned unchanged.
			return lockedIds;
        }

        /// <summary>
        /// Call Dial method to lock contacts
        /// </summary>
        /// <param name="dialGroup">Dial group name or identifier</param>
        /// <param name="toDial">toDial value</param>
        /// <param name="abandonProximity">abandonProximity value</param>
        /// <param name="skillsSignature">skillsSignature value</param>
        /// <param name="notDialedDueToCAPS">Output, number of product that couldn't be locked because of CAPS</param>
        /// <returns>Number of elements that couldn't be locked. 0 if all the elements had been locked</returns>
        public int DialUnlocked(string dialGroup, int toDial, Single abandonProximity, string skillsSignature, out Int32 notDialedDueToCAPS)
        {
            // Zeroed first so the out value is defined on the path with no engine.
            notDialedDueToCAPS = 0;

			var ae = ActivityEngine;
			if (ae != null)
				return ae.DialUnlocked(dialGroup, toDial, abandonProximity, skillsSignature, out notDialedDueToCAPS);
			// With no engine nothing is dialed, so the whole request is returned as not dialed.
			return toDial;
        }

        /// <summary>
        /// Cancels a dialing
        /// </summary>
        /// <param name="dialGroup">Dial group name or identifier</param>
        /// <param name="toCancel">Number of contacts to cancel</param>
        public void CancelDial(string dialGroup, int toCancel)
        {
			// With no engine the cancel is silently dropped.
			var ae = ActivityEngine;
			if (ae != null)
				ae.CancelDial(dialGroup, toCancel);
        }

        #endregion Properties

        #region Methods

		public void Update(AdminDialingGroupActivity adminActivity)
		{
			// Each field is compared and copied one by one. A single VERBOSE log line is written
			// if any of them changed; the engine itself is not told of the change.
			Boolean bChange = false;

			if (m_Id != adminActivity.Id)
			{
				m_Id = adminActivity.Id;
				bChange = true;
			}
			if (m_Type != adminActivity.Type)
			{
				m_Type = adminActivity.Type;
				bChange = true;
			}
			if (m_QueueId != adminActivity.QueueId)
			{
				m_QueueId = adminActivity.QueueId;
				bChange = true;
			}
			if (m_Description != adminActivity.Description)
			{
				m_Description = adminActivity.Description;
				bChange = true;
			}
            if (m_Mode != adminActivity.Mode)
			{
				m_Mode = adminActivity.Mode;
				bChange = true;
			}
			if (m_Paused != adminActivity.Paused)
			{
				m_Paused = adminActivity.Paused;
				bChange = true;
			}
			if (m_LocationId != adminActivity.LocationId)
			{
				m_LocationId = adminActivity.LocationId;
				bChange = true;
			}
			if (m_Lines != adminActivity.Lines)
			{
				m_Lines = adminActivity.Lines;
				bChange = true;
			}
			if (m_MaxDialPerAgent != adminActivity.MaxDialPerAgent)
			{
				m_MaxDialPerAgent = adminActivity.MaxDialPerAgent;
				bChange = true;
			}
			if (m_DialPerAgent != adminActivity.DialPerAgent)
			{
				m_DialPerAgent = adminActivity.DialPerAgent;
				bChange = true;
			}
			if (m_AbandonRateInterpretation != adminActivity.AbandonRateInterpretation)
			{
				m_AbandonRateInterpretation = adminActivity.AbandonRateInterpretation;
				bChange = true;
			}
			if (m_MaxAbandons != adminActivity.MaxAbandons)
			{
				m_MaxAbandons = adminActivity.MaxAbandons;
				bChange = true;
			}
			if (m_TargetAbandons != adminActivity.TargetAbandons)
			{
				m_TargetAbandons = adminActivity.TargetAbandons;
				bChange = true;
			}

			if (bChange)
				DialerEngine.Monitoring.Log(
					string.Format("New parameters from Dial Group:  id: {0}", this.Id), 
					"Debug", ZalriRex.ApplicationServer.Diagnostics.MonitoringLevel.VERBOSE);
		}

		public void DialCounterIncrement()
		{
			// When MaxDialCounter is 0 the counter reaches 1, which is already at least 0, so it
			// resets at once and stays at 0. DialingAllowed ignores the counter in that case.
			m_DialCounter += 1;
			if (m_DialCounter >= m_MainDialerEngine.MaxDialCounter)
				m_DialCounter = 0;
		}

		#endregion Methods
	}
}
