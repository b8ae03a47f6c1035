/*
 * Serves an application's files over HTTP. It turns ".nsp" pages into HTML filled with call data,
 * qualification menus and request parameters, and hands every other file with an extension to a
 * static-files processor. Load reads the files root and settings, and Start fetches the dispatcher
 * and admin access modules from the domain; ProcessRequest needs both, so it can only run after
 * them. For an .nsp page, ProcessRequest reads the page header and the query, records any chosen
 * qualification through SetQualification, applies posted data fields through an UpdateHelper,
 * loads the contact's row from the campaign database and passes it to ReplaceTags. ReplaceTags
 * builds the qualification menu through QualificationsList and the recursive BuildSubMenu.
 */
using System;
using System.Data;
using System.IO;
using System.Data.SqlClient;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Web;

namespace ZalriRex
{
	/// <summary>
	/// Load and Start set the fields, and every ProcessRequest call then reads them; the
	/// static-files processor is the only field created later, on demand.
	/// </summary>
	public class CrBaseDataScript : ZalriRex.ApplicationServer.BaseApplication
	{
		/// <summary>
		/// Splits a query entry on '&amp;'. Entries are already split on '&amp;', so this always
		/// leaves the whole entry as the first segment.
		/// </summary>
		private static char[] QuerySeparator = new char[] { '&' };
		/// <summary>
		/// Splits a key from its value; it is used with a count of 2, so any further '=' stays
		/// inside the value.
		/// </summary>
		private static char[] ValueSeparator = new char[] { '=' };

		/// <summary>
		/// Absolute root of the served files. It is null when the "filesPath" setting is missing or
		/// not a valid path, and IsUnderStaticFilesPath then accepts every path.
		/// </summary>
		private string m_StaticFilesPath;
		private string m_StaticFilesSettings;
        private ZalriRex.Dispatcher.IDispatcher m_Dispatcher;
		/// <summary>
		/// Created on the first request for a file that is not an .nsp page and reused afterwards.
		/// </summary>
		private ZalriRex.ApplicationServer.Applications.StaticFilesProcessor m_StaticFilesProcessor;

	/// <summary>
	/// Required by Start; it supplies activities, campaigns and qualifications, and it is handed to
	/// each UpdateHelper.
	/// </summary>
	private ZalriRex.Admin.AdminAccess m_AdminAccess;

        /// <summary>
        /// Returns false only when the base load fails. Missing or unusable settings are swallowed
        /// and leave the related field null, so loading still succeeds.
        /// </summary>
        public override bool Load(string appID, ZalriRex.ApplicationServer.IApplicationDefinition appDefinition)
        {

            Monitoring.Log(string.Format("Loading application...", new object[] { }), "CrBaseDataScript", ZalriRex.ApplicationServer.Diagnostics.MonitoringLevel.Debug);

			if (!base.Load(appID, appDefinition))
				return false;

			try
			{
				// GetFullPath turns a relative setting into an absolute path, so the prefix test
				// in IsUnderStaticFilesPath compares two absolute paths.
				m_StaticFilesPath = Path.GetFullPath(appDefinition.Settings["filesPath"]);
			}
			catch { }

			try
			{
				m_StaticFilesSettings = appDefinition.Settings["filesSettings"];
			}
			catch { }

			Monitoring.Log(string.Format("Files path: {0}", m_StaticFilesPath), "CrBaseDataScript", ZalriRex.ApplicationServer.Diagnostics.MonitoringLevel.Debug);
            return true;
        }

        public override bool Start()
        {
			// Both modules are looked up by name in the shared domain. The as casts give null for
			// a missing or wrong-typed entry, and the checks below then fail the start before
			// base.Start runs.
			m_Dispatcher = Domain["Dispatcher"] as ZalriRex.Dispatcher.IDispatcher;
			m_AdminAccess = Domain["AdminAccess"] as ZalriRex.Admin.AdminAccess;

			if (null == m_AdminAccess)
			{
				Monitoring.Log("Could not start script because there is no available admin access module", "CRBaseDataScript");
				return false;
			}

			if (null == m_Dispatcher)
			{
				Monitoring.Log("Could not start script because there is no available dispatcher module", "CRBaseDataScript");
				return false;
			}

			Monitoring.Log(string.Format("Starting application...", new object[] { }), "CrBaseDataScript", ZalriRex.ApplicationServer.Diagnostics.MonitoringLevel.Debug);

			return base.Start();
        }

        public override bool Unload()
        {
			return base.Unload();
        }

		/// <summary>
		/// The ids come from the query: AgId takes the value of "AcId", AgtId takes that of "AgId",
		/// and CtId takes that of "CtId". CtlId and CusId are read from the dispatcher for that
		/// call.
		/// </summary>
		public override void ProcessRequest(ZalriRex.ApplicationServer.IHttpRequest request)
        {
			string AgtId = null;
			string AgId = null;
			string CtId = null;
			string CtlId = null;
			string CusId = null;
			string NewQualifDesc = null;
			string filePath = m_StaticFilesPath;

			UpdateHelper helper = new UpdateHelper(m_AdminAccess);

			// For a URL path "/app/sub/page.nsp" the segments are "/", "app/", "sub/" and
			// "page.nsp". Starting at index 2 combines the root with "sub\" and then "page.nsp",
			// because each segment's '/' becomes '\' first.
			for (int i=2; i < request.Url.Segments.Length; i++)
				filePath = Path.Combine(filePath, request.Url.Segments[i].Replace('/', '\\'));
			
            // A name with no dot is rejected with 404 before any file access; this includes the
            // empty name of a path that ends in a separator.
            if (Path.GetFileName(filePath).IndexOf('.') < 0)
            {
                request.Reject(404);
            }
            else if(Path.GetFileName(filePath).IndexOf(".nsp", StringComparison.OrdinalIgnoreCase) >= 0)
            {
				// This branch is taken for any name containing ".nsp", ignoring case. The page is
				// rendered only when its full path lies under the files root and the file exists;
				// any other such request gets 404.
				string absoluteFilePath = filePath;
				if(!IsUnderStaticFilesPath(absoluteFilePath) || !File.Exists(absoluteFilePath))
                {
					request.Reject(404);
					return;
				}

				// The whole page is read into memory, and the header and tags are then handled as
				// string operations.
				string strContent = File.ReadAllText(absoluteFilePath);

				// Kept unchanged, including its leading '?', so it can be appended to
				// post-qualification links and shown through the General.UrlParameters tag.
				string RequestUriQuery = request.Url.Query;

				string scPostQualifUrl = "";
				string scCallbackActionPage = "";
				string scRequireQualification = "";
				string scCallbackDate = "";
				string scCallbackPhone = "";

				ZalriRex.Admin.AdminAccess admin = m_AdminAccess;
				string autoexecValue = null;

				// The "r" format gives an RFC 1123 time. Sending the same value as Date and
				// Expires, together with no-cache, marks the page as already expired.
				string httpDate = DateTime.UtcNow.ToString("r");
				request.Response.Headers.Add("content-type", "text/html; charset=utf-8");
				request.Response.Headers.Add("accept-charset","utf-8");
				request.Response.Headers.Add("Date", httpDate);
				request.Response.Headers.Add("Cache-Control", "no-cache");
				request.Response.Headers.Add("Expires", httpDate);

				// header of the nsp file (to power up features)
				if (strContent.StartsWith("<%@"))
				{
					// The header must start at the very first character. The search starts at 2 so
					// the opening marker cannot match itself. An unclosed header is logged, and
					// the page is then rendered with the header text left in place.
					int endnspheaderIndex = strContent.IndexOf("%>", 2);

					if (endnspheaderIndex > 0)
					{
						// For the header "<%@ PostQualifPage=done.nsp
						// PostQualifCallbackPage=cb.nsp %>", the text between the markers is split
						// on spaces into two entries, and each entry is split on its first '='.
						// Entries with other keys or with no value are ignored.
						string[] nspHeaderEntries = strContent.Substring("<%@".Length,
							endnspheaderIndex - "<%@".Length).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                        foreach (string anEntry in nspHeaderEntries)
                        {
                            string[] entryParts = anEntry.Split(new char[] { '=' }, 2, StringSplitOptions.RemoveEmptyEntries);

                            if (entryParts.Length >= 2)
                            {
                                if (entryParts[0].Equals("PostQualifPage"))
                                {
                                    scPostQualifUrl = entryParts[1];
                                }

                                else if (entryParts[0].Equals("PostQualifCallbackPage"))
                                {
                                    scCallbackActionPage = entryParts[1];
                                }
                            }
                        }

						// read html content
						strContent = strContent.Substring(endnspheaderIndex + "%>".Length);
					}
					else
						Monitoring.Log("Invalid nsp file content (unclosed nsp header)", "CrBaseScript");
				}

				// retrieve query in the URI
				if(!string.IsNullOrEmpty(request.Url.Query))
				{
					// The query "?AgId=12&CtId=34&RequireQualification=Q7" splits on '?' and '&'
					// into three entries. This first pass reads and unescapes the qualification,
					// callback and autoexec values. Keys match by prefix, an entry with no value
					// is logged and ignored, and a repeated key keeps its last value.
					string[] uriQueryEntries = request.Url.Query.Split(new char[] { '?', '&' }, StringSplitOptions.RemoveEmptyEntries);

					for (int i=0; i < uriQueryEntries.Length; i++)
					{
                        if (uriQueryEntries[i].StartsWith("RequireQualification"))
                        {
                            string[] entryParts = uriQueryEntries[i].Split(new char[] { '=' }, 2, StringSplitOptions.RemoveEmptyEntries);

                            if (entryParts.Length == 2)
                            {
                                scRequireQualification = Uri.UnescapeDataString(entryParts[1]);
                            }
                            else
                            {
                                Monitoring.Log(string.Format("Invalid parameter while trying to set qualification ({0})", request.Url.Query), "CrBaseScript");
                            }
                        }

                        if (uriQueryEntries[i].StartsWith("CallbackDte"))
						{
							string[] entryParts = uriQueryEntries[i].Split(new char[] { '=' }, 2, StringSplitOptions.RemoveEmptyEntries);

							if (entryParts.Length == 2)
							{
								scCallbackDate = Uri.UnescapeDataString(entryParts[1]);
							}
							else
							{
								Monitoring.Log(string.Format("Invalid parameter while trying to set callback time ({0})", request.Url.Query), "CrBaseScript");
							}
						}

						if (uriQueryEntries[i].StartsWith("CallbackTel"))
						{
							string[] entryParts = uriQueryEntries[i].Split(new char[] { '=' }, 2, StringSplitOptions.RemoveEmptyEntries);

							if (entryParts.Length == 2)
							{
								scCallbackPhone = Uri.UnescapeDataString(entryParts[1]);
							}
							else
							{
								Monitoring.Log(string.Format("Invalid parameter while trying to set callback tel ({0})", request.Url.Query), "CrBaseScript");
							}
						}

						if (uriQueryEntries[i].StartsWith("Autoexec"))
						{
							string[] entryParts = uriQueryEntries[i].Split(new char[] { '=' }, 2, StringSplitOptions.RemoveEmptyEntries);

							if (entryParts.Length == 2)
							{
								// Stays null when absent; it is set to empty later if the
								// qualification cannot be applied.
								autoexecValue = Uri.UnescapeDataString(entryParts[1]);
							}
							else
							{
								Monitoring.Log(string.Format("Invalid parameter while trying to set autoexec ({0})", request.Url.Query), "CrBaseScript");
							}
						}

					}

					// A second pass over the same entries reads the ids, and these values are not
					// unescaped.
					uriQueryEntries = request.Url.Query.Split(new char[] { '?', '&' }, StringSplitOptions.RemoveEmptyEntries);

					for (int i=0; i < uriQueryEntries.Length; i++)
					{
						// "AcId" fills AgId, which later selects the activity and campaign; "AgId"
						// below fills AgtId, which is passed as the agent id.
						if( uriQueryEntries[i].StartsWith("AcId"))
						{
							string[] querySegments = uriQueryEntries[i].Split(QuerySeparator);

							if(querySegments.Length >= 1)
							{
								string[] parameterSegments = querySegments[0].Split(ValueSeparator, 2, StringSplitOptions.RemoveEmptyEntries);

								if(parameterSegments.Length >= 2)
								{
									AgId = parameterSegments[1];
								}
							}
						}
						else if (uriQueryEntries[i].StartsWith("AgId"))
						{
							string[] querySegments = uriQueryEntries[i].Split(QuerySeparator);

							if(querySegments.Length >= 1)
							{
								string[] parameterSegments = querySegments[0].Split(ValueSeparator, 2, StringSplitOptions.RemoveEmptyEntries);

								if(parameterSegments.Length >= 2)
								{
									AgtId = parameterSegments[1];

									// The agent id is also kept in the session under "ScAgentId",
									// overwriting any earlier value. With no session it is only
									// logged.
									if (null != request.Session)
									{
										if (((IDictionary<string, object>)request.Session).ContainsKey("ScAgentId"))
											((IDictionary<string, object>)request.Session)["ScAgentId"] = AgtId;
										else
											((IDictionary<string, object>)request.Session).Add("ScAgentId", AgtId);
									}
									else
										Monitoring.Log("No session available when trying to store the agent id", "CrBaseScript", ZalriRex.ApplicationServer.Diagnostics.MonitoringLevel.Warning);
								}
							}
						}
                        else if (uriQueryEntries[i].StartsWith("CtId"))
                        {
                            string[] querySegments = uriQueryEntries[i].Split(QuerySeparator);

							if(querySegments.Length >= 1)
							{
								string[] parameterSegments = querySegments[0].Split(ValueSeparator, 2, StringSplitOptions.RemoveEmptyEntries);

								if(parameterSegments.Length >= 2)
								{
									CtId = parameterSegments[1];
								}
							}
                        }
					}
				}

                if (!string.IsNullOrEmpty(CtId))
				{
					// The dispatcher result is read by position: index 0 holds the contact list id
					// and index 1 the customer id. Values that are not strings become null.
					object[] Result = m_Dispatcher.GetItemData(ZalriRex.Dispatcher.DispatcherItemTypes.Call, CtId, new string[]{"@@ContactListId", "@@CustomerId"});
					if (null != Result)
					{
						CtlId = (Result[0] as string);
						CusId = (Result[1] as string);
					}
				}

				// treat qualification
				if (!String.IsNullOrEmpty(scRequireQualification))
				{
					// SetQualification returns false only when a callback date fails to parse. In
					// that case an empty autoexec value replaces any value taken from the query.
					if ( !SetQualification(scRequireQualification, AgtId, CtId, scCallbackDate, scCallbackPhone))
					{
						// we need to remember the reject of qualif in order not to show qualif at next contact
						autoexecValue = string.Empty;
					}

					try
					{
						// Any failure, including an unknown qualification, leaves the description
						// null, so the Qualification.Description tag renders empty.
						NewQualifDesc = m_AdminAccess.GetQualification(scRequireQualification).Description;
					}
					catch {}
				}


				// post data (ie: data updated in the call)
				if (request.Verb.Equals("POST", StringComparison.OrdinalIgnoreCase)
					&& request.WaitForCompletion(5000) && request.RawData != null)
				{
					// The body is read only for POST requests whose data arrives within
					// WaitForCompletion(5000). Update becomes true only when an "_Internal_" line
					// has the value "é".
					bool Update = false;
					
					// The body is first decoded as UTF-8. Each "Data.Field=value" line is queued
					// in the helper with the prefix removed and the value taken as is. Splitting
					// on both '\r' and '\n' leaves empty entries between CRLF pairs; these have no
					// '=' and are skipped.
					string content = System.Text.Encoding.UTF8.GetString(request.RawData);
	            
					Monitoring.Log(content, "CrBaseDataScript");

					string[] entries = content.Split(new char[] {'\r', '\n'});

					foreach (string entry in entries)
					{
						string[] pair = entry.TrimEnd(new char[] {'\r', '\n'}).Split(new char[] {'='}, 2);
						if(pair.Length > 1)
						{
							if (pair[0].StartsWith("Data.", StringComparison.OrdinalIgnoreCase))
							{
								string FieldName = pair[0].Substring("Data.".Length);
								string FieldValue = (pair[1]);

								helper.AddUpdatedField(FieldName, FieldValue);
							}
							else if (pair[0].Equals("_Internal_"))
							{
								Update = (pair[1].Equals("é"));
							}
						}

					}

                    // When the UTF-8 pass did not find the marker, the queued fields are dropped
                    // and the same bytes are parsed again as ISO-8859-1. A body sent in that
                    // encoding stores "é" as a single byte, so this pass can still set Update.
                    if (!Update)
                    {
                        helper.ClearUpdatedField();

                        content = System.Text.Encoding.GetEncoding("iso-8859-1").GetString(request.RawData);
            
                        Monitoring.Log(content, "CrBaseDataScript");

                        entries = content.Split(new char[] { '\r', '\n' });

                        foreach (string entry in entries)
                        {
                            string[] pair = entry.TrimEnd(new char[] { '\r', '\n' }).Split(new char[] { '=' }, 2);
                            if (pair.Length > 1)
                            {
                                if (pair[0].StartsWith("Data.", StringComparison.OrdinalIgnoreCase))
                                {
                                    string FieldName = pair[0].Substring("Data.".Length);
                                    string FieldValue = (pair[1]);

                                    helper.AddUpdatedField(FieldName, FieldValue);
                                }
                                else if (pair[0].Equals("_Internal_"))
                                {
                                    Update = (pair[1].Equals("é"));
                                }
                            }
                        }
                    }

					if (Update)
					{
						// in case of updates, if the contact list id is NULL then generate an ubid to be
						// able to find the customer later on (call might be split, different contact lists)
						if (string.IsNullOrEmpty(CtlId))
						{
							// An "N" format GUID is 32 hex digits with no dashes, which fits the
							// Char(32) parameter used in the lookup below. It is stored back on
							// the call, so later requests for the same call read it from the
							// dispatcher.
							CtlId = Guid.NewGuid().ToString("N");

							m_Dispatcher.SetItemData(ZalriRex.Dispatcher.DispatcherItemTypes.Call, CtId, "@@ContactListId", CtlId);
						}

						// Queued fields are applied only when the marker was seen, keyed by the
						// activity id, contact list id and customer id.
						helper.ApplyUpdate(AgId, CtlId, CusId);
					}
				}

				// qualifications
                if (!string.IsNullOrEmpty(AgId))
				{
					// Data and qualification tags are replaced only when an activity id came in
					// the query. With no activity id, no campaign id, no campaign or no
					// customer-id field, the page is sent with its tags as written.
					ZalriRex.Admin.IActivity qualifActivity = admin.GetActivity(AgId);

					string sCampaignId = qualifActivity.CampaignId;

					if (!string.IsNullOrEmpty(sCampaignId))
					{
						ZalriRex.Admin.Campaign campaign = admin.GetCampaign(sCampaignId);

						if (campaign != null)
						{
							// The first campaign field whose meaning is the customer id supplies
							// the column name for the customer lookup.
							string accid = null;
							if (null != campaign.DataFieldsConfiguration)
							{
								foreach (ZalriRex.Admin.DataFieldsConfiguration.FieldConfig fc in campaign.DataFieldsConfiguration.Fields)
								{
									if (fc.FieldMeaning == ZalriRex.Admin.FieldMeanings.CusId)
									{
										accid = fc.Name;
										break;
									}
								}

								if (!String.IsNullOrEmpty(accid))
								{
									SqlConnection connection = null;
									SqlCommand command = null;
									SqlDataReader reader = null;

									try
									{
										connection = campaign.ConnectionProperties.CreateConnection(null);
										connection.Open();

										command = new SqlCommand();
										command.Connection = connection;

										if(!string.IsNullOrEmpty(CtlId))
										{
											// The lookup by contact list id takes priority,
											// matching the internal id as a fixed 32-character
											// value. SystemData is left-joined, so a row without
											// system data still returns its Data columns.
											command.CommandText = string.Format("SELECT Data.*, SystemData.* FROM Data LEFT JOIN SystemData ON Data.Internal__Id__=SystemData.Internal__Id__ WHERE Data.Internal__Id__=@InternalID", new object[] { });

											SqlParameter param = command.CreateParameter();

											param.ParameterName = "@InternalID";
											param.SqlValue = CtlId;
											param.SqlDbType = SqlDbType.Char;
											param.Size = 32;
											command.Parameters.Add(param);

											// SingleRow limits the result to the first matching
											// row.
											reader = command.ExecuteReader(CommandBehavior.SingleRow);
										}
										else if (!string.IsNullOrEmpty(CusId))
										{
											// Otherwise the customer column name goes in brackets,
											// with each ']' doubled so the name stays a single
											// bracketed identifier; the customer id is passed as a
											// parameter. If neither id is set, no query runs and
											// the reader stays null.
											command.CommandText = string.Format("SELECT Data.*, SystemData.* FROM Data LEFT JOIN SystemData ON Data.Internal__Id__=SystemData.Internal__Id__ WHERE [{0}]=@CustomerID", accid.Replace("]", "]]"));

											SqlParameter param = command.CreateParameter();

											param.ParameterName = "@CustomerID";
											param.SqlValue = CusId;
											command.Parameters.Add(param);

											reader = command.ExecuteReader(CommandBehavior.SingleRow);
										}

										if (null != reader && reader.Read())
										{
											// With a row, Data tags take values from its columns.
											// With no row or no query, ReplaceTags runs with no
											// reader, so Data tags render empty while the other
											// tags are still filled.
											strContent = ReplaceTags(strContent, reader, qualifActivity.Qualification,
												autoexecValue, RequestUriQuery, scPostQualifUrl, scCallbackActionPage, NewQualifDesc);
										}
										else // overwrite the footer with something default but valid
										{
											strContent = ReplaceTags(strContent, null, qualifActivity.Qualification,
												autoexecValue, RequestUriQuery, scPostQualifUrl, scCallbackActionPage, NewQualifDesc);
										}
									}
									catch(Exception reason)
									{
										// Any error while opening, querying or reading is logged,
										// and the page is still rendered without data, so the menu
										// and the other tags are filled.
										Monitoring.Log(reason.ToString(), "CrBaseDataScript");

										strContent = ReplaceTags(strContent, null, qualifActivity.Qualification, 
											autoexecValue, RequestUriQuery, scPostQualifUrl, scCallbackActionPage, NewQualifDesc);
									}
									finally
									{
										if (null != connection)
											connection.Close();
										if (null != reader)
											reader.Close();
									}
								}
							}
							else // overwrite the footer with something default but valid
							{
								// Without a data field configuration no customer column is known,
								// so no query runs and only the non-data tags are filled.
								strContent = ReplaceTags(strContent, null, qualifActivity.Qualification, 
									autoexecValue, RequestUriQuery, scPostQualifUrl, scCallbackActionPage, NewQualifDesc);
							}
						}
					}
				}

				// The text goes out with the UTF-8 content-type header added above.
				request.Response.SendText(strContent);
            }
            else
            {
				// Created once and kept, using the root and settings that Load read.
				if (null == m_StaticFilesProcessor)
					m_StaticFilesProcessor = new ZalriRex.ApplicationServer.Applications.StaticFilesProcessor(m_StaticFilesPath, m_StaticFilesSettings);

				m_StaticFilesProcessor.ProcessRequest(request);
            }
        }

        /// <summary>
        /// Returns true for any path when no root is configured. Otherwise both paths are made
        /// absolute, which resolves ".." steps, and the candidate must start with the root plus a
        /// trailing separator, ignoring case. For example, root "D:\web" accepts "D:\web\a.nsp" but
        /// not "D:\web2\a.nsp". Any path error counts as outside.
        /// </summary>
        private bool IsUnderStaticFilesPath(string path)
        {
            if (string.IsNullOrEmpty(m_StaticFilesPath))
                return true;

            try
            {
                string root = Path.GetFullPath(m_StaticFilesPath);
                if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    root += Path.DirectorySeparatorChar;

                string fullPath = Path.GetFullPath(path);
                return fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Constructs a string representation for the list of qualifications
        /// </summary>
        /// <param name="qualif">Root qualification whose children are listed</param>
        /// <returns>HTML representation for the qualifications</returns>
        private string QualificationsList(ZalriRex.Admin.Qualification qualif, string postQualifUrl, string postQualifCallbackUrl, string requestUriQuery)
        {
            // Lists the active children of the root. A child with active children becomes a toggle
            // anchor followed by its hidden sub-list; every other child becomes a leaf link. With
            // postQualifUrl "done.nsp" and query "?CtId=34", a leaf links to
            // "done.nsp?CtId=34&RequireQualification=Q7". Children whose action is a scheduled
            // callback point to the callback page instead. A null root gives an empty string.
            StringBuilder builder = new StringBuilder();
            string link = null;
            
            if (null != qualif)
            {            
                foreach (ZalriRex.Admin.Qualification subqualif in qualif.Children)
                {
                    if (subqualif.Active)
                    {
                        if (subqualif.Children == null || subqualif.Children.Length == 0)
                        {
                            if(subqualif.ActionValue == QualificationAction.ScheduledCallback || subqualif.ActionValue == QualificationAction.AgentScheduledCallback)
                            {
                                link = String.Format("{0}{1}", postQualifCallbackUrl, requestUriQuery);
                            }
                            else
                            {
                                link = String.Format("{0}{1}", postQualifUrl, requestUriQuery);
                            }

                            builder.AppendFormat("<div><A class=\"qualificationLeaf\" href=\"{2}&RequireQualification={1}\">{0}</A></div>\n", HttpUtility.HtmlEncode(subqualif.Description), subqualif.Id, link);
                        }
                        else
                        {
                            // A parent whose children are all inactive or null is shown as a leaf
                            // link, because a toggle would open an empty list.
                            bool isActiveChildrenExist = false;

							for (int i = 0; i < subqualif.Children.Length; i++)
								if (null != subqualif.Children[i] && subqualif.Children[i].Active)
								{
                                    isActiveChildrenExist = true;
                                    break;
								}

                            if (isActiveChildrenExist)
                            {
                                builder.AppendFormat("<div><A class=\"qualification\" href=\"#\" onclick=\"ToggleDivVisibility('{1}', this)\">{0}</A></div>\n", HttpUtility.HtmlEncode(subqualif.Description), subqualif.Id);
                            }
                            else
                            {
                                if(subqualif.ActionValue == QualificationAction.ScheduledCallback || subqualif.ActionValue == QualificationAction.AgentScheduledCallback)
                                {
                                    link = String.Format("{0}{1}", postQualifCallbackUrl, requestUriQuery);
                                }
                                else
                                {
                                    link = String.Format("{0}{1}", postQualifUrl, requestUriQuery);
                                }
                                builder.AppendFormat("<div><A class=\"qualificationLeaf\" href=\"{2}&RequireQualification={1}\">{0}</A></div>\n", HttpUtility.HtmlEncode(subqualif.Description), subqualif.Id, link);
                            }
                        }
                    
						// The sub-list is written right after its parent's entry. BuildSubMenu
						// accepts null and writes nothing for a list with no active entries.
						BuildSubMenu(builder, subqualif.Children, subqualif.Id, postQualifUrl, postQualifCallbackUrl, requestUriQuery);
					}
				}
			}

			return builder.ToString();
		}

		/// <summary>
		/// Writes a hidden DIV whose id is the parent's id, the same id the toggle anchors pass to
		/// ToggleDivVisibility. The DIV is opened at the first active entry and closed only if it
		/// was opened, so a list with no active entries writes nothing. Entries follow the same
		/// leaf and toggle rules as the top level.
		/// </summary>
		private void BuildSubMenu(StringBuilder builder, 
			ZalriRex.Admin.Qualification[] qualifs, 
			string strParentQualifId, 
			string postQualifUrl,
			string postQualifCallbackUrl,
			string requestUriQuery)
		{
            string link = null;
            bool showDivSection = false;
			if (null != qualifs)
			{
				foreach (ZalriRex.Admin.Qualification qualif in qualifs)
				{
					if (qualif.Active)
					{
						if (!showDivSection)
						{
							builder.AppendFormat("<DIV id=\"{0}\" class=\"subQualif\" style=\"display:none;\">", strParentQualifId);
							showDivSection = true;
						}

                        if (qualif.Children == null || qualif.Children.Length == 0)
                        {
                            if (qualif.ActionValue == QualificationAction.ScheduledCallback || qualif.ActionValue == QualificationAction.AgentScheduledCallback)
                            {
                                link = String.Format("{0}{1}", postQualifCallbackUrl, requestUriQuery);
                            }
                            else
                            {
                                link = String.Format("{0}{1}", postQualifUrl, requestUriQuery);
                            }
                            builder.AppendFormat("<div><A class=\"qualificationLeaf\" href=\"{2}&RequireQualification={1}\">{0}</A></div>\n", HttpUtility.HtmlEncode(qualif.Description), qualif.Id, link);
                        }
                        else
                        {
                            bool isActiveChildrenExist = false;

                            for (int i = 0; i < qualif.Children.Length; i++)
                                if (null != qualif.Children[i] && qualif.Children[i].Active)
                                {
                                    isActiveChildrenExist = true;
                                    break;
                                }

                            if (isActiveChildrenExist)
                            {
                                builder.AppendFormat("<div><A class=\"qualification\" href=\"#\" onclick=\"javascript:ToggleDivVisibility('{1}', this)\">{0}</A></div>\n", HttpUtility.HtmlEncode(qualif.Description), qualif.Id);
                            }
                            else
                            {
                                if (qualif.ActionValue == QualificationAction.ScheduledCallback || qualif.ActionValue == QualificationAction.AgentScheduledCallback)
                                {
                                    link = String.Format("{0}{1}", postQualifCallbackUrl, requestUriQuery);
                                }
                                else
                                {
                                    link = String.Format("{0}{1}", postQualifUrl, requestUriQuery);
                                }
                                builder.AppendFormat("<div><A class=\"qualificationLeaf\" href=\"{2}&RequireQualification={1}\">{0}</A></div>\n", HttpUtility.HtmlEncode(qualif.Description), qualif.Id, link);
                            }
						}

						// Each entry's own sub-list is written by recursion inside the current
						// DIV, so the DIVs nest to the depth of the qualification tree.
						if (null != qualif.Children)
							BuildSubMenu(builder, qualif.Children, qualif.Id, postQualifUrl, postQualifCallbackUrl, requestUriQuery);
					}
				}

				if (showDivSection)
					builder.Append("</DIV>");
			}
		}


        /// <summary>
        /// Replace tags within the provided content against the current data reader state
        /// </summary>
        /// <param name="Content">The content to be modified</param>
        /// <param name="reader">The reader that gives access to data</param>
        /// <param name="qualif">The root node representation for the qualification data. Can be null if not Qualification.* has to be replaced</param>
        /// <returns>The Content with substituted tags</returns>
        private string ReplaceTags(string Content, IDataReader reader, ZalriRex.Admin.Qualification qualif, string autoexecValue, string requestUriQuery, string PostQualifUrl, string PostQualifCallbackUrl, string currentQualificationDescription)
        {
			// Walks the content from renderStart, copying text up to each "<%=" and replacing the
			// tag up to the next "%>". For "Hi <%=Data.City%>!" with a City value of "A & B", the
			// result is "Hi A &amp; B!". A tag that matches no rule, or has a null value, adds
			// nothing and so disappears. An opening marker with no closing marker stops the walk,
			// and the rest is copied raw.
			int renderStart = 0;
            int tagStart = -1;
            int tagEnd = -1;
            
            StringBuilder builder = new StringBuilder();

            while(true)
            {
                tagStart = Content.IndexOf("<%=", renderStart);
                if(tagStart < 0)
                    break;
                tagEnd = Content.IndexOf("%>", tagStart);
                if(tagEnd < 0)
                    break;
                
                builder.Append(Content.Substring(renderStart, tagStart - renderStart));
                
                string tag = Content.Substring(tagStart + "<%=".Length, tagEnd - tagStart - "<%=".Length);
                string tagValue = null;
                
                if(tag.StartsWith("Data."))
                {
                    // extract the tag name
                    tag = tag.Substring("Data.".Length);

                    // replace it with corresponding value if possible
                    if(null != reader)
                    {
                        object content = null;

                        try
                        {
                            // A missing column makes the indexer throw; the error is logged and
                            // the tag renders empty, as do null and DBNull values.
                            content = reader[tag];
                        }
                        catch(Exception reason)
                        {
                            Monitoring.Log(reason.ToString());
                        }

                        if(null != content && content != DBNull.Value)
                            tagValue = HttpUtility.HtmlEncode(content.ToString());
                    }
                }

                // General.UrlParameters gives the raw query, including its '?', and
                // General.Autoexec gives the autoexec value; both are HTML-encoded.
                if (tag.StartsWith("General."))
                {
                    // extract the tag name
                    tag = tag.Substring("General.".Length);

                    if (tag.Equals("UrlParameters"))
                        tagValue = HttpUtility.HtmlEncode(requestUriQuery);
                    else if (tag.Equals("Autoexec"))
                        tagValue = HttpUtility.HtmlEncode(autoexecValue);
                }

				// The menu is inserted unencoded because it is already HTML; its descriptions were
				// encoded as it was built.
				if (tag.Equals("Qualifications.List"))
				{
                    tagValue = QualificationsList(qualif, PostQualifUrl, PostQualifCallbackUrl, requestUriQuery);
				}

				if (tag.Equals("Qualification.Description"))
				{
					tagValue = HttpUtility.HtmlEncode(currentQualificationDescription);
				}

                builder.Append(tagValue);

                // Moving past the closing marker makes the next search start after the tag just
                // handled, so inserted text is never scanned for tags.
                renderStart = (tagEnd + "%>".Length);
            }
            builder.Append(Content.Substring(renderStart));
            
            return builder.ToString();
        }

        /// <summary>
        /// Looks up the qualification by id. Only when both the agent and contact ids are present
        /// does it send the dispatcher a statistics event, then a qualification-given trigger, then
        /// at most one trigger chosen by the qualification's action. It returns false only when a
        /// scheduled-callback date cannot be parsed, after the first two triggers were already
        /// sent. An unknown qualification or a missing id is logged, and the method still returns
        /// true.
        /// </summary>
        private bool SetQualification(string RequireQualification, string AgentId, string ContactId, string CallbackDate, string CallbackPhone)
        {
            ZalriRex.Admin.Qualification qualif = m_AdminAccess.GetQualification(RequireQualification);

            if (null != qualif)
            {
                if (!String.IsNullOrEmpty(AgentId) && !String.IsNullOrEmpty(ContactId))
                {
                    ZalriRex.Data.ContactQualification contactQualif = new ZalriRex.Data.ContactQualification();

                    contactQualif.Argued = qualif.Argued;
                    contactQualif.ContactId = ContactId;
                    contactQualif.ContactQualificationId = qualif.Id;
                    contactQualif.OriginatorId = AgentId;
                    contactQualif.OriginatorType = ZalriRex.Data.OriginatorType.Agent;
                    contactQualif.Positive = qualif.Positive;
                    contactQualif.SystemMapping = qualif.SystemMapping;
                    contactQualif.Action = qualif.Action;
                    contactQualif.ServerId = "";
                    contactQualif.SiteId = "";
                    // The callback date and phone travel together separated by ';', each empty
                    // when absent, giving ";" when neither was given.
                    contactQualif.Parameters = string.Format("{0};{1}", CallbackDate, CallbackPhone);

					m_Dispatcher.TriggerItem(ZalriRex.Dispatcher.DispatcherItemTypes.Call, ContactId, "@@StatEvent", contactQualif);

					Monitoring.Log(String.Format("Trigger @@DialerQualificationGiven"), "CrBaseDataScript");
                    m_Dispatcher.TriggerItem(ZalriRex.Dispatcher.DispatcherItemTypes.Call, ContactId, "@@DialerQualificationGiven", new object[] { RequireQualification, qualif.Argued, qualif.Positive, qualif.Exportable});

                    // use qualification action configuration to fire appropriate trigger
				    if (qualif.ActionValue != QualificationAction.None)
					{
						if (qualif.ActionValue == QualificationAction.DoNotRetry)
						{
							Monitoring.Log(String.Format("Trigger @@DialerDoNotRetryRequest"), "CrBaseDataScript");
							m_Dispatcher.TriggerItem(ZalriRex.Dispatcher.DispatcherItemTypes.Call, ContactId, "@@DialerDoNotRetryRequest", new object[] { null, ContactState.Qualifying });
						}
						else if (qualif.ActionValue == QualificationAction.ImmediateCallback)
						{
							Monitoring.Log(String.Format("Trigger @@DialerActivityChangeRequest"), "CrBaseDataScript");
							m_Dispatcher.TriggerItem(ZalriRex.Dispatcher.DispatcherItemTypes.Call, ContactId, "@@DialerActivityChangeRequest", new object[] { ContactState.Qualifying, qualif.ActionParameters, null, AgentId });
						}
						else if (qualif.ActionValue == QualificationAction.InMinutesCallback)
						{
							Monitoring.Log(String.Format("Trigger @@DialerRetryAtRequest"), "CrBaseDataScript");
							// Delay is added as seconds to local time, so a Delay of 900 asks for
							// a retry fifteen minutes from now.
							m_Dispatcher.TriggerItem(ZalriRex.Dispatcher.DispatcherItemTypes.Call, ContactId, "@@DialerRetryAtRequest", new object[] { ContactState.Qualifying, DateTime.Now.AddSeconds(qualif.Delay), 0, AgentId, qualif.NewActivity });
						}
						else if (qualif.ActionValue == QualificationAction.NotUsed1)
						{
							Monitoring.Log(String.Format("Trigger @@DialerRetryNotBeforeRequest"), "CrBaseDataScript");
							// Sends the retry-not-before request with the same timing as above,
							// passing the new activity in two positions.
							m_Dispatcher.TriggerItem(ZalriRex.Dispatcher.DispatcherItemTypes.Call, ContactId, "@@DialerRetryNotBeforeRequest", new object[] { ContactState.Qualifying, DateTime.Now.AddSeconds(qualif.Delay), 0, AgentId, qualif.NewActivity, qualif.NewActivity });
						}
						else if (qualif.ActionValue == QualificationAction.ScheduledCallback)
						{
							// Both the callback date and the phone must be present; otherwise no
							// callback trigger is sent and the method still returns true.
							if (!String.IsNullOrEmpty(CallbackDate) && !String.IsNullOrEmpty(CallbackPhone))
							{
								DateTime callBackDate;
								try
								{
									// The date is read by position: characters 0–3 give the year,
									// 4–5 the month, 6–7 the day, 8–9 the hour and 10–11 the
									// minute, with seconds zero. Shorter text, non-digits or an
									// impossible date throw, and the method returns false.
									callBackDate = new DateTime(Int32.Parse(CallbackDate.Substring(0, 4)), Int32.Parse(CallbackDate.Substring(4, 2)), Int32.Parse(CallbackDate.Substring(6, 2)), Int32.Parse(CallbackDate.Substring(8, 2)), Int32.Parse(CallbackDate.Substring(10, 2)), 0);
								}
								catch (Exception)
								{
									return false;
								}

								Monitoring.Log(String.Format("Trigger @@DialerCallbackRequest"), "CrBaseDataScript");
								// The second element of the callback request is null here, while
								// the agent-scheduled branch below puts the agent id there.
								m_Dispatcher.TriggerItem(ZalriRex.Dispatcher.DispatcherItemTypes.Call, ContactId, "@@DialerCallbackRequest",
									new object[] { AgentId,
                                             null,
                                             CallbackPhone,
                                             callBackDate,
                                             null,
                                             (int)ZalriRex.Data.CommPriorities.Scheduled, qualif.NewActivity 
                                         });
							}
						}
                        else if (qualif.ActionValue == QualificationAction.AgentScheduledCallback)
                        {
                            if (!String.IsNullOrEmpty(CallbackDate) && !String.IsNullOrEmpty(CallbackPhone))
                            {
                                DateTime callBackDate;
                                try
                                {
                                    callBackDate = new DateTime(Int32.Parse(CallbackDate.Substring(0, 4)), Int32.Parse(CallbackDate.Substring(4, 2)), Int32.Parse(CallbackDate.Substring(6, 2)), Int32.Parse(CallbackDate.Substring(8, 2)), Int32.Parse(CallbackDate.Substring(10, 2)), 0);
                                }
                                catch (Exception)
                                {
                                    return false;
                                }

                                Monitoring.Log(String.Format("Trigger @@DialerCallbackRequest"), "CrBaseDataScript");
                                m_Dispatcher.TriggerItem(ZalriRex.Dispatcher.DispatcherItemTypes.Call, ContactId, "@@DialerCallbackRequest",
                                    new object[] { AgentId,
                                             AgentId,
                                             CallbackPhone,
                                             callBackDate,
                                             null,
                                             (int)ZalriRex.Data.CommPriorities.Scheduled, qualif.NewActivity 
                                         });
                            }
                        }
					}
				}
				else
				{
					// Reached when the agent id or the contact id is empty; nothing is sent to the
					// dispatcher.
					Monitoring.Log("Could not trigger qualification due to invalid active contact id or invalid agent id", "", ZalriRex.ApplicationServer.Diagnostics.MonitoringLevel.Info);
				}
			}
			else
			{
                Monitoring.Log("Could not trigger qualification due to invalid agent session object or invalid qualification", "", ZalriRex.ApplicationServer.Diagnostics.MonitoringLevel.Info);
			}

			return true;
		}
    }
}
