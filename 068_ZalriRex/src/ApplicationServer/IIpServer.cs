using System.Net;

namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// A TCP or UDP listener of the server (AppDomain data "TcpServer" / "UdpServer"):
    /// CreateClient opens, or finds, the channel to a remote end point through the service whose
    /// channel settings key is serverKey; the hash codes keep track of messages being
    /// retransmitted so a repeat can be dropped.
    /// </summary>
    public interface IIpServer
    {
        IClientChannel CreateClient(EndPoint clientEndPoint, string serverKey);
        IClientChannel DuplicateClient(IClientChannel source);
        bool AddHashCode(byte[] code);
        bool RemoveHashCode(byte[] code);
    }
}
