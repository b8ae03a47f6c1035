using System;
using System.Text.RegularExpressions;
using System.Threading;
using ContextData.Tests;
using Xunit;

namespace Agenda.Tests
{
    /// <summary>
    /// The agenda server (054 + 061) of the shipped configuration (/agenda/ and its agent functions on
    /// ClientApp /agent/), on CampaignServer's appointments context "visits" (member Eve, open on
    /// Mondays 9:00 to 12:00, 30 minute slots, one hour appointments).
    /// </summary>
    public class AgendaTests : IClassFixture<CampaignServer>
    {
        private readonly CampaignServer m_Server;
        private readonly DateTime m_Monday;
        private readonly string m_Interaction = "ag" + Guid.NewGuid().ToString("N").Substring(0, 6);

        public AgendaTests(CampaignServer server)
        {
            m_Server = server;
            // A Monday far enough ahead for every slot to be bookable, one per test (each books its own week).
            DateTime day = DateTime.Today.AddDays(14 + 7 * (Interlocked.Increment(ref s_Week)));
            while (day.DayOfWeek != DayOfWeek.Monday) day = day.AddDays(1);
            m_Monday = day;
            // The interaction the agent books for: its activity (acti_CampaignId) leads to the campaign and its context.
            using (var line = server.Dispatcher())
            {
                line.Ask("add Contact " + m_Interaction);
                line.Ask("set Contact " + m_Interaction + " acti_CampaignId " + CampaignServer.Activity);
            }
            server.Get("/agent/?action=~connect");
        }

        private static int s_Week;

        private static long Ms(DateTime local)
        {
            return (long)(local.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
        }

        private string TimeSlots(DateTime day)
        {
            return m_Server.Get("/agenda/?agendaserver=listtimeslot&context=" + Uri.EscapeDataString(CampaignServer.Context) + "&start=" + day.ToString("yyyyMMddHHmmss"));
        }

        private string Appointments(DateTime day)
        {
            return m_Server.Get("/agenda/?agendaserver=listappointments&context=" + Uri.EscapeDataString(CampaignServer.Context) + "&start=" + day.ToString("yyyyMMddHHmmss") + "&duration=1440");
        }

        private string Book(DateTime from, int minutes, string label)
        {
            return m_Server.Post("/agent/?action=BookAppointment", m_Interaction + "\n" + Ms(from) + "\n" + minutes + "\n" + label + "\n");
        }

        /// <summary>The slot "HH:mm,level,state" of the day's line of a week schedule.</summary>
        private static string Slot(string schedule, DateTime day, string time)
        {
            foreach (string line in schedule.Split('\n'))
            {
                if (line.StartsWith("new Array(new Date(" + Ms(day) + ","))
                    return Regex.Match(line, "'(" + time + ",\\d+,\\d+),").Groups[1].Value;
            }
            return null;
        }

        [Fact]
        public void AppointmentIsBookedListedAndCancelled()
        {
            Assert.Equal("09:00,0,0", Slot(TimeSlots(m_Monday), m_Monday, "09:00"));

            string booked = Book(m_Monday.AddHours(9), 60, "First visit");
            string[] fields = booked.Trim().Split(';');
            Assert.Matches("^[0-9a-f]{32}$", fields[0]);
            Assert.Equal(Ms(m_Monday.AddHours(9)).ToString(), fields[1]);
            Assert.Equal(CampaignServer.Eve, fields[2]);
            Assert.Equal("Eve", fields[3]);

            string listed = Appointments(m_Monday);
            Assert.Equal(fields[0] + ";" + Ms(m_Monday.AddHours(9)) + ";" + Ms(m_Monday.AddHours(10)) + ";" + CampaignServer.Eve + ";First%20visit", listed.Trim());

            // The agent function GetMemberAppointments answers the member's week with the booking.
            Assert.Contains("<appointment time=\"09:00,4,1,First%20visit\"/>", m_Server.Post("/agent/?action=GetMemberAppointments", Ms(m_Monday) + "\n" + CampaignServer.Eve + "\n"));

            // The agent function GetAppointments answers the week schedule of the context.
            string week = m_Server.Post("/agent/?action=GetAppointments", CampaignServer.Context + "\n" + Ms(m_Monday) + "\n\n");
            Assert.Equal("09:00,4,1", Slot(week, m_Monday, "09:00"));

            Assert.Equal("1", m_Server.Post("/agent/?action=CancelAppointment", m_Interaction + "\n" + fields[0] + "\n"));
            Assert.Equal("", Appointments(m_Monday));
            Assert.Equal("09:00,0,0", Slot(TimeSlots(m_Monday), m_Monday, "09:00"));
        }

        [Fact]
        public void WeekScheduleFollowsThePlanningAndBookingsDoNotOverlap()
        {
            Book(m_Monday.AddHours(9), 60, "Taken");
            string week = TimeSlots(m_Monday);
            Assert.Contains("new Array('09:00,4,1,Taken'),new Array('09:30,4,1,Taken'),", week); // the booking's label, each slot a string
            Assert.Equal("08:30,0,2", Slot(week, m_Monday, "08:30"));       // before opening: closed
            Assert.Equal("09:00,4,1", Slot(week, m_Monday, "09:00"));       // booked, Eve is the only member
            Assert.Equal("09:30,4,1", Slot(week, m_Monday, "09:30"));
            Assert.Equal("10:00,0,0", Slot(week, m_Monday, "10:00"));
            Assert.Equal("11:30,0,1", Slot(week, m_Monday, "11:30"));       // an hour from 11:30 runs past closing
            Assert.Equal("12:00,0,2", Slot(week, m_Monday, "12:00"));
            Assert.Equal("10:00,0,2", Slot(week, m_Monday.AddDays(1), "10:00")); // closed all Tuesday

            // One member: an appointment overlapping hers is refused, the next free hour is taken.
            Assert.Equal("", Book(m_Monday.AddHours(9.5), 60, "Overlap").Trim());
            Assert.Equal("", Book(m_Monday.AddHours(8.5), 60, "Overlap").Trim());
            Assert.StartsWith(CampaignServer.Eve, Book(m_Monday.AddHours(10), 60, "Next").Split(';')[2]);
            Assert.Equal(2, Appointments(m_Monday).Trim().Split('\n').Length);
        }

        /// <summary>An interaction that carries its planning id books in the context when no area is given.</summary>
        [Fact]
        public void BookingWithoutAreaTakesTheInteractionsAppointmentsArea()
        {
            using (var line = m_Server.Dispatcher())
                line.Ask("set Contact " + m_Interaction + " acti_PlanningID " + CampaignServer.Planning);
            Assert.Contains(";" + CampaignServer.Eve + ";", Book(m_Monday.AddHours(9), 60, "Planned"));
        }
    }
}
