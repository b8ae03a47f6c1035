/*
 * Keeps per-item production counters that restart each clock hour, derives service-level and
 * utilisation ratios from them, and decides whether a supervising agent may view a given source.
 * StoreProductionData takes raw counter strings and updates a shared per-item cache. On an hour
 * change it copies the current values into a reference set. BuildProductionData then turns
 * "current minus reference" into an int array, and ComputeProductionRatios fills the derived
 * slots. GetProductionData returns the same view without new input. SupCheckFilter splits a
 * "Type_Id" source id, memoises the yes/no answer per agent state, and asks the admin layer for
 * supervisor read rights.
 */
using System;
using System.Collections.Generic;
using ZalriRex.Admin;
using Belnolia.Applications;
using ZalriRex.ApplicationServer.Diagnostics;
using System.Diagnostics;

namespace Belnolia.Applications
{
    internal class SupervisionLoopItem
    {
        internal string SourceId;
        internal string DataKey;
        internal string[] Data;
    }
    internal class SupervisionInfo
    {
        public string Id;
        public string[] Parameters;
        /// <summary>
        /// Sorted by key under the default string comparer of SortedList.
        /// </summary>
        public SortedList<string, string[]> Data = new SortedList<string, string[]>();
        
        public SupervisionInfo(string id)
        {
            Id = id;
        }

        /// <summary>
        /// Per-item counter state. LastValues holds the latest raw counter per index, and
        /// LastReferenceValues holds the values seen at the start of the current hour.
        /// </summary>
        internal class ProductionCacheData
        {
            /// <summary>
            /// -1 never equals DateTime.Hour (0 to 23), so the first call for an item always counts
            /// as an hour change and sets up the reference values.
            /// </summary>
            public int LastRefTime = -1;
            public Dictionary<int, int> LastReferenceValues = new Dictionary<int, int>();
            public Dictionary<int, int> LastValues = new Dictionary<int, int>();
        }

        /// <summary>
        /// Shared by every SupervisionInfo instance and by the static GetProductionData, keyed by
        /// item id. Nothing in this class removes entries, so the list grows with each distinct
        /// item id.
        /// </summary>
        static SortedList<string, ProductionCacheData> PeriodProductionData = new SortedList<string, ProductionCacheData>();

        /// <summary>
        /// Fills derived slots of the counter array in place, so the caller's array must be at
        /// least 53 long. Each block guards its own divisor, and a zero divisor yields 0 instead of
        /// throwing DivideByZeroException.
        /// </summary>
        static void ComputeProductionRatios(ref int[] data)
        {
            // Pairwise sums go first because the ratio blocks below read slots 25 to 32.
            data[25] = data[11] + data[15];
            data[28] = data[14] + data[18];
            data[27] = data[13] + data[17];
            data[26] = data[12] + data[16]; 

            // Three-term sums extend the pairs above; for example, slot 29 equals slot 25 plus
            // slot 19.
            data[29] = data[11] + data[15] + data[19];
            data[32] = data[14] + data[18] + data[22];
            data[31] = data[13] + data[17] + data[21];
            data[30] = data[12] + data[16] + data[20]; 

            //outbound service level
            if (data[4] == 0)
            {
                data[33] = 0;
                data[34] = 0;
            }
            else
            {
                // The multiply is done in long to avoid int overflow, and the result is a
                // percentage scaled by 1000. Example: data[28]=45, data[4]=60 gives 45*100000/60 =
                // 75000, i.e. 75.000%.
                data[33] = (int)(data[28] * 100000L / data[4]); //outbound service lvl
                data[34] = (int)(data[32] * 100000L / data[4]); //outbound service done lvl
            }

            // inbound service level offered = direct answered + redirection done+ hangup while waiting in queue
            if (data[51] == 0)
            {
                data[52] = 0;
            }
            else
            {
                data[52] = (int)(data[25] * 100000L / data[51]); //inbound service lvl offered
            }

            //inbound service level = direct answered
            if (data[0] == 0)
            {
                data[35] = 0;
                data[36] = 0;
            }
            else
            {
                data[35] = (int)(data[26] * 100000L / data[0]); //inbound service lvl
                data[36] = (int)(data[30] * 100000L / data[0]); //inbound service lvl done
            }

            // site inbound service level
            if (data[2] == 0)
            {
                data[37] = 0;
                data[38] = 0;
            }
            else
            {
                data[37] = (int)(data[27] * 100000L / data[2]); //site inbound lvl
                data[38] = (int)(data[31] * 100000L / data[2]); //site inbound lvl done
            }

            //inbound agent utilisation ( received / (received + dialed) )
            if (data[5] == 0)
            {
                data[43] = 0;
                data[46] = 0;
                data[41] = 0;
            }
            else
            {
                // Ratios here are scaled by 10,000,000 and rounded by Convert.ToInt32 to the
                // nearest value, ties to even. Example: data[0]=30, data[5]=40 gives 0.75*1e7 =
                // 7500000. A numerator more than about 214 times the denominator makes
                // Convert.ToInt32 throw OverflowException.
                data[43] = Convert.ToInt32(data[0] / (double)data[5] * 10000000); //inb (inb+out) (ALL)
                data[46] = Convert.ToInt32(data[2] / (double)data[5] * 10000000); //site inb (inb+out) (ALL)
                data[41] = Convert.ToInt32(data[4] / (double)data[5] * 10000000); //site out (inb+out) (ALL)
            }

            //outbound agent utilisation ( dialed / (received + dialed) )
            double total = (double)data[6] + (double)data[5];
            // The sum is taken in double, so two large int counters cannot overflow before the
            // comparison.
            if (total == 0)
            {
                data[39] = 0;
                data[40] = 0;
                data[42] = 0;
                data[45] = 0;
            }
            else
            {
                data[39] = Convert.ToInt32(data[5] / total * 10000000); //inb (inb+out) (P1)
                data[40] = Convert.ToInt32(data[4] / total * 10000000); //out (inb+out) (P1)
                data[42] = Convert.ToInt32(data[0] / total * 10000000); //InbStd (inb+out) (P1)
                data[45] = Convert.ToInt32(data[2] / total * 10000000); //InbSite (inb+out) (P1)
            }

            //inbound agent utilisationdashboard ( received / dialed )
            if (data[4] == 0)
            {
                data[44] = 0;
                data[47] = 0;
            }
            else
            {
                data[44] = Convert.ToInt32(data[0] / (double)data[4] * 10000000); //inb (out) (ALL)
                data[47] = Convert.ToInt32(data[2] / (double)data[4] * 10000000); //site inb (out) (ALL)
            }


            if (data[0] == 0)
            {
                data[48] = 0;
            }
            else
            {
                //Inb Direct Agent Wrap Up
                data[48] = Convert.ToInt32(data[1] / (double)data[0] * 10000000);
            }

            if (data[2] == 0)
            {
                data[49] = 0;
            }
            else
            {
                //Inb Site Agent Wrap Up
                data[49] = Convert.ToInt32(data[3] / (double)data[2] * 10000000);
            }    
        }        

        /// <summary>
        /// Builds the output row from the cache. The array length is the number of SupProduction
        /// names, and each name's enum value is used as its index, so every value must lie inside
        /// that range. Slot 50 carries the reset flag.
        /// </summary>
        static string[] BuildProductionData(ProductionCacheData cacheData, bool reset)
        {
            int[] values = new int[Enum.GetNames(typeof(SupProduction)).Length];
            foreach (string supProduction in Enum.GetNames(typeof(SupProduction)))
            {
                int index = (int)Enum.Parse(typeof(SupProduction), supProduction);
                // "cal_" slots are zeroed here and computed afterwards by ComputeProductionRatios
                // from the counter slots.
                if (supProduction.StartsWith("cal_"))
                {
                    values[index] = 0;
                }
                else if (supProduction.StartsWith("sys_"))
                {
                    //ignore and leave as 0
                }
                else if (cacheData.LastValues.ContainsKey(index) && cacheData.LastReferenceValues.ContainsKey(index))
                {
                    // A delta since the hour's reference. Example: LastValues[3]=120 and
                    // LastReferenceValues[3]=100 give 20.
                    values[index] = cacheData.LastValues[index] - cacheData.LastReferenceValues[index];
                }
                else if (cacheData.LastValues.ContainsKey(index))
                {
                    values[index] = cacheData.LastValues[index];
                }
                else if (cacheData.LastReferenceValues.ContainsKey(index))
                {
                    // A reference value without a current value yields a negative delta.
                    values[index] = -cacheData.LastReferenceValues[index];
                }
                else
                {
                    values[index] = 0;
                }
            }
            ComputeProductionRatios(ref values);
            // Written after ComputeProductionRatios, so the flag is not overwritten by it. A value
            // of 1 tells the reader that this row starts a new hour.
            values[50] = reset ? 1 : 0;
            string[] stringValues = new string[values.Length];
            for (int nn = 0; nn < values.Length; nn++)
            {
                stringValues[nn] = values[nn].ToString();
            }
            return stringValues;
        }

        /// <summary>
        /// Records one raw counter row for an item and returns the recomputed row. changed is true
        /// when the item is new, when the hour has rolled over, or when any counter differs from
        /// its cached value. rawData must have an entry at every counter index and at index 50.
        /// </summary>
        public string[] StoreProductionData(string itemId, string[] rawData, out bool changed)
        {
            ProductionCacheData cacheData;
            bool reset = false;
            changed = false;

            // The global lock covers only lookup and insert. The per-item lock below then
            // serialises updates to one item without blocking the others.
            lock (PeriodProductionData)
            {
                if (!PeriodProductionData.TryGetValue(itemId, out cacheData))
                {
                    cacheData = new ProductionCacheData();
                    PeriodProductionData.Add(itemId, cacheData);
                    changed = true;
                }
            }
            lock (cacheData)
            {
                DateTime now = DateTime.Now;
                int nowHour = now.Hour;
                // Only the hour is compared. On a new hour the latest values become the reference,
                // so each delta restarts at 0 for that hour.
                if (nowHour != cacheData.LastRefTime)
                {
                    reset = true;
                    changed = true;
                    cacheData.LastRefTime = nowHour;
                    foreach (KeyValuePair<int, int> kp in cacheData.LastValues)
                    {
                        cacheData.LastReferenceValues[kp.Key] = kp.Value;
                    }
                }
                string[] supProductions = Enum.GetNames(typeof(SupProduction));
                foreach (string supProduction in supProductions)
                {
                    int index = (int)Enum.Parse(typeof(SupProduction), supProduction);
                    if (supProduction.StartsWith("cal_"))
                    {
                        //ignore cals
                    }
                    else if (supProduction.StartsWith("sys_"))
                    {
                        //ignore and leave as 0
                    }
                    else
                    {
                        int current;
                        // If the text does not parse, TryParse leaves current as 0, so that
                        // counter is stored as 0.
                        int.TryParse(rawData[index], out current);
                        if (!cacheData.LastValues.ContainsKey(index) || current != cacheData.LastValues[index])
                        {
                            cacheData.LastValues[index] = current;
                            changed = true;
                        }
                    }
                }
                // A nonzero value in rawData[50] zeroes the references for indices 0 to 24. This
                // runs after the hour roll, so it wins over the values that were just copied, and
                // the deltas then equal the raw values. Reusing nowHour here has no effect on the
                // earlier hour check.
                if (int.TryParse(rawData[50], out nowHour) && nowHour != 0)
                {
                    //init reference vals if requested
                    for (int nn = 0; nn < 25; nn++)
                    {
                        cacheData.LastReferenceValues[nn] = 0;
                    }
                }
                return BuildProductionData(cacheData, reset);
            }
        }

        /// <summary>
        /// Gives the same locking and hour roll as StoreProductionData without taking new counters.
        /// Between stores it returns the current deltas, and on a new hour it moves the reference
        /// so the deltas read 0.
        /// </summary>
        public static string[] GetProductionData(string itemId, out bool changed)
        {
            ProductionCacheData cacheData;
            bool reset = false;
            changed = false;

            lock (PeriodProductionData)
            {
                if (!PeriodProductionData.TryGetValue(itemId, out cacheData))
                {
                    cacheData = new ProductionCacheData();
                    PeriodProductionData.Add(itemId, cacheData);
                    changed = true;
                }
            }
            lock (cacheData)
            {
                int nowHour = DateTime.Now.Hour;
                if (nowHour != cacheData.LastRefTime)
                {
                    reset = true;
                    changed = true;
                    cacheData.LastRefTime = nowHour;
                    foreach (KeyValuePair<int, int> kp in cacheData.LastValues)
                    {
                        cacheData.LastReferenceValues[kp.Key] = kp.Value;
                    }
                }
                return BuildProductionData(cacheData, reset);
            }
        }
    }

    internal class SupCheckFilter
    {
        public SupCheckFilter()
        {
        }

        /// <summary>
        /// Both shorter overloads pass null for the missing arguments. A null information is cached
        /// under the "*" suffix.
        /// </summary>
        public static bool IsAllowed(AdminAccess adminAccess, ClientApp.AgentStateMachine state, string sourceId)
        {
            return IsAllowed(adminAccess, state, sourceId, null, null);
        }

        public static bool IsAllowed(AdminAccess adminAccess, ClientApp.AgentStateMachine state, string sourceId, string information)
        {
            return IsAllowed(adminAccess, state, sourceId, information, null);
        }

        /// <summary>
        /// Decides whether the agent in state may view sourceId. When trace is non-null, the call
        /// logs its steps, skips the cached answer and stores nothing, so each traced call is
        /// recomputed.
        /// </summary>
        public static bool IsAllowed(AdminAccess adminAccess, ClientApp.AgentStateMachine state, string sourceId, string information, IMonitoring trace)
        {
            int typeDelimiter = sourceId.IndexOf('_');
            // A source id without '_' has no type prefix and is always allowed.
            if (typeDelimiter < 0)
            {
                return true;
            }

            RestrictionTargetType targetType = RestrictionTargetType.Any;
            string targetId = null;
            RestrictionInformationLevel informationLevel = RestrictionInformationLevel.Off;

            // Cache key example: "Queue_Q1" with null information becomes "Queue_Q1*", and with
            // "@@Remarks" it becomes "Queue_Q1@@Remarks".
            string allowedViewsId = sourceId + (information ?? "*");

            // Locking the per-agent cache also serialises the rights lookup for that agent, so
            // concurrent callers cannot both miss and then both add.
            lock (state.AllowedViews)
            {
                if (state.AllowedViews.ContainsKey(allowedViewsId))
                {
                    if (trace != null)
                        trace.Log("Cache entry found for " + allowedViewsId + ", would return " + state.AllowedViews[allowedViewsId].ToString(), "AllowedView", MonitoringLevel.Debug);
                    else
                        return state.AllowedViews[allowedViewsId];
                }
                try
                {
                    string targetTypeString = sourceId.Substring(0, typeDelimiter);
                    // Only the first '_' splits the id. "Supervisors_abc" is treated as Agent with
                    // id "abc", and "Agent_a_b" gives id "a_b". The type parse ignores case.
                    if (sourceId.Substring(0, typeDelimiter).Equals("Supervisors")) targetTypeString = "Agent";
                    targetType = (RestrictionTargetType)Enum.Parse(typeof(RestrictionTargetType), targetTypeString, true);
                    targetId = sourceId.Substring(typeDelimiter + 1);
                    if (!string.IsNullOrEmpty(information))
                    {
                        // "@@Remarks" and "@@Message" both map to Remark. For any other "@@" text,
                        // the part after "@@" is parsed as an enum name.
                        if (information.StartsWith("@@"))
                        {
                            if (information.Equals("@@Remarks") || information.Equals("@@Message"))
                            {
                                informationLevel = RestrictionInformationLevel.Remark;
                            }
                            else
                            {
                                informationLevel = (RestrictionInformationLevel)Enum.Parse(typeof(RestrictionInformationLevel), information.Substring(2), true);
                            }
                        }
                        else
                        {
                            informationLevel = (RestrictionInformationLevel)Enum.Parse(typeof(RestrictionInformationLevel), information, true);
                        }
                    }
                    if (trace != null)
                    {
                        trace.Log("TargetType:" + targetType.ToString() + " TargetId:" + targetId + " InfoLevel:" + informationLevel.ToString(), "AllowedView", MonitoringLevel.Debug);
                    }
                }
                catch (Exception ex)
                {
                    if (trace != null)
                    {
                        trace.Log(ex.Message, "AllowedView", MonitoringLevel.Debug);
                    }
                }
                bool isAllowed = IsAllowed(adminAccess, state.AgentID, targetType, targetId);
                if (trace != null)
                {
                    trace.Log("Returning " + isAllowed.ToString(), "AllowedView", MonitoringLevel.Debug);
                }
                else
                {
                    try
                    {
                        // The empty catch swallows the exception Add throws when the key already
                        // exists.
                        state.AllowedViews.Add(allowedViewsId, isAllowed);
                    }
                    catch { }
                }
                return isAllowed;

            }
        }

        /// <summary>
        /// Resolves the target object and applies the supervisor rules. A missing target is traced
        /// and denied.
        /// </summary>
        static bool IsAllowed(AdminAccess adminAccess, string userId, RestrictionTargetType targetType, string targetId)
        {
            AdminObject targetObject = adminAccess.GetObject(targetType, targetId);

            // An agent with administration level above 999 can be viewed only by a caller who is
            // also above 999. Example: target 1000 and caller 500 gives false, while target 1000
            // and caller 1200 falls through to the rights check.
            if (targetObject is Agent && (targetObject as Agent).AdministrationLevel > 999 && adminAccess.GetAgent(userId).AdministrationLevel <= 999) return false; //not allowed to supervise other supervisors

            if (targetObject != null)
            {
                // Only a result equal to true grants access.
                return adminAccess.HasSupervisorReadRight(userId, targetObject) == true;
            }
            else
            {
                Trace.WriteLine(string.Format("Could not get object with id {0} and type {1}", targetId, targetType), "Supervision");
            }
            return false;
        }

        /// <summary>
        /// Walks the view restrictions in order. The first matching rule that decides ends the
        /// walk. A null or empty list allows everything. When informationLevel is Off, a matching
        /// rule with level All decides unless an earlier matching Allowed rule has set
        /// calculateOverride. When a specific level is asked for, a matching rule whose flags
        /// contain every requested bit decides.
        /// </summary>
        static bool IsAllowed(AdminAccess adminAccess, ViewRestriction[] restrictions, RestrictionTargetType targetType, string targetId, RestrictionInformationLevel informationLevel, IMonitoring trace)
        {
            Trace.WriteLine(string.Format("{0} {1} {2}", targetType, targetId, informationLevel), "ViewRestrictions-----");
            bool hasInformationLevelRestriction = false;
            bool calculateOverride = false;
            if (restrictions == null || restrictions.Length == 0)
            {
                return true;
            }
            for (int nn = 0; nn < restrictions.Length; nn++)
            {
                Trace.WriteLine(string.Format("{0} {1}", restrictions[nn].TargetTypeValue, restrictions[nn].IncludeChildren), "ViewRestrictions+++++");
                // A rule matches by type when it is All, the same type, or CommunicationChannel or
                // Channel while the target is an InboundActivity. An empty TargetId matches any
                // id, and ids are compared without case.
                if (restrictions[nn].TargetTypeValue == RestrictionTargetType.All ||
                    restrictions[nn].TargetTypeValue == targetType ||
                    (restrictions[nn].TargetTypeValue == RestrictionTargetType.CommunicationChannel && targetType == RestrictionTargetType.InboundActivity) ||
                    (restrictions[nn].TargetTypeValue == RestrictionTargetType.Channel && targetType == RestrictionTargetType.InboundActivity) )
                {
                    if (string.IsNullOrEmpty(restrictions[nn].TargetId) ||
                        restrictions[nn].TargetId.Equals(targetId, StringComparison.OrdinalIgnoreCase))
                    {
                        if (informationLevel == RestrictionInformationLevel.Off)
                        {
                            // calculateOverride is set only when informationLevel is Off. With a
                            // specific level it stays false, so the final check depends on
                            // hasInformationLevelRestriction alone.
                            if (!calculateOverride && restrictions[nn].InformationLevelValue == RestrictionInformationLevel.All)
                            {
                                if (trace != null)
                                {
                                    trace.Log("Match found at " + nn.ToString(), "AllowedView", MonitoringLevel.Debug);
                                }
                                return restrictions[nn].Allowed;
                            }
                            if (restrictions[nn].Allowed)
                            {
                                calculateOverride = true; //more specific
                            }
                        }
                        else if ((restrictions[nn].InformationLevelValue & informationLevel) == informationLevel)
                        {
                            Trace.WriteLine(string.Format("{0}", restrictions[nn].Allowed), "ViewRestrictions>>>>>>");
                            return restrictions[nn].Allowed;
                        }
                        // The rule matched but did not decide. This counts toward a denial at the
                        // end when a specific level was asked for.
                        hasInformationLevelRestriction = true;
                    }
                }
                else if (restrictions[nn].TargetTypeValue == RestrictionTargetType.Team && restrictions[nn].IncludeChildren)
                {
                    bool match = true;
                    if (!string.IsNullOrEmpty(restrictions[nn].TargetId))
                    {
                        match = false;
                        if (targetType == RestrictionTargetType.Agent)
                        {
                            Agent agent = adminAccess.GetAgent(targetId);
                            if (agent != null)
                            {
                                for (int nx = 0; nx < agent.AgentTeams.Count; nx++)
                                {
                                    // An agent is covered when any of its team memberships names
                                    // the rule's team, compared without case.
                                    if (agent.AgentTeams[nx].TeamId.Equals(restrictions[nn].TargetId, StringComparison.OrdinalIgnoreCase))
                                    {
                                        match = true;
                                        break;
                                    }
                                }
                            }
                        }
                        else if (targetType == RestrictionTargetType.Queue)
                        {
                            Team team = adminAccess.GetTeam(restrictions[nn].TargetId);
                            if (team != null)
                            {
                                for (int nx = 0; nx < team.CrossPoints.Count; nx++)
                                {
                                    // A queue is covered when the team's crosspoints list it. This
                                    // id comparison is case-sensitive.
                                    if (team.CrossPoints[nx].QueueId.Equals(targetId))
                                    {
                                        match = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    if (match)
                    {
                        if (informationLevel == RestrictionInformationLevel.Off)
                        {
                            if (!calculateOverride && restrictions[nn].InformationLevelValue == RestrictionInformationLevel.All)
                            {
                                return restrictions[nn].Allowed;
                            }
                            if (restrictions[nn].Allowed)
                            {
                                calculateOverride = true; //more specific
                            }
                        }
                        else if ((restrictions[nn].InformationLevelValue & informationLevel) == informationLevel)
                        {
                            Trace.WriteLine(string.Format("{0}", restrictions[nn].Allowed), "ViewRestrictions>>>>>>");
                            return restrictions[nn].Allowed;
                        }
                        hasInformationLevelRestriction = true;
                    }
                }
                else if (restrictions[nn].TargetTypeValue == RestrictionTargetType.SupervisorGroup && restrictions[nn].IncludeChildren)
                {
                    // The rule's UserId names a supervisor. With no UserId the rule matches any
                    // target.
                    bool match = true;
                    if (!string.IsNullOrEmpty(restrictions[nn].UserId))
                    {
                        match = false;
                        Agent supervisor = adminAccess.GetAgent(restrictions[nn].UserId);
                        if (supervisor != null)
                        {
                            if (targetType == RestrictionTargetType.Agent)
                            {
                                Agent agent = adminAccess.GetAgent(targetId);
                                if (agent != null)
                                {
                                    // An agent matches when it shares at least one team with the
                                    // supervisor. The outer check on match stops the scan after
                                    // the first hit.
                                    for (int nx = 0; nx < supervisor.AgentTeams.Count; nx++)
                                    {
                                        if (match) break;
                                        for (int ny = 0; ny < agent.AgentTeams.Count; ny++)
                                        {
                                            if (agent.AgentTeams[ny].TeamId.Equals(supervisor.AgentTeams[nx].TeamId))
                                            {
                                                match = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            else if (targetType == RestrictionTargetType.Queue)
                            {
                                // A queue matches when any of the supervisor's teams has a
                                // crosspoint on it.
                                for (int nx = 0; nx < supervisor.AgentTeams.Count; nx++)
                                {
                                    if (match) break;
                                    for (int ny = 0; ny < supervisor.AgentTeams[nx].Team.CrossPoints.Count; ny++)
                                    {
                                        if (supervisor.AgentTeams[nx].Team.CrossPoints[ny].QueueId.Equals(targetId))
                                        {
                                            match = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (match)
                    {
                        if (informationLevel == RestrictionInformationLevel.Off)
                        {
                            if (!calculateOverride && restrictions[nn].InformationLevelValue == RestrictionInformationLevel.All)
                            {
                                return restrictions[nn].Allowed;
                            }
                            if (restrictions[nn].Allowed)
                            {
                                calculateOverride = true; //more specific
                            }
                        }
                        else if ((restrictions[nn].InformationLevelValue & informationLevel) == informationLevel)
                        {
                            Trace.WriteLine(string.Format("{0}", restrictions[nn].Allowed), "ViewRestrictions>>>>>>");
                            return restrictions[nn].Allowed;
                        }
                        hasInformationLevelRestriction = true;
                    }
                }
                else if (restrictions[nn].TargetTypeValue == RestrictionTargetType.Campaign && restrictions[nn].IncludeChildren && targetType == RestrictionTargetType.InboundActivity)
                {
                    bool match = true;
                    if (!string.IsNullOrEmpty(restrictions[nn].TargetId))
                    {
                        match = false;
                        Campaign campaign = adminAccess.GetCampaign(restrictions[nn].TargetId);
                        if (campaign != null)
                        {
                            List<InboundActivity> activities = campaign.InboundActivities;
                            if (activities != null)
                            {
                                for (int nx = 0; nx < activities.Count; nx++)
                                {
                                    if (activities[nx].Id.Equals(targetId, StringComparison.OrdinalIgnoreCase))
                                    {
                                        match = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    if (match)
                    {
                        if (informationLevel == RestrictionInformationLevel.Off)
                        {
                            if (!calculateOverride && restrictions[nn].InformationLevelValue == RestrictionInformationLevel.All)
                            {
                                return restrictions[nn].Allowed;
                            }
                            if (restrictions[nn].Allowed)
                            {
                                calculateOverride = true; //more specific
                            }
                        }
                        else if ((restrictions[nn].InformationLevel & (int)informationLevel) == (int)informationLevel)
                        {
                            Trace.WriteLine(string.Format("{0}", restrictions[nn].Allowed), "ViewRestrictions>>>>>>");
                            return restrictions[nn].Allowed;
                        }
                        hasInformationLevelRestriction = true;
                    }
                }
                else if (restrictions[nn].TargetTypeValue == RestrictionTargetType.Campaign && restrictions[nn].IncludeChildren && targetType == RestrictionTargetType.OutboundActivity)
                {
                    bool match = true;
                    if (!string.IsNullOrEmpty(restrictions[nn].TargetId))
                    {
                        match = false;
                        Campaign campaign = adminAccess.GetCampaign(restrictions[nn].TargetId);
                        if (campaign != null)
                        {
                            List<OutboundActivity> activities = campaign.OutboundActivities;
                            if (activities != null)
                            {
                                for (int nx = 0; nx < activities.Count; nx++)
                                {
                                    if (activities[nx].Id.Equals(targetId, StringComparison.OrdinalIgnoreCase))
                                    {
                                        match = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    if (match)
                    {
                        if (informationLevel == RestrictionInformationLevel.Off)
                        {
                            if (!calculateOverride && restrictions[nn].InformationLevelValue == RestrictionInformationLevel.All)
                            {
                                return restrictions[nn].Allowed;
                            }
                            if (restrictions[nn].Allowed)
                            {
                                calculateOverride = true; //more specific
                            }
                        }
                        else if ((restrictions[nn].InformationLevelValue & informationLevel) == informationLevel)
                        {
                            Trace.WriteLine(string.Format("{0}", restrictions[nn].Allowed), "ViewRestrictions>>>>>>");
                            return restrictions[nn].Allowed;
                        }
                        hasInformationLevelRestriction = true;
                    }
                }
            }
            // Example: one rule Queue/Q1 with level Remark and Allowed false. A Remark request on
            // Q1 returns false at the flag test. An Off request on Q1 records a non-deciding match
            // and then reaches this point with level Off, so it returns true.
            if (informationLevel != RestrictionInformationLevel.Off)
            {
                if (hasInformationLevelRestriction && !calculateOverride)
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// A named SortedList of SupervisionInfo keyed by string, with no members of its own.
    /// </summary>
    internal class SupInfoCache : SortedList<string, SupervisionInfo>
    {
    }
}
