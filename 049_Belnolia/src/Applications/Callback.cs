/*
 * Holds two small adapters. Callback is an appointment record that never reports itself as a
 * dummy. MyWebRequest presents an application-server HTTP request as a System.Net.WebRequest by
 * copying its headers and verb and forwarding its URL and content type.
 */
using System;

using Belnolia.Agenda;

namespace Belnolia.Applications
{
    internal class Callback : IAppointment
    {
        /// <summary>
        /// agentId is stored as MemberId. Title and Description stay null until they are set.
        /// </summary>
        public Callback(string id, string agentId, DateTime startTime, DateTime endTime)
        {
            Id = id;
            MemberId = agentId;
            StartTime = startTime;
            EndTime = endTime;
        }

        public string Id { get; private set; }
        public string MemberId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public bool Dummy { get { return false; } }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
    }

    internal class MyWebRequest : System.Net.WebRequest
    {
        public MyWebRequest(ZalriRex.ApplicationServer.IHttpRequest request)
        {
            m_Request = request;
            // Headers and Method are copied once here, so later changes to the source request do
            // not show up. RequestUri and ContentType read the source on each call.
            for (var i = 0; i < m_Request.Headers.Count; i++)
            {
                Headers.Add(m_Request.Headers[i].Name, m_Request.Headers[i].Value);
            }
            Method = m_Request.Verb;
        }

        public override System.Net.WebHeaderCollection Headers { get { return m_Headers; } set { m_Headers = value; } }

        public override string Method { get { return m_Method; } set { m_Method = value; } }

        public override Uri RequestUri { get { return m_Request.Url; } }

        /// <summary>
        /// Setting goes to the base class and does not change what this getter returns.
        /// </summary>
        public override string ContentType { get { return m_Request.Headers["content-type"].Value; } set { base.ContentType = value; } }

        private ZalriRex.ApplicationServer.IHttpRequest m_Request;

        private System.Net.WebHeaderCollection m_Headers = new System.Net.WebHeaderCollection();

        private string m_Method;
    }
}
