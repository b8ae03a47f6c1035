/*
 * Keeps one process-wide table of named domains. GetDomain returns the registered domain for a
 * key, or, when given a type, creates one by calling that type's constructor with the key and
 * registers it. BaseDomain is the default type and is a plain string-keyed object store.
 */
using System;
using System.Collections.Generic;

namespace ZalriRex.ApplicationServer
{
	#region Domains

	/// <summary>
	/// Static class to return global domains. 
	/// </summary>
	public static class Domains
	{
		/// <summary>
		/// The lock makes lookup and insert one step, so concurrent callers for the same key share
		/// one instance. A failing constructor or a type that is not an IDomain yields null and
		/// registers nothing.
		/// </summary>
		public static IDomain GetDomain(string key, Type typeToAdd)
		{
			IDomain domain;
			lock (m_Domains)
			{
				if (!m_Domains.TryGetValue(key, out domain))
				{
					if (typeToAdd != null)
					{
						try
						{
							if ((domain = Activator.CreateInstance(typeToAdd, key) as IDomain) != null)
							{
								m_Domains.Add(key, domain);
							}
						}
						catch
						{
						}
					}
				}

				return domain;
			}
		}

		public static IDomain GetDomain(string key, bool addIfNeeded)
		{
			return GetDomain(key, addIfNeeded ? typeof(BaseDomain) : null);
		}
		public static IDomain GetDomain(string key)
		{
			return GetDomain(key, null);
		}

		private static readonly SortedList<string, IDomain> m_Domains = new SortedList<string, IDomain>();
	}

	public class BaseDomain : MarshalByRefObject, IDomain
	{
		private string m_DomainId;
		private SortedList<string, object> m_Data = new SortedList<string, object>();

		public BaseDomain(string id)
		{
			DomainId = id;
		}

		private BaseDomain()
		{}

		public String DomainId
		{
			get
			{
				return m_DomainId;
			}
			private set
			{
				m_DomainId = value;
			}
		}

		#region IDomain Members

		public void Add(string key, object value)
		{
			// Add throws on a duplicate key, the indexer setter overwrites, and the getter returns
			// null when the key is absent.
			m_Data.Add(key, value);
		}

		public void Remove(string key)
		{
			m_Data.Remove(key);
		}

		public object this[string key]
		{
			get
			{
				object v;
				m_Data.TryGetValue(key, out v);
				return v;
			}
			set
			{
				m_Data[key] = value;
			}
		}

		#endregion
	}

	#endregion
}
