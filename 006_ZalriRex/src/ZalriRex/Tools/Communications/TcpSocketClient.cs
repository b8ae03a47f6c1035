/*
 * Plain IPv4 TCP client that passes every received block to ProcessData unchanged, with no line or
 * message framing.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace ZalriRex.Tools.Communications
{
	public class TcpSocketClient : SocketClient
	{
		public TcpSocketClient()
		{
		}

		public TcpSocketClient(IPEndPoint serverEndPoint) : base(serverEndPoint)
		{
		}

		protected override Socket CreateSocket()
		{
			return new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
		}

		protected override void ConnectSocket()
		{
			m_Sock.Connect(m_ServerEndPoint);
		}

		protected override void CloseSocket()
		{
			try
			{
				m_Sock.Shutdown(SocketShutdown.Both);
			}
			catch { /* Ignoring */ }

			try
			{
				m_Sock.Close();
			}
			catch { /* Ignoring */ }
		}

		/// <summary>
		/// Reads exactly the bytes reported as available into a new array and hands them to
		/// ProcessData. Zero available or zero received is treated as a closed connection and
		/// disconnects, raising OnDisconnect.
		/// </summary>
		internal override void DataAvailable()
		{
			try
			{
				int count = m_Sock.Available;
				if (count <= 0)
				{
					ForceDisconnect();
				}
				else
				{
					byte[] buffer = new byte[count];

					int recvd = m_Sock.Receive(buffer, count, SocketFlags.None);
					if (recvd == 0)
					{
						ForceDisconnect();
					}
					else
					{
						CallDataProcessor(buffer, 0, recvd);
					}
				}
			}
			catch(Exception e)
			{
				Trace.WriteLine(e.ToString());
			}
		}

	}
}
