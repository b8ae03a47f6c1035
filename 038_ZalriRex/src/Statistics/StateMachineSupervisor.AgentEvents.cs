/*
 * Keeps the supervision view of agents, teams, queues, campaigns and contacts in step with agent
 * and contact events, on top of the base state machine. Most event overrides first check whether
 * the agent is already in m_AgentList, then let the base class apply the event, then raise an
 * added, changed or removed supervision notice based on what the list held before and after. The
 * ready and not-ready handlers record each media's availability before the base call and compare
 * it afterwards. They pass any transition to the agent's counter helper, which reports back
 * through UpdateReadyStatus to adjust team, queue or inbound ready counts. Team real-time counters
 * are also moved from the agent's previous state to its current one. Per-media agent states are
 * derived from the agent's current contacts, its roles and its media availability.
 */
using System;
using System.Collections.Specialized;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Data;
using ZalriRex.Dispatcher;
using ZalriRex.Supervision;

namespace ZalriRex.Statistics
{
    //Classe di gestione degli stati delle risorse con logica di sovra-classificazione di supervisione
    public partial class StateMachineSupervisor : StateMachine
    {

        #region "Overridables"

        /// <summary>
        /// (Re)calcola le informazioni realtime del team su cui lavora l'agente
        /// </summary>
        /// <param name="agent">Risorsa in fase di elaborazione</param>
        protected override void CalculateRealTimeTeamAgentInfo(AgentDescription agent)
        {
            // Inserisco nei conteggi realtime del team AGTOnline la nuova risorsa (o la tolgo)

            // Per tutti i teams della risorsa
            for (int I = 0; I <= agent.Parameters.Teams.Count - 1; I++)
            {
                TeamDescription team;
                // A team listed on the agent but missing from _Team gets no counter change, but
                // the notice at the end of the loop is still raised for its id.
                if (_Team.TryGetValue(agent.Parameters.Teams[I], out team))
                {
                    // When there is no current state, the whole method returns. Teams later in the
                    // agent's list are then neither counted nor notified.
                    if (agent.AgentStateList.Current == null)
                        return;
                    // The new state adds one to its bucket. NotReady goes to pause,
                    // WaitingForNextCall and UserReady both go to waiting, Wrapup goes to wrapup
                    // and Talking goes to online. Any other state touches no counter.
                    switch (agent.AgentStateList.Current.Value)
                    {
                        case AgentStates.NotReady:
                            team.RealTime.AgentsInPause += 1;
                            break;
                        case AgentStates.WaitingForNextCall:
                        case AgentStates.UserReady:
                            team.RealTime.AgentsInWaiting += 1;
                            break;
                        case AgentStates.Wrapup:
                            team.RealTime.AgentsInWrapup += 1;
                            break;
                        case AgentStates.Talking:
                            team.RealTime.AgentsOnline += 1;
                            break;
                    }

                    // Without braces, this condition guards the whole switch below. The switch
                    // takes one from the bucket of the previous state, so the agent is counted
                    // only under its current state. For example, Talking to Wrapup gives online
                    // minus one and wrapup plus one.
                    if (agent.AgentStateList.Previous != null)

                    switch (agent.AgentStateList.Previous.Value)
                    {
                        // Login, logout and unallocated states are never added to a bucket, so
                        // leaving them subtracts nothing.
                        case AgentStates.LoggedIn:
                        case AgentStates.LoggedOut:
                        case AgentStates.Unallocated:
                            break;
                        case AgentStates.NotReady:
                            team.RealTime.AgentsInPause -= 1;
                            break;
                        case AgentStates.WaitingForNextCall:
                        case AgentStates.UserReady:
                            team.RealTime.AgentsInWaiting -= 1;
                            break;
                        case AgentStates.Wrapup:
                            team.RealTime.AgentsInWrapup -= 1;
                            break;
                        case AgentStates.Talking:
                            team.RealTime.AgentsOnline -= 1;
                            break;
                    }
                }
                // Raised once per team id in the agent's list, whether or not the team was found
                // above.
                OnSupervisionItemChanged(new SupervisionChangeEventArgs(agent.Parameters.Teams[I], SupervisionDataClass.Team, SupervisionRefreshType.Realtime));
            }
        }

        /// <summary>
        /// (Re)Computes Teams Queues informations
        /// </summary>
        protected void AddRealTimeTeamQueueInfo(Queue queue)
        {
            // A queue can belong to several teams. Each team that lists it gets one more waiting
            // contact and its own realtime notice.
            foreach (TeamDescription team in _Team.Values)
            {
                for (int I = 0; I <= team.Queues.Count - 1; I++)
                {
                    // If one team lists the same queue id twice, the contact is counted twice for
                    // that team and two notices are raised.
                    if (queue.Id == team.Queues[I])
                    {
                        team.RealTime.WaitingInQueue += 1;
                        OnSupervisionItemChanged(new SupervisionChangeEventArgs(team.Id, SupervisionDataClass.Team, SupervisionRefreshType.Realtime));
                    }
                }
            }
        }

        /// <summary>
        /// Aggiorna le informazioni sui teams con quelle del nuovo agente, in realtime
        /// </summary>
        /// <param name="item">Risorsa in aggiornamento</param>
        /// <param name="oldTeams">Elenco dei teams</param>
        protected override void UpdateTeam_AgentInfo(AgentDescription item, string[] oldTeams)
        {
            // Walks the agent's current teams, adding the agent id to each known team's member
            // list or creating the team when it is unknown.
            System.Collections.Generic.IEnumerator<string> enumerator = item.Parameters.Teams.GetEnumerator();
            while (enumerator.MoveNext())
            {
                string s;
                TeamDescription team;
                s = enumerator.Current;
                if (_Team.TryGetValue(s, out team))
                {
                    // The Contains check keeps each team's member list free of duplicates. A
                    // parameter notice is raised only when membership actually changes.
                    if (!team.Agents.Contains(item.Parameters.AgentId))
                    {
                        team.Agents.Add(item.Parameters.AgentId);
                        OnSupervisionItemChanged(new SupervisionChangeEventArgs(s, SupervisionDataClass.Team, SupervisionRefreshType.Parameter));
                    }
                }
                else
                {
                    // A team not yet known is created with its id, a placeholder description and
                    // the agent as member. No notice is raised.
                    _Team.Add(s, new TeamDescription());
                    team = _Team[s];
                    team.Id = s;
                    team.Description = "Team: " + s;
                    team.Agents.Add(item.Parameters.AgentId);
                }
            }
        }

        /// <summary>
        /// Toglie informazioni del team legate alla risorsa da eliminare sia dal sistema sia dai conteggi realtime
        /// </summary>
        /// <param name="item">Risorsa da cancellare</param>
        protected override void RemoveRealTimeTeamAgentInfo(AgentDescription item)
        {
            // For each known team whose id appears among the agent's teams, the logged-on count
            // drops by one and a realtime notice follows. Team ids the agent lists but _Team lacks
            // are skipped.
            foreach (TeamDescription team in _Team.Values)
            {
                for (int I = 0; I <= item.Parameters.Teams.Count - 1; I++)
                {
                    if (team.Id == item.Parameters.Teams[I])
                    {
                        team.RealTime.AgentsLogon -= 1;
                        OnSupervisionItemChanged(new SupervisionChangeEventArgs(team.Id, SupervisionDataClass.Team, SupervisionRefreshType.Realtime));
                    }
                }
            }
        }

        /// <summary>
        /// Check if it is a new campaign and adds it.
        /// Also adds the activity
        /// </summary>
        /// <param name="campaignId">Campaign Identifier to search</param>
        /// <param name="activityId">Activity Identifier to search</param>
        protected void CheckCampaign(string campaignId, string activityId)
        {
            CampaignDescription campaign;
            // An unknown campaign is created on the spot. Its id serves as both key and
            // description, its group is empty and the given activity is its first inbound
            // activity.
            if (_Campaign.TryGetValue(campaignId, out campaign) == false)
            {
                this.MonitoringLog(string.Format("[CheckCampaign] Adding unknown campaign: {0}", campaignId), MonitoringLevel.Information);

                // Any failure while building or registering the campaign is logged, first the
                // campaign id and then the exception text, and is not rethrown, so the caller
                // carries on.
                try
                {
                    CampaignDescription item = new CampaignDescription();
                    item.Description = campaignId;
                    item.Group = "";
                    item.Id = campaignId;

                    item.Inbound.Add(activityId);

                    _Campaign.Add(campaignId, item);

                    // The name update runs only after the campaign has been added to _Campaign.
                    this.UpdateCampaignName(campaignId, item.Description);

                    this.MonitoringLog(string.Format("[CheckCampaign] Added Campaign: {0}", campaignId), MonitoringLevel.Information);
                }
                catch (Exception ex)
                {
                    this.MonitoringLog(string.Format("[CheckCampaign] Problem adding campaign:{0}", campaignId), MonitoringLevel.Information);
                    this.MonitoringLog(ex.ToString(), MonitoringLevel.Exception);
                }
            }
            else
            {
                this.MonitoringLog(string.Format("[CheckCampaign] Campaign found  <{0}> - Activity <{1}> in the list", campaignId, activityId), MonitoringLevel.Information);

                // For a known campaign, a linear scan checks whether the activity is already
                // listed, so each activity id is added at most once.
                bool activityFound = false;
                for (int i = 0; i < campaign.Inbound.Count; i++)
                {
                    if (campaign.Inbound[i] == activityId)
                    {
                        activityFound = true;
                        break;
                    }
                }

                if (!activityFound)
                {
                    // The name update is repeated only when the activity list actually grew.
                    campaign.Inbound.Add(activityId);
                    this.UpdateCampaignName(campaignId, campaign.Description);
                }
            }
        }




        /// <summary>
        /// Check which is the oldest contact of the activity which is on queue, and return the <see cref="ContactQueueInformation.StartDateTime">
        /// StartDateTime</see> which refers to that contact.
        /// </summary>
        /// <param name="activity">Activity where check the queued contacts</param>
        protected System.DateTime CheckMaxQueueTimeInbound(Inbound activity)
        {
            // Starting at DateTime.MaxValue means any queued entry is earlier. The result is the
            // earliest StartDateTime found, and MaxValue itself comes back when no contact of the
            // activity is queued.
            System.DateTime max = DateTime.MaxValue;

            // Every known contact is scanned. A contact is kept only if its activity id matches
            // and CheckContactState reports it as Queued.
            foreach (ContactDescription contact in this.m_ContactList.Values)
            {
                if (contact.Parameters.ActivityId == activity.Id)
                {
                    if (CheckContactState(contact) == ContactState.Queued)
                    {
                        foreach (ContactQueueInformation queueinfo in contact.CurrentQueueList.Values)
                        {
                            //Check if the contacts is stored in a queue or if it's in another type of list (like Reject list)
                            if (queueinfo.QueueType != QueueType.ManualList)
                            {
                                // With queue entries started at 10:00 and 09:30, the value ends at
                                // 09:30, the contact that has waited longest.
                                if (queueinfo.StartDateTime < max)
                                {
                                    max = queueinfo.StartDateTime;
                                }
                            }
                        }
                    }
                }
            }

            // The result is logged beside the current UTC time. The returned value itself is not
            // converted.
            this.MonitoringLog(string.Format("[CheckMaxQueueTimeInbound] - Activity:{0} - MaxQueueTime: {1} UTC: {2}",
                activity.Id,
                max.ToString("dd/MM/yyyy HH:mm:ss"),
                System.DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy HH:mm:ss")), MonitoringLevel.Event);


            return max;
        }





        /// <summary>
        /// Checks the agent media states.
        /// </summary>
        /// <param name="agent">The agent.</param>
        protected override void CheckAgentMediaStates(AgentDescription agent)
        {
            // The base processing runs first. Then every media entry of the agent gets its state
            // recomputed by CheckAgentMediaState, which a subclass can override.
            base.CheckAgentMediaStates(agent);

            foreach (AgentStateMediaItem item in agent.ContactTypeState.Values)
            {
                item.AgentMediaState = CheckAgentMediaState(agent, item.ContactType);
            }
        }

        /// <summary>
        ///  Checks the media state of the contact
        /// </summary>
        protected virtual AgentStates CheckAgentMediaState(AgentDescription agent, MediaType type)
        {
            //indica che la risorsa-media sta lavorando
            bool working = false;
            //indica che la risorsa-media sta suonando
            bool ringing = false;
            //indica che la risorsa-media sta rispondendo
            bool responding = false;
            //indica che sta lavorando in call back
            bool isInCallBack = false;

            //conteggio numero di contatti assegnanti sul media
            int contactsCount = 0;

            //se non ho contatti assegnati sono libero
            if (agent.CurrentContacts.Count > 0)
            {
                // Only contacts of the requested media are considered. For each one, the agent's
                // own current action on the contact sets the working, ringing or responding flag.
                foreach (ContactDescription contact in agent.CurrentContacts.Values)
                {
                    if (contact.Parameters.ContactType == type)
                    {
                        contactsCount += 1;

                        // A single callback-mode contact is enough to mark the media as working in
                        // callback.
                        if (contact.Parameters.DialingMode == OutboundMode.Callback)
                            isInCallBack = true;

                        // A contact with no entry for this agent in CurrentAgentList still adds to
                        // contactsCount but sets no action flag.
                        if (contact.CurrentAgentList.TryGetValue(agent.Parameters.AgentId, out ContactAgentActionList action))
                        {
                            if (action.Current.Value == AgentContactAction.Waiting || action.Current.Value == AgentContactAction.Responding)
                                responding = true;

                            if (action.Current.Value == AgentContactAction.Offering || action.Current.Value == AgentContactAction.Reserved)
                                ringing = true;

                            if (action.Current.Value == AgentContactAction.Talking || action.Current.Value == AgentContactAction.Hold)
                                working = true;
                        }
                    }
                }

                // The flags are checked in a fixed order: working, then responding, then callback,
                // then ringing. Talking is returned when contacts exist but no flag is set. For
                // example, one contact on Hold and another Offering gives Talking, while one
                // Responding and one Offering gives Wrapup.
                if (contactsCount > 0)
                {
                    if (working)
                        return AgentStates.Talking;

                    if (responding)
                        return AgentStates.Wrapup;

                    if (isInCallBack)
                        return AgentStates.CallBack;

                    if (ringing)
                    {
                        // With the split waiting setting on, a ringing telephony media reports
                        // UserReady. Every other media, or the setting off, reports
                        // WaitingForNextCall.
                        if (base.m_Config.AgentSplitWaitingVoiceState && type == MediaType.Telephony)
                            return AgentStates.UserReady;
                        else
                            return AgentStates.WaitingForNextCall;
                    }

                    return AgentStates.Talking;
                }
            }

            // OR-ing a role flag into the roles and comparing with the original tests whether that
            // flag is already set, so this block runs only for agents without the Administrator
            // role. The first role found among Configurator, DataAccess, Supervisor and ReportUser
            // picks the modality state.
            if ((agent.Parameters.UserRoles | ZalriRex.Data.UserRoles.Administrator) != agent.Parameters.UserRoles)
            {
                if ((agent.Parameters.UserRoles | ZalriRex.Data.UserRoles.Configurator) == agent.Parameters.UserRoles)
                    return AgentStates.ConfigurationModality;

                if ((agent.Parameters.UserRoles | ZalriRex.Data.UserRoles.DataAccess) == agent.Parameters.UserRoles)
                    return AgentStates.DataAccessModality;

                if ((agent.Parameters.UserRoles | ZalriRex.Data.UserRoles.Supervisor) == agent.Parameters.UserRoles)
                    return AgentStates.CallCenterSupervisionModality;

                if ((agent.Parameters.UserRoles | ZalriRex.Data.UserRoles.ReportUser) == agent.Parameters.UserRoles)
                    return AgentStates.CallCenterManagementModality;
            }

            // Reached when the agent has no contacts of this media and no modality applies, so
            // availability of the media entry decides between a ready state and NotReady.
            bool available = false;
            bool canLogin = false;

            // If the media entry is missing and the lookup throws, the empty catch leaves both
            // flags false and the result is NotReady.
            try
            {
                // The split setting sends available telephony to UserReady. Available entries of
                // other media, or of telephony with the setting off, go to WaitingForNextCall.
                if (base.m_Config.AgentSplitWaitingVoiceState && type == MediaType.Telephony)
                {
                    if (agent.ContactTypeState[type].Available)
                        canLogin = true;
                }
                else
                {
                    if (agent.ContactTypeState[type].Available)
                        available = true;
                }

            }
            catch
            {
            }

            if (canLogin)
                return AgentStates.UserReady;
            else if (available)
                return AgentStates.WaitingForNextCall;
            else
                return AgentStates.NotReady;
        }

        /// <summary>
        /// Overridable processing routines for ContactOffered event. 
        /// </summary>
        protected override void CreateContact(DateTime dte, TimeSpan timezone, string contactId)
        {
            // The base runs first. Then the contact's type, direction and activity are read from
            // the dispatcher's connection data, each read in its own try so a failed read keeps
            // its default.
            base.CreateContact(dte, timezone, contactId);

            MediaType type = MediaType.Undefined;
            try
            {
                // A failed type lookup leaves Undefined, which ends the method below before any
                // offered event is built.
                type = (MediaType)this._DispatcherClient.GetItemData(DispatcherItemTypes.Connection, contactId, "ContactType");
            }
            catch
            {
            }

            //Se non riesco a stabilire il tipo di contatto, non proseguo nella
            //creazione dello stesso
            if (type == MediaType.Undefined)
                return;

            // Zero is the fallback direction when the lookup fails. For telephony, only Inbound
            // and Outbound lead to an event.
            ContactDirection direction = 0;
            try
            {
                direction = (ContactDirection)this._DispatcherClient.GetItemData(DispatcherItemTypes.Connection, contactId, "Direction");
            }
            catch
            {
            }

            // An empty activity id is passed on when the dispatcher read fails.
            string activityId = "";
            try
            {
                activityId = (string)this._DispatcherClient.GetItemData(DispatcherItemTypes.Connection, contactId, "ActivityId");
            }
            catch
            {
            }

            // Each media type gets its own event object. Activity, contact id, type, time zone and
            // UTC time are filled in from here, and the remaining fields are set to empty strings
            // or zero. The matching handler is then called. Media types without a case are
            // ignored.
            switch (type)
            {
                case MediaType.Chat:
                    ZalriRex.Data.ChatContactOffered e1 = new ZalriRex.Data.ChatContactOffered();
                    e1.ActivityId = activityId;
                    e1.CampaignId = "";
                    e1.ContactId = contactId;
                    e1.ContactType = type;
                    e1.Destination = "";
                    e1.EventId = 0L;
                    e1.Originator = "";
                    e1.ServerId = "";
                    e1.SiteId = "";
                    e1.TimezoneOffset = timezone;
                    e1.UTCDateTime = dte;
                    ChatContactOffered(e1);
                    break;

                case MediaType.Email:
                    ZalriRex.Data.EMailContactOffered e2 = new ZalriRex.Data.EMailContactOffered();
                    e2.ActivityId = activityId;
                    e2.CampaignId = "";
                    e2.ContactId = contactId;
                    e2.ContactType = type;
                    e2.Destination = "";
                    e2.EventId = 0L;
                    e2.Originator = "";
                    e2.ServerId = "";
                    e2.SiteId = "";
                    e2.TimezoneOffset = timezone;
                    e2.UTCDateTime = dte;
                    EMailContactOffered(e2);
                    break;

                // Inbound phone contacts go through PhoneContactOffered and outbound ones through
                // PhoneContactDialing.
                case MediaType.Telephony:
                    if (direction == ContactDirection.Inbound)
                    {
                        ZalriRex.Data.PhoneContactOffered Contact = new ZalriRex.Data.PhoneContactOffered();
                        Contact.ActivityId = activityId;
                        Contact.CampaignId = "";
                        Contact.ContactId = contactId;
                        Contact.ContactType = type;
                        Contact.Destination = "";
                        Contact.EventId = 0L;
                        Contact.Originator = "";
                        Contact.ServerId = "";
                        Contact.SiteId = "";
                        Contact.TimezoneOffset = timezone;
                        Contact.UTCDateTime = dte;
                        PhoneContactOffered(Contact);
                    }
                    else if (direction == ContactDirection.Outbound)
                    {
                        ZalriRex.Data.PhoneContactDialing Contact = new ZalriRex.Data.PhoneContactDialing();
                        Contact.ActivityId = activityId;
                        Contact.CampaignId = "";
                        Contact.ContactId = contactId;
                        Contact.ContactType = type;
                        Contact.Destination = "";
                        Contact.EventId = 0L;
                        Contact.Originator = "";
                        Contact.ServerId = "";
                        Contact.SiteId = "";
                        Contact.TimezoneOffset = timezone;
                        Contact.UTCDateTime = dte;
                        PhoneContactDialing(Contact);
                    }
                    break;
            }
        }

        /// <summary>
        /// Overridable processing routines for <see cref="AgentLogin">AgentLogin</see> event.
        /// </summary>
        protected override void AgentLogin(ZalriRex.Data.AgentLogin info)
        {
            // Presence is read before the base call, so the notice reflects whether the agent was
            // known before this login. A known agent gets a changed notice with parameter and
            // realtime flags, and an unknown one gets an added notice.
            bool toUpdate = this.m_AgentList.ContainsKey(info.AgentId);

            base.AgentLogin(info);
            if (toUpdate)
            {
                OnSupervisionItemChanged(new SupervisionChangeEventArgs(info.AgentId, SupervisionDataClass.Agent, SupervisionRefreshType.Parameter | SupervisionRefreshType.Realtime));
            }
            else
            {
                OnSupervisionItemAdded(new SupervisionEventArgs(info.AgentId, SupervisionDataClass.Agent));
            }
        }

        /// <summary>
        /// Overridable processing routines for <see cref="AgentReady">AgentReady</see> event.
        /// </summary>
        protected override void AgentReady(ZalriRex.Data.AgentReady info)
        {

            // toUpdate records whether the agent was known before the event. If it was not, no
            // agent notice is raised at the end.
            bool toUpdate = this.m_AgentList.ContainsKey(info.AgentId);
            // Holds each media's Available flag as it was before the base class applies the event.
            System.Collections.Generic.Dictionary<MediaType, bool> agentState = new System.Collections.Generic.Dictionary<MediaType, bool>();
            if (this.m_AgentList.TryGetValue(info.AgentId, out AgentDescription state1))
            {

                // Undefined and All are skipped. Only media that have an entry in ContactTypeState
                // enter the snapshot.
                foreach (MediaType media in Enum.GetValues(typeof(MediaType)))
                {

                    switch (media)
                    {
                        case MediaType.Undefined:
                        case MediaType.All:
                            break;
                        default:
                            bool stateFlag = false;
                            if (state1.ContactTypeState.TryGetValue(media, out AgentStateMediaItem state))
                            {
                                stateFlag = state.Available;
                                agentState[media] = stateFlag;

                            }
                            break;
                    }

                }
            }


            this.MonitoringLog(string.Format("[AgentReady] - Agent {0} - Media {1} ",
                    info.AgentId,
                    info.Media.ToString()),
                    MonitoringLevel.Information);

            // The base class applies the ready event here, between the two availability readings.
            base.AgentReady(info);


            // After the base call, a media is checked only if it is in the snapshot and its bit is
            // set in info.Media. A media now missing from ContactTypeState reads as not available.
            if (this.m_AgentList.TryGetValue(info.AgentId, out AgentDescription stateAfter))
            {
                foreach (MediaType media in Enum.GetValues(typeof(MediaType)))
                {
                    switch (media)
                    {
                        case MediaType.Undefined:
                        case MediaType.All:
                            break;
                        default:
                            if (agentState.TryGetValue(media, out bool beforeFlag))
                            {
                                bool afterFlag = false;
                                if ((info.Media & media) != 0)
                                {
                                    if (stateAfter.ContactTypeState.TryGetValue(media, out AgentStateMediaItem agentMedia))
                                    {
                                        afterFlag = agentMedia.Available;
                                    }
                                    this.MonitoringLog(string.Format("[AgentReady] - Check agent {0} - Media {1} - Value {2} - Status {3}",
                                        info.AgentId,
                                        media.ToString(),
                                        beforeFlag.ToString(),
                                        afterFlag.ToString()),
                                        MonitoringLevel.Information);

                                    // Only a change from false to true reaches the counter helper,
                                    // with UpdateReadyStatus as the callback for each count it
                                    // adjusts. For example, Telephony going from false to true
                                    // calls SetReadyState once with true.
                                    if (afterFlag != beforeFlag)
                                    {
                                        if (afterFlag)
                                        {
                                            // A counter failure is logged as an error. It does not
                                            // stop the other media from being checked or the final
                                            // notice from being raised.
                                            try
                                            {
                                                stateAfter.AgtCounterHelper.SetReadyState(this.m_AdminAccess, media, true, UpdateReadyStatus);
                                            }
                                            catch (Exception ex)
                                            {
                                                this.MonitoringLog(String.Format("[AgentReady] - Exception when shoot AgentReady for CounterHelper " +
                                                    "- Agent {0} - Exception {1} - Resource Readiness getting to True", info.AgentId, ex.ToString()), MonitoringLevel.Error);
                                            }

                                        }
                                    }
                                }
                            }
                            break;
                    }
                }
            }


            if (toUpdate)
            {
                OnSupervisionItemChanged(new SupervisionChangeEventArgs(info.AgentId, SupervisionDataClass.Agent, SupervisionRefreshType.Parameter | SupervisionRefreshType.Realtime));
            }
        }

        /// <summary>
        /// Callback for the agent counter helper. refreshItem picks the table, teamId is used as
        /// the key in that table, and valueToSum is added to the item's AgentInReady count before a
        /// realtime notice for it. For example, Queues with key Q1 and 1 raises the ready count of
        /// queue Q1 by one.
        /// </summary>
        private void UpdateReadyStatus(DispatcherRefreshItem refreshItem, string teamId, int valueToSum)
        {
            // Refresh items other than Teams, Queues and Inbound are ignored.
            if (refreshItem == DispatcherRefreshItem.Teams)
            {
                TeamDescription team = null;
                this._Team.TryGetValue(teamId, out team);
                // quando non trova l'elemento non deve cambiare il realtime
                if (team != null)
                {
                    team.RealTime.AgentInReady += valueToSum;

                    OnSupervisionItemChanged(new SupervisionChangeEventArgs(teamId, SupervisionDataClass.Team, SupervisionRefreshType.Realtime));
                }
            }
            else if (refreshItem == DispatcherRefreshItem.Queues)
            {
                Queue queue = null;
                // For queues, the teamId parameter carries the queue id.
                this._Queue.TryGetValue(teamId, out queue);
                // quando non trova l'elemento non deve cambiare il realtime
                if (queue != null)
                {
                    queue.RealTime.AgentInReady += valueToSum;

                    OnSupervisionItemChanged(new SupervisionChangeEventArgs(teamId, SupervisionDataClass.Queue, SupervisionRefreshType.Realtime));
                }
            }
            else if (refreshItem == DispatcherRefreshItem.Inbound)
            {
                Inbound inbound = null;
                // For inbound activities, the teamId parameter carries the activity id.
                this._Inbound.TryGetValue(teamId, out inbound);
                // quando non trova l'elemento non deve cambiare il realtime
                if (inbound != null)
                {
                    inbound.RealTime.AgentInReady += valueToSum;
                    OnSupervisionItemChanged(new SupervisionChangeEventArgs(teamId, SupervisionDataClass.Inbound, SupervisionRefreshType.Realtime));
                }
            }


        }

        /// <summary>
        /// Overridable processing routines for <see cref="AgentNotReady">AgentNotReady</see> event.
        /// </summary>
        protected override void AgentNotReady(ZalriRex.Data.AgentNotReady info)
        {

            // Follows the same steps as the ready handler: availability is recorded before the
            // base call and compared after it.
            bool toUpdate = this.m_AgentList.ContainsKey(info.AgentId);
            System.Collections.Generic.Dictionary<MediaType, bool> agentState = new System.Collections.Generic.Dictionary<MediaType, bool>();
            if (this.m_AgentList.TryGetValue(info.AgentId, out AgentDescription state1))
            {

                foreach (MediaType media in Enum.GetValues(typeof(MediaType)))
                {

                    switch (media)
                    {
                        case MediaType.Undefined:
                        case MediaType.All:
                            break;
                        default:
                            {

                                // Only media with an entry in ContactTypeState are recorded.
                                // Undefined and All were excluded by the switch.
                                bool stateFlag = false;
                                if (state1.ContactTypeState.TryGetValue(media, out AgentStateMediaItem state))
                                {
                                    // supponiamo che un agente è not ready se fa down l'estensione per fare logout
                                    stateFlag = state.Available;
                                    agentState[media] = stateFlag;

                                }
                            }
                            break;
                    }

                }

            }

            this.MonitoringLog(string.Format("[AgentNotReady] - Agent {0} - Media {1} ",
                    info.AgentId,
                    info.Media.ToString()),
                    MonitoringLevel.Information);

            // The base class applies the not-ready event here, between the two availability
            // readings.
            base.AgentNotReady(info);

            // A media is checked only if it is in the snapshot and set in info.Media. A missing
            // entry after the base call reads as not available.
            if (this.m_AgentList.TryGetValue(info.AgentId, out AgentDescription stateAfter))
            {

                foreach (MediaType media in Enum.GetValues(typeof(MediaType)))
                {

                    switch (media)
                    {
                        case MediaType.Undefined:
                        case MediaType.All:
                            break;
                        default:
                            {
                                if (agentState.TryGetValue(media, out bool beforeFlag))
                                {
                                    bool afterFlag = false;
                                    if ((info.Media & media) != 0)
                                    {
                                        if (stateAfter.ContactTypeState.TryGetValue(media, out AgentStateMediaItem agentMedia))
                                        {
                                            afterFlag = agentMedia.Available;

                                        }
                                        this.MonitoringLog(string.Format("[AgentNotReady] - Check agent {0} - Media {1} - Value {2} - Status {3}",
                                                info.AgentId,
                                                media.ToString(),
                                                beforeFlag.ToString(),
                                                afterFlag.ToString()),
                                                MonitoringLevel.Information);
                                        // Only a change from true to false calls SetReadyState
                                        // with false, so the counter helper lowers ready counts
                                        // through UpdateReadyStatus.
                                        if (afterFlag != beforeFlag)
                                        {
                                            if (!afterFlag)
                                            {
                                                // A failure is logged as an error and the loop goes
                                                // on with the next media.
                                                try
                                                {
                                                    stateAfter.AgtCounterHelper.SetReadyState(this.m_AdminAccess, media, false, UpdateReadyStatus);
                                                }
                                                catch (Exception ex)
                                                {
                                                    this.MonitoringLog(String.Format("[AgentNotReady] - Exception when shoot AgentNotReady for CounterHelper" +
                                                        " - Agent {0} - Exception {1} - Resource Readiness getting to False", info.AgentId, ex.ToString()), MonitoringLevel.Error);

                                                }

                                            }
                                        }
                                    }
                                }
                            }
                            break;
                    }

                }
            }

            if (toUpdate)
            {
                OnSupervisionItemChanged(new SupervisionChangeEventArgs(info.AgentId, SupervisionDataClass.Agent, SupervisionRefreshType.Parameter | SupervisionRefreshType.Realtime));
            }
        }


        /// <summary>
        /// Overridable processing routines for <see cref="AgentTeamChange">AgentTeamChange</see> event.
        /// </summary>
        protected override void AgentTeamChange(ZalriRex.Data.AgentTeamChange info)
        {
            // The old team list is copied before the base call so it can be compared with the new
            // list afterwards. An unknown agent starts with an empty copy.
            bool toUpdate = this.m_AgentList.ContainsKey(info.AgentId);
            StringCollection agentOldTeams = new StringCollection();
            if (toUpdate)
            {
                agentOldTeams.AddRange(this.m_AgentList[info.AgentId].Parameters.Teams.ToArray());
            }

            base.AgentTeamChange(info);

            bool agentLookUp = this.m_AgentList.TryGetValue(info.AgentId, out AgentDescription agent);

            // Each new team missing from the old list is reported to the counter helper as joined.
            // Teams found in both lists are removed from the copy. For example, old A,B and new
            // B,C reports C as joined, drops B from the copy and leaves A.
            if (agent != null)
            {
                foreach (string teamId in agent.Parameters.Teams)
                {
                    if (!agentOldTeams.Contains(teamId))
                    {
                        agent.AgtCounterHelper.SetTeamState(this.m_AdminAccess, teamId, true, UpdateReadyStatus);
                    }
                    else
                    {
                        agentOldTeams.Remove(teamId);
                    }
                }

                // Whatever is left in the copy are the teams the agent left, and each is reported
                // with false.
                foreach (string teamId in agentOldTeams)
                {
                    agent.AgtCounterHelper.SetTeamState(this.m_AdminAccess, teamId, false, UpdateReadyStatus);
                }
            }
            // The parameter notice is raised even when the agent is not in the list after the base
            // call.
            OnSupervisionItemChanged(new SupervisionChangeEventArgs(info.AgentId, SupervisionDataClass.Agent, SupervisionRefreshType.Parameter));
        }

        /// <summary>
        /// Overridable processing routines for <see cref="AgentSetPauseCodeId">AgentSetPauseCodeId</see> event.
        /// </summary>
        protected override void AgentSetPauseCodeId(ZalriRex.Data.AgentSetPauseCodeId info)
        {
            // The notice carries both parameter and realtime flags and is raised only for agents
            // known before the event.
            bool toUpdate = this.m_AgentList.ContainsKey(info.AgentId);

            base.AgentSetPauseCodeId(info);
            if (toUpdate)
            {
                OnSupervisionItemChanged(new SupervisionChangeEventArgs(info.AgentId, SupervisionDataClass.Agent, SupervisionRefreshType.Parameter | SupervisionRefreshType.Realtime));
            }
        }

        /// <summary>
        /// Overridable processing routines for <see cref="AgentSetWaitingCodeId">AgentSetWaitingCodeId</see> event.
        /// </summary>
        protected override void AgentSetWaitingCodeId(ZalriRex.Data.AgentSetWaitingCodeId info)
        {
            // Unlike the pause code handler, only a realtime notice is raised, and only for agents
            // known before the event.
            bool toUpdate = this.m_AgentList.ContainsKey(info.AgentId);

            base.AgentSetWaitingCodeId(info);
            if (toUpdate)
            {
                OnSupervisionItemChanged(new SupervisionChangeEventArgs(info.AgentId, SupervisionDataClass.Agent, SupervisionRefreshType.Realtime));
            }
        }

        /// <summary>
        /// Overridable processing routines for <see cref="AgentLogout">AgentLogout</see> event.
        /// </summary>
        protected override void AgentLogout(ZalriRex.Data.AgentLogout info)
        {
            // Agents unknown before the logout get no notice at all.
            bool toDelete = this.m_AgentList.ContainsKey(info.AgentId);



            base.AgentLogout(info);

            if (toDelete)
            {
                // If the base call left the agent in the list, a changed notice follows. If the
                // agent was taken out, a removed notice follows instead.
                if (this.m_AgentList.ContainsKey(info.AgentId))
                {
                    OnSupervisionItemChanged(new SupervisionChangeEventArgs(info.AgentId, SupervisionDataClass.Agent, SupervisionRefreshType.Parameter | SupervisionRefreshType.Realtime));
                }
                else
                {
                    OnSupervisionItemRemoved(new SupervisionEventArgs(info.AgentId, SupervisionDataClass.Agent));
                }
            }
        }

        #endregion

    }
}
