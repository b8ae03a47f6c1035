/*
 * Reports installed files over HTTP. The handler walks the folder behind the requested path and
 * streams an XML list with one modules element per non-empty folder, giving each file's versions,
 * size and UTC write time. The recursion shares one writer and a fixed root and passes paths
 * relative to that root. The module adds the running assembly's version, and the requested file's
 * version, to response headers.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.Configuration;
using System.Xml;

namespace Belnolia.Install
{
    public class IISHandler : IHttpHandler
    {
        /// <summary>
        /// ASP.NET may reuse one instance across requests; no state is kept in fields, so each
        /// request builds its own writer.
        /// </summary>
        public bool IsReusable
        {
            get { return true; }
        }

        private void RecurseFolder(XmlTextWriter w, string root, string path)
        {
            var fullPath = System.IO.Path.Combine(root, path);
            var files = Directory.GetFiles(fullPath);
            var folders = Directory.GetDirectories(fullPath);

            if (files.Length > 0 || folders.Length > 0)
            {
                w.WriteStartElement("modules");
                // The root folder gives location ""; a nested path such as "a\b" is written as
                // "a/b".
                w.WriteAttributeString("location", path.Replace('\\', '/'));
                foreach (var file in files)
                {
                    FileInfo fileInfo = new FileInfo(file);
                    FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(file);
                    // Only the top-level web.config is left out; web.config files in subfolders
                    // are still listed.
                    if (string.IsNullOrEmpty(path) && System.IO.Path.GetFileName(file).Equals("web.config", StringComparison.OrdinalIgnoreCase))
                        continue;

                    w.WriteStartElement("file");
                    w.WriteAttributeString("name", fileInfo.Name);
                    // The version is rebuilt from its numeric parts, so a file without version
                    // data shows 0.0.0.0.
                    w.WriteAttributeString("version", string.Format("{0}.{1}.{2}.{3}"
                        , versionInfo.FileMajorPart
                        , versionInfo.FileMinorPart
                        , versionInfo.FileBuildPart
                        , versionInfo.FilePrivatePart));
                    w.WriteAttributeString("productVersion", versionInfo.ProductVersion);
                    w.WriteAttributeString("fileSize", fileInfo.Length.ToString());
                    w.WriteAttributeString("date", fileInfo.LastWriteTimeUtc.ToString("yyyy-MM-dd HH:mm:ss"));
                    w.WriteAttributeString("prerelease", versionInfo.IsPreRelease.ToString());
                    w.WriteAttributeString("patched", versionInfo.IsPatched.ToString());
                    w.WriteAttributeString("special", versionInfo.IsSpecialBuild.ToString());
                    w.WriteEndElement();
                }
                // The element closes before the recursion, so subfolders appear as sibling modules
                // elements, not nested ones.
                w.WriteEndElement();

                foreach (var folder in folders)
                {
                    // Builds a root-relative path: root C:\site and folder C:\site\app\x give
                    // "\app\x", which becomes "app\x" once the leading separators are trimmed.
                    var sub = folder.Substring(root.Length);
                    while (sub.StartsWith("\\") || sub.StartsWith("/"))
                        sub = sub.Substring(1);
                    // Only the top-level bin folder is skipped; bin folders deeper down are still
                    // walked.
                    if (string.IsNullOrEmpty(path) &&
                        sub.Equals("bin"))
                        continue;
                    RecurseFolder(w, root, sub);
                }
            }
        }

        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/xml";
            
            var w = new XmlTextWriter(context.Response.OutputStream, null);
            w.WriteStartDocument();
            w.WriteStartElement("versionSettings");

            // When the request names a file, PhysicalPath is that file, so the walk starts from
            // its directory.
            var folder = context.Request.PhysicalPath;
            if (!Directory.Exists(folder))
                folder = System.IO.Path.GetDirectoryName(folder);
            RecurseFolder(w, folder, "");

            w.WriteEndElement();
            // Closing flushes the buffered XML into the response stream; without it the output may
            // be cut short.
            w.Close();
        }
    }

    public class IISModule : IHttpModule
    {
        public void Dispose()
        {
            
        }

        public void Init(HttpApplication context)
        {
            context.PreSendRequestHeaders += OnPreSendRequestHeaders;
        }

        /// <summary>
        /// Runs just before headers are sent. The empty catch swallows any failure, such as a
        /// missing file, so the headers never stop the response.
        /// </summary>
        void OnPreSendRequestHeaders(object sender, EventArgs e)
        {
            var app = sender as HttpApplication;
            try
            {
                if (app != null && app.Request != null && !string.IsNullOrEmpty(app.Request.PhysicalPath))
                {
                    app.Response.Headers.Set("X-Belnolia-InstallerVersion", Assembly.GetExecutingAssembly().GetName().Version.ToString());
                    var versionInfo = FileVersionInfo.GetVersionInfo(app.Request.PhysicalPath);
                    if (versionInfo != null)
                    {
                        app.Response.Headers.Set("X-Belnolia-FileVersion", string.Format("{0}.{1}.{2}.{3}"
                            , versionInfo.FileMajorPart
                            , versionInfo.FileMinorPart
                            , versionInfo.FileBuildPart
                            , versionInfo.FilePrivatePart));
                    }
                }
            }
            catch {}
        }
    }
}
