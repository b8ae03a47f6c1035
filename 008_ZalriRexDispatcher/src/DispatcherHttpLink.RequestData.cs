/*
 * Carries one HTTP request and one parsed reply between DispatcherHttpLink and its
 * HttpClientSocket. RequestData holds an absolute URI and optional body bytes. Exec sends only the
 * path and query: a GET when there is no body, otherwise a POST of the Offset/Count slice.
 * ResponseData keeps the status code and the non-empty lines of the reply text, and only 200 and
 * 204 count as Valid.
 */
using System;
using System.Net;
using System.Timers;
using System.Collections.Generic;

using ZalriRex.Client;

namespace ZalriRex.Dispatcher
{
    internal class RequestData
    {
        public DispatcherHttpLink Link;
        public Uri Uri;
        public byte[] PostData;
        public int Offset;
        public int Count;

        public RequestData(DispatcherHttpLink link, Uri uri) : this(link, uri, null)
        {

        }

        /// <summary>
        /// A null body gives Count 0, but Exec chooses GET or POST by testing PostData, not Count.
        /// </summary>
        public RequestData(DispatcherHttpLink link, Uri uri, byte[] postData) : this(link, uri, postData, 0, (postData == null ? 0 : postData.Length))
        {

        }

        public RequestData(DispatcherHttpLink link, Uri uri, byte[] postData, int offset, int count)
        {
            Link = link;
            Uri = uri;
            PostData = postData;
            Offset = offset;
            Count = count;
        }

       public void Exec(HttpClientSocket clientSocket)
        {
            if (PostData == null)
            {
                clientSocket.Get(Uri.PathAndQuery);
            }
            else
            {
                clientSocket.Post(Uri.PathAndQuery, PostData, Offset, Count, "application/octet-stream");
            }
        }
    }

    internal class ResponseData : List<string>
    {
        protected HttpStatusCode m_StatusCode;
        /// <summary>
        /// One instance with status 403 and no lines, shared by every caller that reads Forbidden.
        /// </summary>
        private static ResponseData m_Forbidden = new ResponseData(HttpStatusCode.Forbidden);
        public static ResponseData Forbidden
        { get { return m_Forbidden; } }

        private ResponseData()
        {
        }

        internal ResponseData(HttpStatusCode statusCode) : this(statusCode, null)
        {
        }

        private static char[] m_ResponseSeparator = new char[] { '\r', '\n' };
        internal ResponseData(HttpStatusCode statusCode, string rawResponse)
        {
            m_StatusCode = statusCode;

            if (!string.IsNullOrEmpty(rawResponse))
            {
                // CR and LF both split the text and empty entries are dropped, so "a\r\n\r\nb"
                // yields the two lines a and b, and blank lines in a reply are lost.
                foreach (string line in rawResponse.Split(m_ResponseSeparator, StringSplitOptions.RemoveEmptyEntries))
                {
                    Add(line);
                }
            }
        }

        public HttpStatusCode StatusCode
        {
            get { return m_StatusCode; }
        }

        public bool Valid
        {
            get { return ((m_StatusCode == HttpStatusCode.OK) || (m_StatusCode == HttpStatusCode.NoContent)); }
        }
    }
}
