using A;
using ZalriRex.Dispatcher;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ZalriRex.ACD
{
    /// <summary>
    /// A contact waiting in a queue. Sorting with CompareTo puts the highest profit first.
    /// </summary>
    public class DistributableItem : IComparable<DistributableItem>
    {
        private int m_failedDistributions;
        private float m_value;
        private float m_profit;
        private float m_waitDuration;
        private Evaluator m_evaluator;
        private DateTime m_queueInsertTime;
        private string m_location;
        private string m_lockId;
        private bool m_callBackScriptStarted;
        private DateTime m_callBackStartTime;
        private string m_id;
        private DistributeResult m_distributeResult;
        private Queue m_queue;
        internal int m_position;
        private DateTime m_waitingSyncTime;
        private int m_reportedPosition;
        private int m_estimatedWaitTime;
        private int m_bestPosition;
        private int m_bestEstimatedWaitTime;
        private List<SkillItem> m_skillItems;
        private ACD.DispatcherLink m_link;
        private ACD m_acd;
        private Dictionary<string, string> m_data;
        private MediaType m_media;
        private string m_profile;
        private int m_maxPreferredAgentOverflow;
        private int m_overflowStep;
        private Agent m_distributedTo;
        private DateTime m_lastChangeTime = DateTime.Now;
        private int m_maxWaitOverflow = -1;
        private int m_maxEWTOverflow = -1;
        private int m_preferredAgentQueueTime = -1;

        internal DistributableItem()
        {
        }

        /// <summary>
        /// No evaluator is given here, so the queue's own evaluator is used.
        /// </summary>
        internal DistributableItem(ACD acd, ACD.DispatcherLink link, string id, MediaType media, Queue queue, float value, DateTime queueInsertTime, string location, List<SkillItem> skillItems, Dictionary<string, string> data, string lockId, int maxWaitOverflow, int maxEWTOverflow, string preferredAgent, int preferredAgentQueueTime, int maxPreferredAgentOverflow)
            : this(acd, link, id, media, queue, value, queueInsertTime, location, skillItems, data, null, lockId, maxWaitOverflow, maxEWTOverflow, preferredAgent, preferredAgentQueueTime, maxPreferredAgentOverflow)
        {
        }

        internal DistributableItem(ACD acd, ACD.DispatcherLink link, string id, MediaType media, Queue queue, float value, DateTime queueInsertTime, string location, List<SkillItem> skillItems, Dictionary<string, string> data, Evaluator evaluator, string lockId, int maxWaitOverflow, int maxEWTOverflow, string preferredAgent, int preferredAgentQueueTime, int maxPreferredAgentOverflow)
        {
            m_acd = acd;
            m_data = data;
            m_failedDistributions = 0;
            m_link = link;
            m_position = -1;
            m_id = id;
            m_lockId = lockId;
            m_media = media;
            m_value = value;
            m_queueInsertTime = queueInsertTime;
            m_location = location;
            m_maxWaitOverflow = maxWaitOverflow;
            m_maxEWTOverflow = maxEWTOverflow;
            m_profile = preferredAgent;
            m_preferredAgentQueueTime = preferredAgentQueueTime;
            m_maxPreferredAgentOverflow = maxPreferredAgentOverflow;
            m_queue = queue;
            m_skillItems = skillItems;
            this.m_evaluator = evaluator == null ? this.m_queue.Evaluator : evaluator;
            // Construction registers the contact in its queue, so callers must not add it again.
            this.m_queue.Contacts.Add(this);

            // The counters move only when the AppDomain flag is a bool set to true; a missing or
            // non-bool value skips them. A failure on the per-ACD counter is ignored without
            // logging.
            if ((AppDomain.CurrentDomain.GetData(IB.A(212)) as bool?).GetValueOrDefault())
            {
                try
                {
                    m_queue.ContactsWaiting.Increment();
                }
                catch (Exception ex)
                {
                    ACD.Monitoring.Log(ex, IB.A(251));
                }
                try
                {
                    m_acd.ContactsWaiting.Increment();
                }
                catch
                {
                }
            }
        }

        internal int MaxPreferredAgentOverflow
        {
            get { return this.m_maxPreferredAgentOverflow; }
            set { this.m_maxPreferredAgentOverflow = value; }
        }

        internal int OverflowStep
        {
            get { return this.m_overflowStep; }
            set { this.m_overflowStep = value; }
        }

        public string PreferredAgent
        {
            get
            {
                return this.m_profile;
            }
        }

        public int PreferredAgentQueueTime
        {
            get
            {
                return this.m_preferredAgentQueueTime;
            }
        }

        public string SkillsDescription
        {
            get
            {
                List<string> svString = new List<string>();
                foreach (SkillItem skill in m_skillItems)
                    svString.Add(
                        string.Format("({0},{1},{2})", skill.SkillId, skill.Weight, skill.Name));
                return string.Join(", ", svString.ToArray());
            }
        }

        internal DateTime WaitingSyncTime
        {
            get { return m_waitingSyncTime; }
            set { m_waitingSyncTime = value; }
        }

        [XmlIgnore]
        public float Profit
        {
            get { return m_profit; }
            internal set { m_profit = value; }
        }

        public DateTime QueueInsertTime
        {
            get { return m_queueInsertTime; }
            internal set { m_queueInsertTime = value; }
        }

        public float WaitDuration
        {
            get { return m_waitDuration; }
            internal set { m_waitDuration = value; }
        }

        public string Location
        {
            get { return m_location; }
            internal set { m_location = value; }
        }

        public MediaType Media
        {
            get { return m_media; }
            internal set { m_media = value; }
        }

        public int MaxWaitOverflow
        {
            get { return this.m_maxWaitOverflow; }
        }

        public int MaxEWTOverflow
        {
            get { return this.m_maxEWTOverflow; }
        }

        internal int EstimatedWaitTime
        {
            get { return m_estimatedWaitTime; }
        }

        public string LockId
        {
            get { return m_lockId; }
            internal set { m_lockId = value; }
        }

        [XmlIgnore]
        internal bool CallBackScriptStarted
        {
            get
            {
                return this.m_callBackScriptStarted;
            }
            set
            {
                this.m_callBackScriptStarted = value;
                if (m_callBackScriptStarted)
                {
                    m_callBackStartTime = DateTime.Now;
                    // The recorded time is the number of seconds since the last position change,
                    // which is the last point where WaitingSyncTime was set.
                    m_queue.AddCallBackTime((int)m_callBackStartTime.Subtract(m_waitingSyncTime).TotalSeconds);
                }
            }
        }

        [XmlIgnore]
        internal bool WaitingForCallback
        {
            // A contact is treated as waiting for a callback when any skill's Weight differs from
            // its QueueWeight.
            get
            {
                foreach (SkillItem skill in SkillItems)
                {
                    if (skill.Weight != skill.QueueWeight)
                        return true;
                }
                return false;
            }
        }

        public string Id
        {
            get { return m_id; }
            internal set { m_id = value; }
        }

        [XmlIgnore]
        public Queue Queue
        {
            get { return m_queue; }
        }

        internal DistributeResult DistributeResult
        {
            get { return m_distributeResult; }
            set
            {
                m_distributeResult = value;
                // Entering Distributing clears the callback flag, so the timeout only measures a
                // callback started after that.
                if (m_distributeResult == DistributeResult.Distributing)
                {
                    m_callBackScriptStarted = false;
                }
            }
        }

        internal List<SkillItem> SkillItems
        {
            get { return m_skillItems; }
            set { m_skillItems = value; }
        }

        /// <summary>
        /// Unlike the constructor, this points the contact at a queue without adding it to that
        /// queue's Contacts. The waiting counters are incremented again.
        /// </summary>
        internal void Insert(Queue queue, Evaluator evaluator)
        {
            this.m_queue = queue;
            this.m_evaluator = evaluator == null ? this.m_queue.Evaluator : evaluator;

            if ((AppDomain.CurrentDomain.GetData(IB.A(212)) as bool?).GetValueOrDefault())
            {
                try
                {
                    m_queue.ContactsWaiting.Increment();
                }
                catch (Exception ex)
                {
                    ACD.Monitoring.Log(ex, IB.A(251));
                }
                try
                {
                    m_acd.ContactsWaiting.Increment();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// A distribution fails once a started callback has run more than 120 seconds. The flag is
        /// then cleared, so each callback can fail only once. The return value is the running total
        /// of failures.
        /// </summary>
        internal int CheckDistributionTimeout(DateTime now)
        {
            if (this.m_distributeResult == DistributeResult.Distributing)
            {
                if (this.m_callBackScriptStarted)
                {
                    if (now.Subtract(this.m_callBackStartTime).TotalSeconds > 120)
                    {
                        ACD.Monitoring.Log(string.Format("** distributing time expired for {0} - failing distribution",
                                                     this.Id),
                                       IB.A(251));
                        this.m_failedDistributions += 1;
                        this.m_callBackScriptStarted = false;
                    }
                }
            }
            return this.m_failedDistributions;
        }

        /// <summary>
        /// The knockout is sent before the contact leaves the queue. The queue is returned only
        /// when it is temporary and now empty, so the caller can discard it; otherwise the result
        /// is null.
        /// </summary>
        internal Queue Remove()
        {
            try
            {
                ACD.Monitoring.Log(string.Format(IB.A(301), m_id, m_reportedPosition, m_estimatedWaitTime, m_bestPosition, m_bestEstimatedWaitTime), IB.A(251));
                m_link.SendQueuingKnockout(m_id, this.m_queue.Id, m_reportedPosition, m_estimatedWaitTime, m_bestPosition, m_bestEstimatedWaitTime);
            }
            catch
            {
            }

            this.m_queue.Contacts.Remove(this);

            if ((AppDomain.CurrentDomain.GetData(IB.A(212)) as bool?).GetValueOrDefault())
            {
                try
                {
                    m_queue.ContactsWaiting.Decrement();
                }
                catch (Exception ex)
                {
                    ACD.Monitoring.Log(ex, IB.A(251));
                }
                try
                {
                    m_acd.ContactsWaiting.Decrement();
                }
                catch
                {
                }
            }

            if (this.m_queue.IsTemporary)
            {
                if (this.m_queue.Contacts.Count == 0)
                {
                    return this.m_queue;
                }
            }

            return null;
        }

        /// <summary>
        /// Wait time is measured in seconds from queue insertion. Without an evaluator, profit is
        /// just the raw value.
        /// </summary>
        internal float Evaluate(DateTime now)
        {
            this.m_waitDuration = (float)now.Subtract(this.m_queueInsertTime).TotalSeconds;
            if (this.m_evaluator != null)
            {
                this.m_profit = this.m_evaluator(this.m_value, this.m_waitDuration);
            }
            else
            {
                this.m_profit = this.m_value;
            }
            return this.m_profit;
        }

        /// <summary>
        /// Any agent below a required level (a level above 0) gets -1. The score is 0 for an
        /// unknown mode or on any exception.
        /// </summary>
        internal float Suitability(Agent agent, SuitabilityMode mode)
        {
            try
            {
                float totalScore = 0f;
                float agentSkillWeight;
                if (mode == SuitabilityMode.Standard)
                {
                    if (m_skillItems.Count > 0)
                    {
                        int numSkill = 0;
                        while (numSkill < m_skillItems.Count)
                        {
                            agentSkillWeight = agent.ValueOfSkill(m_skillItems[numSkill].SkillId);
                            float skillLevel = m_skillItems[numSkill].Level;
                            if (skillLevel > 0f && skillLevel > agentSkillWeight)
                                return -1f;
                            if (agentSkillWeight >= 0f)
                                totalScore += 100f / (101f - skillLevel) * (100f - agentSkillWeight);
                            numSkill++;
                        }
                        return totalScore / m_skillItems.Count;
                    }
                    return 1f;
                }
                if (mode == SuitabilityMode.Weighted)
                {
                    float skillSum = 0f;
                    float queueSkillWeight;
                    for (int numSkill = 0; numSkill < m_skillItems.Count; numSkill++)
                    {
                        agentSkillWeight = agent.ValueOfSkill(m_skillItems[numSkill].SkillId);
                        queueSkillWeight = m_skillItems[numSkill].Level;
                        if (queueSkillWeight > 0f && queueSkillWeight > agentSkillWeight)
                            return -1f;
                        // Example: levels 2 and 3 with agent weights 5 and 4 give
                        // (4*5+9*4)/(2+3)=11.2. A total level of 0 scores 1.
                        totalScore += queueSkillWeight * queueSkillWeight * agentSkillWeight;
                        skillSum += queueSkillWeight;
                    }
                    if (skillSum > 0f)
                        return totalScore / skillSum;
                    else
                        return 1f;
                }
                return 0f;
            }
            catch
            {
                return 0f;
            }
        }

        /// <summary>
        /// Nothing happens unless the position changes. The first report, made while the position
        /// is still -1, sends a start and seeds the best values. Later reports send an update only
        /// when updates are enabled, and the best values can only decrease.
        /// </summary>
        internal void UpdatePosition(int position, DateTime now)
        {
            if (!m_position.Equals(position))
            {
                m_lastChangeTime = now;
                int previousPosition = m_position;
                m_position = position;
                m_waitingSyncTime = m_lastChangeTime;
                m_reportedPosition = m_position;
                m_estimatedWaitTime = m_queue.GetEstimatedWaitTime(position);
                if (previousPosition == -1)
                {
                    m_bestEstimatedWaitTime = m_estimatedWaitTime;
                    m_bestPosition = m_reportedPosition;
                    try
                    {
                        ACD.Monitoring.Log(string.Format(IB.A(378), m_id, m_queue.Id, m_reportedPosition, m_estimatedWaitTime), IB.A(251));
                        m_link.SendQueuingStart(m_id, m_queue.Id, m_reportedPosition, m_estimatedWaitTime);
                    }
                    catch
                    {
                    }
                }
                else
                {
                    if (m_estimatedWaitTime <= m_bestEstimatedWaitTime)
                    {
                        m_bestEstimatedWaitTime = m_estimatedWaitTime;
                    }
                    if (m_reportedPosition <= m_bestPosition)
                    {
                        m_bestPosition = m_reportedPosition;
                    }
                    if (m_acd.QueuingUpdatesEnabled)
                    {
                        try
                        {
                            m_link.SendQueuingUpdate(m_id, m_queue.Id, m_reportedPosition, m_estimatedWaitTime, m_bestPosition, m_bestEstimatedWaitTime);
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        internal virtual bool SendDispatcherEvent(string eventZone, string eventValue)
        {
            string type = null;
            DispatcherItemTypes typeEnum = 0;
            if (m_data != null)
            {
                if (m_data.ContainsKey("DispatcherItemType"))
                {
                    type = m_data["DispatcherItemType"];
                }
                if (!String.IsNullOrEmpty(type))
                {
                    // With a type present but no DispatcherType entry, Enum.Parse receives null
                    // and throws.
                    typeEnum = (DispatcherItemTypes)Enum.Parse(typeof(DispatcherItemTypes), m_data.ContainsKey("DispatcherType") ? m_data["DispatcherType"] : null);
                }
            }
            if (String.IsNullOrEmpty(type))
            {
                type = "ZONE_EVENT";
                typeEnum = DispatcherItemTypes.ZONE_EVENT;
            }
            // If no enum value was resolved, nothing is sent and the method still reports success.
            if (typeEnum != 0)
            {
                return this.m_link.SendCommand(typeEnum,
                                              type,
                                              m_id,
                                              eventZone,
                                              eventValue);
            }
            else
                return true;
        }

        internal bool DisableDestinationStatusLog
        {
            get
            {
                String bDisableDestinationStatus = null;
                // This assumes m_data is not null.
                if (this.m_data.ContainsKey("bDisableDestinationStatus"))
                    bDisableDestinationStatus = this.m_data["bDisableDestinationStatus"];

                bool bDisable = false;
                if (!String.IsNullOrEmpty(bDisableDestinationStatus))
                    bDisable = Boolean.Parse(bDisableDestinationStatus);
                // Logging is disabled when no DispatcherItemType is given or when the flag parses
                // as true. Boolean.Parse throws on anything other than true or false.
                return (String.IsNullOrEmpty(this.m_data.ContainsKey("DispatcherItemType") ? this.m_data["DispatcherItemType"] : null) | bDisable);
            }
        }

        /// <summary>
        /// Order: higher profit first, then earlier insertion, then descending id. The final
        /// negation reverses all three comparisons.
        /// </summary>
        public int CompareTo(DistributableItem other)
        {
            int result = this.m_profit.CompareTo(other.m_profit);
            if (result == 0)
                result = -this.m_queueInsertTime.CompareTo(other.m_queueInsertTime);
            if (result == 0)
                result = this.m_id.CompareTo(other.m_id);
            return -result;
        }

        internal Agent DistributedTo
        {
            get { return m_distributedTo; }
            set { m_distributedTo = value; }
        }
    }
}
