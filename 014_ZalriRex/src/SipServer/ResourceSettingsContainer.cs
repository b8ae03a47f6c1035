/*
 * Keeps the current ResourceSettings for resources and phones, keyed by id in a SortedList and
 * guarded by a ReaderWriterLock through paired UACore lock and unlock calls. Add and change
 * notifications rebuild the entry from the Resource or Phone, replace any old one, and raise
 * ResourceModified after the write lock is released. A resource whose State is zero or below is
 * removed instead. Deletes raise no event. The lookups copy the entries under a read lock and then
 * match each entry's Uri in key order outside the lock.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ZalriRex.Admin;
using ZalriRex.SipServer;

namespace ZalriRex.SipServer
{
	public class ResourceSettingsContainer
	{
		public ResourceSettingsContainer()
		{
		}
		
		/// <summary>
		/// Returns a new array copied under the read lock, in key order, so later changes to the
		/// container do not alter it.
		/// </summary>
		public ResourceSettings[] GetResourcesSettings()
		{
			ResourceSettings[] aResourcesLocal = null;
			
			UACore.LockRead(m_SyncObject, "98F82EF2-3D37-43A0-B826-402511E6CEE2", "ZalriRex.SipServer.ResourceSettingsContainer");
			try
			{
				aResourcesLocal									= new ResourceSettings[m_Resources.Count];
				
				m_Resources.Values.CopyTo(aResourcesLocal, 0);
			}
			finally
			{
				UACore.UnlockRead(m_SyncObject, "98F82EF2-3D37-43A0-B826-402511E6CEE2");
			}

			return aResourcesLocal;
		}

		/// <summary>
		/// An unknown id makes the SortedList indexer throw KeyNotFoundException; the finally block
		/// still releases the read lock.
		/// </summary>
		public ResourceSettings GetResourceSettingsByKey(string id)
		{
			UACore.LockRead(m_SyncObject, "92255A20-03B0-4C8F-855C-27F4C5D29207", "ZalriRex.SipServer.ResourceSettingsContainer");
			try
			{
				return m_Resources[id];
			}
			finally
			{
				UACore.UnlockRead(m_SyncObject, "92255A20-03B0-4C8F-855C-27F4C5D29207");
			}
		}
		
		/// <summary>
		/// A State of zero or less is handled as a deletion, so no ResourceModified is raised.
		/// Otherwise a fresh ResourceSettings is built under the write lock and stored under
		/// res.Id, replacing any existing entry.
		/// </summary>
		public void ResourceAdded(Resource res)
		{
			if (res.State <= 0)
			{
				ResourceDeleted(res);
			}
			else
			{
				ResourceSettings rs									= null;

				UACore.LockWrite(m_SyncObject, "32265D7B-6D3B-406D-940B-FB17EB1AAAE0", "ZalriRex.SipServer.ResourceSettingsContainer");
				try
				{
					rs											= new ResourceSettings(res);

					if (m_Resources.ContainsKey(res.Id))
					{
						m_Resources[res.Id]						= rs;
					}
					else
					{
						m_Resources.Add(res.Id, rs);
					}
				}
				finally
				{
					UACore.UnlockWrite(m_SyncObject, "32265D7B-6D3B-406D-940B-FB17EB1AAAE0");
				}

				// Raised after UnlockWrite, so handlers run without the write lock held.
				if ((ResourceModified != null) && (rs != null))
				{
					ResourceModified(rs);
				}
			}
		}
		
		/// <summary>
		/// Same steps as ResourceAdded, so a change for an unknown id inserts a new entry.
		/// </summary>
		public void ResourceChanged(Resource res)
		{
			if (res.State <= 0)
			{
				ResourceDeleted(res);
			}
			else
			{
				ResourceSettings rs									= null;
				
				UACore.LockWrite(m_SyncObject, "12014634-8BAB-4D78-BBA2-AC2CF873A577", "ZalriRex.SipServer.ResourceSettingsContainer");
				try
				{
					rs									= new ResourceSettings(res);
				
					if (m_Resources.ContainsKey(res.Id))
					{
						m_Resources[res.Id]				= rs;
					}
					else
					{
						m_Resources.Add(res.Id, rs);
					}
				}
				finally
				{
					UACore.UnlockWrite(m_SyncObject, "12014634-8BAB-4D78-BBA2-AC2CF873A577");
				}

				if ((ResourceModified != null) && (rs != null))
				{
					ResourceModified(rs);
				}					
			}
		}
		
		public void ResourceDeleted(Resource res)
		{
			UACore.LockWrite(m_SyncObject, "BC534D1C-19FD-4D91-ADE8-0F0377DCA13C", "ZalriRex.SipServer.ResourceSettingsContainer");
			try
			{
				if (m_Resources.ContainsKey(res.Id))
				{
					m_Resources.Remove(res.Id);
				}
			}
			finally
			{
				UACore.UnlockWrite(m_SyncObject, "BC534D1C-19FD-4D91-ADE8-0F0377DCA13C");
			}
		}

		/// <summary>
		/// Phones have no State check, so every add or change stores an entry. Phones share the id
		/// key space with resources, so a phone and a resource with the same id replace each other.
		/// </summary>
		public void PhoneAdded(Phone phone)
		{
			ResourceSettings rs										= null;

			UACore.LockWrite(m_SyncObject, "9239E865-840F-42F5-A560-6F460F6D21E6", "ZalriRex.SipServer.ResourceSettingsContainer");
			try
			{
				rs												= new ResourceSettings(phone);

				if (m_Resources.ContainsKey(phone.Id))
				{
					m_Resources[phone.Id]						= rs;
				}
				else
				{
					m_Resources.Add(phone.Id, rs);
				}
			}
			finally
			{
				UACore.UnlockWrite(m_SyncObject, "9239E865-840F-42F5-A560-6F460F6D21E6");
			}

			if ((ResourceModified != null) && (rs != null))
			{
				ResourceModified(rs);
			}				
		}
		
		public void PhoneChanged(Phone phone)
		{
			ResourceSettings rs										= null;

			UACore.LockWrite(m_SyncObject, "8467EF4F-1FA0-45C2-B859-20658AF9FE0E", "ZalriRex.SipServer.ResourceSettingsContainer");
			try
			{
				rs												= new ResourceSettings(phone);
				
				if (m_Resources.ContainsKey(phone.Id))
				{
					m_Resources[phone.Id]						= rs;
				}
				else
				{
					m_Resources.Add(phone.Id, rs);
				}
			}
			finally
			{
				UACore.UnlockWrite(m_SyncObject, "8467EF4F-1FA0-45C2-B859-20658AF9FE0E");
			}

			if ((ResourceModified != null) && (rs != null))
			{
				ResourceModified(rs);
			}					
		}
		
		/// <summary>
		/// Unknown ids are ignored, and as in ResourceDeleted no event is raised.
		/// </summary>
		public void PhoneDeleted(Phone phone)
		{
			UACore.LockWrite(m_SyncObject, "708BE62C-55BE-4A3C-8939-76739A65FE15", "ZalriRex.SipServer.ResourceSettingsContainer");
			try
			{
				if (m_Resources.ContainsKey(phone.Id))
				{
					m_Resources.Remove(phone.Id);
				}
			}
			finally
			{
				UACore.UnlockWrite(m_SyncObject, "708BE62C-55BE-4A3C-8939-76739A65FE15");
			}
		}
		
		/// <summary>
		/// Receives the new ResourceSettings after each stored add or change.
		/// </summary>
		public event ResourceModifiedDelegate ResourceModified;

		#region Lookup

		/// <summary>
		/// Works on a snapshot copy so the lock is not held while matching. A sip: or sips: entry
		/// matches any address containing '@' that ends with the entry's remainder; a user@host
		/// remainder must start the address or follow its scheme. A bare entry
		/// must equal an address with no '@'. The first match in key order wins, and a null uri
		/// throws.
		/// </summary>
		public string GetMatchingLocation(string uri)
		{
			ResourceSettings[] resources							= null;
			
			UACore.LockRead(m_SyncObject, "72583488-E54C-4744-A473-4D263C3740B0", "ZalriRex.SipServer.ResourceSettingsContainer");
			try
			{
				resources											= new ResourceSettings[m_Resources.Count];
				
				m_Resources.Values.CopyTo(resources, 0);
			}
			finally
			{
				UACore.UnlockRead(m_SyncObject, "72583488-E54C-4744-A473-4D263C3740B0");
			}

			// Example: entry "sip:alice@host" leaves "alice@host", which matches "sip:alice@host"
			// but not "sip:xalice@host", and entry "sip:host" matches any "user@host". Entry
			// schemes are stripped ignoring case, but the comparisons that follow are
			// case-sensitive. A null entry Uri becomes empty and never matches, because of the
			// IsNullOrEmpty checks.
			for(int i = 0; i < resources.Length; i++)
			{
				string uristring									= resources[i].Uri;
				
				bool bSips											= false;
				
				if (uristring == null)
				{
					uristring										= string.Empty;
				}

				if (uristring.StartsWith("sip:", StringComparison.OrdinalIgnoreCase))
				{
					uristring										= uristring.Substring("sip:".Length);

					bSips											= true;
				}
				else if (uristring.StartsWith("sips:", StringComparison.OrdinalIgnoreCase))
				{
					uristring										= uristring.Substring("sips:".Length);

					bSips											= true;
				}

				if (bSips)
				{
					if (uri.Contains("@") && EndsWithAtBoundary(uri, uristring) && !string.IsNullOrEmpty(uristring))
					{
						return resources[i].Location;
					}
				}
				else if (!uri.Contains("@") && uri.Equals(uristring) && !string.IsNullOrEmpty(uristring))
				{
					return resources[i].Location;
				}
			}
			
			return null;
		}

		/// <summary>
		/// Despite the name, returns a settings key. A sip entry with '@' whose text ends the
		/// deviceId, starting it or following its scheme, returns at once, as does an exact match of a bare entry against a deviceId with
		/// no '@'. A sip entry holding only a host records foundByUser. A bare entry equal to the
		/// user part records foundByPn. Among these recorded matches the last one wins. Returns an
		/// empty string when nothing matches.
		/// </summary>
		public string GetResourceSettingsByDeviceId(string deviceId, bool priorityToExtension)
		{
			string						foundByUser				= null;
			string						foundByPn				= null;
			bool						bSips					= false;
			ResourceSettings[]			resources				= null;
			

			UACore.LockRead(m_SyncObject, "424F9024-8428-49AF-B2E3-89B9199AEE0B", "ZalriRex.SipServer.ResourceSettingsContainer");
			try
			{
				resources											= new ResourceSettings[m_Resources.Count];
				
				m_Resources.Values.CopyTo(resources, 0);
			}
			finally
			{
				UACore.UnlockRead(m_SyncObject, "424F9024-8428-49AF-B2E3-89B9199AEE0B");
			}

			// The scheme is stripped from deviceId only for lower-case "sip:" or "sips:", and
			// foundByPn is recorded only for ids with such a prefix.
			bool bContainsAt											= deviceId.Contains("@");

			string device												= deviceId;
			
			if (deviceId.StartsWith("sip:"))
			{
				device													= deviceId.Substring("sip:".Length);
			}
			else if (deviceId.StartsWith("sips:"))
			{
				device													= deviceId.Substring("sips:".Length);
			}
			
			for(int i = 0; i < resources.Length; i++)
			{
				string url												= resources[i].Uri;
				
				if (url == null)
				{
					url													= string.Empty;
				}
                bSips													= false;
				
				if (url.StartsWith("sip:", StringComparison.OrdinalIgnoreCase))
				{
					bSips												= true;

					url													= url.Substring("sip:".Length);
				}
				else if (url.StartsWith("sips:", StringComparison.OrdinalIgnoreCase))
				{
					bSips												= true;

					url													= url.Substring("sips:".Length);
				}

				if (bSips)
				{
					// A sip entry never matches a deviceId without '@'.
					if (bContainsAt)
					{
						if (url.Contains("@"))
						{
							if (EndsWithAtBoundary(deviceId, url) && !string.IsNullOrEmpty(url))
							{
								return resources[i].Key;
							}
						}
						else if (deviceId.Substring(deviceId.IndexOf("@") + 1).Equals(url) && !string.IsNullOrEmpty(url))
						{
							foundByUser									= resources[i].Key;
						}
					}
				}
				else if (bContainsAt)
				{
					if (deviceId.StartsWith("sip:"))
					{
						if (device.Substring(0, device.IndexOf("@")).Equals(url))
						{
							foundByPn									= resources[i].Key;
						}
					}
					else if (deviceId.StartsWith("sips:"))
					{
						if (device.Substring(0, device.IndexOf("@")).Equals(url))
						{
							foundByPn									= resources[i].Key;
						}
					}
				}
				else if (deviceId.Equals(url) && !string.IsNullOrEmpty(url))
				{
					return resources[i].Key;
				}
			}

			// priorityToExtension chooses which recorded kind wins: foundByPn when true,
			// foundByUser when false. Example: deviceId "sip:1234@pbx" records foundByUser from
			// entry "sip:pbx" and foundByPn from bare entry "1234". True then returns the "1234"
			// entry's key and false returns the "sip:pbx" entry's key.
			if (!priorityToExtension)
			{
				if (foundByUser != null)
				{
					return foundByUser;
				}
				
				if (foundByPn != null)
				{
					return foundByPn;
				}
			}
			else
			{
				if (foundByPn != null)
				{
					return foundByPn;
				}
				
				if (foundByUser != null)
				{
					return foundByUser;
				}
			}

			return string.Empty;
		}

		/// <summary>
		/// True when suffix ends value and either fills all of it, holds no '@', or follows a ':'.
		/// Examples: ("sip:a@h", "a@h") is true, ("ba@h", "a@h") is false, and ("x@h", "h") is
		/// true. An empty suffix also returns true, which is why the callers require a non-empty
		/// entry.
		/// </summary>
		private static bool EndsWithAtBoundary(string value, string suffix)
		{
			if (!value.EndsWith(suffix))
			{
				return false;
			}

			int start											= value.Length - suffix.Length;

			return (start == 0) || !suffix.Contains("@") || (value[start - 1] == ':');
		}
		
		#endregion
		
        /// <summary>
        /// Keyed by resource or phone id. Sorted order is the order the lookups scan, which decides
        /// which entry wins in GetMatchingLocation.
        /// </summary>
        private SortedList<string, ResourceSettings>		m_Resources				= new SortedList<string, ResourceSettings>();
        
        /// <summary>
        /// Passed with a string tag to the UACore helpers; every read or write of m_Resources
        /// happens between a matching lock and unlock call.
        /// </summary>
        private ReaderWriterLock							m_SyncObject			= new ReaderWriterLock();
	}
}
