/*
 * Builds typed event objects from field values and broadcasts each one through ShipTo to every
 * pool registered in m_QueueProcessing, in the list's sorted key order. Most events have three
 * overloads. One takes an explicit eventId. One omits it and either forwards 0 or leaves EventId
 * unassigned. One takes a prebuilt object and only broadcasts it. Only the typed
 * AgentSoftphoneNetworkInfo overload routes differently. A SortedList enumerator throws
 * InvalidOperationException when the list changes during enumeration, so AddCallbackQueue must not
 * run while events are being shipped.
 */
using System;
using ZalriRex.Tools;

namespace ZalriRex.Data
{
    public partial class EventShipping
    {
        /// <summary>
        /// Enqueue a new AgentReady event.
        /// </summary>
        /// <param name="UTCDateTime">Date and time at UTC timezone.</param>
        /// <param name="TimezoneOffset">Timezone offset from Universal Time.</param>
        /// <param name="SiteId">The EventSender site identifier.</param>
        /// <param name="ServerId">The EventSender server identifier.</param>
        /// <param name="AgentId">The agent identifier.</param>
        /// <param name="media">The media type where the agent is ready.</param>
        public void AgentReady(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId, string AgentId, MediaType media, string teamId)
        {
            // Copies every argument into a new AgentReady, including media and teamId, and
            // broadcasts it here. It does not call AgentReady(AgentReady), so a change made to
            // that overload does not affect this path.
            AgentReady dataInfo = new AgentReady();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.AgentId = AgentId;
            dataInfo.Media = media;
            dataInfo.TeamId = teamId;

            // Pools are visited in SortedList key order. For example, with ids "Reporting" and
            // "Supervisor" registered, the Reporting pool is handed the event first.
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }


        /// <summary>
        /// Same copy as the eventId overload, except that EventId is set to 0 explicitly. It also
        /// runs its own broadcast loop instead of delegating.
        /// </summary>
        public void AgentReady(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId, string AgentId, MediaType media, string teamId)
        {
            AgentReady dataInfo = new AgentReady();
            dataInfo.EventId = 0;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.AgentId = AgentId;
            dataInfo.Media = media;
            dataInfo.TeamId = teamId;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Broadcasts a caller-built AgentReady without filling or checking any field. A null
        /// argument is passed on to ShipTo unchanged.
        /// </summary>
        public void AgentReady(AgentReady dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Writes EventId 0 and the softphone quality figures but never sets SoftphoneIntermediate.
        /// It loops over all pools itself, so the intermediate routing in the typed overload is
        /// never applied to it.
        /// </summary>
        public void AgentSoftphoneNetworkInfo(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId, string AgentId, string contactId, string sessionId, int qualityLevel, int avgInputBitRate, int avgOutputBitRate, int avgJitter, int maxJitter, int avgLoss, int maxLoss)
        {
            AgentSoftphoneNetworkInfo dataInfo = new AgentSoftphoneNetworkInfo();
            dataInfo.EventId = 0;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.AgentId = AgentId;
            dataInfo.ContactId = contactId;
            dataInfo.SoftphoneSessionId = sessionId;
            dataInfo.SoftphoneQualityLevel = qualityLevel;
            dataInfo.SoftphoneAvgInputBitRate = avgInputBitRate;
            dataInfo.SoftphoneAvgOutputBitRate = avgOutputBitRate;
            dataInfo.SoftphoneAvgJitter = avgJitter;
            dataInfo.SoftphoneMaxJitter = maxJitter;
            dataInfo.SoftphoneAvgLoss = avgLoss;
            dataInfo.SoftphoneMaxLoss = maxLoss;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Also copies the intermediate flag into SoftphoneIntermediate, but still broadcasts
        /// inline. A sample built here with intermediate true therefore reaches every pool, not
        /// just Supervisor, because the typed overload's check is never run.
        /// </summary>
        public void AgentSoftphoneNetworkInfo(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId, string AgentId, string contactId, string sessionId, int qualityLevel,
            int avgInputBitRate, int avgOutputBitRate, int avgJitter, int maxJitter, int avgLoss, int maxLoss, bool intermediate)
        {
            AgentSoftphoneNetworkInfo dataInfo = new AgentSoftphoneNetworkInfo();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.AgentId = AgentId;
            dataInfo.ContactId = contactId;
            dataInfo.SoftphoneSessionId = sessionId;
            dataInfo.SoftphoneQualityLevel = qualityLevel;
            dataInfo.SoftphoneAvgInputBitRate = avgInputBitRate;
            dataInfo.SoftphoneAvgOutputBitRate = avgOutputBitRate;
            dataInfo.SoftphoneAvgJitter = avgJitter;
            dataInfo.SoftphoneMaxJitter = maxJitter;
            dataInfo.SoftphoneAvgLoss = avgLoss;
            dataInfo.SoftphoneMaxLoss = maxLoss;
            dataInfo.SoftphoneIntermediate = intermediate;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        public void AgentSoftphoneNetworkInfo(AgentSoftphoneNetworkInfo dataInfo)
        {
            // Non-intermediate samples go to every pool. Intermediate samples go to the Supervisor
            // pool alone. For example, with Reporting and Supervisor registered, an intermediate
            // sample reaches only Supervisor.
            if (!dataInfo.SoftphoneIntermediate)
            {
                foreach (string id in m_QueueProcessing.Keys)
                {
                    ShipTo(id, dataInfo);
                }
            }
            else
            {
                // ShipTo indexes m_QueueProcessing directly. If no pool is registered under
                // "Supervisor", this throws KeyNotFoundException, which ShipTo does not catch, so
                // that pool has to be registered before intermediate samples arrive here.
                ShipTo("Supervisor", dataInfo);
            }
        }

        /// <summary>
        /// Builds an AgentNotReady from the header fields and media. Unlike AgentReady it has no
        /// team id. It broadcasts inline rather than through AgentNotReady(AgentNotReady).
        /// </summary>
        public void AgentNotReady(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId, string AgentId, MediaType media)
        {
            AgentNotReady dataInfo = new AgentNotReady();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.AgentId = AgentId;
            dataInfo.Media = media;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Identical to the overload above except that EventId is written as 0. It has its own loop
        /// as well.
        /// </summary>
        public void AgentNotReady(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId, string AgentId, MediaType media)
        {
            AgentNotReady dataInfo = new AgentNotReady();
            dataInfo.EventId = 0;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.AgentId = AgentId;
            dataInfo.Media = media;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Broadcasts a prebuilt AgentNotReady to each registered pool, leaving every field as
        /// supplied.
        /// </summary>
        public void AgentNotReady(AgentNotReady dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Copies the roles, extension and IP address, then hands the object to
        /// AgentLogin(AgentLogin). Every login path therefore ends in that one broadcast.
        /// </summary>
        public void AgentLogin(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId, string AgentId, UserRoles userRoles, string extension, string ipAddress)
        {
            AgentLogin dataInfo = new AgentLogin();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.AgentId = AgentId;
            dataInfo.UserRoles = userRoles;
            dataInfo.IpAddress = ipAddress;
            dataInfo.Extension = extension;

            AgentLogin(dataInfo);
        }

        /// <summary>
        /// Forwards with eventId 0. The call chain runs from this overload to the eventId overload
        /// and then to the typed one.
        /// </summary>
        public void AgentLogin(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId, string AgentId, UserRoles userRoles, string extension, string ipAddress)
        {
            AgentLogin(0, UTCDateTime, TimezoneOffset, SiteId, ServerId, AgentId, userRoles, extension, ipAddress);
        }

        /// <summary>
        /// Last step of the login chain: enqueues the object on each pool through ShipTo.
        /// </summary>
        public void AgentLogin(AgentLogin dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Adds the contact id to the usual site, server and agent fields, then delegates to the
        /// typed overload.
        /// </summary>
        public void AgentActiveContact(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId, string AgentId, string contactId)
        {
            AgentActiveContact dataInfo = new AgentActiveContact();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.AgentId = AgentId;
            dataInfo.ContactId = contactId;

            AgentActiveContact(dataInfo);
        }

        /// <summary>
        /// Passes 0 as eventId to the overload above, which in turn calls the typed overload.
        /// </summary>
        public void AgentActiveContact(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId, string AgentId, string contactId)
        {
            AgentActiveContact(0, UTCDateTime, TimezoneOffset, SiteId, ServerId, AgentId, contactId);
        }

        /// <summary>
        /// Shared broadcast step for both field-based AgentActiveContact overloads.
        /// </summary>
        public void AgentActiveContact(AgentActiveContact dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// clientRoles is stored as a plain int and is not mapped or validated before the object
        /// goes to the typed overload.
        /// </summary>
        public void AgentClientRoles(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId, string AgentId, int clientRoles)
        {
            AgentClientRoles dataInfo = new AgentClientRoles();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.AgentId = AgentId;
            dataInfo.ClientRoles = clientRoles;

            AgentClientRoles(dataInfo);
        }

        /// <summary>
        /// Forwards with eventId 0 to the overload above.
        /// </summary>
        public void AgentClientRoles(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId, string AgentId, int clientRoles)
        {
            AgentClientRoles(0, UTCDateTime, TimezoneOffset, SiteId, ServerId, AgentId, clientRoles);
        }

        /// <summary>
        /// Broadcast step reached by both AgentClientRoles field overloads.
        /// </summary>
        public void AgentClientRoles(AgentClientRoles dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Carries only the header fields and agent id. It broadcasts inline rather than through
        /// AgentLogout(AgentLogout).
        /// </summary>
        public void AgentLogout(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId, string AgentId)
        {
            AgentLogout dataInfo = new AgentLogout();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.AgentId = AgentId;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Repeats the header copy with EventId set to 0 and broadcasts in its own loop.
        /// </summary>
        public void AgentLogout(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId, string AgentId)
        {
            AgentLogout dataInfo = new AgentLogout();
            dataInfo.EventId = 0;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.AgentId = AgentId;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Broadcasts a prebuilt AgentLogout unchanged to each pool.
        /// </summary>
        public void AgentLogout(AgentLogout dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Carries both the contact id and the team id of the dialing agent, and is shipped inline.
        /// </summary>
        public void AgentDialing(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId, string AgentId, string contactId, string teamId)
        {
            AgentDialing dataInfo = new AgentDialing();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.AgentId = AgentId;
            dataInfo.ContactId = contactId;
            dataInfo.TeamId = teamId;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// EventId is set to 0 explicitly. The rest matches the eventId overload, including its
        /// separate loop.
        /// </summary>
        public void AgentDialing(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId, string AgentId, string contactId, string teamId)
        {
            AgentDialing dataInfo = new AgentDialing();
            dataInfo.EventId = 0;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.AgentId = AgentId;
            dataInfo.ContactId = contactId;
            dataInfo.TeamId = teamId;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Broadcasts a prebuilt AgentDialing to every registered pool.
        /// </summary>
        public void AgentDialing(AgentDialing dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Records the agent and the contact involved, then broadcasts inline.
        /// </summary>
        public void AgentUnreachable(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId, string AgentId, string contactId)
        {
            AgentUnreachable dataInfo = new AgentUnreachable();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.AgentId = AgentId;
            dataInfo.ContactId = contactId;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// EventId 0 variant. It builds its own object rather than forwarding.
        /// </summary>
        public void AgentUnreachable(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId, string AgentId, string contactId)
        {
            AgentUnreachable dataInfo = new AgentUnreachable();
            dataInfo.EventId = 0;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.AgentId = AgentId;
            dataInfo.ContactId = contactId;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Typed broadcast for AgentUnreachable. The two field overloads do not pass through here.
        /// </summary>
        public void AgentUnreachable(AgentUnreachable dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// pauseReasonId is stored in PauseReasonId, and the object then goes to the typed overload
        /// for broadcasting.
        /// </summary>
        public void AgentSetPauseCodeId(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId, string AgentId, string pauseReasonId)
        {
            AgentSetPauseCodeId dataInfo = new AgentSetPauseCodeId();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.AgentId = AgentId;
            dataInfo.PauseReasonId = pauseReasonId;

            AgentSetPauseCodeId(dataInfo);
        }

        /// <summary>
        /// Forwards with eventId 0, so this chain ends in AgentSetPauseCodeId(AgentSetPauseCodeId).
        /// </summary>
        public void AgentSetPauseCodeId(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId, string AgentId, string pauseReasonId)
        {
            AgentSetPauseCodeId(0, UTCDateTime, TimezoneOffset, SiteId, ServerId, AgentId, pauseReasonId);
        }

        /// <summary>
        /// Single broadcast point for pause-code events.
        /// </summary>
        public void AgentSetPauseCodeId(AgentSetPauseCodeId dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// reasonId is stored in ReasonId, then the object is delegated to the typed overload.
        /// </summary>
        public void AgentSetWaitingCodeId(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId, string AgentId, string reasonId)
        {
            AgentSetWaitingCodeId dataInfo = new AgentSetWaitingCodeId();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.AgentId = AgentId;
            dataInfo.ReasonId = reasonId;

            AgentSetWaitingCodeId(dataInfo);
        }

        /// <summary>
        /// Forwards with eventId 0 to the overload above.
        /// </summary>
        public void AgentSetWaitingCodeId(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId, string AgentId, string reasonId)
        {
            AgentSetWaitingCodeId(0, UTCDateTime, TimezoneOffset, SiteId, ServerId, AgentId, reasonId);
        }

        /// <summary>
        /// Broadcast point reached by both waiting-code field overloads.
        /// </summary>
        public void AgentSetWaitingCodeId(AgentSetWaitingCodeId dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// teamId becomes TeamId, and the object is passed to AgentTeamChange(AgentTeamChange).
        /// </summary>
        public void AgentTeamChange(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId, string AgentId, string teamId)
        {
            AgentTeamChange dataInfo = new AgentTeamChange();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.AgentId = AgentId;
            dataInfo.TeamId = teamId;

            AgentTeamChange(dataInfo);
        }

        /// <summary>
        /// Uses 0 as eventId and reuses the eventId overload.
        /// </summary>
        public void AgentTeamChange(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId, string AgentId, string teamId)
        {
            AgentTeamChange(0, UTCDateTime, TimezoneOffset, SiteId, ServerId, AgentId, teamId);
        }

        /// <summary>
        /// Broadcasts the team change to each pool.
        /// </summary>
        public void AgentTeamChange(AgentTeamChange dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Copies the header, agent and contact ids, then delegates to the typed overload, as the
        /// other Monitor* methods do.
        /// </summary>
        public void MonitorWarning(long eventId, DateTime uTCDateTime, TimeSpan timezoneOffset, string siteId,
            string serverId, string agentId, string contactId)
        {
            MonitorWarning dataInfo = new MonitorWarning();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = uTCDateTime;
            dataInfo.TimezoneOffset = timezoneOffset;
            dataInfo.SiteId = siteId;
            dataInfo.ServerId = serverId;
            dataInfo.AgentId = agentId;
            dataInfo.ContactId = contactId;

            MonitorWarning(dataInfo);
        }

        /// <summary>
        /// Forwards with eventId 0.
        /// </summary>
        public void MonitorWarning(DateTime uTCDateTime, TimeSpan timezoneOffset, string siteId,
            string serverId, string agentId, string contactId)
        {
            MonitorWarning(0, uTCDateTime, timezoneOffset, siteId, serverId, agentId, contactId);
        }

        /// <summary>
        /// Broadcast step for MonitorWarning.
        /// </summary>
        public void MonitorWarning(MonitorWarning dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Two agent ids are carried: agentId in AgentId and spiedAgentId in SpiedAgentId, along
        /// with the contact id.
        /// </summary>
        public void MonitorStart(long eventId, DateTime uTCDateTime, TimeSpan timezoneOffset, string siteId,
            string serverId, string agentId, string contactId, string spiedAgentId)
        {
            MonitorStart dataInfo = new MonitorStart();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = uTCDateTime;
            dataInfo.TimezoneOffset = timezoneOffset;
            dataInfo.SiteId = siteId;
            dataInfo.ServerId = serverId;
            dataInfo.AgentId = agentId;
            dataInfo.ContactId = contactId;
            dataInfo.SpiedAgentId = spiedAgentId;

            MonitorStart(dataInfo);
        }

        /// <summary>
        /// Forwards with eventId 0 to the overload above.
        /// </summary>
        public void MonitorStart(DateTime uTCDateTime, TimeSpan timezoneOffset, string siteId,
            string serverId, string agentId, string contactId, string spiedAgentId)
        {
            MonitorStart(0, uTCDateTime, timezoneOffset, siteId, serverId, agentId, contactId, spiedAgentId);
        }

        /// <summary>
        /// Broadcasts MonitorStart to every registered pool.
        /// </summary>
        public void MonitorStart(MonitorStart dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Has no contact or spied-agent id. Only the header fields and agentId are set before
        /// delegating.
        /// </summary>
        public void MonitorEnd(long eventId, DateTime uTCDateTime, TimeSpan timezoneOffset, string siteId,
            string serverId, string agentId)
        {
            MonitorEnd dataInfo = new MonitorEnd();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = uTCDateTime;
            dataInfo.TimezoneOffset = timezoneOffset;
            dataInfo.SiteId = siteId;
            dataInfo.ServerId = serverId;
            dataInfo.AgentId = agentId;

            MonitorEnd(dataInfo);
        }

        /// <summary>
        /// Forwards with eventId 0.
        /// </summary>
        public void MonitorEnd(DateTime uTCDateTime, TimeSpan timezoneOffset, string siteId,
            string serverId, string agentId)
        {
            MonitorEnd(0, uTCDateTime, timezoneOffset, siteId, serverId, agentId);
        }

        /// <summary>
        /// Broadcast step for MonitorEnd.
        /// </summary>
        public void MonitorEnd(MonitorEnd dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Stores the listening agent in AgentId and the listened-to agent in SpiedAgentId. It has
        /// no contact id.
        /// </summary>
        public void VoiceListeningStart(long eventId, DateTime uTCDateTime, TimeSpan timezoneOffset, string siteId,
            string serverId, string agentId, string spiedAgentId)
        {
            VoiceListeningStart dataInfo = new VoiceListeningStart();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = uTCDateTime;
            dataInfo.TimezoneOffset = timezoneOffset;
            dataInfo.SiteId = siteId;
            dataInfo.ServerId = serverId;
            dataInfo.AgentId = agentId;
            dataInfo.SpiedAgentId = spiedAgentId;

            VoiceListeningStart(dataInfo);
        }

        /// <summary>
        /// Forwards with eventId 0.
        /// </summary>
        public void VoiceListeningStart(DateTime uTCDateTime, TimeSpan timezoneOffset, string siteId,
            string serverId, string agentId, string spiedAgentId)
        {
            VoiceListeningStart(0, uTCDateTime, timezoneOffset, siteId, serverId, agentId, spiedAgentId);
        }

        /// <summary>
        /// Broadcasts VoiceListeningStart.
        /// </summary>
        public void VoiceListeningStart(VoiceListeningStart dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Only the header fields and agentId are set. The spied agent is not repeated on stop.
        /// </summary>
        public void VoiceListeningStop(long eventId, DateTime uTCDateTime, TimeSpan timezoneOffset, string siteId,
            string serverId, string agentId)
        {
            VoiceListeningStop dataInfo = new VoiceListeningStop();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = uTCDateTime;
            dataInfo.TimezoneOffset = timezoneOffset;
            dataInfo.SiteId = siteId;
            dataInfo.ServerId = serverId;
            dataInfo.AgentId = agentId;

            VoiceListeningStop(dataInfo);
        }

        /// <summary>
        /// Forwards with eventId 0.
        /// </summary>
        public void VoiceListeningStop(DateTime uTCDateTime, TimeSpan timezoneOffset, string siteId,
            string serverId, string agentId)
        {
            VoiceListeningStop(0, uTCDateTime, timezoneOffset, siteId, serverId, agentId);
        }

        /// <summary>
        /// Broadcasts VoiceListeningStop.
        /// </summary>
        public void VoiceListeningStop(VoiceListeningStop dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Uses the same field layout as VoiceListeningStart, with AgentId and SpiedAgentId, and
        /// delegates to the typed overload.
        /// </summary>
        public void ViewScreenStart(long eventId, DateTime uTCDateTime, TimeSpan timezoneOffset, string siteId,
            string serverId, string agentId, string spiedAgentId)
        {
            ViewScreenStart dataInfo = new ViewScreenStart();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = uTCDateTime;
            dataInfo.TimezoneOffset = timezoneOffset;
            dataInfo.SiteId = siteId;
            dataInfo.ServerId = serverId;
            dataInfo.AgentId = agentId;
            dataInfo.SpiedAgentId = spiedAgentId;

            ViewScreenStart(dataInfo);
        }

        /// <summary>
        /// Forwards with eventId 0.
        /// </summary>
        public void ViewScreenStart(DateTime uTCDateTime, TimeSpan timezoneOffset, string siteId,
            string serverId, string agentId, string spiedAgentId)
        {
            ViewScreenStart(0, uTCDateTime, timezoneOffset, siteId, serverId, agentId, spiedAgentId);
        }

        /// <summary>
        /// Broadcasts ViewScreenStart.
        /// </summary>
        public void ViewScreenStart(ViewScreenStart dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Sets only the header fields and agentId before delegating.
        /// </summary>
        public void ViewScreenStop(long eventId, DateTime uTCDateTime, TimeSpan timezoneOffset, string siteId,
            string serverId, string agentId)
        {
            ViewScreenStop dataInfo = new ViewScreenStop();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = uTCDateTime;
            dataInfo.TimezoneOffset = timezoneOffset;
            dataInfo.SiteId = siteId;
            dataInfo.ServerId = serverId;
            dataInfo.AgentId = agentId;

            ViewScreenStop(dataInfo);
        }

        /// <summary>
        /// Forwards with eventId 0.
        /// </summary>
        public void ViewScreenStop(DateTime uTCDateTime, TimeSpan timezoneOffset, string siteId,
            string serverId, string agentId)
        {
            ViewScreenStop(0, uTCDateTime, timezoneOffset, siteId, serverId, agentId);
        }

        /// <summary>
        /// Broadcasts ViewScreenStop.
        /// </summary>
        public void ViewScreenStop(ViewScreenStop dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// requestorSup is stored in RequestorSup next to the agent id, then the typed overload
        /// broadcasts the object.
        /// </summary>
        public void AddRecordingRequest(long eventId, DateTime uTCDateTime, TimeSpan timezoneOffset, string siteId, string serverId, string agentId, string requestorSup)
        {
            AddRecordingRequest dataInfo = new AddRecordingRequest();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = uTCDateTime;
            dataInfo.TimezoneOffset = timezoneOffset;
            dataInfo.SiteId = siteId;
            dataInfo.ServerId = serverId;
            dataInfo.AgentId = agentId;
            dataInfo.RequestorSup = requestorSup;

            AddRecordingRequest(dataInfo);
        }

        /// <summary>
        /// Forwards with eventId 0.
        /// </summary>
        public void AddRecordingRequest(DateTime uTCDateTime, TimeSpan timezoneOffset, string siteId, string serverId, string agentId, string requestorSup)
        {
            AddRecordingRequest(0, uTCDateTime, timezoneOffset, siteId, serverId, agentId, requestorSup);
        }

        /// <summary>
        /// Broadcasts AddRecordingRequest.
        /// </summary>
        public void AddRecordingRequest(AddRecordingRequest dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Has the same field set as AddRecordingRequest, sent as a RemoveRecordingRequest through
        /// the typed overload.
        /// </summary>
        public void RemoveRecordingRequest(long eventId, DateTime uTCDateTime, TimeSpan timezoneOffset, string siteId, string serverId, string agentId, string requestorSup)
        {
            RemoveRecordingRequest dataInfo = new RemoveRecordingRequest();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = uTCDateTime;
            dataInfo.TimezoneOffset = timezoneOffset;
            dataInfo.SiteId = siteId;
            dataInfo.ServerId = serverId;
            dataInfo.AgentId = agentId;
            dataInfo.RequestorSup = requestorSup;

            RemoveRecordingRequest(dataInfo);
        }

        /// <summary>
        /// Forwards with eventId 0.
        /// </summary>
        public void RemoveRecordingRequest(DateTime uTCDateTime, TimeSpan timezoneOffset, string siteId, string serverId, string agentId, string requestorSup)
        {
            RemoveRecordingRequest(0, uTCDateTime, timezoneOffset, siteId, serverId, agentId, requestorSup);
        }

        /// <summary>
        /// Broadcasts RemoveRecordingRequest.
        /// </summary>
        public void RemoveRecordingRequest(RemoveRecordingRequest dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Has no agent id. The contact id and AmdId identify the detection. This overload
        /// broadcasts inline.
        /// </summary>
        public void AnswerMachineDetectionStart(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId, string ContactId, string AmdId)
        {
            AnswerMachineDetectionStart dataInfo = new AnswerMachineDetectionStart();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;
            dataInfo.AmdId = AmdId;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Forwards with eventId 0 to the overload above, which loops itself, so the typed overload
        /// is not used on this path.
        /// </summary>
        public void AnswerMachineDetectionStart(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId, string ContactId, string AmdId)
        {
            AnswerMachineDetectionStart(0, UTCDateTime, TimezoneOffset, SiteId, ServerId, ContactId, AmdId);
        }

        /// <summary>
        /// Broadcasts a prebuilt AnswerMachineDetectionStart.
        /// </summary>
        public void AnswerMachineDetectionStart(AnswerMachineDetectionStart dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Adds the description text and the AmdResult to the contact and AmdId fields, then
        /// broadcasts inline.
        /// </summary>
        public void AnswerMachineInfo(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId, string ContactId, string AmdId, string description, AmdResult amdResult)
        {
            AnswerMachineInfo dataInfo = new AnswerMachineInfo();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;
            dataInfo.Description = description;
            dataInfo.AmdResult = amdResult;
            dataInfo.AmdId = AmdId;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// EventId is never assigned here, so it keeps whatever value the AnswerMachineInfo type
        /// gives it when constructed.
        /// </summary>
        public void AnswerMachineInfo(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId, string ContactId, string AmdId, string description, AmdResult amdResult)
        {
            AnswerMachineInfo dataInfo = new AnswerMachineInfo();
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;
            dataInfo.Description = description;
            dataInfo.AmdResult = amdResult;
            dataInfo.AmdId = AmdId;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Broadcasts a prebuilt AnswerMachineInfo.
        /// </summary>
        public void AnswerMachineInfo(AnswerMachineInfo dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Unlike the other producers, this method creates the contact id itself. It builds a
        /// ConactId event, ships it, and returns the new id.
        /// </summary>
        public string ContactId(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId)
        {
            ConactId dataInfo = new ConactId();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            // Guid format "N" gives 32 hex digits with no hyphens or braces, so each returned id
            // is a fresh 32-character string.
            dataInfo.ContactId = System.Guid.NewGuid().ToString("N");

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }

            // The caller receives the same id that was placed in the shipped event, so later
            // events for this contact can reuse it.
            return dataInfo.ContactId;
        }

        /// <summary>
        /// EventId is not assigned. The new contact id is generated the same way as in the eventId
        /// overload.
        /// </summary>
        public string ContactId(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId)
        {
            ConactId dataInfo = new ConactId();
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = System.Guid.NewGuid().ToString("N");

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }

            return dataInfo.ContactId;
        }

        /// <summary>
        /// Any ContactId already in dataInfo is overwritten with a new Guid before broadcasting,
        /// and that new value is returned.
        /// </summary>
        public string ContactId(ConactId dataInfo)
        {
            dataInfo.ContactId = System.Guid.NewGuid().ToString("N");

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }

            return dataInfo.ContactId;
        }

        /// <summary>
        /// Copies the routing data (destination, originator, UUI, activity, campaign, recording and
        /// thread ids) and lets the typed overload broadcast.
        /// </summary>
        public void PhoneContactOffered(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, MediaType ContactType, string destination, string originator, string uui, string activityId, string lowLevelInfo, string campaignId, string recordingId, string threadId)
        {
            PhoneContactOffered dataInfo = new PhoneContactOffered();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;
            dataInfo.ContactType = ContactType;
            dataInfo.Destination = destination;
            dataInfo.Originator = originator;
            dataInfo.UUI = uui;
            dataInfo.ActivityId = activityId;
            dataInfo.LowLevelInfo = lowLevelInfo;
            dataInfo.CampaignId = campaignId;
            dataInfo.RecordingId = recordingId;
            dataInfo.ThreadId = threadId;

            PhoneContactOffered(dataInfo);
        }

        /// <summary>
        /// Forwards with eventId 0, keeping the parameter order unchanged.
        /// </summary>
        public void PhoneContactOffered(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, MediaType ContactType, string destination, string originator, string uui, string activityId, string lowLevelInfo, string campaignId, string recordingId, string threadId)
        {
            PhoneContactOffered(0, UTCDateTime, TimezoneOffset, SiteId, ServerId, ContactId,
                ContactType, destination, originator, uui, activityId, lowLevelInfo, campaignId, recordingId, threadId);
        }

        /// <summary>
        /// Broadcasts PhoneContactOffered.
        /// </summary>
        public void PhoneContactOffered(PhoneContactOffered dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Sets only the header fields and the contact id, and broadcasts inline.
        /// </summary>
        public void PhoneContactAccepted(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId)
        {
            PhoneContactAccepted dataInfo = new PhoneContactAccepted();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// EventId is left unassigned and keeps the type's initial value. It builds and broadcasts
        /// its own object.
        /// </summary>
        public void PhoneContactAccepted(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId)
        {
            PhoneContactAccepted dataInfo = new PhoneContactAccepted();
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Broadcasts a prebuilt PhoneContactAccepted.
        /// </summary>
        public void PhoneContactAccepted(PhoneContactAccepted dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Uses the same layout as PhoneContactAccepted: header fields and contact id, shipped
        /// inline.
        /// </summary>
        public void PhoneContactConnected(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId)
        {
            PhoneContactConnected dataInfo = new PhoneContactConnected();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }



        }

        /// <summary>
        /// EventId is left unassigned. Otherwise this matches the overload above.
        /// </summary>
        public void PhoneContactConnected(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId)
        {
            PhoneContactConnected dataInfo = new PhoneContactConnected();
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Broadcasts a prebuilt PhoneContactConnected.
        /// </summary>
        public void PhoneContactConnected(PhoneContactConnected dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }



        }

        /// <summary>
        /// Copies twenty arguments, adding the dialing mode, locked flag, dial reason,
        /// enqueued-callback flag and rebooted id to the offered-call fields. The parameter list
        /// places dialReason before enqueuedCallback.
        /// </summary>
        public void PhoneContactDialing(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId,
            string ServerId, string ContactId, MediaType ContactType, string destination, string originator, string uui, string activityId, string lowLevelInfo, string campaignId, string recordingId, OutboundMode dialingMode, bool lockedDialing, int dialReason, bool enqueuedCallback, string rebootedId, string threadId)
        {
            PhoneContactDialing dataInfo = new PhoneContactDialing();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;
            dataInfo.ContactType = ContactType;
            dataInfo.Destination = destination;
            dataInfo.Originator = originator;
            dataInfo.UUI = uui;
            dataInfo.ActivityId = activityId;
            dataInfo.LowLevelInfo = lowLevelInfo;
            dataInfo.CampaignId = campaignId;
            dataInfo.RecordingId = recordingId;
            dataInfo.DialingMode = dialingMode;
            dataInfo.LockedDialing = lockedDialing;
            dataInfo.EnqueuedCallback = enqueuedCallback;
            dataInfo.RebootedId = rebootedId;
            dataInfo.DialReason = dialReason;
            dataInfo.ThreadId = threadId;

            PhoneContactDialing(dataInfo);
        }

        /// <summary>
        /// Forwards with eventId 0. Arguments are passed positionally, so a new parameter must be
        /// added in the same place in both signatures.
        /// </summary>
        public void PhoneContactDialing(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId,
            string ServerId, string ContactId, MediaType ContactType, string destination, string originator, string uui, string activityId, string lowLevelInfo, string campaignId,
            string recordingId, OutboundMode dialingMode, bool lockedDialing, int dialReason, bool enqueuedCallback, string rebootedId, string threadId)
        {
            PhoneContactDialing(0, UTCDateTime, TimezoneOffset, SiteId, ServerId, ContactId, ContactType, destination,
                originator, uui, activityId, lowLevelInfo, campaignId, recordingId, dialingMode, lockedDialing, dialReason, enqueuedCallback, rebootedId, threadId);
        }

        /// <summary>
        /// Broadcasts PhoneContactDialing.
        /// </summary>
        public void PhoneContactDialing(PhoneContactDialing dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }



        }

        /// <summary>
        /// Sets the header fields and contact id, then broadcasts inline.
        /// </summary>
        public void PhoneContactRinging(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId)
        {
            PhoneContactRinging dataInfo = new PhoneContactRinging();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// EventId is left unassigned. It has a separate loop.
        /// </summary>
        public void PhoneContactRinging(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId)
        {
            PhoneContactRinging dataInfo = new PhoneContactRinging();
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Broadcasts a prebuilt PhoneContactRinging.
        /// </summary>
        public void PhoneContactRinging(PhoneContactRinging dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Stores the device description and an integer role with the contact id, then delegates to
        /// the typed overload.
        /// </summary>
        public void PhoneContactReconnect(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId,
            string ServerId, string contactId, string deviceDescription, int role)
        {
            PhoneContactReconnect dataInfo = new PhoneContactReconnect();
            dataInfo.ContactId = contactId;
            dataInfo.EventId = eventId;
            dataInfo.ServerId = ServerId;
            dataInfo.SiteId = SiteId;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.DeviceDescription = deviceDescription;
            dataInfo.Role = role;

            PhoneContactReconnect(dataInfo);

        }

        /// <summary>
        /// Forwards with eventId 0.
        /// </summary>
        public void PhoneContactReconnect(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId,
            string ServerId, string contactId, string deviceDescription, int role)
        {
            PhoneContactReconnect(0, UTCDateTime, TimezoneOffset, SiteId, ServerId, contactId, deviceDescription, role);
        }

        /// <summary>
        /// Broadcasts PhoneContactReconnect.
        /// </summary>
        public void PhoneContactReconnect(PhoneContactReconnect dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// fileName is stored in Filename and counter as a string in Counter before the typed
        /// overload ships the object.
        /// </summary>
        public void RecordingStart(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string siteId,
            string serverId, string contactId, string fileName, string counter)
        {
            RecordingStart dataInfo = new RecordingStart();
            dataInfo.ContactId = contactId;
            dataInfo.EventId = eventId;
            dataInfo.ServerId = serverId;
            dataInfo.SiteId = siteId;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.Filename = fileName;
            dataInfo.Counter = counter;

            RecordingStart(dataInfo);

        }

        /// <summary>
        /// Forwards with eventId 0.
        /// </summary>
        public void RecordingStart(DateTime UTCDateTime, TimeSpan TimezoneOffset, string siteId,
            string serverId, string contactId, string fileName, string counter)
        {
            RecordingStart(0, UTCDateTime, TimezoneOffset, siteId, serverId, contactId, fileName, counter);
        }

        /// <summary>
        /// Broadcasts RecordingStart.
        /// </summary>
        public void RecordingStart(RecordingStart dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Sets only the header fields and contact id, then delegates.
        /// </summary>
        public void RecordingStop(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string siteId,
            string serverId, string contactId)
        {
            RecordingStop dataInfo = new RecordingStop();
            dataInfo.ContactId = contactId;
            dataInfo.EventId = eventId;
            dataInfo.ServerId = serverId;
            dataInfo.SiteId = siteId;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.UTCDateTime = UTCDateTime;

            RecordingStop(dataInfo);

        }

        /// <summary>
        /// Forwards with eventId 0.
        /// </summary>
        public void RecordingStop(DateTime UTCDateTime, TimeSpan TimezoneOffset, string siteId,
            string serverId, string contactId)
        {
            RecordingStop(0, UTCDateTime, TimezoneOffset, siteId, serverId, contactId);
        }

        /// <summary>
        /// Broadcasts RecordingStop.
        /// </summary>
        public void RecordingStop(RecordingStop dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// resourceId is stored in ResourceId alongside the contact id.
        /// </summary>
        public void SetRecordingResourceId(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string siteId,
            string serverId, string contactId, string resourceId)
        {
            SetRecordingResourceId dataInfo = new SetRecordingResourceId();
            dataInfo.ContactId = contactId;
            dataInfo.EventId = eventId;
            dataInfo.ServerId = serverId;
            dataInfo.SiteId = siteId;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.ResourceId = resourceId;

            SetRecordingResourceId(dataInfo);

        }

        /// <summary>
        /// Forwards with eventId 0.
        /// </summary>
        public void SetRecordingResourceId(DateTime UTCDateTime, TimeSpan TimezoneOffset, string siteId,
            string serverId, string contactId, string resourceId)
        {
            SetRecordingResourceId(0, UTCDateTime, TimezoneOffset, siteId, serverId, contactId, resourceId);
        }

        /// <summary>
        /// Broadcasts SetRecordingResourceId.
        /// </summary>
        public void SetRecordingResourceId(SetRecordingResourceId dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// The bool argument is stored in RecordingForbidden, so false is shipped as well as true.
        /// </summary>
        public void SetRecordingForbidden(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string siteId,
            string serverId, string contactId, bool forbidden)
        {
            SetRecordingForbidden dataInfo = new SetRecordingForbidden();
            dataInfo.ContactId = contactId;
            dataInfo.EventId = eventId;
            dataInfo.ServerId = serverId;
            dataInfo.SiteId = siteId;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.RecordingForbidden = forbidden;

            SetRecordingForbidden(dataInfo);

        }

        /// <summary>
        /// Forwards with eventId 0.
        /// </summary>
        public void SetRecordingForbidden(DateTime UTCDateTime, TimeSpan TimezoneOffset, string siteId,
            string serverId, string contactId, bool forbidden)
        {
            SetRecordingForbidden(0, UTCDateTime, TimezoneOffset, siteId, serverId, contactId, forbidden);
        }

        /// <summary>
        /// Broadcasts SetRecordingForbidden.
        /// </summary>
        public void SetRecordingForbidden(SetRecordingForbidden dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Stores the ContactHeldReason with the contact id and broadcasts inline.
        /// </summary>
        public void ContactHeld(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId,
            string ServerId, string ContactId, ContactHeldReason ContactHeldReason)
        {
            ContactHeld dataInfo = new ContactHeld();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;
            dataInfo.ContactHeldReason = ContactHeldReason;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }



        }

        /// <summary>
        /// EventId is left unassigned. It builds and ships its own object.
        /// </summary>
        public void ContactHeld(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId,
            string ServerId, string ContactId, ContactHeldReason ContactHeldReason)
        {
            ContactHeld dataInfo = new ContactHeld();
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;
            dataInfo.ContactHeldReason = ContactHeldReason;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Broadcasts a prebuilt ContactHeld.
        /// </summary>
        public void ContactHeld(ContactHeld dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }



        }

        /// <summary>
        /// Links a contact id to an agent id, then delegates to the typed overload.
        /// </summary>
        public void ContactPreview(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId,
            string ServerId, string contactId, string agentId)
        {
            ContactPreview dataInfo = new ContactPreview();
            dataInfo.AgentId = agentId;
            dataInfo.ContactId = contactId;
            dataInfo.EventId = eventId;
            dataInfo.ServerId = ServerId;
            dataInfo.SiteId = SiteId;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.UTCDateTime = UTCDateTime;

            ContactPreview(dataInfo);

        }

        /// <summary>
        /// Forwards with eventId 0.
        /// </summary>
        public void ContactPreview(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId,
            string ServerId, string contactId, string agentId)
        {
            ContactPreview(0, UTCDateTime, TimezoneOffset, SiteId, ServerId, contactId, agentId);
        }

        /// <summary>
        /// Broadcasts ContactPreview.
        /// </summary>
        public void ContactPreview(ContactPreview dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Records who originated the relation (OriginatorType and OriginatorId) and its
        /// RelationshipType and RelationshipId for the contact.
        /// </summary>
        public void ContactRelationship(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId,
            string ServerId, string contactId, OriginatorType originatorType, string originatorId, RelationTypes relationshipType, string relationshipId)
        {
            ContactRelationship dataInfo = new ContactRelationship();
            dataInfo.ContactId = contactId;
            dataInfo.EventId = eventId;
            dataInfo.ServerId = ServerId;
            dataInfo.SiteId = SiteId;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.OriginatorId = originatorId;
            dataInfo.OriginatorType = originatorType;
            dataInfo.RelationshipId = relationshipId;
            dataInfo.RelationshipType = relationshipType;

            ContactRelationship(dataInfo);

        }

        /// <summary>
        /// Forwards with eventId 0.
        /// </summary>
        public void ContactRelationship(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId,
            string ServerId, string contactId, OriginatorType originatorType, string originatorId, RelationTypes relationshipType, string relationshipId)
        {
            ContactRelationship(0, UTCDateTime, TimezoneOffset, SiteId, ServerId, contactId, originatorType, originatorId, relationshipType, relationshipId);
        }

        /// <summary>
        /// Broadcasts ContactRelationship.
        /// </summary>
        public void ContactRelationship(ContactRelationship dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }




        /// <summary>
        /// Has no mappedReason argument, so MappedReason is set to MappedReason.Undefined.
        /// EndReason stays as the raw int given.
        /// </summary>
        public void ContactDisconnected(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, string originator, DisconnectParty disconnectParty, int endReason)
        {
            ContactDisconnected dataInfo = new ContactDisconnected();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;
            dataInfo.Originator = originator;
            dataInfo.DisconnectParty = disconnectParty;
            dataInfo.EndReason = endReason;
            dataInfo.MappedReason = MappedReason.Undefined;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }

        }
        /// <summary>
        /// Same as above, except that MappedReason comes from the caller.
        /// </summary>
        public void ContactDisconnected(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, string originator, DisconnectParty disconnectParty, int endReason, MappedReason mappedReason)
        {
            ContactDisconnected dataInfo = new ContactDisconnected();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;
            dataInfo.Originator = originator;
            dataInfo.DisconnectParty = disconnectParty;
            dataInfo.EndReason = endReason;
            dataInfo.MappedReason = mappedReason;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }

        }

        /// <summary>
        /// Without eventId and mappedReason: EventId is left unassigned and MappedReason is set to
        /// Undefined.
        /// </summary>
        public void ContactDisconnected(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, string Originator, DisconnectParty disconnectParty, int endReason)
        {
            ContactDisconnected dataInfo = new ContactDisconnected();
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;
            dataInfo.Originator = Originator;
            dataInfo.DisconnectParty = disconnectParty;
            dataInfo.EndReason = endReason;
            dataInfo.MappedReason = MappedReason.Undefined;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }

        }

        /// <summary>
        /// Without eventId but with an explicit mappedReason. EventId is left unassigned.
        /// </summary>
        public void ContactDisconnected(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, string Originator, DisconnectParty disconnectParty, int endReason, MappedReason mappedReason)
        {
            ContactDisconnected dataInfo = new ContactDisconnected();
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;
            dataInfo.Originator = Originator;
            dataInfo.DisconnectParty = disconnectParty;
            dataInfo.EndReason = endReason;
            dataInfo.MappedReason = mappedReason;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }

        }

        /// <summary>
        /// Broadcasts a prebuilt ContactDisconnected. MappedReason is shipped as the caller set it.
        /// </summary>
        public void ContactDisconnected(ContactDisconnected dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }



        }

        /// <summary>
        /// Copies the contact, routing, subject and thread fields, then hands the object to the
        /// typed overload.
        /// </summary>
        public void EMailContactOffered(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId,
    string ServerId, string ContactId, MediaType ContactType, string destination, string originator,
    string activityId, string campaignId, string lowLevelInfo, string subject, string threadId)
        {
            EMailContactOffered dataInfo = new EMailContactOffered();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;
            dataInfo.ContactType = ContactType;
            dataInfo.Destination = destination;
            dataInfo.Originator = originator;
            dataInfo.Subject = subject;
            dataInfo.ActivityId = activityId;
            dataInfo.CampaignId = campaignId;
            dataInfo.ThreadId = threadId;

            EMailContactOffered(dataInfo);



        }

        /// <summary>
        /// Forwards with eventId 0, passing the arguments in the same positional order.
        /// </summary>
        public void EMailContactOffered(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId,
            string ServerId, string ContactId, MediaType ContactType, string destination, string originator,
            string activityId, string campaignId, string lowLevelInfo, string subject, string threadId)
        {
            EMailContactOffered(0, UTCDateTime, TimezoneOffset, SiteId, ServerId, ContactId,
                ContactType, destination, originator, activityId, campaignId, lowLevelInfo, subject, threadId);
        }

        /// <summary>
        /// Broadcasts EMailContactOffered.
        /// </summary>
        public void EMailContactOffered(EMailContactOffered dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Sets the header, routing, activity, campaign and thread fields, and broadcasts inline.
        /// </summary>
        public void ChatContactOffered(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, MediaType ContactType, string destination, string originator, string activityId, string campaignId, string threadId)
        {
            ChatContactOffered dataInfo = new ChatContactOffered();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;
            dataInfo.ContactType = ContactType;
            dataInfo.Destination = destination;
            dataInfo.Originator = originator;
            dataInfo.ActivityId = activityId;
            dataInfo.CampaignId = campaignId;
            dataInfo.ThreadId = threadId;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// EventId is left unassigned. The remaining fields match the overload above.
        /// </summary>
        public void ChatContactOffered(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId,
            string ServerId, string ContactId, MediaType ContactType, string destination, string originator, string activityId, string campaignId, string threadId)
        {
            ChatContactOffered dataInfo = new ChatContactOffered();
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;
            dataInfo.ContactType = ContactType;
            dataInfo.Destination = destination;
            dataInfo.Originator = originator;
            dataInfo.ActivityId = activityId;
            dataInfo.CampaignId = campaignId;
            dataInfo.ThreadId = threadId;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Broadcasts a prebuilt ChatContactOffered.
        /// </summary>
        public void ChatContactOffered(ChatContactOffered dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Stores LangCode with the contact id and broadcasts inline.
        /// </summary>
        public void SetLanguage(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, string LangCode)
        {
            SetLanguage dataInfo = new SetLanguage();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;
            dataInfo.LangCode = LangCode;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// EventId is left unassigned.
        /// </summary>
        public void SetLanguage(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId,
            string ServerId, string ContactId, string LangCode)
        {
            SetLanguage dataInfo = new SetLanguage();
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;
            dataInfo.LangCode = LangCode;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Broadcasts a prebuilt SetLanguage.
        /// </summary>
        public void SetLanguage(SetLanguage dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }
        /// <summary>
        /// Stores customerId in CustomerId and broadcasts inline.
        /// </summary>
        public void SetCustomerId(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, string customerId)
        {
            SetCustomerId dataInfo = new SetCustomerId();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;
            dataInfo.CustomerId = customerId;



            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// EventId is left unassigned.
        /// </summary>
        public void SetCustomerId(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId,
            string ServerId, string ContactId, string customerId)
        {
            SetCustomerId dataInfo = new SetCustomerId();
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;
            dataInfo.CustomerId = customerId;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Broadcasts a prebuilt SetCustomerId.
        /// </summary>
        public void SetCustomerId(SetCustomerId dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }



        }
        /// <summary>
        /// ScreenRecording is stored as a string, exactly as given.
        /// </summary>
        public void SetScreenRecording(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, string screenRecording)
        {
            SetScreenRecording dataInfo = new SetScreenRecording();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;
            dataInfo.ScreenRecording = screenRecording;



            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// EventId is left unassigned.
        /// </summary>
        public void SetScreenRecording(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId,
            string ServerId, string ContactId, string screenRecording)
        {
            SetScreenRecording dataInfo = new SetScreenRecording();
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;
            dataInfo.ScreenRecording = screenRecording;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Broadcasts a prebuilt SetScreenRecording.
        /// </summary>
        public void SetScreenRecording(SetScreenRecording dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }



        }

        /// <summary>
        /// Stores contactListId in ContactListId and broadcasts inline.
        /// </summary>
        public void SetContactListId(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, string contactListId)
        {
            SetContactListId dataInfo = new SetContactListId();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;
            dataInfo.ContactListId = contactListId;



            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// EventId is left unassigned.
        /// </summary>
        public void SetContactListId(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId,
            string ServerId, string ContactId, string contactListId)
        {
            SetContactListId dataInfo = new SetContactListId();
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;
            dataInfo.ContactListId = contactListId;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Broadcasts a prebuilt SetContactListId.
        /// </summary>
        public void SetContactListId(SetContactListId dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }



        }


        /// <summary>
        /// The uui argument is stored in UUI, then the typed overload broadcasts the object.
        /// </summary>
        public void SetUui(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId, string ContactId, string uui)
        {
            SetUui dataInfo = new SetUui();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;
            dataInfo.UUI = uui;

            SetUui(dataInfo);

        }

        /// <summary>
        /// Forwards with eventId 0.
        /// </summary>
        public void SetUui(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId, string ContactId, string uui)
        {
            SetUui(0, UTCDateTime, TimezoneOffset, SiteId, ServerId, ContactId, uui);
        }

        /// <summary>
        /// Broadcasts SetUui.
        /// </summary>
        public void SetUui(SetUui dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Stores the IVR id and the IsPostProcessor flag with the contact id, and broadcasts
        /// inline.
        /// </summary>
        public void StartIVR(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId, string ContactId, string ivrId, bool isPostProcessor)
        {
            StartIVR dataInfo = new StartIVR();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;
            dataInfo.IvrId = ivrId;
            dataInfo.IsPostProcessor = isPostProcessor;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// EventId is left unassigned.
        /// </summary>
        public void StartIVR(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId, string ContactId, string ivrId, bool isPostProcessor)
        {
            StartIVR dataInfo = new StartIVR();
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;
            dataInfo.IvrId = ivrId;
            dataInfo.IsPostProcessor = isPostProcessor;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Broadcasts a prebuilt StartIVR.
        /// </summary>
        public void StartIVR(StartIVR dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }



        }

        /// <summary>
        /// Carries one Property and Value pair for the given IVR id. Several pairs require several
        /// calls.
        /// </summary>
        public void IVRInfo(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId, string ContactId, string ivrId, string property, string value)
        {
            IVRInfo dataInfo = new IVRInfo();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;
            dataInfo.IvrId = ivrId;
            dataInfo.Property = property;
            dataInfo.Value = value;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// EventId is left unassigned.
        /// </summary>
        public void IVRInfo(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId, string ContactId, string ivrId, string property, string value)
        {
            IVRInfo dataInfo = new IVRInfo();
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;
            dataInfo.IvrId = ivrId;
            dataInfo.Property = property;
            dataInfo.Value = value;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Broadcasts a prebuilt IVRInfo.
        /// </summary>
        public void IVRInfo(IVRInfo dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Identifies the IVR session by contact id and IvrId only.
        /// </summary>
        public void EndIVR(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId, string ContactId, string ivrId)
        {
            EndIVR dataInfo = new EndIVR();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;
            dataInfo.IvrId = ivrId;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// EventId is left unassigned.
        /// </summary>
        public void EndIVR(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId, string ContactId, string ivrId)
        {
            EndIVR dataInfo = new EndIVR();
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;
            dataInfo.IvrId = ivrId;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Broadcasts a prebuilt EndIVR.
        /// </summary>
        public void EndIVR(EndIVR dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Links the dialed contact to RelatedContactId and broadcasts inline.
        /// </summary>
        public void DialingFinished(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId
            , string ServerId, string ContactId, string RelatedContactId)
        {
            DialingFinished dataInfo = new DialingFinished();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;
            dataInfo.RelatedContactId = RelatedContactId;
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// EventId is left unassigned.
        /// </summary>
        public void DialingFinished(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId
            , string ServerId, string ContactId, string RelatedContactId)
        {
            DialingFinished dataInfo = new DialingFinished();
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;
            dataInfo.RelatedContactId = RelatedContactId;
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Broadcasts a prebuilt DialingFinished.
        /// </summary>
        public void DialingFinished(DialingFinished dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// This is the full Enqueue form: it takes queue id, position, estimated wait, QueueType
        /// and a representative count adjustment. The obsolete overloads all end here.
        /// </summary>
        public void Enqueue(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, string QueueId, int QueuePosition, int EstimatedWaiting, QueueType queueType, int representativeCountAdjustment)
        {
            Enqueue dataInfo = new Enqueue();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;
            dataInfo.QueueId = QueueId;
            dataInfo.QueuePosition = QueuePosition;
            dataInfo.EstimatedWaiting = EstimatedWaiting;
            dataInfo.QueueType = queueType;
            dataInfo.RepresentativeCountAdjustment = representativeCountAdjustment;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Fills in QueueType.Standard. The int named representativeCount is stored in
        /// RepresentativeCountAdjustment.
        /// </summary>
        [Obsolete]
        public void Enqueue(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, string QueueId, int QueuePosition, int EstimatedWaiting, int representativeCount)
        {
            this.Enqueue(eventId, UTCDateTime, TimezoneOffset, SiteId, ServerId, ContactId, QueueId, QueuePosition, EstimatedWaiting, QueueType.Standard, representativeCount);
        }

        /// <summary>
        /// Uses eventId 0 and QueueType.Standard, then forwards to the full form.
        /// </summary>
        [Obsolete]
        public void Enqueue(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, string QueueId, int QueuePosition, int EstimatedWaiting, int representativeCount)
        {
            this.Enqueue(0, UTCDateTime, TimezoneOffset, SiteId, ServerId, ContactId, QueueId, QueuePosition, EstimatedWaiting, QueueType.Standard, representativeCount);
        }

        /// <summary>
        /// Uses eventId 0 but keeps the caller's queueType.
        /// </summary>
        [Obsolete]
        public void Enqueue(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, string QueueId, int QueuePosition, int EstimatedWaiting, QueueType queueType, int representativeCount)
        {
            this.Enqueue(0, UTCDateTime, TimezoneOffset, SiteId, ServerId, ContactId, QueueId, QueuePosition, EstimatedWaiting, queueType, representativeCount);
        }

        /// <summary>
        /// Broadcasts a prebuilt Enqueue.
        /// </summary>
        public void Enqueue(Enqueue dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }



        }

        /// <summary>
        /// Carries both the actual and the broadcasted position and waiting time, so the two can
        /// differ, together with the queue type and count adjustment.
        /// </summary>
        public void QueuePositionChanged(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, string QueueId, int QueuePosition, int BroadcastedQueuePosition, int EstimatedWaiting, int BroadcastedEstimatedWaiting, QueueType queueType, int representativeCountAdjustment)
        {
            QueuePositionChanged dataInfo = new QueuePositionChanged();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;
            dataInfo.QueuePosition = QueuePosition;
            dataInfo.BroadcastedQueuePosition = BroadcastedQueuePosition;
            dataInfo.EstimatedWaiting = EstimatedWaiting;
            dataInfo.BroadcastedEstimatedWaiting = BroadcastedEstimatedWaiting;
            dataInfo.QueueType = queueType;
            dataInfo.QueueId = QueueId;
            dataInfo.RepresentativeCountAdjustment = representativeCountAdjustment;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Fills in QueueType.Standard. representativeCount becomes RepresentativeCountAdjustment.
        /// </summary>
        [Obsolete]
        public void QueuePositionChanged(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, string QueueId, int QueuePosition, int BroadcastedQueuePosition, int EstimatedWaiting, int BroadcastedEstimatedWaiting, int representativeCount)
        {
            this.QueuePositionChanged(eventId, UTCDateTime, TimezoneOffset, SiteId, ServerId, ContactId, QueueId, QueuePosition, BroadcastedQueuePosition, EstimatedWaiting, BroadcastedEstimatedWaiting, QueueType.Standard, representativeCount);
        }

        /// <summary>
        /// Uses eventId 0 and keeps the caller's queueType.
        /// </summary>
        [Obsolete]
        public void QueuePositionChanged(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, string QueueId, int QueuePosition, int BroadcastedQueuePosition, int EstimatedWaiting, int BroadcastedEstimatedWaiting, QueueType queueType, int representativeCount)
        {
            this.QueuePositionChanged(0, UTCDateTime, TimezoneOffset, SiteId, ServerId, ContactId, QueueId, QueuePosition, BroadcastedQueuePosition, EstimatedWaiting, BroadcastedEstimatedWaiting, queueType, representativeCount);
        }

        /// <summary>
        /// Uses eventId 0 and QueueType.Standard.
        /// </summary>
        [Obsolete]
        public void QueuePositionChanged(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, string QueueId, int QueuePosition, int BroadcastedQueuePosition, int EstimatedWaiting, int BroadcastedEstimatedWaiting, int representativeCount)
        {
            this.QueuePositionChanged(0, UTCDateTime, TimezoneOffset, SiteId, ServerId, ContactId, QueueId, QueuePosition, BroadcastedQueuePosition, EstimatedWaiting, BroadcastedEstimatedWaiting, QueueType.Standard, representativeCount);
        }

        /// <summary>
        /// Broadcasts a prebuilt QueuePositionChanged.
        /// </summary>
        public void QueuePositionChanged(QueuePositionChanged dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }


        /// <summary>
        /// Unlike Enqueue and QueuePositionChanged, stores the count in RepresentativeCount rather
        /// than an adjustment field.
        /// </summary>
        public void Dequeue(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, string QueueId, int QueuePosition, int BroadcastedQueuePosition, int EstimatedWaiting, int BroadcastedEstimatedWaiting, QueueType queueType, int representativeCount)
        {
            Dequeue dataInfo = new Dequeue();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;
            dataInfo.QueuePosition = QueuePosition;
            dataInfo.BroadcastedQueuePosition = BroadcastedQueuePosition;
            dataInfo.EstimatedWaiting = EstimatedWaiting;
            dataInfo.BroadcastedEstimatedWaiting = BroadcastedEstimatedWaiting;
            dataInfo.QueueId = QueueId;
            dataInfo.QueueType = queueType;
            dataInfo.RepresentativeCount = representativeCount;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Fills in QueueType.Standard and keeps eventId.
        /// </summary>
        [Obsolete]
        public void Dequeue(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, string QueueId, int QueuePosition, int BroadcastedQueuePosition, int EstimatedWaiting, int BroadcastedEstimatedWaiting, int representativeCount)
        {
            this.Dequeue(eventId, UTCDateTime, TimezoneOffset, SiteId, ServerId, ContactId, QueueId, QueuePosition, BroadcastedQueuePosition, EstimatedWaiting, BroadcastedEstimatedWaiting, QueueType.Standard, representativeCount);
        }

        /// <summary>
        /// Uses eventId 0 and the caller's queueType.
        /// </summary>
        [Obsolete]
        public void Dequeue(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, string QueueId, int QueuePosition, int BroadcastedQueuePosition, int EstimatedWaiting, int BroadcastedEstimatedWaiting, QueueType queueType, int representativeCount)
        {
            this.Dequeue(0, UTCDateTime, TimezoneOffset, SiteId, ServerId, ContactId, QueueId, QueuePosition, BroadcastedQueuePosition, EstimatedWaiting, BroadcastedEstimatedWaiting, queueType, representativeCount);
        }


        /// <summary>
        /// Uses eventId 0 and QueueType.Standard.
        /// </summary>
        [Obsolete]
        public void Dequeue(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, string QueueId, int QueuePosition, int BroadcastedQueuePosition, int EstimatedWaiting, int BroadcastedEstimatedWaiting, int representativeCount)
        {
            this.Dequeue(0, UTCDateTime, TimezoneOffset, SiteId, ServerId, ContactId, QueueId, QueuePosition, BroadcastedQueuePosition, EstimatedWaiting, BroadcastedEstimatedWaiting, QueueType.Standard, representativeCount);
        }

        /// <summary>
        /// Broadcasts a prebuilt Dequeue.
        /// </summary>
        public void Dequeue(Dequeue dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }


        /// <summary>
        /// Stores the Reaction and its string ReactionValue for the contact, and broadcasts inline.
        /// </summary>
        public void ActivityIsClosed(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, Reaction reaction, string reactionValue)
        {
            ActivityIsClosed dataInfo = new ActivityIsClosed();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;
            dataInfo.Reaction = reaction;
            dataInfo.ReactionValue = reactionValue;
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// EventId is left unassigned.
        /// </summary>
        public void ActivityIsClosed(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, Reaction reaction, string reactionValue)
        {
            ActivityIsClosed dataInfo = new ActivityIsClosed();
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;
            dataInfo.Reaction = reaction;
            dataInfo.ReactionValue = reactionValue;
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Broadcasts a prebuilt ActivityIsClosed.
        /// </summary>
        public void ActivityIsClosed(ActivityIsClosed dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Records the originator, the OverflowCondition with its value, and the Reaction with its
        /// value, then broadcasts inline.
        /// </summary>
        public void Overflow(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, OriginatorType originatorType, string originatorId, OverflowCondition condition, string conditionValue,
            Reaction reaction, string reactionValue)
        {
            Overflow dataInfo = new Overflow();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;
            dataInfo.OriginatorType = originatorType;
            dataInfo.OriginatorId = originatorId;
            dataInfo.Condition = condition;
            dataInfo.ConditionValue = conditionValue;
            dataInfo.Reaction = reaction;
            dataInfo.ReactionValue = reactionValue;
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// EventId is left unassigned.
        /// </summary>
        public void Overflow(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, OriginatorType originatorType, string originatorId, OverflowCondition condition, string conditionValue,
            Reaction reaction, string reactionValue)
        {
            Overflow dataInfo = new Overflow();
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;
            dataInfo.OriginatorType = originatorType;
            dataInfo.OriginatorId = originatorId;
            dataInfo.Condition = condition;
            dataInfo.ConditionValue = conditionValue;
            dataInfo.Reaction = reaction;
            dataInfo.ReactionValue = reactionValue;
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Broadcasts a prebuilt Overflow.
        /// </summary>
        public void Overflow(Overflow dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Links contact, agent and team, and broadcasts inline.
        /// </summary>
        public void AgentProcessing(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, string AgentId, string teamId)
        {
            AgentProcessing dataInfo = new AgentProcessing();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;
            dataInfo.AgentId = AgentId;
            dataInfo.TeamId = teamId;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// EventId is left unassigned.
        /// </summary>
        public void AgentProcessing(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, string AgentId, string teamId)
        {
            AgentProcessing dataInfo = new AgentProcessing();
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;
            dataInfo.AgentId = AgentId;
            dataInfo.TeamId = teamId;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Broadcasts a prebuilt AgentProcessing.
        /// </summary>
        public void AgentProcessing(AgentProcessing dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Stores the contact, agent and script ids, and broadcasts inline.
        /// </summary>
        public void ContactInitiated(long eventId, DateTime UTCDateTime, TimeSpan timezoneOffset, string siteId, string serverId, string contactId, string agentId, string scriptId)
        {
            ContactInitiated dataInfo = new ContactInitiated();

            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = timezoneOffset;
            dataInfo.SiteId = siteId;
            dataInfo.ServerId = serverId;
            dataInfo.ContactId = contactId;
            dataInfo.AgentId = agentId;
            dataInfo.ScriptId = scriptId;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// EventId is left unassigned.
        /// </summary>
        public void ContactInitiated(DateTime UTCDateTime, TimeSpan timezoneOffset, string siteId, string serverId, string contactId, string agentId, string scriptId)
        {
            ContactInitiated dataInfo = new ContactInitiated();

            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = timezoneOffset;
            dataInfo.SiteId = siteId;
            dataInfo.ServerId = serverId;
            dataInfo.ContactId = contactId;
            dataInfo.AgentId = agentId;
            dataInfo.ScriptId = scriptId;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Broadcasts a prebuilt ContactInitiated.
        /// </summary>
        public void ContactInitiated(ContactInitiated dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// The two bools map to ConferenceStarted and Transferred. For example, started false and
        /// transferred true describes a conference that ends in a transfer.
        /// </summary>
        public void VoiceConference(long eventId, DateTime UTCDateTime, TimeSpan timezoneOffset, string siteId, string serverId, string contactId, string agentId, bool started, bool transferred)
        {
            VoiceConference dataInfo = new VoiceConference();

            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = timezoneOffset;
            dataInfo.SiteId = siteId;
            dataInfo.ServerId = serverId;
            dataInfo.ContactId = contactId;
            dataInfo.AgentId = agentId;
            dataInfo.ConferenceStarted = started;
            dataInfo.Transferred = transferred;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// EventId is left unassigned.
        /// </summary>
        public void VoiceConference(DateTime UTCDateTime, TimeSpan timezoneOffset, string siteId, string serverId, string contactId, string agentId, bool started, bool transferred)
        {
            VoiceConference dataInfo = new VoiceConference();

            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = timezoneOffset;
            dataInfo.SiteId = siteId;
            dataInfo.ServerId = serverId;
            dataInfo.ContactId = contactId;
            dataInfo.AgentId = agentId;
            dataInfo.ConferenceStarted = started;
            dataInfo.Transferred = transferred;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Broadcasts a prebuilt VoiceConference.
        /// </summary>
        public void VoiceConference(VoiceConference dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Identifies the disconnected voice leg by contact and agent, and broadcasts inline.
        /// </summary>
        public void VoiceDisconnected(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId,
            string ServerId, string ContactId, string AgentId)
        {
            VoiceDisconnected dataInfo = new VoiceDisconnected();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;
            dataInfo.AgentId = AgentId;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// EventId is left unassigned.
        /// </summary>
        public void VoiceDisconnected(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId,
    string ServerId, string ContactId, string AgentId)
        {
            VoiceDisconnected dataInfo = new VoiceDisconnected();
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;
            dataInfo.AgentId = AgentId;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Broadcasts a prebuilt VoiceDisconnected.
        /// </summary>
        public void VoiceDisconnected(VoiceDisconnected dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Stores the agent and RelatedContactId with the terminated contact, and broadcasts
        /// inline.
        /// </summary>
        public void ContactTerminated(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId,
            string ServerId, string ContactId, string agentId, string relatedContactId)
        {
            ContactTerminated dataInfo = new ContactTerminated();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;
            dataInfo.AgentId = agentId;
            dataInfo.RelatedContactId = relatedContactId;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }



        }

        /// <summary>
        /// EventId is left unassigned.
        /// </summary>
        public void ContactTerminated(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId,
            string ServerId, string ContactId, string agentId, string relatedContactId)
        {
            ContactTerminated dataInfo = new ContactTerminated();
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;
            dataInfo.AgentId = agentId;
            dataInfo.RelatedContactId = relatedContactId;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }



        }

        /// <summary>
        /// Broadcasts a prebuilt ContactTerminated.
        /// </summary>
        public void ContactTerminated(ContactTerminated dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }



        }

        /// <summary>
        /// The value argument is stored in Comment, not in a field named Value. positive is an int,
        /// and argued and isContactQualification are flags.
        /// </summary>
        public void ContactTopic(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, string topic, string value, OriginatorType originatorType, string originatorId, int positive, bool argued, bool isContactQualification)
        {
            ContactTopic dataInfo = new ContactTopic();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;
            dataInfo.Topic = topic;
            dataInfo.Comment = value;
            dataInfo.OriginatorType = originatorType;
            dataInfo.OriginatorId = originatorId;
            dataInfo.Positive = positive;
            dataInfo.Argued = argued;
            dataInfo.IsContactQualification = isContactQualification;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }



        }

        /// <summary>
        /// EventId is left unassigned. value again goes to Comment.
        /// </summary>
        public void ContactTopic(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, string topic, string value, OriginatorType originatorType, string originatorId, int positive, bool argued, bool isContactQualification)
        {
            ContactTopic dataInfo = new ContactTopic();
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;
            dataInfo.Topic = topic;
            dataInfo.Comment = value;
            dataInfo.OriginatorType = originatorType;
            dataInfo.OriginatorId = originatorId;
            dataInfo.Positive = positive;
            dataInfo.Argued = argued;
            dataInfo.IsContactQualification = isContactQualification;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }



        }

        /// <summary>
        /// Broadcasts a prebuilt ContactTopic.
        /// </summary>
        public void ContactTopic(ContactTopic dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }



        }

        /// <summary>
        /// Copies the qualification id, originator, integer action and systemMapping, parameters
        /// string and memo, and broadcasts inline.
        /// </summary>
        public void ContactQualification(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, int positive, bool argued, string contactQualificationId, OriginatorType originatorType, string originatorId, int action, int systemMapping, string parameters, string memo)
        {
            ContactQualification dataInfo = new ContactQualification();

            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;
            dataInfo.Positive = positive;
            dataInfo.Argued = argued;
            dataInfo.ContactQualificationId = contactQualificationId;
            dataInfo.OriginatorId = originatorId;
            dataInfo.OriginatorType = originatorType;
            dataInfo.Action = action;
            dataInfo.SystemMapping = systemMapping;
            dataInfo.Parameters = parameters;
            dataInfo.Memo = memo;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Forwards with eventId 0 to the overload above, which loops itself.
        /// </summary>
        public void ContactQualification(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, int positive, bool argued, string contactQualificationId, OriginatorType originatorType, string originatorId, int action, int systemMapping, string parameters, string memo)
        {
            ContactQualification(0, UTCDateTime, TimezoneOffset, SiteId, ServerId, ContactId, positive, argued, contactQualificationId, originatorType, originatorId, action, systemMapping, parameters, memo);
        }

        /// <summary>
        /// Broadcasts a prebuilt ContactQualification.
        /// </summary>
        public void ContactQualification(ContactQualification dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }



        }

        /// <summary>
        /// Links the original contact to ConsultationContactId and the dialed Destination.
        /// </summary>
        public void StartPhoneConsult(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, string Destination, string ConsultationContactId)
        {
            StartPhoneConsult dataInfo = new StartPhoneConsult();

            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;
            dataInfo.Destination = Destination;
            dataInfo.ConsultationContactId = ConsultationContactId;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// EventId is left unassigned.
        /// </summary>
        public void StartPhoneConsult(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, string Destination, string ConsultationContactId)
        {
            StartPhoneConsult dataInfo = new StartPhoneConsult();

            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;
            dataInfo.Destination = Destination;
            dataInfo.ConsultationContactId = ConsultationContactId;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Broadcasts a prebuilt StartPhoneConsult.
        /// </summary>
        public void StartPhoneConsult(StartPhoneConsult dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Carries only the header fields and contact id.
        /// </summary>
        public void EndConsult(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId)
        {
            EndConsult dataInfo = new EndConsult();

            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// EventId is left unassigned.
        /// </summary>
        public void EndConsult(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId)
        {
            EndConsult dataInfo = new EndConsult();

            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Broadcasts a prebuilt EndConsult.
        /// </summary>
        public void EndConsult(EndConsult dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Sets the header fields and contact id, then broadcasts inline.
        /// </summary>
        public void SendAutoReceive(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId)
        {
            SendAutoReceive dataInfo = new SendAutoReceive();

            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// EventId is left unassigned.
        /// </summary>
        public void SendAutoReceive(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId)
        {
            SendAutoReceive dataInfo = new SendAutoReceive();

            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Broadcasts a prebuilt SendAutoReceive.
        /// </summary>
        public void SendAutoReceive(SendAutoReceive dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }



        }

        /// <summary>
        /// Has the same layout as SendAutoReceive but produces a SendAutoAnswer.
        /// </summary>
        public void SendAutoAnswer(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId)
        {
            SendAutoAnswer dataInfo = new SendAutoAnswer();

            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// EventId is left unassigned.
        /// </summary>
        public void SendAutoAnswer(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId)
        {
            SendAutoAnswer dataInfo = new SendAutoAnswer();

            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Broadcasts a prebuilt SendAutoAnswer.
        /// </summary>
        public void SendAutoAnswer(SendAutoAnswer dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }



        }

        /// <summary>
        /// Stores destination, originator, recording id and the DestinationIsInternal flag, and
        /// broadcasts inline.
        /// </summary>
        public void tempConsultNew(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId,
            string ServerId, string ContactId, string destination, string originator, string recordingId, bool destinationIsInternal)
        {
            tempConsultNew dataInfo = new tempConsultNew();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;
            dataInfo.Destination = destination;
            dataInfo.Originator = originator;
            dataInfo.RecordingId = recordingId;
            dataInfo.DestinationIsInternal = destinationIsInternal;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Stores destination and originator for the contact, and broadcasts inline.
        /// </summary>
        public void Reconnect(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId,
            string ServerId, string ContactId, string destination, string originator)
        {
            Reconnect dataInfo = new Reconnect();

            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;
            dataInfo.Destination = destination;
            dataInfo.Originator = originator;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }



        }

        /// <summary>
        /// Forwards with eventId 0 to the tempConsultNew overload above, which loops itself.
        /// </summary>
        public void tempConsultNew(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId,
            string ServerId, string ContactId, string destination, string originator, string recordingId, bool destinationIsInternal)
        {
            tempConsultNew(0, UTCDateTime, TimezoneOffset, SiteId, ServerId,
                ContactId, destination, originator, recordingId, destinationIsInternal);
        }

        /// <summary>
        /// Forwards with eventId 0 to the Reconnect overload above.
        /// </summary>
        public void Reconnect(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId,
            string ServerId, string ContactId, string destination, string originator)
        {
            Reconnect(0, UTCDateTime, TimezoneOffset, SiteId, ServerId, ContactId,
                destination, originator);
        }

        /// <summary>
        /// Broadcasts a prebuilt tempConsultNew.
        /// </summary>
        public void tempConsultNew(tempConsultNew dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Broadcasts a prebuilt Reconnect.
        /// </summary>
        public void Reconnect(Reconnect dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }






        }

        /// <summary>
        /// Stores the Connected flag and the ConsultedAgent, and broadcasts inline.
        /// </summary>
        public void tempConsultProgress(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId,
            string ServerId, string ContactId, bool connected, string consultedAgent)
        {
            tempConsultProgress dataInfo = new tempConsultProgress();

            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;
            dataInfo.Connected = connected;
            dataInfo.ConsultedAgent = consultedAgent;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// EventId is left unassigned.
        /// </summary>
        public void tempConsultProgress(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId,
            string ServerId, string ContactId, bool connected, string consultedAgent)
        {
            tempConsultProgress dataInfo = new tempConsultProgress();

            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;
            dataInfo.Connected = connected;
            dataInfo.ConsultedAgent = consultedAgent;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Broadcasts a prebuilt tempConsultProgress.
        /// </summary>
        public void tempConsultProgress(tempConsultProgress dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// The Transfer flag records whether the consult ended in a transfer.
        /// </summary>
        public void tempConsultEnd(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId,
            string ServerId, string ContactId, bool transfer)
        {
            tempConsultEnd dataInfo = new tempConsultEnd();

            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;
            dataInfo.Transfer = transfer;
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// EventId is left unassigned.
        /// </summary>
        public void tempConsultEnd(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId,
            string ServerId, string ContactId, bool transfer)
        {
            tempConsultEnd dataInfo = new tempConsultEnd();

            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;
            dataInfo.Transfer = transfer;
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Broadcasts a prebuilt tempConsultEnd.
        /// </summary>
        public void tempConsultEnd(tempConsultEnd dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Stores the Destination and AgentId for the forward, then delegates to the typed
        /// overload.
        /// </summary>
        public void tempForwardRequest(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId,
            string ServerId, string contactId, string destination, string agentId)
        {
            tempForwardRequest dataInfo = new tempForwardRequest();
            dataInfo.ContactId = contactId;
            dataInfo.EventId = eventId;
            dataInfo.ServerId = ServerId;
            dataInfo.SiteId = SiteId;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.Destination = destination;
            dataInfo.AgentId = agentId;
            tempForwardRequest(dataInfo);
        }

        /// <summary>
        /// Forwards with eventId 0.
        /// </summary>
        public void tempForwardRequest(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId,
            string ServerId, string contactId, string destination, string agentId)
        {
            tempForwardRequest(0, UTCDateTime, TimezoneOffset, SiteId, ServerId, contactId, destination, agentId);
        }

        /// <summary>
        /// Broadcasts tempForwardRequest.
        /// </summary>
        public void tempForwardRequest(tempForwardRequest dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Stores the Transfered and External flags, then delegates.
        /// </summary>
        public void tempForwardResult(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId,
            string ServerId, string contactId, bool transfered, bool external)
        {
            tempForwardResult dataInfo = new tempForwardResult();
            dataInfo.ContactId = contactId;
            dataInfo.EventId = eventId;
            dataInfo.ServerId = ServerId;
            dataInfo.SiteId = SiteId;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.Transfered = transfered;
            dataInfo.External = external;
            tempForwardResult(dataInfo);
        }

        /// <summary>
        /// Forwards with eventId 0.
        /// </summary>
        public void tempForwardResult(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId,
            string ServerId, string contactId, bool transfered, bool external)
        {
            tempForwardResult(0, UTCDateTime, TimezoneOffset, SiteId, ServerId, contactId, transfered,
                external);
        }

        /// <summary>
        /// Broadcasts tempForwardResult.
        /// </summary>
        public void tempForwardResult(tempForwardResult dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Stores the message text, MessageEventType, originator, destination and an integer Flags
        /// value, then delegates.
        /// </summary>
        public void ChatMessage(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId,
            string ServerId, string contactId, string message, MessageEventType messageType, string originator, string destination, int flags)
        {
            ChatMessage dataInfo = new ChatMessage();
            dataInfo.ContactId = contactId;
            dataInfo.EventId = eventId;
            dataInfo.ServerId = ServerId;
            dataInfo.SiteId = SiteId;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.Message = message;
            dataInfo.Destination = destination;
            dataInfo.Originator = originator;
            dataInfo.Flags = flags;
            dataInfo.MessageType = messageType;
            ChatMessage(dataInfo);
        }

        /// <summary>
        /// Forwards with eventId 0.
        /// </summary>
        public void ChatMessage(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId,
            string ServerId, string contactId, string message, MessageEventType messageType, string originator, string destination, int flags)
        {
            ChatMessage(0, UTCDateTime, TimezoneOffset, SiteId, ServerId, contactId, message, messageType, originator, destination, flags);
        }

        /// <summary>
        /// Broadcasts ChatMessage.
        /// </summary>
        public void ChatMessage(ChatMessage dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Carries a second DateTime, time, separate from UTCDateTime. It is stored in Time with
        /// the trigger name, action code and activity change.
        /// </summary>
        public void DialerAction(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId,
            string ServerId, string ContactId, string triggerName, int action, DateTime time, string activityChange)
        {
            DialerAction dataInfo = new DialerAction();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = ContactId;
            dataInfo.TriggerName = triggerName;
            dataInfo.Action = action;
            dataInfo.Time = time;
            dataInfo.ActivityChange = activityChange;

            DialerAction(dataInfo);
        }

        /// <summary>
        /// Forwards with eventId 0.
        /// </summary>
        public void DialerAction(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId,
            string ServerId, string ContactId, string triggerName, int action, DateTime time, string activityChange)
        {
            DialerAction(0, UTCDateTime, TimezoneOffset, SiteId, ServerId, ContactId, triggerName, action, time, activityChange);
        }

        /// <summary>
        /// Broadcasts DialerAction.
        /// </summary>
        public void DialerAction(DialerAction dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// user is stored in UserId and id in Id, along with category, an integer type and the
        /// message.
        /// </summary>
        public void LogEvent(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId,
            string ServerId, string user, string id, string category, int type, string message)
        {
            LogEvent dataInfo = new LogEvent();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.UserId = user;
            dataInfo.Id = id;
            dataInfo.Category = category;
            dataInfo.Type = type;
            dataInfo.Message = message;

            LogEvent(dataInfo);
        }

        /// <summary>
        /// Forwards with eventId 0.
        /// </summary>
        public void LogEvent(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId,
            string ServerId, string user, string id, string category, int type, string message)
        {
            LogEvent(0, UTCDateTime, TimezoneOffset, SiteId, ServerId, user, id, category, type, message);
        }

        /// <summary>
        /// Broadcasts LogEvent.
        /// </summary>
        public void LogEvent(LogEvent dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// user is stored in UserId alongside the contact id, the recording id and an integer type.
        /// </summary>
        public void RecordingEvent(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId,
            string ServerId, string user, string contactId, string recordingId, int type)
        {
            RecordingEvent dataInfo = new RecordingEvent();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.UserId = user;
            dataInfo.ContactId = contactId;
            dataInfo.RecordingId = recordingId;
            dataInfo.Type = type;

            RecordingEvent(dataInfo);
        }

        /// <summary>
        /// Forwards with eventId 0.
        /// </summary>
        public void RecordingEvent(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId,
            string ServerId, string user, string contactId, string recordingId, int type)
        {
            RecordingEvent(0, UTCDateTime, TimezoneOffset, SiteId, ServerId, user, contactId, recordingId, type);
        }

        /// <summary>
        /// Broadcasts RecordingEvent.
        /// </summary>
        public void RecordingEvent(RecordingEvent dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// The parameter order is id, requestor, contactId, recordingId, ruleSet. The no-eventId
        /// overload forwards in that same order.
        /// </summary>
        public void TranscriptionStartedEvent(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId,
            string ServerId, string id, string requestor, string contactId, string recordingId, string ruleSet)
        {
            TranscriptionStartedEvent dataInfo = new TranscriptionStartedEvent();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.Requestor = requestor;
            dataInfo.ContactId = contactId;
            dataInfo.RecordingId = recordingId;
            dataInfo.Id = id;
            dataInfo.RuleSet = ruleSet;

            TranscriptionStartedEvent(dataInfo);
        }

        /// <summary>
        /// Forwards with eventId 0.
        /// </summary>
        public void TranscriptionStartedEvent(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId,
            string ServerId, string id, string requestor, string contactId, string recordingId, string ruleSet)
        {
            TranscriptionStartedEvent(0, UTCDateTime, TimezoneOffset, SiteId, ServerId, id, requestor, contactId, recordingId, ruleSet);
        }

        /// <summary>
        /// Broadcasts TranscriptionStartedEvent.
        /// </summary>
        public void TranscriptionStartedEvent(TranscriptionStartedEvent dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Identifies the transcription by Id only and adds the failure message.
        /// </summary>
        public void TranscriptionFailedEvent(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId,
            string ServerId, string id, string message)
        {
            TranscriptionFailedEvent dataInfo = new TranscriptionFailedEvent();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.Id = id;
            dataInfo.Message = message;

            TranscriptionFailedEvent(dataInfo);
        }

        /// <summary>
        /// Forwards with eventId 0.
        /// </summary>
        public void TranscriptionFailedEvent(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId,
            string ServerId, string id, string message)
        {
            TranscriptionFailedEvent(0, UTCDateTime, TimezoneOffset, SiteId, ServerId, id, message);
        }

        /// <summary>
        /// Broadcasts TranscriptionFailedEvent.
        /// </summary>
        public void TranscriptionFailedEvent(TranscriptionFailedEvent dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// The summary and tags parameters come in the order follow-up, summary, tags. Each is
        /// assigned by name, so the assignment order has no effect.
        /// </summary>
        public void TranscriptionCompletedEvent(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId,
            string ServerId, string id, string transcription, string transcriptionDetails, string transcriptionScore,
            string transcriptionFollowUp, string transcriptionSummary, string transcriptionTags)
        {
            TranscriptionCompletedEvent dataInfo = new TranscriptionCompletedEvent();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.Id = id;
            dataInfo.Transcription = transcription;
            dataInfo.TranscriptionDetails = transcriptionDetails;
            dataInfo.TranscriptionScore = transcriptionScore;
            dataInfo.TranscriptionFollowUp = transcriptionFollowUp;
            dataInfo.TranscriptionTags = transcriptionTags;
			dataInfo.TranscriptionSummary = transcriptionSummary;

            TranscriptionCompletedEvent(dataInfo);
        }

        /// <summary>
        /// Forwards with eventId 0, keeping the follow-up, summary, tags order of the target
        /// signature.
        /// </summary>
        public void TranscriptionCompletedEvent(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId,
            string ServerId, string id, string transcription, string transcriptionDetails, string transcriptionScore,
            string transcriptionFollowUp, string transcriptionSummary, string transcriptionTags)
        {
            TranscriptionCompletedEvent(0, UTCDateTime, TimezoneOffset, SiteId, ServerId, id, transcription,
                transcriptionDetails, transcriptionScore, transcriptionFollowUp, transcriptionSummary, transcriptionTags);
        }

        /// <summary>
        /// Broadcasts TranscriptionCompletedEvent.
        /// </summary>
        public void TranscriptionCompletedEvent(TranscriptionCompletedEvent dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Has no UTCDateTime or TimezoneOffset: only ids, the ContactExternalType and one
        /// PropertyName and PropertyValue pair are set. propertyValue is an untyped object.
        /// </summary>
        public void ContactExtraData(long eventId, string SiteId,
            string ServerId, string contactId, ContactExternalTypes contactType, string propertyName, object propertyValue)
        {
            ContactExtraData dataInfo = new ContactExtraData();
            dataInfo.EventId = eventId;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.ContactId = contactId;
            dataInfo.ContactExternalType = contactType;
            dataInfo.PropertyName = propertyName;
            dataInfo.PropertyValue = propertyValue;

            ContactExtraData(dataInfo);
        }

        /// <summary>
        /// Forwards with eventId 0.
        /// </summary>
        public void ContactExtraData(string SiteId,
            string ServerId, string contactId, ContactExternalTypes contactType, string propertyName, object propertyValue)
        {
            ContactExtraData(0, SiteId, ServerId, contactId, contactType, propertyName, propertyValue);
        }

        /// <summary>
        /// Broadcasts ContactExtraData.
        /// </summary>
        public void ContactExtraData(ContactExtraData dataInfo)
        {
            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        #region New Architecture(Start/Stop services)
        /// <summary>
        /// IsStarted tells a start (true) from a stop (false). The object is then passed to the
        /// typed overload.
        /// </summary>
        public void EventserverStateChange(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId, bool isStarted)
        {
            EventserverStateChange dataInfo = new EventserverStateChange();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.IsStarted = isStarted;
            this.EventserverStateChange(dataInfo);
        }

        /// <summary>
        /// Forwards with eventId 0.
        /// </summary>
        public void EventserverStateChange(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId, bool isStarted)
        {
            this.EventserverStateChange(0, UTCDateTime, TimezoneOffset, SiteId, ServerId, isStarted);
        }

        /// <summary>
        /// Broadcasts EventserverStateChange to each pool.
        /// </summary>
        public void EventserverStateChange(EventserverStateChange dataInfo)
        {
            foreach (string key in m_QueueProcessing.Keys)
            {
                ShipTo(key, dataInfo);
            }
        }
        #endregion

        #region NewArchitecture(SetState dispatcher)
        /// <summary>
        /// Stores the Target string and broadcasts inline, without using the typed overload.
        /// </summary>
        public void StateMachineReset(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId, string Target)
        {
            StateMachineReset dataInfo = new StateMachineReset();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.Target = Target;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// EventId is left unassigned.
        /// </summary>
        public void StateMachineReset(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId, string Target)
        {
            StateMachineReset dataInfo = new StateMachineReset();            
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.Target = Target;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Broadcasts a prebuilt StateMachineReset.
        /// </summary>
        public void StateMachineReset(StateMachineReset dataInfo)
        {
            foreach (string key in m_QueueProcessing.Keys)
            {
                ShipTo(key, dataInfo);
            }
        }

        /// <summary>
        /// Stores the DispatcherRefreshItem and DispatcherRefreshType, and broadcasts inline.
        /// </summary>
        public void StateMachineSendDispatcher(long eventId, DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId, DispatcherRefreshItem item, DispatcherRefreshType type)
        {
            StateMachineSendDispatcher dataInfo = new StateMachineSendDispatcher();
            dataInfo.EventId = eventId;
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.Item = item;
            dataInfo.Type = type;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// EventId is left unassigned.
        /// </summary>
        public void StateMachineSendDispatcher(DateTime UTCDateTime, TimeSpan TimezoneOffset, string SiteId, string ServerId, DispatcherRefreshItem item, DispatcherRefreshType type)
        {
            StateMachineSendDispatcher dataInfo = new StateMachineSendDispatcher();
            dataInfo.UTCDateTime = UTCDateTime;
            dataInfo.TimezoneOffset = TimezoneOffset;
            dataInfo.SiteId = SiteId;
            dataInfo.ServerId = ServerId;
            dataInfo.Item = item;
            dataInfo.Type = type;

            foreach (string id in m_QueueProcessing.Keys)
            {
                ShipTo(id, dataInfo);
            }
        }

        /// <summary>
        /// Broadcasts a prebuilt StateMachineSendDispatcher.
        /// </summary>
        public void StateMachineSendDispatcher(StateMachineSendDispatcher dataInfo)
        {
            foreach (string key in m_QueueProcessing.Keys)
            {
                ShipTo(key, dataInfo);
            }
        }
        #endregion
    }
}
