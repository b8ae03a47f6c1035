/*
 * Serves static files for HTTP requests under a local root. The constructor parses a settings
 * string that chooses which extensions get per-browser files, the cache headers, a temp folder and
 * extra template values. ProcessRequest maps the URL to a file, optionally falls back to a search
 * subfolder, and for the chosen extensions serves a per-browser copy built by MakeSpecificFile. It
 * then either fills template placeholders from the query and the settings, or sends the file with
 * validators and may answer 304. Generated copies are rebuilt when missing, older than the source,
 * or written before this process started.
 */
namespace ZalriRex.ApplicationServer.Applications {
	using System;
	using System.IO;
	using System.Text;
	using System.Xml.XPath;
	using System.Collections.Generic;
	using System.Collections.Specialized;

	public class StaticFilesProcessor {
		private string m_LocalPath = null;

		private int m_CacheDuration;
		private string m_SpecificExt = "";
		private string m_CacheControl = "no-cache";
		private string m_TempFolder = "";
		private string m_SearchFolder;

		private NameValueCollection m_ReplaceValues = new NameValueCollection();

		/// <summary>
		/// Parses settings such as `specificext='.js.css'; cacheduration="60"`: text up to '=' is
		/// the trimmed, lowercased key, and the value is the text between a pair of matching
		/// quotes, where a doubled quote stands for one. Text outside quotes is skipped until ';'
		/// starts the next key. A value whose closing quote is never found is dropped. Keys other
		/// than the four known ones become template values.
		/// </summary>
		public StaticFilesProcessor(string localPath, string settings) {
			m_LocalPath = localPath;

			char escapeChar = '\0';

			bool isValue = false;
			int keyStart = 0;
			string key = "";
			StringBuilder val = null;


			for (int i = 0; i < settings.Length; i++) {
				if (isValue) {
					if (escapeChar != '\0') {
						if (settings[i] == escapeChar) {
							if (i < (settings.Length - 1) && (settings[i + 1] == escapeChar)) {
								val.Append(escapeChar);
								i++;
								continue;
							} else {
								escapeChar = '\0';

								if (key.Equals("specificext")) {
									m_SpecificExt = val.ToString();
									continue;
								} else if (key.Equals("cachecontrol")) {
									m_CacheControl = val.ToString();
									continue;
								} else if (key.Equals("tempfolder")) {
									m_TempFolder = val.ToString();
									continue;
								} else if  (key.Equals("cacheduration")) {
									try {
										m_CacheDuration = Convert.ToInt32(val.ToString());
									} catch {
										//parse error, use no cache
										m_CacheControl = "no-cache";
										m_CacheDuration = 0;
									}
									continue;
								}


								m_ReplaceValues.Set(key, val.ToString());
								continue;
							}
						} else {
							val.Append(settings[i]);
						}
					} else {
						switch (settings[i]) {
						case '\'':
						case '\"':	escapeChar = settings[i]; break;
						case ';':
							isValue = false;
							keyStart = i+1;
							break;
						}
					}
				} else {
					if (settings[i] == '=') {
						// Keys are lowercased, so "CacheDuration" and "cacheduration" set the same
						// field.
						key = settings.Substring(keyStart, i-keyStart).Trim().ToLowerInvariant();
						val = new StringBuilder();
						isValue = true;
					}		
				}
			}

		}


		private static char[] QuerySeparator = new char[] { '&' };
		private static char[] ValueSeparator = new char[] { '=' };
		private static object m_StaticFilesLock = new Object();
		internal string SearchFolder { get { return m_SearchFolder; } set { m_SearchFolder = value; } }

		private static DateTime m_LastStartupTime = DateTime.Now;

		private void MakeSpecificFile (String fileName, String specificFileName, ZalriRex.ApplicationServer.BrowserType browserType, String appID) { 
			lock (m_StaticFilesLock) {
				NameValueCollection nameValues = new NameValueCollection();
				bool bValidBrowser = true;
	
				string[] sourceLines = File.ReadAllLines(fileName);
				StringBuilder sb = new StringBuilder(sourceLines.Length * 50);
				for (int i = 0; i < sourceLines.Length; i++) {
					// The _NOT and _ELSE tests must come before the plain IS_BROWSER test, since
					// that prefix also matches them.
					if (sourceLines[i].StartsWith("<!IS_BROWSER_NOT") || sourceLines[i].StartsWith("/*<!IS_BROWSER_NOT") || sourceLines[i].StartsWith("//<!IS_BROWSER_NOT")) {
						string[] inVariants = sourceLines[i].Split(new char[]{' ',',','>'});
						bValidBrowser = true;

						for (int j = 1; j < inVariants.Length; j++) {
							if (inVariants[j].Length > 0 && inVariants[j][0] != '*') {
								try {
									ZalriRex.ApplicationServer.BrowserVariants variant =(BrowserVariants) System.Enum.Parse(typeof (BrowserVariants), inVariants[j], true);
									if (browserType.Variant == variant) {
										bValidBrowser = false;
										break;
									}
								} catch {
								}
							}
						}
					} else if (sourceLines[i].StartsWith("<!IS_BROWSER_ELSE") || sourceLines[i].StartsWith("/*<!IS_BROWSER_ELSE") || sourceLines[i].StartsWith("//<!IS_BROWSER_ELSE")) {
						bValidBrowser = !bValidBrowser;
					} else if (sourceLines[i].StartsWith("<!IS_BROWSER") || sourceLines[i].StartsWith("/*<!IS_BROWSER") || sourceLines[i].StartsWith("//<!IS_BROWSER")) {
						string[] inVariants = sourceLines[i].Split(new char[]{' ',',','>'});
						bValidBrowser = true;

						// If no token parses as a variant, the block stays kept for every browser.
						// Otherwise it is kept only when one of the parsed variants matches.
						for (int j = 1; j < inVariants.Length; j++) {
							if (inVariants[j].Length > 0 && inVariants[j][0] != '*') {
								try {
									ZalriRex.ApplicationServer.BrowserVariants variant =(BrowserVariants) System.Enum.Parse(typeof (BrowserVariants), inVariants[j], true);
									bValidBrowser = false;
								
									if (browserType.Variant == variant) {
										bValidBrowser = true;
										break;
									}
								} catch {
								}
							}
						}
					} else if (sourceLines[i].StartsWith("<!REPLACE") || sourceLines[i].StartsWith("/*<!REPLACE") || sourceLines[i].StartsWith("//<!REPLACE")) {
						// Replacements are only collected inside kept blocks. They are applied to
						// the whole output afterwards, so they also change lines above the REPLACE
						// directive.
						if (bValidBrowser) {
							string[] pattern = sourceLines[i].Split(new char[]{' ',',','>'});
							if (pattern.Length > 2) {
								nameValues.Add(pattern[1], pattern[2]);
							}
						}
					} else {
						if (bValidBrowser) sb.AppendLine(sourceLines[i]);
					}
				}
				for (int i = 0; i < nameValues.Count; i++) {
					//standardize the values in a file.
					string outValue = nameValues[i].Replace("&lt;", "<").Replace("&gt;",">").Replace("&amp;","&").Replace("&nbsp;", " ").Replace("&quot;", "\"");
					
					sb.Replace(nameValues.GetKey(i), outValue);
				}
				sb.Replace("<!CR_LOCATION>", appID);
				sb.Replace("<!CR_BROWSER>", browserType.Variant.ToString());
				sb.Replace("<!CR_VERSION>", BasePacket.ServerVersion);
				File.WriteAllText(specificFileName, sb.ToString(), Encoding.UTF8);
			}


		}

		public void ProcessRequest(IHttpRequest request) {
			ProcessRequest(request, null);
		}
		public void ProcessRequest(IHttpRequest request, NameValueCollection settings) {
			ProcessRequest(request, settings, null);
		}

		public void ProcessRequest(IHttpRequest request, NameValueCollection settings, string forceFileName) {
			HttpSession session  = request.Session as HttpSession;			
			SortedDictionary<string, string> queryData = new SortedDictionary<string, string>(); 
			HashSet<string> forcedKeys = new HashSet<string>();
			string localFile = m_LocalPath;
			DateTime internalIssueTime = DateTime.UtcNow;
			
			HttpRequest httpRequest = request as HttpRequest;
			// The flag is true when the domain allows 304, and the 304 answer below is only tried
			// when it is set.
			bool bDisable304 = httpRequest != null && httpRequest.DomainSettings != null && httpRequest.DomainSettings.Allow304;
			
			// Segment 0 is "/" and segment 1 is the application's segment, so for "/app/dir/f.js"
			// only "dir/" and "f.js" are joined to the local path.
			for (int i = 2; i < request.Url.Segments.Length; i++) {
				if (request.Url.Segments[i].StartsWith("?")) break;
				localFile = Path.Combine(localFile, request.Url.Segments[i].Replace('/', Path.DirectorySeparatorChar));
			}
			if (!string.IsNullOrEmpty(request.Url.Query)) {
				// Query keys are lowercased, a repeated key keeps its last value, a key with no
				// '=' maps to an empty string, and no URL decoding is done.
				string[] querystringSegments = request.Url.Query.Substring(1).Split(QuerySeparator, StringSplitOptions.RemoveEmptyEntries);
				foreach (string querystringSegment in querystringSegments) {
					string[] querystringValues = querystringSegment.Split(ValueSeparator, 2);
					queryData[querystringValues[0].ToLowerInvariant()] = querystringValues.Length > 1 ? querystringValues[1] : string.Empty;
				}

			}
			
			// A last name without a dot is treated as a folder. It is served through the
			// defaultFile setting, never with a 304.
			if (Path.GetFileName(localFile).IndexOf('.') < 0) {
				bDisable304 = false;
				if (settings != null && !string.IsNullOrEmpty(settings["defaultFile"])) {
					localFile = Path.Combine(localFile, settings["defaultFile"]); 
				} else {
					request.Reject(404);
					return;
				}
			}

			String fileToRead = localFile;
			if (!string.IsNullOrEmpty(forceFileName)) {
				// A forced name may carry template values as a query ("file.cfg?key=value&..."), as the request's.
				int queryStart = forceFileName.IndexOf('?');
				if (queryStart >= 0) {
					foreach (string querystringSegment in forceFileName.Substring(queryStart + 1).Split(QuerySeparator, StringSplitOptions.RemoveEmptyEntries)) {
						string[] querystringValues = querystringSegment.Split(ValueSeparator, 2);
						queryData[querystringValues[0].ToLowerInvariant()] = querystringValues.Length > 1 ? querystringValues[1] : string.Empty;
						forcedKeys.Add(querystringValues[0].ToLowerInvariant());
					}
					forceFileName = forceFileName.Substring(0, queryStart);
				}
				// The forced name replaces the file name, resolved in the requested file's folder,
				// and its query values override the request's values of the same key.
				fileToRead = Path.Combine(Path.GetDirectoryName(localFile), forceFileName);
			}
			// The check is a substring test, so ".js" matches when m_SpecificExt is ".js.css".
			bool requiresSpecificFile = m_SpecificExt.IndexOf(Path.GetExtension(fileToRead).ToLowerInvariant()) >= 0;

			if (!string.IsNullOrEmpty(m_SearchFolder)) {
				if (!File.Exists(fileToRead)) {
					// The fallback is a subfolder of the requested file's own folder.
					string SearchFile = Path.Combine(Path.Combine(Path.GetDirectoryName(fileToRead), m_SearchFolder), Path.GetFileName(fileToRead));
					if (File.Exists(SearchFile)) {
						fileToRead = SearchFile;
					}
				}
			}
			
			string actualFile;
			// Without a session there is no browser to build for, so the source file is used as
			// is.
			if (requiresSpecificFile && session != null) {
				if (string.IsNullOrEmpty(m_TempFolder)) {
					actualFile = Path.Combine(Path.GetDirectoryName(fileToRead), Path.GetFileNameWithoutExtension(fileToRead) + "." + session.Browser.Family + "." + session.Browser.Variant + Path.GetExtension(fileToRead));
				} else {
					// The folder is flattened into the name. For example, "C:\site\js\app.js" with
					// family F and variant V becomes "C__site_js__app.F.V.js" in the temp folder.
					actualFile = Path.Combine(m_TempFolder, Path.GetDirectoryName(fileToRead).Replace(':', '_').Replace(Path.DirectorySeparatorChar, '_') + "__" + Path.GetFileNameWithoutExtension(fileToRead) + "." + session.Browser.Family + "." + session.Browser.Variant + Path.GetExtension(fileToRead));
				}
				if (File.Exists(fileToRead)) {
					// m_LastStartupTime is set once per process, so copies made before a restart
					// are rebuilt on first use.
					if (!File.Exists(actualFile) || File.GetLastWriteTime(fileToRead) > File.GetLastWriteTime(actualFile) || (m_LastStartupTime > File.GetLastWriteTime(actualFile))) {
						MakeSpecificFile(fileToRead, actualFile, session.Browser, "");
					}
				}
			} else {
				actualFile = fileToRead;
			}
			
			if (!File.Exists(actualFile)) {
				request.Reject(404);
				return;
			}
			
			// Placeholders are looked up with the raw key text, while query keys are lowercase. As
			// a result, only lowercase placeholders can take query values, and others fall back to
			// the settings values.
			if (requiresSpecificFile && (queryData.Count > 0 || m_ReplaceValues.Count > 0)) {
				string content = File.ReadAllText(actualFile);
				string curDate = internalIssueTime.ToString("r");
				string expiresDate = internalIssueTime.AddMinutes(m_CacheDuration).ToString("r");
				request.Response.Headers.Add("Date", curDate);
				request.Response.Headers.Add("Cache-Control", m_CacheControl);
				request.Response.Headers.Add("Expires", expiresDate);

				int startPos = 0;
				while ((startPos = content.IndexOf("/*[", startPos)) >= 0) {
					int endPos = content.IndexOf("]*/", startPos);
					if (endPos < 0) break;
					string key = content.Substring(startPos + 3, endPos - (startPos + 3));
					content = content.Remove(startPos, (endPos + 3) - startPos);

					if (queryData.ContainsKey(key)) {
						// A value of the request's query is written as script text; a forced name's as given.
						string value = forcedKeys.Contains(key) ? queryData[key] : System.Web.HttpUtility.JavaScriptStringEncode(queryData[key]);
						content = content.Insert(startPos, value);
						startPos += value.Length;
					} else if (m_ReplaceValues[key] != null) {
						content = content.Insert(startPos, m_ReplaceValues[key]);
						startPos += m_ReplaceValues[key].Length;
					}
				}
				startPos = 0;
				// HTML-comment markers "<!--[key]-->" are handled the same way. The marker is 5
				// characters before the key and 4 after it.
				while ((startPos = content.IndexOf("<!--[", startPos)) >= 0) {
					int endPos = content.IndexOf("]-->", startPos);
					if (endPos < 0) break;
					string key = content.Substring(startPos + 5, endPos - (startPos + 5));
					content = content.Remove(startPos, (endPos + 4) - startPos);

					if (queryData.ContainsKey(key)) {
						// A value of the request's query is written as markup text; a forced name's as given.
						string value = forcedKeys.Contains(key) ? queryData[key] : System.Web.HttpUtility.HtmlEncode(queryData[key]);
						content = content.Insert(startPos, value);
						startPos += value.Length;
					} else if (m_ReplaceValues[key] != null) {
						content = content.Insert(startPos, m_ReplaceValues[key]);
						startPos += m_ReplaceValues[key].Length;
					}
				}

				request.Response.SendText(content, Path.GetExtension(actualFile));
			} else {
				DateTime fileLastWriteTime = File.GetLastWriteTimeUtc(actualFile);
				// The time is cut to whole seconds because the "r" format carries only seconds.
				// For example, 12:00:00.750 becomes 12:00:00, so a client echoing Last-Modified
				// compares equal.
				DateTime fileLWT = new DateTime(fileLastWriteTime.Ticks / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond, DateTimeKind.Utc);

				request.Response.Headers.Add("Last-Modified", fileLWT.ToString("r"));
				// The ETag is the creation time in ticks plus the write time in seconds, wrapped
				// in double quotes.
				request.Response.Headers.Add("ETag", new StringValue((File.GetCreationTimeUtc(actualFile).Ticks + fileLWT.Ticks / TimeSpan.TicksPerSecond).ToString(), true, '"'));

				string curDate = internalIssueTime.ToString("r");
				// With a duration of 0, Expires equals Date.
				string expiresDate = internalIssueTime.AddMinutes(m_CacheDuration).ToString("r");
				request.Response.Headers.Add("Date", curDate);
				request.Response.Headers.Add("Cache-Control", m_CacheControl);
				request.Response.Headers.Add("Expires", expiresDate);

				IHttpHeader IfModifiedSince;
				if (bDisable304 && (IfModifiedSince = request.Headers["If-Modified-Since"]) != null) {
					try {
						DateTime ifModifiedSinceTime = DateTime.Parse(IfModifiedSince.Value);
						ifModifiedSinceTime = ifModifiedSinceTime.ToUniversalTime();
						// A 304 is sent when the client's date is not in the future and not older
						// than the file's write time. If the header can't be parsed, the whole
						// file is sent.
						if (ifModifiedSinceTime < internalIssueTime && ifModifiedSinceTime >= fileLWT) {
							//not modified
							request.Reject(304);
							return;
						}
					} catch {
					}
				} 
               
 					
				request.Response.SendFile(actualFile);

			}
		}
	}
}
