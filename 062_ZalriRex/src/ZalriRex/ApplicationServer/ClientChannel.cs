using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using ZalriRex.ApplicationServer.Configuration;

namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// The connection of one client on a channel of channels.config (channel/@type names this
    /// class). Received bytes become messages: the first line names the protocol (its last word
    /// for a request, "GET / HTTP/1.1"; its first word for an answer, "SIP/2.0 200 OK"), the
    /// channel's protocol entry with that key, if it lets the sender in, gives the message type to
    /// create, and the message reads the bytes that follow. With a lineprocessortype the channel
    /// hands over plain lines instead.
    /// </summary>
    public class ClientChannel : IClientChannel2
    {
        private const int MaxPendingBytes = 1 << 20;

        private readonly IIpServer m_Server;
        private readonly IClientChannelGroup m_Group;
        private Socket m_Socket;
        private readonly Socket m_OutSocket;
        private readonly EndPoint m_ServerEndPoint;
        private EndPoint m_ClientEndPoint;
        private readonly string m_ClientKey;
        private readonly ChannelSettings m_Settings;
        private readonly object m_ServerState;
        private readonly object m_SendLock = new object();
        private DateTime m_LastActivity = DateTime.UtcNow;
        private readonly MemoryStream m_Pending = new MemoryStream();
        private BaseMessage m_Current;
        private ILineProcessor m_LineProcessor;
        private bool m_Disconnected;
        private static readonly TraceSource s_TraceSource = new TraceSource("ClientChannel");
        private static readonly TraceSwitch s_TraceSwitch = new TraceSwitch("ClientChannel", "Client channel traces");

        public ClientChannel(IIpServer server, IClientChannelGroup group, Socket socket, Socket outSocket, EndPoint serverEndPoint, EndPoint clientEndPoint, ChannelSettings settings, object serverState)
        {
            m_Server = server;
            m_Group = group;
            m_Socket = socket;
            m_OutSocket = outSocket;
            m_ServerEndPoint = serverEndPoint;
            m_ClientEndPoint = clientEndPoint;
            m_ClientKey = clientEndPoint == null ? null : clientEndPoint.ToString();
            m_Settings = settings;
            m_ServerState = serverState;
            if (socket != null && !ConnectionLess) socket.Blocking = true;
            if (settings != null) settings.ClientCounterIncrement();
        }

        public string ChannelSettingsKey { get { return m_Settings == null ? null : m_Settings.Key; } }
        public bool SecureCookies { get { return m_Settings != null && m_Settings.SecureCookies; } }
        public bool HttpOnlyCookies { get { return m_Settings != null && m_Settings.HttpOnlyCookies; } }
        public IIpServer Server { get { return m_Server; } }
        public IAsyncIpServer AsyncServer { get { return m_Server as IAsyncIpServer; } }
        public IClientChannelGroup ClientChannelGroup { get { return m_Group; } }
        public Socket Socket { get { return m_Socket; } }
        public Socket OutSocket { get { return m_OutSocket; } }
        public EndPoint ServerEndPoint { get { return m_ServerEndPoint; } }
        public EndPoint ClientEndPoint { get { return m_ClientEndPoint; } }
        public string ClientKey { get { return m_ClientKey; } }
        public DateTime LastActivity { get { return m_LastActivity; } }
        public object ServerState { get { return m_ServerState; } }
        public object ClientState { get; set; }
        public bool ConnectionLess { get { return m_Settings != null && m_Settings.Udp; } }
        public TraceSource TraceSource { get { return s_TraceSource; } }
        public TraceSwitch TraceSwitch { get { return s_TraceSwitch; } }

        public void ProcessIncomingData(byte[] buffer, int offset, int count)
        {
            m_LastActivity = DateTime.UtcNow;
            if (m_Settings != null && m_Settings.LineProcessorType != null)
            {
                ProcessLines(buffer, offset, count);
                return;
            }
            lock (m_Pending)
            {
                m_Pending.Write(buffer, offset, count);
                try
                {
                    ProcessPending();
                }
                finally
                {
                    // A datagram carries whole messages; what is left of one is dropped.
                    if (ConnectionLess)
                    {
                        m_Pending.SetLength(0);
                        m_Current = null;
                    }
                }
            }
        }

        private void ProcessPending()
        {
            while (m_Pending.Length > 0)
            {
                byte[] data = m_Pending.GetBuffer();
                int length = (int)m_Pending.Length;
                int consumed = 0;
                if (m_Current == null)
                {
                    int start = 0;
                    while (start < length && (data[start] == '\r' || data[start] == '\n')) start++;
                    int eol = Array.IndexOf(data, (byte)'\n', start, length - start);
                    if (eol < 0)
                    {
                        Consume(start);
                        if (m_Pending.Length > MaxPendingBytes) Refuse("first line too long");
                        return;
                    }
                    string firstLine = Encoding.UTF8.GetString(data, start, eol - start).TrimEnd('\r');
                    m_Current = CreateMessage(firstLine);
                    if (m_Current == null)
                    {
                        Refuse("no protocol for \"" + firstLine + "\"");
                        return;
                    }
                    consumed = start;
                }
                BaseMessage message = m_Current;
                consumed += message.ProcessData(data, consumed, length - consumed);
                Consume(consumed);
                if (message.Refused)
                {
                    Refuse("body refused");
                    return;
                }
                if (message.Receiving) return;
                m_Current = null;
            }
        }

        private BaseMessage CreateMessage(string firstLine)
        {
            string[] words = firstLine.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || m_Settings == null) return null;
            bool answer = words[0].IndexOf('/') > 0;
            string key = answer ? words[0] : words[words.Length - 1];
            OriginValidation validation;
            ProtocolSettings protocol = m_Settings.GetProtocolSettings(key, m_ClientEndPoint, out validation);
            if (protocol == null) return null;
            Type type = answer ? protocol.ResponseHandlerType : protocol.RequestHandlerType;
            if (type == null) return null;
            BaseMessage message = Activator.CreateInstance(type, new object[] { this, protocol }) as BaseMessage;
            if (message != null) message.OriginValidation = validation;
            return message;
        }

        private void Consume(int count)
        {
            if (count <= 0) return;
            byte[] data = m_Pending.GetBuffer();
            int left = (int)m_Pending.Length - count;
            if (left <= 0)
            {
                m_Pending.SetLength(0);
                return;
            }
            Buffer.BlockCopy(data, count, data, 0, left);
            m_Pending.SetLength(left);
        }

        private void Refuse(string reason)
        {
            IpServer.Monitoring.Log(string.Format("{0} on channel {1}: {2}", m_ClientKey, ChannelSettingsKey, reason), "ClientChannel");
            m_Pending.SetLength(0);
            m_Current = null;
            if (!ConnectionLess) Disconnect();
        }

        private void ProcessLines(byte[] buffer, int offset, int count)
        {
            lock (m_Pending)
            {
                if (m_LineProcessor == null) m_LineProcessor = (ILineProcessor)Activator.CreateInstance(m_Settings.LineProcessorType, new object[] { this });
                m_Pending.Write(buffer, offset, count);
                while (true)
                {
                    byte[] data = m_Pending.GetBuffer();
                    int eol = Array.IndexOf(data, (byte)'\n', 0, (int)m_Pending.Length);
                    if (eol < 0) break;
                    string line = Encoding.UTF8.GetString(data, 0, eol).TrimEnd('\r');
                    Consume(eol + 1);
                    m_LineProcessor.ProcessLine(line);
                }
                if (ConnectionLess && m_Pending.Length > 0)
                {
                    string rest = Encoding.UTF8.GetString(m_Pending.GetBuffer(), 0, (int)m_Pending.Length);
                    m_Pending.SetLength(0);
                    m_LineProcessor.ProcessLine(rest);
                }
            }
        }

        public void Send(byte[] buffer, int offset, int count)
        {
            lock (m_SendLock)
            {
                if (ConnectionLess)
                {
                    if (m_ClientEndPoint == null) throw new ObjectDisposedException(GetType().Name);
                    (m_OutSocket ?? m_Socket).SendTo(buffer, offset, count, SocketFlags.None, m_ClientEndPoint);
                }
                else
                {
                    Socket socket = m_Socket;
                    if (socket == null || m_Disconnected) throw new ObjectDisposedException(GetType().Name);
                    while (count > 0)
                    {
                        int sent = socket.Send(buffer, offset, count, SocketFlags.None);
                        offset += sent;
                        count -= sent;
                    }
                }
                m_LastActivity = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Closes a connection; a connectionless channel only forgets the message it was reading.
        /// </summary>
        public void Disconnect()
        {
            lock (m_SendLock)
            {
                if (ConnectionLess)
                {
                    lock (m_Pending)
                    {
                        m_Pending.SetLength(0);
                        m_Current = null;
                    }
                    return;
                }
                if (m_Disconnected) return;
                m_Disconnected = true;
                m_ClientEndPoint = null;
                try { m_Socket.Shutdown(SocketShutdown.Both); } catch { }
                try { m_Socket.Close(); } catch { }
                if (m_LineProcessor is IDisposable) ((IDisposable)m_LineProcessor).Dispose();
                if (m_Settings != null) m_Settings.ClientCounterDecrement();
            }
        }

        public AsyncBuffer PopAsyncBuffer()
        {
            IAsyncIpServer server = AsyncServer;
            AsyncBuffer buffer = server != null ? server.AsyncBuffersPool.Pop() : new AsyncBuffer();
            buffer.Fill(this);
            return buffer;
        }

        public void PushAsyncBuffer(AsyncBuffer buffer)
        {
            IAsyncIpServer server = AsyncServer;
            if (server != null) server.AsyncBuffersPool.Push(buffer);
        }

        public bool Send(AsyncBuffer buffer)
        {
            try
            {
                Send(buffer.Data, 0, buffer.Count);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                PushAsyncBuffer(buffer);
            }
        }

        public bool Send(AsyncBuffer[] buffers)
        {
            return Send((IEnumerable<AsyncBuffer>)buffers);
        }

        public bool Send(IEnumerable<AsyncBuffer> buffers)
        {
            bool sent = true;
            foreach (AsyncBuffer buffer in buffers) sent = Send(buffer) && sent;
            return sent;
        }
    }
}
