using System;
using System.Net;
using Tests.Common;

namespace TortaVik.Tests
{
    /// <summary>The server tests share one server.</summary>
    [Xunit.CollectionDefinition("Server")]
    public class ServerCollection : Xunit.ICollectionFixture<ServerFixture>
    {
    }

    /// <summary>
    /// bin/CrAppServer.exe with the shipped configuration (the admin, dispatcher, HTTP, SIP, Maniterm
    /// and sample controller add-ons), run from a copy of bin/ on free ports, on an admin database of
    /// the SQL Server stand-in that holds a custom-media activity of its own and what calls need (as
    /// the README writes it): the office with two phones, the default carrier's gateway (a sipp on
    /// Port("5070")), the inbound activity 5000 on a queue with its wait resource (a sipp on
    /// Port("5090")), the agent ann. Agents may hang up calls they are not on (securemanualcalls); T1 is 200 ms
    /// (timer B 12.8 s).
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        readonly ServerCopy m_Server = new ServerCopy("tortavik");
        public readonly string Folder;
        public readonly string Database = "TvAdmin" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public ServerFixture()
        {
            Folder = m_Server.Folder;
            AdminDatabases.Create(Database,
                "insert into Queues (Id, Description) values ('" + ControllerFixture.Id("custom-q") + "', 'Custom queue')",
                "insert into Activities (Id, CampaignId, Description, QueueId, MediaType, Active) values ('" + ControllerFixture.Id("custom") + "', '" + ControllerFixture.Id("c") + "', 'Custom contacts', '" + ControllerFixture.Id("custom-q") + "', 8, 1)",
                "insert into InboundActivities (Id) values ('" + ControllerFixture.Id("custom") + "')",
                "insert into Settings (Id, Description) values ('" + ControllerFixture.Id("settings") + "', 'Settings')",
                "insert into Locations (Id, Description, DefaultCost) values ('" + ControllerFixture.Id("office") + "', 'Office', 0)",
                "insert into Phones (Id, ShortCode, Address, LocationId, KeepConnected) values ('" + ControllerFixture.Id("p1001") + "', '1001', 'sip:1001@127.0.0.1', '" + ControllerFixture.Id("office") + "', 0)",
                "insert into Phones (Id, ShortCode, Address, LocationId, KeepConnected) values ('" + ControllerFixture.Id("p1002") + "', '1002', 'sip:1002@127.0.0.1', '" + ControllerFixture.Id("office") + "', 0)",
                "insert into Carriers (Id, Description, Code) values ('defaultcarrier++++++++++++++++++', 'Default carrier', 'default')",
                "insert into Resources (Id, Description, LocationId, BaseUri, OutboundGateway) values ('" + ControllerFixture.Id("gateway") + "', 'Gateway', '" + ControllerFixture.Id("office") + "', 'sip:127.0.0.1:" + Port("5070") + "', 'sip:{0}@127.0.0.1:" + Port("5070") + "')",
                "insert into ResourcesCarriers (ResourceId, CarrierId) values ('" + ControllerFixture.Id("gateway") + "', 'defaultcarrier++++++++++++++++++')",
                "insert into NumberingPlanEntries (Id, Entry, EntryIsRegexp, CarrierId) values ('" + ControllerFixture.Id("npe5000") + "', '5000', 0, 'defaultcarrier++++++++++++++++++')",
                "insert into Queues (Id, Description) values ('" + ControllerFixture.Id("sales-q") + "', 'Sales queue')",
                "insert into Activities (Id, CampaignId, Description, QueueId, MediaType, Active, Lines, WaitResource) values ('" + ControllerFixture.Id("sales-in") + "', '" + ControllerFixture.Id("sales") + "', 'Sales line', '" + ControllerFixture.Id("sales-q") + "', 1, 1, -1, 'sip:wait@127.0.0.1:" + Port("5090") + "')",
                "insert into InboundActivities (Id, Destination, InitialProfit) values ('" + ControllerFixture.Id("sales-in") + "', '" + ControllerFixture.Id("npe5000") + "', 10)",
                "insert into Agents (Id, Account, FirstName, LastName) values ('" + ControllerFixture.Id("ann") + "', '2001', 'Ann', 'Smith')");
            m_Server.Databases(name => name == "Admin" ? Database : name);
            m_Server.Rewrite("sip.config", "<domain key=\"default\"", m => m.Value + " securemanualcalls=\"false\" t1=\"200\"");
            m_Server.Start();
        }

        /// <summary>The port that the shipped configuration's port moved to.</summary>
        public int Port(string shipped)
        {
            return m_Server.Port(shipped);
        }

        public string Output { get { return m_Server.Output; } }

        public string Get(string path)
        {
            using (var client = new WebClient())
                return client.DownloadString("http://127.0.0.1:" + Port("8080") + path);
        }

        public void Dispose()
        {
            m_Server.Dispose();
        }
    }
}
