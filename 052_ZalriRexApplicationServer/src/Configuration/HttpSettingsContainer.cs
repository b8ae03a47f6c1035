/*
 * Keeps the HttpDomainSettings objects built from the domain elements under the http root of a
 * settings file in step with that file. Reload marks every known domain invalid, then loads or
 * creates one object for each element that has an id. Domains still invalid afterwards are
 * unloaded and dropped. Along the way the container raises its added, changed or removed callbacks
 * and swallows any exceptions they throw. The parameterless Reload runs the base reload first and
 * then passes in the application server given to the constructor; Dispose unloads every domain
 * before the base dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.ComponentModel;
using ZalriRex.ApplicationServer.Configuration;

namespace ZalriRex.ApplicationServer.Configuration
{
    /// <summary>
    /// Container for http-settings.
    /// </summary>
    public class HttpSettingsContainer : BaseSettingsContainer
    {
        List<HttpDomainSettings> m_Domains = new List<HttpDomainSettings>();
        private IApplicationServer m_ApplicationServer;

        /// <summary>
        /// Creates a new HttpSettingsContainer and loads the settings specified in the
        /// fileName.
        /// </summary>
        /// <param name="fileName">File which holds the settings.</param>
        public HttpSettingsContainer(string fileName, IApplicationServer applicationServer)
            : base(fileName)
        {
            // Need to know in Domain settings to load certain parts of the configs differently (like Database Management Providers)
            m_ApplicationServer = applicationServer;
        }

        /// <summary>
        /// Reloads the settings and removes any settings that do not exist in settings any more.
        /// </summary>
        public void Reload(IApplicationServer applicationServer)
        {
            XmlDocument xmlDocument = LoadXmlDocument(FileName);
            XmlNodeList xmlNodes = xmlDocument.SelectNodes("http/domain");
            // Every existing domain starts invalid; only those matched by an element in the file
            // are made valid again by Load.
            foreach (HttpDomainSettings settings in m_Domains)
                settings.Invalidate();

            foreach (XmlNode xmlNode in xmlNodes)
            {
                string strKey = ConfigurationHandler.AttributeValue(xmlNode, "id", string.Empty);
                if (strKey.Length > 0)
                {
                    int iFind = -1;
                    HttpDomainSettings settings = null;
                    // Matching ignores case and searches from the end; a second element with the
                    // same id updates the same object.
                    for (iFind = m_Domains.Count - 1; iFind >= 0; iFind--)
                    {
                        if (m_Domains[iFind].Key.Equals(strKey, StringComparison.OrdinalIgnoreCase))
                            break;
                    }
                    if (iFind >= 0)
                        settings = m_Domains[iFind];
                    else
                    {
                        settings = new HttpDomainSettings(strKey, this, applicationServer);
                        m_Domains.Add(settings);
                    }
                    // The second argument is true for a newly created domain, so its own added or
                    // changed callback fires accordingly.
                    settings.Load(xmlNode, (iFind < 0));

                    if (!settings.Valid)
                    {
                        // A domain that was just created is removed without Unload or
                        // SettingsRemoved, since callers never saw it.
                        if (iFind >= 0)
                            try
                            {
                                settings.Unload();
                            }
                            catch
                            {
                            }
                        m_Domains.Remove(settings);
                        if (iFind >= 0 && SettingsRemoved != null)
                            try
                            {
                                SettingsRemoved(settings);
                            }
                            catch
                            {
                            }
                    }
                    else if (iFind < 0)
                    {
                        if (SettingsAdded != null)
                            try
                            {
                                SettingsAdded(settings);
                            }
                            catch
                            {
                            }
                    }
                    else
                    {
                        if (SettingsChanged != null)
                            try
                            {
                                SettingsChanged(settings);
                            }
                            catch
                            {
                            }
                    }
                } // if
            }


            // Domains with no matching element in the file are still invalid here, so they are
            // unloaded, removed and reported.
            for (int i = 0; i < m_Domains.Count; i++)
            {
                HttpDomainSettings settings = m_Domains[i];
                if (!settings.Valid)
                {
                    try
                    {
                        settings.Unload();
                    }
                    catch
                    {
                    }
                    // The index is stepped back so the domain that shifts into slot i is checked
                    // next.
                    m_Domains.RemoveAt(i--);

                    if (SettingsRemoved != null)
                        try
                        {
                            SettingsRemoved(settings);
                        }
                        catch
                        {
                        }
                } // if
            } // for
        }
        public override void Reload()
        {
            // The base reload runs first, and only then are the domains rebuilt from the file.
            base.Reload();
            Reload(m_ApplicationServer);
        }

        /// <summary>
        /// Gets all http domains that are loaded in this container.
        /// </summary>
        public HttpDomainSettings[] Domains
        {
            get
            {
                // Returns a copy, so callers can enumerate it while a reload changes the list.
                return m_Domains.ToArray();
            }
        }

        /// <summary>
        /// Ensures the application is stopped and unloaded.
        /// </summary>
        public override void Dispose()
        {
            // Domains are unloaded one at a time from the front before the base dispose runs.
            while (m_Domains.Count > 0)
            {
                m_Domains[0].Unload();
                m_Domains.RemoveAt(0);
            }

            base.Dispose();
        }
    }
}
