using System;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using System.Text;
using ZalriRex.ApplicationServer.Diagnostics;

namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// A message of a text protocol in the HTTP form (HTTP, SIP, the built-in NatCheck and
    /// NetStat): a first line, header lines, a blank line and an optional body. This part holds
    /// the message and writes it out: Prepare builds the first line (PrepareQuery) and the header
    /// lines (PrepareHeaders), Send writes them with the body to the client channel.
    /// </summary>
    public abstract class BasePacket : IHttpPacket2
    {
        public const string SessionCookieName = "zalrirexhttpserversessionid";

        private static IMonitoring s_Monitoring;

        /// <summary>
        /// The server's monitoring (AppDomain data "Monitoring"), or one that discards everything.
        /// </summary>
        public static IMonitoring Monitoring
        {
            get
            {
                IMonitoring monitoring = s_Monitoring;
                if (monitoring == null)
                {
                    monitoring = AppDomain.CurrentDomain.GetData("Monitoring") as IMonitoring;
                    if (monitoring == null) return new NullMonitoring();
                    s_Monitoring = monitoring;
                }
                return monitoring;
            }
        }

        /// <summary>
        /// Product and version of the server, as sent in Server and User-Agent headers.
        /// </summary>
        public static string ServerVersion
        {
            get { return "CRAppServer/" + typeof(BasePacket).Assembly.GetName().Version; }
        }

        /// <summary>
        /// An entry of the server's HTTP table: the content type of a file extension (".html"),
        /// or the reason phrase of a status code ("404"); empty when unknown.
        /// </summary>
        public static string GetHttpString(string name)
        {
            return CRAppServer.GetHttpString(name);
        }

        protected IClientChannel m_ClientChannel;
        protected IHttpHeadersCollection m_Headers = new HttpHeaders();
        protected HttpCookies m_Cookies = new HttpCookies();
        protected IHttpSession m_Session;
        protected string m_SessionID;
        protected string m_RawQuery;
        protected string m_Verb;
        protected string m_RawURL;
        protected string m_Protocol = string.Empty;
        protected string m_Host;
        protected string m_ContentEncoding;
        protected int m_StatusCode;
        protected int m_DebugLevel;
        protected bool m_IsResponse;
        protected bool m_bChunked;
        protected bool m_bPrepared;
        protected byte[] m_RawDataBuffer;
        protected int m_RawDataBufferPos;
        protected Stream m_RawDataStream;
        protected HttpServerTransferMode m_TransferMode = HttpServerTransferMode.Default;
        protected byte[] m_HashCode;
        protected DateTime m_CreationTime = DateTime.UtcNow;
        private StringBuilder m_PrepareBuffer;
        private byte[] m_PreparedHeaders;
        private NameValueCollection m_Parameters;

        public virtual string RawURL { get { return m_RawURL; } }
        public virtual string Verb { get { return m_Verb; } }
        public virtual int StatusCode { get { return m_StatusCode; } set { m_StatusCode = value; } }
        public bool IsResponse { get { return m_IsResponse; } }
        public DateTime CreationTime { get { return m_CreationTime; } }
        public string Protocol { get { return m_Protocol; } }
        /// <summary>The host the message is addressed to (Host header, or the request URI's host for SIP).</summary>
        public string Host { get { return m_Host; } }
        public IClientChannel ClientChannel { get { return m_ClientChannel; } }
        public IHttpHeadersCollection Headers { get { return m_Headers; } }
        public IHttpCookiesCollection Cookies { get { return m_Cookies; } }
        public virtual IHttpSession Session { get { return m_Session; } set { m_Session = value; } }
        public string SessionID { get { return m_SessionID; } }
        public int DebugLevel { get { return m_DebugLevel; } set { m_DebugLevel = value; } }
        public bool DebugMode { get { return m_DebugLevel > 0; } }
        public HttpServerTransferMode TransferMode { get { return m_TransferMode; } set { m_TransferMode = value; } }
        public byte[] HashCode { get { return m_HashCode; } set { m_HashCode = value; } }
        public bool Prepared { get { return m_bPrepared; } }
        public bool Chunked { get { return m_bChunked; } }
        public Stream RawDataStream { get { return m_RawDataStream; } set { m_RawDataStream = value; } }
        public bool HandleAfterCompletion { get; set; }
        public bool UseTempFile { get; set; }
        public string TempFileName { get; protected set; }

        /// <summary>
        /// The text after '?' in the URL, empty when there is none.
        /// </summary>
        public string QueryString
        {
            get
            {
                if (m_RawURL == null) return string.Empty;
                int i = m_RawURL.IndexOf('?');
                return i < 0 ? string.Empty : m_RawURL.Substring(i + 1);
            }
        }

        /// <summary>
        /// The parameters of the query string.
        /// </summary>
        public NameValueCollection Parameters
        {
            get
            {
                if (m_Parameters == null) m_Parameters = System.Web.HttpUtility.ParseQueryString(QueryString);
                return m_Parameters;
            }
        }

        public virtual Uri Url
        {
            get
            {
                try { return new Uri("http://" + (string.IsNullOrEmpty(m_Host) ? "localhost" : m_Host) + (m_RawURL ?? "/")); }
                catch (UriFormatException) { return null; }
            }
        }

        /// <summary>
        /// The body's encoding: set explicitly, or the charset of the Content-Type header.
        /// </summary>
        public virtual string ContentEncoding
        {
            get
            {
                if (string.IsNullOrEmpty(m_ContentEncoding))
                {
                    IHttpHeader contentType = m_Headers["content-type"];
                    if (contentType != null)
                    {
                        int i = contentType.Value.IndexOf("charset=", StringComparison.OrdinalIgnoreCase);
                        if (i >= 0) return contentType.Value.Substring(i + 8).Split(';')[0].Trim().Trim('"');
                    }
                }
                return m_ContentEncoding;
            }
        }

        /// <summary>
        /// The body received or to send.
        /// </summary>
        public byte[] RawData
        {
            get
            {
                if (m_RawDataBuffer == null) return null;
                if (m_RawDataBufferPos == m_RawDataBuffer.Length) return m_RawDataBuffer;
                byte[] data = new byte[m_RawDataBufferPos];
                Buffer.BlockCopy(m_RawDataBuffer, 0, data, 0, m_RawDataBufferPos);
                return data;
            }
            set
            {
                m_RawDataBuffer = value;
                m_RawDataBufferPos = value == null ? 0 : value.Length;
            }
        }

        public IHttpCookie AddCookie(string name, string value)
        {
            return AddCookie(new HttpCookie(name, value));
        }

        public IHttpCookie AddCookie(string name, string value, string path)
        {
            return AddCookie(new HttpCookie(name, value) { Path = path });
        }

        public IHttpCookie AddCookie(string name, string value, string path, string domain)
        {
            return AddCookie(new HttpCookie(name, value) { Path = path, Domain = domain });
        }

        public IHttpCookie AddCookie(string name, string value, string path, string domain, DateTime expires)
        {
            return AddCookie(new HttpCookie(name, value) { Path = path, Domain = domain, Expires = expires });
        }

        private IHttpCookie AddCookie(HttpCookie cookie)
        {
            m_Cookies.Add(cookie);
            return cookie;
        }

        public virtual void AddHeader(string headerName, string headerValue)
        {
            m_Headers.Add(headerName, headerValue);
        }

        /// <summary>
        /// Reads a message from raw bytes (the whole message, or its first part).
        /// </summary>
        public abstract void SetRawData(byte[] buffer, int offset, int count);

        /// <summary>
        /// The Content-Length header of the message.
        /// </summary>
        protected virtual IHttpHeader ContentLength
        {
            get { return m_Headers["content-length"]; }
        }

        /// <summary>
        /// Appends one line of the first line and header block being prepared.
        /// </summary>
        protected void PrepareLine(string line)
        {
            m_PrepareBuffer.Append(line).Append("\r\n");
        }

        /// <summary>
        /// Writes the first line: a status line for an answer, a request line otherwise.
        /// </summary>
        protected virtual void PrepareQuery()
        {
            if (m_IsResponse || m_StatusCode > 0)
            {
                string reason = CRAppServer.GetHttpString(m_StatusCode);
                PrepareLine(m_Protocol + " " + m_StatusCode + (string.IsNullOrEmpty(reason) ? string.Empty : " " + reason));
            }
            else
            {
                PrepareLine(m_Verb + " " + m_RawURL + " " + m_Protocol);
            }
        }

        /// <summary>
        /// Writes the header lines; the body length goes in Content-Length, or the body is sent
        /// in chunks.
        /// </summary>
        protected virtual void PrepareHeaders()
        {
            if (m_bChunked)
            {
                m_Headers.Remove("content-length");
                m_Headers.Set(new HttpHeader("Transfer-Encoding", "chunked"));
            }
            else if (m_IsResponse || m_StatusCode > 0 || BodyLength > 0)
            {
                // A length set without a body is kept: the answer to HEAD gives the length of
                // what GET would send.
                if (BodyLength > 0 || m_Headers["content-length"] == null)
                    m_Headers.Set(new HttpHeader("Content-Length", BodyLength.ToString()));
            }
            if (m_StatusCode > 0 && m_Headers["server"] == null) m_Headers.Add("Server", ServerVersion);
            for (int i = 0; i < m_Headers.Count; i++)
            {
                PrepareLine(m_Headers[i].Name + ": " + m_Headers[i].Value);
            }
            if (m_StatusCode > 0)
            {
                foreach (IHttpCookie cookie in m_Cookies.Values) PrepareLine("Set-Cookie: " + cookie.Value);
            }
        }

        private long BodyLength
        {
            get
            {
                if (m_RawDataStream != null)
                {
                    try { return m_RawDataStream.Length - m_RawDataStream.Position; }
                    catch (NotSupportedException) { return 0; }
                }
                return m_RawDataBuffer == null ? 0 : m_RawDataBufferPos;
            }
        }

        /// <summary>
        /// Builds the first line and the header block once; later calls do nothing.
        /// </summary>
        public virtual void Prepare()
        {
            lock (this)
            {
                if (m_bPrepared) return;
                m_PrepareBuffer = new StringBuilder(512);
                PrepareQuery();
                PrepareHeaders();
                PrepareLine(string.Empty);
                m_PreparedHeaders = Encoding.UTF8.GetBytes(m_PrepareBuffer.ToString());
                m_PrepareBuffer = null;
                m_bPrepared = true;
            }
        }

        public virtual void Send()
        {
            Prepare();
            SendPrepared();
        }

        /// <summary>
        /// Writes the prepared message and its body to the channel; a connectionless channel gets
        /// it in one datagram.
        /// </summary>
        public virtual void SendPrepared()
        {
            IClientChannel channel = m_ClientChannel;
            if (channel == null) throw new InvalidOperationException("No client channel to send on");
            byte[] headers = m_PreparedHeaders;
            if (m_bChunked) return;
            if (m_RawDataStream != null)
            {
                try
                {
                    if (channel.ConnectionLess)
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            ms.Write(headers, 0, headers.Length);
                            m_RawDataStream.CopyTo(ms);
                            channel.Send(ms.GetBuffer(), 0, (int)ms.Length);
                        }
                    }
                    else
                    {
                        channel.Send(headers, 0, headers.Length);
                        byte[] block = new byte[8192];
                        int read;
                        while ((read = m_RawDataStream.Read(block, 0, block.Length)) > 0) channel.Send(block, 0, read);
                    }
                }
                finally
                {
                    m_RawDataStream.Close();
                    m_RawDataStream = null;
                }
                return;
            }
            int bodyLength = m_RawDataBuffer == null ? 0 : m_RawDataBufferPos;
            byte[] message = new byte[headers.Length + bodyLength];
            Buffer.BlockCopy(headers, 0, message, 0, headers.Length);
            if (bodyLength > 0) Buffer.BlockCopy(m_RawDataBuffer, 0, message, headers.Length, bodyLength);
            channel.Send(message, 0, message.Length);
        }

        /// <summary>
        /// Switches to a chunked body and sends the first line and headers at once; the body then
        /// goes out through SendChunk and ends with SendChunkTrailer.
        /// </summary>
        protected void PrepareChunked()
        {
            m_bChunked = true;
            m_TransferMode = HttpServerTransferMode.Chunked;
            Prepare();
            m_ClientChannel.Send(m_PreparedHeaders, 0, m_PreparedHeaders.Length);
        }

        public void SendChunk(byte[] buffer, int offset, int count)
        {
            if (count <= 0) return;
            byte[] size = Encoding.ASCII.GetBytes(count.ToString("X") + "\r\n");
            byte[] chunk = new byte[size.Length + count + 2];
            Buffer.BlockCopy(size, 0, chunk, 0, size.Length);
            Buffer.BlockCopy(buffer, offset, chunk, size.Length, count);
            chunk[chunk.Length - 2] = (byte)'\r';
            chunk[chunk.Length - 1] = (byte)'\n';
            m_ClientChannel.Send(chunk, 0, chunk.Length);
        }

        /// <summary>
        /// Sends the buffer's content as one chunk and gives the buffer back to the channel.
        /// </summary>
        public void SendChunk(AsyncBuffer buffer)
        {
            try
            {
                SendChunk(buffer.Data, 0, buffer.Count);
            }
            finally
            {
                IClientChannel2 channel2 = m_ClientChannel as IClientChannel2;
                if (channel2 != null) channel2.PushAsyncBuffer(buffer);
            }
        }

        public void SendChunkTrailer()
        {
            byte[] trailer = Encoding.ASCII.GetBytes("0\r\n\r\n");
            m_ClientChannel.Send(trailer, 0, trailer.Length);
        }
    }
}
