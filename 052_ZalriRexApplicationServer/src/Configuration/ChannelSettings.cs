/*
 * Holds one listening channel's network and behaviour settings, read from an XML channel element,
 * plus a sorted list of per-protocol settings. Prepare resolves addresses and fills defaults that
 * fall back on the listen port. It then reconciles m_Protocols against the element's protocol
 * children: it invalidates current entries, matches or creates one per lower-cased key, reloads
 * each, and unloads and removes those left not valid. GetProtocolSettings depends on that list
 * staying sorted, because it binary-searches it and then takes the first entry with the key whose
 * AllowSource accepts the caller's endpoint. The client counter methods touch performance counters
 * only when the AppDomain data PerfCountersEnabled holds true.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Xml;
using System.Diagnostics;
using System.Collections;
using PerformanceCounter = ZalriRex.Tools.Diagnostics.PerformanceCounter;

namespace ZalriRex.ApplicationServer.Configuration
{
	public class ChannelSettings : BaseSettings
	{
		/// <summary>
		/// Listen address; it stays IPAddress.Any unless the address attribute resolves to an IPv4
		/// address.
		/// </summary>
		private IPAddress m_Address = IPAddress.Any;
		/// <summary>
		/// None only until Prepare runs; Prepare then sets it to the listen address or to a
		/// resolved publicaddress.
		/// </summary>
		private IPAddress m_PublicAddress = IPAddress.None;
        /// <summary>
        /// Null means IsPrivate treats every address as not private.
        /// </summary>
        private string m_PrivatePrefix;
	    private int m_Port;
		private int m_PublicPort;
		private bool m_Udp;
		private Type m_ChannelType;
		private int m_Timeout;
		private int m_OutboundPort;
        private int m_SendBufferLength;
        private int m_ReceiveBufferLength;
        private bool m_ReceiveQueued;
        private Type m_LineProcessorType;
        private bool m_QuickSend;
        private bool m_SecureCookies;
        private bool m_HttpOnlyCookies;
        private int m_ClientsPerThread;
        private int m_ToS;
        private string m_TrustKey;

        static ChannelSettings()
        {
            // GetData returns null when the flag was never set, and 'as bool?' turns any non-bool
            // value into null, so only a stored true enables counters. Binding errors are caught
            // and traced, because an exception escaping a static constructor would make every
            // later use of the type throw TypeInitializationException.
            if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?) == true)
            {
                try
                {
                    ZalriRex.ApplicationServer.Diagnostics.PerformanceCounters.ChannelCounters.Bind(typeof(ChannelSettings), "Total", true);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine((ex.InnerException ?? ex).ToString());
                }
            }
        }
        /// <summary>
        /// Must stay sorted by key so that the BinarySearch calls in Prepare and
        /// GetProtocolSettings find entries.
        /// </summary>
        private ArrayList m_Protocols = new ArrayList();
        private ArrayList m_Contacts = new ArrayList();

        /// <summary>
        /// The static constructor passes the type and "Total" to Bind, and the instance constructor
        /// passes this and the channel key. Both counter methods check each field for null before
        /// using it.
        /// </summary>
        private static PerformanceCounter TotalConnectedClientCounter;
        private PerformanceCounter ConnectedClientCounter;

        public ChannelSettings(string key)
            : base(key)
		{
            // Same opt-in check as the static constructor; a failed bind is traced and the channel
            // is still constructed.
            if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?) == true)
            {
                try
                {
                    ZalriRex.ApplicationServer.Diagnostics.PerformanceCounters.ChannelCounters.Bind(this, key, true);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine((ex.InnerException ?? ex).ToString());
                }
            }
		}

        /// <summary>
        /// Raises the channel's own count and the shared total together, so each call should be
        /// paired with ClientCounterDecrement or both counts drift upward. Errors from the counters
        /// are swallowed, so a failing counter never reaches the caller.
        /// </summary>
        public void ClientCounterIncrement()
        {
            if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?) == true)
            {
                try
                {
                    if (ConnectedClientCounter != null)
                    {
                        ConnectedClientCounter.Increment();
                    }
                    if (TotalConnectedClientCounter != null)
                    {
                        TotalConnectedClientCounter.Increment();
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Mirror of ClientCounterIncrement: lowers both counts under the same flag check and
        /// swallows any counter error.
        /// </summary>
        public void ClientCounterDecrement()
        {
            if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?) == true)
            {
                try
                {
                    if (ConnectedClientCounter != null)
                    {
                        ConnectedClientCounter.Decrement();
                    }
                    if (TotalConnectedClientCounter != null)
                    {
                        TotalConnectedClientCounter.Decrement();
                    }
                }
                catch { }
            }
        }

		public IPAddress PrivateAddress
		{
			get
			{
				return m_Address;
			}
		}

		public int PrivatePort
		{
			get
			{
				return m_Port;
			}
		}

		public int OutboundPort
		{
			get
			{
				return m_OutboundPort;
			}
		}

		public IPAddress PublicAddress
		{
			get
			{
				return m_PublicAddress;
			}
		}

        public string TrustKey
        {
            get
            {
                return m_TrustKey;
            }
        }

        /// <summary>
        /// Plain prefix test on the address text: a prefix of "10." matches any address string that
        /// begins with those three characters. StartsWith(string) compares with the current
        /// culture, and address must not be null once a prefix is set.
        /// </summary>
        public bool IsPrivate(string address)
        {
            if (m_PrivatePrefix == null)
            {
                return false;
            }
            return address.StartsWith(m_PrivatePrefix);
        }

		public int PublicPort
		{
			get
			{
				return m_PublicPort;
			}
		}

		/// <summary>
		/// Formats as the public address, a colon, then the public port. Prepare defaults both to
		/// the private values when they are not configured.
		/// </summary>
		public string PublicSentBy
		{
			get
			{
				return String.Concat(PublicAddress, ":", PublicPort);
			}
		}

		public string PrivateSentBy
		{
			get
			{
				return String.Concat(PrivateAddress, ":", PrivatePort);
			}
		}

		public bool Udp
		{
			get
			{
				return m_Udp;
			}
		}

		public Type ChannelType
		{
			get
			{
				return m_ChannelType;
			}
		}

		public int Timeout
		{
			get
			{
				return m_Timeout;
			}
		}

        public int SendBuffer
        {
            get
            {
                return m_SendBufferLength;
            }
        }

        public int ReceiveBuffer
        {
            get
            {
                return m_ReceiveBufferLength;
            }
        }

        public  bool ReceiveQueued
        {
            get
            {
                return m_ReceiveQueued;
            }
        }

        public Type LineProcessorType
        {
            get
            {
                return m_LineProcessorType;
            }
        }

		/// <summary>
		/// Returns a new array on each call, so callers cannot disturb the sorted order of
		/// m_Protocols.
		/// </summary>
		public ProtocolSettings[] Protocols
		{
			get
			{
				return m_Protocols.ToArray(typeof(ProtocolSettings)) as ProtocolSettings[];
			}
		}

		/// <summary>
		/// The binary search lands on any one entry with the key; the two loops then widen low and
		/// high to the run of adjacent entries whose key matches ignoring case. Example: with keys
		/// [a, sip, sip, tcp] and a hit at index 2, the run widens to low 1, high 2; index 1 is
		/// asked first, and index 2 only if index 1 refuses the source. The result is null, with
		/// originValidation null, when no key matches or no entry accepts the source.
		/// </summary>
		public ProtocolSettings GetProtocolSettings(string protocolKey, EndPoint source, out OriginValidation originValidation)
		{
            originValidation = null;
			int index = m_Protocols.BinarySearch(protocolKey.ToLower());
			if (index >= 0)
			{
				int low = index;
				int high = index;
				// Steps down one entry at a time and steps back up on a non-matching key, so low
				// ends on the first matching entry or on 0.
				while (low > 0)
				{
					if (!((ProtocolSettings)m_Protocols[--low]).Key.Equals(protocolKey, StringComparison.OrdinalIgnoreCase))
					{
						++low;
						break;
					}
				}
				// Same walk upward, so high ends on the last matching entry.
				while (high < m_Protocols.Count - 1)
				{
					if (!((ProtocolSettings)m_Protocols[++high]).Key.Equals(protocolKey, StringComparison.OrdinalIgnoreCase))
					{
						--high;
						break;
					}
				}
				index = low;
				while (index <= high)
				{
					ProtocolSettings settings = (ProtocolSettings)m_Protocols[index];
					OriginValidation validation;
					if (settings.AllowSource(source, out validation))
					{
						// originValidation is set only from the entry that is returned.
						originValidation = validation;
						return settings;
					}
					++index;
				}
			}
			return null;
		}

        public bool QuickSend
        {
            get
            {
                return m_QuickSend;
            }
        }

        public bool SecureCookies
        {
            get
            {
                return m_SecureCookies;
            }
        }

        public bool HttpOnlyCookies
        {
            get
            {
                return m_HttpOnlyCookies;
            }
        }

        /// <summary>
        /// Maximum number of clients per thread.
        /// </summary>
        public int ClientsPerThread
        {
            get
            {
                return m_ClientsPerThread;
            }
        }

        public int ToS
        {
            get
            {
                return m_ToS;
            }
        }

		/// <summary>
		/// Missing or unparsable numeric and boolean attributes fall back to the defaults passed to
		/// AttributeValue.
		/// </summary>
		internal override void Prepare(XmlNode xmlNode)
		{
			base.Prepare (xmlNode);

			string address = ConfigurationHandler.AttributeValue(xmlNode, "address", null);
		    // Reset before resolving, so the address reverts to Any on a reload that drops the
		    // attribute, fails DNS or resolves to no IPv4 address, instead of keeping the old one.
		    m_Address = IPAddress.Any;
			if (address != null)
			{
			    try
			    {
			        foreach (var addr in Dns.GetHostAddresses(address))
			        {
			            if (addr.AddressFamily == AddressFamily.InterNetwork)
			            {
			                m_Address = addr;
			                break;
			            }
			        }
			    }
			    catch
			    {
			    }
			}

            // Anything other than "udp" (any case), including a missing attribute, means TCP.
            m_Udp = ConfigurationHandler.AttributeValue(xmlNode, "connection", "tcp").ToLower() == "udp";

            m_Port = ConfigurationHandler.AttributeValue(xmlNode, "port", 0);

            address = ConfigurationHandler.AttributeValue(xmlNode, "publicaddress", null);
            // The public address defaults to the private one. A publicaddress value takes the
            // first address DNS returns, of any family, and a failed or empty lookup keeps the
            // private one.
            m_PublicAddress = m_Address;
            if (address != null)
            {
                try
                {
                    m_PublicAddress = Dns.GetHostAddresses(address)[0];
                }
                catch { }
            }

            m_PrivatePrefix = ConfigurationHandler.AttributeValue(xmlNode, "privateprefix", null);

            m_PublicPort = ConfigurationHandler.AttributeValue(xmlNode, "publicport", 0);
            // 0 means unset: port 5060 with no publicport gives PublicPort 5060. OutboundPort
            // below uses the same fallback.
            if (m_PublicPort == 0)
            {
                m_PublicPort = m_Port;
            }

            m_OutboundPort = ConfigurationHandler.AttributeValue(xmlNode, "outboundport", 0);
            if (m_OutboundPort == 0)
            {
                m_OutboundPort = m_Port;
            }

            string type = ConfigurationHandler.AttributeValue(xmlNode, "type", String.Empty);
            try
            {
                // Looks the type up ignoring case and returns null when it isn't found. If the
                // call throws instead, the field keeps whatever a previous load set.
                m_ChannelType = Type.GetType(type, false, true);
            }
            catch { }

            string lpType = ConfigurationHandler.AttributeValue(xmlNode, "lineprocessortype", String.Empty);
            try
            {
                m_LineProcessorType = Type.GetType(lpType, false, true);
            }
            catch { }

            // Defaults when absent: timeout 30, both buffer lengths -1, and the boolean flags
            // below false.
            m_Timeout = ConfigurationHandler.AttributeValue(xmlNode, "timeout", 30);

            m_SendBufferLength = ConfigurationHandler.AttributeValue(xmlNode, "sendbuffer", -1);

            m_ReceiveBufferLength = ConfigurationHandler.AttributeValue(xmlNode, "receivebuffer", -1);

            m_ReceiveQueued = ConfigurationHandler.AttributeValue(xmlNode, "receivequeued", false);

            m_QuickSend = ConfigurationHandler.AttributeValue(xmlNode, "quicksend", false);

            m_SecureCookies = ConfigurationHandler.AttributeValue(xmlNode, "securecookies", false);

            m_HttpOnlyCookies = ConfigurationHandler.AttributeValue(xmlNode, "httponlycookies", false);

            int clientsPerThread = ConfigurationHandler.AttributeValue(xmlNode, "groupsize", 64);
            // groupsize is capped at 64 but has no lower bound: 100 becomes 64, while 0 or a
            // negative value is kept.
            if (clientsPerThread > 64)
            {
                clientsPerThread = 64;
            }
            m_ClientsPerThread = clientsPerThread;

            m_ToS = ConfigurationHandler.AttributeValue(xmlNode, "tos", 0);

            // Invalidates every current protocol before the child elements reload them; the sweep
            // after the loop unloads whatever is still not Valid.
            foreach (ProtocolSettings settings in m_Protocols)
            {
                settings.Invalidate();
            }

			foreach (XmlNode node in xmlNode.ChildNodes)
			{
				if (node.Name == "protocol")
				{
                    string protocolKey = ConfigurationHandler.AttributeValue(node, "key", String.Empty);
                    if (protocolKey.Length > 0)
                    {
                        // Entries are stored lower-cased, so the search uses the lower-cased key.
                        int index = m_Protocols.BinarySearch(protocolKey.ToLower());
                        ProtocolSettings settings = null;
                        if (index >= 0)
                        {
                            settings = m_Protocols[index] as ProtocolSettings;
                        }
                        else
                        {
                            // A new entry gets a lower-cased key and the list is re-sorted at
                            // once, because later BinarySearch calls in this same loop need sorted
                            // order.
                            settings = new ProtocolSettings(protocolKey.ToLower());
                            m_Protocols.Add(settings);
                            m_Protocols.Sort();
                        }
                        // The second argument is true only for an entry created in this pass.
                        settings.Load(node, index < 0);

                        if (!settings.Valid)
                        {
                            // Remove keeps the order of the remaining entries, so the list stays
                            // sorted.
                            m_Protocols.Remove(settings);
                        }
                    }
				}
			}

			// Unloads and drops entries still not valid, such as ones that no protocol child
			// reloaded in this pass. The i-- keeps the loop on the element that shifted into the
			// removed slot.
			for (int i = 0; i < m_Protocols.Count; i++)
			{
				ProtocolSettings settings = m_Protocols[i] as ProtocolSettings;
				if (!settings.Valid)
				{
					settings.Unload();
					m_Protocols.RemoveAt(i--);
				}
			}
		}

		/// <summary>
		/// Unloads protocols from the front until the list is empty, then lets the base class
		/// unload the channel itself.
		/// </summary>
		internal override void Unload()
		{
			while (m_Protocols.Count > 0)
			{
				(m_Protocols[0] as ProtocolSettings).Unload();
				m_Protocols.RemoveAt(0);
			}
			base.Unload ();
		}
	}
}
