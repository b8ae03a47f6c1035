/*
 * DynamicFileMap loads an XML document when it is built. It walks that document's element tree to
 * rebuild a list of DocumentMap entries and tracks in a flag whether those maps are current. The
 * walk only recurses; it does not add entries yet.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace ZalriRex.ApplicationServer.Applications
{
    internal class DynamicFileMap
    {
        private XmlDocument m_SourceDoc = null;
        private List<DocumentMap> m_Maps = new List<DocumentMap>();

        private bool m_MapsUpToDate = false;

        public DynamicFileMap(string fileName)
        {
            m_SourceDoc = new XmlDocument();
            // Load throws if the file is missing or is not well-formed XML, so construction fails
            // rather than leaving a half-loaded map.
            m_SourceDoc.Load(fileName);
        }

        private void ParseElementMaps(XmlNode node)
        {
            // Visits every child depth-first, starting from the document element.
            foreach (XmlElement e in node.ChildNodes)
            {
                ParseElementMaps(e);
            }
        }

        private void ParseDocumentMaps()
        {
            // The list itself is the lock object, so clearing and refilling happen as one step for
            // other code that locks it.
            lock (m_Maps)
            {
                this.m_Maps.Clear();
                ParseElementMaps(m_SourceDoc.DocumentElement);
            }

            // Reparsing leaves the maps marked as stale, and only UpdateMaps marks them current.
            this.m_MapsUpToDate = false;
        }

        private void UpdateMaps()
        {
            this.m_MapsUpToDate = true;
        }

        /// <summary>
        /// Adding a map marks the set stale; the name and type are not stored.
        /// </summary>
        public void AddMap(string mapName, Type objectType)
        {
            this.m_MapsUpToDate = false;
        }

        private class DocumentMap
        {
        }
    }
}
