/*
 * Reads the processing thread count and priority from each "processing" child, defaulting to 1 and
 * Normal, and the last such child wins. The threads value is reset to 1 on each Prepare if the
 * attribute is missing, but a priority that fails to parse leaves the previous priority in place.
 */
using System;
using System.Configuration;
using System.Xml;
using System.Collections;
using Containers = System.Collections.SortedList;
using ZalriRex.ApplicationServer.Diagnostics;
using System.Threading;
using ZalriRex.ApplicationServer.Configuration;

namespace ZalriRex.ApplicationServer.Configuration
{
	public class ThreadingSettings: BaseSettings
	{
		private int m_ProcessingThreads = 1;
		private ThreadPriority m_Priority = ThreadPriority.Normal;

        public ThreadingSettings()
            : base(string.Empty) { }

		public int ProcessingThreads
		{
			get
			{
				return m_ProcessingThreads;
			}
		}
		public ThreadPriority Priority
		{
			get
			{
				return m_Priority;
			}
		}

		internal override void Prepare(XmlNode xmlNode)
		{
			base.Prepare(xmlNode);

			foreach (XmlNode groupNode in xmlNode.ChildNodes)
			{
				if (groupNode.Name == "processing")
				{
					m_ProcessingThreads = ConfigurationHandler.AttributeValue(groupNode, "threads", 1);
					try
					{
						// Parsing ignores case, so "abovenormal" yields AboveNormal, while an
						// unknown name throws and is swallowed. Enum.Parse also accepts numeric
						// strings, so "7" becomes (ThreadPriority)7 without error.
						m_Priority = (ThreadPriority)Enum.Parse(typeof(ThreadPriority), ConfigurationHandler.AttributeValue(groupNode, "priority", ThreadPriority.Normal.ToString()), true);
					}
					catch
					{
					}
				}
			}
		}
	}
}
