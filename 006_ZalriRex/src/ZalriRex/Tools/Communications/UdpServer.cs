/*
 * Runs a UDP listener over any number of bound sockets, all served by one background thread that
 * the first successful Listen starts. On each pass, that thread checks one known client for
 * inactivity, waits up to 0.1 s for readable sockets, and reads one datagram from each ready
 * socket. Senders are keyed by their endpoint string. The first datagram from a new endpoint
 * creates an IServerClient, and every datagram goes to that client's Store, raising
 * ClientDataReady. The public methods share m_Socks and m_Clients with the thread, and each
 * collection is guarded by locking on itself.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections;
using System.Collections.Generic;
using ZalriRex.Tools.Threading;
using ZalriRex.Tools.Diagnostics;

namespace ZalriRex.Tools.Communications
{
    public class UdpServer
    {
        /// <summary>
        /// Known senders, keyed by endpoint string. The sorted order gives the timeout sweep in
        /// ServerThread an index it can walk one step per pass.
        /// </summary>
        private SortedList<string, IServerClient> m_Clients = new SortedList<string, IServerClient>();
        /// <summary>
        /// Bound listening sockets. The thread works on a snapshot copy, so Listen and UnListen can
        /// change this list while Select runs.
        /// </summary>
        private ArrayList m_Socks = new ArrayList();
        private ControlledThread m_ServerThread;
        private int m_MaxClients = 0;
        /// <summary>
        /// The sweep drops clients that have been idle longer than this, which is 15 minutes by
        /// default.
        /// </summary>
        private TimeSpan m_ClientTimeout = new TimeSpan(0, 15, 0);
        private IMonitoring m_Monitoring = new NullMonitoring();
        
        public event ClientAcceptedDelegate ClientAccepted;
        public event ClientNotificationDelegate ClientRemoved;
        public event ClientNotificationDelegate ClientDataReady;
        
        public UdpServer()
        {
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

        public TimeSpan ClientTimeout
        {
            get
            {
                return m_ClientTimeout;
            }
            set
            {
                m_ClientTimeout = value;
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
            // Index of the next client the sweep will test. Each pass tests one client, so a full
            // sweep of n clients takes about n passes.
            int cleanup = 0;
            byte[] buffer = new byte[4096];
            while (ownerThread.Wait(0))
            {
                ArrayList list;
                lock (m_Socks)
                {
                    // The snapshot is taken under the lock. Select below rewrites the list it is
                    // given, so that list must not be m_Socks itself.
                    list = (ArrayList)m_Socks.Clone();
                }
                if (list.Count == 0)
                {
                    // With no sockets bound, the thread waits through the owner thread and retries
                    // instead of calling Select, which rejects an empty list.
                    ownerThread.Wait(100);
                    continue;
                }
                try
                {
                    lock (m_Clients)
                    {
                        // When the client at index cleanup has timed out, it is removed and the
                        // index stays put, because the next client shifts into that slot.
                        // Otherwise the index advances, and past the end it wraps to 0. Example
                        // with clients A, B and C where only B is stale: pass 1 keeps A and moves
                        // to 1, pass 2 removes B and stays at 1 (now C), pass 3 keeps C, and pass
                        // 4 wraps to 0.
                        if (cleanup < m_Clients.Count)
                        {
                            IServerClient client = m_Clients.Values[cleanup];
                            if (DateTime.Now.Subtract(client.LastActivity) > m_ClientTimeout)
                            {
                                // ClientRemoved handlers run while m_Clients is still locked.
                                m_Clients.Remove(client.ClientEndPoint.ToString());
                                FireClientRemoved(client);
                            }
                            else
                            {
                                cleanup++;
                            }
                        }
                        else
                        {
                            cleanup = 0;
                        }
                    }
                }
                catch
                {
                }
                try
                {
                    // The timeout is in microseconds. On return, the list holds only sockets with
                    // data to read. If nothing arrives within 0.1 s, the list is empty and the
                    // loop below does nothing.
                    Socket.Select(list, null, null, 100000); // waits for 0.1 seconds
                }
                catch
                {
                }
                foreach (Socket s in list)
                {
                    // ReceiveFrom overwrites this placeholder with the sender's address and port.
                    EndPoint clientEndPoint = new IPEndPoint(IPAddress.Any, 0);
                    try
                    {
                        int count = s.ReceiveFrom(buffer, 0, buffer.Length, SocketFlags.None, ref clientEndPoint);

                        string clientKey = clientEndPoint.ToString();
                        IServerClient client = null;
                        lock (m_Clients)
                        {
                            // For the first datagram from this endpoint, the ClientAccepted
                            // handler may supply the client. If there is no handler, or it throws
                            // or returns null, a BaseServerClient bound to the receiving socket is
                            // used instead.
                            if (!m_Clients.TryGetValue(clientKey, out client))
                            {
                                if (ClientAccepted != null)
                                {
                                    try
                                    {
                                        client = ClientAccepted(s, clientEndPoint as IPEndPoint);
                                    }
                                    catch { }
                                }
                                if (client == null)
                                {
                                    client = new BaseServerClient(s, clientEndPoint as IPEndPoint);
                                }
                                m_Clients.Add(clientKey, client);
                            }
                        }

                        // Refreshed on every datagram, including the first, so the idle timeout
                        // counts from the sender's latest datagram.
                        client.LastActivity = DateTime.Now;

                        // Example: for a 100-byte datagram where Store takes 60 and then 40 bytes,
                        // ClientDataReady is raised twice. If Store takes 60 and then returns 0,
                        // the last 40 bytes are not stored.
                        int totalStored = 0;
                        while (totalStored < count)
                        {
                            // The part of the datagram not yet stored is offered on each pass, and
                            // the loop stops when Store returns 0. ClientDataReady fires once per
                            // successful Store.
                            int stored = client.Store(buffer, totalStored, count - totalStored);
                            if (stored == 0)
                            {
                                break; // data not stored
                            }
                            else
                            {
                                totalStored += stored;
                                try
                                {
                                    FireClientDataReady(client);
                                }
                                catch { }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Exceptions from ClientRemoved handlers are swallowed silently, whereas
        /// FireClientDataReady writes them to Trace.
        /// </summary>
        internal void FireClientRemoved(IServerClient client)
        {
            if (ClientRemoved != null)
            {
                try
                {
                    ClientRemoved(client);
                }
                catch { }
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
                catch(Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Matches on the socket's bound endpoint by address and port. Callers must pass the same
        /// address the socket was bound with, because IPAddress.Any matches only a socket bound to
        /// Any. Listen and UnListen call this while already holding m_Socks, which works because
        /// the lock is re-entrant on the same thread.
        /// </summary>
        private Socket FindSocket(IPEndPoint endPoint)
        {
            lock (m_Socks)
            {
                foreach (System.Net.Sockets.Socket sock in m_Socks)
                {
                    if (object.Equals(sock.LocalEndPoint, endPoint)) return sock;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns false when the endpoint already has a socket, or when creating or binding fails;
        /// failures go to Monitoring.Alert. The socket is set to non-blocking so that ReceiveFrom
        /// in the server thread does not wait on a socket with nothing pending.
        /// </summary>
        public bool Listen(IPEndPoint endPoint)
        {
            lock (m_Socks)
            {
                Socket sock = FindSocket(endPoint);
                if (sock == null)
                {
                    try
                    {
                        sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                        sock.Bind(endPoint);
                        sock.Blocking = false;
                        // The server thread is created only once per UdpServer; later Listen calls
                        // just add sockets to m_Socks.
                        if (m_ServerThread == null)
                        {
                            m_ServerThread = new ControlledThread(ServerThread, "TcpServer main thread");
                            m_ServerThread.Start();
                        }
                        m_Socks.Add(sock);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        m_Monitoring.Alert(ex.Message);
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

        /// <summary>
        /// Closes and forgets the socket bound to exactly this endpoint, and returns false when no
        /// socket matches. The server thread may still hold that socket in its snapshot for one
        /// pass; receive errors there end in its catch.
        /// </summary>
        public bool UnListen(IPEndPoint endPoint)
        {
            lock (m_Socks)
            {
                Socket sock = FindSocket(endPoint);
                if (sock != null)
                {
                    m_Socks.Remove(sock);
                    try { sock.Close(); }
                    catch { }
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

        /// <summary>
        /// Closes every listening socket and always returns true. Known clients stay registered
        /// until Shutdown or the timeout sweep removes them.
        /// </summary>
        public bool UnListen()
        {
            lock (m_Socks)
            {
                while (m_Socks.Count > 0)
                {
                    Socket sock = (Socket)m_Socks[0];
                    m_Socks.RemoveAt(0);
                    if (sock != null)
                    {
                        try { sock.Close(); }
                        catch { }
                    }
                }
            }
            return true;
        }

        public bool IsListening(IPEndPoint endPoint)
        {
            return FindSocket(endPoint) != null;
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
                return m_Socks.Count > 0;
            }
        }

        /// <summary>
        /// Closes all sockets, then raises ClientRemoved for every known client while m_Clients is
        /// locked, and empties the table.
        /// </summary>
        public void Shutdown()
        {
            UnListen();
            lock (m_Clients)
            {
                foreach (IServerClient client in m_Clients.Values)
                {
                    FireClientRemoved(client);
                }
                m_Clients.Clear();
            }
        }

    }
}
