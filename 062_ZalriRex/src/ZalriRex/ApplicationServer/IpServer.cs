using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using ZalriRex.ApplicationServer.Configuration;

namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// Base of the TCP and UDP servers: the listening services, one per channel of
    /// channels.config (Listen / UnListen), and the groups of connected client channels.
    /// </summary>
    internal abstract class IpServer : IIpServer
    {
        private static Diagnostics.IMonitoring s_Monitoring;

        internal static Diagnostics.IMonitoring Monitoring
        {
            get
            {
                if (s_Monitoring == null)
                {
                    s_Monitoring = AppDomain.CurrentDomain.GetData("Monitoring") as Diagnostics.IMonitoring;
                    if (s_Monitoring == null) return new Diagnostics.NullMonitoring();
                }
                return s_Monitoring;
            }
        }

        protected ArrayList m_Services = new ArrayList();
        protected ArrayList m_ClientGroups = new ArrayList();

        /// <summary>
        /// UDP datagrams of at most this size are NAT keep-alives and are echoed back.
        /// </summary>
        protected int m_UdpMaxLoopbackSize = 4;

        private int m_UsersOnThread = 64;

        /// <summary>
        /// Most client channels served by one group thread (the smallest groupsize of the
        /// channels listened on).
        /// </summary>
        protected int UsersOnThread { get { return m_UsersOnThread; } }

        /// <summary>
        /// Opens the channel's listening socket (and its outbound socket when outboundport differs).
        /// </summary>
        public virtual void Listen(ChannelSettings settings)
        {
            IPEndPoint endPoint = new IPEndPoint(settings.PrivateAddress, settings.PrivatePort);
            Socket socket = InternalListen(endPoint, settings);
            if (socket == null)
            {
                Monitoring.Log(string.Format("Channel {0} cannot listen on {1}", settings.Key, endPoint), "CrAppServer");
                return;
            }
            Socket outSocket = null;
            if (settings.Udp && settings.OutboundPort != settings.PrivatePort)
                outSocket = InternalListen(new IPEndPoint(settings.PrivateAddress, settings.OutboundPort), settings);
            IpService service = new IpService(socket, outSocket, settings.ChannelType, settings);
            service.Timeout = settings.Timeout;
            lock (m_Services)
            {
                m_Services.Add(service);
                if (settings.ClientsPerThread > 0 && settings.ClientsPerThread < m_UsersOnThread) m_UsersOnThread = settings.ClientsPerThread;
            }
            Monitoring.Log(string.Format("Channel {0} listening on {1} {2}", settings.Key, settings.Udp ? "udp" : "tcp", socket.LocalEndPoint), "CrAppServer");
        }

        /// <summary>
        /// Closes the service listening on the end point.
        /// </summary>
        public virtual void UnListen(IPEndPoint endPoint)
        {
            IpService found = null;
            lock (m_Services)
            {
                foreach (IpService service in m_Services)
                {
                    if (service.Sock != null && endPoint.Equals(service.Sock.LocalEndPoint))
                    {
                        found = service;
                        break;
                    }
                }
                if (found != null) m_Services.Remove(found);
            }
            if (found != null) InternalUnListen(found);
        }

        /// <summary>
        /// Called once every add-on has started; the services listen from Listen on.
        /// </summary>
        public virtual void Start()
        {
            lock (m_Services)
                Monitoring.Log(string.Format("{0} started with {1} service(s)", GetType().Name, m_Services.Count), "CrAppServer");
        }

        /// <summary>
        /// Closes every service and client channel.
        /// </summary>
        public virtual void Shutdown()
        {
            IpService[] services;
            lock (m_Services)
            {
                services = (IpService[])m_Services.ToArray(typeof(IpService));
                m_Services.Clear();
            }
            foreach (IpService service in services) InternalUnListen(service);
            IClientChannelGroup[] groups;
            lock (m_ClientGroups)
            {
                groups = (IClientChannelGroup[])m_ClientGroups.ToArray(typeof(IClientChannelGroup));
                m_ClientGroups.Clear();
            }
            foreach (IClientChannelGroup group in groups)
            {
                try { group.Shutdown(); }
                catch (Exception ex) { Monitoring.Log(ex); }
            }
        }

        protected abstract Socket InternalListen(IPEndPoint endPoint, ChannelSettings settings);

        protected abstract void InternalUnListen(IpService service);

        public abstract IClientChannel CreateClient(EndPoint clientEndPoint, string serverKey);

        /// <summary>
        /// A second channel to the same client, on its own socket; only connectionless servers
        /// have one.
        /// </summary>
        public virtual IClientChannel DuplicateClient(IClientChannel source)
        {
            return null;
        }

        /// <summary>
        /// Retransmissions are tracked by connectionless servers only; here every message is new.
        /// </summary>
        public virtual bool AddHashCode(byte[] code)
        {
            return true;
        }

        public virtual bool RemoveHashCode(byte[] code)
        {
            return true;
        }
    }
}
