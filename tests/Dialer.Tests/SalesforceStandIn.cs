using System;
using System.IO;
using System.Net;
using AppServer.Tests;

namespace Dialer.Tests
{
    /// <summary>
    /// The Salesforce partner API stand-in (stubs/Salesforce) on a free port over the records of a
    /// JSON file; Address is the login address a Salesforce source's connection names.
    /// </summary>
    sealed class SalesforceStandIn : IDisposable
    {
        public const string User = "dialer@example.com", Password = "Sf-Pass-1";
        private readonly ServerProcess m_Process;
        private readonly string m_Data;
        public readonly string Address;
        private readonly int m_Port;

        public SalesforceStandIn(string json)
        {
            m_Data = Path.Combine(Path.GetTempPath(), "salesforce-" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(m_Data, json);
            m_Port = ServerProcess.FreePort();
            Address = "http://127.0.0.1:" + m_Port + "/services/Soap/u/20.0";
            string dll = Path.Combine(ServerProcess.RepoRoot, "stubs/Salesforce/bin/Debug/net10.0/Salesforce.dll");
            m_Process = new ServerProcess("dotnet", dll + " --port " + m_Port + " --data " + m_Data + " --user " + User + " --password " + Password, ServerProcess.RepoRoot);
            if (!m_Process.WaitForOutput("listening on", 30000))
                throw new InvalidOperationException("The Salesforce stand-in did not start: " + m_Process.Output);
        }

        public string Output { get { return m_Process.Output; } }

        /// <summary>A record as the stand-in holds it (JSON).</summary>
        public string Record(string type, string id)
        {
            using (WebClient client = new WebClient())
                return client.DownloadString("http://127.0.0.1:" + m_Port + "/records/" + type + "/" + id);
        }

        public void Dispose()
        {
            m_Process.Dispose();
            File.Delete(m_Data);
        }
    }
}
