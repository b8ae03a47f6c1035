using System;
using System.Net;
using System.Net.Sockets;

namespace ZalriRex.Tools.Communications
{
    /// <summary>
    /// A client connected to a TcpServer or UdpServer: its socket and address, the time of its last
    /// traffic, and the buffer that received data is stored in.
    /// </summary>
    public interface IServerClient
    {
        Socket ClientSocket { get; }
        IPEndPoint ClientEndPoint { get; }
        DateTime LastActivity { get; set; }
        int MaxBufferSize { get; set; }
        int Store(byte[] data, int offset, int count);
    }

    /// <summary>
    /// Called when a server accepts a client; the handler hands back the client object to keep
    /// (null keeps a plain BaseServerClient on UDP and drops the connection on TCP).
    /// </summary>
    public delegate IServerClient ClientAcceptedDelegate(Socket clientSocket, IPEndPoint endPoint);

    public delegate void ClientNotificationDelegate(IServerClient client);
}
