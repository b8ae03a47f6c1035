/*
 * Parses, formats, compares and holds a SIP or SIPS address made of a secure flag, user, password,
 * host, port, URI parameters and headers. The string constructor cuts the text at ':', ';', '?'
 * and '@', records a problem in InvalidReason instead of throwing, and hands the parameter and
 * header text to UriParametersCollection and HttpHeaders. ToString rebuilds the full address,
 * while CanonicalForm drops parameters, headers and default ports. CompareTo orders field by field
 * and ends with the collection comparers. Known parameter names get fixed subclasses so the
 * collection can look them up and rank them.
 */
using System;
using System.Text;
using System.Web;
using System.Collections.Generic;
using ZalriRex.ApplicationServer;

namespace ZalriRex.ApplicationServer
{
	public class SipURI : IComparable<SipURI>
	{
		# region Construction
		
		/// <summary>
		/// Runs once before first use. The as-cast leaves Monitoring null when no data named
		/// "Monitoring" exists or when it has another type, and any exception from the lookup is
		/// swallowed so type initialization cannot fail.
		/// </summary>
		static SipURI()
		{
			try
			{
				Monitoring = AppDomain.CurrentDomain.GetData("Monitoring") as ZalriRex.ApplicationServer.Diagnostics.IMonitoring;
			}
			catch {}
		}

		/// <summary>
		/// Empty means no parse problem was found; IsValid also needs a non-empty host.
		/// </summary>
		private string m_InvalidReason = string.Empty;
		
		/// <summary>
		/// Starts every string at a non-null empty value, so ToString on such a URI still writes
		/// the userinfo separators.
		/// </summary>
		public SipURI()
		{
			m_Secure								= false;
			m_User									= string.Empty;
			m_Password								= string.Empty;
			m_Host									= string.Empty;
			m_Port									= 0;
			m_Parameters							= new UriParametersCollection();
			m_Headers								= new HttpHeaders();
		}

		public SipURI(bool secure, string user, string password, string host, int port) : this()
		{
			m_Secure								= secure;
			m_User									= user;
			m_Password								= password;
			m_Host									= host;
			m_Port									= port;
		}

		/// <summary>
		/// prms is stored by reference, not copied, and its method parameter is removed, so the
		/// caller's collection loses that entry too.
		/// </summary>
		public SipURI(bool secure, string user, string password, string host, int port, UriParametersCollection prms) : this()
		{
			m_Secure								= secure;
			m_User									= user;
			m_Password								= password;
			m_Host									= host;
			m_Port									= port;
			m_Parameters							= prms;
			m_Parameters.Method						= null;
		}

		/// <summary>
		/// This constructor does not chain to the parameterless one. On null or empty input every
		/// string field and both collections stay null and InvalidReason stays empty, so IsValid is
		/// false only because the host is empty. Example:
		/// "sip:alice@host:5060;transport=udp?Subject=x" yields user alice, host host, port 5060,
		/// parameters "transport=udp" and headers "Subject=x".
		/// </summary>
		public SipURI(string rawstring)
		{
			if (string.IsNullOrEmpty(rawstring))
			{				
				return;
			}
			
			int x = rawstring.IndexOf(':');

			if (x >= 0)
            {
				// Scheme matching ignores case, so "SIP:" and "Sips:" are accepted.
				if (rawstring.Substring(0, x).ToLower().Equals("sip"))
				{
					m_Secure						= false;
				}
				else if (rawstring.Substring(0, x).ToLower().Equals("sips"))
				{
					m_Secure						= true;
				}
				else if (rawstring.Substring(0, x).Contains("@"))
				{
					m_Secure						= false;

					// A colon after an '@' with no scheme, as in "alice@host:5060", belongs to the
					// port, and x = -1 makes the later Substring(x + 1) keep the whole string. A
					// scheme-less "alice:pw@host" fails instead, because "alice" is neither a
					// scheme nor contains '@'.
					x								= -1;
				}
				else
				{
					// Returning here leaves user, host, parameters and headers null.
					m_InvalidReason					= string.Format("Found invalid uri scheme: {0}", rawstring.Substring(0, x));
					
					return;
				}
            }
            else
			{
				// With no colon at all the text must still hold '@': "alice@host" passes and
				// "host" is rejected.
				if (!rawstring.Contains("@"))
				{
					m_InvalidReason					= "No @ found in address without uri scheme!";				
				
					return;
				}
			
				m_Secure							= false;
			}

			// Drops the scheme and its colon; with x = -1 nothing is dropped. From here on
			// rawstring holds only the remainder, and the error messages below quote that
			// remainder.
			rawstring								= rawstring.Substring(x + 1);
			
			x										= rawstring.IndexOf(';');
			
			int y									= rawstring.IndexOf('?');
            
			string sHostport;
			string sUriparameters;
			string sHeaders;

			// Parameters are split off only when a ';' comes before any '?' and is not escaped by
			// a preceding backslash. Otherwise everything before '?' is host part, and a ';' after
			// '?' stays inside the headers.
			if ((x >= 0) && ((y < 0) || (y > x)) && ((x == 0)||(rawstring[x - 1] != '\\')))
			{
				sHostport							= rawstring.Substring(0, x);
				
				string str							= rawstring.Substring(x + 1);

				// Headers start at the first '?' after the parameters, so parameter text never
				// contains a '?'.
				x									= str.IndexOf('?');
				
				if (x >= 0)
				{
					sHeaders						= str.Substring(x + 1);
					
					sUriparameters					= str.Substring(0, x);
				}
				else
				{
					sHeaders						= string.Empty;
					
					sUriparameters					= str;
				}
			}
			else
			{
				x									= rawstring.IndexOf('?');
				
				if (x >= 0)
				{
					sHostport 						= rawstring.Substring(0, x);
				
					sUriparameters					= string.Empty;
                    
					sHeaders						= rawstring.Substring(x + 1);
				}
				else
				{
					sHostport 						= rawstring;
				
					sUriparameters					= string.Empty;
                
					sHeaders						= string.Empty;
				}
			}
			
			
			// An empty host part, as in "sip:?a=b", is marked invalid, but parsing goes on so
			// parameters and headers are still built.
			if (sHostport.Length > 0)
            {
				// Userinfo is everything before the first '@'. Within it the first ':' separates
				// user from password, so "a:b:c@h" gives user "a" and password "b:c". Password
				// stays null when there is no colon.
				x = sHostport.IndexOf('@');
            
				if (x >= 0)
				{
					string userinfo					= sHostport.Substring(0, x);

					string hostport					= sHostport.Substring(x + 1);

					x								= userinfo.IndexOf(':');

					if (x >= 0)
					{
						m_User						= userinfo.Substring(0, x);

						m_Password					= userinfo.Substring(x + 1);
					}
					else
					{
						m_User						= userinfo;
					}

					// The first ':' after '@' splits host from port, so "h:5061" gives host "h"
					// and port 5061.
					x								= hostport.IndexOf(':');

					if (x >= 0)
					{
						m_Host						= hostport.Substring(0, x);

						// A non-numeric port such as "host:abc" sets InvalidReason and leaves the
						// port at 0.
						if (!int.TryParse(hostport.Substring(x + 1), out m_Port))
						{
							m_InvalidReason			= string.Format("Invalid port in uri: {0}", rawstring);
						}
					}
					else
					{
						m_Host						= hostport;
					}					
				}
				else
				{
					// Without userinfo, m_User and m_Password stay null, so ToString writes no
					// '@'.
					x								= sHostport.IndexOf(':');

					if (x >= 0)
					{
						m_Host						= sHostport.Substring(0, x);

						if (!int.TryParse(sHostport.Substring(x + 1), out m_Port))
						{
							m_InvalidReason			= string.Format("Invalid port in uri: {0}", rawstring);
						}
					}
					else
					{
						m_Host						= sHostport;
					}
				}
			}
			else
            {
				m_InvalidReason						= string.Format("No host provided in uri: {0}", rawstring);
            }
				
			// Empty strings give empty collections. Both are built even when the port or host
			// checks have set InvalidReason.
			m_Parameters							= new UriParametersCollection(sUriparameters);
			m_Headers								= new HttpHeaders(sHeaders);
		}

		#endregion

		#region Formatting

		/// <summary>
		/// Writes scheme, userinfo, host, port when positive, then ';' plus parameters and '?' plus
		/// headers. Parameters come out in sorted name order, not input order, so
		/// "sip:h;transport=udp;lr" is written back as "sip:h;lr;transport=udp".
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb						= new StringBuilder(32);
			
			if (m_Secure)
			{
				sb.Append("sips:");
			}
			else
			{
				sb.Append("sip:");
			}

			if (m_User != null)
			{
				sb.Append(m_User);

				// The password is written only inside userinfo, so a null user drops it as well.
				if (m_Password != null)
				{
					sb.Append(":");

					sb.Append(m_Password);
				}

				sb.Append("@");
			}

			if (m_Host != null)
			{
				sb.Append(m_Host);
			}
			else
			{
				Monitoring.Log("No host specified in URI!", Diagnostics.MonitoringLevel.Error);
			}
			
			// Port 0, the default and the result of a failed parse, is never written.
			if (m_Port > 0)
            {
				sb.Append(":");

				sb.Append(m_Port.ToString());
            }

			if (m_Parameters != null)
			{
				string str							= m_Parameters.ToString();

				if (str.Length > 0)
				{
					sb.Append(";");

					sb.Append(str);
				}
			}

			// Headers are written only when at least one is present, so no bare '?' appears.
			if ((m_Headers != null) && (m_Headers.Count > 0))
			{
				sb.Append("?");

				sb.Append(m_Headers.ToUriString());
			}
			
			return sb.ToString();
		}

		# endregion

		#region Properties

		public bool Secure
		{
			get
			{
				return m_Secure;
			}
			set
			{
				m_Secure							= value;
			}
		}
		
		public string User
		{
			get
			{
				return m_User;
			}
			set
			{
				m_User								= value;
			}
		}
		
		public string Password
		{
			get
			{
				return m_Password;
			}
			set
			{
				m_Password							= value;
			}
		}
		
		public string Host
		{
			get
			{
				return m_Host;
			}
			set
			{
				m_Host								= value;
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
				m_Port								= value;
			}
		}
		
		/// <summary>
		/// Getter only: the instance is assigned only in constructors, and callers change it in
		/// place.
		/// </summary>
		public UriParametersCollection Parameters
		{
			get
			{
				return m_Parameters;
			}
		}
		
		public HttpHeaders Headers
		{
			get
			{
				return m_Headers;
			}
		}

		/// <summary>
		/// A URI parsed with a bad port still has a host but is invalid through InvalidReason. One
		/// with no host is invalid even when InvalidReason is empty.
		/// </summary>
		public bool IsValid
		{
			get
			{
				return !string.IsNullOrEmpty(m_Host) && string.IsNullOrEmpty(m_InvalidReason);
			}
		}

		public string InvalidReason
		{
			get
			{
				return m_InvalidReason;
			}
		}

		/// <summary>
		/// Holds scheme, userinfo, host and port only, and leaves out the default port of the
		/// scheme (5060 for sip, 5061 for sips). Example: "sips:bob@h:5061;lr" gives "sips:bob@h",
		/// while "sip:bob@h:5061" keeps ":5061".
		/// </summary>
		public string CanonicalForm
		{
			get
			{
				StringBuilder sb					= new StringBuilder(32);
				
				if (m_Secure)
				{
					sb.Append("sips:");
				}
				else
				{
					sb.Append("sip:");
				}

				if (m_User != null)
				{
					sb.Append(m_User);

					if (m_Password != null)
					{
						sb.Append(":");

						sb.Append(m_Password);
					}

					sb.Append("@");
				}

				if (m_Host != null)
				{
					sb.Append(m_Host);
				}
				else
				{
					Monitoring.Log("No host specified in URI!", Diagnostics.MonitoringLevel.Error);
				}
				
				if (m_Port > 0)
				{
					if (m_Secure)
					{
						if (m_Port != 5061)
						{
							sb.Append(":");

							sb.Append(m_Port.ToString());
						}
					}
					else
					{
						if (m_Port != 5060)
						{
							sb.Append(":");

							sb.Append(m_Port.ToString());
						}
					}
				}
			
				return sb.ToString();
			}
		}

		public long Value
		{
			get
			{
				System.Net.IPAddress addr			= null;

				if ((m_Host != null)&&(!System.Net.IPAddress.TryParse(m_Host, out addr)))
				{
					try
					{
						addr						= System.Net.Dns.GetHostAddresses(m_Host)[0];
					}
					catch {}
				}

				if ((addr != null) && (addr != System.Net.IPAddress.None))
				{
					byte[] bytes					= addr.GetAddressBytes();

					long val						= 0;
					
					for(int i = 0; i < bytes.Length; i++)
					{
						val							<<= 8;

						val							+= bytes[i];
					}

					return val;
				}

				return 0;
			}
		}
		#endregion

		#region IComparable Members

		/// <summary>
		/// Compares scheme (sip before sips), user, password, host ignoring case, port, then
		/// parameters and headers, and returns at the first difference. A null user or password
		/// sorts before a non-null one, from either side. other and both hosts must be non-null,
		/// since they are dereferenced. Example: "sip:a@h" against "sip:a@H:5060" ties on host and
		/// returns a negative value from port 0 against 5060.
		/// </summary>
		public int CompareTo(SipURI other)
		{
			int comparison							= m_Secure.CompareTo(other.m_Secure);

			if (comparison != 0)
			{
				return comparison;
			}
			
			if (m_User != null)
			{
				comparison							= m_User.CompareTo(other.m_User);
			}
			else if (other.m_User == null)
			{
				comparison							= 0;
			}
			else
			{
				comparison							= -1;
			}

			if (comparison != 0)
			{
				return comparison;
			}
			
			if (m_Password != null)
			{
				comparison							= m_Password.CompareTo(other.m_Password);
			}
			else if (other.m_Password == null)
			{
				comparison							= 0;
			}
			else
			{
				comparison							= -1;
			}

			if (comparison != 0)
			{
				return comparison;
			}
			
			comparison								= m_Host.ToLower().CompareTo(other.m_Host.ToLower());

			if (comparison != 0)
			{
				return comparison;
			}
			
			comparison								= m_Port.CompareTo(other.m_Port);

			if (comparison != 0)
			{
				return comparison;
			}
			
			comparison								= m_Parameters.CompareTo(other.m_Parameters);

			if (comparison != 0)
			{
				return comparison;
			}

			comparison								= m_Headers.CompareTo(other.m_Headers);

			if (comparison != 0)
			{
				return comparison;
			}
			
			return 0;
		}

		#endregion

		#region UriParameters

		/// <summary>
		/// Base for one bare-name or name=value parameter. The protected constructor means
		/// instances come from CreateParameter or the fixed-name subclasses. A null value marks a
		/// flag written as the bare name.
		/// </summary>
		public class UriParameter : IComparable<UriParameter>
		{
			private string m_Name;
			
			private string m_Value;

			protected UriParameter(string name, string val)
			{
				m_Name		= name;
				
				m_Value		= val;
			}
			
			public string Name
			{
				get
				{
					return m_Name;
				}
			}
			
			public string Value
			{
				get
				{
					return m_Value;
				}
				set
				{
					m_Value	= value;
				}
			}

			public override string ToString()
			{
				if (m_Value == null)
				{
					return m_Name;
				}
				
				return m_Name + "=" + m_Value;
			}

			/// <summary>
			/// Splits at the first '=' only, so "a=b=c" yields name "a" and value "b=c"; without
			/// '=' the value is null. Known names match ignoring case and take the subclass's
			/// lower-case name, so "TTL=5" becomes a TtlUriParameter written "ttl=5". Unknown names
			/// keep their spelling. lr drops any value it is given.
			/// </summary>
			public static UriParameter CreateParameter(string rawstring)
			{
				string name								= string.Empty;
				string val								= string.Empty;

				int x = rawstring.IndexOf('=');

				if (x >= 0)
				{
					name								= rawstring.Substring(0, x);
					val									= rawstring.Substring(x + 1);
				}
				else
				{
					name								= rawstring;
					val									= null;
				}
				
				
				if (name.Equals(TtlUriParameter.ParamName, StringComparison.OrdinalIgnoreCase))
				{
					return new TtlUriParameter(val);
				}
				else if (name.Equals(UserUriParameter.ParamName, StringComparison.OrdinalIgnoreCase))
				{
					return new UserUriParameter(val);
				}
				else if (name.Equals(MethodUriParameter.ParamName, StringComparison.OrdinalIgnoreCase))
				{
					return new MethodUriParameter(val);
				}
				else if (name.Equals(MaddrUriParameter.ParamName, StringComparison.OrdinalIgnoreCase))
				{
					return new MaddrUriParameter(val);
				}
				else if (name.Equals(TransportUriParameter.ParamName, StringComparison.OrdinalIgnoreCase))
				{
					return new TransportUriParameter(val);
				}
				else if (name.Equals(LrUriParameter.ParamName, StringComparison.OrdinalIgnoreCase))
				{
					return new LrUriParameter();
				}

				return new UriParameter(name, val);
			}

			# region IComparable Members

			/// <summary>
			/// Compares whole "name=value" texts after lower-casing and URL-decoding both sides, so
			/// "user=Phone" equals "user=phone". The final string.CompareTo is culture-sensitive.
			/// </summary>
			public int CompareTo(UriParameter other)
			{
				string lhs								= ToString().ToLower();
				
				string rhs								= other.ToString().ToLower();

				lhs										= HttpUtility.UrlDecode(lhs);

				rhs										= HttpUtility.UrlDecode(rhs);

				return lhs.CompareTo(rhs);
			}

			#endregion
		}

		public class TtlUriParameter : UriParameter
		{						
			/// <summary>
			/// Serves both as the collection key and as the name CreateParameter matches. The other
			/// fixed-name subclasses below follow the same pattern.
			/// </summary>
			private static string						m_ParamName = "ttl";
			
			public static string ParamName
			{
				get { return m_ParamName; }
			}

			public TtlUriParameter(string val) : base(m_ParamName, val)
			{
			}
		}

		public class UserUriParameter : UriParameter
		{						
			private static string						m_ParamName = "user";
			
			public static string ParamName
			{
				get { return m_ParamName; }
			}

			public UserUriParameter(string val) : base(m_ParamName, val)
			{
			}
		}

		public class MethodUriParameter : UriParameter
		{						
			private static string						m_ParamName = "method";
			
			public static string ParamName
			{
				get { return m_ParamName; }
			}
			
			public MethodUriParameter(string val) : base(m_ParamName, val)
			{
			}
		}

		public class MaddrUriParameter : UriParameter
		{						
			private static string						m_ParamName = "maddr";
			
			public static string ParamName
			{
				get { return m_ParamName; }
			}

			public MaddrUriParameter(string val) : base(m_ParamName, val)
			{
			}
		}

		public class TransportUriParameter : UriParameter
		{						
			private static string						m_ParamName = "transport";
			
			public static string ParamName
			{
				get { return m_ParamName; }
			}
			
			public TransportUriParameter(string val) : base(m_ParamName, val)
			{
			}
		}

		public class LrUriParameter : UriParameter
		{						
			private static string						m_ParamName = "lr";
			
			public static string ParamName
			{
				get { return m_ParamName; }
			}
			
			/// <summary>
			/// Passes a null value, so lr is always written as a bare flag.
			/// </summary>
			public LrUriParameter() : base(m_ParamName, null)
			{
			}
		}

		/// <summary>
		/// Holds parameters keyed by name in a SortedList, so iteration and ToString follow sorted
		/// name order. The typed properties find known parameters by their lower-case names.
		/// </summary>
		public class UriParametersCollection : IComparable<UriParametersCollection>
		{
			/// <summary>
			/// The key is the parameter's Name. The string constructor's Add calls and ToString
			/// lock on this list; the typed properties read and write it without locking.
			/// </summary>
			private SortedList<string, UriParameter>	m_Params = new SortedList<string,UriParameter>();

			public UriParametersCollection()
			{
			}

			/// <summary>
			/// Splits on ';' outside double quotes, keeps the quotes in the text, and skips empty
			/// or whitespace-only segments. Example: a;b="x;y";;c gives a, b="x;y" and c. rawstring
			/// must be non-null, since its Length is read.
			/// </summary>
			public UriParametersCollection(string rawstring)
			{
				bool bInQuotes							= false;

				StringBuilder sb						= new StringBuilder(32);

				for(int i = 0; i < rawstring.Length; i++)
				{
					if (rawstring[i] == '"')
					{
						bInQuotes						= !bInQuotes;

						sb.Append(rawstring[i]);
					}
					else if (rawstring[i] == ';')
					{
						if (!bInQuotes)
						{
							string sVal					= sb.ToString();
						
							if ((!string.IsNullOrEmpty(sVal))&&(sVal.Trim().Length > 0))
							{
								Add(UriParameter.CreateParameter(sVal));
							}

							sb							= new StringBuilder(32);
						}
						else
						{
							sb.Append(rawstring[i]);
						}						
					}
					else
					{
						sb.Append(rawstring[i]);
					}
				}
				
				// With an unmatched quote, the text after the last unquoted ';' is discarded, so
				// a;b="x keeps only a.
				if (!bInQuotes)
				{
					string sVal							= sb.ToString();

					if ((!string.IsNullOrEmpty(sVal))&&(sVal.Trim().Length > 0))
					{
						Add(UriParameter.CreateParameter(sVal));
					}

					sb									= new StringBuilder(32);
				}
			}

			public void Add(UriParameter parameter)
			{
				lock (m_Params)
				{
					if ((parameter.Value != null)&&(m_Params.ContainsKey(parameter.Value)))
					{
						Monitoring.Log(string.Format("While constructing UriParameterCollection: UriParameter ({0}) already exists in collection {1}!", parameter.ToString(), ToString()), Diagnostics.MonitoringLevel.Major);

						return;
					}
					
					// Assigning through the indexer replaces any entry already stored under this
					// name, where SortedList.Add would throw.
					m_Params[parameter.Name]			= parameter;
				}
			}

			public string Method
			{
				get
				{
					UriParameter val					= null;
					
					m_Params.TryGetValue(MethodUriParameter.ParamName, out val);

					if (val != null)
					{
						return val.Value;
					}

					return null;
				}
				// Null removes the method parameter. Any other value updates the existing entry in
				// place or adds a new MethodUriParameter.
				set
				{
					if (value == null)
					{
						if (m_Params.ContainsKey(MethodUriParameter.ParamName))
						{
							m_Params.Remove(MethodUriParameter.ParamName);
						}
					}
					else
					{
						if (m_Params.ContainsKey(MethodUriParameter.ParamName))
						{
							m_Params[MethodUriParameter.ParamName].Value = value;
						}
						else
						{
							m_Params.Add(MethodUriParameter.ParamName, new MethodUriParameter(value));
						}
					}
				}
			}
		
			public string User
			{
				get
				{
					if (m_Params.ContainsKey(UserUriParameter.ParamName))
					{
						return m_Params[UserUriParameter.ParamName].Value;
					}

					return null;
				}
				set
				{
					// Unlike Method, this setter only updates an existing user parameter; with
					// none present the SortedList indexer throws KeyNotFoundException. The Ttl,
					// Maddr and Transport setters behave the same way.
					m_Params[UserUriParameter.ParamName].Value = value;
				}
			}

			public string Ttl
			{
				get
				{
					UriParameter val					= null;
					
					m_Params.TryGetValue(TtlUriParameter.ParamName, out val);

					if (val != null)
					{
						return val.Value;
					}

					return null;
				}
				set
				{
					m_Params[TtlUriParameter.ParamName].Value = value;
				}
			}
		
			public string Maddr
			{
				get
				{
					if (m_Params.ContainsKey(MaddrUriParameter.ParamName))
					{
						return m_Params[MaddrUriParameter.ParamName].Value;
					}

					return null;
				}
				set
				{
					m_Params[MaddrUriParameter.ParamName].Value = value;
				}
			}
		
			public string Transport
			{
				get
				{
					UriParameter val					= null;
					
					m_Params.TryGetValue(TransportUriParameter.ParamName, out val);

					if (val != null)
					{
						return val.Value;
					}

					return null;
				}
				set
				{
					m_Params[TransportUriParameter.ParamName].Value = value;
				}
			}
		
			/// <summary>
			/// True whenever an lr entry exists, whatever its value. Setting false removes the
			/// entry, which does nothing when it is absent.
			/// </summary>
			public bool Lr
			{
				get
				{
					UriParameter val					= null;
					
					m_Params.TryGetValue(LrUriParameter.ParamName, out val);

					if (val != null)
					{
						return true;
					}

					return false;
				}
				set
				{
					if (value)
					{
						if (m_Params.ContainsKey(LrUriParameter.ParamName))
						{
							m_Params[LrUriParameter.ParamName] = new LrUriParameter();
						}
						else
						{
							m_Params.Add(LrUriParameter.ParamName, new LrUriParameter());
						}
					}
					else
					{
						m_Params.Remove(LrUriParameter.ParamName);
					}
				}
			}

			/// <summary>
			/// Joins each parameter's text with ';' in key order. An empty collection gives an
			/// empty string, which SipURI.ToString uses to leave out the ';'.
			/// </summary>
			public override string ToString()
			{
				lock (m_Params)
				{
					UriParameter[] uriprms				= new UriParameter[m_Params.Count];

					string[] strs						= new string[uriprms.Length];
					
					m_Params.Values.CopyTo(uriprms, 0);
					for(int i = 0; i < uriprms.Length; i++)
					{
						strs[i]							= uriprms[i].ToString();
					}

					return string.Join(";", strs);
				}
			}

			#region IComparable Members

			/// <summary>
			/// Parameters are walked in sorted-key order. A parameter present on only one side is
			/// ignored, unless it is method, ttl, user or maddr, in which case the result is -1
			/// when this side holds it and 1 when the other side does.
			/// </summary>
			public int CompareTo(UriParametersCollection other)
			{
				// Texts equal ignoring case count as equal before the per-parameter walk starts.
				if (other.ToString().Equals(ToString(), StringComparison.OrdinalIgnoreCase))
				{
					return 0;
				}
				
				int lhs									= 0;

				int rhs									= 0;
				
				// A merge walk over both sorted key lists, matching keys ignoring case. Example:
				// "lr;transport=udp" against "transport=tcp": lr sorts first and is not one of the
				// four ranked types, so it is skipped. The transport entries then compare
				// "transport=udp" with "transport=tcp" and return a positive value.
				while ((lhs < m_Params.Count)&&(rhs < other.m_Params.Count))
				{
					int comparison						= m_Params.Keys[lhs].ToLower().CompareTo(other.m_Params.Keys[rhs].ToLower());

					if (comparison == 0)
					{
						comparison						= m_Params.Values[lhs].CompareTo(other.m_Params.Values[rhs]);

						if (comparison != 0)
						{
							return comparison;
						}

						lhs++;

						rhs++;
					}
					else if (comparison < 0)
					{
						if ((m_Params.Values[lhs] is MethodUriParameter)
							|| (m_Params.Values[lhs] is TtlUriParameter)
							|| (m_Params.Values[lhs] is UserUriParameter)
							|| (m_Params.Values[lhs] is MaddrUriParameter))
						{
							return -1;
						}

						lhs++;
					}
					else if (comparison > 0)
					{
						if ((other.m_Params.Values[rhs] is MethodUriParameter)
							|| (other.m_Params.Values[rhs] is TtlUriParameter)
							|| (other.m_Params.Values[rhs] is UserUriParameter)
							|| (other.m_Params.Values[rhs] is MaddrUriParameter))
						{
							return 1;
						}

						rhs++;
					}
				}
				
				// Entries left on one side after the other side runs out follow the same rule as
				// unmatched keys inside the loop.
				while (lhs < m_Params.Count)
				{
					if ((m_Params.Values[lhs] is MethodUriParameter)
						|| (m_Params.Values[lhs] is TtlUriParameter)
						|| (m_Params.Values[lhs] is UserUriParameter)
						|| (m_Params.Values[lhs] is MaddrUriParameter))
					{
						return -1;
					}

					lhs++;
				}

				while (rhs < other.m_Params.Count)
				{
					if ((other.m_Params.Values[rhs] is MethodUriParameter)
						|| (other.m_Params.Values[rhs] is TtlUriParameter)
						|| (other.m_Params.Values[rhs] is UserUriParameter)
						|| (other.m_Params.Values[rhs] is MaddrUriParameter))
					{
						return 1;
					}

					rhs++;
				}

				return 0;
			}

			#endregion
		}

		#endregion

		/// <summary>
		/// Shared by every SipURI and every collection. The type initializer sets it, and being
		/// internal it can also be assigned elsewhere in the assembly.
		/// </summary>
		internal static Diagnostics.IMonitoring		Monitoring;
        
		private bool								m_Secure;
		
		private string								m_User;
		
		private string								m_Password;
		
		private string								m_Host;
		
		private int									m_Port;
		
		private UriParametersCollection				m_Parameters;
		
		private HttpHeaders							m_Headers;
	}
}
