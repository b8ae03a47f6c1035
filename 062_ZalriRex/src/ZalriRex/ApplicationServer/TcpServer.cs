/*
 * Runs a TCP server: each service gets a listening socket, and one background thread polls all of
 * them, accepts incoming connections and wraps each socket in a client channel. The channel's type
 * comes from the service and is built by reflection. Each channel is put in the least-loaded
 * client group and registered in m_Clients under its ClientKey. CreateClient makes outbound
 * connections to a remote endpoint. While it connects, it holds the endpoint's key with a null
 * entry, so that concurrent callers for the same endpoint wait instead of connecting twice.
 * m_Services, m_ClientGroups and m_Clients are shared between threads and read or changed only
 * under their own locks.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using ZalriRex.ApplicationServer.Configuration;
using ZalriRex.Tools.Threading;

namespace ZalriRex.ApplicationServer
{
    internal class TcpServer : IpServer
    {
        /// <summary>
        /// Created and started by the first successful InternalListen, and null until then;
        /// Shutdown stops it only if it was created.
        /// </summary>
        protected ControlledThread m_ServerThread;
        /// <summary>
        /// Maps a client key to its channel. A null value marks a key that CreateClient has
        /// reserved while its connection is still being made.
        /// </summary>
        protected Dictionary<String, IClientChannel> m_Clients = new Dictionary<string, IClientChannel>();

        public TcpServer()
        {
        }

        /// <summary>
        /// Loops for as long as ownerThread.Wait(0) returns true, polling the listening sockets
        /// about every 100 ms.
        /// </summary>
        private void ServerThread(ControlledThread ownerThread)
        {
            System.Collections.ArrayList alListn = new System.Collections.ArrayList();
            while (ownerThread.Wait(0))
            {
                // Socket.Select removes sockets that are not ready from the list, so the list is
                // rebuilt from m_Services on every pass.
                alListn.Clear();

                lock (m_Services)
                {
                    foreach (IpService svc in m_Services)
                        alListn.Add(svc.Sock);
                }
                // With no services, waits 100 ms before checking again rather than spinning.
                if (alListn.Count == 0)
                {
                    ownerThread.Wait(100);
                    continue;
                }
                //proc incoming connects
                try
                {
                    // The timeout is in microseconds: 100 * 1000 = 100,000 µs, which is 100 ms.
                    // Any failure is swallowed, and errors from Accept below are caught per
                    // socket.
                    Socket.Select(alListn, null, null, 100 * 1000);
                }
                catch { }

                foreach (Socket sr in alListn)
                {

                    try
                    {
                        // Listening sockets are non-blocking (see InternalListen), so Accept on a
                        // socket with no pending connection throws instead of blocking. The catch
                        // below handles that.
                        Socket s = sr.Accept();

                        IpService service = null;
                        // Finds the service by socket identity. The service may have been removed
                        // since the snapshot was taken, which leaves service null.
                        lock (m_Services)
                        {
                            foreach (IpService svc in m_Services)
                            {
                                if (svc.Sock == sr)
                                {
                                    service = svc;
                                    break;
                                }
                            }
                        }

                        if (s != null)
                        {
                            // Without a service or a channel type, the connection cannot be
                            // handled, so it is logged and closed.
                            if (service == null || service.ClientType == null)
                            {
                                Monitoring.Log(CRAppServer.GetString("NoClientChannelType"));
                                s.Close();
                            }
                            else
                            {
                                IClientChannel cns = null;
                                TcpClientGroup g = null;
                                // Picks the group with the smallest Count strictly below
                                // UsersOnThread. For example, with UsersOnThread 10 and group
                                // counts 10, 4, 7: 10 is not below 10, 4 is picked, and 7 is not
                                // below 4, so the group with 4 wins. If every group is full, a new
                                // group is created and added.
                                int users = UsersOnThread;
                                lock (m_ClientGroups)
                                {
                                    foreach (TcpClientGroup gr in m_ClientGroups)
                                    {
                                        if (gr.Count < users)
                                        {
                                            users = gr.Count;
                                            g = gr;
                                        }
                                    }
                                    if (g == null)
                                    {
                                        g = new TcpClientGroup(this);
                                        m_ClientGroups.Add(g);
                                    }
                                    try
                                    {
                                        // The channel type must have a constructor taking these
                                        // eight arguments in this order: server, group, socket,
                                        // null, local endpoint, remote endpoint, settings,
                                        // service. A failure is logged and leaves cns null.
                                        cns = (IClientChannel)Activator.CreateInstance(service.ClientType, new object[] { this, g, s, null, s.LocalEndPoint, s.RemoteEndPoint, service.Settings, service });
                                    }
                                    catch (Exception ex)
                                    {
                                        Monitoring.Log(ex);
                                    }
                                }
                                // No channel was created, so the accepted socket is closed and the
                                // loop moves on to the next ready socket.
                                if (cns == null)
                                {
                                    try
                                    {
                                        s.Close();
                                    }
                                    catch { }
                                    continue;
                                }
                                // Added to the group outside the m_ClientGroups lock.
                                g.Add(cns);
                                lock (m_Clients)
                                {
                                    try
                                    {
                                        // An existing entry with the same key is dropped, so the
                                        // newest connection wins.
                                        if (m_Clients.ContainsKey(cns.ClientKey))
                                            m_Clients.Remove(cns.ClientKey);

                                        m_Clients.Add(cns.ClientKey, cns);
                                    }
                                    catch (Exception ex2)
                                    {
                                        Monitoring.Log(ex2);
                                    }
                                }
                            }
                        }
                    }
                    catch (ObjectDisposedException) { }
                    catch (Exception ex)
                    {
                        Monitoring.Log(ex);
                    }

                }
            }
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate or null key. That is logged, and any existing entry
        /// is kept.
        /// </summary>
        internal void AddClient(IClientChannel client)
        {
            lock (m_Clients)
            {
                try
                {
                    m_Clients.Add(client.ClientKey, client);
                }
                catch (Exception ex)
                {
                    Monitoring.Log(ex);
                }
            }
        }

        /// <summary>
        /// Removing a missing key is not an error; only a null key throws, and that is logged.
        /// </summary>
        internal void RemoveClient(String clientKey)
        {
            lock (m_Clients)
            {
                try
                {
                    m_Clients.Remove(clientKey);
                }
                catch (Exception ex)
                {
                    Monitoring.Log(ex);
                }
            }
        }

        internal void RemoveClient(IClientChannel client)
        {
            lock (m_Clients)
            {
                try
                {
                    m_Clients.Remove(client.ClientKey);
                }
                catch (Exception ex)
                {
                    Monitoring.Log(ex);
                }
            }
        }

        /// <summary>
        /// Removes and re-adds under a single lock, so other threads never see the key absent in
        /// between. CreateClient uses this to swap its null reservation for the real channel.
        /// </summary>
        protected void ReplaceClient(String clientKey, IClientChannel client)
        {
            lock (m_Clients)
            {
                try
                {
                    m_Clients.Remove(clientKey);
                }
                catch (Exception ex)
                {
                    Monitoring.Log(ex);
                }
                try
                {
                    m_Clients.Add(clientKey, client);
                }
                catch (Exception ex2)
                {
                    Monitoring.Log(ex2);
                }
            }
        }

        /// <summary>
        /// The key is the endpoint's string form. Returns the existing live channel for that
        /// endpoint, or connects and registers a new one, or returns null on failure.
        /// </summary>
        public override IClientChannel CreateClient(System.Net.EndPoint clientEndPoint, String serverKey)
        {
            String clientKey = clientEndPoint.ToString();
            IClientChannel cli = null;
            IpService sr = null;


            bool bNew = false;
            // Allows up to 3000 passes with a 10 ms sleep each, roughly 30 s of waiting while
            // another caller holds the reservation for this key.
            int attempt = 3000;
            while (cli == null && attempt-- > 0)
            {
                lock (m_Clients)
                {
                    // The key is absent, so it is reserved with null and this caller does the
                    // connecting.
                    if (!m_Clients.TryGetValue(clientKey, out cli))
                    {
                        m_Clients.Add(clientKey, null);
                        bNew = true;
                        break;
                    }
                    // A null cli here is another caller's reservation, so the loop sleeps and
                    // retries. A non-null cli is checked for health.
                    if (cli != null)
                    {
                        // A channel with any missing socket or endpoint, or a disconnected socket,
                        // counts as stale. It is removed, and the next pass reserves the key for
                        // this caller.
                        if (cli.Socket == null ||
                            cli.Socket.LocalEndPoint == null ||
                            cli.Socket.RemoteEndPoint == null ||
                            !cli.Socket.Connected ||
                            cli.ClientEndPoint == null ||
                            cli.ServerEndPoint == null)
                        {
                            m_Clients.Remove(clientKey);
                            cli = null;
                        }
                        else
                            break;
                    }
                }
                // Reached only while waiting on a reservation or after removing a stale entry.
                System.Threading.Thread.Sleep(10);
            }
            // When bNew is false, cli is either a live existing channel or null because the
            // attempts ran out.
            if (bNew)
            {
                lock (m_Services)
                {
                    foreach (IpService svc in m_Services)
                    {
                        // Finds the service whose settings Key matches serverKey.
                        if (((BaseSettings)svc.Settings).Key == serverKey)
                        {
                            sr = svc;
                            break;
                        }
                    }
                }
                if (sr == null)
                {
                    Monitoring.Log(CRAppServer.GetString("NoClientChannelType"));
                    // Drop the reservation, since no service serves this key.
                    RemoveClient(clientKey);
                }
                else
                {
                    Socket s = null;
                    try
                    {
                        s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                        s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                        // Binds to the listening service's address with port 0, so the operating
                        // system picks a free local port and the outbound connection leaves from
                        // the service's interface.
                        s.Bind(new IPEndPoint((sr.Sock.LocalEndPoint as IPEndPoint).Address, 0));
                        try
                        {
                            // A failed connect is logged and s is set to null, so the check below
                            // drops the reservation.
                            s.Connect(clientEndPoint);
                        }
                        catch (Exception ex)
                        {
                            Monitoring.Log(ex);
                            s = null;
                        }

                        if (s == null || !s.Connected)
                        {
                            lock (m_Clients)
                            {
                                m_Clients.Remove(clientKey);
                            }
                            return null;
                        }

                        // Chooses a group by the same least-loaded rule as the accept path.
                        TcpClientGroup g = null;
                        int users = UsersOnThread;
                        lock (m_ClientGroups)
                        {
                            foreach (TcpClientGroup gr in m_ClientGroups)
                            {
                                if (gr.Count < users)
                                {
                                    users = gr.Count;
                                    g = gr;
                                }
                            }
                            if (g == null)
                            {
                                g = new TcpClientGroup(this);
                                m_ClientGroups.Add(g);
                            }
                            try
                            {
                                cli = (IClientChannel)Activator.CreateInstance(sr.ClientType, new object[] { this, g, s, null, s.LocalEndPoint, s.RemoteEndPoint, sr.Settings, sr });
                            }
                            catch (Exception ex2)
                            {
                                Monitoring.Log(ex2);
                            }
                        }
                        // Channel creation failed, so the socket is closed and the reservation is
                        // released.
                        if (cli == null)
                        {
                            try
                            {
                                s.Close();
                            }
                            catch { }
                            RemoveClient(clientKey);
                        }
                        else
                        {
                            g.Add(cli);

                            // Replaces the null reservation with the channel; waiting callers find
                            // it on their next pass.
                            ReplaceClient(clientKey, cli);
                        }
                    }
                    catch (Exception ex3)
                    {
                        // Catches failures while creating, binding or setting up the socket.
                        Monitoring.Log(ex3);
                        // Close the socket and drop the reservation, as when no channel could be
                        // created.
                        try
                        {
                            if (s != null) s.Close();
                        }
                        catch { }
                        cli = null;
                        RemoveClient(clientKey);
                    }
                }
            }
            return cli;
        }

        protected override Socket InternalListen(IPEndPoint endPoint, ChannelSettings settings)
        {
            try
            {
                Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                s.Bind(endPoint);

                // Sets a backlog of 10 pending connections. Non-blocking mode keeps Accept in
                // ServerThread from stalling on a socket that Select did not report as ready.
                s.Listen(10);
                s.Blocking = false;
                // The accept thread is shared by all services and is started only once.
                if (m_ServerThread == null)
                {
                    m_ServerThread = new ControlledThread(new ControlledThreadStart(this.ServerThread), "Tcp services");
                    m_ServerThread.Start();
                }

                return s;
            }
            catch (Exception ex)
            {
                Monitoring.Log(ex);
            }
            // Returns null on any failure, after logging it.
            return null;
        }

        protected override void InternalUnListen(IpService service)
        {
            try
            {
                // Closes the service's listening socket and ignores any error from doing so.
                service.Sock.Close();
            }
            catch { }
        }

        /// <summary>
        /// Stops the accept thread first, passing 2500 to Stop, and then runs the base shutdown.
        /// </summary>
        public override void Shutdown()
        {
            if (m_ServerThread != null)
                m_ServerThread.Stop(2500);
            base.Shutdown();
        }
       
    }
}
