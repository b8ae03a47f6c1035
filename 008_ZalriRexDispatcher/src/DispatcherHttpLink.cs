/*
 * Client link to a dispatcher server over HTTP. The constructor builds a user agent and one shared
 * HttpClientSocket for the base URI, then calls Connect, which sends a hello request, reads the
 * session cookie from the reply and starts a thread that long-polls the __events/ URI and hands
 * decoded events to DispatchEvent. Item commands are binary bodies built with DataFormatter and
 * posted to the base URI while m_ClientSocket is locked, and queries are action URLs built by
 * BuildRequest and sent over the same socket by GetResponseData. In async mode the request methods
 * append text commands to m_RequestFormatter, and a separate thread posts the accumulated text as
 * one batch. A Forbidden reply clears m_SessionId, and the event loop reacts to a Forbidden poll
 * by reconnecting and registering its sink again.
 */
using System;
using ZalriRex.ApplicationServer;
using System.Collections.Generic;
using System.Text;
using ZalriRex.ApplicationServer.Formatting;
using ZalriRex.Client ;
using ZalriRex.Tools.Threading ;
using System.IO ;
using System.Net;
using System.Security.Principal ;
using System.Runtime.Remoting.Messaging ;
using System.Threading ;
using System.Diagnostics ;
using System.Reflection ;
using System.Net.Cache;

namespace ZalriRex.Dispatcher
{
    public class DispatcherHttpLink : BaseDispatcherClientLink, IDispatcherLink
    {
        private static char[] LineSeparator = new char[] { '\r', '\n' } ;
        /// <summary>
        /// DoListItemData splits each reply line at its first space or comma into a key and a
        /// value.
        /// </summary>
        private static char[] ListSeparator = new char[] { ' ', ',' } ;
        
        /// <summary>
        /// Batch returned by DoBeginBatch; it posts the bytes its base Formatter has collected to
        /// the base URI in one request over the link's shared socket.
        /// </summary>
        protected class DispatcherHttpLinkBatch : BaseDispatcherBatch
        {
            private DispatcherHttpLink m_Link ;

            public DispatcherHttpLinkBatch(DispatcherHttpLink link)
            {
                m_Link = link ;
            }

            public override bool Execute()
            {
                bool success ;
                lock (m_Link.m_ClientSocket)
                {
                    // The socket lock spans the post and the status read, so no other command can
                    // replace the status in between; success needs both a completed post and
                    // status 200.
                    success = m_Link.m_ClientSocket.Post(m_Link.m_BaseUri.PathAndQuery, Formatter.UnderlyingBuffer, 0, (int)Formatter.Length) && m_Link.m_ClientSocket.StatusCode == 200 ;
                }                 
                // base.Execute runs after the post whatever its result, and outside the socket
                // lock.
                base.Execute();
                // False when no reply came or the server refused the commands (409).
                return success;
            }
        }

        /// <summary>
        /// Single connection for the hello request, every synchronous command and batches; each use
        /// locks on it, because the socket keeps the last reply's status, cookies and data until
        /// the next request replaces them.
        /// </summary>
        protected HttpClientSocket m_ClientSocket ;
        private bool m_Disposed = false ;
        
        /// <summary>
        /// Set from the first line of a hello reply; HttpRequestLoop puts it into the batch URI and
        /// HttpEventLoop passes it when registering the sink again.
        /// </summary>
        private string               m_SinkId = null ;
        private Uri                  m_BaseUri ;
        /// <summary>
        /// The __events/ URI under the base URI, polled by HttpEventLoop on its own socket.
        /// </summary>
        private Uri                  m_EventUri ;
        private string               m_UserAgent ;
        private ControlledThread     m_EventThread ;
        private ICredentials         m_Credentials ;
        private HttpWebRequest       m_EventRequest ;
        /// <summary>
        /// Holds the session cookie for requests made with HttpWebRequest; Connect and Disconnect
        /// replace it with a new container instead of clearing it, so requests created earlier keep
        /// their reference to the old one.
        /// </summary>
        private CookieContainer      m_CookieContainer ;
        /// <summary>
        /// Value of the session cookie; null means there is no session, which also ends
        /// HttpEventLoop. Disconnect and any Forbidden reply clear it.
        /// </summary>
        private string               m_SessionId ;

        private ControlledThread     m_RequestThread ;
        /// <summary>
        /// Read by event source id in ProcessEvent, under a lock on the list itself.
        /// </summary>
        private SortedList<string, ItemInfo> m_Infos = new SortedList<string, ItemInfo>() ;
        /// <summary>
        /// Queue of text commands in async mode; writers and HttpRequestLoop lock on it. It is null
        /// outside async mode, so the async branches of the request methods need SetAsyncMode(true)
        /// first.
        /// </summary>
        private FormatterTool        m_RequestFormatter ;
        
        /// <summary>
        /// Sink settings that HttpEventLoop passes to RegisterEventSink when it reconnects after a
        /// Forbidden poll.
        /// </summary>
        private DispatcherSinkDelegate m_Sink ;
        private DispatcherItemTypes    m_SinkItems ;
        private DispatcherEventTypes   m_SinkTypes ;
        private DispatcherDataModes    m_SinkDataMode ;

        /// <summary>
        /// One-shot time from SetTimestamp; the next timestamped command uses it instead of the
        /// current time and resets it to MinValue, which means unset.
        /// </summary>
        private DateTime m_NextTimestamp = DateTime.MinValue ;
        
        public DispatcherHttpLink(string baseUri) : this(new Uri(baseUri, UriKind.Absolute))
        {
        }

        /// <summary>
        /// Builds the event URI and the user agent, sets the default cache policy, creates the
        /// shared socket and connects with default credentials; Connect's result is ignored, so
        /// construction succeeds even when the server refuses the hello.
        /// </summary>
        public DispatcherHttpLink(Uri baseUri)
        {
            m_BaseUri = baseUri ;
            // Resolved relative to the base, so a base path /app/ gives /app/__events/, while a
            // base path /app without the trailing slash gives /__events/.
            m_EventUri = new Uri(m_BaseUri, "__events/") ;

            // Room for 32 cookies in all and 32 per domain, each at most 512 bytes.
            m_CookieContainer = new CookieContainer(32, 32, 512) ;

            string version = "1.0" ;
            try
            {
                version = System.Reflection.Assembly.GetExecutingAssembly().FullName.Substring(
                    System.Reflection.Assembly.GetExecutingAssembly().FullName.IndexOf("Version=", StringComparison.OrdinalIgnoreCase) + "Version=".Length,
                    3);
            }
            catch
            {
            }

            string platform = "DispatcherHttpLink" ;
            try
            {
                platform = System.Reflection.Assembly.GetExecutingAssembly().FullName ;
            }
            catch
            {
            }

            string application = string.Empty ;
            try
            {
                application = System.Reflection.Assembly.GetEntryAssembly().FullName ;
            }
            catch
            {
            }
            
            // Joins the link version, this assembly's full name and the entry assembly's full name
            // with "; "; when the entry assembly is unavailable the empty third part still leaves
            // a trailing "; ".
            m_UserAgent = string.Join("; ", new string[] 
            {
                string.Format("Belnolia/HttpLink.{0}", version), 
                platform, 
                application 
            }) ;

            // Sets the policy for every HttpWebRequest in the process, not only this link's, so
            // replies are neither served from nor stored in a cache.
            HttpWebRequest.DefaultCachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);

            // The socket has to exist before Connect, which locks on it.
            m_ClientSocket = new HttpClientSocket(m_BaseUri);
            Connect() ;
        }

        /// <summary>
        /// Completion callback given to BeginGetResponse; it does nothing, and the reply is
        /// collected later when GetResponseData calls EndGetResponse.
        /// </summary>
        protected void OnResponse(object state)
        {
        }

        public string UserAgent
        {
            get { return m_UserAgent ; }
        }

        public ICredentials Credentials
        {
            get { return m_Credentials ; }
            set { m_Credentials = value ; }
        }

        internal CookieContainer CookieContainer
        {
            get { return m_CookieContainer ; }
        }
                
        /// <summary>
        /// Async mode takes a pooled formatter that queues requests and starts the thread that
        /// sends them; leaving it waits up to 15 s for the thread to stop, then releases the
        /// formatter.
        /// </summary>
        protected override void SetAsyncMode(bool asyncMode)
        {
            if (asyncMode)
            {
                if (m_RequestFormatter == null)
                {
                    // A formatter that is already present is kept, so switching async mode on
                    // twice keeps the commands already queued.
                    m_RequestFormatter = FormatterTool.GetFromPool();
                }
                if (m_RequestThread == null)
                {
                    m_RequestThread = new ControlledThread(new ControlledThreadStart(HttpRequestLoop), "Dispatcher asynchronous requests", ThreadPriority.Normal).Start() ;
                }
            }
            else
            {
                if (m_RequestThread != null)
                {
                    // The thread stops before the formatter is released because HttpRequestLoop
                    // locks and reads m_RequestFormatter on every pass.
                    m_RequestThread.Stop(15000)  ;
                    m_RequestThread = null ;
                }
                if (m_RequestFormatter != null)
                {
                    FormatterTool.ReleaseToPool(m_RequestFormatter);
                    m_RequestFormatter = null ;
                }
            }
        }

        /// <summary>
        /// Two parallel families: InitiateRequest starts an HttpWebRequest and returns its
        /// IAsyncResult for GetResponseData(IAsyncResult), while BuildRequest returns a RequestData
        /// for GetResponseData(RequestData) on the shared socket; the shorter overloads pass nulls
        /// down.
        /// </summary>
        internal IAsyncResult InitiateRequest(string action)
        {
            return InitiateRequest(action, null, null);
        }

        internal RequestData BuildRequest(string action)
        {
            return BuildRequest(action, null, null);
        }

        internal IAsyncResult InitiateRequest(string action, string[] parameters)
        {
            return InitiateRequest(action, parameters, null);
        }

        internal RequestData BuildRequest(string action, string[] parameters)
        {
            return BuildRequest(action, parameters, null);
        }

        internal IAsyncResult InitiateRequest(bool async, string action, DispatcherItemTypes items, string sId)
        {
            return InitiateRequest(async, action, items, sId, (string[])null, (object[])null);
        }

        internal RequestData BuildRequest(bool async, string action, DispatcherItemTypes items, string sId)
        {
            return BuildRequest(async, action, items, sId, (string[])null, (object[])null);
        }

        internal IAsyncResult InitiateRequest(bool async, string action, DispatcherItemTypes items, string sId, string sKey, object value)
        {
            // In async mode the command is appended to m_RequestFormatter as text and null is
            // returned, so the caller has nothing to wait for; otherwise it becomes a URL request
            // carrying items, id and key, with value as the body.
            if (async)
            {
                lock (m_RequestFormatter)
                {                    
                    // For action get, items 3, id abc, key k and a null value, the queued text is
                    // "?get 3 abc\r\nk\r\n-\r\n".
                    m_RequestFormatter.Add("?");
                    m_RequestFormatter.Add(action);
                    m_RequestFormatter.Add(" ");
                    m_RequestFormatter.Add(((int)items).ToString());                                      
                    m_RequestFormatter.Add(" ");
                    m_RequestFormatter.Add(sId);
                    m_RequestFormatter.Add("\r\n");
                    if (sKey != null)
                    {                                            
                        // An exception while writing the key line is swallowed, and the "-"
                        // terminator below is still written.
                        try
                        {
                            m_RequestFormatter.Add(sKey);
                            if (value != null)
                            {
                                m_RequestFormatter.Add(" ");
                                m_RequestFormatter.Serialize(value);
                            }
                            m_RequestFormatter.Add("\r\n");
                        }
                        catch
                        {
                        }
                    }
                    // A line holding only "-" ends one command in the queued batch text.
                    m_RequestFormatter.Add("-\r\n");
                    return null;
                }
            }
            else
            {
                // The pairs become items=<n>&id=<sId>&key=<sKey>; a null sKey gives an empty key=
                // parameter.
                return InitiateRequest(action, new string[] { "items", ((int)items).ToString(), "id", sId, "key", sKey }, value);
            }
        }

        /// <summary>
        /// Queues the same text as the matching InitiateRequest in async mode; in sync mode it
        /// returns a RequestData for the shared socket instead of starting a request.
        /// </summary>
        internal RequestData BuildRequest(bool async, string action, DispatcherItemTypes items, string sId, string sKey, object value)
        {
            if (async)
            {
                lock (m_RequestFormatter)
                {
                    m_RequestFormatter.Add("?");
                    m_RequestFormatter.Add(action);
                    m_RequestFormatter.Add(" ");
                    m_RequestFormatter.Add(((int)items).ToString());
                    m_RequestFormatter.Add(" ");
                    m_RequestFormatter.Add(sId);
                    m_RequestFormatter.Add("\r\n");
                    if (sKey != null)
                    {
                        try
                        {
                            m_RequestFormatter.Add(sKey);
                            if (value != null)
                            {
                                m_RequestFormatter.Add(" ");
                                m_RequestFormatter.Serialize(value);
                            }
                            m_RequestFormatter.Add("\r\n");
                        }
                        catch
                        {
                        }
                    }
                    m_RequestFormatter.Add("-\r\n");
                    return null;
                }
            }
            else
            {
                return BuildRequest(action, new string[] { "items", ((int)items).ToString(), "id", sId, "key", sKey }, value);
            }
        }

        /// <summary>
        /// Builds "?action=&lt;action&gt;" plus "&amp;name=value" for each pair in order, resolves
        /// it against the base URI and starts the request asynchronously; it returns null when the
        /// body cannot be written or the request cannot be started.
        /// </summary>
        internal IAsyncResult InitiateRequest(string action, string[] pairs, object value)
        {
            HttpWebRequest request ;

            StringBuilder URL = new StringBuilder() ;
            URL.Append("?action=" + action) ;
            if (pairs != null)
            {
                // pairs alternates names and values, and i advances once in the body for the value
                // and once in the loop header; {"id","x","key",null} appends &id=x&key=.
                for (int i = 0 ; i < pairs.Length ; i++)
                {
                    URL.Append('&').Append(pairs[i]).Append('=') ;
                    if (pairs[++i] != null)
                    {
                        URL.Append(pairs[i]) ;
                    }                
                }
            }

            // A relative reference that starts with "?" keeps the base path and replaces only its
            // query.
            request = (HttpWebRequest)WebRequest.Create(new Uri(m_BaseUri, URL.ToString())) ;

            request.UserAgent = UserAgent ;
            request.Credentials = m_Credentials ;
            // The server may identify the client's Windows identity but may not impersonate it.
            request.ImpersonationLevel = TokenImpersonationLevel.Identification ;
            request.PreAuthenticate = true ;
            // Shares the container that Connect seeded with the session cookie, so the server sees
            // the same session.
            request.CookieContainer = m_CookieContainer ;
                                    
            // A value turns the request into a POST of its serialized form; the body is written
            // synchronously through Begin/EndGetRequestStream before the response is started.
            if (value != null)
            {
                FormatterTool formatter = FormatterTool.GetFromPool() ;
                try
                {
                    formatter.Serialize(value) ;
                    try
                    {
                        // ContentLength has to be set before the request stream is opened and must
                        // match the number of bytes WriteData writes.
                        request.ContentLength = formatter.DataSize;
                        request.ContentType = "application/octet-stream";                        
                        request.Method = "POST" ;
                        Stream requestStream = request.EndGetRequestStream(request.BeginGetRequestStream(null, null)) ;
                        formatter.WriteData(requestStream) ;
                        requestStream.Close() ;
                    }
                    catch
                    {
                        // Any failure while writing the body aborts the request and returns null;
                        // the finally still returns the formatter to the pool.
                        request.Abort() ;
                        return null ;
                    }
                }
                finally
                {
                    FormatterTool.ReleaseToPool(formatter);
                }
            }

            try
            {
                // The request itself is the async state, which is how GetResponseData reaches it
                // to call EndGetResponse.
                return request.BeginGetResponse(new AsyncCallback(OnResponse), request) ;
            }
            catch(WebException)
            {                 
            }
            catch
            {
            }
            return null ;
        }

        /// <summary>
        /// Builds the same query string as InitiateRequest but sends nothing; a value is serialized
        /// to text and its UTF-8 bytes become the body, which makes Exec POST instead of GET.
        /// </summary>
        internal RequestData BuildRequest(string action, string[] pairs, object value)
        {
            StringBuilder URL = new StringBuilder() ;
            byte[] postData = null ;

            URL.Append("?action=" + action) ;
            if (pairs != null)
            {
                for (int i = 0 ; i < pairs.Length ; i++)
                {
                    URL.Append('&').Append(pairs[i]).Append('=') ;
                    if (pairs[++i] != null)
                    {
                        URL.Append(pairs[i]) ;
                    }                
                }
            }
                                    
            if (value != null)
            {
                FormatterTool formatter = FormatterTool.GetFromPool() ;
                try
                {
                    formatter.Serialize(value) ;
                    postData = Encoding.UTF8.GetBytes(formatter.GetData()) ;
                }
                finally
                {
                    FormatterTool.ReleaseToPool(formatter);
                }
            }
            
            return new RequestData(this, new Uri(m_BaseUri, URL.ToString()), postData) ;
        }

        /// <summary>
        /// Multi-key form: in async mode each key gets its own queued line, followed by a space and
        /// the serialized value when value[i] is not null; in sync mode the URL carries only
        /// action, items and id, and the key lines travel in the POST body.
        /// </summary>
        internal IAsyncResult InitiateRequest(bool async, string action, DispatcherItemTypes items, string sId, string[] sKey, object[] value)
        {
            HttpWebRequest request ;

            if (async)
            {
                lock (m_RequestFormatter)
                {
                    m_RequestFormatter.Add("?");
                    m_RequestFormatter.Add(action);
                    m_RequestFormatter.Add(" ");
                    m_RequestFormatter.Add(((int)items).ToString());
                    m_RequestFormatter.Add(" ");
                    m_RequestFormatter.Add(sId);
                    m_RequestFormatter.Add("\r\n");

                    if (sKey != null)
                    {
                        try
                        {
                            // For keys {a, b} and values {v, null} the lines are "a " plus
                            // serialized v, then "b", each ending in CRLF; values are matched to
                            // keys by index.
                            for (int i = 0; i < sKey.Length; ++i)
                            {
                                m_RequestFormatter.Add(sKey[i]);
                                if (value != null && value[i] != null)
                                {
                                    m_RequestFormatter.Add(" ");
                                    m_RequestFormatter.Serialize(value[i]);
                                }
                                m_RequestFormatter.Add("\r\n");
                            }
                        }
                        catch
                        {
                        }
                    }
                    m_RequestFormatter.Add("-\r\n");

                    return null;
                }
            }
            else
            {
                StringBuilder URL = new StringBuilder();
                URL.Append("?action=" + action);
                // Key names are never put into the URL in this form; with a null sKey the request
                // stays a GET with no body.
                URL.Append('&').Append("items=" + ((int)items).ToString());
                URL.Append('&').Append("id=" + sId);

                request = (HttpWebRequest)WebRequest.Create(new Uri(m_BaseUri, URL.ToString()));
                request.UserAgent = UserAgent;
                request.Credentials = m_Credentials;
                request.ImpersonationLevel = TokenImpersonationLevel.Identification;
                request.PreAuthenticate = true;
                request.CookieContainer = m_CookieContainer;

                if (sKey != null)
                {
                    FormatterTool formatter = FormatterTool.GetFromPool();
                    try
                    {
                        for (int i = 0; i < sKey.Length; ++i)
                        {
                            formatter.Add(sKey[i]);
                            if (value != null && value[i] != null)
                            {
                                formatter.Add(" ");
                                formatter.Serialize(value[i]);
                            }
                            formatter.Add("\r\n");
                        }
                        request.ContentLength = formatter.DataSize;
                        request.ContentType = "application/octet-stream";
                        request.Method = "POST";
                        Stream requestStream = request.EndGetRequestStream(request.BeginGetRequestStream(null, null));
                        formatter.WriteData(requestStream);
                        requestStream.Close();
                    }
                    catch
                    {
                        // A failure while building or writing the body aborts the request and
                        // returns null; the formatter goes back to the pool in the finally.
                        request.Abort();
                        return null;
                    }
                    finally
                    {
                        FormatterTool.ReleaseToPool(formatter);
                    }
                }

                try
                {
                    return request.BeginGetResponse(new AsyncCallback(OnResponse), request);
                }
                catch (WebException)
                {
                }
                catch
                {
                }

                return null;
            }
        }

        /// <summary>
        /// In sync mode it returns a RequestData whose body is the UTF-8 text of the key lines, or
        /// a GET when there are no keys.
        /// </summary>
        internal RequestData BuildRequest(bool async, string action, DispatcherItemTypes items, string sId, string[] sKey, object[] value)
        {
            if (async)
            {
                lock (m_RequestFormatter)
                {
                    m_RequestFormatter.Add("?");
                    m_RequestFormatter.Add(action);
                    m_RequestFormatter.Add(" ");
                    m_RequestFormatter.Add(((int)items).ToString());
                    m_RequestFormatter.Add(" ");
                    m_RequestFormatter.Add(sId);
                    m_RequestFormatter.Add("\r\n");

                    if (sKey != null)
                    {
                        try
                        {
                            for (int i = 0; i < sKey.Length; ++i)
                            {
                                m_RequestFormatter.Add(sKey[i]);
                                if (value != null && value[i] != null)
                                {
                                    m_RequestFormatter.Add(" ");
                                    m_RequestFormatter.Serialize(value[i]);
                                }
                                m_RequestFormatter.Add("\r\n");
                            }
                        }
                        catch
                        {
                        }
                    }
                    m_RequestFormatter.Add("-\r\n");

                    return null;
                }
            }
            else
            {
                StringBuilder URL = new StringBuilder();
                byte[] postData = null;

                URL.Append("?action=" + action);
                URL.Append('&').Append("items=" + ((int)items).ToString());
                URL.Append('&').Append("id=" + sId);

                if (sKey != null)
                {
                    FormatterTool formatter = FormatterTool.GetFromPool();
                    try
                    {
                        for (int i = 0; i < sKey.Length; ++i)
                        {
                            formatter.Add(sKey[i]);
                            if (value != null && value[i] != null)
                            {
                                formatter.Add(" ");
                                formatter.Serialize(value[i]);
                            }
                            formatter.Add("\r\n");
                        }
                        postData = Encoding.UTF8.GetBytes(formatter.GetData());
                    }
                    catch
                    {
                        // A failure here makes BuildRequest return null, and
                        // GetResponseData(RequestData) then returns null as well.
                        return null;
                    }
                    finally
                    {
                        FormatterTool.ReleaseToPool(formatter);
                    }
                }

                return new RequestData(this, new Uri(m_BaseUri, URL.ToString()), postData);
            }
        }

        /// <summary>
        /// Waits up to 30 s for a request started by InitiateRequest and turns the outcome into a
        /// ResponseData: a 200 or 204 reply keeps its lines, an HTTP error keeps only its status,
        /// and network failures map to 503, 408 or 500. A null result, another reply status or any
        /// other exception gives null.
        /// </summary>
        internal ResponseData GetResponseData(IAsyncResult asyncResult)
        {
            HttpWebRequest request = asyncResult != null ? asyncResult.AsyncState as HttpWebRequest : null ;
                        
            ResponseData responseData = null ;

            if (asyncResult == null)
            {
                return null ;
            }

            if (!asyncResult.IsCompleted)
            {
                // On timeout the request is aborted, so EndGetResponse below fails with a
                // WebException instead of blocking, and that failure falls to the 500 case.
                if (!asyncResult.AsyncWaitHandle.WaitOne(30000, true))
                {
                    request.Abort() ;
                }               
            }
            
            try
            {              
                HttpWebResponse response = request.EndGetResponse(asyncResult) as HttpWebResponse ;
                if (response != null)
                {
                    string responseText = string.Empty ;
                    // The body is read only when ContentLength is positive; a reply whose length
                    // is unknown reports -1 and is treated as empty.
                    if (response.ContentLength > 0)
                    {
                        Stream responseStream = response.GetResponseStream() ;
                        if (responseStream != null)
                        {
                            StreamReader responseReader = new StreamReader(responseStream, Encoding.UTF8) ;
                            responseText = responseReader.ReadToEnd() ;
                            responseReader.Close();
                            responseStream.Close() ;
                        }
                    }
                    if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.NoContent)
                    {
                        responseData = new ResponseData(response.StatusCode, responseText) ;
                    }
                    response.Close() ;
                }
            }
            catch(WebException x)
            {
                // ProtocolError means the server answered with an error status; only that status
                // is kept, not the body.
                if (x.Status == WebExceptionStatus.ProtocolError)
                {
                    HttpWebResponse response = x.Response as HttpWebResponse ;
                    if (response != null)
                    {
                        responseData = new ResponseData(response.StatusCode);
                    }
                }
                else
                {
                    switch(x.Status)
                    {
                    // Failures to resolve or connect read as 503 and a timeout as 408, so callers
                    // get a status instead of an exception.
                    case WebExceptionStatus.NameResolutionFailure :
                    case WebExceptionStatus.ConnectFailure :
                        responseData = new ResponseData(HttpStatusCode.ServiceUnavailable);
                        break;

                    case WebExceptionStatus.Timeout :
                        responseData = new ResponseData(HttpStatusCode.RequestTimeout);
                        break;

                    default:
                        responseData = new ResponseData(HttpStatusCode.InternalServerError);
                        break;
                    }
                }
            }
            catch(Exception)
            {
            }

            if (responseData != null)
            {
                // Forbidden means the session is no longer accepted; clearing m_SessionId also
                // ends HttpEventLoop at its next check.
                if (responseData.StatusCode == HttpStatusCode.Forbidden)
                {
                    m_SessionId = null ;
                }
            }

            return responseData ;
        }

        /// <summary>
        /// Runs the request on the shared socket under its lock and wraps the socket's status and
        /// UTF-8 body in a ResponseData; unlike the other overload it keeps the body for every
        /// status and returns null only for a null request.
        /// </summary>
        internal ResponseData GetResponseData(RequestData request)
        {
            ResponseData responseData = null;

            if (request == null)
            {
                return null;
            }

            lock (m_ClientSocket)
            {
                request.Exec(m_ClientSocket);
                string responseText = string.Empty ;
                if (m_ClientSocket.ContentLength > 0)
                {
                    // Only the first ContentLength bytes of RawData are decoded.
                    responseText = Encoding.UTF8.GetString(m_ClientSocket.RawData, 0, m_ClientSocket.ContentLength);
                }
                // The socket's integer status is cast directly, so any status still yields a
                // ResponseData, which is Valid only for 200 or 204.
                responseData = new ResponseData((HttpStatusCode)m_ClientSocket.StatusCode, responseText);
            }

            if (responseData != null)
            {
                if (responseData.StatusCode == HttpStatusCode.Forbidden)
                {
                    m_SessionId = null;
                }
            }

            return responseData;
        }

        /// <summary>
        /// Connects with the process's default credentials.
        /// </summary>
        public bool Connect()
        {
            return Connect(CredentialCache.DefaultCredentials) ;
        }
        
        /// <summary>
        /// Drops any earlier session, sends a hello request and succeeds only when the reply is 200
        /// or 204 and carries the session cookie; it then seeds a fresh cookie container with that
        /// cookie, keeps the reply's first line as the sink id and starts the event thread. Once
        /// disposed it throws ObjectDisposedException.
        /// </summary>
        public bool Connect(ICredentials credentials)
        {
            if (m_Disposed)
            {
                throw new ObjectDisposedException(this.GetType().Name) ;                
            }

            Disconnect() ;

            m_Credentials = credentials ;

            ResponseData responseData ;
            
            // The lock spans the hello and the cookie read, since the cookie comes from the
            // socket's last reply and another command could replace it.
            lock (m_ClientSocket)
            {
                if (string.IsNullOrEmpty(m_SinkId))
                {
                    responseData = GetResponseData(BuildRequest("hello"));
                }
                else
                {
                    responseData = GetResponseData(BuildRequest("hello", new string[] { "sink", m_SinkId }, null));
                }
                if (responseData == null || !responseData.Valid)
                {
                    return false;
                }
                // Any failure reading the cookie leaves m_SessionId null, so Connect returns false
                // below.
                m_SessionId = null;
                try
                {
                    m_SessionId = m_ClientSocket.Cookies["zalrirexhttpserversessionid"].Value;
                }
                catch
                {
                }
            }

            if (m_SessionId == null)
            {
                return false ;
            }

            // The cookie is added for the parent of the base path, so its path covers the base URI
            // and the __events/ URI below it.
            m_CookieContainer = new CookieContainer(32, 32, 512) ;
            m_CookieContainer.Add(new Uri(m_BaseUri, ".."), new Cookie("zalrirexhttpserversessionid", m_SessionId)) ;
            
            // The first reply line, when present and not empty, becomes the sink id used by the
            // batch URI and by re-registration.
            if (responseData.Count > 0 && !string.IsNullOrEmpty(responseData[0]))
            {
                m_SinkId = responseData[0] ;
            }

            // Each successful connect starts a fresh event thread; the one from an earlier session
            // was stopped in Disconnect, or ends by itself when it reconnected after a Forbidden poll.
            m_EventThread = new ControlledThread(new ControlledThreadStart(HttpEventLoop), "Belnolia Dispatcher HttpLink") ;
            m_EventThread.Start() ;

            return true;
        }

        /// <summary>
        /// Clears the session and sink ids first, which ends HttpEventLoop at its next check,
        /// aborts any event request, stops the event thread with a 10000 ms limit and drops the old
        /// session cookie by replacing the container.
        /// </summary>
        public void Disconnect()
        {
            m_SessionId = null ;
            m_SinkId = null ;

            try
            {
                if (m_EventRequest != null)
                {
                    m_EventRequest.Abort() ;
                }
            }
            catch
            {
            }

            if (m_EventThread != null)
            {
                m_EventThread.Stop(10000) ;
                m_EventThread = null ;
            }

            m_CookieContainer = new CookieContainer(32, 32, 512) ;
        }

        /// <summary>
        /// Parses one text event "descriptor name value", split on the first two spaces: the
        /// descriptor builds a DispatcherEventInfo, a value starting with "=" is deserialized from
        /// the rest, and any other value stays a string. "d n =x y" splits into d, n and "=x y",
        /// and "x y" is deserialized; any failure drops the event silently.
        /// </summary>
        private void ProcessEvent(object state)
        {
            string[] strings = (state as string).Split(new char[] { ' ' }, 3);
            try
            {
                DispatcherEventInfo eventInfo = new DispatcherEventInfo(strings[0]) ;
                string name = null ;
                object value = null ;

                ItemInfo itemInfo = null ;

                lock (m_Infos)
                {
                    m_Infos.TryGetValue(eventInfo.SourceId, out itemInfo) ;
                }

                if (strings.Length > 1)
                {
                    name = strings[1] ;
                }                    
                if (strings.Length > 2)
                {
                    if (strings[2].Length > 0 && strings[2][0] == '=')
                    {
                        FormatterTool formatter = FormatterTool.GetFromPool() ;
                        try
                        {
                            try
                            {
                                // A value that fails to deserialize stays null, and the event is
                                // still dispatched.
                                value = formatter.Deserialize(strings[2].Substring(1)) ;
                            }
                            catch
                            {
                            }
                        }
                        finally
                        {
                            FormatterTool.ReleaseToPool(formatter);
                        }
                    }
                    else
                    {
                        value = strings[2] ;
                    }
                }

                DispatchEvent(eventInfo, name, value) ;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs on the async request thread: every 10 ms it takes all queued command text from
        /// m_RequestFormatter, resets the queue and posts the copy to ?action=batch with the sink
        /// id, retrying each batch every 500 ms until a response arrives or the thread is stopped.
        /// </summary>
        private void HttpRequestLoop(ControlledThread ownerThread)
        {
            // The sink id is read once when the thread starts, so a later change of m_SinkId does
            // not reach this batch URI.
            Uri requestUri = new Uri(m_BaseUri, "?action=batch&sink=" + m_SinkId);
            byte[] buffer = new byte[0];
            while (ownerThread.Wait(10))
            {
                int bufferSize;
                // The continue inside try still leaves through the finally, so an empty queue
                // releases the formatter before the next wait.
                Monitor.Enter(m_RequestFormatter);
                try
                {
                    if (m_RequestFormatter.DataSize <= 0)
                    {
                        continue;
                    }
                    byte[] pending;
                    int offset, pendingSize;
                    // The data is copied out and the queue reset while the lock is held, so the
                    // network call below runs without it and writers are not blocked meanwhile.
                    m_RequestFormatter.GetData(out pending, out offset, out pendingSize);
                    if (buffer.Length < pendingSize)
                    {
                        // Grows to the next multiple of 256 above the pending size: 300 bytes
                        // gives (1 + 1) * 256 = 512, and exactly 256 also gives 512. The buffer
                        // only grows and is reused across batches.
                        buffer = new byte[((pendingSize / 256) + 1) * 256];
                    }
                    Buffer.BlockCopy(pending, offset, buffer, 0, pendingSize);
                    bufferSize = pendingSize;
                    m_RequestFormatter.Reset();
                }
                finally
                {
                    Monitor.Exit(m_RequestFormatter);
                }

                HttpWebResponse response = null;
                // The same bytes are resent until a response arrives; when the owner thread's
                // Wait(0) returns false the batch is dropped.
                while ((response == null) && ownerThread.Wait(0))
                {
                    HttpWebRequest request = WebRequest.Create(requestUri) as HttpWebRequest;
                    // 10000 ms applies to opening the request stream and to getting the response.
                    request.Timeout = 10000;
                    request.CookieContainer = m_CookieContainer;
                    request.ContentType = "application/octet-stream";
                    request.ContentLength = bufferSize;
                    request.Method = "POST";
                    try
                    {
                        Stream stream = request.GetRequestStream();
                        stream.Write(buffer, 0, bufferSize);
                        stream.Close();
                        // An HTTP error status comes back as an exception from GetResponse, so it
                        // also leads to a retry after 500 ms.
                        response = request.GetResponse() as HttpWebResponse;
                        response.Close();
                    }
                    catch
                    {
                        ownerThread.Wait(500);
                    }
                }
            }
        }

        /// <summary>
        /// Long-polls __events/ on its own socket with to=30, fmt=0 and the last sequence seen,
        /// decodes each 200 reply as a binary list of events and dispatches those newer than that
        /// sequence. It ends when the link is disposed, the session is cleared or a Forbidden poll
        /// makes it reconnect.
        /// </summary>
        private void HttpEventLoop(ControlledThread ownerThread)
        {
            ulong sequence = 0;
            int timeout = 30;

            HttpClientSocket eventSocket = new HttpClientSocket(m_EventUri);
            
            // The socket waits 10 s longer than the poll time sent to the server, (30 + 10) * 1000
            // = 40000 ms, so a poll the server holds for the full 30 s still completes before the
            // socket gives up.
            eventSocket.Timeout = (timeout + 10) * 1000;
            // The cookie is copied from m_SessionId when the loop starts; a reconnect starts a new
            // loop instead of updating this socket.
            eventSocket.Cookies.Add("zalrirexhttpserversessionid", new System.Net.Cookie("zalrirexhttpserversessionid", m_SessionId));
            
            try
            {
                while (!m_Disposed && m_SessionId != null)
                {
                    // seq carries the highest sequence already processed, starting from 0 in each
                    // new loop.
                    Uri requestUri = new Uri(m_EventUri, string.Format("?to={0}&fmt={1}&seq={2}", timeout, 0, sequence));

                    try
                    {
                        if (eventSocket.Get(requestUri.PathAndQuery))
                        {
                            // Checked again after the blocking Get, which can last the whole poll,
                            // so a disconnect or dispose during the poll stops the loop before
                            // anything is dispatched.
                            if (m_Disposed || m_SessionId == null)
                            {
                                break;
                            }
                            // Forbidden means the server session is gone: reconnect, then register
                            // the sink again; Connect starts a fresh loop with the new cookie, and
                            // this one ends without stopping itself or clearing that loop's thread.
                            if (eventSocket.StatusCode == 403/*HttpStatusCode.Forbidden*/)
                            {
                                // Clearing the field first keeps Disconnect, which Connect calls,
                                // from trying to stop the thread that is running this very loop.
                                m_EventThread = null;
                                Connect();
                                RegisterEventSink(m_SinkItems, m_SinkTypes, m_SinkDataMode, m_SinkId, m_Sink);
                                return;
                            }
                            // A 204 or an empty body means there is nothing to deliver, and the
                            // loop polls again at once.
                            if (eventSocket.StatusCode != 204/*HttpStatusCode.NoContent*/ && eventSocket.ContentLength > 0)
                            {                                
                                if (eventSocket.StatusCode == 200/*HttpStatusCode.OK*/)
                                {
                                    ZalriRex.ApplicationServer.Formatting.DataFormatter reader = ZalriRex.ApplicationServer.Formatting.DataFormatter.GetFromPool();
                                    try
                                    {
                                        reader.Initialize(eventSocket.RawData, 0, eventSocket.ContentLength, false);
                                        // The event count is a big-endian 16-bit value: bytes 0x01
                                        // 0x02 give 258.
                                        uint eventCount = (uint)(reader.ReadByte() << 8 | reader.ReadByte());
                                        for (uint i = 0; i < eventCount; ++i)
                                        {
                                            ulong idSequence = 0;
                                            // The eight sequence bytes arrive least significant
                                            // first; each byte enters at the top and is shifted
                                            // down by the later ones, so 01 followed by seven 00
                                            // bytes gives 1.
                                            for (int j = 0; j < 8; ++j)
                                            {
                                                idSequence >>= 8;
                                                idSequence |= (ulong)reader.ReadByte() << 56;
                                            }
                                            object[] args = null;
                                            // A count of 255 marks an event without a parameter
                                            // list, so args stays null and nothing more is read
                                            // for that event.
                                            int paramCount = reader.ReadByte();
                                            if (paramCount != 255)
                                            {
                                                args = new object[paramCount];
                                                for (int j = 0; j < paramCount; ++j)
                                                {
                                                    args[j] = reader.Deserialize();
                                                }
                                            }
                                            // Events at or below the last sequence are skipped,
                                            // but their bytes have already been read, so decoding
                                            // stays aligned; a gap is traced and accepted, so
                                            // after 5 an event with sequence 8 sets the sequence
                                            // to 8.
                                            if (idSequence > sequence)
                                            {
                                                if (idSequence > (sequence + 1))
                                                {
                                                    Trace.WriteLine("Sequence broken", "Dispatcher HTTP client");
                                                }
                                                sequence = idSequence;
                                                // The first three arguments are the event
                                                // descriptor, the name and the value, so every event
                                                // carrying a parameter list needs at least three
                                                // entries; one without a list has nothing to deliver.
                                                if (args != null)
                                                    DispatchEvent(new DispatcherEventInfo((string)args[0]), (string)args[1], args[2]);
                                            }
                                        }
                                    }
                                    finally
                                    {
                                        ZalriRex.ApplicationServer.Formatting.DataFormatter.ReleaseToPool(reader);
                                    }
                                }
                                else
                                {
                                    // A status other than 200 or 204 that carries a body waits 100
                                    // ms, then polls again.
                                    System.Threading.Thread.Sleep(100);
                                }
                            }
                        }
                    }
                    catch (WebException x)
                    {
                        // Forbidden means the server session is gone: reconnect, then register the
                        // sink again with the stored settings; the fresh loop restarts the sequence
                        // from 0, and this one ends as above.
                        if ((x.Status == WebExceptionStatus.ProtocolError) &&
                            ((HttpWebResponse)x.Response).StatusCode == HttpStatusCode.Forbidden)
                        {
                            sequence = 0;
                            m_EventThread = null;
                            Connect();
                            RegisterEventSink(m_SinkItems, m_SinkTypes, m_SinkDataMode, m_SinkId, m_Sink);
                            return;
                        }
                        else if (x.Status != WebExceptionStatus.Timeout)
                        {
                            // Other network errors wait 100 ms before the next poll, while a
                            // timeout polls again at once.
                            System.Threading.Thread.Sleep(100);
                        }
                    }
                    catch (Exception)
                    {
                        // Any other failure, including one thrown while decoding events, waits 100
                        // ms and keeps polling; events dispatched before the failure have already
                        // raised the sequence, so they are not delivered twice.
                        System.Threading.Thread.Sleep(100);
                    }
                }
            }
            catch(ThreadAbortException)
            {
            }
            m_EventThread = null;
        }

        /// <summary>
        /// Marks the link disposed before disconnecting, so HttpEventLoop stops at its next check
        /// and Connect throws from then on; a second call does nothing, and failures in Disconnect
        /// are ignored.
        /// </summary>
        public override void Dispose()
        {
            if (!m_Disposed)
            {
                m_Disposed = true ;
                try
                {
                    Disconnect() ;
                }
                catch
                {
                }
                base.Dispose() ;
            }
        }

        /// <summary>
        /// Sends a sink request with the item mask, event types, data mode and sink id, and returns
        /// the first reply line as the sink id, or null when the reply is neither 200 nor 204 or
        /// has no lines. A null sinkId is sent as an empty sink= value.
        /// </summary>
        protected override string DoRegisterEventSink(DispatcherItemTypes items, DispatcherEventTypes types, DispatcherDataModes dataMode, string sinkId)
        {
            ResponseData responseData =  GetResponseData(BuildRequest("sink", new string[] { 
                "items",
                ((int)items).ToString(), 
                "types",
                ((int)types).ToString(), 
                "mode",
                ((int)dataMode).ToString(), 
                "sink",
                sinkId }, null));

            if (!responseData.Valid || responseData.Count < 1)
            {
                return null;
            }

            return responseData[0];
        }

        protected override void DoUnregisterEventSink(string sinkId)
        {
            // The reply is ignored, so unregistering reports nothing back.
            GetResponseData(BuildRequest("unsink", new string[] { "sink", sinkId }, null));
        }

        /// <summary>
        /// Posts a binary AddItem command: command byte, item type byte, serialized item id, then
        /// the UTC timestamp and its offset in minutes; it succeeds only when the post completes
        /// with status 200.
        /// </summary>
        protected override bool DoAddItem(DispatcherItemTypes item, string itemId)
        {
            DataFormatter formatter = DataFormatter.GetFromPool() ;
            try
            {
                formatter.WriteByte((byte)DispatcherCommandItems.AddItem);
                formatter.WriteByte((byte)item);
                formatter.Serialize(itemId);

                int offset;
                DateTime timestamp;
                
                // A time from SetTimestamp applies to this one command and is cleared here;
                // otherwise the current local time is used. Offset and UTC time both come from
                // DispatcherEventInfo.TimeZone, so an offset of 1.5 h is sent as 90.
                if (m_NextTimestamp != DateTime.MinValue)
                {
                    offset = Convert.ToInt32(DispatcherEventInfo.TimeZone.GetUtcOffset(m_NextTimestamp).TotalMinutes);
                    timestamp = DispatcherEventInfo.TimeZone.ToUniversalTime(m_NextTimestamp);
                    m_NextTimestamp = DateTime.MinValue;
                }
                else
                {
                    DateTime dt = DateTime.Now;
                    offset = Convert.ToInt32(DispatcherEventInfo.TimeZone.GetUtcOffset(dt).TotalMinutes);
                    timestamp = DispatcherEventInfo.TimeZone.ToUniversalTime(dt);
                }

                formatter.Serialize(timestamp);
                formatter.Serialize(offset);

                // The socket stays locked for the post and the status check, since the status
                // belongs to whatever request ran last on it.
                lock (m_ClientSocket)
                {                    
                    if (!m_ClientSocket.Post(
                        m_BaseUri.PathAndQuery, 
                        formatter.UnderlyingBuffer, 
                        0,
                        (int)formatter.Length)
                        )
                    {
                        return false ;
                    }
                    if (m_ClientSocket.StatusCode != 200)
                    {
                        return false ;
                    }
                }
            }
            finally
            {
                DataFormatter.ReleaseToPool(formatter);
            }
            return true ;
        }

        /// <summary>
        /// Same layout as DoAddItem with the RemoveItem command byte, and it also consumes a
        /// pending SetTimestamp value.
        /// </summary>
        protected override bool DoRemoveItem(DispatcherItemTypes item, string itemId)
        {
            DataFormatter formatter = DataFormatter.GetFromPool();
            try
            {
                formatter.WriteByte((byte)DispatcherCommandItems.RemoveItem);
                formatter.WriteByte((byte)item);
                formatter.Serialize(itemId);

                int offset;
                DateTime timestamp;

                if (m_NextTimestamp != DateTime.MinValue)
                {
                    offset = Convert.ToInt32(DispatcherEventInfo.TimeZone.GetUtcOffset(m_NextTimestamp).TotalMinutes);
                    timestamp = DispatcherEventInfo.TimeZone.ToUniversalTime(m_NextTimestamp);
                    m_NextTimestamp = DateTime.MinValue;
                }
                else
                {
                    DateTime dt = DateTime.Now;
                    offset = Convert.ToInt32(DispatcherEventInfo.TimeZone.GetUtcOffset(dt).TotalMinutes);
                    timestamp = DispatcherEventInfo.TimeZone.ToUniversalTime(dt);
                }

                formatter.Serialize(timestamp);
                formatter.Serialize(offset);

                lock (m_ClientSocket)
                {
                    if (!m_ClientSocket.Post(
                        m_BaseUri.PathAndQuery, 
                        formatter.UnderlyingBuffer, 
                        0,
                        (int)formatter.Length)
                        )
                    {
                        return false;
                    }
                    if (m_ClientSocket.StatusCode != 200)
                    {
                        return false;
                    }
                }
            }
            finally
            {
                DataFormatter.ReleaseToPool(formatter);
            }
            return true;
        }

        /// <summary>
        /// Lock and unlock carry only the command byte, the item type and the item id, with no
        /// timestamp, so a pending SetTimestamp value stays for the next timestamped command.
        /// </summary>
        protected override bool DoLockItem(DispatcherItemTypes item, string itemId)
        {
            DataFormatter formatter = DataFormatter.GetFromPool();
            try
            {
                formatter.WriteByte((byte)DispatcherCommandItems.ItemLock);
                formatter.WriteByte((byte)item);
                formatter.Serialize(itemId);
                
                lock (m_ClientSocket)
                {
                    if (!m_ClientSocket.Post(
                        m_BaseUri.PathAndQuery, 
                        formatter.UnderlyingBuffer, 
                        0,
                        (int)formatter.Length)
                        )
                    {
                        return false;
                    }
                    if (m_ClientSocket.StatusCode != 200)
                    {
                        return false;
                    }
                }
            }
            finally
            {
                DataFormatter.ReleaseToPool(formatter);
            }
            return true;
        }

        /// <summary>
        /// Mirrors DoLockItem with the ItemUnlock command byte.
        /// </summary>
        protected override bool DoUnlockItem(DispatcherItemTypes item, string itemId)
        {
            DataFormatter formatter = DataFormatter.GetFromPool();
            try
            {
                formatter.WriteByte((byte)DispatcherCommandItems.ItemUnlock);
                formatter.WriteByte((byte)item);
                formatter.Serialize(itemId);

                lock (m_ClientSocket)
                {
                    if (!m_ClientSocket.Post(
                        m_BaseUri.PathAndQuery, 
                        formatter.UnderlyingBuffer, 
                        0,
                        (int)formatter.Length)
                        )
                    {
                        return false;
                    }
                    if (m_ClientSocket.StatusCode != 200)
                    {
                        return false;
                    }
                }
            }
            finally
            {
                DataFormatter.ReleaseToPool(formatter);
            }
            return true;
        }

        /// <summary>
        /// Lists the items of one type with a synchronous lst query; each reply line becomes a
        /// BaseDispatcherItem with that line as its id, and a 200 or 204 reply without lines gives
        /// an empty array.
        /// </summary>
        protected override IDispatcherItem[] DoListItems(DispatcherItemTypes item)
        {
            // The query comes out as ?action=lst&items=<n>&id=&key=, with empty id and key.
            ResponseData responseData = GetResponseData(BuildRequest(false, "lst", item, null)) ;
            // A reply other than 200 or 204 returns null rather than an empty array.
            if (!responseData.Valid)
            {
                return null ;
            }
            IDispatcherItem[] items = new IDispatcherItem[responseData.Count] ;
            for (int i = 0 ; i < responseData.Count ; ++i)
            {
                items[i] = new BaseDispatcherItem(item, responseData[i]) ;
            }
            return items ;
        }

        /// <summary>
        /// Reads all data of one item with a get query and no key; each line splits at its first
        /// space or comma. "k =v" gives key k with v deserialized, "k text" keeps the string
        /// "text", and a line without a separator gives key k with a null value.
        /// </summary>
        protected override IDispatcherData[] DoListItemData(DispatcherItemTypes item, string itemId)
        {
            ResponseData responseData = GetResponseData(BuildRequest(false, "get", item, itemId)) ;
            if (!responseData.Valid)
            {
                return null ;
            }

            IDispatcherData[] datas = new BaseDispatcherData[responseData.Count] ;

            for (int i = 0 ; i < responseData.Count ; ++i)
            {
                string[] parts = responseData[i].Split(ListSeparator, 2) ;
                if (parts.Length == 2)
                {
                    if (parts[1].Length > 0 && parts[1][0] == '=')
                    {
                        FormatterTool formatter = FormatterTool.GetFromPool() ;
                        try
                        {
                            // A value that fails to deserialize leaves that slot null, so the
                            // array can hold null entries.
                            datas[i] = new BaseDispatcherData(item, itemId, parts[0], formatter.Deserialize(parts[1].Substring(1))) ;
                        }
                        catch
                        {
                        }
                        finally
                        {
                            FormatterTool.ReleaseToPool(formatter);
                        }
                    }
                    else
                    {
                        datas[i] = new BaseDispatcherData(item, itemId, parts[0], parts[1]) ;
                    }
                }
                else
                {
                    datas[i] = new BaseDispatcherData(item, itemId, parts[0], null) ;
                }
            }

            return datas ;
        }

        /// <summary>
        /// Sends the requested keys as body lines of a get query and maps each reply line by
        /// position: "=..." is deserialized, a lone "=" gives null, and any other line is returned
        /// as the string itself.
        /// </summary>
        protected override object[] DoGetItemData(DispatcherItemTypes item, string itemId, string[] keys)
        {
            ResponseData responseData = GetResponseData(BuildRequest(false, "get", item, itemId, keys, null));
            if (!responseData.Valid)
            {
                return null ;
            }

            // One entry per non-empty reply line, matched to the requested keys only by position.
            object[] values = new object[responseData.Count];
            for (int i = 0; i < responseData.Count; ++i)
            {
                if (responseData[i].Length > 0 && responseData[i][0] == '=')
                {
                    if (responseData[i].Length > 1)
                    {
                        FormatterTool formatter = FormatterTool.GetFromPool();
                        try
                        {
                            values[i] = formatter.Deserialize(responseData[i].Substring(1));
                        }
                        catch
                        {
                        }
                        finally
                        {
                            FormatterTool.ReleaseToPool(formatter);
                        }
                    }
                    else
                    {
                        values[i] = null;
                    }
                }
                else
                {
                    values[i] = responseData[i];
                }

            }

            return values ;
        }

        /// <summary>
        /// Posts SetItemData, with the persistent flag combined into the command byte when asked,
        /// followed by item type, item id, timestamp, offset, a 0 byte and then the serialized key
        /// and value.
        /// </summary>
        protected override bool DoSetItemData(DispatcherItemTypes item, string itemId, string key, object value, bool persistent)
        {
            DataFormatter formatter = DataFormatter.GetFromPool();
            try
            {
                formatter.WriteByte((byte)(DispatcherCommandItems.SetItemData | (persistent ? DispatcherCommandItems.PersistentItemData : DispatcherCommandItems.None)));
                formatter.WriteByte((byte)item);
                formatter.Serialize(itemId);

                int offset;
                DateTime timestamp;

                if (m_NextTimestamp != DateTime.MinValue)
                {
                    offset = Convert.ToInt32(DispatcherEventInfo.TimeZone.GetUtcOffset(m_NextTimestamp).TotalMinutes);
                    timestamp = DispatcherEventInfo.TimeZone.ToUniversalTime(m_NextTimestamp);
                    m_NextTimestamp = DateTime.MinValue;
                }
                else
                {
                    DateTime dt = DateTime.Now;
                    offset = Convert.ToInt32(DispatcherEventInfo.TimeZone.GetUtcOffset(dt).TotalMinutes);
                    timestamp = DispatcherEventInfo.TimeZone.ToUniversalTime(dt);
                }

                formatter.Serialize(timestamp);
                formatter.Serialize(offset);
                                        
                // Each key/value pair is preceded by a 0 byte, here and in the multi-key form,
                // which puts 0xff and a count before its pairs.
                formatter.WriteByte((byte)0);
                formatter.Serialize(key);
                formatter.Serialize(value);

                lock (m_ClientSocket)
                {
                    if (!m_ClientSocket.Post(
                        m_BaseUri.PathAndQuery,
                        formatter.UnderlyingBuffer,
                        0,
                        (int)formatter.Length)
                        )
                    {
                        return false;
                    }
                    if (m_ClientSocket.StatusCode != 200)
                    {
                        return false;
                    }
                }
            }
            finally
            {
                DataFormatter.ReleaseToPool(formatter);
            }
            return true;           
        }

        /// <summary>
        /// Zero keys succeed without a request and one key reuses the single-key form, so the 255
        /// limit only matters from two keys up; values needs at least as many entries as keys.
        /// </summary>
        protected override bool DoSetItemData(DispatcherItemTypes item, string itemId, string[] keys, object[] values, bool persistent)
        {
            int count = keys.Length ;
            if (count == 0)
            {
                return true ;
            }
            else if (count == 1)
            {
                return DoSetItemData(item, itemId, keys[0], values[0], persistent);
            } 
            if (count > 255)
            {
                throw new ArgumentOutOfRangeException("keys");
            }

            DataFormatter formatter = DataFormatter.GetFromPool();
            try
            {
                formatter.WriteByte((byte)(DispatcherCommandItems.SetItemData | (persistent ? DispatcherCommandItems.PersistentItemData : DispatcherCommandItems.None)));
                formatter.WriteByte((byte)item);
                formatter.Serialize(itemId);

                int offset;
                DateTime timestamp;

                if (m_NextTimestamp != DateTime.MinValue)
                {
                    offset = Convert.ToInt32(DispatcherEventInfo.TimeZone.GetUtcOffset(m_NextTimestamp).TotalMinutes);
                    timestamp = DispatcherEventInfo.TimeZone.ToUniversalTime(m_NextTimestamp);
                    m_NextTimestamp = DateTime.MinValue;
                }
                else
                {
                    DateTime dt = DateTime.Now;
                    offset = Convert.ToInt32(DispatcherEventInfo.TimeZone.GetUtcOffset(dt).TotalMinutes);
                    timestamp = DispatcherEventInfo.TimeZone.ToUniversalTime(dt);
                }

                formatter.Serialize(timestamp);
                formatter.Serialize(offset);

                formatter.WriteByte((byte)0xff);
                // The count travels in one byte, which is why more than 255 keys are rejected
                // above.
                formatter.WriteByte((byte)count);
                for (int i = 0; i < count; ++i)
                {
                    formatter.WriteByte((byte)0);
                    formatter.Serialize(keys[i]);
                    formatter.Serialize(values[i]);
                }

                lock (m_ClientSocket)
                {
                    if (!m_ClientSocket.Post(
                        m_BaseUri.PathAndQuery, 
                        formatter.UnderlyingBuffer, 
                        0,
                        (int)formatter.Length)
                        )
                    {
                        return false;
                    }
                    if (m_ClientSocket.StatusCode != 200)
                    {
                        return false;
                    }
                }
            }
            finally
            {
                DataFormatter.ReleaseToPool(formatter);
            }
            return true;
        }

        /// <summary>
        /// Gets one key with a get query; only a 200 or 204 reply with exactly one line yields a
        /// value, deserialized after a leading "=" or returned as text, and anything else gives
        /// null.
        /// </summary>
        protected override object DoGetItemData(DispatcherItemTypes item, string itemId, string key)
        {
            object value = null ;
            ResponseData responseData = GetResponseData(BuildRequest(false, "get", item, itemId, key, null)) ;
            if (responseData.Valid && responseData.Count == 1)
            {
                if (responseData[0].Length > 0 && responseData[0][0] == '=')
                {
                    FormatterTool formatter = FormatterTool.GetFromPool() ;
                    try
                    {
                        value = formatter.Deserialize(responseData[0].Substring(1)) ;
                    }
                    catch
                    {
                    }
                    finally
                    {
                        FormatterTool.ReleaseToPool(formatter);
                    }
                }
                else
                {
                    value = responseData[0] ;
                }
            }
            return value ;
        }

        /// <summary>
        /// Posts TriggerItem with the timestamp fields, a 0 byte, the trigger id and the serialized
        /// parameters; success is a completed post with status 200.
        /// </summary>
        protected override bool DoTriggerItem(DispatcherItemTypes item, string itemId, string triggerId, object parameters)
        {
            DataFormatter formatter = DataFormatter.GetFromPool();
            try
            {
                formatter.WriteByte((byte)DispatcherCommandItems.TriggerItem);
                formatter.WriteByte((byte)item);
                formatter.Serialize(itemId);

                int offset;
                DateTime timestamp;

                if (m_NextTimestamp != DateTime.MinValue)
                {
                    offset = Convert.ToInt32(DispatcherEventInfo.TimeZone.GetUtcOffset(m_NextTimestamp).TotalMinutes);
                    timestamp = DispatcherEventInfo.TimeZone.ToUniversalTime(m_NextTimestamp);
                    m_NextTimestamp = DateTime.MinValue;
                }
                else
                {
                    DateTime dt = DateTime.Now;
                    offset = Convert.ToInt32(DispatcherEventInfo.TimeZone.GetUtcOffset(dt).TotalMinutes);
                    timestamp = DispatcherEventInfo.TimeZone.ToUniversalTime(dt);
                }

                formatter.Serialize(timestamp);
                formatter.Serialize(offset);

                formatter.WriteByte((byte)0);
                formatter.Serialize(triggerId);
                formatter.Serialize(parameters);

                lock (m_ClientSocket)
                {
                    if (!m_ClientSocket.Post(
                        m_BaseUri.PathAndQuery, 
                        formatter.UnderlyingBuffer, 
                        0,
                        (int)formatter.Length)
                        )
                    {
                        return false;
                    }
                    if (m_ClientSocket.StatusCode != 200)
                    {
                        return false;
                    }
                }
            }
            finally
            {
                DataFormatter.ReleaseToPool(formatter);
            }
            return true;
        }

        /// <summary>
        /// Like DoTriggerItem with the ExecuteItem command, but a 200 reply with a body is read
        /// back into the same pooled formatter, and the deserialized object is the result.
        /// </summary>
        protected override object DoExecuteItem(DispatcherItemTypes item, string itemId, string triggerId, object parameters)
        {
            DataFormatter formatter = DataFormatter.GetFromPool();
            object result = null;
            try
            {
                formatter.WriteByte((byte)DispatcherCommandItems.ExecuteItem);
                formatter.WriteByte((byte)item);
                formatter.Serialize(itemId);

                int offset;
                DateTime timestamp;

                if (m_NextTimestamp != DateTime.MinValue)
                {
                    offset = Convert.ToInt32(DispatcherEventInfo.TimeZone.GetUtcOffset(m_NextTimestamp).TotalMinutes);
                    timestamp = DispatcherEventInfo.TimeZone.ToUniversalTime(m_NextTimestamp);
                    m_NextTimestamp = DateTime.MinValue;
                }
                else
                {
                    DateTime dt = DateTime.Now;
                    offset = Convert.ToInt32(DispatcherEventInfo.TimeZone.GetUtcOffset(dt).TotalMinutes);
                    timestamp = DispatcherEventInfo.TimeZone.ToUniversalTime(dt);
                }

                formatter.Serialize(timestamp);
                formatter.Serialize(offset);

                formatter.WriteByte((byte)0);
                formatter.Serialize(triggerId);
                formatter.Serialize(parameters);

                lock (m_ClientSocket)
                {
                    if (!m_ClientSocket.Post(
                        m_BaseUri.PathAndQuery, 
                        formatter.UnderlyingBuffer, 
                        0,
                        (int)formatter.Length)
                        )
                    {
                        return false;
                    }
                    if (m_ClientSocket.StatusCode != 200)
                    {
                        return false;
                    }
                    if (m_ClientSocket.ContentLength > 0)
                    {
                        // The formatter that wrote the command is reused to read the reply, since
                        // the command bytes are no longer needed once posted.
                        formatter.Initialize(m_ClientSocket.RawData, 0, m_ClientSocket.ContentLength, false);
                        result = formatter.Deserialize();
                    }
                }
            }
            finally
            {
                DataFormatter.ReleaseToPool(formatter);
            }
            return result;
        }

        /// <summary>
        /// Sends LoadAssembly with a 0 item byte, the assembly's full name and an empty byte array,
        /// the layout the other overload fills with the raw image.
        /// </summary>
        protected override bool DoLoadDynamicAssembly(string fullName)
        {
            DataFormatter formatter = DataFormatter.GetFromPool();
            try
            {
                formatter.WriteByte((byte)DispatcherCommandItems.LoadAssembly);
                formatter.WriteByte((byte)0);
                formatter.Serialize(fullName);
                formatter.Serialize(new byte[0]);
                lock (m_ClientSocket)
                {
                    if (!m_ClientSocket.Post(
                        m_BaseUri.PathAndQuery, 
                        formatter.UnderlyingBuffer, 
                        0,
                        (int)formatter.Length)
                        )
                    {
                        return false;
                    }
                    if (m_ClientSocket.StatusCode != 200)
                    {
                        return false;
                    }
                }
            }
            finally
            {
                DataFormatter.ReleaseToPool(formatter);
            }
            return true;
        }

        /// <summary>
        /// Sends the assembly's bytes with its full name; success is a completed post with status
        /// 200.
        /// </summary>
        protected override bool DoLoadDynamicAssembly(string fullName, byte[] rawAssembly)
        {
            DataFormatter formatter = DataFormatter.GetFromPool();
            try
            {
                formatter.WriteByte((byte)DispatcherCommandItems.LoadAssembly);
                formatter.WriteByte((byte)0);
                formatter.Serialize(fullName);
                formatter.Serialize(rawAssembly);
                lock (m_ClientSocket)
                {
                    if (!m_ClientSocket.Post(
                        m_BaseUri.PathAndQuery, 
                        formatter.UnderlyingBuffer, 
                        0,
                        (int)formatter.Length)
                        )
                    {
                        return false;
                    }
                    if (m_ClientSocket.StatusCode != 200)
                    {
                        return false;
                    }
                }
            }
            finally
            {
                DataFormatter.ReleaseToPool(formatter);
            }
            return true;
        }

        /// <summary>
        /// Fetches an assembly image with a coff query that passes the full name as the id; only a
        /// single "=" line is deserialized and cast to byte[], and any failure leaves null.
        /// </summary>
        protected override byte[] DoGetRawAssembly(string fullName)
        {
            byte[] rawAssembly = null ;

            ResponseData responseData = GetResponseData(BuildRequest(false, "coff", DispatcherItemTypes.None, fullName));
            if (responseData.Valid && responseData.Count == 1 && responseData[0].Length > 0 && responseData[0][0] == '=')
            {
                FormatterTool formatter = FormatterTool.GetFromPool();
                try
                {
                    rawAssembly = (byte[])formatter.Deserialize(responseData[0].Substring(1));
                }
                catch
                {
                }
                finally
                {
                    FormatterTool.ReleaseToPool(formatter);
                }
            }

            return rawAssembly ;
        }

        protected override IDispatcherBatch DoBeginBatch()
        {
            // Each batch posts over this link's shared socket to its base URI.
            return new DispatcherHttpLinkBatch(this);
        }

        protected override bool DoGetItemOpaqueData(DispatcherItemTypes item, string itemId, string key, out byte[] value)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        protected override bool DoSetItemOpaqueData(DispatcherItemTypes item, string itemId, string key, byte[] value)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Stores a time for the next timestamped command only (add, remove, set data, trigger or
        /// execute); lock and unlock leave it pending.
        /// </summary>
        public void SetTimestamp(DateTime timestamp)
        {
            m_NextTimestamp = timestamp;
        }

        private class RequestInfo
        {
            public Uri QueryUri;
            public byte[] PostData;
        }
    }
}
