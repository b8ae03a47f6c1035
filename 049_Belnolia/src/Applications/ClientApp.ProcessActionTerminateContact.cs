/*
 * Ends a contact for an agent. Under a lock on the agent's state it finds the contact, may refuse
 * to close it while this agent still owes a qualification, removes it from the list, informs the
 * dispatcher and decides if and when the agent becomes ready again. After the lock it queues a
 * ContactStateEvent and writes handling totals to the campaign's system table, using fuller
 * statements for inbound or search-mode contacts. A second parameter is a disposition: it marks
 * the contact completed without qualification, which bypasses both the qualification guard and the
 * ready logic. Finally a paused agent left with no contacts releases its voice connection.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using ZalriRex;
using ZalriRex.Admin;
using ZalriRex.ApplicationServer;
using ZalriRex.ContextData;
using ZalriRex.Data;
using ZalriRex.Dispatcher;
using Belnolia.Client;

namespace Belnolia.Applications
{
    public partial class ClientApp
    {
        /// <summary>
        /// Callers may pass a session and state directly; null arguments fall back to the request's
        /// session and its "agent" entry.
        /// </summary>
        private void ProcessActionTerminateContact(
            IHttpRequest request,
            IHttpSession? session, AgentStateMachine? state,
            SortedDictionary<string, string> commands, string[] parameters)
        {
            session ??= request.Session;
            state ??= request.Session["agent"] as AgentStateMachine;

            ContactInfo? contact = null;

            // Without a contact id nothing can be ended, so the request ends with 404.
            if (parameters.Length < 1)
            {
                request?.Reject(404);
                return;
            }
            string contactId = parameters[0];

            var completedWithoutQualification = false;
            var qualifying = false;
            // Set only when a delayed ready has been scheduled, which then suppresses the
            // immediate SetReady further down.
            var delayedAutoReady = false;
            string? disposition = null;
            // Any non-null second parameter, even an empty string, sets both flags. For example,
            // ["c1", ""] gives an empty disposition; because the SQL choice tests IsNullOrEmpty,
            // the fuller update with try counts and dial history is still used.
            if (parameters.Length >= 2 && parameters[1] != null)
            {
                completedWithoutQualification = true;
                qualifying = true;
                disposition = parameters[1];
            }

            // The contact list and agent flags are changed only inside this lock, shared with any
            // other code locking the same state object. The events and SQL further down run after
            // it is released.
            lock (state!)
            {
                // Linear search by id. When the id is not in the agent's list, contact stays null,
                // all handling is skipped and the request ends with 200.
                for (int i = 0; i < state.Contacts.Count; i++)
                {
                    if (state.Contacts[i].Id == contactId) 
                    { 
                        contact = state.Contacts[i];
                        break;
                    }
                }

                // The guard applies only to real, non-dummy, unqualified contacts with an
                // activity, and only when the call carries no disposition.
                if (contact != null &&
                    !contact.IsDummyContact &&
                    contact.LastQualification == null && contact.RealContact && !qualifying &&
                    ! string.IsNullOrEmpty(contact.ActivityId))
                {
                    // in case we're an agent that should be asked for qualification
                    // (active activity set)
                    IActivity? activity = m_AdminAccess.GetActivity(contact.ActivityId);
                    // Closing is refused only if the activity requires a qualification, has one
                    // configured, and the dispatcher names this agent as the contact's active
                    // agent. Contact is then nulled and the request still ends with 200.
                    if (activity?.QualificationRequired == true && activity.Qualification != null)
                    {
                        var activeAgent = m_Dispatcher.GetItemData(DispatcherItemTypes.Contact, contact.Id, "@@ActiveAgent") as string;
                        if (activeAgent != null && string.Equals(activeAgent, state.AgentID))
                        {
                            // we can't close the contact until it is qualified by this agent
                            contact = null;
                        }
                    }
                }

                if (contact != null)
                {

                    // Called for each contact that passed the guard, before its state is
                    // inspected, including dummy contacts.
                    HandleWrapupCloseCancel(session);

                    // For the active contact only: Extend is disabled, its progress display gets
                    // an event with -1 values and "sec", and the contact's progress start is
                    // reset.
                    if (contactId == state.ActiveContactId)
                    {
                        EnableActionIfChanged(session, CommandCodes.Extend, false, false);
                        session.AddEvent(new AgentProgressEvent(CommandCodes.Extend.ToString(), string.Empty, -1, -1, "sec"));
                        contact.ResetProgressStart();
                    }

                    // Dummy contacts skip all dispatcher and database work. They are marked 'X'
                    // and removed, the active contact is cleared if it was this one, and the
                    // method returns after the state event, so the pause check at the end is not
                    // reached.
                    if (contact.IsDummyContact)
                    {
                        contact.State = 'X';
                        state.Contacts.Remove(contact);
                        GenerateClientStateEvent(session, state);
                        if (contactId == state.ActiveContactId)
                        {
                            state.ActiveContactId = string.Empty;
                            m_Dispatcher.SetItemData(DispatcherItemTypes.Agent, state.AgentID, "@@ActiveContact", state.ActiveContactId);
                        }
                        session.AddEvent(new ContactStateEvent(contact));
                        request?.Reject(200);
                        return;
                    }

                    // A contact in state 'P' gets @@PreviewCancel and its delayed auto-dial is
                    // cancelled. A preview contact in any other state re-enables VoiceNewCall
                    // instead.
                    if (contact.State == 'P')
                    {
                        m_Dispatcher.TriggerItem(DispatcherItemTypes.Contact, contact.Id, "@@PreviewCancel", state.AgentID);
                        HandleDelayedAutoDialCancel(session);
                    }
                    else if (contact.IsPreview)
                    {
                        EnableAction(session, CommandCodes.VoiceNewCall, true);
                    }

                    // A mail contact with ContentType bit value 4 that is not yet 'D' is hung up
                    // first and set to 'D', so the removal branch below accepts it.
                    if (contact.Media == 'M' && contact.State != 'D' && (contact.ContentType & 4) == 4)
                    {
                        m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, state.AgentID, "@@DoHangup", contact.Id);
                        contact.State = 'D';
                    }

                    // Only states ' ', 'D' and 'P' are closed here; any other state goes to the
                    // else branch as not owned by this agent.
                    if (contact.State == ' ' || contact.State == 'D' || contact.State == 'P')
                    {
                        // Change the state to terminated, so we can remove it from  the 
                        // list of contacts in a consistent way. 
                        contact.State = 'X';
                        state.Contacts.Remove(contact);
                        GenerateClientStateEvent(session, state);
                        // Only initiated contacts are reported with @@ContactTerminated (id and
                        // disposition), transcribed and unlocked in the dispatcher. Initiated is
                        // then cleared, so a second terminate does not repeat these steps.
                        if (contact.Initiated)
                        {
                            m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, state.AgentID, "@@ContactTerminated", new object[] { contact.Id, disposition });
                            HandleTranscription(contact);
                            m_Dispatcher.UnlockItem(DispatcherItemTypes.Contact, contact.Id);
                            contact.Initiated = false;
                        }
                        // Clearing the active contact is mirrored into the dispatcher's
                        // @@ActiveContact so both sides hold the same value.
                        if (contactId == state.ActiveContactId)
                        {
                            state.ActiveContactId = string.Empty;
                            m_Dispatcher.SetItemData(DispatcherItemTypes.Agent, state.AgentID, "@@ActiveContact", state.ActiveContactId);
                        }

                        if ((state.ActiveRole & ClientRoles.Supervisor) != 0)
                        {
                            // For supervisors, terminate does a pause. 
                            state.Pause = true;
                            // Stays in pause after terminate.
                        }
                        // Ready handling runs only without a disposition; with one, readiness is
                        // left to the later qualification, as the else branch notes.
                        if (completedWithoutQualification == false)
                        {
                            //
                            // Configure readiness after wrap-up depending 
                            // on the contact type.
                            //
                            int maxCallAutoReady;
                            // A missing or non-numeric setting means no limit. For example,
                            // without maxVoiceAutoReady the limit is int.MaxValue, so the
                            // currentCalls test always passes.
                            if (!int.TryParse(Settings["maxVoiceAutoReady"], out maxCallAutoReady))
                            {
                                maxCallAutoReady = int.MaxValue;
                            }

                            int maxMailAutoReady;
                            if (!int.TryParse(Settings["maxMailAutoReady"], out maxMailAutoReady))
                            {
                                maxMailAutoReady = int.MaxValue;
                            }

                            int maxChatAutoReady;
                            if (!int.TryParse(Settings["maxChatAutoReady"], out maxChatAutoReady))
                            {
                                maxChatAutoReady = int.MaxValue;
                            }

                            // Counts the contacts the agent still holds per media; currentCalls is
                            // compared with the voice limit below.
                            GetContactCount(state, out var currentCalls, out var currentMails, out var currentChats);
                            // reallyBusy from CanGetMoreVoice blocks the voice auto-ready path
                            // when true.
                            CanGetMoreVoice(state, out var reallyBusy);
                            CanGetMoreMail(state);
                            CanGetMoreChat(state);

                            // Auto-ready is considered only for voice contacts, and only when the
                            // agent is not paused (supervisors were just paused above) and not
                            // reallyBusy.
                            if (contact.Media == 'V' && !state.Pause && !reallyBusy)
                            {
                                if (contact.Media == 'V' || state.AutoReadyVoice)
                                {
                                    // same for all models
                                    if (currentCalls <= maxCallAutoReady)
                                    {

                                        // only if available voice hasn't alreay been
                                        // changed due to recalls.
                                        if (!state.AvailableVoice && !contact.WrapupHandled)
                                        {
                                            int? delay;
                                            if (contact.Media == 'V')
                                            {
                                                // The delay decides the path. For example, 500 takes
                                                // the delayed branch, while 150 or 0 fall through to
                                                // SetReady. Null also falls through, but first turns
                                                // AutoReadyVoice off.
                                                delay = ComputeAutoReadyDelay(state, contact);
                                            }
                                            else
                                            {
                                                delay = 0; // simple in real-time at the moment, as only other limit is the wrapup
                                            }
                                            // The pattern fails for null, so only a delay above
                                            // 200 takes this branch. Ready is then set later by
                                            // DelayedAutoReady, so SetReady below is skipped.
                                            if (delay is > 200)
                                            {
                                                // While waiting, the agent carries the
                                                // AutoReadyDelay pause code. SetAvailableState is
                                                // called with true before DelayedAutoReady is
                                                // scheduled with the delay.
                                                state.PauseCodeId = WellknownPauseIds.AutoReadyDelay;
                                                SetAvailableState(session, state, true);

                                                DelayedAutoReady(session, delay.Value);

                                                // Enable/disable actions
                                                delayedAutoReady = true;
                                            }
                                            else if (!delay.HasValue)
                                            {
                                                state.AutoReadyVoice = false;
                                            }
                                        }
                                        else if (contact.DistributionFailed)
                                        {
                                            // Voice pause required, otherwise the agent will immediately be 
                                            // re-readied by the xpress. Required till distribution issues (mails only?)
                                            // from the DIS should be deferred.
                                            state.AvailableVoice = false;
                                        }
                                    }
                                }
                            }

                            // Reached for every media type unless the delayed path above was taken.
                            if (!delayedAutoReady)
                            {
                                SetReady(session, state, false);
                            }
                        }
                        else
                        {
                            // CompleteWithoutQualification : the agent still has a contact, 
                            // and ready is set by the qualification
                        }
                    }
                    else
                    {
                        // This contact wasn't really owned by us. 
                        m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, state.AgentID, "@@ContactToClose", contact.Id);
                        // Nulling contact skips the state event and all database updates below;
                        // the dispatcher gets @@ContactToClose instead.
                        contact = null;
                    }
                }
            }

            // generate the contact state event
            if (contact != null)
            {
                // Queued outside the lock, for each contact actually closed by this call.
                session.AddEvent(new ContactStateEvent(contact));

#region contact history report table update

                int tryCount = 0;
                string dialHistory = null;

                // Both values are read in one call, in the order of the key array: index 0 is the
                // try count and index 1 the dial history.
                var contactData = m_Dispatcher.GetItemData(DispatcherItemTypes.Contact, contactId, new[]{"@@TryCount", "@@DialHistory"});

                if (contactData[0] != null)
                {
                    // Unboxed as int. A missing value leaves tryCount at 0, which adds nothing to
                    // TotalDialed or DialedCurrentActivity.
                    tryCount = (int) contactData[0]!;
                }
                if (contactData[1] != null)
                {
                    dialHistory = contactData[1]! as string;
                }

                // With LegacyDialingCount any positive count becomes 1; for example, 3 tries count
                // as 1, while 0 stays 0.
                if (tryCount > 0 && LegacyDialingCount)
                {
                    // count only one try per contact
                    tryCount = 1;
                }

                // Inbound and search-mode contacts get statements that also set State=9 and the
                // last-handler columns on their first update. All other contacts get only the
                // accumulating statements in the else branch.
                if (contact.Direction == "I" || contact.IsSearchMode)
                {
                    // search lists are read-write
                    // Lists are also writable for real inbounds.

                    if (!string.IsNullOrEmpty(contact.ContactListId))
                    {
                        // A failure in the campaign lookup, the connection or the statement is
                        // logged and swallowed, so the contact stays closed and the request still
                        // gets 200.
                        try
                        {
                            var campaign = m_AdminAccess.GetCampaign(contact.CampaignId);
                            using (var sqlcx = campaign.ConnectionProperties!.CreateConnection())
                            {
                                sqlcx.MonitorConnection();
                                sqlcx.Open();
                                using (var sqlc = sqlcx.CreateCommand())
                                {
                                    // The first update for a contact writes State and the
                                    // last-handler columns. SystemDataUpdated then makes later
                                    // updates on the same contact use the shorter statements.
                                    if (!contact.SystemDataUpdated)
                                    {
                                        // Without a disposition the statement also counts one more
                                        // handler, adds tryCount to TotalDialed and
                                        // DialedCurrentActivity, and merges DialHistory. With one,
                                        // only state, handler and duration columns change.
                                        if (string.IsNullOrEmpty(disposition))
                                        {
                                            // The table name is bracket-quoted with ']' doubled so
                                            // it stays one identifier. DialHistory keeps the four
                                            // greatest ';'-separated entries of old and new
                                            // history by string order; for example, old "a;c" plus
                                            // new "b;d;e" keeps b, c, d and e.
                                            sqlc.CommandText =
                                                $"UPDATE [{campaign.SystemTable?.Replace("]", "]]")}] SET [State]=9, LastHandler=@LastHandler,LastHandlerActivity=@LastHandlerActivity,LastContactId=@LastContactId,LastHandlingTime=@LastHandlingTime,LastHandlingDuration=@LastHandlingDuration, TotalHandlingDuration=case when TotalHandlingDuration is null then @LastHandlingDuration else TotalHandlingDuration+@LastHandlingDuration end, TotalHandlers=case when TotalHandlers is null then 1 else TotalHandlers+1 end, TotalDialed=TotalDialed+@tryCount, DialedCurrentActivity=DialedCurrentActivity+@tryCount, DialHistory=(select string_Agg(value, ';') from (select top 4 value from (select top 4 value from (select value from string_split(DialHistory, ';') union all select value from  string_split(@dialHistory, ';')) x order by value desc) y order by value asc) z) WHERE Internal__Id__=@Internal__Id__";
                                            sqlc.Parameters.AddWithValue("@tryCount", tryCount);
                                            if (!string.IsNullOrEmpty(dialHistory))
                                            {
                                                sqlc.Parameters.AddWithValue("@dialHistory", dialHistory);
                                            }
                                            else
                                            {
                                                // An empty history is bound as DBNull. string_split
                                                // then yields no rows, and only the stored entries
                                                // take part in the merge.
                                                sqlc.Parameters.Add(new SqlParameter("@dialHistory", DBNull.Value));
                                            }
                                        }
                                        else
                                        {
                                            sqlc.CommandText =
                                                $"UPDATE [{campaign.SystemTable?.Replace("]", "]]")}] SET [State]=9, LastHandler=@LastHandler,LastHandlerActivity=@LastHandlerActivity,LastContactId=@LastContactId,LastHandlingTime=@LastHandlingTime,LastHandlingDuration=@LastHandlingDuration, TotalHandlingDuration=case when TotalHandlingDuration is null then @LastHandlingDuration else TotalHandlingDuration+@LastHandlingDuration end WHERE Internal__Id__=@Internal__Id__";
                                        }

                                        sqlc.Parameters.AddWithValue("@LastHandler", state.AgentID);
                                        sqlc.Parameters.AddWithValue("@LastHandlerActivity", contact.ActivityId);
                                        sqlc.Parameters.AddWithValue("@LastContactId", contact.Id);
                                        // LastHandlingTime is the server's local time from
                                        // DateTime.Now.
                                        sqlc.Parameters.AddWithValue("@LastHandlingTime", DateTime.Now);
                                        // The flag is set here, before ExecuteNonQuery, so any
                                        // later update on this contact takes the shorter
                                        // statements.
                                        contact.SystemDataUpdated = true;
                                    }
                                    else
                                    {
                                        if (string.IsNullOrEmpty(disposition))
                                        {
                                            sqlc.CommandText =
                                                $"UPDATE [{campaign.SystemTable?.Replace("]", "]]")}] SET LastHandlingDuration=@LastHandlingDuration, TotalHandlingDuration=case when TotalHandlingDuration is null then @LastHandlingDuration else TotalHandlingDuration+@LastHandlingDuration end, TotalHandlers=case when TotalHandlers is null then 1 else TotalHandlers+1 end, TotalDialed=TotalDialed+@tryCount, DialedCurrentActivity=DialedCurrentActivity+@tryCount, DialHistory=(select string_Agg(value, ';') from (select top 4 value from (select top 4 value from (select value from string_split(DialHistory, ';') union all select value from  string_split(@dialHistory, ';')) x order by value desc) y order by value asc) z) WHERE Internal__Id__=@Internal__Id__";
                                            sqlc.Parameters.AddWithValue("@tryCount", tryCount);
                                            if (!string.IsNullOrEmpty(dialHistory))
                                            {
                                                sqlc.Parameters.AddWithValue("@dialHistory", dialHistory);
                                            }
                                            else
                                            {
                                                sqlc.Parameters.Add(new SqlParameter("@dialHistory", DBNull.Value));
                                            }
                                        }
                                        else
                                        {
                                            sqlc.CommandText =
                                                $"UPDATE [{campaign.SystemTable?.Replace("]", "]]")}] SET LastHandlingDuration=@LastHandlingDuration, TotalHandlingDuration=case when TotalHandlingDuration is null then @LastHandlingDuration else TotalHandlingDuration+@LastHandlingDuration end WHERE Internal__Id__=@Internal__Id__";
                                        }
                                    }

                                    // Duration is in whole seconds since StartTime, truncated by
                                    // the int cast. For example, 95.8 s is stored as 95 and also
                                    // added to TotalHandlingDuration.
                                    sqlc.Parameters.AddWithValue("@LastHandlingDuration", (int)DateTime.Now.Subtract(contact.StartTime).TotalSeconds);
                                    // The row is matched on Internal__Id__, which holds the
                                    // contact's ContactListId.
                                    sqlc.Parameters.AddWithValue("@Internal__Id__", contact.ContactListId);
                                    sqlc.ExecuteNonQuery();
                                }

                            }
                        }
                        catch (Exception ex)
                        {
                            BaseApplication.Monitoring.Log(ex);
                        }
                    }
                }
                else
                {
#endregion contact history report table update


#region campaign/recall database update

                    // for outbound contacts, try to lock the list. Lock the 
                    // destination list for a callback.
                    if (!string.IsNullOrEmpty(contact.ContactListId))
                    {
                        try
                        {
                            var campaign = m_AdminAccess.GetCampaign(contact.CampaignId);
                            using (var sqlcx = campaign.ConnectionProperties!.CreateConnection())
                            {
                                sqlcx.MonitorConnection();
                                sqlcx.Open();
                                using (var sqlc = sqlcx.CreateCommand())
                                {
                                    // Outbound rows never get State or the last-handler columns.
                                    // They only accumulate duration and, without a disposition,
                                    // handler count, dial counts and history.
                                    if (string.IsNullOrEmpty(disposition))
                                    {
                                        sqlc.CommandText =
                                            $"UPDATE [{campaign.SystemTable?.Replace("]", "]]")}] SET LastHandlingDuration=@LastHandlingDuration, TotalHandlingDuration=case when TotalHandlingDuration is null then @LastHandlingDuration else TotalHandlingDuration+@LastHandlingDuration end, TotalHandlers=case when TotalHandlers is null then 1 else TotalHandlers+1 end, TotalDialed=TotalDialed+@tryCount, DialedCurrentActivity=DialedCurrentActivity+@tryCount, DialHistory=(select string_Agg(value, ';') from (select top 4 value from (select top 4 value from (select value from string_split(DialHistory, ';') union all select value from  string_split(@dialHistory, ';')) x order by value desc) y order by value asc) z) WHERE Internal__Id__=@Internal__Id__";
                                        sqlc.Parameters.AddWithValue("@tryCount", tryCount);
                                        if (!string.IsNullOrEmpty(dialHistory))
                                        {
                                            sqlc.Parameters.AddWithValue("@dialHistory", dialHistory);
                                        }
                                        else
                                        {
                                            sqlc.Parameters.Add(new SqlParameter("@dialHistory", DBNull.Value));
                                        }
                                    }
                                    else
                                    {
                                        sqlc.CommandText =
                                            $"UPDATE [{campaign.SystemTable?.Replace("]", "]]")}] SET LastHandlingDuration=@LastHandlingDuration, TotalHandlingDuration=case when TotalHandlingDuration is null then @LastHandlingDuration else TotalHandlingDuration+@LastHandlingDuration end WHERE Internal__Id__=@Internal__Id__";
                                    }

                                    sqlc.Parameters.AddWithValue("@LastHandlingDuration", (int)DateTime.Now.Subtract(contact.StartTime).TotalSeconds);
                                    sqlc.Parameters.AddWithValue("@Internal__Id__", contact.ContactListId);
                                    sqlc.ExecuteNonQuery();
                                }

                            }
                        }
                        catch (Exception ex)
                        {
                            BaseApplication.Monitoring.Log(ex);
                        }
                    }
                }

#endregion campaign/recall database update

                // cleanup contact data - avoid storing in case of recycling
                m_Dispatcher.SetItemData(DispatcherItemTypes.Contact, contactId, new[]{"@@TryCount", "@@DialHistory"}, new object [2]);
            }

            // Reached after a close or a refused close. A paused agent with no contacts left gets
            // @@VoiceConnectionNotNeeded, for example a supervisor after terminating its last
            // contact.
            if (state is { Pause: true, Contacts.Count: 0 })
            {
                m_Dispatcher?.TriggerItem(DispatcherItemTypes.Agent, state.AgentID, "@@VoiceConnectionNotNeeded", null);
            }

            request?.Reject(200);
        }
    }
}
