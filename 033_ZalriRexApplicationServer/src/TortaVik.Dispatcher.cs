/*
 * Builds and triggers dispatcher action items for several kinds of outbound dial: manual, personal
 * voice, trial, reconnect and search dials. It also evaluates numbering rules, carriers and
 * blacklists for dialer destinations. Most dial methods follow the same order: get or create a
 * contact id, register it with AddItem, write "@@"-keyed data with SetItemData from parallel key
 * and value arrays, publish dynamic parameters or stats, log, then fire a command with
 * TriggerItem. The dispatcher item data is state shared across calls: trial, reconnect and search
 * dials read the "@@TryCount" and "@@DialHistory" written by earlier dials, count attempts and
 * extend a ";"-separated history. EvaluateDialerNumberingRules resolves location, carrier and
 * originator from the outbound activity, applies the matching rule and blacklist check, and
 * returns its results through ref and out parameters.
 */
using ZalriRex.Data;
using ZalriRex.Dispatcher;
using ZalriRex.Admin;
using static ZalriRex.Dispatcher.DispatcherExtensions;
using System;
using System.Linq;

namespace ZalriRex.ApplicationServer
{
    public partial class TortaVik
    {
        private void DispatchDialerManualDial(string Id, string Destination, MediaType Media, string TargetQueueId, string TargetWorkerId, string Description,
                                 string ActivityId, string CustomerId, string ContactListId, bool Manual, string Location, bool IgnoreNextRecordingSingleFileMode,
                                 string PluginId, string Originator, bool Reboot, bool dialFromSearch)
        {
            // A caller-supplied Id reuses that contact id; an empty or null Id gets a fresh one
            // from StatPhoneGetContactId.
            string contactId = Id;
            if (string.IsNullOrEmpty(contactId))
            {
                contactId = StatPhoneGetContactId();
            }
            // Registers the item under contactId; the SetItemData and TriggerItem calls below
            // address that same item.
            m_DispatcherClient.AddItem(DispatcherItemTypes.Action, contactId);
            if (Manual)
            {
                // Keys and values are matched by position, so adding, removing or reordering an
                // entry in one array needs the same change in the other. A history entry is a UTC
                // "yyyyMMddHHmmss" timestamp, a colon and the destination, and later dials append
                // to it.
                m_DispatcherClient.SetItemData(DispatcherItemTypes.Action, contactId, new string[]{
                                                           "@@Destination",
                                                           "@@Media",
                                                           "@@TargetQueue",
                                                           "@@TargetWorker",
                                                           "@@CustomerDescription",
                                                           "@@Direction",
                                                           "@@ActivityId",
                                                           "@@CustomerId",
                                                           "@@ContactListId",
                                                           "@@Manual",
                                                           "@@Location",
                                                           "@@IgnoreNextRecordingSingleFileMode",
                                                           "@@PluginId",
                                                           "@@AgentConnectionTimeout",
                                                           "@@Originator",
                                                           "@@DialFromSearch",
                                                           "@@TryCount",
                                                           "@@DialHistory"}, new object[]{
                                                           Destination,
                                                           Media,
                                                           TargetQueueId,
                                                           TargetWorkerId,
                                                           Description,
                                                           "O",
                                                           ActivityId,
                                                           CustomerId,
                                                           ContactListId,
                                                           true,
                                                           Location,
                                                           IgnoreNextRecordingSingleFileMode,
                                                           PluginId,
                                                           m_Settings.AgentConnectionTimeout,
                                                           Originator,
                                                           dialFromSearch,
                                                           1,
                                                           DateTime.UtcNow.ToString("yyyyMMddHHmmss") + ":" + Destination
                                                           });
                // The as-cast yields null when the activity is not an OutboundActivity, and then
                // no activity location is passed on.
                OutboundActivity oa = m_Admin.GetActivity(ActivityId) as OutboundActivity;
                string locationId = null;
                if (oa != null)
                {
                    locationId = oa.LocationId;
                }
                // Passes both the caller's Location and the activity's own location id, so the
                // parameter evaluation can see either one.
                EvaluateAndPublishDynamicParameters(contactId, Location, locationId, ActivityId);
            }
            else
            {
                // The non-manual set writes no ActivityId, ContactListId, PluginId,
                // AgentConnectionTimeout, TryCount or DialHistory. Any such keys already on a
                // reused item keep their earlier values.
                m_DispatcherClient.SetItemData(DispatcherItemTypes.Action, contactId, new string[]{
                                                           "@@Destination",
                                                           "@@Media",
                                                           "@@TargetQueue",
                                                           "@@TargetWorker",
                                                           "@@CustomerDescription",
                                                           "@@Direction",
                                                           "@@CustomerId",
                                                           "@@Location",
                                                           "@@IgnoreNextRecordingSingleFileMode",
                                                           "@@Originator"}, new object[]{
                                                           Destination,
                                                           Media,
                                                           TargetQueueId,
                                                           TargetWorkerId,
                                                           Description,
                                                           "O",
                                                           CustomerId,
                                                           Location,
                                                           IgnoreNextRecordingSingleFileMode,
                                                           Originator});
                // No activity is involved in this branch, so the activity location id and the
                // activity id are both passed as null.
                EvaluateAndPublishDynamicParameters(contactId, Location, null, null);
            }
            Monitoring.Log(string.Format("DialerManualDial {0}", contactId), "DispatcherCmd");
            // The trigger comes after all data writes, so the "@@DialerManualDial" handler sees
            // the complete data set whichever branch ran.
            m_DispatcherClient.TriggerItem(DispatcherItemTypes.Action, contactId, "@@DialerManualDial");
        }

        private void DispatchDialerVoicePersonalDial(string agentId, string destination, string originator, string location)
        {
            // Generate a Contact Id for this contact
            string contactId = StatPhoneGetContactId();

            m_DispatcherClient.AddItem(DispatcherItemTypes.Action, contactId);

            // Fifteen keys pair with fifteen values. The last value line carries both the agent
            // timeout and the originator, which is easy to miss when counting positions.
            // "@@Manual" is always true and "@@IgnoreNextRecordingSingleFileMode" is always false
            // for this kind of dial.
            m_DispatcherClient.SetItemData(DispatcherItemTypes.Action, contactId,
                                                new string[]{
                                       "@@Destination",
                                       "@@Media",
                                       "@@TargetQueue",
                                       "@@TargetWorker",
                                       "@@CustomerDescription",
                                       "@@Direction",
                                       "@@ActivityId",
                                       "@@CustomerId",
                                       "@@ContactListId",
                                       "@@Manual",
                                       "@@Location",
                                       "@@IgnoreNextRecordingSingleFileMode",
                                       "@@PluginId",
                                       "@@AgentConnectionTimeout",
                                       "@@Originator"}, new object[]{
                                       destination,
                                       MediaType.Voice,
                                       null,
                                       agentId,
                                       null,
                                       "O",
                                       null,
                                       null,
                                       null,
                                       true,
                                       location,
                                       false,
                                       string.Empty,
                                       m_Settings.AgentConnectionTimeout, originator});
            // No activity is known here, so only the location reaches the dynamic parameter
            // evaluation.
            EvaluateAndPublishDynamicParameters(contactId, location, null, null);
            Monitoring.Log(string.Format("VoicePersonalDial {0}", contactId), "DispatcherCmd");
            m_DispatcherClient.TriggerItem(DispatcherItemTypes.Action, contactId, "@@DialerManualDial");
        }

        /// <summary>
        /// Handles a repeated dial on an existing contact in one of three ways, chosen from the
        /// item's stored data. On the first try it dials on contactId itself. A rebooted contact is
        /// redialed on the same id. Any other contact is cloned to a new id that carries the
        /// incremented count and the extended history.
        /// </summary>
        private void DispatchDialerTrialDial(string contactId, string destination, MediaType media, string targetWorkerId, string description,
                                             string activityId, string customerId, string location, bool ignoreNextRecordingSingleFileMode,
                                             string originator)
        {
            int tryCount = 0;
            string dialHistory = string.Empty;
            // GetItemData returns values in the order the keys are requested, so index 0 is
            // "@@TryCount", 1 is "@@DialHistory", 2 is "@@SearchMode" and 3 is "@@RebootedId".
            object[] previousTryData = m_DispatcherClient.GetItemData(DispatcherItemTypes.Action, contactId, new string[] { "@@TryCount", "@@DialHistory", "@@SearchMode", "@@RebootedId" });
            Monitoring.Log(string.Format("DispatchDialerTrialDial {0}[tryCount:{1},dialHisto:{2},search:{3},rebootId:{4}]", contactId, previousTryData[0], previousTryData[1], previousTryData[2], previousTryData[3]), "DispatcherCmd");
            // A missing or zero "@@TryCount" marks the first attempt on this id. The stored count
            // becomes 1 and the history starts with a single entry.
            if (previousTryData[0] == null || (int) previousTryData[0] == 0)
            {
                // First try using this contact Id -> trigger a MANUAL DIALING
                tryCount++;
                // This first-try set includes "@@TryCount" and a fresh "@@DialHistory", which the
                // later branches read back on the next trial dial.
                m_DispatcherClient.SetItemData(DispatcherItemTypes.Action, contactId, new string[]
                                   {
                                       "@@Destination",
                                       "@@Media",
                                       "@@TargetQueue",
                                       "@@TargetWorker",
                                       "@@CustomerDescription",
                                       "@@Direction",
                                       "@@CustomerId",
                                       "@@Location",
                                       "@@IgnoreNextRecordingSingleFileMode",
                                       "@@Originator",
                                       "@@TryCount",
                                       "@@DialHistory"
                                   }, new object[]{
                                       destination,
                                       media,
                                       null,
                                       targetWorkerId,
                                       description,
                                       "O",
                                       customerId,
                                       location,
                                       ignoreNextRecordingSingleFileMode,
                                       originator,
                                       tryCount,
                                       DateTime.UtcNow.ToString("yyyyMMddHHmmss") + ":" + destination
                                   });
                // The first-try path stays on the original contactId for parameters, logging and
                // trigger; only the clone branch switches ids.
                EvaluateAndPublishDynamicParameters(contactId, location, null, null);
                Monitoring.Log(string.Format("DialerTrialDial {0}", contactId), "DispatcherCmd");
                m_DispatcherClient.TriggerItem(DispatcherItemTypes.Action, contactId, "@@DialerManualDial");
            }
            else if (!string.IsNullOrEmpty(previousTryData[3] as string))
            {
                // Rebooted contact -> this contact CAN NEVER BE CLONED
                m_DispatcherClient.SetItemData(DispatcherItemTypes.Action, contactId, new string[]
                                   {
                                       "@@Destination",
                                       "@@Media",
                                       "@@TargetQueue",
                                       "@@TargetWorker",
                                       "@@CustomerDescription",
                                       "@@Direction",
                                       "@@CustomerId",
                                       "@@Location",
                                       "@@IgnoreNextRecordingSingleFileMode",
                                       "@@Originator"
                                   }, new object[]{
                                       destination,
                                       media,
                                       null,
                                       targetWorkerId,
                                       description,
                                       "O",
                                       customerId,
                                       location,
                                       ignoreNextRecordingSingleFileMode,
                                       originator
                                   });
                // In the rebooted branch the data is rewritten without "@@TryCount" or
                // "@@DialHistory", so both keep their stored values and the count does not grow
                // for this attempt.
                EvaluateAndPublishDynamicParameters(contactId, location, null, null);
                Monitoring.Log(string.Format("DialerTrialDial {0}", contactId), "DispatcherCmd");
                m_DispatcherClient.TriggerItem(DispatcherItemTypes.Action, contactId, "@@DialerManualDial");
            }
            else
            {
                // Clone the contact id and trigger a MANUAL DIALING using the new contact Id
                tryCount = (int) previousTryData[0] + 1;
                // Extends the stored history. For example "A;B;" splits into A and B because empty
                // entries are dropped, the new timestamp:destination entry C is appended, and the
                // result is "A;B;C". With no stored history string, the new entry alone becomes
                // the history.
                dialHistory = previousTryData[1] as string;
                if (dialHistory != null)
                    dialHistory = String.Join(";", dialHistory.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries).Append(DateTime.UtcNow.ToString("yyyyMMddHHmmss") + ":" + destination));
                else
                    dialHistory = DateTime.UtcNow.ToString("yyyyMMddHHmmss") + ":" + destination;
                // The clone gets its own id and item. The original item is left as it is apart
                // from being read from below.
                string newContactId = StatPhoneGetContactId();
                m_DispatcherClient.AddItem(DispatcherItemTypes.Action, newContactId);

                // We need to inform StatEngine about the cloned contact id
                var ev = new PhoneContactDialing();
                // The event below reports the cloned id to the stats side as a trial dial that is
                // locked and not an enqueued callback.
                ev.ActivityId = activityId;
                string campaignId = null;
                // Any exception from the activity lookup is swallowed and leaves campaignId null.
                // An empty activityId skips the lookup entirely.
                try
                {
                    if (!string.IsNullOrEmpty(activityId))
                    {
                        campaignId = m_Admin.GetActivity(activityId).CampaignId;
                    }
                }
                catch { }
                ev.CampaignId = campaignId;
                ev.ContactId = newContactId;
                ev.DialingMode = OutboundMode.TrialDialing;
                ev.Destination = destination;
                ev.LockedDialing = true;
                ev.EnqueuedCallback = false;
                // The stats event is triggered on the new id, with the event object as payload,
                // before the clone's data is written.
                m_DispatcherClient.TriggerItem(DispatcherItemTypes.Action, newContactId, "@@StatEvent", ev);

                // Retrieve the complete set of customer data of the original id
                IDispatcherData[] customerData = m_DispatcherClient.ListItemData(DispatcherItemTypes.Action, contactId);

                // Update the customer data in the cloned id
                System.Collections.Generic.List<string> keys = new System.Collections.Generic.List<string>();
                // Keys and values grow as parallel lists; every Add to one list has a matching Add
                // to the other so positions stay aligned.
                System.Collections.Generic.List<object> values = new System.Collections.Generic.List<object>();
                // The fixed keys take precedence over the original's data. "@@RelatedId" links the
                // clone back to the original contactId, and "@@TryCount" holds the incremented
                // count, e.g. a stored 2 becomes 3.
                keys.AddRange(new string[]{
                                       "@@Destination",
                                       "@@Media",
                                       "@@TargetQueue",
                                       "@@TargetWorker",
                                       "@@CustomerDescription",
                                       "@@Direction",
                                       "@@CustomerId",
                                       "@@Location",
                                       "@@IgnoreNextRecordingSingleFileMode",
                                       "@@Originator",
                                       "@@TryCount",
                                       "@@RelatedId",
                                       "@@DialHistory"
                                   });

                values.AddRange(new object[]{
                                       destination,
                                       media,
                                       null,
                                       targetWorkerId,
                                       description,
                                       "O",
                                       customerId,
                                       location,
                                       ignoreNextRecordingSingleFileMode,
                                       originator,
                                       tryCount,
                                       contactId,
                                       dialHistory
                                   });
                // Copies every original key not already in the list, so the fixed values above
                // win. For example, a stored "@@TryCount" of 2 is not copied over the new 3, while
                // a key such as "@@ActivityId" is carried over unchanged. If a key repeats in
                // customerData, only its first occurrence is taken.
                foreach (IDispatcherData customerDataItem in customerData)
                {
                    if (!keys.Contains(customerDataItem.Key))
                    {
                        keys.Add(customerDataItem.Key);
                        values.Add(customerDataItem.Value);
                    }
                }
                // All merged keys are written in one call to the new item before it is triggered.
                m_DispatcherClient.SetItemData(DispatcherItemTypes.Action, newContactId, keys.ToArray(), values.ToArray());
                EvaluateAndPublishDynamicParameters(newContactId, location, null, null);
                Monitoring.Log(string.Format("DialerTrialDial {0}", newContactId), "DispatcherCmd");
                // Only the cloned id is triggered for dialing; no command is sent on the original
                // contactId in this branch.
                m_DispatcherClient.TriggerItem(DispatcherItemTypes.Action, newContactId, "@@DialerManualDial");
           }
        }

        private void DispatchDialerReconnectDial(string contactId, string destination, MediaType media, string targetWorkerId, string location)
        {
            // Indexes follow the requested keys: 0 is the try count, 1 the history, 2 the stored
            // direction and 3 the stored destination.
            object[] previousTryData = m_DispatcherClient.GetItemData(DispatcherItemTypes.Action, contactId, new string[] { "@@TryCount", "@@DialHistory", "@@Direction", "@@Destination" });
            // With no stored count the attempt is numbered 1 and the history starts with this
            // dial's single entry. A stored count of 4 gives 5.
            int tryCount = 1;
            string dialHistory = string.Empty;
            // If a count is stored but no history string is, the as-cast leaves dialHistory null
            // and it is written as null.
            if (previousTryData[0] != null)
            {
                tryCount = (int) previousTryData[0] + 1;
                dialHistory = previousTryData[1] as string;
                if (dialHistory != null)
                    dialHistory = String.Join(";", dialHistory.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries).Append(DateTime.UtcNow.ToString("yyyyMMddHHmmss") + ":" + destination));
            }
            else
            {
                dialHistory = DateTime.UtcNow.ToString("yyyyMMddHHmmss") + ":" + destination;
            }
            // A stored direction of "I" means the item came from an inbound call. Its stored
            // "@@Destination" is then used as the origination of the outgoing redial.
            if("I".Equals(previousTryData[2] as string))
            {
                string origination = previousTryData[3] as string;
                try
                {
                    // Looks up the inbound rule for this location and number pair. Any exception
                    // in the lookup or in the replacements is caught below, and the values are
                    // kept as they stood at that point.
                    var nr = m_Admin.GetMatchingNumberingRule(location, origination, destination, NumberingCallType.Inbound);
                    if (nr != null)
                    {
                        // A rule that forbids this destination warns the target worker and returns
                        // before any data is written, logged, reported or triggered.
                        if (!nr.Allowed)
                        {
                            WarningDestinationNotAllowed(targetWorkerId);
                            return;
                        }
                        // Replacement is applied only when the rule defines a non-empty pattern;
                        // otherwise the number is kept as it is.
                        if (!string.IsNullOrEmpty(nr.SourceReplace))
                        {
                            origination = nr.ApplySourceReplacement(origination);
                        }
                        if (!string.IsNullOrEmpty(nr.DestinationReplace))
                        {
                            destination = nr.ApplyDestinationReplacement(destination);
                        }
                    }
                }
                catch
                {
                }
                // The inbound set also writes "@@Originator" with the possibly replaced
                // origination. Both sets force "@@Manual" and
                // "@@IgnoreNextRecordingSingleFileMode" to true and clear "@@PluginId".
                m_DispatcherClient.SetItemData(DispatcherItemTypes.Action, contactId, new string[]{
                                               "@@Destination",
                                               "@@Media",
                                               "@@TargetWorker",
                                               "@@Direction",
                                               "@@Manual",
                                               "@@Location",
                                               "@@IgnoreNextRecordingSingleFileMode",
                                               "@@PluginId",
                                               "@@AgentConnectionTimeout",
                                               "@@Originator",
                                               "@@TryCount",
                                               "@@DialHistory"
                        }, new object[]{
                                               destination,
                                               media,
                                               targetWorkerId,
                                               "O",
                                               true,
                                               location,
                                               true,
                                               null,
                                               m_Settings.AgentConnectionTimeout,
                                               origination,
                                               tryCount,
                                               dialHistory});
            }
            else
            {
                // The non-inbound set has no "@@Originator" key, so any originator already stored
                // on the item stays in place.
                m_DispatcherClient.SetItemData(DispatcherItemTypes.Action, contactId, new string[]{
                                                                   "@@Destination",
                                                                   "@@Media",
                                                                   "@@TargetWorker",
                                                                   "@@Direction",
                                                                   "@@Manual",
                                                                   "@@Location",
                                                                   "@@IgnoreNextRecordingSingleFileMode",
                                                                   "@@PluginId",
                                                                   "@@AgentConnectionTimeout",
                                                                   "@@TryCount",
                                                                   "@@DialHistory"
                                                                   }, new object[]{
                                       destination,
                                       media,
                                       targetWorkerId,
                                       "O",
                                       true,
                                       location,
                                       true,
                                       null,
                                       m_Settings.AgentConnectionTimeout,
                                       tryCount,
                                       dialHistory
                                   });
            }

            Monitoring.Log(string.Format("DialerReconnectDial {0}", contactId), "DispatcherCmd");
            // StatReconnect gets the destination after any inbound replacement, which is the same
            // number written to "@@Destination".
            StatReconnect(contactId, destination, targetWorkerId);
            m_DispatcherClient.TriggerItem(DispatcherItemTypes.Action, contactId, "@@DialerManualDial");
        }

        private void DispatchDialerSearchDial(string id, string activityid, string contactListId, string destination, string rebootedId, string pluginId)
        {
            int tryCount = 0;
            string dialHistory = string.Empty;
            // Without a rebooted id the try count stays 0 and the history stays empty. The data is
            // read from the rebooted item, not from the new contact.
            if (!string.IsNullOrEmpty(rebootedId))
            {
                object[] previousTryData = m_DispatcherClient.GetItemData(DispatcherItemTypes.Action, rebootedId, new string[] { "@@TryCount", "@@DialHistory" });
                // A stored count of 2 on the rebooted item gives 3 here. With no stored count the
                // value stays 0 even though the history is still extended.
                if (previousTryData[0] != null)
                {
                    tryCount = (int) previousTryData[0] + 1;
                }
                dialHistory = previousTryData[1] as string;
                // This check treats an empty stored history the same as a missing one, so the new
                // entry then stands alone.
                if (!string.IsNullOrEmpty(dialHistory))
                {
                    dialHistory = String.Join(";", dialHistory.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries).Append(DateTime.UtcNow.ToString("yyyyMMddHHmmss") + ":" + destination));
                }
                else
                {
                    dialHistory = DateTime.UtcNow.ToString("yyyyMMddHHmmss") + ":" + destination;
                }
            }
            // The new contact always gets a fresh id. The rebooted id is kept only as data under
            // "@@RebootedId", which DispatchDialerTrialDial later checks to avoid cloning.
            string contactId = StatPhoneGetContactId();
            m_DispatcherClient.AddItem(DispatcherItemTypes.Action, contactId);
            m_DispatcherClient.SetItemData(DispatcherItemTypes.Action, contactId, new string[]{
                                               "@@Media",
                                               "@@TargetWorker",
                                               "@@Direction",
                                               "@@ActivityId",
                                               "@@PluginId",
                                               "@@AgentConnectionTimeout",
                                               "@@ContactListId",
                                               "@@Destination",
                                               "@@RebootedId",
                                               "@@TryCount",
                                               "@@DialHistory"
                        }, new object[]{
                                               MediaType.Voice,
                                               id,
                                               "O",
                                               activityid,
                                               pluginId,
                                               m_Settings.AgentConnectionTimeout,
                                               contactListId,
                                               destination,
                                               rebootedId,
                                               tryCount,
                                               dialHistory
            });
            Monitoring.Log(string.Format("DialerSearchDial {0}", contactId), "DispatcherCmd");
            // Search dials use their own command and, unlike the other dial methods, publish no
            // dynamic parameters.
            m_DispatcherClient.TriggerItem(DispatcherItemTypes.Action, contactId, "@@DialerSearchDial");
        }

        private void SetDisplayDestination(string contactId, string destination)
        {
            m_DispatcherClient.SetItemData(DispatcherItemTypes.Action, contactId, "@@DisplayDestination", destination);
        }

        /// <summary>
        /// Turns a raw dialer destination into the value to dial. It fills in location, carrier and
        /// originator from the outbound activity when they are not given, and formats the number.
        /// It then applies the matching outbound numbering rule and may add a carrier prefix and
        /// provider header. The result comes back through the ref parameters. A null destination
        /// means the dial must not proceed, and blackListed tells a blacklist hit apart from a rule
        /// refusal.
        /// </summary>
        private void EvaluateDialerNumberingRules(OutboundActivity outact, IActivity act, string dialId, string strLocationId, ref string destination, ref string strOriginator, 
                            ref string strCarrierId, ref string strResourceId, bool blackListVerified, bool preventBlackListReEvaluation, ref string selectedCarrier,
                            out bool blackListed, CheckBlackListDelegate blacklistDelegate, int dialingMode)
        {
            // Both outputs are reset on entry, so any value the caller passed in selectedCarrier
            // is discarded.
            blackListed = false;
            selectedCarrier = null;
            NumberingRule matchingRule = null;
            string originalDestination = null;

            // Caller-supplied location and carrier take precedence; the activity's values are used
            // only when these are null.
            if (strLocationId == null && outact != null)
            {
                strLocationId = outact.LocationId;
            }
            if (strCarrierId == null && outact != null)
            {
                strCarrierId = outact.CarrierId;
            }
            // Cleared when the originator comes from the activity, so a carrier's default
            // originator cannot override it later in rule carrier selection.
            bool includeCarrierPrefix = true;
            if (strOriginator == null)
            {
                strOriginator = m_Core.DefaultOriginator;
                if (outact != null && !string.IsNullOrEmpty(outact.Originator))
                {
                    // Only the first ";"-separated entry of the activity's Originator is used; for
                    // "A;B" the originator is resolved from "A".
                    strOriginator = m_Admin.GetOriginator(outact.Originator.Split(new string[] { ";" }, StringSplitOptions.None)[0], outact.CarrierId);
                    includeCarrierPrefix = false;
                }
                else
                {
                    // Without an activity originator, the carrier's default originator is used if
                    // one is set, and the carrier is already recorded as selected here.
                    var defaultCarrierInfo = m_Admin.GetCarrier(strCarrierId);
                    if (defaultCarrierInfo != null)
                    {
                        selectedCarrier = defaultCarrierInfo.Id;
                    }
                    if (defaultCarrierInfo != null && !string.IsNullOrEmpty(defaultCarrierInfo.DefaultOriginator))
                    {
                        strOriginator = m_Admin.GetOriginator(defaultCarrierInfo.DefaultOriginator, strCarrierId);
                    }
                }
            }
            // Numbering rules, number formatting and the display destination apply only when a
            // location is known. Without one, no rule is matched and the flow goes straight to the
            // blacklist check.
            if (!string.IsNullOrEmpty(strLocationId))
            {
                // The display destination is saved before HandleNumberFormat changes the number,
                // so it keeps the value as received.
                SetDisplayDestination(dialId, destination);
                destination = HandleNumberFormat(destination, act.CampaignId, strLocationId);
                matchingRule = m_Admin.GetMatchingNumberingRule(strLocationId, strOriginator, destination, NumberingCallType.Outbound, strCarrierId);
            }
            // An empty destination, whether given or produced by formatting, returns here and
            // skips the blacklist and carrier steps.
            if (string.IsNullOrEmpty(destination))
            {
                return;
            }

            bool searched = false;
            if (matchingRule != null)
            {
                // A rule that forbids the destination nulls it without setting blackListed, which
                // lets callers tell a rule refusal from a blacklist hit.
                if (!matchingRule.Allowed)
                {
                    destination = null;
                    return;
                }
                // A rewritten destination clears blackListVerified, so the new number is checked
                // against the blacklist unless re-evaluation is prevented.
                if (!string.IsNullOrEmpty(matchingRule.DestinationReplace))
                {
                    destination = matchingRule.ApplyDestinationReplacement(destination);
                    blackListVerified = false;
                }
                if (!string.IsNullOrEmpty(matchingRule.SourceReplace))
                {
                    strOriginator = matchingRule.ApplySourceReplacement(strOriginator);
                }
                // A rule carrier selection takes over carrier handling and sets searched, so the
                // activity carrier block at the end is skipped.
                if (!string.IsNullOrEmpty(matchingRule.CarrierSelection))
                {
                    Destination destinationData = null;
                    string strPrefixApplied = null;
                    // Starts as the rule's carrier selection value itself and is replaced by the
                    // carrier's Code only if the carrier is found.
                    string strCarrierCode = matchingRule.CarrierSelection;
                    var carrierInfo = m_Admin.GetCarrier(matchingRule.CarrierSelection);
                    if (carrierInfo != null)
                    {
                        selectedCarrier = carrierInfo.Id;
                        if (!string.IsNullOrEmpty(carrierInfo.Prefix))
                        {
                            // The carrier prefix is prepended to the number; for example prefix
                            // "9" and destination "5551" give "95551".
                            destination = carrierInfo.Prefix + destination;
                        }
                        strCarrierCode = carrierInfo.Code;
                        if (!string.IsNullOrEmpty(carrierInfo.DefaultOriginator) && includeCarrierPrefix)
                        {
                            strOriginator = m_Admin.GetOriginator(carrierInfo.DefaultOriginator, carrierInfo.Id);
                        }
                    }
                    destinationData = InterpretDestination(destination, strLocationId, matchingRule.CarrierSelection);
                    // Keeps the prefixed number, without the provider header added below, as the
                    // value the blacklist check uses.
                    originalDestination = destination;
                    strPrefixApplied = destinationData.RawValue;
                    // When a carrier code exists and the interpreted destination needs a carrier,
                    // IncludeHeaders receives the raw value and "x-cr-prov=" plus the code.
                    // HandleExtendedCarrierSettings may then change destination by ref, and a true
                    // result marks the carrier as selected.
                    if (!string.IsNullOrEmpty(strCarrierCode) && (destinationData == null || destinationData.CarrierNeeded))
                    {
                        destination = IncludeHeaders(strPrefixApplied, "x-cr-prov=" + strCarrierCode);
                        if (HandleExtendedCarrierSettings(m_Admin, outact != null ? outact.Id : null, carrierInfo, ref destination))
                        {
                            selectedCarrier = carrierInfo.Id;
                        }
                        if(destinationData != null)
                        {
                            strResourceId = destinationData.ResourceId;
                        }
                    }
                    else
                    {
                        // Without a carrier header, the extended carrier settings work on the raw
                        // value, and the result is adopted only when they return true. Otherwise
                        // destination keeps the prefixed number.
                        if (HandleExtendedCarrierSettings(m_Admin, outact != null ? outact.Id : null, carrierInfo, ref strPrefixApplied))
                        {
                            destination = strPrefixApplied;
                            selectedCarrier = carrierInfo.Id;
                        }
                    }
                    searched = true;
                }
            }
            
            // The blacklist runs only when the number is not already verified and re-evaluation is
            // not prevented. It also needs an outbound activity, so a null outact skips it in both
            // branches.
            if (!blackListVerified && !preventBlackListReEvaluation)
            {
                if (blacklistDelegate != null)
                {
                    if (outact != null)
                    {
                        // With a delegate, a positive result only nulls the destination and sets
                        // blackListed. Reporting the outcome is left to the caller.
                        if (blacklistDelegate(originalDestination == null ? destination : originalDestination, dialingMode) > 0)
                        {
                            destination = null;
                            blackListed = true;
                            return;
                        }
                    }
                }
                else
                {
                    if (outact != null)
                    {
                        // Without a delegate, a positive CheckBlackList result also sets the
                        // dial's progress to idle with a blacklist reason and reports the contact
                        // as disconnected, before nulling the destination.
                        if (CheckBlackList(dialId, outact, originalDestination == null ? destination : originalDestination, outact.BlackListCategory) > 0)
                        {
                            DispatchDialerSetCallProgress(dialId, DialingState.Idle, DialDisconnectionReason.BlackList, null);
                            DispatchContactDisconnected(dialId);
                            destination = null;
                            blackListed = true;
                            return;
                        }
                    }
                }
            }
            // Without a rule carrier selection, the carrier given or taken from the activity is
            // applied with the same prefix, header and extended-settings steps as above.
            if (!searched)
            {
                if (!string.IsNullOrEmpty(strCarrierId))
                {
                    Destination destinationData = null;
                    string strPrefixApplied = null;
                    // The code stays null unless the carrier is found, so no provider header is
                    // added for an unknown carrier id.
                    string strCarrierCode = null;
                    var carrierInfo = m_Admin.GetCarrier(strCarrierId);
                    if(carrierInfo != null)
                    {
                        selectedCarrier = carrierInfo.Id;
                        if(!string.IsNullOrEmpty(carrierInfo.Prefix))
                        {
                            destination = carrierInfo.Prefix + destination;
                        }
                        strCarrierCode = carrierInfo.Code;
                    }
                    destinationData = InterpretDestination(destination, strLocationId, strCarrierId);
                    strPrefixApplied = destinationData.RawValue;
                    // The same header decision as the rule path: a provider header is added only
                    // with a carrier code and when the interpreted destination needs a carrier.
                    if (!string.IsNullOrEmpty(strCarrierCode) && (destinationData == null || destinationData.CarrierNeeded))
                    {
                        destination = IncludeHeaders(strPrefixApplied, "x-cr-prov=" + strCarrierCode);
                        if (HandleExtendedCarrierSettings(m_Admin, outact != null ? outact.Id : null, carrierInfo, ref destination))
                        {
                            selectedCarrier = carrierInfo.Id;
                        }
                        if (destinationData != null)
                        {
                            strResourceId = destinationData.ResourceId;
                        }
                    }
                    else
                    {
                        // Without a header, the extended settings result replaces destination only
                        // when they return true, as in the rule path.
                        if (HandleExtendedCarrierSettings(m_Admin, outact != null ? outact.Id : null, carrierInfo, ref strPrefixApplied))
                        {
                            destination = strPrefixApplied;
                            selectedCarrier = carrierInfo.Id;
                        }
                    }
                }
            }
        }
    }
}
