/*
 * Receives UDP datagrams asynchronously on bound IPv4 sockets and routes each one to a client
 * channel kept per remote endpoint. InternalListen binds the socket, takes a buffer from the
 * shared pool and starts the first ReceiveFromAsync, whose completion runs ReceiveAsyncCompleted.
 * That handler loops while receives finish synchronously, and creates and registers a channel the
 * first time an endpoint is seen. Datagrams of four bytes or less are echoed back; larger ones may
 * be appended to an hourly dump file, then processed inline or queued with their buffer, in which
 * case a fresh pooled buffer is swapped in. After each completion a small slice of the client
 * table is checked for idle timeouts.
 */
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Configuration;
using ZalriRex.Tools.Diagnostics;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ZalriRex.ApplicationServer.Diagnostics;
using PerformanceCounter = ZalriRex.Tools.Diagnostics.PerformanceCounter;

namespace ZalriRex.ApplicationServer
{
    #region Server used for UDP ports
    /// <summary>
    /// The buffer pool, counters and trace source are static, so every UDP server instance shares
    /// them; only the idle-check clock and cursor belong to one instance.
    /// </summary>
    internal class UdpAsyncServer : UdpServer, IAsyncIpServer
    {
        #region Performance counters
        /// <summary>
        /// Buffer pool counters, handed to the pool in the static constructor only when performance
        /// counters are enabled.
        /// </summary>
        private static PerformanceCounter AsyncBufferAllocatedCounter;
        private static PerformanceCounter AsyncBufferFreeCounter;
        private static PerformanceCounter AsyncBufferPushCounter;
        private static PerformanceCounter AsyncBufferPopCounter;

        private static PerformanceCounter AcceptQueueLengthCounter;
        private static PerformanceCounter AcceptCounter;
        #endregion

        // Buffers for incoming data
        private static Pool<SocketAsyncEventArgs> m_AsyncEventArgs = new Pool<SocketAsyncEventArgs>();

        static TraceSource m_TraceSource;

        // Time of the last idle clients check, in milliseconds
        private long m_LastClientCheckTime;
        /// <summary>
        /// Index into the client table where the next idle check resumes; it wraps to zero once it
        /// reaches the table count.
        /// </summary>
        private int LastClientCheck;

        /// <summary>
        /// The setter writes a static field, so setting it on one instance changes it for all.
        /// </summary>
        public TraceSource TraceSource { get { return m_TraceSource; } set { m_TraceSource = value; } }

        public Pool<AsyncBuffer> AsyncBuffersPool { get { return m_AsyncBuffersPool; } }

        /// <summary>
        /// Static constructor
        /// Binds performance counters of the buffers pool
        /// </summary>
        static UdpAsyncServer()
        {
            // Create counters only if they are enabled
            if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?) ?? false)
                try
                {
                    // Bind _update_ counters
                    PerformanceCounters.AsyncChannelCounters.Bind(typeof(UdpAsyncServer));

                    // Because the pool is static, these counters reflect buffer use across every
                    // UDP server.
                    m_AsyncBuffersPool.AllocatedItemsCounter = AsyncBufferAllocatedCounter;
                    m_AsyncBuffersPool.FreeItemsCounter = AsyncBufferFreeCounter;
                    m_AsyncBuffersPool.PushCounter = AsyncBufferPushCounter;
                    m_AsyncBuffersPool.PopCounter = AsyncBufferPopCounter;

                    return;
                }
                catch (Exception e)
                {
                    // Counter setup failures are only traced, and the pool then runs without
                    // counters; the inner exception is reported when present.
                    Trace.WriteLine((e.InnerException ?? e).ToString());
                }
        }

        public UdpAsyncServer()
            : base()
        { }

        #region Asynchronous IO
        /// <summary>
        /// Called when receive async callback returns
        /// </summary>
        static void ReceiveAsyncCompleted(object sender, SocketAsyncEventArgs e)
        {
            // The sender is the socket that issued the receive, and UserToken is the buffer whose
            // Data currently backs e.
            Socket socket = (Socket)sender;
            AsyncBuffer ab = (AsyncBuffer)e.UserToken;

            // The owner was set by Fill in InternalListen or when a buffer was swapped in below.
            UdpAsyncServer server = (UdpAsyncServer)ab.Owner;
            // A receive that completes synchronously raises no Completed event, so the loop
            // handles it here instead of recursing.
            while (true)
            {
                // Records the datagram size so later code reads only ab.Data[0..Count).
                ab.Count = e.BytesTransferred;

                try
                {
                    // Skip empty datagrams and failed receives, but keep receiving
                    if (e.BytesTransferred == 0 || e.SocketError != SocketError.Success)
                    {
                        // False means the new receive already finished, so the loop handles it;
                        // true means Completed will fire later, so this call ends.
                        if (!socket.ReceiveFromAsync(e))
                            continue;
                        else
                            break;
                    }

                    EndPoint endPoint = e.RemoteEndPoint;
                    IpService state = null;
                    IClientChannel client;
                    lock (server.m_Clients)
                        client = server.m_Clients[endPoint.ToString()] as IClientChannel;
                    if (client == null)
                    {
                        // Get associated sercice in order to get client type
                        lock (server.m_Services)
                        {
                            // Finds the service that owns this socket, matching either its
                            // listening or its outgoing socket.
                            foreach (IpService s in server.m_Services)
                                if (s.Sock == socket || s.OutSock == socket)
                                {
                                    state = s;
                                    break;
                                }
                            if (state == null || state.ClientType == null)
                                IpServer.Monitoring.Log(CRAppServer.GetString("NoClientChannelType"));
                            else
                            {
                                // Looked up again because another completion may have registered
                                // the endpoint between the first lookup and taking the services
                                // lock; that lock serialises channel creation.
                                lock (server.m_Clients)
                                    client = server.m_Clients[endPoint.ToString()] as IClientChannel;
                                if (client == null)
                                {
                                    // Create client
                                    client = (IClientChannel)Activator.CreateInstance(state.ClientType, server, null, socket, state.OutSock, state.Sock.LocalEndPoint, endPoint, state.Settings, state);

                                    // Register client
                                    lock (server.m_Clients)
                                        server.m_Clients.Add(endPoint.ToString(), client);
                                }
                            }
                        }
                    }
                    else
                        state = (IpService)client.ServerState;

                    try
                    {
                        // Keepalives are sent back
                        if(e.BytesTransferred <= 4)
                        {
                            if (CRAppServer.AppSettings.TraceUdpKeepAlives)
                                IpServer.Monitoring.Log("UDP short packet (NAT keepalive)", MonitoringLevel.Detailed);

                            // The short datagram goes back unchanged; for example, a 1-byte NAT
                            // keepalive returns straight to its sender.
                            client.Send(ab.Data, 0, ab.Count);
                        }
                        else
                        {
                            if(server.m_UdpDumpDirectory != null)
                            {
                                try
                                {
                                    // Save data in dump file, including remote endpoint information
                                    string fileName = Path.Combine(server.m_UdpDumpDirectory, DateTime.Now.ToString("yyyyMMdd-HH"));
                                    // The name changes once an hour, for example from "-14" to
                                    // "-15", which closes the old stream and opens the new one for
                                    // appending; FileShare.ReadWrite lets others read it
                                    // meanwhile.
                                    if(!fileName.Equals(m_UpdDumpFileName))
                                    {
                                        // Switch to new file
                                        if (m_UdpDumpStream != null)
                                        {
                                            m_UdpDumpStream.Close();
                                            m_UdpDumpStream = null;
                                        }
                                        m_UpdDumpFileName = fileName;
                                        m_UdpDumpStream = File.Open(m_UpdDumpFileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                                    }
                                    if (m_UdpDumpStream != null)
                                    {
                                        // Each record has a 13-byte header before the payload: a
                                        // marker byte, 4 IPv4 address bytes, then port and count
                                        // as 4-byte host-order integers. A 100-byte datagram
                                        // therefore writes 113 bytes.
                                        IPEndPoint ipEndPoint = (IPEndPoint)endPoint;
                                        // Local socket n
                                        m_UdpDumpStream.WriteByte((byte)1);
                                        // IP
                                        m_UdpDumpStream.Write(ipEndPoint.Address.GetAddressBytes(), 0, 4);
                                        // Port
                                        m_UdpDumpStream.Write(BitConverter.GetBytes(ipEndPoint.Port), 0, 4);
                                        // Count
                                        m_UdpDumpStream.Write(BitConverter.GetBytes(ab.Count), 0, 4);
                                        // Data
                                        m_UdpDumpStream.Write(ab.Data, 0, ab.Count);
                                    }
                                }
                                catch{}
                            }

                            // When queued, the buffer is tagged with its client and handed to the
                            // queue, and clearing ab triggers the swap below. When processing is
                            // inline, the same buffer is reused for the next receive once
                            // ProcessIncomingData returns.
                            if (state.Settings.ReceiveQueued)
                            {
                                ab.Fill(client, null);
                                server.m_ProcessBufferQueue.Enqueue(ab);

                                // Buffer has been empty. Get new one
                                ab = null;
                            }
                            else
                                // Dispatch data in the same thread
                                client.ProcessIncomingData(ab.Data, 0, ab.Count);
                        }
                    }
                    catch (Exception e1)
                    {
                        // Processing errors are logged, and receiving still continues on this
                        // socket.
                        IpServer.Monitoring.Log(e1);
                    }

                    // if previous data packet has been queued - get new buffer
                    if (ab == null)
                    {
                        // Without a fresh buffer, the next receive would overwrite data that is
                        // still waiting in the queue.
                        ab = m_AsyncBuffersPool.Pop();
                        ab.Fill(server, null);
                        e.UserToken = ab;
                        e.SetBuffer(ab.Data, 0, AsyncBuffer.DataSize);
                    }

                    if (!socket.ReceiveFromAsync(e))
                        continue;
                    else
                        break;
                }
                catch (ObjectDisposedException)
                { break; }
                catch (Exception e1)
                {
                    // After an unexpected error, the datagram is dropped and a new receive is
                    // started. A synchronous completion loops again, while an exception from the
                    // restart ends receiving on this socket.
                    IpServer.Monitoring.Log(e1);

                    // Drop the packet and wait for the next one
                    try
                    {
                        if (socket.ReceiveFromAsync(e))
                            break;
                    }
                    catch (Exception)
                    { break; }
                }
            }

            // Check client validity. Note: we will never close client connection here
            // since receive async can return either due to data arrived or clientw as
            // disconnected, or other socket error has occured

            DateTime cdt = DateTime.Now;
            // Ticks / 10000 gives milliseconds, so each server runs the idle check at most once
            // per millisecond.
            long t = cdt.Ticks / 10000;

            // Check idle timeouts for some clients
            if (t > server.m_LastClientCheckTime)
            {
                server.m_LastClientCheckTime = t;

                lock (server.m_Clients)
                {
                    // At most count / 100 + 1 entries are examined: 250 clients gives 3, and 50
                    // gives 1.
                    int count = server.m_Clients.Count;

                    // Run no more that 1% of total clients
                    for (int i = 0, l = count / 100 + 1; i < l; i++)
                    {
                        // Reaching the end resets the cursor so the next check starts again from
                        // the first client.
                        if (server.LastClientCheck >= count)
                        {
                            server.LastClientCheck = 0;
                            break;
                        }

                        // Entries are read by position, so the cursor walks the table across many
                        // completions.
                        IClientChannel channel = server.m_Clients.GetByIndex(server.LastClientCheck) as IClientChannel;
                        IpService state = channel.ServerState as IpService;

                        // Timeout is compared as seconds of inactivity measured against UTC.
                        if ((DateTime.UtcNow - channel.LastActivity).TotalSeconds > state.Timeout)
                        {
                            // Timeout exhausted, disconnect
                            try { channel.Disconnect(); } catch (Exception ce) { IpServer.Monitoring.Log(ce); }

                            // Erase disconnected client
                            server.m_Clients.RemoveAt(server.LastClientCheck);

                            // Return no more than 1 client in every event
                            break;
                        }
                        // The cursor advances only when nothing is removed, because a removal
                        // shifts the next entry into the same index.
                        server.LastClientCheck++;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Creates a UDP socket bound to the endpoint and starts receiving on it
        /// </summary>
        /// <param name="endPoint">Local endpoint to listen on</param>
        /// <param name="settings">Channel settings, may be null</param>
        /// <returns>Listening socket or null on failure</returns>
        protected override Socket InternalListen(IPEndPoint endPoint, ChannelSettings settings)
        {
            try
            {
                // The socket is IPv4 only; endpoints of another family fail in Bind and return
                // null.
                Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                socket.Bind(endPoint);
                // Non-blocking mode together with ReceiveFromAsync keeps the receive path from
                // ever blocking a thread.
                socket.Blocking = false;
                if (settings != null)
                {
                    // Zero or negative sizes leave the OS defaults in place.
                    if (settings.ReceiveBuffer > 0)
                        socket.ReceiveBufferSize = settings.ReceiveBuffer;
                    if (settings.SendBuffer > 0)
                        socket.SendBufferSize = settings.SendBuffer;
                }
                SocketAsyncEventArgs args = new SocketAsyncEventArgs();
                AsyncBuffer buffer = m_AsyncBuffersPool.Pop();

                buffer.Fill(this, null);
                args.SetBuffer(buffer.Data, 0, AsyncBuffer.DataSize);
                args.UserToken = buffer;
                // ReceiveFromAsync needs a RemoteEndPoint of the right family; this any-address
                // value is replaced with the sender on completion.
                args.RemoteEndPoint = new IPEndPoint(0, 0);

                args.Completed += new EventHandler<SocketAsyncEventArgs>(ReceiveAsyncCompleted);
                // A synchronous completion does not raise Completed, so the handler is called
                // directly to process it and keep receiving.
                if (!socket.ReceiveFromAsync(args))
                    ReceiveAsyncCompleted(socket, args);
                return socket;
            }
            catch (Exception e)
            {
                IpServer.Monitoring.Log(e);
            }
            // Failures are only logged, and callers receive null instead of a socket.
            return null;
        }
    }
    #endregion
}
