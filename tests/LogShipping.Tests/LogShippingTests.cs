using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using AppServer.Tests;
using Tests.Common;
using Xunit;

namespace LogShipping.Tests
{
    /// <summary>
    /// A secondary SQL Server stand-in of its own beside the shared one (the primary), and the backup
    /// folders of both, for the tests of a class.
    /// </summary>
    public sealed class TwoServers : IDisposable
    {
        public readonly string Primary = SqlServerStandIn.EnsureStarted();
        public readonly string Secondary;
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "logshipping-" + Guid.NewGuid().ToString("N"));
        readonly ServerProcess m_Secondary;

        public TwoServers()
        {
            Directory.CreateDirectory(Path.Combine(Folder, "primary"));
            Directory.CreateDirectory(Path.Combine(Folder, "secondary"));
            int port = ServerProcess.FreePort();
            string dll = Path.Combine(ServerProcess.RepoRoot, "stubs", "SqlServer", "bin", "Debug", "net10.0", "SqlServer.dll");
            m_Secondary = new ServerProcess("dotnet", dll + " --port " + port + " --data " + Path.Combine(Folder, "sql") + " --password " + SqlServerStandIn.Password
                + " --parent-pid " + Process.GetCurrentProcess().Id, Folder);
            Assert.True(m_Secondary.WaitForOutput("listening", 30000), m_Secondary.Output);
            Secondary = string.Format("Data Source=127.0.0.1,{0};User ID=sa;Password={1};Pooling=false", port, SqlServerStandIn.Password);
        }

        public void Dispose()
        {
            ServerProcess.Signal(m_Secondary.Id, "TERM");
            m_Secondary.Dispose();
        }
    }

    /// <summary>
    /// bin/LogShipping.exe as a user runs it, its settings given on the command line: the primary is the
    /// shared stand-in, the secondary one of the test's own.
    /// </summary>
    public class LogShippingTests : IClassFixture<TwoServers>
    {
        readonly TwoServers m_Servers;

        public LogShippingTests(TwoServers servers) { m_Servers = servers; }

        string Run(string arguments, int exitCode = 0)
        {
            string settings = string.Format("-PrimaryCS \"{0}\" -SecondaryCS \"{1}\" -PrimaryLocalPath {2}/primary -SecondaryLocalPath {2}/secondary ",
                m_Servers.Primary, m_Servers.Secondary, m_Servers.Folder);
            using (var process = new ServerProcess("mono", Path.Combine(ServerProcess.RepoRoot, "bin", "LogShipping.exe") + " " + settings + arguments, m_Servers.Folder))
            {
                Assert.True(process.WaitForExit(120000), process.Output);
                Assert.True(exitCode == 0 ? !process.Output.Contains("Exception") : process.Output.Contains("Exception"), process.Output);
                return process.Output;
            }
        }

        static List<string> Rows(string connection, string sql)
        {
            var rows = new List<string>();
            using (var c = new SqlConnection(connection))
            {
                c.Open();
                using (var r = new SqlCommand(sql, c).ExecuteReader())
                    while (r.Read())
                    {
                        var values = new object[r.FieldCount];
                        r.GetValues(values);
                        rows.Add(string.Join("|", values));
                    }
            }
            return rows;
        }

        string NewDatabase(string prefix)
        {
            string name = prefix + Guid.NewGuid().ToString("N").Substring(0, 10);
            Rows(m_Servers.Primary, "create database " + name);
            Rows(m_Servers.Primary + ";Initial Catalog=" + name, "create table Contacts (Id int, Name nvarchar(50)); insert into Contacts values (1, 'first')");
            return name;
        }

        static string Jobs(string connection, string database)
        {
            return string.Join(",", Rows(connection, "select j.name + ':' + s.name + ':' + convert(varchar, j.enabled) from msdb.dbo.sysjobs j inner join msdb.dbo.sysjobschedules js on js.job_id = j.job_id"
                + " inner join msdb.dbo.sysschedules s on s.schedule_id = js.schedule_id where j.name like '%" + database + "' order by j.name"));
        }

        [Fact]
        public void SetupStatusRemove()
        {
            string db = NewDatabase("Ls");
            Assert.Contains(db + " (ONLINE, SIMPLE): NONE (N/A)", Run("-Status " + db));

            string setup = Run("-Setup " + db);
            Assert.Contains("Performing secondary log shipping setup", setup);
            Assert.True(File.Exists(Path.Combine(m_Servers.Folder, "secondary", db + ".bak")));
            Assert.Equal(new List<string> { "RESTORING" }, Rows(m_Servers.Secondary, "select state_desc from sys.databases where name = '" + db + "'"));
            Assert.Equal("LSBackup_" + db + ":LS_Backup_DefaultPriority:1", Jobs(m_Servers.Primary, db));
            Assert.Equal("LSCopy_" + db + ":LS_Backup_DefaultPriority:1,LSRestore_" + db + ":LS_Backup_DefaultPriority:1", Jobs(m_Servers.Secondary, db));

            string status = Run("-Status");
            Assert.Contains(db + " (ONLINE, FULL): LOGSHIPPING (", status);
            Assert.DoesNotContain("N/A", status.Substring(status.IndexOf(db)).Split('\n')[0]);
            Assert.Contains("Log shipping already active on database " + db, Run("-Setup " + db));

            Assert.Contains("Removing primary log shipping", Run("-Remove " + db));
            Assert.Contains(db + " (ONLINE, FULL): NONE", Run("-Status " + db));
            Assert.Equal("", Jobs(m_Servers.Primary, db));
            Assert.Contains("Log shipping not active on database " + db, Run("-Remove " + db));

            // The secondary comes online with the primary's data.
            Run("-PromoteSecondary");
            Assert.Equal(new List<string> { "1|first" }, Rows(m_Servers.Secondary + ";Initial Catalog=" + db, "select Id, Name from Contacts"));
        }

        /// <summary>
        /// The schedule a database gets: campaign databases (prefix Data_) the high priority one unless
        /// a priority is given, others the default one; one schedule per priority
        /// however many setups ran. Setup and Remove need a database name.
        /// </summary>
        [Fact]
        public void PrioritiesAndArguments()
        {
            string campaign = NewDatabase("Data_"), plain = NewDatabase("Plain"), given = NewDatabase("Data_");
            Run("-Setup " + campaign);
            Run("-Setup " + plain);
            Run("-Priority low -Setup " + given);

            Assert.Equal("LSBackup_" + campaign + ":LS_Backup_HighPriority:1", Jobs(m_Servers.Primary, campaign));
            Assert.Equal("LSBackup_" + plain + ":LS_Backup_DefaultPriority:1", Jobs(m_Servers.Primary, plain));
            Assert.Equal("LSCopy_" + given + ":LS_Backup_LowPriority:1,LSRestore_" + given + ":LS_Backup_LowPriority:1", Jobs(m_Servers.Secondary, given));
            Assert.Equal(new List<string> { "LS_Backup_DefaultPriority|1", "LS_Backup_HighPriority|1", "LS_Backup_LowPriority|1" },
                Rows(m_Servers.Secondary, "select name, count(*) from msdb.dbo.sysschedules group by name order by name"));

            Assert.Contains("Target db not specified", Run("-Setup", 1));
            Assert.Contains("Target db not specified", Run("-Remove", 1));
        }
    }
}
