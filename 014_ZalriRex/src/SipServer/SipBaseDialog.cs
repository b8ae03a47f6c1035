/*
 * Keeps the state of one SIP dialog and builds in-dialog requests from it. The constructor fills
 * the Call-ID, tags, URIs, CSeq counters, route set, remote target and channel key from the
 * opening request and its response or NOTIFY, and the header each value comes from depends on
 * whether that request was received or sent. Initiate turns this state into a routed request; the
 * Send methods add a body or headers to it and pass it to the core's Process. SendAck builds its
 * own request and gives it straight to the transport. Each Initiate call moves m_LocalSeq forward,
 * so requests built through it carry rising CSeq numbers.
 */
using System;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Configuration;
using ZalriRex.ApplicationServer.Diagnostics;
using System.Text;

namespace ZalriRex.SipServer
{
    /// <summary>
    /// Base for dialogs started by an INVITE or SUBSCRIBE exchange. DomainType is copied from the
    /// opening request.
    /// </summary>
    public abstract class SipBaseDialog : ISipDialog, IDomainTypeProvider
    {
        /// <summary>
        /// The core supplies Settings for channel lookup, Process for most requests and Transport
        /// for ACKs.
        /// </summary>
        protected UACore m_Core;
        /// <summary>
        /// Protocol of the opening request's top Via, reused on the Via of every request built
        /// here.
        /// </summary>
        protected Protocol m_InitialProtocol;
        protected string m_CallID;
        protected string m_RemoteTag;
        protected string m_LocalTag;
        protected bool m_Secure;
        protected SipURI m_RemoteUri;
        protected SipURI m_LocalUri;
        /// <summary>
        /// Holds -1 when the peer opened the dialog, so the first Initiate picks a random start
        /// instead of incrementing.
        /// </summary>
        protected int m_LocalSeq;
        /// <summary>
        /// -1 means no CSeq from the peer is known yet, which is the case when this side sent the
        /// opening request.
        /// </summary>
        protected int m_RemoteSeq = -1;
        protected SipURI m_RemoteTarget;
        /// <summary>
        /// Null when this side sent the request and the answer had no Record-Route. Both null and
        /// empty mean no Route headers are added.
        /// </summary>
        protected RecordRouteHeaderCollection m_RouteSet;
        protected string m_Host = string.Empty;
        /// <summary>
        /// Key used to look up ChannelSettings in Initiate and SendAck. If no channel is found,
        /// nothing is sent.
        /// </summary>
        protected string m_ChannelKey = string.Empty;
        protected bool m_Early;
        protected bool m_AckIsSent;
        // Whether we own the m_callid or not (sent INVITE or not)
        protected bool m_CallIdOwned;

        /// <summary>
        /// Set when the dialog is created and refreshed by SendInvite, SendAck and SendRefer, but
        /// not by BYE, INFO or MESSAGE.
        /// </summary>
        protected DateTime m_LastRealActivity = DateTime.Now;

        protected string m_DomainType;
        public string DomainType
        {
            get { return m_DomainType; }
        }

        /// <summary>
        /// Public setter, so code outside this class can record the peer's latest CSeq.
        /// </summary>
        public int RemoteSeq
        {
            get
            {
                return m_RemoteSeq;
            }

            set
            {
                m_RemoteSeq = value;
            }
        }

        // We can only early cancel the dialog iif our request has been
        // received and our response is not of code 100 (see 9.1 in RFC 3261)
        public bool IsEarly
        {
            get { return m_Early; }
        }

        /// <summary>The Call-ID of the dialog.</summary>
        public string CallId
        {
            get { return m_CallID; }
        }

        /// <summary>
        /// Plain concatenation with no separator, so Call-ID "abc", remote tag "x" and local tag
        /// "y" give "abcxy". A null tag adds nothing.
        /// </summary>
        public string Key
        {
            get
            {
                return m_CallID + m_RemoteTag + m_LocalTag;
            }
        }

        /// <summary>
        /// Local and remote roles swap by direction. For a received request, the local identity
        /// comes from the answer's To and the remote one from the request's From. For a sent
        /// request, the local identity is the request's From.
        /// </summary>
        protected SipBaseDialog(UACore core, SipRequest InviteOrSubscribe, SipMessage ResponseOrNotify)
        {
            m_DomainType = InviteOrSubscribe.DomainType;

            m_Core = core;

            m_InitialProtocol = InviteOrSubscribe.SipHeaders.Via[0].Protocol;

            m_AckIsSent = false;

            // The peer sent the request, so its Record-Route and Contact describe the path and
            // target back to it.
            if (InviteOrSubscribe.IsReceived)
            {
                m_RouteSet = InviteOrSubscribe.SipHeaders.RecordRoute;
                m_Secure = InviteOrSubscribe.RequestLine.URI.Secure;
                m_RemoteTarget = InviteOrSubscribe.SipHeaders.Contact[0].Uri;

                m_RemoteSeq = InviteOrSubscribe.SipHeaders.CSeq.Sequence;
                m_LocalSeq = -1;

                m_CallID = InviteOrSubscribe.SipHeaders.CallID.ToString();
                m_LocalTag = ResponseOrNotify.SipHeaders.To.Parameters.Tag;
                m_RemoteTag = ResponseOrNotify.SipHeaders.From.Parameters.Tag;
                m_LocalUri = ResponseOrNotify.SipHeaders.To.Uri;
                m_RemoteUri = InviteOrSubscribe.SipHeaders.From.Uri;

                m_ChannelKey = InviteOrSubscribe.ClientChannel.ChannelSettingsKey;

                m_Host = InviteOrSubscribe.Host;

                m_CallIdOwned = false;
            }
            else
            {
                m_Secure = InviteOrSubscribe.RequestLine.URI.Secure;

                if(ResponseOrNotify.SipHeaders.RecordRoute != null && ResponseOrNotify.SipHeaders.RecordRoute.Count > 0)
                {
                    // The route set taken from the answer is reversed, so it runs in the opposite
                    // order from the received-request case.
                    m_RouteSet = ResponseOrNotify.SipHeaders.RecordRoute;
                    m_RouteSet.Reverse();
                }
                else
                {
                    m_RouteSet = null;
                }

                if (ResponseOrNotify.SipHeaders.Contact.Count > 0)
                {
                    m_RemoteTarget = ResponseOrNotify.SipHeaders.Contact[0].Uri;
                }
                else
                {
                    // Without a Contact in the answer, requests go to the original Request-URI.
                    m_RemoteTarget = InviteOrSubscribe.RequestLine.URI;
                }

                m_RemoteSeq = -1;
                m_LocalSeq = InviteOrSubscribe.SipHeaders.CSeq.Sequence;

                m_CallID = InviteOrSubscribe.SipHeaders.CallID.ToString();
                m_LocalTag = InviteOrSubscribe.SipHeaders.From.Parameters.Tag;
                // A NOTIFY comes from the remote side, so its From carries the remote identity. A
                // response keeps the remote identity in To.
                m_RemoteTag = ResponseOrNotify is SipRequest ? ResponseOrNotify.SipHeaders.From.Parameters.Tag : ResponseOrNotify.SipHeaders.To.Parameters.Tag;

                m_LocalUri = InviteOrSubscribe.SipHeaders.From.Uri;
                m_RemoteUri = ResponseOrNotify is SipRequest ? ResponseOrNotify.SipHeaders.From.Uri : ResponseOrNotify.SipHeaders.To.Uri;
                
                m_ChannelKey = ResponseOrNotify.ClientChannel.ChannelSettingsKey;

                // We should have one (we expect a request containing a contact)
                if (InviteOrSubscribe.SipHeaders.Contact.Count > 0)
                    m_Host = InviteOrSubscribe.SipHeaders.Contact[0].Uri.Host;

                m_CallIdOwned = true;
            }

            // Early only for provisional codes other than 100. For example, 180 gives 180/100 == 1
            // and is not 100, so true; 100 gives false; 200 gives 2, so false.
            m_Early = ResponseOrNotify.StatusCode / 100 == 1 && ResponseOrNotify.StatusCode != 100;
        }

        /// <summary>
        /// Copies every field except two. The ACK flag starts cleared, and the field initializer
        /// sets LastRealActivity to the copy's creation time.
        /// </summary>
        protected SipBaseDialog(SipBaseDialog dialog)
        {
            m_DomainType = dialog.m_DomainType;

            m_InitialProtocol = dialog.m_InitialProtocol;

            m_Core = dialog.m_Core;

            m_CallID = dialog.m_CallID;
            m_RemoteTag = dialog.m_RemoteTag;
            m_LocalTag = dialog.m_LocalTag;

            m_Secure = dialog.m_Secure;

            m_RemoteUri = dialog.m_RemoteUri;
            m_LocalUri = dialog.m_LocalUri;

            m_LocalSeq = dialog.m_LocalSeq;
            m_RemoteSeq = dialog.m_RemoteSeq;

            m_RemoteTarget = dialog.m_RemoteTarget;
            m_RouteSet = dialog.m_RouteSet;

            m_Host = dialog.m_Host;

            m_ChannelKey = dialog.m_ChannelKey;

            m_Early = dialog.m_Early;

            m_AckIsSent = false;

            m_CallIdOwned = dialog.m_CallIdOwned;
        }

        /// <summary>
        /// Returns null after logging when the channel is missing, and callers skip sending then.
        /// The check comes before m_LocalSeq changes, so a failed lookup uses up no sequence
        /// number.
        /// </summary>
        protected SipRequest Initiate(SipRequest.Method method, SessionDescription sdp, IConversationProperties properties)
        {
            ChannelSettings channel = m_Core.Settings.GetChannel(m_ChannelKey);
            if (channel == null)
            {
                SipDialog.Monitoring.Log("Could not retrieve channel settings and url settings while initiating request", MonitoringLevel.ERROR);
                return null;
            }


            SipRequest request;

            // A random start in [1, Int32.MaxValue). Otherwise the counter is incremented, so a
            // stored 5 gives CSeq 6.
            if (m_LocalSeq < 0)
            {
                Random rng = new Random();
                m_LocalSeq = rng.Next(1, Int32.MaxValue);
            }
            else
            {
                ++m_LocalSeq;
            }

            request = new SipRequest(m_Core.Settings);

            // Three routing cases. With no route set, the Request-URI is the remote target. If the
            // first route has lr, the target stays in the Request-URI and every route becomes a
            // Route header. Otherwise the first route's URI becomes the Request-URI, and the rest
            // plus the remote target follow as Route headers. Example: routes [A, B] with no lr on
            // A give Request-URI A and Route B, target.
            if (m_RouteSet == null || m_RouteSet.Count == 0)
            {
                request.RequestLine = new SipRequest.RequestLineInfo(method, m_RemoteTarget);
            }
            else if (m_RouteSet[0].Uri.Parameters != null && m_RouteSet[0].Uri.Parameters.Lr)
            {
                request.RequestLine = new SipRequest.RequestLineInfo(method, m_RemoteTarget);

                for (int i = 0; i < m_RouteSet.Count; i++)
                {
                    request.SipHeaders.Route.Add(m_RouteSet[i]);
                }
            }
            else
            {
                request.RequestLine = new SipRequest.RequestLineInfo(method, m_RouteSet[0].Uri);

                for (int i = 1; i < m_RouteSet.Count; i++)
                {
                    request.SipHeaders.Route.Add(m_RouteSet[i]);
                }

                request.SipHeaders.Route.Add(m_RemoteTarget);
            }

            request.SipHeaders.CallID.Value = m_CallID;

            request.SipHeaders.To = new ToHeader(m_RemoteUri);
            // Tags are added only when known, so a null tag leaves the header without one.
            if (m_RemoteTag != null)
            {
                request.SipHeaders.To.Parameters.Tag = m_RemoteTag;
            }

            request.SipHeaders.From = new FromHeader(m_LocalUri);
            if (m_LocalTag != null)
            {
                request.SipHeaders.From.Parameters.Tag = m_LocalTag;
            }

            request.SipHeaders.CSeq = new CSeqHeader(m_LocalSeq, method);

            // Max-Forwards is always 70 for requests built here.
            request.SipHeaders.MaxForwards.Value = "70";

            // Contact uses the channel key as user part and the configured outgoing host name. The
            // port is the private one when IgnorePublic is set, otherwise the public one.
            if (m_Core.Settings.IgnorePublic)
            {
                request.SipHeaders.Contact.Add(new ContactHeader(new SipURI(false, channel.Key, null, m_Core.Settings.FredOutgoingHostName, channel.PrivatePort)));
            }
            else
            {
                request.SipHeaders.Contact.Add(new ContactHeader(new SipURI(false, channel.Key, null, m_Core.Settings.FredOutgoingHostName, channel.PublicPort)));
            }

            request.SipHeaders.Via.Insert(0, new ViaHeader());
            request.SipHeaders.Via[0].Protocol = m_InitialProtocol;
            // "z9hG4bK" is the SIP branch magic cookie. It is followed by 32 hex digits of a fresh
            // GUID and the host name, so each request gets its own branch.
            request.SipHeaders.Via[0].Parameters.Branch = "z9hG4bK" + Guid.NewGuid().ToString("N") + "-" + m_Core.Settings.FredOutgoingHostName;

            if (sdp != null)
                request.Body = sdp.ToBytes();

            // additional properties
            if (properties != null && properties.Count > 0)
            {
                // when calling http, only add used properties
                if (properties.Contains("x-cr-iex") && properties["x-cr-iex"] == "http")
                {
                    // With x-cr-iex set to "http", only the names in this array are allowed
                    // through. Any other value passes the whole property set.
                    request.AddPropertiesHeader(properties, new string[] { "x-cr-rec", "x-cr-prompt", "x-cr-ivrdir", "x-cr-ani", "x-cr-dnis", "x-cr-ivr", "x-cr-ivrcfg", "x-cr-uui", "x-cr-mongroup", "x-cr-mon", "x-cr-hmt",
                                                                                 "x-cr-ewt", "x-cr-rew", "x-cr-pos", "x-cr-rpo", "x-cr-lqp", "x-cr-lqs", "x-cr-prov", "x-cr-id", "x-cr-var" });
                }
                else
                    request.AddPropertiesHeader(properties);
            }

            // Links the request back to this dialog, and SendParams routes it through the dialog's
            // channel.
            request.Dialog = this;

            request.SendParams = new SipRequest.SendingParam(m_ChannelKey);
            return request;
        }

        /// <summary>
        /// INFO whose body is DtmfRelay output using the configured DTMF length, with the content
        /// type marked as DTMF.
        /// </summary>
        public void SendDtmf(string dtmf)
        {
            SipRequest request = Initiate(SipRequest.Method.INFO, null, null);
            if (request != null)
            {
                DtmfRelay data = new DtmfRelay(dtmf, m_Core.Settings.DtmfsLength);

                request.Body = data.ToBytes();
                request.SipHeaders.ContentType.IsDtmf = true;

                m_Core.Process(request);
            }
        }

        /// <summary>
        /// With null data the INFO goes out with no body and no custom-info content type. Only the
        /// properties supplied travel as headers.
        /// </summary>
        public void SendCustomInfo(string data, IConversationProperties properties)
        {
            SipRequest request = Initiate(SipRequest.Method.INFO, null, properties);
            if (request != null)
            {
                if (data != null)
                {
                    // Encoding.Default is platform dependent, so non-ASCII text may produce
                    // different bytes on different hosts.
                    request.Body = Encoding.Default.GetBytes(data);
                    request.SipHeaders.ContentType.IsCustomInfo = true;
                }

                m_Core.Process(request);
            }
        }

        public void SendMessage(string message)
        {
            SipRequest request = Initiate(SipRequest.Method.MESSAGE, null, null);
            if (request != null)
            {
                request.Body = Encoding.Default.GetBytes(message);
                request.SipHeaders.ContentType.IsPlainText = true;

                m_Core.Process(request);
            }
        }

        /// <summary>
        /// BYE adds nothing to the built request and does not refresh LastRealActivity.
        /// </summary>
        public void SendBye()
        {
            SipRequest request = Initiate(SipRequest.Method.BYE, null, null);
            if (request != null)
            {
                m_Core.Process(request);
            }
        }

        public void SendInvite(SessionDescription sdp, IConversationProperties properties)
        {
            // Activity and the ACK flag are reset before Initiate, so they change even when the
            // channel lookup fails and nothing is sent.
            LastRealActivity = DateTime.Now;
            m_AckIsSent = false;
            SipRequest request = Initiate(SipRequest.Method.INVITE, sdp, properties);

            if (request != null && !String.IsNullOrEmpty(UACore.SupportedEventPackages))
            {
                // Allow-Events is added only when the core lists supported event packages.
                request.SipHeaders.AllowEvents.Value = UACore.SupportedEventPackages;
            }

            if (request != null)
            {
                m_Core.Process(request);
            }
        }

        // As the ACK is directly created and transported around the peer, we don't pass it to process
        
        public SipRequest SendAck(int sequence, SessionDescription sdp)
        {
            // Repeats Initiate's routing, tags, Contact and Via, but uses the caller's sequence
            // number and leaves m_LocalSeq unchanged. It adds no properties and bypasses
            // m_Core.Process.
            LastRealActivity = DateTime.Now;

            ChannelSettings channel = m_Core.Settings.GetChannel(m_ChannelKey);
            if (channel == null)
            {
                SipDialog.Monitoring.Log("Could not retrieve channel settings and url settings while sending ack with sdp", MonitoringLevel.ERROR);
                // A missing channel returns null, and AckSent keeps its previous value.
                return null;
            }

            SipRequest request = new SipRequest(m_Core.Settings);

            if (m_RouteSet == null || m_RouteSet.Count == 0)
            {
                request.RequestLine = new SipRequest.RequestLineInfo(SipRequest.Method.ACK, m_RemoteTarget);
            }
            else if (m_RouteSet[0].Uri.Parameters != null && m_RouteSet[0].Uri.Parameters.Lr)
            {
                request.RequestLine = new SipRequest.RequestLineInfo(SipRequest.Method.ACK, m_RemoteTarget);

                for (int i = 0; i < m_RouteSet.Count; i++)
                {
                    request.SipHeaders.Route.Add(m_RouteSet[i]);
                }
            }
            else
            {
                request.RequestLine = new SipRequest.RequestLineInfo(SipRequest.Method.ACK, m_RouteSet[0].Uri);

                for (int i = 1; i < m_RouteSet.Count; i++)
                {
                    request.SipHeaders.Route.Add(m_RouteSet[i]);
                }

                request.SipHeaders.Route.Add(m_RemoteTarget);
            }

            request.SipHeaders.CallID.Value = m_CallID;

            request.SipHeaders.To = new ToHeader(m_RemoteUri);
            if (m_RemoteTag != null)
            {
                request.SipHeaders.To.Parameters.Tag = m_RemoteTag;
            }

            request.SipHeaders.From = new FromHeader(m_LocalUri);
            if (m_LocalTag != null)
            {
                request.SipHeaders.From.Parameters.Tag = m_LocalTag;
            }

            request.SipHeaders.CSeq = new CSeqHeader(sequence, SipRequest.Method.ACK);

            request.SipHeaders.MaxForwards.Value = "70";

            if (m_Core.Settings.IgnorePublic)
            {
                request.SipHeaders.Contact.Add(new ContactHeader(new SipURI(false, channel.Key, null, m_Core.Settings.FredOutgoingHostName, channel.PrivatePort)));
            }
            else
            {
                request.SipHeaders.Contact.Add(new ContactHeader(new SipURI(false, channel.Key, null, m_Core.Settings.FredOutgoingHostName, channel.PublicPort)));
            }

            request.SipHeaders.Via.Insert(0, new ViaHeader());
            request.SipHeaders.Via[0].Protocol = m_InitialProtocol;
            request.SipHeaders.Via[0].Parameters.Branch = "z9hG4bK" + Guid.NewGuid().ToString("N") + "-" + m_Core.Settings.FredOutgoingHostName;

            // Add SDP?
            if (sdp != null)
                request.Body = sdp.ToBytes();

            request.Dialog = this;

            request.SendParams = new SipRequest.SendingParam(m_ChannelKey);

            // We don't process it as we don't need dialog with remote party for ack
            m_Core.Transport.Process(request);
            // Set only after the transport call returns, so an exception there leaves the flag
            // cleared.
            m_AckIsSent = true;

            return request;
        }

        /// <summary>
        /// ACK without a body.
        /// </summary>
        public SipRequest SendAck(int sequence)
        {
            return SendAck(sequence, null);
        }

        /// <summary>
        /// REFER carrying the destination as Refer-To, plus Allow-Events when event packages are
        /// configured. Activity is refreshed even if Initiate returns null.
        /// </summary>
        public void SendRefer(string destination)
        {
            LastRealActivity = DateTime.Now;
            SipRequest request = Initiate(SipRequest.Method.REFER, null, null);
            if (request == null)
                return;

            request.SipHeaders.ReferTo = new ReferToHeader(destination);

            if (!String.IsNullOrEmpty(UACore.SupportedEventPackages))
            {
                request.SipHeaders.AllowEvents.Value = UACore.SupportedEventPackages;
            }

            if (request != null)
            {
                m_Core.Process(request);
            }
        }

        /// <summary>
        /// True after a successful SendAck. Cleared by SendInvite and by the copy constructor.
        /// </summary>
        public bool AckSent
        {
            get { return m_AckIsSent; }
        }

        public DateTime LastRealActivity
        {
            get { return m_LastRealActivity; }
            set { m_LastRealActivity = value; }
        }
    }
}
