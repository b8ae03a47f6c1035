/*
 * Keeps the Contact header entries of a message as an ordered list of ContactHeader objects. The
 * IHttpHeader constructor turns each value of a multi-valued header into one entry, keeping their
 * order. The IList members pass straight through to the inner List, so ordering, lookups and index
 * errors follow List<T>.
 */
using System;
using System.Collections.Generic;

using static ZalriRex.ApplicationServer.SipHeaders;

namespace ZalriRex.ApplicationServer
{
    public class ContactHeaderCollection : IList<ContactHeader>
    {
        private List<ContactHeader> m_Collection = new List<ContactHeader>();

        public ContactHeaderCollection()
        {
        }

        public ContactHeaderCollection(IHttpHeader header)
        {
            try
            {
                // If any step throws, the loop ends there. Entries already added stay, and the
                // later values are dropped once the error is logged.
                for (int i = 0; i < header.Count; i++)
                {
                    m_Collection.Add(new ContactHeader(header[i].Value));
                }
            }
            catch (Exception ex)
            {
                Monitoring.Log(ex);
            }
        }

        public static string HeaderName = "Contact";
        public static string CompactHeaderName = "m";

        #region IList<ContactHeader> Members

        public int IndexOf(ContactHeader item)
        {
            return m_Collection.IndexOf(item);
        }

        public void Insert(int index, ContactHeader item)
        {
            m_Collection.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            m_Collection.RemoveAt(index);
        }

        public ContactHeader this[int index]
        {
            get
            {
                return m_Collection[index];
            }
            set
            {
                m_Collection[index] = value;
            }
        }

        #endregion

        #region ICollection<ContactHeader> Members

        /// <summary>
        /// Convenience overload that parses the raw text into a ContactHeader and appends it at the
        /// end.
        /// </summary>
        public void Add(string headerValue)
        {
            Add(new ContactHeader(headerValue));
        }

        public void Add(ContactHeader item)
        {
            m_Collection.Add(item);
        }

        public void Clear()
        {
            m_Collection.Clear();
        }

        public bool Contains(ContactHeader item)
        {
            return m_Collection.Contains(item);
        }

        public void CopyTo(ContactHeader[] array, int arrayIndex)
        {
            m_Collection.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return m_Collection.Count; }
        }

        /// <summary>
        /// Always false: Add, Insert, Remove, Clear and the indexer all change the list.
        /// </summary>
        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(ContactHeader item)
        {
            return m_Collection.Remove(item);
        }

        #endregion

        #region IEnumerable<ContactHeader> Members

        public IEnumerator<ContactHeader> GetEnumerator()
        {
            return m_Collection.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return m_Collection.GetEnumerator();
        }

        #endregion
    }
}
