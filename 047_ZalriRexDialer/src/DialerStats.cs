using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalriRex.Dialer
{
    /// <summary>
    /// What the dialer learns from its dials, per activity and media (dials, calls reached,
    /// abandons, answering machines, congestions, dialing durations) and per agent (how long
    /// wrap-up and calls last), and the figures the pacing computes from it.
    /// </summary>
    public class DialerStats
    {
        private class ActivityStats
        {
            public long Dialed;
            public long Agents;
            public long Abandons;
            public long AnsweringMachines;
            public double CongestionsMovingAverage;
            public Queue<int> DialingDurations = new Queue<int>();
        }

        private class AgentStats
        {
            public Queue<int> WrapupDurations = new Queue<int>();
            public Queue<int> OnlineDurations = new Queue<int>();
        }

        private IDialerSettings m_Settings;
        private Dictionary<string, ActivityStats> m_Activities = new Dictionary<string, ActivityStats>();
        private Dictionary<string, AgentStats> m_Agents = new Dictionary<string, AgentStats>();

        public DialerStats(IDialerSettings settings)
        {
            m_Settings = settings;
        }

        private ActivityStats Act(string activityId, MediaType media)
        {
            string key = activityId + "/" + (int)media;
            lock (m_Activities)
            {
                ActivityStats stats;
                if (!m_Activities.TryGetValue(key, out stats))
                    m_Activities.Add(key, stats = new ActivityStats());
                return stats;
            }
        }

        private AgentStats Agt(string agentId)
        {
            lock (m_Agents)
            {
                AgentStats stats;
                if (!m_Agents.TryGetValue(agentId, out stats))
                    m_Agents.Add(agentId, stats = new AgentStats());
                return stats;
            }
        }

        private static void AddSample(Queue<int> samples, int value, int max)
        {
            lock (samples)
            {
                samples.Enqueue(value);
                while (samples.Count > Math.Max(1, max))
                    samples.Dequeue();
            }
        }

        #region Recording

        /// <summary>A dial ended: how, and how long it was dialed (seconds).</summary>
        public void ActAddDialResult(string activityId, MediaType media, DialingState state, DialDisconnectionReason reason, int dialingDuration)
        {
            ActivityStats stats = Act(activityId, media);
            lock (stats)
            {
                stats.Dialed++;
                if (state == DialingState.Connected)
                    stats.Agents++;
                else if (reason == DialDisconnectionReason.Abandoned)
                    stats.Abandons++;
                else if (reason == DialDisconnectionReason.AnsweringMachine)
                    stats.AnsweringMachines++;
                double inertia = m_Settings.DialerStatsMovingAverageInertia;
                double congested = reason == DialDisconnectionReason.Congestion || reason == DialDisconnectionReason.DueToNoMoreLinesAvailable ? 1.0 : 0.0;
                stats.CongestionsMovingAverage = stats.CongestionsMovingAverage * inertia + congested * (1.0 - inertia);
            }
            AddSample(stats.DialingDurations, dialingDuration, m_Settings.DialerStatsMaxActivityDialingSamples);
        }

        /// <summary>An agent left wrap-up (or a call) after that many seconds.</summary>
        public void AgtAddTransition(string agentId, AgentState left, int duration)
        {
            AgentStats stats = Agt(agentId);
            if (left == AgentState.Wrapup)
                AddSample(stats.WrapupDurations, duration, m_Settings.DialerStatsMaxAgentsTransitionsSamples);
            else if (left == AgentState.Online)
                AddSample(stats.OnlineDurations, duration, m_Settings.DialerStatsMaxAgentsTransitionsSamples);
        }

        public void ResetCongestionsCounter(string activityId, MediaType media)
        {
            ActivityStats stats = Act(activityId, media);
            lock (stats)
                stats.CongestionsMovingAverage = 0;
        }

        #endregion

        #region Activity figures

        public long ActGetDialedCounter(string activityId, MediaType media) { return Act(activityId, media).Dialed; }
        public long ActGetAgentsCounter(string activityId, MediaType media) { return Act(activityId, media).Agents; }
        public long ActGetAbandonsCounter(string activityId, MediaType media) { return Act(activityId, media).Abandons; }
        public long ActGetAnsweringMachinesCounter(string activityId, MediaType media) { return Act(activityId, media).AnsweringMachines; }

        public double ActGetCongestionsPercentageMovingAverage(string activityId, MediaType media)
        {
            return Act(activityId, media).CongestionsMovingAverage;
        }

        /// <summary>Average dialing duration in seconds, -1 before any dial ended.</summary>
        public int ActGetAvgDialingDuration(string activityId, MediaType media)
        {
            Queue<int> samples = Act(activityId, media).DialingDurations;
            lock (samples)
                return samples.Count == 0 ? -1 : (int)samples.Average();
        }

        /// <summary>The share of dials that reached the customer (1 before any dial ended).</summary>
        public float ActGetConnectionProbability(string activityId, MediaType media)
        {
            ActivityStats stats = Act(activityId, media);
            lock (stats)
                return stats.Dialed == 0 ? 1f : Math.Max(0.01f, (float)stats.Agents / stats.Dialed);
        }

        /// <summary>
        /// The probability that a dial still in progress reaches the customer: the activity's
        /// probability, or 0 once it is dialed longer than the activity's dials usually last.
        /// </summary>
        public float ActGetConnectionProbability(string activityId, MediaType media, int datasourceIndex, DateTime dialingStart, ContactDestinationType type, ContactDestinationRole role, int dialingDuration)
        {
            int average = ActGetAvgDialingDuration(activityId, media);
            if (average > 0 && dialingDuration > 2 * average)
                return 0f;
            return ActGetConnectionProbability(activityId, media);
        }

        /// <summary>
        /// Abandons in percents of the calls reached (Standard), of the calls reached and the
        /// answering machines, or of every dial.
        /// </summary>
        public float ActGetAbandonRate(string activityId, MediaType media, AbandonRateMode mode)
        {
            ActivityStats stats = Act(activityId, media);
            lock (stats)
            {
                long total = mode == AbandonRateMode.EveryDialedIncluded ? stats.Dialed
                    : mode == AbandonRateMode.AnsweringMachineIncluded ? stats.Agents + stats.Abandons + stats.AnsweringMachines
                    : stats.Agents + stats.Abandons;
                return total == 0 ? 0f : 100f * stats.Abandons / total;
            }
        }

        /// <summary>
        /// How many dials may still be made before the abandon rate passes maxAbandons percents,
        /// each dial reaching the customer with the activity's probability and every such extra
        /// call counted as a possible abandon. No limit when maxAbandons is 0 or less.
        /// </summary>
        public int ActGetMaxDialsForAbandonRate(string activityId, MediaType media, AbandonRateMode mode, int maxAbandons)
        {
            if (maxAbandons <= 0)
                return int.MaxValue;
            ActivityStats stats = Act(activityId, media);
            long abandons, total;
            lock (stats)
            {
                abandons = stats.Abandons;
                total = mode == AbandonRateMode.EveryDialedIncluded ? stats.Dialed
                    : mode == AbandonRateMode.AnsweringMachineIncluded ? stats.Agents + stats.Abandons + stats.AnsweringMachines
                    : stats.Agents + stats.Abandons;
            }
            // Abandons allowed on the next calls: maxAbandons% of them (and of the past ones)
            // minus those already counted; at least one call is always allowed.
            double allowed = (total + 1) * maxAbandons / 100.0 - abandons;
            if (allowed <= 0)
                return 0;
            return (int)Math.Max(1, allowed / ActGetConnectionProbability(activityId, media));
        }

        #endregion

        #region Agent figures

        private static float ReadyProbability(Queue<int> samples, int durationInState, int lookAhead)
        {
            lock (samples)
            {
                if (samples.Count == 0)
                    return 0.5f;
                // Share of the past durations that end before the look-ahead from now.
                int ending = samples.Count(d => d <= durationInState + lookAhead);
                return (float)ending / samples.Count;
            }
        }

        public float AgtGetReadyProbabilityFromWrapup(string agentId, MediaType media, int durationInState, int lookAhead, string contactAssociation)
        {
            return ReadyProbability(Agt(agentId).WrapupDurations, durationInState, lookAhead);
        }

        public float AgtGetReadyProbabilityFromOnline(string agentId, MediaType media, int durationInState, int lookAhead, string contactAssociation)
        {
            return ReadyProbability(Agt(agentId).OnlineDurations, durationInState, lookAhead);
        }

        #endregion
    }
}
