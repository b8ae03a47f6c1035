namespace ZalriRex.Admin {
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Diagnostics;
    using ZalriRex;
    using System.Xml.Serialization;
    using System.Threading;
    using System.Configuration;
    using System.Linq;
    using System.Runtime.Serialization.Formatters.Binary;

    /// <summary>
    /// This class manages synchronization of data between the NCS application and the NCS database.
    /// </summary>
    public partial class AdminAccess {
        /// <summary>
        /// Synchronously update all data in the AdminAccess with the database.
        /// </summary>
        private void Initialize() {
            // Throttles CheckMaintenanceSchedule() to at most once a minute; mw holds the last run time, so repeated
            // calls inside that minute skip it.
            if (DateTime.Now.Subtract(mw).TotalMinutes > 1) {
                mw = DateTime.Now;
                CheckMaintenanceSchedule();
            }
            // an is a one-shot request flag, cleared before the work starts so a request raised
            // while this pass runs is kept for the next call rather than lost.
            if (this.an) {
                this.an = false;
                bool flag = false;
                // flag records that this pass is the first load (al still false); only that pass
                // runs the campaign field refresh and the qa callback further down.
                if (!this.al) {
                    flag = true;
                    this.si();
                }
                Monitoring.Log(string.Format("Updating data {0}", this.ae), "AdminAccess");
                // TryEnter rather than lock: if SyncUpdate or another pass already holds av, this
                // whole update is skipped instead of waiting, and an is set again for the next call.
                if (Monitor.TryEnter(this.av)) {
                    try {
                        // When aa is set, a forced collection before each reading makes the two
                        // logged private-memory figures comparable across one loop.
                        if (this.aa)
                        {
                            System.GC.Collect();
                            Monitoring.Log(string.Format("*** Memory tracking loop start {0}", Process.GetCurrentProcess().PrivateMemorySize64), "AdminAccess");
                        }
                        // u keeps the previous value of t, so a change in the AppDomain slot
                        // between passes can be detected below.
                        this.u = this.t;
                        this.t = AppDomain.CurrentDomain.GetData("6829ac25-11a3-47ee-8911-9000b0719775") as int?;
                        // The && chain short-circuits: the first loader that returns false stops
                        // every loader after it, so order matters. sh() runs when every loader
                        // returns true, or, whatever they return, when the AppDomain value has
                        // changed since the last pass.
                        if ((this.LoadCampaigns() && this.LoadQueues() && this.LoadPauses() && this.LoadDynamicParameterLinks() && this.LoadSettings() && this.LoadCarriers() && this.LoadNumberingPlanEntries() && this.LoadResourceCarriers() && this.LoadNumberFormats() && this.LoadViewRestrictions() && this.LoadCallbackRules() && this.LoadAddressBooks() && this.LoadCallbackRuleActions() && this.LoadAddressBookEntries() && this.LoadImportModels() && this.LoadImportModelSteps() && this.LoadAttachments() && this.LoadPredefinedTexts() && this.LoadQualifications() && this.LoadPhones() && this.LoadNumberingRules() && this.LoadPlannings() && this.LoadPlanningTimeSpans() && this.LoadSpecialDays() && this.LoadReportSettings() && this.LoadTranslations() && this.LoadClosedActions() && this.LoadAppointmentsAreas() && this.LoadAppointmentsMembers() && this.LoadAppointmentsSkills() && this.LoadAppointmentsMemberSkills() && this.LoadAppointmentsLanguages() && this.LoadAppointmentsMemberLanguages() && this.LoadAppointmentsContexts() && this.LoadAppointmentsRelations() && this.LoadResources() && this.LoadLocations() && this.LoadLocationCosts() && this.LoadTopics() && this.LoadTeams() && this.LoadRoles() && this.LoadSecurityContexts() && this.LoadRoleMembers() && this.LoadObjectsSecurity() && this.LoadRights() && this.LoadSkills() && this.LoadLanguages() && this.LoadPrompts() && this.LoadCrossPoints() && this.LoadAgentsTeams() && this.LoadAgentsSkills() && this.LoadQualificationsExclusions() && this.LoadAgentsLanguages() && this.LoadActivitiesSkills() && this.LoadActivitiesLanguages() && this.LoadActivitiesQueues() && this.LoadAgents() && this.LoadPreprocessors() && this.LoadPlugins() && this.LoadActivities() && this.LoadInboundActivities() && this.LoadOutboundActivities() && this.LoadAmdSettings()) || this.t != this.u)
                        {
                            this.sh();
                        }
                        if (this.aa) {
                            System.GC.Collect();
                            Monitoring.Log(string.Format("*** Memory tracking loop end {0}", Process.GetCurrentProcess().PrivateMemorySize64), "AdminAccess");
                        }
                    }
                    catch (Exception exception) {
                        Monitoring.Log(exception, "AdminAccess");
                        try
                        {
                            this.A();
                        }
                        catch (Exception exception2)
                        {
                            Monitoring.Log(exception2, "AdminAccess");
                        }
                    }
                    finally {
                        // Reached only when TryEnter succeeded, so Exit always pairs with a held
                        // lock.
                        Monitor.Exit(this.av);
                    }
                }
                else
                    this.an = true;
                // This block runs outside the lock, and runs on the first load even if the guarded
                // update above was skipped or threw.
                if (flag) {
                    if (this.aj) {
                        // Entries in campaigns may be null; only non-null, active campaigns get G() and
                        // A() with their system, user and quotas tables.
                        for (int i = 0; i < this.campaigns.Length; i++) {
                            Campaign campaign = this.campaigns[i];
                            if ((campaign != null) && campaign.Active) {
                                this.G(campaign.Id, campaign.SystemTable, campaign.UserTable, campaign.QuotasTable);
                                this.A(campaign);
                            }
                        }
                        // A no-op update that rewrites every Description with its own value, so
                        // every Campaigns row is touched once.
                        this.campaignManager.ExecuteCommand("Update Campaigns set Description = Description");
                        // For each inactive campaign whose database exists and whose UserTable is
                        // set, regenerates FieldsConfig through GenerateFieldsConfig. Errors are
                        // caught per row and only printed, so one bad campaign does not stop the
                        // cursor.
                        this.campaignManager.ExecuteCommand("declare @id char(32)    \r\ndeclare @userTable nvarchar(250)\r\ndeclare @dbName nvarchar(250)\r\ndeclare @xmlval xml\r\n\r\ndeclare dblist2 cursor STATIC FORWARD_ONLY for select c.UserTable, c.DatabaseName, c.id from Campaigns c where c.Active = 0\r\n\r\n\r\nopen dblist2\r\nfetch next from dblist2 into @userTable, @dbName, @id\r\nwhile @@FETCH_STATUS = 0\r\nbegin\r\n    begin try\r\n        if DB_ID(@dbName) > 0 and @userTable is not null\r\n        begin\r\n            EXEC GenerateFieldsConfig @dbName, @userTable, @xmlval output\r\n\r\n            update Campaigns set FieldsConfig = @xmlval where id = @id\r\n\r\n        end\r\n    end try\r\n    begin catch\r\n        print ERROR_MESSAGE()\r\n    end catch\r\n    fetch next from dblist2 into @userTable, @dbName, @id\r\nend\r\n\r\nclose dblist2\r\ndeallocate dblist2");
                    }
                    // qa is raised once, after the first completed load, and al then blocks any
                    // repeat from here or from SyncUpdate.
                    if (this.qa != null) {
                        this.qa();
                    }
                    this.al = true;
                }
            }
        }

        /// <summary>
        /// This method synchronously polls the database for changes.
        /// </summary>
        public void SyncUpdate() {
            // Unlike Initialize(), this blocks until av is free, so callers always get a full pass. There
            // is no an check and no throttled CheckMaintenanceSchedule() call.
            lock (this.av) {
                try {
                    if (this.aa)
                    {
                        System.GC.Collect();
                        Monitoring.Log(string.Format("*** Memory tracking sync update start {0}", Process.GetCurrentProcess().PrivateMemorySize64), "AdminAccess");
                    }
                    // The same loaders as Initialize(), and the short-circuit stops at the first
                    // false. There is no AppDomain-value check here, so only
                    // the loaders' results decide whether sh() runs.
                    if (this.LoadCampaigns() && this.LoadQueues() && this.LoadPauses() && this.LoadDynamicParameterLinks() && this.LoadSettings() && this.LoadCarriers() && this.LoadNumberingPlanEntries() && this.LoadResourceCarriers() && this.LoadNumberFormats() && this.LoadViewRestrictions() && this.LoadCallbackRules() && this.LoadAddressBooks() && this.LoadCallbackRuleActions() && this.LoadAddressBookEntries() && this.LoadImportModels() && this.LoadImportModelSteps() && this.LoadAttachments() && this.LoadPredefinedTexts() && this.LoadQualifications() && this.LoadPhones() && this.LoadNumberingRules() && this.LoadPlannings() && this.LoadPlanningTimeSpans() && this.LoadSpecialDays() && this.LoadReportSettings() && this.LoadTranslations() && this.LoadClosedActions() && this.LoadAppointmentsAreas() && this.LoadAppointmentsMembers() && this.LoadAppointmentsSkills() && this.LoadAppointmentsMemberSkills() && this.LoadAppointmentsLanguages() && this.LoadAppointmentsMemberLanguages() && this.LoadAppointmentsContexts() && this.LoadAppointmentsRelations() && this.LoadResources() && this.LoadLocations() && this.LoadLocationCosts() && this.LoadTopics() && this.LoadTeams() && this.LoadRoles() && this.LoadSecurityContexts() && this.LoadRoleMembers() && this.LoadObjectsSecurity() && this.LoadRights() && this.LoadSkills() && this.LoadLanguages() && this.LoadPrompts() && this.LoadCrossPoints() && this.LoadAgentsTeams() && this.LoadAgentsSkills() && this.LoadQualificationsExclusions() && this.LoadAgentsLanguages() && this.LoadActivitiesSkills() && this.LoadActivitiesLanguages() && this.LoadActivitiesQueues() && this.LoadAgents() && this.LoadPreprocessors() && this.LoadPlugins() && this.LoadActivities() && this.LoadInboundActivities() && this.LoadOutboundActivities() && this.LoadAmdSettings())
                        this.sh();
                    if (this.aa)
                    {
                        System.GC.Collect();
                        Monitoring.Log(string.Format("*** Memory tracking sync update end {0}", Process.GetCurrentProcess().PrivateMemorySize64), "AdminAccess");
                    }
                } catch (Exception exception) {
                    Monitoring.Log(exception, "AdminAccess");
                }
            }
            // If SyncUpdate finishes the first load, qa fires here instead of in Initialize(). Campaign
            // field configurations are not refreshed on this path.
            if (!this.al && this.qa != null) {
                this.qa();
                this.al = true;
            }
        }

        #region update delegate callers
        /// <summary>
        /// Compares two campaign snapshots by Id. Every current item whose Id matches a previous
        /// one and is not Equal raises campaignDataChanged(current, previous). Every current item with no match
        /// raises nd. Every previous Id left over raises nb, in SortedList key order. Returns true
        /// if any of these happened.
        /// </summary>
        private bool CompareCampaigns(Campaign[] current, Campaign[] previous) {
            bool flag = false;
            // Ids must be unique within previous, because SortedList.Add throws on a duplicate
            // key. A duplicate Id in current would be matched twice and the second time reported
            // as a change, since the first match has already been removed from list.
            SortedList<string, Campaign> list = new SortedList<string, Campaign>();
            for (int j = 0; j < previous.Length; j++) {
                list.Add(previous[j].Id, previous[j]);
            }
            for (int i = 0; i < current.Length; i++) {
                bool flag2 = false;
                // Linear search per item, so a pass costs about current × previous comparisons;
                // for example 500 × 500 gives 250,000 Id checks.
                for (int k = 0; k < previous.Length; k++) {
                    if (previous[k].Id.Equals(current[i].Id)) {
                        list.Remove(previous[k].Id);
                        flag2 = true;
                        if (!previous[k].Equals(current[i])) {
                            flag = true;
                            if (this.campaignDataChanged != null) {
                                this.campaignDataChanged(current[i], previous[k]);
                            }
                        }
                        break;
                    }
                }
                if (!flag2) {
                    flag = true;
                    if (this.nd != null) {
                        this.nd(current[i]);
                    }
                }
            }
            // What is still in list had no counterpart in current, so those items were removed.
            for (int i = 0; i < list.Count; i++) {
                flag = true;
                if (this.nb != null) {
                    this.nb(list.Values[i]);
                }
            }
            return flag;
        }
        /// <summary>
        /// The same diff for queues: queueDataChanged on change, ng on add, ne on remove.
        /// </summary>
        private bool CompareQueues(Queue[] current, Queue[] previous) {
            bool flag = false;
            SortedList<string, Queue> list = new SortedList<string, Queue>();
            for (int j = 0; j < previous.Length; j++) {
                list.Add(previous[j].Id, previous[j]);
            }
            for (int i = 0; i < current.Length; i++) {
                bool flag2 = false;
                for (int k = 0; k < previous.Length; k++) {
                    if (previous[k].Id.Equals(current[i].Id)) {
                        list.Remove(previous[k].Id);
                        flag2 = true;
                        if (!previous[k].Equals(current[i])) {
                            flag = true;
                            if (this.queueDataChanged != null) {
                                this.queueDataChanged(current[i], previous[k]);
                            }
                        }
                        break;
                    }
                }
                if (!flag2) {
                    flag = true;
                    if (this.ng != null) {
                        this.ng(current[i]);
                    }
                }
            }
            for (int i = 0; i < list.Count; i++) {
                flag = true;
                if (this.ne != null) {
                    this.ne(list.Values[i]);
                }
            }
            return flag;
        }
        /// <summary>
        /// The same diff for pauses: pauseDataChanged on change, nj on add, nh on remove.
        /// </summary>
        private bool ComparePauses(Pause[] current, Pause[] previous) {
            bool flag = false;
            SortedList<string, Pause> list = new SortedList<string, Pause>();
            for (int j = 0; j < previous.Length; j++) {
                list.Add(previous[j].Id, previous[j]);
            }
            for (int i = 0; i < current.Length; i++) {
                bool flag2 = false;
                for (int k = 0; k < previous.Length; k++) {
                    if (previous[k].Id.Equals(current[i].Id)) {
                        list.Remove(previous[k].Id);
                        flag2 = true;
                        if (!previous[k].Equals(current[i])) {
                            flag = true;
                            if (this.pauseDataChanged != null) {
                                this.pauseDataChanged(current[i], previous[k]);
                            }
                        }
                        break;
                    }
                }
                if (!flag2) {
                    flag = true;
                    if (this.nj != null) {
                        this.nj(current[i]);
                    }
                }
            }
            for (int i = 0; i < list.Count; i++) {
                flag = true;
                if (this.nh != null) {
                    this.nh(list.Values[i]);
                }
            }
            return flag;
        }
        /// <summary>
        /// The same diff for settings: settingDataChanged on change, nm on add, nk on remove.
        /// </summary>
        private bool CompareSettings(Setting[] current, Setting[] previous) {
            bool flag = false;
            SortedList<string, Setting> list = new SortedList<string, Setting>();
            for (int j = 0; j < previous.Length; j++) {
                list.Add(previous[j].Id, previous[j]);
            }
            for (int i = 0; i < current.Length; i++) {
                bool flag2 = false;
                for (int k = 0; k < previous.Length; k++) {
                    if (previous[k].Id.Equals(current[i].Id)) {
                        list.Remove(previous[k].Id);
                        flag2 = true;
                        if (!previous[k].Equals(current[i])) {
                            flag = true;
                            if (this.settingDataChanged != null) {
                                this.settingDataChanged(current[i], previous[k]);
                            }
                        }
                        break;
                    }
                }
                if (!flag2) {
                    flag = true;
                    if (this.nm != null) {
                        this.nm(current[i]);
                    }
                }
            }
            for (int i = 0; i < list.Count; i++) {
                flag = true;
                if (this.nk != null) {
                    this.nk(list.Values[i]);
                }
            }
            return flag;
        }
        /// <summary>
        /// The same diff for carriers: qd on change, qe on add, qc on remove.
        /// </summary>
        private bool CompareCarriers(Carrier[] current, Carrier[] previous) {
            bool flag = false;
            SortedList<string, Carrier> list = new SortedList<string, Carrier>();
            for (int j = 0; j < previous.Length; j++) {
                list.Add(previous[j].Id, previous[j]);
            }
            for (int i = 0; i < current.Length; i++) {
                bool flag2 = false;
                for (int k = 0; k < previous.Length; k++) {
                    if (previous[k].Id.Equals(current[i].Id)) {
                        list.Remove(previous[k].Id);
                        flag2 = true;
                        if (!previous[k].Equals(current[i])) {
                            flag = true;
                            if (this.qd != null) {
                                this.qd(current[i], previous[k]);
                            }
                        }
                        break;
                    }
                }
                if (!flag2) {
                    flag = true;
                    if (this.qe != null) {
                        this.qe(current[i]);
                    }
                }
            }
            for (int i = 0; i < list.Count; i++) {
                flag = true;
                if (this.qc != null) {
                    this.qc(list.Values[i]);
                }
            }
            return flag;
        }
        /// <summary>
        /// Detects only whether anything differs and raises no events; it returns at the first
        /// change or addition found, so later items are never examined.
        /// </summary>
        private bool CompareNumberingPlanEntries(NumberingPlanEntry[] current, NumberingPlanEntry[] previous) {
            bool flag;
            SortedList<string, NumberingPlanEntry> list = new SortedList<string, NumberingPlanEntry>();
            for (int j = 0; j < previous.Length; j++) {
                list.Add(previous[j].Id, previous[j]);
            }
            for (int i = 0; i < current.Length; i++) {
                flag = false;
                for (int k = 0; k < previous.Length; k++) {
                    if (previous[k].Id.Equals(current[i].Id)) {
                        list.Remove(previous[k].Id);
                        flag = true;
                        if (!previous[k].Equals(current[i])) {
                            return true;
                        }
                        break;
                    }
                }
                if (!flag) {
                    return true;
                }
            }
            // Any entry left in list is an Id that disappeared from current.
            if (list.Count > 0) {
                return true;
            }
            return false;
        }
        /// <summary>
        /// The key is ResourceId and CarrierId joined with no separator, so "ab"+"c" and "a"+"bc"
        /// give the same key. A collision makes Add throw on previous, or makes two different pairs
        /// match each other.
        /// </summary>
        private bool CompareResourceCarriers(ResourceCarrier[] current, ResourceCarrier[] previous) {
            bool flag;
            SortedList<string, ResourceCarrier> list = new SortedList<string, ResourceCarrier>();
            for (int j = 0; j < previous.Length; j++) {
                list.Add(previous[j].ResourceId + previous[j].CarrierId, previous[j]);
            }
            for (int i = 0; i < current.Length; i++) {
                flag = false;
                for (int k = 0; k < previous.Length; k++) {
                    if ((previous[k].ResourceId + previous[k].CarrierId).Equals(current[i].ResourceId + current[i].CarrierId)) {
                        list.Remove(previous[k].ResourceId + previous[k].CarrierId);
                        flag = true;
                        if (!previous[k].Equals(current[i])) {
                            return true;
                        }
                        break;
                    }
                }
                if (!flag) {
                    return true;
                }
            }
            if (list.Count > 0) {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Same test as the other diffs but with no events; unlike SC it always walks the whole
        /// list before returning.
        /// </summary>
        private bool CompareNumberFormats(NumberFormat[] current, NumberFormat[] previous) {
            bool flag = false;
            SortedList<string, NumberFormat> list = new SortedList<string, NumberFormat>();
            for (int j = 0; j < previous.Length; j++) {
                list.Add(previous[j].Id, previous[j]);
            }
            for (int i = 0; i < current.Length; i++) {
                bool flag2 = false;
                for (int k = 0; k < previous.Length; k++) {
                    if (previous[k].Id.Equals(current[i].Id)) {
                        list.Remove(previous[k].Id);
                        flag2 = true;
                        if (!previous[k].Equals(current[i])) {
                            flag = true;
                        }
                        break;
                    }
                }
                if (!flag2) {
                    flag = true;
                }
            }
            for (int i = 0; i < list.Count; i++) {
                flag = true;
            }
            return flag;
        }
        /// <summary>
        /// Keyed by UserId and Precedence together, formatted as "{UserId}-{Precedence}" (for
        /// example "u1-2"). Raises ViewRestrictionUpdatedEvent on change, ViewRestrictionDeletedEvent on add, ViewRestrictionAddedEvent on remove.
        /// </summary>
        private bool CompareViewRestrictions(ViewRestriction[] current, ViewRestriction[] previous) {
            bool flag = false;
            SortedList<string, ViewRestriction> list = new SortedList<string, ViewRestriction>();
            for (int j = 0; j < previous.Length; j++) {
                list.Add(string.Format("{0}-{1}", previous[j].UserId, previous[j].Precedence), previous[j]);
            }
            for (int i = 0; i < current.Length; i++) {
                bool flag2 = false;
                for (int k = 0; k < previous.Length; k++) {
                    // The match uses the two fields directly, not the formatted key, so it does
                    // not depend on the dash separator.
                    if (previous[k].UserId.Equals(current[i].UserId) && previous[k].Precedence.Equals(current[i].Precedence)) {
                        list.Remove(string.Format("{0}-{1}", previous[k].UserId, previous[k].Precedence));
                        flag2 = true;
                        if (!previous[k].Equals(current[i])) {
                            flag = true;
                            if (this.ViewRestrictionUpdatedEvent != null) {
                                this.ViewRestrictionUpdatedEvent(current[i], previous[k]);
                            }
                        }
                        break;
                    }
                }
                if (!flag2) {
                    flag = true;
                    if (this.ViewRestrictionDeletedEvent != null) {
                        this.ViewRestrictionDeletedEvent(current[i]);
                    }
                }
            }
            for (int i = 0; i < list.Count; i++) {
                flag = true;
                if (this.ViewRestrictionAddedEvent != null) {
                    this.ViewRestrictionAddedEvent(list.Values[i]);
                }
            }
            return flag;
        }
        /// <summary>
        /// The same diff for callback rules: CallbackRuleUpdatedEvent on change, CallbackRuleDeletedEvent on add, CallbackRuleAddedEvent on remove.
        /// </summary>
        private bool CompareCallbackRules(CallbackRule[] current, CallbackRule[] previous) {
            bool flag = false;
            SortedList<string, CallbackRule> list = new SortedList<string, CallbackRule>();
            for (int j = 0; j < previous.Length; j++) {
                list.Add(previous[j].Id, previous[j]);
            }
            for (int i = 0; i < current.Length; i++) {
                bool flag2 = false;
                for (int k = 0; k < previous.Length; k++) {
                    if (previous[k].Id.Equals(current[i].Id)) {
                        list.Remove(previous[k].Id);
                        flag2 = true;
                        if (!previous[k].Equals(current[i])) {
                            flag = true;
                            if (this.CallbackRuleUpdatedEvent != null) {
                                this.CallbackRuleUpdatedEvent(current[i], previous[k]);
                            }
                        }
                        break;
                    }
                }
                if (!flag2) {
                    flag = true;
                    if (this.CallbackRuleDeletedEvent != null) {
                        this.CallbackRuleDeletedEvent(current[i]);
                    }
                }
            }
            for (int i = 0; i < list.Count; i++) {
                flag = true;
                if (this.CallbackRuleAddedEvent != null) {
                    this.CallbackRuleAddedEvent(list.Values[i]);
                }
            }
            return flag;
        }
        /// <summary>
        /// The same diff for address books: AddressBookUpdatedEvent on change, AddressBookDeletedEvent on add, AddressBookAddedEvent on remove.
        /// </summary>
        private bool CompareAddressBooks(AddressBook[] current, AddressBook[] previous) {
            bool flag = false;
            SortedList<string, AddressBook> list = new SortedList<string, AddressBook>();
            for (int j = 0; j < previous.Length; j++) {
                list.Add(previous[j].Id, previous[j]);
            }
            for (int i = 0; i < current.Length; i++) {
                bool flag2 = false;
                for (int k = 0; k < previous.Length; k++) {
                    if (previous[k].Id.Equals(current[i].Id)) {
                        list.Remove(previous[k].Id);
                        flag2 = true;
                        if (!previous[k].Equals(current[i])) {
                            flag = true;
                            if (this.AddressBookUpdatedEvent != null) {
                                this.AddressBookUpdatedEvent(current[i], previous[k]);
                            }
                        }
                        break;
                    }
                }
                if (!flag2) {
                    flag = true;
                    if (this.AddressBookDeletedEvent != null) {
                        this.AddressBookDeletedEvent(current[i]);
                    }
                }
            }
            for (int i = 0; i < list.Count; i++) {
                flag = true;
                if (this.AddressBookAddedEvent != null) {
                    this.AddressBookAddedEvent(list.Values[i]);
                }
            }
            return flag;
        }
        /// <summary>
        /// Always reports a change regardless of input, and raises no events.
        /// </summary>
        private bool CompareImportModels(ImportModel[] current, ImportModel[] previous) {
            return true;
        }

        /// <summary>
        /// Always reports a change regardless of input, and raises no events.
        /// </summary>
        private bool CompareImportModelSteps(ImportModelStep[] current, ImportModelStep[] previous) {
            return true;
        }
        /// <summary>
        /// The same diff for preprocessors: preprocessorDataChanged on change, np on add, nn on remove.
        /// </summary>
        private bool ComparePreprocessors(Preprocessor[] current, Preprocessor[] previous) {
            bool flag = false;
            SortedList<string, Preprocessor> list = new SortedList<string, Preprocessor>();
            for (int j = 0; j < previous.Length; j++) {
                list.Add(previous[j].Id, previous[j]);
            }
            for (int i = 0; i < current.Length; i++) {
                bool flag2 = false;
                for (int k = 0; k < previous.Length; k++) {
                    if (previous[k].Id.Equals(current[i].Id)) {
                        list.Remove(previous[k].Id);
                        flag2 = true;
                        if (!previous[k].Equals(current[i])) {
                            flag = true;
                            if (this.preprocessorDataChanged != null) {
                                this.preprocessorDataChanged(current[i], previous[k]);
                            }
                        }
                        break;
                    }
                }
                if (!flag2) {
                    flag = true;
                    if (this.np != null) {
                        this.np(current[i]);
                    }
                }
            }
            for (int i = 0; i < list.Count; i++) {
                flag = true;
                if (this.nn != null) {
                    this.nn(list.Values[i]);
                }
            }
            return flag;
        }
        /// <summary>
        /// The same diff for plugins: pluginDataChanged on change, ns on add, nq on remove.
        /// </summary>
        private bool ComparePlugins(Plugin[] current, Plugin[] previous) {
            bool flag = false;
            SortedList<string, Plugin> list = new SortedList<string, Plugin>();
            for (int j = 0; j < previous.Length; j++) {
                list.Add(previous[j].Id, previous[j]);
            }
            for (int i = 0; i < current.Length; i++) {
                bool flag2 = false;
                for (int k = 0; k < previous.Length; k++) {
                    if (previous[k].Id.Equals(current[i].Id)) {
                        list.Remove(previous[k].Id);
                        flag2 = true;
                        if (!previous[k].Equals(current[i])) {
                            flag = true;
                            if (this.pluginDataChanged != null) {
                                this.pluginDataChanged(current[i], previous[k]);
                            }
                        }
                        break;
                    }
                }
                if (!flag2) {
                    flag = true;
                    if (this.ns != null) {
                        this.ns(current[i]);
                    }
                }
            }
            for (int i = 0; i < list.Count; i++) {
                flag = true;
                if (this.nq != null) {
                    this.nq(list.Values[i]);
                }
            }
            return flag;
        }
        /// <summary>
        /// The same diff for AMD settings: amdSettingsDataChanged on change, nv on add, nt on remove.
        /// </summary>
        private bool CompareAMDSettings(AmdSettings[] current, AmdSettings[] previous) {
            bool flag = false;
            SortedList<string, AmdSettings> list = new SortedList<string, AmdSettings>();
            for (int j = 0; j < previous.Length; j++) {
                list.Add(previous[j].Id, previous[j]);
            }
            for (int i = 0; i < current.Length; i++) {
                bool flag2 = false;
                for (int k = 0; k < previous.Length; k++) {
                    if (previous[k].Id.Equals(current[i].Id)) {
                        list.Remove(previous[k].Id);
                        flag2 = true;
                        if (!previous[k].Equals(current[i])) {
                            flag = true;
                            if (this.amdSettingsDataChanged != null) {
                                this.amdSettingsDataChanged(current[i], previous[k]);
                            }
                        }
                        break;
                    }
                }
                if (!flag2) {
                    flag = true;
                    if (this.nv != null) {
                        this.nv(current[i]);
                    }
                }
            }
            for (int i = 0; i < list.Count; i++) {
                flag = true;
                if (this.nt != null) {
                    this.nt(list.Values[i]);
                }
            }
            return flag;
        }
        /// <summary>
        /// The same diff for qualifications: qualificationDataChanged on change, ny on add, nw on remove.
        /// </summary>
        private bool CompareQualifications(Qualification[] current, Qualification[] previous) {
            bool flag = false;
            SortedList<string, Qualification> list = new SortedList<string, Qualification>();
            for (int j = 0; j < previous.Length; j++) {
                list.Add(previous[j].Id, previous[j]);
            }
            for (int i = 0; i < current.Length; i++) {
                bool flag2 = false;
                for (int k = 0; k < previous.Length; k++) {
                    if (previous[k].Id.Equals(current[i].Id)) {
                        list.Remove(previous[k].Id);
                        flag2 = true;
                        if (!previous[k].Equals(current[i])) {
                            flag = true;
                            if (this.qualificationDataChanged != null) {
                                this.qualificationDataChanged(current[i], previous[k]);
                            }
                        }
                        break;
                    }
                }
                if (!flag2) {
                    flag = true;
                    if (this.ny != null) {
                        this.ny(current[i]);
                    }
                }
            }
            for (int i = 0; i < list.Count; i++) {
                flag = true;
                if (this.nw != null) {
                    this.nw(list.Values[i]);
                }
            }
            return flag;
        }
        /// <summary>
        /// The same diff for phones: PhoneUpdatedEvent on change, PhoneDeletedEvent on add, PhoneAddedEvent on remove.
        /// </summary>
        private bool ComparePhones(Phone[] current, Phone[] previous) {
            bool flag = false;
            SortedList<string, Phone> list = new SortedList<string, Phone>();
            for (int j = 0; j < previous.Length; j++) {
                list.Add(previous[j].Id, previous[j]);
            }
            for (int i = 0; i < current.Length; i++) {
                bool flag2 = false;
                for (int k = 0; k < previous.Length; k++) {
                    if (previous[k].Id.Equals(current[i].Id)) {
                        list.Remove(previous[k].Id);
                        flag2 = true;
                        if (!previous[k].Equals(current[i])) {
                            flag = true;
                            if (this.PhoneUpdatedEvent != null) {
                                this.PhoneUpdatedEvent(current[i], previous[k]);
                            }
                        }
                        break;
                    }
                }
                if (!flag2) {
                    flag = true;
                    if (this.PhoneDeletedEvent != null) {
                        this.PhoneDeletedEvent(current[i]);
                    }
                }
            }
            for (int i = 0; i < list.Count; i++) {
                flag = true;
                if (this.PhoneAddedEvent != null) {
                    this.PhoneAddedEvent(list.Values[i]);
                }
            }
            return flag;
        }
        /// <summary>
        /// The same diff for numbering rules: NumberingRuleUpdatedEvent on change, NumberingRuleDeletedEvent on add, NumberingRuleAddedEvent on remove.
        /// </summary>
        private bool CompareNumberingRules(NumberingRule[] current, NumberingRule[] previous) {
            bool flag = false;
            SortedList<string, NumberingRule> list = new SortedList<string, NumberingRule>();
            for (int j = 0; j < previous.Length; j++) {
                list.Add(previous[j].Id, previous[j]);
            }
            for (int i = 0; i < current.Length; i++) {
                bool flag2 = false;
                for (int k = 0; k < previous.Length; k++) {
                    if (previous[k].Id.Equals(current[i].Id)) {
                        list.Remove(previous[k].Id);
                        flag2 = true;
                        if (!previous[k].Equals(current[i])) {
                            flag = true;
                            if (this.NumberingRuleUpdatedEvent != null) {
                                this.NumberingRuleUpdatedEvent(current[i], previous[k]);
                            }
                        }
                        break;
                    }
                }
                if (!flag2) {
                    flag = true;
                    if (this.NumberingRuleDeletedEvent != null) {
                        this.NumberingRuleDeletedEvent(current[i]);
                    }
                }
            }
            for (int i = 0; i < list.Count; i++) {
                flag = true;
                if (this.NumberingRuleAddedEvent != null) {
                    this.NumberingRuleAddedEvent(list.Values[i]);
                }
            }
            return flag;
        }
        /// <summary>
        /// The same diff for plannings: PlanningUpdatedEvent on change, PlanningDeletedEvent on add, PlanningAddedEvent on remove.
        /// </summary>
        private bool ComparePlannings(Planning[] current, Planning[] previous) {
            bool flag = false;
            SortedList<string, Planning> list = new SortedList<string, Planning>();
            for (int j = 0; j < previous.Length; j++) {
                list.Add(previous[j].Id, previous[j]);
            }
            for (int i = 0; i < current.Length; i++) {
                bool flag2 = false;
                for (int k = 0; k < previous.Length; k++) {
                    if (previous[k].Id.Equals(current[i].Id)) {
                        list.Remove(previous[k].Id);
                        flag2 = true;
                        if (!previous[k].Equals(current[i])) {
                            flag = true;
                            if (this.PlanningUpdatedEvent != null) {
                                this.PlanningUpdatedEvent(current[i], previous[k]);
                            }
                        }
                        break;
                    }
                }
                if (!flag2) {
                    flag = true;
                    if (this.PlanningDeletedEvent != null) {
                        this.PlanningDeletedEvent(current[i]);
                    }
                }
            }
            for (int i = 0; i < list.Count; i++) {
                flag = true;
                if (this.PlanningAddedEvent != null) {
                    this.PlanningAddedEvent(list.Values[i]);
                }
            }
            return flag;
        }
        /// <summary>
        /// Always reports no change regardless of input.
        /// </summary>
        private bool CompareTranslations(Translation[] current, Translation[] previous) {
            return false;
        }
        /// <summary>
        /// The same diff for resources: ResourceUpdatedEvent on change, ResourceDeletedEvent on add, ResourceAddedEvent on remove.
        /// </summary>
        private bool CompareResources(Resource[] current, Resource[] previous) {
            bool flag = false;
            SortedList<string, Resource> list = new SortedList<string, Resource>();
            for (int j = 0; j < previous.Length; j++) {
                list.Add(previous[j].Id, previous[j]);
            }
            for (int i = 0; i < current.Length; i++) {
                bool flag2 = false;
                for (int k = 0; k < previous.Length; k++) {
                    if (previous[k].Id.Equals(current[i].Id)) {
                        list.Remove(previous[k].Id);
                        flag2 = true;
                        if (!previous[k].Equals(current[i])) {
                            flag = true;
                            if (this.ResourceUpdatedEvent != null) {
                                this.ResourceUpdatedEvent(current[i], previous[k]);
                            }
                        }
                        break;
                    }
                }
                if (!flag2) {
                    flag = true;
                    if (this.ResourceDeletedEvent != null) {
                        this.ResourceDeletedEvent(current[i]);
                    }
                }
            }
            for (int i = 0; i < list.Count; i++) {
                flag = true;
                if (this.ResourceAddedEvent != null) {
                    this.ResourceAddedEvent(list.Values[i]);
                }
            }
            return flag;
        }
        /// <summary>
        /// The same diff for locations: LocationUpdatedEvent on change, LocationDeletedEvent on add, LocationAddedEvent on remove.
        /// </summary>
        private bool CompareLocations(Location[] current, Location[] previous) {
            bool flag = false;
            SortedList<string, Location> list = new SortedList<string, Location>();
            for (int j = 0; j < previous.Length; j++) {
                list.Add(previous[j].Id, previous[j]);
            }
            for (int i = 0; i < current.Length; i++) {
                bool flag2 = false;
                for (int k = 0; k < previous.Length; k++) {
                    if (previous[k].Id.Equals(current[i].Id)) {
                        list.Remove(previous[k].Id);
                        flag2 = true;
                        if (!previous[k].Equals(current[i])) {
                            flag = true;
                            if (this.LocationUpdatedEvent != null) {
                                this.LocationUpdatedEvent(current[i], previous[k]);
                            }
                        }
                        break;
                    }
                }
                if (!flag2) {
                    flag = true;
                    if (this.LocationDeletedEvent != null) {
                        this.LocationDeletedEvent(current[i]);
                    }
                }
            }
            for (int i = 0; i < list.Count; i++) {
                flag = true;
                if (this.LocationAddedEvent != null) {
                    this.LocationAddedEvent(list.Values[i]);
                }
            }
            return flag;
        }
        /// <summary>
        /// Matches on the source and destination pair and reports only changes through LocationCostsUpdatedEvent. Pairs
        /// present on just one side do not set the result.
        /// </summary>
        private bool CompareLocationCosts(LocationCost[] current, LocationCost[] previous) {
            bool flag = false;
            for (int i = 0; i < current.Length; i++) {
                for (int j = 0; j < previous.Length; j++) {
                    if (previous[j].SourceLocation.Equals(current[i].SourceLocation) && previous[j].DestinationLocation.Equals(current[i].DestinationLocation)) {
                        if (!previous[j].Equals(current[i])) {
                            flag = true;
                            if (this.LocationCostsUpdatedEvent != null) {
                                this.LocationCostsUpdatedEvent(current[i], previous[j]);
                            }
                        }
                        break;
                    }
                }
            }
            return flag;
        }
        #endregion
    }
}
