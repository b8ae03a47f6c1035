/*
 * Serves UDP services from one polling thread. InternalListen binds a non-blocking datagram socket
 * per service and starts ServerThread on first use; that thread selects over all service sockets
 * and routes each datagram to a channel keyed by the sender's endpoint string, creating one when
 * absent. Short datagrams are echoed as NAT keepalives; others are optionally dumped, then
 * processed inline or copied and queued for ProcessBuffer. Each pass also times out a slice of
 * idle clients. CreateClient and DuplicateClient register outbound channels in the same table, and
 * AddHashCode and RemoveHashCode maintain a static sorted set of message hash codes.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Data;
using System.Diagnostics;
using System.Reflection;
using System.Collections;
using System.Threading;

using PerformanceCounter = ZalriRex.Tools.Diagnostics.PerformanceCounter;
using PerformanceCounters  = ZalriRex.ApplicationServer.Diagnostics.PerformanceCounters;
using ControlledThread = ZalriRex.Tools.Threading.ControlledThread;
using ControlledThreadStart = ZalriRex.Tools.Threading.ControlledThreadStart;
using QueueProcessingThread = ZalriRex.Tools.Threading.QueueProcessingThread;
using BaseSettings = ZalriRex.ApplicationServer.Configuration.BaseSettings;
using ChannelSettings = ZalriRex.ApplicationServer.Configuration.ChannelSettings;

namespace ZalriRex.ApplicationServer
{
	/// <summary>
	/// Class implementing  services
	/// </summary>
	internal class UdpServer : ZalriRex.ApplicationServer.IpServer
	{
		/// <summary>
		/// Created and started by the first InternalListen call; this one thread serves every
		/// service of the server.
		/// </summary>
		private ControlledThread    m_ServerThread;

		/// <summary>
		/// Runs ProcessBuffer for datagrams whose service has ReceiveQueued set; started in the
		/// constructor.
		/// </summary>
		protected QueueProcessingThread m_ProcessBufferQueue;

		/// <summary>
		/// Channels keyed by remote endpoint string; the timeout sweep walks them in SortedList
		/// index order.
		/// </summary>
		protected SortedList m_Clients = new SortedList();

		/// <summary>
		/// Static and kept sorted with m_Comparer, so it is shared by all UdpServer instances and
		/// BinarySearch gives both lookups and insertion points.
		/// </summary>
		protected static ArrayList    m_MessagesInTransition = new ArrayList();
		protected static ByteArrayComparer m_Comparer        = new ByteArrayComparer();

		protected static PerformanceCounter         DroppedRetransmissionsCounter   = null;
		protected static PerformanceCounter         RetransmitsSizeCounter          = null;
		protected static PerformanceCounter         UdpProcessingCounter			= null;

		protected static Pool<AsyncBuffer>         m_AsyncBuffersPool = new Pool<AsyncBuffer>();

		/// <summary>
		/// Set only when a UdpDump directory exists beside the executing assembly; null disables
		/// dumping.
		/// </summary>
		protected string m_UdpDumpDirectory;
		/// <summary>
		/// Static, so all servers append to the same hourly file; m_UpdDumpFileName holds the path
		/// the open stream belongs to.
		/// </summary>
		protected static FileStream m_UdpDumpStream = null;
		protected static string     m_UpdDumpFileName = string.Empty;

		static UdpServer()
		{
			if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault())
			{
				try
				{
					PerformanceCounters.UdpCounters.Bind(typeof(UdpServer), true);
				}
				catch (Exception e)
				{ 
					Trace.WriteLine((e.InnerException ?? e).ToString());
				}
			}
		}


		/// <summary>
		/// Construct a Udp server
		/// </summary>
		public UdpServer()
		{
			// Dumping is switched on by the directory existing when the server is constructed; the
			// check is not repeated later.
			string dumpDirectory = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "UdpDump");
			if (System.IO.Directory.Exists(dumpDirectory)) this.m_UdpDumpDirectory = dumpDirectory;

			this.m_ProcessBufferQueue = new QueueProcessingThread(new WaitCallback(this.ProcessBuffer), "Udp server queue processing thread", ThreadPriority.Normal);
			if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault())
			{
				// The queue reports its length through UdpProcessingCounter, which is null unless
				// binding succeeded.
				this.m_ProcessBufferQueue.QueueCounter = UdpProcessingCounter;
			}
			this.m_ProcessBufferQueue.Start();
		}


		/// <summary>
		/// Process Udp clients packages
		/// </summary>
		private void ServerThread(ControlledThread ownerThread)
		{
			try
			{
				// One 4096-byte buffer is reused for every datagram on this thread, which is why
				// queued data is copied before the next receive overwrites it.
				byte[] buffer = new byte[4096];
				int prevProcCount = 0;

				ArrayList  listOfReady = new ArrayList();

				// Loops as long as Wait(0) returns true; the socket list is rebuilt each pass so
				// services added or unlistened are picked up.
				while(ownerThread.Wait(0) == true)
				{
					listOfReady.Clear();
					Monitor.Enter(m_Services); try
					{
						foreach(IpService service in m_Services)
						{
							if (service.Sock != null) 
							{
								listOfReady.Add(service.Sock);
								if (service.OutSock != null) listOfReady.Add(service.OutSock);
							}
						}
					}
					finally
					{
						Monitor.Exit(m_Services);
					}

					if (listOfReady.Count == 0)
					{
						// With no service sockets, wait before looking again instead of spinning.
						ownerThread.Wait(100);
					}
					else
					{
						DateTime now = DateTime.UtcNow;
						Monitor.Enter(m_Clients); try
						{
							int count    = m_Clients.Count;
							// Checks at most count/100 + 1 clients per pass, resuming at
							// prevProcCount: with 250 clients that is 3 per pass, so a full sweep
							// takes about 84 passes.
							int timeout = count/100 + 1;
							for(int i = 0; i < timeout; i++)
							{
								// Reaching the end wraps the sweep to index 0 on the next pass.
								if (prevProcCount >= count) { prevProcCount = 0; break; }
								IClientChannel client = (IClientChannel)m_Clients.GetByIndex(prevProcCount);
								IpService      service = (IpService)client.ServerState;
								// The idle limit is the client's service Timeout, in seconds.
								if ((now - client.LastActivity).TotalSeconds > service.Timeout)
								{
									try { client.Disconnect(); }
									catch(Exception e) { Monitoring.Log(e); }
									finally
									{
										// Removed even if Disconnect throws. The index is not
										// advanced because RemoveAt shifts the next client into
										// this slot, and the break limits each pass to one
										// removal.
										m_Clients.RemoveAt(prevProcCount);
									}
									break;
								}
								prevProcCount++;
							}
						}
						finally
						{
							Monitor.Exit(m_Clients);
						}
				
						try
						{
							// Socket.Select takes microseconds, so this waits up to 10 ms and
							// leaves only readable sockets in listOfReady.
							Socket.Select(listOfReady, null, null, 10 * 1000 /*milicecconds, microseconds */);
						}
						catch { }

						foreach (Socket sock in listOfReady)
						{
							try
							{
								// A socket with nothing available that is no longer readable is
								// taken as closed and is unlistened. The lock on this serializes
								// those calls.
								if (sock.Available == 0 && !sock.Poll(0, SelectMode.SelectRead)) 
								{
									try
									{
										lock(this)
										{
											try
											{
												UnListen((IPEndPoint)sock.LocalEndPoint);
												Monitoring.Log(String.Format("Host udp socket at {0} terminated on select", sock.LocalEndPoint.ToString()));
											}
											catch(Exception e)
											{
												Monitoring.Log(e);
											}
										}
									}
									catch(Exception e)
									{
										Monitoring.Log(e);
									}
									continue;
								}

								EndPoint remoteEndPoint = null;
								try
								{
									// Placeholder endpoint; ReceiveFrom replaces it with the
									// sender's address and port.
									remoteEndPoint = new IPEndPoint(IPAddress.Any, 0);
									int count = sock.ReceiveFrom(buffer, buffer.Length, SocketFlags.None, ref remoteEndPoint);
					
									if(count > 0)
									{
										IpService service = null;

										// Keying by the sender's endpoint string sends every
										// datagram from the same address and port to the same
										// channel.
										IClientChannel client = (IClientChannel)m_Clients[remoteEndPoint.ToString()];

										if(client == null)
										{
											Monitor.Enter(m_Services); try
											{
												// A datagram on either the service's socket or its
												// OutSock belongs to that service.
												foreach (IpService s in m_Services) {  if (s.Sock == sock || s.OutSock == sock) { service = s; break; }}
												if (service == null || service.ClientType == null)
												{
													Monitoring.Log(CRAppServer.GetString("NoClientChannelType"));
												}
												else
												{
													// The new channel receives on the socket that got
													// the datagram and sends through the service's
													// OutSock; its type needs a constructor taking these
													// eight arguments in this order.
													client = (IClientChannel)Activator.CreateInstance(service.ClientType, new object[] {this, null, sock, service.OutSock, service.Sock.LocalEndPoint, remoteEndPoint, service.Settings, service});
													m_Clients.Add(remoteEndPoint.ToString(), client);
												}
											}
											finally
											{
												Monitor.Exit(m_Services);
											}
										}
										else
										{
											service = (IpService)client.ServerState;
										}



										// Datagrams no longer than m_UdpMaxLoopbackSize are
										// treated as NAT keepalives and sent straight back through
										// the channel; they are neither dumped nor processed.
										try
										{
											// check for NAT keepalives
											if (count <= m_UdpMaxLoopbackSize) // check if it is NAT keeplive frame  
											{
												if (CRAppServer.AppSettings.TraceUdpKeepAlives) Monitoring.Log("UDP short packet (NAT keepalive)", Diagnostics.MonitoringLevel.DebugVerbose);         
												client.Send(buffer, 0, count);
											}
											else
											{
												// dump UDP packets to UdpDump directory
												if (this.m_UdpDumpDirectory != null)
												{
													try 
													{
														// One file per local hour, named by the yyyyMMdd-HH
														// pattern with no extension; a change of hour closes
														// the old stream and opens the new file for
														// appending, and any dump failure is swallowed.
														string hourDump = System.IO.Path.Combine(this.m_UdpDumpDirectory, System.DateTime.Now.ToString("yyyyMMdd-HH"));
														if (!hourDump.Equals(UdpServer.m_UpdDumpFileName))
														{
															if (UdpServer.m_UdpDumpStream != null) 
															{
																UdpServer.m_UdpDumpStream.Close();
																UdpServer.m_UdpDumpStream = null;
															}
															UdpServer.m_UpdDumpFileName = hourDump;
															UdpServer.m_UdpDumpStream = System.IO.File.Open(UdpServer.m_UpdDumpFileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
														}

														if (UdpServer.m_UdpDumpStream != null)
														{
															System.Net.IPEndPoint endPoint = (System.Net.IPEndPoint)remoteEndPoint;

															// Each record is one direction byte (1 for
															// incoming), the 4 IPv4 address bytes, then port and
															// payload length as 4-byte BitConverter integers in
															// machine byte order, then the payload.
															UdpServer.m_UdpDumpStream.WriteByte((byte)1); //incoming traffic
															UdpServer.m_UdpDumpStream.Write(endPoint.Address.GetAddressBytes(), 0, 4); //4 bytes
															UdpServer.m_UdpDumpStream.Write(System.BitConverter.GetBytes(endPoint.Port), 0, 4);
															UdpServer.m_UdpDumpStream.Write(System.BitConverter.GetBytes(count), 0, 4);
															UdpServer.m_UdpDumpStream.Write(buffer, 0, count);
														}
													}
													catch
													{}
												}

												//process message
												if (service.Settings.ReceiveQueued)
												{
													// Datagrams that fit in AsyncBuffer.DataSize are
													// copied into a pooled buffer; larger ones go into
													// an exact-size array queued as {client, data,
													// count}, which ProcessBuffer tells apart by type.
													if (count <= AsyncBuffer.DataSize)
													{
														AsyncBuffer buff = m_AsyncBuffersPool.Pop();
														buff.Fill(client, buffer, 0, count);
														m_ProcessBufferQueue.Enqueue(buff);
													}
													else
													{
														byte[] buff = new byte[count];
														Buffer.BlockCopy(buffer, 0, buff, 0, count);
														m_ProcessBufferQueue.Enqueue(new object[]{client, buff, count}); // queued
													}
												}
												else
												{
													// Without queueing, the channel runs on this thread,
													// so a slow handler delays reads on every service
													// socket.
													client.ProcessIncomingData(buffer, 0, count);
												}
											}
										}
										catch(Exception e)
										{
											Monitoring.Log(e);
										}
									}
								}
								catch(Exception e) 
								{
									// ConnectionReset is logged as a short error rather than the
									// full exception; the loop goes on to the next socket.
									if (e is SocketException && ((SocketException)e).SocketErrorCode == SocketError.ConnectionReset)
									{
										Monitoring.Log("No one is listening on the requested udp port ", "UdpServer", Diagnostics.MonitoringLevel.Error);
									}
									else
									{
										Monitoring.Log(e);
									}
								}
							}
							catch(Exception e)
							{
								Monitoring.Log(e);
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				Monitoring.Log(e);
			}
		}

		public override bool AddHashCode(byte[] code)
		{
			lock(m_MessagesInTransition)
			{
				// BinarySearch returns the index when found, or the bitwise complement of the
				// insertion point when not.
				int i = m_MessagesInTransition.BinarySearch(code, m_Comparer);
				if (i >= 0)
				{
					if ((System.AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault())
					{
						try
						{
							if(DroppedRetransmissionsCounter != null) DroppedRetransmissionsCounter.Increment();
						}
						catch { }
					}
					// A code already present is counted as a dropped retransmission and not added
					// again.
					return false;
				}
				
				if ((System.AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault())
				{
					try
					{
						if (RetransmitsSizeCounter != null) RetransmitsSizeCounter.Increment();
					}
					catch { }
				}
				
				// ~i turns the negative result back into the insertion index: a result of -3
				// inserts at 2, keeping the list sorted.
				m_MessagesInTransition.Insert(~i, code);
			}
			return true;
		}

		public override bool RemoveHashCode(byte[] code)
		{
			lock(m_MessagesInTransition)
			{
				int i = m_MessagesInTransition.BinarySearch(code, m_Comparer);
				// An absent code returns false with no counter change.
				if (i < 0) return false;
				
				if ((System.AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault() && RetransmitsSizeCounter != null)
				{
					RetransmitsSizeCounter.Decrement();
				}
				
				m_MessagesInTransition.RemoveAt(i);
			}
			return true;
		}

		/// <summary>
		/// Create a Client channel from a local and remote endpoint
		/// </summary>
		public override IClientChannel CreateClient(EndPoint clientEndPoint, string serverKey)
		{
			IClientChannel client  = null;

			// Locks m_Services then m_Clients, the same order DuplicateClient uses.
			Monitor.Enter(m_Services); Monitor.Enter(m_Clients); try
			{ 
				client = (IClientChannel)m_Clients[clientEndPoint.ToString()];
				// A registered channel with no ClientEndPoint counts as disconnected and is
				// replaced.
				if (client != null && client.ClientEndPoint == null)
				{
					m_Clients.Remove(clientEndPoint.ToString()); client = null;
					Monitoring.Log("Existing client channel is disconnected, removing", Diagnostics.MonitoringLevel.DebugVerbose);
				}
				if (client == null)
				{
					//find the service on appropriate service point

					foreach(IpService service in m_Services)
					{
						if (((BaseSettings)service.Settings).Key == serverKey)
						{
							// Outbound channels share the service's own sockets and no new socket
							// is opened, so replies arrive through ServerThread and find this
							// channel by the same endpoint key.
							client = (IClientChannel)Activator.CreateInstance(service.ClientType, new object[] {this, null, service.Sock, service.OutSock,    /*local endpoint*/service.Sock.LocalEndPoint, /*remote endpoint*/clientEndPoint, service.Settings, service});
							m_Clients.Add(clientEndPoint.ToString(), client);
							break;
						}
					}
				}
			}
			finally
			{
				Monitor.Exit(m_Clients);
				Monitor.Exit(m_Services);
			}

			// Null is returned when no service has the given key; this is only logged at debug
			// level.
			if (client == null || client.ClientEndPoint == null)	
			{
				Monitoring.Log("New client channel is created disconnected !!", Diagnostics.MonitoringLevel.DebugVerbose);
			}

			return client;
		}

		/// <summary>
		/// Duplicate a Client channel on a new local socket
		/// </summary>
		public override IClientChannel DuplicateClient(IClientChannel source)
		{
			IClientChannel client  = null;

			Monitor.Enter(m_Services); Monitor.Enter(m_Clients); try
			{ 
				// Any channel registered for the source's endpoint, the source itself included, is
				// removed from the table without being disconnected.
				client = (IClientChannel)m_Clients[source.ClientEndPoint.ToString()];

				if (client != null)
				{
					m_Clients.Remove(source.ClientEndPoint.ToString()); client = null;
					Monitoring.Log("Removing client channel from " + source.ClientEndPoint.ToString() + " for duplication", Diagnostics.MonitoringLevel.DebugVerbose);
				}
				if (client == null)
				{
					// A fresh socket of the source's family, type and protocol, bound to the same
					// local address on an ephemeral port; it is passed as both input and output
					// socket.
					Socket sock = new Socket(source.Socket.AddressFamily, source.Socket.SocketType, source.Socket.ProtocolType);
					sock.Bind(new IPEndPoint(((IPEndPoint)source.Socket.LocalEndPoint).Address, 0));

					// The copy has the source's concrete type, endpoint, settings and service. Its
					// socket is not a service socket, so ServerThread never selects on it.
					client = (IClientChannel)Activator.CreateInstance(source.GetType(), new object[] {this, null, sock, sock,    sock.LocalEndPoint, source.ClientEndPoint, ((IpService)source.ServerState).Settings, source.ServerState});
					m_Clients.Add(client.ClientEndPoint.ToString(), client);
					Monitoring.Log("Duplicated client channel from " + source.ClientEndPoint.ToString() + " added", Diagnostics.MonitoringLevel.DebugVerbose);
				}
			}
			finally
			{
				Monitor.Exit(m_Clients);
				Monitor.Exit(m_Services);
			}

			if (client == null || client.ClientEndPoint == null)	
			{
				Monitoring.Log("New client channel is created disconnected !!", Diagnostics.MonitoringLevel.DebugVerbose);
			}

			return client;
		}

		protected override Socket InternalListen(IPEndPoint endPoint, ChannelSettings settings)
		{
			try 
			{	
				// IPv4 datagram socket; buffer sizes are changed only for positive settings.
				Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
				socket.Bind(endPoint);
				socket.Blocking = false;
				if (settings != null)
				{
					if (settings.ReceiveBuffer > 0)
						socket.ReceiveBufferSize = settings.ReceiveBuffer;
					if (settings.SendBuffer > 0)
						socket.SendBufferSize = settings.SendBuffer;
				}
				// The thread is started once, on the first listen; later services join through
				// m_Services on its next pass.
				if (m_ServerThread == null)
				{
					m_ServerThread = new ControlledThread(new ControlledThreadStart(ServerThread), "Udp services");
					m_ServerThread.Start();
				}

				return socket;
			}
			catch (Exception e) 
			{ 
				Monitoring.Log(e); 
			}
			return null;
		}

		protected override void InternalUnListen(IpService service)
		{
			try
			{ 
				// locking will keep us away from thread spin while waiting for select on given socket
				lock(m_Services)
				{
					// Holding m_Services keeps ServerThread from building its socket list while
					// these sockets close; setting Sock to null drops the service from later
					// passes.
					service.Sock.Close();
					service.Sock = null;
					if (service.OutSock != null) { service.OutSock.Close(); service.OutSock = null; }
				}
			}
			catch { }
		}

		public override void Shutdown()
		{
			if (m_ServerThread != null)
			{
				// Stops the polling thread, passing 2500 to Stop, before base shutdown; the queue
				// thread is not stopped here.
				m_ServerThread.Stop(2500);
			}

			base.Shutdown();
		}


		/// <summary>
		/// Process buffers queued for processing by the runtime
		/// </summary>
		/// <param name="obj"></param>
		void ProcessBuffer(object obj)
		{
			// Runs on the queue thread. A pooled buffer goes back to the pool after processing,
			// even when the channel throws.
			AsyncBuffer buffer = obj as AsyncBuffer;
			if (buffer != null) 
			{
				try 
				{
					((IClientChannel)buffer.Owner).ProcessIncomingData(buffer.Data, 0, buffer.Count);
				}
				catch { }
				m_AsyncBuffersPool.Push(buffer);
			}
			else
			{
				// Oversized datagrams arrive as {client, data, count}; exceptions from this path
				// are not caught here.
				object[] objs = (object[])obj;
				IClientChannel client = (IClientChannel)objs[0];
				byte[] data = (byte[])objs[1];
				int size = (int)objs[2];
				client.ProcessIncomingData(data, 0, size);
			}
		}
	}
}
