/*
 * Holds Record-Route entries as RouteHeader objects in header order. The IHttpHeader constructor
 * parses each header value with RouteHeader's string constructor. Reverse flips the stored order
 * in place, for example to list the recorded hops from the other end. The remaining IList members
 * pass straight to the inner List.
 */
using System;
using System.Collections.Generic;

using static ZalriRex.ApplicationServer.SipHeaders;

namespace ZalriRex.ApplicationServer
{
    public class RecordRouteHeaderCollection : IList<RouteHeader>
    {
        private List<RouteHeader> m_Collection = new List<RouteHeader>();

        public RecordRouteHeaderCollection()
        {
        }

        public RecordRouteHeaderCollection(IHttpHeader header)
        {
            try
            {
                // RouteHeader's string constructor catches its own parse errors, so this catch
                // only sees failures from reading header itself. Such a failure ends the loop and
                // keeps the entries already added.
                for (int i = 0; i < header.Count; i++)
                {
                    m_Collection.Add(new RouteHeader(header[i].Value));
                }
            }
            catch (Exception ex)
            {
                Monitoring.Log(ex);
            }
        }

        public static string HeaderName = "Record-Route";

        /// <summary>
        /// Reverses in place: entries [A, B, C] become [C, B, A]. No copy is made, so an index a
        /// caller holds now points at a different entry.
        /// </summary>
        public void Reverse()
        {
            m_Collection.Reverse();
        }

        #region IList<RouteHeader> Members

        public int IndexOf(RouteHeader item)
        {
            return m_Collection.IndexOf(item);
        }

        public void Insert(int index, RouteHeader item)
        {
            m_Collection.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            m_Collection.RemoveAt(index);
        }

        public RouteHeader this[int index]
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

        #region ICollection<RouteHeader> Members

        /// <summary>
        /// Parses raw text such as '&lt;sip:p1.example;lr&gt;' into a RouteHeader and appends it as
        /// the last entry.
        /// </summary>
        public void Add(string rawString)
        {
            Add(new RouteHeader(rawString));
        }

        public void Add(RouteHeader item)
        {
            m_Collection.Add(item);
        }

        public void Clear()
        {
            m_Collection.Clear();
        }

        public bool Contains(RouteHeader item)
        {
            return m_Collection.Contains(item);
        }

        public void CopyTo(RouteHeader[] array, int arrayIndex)
        {
            m_Collection.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return m_Collection.Count; }
        }

        public bool IsReadOnly
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public bool Remove(RouteHeader item)
        {
            return m_Collection.Remove(item);
        }

        #endregion

        #region IEnumerable<RouteHeader> Members

        public IEnumerator<RouteHeader> GetEnumerator()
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
