/*
 * Serves files from a local folder for HTTP requests and can specialise them per browser. The
 * constructor parses a settings string into the extensions that get per-browser copies, the
 * Cache-Control value and a cache duration. ProcessRequest maps the URL to a path under
 * m_LocalPath and rejects paths outside it. For listed extensions it regenerates a cached
 * per-browser copy through MakeSpecificFile when the source is newer. It then sends that file with
 * cache headers, or fills query-string values into placeholders and sends the result uncached.
 */
using System;
using System.IO;
using System.Security;
using System.Reflection;
using System.Reflection.Emit;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Text;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Net;

namespace ZalriRex.ApplicationServer.Applications
{
	public class DynamicFilesProcessor
	{
		private string m_LocalPath;
		/// <summary>
		/// Minutes added to the current time for the Expires header of static responses; 0 means
		/// the response expires at once.
		/// </summary>
		private int m_CacheDuration;
		/// <summary>
		/// Extensions that get per-browser copies, matched by substring, so ".js.css" matches both
		/// ".js" and ".css".
		/// </summary>
		private string m_SpecificExt = "";
		private string m_CacheControl = "no-cache";

		/// <summary>
		/// Settings look like `specificExt=".js.css"; cacheDuration="60"`. Names are trimmed and
		/// made lower-case, and values count only inside quotes. Text after a closing quote is
		/// skipped up to the next ';'.
		/// </summary>
		public DynamicFilesProcessor(string localPath, string settings)
		{
			m_LocalPath = localPath;
			char valueEscape = '\0';
			bool inParameter = false;
			int parameterIndex = 0;
			string parameter = "";
			StringBuilder parameterValue = null;
			for (int i = 0; (i < settings.Length); i++)
			{
				if (inParameter)
				{
					if (valueEscape != '\0')
					{
						if (settings[i] == valueEscape)
						{
							// A doubled delimiter inside a value, as in "a""b", is consumed as one
							// and appends a double-quote character.
							if ((i < (settings.Length - 1)) && (settings[i + 1] == valueEscape))
							{
								parameterValue.Append('\"');
								i++;
							}
							else
							{
								valueEscape = '\0';
								// The setting is stored only when its closing quote is reached, so
								// a value left unclosed is dropped.
								if (parameter.Equals("specificext"))
								{
									m_SpecificExt = parameterValue.ToString();
								}
								else if (parameter.Equals("cachecontrol"))
								{
									m_CacheControl = parameterValue.ToString();
								}
								else if (parameter.Equals("cacheduration"))
								{
									try
									{
										m_CacheDuration = Convert.ToInt32(parameterValue.ToString());
									}
									catch
									{
										// A cacheDuration that is not an integer, such as "abc",
										// also resets caching to "no-cache" with no extra time.
										m_CacheControl = "no-cache";
										m_CacheDuration = 0;
									}
								}
							}
						}
						else
						{
							parameterValue.Append(settings[i]);
						}
					}
					else
					{
						switch (settings[i])
						{
							case '\"':
							case '\'':
								valueEscape = settings[i];
								break;
							case ';':
								inParameter = false;
								parameterIndex = (i + 1);
								break;
						}
					}
				}
				else
				{
					if (settings[i] == '=')
					{
						parameter = settings.Substring(parameterIndex, (i - parameterIndex)).Trim().ToLowerInvariant();
						parameterValue = new StringBuilder();
						inParameter = true;
					}
				}
			}
		}

		private static char[] QuerySeparator = new char[] { '&' };
		private static char[] ValueSeparator = new char[] { '=' };

		/// <summary>
		/// Static, so every instance shares it and one template is generated at a time.
		/// </summary>
		private static object m_DynamicFilesLock = new Object();

		/// <summary>
		/// Both paths are made absolute, and the base gets a trailing separator, so "C:\site\"
		/// accepts "C:\site\js\a.js" but not "C:\site2\a.js". The second test accepts the base
		/// folder itself. Any path error returns false, and the caller then answers 404.
		/// </summary>
		private bool IsUnderLocalPath(string path)
		{
			try
			{
				string basePath = Path.GetFullPath(string.IsNullOrEmpty(m_LocalPath) ? "." : m_LocalPath);
				string separator = Path.DirectorySeparatorChar.ToString();
				if (!basePath.EndsWith(separator))
				{
					basePath += separator;
				}
				string fullPath = Path.GetFullPath(path);
				return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase) || string.Equals(fullPath + separator, basePath, StringComparison.OrdinalIgnoreCase);
			}
			catch
			{
				return false;
			}
		}

		private static string EncodeScriptValue(string value)
		{
			StringBuilder sb = new StringBuilder(value.Length);
			foreach (char c in value)
			{
				if ((c == '\\') || (c == '\'') || (c == '\"') || (c == '<') || (c == '>') || (c == '&') || (c < ' ') || (c == '\u2028') || (c == '\u2029'))
				{
					sb.AppendFormat("\\u{0:x4}", (int)c);
				}
				else
				{
					sb.Append(c);
				}
			}
			return sb.ToString();
		}

		private void MakeDynamicFile(string fileName, string specificFileName, BrowserType browserType, string appID)
		{
			string id = Guid.NewGuid().ToString("N");
			int varCount = 0;
			AssemblyName asmName = new AssemblyName("NSP_" + id);
			AppDomain newDomain = AppDomain.CreateDomain("DOM_" + id, new System.Security.Policy.Evidence(AppDomain.CurrentDomain.Evidence));
			AssemblyBuilder tmpAssembly = newDomain.DefineDynamicAssembly(asmName, AssemblyBuilderAccess.Run);
			ModuleBuilder module = tmpAssembly.DefineDynamicModule("MOD_" + id);
			string[] nspFiles = Directory.GetFiles(m_LocalPath, "*.nsp");
			CodeDomProvider dmProvider = CodeDomProvider.CreateProvider("CSharp");
			foreach (string nspFile in nspFiles)
			{
				try
				{
					CodeCompileUnit dmCompileUnit = new CodeCompileUnit();
					CodeNamespace dmNamespace = new CodeNamespace(dmProvider.CreateValidIdentifier(nspFile));
					dmCompileUnit.Namespaces.Add(dmNamespace);

					CodeTypeDeclaration dmClass = new CodeTypeDeclaration("NspHandler");
					dmNamespace.Types.Add(dmClass);

					CodeSnippetExpression dmSnippet = new CodeSnippetExpression("DateTime.Now.ToString();");
					CodeMemberProperty dmProp = new CodeMemberProperty();
					dmProp.Name = "Prop__" + (++varCount);
					dmProp.Type = new CodeTypeReference(typeof(string));
					dmProp.Attributes = MemberAttributes.Public;
					dmProp.GetStatements.Add(new CodeMethodReturnStatement(dmSnippet));
					dmClass.Members.Add(dmProp);

					CompilerParameters dmParameters = new CompilerParameters();
					dmParameters.GenerateInMemory = true; //Need GenerateInMemory = true for this to work. Must set explicitly, because default = false.
					dmParameters.GenerateExecutable = false; //Dynamic obj won't have entry point, so must indicate that, or get error.
					CompilerResults dmResults = dmProvider.CompileAssemblyFromDom(dmParameters, dmCompileUnit);
				}
				catch
				{
				}
			}

			lock (m_DynamicFilesLock)
			{
				StringBuilder sb = new StringBuilder();
				NameValueCollection replaces = new NameValueCollection();
				bool addBlock = true;

				string[] fileLines = File.ReadAllLines(fileName);
				for (int i = 0; (i < fileLines.Length); i++)
				{
					if (fileLines[i].StartsWith("<!IS_BROWSER_NOT") || fileLines[i].StartsWith("/*<!IS_BROWSER_NOT") || fileLines[i].StartsWith("//<!IS_BROWSER_NOT"))
					{
						string[] items = fileLines[i].Split(new char[] { ' ', ',', '>' });
						addBlock = true;
						for (int j = 1; (j < items.Length); j++)
						{
							if ((items[j].Length > 0) && (items[j][0] != '*'))
							{
								try
								{
									BrowserVariants bv = (BrowserVariants)Enum.Parse(typeof(BrowserVariants), items[j], true);
									if (browserType.Variant == bv)
									{
										addBlock = false;
										break;
									}
								}
								catch
								{
								}
							}
						}
					}
					else if (fileLines[i].StartsWith("<!IS_BROWSER_ELSE") || fileLines[i].StartsWith("/*<!IS_BROWSER_ELSE") || fileLines[i].StartsWith("//<!IS_BROWSER_ELSE"))
					{
						addBlock = !addBlock;
					}
					else if (fileLines[i].StartsWith("<!IS_BROWSER") || fileLines[i].StartsWith("/*<!IS_BROWSER") || fileLines[i].StartsWith("//<!IS_BROWSER"))
					{
						string[] items = fileLines[i].Split(new char[] { ' ', ',', '>' });
						addBlock = true;
						for (int j = 1; (j < items.Length); j++)
						{
							if ((items[j].Length > 0) && (items[j][0] != '*'))
							{
								try
								{
									BrowserVariants bv = (BrowserVariants)Enum.Parse(typeof(BrowserVariants), items[j], true);
									addBlock = false;
									if (browserType.Variant == bv)
									{
										addBlock = true;
										break;
									}
								}
								catch
								{
								}
							}
						}
					}
					else if (fileLines[i].StartsWith("<!REPLACE") || fileLines[i].StartsWith("/*<!REPLACE") || fileLines[i].StartsWith("//<!REPLACE"))
					{
						if (addBlock)
						{
							string[] items = fileLines[i].Split(new char[] { ' ', ',', '>' });
							if (items.Length > 2)
							{
								replaces.Add(items[1], items[2]);
							}
						}
					}
					else if (addBlock)
					{
						sb.AppendLine(fileLines[i]);
					}
				}

				for (int i = 0; (i < replaces.Count); i++)
				{
					string val = replaces[i].Replace("&lt;", "<").Replace("&gt;", ">").Replace("&amp;", "&").Replace("&nbsp;", " ").Replace("&quot;", "\"");
					sb.Replace(replaces.GetKey(i), val);
				}

				sb.Replace("<!CR_LOCATION>", appID);
				sb.Replace("<!CR_BROWSER>", browserType.Variant.ToString());
				sb.Replace("<!CR_VERSION>", BasePacket.ServerVersion);

				File.WriteAllText(specificFileName, sb.ToString(), Encoding.UTF8);
			}
		}

		private void MakeSpecificFile(string fileName, string specificFileName, BrowserType browserType, string appID)
		{
			lock (m_DynamicFilesLock)
			{
				StringBuilder sb = new StringBuilder();
				NameValueCollection replaces = new NameValueCollection();
				bool addBlock = true;

				string[] fileLines = File.ReadAllLines(fileName);
				for (int i = 0; (i < fileLines.Length); i++)
				{
					// IS_BROWSER_NOT and IS_BROWSER_ELSE are tested before IS_BROWSER because
					// IS_BROWSER is also a prefix of both.
					if (fileLines[i].StartsWith("<!IS_BROWSER_NOT") || fileLines[i].StartsWith("/*<!IS_BROWSER_NOT") || fileLines[i].StartsWith("//<!IS_BROWSER_NOT"))
					{
						string[] items = fileLines[i].Split(new char[] { ' ', ',', '>' });
						addBlock = true;
						for (int j = 1; (j < items.Length); j++)
						{
							if ((items[j].Length > 0) && (items[j][0] != '*'))
							{
								try
								{
									BrowserVariants bv = (BrowserVariants)Enum.Parse(typeof(BrowserVariants), items[j], true);
									if (browserType.Variant == bv)
									{
										addBlock = false;
										break;
									}
								}
								catch
								{
								}
							}
						}
					}
					else if (fileLines[i].StartsWith("<!IS_BROWSER_ELSE") || fileLines[i].StartsWith("/*<!IS_BROWSER_ELSE") || fileLines[i].StartsWith("//<!IS_BROWSER_ELSE"))
					{
						// Blocks do not nest: each directive sets the state afresh, and ELSE only
						// inverts the current one.
						addBlock = !addBlock;
					}
					else if (fileLines[i].StartsWith("<!IS_BROWSER") || fileLines[i].StartsWith("/*<!IS_BROWSER") || fileLines[i].StartsWith("//<!IS_BROWSER"))
					{
						string[] items = fileLines[i].Split(new char[] { ' ', ',', '>' });
						addBlock = true;
						for (int j = 1; (j < items.Length); j++)
						{
							if ((items[j].Length > 0) && (items[j][0] != '*'))
							{
								try
								{
									// Inclusion turns false once any name parses and true again on
									// a match. A directive whose names all fail to parse leaves
									// the block included.
									BrowserVariants bv = (BrowserVariants)Enum.Parse(typeof(BrowserVariants), items[j], true);
									addBlock = false;
									if (browserType.Variant == bv)
									{
										addBlock = true;
										break;
									}
								}
								catch
								{
								}
							}
						}
					}
					else if (fileLines[i].StartsWith("<!REPLACE") || fileLines[i].StartsWith("/*<!REPLACE") || fileLines[i].StartsWith("//<!REPLACE"))
					{
						// REPLACE lines inside an excluded block are ignored. "//<!REPLACE foo
						// bar>" maps "foo" to "bar".
						if (addBlock)
						{
							string[] items = fileLines[i].Split(new char[] { ' ', ',', '>' });
							if (items.Length > 2)
							{
								// Adding a key that is already present joins the values with a
								// comma in NameValueCollection.
								replaces.Add(items[1], items[2]);
							}
						}
					}
					else if (addBlock)
					{
						sb.AppendLine(fileLines[i]);
					}
				}

				for (int i = 0; (i < replaces.Count); i++)
				{
					// Values cannot contain raw spaces, commas or '>' because those split the
					// line. Entities such as &nbsp; and &gt; are therefore decoded here.
					string val = replaces[i].Replace("&lt;", "<").Replace("&gt;", ">").Replace("&amp;", "&").Replace("&nbsp;", " ").Replace("&quot;", "\"");
					sb.Replace(replaces.GetKey(i), val);
				}

				sb.Replace("<!CR_LOCATION>", appID);
				sb.Replace("<!CR_BROWSER>", browserType.Variant.ToString());
				sb.Replace("<!CR_VERSION>", BasePacket.ServerVersion);

				File.WriteAllText(specificFileName, sb.ToString(), Encoding.UTF8);
			}
		}

		public void ProcessRequest(IHttpRequest request)
		{
			ProcessRequest(request, null);
		}

		public void ProcessRequest(IHttpRequest request, NameValueCollection settings)
		{
			ProcessRequest(request, settings, null);
		}

		/// <summary>
		/// forceFileName serves a different file from the folder the URL points to. Both the
		/// resolved path check and the 404 rejections apply to it too.
		/// </summary>
		public void ProcessRequest(IHttpRequest request, NameValueCollection settings, string forceFileName)
		{
			HttpSession session = request.Session as HttpSession;

			SortedDictionary<string, string> variables = new SortedDictionary<string, string>();

			string fileName = m_LocalPath;
			// The first two segments are skipped, so "/app/js/main.js" maps to
			// m_LocalPath\js\main.js.
			for (int i = 2; (i < request.Url.Segments.Length); i++)
			{
				fileName = Path.Combine(fileName, request.Url.Segments[i].Replace('/', '\\'));
			}

			if (!string.IsNullOrEmpty(request.Url.Query))
			{
				// Keys are lower-cased and values URL-decoded; a repeated key keeps its last
				// value, and "a" with no '=' maps to "". Placeholder names are looked up exactly
				// as written, so only lower-case ones can match.
				string[] queries = request.Url.Query.Substring(1).Split(QuerySeparator, StringSplitOptions.RemoveEmptyEntries);
				foreach (string query in queries)
				{
					string[] keyValue = query.Split(ValueSeparator, 2);
					variables[keyValue[0].ToLowerInvariant()] = (keyValue.Length > 1) ? WebUtility.UrlDecode(keyValue[1]) : "";
				}
			}

			// A last segment without a dot is treated as a folder and needs a defaultFile setting.
			if (Path.GetFileName(fileName).IndexOf('.') < 0)
			{
				if ((settings != null) && !string.IsNullOrEmpty(settings["defaultFile"]))
				{
					fileName = Path.Combine(fileName, settings["defaultFile"]);
				}
				else
				{
					request.Reject(404);
					return;
				}
			}

			string realFileName = fileName;
			if (!string.IsNullOrEmpty(forceFileName))
			{
				realFileName = Path.Combine(Path.GetDirectoryName(fileName), forceFileName);
			}

			if (!IsUnderLocalPath(realFileName))
			{
				request.Reject(404);
				return;
			}

			string filename;
			if ((m_SpecificExt.IndexOf(Path.GetExtension(realFileName).ToLowerInvariant()) >= 0) && (session != null))
			{
				//Only generate the specific file if I need it.
				filename = Path.GetDirectoryName(realFileName) + "\\" + Path.GetFileNameWithoutExtension(realFileName) + "." + session.Browser.Family + "." + session.Browser.Variant + Path.GetExtension(realFileName);
				// The copy is regenerated only when it is missing or older than the source. If the
				// source is gone, an existing copy is still served.
				if (File.Exists(realFileName) && ((!File.Exists(filename)) || File.GetLastWriteTime(realFileName) > File.GetLastWriteTime(filename)))
				{
					MakeSpecificFile(realFileName, filename, session.Browser, "");
				}
			}
			else
			{
				filename = realFileName;
			}

			if (!File.Exists(filename))
			{
				request.Reject(404);
				return;
			}

			// Any query value makes the response dynamic, so it is sent with no-cache and Expires
			// set to now.
			if (variables.Count > 0)
			{
				string webpageBody = File.ReadAllText(filename);
				DateTime now = DateTime.UtcNow;
				string currDateTime = now.ToString("r");
				request.Response.Headers.Add("Date", currDateTime);
				request.Response.Headers.Add("Cache-Control", "no-cache");
				request.Response.Headers.Add("Expires", currDateTime);
				{
					int i;
					int start = 0;
					while ((i = webpageBody.IndexOf("/*[", start)) >= 0)
					{
						int j = webpageBody.IndexOf("]*/", i);
						if (j < 0)
						{
							break;
						}
						else
						{
							string variable = webpageBody.Substring(i + 3, j - (i + 3));
							webpageBody = webpageBody.Remove(i, (j + 3) - i);
							start = i;
							if (variables.ContainsKey(variable))
							{
								string encoded = EncodeScriptValue(variables[variable]);
								webpageBody = webpageBody.Insert(i, encoded);
								start = i + encoded.Length;
							}
						}
					}
				}
				{
					int i;
					// HTML placeholders such as <!--[name]--> are searched from the start each
					// time. HtmlEncode turns '<' into "&lt;", so inserted text cannot form a new
					// marker.
					while ((i = webpageBody.IndexOf("<!--[")) >= 0)
					{
						int j = webpageBody.IndexOf("]-->", i);
						if (j < 0)
						{
							break;
						}
						else
						{
							string variable = webpageBody.Substring(i + 5, j - (i + 5));
							webpageBody = webpageBody.Remove(i, (j + 4) - i);
							if (variables.ContainsKey(variable))
							{
								webpageBody = webpageBody.Insert(i, WebUtility.HtmlEncode(variables[variable]));
							}
						}
					}
				}
				request.Response.SendText(webpageBody, Path.GetExtension(filename));
			}
			else
			{
				DateTime lastWriteTime = File.GetLastWriteTimeUtc(filename);
				request.Response.Headers.Add("Last-Modified", lastWriteTime.ToString("r"));
				// The ETag is the creation time in ticks plus the last-write time in whole
				// seconds, so rewriting the file changes it.
				request.Response.Headers.Add("ETag", new StringValue((File.GetCreationTimeUtc(filename).Ticks + (lastWriteTime.Ticks / 10000000)).ToString(), true, '\"'));
				DateTime now = DateTime.UtcNow;
				string currDateTime = now.ToString("r");
				now = DateTime.UtcNow;
				// With m_CacheDuration 60, Expires falls one hour after the response time.
				now = now.AddMinutes(m_CacheDuration);
				string cacheyDate = now.ToString("r");
				request.Response.Headers.Add("Date", currDateTime);
				request.Response.Headers.Add("Cache-Control", m_CacheControl);
				request.Response.Headers.Add("Expires", cacheyDate);
				request.Response.SendFile(filename);
			}
		}
	}
}
