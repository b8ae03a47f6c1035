/*
 * Bundles the sockets, client type and channel settings for one service as public fields; Timeout
 * starts at 30.
 */
namespace ZalriRex.ApplicationServer
{
	using System;
	using System.Net.Sockets;
	using ZalriRex.ApplicationServer.Configuration;

	internal class IpService
	{
		internal IpService(Socket socket, Socket outSock, Type clientType, ChannelSettings settings)
		{
			this.Sock = socket;
			this.OutSock = outSock;
			this.ClientType = clientType;
			this.Settings = settings;
		}

		public Socket Sock;
		public Socket OutSock;
		public Type ClientType;
		public ChannelSettings Settings;
		public int Timeout = 30;
	}
}
