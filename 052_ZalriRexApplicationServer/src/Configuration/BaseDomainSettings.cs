/*
 * Keeps a process-wide registry of host names, bucketed by domain type, with each host pointing at
 * the domain-settings instance that registered it, plus an index of settings keyed by
 * "domainType+Key". Instance methods forward to the static helpers, always passing the instance's
 * current DomainType. A refresh runs as InvalidateHosts, then ValidateHost for each host still
 * configured, then RemoveInvalidHosts: that drops the hosts not revalidated and re-registers the
 * settings in m_Domains only if some hosts remain. Every helper locks m_Hosts, and that lock also
 * guards m_Domains. Assigning a new DomainType moves the instance's hosts to the new bucket.
 */
using System.Collections;
using System.Collections.Generic;

namespace ZalriRex.ApplicationServer.Configuration
{
	public class BaseDomainSettings: BaseInstanceSettings, IDomainTypeProvider
	{
		// Members
		private string m_DomainType;

		// live domains and corresponding hosts
		struct ServerHostInfo
		{
			/// <summary>
			/// ServerHostInfo is a struct, so code that flips Valid must copy it out, change the
			/// copy and store it back under its key. Changing only the local copy leaves the list
			/// untouched.
			/// </summary>
			public string Name;
			public string DomainType;
			public Configuration.BaseDomainSettings DomainSettings;
			public bool Valid;

			/// <summary>
			/// A null domainSettings records DomainType "any". Every new entry starts with Valid
			/// set to true.
			/// </summary>
			public ServerHostInfo(string name, Configuration.BaseDomainSettings domainSettings)
			{
				this.Name = name;
				if (domainSettings != null)
				{
					this.DomainType = domainSettings.DomainType;
				}
				else
				{
					this.DomainType = "any";
				}
				this.DomainSettings = domainSettings;
				this.Valid = true;
			}
		}
		/// <summary>
		/// Sorts by DomainType, then by Name, both ignoring case. The object overload compares a
		/// ServerHostInfo with any other object by Name against ToString(), which lets a plain
		/// string be compared with an entry.
		/// </summary>
		class ServerHostComparer: IComparer, IComparer<ServerHostInfo>
		{
			public int Compare(object x, object y)
			{
				if(x is ServerHostInfo)
				{
					ServerHostInfo a = (ServerHostInfo)x;
					if(y is ServerHostInfo)
					{
						ServerHostInfo b = (ServerHostInfo)y;
						// Example: "Web"/"b" against "web"/"A". The types are equal ignoring case,
						// so the names decide, and "b" after "A" gives a positive result.
						int s = string.Compare(a.DomainType, b.DomainType, true);
						if(s != 0)
						{
							return s;
						}
						return string.Compare(a.Name, b.Name, true);
					}
					string b_name = y.ToString();
					return string.Compare(a.Name, b_name, true);

				}
				else
				{
					string a_name = x.ToString();
					if(y is ServerHostInfo)
					{
						ServerHostInfo b = (ServerHostInfo)y;
						return string.Compare(a_name, b.Name, true);
						
					}
					else
					{
						string b_name = y.ToString();
						return string.Compare(a_name, b_name, true);
					}
				}
			}

			public int Compare(ServerHostInfo x, ServerHostInfo y)
			{
				int s = string.Compare(x.DomainType, y.DomainType, true);
				if(s != 0)
				{
					return s;
				}
				return string.Compare(x.Name, y.Name, true);
			}
		}

		private static ServerHostComparer m_Comparer = new ServerHostComparer();
		/// <summary>
		/// The outer key is the domain type and the inner key is the host name. Both lists use the
		/// default string comparer, so lookups are case-sensitive.
		/// </summary>
		private static SortedList<string, SortedList<string, ServerHostInfo>> m_Hosts = new SortedList<string, SortedList<string, ServerHostInfo>>();
		/// <summary>
		/// Filled only by RemoveInvalidHosts and ChangeDomainType, and read by
		/// GetDomainSettingsById.
		/// </summary>
		private static SortedList<string, BaseDomainSettings> m_Domains = new SortedList<string, BaseDomainSettings>();

		// Methods
		private static void InvalidateHosts(string domainType)
		{
			lock (m_Hosts)
			{
				SortedList<string, ServerHostInfo> sl;
				// The indexer throws KeyNotFoundException when domainType has no bucket.
				sl = m_Hosts[domainType];
				if (sl != null)
				{
					// Every host in the bucket is marked invalid, whoever owns it. Writing back
					// through Keys[c] replaces the value without reordering, so index c stays
					// correct.
					for (int c = 0; c < sl.Count; c++)
					{
						ServerHostInfo d;
						d = (ServerHostInfo)sl.Values[c];
						d.Valid = false;
						sl[sl.Keys[c]] = d;
					}
				}
			}
		}
		/// <summary>
		/// Only revalidates an existing entry; an unknown name is ignored.
		/// </summary>
		private static void ValidateHost(string domainType, string name)
		{
			lock (m_Hosts)
			{
				SortedList<string, ServerHostInfo> Hosts;
				ServerHostInfo theDomain;
				if (m_Hosts.TryGetValue(domainType, out Hosts) && Hosts.TryGetValue(name, out theDomain))
				{
					theDomain.Valid = true;
					Hosts[name] = theDomain;
				}
			}
		}
		/// <summary>
		/// Adds a missing host, creating the bucket through AddHost if needed, then marks it valid.
		/// An existing entry keeps the DomainSettings it was created with.
		/// </summary>
		private static void ValidateHost(string domainType, string name, Configuration.BaseDomainSettings domainSettings)
		{
			lock (m_Hosts)
			{
				SortedList<string, ServerHostInfo> Hosts;
				if (m_Hosts.TryGetValue(domainType, out Hosts))
				{
					ServerHostInfo theDomain;
					if (!Hosts.TryGetValue(name, out theDomain))
					{
						theDomain = new ServerHostInfo(name, domainSettings);
						Hosts.Add(name, theDomain);
					}
					theDomain.Valid = true;
					Hosts[name] = theDomain;
				}
				else
				{
					// AddHost takes the m_Hosts lock again. Monitor locks are re-entrant on the
					// same thread, so this does not deadlock.
					AddHost(domainType, name, domainSettings);
				}
			}
		}
		private static void InvalidateHost(string domainType, string name)
		{
			lock (m_Hosts)
			{
				SortedList<string, ServerHostInfo> Hosts;
				ServerHostInfo theDomain;
				if (m_Hosts.TryGetValue(domainType, out Hosts) && Hosts.TryGetValue(name, out theDomain))
				{
					theDomain.Valid = false;
					Hosts[name] = theDomain;
				}
			}
		}
		/// <summary>
		/// Missing names are a no-op, and a bucket left empty stays in m_Hosts.
		/// </summary>
		private static void RemoveHost(string domainType, string name)
		{
			lock (m_Hosts)
			{
				SortedList<string, ServerHostInfo> Hosts;
				if (m_Hosts.TryGetValue(domainType, out Hosts) && Hosts.ContainsKey(name))
				{
					Hosts.Remove(name);
				}
			}
		}
		/// <summary>
		/// An existing entry with the same name is replaced whatever settings owned it, and the new
		/// entry is valid.
		/// </summary>
		private static void AddHost(string domainType, string name, Configuration.BaseDomainSettings domainSettings)
		{
			lock (m_Hosts)
			{
				SortedList<string, ServerHostInfo> Hosts;
				if (!m_Hosts.TryGetValue(domainType, out Hosts))
				{
					Hosts = new SortedList<string, ServerHostInfo>();
					m_Hosts.Add(domainType, Hosts);
				}
				ServerHostInfo theDomain = new ServerHostInfo(name, domainSettings);
				if (Hosts.ContainsKey(name))
				{
					Hosts.Remove(name);
				}
				Hosts.Add(name, theDomain);
			}
		}
		/// <summary>
		/// Only hosts whose owner has the same Key are touched; hosts of other settings in the
		/// bucket keep their flag.
		/// </summary>
		private static void InvalidateHosts(string domainType, Configuration.BaseDomainSettings domainSettings)
		{
			lock (m_Hosts)
			{
				SortedList<string, ServerHostInfo> Hosts;
				if (m_Hosts.TryGetValue(domainType, out Hosts))
				{
					for (int c = 0; c < Hosts.Count; c++)
					{
						ServerHostInfo theDomain;
						theDomain = (ServerHostInfo)Hosts.Values[c];
						if (theDomain.DomainSettings.Key == domainSettings.Key)
						{
							theDomain.Valid = false;
							Hosts[Hosts.Keys[c]] = theDomain;
						}
					}
				}
			}
		}
		private static void ValidateHosts(string domainType, Configuration.BaseDomainSettings domainSettings)
		{
			lock (m_Hosts)
			{
				SortedList<string, ServerHostInfo> Hosts;
				if (m_Hosts.TryGetValue(domainType, out Hosts))
				{
					for (int c = 0; c < Hosts.Count; c++)
					{
						ServerHostInfo theDomain;
						theDomain = (ServerHostInfo)Hosts.Values[c];
						if (theDomain.DomainSettings.Key == domainSettings.Key)
						{
							theDomain.Valid = true;
							Hosts[Hosts.Keys[c]] = theDomain;
						}
					}
				}
			}
		}
		/// <summary>
		/// Names are collected first because removing inside the indexed loop would shift later
		/// entries. Example: this settings owns a, b and c, and only a and c were revalidated. Then
		/// b is removed, remainingVHosts is 2, and the settings is re-added to m_Domains. With no
		/// valid hosts left, or no bucket, the settings is only removed from m_Domains, and
		/// GetDomainSettingsById then returns null.
		/// </summary>
		private static void RemoveInvalidHosts(string domainType, Configuration.BaseDomainSettings domainSettings)
		{
			lock (m_Hosts)
			{
				SortedList<string, ServerHostInfo> Hosts;
				List<string> remove = new List<string>();
				int remainingVHosts = 0;

				if(m_Hosts.TryGetValue(domainType, out Hosts))
				{
					for (int c = 0; c < Hosts.Count; c++)
					{
						ServerHostInfo theDomain = (ServerHostInfo)Hosts.Values[c];
						if(theDomain.DomainSettings.Key == domainSettings.Key)
						{
							if(!theDomain.Valid)
								remove.Add(theDomain.Name);
							else
								remainingVHosts++;
						}
					}

					foreach(string name in remove)
						Hosts.Remove(name);
				}

				// Example: domain type "web" and Key "site1" give "web+site1".
				string key = domainType + "+" + domainSettings.Key;
				if (m_Domains.ContainsKey(key))
					m_Domains.Remove(key);

				if (remainingVHosts > 0)
					m_Domains.Add(key, domainSettings);
			}
		}
		/// <summary>
		/// Does nothing, not even the m_Domains update, unless the old bucket exists. m_Domains.Add
		/// throws ArgumentException if the new key is already present, and newHosts.Add throws if a
		/// moved name already exists in the target bucket.
		/// </summary>
		private static void ChangeDomainType(string oldDomainType, string newDomainType, Configuration.BaseDomainSettings domainSettings)
		{
			lock (m_Hosts)
			{
				SortedList<string, ServerHostInfo> oldHosts;
				List<ServerHostInfo> domains = new List<ServerHostInfo>();
				if (m_Hosts.TryGetValue(oldDomainType, out oldHosts))
				{
					string key = oldDomainType + "+" + domainSettings.Key;
					if (m_Domains.ContainsKey(key))
						m_Domains.Remove(key);

					key = newDomainType + "+" + domainSettings.Key;
					m_Domains.Add(key, domainSettings);

					SortedList<string, ServerHostInfo> newHosts;

					// Matching hosts are gathered before any removal so the indexed loop sees
					// every entry.
					for (int c = 0; c < oldHosts.Count; c++)
					{
						ServerHostInfo theDomain = (ServerHostInfo)oldHosts.Values[c];
						if (theDomain.DomainSettings.Key == domainSettings.Key)
						{
							domains.Add(theDomain);
						}
					}

					if (!m_Hosts.TryGetValue(newDomainType, out newHosts))
					{
						newHosts = new SortedList<string, ServerHostInfo>();
						m_Hosts.Add(newDomainType, newHosts);
					}

					foreach (ServerHostInfo domain in domains)
					{
						oldHosts.Remove(domain.Name);
						newHosts.Add(domain.Name, domain);
					}
				}
			}
		}
		/// <summary>
		/// Returns the entry with the lowest host name in the bucket's key order, whether or not it
		/// is Valid.
		/// </summary>
		public static BaseDomainSettings GetFirstDomainSettings(string domainType)
		{
			lock (m_Hosts)
			{
				SortedList<string, ServerHostInfo> Hosts;
				if (m_Hosts.TryGetValue(domainType, out Hosts) && Hosts.Count > 0)
				{
					return Hosts.Values[0].DomainSettings;
				}
			}
			return null;
		}
		/// <summary>
		/// Ignores the Valid flag, so a host that was invalidated but not yet removed still
		/// resolves.
		/// </summary>
		public static BaseDomainSettings GetDomainSettings(string domainType, string name)
		{
			lock (m_Hosts)
			{
				SortedList<string, ServerHostInfo> Hosts;
				ServerHostInfo theDomain;
				if (m_Hosts.TryGetValue(domainType, out Hosts) && Hosts.TryGetValue(name, out theDomain))
				{
					return theDomain.DomainSettings;
				}
			}
			return null;
		}
		/// <summary>
		/// Only finds settings registered through RemoveInvalidHosts or ChangeDomainType.
		/// </summary>
		public static BaseDomainSettings GetDomainSettingsById(string domainType, string id)
		{
			lock (m_Hosts)
			{
				BaseDomainSettings domain;
				if (m_Domains.TryGetValue(domainType + "+" + id, out domain))
				{
					return domain;
				}
			}
			return null;
		}
		/// <summary>
		/// Tests only whether the name is registered, not its Valid flag.
		/// </summary>
		public static bool IsValidDomain(string domainType, string name)
		{
			lock (m_Hosts)
			{
				SortedList<string, ServerHostInfo> Hosts;
				if (m_Hosts.TryGetValue(domainType, out Hosts))
				{
					return Hosts.ContainsKey(name);
				}
			}
			return false;
		}

		public BaseDomainSettings(string key, string domainType) :
			base(key)
		{
			m_DomainType = domainType;
		}

		public BaseDomainSettings(string key, string domainType, bool autoload) :
			base(key, autoload)
		{
			m_DomainType = domainType;
		}

		/// <summary>
		/// The constructors without a domain type leave m_DomainType null. The first assignment to
		/// DomainType then just stores the value and moves no hosts.
		/// </summary>
		public BaseDomainSettings(string key) :
			base(key)
		{
		}

		public BaseDomainSettings(string key, bool autoload) :
			base(key, autoload)
		{
		}

		public string DomainType
		{
			get
			{
				return m_DomainType;
			}
			set
			{
				// ChangeDomainType runs before the field is updated because it needs the old
				// value. Example: "web" to "api" moves this instance's hosts from bucket "web" to
				// "api" and swaps "web+K" for "api+K" in m_Domains.
				if (m_DomainType != value && m_DomainType != null)
				{
					ChangeDomainType(m_DomainType, value, this);
				}
				m_DomainType = value;
			}
		}
		public bool IsValidDomain(string name)
		{
			return IsValidDomain(m_DomainType, name);
		}
		/// <summary>
		/// These wrappers use m_DomainType as the bucket key, so DomainType must be set first;
		/// SortedList rejects a null key with ArgumentNullException.
		/// </summary>
		public void AddHost(string name)
		{
			AddHost(m_DomainType, name, this);
		}
		public void RemoveHost(string name)
		{
			RemoveHost(m_DomainType, name);
		}
		public void ValidateHost(string name)
		{
			ValidateHost(m_DomainType, name, this);
		}
		public void InvalidateHosts()
		{
			InvalidateHosts(m_DomainType, this);
		}
		public void ValidateHosts()
		{
			ValidateHosts(m_DomainType, this);
		}
		public void RemoveInvalidHosts()
		{
			RemoveInvalidHosts(m_DomainType, this);
		}
	}
}
