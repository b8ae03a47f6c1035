/*
 * Answers a request with the local machine's IPv4 and TCP/IPv4 statistics and, when the request
 * URL parses as an IP address, with the results of four pings to that address. NetStatTypeFactory
 * only reports NetStat as its real type, and its CreateInstance throws. SetHeadersReceived writes
 * a status line, a blank line and both statistics blocks into one StringBuilder, then sends them
 * as ASCII. After that it runs the optional pings, sending each result as soon as it arrives, and
 * disconnects. The two Show methods only append text to the builder they are given and send
 * nothing themselves.
 */
namespace ZalriRex.ApplicationServer
{
	using System;
	using System.Net;
	using System.Net.NetworkInformation;
	using System.Net.Sockets;
	using System.Text;

	internal class NetStatTypeFactory : IApplicationServerTypeFactory
	{
		public NetStatTypeFactory()
		{
		}

		public Type GetRealType()
		{
			return typeof(NetStat);
		}

		public object CreateInstance(object[] activationData)
		{
			throw new Exception("The method or operation is not implemented.");
		}
	}

	internal class NetStat : BaseMessage
	{
		public NetStat(IClientChannel channel, IDomainTypeProvider domainTypeProvider)
			: base(channel, domainTypeProvider)
		{
		}
	
		//**************************************************************************************
		// Displays the IPv4 statistics of the local machine
		//**************************************************************************************
		public static void ShowIpStatistics(NetworkInterfaceComponent version, StringBuilder sb)
		{
			// Get the computer's properties.
			IPGlobalProperties computerProperties = IPGlobalProperties.GetIPGlobalProperties();
			// Get the packet/byte statistics for the local machine.
			IPGlobalStatistics ipstat = null;
			// Whatever version is passed in, this block reads the IPv4 global counters and is
			// headed "IPv4 Statistics".
			sb.AppendLine();
			ipstat = computerProperties.GetIPv4GlobalStatistics();
			sb.AppendLine("IPv4 Statistics:");
			sb.AppendLine();
			// The dotted labels pad every line to the same width, so the values after " : " line
			// up in one column across both blocks.
			sb.AppendFormat("  Interfaces .............................. : {0}", ipstat.NumberOfInterfaces).AppendLine();
			sb.AppendFormat("  IP addresses ............................ : {0}", ipstat.NumberOfIPAddresses).AppendLine();
			sb.AppendFormat("  Routes .................................. : {0}", ipstat.NumberOfRoutes).AppendLine();
			sb.AppendLine();
			sb.AppendLine("  Packet Data:");
			sb.AppendFormat("      Received ............................ : {0}", ipstat.ReceivedPackets).AppendLine();
			// "Sent" shows OutputPacketRequests, the outgoing packets that were handed to IP for
			// sending.
			sb.AppendFormat("      Sent ................................ : {0}", ipstat.OutputPacketRequests).AppendLine();
			sb.AppendFormat("      Reassembly required ................. : {0}", ipstat.PacketReassembliesRequired).AppendLine();
			sb.AppendLine();
			sb.AppendLine("  Packet Errors:");
			sb.AppendFormat("      Received discarded .................. : {0}", ipstat.ReceivedPacketsDiscarded).AppendLine();
			sb.AppendFormat("      Received forwarded .................. : {0}", ipstat.ReceivedPacketsForwarded).AppendLine();
			sb.AppendFormat("      Received address error .............. : {0}", ipstat.ReceivedPacketsWithAddressErrors).AppendLine();
			sb.AppendFormat("      Received headers error .............. : {0}", ipstat.ReceivedPacketsWithHeadersErrors).AppendLine();
			sb.AppendFormat("      Received unknown protocol ........... : {0}", ipstat.ReceivedPacketsWithUnknownProtocol).AppendLine();

			sb.AppendFormat("      Reassembly failure .................. : {0}", ipstat.PacketReassemblyFailures).AppendLine();
			sb.AppendFormat("      Reassembly timeout .................. : {0}", ipstat.PacketReassemblyTimeout).AppendLine();
			sb.AppendFormat("      Fragment failure .................... : {0}", ipstat.PacketFragmentFailures).AppendLine();

			sb.AppendLine();
		}

		//**************************************************************************************
		// Displays the IPv4 or IPv6 statistics of the local TCP sessions
		//**************************************************************************************
		public static void ShowTcpStatistics(NetworkInterfaceComponent version, StringBuilder sb)
		{
			// Get the local computer's properties.
			IPGlobalProperties computerProperties = IPGlobalProperties.GetIPGlobalProperties();
			// Get the local statistics.
			TcpStatistics tcpstat = null;
			sb.AppendLine();
			// Only IPv4 and IPv6 are accepted; any other component throws ArgumentException after
			// the leading blank line is already in the builder.
			switch(version)
			{
				case NetworkInterfaceComponent.IPv4:
					tcpstat = computerProperties.GetTcpIPv4Statistics();
					sb.AppendLine("TCP/IPv4 Statistics:");
					break;

				case NetworkInterfaceComponent.IPv6:
					tcpstat = computerProperties.GetTcpIPv6Statistics();
					sb.AppendLine("TCP/IPv6 Statistics:");
					break;

				default:
					throw new ArgumentException("version");
			}
	
			sb.AppendLine();
			sb.AppendFormat("  Minimum Transmission Timeout............. : {0}", tcpstat.MinimumTransmissionTimeout).AppendLine();
			sb.AppendFormat("  Maximum Transmission Timeout............. : {0}", tcpstat.MaximumTransmissionTimeout).AppendLine();
			sb.AppendFormat("  Errors received.......................... : {0}", tcpstat.ErrorsReceived).AppendLine();
			// Output the information.
			sb.AppendLine();
			sb.AppendLine("  Connection Data:");
			sb.AppendFormat("      Current  ............................ : {0}", tcpstat.CurrentConnections).AppendLine();
			sb.AppendFormat("      Cumulative .......................... : {0}", tcpstat.CumulativeConnections).AppendLine();
			sb.AppendFormat("      Initiated ........................... : {0}", tcpstat.ConnectionsInitiated).AppendLine();
			sb.AppendFormat("      Accepted ............................ : {0}", tcpstat.ConnectionsAccepted).AppendLine();
			sb.AppendFormat("      Failed Attempts ..................... : {0}", tcpstat.FailedConnectionAttempts).AppendLine();
			// "Reset received" comes from ResetConnections and "Reset sent" from ResetsSent, so
			// the two directions are reported separately.
			sb.AppendFormat("      Reset received....................... : {0}", tcpstat.ResetConnections).AppendLine();
			sb.AppendFormat("      Reset sent........................... : {0}", tcpstat.ResetsSent).AppendLine();

			sb.AppendLine();
			sb.AppendLine("  Segment Data:");
			sb.AppendFormat("      Received  ........................... : {0}", tcpstat.SegmentsReceived).AppendLine();
			sb.AppendFormat("      Sent ................................ : {0}", tcpstat.SegmentsSent).AppendLine();
			sb.AppendFormat("      Retransmitted ....................... : {0}", tcpstat.SegmentsResent).AppendLine();

			sb.AppendLine();
		}

		protected override void SetHeadersReceived()
		{
			base.SetHeadersReceived();
			StringBuilder sb = new StringBuilder();
			// The status line is the request's Protocol value followed by " 200 OK", and the blank
			// line after it separates it from the statistics text.
			sb.Append(this.Protocol).AppendLine(" 200 OK");
			sb.AppendLine();
			ShowIpStatistics(NetworkInterfaceComponent.IPv4, sb);
			ShowTcpStatistics(NetworkInterfaceComponent.IPv4, sb);
			sb.AppendLine();
			// The statistics are sent before any ping starts, so the client has them even though
			// the pings below can take many seconds.
			byte[] buffer = Encoding.ASCII.GetBytes(sb.ToString());
			this.ClientChannel.Send(buffer, 0, buffer.Length);
			IPAddress address;
			// RawURL has to be a bare IP address; anything else, such as a path or a host name,
			// skips the pings and goes straight to the disconnect.
			if (IPAddress.TryParse(this.RawURL, out address))
			{
				byte[] buffer2 = Encoding.UTF8.GetBytes(string.Format("Ping {0}\r\n", address.ToString()));
				this.ClientChannel.Send(buffer2, 0, buffer2.Length);
				Ping ping = new Ping();
				// Four pings, each waiting up to 5000 ms, with a 2000 ms pause after each of the
				// first three; at worst that is 4 × 5000 + 3 × 2000 = 26000 ms on this thread
				// before the disconnect.
				for (int i = 0; i < 4; i++)
				{
					PingReply reply = ping.Send(address, 5000);
					// Every reply is reported, including failed ones, as its IPStatus name and
					// RoundtripTime, for example "  Success: 12ms".
					byte[] buffer3 = Encoding.UTF8.GetBytes(string.Format("  {0}: {1}ms\r\n", reply.Status.ToString(), reply.RoundtripTime));
					this.ClientChannel.Send(buffer3, 0, buffer3.Length);
					if (i < 3)
					{
						System.Threading.Thread.Sleep(2000);
					}
				}
			}
			// Both paths, with or without pings, end here, so the session closes only after all
			// output has been sent.
			this.ClientChannel.Disconnect();
		}

	}
}
