/*
 * ClientCheck is an application that answers client update checks. A bare request to the
 * application root returns an HTML page with the version and the request headers. Other requests
 * without an action go to a lazily created StaticFilesProcessor. The action "versionsettings"
 * returns an XML list of the files in a subfolder of the configured files path. A referer that
 * contains "BelnoliaClientSelector" also brings files from the shared "common" folder into both
 * paths.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;
using System.Diagnostics;
using System.Reflection;

namespace ZalriRex.ApplicationServer.Applications
{
    public class ClientCheck : BaseApplication
    {
        public ClientCheck()
            : base()
        {
        }

        /// <summary>
        /// These are the split characters for query pairs and for the key/value inside each pair.
        /// </summary>
        static char[] QuerySeparator = new char[] { '&' };
        static char[] ValueSeparator = new char[] { '=' };

        /// <summary>
        /// These are filled by Load and read when the processor is first built and by ListFiles.
        /// </summary>
        string m_StaticFilesPath = null;
        string m_StaticFilesSettings = null;
        StaticFilesProcessor m_StaticFilesProcessor = null;

        /// <summary>
        /// If filesPath is missing or invalid, the exception is swallowed and m_StaticFilesPath
        /// stays null; the load still reports success.
        /// </summary>
        public override bool Load(string appID, IApplicationDefinition appDefinition)
        {
            if (!base.Load(appID, appDefinition))
                return false;

            try
            {
                m_StaticFilesPath = Path.GetFullPath(appDefinition.Settings["filesPath"]);
            }
            catch
            {
            }

            m_StaticFilesSettings = appDefinition.Settings["filesSettings"];

            return true;
        }

        public override void ProcessRequest(IHttpRequest request)
        {
            // Segments for "/app/" are {"/", "app/"}, so fewer than two means the path names no
            // application.
            if (request.Url.Segments.Length < 2)
            {
                request.Reject(400, "<html><head></head><body>Invalid request: " + request.Url.AbsolutePath + "</body></html>");
                return;
            }

            IHttpHeader clientHeader = request.Headers["referer"];

            if (string.IsNullOrEmpty(request.Url.Query))
            {
                // With no query and only the application segment, a diagnostic page is built
                // instead of serving files.
                if (request.Url.Segments.Length < 3)
                {
                    StringBuilder sb = new StringBuilder();

                    string assemblyVersion = Assembly.GetExecutingAssembly().FullName.Substring(Assembly.GetExecutingAssembly().FullName.IndexOf("Version=") + 8);
                    string assemblyShortVersion = assemblyVersion.Substring(0, assemblyVersion.IndexOf(','));

                    sb.AppendFormat("<html><head><title>ClientCheck Application {0}</title></head><body>", assemblyShortVersion);

                    sb.AppendFormat("<p>Server version:<br />&nbsp;&nbsp;{0}<br /></p>", BasePacket.ServerVersion);

                    sb.AppendFormat("<p>Client headers:<br />");
                    foreach (IHttpHeader header in (object[])request.Headers.Values)
                    {
                        sb.AppendFormat("&nbsp;&nbsp;{0}: {1}<br />", header.Name, header.Value);
                    }
                    sb.Append("</p>");

                    sb.Append("</body></html>");

                    request.Response.Headers.Add("content-type", "text/html");
                    request.Response.SendText(sb.ToString());

                    return;
                }

                // The processor is created once and reused, but SearchFolder is reassigned on
                // every request, so each request sets it before ProcessRequest runs.
                if (m_StaticFilesProcessor == null)
                    m_StaticFilesProcessor = new StaticFilesProcessor(m_StaticFilesPath, m_StaticFilesSettings);

				if((clientHeader != null) && (clientHeader.Value.IndexOf("BelnoliaClientSelector", StringComparison.OrdinalIgnoreCase) >= 0))
	                m_StaticFilesProcessor.SearchFolder = Path.Combine("..", "common");
				else
	                m_StaticFilesProcessor.SearchFolder = null;
                
				m_StaticFilesProcessor.ProcessRequest(request);
                
				return;
            }

            // Substring(1) drops the leading '?'. Each pair is split only at its first '=', keys
            // are lowercased and the last duplicate wins. "?Action=VersionSettings&x" gives
            // {action: "VersionSettings", x: ""}.
            string[] QuerySegments = request.Url.Query.Substring(1).Split(QuerySeparator, StringSplitOptions.RemoveEmptyEntries);

            SortedDictionary<string, string> QueryValues = new SortedDictionary<string, string>();
            foreach (string Segment in QuerySegments)
            {
                string[] SegmentSplit = Segment.Split(ValueSeparator, 2);
                QueryValues[SegmentSplit[0].ToLowerInvariant()] = SegmentSplit.Length > 1 ? SegmentSplit[1] : string.Empty;
            }

            if (!QueryValues.ContainsKey("action"))
            {
                if (m_StaticFilesProcessor == null)
                    m_StaticFilesProcessor = new StaticFilesProcessor(m_StaticFilesPath, m_StaticFilesSettings);
                if ((clientHeader != null) && (clientHeader.Value.IndexOf("BelnoliaClientSelector", StringComparison.OrdinalIgnoreCase) >= 0))
	                m_StaticFilesProcessor.SearchFolder = Path.Combine("..", "common");
				else
	                m_StaticFilesProcessor.SearchFolder = null;
             
				m_StaticFilesProcessor.ProcessRequest(request);
      
				return;
            }

            // Expires is set to the same instant as Date, and with no-cache this stops the
            // generated listing from being reused.
            string datehdr = DateTime.Now.ToString("r");
            request.Response.Headers.Add("date", datehdr);
            request.Response.Headers.Add("cache-control", "no-cache");
            request.Response.Headers.Add("expires", datehdr);

            string qAction = QueryValues["action"].ToLowerInvariant();
            if (qAction.Equals("versionsettings", StringComparison.OrdinalIgnoreCase))
            {
                XmlTextWriter w = new XmlTextWriter(request.Response.GetResponseStream(), Encoding.UTF8);
                // For "/app/v1/?action=versionsettings", Segments[2] is "v1/", which becomes the
                // folder "v1"; common files are included only for the selector referer.
                ListFiles(request.Url.Segments[2].Replace("/", ""), w, (clientHeader == null) || (clientHeader.Value.IndexOf("BelnoliaClientSelector", StringComparison.OrdinalIgnoreCase) < 0) ? false : true);
                w.Close();
                return;
            }

            request.Reject(404, "<html><head></head><body>Invalid action: " + qAction + "</body></html>");
        }

        private void ListFiles(string folder, XmlTextWriter w, bool includeCommon)
        {
            string root = m_StaticFilesPath.TrimEnd(Path.DirectorySeparatorChar);
            string path = Path.GetFullPath(Path.Combine(m_StaticFilesPath, folder)).TrimEnd('\\');
            // The resolved folder must be the root or lie beneath it. With root C:\files, a folder
            // of ".." resolves to C:\ and is refused before anything is listed.
            if (!path.Equals(root, StringComparison.OrdinalIgnoreCase) && !path.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                throw new UnauthorizedAccessException("Folder is outside of files path: " + folder);

            string[] files = Directory.GetFiles(path, "*.*", SearchOption.AllDirectories);

            XmlDocument customSettings = new XmlDocument();
            // With no resolver, external entities and DTDs referenced by Version.config are not
            // fetched.
            customSettings.XmlResolver = null;
            try
            {
                customSettings.Load(Path.Combine(path, "Version.config"));
            }
            catch
            {
                // On a missing or bad file only a log line is written; the empty document matches
                // no entries, so every file falls back to its own version.
                Monitoring.Log("Invalid or missing version.config file in " + path);
            }

            w.WriteStartDocument(true);
            w.WriteStartElement("versionSettings");
            w.WriteStartElement("modules");

            for (int i = 0; i < files.Length; i++)   
            {
                // Version.config itself is never listed as a module.
                if (Path.GetFileName(files[i]).Equals("version.config", StringComparison.OrdinalIgnoreCase))
                    continue;
                
                // The name is relative to the listed folder, e.g. "bin\a.dll" for
                // C:\files\v1\bin\a.dll.
                string shortPath = files[i].Substring(path.Length + 1);

                FileInfo file = new FileInfo(files[i]);

                w.WriteStartElement("file");
                w.WriteAttributeString("name", shortPath);

                FileVersionInfo version = FileVersionInfo.GetVersionInfo(files[i]);

                if (!string.IsNullOrEmpty(version.FileVersion))
                    w.WriteAttributeString("version", version.FileVersion);

                if (!string.IsNullOrEmpty(version.ProductVersion))
                    w.WriteAttributeString("productVersion", version.ProductVersion);

                // The lookup uses the lowercased relative name, so entries in Version.config match
                // only if their name attribute is written in lower case.
                string xpath = string.Format("modules/file[@name=\"{0}\"]", shortPath.ToLower());
                XmlNode ns = customSettings.SelectSingleNode(xpath);

                if (ns != null)
                {
                    // Every attribute from the matching entry except name is copied onto the
                    // output element, which lets Version.config set or override fields.
                    foreach (XmlAttribute attrib in ns.Attributes)
                    {
                        if (!attrib.Name.Equals("name", StringComparison.OrdinalIgnoreCase))
                            w.WriteAttributeString(attrib.Name, attrib.Value);
                    }
                }
                else if (!string.IsNullOrEmpty(version.FileVersion))
                {
                    w.WriteAttributeString("minVersion", version.FileVersion);
                    w.WriteAttributeString("maxVersion", version.FileVersion);
                }

                w.WriteAttributeString("fileSize", file.Length.ToString());

                w.WriteEndElement();
            }

            if (includeCommon)
            {
                // The common folder is not checked against the root, and a missing one leaves the
                // list empty. Its names are relative to common, and it uses the overrides loaded
                // from the requested folder's Version.config.
                path = Path.Combine(m_StaticFilesPath, "common").TrimEnd('\\');

                try
                {
                    files = Directory.GetFiles(path, "*.*", SearchOption.AllDirectories);
                }
                catch
                {
                    files = new string[] { };
                }

                for (int i = 0; i < files.Length; i++)
                {
                    if (Path.GetFileName(files[i]).Equals("version.config", StringComparison.OrdinalIgnoreCase))
                        continue;

                    string shortPath = files[i].Substring(path.Length + 1);

                    FileInfo file = new FileInfo(files[i]);

                    w.WriteStartElement("file");
                    w.WriteAttributeString("name", shortPath);

                    FileVersionInfo version = FileVersionInfo.GetVersionInfo(files[i]);

                    if (!string.IsNullOrEmpty(version.FileVersion))
                        w.WriteAttributeString("version", version.FileVersion);

                    if (!string.IsNullOrEmpty(version.ProductVersion))
                        w.WriteAttributeString("productVersion", version.ProductVersion);

                    string xpath = string.Format("modules/file[@name=\"{0}\"]", shortPath.ToLower());
                    XmlNode ns = customSettings.SelectSingleNode(xpath);

                    if (ns != null)
                    {
                        foreach (XmlAttribute attrib in ns.Attributes)
                        {
                            if (!attrib.Name.Equals("name", StringComparison.OrdinalIgnoreCase))
                                w.WriteAttributeString(attrib.Name, attrib.Value);
                        }
                    }
                    else if (!string.IsNullOrEmpty(version.FileVersion))
                    {
                        w.WriteAttributeString("minVersion", version.FileVersion);
                        w.WriteAttributeString("maxVersion", version.FileVersion);
                    }

                    w.WriteAttributeString("fileSize", file.Length.ToString());

                    w.WriteEndElement();
                }
            }
            // These close modules and versionSettings, in that order.
            w.WriteEndElement();

            w.WriteEndElement();
            w.WriteEndDocument();
        }
    }
}
