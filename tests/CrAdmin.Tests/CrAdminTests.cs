using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using AppServer.Tests;
using Belnolia.Applications;
using Xunit;
using Tests.Common;
using ZalriRex.Admin;
using static CrAdmin.Tests.AdminServer;

namespace CrAdmin.Tests
{
    public class CrAdminJobTests : IClassFixture<AdminServer>
    {
        private readonly AdminServer m_Server;

        public CrAdminJobTests(AdminServer server)
        {
            m_Server = server;
        }

        private int Save(string command)
        {
            return m_Server.Send("POST", "/admin/", command, "x-api-key: " + ApiKey).Status;
        }

        /// <summary>
        /// E4: the server starts with the admin add-on, whose application shares AdminAccess; an admin
        /// change sent as XML is saved, and after the refresh AdminAccess has it: the signon application,
        /// which finds its agents there, signs the new agent in, and no more once the agent is inactive.
        /// </summary>
        [Fact]
        public void AnAdminChangeIsSaved_AndAdminAccessHasItAfterTheRefresh()
        {
            Assert.Contains("Application admin starting", m_Server.Output);
            string id = "bob".PadRight(32, '+');
            Assert.Equal(200, Save("<Admin user=\"{0}\"><Agent operation=\"add\" id=\"" + id + "\"><Account>bob</Account><PassKey>" + AdminDatabases.PassKey("bob-secret") + "</PassKey><Active>1</Active></Agent></Admin>"));
            Assert.True(ServerProcess.WaitFor(() => m_Server.SignOn("bob", "bob-secret") == 200, 20000));
            Assert.Equal(403, m_Server.SignOn("bob", "bob-wrong"));

            Assert.Equal(200, Save("<Admin user=\"{0}\"><Agent operation=\"update\" id=\"" + id + "\"><Active>0</Active></Agent></Admin>"));
            Assert.True(ServerProcess.WaitFor(() => m_Server.SignOn("bob", "bob-secret") == 404, 20000));
        }

        /// <summary>
        /// A link row, keyed by the key columns of its entity (AgentsTeams: AgentId, TeamId), is added,
        /// updated and deleted.
        /// </summary>
        [Fact]
        public void AnAgentIsPutInATeamAndTakenOut()
        {
            string ann = "ann" + new string('+', 29), link = "agentId=\"" + ann + "\" teamId=\"sales" + new string('+', 27) + "\"";
            string level = "select BaseLevel from AgentsTeams where AgentId = @p0";
            Assert.Equal(200, Save("<Admin user=\"{0}\"><AgentTeam operation=\"add\" " + link + "><BaseLevel>1</BaseLevel></AgentTeam></Admin>"));
            Assert.Equal(200, Save("<Admin user=\"{0}\"><AgentTeam operation=\"update\" " + link + "><BaseLevel>2</BaseLevel></AgentTeam></Admin>"));
            Assert.Equal(2.0, Convert.ToDouble(SqlServerStandIn.Scalar(m_Server.Database, level, ann)));
            Assert.Equal(200, Save("<Admin user=\"{0}\"><AgentTeam operation=\"delete\" " + link + " /></Admin>"));
            Assert.Null(SqlServerStandIn.Scalar(m_Server.Database, level, ann));
            Assert.Equal(400, Save("<Admin><AgentTeam operation=\"delete\" " + link.Split(' ')[0] + " /></Admin>"));
        }

        [Fact]
        public void UnknownObjectsFieldsAndOperations_AndUnsignedRequests_AreRefused()
        {
            Assert.Equal(400, Save("<Admin><Nothing operation=\"add\" id=\"x\" /></Admin>"));
            Assert.Equal(400, Save("<Admin><Agent operation=\"update\" id=\"x\"><Account2>a</Account2></Agent></Admin>"));
            Assert.Equal(400, Save("<Admin><Agent operation=\"rename\" id=\"x\" /></Admin>"));
            Assert.Equal(401, m_Server.Send("POST", "/admin/", "<Admin />").Status);
            Assert.Equal(405, m_Server.Send("GET", "/admin/", null, "x-api-key: " + ApiKey).Status);
        }
    }

    public class CrAdminRuleTests
    {
        [Fact]
        public void RightsCombineInThreeValuedLogic()
        {
            bool? allow = true, deny = false, none = null;
            Assert.Null(allow.And(none));
            Assert.False(allow.And(deny));
            Assert.True(allow.And(allow));
            Assert.False(none.Or(deny));
            Assert.True(none.Or(allow));
            Assert.Null(none.Or(none));
            Assert.False(false.Or(none));

            XmlDocument rights = new XmlDocument();
            rights.LoadXml("<Right><Read>true</Read><Write>false</Write><List /></Right>");
            Assert.True(rights.DocumentElement.GetResult(false, "Read"));
            Assert.False(rights.DocumentElement.GetResult(false, "Write"));
            Assert.Null(rights.DocumentElement.GetResult(false, "List"));
            Assert.False(rights.DocumentElement.GetResult(true, "List"));
        }

        [Fact]
        public void TheAreaOfAContactIsTakenFromItsFirstPhoneNumber()
        {
            Campaign campaign = new Campaign { NumberFormat = "Belgium+++++++++++++++++++++++++" };
            DataFieldsConfiguration fields = new DataFieldsConfiguration();
            fields.Fields.Add(new DataFieldsConfiguration.FieldConfig { Name = "Phone", FieldMeaning = FieldMeanings.TelNr });
            fields.Fields.Add(new DataFieldsConfiguration.FieldConfig { Name = "Name", FieldMeaning = FieldMeanings.CustomerId });
            campaign.DataFieldsConfiguration = fields;
            CampaignDataAreaExtractor extractor = new CampaignDataAreaExtractor();
            extractor.Init(campaign);
            Assert.Equal(new[] { "Phone" }, extractor.GetDependencies());
            Assert.Equal("BE02", extractor.ExtractArea(new object[] { "", "025551234" }));

            campaign.NumberFormat = "Neutral+++++++++++++++++++++++++";
            Assert.Null(extractor.GetDependencies());
            Assert.Null(extractor.ExtractArea(new object[] { "025551234" }));
        }

        [Fact]
        public void ReservedNumbersAreHiddenFromOthersUntilCleared()
        {
            INumberingPlanManager plan = (INumberingPlanManager)Activator.CreateInstance(Type.GetType("ZalriRex.Admin.NumberingPlanManagerAddon, CrAdminServer", true), true);
            plan.Initialize("default");
            var types = plan.ListAvailableNumberTypes("ann", "c1", "Belgium");
            Assert.Contains("0495123456", plan.ListNumbers("ann", "c1", "Belgium", types));

            Assert.Equal(new[] { "0495123456" }, plan.ReserveNumbers("ann", "c1", new[] { "0495123456", "0495123456" }).ToArray());
            Assert.DoesNotContain("0495123456", plan.ListNumbers("bob", "c1", "Belgium", types));
            Assert.Contains("0495123456", plan.ListNumbers("bob", "c2", "Belgium", types));

            Assert.Equal(new[] { ("0495123456", "c1") }, plan.ClearReservations("ann").ToArray());
            Assert.Null(plan.ClearReservations("ann"));
            Assert.Contains("0495123456", plan.ListNumbers("bob", "c1", "Belgium", types));
        }
    }
}
