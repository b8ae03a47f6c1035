/*
 * Keeps an in-memory tree of configuration values read from an XML file in the application base
 * directory and reloads it when that file changes. ConfigurationFile.Load parses the file, passes
 * it through XmlLowerCaseTransform and hands each top-level element to a ConfigurationItem keyed
 * by element name. Each item's Load swaps in that element's attributes as properties and tells its
 * subscribers which names changed. A FileSystemWatcher calls Load again on a change or delete, but
 * only after Load has run once, and both paths lock the file object, so reloads do not overlap.
 */
using System;
using System.Collections;
using System.IO;
using System.Web;
using System.Xml;
using System.Configuration;

namespace ZalriRex.Tools.Configuration
{
    public class ConfigurationItem : ConfigurationValue
    {
        protected ConfigurationValueChangeDelegate m_ConfigurationValueChange;
        /// <summary>
        /// Child items keyed by element name; entries are added on load and never removed.
        /// </summary>
        protected SortedList m_SubItems = new SortedList();
        /// <summary>
        /// Attribute values keyed by attribute name, each a ConfigurationValue owned by this item;
        /// guarded by locking on this list.
        /// </summary>
        protected SortedList m_Properties = new SortedList();

        private ConfigurationItem() : base(null, null, null) { }


        internal ConfigurationItem(ConfigurationItem owner, XmlNode node) : base(owner, node == null ? string.Empty : node.Name, node == null ? null : node.Value)
        {
        }

        /// <summary>
        /// Returns null for a name with no sub-item; SortedList compares string keys
        /// case-sensitively with the default comparer.
        /// </summary>
        public ConfigurationItem this[string name]
        {
            get { return m_SubItems[name] as ConfigurationItem; }
        }

        public event ConfigurationValueChangeDelegate ConfigurationValueChange
        {
            add { m_ConfigurationValueChange += value; }
            remove { m_ConfigurationValueChange -= value; }
        }

        /// <summary>
        /// Builds the new property set beside the old one, so a name is reported when it is new,
        /// when its value differs, or when it is gone; for example, old {a=1, b=2, d=5} and
        /// attributes a=1, b=3, c=4 report b, c, then d.
        /// </summary>
        internal bool Load(XmlNode node)
        {
            ArrayList modifiedValues = new ArrayList();
            // Reads node.Attributes before the null checks below, so node must be non-null when
            // Load is called.
            SortedList newProperties = new SortedList(node.Attributes.Count);
            ConfigurationValue newValue, oldValue;

            lock(m_Properties)
            {
                if (node != null)
                {
                    foreach (XmlAttribute attribute in node.Attributes)
                    {
                        newValue = new ConfigurationValue(this, attribute.Name, attribute.Value);
                        oldValue = (ConfigurationValue)m_Properties[newValue.Name];

                        newProperties.Add(newValue.Name, newValue);

                        if (oldValue == null || oldValue.Value != newValue.Value)
                        {
                            modifiedValues.Add(newValue.Name);
                        }
                    }
                }

                // Removed names are added after the new and changed ones, in the sorted key order
                // of the old list.
                for (int i = 0; i < m_Properties.Count; i++)
                {
                    oldValue = (ConfigurationValue)m_Properties.GetByIndex(i);
                    if (!newProperties.Contains(oldValue.Name)) 
                    {
                        modifiedValues.Add(oldValue.Name);
                    }
                }

                // Clears and refills the existing list instead of replacing the reference, so the
                // lock object stays the same.
                m_Properties.Clear();
                foreach (DictionaryEntry entry in newProperties)
                {
                    m_Properties.Add(entry.Key, entry.Value);
                }
            }

            if (node != null)
            {
                foreach (XmlNode childNode in node.ChildNodes)
                { }
            }

            // The handler runs outside the property lock and gets every reported name as one
            // array; any exception it throws is swallowed and does not stop the load.
            if (m_ConfigurationValueChange != null)
            {
                try
                {
                    m_ConfigurationValueChange((string[])modifiedValues.ToArray(typeof(string)));
                }
                catch
                { }
            }

            // True when at least one property was added, changed or removed.
            return modifiedValues.Count > 0;
        }
    }

    public class ConfigurationFile : ConfigurationItem
    {
        private string m_FileName;
        private FileSystemWatcher m_Watcher;
        private bool m_Loaded;
        private ConfigurationFile()
            : base(null, null)
        {
        }


        public ConfigurationFile(string fileName) : base(null, null)
        {
            m_Owner = null;
            m_FileName = fileName;
            // Watches only the base directory, not subfolders, for file name and last-write
            // changes, which matches where Load reads the file.
            m_Watcher = new FileSystemWatcher(AppDomain.CurrentDomain.BaseDirectory);
            m_Watcher.IncludeSubdirectories = false;
            m_Watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite;
            m_Watcher.Changed += new FileSystemEventHandler(OnWatcherChanged);
            m_Watcher.Deleted += new FileSystemEventHandler(OnWatcherChanged);
            m_Watcher.EnableRaisingEvents = true;
        }

        private void OnWatcherChanged(object sender, FileSystemEventArgs e)
        {
            lock(this)
            {
                // e.Name is relative to the watched directory and is compared case-insensitively
                // with the configured file name; events before the first Load are ignored.
                if (m_Loaded && e.Name.Equals(m_FileName, StringComparison.OrdinalIgnoreCase))
                {
                    Load();
                }
            }
        }

        public bool Load()
        {
            lock(this)
            {
				ArrayList modifiedItems;
				XmlDocument document = new XmlDocument();
                modifiedItems = new ArrayList();
                // Set before parsing, so even a failed first load enables watcher-driven reloads.
                m_Loaded = true;

                
                try
                {
                    document.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, m_FileName));
                }
                catch
                {
                    // Any load or parse error leaves the document null, skipping all updates, so
                    // Load returns false and the previous values stay in place.
                    document = null;
                }


                if (document != null)
                {
                    document = ApplicationServer.XmlLowerCaseTransform.Transform(document);
					// The root element's name becomes this item's name on each load.
					if (!m_Name.Equals(document.DocumentElement.Name)) m_Name = document.DocumentElement.Name;

                    foreach (XmlNode node in document.DocumentElement.ChildNodes)
                    {
                        if (node.NodeType == XmlNodeType.Element)
                        {
                            string name = node.Name;

                            // An existing sub-item with the same name is reused, so a repeated
                            // element name reloads the same item and the later element's
                            // attributes replace the earlier ones.
                            ConfigurationItem subItem = (ConfigurationItem)m_SubItems[name];
                            if (subItem == null)
                            {
                                subItem = new ConfigurationItem(this, node);
                                m_SubItems.Add(name, subItem);
                            }

                            string fullName = subItem.FullName;
                            
                            // A new sub-item starts with no properties, so its first load reports
                            // it when the element has any attributes.
                            if (subItem.Load(node))
                            {
                                modifiedItems.Add(fullName);
                            }
                        }
                    }
                }

                // True when any sub-item reported a change; sub-items missing from the new file
                // keep their old values and are not reported.
                return modifiedItems.Count > 0;
            }
        }
    }
}
