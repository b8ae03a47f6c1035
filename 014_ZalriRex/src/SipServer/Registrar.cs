/*
 * Stores, for each address of record, a list of contact bindings with expiry times, alongside a
 * parallel list of strings that enumeration returns. The two lists are index-aligned: Clone reads
 * m_strBindings at each binding index, so any change through Bindings or StrBindings must keep
 * both lists the same length and order. SipRegistrationBinding records a contact's last Call-ID,
 * CSeq, expiry and instance id, and points back to its registration.
 * SipRegistrationBindingComparer orders bindings by their expiry time.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace ZalriRex.SipServer {
    public class SipRegistration : ICloneable, ZalriRex.ApplicationServer.IRegistration, IEnumerable<string>, IEnumerable
    {
        private string m_AddressOfRecord;
        private List<SipRegistrationBinding> m_Bindings = new List<SipRegistrationBinding>();
        private List<string> m_strBindings = new List<string>();
        public SipRegistration(string key)
        {
            m_AddressOfRecord = key;
        }
        
        public object Clone()
        {
            // Each binding is rebuilt with the clone as its registration, so the clone's bindings
            // do not point back at the original registration.
            SipRegistration registration = new SipRegistration(m_AddressOfRecord);
            for (int i=0; i<m_Bindings.Count; i++)
            {
                registration.m_Bindings.Add(new SipRegistrationBinding(m_Bindings[i], registration));
                registration.m_strBindings.Add(m_strBindings[i]);
            }
            return registration;
        }

        public string AddressOfRecord
        {
            get
            {
                return m_AddressOfRecord;
            }
        }
        public string this[int index]
        {
            get
            {
                // The indexer formats the binding's address, whereas enumeration yields the
                // separately stored strings from m_strBindings.
                return this.m_Bindings[index].m_Address.ToString();
            }
        }
        public int Count
        {
            get { return this.m_Bindings.Count; }
        }
        internal List<SipRegistrationBinding> Bindings
        {
            get { return this.m_Bindings; }
        }
        internal List<string> StrBindings
        {
            get { return this.m_strBindings; }
        }

        public IEnumerator<string> GetEnumerator()
        {
            return this.m_strBindings.GetEnumerator();
        }

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.m_strBindings.GetEnumerator();
        }

        #endregion
    }

    public class SipRegistrationBinding
    {
        public ZalriRex.ApplicationServer.SipURI m_Address;
        public string m_LastCallID;
        public int m_LastCSeq;
        public int m_Expires;
        public DateTime m_ExpiresAt;
        public SipRegistration m_Registration;
        public string m_InstanceId;

        /// <summary>
        /// Copies every field from copyfrom except the registration, which is taken from the
        /// argument; m_ExpiresAt is copied as is, not recomputed from m_Expires.
        /// </summary>
        public SipRegistrationBinding(SipRegistrationBinding copyfrom, SipRegistration registration)
        {
            this.m_Address = copyfrom.m_Address;
            this.m_LastCallID = copyfrom.m_LastCallID;
            this.m_LastCSeq = copyfrom.m_LastCSeq;
            this.m_Expires = copyfrom.m_Expires;
            this.m_ExpiresAt = copyfrom.m_ExpiresAt;
            this.m_InstanceId = copyfrom.m_InstanceId;
            this.m_Registration = registration;
        }
        public SipRegistrationBinding(ZalriRex.ApplicationServer.SipURI address, string callID, int CSeq, int expires, string instanceId, SipRegistration registration)
        {
            this.m_Address = address;
            this.m_LastCallID = callID;
            this.m_LastCSeq = CSeq;
            this.m_Expires = expires;
            // Expiry is local time now plus expires seconds; for example, expires 3600 at 10:00:00
            // gives 11:00:00, and expires 0 gives a binding that is already due.
            this.m_ExpiresAt = DateTime.Now.AddSeconds(expires);
            this.m_InstanceId = instanceId;
            this.m_Registration = registration;
        }
        /// <summary>
        /// Refreshes the Call-ID, CSeq and expiry but keeps the address and instance id, and the
        /// expiry is measured again from the current time.
        /// </summary>
        public void Update(string callID, int CSeq, int expires)
        {
            this.m_LastCallID = callID;
            this.m_LastCSeq = CSeq;
            this.m_Expires = expires;
            this.m_ExpiresAt = DateTime.Now.AddSeconds(expires);
        }
    }

    public class SipRegistrationBindingComparer : IComparer<SipRegistrationBinding>
    {
        public SipRegistrationBindingComparer()
        {
        }

        /// <summary>
        /// If either argument is null, -1 is returned whatever the order of the arguments.
        /// </summary>
        public int Compare(SipRegistrationBinding x, SipRegistrationBinding y)
        {
            /* Since this list is sorted by expiration, and we are removing the registrations that expire first, if we have the same expiration
             * then it doens't matter which ones are removed first */
            if (x == null || y == null) return -1;
            // An earlier m_ExpiresAt sorts first, for example 10:00 before 11:00, and equal times
            // compare as 0.
            return x.m_ExpiresAt.CompareTo(y.m_ExpiresAt);
        }
    }
}
