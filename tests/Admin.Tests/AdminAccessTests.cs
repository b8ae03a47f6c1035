using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading;
using Xunit;
using ZalriRex.Admin;
using static Admin.Tests.AdminDatabase;

namespace Admin.Tests
{
	public class AdminAccessTests : IClassFixture<AdminDatabase>
	{
		readonly AdminDatabase m_Db;

		public AdminAccessTests(AdminDatabase db)
		{
			m_Db = db;
		}

		/// <summary>
		/// E3: Start creates the admin tables from the entities; records written to them are loaded
		/// and answered by the lookups; records added, changed and removed raise the events on the
		/// next refresh.
		/// </summary>
		[Fact]
		public void StartCreatesTheStructure_LoadsTheRecords_AndReportsTheirChanges()
		{
			foreach (string table in new[] { "Agents", "Campaigns", "Activities", "OutboundActivities", "Queues", "Carriers", "NumberingRules", "Planning", "PlanningTimeSpans", "RoleMembers", "ObjectsSecurity", "EnumMediaTypes" })
				Assert.Equal(1, Convert.ToInt32(m_Db.Execute("select count(*) from sysobjects where xtype = 'U' and name = '" + table + "'")));
			Assert.Equal("Voice", m_Db.Execute("select Description from EnumMediaTypes where Id = 1"));

			m_Db.Execute("insert into Agents (Id, Account, FirstName, LastName) values ('" + Id("ann") + "', '1001', 'Ann', 'Smith')");
			m_Db.Execute("insert into Campaigns (Id, Description) values ('" + Id("sales") + "', 'Sales')");
			m_Db.Execute("insert into Queues (Id, Description, ShortCode) values ('" + Id("sales-q") + "', 'Sales queue', '77')");
			m_Db.Execute("insert into Activities (Id, CampaignId, Description, QueueId) values ('" + Id("sales-out") + "', '" + Id("sales") + "', 'Sales calls', '" + Id("sales-q") + "')");
			m_Db.Execute("insert into OutboundActivities (Id, CarrierId) values ('" + Id("sales-out") + "', '" + Id("carrier") + "')");
			m_Db.Execute("insert into Carriers (Id, Description) values ('" + Id("carrier") + "', 'Carrier')");
			m_Db.Execute("insert into NumberingRules (Id, LocationId, CallType, Source, Destination, Allowed, Precedence) values ('" + Id("be") + "', '" + Id("office") + "', 1, '*', '0032*', 1, 1)");
			m_Db.Execute("insert into Planning (Id, Description) values ('" + Id("hours") + "', 'Office hours')");
			// Monday 08:00 open, 18:00 closed.
			m_Db.Execute("insert into PlanningTimeSpans (Id, PlanningId, StartTime, Closed) values ('" + Id("mon-open") + "', '" + Id("hours") + "', " + (1 * 1440 + 480) + ", 0)");
			m_Db.Execute("insert into PlanningTimeSpans (Id, PlanningId, StartTime, Closed) values ('" + Id("mon-close") + "', '" + Id("hours") + "', " + (1 * 1440 + 1080) + ", 1)");
			m_Db.Admin.SyncUpdate();

			Agent agent = m_Db.Admin.GetAgentByAccount("1001");
			Assert.Equal("Ann Smith", agent.ShortDisplayText);
			OutboundActivity activity = Assert.IsType<OutboundActivity>(m_Db.Admin.GetActivity(Id("sales-out")));
			Assert.Same(m_Db.Admin.GetCampaign(Id("sales")), activity.Activity.Campaign);
			Assert.Same(m_Db.Admin.GetQueue(Id("sales-q")), activity.Queue);
			Assert.Equal("Carrier", m_Db.Admin.GetCarrier(activity.CarrierId).Description);
			Assert.Equal(Id("be"), m_Db.Admin.GetMatchingNumberingRule(Id("office"), "", "003212345", NumberingCallType.OutboundGeneral).Id);
			DateTime nextCheck;
			Assert.True(m_Db.Admin.IsPlanningOpen(Id("hours"), new DateTime(2026, 12, 14, 9, 30, 0), out nextCheck));
			Assert.Equal(new DateTime(2026, 12, 14, 18, 0, 0), nextCheck);
			Assert.False(m_Db.Admin.IsPlanningOpen(Id("hours"), new DateTime(2026, 12, 14, 19, 0, 0), out nextCheck));

			var events = new List<string>();
			m_Db.Admin.QueueAddedEvent += q => { lock (events) events.Add("added " + q.Description); };
			m_Db.Admin.QueueUpdatedEvent += (o, n) => { lock (events) events.Add("updated " + o.Description + " -> " + n.Description); };
			m_Db.Admin.QueueDeletedEvent += q => { lock (events) events.Add("deleted " + q.Description); };
			m_Db.Execute("insert into Queues (Id, Description) values ('" + Id("support-q") + "', 'Support queue')");
			m_Db.Execute("update Queues set Description = 'Sales' where Id = '" + Id("sales-q") + "'");
			m_Db.Execute("delete from Queues where Id = '" + Id("support-q") + "'");
			m_Db.Admin.SyncUpdate();
			m_Db.Execute("insert into Queues (Id, Description) values ('" + Id("mail-q") + "', 'Mail queue')");
			m_Db.Execute("delete from Queues where Id = '" + Id("sales-q") + "'");
			m_Db.Admin.EnqueueUpdate();
			for (int i = 0; i < 100 && events.Count < 3; i++)
				Thread.Sleep(100);

			lock (events)
				Assert.Equal(new[] { "updated Sales queue -> Sales", "deleted Sales", "added Mail queue" }, events);
			Assert.Null(m_Db.Admin.GetQueue(Id("sales-q")));
		}

		/// <summary>
		/// The rule of a location that answers a call is the first one, in precedence order, of the
		/// call's type whose source and destination match ('*' prefix or suffix patterns, or regular
		/// expressions), restricted to its carrier when it names one; it then rewrites the number.
		/// </summary>
		[Fact]
		public void NumberingRulesMatchInPrecedenceOrder()
		{
			string loc = Id("lab");
			m_Db.Execute("insert into NumberingRules (Id, LocationId, CallType, Source, Destination, DestinationReplace, Precedence) values ('" + Id("inbound") + "', '" + loc + "', 0, '*', '0032*', null, 0)");
			m_Db.Execute("insert into NumberingRules (Id, LocationId, CallType, Source, Destination, DestinationReplace, Precedence) values ('" + Id("belgium") + "', '" + loc + "', 1, '*', '0032*', '+32*', 1)");
			m_Db.Execute("insert into NumberingRules (Id, LocationId, CallType, Source, Destination, Allowed, Precedence) values ('" + Id("premium") + "', '" + loc + "', 1, '*', '*999', 0, 2)");
			m_Db.Execute("insert into NumberingRules (Id, LocationId, CallType, Source, SourceIsRegExp, Destination, DestinationIsRegExp, Precedence) values ('" + Id("extensions") + "', '" + loc + "', 1, '^1[0-9]{3}$', 1, '^00(33|44)[0-9]+$', 1, 3)");
			m_Db.Execute("insert into NumberingRules (Id, LocationId, CallType, Source, Destination, Carrier, Precedence) values ('" + Id("carrier-b") + "', '" + loc + "', 1, '*', '*', '" + Id("carrB") + "', 4)");
			m_Db.Admin.SyncUpdate();

			NumberingRule rule = m_Db.Admin.GetMatchingNumberingRule(loc, null, "0032999", NumberingCallType.OutboundGeneral);
			Assert.Equal(Id("belgium"), rule.Id);
			Assert.Equal("+32999", rule.ApplyDestinationReplacement("0032999"));
			rule = m_Db.Admin.GetMatchingNumberingRule(loc, "2000", "0044999", NumberingCallType.OutboundGeneral);
			Assert.Equal(Id("premium"), rule.Id);
			Assert.False(rule.Allowed);
			Assert.Equal(Id("extensions"), m_Db.Admin.GetMatchingNumberingRule(loc, "1234", "0033123", NumberingCallType.OutboundGeneral).Id);
			Assert.Null(m_Db.Admin.GetMatchingNumberingRule(loc, "2000", "0033123", NumberingCallType.OutboundGeneral, Id("carrA")));
			Assert.Equal(Id("carrier-b"), m_Db.Admin.GetMatchingNumberingRule(loc, "2000", "0033123", NumberingCallType.OutboundGeneral, Id("carrB")).Id);
			Assert.Equal(Id("inbound"), m_Db.Admin.GetMatchingNumberingRule(loc, "2000", "0032123", NumberingCallType.InboundGeneral).Id);
		}

		/// <summary>
		/// A planning is open by its week's switch points unless a special day of the date says
		/// otherwise: a closed day, opening hours of its own, or another planning to apply. A closed
		/// inbound activity takes the closed action of the special day, else its default one.
		/// </summary>
		[Fact]
		public void PlanningsFollowTheirWeekAndSpecialDays()
		{
			string week = Id("week"), late = Id("late");
			m_Db.Execute("insert into Planning (Id, Description) values ('" + week + "', 'Week days'), ('" + late + "', 'Late opening')");
			for (int day = 1; day <= 5; day++)
				m_Db.Execute(string.Format("insert into PlanningTimeSpans (Id, PlanningId, StartTime, Closed) values ('{0}', '{1}', {2}, 0), ('{3}', '{1}', {4}, 1)",
					Id("open" + day), week, day * 1440 + 8 * 60, Id("close" + day), day * 1440 + 18 * 60));
			m_Db.Execute(string.Format("insert into PlanningTimeSpans (Id, PlanningId, StartTime, Closed) values ('{0}', '{1}', {2}, 0), ('{3}', '{1}', {4}, 1)",
				Id("late-open"), late, 4 * 1440 + 18 * 60, Id("late-close"), 4 * 1440 + 23 * 60));
			m_Db.Execute("insert into SpecialDays (Id, PlanningId, Day, Month, Year, Closed, StartRange, EndRange) values ('" + Id("xmas") + "', '" + week + "', 25, 12, 0, 1, 0, 0)");
			m_Db.Execute("insert into SpecialDays (Id, PlanningId, Day, Month, Year, Closed, StartRange, EndRange) values ('" + Id("eve") + "', '" + week + "', 24, 12, 2026, 0, 480, 720)");
			m_Db.Execute("insert into SpecialDays (Id, PlanningId, Day, Month, Year, Closed, PlanningTopApply) values ('" + Id("nye") + "', '" + week + "', 31, 12, 2026, 0, '" + late + "')");
			m_Db.Execute("insert into Activities (Id, Description) values ('" + Id("hotline") + "', 'Hotline')");
			m_Db.Execute("insert into InboundActivities (Id) values ('" + Id("hotline") + "')");
			m_Db.Execute("insert into ClosedActions (Id, ActivityId, PlanningId, ClosedReasonId, ActionType) values ('" + Id("closed") + "', '" + Id("hotline") + "', '" + week + "', null, 2), ('" + Id("closed-xmas") + "', '" + Id("hotline") + "', '" + week + "', '" + Id("xmas") + "', 1)");
			m_Db.Admin.SyncUpdate();

			DateTime next;
			Assert.True(m_Db.Admin.IsPlanningOpen(week, new DateTime(2026, 12, 23, 17, 59, 0), out next));
			Assert.Equal(new DateTime(2026, 12, 23, 18, 0, 0), next);
			Assert.False(m_Db.Admin.IsPlanningOpen(week, new DateTime(2026, 12, 26, 10, 0, 0), out next));
			Assert.Equal(new DateTime(2026, 12, 27, 0, 0, 0), next);
			Assert.False(m_Db.Admin.IsPlanningOpen(week, new DateTime(2026, 12, 25, 10, 0, 0), out next));
			Assert.True(m_Db.Admin.IsPlanningOpen(week, new DateTime(2026, 12, 24, 11, 0, 0), out next));
			Assert.Equal(new DateTime(2026, 12, 24, 12, 0, 0), next);
			Assert.False(m_Db.Admin.IsPlanningOpen(week, new DateTime(2026, 12, 24, 14, 0, 0), out next));
			Assert.False(m_Db.Admin.IsPlanningOpen(week, new DateTime(2026, 12, 31, 10, 0, 0), out next));
			Assert.True(m_Db.Admin.IsPlanningOpen(week, new DateTime(2026, 12, 31, 20, 0, 0), out next));

			Assert.Null(m_Db.Admin.CheckPlanning(Id("hotline"), new DateTime(2026, 12, 23, 10, 0, 0)));
			Assert.Equal(Id("closed"), m_Db.Admin.CheckPlanning(Id("hotline"), new DateTime(2026, 12, 23, 20, 0, 0)).Id);
			Assert.Equal(Id("closed-xmas"), m_Db.Admin.CheckPlanning(Id("hotline"), new DateTime(2026, 12, 25, 10, 0, 0)).Id);
		}

		/// <summary>
		/// Rights come from the roles an agent belongs to: the administration rights count on the
		/// default setting, the supervision right on any object, and for an object one role denying
		/// the right beats every role granting it. An agent's power on a contact that no role decides
		/// for its activity is what its queue's security context grants.
		/// </summary>
		[Fact]
		public void RightsFollowTheRoleTables()
		{
			foreach (string right in new[] { "admin", "adminagents", "adminteams", "adminqueues", "admincampaigns", "adminactivities", "adminothers", "adminobject", "supervisor", "supervisorown" })
				m_Db.Execute("insert into Rights (Id, Description) values ('" + Id(right) + "', '" + right + "')");
			foreach (string role in new[] { "hr", "readers", "blocked" })
				m_Db.Execute("insert into Roles (Id, Description) values ('" + Id(role) + "', '" + role + "')");
			string setting = Id("defaultsetting");
			m_Db.Execute("insert into ObjectsSecurity (RoleId, SecuredAdminObjectId, RightId, ReadAllowed) values ('" + Id("hr") + "', '" + setting + "', '" + Id("adminagents") + "', 1)");
			m_Db.Execute("insert into ObjectsSecurity (RoleId, SecuredAdminObjectId, RightId, ReadAllowed) values ('" + Id("readers") + "', '" + setting + "', '" + Id("supervisor") + "', 1)");
			m_Db.Execute("insert into ObjectsSecurity (RoleId, SecuredAdminObjectId, RightId, ReadAllowed) values ('" + Id("blocked") + "', '" + setting + "', '" + Id("supervisor") + "', 0)");
			m_Db.Execute("insert into RoleMembers (AgentId, RoleId) values ('" + Id("boss") + "', '" + Id("hr") + "'), ('" + Id("sup") + "', '" + Id("readers") + "'), ('" + Id("sup2") + "', '" + Id("readers") + "'), ('" + Id("sup2") + "', '" + Id("blocked") + "')");
			m_Db.Execute("insert into Queues (Id, Description) values ('" + Id("watched") + "', 'Watched')");
			m_Db.Execute("insert into Roles (Id, Description) values ('" + Id("callers") + "', 'callers')");
			m_Db.Execute("insert into ObjectsSecurity (RoleId, SecuredAdminObjectId, RightId, PowerUser) values ('" + Id("callers") + "', '" + Id("line-ctx") + "', '" + Id("agent") + "', 1)");
			m_Db.Execute("insert into RoleMembers (AgentId, RoleId) values ('" + Id("caller") + "', '" + Id("callers") + "')");
			m_Db.Execute("insert into Queues (Id, Description, SecurityContextId) values ('" + Id("line") + "', 'Line', '" + Id("line-ctx") + "')");
			m_Db.Execute("insert into Activities (Id, Description) values ('" + Id("line-in") + "', 'Line calls')");
			m_Db.Execute("insert into InboundActivities (Id) values ('" + Id("line-in") + "')");
			m_Db.Admin.SyncUpdate();
			Queue queue = m_Db.Admin.GetQueue(Id("watched"));

			Assert.True(m_Db.Admin.IsAdmin(Id("boss")));
			Assert.False(m_Db.Admin.IsAdmin(Id("sup")));
			Assert.True(m_Db.Admin.IsSupervisor(Id("sup")));
			Assert.False(m_Db.Admin.IsSupervisor(Id("boss")));
			Assert.Equal(true, m_Db.Admin.HasSupervisorReadRight(Id("sup"), queue));
			Assert.Equal(false, m_Db.Admin.HasSupervisorReadRight(Id("sup2"), queue));
			Assert.Null(m_Db.Admin.HasSupervisorReadRight(Id("nobody"), queue));
			Assert.True(m_Db.Admin.AgentPowerFlag(Id("caller"), Id("line-in"), Id("line")));
		}

		/// <summary>
		/// An attachment or a report path edited in place (their counts unchanged) is taken on the next refresh.
		/// </summary>
		[Fact]
		public void EditedAttachmentsAndReportPathsAreTakenOnTheNextRefresh()
		{
			m_Db.Execute("insert into Attachments (Id, Description, CampaignId, CompatibleMedias) values ('" + Id("price-list") + "', 'Prices', '" + Id("sales") + "', 1)");
			m_Db.Execute("insert into ReportsSettings (Id, ReportPath) values ('calls', '/reports/calls')");
			m_Db.Admin.SyncUpdate();
			m_Db.Execute("update Attachments set Description = 'Prices 2027' where Id = '" + Id("price-list") + "'");
			m_Db.Admin.SyncUpdate();
			Assert.Equal("Prices 2027", m_Db.Admin.GetAttachment(Id("price-list")).Description);
			m_Db.Execute("update ReportsSettings set ReportPath = '/reports/calls-2027' where Id = 'calls'");
			m_Db.Admin.SyncUpdate();
			Assert.Equal("/reports/calls-2027", m_Db.Admin.GetReportPath("calls"));
		}

		/// <summary>
		/// A campaign's qualification tree is its own copy of the qualification and keeps its settings.
		/// </summary>
		[Fact]
		public void ACampaignsQualificationKeepsItsSettings()
		{
			m_Db.Execute("insert into Qualifications (Id, Description, SystemMapping, Exportable, TriggerHangup, AddressBookId, KeepRecording, TranscriptionRuleSet) values ('" + Id("q-root") + "', 'Results', 3, 1, 1, '" + Id("book") + "', 2, 'rules')");
			m_Db.Execute("insert into Campaigns (Id, Description, Qualification) values ('" + Id("survey") + "', 'Survey', '" + Id("q-root") + "')");
			m_Db.Admin.SyncUpdate();

			Qualification copy = m_Db.Admin.GetCampaign(Id("survey")).QualificationValue;
			Assert.NotSame(m_Db.Admin.GetQualification(Id("q-root")), copy);
			Assert.Equal(new object[] { 3, true, true, Id("book"), 2, "rules" }, new object[] { copy.SystemMapping, copy.Exportable, copy.TriggerHangup, copy.AddressBookId, copy.KeepRecording, copy.TranscriptionRuleSet });
		}

		/// <summary>
		/// A campaign added with a system table of its own name gets its database; the procedure
		/// that moves a contact to a new activity adds the contact it does not know to that table.
		/// </summary>
		[Fact]
		public void ACampaignsNewActivityProcedureAddsTheContactToItsSystemTable()
		{
			string campaign = m_Db.Admin.AddCampaign(new Campaign { Description = "Calls", SystemTable = "Calls", UserTable = "Contacts", QuotasTable = "CallQuotas" });
			string database = m_Db.Admin.GetCampaign(campaign).ConnectionProperties.GetInitialCatalog();
			using (var connection = new SqlConnection(m_Db.Server + ";Initial Catalog=" + database))
			{
				connection.Open();
				var command = new SqlCommand("InternalSetNewActivity" + database, connection) { CommandType = CommandType.StoredProcedure };
				command.Parameters.AddWithValue("@id", "contact1");
				command.Parameters.AddWithValue("@state", 0);
				command.Parameters.AddWithValue("@currentActivity", Id("sales-out"));
				command.Parameters.AddWithValue("@now", DateTime.Now);
				command.Parameters.AddWithValue("@agent", Id("ann"));
				command.Parameters.AddWithValue("@lastHandlerActivity", Id("sales-out"));
				command.ExecuteNonQuery();
				Assert.Equal(Id("ann"), new SqlCommand("select LastHandler from Calls where Internal__Id__ = 'contact1'", connection).ExecuteScalar());
			}
		}
	}
}
