/*
 * Part of the admin access class that moves attachment files, reports server state and runs
 * scheduled maintenance. Attachments go to a local folder tree when no FTP server is set, and
 * otherwise through the class's FTP helpers, which create the target directory before each upload.
 * The Information property builds one HTML page from the loaded assemblies and the cached agents,
 * teams, queues, activities, campaigns, locations, phones and numbering rules. InitMaintenance
 * stores a schedule that ChecksForMaintenance compares against the clock. On a match,
 * MaintenanceProcessing runs on the thread pool: it calls a stored procedure and then renews the
 * license over HTTP. Trace and high-availability events use lock-free subscription and are raised
 * through wrappers that log handler exceptions instead of passing them on.
 */
namespace ZalriRex.Admin;

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Data;
using ZalriRex.Data.ComponentModel;
using ZalriRex.Data.Data.IO;
using ZalriRex.Data.Data.Schema;
using ZalriRex.Data.Data.SqlClient;
using ZalriRex.Server.CampaignManagement;
using ZalriRex.Server.Common.Entities;
using ZalriRex.Server.Data.Common.Entities;
using ZalriRex.Server.Data.Exceptions;
using ZalriRex.Server.Enumerations;
using ZalriRex.Server.Exceptions;
using Microsoft.JScript;
using InboundActivity = ZalriRex.Server.Data.Common.Entities.InboundActivity;
using OutboundActivity = ZalriRex.Server.Data.Common.Entities.OutboundActivity;
using Queue = ZalriRex.Server.Data.Common.Entities.Queue;

/// <summary>
/// AdminAccess
/// </summary>
public partial class AdminAccess
{
    /// <summary>
    /// Uploads the file attachment content.
    /// </summary>
    /// <param name="content">The content.</param>
    /// <param name="targetName">Name of the target.</param>
    /// <param name="targetFolder">The target folder.</param>
    /// <returns></returns>
    public bool UploadAttachmentContent(byte[] content, string targetName, params string[] targetFolder)
    {
        // A null or empty FTP server selects local disk storage; any other value sends the bytes
        // over FTP with the stored attachment credentials.
        if (string.IsNullOrEmpty(this.AttachmentFtpServer))
        {
            FileStream writer = null;

            try
            {
                // Folder segments are joined with backslashes into a relative or absolute path.
                // For example, ("att", "2") gives "att\2". An empty folder list gives an empty
                // path, which Directory.CreateDirectory rejects, so the catch below turns that
                // into a false result.
                var path = string.Join("\\", targetFolder);

                if (!Directory.Exists(path))
                {
                    // CreateDirectory also creates any missing parent folders, so a multi-level
                    // path needs only this one call.
                    var directoryInfo = Directory.CreateDirectory(path);
                }

                // FileMode.Create truncates an existing file of the same name, so a repeated
                // upload replaces the earlier content instead of appending to it.
                writer = File.Open(string.Format("{0}\\{1}", path, targetName), FileMode.Create);

                writer.Write(content, 0, content.Length);

                // True is returned only after the whole buffer has been written. The finally block
                // still closes the stream before control leaves.
                return true;
            }
            catch
            {
            }
            finally
            {
                // Errors from Close are swallowed so that a failed close cannot replace the
                // method's true or false result with an exception.
                try
                {
                    if (writer != null)
                    {
                        writer.Close();
                    }
                }
                catch
                {
                }
            }

            // This line is reached only when opening, creating or writing failed and the catch
            // above swallowed the error.
            return false;
        }
        else
        {
            var folderPath = string.Join("/", targetFolder);
            // The directory is created before the upload so that the target folder exists on the
            // server. Any result of MakeDirectory is ignored here, and only the upload result is
            // returned.
            this.MakeDirectory(string.Format("{0}/{1}", this.AttachmentFtpServer, folderPath), this.AttachmentFtpUser, this.AttachmentFtpPassword);
            return this.UploadFileContent(string.Format("{0}/{1}/{2}", this.AttachmentFtpServer, folderPath, targetName), content, this.AttachmentFtpUser, this.AttachmentFtpPassword);
        }
    }

    /// <summary>
    /// Uploads the file attachment.
    /// </summary>
    /// <param name="file">The file.</param>
    /// <param name="targetName">Name of the target.</param>
    /// <param name="targetFolder">The target folder.</param>
    /// <returns></returns>
    public bool UploadAttachment(string file, string targetName, params string[] targetFolder)
    {
        // Unlike UploadAttachmentContent, this method has no local fallback: without an FTP server
        // it returns false and copies nothing.
        if (string.IsNullOrEmpty(this.AttachmentFtpServer))
        {
            return false;
        }
        else
        {
            var folderPath = string.Join("/", targetFolder);
            this.MakeDirectory(string.Format("{0}/{1}", this.AttachmentFtpServer, folderPath), this.AttachmentFtpUser, this.AttachmentFtpPassword);

            // The file argument is a local path, handed to UploadFile together with the composed
            // remote URL and the attachment credentials.
            return this.UploadFile(string.Format("{0}/{1}/{2}", this.AttachmentFtpServer, folderPath, targetName), file, this.AttachmentFtpUser, this.AttachmentFtpPassword);
        }
    }

    /// <summary>
    /// Duplicates the folder.
    /// </summary>
    /// <param name="ftpUrl">The FTP URL.</param>
    /// <param name="user">The user.</param>
    /// <param name="password">The password.</param>
    /// <param name="srcFolder">The source folder.</param>
    /// <param name="dstFolder">The DST folder.</param>
    public void DuplicateFolder(string ftpUrl, string user, string password, string srcFolder, string dstFolder)
    {
        // The destination folder is created first, so that the file copies below and the recursive
        // calls have a parent folder to write into.
        this.MakeDirectory(string.Format("{0}/{1}", ftpUrl, dstFolder), user, password);

        // The last two arguments (null, false) are passed through to ListDirectoryContents
        // unchanged. The returned entries are treated as bare names and are appended to the source
        // and destination folders.
        var files = this.ListDirectoryContents(ftpUrl, srcFolder, user, password, null, false);

        foreach (var file in files)
        {
            // Each file is copied server to server under the same name. For example, "src/x.txt"
            // goes to "dst/x.txt" on the same FTP URL.
            this.CopyFile(string.Format("{0}/{1}/{2}", ftpUrl, srcFolder, file), string.Format("{0}/{1}/{2}", ftpUrl, dstFolder, file), user, password);
        }

        var directories = this.ListSubDirectories(ftpUrl, srcFolder, user, password);

        for (var n = 0; n < directories.Length; n++)
        {
            // The method recurses depth-first with paths extended by the subfolder name. Source
            // "a" with subfolder "b" becomes a copy from "a/b" to "dst/b", which then repeats the
            // create, copy and recurse steps.
            this.DuplicateFolder(ftpUrl, user, password, string.Format("{0}/{1}", srcFolder, directories[n]), string.Format("{0}/{1}", dstFolder, directories[n]));
        }
    }

    /// <summary>
    /// Gets or sets the attachment FTP server.
    /// </summary>
    /// <value>
    /// The attachment FTP server.
    /// </value>
    public string AttachmentFtpServer
    {
        // A null or empty value makes UploadAttachmentContent write to the local disk and makes
        // UploadAttachment fail.
        get
        {
            return this.af;
        }

        set
        {
            this.af = value;
        }
    }

    /// <summary>
    /// Gets or sets the attachment FTP user.
    /// </summary>
    /// <value>
    /// The attachment FTP user.
    /// </value>
    public string AttachmentFtpUser
    {
        // Passed as the FTP user name with every attachment directory creation and upload above.
        get
        {
            return this.ag;
        }

        set
        {
            this.ag = value;
        }
    }

    /// <summary>
    /// Gets or sets the attachment FTP password.
    /// </summary>
    /// <value>
    /// The attachment FTP password.
    /// </value>
    public string AttachmentFtpPassword
    {
        // Passed as the FTP password alongside AttachmentFtpUser on each attachment FTP call.
        get
        {
            return this.ah;
        }

        set
        {
            this.ah = value;
        }
    }

    /// <summary>
    /// Database/App name prefix
    /// </summary>
    public string AdminDbPrefix
    {
        get
        {
            return this.na;
        }

        set
        {
            this.na = value;
        }
    }

    /// <summary>
    /// Gets the information.
    /// </summary>
    /// <value>
    /// The information.
    /// </value>
    public string Information
    {
        // A new HTML document is built on every read, so each read reflects the collections as
        // they are at that moment, and nothing is cached between reads.
        get
        {
            var message = new StringBuilder(1024);

            message.Append("<HTML><HEAD><TITLE>Admin server information</TITLE>");
            message.Append("<style type=\"text/css\"><!--h1{font-size: 20px}h2{font-size: 16px}p{font-size: 12px}");
            message.Append("table {font-size:12px; border-width: 1px 1px 1px 1px;border-spacing: 2px;border-style: outset outset outset outset;border-color: gray gray gray gray;border-collapse: collapse;background-color: white;}");
            message.Append("table th {border-width: 1px 1px 1px 1px;padding: 1px 1px 1px 1px;border-style: inset inset inset inset;border-color: gray gray gray gray;background-color: white;-moz-border-radius: 0px 0px 0px 0px;}");
            message.Append("table td {vertical-align: top; border-width: 1px 1px 1px 1px;padding: 1px 1px 1px 1px;border-style: inset inset inset inset;border-color: gray gray gray gray;background-color: white;-moz-border-radius: 0px 0px 0px 0px;}--></style></HEAD><BODY>");
            // DateTime.Now puts the server's local time, in the current culture's format, into the
            // page heading.
            message.AppendFormat("<H1>Admin server information generated at {0}</H1>", DateTime.Now);

            // Get the location of all loaded assemblies
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            var assemblyList = new List<string>();

            // Filter any files that are not applicable, and add the assembly information along with the file version
            // to our assembly list
            foreach (var assembly in assemblies)
            {
                // Assemblies that have no company attribute are skipped, and so are assemblies
                // whose company does not start with one of the two accepted prefixes. The
                // comparison ignores case.
                var attributes = assembly.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);

                if (attributes.Length == 0)
                {
                    continue;
                }

                var attribute = attributes[0] as AssemblyCompanyAttribute;
                if (attribute == null)
                {
                    continue;
                }

                // Ensure that the assembly is one of our own libraries, not a third party one
                if (!attribute.Company.StartsWith("Belnolia", StringComparison.OrdinalIgnoreCase) &&
                    !attribute.Company.StartsWith("Ralvavik", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // FileVersionInfo is read from the assembly's file on disk. If no file version is
                // available, the entry shows only the assembly name.
                var fileVersion = FileVersionInfo.GetVersionInfo(assembly.Location);
                if (fileVersion != null && fileVersion.FileVersion != null)
                {
                    assemblyList.Add(assembly.GetName().Name + " " + fileVersion.FileVersion);
                }
                else
                {
                    assemblyList.Add(assembly.GetName().Name);
                }
            }

            // Sort the assembly list alphabetically
            assemblyList.Sort();

            // Add available threads
            ThreadPool.GetAvailableThreads(out var available, out _);
            // Only the count of available worker threads is shown; the out value for available I/O
            // completion threads is discarded.
            message.AppendFormat("<p>Available threads in TP: {0}</p>", available);

            message.Append("<TABLE>");

            // Add the version of each of the files to the message.
            foreach (string entry in assemblyList)
            {
                message.AppendFormat("<TR><TD>{0}</TD></TR>", entry);
            }

            // The last row is a Base64 MD5 digest of the sorted, comma-joined assembly list. Two
            // servers that load the same assemblies with the same file versions produce the same
            // string, so one row can be compared instead of the whole list. Encoding.Default
            // depends on the system code page, so the digest is only comparable between machines
            // that share it.
            message.AppendFormat("<TR><TD>{0}</TD></TR>",
                System.Convert.ToBase64String(MD5.Create().ComputeHash(Encoding.Default.GetBytes(string.Join(",", assemblyList.ToArray())))));
            message.Append("</TABLE>");

            message.Append("<H2>Agents</H2>");
            message.Append("<TABLE><tr><th>Agent id</th><th>Account</th><th>FirstName</th><th>LastName</th><th>Teams and levels</th></tr>");

            // Agents come from ActiveAgents. Each agent row nests an inner table with one row per
            // team membership, showing the team id and base level.
            foreach (Agent disp in this.ActiveAgents)
            {
                message.AppendFormat("<tr><td>{0}</td><td>{1}</td><td>{2}</td><td>{3}</td><td><table>", disp.Id, disp.Account, disp.FirstName, disp.LastName);

                for (var i = 0; i < disp.AgentTeams.Count; i++)
                {
                    message.AppendFormat("<tr><td>{0}</td><td>{1}</td></tr>", disp.AgentTeams[i].TeamId, disp.AgentTeams[i].BaseLevel);
                }

                message.Append("</table></td></tr>");
            }

            message.Append("</TABLE>");

            message.Append("<H2>Teams</H2>");
            message.Append("<table><tr><th>Team id</th><th>Description</th><th>Cost</th><th>Crosspoints (queues, min wait, max wait)</th></tr>");

            foreach (Team team in this.Teams)
            {
                // Each team row nests its crosspoints as an inner table of queue id, minimum wait
                // time and maximum wait time.
                message.AppendFormat("<tr><td>{0}</td><td>{1}</td><td>{2}</td><td><table>", team.Id, team.Description, team.Cost);

                for (var j = 0; j < team.CrossPoints.Count; j++)
                {
                    message.AppendFormat("<tr><td>{0}</td><td>{1}</td><td>{2}</td></tr>", team.CrossPoints[j].QueueId, team.CrossPoints[j].MinWaitTime, team.CrossPoints[j].MaxWaitTime);
                }

                message.Append("</table></td></tr>");
            }

            message.Append("</TABLE>");

            message.Append("<H2>Queues</H2>");
            message.Append("<table><tr><th>Queue id</th><th>Description</th><th>High priority</th><th>Media</th></tr>");

            foreach (Queue que in this.Queues)
            {
                // Inactive queues are left out, as are inactive inbound activities, outbound
                // activities and campaigns further down. Teams, locations, phones and numbering
                // rules are listed in full.
                if (que.Active)
                {
                    message.AppendFormat("<tr><td>{0}</td><td>{1}</td><td>{2}</td><td>{3}</td></tr>", que.Id, que.Description, que.HighPriority, que.Type);
                }
            }

            message.Append("</TABLE>");

            message.Append("<H2>Inbound activities</H2>");
            message.Append("<table><tr><th>Activity id</th><th>Destination</th><th>Description</th><th>Queue</th><th>Campaign id</th></tr>");

            foreach (InboundActivity act in this.InboundActivities)
            {
                if (act.Active)
                {
                    message.AppendFormat("<tr><td>{0}</td><td>{1}</td><td>{2}</td><td>{3}</td><td>{4}</td></tr>", act.Id, act.Destination, act.Description, act.QueueId, act.CampaignId);
                }
            }

            message.Append("</TABLE>");

            message.Append("<H2>Outbound activities</H2>");
            message.Append("<table><tr><th>Activity id</th><th>Description</th><th>Queue</th><th>Paused</th><th>Mode</th><th>Location</th><th>Campaign id</th></tr>");

            foreach (OutboundActivity act in this.OutboundActivities)
            {
                if (act.Active)
                {
                    message.AppendFormat("<tr><td>{0}</td><td>{1}</td><td>{2}</td><td>{3}</td><td>{4}</td><td>{5}</td><td>{6}</td></tr>", act.Id, act.Description, act.QueueId, act.Paused, act.Mode, act.LocationId, act.CampaignId);
                }
            }

            message.Append("</TABLE>");

            message.Append("<H2>Campaigns</H2>");
            message.Append("<table><tr><th>Campaign id</th><th>Description</th><th>Data</th></tr>");

            foreach (Campaign act in this.Campaigns)
            {
                if (act.Active)
                {
                    // The data column shows ConnectionProperties.ToProtectedString() rather than
                    // the raw connection properties.
                    message.AppendFormat("<tr><td>{0}</td><td>{1}</td><td>{2}</td></tr>", act.Id, act.Description, act.ConnectionProperties.ToProtectedString());
                }
            }

            message.Append("</TABLE>");

            message.Append("<H2>Locations</H2>");
            message.Append("<table><tr><th>Location id</th><th>Description</th></tr>");

            foreach (Location act in this.Locations)
            {
                message.AppendFormat("<tr><td>{0}</td><td>{1}</td></tr>", act.Id, act.Description);
            }

            message.Append("</TABLE>");

            message.Append("<H2>Phones</H2>");
            message.Append("<table><tr><th>Phone id</th><th>Shortcode</th><th>Description</th><th>Address</th><th>Location</th></tr>");

            foreach (Phone act in this.Phones)
            {
                message.AppendFormat("<tr><td>{0}</td><td>{1}</td><td>{2}</td><td>{3}</td><td>{4}</td></tr>", act.Id, act.ShortCode, act.Description, act.Address, act.LocationId);
            }

            message.Append("</TABLE>");

            message.Append("<H2>Numbering Rules</H2>");
            message.Append("<table><tr><th>NumberingRule id</th><th>Call type</th><th>Description</th><th>Source</th><th>Destination</th><th>Location</th></tr>");

            foreach (var nbr in this.NumberingRules)
            {
                // The call type enum is written by name through ToString.
                message.AppendFormat("<tr><td>{0}</td><td>{1}</td><td>{2}</td><td>{3}</td><td>{4}</td><td>{5}</td></tr>", nbr.Id, nbr.CallType.ToString(), nbr.Description, nbr.Source, nbr.Destination, nbr.LocationId);
            }

            message.Append("</TABLE>");
            message.Append("</BODY></HTML>");

            return message.ToString();
        }
    }

    /// <summary>
    /// Gets the agent's pauses.
    /// </summary>
    /// <param name="agentId">The agent to get the pauses of.</param>
    /// <returns></returns>
    public Pause[] GetAgentPauses(string agentId)
    {
        try
        {
            // The pause list is copied so that the removals below leave the shared Pauses
            // collection unchanged.
            var pauses = new List<Pause>(this.Pauses);
            var teams = new List<string>();

            // The agent's team list is turned into a list of their pause-group names. Memberships
            // whose Team is null contribute nothing.
            var agent = this.GetAgent(agentId);
            for (var teamcount = 0; teamcount < agent.AgentTeams.Count; teamcount++)
            {
                if (agent.AgentTeams[teamcount].Team != null)
                {
                    teams.Add(agent.AgentTeams[teamcount].Team.PauseGroup);
                }
            }

            for (var pausecount = 0; pausecount < pauses.Count; pausecount++)
            {
                // A pause is kept only if it is active and either has no group (null GroupId,
                // available to every agent) or belongs to one of the agent's team pause groups.
                if (!pauses[pausecount].Active ||
                    (pauses[pausecount].GroupId != null && !teams.Contains(pauses[pausecount].GroupId)))
                {
                    pauses.RemoveAt(pausecount);
                    // The index is decremented after RemoveAt because the next element has shifted
                    // into the current slot. Without it, every element that follows a removed one
                    // would escape the check.
                    pausecount--;
                }
            }

            // Pauses are sorted by Description using the culture-sensitive string comparison.
            pauses.Sort((x, y) => x.Description.CompareTo(y.Description));

            return pauses.ToArray();
        }
        catch (Exception ex)
        {
            // Any exception is logged and an empty array is returned instead, so callers never
            // receive null from this method.
            Monitoring.Log(ex.ToString());
        }

        return new Pause[0];
    }

    /// <summary>
    /// Occurs when trace event should be performed.
    /// </summary>
    public event TraceAdminEventDelegate TraceAdminEvent
    {
        add
        {
            // Subscription uses a compare-and-swap loop rather than a lock. The combined delegate
            // is stored only if the field still holds the value that was read; otherwise the loop
            // retries with the newer value, so concurrent subscribers are not lost.
            var current = this.traceAdminEvent;
            TraceAdminEventDelegate previous;
            do
            {
                previous = current;
                var combined = (TraceAdminEventDelegate)Delegate.Combine(previous, value);
                current = Interlocked.CompareExchange(ref this.traceAdminEvent, combined, previous);
            }
            while (!ReferenceEquals(current, previous));
        }

        remove
        {
            // Removal uses the same retry loop. Delegate.Remove returns the list unchanged when
            // the handler is not subscribed, so removing an unknown handler has no effect.
            var current = this.traceAdminEvent;
            TraceAdminEventDelegate previous;
            do
            {
                previous = current;
                var reduced = (TraceAdminEventDelegate)Delegate.Remove(previous, value);
                current = Interlocked.CompareExchange(ref this.traceAdminEvent, reduced, previous);
            }
            while (!ReferenceEquals(current, previous));
        }
    }

    /// <summary>
    /// Occurs when the high availability setup should be performed.
    /// </summary>
    public event SetupHighAvailabilityEventDelegate SetupHighAvailabilityEvent
    {
        add
        {
            // This is the same lock-free combine loop as TraceAdminEvent, applied to the
            // high-availability setup delegate field.
            var current = this.setupHighAvailability;
            SetupHighAvailabilityEventDelegate previous;
            do
            {
                previous = current;
                var combined = (SetupHighAvailabilityEventDelegate)Delegate.Combine(previous, value);
                current = Interlocked.CompareExchange(ref this.setupHighAvailability, combined, previous);
            }
            while (!ReferenceEquals(current, previous));
        }

        remove
        {
            // Lock-free removal, retried until no other thread has changed the field between the
            // read and the swap.
            var current = this.setupHighAvailability;
            SetupHighAvailabilityEventDelegate previous;
            do
            {
                previous = current;
                var reduced = (SetupHighAvailabilityEventDelegate)Delegate.Remove(previous, value);
                current = Interlocked.CompareExchange(ref this.setupHighAvailability, reduced, previous);
            }
            while (!ReferenceEquals(current, previous));
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [trace memory usage].
    /// </summary>
    /// <value>
    /// 	<c>true</c> if [trace memory usage]; otherwise, <c>false</c>.
    /// </value>
    public bool TraceMemoryUsage
    {
        get
        {
            return this.aa;
        }

        set
        {
            this.aa = value;
        }
    }

    /// <summary>
    /// Gets or sets the canonical phone number formater for reverse lookup.
    /// </summary>
    /// <value>
    /// The canonical formater.
    /// </value>
    public Func<string, string> CanonicalFormater
    {
        // The formatter maps a phone address to the key used in the reverse lookup dictionary
        // rebuilt by the setter.
        get
        {
            return this.fy;
        }

        set
        {
            // The formatter is stored before the lock is taken. The dictionary is then rebuilt
            // from the current phones under a reader lock, so the phone array cannot be replaced
            // while it is being read.
            this.fy = value;

            this.mLock.AcquireReaderLock(-1);
            try
            {
                // The new dictionary is filled privately and published by one reference
                // assignment, so readers of the old map never see a half-built one.
                var newReverseLookup = new Dictionary<string, Phone>();
                if (this.fy != null)
                {
                    for (var p = 0; p < this.mPhones.Length; p++)
                    {
                        // Phones without an address are left out of the reverse lookup.
                        if (string.IsNullOrEmpty(this.mPhones[p].Address))
                        {
                            continue;
                        }

                        var key = this.fy(this.mPhones[p].Address);

                        // When two addresses map to the same key, the phone earlier in mPhones
                        // wins. For example, if the formatter turns both "+1 555" and "1555" into
                        // "1555", only the first phone is reachable by that key.
                        if (!newReverseLookup.ContainsKey(key))
                        {
                            newReverseLookup.Add(key, this.mPhones[p]);
                        }
                    }
                }
                else
                {
                    // With no formatter, the raw address is the key, with the same skip rule for
                    // empty addresses and the same first-wins rule for duplicates.
                    for (var p = 0; p < this.mPhones.Length; p++)
                    {
                        if (string.IsNullOrEmpty(this.mPhones[p].Address))
                        {
                            continue;
                        }

                        if (!newReverseLookup.ContainsKey(this.mPhones[p].Address))
                        {
                            newReverseLookup.Add(this.mPhones[p].Address, this.mPhones[p]);
                        }
                    }
                }

                // The lock is raised to writer only for the swap, which keeps the exclusive
                // section short. The cookie returned here is needed to downgrade back to the
                // reader lock that the outer finally releases.
                var lc = this.mLock.UpgradeToWriterLock(-1);
                try
                {
                    this.fx = newReverseLookup;
                }
                finally
                {
                    this.mLock.DowngradeFromWriterLock(ref lc);
                }
            }
            finally
            {
                this.mLock.ReleaseReaderLock();
            }
        }
    }

    /// <summary>
    /// Gets or sets the synchronize credentials.
    /// </summary>
    /// <value>
    /// The synchronize credentials.
    /// </value>
    public string SyncCredentials
    {
        get
        {
            // Only stored and returned here.
            return this.qf;
        }

        set
        {
            this.qf = value;
        }
    }

    /// <summary>
    /// Gets or sets the post conversation command credentials.
    /// </summary>
    /// <value>
    /// The post conversation command credentials.
    /// </value>
    public string PostConversationCommandCredentials
    {
        get
        {
            return this.qg;
        }

        set
        {
            this.qg = value;
        }
    }

    /// <summary>
    /// Gets or sets the synchronize key path.
    /// </summary>
    /// <value>
    /// The synchronize key path.
    /// </value>
    public string SyncKeyPath
    {
        get
        {
            return this.qh;
        }

        set
        {
            this.qh = value;
        }
    }

    /// <summary>
    /// Gets or sets the campaign database patern.
    /// </summary>
    /// <value>
    /// The campaign database patern.
    /// </value>
    public string CampaignDatabasePatern
    {
        get
        {
            // Only stored and returned here.
            return this.ab;
        }

        set
        {
            this.ab = value;
        }
    }

    /// <summary>
    /// Gets or sets the system table name patern.
    /// </summary>
    /// <value>
    /// The system table name patern.
    /// </value>
    public string SystemTableNamePatern
    {
        get
        {
            return this.ac;
        }

        set
        {
            this.ac = value;
        }
    }

    /// <summary>
    /// Gets or sets the quotas table name patern.
    /// </summary>
    /// <value>
    /// The quotas table name patern.
    /// </value>
    public string QuotasTableNamePatern
    {
        get
        {
            return this.ad;
        }

        set
        {
            this.ad = value;
        }
    }

    /// <summary>
    /// Gets or sets an optional domain Id supposed to be added in teams and pausegroups names.
    /// </summary>
    /// <value>
    /// The domain Id.
    /// </value>
    public string DomainId
    {
        get
        {
            // Only stored and returned here; any use of the domain id in team or pause group names
            // happens outside this code.
            return this.ae;
        }

        set
        {
            this.ae = value;
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [restricted groups].
    /// </summary>
    /// <value>
    /// 	<c>true</c> if [restricted groups]; otherwise, <c>false</c>.
    /// </value>
    public bool RestrictedGroups
    {
        get
        {
            return this.ax;
        }

        set
        {
            this.ax = value;
        }
    }

    /// <summary>
    /// Inits the daily maintenance.
    /// </summary>
    /// <param name="licenseRenewalHost">The license renewal host.</param>
    /// <param name="maintenanceProcedureName">Name of the maintenance procedure.</param>
    /// <param name="time">The time.</param>
    public void InitMaintenance(string licenseRenewalHost, string maintenanceProcedureName, string time, string daysOfWeek, string daysOfMonth, string backupPath, int backupsToKeep, int deleteInactiveData, bool unlockDialer)
    {
        // An empty time string returns before any field is touched, so the previous schedule,
        // paths and flags all stay in effect.
        if (string.IsNullOrEmpty(time))
        {
            return;
        }

        this.gp = licenseRenewalHost;
        this.go = maintenanceProcedureName;
        this.gq = backupPath;
        this.gr = backupsToKeep;

        // A null backup path becomes empty because it is later used as a string.Format pattern.
        this.gq ??= string.Empty;

        // Times are comma-separated integers in hour*100+minute form, matching the comparison in
        // ChecksForMaintenance. For example, "230,2215" schedules 02:30 and 22:15. Entries that
        // fail int.TryParse are dropped silently.
        var times = time.Split(',');
        this.gt.Clear();
        for (var i = 0; i < times.Length; i++)
        {
            if (int.TryParse(times[i], out var val))
            {
                this.gt.Add(val);
            }
        }

        // daysOfWeek must not be null. Its values are compared with the DayOfWeek enum as an int
        // (Sunday 0 to Saturday 6). If the list is empty, maintenance never triggers.
        times = daysOfWeek.Split(',');
        this.gu.Clear();
        for (var i = 0; i < times.Length; i++)
        {
            if (int.TryParse(times[i], out var val))
            {
                this.gu.Add(val);
            }
        }
        // daysOfMonth must not be null. Its values are compared with DateTime.Day (1 to 31), and
        // an empty list also stops maintenance from triggering.
        times = daysOfMonth.Split(',');
        this.gv.Clear();
        for (var i = 0; i < times.Length; i++)
        {
            if (int.TryParse(times[i], out var val))
            {
                this.gv.Add(val);
            }
        }

        // The value is passed as @DeleteOldInactiveData to the maintenance procedure;
        // @UnlockDialer is set from the next field.
        this.gw = deleteInactiveData;
        this.gx = unlockDialer;
    }

    /// <summary>
    /// Gets or sets the version.
    /// </summary>
    /// <value>
    /// The version.
    /// </value>
    public static string Version
    {
        get
        {
            // This is a static field, so all instances share one Version value.
            return qi;
        }

        set
        {
            qi = value;
        }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is v2.
    /// </summary>
    /// <value>
    /// 	<c>true</c> if this instance is v2; otherwise, <c>false</c>.
    /// </value>
    public static bool IsV2 => true;

    /// <summary>
    /// Maintenances the processing thread.
    /// </summary>
    /// <param name="state">The state.</param>
    private void MaintenanceProcessing(object state)
    {
        try
        {
            // Trace failures are swallowed at this point and at the matching end trace, so a
            // failing trace handler cannot stop maintenance from running.
            this.TryTraceAdminEvent(null, "AutomaticMaintenance", 1, "Maintenance started");
        }
        catch
        {
        }

        // The stored procedure runs only when a procedure name was given; otherwise this step is
        // skipped and only license renewal may run.
        if (this.go != null && this.go != string.Empty)
        {
            var sqlConnection = this.dataSession.CreateConnection(null);
            // With FireInfoMessageEventOnUserErrors set, SqlClient reports errors of severity 16
            // or lower through InfoMessage instead of throwing. The handler logs them, and the
            // procedure's later statements continue.
            sqlConnection.FireInfoMessageEventOnUserErrors = true;
            sqlConnection.InfoMessage += this.SqlConnection_InfoMessage;
            var sqlCommand = new SqlCommand();
            try
            {
                sqlConnection.MonitorConnection();
                sqlConnection.Open();

                // CommandTimeout is in seconds, so 14400 allows the procedure up to four hours.
                sqlCommand.CommandTimeout = 14400;
                sqlCommand.Connection = sqlConnection;
                sqlCommand.CommandText = this.go;
                sqlCommand.CommandType = CommandType.StoredProcedure;

                // When more than one backup is kept, the run counter modulo the count fills {0} of
                // the path pattern and rotates the backup slots. For example, with a pattern of
                // "bk{0}.bak", a keep count of 3 and a counter of 7, the path is "bk1.bak". With a
                // keep count of 1 or less, {0} is replaced by an empty string.
                sqlCommand.Parameters.AddWithValue("@BackupPath", string.Format(this.gq, this.gr > 1 ? (this.gs % this.gr).ToString() : string.Empty));
                sqlCommand.Parameters.AddWithValue("@DeleteOldInactiveData", this.gw);
                sqlCommand.Parameters.AddWithValue("@UnlockDialer", this.gx);

                var result = sqlCommand.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                // Procedure failures are only logged, so license renewal below still runs after a
                // failed procedure.
                Monitoring.Log(ex.ToString(), "AdminAccess");
            }
            finally
            {
                try
                {
                    sqlConnection.Close();
                }
                catch
                {
                }
            }
        }

        // License renewal runs only when a renewal host was supplied to InitMaintenance.
        if (this.gp != null && this.gp != string.Empty)
        {
            var result = this.RenewLicense();
            Monitoring.Log(string.Format("License renewal finished with result {0}", result), "LicenseRenewal");
        }

        try
        {
            this.TryTraceAdminEvent(null, "AutomaticMaintenance", 1, "Maintenance terminated");
        }
        catch
        {
        }
    }

    /// <summary>
    /// Renews the license.
    /// </summary>
    private int RenewLicense()
    {
        var version = "?";
        try
        {
            // The version is read from an assembly file in the current working directory and
            // formatted as Major.Minor.MajorRevision. If the load fails, the value stays "?".
            var v = Assembly.LoadFile(Path.Combine(Directory.GetCurrentDirectory(), "ACD.dll")).GetName().Version;
            version = $"{v.Major}.{v.Minor}.{v.MajorRevision}";
        }
        catch
        {
        }

        var force = false;

        string url = null;
        var options = null as string;
        var fileNameLicense = null as string;
        var fileNameReq = null as string;

        var identifier = -1;
        var sourceDate = default(DateTime);

        // With Expect100Continue off, the POST body is sent without first waiting for a
        // 100-Continue reply.
        ServicePointManager.Expect100Continue = false;

        // possible errors
        const int success = 0;
        const int failure = 1;
        const int connectionError = 8;
        const int notUpdated = 9;
        const int accessError = 11;

        // end of error code definition

        var renewalResult = notUpdated;

        if (url == null)
        {
            if (this.gp != null)
            {
                // The renewal endpoint is a fixed handler path on the configured host over plain
                // HTTP.
                url = "http://" + this.gp + "/Request.ashx";
            }
        }

        var reqId = (string)null;
        fileNameLicense = "CrAppServer.exe.lic";
        try
        {
            if (File.Exists(fileNameLicense))
            {
                // Opening the license file is retried up to 200 times, with a 50 ms pause after
                // each failure, which waits about ten seconds for another process to release it.
                // FileShare.ReadWrite lets the read succeed while another process still has the
                // file open.
                for (var r = 0; r < 200; r++)
                {
                    try
                    {
                        using (Stream file = File.Open(fileNameLicense, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            var document = new XmlDocument();
                            document.Load(file);
                            // The ReqId node's text identifies the license in the renewal request.
                            // Without it, the request below is abandoned.
                            reqId = document.SelectSingleNode("//ReqId").InnerText;

                            // The authorizationCode parsing has its own catch, so a missing or
                            // malformed attribute does not stop the ReqId read from completing.
                            try
                            {
                                var source = document.SelectSingleNode("//authorizationCode").Attributes["source"].Value;
                                sourceDate = new DateTime(System.Convert.ToInt32(source.Substring(0, 3), 16), System.Convert.ToInt32(source.Substring(3, 1), 16), System.Convert.ToInt32(source.Substring(4), 16));
                                if (!force && identifier >= 0)
                                {
                                    if (DateTime.Now.AddDays(identifier) < sourceDate)
                                    {
                                        Monitoring.Log("Too early to renew", "LicenseRenewal");
                                        return 0;
                                    }
                                }
                            }
                            catch
                            {
                            }

                            // The loop ends after the first successful open and parse, so the file
                            // is read at most once.
                            break;
                        }
                    }
                    catch
                    {
                        Thread.Sleep(50);
                    }
                }
            }
        }
        catch
        {
        }

        var newCert = (XactorConfConfigurationStore)null;
        if (fileNameReq == null)
        {
            // The certificate request is created with up to 50 attempts, each failure followed by
            // a 100 ms pause.
            for (var r = 0; r < 50; r++)
            {
                try
                {
                    newCert = XactorConfConfigurationStore.CreateCertificateRequest();
                }
                catch
                {
                    Thread.Sleep(100);
                    continue;
                }

                break;
            }

            // If every attempt failed, accessError (11) is returned and no request is sent.
            if (newCert == null)
            {
                Monitoring.Log("Unable to access configuration store", "LicenseRenewal");
                return accessError;
            }
        }

        if (!string.IsNullOrEmpty(url))
        {
            try
            {
                var finalUrl = url + options;
                if (!string.IsNullOrEmpty(reqId))
                {
                    finalUrl = finalUrl + (string.IsNullOrEmpty(options) ? "?" : "&") + "__reqid=" + reqId;
                    Monitoring.Log(string.Format("Requesting renewal for license id {0}", reqId), "LicenseRenewal");
                }
                else
                {
                    Monitoring.Log("No reqId for license renewal, aborting!", "LicenseRenewal");
                    // Without a ReqId the method returns -1, a value outside the named result
                    // codes, and sends nothing.
                    return -1;
                }

                // The version is escaped with the JScript escape function before it is appended as
                // the last query parameter.
                finalUrl = finalUrl + "&version=" + GlobalObject.escape(version);
                var httpRequest = WebRequest.Create(finalUrl) as HttpWebRequest;
                httpRequest.Method = "POST";

                using (var requestStream = httpRequest.GetRequestStream())
                {
                    if (fileNameReq == null)
                    {
                        // The certificate request's string form is posted as the UTF-8 request
                        // body.
                        var bytes = Encoding.UTF8.GetBytes(newCert.ToString());
                        requestStream.Write(bytes, 0, bytes.Length);
                    }
                    else
                    {
                        // The request body is copied from a file in 1024-byte chunks when a
                        // request file name is set.
                        var buffer = new byte[1024];
                        var read = 0;
                        using (Stream reqFile = File.Open(fileNameReq, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            while ((read = reqFile.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                requestStream.Write(buffer, 0, read);
                            }
                        }
                    }
                }

                try
                {
                    using (var httpResponse = httpRequest.GetResponse() as HttpWebResponse)
                    {
                        // The license file is overwritten only on HTTP 200. Any other status that
                        // does not throw leaves the result at notUpdated.
                        if (httpResponse.StatusCode == HttpStatusCode.OK)
                        {
                            using (var responseStream = httpResponse.GetResponseStream())
                            {
                                // Saving is tried up to 10 times with 100 ms pauses. A retry after
                                // a partial write reads the response stream from where the earlier
                                // attempt stopped.
                                for (var loops = 0; loops < 10; loops++)
                                {
                                    try
                                    {
                                        // FileMode.Create truncates the existing license before
                                        // the response bytes are copied into it in 1000-byte
                                        // blocks.
                                        using (Stream file = File.Open(fileNameLicense, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
                                        {
                                            var result = new byte[1000];
                                            int actuallyRead;
                                            while ((actuallyRead = responseStream.Read(result, 0, result.Length)) > 0)
                                            {
                                                file.Write(result, 0, actuallyRead);
                                            }

                                            Monitoring.Log("License updated.", "LicenseRenewal");
                                            renewalResult = success;
                                            break;
                                        }
                                    }
                                    catch
                                    {
                                        Thread.Sleep(100);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (WebException ex)
                {
                    // If the server sent an X-LicMessage header with the error response, that
                    // message is logged instead of the exception text. Both paths return
                    // connectionError (8).
                    if (ex.Response != null && ex.Response.Headers["X-LicMessage"] != null)
                    {
                        Monitoring.Log(ex.Response.Headers["X-LicMessage"], "LicenseRenewal");
                    }
                    else
                    {
                        Monitoring.Log(ex.Message, "LicenseRenewal");
                    }

                    return connectionError;
                }
            }
            catch (Exception ex)
            {
                // Any other error while building or sending the request is logged with its stack
                // trace, and failure (1) is returned.
                Monitoring.Log(ex.ToString(), "LicenseRenewal");
                return failure;
            }
        }
        else
        {
            // When no URL was built, the certificate request is only written to the log and the
            // method reports success.
            renewalResult = success;
            Monitoring.Log(newCert.ToString(), "LicenseRenewal");
        }

        return renewalResult;
    }

    /// <summary>
    /// Handles the InfoMessage event of the m_oConn control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.Data.SqlClient.SqlInfoMessageEventArgs"/> instance containing the event data.</param>
    private void SqlConnection_InfoMessage(object sender, SqlInfoMessageEventArgs e)
    {
        // Server messages raised during the maintenance procedure, including errors turned into
        // messages by FireInfoMessageEventOnUserErrors, are logged under the AdminAccess source.
        Monitoring.Log(e.ToString(), "AdminAccess");
    }

    /// <summary>
    /// Check rules for starting maintenance procedure and calls backup.
    /// </summary>
    private void ChecksForMaintenance()
    {
        // With no scheduled times, nothing is checked at all.
        if (this.gt.Count == 0)
        {
            return;
        }

        var now = DateTime.Now;

        // The run is skipped if the last maintenance start was at most five minutes ago. Repeated
        // calls during the matching minute therefore start the work only once.
        if (now.Subtract(this.gn).TotalMinutes > 5)
        {
            for (var n = 0; n < this.gt.Count; n++)
            {
                // The current time is encoded the same way as the schedule. For example, 22:15
                // becomes 2215 and matches a scheduled entry of 2215.
                if ((now.Hour * 100) + now.Minute == this.gt[n])
                {
                    for (var j = 0; j < this.gu.Count; j++)
                    {
                        // The day of the week and the day of the month must both be listed. For
                        // example, a Monday schedule with days of month 1 to 7 runs only on the
                        // first Monday of the month.
                        if ((int)now.DayOfWeek == this.gu[j])
                        {
                            for (var i = 0; i < this.gv.Count; i++)
                            {
                                if (now.Day == this.gv[i])
                                {
                                    // The start time is recorded and the counter that rotates the
                                    // backup slot is incremented before the work is queued.
                                    this.gn = DateTime.Now;
                                    this.gs++;
                                    // The maintenance runs on a thread-pool thread, so the caller
                                    // is not blocked by the long procedure or the license request.
                                    ThreadPool.QueueUserWorkItem(new WaitCallback(this.MaintenanceProcessing));
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Tries to trace admin event.
    /// </summary>
    /// <param name="assembly">The assembly.</param>
    /// <param name="source">The source.</param>
    /// <param name="level">The level.</param>
    /// <param name="message">The message.</param>
    private void TryTraceAdminEvent(string assembly, string source, int level, string message)
    {
        try
        {
            if (this.traceAdminEvent != null)
            {
                // Handlers receive "Admin" as the third argument, between the source and the
                // level.
                this.traceAdminEvent(assembly, source, "Admin", level, message);
            }
        }
        catch (Exception ex)
        {
            // Handler exceptions are logged here and do not reach the caller.
            Monitoring.Log(ex.ToString(), "AdminAccess");
        }
    }

    /// <summary>
    /// Tries to setup high availability options.
    /// </summary>
    /// <param name="connectionProperties">The connection properties.</param>
    private void TrySetupHighAvailability(string connectionProperties)
    {
        // The attempt is logged at the Commands monitoring level before subscribers are checked,
        // so it appears in the log even when no handler is registered.
        Monitoring.Log(string.Format("Setting up high availability options"), "DataManager", MonitoringLevel.Commands);

        try
        {
            if (this.setupHighAvailability != null)
            {
                // Subscribers receive the connection properties string exactly as given. Any
                // exception they throw is logged below and does not reach the caller.
                this.setupHighAvailability(connectionProperties);
            }
        }
        catch (Exception ex)
        {
            Monitoring.Log(ex.ToString(), "AdminAccess");
        }
    }
}
