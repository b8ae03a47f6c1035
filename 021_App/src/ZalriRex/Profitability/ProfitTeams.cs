/*
 * Models planning windows, profit rules, teams and agent team memberships. A PlanningWindow keeps
 * its open or closed answer from AdminAccess until a next-check time, which that same call
 * updates. A ProfitRule's Evaluate sets its value to the rule's profit, or to 0 while its window
 * is closed, and ValueFor then returns that value only for levels inside its bounds, where a
 * negative bound means no limit. ProfitTeam holds a base level and its rules, and TeamMembership
 * links an agent to a team with its own level and three flags.
 */
using System;
using System.Collections.Generic;
using ZalriRex.Admin;

namespace ZalriRex.Profitability
{
    internal sealed class PlanningWindow
    {
        private string id;
        private AdminAccess adminAccess;
        /// <summary>
        /// DateTime.MinValue makes the first IsOpenAt ask AdminAccess.
        /// </summary>
        private DateTime nextCheck = DateTime.MinValue;
        private bool isOpen = true;

        public PlanningWindow(string id, AdminAccess adminAccess)
        {
            this.id = id;
            this.adminAccess = adminAccess;
        }

        internal string Id
        {
            get { return id; }
        }

        internal void ResetCheck()
        {
            // Forces the next IsOpenAt call to ask again, whatever time it is given.
            nextCheck = DateTime.MinValue;
        }

        internal bool IsOpenAt(DateTime time)
        {
            // nextCheck is passed by ref so AdminAccess can set when to ask again; earlier times
            // reuse the cached answer, even when they are asked out of order.
            if (time >= nextCheck)
                isOpen = adminAccess.IsPlanningOpen(id, time, ref nextCheck);
            return isOpen;
        }
    }

    internal sealed class ProfitRule
    {
        private float profit;
        /// <summary>
        /// Stays 0 until Evaluate runs.
        /// </summary>
        private float currentValue;
        private ZalriRex.ACD.Queue queue;
        private PlanningWindow planning;
        private float upperLevel;
        private float lowerLevel;

        internal ProfitRule(ZalriRex.ACD.Queue queue, float profit, PlanningWindow planning, float upperLevel, float lowerLevel)
        {
            this.queue = queue;
            this.profit = profit;
            this.planning = planning;
            this.upperLevel = upperLevel;
            this.lowerLevel = lowerLevel;
        }

        internal float Value
        {
            get { return currentValue; }
        }

        internal PlanningWindow Planning
        {
            get { return planning; }
        }

        internal ZalriRex.ACD.Queue TargetQueue
        {
            get { return queue; }
        }

        internal void Evaluate(DateTime time)
        {
            // A rule without a planning window is always open.
            if (planning != null)
                if (!planning.IsOpenAt(time))
                {
                    currentValue = 0;
                    return;
                }
            currentValue = profit;
        }

        internal float ValueFor(float level)
        {
            // A negative lower bound means no minimum, and the upper bound applies only when
            // positive; with lower 2 and upper 5, level 6 gives 0 and level 3 gives the value, and
            // both bounds are inclusive.
            if (lowerLevel < 0f)
            {
                if (upperLevel > 0f && upperLevel < level)
                    return 0;
                return currentValue;
            }

            // Only the lower bound remains; level 1 against lower 2 gives 0.
            if (upperLevel < 0f)
            {
                if (lowerLevel > level)
                    return 0;
                return currentValue;
            }

            if (lowerLevel > level || upperLevel < level)
                return 0;
            return currentValue;
        }
    }

    internal sealed class ProfitTeam
    {
        private string id;
        private float level;
        private string name;
        private List<ProfitRule> rules = new List<ProfitRule>();

        internal ProfitTeam(string id, string name, float level)
        {
            this.id = id;
            this.level = level;
            this.name = name;
        }

        internal void SetLevel(float level)
        {
            this.level = level;
        }

        internal void SetRules(List<ProfitRule> rules)
        {
            // Stores the caller's list itself, so later changes to that list show up here.
            this.rules = rules;
        }

        internal string Name
        {
            get { return name; }
        }

        internal float BaseLevel
        {
            get { return level; }
        }

        internal string Id
        {
            get { return id; }
        }

        internal List<ProfitRule> Rules
        {
            get { return rules; }
        }
    }

    internal sealed class TeamMembership
    {
        private ProfitTeam team;
        private float level;
        private bool active;
        private bool passiveBreak;
        private bool passiveContractual;

        internal TeamMembership(ProfitTeam team, float level)
        {
            this.team = team;
            this.level = level;
            // A new membership is inactive, and both passive flags default to false.
            this.active = false;
        }

        internal ProfitTeam Team
        {
            get { return team; }
        }

        internal float Level
        {
            get { return level; }
        }

        internal bool Active
        {
            get { return active; }
            set { active = value; }
        }

        internal bool PassiveBreak
        {
            get { return passiveBreak; }
            set { passiveBreak = value; }
        }

        internal bool PassiveContractual
        {
            get { return passiveContractual; }
            set { passiveContractual = value; }
        }
    }
}
