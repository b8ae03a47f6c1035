using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using AppServer.Tests;
using Dispatcher.Tests;
using Tests.Common;
using ZalriRex;
using ZalriRex.Admin;
using ZalriRex.Data;

namespace ContextData.Tests
{
    /// <summary>
    /// bin/CrAppServer.exe with the shipped configuration, run from a copy of bin/ on free ports, on
    /// an admin database of its own where AdminAccess made the campaign "sales" (its database, contact
    /// table Data with CustomerId, Name, Phone, City, Visits) holding two contacts; an inbound
    /// activity with a call script and a qualification tree (Sold: do not retry, Call back); an
    /// appointments context "visits" with its member Eve (8:00 to 18:00, 30 minute slots, one hour
    /// appointments; the context's planning is open on Mondays from 9:00 to 12:00); the script pages of
    /// the campaign (Welcome, linking to Offer).
    /// </summary>
    public sealed class CampaignServer : IDisposable
    {
        public static readonly string Activity = Id("salesin"), Script = Id("script");
        public static readonly string Ada = Id("c1"), Blaise = Id("c2"), Sold = Id("sold"), Later = Id("later"), Root = Id("root");
        public static readonly string Context = Id("visits"), Eve = Id("eve"), Planning = Id("mondays");

        private readonly ServerProcess m_Server, m_Authority;
        private readonly string m_Prefix;
        private readonly CookieContainer m_Cookies = new CookieContainer();
        /// <summary>The campaign's id, of this server alone (its database is shared by the stand-in).</summary>
        public readonly string Campaign;
        public readonly string Folder, AdminDatabase, CampaignDatabase, ContextDatabase;
        public readonly int Port, DispatcherPort, AuthorityPort;

        public CampaignServer()
        {
            SqlServerStandIn.EnsureStarted();
            m_Prefix = "Ctx" + Guid.NewGuid().ToString("N").Substring(0, 8);
            AdminDatabase = m_Prefix + "Admin";
            ContextDatabase = m_Prefix + "ContextData";
            Campaign = Id("sales" + m_Prefix.Substring(3));
            CampaignDatabase = "default" + Campaign;
            CreateCampaign();
            Folder = Path.Combine(Path.GetTempPath(), "contextdata-" + Guid.NewGuid().ToString("N"));
            Copy(Path.Combine(ServerProcess.RepoRoot, "bin"), Folder);

            var ports = new Dictionary<string, int>();
            Func<string, int> moved = p =>
            {
                int port;
                if (!ports.TryGetValue(p, out port)) ports[p] = port = ServerProcess.FreePort();
                return port;
            };
            Rewrite("channels.config", "port=\"(\\d+)\"", m => "port=\"" + moved(m.Groups[1].Value) + "\"");
            Rewrite("CrAppServer.exe.config", "127\\.0\\.0\\.1:(\\d+)", m => "127.0.0.1:" + moved(m.Groups[1].Value));
            Port = moved("8080");
            AuthorityPort = moved("8098");
            m_Authority = new ServerProcess("dotnet", Path.Combine(ServerProcess.RepoRoot, "stubs/CloudAuthority/bin/Debug/net10.0/CloudAuthority.dll") + " --port " + AuthorityPort, ServerProcess.RepoRoot);
            DispatcherPort = moved("8686");
            Rewrite("http.config", "(127\\.0\\.0\\.1|localhost):(8080|8098)", m => m.Groups[1].Value + ":" + moved(m.Groups[2].Value));
            Rewrite("http.config", "Initial Catalog=(Admin|ContextData|Agenda_\\{2\\}|Events|Reporting|BelnoliaReporting|Mails|Agenda);", m => "Initial Catalog=" + m_Prefix + m.Groups[1].Value + ";");
            Rewrite("http.config", "<add key=\"allowedOrigins\"", m => "<add key=\"directDataKey\" value=\"dd-key\" /><add key=\"allowedOrigins\"");
            Rewrite("CrAppServer.exe.config", "Initial Catalog=DispatcherData;", m => "Initial Catalog=" + m_Prefix + "Dispatcher;");
            foreach (string file in new[] { "CrAppServer.exe.config", "http.config", "www/script/page.nsp" })
            {
                Rewrite(file, "127\\.0\\.0\\.1,1433", m => SqlServerStandIn.Server);
                Rewrite(file, "Password=StandIn-sa-1", m => "Password=" + SqlServerStandIn.Password);
            }

            m_Server = ServerProcess.Mono(Folder, "-console");
            if (!m_Server.WaitForOutput("UdpServer started", 90000))
                throw new InvalidOperationException("The server did not start: " + m_Server.Output);
        }

        public string Output { get { return m_Server.Output; } }

        public static string Id(string name)
        {
            return name.PadRight(32, '+');
        }

        private void CreateCampaign()
        {
            AdminAccess admin = new AdminAccess(SqlServerStandIn.ConnectionString(AdminDatabase), "default");
            admin.Start(true, true);
            DataFieldsConfiguration fields = new DataFieldsConfiguration();
            fields.Fields.Add(new DataFieldsConfiguration.FieldConfig { Name = "CustomerId", DBType = DataFieldsConfiguration.DBTypes.String, Length = 32, FieldMeaning = FieldMeanings.CustomerId });
            fields.Fields.Add(new DataFieldsConfiguration.FieldConfig { Name = "Name", DBType = DataFieldsConfiguration.DBTypes.String, Length = 100 });
            fields.Fields.Add(new DataFieldsConfiguration.FieldConfig { Name = "Phone", DBType = DataFieldsConfiguration.DBTypes.String, Length = 20, FieldMeaning = FieldMeanings.HomePhoneNumber });
            fields.Fields.Add(new DataFieldsConfiguration.FieldConfig { Name = "Email", DBType = DataFieldsConfiguration.DBTypes.String, Length = 100, FieldMeaning = FieldMeanings.HomeEmail });
            fields.Fields.Add(new DataFieldsConfiguration.FieldConfig { Name = "City", DBType = DataFieldsConfiguration.DBTypes.String, Length = 50 });
            fields.Fields.Add(new DataFieldsConfiguration.FieldConfig { Name = "Visits", DBType = DataFieldsConfiguration.DBTypes.Integer });
            admin.AddCampaign(new Campaign
            {
                Id = Campaign, Description = "Sales", Active = true, SystemTable = "SystemData", UserTable = "Data", QuotasTable = "Quotas",
                DataFieldsConfiguration = fields, AppointmentsContext = Context, Qualification = Root
            });
            admin.Stop();
            Sql(AdminDatabase,
                "insert into Activities (Id, CampaignId, Description, MediaType, Active, ScriptId) values ('" + Activity + "', '" + Campaign + "', 'Sales line', 1, 1, '" + Script + "')",
                "insert into InboundActivities (Id) values ('" + Activity + "')",
                "insert into Preprocessors (Id, Description, EditorUrl) values ('" + Script + "', 'Sales script', 'script/page.nsp')",
                "insert into Qualifications (Id, Description, Active, Positive, Argued, Action) values ('" + Root + "', 'Root', 1, 0, 0, 0)",
                "insert into Qualifications (Id, Parent, Description, Active, Positive, Argued, Action) values ('" + Sold + "', '" + Root + "', 'Sold', 1, 1, 1, " + (int)QualificationAction.DoNotRetry + ")",
                "insert into Qualifications (Id, Parent, Description, Active, Positive, Argued, Action) values ('" + Later + "', '" + Root + "', 'Call back', 1, 0, 0, " + (int)QualificationAction.ScheduledCallback + ")",
                "insert into AppointmentsContexts (Id, Description, StartTime, EndTime, Granularity, DefaultAppointmentDuration, InitialDelay, PlanningId) values ('" + Context + "', 'Visits', 480, 1080, 30, 60, 0, '" + Planning + "')",
                "insert into Planning (Id, Description) values ('" + Planning + "', 'Monday mornings')",
                "insert into PlanningTimeSpans (Id, PlanningId, StartTime, EndTime, DaysOfWeek, Closed) values ('" + Id("ts1") + "', '" + Planning + "', 0, 0, 0, 1)",
                "insert into PlanningTimeSpans (Id, PlanningId, StartTime, EndTime, DaysOfWeek, Closed) values ('" + Id("ts2") + "', '" + Planning + "', 540, 0, 0, 0)",
                "insert into PlanningTimeSpans (Id, PlanningId, StartTime, EndTime, DaysOfWeek, Closed) values ('" + Id("ts3") + "', '" + Planning + "', 720, 0, 0, 1)",
                "insert into AppointmentsMembers (Id, Context, Description, MailboxId) values ('" + Eve + "', '" + Context + "', 'Eve', 'eve')");
            Sql(CampaignDatabase,
                "insert into Data (Internal__Id__, CustomerId, Name, Phone, Email, City, Visits) values ('" + Ada + "', 'C1', 'Ada <Lovelace>', '0612345678', 'ada@example.org', 'London', 3)",
                "insert into Data (Internal__Id__, CustomerId, Name, Phone, Email, City, Visits) values ('" + Blaise + "', 'C2', 'Blaise Pascal', '0698765432', 'blaise@example.org', 'Paris', 1)",
                "insert into SystemData (Internal__Id__, CurrentActivity) values ('" + Ada + "', '" + Activity + "')",
                "insert into SystemData (Internal__Id__, CurrentActivity) values ('" + Blaise + "', '" + Activity + "')");
            new ZalriRex.Script(new DBConnectionProperties(SqlServerStandIn.ConnectionString(CampaignDatabase))).FillItems();
            Sql(CampaignDatabase,
                "insert into ScriptPages (Id, Title, DisplayOrder) values ('welcome', 'Welcome & hello', 1)",
                "insert into ScriptPages (Id, Title, DisplayOrder) values ('offer', 'Our offer', 2)",
                "insert into ScriptLinks (PageId, Title, Action, TargetPage, DisplayOrder) values ('welcome', 'Present the offer', 0, 'offer', 1)",
                "insert into ScriptLinks (PageId, Title, Action, TargetPage, ActionParam, DisplayOrder) values ('welcome', 'Not interested', 4, 'welcome', '" + Later + "', 2)");
        }

        public static void Sql(string database, params string[] statements)
        {
            using (SqlConnection connection = new SqlConnection(SqlServerStandIn.ConnectionString(database)))
            {
                connection.Open();
                foreach (string statement in statements)
                    new SqlCommand(statement, connection).ExecuteNonQuery();
            }
        }

        public static object Scalar(string database, string statement)
        {
            using (SqlConnection connection = new SqlConnection(SqlServerStandIn.ConnectionString(database)))
            {
                connection.Open();
                return new SqlCommand(statement, connection).ExecuteScalar();
            }
        }

        public string Url(string pathAndQuery)
        {
            return "http://127.0.0.1:" + Port + pathAndQuery;
        }

        /// <summary>GET (or POST of body) on the server; the status and the body, with the session kept.</summary>
        public string Send(string pathAndQuery, string body, out int status, params string[] headers)
        {
            var request = (HttpWebRequest)WebRequest.Create(Url(pathAndQuery));
            request.CookieContainer = m_Cookies;
            request.Timeout = 30000;
            request.KeepAlive = false;
            request.AllowAutoRedirect = false;
            for (int i = 0; i + 1 < headers.Length; i += 2)
                request.Headers[headers[i]] = headers[i + 1];
            if (body != null)
            {
                request.Method = "POST";
                byte[] data = Encoding.UTF8.GetBytes(body);
                request.ContentLength = data.Length;
                using (Stream s = request.GetRequestStream())
                    s.Write(data, 0, data.Length);
            }
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e)
            {
                response = e.Response as HttpWebResponse;
                if (response == null) throw;
            }
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                status = (int)response.StatusCode;
                return reader.ReadToEnd();
            }
        }

        public string Get(string pathAndQuery)
        {
            int status;
            string body = Send(pathAndQuery, null, out status);
            if (status != 200) throw new InvalidOperationException(pathAndQuery + ": " + status + " " + body);
            return body;
        }

        public string Post(string pathAndQuery, string body)
        {
            int status;
            string answer = Send(pathAndQuery, body, out status);
            if (status != 200) throw new InvalidOperationException(pathAndQuery + ": " + status + " " + answer);
            return answer;
        }

        /// <summary>A client of the dispatcher's line protocol.</summary>
        internal LineClient Dispatcher()
        {
            return new LineClient(ProtocolType.Tcp, new IPEndPoint(IPAddress.Loopback, DispatcherPort));
        }

        private void Rewrite(string file, string pattern, MatchEvaluator evaluator)
        {
            string path = Path.Combine(Folder, file);
            File.WriteAllText(path, Regex.Replace(File.ReadAllText(path), pattern, evaluator));
        }

        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string dir in Directory.GetDirectories(from))
                Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
        }

        public void Dispose()
        {
            m_Server.Dispose();
            m_Authority.Dispose();
            try { Directory.Delete(Folder, true); } catch { }
        }
    }
}
