/*
 * Holds the credentials for one account of a SIP server, with the key in user@realm form and the
 * password taken from the element's password attribute.
 */
using System;
using System.Xml;

namespace ZalriRex.ApplicationServer.Configuration
{
	public class SipAuthenticationSettings : BaseSettings
	{
		private string m_Password;
        private SipServerSettings m_ServerSettings;

		public SipAuthenticationSettings(SipServerSettings serverSettings, string key)
            : base(key)
		{
            m_ServerSettings = serverSettings;
		}

        public SipServerSettings ServerSettings
        {
            get
            {
                return m_ServerSettings;
            }
        }

		/// <summary>
		/// Second '@'-separated part: "user@realm" gives "realm", and a key without '@' gives an
		/// empty string. A key with two '@' characters gives only the middle part.
		/// </summary>
		public string Realm
		{
			get
			{
				try
				{
					return Key.Split('@')[1];
				}
				catch
				{
					return String.Empty;
				}
			}
		}

		/// <summary>
		/// Part before the first '@', or the whole key when it has none.
		/// </summary>
		public string User
		{
			get
			{
				try
				{
					return Key.Split('@')[0];
				}
				catch
				{
					return String.Empty;
				}
			}
		}

		public string Password
		{
			get
			{
				return m_Password;
			}
		}

        internal override void Prepare(XmlNode xmlNode)
        {
            base.Prepare(xmlNode);
            try
            {
                // A missing attribute yields an empty password rather than null.
                m_Password = ConfigurationHandler.AttributeValue(xmlNode, "password", "");
            }
            catch { }
        }

        internal override void Unload()
        {
            base.Unload();
        }
    }
}
