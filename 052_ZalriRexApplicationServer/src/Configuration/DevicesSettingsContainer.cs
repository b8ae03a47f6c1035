/*
 * Maintains a sorted list of device profiles from the devices/device elements of an XML file and
 * answers lookups against them. Reload invalidates all profiles, then loads or creates one per
 * non-empty key, drops any that fail to load and raises NewDevice for new valid ones. Finally it
 * unloads and removes whatever is still not valid. The lookup methods treat each profile key as a
 * regex and test the lookup key against the profiles in sorted order. Three of them return the
 * first match's value, while GetDeviceCapabilities combines the flags of all matches.
 */
using System;
using System.Xml;
using System.Collections;

namespace ZalriRex.ApplicationServer.Configuration
{
	public class DevicesSettingsContainer : BaseSettingsContainer
	{
        public DevicesSettingsContainer(string fileName)
            : base(fileName)
		{
		}

        public SettingsChangedDelegate NewDevice;

		public override void Reload()
		{
			base.Reload ();
			XmlDocument document = new XmlDocument();
			// A load failure propagates out of Reload, and because it happens before any
			// Invalidate call, the existing profiles stay as they were.
			document.Load(FileName);
			document = XmlLowerCaseTransform.Transform(document);

			XmlNodeList list = document.SelectNodes("devices/device");
			foreach (DeviceSettings device in m_Devices)
			{
				device.Invalidate();
			}

			foreach (XmlNode node in list)
			{
				string deviceKey = ConfigurationHandler.AttributeValue(node, "key", String.Empty);
				if (deviceKey.Length > 0)
				{
					int index = m_Devices.BinarySearch(deviceKey);
					DeviceSettings device = null;
					if (index >= 0)
					{
						device = m_Devices[index] as DeviceSettings;
					}
					else
					{
						device = new DeviceSettings(deviceKey);
						m_Devices.Add(device);
						m_Devices.Sort();
					}
					device.Load(node, index < 0);
                    // A profile that fails to load leaves the list at once. A new valid one is
                    // announced through NewDevice, whose exceptions are swallowed.
                    if (!device.Valid)
                    {
                        m_Devices.Remove(device);
                    }
                    else if (index < 0 && NewDevice != null)
                    {
                        try
                        {
                            NewDevice(device);
                        }
                        catch { }
                    }
				}
			}

			// The i-- keeps the index on the element that shifted into the removed slot.
			for (int i = 0; i < m_Devices.Count; i++)
			{
				DeviceSettings settings = m_Devices[i] as DeviceSettings;
				if (!settings.Valid)
				{
					settings.Unload();
					m_Devices.RemoveAt(i--);
				}
			}
		}

		private ArrayList m_Devices = new ArrayList();

		public DeviceSettings[] DeviceSettings
		{
			get
			{
				return m_Devices.ToArray(typeof(DeviceSettings)) as DeviceSettings[];
			}
		}

		/// <summary>
		/// Finds a profile by its exact pattern string, without regex matching.
		/// </summary>
		public DeviceSettings GetDeviceSettingsByKey(string key)
		{
			int index = m_Devices.BinarySearch(key);
			if (index >= 0)
			{
				return m_Devices[index] as DeviceSettings;
			}
			return null;
		}

		#region IDisposable Members

		public override void Dispose()
		{
            while (m_Devices.Count > 0)
            {
                (m_Devices[0] as DeviceSettings).Unload();
                m_Devices.RemoveAt(0);
            }
			base.Dispose ();
		}

		#endregion

        /// <summary>
        /// The first matching profile in sorted order wins, even when its SendonlyAddress is null.
        /// The key must not be null, since Regex.Match throws ArgumentNullException for it; the
        /// popup and auto-answer lookups below follow the same first-match rule.
        /// </summary>
        public string GetDeviceSendonlyAddress(string key)
        {
            foreach (DeviceSettings settings in m_Devices)
            {
                if (settings.KeyRegEx.Match(key).Success)
                {
                    return settings.SendonlyAddress;
                }
            }
            return null;
        }

        /// <summary>
        /// ORs the flags of every matching profile: one pattern contributing CpAll and another
        /// contributing AllowReferTransfer gives both. A null key or no match gives None.
        /// </summary>
        public DeviceCapabilities GetDeviceCapabilities(string key)
        {
            DeviceCapabilities capabilities = DeviceCapabilities.None;
            if (key != null)
            {
                foreach (DeviceSettings settings in m_Devices)
                {
                    if (settings.KeyRegEx.Match(key).Success)
                    {
                        capabilities |= settings.DeviceCapabilities;
                    }
                }
            }
            return capabilities;
        }

        public PopupCapabilities GetDevicePopupCapabilities(string key)
        {
            foreach (DeviceSettings settings in m_Devices)
            {
                if (settings.KeyRegEx.Match(key).Success)
                {
                    return settings.PopupCapabilities;
                }
            }
            return PopupCapabilities.None;
        }

        public string GetDeviceAutoAnswerString(string key)
        {
            foreach (DeviceSettings settings in m_Devices)
            {
                if (settings.KeyRegEx.Match(key).Success)
                {
                    return settings.AutoAnswerString;
                }
            }
            return null;
        }
	}
}
