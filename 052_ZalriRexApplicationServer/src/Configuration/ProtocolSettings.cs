/*
 * Holds one protocol's configuration read from XML. This covers the request and response handler
 * types resolved through the application server's type factories, the domain type (default "any"),
 * an optional path validator, an optional regex for methods that skip the host check, and a sorted
 * list of origins. Prepare reloads all of these, reusing origins by key and unloading those no
 * longer configured. AllowSource checks a caller's endpoint against the origins.
 */
using System;
using System.Xml;
using Containers = System.Collections.SortedList;
using System.Configuration;
using System.Net;
using System.Collections;
using System.Text.RegularExpressions;

namespace ZalriRex.ApplicationServer.Configuration
{
	public class ProtocolSettings : BaseSettings, IDomainTypeProvider
	{
		// Members
		private string m_DomainTypeKey;
		private Type m_RequestHandlerType;
		private Type m_ResponseHandlerType;
		/// <summary>
		/// Re-sorted after each insertion because Prepare finds entries by key with BinarySearch.
		/// </summary>
		private ArrayList m_Origins = new ArrayList();
		private RegexStringValidator m_PathValidator;
		private Regex m_HostCheckSkippedMethodsRegex;

		public ProtocolSettings(string key) : base(key) { }
		
		public Type RequestHandlerType
		{
			get
			{
				return m_RequestHandlerType;
			}
		}
		public Type ResponseHandlerType
		{
			get
			{
				return m_ResponseHandlerType;
			}
		}

		public string DomainType
		{
			get
			{
				return m_DomainTypeKey;
			}
		}

		public Regex HostCheckSkippedMethodsRegex
		{
			get
			{
				return m_HostCheckSkippedMethodsRegex;
			}
		}

		public RegexStringValidator PathValidator
		{
			get
			{
				return m_PathValidator;
			}
		}

        public bool AllowSource(EndPoint source, out OriginValidation originValidation)
		{
			// Allow all
			originValidation = null;
			if(m_Origins.Count < 1)
				return true;

			for (int i = 0; i < m_Origins.Count; i++)
			{
				OriginValidation o = (OriginValidation)m_Origins[i];

				// The source must be an IPEndPoint; an origin without a cidr admits every source.
				if (o.Range == null || o.Range.IsInRange(((IPEndPoint)source).Address))
				{
					originValidation = o;
					return true;
				}
			}
			return false;
		}
		internal override void Prepare(XmlNode xmlNode)
		{
			// The "ApplicationServer" slot must hold an IApplicationServer; otherwise the type
			// lookups below throw NullReferenceException.
			IApplicationServer appServer = AppDomain.CurrentDomain.GetData("ApplicationServer") as IApplicationServer;
			base.Prepare(xmlNode);

			m_DomainTypeKey = ConfigurationHandler.AttributeValue(xmlNode, "domaintype", "any");

			string requestTypeName = ConfigurationHandler.AttributeValue(xmlNode, "requesttype", string.Empty);
			string protocolTypeName = ConfigurationHandler.AttributeValue(xmlNode, "type", string.Empty);

			// "requesttype" and "responsetype" override "type"; if both are absent, "type"
			// supplies both handlers. A missing factory leaves the type null, which is logged
			// below.
			if (requestTypeName.Length > 0)
			{
				m_RequestHandlerType = appServer.GetTypeFactory(requestTypeName)?.GetRealType();
			}
			else
			{
				m_RequestHandlerType = appServer.GetTypeFactory(protocolTypeName)?.GetRealType();
			}

			requestTypeName = ConfigurationHandler.AttributeValue(xmlNode, "responsetype", string.Empty);
			if (requestTypeName.Length > 0)
			{
				m_ResponseHandlerType = appServer.GetTypeFactory(requestTypeName)?.GetRealType();
			}
			else
			{
				m_ResponseHandlerType = appServer.GetTypeFactory(protocolTypeName)?.GetRealType();
			}

			if (m_RequestHandlerType == null)
			{
				Monitoring.Log(string.Format("No request handler for protocol {0}", Key));
			}
			if (m_ResponseHandlerType == null)
			{
				Monitoring.Log(string.Format("No response handler for protocol {0}", Key));
			}

			string pathValidation = ConfigurationHandler.AttributeValue(xmlNode, "pathvalidation", null);
			m_PathValidator = (pathValidation == null) ? null : new RegexStringValidator(pathValidation);

            string hostCheckSkippedMethodsRegex = ConfigurationHandler.AttributeValue(xmlNode, "hostcheckskippedmethods", null);
			if (!string.IsNullOrEmpty(hostCheckSkippedMethodsRegex))
			{
				m_HostCheckSkippedMethodsRegex = new Regex(hostCheckSkippedMethodsRegex);
			}

			// Every existing origin is invalidated first. The sweep at the end unloads any still
			// not Valid after the source nodes are loaded.
			foreach (object o in m_Origins)
			{
				((OriginValidation)o).Invalidate();
			}
			
			foreach (XmlNode node in xmlNode.ChildNodes)
			{
				if (node.Name == "source")
				{
					string originKey = ConfigurationHandler.AttributeValue(node, "key", string.Empty);
					if (originKey.Length > 0)
					{
						int idx = m_Origins.BinarySearch(originKey);
						OriginValidation origin = null;
						if (idx >= 0)
						{
							origin = m_Origins[idx] as OriginValidation;
						}
						else
						{
							origin = new OriginValidation(originKey);
							m_Origins.Add(origin);
							m_Origins.Sort();
						}
						// The second argument is true only when the origin was just created.
						origin.Load(node, idx < 0);

						if (!origin.Valid)
						{
							// An origin that is not Valid after Load is dropped at once, without
							// Unload.
							m_Origins.Remove(origin);
						}
					}
				}
			}
			// Remove invalid
			for (int i = 0; i < m_Origins.Count; i++)
			{
				OriginValidation o = m_Origins[i] as OriginValidation;
				if (!o.Valid)
				{
					o.Unload();
					// i-- keeps the element shifted into slot i from being skipped.
					m_Origins.RemoveAt(i--);
				}
			}
		}
	}
}
