using System;
using System.Collections.Generic;
using System.Linq;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Data;

namespace ZalriRex.Dialer
{
    /// <summary>
    /// The contacts of one activity: its contact sources (a DBContactsProvider over the
    /// activity's datasources, each source wrapped in its CachedDataSource), the next contacts to
    /// dial taken from the most profitable source first, and what the dialer learns of a contact
    /// written back to the source it came from (its ContactListId is the source's id).
    /// </summary>
    public class ActContactsManager
    {
        private DialerActivity m_Activity;
        private ActivityEngine m_Engine;
        private DBContactsProvider m_Provider;
        private IMonitoring m_Monitoring;
        private Dictionary<string, bool> m_ProgressiveFound = new Dictionary<string, bool>();

        /// <summary>
        /// The sources take their connection from the activity's datasources (the campaign's
        /// database); connectionProperties is the dialer's own connection.
        /// </summary>
        public ActContactsManager(DialerActivity act, DBConnectionProperties connectionProperties, ActivityEngine engine)
        {
            m_Engine = engine;
            Update(act);
        }

        public IMonitoring Monitoring
        {
            get { return m_Monitoring ?? (m_Monitoring = new NullMonitoring()); }
            set
            {
                m_Monitoring = value;
                if (m_Provider != null && value != null)
                    m_Provider.Monitoring = value;
            }
        }

        /// <summary>
        /// Takes the activity's current sources: the provider is built again when its datasources
        /// changed.
        /// </summary>
        public void Update(DialerActivity act)
        {
            string sources = act.DataSources == null ? null : act.DataSources.OuterXml;
            string current = m_Activity == null || m_Activity.DataSources == null ? null : m_Activity.DataSources.OuterXml;
            m_Activity = act;
            if (m_Provider != null && sources == current)
                return;
            DBContactsProvider old = m_Provider;
            m_Provider = new DBContactsProvider(act.DataSources, act.Media, m_Engine.Settings, act.Id, act.ExtraData, m_Engine.engine.Admin);
            if (m_Monitoring != null)
                m_Provider.Monitoring = m_Monitoring;
            if (old != null)
                old.Dispose();
        }

        /// <summary>The cached sources, most profitable first.</summary>
        private IContactsDataSource[] Sources
        {
            get
            {
                IContactsDataSource[] sources = m_Provider.CachedDataSources;
                Array.Sort(sources);
                Array.Reverse(sources);
                return sources;
            }
        }

        /// <summary>
        /// The raw source a contact came from (the activity's first source for a contact known by
        /// its id only).
        /// </summary>
        private IContactsDataSource Source(string contactListId)
        {
            IContactsDataSource[] sources = m_Provider.DataSources;
            foreach (IContactsDataSource source in sources)
                if (source.Id == contactListId)
                    return source;
            return sources.Length > 0 ? sources[0] : null;
        }

        private Contact[] ToContacts(IContactsDataSource source, ContactInformation[] infos)
        {
            List<Contact> contacts = new List<Contact>();
            if (infos != null)
                foreach (ContactInformation info in infos)
                {
                    if (info == null)
                        continue;
                    info.ContactListId = source.Id;
                    info.ActivityId = m_Activity.Id;
                    contacts.Add(new Contact(m_Engine, info, source.Id));
                }
            return contacts.ToArray();
        }

        /// <summary>
        /// Up to count contacts, taken from the sources in order of profit; skills is the dialing
        /// group's skill signature, for the sources that filter on skills.
        /// </summary>
        private Contact[] Retrieve(int count, Func<IContactsDataSource, int, ContactInformation[]> plain, Func<IContactsDataSource11, int, ContactInformation[]> withSkills)
        {
            List<Contact> contacts = new List<Contact>();
            foreach (IContactsDataSource cached in Sources)
            {
                if (contacts.Count >= count)
                    break;
                IContactsDataSource source = Source(cached.Id);
                IContactsDataSource11 skilled = source as IContactsDataSource11;
                ContactInformation[] infos = skilled != null ? withSkills(skilled, count - contacts.Count) : plain(cached, count - contacts.Count);
                contacts.AddRange(ToContacts(source, infos));
            }
            return contacts.ToArray();
        }

        public Contact[] GetNextContacts(int count, string skills)
        {
            if (count <= 0)
                return new Contact[0];
            return Retrieve(count, (s, n) => s.GetNextContacts(n, m_Activity.Media, m_Activity.Id), (s, n) => s.GetNextContacts(n, m_Activity.Media, m_Activity.Id, skills));
        }

        public Contact[] GetNextProgressiveContacts(int count, string skills)
        {
            if (count <= 0)
                return new Contact[0];
            Contact[] contacts = Retrieve(count, (s, n) => s.GetNextProgressiveContacts(n, m_Activity.Media, m_Activity.Id), (s, n) => s.GetNextProgressiveContacts(n, m_Activity.Media, m_Activity.Id, skills));
            lock (m_ProgressiveFound)
                m_ProgressiveFound[skills ?? string.Empty] = contacts.Length > 0;
            return contacts;
        }

        public Contact[] GetNonTargetedCallbacks(int count, string skills)
        {
            if (count <= 0)
                return new Contact[0];
            return Retrieve(count, (s, n) => s.GetNonTargetedCallbacks(n, m_Activity.Media, m_Activity.Id, false), (s, n) => s.GetNonTargetedCallbacks(n, m_Activity.Media, m_Activity.Id, false, skills));
        }

        /// <summary>
        /// True while the last progressive retrieval for this skill signature found contacts: the
        /// group then serves the activity with locked agents.
        /// </summary>
        public bool ProgressiveDialingNeeded(string skillsSignature)
        {
            bool found;
            lock (m_ProgressiveFound)
                return m_ProgressiveFound.TryGetValue(skillsSignature ?? string.Empty, out found) && found;
        }

        /// <summary>The activity's counts (to call, fresh, callbacks), summed over its sources.</summary>
        public SystemDataInformation GetSystemDataInformation()
        {
            SystemDataInformation total = null;
            foreach (IContactsDataSource source in Sources)
            {
                SystemDataInformation sdi = source.GetSystemDataInformation(m_Activity.Media, m_Activity.Id);
                if (sdi == null)
                    continue;
                if (total == null)
                    total = sdi;
                else
                {
                    total.CampaignTotal += sdi.CampaignTotal;
                    total.CampaignToCall += sdi.CampaignToCall;
                    total.CampaignFresh += sdi.CampaignFresh;
                    total.CampaignCalbacks += sdi.CampaignCalbacks;
                    total.ActTotal += sdi.ActTotal;
                    total.ActToCall += sdi.ActToCall;
                    total.ActFresh += sdi.ActFresh;
                    total.ActCallbacks += sdi.ActCallbacks;
                }
            }
            return total ?? new SystemDataInformation();
        }

        /// <summary>
        /// Runs the settings' DBAction statement on the sources when the activity is among
        /// DBActionActivities (or when that list is empty); null when there is none to run.
        /// </summary>
        public IDictionary<string, int> DBAction()
        {
            IDialerSettings settings = m_Engine.Settings;
            if (settings == null || string.IsNullOrEmpty(settings.DBAction))
                return null;
            if (!string.IsNullOrEmpty(settings.DBActionActivities) && !settings.DBActionActivities.Split(',', ';').Select(a => a.Trim()).Contains(m_Activity.Id))
                return null;
            Dictionary<string, int> result = new Dictionary<string, int>();
            foreach (IContactsDataSource source in m_Provider.DataSources)
            {
                IDictionary<string, int> counts = source.DBAction(settings.DBAction);
                if (counts != null)
                    foreach (KeyValuePair<string, int> count in counts)
                        result[count.Key] = (result.ContainsKey(count.Key) ? result[count.Key] : 0) + count.Value;
            }
            return result;
        }

        /// <summary>
        /// Callbacks whose dial window ended unreached: each source applies the settings' Missed
        /// rule to up to count of them.
        /// </summary>
        public void CheckDateRangeExitedCallbacks(int count)
        {
            DialerSettings.DialerRuleDefinition rule = m_Engine.Settings == null ? null : m_Engine.Settings.MissedRule;
            if (rule == null)
                return;
            foreach (IContactsDataSource source in m_Provider.DataSources)
            {
                switch (rule.Action)
                {
                    case "RETRY_NOT_BEFORE":
                        source.VerifyMissedAndRetryNotBefore(count, rule.StartTime, rule.DialingModeOverride);
                        break;
                    case "RETRY_AT":
                        source.VerifyMissedAndRetryAt(count, rule.StartTime, rule.DialingModeOverride);
                        break;
                    case "DO_NOT_RETRY":
                        source.VerifyMissedAndDoNotRetry(count);
                        break;
                    case "CALLBACK":
                        source.VerifyMissedAndCallback(count, rule.StartTime, rule.DialingModeOverride);
                        break;
                }
            }
        }

        /// <summary>Nothing is kept between dials besides the progressive signatures.</summary>
        public void MemoryCleanup()
        {
            lock (m_ProgressiveFound)
                if (m_ProgressiveFound.Count > 100)
                    m_ProgressiveFound.Clear();
        }

        public void SetContactDialingStatus(string contactListId, string contactId, string activityId, string dialId, DialDisconnectionReason reason, string destination, string originator, int originatorStrategy, int destinationStrategy, int totalDialed, string dialHistory)
        {
            IContactsDataSource source = Source(contactListId);
            IContactsDataSource10 source10 = source as IContactsDataSource10;
            if (source10 != null)
                source10.SetContactDialingStatus(contactId, activityId, dialId, reason, destination, originator, originatorStrategy, destinationStrategy, totalDialed, dialHistory);
            else if (source is IContactsDataSource9)
                ((IContactsDataSource9)source).SetContactDialingStatus(contactId, activityId, dialId, reason, destination, originator, originatorStrategy, destinationStrategy);
            else if (source != null)
                source.SetContactDialingStatus(contactId, activityId, dialId, reason, destination);
        }

        public void SetContactQualification(string contactListId, string contactId, string qualificationId, bool argued, int positive, bool exportable)
        {
            IContactsDataSource source = Source(contactListId);
            if (source is IContactsDataSource2)
                ((IContactsDataSource2)source).SetQualification(contactId, qualificationId, argued, positive, exportable);
            else if (source != null)
                source.SetQualification(contactId, qualificationId);
        }

        public void SuggestCallback(string contactListId, string internalId, string dialId, string agentId, string targetAgentId, string targetActivityId, string previousActivityId, string targetDestination, DateTime startDate, DateTime endDate, int dialingModeOverride, bool increaseDialed, string voicemail, string voicemailResource, string uui)
        {
            IContactsDataSource source = Source(contactListId);
            if (source is IContactsDataSource7)
                ((IContactsDataSource7)source).SuggestNextActionIsCallback(internalId, agentId, targetAgentId, targetActivityId, previousActivityId, targetDestination, startDate, endDate, dialingModeOverride, increaseDialed, voicemail, voicemailResource, uui);
            else if (source is IContactsDataSource6)
                ((IContactsDataSource6)source).SuggestNextActionIsCallback(internalId, agentId, targetAgentId, targetActivityId, previousActivityId, targetDestination, startDate, endDate, dialingModeOverride, increaseDialed, voicemail, voicemailResource);
            else if (source != null)
                source.SuggestNextActionIsCallback(internalId, agentId, targetAgentId, targetActivityId, previousActivityId, targetDestination, startDate, endDate, dialingModeOverride, increaseDialed);
        }

        public void SuggestRetryAt(string contactListId, string internalId, string dialId, ContactState state, DateTime dialStartDate, int dialingModeOverride, string activityChange, bool increaseDialed)
        {
            IContactsDataSource source = Source(contactListId);
            if (source != null)
                source.SuggestNextActionIsRetryAt(internalId, state, dialStartDate, dialingModeOverride, activityChange, increaseDialed);
        }

        public void SuggestRetryNotBefore(string contactListId, string internalId, string dialId, ContactState state, DateTime dialStartDate, int dialingModeOverride, string activityChange, bool increaseDialed)
        {
            IContactsDataSource source = Source(contactListId);
            if (source != null)
                source.SuggestNextActionIsRetryNotBefore(internalId, state, dialStartDate, dialingModeOverride, activityChange, increaseDialed);
        }

        public void SuggestDoNotRetry(string contactListId, string internalId, string dialId, ContactState state, string agentId, bool increaseDialed)
        {
            IContactsDataSource source = Source(contactListId);
            if (source != null)
                source.SuggestNextActionIsDoNotRetry(internalId, state, agentId, increaseDialed);
        }

        public void ActivityChange(string contactListId, string internalId, string dialId, string newActivityId, ContactState state, string handlerActivity, string handler)
        {
            IContactsDataSource source = Source(contactListId);
            if (source != null)
                source.SetNewActivity(internalId, newActivityId, state, handlerActivity, handler);
        }

        public void LockContact(string contactListId, string internalId)
        {
            IContactsDataSource12 source = Source(contactListId) as IContactsDataSource12;
            if (source != null)
                source.LockContacts(new string[] { internalId });
        }

        public void UnlockContact(string contactListId, string internalId)
        {
            IContactsDataSource source = Source(contactListId);
            if (source != null)
                source.UnlockContacts(new string[] { internalId });
        }

        public void SetDialingStarted(string contactListId, string contactId)
        {
            IContactsDataSource5 source = Source(contactListId) as IContactsDataSource5;
            if (source != null)
                source.SetDialingStarted(contactId);
        }

        public void SetContactTerminated(string contactListId, string contactId, string agentId)
        {
            IContactsDataSource5 source = Source(contactListId) as IContactsDataSource5;
            if (source != null)
                source.SetContactTerminated(contactId, agentId);
        }
    }
}
