/*
 * Supplies the UDP steps for SocketClient: it creates an IPv4 datagram socket, does nothing on
 * connect, closes in a way that tolerates failures, and provides a DataAvailable handler that
 * reads whatever the socket has buffered and passes it to CallDataProcessor.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace ZalriRex.Tools.Communications
{
    public class UdpSocketClient : SocketClient
    {
        public UdpSocketClient()
            : base()
        {
        }

        public UdpSocketClient(IPEndPoint serverEndPoint)
            : base(serverEndPoint)
        {
        }

        protected override Socket CreateSocket()
        {
            return new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        }

        protected override void ConnectSocket()
        {
        }

        protected override void CloseSocket()
        {
            try { m_Sock.Shutdown(SocketShutdown.Both); }
            catch { }
            try { m_Sock.Close(); }
            catch { }
        }
        
        /// <summary>
        /// Reads exactly the byte count that Available reports into a new buffer. Zero available
        /// bytes, or a receive that returns zero, is treated as a lost peer and calls
        /// ForceDisconnect. Other exceptions are only written to Trace.
        /// </summary>
        internal override void DataAvailable()
        {
            try
            {
                int available = m_Sock.Available;
                if (available <= 0)
                {
                    ForceDisconnect();
                    return;
                }
                byte[] buffer = new byte[available];
                int count = m_Sock.Receive(buffer, available, SocketFlags.None);
                if (count == 0)
                {
                    ForceDisconnect();
                    return;
                }
                CallDataProcessor(buffer, 0, count);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.ToString());
            }
        }
    }
}
