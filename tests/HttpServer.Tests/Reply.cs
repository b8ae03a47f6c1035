using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace HttpServer.Tests
{
    /// <summary>
    /// An HTTP answer as it came off the wire: status, headers (last value of each name) and body.
    /// </summary>
    public sealed class Reply
    {
        public int Status;
        public readonly Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public string Body = string.Empty;

        public string this[string header]
        {
            get { string value; return Headers.TryGetValue(header, out value) ? value : null; }
        }

        /// <summary>
        /// The session id the answer sets in its cookie, or null.
        /// </summary>
        public string SessionCookie
        {
            get
            {
                string cookie = this["Set-Cookie"];
                if (cookie == null || !cookie.StartsWith("zalrirexhttpserversessionid=")) return null;
                return cookie.Substring(28).Split(';')[0];
            }
        }

        /// <summary>
        /// The answer held in data, or null while it is not complete (bodyless: an answer to HEAD).
        /// </summary>
        public static Reply Parse(byte[] data, int length, bool bodyless)
        {
            string text = Encoding.UTF8.GetString(data, 0, length);
            int end = text.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            if (end < 0) return null;
            Reply reply = new Reply();
            string[] lines = text.Substring(0, end).Split(new[] { "\r\n" }, StringSplitOptions.None);
            reply.Status = int.Parse(lines[0].Split(' ')[1]);
            for (int i = 1; i < lines.Length; i++)
            {
                int colon = lines[i].IndexOf(':');
                reply.Headers[lines[i].Substring(0, colon).Trim()] = lines[i].Substring(colon + 1).Trim();
            }
            string body = text.Substring(end + 4);
            if (bodyless) return reply;
            if ("chunked".Equals(reply["Transfer-Encoding"], StringComparison.OrdinalIgnoreCase))
            {
                if (!body.EndsWith("0\r\n\r\n", StringComparison.Ordinal)) return null;
                StringBuilder sb = new StringBuilder();
                int pos = 0;
                while (true)
                {
                    int eol = body.IndexOf("\r\n", pos, StringComparison.Ordinal);
                    int size = Convert.ToInt32(body.Substring(pos, eol - pos), 16);
                    if (size == 0) break;
                    sb.Append(body, eol + 2, size);
                    pos = eol + 2 + size + 2;
                }
                reply.Body = sb.ToString();
                return reply;
            }
            int contentLength = reply["Content-Length"] == null ? 0 : int.Parse(reply["Content-Length"]);
            if (Encoding.UTF8.GetByteCount(body) < contentLength) return null;
            reply.Body = body;
            return reply;
        }

        /// <summary>
        /// Sends a request on a new connection to the port and reads its answer.
        /// </summary>
        public static Reply Exchange(int port, string request, byte[] body = null)
        {
            using (TcpClient client = new TcpClient())
            {
                client.Connect(IPAddress.Loopback, port);
                client.ReceiveTimeout = 30000;
                NetworkStream stream = client.GetStream();
                byte[] head = Encoding.UTF8.GetBytes(request);
                stream.Write(head, 0, head.Length);
                if (body != null) stream.Write(body, 0, body.Length);
                MemoryStream answer = new MemoryStream();
                byte[] buffer = new byte[8192];
                bool bodyless = request.StartsWith("HEAD ", StringComparison.Ordinal);
                while (true)
                {
                    Reply reply = Parse(answer.GetBuffer(), (int)answer.Length, bodyless);
                    if (reply != null) return reply;
                    int read = stream.Read(buffer, 0, buffer.Length);
                    if (read <= 0) throw new IOException("Connection closed before a whole answer: " + Encoding.UTF8.GetString(answer.ToArray()));
                    answer.Write(buffer, 0, read);
                }
            }
        }

        /// <summary>
        /// The text of a request: first line, Host, the extra header lines and the length of the body.
        /// </summary>
        public static string Request(string verb, string path, string host, int bodyLength, params string[] headers)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(verb).Append(' ').Append(path).Append(" HTTP/1.1\r\nHost: ").Append(host).Append("\r\n");
            foreach (string header in headers) sb.Append(header).Append("\r\n");
            if (bodyLength > 0) sb.Append("Content-Length: ").Append(bodyLength).Append("\r\n");
            return sb.Append("\r\n").ToString();
        }
    }
}
