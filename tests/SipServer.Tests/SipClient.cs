using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using ZalriRex.ApplicationServer;

namespace SipServer.Tests
{
    /// <summary>A SIP message as read off the wire: first line, headers (first value of each), body.</summary>
    public sealed class SipReply
    {
        public string FirstLine;
        public int Status;
        public string Body = string.Empty;
        public readonly Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public readonly List<string> Lines = new List<string>();

        public string this[string name] { get { string v; return Headers.TryGetValue(name, out v) ? v : null; } }

        public static SipReply Parse(string text)
        {
            SipReply reply = new SipReply();
            int split = text.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            string head = split < 0 ? text : text.Substring(0, split);
            if (split >= 0) reply.Body = text.Substring(split + 4);
            string[] lines = head.Split(new[] { "\r\n" }, StringSplitOptions.None);
            reply.FirstLine = lines[0];
            if (reply.FirstLine.StartsWith("SIP/2.0 ")) reply.Status = int.Parse(reply.FirstLine.Substring(8, 3));
            for (int i = 1; i < lines.Length; i++)
            {
                reply.Lines.Add(lines[i]);
                int colon = lines[i].IndexOf(':');
                if (colon > 0 && !reply.Headers.ContainsKey(lines[i].Substring(0, colon).Trim()))
                    reply.Headers[lines[i].Substring(0, colon).Trim()] = lines[i].Substring(colon + 1).Trim();
            }
            return reply;
        }
    }

    /// <summary>A UDP SIP user agent on a free loopback port, writing requests as a phone does.</summary>
    public sealed class SipClient : IDisposable
    {
        private readonly UdpClient m_Udp;
        private readonly IPEndPoint m_Server;
        private int m_Sequence;

        public SipClient(int serverPort)
        {
            m_Udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            m_Server = new IPEndPoint(IPAddress.Loopback, serverPort);
        }

        public int Port { get { return ((IPEndPoint)m_Udp.Client.LocalEndPoint).Port; } }

        public string ServerUri { get { return "sip:127.0.0.1:" + m_Server.Port; } }

        public void Send(string message)
        {
            byte[] data = Encoding.UTF8.GetBytes(message);
            m_Udp.Send(data, data.Length, m_Server);
        }

        /// <summary>The next message within the timeout, or null.</summary>
        public SipReply Receive(int milliseconds)
        {
            m_Udp.Client.ReceiveTimeout = milliseconds;
            try
            {
                IPEndPoint from = null;
                return SipReply.Parse(Encoding.UTF8.GetString(m_Udp.Receive(ref from)));
            }
            catch (SocketException)
            {
                return null;
            }
        }

        /// <summary>The next final (or non-100) response, skipping 100 Trying.</summary>
        public SipReply ReceiveResponse(int milliseconds = 30000)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (DateTime.UtcNow < end)
            {
                SipReply reply = Receive((int)Math.Max(1, (end - DateTime.UtcNow).TotalMilliseconds));
                if (reply == null) return null;
                if (reply.Status != 100) return reply;
            }
            return null;
        }

        /// <summary>A REGISTER of user with the given Via sent-by (this socket's address by default).</summary>
        public string Register(string user, string callId, int cseq, string expires, string authorization = null, string viaSentBy = null, string branch = null, bool contact = true, bool rport = true)
        {
            return "REGISTER " + ServerUri + " SIP/2.0\r\n" +
                "Via: SIP/2.0/UDP " + (viaSentBy ?? "127.0.0.1:" + Port) + ";branch=" + (branch ?? "z9hG4bK" + Guid.NewGuid().ToString("N")) + (rport ? ";rport" : string.Empty) + "\r\n" +
                "From: <sip:" + user + "@127.0.0.1>;tag=" + callId.Substring(0, 8) + "\r\n" +
                "To: <sip:" + user + "@127.0.0.1>\r\n" +
                "Call-ID: " + callId + "\r\n" +
                "CSeq: " + cseq + " REGISTER\r\n" +
                (contact ? "Contact: <sip:" + user + "@127.0.0.1:" + Port + ">\r\n" : string.Empty) +
                (expires == null ? string.Empty : "Expires: " + expires + "\r\n") +
                (authorization == null ? string.Empty : "Authorization: " + authorization + "\r\n") +
                "Max-Forwards: 70\r\nContent-Length: 0\r\n\r\n";
        }

        /// <summary>
        /// REGISTERs user: the first request draws the 401, the second answers its challenge with
        /// the password; the answer to the second is returned.
        /// </summary>
        public SipReply RegisterWithDigest(string user, string password, string expires, string callId = null, bool contact = true)
        {
            callId = callId ?? Guid.NewGuid().ToString("N");
            Send(Register(user, callId, ++m_Sequence, expires, contact: contact));
            SipReply challenge = ReceiveResponse();
            if (challenge == null || challenge.Status != 401) return challenge;
            Send(Register(user, callId, ++m_Sequence, expires, Authorization(challenge, password), contact: contact));
            return ReceiveResponse();
        }

        /// <summary>The Authorization answering a 401's challenge for a REGISTER.</summary>
        public string Authorization(SipReply challenge, string password)
        {
            return LegacyDigestAuthentication.GetClientAuthentication("REGISTER", ServerUri,
                challenge["WWW-Authenticate"], new NetworkCredential(SipServerFixture.User, password));
        }

        public void Dispose()
        {
            m_Udp.Close();
        }
    }
}
