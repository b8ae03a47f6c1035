/*
 * Holds the Via entries of a message as ViaHeader objects, with index 0 being the first value of
 * the Via IHttpHeader. Each value goes through ViaHeader's parsing constructor. The IList members
 * pass straight to the inner List, so ordering, lookups and index errors follow List<T>.
 */
using System;
using System.Collections.Generic;

using static ZalriRex.ApplicationServer.SipHeaders;

namespace ZalriRex.ApplicationServer
{
    public class ViaHeaderCollection : IList<ViaHeader>
    {
        private List<ViaHeader> m_Collection = new List<ViaHeader>();

        public ViaHeaderCollection()
        {
        }

        public ViaHeaderCollection(IHttpHeader header)
        {
            try
            {
                // ViaHeader's constructor logs and absorbs its own parse errors, so a malformed
                // value still adds an entry with fallback fields. Only a failure reading header
                // itself ends the loop, keeping the entries added so far.
                for (int i = 0; i < header.Count; i++)
                {
                    m_Collection.Add(new ViaHeader(header[i].Value));
                }
            }
            catch (Exception ex)
            {
                Monitoring.Log(ex);
            }
        }

        public static string HeaderName = "Via";
        public static string CompactHeaderName = "v";

        #region IList<ViaHeader> Members

        public int IndexOf(ViaHeader item)
        {
            return m_Collection.IndexOf(item);
        }

        public void Insert(int index, ViaHeader item)
        {
            m_Collection.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            m_Collection.RemoveAt(index);
        }

        public ViaHeader this[int index]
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

        #region ICollection<ViaHeader> Members

        /// <summary>
        /// Parses raw text such as 'SIP/2.0/UDP h:5060;branch=b7' and appends it as the last entry.
        /// </summary>
        public void Add(string headerValue)
        {
            Add(new ViaHeader(headerValue));
        }
        
        public void Add(ViaHeader item)
        {
            m_Collection.Add(item);
        }

        public void Clear()
        {
            m_Collection.Clear();
        }

        public bool Contains(ViaHeader item)
        {
            return m_Collection.Contains(item);
        }

        public void CopyTo(ViaHeader[] array, int arrayIndex)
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

        public bool Remove(ViaHeader item)
        {
            return m_Collection.Remove(item);
        }

        #endregion

        #region IEnumerable<ViaHeader> Members

        public IEnumerator<ViaHeader> GetEnumerator()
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
