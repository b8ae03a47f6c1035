/*
 * Describes one permitted request origin read from an XML node: a domain id, a trust key and an
 * optional CIDR address range. ProtocolSettings.AllowSource tests a caller's address against the
 * range and treats a null Range as admitting every source.
 */
using System;
using System.Configuration;
using System.Xml;
using System.Collections;
using Containers = System.Collections.SortedList;

namespace ZalriRex.ApplicationServer.Configuration
{
	public class OriginValidation: BaseSettings
	{
		public string DomainId { get; protected set; }

		public AddressRange Range { get; protected set; }

		public string TrustKey { get; protected set; }

		public OriginValidation(string key) : base(key) { }

		internal override void Prepare(XmlNode xmlNode)
		{
			base.Prepare(xmlNode);

			// Missing attributes become empty strings, and an empty or whitespace-only cidr leaves
			// Range null.
			DomainId = ConfigurationHandler.AttributeValue(xmlNode, "domainid", "");
			TrustKey = ConfigurationHandler.AttributeValue(xmlNode, "trustkey", "");
			string strAddr = ConfigurationHandler.AttributeValue(xmlNode, "cidr", "");
			if (string.IsNullOrWhiteSpace(strAddr))
			{
				Range = null;
			}
			else
			{
				Range = AddressRange.FromString(strAddr);
			}
		}
	}
}
