/*
 * Answers agenda requests with three kinds of output: short JavaScript payloads that select or
 * delete an appointment, an HTML table of follow-ups read through a stored procedure, and a full
 * page made by filling comment placeholders in an HTML template. ReadRequestContext parses the
 * request into the shared agendaManagerInfo field, and the page builders read that field
 * afterwards, so it must run before Build. Some option builders also set Context and Member on
 * that field, and builders called later in Build then see those values. Database work opens a
 * connection without an initial catalog, switches to the context's catalog, runs one stored
 * procedure and closes the connection in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Security.AccessControl;
using System.Runtime.CompilerServices;

using ZalriRex.Admin;
using ZalriRex.Data;
using ZalriRex.AgendaServer;
using ZalriRex.ApplicationServer;

namespace A
{
    partial class CK : BaseApplication, ILegacyAuthorization
    {
        #region ActualTable methods

        private static string EncodeJsString(string value)
        {
            // A null value gives an empty string, so a missing appointment id is written as ''.
            if (value == null) { return string.Empty; }

            // Length is only a starting capacity; each escaped character grows to six characters.
            StringBuilder sbEncoded = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    sbEncoded.Append("\\\\");
                }
                else if (c < 0x20 || c == '\'' || c == '"' || c == '<' || c == '>' || c == '&' || c == '\u2028' || c == '\u2029')
                {
                    sbEncoded.AppendFormat("\\u{0:x4}", (int)c);
                }
                else
                {
                    sbEncoded.Append(c);
                }
            }
            return sbEncoded.ToString();
        }

        /// <summary>
        /// Replies with a script that resets AppData, stores the context, member and appointment
        /// ids, and defines ActualAppointment. That function clears the SideAppointment and
        /// SideTimeslot elements, then opens a URL for the chosen timeslot in the top window. The
        /// ids come only from the request parameters.
        /// </summary>
        private void SendAppointmentData(IHttpRequest request, bool showIndex, AppointmentsMember member, SortedDictionary<string, string> parameters)
        {
            // Build a table of requested data
            StringBuilder adData = new StringBuilder();

            // These stay null until the parameters resolve; the check below depends on that.
            AppointmentsContext asContext = null;
            AppointmentsMember atMember = null;
            string auId = null;

            #region Parameters


            try
            {
                // The appointment parameter is optional and is kept as the raw request string.
                if (parameters.ContainsKey("appointment")) { auId = parameters["appointment"]; }

                if (parameters.ContainsKey("context"))
                {
                    // Context and member are looked up on _admin by the id strings the request
                    // gives.
                    asContext = _admin.GetAppointmentsContext(parameters["context"]);
                }
                if (parameters.ContainsKey("member"))
                {
                    atMember = _admin.GetAppointmentsMember(parameters["member"]);
                }

                // Both lookups must succeed. Otherwise the request gets status 400 and returns
                // before any script is built.
                if (asContext == null || atMember == null)
                {
                    request.Reject(400, "Parameters \"Context\" and \"Member\" are missing.");
                    return;
                }
            }
            catch (Exception ex)
            {
                // Exceptions thrown during lookup are logged and answered with status 500.
                Monitoring.Log("Timeslot/appointmentData: Parameter initializing failed. " + ex);
                request.Reject(500, "ERROR");
            }

            #endregion

            try
            {
                // Validate coordinates
                adData.AppendLine(@"function validCoords(x, y) {{");
                adData.AppendLine(@"  if (x < 0 || y < 0) {{ return false; }}");
                adData.AppendLine(@"  return true;");
                adData.AppendLine(@"}}");

                // Build a table of requested data - Some initilisations
                adData.AppendLine(@"var appointment;");
                // AppData is rebuilt on each call with empty Data, Appointments and Timeslots
                // arrays.
                adData.AppendLine(@"AppData = { };");
                adData.AppendLine(@"AppData.Data = [];");
                adData.AppendLine(@"AppData.Appointments = [];");
                adData.AppendLine(@"AppData.Timeslots = [];");

                // Sort column and direction start at 0, and Update is false until a later action
                // sets it.
                adData.AppendLine(@"AppData.SortCollumn = 0");
                adData.AppendLine(@"AppData.SortDirection = 0");
                adData.AppendLine(@"AppData.Update = false");
                adData.AppendLine(@"AppData.RefreshAgendas = true");

                // AppendFormat adds no line break, so these three assignments end up on one line,
                // each ended by its semicolon. Only the raw appointment id goes through
                // EncodeJsString; context and member come from the resolved objects' Id values.
                adData.AppendFormat(@"AppData.Appointment = '{0}';", EncodeJsString(auId));
                adData.AppendFormat(@"AppData.Context = '{0}';", asContext.Id);
                adData.AppendFormat(@"AppData.Member = '{0}';", atMember.Id);

                // In the format below, {2} is a double quote. With context C and member M the call
                // becomes window.open("?context=C&member=M&appointment=" + TimeslotId, '_top').
                adData.AppendLine(@"function ActualAppointment(TimeslotId) {{");

                // Build a table of requested data - the table
                adData.AppendFormat("  document.getElementById('SideAppointment').innerHTML = '';\r\n" +
                    "  document.getElementById('SideTimeslot').innerHTML = '';\r\n" +
                    "  var win = window.open({2}?context={0}&member={1}&appointment={2} + TimeslotId, '_top');\r\n" +
                    "  win.focus();\r\n", asContext.Id, atMember.Id, '"');
                // Closes ActualAppointment; AppendLine writes this literal unformatted.
                adData.AppendLine(@"}}");
                adData.AppendLine();

                // The whole script is sent in one response with content type text/html.
                request.Response.SendText(adData.ToString(), "text/html");
            }
            catch (Exception ex)
            {
                // On failure, the script built so far is sent with an alert call added, so the
                // client still gets a response.
                Monitoring.Log("Action/tables: Failed. " + ex);
                adData = adData.AppendLine("alert('No Data');");
                request.Response.SendText(adData.ToString(), "text/html");
            }
        }

        /// <summary>
        /// Resolves member, context and appointment id, then deletes the appointment through a
        /// stored procedure in the context's database. Replies with a script that sets
        /// AppData.Update and, after 150 ms, reloads the page for the same context and member with
        /// an empty appointment. A member passed in by the caller is used as is; the member
        /// parameter is read only when it is null.
        /// </summary>
        private void SendDeleteAppointment(IHttpRequest request, bool showIndex, AppointmentsMember member, SortedDictionary<string, string> parameters)
        {
            // Build a table of requested data
            StringBuilder atData = new StringBuilder();


            AppointmentsContext asContext = null;
            string auAppointmentId = null;
            #region Parameters

            try
            {
                // Each parameter check answers a missing or unresolved value with status 404 and
                // its own message.
                if (parameters == null)
                {
                    request.Reject(404, "Parameters are empty!");
                }

                #region Member

                try
                {
                    // A non-null member from the caller takes precedence over any member
                    // parameter.
                    if (member == null)
                    {
                        if (parameters.ContainsKey("member"))
                        {
                            member = _admin.GetAppointmentsMember(parameters["member"]);

                            if (member == null)
                            {
                                request.Reject(404, "Member not found!");
                            }
                        }
                        else
                        {
                            request.Reject(404, "Member is empty!");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Monitoring.Log("Action/Delete. Parameter member: " + ex);
                    request.Reject(404, "Member is empty!");
                }

                #endregion

                #region context

                // The context id also selects the connection and the catalog used below.
                try
                {
                    if (parameters.ContainsKey("context"))
                    {
                        asContext = _admin.GetAppointmentsContext(parameters["context"]);
                        if (asContext == null)
                        {
                            request.Reject(404, "Parameter \"Context\" is empty!");
                        }
                    }
                    else
                    {
                        request.Reject(404, "Parameter \"Context\" not found!");
                    }
                }
                catch (Exception ex)
                {
                    Monitoring.Log("Action/Delete. Context: " + ex);
                    request.Reject(404, "Context is empty!");
                }

                #endregion

                #region appointment

                try
                {
                    // The appointment id stays a string and is passed to SQL only as a parameter
                    // value.
                    if (parameters.ContainsKey("appointment"))
                    {
                        auAppointmentId = parameters["appointment"];
                        if (auAppointmentId == null)
                        {
                            request.Reject(404, "Parameter \"Context\" is empty!");
                        }
                    }
                    else
                    {
                        request.Reject(404, "Parameter \"Appointment\" not found!");
                    }
                }
                catch (Exception ex)
                {
                    Monitoring.Log("Action/Delete. Appointment: " + ex);
                    request.Reject(404, "Member is empty!");
                }

                #endregion
            }
            catch (Exception ex)
            {
                // Catches exceptions from the parameter block outside the three inner handlers and
                // answers with status 404.
                Monitoring.Log("Action/Delete. Parameters: " + ex);
                request.Reject(404, "Parameters are wrong.");
            }


            #endregion

            // open connection
            SqlConnection sqlcTarget = connectionProperties.CreateConnectionNoInitialCatalog(asContext.Id);
            // The connection is opened before the try block so that the finally block can always
            // close it.
            sqlcTarget.MonitorConnection();
            sqlcTarget.Open();

            try
            {
                // Switches to the context's catalog. A failure here is handled by the catch below,
                // and the connection is still closed.
                sqlcTarget.ChangeDatabase(connectionProperties.GetInitialCatalog(asContext.Id));

                // Build a table of requested data
                atData.AppendLine(@"function validCoords(x, y) {{");
                atData.AppendLine(@"  if (x < 0 || y < 0) {{ return false; }}");
                atData.AppendLine(@"  return true;");
                atData.AppendLine(@"}}");
                atData.AppendLine();

                // AppData is written as one object literal with empty arrays and default sort and
                // update values.
                atData.AppendLine(@"AppData = {");
                atData.AppendLine(@"   Timeslots: [], Appointments: [],");
                atData.AppendLine(@"   SortCollumn: 0, SortDirection:0,");
                atData.AppendLine(@"   Update: false };");
                atData.AppendLine();
                atData.AppendLine();

                // The delete runs as the stored procedure p_Crappointment_delete with one
                // parameter.
                SqlCommand sqlcmdAppointment = sqlcTarget.CreateCommand();
                sqlcmdAppointment.CommandType = System.Data.CommandType.StoredProcedure;
                sqlcmdAppointment.CommandText = "p_Crappointment_delete";

                // AddWithValue infers the SQL type from the .NET string value.
                SqlParameter sqlpAppointmentId = sqlcmdAppointment.Parameters.AddWithValue("P_StCrAppointmentId", auAppointmentId);

                // The row count is stored, but the script below sets Update = true whenever the
                // call returns without an exception.
                int Check = sqlcmdAppointment.ExecuteNonQuery();

                atData.AppendLine(@"   AppData.Update = true; ");
                atData.AppendLine();
                // {2} is a double quote. With context C and member M this writes
                // setTimeout("location.href = '?appointment=&context=C&member=M';",150). Here
                // member must be non-null.
                atData.AppendFormat(@"   setTimeout({2}location.href = '?appointment=&context={0}&member={1}';{2},150); ", asContext.Id, member.Id, '"');
                atData.AppendLine();
                atData.AppendLine();
                atData.AppendLine();

                // Sends the delete result script with content type text/html.
                request.Response.SendText(atData.ToString(), "text/html");
            }
            catch (Exception ex)
            {
                // The failure branch logs the error, rejects with status 500, and then appends the
                // same delayed reload without the Update flag.
                Monitoring.Log("Action/Delete Appointment " + ex);
                request.Reject(500, "Appointment could not be deleted.");

                atData.AppendLine();
                atData.AppendLine();
                atData.AppendFormat(@"   setTimeout({2}location.href = '?appointment=&context={0}&member={1}';{2},150); ", asContext.Id, member.Id, '"');
                atData.AppendLine();
                atData.AppendLine();
                atData.AppendLine();

                request.Response.SendText(atData.ToString(), "text/html");
            }
            finally //Sluit connection
            {
                // Runs on both success and failure, so the connection opened above is closed.
                sqlcTarget.Close();
            }

        }

        /// <summary>
        /// Returns an HTML table of follow-ups for the member's context, read from
        /// AgendaPlanning_ListToBeFollowUps. Each row shows start, end, first name and description,
        /// and the last two are HTML-encoded. When there is no member and showIndex is true, it
        /// instead sends "No context" and each context's description, and then returns.
        /// </summary>
        private void SendFollowUps(IHttpRequest request, bool showIndex, AppointmentsMember member, SortedDictionary<string, string> parameters)
        {
            // Build a table of requested data
            StringBuilder atData = new StringBuilder();

            // The wrapper div opens before the query, and its closing tag is added after the
            // connection is closed.
            atData.AppendLine(@"<div class='c_NTCRQXEA'/>");

            // This path writes plain text in several SendText calls, with no table and no database
            // access.
            if (null == member && showIndex)
            {
                // Look for all members
                request.Response.SendText(@"No context");
                foreach (AppointmentsContext asContext in _admin.AppointmentsContexts)
                {
                    request.Response.SendText(" - " + asContext.Description);
                }
                return;
            }

            // member.Context picks both the connection and the catalog, so member must be non-null
            // from here on.
            SqlConnection sqlcTarget = connectionProperties.CreateConnectionNoInitialCatalog(member.Context);
            sqlcTarget.MonitorConnection();
            sqlcTarget.Open();

            try
            {
                sqlcTarget.ChangeDatabase(connectionProperties.GetInitialCatalog(member.Context));

                SqlCommand cmd = sqlcTarget.CreateCommand();
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandText = "AgendaPlanning_ListToBeFollowUps";

                // The stored procedure gets the member id as @id.
                SqlParameter prId = cmd.Parameters.AddWithValue("@id", member.Id);

                // The using block disposes the reader before the finally block closes the
                // connection.
                using (SqlDataReader SDr = cmd.ExecuteReader())
                {
                    // The first row holds a Refresh button that calls the client function
                    // ReNewAllCallBack; the second row holds the column titles.
                    atData = atData.AppendLine(@"<table class=""TableGridStyle"">");
                    atData.AppendLine("<tr><td><input id=\"FollowUps\" type=\"Button\" value=\"Refresh\" onClick=\"ReNewAllCallBack();\"/></td></tr>");
                    atData.AppendLine("<tr><td>From date</td><td>To date</td><td>Name</td><td>Who</td></tr>");
                    while (SDr.Read())
                    {
                        // DtmStart and DtmEnd are cast straight to DateTime. A non-date value
                        // throws, and the exception leaves the method after the connection is
                        // closed. The dates use the server's current-culture ToString format.
                        atData.AppendFormat(@"<tr id='' class='ClassField' data-href='' ><td>{0}" +
                                            @"</td><td>{1}</td><td>{2}</td><td>{3}</td></tr>",
                            ((DateTime)SDr["DtmStart"]).ToString(),
                            ((DateTime)SDr["DtmEnd"]).ToString(),
                            System.Net.WebUtility.HtmlEncode(SDr["StFirstName"].ToString()),
                            System.Net.WebUtility.HtmlEncode(SDr["Description"].ToString())
                            );
                        atData.AppendLine();
                    }
                    atData = atData.AppendLine(@"</table>");
                }
            }
            finally //Sluit connection
            {
                sqlcTarget.Close();
            }

            // Closes the wrapper div opened at the start.
            atData = atData.AppendLine(@"</div>");

            // Sends the finished table with content type text/html.
            request.Response.SendText(atData.ToString(), "text/html");
        }

        #endregion

        #region VSA4Seat Methods and Properties

        /// <summary>
        /// Rebuilds agendaManagerInfo from the request. It resolves context and member, collects
        /// appointment ids, stores the parameters as URL commands, and reads optional date filters
        /// given as milliseconds after epoch. It then fills a missing context from the signed-in
        /// member when the caller is not an admin. It reads the user name from the session and
        /// builds CurrentLocation. Build and the menu builders read the result.
        /// </summary>
        private void ReadRequestContext(string input, IHttpRequest request, bool showIndex, AppointmentsMember member, SortedDictionary<string, string> parameters)
        {
            // A new instance on each request, so nothing carries over from the previous page.
            agendaManagerInfo = new AgendaManagerInfo();

            try
            {
                if (parameters.ContainsKey("context"))
                {
                    agendaManagerInfo.Context = _admin.GetAppointmentsContext(parameters["context"]);
                }

                if (parameters.ContainsKey("member"))
                {
                    agendaManagerInfo.Member = _admin.GetAppointmentsMember(parameters["member"]);
                }

                // A single appointment id is stored as a one-element array.
                if (parameters.ContainsKey("appointment"))
                {
                    try
                    {
                        agendaManagerInfo.System.AppointmentIds = new string[] { parameters["appointment"] };
                    }
                    catch { }
                }

                // Checked after appointment, so when both are present this list, split on
                // listSeparator, replaces the single id.
                if (parameters.ContainsKey("Appointments"))
                {
                    try
                    {
                        agendaManagerInfo.System.AppointmentIds = parameters["Appointments"].Split(new char[] { listSeparator });
                    }
                    catch { }
                }
            }
            catch { }

            

            // The caller's dictionary instance is kept, so the Action default added below also
            // appears in the caller's parameters. If parameters is null, the ContainsKey calls
            // above throw into the empty catch, and the next line supplies an empty dictionary.
            agendaManagerInfo.System.UrlCommands = parameters;

            if (agendaManagerInfo.System.UrlCommands == null) { agendaManagerInfo.System.UrlCommands = new SortedDictionary<string, string>(); }
            // Ensures the Action key exists, so the Action lookups below cannot fail with a
            // missing key.
            if (!agendaManagerInfo.System.UrlCommands.ContainsKey("Action"))
                agendaManagerInfo.System.UrlCommands.Add("Action", "default");

            // For example, 90000000 ms is 25 hours. With an epoch at midnight, From is the next
            // day and To is the day after it. If parsing fails, the value stays DateTime.MinValue
            // and FilterOnDate is still true.
            if (agendaManagerInfo.System.UrlCommands.ContainsKey("selectionFrom"))
            {
                agendaManagerInfo.System.FilterOnDate = true;

                DateTime dtDateTime = DateTime.MinValue;
                try
                {
                    dtDateTime = epoch.AddMilliseconds(double.Parse(agendaManagerInfo.System.UrlCommands["selectionFrom"]));

                }
                catch (Exception _ex) { Monitoring.Log("selectionFrom: " + _ex.ToString()); }

                agendaManagerInfo.System.SelectionFromDate = dtDateTime.Date;
                agendaManagerInfo.System.SelectionToDate = dtDateTime.Date.AddDays(1);
            }

            // The short form sets only the From date and leaves any To date unchanged.
            if (agendaManagerInfo.System.UrlCommands.ContainsKey("selectionFromShort"))
            {
                agendaManagerInfo.System.FilterOnDate = true;

                DateTime dtDateTime = DateTime.MinValue;
                try
                {
                    dtDateTime = epoch.AddMilliseconds(double.Parse(agendaManagerInfo.System.UrlCommands["selectionFromShort"]));

                }
                catch (Exception _ex) { Monitoring.Log("selectionFrom: " + _ex.ToString()); }

                agendaManagerInfo.System.SelectionFromDate = dtDateTime.Date;
            }

            // Handled after selectionFrom, so it replaces that To value. To is midnight after the
            // given day, which makes the given day part of the range.
            if (agendaManagerInfo.System.UrlCommands.ContainsKey("selectionTo"))
            {
                agendaManagerInfo.System.FilterOnDate = true;

                DateTime dtDateTime = DateTime.MinValue;
                try
                {
                    dtDateTime = epoch.AddMilliseconds(double.Parse(agendaManagerInfo.System.UrlCommands["selectionTo"]));
                }
                catch (Exception _ex) { Monitoring.Log("selectionTo: " + _ex.ToString()); }

                agendaManagerInfo.System.SelectionToDate = dtDateTime.Date.AddDays(1);
            }

            // showIndex alone decides the admin flag used by the menus.
            agendaManagerInfo.User.IsAdmin = showIndex;

            // A non-admin without a context parameter always gets the context of the member passed
            // in. If a member parameter was given, that member is kept, but the context still
            // comes from the passed-in member. An admin may stay without a context here;
            // GetContextsOptionSelect later picks the first one.
            if (agendaManagerInfo.Context == null)
            {
                if (!agendaManagerInfo.User.IsAdmin)
                {
                    if (agendaManagerInfo.Member == null)
                    {
                        agendaManagerInfo.Member = member;
                        agendaManagerInfo.Context = _admin.GetAppointmentsContext(member.Context);
                    }
                    else
                    {
                        // Same context as member
                        agendaManagerInfo.Context = _admin.GetAppointmentsContext(member.Context);
                    }
                }
            }

            // Get current user
            string CurrentLocation = agendaManagerInfo.System.BaseLocation;
            // The user name is only set when the session has a User entry.
            if (request.Session.ContainsKey("User")) { agendaManagerInfo.User.Name = request.Session["User"].ToString(); }


            // Create complete URL
            if (agendaManagerInfo.Member != null)
            {
                // The member id is URL-escaped. Each known Action value is written in fixed
                // casing, so PREVIEW gives &Action=Preview; any other value adds no Action.
                if (agendaManagerInfo.Member != null)
                {
                    CurrentLocation += "?member=" + Uri.EscapeDataString(agendaManagerInfo.Member.Id);
                }

                if (agendaManagerInfo.System.UrlCommands["Action"].ToLower() == "default")
                { CurrentLocation += "&Action=default"; }
                else if (agendaManagerInfo.System.UrlCommands["Action"].ToLower() == "preview")
                { CurrentLocation += "&Action=Preview"; }
                else if (agendaManagerInfo.System.UrlCommands["Action"].ToLower() == "-preview")
                { CurrentLocation += "&Action=-Preview"; }
                else if (agendaManagerInfo.System.UrlCommands["Action"].ToLower() == "appwizard")
                { CurrentLocation += "&Action=AppWizard"; }
            }

            // Without a member, CurrentLocation stays equal to BaseLocation.
            agendaManagerInfo.System.CurrentLocation = CurrentLocation;
        }

        /// <summary>
        /// Parses the request into agendaManagerInfo first, because Build reads it. Then it sets
        /// no-cache headers and a content security policy, and sends the filled template.
        /// </summary>
        private void SendTemplatePage(string input, IHttpRequest request, bool showIndex, AppointmentsMember member, SortedDictionary<string, string> parameters)
        {
            // Dispatch Agenda parameters to Appointment/plugin & build a context menu structure

            this.ReadRequestContext(input, request, showIndex, member, parameters);

            // This local string hides the epoch field for the rest of the method.
            string epoch;

            DateTime dtUTCNow = DateTime.UtcNow;
            epoch = dtUTCNow.ToString("r");//Sat, 29 Oct 1994 19:43:31 GMT

            // Date and Expires are both set to the current time, which, together with
            // Cache-Control, stops the page from being served from cache.
            request.Response.Headers.Add("Date", epoch);
            request.Response.Headers.Add("Cache-Control", "no-cache, no-store, must-revalidate");
            request.Response.Headers.Add("Expires", epoch);
            // Content is allowed only from the page's own origin, and inline scripts and styles
            // are permitted.
            request.Response.Headers.Add("Content-Security-Policy",
                "default-src 'self';" +
                "img-src 'self'; media-src 'self';" +
                "script-src 'self' 'unsafe-inline';" +
                "style-src 'self'  'unsafe-inline';");

            // The template text passed in as input is filled by Build and sent as text/html.
            request.Response.SendText(this.Build(input), "text/html");
        }

        /// <summary>
        /// Replaces each comment placeholder in the template with generated text, one after
        /// another. Replace changes every occurrence, and a null value such as a missing user name
        /// removes the placeholder. An exception stops the remaining replacements, and the partly
        /// filled template is returned.
        /// </summary>
        private string Build(string input)
        {
            string sResult = input;
            string _content = string.Empty;

            // Build dynamic content i.e. menus han list

            try
            {
                // Get user
                sResult = sResult.Replace("<!-- |$BELNOLIA_USER_ID$| -->", agendaManagerInfo.User.Name);
                sResult = sResult.Replace("<!-- |$BELNOLIA_LOCATION$| -->", agendaManagerInfo.System.CurrentLocation);
                sResult = sResult.Replace("<!-- |$BELNOLIA_TITLE$| -->", agendaManagerInfo.System.Title);

                // OpenedMenu runs first because its option lists may set agendaManagerInfo Context
                // and Member. Configuration, MemberMenu and Menus, which run next, then write
                // those ids.
                sResult = sResult.Replace("<!-- |$OPEN_MENU$| -->", OpenedMenu());
                sResult = sResult.Replace("<!-- |$CONFIGURATION$| -->", Configuration());
                sResult = sResult.Replace("<!-- |$LEFT_MENUS$| -->", MemberMenu(null));
                sResult = sResult.Replace("<!-- |$CONTEXT_MENUS$| -->", Menus());
                _content = RetrieveInfo();
                sResult = sResult.Replace("<!-- |$BELNOLIA_CONTENT$| -->", _content);

            }
            catch (Exception _ex)
            {
                // Errors are only logged at Info level, and the caller still gets a page.
                ZalriRex.AgendaServer.Tools.Log("VSA4Seat::Build: Error occured - " + _ex, ZalriRex.AgendaServer.Tools.LogType.Info);
            }

            return sResult;
        }

        /// <summary>
        /// Writes a Configuration heading and an empty content div whose data-context and
        /// data-member carry the current ids. A missing context or member gives an empty attribute.
        /// </summary>
        private string Configuration()
        {
            StringBuilder sbResult = new StringBuilder();

            try
            {
                sbResult.Append("<h1 class=\"menuConfiguration\">Configuration</h1>");
                sbResult.Append("<div class=\"menu menuItem\">");
                sbResult.Append("<h2 class=\"menuitem opened\">Configuration<span></span></h2>");
                sbResult.AppendFormat("<div class=\"menuitemContent\" data-context=\"{0}\"", (agendaManagerInfo.Context != null ? agendaManagerInfo.Context.Id : ""));
                sbResult.AppendFormat(" data-member=\"{0}\">", (agendaManagerInfo.Member == null ? "" : agendaManagerInfo.Member.Id));
                sbResult.Append("</div>");
            }
            catch (Exception ex)
            {
                ZalriRex.AgendaServer.Tools.Log("VSA4Seat::Configuration: Error occured - " + ex, ZalriRex.AgendaServer.Tools.LogType.Info);
            }

            return sbResult.ToString();
        }

        /// <summary>
        /// Writes the Appointments menu block. The context argument only fills id attributes, and
        /// null or empty gives empty ids, as with the null that Build passes.
        /// </summary>
        private string MemberMenu(string context)
        {
            StringBuilder sbResult = new StringBuilder();

            try
            {
                string letContext = (!string.IsNullOrEmpty(context) ? context : string.Empty);

                sbResult.AppendFormat("<h1 id='{0}' class=\"menuMembers\">Appointments</h1>", letContext);
                sbResult.Append("<div class=\"menu menuItem\">");
                sbResult.AppendFormat("<h2 id='{0}' class=\"menuitem opened\"><span></span></h2>", letContext);
                sbResult.AppendFormat("<div class=\"menuitemContent\" data-context=\"{0}\"", (agendaManagerInfo.Context == null ? "" : agendaManagerInfo.Context.Id));
                sbResult.AppendFormat(" data-member=\"{0}\">", (agendaManagerInfo.Member == null ? "" : agendaManagerInfo.Member.Id));
                sbResult.AppendFormat("<div id='{0}'/></div>", letContext);
                sbResult.Append("</div>");
            }
            catch (Exception ex)
            {
                ZalriRex.AgendaServer.Tools.Log("VSA4Seat::MemberMenu: Error occured - " + ex, ZalriRex.AgendaServer.Tools.LogType.Info);
            }

            return sbResult.ToString();
        }

        /// <summary>
        /// Writes the Member menu block with an empty contextMenu div and the current ids as data
        /// attributes.
        /// </summary>
        private string Menus()
        {
            StringBuilder sbResult = new StringBuilder();

            try
            {
                sbResult.Append("<h1 class=\"menuContext\">Member</h1>");
                sbResult.Append("<div class=\"menu menuItem\">");
                sbResult.Append("<h2 class=\"menuitem opened selectMemberContext\"><span></span></h2>");
                sbResult.AppendFormat("<div class=\"menuitemContent\" data-context=\"{0}\"", (agendaManagerInfo.Context != null ? agendaManagerInfo.Context.Id : ""));
                sbResult.AppendFormat(" data-member=\"{0}\">", (agendaManagerInfo.Member == null ? "" : agendaManagerInfo.Member.Id));
                sbResult.AppendFormat("<div class=\"contextMenu\"/></div>");
                sbResult.Append("</div>");
            }
            catch (Exception ex)
            {
                ZalriRex.AgendaServer.Tools.Log("VSA4Seat::Menus: Error occured - " + ex, ZalriRex.AgendaServer.Tools.LogType.Info);
            }

            return sbResult.ToString();
        }

        /// <summary>
        /// Uses the default of showing the full context block.
        /// </summary>
        private string Tabs(string context)
        {
            return Tabs(context, true);
        }

        /// <summary>
        /// The settings can override the argument. MultipleContextsDefault equal to true forces the
        /// full block; otherwise MultipleContexts equal to false forces the short one. Any
        /// exception while reading settings is ignored, and the argument's value is kept.
        /// </summary>
        private string Tabs(string context, bool _isDefaultProperty)
        {
            StringBuilder sbResult = new StringBuilder();

            try
            {
                string letContext = (!string.IsNullOrEmpty(context) ? context : string.Empty);
                bool bDefault = _isDefaultProperty;

                try
                {
                    if (Settings["MultipleContextsDefault"].ToLower() == "true")
                    {
                        bDefault = true;
                    }
                    else if (Settings["MultipleContexts"].ToLower() == "false")
                    {
                        bDefault = false;
                    }
                }
                catch
                {
                    // Nothing
                }

                // True writes the full Context block; false writes a single Change context
                // heading.
                if (bDefault)
                {
                    sbResult.AppendFormat("<h1 id='{0}' class=\"menuContext\">Context</h1>", letContext);
                    sbResult.Append("<div class=\"menu menuItem\">");
                    sbResult.AppendFormat("<h2 id='{0}' class=\"menuitem opened\"><span></span></h2>", letContext);
                    sbResult.AppendFormat("<div class=\"menuitemContent\" data-context=\"{0}\"", (agendaManagerInfo.Context == null ? "" : agendaManagerInfo.Context.Id));
                    sbResult.AppendFormat(" data-member=\"{0}\">", (agendaManagerInfo.Member == null ? "" : agendaManagerInfo.Member.Id));
                    sbResult.AppendFormat("<div id='{0}'/></div>", letContext);
                    sbResult.Append("</div>");
                }
                else
                {
                    // CONTEXTVALUE is written as literal text in data-context.
                    sbResult.AppendFormat(
                        "<div class=\"menu contextCollection\"><h2 id='{0}' data-context='CONTEXTVALUE' class=\"menuitem active dfContext\">Change context<span></span></h2></div>",
                        letContext);
                }
            }
            catch (Exception ex)
            {
                ZalriRex.AgendaServer.Tools.Log("VSA4Seat::Tabs: Error occured - " + ex, ZalriRex.AgendaServer.Tools.LogType.Info);
            }

            return sbResult.ToString();
        }

        private string MemberTabs(string context)
        {
            return MemberTabs(context, true);
        }

        /// <summary>
        /// Same as Tabs, but both checks read MultipleContexts. True or false, ignoring case,
        /// decides; any other value keeps the argument.
        /// </summary>
        private string MemberTabs(string context, bool _isDefaultProperty)
        {
            StringBuilder sbResult = new StringBuilder();

            try
            {
                string letContext = (!string.IsNullOrEmpty(context) ? context : string.Empty);
                bool bDefault = _isDefaultProperty;

                try
                {
                    if (Settings["MultipleContexts"].ToLower() == "true")
                    {
                        bDefault = true;
                    }
                    else if (Settings["MultipleContexts"].ToLower() == "false")
                    {
                        bDefault = false;
                    }
                }
                catch
                {
                    // Nothing
                }

                if (bDefault)
                {
                    sbResult.AppendFormat("<h1 id='{0}' class=\"menuMembers\">Member</h1>", letContext);
                    sbResult.Append("<div class=\"menu menuItem\">");
                    sbResult.AppendFormat("<h2 id='{0}' class=\"menuitem opened\">Change member<span></span></h2>", letContext);
                    sbResult.AppendFormat("<div class=\"menuitemContent\" data-context=\"{0}\"", (agendaManagerInfo.Context == null ? "" : agendaManagerInfo.Context.Id));
                    sbResult.AppendFormat(" data-member=\"{0}\">", (agendaManagerInfo.Member == null ? "" : agendaManagerInfo.Member.Id));
                    sbResult.AppendFormat("<div id='{0}'/></div>", letContext);
                    sbResult.Append("</div>");
                }
                else
                {
                    // MEMBERVALUE is written as literal text in data-member.
                    sbResult.AppendFormat(
                        "<div class=\"menu memberCollection\"><h2 id='{0}' data-member='MEMBERVALUE' class=\"menuitem active dfMember\">Change member<span></span></h2></div>",
                        letContext);
                }
            }
            catch (Exception ex)
            {
                ZalriRex.AgendaServer.Tools.Log("VSA4Seat::Menus: Error occured - " + ex, ZalriRex.AgendaServer.Tools.LogType.Info);
            }

            return sbResult.ToString();
        }

        /// <summary>
        /// Admins get the options menu first. Every user then gets the contacts block and the
        /// appointments header.
        /// </summary>
        private string OpenedMenu()
        {
            StringBuilder sbResult = new StringBuilder();

            try
            {
                if (this.agendaManagerInfo.User.IsAdmin)
                {
                    sbResult.Append(MenusOptions());
                }

                sbResult.Append(ContactHistory());

                sbResult.Append(LoadAppointmentsHeader());
            }
            catch (Exception _ex)
            {
                ZalriRex.AgendaServer.Tools.Log("VSA4Seat::OpenedMenu: Error occured - " + _ex, ZalriRex.AgendaServer.Tools.LogType.Info);
            }

            return sbResult.ToString();
        }

        /// <summary>
        /// Builds the Options menu with the context selector and the member selector. Any error,
        /// including one from the selectors, is logged, and the markup built so far is returned.
        /// </summary>
        private string MenusOptions()
        {
            StringBuilder sbResult = new StringBuilder();

            try
            {
                // Options part
                sbResult.Append("<h1 class='menuOptions'>Options</h1>");
                sbResult.Append("<div class='menu menuOptions'>");
                sbResult.Append("<h2 class='menuitem opened'>Context<span></span></h2>");
                sbResult.Append("<div class='menuitemContent'>");
                sbResult.Append("<div>");
                sbResult.Append("<label for=\"selectcontext\">Context</label>");
                sbResult.Append(GetContextsOptionSelect());
                sbResult.Append("</div></div>");
                sbResult.Append("<h2 class='menuitem opened'>Agenda<span></span></h2><div class='menuitemContent'><div>");
                sbResult.Append(GetMembersOptionSelect());
                sbResult.Append("<br/>");
                sbResult.Append("</div></div>");
                sbResult.Append("</div>");
            }
            catch (Exception ex)
            {
                ZalriRex.AgendaServer.Tools.Log("VSA4Seat::MenusOptions: Error occured - " + ex, ZalriRex.AgendaServer.Tools.LogType.Info);
            }

            return sbResult.ToString();
        }

        /// <summary>
        /// Writes one option per context and marks the current context as selected. If none is set
        /// yet, the first context becomes current and is selected. That change stays on
        /// agendaManagerInfo. With no contexts, Context stays null, and the member selector that
        /// follows then throws.
        /// </summary>
        private string GetContextsOptionSelect()
        {
            StringBuilder sbResult = new StringBuilder();

            sbResult.AppendLine("<SELECT ID='Member:context' class='context'>");
            foreach (AppointmentsContext asContext in this._admin.AppointmentsContexts)
            {
                if (this.agendaManagerInfo.Context == null)
                    this.agendaManagerInfo.Context = asContext;

                string letSelected = "";

                if (this.agendaManagerInfo.Context.Id == asContext.Id)
                {
                    letSelected = "selected";
                }

                // Only the option whose Id matches the current context gets the selected
                // attribute.
                sbResult.AppendLine(string.Format("<OPTION VALUE={0} {1} >{2}</OPTION>", asContext.Id, letSelected, asContext.Description));
            }
            sbResult.AppendLine("</SELECT>");
            sbResult.AppendLine();

            return sbResult.ToString();
        }

        /// <summary>
        /// Lists the members of the current context and marks the current member as selected. If
        /// none is set, the first member becomes current. A context without members gives a heading
        /// in place of the list.
        /// </summary>
        private string GetMembersOptionSelect()
        {
            StringBuilder sbResult = new StringBuilder();

            if (this.agendaManagerInfo.Context.Members.Count > 0)
            {
                sbResult.AppendLine("<label for=\"selectmember\">Member</label><SELECT ID='Member:member' class='member'>");
                foreach (AppointmentsMember amMember in this.agendaManagerInfo.Context.Members)
                {
                    string letSelected = "";

                    // Once this sets the member, the id comparison below marks that first member
                    // as selected.
                    if (this.agendaManagerInfo.Member == null)
                        this.agendaManagerInfo.Member = amMember;

                    if (this.agendaManagerInfo.Member != null)
                    {
                        if (this.agendaManagerInfo.Member.Id == amMember.Id)
                        {
                            letSelected = "selected";
                        }
                    }

                    sbResult.AppendLine(string.Format("<OPTION VALUE={0} {1} >{2}</OPTION>", amMember.Id, letSelected, amMember.Description));
                }
                sbResult.AppendLine("</SELECT>");
                sbResult.AppendLine();
            }
            else
            {
                sbResult.AppendLine(@"<h1>No contexts linked</h1>");
            }

            return sbResult.ToString();
        }

        /// <summary>
        /// Writes the Contacts menu with one Toggle Contacts item. data-OPENING_DTM is the number
        /// of milliseconds from epoch to SelectionFromDate, the reverse of how ReadRequestContext
        /// parses dates. Example: with an epoch at midnight, selectionFrom 90000000 gives From at
        /// the next day and a value of 86400000 here.
        /// </summary>
        private string ContactHistory()
        {
            StringBuilder sbResult = new StringBuilder();

            try
            {
                sbResult.Append("<h1 class=\"menuContactHistory\">Contacts</h1>");
                sbResult.Append("<div class=\"menu menuContactHistory\">");
                sbResult.Append("<h2 class=\"menuitem opened\">Action</h2>");
                sbResult.Append("<div class=\"menuitemContent\">");
                sbResult.Append("<div>");
                sbResult.AppendFormat("<li id='SHOW_INTERACTIONS' data-OPENING_DTM={0}", (agendaManagerInfo.System.SelectionFromDate - epoch).TotalMilliseconds);
                sbResult.AppendFormat(" data-context='{0}'", (agendaManagerInfo.Context == null ? "" : agendaManagerInfo.Context.Id));
                sbResult.AppendFormat(" data-member='{0}' class=\"filterProject\">Toggle Contacts</li>", (agendaManagerInfo.Member != null ? agendaManagerInfo.Member.Id : ""));
                sbResult.Append("</div>");
                sbResult.Append("</div></div>");
            }
            catch (Exception _ex)
            {
                ZalriRex.AgendaServer.Tools.Log("VSA4Seat::MemberMenu: Error occured - " + _ex, ZalriRex.AgendaServer.Tools.LogType.Info);
            }

            return sbResult.ToString();
        }

        #endregion

    }
}
