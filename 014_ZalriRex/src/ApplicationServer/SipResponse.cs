/*
 * Models a SIP response: the status code and reason phrase, plus headers taken from the request it
 * answers. A response built from a request takes From, Call-ID, CSeq and Via from it and adds a To
 * tag when needed. A received response has its status parsed in SetHeadersReceived and its host
 * taken from the top Via. PrepareQuery writes the status line out, and the Is1xx to Is6xx
 * properties classify the code by its hundreds.
 */
using System;
using System.Net.Sockets;

namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// Summary description for SipResponse.
    /// </summary>
    public class SipResponse : SipMessage
    {
        /// <summary>
        /// Status code plus reason phrase; ToString gives e.g. "486 Busy Here", or just "486" when
        /// there is no reason.
        /// </summary>
        public class ResponseStatus
        {
            private int m_Code;
            private string m_Description;

            /// <summary>Status codes the transactions compare with.</summary>
            public const int Trying = 100;
            public const int SessionProgress = 183;
            public const int OK = 200;
            public const int MultipleChoises = 300;

            public ResponseStatus()
            {
                m_Code = 0;
                m_Description = string.Empty;
            }
            public ResponseStatus(int code)
            {
                m_Code = code;
                m_Description = string.Empty;
            }
            public ResponseStatus(int code, string description)
            {
                m_Code = code;
                m_Description = description;
            }
            /// <summary>
            /// Parses a full received status line through the Rawstatus setter.
            /// </summary>
            public ResponseStatus(string rawstatus)
            {
                Rawstatus = rawstatus;
            }

            public int Code
            {
                get
                {
                    return m_Code;
                }
                set
                {
                    m_Code = value;
                }
            }
            public string Description
            {
                get
                {
                    return m_Description;
                }
                set
                {
                    m_Description = value;
                }
            }
            /// <summary>
            /// Reading gives ToString's text. Writing takes the second word of a status line as the
            /// code: "SIP/2.0 180 Ringing" gives 180 and "Ringing". The split stops at three parts,
            /// so a reason such as "Not Found" stays whole. A line with no space, or a code that is
            /// not a number, throws from the index or from int.Parse.
            /// </summary>
            public string Rawstatus
            {
                get
                {
                    return ToString();
                }
                set
                {
                    string[] comp = value.Split(new char[] { ' ' }, 3);
                    if (comp.Length > 2)
                    {
                        m_Code = int.Parse(comp[1]);
                        m_Description = comp[2];
                    }
                    else
                    {
                        m_Code = int.Parse(comp[1]);
                        m_Description = string.Empty;
                    }
                }
            }
            public override string ToString()
            {
                return string.IsNullOrEmpty(m_Description) ? m_Code.ToString() : m_Code + " " + m_Description;
            }
        }

        /// <summary>
        /// Static shared instances, created with no status, channel or domain type provider.
        /// </summary>
        public static SipResponse TimeoutResponse = new SipResponse();
        public static SipResponse FatalTransportErrorResponse = new SipResponse();
        private ResponseStatus m_Status;

        public SipResponse()
            : base(null, null)
        {
            m_IsResponse = true;
        }
        /// <summary>
        /// Builds the answer to request. The Status setter also fills the raw query and status
        /// code, and From, Call-ID, CSeq and Via are taken from the request. To gets a fresh GUID
        /// tag when the request's To has none, except for 100. Example: a 180 to an untagged INVITE
        /// gets a new tag, while a 100 keeps To unchanged.
        /// </summary>
        public SipResponse(SipRequest request, ResponseStatus status)
            : base(null, request)
        {
            m_IsResponse = true;

            Status = status;
            m_SipHeaders.From = request.SipHeaders.From;
            m_SipHeaders.CallID = request.SipHeaders.CallID;
            m_SipHeaders.CSeq = request.SipHeaders.CSeq;
            m_SipHeaders.Via = request.SipHeaders.Via;
            if (request.SipHeaders.To.Parameters.Tag == null && status.Code != 100)
            {
                m_SipHeaders.To = new ToHeader(request.SipHeaders.To, Guid.NewGuid().ToString("N"));
            }
            else
            {
                m_SipHeaders.To = request.SipHeaders.To;
            }
        }
        public SipResponse(IClientChannel channel, IDomainTypeProvider domainTypeProvider)
            : base(channel, domainTypeProvider)
        {
            m_IsResponse = true;
        }
        /// <summary>
        /// Builds a response from a received buffer by passing all of rawData to SetRawData.
        /// </summary>
        public SipResponse(byte[] rawData, IDomainTypeProvider domainTypeProvider)
            : base(null, domainTypeProvider)
        {
            SetRawData(rawData, 0, rawData.Length);
        }

        public ResponseStatus Status
        {
            get
            {
                return m_Status;
            }
            // Keeps the base raw query and status code in step with the new status.
            set
            {
                m_Status = value;
                m_RawQuery = m_Status + " SIP/2.0";
                m_StatusCode = m_Status.Code;
            }
        }

        public bool Is1xx
        {
            get
            {
                return (m_Status.Code >= 100 && m_Status.Code < 200);
            }
        }
        public bool Is2xx
        {
            get
            {
                return (m_Status.Code >= 200 && m_Status.Code < 300);
            }
        }
        public bool Is3xx
        {
            get
            {
                return (m_Status.Code >= 300 && m_Status.Code < 400);
            }
        }
        public bool Is4xx
        {
            get
            {
                return (m_Status.Code >= 400 && m_Status.Code < 500);
            }
        }
        public bool Is5xx
        {
            get
            {
                return (m_Status.Code >= 500 && m_Status.Code < 600);
            }
        }
        public bool Is6xx
        {
            get
            {
                return (m_Status.Code >= 600 && m_Status.Code < 700);
            }
        }
        /// <summary>
        /// Anything other than 1xx or 2xx counts as a failure, including 3xx redirects and codes
        /// outside 100-699 such as 0.
        /// </summary>
        public bool IsFailure
        {
            get
            {
                return !Is1xx && !Is2xx;
            }
        }

        /// <summary>
        /// The status is parsed from the received first line. The top Via's host parameter then
        /// becomes the message host, and a missing host is logged as a warning. An empty Via list
        /// or another error is logged, and the end-of-headers step and inbound log still run.
        /// </summary>
        protected override void SetHeadersReceived()
        {
            base.SetHeadersReceived();
            m_Status = new ResponseStatus(m_RawQuery);
            try
            {
                if (m_SipHeaders.Via[0].Parameters.Host == null)
                {
                    BasePacket.Monitoring.Log(string.Format("Received a response to a request I didn't send! ({0})", m_SipHeaders.Via.ToString()), Diagnostics.MonitoringLevel.Warn);
                }
                else
                {
                    m_Host = m_SipHeaders.Via[0].Parameters.Host;
                }
            }
            catch (Exception error)
            {
                BasePacket.Monitoring.Log(error);
            }

            SetEndHeadersReceived();
            Log("<--");
        }
        protected override void PrepareQuery()
        {
            // Writes e.g. "SIP/2.0 200 OK".
            PrepareLine(string.Format("SIP/2.0 {0}", m_Status));
        }
        protected override void ParseQuery(string rawQuery)
        {
            base.ParseQuery(rawQuery);
        }
        /// <summary>
        /// Same column layout as the request log, with the status text in place of the request
        /// line.
        /// </summary>
        public override void Log(string strPrefix)
        {
            try
            {
                BasePacket.Monitoring.Log(string.Format("{0} Res {1}  {2}  {3}  {4}  {5}",
                    strPrefix,
                    m_ClientChannel.ClientEndPoint.ToString().PadRight(25),
                    m_Status.ToString().PadRight(60),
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
        public override string ToString()
        {
            // Gives the status line, e.g. "SIP/2.0 404 Not Found".
            return "SIP/2.0 " + Status.ToString();
        }
    }
}
