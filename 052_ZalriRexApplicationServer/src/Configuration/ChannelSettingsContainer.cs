/*
 * Keeps a sorted list of channel settings in step with the channels/channel elements of an XML
 * file. Reload invalidates every channel, then loads or creates one per non-empty key and raises
 * NewChannel for each new channel that loads valid. Finally it unloads and removes each channel
 * still not valid, reporting it through RemoveChannel. GetChannelByKey and Channels read the same
 * list, which stays sorted for BinarySearch.
 */
using System;
using System.Xml;
using System.Collections;

namespace ZalriRex.ApplicationServer.Configuration
{
    public class ChannelSettingsContainer : BaseSettingsContainer
	{
        public ChannelSettingsContainer(string fileName)
            : base(fileName)
        {
        }

        /// <summary>
        /// Both handlers are called inside try/catch, so an exception from one never stops a
        /// reload.
        /// </summary>
        public SettingsChangedDelegate NewChannel;
        public SettingsChangedDelegate RemoveChannel;

		public override void Reload()
		{
			base.Reload();

			XmlDocument document = new XmlDocument();
			try
			{
				// A missing or unreadable file is ignored; the empty document has no channel
				// nodes, so no channel is reloaded in this pass.
				document.Load(FileName);
			}
			catch
			{}

			document = XmlLowerCaseTransform.Transform(document);

			XmlNodeList list = document.SelectNodes("channels/channel");
			foreach (ChannelSettings settings in m_Channels)
			{
				settings.Invalidate();
			}

			foreach (XmlNode node in list)
			{
				string channelKey = ConfigurationHandler.AttributeValue(node, "key", String.Empty);
				if (channelKey.Length > 0)
				{
					// Channel keys are searched as given, without the lower-casing applied to
					// protocol keys.
					int index = m_Channels.BinarySearch(channelKey);
					ChannelSettings settings = null;
					if (index >= 0)
					{
						settings = m_Channels[index] as ChannelSettings;
					}
					else
					{
						settings = new ChannelSettings(channelKey);
						m_Channels.Add(settings);
						m_Channels.Sort();
					}
					settings.Load(node, index < 0);
                    if (settings.Valid && index < 0 && NewChannel != null)
                    {
                        try
                        {
                            NewChannel(settings);
                        }
                        catch { }
                    }
				}
			}

			// The i-- keeps the index on the element that moved into the removed slot;
			// RemoveChannel receives settings that are already unloaded.
			for (int i = 0; i < m_Channels.Count; i++)
			{
				ChannelSettings settings = m_Channels[i] as ChannelSettings;
				if (!settings.Valid)
				{
					settings.Unload();
					m_Channels.RemoveAt(i--);
					if (RemoveChannel != null)
					{
						try
						{
							RemoveChannel(settings);
						}
						catch { }
					}
				}
			}
		}

		private ArrayList m_Channels = new ArrayList();

		public ChannelSettings[] Channels
		{
			get
			{
				return m_Channels.ToArray(typeof(ChannelSettings)) as ChannelSettings[];
			}
		}

		/// <summary>
		/// Binary search over the sorted list; returns null when the key isn't found.
		/// </summary>
		public ChannelSettings GetChannelByKey(string key)
		{
			int index = m_Channels.BinarySearch(key);
			if (index >= 0)
			{
				return m_Channels[index] as ChannelSettings;
			}
			return null;
		}

		#region IDisposable Members

		public override void Dispose()
		{
            while (m_Channels.Count > 0)
            {
                (m_Channels[0] as ChannelSettings).Unload();
                m_Channels.RemoveAt(0);
            }
			base.Dispose ();
		}

		#endregion
	}
}
