/*
 * Reloads the in-memory administration data from the database and reports what changed.
 * Initialize() and SyncUpdate() both take the av lock and run a fixed chain of Load methods joined
 * with &&, then call sh() when that chain ends true; Initialize() also calls sh() when an
 * AppDomain value differs from its previous reading. Initialize() does nothing unless the an field
 * is set, and it skips the pass when av is busy, whereas SyncUpdate() waits for the lock. The
 * first completed pass sets al and raises initialized; in Initialize() that pass also calls G()
 * and A() for active campaigns and runs two SQL commands. Each Compare method matches an old array
 * against a current one by an Id or composite key and returns whether anything differs, and most
 * of them raise changed, deleted and added events as they go.
 */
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
                // The test is a strict greater-than on local time. Example: with mw at 10:00:00, a
                // call at 10:00:50 is 0.83 minutes later and skips the check, while a call at
                // 10:01:05 is 1.08 minutes later and runs it. A clock set back makes the
                // difference negative, so no check runs until it is more than a minute past mw
                // again.
                mw = DateTime.Now;
                // mw is already stamped, so a failing call still counts as this minute's run. The
                // call is outside any try block, so an exception from it leaves Initialize()
                // before the an test and leaves an, al and av untouched.
                CheckMaintenanceSchedule();
            }
            // an acts as a one-shot request. It is cleared at once and set back to true only when
            // av cannot be taken, so a pass that runs, even one that fails, is not repeated until
            // an is set again.
            if (this.an) {
                this.an = false;
                bool flag = false;
                // flag records that this pass is the first load (al still false); only that pass
                // runs the campaign field refresh and the initialized callback further down.
                if (!this.al) {
                    flag = true;
                    // si() runs on every pass that gets here while al is still false. If av is
                    // then busy, the next pass with an set calls it again.
                    this.si();
                }
                Monitoring.Log(string.Format("Updating data {0}", this.ae), "AdminAccess");
                // TryEnter rather than lock: if SyncUpdate or another pass already holds av, this
                // whole update is skipped instead of waiting, and an is set again for the next call.
                if (Monitor.TryEnter(this.av)) {
                    try {
                        // aa turns on memory tracking. Each time it is set, a full blocking
                        // GC.Collect runs before the private memory size is read, so the start and
                        // end figures are both taken after a collection and can be compared.
                        if (this.aa)
                        {
                            System.GC.Collect();
                            Monitoring.Log(string.Format("*** Memory tracking loop start {0}", Process.GetCurrentProcess().PrivateMemorySize64), "AdminAccess");
                        }
                        // u keeps the previous reading of t, and the two are compared after the
                        // loaders run.
                        this.u = this.t;
                        // The as int? cast gives null when the slot is empty or holds anything
                        // other than a boxed int, and null then takes part in the comparison below
                        // like any other value.
                        this.t = AppDomain.CurrentDomain.GetData("6829ac25-11a3-47ee-8911-9000b0719775") as int?;
                        // Loaders run in this fixed order, and the chain stops at the first one
                        // that returns false, so the loaders after it are not called this pass and
                        // reordering changes which ones run. t != u is evaluated only when the
                        // chain is false. Lifted int? comparison treats null and a number as
                        // different: 5 to null and null to 5 both run sh(), and null to null does
                        // not. Example: LoadQueues() returns false, so LoadPauses() and every
                        // later loader are skipped, but a change of t from 3 to 4 still runs sh().
                        if ((this.LoadCampaigns() && this.LoadQueues() && this.LoadPauses() && this.LoadDynamicParameterLinks() && this.LoadSettings() && this.LoadCarriers() && this.LoadNumberingPlanEntries() && this.LoadResourceCarriers() && this.LoadNumberFormats() && this.LoadViewRestrictions() && this.LoadCallbackRules() && this.LoadAddressBooks() && this.LoadCallbackRuleActions() && this.LoadAddressBookEntries() && this.LoadImportModels() && this.LoadImportModelSteps() && this.LoadAttachments() && this.LoadPredefinedTexts() && this.LoadQualifications() && this.LoadPhones() && this.LoadNumberingRules() && this.LoadPlannings() && this.LoadPlanningTimeSpans() && this.LoadSpecialDays() && this.LoadReportSettings() && this.LoadTranslations() && this.LoadClosedActions() && this.LoadAppointmentsAreas() && this.LoadAppointmentsMembers() && this.LoadAppointmentsSkills() && this.LoadAppointmentsMemberSkills() && this.LoadAppointmentsLanguages() && this.LoadAppointmentsMemberLanguages() && this.LoadAppointmentsContexts() && this.LoadAppointmentsRelations() && this.LoadResources() && this.LoadLocations() && this.LoadLocationCosts() && this.LoadTopics() && this.LoadTeams() && this.LoadRoles() && this.LoadSecurityContexts() && this.LoadRoleMembers() && this.LoadObjectsSecurity() && this.LoadRights() && this.LoadSkills() && this.LoadLanguages() && this.LoadPrompts() && this.LoadCrossPoints() && this.LoadAgentsTeams() && this.LoadAgentsSkills() && this.LoadQualificationsExclusions() && this.LoadAgentsLanguages() && this.LoadActivitiesSkills() && this.LoadActivitiesLanguages() && this.LoadActivitiesQueues() && this.LoadAgents() && this.LoadPreprocessors() && this.LoadPlugins() && this.LoadActivities() && this.LoadInboundActivities() && this.LoadOutboundActivities() && this.LoadAmdSettings()) || this.t != this.u)
                        {
                            // sh() runs while av is held, so it cannot overlap the sh() call in
                            // SyncUpdate().
                            this.sh();
                        }
                        // If a loader or sh() throws, control goes straight to the catch, so this
                        // end measurement is not logged for a failed pass.
                        if (this.aa) {
                            System.GC.Collect();
                            Monitoring.Log(string.Format("*** Memory tracking loop end {0}", Process.GetCurrentProcess().PrivateMemorySize64), "AdminAccess");
                        }
                    }
                    catch (Exception exception) {
                        // Any exception from a loader, from sh() or from the memory logging ends
                        // up here, and the loaders after the failing one do not run this pass. A()
                        // is then called inside its own try, so a second failure is logged instead
                        // of escaping Initialize().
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
                        // Releasing in finally frees av after both success and failure. Everything
                        // below runs outside the lock.
                        Monitor.Exit(this.av);
                    }
                }
                else
                    this.an = true;
                // This block depends only on flag. It runs whether the load above completed,
                // threw, or was skipped because av was busy, so initialized can be raised and al
                // set even when no data was loaded on this pass.
                if (flag) {
                    // aj decides whether the campaign refresh runs. This code is outside the try
                    // block, so an exception from G(), A(campaign) or either ExecuteCommand leaves
                    // Initialize() before al is set, and the next pass that finds an set repeats
                    // the first-load work.
                    if (this.aj) {
                        // Entries in campaigns may be null; only non-null, active campaigns get G() and
                        // A() with their system, user and quotas tables.
                        for (int i = 0; i < this.campaigns.Length; i++) {
                            Campaign campaign = this.campaigns[i];
                            if ((campaign != null) && campaign.Active) {
                                // G() receives the campaign Id and its three table names, and
                                // A(campaign) follows for the same campaign, so each active
                                // campaign is fully handled before the next one.
                                this.G(campaign.Id, campaign.SystemTable, campaign.UserTable, campaign.QuotasTable);
                                this.A(campaign);
                            }
                        }
                        // The UPDATE assigns each row's Description to itself. No stored value
                        // changes, but every row of Campaigns goes through an UPDATE statement.
                        this.campaignManager.ExecuteCommand("Update Campaigns set Description = Description");
                        // The batch walks a static, forward-only cursor over inactive campaigns
                        // (Active = 0). For each row whose DatabaseName gives a positive DB_ID and
                        // whose UserTable is not null, it calls GenerateFieldsConfig and writes
                        // the XML it returns to FieldsConfig. A null or unknown database name
                        // gives a null DB_ID, so that row is skipped. Errors for one row are
                        // caught in T-SQL and printed, so the cursor moves on to the next row.
                        // Active campaigns are not in this cursor; they go through G() and A()
                        // above.
                        this.campaignManager.ExecuteCommand("declare @id char(32)    \r\ndeclare @userTable nvarchar(250)\r\ndeclare @dbName nvarchar(250)\r\ndeclare @xmlval xml\r\n\r\ndeclare dblist2 cursor STATIC FORWARD_ONLY for select c.UserTable, c.DatabaseName, c.id from Campaigns c where c.Active = 0\r\n\r\n\r\nopen dblist2\r\nfetch next from dblist2 into @userTable, @dbName, @id\r\nwhile @@FETCH_STATUS = 0\r\nbegin\r\n    begin try\r\n        if DB_ID(@dbName) > 0 and @userTable is not null\r\n        begin\r\n            EXEC GenerateFieldsConfig @dbName, @userTable, @xmlval output\r\n\r\n            update Campaigns set FieldsConfig = @xmlval where id = @id\r\n\r\n        end\r\n    end try\r\n    begin catch\r\n        print ERROR_MESSAGE()\r\n    end catch\r\n    fetch next from dblist2 into @userTable, @dbName, @id\r\nend\r\n\r\nclose dblist2\r\ndeallocate dblist2");
                    }
                    // initialized is raised once, after the first completed load, and al then blocks any
                    // repeat from here or from SyncUpdate.
                    if (this.initialized != null) {
                        // The delegate is invoked directly. If a handler throws, the exception
                        // leaves Initialize() and al stays false.
                        this.initialized();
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
                // Exceptions are caught inside the lock, so av is released and the initialized
                // check below still runs after a failed pass.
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
                    // A failure here is only logged; A() is not called as it is in Initialize().
                    Monitoring.Log(exception, "AdminAccess");
                }
            }
            // If SyncUpdate finishes the first load, initialized fires here instead of in Initialize(). Campaign
            // field configurations are not refreshed on this path.
            if (!this.al && this.initialized != null) {
                // The test also requires a handler, so with no subscriber al stays false and the
                // next Initialize() pass with an set still runs its first-load branch, including
                // the campaign refresh. A pass whose loaders threw also reaches this point, and al
                // is set only after initialized returns, so a throwing handler leaves al false.
                this.initialized();
                this.al = true;
            }
        }

        #region update delegate callers
        /// <summary>
        /// Compares two campaign snapshots by Id. Every old item whose Id matches a current
        /// one and is not Equal raises campaignDataChanged(old, current). Every old item with no match
        /// raises campaignDeleted. Every current Id left over raises campaignAdded, in SortedList key order. Returns true
        /// if any of these happened.
        /// </summary>
        private bool CompareCampaigns(Campaign[] old, Campaign[] current) {
            // flag is set on the first change, deletion or addition and is never reset. The result
            // is therefore true whenever a difference exists, even if no handler is attached.
            bool flag = false;
            // Ids must be unique within current, because SortedList.Add throws on a duplicate
            // key. A duplicate Id in old would be matched twice and the second time reported
            // as a change, since the first match has already been removed from list.
            SortedList<string, Campaign> list = new SortedList<string, Campaign>();
            for (int j = 0; j < current.Length; j++) {
                // A null element throws NullReferenceException on .Id, and a null Id makes
                // SortedList.Add throw ArgumentNullException, so every item in current needs a
                // non-null Id.
                list.Add(current[j].Id, current[j]);
            }
            // Example: old Ids {a, b} and current Ids {b, c}, with b unchanged. a finds no match
            // and raises campaignDeleted, b matches and raises nothing, and c stays in list and
            // raises campaignAdded at the end; the method returns true.
            for (int i = 0; i < old.Length; i++) {
                bool flag2 = false;
                // Linear search per item, so a pass costs about old × current comparisons;
                // for example 500 × 500 gives 250,000 Id checks.
                for (int k = 0; k < current.Length; k++) {
                    // string.Equals is ordinal and case-sensitive, so "A1" in old and "a1" in
                    // current are treated as different campaigns: one is deleted and the other
                    // added.
                    if (current[k].Id.Equals(old[i].Id)) {
                        // Removing the matched Id leaves in list only the current items that old
                        // lacks. The break then stops the scan at the first match.
                        list.Remove(current[k].Id);
                        flag2 = true;
                        // A change is decided by the element type's own Equals. Both objects are
                        // passed, so handlers see the state before and after.
                        if (!current[k].Equals(old[i])) {
                            flag = true;
                            if (this.campaignDataChanged != null) {
                                // Handlers run synchronously inside the loop. One that throws ends
                                // the comparison at that point, so later items raise nothing and
                                // the return value is lost.
                                this.campaignDataChanged(old[i], current[k]);
                            }
                        }
                        break;
                    }
                }
                if (!flag2) {
                    flag = true;
                    if (this.campaignDeleted != null) {
                        this.campaignDeleted(old[i]);
                    }
                }
            }
            // What is still in list had no counterpart in old, so those items were added.
            for (int i = 0; i < list.Count; i++) {
                flag = true;
                if (this.campaignAdded != null) {
                    // list.Values follows key order under the default string comparer, not the
                    // order of current. For current Ids {"c", "a"}, campaignAdded sees "a" first.
                    this.campaignAdded(list.Values[i]);
                }
            }
            return flag;
        }
        /// <summary>
        /// The same diff for queues: queueDataChanged on change, queueAdded on add, queueDeleted on remove.
        /// </summary>
        private bool CompareQueues(Queue[] old, Queue[] current) {
            // Events follow the order of old: changes and deletions are interleaved as old is
            // walked, and all additions come last. Example: old [q1, q2] and current [q1', q3]
            // raise queueDataChanged(q1, q1'), then queueDeleted(q2), then queueAdded(q3).
            bool flag = false;
            SortedList<string, Queue> list = new SortedList<string, Queue>();
            for (int j = 0; j < current.Length; j++) {
                list.Add(current[j].Id, current[j]);
            }
            for (int i = 0; i < old.Length; i++) {
                bool flag2 = false;
                for (int k = 0; k < current.Length; k++) {
                    if (current[k].Id.Equals(old[i].Id)) {
                        list.Remove(current[k].Id);
                        flag2 = true;
                        if (!current[k].Equals(old[i])) {
                            flag = true;
                            if (this.queueDataChanged != null) {
                                this.queueDataChanged(old[i], current[k]);
                            }
                        }
                        break;
                    }
                }
                if (!flag2) {
                    flag = true;
                    if (this.queueDeleted != null) {
                        this.queueDeleted(old[i]);
                    }
                }
            }
            for (int i = 0; i < list.Count; i++) {
                flag = true;
                if (this.queueAdded != null) {
                    this.queueAdded(list.Values[i]);
                }
            }
            return flag;
        }
        /// <summary>
        /// The same diff for pauses: pauseDataChanged on change, pauseAdded on add, pauseDeleted on remove.
        /// </summary>
        private bool ComparePauses(Pause[] old, Pause[] current) {
            bool flag = false;
            SortedList<string, Pause> list = new SortedList<string, Pause>();
            for (int j = 0; j < current.Length; j++) {
                list.Add(current[j].Id, current[j]);
            }
            for (int i = 0; i < old.Length; i++) {
                // An empty old array reports every current item as added and returns true if
                // current is not empty. Two empty arrays return false and raise nothing.
                bool flag2 = false;
                for (int k = 0; k < current.Length; k++) {
                    if (current[k].Id.Equals(old[i].Id)) {
                        list.Remove(current[k].Id);
                        flag2 = true;
                        if (!current[k].Equals(old[i])) {
                            flag = true;
                            if (this.pauseDataChanged != null) {
                                this.pauseDataChanged(old[i], current[k]);
                            }
                        }
                        break;
                    }
                }
                if (!flag2) {
                    flag = true;
                    if (this.pauseDeleted != null) {
                        this.pauseDeleted(old[i]);
                    }
                }
            }
            for (int i = 0; i < list.Count; i++) {
                flag = true;
                if (this.pauseAdded != null) {
                    this.pauseAdded(list.Values[i]);
                }
            }
            return flag;
        }
        /// <summary>
        /// The same diff for settings: settingDataChanged on change, settingAdded on add, settingDeleted on remove.
        /// </summary>
        private bool CompareSettings(Setting[] old, Setting[] current) {
            bool flag = false;
            SortedList<string, Setting> list = new SortedList<string, Setting>();
            for (int j = 0; j < current.Length; j++) {
                list.Add(current[j].Id, current[j]);
            }
            for (int i = 0; i < old.Length; i++) {
                bool flag2 = false;
                for (int k = 0; k < current.Length; k++) {
                    // A null entry in old throws NullReferenceException here only when current is
                    // not empty. With an empty current, the inner loop never reads it and
                    // settingDeleted receives null.
                    if (current[k].Id.Equals(old[i].Id)) {
                        list.Remove(current[k].Id);
                        flag2 = true;
                        if (!current[k].Equals(old[i])) {
                            flag = true;
                            if (this.settingDataChanged != null) {
                                this.settingDataChanged(old[i], current[k]);
                            }
                        }
                        break;
                    }
                }
                if (!flag2) {
                    flag = true;
                    if (this.settingDeleted != null) {
                        this.settingDeleted(old[i]);
                    }
                }
            }
            for (int i = 0; i < list.Count; i++) {
                flag = true;
                if (this.settingAdded != null) {
                    this.settingAdded(list.Values[i]);
                }
            }
            return flag;
        }
        /// <summary>
        /// The same diff for carriers: carrierDataChanged on change, carrierAdded on add, carrierDeleted on remove.
        /// </summary>
        private bool CompareCarriers(Carrier[] old, Carrier[] current) {
            bool flag = false;
            SortedList<string, Carrier> list = new SortedList<string, Carrier>();
            // SortedList.Add shifts later entries to keep keys ordered, so building the list from
            // unsorted Ids costs more per insert as it grows, on top of the old × current scan
            // below.
            for (int j = 0; j < current.Length; j++) {
                list.Add(current[j].Id, current[j]);
            }
            for (int i = 0; i < old.Length; i++) {
                bool flag2 = false;
                for (int k = 0; k < current.Length; k++) {
                    if (current[k].Id.Equals(old[i].Id)) {
                        list.Remove(current[k].Id);
                        flag2 = true;
                        if (!current[k].Equals(old[i])) {
                            flag = true;
                            if (this.carrierDataChanged != null) {
                                this.carrierDataChanged(old[i], current[k]);
                            }
                        }
                        break;
                    }
                }
                if (!flag2) {
                    flag = true;
                    if (this.carrierDeleted != null) {
                        this.carrierDeleted(old[i]);
                    }
                }
            }
            for (int i = 0; i < list.Count; i++) {
                flag = true;
                if (this.carrierAdded != null) {
                    this.carrierAdded(list.Values[i]);
                }
            }
            return flag;
        }
        /// <summary>
        /// Detects only whether anything differs and raises no events; it returns at the first
        /// change or removal found, so later items are never examined.
        /// </summary>
        private bool CompareNumberingPlanEntries(NumberingPlanEntry[] old, NumberingPlanEntry[] current) {
            bool flag;
            SortedList<string, NumberingPlanEntry> list = new SortedList<string, NumberingPlanEntry>();
            // Building list first still matters: a duplicate or null Id in current throws here,
            // before any comparison is made.
            for (int j = 0; j < current.Length; j++) {
                list.Add(current[j].Id, current[j]);
            }
            for (int i = 0; i < old.Length; i++) {
                flag = false;
                for (int k = 0; k < current.Length; k++) {
                    if (current[k].Id.Equals(old[i].Id)) {
                        list.Remove(current[k].Id);
                        flag = true;
                        if (!current[k].Equals(old[i])) {
                            // The early return skips the remaining items and the final count
                            // check, so the result only says that something differs. Example: for
                            // old [e1, e2] and current [e1 changed], the method returns true at e1
                            // and never looks at e2.
                            return true;
                        }
                        break;
                    }
                }
                if (!flag) {
                    return true;
                }
            }
            // Any entry left in list is an Id that is not in old.
            if (list.Count > 0) {
                return true;
            }
            return false;
        }
        /// <summary>
        /// The key is ResourceId and CarrierId joined with no separator, so "ab"+"c" and "a"+"bc"
        /// give the same key. A collision makes Add throw on current, or makes two different pairs
        /// match each other.
        /// </summary>
        private bool CompareResourceCarriers(ResourceCarrier[] old, ResourceCarrier[] current) {
            bool flag;
            SortedList<string, ResourceCarrier> list = new SortedList<string, ResourceCarrier>();
            for (int j = 0; j < current.Length; j++) {
                list.Add(current[j].ResourceId + current[j].CarrierId, current[j]);
            }
            for (int i = 0; i < old.Length; i++) {
                flag = false;
                for (int k = 0; k < current.Length; k++) {
                    // The composite string is rebuilt for both sides at every step, so each old
                    // item costs two concatenations per current item it is checked against before
                    // a match.
                    if ((current[k].ResourceId + current[k].CarrierId).Equals(old[i].ResourceId + old[i].CarrierId)) {
                        list.Remove(current[k].ResourceId + current[k].CarrierId);
                        flag = true;
                        if (!current[k].Equals(old[i])) {
                            // As with numbering plan entries, the first changed or missing pair
                            // returns at once and no event is raised.
                            return true;
                        }
                        break;
                    }
                }
                if (!flag) {
                    return true;
                }
            }
            // A key left in list exists only in current, so it counts as a difference.
            if (list.Count > 0) {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Computes the same true or false as the event-raising diffs but raises nothing. Unlike
        /// CompareNumberingPlanEntries, it walks every item before returning. Example: old [f1] and
        /// current [f1, f2] with f1 unchanged give true, because f2 stays in list.
        /// </summary>
        private bool CompareNumberFormats(NumberFormat[] old, NumberFormat[] current) {
            bool flag = false;
            SortedList<string, NumberFormat> list = new SortedList<string, NumberFormat>();
            for (int j = 0; j < current.Length; j++) {
                list.Add(current[j].Id, current[j]);
            }
            for (int i = 0; i < old.Length; i++) {
                bool flag2 = false;
                for (int k = 0; k < current.Length; k++) {
                    if (current[k].Id.Equals(old[i].Id)) {
                        list.Remove(current[k].Id);
                        flag2 = true;
                        if (!current[k].Equals(old[i])) {
                            flag = true;
                        }
                        break;
                    }
                }
                if (!flag2) {
                    flag = true;
                }
            }
            // The body only sets flag, so the loop changes the result exactly when list.Count > 0,
            // that is, when some current Id had no match in old.
            for (int i = 0; i < list.Count; i++) {
                flag = true;
            }
            return flag;
        }
        /// <summary>
        /// Keyed by UserId and Precedence together, formatted as "{UserId}-{Precedence}" (for
        /// example "u1-2"). Raises ViewRestrictionUpdatedEvent on change, ViewRestrictionAddedEvent on add, ViewRestrictionDeletedEvent on remove.
        /// </summary>
        private bool CompareViewRestrictions(ViewRestriction[] old, ViewRestriction[] current) {
            bool flag = false;
            SortedList<string, ViewRestriction> list = new SortedList<string, ViewRestriction>();
            for (int j = 0; j < current.Length; j++) {
                // Two current items with the same UserId and Precedence format to the same key,
                // and Add throws, so that pair must be unique within current.
                list.Add(string.Format("{0}-{1}", current[j].UserId, current[j].Precedence), current[j]);
            }
            for (int i = 0; i < old.Length; i++) {
                bool flag2 = false;
                for (int k = 0; k < current.Length; k++) {
                    // Matching compares the two fields directly with Equals, and Remove rebuilds
                    // the formatted key from the same fields. Any change to the key format has to
                    // be made in both the Add and the Remove calls.
                    if (current[k].UserId.Equals(old[i].UserId) && current[k].Precedence.Equals(old[i].Precedence)) {
                        list.Remove(string.Format("{0}-{1}", current[k].UserId, current[k].Precedence));
                        flag2 = true;
                        if (!current[k].Equals(old[i])) {
                            flag = true;
                            if (this.ViewRestrictionUpdatedEvent != null) {
                                this.ViewRestrictionUpdatedEvent(old[i], current[k]);
                            }
                        }
                        break;
                    }
                }
                if (!flag2) {
                    flag = true;
                    if (this.ViewRestrictionDeletedEvent != null) {
                        this.ViewRestrictionDeletedEvent(old[i]);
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
        /// The same diff for callback rules: CallbackRuleUpdatedEvent on change, CallbackRuleAddedEvent on add, CallbackRuleDeletedEvent on remove.
        /// </summary>
        private bool CompareCallbackRules(CallbackRule[] old, CallbackRule[] current) {
            bool flag = false;
            SortedList<string, CallbackRule> list = new SortedList<string, CallbackRule>();
            for (int j = 0; j < current.Length; j++) {
                list.Add(current[j].Id, current[j]);
            }
            for (int i = 0; i < old.Length; i++) {
                bool flag2 = false;
                for (int k = 0; k < current.Length; k++) {
                    if (current[k].Id.Equals(old[i].Id)) {
                        list.Remove(current[k].Id);
                        flag2 = true;
                        // Each raise reads the delegate field again, so a subscriber added by a
                        // handler during this pass receives the later events of the same pass.
                        if (!current[k].Equals(old[i])) {
                            flag = true;
                            if (this.CallbackRuleUpdatedEvent != null) {
                                this.CallbackRuleUpdatedEvent(old[i], current[k]);
                            }
                        }
                        break;
                    }
                }
                if (!flag2) {
                    flag = true;
                    if (this.CallbackRuleDeletedEvent != null) {
                        this.CallbackRuleDeletedEvent(old[i]);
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
        /// The same diff for address books: AddressBookUpdatedEvent on change, AddressBookAddedEvent on add, AddressBookDeletedEvent on remove.
        /// </summary>
        private bool CompareAddressBooks(AddressBook[] old, AddressBook[] current) {
            bool flag = false;
            SortedList<string, AddressBook> list = new SortedList<string, AddressBook>();
            for (int j = 0; j < current.Length; j++) {
                list.Add(current[j].Id, current[j]);
            }
            for (int i = 0; i < old.Length; i++) {
                bool flag2 = false;
                for (int k = 0; k < current.Length; k++) {
                    if (current[k].Id.Equals(old[i].Id)) {
                        list.Remove(current[k].Id);
                        flag2 = true;
                        // An item that Equals its old copy raises nothing. A pass with no
                        // differences returns false and leaves subscribers unnotified.
                        if (!current[k].Equals(old[i])) {
                            flag = true;
                            if (this.AddressBookUpdatedEvent != null) {
                                this.AddressBookUpdatedEvent(old[i], current[k]);
                            }
                        }
                        break;
                    }
                }
                if (!flag2) {
                    flag = true;
                    if (this.AddressBookDeletedEvent != null) {
                        this.AddressBookDeletedEvent(old[i]);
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
        private bool CompareImportModels(ImportModel[] old, ImportModel[] current) {
            // Returns true for any input without reading either array, so import models always
            // count as changed, even for two empty arrays.
            return true;
        }

        private bool CompareImportModelSteps(ImportModelStep[] old, ImportModelStep[] current) {
            // Like CompareImportModels, this returns true for every input, including null or empty
            // arrays.
            return true;
        }
        /// <summary>
        /// The same diff for preprocessors: preprocessorDataChanged on change, preprocessorAdded on add, preprocessorDeleted on remove.
        /// </summary>
        private bool ComparePreprocessors(Preprocessor[] old, Preprocessor[] current) {
            bool flag = false;
            SortedList<string, Preprocessor> list = new SortedList<string, Preprocessor>();
            for (int j = 0; j < current.Length; j++) {
                list.Add(current[j].Id, current[j]);
            }
            for (int i = 0; i < old.Length; i++) {
                bool flag2 = false;
                for (int k = 0; k < current.Length; k++) {
                    // An old item with a null Id matches nothing, because string.Equals(null)
                    // returns false, so it is reported through preprocessorDeleted.
                    if (current[k].Id.Equals(old[i].Id)) {
                        list.Remove(current[k].Id);
                        flag2 = true;
                        if (!current[k].Equals(old[i])) {
                            flag = true;
                            if (this.preprocessorDataChanged != null) {
                                this.preprocessorDataChanged(old[i], current[k]);
                            }
                        }
                        break;
                    }
                }
                if (!flag2) {
                    flag = true;
                    if (this.preprocessorDeleted != null) {
                        this.preprocessorDeleted(old[i]);
                    }
                }
            }
            for (int i = 0; i < list.Count; i++) {
                flag = true;
                if (this.preprocessorAdded != null) {
                    this.preprocessorAdded(list.Values[i]);
                }
            }
            return flag;
        }
        /// <summary>
        /// The same diff for plugins: pluginDataChanged on change, pluginAdded on add, pluginDeleted on remove.
        /// </summary>
        private bool ComparePlugins(Plugin[] old, Plugin[] current) {
            bool flag = false;
            SortedList<string, Plugin> list = new SortedList<string, Plugin>();
            for (int j = 0; j < current.Length; j++) {
                // A second plugin with an Id already in list makes Add throw ArgumentException
                // before any event fires, so a duplicate in current stops the whole comparison
                // with no events raised.
                list.Add(current[j].Id, current[j]);
            }
            for (int i = 0; i < old.Length; i++) {
                bool flag2 = false;
                for (int k = 0; k < current.Length; k++) {
                    if (current[k].Id.Equals(old[i].Id)) {
                        list.Remove(current[k].Id);
                        flag2 = true;
                        if (!current[k].Equals(old[i])) {
                            flag = true;
                            if (this.pluginDataChanged != null) {
                                this.pluginDataChanged(old[i], current[k]);
                            }
                        }
                        break;
                    }
                }
                if (!flag2) {
                    flag = true;
                    if (this.pluginDeleted != null) {
                        this.pluginDeleted(old[i]);
                    }
                }
            }
            for (int i = 0; i < list.Count; i++) {
                flag = true;
                if (this.pluginAdded != null) {
                    this.pluginAdded(list.Values[i]);
                }
            }
            return flag;
        }
        /// <summary>
        /// The same diff for AMD settings: amdSettingsDataChanged on change, amdSettingsAdded on add, amdSettingsDeleted on remove.
        /// </summary>
        private bool CompareAMDSettings(AmdSettings[] old, AmdSettings[] current) {
            bool flag = false;
            SortedList<string, AmdSettings> list = new SortedList<string, AmdSettings>();
            for (int j = 0; j < current.Length; j++) {
                // list is local and rebuilt on every call. Nothing from an earlier comparison is
                // kept, so the two arrays passed in are the only input.
                list.Add(current[j].Id, current[j]);
            }
            for (int i = 0; i < old.Length; i++) {
                bool flag2 = false;
                for (int k = 0; k < current.Length; k++) {
                    if (current[k].Id.Equals(old[i].Id)) {
                        list.Remove(current[k].Id);
                        flag2 = true;
                        if (!current[k].Equals(old[i])) {
                            flag = true;
                            if (this.amdSettingsDataChanged != null) {
                                this.amdSettingsDataChanged(old[i], current[k]);
                            }
                        }
                        break;
                    }
                }
                if (!flag2) {
                    flag = true;
                    if (this.amdSettingsDeleted != null) {
                        this.amdSettingsDeleted(old[i]);
                    }
                }
            }
            for (int i = 0; i < list.Count; i++) {
                flag = true;
                if (this.amdSettingsAdded != null) {
                    this.amdSettingsAdded(list.Values[i]);
                }
            }
            return flag;
        }
        /// <summary>
        /// The same diff for qualifications: qualificationDataChanged on change, qualificationAdded on add, qualificationDeleted on remove.
        /// </summary>
        private bool CompareQualifications(Qualification[] old, Qualification[] current) {
            bool flag = false;
            SortedList<string, Qualification> list = new SortedList<string, Qualification>();
            for (int j = 0; j < current.Length; j++) {
                list.Add(current[j].Id, current[j]);
            }
            for (int i = 0; i < old.Length; i++) {
                bool flag2 = false;
                for (int k = 0; k < current.Length; k++) {
                    if (current[k].Id.Equals(old[i].Id)) {
                        list.Remove(current[k].Id);
                        flag2 = true;
                        // A change in any data except the Id is reported as a change. A changed Id
                        // is reported the other way: the old Id as deleted and the new Id as
                        // added.
                        if (!current[k].Equals(old[i])) {
                            flag = true;
                            if (this.qualificationDataChanged != null) {
                                this.qualificationDataChanged(old[i], current[k]);
                            }
                        }
                        break;
                    }
                }
                if (!flag2) {
                    flag = true;
                    if (this.qualificationDeleted != null) {
                        this.qualificationDeleted(old[i]);
                    }
                }
            }
            for (int i = 0; i < list.Count; i++) {
                flag = true;
                if (this.qualificationAdded != null) {
                    this.qualificationAdded(list.Values[i]);
                }
            }
            return flag;
        }
        /// <summary>
        /// The same diff for phones: PhoneUpdatedEvent on change, PhoneAddedEvent on add, PhoneDeletedEvent on remove.
        /// </summary>
        private bool ComparePhones(Phone[] old, Phone[] current) {
            bool flag = false;
            SortedList<string, Phone> list = new SortedList<string, Phone>();
            for (int j = 0; j < current.Length; j++) {
                // Example: old [p1] and current [p1] with equal data return false and raise
                // nothing. If current is empty instead, PhoneDeletedEvent(p1) is raised and the
                // result is true.
                list.Add(current[j].Id, current[j]);
            }
            for (int i = 0; i < old.Length; i++) {
                bool flag2 = false;
                for (int k = 0; k < current.Length; k++) {
                    if (current[k].Id.Equals(old[i].Id)) {
                        list.Remove(current[k].Id);
                        flag2 = true;
                        if (!current[k].Equals(old[i])) {
                            flag = true;
                            if (this.PhoneUpdatedEvent != null) {
                                this.PhoneUpdatedEvent(old[i], current[k]);
                            }
                        }
                        break;
                    }
                }
                if (!flag2) {
                    flag = true;
                    if (this.PhoneDeletedEvent != null) {
                        this.PhoneDeletedEvent(old[i]);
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
        /// The same diff for numbering rules: NumberingRuleUpdatedEvent on change, NumberingRuleAddedEvent on add, NumberingRuleDeletedEvent on remove.
        /// </summary>
        private bool CompareNumberingRules(NumberingRule[] old, NumberingRule[] current) {
            bool flag = false;
            SortedList<string, NumberingRule> list = new SortedList<string, NumberingRule>();
            for (int j = 0; j < current.Length; j++) {
                list.Add(current[j].Id, current[j]);
            }
            for (int i = 0; i < old.Length; i++) {
                bool flag2 = false;
                for (int k = 0; k < current.Length; k++) {
                    if (current[k].Id.Equals(old[i].Id)) {
                        list.Remove(current[k].Id);
                        flag2 = true;
                        if (!current[k].Equals(old[i])) {
                            flag = true;
                            if (this.NumberingRuleUpdatedEvent != null) {
                                this.NumberingRuleUpdatedEvent(old[i], current[k]);
                            }
                        }
                        break;
                    }
                }
                if (!flag2) {
                    flag = true;
                    if (this.NumberingRuleDeletedEvent != null) {
                        this.NumberingRuleDeletedEvent(old[i]);
                    }
                }
            }
            // Additions are raised only after every old item has been processed, so all
            // NumberingRuleDeletedEvent and NumberingRuleUpdatedEvent calls of the pass come
            // before the first NumberingRuleAddedEvent.
            for (int i = 0; i < list.Count; i++) {
                flag = true;
                if (this.NumberingRuleAddedEvent != null) {
                    this.NumberingRuleAddedEvent(list.Values[i]);
                }
            }
            return flag;
        }
        /// <summary>
        /// The same diff for plannings: PlanningUpdatedEvent on change, PlanningAddedEvent on add, PlanningDeletedEvent on remove.
        /// </summary>
        private bool ComparePlannings(Planning[] old, Planning[] current) {
            bool flag = false;
            SortedList<string, Planning> list = new SortedList<string, Planning>();
            for (int j = 0; j < current.Length; j++) {
                list.Add(current[j].Id, current[j]);
            }
            for (int i = 0; i < old.Length; i++) {
                bool flag2 = false;
                for (int k = 0; k < current.Length; k++) {
                    if (current[k].Id.Equals(old[i].Id)) {
                        list.Remove(current[k].Id);
                        flag2 = true;
                        // The break after a match means only the first current item with the old
                        // Id is examined. Add above has already ensured there is no second one.
                        if (!current[k].Equals(old[i])) {
                            flag = true;
                            if (this.PlanningUpdatedEvent != null) {
                                this.PlanningUpdatedEvent(old[i], current[k]);
                            }
                        }
                        break;
                    }
                }
                if (!flag2) {
                    flag = true;
                    if (this.PlanningDeletedEvent != null) {
                        this.PlanningDeletedEvent(old[i]);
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
        private bool CompareTranslations(Translation[] old, Translation[] current) {
            // Returns false for any input, so translation differences never count as a change and
            // raise no event.
            return false;
        }
        /// <summary>
        /// The same diff for resources: ResourceUpdatedEvent on change, ResourceAddedEvent on add, ResourceDeletedEvent on remove.
        /// </summary>
        private bool CompareResources(Resource[] old, Resource[] current) {
            bool flag = false;
            SortedList<string, Resource> list = new SortedList<string, Resource>();
            for (int j = 0; j < current.Length; j++) {
                list.Add(current[j].Id, current[j]);
            }
            for (int i = 0; i < old.Length; i++) {
                bool flag2 = false;
                for (int k = 0; k < current.Length; k++) {
                    // Matching uses ordinal string equality, while list is ordered by the default
                    // string comparer. That ordering only affects the sequence of
                    // ResourceAddedEvent calls.
                    if (current[k].Id.Equals(old[i].Id)) {
                        list.Remove(current[k].Id);
                        flag2 = true;
                        if (!current[k].Equals(old[i])) {
                            flag = true;
                            if (this.ResourceUpdatedEvent != null) {
                                this.ResourceUpdatedEvent(old[i], current[k]);
                            }
                        }
                        break;
                    }
                }
                if (!flag2) {
                    flag = true;
                    if (this.ResourceDeletedEvent != null) {
                        this.ResourceDeletedEvent(old[i]);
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
        /// The same diff for locations: LocationUpdatedEvent on change, LocationAddedEvent on add, LocationDeletedEvent on remove.
        /// </summary>
        private bool CompareLocations(Location[] old, Location[] current) {
            bool flag = false;
            SortedList<string, Location> list = new SortedList<string, Location>();
            for (int j = 0; j < current.Length; j++) {
                list.Add(current[j].Id, current[j]);
            }
            for (int i = 0; i < old.Length; i++) {
                bool flag2 = false;
                for (int k = 0; k < current.Length; k++) {
                    if (current[k].Id.Equals(old[i].Id)) {
                        list.Remove(current[k].Id);
                        flag2 = true;
                        if (!current[k].Equals(old[i])) {
                            flag = true;
                            if (this.LocationUpdatedEvent != null) {
                                this.LocationUpdatedEvent(old[i], current[k]);
                            }
                        }
                        break;
                    }
                }
                if (!flag2) {
                    flag = true;
                    if (this.LocationDeletedEvent != null) {
                        this.LocationDeletedEvent(old[i]);
                    }
                }
            }
            // Deleting one location and adding another in the same pass raises
            // LocationDeletedEvent for the old one before LocationAddedEvent for the new one,
            // whatever their positions in the arrays.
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
        private bool CompareLocationCosts(LocationCost[] old, LocationCost[] current) {
            bool flag = false;
            // No key list is built here, so duplicate source and destination pairs do not throw.
            // The break means only the first current match for each old pair is compared.
            for (int i = 0; i < old.Length; i++) {
                for (int j = 0; j < current.Length; j++) {
                    // Example: old [(A,B,5)] and current [(A,B,7), (A,C,3)]. (A,B) matches and
                    // differs, so LocationCostsUpdatedEvent fires and the result is true. (A,C)
                    // has no counterpart in old and raises nothing.
                    if (current[j].SourceLocation.Equals(old[i].SourceLocation) && current[j].DestinationLocation.Equals(old[i].DestinationLocation)) {
                        if (!current[j].Equals(old[i])) {
                            flag = true;
                            if (this.LocationCostsUpdatedEvent != null) {
                                this.LocationCostsUpdatedEvent(old[i], current[j]);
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
