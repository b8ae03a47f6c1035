/*
 * Handles incoming HTTP requests for the agenda application and prepares each appointments
 * context's monitoring database. ProcessRequest picks one of three paths. A bare trailing '?'
 * returns an HTML status dump of the registered agenda links. A request with no query goes through
 * digest authentication before the member page. A query with an "agendaserver" key is routed to
 * the listappointments, listtimeslot or getmemberappointments handlers. CheckMonitoringAddons
 * walks every appointments context, creating the design database, tables, views, permissions and
 * add-on instances, and refills _infoTargets with them. The handlers share _access for lookups,
 * _agendaDb for connections, and the session keys "content" and "challenge" for member state.
 */
using Belnolia.Agenda;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data.SqlClient;
using System.Text;
using System.Collections.Specialized;
using Microsoft.JScript;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Configuration;
using ZalriRex.Admin;
using ZalriRex.Dispatcher;
using ZalriRex.Data;

using ZalriRex.AgendaServer;


namespace A
{
    partial class CK : BaseApplication, ILegacyAuthorization
    {
        #region BaseApplication

        /// <summary>
        /// Entry point for every request. The branch depends first on whether Url.Query is empty
        /// and then on whether the parsed query holds an "agendaserver" key. Each path ends by
        /// sending a response, rejecting the request, or passing it to AppointmentsMemberPage.
        /// </summary>
        public override void ProcessRequest(IHttpRequest request)
        {
            // An empty Url.Query with a '?' past position 0 in the raw URL means the URL ended
            // with a bare '?'. That case gets the diagnostic page; every other query-less request
            // takes the authentication branch.
            if (string.IsNullOrEmpty(request.Url.Query))
            {
                // adding the asm info, to help detecting compile issues, mismatching assemblies, etc.
                if (request.RawURL.IndexOf('?') > 0)
                {
                    // The page lists this class's assembly-qualified name, then each agenda link's
                    // key, its type's assembly-qualified name and the HTML the link writes about
                    // its own status.
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine("<html><body>");
                    sb.AppendFormat("<address>{0}</address>", this.GetType().AssemblyQualifiedName);
                    sb.AppendLine();
                    // _agendaLinks is shared across requests, so it stays locked while its keys
                    // are enumerated and each link dumps its status.
                    lock (_agendaLinks)
                    {
                        foreach (string linkKey in _agendaLinks.Keys)
                        {
                            IAgendaLink anAgendaLink = _agendaLinks[linkKey];
                            sb.AppendLine("<pre>");
                            sb.AppendFormat("{0} \t -- {1}", linkKey, anAgendaLink.GetType().AssemblyQualifiedName);
                            sb.AppendLine();
                            sb.AppendLine("<html><body><pre>");
                            anAgendaLink.DumpHtmlStatus(sb);
                            sb.AppendLine("<hr/>");
                            sb.AppendLine("</pre></body></html>");
                        }
                    }
                    sb.AppendLine("</pre></body></html>");
                    request.Response.SendText(sb.ToString(), "text/html");
                    return;
                }
                else
                {
                    // A missing Authorization header is passed to the validator as null rather
                    // than skipped, so the validator can still produce a challenge string.
                    IHttpHeader header = request.Headers["Authorization"];

                    string authenticate;

                    // On failure the validator fills authenticate with the value for the
                    // WWW-Authenticate header. A non-empty value yields 401 with that header; an
                    // empty one yields a plain 403.
                    if (!LegacyDigestAuthentication.ValidateAuthentication(this as ILegacyAuthorization, request.Session, request.Verb, request.Url.PathAndQuery, header == null ? null : header.Value, out authenticate))
                    {
                        // Dropping the cached member from the session means an earlier
                        // authenticated member is not reused after a failed validation.
                        if (request.Session.ContainsKey("content"))
                        {
                            request.Session.Remove("content");
                        }

                        if (!string.IsNullOrEmpty(authenticate))
                        {
                            request.Response.AddHeader("WWW-Authenticate", authenticate);

                            request.Response.SendError(401);
                        }
                        else
                        {
                            request.Response.SendError(403);
                        }
                    }
                    else
                    {
                        // After authentication the session must hold either a "challenge" marker
                        // or an AppointmentsMember under "content". With neither, the request is
                        // rejected with 403 before the member page is built.
                        bool appointmentsMemberChallenge = false;

                        AppointmentsMember appointmentsMember = null;

                        if (request.Session.ContainsKey("content"))
                        {
                            appointmentsMember = request.Session["content"] as AppointmentsMember;
                        }

                        // The "challenge" key takes precedence. When it is present, the page is
                        // built even if "content" is missing or holds something other than an
                        // AppointmentsMember, in which case the as-cast leaves null.
                        if (request.Session.ContainsKey("challenge"))
                        {
                            appointmentsMemberChallenge = true;
                        }
                        else if (appointmentsMember == null)
                        {
                            request.Reject(403);
                            return;
                        }

                        AppointmentsMemberPage(request, appointmentsMemberChallenge, appointmentsMember, null);
                    }
                }
            }
            else
            {
                // Parses the query by hand. Substring(1) drops the leading '?', splitterAmp
                // separates the pairs, and splitterEqual with a limit of 2 keeps any later '='
                // inside the value. For "?A=x%20y&b", the keys are lowercased to "a" mapped to "x
                // y" and "b" mapped to an empty value.
                string[] args = request.Url.Query.Substring(1).Split(splitterAmp, StringSplitOptions.RemoveEmptyEntries);

                SortedDictionary<string, string> query = new SortedDictionary<string, string>();

                foreach (string arg in args)
                {
                    string[] pair = arg.Split(splitterEqual, 2);

                    if (pair.Length > 1)
                    {
                        // A value that Uri.UnescapeDataString rejects is stored as it arrived. A
                        // key repeated in the query makes both Add calls throw, and that exception
                        // is not caught in this method.
                        try
                        {
                            query.Add(pair[0].ToLowerInvariant(), Uri.UnescapeDataString(pair[1]));
                        }
                        catch
                        {
                            query.Add(pair[0].ToLowerInvariant(), pair[1]);
                        }
                    }
                    else
                    {
                        query.Add(pair[0].ToLowerInvariant(), "");
                    }
                }

                // Stays an empty array unless a POST body is read in the agendaserver branch
                // below.
                string[] contentArguments = new string[0];

                // Without "agendaserver" the query is treated as member page parameters. The same
                // session rules as the query-less branch apply, and the parsed query is passed on
                // to AppointmentsMemberPage.
                if (!query.ContainsKey("agendaserver"))
                {
                    bool appointmentsMemberChallenge = false;

                    AppointmentsMember appointmentsMember = null;

                    if (request.Session.ContainsKey("content"))
                    {
                        appointmentsMember = request.Session["content"] as AppointmentsMember;
                    }

                    if (request.Session.ContainsKey("challenge"))
                    {
                        appointmentsMemberChallenge = true;
                    }
                    else if (appointmentsMember == null)
                    {
                        request.Reject(403);
                        return;
                    }

                    AppointmentsMemberPage(request, appointmentsMemberChallenge, appointmentsMember, query);
                }
                else
                {
                    // The same current time fills Expires and Last-Modified, so every agendaserver
                    // response is already expired when it is sent.
                    DateTime dtNow = DateTime.Now;

                    string lastModified = dtNow.ToString(DebugInfo.DateFormat);

                    // Tous les pages envoyées à Explorer sont temporaires et ne doivent pas etre cachées.
                    request.Response.Headers.Add("Expires", lastModified);
                    request.Response.Headers.Add("Pragma", "No-Cache");
                    request.Response.Headers.Add("Last-Modified", lastModified);

                    // Only POST requests read a body. WaitForCompletion is called with 5000, and
                    // the body is used only when that returns true and RawData is non-null.
                    if (request.Verb.Equals("POST", StringComparison.OrdinalIgnoreCase))
                    {
                        // The body is decoded as UTF-8, trailing CR and LF are trimmed, and it is
                        // split into non-empty lines. For example "a\r\n\r\nb\r\n" gives the two
                        // arguments "a" and "b".
                        if (request.WaitForCompletion(5000) && request.RawData != null)
                        {
                            contentArguments = Encoding.UTF8.GetString(request.RawData).TrimEnd('\r', '\n').Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

                            // With unformat=escape each line is URL-unescaped on its own. A line
                            // that fails to unescape keeps its raw text, and the other lines are
                            // still processed.
                            if (query.ContainsKey("unformat"))
                            {
                                if (query["unformat"] == "escape")
                                {
                                    for (int i = 0; i < contentArguments.Length; i++)
                                    {
                                        try
                                        {
                                            contentArguments[i] = Uri.UnescapeDataString(contentArguments[i]);
                                        }
                                        catch { }
                                    }
                                }
                            }
                        }
                    }

                    // Any exception raised while resolving or dispatching, such as a malformed
                    // start or duration, is logged and answered with 404 carrying the exception's
                    // message.
                    try
                    {
                        string method = query["agendaserver"];

                        Campaign campaign = null;
                        AppointmentsContext appointmentsContext = null;
                        AppointmentsMember appointmentsMember = null;

                        // The appointments context resolves in priority order: an explicit
                        // "context" key, then the context of the "user" member, then the
                        // campaign's context. Each later source applies only while the context is
                        // still null.
                        if (query.ContainsKey("context"))
                        {
                            appointmentsContext = _access.GetAppointmentsContext(query["context"]);
                        }

                        // A failing member lookup is swallowed and leaves appointmentsMember null,
                        // so an unknown user does not stop the request by itself.
                        if (query.ContainsKey("user"))
                        {
                            string member = query["user"];

                            try
                            {
                                appointmentsMember = _access.GetAppointmentsMember(member);
                            }
                            catch { }

                            if ((appointmentsMember != null) && (appointmentsContext == null))
                            {
                                appointmentsContext = _access.GetAppointmentsContext(appointmentsMember.Context);
                            }
                        }

                        // The campaign is loaded whenever the key is present, even if the context
                        // is already known, so it can still be passed to ListAppointments.
                        if (query.ContainsKey("campaign"))
                        {
                            campaign = _access.GetCampaign(query["campaign"]);

                            if (appointmentsContext == null && campaign != null)
                            {
                                appointmentsContext = campaign.AppointmentsContextValue;
                            }
                        }

                        // Method names are compared ignoring case, and anything unrecognised falls
                        // through to a 404 "Method is not valid." response.
                        if (method.Equals("listappointments", StringComparison.OrdinalIgnoreCase))
                        {
                            if (appointmentsContext != null)
                            {
                                if (query.ContainsKey("start"))
                                {
                                    // The start value must match yyyyMMddHHmmss exactly, for
                                    // example 14 digits giving year, month, day, hour, minute and
                                    // second. Any other form throws, and the outer catch answers
                                    // 404.
                                    DateTime start = DateTime.ParseExact(query["start"], "yyyyMMddHHmmss", System.Globalization.CultureInfo.CurrentCulture);

                                    // Duration falls back in steps. A missing or non-positive
                                    // query value takes the context's DefaultAppointmentDuration,
                                    // and if that is not positive either it becomes 30. So
                                    // duration=0 with a context default of 0 ends at 30.
                                    int duration = query.ContainsKey("duration") ? int.Parse(query["duration"]) : 0;
                                    string userCalendar = query.ContainsKey("usercalendar") ? query["usercalendar"] : null;

                                    if (duration <= 0)
                                    {
                                        duration = appointmentsContext.DefaultAppointmentDuration;
                                    }

                                    if (duration <= 0)
                                    {
                                        duration = 30;
                                    }

                                    string contactDescription = query.ContainsKey("contactdescr") ? query["contactdescr"] : null;
                                    string externalKey = query.ContainsKey("externalkey") ? query["externalkey"] : "";

                                    // An explicit activityid selects the ListAppointments overload
                                    // keyed by that id. Otherwise the overload gets the campaign,
                                    // the activity looked up from usercalendar, the optional queue
                                    // id and the resolved context.
                                    if (query.ContainsKey("activityid"))
                                    {
                                        request.Response.SendText(ListAppointments(query["activityid"].ToString(), start, duration, externalKey, contactDescription));
                                    }
                                    else
                                    {
                                        string queueId = query.ContainsKey("queue") ? query["queue"] : null;

                                        // The usercalendar value, which may be null, is used as
                                        // the activity id for this lookup.
                                        IActivity activity = _access.GetActivity(userCalendar);

                                        request.Response.SendText(ListAppointments(campaign, activity, queueId, appointmentsContext, start, duration, externalKey, contactDescription));
                                    }
                                }
                                else
                                {
                                    request.Reject(404, "Missing start argument.");
                                }
                            }
                            else
                            {
                                request.Reject(404, "Invalid argument.");
                            }
                        }
                        else if (method.Equals("listtimeslot", StringComparison.OrdinalIgnoreCase))
                        {
                            // The day defaults to the current time when no start is given. A given
                            // start uses the same exact yyyyMMddHHmmss format as listappointments.
                            if (appointmentsContext != null)
                            {
                                DateTime day = DateTime.Now;

                                string contactDescription = query.ContainsKey("contactdescr") ? query["contactdescr"] : null;

                                bool overlapping = false;

                                // bool.TryParse leaves overlapping false when the value is not
                                // "true" or "false", ignoring case, so a malformed flag quietly
                                // turns overlapping off.
                                if (query.ContainsKey("dooverlapping"))
                                {
                                    bool.TryParse(query["dooverlapping"], out overlapping);
                                }

                                if (query.ContainsKey("start"))
                                {
                                    day = DateTime.ParseExact(query["start"], "yyyyMMddHHmmss", System.Globalization.CultureInfo.CurrentCulture);
                                }

                                // activityid is passed to the queue-id overload of ListTimeSlot
                                // below, which maps the queue to its own context. Without it, the
                                // context resolved here is used directly.
                                if (query.ContainsKey("activityid"))
                                {
                                    request.Response.SendText(ListTimeSlot(query["activityid"].ToString(), day, contactDescription, overlapping));
                                }
                                else
                                {
                                    request.Response.SendText(ListTimeSlot(appointmentsContext, day, contactDescription, overlapping));
                                }
                            }
                            else
                            {
                                request.Reject(404, "Invalid argument.");
                            }
                        }
                        else if (method.Equals("getmemberappointments", StringComparison.OrdinalIgnoreCase))
                        {
                            // The member passed on may be null when no valid user was given.
                            // GetMemberAppointments then returns an empty string because reading
                            // its Context throws inside that method's guarded lookup.
                            if (appointmentsContext != null)
                            {
                                request.Response.SendText(GetMemberAppointments(DateTime.Now, appointmentsMember));
                            }
                            else
                            {
                                request.Reject(404, "Invalid argument.");
                            }
                        }
                        else
                        {
                            request.Reject(404, "Method is not valid.");
                        }
                    }
                    catch (Exception exp)
                    {
                        // The exception is logged before the 404 so the full details are kept
                        // while the client only sees the message.
                        BaseApplication.Monitoring.Log(exp);

                        request.Reject(404, exp.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the monitoring setup for every appointments context, one design connection
        /// each, and refills _infoTargets with the quota-manager add-ons that load. Steps within
        /// one context depend on the database switches made earlier in the same loop.
        /// </summary>
        private void CheckMonitoringAddons()
        {
            // Cleared first so entries for contexts that no longer exist, or add-ons that no
            // longer load, are not carried over from an earlier call.
            _infoTargets.Clear(); // flush

            foreach (AppointmentsContext asc in _access.AppointmentsContexts)
            {
                // The connection opens without an initial catalog because the design database may
                // not exist yet. The catalog is checked and selected by name further down.
                using (SqlConnection link = this._agendaDb.CreateDesignConnectionNoInitialCatalog(asc.Id))
                {
                    SqlConnectionExtension.MonitorConnection(link);

                    link.Open();

                    try
                    {
                        string designInitialCatalog = _agendaDb.GetDesignInitialCatalog(asc.Id);
                        string initialCatalog = @"monitoring";

                        string checkDesignLnk = @"SELECT DB_ID(@name)";

                        var okLink = link.CreateCommand();
                        okLink.CommandText = checkDesignLnk;
                        okLink.Parameters.AddWithValue("@name", designInitialCatalog);
                        // SELECT DB_ID(@name) returns DBNull when no database has that name, which
                        // is the test for whether it must be created.
                        object okLinkDesign = okLink.ExecuteScalar();
                        okLink.Dispose();

                        if (okLinkDesign is System.DBNull)
                        {
                            /* let's create required DB */
                            okLink = link.CreateCommand();
                            // The catalog name cannot be sent as a parameter in CREATE DATABASE,
                            // so it is bracket-quoted and any ']' inside it is doubled. For
                            // example "a]b" becomes [a]]b].
                            okLink.CommandText = String.Format("CREATE DATABASE [{0}] COLLATE SQL_Latin1_General_CP1_CI_AS", designInitialCatalog.Replace("]", "]]"));
                            int result = okLink.ExecuteNonQuery();

                            // The context record is updated with the catalog name right after
                            // creation, before roles and add-on hooks run against the new
                            // database.
                            _access.UpdateAppointmentContextDatabase(asc.Id, designInitialCatalog);

                            link.ChangeDatabase(designInitialCatalog);

                            bool okdefaultRoles = DataManager.CreateDefaultRoles(link);

                            // The configured database-management add-on is told about the new
                            // database. Its exceptions are logged under "AGND" so provisioning
                            // continues.
                            if (_applicationSettings.DbManagementAddon != null)
                            {
                                try
                                {
                                    _applicationSettings.DbManagementAddon.DatabaseCreated(link, DatabasePurpose.AgendaMonitoring);
                                }
                                catch (Exception exc)
                                {
                                    Monitoring.Log(exc.ToString(), "AGND");
                                }
                            }

                            okLink.Dispose();

                            // VerifyConnection is called with 10000 and this context's id. A
                            // failed check is only logged, and the rest of the setup still runs.
                            if (!_agendaDb.VerifyConnection(10000, asc.Id, null))
                            {
                                Monitoring.Log("Connecting to the Database failed using main settings", "AGND");
                            }
                        }
                        else
                        {
                            // An existing database is selected and given its default roles again,
                            // so both branches continue with the design catalog active and roles
                            // in place.
                            link.ChangeDatabase(designInitialCatalog);
                            bool okdefaultRoles = DataManager.CreateDefaultRoles(link);
                        }

                        /* we have anyway to add new tables that could have been deployed with the new release.
                         * Each new table will have to be verified */

                        var verifydbTableExists = link.CreateCommand();
                        // Runs on every call, not just after creation, so a database from an
                        // earlier setup gets the BaseMonitoring table as well. IF NOT EXISTS makes
                        // the statement a no-op when the table is already there.
                        verifydbTableExists.CommandText = String.Format(@"IF NOT EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA='dbo' AND TABLE_NAME='BaseMonitoring')
CREATE TABLE [dbo].[BaseMonitoring](
[Id] [uniqueidentifier] NOT NULL CONSTRAINT [DF_BaseMonitoring_Id] DEFAULT (newid()),
[InstanceId] [uniqueidentifier] NOT NULL,
[ExternalKey] [varchar](50) NOT NULL,
[RemoteConnection] [bit] NOT NULL,
[Properties] [xml] NULL,
[Created] [datetime2](3) NOT NULL,
[CreatedBy] char(10) NOT NULL CONSTRAINT [DF_BaseMonitoring_CreatedBy] DEFAULT (''),
[Modified] [datetime2](3) NULL,
[ModifiedBy] char(10) NOT NULL CONSTRAINT [DF_BaseMonitoring_ModifiedBy]  DEFAULT (''),
CONSTRAINT [PK_BaseMonitoring] PRIMARY KEY CLUSTERED 
(
	[Id] ASC
)
)", designInitialCatalog, initialCatalog); 

                        int monitoringDesignTable = verifydbTableExists.ExecuteNonQuery();
                        verifydbTableExists.Dispose();

                        // Grants are issued on the object named by initialCatalog for three roles,
                        // with rights rising from read-only to full select, insert, delete and
                        // update.
                        DataManager.GrantPermissions(link, initialCatalog, DbRole.db_datareader, DbPermission.Select);
                        DataManager.GrantPermissions(link, initialCatalog, DbRole.ncrdesign, DbPermission.InsertDeleteUpdate);
                        DataManager.GrantPermissions(link, initialCatalog, DbRole.ncrdesignadmin, DbPermission.SelectInsertDeleteUpdate);

                        // Only AgendaAddOns rows with Active = 1 are read. Each row names a type
                        // to instantiate and optional parameters.
                        var verifAgendaAddonFact = link.CreateCommand();
                        verifAgendaAddonFact.CommandText = @"
SELECT [FactoryType],[FactoryParams]
FROM [dbo].[AgendaAddOns] AS [a]
WHERE [a].[Active]=1
";

                        try
                        {
                            /* code plugins by all addon factory registered */
                            using (SqlDataReader rdragendaAddonFact = verifAgendaAddonFact.ExecuteReader())
                            {
                                // Each row sits in its own try block, so a type that fails to
                                // resolve, construct or load is skipped without stopping the
                                // remaining rows. A failure of the query itself is swallowed by
                                // the outer catch.
                                while (rdragendaAddonFact.Read())
                                {
                                    /* load them all */
                                    try
                                    {
                                        // The FactoryType text is resolved with Type.GetType and
                                        // created through its parameterless constructor. An
                                        // instance that does not implement IInfoTarget becomes
                                        // null and is not registered.
                                        IInfoTarget ig = Activator.CreateInstance(Type.GetType(rdragendaAddonFact["FactoryType"].ToString())) as IInfoTarget;
                                        NameValueCollection parms = new NameValueCollection();
                                        if (!(rdragendaAddonFact["FactoryParams"] is System.DBNull))
                                        {
                                            // FactoryParams holds one key=value per line. Keys and
                                            // values are trimmed, lines with a blank key are
                                            // dropped, and a line without '=' adds its key with a
                                            // null value. For example " max = 5 " gives key "max"
                                            // and value "5".
                                            foreach (string parm in rdragendaAddonFact["FactoryParams"].ToString().Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                                            {
                                                string[] kvp = parm.Split(new char[] { '=' }, 2);
                                                if (kvp[0].Trim().Length > 0)
                                                {
                                                    parms.Add(kvp[0].Trim(), kvp.Length > 1 ? kvp[1].Trim() : null);
                                                }
                                            }
                                        }
                                        // Only IQuotaManager instances are registered. Each is
                                        // added to the context's list after Load is called,
                                        // whatever Load returns.
                                        if (ig is IQuotaManager)
                                        {
                                            bool iiloaded = ((IQuotaManager)ig).Load(asc, parms);
                                            if (!_infoTargets.ContainsKey(asc.Id))
                                            {
                                                _infoTargets.Add(asc.Id, new List<IInfoTarget>());
                                            }
                                            _infoTargets[asc.Id].Add(ig);
                                        }
                                    }
                                    catch { }
                                }
                            }
                        }
                        catch { }
                        // The design catalog is selected again before the view and procedure
                        // steps, so they run against it.
                        link.ChangeDatabase(designInitialCatalog);

                        string lnkRemoteDBName = null;
                        // The remote database name comes from the session database setting of this
                        // service's application settings. It stays null when those settings or
                        // their connection properties are missing, and the objects that reference
                        // it are then skipped.
                        HttpApplicationSettings ocalAppSetings = _applicationSettings.GetApplicationSettingsByServiceId(ApplicationSettings.SERVICE_ID);
                        if (ocalAppSetings != null)
                        {
                            DBConnectionProperties lnkprops = DBConnectionHelper.GetDBConnectionProperties(ocalAppSetings.DomainSettings, ocalAppSetings.ApplicationID, ocalAppSetings.Settings[ApplicationSettings.SETTING_DBSESSION]);
                            if (lnkprops != null)
                            {
                                lnkRemoteDBName = lnkprops.GetInitialCatalog(null);
                            }
                        }

                        var designMonitoring = link.CreateCommand();
                        // CREATE VIEW must be the only statement in its batch, so it is wrapped in
                        // EXECUTE behind an existence check. AddonsMonitoring has to exist before
                        // the Category, Company, Department and Team views, which all select from
                        // it.
                        designMonitoring.CommandText = @"
IF NOT EXISTS (SELECT * FROM sys.views WHERE [name]= 'AddonsMonitoring' AND SCHEMA_NAME(schema_id)='dbo')
EXECUTE('CREATE VIEW [dbo].[AddonsMonitoring] AS
SELECT
[EventDateTime]
,[InstanceId]
,[ExternalKey]
,[Category]
,[Category2]
,[ForeignKey]
,[ForeignKey2]
,Name=[Subject]
,Value1=[Value]
,Value2=[Value2]
,Company=CAST([Company] AS varchar(20))
,Department=CAST([Department] AS varchar(20))
,Job=CAST([Job] AS varchar(20))
,Team=CAST([Team] AS varchar(20))
FROM [dbo].[BaseMonitoring]')";

                        // A failed create or grant is swallowed, so one missing object does not
                        // stop the ones after it.
                        try
                        {
                            designMonitoring.ExecuteNonQuery();

                            DataManager.GrantPermissions(link, "AddonsMonitoring", DbRole.db_datareader, DbPermission.Select);
                            DataManager.GrantPermissions(link, "AddonsMonitoring", DbRole.ncrdesign, DbPermission.Select);
                            DataManager.GrantPermissions(link, "AddonsMonitoring", DbRole.ncrdesignadmin, DbPermission.Select);
                        }
                        catch { }
                        designMonitoring.Dispose();

                        designMonitoring = link.CreateCommand();
                        // Each of these distinct-value views casts its column to a fixed-width
                        // varchar and gets select rights for the same three roles.
                        designMonitoring.CommandText = @"
IF NOT EXISTS (SELECT * FROM sys.views WHERE [name]= 'AddonsMonitoringCategory' AND SCHEMA_NAME(schema_id)='dbo')
EXECUTE('CREATE VIEW [dbo].[AddonsMonitoringCategory] AS
SELECT DISTINCT [Category]=CAST([Category] AS varchar(50)) FROM [dbo].[AddonsMonitoring]')";

                        try
                        {
                            designMonitoring.ExecuteNonQuery();

                            DataManager.GrantPermissions(link, "AddonsMonitoringCategory", DbRole.db_datareader, DbPermission.Select);
                            DataManager.GrantPermissions(link, "AddonsMonitoringCategory", DbRole.ncrdesign, DbPermission.Select);
                            DataManager.GrantPermissions(link, "AddonsMonitoringCategory", DbRole.ncrdesignadmin, DbPermission.Select);
                        }
                        catch { }
                        designMonitoring.Dispose();

                        // The procedure reads campaigns from the remote database by three-part
                        // name. Only campaigns with a status of 0 or more that are not templates
                        // are listed, and the procedure is granted execute rather than select.
                        if (lnkRemoteDBName != null)
                        {
                            designMonitoring = link.CreateCommand();
                            // The remote database name is formatted straight into the procedure
                            // text as a bracketed three-part name.
                            designMonitoring.CommandText = string.Format(@"
IF NOT EXISTS (SELECT * FROM sys.procedures WHERE [object_id]=OBJECT_ID('[dbo].[AddonsMonitoringCategoryCampaign]'))
EXECUTE('CREATE PROCEDURE [dbo].[AddonsMonitoringCategoryCampaign] AS
SELECT
Category2=CAST(c.Id AS varchar(50)), 
Category2Desc=CAST(c.Name AS varchar(20))
FROM [{0}].[dbo].[Campaigns] AS c WHERE c.status >=0 AND c.IsTemplate = 0
')", lnkRemoteDBName);

                            try
                            {
                                designMonitoring.ExecuteNonQuery();

                                DataManager.GrantPermissions(link, "AddonsMonitoringCategoryCampaign", DbRole.db_datareader, DbPermission.Execute);
                                DataManager.GrantPermissions(link, "AddonsMonitoringCategoryCampaign", DbRole.ncrdesign, DbPermission.Execute);
                                DataManager.GrantPermissions(link, "AddonsMonitoringCategoryCampaign", DbRole.ncrdesignadmin, DbPermission.Execute);
                            }
                            catch { }
                            designMonitoring.Dispose();
                        }

                        // Company, Department and Team each get the same kind of view as Category,
                        // built over AddonsMonitoring.
                        designMonitoring = link.CreateCommand();
                        designMonitoring.CommandText = @"
IF NOT EXISTS (SELECT * FROM sys.views WHERE [name]= 'AddonsMonitoringCompany' AND SCHEMA_NAME(schema_id)='dbo')
EXECUTE('CREATE VIEW [dbo].[AddonsMonitoringCompany] AS 
SELECT DISTINCT [Company]=CAST([Company] AS varchar(20)) FROM [dbo].[AddonsMonitoring]')";

                        try
                        {
                            designMonitoring.ExecuteNonQuery();

                            DataManager.GrantPermissions(link, "AddonsMonitoringCompany", DbRole.db_datareader, DbPermission.Select);
                            DataManager.GrantPermissions(link, "AddonsMonitoringCompany", DbRole.ncrdesign, DbPermission.Select);
                            DataManager.GrantPermissions(link, "AddonsMonitoringCompany", DbRole.ncrdesignadmin, DbPermission.Select);
                        }
                        catch { }
                        designMonitoring.Dispose();

                        designMonitoring = link.CreateCommand();
                        designMonitoring.CommandText = @"
IF NOT EXISTS (SELECT * FROM sys.views WHERE [name]= 'AddonsMonitoringDepartment' AND SCHEMA_NAME(schema_id)='dbo')
EXECUTE('CREATE VIEW [dbo].[AddonsMonitoringDepartment] AS 
SELECT DISTINCT [Department]=CAST([Department] AS varchar(20)) FROM [dbo].[AddonsMonitoring]')";

                        try
                        {
                            designMonitoring.ExecuteNonQuery();

                            DataManager.GrantPermissions(link, "AddonsMonitoringDepartment", DbRole.db_datareader, DbPermission.Select);
                            DataManager.GrantPermissions(link, "AddonsMonitoringDepartment", DbRole.ncrdesign, DbPermission.Select);
                            DataManager.GrantPermissions(link, "AddonsMonitoringDepartment", DbRole.ncrdesignadmin, DbPermission.Select);
                        }
                        catch { }
                        designMonitoring.Dispose();

                        designMonitoring = link.CreateCommand();
                        designMonitoring.CommandText = @"
IF NOT EXISTS (SELECT * FROM sys.views WHERE [name]= 'AddonsMonitoringTeam' AND SCHEMA_NAME(schema_id)='dbo')
EXECUTE('CREATE VIEW [dbo].[AddonsMonitoringTeam] AS 
SELECT DISTINCT [Team]=CAST([Team] AS varchar(20)) FROM [dbo].[AddonsMonitoring]')";

                        try
                        {
                            designMonitoring.ExecuteNonQuery();

                            DataManager.GrantPermissions(link, "AddonsMonitoringTeam", DbRole.db_datareader, DbPermission.Select);
                            DataManager.GrantPermissions(link, "AddonsMonitoringTeam", DbRole.ncrdesign, DbPermission.Select);
                            DataManager.GrantPermissions(link, "AddonsMonitoringTeam", DbRole.ncrdesignadmin, DbPermission.Select);
                        }
                        catch { }
                        designMonitoring.Dispose();

                        if (lnkRemoteDBName != null)
                        {
                            designMonitoring = link.CreateCommand();
                            // Lists teams from the remote acdGroups table where Abstract = 0, with
                            // a constant TeamDesc column. Like the procedure, it is created only
                            // when a remote database name was found.
                            designMonitoring.CommandText = string.Format(@"
IF NOT EXISTS (SELECT * FROM sys.views WHERE [name]= 'AddonsMonitoringTeamList' AND SCHEMA_NAME(schema_id)='dbo')
EXECUTE('CREATE VIEW [dbo].[AddonsMonitoringTeamList] AS 
SELECT Team=CAST([Name] AS varchar(20)), TeamDesc='''' FROM [{0}].[dbo].[acdGroups] WHERE [Abstract]=0')", lnkRemoteDBName);

                            try
                            {
                                designMonitoring.ExecuteNonQuery();

                                DataManager.GrantPermissions(link, "AddonsMonitoringTeamList", DbRole.db_datareader, DbPermission.Select);
                                DataManager.GrantPermissions(link, "AddonsMonitoringTeamList", DbRole.ncrdesign, DbPermission.Select);
                                DataManager.GrantPermissions(link, "AddonsMonitoringTeamList", DbRole.ncrdesignadmin, DbPermission.Select);
                            }
                            catch { }
                            designMonitoring.Dispose();
                        }
                    }
                    finally
                    {
                        // The connection is closed in finally, so an exception during provisioning
                        // still releases it before the using block disposes it.
                        link.Close();
                    }
                }
            }
        }

        #endregion
        #region Interface


        /// <summary>
        /// Maps a dispatcher queue to an appointments context in steps: queue to activity, activity
        /// to campaign, campaign to context. The result comes from the context-based overload. Any
        /// missing step logs under "AGND" and returns an empty string, while exceptions are logged
        /// and rethrown.
        /// </summary>
        internal string ListTimeSlot(string queueId, DateTime from, string contactdescr, bool overlapping)
        {
            try
            {
                if (string.IsNullOrEmpty(queueId))
                {
                    BaseApplication.Monitoring.Log("queue id is missing from callback, internal error", "AGND");
                    return "";
                }
                else
                {
                    // The three requested fields come back in the order asked for. Index 0 is the
                    // descriptor id used as the activity id, and index 1 is the descriptor key
                    // used as the fallback contact description.
                    object[] queueDesc = this._dispatcher.GetItemData(DispatcherItemTypes.Queue, queueId, new string[] { "DescriptorId", "DescriptorKey", "Name" });

                    if (string.IsNullOrEmpty(queueDesc[0] as string))
                    {
                        BaseApplication.Monitoring.Log("queue id is not found, internal error", "AGND");
                        return "";
                    }
                    else
                    {
                        IActivity callbackActivity = _access.GetActivity( queueDesc[0] as string);
                        // A caller-supplied contactdescr overrides the queue's descriptor key,
                        // which is used only when contactdescr is null.
                        string callbackQueueName = contactdescr != null?contactdescr:queueDesc[1] as string;

                        if (callbackActivity == null)
                        {
                            BaseApplication.Monitoring.Log("callback is not defined in _content_ database", "AGND");
                            return "";
                        }
                        else
                        {
                            // The campaign is checked for existence and for a non-null
                            // AppointmentsContextValue before it is used.
                            var campaignObj = _access.GetCampaign(callbackActivity.CampaignId);
                            if (campaignObj == null)
                            {
                                BaseApplication.Monitoring.Log("campaign is not defined", "AGND");
                                return "";
                            }
                            else if (campaignObj.AppointmentsContextValue == null)
                            {
                                BaseApplication.Monitoring.Log("appointment is not defined", "AGND");
                                return "";
                            }
                            // The campaign is fetched again here instead of reusing campaignObj,
                            // so this line makes a second lookup for the same id.
                            return ListTimeSlot(_access.GetCampaign(callbackActivity.CampaignId).AppointmentsContextValue, from, callbackQueueName, overlapping);
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                Monitoring.Log(exp, "AGND");
                // The rethrow keeps the original stack trace, and in ProcessRequest the caller's
                // catch turns it into a 404.
                throw;
            }

        }

        /// <summary>
        /// Produces one &lt;appointments&gt; element per day of the week that contains from, with a
        /// time/occupation/status/label entry for each schedule slot. A null member, an unknown
        /// context or a failing context lookup returns an empty string.
        /// </summary>
        internal string GetMemberAppointments(DateTime from, AppointmentsMember member)
        {
            AppointmentsContext asc = null;
            try
            {
                // Reading member.Context on a null member throws inside this try block, so a null
                // member lands in the catch and returns an empty string.
                asc = _access.GetAppointmentsContext(member.Context);
                if (asc == null)
                {
                    return "";
                }
            }
            catch
            {
                return "";
            }
            StringBuilder sb = new StringBuilder();
            // Rewinds to the Monday of from's week, starting at midnight. A Wednesday moves back
            // two days and a Monday stays where it is.
            DateTime fromDate = from.Date; // rewind to start of week (monday is start of week)
            while (fromDate.DayOfWeek != DayOfWeek.Monday)
            {
                fromDate = fromDate.AddDays(-1);
            }
            // The window runs from that Monday at midnight up to, but not including, the next
            // Monday. The SQL filter and both day loops use this same half-open range.
            DateTime endDate = fromDate.AddDays(7);

            try
            {
                // The query and calendar building handle a list of users, though this method fills
                // the list with only the given member.
                AppointmentsMember[] users = new AppointmentsMember[] { member };
                if (users != null)
                {
                    StringBuilder usersQuery = new StringBuilder();

                    Planning planningRef = _access.GetPlanning(asc.PlanningId);

                    // Selects stored appointments that overlap the window: they start before the
                    // end and end on or after the start. The IN list gets one @UserN placeholder
                    // per user, so one user gives "IN (@User0)".
                    usersQuery.Append(
@"SELECT [UserName]
  ,[Start]
  ,[End]
  ,[ExternalKey]
  ,[ExternalRef]
FROM [AppointmentsMembers] AS [a]
WHERE [a].[Start] < @EndDate
AND [a].[End] >= @StartDate AND [a].[UserName] IN (");
                    for (int i = 0; i < users.Length; i++)
                    {
                        if (i > 0)
                        {
                            usersQuery.Append(',');
                        }
                        usersQuery.Append("@User").Append(i);
                    }
                    usersQuery.Append(')');

                    using (SqlConnection link = this._agendaDb.CreateConnectionNoInitialCatalog(asc.Id))
                    {
                        SqlConnectionExtension.MonitorConnection(link);

                        link.Open();

                        try
                        {
                            // The connection opens without a catalog and then switches to the
                            // context's main catalog, not the design catalog used by
                            // CheckMonitoringAddons.
                            link.ChangeDatabase(this._agendaDb.GetInitialCatalog(asc.Id));

                            SqlCommand readerCommand = link.CreateCommand();

                            readerCommand.CommandText = usersQuery.ToString();

                            SqlParameter paramStart = readerCommand.Parameters.AddWithValue("@StartDate", fromDate);
                            SqlParameter paramEnd = readerCommand.Parameters.AddWithValue("@EndDate", endDate);

                            // Each placeholder is bound to the member's Id, so the UserName column
                            // is matched against member ids. That is also why each User is created
                            // from an Id.
                            for (int i = 0; i < users.Length; i++)
                            {
                                readerCommand.Parameters.AddWithValue("@User" + i, users[i].Id);
                            }

                            using (SqlDataReader reader = readerCommand.ExecuteReader())
                            {
                                // The group name is a fresh GUID, so it is unique for each call.
                                Group group = new Group(Guid.NewGuid().ToString("N"));

                                for (int i = 0; i < users.Length; i++)
                                {
                                    User user = new User(users[i].Id);

                                    group.Add(user);

                                    // Non-working ranges from the member's own planning are added
                                    // as dummy appointments for each day of the window. The
                                    // schedule then counts those ranges as occupied.
                                    if (!string.IsNullOrEmpty(users[i].PlanningId))
                                    {
                                        for (DateTime day = fromDate; day < endDate; day = day.AddDays(1))
                                        {
                                            ZalriRex.AgendaServer.PlanningMap map = new ZalriRex.AgendaServer.PlanningMap(_access.GetPlanning(users[i].PlanningId), day);

                                            for (int j = 0; j < map.Count; j++)
                                            {
                                                if (!map[j].Working)
                                                {
                                                    user.Calendar.Add(new DummyAppointment(users[i].Id, map[j].From, map[j].To, "", "", null));
                                                }
                                            }
                                        }
                                    }
                                }

                                User currentUser = null;

                                // Rows are appended to the calendar of their user. currentUser
                                // caches the last one so consecutive rows for the same name skip
                                // the group lookup, and a name not yet in the group gets a new
                                // User.
                                while (reader.Read())
                                {
                                    string userName = reader["UserName"].ToString();

                                    Appointment appointment = new Appointment(userName, (DateTime)reader["Start"], (DateTime)reader["End"],
                                                                              (string)reader["ExternalKey"], (string)reader["ExternalRef"], null);

                                    if ((currentUser == null) || (currentUser.UserName != userName))
                                    {
                                        if (!group.Contains(userName))
                                        {
                                            currentUser = new User(userName);
                                            group.Add(currentUser);
                                        }
                                        else
                                        {
                                            currentUser = group[userName];
                                        }
                                    }

                                    currentUser.Calendar.Add(appointment);
                                }

                                reader.Close();

                                // The schedule cuts the group's calendars into slots using the
                                // context's Granularity.
                                Schedule schedule = new Schedule(asc.Granularity, group);

                                for (DateTime day = fromDate; day < endDate; day = day.AddDays(1))
                                {
                                    // Each day's window comes from the time-of-day parts of the
                                    // context's StartTime and EndTime, added to that day's
                                    // midnight.
                                    DateTime start = day.Add(AppointmentsContext.ConvertToDateTime(asc.StartTime).TimeOfDay);
                                    DateTime end = day.Add(AppointmentsContext.ConvertToDateTime(asc.EndTime).TimeOfDay);

                                    ZalriRex.AgendaServer.PlanningMap planning = null;
                                    if (planningRef != null)
                                    {
                                        planning = new ZalriRex.AgendaServer.PlanningMap(planningRef, day);
                                    }
                                    // The schedule is queried from the start time to one
                                    // millisecond past the end time. Days with no slots in that
                                    // range produce no element.
                                    ScheduleItem[] items = schedule[start, end.AddMilliseconds(1)];

                                    if (items.Length > 0)
                                    {
                                        sb.Append("<appointments timestamp=\"");

                                        // The timestamp is milliseconds since the Unix epoch for
                                        // the day's midnight converted to UTC. Ticks are 100 ns,
                                        // so dividing by 10000 gives milliseconds.
                                        sb.Append((day.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).Ticks / 10000).Append("\">");

                                        for (int i = 0; i < items.Length; i++)
                                        {
                                            // The slot status is chosen in order, and the first
                                            // match wins. It is 2 if the context planning marks
                                            // the slot as non-working, 1 if it starts before now
                                            // plus InitialDelay hours or is fully occupied, and 0
                                            // otherwise. With InitialDelay 2, a free slot starting
                                            // one hour from now gets 1.
                                            int status = 0;
                                            if (planning != null)
                                            {
                                                if (!planning.IsWorking(items[i].From, items[i].To))
                                                {
                                                    status = 2;
                                                }
                                            }
                                            if (status == 0)
                                            {
                                                if (items[i].From < DateTime.Now.Add(new TimeSpan(asc.InitialDelay, 0, 0)))
                                                {
                                                    status = 1;
                                                }
                                            }
                                            if (status == 0 && items[i].OccupationLevel == ScheduleOccupationLevel.Full)
                                            {
                                                status = 1;
                                            }
                                            // Each entry's time attribute packs four
                                            // comma-separated values: the slot name, the integer
                                            // occupation level, the status, and the label escaped
                                            // with the JScript escape function. A null or empty
                                            // label leaves the fourth value empty.
                                            sb.Append("<appointment time=\"").Append(items[i].TimeName).Append(',').Append((int)items[i].OccupationLevel).Append(',').Append(status).Append(',').Append(string.IsNullOrEmpty(items[i].Label) ? "" : GlobalObject.escape(items[i].Label)).Append("\"/>");
                                        }

                                        sb.AppendLine("</appointments>");
                                    }
                                }
                            }
                        }
                        finally
                        {
                            link.Close();
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                BaseApplication.Monitoring.Log(exp, "AGND");
                // Failures after the context lookup, such as database errors, are logged under
                // "AGND" and rethrown. Only the context lookup itself ends in an empty string.
                throw;
            }

            return sb.ToString();
        }

        #endregion
    }
}
