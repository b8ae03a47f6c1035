using System.Collections.Generic;
using System;

namespace ZalriRex.ApplicationServer
{
    /// <summary>Base de domaine</summary>
    public class BaseDomain : System.MarshalByRefObject, IDomain
    {
        /// <summary>identifiant du domaine</summary>
        public string DomainId { get; private set; }

        /// <summary>
        /// Attributes are kept sorted by key, and key comparison is case-sensitive.
        /// </summary>
        SortedList<string,object> m_Data = new SortedList<string,object>();
        public BaseDomain(string id)
        {
            DomainId = id;
        }

        private BaseDomain()
        {
        }

        /// <summary>ajoute un attribut au domaine</summary>
        public void Add(string key, object value)
        {
            // Adding an existing key throws; use the indexer to overwrite.
            m_Data.Add(key, value);
        }

        /// <summary>supprime un attribut du domaine</summary>
        public void Remove(string key)
        {
            // Removing a missing key does nothing.
            m_Data.Remove(key);
        }

        /// <summary>valeur de l'attribut</summary>
        public object this[string key] { get { object val; m_Data.TryGetValue(key, out val); return val; } set { m_Data[key] = value; } }
    }
}
