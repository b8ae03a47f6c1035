/*
 * Handles three appointment requests: two of them record a new appointment, and one reads an
 * appointment back as an XML document for a client-side script. The save handlers read the member,
 * context, scheduled date, duration, comments and custom parameters from the request's parameter
 * dictionary and reject the request on each missing or invalid value. They then open a connection
 * to the context's database and run the insert_appointments stored procedure under a freshly
 * generated id. The read handler resolves a context, runs sel_appointments_outport_by_uuid and
 * writes the row's dates and the name parts split from its custom parameters as putintojs elements
 * holding JavaScript assignments, each value passed through JsLiteral. All three handlers use the
 * _admin lookups, the config connection helpers and the Monitoring log, and each closes its
 * connection in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Text;

using Microsoft.JScript;

using ZalriRex.Admin;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Configuration;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Data;

namespace A
{
    partial class CK : BaseApplication , ILegacyAuthorization
    {
        /// <summary>
        /// Validates the appointment fields from parameters, stores one appointment through
        /// insert_appointments and answers with an XML response naming the context and member ids.
        /// A member passed in by the caller is used as is; only when it is null is it looked up
        /// from the memberid parameter. The authorized flag is not read here.
        /// </summary>
        private void SaveAppointmentsFile(IHttpRequest request, bool authorized, AppointmentsMember member, SortedDictionary<string, string> parameters)
        {
            StringBuilder output = new StringBuilder();
            // The Unix epoch, used below to turn the scheduledDate parameter, given in
            // milliseconds, into a DateTime.
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            AppointmentsContext context = null;
            string appointmentId;
            DateTime scheduledDate = DateTime.MinValue;
            // DateTime.MinValue and int.MinValue act as "not set" markers for the date and
            // duration, and the checks further down compare against them.
            int duration = int.MinValue;
            string comments = null;
            string customParameters = null;

            // Format "N" gives 32 hex digits with no hyphens; this becomes the stored
            // appointment's uuid. A new id is made on every call, so repeating the same request
            // stores a second row.
            System.Guid uuid = System.Guid.NewGuid();
            appointmentId = uuid.ToString(@"N");
            scheduledDate = DateTime.MinValue;
            duration = int.MinValue;
            comments = null;
            customParameters = null;

            try
            {
                // The only check that returns at once; every later check calls Reject and lets the
                // remaining checks run.
                if (parameters == null)
                {
                    request.Reject(404, @"Parameters missing");
                    return;
                }

                
                try
                {
                    // A member supplied by the caller skips the memberid lookup entirely.
                    if (member == null)
                    {
                        if (parameters.ContainsKey(@"memberid"))
                        {
                            // A lookup that throws is caught below, logged and rejected as an
                            // invalid memberid.
                            member = _admin.GetAppointmentsMember(parameters[@"memberid"]);
                            if (member == null)
                            {
                                request.Reject(404, @"Member not known");
                            }
                        }
                        else
                        {
                            request.Reject(404, @"Missing parameter");
                        }
                    }
                }
                catch( Exception ex)
                {
                    IMonitoring monitoring = BaseApplication.Monitoring;
                    string source = @"Exception in saveAppointmentsFile: contextid => exception: ";
                    Exception ex2 = ex;
                    monitoring.Log(source + ((ex2 != null) ? ex2.ToString() : null));
                    request.Reject(404, @"Invalid memberid");
                }

                // The context is always taken from the contextid parameter; here it is never
                // derived from the member.
                try
                {
                    if (parameters.ContainsKey(@"contextid"))
                    {
                        // The context returned here decides which database the insert runs
                        // against, through config.CreateConnectionNoInitialCatalog and
                        // GetInitialCatalog.
                        context = _admin.GetAppointmentsContext(parameters[@"contextid"]);
                        if (context == null)
                        {
                            request.Reject(404, @"Context not known");
                        }
                    }
                    else
                    {
                        request.Reject(404, @"Missing parameter");
                    }
                }
                catch (Exception ex)
                {
                    IMonitoring monitoring = BaseApplication.Monitoring;
                    string source = @"Exception in saveAppointmentsFile: contextid => exception: ";
                    Exception ex2 = ex;
                    monitoring.Log(source + ((ex2 != null) ? ex2.ToString() : null));
                    request.Reject(404, @"Invalid contextid");
                }
                try
                {
                    if (parameters.ContainsKey(@"scheduledDate"))
                    {
                        // The value is milliseconds since 1970-01-01; for example "86400000" gives
                        // 1970-01-02 00:00. A non-numeric value makes double.Parse throw, which
                        // the catch below reports as an invalid scheduled date.
                        scheduledDate = epoch.AddMilliseconds(double.Parse(parameters[@"scheduledDate"]));
                        // The result equals DateTime.MinValue only for exactly -62135596800000 ms,
                        // which is 719162 days before the epoch; a value further back than that
                        // throws instead and lands in the catch.
                        if (scheduledDate == DateTime.MinValue)
                        {
                            request.Reject(404, @"Scheduled date can not be empty");
                        }
                    }
                    else
                    {
                        request.Reject(404, @"Missing parameter");
                    }
                }
                catch (Exception ex)
                {
                    IMonitoring monitoring = BaseApplication.Monitoring;
                    string source = @"Exception in saveAppointmentsFile: scheduledDate => exception: ";
                    Exception ex2 = ex;
                    monitoring.Log(source + ((ex2 != null) ? ex2.ToString() : null));
                    request.Reject(404, @"Invalid scheduled date");
                }

                try
                {
                    if (parameters.ContainsKey(@"durationMinutes"))
                    {
                        // int.Parse throws on non-numeric or out-of-range text, and that is
                        // reported as an invalid duration.
                        duration = int.Parse(parameters[@"durationMinutes"]);
                        // Only the text "-2147483648" parses to the int.MinValue marker and is
                        // rejected as empty.
                        if (duration == int.MinValue)
                        {
                            request.Reject(404, @"Duration can not be empty");
                        }
                    }
                    else
                    {
                        request.Reject(404, @"Missing parameter");
                    }
                }
                catch (Exception ex)
                {
                    IMonitoring monitoring = BaseApplication.Monitoring;
                    string source = @"Exception in saveAppointmentsFile: durationMinutes => exception: ";
                    Exception ex2 = ex;
                    monitoring.Log(source + ((ex2 != null) ? ex2.ToString() : null));
                    request.Reject(404, @"Invalid duration");
                }
                

                try
                {
                    if (parameters.ContainsKey(@"comments"))
                    {
                        // An empty string passes this check; only a null value stored under the
                        // key is rejected.
                        comments = parameters[@"comments"];
                        if (comments == null)
                        {
                            request.Reject(404, @"Comments can not be empty");
                        }
                    }
                    else
                    {
                        request.Reject(404, @"Missing parameter");
                    }
                }
                catch (Exception ex)
                {
                    IMonitoring monitoring = BaseApplication.Monitoring;
                    string source = @"Exception in saveAppointmentsFile: comments => exception: ";
                    Exception ex2 = ex;
                    monitoring.Log(source + ((ex2 != null) ? ex2.ToString() : null));
                    request.Reject(404, @"Invalid comments");
                }

                try
                {
                    if (parameters.ContainsKey(@"customParameters"))
                    {
                        // The whole custom parameter string is stored as is; GetAppointmentsFile
                        // later splits it on a backslash and on dashes into name parts.
                        customParameters = parameters[@"customParameters"];
                        if (customParameters == null)
                        {
                            request.Reject(404, @"Custom parameters can not be empty");
                        }
                    }
                    else
                    {
                        request.Reject(404, @"Missing parameter");
                    }
                }
                catch (Exception ex)
                {
                    IMonitoring monitoring = BaseApplication.Monitoring;
                    string source = @"Exception in saveAppointmentsFile: customParameters => exception: ";
                    Exception ex2 = ex;
                    monitoring.Log(source + ((ex2 != null) ? ex2.ToString() : null));
                    request.Reject(404, @"Invalid custom prameters");
                }
            }
            catch (Exception ex)
            {
                // Catches anything thrown outside the per-field try blocks above and rejects with
                // a general parameter message.
                IMonitoring monitoring = BaseApplication.Monitoring;
                string source = @"Exception in saveAppointmentsFile: parameter checks => exception: ";
                Exception ex2 = ex;
                monitoring.Log(source + ((ex2 != null) ? ex2.ToString() : null));
                request.Reject(404, @"Cannot determine parameters");
            }
            // Only a missing context or member stops the method before the database step; a
            // rejected date, duration, comment or custom parameter does not return here.
            if (context == null || member == null)
            {
                return;
            }

            // The connection is created without an initial catalog and switched to the context's
            // catalog after Open, so one helper serves every context's database.
            SqlConnection sqlconnection = config.CreateConnectionNoInitialCatalog(context.Id);

            SqlConnectionExtension.MonitorConnection(sqlconnection);
            // Open happens before the try, so a failure to open propagates to the caller and the
            // finally block is not reached.
            sqlconnection.Open();

            try
            {
                sqlconnection.ChangeDatabase(config.GetInitialCatalog(context.Id));

                // The response opens with response, appointmentsFile and import elements; the
                // matching closing tags are written after the insert succeeds.
                StringBuilder sb = output.AppendLine(@"<response>");
                sb = output.AppendLine(@"<appointmentsFile>");
                sb = output.AppendLine(@"<import>");

                // Each empty AppendLine adds only a line break to the XML text.
                sb = output.AppendLine(@"");
                sb = output.AppendLine(@"");
                output.AppendLine(@"");
                sb = output.AppendLine(@"");
                sb = output.AppendLine(@"");
                output.AppendLine(@"");
                output.AppendLine(@"");
                sb = output.AppendLine(@"");
                sb = output.AppendLine(@"");
                sb = output.AppendLine(@"");
                sb = output.AppendLine(@"");

                // insert_appointments receives all seven values by name; the uuid is the id
                // generated at the start of the method.
                SqlCommand c_appointments = sqlconnection.CreateCommand();
                c_appointments.CommandType = System.Data.CommandType.StoredProcedure;
                c_appointments.CommandText = "insert_appointments";
                SqlParameter i_uuid = c_appointments.Parameters.AddWithValue("uuid", appointmentId);
                SqlParameter i_context_id = c_appointments.Parameters.AddWithValue("context_id", context.Id);
                SqlParameter i_member_id = c_appointments.Parameters.AddWithValue("member_id", member.Id);
                SqlParameter i_scheduleddate = c_appointments.Parameters.AddWithValue("scheduled_date", scheduledDate);
                SqlParameter i_durationminutes = c_appointments.Parameters.AddWithValue("duration_minutes", duration);
                SqlParameter i_comments = c_appointments.Parameters.AddWithValue("comments", comments);
                SqlParameter i_customparameters = c_appointments.Parameters.AddWithValue("customparameters", customParameters);

                // The affected-row count is kept in result and is not reported in the response.
                int result = c_appointments.ExecuteNonQuery();

                sb = output.AppendLine(@"</import>");
                sb = output.AppendLine(@"");
                // The third format argument, a double quote, is {0}, so with ids 7 and 12 this
                // writes <result contextid="7" memberid="12" />.
                sb = output.AppendFormat(@"<result contextid={0}{1}{0} memberid={0}{2}{0} />", context.Id, member.Id, '"');
                sb = output.AppendLine(@"");
                sb = output.AppendLine(@"</appointmentsFile>");
                sb = output.AppendLine(@"</response>");

                // The whole buffer is sent as one text/xml body only after the insert has
                // returned.
                request.Response.SendText(output.ToString(), "text/xml");
            }
            catch (Exception ex)
            {
                // Any failure from ChangeDatabase, the insert or sending is logged with the full
                // exception text and answered with status 500.
                Monitoring.Log(@"Exception in saveAppointmentsFile:" + ex);
                request.Reject(500, @"Internal Error in saveAppointmentsFile");

                // The error elements are appended to whatever the buffer already holds, so the
                // text sent here includes the opening tags written before the failure.
                StringBuilder sb = output.AppendLine(@"<errorstring>Internal Error in saveAppointmentsFile</errorstring>");
                sb = output.AppendLine(@"");
                sb = output.AppendFormat(@"<result contextid={0}{1}{0} memberid={0}{2}{0} />", context.Id, member.Id, '"');
                sb = output.AppendLine(@"");
                sb = output.AppendLine(@"</appointmentsfile>");
                sb = output.AppendLine(@"</response>");

                request.Response.SendText(output.ToString(), "text/xml");
            }
            finally
            {
                // Runs on success and failure alike once the connection was opened.
                sqlconnection.Close();
            }
        }

        /// <summary>
        /// Reads one appointment by the id parameter and answers with XML whose putintojs elements
        /// carry JavaScript assignments for the start time, change time, file id, sheet name,
        /// member id, context id and the name parts split from the stored custom parameters. The
        /// member argument and the authorized flag are not read; the member used in the output is
        /// the one looked up from memberid.
        /// </summary>
        private void GetAppointmentsFile(IHttpRequest request, bool authorized, AppointmentsMember member, SortedDictionary<string, string> parameters)
        {
            StringBuilder output = new StringBuilder();

            AppointmentsContext context = null;
            AppointmentsMember requestedMember = null;
            // The id parameter is passed to the stored procedure as its uuid and echoed back as
            // tmp_sheetname.
            string contactId = null;                        //Contact id from URL

            SqlConnection sqlconnection;
            try
            {
                // Every parameter here is optional; absent keys simply leave their variable null.
                if (parameters.ContainsKey(@"id"))
                {
                    contactId = parameters[@"id"];
                }
                // An explicit contextid takes precedence over the context of a looked-up member.
                if (parameters.ContainsKey(@"contextid"))
                {
                    context = _admin.GetAppointmentsContext(parameters[@"contextid"]);
                }
                if (parameters.ContainsKey(@"memberid"))
                {
                    requestedMember = _admin.GetAppointmentsMember(parameters[@"memberid"]);
                }
                // Falls back to the requested member's Context value when no context was resolved
                // from contextid.
                if (context == null && requestedMember != null)
                {
                    context = _admin.GetAppointmentsContext(requestedMember.Context);
                }
                // A request with neither a known context nor a known member is rejected with 400
                // before any database work.
                if (context == null)
                {
                    request.Reject(400, @"Must specify a context or member ");
                    return;
                }
            }
            catch (Exception ex)
            {
                IMonitoring monitoring = BaseApplication.Monitoring;
                string source = @"Exception in getAppointmentsFile: Determining of audience: ";
                Exception ex2 = ex;
                monitoring.Log(source + ((ex2 != null) ? ex2.ToString() : null));
                request.Reject(500, @"Invalid parameters");
            }

            // As in the save handler, the connection is opened without a catalog and switched to
            // the context's database below.
            sqlconnection = config.CreateConnectionNoInitialCatalog(context.Id);
            SqlConnectionExtension.MonitorConnection(sqlconnection);
            sqlconnection.Open();

            try
            {
                sqlconnection.ChangeDatabase(config.GetInitialCatalog(context.Id));

                SqlCommand command1 = sqlconnection.CreateCommand();
                SqlCommand command2 = sqlconnection.CreateCommand();
                command2.CommandType = System.Data.CommandType.StoredProcedure;
                // The stored procedure is selected by the uuid taken from the id parameter; a
                // missing id sends a null value.
                command2.CommandText = @"sel_appointments_outport_by_uuid";
                command2.Parameters.AddWithValue("uuid", contactId);
                // Only the first row is read; any further rows are ignored.
                SqlDataReader reader = command2.ExecuteReader();

                StringBuilder sb = output.AppendLine(@"<response>");
                sb = output.AppendLine(@"<appointmentsFile>");
                sb = output.AppendLine(@"<import>");
                sb = output.AppendLine(@"");
                sb = output.AppendLine(@"");
                sb = output.AppendLine(@"");
                output.AppendLine(@"");
                sb = output.AppendLine(@"");
                sb = output.AppendLine(@"");
                sb = output.AppendLine(@"");
                // With no matching row, the else branch writes an Unknown error string instead of
                // the JavaScript assignments.
                if (reader.Read())
                {
                    // The casts assume scheduled_date and changedate hold non-null datetime
                    // values; anything else throws into the catch below.
                    DateTime time1 = (DateTime)reader["scheduled_date"];
                    DateTime time2 = (DateTime)reader["changedate"];
                    // The custom parameters column is read as text and, despite the variable name,
                    // is parsed here for name parts.
                    string phonenumber = reader["customParameters"].ToString();

                    // Splits on a backslash; only the segment after the first backslash is used,
                    // and any segments after a second backslash are ignored.
                    string[] splitphone = phonenumber.Split('\\');

                    string middleName = "";
                    string firstName = "";
                    string lastName = "";
                    string company = "";
                    string customer = "";

                    // Example: "555\0-Ann-Bo-Lee-Acme-X-Y" gives the segment
                    // "0-Ann-Bo-Lee-Acme-X-Y", which splits into seven dash-separated parts:
                    // middle name Ann, first name Bo, last name Lee, company Acme, and customer
                    // "XY" from parts 5 and 6 joined with no separator. Part 0 is never used.
                    if (splitphone.Length > 1)
                    {
                        string[] splitphone2 = splitphone[1].Split('-');

                        // A segment with no dash becomes the customer value on its own, and the
                        // name fields stay empty.
                        if (splitphone2.Length <= 1)
                        {
                            customer = String.Join("", splitphone2);
                        }
                        // With two to five parts the customer stays empty, because only a sixth
                        // part or more fills it.
                        if (splitphone2.Length > 1)
                        {
                            middleName = splitphone2[1];
                        }
                        if (splitphone2.Length > 2)
                        {
                            firstName = splitphone2[2];
                        }
                        if (splitphone2.Length > 3)
                        {
                            lastName = splitphone2[3];
                        }
                        if (splitphone2.Length > 4)
                        {
                            company = splitphone2[4];
                        }
                        // All parts from index 5 onward are joined without separators, so dashes
                        // inside the customer value are dropped.
                        if (splitphone2.Length > 5)
                        {
                            customer = String.Join("", splitphone2, 5, (splitphone2.Length - 5));
                        }
                    }
                    else
                    {
                        // With no backslash in the text, the whole string is treated as the
                        // customer value.
                        customer = phonenumber;
                    }

                    sb = output.AppendLine(@"");
                    sb = output.AppendLine(@"");
                    sb = output.AppendLine(@"");
                    sb = output.AppendLine(@"");
                    sb = output.AppendLine(@"");
                    output.AppendLine(@"");
                    // JavaScript Date months count from zero, so one is subtracted; a March 5,
                    // 2021 14:30:00 start becomes new Date( 2021, 2, 5, 14, 30, 0 ).
                    output.AppendFormat(@"<putintojs message=""tmp_importstarttime = new Date( {0}, {1}, {2}, {3}, {4}, {5} );"" />", time1.Year, (time1.Month - 1), time1.Day, time1.Hour, time1.Minute, time1.Second);
                    sb = output.AppendLine(@"");
                    sb = output.AppendLine(@"");
                    sb = output.AppendLine(@"");
                    sb = output.AppendLine(@"");
                    output.AppendLine(@"");
                    sb = output.AppendLine(@"");
                    output.AppendFormat(@"<putintojs message=""tmp_importstoptime = new Date( {0}, {1}, {2}, {3}, {4}, {5} );"" />", time2.Year, (time2.Month - 1), time2.Day, time2.Hour, time2.Minute, time2.Second);
                    sb = output.AppendLine(@"");
                    sb = output.AppendLine(@"");
                    sb = output.AppendLine(@"");
                    sb = output.AppendLine(@"");
                    sb = output.AppendLine(@"");
                    sb = output.AppendLine(@"");
                    sb = output.AppendLine(@"");
                    sb = output.AppendLine(@"");
                    sb = output.AppendLine(@"");
                    sb = output.AppendLine(@"");
                    sb = output.AppendLine(@"");
                    sb = output.AppendLine(@"");
                    // A null requested member gives an empty string before the " - ", so only the
                    // context description follows the dash.
                    sb = output.AppendFormat(@"<putintojs message=""tmp_fileid = '{0} - {1}';"" />", JsLiteral(requestedMember != null ? requestedMember.Description : null), JsLiteral(context.Description));
                    sb = output.AppendLine(@"");
                    // Every string value put into these single-quoted JavaScript strings goes
                    // through JsLiteral, so a quote, backslash or markup character in the data
                    // cannot close the string or the surrounding XML attribute.
                    sb = output.AppendFormat(@"<putintojs message=""tmp_sheetname = '{0}';"" />", JsLiteral(contactId));
                    // The cast to object lets both branches of the conditional share one type; a
                    // null member gives an empty member id.
                    output.AppendFormat(@"<putintojs message=""tmp_memberid = '{0}';"" />", JsLiteral(requestedMember != null ? (object)requestedMember.Id : null));
                    sb = output.AppendFormat(@"<putintojs message=""tmp_contextid = '{0}';"" />", JsLiteral(context.Id));
                    output.AppendLine(@"");
                    sb = output.AppendLine(@"");
                    sb = output.AppendLine(@"");
                    sb = output.AppendLine(@"");
                    sb = output.AppendLine(@"");
                    sb = output.AppendLine(@"");
                    sb = output.AppendLine(@"");
                    sb = output.AppendLine(@"");
                    sb = output.AppendLine(@"");
                    sb = output.AppendLine(@"");
                    sb = output.AppendLine(@"");
                    output.AppendLine(@"");
                    sb = output.AppendLine(@"");
                    sb = output.AppendLine(@"");
                    sb = output.AppendLine(@"");
                    sb = output.AppendLine(@"");
                    sb = output.AppendLine(@"");
                    // Each name part is written as its own assignment, in the order middle, first,
                    // last, company and customer (as tmp_prefix).
                    sb = output.AppendFormat(@"<putintojs message=""tmp_middlename = '{0}';"" />", JsLiteral(middleName));
                    sb = output.AppendLine(@"");
                    sb = output.AppendFormat(@"<putintojs message=""tmp_firstname = '{0}';"" />", JsLiteral(firstName));
                    sb = output.AppendLine(@"");
                    sb = output.AppendLine(@"");
                    sb = output.AppendLine(@"");
                    sb = output.AppendFormat(@"<putintojs message=""tmp_lastname = '{0}';"" />", JsLiteral(lastName));
                    sb = output.AppendLine(@"");
                    sb = output.AppendFormat(@"<putintojs message=""tmp_company = '{0}';"" />", JsLiteral(company));
                    output.AppendLine(@"");
                    sb = output.AppendLine(@"");
                    sb = output.AppendLine(@"");
                    sb = output.AppendLine(@"");
                    sb = output.AppendFormat(@"<putintojs message=""tmp_prefix = '{0}';"" />", JsLiteral(customer));
                    sb = output.AppendLine(@"");
                    sb = output.AppendLine(@"");
                    output.AppendLine(@"");
                } else {
                    // Written when the stored procedure returns no row for the given id.
                    sb = output.AppendLine(@"<errorstring>Unknown</errorstring>");
                    sb = output.AppendLine(@"");
                    sb = output.AppendLine(@"<result errorcode='0' />");
                }
                // The closing tags are written on a single line for both the found and the
                // not-found branch.
                sb = output.AppendLine(@"</import></appointmentsFile></response>");
                request.Response.SendText(output.ToString(), "text/xml");
            }
            catch (Exception ex)
            {
                // Failures after the connection opened are logged and answered with 500; in that
                // case no XML body is sent from this method.
                Monitoring.Log(@"Exception in getAppointmentsFile" + ex);
                request.Reject(500, @"Internal Error in getAppointmentsFile");
            }
            finally
            {
                // Closes the connection whether the read succeeded or failed.
                sqlconnection.Close();
            }
        }

        /// <summary>
        /// Turns any value into text that can sit inside a single-quoted JavaScript string within a
        /// double-quoted XML attribute. Null becomes an empty string, and other values use their
        /// ToString result.
        /// </summary>
        private static string JsLiteral(object value)
        {
            string text = value == null ? string.Empty : value.ToString();
            StringBuilder encoded = new StringBuilder(text.Length);
            foreach (char ch in text)
            {
                // Backslash, both quote marks, the three XML markup characters, control characters
                // below 0x20 and the two Unicode line separators are escaped, since each could end
                // or break the string or the attribute.
                if (ch == '\\' || ch == '\'' || ch == '"' || ch == '<' || ch == '>' || ch == '&' || ch < 0x20 || ch == '\u2028' || ch == '\u2029')
                {
                    encoded.AppendFormat("\\u{0:x4}", (int)ch);
                }
                else
                {
                    encoded.Append(ch);
                }
            }
            // Every other character, including non-ASCII letters, is copied through unchanged.
            return encoded.ToString();
        }

        /// <summary>
        /// Runs the same steps as SaveAppointmentsFile: it validates the same six fields, inserts
        /// through insert_appointments under a new uuid and answers with the same XML shape. Its
        /// log and rejection texts also use the saveAppointmentsFile name.
        /// </summary>
        private void GetAppointmentsFileEvent(IHttpRequest request, bool authorized, AppointmentsMember member, SortedDictionary<string, string> parameters)
        {
            StringBuilder output = new StringBuilder();

            // Milliseconds in the scheduledDate parameter are added to this 1970-01-01 epoch,
            // exactly as in the save handler.
            System.DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            AppointmentsContext context = null;
            string appointmentId;
            DateTime scheduleDate;
            int durationMinutes;
            string comments;
            string customParameters;

            // A fresh 32-hex-digit id is made per call, so each successful request adds a new
            // appointment row.
            System.Guid uuid = System.Guid.NewGuid();
            appointmentId = uuid.ToString(@"N");
            scheduleDate = DateTime.MinValue;
            durationMinutes = int.MinValue;
            comments = null;
            customParameters = null;

            try
            {
                if (parameters == null)
                {
                    request.Reject(404, @"Parameters missing");
                    return;
                }

                // A member supplied by the caller is kept; otherwise it comes from the memberid
                // parameter.
                try
                {
                    if (member == null)
                    {
                        if (parameters.ContainsKey(@"memberid"))
                        {
                            member = _admin.GetAppointmentsMember(parameters[@"memberid"]);
                            if (member == null)
                            {
                                request.Reject(404, @"Member not known");
                            }
                        }
                        else
                        {
                            request.Reject(404, @"Missing parameter");
                        }
                    }
                }
                catch (Exception ex)
                {
                    IMonitoring monitoring = BaseApplication.Monitoring;
                    string source = @"Exception in saveAppointmentsFile: contextid => exception: ";
                    Exception ex2 = ex;
                    monitoring.Log(source + ((ex2 != null) ? ex2.ToString() : null));
                    request.Reject(404, @"Invalid memberid");
                }

                // The context is looked up only from contextid; a missing key or unknown id
                // rejects with 404 but does not return at once.
                try
                {
                    if (parameters.ContainsKey(@"contextid"))
                    {
                        context = _admin.GetAppointmentsContext(parameters[@"contextid"]);
                        if (context == null)
                        {
                            request.Reject(404, @"Context not known");
                        }
                    }
                    else
                    {
                        request.Reject(404, @"Missing parameter");
                    }
                }
                catch (Exception ex)
                {
                    IMonitoring monitoring = BaseApplication.Monitoring;
                    string source = @"Exception in saveAppointmentsFile: contextid => exception: ";
                    Exception ex2 = ex;
                    monitoring.Log(source + ((ex2 != null) ? ex2.ToString() : null));
                    request.Reject(404, @"Invalid contextid");
                }
                // As above, the date is milliseconds since 1970, and only -62135596800000 ms
                // equals the DateTime.MinValue marker.
                try
                {
                    if (parameters.ContainsKey(@"scheduledDate"))
                    {
                        scheduleDate = epoch.AddMilliseconds(double.Parse(parameters[@"scheduledDate"]));
                        if (scheduleDate == DateTime.MinValue)
                        {
                            request.Reject(404, @"Scheduled date can not be empty");
                        }
                    }
                    else
                    {
                        request.Reject(404, @"Missing parameter");
                    }
                }
                catch (Exception ex)
                {
                    IMonitoring monitoring = BaseApplication.Monitoring;
                    string source = @"Exception in saveAppointmentsFile: scheduledDate => exception: ";
                    Exception ex2 = ex;
                    monitoring.Log(source + ((ex2 != null) ? ex2.ToString() : null));
                    request.Reject(404, @"Invalid scheduled date");
                }

                // Only the text "-2147483648" matches the int.MinValue "not set" marker;
                // non-numeric text throws into the catch.
                try
                {
                    if (parameters.ContainsKey(@"durationMinutes"))
                    {
                        durationMinutes = int.Parse(parameters[@"durationMinutes"]);
                        if (durationMinutes == int.MinValue)
                        {
                            request.Reject(404, @"Duration can not be empty");
                        }
                    }
                    else
                    {
                        request.Reject(404, @"Missing parameter");
                    }
                }
                catch (Exception ex)
                {
                    IMonitoring monitoring = BaseApplication.Monitoring;
                    string source = @"Exception in saveAppointmentsFile: durationMinutes => exception: ";
                    Exception ex2 = ex;
                    monitoring.Log(source + ((ex2 != null) ? ex2.ToString() : null));
                    request.Reject(404, @"Invalid duration");
                }

                try
                {
                    if (parameters.ContainsKey(@"comments"))
                    {
                        comments = parameters[@"comments"];
                        if (comments == null)
                        {
                            request.Reject(404, @"Comments can not be empty");
                        }
                    }
                    else
                    {
                        request.Reject(404, @"Missing parameter");
                    }
                }
                catch (Exception ex)
                {
                    IMonitoring monitoring = BaseApplication.Monitoring;
                    string source = @"Exception in saveAppointmentsFile: comments => exception: ";
                    Exception ex2 = ex;
                    monitoring.Log(source + ((ex2 != null) ? ex2.ToString() : null));
                    request.Reject(404, @"Invalid comments");
                }

                try
                {
                    if (parameters.ContainsKey(@"customParameters"))
                    {
                        customParameters = parameters[@"customParameters"];
                        if (customParameters == null)
                        {
                            request.Reject(404, @"Custom parameters can not be empty");
                        }
                    }
                    else
                    {
                        request.Reject(404, @"Missing parameter");
                    }
                }
                catch (Exception ex)
                {
                    IMonitoring monitoring = BaseApplication.Monitoring;
                    string source = @"Exception in saveAppointmentsFile: customParameters => exception: ";
                    Exception ex2 = ex;
                    monitoring.Log(source + ((ex2 != null) ? ex2.ToString() : null));
                    request.Reject(404, @"Invalid custom prameters");
                }
            }
            catch (Exception ex)
            {
                IMonitoring monitoring = BaseApplication.Monitoring;
                string source = @"Exception in saveAppointmentsFile: parameter checks => exception: ";
                Exception ex2 = ex;
                monitoring.Log(source + ((ex2 != null) ? ex2.ToString() : null));
                request.Reject(404, @"Cannot determine parameters");
            }
            // Only a missing context or member ends the method here; the other field checks do not
            // stop the insert.
            if (context == null || member == null)
            {
                return;
            }

            // The connection opens outside the try, so an open failure is thrown to the caller
            // without reaching the finally block.
            SqlConnection sqlconnection = config.CreateConnectionNoInitialCatalog(context.Id);
            SqlConnectionExtension.MonitorConnection(sqlconnection);
            sqlconnection.Open();

            try
            {
                sqlconnection.ChangeDatabase(config.GetInitialCatalog(context.Id));

                StringBuilder sb = output.AppendLine(@"<response>");
                output.AppendLine(@"<appointmentsFile>");
                sb = output.AppendLine(@"<import>");
                sb = output.AppendLine(@"");
                sb = output.AppendLine(@"");
                output.AppendLine(@"");
                sb = output.AppendLine(@"");
                sb = output.AppendLine(@"");
                sb = output.AppendLine(@"");
                sb = output.AppendLine(@"");
                sb = output.AppendLine(@"");

                // The parameter names and order match those used by SaveAppointmentsFile for the
                // same stored procedure.
                SqlCommand command = sqlconnection.CreateCommand();
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.CommandText = "insert_appointments";
                command.Parameters.AddWithValue("uuid", appointmentId);
                command.Parameters.AddWithValue("context_id", context.Id);
                command.Parameters.AddWithValue("member_id", member.Id);
                command.Parameters.AddWithValue("scheduled_date", scheduleDate);
                command.Parameters.AddWithValue("duration_minutes", durationMinutes);
                command.Parameters.AddWithValue("comments", comments);
                command.Parameters.AddWithValue("customparameters", customParameters);

                int result = command.ExecuteNonQuery();

                sb = output.AppendLine(@"</import>");
                sb = output.AppendLine(@"");
                // With ids 7 and 12 this writes <result contextid="7" memberid="12" />, using the
                // double-quote argument as {0}.
                output.AppendFormat(@"<result contextid={0}{1}{0} memberid={0}{2}{0} />", context.Id, member.Id, '"');
                sb = output.AppendLine(@"");
                sb = output.AppendLine(@"</appointmentsFile>");
                sb = output.AppendLine(@"</response>");

                request.Response.SendText(output.ToString(), "text/xml");
            }
            catch (Exception ex)
            {
                // The error elements are added after the opening tags already in the buffer, and
                // the combined text is then sent.
                Monitoring.Log(@"Exception in saveAppointmentsFile:" + ex);
                request.Reject(500, @"Internal Error in saveAppointmentsFile");

                output.AppendLine(@"<errorstring>Internal Error in saveAppointmentsFile</errorstring>");
                output.AppendLine(@"");
                output.AppendFormat(@"<result contextid={0}{1}{0} memberid={0}{2}{0} />", context.Id, member.Id, '"');
                output.AppendLine(@"");
                output.AppendLine(@"</appointmentsfile>");
                output.AppendLine(@"</response>");

                request.Response.SendText(output.ToString(), "text/xml");
            }
            finally
            {
                // Closes the connection after either outcome of the insert.
                sqlconnection.Close();
            }
        }
    }
}
