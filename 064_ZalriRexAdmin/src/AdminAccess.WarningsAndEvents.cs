/*
 * Derives views and checks from the in-memory configuration: which search-mode outbound activities
 * an agent can reach through its teams, and warnings when active activities, teams or agents
 * overlap on queues. It also builds database connection properties that differ only in the catalog
 * name. It exposes change-notification events whose add and remove accessors update their backing
 * delegate fields without a lock. GetWarnings runs three passes under one reader lock, and each
 * pass feeds the next: first a map of active queues, then the teams touching those queues, then
 * the agents belonging to such teams.
 */
namespace ZalriRex.Admin {
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Globalization;
    using System.Threading;
    
    public partial class AdminAccess {
    
        /// <summary>
        /// Keeps an activity when it has a queue, is active, is not paused and allows search mode,
        /// and its queue matches a cross point of one of the agent's teams. A null teamIds accepts
        /// every team of the agent, while an empty array accepts none and yields an empty result.
        /// Example: activities X on queue A and Y on queue B, and the agent's only team has a cross
        /// point on A, gives ["X"].
        /// </summary>
        public string[] GetActiveSearchActivities(string agentId, string[] teamIds) {
            System.Collections.Generic.List<string> result = new System.Collections.Generic.List<string>();
            // queueIds and activityIds are parallel: index j of one belongs to index j of the
            // other, because both are appended together. The same queue id can appear more than
            // once when several activities share it.
            System.Collections.Generic.List<string> queueIds = new System.Collections.Generic.List<string>();
            System.Collections.Generic.List<string> activityIds = new System.Collections.Generic.List<string>();
            OutboundActivity[] activities = this.OutboundActivities;
            for (int i = 0; i < activities.Length; i = i + 1) {
                string queueId;
                queueId = activities[i].QueueId;
                if (!(string.IsNullOrEmpty(queueId))) {
                    if (activities[i].Active) {
                        if ((!(activities[i].Paused) && activities[i].AllowSearchMode)) {
                            queueIds.Add(queueId);
                            activityIds.Add(activities[i].Id);
                        }
                    }
                }
            }
            Agent agent;
            // Activities are gathered before the agent lookup, so an unknown agent still costs one
            // pass but returns an empty array, never null.
            agent = this.GetAgent(agentId);
            if ((agent == null)) {
                return (new string[0]);
            }
            for (int i = 0; (i < agent.AgentTeams.Count); i = (i + 1)) {
                AgentTeam agentTeam = agent.AgentTeams[i];
                if ((agentTeam != null)) {
                    bool flag;
                    flag = false;
                    // Only a null filter means "all teams"; any non-null array restricts the
                    // agent's teams to the ids it lists.
                    if ((teamIds != null)) {
                        for (int j = 0; (j < teamIds.Length); j = (j + 1)) {
                            if (teamIds[j].Equals(agentTeam.TeamId)) {
                                flag = true;
                                break;
                            }
                        }
                    }
                    else {
                        flag = true;
                    }
                    if ((flag && (agentTeam.Team != null))) {
                        for (int i2 = 0; (i2 < agentTeam.Team.CrossPoints.Count); i2 = (i2 + 1)) {
                            TeamCrossPoint teamCrossPoint = agentTeam.Team.CrossPoints[i2];
                            if ((teamCrossPoint != null)) {
                                if ((teamCrossPoint.QueueId != null)) {
                                    // The loop does not break after a match, so every qualifying
                                    // activity on a shared queue is returned, not just the first.
                                    for (int j = 0; (j < queueIds.Count); j = (j + 1)) {
                                        if (teamCrossPoint.QueueId.Equals(queueIds[j])) {
                                            // Two teams can reach the same queue, so this check
                                            // keeps each activity id once in the result.
                                            if ((!(result.Contains(activityIds[j])))) {
                                                result.Add(activityIds[j]);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return result.ToArray();
        }

        public string[] GetWarnings() {
            return this.GetWarnings(ZalriRex.Admin.Resources.Culture);
        }
    
        /// <summary>
        /// Returns localized messages, possibly none, never null. Each message is built from a
        /// resource string chosen by culture and filled through string.Format.
        /// </summary>
        internal string[] GetWarnings(CultureInfo culture) {
            System.Collections.Generic.List<string> warnings = new System.Collections.Generic.List<string>();
            // Maps a queue id to the first active, unpaused activity met on it. The meaning of
            // "first" follows the enumeration order of mOutboundActivities.
            System.Collections.Generic.SortedList<string, OutboundActivity> activeOutboundActivity;
            activeOutboundActivity = new System.Collections.Generic.SortedList<string, OutboundActivity>();
            System.Collections.Generic.List<string> teamsSharingQueue;
            teamsSharingQueue = new System.Collections.Generic.List<string>();
            // A timeout of -1 waits without limit. The finally block releases the lock even if a
            // resource lookup or format call throws.
            this.mLock.AcquireReaderLock(-1);
            try {
                foreach (System.Collections.Generic.KeyValuePair<string, OutboundActivity> entry in this.mOutboundActivities) {
                    if (entry.Value.Active) {
                        if (!entry.Value.Paused) {
                            if (!string.IsNullOrEmpty(entry.Value.QueueId)) {
                                OutboundActivity outboundActivity;
                                // A later activity on an already claimed queue is reported against
                                // the first one and is not stored. Three activities on one queue
                                // therefore give two warnings, each naming the first activity and
                                // the queue.
                                if (activeOutboundActivity.TryGetValue(entry.Value.QueueId, out outboundActivity) && outboundActivity != null) {
                                    warnings.Add(string.Format(ZalriRex.Admin.Resources.ResourceManager.GetString("WarningActivitySameQueue", culture), outboundActivity.Description, entry.Value.Description, outboundActivity.Queue.Description));
                                } else {
                                    activeOutboundActivity.Add(entry.Value.QueueId, entry.Value);
                                }
                            }
                        }
                    }
                }
                // A team is recorded in teamsSharingQueue for every cross point on an active
                // queue, so the list can hold duplicates and also includes teams that reach only
                // one such queue. The team warning needs at least two. Example: cross points on
                // active queues A and B give queueCount 2 and one warning showing 2.
                Team[] teams = this.mTeams;
                for (int i = 0; i < teams.Length; i = i + 1) {
                    Team team;
                    team = teams[i];
                    int queueCount;
                    queueCount = 0;
                    foreach (TeamCrossPoint crossPoint in team.CrossPoints) {
                        if (crossPoint.QueueId != null && activeOutboundActivity.ContainsKey(crossPoint.QueueId)) {
                            queueCount = queueCount + 1;
                            teamsSharingQueue.Add(team.Id);
                        }
                    }
                    if (1 < queueCount) {
                        warnings.Add(string.Format(ZalriRex.Admin.Resources.ResourceManager.GetString("WarningTeamSameQueue", culture), team.Description, queueCount));
                    }
                }
                // Only active agents are checked. An agent counts the teams it belongs to that
                // reach any active queue, and it is warned when that count is above one. Example:
                // teams T1 on queue A and T2 on queue B give teamCount 2. Duplicate entries in
                // teamsSharingQueue do not raise the count, because Contains is tested once per
                // agent team.
                Agent[] agents = this.mAgents;
                for (int i = 0; i < agents.Length; i = i + 1) {
                    Agent agent;
                    agent = agents[i];
                    if (agent.Active) {
                        int teamCount;
                        teamCount = 0;
                        // The explicit enumerator with using behaves like a foreach over
                        // AgentTeams.
                        using (System.Collections.Generic.List<AgentTeam>.Enumerator enumerator = agent.AgentTeams.GetEnumerator()) {
                            while (enumerator.MoveNext()) {
                                AgentTeam agentTeam = enumerator.Current;
                                if (teamsSharingQueue.Contains(agentTeam.TeamId)) {
                                    teamCount = teamCount + 1;
                                }
                            }
                        }
                        if (1 < teamCount) {
                            // The format arguments are passed in this order: account, first name,
                            // last name, team count.
                            warnings.Add(string.Format(ZalriRex.Admin.Resources.ResourceManager.GetString("WarningAgentSameQueue", culture), new object[] {
                                        agent.Account,
                                        agent.FirstName,
                                        agent.LastName,
                                        teamCount
                                    }));
                        }
                    }
                }
            }
            finally {
                this.mLock.ReleaseReaderLock();
            }
            return warnings.ToArray();
        }
    
        private string GetDesignConnectionString() {
            // Delegates to ar, passing null as the argument.
            return this.ar.GetDesignConnectionStringNoInitialCatalog(null);
        }
    
        /// <summary>
        /// Starts from the settings held in dataSession and loads only the Initial Catalog. The admin and
        /// activity properties therefore differ only in the database name.
        /// </summary>
        private ZalriRex.Data.DBConnectionProperties ConstructConnectionProperties(string dbName) {
            ZalriRex.Data.DBConnectionProperties dBConnectionProperties;
            dBConnectionProperties = new ZalriRex.Data.DBConnectionProperties(this.dataSession);
            // The catalog comes from GetAdminDatabaseName(dbName), not from dbName itself, and
            // only Initial Catalog is loaded on top of the dataSession settings.
            dBConnectionProperties.Load(string.Format("Initial Catalog={0};", GetAdminDatabaseName(dbName)));
            return dBConnectionProperties;
        }

        /// <summary>
        /// Matches ConstructConnectionProperties except that the catalog comes from
        /// GetActivityDatabaseName(dbName).
        /// </summary>
        private ZalriRex.Data.DBConnectionProperties ConstructActivityConnectionProperties(string dbName) {
            ZalriRex.Data.DBConnectionProperties dBConnectionProperties;
            dBConnectionProperties = new ZalriRex.Data.DBConnectionProperties(this.dataSession);
            dBConnectionProperties.Load(string.Format("Initial Catalog={0};", GetActivityDatabaseName(dbName)));
            return dBConnectionProperties;
        }

        /// <summary>
        /// Adds a handler without a lock. It combines with the last value read and then swaps it in
        /// only if the field still holds that value. If another thread changed the field in
        /// between, CompareExchange returns the newer value and the loop retries with it, so no
        /// concurrent subscription is lost. Combining with a null field yields the new handler
        /// itself.
        /// </summary>
        private static void CombineHandler<T>(ref T handlerField, T value) where T : class {
            T current = handlerField;
            T previous;
            do {
                previous = current;
                T combined = System.Delegate.Combine(previous as System.Delegate, value as System.Delegate) as T;
                current = System.Threading.Interlocked.CompareExchange<T>(ref handlerField, combined, previous);
            } while (!object.ReferenceEquals(current, previous));
        }

        private static void RemoveHandler<T>(ref T handlerField, T value) where T : class {
            T current = handlerField;
            T previous;
            do {
                previous = current;
                // Delegate.Remove takes out the last occurrence of value. When nothing remains it
                // gives null, which resets the field, and removing a handler that is not
                // subscribed leaves the list as it was.
                T remaining = System.Delegate.Remove(previous as System.Delegate, value as System.Delegate) as T;
                current = System.Threading.Interlocked.CompareExchange<T>(ref handlerField, remaining, previous);
            } while (!object.ReferenceEquals(current, previous));
        }

        /// <summary>
        /// Each event below routes its add and remove accessors to its own backing field through
        /// the two helpers above. The Updated events are stored in fields named with DataChanged.
        /// </summary>
        public event CampaignAddedDelegate CampaignAddedEvent {
            add { CombineHandler(ref this.campaignAdded, value); }
            remove { RemoveHandler(ref this.campaignAdded, value); }
        }

        public event CampaignUpdatedDelegate CampaignUpdatedEvent {
            add { CombineHandler(ref this.campaignDataChanged, value); }
            remove { RemoveHandler(ref this.campaignDataChanged, value); }
        }

        public event CampaignDeletedDelegate CampaignDeletedEvent {
            add { CombineHandler(ref this.campaignDeleted, value); }
            remove { RemoveHandler(ref this.campaignDeleted, value); }
        }

        public event QueueAddedDelegate QueueAddedEvent {
            add { CombineHandler(ref this.queueAdded, value); }
            remove { RemoveHandler(ref this.queueAdded, value); }
        }

        public event QueueUpdatedDelegate QueueUpdatedEvent {
            add { CombineHandler(ref this.queueDataChanged, value); }
            remove { RemoveHandler(ref this.queueDataChanged, value); }
        }

        public event QueueDeletedDelegate QueueDeletedEvent {
            add { CombineHandler(ref this.queueDeleted, value); }
            remove { RemoveHandler(ref this.queueDeleted, value); }
        }

        public event PauseAddedDelegate PauseAddedEvent {
            add { CombineHandler(ref this.pauseAdded, value); }
            remove { RemoveHandler(ref this.pauseAdded, value); }
        }

        public event PauseUpdatedDelegate PauseUpdatedEvent {
            add { CombineHandler(ref this.pauseDataChanged, value); }
            remove { RemoveHandler(ref this.pauseDataChanged, value); }
        }

        public event PauseDeletedDelegate PauseDeletedEvent {
            add { CombineHandler(ref this.pauseDeleted, value); }
            remove { RemoveHandler(ref this.pauseDeleted, value); }
        }

        public event SettingAddedDelegate SettingAddedEvent {
            add { CombineHandler(ref this.settingAdded, value); }
            remove { RemoveHandler(ref this.settingAdded, value); }
        }

        public event SettingUpdatedDelegate SettingUpdatedEvent {
            add { CombineHandler(ref this.settingDataChanged, value); }
            remove { RemoveHandler(ref this.settingDataChanged, value); }
        }

        public event SettingDeletedDelegate SettingDeletedEvent {
            add { CombineHandler(ref this.settingDeleted, value); }
            remove { RemoveHandler(ref this.settingDeleted, value); }
        }

        public event PreprocessorAddedDelegate PreprocessorAddedEvent {
            add { CombineHandler(ref this.preprocessorAdded, value); }
            remove { RemoveHandler(ref this.preprocessorAdded, value); }
        }

        public event PreprocessorUpdatedDelegate PreprocessorUpdatedEvent {
            add { CombineHandler(ref this.preprocessorDataChanged, value); }
            remove { RemoveHandler(ref this.preprocessorDataChanged, value); }
        }

        public event PreprocessorDeletedDelegate PreprocessorDeletedEvent {
            add { CombineHandler(ref this.preprocessorDeleted, value); }
            remove { RemoveHandler(ref this.preprocessorDeleted, value); }
        }

        public event PluginAddedDelegate PluginAddedEvent {
            add { CombineHandler(ref this.pluginAdded, value); }
            remove { RemoveHandler(ref this.pluginAdded, value); }
        }

        public event PluginUpdatedDelegate PluginUpdatedEvent {
            add { CombineHandler(ref this.pluginDataChanged, value); }
            remove { RemoveHandler(ref this.pluginDataChanged, value); }
        }

        public event PluginDeletedDelegate PluginDeletedEvent {
            add { CombineHandler(ref this.pluginDeleted, value); }
            remove { RemoveHandler(ref this.pluginDeleted, value); }
        }

        public event AmdSettingsAddedDelegate AmdSettingsAddedEvent {
            add { CombineHandler(ref this.amdSettingsAdded, value); }
            remove { RemoveHandler(ref this.amdSettingsAdded, value); }
        }

        public event AmdSettingsUpdatedDelegate AmdSettingsUpdatedEvent {
            add { CombineHandler(ref this.amdSettingsDataChanged, value); }
            remove { RemoveHandler(ref this.amdSettingsDataChanged, value); }
        }

        public event AmdSettingsDeletedDelegate AmdSettingsDeletedEvent {
            add { CombineHandler(ref this.amdSettingsDeleted, value); }
            remove { RemoveHandler(ref this.amdSettingsDeleted, value); }
        }

        public event QualificationAddedDelegate QualificationAddedEvent {
            add { CombineHandler(ref this.qualificationAdded, value); }
            remove { RemoveHandler(ref this.qualificationAdded, value); }
        }

        /// <summary>
        /// The delegate type here is QualificationUpdateDelegate, unlike the other Updated events,
        /// but the accessors follow the same pattern through qualificationDataChanged.
        /// </summary>
        public event QualificationUpdateDelegate QualificationUpdatedEvent {
            add { CombineHandler(ref this.qualificationDataChanged, value); }
            remove { RemoveHandler(ref this.qualificationDataChanged, value); }
        }

        /// <summary>
        /// This is the last accessor pair. Like the others, it works on a single field, so
        /// subscribing and unsubscribing for different events never interfere with one another.
        /// </summary>
        public event QualificationDeletedDelegate QualificationDeletedEvent {
            add { CombineHandler(ref this.qualificationDeleted, value); }
            remove { RemoveHandler(ref this.qualificationDeleted, value); }
        }
    }
}
