/*
 * Serves an IDispatcher to UDP clients. UdpServer listens on each given endpoint, and every
 * accepted client is wrapped in a DispatchConnectedClient. When a client has data ready, that
 * client processes it against the shared dispatcher. An endpoint that fails to listen is skipped
 * silently. Monitoring is looked up once per AppDomain from the "Monitoring" data slot, with
 * NullMonitoring as the fallback.
 */
using System;
using ZalriRex;
using ZalriRex.Tools.Communications;
using System.Net.Sockets;
using System.Net;
using ZalriRex.ApplicationServer.Diagnostics;

namespace ZalriRex.Dispatcher
{
	public class DispatchUdpServer
	{
		private static IMonitoring m_Monitoring;
		static DispatchUdpServer()
		{
			m_Monitoring = AppDomain.CurrentDomain.GetData("Monitoring") as IMonitoring;
			if (m_Monitoring == null)
				m_Monitoring = new NullMonitoring();
		}
	
		public static IMonitoring Monitoring
		{
			get
			{
				return m_Monitoring;
			}
		}

		private DispatchUdpServer()
		{
		}

		/// <summary>
		/// Handlers are attached before Listen, so clients that arrive immediately are still
		/// handled.
		/// </summary>
		public DispatchUdpServer(IDispatcher dispatcher, IPEndPoint[] endPoints)
		{
			m_Dispatcher = dispatcher;
			m_UdpServer = new UdpServer();
			m_UdpServer.ClientAccepted += new ClientAcceptedDelegate(OnClientAccepted);
			m_UdpServer.ClientRemoved +=new ClientNotificationDelegate(OnClientRemoved);
			m_UdpServer.ClientDataReady +=new ClientNotificationDelegate(OnClientDataReady);
			foreach (IPEndPoint endPoint in endPoints)
			{
				try
				{
					m_UdpServer.Listen(endPoint);
				}
				catch
				{
				}
			}
		}

		#region event handlers for UDP server
		private IServerClient OnClientAccepted(Socket clientSocket, IPEndPoint endPoint)
		{
			return new DispatchConnectedClient(clientSocket, endPoint);
		}

		private void OnClientRemoved(IServerClient client)
		{
		}

		/// <summary>
		/// The cast holds because OnClientAccepted creates every client as a
		/// DispatchConnectedClient.
		/// </summary>
		private void OnClientDataReady(IServerClient client)
		{
			((DispatchConnectedClient)client).OnDataReady(m_Dispatcher);
		}
		#endregion

		private UdpServer m_UdpServer;

		private IDispatcher m_Dispatcher;

	}
}
