/*
 * Serves an HTTP application that manages black lists of numbers and lets clients check, add or
 * remove numbers, or bulk-load them from an uploaded file. Provider instances are built on first
 * use by GetBlackListProvider, cached in m_BlackLists under their provider id plus optional
 * reference, and shared by every later request. Load must run before Start: Load stores the
 * application definition and registers the object in the domain, and Start fetches AdminAccess and
 * builds the dispatcher client. ProcessRequest then needs both, using AdminAccess to map activity
 * ids to black list settings and the dispatcher to turn a contact id into a number.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Dispatcher;
using System.Reflection;
using System.IO;
using System.Xml;
using System.Web;
using ZalriRex.Admin;
using System.Linq;
using System.Security.Cryptography;
using ZalriRex.ApplicationServer.Configuration;

namespace ZalriRex.ApplicationServer.Applications
{
	/// <summary>
	/// Acts as the HTTP endpoint and as the black list factory; every lookup path in ProcessRequest
	/// goes through GetBlackListProvider, so one provider per key serves all callers.
	/// </summary>
	public class BlackListProvider : BaseApplication, IBlackListFactory
	{
		private string m_StaticFilesPath;
		private string m_StaticFilesSettings;

		private DispatcherClient m_Dispatcher;

		/// <summary>
		/// Cache of built providers, keyed by "providerid" or "providerid_reference"; the "id"
		/// query parameter looks entries up by this same key.
		/// </summary>
		private Dictionary<string, IBlackListProvider> m_BlackLists = new Dictionary<string, IBlackListProvider>();

		private HttpDomainSettings m_DomainSettings;
		private IApplicationDefinition m_ApplicationDefinition;
		private AdminAccess m_Admin;

		/// <summary>
		/// The level a black list table stores when a number is added again: 1 or 2 added to a row
		/// holding the other one, or 3, gives 3.
		/// </summary>
		internal static int MergedLevel(int oldLevel, int level)
		{
			// The old level's sign is ignored, so a stored -1 counts as 1. Examples: old 1 and new
			// 2 gives 3, because 1 equals 3 - 2; old -2 and new 1 gives 3; old 1 and new 1 stays
			// 1; a new level other than 1 or 2, such as 0, is returned as is.
			oldLevel = Math.Abs(oldLevel);
			return (level == 1 || level == 2) && (oldLevel == 3 || oldLevel == 3 - level) ? 3 : level;
		}

		public BlackListProvider(IDomain domain, HttpDomainSettings domainSettings)
		{
			m_DomainSettings = domainSettings;
		}

		/// <summary>
		/// Returns false only when the base load fails; a failure reading the settings is only
		/// logged, and the object is still registered in the domain as "BlackListProcessor".
		/// </summary>
		public override bool Load(string appID, IApplicationDefinition appDefinition)
		{
			Monitoring.Log("Loading...", "BlackList");
			try
			{
				m_ApplicationDefinition = appDefinition;

				if (base.Load(appID, appDefinition) == false)
					return false;

				// An unusable filesPath is ignored and leaves m_StaticFilesPath null instead of
				// failing the load.
				try { if (appDefinition.Settings["filesPath"] != null) m_StaticFilesPath = Path.GetFullPath(appDefinition.Settings["filesPath"]); }
				catch { }

				m_StaticFilesSettings = appDefinition.Settings["filesSettings"];
			}
			catch (Exception ex)
			{
				Monitoring.Log(ex.ToString(), "BlackList");
			}

			Domain.Add("BlackListProcessor", this);
			return true;
		}

		static char[] QuerySeparator = { '&' };
		static char[] ValueSeparator = { '=' };

		public override bool Start()
		{
			if (!base.Start())
				return false;

			Monitoring.Log("Starting Belnolia Black List Application", "BlackListProvider", MonitoringLevel.Service);
			try
			{
				// May leave m_Admin null, and both activity lookups in ProcessRequest call it
				// without a check, so AdminAccess must be in the domain before Start.
				m_Admin = Domain["AdminAccess"] as AdminAccess;
			}
			catch { }

			try
			{
				if (Domain["Dispatcher"] == null)
					Monitoring.Log("\tNo dispatcher provided by domain", "BlackListProvider", MonitoringLevel.Error);
				// Subscribes to contact and queue items for all event types; ProcessRequest only
				// uses this client to read contact data.
				m_Dispatcher = new DispatcherClient(Domain["Dispatcher"] as IDispatcher, Dispatcher.DispatcherItemTypes.Contact | Dispatcher.DispatcherItemTypes.Queue,
				  Dispatcher.DispatcherEventTypes.ALL,
				  Dispatcher.DispatcherDataModes.Medium);

				if (m_Dispatcher == null)
				{
					Monitoring.Log("\tUnable to create dispatcher client", "BlackListProvider", MonitoringLevel.Error);
					return false;
				}
			}
			catch (Exception ex)
			{
				Monitoring.Log(ex);
				return false;
			}

			return true;
		}

		/// <summary>
		/// A POST carries a multipart upload of numbers for one activity; any other verb is a
		/// query-string call selecting a provider and an action (check, add, remove, identity).
		/// </summary>
		public override void ProcessRequest(IHttpRequest request)
		{
			if (request.Verb == "POST")
			{
				// Waits up to 5000 ms for the whole body; a timeout or an empty body ends the
				// request with no response written.
				if (request.WaitForCompletion(5000) && request.RawData != null)
				{
					DateTime startTime = DateTime.Now;
					// The body is handled as lines, so the multipart parsing below works line by
					// line and assumes CRLF line ends.
					string[] httpData = Encoding.UTF8.GetString(request.RawData).Split(new string[1] { "\r\n" }, StringSplitOptions.None);

					// The first body line is taken as the multipart boundary, and every part is
					// closed by a line equal to it or to it plus "--".
					string boundary = httpData[0];
					// Parser state: boundaryFound means reading a part's headers, endOfHeaders
					// means reading its body; both false means skipping until the next boundary.
					bool boundaryFound = false;
					bool endOfHeaders = false;
					string currentName = null;
					List<string> lines = new List<string>();

					string activityId = null;
					string dataFile = null;

					foreach (string line in httpData)
					{
						if (boundaryFound)
						{
							if (line.StartsWith("Content-Disposition:", StringComparison.InvariantCultureIgnoreCase))
							{
								foreach (string header in line.Split(new string[1] { ";" }, StringSplitOptions.None))
								{
									string[] tmp = header.Trim().Split(new string[1] { "=" }, 2, StringSplitOptions.None);
									// The name keeps its quotes, so the checks below compare
									// against "\"activity\"" and "\"datafile\"". Parts with other
									// names are read but dropped.
									if (tmp[0].Equals("name", StringComparison.InvariantCultureIgnoreCase))
										currentName = tmp[1];
								}
							}
							else if (!line.StartsWith("Content-Type:", StringComparison.InvariantCultureIgnoreCase))
							{
								// The blank line after a part's headers starts its body; lines
								// from any earlier part are cleared here.
								if (String.IsNullOrEmpty(line))
								{
									boundaryFound = false;
									endOfHeaders = true;
									lines.Clear();
								}
							}
						}
						else if (endOfHeaders)
						{
							// Closing a part also opens the next part's headers, so consecutive
							// parts parse without a separate boundary match.
							if (line.Equals(boundary + "--") || line.Equals(boundary))
							{
								boundaryFound = true;
								endOfHeaders = false;
								if (currentName.Equals("\"activity\""))
									activityId = String.Join("\r\n", lines);
								else if (currentName.Equals("\"datafile\""))
									dataFile = String.Join("\r\n", lines);
							}
							else
							{
								lines.Add(line);
							}
						}
						else if (line.Equals(boundary))
						{
							boundaryFound = true;
							endOfHeaders = false;
						}
					}

					Monitoring.Log(string.Format("Adding entries ({1}) to activity {0}", activityId, dataFile.Length), "BlackListProvider");

					IBlackListProvider blProvider = null;
					// The upload is accepted only for a known activity that resolves to a
					// provider, and each failure gets its own 404.
					OutboundActivity activity = m_Admin.GetOutboundActivity(activityId);
					if (activity != null)
						blProvider = GetBlackListProvider(activity.BlackListProvider);
					else
					{
						request.Reject(404, "Invalid activity");
						Monitoring.Log("Invalid activity id", "BlackListProvider");
						return;
					}

					if (blProvider == null)
					{
						request.Reject(404, "No blacklist provider could be retrieved for specified activity");
						Monitoring.Log("No blacklist provider could be retrieved for specified activity", "BlackListProvider");
						return;
					}

					// Empty lines are dropped. A first line holding ';' marks the headed format
					// "num;YYYYMMDD", whose header row is skipped; otherwise every line is
					// "num,level,categories,description,date" with no header.
					string[] fileLines = dataFile.Split(new string[1] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
					int totalAccepted = 0;

					List<string> numbers = new List<string>();
					List<int> levels = new List<int>();
					List<string> categories = new List<string>();
					List<string> descriptions = new List<string>();
					List<DateTime?> dates = new List<DateTime?>();
					List<int> flags = new List<int>();
					List<string> sourceContactIds = new List<string>();

					if (fileLines.Length > 0 && fileLines[0].Contains(";"))
					{
						for (int i = 1; i < fileLines.Length; i++)
						{
							string line = fileLines[i];
							try
							{
								string[] lineData = line.Split(new string[1] { ";" }, StringSplitOptions.None);
								string num = null;
								int level = 1;
								string cat = null;
								string desc = null;
								DateTime? date = null;

								if (lineData.Length > 0)
									num = lineData[0];
								if (lineData.Length > 1)
								{
									string ddata = lineData[1];
									// Digits 0-3 give the year, 4-5 the month and 6-7 the day; a
									// short or invalid value leaves the date null and still keeps
									// the number.
									try { date = new DateTime(Int32.Parse(ddata.Substring(0, 4)), Int32.Parse(ddata.Substring(4, 2)), Int32.Parse(ddata.Substring(6, 2))); }
									catch { }
								}

								numbers.Add(num);
								levels.Add(level);
								categories.Add(cat);
								descriptions.Add(desc);
								dates.Add(date);
								flags.Add(0);
								sourceContactIds.Add(null);
							}
							catch { }
						}
					}
					else
					{
						foreach (string line in fileLines)
						{
							try
							{
								string[] lineData = line.Split(new string[1] { "," }, StringSplitOptions.None);
								string num = null;
								int level = -1;
								string cat = null;
								string desc = null;
								DateTime? date = null;

								if (lineData.Length > 0)
									num = lineData[0];
								// TryParse writes 0 when it fails, so a non-numeric level becomes
								// 0. Only a missing field or an explicit "-1" keeps -1, which is
								// then turned into 1. Examples: "123" gives level 1, "123,abc"
								// gives level 0.
								if (lineData.Length > 1)
									Int32.TryParse(lineData[1], out level);
								if (level == -1)
									level = 1;
								if (lineData.Length > 2)
									cat = lineData[2];
								if (lineData.Length > 3)
									desc = lineData[3];

								DateTime temp;
								if (lineData.Length > 4)
									if (DateTime.TryParse(lineData[4], out temp))
										date = temp;

								numbers.Add(num);
								levels.Add(level);
								categories.Add(cat);
								descriptions.Add(desc);
								dates.Add(date);
								// Rows from this format are stored with flag 1, and rows from the
								// semicolon format with flag 0; the seven lists stay the same
								// length, one entry per row.
								flags.Add(1);
								sourceContactIds.Add(null);
							}
							catch { }
						}
					}

					// A provider that can take the whole batch does so and reports its own
					// accepted count; otherwise numbers are added one at a time, and a number
					// whose add throws is skipped and not counted.
					if (blProvider is IBlackListProviderBulkAdder)
						totalAccepted = ((IBlackListProviderBulkAdder)blProvider).AddNumbers(numbers, levels, categories, descriptions, dates, flags, sourceContactIds);
					else
					{
						for (int i = 0; i < numbers.Count; i++)
						{
							try
							{
								blProvider.AddNumber(numbers[i], levels[i], categories[i], descriptions[i], dates[i], flags[i], sourceContactIds[i]);
								totalAccepted++;
							}
							catch
							{
							}
						}
					}

					request.Response.SendText(string.Format("{0} numbers added to black list used by activity {1} in {2} seconds", totalAccepted, activityId, DateTime.Now.Subtract(startTime).TotalSeconds));
				}
			}
			else
			{
				// Requests with fewer than two path segments are refused before any query
				// handling.
				if (request.Url.Segments.Length < 2)
				{
					request.Reject(400, "<html><head></head><body>Invalid request: " + request.Url.AbsolutePath + "</body></html>");
					return;
				}

				string query = request.Url.Query;

				// No parameters provided....
				if (string.IsNullOrEmpty(query))
				{
					// If no conf is provided, we respond with the standard "default" message
					if (request.Url.Segments.Length < 3)
					{
						StringBuilder resultData = new StringBuilder();
						// Takes the assembly version text between "Version=" and the next comma.
						// For example, "Name, Version=a.b.c.d, Culture=..." yields "a.b.c.d".
						string version = Assembly.GetExecutingAssembly().FullName.Substring(Assembly.GetExecutingAssembly().FullName.IndexOf("Version=") + 8);
						string platform = version.Substring(0, version.IndexOf(','));

						resultData.AppendFormat("<html><head><title>BlackListProvider Application {0}</title></head><body>", platform);
						resultData.AppendFormat("<p>Server version:<br />&nbsp;&nbsp;{0}<br /></p>", BasePacket.ServerVersion);
						resultData.AppendFormat("<p>Client headers:<br />", new object[] { });

						foreach (IHttpHeader akvp in ((IHttpHeader[])request.Headers.Values))
						{
							resultData.AppendFormat("&nbsp;&nbsp;{0}: {1}<br />", akvp.Name, akvp.Value);
						}
						resultData.Append("</p>");

						// The form posts back to this URL with the field names "activity" and
						// "datafile" that the POST parser expects.
						resultData.Append("<form enctype=\"multipart/form-data\" method=\"post\">");
						resultData.Append("<p>");
						resultData.Append("ActivityId:<br>");
						resultData.Append("<input type=\"text\" name=\"activity\" size=\"32\">");
						resultData.Append("</p>");
						resultData.Append("<p>");
						resultData.Append("Please specify the csv file defining (num,level,categories,description,addeddate) without header or (num,addeddate_YYYYMMDD) with headers, semi-colon separated:<br>");
						resultData.Append("<input type=\"file\" name=\"datafile\" size=\"40\">");
						resultData.Append("</p>");
						resultData.Append("<div>");
						resultData.Append("<input type=\"submit\" value=\"Add\">");
						resultData.Append("</div>");
						resultData.Append("</form>");

						resultData.Append("</body></html>");

						request.Response.Headers.Add("content-type", "text/html");
						request.Response.SendText(resultData.ToString());

						return;
					}
					else
					{
						request.Reject(404);
						return;
					}
				}

				// parse query parameters
				string[] args = query.Substring(1).Split(QuerySeparator, StringSplitOptions.RemoveEmptyEntries);

				// Keys are URL-decoded and lower-cased, so "Action" and "action" are the same key
				// and a later duplicate wins. Values are decoded but keep their case, and a key
				// without '=' gets an empty value.
				SortedDictionary<string, string> param = new SortedDictionary<string, string>();
				foreach (string arg in args)
				{
					string[] value = arg.Split(ValueSeparator, 2);
					param[HttpUtility.UrlDecode(value[0]).ToLowerInvariant()] = value.Length > 1 ? HttpUtility.UrlDecode(value[1]) : "";
				}

				if (!param.ContainsKey("action"))
				{
					request.Reject(404);
					return;
				}

				IBlackListProvider provider = null;
				// Provider choice order: an activity id, then a cache id, then the built-in
				// default settings. An "id" that was never built by an earlier request is
				// rejected, because this branch never creates providers.
				if (param.ContainsKey("activityid"))
				{
					OutboundActivity activity = m_Admin.GetOutboundActivity(param["activityid"]);
					if (activity != null)
						provider = GetBlackListProvider(activity.BlackListProvider);
					else
					{
						request.Reject(404, "Invalid activity");
						Monitoring.Log("Invalid activity id", "BlackListProvider");
						return;
					}
				}
				else if (param.ContainsKey("id"))
				{
					m_BlackLists.TryGetValue(param["id"], out provider);

					if (provider == null)
					{
						request.Reject(404);
						return;
					}
				}
				else
				{
					// No activity or id given: use the default settings (dutch black list)
					XmlDocument settings = new XmlDocument();
					settings.LoadXml(@"<Root><Config name=""Dutch black list"" providerid=""BL1"" providertype=""Belnolia.Client.Admin.BlackList1Config, BelnoliaAdminControls""></Config></Root>");
					provider = GetBlackListProvider(settings);
				}

				// BASIC headers
				DateTime now = DateTime.Now;
				// Date and Expires both carry the current time in RFC 1123 form, which together
				// with no-cache keeps clients from reusing a check result.
				string nowRFC1123 = now.ToString("r");
				request.Response.Headers.Add(HttpHeaders.Date, nowRFC1123);
				request.Response.Headers.Add(HttpHeaders.CacheControl, "no-cache");
				request.Response.Headers.Add(HttpHeaders.Expires, nowRFC1123);

				string action = param["action"].ToLowerInvariant();

				string contactId = null;
				string lookUpNumber = null;

				if (param.ContainsKey("contactid"))
				{
					contactId = param["contactid"];
					// The contact must return exactly three values, or the request is rejected.
					// Direction "I" uses the originator and "O" uses the displayed destination.
					object[] resfvals = m_Dispatcher.GetItemData(DispatcherItemTypes.Contact, contactId, "@@Originator", "@@DisplayDestination", "@@Direction");

					if (resfvals == null || resfvals.Length != 3)
					{
						request.Reject(404, "<html><head></head><body>Invalid contactid " + HttpUtility.HtmlEncode(contactId) + "</body></html>");
						return;
					}

					if (resfvals[2].ToString() == "I")
					{
						lookUpNumber = resfvals[0].ToString();
					}
					else if (resfvals[2].ToString() == "O")
					{
						lookUpNumber = resfvals[1].ToString();
					}

					if (lookUpNumber.StartsWith("sip:", StringComparison.OrdinalIgnoreCase))
					{
						// Keeps only the user part of a SIP URI, so "sip:1234@host" becomes
						// "1234".
						lookUpNumber = lookUpNumber.Substring(4, lookUpNumber.IndexOf('@') - 4);
					}
				}

				// An explicit number overrides the number taken from the contact, while contactId
				// is still passed to AddNumber.
				if (param.ContainsKey("number"))
					lookUpNumber = param["number"];

				if (action.Equals("check", StringComparison.OrdinalIgnoreCase))
				{
					int category = -1;
					FieldMeanings meaning = FieldMeanings.General;
					DialingMode mode = DialingMode.Local;

					// Category -1 is sent when the parameter is missing or not an integer. The
					// meaning and dialmode parameters below accept either the numeric enum value
					// or its name.
					if (!param.ContainsKey("category") || !Int32.TryParse(param["category"], out category))
						category = -1;
					if (param.ContainsKey("meaning"))
					{
						int imeaning;
						if (Int32.TryParse(param["meaning"], out imeaning))
							meaning = (FieldMeanings)imeaning;
						else
							Enum.TryParse<FieldMeanings>(param["meaning"], out meaning);
					}
					if (param.ContainsKey("dialmode"))
					{
						int mod;
						if (Int32.TryParse(param["dialmode"], out mod))
							mode = (DialingMode)mod;
						else
							Enum.TryParse<DialingMode>(param["dialmode"], out mode);
					}

					List<Tuple<FieldMeanings, object>> datas = new List<Tuple<FieldMeanings, object>>();
					// Extra data is written as "meaning;value|meaning;value". Each entry needs the
					// ';', because data[1] is read without a length check.
					if (param.ContainsKey("meanings"))
					{
						foreach (string onemeaning in param["meanings"].Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
						{
							string[] data = onemeaning.Split(new char[] { ';' }, 2);

							FieldMeanings realMeaning = FieldMeanings.General;
							int imeaning;
							if (Int32.TryParse(data[0], out imeaning))
								realMeaning = (FieldMeanings)imeaning;
							else
								Enum.TryParse<FieldMeanings>(data[0], out realMeaning);

							datas.Add(new Tuple<FieldMeanings, object>(realMeaning, data[1]));
						}
					}

					request.Response.SendText(provider.CheckNumber(lookUpNumber, meaning, category, mode, datas).ToString());
				}
				else if (action.Equals("add", StringComparison.OrdinalIgnoreCase))
				{
					int level = 0;
					// The level defaults to 0 when it is missing or not an integer. The date
					// defaults to the current time when it is not given.
					if (!param.ContainsKey("level") || !Int32.TryParse(param["level"], out level))
						level = 0;
					string categories = param.ContainsKey("categories") ? param["categories"] : "";
					string description = param.ContainsKey("description") ? param["description"] : null;
					DateTime blackdate = DateTime.Now;
					if (param.ContainsKey("date"))
						DateTime.TryParse(param["date"], out blackdate);

					provider.AddNumber(lookUpNumber, level, categories, description, blackdate, 1, contactId);
					// Reject with status 200 acts as an empty success response for add and remove.
					request.Reject(200);
				}
				else if (action.Equals("remove", StringComparison.OrdinalIgnoreCase))
				{
					provider.RemoveNumber(lookUpNumber);
					request.Reject(200);
				}
				else if (action.Equals("identity", StringComparison.OrdinalIgnoreCase))
				{
					// Returns the number resolved from contactid or number without touching the
					// provider, which lets a caller see which number check, add or remove would
					// use.
					request.Response.SendText(lookUpNumber);
				}
				else
				{
					request.Reject(404, "<html><head></head><body>Invalid action: " + HttpUtility.HtmlEncode(action) + "</body></html>");
					return;
				}
			}
		}

		/// <summary>
		/// Builds or returns the cached provider for one settings document. providerid is read from
		/// the Root/Config attribute and reference from an optional Reference child. When there is
		/// no Reference node, the exception is swallowed after providerid is already set.
		/// </summary>
		public IBlackListProvider GetBlackListProvider(XmlDocument settings)
		{
			string providerid = null;
			string reference = null;
			try
			{
				providerid = ConfigurationHandler.AttributeValue(settings.SelectSingleNode("Root/Config"), "providerid", null);
				reference = settings.SelectSingleNode("Root/Config/Reference").InnerText;
			}
			catch { }

			IBlackListProvider provider;
			// Example: providerid "BL2" with reference "X" gives the key "BL2_X"; with no
			// reference the key is just "BL2".
			string key = string.IsNullOrEmpty(reference) ? providerid : providerid + "_" + reference;

			m_BlackLists.TryGetValue(key, out provider);
			if (provider == null)
			{
				// Get provider type from settings, fallback on the dutch blacklist
				switch (providerid)
				{
					// Any id other than BL2 or BL3, including null, builds the same provider type
					// as BL1, but it is cached under its own key.
					case "BL1":
						provider = new DutchBlackListProvider(this.Domain, m_DomainSettings);
						break;
					case "BL2":
						provider = new BelgianBlacklistProvider(this.Domain, m_DomainSettings);
						break;
					case "BL3":
						provider = new UsBlacklistProvider(this.Domain, m_DomainSettings);
						break;
					default:
						provider = new DutchBlackListProvider(this.Domain, m_DomainSettings);
						break;
				}
				// Trace is hooked before initialization so that messages raised while the provider
				// initializes are logged too.
				provider.Trace += new EventHandler<string>(returnValue_Trace);

				provider.InitializeProvider(settings, m_ApplicationDefinition);

				// The provider is cached only after InitializeProvider returns, so a provider
				// whose initialization throws is not stored, and the next call builds it again.
				m_BlackLists.Add(key, provider);
			}
			return provider;
		}

		/// <summary>
		/// Uses the sender's ToString as the log category, or "BlackList" when there is no sender.
		/// </summary>
		void returnValue_Trace(object sender, string e)
		{
			if (sender != null)
				Monitoring.Log(e, sender.ToString());
			else
				Monitoring.Log(e, "BlackList");
		}

	}

	/// <summary>
	/// An IAsyncResult that always reports itself completed synchronously and only carries the
	/// state given to its constructor.
	/// </summary>
	public class DummyAsyncResult : IAsyncResult
	{
		private object m_State;

		public DummyAsyncResult(
		  object state)
		{
			m_State = state;
		}

		#region IAsyncResult Members

		public object AsyncState
		{
			get { return m_State; }
		}

		public System.Threading.WaitHandle AsyncWaitHandle
		{
			// Has no wait handle to return; since IsCompleted is always true, callers never need
			// to wait.
			get { return null; }
		}

		public bool CompletedSynchronously
		{
			get { return true; }
		}

		public bool IsCompleted
		{
			get { return true; }
		}

		#endregion

	}
}
