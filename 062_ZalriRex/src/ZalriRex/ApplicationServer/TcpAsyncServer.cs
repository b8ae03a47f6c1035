/*
 * Runs one TCP listener per service with SocketAsyncEventArgs. InternalListen posts an accept;
 * ProcessAccept re-posts the next accept and then builds a channel of the service's ClientType for
 * the new socket. CreateClient does the outbound equivalent, reusing a live channel already
 * registered for the endpoint. Both paths register the channel in m_Clients and start a receive
 * using a pooled event-args object and a pooled AsyncBuffer owned by the channel.
 * ReceiveAsyncCompleted feeds each chunk to the channel until the peer closes or an error occurs,
 * then returns both objects to their pools and disconnects the channel.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Data;
using System.Diagnostics;
using System.Threading;
using BaseSettings = ZalriRex.ApplicationServer.Configuration.BaseSettings;
using ChannelSettings = ZalriRex.ApplicationServer.Configuration.ChannelSettings;
using PerformanceCounter = ZalriRex.Tools.Diagnostics.PerformanceCounter;
using PerformanceCounters = ZalriRex.ApplicationServer.Diagnostics.PerformanceCounters;

namespace ZalriRex.ApplicationServer
{
	/// <summary>
	/// Class implementing Tcp access and service
	/// </summary>
	internal class TcpAsyncServer : TcpServer, IAsyncIpServer
	{
		/// <summary>
		/// These stay null unless the PerfCountersEnabled app-domain flag is set and binding
		/// succeeds; the accept counters are checked for null before every use.
		/// </summary>
		static protected PerformanceCounter AsyncBufferAllocatedCounter = null;
		static protected PerformanceCounter AsyncBufferFreeCounter	   = null;
		static protected PerformanceCounter AsyncBufferPushCounter	   = null;
		static protected PerformanceCounter AsyncBufferPopCounter	   = null;
		static protected PerformanceCounter AcceptQueueLengthCounter   = null;
		static protected PerformanceCounter AcceptCounter			   = null;

		/// <summary>
		/// Static, so every TcpAsyncServer instance shares the same receive buffers and event-args
		/// objects. An event-args object whose UserToken is still null has never been used, which
		/// is how the receive setup knows to attach the Completed handler only once.
		/// </summary>
		static protected Pool<AsyncBuffer>  m_AsyncBuffersPool				= new Pool<AsyncBuffer>();
		static protected Pool<SocketAsyncEventArgs> m_AsyncEventArgs = new Pool<SocketAsyncEventArgs>();

		static protected TraceSource m_TraceSource					   = null;

		static TcpAsyncServer()
		{
			// A missing or non-bool PerfCountersEnabled value counts as false, leaving all
			// counters null.
			if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault())
			{
				try
				{
					PerformanceCounters.AsyncChannelCounters.Bind(typeof(TcpAsyncServer));

					//share same performance counters as AsyncChannel monitors queues synchronously
					m_AsyncBuffersPool.AllocatedItemsCounter = AsyncBufferAllocatedCounter;
					m_AsyncBuffersPool.FreeItemsCounter      = AsyncBufferFreeCounter;
					m_AsyncBuffersPool.PushCounter           = AsyncBufferPushCounter;
					m_AsyncBuffersPool.PopCounter            = AsyncBufferPopCounter;
				}
				catch (Exception e)
				{ 
					// A failed bind is only traced, so the type initializer itself does not fail.
					Trace.WriteLine((e.InnerException ?? e).ToString());
				}
			}
		}

		/// <summary>
		/// Construct a Tcp server
		/// </summary>
		public TcpAsyncServer()
		{
		}

		/// <summary>
		/// Create a client channel connected to the given endpoint
		/// </summary>
		public override IClientChannel CreateClient(EndPoint clientEndPoint, string serverKey)
		{
			string key				= clientEndPoint.ToString();
			IClientChannel client	= null;
			IpService service = null;
			
			bool isNew		  = false;

			// Up to 3000 passes with a 10 ms sleep between them, so a caller can wait about 30
			// seconds while another thread holds the endpoint's placeholder.
			int  retries	  = 3000;
			while (client == null && retries-- > 0) 
			{ 
				Monitor.Enter(m_Clients); try
				{
					if (!m_Clients.TryGetValue(key, out client))
					{ 
						// Reserves the key with a null placeholder so concurrent callers for the
						// same endpoint wait in the loop instead of opening a second socket; break
						// also skips the sleep.
						m_Clients.Add(key, null); isNew = true; break; 
					}
					// A null value is another caller's placeholder: fall through, sleep and look
					// again.
					if (client != null) 
					{
						// A registered channel is reused only if its socket is connected and all
						// endpoints are known; otherwise it is dropped and the next pass reserves
						// the key.
						if (((Socket)client.Socket) == null  || 
							 ((Socket)client.Socket).LocalEndPoint == null ||
							 ((Socket)client.Socket).RemoteEndPoint == null ||
							((Socket)client.Socket).Connected == false ||
							client.ClientEndPoint == null      || 
							client.ServerEndPoint == null)
						{
							m_Clients.Remove(key);  client = null;
						}
						else break;
					}
				}
				finally
				{
					Monitor.Exit(m_Clients);
				}

				Thread.Sleep(10);
			}

			// Only the caller that placed the placeholder opens a connection; others return the
			// channel they found, or null if the retries ran out.
			if (isNew)
			{
				Monitor.Enter(m_Services); try
				{
					foreach (IpService s in m_Services) if (((BaseSettings)s.Settings).Key == serverKey) { service = s; break; }
				}
				finally
				{
					Monitor.Exit(m_Services);
				}

				if (service == null)
				{
					Monitoring.Log(CRAppServer.GetString("NoClientChannelType"));
				}
				else
				{
					try 
					{
						Socket clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
						clientSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
						// Binds to the listening service's local address with port 0, so the
						// outgoing connection leaves from that address on an ephemeral port.
						clientSocket.Bind(new IPEndPoint(((IPEndPoint)service.Sock.LocalEndPoint).Address ,0));
						try
						{ clientSocket.Connect(clientEndPoint); }
						catch (Exception e)
						{
							Monitoring.Log(e);
							clientSocket = null; //ignore, spoofing is unlikely
						}

						// On a failed connect the placeholder is removed so a later call can try
						// again; client is still null here.
						if(clientSocket == null || clientSocket.Connected == false) 
						{
							Monitor.Enter(m_Clients); try
							{ m_Clients.Remove(key); }
							finally
							{ Monitor.Exit(m_Clients); }
							return client;
						}

						try
						{
							// The channel type must have a constructor taking these eight
							// arguments, in the same order ProcessAccept uses; the outgoing socket
							// argument is null.
							client = (IClientChannel)Activator.CreateInstance(service.ClientType, new object[] {this, null, clientSocket, null, clientSocket.LocalEndPoint, clientSocket.RemoteEndPoint, service.Settings, service});
							ReplaceClient(key, client);

							// Each connection takes one pooled event-args object and one pooled
							// buffer, returned by ReceiveAsyncCompleted when it ends; Fill makes
							// the channel the buffer's owner so the handler can find it through
							// UserToken.
							SocketAsyncEventArgs clientEventArgs = m_AsyncEventArgs.Pop();
							AsyncBuffer receiveBuffer = m_AsyncBuffersPool.Pop();
							receiveBuffer.Fill(client);
							if (clientEventArgs.UserToken == null)
							{
								clientEventArgs.Completed += new EventHandler<SocketAsyncEventArgs>(ReceiveAsyncCompleted);
							}
							clientEventArgs.UserToken = receiveBuffer;
							clientEventArgs.SetBuffer(receiveBuffer.Data, 0, AsyncBuffer.DataSize);
							// False means the receive completed synchronously and Completed will
							// not fire, so the handler is called directly.
							if (clientSocket.ReceiveAsync(clientEventArgs) == false)
							{
								ReceiveAsyncCompleted(null, clientEventArgs);
							}
						}
						catch (Exception e)
						{
							Monitoring.Log(e); 
							client = null;
							Monitor.Enter(m_Clients); try{ m_Clients.Remove(key); }
							finally { Monitor.Exit(m_Clients); }
						}
						// Covers a failure after the connect: the socket is closed and the key is
						// dropped again through RemoveClient.
						if (client == null) 
						{ 
							try { clientSocket.Close(); }
							catch { }
							RemoveClient(key); 
						}
					}
					catch(Exception e) { Monitoring.Log(e); }
				}
			}
			return client;
		}

		/// <summary>
		/// ReceiveAsyncCompleted
		/// Process received data on async i/o completed event 
		/// </summary>
		static void ReceiveAsyncCompleted(object sender, SocketAsyncEventArgs e)
		{
			// Static and shared by all connections; the channel is recovered from the buffer owner
			// set by Fill.
			AsyncBuffer receiveBuffer					= (AsyncBuffer)e.UserToken;
			IClientChannel client					    = (IClientChannel)receiveBuffer.Owner;
			int bytesReceived							= e.BytesTransferred;
			// Zero bytes means the peer closed the connection, and any socket error also ends the
			// loop. Synchronous completions are handled by looping; pending ones return and wait
			// for the next Completed call.
			while(bytesReceived > 0 && ((SocketError)e.SocketError) == SocketError.Success)
			{
				//process the data
				try
				{
					client.ProcessIncomingData(e.Buffer, e.Offset, e.BytesTransferred);
					// The channel has cleared its socket, so receiving stops and cleanup below
					// runs.
					if (client.Socket == null) { break;}
					if ( client.Socket.ReceiveAsync(e) == true)
					{
						return;
					}
					bytesReceived = e.BytesTransferred;
				}
				catch(ObjectDisposedException)
				{
					// connection was closed
					bytesReceived = 0;
				}
				catch(Exception exc)
				{
					bytesReceived = 0;
					Monitoring.Log(exc);
				}
			}

			if(m_TraceSource != null) m_TraceSource.TraceEvent(TraceEventType.Information, 103, "Connection closed on async receive with {0} bytes received ({1})", e.BytesTransferred, e.SocketError.ToString());
			else Monitoring.Log($"Connection closed on async receive with {e.BytesTransferred} bytes received ({ e.SocketError.ToString()})"); 

			// Both pooled objects go back before Disconnect; the event args keep their Completed
			// handler for the next connection that pops them.
			m_AsyncBuffersPool.Push(receiveBuffer);	// return buffer to pool
			m_AsyncEventArgs.Push(e);				// return EventArgs to pool
			client.Disconnect();
		}

		/// <summary>
        /// Handle connection from clients
		/// Step 1. ProcessAccept on async i/o completed event 
        /// </summary>
		void ProcessAccept(object sender, SocketAsyncEventArgs e)
		{
			// Completed passes the listening socket as sender, and InternalListen and the
			// recursive call below pass it explicitly.
			Socket listenningSocket		= (Socket)sender;
			try
			{
				Socket clientSocket			= e.AcceptSocket;
				IpService service			= null;
				// A non-null AcceptSocket would be used as the socket for the next accept, so it
				// is cleared before re-posting.
				e.AcceptSocket				= null;      // pass null so NOT to reuse the accept from prev cycle
		    
				// performance counters  ACCEPT
				if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault()) try
				{
					// Queue length goes up here and down in the finally below, so it counts
					// accepts currently being handled.
					if (AcceptQueueLengthCounter != null) try { AcceptQueueLengthCounter.Increment(); } catch { }
					if (AcceptCounter			 != null) try { AcceptCounter.          Increment(); } catch { }
				}
				catch {}
			    
				// No accepted socket means the accept ended without a connection; nothing is
				// re-posted, so this listener's accept loop stops.
				if (clientSocket == null)
				{
					Monitoring.Log("TCP accept terminated");
					return;
				}

				// Accept the next connection request (VOID)
				try
				{
					// The next accept is posted before this connection is set up; a synchronous
					// completion is handled by recursion, which sets up that connection first.
					if (listenningSocket.AcceptAsync(e) == false)
					{
						ProcessAccept(listenningSocket, e);
					}
				}
				catch(ObjectDisposedException) 
				{ 
					return; //server is stopped , and sockets are disposed
				}
				catch(Exception exc) { Monitoring.Log(exc); }

				Monitor.Enter(m_Services); try
				{
					// The service is found by matching its listening socket to the one that
					// accepted.
					foreach (IpService s in m_Services) {  if (s.Sock == listenningSocket) { service = s; break; }}
				}
				finally
				{
					Monitor.Exit(m_Services);
				}

				if (clientSocket != null)
				{
					if (service == null || service.ClientType == null)
					{
						Monitoring.Log(CRAppServer.GetString("NoClientChannelType"));
						clientSocket.Close();
					}
					else
					{
						IClientChannel channel = null;
						try 
						{
							//create new channel
							channel = (IClientChannel)Activator.CreateInstance(service.ClientType, new object[] {this, null, clientSocket, null, clientSocket.LocalEndPoint, clientSocket.RemoteEndPoint, service.Settings, service});
						}			
						catch (Exception exc)
						{
							Monitoring.Log(exc);
						}

						if (channel == null)
						{
							try
							{
								clientSocket.Close();
							}
							catch
							{
							}
							return;
						}

						Monitor.Enter(m_Clients); try
						{
							// An existing entry under the same ClientKey is replaced; the old
							// channel is not disconnected here.
							if (m_Clients.ContainsKey(channel.ClientKey))
							{
								m_Clients.Remove(channel.ClientKey);
							}
							m_Clients.Add(channel.ClientKey, channel);

							// Receive setup runs under the m_Clients lock, so a synchronous
							// completion processes data, and may disconnect the channel, while the
							// lock is held.
							SocketAsyncEventArgs clientEventArgs = m_AsyncEventArgs.Pop();
							AsyncBuffer receiveBuffer = m_AsyncBuffersPool.Pop();
							receiveBuffer.Fill(channel);
							if (clientEventArgs.UserToken == null)
							{
								clientEventArgs.Completed += new EventHandler<SocketAsyncEventArgs>(ReceiveAsyncCompleted);
							}
							clientEventArgs.UserToken = receiveBuffer;
							clientEventArgs.SetBuffer(receiveBuffer.Data, 0, AsyncBuffer.DataSize);
							if (clientSocket.ReceiveAsync(clientEventArgs) == false)
							{
								ReceiveAsyncCompleted(clientSocket, clientEventArgs);
							}

						}
						catch (Exception e2)
						{
							Monitoring.Log(e2); 
						}
						finally
						{
							Monitor.Exit(m_Clients);
						}
					}
				}
			}
			catch(ObjectDisposedException)
			{ 
				return; //server is stopped , and sockets are disposed
			}
			catch(Exception exc) { Monitoring.Log(exc); }
			finally
			{
				// Runs on every exit, including the early returns, to undo the increment made
				// above.
				if (AcceptQueueLengthCounter != null) try { AcceptQueueLengthCounter.Decrement(); } catch { }
			}
		}
		
		/// <summary>
		/// Accept incoming connections on the well known port. Create ClientChannel instance with the Service.ClientType 
		/// </summary>
		protected override Socket InternalListen(IPEndPoint endPoint, ChannelSettings settings)
		{
			try 
			{	
				// IPv4 stream listener with a backlog of 1000; this single SocketAsyncEventArgs is
				// reused for every accept on the listener through ProcessAccept.
				Socket listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				listener.SetSocketOption( SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
				listener.Bind(endPoint);
				listener.Listen(1000 /*backlog*/);
				listener.Blocking = false;
				SocketAsyncEventArgs acceptEA = new SocketAsyncEventArgs();
				acceptEA.UserToken = this;
				acceptEA.Completed += new EventHandler<SocketAsyncEventArgs>(ProcessAccept);
				if (listener.AcceptAsync(acceptEA) == false)
				{
					ProcessAccept(listener, acceptEA);
				}

				return listener;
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
				// Only the listening socket is closed; channels already accepted stay registered
				// in m_Clients.
				service.Sock.Close();
			}
			catch { }
		}

		public override void Shutdown()
		{
			if (m_ServerThread != null)
			{
				// m_ServerThread is inherited; it is stopped, with 2500 passed to Stop, before the
				// base shutdown runs.
				m_ServerThread.Stop(2500);
			}

			base.Shutdown();
		}

		/// <summary>
		/// The trace source is static, so setting it on any instance changes where every server
		/// logs receive-close events; while null, ReceiveAsyncCompleted logs through Monitoring
		/// instead.
		/// </summary>
		public         TraceSource  TraceSource { get { return m_TraceSource; }  set { m_TraceSource = value; } }
		public         Pool<AsyncBuffer> AsyncBuffersPool { get { return m_AsyncBuffersPool; } }
    }
}
