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

        private readonly ServerCopy m_Server;
        private readonly ServerProcess m_Authority;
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
            m_Server = new ServerCopy("contextdata");
            Folder = m_Server.Folder;
            Port = m_Server.Port("8080");
            AuthorityPort = m_Server.Port("8098");
            m_Authority = new ServerProcess("dotnet", Path.Combine(ServerProcess.RepoRoot, "stubs/CloudAuthority/bin/Debug/net10.0/CloudAuthority.dll") + " --port " + AuthorityPort, ServerProcess.RepoRoot);
            DispatcherPort = m_Server.Port("8686");
            m_Server.Rewrite("http.config", "(127\\.0\\.0\\.1|localhost):8098", m => m.Groups[1].Value + ":" + AuthorityPort);
            m_Server.Databases(name => m_Prefix + (name == "DispatcherData" ? "Dispatcher" : name));
            m_Server.Rewrite("http.config", "<add key=\"workflows\"", m => "<add key=\"directDataKey\" value=\"dd-key\" /><add key=\"workflows\"");
            m_Server.Connections("www/script/page.nsp");
            m_Server.Start();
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
            SqlServerStandIn.Execute(AdminDatabase,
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
            SqlServerStandIn.Execute(CampaignDatabase,
                "insert into Data (Internal__Id__, CustomerId, Name, Phone, Email, City, Visits) values ('" + Ada + "', 'C1', 'Ada <Lovelace>', '0612345678', 'ada@example.org', 'London', 3)",
                "insert into Data (Internal__Id__, CustomerId, Name, Phone, Email, City, Visits) values ('" + Blaise + "', 'C2', 'Blaise Pascal', '0698765432', 'blaise@example.org', 'Paris', 1)",
                "insert into SystemData (Internal__Id__, CurrentActivity) values ('" + Ada + "', '" + Activity + "')",
                "insert into SystemData (Internal__Id__, CurrentActivity) values ('" + Blaise + "', '" + Activity + "')");
            new ZalriRex.Script(new DBConnectionProperties(SqlServerStandIn.ConnectionString(CampaignDatabase))).FillItems();
            SqlServerStandIn.Execute(CampaignDatabase,
                "insert into ScriptPages (Id, Title, DisplayOrder) values ('welcome', 'Welcome & hello', 1)",
                "insert into ScriptPages (Id, Title, DisplayOrder) values ('offer', 'Our offer', 2)",
                "insert into ScriptLinks (PageId, Title, Action, TargetPage, DisplayOrder) values ('welcome', 'Present the offer', 0, 'offer', 1)",
                "insert into ScriptLinks (PageId, Title, Action, TargetPage, ActionParam, DisplayOrder) values ('welcome', 'Not interested', 4, 'welcome', '" + Later + "', 2)");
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

        public void Dispose()
        {
            m_Server.Dispose();
            m_Authority.Dispose();
        }
    }
}
