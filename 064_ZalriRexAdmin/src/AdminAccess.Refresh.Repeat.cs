/*
 * Refreshes the administration data held by AdminAccess from the database and reports which cached
 * items changed. UpdateData is the polling path: it runs a recordings cleanup at most about once a
 * minute, does nothing more unless _needsUpdating is set, takes _updateLock without waiting, and
 * runs a short-circuiting chain of Update steps followed by UpdatePostprocessing. On its first
 * pass that gets the lock it also rebuilds campaign field configuration and raises
 * UpdatesFinished. SyncUpdate runs a similar chain but blocks on the same lock, so the two never
 * run their chains at the same time. The Compare methods diff an old array against a current one
 * by key, raise per-item Added, Changed and Removed events where subscribed, and return whether
 * anything differed.
 */
namespace ZalriRex.Admin
{
    #region namespaces

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Diagnostics;
    using System.Security.Cryptography;
    using System.Security.Principal;
    using System.Threading;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using System.Xml.XPath;
    using System.Xml.Xsl;
    using DataManager;
    using NCS;
    using NCS.Server;
    using NCS.Core;

    #endregion namespaces

    /// <summary>
    /// Administration access class.
    /// </summary>
    public partial class AdminAccess
    {
        /// <summary>
        /// Update data from DBMS.
        /// </summary>
        private void UpdateData()
        {
            // The cleanup check comes before the _needsUpdating test, so
            // DeleteUserControlsRecordings runs on schedule even when no refresh is pending. The
            // test is strictly greater than one minute: with _lastCleanup 60 seconds ago nothing
            // happens, while 61 seconds ago triggers the cleanup.
            if (DateTime.Now.Subtract(_lastCleanup).TotalMinutes > 1)
            {
                // The timestamp is stored before the cleanup call, so if
                // DeleteUserControlsRecordings throws, the exception leaves UpdateData and the
                // next attempt still waits another minute.
                _lastCleanup = DateTime.Now;
                DeleteUserControlsRecordings();
            }
            //	If there's no update required, don't do anything.
            if (!_needsUpdating)
                return;
            // The flag is cleared before the lock is tried. If TryEnter fails below, this call
            // returns without refreshing anything, and the flag is set again so the next call
            // retries.
            _needsUpdating = false;
            //	Otherwise, update the data.
            bool changed = false;
            // changed is true only while _updatedOnce is false, which makes the block after the
            // finally a first-pass step. UpdateOneTimeInitialization runs here, outside
            // _updateLock. If TryEnter then fails, _updatedOnce stays false, so the next call runs
            // UpdateOneTimeInitialization again before it retries the lock.
            if (!_updatedOnce)
            {
                changed = true;
                UpdateOneTimeInitialization();
            }
            // The log line is written before the lock attempt, so it also appears for calls that
            // then find the lock busy. _updateIx is only read here.
            Monitoring.Log(string.Format("Updating data {0}", _updateIx), "AdminAccess");
            // TryEnter returns at once instead of waiting. If SyncUpdate or another UpdateData
            // call holds _updateLock, this call gives up and leaves the refresh to a later call.
            if (!Monitor.TryEnter(_updateLock))
            {
                _needsUpdating = true;
                return;
            }
            try
            {
                // With _debugMemory on, a full collection is forced before the private memory
                // reading so that the start and end figures of the loop compare live memory rather
                // than garbage awaiting collection. The collection is costly, so the flag is meant
                // only for tracking memory.
                if (_debugMemory)
                {
                    GC.Collect();
                    Monitoring.Log(string.Format("*** Memory tracking loop start {0}", Process.GetCurrentProcess().PrivateMemorySize64), "AdminAccess");
                }
                // The previous counter is kept so the failure branch below can tell whether the
                // AppDomain slot changed between two passes. GetData returns null when the slot is
                // absent, and the as int? cast also gives null when the slot holds something other
                // than an int.
                _oldUpdateCounter = _updateCounter;
                _updateCounter = System.AppDomain.CurrentDomain.GetData("6829ac25-11a3-47ee-8911-9000b0719775") as int?;
                // The || chain stops at the first step that returns false, and the steps after it
                // are skipped on this pass. The order matters because later steps run only after
                // earlier ones succeed. It differs from the order in SyncUpdate, and
                // UpdateInvitations appears only in this chain.
                if (!UpdateQueues()
                    || !UpdatePauses()
                    || !UpdateSettings()
                    || !UpdateSkills()
                    || !UpdateCampaigns()
                    || !UpdateResourceTypes()
                    || !UpdatePrices()
                    || !UpdateCarriers()
                    || !UpdateResourceCarriers()
                    || !UpdateNumberingPlan()
                    || !UpdateNumberFormats()
                    || !UpdateCalls()
                    || !UpdatePlugins()
                    || !UpdateAmdSettings()
                    || !UpdateEnumerations()
                    || !UpdateContactedEnumerations()
                    || !UpdateReservedFields()
                    || !UpdateOverrideBindings()
                    || !UpdatePackageDetails()
                    || !UpdateRecurrence()
                    || !UpdatePauseCodes()
                    || !UpdateTasks()
                    || !UpdateTaskActions()
                    || !UpdateAgentStatus()
                    || !UpdateAuditStatus()
                    || !UpdateMonitoring()
                    || !UpdateQualifications()
                    || !UpdateTopics()
                    || !UpdateAddressBooks()
                    || !UpdatePlannings()
                    || !UpdateImportModels()
                    || !UpdateImportModelSteps()
                    || !UpdatePhones()
                    || !UpdateNumberingRules()
                    || !UpdateTranslations()
                    || !UpdateIntervals()
                    || !UpdateDocuments()
                    || !UpdateInvitations()
                    || !UpdateCallData()
                    || !UpdateVideoCalls()
                    || !UpdateChats()
                    || !UpdateChatTranscript()
                    || !UpdateViewRestrictions()
                    || !UpdateResources()
                    || !UpdateLocations()
                    || !UpdateLocationCosts()
                    || !UpdateNumberingPlanEntries()
                    || !UpdateResourcesSkills()
                    || !UpdateAppointments()
                    || !UpdateSchedules()
                    || !UpdateCalendars()
                    || !UpdateCalendarsSecurity()
                    || !UpdateCallbackRules()
                    || !UpdatePreprocessors()
                    || !UpdateRules()
                    || !UpdateActionsAsignment()
                    || !UpdateStrategies()
                    || !UpdateStrategyGroups()
                    || !UpdateReferenceData()
                    || !UpdateReferenceAssignments()
                    || !UpdateRuleAssignments()
                    || !UpdateRanges()
                    || !UpdateAmdAccounts())
                {
                    // After a failed step, postprocessing still runs if the counter read from the
                    // AppDomain slot differs from the previous pass. For example, an old value of
                    // 3 and a new value of 4 run it, and 4 then 4 skip it. Two null readings count
                    // as equal, while null against a number counts as different. When every step
                    // succeeds, postprocessing runs regardless of the counter.
                    if (_updateCounter != _oldUpdateCounter)
                        UpdatePostprocessing();
                }
                else
                    UpdatePostprocessing();
                // End-of-loop memory reading, taken after another forced collection so it pairs
                // with the start reading. An exception in the chain skips this reading and goes to
                // the catch.
                if (_debugMemory)
                {
                    GC.Collect();
                    Monitoring.Log(string.Format("*** Memory tracking loop end {0}", Process.GetCurrentProcess().PrivateMemorySize64), "AdminAccess");
                }
            }
            catch (Exception e)
            {
                // Any exception from the chain or from postprocessing is logged here and not
                // rethrown, so control still reaches the first-pass block below.
                Monitoring.Log(e, "AdminAccess");
                try
                {
                    // As a fallback, the parameterless UpdateDatabase is called. Its own exception
                    // is caught and logged separately so that it cannot escape from inside the
                    // catch clause.
                    UpdateDatabase();
                }
                catch (Exception e2)
                {
                    Monitoring.Log(e2, "AdminAccess");
                }
            }
            finally
            {
                // The lock is released on every path through the try, including after a logged
                // exception. This finally is only reached after TryEnter succeeded, because the
                // failed case returns before the try.
                Monitor.Exit(_updateLock);
            }
            // This block runs only on the pass that first got the lock while _updatedOnce was
            // false. If SyncUpdate has already set _updatedOnce, UpdateData never runs it. It runs
            // outside _updateLock and outside any try, so an exception here leaves UpdatesFinished
            // unraised and _updatedOnce false.
            if (changed)
            {
                // Field configuration is rebuilt only when _updatingNotSynchronized is set.
                // Otherwise the first pass goes straight to raising UpdatesFinished.
                if (_updatingNotSynchronized)
                {
                    // For active campaigns, GenerateFieldsConfig receives the campaign id with its
                    // system, user and quotas tables, and then UpdateDatabase is called for that
                    // campaign. Null slots in _campaigns and inactive campaigns are skipped. An
                    // empty array skips the loop.
                    for (int i = 0; i < _campaigns.Length; i++)
                        if (_campaigns[i] != null && _campaigns[i].Active)
                        {
                            GenerateFieldsConfig(_campaigns[i].Id, _campaigns[i].SystemTable, _campaigns[i].UserTable, _campaigns[i].QuotasTable);
                            UpdateDatabase(_campaigns[i]);
                        }
                    // This statement sets every Description to its current value. The stored
                    // values stay the same, but an update is still performed on every row of
                    // Campaigns.
                    _dbAccess.ExecuteCommand(@"Update Campaigns set Description = Description");
					// This batch covers the inactive campaigns (Active = 0) that the C# loop
					// skipped. A static forward-only cursor walks them. For each row whose
					// database exists and whose UserTable is not null, the GenerateFieldsConfig
					// procedure produces XML that is stored in that row's FieldsConfig. DB_ID
					// returns NULL for an unknown database, and NULL > 0 is not true, so those
					// rows are skipped. Errors are caught per row and printed, so one failing
					// campaign does not stop the loop.
					_dbAccess.ExecuteCommand(@"declare @id char(32)    
declare @userTable nvarchar(250)
declare @dbName nvarchar(250)
declare @xmlval xml

declare dblist2 cursor STATIC FORWARD_ONLY for select c.UserTable, c.DatabaseName, c.id from Campaigns c where c.Active = 0


open dblist2
fetch next from dblist2 into @userTable, @dbName, @id
while @@FETCH_STATUS = 0
begin
    begin try
        if DB_ID(@dbName) > 0 and @userTable is not null
        begin
            EXEC GenerateFieldsConfig @dbName, @userTable, @xmlval output

            update Campaigns set FieldsConfig = @xmlval where id = @id

        end
    end try
    begin catch
        print ERROR_MESSAGE()
    end catch
    fetch next from dblist2 into @userTable, @dbName, @id
end

close dblist2
deallocate dblist2");
                }
                // Subscribers to UpdatesFinished are notified only once the first-pass work above
                // has completed.
                if (UpdatesFinished != null)
                    UpdatesFinished();
                // _updatedOnce is set even if the chain above caught an exception. From here on,
                // changed stays false on later calls, so neither UpdateOneTimeInitialization nor
                // this block runs again.
                _updatedOnce = true;
            }
        }

        /// <summary>
        /// Update data from DBMS.
        /// </summary>
        public void SyncUpdate()
        {
            // Unlike UpdateData, lock waits until _updateLock is free, so a caller of SyncUpdate
            // blocks while a polling pass is running. The cleanup timer, _needsUpdating, the
            // AppDomain counter and UpdateOneTimeInitialization are not touched here.
            lock (_updateLock)
                try
                {
                    if (_debugMemory)
                    {
                        GC.Collect();
                        Monitoring.Log(string.Format("*** Memory tracking sync update start {0}", Process.GetCurrentProcess().PrivateMemorySize64), "AdminAccess");
                    }
                    // The nested ifs behave like one && chain: a step that returns false stops all
                    // later steps, and UpdatePostprocessing is then skipped. This chain has no
                    // counter check to fall back on. Its order differs from the chain in
                    // UpdateData; for example, UpdateCallData through UpdatePreprocessors run
                    // before UpdatePlugins here, and UpdateInvitations is not called.
                    if (UpdateQueues() && UpdatePauses())
                    {
                        if (UpdateSettings() && UpdateSkills() && UpdateCampaigns())
                        {
                            if (UpdateResourceTypes())
                            {
                                if (UpdatePrices() && UpdateCarriers())
                                {
                                    if (UpdateResourceCarriers() && UpdateNumberingPlan() && UpdateNumberFormats())
                                    {
                                        if (UpdateCalls())
                                        {
                                            if (UpdateCallData())
                                            {
                                                if (UpdateVideoCalls())
                                                {
                                                    if (UpdateChats())
                                                    {
                                                        if (UpdateChatTranscript())
                                                        {
                                                            if (UpdateViewRestrictions() && UpdateResources() && UpdateLocations())
                                                            {
                                                                if (UpdateLocationCosts() && UpdateNumberingPlanEntries() && UpdateResourcesSkills())
                                                                {
                                                                    if (UpdateAppointments())
                                                                    {
                                                                        if (UpdateSchedules())
                                                                        {
                                                                            if (UpdateCalendars() && UpdateCalendarsSecurity())
                                                                            {
                                                                                if (UpdateCallbackRules())
                                                                                {
                                                                                    if (UpdatePreprocessors())
                                                                                    {
                                                                                        if (UpdatePlugins())
                                                                                        {
                                                                                            if (UpdateAmdSettings())
                                                                                            {
                                                                                                if (UpdateEnumerations() && UpdateContactedEnumerations())
                                                                                                {
                                                                                                    if (UpdateReservedFields())
                                                                                                    {
                                                                                                        if (UpdateOverrideBindings())
                                                                                                        {
                                                                                                            if (UpdatePackageDetails() && UpdateRecurrence())
                                                                                                            {
                                                                                                                if (UpdatePauseCodes())
                                                                                                                {
                                                                                                                    if (UpdateTasks() && UpdateTaskActions())
                                                                                                                    {
                                                                                                                        if (UpdateAgentStatus() && UpdateAuditStatus())
                                                                                                                        {
                                                                                                                            if (UpdateMonitoring())
                                                                                                                            {
                                                                                                                                if (UpdateQualifications())
                                                                                                                                {
                                                                                                                                    if (UpdateTopics())
                                                                                                                                    {
                                                                                                                                        if (UpdateAddressBooks())
                                                                                                                                        {
                                                                                                                                            if (UpdatePhones() && UpdateNumberingRules())
                                                                                                                                            {
                                                                                                                                                if (UpdatePlannings() && UpdateImportModels() && UpdateImportModelSteps())
                                                                                                                                                {
                                                                                                                                                    if (UpdateTranslations())
                                                                                                                                                    {
                                                                                                                                                        if (UpdateIntervals())
                                                                                                                                                        {
                                                                                                                                                            if (UpdateDocuments())
                                                                                                                                                            {
                                                                                                                                                                if (UpdateRules())
                                                                                                                                                                {
                                                                                                                                                                    if (UpdateActionsAsignment())
                                                                                                                                                                    {
                                                                                                                                                                        if (UpdateStrategies() && UpdateStrategyGroups() && UpdateReferenceData())
                                                                                                                                                                        {
                                                                                                                                                                            if (UpdateReferenceAssignments())
                                                                                                                                                                            {
                                                                                                                                                                                if (UpdateRuleAssignments())
                                                                                                                                                                                {
                                                                                                                                                                                    if (UpdateRanges())
                                                                                                                                                                                    {
                                                                                                                                                                                        if (UpdateAmdAccounts())
                                                                                                                                                                                        {
                                                                                                                                                                                            // Postprocessing is reached only when every step
                                                                                                                                                                                            // above returned true.
                                                                                                                                                                                            UpdatePostprocessing();
                                                                                                                                                                                        }
                                                                                                                                                                                    }
                                                                                                                                                                                }
                                                                                                                                                                            }
                                                                                                                                                                        }
                                                                                                                                                                    }
                                                                                                                                                                }
                                                                                                                                                            }
                                                                                                                                                        }
                                                                                                                                                    }
                                                                                                                                                }
                                                                                                                                            }
                                                                                                                                        }
                                                                                                                                    }
                                                                                                                                }
                                                                                                                            }
                                                                                                                        }
                                                                                                                    }
                                                                                                                }
                                                                                                            }
                                                                                                        }
                                                                                                    }
                                                                                                }
                                                                                            }
                                                                                        }
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // End reading for memory tracking, taken after a forced collection like the
                    // start reading. An exception in the chain skips it.
                    if (_debugMemory)
                    {
                        GC.Collect();
                        Monitoring.Log(string.Format("*** Memory tracking sync update end {0}", Process.GetCurrentProcess().PrivateMemorySize64), "AdminAccess");
                    }
                }
                catch (Exception e)
                {
                    // Exceptions are logged and swallowed, and SyncUpdate returns normally. Unlike
                    // UpdateData, no UpdateDatabase fallback is attempted.
                    Monitoring.Log(e, "AdminAccess");
                }
            // This check runs after the lock is released, whether the chain succeeded, stopped at
            // a false step or threw. UpdatesFinished is raised here only if no earlier pass set
            // _updatedOnce.
            if (!_updatedOnce && UpdatesFinished != null)
            {
                UpdatesFinished();
                // _updatedOnce is set only when a handler was attached. With no subscriber it
                // stays false, so a later UpdateData pass still performs its one-time
                // initialization and first-pass block.
                _updatedOnce = true;
            }
        }

        /// <summary>
        /// Compares the new items with the old ones, and invokes events accordingly.
        /// </summary>
        /// <param name="old">Old items.</param>
        /// <param name="current">Current items.</param>
        private bool CompareCampaigns(Campaign[] old, Campaign[] current)
        {
            // Diffs campaigns by Id. For example, with old {A, B} and current {B', C}, where B'
            // differs from B by Equals, the method raises CampaignChanged(B, B') and
            // CampaignRemoved(A), then CampaignAdded(C), and returns true. Identical arrays raise
            // nothing and return false. An empty old array reports every current campaign as
            // added.
            bool changed = false;
            bool isNew;
            SortedList<string, Campaign> newItems = new SortedList<string, Campaign>();
            int i;
            // newItems starts with every current campaign. Matched ones are removed below, so what
            // remains are the additions. SortedList.Add throws ArgumentException on a duplicate Id
            // and ArgumentNullException on a null Id.
            for (i = 0; i < current.Length; i++)
                newItems.Add(current[i].Id, current[i]);
            // Each old campaign is looked up by a linear scan of current, so the cost grows with
            // the product of the two lengths. isNew is set to true when a match is found.
            // Duplicate Ids in old are each handled on their own.
            for (i = 0; i < old.Length; i++)
            {
                isNew = false;
                for (int j = 0; j < current.Length; j++)
                    if (current[j].Id.Equals(old[i].Id))
                    {
                        newItems.Remove(current[j].Id);
                        isNew = true;
                        // Equality is decided by the Campaign type's own Equals. An unchanged
                        // match ends the scan without raising an event or setting changed.
                        if (current[j].Equals(old[i]))
                            break;
                        changed = true;
                        // changed is set even when nobody subscribes to CampaignChanged, so the
                        // return value does not depend on subscribers.
                        if (this.CampaignChanged == null)
                            break;
                        this.CampaignChanged(old[i], current[j]);
                        break;
                    }
                // An old campaign with no Id in current counts as removed.
                if (!isNew)
                {
                    changed = true;
                    if (this.CampaignRemoved != null)
                        this.CampaignRemoved(old[i]);
                }
            }
            // Remaining entries are raised in the sorted key order of the SortedList, not in their
            // order in current. changed is set even without a CampaignAdded subscriber.
            for (i = 0; i < newItems.Count; i++)
            {
                changed = true;
                if (this.CampaignAdded != null)
                    this.CampaignAdded(newItems.Values[i]);
            }
            return changed;
        }

        /// <summary>
        /// Compares the new items with the old ones, and invokes events accordingly.
        /// </summary>
        /// <param name="old">Old items.</param>
        /// <param name="current">Current items.</param>
        private bool CompareQueues(Queue[] old, Queue[] current)
        {
            // Same diff as CompareCampaigns, keyed by Queue Id and raising QueueChanged,
            // QueueRemoved and QueueAdded. Removals are raised during the scan of old and
            // additions afterwards, in sorted Id order. A duplicate or null Id in current throws
            // from SortedList.Add before any event is raised.
            bool changed = false;
            bool isNew;
            SortedList<string, Queue> newItems = new SortedList<string, Queue>();
            int i;
            for (i = 0; i < current.Length; i++)
                newItems.Add(current[i].Id, current[i]);
            for (i = 0; i < old.Length; i++)
            {
                isNew = false;
                for (int j = 0; j < current.Length; j++)
                    if (current[j].Id.Equals(old[i].Id))
                    {
                        // The match is taken out of newItems before the equality test, so a
                        // matched queue is never also reported as added, whether or not it
                        // changed.
                        newItems.Remove(current[j].Id);
                        isNew = true;
                        if (current[j].Equals(old[i]))
                            break;
                        changed = true;
                        if (this.QueueChanged == null)
                            break;
                        this.QueueChanged(old[i], current[j]);
                        break;
                    }
                if (!isNew)
                {
                    changed = true;
                    if (this.QueueRemoved != null)
                        this.QueueRemoved(old[i]);
                }
            }
            for (i = 0; i < newItems.Count; i++)
            {
                changed = true;
                if (this.QueueAdded != null)
                    this.QueueAdded(newItems.Values[i]);
            }
            return changed;
        }

        /// <summary>
        /// Compares the new items with the old ones, and invokes events accordingly.
        /// </summary>
        /// <param name="old">Old items.</param>
        /// <param name="current">Current items.</param>
        private bool ComparePauses(Pause[] old, Pause[] current)
        {
            // Pauses are diffed by Id in the same way as campaigns. For example, old {P1} and
            // current {P1, P2} with P1 equal raise only PauseAdded(P2) and return true.
            bool changed = false;
            bool isNew;
            SortedList<string, Pause> newItems = new SortedList<string, Pause>();
            int i;
            for (i = 0; i < current.Length; i++)
                newItems.Add(current[i].Id, current[i]);
            for (i = 0; i < old.Length; i++)
            {
                isNew = false;
                for (int j = 0; j < current.Length; j++)
                    if (current[j].Id.Equals(old[i].Id))
                    {
                        // Removing the matched Id keeps the pause out of the added set that is
                        // reported after the loop.
                        newItems.Remove(current[j].Id);
                        isNew = true;
                        if (current[j].Equals(old[i]))
                            break;
                        changed = true;
                        if (this.PauseChanged == null)
                            break;
                        this.PauseChanged(old[i], current[j]);
                        break;
                    }
                if (!isNew)
                {
                    changed = true;
                    if (this.PauseRemoved != null)
                        this.PauseRemoved(old[i]);
                }
            }
            for (i = 0; i < newItems.Count; i++)
            {
                changed = true;
                if (this.PauseAdded != null)
                    this.PauseAdded(newItems.Values[i]);
            }
            return changed;
        }

        /// <summary>
        /// Compares the new items with the old ones, and invokes events accordingly.
        /// </summary>
        /// <param name="old">Old items.</param>
        /// <param name="current">Current items.</param>
        private bool CompareSettings(Setting[] old, Setting[] current)
        {
            // Settings are diffed by Id with SettingChanged, SettingRemoved and SettingAdded.
            // Removing a setting raises SettingRemoved with the old instance, because current has
            // nothing to pass.
            bool changed = false;
            bool isNew;
            SortedList<string, Setting> newItems = new SortedList<string, Setting>();
            int i;
            for (i = 0; i < current.Length; i++)
                newItems.Add(current[i].Id, current[i]);
            for (i = 0; i < old.Length; i++)
            {
                isNew = false;
                for (int j = 0; j < current.Length; j++)
                    if (current[j].Id.Equals(old[i].Id))
                    {
                        newItems.Remove(current[j].Id);
                        isNew = true;
                        // A setting counts as changed only when Setting.Equals returns false for
                        // the pair with the same Id.
                        if (current[j].Equals(old[i]))
                            break;
                        changed = true;
                        if (this.SettingChanged == null)
                            break;
                        this.SettingChanged(old[i], current[j]);
                        break;
                    }
                if (!isNew)
                {
                    changed = true;
                    if (this.SettingRemoved != null)
                        this.SettingRemoved(old[i]);
                }
            }
            for (i = 0; i < newItems.Count; i++)
            {
                changed = true;
                if (this.SettingAdded != null)
                    this.SettingAdded(newItems.Values[i]);
            }
            return changed;
        }

        /// <summary>
        /// Compares the new items with the old ones, and invokes events accordingly.
        /// </summary>
        /// <param name="old">Old items.</param>
        /// <param name="current">Current items.</param>
        private bool CompareCarriers(Carrier[] old, Carrier[] current)
        {
            // Carriers are diffed by Id. The result is true if any carrier was changed, removed or
            // added, whether or not the matching event has a subscriber.
            bool changed = false;
            bool isNew;
            SortedList<string, Carrier> newItems = new SortedList<string, Carrier>();
            int i;
            for (i = 0; i < current.Length; i++)
                newItems.Add(current[i].Id, current[i]);
            for (i = 0; i < old.Length; i++)
            {
                isNew = false;
                for (int j = 0; j < current.Length; j++)
                    if (current[j].Id.Equals(old[i].Id))
                    {
                        newItems.Remove(current[j].Id);
                        isNew = true;
                        // The scan stops at the first carrier in current with the same Id. Any
                        // later duplicate cannot reach this point, because SortedList.Add would
                        // already have thrown.
                        if (current[j].Equals(old[i]))
                            break;
                        changed = true;
                        if (this.CarrierChanged == null)
                            break;
                        this.CarrierChanged(old[i], current[j]);
                        break;
                    }
                if (!isNew)
                {
                    changed = true;
                    if (this.CarrierRemoved != null)
                        this.CarrierRemoved(old[i]);
                }
            }
            for (i = 0; i < newItems.Count; i++)
            {
                changed = true;
                if (this.CarrierAdded != null)
                    this.CarrierAdded(newItems.Values[i]);
            }
            return changed;
        }

        /// <summary>
        /// Compares the new items with the old ones.
        /// </summary>
        /// <param name="old">Old items.</param>
        /// <param name="current">Current items.</param>
        private bool CompareNumberingPlanEntries(NumberingPlanEntry[] old, NumberingPlanEntry[] current)
        {
            // Unlike the event-raising diffs, this one raises no events and returns true as soon
            // as it finds the first difference, leaving later entries unexamined. The full
            // newItems list is still built first, so a duplicate Id in current throws even if the
            // arrays differ early.
            bool isNew;
            SortedList<string, NumberingPlanEntry> newItems = new SortedList<string, NumberingPlanEntry>();
            int i;
            for (i = 0; i < current.Length; i++)
                newItems.Add(current[i].Id, current[i]);
            for (i = 0; i < old.Length; i++)
            {
                isNew = false;
                for (int j = 0; j < current.Length; j++)
                    if (current[j].Id.Equals(old[i].Id))
                    {
                        newItems.Remove(current[j].Id);
                        isNew = true;
                        // A matching entry that differs by Equals ends the method at once with
                        // true.
                        if (current[j].Equals(old[i]))
                            break;
                        return true;
                    }
                // An old entry with no match means one was removed, which also returns true at
                // once.
                if (!isNew)
                    return true;
            }
            // Reached only if every old entry had an equal match; any leftover current entry is an
            // addition.
            if (newItems.Count > 0)
                return true;
            return false;
        }

        /// <summary>
        /// Compares the new items with the old ones.
        /// </summary>
        /// <param name="old">Old items.</param>
        /// <param name="current">Current items.</param>
        private bool CompareResourceCarriers(ResourceCarrier[] old, ResourceCarrier[] current)
        {
            // Resource carriers have no single Id, so the key is ResourceId followed directly by
            // CarrierId. Because there is no separator, a pair "ab" and "c" produces the same key
            // as "a" and "bc". Like CompareNumberingPlanEntries, this method raises no events and
            // returns true at the first difference.
            bool isNew;
            SortedList<string, ResourceCarrier> newItems = new SortedList<string, ResourceCarrier>();
            int i;
            for (i = 0; i < current.Length; i++)
                newItems.Add(current[i].ResourceId + current[i].CarrierId, current[i]);
            for (i = 0; i < old.Length; i++)
            {
                isNew = false;
                for (int j = 0; j < current.Length; j++)
                    if ((current[j].ResourceId + current[j].CarrierId).Equals(old[i].ResourceId + old[i].CarrierId))
                    {
                        newItems.Remove(current[j].ResourceId + current[j].CarrierId);
                        isNew = true;
                        if (current[j].Equals(old[i]))
                            break;
                        return true;
                    }
                if (!isNew)
                    return true;
            }
            if (newItems.Count > 0)
                return true;
            return false;
        }

        /// <summary>
        /// Compares the new items with the old ones.
        /// </summary>
        /// <param name="old">Old items.</param>
        /// <param name="current">Current items.</param>
        private bool CompareNumberFormats(NumberFormat[] old, NumberFormat[] current)
        {
            // Number formats are diffed by Id without events. Unlike the early-exit diffs, it
            // scans the whole of old before returning.
            bool changed = false;
            bool isNew;
            SortedList<string, NumberFormat> newItems = new SortedList<string, NumberFormat>();
            int i;
            for (i = 0; i < current.Length; i++)
                newItems.Add(current[i].Id, current[i]);
            for (i = 0; i < old.Length; i++)
            {
                isNew = false;
                for (int j = 0; j < current.Length; j++)
                    if (current[j].Id.Equals(old[i].Id))
                    {
                        newItems.Remove(current[j].Id);
                        isNew = true;
                        if (current[j].Equals(old[i]))
                            break;
                        changed = true;
                        break;
                    }
                if (!isNew)
                    changed = true;
            }
            // The loop sets changed once per leftover entry, which amounts to setting it when any
            // current format had no old match.
            for (i = 0; i < newItems.Count; i++)
                changed = true;
            return changed;
        }

        /// <summary>
        /// Compares the new items with the old ones, and invokes events accordingly.
        /// </summary>
        /// <param name="old">Old items.</param>
        /// <param name="current">Current items.</param>
        private bool CompareViewRestrictions(ViewRestriction[] old, ViewRestriction[] current)
        {
            // View restrictions are keyed by user and precedence together, formatted as
            // "UserId-Precedence". For example, user u1 with precedence 2 gives "u1-2", so one
            // user can hold several restrictions that are diffed separately.
            bool changed = false;
            bool isNew;
            SortedList<string, ViewRestriction> newItems = new SortedList<string, ViewRestriction>();
            int i;
            for (i = 0; i < current.Length; i++)
                newItems.Add(string.Format("{0}-{1}", current[i].UserId, current[i].Precedence), current[i]);
            for (i = 0; i < old.Length; i++)
            {
                isNew = false;
                // A UserId match alone is not enough. When the precedence differs, the scan moves
                // on to the next current entry. The break below sits inside the inner if and ends
                // only the scan over current.
                for (int j = 0; j < current.Length; j++)
                    if (current[j].UserId.Equals(old[i].UserId))
                    {
                        // Precedence is compared as an int here, while the newItems key uses its
                        // formatted text. Both refer to the same value, so the key removed below
                        // is the one added earlier.
                        int tmpPrc = current[j].Precedence;
                        if (tmpPrc.Equals(old[i].Precedence))
                        {
                            newItems.Remove(string.Format("{0}-{1}", current[j].UserId, current[j].Precedence));
                            isNew = true;
                            if (current[j].Equals(old[i]))
                                break;
                            changed = true;
                            if (this.ViewRestrictionChanged == null)
                                break;
                            this.ViewRestrictionChanged(old[i], current[j]);
                            break;
                        }
                    }
                // An old restriction with no entry in current for the same user and precedence
                // counts as removed. Changing only the precedence is therefore reported as one
                // removal and one addition.
                if (!isNew)
                {
                    changed = true;
                    if (this.ViewRestrictionRemoved != null)
                        this.ViewRestrictionRemoved(old[i]);
                }
            }
            for (i = 0; i < newItems.Count; i++)
            {
                changed = true;
                if (this.ViewRestrictionAdded != null)
                    this.ViewRestrictionAdded(newItems.Values[i]);
            }
            return changed;
        }

        /// <summary>
        /// Compares the new items with the old ones, and invokes events accordingly.
        /// </summary>
        /// <param name="old">Old items.</param>
        /// <param name="current">Current items.</param>
        private bool CompareCallbackRules(CallbackRule[] old, CallbackRule[] current)
        {
            // Callback rules are diffed by Id, raising CallbackRuleChanged, CallbackRuleRemoved
            // and CallbackRuleAdded where subscribed.
            bool changed = false;
            bool isNew;
            SortedList<string, CallbackRule> newItems = new SortedList<string, CallbackRule>();
            int i;
            for (i = 0; i < current.Length; i++)
                newItems.Add(current[i].Id, current[i]);
            for (i = 0; i < old.Length; i++)
            {
                isNew = false;
                for (int j = 0; j < current.Length; j++)
                    if (current[j].Id.Equals(old[i].Id))
                    {
                        newItems.Remove(current[j].Id);
                        isNew = true;
                        // Identical rules by CallbackRule.Equals are skipped silently; only
                        // differing ones set changed.
                        if (current[j].Equals(old[i]))
                            break;
                        changed = true;
                        if (this.CallbackRuleChanged == null)
                            break;
                        this.CallbackRuleChanged(old[i], current[j]);
                        break;
                    }
                if (!isNew)
                {
                    changed = true;
                    if (this.CallbackRuleRemoved != null)
                        this.CallbackRuleRemoved(old[i]);
                }
            }
            for (i = 0; i < newItems.Count; i++)
            {
                changed = true;
                if (this.CallbackRuleAdded != null)
                    this.CallbackRuleAdded(newItems.Values[i]);
            }
            return changed;
        }

        /// <summary>
        /// Compares the new items with the old ones, and invokes events accordingly.
        /// </summary>
        /// <param name="old">Old items.</param>
        /// <param name="current">Current items.</param>
        private bool CompareAddressBooks(AddressBook[] old, AddressBook[] current)
        {
            // Address books are diffed by Id. For example, old {X} and an empty current raise
            // AddressBookRemoved(X) and return true.
            bool changed = false;
            bool isNew;
            SortedList<string, AddressBook> newItems = new SortedList<string, AddressBook>();
            int i;
            for (i = 0; i < current.Length; i++)
                newItems.Add(current[i].Id, current[i]);
            for (i = 0; i < old.Length; i++)
            {
                isNew = false;
                for (int j = 0; j < current.Length; j++)
                    if (current[j].Id.Equals(old[i].Id))
                    {
                        newItems.Remove(current[j].Id);
                        isNew = true;
                        // An unchanged address book ends the scan without an event.
                        if (current[j].Equals(old[i]))
                            break;
                        changed = true;
                        if (this.AddressBookChanged == null)
                            break;
                        this.AddressBookChanged(old[i], current[j]);
                        break;
                    }
                if (!isNew)
                {
                    changed = true;
                    if (this.AddressBookRemoved != null)
                        this.AddressBookRemoved(old[i]);
                }
            }
            for (i = 0; i < newItems.Count; i++)
            {
                changed = true;
                if (this.AddressBookAdded != null)
                    this.AddressBookAdded(newItems.Values[i]);
            }
            return changed;
        }

        /// <summary>
        /// Always reports a change.
        /// </summary>
        /// <param name="old">Old items.</param>
        /// <param name="current">Current items.</param>
        private bool CompareImportModels(ImportModel[] old, ImportModel[] current)
        {
            // Neither array is read, so null or empty arguments make no difference, and a caller
            // acting on the result treats import models as changed on every comparison.
            return true;
        }

        /// <summary>
        /// Always reports a change.
        /// </summary>
        /// <param name="old">Old items.</param>
        /// <param name="current">Current items.</param>
        private bool CompareImportModelSteps(ImportModelStep[] old, ImportModelStep[] current)
        {
            // The arguments are not read, so even identical or null step arrays are reported as a
            // change.
            return true;
        }

        /// <summary>
        /// Compares the new items with the old ones, and invokes events accordingly.
        /// </summary>
        /// <param name="old">Old items.</param>
        /// <param name="current">Current items.</param>
        private bool ComparePreprocessors(Preprocessor[] old, Preprocessor[] current)
        {
            // Preprocessors are diffed by Id. All changes and removals are raised during the scan
            // of old, before any PreprocessorAdded.
            bool changed = false;
            bool isNew;
            SortedList<string, Preprocessor> newItems = new SortedList<string, Preprocessor>();
            int i;
            for (i = 0; i < current.Length; i++)
                newItems.Add(current[i].Id, current[i]);
            for (i = 0; i < old.Length; i++)
            {
                isNew = false;
                for (int j = 0; j < current.Length; j++)
                    if (current[j].Id.Equals(old[i].Id))
                    {
                        newItems.Remove(current[j].Id);
                        isNew = true;
                        // The comparison relies on Preprocessor.Equals; with only the reference
                        // equality inherited from object, every matched pair made of distinct
                        // instances would count as changed.
                        if (current[j].Equals(old[i]))
                            break;
                        changed = true;
                        if (this.PreprocessorChanged == null)
                            break;
                        this.PreprocessorChanged(old[i], current[j]);
                        break;
                    }
                if (!isNew)
                {
                    changed = true;
                    if (this.PreprocessorRemoved != null)
                        this.PreprocessorRemoved(old[i]);
                }
            }
            for (i = 0; i < newItems.Count; i++)
            {
                changed = true;
                if (this.PreprocessorAdded != null)
                    this.PreprocessorAdded(newItems.Values[i]);
            }
            return changed;
        }

        /// <summary>
        /// Compares the new items with the old ones, and invokes events accordingly.
        /// </summary>
        /// <param name="old">Old items.</param>
        /// <param name="current">Current items.</param>
        private bool ComparePlugins(Plugin[] old, Plugin[] current)
        {
            // Plugins are diffed by Id, raising PluginChanged, PluginRemoved and PluginAdded where
            // handlers are attached.
            bool changed = false;
            bool isNew;
            SortedList<string, Plugin> newItems = new SortedList<string, Plugin>();
            int i;
            for (i = 0; i < current.Length; i++)
                newItems.Add(current[i].Id, current[i]);
            for (i = 0; i < old.Length; i++)
            {
                isNew = false;
                for (int j = 0; j < current.Length; j++)
                    if (current[j].Id.Equals(old[i].Id))
                    {
                        newItems.Remove(current[j].Id);
                        isNew = true;
                        // Plugin.Equals decides whether a plugin with the same Id is reported as
                        // changed.
                        if (current[j].Equals(old[i]))
                            break;
                        changed = true;
                        if (this.PluginChanged == null)
                            break;
                        this.PluginChanged(old[i], current[j]);
                        break;
                    }
                if (!isNew)
                {
                    changed = true;
                    if (this.PluginRemoved != null)
                        this.PluginRemoved(old[i]);
                }
            }
            for (i = 0; i < newItems.Count; i++)
            {
                changed = true;
                if (this.PluginAdded != null)
                    this.PluginAdded(newItems.Values[i]);
            }
            return changed;
        }

        /// <summary>
        /// Compares the new items with the old ones, and invokes events accordingly.
        /// </summary>
        /// <param name="old">Old items.</param>
        /// <param name="current">Current items.</param>
        private bool CompareAMDSettings(AmdSettings[] old, AmdSettings[] current)
        {
            // AMD settings are diffed by Id, and the events are the AmdSettings ones.
            bool changed = false;
            bool isNew;
            SortedList<string, AmdSettings> newItems = new SortedList<string, AmdSettings>();
            int i;
            for (i = 0; i < current.Length; i++)
                newItems.Add(current[i].Id, current[i]);
            for (i = 0; i < old.Length; i++)
            {
                isNew = false;
                for (int j = 0; j < current.Length; j++)
                    if (current[j].Id.Equals(old[i].Id))
                    {
                        newItems.Remove(current[j].Id);
                        isNew = true;
                        // A changed entry passes both the old and the current instance to
                        // AmdSettingsChanged.
                        if (current[j].Equals(old[i]))
                            break;
                        changed = true;
                        if (this.AmdSettingsChanged == null)
                            break;
                        this.AmdSettingsChanged(old[i], current[j]);
                        break;
                    }
                if (!isNew)
                {
                    changed = true;
                    if (this.AmdSettingsRemoved != null)
                        this.AmdSettingsRemoved(old[i]);
                }
            }
            for (i = 0; i < newItems.Count; i++)
            {
                changed = true;
                if (this.AmdSettingsAdded != null)
                    this.AmdSettingsAdded(newItems.Values[i]);
            }
            return changed;
        }

        /// <summary>
        /// Compares the new items with the old ones, and invokes events accordingly.
        /// </summary>
        /// <param name="old">Old items.</param>
        /// <param name="current">Current items.</param>
        private bool CompareQualifications(Qualification[] old, Qualification[] current)
        {
            // Qualifications are diffed by Id. For example, old {Q1, Q2} and current {Q2} raise
            // QualificationRemoved(Q1) and return true.
            bool changed = false;
            bool isNew;
            SortedList<string, Qualification> newItems = new SortedList<string, Qualification>();
            int i;
            for (i = 0; i < current.Length; i++)
                newItems.Add(current[i].Id, current[i]);
            for (i = 0; i < old.Length; i++)
            {
                isNew = false;
                for (int j = 0; j < current.Length; j++)
                    if (current[j].Id.Equals(old[i].Id))
                    {
                        newItems.Remove(current[j].Id);
                        isNew = true;
                        // An equal qualification leaves changed untouched.
                        if (current[j].Equals(old[i]))
                            break;
                        changed = true;
                        if (this.QualificationChanged == null)
                            break;
                        this.QualificationChanged(old[i], current[j]);
                        break;
                    }
                if (!isNew)
                {
                    changed = true;
                    if (this.QualificationRemoved != null)
                        this.QualificationRemoved(old[i]);
                }
            }
            for (i = 0; i < newItems.Count; i++)
            {
                changed = true;
                if (this.QualificationAdded != null)
                    this.QualificationAdded(newItems.Values[i]);
            }
            return changed;
        }

        /// <summary>
        /// Compares the new items with the old ones, and invokes events accordingly.
        /// </summary>
        /// <param name="old">Old items.</param>
        /// <param name="current">Current items.</param>
        private bool ComparePhones(Phone[] old, Phone[] current)
        {
            // Phones are diffed by Id. Additions are raised in sorted Id order after all changes
            // and removals.
            bool changed = false;
            bool isNew;
            SortedList<string, Phone> newItems = new SortedList<string, Phone>();
            int i;
            for (i = 0; i < current.Length; i++)
                newItems.Add(current[i].Id, current[i]);
            for (i = 0; i < old.Length; i++)
            {
                isNew = false;
                for (int j = 0; j < current.Length; j++)
                    if (current[j].Id.Equals(old[i].Id))
                    {
                        newItems.Remove(current[j].Id);
                        isNew = true;
                        // Phone.Equals decides whether a phone that kept its Id is reported as
                        // changed.
                        if (current[j].Equals(old[i]))
                            break;
                        changed = true;
                        if (this.PhoneChanged == null)
                            break;
                        this.PhoneChanged(old[i], current[j]);
                        break;
                    }
                if (!isNew)
                {
                    changed = true;
                    if (this.PhoneRemoved != null)
                        this.PhoneRemoved(old[i]);
                }
            }
            for (i = 0; i < newItems.Count; i++)
            {
                changed = true;
                if (this.PhoneAdded != null)
                    this.PhoneAdded(newItems.Values[i]);
            }
            return changed;
        }

        /// <summary>
        /// Compares the new items with the old ones, and invokes events accordingly.
        /// </summary>
        /// <param name="old">Old items.</param>
        /// <param name="current">Current items.</param>
        private bool CompareNumberingRules(NumberingRule[] old, NumberingRule[] current)
        {
            // Numbering rules are diffed by Id, raising NumberingRuleChanged, NumberingRuleRemoved
            // and NumberingRuleAdded.
            bool changed = false;
            bool isNew;
            SortedList<string, NumberingRule> newItems = new SortedList<string, NumberingRule>();
            int i;
            for (i = 0; i < current.Length; i++)
                newItems.Add(current[i].Id, current[i]);
            for (i = 0; i < old.Length; i++)
            {
                isNew = false;
                for (int j = 0; j < current.Length; j++)
                    if (current[j].Id.Equals(old[i].Id))
                    {
                        newItems.Remove(current[j].Id);
                        isNew = true;
                        // A rule whose Id matches but whose content differs by Equals counts as
                        // changed.
                        if (current[j].Equals(old[i]))
                            break;
                        changed = true;
                        if (this.NumberingRuleChanged == null)
                            break;
                        this.NumberingRuleChanged(old[i], current[j]);
                        break;
                    }
                if (!isNew)
                {
                    changed = true;
                    if (this.NumberingRuleRemoved != null)
                        this.NumberingRuleRemoved(old[i]);
                }
            }
            for (i = 0; i < newItems.Count; i++)
            {
                changed = true;
                if (this.NumberingRuleAdded != null)
                    this.NumberingRuleAdded(newItems.Values[i]);
            }
            return changed;
        }

        /// <summary>
        /// Compares the new items with the old ones, and invokes events accordingly.
        /// </summary>
        /// <param name="old">Old items.</param>
        /// <param name="current">Current items.</param>
        private bool ComparePlannings(Planning[] old, Planning[] current)
        {
            // Plannings are diffed by Id. A null Id in current throws from SortedList.Add, and a
            // null Id in old throws when Equals is called on it.
            bool changed = false;
            bool isNew;
            SortedList<string, Planning> newItems = new SortedList<string, Planning>();
            int i;
            for (i = 0; i < current.Length; i++)
                newItems.Add(current[i].Id, current[i]);
            for (i = 0; i < old.Length; i++)
            {
                isNew = false;
                for (int j = 0; j < current.Length; j++)
                    if (current[j].Id.Equals(old[i].Id))
                    {
                        newItems.Remove(current[j].Id);
                        isNew = true;
                        // An equal planning ends the scan for that entry without an event.
                        if (current[j].Equals(old[i]))
                            break;
                        changed = true;
                        if (this.PlanningChanged == null)
                            break;
                        this.PlanningChanged(old[i], current[j]);
                        break;
                    }
                if (!isNew)
                {
                    changed = true;
                    if (this.PlanningRemoved != null)
                        this.PlanningRemoved(old[i]);
                }
            }
            for (i = 0; i < newItems.Count; i++)
            {
                changed = true;
                if (this.PlanningAdded != null)
                    this.PlanningAdded(newItems.Values[i]);
            }
            return changed;
        }

        /// <summary>
        /// Always reports no change.
        /// </summary>
        /// <param name="old">Old items.</param>
        /// <param name="current">Current items.</param>
        private bool CompareTranslations(Translation[] old, Translation[] current)
        {
            // The arguments are not read, so translations never count as changed here, even when
            // the arrays differ.
            return false;
        }

        /// <summary>
        /// Compares the new items with the old ones, and invokes events accordingly.
        /// </summary>
        /// <param name="old">Old items.</param>
        /// <param name="current">Current items.</param>
        private bool CompareResources(Resource[] old, Resource[] current)
        {
            // Resources are diffed by Id, raising ResourceChanged, ResourceRemoved and
            // ResourceAdded where subscribed.
            bool changed = false;
            bool isNew;
            SortedList<string, Resource> newItems = new SortedList<string, Resource>();
            int i;
            for (i = 0; i < current.Length; i++)
                newItems.Add(current[i].Id, current[i]);
            for (i = 0; i < old.Length; i++)
            {
                isNew = false;
                for (int j = 0; j < current.Length; j++)
                    if (current[j].Id.Equals(old[i].Id))
                    {
                        newItems.Remove(current[j].Id);
                        isNew = true;
                        // Resource.Equals decides whether a resource with the same Id is reported
                        // as changed.
                        if (current[j].Equals(old[i]))
                            break;
                        changed = true;
                        if (this.ResourceChanged == null)
                            break;
                        this.ResourceChanged(old[i], current[j]);
                        break;
                    }
                if (!isNew)
                {
                    changed = true;
                    if (this.ResourceRemoved != null)
                        this.ResourceRemoved(old[i]);
                }
            }
            for (i = 0; i < newItems.Count; i++)
            {
                changed = true;
                if (this.ResourceAdded != null)
                    this.ResourceAdded(newItems.Values[i]);
            }
            return changed;
        }

        /// <summary>
        /// Compares the new items with the old ones, and invokes events accordingly.
        /// </summary>
        /// <param name="old">Old items.</param>
        /// <param name="current">Current items.</param>
        private bool CompareLocations(Location[] old, Location[] current)
        {
            // Locations are diffed by Id. For example, old {L1} and current {L2} raise
            // LocationRemoved(L1) and then LocationAdded(L2).
            bool changed = false;
            bool isNew;
            SortedList<string, Location> newItems = new SortedList<string, Location>();
            int i;
            for (i = 0; i < current.Length; i++)
                newItems.Add(current[i].Id, current[i]);
            for (i = 0; i < old.Length; i++)
            {
                isNew = false;
                for (int j = 0; j < current.Length; j++)
                    if (current[j].Id.Equals(old[i].Id))
                    {
                        newItems.Remove(current[j].Id);
                        isNew = true;
                        // An equal location is skipped without setting changed.
                        if (current[j].Equals(old[i]))
                            break;
                        changed = true;
                        if (this.LocationChanged == null)
                            break;
                        this.LocationChanged(old[i], current[j]);
                        break;
                    }
                if (!isNew)
                {
                    changed = true;
                    if (this.LocationRemoved != null)
                        this.LocationRemoved(old[i]);
                }
            }
            for (i = 0; i < newItems.Count; i++)
            {
                changed = true;
                if (this.LocationAdded != null)
                    this.LocationAdded(newItems.Values[i]);
            }
            return changed;
        }

        /// <summary>
        /// Compares the new items with the old ones, and invokes events accordingly.
        /// </summary>
        /// <param name="old">Old items.</param>
        /// <param name="current">Current items.</param>
        private bool CompareLocationCosts(LocationCost[] old, LocationCost[] current)
        {
            // Location costs are matched by their source and destination pair, and only matched
            // pairs are examined. An old cost with no match, or a current cost with no old
            // counterpart, leaves changed as it is. For example, old {(A,B)} and current {(A,B),
            // (A,C)} with (A,B) equal return false.
            bool changed = false;
            for (int i = 0; i < old.Length; i++)
            {
                for (int j = 0; j < current.Length; j++)
                {
                    // Only the first current entry with the same source and destination is
                    // compared with each old entry.
                    if (current[j].SourceLocation.Equals(old[i].SourceLocation) && current[j].DestinationLocation.Equals(old[i].DestinationLocation))
                    {
                        // The pair is reported through LocationCostChanged only when
                        // LocationCost.Equals returns false.
                        if (current[j].Equals(old[i]))
                            break;
                        changed = true;
                        if (this.LocationCostChanged == null)
                            break;
                        this.LocationCostChanged(old[i], current[j]);
                        break;
                    }
                }
            }
            return changed;
        }

        /// <summary>
        /// Compares the new items with the old ones, and invokes events accordingly.
        /// </summary>
        /// <param name="old">Old items.</param>
        /// <param name="current">Current items.</param>
        private bool CompareTopics(Topic[] old, Topic[] current)
        {
            // Topics are diffed by Id, raising TopicChanged, TopicRemoved and TopicAdded where
            // subscribed.
            bool changed = false;
            bool isNew;
            SortedList<string, Topic> newItems = new SortedList<string, Topic>();
            int i;
            for (i = 0; i < current.Length; i++)
                newItems.Add(current[i].Id, current[i]);
            for (i = 0; i < old.Length; i++)
            {
                isNew = false;
                for (int j = 0; j < current.Length; j++)
                    if (current[j].Id.Equals(old[i].Id))
                    {
                        newItems.Remove(current[j].Id);
                        isNew = true;
                        // An equal topic ends the scan without an event or change flag.
                        if (current[j].Equals(old[i]))
                            break;
                        changed = true;
                        if (this.TopicChanged == null)
                            break;
                        this.TopicChanged(old[i], current[j]);
                        break;
                    }
                if (!isNew)
                {
                    changed = true;
                    if (this.TopicRemoved != null)
                        this.TopicRemoved(old[i]);
                }
            }
            // Topics left in newItems had no old match and are raised as added, in sorted Id
            // order.
            for (i = 0; i < newItems.Count; i++)
            {
                changed = true;
                if (this.TopicAdded != null)
                    this.TopicAdded(newItems.Values[i]);
            }
            return changed;
        }
    }
}
