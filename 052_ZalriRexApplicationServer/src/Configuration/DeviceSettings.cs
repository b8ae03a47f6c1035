/*
 * Holds one device profile from a device element: a set of capability flags, a popup type and two
 * optional strings. The key doubles as a regular expression, built once in the constructor, which
 * the devices container tests lookup keys against to pick profiles. Prepare rebuilds the flag set
 * from scratch on every call, so a flag dropped from the file disappears on reload.
 */
using System;
using System.Xml;
using ZalriRex.Tools;

namespace ZalriRex.ApplicationServer.Configuration
{
	public class DeviceSettings : BaseSettings
	{
        private DeviceCapabilities m_Capabilities;
        private PopupCapabilities m_PopupCapabilities;

        private string m_SendonlyAddress;

        private string m_AutoAnswerString;

        private System.Text.RegularExpressions.Regex m_RegEx;

		public DeviceSettings(string key)
            : base(key)
		{
            // The key is compiled as a regex pattern, so an invalid pattern makes the constructor
            // throw ArgumentException.
            m_RegEx = new System.Text.RegularExpressions.Regex(key);
		}

        public System.Text.RegularExpressions.Regex KeyRegEx
        {
            get
            {
                return m_RegEx;
            }
        }

        public DeviceCapabilities DeviceCapabilities
        {
            get
            {
                return m_Capabilities;
            }
        }

        public PopupCapabilities PopupCapabilities
        {
            get
            {
                return m_PopupCapabilities;
            }
        }

        public string SendonlyAddress
        {
            get
            {
                return m_SendonlyAddress;
            }
        }

        public string AutoAnswerString
        {
            get
            {
                return m_AutoAnswerString;
            }
        }

        internal override void Prepare(XmlNode xmlNode)
        {
            base.Prepare(xmlNode);

            // Starting from None on each call stops flags from a previous load surviving.
            m_Capabilities = DeviceCapabilities.None;

            if (ConfigurationHandler.AttributeValue(xmlNode, "holdernosendonly", false))
            {
                m_Capabilities |= DeviceCapabilities.HolderNoSendOnly;
            }
            if (ConfigurationHandler.AttributeValue(xmlNode, "nocustomheaderallowed", false))
            {
                m_Capabilities |= DeviceCapabilities.NoCustomHeaderAllowed;
            }
            m_SendonlyAddress = ConfigurationHandler.AttributeValue(xmlNode, "sendonlyaddress", null);
            m_AutoAnswerString = ConfigurationHandler.AttributeValue(xmlNode, "autoanswerstring", null);
            if (ConfigurationHandler.AttributeValue(xmlNode, "needsendrcvreinvite", false))
            {
                m_Capabilities |= DeviceCapabilities.NeedSendRcvReInvite;
            }
            // These two default to true, so both transfer flags are set unless the attribute is
            // false or 0.
            if (ConfigurationHandler.AttributeValue(xmlNode, "allowrefertransfer", true))
            {
                m_Capabilities |= DeviceCapabilities.AllowReferTransfer;
            }
            if (ConfigurationHandler.AttributeValue(xmlNode, "allowreinvitetransfer", true))
            {
                m_Capabilities |= DeviceCapabilities.AllowReinviteTransfer;
            }
            if (ConfigurationHandler.AttributeValue(xmlNode, "httpinformationexchange", false))
            {
                m_Capabilities |= DeviceCapabilities.HttpInformationExchange;
            }
            if (ConfigurationHandler.AttributeValue(xmlNode, "allinformationsignaling", false))
            {
                m_Capabilities |= DeviceCapabilities.AllInformationSignaling;
            }
            if (ConfigurationHandler.AttributeValue(xmlNode, "minimalinformationsignaling", false))
            {
                m_Capabilities |= DeviceCapabilities.MinimalInformationSignaling;
            }
            if (ConfigurationHandler.AttributeValue(xmlNode, "cpsendonly", false))
            {
                m_Capabilities |= DeviceCapabilities.CpSendOnly;
            }
            if (ConfigurationHandler.AttributeValue(xmlNode, "cpall", false))
            {
                m_Capabilities |= DeviceCapabilities.CpAll;
            }
            // Exact, case-sensitive match: only "refer" sets the flag, and "Refer" or any other
            // value leaves it clear.
            if (ConfigurationHandler.AttributeValue(xmlNode, "preferedtransfermethod", "invite").Equals("refer"))
            {
                m_Capabilities |= DeviceCapabilities.ReferTransferPrefered;
            }

            try
            {
                // Parsed ignoring case, with "none" as the default. An unrecognised name throws
                // and is swallowed, which keeps the value from the previous load, or the enum
                // default on the first load.
                string popupType = ConfigurationHandler.AttributeValue(xmlNode, "popuptype", "none");
                m_PopupCapabilities = (PopupCapabilities)Enum.Parse(typeof(PopupCapabilities), popupType, true);
            }
            catch
            {
            }
        }
	}
}
