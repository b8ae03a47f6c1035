/*
 * Base for outgoing socket connections. Connect builds the socket through the subclass's
 * CreateSocket and ConnectSocket and then registers the instance with SocketClientGroup;
 * Disconnect unregisters it before CloseSocket. The subclass's DataAvailable passes incoming bytes
 * to subscribers through CallDataProcessor. A failed send, or a call to ForceDisconnect, closes
 * the connection and raises OnDisconnect. Sending, connecting and disconnecting share the
 * reentrant instance lock, so Connect(endPoint) can call Connect, and Send can call
 * ForceDisconnect, while holding it.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;

namespace ZalriRex.Tools.Communications
{
	public abstract class SocketClient
	{
		protected Socket m_Sock;
		protected IPEndPoint m_ServerEndPoint;
		internal object m_SocketGroupRef;
		internal object m_SocketGroupKey;

		protected abstract Socket CreateSocket();
		protected abstract void ConnectSocket();
		protected abstract void CloseSocket();

		public delegate void DisconnectedDelegate();
		public delegate void ProcessDataDelegate(byte[] data, int offset, int size);

		public SocketClient()
		{
		}

		public SocketClient(IPEndPoint serverEndPoint)
		{
			m_ServerEndPoint = serverEndPoint;
		}

		private ProcessDataDelegate m_OnProcessData;
		/// <summary>
		/// Subscriptions are swapped in with a compare-and-exchange loop instead of a lock. If
		/// another thread changed the delegate between the read and the swap, the combine or remove
		/// is redone on the new value.
		/// </summary>
		public event ProcessDataDelegate ProcessData
		{
			add
			{
				ProcessDataDelegate comparand, value2;
				do
				{
					comparand = m_OnProcessData;
					value2 = (ProcessDataDelegate)Delegate.Combine(comparand, value);
				} while (System.Threading.Interlocked.CompareExchange(ref m_OnProcessData, value2, comparand) != comparand);
			}
			remove
			{
				ProcessDataDelegate comparand, value2;
				do
				{
					comparand = m_OnProcessData;
					value2 = (ProcessDataDelegate)Delegate.Remove(comparand, value);
				} while (System.Threading.Interlocked.CompareExchange(ref m_OnProcessData, value2, comparand) != comparand);
			}
		}

		private DisconnectedDelegate m_OnDisconnect;
		/// <summary>
		/// Uses the same lock-free subscription scheme as ProcessData.
		/// </summary>
		public event DisconnectedDelegate OnDisconnect
		{
			add
			{
				DisconnectedDelegate comparand, value2;
				do
				{
					comparand = m_OnDisconnect;
					value2 = (DisconnectedDelegate)Delegate.Combine(comparand, value);
				} while (System.Threading.Interlocked.CompareExchange(ref m_OnDisconnect, value2, comparand) != comparand);
			}
			remove
			{
				DisconnectedDelegate comparand, value2;
				do
				{
					comparand = m_OnDisconnect;
					value2 = (DisconnectedDelegate)Delegate.Remove(comparand, value);
				} while (System.Threading.Interlocked.CompareExchange(ref m_OnDisconnect, value2, comparand) != comparand);
			}
		}

		public Socket Socket
		{
			get { return m_Sock; }
		}

		public void Connect()
		{
			lock(this)
			{
				m_Sock = this.CreateSocket();
				if (m_Sock != null)
					this.ConnectSocket();

				SocketClientGroup.AddClient(this);
			}
		}

		public void Connect(IPEndPoint serverEndPoint)
		{
			lock(this)
			{
				m_ServerEndPoint = serverEndPoint;
				Connect();
			}
		}

		/// <summary>
		/// Closes the connection first, then raises OnDisconnect. Exceptions from its handlers are
		/// swallowed, so a failing subscriber cannot break the caller.
		/// </summary>
		internal void ForceDisconnect()
		{
			Disconnect();

			if (m_OnDisconnect != null)
			{
				try
				{
					m_OnDisconnect();
				}
				catch
				{
					/* Ignoring */
				}
			}
		}

		public void Disconnect()
		{
			lock(this)
			{
				SocketClientGroup.RemoveClient(this);

				CloseSocket();
				m_Sock = null;
			}
		}

		/// <summary>
		/// Exceptions from ProcessData handlers are written to Trace and are not passed back to the
		/// receiving code.
		/// </summary>
		protected void CallDataProcessor(byte[] data, int offset, int size)
		{
			if (m_OnProcessData != null)
			{
				try
				{
					m_OnProcessData(data, offset, size);
				}
				catch(Exception e)
				{
					Trace.WriteLine(e.ToString());
				}
			}
		}

		internal abstract void DataAvailable();

		/// <summary>
		/// A send failure disconnects the client and raises OnDisconnect; nothing is thrown to the
		/// caller.
		/// </summary>
		public void Send(byte[] data, int offset, int size)
		{
			lock(this)
			{
				if (m_Sock != null)
				{
					try
					{
						m_Sock.SendTo(data, offset, size, SocketFlags.None, m_ServerEndPoint);
					}
					catch
					{
						ForceDisconnect();
					}
				}
			}
		}

		public void Send(byte[] data)
		{
			lock(this)
			{
				if (m_Sock != null)
				{
					try
					{
						m_Sock.SendTo(data, SocketFlags.None, m_ServerEndPoint);
					}
					catch
					{
						ForceDisconnect();
					}
				}
			}
		}
	}
}
