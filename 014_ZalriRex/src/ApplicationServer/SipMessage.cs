/*
 * Represents a SIP message: typed SIP headers, a raw body buffer, and the transaction and dialog
 * it belongs to. When a received message finishes its headers, SetEndHeadersReceived picks domain
 * settings and hands the message to that domain's application. For sending, Prepare turns
 * SipHeaders into header lines, where PrepareHeaders adds User-Agent, Content-Type and length from
 * the body position. One of the Send overloads then picks or builds m_ClientChannel before the
 * base Send runs. Transport exceptions thrown while sending are reported to the Transaction rather
 * than rethrown.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;

using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.ApplicationServer.Configuration;

namespace ZalriRex.ApplicationServer
{
	/// <summary>
	/// SIP-specific message built on BaseMessage, used both for messages arriving on a channel and
	/// for messages built locally to send.
	/// </summary>
	public class SipMessage : BaseMessage
	{
        /// <summary>
        /// A non-null channel marks the message as received; locally built messages pass null,
        /// which later lets Body return without waiting.
        /// </summary>
        public SipMessage(IClientChannel clientChannel, IDomainTypeProvider domainTypeProvider)
            : base(clientChannel, domainTypeProvider)
		{
			m_CreatedAt = DateTime.Now;

			if(clientChannel!=null)
				m_bReceived = true;

			else
				m_bReceived = false;
		}

		/// <summary>
		/// Fixed at construction and used by the Body getter to decide whether to wait for the body
		/// to finish arriving.
		/// </summary>
		protected bool m_bReceived;
		public virtual bool IsReceived
		{
			get
			{
				return m_bReceived;
			}
		}

		public int Size
		{
			get
			{
				return 0;
			}
		}

		/// <summary>
		/// Starts as an empty instance, so the typed header accessors work on a fresh message
		/// before any header is added.
		/// </summary>
		protected SipHeaders m_SipHeaders = new SipHeaders();
		public SipHeaders SipHeaders
		{
			get
			{
				return m_SipHeaders;
			}
			set
			{
				m_SipHeaders = value;
			}
		}

		protected ISipTransaction m_Transaction;
		public ISipTransaction Transaction
		{
			get
			{
				return m_Transaction;
			}
			set
			{
				m_Transaction = value;
			}
		}

		protected ISipDialog m_Dialog;
		public ISipDialog Dialog
		{
			get
			{
				return m_Dialog;
			}
			set
			{											
				m_Dialog = value;
			}
		}
		
		protected override bool AcceptBodyTransfer()
		{
			return true;
		}

		public byte[] Body
		{
		    get
		    {
		        // A received body may still be arriving, so the getter waits with a limit of 2000
		        // and then returns whatever the buffer holds.
		        if (IsReceived && !Completed)
		            WaitForCompletion(2000);
		        
		        return m_RawDataBuffer;
		    }
		    set
		    {
		        // Bodies set without a content type are assumed to be session descriptions.
		        if (string.IsNullOrEmpty(m_SipHeaders.ContentType.Value))
		            m_SipHeaders.ContentType.Value = SessionDescription.MimeType;

		        // The position is set to the full length so PrepareHeaders writes a length that
		        // matches this body.
		        m_RawDataBufferPos = value.Length;
		        m_RawDataBuffer = value;
		    }
		}

		protected DateTime m_CreatedAt;
		public DateTime CreatedAt
		{
			get
			{
				return m_CreatedAt;
			}
		}

		public bool Expired
		{
			get
			{
				// A negative Expires means no expiry; with Expires 30 and a message created 31
				// seconds ago, 31 >= 30 gives true.
				if(SipHeaders.Expires >= 0)
					return DateTime.Now.Subtract(CreatedAt).TotalSeconds >= SipHeaders.Expires;

				return false;
			}
		}


		protected override void ParseQuery(string rawQuery)
		{
			base.ParseQuery (rawQuery);
		}

		protected override void PrepareHeaders()
		{
			lock(this)
			{
				// m_Headers is rebuilt from the typed SIP headers on every call, so edits made
				// directly to m_Headers earlier are discarded.
				m_Headers = m_SipHeaders.ToHttpHeaders();
				
				if(m_Headers["User-Agent"]==null)
					m_Headers.Add("User-Agent",BasePacket.ServerVersion);

				// Compact mode uses the one-letter names "c" and "l"; the default text/plain type
				// is added only for a non-empty body with no type yet.
				if(SipSettingsContainer.CompactHeaders)
				{
					if(m_RawDataBufferPos>0 && m_Headers["c"]==null)
						m_Headers.Add("c","text/plain");
					// Set replaces any existing length header, so a message with an empty body
					// still gets a length of 0.
					m_Headers.Set(new HttpHeader("l",m_RawDataBufferPos.ToString()));
				}
				else
				{
					if(m_RawDataBufferPos>0 && m_Headers["Content-Type"]==null)
						m_Headers.Add("Content-Type","text/plain");
					m_Headers.Set(new HttpHeader("Content-Length",m_RawDataBufferPos.ToString()));

				}
				
				// Each header is emitted as "Name: Value" in the order the collection holds them.
				for(int i=0; i<m_Headers.Count; i++)
					PrepareLine(m_Headers[i].Name+": "+m_Headers[i].Value);
			}
		}

		protected override void SetHeadersReceived()
		{
			base.SetHeadersReceived();
		}

		protected void SetEndHeadersReceived()
		{
			// Domain settings are chosen in this order: a domain already bound to the channel,
			// then the first domain for methods exempt from host checking, then a lookup by the
			// message's host.
			IApplication application = null;
			SipServerSettings serverSettings = null;

			if(OriginValidation != null && !string.IsNullOrEmpty(OriginValidation.DomainId))
				//a domain has been associated with channel from which we are receiving the request.
				//don't check source IP; just use the aforementioned domain
                serverSettings = BaseDomainSettings.GetDomainSettingsById(m_DomainTypeProvider.DomainType, OriginValidation.DomainId) as SipServerSettings;
			else
			{
				bool skipHostCheck = false;

				//see if this can be any of methods that do not need to be checked
                if (ProtocolSettings != null && ProtocolSettings.HostCheckSkippedMethodsRegex != null)
					//for responses the settings will decide
					skipHostCheck = !IsResponse && ProtocolSettings.HostCheckSkippedMethodsRegex.IsMatch(Verb);

				if(skipHostCheck)
					//force the code to retrieve the first host; no source host checking
                    serverSettings = BaseDomainSettings.GetFirstDomainSettings(m_DomainTypeProvider.DomainType) as SipServerSettings;
				else
				{
					//in all other cases, check the source ip-address
                    serverSettings = BaseDomainSettings.GetDomainSettings(m_DomainTypeProvider.DomainType, m_Host) as SipServerSettings;
				}

			}

			// With no matching domain the message is dropped after its hash code is freed, so
			// nothing keeps tracking it.
			if (serverSettings == null)
			{
				Monitoring.Log(string.Format("Host {0} does not exist! Ignoring... ", m_Host), MonitoringLevel.Warning);
				RemoveHash();
				return;
			}

			application = serverSettings.Instance as IApplication;
			

			// With no application instance, a 400 response object is created and the hash code is
			// freed before giving up.
			if(application==null)
			{
				Monitoring.Log(string.Format("No application for {0} at {1} {2}",this.m_Verb,this.m_Host,this.m_Protocol));
				SipResponse resp = new SipResponse(this as SipRequest,new SipResponse.ResponseStatus(400));
				RemoveHash();
				return;
			}
			
			try
			{
				// Exceptions from the application are logged and swallowed so they do not reach
				// the receiving code.
				application.ProcessRequest(this);
			}
			catch(Exception ex)
			{
				Monitoring.Log(ex);
			}
		}		
		
		protected override IHttpHeader ContentLength
		{
			get
			{
				// The compact name "l" is checked before the full "Content-Length" name.
				IHttpHeader header = m_SipHeaders.Others["l"];
				if(header==null)
					header = m_SipHeaders.Others["Content-Length"];

				return header; 
			}
		}
		
		public override string ContentEncoding
		{
			get
			{
				lock(this)
				{
					// The encoding is cached once resolved; "content-encoding" is checked before
					// the compact "e".
					if(m_ContentEncoding==null || m_ContentEncoding.Length==0)
					{
						IHttpHeader header = m_Headers["content-encoding"];
		
						if(header==null)
						{
							header = m_Headers["e"];
							if(header == null)
								return Encoding.UTF8.WebName;
						}

						try
						{
							// The header value is normalised to its web name, so "ISO-8859-1" is
							// stored as "iso-8859-1".
							m_ContentEncoding = Encoding.GetEncoding(header.Value).WebName;
						}
						catch
						{
							Monitoring.Log(string.Format("Unknown encoding '{0}'",header.Value),MonitoringLevel.Warning);
						}

						// An unknown encoding is logged and answered with UTF-8, and because
						// nothing is cached it is logged again on each access.
						if(m_ContentEncoding == null)
							return Encoding.UTF8.WebName;
					}

					return m_ContentEncoding;
				}
			}
		}

		public override void Send()
		{
			// Gives subclasses a hook to record the outgoing message before the base class writes
			// it.
			Log("-->");
			base.Send ();
		}

		public void RemoveHash()
		{
			// Any exception, including one from a missing channel or server, is swallowed here.
			if(HashCode!=null)
			{
				try
				{
					m_ClientChannel.Server.RemoveHashCode(HashCode);
				}
				catch
				{
					//hashcode waarschijnlijk al verwijderd
				}
			}
		}

		public string GetHashString()
		{
			// Call-ID, CSeq, From and To are joined with no separator, so two messages give the
			// same string only when all four render identically.
			StringBuilder retStr = new StringBuilder(128);
			retStr.Append(this.SipHeaders.CallID.ToString());
			retStr.Append(this.SipHeaders.CSeq.ToString());
			retStr.Append(this.SipHeaders.From.ToString());
			retStr.Append(this.SipHeaders.To.ToString());
			return retStr.ToString();
		}

		public virtual void Log(string prefix)
		{
			
		}

		public void Send(IPAddress Address, int Port, ChannelSettings chanset)
		{
			if(chanset==null)
			{
				Monitoring.Log("Could not send sipmessage because channelsetting is null",MonitoringLevel.Warning);
				return;
			}

			// Headers are prepared before the channel is chosen, so the prepared content does not
			// depend on which channel is used.
			this.Prepare();
			
			if(m_ClientChannel!=null)
			{
				IPEndPoint prevEndPoint = m_ClientChannel.ClientEndPoint as IPEndPoint;
				if(prevEndPoint!=null)
				{
					//initiated on server side and channel was reused... AND this is not a new request
					//in that case we are not allowed to change the transport settings for the reply
					//because we need to send the reply back on the same port and IP type
                    if (!prevEndPoint.Address.Equals(Address) || prevEndPoint.Port != Port || m_ClientChannel.ConnectionLess != chanset.Udp)
						m_ClientChannel = CreateClientChannel(new IPEndPoint(Address, Port),chanset.Key, m_ClientChannel);
				}
				else
					m_ClientChannel = CreateClientChannel(new IPEndPoint(Address, Port),chanset.Key, m_ClientChannel);
			}
			else
				m_ClientChannel = CreateClientChannel(new IPEndPoint(Address, Port),chanset.Key, m_ClientChannel);

            // A missing channel is logged as critical, but the send is still attempted and any
            // failure lands in the catch below.
            if (m_ClientChannel == null || m_ClientChannel.ClientEndPoint == null)
            {
                Monitoring.Log("No client channel while sending sipmessage", MonitoringLevel.Critical);
            }

            try
            {
                Send();
            }
            catch
            {
                // Every send exception is turned into a transport error on the transaction, or
                // ignored when there is none.
                if (Transaction != null)
                    Transaction.TransportError();
            }
		}		

		public void Send(string Address, int Port, ChannelSettings chanset)
		{
			if(chanset==null)
			{
				Monitoring.Log("Could not send sipmessage because channelsetting is null",MonitoringLevel.Warning);
				return;
			}

			this.Prepare();
			
			System.Net.IPAddress ipAddress; 
			if(m_ClientChannel!=null)
			{
				IPEndPoint prevEndPoint = m_ClientChannel.ClientEndPoint as IPEndPoint;
				if(prevEndPoint!=null)
				{
                    // Only a literal IP address is used; when Address does not parse, the current
                    // channel, possibly null, is kept unchanged.
                    if (System.Net.IPAddress.TryParse(Address, out ipAddress))
                    {
                        //initiated on server side and channel was reused... AND this is not a new request
                        //in that case we are not allowed to change the transport settings for the reply
													
                        if (!prevEndPoint.Address.Equals(ipAddress) || prevEndPoint.Port != Port || m_ClientChannel.ConnectionLess != chanset.Udp)
                            m_ClientChannel = CreateClientChannel(new IPEndPoint(ipAddress, Port), chanset.Key, m_ClientChannel);
                    }
				}
                else if (System.Net.IPAddress.TryParse(Address, out ipAddress))
				    m_ClientChannel = CreateClientChannel(new IPEndPoint(ipAddress, Port),chanset.Key, m_ClientChannel);
			}
			else if(System.Net.IPAddress.TryParse(Address, out ipAddress))
				m_ClientChannel = CreateClientChannel(new IPEndPoint(ipAddress, Port),chanset.Key, m_ClientChannel);

            if (m_ClientChannel == null || m_ClientChannel.ClientEndPoint == null)
            {
                Monitoring.Log("No client channel while sending sipmessage", MonitoringLevel.Critical);
            }

			try
			{
				Send();
			}
			catch
			{
				if (Transaction != null)
					Transaction.TransportError();
			}
		}		

		public void Send(IClientChannel channel)
		{
			this.Prepare();
			// The given channel replaces the current one unconditionally, with no endpoint or
			// transport comparison.
			m_ClientChannel = channel;
			if(m_ClientChannel==null || m_ClientChannel.ClientEndPoint==null)
				Monitoring.Log("No client channel while sending sipmessage",MonitoringLevel.Critical);

			try
			{
				Send();
			}
			catch
			{
				if (Transaction != null)
					Transaction.TransportError();
			}
		}		

		public override void AddHeader(string headerName, string headerValue)
		{
			// Headers go into the typed SIP headers, so they appear in the lines that
			// PrepareHeaders produces.
			m_SipHeaders.AddHeader (headerName, headerValue);
		}

		public static ChannelSettings GetChannelsSettings(string key)
		{
			ChannelSettingsContainer settings = System.AppDomain.CurrentDomain.GetData("ChannelSettings") as ChannelSettingsContainer;
			// Linear search over the channel settings stored in AppDomain data; the first exact
			// key match wins, and null is returned when none matches.
			for(int i=0; i<settings.Channels.Length; i++)
				if(settings.Channels[i].Key == key)
					return settings.Channels[i];
			return null;
		}

		public static SipSettingsContainer GetSipSettings()
		{
			// Returns null when the AppDomain has no "SipSettings" entry of this type.
			return System.AppDomain.CurrentDomain.GetData("SipSettings") as SipSettingsContainer;
		}

		private IClientChannel CreateClientChannel(EndPoint clientEndPoint, string serverKey, IClientChannel baseChannel)
		{
			IClientChannel channel;
			// Reusing the base channel's server keeps replies on the server that owns the original
			// channel.
			if(baseChannel!=null && baseChannel.Server!=null)
				//NOTE: we cannot assume the clientend point is going to be of the same address family
				//as the server endpoint - as we are using a dual-stack socket
				//So addresses should match between clientChannel addressfamily and destination ip-address type
				channel = baseChannel.Server.CreateClient(clientEndPoint, serverKey);
			else
			{
				// Without a usable base channel, the Udp flag of the keyed settings picks the UDP
				// or TCP server registered in AppDomain data.
				if(GetChannelsSettings(serverKey).Udp)
					channel = (AppDomain.CurrentDomain.GetData("UdpServer") as IIpServer).CreateClient(clientEndPoint, serverKey);
				else
					channel = (AppDomain.CurrentDomain.GetData("TcpServer") as IIpServer).CreateClient(clientEndPoint, serverKey);
			}
			return channel;

		}

	}
}
