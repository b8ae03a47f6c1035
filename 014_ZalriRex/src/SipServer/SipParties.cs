using System;
using System.Collections.Generic;
using System.Collections;
using System.Threading;
using ZalriRex.ApplicationServer;

namespace ZalriRex.SipServer
{
    /// <summary>
    /// Parties are keyed by device, so each device has at most one party, and several call legs on
    /// that device share it.
    /// </summary>
    public class SipParties : IEnumerable<SipParty>
    {
        /// <summary>
        /// Orders parties by ascending SequenceNumber, which gives the join order used by
        /// AppearenceList.
        /// </summary>
        class CtiPartyComparer : IComparer<SipParty>
        {
            public int Compare(SipParty x, SipParty y)
            {
                return x.SequenceNumber.CompareTo(y.SequenceNumber);
            }
        }
        #region - Data Members -

        private Dictionary<Device, SipParty> m_CtiParties = new Dictionary<Device, SipParty>();
        private ReaderWriterLock m_SyncObject = new ReaderWriterLock();

        #endregion

        #region - IEnumerable Interface -

        IEnumerator<SipParty> IEnumerable<SipParty>.GetEnumerator()
        {
            return this.AppearenceList.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.AppearenceList.GetEnumerator();
        }

        #endregion

        #region Appearence List
        public List<SipParty> AppearenceList
        {
            get
            {
                m_SyncObject.LockRead("2081E829-408D-46CD-BE9D-D473804A6E2D" /* DO NOT DELETE OR MODIFY THIS TAG: UA-Core.MRI */, "ZalriRex.SipServer.SipParties");

                List<SipParty> list;
                try
                {
                    list = new List<SipParty>(m_CtiParties.Values);
                }
                finally
                {
                    m_SyncObject.UnlockRead("2081E829-408D-46CD-BE9D-D473804A6E2D" /* DO NOT DELETE OR MODIFY THIS TAG: UA-Core.MRI */);
                }

                // The sort runs on a private copy after the read lock is released, so readers
                // never hold the lock while sorting.
                list.Sort(new CtiPartyComparer());

                return list;
            }   // get
        } 
        #endregion

        #region - Collection Methods -

        public int Count
        {
            get
            {
                return m_CtiParties.Count;
            }
        }

        /// <summary>
        /// Returns true only when a new party is created for the call's device. When the device
        /// already has a party, the call is added to it as another reference and the result is
        /// false.
        /// </summary>
        public bool Add(SipCall sipCall, int sequence)
        {
            SipParty party = null;
            m_SyncObject.LockWrite("1458AD09-1CAA-4A67-BDC0-327A0208935A" /* DO NOT DELETE OR MODIFY THIS TAG: UA-Core.MRI */, "ZalriRex.SipServer.SipParties");

            try
            {
                if (!m_CtiParties.ContainsKey(sipCall.Device))
                {
                    // For a call with no address, the party takes the device's AssociationId as
                    // its address, but only when the InboundAffectAssociationId setting is on.
                    if( sipCall.Core.Settings.InboundAffectAssociationId && string.IsNullOrEmpty(sipCall.Address) && sipCall.Device != null )
                    {
                        m_CtiParties.Add(sipCall.Device, new SipParty(sipCall.Device, sipCall, sequence, sipCall.Device.AssociationId, sipCall.Location));

                    }
                    else
                    m_CtiParties.Add(sipCall.Device, new SipParty(sipCall.Device, sipCall, sequence, sipCall.Address, sipCall.Location));
                    return true;
                }
                party = m_CtiParties[sipCall.Device];

                if (party != null)
                {
                    // Runs under the write lock, so a concurrent Remove cannot drop the party
                    // before the reference is added.
                    party.AddRef(sipCall);
                }
            }
            finally
            {
                m_SyncObject.UnlockWrite("1458AD09-1CAA-4A67-BDC0-327A0208935A" /* DO NOT DELETE OR MODIFY THIS TAG: UA-Core.MRI */);
            }

            return false;
        }
        // call is the call we are searching with, device is the device we want to remove/add for that call
        // a device that already has a party keeps it, and the call stays on its own device
        public void ChangeDevice(SipCall indexCall, Device device)
        {
            m_SyncObject.LockWrite("5DB32F8B-8F5F-4631-A2EB-ZB53E4D9654F" /* DO NOT DELETE OR MODIFY THIS TAG: UA-Core.MRI */, "ZalriRex.SipServer.SipParties");

            try
            {
                if (indexCall != null && m_CtiParties.ContainsKey(indexCall.Device) && !m_CtiParties.ContainsKey(device))
                {
                    SipParty party = m_CtiParties[indexCall.Device];
                    // The entry must be removed while the old device is still the key. Once
                    // ChangeDevice runs, indexCall.Device returns the new device.
                    m_CtiParties.Remove(indexCall.Device);
                    indexCall.ChangeDevice(device);
                    party.ChangeDevice(device);
                    // Adds the party back under indexCall's device after the change, so the lookup
                    // key matches the party's new device.
                    m_CtiParties.Add(indexCall.Device, party);
                }   // if
            }
            finally
            {
                m_SyncObject.UnlockWrite("5DB32F8B-8F5F-4631-A2EB-ZB53E4D9654F" /* DO NOT DELETE OR MODIFY THIS TAG: UA-Core.MRI */);
            }
        }

        /// <summary>
        /// Throws ArgumentException when the call's device has no party, so callers must only
        /// remove calls they added.
        /// </summary>
        public bool Remove(SipCall sipCall)
        {
            m_SyncObject.LockWrite("AF95851E-FA90-479C-8E0E-4E733707A86E" /* DO NOT DELETE OR MODIFY THIS TAG: UA-Core.MRI */, "ZalriRex.SipServer.SipParties");

            try
            {
                if (m_CtiParties.ContainsKey(sipCall.Device))
                {
                    // Release returns the number of references still held. The party stays listed
                    // while other legs on the same device remain, and it is dropped only when the
                    // count reaches zero.
                    if (m_CtiParties[sipCall.Device].Release(sipCall) == 0)
                    {
                        m_CtiParties.Remove(sipCall.Device);
                        return true;
                    }


                }
                else
                {
                    throw new ArgumentException();
                }
            }
            finally
            {
                m_SyncObject.UnlockWrite("AF95851E-FA90-479C-8E0E-4E733707A86E" /* DO NOT DELETE OR MODIFY THIS TAG: UA-Core.MRI */);
            }

            return false;
        }
        public SipParty this[SipCall indexCall]
        {
            get
            {
                m_SyncObject.LockRead("5DB32F8B-8F5F-4631-A2EB-AB53E4D9654F" /* DO NOT DELETE OR MODIFY THIS TAG: UA-Core.MRI */, "ZalriRex.SipServer.SipParties");

                try
                {
                    if (indexCall != null && m_CtiParties.ContainsKey(indexCall.Device))
                    {
                        return m_CtiParties[indexCall.Device];
                    }

                    return null;
                }
                finally
                {
                    m_SyncObject.UnlockRead("5DB32F8B-8F5F-4631-A2EB-AB53E4D9654F" /* DO NOT DELETE OR MODIFY THIS TAG: UA-Core.MRI */);
                }
            }
        }

        #endregion

        #region - Party Methods -

        /// <summary>
        /// Returns the first call in the enumeration order of calls whose party address equals
        /// address, or null when no call matches. Null calls and parties without an address are
        /// skipped.
        /// </summary>
        public SipCall Test(IEnumerable<SipCall> calls, string address)
        {
            m_SyncObject.LockRead("E9348550-0E56-4092-B8DA-5918B659F0A5" /* DO NOT DELETE OR MODIFY THIS TAG: UA-Core.MRI */, "ZalriRex.SipServer.SipParties");

            try
            {
                foreach( SipCall call in calls )
                {
                    if (call != null && m_CtiParties.ContainsKey(call.Device) && m_CtiParties[call.Device] != null && m_CtiParties[call.Device].Address != null)
                    {
                        if (m_CtiParties[call.Device].Address.Equals(address))
                            return call;
                    }
                }
            }
            finally
            {
                m_SyncObject.UnlockRead("E9348550-0E56-4092-B8DA-5918B659F0A5" /* DO NOT DELETE OR MODIFY THIS TAG: UA-Core.MRI */);
            }

            return null;
        }

        public PartyState SipCallStateChanged(SipCall call)
        {
            SipParty party = null;
            party = this[call];

            if (party != null)
                return party.SipCallStateChanged(call);

            // A call with no party is reported as Idle, so state changes for unknown calls are not
            // an error.
            return PartyState.Idle;
        }

        #endregion

        #region - DTMF Methods -

        public void ProcessDtmf(SipCall call, byte[] dtmf)
        {
            SipParty party = null;
            party = this[call];

            if (party != null)
                party.ProcessDtmf(call, dtmf);
        }
        #endregion
        public SipParty[] ToArray(bool showHidden)
        {
            List<SipParty> items = this.AppearenceList;

            for (int i = 0; i < items.Count; i++)
            {
                // Stepping i back rechecks the item that moved into the removed slot, so adjacent
                // hidden parties are all removed.
                if (items[i].Hidden && !showHidden) { items.RemoveAt(i); i--; }
            }
            SipParty[] result = new SipParty[items.Count];
            items.CopyTo(result);
            return result;
        }
    }
}
