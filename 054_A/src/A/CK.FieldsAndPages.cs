/*
 * Serves the pages of a web agenda over HTTP. HandleRequest maps the request path onto a
 * configured files root. It serves ordinary files through a static file processor that it creates
 * once and reuses, and it renders .nxp and .htm files as templates. For any other request it
 * merges POST body lines into the parameter dictionary and dispatches on the path and on the
 * "task" parameter. SendIndexPage builds a selection form that posts back to "/", SendAppointments
 * runs a stored procedure and renders its rows grouped by contact, and SendContextInfo reports the
 * context and member named in the parameters. These methods share the fields filesRoot,
 * filesPrefix, adminAccess and connectionProperties, and they dereference them without null
 * checks.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using ZalriRex.AgendaServer;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Applications;
using ZalriRex.ApplicationServer.Configuration;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Data;
using Microsoft.JScript;
using ZalriRex.Admin;
using Belnolia.Agenda;
using ZalriRex.Dispatcher;
namespace A
{
	internal partial class CK : BaseApplication, ILegacyAuthorization
	{
		private AgendaManagerInfo agendaManagerInfo;
		private char listSeparator = ',';
		/// <summary>
		/// Unix epoch as a DateTime with unspecified kind, so comparisons against it do not convert
		/// time zones.
		/// </summary>
		private DateTime epoch = new DateTime(1970, 1, 1);
		private DBConnectionProperties connectionProperties;
		private Dictionary<string, IAgendaLink> agendaLinks = new Dictionary<string, IAgendaLink>();
		private Dictionary<string, List<IInfoTarget>> infoTargets = new Dictionary<string, List<IInfoTarget>>();
		private AdminAccess adminAccess;
		private DispatcherClient dispatcherClient;
		/// <summary>
		/// Created on the first request that resolves to a plain file under filesRoot, then reused
		/// for every later static request.
		/// </summary>
		private StaticFilesProcessor staticFilesProcessor;
		private string filesRoot;
		private string filesPrefix;
		private HttpDomainSettings domainSettings;
		private IApplicationDefinition applicationDefinition;
		/// <summary>
		/// Only the settings are stored; the domain argument is not kept by this constructor.
		/// </summary>
		public CK(IDomain domain, HttpDomainSettings settings)
		{
			this.domainSettings = settings;
		}
		/// <summary>
		/// Returns true only when the fully resolved path lies inside filesRoot, compared ordinally
		/// and ignoring case. Any exception from path resolution, such as invalid characters or a
		/// null root, yields false.
		/// </summary>
		private bool IsWithinFilesRoot(string path)
		{
			try
			{
				// The root is normalised to end with exactly one separator, so a sibling folder
				// does not match as a prefix. For example, root "C:\files" becomes "C:\files\",
				// and "C:\files2\x" is then rejected.
				string root = Path.GetFullPath(this.filesRoot).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
				string full = Path.GetFullPath(path);
				return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
			}
			catch
			{
				// HandleRequest treats false as "no file", so an unresolvable path falls through
				// to parameter handling instead of failing the request.
				return false;
			}
		}
		private static char[] parameterSeparators = new char[] { '&' };
		/// <summary>
		/// Used with a split limit of 2, so only the first '=' separates a name from its value.
		/// </summary>
		private static char[] valueSeparators = new char[] { '=' };
		/// <summary>
		/// Resolves a request in a fixed order: static file, then body parameters, then template
		/// file, then path-based dispatch. Static files return before any headers are added here.
		/// Every other outcome gets Date, Server and Last-Modified headers first. The parameters
		/// argument may be null; it stays null unless the POST body contributes lines.
		/// </summary>
		private void HandleRequest(IHttpRequest request, bool showIndex, AppointmentsMember member, SortedDictionary<string, string> parameters)
		{
			string filePath = this.filesRoot;
			string str = string.Empty;
			Tools.Log(string.Format("Request URL: '{0}'", request.Url.ToString()), Tools.LogType.Info);
			if (!string.IsNullOrEmpty(filePath))
			{
				// Path building starts at segment index 2, which skips the leading "/" and the
				// first folder. It stops at a segment that starts with "Agenda/". For example,
				// "/a/b/c.htm" has segments "/", "a/", "b/", "c.htm", which gives str "b/c.htm"
				// and filePath filesRoot\b\c.htm.
				for (int i = 2; i < request.Url.Segments.Length; i++)
				{
					if (request.Url.Segments[i].StartsWith("Agenda/"))
					{
						break;
					}
					str += request.Url.Segments[i];
					// Slashes inside a segment become backslashes for the local path form. A
					// segment such as "..\" can leave the root, and the containment check below
					// catches that.
					filePath = Path.Combine(filePath, request.Url.Segments[i].Replace('/', '\\'));
				}
				if (!this.IsWithinFilesRoot(filePath))
				{
					// An empty path makes every File.Exists check below false, so the request is
					// handled as a non-file request.
					filePath = string.Empty;
				}
				if (File.Exists(filePath))
				{
					// Only files that are not .nxp or .htm are streamed directly; the two template
					// extensions continue to the template branch further down.
					if (!filePath.ToLower().EndsWith(".nxp"))
					{
						if (!filePath.ToLower().EndsWith(".htm"))
						{
							if (this.staticFilesProcessor == null)
							{
								this.staticFilesProcessor = new StaticFilesProcessor(this.filesRoot, this.filesPrefix);
							}
							this.staticFilesProcessor.ProcessRequest(request);
							return;
						}
					}
				}
			}
			else
			{
				// Without a files root, only the logical path str is built, for the dispatch at
				// the end.
				for (int i = 2; i < request.Url.Segments.Length; i++)
				{
					if (request.Url.Segments[i].StartsWith("Agenda/"))
					{
						break;
					}
					str += request.Url.Segments[i];
				}
			}
			// One RFC 1123 style UTC timestamp is used for both Date and Last-Modified, so every
			// generated page reports itself as modified at the time it was served.
			string str2 = DateTime.UtcNow.ToString("ddd, dd MMM yyyy HH:mm:ss 'GMT'");
			request.Response.Headers.Add("Date", str2);
			request.Response.Headers.Add("Server", "dotNet");
			request.Response.Headers.Add("Last-Modified", str2);
			string[] array = new string[0];
			// The body is read only for POST, and only when WaitForCompletion(5000) succeeds and
			// RawData is not null. It is decoded with the system default encoding and split on CR
			// and LF, with empty lines dropped, so each remaining line is one name=value pair.
			if (request.Verb.Equals("POST", StringComparison.OrdinalIgnoreCase) && (request.WaitForCompletion(5000) && request.RawData != null))
			{
				array = Encoding.Default.GetString(request.RawData).TrimEnd('\r', '\n').Split(new char[]
				{
					'\r',
					'\n'
				}, StringSplitOptions.RemoveEmptyEntries);
				// With contentencoding=urlencoded, each whole line is unescaped first. A line that
				// fails to unescape is kept as it was.
				if (parameters != null && parameters.ContainsKey("contentencoding") && parameters["contentencoding"] == "urlencoded")
				{
					for (int i = 0; i < array.Length; i++)
					{
						try
						{
							array[i] = Uri.UnescapeDataString(array[i]);
						}
						catch
						{
						}
					}
				}
			}
			// The dictionary is created only when the body has lines. When parameters is null and
			// the body is empty, the loop below has nothing to add, and the null reaches the root
			// dispatch, which checks for it.
			if (array.Length != 0 && parameters == null)
			{
				parameters = new SortedDictionary<string, string>();
			}
			string[] array2 = array;
			for (int j = 0; j < array2.Length; j++)
			{
				// "q=a=b" splits into name "q" and value "a=b". Names are lowercased, and a name
				// already present keeps its first value, so later duplicates are ignored.
				string[] array3 = array2[j].Split(CK.valueSeparators, 2);
				if (!parameters.ContainsKey(array3[0].ToLowerInvariant()))
				{
					if (array3.Length > 1)
						try
						{
							// Values are unescaped again; if that throws, the raw value is stored
							// instead.
							parameters.Add(array3[0].ToLowerInvariant(), Uri.UnescapeDataString(array3[1]));
						}
						catch
						{
							parameters.Add(array3[0].ToLowerInvariant(), array3[1]);
						}
					else
					{
						// A line without '=' becomes a key with an empty value, for example
						// "debug" gives debug="".
						parameters.Add(array3[0].ToLowerInvariant(), "");
					}
				}
			}
			// A template file is read whole and rendered with the merged parameters; no path
			// dispatch happens afterwards.
			if (File.Exists(filePath) && (filePath.ToLower().EndsWith(".nxp") || filePath.ToLower().EndsWith(".htm")))
			{
				string input = File.ReadAllText(filePath);
				this.SendTemplatePage(input, request, showIndex, member, parameters);
				return;
			}
			// str is exactly "/" only when the segment at index 2 is "/" itself, for example in
			// "/a//".
			if (str.Equals("/", StringComparison.OrdinalIgnoreCase))
			{
				// With no parameters at all, the showIndex flag alone chooses between the
				// selection form and the caller's own member.
				if (parameters == null)
				{
					if (showIndex)
					{
						this.SendIndexPage(request, showIndex, member, parameters);
						return;
					}
					this.SendAppointments(request, showIndex, new AppointmentsMember[]
					{
						member
					}, parameters);
					return;
				}
				else
				{
					// Task names are matched without regard to case. An unknown task falls back to
					// the same index-or-appointments choice that applies when no task is given.
					if (parameters.ContainsKey("task"))
					{
						if (parameters["task"].Equals("contexts", StringComparison.OrdinalIgnoreCase))
						{
							this.SendContextInfo(request, showIndex, member, parameters);
							return;
						}
						if (parameters["task"].Equals("members", StringComparison.OrdinalIgnoreCase))
						{
							this.SaveAppointmentsFile(request, showIndex, member, parameters);
							return;
						}
						if (parameters["task"].Equals("criteria", StringComparison.OrdinalIgnoreCase))
						{
							this.SendAppointmentData(request, showIndex, member, parameters);
							return;
						}
						if (parameters["task"].Equals("shortcutssp", StringComparison.OrdinalIgnoreCase))
						{
							this.SendDeleteAppointment(request, showIndex, member, parameters);
							return;
						}
						if (parameters["task"].Equals("groups", StringComparison.OrdinalIgnoreCase))
						{
							this.GetAppointmentsFile(request, showIndex, member, parameters);
							return;
						}
						if (parameters["task"].Equals("query", StringComparison.OrdinalIgnoreCase))
						{
							this.GetAppointmentsFileEvent(request, showIndex, member, parameters);
							return;
						}
						if (showIndex)
						{
							this.SendIndexPage(request, showIndex, member, parameters);
							return;
						}
						this.SendAppointments(request, showIndex, new AppointmentsMember[]
						{
							member
						}, parameters);
						return;
					}
					else
					{
						if (showIndex)
						{
							this.SendIndexPage(request, showIndex, member, parameters);
							return;
						}
						this.SendAppointments(request, showIndex, new AppointmentsMember[]
						{
							member
						}, parameters);
						return;
					}
				}
			}
			else if (!str.Equals("/", StringComparison.OrdinalIgnoreCase))
			{
				// Outside the root path, only "/DesktopRegistration" is served; every other path
				// gets 404.
				if (str.Equals("/DesktopRegistration", StringComparison.OrdinalIgnoreCase))
				{
					this.SendFollowUps(request, showIndex, member, parameters);
				}
				else
				{
					if (!str.Equals("/DesktopRegistration", StringComparison.OrdinalIgnoreCase))
					{
						request.Reject(404);
					}
				}
			}
		}
		/// <summary>
		/// If the parameters name a context and a member that both resolve, this hands off to
		/// SendAppointments and renders no form. Otherwise it renders the selection form. A null
		/// parameters dictionary throws at the first ContainsKey, the empty catch swallows that,
		/// and the form is shown with nothing preselected.
		/// </summary>
		private void SendIndexPage(IHttpRequest request, bool showIndex, AppointmentsMember member, SortedDictionary<string, string> parameters)
		{
			StringBuilder sb = new StringBuilder();
			AppointmentsContext appointmentsContext = null;
			AppointmentsMember appointmentsMember = null;
			try
			{
				if (parameters.ContainsKey("context"))
				{
					appointmentsContext = this.adminAccess.GetAppointmentsContext(parameters["context"]);
				}
				if (parameters.ContainsKey("member"))
				{
					// For "all", the context's first member serves only as a non-null marker for
					// the check below. If no context was found, the access throws and the form is
					// shown instead.
					if (parameters["member"].Equals("all", StringComparison.OrdinalIgnoreCase))
						appointmentsMember = appointmentsContext.Members[0];
					else
						appointmentsMember = this.adminAccess.GetAppointmentsMember(parameters["member"]);
				}
				if (appointmentsMember != null && appointmentsContext != null)
				{
					// "all" sends every member of the context; any other value sends just the
					// resolved member.
					if (parameters["member"].Equals("all", StringComparison.OrdinalIgnoreCase))
						this.SendAppointments(request, showIndex, appointmentsContext.Members.ToArray(), parameters);
					else
						this.SendAppointments(request, showIndex, new AppointmentsMember[]
				{
					appointmentsMember
				}, parameters);
					return;
				}
			}
			catch
			{
			}
			try
			{
				sb.AppendLine("<html>");
				sb.AppendLine("<head><title>Belnolia Web Agenda</title>");
				sb.AppendLine("<style type=\"text/css\">");
				sb.AppendLine(".bg0 {background-color: #EEEEEE;}");
				sb.AppendLine(".bg1 {background-color: #FFFFFF;}");
				sb.AppendLine("td {font-family: Arial; font-size: 9pt;}");
				sb.AppendLine("h1 {font-family: Arial; font-weight: bold; font-size: 12pt;}");
				sb.AppendLine("h2 {font-family: Arial; font-weight: bold; font-size: 11pt;}");
				sb.AppendLine("form {margin: 0px;}");
				sb.AppendLine("table.tb0 {border-collapse:separate; border-spacing:2px; background-color:#cccccc;}");
				sb.AppendLine("table.tb0 {border-collapse:separate; border-spacing:2px; background-color:#cccccc;}");
				sb.AppendLine("</style></head>");
				sb.AppendLine("<body>");
				sb.AppendLine("<form id=\"chf\" method=\"POST\" action=\"/\">");
				// Context radio buttons. When no context was requested, the first one is checked
				// and its members are listed.
				if (this.adminAccess.AppointmentsContexts.Length != 0)
				{
					sb.AppendLine("<table><tr><td align=\"right\">Context:</td>");
					AppointmentsContext[] appointmentsContexts = this.adminAccess.AppointmentsContexts;
					for (int i = 0; i < appointmentsContexts.Length; i++)
					{
						AppointmentsContext appointmentsContext2 = appointmentsContexts[i];
						if (appointmentsContext == null)
						{
							appointmentsContext = appointmentsContext2;
						}
						string str = "";
						if (appointmentsContext.Id == appointmentsContext2.Id)
						{
							str = "checked";
						}
						sb.AppendLine(string.Format("<td class=\"bg1\"><input type=\"radio\" name=\"context\" value=\"{0}\" {1}>{2}</td>", appointmentsContext2.Id, str, appointmentsContext2.Description));
					}
					sb.AppendLine("</tr>");
					sb.AppendLine("table.tb0 {border-collapse:separate; border-spacing:2px; background-color:#cccccc;}");
					sb.AppendLine("table.tb0 {border-collapse:separate; border-spacing:2px; background-color:#cccccc;}");
					// Member radio buttons for the chosen context. A member is checked only if it
					// was resolved from the parameters.
					if (appointmentsContext.Members.Count > 0)
					{
						sb.AppendLine("<tr>");
						sb.AppendLine("<td align=\"right\">Member:</td>");
						sb.AppendLine("<td class=\"bg1\"><input type=\"radio\" name=\"member\" value=\"all\">All</td>");
						foreach (AppointmentsMember appointmentsMember2 in appointmentsContext.Members)
						{
							string str2 = "";
							if (appointmentsMember != null && appointmentsMember.Id == appointmentsMember2.Id)
							{
								str2 = "checked";
							}
							sb.AppendLine(string.Format("<td class=\"bg1\"><input type=\"radio\" name=\"member\" value=\"{0}\" {1}>{2}</td>", appointmentsMember2.Id, str2, appointmentsMember2.Description));
						}
						sb.AppendLine("</tr>");
						sb.AppendLine("table.tb0 {border-collapse:separate; border-spacing:2px; background-color:#cccccc;}");
					}
					else
					{
						sb.AppendLine("<td class=\"bg1\">No members</td>");
					}
				}
				else
				{
					sb.AppendLine("<b>No AA contexts found</b>");
				}
				sb.AppendLine("table.tb0 {border-collapse:separate; border-spacing:2px; background-color:#cccccc;}");
				sb.AppendLine("Period:");
				sb.AppendLine("table.tb0 {border-collapse:separate; border-spacing:2px; background-color:#cccccc;}");
				sb.AppendLine("</table>");
				sb.AppendLine("<tr><td align=\"right\">From date:</td><td></td><td><input type=\"text\" size=\"25\" name=\"fromdate\"></td><td>(d/M/yyyy h:mm:ss tt)</td></tr>");
				sb.AppendLine("<tr><td align=\"right\">To date:</td><td></td><td><input type=\"text\" size=\"25\" name=\"todate\"></td><td>(d/M/yyyy h:mm:ss tt)</td></tr>");
				sb.AppendLine("Method: <select name=\"task\">");
				// The option values are the task names that HandleRequest dispatches on, so this
				// form posts back into that switch.
				sb.AppendLine("<option value=\"query\">Query</option><option value=\"contexts\">Contexts</option><option value=\"members\">Members</option><option value=\"criteria\">Criteria</option><option value=\"shortcutssp\">ShortcutsSP</option><option value=\"groups\">Groups</option></select>");
				sb.AppendLine("<p><input type=\"submit\"></form>");
				sb.AppendLine("</body>");
				sb.AppendLine("</html>");
				request.Response.SendText(sb.ToString(), "text/html");
			}
			catch
			{
			}
		}
		/// <summary>
		/// Joins the member ids with commas and runs [dbo].[AppointmentsFrom] on a database chosen
		/// by context. The result is rendered as HTML and sent to the client. Errors are logged,
		/// and the page built so far is still sent.
		/// </summary>
		private void SendAppointments(IHttpRequest request, bool showIndex, AppointmentsMember[] members, SortedDictionary<string, string> parameters)
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.AppendLine("<html>");
			stringBuilder.AppendLine("<head><title>Belnolia Web Agenda</title>");
			stringBuilder.AppendLine("<style type=\"text/css\">");
			stringBuilder.AppendLine(".bg0 {background-color: #EEEEEE;}");
			stringBuilder.AppendLine(".bg1 {background-color: #FFFFFF;}");
			stringBuilder.AppendLine("td {font-family: Arial; font-size: 9pt;}");
			stringBuilder.AppendLine("h1 {font-family: Arial; font-weight: bold; font-size: 12pt;}");
			stringBuilder.AppendLine("h2 {font-family: Arial; font-weight: bold; font-size: 11pt;}");
			stringBuilder.AppendLine("form {margin: 0px;}");
			stringBuilder.AppendLine("table.tb0 {border-collapse:separate; border-spacing:2px; background-color:#cccccc;}");
			stringBuilder.AppendLine("table.tb0 {border-collapse:separate; border-spacing:2px; background-color:#cccccc;}");
			stringBuilder.AppendLine("</style></head>");
			string arg = "";
			string value = "";
			// arg ends up as the last member's context, so the connection and the links use that
			// one context for all members. For ids 3 and 7, value becomes "3,7".
			for (int i = 0; i < members.Length; i++)
			{
				arg = members[i].Context;
				if (i + 1 == members.Length)
				{
					value += members[i].Id;
				}
				else
				{
					value = value + members[i].Id + ",";
				}
			}
			// The connection opens without a catalog; the context's catalog is selected afterwards
			// through ChangeDatabase.
			SqlConnection sqlConnection = this.connectionProperties.CreateConnectionNoInitialCatalog(arg);
			sqlConnection.MonitorConnection();
			sqlConnection.Open();
			try
			{
				sqlConnection.ChangeDatabase(this.connectionProperties.GetInitialCatalog(arg));
				sqlConnection.CreateCommand();
				SqlCommand sqlCommand = sqlConnection.CreateCommand();
				sqlCommand.CommandType = CommandType.StoredProcedure;
				sqlCommand.CommandText = "[dbo].[AppointmentsFrom]";
				// The fixed range from 1900-01-01 to 3000-01-01 leaves the member id list as the
				// effective filter.
				SqlParameter sqlParameter = sqlCommand.Parameters.AddWithValue("fromBegin", new DateTime(1900, 1, 1));
				sqlCommand.Parameters.AddWithValue("fromEnd", new DateTime(3000, 1, 1));
				SqlParameter sqlParameter2 = sqlCommand.Parameters.AddWithValue("memberIds", value);
				SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
				// When the caller passed no context, the heading falls back to the context used
				// for the query.
				if (parameters == null)
				{
					parameters = new SortedDictionary<string, string>();
				}
				if (!parameters.ContainsKey("context"))
				{
					parameters.Add("context", arg);
				}
				try
				{
					// The heading looks up parameters["context"], which can name a different
					// context than arg if the caller supplied one. A failed lookup jumps to the
					// catch below, so the page is sent without rows.
					stringBuilder.AppendLine(string.Format("<h1>Appointments for context {0}</h1>", this.adminAccess.GetAppointmentsContext(parameters["context"]).Description));
					string text = "";
					string text2 = "";
					bool flag = true;
					int num = 0;
					// Grouping compares each row with the previous one only. A new ContactID opens
					// a linked heading and table, and a new Contact value opens a date heading and
					// a header row. A value that reappears after other values starts a new group.
					while (sqlDataReader.Read())
					{
						if (text != sqlDataReader["ContactID"].ToString())
						{
							// flag stays true until the first group opens, so the first group
							// closes no table. Each later group closes the one before it.
							if (!flag)
							{
								stringBuilder.AppendLine("</table>");
							}
							stringBuilder.AppendLine(string.Format("<a href=\"/DesktopRegistration?context={0}\"><h2>{0}</h2></a>", sqlDataReader["ContactID"].ToString()));
							text = sqlDataReader["ContactID"].ToString();
							stringBuilder.AppendFormat("<table class=\"tb0\"><tr><td class=\"bg1\" align=\"left\" colspan=\"12\"><h2><a href={2}/DesktopRegistration?context={0}&contactid={1}{2}>{1}</a></h2></td></tr>", arg, text, '"');
						}
						if (text2 != sqlDataReader["Contact"].ToString())
						{
							if (!flag)
							{
								stringBuilder.AppendLine("</table>");
							}
							flag = false;
							text2 = sqlDataReader["Contact"].ToString();
							DateTime dateTime = (DateTime)sqlDataReader["BeginDateTime"];
							stringBuilder.AppendLine(string.Format("<h2>{0}</h2>", dateTime.ToShortDateString()));
							stringBuilder.AppendLine("<table>");
							stringBuilder.AppendLine("<tr>");
							stringBuilder.AppendLine("<th class=\"bg0\" align=\"left\">Contact</th>");
							stringBuilder.AppendLine("<th class=\"bg0\" align=\"left\">From</th>");
							stringBuilder.AppendLine("<th class=\"bg0\" align=\"left\">Until</th>");
							stringBuilder.AppendLine("<th class=\"bg0\" align=\"left\">Subject</th>");
							stringBuilder.AppendLine("<th class=\"bg0\" align=\"left\">Location</th>");
							stringBuilder.AppendLine("<th class=\"bg0\" align=\"left\">ModifiedBy</th>");
							stringBuilder.AppendLine("<th class=\"bg0\" align=\"left\">CreatedBy</th>");
							// num counts the rows within the current group and restarts at zero
							// for each group.
							num = 0;
						}
						string str = "";
						if (num % 2 == 1)
						{
							str = "";
						}
						try
						{
							stringBuilder.AppendLine("<tr>");
							// Rows with an empty OutlookId get links back to DesktopRegistration
							// for this context and contact; the other rows get blank placeholder
							// cells.
							if (string.IsNullOrEmpty(sqlDataReader["OutlookId"].ToString()))
							{
								stringBuilder.AppendFormat("<td class=\"{0}\">X</td>", str);
								stringBuilder.AppendFormat("<td align=\"right\"></td>");
								stringBuilder.AppendFormat("<td class=\"{0}\"><a href={1}/DesktopRegistration?context={2}&amp;contactid={3}{1}>{4}</a></td>", new object[]
								{
									str,
									'"',
									arg,
									text,
									sqlDataReader["Flag"].ToString()
								});
								stringBuilder.AppendFormat("<td class=\"{0}\"><a href={1}/DesktopRegistration?reportid=par-25&amp;context={2}&amp;member={3}{1}>{4}</a></td>", new object[]
								{
									str,
									'"',
									arg,
									text,
									sqlDataReader["Flag"].ToString()
								});
								stringBuilder.AppendFormat("<td>X</td>");
							}
							else
							{
								stringBuilder.AppendFormat("<td class=\"{0}\">X</td>", str);
								stringBuilder.AppendFormat("<td align=\"right\"></td>");
								stringBuilder.AppendFormat("<td align=\"right\"></td>");
								stringBuilder.AppendFormat("<td></td>");
								stringBuilder.AppendFormat("<td>X</td>");
							}
							DateTime dateTime = (DateTime)sqlDataReader["BeginDateTime"];
							stringBuilder.AppendLine(string.Format("<td class=\"{0}\">{1}</td>", str, dateTime.ToShortTimeString()));
							dateTime = (DateTime)sqlDataReader["EndDateTime"];
							stringBuilder.AppendLine(string.Format("<td class=\"{0}\">{1}</td>", str, dateTime.ToString()));
							string text3 = sqlDataReader["Subject"].ToString();
							// An empty Subject is shown as "?", and the text is HTML-encoded
							// before it is inserted.
							if (string.IsNullOrEmpty(text3))
							{
								text3 = "?";
							}
							stringBuilder.AppendLine(string.Format("<td class=\"{0}\">{1}</td>", str, System.Net.WebUtility.HtmlEncode(text3)));
							text3 = sqlDataReader["LocationZon"].ToString();
							if (string.IsNullOrEmpty(text3))
							{
								text3 = "?";
							}
							stringBuilder.AppendLine(string.Format("<td class=\"{0}\">{1}</td>", str, System.Net.WebUtility.HtmlEncode(text3)));
							stringBuilder.AppendLine(string.Format("<td class=\"{0}\">{1}</td>", str, sqlDataReader["Flag"].ToString()));
							stringBuilder.AppendLine("</tr>");
						}
						catch (Exception ex)
						{
							Monitoring.Log("Exception: " + ex);
						}
						num++;
					}
					if (!flag)
					{
						stringBuilder.AppendLine("</table>");
					}
					stringBuilder.AppendLine("</body></html>");
					request.Response.SendText(stringBuilder.ToString(), "text/html");
				}
				catch (Exception ex2)
				{
					Monitoring.Log("Exception: " + ex2);
					stringBuilder.AppendLine("</body></html>");
					request.Response.SendText(stringBuilder.ToString(), "text/html");
				}
				finally
				{
					sqlDataReader.Close();
				}
			}
			catch (Exception ex)
			{
				// Failures while opening, selecting the catalog or executing the command send only
				// the head section with the body closed.
				Monitoring.Log("Exception: " + ex);
				stringBuilder.AppendLine("</body></html>");
				request.Response.SendText(stringBuilder.ToString(), "text/html");
			}
			finally
			{
				sqlConnection.Close();
			}
		}
		/// <summary>
		/// Looks up the context and member from the parameters. It rejects the request with 400
		/// when neither resolves and with 500 when a lookup throws, which includes a null
		/// parameters dictionary. Otherwise it sends a fixed HTML page that shows the descriptions
		/// and ids it found.
		/// </summary>
		private void SendContextInfo(IHttpRequest request, bool showIndex, AppointmentsMember member, SortedDictionary<string, string> parameters)
		{
			StringBuilder sb = new StringBuilder();
			AppointmentsContext appointmentsContext = null;
			AppointmentsMember appointmentsMember = null;
			try
			{
				if (parameters.ContainsKey("context"))
				{
					appointmentsContext = this.adminAccess.GetAppointmentsContext(parameters["context"]);
				}
				if (parameters.ContainsKey("member"))
				{
					appointmentsMember = this.adminAccess.GetAppointmentsMember(parameters["member"]);
				}
				if (appointmentsContext == null && appointmentsMember == null)
				{
					request.Reject(400, "Invalid parameters received");
					return;
				}
			}
			catch (Exception ex)
			{
				Monitoring.Log("Exception in DesktopRegistrationProcessor.Connect " + ex);
				request.Reject(500, "Internal server error");
				return;
			}
			try
			{
				sb.AppendLine("<html>");
				sb.AppendLine("<head><title>Belnolia Web Agenda</title>");
				sb.AppendLine("<style type=\"text/css\">");
				sb.AppendLine(".bg0 {background-color: #EEEEEE;}");
				sb.AppendLine(".bg1 {background-color: #FFFFFF;}");
				sb.AppendLine("td {font-family: Arial; font-size: 9pt;}");
				sb.AppendLine("h1 {font-family: Arial; font-weight: bold; font-size: 12pt;}");
				sb.AppendLine("h2 {font-family: Arial; font-weight: bold; font-size: 11pt;}");
				sb.AppendLine("form {margin: 0px;}");
				sb.AppendLine("table.tb0 {border-collapse:separate; border-spacing:2px; background-color:#cccccc;}");
				sb.AppendLine("</style></head>");
				sb.AppendLine("<body>");
				sb.AppendLine("<form id=\"chf\" method=\"POST\" action=\"/\">");
				sb.AppendLine("<span style=\"background-color: #98AAB2;\"><b>Belnolia Web Agenda Server</b></span><br />");
				sb.AppendLine("<span style=\"background-color: #8AB298;\"><b>Version 3.3</b></span><br />");
				sb.AppendLine("<p>");
				sb.AppendLine("Preset room reservations:");
				sb.AppendLine("<table class=\"tb0\">");
				sb.AppendLine("<tr>");
				sb.AppendLine("<td class=\"bg1\">1</td>");
				sb.AppendLine("<td class=\"bg1\"><a href=\"/DesktopRegistration?context=1&member=1\">Belnolia Linden Office</a></td>");
				sb.AppendLine("<td class=\"bg1\"><a href=\"/DesktopRegistration?context=1&member=2\">Belnolia Birch Center</a></td>");
				sb.AppendLine("<td class=\"bg1\"><a href=\"/DesktopRegistration?context=1&member=3\">Belnolia Cedar Pool</a></td>");
				sb.AppendLine("</tr>");
				sb.AppendLine("<tr>");
				sb.AppendLine("<td class=\"bg1\">2</td>");
				sb.AppendLine("<td class=\"bg1\"><a href=\"/DesktopRegistration?context=1&member=4\">Belnolia Maple Lounge</a></td>");
				sb.AppendLine("<td class=\"bg1\"><a href=\"/DesktopRegistration?context=1&member=5\">Belnolia Willow Entrance</a></td>");
				sb.AppendLine("<td class=\"bg1\"><a href=\"/DesktopRegistration?context=1&member=6\">Belnolia Aspen Carport</a></td>");
				sb.AppendLine("</tr>");
				sb.AppendLine("h2 {font-family: Arial; font-weight: bold; font-size: 11pt;}");
				sb.AppendLine("</table>");
				sb.AppendLine("or select Context and Member:");
				sb.AppendLine("<table><tr><td align=\"right\">Context:</td>");
				// Both branches are cast to object so that the conditional has one type; an
				// unresolved item prints as an empty cell.
				sb.AppendFormat("<td align=\"left\">{0}</td><td align=\"right\">Member:</td><td align=\"left\">{1}</td>", appointmentsContext != null ? (object)appointmentsContext.Description : "", appointmentsMember != null ? (object)appointmentsMember.Description : "");
				sb.AppendLine("</tr><tr><td align=\"right\">Contextid:</td>");
				sb.AppendFormat("<td align=\"left\">{0}</td>", appointmentsContext != null ? (object)appointmentsContext.Id : "");
				sb.AppendFormat("<td align=\"right\">Memberid:</td><td align=\"left\">{0}</td>", appointmentsMember != null ? (object)appointmentsMember.Id : "");
				sb.AppendLine("</tr>");
				sb.AppendLine("<tr>");
				sb.AppendLine("<td align=\"right\">Number of Members:</td><td align=\"left\"></td>");
				sb.AppendLine("<td align=\"right\">Number of contexts:</td><td align=\"left\"></td>");
				sb.AppendLine("<table>");
				sb.AppendLine("<tr>");
				sb.AppendLine("<td align=\"right\">Default Shortcut Setid:</td><td align=\"left\"></td>");
				sb.AppendLine("<td align=\"right\">AdHocSetID:</td><td align=\"left\"></td>");
				sb.AppendLine("</tr>");
				sb.AppendLine("<tr>");
				sb.AppendLine("<td align=\"right\">DefaultShortcutSetIDOfMember:</td><td align=\"left\"></td>");
				sb.AppendLine("<td align=\"right\">AdHocSetIDOfMember:</td><td align=\"left\"></td>");
				sb.AppendLine("</tr>");
				sb.AppendLine("</table>");
				sb.AppendLine("<table>");
				sb.AppendLine("<tr>");
				sb.AppendLine("<td align=\"right\">DefaultMemberQuerySetID:</td>");
				sb.AppendLine("<td align=\"left\"></td>");
				sb.AppendLine("<td align=\"right\">Connected:<</td>");
				sb.AppendLine("<td align=\"left\"></td>");
				sb.AppendLine("</tr>");
				sb.AppendLine("<tr>");
				sb.AppendLine("<td align=\"right\"></td>");
				sb.AppendLine("<td align=\"left\"></td>");
				sb.AppendLine("<td align=\"right\"></td>");
				sb.AppendLine("<td align=\"left\"></td>");
				sb.AppendLine("</tr>");
				sb.AppendLine("</table>");
				sb.AppendLine("<p>");
				sb.AppendLine("Members");
				sb.AppendLine("<table>");
				sb.AppendLine("<tr><th class=\"bg0\">MemberID</th>");
				sb.AppendLine("<th class=\"bg0\">Desc</th></tr>");
				sb.AppendLine("</table>");
				sb.AppendLine("</body></html>");
				request.Response.SendText(sb.ToString(), "text/html");
			}
			catch (Exception ex)
			{
				// A failure while building or sending the page is logged, and whatever has been
				// appended is sent with the body closed.
				Monitoring.Log("Exception: " + ex);
				sb.AppendLine("</body></html>");
				request.Response.SendText(sb.ToString(), "text/html");
			}
		}
	}
}
