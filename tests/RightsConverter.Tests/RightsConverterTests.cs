using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using AppServer.Tests;
using Tests.Common;
using Xunit;
using ZalriRex.Admin;
using ZalriRex.Data;

namespace RightsConverter.Tests
{
    /// <summary>
    /// bin/RightsConverter.exe as a user runs it: in a folder holding Http.config, whose "admin"
    /// application names an admin database on the SQL Server stand-in made from the admin entities.
    /// </summary>
    public class RightsConverterTests
    {
        readonly string m_Server = SqlServerStandIn.EnsureStarted();
        readonly string m_Database = "Rights" + Guid.NewGuid().ToString("N").Substring(0, 12);

        static string Id(string name) { return name.PadRight(32, '+'); }

        string Connection { get { return m_Server + ";Initial Catalog=" + m_Database; } }

        void CreateAdminTables()
        {
            foreach (Type type in new[] { typeof(Agent), typeof(Role), typeof(RoleMember), typeof(ObjectSecurity), typeof(ViewRestriction) })
                Assert.True(new DataManager(DatabasePurpose.Configuration, null, new DBConnectionProperties(Connection), type).VerifyAndUpdateStructure(), type.Name);
        }

        void Execute(string sql)
        {
            using (var connection = new SqlConnection(Connection))
            {
                connection.Open();
                new SqlCommand(sql, connection).ExecuteNonQuery();
            }
        }

        List<string> Rows(string sql)
        {
            var rows = new List<string>();
            using (var connection = new SqlConnection(Connection))
            {
                connection.Open();
                using (var reader = new SqlCommand(sql, connection).ExecuteReader())
                    while (reader.Read())
                    {
                        var values = new object[reader.FieldCount];
                        reader.GetValues(values);
                        rows.Add(string.Join("|", Array.ConvertAll(values, v => Convert.ToString(v).TrimEnd('+'))));
                    }
            }
            return rows;
        }

        string Run()
        {
            string dir = Path.Combine(Path.GetTempPath(), "rightsconverter-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "Http.config"),
                "<http><domain id=\"default\" host=\"127.0.0.1\"><application id=\"admin\" type=\"Admin\"><add key=\"connection\" value=\"" + Connection + "\" /></application></domain></http>");
            using (var process = new ServerProcess("mono", Path.Combine(ServerProcess.RepoRoot, "bin", "RightsConverter.exe"), dir))
            {
                Assert.True(process.WaitForExit(60000), process.Output);
                return process.Output;
            }
        }

        [Fact]
        public void AgentLevelsBecomeRoleMemberships()
        {
            CreateAdminTables();
            Execute("insert into Agents (Id, Account, Active, Expert, CustomerVisibilityLevel, ReportingLevel, AdministrationLevel, SupervisionLevel) values ('" + Id("a1") + "', '101', 1, 1, 1, 1, 3, 0)");
            Execute("insert into Agents (Id, Account, Active, Expert, CustomerVisibilityLevel, ReportingLevel, AdministrationLevel, SupervisionLevel) values ('" + Id("a2") + "', '102', 1, 0, 0, 0, 4, 1)");

            string output = Run();

            Assert.Contains("-- 1 users assigned to agent role", output);
            Assert.Contains("-- 1 users assigned to restricted agent role", output);
            Assert.Contains("-- 1 users assigned to reporter role", output);
            Assert.Equal(new List<string> { "a1|defaultadminrole", "a1|defaultagentrole", "a1|defaultreporterrole", "a2|defaulthradminrole", "a2|defaultragentrole", "a2|defaultsuprole" },
                Rows("select AgentId, RoleId from RoleMembers order by AgentId, RoleId"));
            Assert.Contains("defaulthradminrole|HR admin", Rows("select Id, Description from Roles"));
            Assert.Contains("defaulthradminrole|adminagents|True|True|True|True|True|True|True", Rows("select RoleId, RightId, ListAllowed, ReadAllowed, WriteAllowed, CreateAllowed, DeleteAllowed, PowerUser, FullControl from ObjectsSecurity"));

            // A second run finds every agent already converted.
            Assert.Contains("-- 0 users assigned to agent role", Run());
            Assert.Equal(6, Rows("select AgentId from RoleMembers").Count);
        }

        /// <summary>
        /// The role each combination of levels leads to, and a supervisor's view restrictions turned
        /// into a role of its own (a denied whole view lifts the restriction, an allowed target
        /// becomes a supervisor right on it, a later precedence after a whole-view one is ignored).
        /// </summary>
        [Fact]
        public void RoleAssignmentTable()
        {
            CreateAdminTables();
            var agents = new[]
            {
                // id, expert, administration, reporting, recording, supervision, active
                "x1,1,1,0,0,0,1", "n1,0,1,0,0,0,1", "x2,1,2,0,0,0,1", "n2,0,2,0,0,0,1", "n3,0,3,0,0,0,1",
                "n5,0,5,0,0,0,1", "n6,0,6,0,0,0,1", "rec,0,0,0,1,0,1", "off,1,3,1,1,1,0", "sup,0,0,0,0,1,1", "vr,0,0,0,0,1,1", "vd,0,0,0,0,1,1"
            };
            foreach (string agent in agents)
            {
                string[] v = agent.Split(',');
                Execute(string.Format("insert into Agents (Id, Account, Expert, AdministrationLevel, ReportingLevel, RecordingPlaybackLevel, SupervisionLevel, Active, CustomerVisibilityLevel) values ('{0}', '{1}', {2}, {3}, {4}, {5}, {6}, {7}, 1)", Id(v[0]), v[0], v[1], v[2], v[3], v[4], v[5], v[6]));
            }
            Execute("insert into ViewRestrictions (UserId, TargetId, TargetType, Allowed, Precedence) values ('" + Id("vr") + "', '" + Id("team1") + "', 3, 1, 0)");
            Execute("insert into ViewRestrictions (UserId, TargetId, TargetType, Allowed, Precedence) values ('" + Id("vr") + "', null, 0, 1, 1)");
            Execute("insert into ViewRestrictions (UserId, TargetId, TargetType, Allowed, Precedence) values ('" + Id("vr") + "', '" + Id("team2") + "', 3, 1, 2)");
            Execute("insert into ViewRestrictions (UserId, TargetId, TargetType, Allowed, Precedence) values ('" + Id("vd") + "', null, 0, 0, 0)");

            string output = Run();

            var roles = Rows("select AgentId, RoleId from RoleMembers where RoleId like 'default%' and RoleId <> '" + Id("defaultagentrole") + "' order by AgentId");
            Assert.Equal(new List<string> { "n1|defaultroadminrole", "n2|defaultmoadminrole", "n3|defaultxxadminrole", "n5|defaultdmadminrole", "n6|defaultrradminrole",
                "rec|defaultrecordingrole", "sup|defaultsuprole", "x1|defaultxroadminrole", "x2|defaultxmoadminrole" }, roles);
            Assert.Empty(Rows("select RoleId from RoleMembers where AgentId = '" + Id("off") + "'"));
            Assert.Equal(2, Rows("select Description from Roles where Description like 'Restricted supervisor %'").Count);
            Assert.Equal(new List<string> { "team1|supervisor|True" },
                Rows("select os.SecuredAdminObjectId, os.RightId, os.ReadAllowed from ObjectsSecurity os inner join RoleMembers rm on rm.RoleId = os.RoleId where rm.AgentId = '" + Id("vr") + "'"));
            Assert.Equal(new List<string> { "True" }, Rows("select r.NotAllowedMeansDenied from Roles r inner join RoleMembers rm on rm.RoleId = r.Id where rm.AgentId = '" + Id("vr") + "'"));
            Assert.Equal(new List<string> { "defaultsetting|supervisor|True" },
                Rows("select os.SecuredAdminObjectId, os.RightId, os.FullControl from ObjectsSecurity os inner join RoleMembers rm on rm.RoleId = os.RoleId where rm.AgentId = '" + Id("vd") + "'"));
        }
    }
}
