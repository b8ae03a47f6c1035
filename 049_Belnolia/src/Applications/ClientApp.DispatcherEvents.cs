/*
 * Turns dispatcher callbacks into events on agent and supervisor HTTP sessions. Agent, contact,
 * warning, out-of-band, force-pause and chat-spy callbacks look up the affected session and add
 * events or enable actions on it directly. Monitor data changes and service-wide warnings for an
 * agent are queued in m_SupEventsList instead. SupervisionLoop, run on a ControlledThread, drains
 * that queue and keeps m_SupInfoCache as the latest known state of each supervised item. It also
 * brings newly connected supervisors up to date from that cache and forwards each change to every
 * supervisor session whose filter allows it. m_SupEventsList, m_SupInfoCache and
 * m_IdentifiedSessions are shared by the callbacks and the loop, and this code always accesses
 * them under a lock on the collection itself.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ZalriRex;
using ZalriRex.ApplicationServer;
using ZalriRex.Dispatcher;
using ZalriRex.Admin;
using ZalriRex.Tools;
using ZalriRex.Tools.Threading;
using Belnolia.Client;
using Belnolia.Applications.AgentExtensions;

namespace Belnolia.Applications
{
    public partial class ClientApp : ClientBaseApplication, IAgentExtensionRegistrar
    {
        /// <summary>
        /// Body of the supervision thread. Each pass takes the queued changes, picks the supervisor
        /// sessions and advances their initial sync. It then applies every change to
        /// m_SupInfoCache, copies it to each allowed session, and finally releases the sessions'
        /// event batches. Any exception in a pass is logged and the next pass starts, so one bad
        /// item cannot stop the thread.
        /// </summary>
        private void SupervisionLoop(ControlledThread owner)
        {
            // The loop ends once owner.Wait(100) returns false; otherwise a pass runs after each
            // 100 ms wait.
            while (owner.Wait(100))
            {
                try
                {
                    List<SupervisionLoopItem> localSupEventsList = new List<SupervisionLoopItem>();
                    // Take the whole queue and clear it under the lock, so callbacks can keep
                    // enqueuing while this pass dispatches without holding the lock.
                    lock (m_SupEventsList)
                    {
                        localSupEventsList.AddRange(m_SupEventsList);
                        m_SupEventsList.Clear();
                    }

                    // With nothing queued the pass does no work at all, including the initial sync
                    // of new supervisors, which therefore waits for the next pass that has at
                    // least one change.
                    if (localSupEventsList.Count == 0)
                        continue;

                    // Collects the supervisor sessions locked in this pass; the same list receives
                    // this pass's changes and is released at the end.
                    List<IHttpSession> subscribedSupervisors = new List<IHttpSession>();
                    IHttpSession[] localList;
                    // Copy the sessions to an array so the session lock is not held while events
                    // are built.
                    lock (m_IdentifiedSessions)
                    {
                        localList = new IHttpSession[m_IdentifiedSessions.Count];
                        m_IdentifiedSessions.Values.CopyTo(localList, 0);
                    }

                    foreach (IHttpSession session in localList)
                    {
                        try
                        {
                            // new supervisors?
                            if (session != null && ((IDictionary<string, object>)session).ContainsKey("agent"))
                            {
                                AgentStateMachine supervisor = ((IDictionary<string, object>)session)["agent"] as AgentStateMachine;
                                // Only valid agents whose ActiveRole includes the Supervisor flag
                                // receive supervision events.
                                if (supervisor != null && supervisor.Valid && (supervisor.ActiveRole & ClientRoles.Supervisor) != ClientRoles.Unknown)
                                {
                                    // The session is listed before LockEvents, so even if a later
                                    // step throws it is still released at the end of the pass;
                                    // events added between the lock and ReleaseEvents go out
                                    // together.
                                    subscribedSupervisors.Add(session);
                                    session.LockEvents();

                                    // do batch connect, one by one
                                    if (supervisor.SupInfoProgressLevel == 1)
                                    {
                                        // SupInfoProgressLevel advances by one per pass that has
                                        // changes. Level 1 sends the full snapshot, level 2 checks
                                        // the renewal date, and level 3 marks the sync as done,
                                        // which OnWarning also requires before broadcasting to the
                                        // session.
                                        Monitoring.Log("Async supervision initializing sup " + (supervisor.Account));
                                        int initSupEvents = 0;

                                        SupervisionInfo[] localCache = null;
                                        // Snapshot the cache so the per-item filtering below runs
                                        // without holding the cache lock.
                                        lock (m_SupInfoCache)
                                        {
                                            localCache = new SupervisionInfo[m_SupInfoCache.Values.Count];
                                            m_SupInfoCache.Values.CopyTo(localCache, 0);
                                        }

                                        for (int i = 0; i < m_AdminAccess.Plugins.Length; i++)
                                        {
                                            Plugin p = m_AdminAccess.Plugins[i];
                                            // Plugins whose Capabilities share any bit with the
                                            // mask 14 are announced before the items, with id,
                                            // description and icon as Base64.
                                            if ((p.Capabilities & 14) != 0)
                                            {
                                                session.AddEvent(new SupervisionEvent("Plugin_" + p.Id, new string[] { p.Id, p.Description,  Convert.ToBase64String(p.Icon) }));
                                            }
                                        }

                                        // add initial events                                            
                                        for (int i = 0; i < localCache.Length; i++)
                                        {
                                            // Each cached item is replayed as its parameters, if
                                            // any, then each stored key that the filter allows for
                                            // this supervisor. An item failing the item-level
                                            // filter is skipped with all its keys. For example,
                                            // one item with parameters and two allowed keys adds 3
                                            // to initSupEvents.
                                            SupervisionInfo itemInfo = localCache[i];
                                            if (SupCheckFilter.IsAllowed(m_AdminAccess, supervisor, itemInfo.Id)) // do a filter
                                            {
                                                string itemType = itemInfo.Id.Substring(0, itemInfo.Id.IndexOf('_'));
                                                if (itemInfo.Parameters != null)
                                                {
                                                    session.AddEvent(new SupervisionEvent(itemInfo.Id, itemInfo.Parameters));
                                                    initSupEvents++;
                                                }
                                                for (int j = 0; j < itemInfo.Data.Count; j++)
                                                {
                                                    if (SupCheckFilter.IsAllowed(m_AdminAccess, supervisor, itemInfo.Id, itemInfo.Data.Keys[j])) // do a filter
                                                    {
                                                        session.AddEvent(new SupervisionEvent(itemInfo.Id, itemInfo.Data.Keys[j], itemInfo.Data.Values[j]));
                                                        initSupEvents++;
                                                    }
                                                }
                                            }
                                        }
                                        // Set only after the snapshot is queued. Because the
                                        // session is already in subscribedSupervisors, this pass's
                                        // live changes reach it after the snapshot.
                                        supervisor.SupInfoProgressLevel = 2;
                                        Monitoring.Log(string.Format("Async supervision initialized sup {0} with {1} events", supervisor.Account ?? "", initSupEvents));
                                    } 
                                    else if (supervisor.SupInfoProgressLevel == 2)
                                    {
                                        try
                                        {
                                            // Reads an application-domain data slot that, when
                                            // set, must hold a DateTime. Any failure to read or
                                            // cast it is swallowed, so the supervisor still
                                            // advances to level 3.
                                            object expiry = AppDomain.CurrentDomain.GetData("a28fc234-5071-43a0-a99c-e88e2b9f0b40");

                                            if (expiry != null)
                                            {
                                                DateTime renewDate = (DateTime)expiry;

                                                TimeSpan ts = renewDate.Subtract(DateTime.Now);
                                                // TimeSpan.Days truncates toward zero: 9.8 days left
                                                // gives 9 and a warning, and a date already passed
                                                // gives 0 or less and also warns. The warning is
                                                // sent once, on the pass that moves the session to
                                                // level 3.
                                                int days = ts.Days;

                                                if (days < 10)
                                                {
                                                    session.AddEvent(new AgentWarningEvent(WarningCodes.RenewLicense, new string[] { "Please renew server license before {0}", renewDate.ToString() }));
                                                }
                                            }
                                        }
                                        catch
                                        { }

                                        supervisor.SupInfoProgressLevel = 3;
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure on one session is logged and the remaining sessions are
                            // still processed.
                            Monitoring.Log(ex, "SL 1");
                        }
                    }

                    // batch send                        
                    Monitoring.Log(string.Format("Async supervision processing {0} events for {1} sup", localSupEventsList.Count, subscribedSupervisors.Count));                   
                        
                    // build cache and dispatch events
                    for (int i = 0; i < localSupEventsList.Count; i++)
                    {
                        try
                        {
                            SupervisionInfo itemInfo = null;
                            SupervisionEvent e = null;
                            lock (m_SupInfoCache)
                            {
                                // A change with neither key nor data removes the item from the
                                // cache and is forwarded as a removal event. Otherwise a null key
                                // replaces the item's parameters. '@@Message' is forwarded but not
                                // stored, so supervisors who connect later never replay it. Any
                                // other key replaces its previous value.
                                if (localSupEventsList[i].DataKey == null && localSupEventsList[i].Data == null)           // remove
                                {
                                    m_SupInfoCache.Remove(localSupEventsList[i].SourceId);
                                    e = new SupervisionEvent(localSupEventsList[i].SourceId);
                                }
                                else
                                {
                                    // Items are created on their first change, so a keyed value
                                    // can arrive before any parameters.
                                    if (!m_SupInfoCache.TryGetValue(localSupEventsList[i].SourceId, out itemInfo))
                                    {
                                        itemInfo = new SupervisionInfo(localSupEventsList[i].SourceId);
                                        m_SupInfoCache.Add(localSupEventsList[i].SourceId, itemInfo);
                                    }

                                    if (itemInfo != null)
                                    {
                                        if (localSupEventsList[i].DataKey == null)
                                        {
                                            itemInfo.Parameters = localSupEventsList[i].Data;
                                        }
                                        else if (localSupEventsList[i].DataKey != "@@Message")
                                        {
                                            // Remove-then-add keeps exactly one, the latest, value
                                            // per key.
                                            if (itemInfo.Data.ContainsKey(localSupEventsList[i].DataKey))
                                                itemInfo.Data.Remove(localSupEventsList[i].DataKey);
                                            itemInfo.Data.Add(localSupEventsList[i].DataKey, localSupEventsList[i].Data);
                                        }
                                    }
                                    // The event is built inside the lock so it matches the cache
                                    // state just written.
                                    if (localSupEventsList[i].DataKey == null)
                                        e = new SupervisionEvent(localSupEventsList[i].SourceId, localSupEventsList[i].Data);
                                    else
                                        e = new SupervisionEvent(localSupEventsList[i].SourceId, localSupEventsList[i].DataKey, localSupEventsList[i].Data);
                                }
                            }

                            // Each session gets its own copy of e. Parameter and removal changes
                            // are filtered on the source id alone, keyed changes on source id and
                            // key, matching the checks used by the initial sync.
                            foreach (IHttpSession session in subscribedSupervisors)
                            {
                                try
                                {
                                    if (session != null && ((IDictionary<string, object>)session).ContainsKey("agent"))
                                    {
                                        int nbEventAdded = 0;
                                        AgentStateMachine supervisor = ((IDictionary<string, object>)session)["agent"] as AgentStateMachine;
                                        if (supervisor != null && supervisor.Valid)
                                        {
                                            if (localSupEventsList[i].DataKey == null)
                                            {
                                                if (SupCheckFilter.IsAllowed(this.m_AdminAccess, supervisor, localSupEventsList[i].SourceId))
                                                {
                                                    session.AddEvent(new SupervisionEvent(e));
                                                    nbEventAdded++;
                                                }
                                            }
                                            else if (SupCheckFilter.IsAllowed(this.m_AdminAccess, supervisor, localSupEventsList[i].SourceId, localSupEventsList[i].DataKey))
                                            {
                                                session.AddEvent(new SupervisionEvent(e));
                                                nbEventAdded++;
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Monitoring.Log(ex);
                                }
                            }

                            // production ?
                            if (localSupEventsList[i].DataKey != null && localSupEventsList[i].DataKey.Equals("@@Production", StringComparison.OrdinalIgnoreCase))
                            {
                                // A '@@Production' value, after being cached and dispatched, is
                                // also passed to StoreProductionData. Its result is appended to
                                // localSupEventsList as a '@@PeriodProduction' change. Because the
                                // for loop re-reads Count on every step, that appended change is
                                // cached and dispatched later in this same pass.
                                itemInfo = null;
                                lock (m_SupInfoCache)
                                {
                                    m_SupInfoCache.TryGetValue(localSupEventsList[i].SourceId, out itemInfo);
                                }

                                if (itemInfo != null)
                                {
                                    bool delay;
                                    string[] periodData = itemInfo.StoreProductionData(localSupEventsList[i].SourceId, localSupEventsList[i].Data, out delay);
                                    localSupEventsList.Add(new SupervisionLoopItem()
                                    {
                                        SourceId = localSupEventsList[i].SourceId,
                                        DataKey = "@@PeriodProduction",
                                        Data = periodData,
                                    });
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            Monitoring.Log(ex);
                        }
                    }

                    // Release every session locked earlier in the pass; errors are ignored so each
                    // remaining session is still released.
                    foreach (IHttpSession session in subscribedSupervisors)
                    {
                        try
                        {
                            session.ReleaseEvents();
                        }
                        catch
                        {
                        }
                    }
                }
                catch (Exception ex)
                {
                    Monitoring.Log(ex);
                }
            }
        }

        /// <summary>
        /// Routes a dispatcher data change by item type. Agent changes become events on that
        /// agent's session, contact changes resync or auto-dial the contacts held by linked
        /// sessions, and monitor changes are queued for SupervisionLoop. Other item types and keys
        /// are ignored.
        /// </summary>
        private void OnDispatcherDataChanged(DispatcherItemTypes sourceItem, string sourceId, string dataKey, object dataValue)
        {
            if (sourceItem == DispatcherItemTypes.Agent)
            {
                IHttpSession session;
                AgentStateMachine agent;
                IdentifyGenericEvent(sourceId, out session, out agent);
                if (session != null)
                {
                    if (dataKey.Equals("@@AgentQueuesInfo", StringComparison.OrdinalIgnoreCase))
                    {
                        String queueStates = dataValue as string;
                        // The expected form is a total, an optional inactive count, name:count
                        // pairs summed as visible, and a final suspended count. For example,
                        // "5,2,q1:1,q2:3,1" gives 5 queues, inactive 2, visible 1+3=4 and
                        // suspended 1, and sends "5,4,1". The inactive count is parsed but not
                        // sent.
                        int idx = queueStates.IndexOf(',');
                        int nbQueues = 0;
                        int visibleQueuesState = 0;
                        int inactiveQueuesState = 0;
                        int suspendedQueueState = 0;

                        if (idx > 0)
                        {
                            string[] parts = queueStates.Split(',');

                            nbQueues = Convert.ToInt32(parts[0]);

                            if (parts.Length > 1 && parts[1].IndexOf(':') < 0)
                            {
                                // should be inactive
                                inactiveQueuesState = Convert.ToInt32(parts[1]); 
                            }

                            // The loop stops before the last part, which holds the suspended
                            // count; parts without ':' such as the inactive count add nothing.
                            for (int i = 1; i < parts.Length - 1; i++)
                            {
                                string[] visisbleParts = parts[i].Split(':');
                                if (visisbleParts.Length > 1)
                                {
                                    visibleQueuesState += Convert.ToInt32(visisbleParts[1]);
                                }
                            }

                            suspendedQueueState = Convert.ToInt32(parts[parts.Length - 1]);
                        }
                        else
                        {
                            // A value with no comma is just the queue count, so "3" sends "3,0,0".
                            nbQueues = Convert.ToInt32(queueStates); // backward compat
                            visibleQueuesState = 0;  // ignore                         
                        }
                        session.AddEvent(new AgentQueueStateEvent(nbQueues + "," + visibleQueuesState + "," + suspendedQueueState));// nbqueue, visible queue, suspended queue
                        // Priority pickup is offered only when the agent has at least one queue;
                        // contact pickup is always enabled here.
                        EnableAction(session, CommandCodes.PriorityPickup, nbQueues > 0);
                        EnableAction(session, CommandCodes.ContactPickup, true);

                    }
                    else if (dataKey.Equals("@@AgentDialInfo", StringComparison.OrdinalIgnoreCase))
                    {
                        // Each field is escaped before joining, so a comma inside a value is
                        // percent-encoded and the joined string keeps exactly four comma-separated
                        // fields.
                        string[] parts = dataValue as string[];

                        // Destination,
                        string encodedDestination = Microsoft.JScript.GlobalObject.escape(parts[0]);
                        // cleaned destination,
                        string encodedCleanedDestination = Microsoft.JScript.GlobalObject.escape(parts[1]);
                        // ContactDisplayId,
                        string encodedContactDisplayId = Microsoft.JScript.GlobalObject.escape(parts[2]);
                        // DNIS
                        string encodedDnis = Microsoft.JScript.GlobalObject.escape(parts[3]);

                        session.AddEvent(new AgentDialInfoEvent(encodedDestination + "," + encodedCleanedDestination + "," + encodedContactDisplayId + "," + encodedDnis));// dest, cleaned dest, contactDisplayId, dnis
                    }
                }
            }
            else if (sourceItem == DispatcherItemTypes.Contact)
            {
                if (dataKey.Equals("@@ContactListId"))
                {
                    // list has changed - resync contact info list
                    Trace.WriteLine("In clientapp, @@ContactListId changed ", "SearchIssue");
                    // Only sessions linked to the contact are visited; a contact whose
                    // ContactListId differs from the new value has its data re-read and its system
                    // data pushed again.
                    var sessions = ContactsList.GetAssociatedSession(sourceId);
                    if (sessions != null)
                        foreach (IHttpSession session in sessions)
                        {
                            AgentStateMachine agent = ((IDictionary<string, object>)session)["agent"] as AgentStateMachine;

                            if (agent != null)
                            {
                                ContactInfo item = agent.Contacts.Find(sourceId);
                                if (item != null)
                                {
                                    if (!(item.ContactListId ?? string.Empty).Equals(dataValue))
                                    {
                                        ReadContactData(agent, item, null);
                                        UpdateContactSystemData(agent, item);
                                    }
                                }
                                return;
                            }
                        }
                }
                else if (!dataKey.Equals("@@DialGroup") && dataKey.Equals("@@Destination"))
                {
                    try
                    {
                        Trace.WriteLine("In clientapp, @@Destination changed ", "SearchIssue");

                        // Each agent holding this contact gets the new destination stored on its
                        // ContactInfo.
                        var sessions = ContactsList.GetAssociatedSession(sourceId);
                        if (sessions != null)
                            foreach (IHttpSession session in sessions)
                            {
                                AgentStateMachine agent = ((IDictionary<string, object>)session)["agent"] as AgentStateMachine;

                                if (agent != null)
                                {
                                    ContactInfo item = agent.Contacts.Find(sourceId);
                                    if (item != null)
                                    {
                                        item.Destination = dataValue as String;
                                        Trace.WriteLine(string.Format("In clientapp. Destination:{0} ContactLstId:{1} Search:{2} SearchAuto:{3}", 
                                            item.Destination, item.ContactListId, item.IsSearchMode, item.SearchModeAutoDialed), "SearchIssue");

                                        // Auto-dial runs at most once per contact, and only in
                                        // search mode with both a list id and a destination. It is
                                        // skipped once SearchModeAutoDialed is true; the flag is
                                        // set right after reading the contact data, so later
                                        // destination changes do not dial again.
                                        if (!string.IsNullOrEmpty(item.ContactListId) && !string.IsNullOrEmpty(item.Destination) && item.IsSearchMode && !item.SearchModeAutoDialed)
                                        {
                                            ReadContactData(agent, item, null);
                                            item.SearchModeAutoDialed = true;

                                            string destination = null;
                                            // The delay stays -1 when no outbound activity is
                                            // found, which rules out the delayed branch below. A
                                            // destination is kept only for preview agents or a
                                            // configured delay, so the final else branch never
                                            // starts a dial.
                                            int autoDialDelay = -1;
                                            bool extendable = false;
                                            OutboundActivity outboundActivity = m_AdminAccess.GetOutboundActivity(item.ActivityId);
                                            if (outboundActivity != null)
                                            {
                                                autoDialDelay = outboundActivity.AutoDialDelay;
                                                extendable = outboundActivity.AutoDialDelayExtendable;
                                            }
                                            if (agent.AutoDialPreview || autoDialDelay >= 0)
                                            {
                                                destination = item.Destination;
                                            }

                                            // Get-callback requires a contact in state 'P' with no
                                            // rebooted id, from a list, with attempts left. Either
                                            // no minimum callback date or no recorded
                                            // qualification must hold, and any restricted dial
                                            // start time must have passed.
                                            EnableActionIfChanged(session, CommandCodes.GetCallback,
                                                item.State == 'P' //new targeted callback
                                                && string.IsNullOrEmpty(item.RebootedId) // no callback
                                                && item.ContactListId != null // not for manually qualified contacts
                                                && (item.MaxAttempts > 0)
                                                && (item.MinCBDate == DateTime.MinValue || item.LastQualification == null) // We don't need the below conditions to be true while we did a manual qualification.  
                                                && (!item.RestrictedDialStartDate.HasValue || (item.RestrictedDialStartDate <= DateTime.Now))
                                                );
                                            
                                            // Qualification is allowed outside search mode or for
                                            // list contacts, and never when manual qualification
                                            // is disabled; a null setting counts as not disabled.
                                            EnableAction(session, CommandCodes.SetQualification, (!item.IsSearchMode || item.ContactListId != null) && (!item.DisableManualQualification.GetValueOrDefault()));

                                            // Preview auto-dial turns the extend button off and
                                            // clears the progress bar. It then requests the call
                                            // at once by triggering '@@DoNewCall' on the agent
                                            // with the contact id and destination.
                                            if (!string.IsNullOrEmpty(destination) && item != null && agent.AutoDialPreview)
                                            {
                                                EnableActionIfChanged(session, CommandCodes.Extend, false, false); // extend button
                                                session.AddEvent(new AgentProgressEvent(CommandCodes.Extend.ToString(), string.Empty, -1, -1, "sec"));
                                                item.ResetProgressStart();

                                                m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, agent.AgentID, "@@DoNewCall", new string[] { item.Id, destination, null, null, null });
                                            }
                                            else if (autoDialDelay >= 0 && item != null)
                                            {
                                                // Delayed auto-dial: AutoDialDelay is in
                                                // milliseconds and the countdown shows whole
                                                // seconds, so 5500 ms shows 5 s. The same progress
                                                // values are stored on the item, and DelayedAutoDial
                                                // is handed the destination and full delay.
                                                EnableActionIfChanged(session, CommandCodes.Extend, extendable); // extend button
                                                session.AddEvent(new AgentProgressEvent(CommandCodes.Extend.ToString(), "Auto dial", 0, (int)(autoDialDelay / 1000.0), "sec"));
                                                item.SetProgressStart("Auto dial", (int)(autoDialDelay / 1000.0), "sec", extendable);
                                                DelayedAutoDial(session, item, destination, autoDialDelay);
                                            }
                                            else
                                            {
                                                // No dial here: extend is disabled and any progress
                                                // bar is cleared.
                                                EnableActionIfChanged(session, CommandCodes.Extend, false, false);
                                                session.AddEvent(new AgentProgressEvent(CommandCodes.Extend.ToString(), string.Empty, -1, -1, "sec"));
                                                item.ResetProgressStart();
                                            }
                                        }
                                    }
                                }
                            }
                    }
                    catch (Exception ex)
                    {
                        Monitoring.Log(ex.ToString(), "ClientApp");
                    }
                }
            }
            // The supervision items (Kind_Id), whose removal OnDispatcherItemRemoved handles and whose
            // data ~getinfo reads.
            else if (sourceItem == DispatcherItemTypes.Monitor)
            {
                // Only ids containing '_' after the first character are supervised.
                // SupervisionLoop relies on that '_' to derive the item type.
                if (sourceId.IndexOf('_') > 0) // don't monitor notifications 
                {
                    // Queued under the list lock for SupervisionLoop's next pass. Active targeted
                    // callback changes are dropped and never reach supervisors. '@@Parameters' is
                    // queued with a null key, which the loop stores as the item's parameters. A
                    // value that is not a string array becomes null data, and the loop treats null
                    // key with null data as a removal.
                    lock (m_SupEventsList)
                    {
                        if (dataKey.Equals("@@ActiveTargetedCallbacks", StringComparison.OrdinalIgnoreCase))
                            return;
                        else if (dataKey.Equals("@@Parameters", StringComparison.OrdinalIgnoreCase))
                        {
                            m_SupEventsList.Add(new SupervisionLoopItem()
                            {
                                SourceId = sourceId,
                                DataKey = null,
                                Data = dataValue as String[]
                            });
                        }
                        else
                        {
                            m_SupEventsList.Add(new SupervisionLoopItem()
                            {
                                SourceId = sourceId,
                                DataKey = dataKey,
                                Data = dataValue as String[]
                            });
                        }
                    }
                }
            }
        }

        private void OnWarning(string serviceId, string agentId, string warningMessage, object[] warningParams)
        {
            if (serviceId == null) // an agentId or all
            {
                IHttpSession session;
                AgentStateMachine a;
                IdentifyGenericEvent(agentId, out session, out a);
                if (session != null)
                {
                    session.AddEvent(new AgentWarningEvent(WarningCodes.Unknown, warningParams.Select(o => o.ToString()).Prepend(warningMessage).ToArray()));
                }
            }
            else // all supervisors, agents in self care  should only take messages from their service
            {
                if (agentId != null)
                {
                    string wat = null;
                    try
                    {
                        // The account is looked up for the message; if the lookup throws, that
                        // field stays null and the warning is still queued.
                        wat = m_AdminAccess.GetAgent(agentId).Account;
                    }
                    catch
                    { }

                    lock (m_SupEventsList)
                    {
                        // Data layout is "3", "0", the account, the message, then each parameter
                        // as text.
                        m_SupEventsList.Add(new SupervisionLoopItem()
                        {
                            SourceId = MessageDestinations.Supervisors + "_" + agentId,
                            DataKey = "@@Message",
                            Data = new string[] { 3.ToString(), 0.ToString(), wat, warningMessage }.Concat(warningParams.Select(o => o.ToString())).ToArray()
                        });
                    }
                }
                else
                {
                    // Sent while holding the session lock and directly rather than through the
                    // loop, so no per-supervisor filter applies.
                    lock (m_IdentifiedSessions)
                    {
                        foreach (IHttpSession session in m_IdentifiedSessions.Values)
                        {   // Broadcast warning message to all supervisors which have a supervision page loaded
                            if ((((IDictionary<string, object>)session).ContainsKey("agent")) && (((IDictionary<string, object>)session)["agent"] is AgentStateMachine) && ((AgentStateMachine)((IDictionary<string, object>)session)["agent"]).SupInfoProgressLevel > 2)
                            {
                                session.AddEvent(new AgentWarningEvent(WarningCodes.Unknown, warningParams.Select(o => o.ToString()).Prepend(warningMessage).ToArray()));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends a CallFailed warning to the agent's session. The array holds the message, each
        /// parameter as text, then the contact id and the numeric code as its last two entries.
        /// </summary>
        private void OnCallWarning(int code, string contactId, string agentId, string warningMessage, object[] warningParams)
        {
            IHttpSession session;
            AgentStateMachine a;
            IdentifyGenericEvent(agentId, out session, out a);
            if (session != null)
            {
                session.AddEvent(new AgentWarningEvent(WarningCodes.CallFailed, warningParams.Select(o => o.ToString()).Prepend(warningMessage).Append(contactId).Append(code.ToString()).ToArray()));
            }
        }

        /// <summary>
        /// A single string is wrapped as {"", value}, so index 1 carries the text shown to the
        /// agent, as it does for an array payload. Only agent items with at least two entries
        /// produce an event; anything else is ignored.
        /// </summary>
        private void OnOOBInfo(DispatcherItemTypes itemType, string itemId, string triggerId, object parameters)
        {
            string[] parms = parameters as String[];

            if (parms == null && parameters is String)
                parms = new string[] { "", (string)parameters };

            if (itemType == DispatcherItemTypes.Agent && parms != null && parms.Length > 1)
            {
                IHttpSession session;
                AgentStateMachine a;
                IdentifyGenericEvent(itemId, out session, out a);

                if (session != null)
                {
                    session.AddEvent(new AgentOOBInfoEvent(parms[1]));
                }
            }
        }

        /// <summary>
        /// Marks the contact identified from the id and parameters as having failed distribution;
        /// nothing is sent to the session here.
        /// </summary>
        private void OnAgentDistriFailedNoACDReactivate(DispatcherItemTypes itemType, string itemId, string triggerId, object parameters)
        {
            Monitoring.Log("OnAgentDistriFailedNoACDReactivate " + itemId, "ClientApp");
            IHttpSession session;
            AgentStateMachine agent;
            ContactInfo item;
            string destination;
            IdentifyContactEvent(itemId, parameters, ' ', out session, out agent, out item, out destination);

            if (item != null)
                item.DistributionFailed = true;
        }

        /// <summary>
        /// Expects parameters as an object array with the message string at index 0 and an int
        /// notify value at index 1; other shapes make the casts throw. LockEvents holds all events
        /// raised here until the finally block releases them, even if a step throws.
        /// </summary>
        private void OnForcePause(DispatcherItemTypes itemType, string itemId, string triggerId, object parameters)
        {
            if (itemType == DispatcherItemTypes.Agent)
            {
                object[] parms = (object[])parameters;
                string eventMsg = (string)parms[0];
                int notify = (int)parms[1];

                IHttpSession session;
                AgentStateMachine a;
                IdentifyGenericEvent(itemId, out session, out a);
                if (session != null)
                {
                    session.LockEvents();
                    try
                    {
                        if (a != null)
                        {
                            // Auto-ready is turned off for every medium. Each medium that was
                            // available is made unavailable with reason 2 and remembered, and only
                            // those media are flagged for DelayedAutoReady.
                            bool wasAvailableVoice = false;
                            bool wasAvailableMail = false;
                            bool wasAvailableChat = false;
                            a.AutoReadyVoice = false;
                            a.AutoReadyMail = false;
                            a.AutoReadyChat = false;

                            List<AgentMediaAvailability> unavailabilities = new List<AgentMediaAvailability>();

                            if (a.AvailableVoice)
                            {
                                wasAvailableVoice = true;
                                a.AvailableVoice = false;
                                unavailabilities.Add(new AgentMediaAvailability(MediaType.Voice, false, false, 2)); // forced pause
                            }
                            if (a.AvailableChat)
                            {
                                wasAvailableChat = true;
                                a.AvailableChat = false;
                                unavailabilities.Add(new AgentMediaAvailability(MediaType.Chat, false, false, 2)); // forced pause
                            }
                            if (a.AvailableMail)
                            {
                                wasAvailableMail = true;
                                a.AvailableMail = false;
                                unavailabilities.Add(new AgentMediaAvailability(MediaType.Mail, false, false, 2)); // forced pause
                            }

                            // One dispatcher call carries all the unavailabilities, and it is made
                            // even when the list is empty.
                            m_Dispatcher.SetAgentAvailable(a.AgentID, unavailabilities);

                            bool inHunting;
                            // Action states are recomputed after the media flags change; search
                            // mode needs room for more voice and the agent not already hunting.
                            bool bCanTake = CanGetMoreVoice(a, out inHunting);
                            EnableAction(session, CommandCodes.WaitForCall, bCanTake, a.AvailableVoice);
                            EnableAction(session, CommandCodes.WaitForMail, CanGetMoreMail(a), a.AvailableMail);
                            EnableAction(session, CommandCodes.WaitForChat, CanGetMoreChat(a), a.AvailableChat);
                            EnableAction(session, CommandCodes.SearchMode, bCanTake && !inHunting);
                            // The pause is recorded with the forced pause id before
                            // SetAvailableState runs; when NotifyForcePause is set, both of its
                            // boolean flags are passed as false.
                            a.Pause = true;
                            a.PauseCodeId = WellknownPauseIds.Forced;
                            SetAvailableState(session, a, !a.NotifyForcePause, !a.NotifyForcePause, null);

                            // A value of 0 or more schedules auto-ready after that delay; a
                            // negative value leaves the agent paused.
                            if (a.AutoReadyAfterForcePause >= 0)
                            {
                                DelayedAutoReady(session, a.AutoReadyAfterForcePause, wasAvailableVoice, wasAvailableMail, wasAvailableChat);
                            }
                        }
                        session.AddEvent(new AgentForcePauseEvent(eventMsg, notify, a.NotifyForcePause));
                    }
                    finally
                    {
                        session.ReleaseEvents();
                    }
                }
            }
        }

        /// <summary>
        /// Forwards a contact chat message to every session whose agent is spying on one of its
        /// agents. It needs at least five strings: index 1 holds one id and index 2 a comma list,
        /// both optional, while indexes 0 and 3 must parse as integers. For example, "A7" and
        /// "B1,B2" give {A7, B1, B2}, so a session spying B2 receives it.
        /// </summary>
        private void OnChatMessage(DispatcherItemTypes itemType, string itemId, string triggerId, object parameters)
        {
            if (itemType == DispatcherItemTypes.Contact)
            {
                string[] param = parameters as String[];

                if (param != null && param.Length >= 5)
                {
                    List<string> destinationAgents = new List<string>();
                    if (!String.IsNullOrEmpty(param[1]))
                        destinationAgents.Add(param[1]);
                    if (!String.IsNullOrEmpty(param[2]))
                        destinationAgents.AddRange(param[2].Split(','));

                    // Sessions are scanned and their events added while the session lock is held.
                    lock (m_IdentifiedSessions)
                    {
                        foreach (IHttpSession session in m_IdentifiedSessions.Values)
                        {
                            if (((IDictionary<string, object>)session).ContainsKey("agent"))
                            {
                                AgentStateMachine agent = ((IDictionary<string, object>)session)["agent"] as AgentStateMachine;

                                if (agent != null && !string.IsNullOrEmpty(agent.ChatSpyAgentId) && destinationAgents.Contains(agent.ChatSpyAgentId))
                                {
                                    session.AddEvent(new ChatSpyMessageEvent(
                                        int.Parse(param[0]),
                                        param[1],
                                        param[2],
                                        int.Parse(param[3]),
                                        param[4]));
                                }
                            }
                        }
                    }
                }
            }
        }



        private void SetActiveAgentAndCheckQualifActionState(string contactId, string activeAgent)
        {
            string oldActiveAgent = m_Dispatcher.GetItemData(DispatcherItemTypes.Contact, contactId, "@@ActiveAgent") as String;
            m_Dispatcher.SetItemData(DispatcherItemTypes.Contact, contactId, "@@ActiveAgent", activeAgent);

            if (oldActiveAgent != null && !oldActiveAgent.Equals(activeAgent))
            {
                IHttpSession session;
                AgentStateMachine agentWithOldActiveContact;
                IdentifyGenericEvent(oldActiveAgent, out session, out agentWithOldActiveContact);

                if (session != null && agentWithOldActiveContact != null)
                {
                    ContactInfo ci = agentWithOldActiveContact.Contacts.Find(contactId);
                    if (ci != null)
                    {
                        if (agentWithOldActiveContact.ActiveContactId == ci.Id && ci.ConferenceMembers.Contains(oldActiveAgent) == false)
                        {
                            EnableAction(session, CommandCodes.SetQualification, false);
                        }
                    }
                }
            }
        }
    }
}
