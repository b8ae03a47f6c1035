using System;
using System.Collections.Generic;
using System.Net;

using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Configuration;
using ZalriRex.Data;

namespace ZalriRex.Dispatcher
{
	/// <summary>
	/// Application server add-on that starts the main dispatcher. Its settings are the add-on's
	/// add key/value pairs: "domains" (the ids of the domains that get the dispatcher),
	/// "tcp" and "udp" (the line protocol end points, address:port, comma separated),
	/// "connectionString" and "tableName" (the SQL repository; none when no connection string).
	/// It registers the HTTP application type DispatcherHttpApplication, the server side of
	/// DispatcherHttpLink.
	/// </summary>
	public class DispatcherAddOn : IApplicationServerAddOn2
	{
		// "Dispatcher" for most applications; the agenda application (054) reads the second key.
		static readonly string[] DomainKeys = { "Dispatcher", "KCVRRCIXEHHVJUO" };

		MainDispatcher m_Dispatcher;
		DispatchTcpServer m_TcpServer;
		DispatchUdpServer m_UdpServer;
		IDictionary<string, string> m_Settings;

		public void OnLoad(IApplicationServer mainApplication, string[] args, string settings, IDictionary<string, string> extraSettings)
		{
			m_Settings = extraSettings ?? new Dictionary<string, string>();
			mainApplication?.RegisterTypeFactory("DispatcherHttpApplication", new DispatcherHttpApplicationTypeFactory());
			string[] domains = Setting("domains").Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);

			IDispatcherRepository repository = null;
			if (Setting("connectionstring").Length > 0)
			{
				string tableName = Setting("tablename");
				// The repository takes its database management add-on from domain settings; this
				// one is not loaded from http.config, so it has none.
				HttpDomainSettings domainSettings = new HttpDomainSettings(domains.Length > 0 ? domains[0].Trim() : "default", null, mainApplication);
				repository = new DispatcherSqlRepository(domainSettings, new DBConnectionProperties(Setting("connectionstring")), tableName.Length > 0 ? tableName : "DispatcherStore");
			}
			m_Dispatcher = new MainDispatcher(repository);

			// Shared before any add-on starts, so that applications find it when they are loaded,
			// under each key its consumers read it by.
			foreach (string domain in domains)
				foreach (string key in DomainKeys)
					Domains.GetDomain(domain.Trim(), true)[key] = m_Dispatcher;
		}

		public void OnLoad(IApplicationServer mainApplication, string[] args, string settings)
		{
			OnLoad(mainApplication, args, settings, null);
		}

		public void OnStart(IApplicationServer mainApplication)
		{
			if (Setting("tcp").Length > 0)
				m_TcpServer = new DispatchTcpServer(m_Dispatcher, EndPoints(Setting("tcp")));
			if (Setting("udp").Length > 0)
				m_UdpServer = new DispatchUdpServer(m_Dispatcher, EndPoints(Setting("udp")));
		}

		public void OnStop(IApplicationServer mainApplication)
		{
			mainApplication?.UnregisterTypeFactory("DispatcherHttpApplication");
		}

		string Setting(string key)
		{
			string value;
			return m_Settings.TryGetValue(key, out value) && value != null ? value : string.Empty;
		}

		static IPEndPoint[] EndPoints(string list)
		{
			List<IPEndPoint> endPoints = new List<IPEndPoint>();
			foreach (string endPoint in list.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
			{
				int portStart = endPoint.LastIndexOf(':');
				endPoints.Add(new IPEndPoint(IPAddress.Parse(endPoint.Substring(0, portStart).Trim()), Convert.ToInt32(endPoint.Substring(portStart + 1))));
			}
			return endPoints.ToArray();
		}
	}
}
