/*
 * Answers a check request by telling the client the public address and port its connection came
 * from, then listing the configured check services. NatCheckTypeFactory only reports NatCheck as
 * its real type, and its CreateInstance throws. Once the headers arrive, SetHeadersReceived builds
 * a text reply, sends it as ASCII and disconnects, so each connection gets exactly one reply.
 */
namespace ZalriRex.ApplicationServer
{
	using System;
	using System.Net.Sockets;
	using System.Net;
	using System.Text;
	using ZalriRex.ApplicationServer.Configuration;

	internal class NatCheckTypeFactory : IApplicationServerTypeFactory
	{
		public NatCheckTypeFactory()
		{
		}

		public Type GetRealType()
		{
			return typeof(NatCheck);
		}

		public object CreateInstance(object[] activationData)
		{
			throw new Exception("The method or operation is not implemented.");
		}
	}

	internal class NatCheck : BaseMessage
	{
		public NatCheck(IClientChannel channel, IDomainTypeProvider domainTypeProvider)
			: base(channel, domainTypeProvider)
		{
		}

		protected override void SetHeadersReceived()
		{
			base.SetHeadersReceived();
			StringBuilder sb = new StringBuilder();
			sb.Append(this.Protocol).AppendLine(" 200 OK");
			// ClientEndPoint is cast to IPEndPoint, so a channel with any other endpoint type
			// throws InvalidCastException here.
			sb.Append("PublicAddress:").AppendLine((((IPEndPoint)this.ClientChannel.ClientEndPoint).Address.ToString()));
			sb.Append("PublicPort:").AppendLine((((IPEndPoint)this.ClientChannel.ClientEndPoint).Port.ToString()));
			// Settings are read from the AppDomain data slot "ChannelSettings"; if that slot is
			// empty or holds another type, no WellKnownService lines are written.
			ZalriRex.ApplicationServer.Configuration.ChannelSettingsContainer container = AppDomain.CurrentDomain.GetData("ChannelSettings") as ChannelSettingsContainer;
			if (container != null)
			{
				foreach (ChannelSettings channel in container.Channels)
				{
					foreach (ProtocolSettings protocol in channel.Protocols)
					{
						if (protocol.Key.StartsWith("CHECK/", StringComparison.OrdinalIgnoreCase))
						{
							// Each protocol key starting with "CHECK/", in any case, adds one
							// line. For example, key "CHECK/NAT" on a TCP channel with no public
							// address, public port 0 and private port 8000 gives
							// "WellKnownService:;<private address>;8000;TCP;NAT".
							sb.Append("WellKnownService:").
								Append(';').
								Append(channel.PublicAddress != null ? channel.PublicAddress : channel.PrivateAddress).
								Append(';').
								Append(channel.PublicPort > 0 ? channel.PublicPort : channel.PrivatePort).
								Append(';').
								Append(channel.Udp ? "UDP" : "TCP").
								Append(';').
								AppendLine(protocol.Key.Substring(6));
						}
					}
				}
			}
			// The blank line ends the reply's header block.
			sb.AppendLine();
			byte[] buffer = Encoding.ASCII.GetBytes(sb.ToString());
			this.ClientChannel.Send(buffer, 0, buffer.Length);
			this.ClientChannel.Disconnect();
		}
	}
}
