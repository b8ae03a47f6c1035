using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using AppServer.Tests;
using Tests.Common;
using Xunit;
using ZalriRex;
using ZalriRex.Admin;

namespace Dialer.Tests
{
    /// <summary>
    /// bin/CrAppServer.exe with the shipped configuration (dialer add-on and application, admin,
    /// dispatcher, HTTP and SIP servers), run from copies of bin/ on free ports (each with databases
    /// of its own) over one admin database holding a campaign made by AdminAccess, its activities each on a queue of their
    /// own with their agents and contacts: I1's progressive activity (callback rule for no answer,
    /// a black list of its own) and predictive activity; the pacing test's progressive activity
    /// with two agents and three contacts, preview, power and unattended activities; the
    /// not-reached rules' progressive activity (no callback rule); a progressive activity whose
    /// two contacts are SIP addresses (the placed calls: one answered, one busy). The server the
    /// tests drive as the controller has no SIP controller (sip.config) and its dialer gives up a
    /// number after one congestion;
    /// Placing has the shipped controller, TortaVik, which places the dial requests.
    /// </summary>
    public sealed class DialerServer : IDisposable
    {
        internal readonly CampaignData Data;
        public readonly Instance Server, Placing;
        public readonly Outbound Progressive, Predictive, Paced, Preview, Power, Unattended, Rules, Placed;
        /// <summary>The ports of the SIP user agents that answer the placed calls (sipp): 200, and 486 at once.</summary>
        public readonly int CustomerPort = ServerProcess.FreePort(), BusyPort = ServerProcess.FreePort();

        /// <summary>An outbound activity of the campaign, its agents and its contacts by phone number.</summary>
        public sealed class Outbound
        {
            public string Id;
            public string[] Agents;
            public readonly Dictionary<string, string> Contacts = new Dictionary<string, string>();
        }

        public DialerServer()
        {
            Data = new CampaignData("DialerAdmin");
            string rule = Data.AddCallbackRule(DialDisconnectionReason.NoAnswer, QualificationAction.Callback, 30, 60);
            Progressive = Activity(DialingMode.Progressive, 1, rule, CampaignData.NewId(), "0471100001", "0471100002", "0471100003");
            Predictive = Activity(DialingMode.Predictive, 1, null, null, "0471100004");
            Paced = Activity(DialingMode.Progressive, 2, null, null, "0471400001", "0471400002", "0471400003");
            Preview = Activity(DialingMode.Preview, 1, null, null, "0471400011");
            Power = Activity(DialingMode.Power, 1, null, null, "0471400021");
            Unattended = Activity(DialingMode.UnattendedPredictive, 1, null, null, "0471400031");
            Rules = Activity(DialingMode.Progressive, 1, null, null, "0471500001", "0471500002", "0471500003", "0471500004", "0471500005");
            // A callback due now, not reached: the callback rule of the settings.
            Data.SetSystemData(Rules.Contacts["0471500005"], "State=@p1, DialStartDate=@p2, DialEndDate=@p3", (int)ContactState.Callback, DateTime.Now.AddMinutes(-5), DateTime.Now.AddMinutes(30));
            // TortaVik reads the general settings row when it places a dial (the README's admin rows).
            Data.Execute(Data.AdminDatabase, "insert into Settings (Id, Description) values (@p0, 'Settings')", CampaignData.NewId());
            Placed = Activity(DialingMode.Progressive, 2, null, null, "sip:customer@127.0.0.1:" + CustomerPort, "sip:busy@127.0.0.1:" + BusyPort);
            Data.Admin.Stop();

            Server = new Instance(Data.AdminDatabase, false);
            Placing = new Instance(Data.AdminDatabase, true);
        }

        private Outbound Activity(DialingMode mode, int agents, string callbackRule, string blackList, params string[] phones)
        {
            Outbound activity = new Outbound();
            Tuple<string, string[]> queue = Data.AddQueueAndAgents(agents);
            activity.Agents = queue.Item2;
            activity.Id = Data.AddActivity(queue.Item1, mode, 5, callbackRule, blackList);
            foreach (string phone in phones)
                activity.Contacts[phone] = Data.AddContact(activity.Id, mode + " " + phone, phone);
            return activity;
        }

        public int HttpPort { get { return Server.HttpPort; } }
        public int DispatcherPort { get { return Server.DispatcherPort; } }
        public string Output { get { return Server.Output; } }
        public string Get(string path) { return Server.Get(path); }

        public void Dispose()
        {
            Server.Dispose();
            Placing.Dispose();
        }

        /// <summary>One server, from its copy of bin/.</summary>
        public sealed class Instance : IDisposable
        {
            private readonly ServerCopy m_Server = new ServerCopy("dialer");
            public readonly int HttpPort, DispatcherPort, SipPort;

            public Instance(string adminDatabase, bool controller)
            {
                HttpPort = m_Server.Port("8080");
                DispatcherPort = m_Server.Port("8686");
                SipPort = m_Server.Port("5060");
                if (!controller)
                {
                    m_Server.Rewrite("sip.config", "controllertype=\"[^\"]*\"", m => "controllertype=\"\"");
                    m_Server.Rewrite("dialer.config", "key=\"maxConsecutiveCongestions\" value=\"\\d+\"", m => "key=\"maxConsecutiveCongestions\" value=\"1\"");
                }
                // The admin database is the campaign's; the others (dispatcher, events, reporting...) its own.
                string suffix = CampaignData.NewId().Substring(0, 8);
                m_Server.Connections("dialer.config");
                m_Server.Databases(name => name == "Admin" ? adminDatabase : name + suffix);
                m_Server.Start();
                if (!Output.Contains("Dialer dialer started"))
                    throw new InvalidOperationException("The server did not start its dialer: " + m_Server.Output);
            }

            public string Output { get { return m_Server.Output; } }

            /// <summary>A GET on the HTTP server; the body of the answer.</summary>
            public string Get(string path)
            {
                using (TcpClient client = new TcpClient("127.0.0.1", HttpPort))
                {
                    NetworkStream stream = client.GetStream();
                    byte[] request = Encoding.ASCII.GetBytes("GET " + path + " HTTP/1.0\r\nHost: 127.0.0.1:" + HttpPort + "\r\n\r\n");
                    stream.Write(request, 0, request.Length);
                    string answer = new StreamReader(stream).ReadToEnd();
                    int body = answer.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                    return body < 0 ? answer : answer.Substring(body + 4);
                }
            }

            public void Dispose()
            {
                m_Server.Dispose();
            }
        }
    }
}

namespace Dialer.Tests
{
    [CollectionDefinition("DialerServer")]
    public class DialerServerCollection : ICollectionFixture<DialerServer>
    {
    }
}
