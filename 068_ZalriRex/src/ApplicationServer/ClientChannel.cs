using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using ZalriRex;

namespace ZalriRex.ApplicationServer
{
    public interface IClientChannel
    {
        string ChannelSettingsKey { get; }
        /// <summary>
        /// Both cookie flags belong to the channel, so every session on one channel shares the same
        /// cookie policy.
        /// </summary>
        bool SecureCookies { get; }
        bool HttpOnlyCookies { get; }

        /// <summary>
        /// Associated server object
        /// </summary>
        IIpServer Server { get; }
        IAsyncIpServer AsyncServer { get; }

        /// <summary>
        /// Group that contains this client channel
        /// </summary>
        IClientChannelGroup ClientChannelGroup { get; }

        /// <summary>
        /// Communication channel (valid during channel object lifetime)
        /// </summary>
        Socket Socket { get; }
        /// <summary>
        /// Out traffic can go on its own socket, separate from the one data arrives on.
        /// </summary>
        Socket OutSocket { get; }
        EndPoint ServerEndPoint { get; }
        EndPoint ClientEndPoint { get; }

        /// <summary>
        /// Key to identify the channel (IP:Port)
        /// </summary>
        string ClientKey { get; }

        /// <summary>
        /// LastActivity
        /// </summary>
        DateTime LastActivity { get; }

        /// <summary>
        /// Optional object that is asociated server-side
        /// </summary>
        object ServerState { get; }

        /// <summary>
        /// Optional object that is asociated client-side
        /// </summary>
        object ClientState { get; set; }

        /// <summary>
        /// When true there is no lasting connection, so Socket and ClientEndPoint may refer to a
        /// single exchange only.
        /// </summary>
        bool ConnectionLess { get; }

        /// <summary>
        /// Process an incoming packet to be interpreted by the channel
        /// </summary>
        void ProcessIncomingData(byte[] buffer, int offset, int count);

        void Send(byte[] buffer, int offset, int count);

        void Disconnect();
    }

    public interface IClientChannel2 : IClientChannel
    {
        /// <summary>
        /// Channel wide object that implement logging messages services
        /// </summary>
        TraceSource TraceSource { get; }

        TraceSwitch TraceSwitch { get; }

        /// <summary>
        /// A buffer popped here must be pushed back or sent, otherwise it never returns to the
        /// pool.
        /// </summary>
        AsyncBuffer PopAsyncBuffer();
        void PushAsyncBuffer(AsyncBuffer buffer);

        /// <summary>
        /// Send an AsyncBuffer to the Socket
        /// </summary>
        /// <param name="buffer">AsyncBuffer to transmit</param>
        /// <returns>False if the connection was closed while sending</returns>
        bool Send(AsyncBuffer buffer);
        /// <summary>
        /// Send a sequence of AsyncBuffers
        /// </summary>
        /// <param name="buffers">Sequence of AsyncBuffers to transmit</param>
        /// <returns>False if the connection was closed while sending</returns>
        bool Send(AsyncBuffer[] buffers);
        /// <summary>
        /// Send a sequence of AsyncBuffers
        /// </summary>
        /// <param name="buffers">Sequence of AsyncBuffers to transmit</param>
        /// <returns>False if the connection was closed while sending</returns>
        bool Send(IEnumerable<AsyncBuffer> buffers);
    }
}
