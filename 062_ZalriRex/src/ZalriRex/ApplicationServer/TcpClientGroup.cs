/*
 * Serves a set of TCP client channels from one background thread that polls their sockets, drops
 * idle or closed ones, and hands received bytes to each channel. Add starts the thread when none
 * is running. The thread clears m_GroupThread and exits once the list is empty, so a later Add
 * starts a new one. The group lock guards m_Clients and m_GroupThread, and each channel's own lock
 * guards its socket.
 */
using System;
using System.Net.Sockets;
using System.Collections;

namespace ZalriRex.ApplicationServer
{
	#region Group of TCP client channels
	/// <summary>
	/// Group of TCP (socket) client channels
	/// </summary>
	internal class TcpClientGroup: IClientChannelGroup
	{
		private TcpServer m_Server;

		private Tools.Threading.ControlledThread m_GroupThread;
		private ArrayList m_Clients = new ArrayList();
		private static Diagnostics.IMonitoring Monitoring;

		static TcpClientGroup()
		{
			// The as-cast leaves Monitoring null if the AppDomain slot holds nothing or another
			// type.
			Monitoring = AppDomain.CurrentDomain.GetData("Monitoring") as ZalriRex.ApplicationServer.Diagnostics.IMonitoring;
		}

		private TcpClientGroup(){}
		internal TcpClientGroup(TcpServer server)
		{
			m_Server = server;
		}

		/// <summary>
		/// Polls the sockets of the group and dispatches incoming data
		/// </summary>
		/// <param name="ownerThread"></param>
		protected void ClientGroupThread(Tools.Threading.ControlledThread ownerThread)
		{
			ArrayList socketList = new System.Collections.ArrayList();
			ArrayList closedClients = new ArrayList();
			const int cBufSize = 4096;
			byte[] buf = new byte[cBufSize];

			// The loop runs while Wait(0) returns true.
			while(ownerThread.Wait(0))
			{
				socketList.Clear();
				closedClients.Clear();

				lock(this)
				{
					if (m_Clients.Count == 0)
					{
						// This is cleared under the same lock Add uses, so a concurrent Add sees
						// null and starts a fresh thread instead of handing the client to one that
						// is exiting.
						m_GroupThread = null;
						break;
					}

					DateTime now = DateTime.UtcNow;
					for(int i = 0; i < m_Clients.Count; i++)
					{
						IClientChannel clientChannel = (IClientChannel)m_Clients[i];
						lock(clientChannel)
						{
							try
							{
								if (clientChannel.Socket != null && clientChannel.Socket.Connected)
								{
									IpService serverState = clientChannel.ServerState as IpService;
									TimeSpan span = now - clientChannel.LastActivity;
									// Timeout is in seconds. With Timeout 30, a channel idle for
									// 31 s is disconnected and left out of this pass's poll.
									if (span.TotalSeconds > serverState.Timeout)
									{
										try
										{
											clientChannel.Disconnect();
										}
										catch(Exception ex)
										{
											Monitoring.Log(ex);
										}
									}
									else
										socketList.Add(clientChannel.Socket);
								}
								else
									closedClients.Add(clientChannel);
							}
							catch(Exception ex)
							{
								Monitoring.Log(ex);
							}
						}
					}
				}//lock(this)

				// Removal happens after the scan. Each removed channel leaves both this group and
				// the server's records.
				if (closedClients.Count > 0)
				{
					foreach(IClientChannel client in closedClients)
					{
						lock(this)
						{
							m_Clients.Remove(client);
							m_Server.RemoveClient(client);
						}
					}
					closedClients.Clear();
				}

				if (socketList.Count == 0)
				{
					// With nothing to poll, the thread waits briefly instead of spinning.
					ownerThread.Wait(10);
					continue;
				}
				
				try
				{
					// Select trims socketList down to readable sockets. Its timeout is in
					// microseconds, so 10000 is 10 ms.
					Socket.Select(socketList, null, null, 10000);
					if (socketList.Count > 0)
					{
						// closedClients is reused here to hold the channels whose sockets are
						// readable.
						lock(this)
						{
							// populate array of active clients
							foreach(IClientChannel client in m_Clients)
							{
								if (client.Socket != null && socketList.Contains(client.Socket))
									closedClients.Add(client);
							}
						}
						foreach(IClientChannel clientChannel in closedClients)
						{
							try
							{
								// determine is there are any bytes to read?
								int available = -1;
								lock(clientChannel)
								{
									available = (clientChannel.Socket != null && clientChannel.Socket.Connected) ? clientChannel.Socket.Available : 0;
								}
								// if no bytes to read, then the socket must have been closed
								if (available == 0)
								{
									try 
									{ 
										clientChannel.Disconnect();
									}
									catch(Exception ex) 
									{
										Monitoring.Log(ex);
									}
									lock(this)
									{
										m_Clients.Remove(clientChannel);
										m_Server.RemoveClient(clientChannel);
									} //lock(this)
									continue;
								}
								// read available bytes
								try
								{
									// Reads are capped at the buffer size and the rest waits for a
									// later pass. For example, 6000 available gives a read of
									// 4096, leaving 1904.
									if (available > cBufSize)
										available = cBufSize;
									int tmp = clientChannel.Socket.Receive(buf,available,SocketFlags.None);
									// A receive shorter than the count reported by Available is
									// handled like a closed connection.
									if (tmp != available)
									{
										// remove the client from the list and disconnect
										try
										{
											clientChannel.Disconnect();
										}
										catch(Exception ex)
										{
											Monitoring.Log(ex);
										}

										lock(this)
										{
											m_Clients.Remove(clientChannel);
											m_Server.RemoveClient(clientChannel);
										}//lock(this)
										continue;
									}
									try
									{
										// buf is overwritten on the next read, so the channel must
										// use or copy these bytes before returning.
										clientChannel.ProcessIncomingData(buf, 0, tmp);
									}
									catch(Exception ex)
									{
										Monitoring.Log(ex);
									}
								}
								catch(Exception ex)
								{
									Monitoring.Log(ex);
								}
							}
							catch(Exception ex)
							{
								Monitoring.Log(ex);
							}

						}//iterate sockets

					}//socketList.Count>0
				}
				catch(Exception ex)
				{
					Monitoring.Log(ex);
				}

			}
		}

		#region IClientChannelGroup Members

		/// <summary>
		/// Get owning server instance
		/// </summary>
		public IIpServer Server
		{
			get
			{
				return m_Server;
			}
		}

		/// <summary>
		/// Gets number of the clients in this group
		/// </summary>
		public int Count
		{
			get
			{
				lock(this) { return m_Clients.Count; }
			}
		}

		/// <summary>
		/// Adds client channel to the group
		/// </summary>
		/// <param name="client"></param>
		public void Add(IClientChannel client)
		{
			lock(this)
			{
				// The polling thread is started only when none is running, so all clients share
				// one thread.
				if (m_GroupThread == null)
				{
					m_GroupThread = new Tools.Threading.ControlledThread(new Tools.Threading.ControlledThreadStart(ClientGroupThread),
						"Socket client group thread");
					m_GroupThread.Start();
				}
				m_Clients.Add(client);
			}
		}

		/// <summary>
		/// Removes client channel from the group
		/// </summary>
		/// <param name="client"></param>
		public void Remove(IClientChannel client)
		{
			lock(this)
			{
				// Unlike removals made by the polling thread, this does not call
				// m_Server.RemoveClient.
				m_Clients.Remove(client);
			}
		}

		/// <summary>
		/// Shutdown group
		/// </summary>
		public void Shutdown()
		{
			// Any exception from stopping, including a null m_GroupThread when no thread runs, is
			// ignored.
			try { m_GroupThread.Stop(5000); } catch {}
			lock(this)
			{
				while(m_Clients.Count > 0)
				{
					IClientChannel client = m_Clients[0] as IClientChannel;
					try
					{
						client.Disconnect();
					}
					catch(Exception ex)
					{
						Monitoring.Log(ex);
					}
					// The head of the list is removed even when Disconnect throws, so the loop
					// always ends.
					m_Clients.RemoveAt(0);
					m_Server.RemoveClient(client);
				}
				m_GroupThread = null;
			}
		}

		#endregion
	}
	#endregion
}
