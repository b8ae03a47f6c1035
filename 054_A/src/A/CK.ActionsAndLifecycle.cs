/*
 * Records and deletes appointments through stored procedures, loads agenda links from settings,
 * starts the application, and resolves and authorizes HTTP credentials. A request's data is read
 * from this.agendaManagerInfo. Its URL command values become procedure parameters on a connection
 * built from this.connectionProperties, and every error becomes the text built by FailureText.
 * Load attaches OnSettingsChanged and runs it once; that handler sets connectionProperties,
 * filesRoot, filesPrefix, _admin and the agendaLinks dictionary. Start then depends on _admin and
 * connectionProperties, and GetCredential and Authorize read _admin's members.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Admin;
using ZalriRex.Dispatcher;
using ZalriRex.ApplicationServer.Configuration;
using System.Net;
using ZalriRex.Data;
using System.Data;
using System.Data.SqlClient;
using ZalriRex.AgendaServer;
using Belnolia.Agenda;
using Belnolia.Applications.AgentExtensions;

namespace A
{
    partial class CK : BaseApplication, ILegacyAuthorization
    {
        #region Various requests

        /// <summary>
        /// Saves one appointment when the enabling URL command parses as true. With an appointment
        /// id in the request it runs one stored procedure for AppointmentIds[0]; without one it
        /// runs another with a freshly generated id. Start and end come from millisecond counts
        /// since 1970-01-01, and the description is assembled from several optional URL commands.
        /// The result is JoinedAppointmentIds() on success, or the FailureText result for a missing
        /// value or any exception.
        /// </summary>
        private string StoreRequestedAppointment()
        {
            // Stays null until the command is about to run, so every early return reaches the
            // finally block with no connection.
            SqlConnection connection = null;
            string source = "ZQTNWKHRXMLPVDB";
            bool hasAppointment = false;
            // Base for both timestamps: a command value of "1000" becomes 1970-01-01 00:00:01, and
            // "0" is the epoch itself.
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            try
            {
                // enabled stays false when the key is missing or does not parse. In that case
                // nothing is written and JoinedAppointmentIds() still reports success.
                bool enabled = false;
                if (this.agendaManagerInfo.System.UrlCommands.ContainsKey("OGLBLIQKNZGGJFTMAJGBKUDMHOAQ"))
                    bool.TryParse(this.agendaManagerInfo.System.UrlCommands["OGLBLIQKNZGGJFTMAJGBKUDMHOAQ"], out enabled);
                if (enabled == true)
                {
                    // Only the first id is used below; any further ids in the array are ignored by
                    // this method.
                    if (this.agendaManagerInfo.System.AppointmentIds.Length != 0)
                    {
                        hasAppointment = true;
                    }
                    // MinValue marks "not set"; the check after the parse returns a failure if the
                    // value is still MinValue.
                    DateTime start = DateTime.MinValue;
                    try
                    {
                        if (this.agendaManagerInfo.System.UrlCommands.ContainsKey("TKMLNJGFPXOXTAULGSCASHPCC"))
                        {
                            // double.Parse throws on text that is not a number, and
                            // AddMilliseconds throws when the result falls outside the DateTime
                            // range. Both are caught below and returned as failure text.
                            start = epoch.AddMilliseconds(double.Parse(this.agendaManagerInfo.System.UrlCommands["TKMLNJGFPXOXTAULGSCASHPCC"]));
                            if (start == DateTime.MinValue)
                            {
                                return FailureText("OUTBAKYPBADZHSYNNISODMAAVSMQ", source, "");
                            }
                        }
                        else
                        {
                            // A missing start value is a failure here, unlike the optional
                            // description values further down.
                            return FailureText("IOLZMLPTMQEVZAD", source, "");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Logs the exception and returns it as the detail, so the caller sees the
                        // parse error in the failure text.
                        Monitoring.Log("PMRQCLYMKNKORPWAUTJVWKVMWCWQ" + ex.ToString());
                        return FailureText("EMIIKZNBYFRZMBW", source, ex.ToString());
                    }
                    DateTime end = DateTime.MinValue;
                    try
                    {
                        if (this.agendaManagerInfo.System.UrlCommands.ContainsKey("GKTUNODKSIIBXCB"))
                        {
                            // The key checked just above must be present before this line reads a
                            // value; if the value read here is absent, the indexer throws and the
                            // catch below returns the failure text.
                            end = epoch.AddMilliseconds(double.Parse(this.agendaManagerInfo.System.UrlCommands["ODKHCRNISZINKYZZ"]));
                            if (end == DateTime.MinValue)
                            {
                                return FailureText("OUTBAKYPBADZHSYNNISODMAAVSMQ", source, "");
                            }
                        }
                        else
                        {
                            return FailureText("TZPRSQBNNIXEBAY", source, "");
                        }
                    }
                    catch (Exception ex)
                    {
                        Monitoring.Log("WIUNIXFPPIIKCBWMLYAHSRWQVQYT" + ex.ToString());
                        return FailureText("EMIIKZNBYFRZMBW", source, ex.ToString());
                    }
                    // Each optional value is followed by a fixed separator, and a missing value
                    // still adds its separator. The fields therefore keep their positions: with
                    // only the first value "A" present, the result is "A" followed by one first
                    // separator and four of the second separator.
                    string description = string.Empty;
                    if (this.agendaManagerInfo.System.UrlCommands.ContainsKey("BJOEQIUCUAMPUGNTWZMATPCA"))
                    {
                        description = description + this.agendaManagerInfo.System.UrlCommands["BJOEQIUCUAMPUGNTWZMATPCA"] + "THSVFHCSNFDWPBE";
                    }
                    else
                    {
                        description += "THSVFHCSNFDWPBE";
                    }
                    if (this.agendaManagerInfo.System.UrlCommands.ContainsKey("TTSSNVDQFMOGHGOJHXCGLYU"))
                    {
                        description = description + this.agendaManagerInfo.System.UrlCommands["TTSSNVDQFMOGHGOJHXCGLYU"] + "LOOOQHWCRSMETCX";
                    }
                    else
                    {
                        description += "LOOOQHWCRSMETCX";
                    }
                    if (this.agendaManagerInfo.System.UrlCommands.ContainsKey("KEORVOXSGPNRLKXS"))
                    {
                        description = description + this.agendaManagerInfo.System.UrlCommands["KEORVOXSGPNRLKXS"] + "LOOOQHWCRSMETCX";
                    }
                    else
                    {
                        description += "LOOOQHWCRSMETCX";
                    }
                    if (this.agendaManagerInfo.System.UrlCommands.ContainsKey("GZMFMVJWKHDMYJVT"))
                    {
                        description = description + this.agendaManagerInfo.System.UrlCommands["GZMFMVJWKHDMYJVT"] + "LOOOQHWCRSMETCX";
                    }
                    else
                    {
                        description += "LOOOQHWCRSMETCX";
                    }
                    if (this.agendaManagerInfo.System.UrlCommands.ContainsKey("BJOEQIUCUAMPUGNTWZMATPCA"))
                    {
                        description = description + this.agendaManagerInfo.System.UrlCommands["BJOEQIUCUAMPUGNTWZMATPCA"] + "LOOOQHWCRSMETCX";
                    }
                    else
                    {
                        description += "LOOOQHWCRSMETCX";
                    }
                    // The last value gets no trailing separator, and nothing is added when it is
                    // absent.
                    if (this.agendaManagerInfo.System.UrlCommands.ContainsKey("WAZWLGFJRMPTLXYB"))
                    {
                        description += this.agendaManagerInfo.System.UrlCommands["WAZWLGFJRMPTLXYB"];
                    }
                    // Context and Member are checked only after parsing, so a bad date is reported
                    // before a missing context or member.
                    if (this.agendaManagerInfo.Context == null)
                    {
                        return FailureText("QVNXKNOMXEXC", source, "");
                    }
                    if (this.agendaManagerInfo.Member == null)
                    {
                        return FailureText("HZXQLTCZJNTZ", source, "");
                    }
                    // The connection is opened without a catalog and then switched to the catalog
                    // of this context, so each context's id selects its own database.
                    connection = this.connectionProperties.CreateConnectionNoInitialCatalog(this.agendaManagerInfo.Context.Id);
                    connection.MonitorConnection();
                    connection.Open();
                    connection.ChangeDatabase(this.connectionProperties.GetInitialCatalog(this.agendaManagerInfo.Context.Id));
                    SqlCommand command = connection.CreateCommand();
                    command.CommandType = CommandType.StoredProcedure;
                    // The generated id below uses the "N" format: 32 hex digits with no hyphens or
                    // braces.
                    if (hasAppointment)
                    {
                        command.CommandText = "WJTHFLSZJWPSVLVYSELGLKZDNSRPYZHWCBLQNZSZRGCCRGUTOQHNAELPZXGWSRL";
                        command.Parameters.AddWithValue("WIEIJBZIBEQHBBV", this.agendaManagerInfo.System.AppointmentIds[0]);
                    }
                    else
                    {
                        command.CommandText = "MCMAQRYOIHWKJJDKNZBQCJMILSXFSORZFENBISZEKLYKDSWIUQBPGDNLUUSOUMYB";
                        command.Parameters.AddWithValue("WIEIJBZIBEQHBBV", Guid.NewGuid().ToString("N"));
                    }
                    command.Parameters.AddWithValue("AQYUOSHKYILWKXRWKDIQSKAZWKSRFHANRLQSQACONDS", this.agendaManagerInfo.Context.Id);
                    command.Parameters.AddWithValue("GGJATOGIKIUMVUYCVCFVEJQMXAPOLIJCB", this.agendaManagerInfo.Member.Id);
                    command.Parameters.AddWithValue("FECRXBZCCZRCGAEMOQHXDUEEDBRPRLDEI", start);
                    command.Parameters.AddWithValue("XBUGQEWEPFMMDHXVXBMFCLRQKPSPZYOR", end);
                    // Same URL command that also starts the description, passed on its own, or an
                    // empty string when absent.
                    command.Parameters.AddWithValue("VLSJFGZTPVMAEETCYPMZIQEDPEARHDAN", this.agendaManagerInfo.System.UrlCommands.ContainsKey("BJOEQIUCUAMPUGNTWZMATPCA") ? this.agendaManagerInfo.System.UrlCommands["BJOEQIUCUAMPUGNTWZMATPCA"] : "");
                    command.Parameters.AddWithValue("FMNHCFUBHMRKUBIQJYJVSNLKVXFXCRNV", description);
                    // The row count is not checked; only an exception turns this into a failure.
                    command.ExecuteNonQuery();
                }
                // Reached both after a write and when the feature is disabled, so the caller gets
                // the same kind of result in both cases.
                return JoinedAppointmentIds();
            }
            catch (Exception ex)
            {
                Monitoring.Log("MGPJPGQIKORRVVFYUMLTLUIGMOPWCC" + ex);
                // Catches failures from opening the connection, switching the database or running
                // the procedure. The full exception text becomes the detail.
                return FailureText("JPKUGQRKEFATRTT", source, ex.ToString());
            }
            finally
            {
                // Close runs even when connection is still null; any exception thrown here is
                // discarded, so it cannot replace the value already being returned.
                try
                {
                    connection.Close();
                }
                catch
                {                    
                }
            }
        }

        /// <summary>
        /// Deletes the request's appointments with one stored procedure call when the same enabling
        /// URL command parses as true. Unlike StoreRequestedAppointment, an empty AppointmentIds
        /// array is a failure here. No dates or description are needed.
        /// </summary>
        private string DeleteRequestedAppointments()
        {
            SqlConnection connection = null;
            string source = "KWRNTHQZMXDLPVB";
            try
            {
                bool enabled = false;
                if (this.agendaManagerInfo.System.UrlCommands.ContainsKey("OGLBLIQKNZGGJFTMAJGBKUDMHOAQ"))
                    bool.TryParse(this.agendaManagerInfo.System.UrlCommands["OGLBLIQKNZGGJFTMAJGBKUDMHOAQ"], out enabled);
                if (enabled == true)
                {
                    if (this.agendaManagerInfo.System.AppointmentIds.Length == 0)
                    {
                        return FailureText("DEEEMFDLHWFQJKNNOHEFJK", source, "");
                    }
                    if (this.agendaManagerInfo.Context == null)
                    {
                        return FailureText("QVNXKNOMXEXC", source, "");
                    }
                    if (this.agendaManagerInfo.Member == null)
                    {
                        return FailureText("HZXQLTCZJNTZ", source, "");
                    }
                    // Opens the connection the same way as StoreRequestedAppointment: no initial
                    // catalog, then the context's catalog.
                    connection = this.connectionProperties.CreateConnectionNoInitialCatalog(this.agendaManagerInfo.Context.Id);
                    connection.MonitorConnection();
                    connection.Open();
                    connection.ChangeDatabase(this.connectionProperties.GetInitialCatalog(this.agendaManagerInfo.Context.Id));
                    SqlCommand command = connection.CreateCommand();
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "ODROWSIMDJQCOSISFXILQSDHDIKEHWSFNWWINJJPJWCFGLNFXHJWNVDXSCVXSFF";
                    // All ids go into one parameter, joined by this.listSeparator. With a single id the value
                    // is just that id, with no separator.
                    command.Parameters.AddWithValue("WIEIJBZIBEQHBBV", string.Join(this.listSeparator.ToString(), this.agendaManagerInfo.System.AppointmentIds));
                    command.ExecuteNonQuery();
                }
                // Also returned when the feature is disabled, without touching the database.
                return JoinedAppointmentIds();
            }
            catch (Exception ex)
            {
                Monitoring.Log("UODPZKYPGPVIIRVEBVAUIZLPSCXE" + ex);
                return FailureText("JPKUGQRKEFATRTT", source, ex.ToString());
            }
            finally
            {
                try
                {
                    connection.Close();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Builds the failure text returned to the caller. It reads this.agendaManagerInfo.System and
        /// this.agendaManagerInfo.User.Name unguarded, so both must be non-null or this method itself throws inside
        /// a catch.
        /// </summary>
        private string FailureText(string message, string source, string detail)
        {
            // Each AppendLine adds a fixed label plus a newline, and each AppendFormat adds a
            // value with no newline. Each value therefore sits on the same line as the label that
            // follows it.
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("PBXWQKCNDLRTMVZ");
            builder.AppendLine("HGTYLKQWMZNRBVX");
            builder.AppendLine("SRVWNQKZTPYDJHC");
            builder.AppendFormat("{0}", message);
            builder.AppendLine("TQLMZRKWXNDHBVP");
            builder.AppendFormat("{0}", source);
            builder.AppendLine("JMDKXRWQZTNLBVH");
            // Every double space in the detail becomes a CRLF, so "a  b" is written as "a", a line
            // break, "b". Detail must not be null; callers pass "" or ex.ToString().
            builder.AppendFormat("{0}", detail.Replace("  ", "\r\n"));
            builder.AppendLine("WZKHQRXMTLNDBPV");
            // A null Context or Member is written as null, which AppendFormat renders as an empty
            // string, leaving just the separating space.
            builder.AppendFormat("{0} {1}", this.agendaManagerInfo.Context == null ? null : (object)this.agendaManagerInfo.Context.Description, this.agendaManagerInfo.Context == null ? null : (object)this.agendaManagerInfo.Context.Id);
            builder.AppendLine("NXLQTWKZRMHDVBP");
            builder.AppendFormat("{0} {1}", this.agendaManagerInfo.Member == null ? null : (object)this.agendaManagerInfo.Member.Description, this.agendaManagerInfo.Member == null ? null : (object)this.agendaManagerInfo.Member.Id);
            builder.AppendLine("QRMZXKTWLHNDBVJ");
            // Only the first appointment id is shown, or nothing when the array is empty.
            builder.AppendFormat("{0}", this.agendaManagerInfo.System.AppointmentIds.Length == 0 ? "" : this.agendaManagerInfo.System.AppointmentIds[0]);
            builder.AppendLine("LKWTQZRXMNHDPVB");
            builder.AppendFormat("{0}", this.agendaManagerInfo.User.Name);
            builder.AppendLine("DVZQKRMXTWLHNBP");
            return builder.ToString();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns whatever _admin holds. It is null until OnSettingsChanged or Start has assigned
        /// it.
        /// </summary>
        internal AdminAccess AdminAccess
        {
            get { return this._admin; }
        }

        #endregion

        /// <summary>
        /// Applies HTTP application settings: it rebuilds the database connection properties, the
        /// files root and prefix, and the admin access. It then creates, loads and starts an agenda
        /// link for every setting key that carries the link marker. Settings of any other type are
        /// ignored.
        /// </summary>
        private void OnSettingsChanged(BaseSettings settings)
        {
            if (settings is HttpApplicationSettings)
            {
                HttpApplicationSettings httpSettings = (HttpApplicationSettings)settings;
                // Replaces connectionProperties on every change. If the resulting catalog for a
                // null context is empty, the properties are loaded from a second named source.
                this.connectionProperties = DBConnectionHelper.GetDBConnectionProperties(this.domainSettings, httpSettings, "MNLCOGMLVYQZIRTUZNUNXHFXSRP");
                if (string.IsNullOrEmpty(this.connectionProperties.GetInitialCatalog(null)))
                    this.connectionProperties.Load("KKJREOQDXIUPZIYRHSQSIEYJEQR");
                try
                {
                    // An invalid path is ignored, and this.filesRoot then keeps its previous value.
                    if (httpSettings.Settings["RKITUXTHNTVNVJGSEJA"] != null)
                        this.filesRoot = Path.GetFullPath(httpSettings.Settings["RKITUXTHNTVNVJGSEJA"]);
                }
                catch { ;}
                // Assigned as-is, so a missing setting sets filesPrefix to null.
                this.filesPrefix = httpSettings.Settings["BZAAZQEMGUNFYXU"];
                // When this setting exists, a separate AdminAccess is built from the application
                // definition and started. Otherwise the shared instance registered in the domain
                // is used, which may be null.
                if (httpSettings.Settings["EUWEYSWMYOMVYLVJZPRALW"] != null)
                {
                    Monitoring.Log("JPVDLZNYZVSKKWWDHBJGAOYHRJV", MonitoringLevel.Information);
                    AdminAccess AdminAccess = new AdminAccess(DBConnectionHelper.GetDBConnectionProperties(this.domainSettings, this.applicationDefinition, "EUWEYSWMYOMVYLVJZPRALW"));
                    AdminAccess.Start(true, false);
                    this._admin = AdminAccess;
                }
                else
                {
                    Monitoring.Log("JCHVCWHRBYNZVCAYKADXUSARM", MonitoringLevel.Information);
                    this._admin = this.Domain["OIJTPHJACEJIQFNRYCBN"] as AdminAccess;
                }
                // The lock is held for the whole scan, so other code that locks agendaLinks never
                // sees a link removed but not yet replaced.
                lock (this.agendaLinks)
                {
                    foreach (string key in httpSettings.Settings.AllKeys)
                    {
                        string value = httpSettings.Settings[key];
                        // Case-insensitive search. The type name starts nine characters after the
                        // start of the match and runs to the next ';' or the end of the key. With
                        // a match at index 0 and ';' at index 20, it is Substring(9, 11).
                        int index = key.IndexOf("XXLQYHQGJGXJJTZQTEZVUGPTYDWQJIFNIPYJRDTYSEJAUUWDQUPMNRMUKGIKZP", StringComparison.OrdinalIgnoreCase);
                        if (index >= 0)
                        {
                            string linkName;
                            string typeName;
                            Type linkType = null;
                            int end = key.IndexOf(';', index);
                            if (end >= 0)
                            {
                                typeName = key.Substring(index + 9, (end - (index + 9)));
                            }
                            else
                            {
                                typeName = key.Substring(index + 9);
                            }
                            // The name is searched from the start of the key with the same
                            // nine-character offset and ';' rule. Without it, the type name
                            // doubles as the dictionary key.
                            index = key.IndexOf("SJTRPWXQONSKDREOFDZXUNQOZJXNBFJCVNCAVEEYTHSCPCTGFEWMEGNQJLMPKPL", StringComparison.OrdinalIgnoreCase);
                            if (index >= 0)
                            {
                                end = key.IndexOf(';', index);
                                if (end >= 0)
                                {
                                    linkName = key.Substring(index + 9, (end - (index + 9)));
                                }
                                else
                                {
                                    linkName = key.Substring(index + 9);
                                }
                            }
                            else
                            {
                                linkName = typeName;
                            }
                            try
                            {
                                // An unknown type name gives null and the key is skipped; a
                                // malformed name throws, which is logged and also skips the key.
                                linkType = Type.GetType(typeName);
                            }
                            catch (Exception ex)
                            {
                                Monitoring.Log(ex);
                            }
                            if (linkType != null)
                            {
                                IAgendaLink existingLink = null;
                                IAgendaLink newLink = null;
                                if (this.agendaLinks.ContainsKey(linkName))
                                {
                                    existingLink = this.agendaLinks[linkName];
                                }
                                try
                                {
                                    // A type that cannot be constructed is logged, and a type that
                                    // does not implement IAgendaLink gives null through the as
                                    // cast. Either way the key is skipped.
                                    newLink = Activator.CreateInstance(linkType) as IAgendaLink;
                                }
                                catch (Exception ex)
                                {
                                    Monitoring.Log(ex);
                                }
                                if (newLink != null)
                                {
                                    // The old link under the same name is unloaded and removed
                                    // only after the new one loads its setting value. If loading
                                    // fails, the running link stays in place.
                                    if (newLink.Load(value))
                                    {
                                        if (existingLink != null)
                                        {
                                            try
                                            {
                                                // A failure while unloading is logged and does not
                                                // stop the replacement.
                                                existingLink.Unload();
                                            }
                                            catch (Exception ex)
                                            {
                                                Monitoring.Log(ex);
                                            }
                                            this.agendaLinks.Remove(linkName);
                                        }
                                        // Handlers are attached before Start, so items reported
                                        // during Start are already delivered. All three handlers
                                        // do nothing.
                                        newLink.AgendaItemAdded += this.OnAgendaItemAdded;
                                        newLink.AgendaItemUpdated += this.OnAgendaItemUpdated;
                                        newLink.AgendaItemRemoved += this.OnAgendaItemRemoved;
                                        // If Start returns false the link is not stored; any old
                                        // link under that name has already been removed, so the
                                        // name ends up with no link.
                                        if (newLink.Start())
                                        {
                                            this.agendaLinks.Add(linkName, newLink);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }        
            }
        }

        /// <summary>
        /// Empty handlers for the agenda link events; they only satisfy the subscriptions made in
        /// OnSettingsChanged.
        /// </summary>
        private void OnAgendaItemAdded(IAgendaLink link, Appointment appointment) { }
        private void OnAgendaItemUpdated(IAgendaLink link, Appointment appointment) { }
        private void OnAgendaItemRemoved(IAgendaLink link, Appointment appointment) { }

        /// <summary>
        /// applicationDefinition is set before base.Load because OnSettingsChanged reads it; Load applies the current
        /// settings once, later changes come through the handlers, attached only when the base load succeeds.
        /// </summary>
        public override bool Load(string appID, IApplicationDefinition appDefinition)
        {
            this.applicationDefinition = appDefinition;
            if (base.Load(appID, appDefinition))
            {
                // Only a BaseSettings definition gets the handlers and the first settings pass.
                // OnSettingsChanged further acts only when the definition is an
                // HttpApplicationSettings.
                if (appDefinition is BaseSettings)
                {
                    ((BaseSettings)appDefinition).SettingsAdded += this.OnSettingsChanged;
                    ((BaseSettings)appDefinition).SettingsChanged += this.OnSettingsChanged;
                    ((BaseSettings)appDefinition).SettingsRemoved += this.OnSettingsChanged; 
                    // Runs the handler once by hand, because the subscriptions above only react to
                    // later additions, changes and removals.
                    this.OnSettingsChanged((BaseSettings)appDefinition);
                }
                Monitoring.Log("NAVRYRCWPALOJYP");
                return true;
            }
            return false;
        }

        public override bool Start()
        {
            if (base.Start())
            {
                // The settings handler may already have set _admin. Otherwise the domain instance is
                // used, and Start fails without one.
                if (this._admin == null)
                {
                    Monitoring.Log("JCHVCWHRBYNZVCAYKADXUSARM", MonitoringLevel.Information);
                    this._admin = this.Domain["OIJTPHJACEJIQFNRYCBN"] as AdminAccess;
                }
                if (this._admin == null)
                {
                    Monitoring.Log("QYOHBPMYSQWHKSXMKAOIUIYDCZFBVOODQCZZSUOPGQDOSGIBWJLSKVKHIBYGW");
                    return false;
                }
                // connectionProperties is set by OnSettingsChanged, so Start needs that handler to
                // have run during Load.
                if (!connectionProperties.SeemsValid)
                {
                    Monitoring.Log("BHPVSGPKHYDDUKVZSGGAKOUSXIRZQXNTOOMLZBHZMPRMBMU");
                    return false;
                }
                // The dispatcher client is created with NONE for item types, event types and data
                // mode.
                this.dispatcherClient = new DispatcherClient(this.Domain["KCVRRCIXEHHVJUO"] as IDispatcher, DispatcherItemTypes.NONE, DispatcherEventTypes.NONE, DispatcherDataModes.None);

                // Checked once at start, then again through the two subscriptions below whenever a
                // context is added or updated.
                this.CheckAgendaDatabases();

                this._admin.AppointmentsContextAddedEvent += this.OnAppointmentsContextChanged;
                this._admin.AppointmentsContextUpdatedEvent += this.OnAppointmentsContextChanged;

                // Registering the agent extension functions is optional: a missing or wrong
                // registrar is only logged, and Start still succeeds.
                if (this.Domain["DAGIMPWOGLCFSEPTDKRKW"] != null)
                {
                    Belnolia.Applications.AgentExtensions.IAgentExtensionRegistrar agentExtensionRegistrar = this.Domain["DAGIMPWOGLCFSEPTDKRKW"] as Belnolia.Applications.AgentExtensions.IAgentExtensionRegistrar;
                    if (agentExtensionRegistrar != null)
                    {
                        // Each of the six functions receives this instance and is registered with
                        // the same registrar.
                        ListTimeSlotFunction listTimeSlot = new ListTimeSlotFunction(this);
                        GetMemberAppointmentsFunction getMemberAppointments = new GetMemberAppointmentsFunction(this);
                        BookAppointmentFunction bookAppointment = new BookAppointmentFunction(this);
                        CancelAppointmentFunction cancelAppointment = new CancelAppointmentFunction(this);
                        GetAppointmentFunction getAppointment = new GetAppointmentFunction(this);
                        FindAppointmentsMembersFunction findAppointmentsMembers = new FindAppointmentsMembersFunction(this);

                        agentExtensionRegistrar.RegisterExtensionFunction(listTimeSlot);
                        agentExtensionRegistrar.RegisterExtensionFunction(getMemberAppointments);
                        agentExtensionRegistrar.RegisterExtensionFunction(bookAppointment);
                        agentExtensionRegistrar.RegisterExtensionFunction(cancelAppointment);
                        agentExtensionRegistrar.RegisterExtensionFunction(getAppointment);
                        agentExtensionRegistrar.RegisterExtensionFunction(findAppointmentsMembers);

                        Monitoring.Log("MDDWQEQZQURXTMZCFGFIJLJUIHH" + Environment.NewLine
                                            + "EPENNGKCBMKPJUWXGGVIGDJOPD" + Environment.NewLine
                                            + "ABAAGDBOZAYZBLLYOPTWSCRKXY" + Environment.NewLine
                                            + "XSDRKLDNEIIOOIPSBSPVLIOIFL" + Environment.NewLine,
                                            "XWMJDYECFLPZGMZWKUOLZAAQPCWUG");
                    }
                    else 
                    {
                        Monitoring.Log("XUCVIUKBYRQPIMTROJHHGNYFMPWMCDNLBKEEHQEEKAOPFNAFOCG", "XWMJDYECFLPZGMZWKUOLZAAQPCWUG");
                    }
                }
                else
                {
                    Monitoring.Log("UFZLJHYMFQYLUYKLSFBOWMQVJWJEOSOSSOKTIWNBXMQGBDETCFDSJEXGJUEFLNTVGKCJFRNDIGTNUPISTZOKGVMIIPQOQIUZIPOHAMFFJHFNORYZ", "XWMJDYECFLPZGMZWKUOLZAAQPCWUG");
                }
                Monitoring.Log("JZJCLYDPVHMXQHNCBWXYFCSDLIJFJRVVSSUTGZUKIJXLQPVLNPKUSRBXNBBRTRKSVRGCHQEOHWSGEFGFITZUKHLOIVQFLLNCTENBKATCRLSTFIECVFYLTI");
                // Joins the domain only after admin, connection, dispatcher and event setup have
                // all succeeded.
                this.JoinDomain();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Two overloads, one for the updated event's previous and current contexts and one for the
        /// added event's single context. Both only re-run CheckAgendaDatabases.
        /// </summary>
        private void OnAppointmentsContextChanged(AppointmentsContext previous, AppointmentsContext current) { this.CheckAgendaDatabases(); }
        private void OnAppointmentsContextChanged(AppointmentsContext context) { this.CheckAgendaDatabases(); }

        /// <summary>
        /// Logs only when the base unload succeeds; nothing else is released here.
        /// </summary>
        public override bool Unload()
        {
            if (base.Unload())
            {
                Monitoring.Log("TGKAWFVYPIMTARAKFWXYQTUPNHKGDMOXNXSODUIGJOGXBSPLINZEEFPCYXUMJSZT");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the credential for a user name: first a member whose MailboxId equals it, then
        /// an agent whose Account equals it. Otherwise it returns a fixed fallback name with a
        /// password from settings or a built-in default. userName must be non-null and _admin must
        /// be set.
        /// </summary>
        public NetworkCredential GetCredential(string userName, IHttpSession session)
        {
            AppointmentsMember[] members = this._admin.AppointmentsMembers;
            // Matching uses string.Equals, so it is ordinal and case-sensitive, and the first
            // match wins.
            for (int index = 0; index < members.Length; index++)
            {
                if (userName.Equals(members[index].MailboxId))
                {
                    // A member with no password gets an empty string rather than null.
                    return new NetworkCredential(userName, members[index].Password ?? string.Empty);
                }
            }
            for (int agentIndex = 0; agentIndex < this._admin.Agents.Length; agentIndex++)
            {
                if (userName.Equals(this._admin.Agents[agentIndex].Account))
                {
                    return new NetworkCredential(userName, this._admin.Agents[agentIndex].PassKey);
                }
            }
            // Any unknown user name is answered with the fallback identity, never with null.
            return new NetworkCredential("THSIKXJHCTNZJSYGWXWX", base.Settings["FJPIYERGHUITZHUTGAGOCYTQEKXOTZ"] ?? "YNGSLIVBFNUTCMQGCNEHQM");
        }

        /// <summary>
        /// Decides whether a credential may use the session. A null credential is refused. A
        /// member's mailbox id binds the session to that member. The fixed fallback name sets a
        /// flag in the session. Any other name, including an agent account, returns false.
        /// </summary>
        public bool Authorize(NetworkCredential credential, IHttpSession session)
        {
            if (credential == null)
            {
                return false;
            }
            // The first user name seen is stored and never overwritten, even when this call ends
            // in false.
            if (!session.ContainsKey("TGWLIVPHSTFAFVQIGFPCRWZUVKABZDGF"))
            {
                session.Add("TGWLIVPHSTFAFVQIGFPCRWZUVKABZDGF", credential.UserName);
            }
            AppointmentsMember[] members = this._admin.AppointmentsMembers;
            for (int index = 0; index < members.Length; index++)
            {
                if (credential.UserName.Equals(members[index].MailboxId))
                {
                    // The first matching member is stored in the session; later calls accept only
                    // a member with the same Id.
                    if (!session.ContainsKey("DPARMMRKKDZDBLFTSIGQPLYEXPFHJVHZ"))
                    {
                        session.Add("DPARMMRKKDZDBLFTSIGQPLYEXPFHJVHZ", members[index]);
                    }
                    else if (((AppointmentsMember)session["DPARMMRKKDZDBLFTSIGQPLYEXPFHJVHZ"]).Id != members[index].Id)
                    {
                        // The session already belongs to a different member, so the new member is
                        // refused.
                        return false;
                    }
                    return true;
                }
            }
            // Compared with ==, so only the exact fallback name from GetCredential gets here.
            if (credential.UserName == "THSIKXJHCTNZJSYGWXWX")
            {
                if (!session.ContainsKey("GBRGAQFFNPUJFLASICUDXAJXLWHRDAZR"))
                {
                    session.Add("GBRGAQFFNPUJFLASICUDXAJXLWHRDAZR", true);
                }
                return true;
            }
            // A name that is neither a member mailbox id nor the fallback name ends here.
            return false;
        }
    }
}
