using System;
using System.Collections.Generic;
using System.Linq;
using ZalriRex.Admin;

namespace ZalriRex.Dialer
{
    /// <summary>
    /// A dialing group as the admin configuration gives it: the active outbound activities that
    /// dial for one queue, and the agents whose teams serve that queue. DialerGroup paces the
    /// activities of one group with its agents.
    /// </summary>
    public class AdminDialingGroup
    {
        /// <summary>One skill of an agent of the group, with the agent's level.</summary>
        public class AdminDialingGroupSkill
        {
            public AdminDialingGroupSkill(string skillId, float level)
            {
                SkillId = skillId;
                Level = level;
            }

            public string SkillId { get; private set; }
            public float Level { get; private set; }
        }

        /// <summary>The dialing settings of one outbound activity of the group.</summary>
        public class AdminDialingGroupActivity
        {
            public AdminDialingGroupActivity(OutboundActivity activity)
            {
                Id = activity.Id;
                Type = activity.Type;
                QueueId = activity.QueueId;
                Description = activity.Description;
                Mode = activity.Mode;
                Paused = activity.Paused;
                LocationId = activity.LocationId;
                Lines = activity.Lines;
                MaxDialPerAgent = activity.MaxDialPerAgent;
                DialPerAgent = activity.DialPerAgent;
                AbandonRateInterpretation = activity.AbandonRateMode;
                MaxAbandons = activity.MaxAbandons;
                TargetAbandons = activity.TargetAbandons;
            }

            public string Id { get; private set; }
            public MediaType Type { get; private set; }
            public string QueueId { get; private set; }
            public string Description { get; private set; }
            public DialingMode Mode { get; private set; }
            public bool Paused { get; private set; }
            public string LocationId { get; private set; }
            public int Lines { get; private set; }
            public int MaxDialPerAgent { get; private set; }
            public int DialPerAgent { get; private set; }
            public AbandonRateMode AbandonRateInterpretation { get; private set; }
            public int MaxAbandons { get; private set; }
            public int TargetAbandons { get; private set; }
        }

        private List<ZalriRex.Admin.Agent> m_Agents = new List<ZalriRex.Admin.Agent>();
        private List<AdminDialingGroupActivity> m_Activities = new List<AdminDialingGroupActivity>();
        private Dictionary<string, List<AdminDialingGroupSkill>> m_Skills = new Dictionary<string, List<AdminDialingGroupSkill>>();

        /// <summary>The group of a queue: its id is the queue's.</summary>
        public AdminDialingGroup(string queueId)
        {
            Id = queueId;
        }

        public string Id { get; private set; }

        /// <summary>The admin agents of the group.</summary>
        public List<ZalriRex.Admin.Agent> Agents { get { return m_Agents; } }

        public List<AdminDialingGroupActivity> Activities { get { return m_Activities; } }

        /// <summary>
        /// The skills the group's agents offer to the contacts' skill requirements, as the contact
        /// sources take them: "skill:level" pairs, comma separated, with the highest level of an
        /// agent of the group; null (no skill filter) when they have none.
        /// </summary>
        public string SkillsAndLanguagesSignature
        {
            get
            {
                var skills = m_Skills.Values.SelectMany(s => s).GroupBy(s => s.SkillId).OrderBy(g => g.Key)
                    .Select(g => string.Format("{0}:{1}", g.Key, (int)g.Max(s => s.Level))).ToArray();
                return skills.Length == 0 ? null : string.Join(",", skills);
            }
        }

        public bool ContainsAgent(string agentId)
        {
            return m_Agents.Exists(a => a.Id == agentId);
        }

        public bool ContainsActivity(string activityId)
        {
            return m_Activities.Exists(a => a.Id == activityId);
        }

        /// <summary>The skills of an agent of the group (empty for an unknown agent).</summary>
        public List<AdminDialingGroupSkill> RetrieveSkill(string agentId)
        {
            List<AdminDialingGroupSkill> skills;
            return m_Skills.TryGetValue(agentId, out skills) ? new List<AdminDialingGroupSkill>(skills) : new List<AdminDialingGroupSkill>();
        }

        /// <summary>
        /// True when both groups have the same activities and agents with the same skills, so
        /// that the running DialerGroup can take the new settings in place.
        /// </summary>
        public bool EqualsInTermOfActivitiesAndSkills(AdminDialingGroup other)
        {
            return other != null && Id == other.Id
                && m_Activities.Select(a => a.Id).OrderBy(a => a).SequenceEqual(other.m_Activities.Select(a => a.Id).OrderBy(a => a))
                && SkillsAndLanguagesSignature == other.SkillsAndLanguagesSignature;
        }

        /// <summary>
        /// The dialing groups of the admin configuration: one per queue of the active outbound
        /// activities, with the active agents that have that queue among their active outbound
        /// queues.
        /// </summary>
        public static List<AdminDialingGroup> Compute(AdminAccess admin)
        {
            SortedList<string, AdminDialingGroup> groups = new SortedList<string, AdminDialingGroup>();
            foreach (OutboundActivity activity in admin.OutboundActivities)
            {
                if (activity == null || !activity.Active || string.IsNullOrEmpty(activity.QueueId))
                    continue;
                AdminDialingGroup group;
                if (!groups.TryGetValue(activity.QueueId, out group))
                    groups.Add(activity.QueueId, group = new AdminDialingGroup(activity.QueueId));
                group.m_Activities.Add(new AdminDialingGroupActivity(activity));
            }
            foreach (ZalriRex.Admin.Agent agent in admin.Agents)
            {
                if (agent == null || !agent.Active)
                    continue;
                foreach (string queueId in admin.GetActiveOutboundQueues(agent.Id, null))
                {
                    AdminDialingGroup group;
                    if (groups.TryGetValue(queueId, out group) && !group.ContainsAgent(agent.Id))
                    {
                        group.m_Agents.Add(agent);
                        group.m_Skills[agent.Id] = agent.AgentSkills.Where(s => s != null).Select(s => new AdminDialingGroupSkill(s.SkillId, s.Level)).ToList();
                    }
                }
            }
            return groups.Values.ToList();
        }
    }
}
