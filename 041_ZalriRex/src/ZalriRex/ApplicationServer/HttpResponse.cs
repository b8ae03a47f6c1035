/*
 * Builds and sends an HTTP response, either from a whole body given at once (text, file, byte
 * buffer or error) or through a stream handed to the caller. The Send* methods fill the inherited
 * raw-data buffer or stream, then call Prepare and Send. GetResponseStream instead returns either
 * a buffering stream that sends on flush or close, or a chunked stream that emits chunks as data
 * arrives, optionally wrapped in gzip or deflate per the request's Accept-Encoding. Send keeps
 * responses on one connection in request order through the queue in the channel's
 * HttpClientChannelState, and SendDirect closes HTTP/1.0 connections after writing.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;

using ZalriRex.ApplicationServer.Applications;
using ZalriRex.ApplicationServer.Configuration;
using ZalriRex.ApplicationServer.Diagnostics;

namespace A
{
    internal class     AssemblyInfoAttribute : System.Attribute   {     public AssemblyInfoAttribute (string  str)         {         }   
}
}

namespace ZalriRex.ApplicationServer
{
    public class HttpResponse : BaseMessage, IHttpResponse
    {
        /// <summary>
        /// Null for responses made without a request; Send then skips the per-connection ordering
        /// and sends directly.
        /// </summary>
        protected HttpRequest m_Request = null;

        /************************************************************
         *  Constructors
        */
        public HttpResponse(IClientChannel clientChannel, IDomainTypeProvider domainTypeProvider)
            : base(clientChannel, domainTypeProvider)
        {
            // Without a request there is no protocol to echo, so HTTP/1.1 and status 200 are the
            // defaults.
            m_Protocol = "HTTP/1.1";
            StatusCode = 200; //'OK'
        }

        public HttpResponse(HttpRequest request)
          : base(request.ClientChannel, request.Session, request)
        {
            // Echoes the request's protocol, which SendDirect checks to decide whether to
            // disconnect after writing.
            m_Protocol = request.Protocol;
            StatusCode = 200; //'OK'
            m_Request = request;
            m_Session = request.Session;
            m_SessionID = request.SessionID;
            m_DebugLevel = request.DebugLevel;
        }

        /// <summary>
        /// Same as the request constructor, but with a status given by the caller.
        /// </summary>
        public HttpResponse(HttpRequest request, int statusCode)
          : base(request.ClientChannel, request.Session, request)
        {
            m_Protocol = request.Protocol;
            StatusCode = statusCode;
            m_Request = request;
            m_Session = request.Session;
            m_SessionID = request.SessionID;
        }

        public IHttpRequest Request { get { return m_Request; } }

        /// <summary>
        /// Uses the response's current chunked flag and never compresses.
        /// </summary>
        public Stream GetResponseStream()
        {
            return GetResponseStream(m_bChunked, false);
        }

        public Stream GetResponseStream(bool chunked, bool compressed)
        {
            // A prepared response already has its headers and body fixed, so streaming into it is
            // refused.
            if (m_bPrepared)
                throw new InvalidOperationException("Cannot stream a prepared response");
            if (chunked)
            {
                Stream body = null;
                // Channels that implement IClientChannel2 get the stream that writes into the
                // channel's own async buffers; others get the stream that joins writes into chunks
                // of up to 1000 bytes.
                if (m_ClientChannel is IClientChannel2)
                    body = new HttpChunkedResponseStream2(this);
                else
                    body = new HttpChunkedResponseStream(this);
                // The first token equal to gzip or deflate, in the order the client lists them,
                // picks the encoder and the Content-Encoding header. Tokens are split on spaces,
                // tabs and commas, so an entry with parameters such as gzip;q=1 matches neither
                // and the body stays uncompressed. Example: "deflate, gzip" picks deflate.
                if (compressed)
                    if (Request != null)
                        if (Request.Headers["accept-encoding"] != null)
                            foreach (string encoding in Request.Headers["accept-encoding"].Value.Split(new char[] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries))
                                if (encoding.Equals("gzip", StringComparison.OrdinalIgnoreCase))
                                {
                                    // The encoder owns the chunk stream (leaveOpen is false), so
                                    // closing the encoder also closes the chunk stream, which
                                    // writes the trailer.
                                    body = new System.IO.Compression.GZipStream(body, System.IO.Compression.CompressionMode.Compress, false);
                                    m_Headers.Set(new HttpHeader("Content-Encoding", "gzip"));
                                    break;
                                }
                                else if (encoding.Equals("deflate", StringComparison.OrdinalIgnoreCase))
                                {
                                    body = new System.IO.Compression.DeflateStream(body, System.IO.Compression.CompressionMode.Compress, false);
                                    m_Headers.Set(new HttpHeader("Content-Encoding", "deflate"));
                                    break;
                                }
                // Called after the Content-Encoding header is chosen, so that header is in place
                // when the chunked response is prepared.
                PrepareChunked();
                if (body == null)
                    body = new HttpChunkedResponseStream(this);
                return body;
            }
            else
            {
                Stream body = null;
                if (compressed)
                    if (Request != null)
                        if (Request.Headers["accept-encoding"] != null)
                            foreach (string encoding in Request.Headers["accept-encoding"].Value.Split(new char[] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries))
                                if (encoding.Equals("gzip", StringComparison.OrdinalIgnoreCase))
                                {
                                    // Without chunking, compressed bytes gather in an
                                    // HttpResponseStream and go out in one piece when the encoder
                                    // is closed.
                                    body = new System.IO.Compression.GZipStream(new HttpResponseStream(this), System.IO.Compression.CompressionMode.Compress, false);
                                    m_Headers.Set(new HttpHeader("Content-Encoding", "gzip"));
                                    break;
                                }
                                else if (encoding.Equals("deflate", StringComparison.OrdinalIgnoreCase))
                                {
                                    body = new System.IO.Compression.DeflateStream(new HttpResponseStream(this), System.IO.Compression.CompressionMode.Compress, false);
                                    m_Headers.Set(new HttpHeader("Content-Encoding", "deflate"));
                                    break;
                                }
                if (body == null)
                    body = new HttpResponseStream(this);
                return body;
            }
        }

        public void SendError(int statusCode)
        {
            SendError(statusCode, null);
        }

        public void SendError(int statusCode, string body)
        {
            // The status is set before the body is encoded so that a 500 from a failed encoding
            // replaces it.
            StatusCode = statusCode;
            if (!string.IsNullOrEmpty(body))
            {
                try
                {
                    // An empty m_ContentEncoding means UTF-8; an unknown name makes GetEncoding
                    // throw, which turns the reply into an empty 500.
                    Encoding encoding = string.IsNullOrEmpty(m_ContentEncoding) ? Encoding.UTF8 : Encoding.GetEncoding(m_ContentEncoding);
                    m_RawDataBuffer = encoding.GetBytes(body);
                    m_RawDataBufferPos = m_RawDataBuffer.Length;
                    // An existing Content-Type is kept; otherwise a body starting with "<html" in
                    // any case gets the type mapped for .html, and anything else the one for .txt.
                    if (m_Headers["content-type"] == null)
                    {
                        string contentType;
                        if (body.StartsWith("<html", StringComparison.OrdinalIgnoreCase))
                            contentType = GetHttpString(".html");
                        else
                            contentType = GetHttpString(".txt");

                        if (!string.IsNullOrEmpty(contentType))
                            m_Headers.Add("content-type", contentType);
                    }
                }
                catch (Exception)
                {
                    m_RawDataBufferPos = 0;
                    StatusCode = 500;
                }
            }
            // Prepare and Send run even after a failure, so a failed body still produces a reply
            // with status 500.
            Prepare();
            Send();
        }

        /// <summary>
        /// Looks the extension up with GetHttpString and, when that gives a non-empty type,
        /// replaces the current Content-Type value or adds the header; a failed or empty lookup
        /// leaves the headers unchanged and no exception escapes.
        /// </summary>
        public void SetContentTypeFromExtension(string fileExtension)
        {
            string contentType = null;
            try
            {
                contentType = GetHttpString(fileExtension);
                if ((contentType != null) && (contentType.Length > 0))
                {
                    if (m_Headers["Content-Type"] != null)
                        m_Headers["Content-Type"].Value = contentType;
                    else
                        m_Headers.Add("Content-Type", contentType);
                }
            }
            catch
            {
            }
        }

        public void SendFile(string fileName, string fileExtension)
        {
            SetContentTypeFromExtension(fileExtension);
            SendFile(fileName);
        }

        public void SendFile(string fileName)
        {
            try
            {
                // A Content-Type set earlier, for example by SendFile(fileName, fileExtension),
                // takes precedence over the type derived from the file's own extension.
                if (m_Headers["Content-Type"] == null)
                {
                    try
                    {
                        string contentType = GetHttpString(Path.GetExtension(fileName));
                        if ((contentType != null) && (contentType.Length > 0))
                            m_Headers.Add("Content-Type", contentType);
                    }
                    catch
                    {
                    }
                }
                // The open file stream becomes the body, and FileShare.Read lets other readers
                // open the file meanwhile; a missing or unreadable file ends as an empty 500.
                m_RawDataStream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            catch (Exception)
            {
                m_RawDataBufferPos = 0;
                StatusCode = 500;
            }

            Prepare();
            Send();
        }

        public void SendText(string text, string fileExtension)
        {
            SetContentTypeFromExtension(fileExtension);
            SendText(text);
        }

        public void SendText(string text)
        {
            try
            {
                // Same encoding choice as SendError; a null text or an unknown encoding name ends
                // as an empty 500.
                Encoding encoding = string.IsNullOrEmpty(m_ContentEncoding) ? Encoding.UTF8 : Encoding.GetEncoding(m_ContentEncoding);
                m_RawDataBuffer = encoding.GetBytes(text);
                m_RawDataBufferPos = m_RawDataBuffer.Length;
            }
            catch (Exception)
            {
                m_RawDataBufferPos = 0;
                StatusCode = 500;
            }

            Prepare();
            Send();
        }

        public void SendBuffer(byte[] buffer, int length, string fileExtension)
        {
            SetContentTypeFromExtension(fileExtension);
            SendBuffer(buffer, length);
        }

        public void SendBuffer(byte[] buffer, int length)
        {
            try
            {
                // The caller's array is stored as the body here rather than copied, and only its
                // first length bytes count as body.
                m_RawDataBuffer = buffer;
                m_RawDataBufferPos = length;
            }
            catch (Exception)
            {
                m_RawDataBufferPos = 0;
                StatusCode = 500;
            }

            Prepare();
            Send();
        }

        public void SendBuffer(byte[] buffer, string fileExtension)
        {
            SetContentTypeFromExtension(fileExtension);
            SendBuffer(buffer, buffer.Length, fileExtension);
        }

        public void SendBuffer(byte[] buffer)
        {
            SendBuffer(buffer, buffer.Length);
        }

        /// <summary>
        /// With no request there is nothing to order against, so the response goes out at once.
        /// </summary>
        public override void Send()
        {
            if (m_Request == null)
            {
                SendDirect();
                return;
            }

            // Clears the event-request mark and prepares the response, so the queue loop below
            // sees this response as ready to go.
            m_IsEventRequest = false;
            Prepare();

            if (Request.ClientChannel != null)
            {
                // Channels without an HttpClientChannelState have no queue, so the response goes
                // out at once.
                HttpClientChannelState state = Request.ClientChannel.ClientState as HttpClientChannelState;
                if (state == null)
                {
                    SendDirect();
                    return;
                }

                lock (state)
                {
                    // Drains the head of the queue: prepared responses are sent and removed, event
                    // requests are dropped after their session's event request is cleared, and the
                    // first request still waiting for its response stops the loop so nothing
                    // overtakes it. Example: with A prepared, B an event request and C unprepared,
                    // A is sent, B is removed and C stays at the head.
                    while (state.Requests.Count > 0)
                    {
                        IHttpRequest nextRequest = state.Requests[0];
                        if (nextRequest.Response.Prepared && nextRequest.Response is HttpResponse)
                        {
                            ((HttpResponse)nextRequest.Response).SendDirect();
                            state.Requests.RemoveAt(0);
                        }
                        else if (nextRequest.IsEventRequest)
                        {
                            try
                            {
                                nextRequest.Session.ClearEventRequest();
                            }
                            catch { } // ignore stale request
                            state.Requests.RemoveAt(0);
                        }
                        else
                            break;
                    }
                    // For a request not marked async, a queue that still holds entries leads to
                    // SetAsync(false) instead of a send, and an empty queue sends this response
                    // directly.
                    if (!Request.IsAsync)
                        if (state.Requests.Count > 0)
                            Request.SetAsync(false);
                        else
                            SendDirect();
                }
            }
        }

        /// <summary>
        /// Writes through the base class without queueing; HTTP/1.0 defaults to one request per
        /// connection, so the connection is closed afterwards. The protocol string must equal
        /// "HTTP/1.0" exactly for this to happen.
        /// </summary>
        public void SendDirect()
        {
            base.Send();
            if (m_Protocol == "HTTP/1.0")
                m_ClientChannel.Disconnect();
        }

        public override void SendPrepared()
        {
            // With debug output on, each outgoing response is logged at diagnostic level with the
            // endpoint (or "disconnected" and the client key), the session ID or a placeholder,
            // the status and the Content-Length value, which reads 0 when the header is absent.
            if (m_DebugLevel > 0)
            {
                try
                {
                    string ep = ClientChannel.ClientEndPoint == null ? ("disconnected " + (ClientChannel.ClientKey ?? "null")) : ClientChannel.ClientEndPoint.ToString();
                    IHttpHeader length = m_Headers["content-length"];
                    if (Session == null)
                        Monitoring.Log(ep + " {" + (string.IsNullOrEmpty(m_SessionID) ? " --- no session identifier ---  " : m_SessionID) + "} " + m_StatusCode + " (" + (length == null ? "0" : length.Value) + " bytes)", "HttpServer -->", MonitoringLevel.Diagnostic);
                    else
                        Monitoring.Log(ep + " [" + Session.SessionID + "] " + m_StatusCode + " (" + (length == null ? "0" : length.Value) + " bytes)", "HttpServer -->", MonitoringLevel.Diagnostic);
                }
                catch
                {
                }
            }

            // Reached whether or not logging failed, since logging errors are swallowed above.
            base.SendPrepared();
        }

        /// <summary>
        /// Write-only stream that gathers the whole body in the response's raw-data buffer and
        /// sends it with a single Send on the first Flush or Close.
        /// </summary>
        protected class HttpResponseStream : Stream
        {
            private HttpResponse m_Response = null;
            /// <summary>
            /// 0 until the response has been sent; Interlocked.Exchange lets only the first of
            /// Flush or Close call Send, so every byte must be written before either is called.
            /// </summary>
            private int Flushed = 0;

            private HttpResponseStream()
            {
            }

            internal HttpResponseStream(HttpResponse response)
            {
                m_Response = response;
            }

            public override bool CanRead { get { return false; } }

            public override bool CanSeek { get { return false; } }

            public override bool CanWrite { get { return true; } }

            public override void Flush()
            {
                if (Interlocked.Exchange(ref Flushed, 1) == 0)
                    m_Response.Send();
            }

            public override long Length { get { throw new NotSupportedException(); } }

            public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }

            public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }

            public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }

            public override void SetLength(long value) { throw new NotSupportedException(); }

            /// <summary>
            /// Gathers the bytes in the response body, which goes out with its length when the
            /// stream is flushed or closed.
            /// </summary>
            public override void Write(byte[] buffer, int offset, int count)
            {
                byte[] data = m_Response.m_RawDataBuffer;
                int length = m_Response.m_RawDataBufferPos;
                // Grows by doubling, or to exactly what is needed when that is more; the first
                // buffer is 1024 bytes. Example: 1000 bytes held in 1024 and a 100-byte write give
                // max(1100, 2048) = 2048 bytes.
                if (data == null || length + count > data.Length)
                {
                    byte[] grown = new byte[Math.Max(length + count, data == null ? 1024 : data.Length * 2)];
                    // Only the first length bytes are carried over, so anything past
                    // m_RawDataBufferPos is dropped when growing.
                    if (length > 0)
                        Buffer.BlockCopy(data, 0, grown, 0, length);
                    m_Response.m_RawDataBuffer = data = grown;
                }
                Buffer.BlockCopy(buffer, offset, data, length, count);
                m_Response.m_RawDataBufferPos = length + count;
            }

            public override void Close()
            {
                if (Interlocked.Exchange(ref Flushed, 1) == 0)
                    m_Response.Send();
                base.Close();
            }
        }

        /// <summary>
        /// Write-only stream that sends the body as HTTP chunks through the response, joining small
        /// writes into chunks of up to 1000 bytes.
        /// </summary>
        protected class HttpChunkedResponseStream : Stream
        {
            private HttpResponse m_Response = null;
            /// <summary>
            /// Allocated on the first small write and reused after each flush; m_BufferPos counts
            /// the bytes waiting in it.
            /// </summary>
            private byte[] m_Buffer = null;
            private int m_BufferPos = 0;

            private HttpChunkedResponseStream()
            {
            }

            internal HttpChunkedResponseStream(HttpResponse response)
            {
                m_Response = response;
            }

            public override bool CanRead { get { return false; } }

            public override bool CanSeek { get { return false; } }

            public override bool CanWrite { get { return true; } }

            public override void Flush()
            {
                // Sends the pending bytes as one chunk; with nothing pending nothing is sent, so
                // this method never writes the empty chunk that ends a chunked body.
                lock (this)
                {
                    if (m_Buffer != null)
                    {
                        if (m_BufferPos > 0)
                        {
                            m_Response.SendChunk(m_Buffer, 0, m_BufferPos);
                            m_BufferPos = 0;
                        }
                    }
                }
            }

            public override long Length { get { throw new NotSupportedException(); } }

            public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }

            public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }

            public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }

            public override void SetLength(long value) { throw new NotSupportedException(); }

            public override void Write(byte[] buffer, int offset, int count)
            {
                // Writes under 1000 bytes are buffered, flushing first when they would overflow;
                // larger ones flush what is pending and go out as their own chunk, which keeps
                // byte order. Example: 900 bytes waiting and a 200-byte write send the 900 as a
                // chunk and buffer the 200, while a 100-byte write fits exactly and stays
                // buffered.
                if (count < 1000)
                {
                    if (m_BufferPos + count > 1000)
                        Flush();
                    if (m_Buffer == null)
                        m_Buffer = new byte[1000];
                    Buffer.BlockCopy(buffer, offset, m_Buffer, m_BufferPos, count);
                    m_BufferPos += count;
                }
                else
                {
                    if (m_BufferPos > 0)
                        Flush();
                    m_Response.SendChunk(buffer, offset, count);
                }
            }

            public override void Close()
            {
                // Pending bytes go out before the trailer, since the trailer ends the body.
                Flush();
                m_Response.SendChunkTrailer();
                base.Close();
            }
        }

        /// <summary>
        /// Chunked stream for IClientChannel2 channels that copies the body straight into
        /// AsyncBuffers popped from the channel and hands each one to SendChunk once it is full.
        /// </summary>
        protected class HttpChunkedResponseStream2 : Stream
        {
            private HttpResponse m_Response = null;
            private IClientChannel2 m_Channel2 = null;
            private AsyncBuffer m_Buffer = null;
            /// <summary>
            /// Each buffer is filled to at most 20 bytes below AsyncBuffer.DataSize.
            /// </summary>
            private int PacketSize = AsyncBuffer.DataSize - 20;

            private HttpChunkedResponseStream2()
            {
            }

            internal HttpChunkedResponseStream2(HttpResponse response)
            {
                PacketSize = AsyncBuffer.DataSize - 20;
                m_Response = response;
                m_Channel2 = (IClientChannel2)m_Response.ClientChannel;
            }

            public override bool CanRead { get { return false; } }

            public override bool CanSeek { get { return false; } }

            public override bool CanWrite { get { return true; } }

            public override void Flush()
            {
                lock (this)
                {
                    if (m_Buffer != null)
                    {
                        // The buffer passes to SendChunk and is dropped here, so the next write
                        // pops a fresh one.
                        m_Response.SendChunk(m_Buffer);
                        m_Buffer = null;
                    }
                }
            }

            public override long Length { get { throw new NotSupportedException(); } }

            public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }

            public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }

            public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }

            public override void SetLength(long value) { throw new NotSupportedException(); }

            public override void Write(byte[] buffer, int offset, int count)
            {
                // Loops until every byte is copied: a new buffer is filled with up to PacketSize
                // bytes, an existing one only up to its free space, and a buffer that reaches
                // PacketSize or takes nothing is sent. Example: with PacketSize 1000, a buffer
                // holding 990 and a 30-byte write, 10 bytes fill and send it and the other 20
                // start a new buffer.
                int written = count, pos = offset;
                while (written > 0)
                {
                    int len = 0;
                    if (m_Buffer == null)
                    {
                        m_Buffer = m_Channel2.PopAsyncBuffer();
                        len = m_Buffer.Fill(m_Channel2, buffer, pos, written > PacketSize ? PacketSize : written);
                    }
                    else
                        len = m_Buffer.Append(buffer, pos, m_Buffer.Count + written > PacketSize ? PacketSize - m_Buffer.Count : written);

                    if (m_Buffer.Count >= PacketSize || len == 0)
                    {
                        m_Response.SendChunk(m_Buffer);
                        m_Buffer = null;
                    }
                    pos += len;
                    written -= len;
                }
            }

            public override void Close()
            {
                // The partial buffer goes out before the trailer that ends the chunked body.
                Flush();
                m_Response.SendChunkTrailer();
                base.Close();
            }
        }
    }
}
