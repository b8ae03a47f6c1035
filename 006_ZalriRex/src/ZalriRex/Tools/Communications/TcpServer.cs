/*
 * Accepts TCP connections on any number of listening endpoints and spreads the accepted clients
 * over client groups. Listen binds a non-blocking socket and adds it to the shared m_Socks list.
 * The first Listen that binds also starts one background accept loop. The loop polls a copy of
 * that list, lets the ClientAccepted handler wrap each new socket, and places the result in the
 * least-filled group. Groups report back through FireClientRemoved and FireClientDataReady.
 * Shutdown closes the listeners and shuts down every group.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using ZalriRex.Tools.Diagnostics;
using ZalriRex.Tools.Threading;

namespace ZalriRex.Tools.Communications
{
	public class TcpServer
	{

		private ControlledThread		m_ServerThread;
		private ArrayList				m_ClientGroups = new ArrayList();
		/// <summary>
		/// Every read or change locks this list; the accept loop works on a snapshot so Listen and
		/// UnListen can run meanwhile.
		/// </summary>
		private ArrayList				m_Socks = new ArrayList();
		private int						m_ClientsPerThread = 64;
		private int						m_MaxClients = 0;
		private IMonitoring				m_Monitoring = new NullMonitoring();

		public event ClientAcceptedDelegate		ClientAccepted;
		public event ClientNotificationDelegate	ClientRemoved;
		public event ClientNotificationDelegate	ClientDataReady;

		public TcpServer()
		{
		}

		public int UsersOnThread
		{
			get
			{
				return m_ClientsPerThread;
			}
			set
			{
				m_ClientsPerThread = value;
			}
		}

		public int MaxClients
		{
			get
			{
				return m_MaxClients;
			}
			set
			{
				m_MaxClients = value;
			}
		}

		public IMonitoring Monitoring
		{
			get
			{
				return m_Monitoring;
			}
			set
			{
				m_Monitoring = value;
			}
		}

		private void ServerThread(ControlledThread ownerThread)
		{
			// Wait(0) returns true until the stop event is set.
			while (ownerThread.Wait(0))
			{
				ArrayList socks;

				lock (m_Socks)
				{
					socks = (ArrayList) m_Socks.Clone();
				}

				if (socks.Count == 0)
				{
					ownerThread.Wait(100);
				}
				else
				{
					try
					{
						// Select trims socks to the sockets with pending connections, waiting up
						// to 100000 microseconds (100 ms). If it throws, the list stays whole, and
						// Accept on a non-blocking socket with nothing pending throws into the
						// catch below.
						Socket.Select(socks, null, null, 100000);
					}
					catch {}

					foreach (Socket sock in socks)
					{
						try
						{
							Socket s = sock.Accept();

							if (s != null)
							{
								IServerClient newClient = null;

								if (ClientAccepted != null)
								{
									try
									{
										// The handler may return its own client, or null to get
										// the default wrapper; if it throws, the socket is closed
										// and dropped.
										newClient = ClientAccepted(s, s.RemoteEndPoint as IPEndPoint);
									}
									catch
									{
										try
										{
											s.Close();
										}
										catch {}
										s = null;
									}
								}

								if ((newClient == null) && (s != null))
								{
									newClient = new BaseServerClient(s);
								}

								if (newClient != null)
								{
									TcpServerClientGroup target = null;
									// With a limit of 64 and groups holding 64, 10 and 30, the
									// first is not below 64, then 10 becomes the bar, and 30 is
									// not below it, so the second group wins; if all are full, a
									// new group is made.
									int maxCount = m_ClientsPerThread;

									lock (m_ClientGroups)
									{
										foreach (TcpServerClientGroup group in m_ClientGroups)
										{
											if (group.Count < maxCount)
											{
												maxCount = group.Count;
												target = group;
											}
										}

										if (target == null)
										{
											target = new TcpServerClientGroup(this);
											m_ClientGroups.Add(target);
										}
									}

									target.Add(newClient);
								}
							}
						}
						catch
						{
						}
					}
				}
			}
		}

		internal void FireClientRemoved(IServerClient client)
		{
			if (ClientRemoved != null)
			{
				try
				{
					ClientRemoved(client);
				}
				catch {}
			}
		}

		internal void FireClientDataReady(IServerClient client)
		{
			if (ClientDataReady != null)
			{
				try
				{
					ClientDataReady(client);
				}
				catch (Exception e)
				{
					Trace.WriteLine(e.ToString());
				}
			}
		}

		private Socket FindSocket(IPEndPoint endPoint)
		{
			lock (m_Socks)
			{
				foreach (Socket s in m_Socks)
				{
					// IPEndPoint equality compares address and port, so a socket bound to
					// IPAddress.Any matches only a query for Any on that port.
					if (Equals(s.LocalEndPoint, endPoint))
						return s;
				}
			}

			return null;
		}

		public bool Listen(IPEndPoint endPoint)
		{
			// The lock is re-entrant, so FindSocket may take it again; holding it keeps the lookup
			// and Add together.
			lock (m_Socks)
			{
				Socket sock = FindSocket(endPoint);

				if (sock == null)
				{
					try
					{
						sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
						sock.Bind(endPoint);
						sock.Listen(10);
						sock.Blocking = false;

						// The loop keeps running after UnListen, idling on the empty list.
						if (m_ServerThread == null)
						{
							m_ServerThread = new ControlledThread(new ControlledThreadStart(this.ServerThread), "TcpServer main thread");
							m_ServerThread.Start();
						}

						m_Socks.Add(sock);
						return true;
					}
					catch (Exception e)
					{
						// Bind or listen failures alert monitoring and return false; an endpoint
						// already listened on returns false silently.
						m_Monitoring.Alert(e.Message);
					}
				}
			}

			return false;
		}

		public bool Listen(IPAddress address, int port)
		{
			return Listen(new IPEndPoint(address, port));
		}

		public bool Listen(int port)
		{
			return Listen(new IPEndPoint(IPAddress.Any, port));
		}

		public bool UnListen(IPEndPoint endPoint)
		{
			lock (m_Socks)
			{
				Socket sock = FindSocket(endPoint);

				if (sock != null)
				{
					m_Socks.Remove(sock);
					try
					{
						sock.Close();
					}
					catch {}
					return true;
				}
			}

			return false;
		}

		public bool UnListen(IPAddress address, int port)
		{
			return UnListen(new IPEndPoint(address, port));
		}

		public bool UnListen(int port)
		{
			return UnListen(new IPEndPoint(IPAddress.Any, port));
		}

		public bool UnListen()
		{
			lock (m_Socks)
			{
				while (m_Socks.Count > 0)
				{
					Socket sock = (Socket) m_Socks[0];
					m_Socks.RemoveAt(0);
					if (sock != null)
					{
						try
						{
							sock.Close();
						}
						catch {}
					}
				}
			}

			return true;
		}

		public bool IsListening(IPEndPoint endPoint)
		{
			return (FindSocket(endPoint) != null);
		}

		public bool IsListening(IPAddress address, int port)
		{
			return IsListening(new IPEndPoint(address, port));
		}

		public bool IsListening(int port)
		{
			return IsListening(new IPEndPoint(IPAddress.Any, port));
		}

		public bool IsListening()
		{
			lock (m_Socks)
			{
				return (m_Socks.Count > 0);
			}
		}

		public void Shutdown()
		{
			UnListen();

			lock (m_ClientGroups)
			{
				foreach (TcpServerClientGroup group in m_ClientGroups)
				{
					group.Shutdown();
				}

				m_ClientGroups.Clear();
			}
		}

	}
}
