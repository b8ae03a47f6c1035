/*
 * Keeps a process-wide table of domains keyed by name and creates and registers one on first
 * request when a type is given. Every access takes a lock on the table, so concurrent first
 * requests for a key create one domain.
 */
using System;
using System.Collections.Generic;
using Belnolia.Cryptography;

namespace ZalriRex.ApplicationServer
{
    /// <summary>manager de domaine</summary>
    static public class Domains
    {
        static SortedList<string,IDomain> m_Domains = new SortedList<string,IDomain>();
        
        /// <summary>obtient un domaine éventuellement créé depuis un type de base</summary>
        static public IDomain GetDomain(string key, Type typeToAdd)
        {
            lock (m_Domains)
            {
                IDomain domain;
                // Creation happens only when the key is absent and a type is given. The type needs
                // a public constructor taking the key string.
                if (!m_Domains.TryGetValue(key, out domain) && typeToAdd!=null)
                {
                    try {
                        domain = Activator.CreateInstance(typeToAdd, new object[] {key}) as IDomain;
                        domain.Add("EncryptionService", EncryptionService.Create(key, true));
                        if (domain != null)
                            m_Domains.Add(key, domain);
                    }
                    catch { }
                }
                // Exceptions during creation are caught above, and whatever domain holds at that
                // point is returned.
                return domain;
            }
        }
        /// <summary>obtient un domaine</summary>
        static public IDomain GetDomain(string key, bool addIfNeeded) { return GetDomain(key, addIfNeeded ? typeof(BaseDomain) : null); }
        /// <summary>obtient un domaine</summary>
        static public IDomain GetDomain(string key) { return GetDomain(key, null); }
    }
}
