/*
 * Supplies the UDP steps for BaseLineSocketClient: it creates an IPv4 datagram socket, does
 * nothing on connect, and closes in a way that tolerates failures.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace ZalriRex.Tools.Communications
{
    public class UdpLineSocketClient : BaseLineSocketClient
    {
        public UdpLineSocketClient()
            : base()
        {
        }

        public UdpLineSocketClient(IPEndPoint serverEndPoint)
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

        /// <summary>
        /// Shutdown and Close are in separate try blocks, so the socket is still closed when
        /// Shutdown throws.
        /// </summary>
        protected override void CloseSocket()
        {
            try { m_Sock.Shutdown(SocketShutdown.Both); }
            catch { }
            try { m_Sock.Close(); }
            catch { }
        }
        
        protected override int RawReceive(byte[] buffer, int offset, int count)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
