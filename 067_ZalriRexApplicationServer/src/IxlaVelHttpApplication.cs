/*
 * Serves a supervision feed over HTTP as comma-separated text, built per session as a delta
 * against what that session received last time. Dispatcher events and admin queue events fill one
 * shared cache of raw value arrays, and removals are queued into every open session. Each request
 * walks that cache and checks access per item. It maps each key to a category and model type,
 * converts the raw values through column descriptors built by reflection from an XML config file,
 * and writes only the columns that changed. Load stores the definition and reads the config, and
 * Start connects the dispatcher and admin module that requests rely on.
 */
using ZalriRex.ApplicationServer.Configuration;
using ZalriRex.Dispatcher;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Belnolia.Api.Supervision.Models;
using Microsoft.JScript;
using System.IO;
using Newtonsoft.Json;
using System.Dynamic;
using System.Xml;
using ZalriRex.Admin;
using ZalriRex;
using System.Reflection;

namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// One instance serves every client. The cache of supervision items is shared by all sessions,
    /// while each session keeps its own copy of the raw values and model objects it was last sent,
    /// so different clients get different deltas from the same data.
    /// </summary>
    public class IxlaVelHttpApplication : BaseApplication
    {
        /// <summary>
        /// Marker written into the first slot of a row whose item was removed. PrepareOutput
        /// compares each row's first slot against it and then prints only the quoted id for that
        /// row, without any column values.
        /// </summary>
        private static string m_DeletionIdentifier = "{B4B99CF9-1520-4D11-B509-0C1C115AFC93}";

        /// <summary>
        /// Column descriptors per category, built from the XML config by SettingsChangedHelper.
        /// Their order sets the output column order and the size of each row array. They are
        /// static, so every instance shares them, and a reload replaces each array as a whole.
        /// </summary>
        private static FieldHelper[] m_Agents = null;
        private static FieldHelper[] m_Queues = null;
        private static FieldHelper[] m_Inbounds = null;
        private static FieldHelper[] m_Outbounds = null;
        private static FieldHelper[] m_Campaigns = null;
        private static FieldHelper[] m_Teams = null;

        /// <summary>
        /// Column positions whose cells hold ';'-separated team, queue or user ids, which Filter
        /// trims to what the session may see. A value of -1 means the config has no such column;
        /// element indexes start at 0, so -1 never matches a real column.
        /// </summary>
        private static int m_IndexToCheckForTeamsInUsers = -1;
        private static int m_IndexToCheckForTeamsInQueues = -1;
        private static int m_IndexToCheckForQueuesInTeams = -1;
        private static int m_IndexToCheckForUsersInTeams = -1;

        /// <summary>
        /// Open sessions keyed by session id. They are kept so DispatcherSupItem_Removed can push
        /// removed keys into the RemovedSupervisionItems bag of each one.
        /// </summary>
        private ConcurrentDictionary<string, IHttpSession> m_Sessions = new ConcurrentDictionary<string, IHttpSession>();
        /// <summary>
        /// Latest raw values per item, keyed as source id plus ';' plus data key. Dispatcher events
        /// and admin queue events write here, and every request reads from here.
        /// </summary>
        private ConcurrentDictionary<string, IxlaVelItem> m_SupervisionItems = new ConcurrentDictionary<string, IxlaVelItem>();
        private ConcurrentDictionary<string, List<string>> m_SupervisionItemIndex = new ConcurrentDictionary<string, List<string>>();

        /// <summary>
        /// Dispatcher client created in Start. Its data, removal and trigger events feed the
        /// supervision cache.
        /// </summary>
        private DispatcherClient m_Dispatcher;
        /// <summary>
        /// Settings file name taken from the application definition in Load. It only appears in the
        /// start log line.
        /// </summary>
        private string m_SettingsFile;
        /// <summary>
        /// Default config path. It is used again whenever the settings give a null or empty
        /// ConfigFile.
        /// </summary>
        private string m_ConfigFile = "IxlaVel.config";
        /// <summary>
        /// Kept from Load so Start can subscribe to its settings events when it is a BaseSettings.
        /// </summary>
        private IApplicationDefinition m_AppDefinition;
        private HttpDomainSettings m_DomainSettings;
        /// <summary>
        /// Admin module taken from the domain. It supplies agents, queues, teams, activities and
        /// campaigns for the list actions, for access checks and for the synthetic queue items.
        /// </summary>
        private AdminAccess m_AdminAccess;

        /// <summary>
        /// Separators for the query string. Pairs are split on '&amp;', then each pair only at its
        /// first '=', so a value may itself contain '='.
        /// </summary>
        private static char[] QuerySeparator = new char[] { '&' };
        private static char[] ValueSeparator = new char[] { '=' };

        /// <summary>
        /// Only keeps the HTTP domain settings. The dispatcher and the admin module are fetched
        /// later, in Start.
        /// </summary>
        public IxlaVelHttpApplication(IDomain domain, HttpDomainSettings domainSettings) : base()
        {
            m_DomainSettings = domainSettings;
        }

        /// <summary>
        /// Runs only after the base load succeeds. It then stores the definition and settings file
        /// name and reads the column config at once, so descriptors exist before Start. On a failed
        /// base load nothing is stored and false is returned.
        /// </summary>
        public override bool Load(string appID, ZalriRex.ApplicationServer.IApplicationDefinition appDefinition)
        {
            var loaded = base.Load(appID, appDefinition);

            if (loaded)
            {
                m_AppDefinition = appDefinition;
                m_SettingsFile = appDefinition.Settings["settingsFile"];

                // Goes through SettingsChanged, so the same code decides the config file name here
                // and on every later settings event.
                SettingsChanged((BaseSettings)(object)appDefinition);
            }

            return loaded;
        }

        /// <summary>
        /// Starts the base application first, then connects to the dispatcher and the admin module.
        /// Each missing dependency is logged and makes Start return false even though the base
        /// start succeeded, and none of the later event hookups are made. On success it loads
        /// existing items and queues before listening for changes.
        /// </summary>
        public override bool Start()
        {
            var started = base.Start();

            if (started)
            {
                // Subscribes to monitor and supervision item types with all event kinds. The data
                // mode is passed through as given.
                m_Dispatcher = new DispatcherClient(Domain["Dispatcher"] as IDispatcher,
                            DispatcherItemTypes.Monitor | DispatcherItemTypes.SupervisionItem,
                            DispatcherEventTypes.All,
                            DispatcherDataModes.Start);

                m_AdminAccess = Domain["AdminAccess"] as AdminAccess;

                if (m_Dispatcher.Dispatcher == null)
                {
                    Monitoring.Log(string.Format("Could not start IxlaVel application because there is no available dispatcher"), "IxlaVel");

                    return false;
                }

                if (m_AdminAccess == null)
                {
                    Monitoring.Log(string.Format("Could not start IxlaVel application because there is no available admin access module"), "IxlaVel");

                    return false;
                }

                if (m_Dispatcher == null)
                {
                    Monitoring.Log(string.Format("Could not start sample controller addon because there is no available dispatcher"), "IxlaVel");

                    return false;
                }

                Monitoring.Log(string.Format("Starting...({0})", m_SettingsFile), "IxlaVel");

                // Registers this application's monitor item with the dispatcher under a fixed id.
                m_Dispatcher.AddItem(DispatcherItemTypes.Monitor, "033746BA3B754C63ABDF4E872BAED03C");

                // Only settings objects of BaseSettings type raise these events. Add, change and
                // remove all route to SettingsChanged, which reloads the whole config each time,
                // and it is also called once here directly.
                if (m_AppDefinition is BaseSettings)
                {
                    var settings = m_AppDefinition as BaseSettings;

                    settings.SettingsAdded += SettingsChanged;
                    settings.SettingsChanged += SettingsChanged;
                    settings.SettingsRemoved += SettingsChanged;

                    SettingsChanged(settings);
                }

                // Subscribing and replaying run under the same lock that DispatcherSupItem_Changed
                // takes. A change event raised meanwhile on another thread waits until the replay
                // below has finished. The replay's own calls re-enter the lock on the same thread,
                // which a C# lock allows.
                lock (this)
                {
                    m_Dispatcher.DataChanged += DispatcherSupItem_Changed;
                    m_Dispatcher.ItemRemoved += DispatcherSupItem_Removed;
                    m_Dispatcher.ItemTriggered += Dispatcher_Triggered;

                    // Replays every existing supervision item through the change handler, one call
                    // per data key. The cache then starts complete instead of waiting for the next
                    // update of each item.
                    var itemList = m_Dispatcher.ListItems(DispatcherItemTypes.SupervisionItem);
                    foreach (var item in itemList)
                    {
                        var itemContent = m_Dispatcher.ListItemData(item.ItemType, item.ItemId);
                        foreach (var content in itemContent)
                            DispatcherSupItem_Changed(item.ItemType, item.ItemId, content.Key, content.Value);
                    }
                }

                // Seeds one @@Admin item per queue before the admin events are hooked. Inactive
                // queues are skipped inside the handler.
                foreach (var queue in m_AdminAccess.Queues)
                {
                    AdminAccess_QueueAddedEvent(queue);
                }

                m_AdminAccess.QueueAddedEvent += AdminAccess_QueueAddedEvent;
                m_AdminAccess.QueueUpdatedEvent += AdminAccess_QueueUpdatedEvent;
                m_AdminAccess.AgentUpdatedEvent += AdminAccess_AgentUpdatedEvent;
            }

            return started;
        }

        /// <summary>
        /// Only a change from active to inactive matters here. All sections of Agent_&lt;id&gt; are
        /// removed through the dispatcher removal path, so every open session gets the agent queued
        /// as deleted. Reactivating an agent adds nothing in this handler.
        /// </summary>
        private void AdminAccess_AgentUpdatedEvent(ZalriRex.Admin.Agent oldValue, ZalriRex.Admin.Agent newValue)
        {

            if (oldValue.Active && !newValue.Active)
            {
                //remove agent if inactive
                DispatcherSupItem_Removed(DispatcherItemTypes.SupervisionItem, "Agent_" + newValue.Id);
            }
        }

        private void AdminAccess_QueueUpdatedEvent(ZalriRex.Admin.Queue oldValue, ZalriRex.Admin.Queue newValue)
        {
            AdminAccess_QueueAddedEvent(newValue);
        }

        private void AdminAccess_QueueAddedEvent(ZalriRex.Admin.Queue added)
        {
            if (added.State > ObjectState.Inactive)
            {
                // Example: queue 42 gives source id Queue_42 and cache key Queue_42;@@Admin. These
                // two strings are the index and cache keys used below.
                var strId = "Queue_" + added.Id;
                var strKey = strId + ";@@Admin";
                var itemObj = default(IxlaVelItem);
                var strTeams = new List<string>();

                // Example: teams 3 and 5 each have active cross points to queue 42, and team 3 has
                // two of them. The Contains check keeps one entry per team, so the teams value is
                // 3;5.
                foreach (var team in m_AdminAccess.Teams)
                {
                    if (team.State > ObjectState.Inactive)
                    {
                        foreach (var cp in team.CrossPoints)
                        {

                            if (cp.State > ObjectState.Inactive && cp.QueueId == added.Id && !strTeams.Contains(team.Id))
                            {
                                strTeams.Add(team.Id);
                            }
                        }
                    }
                }

                // An existing item is updated in place. Otherwise the key is first added to the
                // source index and then the item is created, in the same order as
                // DispatcherSupItem_Changed, so a later removal by source id finds it.
                if (m_SupervisionItems.TryGetValue(strKey, out itemObj))
                    itemObj.Update(new string[] { added.ShortCode, string.Join(";", strTeams) });
                else
                {
                    m_SupervisionItemIndex.AddOrUpdate(strId,
                        key => new List<string>() { strKey },
                        (key, value) =>
                        {
                            if (!value.Contains(strKey))
                                value.Add(strKey);

                            return value;
                        });

                    m_SupervisionItems.AddOrUpdate(strKey,
                        key => new IxlaVelItem(new string[] { added.ShortCode, string.Join(";", strTeams) }),
                        (key, value) => value.Update(new string[] { added.ShortCode, string.Join(";", strTeams) }));
                }
            }
        }

        /// <summary>
        /// Trigger events are subscribed but produce no data and no output.
        /// </summary>
        private void Dispatcher_Triggered(DispatcherItemTypes sourceItem, string sourceId, string triggerId, object parameters)
        {
        }

        /// <summary>
        /// Drops every key recorded for the source id. Each key actually removed from the cache is
        /// then queued into every open session's RemovedSupervisionItems bag, so the next request
        /// of each session emits a deletion row. Other item types and source ids that were never
        /// indexed are ignored.
        /// </summary>
        private void DispatcherSupItem_Removed(DispatcherItemTypes sourceItem, string sourceId)
        {
            if (sourceItem == DispatcherItemTypes.SupervisionItem)
            {
                var value = default(List<string>);

                if (m_SupervisionItemIndex.TryRemove(sourceId, out value))
                {
                    foreach (var v in value)
                    {
                        var supportItem = default(IxlaVelItem);

                        if (m_SupervisionItems.TryRemove(v, out supportItem))
                        {
                            foreach (var keyValuePair in m_Sessions)
                            {
                                // The bag is created on first use. A ConcurrentBag lets a request
                                // thread drain it while this handler adds to it from a dispatcher
                                // thread.
                                if (!keyValuePair.Value.ContainsKey("RemovedSupervisionItems"))
                                {
                                    keyValuePair.Value["RemovedSupervisionItems"] = new ConcurrentBag<string>();
                                }

                                (keyValuePair.Value["RemovedSupervisionItems"] as ConcurrentBag<string>).Add(v);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stores one data key of a supervision item. The value is kept as a string array, or as
        /// null when the payload is some other type. Items whose id starts with SupervisionConfig_
        /// never enter the cache.
        /// </summary>
        private void DispatcherSupItem_Changed(DispatcherItemTypes sourceItem, string sourceId, string dataKey, object dataValue)
        {
            if (sourceItem == DispatcherItemTypes.SupervisionItem)
            {
                //FILTER HERE
                if (sourceId.StartsWith("SupervisionConfig_"))
                {
                    return;
                }

                // Example: source Agent_7 with data key @@RealTime gives key Agent_7;@@RealTime.
                // IdentifySupItem later splits on ';' to get both parts back.
                var strKey = sourceId + ";" + dataKey;
                var itemObj = default(IxlaVelItem);

                // Serializes updates with each other and with the initial replay in Start.
                lock (this)
                {
                    if (m_SupervisionItems.TryGetValue(strKey, out itemObj))
                        itemObj.Update(dataValue as string[]);
                    else
                    {
                        // New keys are first recorded under their source id so
                        // DispatcherSupItem_Removed can find every section of the source later.
                        // The Contains check keeps the list free of repeats.
                        m_SupervisionItemIndex.AddOrUpdate(sourceId,
                            key => new List<string>() { strKey },
                            (key, value) =>
                            {
                                if (!value.Contains(strKey))
                                    value.Add(strKey);

                                return value;
                            });

                        // AddOrUpdate covers a key that appeared after the TryGetValue above. In
                        // that case the existing item is updated instead of being replaced.
                        m_SupervisionItems.AddOrUpdate(strKey,
                            key => new IxlaVelItem(dataValue as string[]),
                            (key, value) => value.Update(dataValue as string[]));
                    }
                }
            }
        }

        /// <summary>
        /// Reacts only to HTTP application settings; any other settings object is ignored. It takes
        /// ConfigFile, falls back to IxlaVel.config when that is null or empty, and reloads the
        /// descriptors.
        /// </summary>
        private void SettingsChanged(BaseSettings settings)
        {
            if (settings is HttpApplicationSettings)
            {
                var appSettings = (HttpApplicationSettings)settings;
                var file = appSettings.Settings["ConfigFile"];

                m_ConfigFile = file;

                if (string.IsNullOrEmpty(m_ConfigFile))
                {
                    m_ConfigFile = "IxlaVel.config";
                }

                LoadConfigFile();
            }
        }

        /// <summary>
        /// Reads the XML config, rebuilds all six descriptor arrays, and then finds the teams,
        /// queues and users columns by their output name. Any failure is logged. If the document
        /// itself cannot be loaded, the previous descriptors and indices stay in place, because
        /// they are only assigned after a successful load.
        /// </summary>
        private void LoadConfigFile()
        {
            try
            {
                var doc = new XmlDocument();

                doc.Load(m_ConfigFile);

                m_Agents = SettingsChangedHelper(doc, "Agent");
                m_Queues = SettingsChangedHelper(doc, "Queue");
                m_Inbounds = SettingsChangedHelper(doc, "Inbound");
                m_Outbounds = SettingsChangedHelper(doc, "Outbound");
                m_Campaigns = SettingsChangedHelper(doc, "Campaign");
                m_Teams = SettingsChangedHelper(doc, "Team");

                // Matches on the column's Path, which is its destination name when one was given,
                // so the config must name the column exactly teams. Only the first match counts
                // because of the break.
                for (var i = 0; i < m_Agents.Length; i++)
                {
                    if (m_Agents[i].Path.Equals("teams"))
                    {
                        m_IndexToCheckForTeamsInUsers = i;
                        break;
                    }

                }

                for (var i = 0; i < m_Queues.Length; i++)
                {
                    if (m_Queues[i].Path.Equals("teams"))
                    {
                        m_IndexToCheckForTeamsInQueues = i;
                        break;
                    }

                }

                // Team rows can carry both a queues column and a users column. Unlike the two
                // loops above there is no break, so a later column with the same name wins.
                for (var i = 0; i < m_Teams.Length; i++)
                {
                    if (m_Teams[i].Path.Equals("queues"))
                    {
                        m_IndexToCheckForQueuesInTeams = i;
                    }
                    else if (m_Teams[i].Path.Equals("users"))
                    {
                        m_IndexToCheckForUsersInTeams = i;
                    }

                }
            }
            catch (Exception ex)
            {
                Monitoring.Log(ex.ToString(), "IxlaVel");
            }
        }

        /// <summary>
        /// Turns the &lt;category&gt;Source and &lt;category&gt;Destination entries of
        /// /settings/add into column descriptors, one per comma-separated source entry. An entry is
        /// Admin.Type.Property for a type in ZalriRex.ApplicationServer, Type.Property for a type
        /// in the ApiModel assembly, or Type.Sum(a;-b;+c) for a computed column. A property only
        /// becomes a column if it carries a DataMember attribute, whose Order is handed to the
        /// descriptor.
        /// </summary>
        private FieldHelper[] SettingsChangedHelper(XmlDocument settingsFile, string category)
        {
            var helper = new FieldHelper[0];

            try
            {
                // Both keys must exist. If either node is missing, reading Value throws, the catch
                // below swallows it, and the category gets an empty array, so PrepareOutput writes
                // nothing for it.
                var strFromJSON = settingsFile.SelectSingleNode("/settings/add[@key='" + category + "Source']/@value").Value;
                var strToJSON = settingsFile.SelectSingleNode("/settings/add[@key='" + category + "Destination']/@value").Value;

                if (!string.IsNullOrEmpty(strFromJSON))
                {
                    // Destination names line up with source entries by position. Where the
                    // destination list is shorter, the source entry itself becomes the name.
                    // Example: source Agent.Id,AgentRealTime.StatusIndex with destination id gives
                    // columns id and AgentRealTime.StatusIndex.
                    var from = strFromJSON.Split(',');
                    var to = new string[0];
                    if (strToJSON != null)
                        to = strToJSON.Split(',');

                    helper = new FieldHelper[from.Length];
                    for (var i = 0; i < from.Length; i++)
                    {
                        var fromParts = from[i].Split(new string[] { "." }, StringSplitOptions.None);

                        if (fromParts[0] == "Admin")
                        {
                            // Type.GetType with a name that has no assembly part only searches the
                            // calling assembly and the core library. Admin types are therefore
                            // found only among those.
                            var fromType = Type.GetType("ZalriRex.ApplicationServer." + fromParts[1]);

                            if (fromType != null)
                            {

                                var propertyInfo = default(PropertyInfo);

                                // GetProperty throws when the name is ambiguous. That case is
                                // treated like a missing property and logged below.
                                try
                                {
                                    propertyInfo = fromType.GetProperty(fromParts[2]);
                                }
                                catch
                                {

                                }

                                if (propertyInfo != null)
                                {
                                    var dataMember = Attribute.GetCustomAttribute(propertyInfo, typeof(System.Runtime.Serialization.DataMemberAttribute)) as System.Runtime.Serialization.DataMemberAttribute;
                                    var h = Attribute.GetCustomAttribute(propertyInfo, typeof(ConversionHelperAttribute)) as ConversionHelperAttribute;

                                    // A property without a DataMember attribute leaves its slot
                                    // null in the array, and nothing is logged for it.
                                    if (dataMember != null)
                                        helper[i] = new FieldHelper((i < to.Length) ? to[i] : from[i], fromType, dataMember.Order, propertyInfo, h);
                                }
                                else
                                {
                                    Monitoring.Log(string.Format("Could not find property {0} on Admin type {1}", fromParts[2], fromParts[1]), "IxlaVel");
                                }
                            }
                            else
                            {
                                Monitoring.Log(string.Format("{0} could not be interpreted as a type", fromParts[1]), "IxlaVel");
                            }
                        }
                        else
                        {
                            // Model types are looked up by namespace-qualified name in the
                            // ApiModel assembly.
                            var fromType = Type.GetType("Belnolia.Api.Supervision.Models." + fromParts[0] + ", ApiModel");

                            if (fromType != null)
                            {
                                var propertyInfo = default(PropertyInfo);

                                if (fromParts[1].StartsWith("Sum(") && fromParts[1].EndsWith(")"))
                                {
                                    // Strips Sum( and the closing parenthesis, then splits the
                                    // rest on ';'. Example: Sum(A;-B;+C) yields A as added, B as
                                    // subtracted and C as added. A leading '+' is optional.
                                    var sum = fromParts[1].Substring("Sum(".Length, fromParts[1].Length - "Sum(".Length - ")".Length).Split(new char[] { ';' });
                                    var fields = new FieldHelper[sum.Length];

                                    for (var j = 0; j < sum.Length; j++)
                                    {
                                        var field = sum[j];
                                        var actualField = default(string);
                                        var positiveField = true;

                                        if (field.StartsWith("-"))
                                        {
                                            positiveField = false;
                                            actualField = field.Substring(1);
                                        }
                                        else if (field.StartsWith("+"))
                                        {
                                            actualField = field.Substring(1);
                                        }
                                        else
                                        {
                                            actualField = field;
                                        }

                                        try
                                        {
                                            propertyInfo = fromType.GetProperty(actualField);
                                        }
                                        catch
                                        {

                                        }

                                        if (propertyInfo != null)
                                        {
                                            var dataMember = Attribute.GetCustomAttribute(propertyInfo, typeof(System.Runtime.Serialization.DataMemberAttribute)) as System.Runtime.Serialization.DataMemberAttribute;
                                            var h = Attribute.GetCustomAttribute(propertyInfo, typeof(ConversionHelperAttribute)) as ConversionHelperAttribute;

                                            if (dataMember != null)
                                                fields[j] = new FieldHelper((i < to.Length) ? to[i] : from[i], fromType, dataMember.Order, propertyInfo, h, positiveField);
                                        }
                                        else
                                        {
                                            Monitoring.Log(string.Format("Could not find property {0} on type {1}", fromParts[1], fromParts[0]), "IxlaVel");
                                        }
                                    }

                                    // The compute delegate adds or subtracts each sub-value
                                    // according to its sign, and any slot that is not an int
                                    // counts as 0. Example: Sum(A;-B;C) with values 10, 3 and 4
                                    // gives 10 - 3 + 4 = 11.
                                    helper[i] = new FieldHelper((i < to.Length) ? to[i] : from[i], fromType, fields, new ComputeDelegate((FieldHelper[] f, object[] v) =>
                                    {
                                        var total = 0;

                                        for (var j = 0; j < f.Length; j++)
                                        {
                                            if (f[j].IsPositive)
                                            {
                                                total += (v[j] as int?) ?? 0;
                                            }
                                            else
                                            {
                                                total -= (v[j] as int?) ?? 0;
                                            }
                                        }

                                        return total;
                                    }));
                                }
                                else
                                {
                                    try
                                    {
                                        propertyInfo = fromType.GetProperty(fromParts[1]);
                                    }
                                    catch
                                    {

                                    }

                                    if (propertyInfo != null)
                                    {
                                        var dataMember = Attribute.GetCustomAttribute(propertyInfo, typeof(System.Runtime.Serialization.DataMemberAttribute)) as System.Runtime.Serialization.DataMemberAttribute;
                                        var h = Attribute.GetCustomAttribute(propertyInfo, typeof(ConversionHelperAttribute)) as ConversionHelperAttribute;

                                        if (dataMember != null)
                                            helper[i] = new FieldHelper((i < to.Length) ? to[i] : from[i], fromType, dataMember.Order, propertyInfo, h);
                                    }
                                    else
                                    {
                                        Monitoring.Log(string.Format("Could not find property {0} on type {1}", fromParts[1], fromParts[0]), "IxlaVel");
                                    }
                                }

                            }
                            else
                            {
                                Monitoring.Log(string.Format("{0} could not be interpreted as a type", fromParts[0]), "IxlaVel");
                            }
                        }
                    }

                    // Returned when the source list was non-empty and nothing threw. Entries that
                    // could not be resolved remain null slots.
                    return helper;
                }
            }
            catch
            {
            }

            // Used when the source value is empty and after any exception above. In the exception
            // case, descriptors already built for this category are discarded.
            return new FieldHelper[0];
        }

        /// <summary>
        /// Defers entirely to the base class.
        /// </summary>
        public override bool Unload()
        {
            var unloaded = base.Unload();

            return unloaded;
        }

        /// <summary>
        /// Handles one poll. On a session's first request it registers the session. It then either
        /// answers a query action and returns, or builds the feed. With mode=init every column of
        /// every visible item is sent; otherwise only the columns that changed since this session's
        /// previous request are sent.
        /// </summary>
        public override void ProcessRequest(IHttpRequest request)
        {
            // The flag limits the default agent id, the m_Sessions entry and the SessionClosed
            // hook to one time per session. Without it, each request would add another close
            // handler.
            if (!request.Session.ContainsKey("__sessionClosedHooked"))
            {

                // Starting agent id until a userid parameter replaces it. SupCheckFilter receives
                // the whole session on every access check below.
                request.Session["AgentID"] = "defaultagent++++++++++++++++++++";
                m_Sessions.TryAdd(request.SessionID, request.Session);
                request.Session.SessionClosed += OnSessionClosed;
                request.Session["__sessionClosedHooked"] = true;
            }

            try
            {
                // The RFC 1123 date goes into both the date and expires headers. Together with
                // no-cache, this marks the response as already expired.
                var date = DateTime.Now.ToString("r");

                request.Response.Headers.Add("date", date);
                request.Response.Headers.Add("cache-control", "no-cache");
                request.Response.Headers.Add("expires", date);

                var bIsInit = false;
                var bHeaders = true;
                var filter = IxlaVelSimpleCategory.None;

                if (request.Url.Query.Length > 0)
                {
                    // Keys are lowercased and values are kept exactly as sent, with no URL
                    // decoding. A later duplicate key overwrites an earlier one, and a key without
                    // '=' maps to null. Example: ?Filter=queue&mode=init&x gives filter=queue,
                    // mode=init and x=null.
                    var parameters = request.Url.Query.Substring(1).Split(QuerySeparator, StringSplitOptions.RemoveEmptyEntries);
                    var queryCollection = new SortedDictionary<string, string>();

                    foreach (var q in parameters)
                    {
                        var qa = q.Split(ValueSeparator, 2);

                        if (qa.Length > 1)
                        {
                            queryCollection[qa[0].ToLowerInvariant()] = qa[1];
                        }
                        else
                        {
                            queryCollection[qa[0].ToLowerInvariant()] = null;
                        }
                    }

                    // A userid that differs from the session's current agent id replaces it and
                    // removes any AllowedViews entry stored in the session. Sending the same id
                    // again leaves AllowedViews in place.
                    if (queryCollection.ContainsKey("userid") && !string.Equals(request.Session["AgentID"] as string, queryCollection["userid"], StringComparison.InvariantCulture))
                    {
                        //change agent id:
                        request.Session["AgentID"] = queryCollection["userid"];
                        //wipe session's allowedviews
                        if (request.Session.ContainsKey("AllowedViews"))
                            request.Session.Remove("AllowedViews");

                    }

                    // Every action answers and returns before any feed is built. Reload rereads
                    // the config for all sessions, because the descriptors are static.
                    if (queryCollection.ContainsKey("action") && queryCollection["action"] == "reload")
                    {
                        LoadConfigFile();

                        request.Response.SendText(string.Format("'{0}' file reloaded.", m_ConfigFile));

                        return;
                    }
                    else if (queryCollection.ContainsKey("action") && queryCollection["action"] == "getSessionId")
                    {
                        // Returns the response's session id as plain text.
                        request.Response.SendText(request.Response.SessionID, ".txt");

                        return;
                    }
                    else if (queryCollection.ContainsKey("action") && (queryCollection["action"] == "getAgentList" || queryCollection["action"] == "getUserList"))
                    {
                        // List actions return JSON arrays of objects with id, entryId and
                        // description, limited to entries the session may see. Agents come from
                        // ActiveAgents, while the other lists keep only objects whose state is
                        // above Inactive. getAgentList and getUserList give the same answer.
                        var sSQjson = JsonConvert.SerializeObject((m_AdminAccess.ActiveAgents.Where<ZalriRex.Admin.Agent>(a => SupCheckFilter.IsAllowed(m_AdminAccess, request.Session, ("AGENT_" + a.Id)))).Select(a => new ListEntry() { id = a.Id, entryId = a.Account, description = string.Format("{0} {1}", a.FirstName, a.LastName) }));
                        request.Response.SendText(sSQjson, ".txt");

                        return;
                    }
                    else if (queryCollection.ContainsKey("action") && (queryCollection["action"] == "getQueueList"))
                    {
                        var sSQjson = JsonConvert.SerializeObject(m_AdminAccess.Queues.Where<ZalriRex.Admin.Queue>(q => q.State > ObjectState.Inactive && SupCheckFilter.IsAllowed(m_AdminAccess, request.Session, ("QUEUE_" + q.Id))).Select(q => new ListEntry() { id = q.Id, entryId = q.ShortCode, description = q.Description }));
                        request.Response.SendText(sSQjson, ".txt");

                        return;
                    }
                    else if (queryCollection.ContainsKey("action") && (queryCollection["action"] == "getInboundList"))
                    {
                        var sSQjson = JsonConvert.SerializeObject(m_AdminAccess.InboundActivities.Where<InboundActivity>(ia => ia.State > ObjectState.Inactive && SupCheckFilter.IsAllowed(m_AdminAccess, request.Session, ("INBOUND_" + ia.Id))).Select(ia => new ListEntry() { id = ia.Id, entryId = ia.Description, description = ia.Description }));
                        request.Response.SendText(sSQjson, ".txt");

                        return;
                    }
                    else if (queryCollection.ContainsKey("action") && (queryCollection["action"] == "getOutboundList"))
                    {
                        var sSQjson = JsonConvert.SerializeObject(m_AdminAccess.OutboundActivities.Where<OutboundActivity>(oa => oa.State > ObjectState.Inactive && SupCheckFilter.IsAllowed(m_AdminAccess, request.Session, ("OUTBOUND_" + oa.Id))).Select(oa => new ListEntry() { id = oa.Id, entryId = oa.Description, description = oa.Description }));

                        request.Response.SendText(sSQjson, ".txt");

                        return;
                    }
                    else if (queryCollection.ContainsKey("action") && (queryCollection["action"] == "getCampaignList"))
                    {
                        var sSQjson = JsonConvert.SerializeObject(m_AdminAccess.Campaigns.Where<ZalriRex.Admin.Campaign>(c => c.State > ObjectState.Inactive && SupCheckFilter.IsAllowed(m_AdminAccess, request.Session, ("CAMPAIGN_" + c.Id))).Select(c => new ListEntry() { id = c.Id, entryId = c.Description, description = c.Description }));
                        request.Response.SendText(sSQjson, ".txt");

                        return;
                    }
                    else if (queryCollection.ContainsKey("action") && (queryCollection["action"] == "getTeamList"))
                    {
                        var sSQjson = JsonConvert.SerializeObject(m_AdminAccess.Teams.Where<ZalriRex.Admin.Team>(t => t.State > ObjectState.Inactive && SupCheckFilter.IsAllowed(m_AdminAccess, request.Session, ("TEAM_" + t.Id))).Select(t => new ListEntry() { id = t.Id, entryId = t.Description, description = t.Description }));
                        request.Response.SendText(sSQjson, ".txt");

                        return;
                    }
                    else if (queryCollection.ContainsKey("action") && (queryCollection["action"] == "getMediaTypeEnum"))
                    {
                        // Enum actions return uppercase names as JSON. MediaType values go through
                        // Distinct, so enum names that share a value appear once, and each value
                        // is named through EnumText.
                        var sSQjson = JsonConvert.SerializeObject(Enum.GetValues(typeof(MediaType)).Cast<MediaType>().Distinct().Select(t => EnumText.Of(t).ToUpper()));
                        request.Response.SendText(sSQjson, ".txt");

                        return;
                    }
                    else if (queryCollection.ContainsKey("action") && (queryCollection["action"] == "getDialingModeEnum"))
                    {
                        // NONE is placed ahead of the DialingMode names before everything is
                        // uppercased.
                        var sSQjson = JsonConvert.SerializeObject((new string[] { "NONE" }.Union(Enum.GetNames(typeof(Belnolia.Api.Supervision.Models.DialingMode)))).Select(t => t.ToUpper()));
                        request.Response.SendText(sSQjson, ".txt");

                        return;
                    }
                    else if (queryCollection.ContainsKey("action") && (queryCollection["action"] == "getDialRemarkEnum"))
                    {
                        var sSQjson = JsonConvert.SerializeObject(Enum.GetNames(typeof(DialRemark)).Select(t => t.ToUpper()));
                        request.Response.SendText(sSQjson, ".txt");

                        return;
                    }
                    else if (queryCollection.ContainsKey("action") && (queryCollection["action"] == "getUserStateEnum"))
                    {
                        // Names are compared before uppercasing, so the four excluded states are
                        // matched by their exact enum spelling.
                        var sSQjson = JsonConvert.SerializeObject(Enum.GetNames(typeof(Belnolia.Api.Supervision.Models.AgentState)).Where(
                            t => t != Belnolia.Api.Supervision.Models.AgentState.NotLogged.ToString()
                            && t != Belnolia.Api.Supervision.Models.AgentState.NotReady.ToString()
                            && t != Belnolia.Api.Supervision.Models.AgentState.WrapUp.ToString()
                            && t != Belnolia.Api.Supervision.Models.AgentState.Limbo.ToString()).Select(t => t.ToUpper()));
                        request.Response.SendText(sSQjson, ".txt");
                        return;
                    }

                    // Only the exact value false turns off the header lines; any other value keeps
                    // them.
                    if (queryCollection.ContainsKey("headers") && queryCollection["headers"] == "false")
                        bHeaders = false;

                    // Unknown filter values leave the filter at None, which outputs every
                    // category. The values agent and user select the same filter.
                    if (queryCollection.ContainsKey("filter"))
                    {
                        if (queryCollection["filter"] == "agent" || queryCollection["filter"] == "user")
                        {
                            filter = IxlaVelSimpleCategory.Agent;
                        }
                        else if (queryCollection["filter"] == "inbound")
                        {
                            filter = IxlaVelSimpleCategory.Inbound;
                        }
                        else if (queryCollection["filter"] == "outbound")
                        {
                            filter = IxlaVelSimpleCategory.Outbound;
                        }
                        else if (queryCollection["filter"] == "queue")
                        {
                            filter = IxlaVelSimpleCategory.Queue;
                        }
                        else if (queryCollection["filter"] == "campaign")
                        {
                            filter = IxlaVelSimpleCategory.Campaign;
                        }
                        else if (queryCollection["filter"] == "team")
                        {
                            filter = IxlaVelSimpleCategory.Team;
                        }
                    }

                    // Sets forceUpdate for every conversion below, so all columns are written
                    // rather than only changes.
                    if (queryCollection.ContainsKey("mode") && queryCollection["mode"] == "init")
                    {
                        bIsInit = true;
                    }
                }

                var builder = new StringBuilder();

                try
                {
                    // One row dictionary per category, keyed by the bare id, for example 7 for
                    // Agent_7. Every section of that id writes into the same row array at its own
                    // column positions. The array built below follows the index order
                    // IdentifySupItem expects: agents 0, queues 1, inbounds 2, outbounds 3,
                    // campaigns 4, teams 5.
                    var agents = new Dictionary<string, string[]>();
                    var queues = new Dictionary<string, string[]>();
                    var inbounds = new Dictionary<string, string[]>();
                    var outbounds = new Dictionary<string, string[]>();
                    var campaigns = new Dictionary<string, string[]>();
                    var teams = new Dictionary<string, string[]>();

                    // Enumerates the shared cache while dispatcher threads may be changing it. The
                    // TryGetValue below re-reads the current item and skips one that was removed
                    // in the meantime.
                    foreach (var kvp in m_SupervisionItems)
                    {
                        var supItem = default(IxlaVelItem);
                        // keyParts[0] is the source id, such as Queue_42, and keyParts[1] is the
                        // data key, such as @@Admin.
                        var keyParts = kvp.Key.Split(';'); //split key

                        // Access is checked before IdentifySupItem runs, so a hidden item never
                        // creates a row. IdentifySupItem then also applies the category filter.
                        if (m_SupervisionItems.TryGetValue(kvp.Key, out supItem)
                            && SupCheckFilter.IsAllowed(m_AdminAccess, request.Session, keyParts[0], keyParts[1])
                            && IdentifySupItem(kvp.Key, filter, out var extrId, out var extrTy, out var prev, out var supCat, out var supCol, out var fields, out var values, (new Dictionary<string, string[]>[] { agents, queues, inbounds, outbounds, campaigns, teams }), request.Session))
                        {
                            //get raw values
                            if (fields != null)
                            {
                                var currentSupItems = default(string[]);

                                // The session keeps, under the item's own key, the raw values it
                                // was last sent. PublishRawValues receives them together with the
                                // init flag, and a null result skips the item, leaving its row
                                // untouched.
                                if (request.Session.ContainsKey(kvp.Key))
                                {
                                    currentSupItems = request.Session[kvp.Key] as string[];
                                }

                                var values2 = supItem.PublishRawValues(bIsInit, currentSupItems);

                                if (values2 != null)
                                {
                                    // Stored before conversion, so the next request compares
                                    // against what this one sent.
                                    request.Session[kvp.Key] = values2;

                                    // Returns a new model object only when some column changed.
                                    // That object replaces or joins the session's per-category
                                    // collection and becomes the baseline for the next comparison;
                                    // an unchanged item keeps its older baseline.
                                    var tmp = ApplyChangesAndPrepareStorage(extrTy, values2, prev, bIsInit, fields, values);

                                    if (tmp != null)
                                    {
                                        if (prev != null)
                                        {
                                            supCol[extrId] = tmp;
                                        }
                                        else
                                        {
                                            supCol.Add(extrId, tmp);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Drains this session's queued removals. Each one that matches the current
                    // filter gets the deletion marker in its row's first slot, and the session
                    // forgets its raw values and model object. The others are put back, so a later
                    // request with a matching filter still reports them.
                    if (request.Session.ContainsKey("RemovedSupervisionItems"))
                    {
                        var retainItems = new List<string>();
                        var bag = request.Session["RemovedSupervisionItems"] as ConcurrentBag<string>;
                        var supItemKey = default(string);

                        while (bag.TryTake(out supItemKey))
                        {
                            if (IdentifySupItem(supItemKey, filter, out var extrId, out var extrTy, out var prev, out var supCat, out var supCol, out var fields, out var values, (new Dictionary<string, string[]>[] { agents, queues, inbounds, outbounds, campaigns, teams }), request.Session))
                            {
                                // The marker overwrites the first slot even if this request also
                                // filled the row from the cache, so the deletion takes precedence.
                                values[0] = m_DeletionIdentifier;
                                request.Session.Remove(supItemKey);
                                supCol.Remove(extrId);
                            }
                            //keep only entries that should be deleted eventually
                            else
                            {
                                retainItems.Add(supItemKey);
                            }
                        }

                        foreach (var item in retainItems)
                        {
                            bag.Add(item);
                        };
                    }

                    // Sections are written in a fixed order, each followed by a '-' line, and only
                    // when they match the filter. Agents and queues pass their teams column index
                    // for per-session trimming; teams pass their queues and users column indices.
                    if (filter == IxlaVelSimpleCategory.Agent || filter == IxlaVelSimpleCategory.None)
                    {
                        PrepareOutput(request.Session, bHeaders, builder, m_Agents, agents, m_IndexToCheckForTeamsInUsers, -1, -1);
                        builder.AppendLine("-");
                    }

                    if (filter == IxlaVelSimpleCategory.Queue || filter == IxlaVelSimpleCategory.None)
                    {
                        PrepareOutput(request.Session, bHeaders, builder, m_Queues, queues, m_IndexToCheckForTeamsInQueues, -1, -1);
                        builder.AppendLine("-");
                    }

                    if (filter == IxlaVelSimpleCategory.Inbound || filter == IxlaVelSimpleCategory.None)
                    {
                        PrepareOutput(request.Session, bHeaders, builder, m_Inbounds, inbounds);
                        builder.AppendLine("-");
                    }

                    if (filter == IxlaVelSimpleCategory.Outbound || filter == IxlaVelSimpleCategory.None)
                    {
                        PrepareOutput(request.Session, bHeaders, builder, m_Outbounds, outbounds);
                        builder.AppendLine("-");
                    }

                    if (filter == IxlaVelSimpleCategory.Campaign || filter == IxlaVelSimpleCategory.None)
                    {
                        PrepareOutput(request.Session, bHeaders, builder, m_Campaigns, campaigns);
                        builder.AppendLine("-");
                    }

                    if (filter == IxlaVelSimpleCategory.Team || filter == IxlaVelSimpleCategory.None)
                    {
                        PrepareOutput(request.Session, bHeaders, builder, m_Teams, teams, -1, m_IndexToCheckForQueuesInTeams, m_IndexToCheckForUsersInTeams);
                        builder.AppendLine("-");
                    }
                }
                catch (Exception ex)
                {
                    // A failure while building the feed is logged, and whatever was built so far
                    // is still sent below.
                    Monitoring.Log(ex.ToString(), "IxlaVel");
                }

                request.Response.SendText(builder.ToString(), ".txt");
            }
            catch (Exception ex)
            {
                // Any other failure, including one during action handling, sends the exception
                // text as the response.
                request.Response.SendText(ex.ToString());
            }
        }

        /// <summary>
        /// Removes the closed session so later removals are no longer queued into it.
        /// </summary>
        private void OnSessionClosed(IHttpSession session)
        {
            var tmp = default(IHttpSession);

            m_Sessions.TryRemove(session.SessionID, out tmp);
        }

        /// <summary>
        /// Writes one category: an optional header of quoted column names led by "id", then one
        /// line per row. A row marked as deleted prints only its quoted id. A row whose slots are
        /// all null, meaning nothing changed, is skipped; in other rows null slots join as empty
        /// fields. Example: with columns name and state and only state changed to READY, the line
        /// is "7",,"READY". A category without columns writes nothing here.
        /// </summary>
        private void PrepareOutput(IHttpSession session, bool includeHeaders, StringBuilder builder, FieldHelper[] fields, Dictionary<string, string[]> values)
        {
            if (fields.Length > 0)
            {
                if (includeHeaders)
                {
                    //id:
                    builder.AppendLine("\"id\"," + string.Join(",", fields.Select(a => EncapsulateInQuotes(a.Path))));
                }

                foreach (var value in values)
                {
                    if (value.Value[0] == m_DeletionIdentifier)
                    {
                        builder.AppendLine(EncapsulateInQuotes(value.Key));
                    }

                    else if (!value.Value.All(a => a == null))
                    {
                        builder.AppendLine(EncapsulateInQuotes(value.Key) + "," + string.Join(",", value.Value));
                    }
                }
            }
        }

        /// <summary>
        /// Same layout as the overload above, except that every slot passes through Filter along
        /// with its column position. Id lists in the given team, queue or user columns are cut down
        /// to what the session may see.
        /// </summary>
        private void PrepareOutput(IHttpSession session, bool includeHeaders, StringBuilder builder, FieldHelper[] fields, Dictionary<string, string[]> values, int indexToCheckForTeams, int indexToCheckForQueues, int indexToCheckForUsers)
        {
            if (fields.Length > 0)
            {
                if (includeHeaders)
                {
                    builder.AppendLine("\"id\"," + string.Join(",", fields.Select(a => EncapsulateInQuotes(a.Path))));
                }

                foreach (var value in values)
                {
                    if (value.Value[0] == m_DeletionIdentifier)
                    {
                        builder.AppendLine(EncapsulateInQuotes(value.Key));
                    }
                    else if (!value.Value.All(a => a == null))
                    {
                        builder.AppendLine(EncapsulateInQuotes(value.Key) + "," + string.Join(",", value.Value.Select((strValue, idx) => Filter(session, strValue, idx, indexToCheckForTeams, indexToCheckForQueues, indexToCheckForUsers))));
                    }
                }
            }
        }

        /// <summary>
        /// For the column whose position matches teams, queues or users, decodes the quoted value
        /// and keeps only ids the session may see under the TEAM_, QUEUE_ or AGENT_ prefix. It then
        /// encodes the rest back. Example: a teams cell holding 3;5 where team 5 is hidden becomes
        /// the encoded form of 3, and if every id is hidden the cell becomes an empty quoted pair.
        /// Other columns, nulls, empty strings and an empty quoted pair pass through unchanged.
        /// </summary>
        private string Filter(IHttpSession session, string str, int index, int teams, int queues, int users)
        {
            // do nothing with empty value
            if (string.IsNullOrEmpty(str) || str.Equals("\"\""))
                return str;

            // The checks run in this order, so when indices are equal the teams check wins.
            if (index == teams)
            {
                //teams
                str = DecapsulateInQuotes(str);
                var split = str.Split(';');
                var dupe = new List<string>();

                foreach (var s in split)
                {
                    if (SupCheckFilter.IsAllowed(m_AdminAccess, session, "TEAM_" + s))
                    {
                        dupe.Add(s);
                    }
                }

                return EncapsulateInQuotes(string.Join(";", dupe));
            }
            else if (index == queues)
            {
                //queues
                str = DecapsulateInQuotes(str);
                var split = str.Split(';');
                var dupe = new List<string>();

                foreach (var s in split)
                {
                    if (SupCheckFilter.IsAllowed(m_AdminAccess, session, "QUEUE_" + s))
                    {
                        dupe.Add(s);
                    }
                }

                return EncapsulateInQuotes(string.Join(";", dupe));
            }
            else if (index == users)
            {
                //users
                str = DecapsulateInQuotes(str);
                var split = str.Split(';');
                var dupe = new List<string>();

                foreach (var s in split)
                {
                    if (SupCheckFilter.IsAllowed(m_AdminAccess, session, "AGENT_" + s))
                    {
                        dupe.Add(s);
                    }
                }

                return EncapsulateInQuotes(string.Join(";", dupe));
            }
            else
            {
                return str;
            }
        }

        /// <summary>
        /// Converts one item's raw values into a fresh instance of the model type. It fills values
        /// only for columns that changed against the previous instance, or for all of them when
        /// forceUpdate is set. Only columns whose descriptor type equals tpe are touched, because a
        /// row's columns mix several model types. Text and enum names are quoted and URI-encoded,
        /// numbers and booleans are written plain, and explicit nulls become the word null so they
        /// differ from an unchanged empty slot.
        /// </summary>
        private object ApplyChangesAndPrepareStorage(Type tpe, string[] supItemRawValues, object previousSupModelObject, bool forceUpdate, FieldHelper[] fields, string[] values)
        {
            var hasChanges = false;
            var supModelObject = Activator.CreateInstance(tpe);

            for (var i = 0; i < fields.Length; i++)
            {
                if (fields[i].Type == tpe)
                {
                    if (fields[i].Fields == null)
                    {
                        // The raw value is picked by the descriptor's Index, not by the column
                        // position i, and is unescaped before use. A null raw value stays null.
                        var tmpValue = supItemRawValues[fields[i].Index];

                        if (tmpValue != null)
                        {
                            tmpValue = GlobalObject.unescape(tmpValue);
                        }

                        var propertyInfo = fields[i].PropertyInfo;

                        // For remark text, the property keeps the raw text while the output shows
                        // flag names derived from known phrases. Paused, running and
                        // no-dialing-group are exclusive and checked first; otherwise every phrase
                        // found adds its flag. A text containing the longer congestion sentence
                        // also contains the shorter congestion phrase, so both congestion flags
                        // are set.
                        if (tpe == typeof(OutboundRemark) && propertyInfo.Name == "DialRemark")
                        {
                            var dialingRemark = DialRemark.None;

                            if (tmpValue.Contains("Paused"))
                            {
                                dialingRemark = DialRemark.Paused;
                            }
                            else if (tmpValue.Contains("Up and running"))
                            {
                                dialingRemark = DialRemark.UpAndRunning;
                            }
                            else if (tmpValue.Contains("Not linked to a dialing group (no associated agent?)"))
                            {
                                dialingRemark = DialRemark.NoDialingGroup;
                            }
                            else
                            {
                                if (tmpValue.Contains("Abandon rate is the limit"))
                                {
                                    dialingRemark |= DialRemark.AbandonRateLimit;
                                }

                                if (tmpValue.Contains("Congestion ratio is abnormally high"))
                                {
                                    dialingRemark |= DialRemark.HighCongestionRatio;
                                }

                                if (tmpValue.Contains("Congestion ratio is abnormally high, peventing new dialing"))
                                {
                                    dialingRemark |= DialRemark.CongestionRatioPreventsDialing;
                                }

                                if (tmpValue.Contains("Limited by lines restrictions"))
                                {
                                    dialingRemark |= DialRemark.LinesRestrictionLimit;
                                }

                                if (tmpValue.Contains("Limited by the amount of dialable records"))
                                {
                                    dialingRemark |= DialRemark.DialiableRecordsLimit;
                                }

                                if (tmpValue.Contains("Max dial per agent is the limit"))
                                {
                                    dialingRemark |= DialRemark.MaxDialPerAgentLimit;
                                }

                                if (tmpValue.Contains("More locked calls in progress than locked agents -> cancelling"))
                                {
                                    dialingRemark |= DialRemark.MoreLockedCallsThanLockedAgents;
                                }
                            }

                            //write raw value to propertyInfo
                            propertyInfo.SetValue(supModelObject, tmpValue);

                            //compare values and set storage
                            if ((previousSupModelObject != null && string.Equals(propertyInfo.GetValue(previousSupModelObject) as string, tmpValue, StringComparison.InvariantCulture) == false || previousSupModelObject == null) || forceUpdate)
                            {
                                // The change test compares raw text. A reworded remark that maps
                                // to the same flags is therefore still reported.
                                values[i] = EncapsulateInQuotes(dialingRemark.ToString().ToUpperInvariant());

                                hasChanges = true;
                            }
                        }
                        else if (tpe == typeof(AgentRealTime) && propertyInfo.Name == "StatusIndex")
                        {
                            // For the agent status index, the raw value is parsed as a long and
                            // cast to int, and that value is stored in the model. A 0 is shown as
                            // 1 before the enum lookup. With no enum attached, or when the lookup
                            // fails, the number itself is written unquoted.
                            var longValue = 0L;

                            if (long.TryParse(tmpValue, out longValue))
                            {
                                var intValue = (int)longValue;

                                //write raw value to propertyInfo
                                propertyInfo.SetValue(supModelObject, intValue);

                                if (intValue == 0)
                                {
                                    intValue = 1;
                                }

                                //init
                                tmpValue = null;

                                if (fields[i].ConversionHelperAttribute != null && fields[i].ConversionHelperAttribute.Enum != null)
                                {
                                    try
                                    {
                                        //this is by index and not by name
                                        tmpValue = Enum.ToObject(fields[i].ConversionHelperAttribute.Enum, intValue).ToString().ToUpperInvariant();
                                    }
                                    catch
                                    {

                                    }
                                }

                                //compare values and set storage
                                if (((previousSupModelObject != null && propertyInfo.GetValue(previousSupModelObject).Equals(intValue) == false) || previousSupModelObject == null) || forceUpdate)
                                {
                                    if (tmpValue == null)
                                    {
                                        values[i] = intValue.ToString();
                                    }
                                    else
                                    {
                                        values[i] = EncapsulateInQuotes(tmpValue);
                                    }

                                    hasChanges = true;
                                }
                            }
                        }
                        else if (propertyInfo.PropertyType == typeof(string))
                        {
                            // String columns with an enum attached are normalized by parsing the
                            // name, which also accepts numeric text, and then uppercased. When
                            // parsing fails, the raw text is kept.
                            if (fields[i].ConversionHelperAttribute != null && fields[i].ConversionHelperAttribute.Enum != null && !string.IsNullOrEmpty(tmpValue))
                            {
                                try
                                {
                                    tmpValue = Enum.Parse(fields[i].ConversionHelperAttribute.Enum, tmpValue).ToString().ToUpperInvariant();
                                }
                                catch
                                {

                                }
                            }

                            //write raw value to propertyInfo
                            propertyInfo.SetValue(supModelObject, tmpValue);

                            //compare values and set storage
                            if ((previousSupModelObject != null && string.Equals(propertyInfo.GetValue(previousSupModelObject) as string, tmpValue, StringComparison.InvariantCulture) == false || previousSupModelObject == null) || forceUpdate)
                            {
                                if (tmpValue != null)
                                {
                                    values[i] = EncapsulateInQuotes(tmpValue);
                                }
                                else
                                {
                                    values[i] = "null";
                                }

                                hasChanges = true;
                            }
                        }
                        else if (propertyInfo.PropertyType == typeof(int))
                        {
                            // Integer columns divide by the attribute's Denominator when it is not
                            // 1, using integer division. Example: raw 125999 with Denominator 1000
                            // gives 125. The result is then shown as an uppercase enum name if an
                            // enum is attached, or as a plain number otherwise.
                            var longValue = 0L;

                            if (long.TryParse(tmpValue, out longValue))
                            {
                                var intValue = default(int);

                                if (fields[i].ConversionHelperAttribute != null && fields[i].ConversionHelperAttribute.Denominator != 1)
                                    intValue = (int)(longValue / fields[i].ConversionHelperAttribute.Denominator);
                                else
                                    intValue = (int)longValue;

                                //write raw value to propertyInfo
                                propertyInfo.SetValue(supModelObject, intValue);

                                //init
                                tmpValue = null;

                                if (fields[i].ConversionHelperAttribute != null && fields[i].ConversionHelperAttribute.Enum != null)
                                {
                                    try
                                    {
                                        //this is by index and not by name
                                        tmpValue = Enum.ToObject(fields[i].ConversionHelperAttribute.Enum, intValue).ToString().ToUpperInvariant();
                                    }
                                    catch
                                    {

                                    }
                                }

                                //compare values and set storage
                                if (((previousSupModelObject != null && propertyInfo.GetValue(previousSupModelObject).Equals(intValue) == false) || previousSupModelObject == null) || forceUpdate)
                                {
                                    if (tmpValue == null)
                                    {
                                        values[i] = intValue.ToString();
                                    }
                                    else
                                    {
                                        values[i] = EncapsulateInQuotes(tmpValue);
                                    }

                                    hasChanges = true;
                                }
                            }
                        }
                        else if (propertyInfo.PropertyType == typeof(float))
                        {
                            // Float columns divide by the Denominator after parsing and print in
                            // invariant G format. Example: raw 1500 with Denominator 1000 prints
                            // 1.5 with a dot.
                            float floatValue = 0;

                            if (float.TryParse(tmpValue, out floatValue))
                            {
                                if (fields[i].ConversionHelperAttribute != null && fields[i].ConversionHelperAttribute.Denominator != 1)
                                    floatValue /= fields[i].ConversionHelperAttribute.Denominator;

                                //write raw value to propertyInfo
                                propertyInfo.SetValue(supModelObject, floatValue);

                                //compare values and set storage
                                if (((previousSupModelObject != null && propertyInfo.GetValue(previousSupModelObject).Equals(floatValue) == false) || previousSupModelObject == null) || forceUpdate)
                                {
                                    values[i] = floatValue.ToString("G", System.Globalization.CultureInfo.InvariantCulture);
                                    hasChanges = true;
                                }
                            }
                        }
                        else if (propertyInfo.PropertyType == typeof(bool))
                        {
                            // Booleans parse only the words true and false, in any letter case,
                            // and are written in lowercase.
                            var bValue = false;

                            if (bool.TryParse(tmpValue, out bValue))
                            {
                                //write raw value to propertyInfo
                                propertyInfo.SetValue(supModelObject, bValue);

                                //compare values and set storage
                                if (((previousSupModelObject != null && propertyInfo.GetValue(previousSupModelObject).Equals(bValue) == false) || previousSupModelObject == null) || forceUpdate)
                                {
                                    values[i] = bValue.ToString().ToLowerInvariant();

                                    hasChanges = true;
                                }
                            }
                        }
                        else if (propertyInfo.PropertyType == typeof(TimeSpan))
                        {
                            // The raw value is a millisecond count. It is stored as a TimeSpan and
                            // written back as whole milliseconds. Example: 90500 becomes
                            // 00:01:30.5 in the model and 90500 in the output.
                            var intValue = 0;

                            if (int.TryParse(tmpValue, out intValue))
                            {
                                var timespanValue = new TimeSpan(0, 0, 0, 0, intValue);

                                //write raw value to propertyInfo
                                propertyInfo.SetValue(supModelObject, timespanValue);

                                //compare values and set storage
                                if (((previousSupModelObject != null && propertyInfo.GetValue(previousSupModelObject).Equals(timespanValue) == false) || previousSupModelObject == null) || forceUpdate)
                                {
                                    //RAW IN MS
                                    values[i] = ((int)timespanValue.TotalMilliseconds).ToString();
                                    hasChanges = true;
                                }
                            }
                        }
                        else if (propertyInfo.PropertyType == typeof(DateTime?))
                        {
                            // Dates come in three forms. An empty value or 0 means no date and is
                            // written as null. A value that fits an int counts milliseconds after
                            // midnight today, with the date taken from local time but marked UTC.
                            // A number too large for an int counts whole seconds since year 1 and
                            // is converted to ticks at ten million per second.
                            var intValue = 0;
                            var longDateValue = 0L;

                            // For a missing date, a change is reported only if the previous
                            // instance had a date, if there was no previous instance, or when
                            // forceUpdate is set.
                            if (string.IsNullOrEmpty(tmpValue) || tmpValue.Equals("0"))
                            {
                                propertyInfo.SetValue(supModelObject, null);

                                if ((previousSupModelObject != null && (propertyInfo.GetValue(previousSupModelObject) as DateTime?).HasValue || previousSupModelObject == null) || forceUpdate)
                                {
                                    values[i] = "null";
                                    hasChanges = true;
                                }
                            }
                            else if (int.TryParse(tmpValue, out intValue))
                            {
                                var now = DateTime.Now;
                                // Example: 3600000 gives today's date at 01:00 marked UTC, written
                                // as its round-trip string in quotes.
                                var utcDateValue = new DateTime(now.Year, now.Month, now.Day);
                                utcDateValue = DateTime.SpecifyKind(utcDateValue, DateTimeKind.Utc);
                                utcDateValue = utcDateValue.AddMilliseconds(intValue);

                                //write raw value to propertyInfo
                                propertyInfo.SetValue(supModelObject, utcDateValue);

                                //compare values and set storage
                                if (((previousSupModelObject != null && utcDateValue.Equals(propertyInfo.GetValue(previousSupModelObject)) == false) || previousSupModelObject == null) || forceUpdate)
                                {
                                    values[i] = EncapsulateInQuotes(utcDateValue.ToString("o"));
                                    hasChanges = true;
                                }
                            }
                            else if (long.TryParse(tmpValue, out longDateValue))
                            {
                                var utcDateValue = new DateTime(longDateValue * 10000000L);

                                utcDateValue = DateTime.SpecifyKind(utcDateValue, DateTimeKind.Utc);

                                //write raw value to propertyInfo
                                propertyInfo.SetValue(supModelObject, utcDateValue);

                                //compare values and set storage
                                if (((previousSupModelObject != null && utcDateValue.Equals(propertyInfo.GetValue(previousSupModelObject)) == false) || previousSupModelObject == null) || forceUpdate)
                                {
                                    values[i] = EncapsulateInQuotes(utcDateValue.ToString("o"));
                                    hasChanges = true;
                                }
                            }
                        }
                        else if (propertyInfo.PropertyType == typeof(string[]))
                        {
                            // The raw text is split on ';' into the array, and the comparison
                            // checks element by element. The output keeps the original ';'-joined
                            // text, quoted and encoded.
                            var stringArray = tmpValue.Split(new char[] { ';' });

                            //write raw value to propertyInfo
                            propertyInfo.SetValue(supModelObject, stringArray);

                            //compare values and set storage
                            if (((previousSupModelObject != null && (propertyInfo.GetValue(previousSupModelObject) as string[]).SequenceEqual(stringArray) == false) || previousSupModelObject == null) || forceUpdate)
                            {
                                if (tmpValue != null)
                                {
                                    values[i] = EncapsulateInQuotes(tmpValue);
                                }
                                else
                                {
                                    values[i] = "null";
                                }

                                hasChanges = true;
                            }
                        }
                    }
                    else
                    {
                        //sums

                        var sumValue = new object[fields[i].Fields.Length];
                        // Each sub-field of a sum is parsed as an int, divided by its Denominator
                        // when that is not 1, and compared against the previous instance. The
                        // total is recomputed only if some sub-field changed or forceUpdate is
                        // set. A sub-field that fails to parse stays null in sumValue and counts
                        // as 0.
                        var sumHasChanged = false;

                        //write raw value to propertyInfo
                        for (int j = 0; j < fields[i].Fields.Length; j++)
                        {
                            var tmpValue = supItemRawValues[fields[i].Fields[j].Index];

                            if (tmpValue != null)
                            {
                                tmpValue = GlobalObject.unescape(tmpValue);
                            }

                            var propertyInfo = fields[i].Fields[j].PropertyInfo;

                            if (propertyInfo.PropertyType == typeof(int))
                            {
                                var longValue = 0L;

                                if (long.TryParse(tmpValue, out longValue))
                                {
                                    var intValue = default(int);

                                    if (fields[i].Fields[j].ConversionHelperAttribute != null && fields[i].Fields[j].ConversionHelperAttribute.Denominator != 1)
                                        intValue = (int)(longValue / fields[i].Fields[j].ConversionHelperAttribute.Denominator);
                                    else
                                        intValue = (int)longValue;

                                    //write raw value to propertyInfo
                                    propertyInfo.SetValue(supModelObject, intValue);

                                    //init
                                    tmpValue = null;

                                    if (fields[i].Fields[j].ConversionHelperAttribute != null && fields[i].Fields[j].ConversionHelperAttribute.Enum != null)
                                    {
                                        try
                                        {
                                            //this is by index and not by name
                                            tmpValue = Enum.ToObject(fields[i].Fields[j].ConversionHelperAttribute.Enum, intValue).ToString().ToUpperInvariant();
                                        }
                                        catch
                                        {

                                        }
                                    }

                                    //compare values and set storage
                                    if (((previousSupModelObject != null && propertyInfo.GetValue(previousSupModelObject).Equals(intValue) == false) || previousSupModelObject == null) || forceUpdate)
                                    {
                                        hasChanges = true;
                                        sumHasChanged = true;
                                    }

                                    sumValue[j] = intValue;
                                }
                            }
                        }

                        if (sumHasChanged)
                        {
                            // Totals are written unquoted. Example: Sum(A;-B;C) with 10, 3 and 4
                            // writes 11.
                            values[i] = fields[i].ComputeDelegate.Invoke(fields[i].Fields, sumValue).ToString();
                        }
                    }
                }
            }

            // Returning null when nothing changed keeps the caller from replacing the stored
            // baseline.
            if (hasChanges)
            {
                return supModelObject;
            }
            else
            {
                return null;
            }
        }

        private bool IdentifySupItem(string supItemKey, IxlaVelSimpleCategory filter, out string extractedId, out Type extractedType, out object previousValue, out IxlaVelCategory supervisionCategory, out IDictionary supervisionModelObjectsCollection, out FieldHelper[] fields, out string[] values, Dictionary<string, string[]>[] nonameyet, IHttpSession session)
        {
            extractedType = null;
            extractedId = null;
            supervisionCategory = IxlaVelCategory.Agents;
            supervisionModelObjectsCollection = null;
            previousValue = null;
            fields = null;
            values = null;

            //this goes into the session for delta
            var allowedModels = default(Dictionary<IxlaVelCategory, IDictionary>);

            // The collections live in the session so each session compares against its own last
            // output. There is one dictionary per category, keyed by the bare id.
            if (session.ContainsKey("SupervisionModelObjectCollections") == false)
            {
                var newAllowedModels = new Dictionary<IxlaVelCategory, IDictionary>
                {
                    { IxlaVelCategory.Agents, new Dictionary<string, Belnolia.Api.Supervision.Models.Agent>() },
                    { IxlaVelCategory.AgentsRealTime, new Dictionary<string, Belnolia.Api.Supervision.Models.AgentRealTime>() },
                    { IxlaVelCategory.AgentsHistory, new Dictionary<string, Belnolia.Api.Supervision.Models.AgentHistory>() },
                    { IxlaVelCategory.AgentsProduction, new Dictionary<string, Belnolia.Api.Supervision.Models.Production>() },
                    { IxlaVelCategory.Inbounds, new Dictionary<string, Belnolia.Api.Supervision.Models.Inbound>() },
                    { IxlaVelCategory.InboundsRealTime, new Dictionary<string, Belnolia.Api.Supervision.Models.InboundRealTime>() },
                    { IxlaVelCategory.InboundsHistory, new Dictionary<string, Belnolia.Api.Supervision.Models.InboundHistory>() },
                    { IxlaVelCategory.InboundsProduction, new Dictionary<string, Belnolia.Api.Supervision.Models.Production>() },
                    { IxlaVelCategory.Outbounds, new Dictionary<string, Belnolia.Api.Supervision.Models.Outbound>() },
                    { IxlaVelCategory.OutboundsRealTime, new Dictionary<string, Belnolia.Api.Supervision.Models.OutboundRealTime>() },
                    { IxlaVelCategory.OutboundsHistory, new Dictionary<string, Belnolia.Api.Supervision.Models.OutboundHistory>() },
                    { IxlaVelCategory.OutboundsProduction, new Dictionary<string, Belnolia.Api.Supervision.Models.Production>() },
                    { IxlaVelCategory.OutboundsRemarks, new Dictionary<string, Belnolia.Api.Supervision.Models.OutboundRemark>() },
                    { IxlaVelCategory.OutboundsContactListInfo, new Dictionary<string, Belnolia.Api.Supervision.Models.ContactListInfo>() },
                    { IxlaVelCategory.Queues, new Dictionary<string, Belnolia.Api.Supervision.Models.Queue>() },
                    { IxlaVelCategory.QueuesRealTime, new Dictionary<string, Belnolia.Api.Supervision.Models.QueueRealTime>() },
                    { IxlaVelCategory.QueuesHistory, new Dictionary<string, Belnolia.Api.Supervision.Models.QueueHistory>() },
                    { IxlaVelCategory.QueuesAdmin, new Dictionary<string, AdminQueue>() },
                    { IxlaVelCategory.Campaigns, new Dictionary<string, Belnolia.Api.Supervision.Models.Campaign>() },
                    { IxlaVelCategory.CampaignsProduction, new Dictionary<string, Belnolia.Api.Supervision.Models.Production>() },
                    { IxlaVelCategory.CampaignsContactListInfo, new Dictionary<string, Belnolia.Api.Supervision.Models.ContactListInfo>() },
                    { IxlaVelCategory.Teams, new Dictionary<string, Belnolia.Api.Supervision.Models.Team>() },
                };
                session["SupervisionModelObjectCollections"] = newAllowedModels;
                allowedModels = newAllowedModels;
            }
            else
            {
                allowedModels = session["SupervisionModelObjectCollections"] as Dictionary<IxlaVelCategory, IDictionary>;
            }

            // parts[1] is read without a length check. Every cached key is built with a ';', so
            // the split yields at least two parts.
            var parts = supItemKey.Split(';');

            if (parts[1] == "@@PeakRealTime")
            {
                return false;
            }

            if (parts[0].StartsWith("Agent_"))
            {
                if (filter == IxlaVelSimpleCategory.Agent || filter == IxlaVelSimpleCategory.None)
                {
                    // Example: Agent_7;@@History gives id 7, the agent descriptors, the agents row
                    // for 7, type AgentHistory and the session's stored AgentHistory for 7, if
                    // there is one.
                    extractedId = parts[0].Substring("Agent_".Length);
                    fields = m_Agents;

                    if (nonameyet[0].ContainsKey(extractedId) == false)
                    {
                        nonameyet[0].Add(extractedId, new string[fields.Length]);
                    }

                    nonameyet[0].TryGetValue(extractedId, out values);

                    if (parts[1] == "@@Parameters")
                    {
                        extractedType = typeof(Belnolia.Api.Supervision.Models.Agent);
                        supervisionCategory = IxlaVelCategory.Agents;
                        supervisionModelObjectsCollection = allowedModels[supervisionCategory];
                        // The non-generic IDictionary indexer of Dictionary returns null for a
                        // missing key. The first time an id is seen, the previous value is null
                        // and all its columns are treated as changed.
                        previousValue = supervisionModelObjectsCollection[extractedId];
                        return true;
                    }
                    else if (parts[1] == "@@RealTime")
                    {
                        extractedType = typeof(Belnolia.Api.Supervision.Models.AgentRealTime);
                        supervisionCategory = IxlaVelCategory.AgentsRealTime;
                        supervisionModelObjectsCollection = allowedModels[supervisionCategory];
                        previousValue = supervisionModelObjectsCollection[extractedId];
                        return true;
                    }
                    else if (parts[1] == "@@History")
                    {
                        extractedType = typeof(Belnolia.Api.Supervision.Models.AgentHistory);
                        supervisionCategory = IxlaVelCategory.AgentsHistory;
                        supervisionModelObjectsCollection = allowedModels[supervisionCategory];
                        previousValue = supervisionModelObjectsCollection[extractedId];
                        return true;
                    }
                    else if (parts[1] == "@@Production")
                    {
                        extractedType = typeof(Belnolia.Api.Supervision.Models.Production);
                        supervisionCategory = IxlaVelCategory.AgentsProduction;
                        supervisionModelObjectsCollection = allowedModels[supervisionCategory];
                        previousValue = supervisionModelObjectsCollection[extractedId];
                        return true;
                    }
                }
            }

            // Inbound, outbound, campaign and team checks fold the filter into the prefix test.
            // This has the same effect as the nested form used for agents and queues.
            if (parts[0].StartsWith("Inbound_") && (filter == IxlaVelSimpleCategory.Inbound || filter == IxlaVelSimpleCategory.None))
            {
                extractedId = parts[0].Substring("Inbound_".Length);
                fields = m_Inbounds;

                if (nonameyet[2].ContainsKey(extractedId) == false)
                {
                    nonameyet[2].Add(extractedId, new string[fields.Length]);
                }

                nonameyet[2].TryGetValue(extractedId, out values);

                if (parts[1] == "@@Parameters")
                {
                    extractedType = typeof(Belnolia.Api.Supervision.Models.Inbound);
                    supervisionCategory = IxlaVelCategory.Inbounds;
                    supervisionModelObjectsCollection = allowedModels[supervisionCategory];
                    previousValue = supervisionModelObjectsCollection[extractedId];
                    return true;
                }
                else if (parts[1] == "@@RealTime")
                {
                    extractedType = typeof(Belnolia.Api.Supervision.Models.InboundRealTime);
                    supervisionCategory = IxlaVelCategory.InboundsRealTime;
                    supervisionModelObjectsCollection = allowedModels[supervisionCategory];
                    previousValue = supervisionModelObjectsCollection[extractedId];
                    return true;
                }
                else if (parts[1] == "@@History")
                {
                    extractedType = typeof(Belnolia.Api.Supervision.Models.InboundHistory);
                    supervisionCategory = IxlaVelCategory.InboundsHistory;
                    supervisionModelObjectsCollection = allowedModels[supervisionCategory];
                    previousValue = supervisionModelObjectsCollection[extractedId];
                    return true;
                }
                else if (parts[1] == "@@Production")
                {
                    extractedType = typeof(Belnolia.Api.Supervision.Models.Production);
                    supervisionCategory = IxlaVelCategory.InboundsProduction;
                    supervisionModelObjectsCollection = allowedModels[supervisionCategory];
                    previousValue = supervisionModelObjectsCollection[extractedId];
                    return true;
                }
            }

            // Outbounds add remarks and contact list info sections to the common four.
            if (parts[0].StartsWith("Outbound_") && (filter == IxlaVelSimpleCategory.Outbound || filter == IxlaVelSimpleCategory.None))
            {
                extractedId = parts[0].Substring("Outbound_".Length);
                fields = m_Outbounds;

                if (nonameyet[3].ContainsKey(extractedId) == false)
                {
                    nonameyet[3].Add(extractedId, new string[fields.Length]);
                }

                nonameyet[3].TryGetValue(extractedId, out values);

                if (parts[1] == "@@Parameters")
                {
                    extractedType = typeof(Belnolia.Api.Supervision.Models.Outbound);
                    supervisionCategory = IxlaVelCategory.Outbounds;
                    supervisionModelObjectsCollection = allowedModels[supervisionCategory];
                    previousValue = supervisionModelObjectsCollection[extractedId];
                    return true;
                }
                else if (parts[1] == "@@RealTime")
                {
                    extractedType = typeof(Belnolia.Api.Supervision.Models.OutboundRealTime);
                    supervisionCategory = IxlaVelCategory.OutboundsRealTime;
                    supervisionModelObjectsCollection = allowedModels[supervisionCategory];
                    previousValue = supervisionModelObjectsCollection[extractedId];
                    return true;
                }
                else if (parts[1] == "@@History")
                {
                    extractedType = typeof(Belnolia.Api.Supervision.Models.OutboundHistory);
                    supervisionCategory = IxlaVelCategory.OutboundsHistory;
                    supervisionModelObjectsCollection = allowedModels[supervisionCategory];
                    previousValue = supervisionModelObjectsCollection[extractedId];
                    return true;
                }
                else if (parts[1] == "@@Production")
                {
                    extractedType = typeof(Belnolia.Api.Supervision.Models.Production);
                    supervisionCategory = IxlaVelCategory.OutboundsProduction;
                    supervisionModelObjectsCollection = allowedModels[supervisionCategory];
                    previousValue = supervisionModelObjectsCollection[extractedId];
                    return true;
                }
                else if (parts[1] == "@@ContactListInfo")
                {
                    extractedType = typeof(Belnolia.Api.Supervision.Models.ContactListInfo);
                    supervisionCategory = IxlaVelCategory.OutboundsContactListInfo;
                    supervisionModelObjectsCollection = allowedModels[supervisionCategory];
                    previousValue = supervisionModelObjectsCollection[extractedId];
                    return true;
                }
                else if (parts[1] == "@@Remarks")
                {
                    extractedType = typeof(Belnolia.Api.Supervision.Models.OutboundRemark);
                    supervisionCategory = IxlaVelCategory.OutboundsRemarks;
                    supervisionModelObjectsCollection = allowedModels[supervisionCategory];
                    previousValue = supervisionModelObjectsCollection[extractedId];
                    return true;
                }
            }

            // Queues include the @@Admin section built by AdminAccess_QueueAddedEvent, which is
            // converted into an AdminQueue.
            if (parts[0].StartsWith("Queue_"))
            {
                if (filter == IxlaVelSimpleCategory.Queue || filter == IxlaVelSimpleCategory.None)
                {
                    extractedId = parts[0].Substring("Queue_".Length);
                    fields = m_Queues;

                    if (nonameyet[1].ContainsKey(extractedId) == false)
                    {
                        nonameyet[1].Add(extractedId, new string[fields.Length]);
                    }

                    nonameyet[1].TryGetValue(extractedId, out values);

                    if (parts[1] == "@@Parameters")
                    {
                        extractedType = typeof(Belnolia.Api.Supervision.Models.Queue);
                        supervisionCategory = IxlaVelCategory.Queues;
                        supervisionModelObjectsCollection = allowedModels[supervisionCategory];
                        previousValue = supervisionModelObjectsCollection[extractedId];
                        return true;
                    }
                    else if (parts[1] == "@@RealTime")
                    {
                        extractedType = typeof(Belnolia.Api.Supervision.Models.QueueRealTime);
                        supervisionCategory = IxlaVelCategory.QueuesRealTime;
                        supervisionModelObjectsCollection = allowedModels[supervisionCategory];
                        previousValue = supervisionModelObjectsCollection[extractedId];
                        return true;
                    }
                    else if (parts[1] == "@@History")
                    {
                        extractedType = typeof(Belnolia.Api.Supervision.Models.QueueHistory);
                        supervisionCategory = IxlaVelCategory.QueuesHistory;
                        supervisionModelObjectsCollection = allowedModels[supervisionCategory];
                        previousValue = supervisionModelObjectsCollection[extractedId];
                        return true;
                    }
                    else if (parts[1] == "@@Admin")
                    {
                        extractedType = typeof(ZalriRex.ApplicationServer.AdminQueue);
                        supervisionCategory = IxlaVelCategory.QueuesAdmin;
                        supervisionModelObjectsCollection = allowedModels[supervisionCategory];
                        previousValue = supervisionModelObjectsCollection[extractedId];
                        return true;
                    }
                }
            }

            // Campaigns have no real-time or history sections, so those data keys fall through and
            // return false.
            if (parts[0].StartsWith("Campaign_") && (filter == IxlaVelSimpleCategory.Campaign || filter == IxlaVelSimpleCategory.None))
            {
                extractedId = parts[0].Substring("Campaign_".Length);
                fields = m_Campaigns;

                if (nonameyet[4].ContainsKey(extractedId) == false)
                {
                    nonameyet[4].Add(extractedId, new string[fields.Length]);
                }

                nonameyet[4].TryGetValue(extractedId, out values);

                if (parts[1] == "@@Parameters")
                {
                    extractedType = typeof(Belnolia.Api.Supervision.Models.Campaign);
                    supervisionCategory = IxlaVelCategory.Campaigns;
                    supervisionModelObjectsCollection = allowedModels[supervisionCategory];
                    previousValue = supervisionModelObjectsCollection[extractedId];
                    return true;
                }
                else if (parts[1] == "@@Production")
                {
                    extractedType = typeof(Belnolia.Api.Supervision.Models.Production);
                    supervisionCategory = IxlaVelCategory.CampaignsProduction;
                    supervisionModelObjectsCollection = allowedModels[supervisionCategory];
                    previousValue = supervisionModelObjectsCollection[extractedId];
                    return true;
                }
                else if (parts[1] == "@@ContactListInfo")
                {
                    extractedType = typeof(Belnolia.Api.Supervision.Models.ContactListInfo);
                    supervisionCategory = IxlaVelCategory.CampaignsContactListInfo;
                    supervisionModelObjectsCollection = allowedModels[supervisionCategory];
                    previousValue = supervisionModelObjectsCollection[extractedId];
                    return true;
                }
            }

            // Teams map only @@Parameters.
            if (parts[0].StartsWith("Team_") && (filter == IxlaVelSimpleCategory.Team || filter == IxlaVelSimpleCategory.None))
            {
                extractedId = parts[0].Substring("Team_".Length);
                fields = m_Teams;

                if (nonameyet[5].ContainsKey(extractedId) == false)
                {
                    nonameyet[5].Add(extractedId, new string[fields.Length]);
                }

                nonameyet[5].TryGetValue(extractedId, out values);

                if (parts[1] == "@@Parameters")
                {
                    extractedType = typeof(Belnolia.Api.Supervision.Models.Team);
                    supervisionCategory = IxlaVelCategory.Teams;
                    supervisionModelObjectsCollection = allowedModels[supervisionCategory];
                    previousValue = supervisionModelObjectsCollection[extractedId];
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// URI-encodes the value and then wraps it in double quotes. The encoding turns commas,
        /// quotes and ';' into percent escapes, so a value cannot break the comma-separated line.
        /// </summary>
        private static string EncapsulateInQuotes(string str)
        {
            return "\"" + GlobalObject.encodeURIComponent(str) + "\"";
        }

        /// <summary>
        /// Reverses EncapsulateInQuotes. Decoding first leaves the unencoded outer quotes in place,
        /// and the first and last characters are then cut off. The input must be at least two
        /// characters long.
        /// </summary>
        private static string DecapsulateInQuotes(string str)
        {
            str = GlobalObject.decodeURIComponent(str);

            return str.Substring(1, str.Length - 2);
        }
    }
}
