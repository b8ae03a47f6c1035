using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Dispatcher.Tests
{
    /// <summary>
    /// A plain line client of the dispatcher's line protocol, over TCP or UDP: sends one line,
    /// reads the lines the server writes back (replies and pushed events) in arrival order.
    /// </summary>
    sealed class LineClient : IDisposable
    {
        readonly Socket m_Socket;
        readonly List<string> m_Lines = new List<string>();
        readonly Thread m_Reader;
        readonly StringBuilder m_Pending = new StringBuilder();
        /// <summary>The end of the lines sent.</summary>
        public string LineEnd = "\r\n";

        public LineClient(ProtocolType protocol, IPEndPoint server)
        {
            m_Socket = protocol == ProtocolType.Tcp
                ? new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp)
                : new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            m_Socket.Connect(server);
            m_Reader = new Thread(Read) { IsBackground = true };
            m_Reader.Start();
        }

        void Read()
        {
            var buffer = new byte[8192];
            try
            {
                int count;
                while ((count = m_Socket.Receive(buffer)) > 0)
                {
                    m_Pending.Append(Encoding.UTF8.GetString(buffer, 0, count));
                    int end;
                    while ((end = m_Pending.ToString().IndexOf("\r\n", StringComparison.Ordinal)) >= 0)
                    {
                        lock (m_Lines)
                        {
                            m_Lines.Add(m_Pending.ToString(0, end));
                            Monitor.PulseAll(m_Lines);
                        }
                        m_Pending.Remove(0, end + 2);
                    }
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        public void Send(string line)
        {
            m_Socket.Send(Encoding.UTF8.GetBytes(line + LineEnd));
        }

        /// <summary>Sends a line announcing a chunk ("... +length") with the chunk, in one write.</summary>
        public void Send(string line, byte[] chunk)
        {
            byte[] head = Encoding.UTF8.GetBytes(line + " +" + chunk.Length + LineEnd);
            byte[] all = new byte[head.Length + chunk.Length];
            head.CopyTo(all, 0);
            chunk.CopyTo(all, head.Length);
            m_Socket.Send(all);
        }

        /// <summary>Sends bytes as they are (a chunk, or a part of one).</summary>
        public void Send(byte[] data)
        {
            m_Socket.Send(data);
        }

        /// <summary>Takes the first received line that matches, waiting up to 10 s for it.</summary>
        public string Take(Func<string, bool> match, string what)
        {
            var until = DateTime.UtcNow.AddSeconds(10);
            lock (m_Lines)
            {
                while (true)
                {
                    int index = m_Lines.FindIndex(l => match(l));
                    if (index >= 0)
                    {
                        string line = m_Lines[index];
                        m_Lines.RemoveAt(index);
                        return line;
                    }
                    var left = until - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                        throw new TimeoutException("No " + what + "; received: " + string.Join(" | ", m_Lines));
                    Monitor.Wait(m_Lines, left);
                }
            }
        }

        /// <summary>The first received line that starts with prefix.</summary>
        public string Next(string prefix)
        {
            return Take(l => l.StartsWith(prefix, StringComparison.Ordinal), "line starting with '" + prefix + "'");
        }

        /// <summary>Sends a request and returns its reply (the first line that is no event).</summary>
        public string Ask(string line)
        {
            Send(line);
            return Take(l => !l.StartsWith("event ", StringComparison.Ordinal), "reply to '" + line + "'");
        }

        public void Dispose()
        {
            m_Socket.Close();
        }
    }
}
