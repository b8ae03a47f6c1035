/*
 * Watches registered configuration files and reloads them when they change, and loads XML
 * configuration with optional master merging and text substitution. Each container adds itself to
 * a static list when constructed. A low-priority thread, started by the static constructor, visits
 * one container per pass in rotation and calls the virtual Reload when the file's last write time
 * has moved forward. Dispose, or the finalizer, takes the container off the list. LoadXmlDocument
 * passes a file through XmlLowerCaseTransform, merges it onto its master file, then applies the
 * replacement variables.
 */
using System;
using System.Xml;
using Containers = System.Collections.SortedList;
using System.Threading;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using ZalriRex.Tools.Threading;

namespace ZalriRex.ApplicationServer.Configuration
{
	public class BaseSettingsContainer: IDisposable
	{
		// Members
		private static ControlledThread m_CheckThread;
		/// <summary>
		/// Guarded by locking the list itself; the check thread, the constructor, Dispose and the
		/// finalizer all use it.
		/// </summary>
		private static ArrayList m_Containers;
		private static ArrayList m_KnownDependencies;
		private string m_FileName;
		private DateTime m_LastModified;
		private bool m_Disposed;

		public SettingsChangedDelegate SettingsAdded;
		public SettingsChangedDelegate SettingsChanged;
		public SettingsChangedDelegate SettingsRemoved;

		private struct Dependency
		{
			public string FileName;
			public Uri Child;
			public string Relation;
		}
		
		static BaseSettingsContainer()
		{
			m_Containers = new ArrayList(20);
			m_KnownDependencies = new ArrayList(50);
			// Runs when the class is first used, so the check thread exists before the first
			// container registers.
			m_CheckThread = new ControlledThread(new ControlledThreadStart(CheckFiles), "Configuration files check", ThreadPriority.Lowest).Start();
		}
		private static void CheckFiles(ControlledThread ownerThread)
		{
			// Gives round-robin order. With 3 containers idx runs 0,1,2,0…, and if the list
			// shrinks, an idx past the end wraps to 0 on the next pass. The loop ends when
			// ownerThread.Wait(1000) returns false.
			int idx = -1;
			while (ownerThread.Wait(1000))
			{
				Configuration.BaseSettingsContainer c = null;
				lock (m_Containers)
				{
					if (m_Containers.Count > 0)
					{
						if ((++idx) >= m_Containers.Count)
						{
							idx = 0;
						}
						c = m_Containers[idx] as Configuration.BaseSettingsContainer;
					}
				}
				// Check runs outside the lock, so a slow Reload does not block registration or
				// disposal.
				if (c != null)
				{
					c.Check();
				}
			}
		}
		
		public BaseSettingsContainer(string fileName)
		{
			m_FileName = fileName;
			// Captured at construction, so only writes made afterwards trigger Reload.
			m_LastModified = File.GetLastWriteTime(FileName);
			lock (m_Containers)
			{
				m_Containers.Add(this);
			}
		}
		/// <summary>
		/// Dispose takes the same lock again, which is allowed because Monitor locks are
		/// re-entrant.
		/// </summary>
		~BaseSettingsContainer()
		{
			lock (m_Containers)
			{
				if (!m_Disposed)
				{
					Dispose();
				}
			}
		}

		public string FileName
		{
			get
			{
				return m_FileName;
			}
		}
		private void Check()
		{
			DateTime time = File.GetLastWriteTime(FileName);
			if (time > m_LastModified)
			{
				try
				{
					Reload();
					// The timestamp advances only after Reload succeeds, so a failed reload is
					// tried again on this container's next turn.
					m_LastModified = time;
					BaseSettings.Monitoring.Log(string.Format("Configuration changed in {0}", Path.GetFileName(FileName)), "SeldeZa");
				}
				catch (IOException)
				{
					BaseSettings.Monitoring.Log(string.Format("Issue while trying to access configuration file [{0}]", FileName), "SeldeZa", ZalriRex.ApplicationServer.Diagnostics.MonitoringLevel.HighWarning);
				}
				catch (Exception ex)
				{
					BaseSettings.Monitoring.Log(ex.ToString(), "SeldeZa", ZalriRex.ApplicationServer.Diagnostics.MonitoringLevel.HighWarning);
				}
			}
		}
		/// <summary>
		/// The base does nothing; subclasses override it to re-read their file.
		/// </summary>
		public virtual void Reload()
		{
			return;
		}

		private static void AppendToMaster(XmlNode masterNode, XmlNode overrideNode)
		{
			foreach (XmlAttribute overrideAttributeNode in overrideNode.Attributes)
			{
				XmlAttribute masterAttributeNode = masterNode.Attributes[overrideAttributeNode.Name];
				if (masterAttributeNode == null)
				{
					masterAttributeNode = masterNode.OwnerDocument.CreateAttribute(overrideAttributeNode.Name);
					masterNode.Attributes.Append(masterAttributeNode);
				}
				masterAttributeNode.Value = overrideAttributeNode.Value;
			}
			foreach (XmlNode subOverrideNode in overrideNode.ChildNodes)
			{
				string subFilter = string.Empty;
				if (subOverrideNode.NodeType == XmlNodeType.Element)
				{
					string overrideID = ConfigurationHandler.AttributeValue(subOverrideNode, "id", null);
					string masterKey = ConfigurationHandler.AttributeValue(masterNode, "key", null);

					if (overrideID != null)
					{
						subFilter = "[@id = \"" + overrideID + "\"]";
					}
					else if (masterKey != null)
					{
						// The test looks at the master's key but filters on the override child's
						// key. A child without a key gives the filter [@key = ""].
						subFilter = "[@key = \"" + ConfigurationHandler.AttributeValue(subOverrideNode, "key", null) + "\"]";
					}
						
					// With no filter, the first child of the same name is used.
					XmlNode subMasterNode = masterNode.SelectSingleNode("./" + subOverrideNode.Name + subFilter);
					if (subMasterNode == null)
					{
						subMasterNode = masterNode.OwnerDocument.CreateElement(subOverrideNode.Name);
						masterNode.AppendChild(subMasterNode);
					}
					AppendToMaster(subMasterNode, subOverrideNode);
				}
				else if (subOverrideNode.NodeType == XmlNodeType.Text)
				{
					// Setting InnerText replaces all of the master node's children, including its
					// elements.
					masterNode.InnerText = subOverrideNode.InnerText;
				}
			}
		}

		public static XmlDocument LoadXmlDocument(string fileName)
		{
			return LoadXmlDocument(fileName, true, true);
		}

		public static XmlDocument LoadXmlDocument(string fileName, bool allowMaster, bool replaceVariables)
		{
			XmlDocument xmlConfigFile = new XmlDocument();
			// With no resolver, external DTDs and entities are not fetched.
			xmlConfigFile.XmlResolver = null;
			xmlConfigFile.Load(fileName);
			xmlConfigFile = XmlLowerCaseTransform.Transform(xmlConfigFile);

			if (allowMaster)
			{
				try
				{
					string masterFileName = ConfigurationHandler.AttributeValue(xmlConfigFile.DocumentElement, "master", null);
					if (!string.IsNullOrEmpty(masterFileName))
					{
						XmlDocument masterXmlDocument = new XmlDocument();
						masterXmlDocument.XmlResolver = null;
						masterXmlDocument.Load(masterFileName);
						XmlDocument masterXmlDocument2 = XmlLowerCaseTransform.Transform(masterXmlDocument);
						AppendToMaster(masterXmlDocument2.DocumentElement, xmlConfigFile.DocumentElement);

						// The document is swapped only after a successful merge, so any failure
						// logged below leaves the unmerged file in use.
						xmlConfigFile = masterXmlDocument2;
					}
				}
				catch (Exception ex)
				{
					BaseSettings.Monitoring.Log(ex, "SeldeZa", ZalriRex.ApplicationServer.Diagnostics.MonitoringLevel.Error);
				}
			}

			if (replaceVariables)
			{
				NameValueCollection keyValues = new NameValueCollection();

				// Read from the merged document, so the master can also supply it.
				string replacementsFileName = ConfigurationHandler.AttributeValue(xmlConfigFile.DocumentElement, "replace", null);
				if (replacementsFileName != null)
				{
					try
					{
						// Load in replacements file
						XmlDocument replacementsDoc = new XmlDocument();
						replacementsDoc.XmlResolver = null;
						replacementsDoc.Load(replacementsFileName);
						replacementsDoc = XmlLowerCaseTransform.Transform(replacementsDoc);
						// Set overwrites earlier values: a child element's text beats an attribute
						// of the same name, and the replace_ attributes below beat both.
						foreach (XmlAttribute replaceVar in replacementsDoc.DocumentElement.Attributes)
						{
							keyValues.Set(replaceVar.Name, replaceVar.Value);
						}
						foreach (XmlNode node in replacementsDoc.DocumentElement.ChildNodes)
						{
							keyValues.Set(node.Name, node.InnerText);
						}
					}
					catch (Exception ex)
					{
						BaseSettings.Monitoring.Log(ex, "SeldeZa", ZalriRex.ApplicationServer.Diagnostics.MonitoringLevel.Error);
					}
				}

				for (int i = 0; i < xmlConfigFile.DocumentElement.Attributes.Count; i++)
				{
					XmlAttribute att = xmlConfigFile.DocumentElement.Attributes[i];
					// "replace_" is 8 characters long, so replace_host="db1" defines key "host"
					// with value "db1". The attribute is removed, and i-- keeps the next attribute
					// from being skipped.
					if (att.Name.StartsWith("replace_"))
					{
						keyValues.Set(att.Name.Substring(8), att.Value);
						xmlConfigFile.DocumentElement.Attributes.Remove(att);
						i--;
					}
				}
				
				// Do replacements
				if (keyValues.Count > 0)
				{
					// This is plain text replacement over the whole serialized XML, so tag and
					// attribute names and longer words such as "hostname" change too. Keys apply
					// in collection order, so an earlier value can be rewritten by a later key.
					// LoadXml throws if the result is not well-formed.
					StringBuilder replacedXmlStringBuilder = new StringBuilder(xmlConfigFile.OuterXml);
					foreach (string key in keyValues.AllKeys)
					{
						replacedXmlStringBuilder.Replace(key, keyValues[key]);
					}
					xmlConfigFile = new XmlDocument();
					xmlConfigFile.XmlResolver = null;
					xmlConfigFile.LoadXml(replacedXmlStringBuilder.ToString());
				}
			}

			return xmlConfigFile;
		}

		/// <summary>
		/// Repeat calls are no-ops, and SuppressFinalize stops the finalizer from running
		/// afterwards.
		/// </summary>
		public virtual void Dispose()
		{
			lock (m_Containers)
			{
				if (!m_Disposed)
				{
					m_Disposed = true;
					m_Containers.Remove(this);
					GC.SuppressFinalize(this);
				}
			}
		}
	}
}
