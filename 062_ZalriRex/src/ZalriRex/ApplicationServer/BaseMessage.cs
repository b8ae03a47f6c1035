using System;
using System.IO;
using System.Text;
using System.Threading;
using ZalriRex.ApplicationServer.Configuration;

namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// A message received on a client channel, or made to answer one. The channel creates it
    /// (with the protocol settings as domain type provider) from the first line and hands it the
    /// bytes through ProcessData: the first line goes to ParseQuery, each header line to
    /// AddHeader; after the blank line SetHeadersReceived runs. When a body follows,
    /// AcceptBodyTransfer decides whether it is taken; SetCompleted runs once the whole message is
    /// in (the body by Content-Length or in chunks).
    /// </summary>
    public abstract class BaseMessage : BasePacket, IHttpRequest, IDomainTypeProvider
    {
        private enum ParseState { FirstLine, Headers, Body, ChunkSize, ChunkData, ChunkEnd, Trailer, Done, Discard }

        private const int MaxHeaderBytes = 65536;

        protected IDomainTypeProvider m_DomainTypeProvider;
        protected string m_UserName;
        protected bool m_SessionLess;
        protected bool m_IsEventRequest;
        protected bool m_IsAsync;

        private ParseState m_State = ParseState.FirstLine;
        private readonly MemoryStream m_Line = new MemoryStream();
        private string m_LastHeaderName;
        private long m_BodyRemaining;
        private bool m_BodyAccepted;
        private Stream m_TempFile;
        private volatile bool m_Completed;
        private readonly ManualResetEvent m_CompletedEvent = new ManualResetEvent(false);

        protected BaseMessage(IClientChannel clientChannel, IDomainTypeProvider domainTypeProvider)
        {
            // A message made from a request (its domain type provider) without a channel of its own
            // keeps the request's channel, so an answer can go back on the connection it came in on.
            m_ClientChannel = clientChannel ?? (domainTypeProvider is BaseMessage ? ((BaseMessage)domainTypeProvider).ClientChannel : null);
            m_DomainTypeProvider = domainTypeProvider;
        }

        /// <summary>
        /// A message answering request, on the given channel.
        /// </summary>
        protected BaseMessage(IClientChannel clientChannel, BaseMessage request)
            : this(clientChannel, (IDomainTypeProvider)request)
        {
            if (request != null)
            {
                OriginValidation = request.OriginValidation;
                m_Host = request.m_Host;
            }
        }

        protected BaseMessage(IClientChannel clientChannel, IHttpSession session, BaseMessage request)
            : this(clientChannel, request)
        {
            m_Session = session;
        }

        /// <summary>
        /// The domain type of the protocol the message came in on (empty when none).
        /// </summary>
        public string DomainType
        {
            get { return m_DomainTypeProvider == null ? null : m_DomainTypeProvider.DomainType; }
        }

        /// <summary>
        /// The protocol settings the message came in on.
        /// </summary>
        public ProtocolSettings ProtocolSettings
        {
            get
            {
                ProtocolSettings settings = m_DomainTypeProvider as ProtocolSettings;
                if (settings == null && m_DomainTypeProvider is BaseMessage) return ((BaseMessage)m_DomainTypeProvider).ProtocolSettings;
                return settings;
            }
        }

        /// <summary>
        /// The origin entry (source element of the protocol) that let the sender in, or null.
        /// </summary>
        public OriginValidation OriginValidation { get; internal set; }

        /// <summary>
        /// The application that processes the request, once known.
        /// </summary>
        public IApplication Application { get; set; }

        public IUserCredentials User { get; set; }

        public string UserName { get { return m_UserName; } }

        public bool SessionLess { get { return m_SessionLess; } }

        /// <summary>
        /// True once the whole message is received.
        /// </summary>
        public bool Completed { get { return m_Completed; } }

        public virtual IHttpResponse Response { get { return null; } }

        public bool IsAsync { get { return m_IsAsync; } }

        public bool IsEventRequest { get { return m_IsEventRequest; } }

        /// <summary>
        /// Marks the request as answered later (an event request is a long poll for session
        /// events).
        /// </summary>
        public virtual void SetAsync(bool eventRequest)
        {
            m_IsAsync = true;
            m_IsEventRequest = eventRequest;
        }

        private TimeSpan m_Timeout;

        TimeSpan IHttpRequest.Timeout { get { return m_Timeout; } set { m_Timeout = value; } }

        public bool WaitForCompletion(int timeout)
        {
            if (m_Completed) return true;
            m_CompletedEvent.WaitOne(timeout < 0 ? Timeout.Infinite : timeout);
            return m_Completed;
        }

        /// <summary>
        /// Answers with the status code and, when given, a body.
        /// </summary>
        public virtual void Reject(int statusCode)
        {
            Reject(statusCode, null);
        }

        public virtual void Reject(int statusCode, string body)
        {
            IHttpResponse response = Response;
            if (response == null) throw new NotSupportedException("No response for a " + GetType().Name);
            response.SendError(statusCode, body);
        }

        /// <summary>
        /// Answers 302 with the location to go to.
        /// </summary>
        public virtual void Redirect(string location)
        {
            IHttpResponse response = Response;
            if (response == null) throw new NotSupportedException("No response for a " + GetType().Name);
            response.Headers.Set(new HttpHeader("Location", location));
            response.SendError(302);
        }

        /// <summary>
        /// Reads the first line: "VERB URL PROTOCOL" for a request, "PROTOCOL CODE REASON" for an
        /// answer.
        /// </summary>
        protected virtual void ParseQuery(string rawQuery)
        {
            string[] parts = rawQuery.Split(new char[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length > 0 && parts[0].IndexOf('/') > 0)
            {
                int code;
                m_IsResponse = true;
                m_Protocol = parts[0];
                if (parts.Length > 1 && int.TryParse(parts[1], out code)) m_StatusCode = code;
            }
            else
            {
                m_Verb = parts.Length > 0 ? parts[0] : string.Empty;
                m_RawURL = parts.Length > 1 ? parts[1] : string.Empty;
                m_Protocol = parts.Length > 2 ? parts[2] : string.Empty;
            }
        }

        /// <summary>
        /// Runs after the blank line ending the headers: takes the host, the cookies and the
        /// session cookie.
        /// </summary>
        protected virtual void SetHeadersReceived()
        {
            IHttpHeader host = m_Headers["host"];
            if (host != null) m_Host = host.Value.Trim();
            IHttpHeader cookie = m_Headers["cookie"];
            if (cookie != null)
            {
                for (int i = 0; i < cookie.Count; i++) m_Cookies.Parse(cookie[i].Value);
                IHttpCookie session = m_Cookies[SessionCookieName];
                if (session != null && !string.IsNullOrEmpty(session.CookieValue) && session.CookieValue != "\"\"") m_SessionID = session.CookieValue;
            }
        }

        /// <summary>
        /// Decides, once the headers are in, whether the body is received; false drops it and
        /// closes a connection.
        /// </summary>
        protected virtual bool AcceptBodyTransfer()
        {
            return true;
        }

        /// <summary>
        /// Runs once the whole message is received.
        /// </summary>
        protected virtual void SetCompleted()
        {
            m_Completed = true;
            m_CompletedEvent.Set();
        }

        public override void SetRawData(byte[] buffer, int offset, int count)
        {
            ProcessData(buffer, offset, count);
        }

        /// <summary>
        /// Takes received bytes; returns how many belong to this message (the rest starts the next
        /// one).
        /// </summary>
        public int ProcessData(byte[] buffer, int offset, int count)
        {
            int start = offset;
            int end = offset + count;
            while (offset < end && m_State != ParseState.Done)
            {
                switch (m_State)
                {
                    case ParseState.FirstLine:
                    case ParseState.Headers:
                    case ParseState.ChunkSize:
                    case ParseState.ChunkEnd:
                    case ParseState.Trailer:
                        string line;
                        offset = ReadLine(buffer, offset, end, out line);
                        if (line != null) ProcessLine(line, buffer, ref offset, end);
                        break;
                    case ParseState.Body:
                    case ParseState.ChunkData:
                        int n = (int)Math.Min(m_BodyRemaining, end - offset);
                        StoreBody(buffer, offset, n);
                        offset += n;
                        m_BodyRemaining -= n;
                        if (m_BodyRemaining == 0)
                        {
                            if (m_State == ParseState.Body) Complete();
                            else m_State = ParseState.ChunkEnd;
                        }
                        break;
                    case ParseState.Discard:
                        return count;
                }
            }
            return offset - start;
        }

        /// <summary>
        /// True while the message waits for more bytes.
        /// </summary>
        public bool Receiving
        {
            get { return m_State != ParseState.Done && m_State != ParseState.Discard; }
        }

        /// <summary>
        /// True once the headers are in and the body (if any) was refused.
        /// </summary>
        public bool Refused
        {
            get { return m_State == ParseState.Discard; }
        }

        private int ReadLine(byte[] buffer, int offset, int end, out string line)
        {
            line = null;
            while (offset < end)
            {
                byte b = buffer[offset++];
                if (b == (byte)'\n')
                {
                    byte[] data = m_Line.GetBuffer();
                    int length = (int)m_Line.Length;
                    if (length > 0 && data[length - 1] == (byte)'\r') length--;
                    line = Encoding.UTF8.GetString(data, 0, length);
                    m_Line.SetLength(0);
                    return offset;
                }
                m_Line.WriteByte(b);
                if (m_Line.Length > MaxHeaderBytes) throw new InvalidDataException("Header line too long");
            }
            return offset;
        }

        private void ProcessLine(string line, byte[] buffer, ref int offset, int end)
        {
            switch (m_State)
            {
                case ParseState.FirstLine:
                    if (line.Length == 0) return;
                    m_RawQuery = line;
                    ParseQuery(line);
                    m_State = ParseState.Headers;
                    return;
                case ParseState.Headers:
                    if (line.Length == 0)
                    {
                        EndOfHeaders(buffer, ref offset, end);
                        return;
                    }
                    if ((line[0] == ' ' || line[0] == '\t') && m_LastHeaderName != null)
                    {
                        IHttpHeader previous = m_Headers[m_LastHeaderName];
                        if (previous != null && previous.Count > 0)
                        {
                            previous[previous.Count - 1].Value += " " + line.Trim();
                            return;
                        }
                    }
                    int colon = line.IndexOf(':');
                    if (colon <= 0) return;
                    m_LastHeaderName = line.Substring(0, colon).Trim();
                    AddHeader(m_LastHeaderName, line.Substring(colon + 1).Trim());
                    return;
                case ParseState.ChunkSize:
                    string size = line.Split(';')[0].Trim();
                    if (size.Length == 0) return;
                    m_BodyRemaining = Convert.ToInt64(size, 16);
                    m_State = m_BodyRemaining == 0 ? ParseState.Trailer : ParseState.ChunkData;
                    return;
                case ParseState.ChunkEnd:
                    m_State = ParseState.ChunkSize;
                    return;
                case ParseState.Trailer:
                    if (line.Length == 0) Complete();
                    return;
            }
        }

        private void EndOfHeaders(byte[] buffer, ref int offset, int end)
        {
            IHttpHeader transferEncoding = m_Headers["transfer-encoding"];
            bool chunked = transferEncoding != null && transferEncoding.Value.IndexOf("chunked", StringComparison.OrdinalIgnoreCase) >= 0;
            long length = 0;
            IHttpHeader contentLength = ContentLength;
            if (contentLength != null && !chunked) long.TryParse(contentLength.Value, out length);
            if (!chunked && length <= 0)
            {
                m_State = ParseState.Done;
                m_Completed = true;
                SetHeadersReceived();
                SetCompleted();
                return;
            }
            // A body that is already here in full is stored before the headers are handed on, so
            // a handler that reads the body at once finds it.
            if (!chunked && end - offset >= length)
            {
                m_RawDataBuffer = new byte[length];
                Buffer.BlockCopy(buffer, offset, m_RawDataBuffer, 0, (int)length);
                m_RawDataBufferPos = (int)length;
                m_Completed = true;
            }
            else if (!chunked)
            {
                m_RawDataBuffer = new byte[length];
            }
            SetHeadersReceived();
            if (!AcceptBodyTransfer())
            {
                m_State = ParseState.Discard;
                m_Completed = false;
                return;
            }
            m_BodyAccepted = true;
            if (UseTempFile) OpenTempFile();
            if (m_Completed && !chunked)
            {
                // The body was taken above.
                if (m_TempFile != null) m_TempFile.Write(m_RawDataBuffer, 0, (int)length);
                offset += (int)length;
                Complete();
                return;
            }
            m_BodyRemaining = length;
            m_State = chunked ? ParseState.ChunkSize : ParseState.Body;
        }

        private void OpenTempFile()
        {
            TempFileName = Path.GetTempFileName();
            m_TempFile = new FileStream(TempFileName, FileMode.Create, FileAccess.Write, FileShare.Read);
        }

        private void StoreBody(byte[] buffer, int offset, int count)
        {
            if (count <= 0 || !m_BodyAccepted) return;
            if (m_TempFile != null)
            {
                m_TempFile.Write(buffer, offset, count);
                return;
            }
            if (m_RawDataBuffer == null || m_RawDataBufferPos + count > m_RawDataBuffer.Length)
            {
                byte[] grown = new byte[Math.Max(m_RawDataBufferPos + count, (m_RawDataBuffer == null ? 0 : m_RawDataBuffer.Length) * 2)];
                if (m_RawDataBuffer != null) Buffer.BlockCopy(m_RawDataBuffer, 0, grown, 0, m_RawDataBufferPos);
                m_RawDataBuffer = grown;
            }
            Buffer.BlockCopy(buffer, offset, m_RawDataBuffer, m_RawDataBufferPos, count);
            m_RawDataBufferPos += count;
        }

        private void Complete()
        {
            m_State = ParseState.Done;
            if (m_TempFile != null)
            {
                m_TempFile.Close();
                m_TempFile = null;
            }
            SetCompleted();
        }
    }
}
