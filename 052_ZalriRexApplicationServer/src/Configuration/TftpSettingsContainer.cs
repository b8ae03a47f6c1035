/*
 * Holds TFTP domain settings read from the tftp/domain nodes of an XML file and reports additions,
 * changes and removals through the container's events. Each TftpDomainSettings picks up a
 * processor type, an optional client-match regular expression and a local root folder when
 * prepared. Reload invalidates every domain, matches each node's id to an existing domain
 * case-insensitively or creates one, loads it, and sweeps out domains left invalid. Dispose
 * unloads and drops all domains without raising SettingsRemoved.
 */
using System;
using System.Net.Sockets;
using System.Xml;
using System.Collections.Generic;
using System.Configuration;

namespace ZalriRex.ApplicationServer.Configuration
{
	public class TftpDomainSettings : BaseDomainSettings
	{
        TftpSettingsContainer m_SettingsContainer = null;
        public TftpDomainSettings (string key, TftpSettingsContainer settingsContainer) : base(key)    
        {
            m_SettingsContainer = settingsContainer;
        }

        Type m_ProcessorType = null;
        /// <summary>
        /// Each call replaces the client match and local root, while the processor type changes
        /// only when its lookup succeeds.
        /// </summary>
        internal override void Prepare(XmlNode xmlNode)
        {
            base.Prepare(xmlNode);

            string tftpType = ConfigurationHandler.AttributeValue(xmlNode, "type", string.Empty);
            string clientMatch = ConfigurationHandler.AttributeValue(xmlNode, "clientmatch", null);
            // A missing localroot attribute gives the relative path .\tftp.
            m_LocalRoot = ConfigurationHandler.AttributeValue(xmlNode, "localroot", @".\tftp");

            // No clientmatch attribute yields a null ClientMatch.
            m_ClientMatch = clientMatch == null ?
                null : new RegexStringValidator (clientMatch);
            try
            {
                // The application server stored in AppDomain data is asked for the type factory
                // named by the type attribute; if it is absent, the name is unknown or the call
                // fails, the exception is swallowed and ProcessorType keeps its earlier value,
                // null on first load.
                IApplicationServer appsrv = AppDomain.CurrentDomain.GetData ("ApplicationServer") as IApplicationServer;
                m_ProcessorType = appsrv.GetTypeFactory (tftpType).GetRealType ();
            }
            catch
            {}            
        }

        public Type ProcessorType { get { return m_ProcessorType; } }
        RegexStringValidator m_ClientMatch = null;
        public RegexStringValidator ClientMatch { get { return m_ClientMatch; } }
        string m_LocalRoot = null;
        public string LocalRoot { get { return m_LocalRoot; } }
    }

    public class TftpSettingsContainer : BaseSettingsContainer
    {
        public TftpSettingsContainer (string fileName) : base (fileName)
		{

        }

		public override void Reload()
		{
			base.Reload ();

			XmlDocument xmlDoc = LoadXmlDocument (FileName);            
            XmlNodeList list;
            
            list = xmlDoc.SelectNodes ("tftp/domain");
            // Every domain is marked invalid first, so any not made valid again by Load below is
            // removed by the final sweep.
            foreach (TftpDomainSettings ds in m_Domains)
            {
                ds.Invalidate ();
            }

            foreach (XmlNode xmlNode in list)
            {
                // identify the type 
                string id = ConfigurationHandler.AttributeValue (xmlNode, "id", string.Empty);
                // Nodes without an id are skipped.
                if (id.Length > 0)
                {
                    // see if it exists in the list already
                    int subscript = -1;
                    TftpDomainSettings rs = null;

                    // The list is unsorted, so the id is found by a linear search from the end;
                    // ids such as Main and MAIN map to the same domain, and subscript ends at -1
                    // when nothing matches.
                    subscript = m_Domains.Count - 1;
                    for (; subscript >= 0; subscript--)
                    {
                        if (m_Domains[subscript].Key.Equals (id, StringComparison.OrdinalIgnoreCase))
                        {
                            break;
                        }
                    }

                    if (subscript >= 0)
                    {
                        rs = m_Domains[subscript];
                    } 
                    else
                    {
                        rs = new TftpDomainSettings (id, this);                        
                        m_Domains.Add (rs);
                    }
                    
                    // The flag passed to Load is true only for a domain created just now.
                    rs.Load (xmlNode, subscript < 0);
                    // A domain that fails to load is removed at once, with SettingsRemoved raised
                    // only if it existed before this Reload.
                    if (! rs.Valid)
                    {
                        m_Domains.Remove (rs);
                        if (subscript >= 0 && SettingsRemoved != null)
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
                    else if (subscript < 0)
                    {
                        // New valid domains raise SettingsAdded and existing ones SettingsChanged;
                        // handler exceptions are swallowed so the reload continues.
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
            for (int i = 0; i < m_Domains.Count; ++i)
            {
                // Decrementing i after RemoveAt makes the next pass look at the element that moved
                // into slot i.
                TftpDomainSettings rs = m_Domains[i] as TftpDomainSettings;
                if (! rs.Valid)
                {
                    rs.Unload ();                   
                    m_Domains.RemoveAt (i--);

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

        List<TftpDomainSettings> m_Domains = new List<TftpDomainSettings> ();
        public TftpDomainSettings[] Domains
        {
            get
            {
                // Returns a copy, so callers are not affected by later changes to the list.
                return m_Domains.ToArray();
            }
        }

		public override void Dispose()
		{
            // Unlike Reload, disposal raises no SettingsRemoved for the domains it drops.
            while (m_Domains.Count > 0)
            {
                TftpDomainSettings ds = m_Domains[0];
                ds.Unload ();                
                m_Domains.RemoveAt (0);
            }

			base.Dispose ();
		}
    }
}
