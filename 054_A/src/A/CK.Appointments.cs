/*
 * Computes weekly slot availability and books, cancels and deletes appointments for an
 * appointments context, using that context's own SQL Server database. GetWeekSchedule and
 * CreateAppointment first resolve members from either the context or an area. When an area has no
 * members and the x_UseSubAreas setting is true, they use a single member built from the area
 * instead. Both then read the members' overlapping appointments, ordered by member id, into a
 * Group of per-member calendars. GetWeekSchedule feeds that group to a Schedule and writes each
 * day's slots as JavaScript array literals, while CreateAppointment applies the area's limits,
 * drops busy members and inserts a row for the least-loaded one. BookAppointment and
 * CancelAppointment start from an interaction id, read campaign data from the dispatcher, and hand
 * the resolved context to CreateAppointment or DeleteAppointment.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Belnolia;
using Belnolia.Applications.AgentExtensions;
using Belnolia.Agenda;


namespace A
{
    partial class CK : ZalriRex.ApplicationServer.BaseApplication, ZalriRex.ApplicationServer.ILegacyAuthorization
    {
        /// <summary>
        /// Doubles each single quote so a member or area id can be placed between quotes inside the
        /// SQL text, for example O'Neil becomes O''Neil. A null input returns null, which
        /// StringBuilder.Append adds as nothing, leaving an empty literal ''.
        /// </summary>
        static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Builds one line of JavaScript per day of the week containing date, for the members of
        /// the context (or of areaId when one is given). Each line reads new Array(new
        /// Date(ms,offsetMinutes,dst),new Array('time,level,state,label'),...,null). Days with no
        /// schedule slots produce no line. An empty string is returned when no members are found.
        /// </summary>
        internal string GetWeekSchedule(ZalriRex.Admin.AppointmentsContext context, DateTime date, string areaId, bool debug)
        {
            // Number of consecutive slots one default-length appointment spans, rounded up: a 45
            // minute duration at 15 minute granularity gives 3, and 50 minutes gives 4. It sets
            // how far the look-ahead below checks after each slot.
            int slotCount = (int)Math.Ceiling((double)context.DefaultAppointmentDuration / (double)context.Granularity);
            StringBuilder result = new StringBuilder();
            DateTime weekStart = date.Date;
            bool useSubAreas;
            // Set only when the member list is replaced by a single member made from the area. It
            // is passed to the Schedule so the area limits apply to that member.
            bool fakeMember = false;
            ZalriRex.Admin.AppointmentsArea area = null;
            if (!string.IsNullOrEmpty(areaId))
            {
                area = _admin.GetAppointmentsArea(areaId);
            }
            // A missing or unparsable x_UseSubAreas setting counts as false, so the area-as-member
            // fallback stays off.
            if (!bool.TryParse(m_Settings["x_UseSubAreas"], out useSubAreas))
            {
                useSubAreas = false;
            }
            // Walks back to the Monday on or before the given date: a Wednesday steps back two
            // days and a Sunday steps back six. A Monday stays as it is.
            while (weekStart.DayOfWeek != DayOfWeek.Monday)
            {
                weekStart = weekStart.AddDays(-1d);
            }
            // Exclusive end of the week, the following Monday at midnight. Both the appointment
            // query and the per-day loops stop before it.
            DateTime weekEnd = weekStart.AddDays(7d);
            try
            {
                ZalriRex.Admin.AppointmentsMember[] members = null;
                if (string.IsNullOrEmpty(areaId))
                {
                    members = _admin.GetAppointmentsMembersFromContext(context.Id);
                }
                else
                {
                    members = _admin.GetAppointmentsMembersFromArea(areaId);
                }
                // An empty or null member list is logged only when debug is on. It then falls
                // through to the area fallback and, failing that, to the "no members anywhere"
                // log.
                if (members == null || members.Length == 0)
                {
                    if (debug)
                    {
                        ZalriRex.ApplicationServer.BaseApplication.Monitoring.Log(string.Format("{0}.{1}: No members in context or area: x_FakeSubArea=[{2}], x_AreaId=[{3}]", context.Id, areaId, useSubAreas, area == null ? "<null>" : area.Id), "Agenda");
                    }
                    // With sub-areas enabled, the area itself becomes the only member, keyed by
                    // the area id. Its appointments are then found through the Usec row whose Id
                    // equals the area id.
                    if (useSubAreas && area != null)
                    {
                        ZalriRex.Admin.AppointmentsMember areaMember = new ZalriRex.Admin.AppointmentsMember();
                        areaMember.Id = area.Id;
                        members = new ZalriRex.Admin.AppointmentsMember[1]
                        {
                            areaMember
                        };
                        fakeMember = true;
                    }
                }
                if (members != null && members.Length != 0)
                {
                    StringBuilder query = new StringBuilder();
                    // The context-wide planning is loaded once here and turned into a PlanningMap
                    // for each day further down. A null result simply disables the state-2
                    // marking.
                    ZalriRex.Admin.Planning contextPlanning = _admin.GetPlanning(context.PlanningId);
                    // Selects each appointment joined to its owning Usec row, restricted to the
                    // member ids listed in the IN clause built below.
                    query.Append("SELECT Belnolia.Usec.Id, Belnolia.Appointments.FromTime, Belnolia.Appointments.ToTime, Belnolia.Appointments.Subject, Belnolia.Appointments.Description FROM Belnolia.Appointments INNER JOIN Belnolia.Usec ON Belnolia.Appointments.UsersecId = Belnolia.Usec.IdObj WHERE Belnolia.Usec.Id IN (");
                    for (int memberIndex = 0; memberIndex < members.Length; memberIndex++)
                    {
                        if (memberIndex > 0)
                        {
                            query.Append(',');
                        }
                        // Member ids are written into the SQL text as quoted literals, with
                        // SqlText doubling any quote inside them.
                        query.Append('\'').Append(SqlText(members[memberIndex].Id)).Append('\'');
                    }
                    query.Append(')');
                    if (!string.IsNullOrEmpty(areaId))
                    {
                        // When an area is given, appointments must also belong to Usec rows of
                        // that area, not just to the listed member ids.
                        query.Append(" AND Belnolia.Usec.AppointmentsAreaId='").Append(SqlText(areaId)).Append('\'');
                    }
                    // FromTime < @ToDate AND ToTime > @FromDate keeps every appointment that
                    // overlaps the week, including one running from Sunday 23:00 into the next
                    // Monday. Ordering by Id groups each member's rows together for the reader
                    // loop.
                    query.Append(" AND Belnolia.Usec.AppointmentsContextId=@ContextId AND Belnolia.Appointments.FromTime<@ToDate AND Belnolia.Appointments.ToTime>@FromDate ORDER BY Id, FromTime");

                    // The connection is created without a catalog and opened, and then switched to
                    // the context's own database. This lets one server hold separate databases per
                    // context.
                    System.Data.SqlClient.SqlConnection connection = connectionProperties.CreateConnectionNoInitialCatalog(context.Id);
                    ZalriRex.Data.SqlConnectionExtension.MonitorConnection(connection);
                    connection.Open();
                    try
                    {
                        connection.ChangeDatabase(connectionProperties.GetInitialCatalog(context.Id));
                        System.Data.SqlClient.SqlCommand command = connection.CreateCommand();
                        command.CommandText = query.ToString();
                        command.Parameters.AddWithValue("@FromDate", weekStart);
                        command.Parameters.AddWithValue("@ToDate", weekEnd);
                        command.Parameters.AddWithValue("@ContextId", context.Id);
                        System.Data.SqlClient.SqlDataReader reader = command.ExecuteReader();
                        Belnolia.Agenda.Group group;
                        Belnolia.Agenda.User user;
                        Belnolia.Agenda.Schedule schedule;

                        // The group gets a fresh random 32-digit hex name. Every member is added
                        // up front, so members without appointments still appear in the schedule.
                        group = new Belnolia.Agenda.Group(Guid.NewGuid().ToString("N"));
                        for (int userIndex = 0; userIndex < members.Length; userIndex++)
                        {
                            Belnolia.Agenda.User memberUser = new Belnolia.Agenda.User(members[userIndex].Id);
                            group.Add(memberUser);
                            // For members with their own planning, each non-working period of
                            // every day in the week is added to that member's calendar as a
                            // DummyAppointment with empty subject and description. The Schedule
                            // built from the group therefore receives those periods alongside real
                            // appointments.
                            if (!string.IsNullOrEmpty(members[userIndex].PlanningId))
                            {
                                DateTime planningDay = weekStart;
                                ZalriRex.AgendaServer.PlanningMap memberPlanning;
                                while (planningDay < weekEnd)
                                {
                                    // The planning is looked up again for every day of every
                                    // member, and each PlanningMap covers one day's periods.
                                    memberPlanning = new ZalriRex.AgendaServer.PlanningMap(_admin.GetPlanning(members[userIndex].PlanningId), planningDay);
                                    for (int periodIndex = 0; periodIndex < memberPlanning.Count; periodIndex++)
                                    {
                                        if (!memberPlanning[periodIndex].Working)
                                        {
                                            memberUser.Calendar.Add(new Belnolia.Agenda.DummyAppointment(members[userIndex].Id, memberPlanning[periodIndex].From, memberPlanning[periodIndex].To, "", "", (Belnolia.Agenda.Location)null));
                                            if (debug)
                                            {
                                                System.Diagnostics.Trace.WriteLine(string.Format("{0}: Not working {1}->{2}", members[userIndex].Description, memberPlanning[periodIndex].From, memberPlanning[periodIndex].To), "{0}/{1}/{2} {3}:{4}:{5}:{6}");
                                            }
                                        }
                                    }
                                    planningDay = planningDay.AddDays(1d);
                                }
                            }
                        }
                        // Caches the last user so consecutive rows for the same member, which the
                        // ORDER BY keeps adjacent, skip the group lookup.
                        user = null;
                        while (reader.Read())
                        {
                            string userId = reader["Id"].ToString();
                            Belnolia.Agenda.Appointment appointment = new Belnolia.Agenda.Appointment(userId, (DateTime)reader["fromTime"], (DateTime)reader["toTime"], (string)reader["Subject"], (string)reader["Description"], (Belnolia.Agenda.Location)null);
                            // A new id switches the cached user. It reuses the member already in
                            // the group, or adds a new User if the id is not in the group yet.
                            if (user == null || user.UserName != userId)
                            {
                                if (!group.Contains(userId))
                                {
                                    user = new Belnolia.Agenda.User(userId);
                                    group.Add(user);
                                }
                                else
                                {
                                    user = group[userId];
                                }
                            }
                            user.Calendar.Add(appointment);
                        }
                        reader.Close();
                        schedule = null;
                        // With an area, the Schedule also receives the area's MaxAppointments,
                        // MaxConcurentAppointments and the fakeMember flag. Without one, only
                        // granularity and the group are passed.
                        if (area != null)
                        {
                            schedule = new Belnolia.Agenda.Schedule(context.Granularity, group, area.MaxAppointments, area.MaxConcurentAppointments, fakeMember);
                        }
                        else
                        {
                            schedule = new Belnolia.Agenda.Schedule(context.Granularity, group);
                        }
                        schedule.Debug = debug;
                        DateTime currentDay = weekStart;
                        while (currentDay < weekEnd)
                        {
                            // Each day's window is the calendar day plus the time-of-day of the
                            // context's StartTime and EndTime. The date part of those settings is
                            // ignored.
                            DateTime dayStart = currentDay.Add(ZalriRex.Admin.AppointmentsContext.ConvertToDateTime(context.StartTime).TimeOfDay);
                            DateTime dayEnd = currentDay.Add(ZalriRex.Admin.AppointmentsContext.ConvertToDateTime(context.EndTime).TimeOfDay);
                            ZalriRex.AgendaServer.PlanningMap dayPlanning = null;
                            // The upper bound is pushed one millisecond past the configured end
                            // time before asking the schedule for that day's slots.
                            Belnolia.Agenda.ScheduleItem[] slots = schedule[dayStart, dayEnd.AddMilliseconds(1.0)];
                            if (contextPlanning != null)
                            {
                                dayPlanning = new ZalriRex.AgendaServer.PlanningMap(contextPlanning, currentDay);
                            }
                            // Days for which the schedule returns no slots are skipped entirely,
                            // so the output can have fewer than seven lines.
                            if (slots.Length != 0)
                            {
                                // Offset in minutes and the daylight-saving flag are sampled at
                                // noon. That keeps an early-morning clock change from giving a
                                // value that differs from most of the day.
                                int utcOffset = (int)TimeZone.CurrentTimeZone.GetUtcOffset(currentDay.AddHours(12.0)).TotalMinutes;
                                int daylightSaving = TimeZone.CurrentTimeZone.IsDaylightSavingTime(currentDay.AddHours(12.0)) ? 1 : 0;
                                StringBuilder dateEntry = result.Append("new Array(new Date(");
                                DateTime utcDay = currentDay.ToUniversalTime();
                                DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                                // Milliseconds since the Unix epoch in UTC, because ticks are 100
                                // ns and dividing by 10000 gives ms. A day exactly one day after
                                // the epoch gives 864,000,000,000 ticks / 10000 = 86,400,000.
                                dateEntry.Append((utcDay.Ticks - epoch.Ticks) / 10000L).Append(',').Append(utcOffset).Append(',').Append(daylightSaving).Append("),");
                                for (int slotIndex = 0; slotIndex < slots.Length; slotIndex++)
                                {
                                    // State 0 leaves the slot open. State 2 marks a slot outside
                                    // the context planning. State 1 marks a slot that is too soon,
                                    // or where the appointment starting there would run into an
                                    // area-occupied or non-working slot.
                                    int state = 0;
                                    // A slot the context planning reports as not working gets
                                    // state 2, and the remaining checks are skipped for it.
                                    if (dayPlanning != null && !dayPlanning.IsWorking(slots[slotIndex].From, slots[slotIndex].To))
                                    {
                                        if (debug)
                                        {
                                            System.Diagnostics.Trace.WriteLine(string.Format("Planning: Not working {0}->{1}", slots[slotIndex].From, slots[slotIndex].To), "{0}/{1}/{2} {3}:{4}:{5}:{6}");
                                        }
                                        state = 2;
                                    }
                                    else
                                    {
                                        // InitialDelay is read as hours. Slots starting before now
                                        // plus that many hours get state 1.
                                        if (slots[slotIndex].From < DateTime.Now.Add(new TimeSpan(context.InitialDelay, 0, 0)))
                                        {
                                            state = 1;
                                        }
                                        if (state == 0)
                                        {
                                            // Checks the next slotCount-1 slots, stopping at the
                                            // end of the day. With slotCount 3 at index 5 it
                                            // checks indices 6 and 7, and any area-occupied or
                                            // non-working one there makes this slot state 1.
                                            int nextIndex = slotIndex + 1;
                                            while (nextIndex < slotIndex + slotCount && nextIndex < slots.Length)
                                            {
                                                if (slots[nextIndex].OccupationLevel == ScheduleOccupationLevel.AreaOccupied)
                                                {
                                                    state = 1;
                                                }
                                                if (dayPlanning != null)
                                                {
                                                    if (!dayPlanning.IsWorking(slots[nextIndex].From, slots[nextIndex].To))
                                                    {
                                                        state = 1;
                                                    }
                                                }
                                                nextIndex++;
                                            }
                                        }
                                    }
                                    // The slot's own occupation is checked last, so an
                                    // area-occupied slot that passed the other tests still becomes
                                    // state 1.
                                    if (state == 0)
                                    {
                                        if (slots[slotIndex].OccupationLevel == ScheduleOccupationLevel.AreaOccupied)
                                        {
                                            state = 1;
                                        }
                                    }
                                    // All four values are packed into one quoted string separated
                                    // by commas: time name, numeric occupation level, state, and
                                    // the label passed through JScript escape. A null or empty
                                    // label leaves an empty fourth field.
                                    result.Append("new Array('").Append(slots[slotIndex].TimeName).Append(',').Append((int)slots[slotIndex].OccupationLevel).Append(',').Append(state).Append(',').Append(string.IsNullOrEmpty(slots[slotIndex].Label) ? "" : Microsoft.JScript.GlobalObject.escape(slots[slotIndex].Label)).Append("'),");
                                }
                                // A trailing null closes the day's array after the last slot
                                // entry's comma, and each day ends with a newline.
                                result.AppendLine("null)");
                            }
                            currentDay = currentDay.AddDays(1d);
                        }
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
                else
                {
                    // Reached only when neither the context/area nor the sub-area fallback yields
                    // any member, and the method then returns an empty string.
                    ZalriRex.ApplicationServer.BaseApplication.Monitoring.Log(string.Format("Context {0}: No members anywhere (area={1})", context.Id, areaId), "Agenda");
                }
            }
            catch (Exception ex)
            {
                ZalriRex.ApplicationServer.BaseApplication.Monitoring.Log(ex, "Agenda");
                throw;
            }
            return result.ToString();
        }

        /// <summary>
        /// Resolves the campaign and appointments context for an interaction and books an
        /// appointment through CreateAppointment. An empty string is returned whenever the
        /// dispatcher data, activity or context is missing.
        /// </summary>
        internal string BookAppointment(string interactionId, DateTime fromTime, int duration, string label, string areaId)
        {
            try
            {
                // Reads three values from the dispatcher item for this interaction. Index 0 is
                // used to find the activity and index 2 supplies the default area, while index 1
                // is read but not used here.
                object[] itemData = dispatcherClient.GetItemData(ZalriRex.Dispatcher.DispatcherItemTypes.Dispatcher, interactionId, new string[] { "acti_CampaignId", "acti_PlanningID", "cond_AppointmentsArea" });
                // Fewer than three values, or none at all, stops the booking with a log entry and
                // an empty result.
                if (itemData == null || itemData.Length < 3)
                {
                    ZalriRex.ApplicationServer.BaseApplication.Monitoring.Log(string.Format("Activity {0} hasn't any AppointmentsContext definition and/or a PlanningID", interactionId), "Agenda");
                    return "";
                }
                ZalriRex.Admin.IActivity activity = _admin.GetActivity(itemData[0] as string);
                if (activity == null)
                {
                    ZalriRex.ApplicationServer.BaseApplication.Monitoring.Log(string.Format("Campaign {0} related to the interaction {1} not found", itemData[0], interactionId), "Agenda");
                    return "";
                }
                ZalriRex.Admin.Campaign campaign = _admin.GetCampaign(activity.CampaignId);
                // A non-null areaId argument always wins, even when it is empty. Only a null
                // argument falls back to the interaction's cond_AppointmentsArea value.
                string area = areaId != null ? (areaId) : (itemData[2] as string);
                ZalriRex.Admin.AppointmentsContext context = campaign.AppointmentsContextValue;
                if (context == null)
                {
                    ZalriRex.ApplicationServer.BaseApplication.Monitoring.Log(string.Format("Campaign {0} doesn't have any AppointmentsContext defined ({1})", campaign.Id, interactionId), "Agenda");
                    return "";
                }
                // Zero or negative durations are replaced by the context's default duration in
                // minutes.
                if (duration <= 0)
                {
                    duration = context.DefaultAppointmentDuration;
                }
                // The label is passed both as subject and as label, so the stored Subject and
                // Label columns get the same text.
                return CreateAppointment(campaign, activity, label, context, fromTime, duration, label, area);
            }
            catch (Exception ex)
            {
                ZalriRex.ApplicationServer.BaseApplication.Monitoring.Log(ex, "Agenda");
                throw;
            }
        }

        /// <summary>
        /// Books one appointment of duration minutes at fromTime for the least-loaded available
        /// member of the area or context. It returns
        /// "id;epochMs;member;memberDesc;areaDesc;contextDesc;duration;mailbox" followed by a
        /// newline. It returns an empty string when no member can take it, and a bare newline when
        /// the insert does not affect exactly one row.
        /// </summary>
        internal string CreateAppointment(ZalriRex.Admin.Campaign campaign, ZalriRex.Admin.IActivity activity, string subject, ZalriRex.Admin.AppointmentsContext context, DateTime fromTime, int duration, string label, string areaId)
        {
            StringBuilder result = new StringBuilder();
            // The interval is half-open, fromTime to toTime, and both overlap queries below treat
            // it that way.
            DateTime toTime = fromTime.AddMinutes((double)duration);
            bool useSubAreas;
            bool fakeMember = false;
            // int.MaxValue means no limit. These stay in place unless the area gives positive
            // values or the member-count rules below replace them.
            int maxAppointments = int.MaxValue;
            int maxConcurrentAppointments = int.MaxValue;
            ZalriRex.Admin.AppointmentsArea area = null;
            if (!string.IsNullOrEmpty(areaId))
            {
                area = _admin.GetAppointmentsArea(areaId);
            }
            if (!bool.TryParse(m_Settings["x_UseSubAreas"], out useSubAreas))
            {
                useSubAreas = false;
            }
            try
            {
                List<ZalriRex.Admin.AppointmentsMember> members = null;
                if (string.IsNullOrEmpty(areaId))
                {
                    // A null member array from the lookup is turned into an empty list, so members
                    // is never null after this point.
                    members = new List<ZalriRex.Admin.AppointmentsMember>(_admin.GetAppointmentsMembersFromContext(context.Id) ?? (new ZalriRex.Admin.AppointmentsMember[0]));
                }
                else
                {
                    members = new List<ZalriRex.Admin.AppointmentsMember>(_admin.GetAppointmentsMembersFromArea(areaId) ?? (new ZalriRex.Admin.AppointmentsMember[0]));
                }
                if (members.Count == 0)
                {
                    ZalriRex.ApplicationServer.BaseApplication.Monitoring.Log(string.Format("{0}.{1}: No members in context or area: x_FakeSubArea=[{2}], x_AreaId=[{3}]", context.Id, areaId, useSubAreas, area == null ? "<null>" : area.Id), "Agenda");
                    // Same area-as-member fallback as the week schedule, keyed by the areaId
                    // argument.
                    if (useSubAreas && area != null)
                    {
                        ZalriRex.Admin.AppointmentsMember areaMember = new ZalriRex.Admin.AppointmentsMember();
                        areaMember.Id = areaId;
                        members = new List<ZalriRex.Admin.AppointmentsMember>(new ZalriRex.Admin.AppointmentsMember[1] { areaMember });
                        fakeMember = true;
                        // Only a positive MaxAppointments caps bookings. Zero or a negative value
                        // leaves the cap unlimited here, because there is no member count to
                        // subtract from.
                        if (area.MaxAppointments > 0)
                        {
                            maxAppointments = area.MaxAppointments;
                        }
                        if (area.MaxConcurentAppointments > 0)
                        {
                            maxConcurrentAppointments = area.MaxConcurentAppointments;
                        }
                        else
                        {
                            // A zero or negative concurrent limit is applied relative to
                            // maxAppointments. With maxAppointments 10 and
                            // MaxConcurentAppointments -2 it gives 8, and with no cap and 0 it
                            // stays int.MaxValue.
                            maxConcurrentAppointments = maxAppointments + area.MaxConcurentAppointments;
                        }
                    }
                }
                else
                {
                    // Drops every member whose own planning has a non-working period overlapping
                    // fromTime to toTime. The days checked run from fromTime's date through
                    // toTime's date, so 23:30 for 60 minutes checks two days.
                    for (int memberIndex = 0; memberIndex < members.Count; memberIndex++)
                    {
                        if (!string.IsNullOrEmpty(members[memberIndex].PlanningId))
                        {
                            DateTime planningDay = fromTime.Date;
                            bool removed = false;
                            // The removed flag stops further days once the member is gone, so the
                            // same index is not removed twice.
                            while (!removed && planningDay <= fromTime.AddMinutes((double)duration).Date)
                            {
                                ZalriRex.AgendaServer.PlanningMap memberPlanning = new ZalriRex.AgendaServer.PlanningMap(_admin.GetPlanning(members[memberIndex].PlanningId), planningDay);
                                int periodIndex = 0;
                                while (periodIndex < memberPlanning.Count)
                                {
                                    if (!memberPlanning[periodIndex].Working)
                                    {
                                        // From < toTime and To > fromTime is the overlap test, so
                                        // a period that only touches the appointment's edge does
                                        // not remove the member.
                                        if (memberPlanning[periodIndex].From < fromTime.AddMinutes((double)duration))
                                        {
                                            if (memberPlanning[periodIndex].To > fromTime)
                                            {
                                                // The post-decrement steps the index back so the for
                                                // loop revisits the slot now filled by the next
                                                // member. The break leaves the period loop.
                                                members.RemoveAt(memberIndex--);
                                                removed = true;
                                                break;
                                            }
                                        }
                                    }
                                    periodIndex++;
                                }
                                planningDay = planningDay.AddDays(1d);
                            }
                        }
                    }
                    if (area != null)
                    {
                        // A negative MaxAppointments is read as "members minus n": 5 remaining
                        // members with -1 allows 4. Zero keeps the cap unlimited.
                        if (area.MaxAppointments < 0)
                        {
                            maxAppointments = members.Count + area.MaxAppointments;
                        }
                        else if (area.MaxAppointments > 0)
                        {
                            maxAppointments = area.MaxAppointments;
                        }
                        // A positive concurrent limit is used as given. Otherwise it is the member
                        // count plus the value, so 0 means every member and -2 with 5 members
                        // means 3.
                        if (area.MaxConcurentAppointments > 0)
                        {
                            maxConcurrentAppointments = area.MaxConcurentAppointments;
                        }
                        else
                        {
                            maxConcurrentAppointments = members.Count + area.MaxConcurentAppointments;
                        }
                    }
                }
                // If every member was removed by their planning, nothing is queried and the result
                // stays empty.
                if (members.Count > 0)
                {
                    StringBuilder query = new StringBuilder();
                    // First query: all appointments of the remaining members on the whole days the
                    // appointment touches. Their count is checked against maxAppointments and they
                    // fill the calendars used to choose the least-loaded member.
                    query.Append("SELECT Belnolia.Usec.Id, Belnolia.Appointments.FromTime, Belnolia.Appointments.ToTime FROM Belnolia.Appointments INNER JOIN Belnolia.Usec ON Belnolia.Appointments.UsersecId = Belnolia.Usec.IdObj WHERE Belnolia.Usec.Id IN (");
                    for (int queryIndex = 0; queryIndex < members.Count; queryIndex++)
                    {
                        if (queryIndex > 0)
                        {
                            query.Append(',');
                        }
                        query.Append('\'').Append(SqlText(members[queryIndex].Id)).Append('\'');
                    }
                    query.Append(") AND Belnolia.Usec.AppointmentsContextId=@ContextId AND Belnolia.Appointments.FromTime<@ToDate AND Belnolia.Appointments.ToTime>@FromDate ORDER BY Id, FromTime");

                    System.Data.SqlClient.SqlConnection connection = connectionProperties.CreateConnectionNoInitialCatalog(context.Id);
                    ZalriRex.Data.SqlConnectionExtension.MonitorConnection(connection);
                    connection.Open();
                    try
                    {
                        connection.ChangeDatabase(connectionProperties.GetInitialCatalog(context.Id));
                        System.Data.SqlClient.SqlCommand command = connection.CreateCommand();
                        command.CommandText = query.ToString();
                        // The range covers from midnight of fromTime's day to midnight after
                        // toTime's day, so whole days are counted rather than just the requested
                        // interval.
                        command.Parameters.AddWithValue("@FromDate", fromTime.Date);
                        command.Parameters.AddWithValue("@ToDate", toTime.Date.AddDays(1d));
                        command.Parameters.AddWithValue("@ContextId", context.Id);
                        Belnolia.Agenda.Group group;
                        Belnolia.Agenda.User user;
                        int appointmentCount;
                        System.Data.SqlClient.SqlDataReader reader;
                        group = new Belnolia.Agenda.Group(Guid.NewGuid().ToString("N"));
                        // Members are added before reading, so a member with no appointments that
                        // day is in the group with an empty calendar and a count of zero.
                        for (int userIndex = 0; userIndex < members.Count; userIndex++)
                        {
                            group.Add(new Belnolia.Agenda.User(members[userIndex].Id));
                        }
                        user = null;
                        appointmentCount = 0;
                        reader = command.ExecuteReader();
                        try
                        {
                            while (reader.Read())
                            {
                                string userId = reader["Id"].ToString();
                                Belnolia.Agenda.Appointment appointment = new Belnolia.Agenda.Appointment(userId, (DateTime)reader["fromTime"], (DateTime)reader["toTime"], "", "", (Belnolia.Agenda.Location)null);
                                if (user == null || user.UserName != userId)
                                {
                                    if (!group.Contains(userId))
                                    {
                                        user = new Belnolia.Agenda.User(userId);
                                        group.Add(user);
                                    }
                                    else
                                    {
                                        user = group[userId];
                                    }
                                }
                                user.Calendar.Add(appointment);
                                // Counts every appointment row of all members on those days, not
                                // per member.
                                appointmentCount++;
                            }
                        }
                        finally
                        {
                            reader.Close();
                            command.Dispose();
                        }
                        // The booking goes ahead only while the day's total is below
                        // maxAppointments. A negative value skips this limit.
                        if (maxAppointments < 0 || appointmentCount < maxAppointments)
                        {
                            if (!fakeMember)
                            {
                                query = new StringBuilder();
                                // Second query, for real members: finds who already has an
                                // appointment overlapping the exact interval. No ORDER BY is
                                // needed because rows are only counted and matched.
                                query.Append("SELECT Belnolia.Usec.Id FROM Belnolia.Appointments INNER JOIN Belnolia.Usec ON Belnolia.Appointments.UsersecId = Belnolia.Usec.IdObj WHERE  Belnolia.Usec.Id IN (");
                                for (int busyIndex = 0; busyIndex < members.Count; busyIndex++)
                                {
                                    if (busyIndex > 0)
                                    {
                                        query.Append(',');
                                    }
                                    query.Append('\'').Append(SqlText(members[busyIndex].Id)).Append('\'');
                                }
                                query.Append(") AND Belnolia.Usec.AppointmentsContextId=@ContextId AND Belnolia.Appointments.FromTime<@ToDate AND Belnolia.Appointments.ToTime>@FromDate");
                                command = connection.CreateCommand();
                                command.CommandText = query.ToString();
                                // This time the parameters are the precise start and end, unlike
                                // the whole-day range of the first query.
                                command.Parameters.AddWithValue("@FromDate", fromTime);
                                command.Parameters.AddWithValue("@ToDate", toTime);
                                command.Parameters.AddWithValue("@ContextId", context.Id);
                                reader = command.ExecuteReader();
                                int busyCount = 0;
                                try
                                {
                                    // Every overlapping row raises busyCount, so a member with two
                                    // clashing appointments counts twice. Each busy member is
                                    // taken out of the candidate group.
                                    while (reader.Read())
                                    {
                                        string busyId = reader["Id"].ToString();
                                        busyCount++;
                                        if (group.Contains(busyId))
                                        {
                                            group.Remove(busyId);
                                        }
                                    }
                                }
                                finally
                                {
                                    reader.Close();
                                    command.Dispose();
                                }
                                // Reaching the concurrent limit empties the group, which skips the
                                // insert and leaves the result empty.
                                if (busyCount >= maxConcurrentAppointments)
                                {
                                    group.Clear();
                                }
                            }
                            else
                            {
                                command = connection.CreateCommand();
                                // For the area member, the query counts all appointments of Usec
                                // rows in the area that overlap the interval, whichever member
                                // they belong to.
                                command.CommandText = "SELECT  Belnolia.Appointments.UsersecId FROM Belnolia.Appointments INNER JOIN Belnolia.Usec ON Belnolia.Appointments.UsersecId = Belnolia.Usec.IdObj WHERE Belnolia.Usec.AppointmentsAreaId=@AreaId AND Belnolia.Usec.AppointmentsContextId=@ContextId AND Belnolia.Appointments.FromTime<@ToDate AND Belnolia.Appointments.ToTime>@FromDate";
                                command.Parameters.AddWithValue("@AreaId", areaId);
                                command.Parameters.AddWithValue("@FromDate", fromTime);
                                command.Parameters.AddWithValue("@ToDate", toTime);
                                command.Parameters.AddWithValue("@ContextId", context.Id);
                                reader = command.ExecuteReader();
                                int areaCount = 0;
                                try
                                {
                                    while (reader.Read())
                                    {
                                        areaCount++;
                                    }
                                }
                                finally
                                {
                                    reader.Close();
                                    command.Dispose();
                                }
                                // The area member is never removed individually. Only the
                                // concurrent limit can block it, by clearing the group.
                                if (areaCount >= maxConcurrentAppointments)
                                {
                                    group.Clear();
                                }
                            }
                            if (group.Count > 0)
                            {
                                // Picks the candidate with the fewest appointments loaded by the
                                // first query, and the first one wins a tie. The 999999 start only
                                // matters if every calendar already holds that many entries.
                                int minCount = 999999;
                                int bestIndex = -1;
                                for (int candidateIndex = 0; candidateIndex < group.Count; candidateIndex++)
                                {
                                    if (group[candidateIndex].Calendar.Count < minCount)
                                    {
                                        minCount = group[candidateIndex].Calendar.Count;
                                        bestIndex = candidateIndex;
                                    }
                                }
                                command = connection.CreateCommand();
                                command.CommandText = "INSERT INTO Belnolia.Appointments (Id, UsersecId, AppointmentsContextId, AppointmentsAreaId, AcdactivitiesId, AcdcampaignactivitiesId, Description, FromTime, ToTime, DisabledContactId, Label, ResourceId, HasExported, Subject, Source) VALUES (@Id, @UsersecId, @AppointmentsContextId, @AppointmentsAreaId, @AcdactivitiesId, @AcdcampaignactivitiesId, @Description, @FromTime, @ToTime, NULL, @Label, NULL, 0, @Subject, 1)";
                                string appointmentId;
                                string description;
                                appointmentId = Guid.NewGuid().ToString("N");
                                // Description is the label text before its first backslash, so
                                // "Sales\Demo" gives "Sales". Without a backslash, or with no
                                // label, the context description is used.
                                if (string.IsNullOrEmpty(label) || label.IndexOf('\\') < 0)
                                {
                                    description = context.Description;
                                }
                                else
                                {
                                    description = label.Substring(0, label.IndexOf('\\'));
                                }
                                command.Parameters.AddWithValue("@Id", appointmentId);
                                // The chosen member's user name is stored as UsersecId. ResourceId
                                // and DisabledContactId are always NULL, HasExported is 0 and
                                // Source is 1.
                                command.Parameters.AddWithValue("@UsersecId", group[bestIndex].UserName);
                                command.Parameters.AddWithValue("@AppointmentsContextId", context.Id);
                                // Null area, campaign, activity, subject and label values are
                                // written as empty strings rather than database NULLs.
                                command.Parameters.AddWithValue("@AppointmentsAreaId", areaId == null ? "" : areaId);
                                command.Parameters.AddWithValue("@AcdactivitiesId", campaign == null ? "" : campaign.Id);
                                command.Parameters.AddWithValue("@AcdcampaignactivitiesId", activity == null ? "" : activity.Id);
                                command.Parameters.AddWithValue("@Subject", subject == null ? "" : subject);
                                command.Parameters.AddWithValue("@FromTime", fromTime);
                                command.Parameters.AddWithValue("@ToTime", toTime);
                                command.Parameters.AddWithValue("@Description", description);
                                command.Parameters.AddWithValue("@Label", label == null ? "" : label);
                                // The response fields are only appended when exactly one row was
                                // inserted. Otherwise the final AppendLine leaves just a newline.
                                if (command.ExecuteNonQuery() == 1)
                                {
                                    result.Append(appointmentId).Append(';');
                                    // Start time as milliseconds since the Unix epoch in UTC,
                                    // computed the same way as the week schedule's dates.
                                    result.Append((fromTime.ToUniversalTime().Ticks - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks) / 10000L).Append(';');
                                    result.Append(group[bestIndex].UserName);
                                    if (!string.IsNullOrEmpty(group[bestIndex].UserName))
                                    {
                                        // The extra fields are added only for a non-empty member
                                        // name, and the member is looked up again to get its
                                        // description and mailbox.
                                        ZalriRex.Admin.AppointmentsMember member = _admin.GetAppointmentsMember(group[bestIndex].UserName);
                                        result.Append(';');
                                        // Descriptions and mailbox go through JScript escape so
                                        // the semicolons separating the fields stay unambiguous. A
                                        // missing member or area gives empty fields.
                                        result.Append(Microsoft.JScript.GlobalObject.escape(member == null ? "" : member.Description)).Append(';');
                                        result.Append(Microsoft.JScript.GlobalObject.escape(area == null ? "" : area.Description)).Append(';');
                                        result.Append(Microsoft.JScript.GlobalObject.escape(context.Description)).Append(';');
                                        result.Append(duration).Append(';');
                                        result.Append(Microsoft.JScript.GlobalObject.escape(member == null ? "" : member.MailboxId));
                                    }
                                }
                                result.AppendLine();
                            }
                        }
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                ZalriRex.ApplicationServer.BaseApplication.Monitoring.Log(ex, "Agenda");
                throw;
            }
            return result.ToString();
        }

        /// <summary>
        /// Cancels an appointment by finding the interaction's activity and its campaign's
        /// appointments context through the dispatcher. It then delegates to DeleteAppointment,
        /// which returns the deleted row count as text.
        /// </summary>
        internal string CancelAppointment(string interactionId, string appointmentId)
        {
            try
            {
                object[] itemData = dispatcherClient.GetItemData(ZalriRex.Dispatcher.DispatcherItemTypes.Dispatcher, interactionId, new string[] { "acti_CampaignId", "acti_PlanningID", "cond_AppointmentsArea" });
                ZalriRex.Admin.IActivity activity = _admin.GetActivity(itemData[0] as string);
                // The context decides which database the delete runs against, so the interaction
                // must belong to the same context as the appointment.
                return DeleteAppointment(_admin.GetCampaign(activity.CampaignId).AppointmentsContextValue, appointmentId);
            }
            catch (Exception ex)
            {
                ZalriRex.ApplicationServer.BaseApplication.Monitoring.Log(ex, "Agenda");
                throw;
            }
        }

        internal string GetAppointment(string appointmentId)
        {
            return null;
        }

        /// <summary>
        /// Validates the chain from interaction to activity, campaign and appointments context. An
        /// empty string is returned at the first missing link.
        /// </summary>
        internal string FindAppointmentsMembers(string interactionId, string areaId)
        {
            try
            {
                if (string.IsNullOrEmpty(interactionId))
                {
                    ZalriRex.ApplicationServer.BaseApplication.Monitoring.Log("No valid interaction ID", "Agenda");
                    return "";
                }
                object[] itemData = dispatcherClient.GetItemData(ZalriRex.Dispatcher.DispatcherItemTypes.Dispatcher, interactionId, new string[] { "acti_CampaignId", "acti_PlanningID", "cond_AppointmentsArea" });
                // Index 0 of the dispatcher data must be a non-empty string id, or the lookup
                // stops here.
                if (string.IsNullOrEmpty(itemData[0] as string))
                {
                    ZalriRex.ApplicationServer.BaseApplication.Monitoring.Log("Interaction port doesn't define any CampaignId", "Agenda");
                    return "";
                }
                ZalriRex.Admin.IActivity activity = _admin.GetActivity(itemData[0] as string);
                // As in BookAppointment, only a null areaId falls back to the interaction's area
                // value.
                string area = areaId != null ? (areaId) : (itemData[2] as string);
                if (activity == null)
                {
                    ZalriRex.ApplicationServer.BaseApplication.Monitoring.Log("Campaign not found", "Agenda");
                    return "";
                }
                ZalriRex.Admin.Campaign campaign = _admin.GetCampaign(activity.CampaignId);
                if (campaign == null)
                {
                    ZalriRex.ApplicationServer.BaseApplication.Monitoring.Log("No related contact", "Agenda");
                    return "";
                }
                if (campaign.AppointmentsContextValue == null)
                {
                    ZalriRex.ApplicationServer.BaseApplication.Monitoring.Log("No appointments context on campaign context", "Agenda");
                    return "";
                }
                if (!string.IsNullOrEmpty(area))
                {
                    _admin.GetAppointmentsArea(area);
                }
                if (string.IsNullOrEmpty(areaId))
                {
                    _admin.GetAppointmentsMembersFromContext(campaign.AppointmentsContextValue.Id);
                }
                else
                {
                    _admin.GetAppointmentsMembersFromArea(area);
                }
            }
            catch (Exception ex)
            {
                ZalriRex.ApplicationServer.BaseApplication.Monitoring.Log(ex, "Agenda");
                throw;
            }
            return null;
        }

        /// <summary>
        /// Deletes the appointment with the given id from the context's database and returns the
        /// affected row count as text, for example "1" when found and "0" when no row matches.
        /// </summary>
        internal string DeleteAppointment(ZalriRex.Admin.AppointmentsContext context, string appointmentId)
        {
            try
            {
                System.Data.SqlClient.SqlConnection connection = connectionProperties.CreateConnectionNoInitialCatalog(context.Id);
                ZalriRex.Data.SqlConnectionExtension.MonitorConnection(connection);
                connection.Open();
                try
                {
                    // Same connection setup as the other methods: connect without a catalog, open,
                    // then switch to the context's database.
                    connection.ChangeDatabase(connectionProperties.GetInitialCatalog(context.Id));
                    System.Data.SqlClient.SqlCommand command = connection.CreateCommand();
                    command.CommandText = "DELETE FROM Belnolia.Appointments WHERE Id=@Id";
                    command.Parameters.AddWithValue("@Id", appointmentId);
                    int deleted = command.ExecuteNonQuery();
                    // The count is returned from inside the try, and the finally block still
                    // closes the connection before the value reaches the caller.
                    return deleted.ToString();
                }
                finally
                {
                    connection.Close();
                }
            }
            catch (Exception ex)
            {
                ZalriRex.ApplicationServer.BaseApplication.Monitoring.Log(ex, "Agenda");
                throw;
            }
        }
    }
}
