/*
 * Keeps one agent's distribution state for its parent ACD: team memberships with their flags,
 * skill and language levels, ready-time accounting, a lock, and the item the agent is currently
 * distributed to. LoadFrom rebuilds memberships and skills from configuration and keeps, by team
 * id, which teams were active before. Activate and the Select methods turn teams on and set the
 * state to Ready. CheckDistribution runs once per loop: it counts skipped loops down, drops
 * assignments older than 60 s, and ends a long distributed period. The State setter adds up Ready
 * seconds, and DistributionValues turns them into one score for each distribution method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalriRex.Admin;
using ZalriRex.Admin.Tools;
using ZalriRex.Profitability;

namespace ZalriRex.ACD
{
    public class Agent
    {
        /// <summary>
        /// Supplies the agent priority and the maximum distributed time, and receives the
        /// SkippedLoopsChanged flag.
        /// </summary>
        private ACD parent;

        private string id;
        private string account;

        /// <summary>
        /// Skill ids and language ids share this one map, and LoadFrom replaces the whole map.
        /// </summary>
        private Dictionary<string, float> skills = new Dictionary<string, float>();

        /// <summary>
        /// True from the moment the agent takes a contact until Activate clears it or
        /// CheckDistribution times it out; setting it true through SetDistributed stamps lastCall.
        /// </summary>
        private bool distributed;
        private string description;

        // Distribution Method field
        private DateTime createdAt = DateTime.Now;
        /// <summary>
        /// Time of the last State assignment; the setter uses it to measure how long a Ready span
        /// lasted.
        /// </summary>
        private DateTime lastStateChange = DateTime.Now;
        /// <summary>
        /// Restarted each time State is assigned Ready; DistributionValues measures the current
        /// Ready span from here.
        /// </summary>
        private DateTime readyFrom;
        private DateTime lastCall;
        /// <summary>
        /// Whole seconds spent in Ready during earlier spans, each span truncated on its own; the
        /// span in progress is not included.
        /// </summary>
        private int ellapsedReadyTime;
        /// <summary>
        /// Seconds after lastCall before IsIdle reports true; stays 0 until LoadFrom sets it to 1.
        /// </summary>
        private int minAllowedRest;

        /// <summary>
        /// Set by Assign; CheckDistribution clears the assignment once this is more than 60 s old.
        /// </summary>
        internal DateTime assignedAt;

        private AgentState state;
        /// <summary>
        /// Flags for the media types accepted; Activate only adds flags, and only the ActiveMedias
        /// setter removes them.
        /// </summary>
        private MediaType activeMedias;

        private DistributableItem distributedTo;

        // Skipped loops
        private long skippedLoops;

        private string location;
        private bool agentQueueCreated;
        private string mediaSessionId;
        private bool inbound;
        /// <summary>
        /// A non-empty lockId marks the agent as locked, and lockTimestamp records when it was set
        /// so CheckLock can expire it.
        /// </summary>
        private string lockId;
        private DateTime lockTimestamp;
        /// <summary>
        /// A new agent starts paused and enabled.
        /// </summary>
        private bool paused = true;
        private bool enabled = true;

        // Teams related items
        private List<TeamMembership> atms = new List<TeamMembership>();

        internal Agent(ACD parent, string id, string location)
        {
            this.parent = parent;
            this.id = id;
            this.location = location;
        }

        /// <summary>
        /// Stop agent from taking any work.
        /// </summary>
        internal void ResetTeamFlags(bool resetActiveAndHardPassive)
        {
            // Active is always cleared; PassiveBreak is cleared only on request, and
            // PassiveContractual is never touched here.
            foreach (TeamMembership at in atms)
            {
                at.Active = false;

                if (resetActiveAndHardPassive)
                {
                    at.PassiveBreak = false;
                }
            }
        }

        /// <summary>
        /// Make the agent active on every team.
        /// </summary>
        internal void SelectAllTeams()
        {
            // Sets both Active and PassiveBreak, just as SelectTeam and SelectTeams do for a
            // matching team.
            foreach (TeamMembership at in atms)
            {
                at.Active = true;
                at.PassiveBreak = true;
            }
        }


        /// <summary>
        /// Make the agent active on the given team.
        /// </summary>
        internal void SelectTeam(string teamId)
        {
            foreach (TeamMembership at in atms)
            {
                // Team ids compare ordinally, so case matters; if no membership matches, nothing
                // changes.
                if (at.Team.Id.Equals(teamId, StringComparison.Ordinal))
                {
                    at.Active = true;
                    at.PassiveBreak = true;
                }
            }
        }

        /// <summary>
        /// Make the agent active on the given teams.
        /// </summary>
        internal void SelectTeams(string[] teamId)
        {
            // Only adds: teams not listed keep their current flags, and ids matching no membership
            // are ignored.
            foreach (TeamMembership at in atms)
            {
                foreach (string s in teamId)
                {
                    if (at.Team.Id.Equals(s, StringComparison.Ordinal))
                    {
                        at.Active = true;
                        at.PassiveBreak = true;
                    }
                }
            }
        }

        /// <summary>
        /// Called every loop to evaluate the ready state from the last contact taken by the agent.
        /// </summary>
        /// <param name="now">Time when the evaluation was done</param>
        internal bool CheckDistribution(DateTime now)
        {
            // Counts down by one per loop and stops at 0; for example 3 becomes 2, while 0 stays 0
            // and the parent is not flagged because the value did not change.
            long oldSkippedLoop = skippedLoops;
            skippedLoops--;
            if (skippedLoops < 0)
            {
                skippedLoops = 0;
            }

            if (skippedLoops != oldSkippedLoop)
                parent.SkippedLoopsChanged = true;

            if (distributedTo != null)
            {
                // An assignment older than 60 s is dropped through Assign, which also sets
                // skippedLoops to 0 after the countdown above, without raising the parent flag
                // again.
                if (now.Subtract(assignedAt).TotalSeconds > 60.0)
                {
                    ACD.Monitoring.Log(string.Format("Agent {0} have an old distributed to value!", Id), "ACD");
                    Assign(null, null, 0);
                }
            }

            if (distributed)
            {
                // The timeout applies only when the parent's maximum is positive; with a maximum
                // of 300 and lastCall 301 s ago, the agent becomes not distributed and false is
                // returned.
                if ((now.Subtract(lastCall).TotalSeconds > parent.MaxDistributedTimeSeconds) && (parent.MaxDistributedTimeSeconds > 0))
                {
                    ACD.Monitoring.Log(string.Format("Agent {0} have been set to ready after a long time!", Id), "ACD");
                    distributed = false;
                }
            }
            // Returns the flag after any reset, so true means the agent is still busy with its
            // last contact.
            return distributed;
        }

        /// <summary>
        /// Make an agent ready for new contacts.
        /// </summary>
        /// <param name="mTypeTaken">Media types the agent accepts</param>
        /// <param name="teamsTaken">Teams to activate, all teams when null</param>
        internal void Activate(MediaType mTypeTaken, string[] teamsTaken)
        {
            // OR keeps the flags already set, so media accepted earlier remain accepted.
            activeMedias |= mTypeTaken;

            // Null selects every team; an array only switches on the listed teams and leaves the
            // others as they were.
            if (teamsTaken != null)
                SelectTeams(teamsTaken);
            else
                SelectAllTeams();

            // Clears the busy flag and any leftover assignment before entering Ready, so the agent
            // can be picked again.
            distributed = false;
            if (distributedTo != null)
            {
                ACD.Monitoring.Log(string.Format("Agent {0} have been made active, but following contact found assigned to him!", Id), "ACD");
                Assign(null, null, 0);
            }

            // Goes through the setter, so an earlier Ready span is added to the total and
            // readyFrom restarts, even when the agent was already Ready.
            State = AgentState.Ready;
        }

        internal bool IsIdle()
        {
            // lastCall stays at DateTime.MinValue until the first distribution, so an agent that
            // has never taken a call is always idle; the test is strictly greater than
            // minAllowedRest.
            return DateTime.Now.Subtract(lastCall).TotalSeconds > minAllowedRest;
        }

        internal List<TeamMembership> Teams
        {
            get { return atms; }
        }

        public bool Paused
        {
            get { return paused; }
            internal set { paused = value; }
        }

        public string LockId
        {
            get { return lockId; }
            internal set
            {
                // The timestamp is refreshed only for a non-empty id; clearing the lock keeps the
                // old time, and CheckLock ignores an empty id.
                lockId = value;
                if (!String.IsNullOrEmpty(lockId))
                    lockTimestamp = DateTime.Now;
            }
        }

        internal bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        public string Location
        {
            get { return location; }
            internal set { location = value; }
        }

        /// <summary>
        /// Distribution values of the agent, one for each distribution method.
        /// </summary>
        internal float[] DistributionValues
        {
            get
            {
                DateTime now = DateTime.Now;
                // One slot per DistributionMethod value, indexed by casting i, so the enum values
                // must run from 0 without gaps; a slot whose value has no case below stays 0.
                float[] ret = new float[Enum.GetValues(typeof(DistributionMethod)).Length];
                // The agent's priority from the parent is added to every score.
                float priorityWeight = parent.GetAgentPriority(id);
                double totalSeconds;
                for (int i = 0; i < ret.Length; i++)
                    switch ((DistributionMethod)i)
                    {
                        // Share of the agent's lifetime spent Ready plus priority: created 1000 s
                        // ago, 400 s banked and Ready for the last 100 s gives (100 + 400) / 1000
                        // = 0.5 plus the weight.
                        case DistributionMethod.LastCompletedCall:
                            totalSeconds = now.Subtract(createdAt).TotalSeconds;
                            // A zero lifetime would divide by zero, so only the priority is used
                            // in that case.
                            if (totalSeconds != 0.0)
                            {
                                // An agent that is not Ready gets credit only for its banked
                                // seconds; the span in progress counts only while Ready.
                                if (state == AgentState.Ready)
                                    ret[i] = (float)((now.Subtract(readyFrom).TotalSeconds + ellapsedReadyTime) / totalSeconds) + priorityWeight;
                                else
                                    ret[i] = (float)(ellapsedReadyTime / totalSeconds) + priorityWeight;
                            }
                            else
                            {
                                ret[i] = priorityWeight;
                            }
                            break;
                        case DistributionMethod.LongestReady:
                            // Seconds since readyFrom, read with its own DateTime.Now and not tied
                            // to the current state; before the agent is ever Ready, readyFrom is
                            // DateTime.MinValue and the value is very large.
                            ret[i] = (float)DateTime.Now.Subtract(readyFrom).TotalSeconds + priorityWeight;
                            break;
                        case DistributionMethod.LowestLongevity:
                            // Banked ready seconds plus the seconds since readyFrom, plus
                            // priority; for example 400 + 100 gives 500 plus the weight.
                            ret[i] = (float)(now.Subtract(readyFrom).TotalSeconds + ellapsedReadyTime) + priorityWeight;
                            break;
                    }
                return ret;
            }
        }

        /// <summary>
        /// Item the agent is currently distributed to.
        /// </summary>
        public DistributableItem DistributedTo
        {
            get { return distributedTo; }
        }

        internal long SkippedLoops
        {
            get { return this.skippedLoops; }
            set { this.skippedLoops = value; }
        }

        internal void Assign(DistributableItem dItem, DateTime? dt, long skippedLoops)
        {
            // Passing null clears the assignment; skippedLoops is always overwritten with the
            // argument, whether or not an item is given.
            distributedTo = dItem;

            this.skippedLoops = skippedLoops;

            if (distributedTo != null)
            {
                // A null time falls back to the current time, which starts the 60 s window that
                // CheckDistribution enforces.
                if (!dt.HasValue)
                    assignedAt = DateTime.Now;
                else
                    assignedAt = dt.Value;
                ACD.Monitoring.Log(string.Format("ACD agent '{0}' is distributed to '{1}'.", Id, dItem.Id), "ACD");
            }
            else
            {
                ACD.Monitoring.Log(string.Format("Agent {0} is being de-targetted from distributed to", Id), "ACD");
            }
        }

        public bool Distributed
        {
            get { return distributed; }
            // The public setter stamps the current time through SetDistributed.
            internal set { SetDistributed(value, DateTime.Now); }
        }

        internal void SetDistributed(bool flag, DateTime dt)
        {
            this.distributed = flag;
            // lastCall changes only when the flag is set, so clearing it keeps the last call time
            // for IsIdle and for the timeout.
            if (this.distributed)
                lastCall = dt;
        }

        internal string Description
        {
            get { return description; }
            set { description = value; }
        }

        // database id
        public string Id
        {
            get { return id; }
        }

        public string Account
        {
            get { return account; }
        }

        public AgentState State
        {
            get { return state; }
            internal set
            {
                DateTime dt = DateTime.Now;
                // Leaving Ready adds the finished span in whole seconds; a span of 7.9 s adds 7.
                if (state == AgentState.Ready) // previous was ready
                {
                    ellapsedReadyTime += (int)(dt.Subtract(lastStateChange).TotalSeconds);
                }

                // Updated on every assignment, even when the value does not change.
                lastStateChange = dt;

                state = value;

                // Any assignment of Ready restarts readyFrom, including Ready to Ready.
                if (state == AgentState.Ready) // Becoming Ready
                {
                    readyFrom = dt;
                }
            }
        }

        internal string MediaSessionId
        {
            get { return mediaSessionId; }
            set { mediaSessionId = value; }
        }

        internal bool Inbound
        {
            get { return inbound; }
            set { inbound = value; }
        }

        internal bool AgentQueueCreated
        {
            get { return agentQueueCreated; }
            set { agentQueueCreated = value; }
        }

        /// <summary>
        /// Type of contact this agent currenlty support
        /// </summary>
        public MediaType ActiveMedias
        {
            get { return activeMedias; }
            internal set { activeMedias = value; }
        }

        /// <summary>
        /// Level of the agent for a skill or language, -1 when the agent does not hold it.
        /// </summary>
        internal float GetSkillLevel(string skillId)
        {
            float ffValue;
            // -1 separates a skill the agent does not hold from one held at level 0.
            if (skills.TryGetValue(skillId, out ffValue))
                return ffValue;
            else
                return -1;
        }

        #region Accessors pour des fins de debug

        /// <summary>
        /// Return the skills and languages the agent holds with their level.
        /// Only used for display purpose.
        /// </summary>
        internal string SkillsAndLanguages
        {
            get
            {
                List<string> phrases = new List<string>();
                // Each entry becomes "id:level", joined with ";"; the result is an empty string
                // when the agent has no skills.
                foreach (KeyValuePair<string, float> pair in skills)
                {
                    phrases.Add(string.Format("{0}:{1}", pair.Key, pair.Value));
                }
                return String.Join(";", phrases.ToArray());
            }
        }

        /// <summary>
        /// Return the ids of all teams the agent belong to being currently active on.
        /// Only used for display purpose.
        /// </summary>
        public string[] ActiveTeams
        {
            get
            {
                List<string> act = new List<string>();
                // Ids come in membership order and are taken from the memberships' Active flags
                // only.
                for (int i = 0; i < atms.Count; i++)
                {
                    if (atms[i].Active)
                    {
                        act.Add(atms[i].Team.Id);
                    }
                }
                return act.ToArray();
            }
        }

        #endregion

        #region Methods used to manipulate parameters contained

        /// <summary>
        /// Release the lock of the agent when it is held for more than 600 seconds.
        /// </summary>
        internal void CheckLock()
        {
            // The lock is cleared only when this method is called and more than 600 s have passed
            // since a non-empty id was last set.
            if (!String.IsNullOrEmpty(lockId))
            {
                if ((DateTime.Now.Subtract(lockTimestamp).TotalSeconds) > 600.0)
                {
                    ACD.Monitoring.Log(String.Format("Remove Agent {0} for past 600 secs. Lock ID {1}", id, lockId), "ACD");
                    lockId = null;
                }
            }
        }

        /// <summary>
        /// Initialize the Agent from its configuration
        /// </summary>
        /// <param name="allTeams">Known teams by id</param>
        /// <param name="ar">Agent configuration holding teams, skills and languages</param>
        internal void LoadFrom(Dictionary<string, ProfitTeam> allTeams, ZalriRex.Admin.Agent ar)
        {
            // Null configuration logs a message and returns, leaving every field unchanged,
            // including minAllowedRest.
            if (ar == null)
            {
                ACD.Monitoring.Log("Agent.Initi(List<AgentTeams> atm, Dictionary<string, KeyedObject> attr), but ar == null", "ACD");
                return;
            }
            this.minAllowedRest = 1;
            this.account = ar.Account;

            // Records which teams are active and which are not before the list is replaced, so a
            // reload keeps what the agent was working on.
            List<string> act = new List<string>();
            List<string> pass = new List<string>();
            for (int i = 0; i < atms.Count; i++)
            {
                if (atms[i].Active)
                {
                    act.Add(atms[i].Team.Id);
                }
                else
                {
                    pass.Add(atms[i].Team.Id);
                }
            }

            // The old membership objects are dropped; flags carry over only by team id, through
            // act and pass.
            atms = new List<TeamMembership>();

            for (int i = 0; i < ar.AgentTeams.Count; i++)
            {
                ProfitTeam team;
                // A team id missing from allTeams leaves team null, so that membership is logged
                // and skipped.
                allTeams.TryGetValue(ar.AgentTeams[i].TeamId, out team);
                if (team != null)
                {
                    TeamMembership membership = new TeamMembership(team, ar.AgentTeams[i].BaseLevel);
                    // A team that was active before gets Active and PassiveBreak back.
                    if (act.Contains(team.Id))
                    {
                        membership.Active = true;
                        membership.PassiveBreak = true;
                    }
                    // PassiveContractual is set unless the team was present and inactive before:
                    // with A active, B inactive and new configuration A, B, C, A is active and
                    // contractual, B is neither, and C is contractual only.
                    if (!pass.Contains(team.Id))
                    {
                        membership.PassiveContractual = true;
                    }
                    this.atms.Add(membership);
                }
                else
                {
                    ACD.Monitoring.Log(string.Format("ACD Agent {0} belong to a non-existing team {1}", id, ar.AgentTeams[i].TeamId), "ACD");
                }
            }

            // Skills and languages go into one map; a duplicate or null id throws on Add, and the
            // empty catch drops it, so the first entry wins and a language sharing a skill's id is
            // lost.
            Dictionary<string, float> attributes = new Dictionary<string, float>();
            for (int i = 0; i < ar.AgentSkills.Count; i++)
            {
                try
                {                    
                    attributes.Add(ar.AgentSkills[i].SkillId, ar.AgentSkills[i].Level);
                }
                catch { }
            }
            for (int i = 0; i < ar.AgentLanguages.Count; i++)
            {
                try
                {                    
                    attributes.Add(ar.AgentLanguages[i].LanguageId, ar.AgentLanguages[i].Level);
                }
                catch { }
            }
            // The new map replaces the old one only after both loops have finished.
            this.skills = attributes;
        }
        #endregion
    }
}
