/*
 * Reads and updates Salesforce CampaignMember records through the partner SOAP API, so a dialer
 * can pull contacts to call and write call outcomes back. Initialize takes the campaign id,
 * credentials and field API names from configuration. Each method that talks to the service first
 * calls ResetPartnerApi, which logs in only when no session is held, and a SoapException clears
 * that session so the next call logs in again. The fetch methods query eligible members and turn
 * each row into a ContactInformation with up to three voice destinations; GetContact and
 * GetNextContacts then set each fetched row's status to "Excluded" so it is not fetched again,
 * while the SuggestNextAction, status and qualification methods rewrite priority, status, dial
 * start date and optional description fields on the same records. SetDialingStarted,
 * SetQualification and SetContactTerminated share m_History, so a Task created when dialing starts
 * can be completed later with its duration and result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalriRex;
using System.Xml;
using System.Collections.Specialized;
using ZalriRex.Dialer;
using System.Collections.Concurrent;
using ZalriRex.Admin;
using ZalriRex.ApplicationServer.Diagnostics;
using System.Web.Services.Protocols;
using SFS = SFContactsProvider.SFS;

namespace ZalriRex.Dialer
{
    /// <summary>
    /// One instance serves one campaign with one login session. The profit slots, the end-detection
    /// counters and m_History live on the instance and are shared by all of its calls.
    /// </summary>
    public class SFContactsProvider : IContactsDataSource5
    {
        /// <summary>
        /// Provider id given to Initialize. It is exposed through Id and is also embedded in
        /// m_ContextTrace.
        /// </summary>
        string m_Id;
        /// <summary>
        /// Login endpoint URL. ResetPartnerApi points the proxy at it only for the login call, then
        /// moves the proxy to the server URL that login returns; this field itself keeps the login
        /// URL.
        /// </summary>
        string m_Connection;
        string m_DataSource;
        /// <summary>
        /// Raw configuration nodes as passed to Initialize, kept after the Credentials and Fields
        /// nodes have been read from them.
        /// </summary>
        protected XmlNodeList m_Configuration = null;

        /// <summary>
        /// Logged-in service proxy; null means no session. ResetPartnerApi builds one on demand,
        /// and every SoapException handler in this class sets it back to null so the next call logs
        /// in afresh.
        /// </summary>
        SFS.SforceService m_PartnerApi = null;

        /// <summary>
        /// Filled from the Credentials node's Login and Password attributes. If the node or an
        /// attribute is missing they stay null, and the login is attempted with whatever is there.
        /// </summary>
        string m_Login = null;
        string m_Password = null;
        /// <summary>
        /// Campaign id, taken from Initialize's dataSource argument. When it is null or empty,
        /// GetContact returns null and the list-fetching methods return empty arrays without
        /// contacting the service.
        /// </summary>
        string m_SFCampaignId = null;

        /// <summary>
        /// Default API names of the custom fields on CampaignMember; the matching attribute of the
        /// Fields configuration node can replace any of them. They are written into SOQL text and
        /// used as element names in updates, so each must name a real field on the record.
        /// </summary>
        string m_FieldPriorityField = "belnolia__Dialer_priority__c";
        string m_FieldStatus = "belnolia__Dialer_status__c";
        string m_FieldTargetDestination = "belnolia__Dialer_target_destination__c";
        string m_FieldTargetHandler = "belnolia__Dialer_target_handler__c";
        string m_FieldDialStartDate = "belnolia__Dial_start_date__c";
        string m_FieldLastContactId = "belnolia__Last_contact_id__c";
        string m_FieldLastDialStatus = "belnolia__Last_dial_status__c";
        string m_FieldLastDialerTry = "belnolia__Last_dialer_try__c";
        /// <summary>
        /// Optional fields with no default. While a name is null or empty, the methods that would
        /// write agent, activity or qualification ids and descriptions leave that element out of
        /// the update.
        /// </summary>
        string m_FieldLastAgentId = null;
        string m_FieldLastAgentDescription = null;
        string m_FieldLastActivityId = null;
        string m_FieldLastActivityDescription = null;
        string m_FieldLastQualificationId = null;
        string m_FieldLastQualificationDescription = null;

        /// <summary>
        /// Ring buffer of the last five profits written through LastProfit.
        /// m_LastExpectedProfitIndex is the next slot to write, and the flag turns true after the
        /// first full pass, so ExpectedProfit divides by five from then on.
        /// </summary>
        private int[] m_LastExpectedProfits = new int[5];
        private int m_LastExpectedProfitIndex = 0;
        private bool m_LastExpectedProfitsInitialized = false;

        /// <summary>
        /// Counts GetNextContacts queries whose result or record array came back null. It is
        /// cleared as soon as a call returns any contact.
        /// </summary>
        private int m_ConsecutiveEndDetections = 0;
        /// <summary>
        /// Threshold for m_ConsecutiveEndDetections. Once it is reached, GetNextContacts skips up
        /// to m_MaxSkipCount calls in a row before querying again; a value of zero or less turns
        /// the skipping off.
        /// </summary>
        private int m_MaxConsecutiveEndDetection = 100;
        /// <summary>
        /// Calls skipped since the last real query. With the defaults, after 100 empty queries the
        /// next five calls return at once and the sixth queries. If that query is empty too, the
        /// counter reaches 101 and five more calls are skipped, so a dry campaign is queried once
        /// per six calls.
        /// </summary>
        private int m_SkipCount = 0;
        private int m_MaxSkipCount = 5;

        /// <summary>
        /// Set only by the six-argument Initialize. It is used to look up display texts and
        /// descriptions for agents, activities and qualifications. Where a lookup sits in an empty
        /// catch, a null admin just leaves the field text empty.
        /// </summary>
        private ZalriRex.Admin.AdminAccess m_Admin = null;

        private bool m_UseConnectionPool = true;
        /// <summary>
        /// Trace context "ContactsProvider(&lt;id&gt;)", set by Initialize and passed to every log
        /// call; it is null before Initialize runs.
        /// </summary>
        private string m_ContextTrace = null;

        private ZalriRex.ApplicationServer.Diagnostics.IMonitoring m_Monitoring = null;

        private int m_MaxDials = 1;

        /// <summary>
        /// Dial history keyed by CampaignMember id. Item1 is the Task id from CreateTask (null if
        /// creation failed), Item2 is the local time dialing started, and Item3 is the
        /// qualification id set by SetQualification, or null.
        /// </summary>
        private ConcurrentDictionary<string, Tuple<string, DateTime, string>> m_History 
            = new ConcurrentDictionary<string, Tuple<string, DateTime, string>>();

        public void Dispose()
        {
            
        }

        /// <summary>
        /// Orders providers by ExpectedProfit, ascending. For a null or non-provider argument it
        /// returns -1, which places this instance first. For example, 3 against another provider's
        /// 5 gives -1, and equal values give 0.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null) return -1;

            if (obj is IContactsDataSource)
            {
                return ExpectedProfit.CompareTo((obj as IContactsDataSource).ExpectedProfit);
            }

            return -1;
        }

        /// <summary>
        /// Five-slot store of recent profits. The getter reads the slot last written. The setter
        /// writes the value at the index and moves to the next slot, marking the store as
        /// initialized and moving back to slot 0 once the last slot is written.
        /// </summary>
        public int LastProfit {
            get {
                // Adding the length before subtracting keeps the operand non-negative, because C#
                // % keeps the sign of the dividend. With the index at 0, (0 + 5 - 1) % 5 = 4, the
                // slot written just before the wrap. Before any write it reads slot 4, which is
                // still 0.
                return m_LastExpectedProfits[(m_LastExpectedProfitIndex + m_LastExpectedProfits.Length - 1) % m_LastExpectedProfits.Length];
            }
            set {
                m_LastExpectedProfits[m_LastExpectedProfitIndex] = value;

                // Writing slot 4 sets the initialized flag and wraps the index to 0, so the sixth
                // write overwrites slot 0, the oldest value.
                if(m_LastExpectedProfitIndex == (m_LastExpectedProfits.Length - 1))
                {
                    m_LastExpectedProfitsInitialized = true;
                    m_LastExpectedProfitIndex = 0;
                }
                else
                    m_LastExpectedProfitIndex++;
            }
        }

        /// <summary>
        /// Escapes a value for use inside a single-quoted SOQL literal. Backslashes are doubled
        /// first so that the backslash added before each quote is not doubled as well: O'Brien
        /// becomes O\'Brien, and a\b becomes a\\b. Null is returned unchanged, and string.Format
        /// then inserts it as an empty string.
        /// </summary>
        private static string EscapeSoql(string value)
        {
            if (value == null)
                return null;

            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        #region IContactsDataSource Members

        public string Id {
            get { return m_Id; }
        }

        /// <summary>
        /// Average of the stored profits. Once initialized, the sum is divided by all five slots.
        /// Before that, it is divided by the slots written, the index. For example, slots
        /// {1,0,0,0,0} with index 1 give 1 / 1 = 1.
        /// </summary>
        public int ExpectedProfit {
            get {
                int ret = 0;
                for (int i = 0; i < m_LastExpectedProfits.Length; i++)
                    ret += m_LastExpectedProfits[i];

                if (m_LastExpectedProfitsInitialized)
                    return ret / m_LastExpectedProfits.Length;
                
                // Math.Max keeps the divisor at least 1 when nothing has been written yet, so the
                // empty buffer gives 0 / 1 = 0. The division is integer: slots {1,2,0,0,0} with
                // index 2 give 3 / 2 = 1.
                return ret / Math.Max(1, m_LastExpectedProfitIndex);
            }
        }

        /// <summary>
        /// Number of consecutive end detections after which GetNextContacts starts skipping
        /// queries; zero or a negative value disables the skipping.
        /// </summary>
        public int MaxConsecutiveEndDetections
        {
            get { return m_MaxConsecutiveEndDetection; }
            set { m_MaxConsecutiveEndDetection = value; }
        }

        /// <summary>
        /// How many calls in a row GetNextContacts returns empty without querying once the end
        /// threshold is reached; zero means a query is made on every call.
        /// </summary>
        public int MaxRetrievalSkipped
        {
            get { return m_MaxSkipCount; }
            set { m_MaxSkipCount = value; }
        }

        public bool UseConnectionPool
        {
            get { return m_UseConnectionPool; }
            set { m_UseConnectionPool = value; }
        }


        /// <summary>
        /// Falls back to a NullMonitoring at level All when nothing was set, so logging calls never
        /// meet a null. Setting null makes the next read create a fresh one.
        /// </summary>
        public ZalriRex.ApplicationServer.Diagnostics.IMonitoring Monitoring
        {
            get
            {
                if (m_Monitoring == null)
                {
                    m_Monitoring = new ZalriRex.ApplicationServer.Diagnostics.NullMonitoring();
                    m_Monitoring.LogLevel = ZalriRex.ApplicationServer.Diagnostics.MonitoringLevel.All;
                }
                return m_Monitoring;
            }
            set
            {
                m_Monitoring = value;
            }
        }

        /// <summary>
        /// Stores the identity and connection, treats dataSource as the campaign id, and reads
        /// Credentials and Fields from the child nodes. Nodes with other names are ignored, absent
        /// attributes keep their current values, and a second node of the same name overrides the
        /// first. No login happens here; the first service call opens the session.
        /// </summary>
        public void Initialize(string id, string connection, string dataSource, XmlNodeList configuration, NameValueCollection extraData)
        {
            m_ContextTrace = string.Format("ContactsProvider({0})", id);

            m_Id = id;
            m_Connection = connection;
            m_SFCampaignId = dataSource;

            // A missing campaign id is only logged. The provider still initializes, and the fetch
            // methods then return nothing.
            if (string.IsNullOrEmpty(m_SFCampaignId))
                Monitoring.Log("No Salesforce campaign id specified!", m_ContextTrace);
            else
                Monitoring.Log(string.Format("Salesforce campaign id: {0}", m_SFCampaignId), m_ContextTrace);

            m_Configuration = configuration;

            XmlAttribute attr = null;

            for (int i = 0; i < configuration.Count; i++)
            {
                switch (configuration[i].Name)
                {
                    case "Credentials":

                        attr = configuration[i].Attributes["Login"];
                        if (attr != null && attr.Value != null)
                        {
                            m_Login = attr.Value;
                        }

                        attr = configuration[i].Attributes["Password"];
                        if (attr != null && attr.Value != null)
                        {
                            m_Password = attr.Value;
                        }

                        break;


                    // Each attribute that is present replaces the default field name. The last six
                    // enable optional writes, which are skipped while their names stay null.
                    case "Fields":
                        attr = configuration[i].Attributes["LastDialStatus"];    if (attr != null && attr.Value != null) m_FieldLastDialStatus = attr.Value;

                        attr = configuration[i].Attributes["PriorityField"];    if (attr != null && attr.Value != null) m_FieldPriorityField = attr.Value;
                        attr = configuration[i].Attributes["Status"];           if (attr != null && attr.Value != null) m_FieldStatus = attr.Value;
                        attr = configuration[i].Attributes["TargetDestination"];    if (attr != null && attr.Value != null) m_FieldTargetDestination = attr.Value;
                        attr = configuration[i].Attributes["TargetHandler"];    if (attr != null && attr.Value != null) m_FieldTargetHandler = attr.Value;
                        attr = configuration[i].Attributes["DialStartDate"];    if (attr != null && attr.Value != null) m_FieldDialStartDate = attr.Value;
                        attr = configuration[i].Attributes["LastContactId"];    if (attr != null && attr.Value != null) m_FieldLastContactId = attr.Value;
                        attr = configuration[i].Attributes["LastDialerTry"];    if (attr != null && attr.Value != null) m_FieldLastDialerTry = attr.Value;

                        attr = configuration[i].Attributes["LastAgentId"]; if (attr != null && attr.Value != null) m_FieldLastAgentId = attr.Value;
                        attr = configuration[i].Attributes["LastAgentDescription"]; if (attr != null && attr.Value != null) m_FieldLastAgentDescription = attr.Value;
                        attr = configuration[i].Attributes["LastActivityId"]; if (attr != null && attr.Value != null) m_FieldLastActivityId = attr.Value;
                        attr = configuration[i].Attributes["LastActivityDescription"]; if (attr != null && attr.Value != null) m_FieldLastActivityDescription = attr.Value;
                        attr = configuration[i].Attributes["LastQualificationId"]; if (attr != null && attr.Value != null) m_FieldLastQualificationId = attr.Value;
                        attr = configuration[i].Attributes["LastQualificationDescription"]; if (attr != null && attr.Value != null) m_FieldLastQualificationDescription = attr.Value;

                        break;
                }
            }
        }

        /// <summary>
        /// Opens a session only when none is held, so repeated calls reuse the same proxy. It logs
        /// in against m_Connection, attaches the returned session id as the session header, and
        /// moves the proxy to the returned server URL, where all later queries and updates go. A
        /// login failure throws to the calling method, which logs it.
        /// </summary>
        void ResetPartnerApi()
        {
            if (m_PartnerApi == null)
            {
                m_PartnerApi = new SFS.SforceService();

                m_PartnerApi.Url = m_Connection;

                // Must run before the header and URL are set, because both values come from the
                // login result.
                SFS.LoginResult lr = m_PartnerApi.login(m_Login, m_Password);

                m_PartnerApi.SessionHeaderValue = new SFS.SessionHeader();
                m_PartnerApi.SessionHeaderValue.sessionId = lr.sessionId;
                m_PartnerApi.Url = lr.serverUrl;
            }
        }

        public SystemDataInformation GetSystemDataInformation(ZalriRex.MediaType media, string activity)
        {
            // Not used in dialer mode!!!
            return null;
        }

        /// <summary>
        /// Loads one CampaignMember by its id as a callback contact and marks it taken, whatever
        /// its status or dial start date. It returns null when no campaign is configured, when the
        /// id matches nothing, or when the query fails. Destinations are built in the order target
        /// destination, CRM phone, CRM mobile.
        /// </summary>
        public ContactInformation GetContact(string contactId)
        {
            ContactInformation contact = null;

            if (string.IsNullOrEmpty(m_SFCampaignId))
                return null;

            try
            {
                ResetPartnerApi();

                /* Get information about corresponding contact */
                string query = string.Format("SELECT Id, lead.id, lead.phone, lead.mobilephone, contact.id, contact.phone, contact.mobilephone, {0}, {1}  FROM CampaignMember where id = '{2}'", m_FieldTargetDestination, m_FieldTargetHandler, EscapeSoql(contactId));
                Monitoring.Log(string.Format("Requesting contacts {0} using {1}", contactId, query), m_ContextTrace);
                SFS.QueryResult qr = m_PartnerApi.query(query);

                // The partner API returns the selected values in o.Any in SELECT order: Any[0] is
                // the member Id, Any[1] the Lead element, Any[2] the Contact element, Any[3] the
                // target destination and Any[4] the target handler. Lead and Contact fields are
                // nested children, so the XPath needs the sf prefix.
                if (qr != null && qr.records != null)
                {
                    foreach (SFS.sObject o in qr.records)
                    {

                        XmlNamespaceManager xmlns = new XmlNamespaceManager(o.Any[1].OwnerDocument.NameTable);
                        xmlns.AddNamespace("sf", "urn:sobject.partner.soap.sforce.com");
                        string id = o.Any[0].InnerText;

                        string leadid = null;
                        string phoneInCrm = null;
                        string mobilePhoneInCrm = null;

                        if (o.Any[1].SelectSingleNode("sf:Id", xmlns) != null)
                        {
                            leadid = o.Any[1].SelectSingleNode("sf:Id", xmlns).InnerText;
                            phoneInCrm = o.Any[1].SelectSingleNode("sf:Phone", xmlns).InnerText;
                            mobilePhoneInCrm = o.Any[1].SelectSingleNode("sf:MobilePhone", xmlns).InnerText;
                        }

                        // This check runs after the lead check, so a member linked to both a lead
                        // and a contact ends up with the contact's id and phone numbers.
                        if (o.Any[2].SelectSingleNode("sf:Id", xmlns) != null)
                        {
                            leadid = o.Any[2].SelectSingleNode("sf:Id", xmlns).InnerText;
                            phoneInCrm = o.Any[2].SelectSingleNode("sf:Phone", xmlns).InnerText;
                            mobilePhoneInCrm = o.Any[2].SelectSingleNode("sf:MobilePhone", xmlns).InnerText;
                        }

                        string targetDestination = o.Any[3].InnerText;
                        string targetHandler = o.Any[4].InnerText;

                        // Check if we have useable phone and/or mobile number

                        contact = new ContactInformation(); contact.ExpectedProfit = 1;
                        // Unlike GetNextContacts, this contact is flagged as a callback and
                        // carries the stored target handler.
                        contact.ContactId = id;
                        contact.CustomerId = leadid;
                        contact.TargetHandler = targetHandler;
                        contact.IsCallback = true;

                        // Empty values are skipped, so a contact can end up with anywhere from
                        // zero to three destinations.
                        if (!string.IsNullOrEmpty(targetDestination))
                        {
                            var dst = new ContactDestination(); dst.Destination = targetDestination;
                            dst.Cost = 0;
                            dst.Media = MediaType.Voice;
                            dst.Role = ContactDestinationRole.None;
                            dst.Type = ContactDestinationType.None;
                            contact.AddDestination(dst);
                        }

                        if (!string.IsNullOrEmpty(phoneInCrm))
                        {
                            var dst = new ContactDestination(); dst.Destination = phoneInCrm;
                            dst.Cost = 0;
                            dst.Media = MediaType.Voice;
                            dst.Role = ContactDestinationRole.None;
                            dst.Type = ContactDestinationType.None;
                            contact.AddDestination(dst);
                        }

                        if (!string.IsNullOrEmpty(mobilePhoneInCrm))
                        {
                            var dst = new ContactDestination(); dst.Destination = mobilePhoneInCrm;
                            dst.Cost = 0;
                            dst.Media = MediaType.Voice;
                            dst.Role = ContactDestinationRole.None;
                            dst.Type = ContactDestinationType.None;
                            contact.AddDestination(dst);
                        }

                        // Every contact built here has ExpectedProfit 1, so the profit buffer
                        // fills with ones and ExpectedProfit settles at 1.
                        LastProfit = contact.ExpectedProfit;

                        // Mark as locked
                        SFS.sObject so = new SFS.sObject();
                        // Locks the record by setting its status to Excluded, a value the fetch
                        // queries do not select, and stamps the last dialer try with the local
                        // time including its offset. UnlockContacts or a SuggestNextAction call
                        // later writes back a status the queries accept.
                        so.type = "CampaignMember";
                        so.Id = id;

                        List<XmlElement> xmlels = new List<XmlElement>();
                        XmlDocument doc = new XmlDocument();
                        XmlElement el = doc.CreateElement(m_FieldStatus);
                        el.AppendChild(doc.CreateTextNode("Excluded"));
                        xmlels.Add(el);

                        el = doc.CreateElement(m_FieldLastDialerTry);
                        el.AppendChild(doc.CreateTextNode(XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.Local)));
                        xmlels.Add(el);

                        so.Any = xmlels.ToArray();

                        // A failed save is only logged, so the contact is still returned even if
                        // it was not marked. The lock is sent as a separate update for each
                        // record.
                        SFS.SaveResult[] results = m_PartnerApi.update(new SFS.sObject[] { so });
                        foreach (SFS.SaveResult sr in results)
                        {
                            if (sr.success)
                                Monitoring.Log(string.Format("Update succeeded!"), m_ContextTrace);
                            else
                            {
                                Monitoring.Log(string.Format("Update failed with {0} errors", sr.errors.Length), m_ContextTrace);

                                foreach (SFS.Error e in sr.errors)
                                    Monitoring.Log(string.Format("\t{0}", e), m_ContextTrace);
                            }
                        }
                    }
                }

                bool headerLogged = false;

                Monitoring.EnterLock(); // avoid log lock to mix with the recursion!
                // The inner catch absorbs exceptions from logging, so LeaveLock is still reached
                // after EnterLock.
                try
                {
                    if (contact != null)
                    {
                        if (!headerLogged) { Monitoring.Log("GetContact returned contact:", m_ContextTrace, MonitoringLevel.Details); headerLogged = true; }
                        Monitoring.Log(string.Format("└──» {0}", contact.ContactId), m_ContextTrace, MonitoringLevel.Details);
                    }
                }
                catch (Exception ex)
                {
                    Monitoring.Log(ex.ToString(), m_ContextTrace);
                }
                Monitoring.LeaveLock();
            }
            catch (SoapException ex)
            {
                Monitoring.Log(ex.ToString(), m_ContextTrace);
                // Something goes wrong, reset entirely salesforce connection
                m_PartnerApi = null;
            }
            catch (Exception ex)
            {
                Monitoring.Log(ex.ToString(), m_ContextTrace);
            }

            // If the lock update throws after the contact was built, the contact stays assigned
            // and is still returned.
            return contact;
        }

        /// <summary>
        /// Shared worker behind GetNextContacts, GetNextProgressiveContacts and
        /// GetNonTargetedCallbacks. When a campaign is set and no skip applies, the result has
        /// exactly count slots, and slots beyond the rows found stay null, so callers must skip
        /// nulls: count 10 with 3 rows gives three contacts followed by seven nulls. With no
        /// campaign, or while skipping, an empty array is returned.
        /// </summary>
        ContactInformation[] GetNextContacts(int count, MediaType media)
        {
            ContactInformation[] contacts = new ContactInformation[count];

            if (string.IsNullOrEmpty(m_SFCampaignId))
                return new ContactInformation[0];

            // All three conditions must hold to skip: skipping is enabled, the threshold is
            // reached, and fewer than m_MaxSkipCount skips have happened so far.
            if (m_MaxConsecutiveEndDetection > 0 && m_ConsecutiveEndDetections >= m_MaxConsecutiveEndDetection && m_SkipCount < m_MaxSkipCount)
            {
                m_SkipCount++;
                return new ContactInformation[0];
            }

            // Reached only when a query will be made, so the skip budget starts over after each
            // real query.
            m_SkipCount = 0;

            try
            {
                ResetPartnerApi();

                /* Get information about corresponding contact */
                string query = string.Format("SELECT Id, lead.id, lead.phone, lead.mobilephone, contact.id, contact.phone, contact.mobilephone, {1}, {4}, {5} FROM CampaignMember where campaign.id='{0}' and ({6} = NULL or {6} < {7}) and ({1} = NULL or {1} = '' or {1} = 'ToCall' or {1} = 'ToCallback') and ({5} = NULL or {5} = '' ) order by {3} ASC LIMIT {2}",
                    EscapeSoql(m_SFCampaignId), m_FieldStatus, count, m_FieldPriorityField, m_FieldTargetDestination, m_FieldTargetHandler, m_FieldDialStartDate, XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.Local));
                // Selects members of the campaign ({0}) whose dial start date ({6}) is unset or
                // earlier than now ({7}), whose status ({1}) is unset, empty, ToCall or
                // ToCallback, and whose target handler ({5}) is unset or empty. Rows are ordered
                // by priority ({3}) ascending and limited to count ({2}). Members with a target
                // handler are left for GetTargetedCallbacks.
                Monitoring.Log(string.Format("Requesting {0} contacts using {1}", count, query), m_ContextTrace);
                SFS.QueryResult qr = m_PartnerApi.query(query);

                int i = 0;

                if (qr != null && qr.records != null)
                {
                    foreach (SFS.sObject o in qr.records)
                    {

                        // In this select list the status is at Any[3], the target destination at
                        // Any[4] and the target handler at Any[5]; Any[0] to Any[2] match
                        // GetContact.
                        XmlNamespaceManager xmlns = new XmlNamespaceManager(o.Any[1].OwnerDocument.NameTable);
                        xmlns.AddNamespace("sf", "urn:sobject.partner.soap.sforce.com");
                        string id = o.Any[0].InnerText;

                        string leadid = null;
                        string phoneInCrm = null;
                        string mobilePhoneInCrm = null;

                        if (o.Any[1].SelectSingleNode("sf:Id", xmlns) != null)
                        {
                            leadid = o.Any[1].SelectSingleNode("sf:Id", xmlns).InnerText;
                            phoneInCrm = o.Any[1].SelectSingleNode("sf:Phone", xmlns).InnerText;
                            mobilePhoneInCrm = o.Any[1].SelectSingleNode("sf:MobilePhone", xmlns).InnerText;
                        }

                        if (o.Any[2].SelectSingleNode("sf:Id", xmlns) != null)
                        {
                            leadid = o.Any[2].SelectSingleNode("sf:Id", xmlns).InnerText;
                            phoneInCrm = o.Any[2].SelectSingleNode("sf:Phone", xmlns).InnerText;
                            mobilePhoneInCrm = o.Any[2].SelectSingleNode("sf:MobilePhone", xmlns).InnerText;
                        }

                        string internalPriority = o.Any[3].InnerText;
                        string targetDestination = o.Any[4].InnerText;
                        string targetHandler = o.Any[5].InnerText;

                        // Check if we have useable phone and/or mobile number

                        contacts[i] = new ContactInformation(); contacts[i].ExpectedProfit = 1;
                        // No callback flag or target handler is set here, since the query already
                        // excluded rows that have a handler.
                        contacts[i].ContactId = id;
                        contacts[i].CustomerId = leadid;

                        if (!string.IsNullOrEmpty(targetDestination))
                        {
                            var dst = new ContactDestination(); dst.Destination = targetDestination;
                            dst.Cost = 0;
                            dst.Media = MediaType.Voice;
                            dst.Role = ContactDestinationRole.None;
                            dst.Type = ContactDestinationType.None;
                            contacts[i].AddDestination(dst);
                        }
                        if (!string.IsNullOrEmpty(phoneInCrm))
                        {
                            var dst = new ContactDestination(); dst.Destination = phoneInCrm;
                            dst.Cost = 0;
                            dst.Media = MediaType.Voice;
                            dst.Role = ContactDestinationRole.None;
                            dst.Type = ContactDestinationType.None;
                            contacts[i].AddDestination(dst);
                        }

                        if (!string.IsNullOrEmpty(mobilePhoneInCrm))
                        {
                            var dst = new ContactDestination(); dst.Destination = mobilePhoneInCrm;
                            dst.Cost = 0;
                            dst.Media = MediaType.Voice;
                            dst.Role = ContactDestinationRole.None;
                            dst.Type = ContactDestinationType.None;
                            contacts[i].AddDestination(dst);
                        }

                        // Same locking as in GetContact: each fetched row is set to Excluded right
                        // away, so a later fetch does not hand it out again.
                        LastProfit = contacts[i].ExpectedProfit;

                        // Mark as locked
                        SFS.sObject so = new SFS.sObject();
                        so.type = "CampaignMember";
                        so.Id = id;

                        List<XmlElement> xmlels = new List<XmlElement>();
                        XmlDocument doc = new XmlDocument();
                        XmlElement el = doc.CreateElement(m_FieldStatus);
                        el.AppendChild(doc.CreateTextNode("Excluded"));
                        xmlels.Add(el);

                        el = doc.CreateElement(m_FieldLastDialerTry);
                        el.AppendChild(doc.CreateTextNode(XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.Local)));
                        xmlels.Add(el);

                        so.Any = xmlels.ToArray();

                        SFS.SaveResult[] results = m_PartnerApi.update(new SFS.sObject[] { so });
                        foreach (SFS.SaveResult sr in results)
                        {
                            if (sr.success)
                                Monitoring.Log(string.Format("Update succeeded!"), m_ContextTrace);
                            else
                            {
                                Monitoring.Log(string.Format("Update failed with {0} errors", sr.errors.Length), m_ContextTrace);

                                foreach (SFS.Error e in sr.errors)
                                    Monitoring.Log(string.Format("\t{0}", e), m_ContextTrace);
                            }
                        }

                        i++;
                        // Stops before writing past the array if the service returned more rows
                        // than count.
                        if (i >= count)
                            break;
                    }
                }
                else if (m_ConsecutiveEndDetections < int.MaxValue)
                    m_ConsecutiveEndDetections++;

                bool headerLogged = false;

                Monitoring.EnterLock(); // avoid log lock to mix with the recursion!
                try
                {
                    // Stops at the first filled slot, so only that id is logged, and finding any
                    // contact clears the end-detection counter. A non-null but empty record array
                    // neither raises nor clears the counter.
                    for (int j = 0; j < contacts.Length; j++)
                    {
                        if (contacts[j] != null)
                        {
                            if (!headerLogged) { Monitoring.Log("GetNextContacts returned contacts ids:", m_ContextTrace, MonitoringLevel.Details); headerLogged = true; }
                            Monitoring.Log(string.Format("└──» {0}", contacts[j].ContactId), m_ContextTrace, MonitoringLevel.Details);
                            m_ConsecutiveEndDetections = 0;
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Monitoring.Log(ex.ToString(), m_ContextTrace);
                }
                Monitoring.LeaveLock();
            }
            catch (SoapException ex)
            {
                Monitoring.Log(ex.ToString(), m_ContextTrace);
                // Something goes wrong, reset entirely salesforce connection
                m_PartnerApi = null;
            }
            catch (Exception ex)
            {
                Monitoring.Log(ex.ToString(), m_ContextTrace);
            }

            return contacts;
        }

        /// <summary>
        /// Uses the same selection and locking as the progressive and non-targeted variants.
        /// </summary>
        public ContactInformation[] GetNextContacts(int count, MediaType media, string currentActivity)
        {
            return GetNextContacts(count, media);
        }

        /// <summary>
        /// Progressive dialing gets the same rows and the same locking as GetNextContacts.
        /// </summary>
        public ContactInformation[] GetNextProgressiveContacts(int count, MediaType media, string currentActivity)
        {
            return GetNextContacts(count, media);
        }

        /// <summary>
        /// Fetches up to 50 members that carry a target handler, with the same date and status
        /// conditions as GetNextContacts, and tags each with currentActivity. Unlike the other
        /// fetchers, it returns only filled entries, does not set rows to Excluded, and leaves the
        /// end-detection counters alone. The same rows can therefore come back on the next call
        /// until their status or date changes.
        /// </summary>
        public ContactInformation[] GetTargetedCallbacks(MediaType media, string currentActivity)
        {
            // Fixed batch size; rows beyond the first 50 by priority wait for a later call.
            int count = 50;

            if (string.IsNullOrEmpty(m_SFCampaignId))
                return new ContactInformation[0];

            List<ContactInformation> contacts = new List<ContactInformation>();

            try
            {
                ResetPartnerApi();

                /* Get information about corresponding contact */
                string query = string.Format("SELECT Id, lead.id, lead.phone, lead.mobilephone, contact.id, contact.phone, contact.mobilephone, {1}, {4}, {5} FROM CampaignMember where campaign.id='{0}' and ({6} = NULL or {6} < {7}) and ({1} = NULL or {1} = '' or {1} = 'ToCall' or {1} = 'ToCallback') and ({5} <> NULL and {5} <> '' ) order by {3} ASC LIMIT {2}",
                    EscapeSoql(m_SFCampaignId), m_FieldStatus, count, m_FieldPriorityField, m_FieldTargetDestination, m_FieldTargetHandler, m_FieldDialStartDate, XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.Local));
                // The only difference from the GetNextContacts query is the handler test, which
                // here requires {5} to be set and non-empty.
                SFS.QueryResult qr = m_PartnerApi.query(query);

                int i = 0;

                if (qr != null && qr.records != null)
                {
                    foreach (SFS.sObject o in qr.records)
                    {

                        XmlNamespaceManager xmlns = new XmlNamespaceManager(o.Any[1].OwnerDocument.NameTable);
                        xmlns.AddNamespace("sf", "urn:sobject.partner.soap.sforce.com");
                        string id = o.Any[0].InnerText;

                        string leadid = null;
                        string phoneInCrm = null;
                        string mobilePhoneInCrm = null;

                        if (o.Any[1].SelectSingleNode("sf:Id", xmlns) != null)
                        {
                            leadid = o.Any[1].SelectSingleNode("sf:Id", xmlns).InnerText;
                            phoneInCrm = o.Any[1].SelectSingleNode("sf:Phone", xmlns).InnerText;
                            mobilePhoneInCrm = o.Any[1].SelectSingleNode("sf:MobilePhone", xmlns).InnerText;
                        }

                        if (o.Any[2].SelectSingleNode("sf:Id", xmlns) != null)
                        {
                            leadid = o.Any[2].SelectSingleNode("sf:Id", xmlns).InnerText;
                            phoneInCrm = o.Any[2].SelectSingleNode("sf:Phone", xmlns).InnerText;
                            mobilePhoneInCrm = o.Any[2].SelectSingleNode("sf:MobilePhone", xmlns).InnerText;
                        }

                        string internalPriority = o.Any[3].InnerText;
                        string targetDestination = o.Any[4].InnerText;
                        string targetHandler = o.Any[5].InnerText;

                        // Check if we have useable phone and/or mobile number

                        contacts.Add(new ContactInformation()); contacts[contacts.Count - 1].ExpectedProfit = 1;
                        contacts[contacts.Count - 1].ContactId = id;
                        // The target handler comes from Any[5], the handler column in this select
                        // list.
                        contacts[contacts.Count - 1].CustomerId = leadid; contacts[contacts.Count - 1].TargetHandler = targetHandler;
                        contacts[contacts.Count - 1].ActivityId = currentActivity;

                        if (!string.IsNullOrEmpty(targetDestination))
                        {
                            var dst = new ContactDestination(); dst.Destination = targetDestination;
                            dst.Cost = 0;
                            dst.Media = MediaType.Voice;
                            dst.Role = ContactDestinationRole.None;
                            dst.Type = ContactDestinationType.None;
                            contacts[contacts.Count - 1].AddDestination(dst);
                        }
                        if (!string.IsNullOrEmpty(phoneInCrm))
                        {
                            var dst = new ContactDestination(); dst.Destination = phoneInCrm;
                            dst.Cost = 0;
                            dst.Media = MediaType.Voice;
                            dst.Role = ContactDestinationRole.None;
                            dst.Type = ContactDestinationType.None;
                            contacts[contacts.Count - 1].AddDestination(dst);
                        }

                        if (!string.IsNullOrEmpty(mobilePhoneInCrm))
                        {
                            var dst = new ContactDestination(); dst.Destination = mobilePhoneInCrm;
                            dst.Cost = 0;
                            dst.Media = MediaType.Voice;
                            dst.Role = ContactDestinationRole.None;
                            dst.Type = ContactDestinationType.None;
                            contacts[contacts.Count - 1].AddDestination(dst);
                        }

                        LastProfit = contacts[contacts.Count - 1].ExpectedProfit;

                        i++;
                        if (i >= count)
                            break;
                    }
                }
            }
            catch (SoapException ex)
            {
                Monitoring.Log(ex.ToString(), m_ContextTrace);
                // Something goes wrong, reset entirely salesforce connection
                m_PartnerApi = null;
            }
            catch (Exception ex)
            {
                Monitoring.Log(ex.ToString(), m_ContextTrace);
            }

            return contacts.ToArray();
        }

        /// <summary>
        /// Sets the status of each given member back to ToCall so the fetch queries can select it
        /// again; priority and dial start date are left as they are. Each id is a separate update,
        /// and a SoapException on one id stops the loop, leaving the rest still Excluded. An empty
        /// array only logs in and writes the log line.
        /// </summary>
        public void UnlockContacts(string[] ids)
        {
            Monitoring.Log(string.Format("Unlocking {0} contacts...", ids.Length), m_ContextTrace);
            try
            {
                ResetPartnerApi();

                List<XmlElement> xmlels = new List<XmlElement>();
                XmlDocument doc = new XmlDocument();
                XmlElement el = doc.CreateElement(m_FieldStatus);
                el.AppendChild(doc.CreateTextNode("ToCall"));
                xmlels.Add(el);

                // One sObject is reused for all ids. Only Id changes, and Any is rebuilt each pass
                // from the same single status element.
                SFS.sObject so = new SFS.sObject();
                so.type = "CampaignMember";

                for (int i = 0; i < ids.Length; i++)
                {
                    so.Id = ids[i];
                    so.Any = xmlels.ToArray();

                    SFS.SaveResult[] results = m_PartnerApi.update(new SFS.sObject[] { so });
                    foreach (SFS.SaveResult sr in results)
                    {
                        if (sr.success)
                            Monitoring.Log(string.Format("Update succeeded!"), m_ContextTrace);
                        else
                        {
                            Monitoring.Log(string.Format("Update failed with {0} errors", sr.errors.Length), m_ContextTrace);

                            foreach (SFS.Error e in sr.errors)
                                Monitoring.Log(string.Format("\t{0}", e), m_ContextTrace);
                        }
                    }
                }
            }
            catch (SoapException ex)
            {
                Monitoring.Log(ex.ToString(), m_ContextTrace);
                // Something goes wrong, reset entirely salesforce connection
                m_PartnerApi = null;
            }
            catch (Exception ex)
            {
                Monitoring.Log(ex.ToString(), m_ContextTrace);
            }
        }

        /// <summary>
        /// Records the dialed contact id and the disconnect reason on member internalId; the reason
        /// is written as its enum name. destination appears only in the log. Activity id and
        /// description are added only when their field names are configured.
        /// </summary>
        public void SetContactDialingStatus(string internalId, string activity, string contactId, DialDisconnectionReason disconnectReason, string destination)
        {
            Monitoring.Log(string.Format("Set dialing status on record {0} (dialed on contact {1} for destination {2}): {3}", internalId, contactId, destination, disconnectReason), m_ContextTrace);

            try
            {
                ResetPartnerApi();

                List<XmlElement> xmlels = new List<XmlElement>();
                XmlDocument doc = new XmlDocument();
                XmlElement el = doc.CreateElement(m_FieldLastContactId);
                el.AppendChild(doc.CreateTextNode(contactId));
                xmlels.Add(el);

                el = doc.CreateElement(m_FieldLastDialStatus);
                el.AppendChild(doc.CreateTextNode(disconnectReason.ToString()));
                xmlels.Add(el);               

                if (!string.IsNullOrEmpty(m_FieldLastActivityId))
                {
                    el = doc.CreateElement(m_FieldLastActivityId);
                    el.AppendChild(doc.CreateTextNode(activity));
                    xmlels.Add(el);
                }

                if (!string.IsNullOrEmpty(m_FieldLastActivityDescription))
                {
                    el = doc.CreateElement(m_FieldLastActivityDescription);
                    try
                    {
                        // If m_Admin is null or the activity lookup throws, the empty catch leaves
                        // the element with no text, and it is still sent.
                        el.AppendChild(doc.CreateTextNode(m_Admin.GetActivity(activity).Description));
                    }
                    catch { };
                    xmlels.Add(el);
                }

                SFS.sObject so = new SFS.sObject();
                so.type = "CampaignMember";
                so.Id = internalId;
                so.Any = xmlels.ToArray();

                SFS.SaveResult[] results = m_PartnerApi.update(new SFS.sObject[] { so });
                foreach (SFS.SaveResult sr in results)
                {
                    if (sr.success)
                        Monitoring.Log(string.Format("Update succeeded!"), m_ContextTrace);
                    else
                    {
                        Monitoring.Log(string.Format("Update failed with {0} errors", sr.errors.Length), m_ContextTrace);

                        foreach (SFS.Error e in sr.errors)
                            Monitoring.Log(string.Format("\t{0}", e), m_ContextTrace);
                    }
                }
            }
            catch (SoapException ex)
            {
                Monitoring.Log(ex.ToString(), m_ContextTrace);
                // Something goes wrong, reset entirely salesforce connection
                m_PartnerApi = null;
            }
            catch (Exception ex)
            {
                Monitoring.Log(ex.ToString(), m_ContextTrace);
            }
        }

        /// <summary>
        /// Turns the member into a targeted callback: priority -2, the given dial start date,
        /// status ToCallback, and the target destination and handler. Because the fetch queries
        /// sort priority ascending, -2 is served before retries written as -1 or higher. With a
        /// non-empty handler the row is picked up by GetTargetedCallbacks; with an empty one it
        /// falls back to GetNextContacts. Either way the row becomes eligible once now passes
        /// dialStartDate.
        /// </summary>
        public void SuggestNextActionIsCallback(string contactId, string agentId, string targetHandler, string targetActivityId, string previousActivity, 
            string targetDestination, DateTime dialStartDate, DateTime dialEndDate, int dialingModeOverride, bool increaseDialed)
        {
            Monitoring.Log(string.Format("Set retry at on record {0}", contactId), m_ContextTrace);
            try
            {
                ResetPartnerApi();

                int internalPriority = -2;
                List<XmlElement> xmlels = new List<XmlElement>();
                XmlDocument doc = new XmlDocument();
                XmlElement el = doc.CreateElement(m_FieldPriorityField);
                el.AppendChild(doc.CreateTextNode(XmlConvert.ToString(internalPriority)));
                xmlels.Add(el);

                el = doc.CreateElement(m_FieldDialStartDate);
                el.AppendChild(doc.CreateTextNode(XmlConvert.ToString(dialStartDate)));
                xmlels.Add(el);

                el = doc.CreateElement(m_FieldStatus);
                el.AppendChild(doc.CreateTextNode("ToCallback"));
                xmlels.Add(el);

                el = doc.CreateElement(m_FieldTargetDestination);
                el.AppendChild(doc.CreateTextNode(targetDestination));
                xmlels.Add(el);

                el = doc.CreateElement(m_FieldTargetHandler);
                el.AppendChild(doc.CreateTextNode(targetHandler));
                xmlels.Add(el);

                // Agent id and display text are written only when their field names are
                // configured; a failed agent lookup leaves the description element empty.
                if(!string.IsNullOrEmpty(m_FieldLastAgentId))
                {
                    el = doc.CreateElement(m_FieldLastAgentId);
                    el.AppendChild(doc.CreateTextNode(agentId));
                    xmlels.Add(el);
                }

                if (!string.IsNullOrEmpty(m_FieldLastAgentDescription))
                {
                    el = doc.CreateElement(m_FieldLastAgentDescription);
                    try
                    {
                        el.AppendChild(doc.CreateTextNode(m_Admin.GetAgent(agentId).DisplayText));
                    }
                    catch { };
                    xmlels.Add(el);
                }

                SFS.sObject so = new SFS.sObject();
                so.type = "CampaignMember";
                so.Id = contactId;
                so.Any = xmlels.ToArray();

                SFS.SaveResult[] results = m_PartnerApi.update(new SFS.sObject[] { so });
                foreach (SFS.SaveResult sr in results)
                {
                    if (sr.success)
                        Monitoring.Log(string.Format("Update succeeded!"), m_ContextTrace);
                    else
                    {
                        Monitoring.Log(string.Format("Update failed with {0} errors", sr.errors.Length), m_ContextTrace);

                        foreach (SFS.Error e in sr.errors)
                            Monitoring.Log(string.Format("\t{0}", e), m_ContextTrace);
                    }
                }
            }
            catch (SoapException ex)
            {
                Monitoring.Log(ex.ToString(), m_ContextTrace);
                // Something goes wrong, reset entirely salesforce connection
                m_PartnerApi = null;
            }
            catch (Exception ex)
            {
                Monitoring.Log(ex.ToString(), m_ContextTrace);
            }
        }

        /// <summary>
        /// Schedules a plain retry: priority -1, the given dial start date and status ToCall, with
        /// the target fields left as they were. Priority -1 sorts after callbacks at -2 and before
        /// members whose priority is 0 or higher.
        /// </summary>
        public void SuggestNextActionIsRetryAt(string contactId, ContactState state, DateTime dialStartDate, int dialingModeOverride, string activityChange, bool increaseDialed)
        {
            Monitoring.Log(string.Format("Set retry at on record {0}", contactId), m_ContextTrace);
            try
            {
                ResetPartnerApi();

                int internalPriority = -1;
                List<XmlElement> xmlels = new List<XmlElement>();
                XmlDocument doc = new XmlDocument();
                XmlElement el = doc.CreateElement(m_FieldPriorityField);
                el.AppendChild(doc.CreateTextNode(XmlConvert.ToString(internalPriority)));
                xmlels.Add(el);

                el = doc.CreateElement(m_FieldDialStartDate);
                el.AppendChild(doc.CreateTextNode(XmlConvert.ToString(dialStartDate)));
                xmlels.Add(el);

                el = doc.CreateElement(m_FieldStatus);
                el.AppendChild(doc.CreateTextNode("ToCall"));
                xmlels.Add(el);

                SFS.sObject so = new SFS.sObject();
                so.type = "CampaignMember";
                so.Id = contactId;
                so.Any = xmlels.ToArray();

                SFS.SaveResult[] results = m_PartnerApi.update(new SFS.sObject[] { so });
                foreach (SFS.SaveResult sr in results)
                {
                    if (sr.success)
                        Monitoring.Log(string.Format("Update succeeded!"), m_ContextTrace);
                    else
                    {
                        Monitoring.Log(string.Format("Update failed with {0} errors", sr.errors.Length), m_ContextTrace);

                        foreach (SFS.Error e in sr.errors)
                            Monitoring.Log(string.Format("\t{0}", e), m_ContextTrace);
                    }
                }
            }
            catch (SoapException ex)
            {
                Monitoring.Log(ex.ToString(), m_ContextTrace);
                // Something goes wrong, reset entirely salesforce connection
                m_PartnerApi = null;
            }
            catch (Exception ex)
            {
                Monitoring.Log(ex.ToString(), m_ContextTrace);
            }
        }

        /// <summary>
        /// Reads the member's current priority, adds one, and writes it back with the new dial
        /// start date and status ToCall, so each such retry moves the member later in the ascending
        /// order. Only the first returned row is used, and if the id matches nothing, no update is
        /// made.
        /// </summary>
        public void SuggestNextActionIsRetryNotBefore(string contactId, ContactState state, DateTime dialStartDate, int dialingModeOverride, string activityChange, bool increaseDialed)
        {
            Monitoring.Log(string.Format("Set retry not before on record {0}", contactId), m_ContextTrace);
            try
            {
                ResetPartnerApi();

                string query = string.Format("SELECT {0} FROM CampaignMember where id = '{1}'", m_FieldPriorityField, EscapeSoql(contactId));
                SFS.QueryResult qr = m_PartnerApi.query(query);

                if (qr != null && qr.records != null)
                {
                    foreach (SFS.sObject o in qr.records)
                    {
                        // An empty or unparsable value counts as 0. A value that fails the integer
                        // parse, such as "2.0", is read as a double and truncated, giving 2 and
                        // then 3 after the increment. A stored -2 becomes -1.
                        int internalPriority = 0;
                        if (!string.IsNullOrEmpty(o.Any[0].InnerText))
                        {
                            try
                            {
                                internalPriority = XmlConvert.ToInt32(o.Any[0].InnerText);
                            }
                            catch
                            {
                                try
                                {
                                    internalPriority = (int)XmlConvert.ToDouble(o.Any[0].InnerText);
                                }
                                catch { }
                            }
                        }


                        List<XmlElement> xmlels = new List<XmlElement>();
                        XmlDocument doc = new XmlDocument();
                        XmlElement el = doc.CreateElement(m_FieldPriorityField);
                        el.AppendChild(doc.CreateTextNode(XmlConvert.ToString(++internalPriority)));
                        xmlels.Add(el);

                        el = doc.CreateElement(m_FieldDialStartDate);
                        el.AppendChild(doc.CreateTextNode(XmlConvert.ToString(dialStartDate)));
                        xmlels.Add(el);

                        el = doc.CreateElement(m_FieldStatus);
                        el.AppendChild(doc.CreateTextNode("ToCall"));
                        xmlels.Add(el);

                        SFS.sObject so = new SFS.sObject();
                        so.type = "CampaignMember";
                        so.Id = contactId;
                        so.Any = xmlels.ToArray();

                        SFS.SaveResult[] results = m_PartnerApi.update(new SFS.sObject[] { so });
                        foreach (SFS.SaveResult sr in results)
                        {
                            if (sr.success)
                                Monitoring.Log(string.Format("Update succeeded!"), m_ContextTrace);
                            else
                            {
                                Monitoring.Log(string.Format("Update failed with {0} errors", sr.errors.Length), m_ContextTrace);

                                foreach (SFS.Error e in sr.errors)
                                    Monitoring.Log(string.Format("\t{0}", e), m_ContextTrace);
                            }
                        }

                        break;
                    }
                }
            }
            catch (SoapException ex)
            {
                Monitoring.Log(ex.ToString(), m_ContextTrace);
                // Something goes wrong, reset entirely salesforce connection
                m_PartnerApi = null;
            }
            catch (Exception ex)
            {
                Monitoring.Log(ex.ToString(), m_ContextTrace);
            }
        }

        /// <summary>
        /// Marks the member Excluded, which keeps it out of the list-fetching queries until a later
        /// call writes ToCall or ToCallback. Agent id and description are written when their fields
        /// are configured.
        /// </summary>
        public void SuggestNextActionIsDoNotRetry(string contactId, ContactState state, string agentId, bool increaseDialed)
        {
            Monitoring.Log(string.Format("Set do not retry on record {0}", contactId), m_ContextTrace);
            try
            {
                ResetPartnerApi();

                List<XmlElement> xmlels = new List<XmlElement>();
                XmlDocument doc = new XmlDocument();
                XmlElement el = doc.CreateElement(m_FieldStatus);
                el.AppendChild(doc.CreateTextNode("Excluded"));
                xmlels.Add(el);

                if(!string.IsNullOrEmpty(m_FieldLastAgentId))
                {
                    el = doc.CreateElement(m_FieldLastAgentId);
                    el.AppendChild(doc.CreateTextNode(agentId));
                    xmlels.Add(el);
                }

                if (!string.IsNullOrEmpty(m_FieldLastAgentDescription))
                {
                    el = doc.CreateElement(m_FieldLastAgentDescription);
                    try
                    {
                        el.AppendChild(doc.CreateTextNode(m_Admin.GetAgent(agentId).DisplayText));
                    }
                    catch { };
                    xmlels.Add(el);
                }

                SFS.sObject so = new SFS.sObject();
                so.type = "CampaignMember";
                so.Id = contactId;
                so.Any = xmlels.ToArray();

                SFS.SaveResult[] results = m_PartnerApi.update(new SFS.sObject[] { so });
                foreach (SFS.SaveResult sr in results)
                {
                    if (sr.success)
                        Monitoring.Log(string.Format("Update succeeded!"), m_ContextTrace);
                    else
                    {
                        Monitoring.Log(string.Format("Update failed with {0} errors", sr.errors.Length), m_ContextTrace);

                        foreach (SFS.Error e in sr.errors)
                            Monitoring.Log(string.Format("\t{0}", e), m_ContextTrace);
                    }
                }
            }
            catch (SoapException ex)
            {
                Monitoring.Log(ex.ToString(), m_ContextTrace);
                // Something goes wrong, reset entirely salesforce connection
                m_PartnerApi = null;
            }
            catch (Exception ex)
            {
                Monitoring.Log(ex.ToString(), m_ContextTrace);
            }
        }

        /// <summary>
        /// Performs the same read, increment and write of the priority as
        /// SuggestNextActionIsRetryNotBefore, but always sets the dial start date to one hour from
        /// now and the status to ToCall.
        /// </summary>
        public void SetNewActivity(string contactId, string newActivityId, ContactState state, string handlerActivity, string handler)
        {
            Monitoring.Log(string.Format("Set new activity on record {0}", contactId), m_ContextTrace);
            try
            {
                ResetPartnerApi();

                string query = string.Format("SELECT {0} FROM CampaignMember where id = '{1}'", m_FieldPriorityField, EscapeSoql(contactId));
                SFS.QueryResult qr = m_PartnerApi.query(query);

                if (qr != null && qr.records != null)
                {
                    foreach (SFS.sObject o in qr.records)
                    {
                        int internalPriority = 0;
                        if (!string.IsNullOrEmpty(o.Any[0].InnerText))
                        {
                            try
                            {
                                internalPriority = XmlConvert.ToInt32(o.Any[0].InnerText);
                            }
                            catch
                            {
                                try
                                {
                                    internalPriority = (int)XmlConvert.ToDouble(o.Any[0].InnerText);
                                }
                                catch { }
                            }
                        }

                        List<XmlElement> xmlels = new List<XmlElement>();
                        XmlDocument doc = new XmlDocument();
                        XmlElement el = doc.CreateElement(m_FieldPriorityField);
                        el.AppendChild(doc.CreateTextNode(XmlConvert.ToString(++internalPriority)));
                        xmlels.Add(el);

                        el = doc.CreateElement(m_FieldDialStartDate);
                        // Local time plus one hour; the fetch queries skip the member until that
                        // moment has passed.
                        el.AppendChild(doc.CreateTextNode(XmlConvert.ToString(DateTime.Now.AddHours(1))));
                        xmlels.Add(el);

                        el = doc.CreateElement(m_FieldStatus);
                        el.AppendChild(doc.CreateTextNode("ToCall"));
                        xmlels.Add(el);

                        SFS.sObject so = new SFS.sObject();
                        so.type = "CampaignMember";
                        so.Id = contactId;
                        so.Any = xmlels.ToArray();

                        SFS.SaveResult[] results = m_PartnerApi.update(new SFS.sObject[] { so });
                        foreach (SFS.SaveResult sr in results)
                        {
                            if (sr.success)
                                Monitoring.Log(string.Format("Update succeeded!"), m_ContextTrace);
                            else
                            {
                                Monitoring.Log(string.Format("Update failed with {0} errors", sr.errors.Length), m_ContextTrace);

                                foreach (SFS.Error e in sr.errors)
                                    Monitoring.Log(string.Format("\t{0}", e), m_ContextTrace);
                            }
                        }

                        break;
                    }
                }
            }
            catch (SoapException ex)
            {
                Monitoring.Log(ex.ToString(), m_ContextTrace);
                // Something goes wrong, reset entirely salesforce connection
                m_PartnerApi = null;
            }
            catch (Exception ex)
            {
                Monitoring.Log(ex.ToString(), m_ContextTrace);
            }
        }

        /// <summary>
        /// Stores the qualification in m_History when dialing history exists, so
        /// SetContactTerminated can add its description to the Task. It then writes the
        /// qualification to the record's field literally named Status, which is separate from the
        /// configured dialer status field. Calls made before SetDialingStarted or after
        /// SetContactTerminated only update the record.
        /// </summary>
        public void SetQualification(string contactId, string qualificationId)
        {
            Monitoring.Log(string.Format("Set qualification {1} on record {0}", contactId, qualificationId), m_ContextTrace);

            try
            {
                if(m_History.ContainsKey(contactId))
                {
                    // Tuples are immutable, so the entry is replaced, keeping the Task id and
                    // start time and filling in the qualification.
                    m_History[contactId] = new Tuple<string, DateTime, string>(m_History[contactId].Item1, m_History[contactId].Item2, qualificationId);
                }

                ResetPartnerApi();

                List<XmlElement> xmlels = new List<XmlElement>();
                XmlDocument doc = new XmlDocument();
                XmlElement el = doc.CreateElement("Status");
                el.AppendChild(doc.CreateTextNode(qualificationId));
                xmlels.Add(el);

                if (!string.IsNullOrEmpty(m_FieldLastQualificationId))
                {
                    el = doc.CreateElement(m_FieldLastQualificationId);
                    el.AppendChild(doc.CreateTextNode(qualificationId));
                    xmlels.Add(el);
                }

                if (!string.IsNullOrEmpty(m_FieldLastQualificationDescription))
                {
                    el = doc.CreateElement(m_FieldLastQualificationDescription);
                    try
                    {
                        // Same empty-catch lookup as for agents: a missing admin or an unknown
                        // qualification leaves the description element empty.
                        el.AppendChild(doc.CreateTextNode(m_Admin.GetQualification(qualificationId).Description));
                    }
                    catch { };
                    xmlels.Add(el);
                }

                SFS.sObject so = new SFS.sObject();
                so.type = "CampaignMember";
                so.Id = contactId;
                so.Any = xmlels.ToArray();

                SFS.SaveResult[] results = m_PartnerApi.update(new SFS.sObject[] { so });
                foreach (SFS.SaveResult sr in results)
                {
                    if (sr.success)
                        Monitoring.Log(string.Format("Update succeeded!"), m_ContextTrace);
                    else
                    {
                        Monitoring.Log(string.Format("Update failed with {0} errors", sr.errors.Length), m_ContextTrace);

                        foreach (SFS.Error e in sr.errors)
                            Monitoring.Log(string.Format("\t{0}", e), m_ContextTrace);
                    }
                }
            }
            catch (SoapException ex)
            {
                Monitoring.Log(ex.ToString(), m_ContextTrace);
                // Something goes wrong, reset entirely salesforce connection
                m_PartnerApi = null;
            }
            catch (Exception ex)
            {
                Monitoring.Log(ex.ToString(), m_ContextTrace);
            }
        }

        public void VerifyMissedAndRetryNotBefore(int count, int delayInMinutes, int dialInProgressive)
        {

        }

        public void VerifyMissedAndRetryAt(int count, int delayInMinutes, int dialInProgressive)
        {

        }

        public void VerifyMissedAndDoNotRetry(int count)
        {

        }

        public void VerifyMissedAndCallback(int count, int delayInMinutes, int dialInProgressive)
        {

        }

        #endregion

        #region IContactsDataSource2 Members

        public ContactInformation GetContact(string contactId, string customerId)
        {
            return null;
        }

        public IDictionary<string, int> DBAction(string toExecute)
        {
            return null;
        }

        #endregion

        #region IContactsDataSource3 Members

        /// <summary>
        /// Non-targeted callbacks use exactly the GetNextContacts selection, which already excludes
        /// rows with a target handler. Like that method, it locks rows and updates the
        /// end-detection counters.
        /// </summary>
        public ContactInformation[] GetNonTargetedCallbacks(int count, MediaType media, string currentActivity, bool needDialingModeOverride)
        {
            return GetNextContacts(count, media);
        }

        #endregion

        #region IContactsDataSource4 Members

        /// <summary>
        /// Runs the five-argument Initialize first, then keeps admin. Providers set up with the
        /// five-argument overload have no admin, so descriptions stay empty.
        /// </summary>
        public void Initialize(string id, string connection, string dataSource, XmlNodeList configuration, NameValueCollection extraData, ZalriRex.Admin.AdminAccess admin)
        {
            Initialize(id, connection, dataSource, configuration, extraData);
            m_Admin = admin;
        }

        #endregion

        /// <summary>
        /// Resolves a CampaignMember id to the id of its lead or, failing that, its contact, for
        /// use as a Task's WhoId. Here Any[0] is the Lead element and Any[1] the Contact element,
        /// so a lead takes precedence, the reverse of the fetch methods, where the contact wins.
        /// When nothing matches or the query fails, the given id is returned unchanged.
        /// </summary>
        private string GetLeadOrContactId(string contactId)
        {
            try
            {
                ResetPartnerApi();

                /* Get information about corresponding contact */
                string query = string.Format("SELECT lead.id, contact.id FROM CampaignMember where id = '{0}'", EscapeSoql(contactId));
                SFS.QueryResult qr = m_PartnerApi.query(query);

                if (qr != null && qr.records != null)
                {
                    foreach (SFS.sObject o in qr.records)
                    {
                        XmlNamespaceManager xmlns = new XmlNamespaceManager(o.Any[0].OwnerDocument.NameTable);
                        xmlns.AddNamespace("sf", "urn:sobject.partner.soap.sforce.com");

                        if (o.Any[0].SelectSingleNode("sf:Id", xmlns) != null)
                        {
                            return o.Any[0].SelectSingleNode("sf:Id", xmlns).InnerText;
                        }

                        if (o.Any[1].SelectSingleNode("sf:Id", xmlns) != null)
                        {
                            return o.Any[1].SelectSingleNode("sf:Id", xmlns).InnerText;
                        }
                    }
                }
            }
            catch (SoapException ex)
            {
                Monitoring.Log(ex.ToString(), m_ContextTrace);
                // Something goes wrong, reset entirely salesforce connection
                m_PartnerApi = null;
            }
            catch (Exception ex)
            {
                Monitoring.Log(ex.ToString(), m_ContextTrace);
            }

            return contactId;
        }

        /// <summary>
        /// Creates an outbound call Task with status In Progress, dated now and linked through
        /// WhoId to the member's lead or contact. It returns the new Task id from the first
        /// successful save result, or null when creation fails or throws.
        /// </summary>
        private string CreateTask(string contactId)
        {
            try
            {
                ResetPartnerApi();

                List<XmlElement> xmlels = new List<XmlElement>();
                XmlDocument doc = new XmlDocument();

                XmlElement el = doc.CreateElement("Subject");
                el.AppendChild(doc.CreateTextNode("Call"));
                xmlels.Add(el);

                el = doc.CreateElement("ActivityDate");
                el.AppendChild(doc.CreateTextNode(XmlConvert.ToString(DateTime.Now)));
                xmlels.Add(el);

                el = doc.CreateElement("CallObject");
                el.AppendChild(doc.CreateTextNode("NCS 2.2"));
                xmlels.Add(el);

                el = doc.CreateElement("CallType");
                el.AppendChild(doc.CreateTextNode("Outbound"));
                xmlels.Add(el);

                el = doc.CreateElement("WhoId");
                // Runs its own query, so creating a Task costs a query plus a create. If that
                // lookup fails, WhoId receives the CampaignMember id itself.
                el.AppendChild(doc.CreateTextNode(GetLeadOrContactId(contactId)));
                xmlels.Add(el);

                el = doc.CreateElement("Status");
                el.AppendChild(doc.CreateTextNode("In Progress"));
                xmlels.Add(el);

                SFS.sObject so = new SFS.sObject();
                so.type = "Task";
                so.Any = xmlels.ToArray();

                SFS.SaveResult[] results = m_PartnerApi.create(new SFS.sObject[] { so });
                foreach (SFS.SaveResult sr in results)
                {
                    if (sr.success)
                    {
                        Monitoring.Log(string.Format("Creation succeeded!"), m_ContextTrace);
                        return sr.id;
                    }
                    else
                    {
                        Monitoring.Log(string.Format("Creation failed with {0} errors", sr.errors.Length), m_ContextTrace);

                        foreach (SFS.Error e in sr.errors)
                            Monitoring.Log(string.Format("\t{0}", e), m_ContextTrace);
                    }
                }
            }
            catch (SoapException ex)
            {
                Monitoring.Log(ex.ToString(), m_ContextTrace);
                // Something goes wrong, reset entirely salesforce connection
                m_PartnerApi = null;
            }
            catch (Exception ex)
            {
                Monitoring.Log(ex.ToString(), m_ContextTrace);
            }

            return null;
        }

        /// <summary>
        /// Closes a Task created by CreateTask by setting status Completed, the call duration in
        /// whole seconds and the disposition text. The cast truncates, so 95.7 seconds is stored as
        /// 95. Failures are only logged.
        /// </summary>
        private void CompleteTask(string taskId, TimeSpan callDuration, string callResult)
        {
            try
            {
                ResetPartnerApi();

                List<XmlElement> xmlels = new List<XmlElement>();
                XmlDocument doc = new XmlDocument();

                XmlElement el = doc.CreateElement("CallDurationInSeconds");
                el.AppendChild(doc.CreateTextNode(XmlConvert.ToString((int)callDuration.TotalSeconds)));
                xmlels.Add(el);

                el = doc.CreateElement("Status");
                el.AppendChild(doc.CreateTextNode("Completed"));
                xmlels.Add(el);

                el = doc.CreateElement("CallDisposition");
                el.AppendChild(doc.CreateTextNode(callResult));
                xmlels.Add(el);

                SFS.sObject so = new SFS.sObject();
                so.type = "Task";
                so.Id = taskId;
                so.Any = xmlels.ToArray();

                SFS.SaveResult[] results = m_PartnerApi.update(new SFS.sObject[] { so });
                foreach (SFS.SaveResult sr in results)
                {
                    if (sr.success)
                        Monitoring.Log(string.Format("Update succeeded!"), m_ContextTrace);
                    else
                    {
                        Monitoring.Log(string.Format("Update failed with {0} errors", sr.errors.Length), m_ContextTrace);

                        foreach (SFS.Error e in sr.errors)
                            Monitoring.Log(string.Format("\t{0}", e), m_ContextTrace);
                    }
                }
            }
            catch (SoapException ex)
            {
                Monitoring.Log(ex.ToString(), m_ContextTrace);
                // Something goes wrong, reset entirely salesforce connection
                m_PartnerApi = null;
            }
            catch (Exception ex)
            {
                Monitoring.Log(ex.ToString(), m_ContextTrace);
            }
        }

        /// <summary>
        /// Creates the Task and records (task id, now, no qualification) for the member, replacing
        /// any earlier entry. A redial therefore restarts the duration and drops any qualification
        /// set before it. The entry is stored even when task creation returned null.
        /// </summary>
        public void SetDialingStarted(string contactId)
        {
            var taskId = CreateTask(contactId);
            if (m_History.ContainsKey(contactId))
                m_History[contactId] = new Tuple<string, DateTime, string>(taskId, DateTime.Now, null);
            else
                m_History.TryAdd(contactId, new Tuple<string, DateTime, string>(taskId, DateTime.Now, null));
        }

        /// <summary>
        /// Completes the member's Task with the time since dialing started and a disposition naming
        /// the agent, plus the qualification description when one was recorded, then removes the
        /// history entry. For a start at 10:00:00 and termination at 10:02:30, the Task gets 150
        /// seconds. Without an entry nothing happens. If an admin lookup throws, including when no
        /// admin was set, the exception is logged, the Task is not completed, and the entry remains
        /// until SetDialingStarted replaces it or a later call succeeds.
        /// </summary>
        public void SetContactTerminated(string contactId, string agentId)
        {
            try
            {
                if (m_History.ContainsKey(contactId))
                {
                    if (string.IsNullOrEmpty(m_History[contactId].Item3))
                    {
                        CompleteTask(m_History[contactId].Item1,
                            DateTime.Now.Subtract(m_History[contactId].Item2),
                            string.Format("Handled by {0}", m_Admin.GetAgent(agentId).DisplayText));
                    }
                    else
                    {
                        CompleteTask(m_History[contactId].Item1,
                            DateTime.Now.Subtract(m_History[contactId].Item2),
                            string.Format("Handled by {0}: {1}", m_Admin.GetAgent(agentId).DisplayText, m_Admin.GetQualification(m_History[contactId].Item3).Description));
                    }
                    Tuple<string, DateTime, string> v;
                    // Removal happens only after CompleteTask returns. CompleteTask catches its
                    // own service errors, so a failed Task update still clears the entry.
                    m_History.TryRemove(contactId, out v);
                }
            }
            catch (Exception e)
            {
                Monitoring.Log(e.ToString(), m_ContextTrace);
            }
        }
    }
}
