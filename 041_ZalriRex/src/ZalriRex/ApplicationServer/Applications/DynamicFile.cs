/*
 * DynamicFile maps the part of the URL after the application ID onto a directory given by the
 * "localPath" setting and sends that file back. The response carries a content type derived from
 * the file's extension.
 */
using System;
using System.IO;

namespace ZalriRex.ApplicationServer.Applications
{
    public class DynamicFile : BaseApplication
    {
        public DynamicFile()
            : base()
        {
        }

        public override void ProcessRequest(IHttpRequest request)
        {
            string localPath = String.Empty;

            // With m_AppID "app" and path "/app/x.js", Substring(4) gives "/x.js", which then gets
            // platform separators; a path no longer than the ID leaves localPath empty.
            if (this.m_AppID.Length < request.Url.AbsolutePath.Length)
            {
                localPath = request.Url.AbsolutePath.Substring(this.m_AppID.Length + 1).Replace('/', Path.DirectorySeparatorChar);
            }

            // Any ".." in the remainder is refused with 404 before the disk is touched.
            if (localPath.IndexOf("..") >= 0)
            {
                request.Reject(404);
                return;
            }

            // The setting and the remainder are concatenated directly, with no separator inserted
            // between them.
            string localDriveAndPath = this.m_Settings["localPath"] + localPath;

            if (!File.Exists(localDriveAndPath))
            {
                request.Reject(404);
                return;
            }

            // If the extension has no known type, no content-type header is added.
            string contentType = BasePacket.GetHttpString(Path.GetExtension(localDriveAndPath));
            if (contentType != null)
                request.Response.Headers.Add("content-type", contentType);

            request.Response.SendFile(localDriveAndPath);
        }
    }
}
