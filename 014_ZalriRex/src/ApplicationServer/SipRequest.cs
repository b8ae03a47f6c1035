/*
 * Models a SIP request: its request line (method, URI, version), the place it is to be sent, and a
 * set of conversation properties carried in "x-cr-" headers. When a request is received,
 * SetHeadersReceived parses the raw first line into a RequestLineInfo and takes the message host
 * from its URI. When a request is sent, PrepareQuery writes that line back out. Setting
 * RequestLine keeps the base class's raw query, verb and raw URL in step with it. FromUri builds a
 * new request from a SIP URI whose headers carry routing, identity and private values, using
 * channel settings for From, Contact and the send target, and FromOther makes a copy for
 * resending.
 */
using System;
using System.Web;
using System.Net;

namespace ZalriRex.ApplicationServer
{
    public class SipRequest : SipMessage
    {
        /// <summary>
        /// Request methods read from the request line. NONE (0) marks a line whose method could not
        /// be read, and Rawline logs a warning for it. Names are matched case-insensitively on
        /// input and printed in upper case by ToString.
        /// </summary>
        public enum Method
        {
            NONE = 0,
            REGISTER,
            INVITE,
            OPTIONS,
            ACK,
            BYE,
            CANCEL,
            MESSAGE,
            INFO,
            SUBSCRIBE,
            NOTIFY,
            REFER
        }

        /// <summary>
        /// Holds the three space-separated parts of a request line, e.g. "INVITE sip:bob@host
        /// SIP/2.0", and converts between that text and its parts.
        /// </summary>
        public class RequestLineInfo
        {
            private Method m_Method;
            private SipURI m_Uri;
            private string m_Version;

            /// <summary>
            /// Starts empty: method NONE, a new blank URI and version SIP/2.0.
            /// </summary>
            public RequestLineInfo()
            {
                m_Method = Method.NONE;
                m_Uri = new SipURI();
                m_Version = "SIP/2.0";
            }
            public RequestLineInfo(Method method, SipURI uri, string version)
            {
                m_Method = method;
                m_Uri = uri;
                m_Version = version;
            }
            /// <summary>
            /// Version defaults to SIP/2.0.
            /// </summary>
            public RequestLineInfo(Method method, SipURI uri)
                : this(method, uri, "SIP/2.0")
            {
            }
            /// <summary>
            /// Parses a received line through the Rawline setter. This constructor sets no defaults
            /// first, so any part the parse cannot fill stays NONE or null.
            /// </summary>
            public RequestLineInfo(string rawline)
            {
                Rawline = rawline;
            }

            public Method Method
            {
                get
                {
                    return m_Method;
                }
                set
                {
                    m_Method = value;
                }
            }
            public SipURI URI
            {
                get
                {
                    return m_Uri;
                }
                set
                {
                    m_Uri = value;
                }
            }
            public string Version
            {
                get
                {
                    return m_Version;
                }
                set
                {
                    m_Version = value;
                }
            }
            /// <summary>
            /// Reading rebuilds the text from the current parts. Writing splits the text and fills
            /// the parts.
            /// </summary>
            public string Rawline
            {
                get
                {
                    return ToString();
                }
                set
                {
                    try
                    {
                        // Splits on single spaces, so "INVITE sip:a@b SIP/2.0" gives exactly three
                        // parts.
                        string[] comp = value.Split(' ');
                        try
                        {
                            // The match is case-insensitive, so "invite" gives INVITE. Enum.Parse
                            // also accepts numbers, so "3" gives OPTIONS. On failure the method
                            // keeps its previous value. The separate try lets the URI and version
                            // still be read.
                            m_Method = (Method)Enum.Parse(typeof(Method), comp[0], true);
                        }
                        catch { }
                        try
                        {
                            // If there are fewer parts, the index throws and the remaining fields
                            // keep their previous values. The URI is set before the version, so a
                            // two-part line still sets the URI.
                            m_Uri = new SipURI(comp[1]);
                            m_Version = comp[2];
                        }
                        catch { }
                        // NONE at this point means the first word was not an enum name. This is
                        // only logged as a warning, and the object stays usable.
                        if (m_Method == Method.NONE)
                        {
                            BasePacket.Monitoring.Log(string.Format("Invalid method {0}", comp[0]), Diagnostics.MonitoringLevel.Warn);
                        }
                    }
                    catch (Exception error)
                    {
                        // A null line fails in Split and lands here, where it is only logged.
                        BasePacket.Monitoring.Log(error);
                    }
                }
            }
            /// <summary>
            /// Joins the parts with single spaces, the inverse of the Rawline setter. A null URI or
            /// version prints as an empty string.
            /// </summary>
            public override string ToString()
            {
                return m_Method + " " + m_Uri + " " + m_Version;
            }
        }
        /// <summary>
        /// Where a request goes: either a named channel, or an address, port, transport and TTL.
        /// </summary>
        public class SendingParam
        {
            /// <summary>
            /// Stays IPAddress.None when the DNS lookup fails or the channel-only constructor is
            /// used.
            /// </summary>
            private IPAddress m_Address = IPAddress.None;
            private int m_Port;
            private Protocol m_Transport;
            private int m_Ttl;
            private string m_Channel;

            /// <summary>
            /// Channel-only form: the port and TTL stay 0 and the transport stays at the Protocol
            /// enum's default value.
            /// </summary>
            public SendingParam(string channel)
            {
                m_Channel = channel;
            }
            /// <summary>
            /// Resolves the host through DNS and takes the first address. Any failure, including an
            /// empty result, is swallowed and leaves IPAddress.None. This form sets UDP, TTL 1 and
            /// an empty channel.
            /// </summary>
            public SendingParam(string address, int port)
            {
                try
                {
                    m_Address = System.Net.Dns.GetHostAddresses(address)[0];
                }
                catch
                {
                }
                m_Port = port;
                m_Transport = global::ZalriRex.ApplicationServer.Protocol.UDP;
                m_Ttl = 1;
                m_Channel = string.Empty;
            }
            public SendingParam(string address, int port, string transport)
                : this(address, port)
            {
                // The name is parsed case-insensitively, e.g. "udp" gives Protocol.UDP. A null,
                // empty or unknown name keeps UDP.
                if (!string.IsNullOrEmpty(transport))
                {
                    try
                    {
                        m_Transport = (Protocol)Enum.Parse(typeof(Protocol), transport, true);
                    }
                    catch
                    {
                    }
                }
            }
            public SendingParam(string address, int port, Protocol transport)
                : this(address, port)
            {
                m_Transport = transport;
            }
            /// <summary>
            /// The only way to set the TTL, because the Ttl property has no setter.
            /// </summary>
            public SendingParam(string address, int port, Protocol transport, int ttl)
                : this(address, port, transport)
            {
                m_Ttl = ttl;
            }

            public IPAddress Address
            {
                get
                {
                    return m_Address;
                }
                set
                {
                    m_Address = value;
                }
            }
            public string StringAddress
            {
                get
                {
                    return m_Address.ToString();
                }
            }
            public int Port
            {
                get
                {
                    return m_Port;
                }
                set
                {
                    m_Port = value;
                }
            }
            public Protocol Transport
            {
                get
                {
                    return m_Transport;
                }
                set
                {
                    m_Transport = value;
                }
            }
            public int Ttl
            {
                get
                {
                    return m_Ttl;
                }
            }
            public string Channel
            {
                get
                {
                    return m_Channel;
                }
                set
                {
                    m_Channel = value;
                }
            }

            /// <summary>
            /// Address, port and channel separated by spaces, for logs. This is not the "host:port"
            /// form that FromString reads.
            /// </summary>
            public override string ToString()
            {
                return m_Address + " " + m_Port + " " + m_Channel;
            }
            public void FromString(string strHostPort)
            {
                string[] hostPort = strHostPort.Split(':');
                if (hostPort.Length != 2) return;
                IPAddress.TryParse(hostPort[0], out m_Address);
                int.TryParse(hostPort[1], out m_Port);
            }

        }

        /// <summary>
        /// Null until RequestLine is assigned or headers are received.
        /// </summary>
        private RequestLineInfo m_Request;
        private SendingParam m_SendParams;
        /// <summary>
        /// Filled from x-cr- headers by AddHeader and FromUri. FromOther assigns the same field
        /// value to the copy.
        /// </summary>
        private ConversationProperties m_Properties = new ConversationProperties();
        /// <summary>
        /// Changed only through PendingRetries here, and carried over by FromOther.
        /// </summary>
        private int m_PendingRetries;
        private bool m_IsInitial = false;

        /// <summary>
        /// Request with no client channel.
        /// </summary>
        public SipRequest(IDomainTypeProvider domainTypeProvider)
            : base(null, domainTypeProvider)
        {
            m_IsResponse = false;
        }
        /// <summary>
        /// FromUri and FromOther call this constructor with a null channel.
        /// </summary>
        public SipRequest(IClientChannel channel, IDomainTypeProvider domainTypeProvider)
            : base(channel, domainTypeProvider)
        {
            m_IsResponse = false;
        }

        /// <summary>
        /// Flag for callers; nothing in this class reads it.
        /// </summary>
        public bool IsInitial
        {
            get
            {
                return m_IsInitial;
            }
            set
            {
                m_IsInitial = value;
            }
        }

        public int PendingRetries
        {
            get
            {
                return m_PendingRetries;
            }
            set
            {
                m_PendingRetries = value;
            }
        }
        /// <summary>
        /// Besides storing the line, the setter mirrors it into the base raw query, verb and raw
        /// URL. A null value or a null URI throws inside the try and is only logged, after
        /// m_Request has already been replaced.
        /// </summary>
        public RequestLineInfo RequestLine
        {
            get
            {
                return m_Request;
            }
            set
            {
                try
                {
                    m_Request = value;
                    m_RawQuery = m_Request.ToString();

                    m_Verb = m_Request.Method.ToString();
                    m_RawURL = m_Request.URI.ToString();
                }
                catch (Exception error)
                {
                    BasePacket.Monitoring.Log(error.ToString(), "SipRequest");
                }
            }
        }

        public SendingParam SendParams
        {
            get
            {
                return m_SendParams;
            }
            set
            {
                m_SendParams = value;
            }
        }

        public ConversationProperties Properties
        {
            get
            {
                return m_Properties;
            }
        }

        /// <summary>
        /// The base step runs first, then the request line is parsed from m_RawQuery and its URI
        /// host becomes the message host. The end-of-headers step follows, and the entry is logged
        /// as inbound with "&lt;--".
        /// </summary>
        protected override void SetHeadersReceived()
        {
            base.SetHeadersReceived();
            m_Request = new RequestLineInfo(m_RawQuery);
            m_Host = m_Request.URI.Host;
            SetEndHeadersReceived();
            Log("<--");
        }

        /// <summary>
        /// Writes the current request line as the first line of the outgoing message.
        /// </summary>
        protected override void PrepareQuery()
        {
            PrepareLine(m_Request.ToString());
        }
        protected override void ParseQuery(string rawQuery)
        {
            base.ParseQuery(rawQuery);
        }
        /// <summary>
        /// Every header is stored by the base class. A name starting with "x-cr-" (any case) also
        /// goes into Properties. "x-cr-var" holds many properties in one encoded string and is
        /// loaded as a whole; every other x-cr- header becomes one property under its own name.
        /// </summary>
        public override void AddHeader(string headerName, string headerValue)
        {
            base.AddHeader(headerName, headerValue);
            if (headerName.StartsWith("x-cr-", StringComparison.OrdinalIgnoreCase))
            {
                if (headerName.Equals("x-cr-var", StringComparison.OrdinalIgnoreCase))
                {
                    m_Properties.Load(ConversationProperties.PreprocessPropertyString(headerValue));
                }
                else
                {
                    m_Properties.Add(headerName, headerValue);
                }
            }
        }

        /// <summary>
        /// Turns a property set back into headers. Each property named "x-cr-..." becomes its own
        /// header unless its name appears in strExclusionList. After that, the set's encoded string
        /// goes into one "x-cr-var" header unless that name is excluded. Array.IndexOf makes the
        /// exclusion match case-sensitive. A null set adds nothing. An error is logged, and headers
        /// added before it stay.
        /// </summary>
        public void AddPropertiesHeader(IConversationProperties properties, params string[] strExclusionList)
        {
            try
            {
                if (properties == null) return;
                for (int i = 0; i < properties.Count; i++)
                {
                    if (properties.PropertyName(i).StartsWith("x-cr-", StringComparison.OrdinalIgnoreCase))
                    {
                        if ((strExclusionList == null) || (Array.IndexOf(strExclusionList, properties.PropertyName(i)) < 0))
                        {
                            SipHeaders.Others.Add(properties.PropertyName(i), properties[i]);
                        }
                    }
                }
                string strProps = properties.EncodedString;
                if (!string.IsNullOrEmpty(strProps))
                {
                    if ((strExclusionList == null) || (Array.IndexOf(strExclusionList, "x-cr-var") < 0))
                    {
                        SipHeaders.Others.Add("x-cr-var", strProps);
                    }
                }
            }
            catch (Exception error)
            {
                BasePacket.Monitoring.Log(error);
            }
        }
        /// <summary>
        /// One log line per packet: the prefix, the client end point padded to 25 characters, the
        /// raw first line and the Call-ID padded to 60, the CSeq and the creation time. A missing
        /// part, such as a null channel on a built request, throws and is logged instead.
        /// </summary>
        public override void Log(string strPrefix)
        {
            try
            {
                BasePacket.Monitoring.Log(string.Format("{0} Req {1}  {2}  {3}  {4}  {5}",
                    strPrefix,
                    m_ClientChannel.ClientEndPoint.ToString().PadRight(25),
                    m_RawQuery.ToString().PadRight(60),
                    m_SipHeaders.CallID.ToString().PadRight(60),
                    m_SipHeaders.CSeq.ToString(),
                    m_CreatedAt.ToString("HH:mm:ss.fff")),
                    "Packet");
            }
            catch (Exception error)
            {
                BasePacket.Monitoring.Log(error);
            }
        }
        /// <summary>
        /// Builds an outgoing request from a SIP URI whose embedded headers carry both standard and
        /// private values. Returns null when the URI is invalid, or when no channel settings are
        /// available either from the argument or from an x-Chan header. The channel settings supply
        /// the address and ports used in From, Contact and the identity headers. serversettings
        /// also serves as the domain type provider.
        /// </summary>
        public static SipRequest FromUri(SipURI uri, Configuration.SipServerSettings serversettings, Configuration.ChannelSettings chanset, string defaultOriginator)
        {
            SipRequest sipReq = new SipRequest(null, serversettings);
            int headerIter;

            //Extract private headers
            for (headerIter = 0; headerIter < uri.Headers.Count; headerIter++)
            {
                // A name counts as private only if it has more than two characters and starts with
                // "x-" or "X-"; e.g. "x-Chan" passes and "x-" alone does not.
                if (uri.Headers[headerIter].Name.Length > 2)
                    if(uri.Headers[headerIter].Name[0] == 'x' || uri.Headers[headerIter].Name[0] == 'X')
                        if(uri.Headers[headerIter].Name[1] == '-')
                        {
                            // x-Chan names the channel to send through. Whatever GetChannel
                            // returns for it replaces the chanset argument for everything below,
                            // including the null check.
                            if (uri.Headers[headerIter].Name.Equals("x-Chan", StringComparison.OrdinalIgnoreCase))
                            {
                                sipReq.m_SendParams = new SendingParam(uri.Headers[headerIter].Value);
                                chanset = serversettings.GetChannel(sipReq.SendParams.Channel);
                            }
                            else if (uri.Headers[headerIter].Name.StartsWith("x-cr-", StringComparison.OrdinalIgnoreCase))
                            {
                                // As in AddHeader, x-cr-var is loaded as an encoded set and every
                                // other x-cr- header becomes one property.
                                if (uri.Headers[headerIter].Name.Equals("x-cr-var", StringComparison.OrdinalIgnoreCase))
                                {
                                    sipReq.Properties.Load(ConversationProperties.PreprocessPropertyString(uri.Headers[headerIter].Value));
                                }
                                else
                                {
                                    sipReq.Properties.Add(uri.Headers[headerIter].Name, uri.Headers[headerIter].Value);
                                }
                            }
                            else
                            {
                                // Any other private header is both copied onto the request and
                                // kept as a property.
                                sipReq.SipHeaders.Others.Add(uri.Headers[headerIter].Name, uri.Headers[headerIter].Value);
                                sipReq.Properties.Add(uri.Headers[headerIter].Name, uri.Headers[headerIter].Value);
                            }
                        }
            }

            // The standard headers are looked up by name in the URI's header list and copied only
            // when present; Route is parsed into a RouteHeader.
            if (uri.Headers["route"] != null)
            {
                RouteHeader route = new RouteHeader(uri.Headers["route"].Value);
                sipReq.SipHeaders.Route.Add(route);
            }

            if (uri.Headers["subject"] != null)
            {
                sipReq.SipHeaders.Subject.Value = uri.Headers["subject"].Value;
            }
            if (uri.Headers["Alert-Info"] != null)
            {
                sipReq.SipHeaders.Others.Add("Alert-Info", uri.Headers["Alert-Info"].Value);
            }
            if (uri.Headers["Call-Info"] != null)
            {
                sipReq.SipHeaders.Others.Add("Call-Info", uri.Headers["Call-Info"].Value);
            }
            if (uri.Headers["P-Asserted-Identity"] != null && chanset != null)
            {
                // The header value is a format template: {0} becomes empty, {1} the channel's
                // private address and {2} its private port. This runs before the chanset null
                // check below, so it is skipped when chanset is null and the check returns null.
                sipReq.SipHeaders.Others.Add("P-Asserted-Identity",
                    string.Format(uri.Headers["P-Asserted-Identity"].Value, string.Empty, chanset.PrivateAddress.ToString(), chanset.PrivatePort));
            }
            if (uri.Headers["Privacy"] != null)
            {
                sipReq.SipHeaders.Others.Add("Privacy", uri.Headers["Privacy"].Value);
            }
            if (uri.Headers["Remote-Party-ID"] != null && chanset != null)
            {
                // Uses the same format template handling as P-Asserted-Identity.
                sipReq.SipHeaders.Others.Add("Remote-Party-ID",
                    string.Format(uri.Headers["Remote-Party-ID"].Value, string.Empty, chanset.PrivateAddress.ToString(), chanset.PrivatePort));
            }
            if (uri.Headers["Anonymity"] != null)
            {
                sipReq.SipHeaders.Others.Add("Anonymity", uri.Headers["Anonymity"].Value);
            }

            // Without channel settings, no From, Contact or send target can be built, so the
            // request is abandoned.
            if (chanset == null)
            {
                BasePacket.Monitoring.Log("Could not build siprequest from uri as channel settings or url settings are not specified", Diagnostics.MonitoringLevel.Error);
                return null;
            }

            // If an x-Chan header already set the send target, it is kept; otherwise the request
            // goes through the channel named by the settings' key.
            if (sipReq.m_SendParams == null)
            {
                sipReq.m_SendParams = new SendingParam(chanset.Key);
            }

            if (uri.IsValid)
            {
                // A "method" URI parameter picks the method case-insensitively, and an unknown
                // name throws from Enum.Parse; without the parameter the request is an INVITE. The
                // request URI is rebuilt from the given URI's parts and parameters.
                sipReq.RequestLine = new RequestLineInfo(
                    uri.Parameters.Method == null ? Method.INVITE : (Method)Enum.Parse(typeof(Method), uri.Parameters.Method, true),
                    new SipURI(uri.Secure, uri.User, uri.Password, uri.Host, uri.Port, uri.Parameters));

                // An explicit "to" header wins. Otherwise To uses the same user, host and port as
                // the request URI, without parameters.
                if (uri.Headers["to"] != null)
                {
                    sipReq.SipHeaders.To = new ToHeader(uri.Headers["to"]);
                }
                else
                {
                    sipReq.SipHeaders.To = new ToHeader(new SipURI(uri.Secure, uri.User, uri.Password, uri.Host, uri.Port));
                }

                // originator comes from the "from" header and is always the first FromHeader
                // argument. userfrom comes from "fromUser".
                string originator = string.Empty;
                string userfrom = string.Empty;

                if (uri.Headers["from"] != null)
                {
                    originator = uri.Headers["from"].Value;
                }
                if (uri.Headers["fromUser"] != null)
                {
                    userfrom = uri.Headers["fromUser"].Value;
                }


                // The From URI's user is chosen as follows. fromUser wins if given. If not, the
                // "from" value is used when SipCallerIdentification is on and non-empty. Otherwise
                // defaultOriginator is used, or the channel key when that is empty. Example: no
                // fromUser and from "alice" gives user "alice" with identification on, and
                // defaultOriginator with it off. Host and port are always the channel's private
                // ones, and every From gets a fresh 32-hex-digit GUID tag.
                if (serversettings.SipCallerIdentification)
                {
                    if (string.IsNullOrEmpty(userfrom))
                    {
                        if (string.IsNullOrEmpty(originator))
                        {
                            sipReq.SipHeaders.From = new FromHeader(originator,
                                    new SipURI(false, string.IsNullOrEmpty(defaultOriginator) ? chanset.Key : defaultOriginator, null, chanset.PrivateAddress.ToString(), chanset.PrivatePort),
                                    Guid.NewGuid().ToString("N"));
                        }
                        else
                        {
                            sipReq.SipHeaders.From = new FromHeader(originator,
                                    new SipURI(false, originator, null, chanset.PrivateAddress.ToString(), chanset.PrivatePort),
                                    Guid.NewGuid().ToString("N"));
                        }
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(originator))
                        {
                            sipReq.SipHeaders.From = new FromHeader(originator,
                                    new SipURI(false, userfrom, null, chanset.PrivateAddress.ToString(), chanset.PrivatePort),
                                    Guid.NewGuid().ToString("N"));
                        }
                        else
                        {
                            sipReq.SipHeaders.From = new FromHeader(originator,
                                    new SipURI(false, userfrom, null, chanset.PrivateAddress.ToString(), chanset.PrivatePort),
                                    Guid.NewGuid().ToString("N"));
                        }
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(userfrom))
                    {
                        sipReq.SipHeaders.From = new FromHeader(originator,
                                new SipURI(false, string.IsNullOrEmpty(defaultOriginator) ? chanset.Key : defaultOriginator, null, chanset.PrivateAddress.ToString(), chanset.PrivatePort),
                                Guid.NewGuid().ToString("N"));
                    }
                    else
                    {
                        sipReq.SipHeaders.From = new FromHeader(originator,
                                new SipURI(false, userfrom, null, chanset.PrivateAddress.ToString(), chanset.PrivatePort),
                                Guid.NewGuid().ToString("N"));
                    }
                }

                // Call-ID is a fresh GUID. CSeq is a random number from 1 to int.MaxValue - 1
                // paired with the request's method.
                sipReq.SipHeaders.CallID = new CallIDHeader(Guid.NewGuid().ToString("N"));
                Random rnd = new Random();
                int sequence = rnd.Next(1, int.MaxValue);
                sipReq.SipHeaders.CSeq = new CSeqHeader(sequence, sipReq.RequestLine.Method);
                sipReq.SipHeaders.MaxForwards = new MaxForwardsHeader("70");
                // Contact uses the channel key as user and the outgoing host name from settings.
                // IgnorePublic picks the channel's private port instead of its public one.
                if (serversettings.IgnorePublic)
                    sipReq.SipHeaders.Contact.Add(new ContactHeader(
                        new SipURI(false, chanset.Key, null, serversettings.FredOutgoingHostName, chanset.PrivatePort)));
                else
                    sipReq.SipHeaders.Contact.Add(new ContactHeader(
                        new SipURI(false, chanset.Key, null, serversettings.FredOutgoingHostName, chanset.PublicPort)));
                // A new Via goes first. A "transport" URI parameter sets its protocol
                // case-insensitively, an unknown name throws, and the send transport is set to
                // match.
                sipReq.SipHeaders.Via.Insert(0, new ViaHeader());
                if (!string.IsNullOrEmpty(uri.Parameters.Transport))
                {
                    sipReq.SipHeaders.Via[0].Protocol = (Protocol)Enum.Parse(typeof(Protocol), uri.Parameters.Transport, true);
                    if (sipReq.m_SendParams != null)
                    {
                        sipReq.m_SendParams.Transport = sipReq.SipHeaders.Via[0].Protocol;
                    }
                }
                // The branch starts with the SIP magic cookie "z9hG4bK", followed by a fresh GUID
                // and the outgoing host name, so each built request gets its own branch.
                sipReq.SipHeaders.Via[0].Parameters.Branch = string.Format("z9hG4bK{0}-{1}", Guid.NewGuid().ToString("N"), serversettings.FredOutgoingHostName);

                return sipReq;
            }
            return null;
        }
        /// <summary>
        /// Makes a copy for sending again, with no client channel. Headers pass through
        /// ToHttpHeaders into a new SipHeaders. The send parameters, request line and property set
        /// are assigned from the original, so the SendingParam and RequestLineInfo objects are
        /// shared with it. Assigning RequestLine also re-derives the copy's raw query, verb and raw
        /// URL.
        /// </summary>
        public static SipRequest FromOther(SipRequest request)
        {
            SipRequest sipReq = new SipRequest(null, request.m_DomainTypeProvider);
            sipReq.m_SendParams = request.m_SendParams;
            sipReq.m_Properties = request.m_Properties;
            sipReq.SipHeaders = new SipHeaders(request.SipHeaders.ToHttpHeaders());
            sipReq.RequestLine = request.RequestLine;
            sipReq.m_PendingRetries = request.m_PendingRetries;
            if (request.Body != null)
            {
                sipReq.Body = request.Body;
            }
            return sipReq;
        }
    }
}
