using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Xml;
using Tests.Common;
using ZalriRex;
using ZalriRex.Admin;
using ZalriRex.Data;

namespace Dialer.Tests
{
    /// <summary>
    /// An admin database on the SQL Server stand-in with a campaign made by AdminAccess (its
    /// database, tables and procedures), and what the dialer dials with: queues, teams serving
    /// them, agents, outbound activities, callback rules, contacts in the campaign's list.
    /// </summary>
    sealed class CampaignData
    {
        public readonly string AdminDatabase;
        public AdminAccess Admin { get; private set; }
        public string CampaignId { get; private set; }
        public string CampaignDatabase { get; private set; }

        public CampaignData(string prefix)
        {
            SqlServerStandIn.EnsureStarted();
            AdminDatabase = prefix + NewId().Substring(0, 12);
            Admin = Open();
            XmlDocument fields = new XmlDocument();
            fields.LoadXml("<FieldsConfig><FieldConfig><NewFieldName>Name</NewFieldName><DBType>String</DBType><Length>50</Length><Meaning>ContactDescription</Meaning></FieldConfig>" +
                "<FieldConfig><NewFieldName>Phone</NewFieldName><DBType>String</DBType><Length>30</Length><Meaning>HomePhoneNumber</Meaning></FieldConfig></FieldsConfig>");
            CampaignId = Admin.AddCampaign(new Campaign { Description = "Sales", SystemTable = "SystemData", UserTable = "ContactData", QuotasTable = "Quotas", FieldsConfig = fields });
            CampaignDatabase = Admin.GetCampaign(CampaignId).ConnectionProperties.GetInitialCatalog();
        }

        /// <summary>
        /// AdminAccess as the server's admin application makes it: in the HTTP domain "default",
        /// whose name begins the campaign databases' names.
        /// </summary>
        private AdminAccess Open()
        {
            AdminAccess admin = new AdminAccess(null, new DBConnectionProperties(SqlServerStandIn.ConnectionString(AdminDatabase)), "default");
            admin.Start(true, true);
            return admin;
        }

        /// <summary>The admin configuration read again (with what the test wrote since).</summary>
        public void Reload()
        {
            Admin.Stop();
            Admin = Open();
        }

        public static string NewId()
        {
            return Guid.NewGuid().ToString("N");
        }

        public object Execute(string database, string sql, params object[] values)
        {
            using (SqlConnection connection = new SqlConnection(SqlServerStandIn.ConnectionString(database)))
            {
                connection.Open();
                using (SqlCommand command = new SqlCommand(sql, connection))
                {
                    for (int i = 0; i < values.Length; i++)
                        command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
                    return command.ExecuteScalar();
                }
            }
        }

        /// <summary>A queue, a team serving it and agents of that team: (queue, agents).</summary>
        public Tuple<string, string[]> AddQueueAndAgents(int agents = 1)
        {
            string queue = NewId(), team = NewId();
            Execute(AdminDatabase, "insert into Queues (Id, Description) values (@p0, 'Outbound')", queue);
            Execute(AdminDatabase, "insert into Teams (Id, Description) values (@p0, 'Team')", team);
            Execute(AdminDatabase, "insert into TeamsCrossPoints (Id, QueueId, TeamId, BaseLevel, MaxWaitTime, MinWaitTime) values (@p0, @p1, @p2, 1, 0, 0)", NewId(), queue, team);
            string[] ids = new string[agents];
            for (int i = 0; i < agents; i++)
            {
                ids[i] = NewId();
                Execute(AdminDatabase, "insert into Agents (Id, Account, Active) values (@p0, @p1, 1)", ids[i], "agent" + ids[i].Substring(0, 6));
                Execute(AdminDatabase, "insert into AgentsTeams (AgentId, TeamId) values (@p0, @p1)", ids[i], team);
            }
            return Tuple.Create(queue, ids);
        }

        /// <summary>A callback rule with one action for an end reason: (reason, action, delay, validity).</summary>
        public string AddCallbackRule(DialDisconnectionReason reason, QualificationAction action, int relativeDelay, int validity)
        {
            string rule = NewId();
            Execute(AdminDatabase, "insert into CallbackRules (Id, Description) values (@p0, 'Rule')", rule);
            Execute(AdminDatabase, "insert into CallbackRuleActions (Id, CallbackRule, Precedence, ConsecutiveStatusCount, EndReason, Callback, Action, RelativeDelay, FixedTime, Validity, ForceProgressive, DialingModeOverride, LooseTarget, GenerateSupervisionAlert) " +
                "values (@p0, @p1, 1, 1, @p2, 0, @p3, @p4, 0, @p5, 0, 0, 1, 0)", NewId(), rule, (int)reason, (int)action, relativeDelay, validity);
            return rule;
        }

        /// <summary>An outbound activity of the campaign on a queue, in a dialing mode.</summary>
        public string AddActivity(string queue, DialingMode mode, int lines, string callbackRule = null, string blackListReference = null)
        {
            string activity = NewId();
            Execute(AdminDatabase, "insert into Activities (Id, CampaignId, Description, QueueId, MediaType, Lines, Active) values (@p0, @p1, @p2, @p3, 1, @p4, 1)", activity, CampaignId, mode.ToString(), queue, lines);
            Execute(AdminDatabase, "insert into OutboundActivities (Id, ModeValue, CallbackRuleId, BlackListProvider) values (@p0, @p1, @p2, @p3)", activity, (int)mode, callbackRule,
                blackListReference == null ? null : "<Root><Config providerid=\"BL1\"><Reference>" + blackListReference + "</Reference></Config></Root>");
            return activity;
        }

        /// <summary>A contact of the campaign's list, in an activity: its internal id.</summary>
        public string AddContact(string activity, string name, string phone)
        {
            string id = NewId();
            Execute(CampaignDatabase, "insert into ContactData (Internal__Id__, Name, Phone) values (@p0, @p1, @p2)", id, name, phone);
            Execute(CampaignDatabase, "insert into SystemData (Internal__Id__, State, CurrentActivity) values (@p0, 0, @p1)", id, activity);
            return id;
        }

        /// <summary>Sets system data of a contact (@p0), e.g. "TotalDialed=@p1".</summary>
        public void SetSystemData(string contact, string assignments, params object[] values)
        {
            Execute(CampaignDatabase, "update SystemData set " + assignments + " where Internal__Id__=@p0", new object[] { contact }.Concat(values).ToArray());
        }

        /// <summary>A contact's system data (the columns the dialer writes).</summary>
        public Dictionary<string, object> SystemData(string contact)
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            using (SqlConnection connection = new SqlConnection(SqlServerStandIn.ConnectionString(CampaignDatabase)))
            {
                connection.Open();
                using (SqlCommand command = new SqlCommand("select State, CurrentActivity, DialStartDate, DialEndDate, LastDialStatus, TotalDialed, DialHistory, LastDialedDestination from SystemData where Internal__Id__=@p0", connection))
                {
                    command.Parameters.AddWithValue("@p0", contact);
                    using (SqlDataReader reader = command.ExecuteReader())
                        if (reader.Read())
                            for (int i = 0; i < reader.FieldCount; i++)
                                values[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                }
            }
            return values;
        }
    }
}
