/*
 * Defines an immutable record that pairs a destination field name with its meaning, value and
 * sequence, and a wrapper around an IContactsDataSource. Every interface member of the wrapper
 * except Dispose passes straight through to the wrapped source, so identity, comparison,
 * monitoring and connection settings all live on that source. Beyond that, the wrapper keeps only
 * a media type, an activity id and a list of contacts with a target size. A private loop tops that
 * list up from the wrapped source's GetNextContacts for the wrapper's media and activity. Dispose
 * hands each listed contact id back through the wrapped source's UnlockContacts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml;
using ZalriRex;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Tools;
using ZalriRex.Tools.Threading;

namespace ZalriRex.Dialer {
    public class ContactDestinationField {

        /// <summary>
        /// The parameter order is name, meaning, value, sequence; the fields are set once here and
        /// exposed only through getters, so an instance never changes after construction.
        /// </summary>
        public ContactDestinationField(string name, DestinationFieldMeaning meaning, int value, int sequence) {
            m_Name = name; 
            m_Meaning = meaning;
            m_Sequence = sequence;
            m_Value = value;
        }

        public DestinationFieldMeaning Meaning { get { return m_Meaning; } }
        public int Value { get { return m_Value; } }
        public int Sequence { get { return m_Sequence; } }
        public string Name { get { return m_Name; } }

        string m_Name;
        DestinationFieldMeaning m_Meaning;
        int m_Value;
        int m_Sequence;

    }


    /// <summary>
    /// This class wraps a data source and forwards all calls to it. It can keep a cache
    /// of selected contacts, which are unlocked again when the source is disposed.
    /// </summary>
    public class CachedDataSource : IContactsDataSource, IDisposable, IComparable {

        public CachedDataSource(IContactsDataSource baseDataSource, MediaType media, string activityId) {
            // The wrapped source's Id is read at construction, so the source must already be
            // initialized, and a null baseDataSource throws here rather than on first use.
            m_ContextTrace = string.Format("CachedContactsProvider({0})", baseDataSource.Id);
            m_Media = media;
            // With a target of zero, FillCache finds no shortfall and requests nothing from the
            // wrapped source.
            this.m_TargetCacheSize = 0;
            this.m_BaseDataSource = baseDataSource;
            m_ActivityId = activityId;
        }

        /// <summary>
        /// The loop keeps running for as long as owner.Wait(50) returns true. On each pass it asks
        /// the wrapped source only for the gap between the target and the current cache size.
        /// </summary>
        private void FillCache(ControlledThread owner) {
            ContactInformation[] items = null;

            while (owner.Wait(50)) {
                if (m_Cache.Count < m_TargetCacheSize) {
                    // The request covers only the shortfall; with a target of 10 and 4 cached
                    // contacts, 6 are requested for the wrapper's own media and activity rather
                    // than a caller's.
                    items = m_BaseDataSource.GetNextContacts(m_TargetCacheSize - m_Cache.Count, m_Media, m_ActivityId);
                    
                    // The lock covers only the appends, so other code that takes the same lock on
                    // m_Cache sees whole batches added.
                    lock (m_Cache) {
                        
                        for (int i = 0; i < items.Length; i++) {

                            // Null slots in the returned array are skipped, so the cache can grow
                            // by fewer contacts than were requested.
                            if (items[i] != null) {
                                m_Cache.Add(items[i]);
                            }
                        }
                    }
                }
            }
        }


        public string Id {
            get {
                return m_BaseDataSource.Id;
            }
        }

        public int ExpectedProfit {
            get {
                return m_BaseDataSource.ExpectedProfit;
            }
        }


        public int MaxConsecutiveEndDetections {
            get {
                return m_BaseDataSource.MaxConsecutiveEndDetections;
            }
            set {
                m_BaseDataSource.MaxConsecutiveEndDetections = value;
            }
        }

        public int MaxRetrievalSkipped {
            get {
                return m_BaseDataSource.MaxRetrievalSkipped;
            }
            set {
                m_BaseDataSource.MaxRetrievalSkipped = value;
            }
        }


        public bool UseConnectionPool {
            get {
                return m_BaseDataSource.UseConnectionPool;
            }
            set {
                m_BaseDataSource.UseConnectionPool = value;
            }
        }


        public IMonitoring Monitoring {
            get {
                return m_BaseDataSource.Monitoring;
            }
            set {
                m_BaseDataSource.Monitoring = value;
            }
        }

        public void Initialize(string id, string connection, string dataSource, XmlNodeList configuration, NameValueCollection extraData) {
            m_BaseDataSource.Initialize(id, connection, dataSource, configuration, extraData);
        }

        /// <summary>
        /// Each cached contact is unlocked with its own one-element array. Any exception from the
        /// wrapped source is discarded and ends the loop. The cache list is not cleared afterwards.
        /// </summary>
        public void Dispose() {
            
            try {
                for (int i = 0; i < m_Cache.Count; i++) {
                    m_BaseDataSource.UnlockContacts(new string[] { m_Cache[i].ContactId });
                }
            } catch {
            }
        }


        public int CompareTo(object obj) {
            // Comparison is delegated entirely to the wrapped source, which must implement
            // IComparable or the cast throws InvalidCastException; obj is passed unchanged, so it
            // is compared against the inner source, not against this wrapper.
            return ((IComparable)m_BaseDataSource).CompareTo(obj);
        }

        public void SetNewActivity(string contactId, string newActivityId, ZalriRex.ContactState state, string handlerActivity, string handler) {
            m_BaseDataSource.SetNewActivity(contactId, newActivityId, state, handlerActivity, handler);
        }

        public ContactInformation GetContact(string contactId) {
            return m_BaseDataSource.GetContact(contactId);
        }

        public ContactInformation GetContact(string contactId, string customerId) {
            return m_BaseDataSource.GetContact(contactId, customerId);
        }

        /// <summary>
        /// Calls go straight to the wrapped source and never draw from m_Cache, so cached contacts
        /// are not handed out through this method.
        /// </summary>
        public ContactInformation[] GetNextContacts(int count, MediaType media, string currentActivity) {
            return m_BaseDataSource.GetNextContacts(count, media, currentActivity);
        }

        public ContactInformation[] GetNextProgressiveContacts(int count, MediaType media, string currentActivity) {
            return m_BaseDataSource.GetNextProgressiveContacts(count, media, currentActivity);
        }

        public ContactInformation[] GetNonTargetedCallbacks(int count, MediaType media, string currentActivity, bool needDialingModeOverride) {
            return m_BaseDataSource.GetNonTargetedCallbacks(count, media, currentActivity, needDialingModeOverride);
        }


        public ContactInformation[] GetTargetedCallbacks(MediaType media, string currentActivity) {
            return m_BaseDataSource.GetTargetedCallbacks(media, currentActivity);
        }

        public SystemDataInformation GetSystemDataInformation(MediaType media, string activity) {
            return m_BaseDataSource.GetSystemDataInformation(media, activity);
        }

        public IDictionary<string, int> DBAction(string toExecute) {
            return m_BaseDataSource.DBAction(toExecute);
        }

        public void SetContactDialingStatus(string internalId, string activity, string contactId, DialDisconnectionReason disconnectReason, string destination) {
            m_BaseDataSource.SetContactDialingStatus(internalId, activity, contactId, disconnectReason, destination);
        }


        public void SuggestNextActionIsCallback(string contactId, string agentId, string targetHandler, string targetActivity, string previousActivity, string targetDestination, DateTime dialStartDate, DateTime dialEndDate, int dialingModeOverride, bool increaseDialed) {
            m_BaseDataSource.SuggestNextActionIsCallback(contactId, agentId, targetHandler, targetActivity, previousActivity, targetDestination, dialStartDate, dialEndDate, dialingModeOverride, increaseDialed);
        }


        public void SuggestNextActionIsRetryAt(string contactId, ContactState state, DateTime dialStartDate, int dialingModeOverride, string activityChange, bool increaseDialed) {
            m_BaseDataSource.SuggestNextActionIsRetryAt(contactId, state, dialStartDate, dialingModeOverride, activityChange, increaseDialed);
        }


        public void SuggestNextActionIsRetryNotBefore(string contactId, ContactState state, DateTime dialStartDate, int dialingModeOverride, string activityChange, bool increaseDialed) {
            m_BaseDataSource.SuggestNextActionIsRetryNotBefore(contactId, state, dialStartDate, dialingModeOverride, activityChange, increaseDialed);
        }

        public void SuggestNextActionIsDoNotRetry(string contactId, ContactState state, string agentId, bool increaseDialed) {
            m_BaseDataSource.SuggestNextActionIsDoNotRetry(contactId, state, agentId, increaseDialed);
        }

        public void UnlockContacts(string[] ids) {
            m_BaseDataSource.UnlockContacts(ids);
        }

        public void SetQualification(string contactId, string qualifictaionId) {
            m_BaseDataSource.SetQualification(contactId, qualifictaionId);
        }


        public void VerifyMissedAndRetryNotBefore(int count, int delayInMinutes, int dialingModeOverride) {
            m_BaseDataSource.VerifyMissedAndRetryNotBefore(count, delayInMinutes, dialingModeOverride);
        }

        public void VerifyMissedAndRetryAt(int count, int delayInMinutes, int dialingModeOverride) {
            m_BaseDataSource.VerifyMissedAndRetryAt(count, delayInMinutes, dialingModeOverride);
        }


        public void VerifyMissedAndDoNotRetry(int count) {
            m_BaseDataSource.VerifyMissedAndDoNotRetry(count);
        }


        public void VerifyMissedAndCallback(int count, int delayInMinutes, int dialingModeOverride) {
            m_BaseDataSource.VerifyMissedAndCallback(count, delayInMinutes, dialingModeOverride);
        }

        IContactsDataSource m_BaseDataSource;
        int m_TargetCacheSize;
        MediaType m_Media;
        string m_ActivityId;
        /// <summary>
        /// Serves both as the cache and as the lock object FillCache uses around its appends.
        /// </summary>
        List<ContactInformation> m_Cache = new List<ContactInformation>();
        string m_ContextTrace;

    }


}
