/*
 * Parses the application server's own configuration section and supplies the typed attribute
 * readers that the other settings classes use. As an IConfigurationSectionHandler, Create loads
 * the section into this instance and returns it. Prepare walks the section's children by name: it
 * loads threading settings, instantiates a monitoring type, and collects add-on definitions into
 * ConfigAddOns. The AttributeValue overloads return the caller's default when an attribute is
 * missing or does not convert.
 */
using System;
using System.Xml;
using ZalriRex.Tools;
using System.Configuration;
using System.Collections;
using System.Collections.Generic;
using ZalriRex.ApplicationServer.Diagnostics;

namespace ZalriRex.ApplicationServer.Configuration
{
	public class ConfigurationHandler : BaseSettings, IConfigurationSectionHandler
	{
		public static string AttributeValue(XmlNode Node, string attributeName, string defaultValue)
		{
			if (Node.Attributes[attributeName] != null)
			{
				return Node.Attributes[attributeName].Value;
			}
			else
			{
				return defaultValue;
			}
		}

		public static string AttributeValue(XmlNode Node, string attributeName)
		{
			return AttributeValue(Node, attributeName, null);
		}

		/// <summary>
		/// Uses Convert.ToInt32, so "42" gives 42, while "", "abc" or an out-of-range number gives
		/// defaultValue.
		/// </summary>
		public static int AttributeValue(XmlNode Node, string attributeName, int defaultValue)
		{
			if (Node.Attributes[attributeName] != null)
			{
				try
				{
					return Convert.ToInt32(Node.Attributes[attributeName].Value);
				}
				catch
				{}
			}
			return defaultValue;
		}

        /// <summary>
        /// Tries Boolean.Parse first ("true" or "false" in any case), then an integer: "1" or "-3"
        /// is true and "0" is false. Text such as "yes" falls through to defaultValue.
        /// </summary>
        public static bool AttributeValue(XmlNode Node, string attributeName, bool defaultValue)
        {
            if (Node.Attributes[attributeName] != null)
            {
                try
                {
                    try
                    {
                        return Boolean.Parse(Node.Attributes[attributeName].Value);
                    }
                    catch
                    { }
                    return Convert.ToInt32(Node.Attributes[attributeName].Value) != 0;
                }
                catch
                { }
            }
            return defaultValue;
        }

		private ThreadingSettings m_ThreadingSettings = new ThreadingSettings();
        private ConfigAddOns m_AddOns = new ConfigAddOns();

		public ConfigurationHandler()
			: base(String.Empty)
		{
		}

		public ThreadingSettings Threading
		{
			get
			{
				return m_ThreadingSettings;
			}
		}

        public ConfigAddOns AddOns
        {
            get
            {
                return m_AddOns;
            }
        }

		#region IConfigurationSectionHandler Members

		/// <summary>
		/// Loads the section with the new-entry flag set and returns this handler itself as the
		/// section object.
		/// </summary>
		public object Create(object parent, object configContext, XmlNode section)
		{
			Load(section, true);
			return this;
		}

		#endregion

		internal override void Prepare(XmlNode xmlNode)
		{
			base.Prepare(xmlNode);
			foreach (XmlNode node in xmlNode.ChildNodes)
			{
				string type = node.Name;

				// Child names are compared exactly; a child matching none of the three names is
				// ignored.
				if (type == "threading")
				{
					m_ThreadingSettings.Load(node, false);
				}

				if (type == "monitoring")
				{
					// The monitoring type is created only for its constructor's effects, so the
					// instance isn't kept and a constructor failure is swallowed. A name that
					// doesn't resolve gives null, and nothing is created.
					Type t = Type.GetType(AttributeValue(node, "type", ""));
					if (t != null)
					{
                        try
                        {
                            Activator.CreateInstance(t);
                        }
                        catch { }
					}
				}

                if (type == "addons")
                {
                    m_AddOns.LoadSection(node);
                }
			}
		}

        /// <summary>
        /// Name, type and raw settings string for one add-on, plus its extra key/value settings;
        /// none can be reassigned after construction.
        /// </summary>
        public class AddOnDefinition
        {
            public AddOnDefinition(string name, Type type, string settings, IDictionary<string, string> extraSettings)
            {
                m_Name = name;
                m_Type = type;
                m_Settings = settings;
                
                // Copies the given dictionary so that later changes by the caller don't reach this
                // definition; null becomes an empty dictionary.
                if (extraSettings != null)
                {
                    m_ExtraSettings = new Dictionary<string, string>(extraSettings);
                }
                else
                {
                    m_ExtraSettings = new Dictionary<string, string>();
                }
            }

            private string m_Name;
            private Type m_Type;
            private string m_Settings;
            private Dictionary<string, string> m_ExtraSettings;

            public string Name
            {
                get
                {
                    return m_Name;
                }
            }

            public Type Type
            {
                get
                {
                    return m_Type;
                }
            }

            public string Settings
            {
                get
                {
                    return m_Settings;
                }
            }

            /// <summary>
            /// Returns the stored dictionary itself, not a copy.
            /// </summary>
            public Dictionary<string, string> ExtraSettings
            {
                get
                {
                    return m_ExtraSettings;
                }
            }
        }

        /// <summary>
        /// Add-on definitions keyed by name in a SortedList, filled by LoadSection.
        /// </summary>
        public class ConfigAddOns
        {
            public void LoadSection(XmlNode section)
            {
                foreach (XmlNode node in section.ChildNodes)
                {
                    if (node.Name == "addon")
                    {
                        // An addon element without a name is skipped silently; one whose type
                        // doesn't resolve is logged as a warning and skipped.
                        if (AttributeValue(node, "name", null) != null)
                        {
                            string name = AttributeValue(node, "name", string.Empty);
                            Type type = null;
                            try
                            {
                                type = Type.GetType(AttributeValue(node, "type", string.Empty));
                            }
                            catch { }
                            if (type != null)
                            {
                                Dictionary<string, string> settings = new Dictionary<string, string>();
                                try
                                {
                                    // Only add elements that carry both key and value count, and
                                    // their keys are lower-cased. A repeated key makes
                                    // Dictionary.Add throw, which ends the pair loop but keeps the
                                    // pairs already added.
                                    foreach (XmlNode n in node.SelectNodes("add[@key and @value]"))
                                    {
                                        string key = AttributeValue(n, "key", string.Empty);
                                        string value = AttributeValue(n, "value", string.Empty);
                                        settings.Add(key.ToLowerInvariant(), value);
                                    }
                                }
                                catch { }
                                // SortedList.Add throws for a name already present, including one
                                // from an earlier LoadSection call, and that exception is not
                                // caught here.
                                m_AddOns.Add(name, new AddOnDefinition(name, type, AttributeValue(node, "settings", null), settings));
                                Monitoring.Log("Loaded addon definition for " + name, MonitoringLevel.Information);
                            }
                            else
                            {
                                Monitoring.Log(string.Format("Inaccessible type for addon '{0}'", name), MonitoringLevel.Warning);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Returns null for an unknown name, as the SortedList indexer does.
            /// </summary>
            public AddOnDefinition this[string index]
            {
                get
                {
                    return m_AddOns[index] as AddOnDefinition;
                }
            }

            /// <summary>
            /// Copies the values into a new array in the list's key order.
            /// </summary>
            public AddOnDefinition[] AddOns
            {
                get
                {
                    AddOnDefinition[] a = new AddOnDefinition[m_AddOns.Count];
                    m_AddOns.Values.CopyTo(a, 0);
                    return a;
                }
            }

            private SortedList m_AddOns = new SortedList();
        }
	}
}
