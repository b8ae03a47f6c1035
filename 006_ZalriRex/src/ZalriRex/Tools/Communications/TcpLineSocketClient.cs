/*
 * Turns a TCP byte stream into text lines ended by CR, with a switch to pass a fixed number of raw
 * bytes through untouched. DataAvailable appends whatever the socket reports as available to a
 * growing buffer. It then repeatedly cuts off either the expected raw block, delivered through
 * ProcessData, or the next line, delivered through ProcessText, and shifts the leftovers to the
 * front. TcpLineSocketClient supplies the IPv4 TCP socket and the plain Receive used for reading.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Diagnostics;

namespace ZalriRex.Tools.Communications
{
	public abstract class BaseLineSocketClient : SocketClient
	{
		public delegate void ProcessTextDelegate(string text);

		private ProcessTextDelegate m_OnProcessText;
		public event ProcessTextDelegate ProcessText
		{
			add
			{
				ProcessTextDelegate comparand, value2;
				do
				{
					comparand = m_OnProcessText;
					value2 = (ProcessTextDelegate)Delegate.Combine(comparand, value);
				} while (System.Threading.Interlocked.CompareExchange(ref m_OnProcessText, value2, comparand) != comparand);
			}
			remove
			{
				ProcessTextDelegate comparand, value2;
				do
				{
					comparand = m_OnProcessText;
					value2 = (ProcessTextDelegate)Delegate.Remove(comparand, value);
				} while (System.Threading.Interlocked.CompareExchange(ref m_OnProcessText, value2, comparand) != comparand);
			}
		}

		private byte[] m_ReceiveBuffer = new byte[512];
		private int m_ReceivePos = 0;
		private Encoding m_Encoding = Encoding.Default;
		private int m_ExpectedRawData = 0;

		protected abstract int RawReceive(byte[] buffer, int offset, int count);
		public BaseLineSocketClient()
		{
		}

		public BaseLineSocketClient(IPEndPoint serverEndPoint) : base(serverEndPoint)
		{
		}

		public Encoding Encoding
		{
			get { return m_Encoding; }
			set { m_Encoding = value; }
		}

		/// <summary>
		/// Also applies to bytes already in the buffer. Because the scan returns to the raw check
		/// after each line, a ProcessText handler that calls this makes the very next bytes a raw
		/// block.
		/// </summary>
		public void ExpectRawData(int size) { m_ExpectedRawData = size; }

		public void Send(string text)
		{
			byte[] rawText = m_Encoding.GetBytes(text);
			Debug.Write("--> " + text);
			Send(rawText);
		}

		internal override void DataAvailable()
		{
			try
			{
				// Only bytes added by this call are scanned for CR; earlier bytes were already
				// checked.
				int scanPos = m_ReceivePos;
				int count = m_Sock.Available;
				// Zero available bytes is treated as a closed connection.
				if (count <= 0)
				{
					ForceDisconnect();
				}
				else
				{
					byte[] newBuffer;
					// Grows to the next multiple of 512 above the needed size. For example, 400
					// buffered plus 200 new makes 600, so the buffer becomes 1024 bytes.
					if ((m_ReceivePos + count) >= m_ReceiveBuffer.Length)
					{
						// We need to increase buffer size
						newBuffer = new byte[((m_ReceivePos+count)/512+1)*512];
						if (m_ReceivePos > 0)
							Buffer.BlockCopy(m_ReceiveBuffer, 0, newBuffer, 0, m_ReceivePos);

						m_ReceiveBuffer = newBuffer;
					}

					int recvd = RawReceive(m_ReceiveBuffer, m_ReceivePos, count);
					if (recvd == 0)
					{
						ForceDisconnect();
					}
					else
					{
						m_ReceivePos += recvd;

						while (scanPos < m_ReceivePos) 
						{
							if (m_ExpectedRawData > 0)
							{
								// An LF left over from the previous CR LF line ending is not
								// counted as raw data.
								int skip = m_ReceiveBuffer[0] == 0x0A ? 1 : 0;
								if (m_ReceivePos < m_ExpectedRawData + skip)
								{
									// We don't have enough data
									break;
								}

								Debug.Write(string.Format("<-- raw {0} bytes", m_ExpectedRawData));

								// We got enough data, lets send it without touching it
								CallDataProcessor(m_ReceiveBuffer, skip, m_ExpectedRawData);

								// Move packet to start of buffer
								int overflow = m_ReceivePos - (m_ExpectedRawData + skip);
								if (overflow > 0)
									Buffer.BlockCopy(m_ReceiveBuffer, m_ExpectedRawData + skip, m_ReceiveBuffer, 0, overflow);

								m_ReceivePos -= m_ExpectedRawData + skip;
								m_ExpectedRawData = 0;
								scanPos = 0;
							}

							for (; scanPos < m_ReceivePos; scanPos++) 
							{
								if (m_ReceiveBuffer[scanPos] =='\r') 
								{
									int nextPos = 0;
									// Lines end at CR, and an LF at the buffer start, the tail of
									// the previous CR LF, is left out of the text. For
									// "OK\r\nX\r", "OK" is returned and "\nX\r" remains, which
									// then yields "X".
									if (m_ReceiveBuffer[nextPos] == '\n') nextPos++;

									string text = m_Encoding.GetString(m_ReceiveBuffer, nextPos, scanPos-nextPos);

									// Move packet to start of buffer
									int overflow = m_ReceivePos - (scanPos+1);
									if (overflow > 0)
										Buffer.BlockCopy(m_ReceiveBuffer, scanPos+1, m_ReceiveBuffer, 0, overflow);
	
									m_ReceivePos -= scanPos+1;
									// The scan restarts at 0 on the shifted buffer. The break
									// below returns to the outer loop, so raw mode is checked
									// again before the next line.
									scanPos = 0;

									Debug.WriteLine("<-- " + text);

									// Call data processor
									if (m_OnProcessText != null)
									{
										try
										{
											m_OnProcessText(text);
										}
										catch(Exception e)
										{
											Trace.WriteLine(e.ToString());
										}
									}
									break;
								}
							}
						}
					}
				}
			}
			catch(Exception e)
			{
				Trace.WriteLine(e.ToString());
			}
		}
	}

	public class TcpLineSocketClient : BaseLineSocketClient
	{
		protected override Socket CreateSocket()
		{
			return new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
		}

		protected override void ConnectSocket()
		{
			m_Sock.Connect(m_ServerEndPoint);
		}

		/// <summary>
		/// Errors from Shutdown and Close are ignored, so an already broken connection still
		/// finishes closing.
		/// </summary>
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

		protected override int RawReceive(byte[] buffer, int offset, int count)
		{
			return m_Sock.Receive(buffer, offset, count, SocketFlags.None);
		}
	}
}
