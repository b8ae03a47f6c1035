/*
 * Keeps the headers of one SIP message as typed header objects and turns them back into an ordered
 * header list. The parsing constructor and AddHeader match each header name without regard to
 * case, also trying the compact name for some headers, and store it in a dedicated field. Anything
 * that does not match goes to a pass-through collection. Every field starts as a
 * default-constructed object and Expires starts at -1, so ToHttpHeaders can test each value and
 * skip empty optional headers. ToHttpHeaders reads the shared SipSettingsContainer.CompactHeaders
 * setting on each call to choose between compact and full names.
 */
namespace ZalriRex.ApplicationServer
{
    using System;

    using ZalriRex.ApplicationServer.Diagnostics;
    using ZalriRex.ApplicationServer.Configuration;

    /// <summary>
    /// Sip Headers
    /// </summary>
    public class SipHeaders
    {
        /// <summary>
        /// Internal monitoring system
        /// </summary>
        public static IMonitoring Monitoring;

        /// <summary>VIA Header</summary>
        private ViaHeaderCollection m_ViaHeader;

        /// <summary>From Header</summary>
        private FromHeader m_FromHeader;

        /// <summary>To Header</summary>
        private ToHeader m_ToHeader;

        /// <summary>Call-ID Header</summary>
        private CallIDHeader m_CallIDHeader;

        /// <summary>CSeq Header</summary>
        private CSeqHeader m_CSeqHeader;

        /// <summary>Contact Header Collection</summary>
        private ContactHeaderCollection m_ContactHeader;

        /// <summary>Route Header</summary>
        private RouteHeaderCollection m_RouteHeader;

        /// <summary>Record Route Header</summary>
        private RecordRouteHeaderCollection m_RecordRouteHeader;

        /// <summary>Require Header</summary>
        private RequireHeader m_RequireHeader;

        /// <summary>Refer To Header</summary>
        private ReferToHeader m_ReferToHeader;

        /// <summary>Replaces Header</summary>
        private ReplacesHeader m_ReplacesHeader;

        /// <summary>Subject Header</summary>
        private SubjectHeader m_SubjectHeader;

        /// <summary>Authorization Header</summary>
        private AuthorizationHeader m_AuthorizationHeader;

        /// <summary>Proxy Authorization Header</summary>
        private ProxyAuthorizationHeader m_ProxyAuthorizationHeader;

        /// <summary>www-Authenticate Header</summary>
        private WWWAuthenticateHeader m_WwwAuthenticateHeader;

        /// <summary>Proxy Authenticate Header</summary>
        private ProxyAuthenticateHeader m_ProxyAuthenticateHeader;

        /// <summary>Max-Forwards Header</summary>
        private MaxForwardsHeader m_MaxForwardsHeader;

        /// <summary>Other headers collection</summary>
        private IHttpHeadersCollection m_Others;

        /// <summary>Content-Type Header</summary>
        private ContentTypeHeader m_ContentTypeHeader;

        /// <summary>Expires value, -1 if not specified </summary>
        private int m_Expires;

        /// <summary>
        /// Event header. It is matched by either its compact or its full name, and ToHttpHeaders
        /// writes it only when its Value is non-empty.
        /// </summary>
        private EventHeader m_EventHeader;

        /// <summary>Allow Events Header</summary>
        private AllowEventsHeader m_AllowEventsHeader;

        /// <summary>Subscription-State Header</summary>
        private SubscriptionStateHeader m_SubscriptionStateHeader;

        /// <summary>
        /// Runs once, before the type is first used. Monitoring is a public static field, so any
        /// code can replace the reference read here later.
        /// </summary>
        static SipHeaders()
        {
            try
            {
                // The as-cast leaves Monitoring null when the "Monitoring" slot is empty or holds
                // another type. The surrounding catch discards any exception from the lookup, so a
                // failure here cannot break type initialization.
                Monitoring = AppDomain.CurrentDomain.GetData("Monitoring") as IMonitoring;
            }
            catch
            {
            }
        }

        /// <summary>Constructor</summary>
        public SipHeaders()
        {
            // Every field gets an instance so the rest of the class can call Add, Count or Value
            // on it without a null check. The parsing constructor chains to this one and then
            // replaces only the headers it finds.
            m_ViaHeader               = new ViaHeaderCollection();
            m_FromHeader              = new FromHeader();
            m_ToHeader                = new ToHeader();
            m_CallIDHeader            = new CallIDHeader();
            m_CSeqHeader              = new CSeqHeader();
            // Via, Contact, Route and Record-Route are collections. AddHeader appends single
            // values to them, while the parsing constructor replaces the whole collection with one
            // built from the matched header.
            m_ContactHeader           = new ContactHeaderCollection();
            m_RouteHeader             = new RouteHeaderCollection();
            m_RecordRouteHeader       = new RecordRouteHeaderCollection();
            m_RequireHeader           = new RequireHeader();
            m_ReferToHeader           = new ReferToHeader();
            m_ReplacesHeader          = new ReplacesHeader();
            m_SubjectHeader           = new SubjectHeader();
            m_AuthorizationHeader     = new AuthorizationHeader();
            m_ProxyAuthorizationHeader = new ProxyAuthorizationHeader();
            m_WwwAuthenticateHeader   = new WWWAuthenticateHeader();
            m_ProxyAuthenticateHeader = new ProxyAuthenticateHeader();
            m_MaxForwardsHeader       = new MaxForwardsHeader();
            // Pass-through store for headers that have no dedicated field. ToHttpHeaders copies
            // its entries by index, with names and values unchanged.
            m_Others                  = new HttpHeaders();
            m_ContentTypeHeader       = new ContentTypeHeader();
            m_EventHeader             = new EventHeader();
            m_AllowEventsHeader       = new AllowEventsHeader();
            m_SubscriptionStateHeader = new SubscriptionStateHeader();

            // -1 means Expires is absent. ToHttpHeaders writes the header only for values of 0 or
            // more.
            m_Expires = -1;
        }

        /// <summary>Constructor</summary>
        public SipHeaders(IHttpHeadersCollection headers)
            : this()
        {
            // parse headers
            m_Others = new HttpHeaders();
            // The header count is read once into i, then each header is fetched by position j.
            // When a known name appears more than once, only the last one is kept, because each
            // match builds a new object and overwrites the field.
            for (int i = headers.Keys.Length, j = 0; j < i; j++)
            {
                IHttpHeader h = headers[j];
                // Name tests are ordinal and case-insensitive, so "VIA", "via" and the compact
                // name all match. The first test that matches wins, and continue skips every later
                // test.
                if (h.Name.Equals(ViaHeaderCollection.CompactHeaderName, StringComparison.OrdinalIgnoreCase)
                    || h.Name.Equals(ViaHeaderCollection.HeaderName, StringComparison.OrdinalIgnoreCase))
                {
                    // Replaces the default collection set by this() with one built from the whole
                    // header object, and discards any Via collection built from an earlier header
                    // in the input.
                    m_ViaHeader = new ViaHeaderCollection(h);
                    continue;
                }

                if (h.Name.Equals(ContactHeaderCollection.CompactHeaderName, StringComparison.OrdinalIgnoreCase)
                    || h.Name.Equals(ContactHeaderCollection.HeaderName, StringComparison.OrdinalIgnoreCase))
                {
                    m_ContactHeader = new ContactHeaderCollection(h);
                    continue;
                }

                if (h.Name.Equals(CallIDHeader.CompactHeaderName, StringComparison.OrdinalIgnoreCase)
                    || h.Name.Equals(CallIDHeader.HeaderName, StringComparison.OrdinalIgnoreCase))
                {
                    m_CallIDHeader = new CallIDHeader(h);
                    continue;
                }

                // CSeq is matched only by its full name, like Require, Refer-To, Replaces, the
                // authorization and authenticate headers, Max-Forwards, Route, Record-Route and
                // Subscription-State. Any other spelling of these names ends up in Others.
                if (h.Name.Equals(CSeqHeader.HeaderName, StringComparison.OrdinalIgnoreCase))
                {
                    m_CSeqHeader = new CSeqHeader(h);
                    continue;
                }

                if (h.Name.Equals(ToHeader.CompactHeaderName, StringComparison.OrdinalIgnoreCase)
                    || h.Name.Equals(ToHeader.HeaderName, StringComparison.OrdinalIgnoreCase))
                {
                    m_ToHeader = new ToHeader(h);
                    continue;
                }

                if (h.Name.Equals(FromHeader.CompactHeaderName, StringComparison.OrdinalIgnoreCase)
                    || h.Name.Equals(FromHeader.HeaderName, StringComparison.OrdinalIgnoreCase))
                {
                    m_FromHeader = new FromHeader(h);
                    continue;
                }
                
                // Expires is stored as a plain int, not a header object. Examples: "3600" gives
                // 3600. "abc" raises FormatException, "99999999999" raises OverflowException and a
                // null value raises ArgumentNullException, and each of these is caught and sets
                // -1. "-5" parses to -5, which ToHttpHeaders also leaves out.
                if (h.Name.Equals("expires", StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        m_Expires = int.Parse(h.Value);
                    }
                    catch
                    {
                        m_Expires = -1;
                    }
                    continue;
                }

                if (h.Name.Equals(ContentTypeHeader.CompactHeaderName, StringComparison.OrdinalIgnoreCase)
                  || h.Name.Equals(ContentTypeHeader.HeaderName, StringComparison.OrdinalIgnoreCase))
                {
                    // Content-Type also accepts its compact name. On output only its Value is
                    // written, not its ToString().
                    m_ContentTypeHeader = new ContentTypeHeader(h);
                    continue;
                }

                if (h.Name.Equals(RequireHeader.HeaderName, StringComparison.OrdinalIgnoreCase))
                {
                    m_RequireHeader = new RequireHeader(h);
                    continue;
                }

                if (h.Name.Equals(ReferToHeader.HeaderName, StringComparison.OrdinalIgnoreCase))
                {
                    m_ReferToHeader = new ReferToHeader(h);
                    continue;
                }

                if (h.Name.Equals(ReplacesHeader.HeaderName, StringComparison.OrdinalIgnoreCase))
                {
                    m_ReplacesHeader = new ReplacesHeader(h);
                    continue;
                }

                if (h.Name.Equals(SubjectHeader.CompactHeaderName, StringComparison.OrdinalIgnoreCase)
                  || h.Name.Equals(SubjectHeader.HeaderName, StringComparison.OrdinalIgnoreCase))
                {
                    m_SubjectHeader = new SubjectHeader(h);
                    continue;
                }

                // Authorization and Proxy-Authorization are separate fields, as are
                // WWW-Authenticate and Proxy-Authenticate. Each one matches only its own full
                // name.
                if (h.Name.Equals(AuthorizationHeader.HeaderName, StringComparison.OrdinalIgnoreCase))
                {
                    m_AuthorizationHeader = new AuthorizationHeader(h);
                    continue;
                }

                if (h.Name.Equals(WWWAuthenticateHeader.HeaderName, StringComparison.OrdinalIgnoreCase))
                {
                    m_WwwAuthenticateHeader = new WWWAuthenticateHeader(h);
                    continue;
                }

                if (h.Name.Equals(ProxyAuthenticateHeader.HeaderName, StringComparison.OrdinalIgnoreCase))
                {
                    m_ProxyAuthenticateHeader = new ProxyAuthenticateHeader(h);
                    continue;
                }

                if (h.Name.Equals(ProxyAuthorizationHeader.HeaderName, StringComparison.OrdinalIgnoreCase))
                {
                    m_ProxyAuthorizationHeader = new ProxyAuthorizationHeader(h);
                    continue;
                }

                if (h.Name.Equals(MaxForwardsHeader.HeaderName, StringComparison.OrdinalIgnoreCase))
                {
                    m_MaxForwardsHeader = new MaxForwardsHeader(h);
                    continue;
                }

                // Here the whole Route collection is rebuilt from the header, whereas AddHeader
                // appends one value to the existing collection.
                if (h.Name.Equals(RouteHeaderCollection.HeaderName, StringComparison.OrdinalIgnoreCase))
                {
                    m_RouteHeader = new RouteHeaderCollection(h);
                    continue;
                }

                if (h.Name.Equals(RecordRouteHeaderCollection.HeaderName, StringComparison.OrdinalIgnoreCase))
                {
                    m_RecordRouteHeader = new RecordRouteHeaderCollection(h);
                    continue;
                }

                if (h.Name.Equals(EventHeader.CompactHeaderName, StringComparison.OrdinalIgnoreCase)
                    || h.Name.Equals(EventHeader.HeaderName, StringComparison.OrdinalIgnoreCase))
                {
                    m_EventHeader = new EventHeader(h);
                    continue;
                }

                if (h.Name.Equals(AllowEventsHeader.CompactHeaderName, StringComparison.OrdinalIgnoreCase)
                   || h.Name.Equals(AllowEventsHeader.HeaderName, StringComparison.OrdinalIgnoreCase))
                {
                    m_AllowEventsHeader = new AllowEventsHeader(h);
                    continue;
                }

                // This is the last dedicated match. A header that reaches the line after this
                // block is stored in Others as the original header object.
                if (h.Name.Equals(SubscriptionStateHeader.HeaderName, StringComparison.OrdinalIgnoreCase))
                {
                    m_SubscriptionStateHeader = new SubscriptionStateHeader(h);
                    continue;
                }

                // collect the rest to other headers collection
                m_Others.Add(h);
            }
        }

        /// <summary>Via headers</summary>
        public ViaHeaderCollection Via
        {
            // Returns the stored Via collection. ToHttpHeaders reads whatever collection is stored
            // when it is called.
            get
            {
                return m_ViaHeader;
            }
            // Replaces the stored collection outright. Later AddHeader calls with a Via name
            // append to the collection assigned here.
            set
            {
                m_ViaHeader = value;
            }
        }

        /// <summary>From Header</summary>
        public FromHeader From
        {
            get
            {
                return m_FromHeader;
            }
            // ToHttpHeaders writes From without any check, so a null assigned here makes it throw
            // NullReferenceException.
            set
            {
                m_FromHeader = value;
            }
        }

        /// <summary>To Header</summary>
        public ToHeader To
        {
            get
            {
                return m_ToHeader;
            }
            // To is also written without any check in both naming modes.
            set
            {
                m_ToHeader = value;
            }
        }

        /// <summary>Call-ID Header</summary>
        public CallIDHeader CallID
        {
            get
            {
                return m_CallIDHeader;
            }
            set
            {
                m_CallIDHeader = value;
            }
        }

        /// <summary>CSeq Header</summary>
        public CSeqHeader CSeq
        {
            get
            {
                return m_CSeqHeader;
            }
            // CSeq is written without any check and always under its full name, even in compact
            // mode.
            set
            {
                m_CSeqHeader = value;
            }
        }

        /// <summary>Contact headers</summary>
        public ContactHeaderCollection Contact
        {
            get
            {
                return m_ContactHeader;
            }
            // Replaces all Contact entries at once. AddHeader appends to the collection stored at
            // the time of the call.
            set
            {
                m_ContactHeader = value;
            }
        }

        /// <summary>Route Header Collection</summary>
        public RouteHeaderCollection Route
        {
            get
            {
                return m_RouteHeader;
            }
            set
            {
                m_RouteHeader = value;
            }
        }

        /// <summary>Record Route Header</summary>
        public RecordRouteHeaderCollection RecordRoute
        {
            get
            {
                return m_RecordRouteHeader;
            }
            set
            {
                m_RecordRouteHeader = value;
            }
        }

        /// <summary>Require Header</summary>
        public RequireHeader Require
        {
            get
            {
                return m_RequireHeader;
            }
            set
            {
                m_RequireHeader = value;
            }
        }

        /// <summary>Refer-To header</summary>
        public ReferToHeader ReferTo
        {
            get
            {
                return m_ReferToHeader;
            }
            // ToHttpHeaders leaves out a Refer-To whose Value is empty. An instance with empty
            // Value therefore acts as no header.
            set
            {
                m_ReferToHeader = value;
            }
        }

        /// <summary>Replaces header</summary>
        public ReplacesHeader Replaces
        {
            get
            {
                return m_ReplacesHeader;
            }
            set
            {
                m_ReplacesHeader = value;
            }
        }

        /// <summary>Subject header</summary>
        public SubjectHeader Subject
        {
            get
            {
                return m_SubjectHeader;
            }
            set
            {
                m_SubjectHeader = value;
            }
        }

        /// <summary>Authorization Header</summary>
        public AuthorizationHeader Authorization
        {
            get
            {
                return m_AuthorizationHeader;
            }
            // Authorization is written near the end of the output, and only when its Value is
            // non-empty.
            set
            {
                m_AuthorizationHeader = value;
            }
        }

        /// <summary>Proxy Authorization Header</summary>
        public ProxyAuthorizationHeader ProxyAuthorization
        {
            get
            {
                return m_ProxyAuthorizationHeader;
            }
            set
            {
                m_ProxyAuthorizationHeader = value;
            }
        }

        /// <summary>WWW-Authenticate Header</summary>
        public WWWAuthenticateHeader WWWAuthenticate
        {
            get
            {
                return m_WwwAuthenticateHeader;
            }
            set
            {
                m_WwwAuthenticateHeader = value;
            }
        }

        /// <summary>ProxyAuthenticate Header</summary>
        public ProxyAuthenticateHeader ProxyAuthenticate
        {
            get
            {
                return m_ProxyAuthenticateHeader;
            }
            set
            {
                m_ProxyAuthenticateHeader = value;
            }
        }

        /// <summary>Content Type Header</summary>
        public ContentTypeHeader ContentType
        {
            get
            {
                return m_ContentTypeHeader;
            }
            set
            {
                m_ContentTypeHeader = value;
            }
        }

        /// <summary>MaxForwards Header</summary>
        public MaxForwardsHeader MaxForwards
        {
            get
            {
                return m_MaxForwardsHeader;
            }
            // Max-Forwards is left out when Value is null or empty, the same test used for
            // Content-Type. The other optional headers are left out only when Value has zero
            // length.
            set
            {
                m_MaxForwardsHeader = value;
            }
        }

        /// <summary>Other headers</summary>
        public IHttpHeadersCollection Others
        {
            // There is no setter, so only the parsing constructor replaces this collection.
            // Callers add pass-through headers through the returned collection or through
            // AddHeader.
            get
            {
                return m_Others;
            }
        }

        /// <summary>Expires Header</summary>
        public int Expires
        {
            get
            {
                return m_Expires;
            }
            // Any int is accepted. Assigning -1, or any other negative value, keeps Expires out of
            // the ToHttpHeaders output.
            set
            {
                m_Expires = value;
            }
        }

        /// <summary>Event Header/Compact header</summary>
        public EventHeader Event
        {
            get
            {
                return m_EventHeader;
            }
            set
            {
                m_EventHeader = value;
            }
        }

        /// <summary>Allow Event Header</summary>
        public AllowEventsHeader AllowEvents
        {
            get
            {
                return m_AllowEventsHeader;
            }
            set
            {
                m_AllowEventsHeader = value;
            }
        }

        /// <summary>Subscription State Header</summary>
        public SubscriptionStateHeader SubscriptionState
        {
            get
            {
                return m_SubscriptionStateHeader;
            }
            // Subscription-State has no compact name in this class and is always written under its
            // full name.
            set
            {
                m_SubscriptionStateHeader = value;
            }
        }

        /// <summary>Adds a header</summary>
        /// <param name="headerName">Header Name</param>
        /// <param name="headerValue">Header Value</param>
        public void AddHeader(string headerName, string headerValue)
        {
            // Uses the same name tests as the parsing constructor, but collection headers get one
            // value appended instead of being replaced. A null headerName throws
            // NullReferenceException on this first Equals call.
            if (headerName.Equals(ViaHeaderCollection.CompactHeaderName, StringComparison.OrdinalIgnoreCase)
                || headerName.Equals(ViaHeaderCollection.HeaderName, StringComparison.OrdinalIgnoreCase))
            {
                // Each call appends one Via value, so repeated calls build the list in call order,
                // and ToHttpHeaders writes it in that index order.
                m_ViaHeader.Add(headerValue);
                return;
            }

            if (headerName.Equals(ContactHeaderCollection.CompactHeaderName, StringComparison.OrdinalIgnoreCase)
                || headerName.Equals(ContactHeaderCollection.HeaderName, StringComparison.OrdinalIgnoreCase))
            {
                m_ContactHeader.Add(headerValue);
                return;
            }

            if (headerName.Equals(CallIDHeader.CompactHeaderName, StringComparison.OrdinalIgnoreCase)
                || headerName.Equals(CallIDHeader.HeaderName, StringComparison.OrdinalIgnoreCase))
            {
                // Single-valued headers are rebuilt from the string, so a second call with the
                // same name overwrites the first.
                m_CallIDHeader = new CallIDHeader(headerValue);
                return;
            }

            if (headerName.Equals(CSeqHeader.HeaderName, StringComparison.OrdinalIgnoreCase))
            {
                m_CSeqHeader = new CSeqHeader(headerValue);
                return;
            }

            if (headerName.Equals(ToHeader.CompactHeaderName, StringComparison.OrdinalIgnoreCase)
                || headerName.Equals(ToHeader.HeaderName, StringComparison.OrdinalIgnoreCase))
            {
                m_ToHeader = new ToHeader(headerValue);
                return;
            }

            if (headerName.Equals(FromHeader.CompactHeaderName, StringComparison.OrdinalIgnoreCase)
                || headerName.Equals(FromHeader.HeaderName, StringComparison.OrdinalIgnoreCase))
            {
                m_FromHeader = new FromHeader(headerValue);
                return;
            }
            
            // Uses the same parse rule as the constructor. "60" sets 60, while unparseable or
            // out-of-range text sets -1 and so clears any Expires set earlier.
            if (headerName.Equals("expires", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    m_Expires = int.Parse(headerValue);
                }
                catch
                {
                    m_Expires = -1;
                }
                return;
            }

            if (headerName.Equals(ContentTypeHeader.CompactHeaderName, StringComparison.OrdinalIgnoreCase)
              || headerName.Equals(ContentTypeHeader.HeaderName, StringComparison.OrdinalIgnoreCase))
            {
                m_ContentTypeHeader = new ContentTypeHeader(headerValue);
                return;
            }

            if (headerName.Equals(RequireHeader.HeaderName, StringComparison.OrdinalIgnoreCase))
            {
                m_RequireHeader = new RequireHeader(headerValue);
                return;
            }

            if (headerName.Equals(ReferToHeader.HeaderName, StringComparison.OrdinalIgnoreCase))
            {
                m_ReferToHeader = new ReferToHeader(headerValue);
                return;
            }

            if (headerName.Equals(ReplacesHeader.HeaderName, StringComparison.OrdinalIgnoreCase))
            {
                m_ReplacesHeader = new ReplacesHeader(headerValue);
                return;
            }

            if (headerName.Equals(SubjectHeader.CompactHeaderName, StringComparison.OrdinalIgnoreCase)
              || headerName.Equals(SubjectHeader.HeaderName, StringComparison.OrdinalIgnoreCase))
            {
                m_SubjectHeader = new SubjectHeader(headerValue);
                return;
            }

            if (headerName.Equals(AuthorizationHeader.HeaderName, StringComparison.OrdinalIgnoreCase))
            {
                m_AuthorizationHeader = new AuthorizationHeader(headerValue);
                return;
            }

            if (headerName.Equals(ProxyAuthorizationHeader.HeaderName, StringComparison.OrdinalIgnoreCase))
            {
                m_ProxyAuthorizationHeader = new ProxyAuthorizationHeader(headerValue);
                return;
            }

            if (headerName.Equals(WWWAuthenticateHeader.HeaderName, StringComparison.OrdinalIgnoreCase))
            {
                m_WwwAuthenticateHeader = new WWWAuthenticateHeader(headerValue);
                return;
            }

            if (headerName.Equals(ProxyAuthenticateHeader.HeaderName, StringComparison.OrdinalIgnoreCase))
            {
                m_ProxyAuthenticateHeader = new ProxyAuthenticateHeader(headerValue);
                return;
            }

            if (headerName.Equals(MaxForwardsHeader.HeaderName, StringComparison.OrdinalIgnoreCase))
            {
                m_MaxForwardsHeader = new MaxForwardsHeader(headerValue);
                return;
            }

            // Appends to the route list. For example, two calls with Route values a and b leave
            // Count at 2 and produce two Route headers, a then b.
            if (headerName.Equals(RouteHeaderCollection.HeaderName, StringComparison.OrdinalIgnoreCase))
            {
                m_RouteHeader.Add(headerValue);
                return;
            }

            if (headerName.Equals(RecordRouteHeaderCollection.HeaderName, StringComparison.OrdinalIgnoreCase))
            {
                m_RecordRouteHeader.Add(headerValue);
                return;
            }

            if (headerName.Equals(EventHeader.CompactHeaderName, StringComparison.OrdinalIgnoreCase)
                || headerName.Equals(EventHeader.HeaderName, StringComparison.OrdinalIgnoreCase))
            {
                m_EventHeader = new EventHeader(headerValue);
                return;
            }

            if (headerName.Equals(AllowEventsHeader.CompactHeaderName, StringComparison.OrdinalIgnoreCase)
               || headerName.Equals(AllowEventsHeader.HeaderName, StringComparison.OrdinalIgnoreCase))
            {
                m_AllowEventsHeader = new AllowEventsHeader(headerValue);
                return;
            }

            // Subscription-State matches only its full name. Any name not matched above, including
            // a short form of a header matched only by its full name, is stored in Others exactly
            // as given.
            if (headerName.Equals(SubscriptionStateHeader.HeaderName, StringComparison.OrdinalIgnoreCase))
            {
                m_SubscriptionStateHeader = new SubscriptionStateHeader(headerValue);
                return;
            }

            // collect the rest to other headers collection
            m_Others.Add(headerName, headerValue);
        }

        /// <summary>Converts an object to HTTP headers</summary>
        public HttpHeaders ToHttpHeaders()
        {
            // Output order is fixed: Via, Route, Record-Route, From, To,
            // Call-ID, CSeq, Max-Forwards, Contact, the pass-through headers, then the optional
            // ones.
            HttpHeaders headers = new HttpHeaders();

            // The setting is read on every call, so the same object can come out with compact
            // names on one call and full names on the next. Compact mode changes only Via, From,
            // To, Call-ID, Contact, Subject, Content-Type, Event and Allow-Events; the other
            // headers keep their full names in both modes.
            if (SipSettingsContainer.CompactHeaders)
            {
                for (int i = 0; i < m_ViaHeader.Count; i++)
                {
                    // One output header for each Via entry, in collection index order, under the
                    // compact name.
                    headers.Add(ViaHeaderCollection.CompactHeaderName, m_ViaHeader[i].ToString());
                }

                for (int i = 0; i < m_RouteHeader.Count; i++)
                {
                    headers.Add(RouteHeaderCollection.HeaderName, m_RouteHeader[i].ToString());
                }

                for (int i = 0; i < m_RecordRouteHeader.Count; i++)
                {
                    headers.Add(RecordRouteHeaderCollection.HeaderName, m_RecordRouteHeader[i].ToString());
                }

                // From, To, Call-ID and CSeq are added without checking whether their values are
                // empty.
                headers.Add(FromHeader.CompactHeaderName, m_FromHeader.ToString());
                headers.Add(ToHeader.CompactHeaderName, m_ToHeader.ToString());
                headers.Add(CallIDHeader.CompactHeaderName, m_CallIDHeader.ToString());
                headers.Add(CSeqHeader.HeaderName, m_CSeqHeader.ToString());

                // Max-Forwards is left out when Value is null or empty.
                if (!string.IsNullOrEmpty(m_MaxForwardsHeader.Value))
                {
                    headers.Add(MaxForwardsHeader.HeaderName, m_MaxForwardsHeader.ToString());
                }

                for (int i = 0; i < m_ContactHeader.Count; i++)
                {
                    headers.Add(ContactHeaderCollection.CompactHeaderName, m_ContactHeader[i].ToString());
                }

                // Pass-through headers keep their stored names and values and are never switched
                // to compact names or filtered. They come after the core headers and before every
                // optional header.
                for (int i = 0; i < m_Others.Keys.Length; i++)
                {
                    headers.Add(m_Others[i].Name, m_Others[i].Value);
                }

                // Each optional header is written only when its Value is non-empty, and the
                // header's ToString() is used as the output value.
                if (m_RequireHeader.Value.Length > 0)
                {
                    headers.Add(RequireHeader.HeaderName, m_RequireHeader.ToString());
                }

                if (m_ReferToHeader.Value.Length > 0)
                {
                    headers.Add(ReferToHeader.HeaderName, m_ReferToHeader.ToString());
                }

                if (m_ReplacesHeader.Value.Length > 0)
                {
                    headers.Add(ReplacesHeader.HeaderName, m_ReplacesHeader.ToString());
                }

                // Subject is one of the optional headers that switch to a compact name in this
                // branch.
                if (m_SubjectHeader.Value.Length > 0)
                {
                    headers.Add(SubjectHeader.CompactHeaderName, m_SubjectHeader.ToString());
                }

                if (!string.IsNullOrEmpty(m_ContentTypeHeader.Value))
                {
                    // Content-Type writes Value directly, unlike the other headers, which write
                    // ToString().
                    headers.Add(ContentTypeHeader.CompactHeaderName, m_ContentTypeHeader.Value);
                }

                if (m_EventHeader.Value.Length > 0)
                {
                    headers.Add(EventHeader.CompactHeaderName, m_EventHeader.ToString());
                }

                if (m_AllowEventsHeader.Value.Length > 0)
                {
                    headers.Add(AllowEventsHeader.CompactHeaderName, m_AllowEventsHeader.ToString());
                }

                if (m_SubscriptionStateHeader.Value.Length > 0)
                {
                    headers.Add(SubscriptionStateHeader.HeaderName, m_SubscriptionStateHeader.ToString());
                }

                // Written under the literal lowercase name "expires". A value of 0 is written as
                // "0", and -1 or any other negative value is left out.
                if (m_Expires >= 0)
                {
                    headers.Add("expires", m_Expires.ToString());
                }

                // Authorization, Proxy-Authorization and the two authenticate headers are written
                // last, in the same order in both branches.
                if (m_AuthorizationHeader.Value.Length > 0)
                {
                    headers.Add(AuthorizationHeader.HeaderName, m_AuthorizationHeader.ToString());
                }

                if (m_ProxyAuthorizationHeader.Value.Length > 0)
                {
                    headers.Add(ProxyAuthorizationHeader.HeaderName, m_ProxyAuthorizationHeader.ToString());
                }

                if (m_WwwAuthenticateHeader.Value.Length > 0)
                {
                    headers.Add(WWWAuthenticateHeader.HeaderName, m_WwwAuthenticateHeader.ToString());
                }

                if (m_ProxyAuthenticateHeader.Value.Length > 0)
                {
                    headers.Add(ProxyAuthenticateHeader.HeaderName, m_ProxyAuthenticateHeader.ToString());
                }
            }
            else
            {
                // In the full-name branch Record-Route headers are written after Route, as in
                // the compact branch.
                for (int i = 0; i < m_ViaHeader.Count; i++)
                {
                    // Same order and checks as the compact branch, but every header uses its full
                    // name.
                    headers.Add(ViaHeaderCollection.HeaderName, m_ViaHeader[i].ToString());
                }

                for (int i = 0; i < m_RouteHeader.Count; i++)
                {
                    headers.Add(RouteHeaderCollection.HeaderName, m_RouteHeader[i].ToString());
                }

                for (int i = 0; i < m_RecordRouteHeader.Count; i++)
                {
                    headers.Add(RecordRouteHeaderCollection.HeaderName, m_RecordRouteHeader[i].ToString());
                }

                headers.Add(FromHeader.HeaderName, m_FromHeader.ToString());
                headers.Add(ToHeader.HeaderName, m_ToHeader.ToString());
                headers.Add(CallIDHeader.HeaderName, m_CallIDHeader.ToString());
                headers.Add(CSeqHeader.HeaderName, m_CSeqHeader.ToString());

                if (!string.IsNullOrEmpty(m_MaxForwardsHeader.Value))
                {
                    headers.Add(MaxForwardsHeader.HeaderName, m_MaxForwardsHeader.ToString());
                }

                for (int i = 0; i < m_ContactHeader.Count; i++)
                {
                    // Contact entries use the full name here, one output header for each entry, in
                    // index order.
                    headers.Add(ContactHeaderCollection.HeaderName, m_ContactHeader[i].ToString());
                }

                // Pass-through headers are copied as stored, exactly as in the compact branch.
                for (int i = 0; i < m_Others.Keys.Length; i++)
                {
                    headers.Add(m_Others[i].Name, m_Others[i].Value);
                }

                if (m_RequireHeader.Value.Length > 0)
                {
                    headers.Add(RequireHeader.HeaderName, m_RequireHeader.ToString());
                }

                if (m_ReferToHeader.Value.Length > 0)
                {
                    headers.Add(ReferToHeader.HeaderName, m_ReferToHeader.ToString());
                }

                if (m_ReplacesHeader.Value.Length > 0)
                {
                    headers.Add(ReplacesHeader.HeaderName, m_ReplacesHeader.ToString());
                }

                if (m_SubjectHeader.Value.Length > 0)
                {
                    headers.Add(SubjectHeader.HeaderName, m_SubjectHeader.ToString());
                }

                if (!string.IsNullOrEmpty(m_ContentTypeHeader.Value))
                {
                    // Content-Type again writes its raw Value, here under the full name.
                    headers.Add(ContentTypeHeader.HeaderName, m_ContentTypeHeader.Value);
                }

                if (m_EventHeader.Value.Length > 0)
                {
                    headers.Add(EventHeader.HeaderName, m_EventHeader.ToString());
                }

                if (m_AllowEventsHeader.Value.Length > 0)
                {
                    headers.Add(AllowEventsHeader.HeaderName, m_AllowEventsHeader.ToString());
                }

                if (m_SubscriptionStateHeader.Value.Length > 0)
                {
                    headers.Add(SubscriptionStateHeader.HeaderName, m_SubscriptionStateHeader.ToString());
                }

                if (m_Expires >= 0)
                {
                    // The same literal "expires" name is used in both naming modes.
                    headers.Add("expires", m_Expires.ToString());
                }

                if (m_AuthorizationHeader.Value.Length > 0)
                {
                    headers.Add(AuthorizationHeader.HeaderName, m_AuthorizationHeader.ToString());
                }

                if (m_ProxyAuthorizationHeader.Value.Length > 0)
                {
                    headers.Add(ProxyAuthorizationHeader.HeaderName, m_ProxyAuthorizationHeader.ToString());
                }

                if (m_WwwAuthenticateHeader.Value.Length > 0)
                {
                    headers.Add(WWWAuthenticateHeader.HeaderName, m_WwwAuthenticateHeader.ToString());
                }

                if (m_ProxyAuthenticateHeader.Value.Length > 0)
                {
                    headers.Add(ProxyAuthenticateHeader.HeaderName, m_ProxyAuthenticateHeader.ToString());
                }
            }

            return headers;
        }
    }
}
