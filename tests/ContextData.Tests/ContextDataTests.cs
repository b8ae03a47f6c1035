using System;
using System.Text.RegularExpressions;
using System.Xml;
using Tests.Common;
using Xunit;
using ZalriRex.ContextData;

namespace ContextData.Tests
{
    /// <summary>
    /// The context data service (004 + 029) as the shipped configuration serves it (/contextdata/),
    /// on the campaign of CampaignServer: its records by ?action=, its stored procedure gateway,
    /// the agent function on ClientApp and the Web API's direct data.
    /// </summary>
    public class ContextDataTests : IClassFixture<CampaignServer>
    {
        private readonly CampaignServer m_Server;

        public ContextDataTests(CampaignServer server)
        {
            m_Server = server;
            SqlServerStandIn.Execute(server.ContextDatabase,
                "if object_id('Echo') is null exec('create procedure Echo @name nvarchar(50), @n int, @f float, @b bit, @d datetime, @z nvarchar(10) as " +
                "select @name as Name, @n + 1 as Next, @f * 2 as Twice, @b as Flag, @d as At, @z as Missing')");
        }

        private string Campaign { get { return Uri.EscapeDataString(m_Server.Campaign); } }

        private static string Escaped(string id)
        {
            return Uri.EscapeDataString(id);
        }

        private static XmlDocument Xml(string text)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(text.TrimStart('\uFEFF'));
            return doc;
        }

        [Fact]
        public void CampaignRecordsAreListedReadCreatedAndUpdated()
        {
            XmlDocument contexts = Xml(m_Server.Get("/contextdata/?action=listcontexts"));
            Assert.NotNull(contexts.SelectSingleNode("contexts/context[@id='" + m_Server.Campaign + "']/activity[@id='" + CampaignServer.Activity + "']"));

            XmlDocument ada = Xml(m_Server.Get("/contextdata/?action=getcontextdata&context=" + Campaign + "&id=" + Escaped(CampaignServer.Ada) + "&systemdata=true"));
            Assert.Equal("Ada <Lovelace>", ada.SelectSingleNode("contextdata/campaigndata/Name").InnerText);
            Assert.Equal(CampaignServer.Activity, ada.SelectSingleNode("contextdata/systemdata/CurrentActivity").InnerText);
            XmlDocument listed = Xml(m_Server.Get("/contextdata/?action=listmatchingdata&context=" + Campaign + "&__Name=Ada%20%3CLovelace%3E"));
            Assert.Equal("0612345678", listed.SelectSingleNode("ResultSet/Element[@internalId='" + CampaignServer.Ada + "']/_CustomerPhone").InnerText);

            XmlDocument updated = Xml(m_Server.Post("/contextdata/?action=updatecontextdata&context=" + Campaign + "&id=" + Escaped(CampaignServer.Blaise),
                "<contextdata><campaigndata><City>Clermont</City><Visits>2</Visits></campaigndata></contextdata>"));
            Assert.Equal("Clermont", updated.SelectSingleNode("contextdata/campaigndata/City").InnerText);
            Assert.Equal("Clermont", SqlServerStandIn.Scalar(m_Server.CampaignDatabase, "select City from Data where Internal__Id__ = '" + CampaignServer.Blaise + "'"));

            XmlDocument created = Xml(m_Server.Post("/contextdata/?action=createcontextdata&activity=" + Escaped(CampaignServer.Activity),
                "<contextdata><campaigndata><CustomerId>C3</CustomerId><Name>Alan Turing</Name><Visits>5</Visits></campaigndata></contextdata>"));
            string id = created.DocumentElement.GetAttribute("internalId");
            Assert.Matches("^[0-9a-f]{32}$", id);
            Assert.Equal("5", created.SelectSingleNode("contextdata/campaigndata/Visits").InnerText);
            Assert.Equal(CampaignServer.Activity, SqlServerStandIn.Scalar(m_Server.CampaignDatabase, "select CurrentActivity from SystemData where Internal__Id__ = '" + id + "'"));
            Assert.Equal(id, m_Server.Get("/contextdata/?action=getinternalidentity&context=" + Campaign + "&customerid=C3"));
        }

        /// <summary>
        /// A value that does not convert to its field's type (text in an integer field) is stored as NULL: the
        /// record is still created with its other fields.
        /// </summary>
        [Fact]
        public void RecordIsCreatedBesideAValueOfTheWrongType()
        {
            XmlDocument created = Xml(m_Server.Post("/contextdata/?action=createcontextdata&activity=" + Escaped(CampaignServer.Activity),
                "<contextdata><campaigndata><CustomerId>C4</CustomerId><Name>Grace Hopper</Name><Visits>many</Visits></campaigndata></contextdata>"));
            string id = created.DocumentElement.GetAttribute("internalId");
            Assert.Equal("Grace Hopper", SqlServerStandIn.Scalar(m_Server.CampaignDatabase, "select Name from Data where Internal__Id__ = '" + id + "'"));
        }

        [Fact]
        public void InternalIdentityIsFoundByNumberMailCustomerFieldOrTheContactsOrigin()
        {
            string query = "/contextdata/?action=getinternalidentity&context=" + Campaign;
            Assert.Equal(CampaignServer.Blaise, m_Server.Get(query + "&cli=0698765432"));
            Assert.Equal(CampaignServer.Ada, m_Server.Get(query + "&email=ada%40example.org"));
            Assert.Equal(CampaignServer.Ada, m_Server.Get(query + "&customerid=C1"));
            Assert.Equal(CampaignServer.Blaise, m_Server.Get(query + "&__name=Blaise%20Pascal"));
            Assert.Equal("", m_Server.Get(query + "&customerid=C9"));

            // A contact of the dispatcher: its caller's number finds the record, which then becomes the contact's.
            using (var line = m_Server.Dispatcher())
            {
                line.Ask("add Contact ctx1");
                line.Ask("set Contact ctx1 @@Origin 0698765432");
                line.Ask("set Contact ctx1 @@ActivityId " + CampaignServer.Activity);
            }
            Assert.Equal(CampaignServer.Blaise, m_Server.Get("/contextdata/?action=getinternalidentity&context=" + Campaign + "&contact=ctx1"));
            XmlDocument data = Xml(m_Server.Get("/contextdata/?action=getcontextdata&contact=ctx1"));
            Assert.Equal(m_Server.Campaign, data.DocumentElement.GetAttribute("context"));
            Assert.Equal(CampaignServer.Blaise, data.DocumentElement.GetAttribute("internalId"));
        }

        [Fact]
        public void StoredProcedureAnswersInXmlAndCsvAndDataClientGetsTheSame()
        {
            string parameters = "@name=s,Ada%2C%20Countess&@n=i,41&@f=f,1.25&@b=b,true&@d=d,20261214093000&@z=n";
            XmlDocument xml = Xml(m_Server.Get("/contextdata/local/Echo?" + parameters + "&encoding=utf-8"));
            Assert.Equal("Ada, Countess", xml.SelectSingleNode("NewDataSet/Table1/Name").InnerText);
            Assert.Equal("42", xml.SelectSingleNode("NewDataSet/Table1/Next").InnerText);
            Assert.Equal("true", ((XmlElement)xml.SelectSingleNode("NewDataSet/Table1/Missing")).GetAttribute("nil", "http://www.w3.org/2001/XMLSchema-instance"));

            Assert.Equal("Name,Next,Twice,Flag,At,Missing\r\n\"Ada, Countess\",42,2.5,true,2026-12-14T09:30:00,\r\n",
                m_Server.Get("/contextdata/local/Echo?" + parameters + "&output=csv"));

            // The connections of the service itself are refused as sources.
            int status;
            m_Server.Send("/contextdata/connectionString/Echo?@n=i,1", null, out status);
            Assert.Equal(404, status);
            m_Server.Send("/contextdata/?action=remotedata&source=historyConnectionString&exec=Echo", null, out status);
            Assert.Equal(404, status);

            XmlDocument client = new DataClient(m_Server.Url("/contextdata/")).Execute("local", "Echo",
                new DataParameter("@name", "Ada, Countess"), new DataParameter("@n", 41), new DataParameter("@f", 1.25),
                new DataParameter("@b", true), new DataParameter("@d", new DateTime(2026, 12, 14, 9, 30, 0)), new DataParameter("@z", null));
            Assert.Equal(xml.SelectSingleNode("NewDataSet/Table1").OuterXml, client.SelectSingleNode("NewDataSet/Table1").OuterXml);
        }

        /// <summary>A double that DataClient sends from a comma-decimal culture reaches the procedure as the same number.</summary>
        [Fact]
        public void DataClientSendsADoubleTheSameInACommaDecimalCulture()
        {
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("fr-FR");
            try
            {
                XmlDocument client = new DataClient(m_Server.Url("/contextdata/")).Execute("local", "Echo",
                    new DataParameter("@name", "x"), new DataParameter("@n", 0), new DataParameter("@f", 1.25),
                    new DataParameter("@b", false), new DataParameter("@d", new DateTime(2026, 1, 1)), new DataParameter("@z", null));
                Assert.Equal("2.5", client.SelectSingleNode("NewDataSet/Table1/Twice").InnerText);
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ParametersAreTypedByTheirLetter()
        {
            Func<string, string> next = p => Xml(m_Server.Get("/contextdata/local/Echo?@name=s,x&@n=" + p + "&@f=f,0&@b=b,false&@d=d,20260101&@z=n&encoding=utf-8"))
                .SelectSingleNode("NewDataSet/Table1/Next").InnerText;
            Func<string, string> at = d => Xml(m_Server.Get("/contextdata/local/Echo?@name=s,x&@n=i,0&@f=f,0&@b=b,false&@d=" + d + "&@z=n&encoding=utf-8"))
                .SelectSingleNode("NewDataSet/Table1/At").InnerText;
            Assert.Equal("8", next("i,7"));
            Assert.Equal("", next("n"));          // null
            Assert.Equal("", next(""));           // an empty value is null too
            Assert.Equal("2026-03-04T00:00:00", at("d,20260304"));
            Assert.Equal("2026-03-04T05:06:00", at("d,202603040506"));
            Assert.Equal("2026-03-04T05:06:07", at("d,20260304050607"));
            Assert.Equal("2026-03-04T05:06:07", at("d,2026-03-04T05%3A06%3A07"));

            // A letter without a value takes the body of a POST.
            XmlDocument posted = Xml(m_Server.Post("/contextdata/local/Echo?@name=s&@n=i,0&@f=f,0&@b=b,false&@d=d,20260101&@z=n&encoding=utf-8", "from the body"));
            Assert.Equal("from the body", posted.SelectSingleNode("NewDataSet/Table1/Name").InnerText);

            // A value that is not of its type fails the request.
            int status;
            m_Server.Send("/contextdata/local/Echo?@name=s,x&@n=i,seven&@f=f,0&@b=b,false&@d=d,20260101&@z=n", null, out status);
            Assert.NotEqual(200, status);
        }

        [Fact]
        public void AgentFunctionRunsTheProcedureThroughClientApp()
        {
            m_Server.Get("/agent/?action=~connect");
            string csv = m_Server.Post("/agent/?action=ContextDataExecute", "local\nEcho\n@name=s,Eve&@n=i,1&@f=f,1&@b=b,false&@d=d,20260101&@z=n&output=csv");
            Assert.StartsWith("Name,Next,Twice,Flag,At,Missing\r\nEve,2,2,false,2026-01-01T00:00:00,", csv);
        }

        [Fact]
        public void DirectDataRoutesAnswerWithTheApiKey()
        {
            string authority = "http://127.0.0.1:" + m_Server.AuthorityPort;
            string code = Regex.Match(Post(authority + "/codes", "instance_id=default&local_user_id=u1&name=Ada"), "\"code\":\"([^\"]*)\"").Groups[1].Value;
            string token = Regex.Match(Post(authority + "/oauth/token", "grant_type=urn:custom:local_access_code&instance_id=default&local_user_id=u1&code=" + code), "\"access_token\":\"([^\"]*)\"").Groups[1].Value;
            int status;
            string record = m_Server.Send("/api/directdata/" + Campaign + "/" + Escaped(CampaignServer.Ada), null, out status, "Authorization", "Bearer " + token, "x-api-key", "dd-key");
            Assert.Equal(200, status);
            Assert.Contains("\"Name\":\"Ada <Lovelace>\"", record.Replace("\\u003c", "<").Replace("\\u003e", ">"));
            m_Server.Send("/api/directdata/" + Campaign + "/" + Escaped(CampaignServer.Ada), null, out status, "Authorization", "Bearer " + token, "x-api-key", "wrong");
            Assert.NotEqual(200, status);
        }

        private static string Post(string url, string form)
        {
            using (var web = new System.Net.WebClient())
            {
                web.Headers[System.Net.HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                return web.UploadString(url, form);
            }
        }
    }
}
