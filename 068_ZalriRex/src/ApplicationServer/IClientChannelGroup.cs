using System.Net.Sockets;

namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// Interface for IpClientsGroup
    /// </summary>
    public interface IClientChannelGroup
    {
        /// <summary>
        /// Associated server object
        /// </summary>
        IIpServer Server { get; }

        /// <summary>
        /// Number of client channels assigned to the group
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Count tracks Add and Remove; a channel must be removed before it is dropped or the count
        /// stays too high.
        /// </summary>
        void Add(IClientChannel client);
        void Remove(IClientChannel client);
        /// <summary>
        /// Ends the group as a whole rather than removing one channel at a time.
        /// </summary>
        void Shutdown();
    }
}
