using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using Tests.Common;
using ZalriRex.Admin;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Data;
using ZalriRex.Dispatcher;

namespace TortaVik.Tests
{
    /// <summary>
    /// TortaVik as the SIP core starts it: created from its settings (the domain holding the shared
    /// AdminAccess, on an admin database of the SQL Server stand-in, and the dispatcher), then handed
    /// the core. A recorder sees every trigger and data change of the dispatcher.
    /// </summary>
    public sealed class ControllerFixture : IDisposable
    {
        public readonly string Database = "Admin" + Guid.NewGuid().ToString("N").Substring(0, 12);
        public readonly AdminAccess Admin;
        public readonly MainDispatcher Dispatcher = new MainDispatcher();
        public readonly ControllerSettings Settings;
        public readonly SipCore Sip = new SipCore();
        public readonly ZalriRex.ApplicationServer.TortaVik Controller;
        public readonly List<Tuple<string, string, object>> Triggers = new List<Tuple<string, string, object>>();   // item id, trigger, parameters
        readonly DispatcherClient m_Recorder;

        /// <summary>
        /// Mono resolves AppDomain.DefaultDomain on its first use in the test domain, and threads doing
        /// that at once can fail in ObjRef (NullReferenceException): the fixtures of the classes run in
        /// parallel, whose dispatchers ask for it, have it resolved once, in turn, beforehand.
        /// </summary>
        static ControllerFixture()
        {
            AppDomain.CurrentDomain.IsDefaultAppDomain();
        }

        public ControllerFixture()
        {
            if (AppDomain.CurrentDomain.GetData("Monitoring") == null)
                AppDomain.CurrentDomain.SetData("Monitoring", new NullMonitoring());
            Admin = new AdminAccess(new DBConnectionProperties(SqlServerStandIn.ConnectionString(Database)));
            Admin.Start(true, true);
            foreach (string sql in AdminData)
                Execute(sql);
            Admin.SyncUpdate();

            var domain = Domains.GetDomain(Database, true);
            domain.Add("AdminAccess", Admin);
            domain.Add("Dispatcher", Dispatcher);
            Settings = new ControllerSettings { ServerId = "tv1", SiteId = "site", Domain = domain, AgentConnectionTimeout = 15000, MainConnectionTimeout = 30000, InboundQueueMusicDelay = 1, OutboundOriginatorPattern = "from={0}", Busy = new System.Text.RegularExpressions.Regex("^48[66]$") };
            m_Recorder = new DispatcherClient(Dispatcher, DispatcherItemTypes.All, DispatcherEventTypes.All, DispatcherDataModes.Data);
            m_Recorder.ItemTriggered += (item, id, trigger, parameters) => { lock (Triggers) Triggers.Add(Tuple.Create(id, trigger, parameters)); };
            Controller = new ZalriRex.ApplicationServer.TortaVik(Settings);
            Controller.Core = Sip.Core.Object;
        }

        /// <summary>
        /// An inbound activity (number 5000 on the default carrier) to the sales queue, one (5001) to the
        /// support queue that overflows (disconnect) when no agent is there, an agent (account 2001) and
        /// two phones (1001, 1002) of the office; an outbound activity whose carrier goes through the Maniterm
        /// plug-in.
        /// </summary>
        static readonly string[] AdminData =
        {
            "insert into Settings (Id, Description) values ('" + Id("settings") + "', 'Settings')",
            "insert into Carriers (Id, Description, Code) values ('defaultcarrier++++++++++++++++++', 'Default carrier', 'default')",
            "insert into NumberingPlanEntries (Id, Entry, EntryIsRegexp, CarrierId) values ('" + Id("npe5000") + "', '5000', 0, 'defaultcarrier++++++++++++++++++')",
            "insert into Queues (Id, Description, ShortCode) values ('" + Id("sales-q") + "', 'Sales queue', '77')",
            "insert into Activities (Id, CampaignId, Description, QueueId, MediaType, Active, Lines) values ('" + Id("sales-in") + "', '" + Id("sales") + "', 'Sales line', '" + Id("sales-q") + "', 1, 1, -1)",
            "insert into InboundActivities (Id, Destination, InitialProfit) values ('" + Id("sales-in") + "', '" + Id("npe5000") + "', 10)",
            "insert into NumberingPlanEntries (Id, Entry, EntryIsRegexp, CarrierId) values ('" + Id("npe5001") + "', '5001', 0, 'defaultcarrier++++++++++++++++++')",
            "insert into Queues (Id, Description, ShortCode, OverflowCondition, OverflowActionType) values ('" + Id("support-q") + "', 'Support queue', '78', 2, 1)",
            "insert into Activities (Id, CampaignId, Description, QueueId, MediaType, Active, Lines) values ('" + Id("support-in") + "', '" + Id("support") + "', 'Support line', '" + Id("support-q") + "', 1, 1, -1)",
            "insert into InboundActivities (Id, Destination) values ('" + Id("support-in") + "', '" + Id("npe5001") + "')",
            "insert into Plugins (Id, Description, State, CarrierAdminPlugin) values ('Maniterm', 'Maniterm', 13, 'Belnolia.Plugins.Settings.ManitermCarrierSettings, Belnolia.Plugins.Maniterm')",
            "insert into Carriers (Id, Description, Code, PluginSettings) values ('" + Id("mani") + "', 'Maniterm', 'mani', 'Maniterm;" + ManitermSettings + "')",
            "insert into Activities (Id, CampaignId, Description, MediaType, Active, PluginsSettings) values ('" + Id("sales-out") + "', '" + Id("sales") + "', 'Sales calls', 1, 1, 'Maniterm:" + ManitermSettings + "')",
            "insert into OutboundActivities (Id, CarrierId) values ('" + Id("sales-out") + "', '" + Id("mani") + "')",
            "insert into Agents (Id, Account, FirstName, LastName) values ('" + Id("ann") + "', '2001', 'Ann', 'Smith')",
            "insert into Phones (Id, ShortCode, Address, LocationId) values ('" + Id("p1001") + "', '1001', 'sip:1001@127.0.0.1', '" + Id("office") + "')",
            "insert into Phones (Id, ShortCode, Address, LocationId) values ('" + Id("p1002") + "', '1002', 'sip:1002@127.0.0.1', '" + Id("office") + "')",
        };

        /// <summary>
        /// The carrier settings of Maniterm (campaign C1, caller id by prefix 32, answering machine
        /// detection on) as the admin stores them: base64 of their JSON.
        /// </summary>
        public const string ManitermSettings = "eyJNYW5pdGVybUNhbXBhaWduIjogIkMxIiwgIk1hbml0ZXJtQ2FsbGVySWRTZWxlY3Rpb25CeVByZWZpeCI6ICIzMiIsICJBTURTZXR0aW5ncyI6IDF9";

        public static string Id(string name)
        {
            return name.PadRight(32, '+');
        }

        public object Execute(string sql)
        {
            using (var connection = new SqlConnection(SqlServerStandIn.ConnectionString(Database)))
            {
                connection.Open();
                using (var command = new SqlCommand(sql, connection))
                    return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// The parameters of the triggers seen on an item, waiting up to 30 s for the first that matches.
        /// </summary>
        public T WaitTrigger<T>(string itemId, string trigger, Func<T, bool> match = null) where T : class
        {
            for (int i = 0; i < 600; i++)
            {
                lock (Triggers)
                {
                    var found = Triggers.Where(t => t.Item1 == itemId && t.Item2 == trigger).Select(t => t.Item3 as T).FirstOrDefault(p => p != null && (match == null || match(p)));
                    if (found != null)
                        return found;
                }
                Thread.Sleep(50);
            }
            return null;
        }

        public object Data(DispatcherItemTypes type, string itemId, string key)
        {
            return Dispatcher.GetItemData(type, itemId, key);
        }

        public void Dispose()
        {
            Controller.Stop();
            Admin.Stop();
        }
    }
}
