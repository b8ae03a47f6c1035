/*
 * Runs one background thread that receives for every client in the group. Each pass snapshots the
 * sockets, waits up to 100 ms in Socket.Select, reads what each readable socket holds, stores it
 * into the client's buffer and notifies the owning TcpServer through FireClientDataReady. A client
 * is removed and reported through FireClientRemoved if its ClientSocket is null, its socket is no
 * longer connected, or it is readable but reports no bytes. The thread starts on the first Add and
 * stops when Remove empties the list or on Shutdown. Locking the group guards the client list, but
 * Select and reads run outside that lock.
 */
using System;
using System.Net.Sockets;
using System.Collections;

using ZalriRex.Tools.Threading;

namespace ZalriRex.Tools.Communications
{
	internal class TcpServerClientGroup
	{
		private TcpServer m_Server; //Owner Tcp Server
		private ControlledThread m_GroupThread;
		private ArrayList m_Clients = new ArrayList();

		public TcpServerClientGroup(TcpServer server)
		{
			m_Server = server;
		}

		private void ClientGroupThread(ControlledThread ownerThread)
		{
			// readList holds the sockets to poll. readClients is reused, first for broken clients,
			// then for clients whose sockets turned out readable.
			ArrayList readList = new ArrayList();
			ArrayList readClients = new ArrayList();
			byte[] buffer = new byte[4096];

			IServerClient client;
			int bytesAvailable, bytesRead, stored, added;

			// Keeps looping as long as ownerThread.Wait(0) returns true.
			while(ownerThread.Wait(0))
			{
				readList.Clear();
				readClients.Clear();
				lock(this)
				{
					foreach(object cobj in m_Clients)
					{
						client = (IServerClient)cobj;
						// A null socket is how a client whose Write failed shows up here.
						if (client.ClientSocket != null)
						{
							readList.Add(client.ClientSocket);
						}
						else
						{
							readClients.Add(client);
						}
					}
				}

				if (readClients.Count > 0)
				{
					// Remove broken clients
					foreach(object cobj in readClients)
					{
						client = (IServerClient)cobj;
						try
						{
							lock(this)
							{
								m_Clients.Remove(client);
							}
							m_Server.FireClientRemoved(client);
						}
						catch
						{ /* Ignore any exception */ }
					}
					readClients.Clear();
				}

				// With no live sockets the thread waits 10 ms instead of calling Select on an
				// empty list.
				if (readList.Count == 0)
				{
					ownerThread.Wait(10);
					continue;
				}

				try 
				{
					// Select removes every socket that is not readable from readList.
					Socket.Select(readList, null, null, 100000); //100ms should be plenty enough

					if (readList.Count > 0)
					{
						// Don't completely lock the whole array, we don't need to
						lock(this)
						{
							foreach(object cobj in m_Clients)
							{
								client = (IServerClient)cobj;
								if (readList.Contains(client.ClientSocket))
									readClients.Add(client);
							}
						}

						foreach(object cobj in readClients)
						{
							client = (IServerClient)cobj;

							try 
							{
								// A socket that is readable but has zero bytes available is taken
								// as closed by the peer.
								if (!client.ClientSocket.Connected || client.ClientSocket.Available == 0)
								{
									try 
									{
										lock(this)
										{
											m_Clients.Remove(client);
										}
										client.ClientSocket.Close();
										m_Server.FireClientRemoved(client);
									}
									catch
									{ /* Ignore any exception */ }
								}
								else 
								{
									try 
									{
										bytesAvailable = client.ClientSocket.Available;
										// At most 4096 bytes are read per client per pass; the
										// rest stays in the socket for the next pass.
										if (bytesAvailable > buffer.Length)
											bytesAvailable = buffer.Length;
										
										bytesRead = client.ClientSocket.Receive(
											buffer, 
											0, 
											bytesAvailable, 
											SocketFlags.None);
										
										// Receiving fewer bytes than Available reported is treated
										// as a closed socket.
										if (bytesRead != bytesAvailable)
										{
											// Socket was closed.
											try
											{
												lock(this)
												{
													m_Clients.Remove(client);
												}
												client.ClientSocket.Close();
												m_Server.FireClientRemoved(client);
											}
											catch
											{ /* Ignore any exception */ }
										}
										else
										{
											client.LastActivity = DateTime.Now;

											// Got data lets store it
											stored = 0;
											// FireClientDataReady is raised after each Store, so
											// the handler can consume the buffer and make room for
											// the rest. If Store takes nothing, the remaining
											// bytes of this read are not stored.
											while(stored < bytesRead)
											{
												added = client.Store(buffer, stored, bytesRead - stored);
												if (added == 0)
												{
													// Max buffer reached lets send what we have
													break;
												}

												stored += added;
												try
												{
													m_Server.FireClientDataReady(client);
												}
												catch
												{ /* Ignore any exception */ }
											}
										}
									}
									catch
									{ /* Ignore any exception */ }
								}
							}
							catch
							{ /* Ignore any exception */ }
						}
					}
				}
				catch
				{ /* Ignore any exception */ }
			}
		}

		public int Count
		{
			get { return m_Clients.Count; }
		}

		public void Add(IServerClient client)
		{
			lock(this)
			{
				if (m_GroupThread == null)
				{
					// The thread is created on the first Add.
					m_GroupThread = new ControlledThread(new ControlledThreadStart(ClientGroupThread), "TcpServer client group thread");
					m_GroupThread.Start();
				}
				m_Clients.Add(client);
			}
		}

		public void Remove(IServerClient client)
		{
			lock(this)
			{
				m_Clients.Remove(client);
				// Removing the last client stops the thread, waiting up to 5000 ms; the next Add
				// starts a new one.
				if (m_Clients.Count == 0)
				{
                    m_GroupThread.Stop(5000);
					m_GroupThread = null;
				}
			}
			// FireClientRemoved is called outside the lock.
			m_Server.FireClientRemoved(client);
		}

		/// <summary>
		/// Closes every socket, reports each removal and then stops the thread. An exception for
		/// one client does not stop the others from being closed.
		/// </summary>
		public void Shutdown()
		{
			IServerClient client;
			lock(this)
			{
				while (m_Clients.Count > 0)
				{
					client = (IServerClient)m_Clients[0];
					m_Clients.RemoveAt(0);
					try 
					{
						client.ClientSocket.Close();
						m_Server.FireClientRemoved(client);
					}
					catch
					{ /* Ignore any exception */ }
				}
				m_GroupThread.Stop(5000);
				m_GroupThread = null;
			}
		}
	}
}
