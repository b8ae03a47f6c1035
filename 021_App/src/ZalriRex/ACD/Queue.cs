/*
 * Holds one distribution queue's items, its per-loop counters and a tracker that estimates wait
 * time. Settings come from Init, or from ApplyQueueSettings or ApplyAgentSettings for a queue
 * owned by an agent. Each loop, ResetInterval recomputes the tracker averages, gives every item
 * its index, and moves the current-loop counters into the previous-loop ones under syncLock.
 * RecordWait feeds samples to the tracker, CalculateEwt scales its estimate by queue position and
 * clamps it to the allowed range, and GetOverflowIds applies profit and overflow thresholds.
 * LoadQueue and SaveToXML copy the queue to and from an XML file.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using ZalriRex.Tools.Diagnostics;
using ZalriRex.Tools;
using ZalriRex.Admin;
using ZalriRex.Admin.Tools;
using System.ComponentModel;
using ZalriRex.Profitability;

namespace ZalriRex.ACD
{
    public class Queue
    {
        /// <summary>
        /// Bound to the waiting-contact counters only when Init finds them enabled; it is left out
        /// of XML.
        /// </summary>
        [XmlIgnore]
        internal PerformanceCounter ContactsWaiting;

        private string id;
        private string description;
        private MediaType type;
        private bool inError;
        private bool highPriority;

        private ProfitEvaluator profitEvaluator;
        private TimeDependentProfitEvaluator timeDependantProfitEvaluator;

        /// <summary>
        /// Each pair holds a count for the current loop, built up by IncrementOffered and the Add
        /// methods, and a copy of the previous loop's count, filled by ResetInterval.
        /// </summary>
        private int totalCallCountSinceLastDistributionLoop;
        private int totalCallCountForPreviousDistributionLoops;

        private int totalHandledSinceLastDistributionLoop;
        private int totalHandledForPreviousDistributionLoops;

        private int totalAbandonedSinceLastDistributionLoop;
        private int totalAbandonedForPreviousDistributionLoops;

        private int totalOverflowedSinceLastDistributionLoop;
        private int totalOverflowedForPreviousDistributionLoops;

        private EwtTracker ewtCalculator;
        /// <summary>
        /// Upper clamp for CalculateEwt, and the value it returns when no estimate is possible.
        /// </summary>
        private int maxAllowedEWT;
        /// <summary>
        /// Lower clamp for CalculateEwt; only Init assigns it.
        /// </summary>
        private int minAllowedEWT;
        private bool agentQueue;
        private DistributionMethod distributionMethod;

        private List<DistributableItem> distributables = new List<DistributableItem>();
        /// <summary>
        /// Guards only the copy into the previous-loop counters in this class; the increments run
        /// without it.
        /// </summary>
        internal readonly object syncLock = new object();

        /// <summary>
        /// Default constructor. parameterless for inherit from the queue.
        /// </summary>
        internal Queue()
        {
            // The tracker exists from construction, so the Apply methods can configure it before
            // or without Init.
            ewtCalculator = new EwtTracker();
        }

        /// <summary>
        /// Drops the profit evaluator, so GetOverflowIds will not store profits; id, description,
        /// the minimum estimate and the distribution method stay unchanged.
        /// </summary>
        internal void ApplyQueueSettings(Admin.Queue queue)
        {
            type = queue.Type;
            profitEvaluator = null;
            timeDependantProfitEvaluator = new TimeDependentProfitEvaluator(queue.TimeDependentProfitEvaluator);
            ewtCalculator.DefaultServiceTime = queue.EWTDefaultServiceTime;
            ewtCalculator.HistoryDuration = queue.EWTHistoryDuration;
            ewtCalculator.HistoryLength = queue.EWTHistoryLength;
            maxAllowedEWT = queue.MaxAllowedEWT;

            this.highPriority = queue.HighPriority;
            agentQueue = false;
        }

        /// <summary>
        /// Fixed tracker settings for an agent queue; the setters raise the duration of 10 to 60,
        /// and the maximum estimate is left unchanged.
        /// </summary>
        internal void ApplyAgentSettings(Admin.Agent agent)
        {
            type = MediaType.None;
            description = agent.Account;
            profitEvaluator = null;
            timeDependantProfitEvaluator = null;
            ewtCalculator.DefaultServiceTime = 60;
            ewtCalculator.HistoryDuration = 10;
            ewtCalculator.HistoryLength = 10;
            this.highPriority = true;
            agentQueue = true;
        }

        /// <summary>
        /// Initialize the queue
        /// </summary>
        internal void Init(string id, string description, MediaType type, ProfitEvaluator profitEvaluator, TimeDependentProfitEvaluator timeDependantProfitEvaluator, int EWTDefaultServiceTime, int EWTHistoryDuration, int EWTHistoryLength, int minAllowedEWT, int maxAllowedEWT, bool isHighPriority, DistributionMethod distributionMethod, bool isAgentQueue)
        {
            try
            {
                // Counters are bound only when the app domain data "PerfCountersEnabled" holds a
                // boxed true; any failure is logged and initialization goes on.
                if (AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool? == true)
                    ApplicationServer.Diagnostics.PerformanceCounters.AcdWaitingCounters.Bind(this, id, true);
            }
            catch (Exception ex)
            {
                ACD.Monitoring.Log(ex, "ACD");
            }

            this.highPriority = isHighPriority;
            this.maxAllowedEWT = maxAllowedEWT;
            this.minAllowedEWT = minAllowedEWT;

            // Configure runs the clamping setters, so invalid durations and lengths are corrected
            // here.
            ewtCalculator.Configure(id, EWTHistoryDuration, EWTHistoryLength, EWTDefaultServiceTime);

            this.id = id;
            this.description = description;
            this.type = type;
            this.profitEvaluator = profitEvaluator;
            this.timeDependantProfitEvaluator = timeDependantProfitEvaluator;
            this.distributionMethod = distributionMethod;

            // Items already in the list are set up again with this queue and the new
            // time-dependent evaluator, which must be assigned first.
            for (int i = 0; i < distributables.Count; i++)
                distributables[i].Init(this, this.timeDependantProfitEvaluator); 

            this.agentQueue = isAgentQueue;
        }


        /// <summary>
        /// Evaluate the profit of every distributable and return the ids of those that overflow.
        /// </summary>
        /// <param name="dtNow">Date at the time of evaluation</param>
        internal string[] GetOverflowIds(DateTime dtNow)
        {
            // Each item is checked in this order: overflow level above 10, wait above
            // MaxWaitOverflow, then estimate above MaxEWTOverflow unless GrabOverflowEWT or
            // SelfOverflowEWT is set; continue keeps an id from being added twice, and a negative
            // threshold turns its test off.
            List<string> ret = new List<string>();
            if (profitEvaluator != null)
            {
                for (int i = 0; i < distributables.Count; i++)
                {
                    // The evaluator's result is stored as the item's Profit before the overflow
                    // tests; for example, with MaxWaitOverflow 30 and a wait of 45, the id is then
                    // returned by the wait test.
                    distributables[i].Profit = profitEvaluator(distributables[i].GetPerfValues(dtNow));
                    if (distributables[i].GetOverflowLevel(dtNow) > 10)
                    {
                        ret.Add(distributables[i].Id);
                        continue;
                    }
                    if (distributables[i].MaxWaitOverflow >= 0)
                    {
                        if (distributables[i].WaitDuration > distributables[i].MaxWaitOverflow)
                        {
                            ret.Add(distributables[i].Id);
                            continue;
                        }
                    }

                    if (distributables[i].MaxEWTOverflow >= 0)
                    {
                        if (distributables[i].CalculatedEWT > distributables[i].MaxEWTOverflow)
                        {
                            if (!distributables[i].GrabOverflowEWT)
                            {
                                if (!distributables[i].SelfOverflowEWT)
                                {
                                    ret.Add(distributables[i].Id);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                for (int i = 0; i < distributables.Count; i++)
                {
                    // Without an evaluator the values are still fetched, but Profit is not written
                    // and keeps its earlier value.
                    distributables[i].GetPerfValues(dtNow);
                    if (distributables[i].GetOverflowLevel(dtNow) > 10)
                    {
                        ret.Add(distributables[i].Id);
                        continue;
                    }
                    if (distributables[i].MaxWaitOverflow >= 0)
                        if (distributables[i].WaitDuration > distributables[i].MaxWaitOverflow)
                        {
                            ret.Add(distributables[i].Id);
                            continue;
                        }
                    if (distributables[i].MaxEWTOverflow >= 0)
                    {
                        if (distributables[i].CalculatedEWT > distributables[i].MaxEWTOverflow)
                        {
                            if (!distributables[i].GrabOverflowEWT)
                            {
                                if (!distributables[i].SelfOverflowEWT)
                                {
                                    ret.Add(distributables[i].Id);
                                }
                            }
                        }
                    }
                }
            }
            return ret.ToArray();
        }

        /// <summary>
        /// Sort every distributables from the highest to the lowest profit. The first item
        /// must be evaluated first for contact distrubtion.
        /// </summary>
        internal void SortItems()
        {
            // Uses the default comparison that DistributableItem provides, so that comparison
            // alone decides the order.
            distributables.Sort();
        }

        /// <summary>
        /// Called every distribution loop.
        /// </summary>
        /// <param name="now">Time of the distribution</param>
        internal void ResetInterval(DateTime now)
        {
            // Removes old samples and refreshes the averages that CalculateEwt reads during the
            // next loop.
            ewtCalculator.Recalculate();

            for (int i = 0; i < this.distributables.Count; i++)
            {
                // Each item receives its current position, taken from the last SortItems.
                this.distributables[i].OnDistributionLoop(i, now);
            }

            // Only the copy runs under the lock; the counters are set to zero afterwards, outside
            // it.
            lock (syncLock)
            {
                totalCallCountForPreviousDistributionLoops = totalCallCountSinceLastDistributionLoop;
                totalAbandonedForPreviousDistributionLoops = totalAbandonedSinceLastDistributionLoop;

                totalOverflowedForPreviousDistributionLoops = totalOverflowedSinceLastDistributionLoop;
                totalHandledForPreviousDistributionLoops = totalHandledSinceLastDistributionLoop;
            }

            this.totalAbandonedSinceLastDistributionLoop = 0;
            this.totalOverflowedSinceLastDistributionLoop = 0;
            this.totalHandledSinceLastDistributionLoop = 0;

            this.totalCallCountSinceLastDistributionLoop = 0;
        }

        internal void RecordWait(int duration)
        {
            // Each sample is tagged with the number of contacts offered so far in the current
            // loop.
            ewtCalculator.AddSample(duration, totalCallCountSinceLastDistributionLoop);
        }

        /// <summary>
        /// With average wait 60, average count 2 and 4 offers this loop, EstimateWait gives 30;
        /// position 2 then gives 3 × 30 = 90, clamped between the minimum and maximum.
        /// </summary>
        internal int CalculateEwt(int queuePos)
        {
            int loopDuration = ewtCalculator.EstimateWait(totalCallCountSinceLastDistributionLoop);
            // No offers yet in this loop means no estimate, so the maximum is returned.
            if (loopDuration == int.MaxValue)
            {
                return maxAllowedEWT;
            }
            else
            {
                // queuePos counts from 0, so the first contact waits one loop duration.
                int queueEWT = (queuePos + 1) * loopDuration;

                // The maximum is checked before the minimum, so if the minimum exceeds the
                // maximum, a value above the maximum still returns the maximum.
                if (queueEWT > maxAllowedEWT)
                    return maxAllowedEWT;

                if (queueEWT < minAllowedEWT)
                    return minAllowedEWT;

                return queueEWT;
            }
        }

        /// <summary>
        /// Called when a call is distributed to a distributable item
        /// </summary>
        internal void IncrementOffered()
        {
            // This count is the divisor in EstimateWait and the call count stored with each
            // sample.
            totalCallCountSinceLastDistributionLoop++;
        }

        internal void AddHandled(int value)
        {
            totalHandledSinceLastDistributionLoop += value;
        }

        internal void AddAbandoned(int value)
        {
            totalAbandonedSinceLastDistributionLoop += value;
        }

        internal void AddOverflowed(int value)
        {
            totalOverflowedSinceLastDistributionLoop += value;
        }

        internal int CurrentLoopCallCount
        {
            get { return totalCallCountSinceLastDistributionLoop; }
        }

        internal int PreviousLoopCallCount
        {
            get { return totalCallCountForPreviousDistributionLoops; }
        }

        internal int PreviousLoopHandled
        {
            get { return totalHandledForPreviousDistributionLoops; }
        }

        internal int PreviousLoopAbandoned
        {
            get { return totalAbandonedForPreviousDistributionLoops; }
        }

        internal int PreviousLoopOverflowed
        {
            get { return totalOverflowedForPreviousDistributionLoops; }
        }

        internal bool IsAgentQueue
        {
            get { return agentQueue; }
            set { agentQueue = value; }
        }

        [XmlIgnore]
        public string Id
        {
            get { return id; }
        }

        [XmlIgnore]
        public string Description
        {
            get { return description; }
        }

        internal List<DistributableItem> Distributables
        {
            get { return distributables; }
            set { distributables = value; }
        }

        [XmlIgnore]
        internal MediaType MediaType
        {
            get { return type; }
        }

        [XmlIgnore]
        internal bool InError
        {
            get { return inError; }
            set { inError = value; }
        }

        [XmlIgnore]
        internal bool HighPriority
        {
            get { return highPriority; }
            set { highPriority = value; }
        }

        [XmlIgnore]
        internal TimeDependentProfitEvaluator TimeDependantProfitEvaluator
        {
            get { return timeDependantProfitEvaluator; }
        }

        internal float Longuest
        {
            get
            {
                // Largest wait among the items; 0 when the list is empty.
                float l = 0.0f;
                for (int i = 0; i < distributables.Count; i++)
                    if (distributables[i].WaitDuration > l)
                        l = distributables[i].WaitDuration;
                return l;
            }
        }

        internal DistributionMethod DistributionMethod
        {
            get { return distributionMethod; }
        }

        internal EwtTracker EWT
        {
            get { return ewtCalculator; }
            set { ewtCalculator = value; }
        }

        /// <summary>
        /// Load queue field from an external xml file.
        /// </summary>
        internal static Queue LoadQueue(string Name)
        {
            // Any failure, such as a missing file or a file already open elsewhere
            // (FileShare.None), returns null.
            object o = null;
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Queue));
                using (Stream fs = new FileStream(string.Format(@"c:\temp\{0}.xml", Name), FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    o = serializer.Deserialize(fs);
                    fs.Close();
                }

                return o as Queue;
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Save the queue fields to an external xml file.
        /// </summary>
        internal static void SaveToXML(Queue Que)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Queue));
                // FileMode.Create overwrites an existing file; errors are logged and nothing is
                // thrown.
                using (Stream fs = new FileStream(string.Format(@"c:\temp\{0}.xml", Que.id), FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    serializer.Serialize(fs, Que);
                    fs.Close();
                }
            }
            catch (Exception ex)
            {
                ACD.Monitoring.Log(ex, "ACD");
            }
        }
        #region EWT History calulation

        /// <summary>
        /// Keeps wait samples with their offer counts; Recalculate removes old ones and computes
        /// integer averages, and EstimateWait uses only those averages, so new samples have no
        /// effect until the next Recalculate.
        /// </summary>
        internal sealed class EwtTracker
        {
            private string calculatorName;
            private List<EwtSample> history = new List<EwtSample>();
            private int durationSec; // In seconds
            private int length;  // in entry count
            private int defaultTreatmentDuration; // default treatment duration in sec

            public EwtTracker()
            {
            }

            internal void Configure(string calculatorName, int duration, int length, int defaultTreatmentDuration)
            {
                this.calculatorName = calculatorName;
                this.HistoryDuration = duration;
                this.HistoryLength = length;
                this.DefaultServiceTime = defaultTreatmentDuration;
            }

            internal void AddSample(int duration, int callCountsInQueue)
            {
                // Samples are appended in UTC time order, which Evaluate relies on when it treats
                // index 0 as the oldest.
                this.history.Add(new EwtSample(duration, callCountsInQueue));
            }

            internal void Recalculate()
            {
                // Old samples are removed before averaging, so they do not count.
                this.Evaluate();
                this.totalWait = 0;
                this.totalCount = 0;
                this.averageCount = 0;
                this.averageWait = 0;

                for (int i = 0; i < this.history.Count; i++)
                {
                    this.totalWait += this.history[i].Duration;
                    this.totalCount += this.history[i].CallsInQueue;
                }

                // Integer averages truncate: waits 10, 15 and 20 give 15, and counts 1, 1 and 2
                // give 1; with no history, the wait falls back to the default service time.
                if (this.history.Count > 0)
                {
                    this.averageCount = this.totalCount / this.history.Count;
                    this.averageWait = this.totalWait / this.history.Count;
                }
                else
                    this.averageWait = this.defaultTreatmentDuration;

                // A floor of 1 keeps the estimate from being 0 just because the samples were taken
                // with no offers.
                if (this.averageCount == 0)
                {
                    this.averageCount = 1;
                }
            }

            internal int EstimateWait(int callCountInActualLoop)
            {
                // Zero or negative offers return int.MaxValue, which CalculateEwt reads as "no
                // estimate"; otherwise average wait 60, average count 3 and 2 offers give 90.
                if (callCountInActualLoop <= 0)
                    return int.MaxValue;
                else
                    return this.averageWait * this.averageCount / callCountInActualLoop;
            }

            private void Evaluate()
            {
                DateTime now = DateTime.UtcNow;
                // Removes the oldest sample only while there are more than length samples and that
                // sample is older than durationSec: with length 10, 60 s and 15 samples of which 3
                // are old, 12 remain.
                while (this.history.Count > this.length && this.history[0].Time.AddSeconds(this.durationSec) < now)
                    this.history.RemoveAt(0);
            }

            [XmlIgnore]
            internal int DefaultServiceTime
            {
                get { return this.defaultTreatmentDuration; }
                set
                {
                    // Zero or negative becomes 1, so the fallback wait stays positive.
                    if (value <= 0)
                        this.defaultTreatmentDuration = 1;
                    else
                        this.defaultTreatmentDuration = value;
                }
            }

            [XmlIgnore]
            internal int HistoryLength
            {
                get { return this.length; }
                set
                {
                    // Negative becomes 0, which removes the count limit, leaving age alone to
                    // decide pruning.
                    if (value > 0)
                        this.length = value;
                    else
                        this.length = 0;
                }
            }

            [XmlIgnore]
            internal int HistoryDuration
            {
                get { return this.durationSec; }
                set
                {
                    // Samples are always kept for at least 60 s.
                    if (value > 60)
                        this.durationSec = value;
                    else
                        this.durationSec = 60;
                }
            }

            internal List<EwtSample> History
            {
                get { return this.history; }
                set { this.history = value; }
            }

            /// <summary>
            /// Written only by Recalculate; before the first call averageWait is 0, so EstimateWait
            /// returns 0 and CalculateEwt returns the minimum.
            /// </summary>
            internal int totalWait;
            internal int totalCount;
            internal int averageCount;
            internal int averageWait;

            internal sealed class EwtSample
            {
                internal EwtSample(){}

                /// <summary>
                /// Stamped in UTC, the same clock Evaluate compares against.
                /// </summary>
                internal EwtSample(int duration, int callCount) : this(DateTime.UtcNow, duration, callCount) 
                { }

                internal EwtSample(DateTime dt, int duration, int callCount)
                {
                    this.time = dt;
                    this.duration = duration;
                    this.callCount = callCount;
                }

                internal DateTime Time
                {
                    get { return this.time; }
                    set { this.time = value; }
                }

                internal int Duration
                {
                    get { return this.duration; }
                    set { this.duration = value; }
                }

                internal int CallsInQueue
                {
                    get { return callCount; }
                    set { callCount = value; }
                }

                private DateTime time; 
                private int duration;
                private int callCount;
            }
        }

        #endregion
    }
}
