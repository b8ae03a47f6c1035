/*
 * Connects the application server to a SIP user-agent core through three queues. Received messages
 * go to a receiver thread, where ProcessReceive records the real source in Via and Contact, runs
 * the PreProcess checks and passes requests to the core and responses to their client transaction.
 * Outgoing messages go to a sender pool or, for configured BYE, CANCEL and initial INVITE, to a
 * delayed sender, while 100 responses are sent at once. ProcessSend picks the destination,
 * rewrites private SDP addresses and applies NAT mappings. The mapping table learned from REGISTER
 * is shared by both sides under a lock.
 */
using System.Diagnostics;
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Configuration;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Tools.Threading;

namespace ZalriRex.SipServer
{
    /// <summary>
    /// Acts both as the hosted application that receives SIP messages and as the credential source
    /// for digest checks, which is why it passes itself to LegacyDigestAuthentication.
    /// </summary>
    public class SipProcessor : IApplication, ILegacyAuthorization
    {
        private SipServerSettings m_ServerSettings = null;
        private IDomain m_Domain = null;

        /// <summary>
        /// Backs Add, Remove and the string indexer; being a non-generic SortedList, Add throws on
        /// a duplicate key, the indexer setter adds or overwrites, and the getter yields null for a
        /// missing key.
        /// </summary>
        SortedList m_Data = new SortedList();
        /// <summary>
        /// Static and shared by every instance; it is only ever assigned in the static constructor,
        /// from the AppDomain data slot.
        /// </summary>
        private static IMonitoring Monitoring = null;
        /// <summary>
        /// Pool of TransportLayerSenderThreads workers that all run ProcessSend on ordinary
        /// outgoing messages.
        /// </summary>
        private SequentialHandler m_QueueSender;
        /// <summary>
        /// Receives object[] { message, delay in ms } items; ProcessSend unpacks them and sleeps on
        /// its own thread, so delayed BYE, CANCEL and INVITE sends never hold up the main sender
        /// pool.
        /// </summary>
        private QueueProcessingThread m_DelayedQueueSender;
        /// <summary>
        /// Runs ProcessReceive for every message marked IsReceived, whether it came from the server
        /// or was looped back through Process.
        /// </summary>
        private QueueProcessingThread m_QueueReceiver;
        private UACore m_Core;
        private SortedList<string, string> m_Mappings = new SortedList<string, string>();
        
        /// <summary>
        /// Reads the shared monitoring object once per AppDomain; the as-cast gives null for an
        /// object of another type, and any exception from GetData is swallowed.
        /// </summary>
        static SipProcessor()
        {
            try
            {
                Monitoring = AppDomain.CurrentDomain.GetData("Monitoring") as IMonitoring;
            }
            catch { }
        }
        
        /// <summary>
        /// The core is built first because each queue takes its QueueCounter from it; the receiver
        /// and delayed sender are started here, so messages are handled as soon as construction
        /// ends, before Load or Start are called.
        /// </summary>
        public SipProcessor(IDomain domain, SipServerSettings settings)
        {
            m_ServerSettings = settings;
            m_Domain = domain;
            
            // Logs through the static Monitoring before anything else is created.
            Monitoring.Log(string.Format("Starting sip processor {0}", m_ServerSettings.Key));
            m_Core = new UACore(this, m_ServerSettings);
            m_QueueReceiver = new QueueProcessingThread(new WaitCallback(ProcessReceive),
                "Transport layer receiver queue processing pool", ThreadPriority.AboveNormal);

            m_QueueReceiver.QueueCounter = m_Core.SipTransportReceiverCounter;
            m_QueueReceiver.Start();

            m_QueueSender = new SequentialHandler(m_ServerSettings.TransportLayerSenderThreads,
                "Transport layer sender queue processing pool",
                new WaitCallback(ProcessSend), ThreadPriority.AboveNormal);

            m_QueueSender.QueueCounter = m_Core.SipTransportSenderCounter;

            m_DelayedQueueSender = new QueueProcessingThread(new WaitCallback(ProcessSend),
                "Transport layer delayed sender queue processing pool", ThreadPriority.AboveNormal);
            m_DelayedQueueSender.QueueCounter = m_Core.SipTransportDelayedSenderCounter;
            m_DelayedQueueSender.Start();

            // Registers this processor's core in the domain under "UACore", adding the entry if
            // absent and otherwise overwriting it, so the most recently constructed processor's
            // core is the one the domain exposes.
            if (m_Domain["UACore"] == null)
                m_Domain.Add("UACore", m_Core);
            else
                m_Domain["UACore"] = m_Core;

        }

        /// <summary>
        /// Used for debugging purposes only. Do not use.
        /// </summary>
        public string TraceInfo
        {
            // Builds an HTML fragment: the NAT mode as a heading, then one table row per mapping,
            // key in the first cell and value in the second.
            get
            {
                StringBuilder info = new StringBuilder();
                info.AppendFormat("<H2>NAT mode:{0}</H2>", m_Core.Settings.NatMappingMode);
                info.Append("<TABLE>");

                // The lock keeps a REGISTER arriving on the receiver thread from changing the list
                // while Keys[i] and Values[i] are read as a pair.
                lock (m_Mappings)
                {
                    for (int i = 0; i < m_Mappings.Count; i++)
                        info.AppendFormat("<TR><TD>{0}</TD><TD>{1}</TD></TR>", m_Mappings.Keys[i], m_Mappings.Values[i]);
                }
                
                info.Append("</TABLE>");

                return info.ToString();
            }
        }


        /// <summary>
        /// This method attemps to determine if an outgoing
        /// message need to be translated to respect some
        /// of the simple NAT mappings
        /// </summary>
        private void CheckNat(SipRequest.SendingParam sendPrm)
        {
            if (m_Core.Settings.NatMappingMode == 1)
            {
                // The key must be built exactly as ProcessReceive builds mapping keys,
                // "host:port", or lookups miss.
                string key = string.Format("{0}:{1}", sendPrm.Address, sendPrm.Port);

                if (m_Core.Devices.IsResource(key))
                {
                    string newValue;

                    lock (m_Mappings)
                        m_Mappings.TryGetValue(key, out newValue);

                    // TryGetValue leaves newValue null when the key is absent, so a missing
                    // mapping falls through here and the destination is kept.
                    if (!string.IsNullOrEmpty(newValue))
                        sendPrm.FromString(newValue);
                }
            }
            else if (m_Core.Settings.NatMappingMode == 2)
            {
                string key = string.Format("{0}:{1}", sendPrm.Address, sendPrm.Port);
                string newValue;

                lock (m_Mappings)
                    m_Mappings.TryGetValue(key, out newValue);

                if (!string.IsNullOrEmpty(newValue))
                    sendPrm.FromString(newValue);
            }
        }

        /// <summary>
        /// Runs on the receiver queue thread. The type is compared exactly, so subclasses of
        /// SipRequest or SipResponse land in the invalid-type branch, and every exception is logged
        /// here rather than thrown back to the queue thread.
        /// </summary>
        void ProcessReceive(object obj)
        {
            try
            {
                if (obj.GetType() == typeof(SipRequest))
                {
                    SipRequest request = obj as SipRequest;

                    // Reads Via[0] without a count check; an exception from a received request
                    // lacking Via is caught and logged at the end of this method.
                    string via_host = request.SipHeaders.Via[0].Host;

                    IPAddress addr0 = null;
                    // The parse result is not used here; the condition below parses again and
                    // relies only on its own outcome.
                    IPAddress.TryParse(via_host, out addr0);

                    string rport = request.SipHeaders.Via[0].Parameters.Rport;

                    // Will contain the nat-translated port
                    int natPort = 0;
                    string mappingKey = null;
                    string mappingValue = null;
                    // ClientEndPoint is cast with as, so a non-IP endpoint yields null and all
                    // source-based rewriting below is skipped.
                    IPEndPoint remoteEP = request.ClientChannel.ClientEndPoint as IPEndPoint;

                    // Handle possible NAT state of the message
                    if (remoteEP != null)
                    {
                        // Add received parameter unless the host part of the Via header
                        // is an Ip address that equals the address of the incoming client,
                        // and always if the request has an rport parameter
                        if ((rport != null) || !IPAddress.TryParse(via_host, out addr0) || !remoteEP.Address.Equals(addr0))
                        {
                            request.SipHeaders.Via[0].Parameters.Received = remoteEP.Address.ToString();
                            natPort = remoteEP.Port;
                        }
                    }

                    // Whenever rport is present and remoteEP is non-null the block above always
                    // sets natPort, so this test fails only without an IP endpoint (or with source
                    // port 0); the empty rport is then filled with the real source port.
                    if ((rport != null) && (natPort != 0))
                    {
                        request.SipHeaders.Via[0].Parameters.Rport = natPort.ToString();
                        
                        // Only a REGISTER prepares a mapping, and only when NAT mapping is
                        // enabled; it is stored further down, after PreProcess has accepted the
                        // request.
                        if ((m_Core.Settings.NatMappingMode > 0) && (request.RequestLine.Method == SipRequest.Method.REGISTER))
                        {
                            // Prepare a mapping, added once the request has been accepted
                            int port = request.SipHeaders.Via[0].Port;

                            mappingKey = request.SipHeaders.Via[0].Host + ":" + (port > 0 ? port : 5060);
                            mappingValue = remoteEP.Address + ":" + remoteEP.Port;
                        }
                    }

                    // When the settings ask for the Contact host to be replaced, the first
                    // non-star Contact is pointed at the observed source endpoint, so later
                    // requests to this contact reach the NAT binding rather than the address the
                    // client advertised.
                    if ((request.SipHeaders.Contact.Count > 0) &&
                        !request.SipHeaders.Contact[0].IsStar &&
                        m_ServerSettings.NeedContactReplacement(request.SipHeaders.Contact[0].Uri.Host) &&
                        remoteEP != null)
                    {
                        // Overwrites any received and rport set above with the source endpoint; a
                        // failure here is swallowed so that the Contact rewrite still happens.
                        try
                        {
                            request.SipHeaders.Via[0].Parameters.Received = remoteEP.Address.ToString();
                            request.SipHeaders.Via[0].Parameters.Rport = remoteEP.Port.ToString();
                        }
                        catch { }

                        request.SipHeaders.Contact[0].Uri.Host = remoteEP.Address.ToString();
                        request.SipHeaders.Contact[0].Uri.Port = remoteEP.Port;
                    }

                    // A false result means PreProcess has already queued a rejection response
                    // (401, 400, 416 or 420) through Process; RemoveHash is called before the
                    // request is dropped.
                    if (!PreProcess(request))
                    {
                        request.RemoveHash();
                        return;
                    }

                    // Storing the mapping only after PreProcess succeeds means a REGISTER rejected
                    // for authentication never changes the NAT table.
                    if (mappingKey != null)
                    {
                        // Add a mapping
                        lock (m_Mappings)
                        {
                            if (m_Mappings.ContainsKey(mappingKey))
                                m_Mappings[mappingKey] = mappingValue;
                            else if (!mappingKey.Equals(mappingValue))
                                m_Mappings.Add(mappingKey, mappingValue);
                        }
                    }

                    m_Core.Process(request);
                }
                else if (obj.GetType() == typeof(SipResponse))
                {
                    // Responses get the same Contact rewrite as requests, but the endpoint is cast
                    // directly to IPEndPoint, so a non-IP endpoint throws into the outer catch.
                    SipResponse response = obj as SipResponse;

                    if ((response.SipHeaders.Contact.Count > 0) &&
                        !response.SipHeaders.Contact[0].IsStar &&
                        m_ServerSettings.NeedContactReplacement(response.SipHeaders.Contact[0].Uri.Host) &&
                        response.ClientChannel.ClientEndPoint != null)
                    {
                        response.SipHeaders.Contact[0].Uri.Host = ((IPEndPoint)response.ClientChannel.ClientEndPoint).Address.ToString();
                        response.SipHeaders.Contact[0].Uri.Port = ((IPEndPoint)response.ClientChannel.ClientEndPoint).Port;
                    }

                    // PreProcess drops the transport-error and timeout sentinels and any response
                    // with more than one Via.
                    if (!PreProcess(response))
                    {
                        response.RemoveHash();
                        return;
                    }

                    // We will verify if the sent-by parameter in Via points to this host.
                    // This needs to be done because the present server may receive messages
                    // directed to other hosts due to incorrect local DNS configurations
                    if (!m_ServerSettings.IsSentBy(response.SipHeaders.Via[0].SentBy))
                    {
                        // The sent-by check runs only after PreProcess, so a response dropped here
                        // has already passed the single-Via rule.
                        response.RemoveHash();
                        Monitoring.Log(string.Format("Silently discarding message due to invalid sent-by via parameter ({0})",
                            response.SipHeaders.Via[0].SentBy));
                        return;
                    }

                    // A matching client transaction consumes the response; otherwise the core
                    // handles it directly.
                    SipClientTransaction transaction = m_Core.GetMatchingTransaction(response);

                    if (transaction != null)
                    {
                        transaction.Process(response);
                    }
                    else
                    {
                        m_Core.Process(response);
                    }
                }
                else
                    Monitoring.Log("Invalid SipMessage type received while processing in transport layer");
            }
            catch (Exception ex)
            {
                // Logged and swallowed so that one malformed message does not escape to the
                // receiver queue thread.
                Monitoring.Log(ex);
            }
        }

        /// <summary>
        /// Sends a sip message generated by either
        /// a UAC or UAS
        /// </summary>
        void ProcessSend(object obj)
        {
            // Collects one letter per stage reached, logged only on failure; for example "ABEF"
            // means the exception came after F and before G, that is, inside CheckNat.
            StringBuilder sigBuilder = new StringBuilder();

            try
            {
                int delay = 0;

                // Delayed items arrive as { message, delay in ms }; anything else is the message
                // itself with no delay.
                if (obj is object[])
                {
                    delay = (int)(obj as object[])[1];
                    obj = (obj as object[])[0];
                }

                if (obj.GetType() == typeof(SipRequest))
                {
                    sigBuilder.Append("A");
                    SipRequest request = obj as SipRequest;

                    // For outgoing requests PreProcess either returns true or throws; it fills
                    // SendParams from the Route or request URI when needed.
                    if (!PreProcess(request))
                        return;

                    // SendParams.Channel is read only after PreProcess, which restores the
                    // caller's preferred channel over any rebuilt SendParams.
                    ChannelSettings channel = m_ServerSettings.GetChannel(request.SendParams.Channel);

                    sigBuilder.Append("B");
                    // The SDP rewrite applies only to INVITE and ACK bodies, and is skipped when
                    // the destination address is private to this channel.
                    ManipulateSdp(request, request.SendParams.StringAddress, channel);

                    // A request without Via gets an empty one so the sent-by and branch checks
                    // below have an entry to work on.
                    if (request.SipHeaders.Via.Count == 0)
                    {
                        sigBuilder.Append("C");
                        request.SipHeaders.Via.Insert(0, new ViaHeader());
                    }

                    // With PathMTU set, the limit is PathMTU + 200 bytes (PathMTU 1000 switches to
                    // TCP above 1200); with PathMTU zero or negative the limit is 1300. Only the
                    // Via protocol field is changed here.
                    if ((m_ServerSettings.PathMTU > 0 && request.Size > (m_ServerSettings.PathMTU + 200)) || m_ServerSettings.PathMTU <= 0 && request.Size > 1300)
                    {
                        sigBuilder.Append("D");
                        request.SipHeaders.Via[0].Protocol = Protocol.TCP;
                    }

                    // IgnorePublic selects the channel's private sent-by, matching the private
                    // address that ManipulateSdp then writes into SDP.
                    if (m_Core.Settings.IgnorePublic)
                    {
                        request.SipHeaders.Via[0].SentBy = channel.PrivateSentBy;
                    }
                    else
                    {
                        request.SipHeaders.Via[0].SentBy = channel.PublicSentBy;
                    }

                    sigBuilder.Append("E");

                    // A request without a branch is logged as critical and never sent.
                    if (string.IsNullOrEmpty(request.SipHeaders.Via[0].Parameters.Branch))
                    {
                        Monitoring.Log("No branch parameter in Via[0] while processing send in transport layer",
                            MonitoringLevel.Critical);
                        return;
                    }
                    // A broadcast or unspecified Via host or sent-by is only logged, together with
                    // SendParams; the send still goes ahead.
                    if (request.SipHeaders.Via[0].Host.Equals("255.255.255.255") || request.SipHeaders.Via[0].Host.Equals("0.0.0.0")
                        || request.SipHeaders.Via[0].SentBy.StartsWith("255.255.255.255") || request.SipHeaders.Via[0].SentBy.StartsWith("0.0.0.0"))
                    {
                        Monitoring.Log(string.Format("Invalid Via detected...{0}", request.SipHeaders.Via[0]), "TransportLayer");
                        Monitoring.Log(string.Format("SendParams {0}", request.SendParams.ToString()), "TransportLayer");
                    }

                    sigBuilder.Append("F");
                    // NAT mapping is applied last, after SDP and Via are built, so it changes only
                    // the destination address and port.
                    CheckNat(request.SendParams);
                    sigBuilder.Append("G");

                    // Sleeps on the delayed sender's thread, since only items from
                    // m_DelayedQueueSender carry a positive delay.
                    if (delay > 0)
                        System.Threading.Thread.Sleep(delay);

                    request.Send(request.SendParams.Address, request.SendParams.Port, channel);
                }
                else if (obj.GetType() == typeof(SipResponse))
                {
                    // Responses start at H in the signature, so a logged value beginning with H
                    // belongs to a response.
                    sigBuilder.Append("H");
                    SipResponse response = obj as SipResponse;

                    if (!PreProcess(response))
                        return;

                    sigBuilder.Append("I");
                    ChannelSettings destChannel = null;

                    // For stream transports the response goes back on the connection of the
                    // transaction's initial request when that connection is known; otherwise it is
                    // sent to Via received at the Via port, or 5060 when that port is 0.
                    if (response.SipHeaders.Via[0].Protocol == Protocol.TCP ||
                            response.SipHeaders.Via[0].Protocol == Protocol.SCTP ||
                            response.SipHeaders.Via[0].Protocol == Protocol.TLS)
                    {
                        sigBuilder.Append("J");
                        SipServerTransaction transaction
                            = response.Transaction as SipServerTransaction;

                        if (transaction != null)
                        {
                            sigBuilder.Append("K");
                            if (transaction.InitialRequest.ClientChannel != null)
                            {
                                response.Send(transaction.InitialRequest.ClientChannel);
                            }
                            else
                            {
                                sigBuilder.Append("L");
                                // GetBestChannel is called with false here and with true in the
                                // datagram branches below.
                                destChannel = m_Core.GetBestChannel(null, false);

                                sigBuilder.Append("M");
                                ManipulateSdp(response, response.SipHeaders.Via[0].Parameters.Received, destChannel);
                                sigBuilder.Append("N");

                                if (response.SipHeaders.Via[0].Port != 0)
                                {
                                    response.Send(response.SipHeaders.Via[0].Parameters.Received, response.SipHeaders.Via[0].Port, destChannel);
                                }
                                else
                                {
                                    response.Send(response.SipHeaders.Via[0].Parameters.Received, 5060, destChannel);
                                }
                            }
                        }
                        else if (response.ClientChannel != null)
                        {
                            // An answer made before any transaction (PreProcess) goes back on its request's connection.
                            response.Send(response.ClientChannel);
                        }
                        else
                        {
                            // Logged as critical and not sent: a stream response with no server
                            // transaction and no client channel has nowhere to go.
                            Monitoring.Log("Could not retrieve sip server transaction associated with the response while trying to send a response",
                                    "TransportLayer", MonitoringLevel.Critical);
                        }
                    }
                    else if (response.SipHeaders.Via[0].Parameters.Maddr == null)
                    {
                        // With received set, the channel comes from the initial request's
                        // ChannelSettingsKey when the transaction has one, otherwise the best
                        // channel. The port is chosen as rport, then Via port, then 5060; e.g.
                        // rport "40112" sends to port 40112, while an rport that does not parse
                        // falls back to the Via port.
                        if (response.SipHeaders.Via[0].Parameters.Received != null)
                        {
                            sigBuilder.Append("O");
                            SipServerTransaction transaction
                                        = response.Transaction as SipServerTransaction;

                            if (transaction != null)
                            {
                                sigBuilder.Append("P");
                                if (transaction.InitialRequest.ClientChannel != null)
                                {
                                    destChannel = m_Core.Settings.GetChannel(transaction.InitialRequest.ClientChannel.ChannelSettingsKey);
                                }
                            }

                            if (destChannel == null)
                            {
                                destChannel = m_Core.GetBestChannel(null, true);
                            }

                            sigBuilder.Append("Q");
                            ManipulateSdp(response, response.SipHeaders.Via[0].Parameters.Received, destChannel);

                            int rport = 0;
                            sigBuilder.Append("R");
                            if ((response.SipHeaders.Via[0].Parameters.Rport != null) &&
                                int.TryParse(response.SipHeaders.Via[0].Parameters.Rport, out rport))
                            {
                                response.Send(response.SipHeaders.Via[0].Parameters.Received, rport, destChannel);
                            }
                            else if (response.SipHeaders.Via[0].Port != 0)
                            {
                                response.Send(response.SipHeaders.Via[0].Parameters.Received, response.SipHeaders.Via[0].Port, destChannel);
                            }
                            else
                            {
                                response.Send(response.SipHeaders.Via[0].Parameters.Received, 5060, destChannel);
                            }
                        }
                        else
                        {
                            // Without received, the response is addressed to the Via host itself,
                            // at the Via port or 5060.
                            sigBuilder.Append("S");
                            SipServerTransaction transaction
                                        = response.Transaction as SipServerTransaction;


                            if (transaction != null)
                            {
                                sigBuilder.Append("T");
                                if (transaction.InitialRequest.ClientChannel != null)
                                {
                                    destChannel = m_Core.Settings.GetChannel(transaction.InitialRequest.ClientChannel.ChannelSettingsKey);
                                }
                            }

                            if (destChannel == null)
                            {
                                destChannel = m_Core.GetBestChannel(null, true);
                            }

                            sigBuilder.Append("U");
                            ManipulateSdp(response, response.SipHeaders.Via[0].Host, destChannel);

                            sigBuilder.Append("V");
                            if (response.SipHeaders.Via[0].Port != 0)
                            {
                                response.Send(response.SipHeaders.Via[0].Host, response.SipHeaders.Via[0].Port, destChannel);
                            }
                            else
                            {
                                response.Send(response.SipHeaders.Via[0].Host, 5060, destChannel);
                            }
                        }
                    }
                }
                else
                    Monitoring.Log("Invalid SipMessage type received while processing in transport layer");
            }
            catch (Exception ex)
            {
                // The exception is logged first, then the stage signature, both under
                // "TransportLayer".
                Monitoring.Log(ex, "TransportLayer");
                Monitoring.Log(string.Format("ProcessSend signature {0}", sigBuilder.ToString()), "TransportLayer");
            }
        }

        /// <summary>
        /// The digest-uri of a Digest credential, as the client hashed it (RFC 3261 22.4), or null.
        /// </summary>
        private static string DigestUri(string credential)
        {
            // The match must be preceded by a comma or whitespace, so a parameter whose name
            // merely ends in uri is not taken; for 'Digest username="u", uri="sip:a@b", nonce="n"'
            // the result is "sip:a@b". Quotes around an empty value yield "", not null.
            System.Text.RegularExpressions.Match uri = System.Text.RegularExpressions.Regex.Match(credential, "[,\\s]uri=\"([^\"]*)\"", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            return uri.Success ? uri.Groups[1].Value : null;
        }

        /// <summary>
        /// For received requests the checks run in order: digest authentication, unsupported method
        /// (400), invalid request URI (416), then any Require header (420). Each rejection is
        /// queued through Process and returns false. For outgoing requests it only works out
        /// SendParams and always returns true.
        /// </summary>
        private bool PreProcess(SipRequest request)
        {
            if (request.IsReceived)
            {
                bool authentRequired = false;
                string challenge = null;

                // Authenticate
                if (!string.IsNullOrEmpty(m_Core.Settings.Authentication))
                {
                    // Authentication applies only when Authentication is configured, only to
                    // REGISTER and INVITE, and only when IsTrusted does not accept the client
                    // endpoint; all other requests pass straight on.
                    if (request.RequestLine.Method == SipRequest.Method.REGISTER ||
                            request.RequestLine.Method == SipRequest.Method.INVITE)
                    {
                        // The endpoint is cast with as, so IsTrusted may be handed null for a
                        // non-IP endpoint.
                        if (!m_Core.Settings.IsTrusted(request.ClientChannel.ClientEndPoint as IPEndPoint))
                        {
                            if (request.SipHeaders.Authorization != null &&
                                    !string.IsNullOrEmpty(request.SipHeaders.Authorization.Value))
                            {
                                string credential = request.SipHeaders.Authorization.Value;

                                if (credential.StartsWith("Digest ", StringComparison.OrdinalIgnoreCase))
                                {
                                    // The client's own digest-uri is preferred because the hash
                                    // was computed over it; the request URI is used only when the
                                    // credential carries none. A failed validation can still set
                                    // challenge.
                                    if (!LegacyDigestAuthentication.ValidateAuthentication(this,
                                                request.SipHeaders.CallID.Value,
                                                    request.RequestLine.Method.ToString(),
                                                        DigestUri(credential) ?? request.RequestLine.URI.ToString(),
                                                            credential, out challenge))
                                    {
                                        authentRequired = true;
                                    }
                                }
                                else
                                {
                                    // A non-Digest scheme is refused outright, and no challenge is
                                    // produced at this point.
                                    authentRequired = true;
                                }
                            }
                            else
                            {
                                authentRequired = true;
                            }
                        }
                    }
                }

                if (authentRequired)
                {
                    // When no challenge was produced (no header, or a non-Digest one),
                    // ValidateAuthentication is called with a null credential only to obtain a
                    // fresh challenge; its result is ignored.
                    if (string.IsNullOrEmpty(challenge))
                        LegacyDigestAuthentication.ValidateAuthentication(this,
                                                request.SipHeaders.CallID.Value,
                                                    request.RequestLine.Method.ToString(),
                                                            request.RequestLine.URI.ToString(),
                                                                        null, out challenge);


                    // The 401 carries the challenge in WWW-Authenticate, and because it is not
                    // received, Process routes it to the sender queue.
                    SipResponse unauthorized = new SipResponse(request, new SipResponse.ResponseStatus(401, "Authentication required"));
                    unauthorized.SipHeaders.WWWAuthenticate = new WWWAuthenticateHeader(challenge);
                    Process(unauthorized);
                    return false;
                }

                if (request.RequestLine.Method == SipRequest.Method.NONE)
                {
                    SipResponse badRequest = new SipResponse(request, new SipResponse.ResponseStatus(400, "Unsupported method"));
                    Process(badRequest);
                    return false;
                }

                if (!request.RequestLine.URI.IsValid)
                {
                    SipResponse badRequest = new SipResponse(request, new SipResponse.ResponseStatus(416));
                    Process(badRequest);
                    return false;
                }
                else
                {
                    string tag = request.SipHeaders.To.Parameters.Tag;
                }

                // Any non-empty Require is refused with 420, as no extension is accepted by this
                // code.
                if (request.SipHeaders.Require != null && !string.IsNullOrEmpty(request.SipHeaders.Require.Value))
                {
                    SipResponse badRequest = new SipResponse(request, new SipResponse.ResponseStatus(420));
                    Process(badRequest);
                    return false;
                }
            }
            else
            {
                // The caller's preferred channel is saved because SendParams may be replaced below
                // and would otherwise lose it.
                string preferredChannel = null;

                if (request.SendParams != null)
                {
                    preferredChannel = request.SendParams.Channel;
                }

                // A loose-routing top Route sets the destination from the Route URI: port 0
                // becomes 5060, and transport and ttl are used when present. Enum.Parse ignores
                // case but throws on an unknown transport, as int.Parse does on a non-numeric ttl,
                // which ends in ProcessSend's catch. Without such a Route, existing SendParams are
                // kept unless they are null or IPAddress.None, in which case the request URI host,
                // port (default 5060) and transport are used.
                if (request.SipHeaders.Route.Count > 0 && request.SipHeaders.Route[0].Uri.Parameters != null &&
                    request.SipHeaders.Route[0].Uri.Parameters.Lr)
                {
                    string addr = request.SipHeaders.Route[0].Uri.Host;
                    int port = request.SipHeaders.Route[0].Uri.Port;

                    if (request.SipHeaders.Route[0].Uri.Parameters != null &&
                        request.SipHeaders.Route[0].Uri.Parameters.Transport != null &&
                        request.SipHeaders.Route[0].Uri.Parameters.Ttl != null)
                    {
                        Protocol routeProtocol = (Protocol)Enum.Parse(typeof(Protocol), request.SipHeaders.Route[0].Uri.Parameters.Transport, true);
                        request.SendParams = new SipRequest.SendingParam(request.SipHeaders.Route[0].Uri.Host, port>0 ? port :5060, routeProtocol,
                            int.Parse(request.SipHeaders.Route[0].Uri.Parameters.Ttl));
                    }
                    else if (request.SipHeaders.Route[0].Uri.Parameters != null &&
                        request.SipHeaders.Route[0].Uri.Parameters.Transport != null)
                    {
                        Protocol routeProtocol = (Protocol)Enum.Parse(typeof(Protocol), request.SipHeaders.Route[0].Uri.Parameters.Transport, true);
                        request.SendParams = new SipRequest.SendingParam(request.SipHeaders.Route[0].Uri.Host, port > 0 ? port : 5060, routeProtocol);
                    }
                    else
                    {
                        request.SendParams = new SipRequest.SendingParam(request.SipHeaders.Route[0].Uri.Host, port > 0 ? port : 5060);
                    }
                }
                else
                    if (request.SendParams == null || request.SendParams.Address == IPAddress.None)
                    {
                        // Convert the request uri to send params
                        request.SendParams = new SipRequest.SendingParam(request.RequestLine.URI.Host,
                            request.RequestLine.URI.Port > 0 ? request.RequestLine.URI.Port : 5060,
                            request.RequestLine.URI.Parameters.Transport);
                    }

                // Reapplies the saved channel to whichever SendParams now exist.
                if (preferredChannel != null)
                {
                    request.SendParams.Channel = preferredChannel;
                }
            }

            return true;
        }

        /// <summary>
        /// The sentinels are compared by reference, so only those exact instances are dropped.
        /// Received responses with more than one Via are also dropped, and outgoing responses
        /// always pass.
        /// </summary>
        private bool PreProcess(SipResponse response)
        {
            if (response.IsReceived)
            {
                if (response == SipResponse.FatalTransportErrorResponse)
                    return false;

                if (response == SipResponse.TimeoutResponse)
                    return false;

                // Response with more than one via are not part of our design (yet).
                if (response.SipHeaders.Via.Count > 1)
                {
                    Monitoring.Log("Dropping response because more than 1 via is present!");
                    // Drop this message, as we are not prepared to handle it
                    return false;
                }

                return true;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Requests are rewritten only when they are INVITE or ACK and have a body.
        /// </summary>
        private void ManipulateSdp(SipRequest request, string address, ZalriRex.ApplicationServer.Configuration.ChannelSettings settings)
        {
            if (request.Body != null)
            {
                if (request.RequestLine.Method == SipRequest.Method.INVITE ||
                    request.RequestLine.Method == SipRequest.Method.ACK)
                {
                    ManipulateSdp((SipMessage)request, address, settings);
                }
            }
        }

        /// <summary>
        /// Any response with a body goes to the SDP rewrite, whatever its status.
        /// </summary>
        private void ManipulateSdp(SipResponse response, string address, ZalriRex.ApplicationServer.Configuration.ChannelSettings settings)
        {
            if (response.Body != null)
            {
                ManipulateSdp((SipMessage)response, address, settings);
            }
        }

        private void ManipulateSdp(SipMessage message, string address, ZalriRex.ApplicationServer.Configuration.ChannelSettings settings)
        {
            try
            {
                // If the remote station can be reached by
                // a private network address, then ignore
                // this response for now. The placement of
                // the private address must be the first
                // one in the list of via.
                if (settings.IsPrivate(address))
                    return;

                SessionDescription sdp = new SessionDescription(message.Body);

                for (int i = 0; i < sdp.ConnectionInformation.Length; i++)
                {
                    if (settings.IsPrivate(sdp.ConnectionInformation[i].ConnectionAddress))
                    {
                        if (m_Core.Settings.IgnorePublic)
                        {
                            sdp.ConnectionInformation[i].ConnectionAddress = settings.PrivateAddress.ToString();
                        }
                        else
                        {
                            sdp.ConnectionInformation[i].ConnectionAddress = settings.PublicAddress.ToString();
                        }
                    }
                }

                for (int i = 0; i < sdp.MediaDescriptions.Length; i++)
                {
                    for (int j = 0; j < sdp.MediaDescriptions[i].ConnectionInformation.Length; j++)
                    {
                        if (settings.IsPrivate(sdp.MediaDescriptions[i].ConnectionInformation[j].ConnectionAddress))
                        {
                            if (m_Core.Settings.IgnorePublic)
                            {
                                sdp.MediaDescriptions[i].ConnectionInformation[j].ConnectionAddress = settings.PrivateAddress.ToString();
                            }
                            else
                            {
                                sdp.MediaDescriptions[i].ConnectionInformation[j].ConnectionAddress = settings.PublicAddress.ToString();
                            }
                        }
                    }
                }

                message.Body = sdp.ToBytes();
            }
            catch (Exception ex)
            {
                Monitoring.Log(ex, "Sdp manipulation");
            }
        }

        #region IApplication Members

        /// <summary>
        /// Nothing to load; the queues and core already run from the constructor.
        /// </summary>
        public virtual bool Load(string appID, IApplicationDefinition appDefinition)
        {
            return true;
        }

        /// <summary>
        /// Always succeeds, since the processing threads were started in the constructor.
        /// </summary>
        public virtual bool Start()
        {
            return true;
        }

        /// <summary>
        /// Stops the delayed sender and receiver first so that no new work reaches the core, then
        /// gives the core 30000 ms to stop.
        /// </summary>
        public virtual bool Unload()
        {
            m_DelayedQueueSender.Stop();
            m_QueueReceiver.Stop();

            // Give sip core a total of 30 seconds to finish its tasks
            m_Core.Stop(30000);

            return true;
        }

        /// <summary>
        /// SIP requests are authenticated by digest in PreProcess; a caller with credentials is
        /// authorized, anyone when the domain asks for no authentication.
        /// </summary>
        public virtual bool IsAuthorized(IHttpRequest request, IUserCredentials user)
        {
            // With no Authentication configured every caller passes; otherwise any non-null user
            // passes, as the digest check itself happens in PreProcess.
            return string.IsNullOrEmpty(m_Core.Settings.Authentication) || user != null;
        }

        /// <summary>
        /// SortedList.Add throws on a duplicate key; use the indexer to overwrite.
        /// </summary>
        public virtual void Add(string key, string value)
        {
            m_Data.Add(key, value);
        }

        /// <summary>
        /// Removing a missing key does nothing.
        /// </summary>
        public virtual void Remove(string key)
        {
            m_Data.Remove(key);
        }

        public virtual string this[string key]
        {
            get
            {
                return m_Data[key] as string;
            }
            set
            {
                m_Data[key] = value;
            }
        }

        public string ApplicationID
        {
            // Reports FredOutgoingHostName from the core settings as this application's ID.
            get { return m_Core.Settings.FredOutgoingHostName; }
        }

        public IDomain Domain
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public System.Collections.Specialized.NameValueCollection Settings
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        #endregion

        #region ILegacyAuthorization Members

        /// <summary>
        /// Succeeds only when the credential's Domain equals FredOutgoingHostName and
        /// "UserName:Password" equals the Authentication setting exactly; e.g. Authentication
        /// "name:word" accepts user "name" with password "word". Both comparisons are
        /// case-sensitive.
        /// </summary>
        public virtual bool Authorize(System.Net.NetworkCredential credential, IHttpSession session)
        {
            if (credential != null &&
                    credential.Domain.Equals(m_Core.Settings.FredOutgoingHostName) &&
                        string.Format("{0}:{1}", credential.UserName, credential.Password).Equals(m_Core.Settings.Authentication))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Splits Authentication on ':' and answers only for the configured user, returning the
        /// configured password for the digest check. Fewer than two parts gives null, and only the
        /// first two are used, so "a:b:c" yields password "b". A null or different user name also
        /// gives null.
        /// </summary>
        public virtual NetworkCredential GetCredential(string userName, IHttpSession session)
        {
            if (userName == null)
                return null;

            NetworkCredential credential = new NetworkCredential();

            string[] authent = m_Core.Settings.Authentication.Split(new char[] { ':' });

            if (authent.Length < 2)
                return null;

            string configUser = authent[0];
            string configPass = authent[1];

            if (!userName.Equals(configUser))
                return null;

            credential.Domain = m_Core.Settings.FredOutgoingHostName;
            credential.UserName = userName;
            credential.Password = configPass;
            return credential;
        }

        #endregion

        /// <summary>
        /// Entry point from the server: received messages go to the receiver queue, while outgoing
        /// ones are routed exactly as in Process. A 100 response is sent synchronously on the
        /// caller's thread, a matching BYE, CANCEL or initial INVITE goes to the delayed sender,
        /// and everything else goes to the sender pool.
        /// </summary>
        public void ProcessRequest(IHttpRequest request)
        {
            SipMessage sipMessage = request as SipMessage;
            if (sipMessage == null)
            {
                Monitoring.Log("Invalid SIP request type");
                return;
            }

            if (sipMessage.IsReceived)
            {
                m_QueueReceiver.Enqueue(sipMessage);
            }
            else
            {
                if (sipMessage.GetType() == typeof(SipResponse) && ((SipResponse)sipMessage).Status.Code == 100)
                {
                    // This is an automatically generated trying so let it out immediatly
                    ProcessSend(sipMessage);
                }
                else if (sipMessage is SipRequest)
                {
                    SipRequest request2 = sipMessage as SipRequest;
                    // A delay applies only when its value is positive, its filter is set and the
                    // filter matches the request URI; otherwise the request falls through to the
                    // normal sender queue.
                    if (request2.RequestLine.Method == SipRequest.Method.BYE && m_ServerSettings.ByeDelay > 0 &&
                        m_ServerSettings.ByeDelayFilter != null &&
                        m_ServerSettings.ByeDelayFilter.IsMatch(request2.RequestLine.URI.ToString()))
                    {
                        // Use delayed processing for BYE requests
                        m_DelayedQueueSender.Enqueue(new object[] { sipMessage, m_ServerSettings.ByeDelay });
                    }
                    else if (request2.RequestLine.Method == SipRequest.Method.CANCEL && m_ServerSettings.CancelDelay > 0 &&
                        m_ServerSettings.CancelDelayFilter != null &&
                        m_ServerSettings.CancelDelayFilter.IsMatch(request2.RequestLine.URI.ToString()))
                    {
                        // Use delayed processing for CANCEL requests
                        m_DelayedQueueSender.Enqueue(new object[] { sipMessage, m_ServerSettings.CancelDelay });
                    }
                    else if (request2.RequestLine.Method == SipRequest.Method.INVITE && request2.IsInitial && m_ServerSettings.InviteDelay > 0 &&
                        m_ServerSettings.InviteDelayFilter != null &&
                        m_ServerSettings.InviteDelayFilter.IsMatch(request2.RequestLine.URI.ToString()))
                    {
                        // Use delayed processing for INVITE requests
                        m_DelayedQueueSender.Enqueue(new object[] { sipMessage, m_ServerSettings.InviteDelay });
                    }
                    else
                    {
                        m_QueueSender.Enqueue(sipMessage);
                    }
                }
                else
                {
                    m_QueueSender.Enqueue(sipMessage);
                }
            }
        }

        /// <summary>
        /// Used within the assembly, including by PreProcess to send its rejection responses; a
        /// rejection is not received, so it takes the outgoing path to the sender pool.
        /// </summary>
        internal void Process(SipMessage message)
        {
            if (message.IsReceived)
            {
                m_QueueReceiver.Enqueue(message);
            }
            else
            {
                // Sent directly rather than queued, so a 100 Trying is not held up behind other
                // outgoing traffic.
                if (message.GetType() == typeof(SipResponse) && ((SipResponse)message).Status.Code == 100)
                {
                    // This is an automatically generated trying so let it out immediatly
                    ProcessSend(message);
                }
                else if (message is SipRequest)
                {
                    SipRequest request = message as SipRequest;
                    // The three methods are distinct, so the order of these tests does not matter;
                    // a delayed message travels as { message, delay } for ProcessSend to unpack.
                    if (request.RequestLine.Method == SipRequest.Method.BYE && m_ServerSettings.ByeDelay > 0 &&
                        m_ServerSettings.ByeDelayFilter != null &&
                        m_ServerSettings.ByeDelayFilter.IsMatch(request.RequestLine.URI.ToString()))
                    {
                        // Use delayed processing for BYE requests
                        m_DelayedQueueSender.Enqueue(new object[] { message, m_ServerSettings.ByeDelay });
                    }
                    else if (request.RequestLine.Method == SipRequest.Method.CANCEL && m_ServerSettings.CancelDelay > 0 &&
                        m_ServerSettings.CancelDelayFilter != null &&
                        m_ServerSettings.CancelDelayFilter.IsMatch(request.RequestLine.URI.ToString()))
                    {
                        // Use delayed processing for CANCEL requests
                        m_DelayedQueueSender.Enqueue(new object[] { message, m_ServerSettings.CancelDelay });
                    }
                    else if (request.RequestLine.Method == SipRequest.Method.INVITE && request.IsInitial && m_ServerSettings.InviteDelay > 0 &&
                        m_ServerSettings.InviteDelayFilter != null &&
                        m_ServerSettings.InviteDelayFilter.IsMatch(request.RequestLine.URI.ToString()))
                    {
                        // Use delayed processing for INVITE requests
                        m_DelayedQueueSender.Enqueue(new object[] { message, m_ServerSettings.InviteDelay });
                    }
                    else
                    {
                        m_QueueSender.Enqueue(message);
                    }
                }
                else
                {
                    m_QueueSender.Enqueue(message);
                }
            }
        }
    }
}
