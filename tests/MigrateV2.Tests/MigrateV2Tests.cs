using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AppServer.Tests;
using Tests.Common;
using Xunit;
using ZalriRex.Admin;
using ZalriRex.Data;

namespace MigrateV2.Tests
{
    /// <summary>
    /// The migration window as a user runs it: its fields filled, Migrate clicked, the default
    /// objects chosen in its dialogs, on a small V1 admin database of the SQL Server stand-in whose
    /// resource serves its IVR files over FTP and its music on hold over SFTP.
    /// </summary>
    public class MigrateV2Tests : IClassFixture<FileServers>
    {
        readonly FileServers m_Servers;
        readonly string m_Server = SqlServerStandIn.EnsureStarted();
        readonly string m_V1 = "AdminV1" + Guid.NewGuid().ToString("N").Substring(0, 8);
        readonly string m_V2 = "AdminV2" + Guid.NewGuid().ToString("N").Substring(0, 8);
        readonly string m_Temp = Path.Combine(Path.GetTempPath(), "migratev2-" + Guid.NewGuid().ToString("N"));

        public MigrateV2Tests(FileServers servers) { m_Servers = servers; }

        static string Id(string name) { return name.PadRight(32, '+'); }

        void Execute(string database, string sql)
        {
            using (var c = new SqlConnection(m_Server + ";Initial Catalog=" + database))
            {
                c.Open();
                new SqlCommand(sql, c).ExecuteNonQuery();
            }
        }

        List<string> Rows(string sql)
        {
            var rows = new List<string>();
            using (var c = new SqlConnection(m_Server + ";Initial Catalog=" + m_V2))
            {
                c.Open();
                using (var r = new SqlCommand(sql, c).ExecuteReader())
                    while (r.Read())
                    {
                        var values = new object[r.FieldCount];
                        r.GetValues(values);
                        rows.Add(string.Join("|", values.Select(v => Convert.ToString(v).TrimEnd('+'))));
                    }
            }
            return rows;
        }

        /// <summary>
        /// A V1 admin database: a few of the tables (the others come with the structure upgrade) and
        /// one of each object; the files its resource serves.
        /// </summary>
        void MakeV1()
        {
            var properties = new DBConnectionProperties(m_Server + ";Initial Catalog=" + m_V1);
            foreach (Type type in new[] { typeof(Agent), typeof(Resource), typeof(Preprocessor), typeof(Campaign), typeof(Activity), typeof(InboundActivity),
                typeof(Queue), typeof(Planning), typeof(PlanningTimeSpan), typeof(ActivityLanguage) })
                Assert.True(new DataManager(DatabasePurpose.Configuration, null, properties, type).VerifyAndUpdateStructure(), type.Name);
            Execute(m_V1, "insert into Agents (Id, Account, Description) values ('a100', '100', 'Agent 100')");
            Execute(m_V1, "insert into Resources (Id, Description, FtpUrl, FtpUser, FtpPassword, HoldMusicPlayer) values ('res1', 'Asterisk', 'ftp://127.0.0.1', '"
                + FileServers.FtpUser + "', '" + FileServers.FtpPassword + "', 'sip:hold@127.0.0.1')");
            Execute(m_V1, "insert into Preprocessors (Id, Description, MediaType, Resource, EditorUrl) values ('ivr1', 'Standard IVR', 1, 'ivr', 'ZalriRex.IvrAdmin, IvrAdmin')");
            Execute(m_V1, "insert into Campaigns (Id, Description, SystemTable, UserTable, QuotasTable) values ('c1', 'Campaign', 'SystemData', 'Contacts', 'Quotas')");
            Execute(m_V1, "insert into Activities (Id, CampaignId, Description, MediaType, PreprocessorId, WaitResource) values ('act1', 'c1', 'Inbound', 1, 'ivr1', 'queue')");
            Execute(m_V1, "insert into InboundActivities (Id) values ('act1')");
            Execute(m_V1, "insert into ActivitiesLanguages (ActivityId, LanguageId) values ('act1', 'fr-BE')");
            Execute(m_V1, "insert into Queues (Id, Description, OverflowActionType, OverflowParam) values ('q1', 'Queue', 2, 'busy')");
            Execute(m_V1, "insert into Planning (Id, Description, WorkTimePlanning) values ('p1', 'Office hours', 1)");
            Execute(m_V1, "insert into PlanningTimeSpans (Id, PlanningId, StartTime, EndTime, DaysOfWeek) values ('s1', 'p1', 480, 1020, 3)");

            Write(m_Servers.FtpRoot, "act1/ivr.cfg", "welcome=hello\nplaylanguage=false\nplaymenu=false\n");
            Write(m_Servers.FtpRoot, "act1/hello.wav", "RIFF hello");
            Write(m_Servers.FtpRoot, "main/busy.wav", "RIFF busy");
            Write(m_Servers.SftpRoot, "etc/asterisk/musiconhold.conf", "; music classes\n[act1]\nmode=files\ndirectory=/moh/act1\n");
            Write(m_Servers.SftpRoot, "moh/act1/song.wav", "RIFF song");
        }

        static void Write(string root, string name, string content)
        {
            string path = Path.Combine(root, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
        }

        [Fact]
        public void MigratesAV1AdminDatabase()
        {
            MakeV1();
            string httpConfig = Path.Combine(m_Temp, "Http.config");
            Directory.CreateDirectory(m_Temp);
            File.WriteAllText(httpConfig, "<http><domain id=\"default\"><application id=\"admin\"><add key=\"connection\" value=\"" + m_Server + ";Initial Catalog=" + m_V1 + "\" /></application></domain></http>");
            // MigrateV2.exe.config with the SSH settings for the resource's host: the SFTP port and account.
            string config = Path.Combine(m_Temp, "MigrateV2.exe.config");
            var xml = new System.Xml.XmlDocument();
            string bin = Path.Combine(ServerProcess.RepoRoot, "bin");
            xml.Load(Path.Combine(bin, "MigrateV2.exe.config"));
            var appSettings = xml.CreateElement("appSettings");
            foreach (var setting in new[] { new[] { "SSH_127.0.0.1", m_Servers.SshPort.ToString() }, new[] { "SSH_User_127.0.0.1", FileServers.SftpUser }, new[] { "SSH_Password_127.0.0.1", FileServers.SftpPassword } })
            {
                var add = xml.CreateElement("add");
                add.SetAttribute("key", setting[0]);
                add.SetAttribute("value", setting[1]);
                appSettings.AppendChild(add);
            }
            xml.DocumentElement.AppendChild(appSettings);
            xml.Save(config);

            var domain = AppDomain.CreateDomain("MigrateV2", null, new AppDomainSetup { ApplicationBase = bin, ConfigurationFile = config });
            string[] result;
            try
            {
                var window = (Window)domain.CreateInstanceFromAndUnwrap(typeof(Window).Assembly.Location, typeof(Window).FullName);
                result = window.Migrate(httpConfig, m_V2, m_Temp);
            }
            finally { AppDomain.Unload(domain); }
            string progress = result[0];
            Assert.True(progress.Contains("Migration preparation successfully completed"), progress);
            Assert.True(result[1] == "2,2,2,2,2,2,2,2,2", "Steps " + result[1] + ": " + progress);
            Assert.Equal(new[] { "agent|default user", "resource|default resource", "preprocessor|default standard ivr", "preprocessor|default callback ivr", "preprocessor|default monitoring ivr" },
                result[2].Split('\n').Select(c => c.Replace("Please select the ", "").Replace(" that will be used as ", "|")));

            // Defaults promoted (ids rewritten everywhere) or created.
            Assert.Equal(new List<string> { "defaultagent|100|True" }, Rows("select Id, Account, Expert from Agents"));
            Assert.Equal(new List<string> { "defaultresource|sip:hold-v2@127.0.0.1" }, Rows("select Id, HoldMusicPlayer from Resources"));
            Assert.Equal(new List<string> { "defaultcallbackivr|callback-v2", "defaultivr|ivr-v2", "defaultmonauthivr|monauth" }, Rows("select Id, Resource from Preprocessors order by Id"));
            Assert.Equal(new List<string> { "defaultlocation" }, Rows("select Id from Locations"));
            Assert.Equal(26, Rows("select Precedence from CallbackRuleActions where CallbackRule = '" + Id("defaultcbrules") + "'").Count);
            // The week planning's spans became switch points.
            Assert.Equal(new List<string> { "480|False", "1020|True", "1920|False", "2460|True" }, Rows("select StartTime, Closed from PlanningTimeSpans where PlanningId = 'p1' order by StartTime"));
            // The IVR's configuration and prompt, the queue's overflow message and the music on hold.
            var activity = Rows("select PreprocessorId, WaitResource, PreprocessorParams, MusicPrompt from Activities where Id = 'act1'").Single().Split('|');
            Assert.Equal("defaultivr", activity[0]);
            Assert.Equal("queue-v2", activity[1]);
            Assert.StartsWith("welcome=act1/", activity[2]);
            var prompts = Rows("select p.Description, p.Id from Prompts p inner join PromptsLinks l on l.PromptId = p.Id order by p.Description");
            Assert.Equal(new[] { "busy.wav", "hello", "song.wav" }, prompts.Select(p => p.Split('|')[0]));
            Assert.Equal(prompts[2].Split('|')[1], activity[3]);
            Assert.Equal(prompts[0].Split('|')[1], Rows("select OverflowParam from Queues where Id = 'q1'").Single());
            Assert.True(File.Exists(Path.Combine(m_Temp, "HomeSounds/Configs/act1.cfg")));
            Assert.Equal("RIFF song", File.ReadAllText(Directory.GetFiles(Path.Combine(m_Temp, "HomeSounds/Moh/" + activity[3])).Single()));
            Assert.Equal(new List<string> { "fr-BE" }, Rows("select Id from Languages"));
        }
    }

    /// <summary>
    /// The user at the window of bin/MigrateV2.exe, in an application domain of its own based in
    /// bin/ whose configuration file is MigrateV2.exe.config: fills the fields, clicks Migrate,
    /// answers the choice dialogs (the V1 agent, resource and IVR become the defaults, the IVR is
    /// chosen again as callback IVR, and the other defaults are created anew) and waits for the end. Returns the progress text, the steps' states and the dialogs' questions.
    /// </summary>
    public class Window : MarshalByRefObject
    {
        static object Field(object form, string name)
        {
            return form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        public string[] Migrate(string httpConfig, string v2Database, string tempFolder)
        {
            Form form = null;
            var ready = new ManualResetEvent(false);
            var ui = new Thread(() =>
            {
                form = new global::MigrateV2.MigrateV2();
                form.Load += (s, e) => ready.Set();
                Application.Run(form);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            if (!ready.WaitOne(120000)) return new[] { "The window did not open.", "", "" };
            var migrate = (Button)Field(form, "btnMigrate");
            var choices = new List<string>();
            try
            {
                form.Invoke((Action)(() =>
                {
                    ((TextBox)Field(form, "txtHttpConfigPath")).Text = httpConfig;
                    ((TextBox)Field(form, "txtV2DbName")).Text = v2Database;
                    ((TextBox)Field(form, "txtTempSoundsFolder")).Text = tempFolder;
                    migrate.PerformClick();
                }));
                ServerProcess.WaitFor(() =>
                {
                    foreach (var dialog in Application.OpenForms.OfType<global::MigrateV2.DlgChoice>().ToList())
                        dialog.Invoke((Action)(() =>
                        {
                            string text = dialog.lblDescription.Text;
                            choices.Add(text.Substring(0, text.IndexOf('.')));
                            bool promote = text.Contains("default user") || text.Contains("default resource") || text.Contains("default standard ivr");
                            if (text.Contains("default callback ivr"))
                            {
                                // The V1 IVR, already chosen as standard IVR, chosen again.
                                dialog.listItems.SelectedIndex = 0;
                                promote = true;
                            }
                            (promote ? dialog.button1 : dialog.button2).PerformClick();
                        }));
                    return (bool)form.Invoke((Func<bool>)(() => migrate.Enabled));
                }, 900000);
                return (string[])form.Invoke((Func<string[]>)(() => new[]
                {
                    ((TextBox)Field(form, "txtProgress")).Text,
                    string.Join(",", new[] { "ProgressDuplicateDbStep", "ProgressRunAdminAccessStep", "ProgressVerifyDefaultObjects", "ProgressConvertingPlannings",
                        "ProgressSyncingAdminAccess", "ProgressRetrievingSoundsInbound", "ProgressRetrievingSoundsOutbound", "ProgressRetrievingSoundsQueues", "ProgressHandlingMoh" }
                        .Select(step => form.GetType().GetProperty(step, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form, null))),
                    string.Join("\n", choices)
                }));
            }
            finally
            {
                form.Invoke((Action)(() => form.Close()));
                ui.Join(10000);
            }
        }
    }
}
