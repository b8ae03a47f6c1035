/*
 * Mirrors supervision data from the dispatcher into SQL Server tables, one table per supervision
 * category. Load makes sure the database and every category table exist and match the model types,
 * and empties any table that already exists. Start subscribes to dispatcher notifications and
 * starts a background thread. The dispatcher callbacks fill the shared concurrent dictionaries
 * with raw string arrays keyed "sourceId;dataKey", and each "@@BufferDispatched" trigger sets a
 * flag. On its next tick the thread deletes rows for removed items, turns changed raw values into
 * typed model objects through reflection, and upserts only the columns whose values changed.
 */
using ZalriRex.ApplicationServer.Configuration;
using ZalriRex.Data;
using ZalriRex.Dispatcher;
using ZalriRex.Tools.Threading;
using Microsoft.JScript;
using Belnolia.Api.Supervision.Models;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using Queue = Belnolia.Api.Supervision.Models.Queue;

namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// Hosted HTTP application whose real work is the background database sync; its HTTP handler
    /// sends back an empty page.
    /// </summary>
    public class SupervisionHttpApplication : BaseApplication
    {
        /// <summary>
        /// Dispatcher connection created in Start; its events drive every write into the shared
        /// dictionaries.
        /// </summary>
        private DispatcherClient m_Dispatcher;
        /// <summary>
        /// Value of the "settingsFile" application setting; it is only used in the startup log
        /// message.
        /// </summary>
        private string m_SettingsFile;
        private IApplicationDefinition m_AppDefinition;
        /// <summary>
        /// Domain settings from the constructor; used to resolve connection properties and to reach
        /// the optional database management addon.
        /// </summary>
        private HttpDomainSettings m_DomainSettings;
        /// <summary>
        /// Runtime connection properties, refreshed by SettingsChanged; the loop thread creates its
        /// connection from them.
        /// </summary>
        private DBConnectionProperties m_ConnectionProperties;
        /// <summary>
        /// Default database name, replaced in Load when the connection string names a database.
        /// </summary>
        private string m_DatabaseName = "Supervision";

        // Thread-safe shared memory.

        private ConcurrentDictionary<string, SupervisionItem> m_SupervisionItems = new ConcurrentDictionary<string, SupervisionItem>();
        /// <summary>
        /// Keys taken out of m_SupervisionItems by the removal handler, waiting for the loop thread
        /// to delete their rows and in-memory objects.
        /// </summary>
        private ConcurrentBag<string> m_RemovedSupervisionItems = new ConcurrentBag<string>();
        // Clefs de la forme "supSource;supId", contre une liste de sous clef de la forme "supRefKey".
        // Ceci permet de choper toutes les clefs d'un objet removed quand on a besoin de les supprimer.
        private ConcurrentDictionary<string, List<string>> m_SupervisionItemIndex = new ConcurrentDictionary<string, List<string>>();

        /// <summary>
        /// Last stored model object per id for each category, used to diff new values against the
        /// previous state. The key's enum name is also the table name, and the dictionary's value
        /// type is the model type that CheckTable uses to build the table. Only Load and the loop
        /// thread touch it, so plain dictionaries are used.
        /// </summary>
        private Dictionary<SupervisionCategory, IDictionary> m_SupervisionModelObjectCollections = new Dictionary<SupervisionCategory, IDictionary>()
        {
            { SupervisionCategory.Agents, new Dictionary<string, Agent>() },
            { SupervisionCategory.AgentsRealTime, new Dictionary<string, AgentRealTime>() },
            { SupervisionCategory.AgentsHistory, new Dictionary<string, AgentHistory>() },
            { SupervisionCategory.AgentsProduction, new Dictionary<string, Production>() },

            { SupervisionCategory.Inbounds, new Dictionary<string, Inbound>() },
            { SupervisionCategory.InboundsRealTime, new Dictionary<string, InboundRealTime>() },
            { SupervisionCategory.InboundsHistory, new Dictionary<string, InboundHistory>() },
            { SupervisionCategory.InboundsProduction, new Dictionary<string, Production>() },

            { SupervisionCategory.Outbounds, new Dictionary<string, Outbound>() },
            { SupervisionCategory.OutboundsRealTime, new Dictionary<string, OutboundRealTime>() },
            { SupervisionCategory.OutboundsHistory, new Dictionary<string, OutboundHistory>() },
            { SupervisionCategory.OutboundsProduction, new Dictionary<string, Production>() },
            { SupervisionCategory.OutboundsRemarks, new Dictionary<string, OutboundRemark>() },
            { SupervisionCategory.OutboundsContactListInfo, new Dictionary<string, ContactListInfo>() },
            
            { SupervisionCategory.Queues, new Dictionary<string, Queue>() },
            { SupervisionCategory.QueuesRealTime, new Dictionary<string, QueueRealTime>() },
            { SupervisionCategory.QueuesHistory, new Dictionary<string, QueueHistory>() },

            { SupervisionCategory.Campaigns, new Dictionary<string, Campaign>() },
            { SupervisionCategory.CampaignsProduction, new Dictionary<string, Production>() },
            { SupervisionCategory.CampaignsContactListInfo, new Dictionary<string, ContactListInfo>() }
        };

        /// <summary>
        /// Only the domain settings are kept; the domain itself is reached later through the base
        /// class's Domain property.
        /// </summary>
        public SupervisionHttpApplication(IDomain domain, HttpDomainSettings domainSettings)
        {
            this.m_DomainSettings = domainSettings;
        }

        /// <summary>
        /// Prepares the database before anything is synchronised, and returns false only when the
        /// base load fails. Database errors other than the first open attempt are not caught here.
        /// </summary>
        public override bool Load(string appID, IApplicationDefinition appDefinition)
        {
            if (base.Load(appID, appDefinition))
            {
                m_AppDefinition = appDefinition;
                // Throws KeyNotFound-style errors or yields null depending on the Settings
                // implementation; the value is only logged later.
                m_SettingsFile = appDefinition.Settings["settingsFile"];

                // The design connection is used here because it may need rights to create the
                // database, tables and roles.
                var dbConnectionProperties = DBConnectionHelper.GetDBConnectionProperties(m_DomainSettings, appDefinition, "connectionString");
                var dbConnection = dbConnectionProperties.CreateDesignConnection() as SqlConnection;

                // A connection string with no initial catalog keeps the default name
                // "Supervision".
                if (!string.IsNullOrWhiteSpace(dbConnection.Database))
                {
                    m_DatabaseName = dbConnection.Database;
                }               

                // The first open fails with SqlException when the named catalog does not exist
                // yet, so the fallback reconnects without an initial catalog, which lets the
                // database be created below.
                try
                {
                    dbConnection.MonitorConnection();
                    dbConnection.Open();
                }
                catch (SqlException)
                {
                    dbConnection.ConnectionString = dbConnectionProperties.GetDesignConnectionStringNoInitialCatalog();
                    dbConnection.MonitorConnection();
                    dbConnection.Open();

                }
                // Kept outside the try block so the finally block can tell whether the database
                // was just created.
                object dbId = null;
                try
                {
                    var ensureActivityCommand = dbConnection.CreateCommand();
                    // DB_ID returns NULL when no database has that name, and that NULL is what
                    // decides whether to create it.
                    ensureActivityCommand.CommandText = "SELECT DB_ID(@DatabaseName)";
                    ensureActivityCommand.Parameters.AddWithValue("@DatabaseName", m_DatabaseName);
                    ensureActivityCommand.CommandType = CommandType.Text;

                    dbId = ensureActivityCommand.ExecuteScalar();
                    ensureActivityCommand.Dispose();

                    //checking if db  already exist
                    if (dbId == null || dbId == DBNull.Value)
                    {
                        ensureActivityCommand = dbConnection.CreateCommand();
                        // The name is bracket-quoted and any "]" is doubled, so a name like
                        // "Sup]x" becomes "[Sup]]x]".
                        ensureActivityCommand.CommandText = "CREATE DATABASE " + "[" + m_DatabaseName.Replace("]", "]]") + "]";
                        ensureActivityCommand.CommandType = CommandType.Text;

                        Monitoring.Log(ensureActivityCommand.CommandText, "Supervision");

                        ensureActivityCommand.ExecuteNonQuery();
                        ensureActivityCommand.Dispose();
                    }
                    // Switches the open connection to the target database; this step is needed
                    // when the fallback connection had no initial catalog.
                    dbConnection.ChangeDatabase(m_DatabaseName);

                    //try to name DbRoles into new Database
                    DataManager.CreateDefaultRoles(dbConnection);

                    // The addon hears about the database only when this Load created it; an addon
                    // failure is logged and does not stop the load.
                    if (dbId == null || dbId == DBNull.Value)
                    {
                        if (m_DomainSettings.DbManagementAddon != null)
                        {
                            try
                            {
                                m_DomainSettings.DbManagementAddon.DatabaseCreated(dbConnection, DatabasePurpose.Supervision);
                            }
                            catch (Exception ex)
                            {
                                Monitoring.Log(ex.ToString(), "Supervision");
                            }
                        }

                    }

                    // One table per category: for example the Agents entry is a Dictionary<string,
                    // Agent>, so GenericTypeArguments[1] is Agent and the table is named "Agents".
                    foreach(var col in this.m_SupervisionModelObjectCollections)
                    {
                        this.CheckTable(dbConnection, col.Key.ToString(), col.Value.GetType().GenericTypeArguments[1]);
                    }
                }
                finally
                {
                    // Closes the connection even when table setup throws.
                    dbConnection.Close();

                    // After a fresh creation the runtime connection is checked with a 10000 ms
                    // limit; a failed check is only logged and Load still returns true.
                    if (dbId == null || dbId == DBNull.Value)
                    {
                        if (!dbConnectionProperties.VerifyConnection(10000))
                        {
                            Monitoring.Log("Connection cannot be established to database supervision in less than 10 secs.", "Supervision");
                        }
                    }

                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Wires the dispatcher and starts the sync thread; returns false without starting the
        /// thread when the base start fails or no dispatcher is available.
        /// </summary>
        public override bool Start()
        {
            if (!base.Start())
                return false;

            // The subscription covers notification items and domain items, for completed events
            // with all data modes; the handlers below filter on item type.
            m_Dispatcher = new DispatcherClient(this.Domain["Dispatcher"] as IDispatcher, DispatcherItemTypes.DispatcherNotification | DispatcherItemTypes.Domain, DispatcherEventTypes.Completed, DispatcherDataModes.All);
            // A null Dispatcher means the domain had no "Dispatcher" entry that is an IDispatcher.
            if (m_Dispatcher.Dispatcher == null)
            {
                Monitoring.Log("Could not start supervision application because there is no available dispatcher", "Supervision");
                return false;
            }

            Monitoring.Log(String.Format("Starting...({0})", m_SettingsFile), "Supervision");

            // Add the dependencies in the dispatcher.
            m_Dispatcher.AddItem(DispatcherItemTypes.Domain, "033746BA3B754C63ABDF4E872BAED03C");

            // Catch changes in the settings.
            if (m_AppDefinition is BaseSettings)
            {
                ((BaseSettings)m_AppDefinition).SettingsAdded += SettingsChanged;
                ((BaseSettings)m_AppDefinition).SettingsChanged += SettingsChanged;
                ((BaseSettings)m_AppDefinition).SettingsRemoved += SettingsChanged;

                // Called once by hand so m_ConnectionProperties is set before the sync thread
                // first uses it; later settings add, change and remove events refresh it.
                this.SettingsChanged(m_AppDefinition as BaseSettings);
            }

            // Handlers are attached after the settings hookup, so the connection properties
            // already exist when the first notification arrives.
            m_Dispatcher.DataChanged += DispatcherSupItem_Changed;
            m_Dispatcher.ItemRemoved += DispatcherSupItem_Removed;
            m_Dispatcher.ItemTriggered += Dispatcher_Triggered;

            // The thread is created last, so the dictionaries and the connection properties are
            // ready before its first tick.
            m_SupervisionThread = new ControlledThread(new ControlledThreadStart(SupervisionLoop), "Supervision thread");
            m_SupervisionThread.Start();

            return true;
        }
#region Loops
        // Sync flag : we don't want to run our synchronization queries more often that the dispatcher itself.
        // As we're going to monitor 'BufferDispatched' events, let's just say "do it again at the next completed buffer dispatch"
        private bool m_Sync;

        /// <summary>
        /// Background thread that runs SupervisionLoop.
        /// </summary>
        private ControlledThread m_SupervisionThread;

        /// <summary>
        /// Each tick of up to 500 ms checks the sync flag; the loop keeps going as long as
        /// owner.Wait returns true. Any exception during a pass is logged and the thread moves on
        /// to the next tick.
        /// </summary>
        private void SupervisionLoop(ControlledThread owner)
        {
            while (owner.Wait(500))
            {
                if (m_Sync)
                {
                    // The flag is cleared before the work, so a trigger that arrives during a pass
                    // schedules one more pass instead of being lost.
                    m_Sync = false;

                    try
                    {
                        // One connection object per pass; Delete and InsertOrUpdate each open and
                        // close it around their single statement.
                        var supConnection = m_ConnectionProperties.CreateConnection();

                        // Liste des clefs supprimées à ce tour.
                        // On a besoin de le savoir en FIFO, le reste de l'algo n'a pas d'importance.
                        string removedItem;
                        // Deletions run before updates, so an item removed in this round has its
                        // row and its cached object gone before the update pass.
                        while (m_RemovedSupervisionItems.TryTake(out removedItem))
                        {
                            string removedId;
                            Type objModel;
                            object existing;
                            SupervisionCategory supCategory;
                            IDictionary collection;
                            // Keys that IdentifySupItem rejects, such as "@@PeakRealTime" or
                            // unknown prefixes, are dropped without any database work.
                            if (IdentifySupItem(removedItem, out removedId, out objModel, out existing, out supCategory, out collection))
                            {
                                // The id passed here is the source id without its type prefix; for
                                // "Agent_X;@@RealTime" the row X is deleted from table
                                // AgentsRealTime.
                                Delete(supConnection, supCategory.ToString(), removedId);
                                collection.Remove(removedId);
                            }
                        }

                        // Enumerating a ConcurrentDictionary allows concurrent changes, so items
                        // added or removed by the dispatcher during the pass may or may not be
                        // seen.
                        foreach (var supItemPair in m_SupervisionItems)
                        {
                            SupervisionItem supItem;
                            // Looked up again so an item removed after enumeration started is
                            // skipped.
                            if (m_SupervisionItems.TryGetValue(supItemPair.Key, out supItem))
                            {
                                // A null result means this item has nothing to publish this round,
                                // so no diff and no write happen.
                                var supRawValues = supItem.PublishRawValues();
                                if (supRawValues != null)
                                {
                                    string id;
                                    Type objModel;
                                    object existing;
                                    SupervisionCategory supCategory;
                                    IDictionary collection;
                                    if (IdentifySupItem(supItemPair.Key, out id, out objModel, out existing, out supCategory, out collection))
                                    {
                                        var storageModifications = new Dictionary<string, object>();
                                        // Builds a fresh model object from every raw value, and
                                        // fills storageModifications with only the properties that
                                        // differ from the cached object, or with all parsed ones
                                        // when there is no cached object.
                                        var derived = ApplyChangesAndPrepareStorage(objModel, supRawValues, existing, storageModifications);
                                        // With no changed columns, neither the cache nor the table
                                        // is touched and the older cached object stays.
                                        if (storageModifications.Count > 0)
                                        {
                                            // The cache is updated before the write, so if
                                            // InsertOrUpdate fails (it only logs) the cache
                                            // already holds values the table lacks.
                                            if (existing != null)
                                            {
                                                collection[id] = derived;
                                            }
                                            else
                                            {
                                                collection.Add(id, derived);
                                            }

                                            // Only changed columns are sent; unchanged columns
                                            // keep their stored values through the UPDATE branch.
                                            InsertOrUpdate(supConnection, supCategory.ToString(), id, storageModifications);
                                        }
                                    }
                                }
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        // A failure stops the rest of this pass; remaining items wait until the
                        // next trigger sets the flag again.
                        Monitoring.Log(ex.ToString(), "Supervision");
                    }
                }
            }
        }

        /// <summary>
        /// On peut chopper un trigger réservé à l'app (Name_KeyOfTheApp) 
        /// ou un trigger Update (Update_KeyOfTheApp) ou encore 'autdet' Triggered_KeyOfTheApp pour tout.
        /// </summary>
        /// <param name="sourceItem"></param>
        /// <param name="triggerId"></param>
        /// <param name="parameters"></param>
        private void Dispatcher_Triggered(DispatcherItemTypes sourceItem, string sourceId, string triggerId, object parameters)
        {
            // Only the domain item registered in Start can schedule a sync; triggers from other
            // sources or ids are ignored.
            if(sourceItem == DispatcherItemTypes.Domain && sourceId == "033746BA3B754C63ABDF4E872BAED03C")
            {
                // One sync pass per completed buffer dispatch, however many data changes came with
                // it.
                if (triggerId == "@@BufferDispatched")
                {
                    m_Sync = true;
                }
            }
        }

        /// <summary>
        /// Something definitly removed from the supCtx.
        /// Removing its items.
        /// </summary>
        /// <param name="sourceItem"></param>
        /// <param name="sourceId"></param>
        private void DispatcherSupItem_Removed(DispatcherItemTypes sourceItem, string sourceId)
        {
            // Only notification items are indexed, so removals of other item types are ignored.
            if (sourceItem == DispatcherItemTypes.DispatcherNotification)
            {
                List<string> supRefKeys = null;
                // The index gives every "sourceId;dataKey" key ever seen for this source, so all
                // its categories are removed together.
                if (m_SupervisionItemIndex.TryRemove(sourceId, out supRefKeys))
                {
                    foreach (var supRefKey in supRefKeys)
                    {
                        SupervisionItem registeredSupItem = null;
                        // A key is queued for row deletion only if it was still registered, which
                        // keeps a repeated removal from queueing it twice.
                        if (m_SupervisionItems.TryRemove(supRefKey, out registeredSupItem))
                        {
                            // The queue is only drained when the sync flag is set, so the row
                            // stays until the next buffer dispatch.
                            m_RemovedSupervisionItems.Add(supRefKey);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Triggered when a supervisionItem is updated.
        /// </summary>
        /// <param name="sourceItem">Type of object that triggered the message</param>
        /// <param name="sourceId">Id of the object triggering the message</param>
        /// <param name="dataKey">key of the updated data</param>
        /// <param name="dataValue">Value of the data field</param>
        private void DispatcherSupItem_Changed(DispatcherItemTypes sourceItem, string sourceId, string dataKey, object dataValue)
        {
            // Callback for one data key of one source; it only stores raw values, and the loop
            // thread later turns them into model objects and rows.
            if (sourceItem == DispatcherItemTypes.DispatcherNotification)
            {
                // Composite key, for example sourceId "Queue_Q1" and dataKey "@@RealTime" give
                // "Queue_Q1;@@RealTime", the format IdentifySupItem splits on ';'.
                var strKey = $"{sourceId};{dataKey}";

                SupervisionItem supItem = null;
                // Known keys are updated in place; a dataValue that is not a string[] is passed on
                // as null.
                if (m_SupervisionItems.TryGetValue(strKey, out supItem))
                {
                    // The key is first registered in the index so a later removal of the source
                    // can find it.
                    supItem.Update(dataValue as string[]);
                }
                else // indexation.
                {
                    // sourceId somehow contains the object type (like "Inbound_UBzd66fT0EyFqWYAZhOuaQ") in any cases.
                    m_SupervisionItemIndex.AddOrUpdate(sourceId, new List<string>() { strKey }, (key, value) =>
                    {
                        // The same key is not listed twice when two notifications race to index
                        // it.
                        if (!value.Contains(strKey))
                        {
                            value.Add(strKey);
                        }

                        return value;
                    });

                    // Pour tout ca, le source se contente de produire du string[].
                    m_SupervisionItems.AddOrUpdate(strKey, new SupervisionItem(dataValue as string[]), (key, value) => value.Update(dataValue as string[]));
                }
            }
        }
#endregion
        /// <summary>
        /// Rebuilds the runtime connection properties from the current settings; the handler is the
        /// same for added, changed and removed settings.
        /// </summary>
        private void SettingsChanged(BaseSettings settings)
        {
            m_ConnectionProperties = DBConnectionHelper.GetDBConnectionProperties(m_DomainSettings, m_AppDefinition, "connectionString");
        }

        /// <summary>
        /// Returns whatever the base unload returns; the dispatcher handlers and the sync thread
        /// are not touched here.
        /// </summary>
        public override bool Unload()
        {
            if (base.Unload())
                return true;

            return false;
        }

        private static char[] QuerySeparator = new char[] { '&' };
        private static char[] ValueSeparator = new char[] { '=' };


        /// <summary>
        /// Answers every request with an empty HTML body marked as not cacheable.
        /// </summary>
        public override void ProcessRequest(IHttpRequest request)
        {
            try
            {
                // The "r" format gives an RFC 1123 date string, which is used for both the date
                // and expires headers.
                var date = DateTime.Now.ToString("r");
                request.Response.Headers.Add("date", date);
                request.Response.Headers.Add("cache-control", "no-cache");
                // An expires value equal to the date makes the response stale as soon as it is
                // received.
                request.Response.Headers.Add("expires", date);

                var sb = new StringBuilder();
                request.Response.SendText(sb.ToString(), ".html");
            }
            catch (Exception ex)
            {
                // On failure the exception text is sent back as the response body.
                request.Response.SendText(ex.ToString());
            }

            return;
        }
#region Supervision utils
        /// <summary>
        /// Converts one raw string array into a new instance of tpe by reflection, and returns that
        /// instance. Each property with a DataMember attribute reads the raw value at index Order.
        /// It is compared with the same property on previousSupModelObject, and a change is
        /// recorded in storageModifications under the property name. Values that fail to parse
        /// leave the property at its default and add nothing.
        /// </summary>
        private object ApplyChangesAndPrepareStorage(Type tpe, string[] supItemRawValues, object previousSupModelObject, Dictionary<string, object> storageModifications)
        {
            // The model type needs a public parameterless constructor.
            object derived = Activator.CreateInstance(tpe);

            var properties = tpe.GetProperties();
            foreach (var p in properties)
            {
                // ConversionHelper's Denominator scales numeric raw values down before they are
                // stored.
                var dataMemberAtt = p.GetCustomAttribute(typeof(DataMemberAttribute)) as DataMemberAttribute;
                var conversionHelperAtt = p.GetCustomAttribute(typeof(ConversionHelperAttribute)) as ConversionHelperAttribute;

                // Properties without DataMember are neither filled nor stored, matching
                // CheckTable, which only creates columns for DataMember properties.
                if (dataMemberAtt != null)
                {
                    // The raw array must have an element at every DataMember Order used by the
                    // type. JScript unescape decodes escape()-style %XX and %uXXXX sequences, for
                    // example "a%20b" becomes "a b".
                    var unescapedRawValue = GlobalObject.unescape(supItemRawValues[dataMemberAtt.Order]);

                    if (p.PropertyType == typeof(string))
                    {
                        p.SetValue(derived, unescapedRawValue);
                        // With no previous object every parsed property counts as a change, so a
                        // first sighting inserts a full row.
                        if ((previousSupModelObject != null && !p.GetValue(previousSupModelObject).Equals(unescapedRawValue)) || previousSupModelObject == null)
                        {
                            storageModifications.Add(p.Name, unescapedRawValue);
                        }
                    }
                    else if (p.PropertyType == typeof(int))
                    {
                        long res = 0;
                        // Parsed as long so values larger than int can still be divided before the
                        // cast.
                        if (long.TryParse(unescapedRawValue, out res))
                        {
                            int finalRes;
                            // For example raw "12345" with Denominator 1000 gives 12, because the
                            // cast to int drops the fraction.
                            if (conversionHelperAtt != null && conversionHelperAtt.Denominator != 1)
                            {
                                finalRes = (int)(res / conversionHelperAtt.Denominator);
                            }
                            else
                            {
                                // Without a helper the cast truncates to 32 bits, so a value above
                                // int.MaxValue wraps.
                                finalRes = (int)res;
                            }

                            p.SetValue(derived, finalRes);
                            if ((previousSupModelObject != null && !p.GetValue(previousSupModelObject).Equals(finalRes)) || previousSupModelObject == null)
                            {
                                storageModifications.Add(p.Name, finalRes);
                            }
                        }
                    }
                    else if (p.PropertyType == typeof(float))
                    {
                        // Parsed with the current culture's decimal separator.
                        float res = 0;
                        if (float.TryParse(unescapedRawValue, out res))
                        {
                            if (conversionHelperAtt != null && conversionHelperAtt.Denominator != 1)
                            {
                                // For example raw "250" with Denominator 100 stores 2.5.
                                res = res / conversionHelperAtt.Denominator;
                            }

                            p.SetValue(derived, res);
                            if ((previousSupModelObject != null && !p.GetValue(previousSupModelObject).Equals(res)) || previousSupModelObject == null)
                            {
                                storageModifications.Add(p.Name, res);
                            }
                        }
                    }
                    else if (p.PropertyType == typeof(bool))
                    {
                        // bool.TryParse accepts only "True" or "False" in any letter case; "1" or
                        // "0" fail and the property stays false and unrecorded.
                        bool res = false;
                        if (bool.TryParse(unescapedRawValue, out res))
                        {
                            p.SetValue(derived, res);
                            if ((previousSupModelObject != null && !p.GetValue(previousSupModelObject).Equals(res)) || previousSupModelObject == null)
                            {
                                storageModifications.Add(p.Name, res);
                            }
                        }
                    }
                    else if (p.PropertyType == typeof(TimeSpan))
                    {
                        // The raw value is a count of milliseconds.
                        int res = 0;
                        if (int.TryParse(unescapedRawValue, out res))
                        {
                            // For example "90500" becomes 90.5 seconds; InsertOrUpdate later
                            // stores it as 90, the whole seconds.
                            TimeSpan ts = new TimeSpan(0, 0, 0, 0, res);
                            p.SetValue(derived, ts);
                            if ((previousSupModelObject != null && !p.GetValue(previousSupModelObject).Equals(ts)) || previousSupModelObject == null)
                            {
                                storageModifications.Add(p.Name, ts);
                            }
                        }
                    }
                    else if (p.PropertyType == typeof(DateTime?))
                    {
                        // Three encodings are handled: empty or "0" mean no date, a value that
                        // fits in int is milliseconds since today's local midnight, and a larger
                        // integer is whole seconds counted from year 1.
                        int res = 0;
                        long resLong = 0;
                        // A null is recorded only when the previous value had a date, or when
                        // there is no previous object, so an already-null column is not rewritten.
                        if (string.IsNullOrEmpty(unescapedRawValue) || unescapedRawValue.Equals("0"))
                        {
                            p.SetValue(derived, null);
                            if ((previousSupModelObject != null && (p.GetValue(previousSupModelObject) as DateTime?).HasValue) || previousSupModelObject == null)
                            {
                                storageModifications.Add(p.Name, null);
                            }
                        }
                        else if (int.TryParse(unescapedRawValue, out res))
                        {
                            // Midnight of the local current day is the origin, so the same raw
                            // value gives a different date on a different day.
                            var now = DateTime.Now;
                            var origin = new DateTime(now.Year, now.Month, now.Day);
                            // For example "3600000" gives 01:00 today.
                            origin = origin.AddMilliseconds(res);
                            p.SetValue(derived, origin);
                            if ((previousSupModelObject != null && !origin.Equals(p.GetValue(previousSupModelObject))) || previousSupModelObject == null)
                            {
                                storageModifications.Add(p.Name, origin);
                            }
                        }
                        else if (long.TryParse(unescapedRawValue, out resLong))
                        {
                            // Seconds are multiplied by 10,000,000 to get ticks of 100 ns counted
                            // from 0001-01-01.
                            var dt = new DateTime((resLong * 10000000));
                            p.SetValue(derived, dt);
                            if ((previousSupModelObject != null && !dt.Equals(p.GetValue(previousSupModelObject)) || previousSupModelObject == null))
                            {
                                storageModifications.Add(p.Name, dt);
                            }
                        }
                    }
                    else if (p.PropertyType == typeof(string[]))
                    {

                    }
                }
            }

            // The caller decides from storageModifications whether this object replaces the cached
            // one.
            return derived;
        }

        private bool IdentifySupItem(string supItemKey, out string extractedId, out Type extractedType, out object previousValue, out SupervisionCategory supervisionCategory, out IDictionary supervionModelObjectsCollection)
        {
            extractedType = null;
            extractedId = null;
            supervisionCategory = SupervisionCategory.Agents;
            supervionModelObjectsCollection = null;
            previousValue = null;

            // The key must contain a ';' so that index 1 exists.
            var splittedKey = supItemKey.Split(';');
            // Peak real-time data never reaches the database.
            if (splittedKey[1] == "@@PeakRealTime")
            {
                return false;
            }

            string sourceIdentifier;

            // The prefixes are tested in turn; a key matching a prefix but with an unknown data
            // key falls through to the remaining tests and ends with false.
            if (splittedKey[0].StartsWith("Agent_"))
            {
                sourceIdentifier = splittedKey[0].Substring("Agent_".Length);
                extractedId = sourceIdentifier;

                // For example "Agent_A1;@@Parameters" gives id "A1", type Agent and the Agents
                // table.
                if (splittedKey[1] == "@@Parameters")
                {
                    extractedType = typeof(Agent);
                    supervisionCategory = SupervisionCategory.Agents;
                    supervionModelObjectsCollection = this.m_SupervisionModelObjectCollections[supervisionCategory];
                    // The non-generic IDictionary indexer returns null for a missing key, so a
                    // first sighting gets no previous value.
                    previousValue = supervionModelObjectsCollection[extractedId];
                    return true;
                }
                else if (splittedKey[1] == "@@RealTime")
                {
                    extractedType = typeof(AgentRealTime);
                    supervisionCategory = SupervisionCategory.AgentsRealTime;
                    supervionModelObjectsCollection = this.m_SupervisionModelObjectCollections[supervisionCategory];
                    previousValue = supervionModelObjectsCollection[extractedId];
                    return true;
                }
                else if (splittedKey[1] == "@@History")
                {
                    extractedType = typeof(AgentHistory);
                    supervisionCategory = SupervisionCategory.AgentsHistory;
                    supervionModelObjectsCollection = this.m_SupervisionModelObjectCollections[supervisionCategory];
                    previousValue = supervionModelObjectsCollection[extractedId];
                    return true;
                }
                else if (splittedKey[1] == "@@Production")
                {
                    extractedType = typeof(Production);
                    supervisionCategory = SupervisionCategory.AgentsProduction;
                    supervionModelObjectsCollection = this.m_SupervisionModelObjectCollections[supervisionCategory];
                    previousValue = supervionModelObjectsCollection[extractedId];
                    return true;
                }
            }

            // Inbound sources support the same four data keys as agents.
            if (splittedKey[0].StartsWith("Inbound_"))
            {
                sourceIdentifier = splittedKey[0].Substring("Inbound_".Length);
                extractedId = sourceIdentifier;

                if (splittedKey[1] == "@@Parameters")
                {
                    extractedType = typeof(Inbound);
                    supervisionCategory = SupervisionCategory.Inbounds;
                    supervionModelObjectsCollection = this.m_SupervisionModelObjectCollections[supervisionCategory];
                    previousValue = supervionModelObjectsCollection[extractedId];
                    return true;
                }
                else if (splittedKey[1] == "@@RealTime")
                {
                    extractedType = typeof(InboundRealTime);
                    supervisionCategory = SupervisionCategory.InboundsRealTime;
                    supervionModelObjectsCollection = this.m_SupervisionModelObjectCollections[supervisionCategory];
                    previousValue = supervionModelObjectsCollection[extractedId];
                    return true;
                }
                else if (splittedKey[1] == "@@History")
                {
                    extractedType = typeof(InboundHistory);
                    supervisionCategory = SupervisionCategory.InboundsHistory;
                    supervionModelObjectsCollection = this.m_SupervisionModelObjectCollections[supervisionCategory];
                    previousValue = supervionModelObjectsCollection[extractedId];
                    return true;
                }
                else if (splittedKey[1] == "@@Production")
                {
                    extractedType = typeof(Production);
                    supervisionCategory = SupervisionCategory.InboundsProduction;
                    supervionModelObjectsCollection = this.m_SupervisionModelObjectCollections[supervisionCategory];
                    previousValue = supervionModelObjectsCollection[extractedId];
                    return true;
                }
            }

            // Outbound sources also support contact list info and remarks.
            if (splittedKey[0].StartsWith("Outbound_"))
            {
                sourceIdentifier = splittedKey[0].Substring("Outbound_".Length);
                extractedId = sourceIdentifier;

                if (splittedKey[1] == "@@Parameters")
                {
                    extractedType = typeof(Outbound);
                    supervisionCategory = SupervisionCategory.Outbounds;
                    supervionModelObjectsCollection = this.m_SupervisionModelObjectCollections[supervisionCategory];
                    previousValue = supervionModelObjectsCollection[extractedId];
                    return true;
                }
                else if (splittedKey[1] == "@@RealTime")
                {
                    extractedType = typeof(OutboundRealTime);
                    supervisionCategory = SupervisionCategory.OutboundsRealTime;
                    supervionModelObjectsCollection = this.m_SupervisionModelObjectCollections[supervisionCategory];
                    previousValue = supervionModelObjectsCollection[extractedId];
                    return true;
                }
                else if (splittedKey[1] == "@@History")
                {
                    extractedType = typeof(OutboundHistory);
                    supervisionCategory = SupervisionCategory.OutboundsHistory;
                    supervionModelObjectsCollection = this.m_SupervisionModelObjectCollections[supervisionCategory];
                    previousValue = supervionModelObjectsCollection[extractedId];
                    return true;
                }
                else if (splittedKey[1] == "@@Production")
                {
                    extractedType = typeof(Production);
                    supervisionCategory = SupervisionCategory.OutboundsProduction;
                    supervionModelObjectsCollection = this.m_SupervisionModelObjectCollections[supervisionCategory];
                    previousValue = supervionModelObjectsCollection[extractedId];
                    return true;
                }
                else if (splittedKey[1] == "@@ContactListInfo")
                {
                    extractedType = typeof(ContactListInfo);
                    supervisionCategory = SupervisionCategory.OutboundsContactListInfo;
                    supervionModelObjectsCollection = this.m_SupervisionModelObjectCollections[supervisionCategory];
                    previousValue = supervionModelObjectsCollection[extractedId];
                    return true;
                }
                else if (splittedKey[1] == "@@Remarks")
                {
                    extractedType = typeof(OutboundRemark);
                    supervisionCategory = SupervisionCategory.OutboundsRemarks;
                    supervionModelObjectsCollection = this.m_SupervisionModelObjectCollections[supervisionCategory];
                    previousValue = supervionModelObjectsCollection[extractedId];
                    return true;
                }
            }

            // Queues have no production category.
            if (splittedKey[0].StartsWith("Queue_"))
            {
                sourceIdentifier = splittedKey[0].Substring("Queue_".Length);
                extractedId = sourceIdentifier;

                if (splittedKey[1] == "@@Parameters")
                {
                    extractedType = typeof(Queue);
                    supervisionCategory = SupervisionCategory.Queues;
                    supervionModelObjectsCollection = this.m_SupervisionModelObjectCollections[supervisionCategory];
                    previousValue = supervionModelObjectsCollection[extractedId];
                    return true;
                }
                else if (splittedKey[1] == "@@RealTime")
                {
                    extractedType = typeof(QueueRealTime);
                    supervisionCategory = SupervisionCategory.QueuesRealTime;
                    supervionModelObjectsCollection = this.m_SupervisionModelObjectCollections[supervisionCategory];
                    previousValue = supervionModelObjectsCollection[extractedId];
                    return true;
                }
                else if (splittedKey[1] == "@@History")
                {
                    extractedType = typeof(QueueHistory);
                    supervisionCategory = SupervisionCategory.QueuesHistory;
                    supervionModelObjectsCollection = this.m_SupervisionModelObjectCollections[supervisionCategory];
                    previousValue = supervionModelObjectsCollection[extractedId];
                    return true;
                }
            }

            // Campaigns have only parameters, production and contact list info.
            if (splittedKey[0].StartsWith("Campaign_"))
            {
                sourceIdentifier = splittedKey[0].Substring("Campaign_".Length);
                extractedId = sourceIdentifier;

                if (splittedKey[1] == "@@Parameters")
                {
                    extractedType = typeof(Campaign);
                    supervisionCategory = SupervisionCategory.Campaigns;
                    supervionModelObjectsCollection = this.m_SupervisionModelObjectCollections[supervisionCategory];
                    previousValue = supervionModelObjectsCollection[extractedId];
                    return true;
                }
                else if (splittedKey[1] == "@@Production")
                {
                    extractedType = typeof(Production);
                    supervisionCategory = SupervisionCategory.CampaignsProduction;
                    supervionModelObjectsCollection = this.m_SupervisionModelObjectCollections[supervisionCategory];
                    previousValue = supervionModelObjectsCollection[extractedId];
                    return true;
                }
                else if (splittedKey[1] == "@@ContactListInfo")
                {
                    extractedType = typeof(ContactListInfo);
                    supervisionCategory = SupervisionCategory.CampaignsContactListInfo;
                    supervionModelObjectsCollection = this.m_SupervisionModelObjectCollections[supervisionCategory];
                    previousValue = supervionModelObjectsCollection[extractedId];
                    return true;
                }
            }

            // Reached when no prefix matches or the data key is not handled for that prefix.
            return false;
        }

        /// <summary>
        /// To be sure the database has the proper model.
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="tableName"></param>
        /// <param name="supervisionModelObjectType"></param>
        private void CheckTable(SqlConnection connection, string tableName, Type supervisionModelObjectType)
        {
            // Brings the table for one category in line with the model type: it creates the table
            // if missing, or else empties it and adds or alters columns whose SQL type differs.
            // Columns in the table that the model lacks are left in place.
            var ensureActivityCommand = connection.CreateCommand();
            // OBJECT_ID with type 'U' returns NULL when no user table has that name.
            ensureActivityCommand.CommandText = string.Format("SELECT OBJECT_ID('{0}', 'U')", tableName);
            ensureActivityCommand.CommandType = CommandType.Text;

            object tableExists = ensureActivityCommand.ExecuteScalar();
            ensureActivityCommand.Dispose();

            // The new table holds an Id column plus one nullable column per DataMember property of
            // a supported type.
            if (tableExists == null || tableExists == DBNull.Value)
            {
                ensureActivityCommand = connection.CreateCommand();
                
                // Column definitions for CREATE TABLE, joined with commas below.
                List<string> columnsWihType = new List<string>();

                var properties = supervisionModelObjectType.GetProperties();
                foreach (var p in properties)
                {
                    if (p.GetCustomAttribute(typeof(DataMemberAttribute)) is DataMemberAttribute)
                    {
                        if (p.PropertyType == typeof(string))
                        {
                            var attributes = p.GetCustomAttribute(typeof(StringLengthAttribute)) as StringLengthAttribute;
                            if (attributes != null)
                            {
                                // A length of exactly 32 is mapped to the same char(32)
                                // binary-collated type as the Id key.
                                if (attributes.MaximumLength == 32)
                                {
                                    columnsWihType.Add($"[{p.Name}] [char](32) COLLATE Latin1_General_BIN NULL");
                                }
                                else
                                {
                                    columnsWihType.Add($"[{p.Name}] [nvarchar]({attributes.MaximumLength}) NULL");
                                }
                            }
                            else
                            {
                                // A string with no StringLength gets nvarchar(max).
                                columnsWihType.Add($"[{p.Name}] [nvarchar](max) NULL");
                            }

                        }
                        else if (p.PropertyType == typeof(int))
                        {
                            columnsWihType.Add($"[{p.Name}] [int] NULL");
                        }
                        else if (p.PropertyType == typeof(float))
                        {
                            columnsWihType.Add($"[{p.Name}] [float] NULL");
                        }
                        else if (p.PropertyType == typeof(bool))
                        {
                            columnsWihType.Add($"[{p.Name}] [bit] NULL");
                        }
                        else if (p.PropertyType == typeof(TimeSpan))
                        {
                            // TimeSpan is stored as an int of whole seconds, matching the
                            // conversion in InsertOrUpdate.
                            columnsWihType.Add($"[{p.Name}] [int] NULL");
                        }
                        else if (p.PropertyType == typeof(DateTime?))
                        {
                            columnsWihType.Add($"[{p.Name}] [datetime] NULL");
                        }
                        else if (p.PropertyType == typeof(string[]))
                        {

                        }
                    }

                }

                // Id is a char(32) clustered primary key with binary collation, so id comparisons
                // are case sensitive.
                ensureActivityCommand.CommandText = $@"CREATE TABLE [dbo].[{tableName}] ([Id] [char](32) COLLATE Latin1_General_BIN NOT NULL, {string.Join(",", columnsWihType)}, CONSTRAINT [PK_{tableName}] PRIMARY KEY CLUSTERED ([Id] ASC))";

                ensureActivityCommand.CommandType = CommandType.Text;

                Monitoring.Log(ensureActivityCommand.CommandText, "Supervision");

                ensureActivityCommand.ExecuteNonQuery();

                // Data collectors may insert, controllers get full rights and viewers may read;
                // these roles are the ones DataManager.CreateDefaultRoles sets up in Load.
                DataManager.GrantPermissions(connection, tableName, DbRole.DbDataCollector, DbPermission.Insert);
                DataManager.GrantPermissions(connection, tableName, DbRole.DbController, DbPermission.Full);
                DataManager.GrantPermissions(connection, tableName, DbRole.DbViewer, DbPermission.Read);
                ensureActivityCommand.Dispose();
            }
            else
            {
                // Empty the table.
                ensureActivityCommand = connection.CreateCommand();

                // Every existing row is removed at load, so the table starts as empty as the
                // in-memory caches and the first sync inserts full rows.
                ensureActivityCommand.CommandText = $@"DELETE FROM [dbo].[{tableName}]";
                ensureActivityCommand.CommandType = CommandType.Text;

                Monitoring.Log(ensureActivityCommand.CommandText, "Supervision");
                ensureActivityCommand.ExecuteNonQuery();
                ensureActivityCommand.Dispose();

                // Reads the name, type name, precision and collation of each existing column from
                // the legacy system views.
                var adapter = new SqlDataAdapter(String.Format("select sc.name [ColumnName], st.name [Type], sc.prec [Length], sc.collation [Collation] from sysobjects so inner join syscolumns sc on so.Id = sc.Id inner join systypes st on sc.xtype = st.xusertype where so.name = '{0}' and so.xtype = 'U'", tableName), connection);
                var beDataSet = new DataSet();
                adapter.Fill(beDataSet, "Columns");

                // Validate the current columns.
                var properties = supervisionModelObjectType.GetProperties();
                foreach (var p in properties)
                {
                    string sqlCommand = null;

                    if (p.GetCustomAttribute(typeof(DataMemberAttribute)) is DataMemberAttribute)
                    {
                        // Looks for the column whose name matches the property name.
                        var rows = beDataSet.Tables[0].Select(string.Format("ColumnName='{0}'", p.Name));
                        // A missing column is added with the same type rules as CREATE TABLE.
                        if (rows.Length < 1)
                        {
                            // We need to add the row.
                            if (p.PropertyType == typeof(string))
                            {
                                var attributes = p.GetCustomAttribute(typeof(StringLengthAttribute)) as StringLengthAttribute;
                                if (attributes != null)
                                {
                                    if (attributes.MaximumLength == 32)
                                    {
                                        sqlCommand = string.Format(@"ALTER TABLE [{0}] ADD [{1}] [char](32) COLLATE Latin1_General_BIN NULL", tableName, p.Name);
                                    }
                                    else
                                    {
                                        sqlCommand = string.Format(@"ALTER TABLE [{0}] ADD [{1}] [nvarchar]({2}) NULL", tableName, p.Name, attributes.MaximumLength);
                                    }
                                }
                                else
                                {
                                    sqlCommand = string.Format(@"ALTER TABLE [{0}] ADD [{1}] [nvarchar](max) NULL", tableName, p.Name);
                                }
                            }
                            else if (p.PropertyType == typeof(int))
                            {
                                sqlCommand = string.Format(@"ALTER TABLE [{0}] ADD [{1}] [int] NULL", tableName, p.Name);
                            }
                            else if (p.PropertyType == typeof(float))
                            {
                                sqlCommand = string.Format(@"ALTER TABLE [{0}] ADD [{1}] [float] NULL", tableName, p.Name);
                            }
                            else if (p.PropertyType == typeof(bool))
                            {
                                sqlCommand = string.Format(@"ALTER TABLE [{0}] ADD [{1}] [bit] NULL", tableName, p.Name);
                            }
                            else if (p.PropertyType == typeof(TimeSpan))
                            {
                                sqlCommand = string.Format(@"ALTER TABLE [{0}] ADD [{1}] [int] NULL", tableName, p.Name);
                            }
                            else if (p.PropertyType == typeof(DateTime?))
                            {
                                sqlCommand = string.Format(@"ALTER TABLE [{0}] ADD [{1}] [datetime] NULL", tableName, p.Name);

                            }
                            else if (p.PropertyType == typeof(string[]))
                            {
                                // Ici, par contre, keep in mind qu'il n'y a pas d'alter table.
                            }
                        }
                        else
                        {
                            if (p.PropertyType == typeof(string))
                            {

                                var attributes = p.GetCustomAttribute(typeof(StringLengthAttribute)) as StringLengthAttribute;
                                if (attributes != null)
                                {
                                    if (attributes.MaximumLength == 32)
                                    {
                                        // A 32-length string column is rebuilt unless it is
                                        // already char(32) with Latin1_General_BIN collation.
                                        if ((string)rows[0]["Type"] != "char" || (short)rows[0]["Length"] != 32 || (string)rows[0]["Collation"] != "Latin1_General_BIN")
                                        {
                                            sqlCommand = string.Format(@"ALTER TABLE [{0}] ALTER COLUMN [{1}] [char](32) COLLATE Latin1_General_BIN NULL", tableName, p.Name);
                                        }
                                    }
                                    else
                                    {
                                        if ((string)rows[0]["Type"] != "nvarchar" || (short)rows[0]["Length"] != attributes.MaximumLength)
                                        {
                                            sqlCommand = string.Format(@"ALTER TABLE [{0}] ALTER COLUMN [{1}] [nvarchar]({2}) NULL", tableName, p.Name, attributes.MaximumLength);
                                        }
                                    }
                                }
                                else
                                {
                                    // The code treats a stored Length of -1 as the mark of an
                                    // nvarchar(max) column.
                                    if ((string)rows[0]["Type"] != "nvarchar" || (short)rows[0]["Length"] != -1)
                                    {
                                        sqlCommand = string.Format(@"ALTER TABLE [{0}] ALTER COLUMN [{1}] [nvarchar](max) NULL", tableName, p.Name);
                                    }
                                }

                            }
                            else if (p.PropertyType == typeof(int))
                            {
                                if ((string)rows[0]["Type"] != "int")
                                {
                                    sqlCommand = string.Format(@"ALTER TABLE [{0}] ALTER COLUMN [{1}] [int] NULL", tableName, p.Name);
                                }
                            }
                            else if (p.PropertyType == typeof(float))
                            {
                                if ((string)rows[0]["Type"] != "float")
                                {
                                    sqlCommand = string.Format(@"ALTER TABLE [{0}] ALTER COLUMN [{1}] [float] NULL", tableName, p.Name);
                                }
                            }
                            else if (p.PropertyType == typeof(bool))
                            {
                                if ((string)rows[0]["Type"] != "bit")
                                {
                                    sqlCommand = string.Format(@"ALTER TABLE [{0}] ALTER COLUMN [{1}] [bit] NULL", tableName, p.Name);
                                }
                            }
                            else if (p.PropertyType == typeof(TimeSpan))
                            {
                                if ((string)rows[0]["Type"] != "int")
                                {
                                    sqlCommand = string.Format(@"ALTER TABLE [{0}] ALTER COLUMN [{1}] [int] NULL", tableName, p.Name);
                                }
                            }
                            else if (p.PropertyType == typeof(DateTime?))
                            {
                                if ((string)rows[0]["Type"] != "datetime")
                                {
                                    sqlCommand = string.Format(@"ALTER TABLE [{0}] ALTER COLUMN [{1}] [datetime] NULL", tableName, p.Name);
                                }
                            }
                            else if (p.PropertyType == typeof(string[]))
                            {
                                // Ici, par contre, keep in mind qu'il n'y a pas d'alter table.   
                            }
                        }

                        // At most one ALTER per property, run right away and logged first.
                        if (sqlCommand != null)
                        {
                            ensureActivityCommand = connection.CreateCommand();

                            ensureActivityCommand.CommandText = sqlCommand;
                            ensureActivityCommand.CommandType = CommandType.Text;

                            Monitoring.Log(ensureActivityCommand.CommandText, "Supervision");
                            ensureActivityCommand.ExecuteNonQuery();
                            ensureActivityCommand.Dispose();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes one row with a single parameterized IF EXISTS UPDATE ELSE INSERT statement on the
        /// given connection, opening and closing it around the call. Column names come from the
        /// keys of toInsert and table names from the category, and both are bracket-quoted as they
        /// are. Errors are logged and not thrown back.
        /// </summary>
        private void InsertOrUpdate(SqlConnection connection, string tableName, string id, Dictionary<string, Object> toInsert)
        {
            try
            {
                connection.MonitorConnection();
                connection.Open();

                var sqlCommand = connection.CreateCommand();
                var columNamesInsertPart = new List<string>();
                var paramNamesInsertPart = new List<string>();
                var columNamesUpdatePart = new List<string>();

                // Id is always the first insert column and is bound once; the UPDATE uses it only
                // in its WHERE clause.
                columNamesInsertPart.Add("[Id]");
                paramNamesInsertPart.Add("@Id");
                sqlCommand.Parameters.AddWithValue("@Id", id);

                foreach (var keyValue in toInsert)
                {
                    columNamesInsertPart.Add($"[{keyValue.Key}]");
                    paramNamesInsertPart.Add($"@{keyValue.Key}");
                    columNamesUpdatePart.Add($"[{keyValue.Key}]=@{keyValue.Key}");

                    // A null value becomes DBNull so the column is set to SQL NULL.
                    if (keyValue.Value == null)
                    {
                        sqlCommand.Parameters.AddWithValue($"@{keyValue.Key}", DBNull.Value);
                    }
                    else if (keyValue.Value is TimeSpan)
                    {
                        // For example a TimeSpan of 90.5 seconds is bound as 90.
                        var val = (TimeSpan)keyValue.Value;
                        sqlCommand.Parameters.AddWithValue($"@{keyValue.Key}", (int)val.TotalSeconds);
                    }
                    else
                    {
                        sqlCommand.Parameters.AddWithValue($"@{keyValue.Key}", keyValue.Value);
                    }
                }

                // For keys Name and Count it yields UPDATE ... SET [Name]=@Name,[Count]=@Count
                // WHERE [Id]=@Id, or else INSERT ([Id],[Name],[Count]) VALUES (@Id,@Name,@Count).
                // On insert, columns not listed stay NULL.
                sqlCommand.CommandText = $@"IF EXISTS(SELECT * FROM [{tableName}] WHERE [Id]=@Id) UPDATE [{tableName}] SET {string.Join(",", columNamesUpdatePart)} WHERE [Id]=@Id ELSE INSERT INTO [{tableName}] ({string.Join(",", columNamesInsertPart)}) VALUES ({string.Join(",", paramNamesInsertPart)})";
                sqlCommand.CommandType = CommandType.Text;

                sqlCommand.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                // The caller is not told about the failure, and the loop goes on with the next
                // item.
                Monitoring.Log(ex);
            }
            finally
            {
                // Closed even after a failure, so the next Delete or InsertOrUpdate can open the
                // same connection object again.
                connection.Close();
            }

        }

        /// <summary>
        /// Removes the row for one id if it exists, with the same open, log and close handling as
        /// InsertOrUpdate.
        /// </summary>
        private void Delete(SqlConnection connection, string tableName, string id)
        {
            try
            {
                connection.MonitorConnection();
                connection.Open();

                var sqlCommand = connection.CreateCommand();
                sqlCommand.Parameters.AddWithValue("@Id", id);

                // The IF EXISTS guard makes deleting an id with no row a no-op.
                sqlCommand.CommandText = $@"IF EXISTS(SELECT * FROM [{tableName}] WHERE [Id]=@Id) DELETE FROM [{tableName}] WHERE [Id]=@Id";
                sqlCommand.CommandType = CommandType.Text;
                sqlCommand.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Monitoring.Log(ex);
            }
            finally
            {
                connection.Close();
            }
        }
#endregion
    }
}
