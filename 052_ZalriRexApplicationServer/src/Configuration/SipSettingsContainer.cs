/*
 * Keeps a sorted list of SIP server settings in step with an XML file and reports changes through
 * the SettingsAdded, SettingsChanged and SettingsRemoved events. Reload reads the file-wide
 * compactHeaders flag into a static value, marks every known server invalid, loads each keyed
 * sip/domain node into an existing or new entry, and then drops whatever is still invalid. Every
 * new SipServerSettings gets the channel settings passed to the constructor. Dispose unloads and
 * removes the remaining servers, raising SettingsRemoved for each.
 */
using System;
using System.Collections;
using ZalriRex.ApplicationServer.Configuration;
using System.Xml;
using ZalriRex.ApplicationServer;

namespace ZalriRex.ApplicationServer.Configuration
{
	public class SipSettingsContainer : BaseSettingsContainer
	{
        private ChannelSettingsContainer m_Channels = null;

        /// <summary>
        /// Static, so the value read by the latest Reload of any instance applies to all of them.
        /// </summary>
        private static bool m_CompatcHeaders = false;
        public static bool CompactHeaders
        {
            get
            {
                return m_CompatcHeaders;
            }
            set
            {
                m_CompatcHeaders = value;
            }
        }

		public SipSettingsContainer(string fileName, ChannelSettingsContainer channels) : base(fileName)
		{
            m_Channels = channels;
		}

		public override void Reload()
		{
			base.Reload ();

			XmlDocument xmlDoc = LoadXmlDocument (FileName);
            
            // line settings
            XmlNodeList list;
            
            // handle sip wide settings
            
            try 
            {
                // A missing sip root leaves CompactHeaders unchanged, and the empty catch keeps a
                // failed read from stopping the domain pass.
                XmlNode sipNode = xmlDoc.SelectSingleNode ("sip");
                if (sipNode != null)
                {
                    CompactHeaders = ConfigurationHandler.AttributeValue (sipNode, "compactHeaders", false);
                }
            }
            catch
            {
            }
             

            list = xmlDoc.SelectNodes ("sip/domain");
            // Marking all servers invalid first means any entry that Load below does not make
            // valid again is removed by the final sweep.
            foreach (SipServerSettings ss in m_Servers)
            {
                ss.Invalidate ();
            }

            foreach (XmlNode xmlNode in list)
            {
                // identify the type 
                string key = ConfigurationHandler.AttributeValue (xmlNode, "key", string.Empty);
                // Nodes with an empty or missing key are skipped.
                if (key.Length > 0)
                {
                    // see if it exists in the list already
                    int subscript = m_Servers.BinarySearch (key);
                    SipServerSettings rs = null;

                    // BinarySearch needs m_Servers sorted; a negative result means the key is not
                    // yet known.
                    if (subscript >= 0)
                    {
                        rs = m_Servers[subscript] as SipServerSettings;
                    }
                    else
                    {
                        rs = new SipServerSettings (key, m_Channels);                        
                        m_Servers.Add (rs);

                        // Re-sorting after each add keeps later searches correct, so a duplicate
                        // key further down the same file finds this entry and is reported as
                        // changed.
                        m_Servers.Sort ();
                    }

                    rs.Load (xmlNode, subscript < 0);
                    // A server that fails to load is dropped at once; SettingsRemoved fires only
                    // if it existed before this Reload.
                    if (! rs.Valid)
                    {
                        m_Servers.Remove (rs);
                        if (subscript >= 0 && SettingsRemoved != null)
                        {
                            // Listener exceptions are swallowed so one handler cannot stop the
                            // reload.
                            try
                            {
                                SettingsRemoved (rs);
                            }
                            catch
                            {
                            } 
                        }
                    }
                    else if (subscript < 0)
                    {
                        if (SettingsAdded != null)
                        {
                            try
                            {
                                SettingsAdded (rs);
                            }
                            catch
                            {
                            } 
                        }                                                
                    }
                    else
                    {
                        if (SettingsChanged != null)
                        {
                            try
                            {
                                SettingsChanged (rs);
                            }
                            catch
                            {
                            } 
                        }
                    }
                }
            }

            // remove all invalids
            for (int i = 0; i < m_Servers.Count; ++i)
            {
                // With servers a, b, c and b invalid, removing index 1 and decrementing i makes
                // the next pass check c at index 1.
                SipServerSettings rs = m_Servers[i] as SipServerSettings;
                if (! rs.Valid)
                {
                    rs.Unload ();                   
                    m_Servers.RemoveAt (i--);

                    if (SettingsRemoved != null)
                    {
                        try
                        {
                            SettingsRemoved (rs);
                        }
                        catch
                        {
                        } 
                    }
                }
            }
		}

        ArrayList m_Servers = new ArrayList();
        public SipServerSettings[] Servers
        {
            get
            {
                // Returns a new array, so callers can enumerate it while Reload changes the list.
                return (SipServerSettings[]) m_Servers.ToArray (typeof (SipServerSettings));
            }
        }


		public override void Dispose()
		{
            // Always takes index 0, unloading each server before removing it and raising
            // SettingsRemoved.
            while (m_Servers.Count > 0)
            {
                SipServerSettings ss = m_Servers[0] as SipServerSettings;
                ss.Unload ();
                
                m_Servers.RemoveAt (0);

                if (SettingsRemoved != null)
                {
                    try
                    {
                        SettingsRemoved (ss);
                    }
                    catch
                    {
                    } 
                }
            }

			base.Dispose ();
		}
	}
}
