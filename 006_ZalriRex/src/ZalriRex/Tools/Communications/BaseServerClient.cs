/*
 * Holds the state a server keeps for each accepted socket: a growable receive buffer filled by
 * Store, and Write overloads that send bytes or encoded text back to the peer.
 * TextLineServerClient builds line reading and fixed-size chunk reading on that buffer. Each read
 * consumes bytes from the front and shifts the remainder down to index 0. Store, ReadLine and
 * ReadChunk all lock the instance, so one thread can fill the buffer while another consumes it. A
 * failed send clears the socket, and any code that checks ClientSocket then sees null.
 */
using ZalriRex.Tools.Threading;
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace ZalriRex.Tools.Communications
{
	public class BaseServerClient : IServerClient
	{
		protected Socket m_Sock			= null;
		protected IPEndPoint m_EndPoint	= null;
		protected Encoding m_Encoding	= null;
		protected DateTime m_LastActivity = DateTime.Now;

		/// <summary>
		/// Starts at 512 bytes and grows in 256-byte steps inside Store, never beyond m_MaxBuffer;
		/// m_BufferPos counts the valid bytes from index 0.
		/// </summary>
		protected byte[] m_Buffer		= new byte[512];
		protected int m_BufferPos		= 0;
		protected int m_MaxBuffer		= 4096;

		private BaseServerClient()
		{
		}

		public BaseServerClient(Socket socket)
		{
			m_Sock		= socket;
			m_EndPoint	= socket.RemoteEndPoint as IPEndPoint;
		}

		public BaseServerClient(Socket socket, IPEndPoint endPoint) 
		{
			m_Sock		= socket;
			m_EndPoint	= endPoint;
		}

		public int MaxBufferSize
		{
			get { return m_MaxBuffer; }
			set
			{
				lock(this)
				{
					m_MaxBuffer = value;
				}
			}
		}

		public Socket ClientSocket
		{
			get{ return m_Sock; }
		}

		public IPEndPoint ClientEndPoint
		{
			get{ return m_EndPoint; }
		}

		public DateTime LastActivity
		{
			get { return m_LastActivity; }
			set { m_LastActivity = value; }
		}

		/// <summary>
		/// Appends as much of data as fits and returns how many bytes it took, which is less than
		/// count, down to 0, once the buffer has reached MaxBufferSize. Growth rounds the shortfall
		/// up to a 256-byte step. With 512 bytes, 500 used and count 100, left is 12 and the
		/// shortfall is 88, so the new size is 512 + 256 = 768 and all 100 bytes fit.
		/// </summary>
		public int Store(byte[] data, int offset, int count)
		{
			int left;
			lock(this)
			{
				left = m_Buffer.Length - m_BufferPos;
				if (left < count && m_Buffer.Length < m_MaxBuffer)
				{
					int newSize = m_Buffer.Length + ((count-left)/256+1)*256;
					if (newSize > m_MaxBuffer)
						newSize = m_MaxBuffer;

					byte[] newBuffer = new byte[newSize];
					if (m_BufferPos > 0)
						Buffer.BlockCopy(m_Buffer, 0, newBuffer, 0, m_BufferPos);

					m_Buffer = newBuffer;
					left = newSize - m_BufferPos;
				}

				// At the cap, or when the cap cut the growth short, only the bytes that still fit
				// are copied.
				if (count > left)
					count = left;
					
				if (count > 0)
				{
					Buffer.BlockCopy(data, offset, m_Buffer, m_BufferPos, count);
					m_BufferPos += count;
				}
			}
			return count;
		}

		/// <summary>
		/// Sends to m_EndPoint under the instance lock. Any exception clears m_Sock, so this call
		/// and later ones return 0 and ClientSocket reads null.
		/// </summary>
		public int Write(byte[] data, int offset, int count)
		{
			lock(this)
			{
				if (m_Sock == null)
					return 0;

				try
				{
					return m_Sock.SendTo(data, offset, count, SocketFlags.None, this.m_EndPoint);
				}
				catch
				{
					m_Sock = null;
				}
			}
			return 0;
		}

		public int Write(byte[] data)
		{
			return Write(data, 0, data.Length);
		}

		/// <summary>
		/// Without an Encoding set, text is converted with Encoding.Default.
		/// </summary>
		public int Write(string textData)
		{
			Debug.Write("--> " + textData);

			byte[] dataBytes;
			if (m_Encoding == null)
				dataBytes = Encoding.Default.GetBytes(textData);
			else
				dataBytes = m_Encoding.GetBytes(textData);

			return Write(dataBytes, 0, dataBytes.Length);
		}
	}

	public class TextLineServerClient : BaseServerClient
	{
		/// <summary>
		/// Holds a terminator that was the last buffered byte before the delimiter was sensed, so
		/// the next call can inspect the byte that follows it.
		/// </summary>
		private byte m_LastByte = 0;
		private string m_CrLf = "\r\n"; // lone \r not to be used as delimiter
		private bool m_SupportSZ = false;
		private bool m_IsSZClient = false;
		private bool m_SensingDone = false;
		/// <summary>
		/// Second byte of a two-byte delimiter, such as LF after CR or CR after LF, learned from
		/// the first line ending; one leading copy of it is skipped at the start of the next line
		/// or chunk.
		/// </summary>
		private byte m_IgnoreIf = 0;

		public TextLineServerClient(Socket socket) : base(socket)
		{
		}

		public TextLineServerClient(Socket socket, IPEndPoint endPoint) : base(socket, endPoint) 
		{
		}

		public bool SupportSZ
		{
			get { return m_SupportSZ; }
			set { m_SupportSZ = value; }
		}

		public bool IsSZClient
		{
			get { return m_IsSZClient; }
		}

		public Encoding Encoding
		{
			get { return m_Encoding; }
			set { m_Encoding = value; }
		}

		/// <summary>
		/// Returns the next complete line without its terminator, or null when no terminator is
		/// buffered yet. The first line ending decides the delimiter. For "abc\r\ndef\r\n" the \r
		/// at index 3 is followed by a different line-end byte, so m_IgnoreIf becomes \n. "abc" is
		/// returned and "\ndef\r\n" stays; the next call starts at offset 1 and returns "def".
		/// </summary>
		public string ReadLine()
		{
			string s = null;
			int i, off = 0;
			byte c;
			lock(this)
			{
			if (m_BufferPos == 0)
				return null;

			// Check if we have some previous char from line scanned before
			if (m_LastByte != 0)
			{
				// This will help deciding if \r or \n are considered part of the delimiter
				if ((m_Buffer[0] == '\r' || m_Buffer[0] == '\n') && m_Buffer[0] != m_LastByte)
				{
					m_IgnoreIf = m_Buffer[0];
				}

				// Mark sensing done
				m_SensingDone = true;
				m_LastByte = 0;
			}

			// The leftover second delimiter byte is skipped only when it sits at the very front of
			// the buffer.
			if (m_SensingDone)
			{
				if (m_Buffer[0] == m_IgnoreIf)
					off = 1;
			}

			for(i=off;i<m_BufferPos;i++)
			{
				c = m_Buffer[i];
				if (c == '\r' || c == '\n' || (c == 0 && m_SupportSZ))
				{
					// With SupportSZ a NUL ends the line. If the NUL comes while the delimiter is
					// still unsensed, the client switches to NUL-terminated mode and WriteLine
					// from then on ends text with a NUL.
					if (m_Buffer[i] == 0)
					{
						if (!m_SensingDone)
						{
							m_IsSZClient = true;
							m_CrLf = "\0";
							m_SensingDone = true;
						}
						break;
					}

					// Found line terminator
					if (!m_SensingDone)
					{
						if (i + 1 < m_BufferPos)
						{
							// This will help deciding if \r or \n are considered part of the delimiter
							if ((m_Buffer[i+1] == '\r' || m_Buffer[i+1] == '\n') && m_Buffer[i] != m_Buffer[i+1])
							{
								m_IgnoreIf = m_Buffer[i+1];
							}

							// Mark sensing done
							m_SensingDone = true;
						}
						else
						{
							m_LastByte = m_Buffer[i];
						}
					}

					break;
				}
			}

			if (i < m_BufferPos)
			{
				// A terminator at the start of the scanned range gives an empty string, not null.
				if (i <= off)
				{
					s = string.Empty;
				}
				else 
				{
					if (m_Encoding == null)
						s = Encoding.Default.GetString(m_Buffer, off, i-off);
					else
						s = m_Encoding.GetString(m_Buffer, off, i-off);
				}

				// Only the line and its first terminator byte are removed; a following second
				// delimiter byte remains and is skipped by the next read.
				if (m_BufferPos > i+1)
				{
					Buffer.BlockCopy(m_Buffer, i+1, m_Buffer, 0, m_BufferPos-(i+1));
					m_BufferPos -= i+1;
				}
				else
				{
					m_BufferPos = 0;
				}
			}
			}
			if (s != null)
				Debug.Write("<-- " + s);

			return s;
		}

		/// <summary>
		/// Takes exactly chunkSize bytes from the front after dropping one leading m_IgnoreIf byte,
		/// and returns null while fewer are buffered. For example, chunkSize 10 behind a leftover
		/// \n needs 11 buffered bytes.
		/// </summary>
		public byte[] ReadChunk(int chunkSize)
		{
			lock(this)
			{
			int off = 0;
			if (m_SensingDone)
			{
				// 0: lines end in one character (LF alone), nothing to skip before the chunk
				if (m_IgnoreIf != 0 && m_Buffer[0] == m_IgnoreIf)
					off = 1;
			}

			if (m_BufferPos >= chunkSize+off)
			{
				byte[] chunk = new byte[chunkSize];
				Buffer.BlockCopy(m_Buffer, off, chunk, 0, chunkSize);

				if (m_BufferPos > chunkSize+off)
				{
					// Copy overhead of buffer to the front
					Array.Copy(m_Buffer, chunkSize+off, m_Buffer, 0, m_BufferPos-(chunkSize+off));
					m_BufferPos -= (chunkSize+off);
				}
				else
				{
					// We don't have any overhead
					m_BufferPos = 0;
				}
				return chunk;
			}

			// We don't have enough data to read
			return null;
			}
		}

		/// <summary>
		/// Appends the delimiter currently in use: CR LF until a NUL-terminated client is detected,
		/// then a NUL.
		/// </summary>
		public int WriteLine(string text)
		{
			return this.Write(text + m_CrLf);
		}

		public int WriteLine()
		{
			return this.Write(m_CrLf);
		}
	}
}
