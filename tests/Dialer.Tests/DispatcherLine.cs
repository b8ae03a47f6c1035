using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading;

namespace Dialer.Tests
{
    /// <summary>
    /// A client of the dispatcher's TCP line protocol: requests, triggers whose parameter is a
    /// serialized object ("+N" then the bytes), and the events pushed to its sink, with their
    /// serialized values ("=base64") read back.
    /// </summary>
    sealed class DispatcherLine : IDisposable
    {
        public sealed class Event
        {
            public string ItemId, Key;
            public object Value;
        }

        readonly Socket m_Socket;
        readonly List<string> m_Lines = new List<string>();
        readonly StringBuilder m_Pending = new StringBuilder();

        public DispatcherLine(int port)
        {
            m_Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            m_Socket.Connect(new IPEndPoint(IPAddress.Loopback, port));
            new Thread(Read) { IsBackground = true }.Start();
        }

        void Read()
        {
            byte[] buffer = new byte[65536];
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

        string Take(Func<string, bool> match, int milliseconds)
        {
            DateTime until = DateTime.UtcNow.AddMilliseconds(milliseconds);
            lock (m_Lines)
                while (true)
                {
                    int index = m_Lines.FindIndex(l => match(l));
                    if (index >= 0)
                    {
                        string line = m_Lines[index];
                        m_Lines.RemoveAt(index);
                        return line;
                    }
                    TimeSpan left = until - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                        return null;
                    Monitor.Wait(m_Lines, left);
                }
        }

        public string Ask(string line)
        {
            m_Socket.Send(Encoding.UTF8.GetBytes(line + "\r\n"));
            return Take(l => !l.StartsWith("event ", StringComparison.Ordinal), 60000);
        }

        /// <summary>A trigger whose parameter is the serialized value.</summary>
        public string Trigger(string itemType, string itemId, string trigger, object value)
        {
            MemoryStream data = new MemoryStream();
            new BinaryFormatter().Serialize(data, value);
            // The server reads the bytes from what came with the line: one send.
            byte[] head = Encoding.UTF8.GetBytes(string.Format("trigger {0} {1} {2} +{3}\r\n", itemType, itemId, trigger, data.Length));
            byte[] packet = new byte[head.Length + data.Length];
            head.CopyTo(packet, 0);
            data.ToArray().CopyTo(packet, head.Length);
            m_Socket.Send(packet);
            return Take(l => l.StartsWith("result ", StringComparison.Ordinal), 60000);
        }

        /// <summary>The next pushed event with that key that the filter takes (null after the timeout).</summary>
        public Event Next(string key, int milliseconds, Func<Event, bool> filter = null)
        {
            Event found = null;
            Take(l =>
            {
                string[] parts = l.Split(new char[] { ' ' }, 4);
                if (!l.StartsWith("event ", StringComparison.Ordinal) || parts.Length < 3 || parts[2] != key)
                    return false;
                Event e = new Event { ItemId = parts[1].Split(':')[3], Key = parts[2] };
                if (parts.Length > 3 && parts[3].StartsWith("="))
                    e.Value = new BinaryFormatter().Deserialize(new MemoryStream(Convert.FromBase64String(parts[3].Substring(1))));
                else if (parts.Length > 3)
                    e.Value = parts[3];
                if (filter != null && !filter(e))
                    return false;
                found = e;
                return true;
            }, milliseconds);
            return found;
        }

        /// <summary>The next dial request ("@@RequestDial") for an activity (null after the timeout).</summary>
        public Event NextDial(string activity, int milliseconds)
        {
            return Next("@@RequestDial", milliseconds, e => e.Value is object[] && (string)((object[])e.Value)[3] == activity);
        }

        /// <summary>Agents added to the dispatcher and available for voice ("@@Available").</summary>
        public void Ready(params string[] agents)
        {
            foreach (string agent in agents)
            {
                Ask("add Agent " + agent);
                string result = Trigger("Agent", agent, "@@Available", new ZalriRex.Dispatcher.AgentMediaAvailability[] { new ZalriRex.Dispatcher.AgentMediaAvailability(ZalriRex.MediaType.Voice, true, true, 0) });
                if (result == null || !result.StartsWith("result True", StringComparison.Ordinal))
                    throw new InvalidOperationException("@@Available of " + agent + ": " + result);
            }
        }

        /// <summary>The controller's end of a dial ("@@DialingProgress": ended, for that reason).</summary>
        public void Ended(string dialId, string reason)
        {
            string result = Trigger("Call", dialId, "@@DialingProgress", new string[] { "Undialed", reason, null });
            if (result == null || !result.StartsWith("result True", StringComparison.Ordinal))
                throw new InvalidOperationException("@@DialingProgress of " + dialId + ": " + result);
        }

        public void Dispose()
        {
            m_Socket.Close();
        }
    }
}
