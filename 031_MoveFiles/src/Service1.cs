/*
 * Runs folder housekeeping rules read from an XML file next to the entry assembly. OnStart parses
 * the monitor element's tuning attributes and every folder element into m_Monitors, sets the
 * process priority and starts timer1. Each timer pass runs the rules in order and selects files by
 * age, free drive space, size or a regex match on their content. It then deletes those files or
 * hands them to MoveOrCopy, which renames within a volume or uses the throttled FileCopy across
 * volumes. The timer restarts only after a pass ends, so passes never overlap.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

namespace MoveFiles
{
    /// <summary>
    /// One folder rule. Value is in seconds for Age and in bytes for Size and Space, and stays 0
    /// for Match, which uses Expression instead; Target is set only for Move.
    /// </summary>
    public class MonitorSettings
    {
        public string Location { get; set; }
        public string Pattern { get; set; }
        public MonitorConditions Condition { get; set; }
        public MonitorActions Action { get; set; }
        public long Value { get; set; }
        public string Target { get; set; }
        public Regex Expression { get; set; }
    }
    public enum MonitorActions
    {
        Move, Delete
    }

    public enum MonitorConditions
    {
        Age, Space, Size, Match
    }

    public partial class Service1 : ServiceBase
    {
        /// <summary>
        /// OnStart fills this list and each timer pass reads it, in the order of the folder
        /// elements.
        /// </summary>
        private List<MonitorSettings> m_Monitors = new List<MonitorSettings>();
        /// <summary>
        /// The defaults here are the values OnStart falls back to when an attribute fails to parse;
        /// m_Timer is the pause between passes in milliseconds.
        /// </summary>
        private int m_Timer = 5000;
        private int m_BlockSize = 4096;
        /// <summary>
        /// Milliseconds slept after each copied block; values below 5 turn the pause off.
        /// </summary>
        private int m_BlockWait = 10;
        /// <summary>
        /// Milliseconds slept after each MoveOrCopy call, whether or not it succeeded; values below
        /// 5 turn it off.
        /// </summary>
        private int m_FileWait = 50;
        private ProcessPriorityClass m_Priority = Process.GetCurrentProcess().PriorityClass;

        public Service1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Lets Program call the protected OnStart in console mode.
        /// </summary>
        internal void DoStart(string[] args)
        {
            OnStart(args);
        }
        protected override void OnStart(string[] args)
        {
            XmlDocument xmlDoc = new XmlDocument();
            // The config path is the entry assembly path with the text after its last dot
            // replaced, so C:\svc\MoveFiles.exe reads C:\svc\MoveFiles.xml.
            xmlDoc.Load(Assembly.GetEntryAssembly().Location.Substring(0, Assembly.GetEntryAssembly().Location.LastIndexOf('.')) + ".xml");
            XmlNode node = xmlDoc.SelectSingleNode("monitor"); ;
            if (node != null)
            {
                // TryParse writes 0 on failure, so each field is reset to its default explicitly;
                // an absent attribute keeps the current value.
                if (node.Attributes["timer"] != null) if (!int.TryParse(node.Attributes["timer"].Value, out m_Timer)) m_Timer = 5000;
                if (node.Attributes["blockSize"] != null) if (!int.TryParse(node.Attributes["blockSize"].Value, out m_BlockSize)) m_BlockSize = 4096;
                if (node.Attributes["blockWait"] != null) if (!int.TryParse(node.Attributes["blockWait"].Value, out m_BlockWait)) m_BlockWait = 10;
                if (node.Attributes["fileWait"] != null) if (!int.TryParse(node.Attributes["fileWait"].Value, out m_FileWait)) m_FileWait = 50;
                // Priority names match case-insensitively, and an unknown name falls back to the
                // current priority.
                if (node.Attributes["priority"] != null) try { m_Priority = (ProcessPriorityClass)Enum.Parse(typeof(ProcessPriorityClass), node.Attributes["priority"].Value, true); } catch { m_Priority = Process.GetCurrentProcess().PriorityClass; }
            }
            XmlNodeList monitors = xmlDoc.SelectNodes("monitor/folder");
            foreach (XmlNode monitor in monitors)
            {
                MonitorSettings settings = new MonitorSettings();
                // location, pattern, condition, action and value must be present on every folder
                // element, because reading Value from an absent attribute makes OnStart throw.
                settings.Location = Path.GetFullPath(monitor.Attributes["location"].Value);
                settings.Pattern = monitor.Attributes["pattern"].Value;
                settings.Condition = (MonitorConditions)Enum.Parse(typeof(MonitorConditions), monitor.Attributes["condition"].Value, true);
                settings.Action = (MonitorActions)Enum.Parse(typeof(MonitorActions), monitor.Attributes["action"].Value, true);
                string value = monitor.Attributes["value"].Value;
                // The unit suffix is the one character right after the last digit; a value ending
                // in a digit keeps multi at 1.
                int pos = value.LastIndexOfAny(new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' });
                // Conditions other than Match later parse value up to pos and multiply by multi,
                // so "30d" gives 30 * multi.
                long multi = 1;
                if (pos != value.Length - 1)
                {
                    // Age units give seconds: 30d becomes 30 * 86400 = 2592000 and 2h becomes
                    // 7200, while an unknown suffix leaves plain seconds.
                    if (settings.Condition == MonitorConditions.Age)
                    {
                        switch (value.ToLower()[pos + 1])
                        {
                            case 'd':
                                multi = 24 * 60 * 60;
                                break;
                            case 'h':
                                multi = 60 * 60;
                                break;
                            case 'm':
                                multi = 60;
                                break;
                        }
                    }
                    else if (settings.Condition == MonitorConditions.Size || settings.Condition == MonitorConditions.Space)
                    {
                        // Size units give bytes, and k is 1024 while m and g are decimal, so 10m
                        // is 10000000 bytes.
                        switch (value.ToLower()[pos + 1])
                        {
                            case 'k':
                                multi = 1024;
                                break;
                            case 'm':
                                multi = 1000000;
                                break;
                            case 'g':
                                multi = 1000000000;
                                break;
                        }
                    }
                }
                // For Match the whole value text, digits and suffix included, is the pattern;
                // options takes RegexOptions names, matched case-sensitively, with commas between
                // several.
                if (settings.Condition == MonitorConditions.Match)
                {
                    RegexOptions options = RegexOptions.None;
                    if (monitor.Attributes["options"] != null)
                        options = (RegexOptions)Enum.Parse(typeof(RegexOptions), monitor.Attributes["options"].Value);
                    settings.Expression = new Regex(value, options);
                }
                else
                    settings.Value = long.Parse(value.Substring(0, pos + 1)) * multi;
                // Only Move rules read target, so Delete rules need no target attribute.
                if (settings.Action == MonitorActions.Move)
                {
                    settings.Target = Path.GetFullPath(monitor.Attributes["target"].Value);
                }
                m_Monitors.Add(settings);
            }
            Process.GetCurrentProcess().PriorityClass = m_Priority;
            // timer1 is one-shot (AutoReset false), so this single Start schedules the first pass
            // m_Timer milliseconds later.
            timer1.Interval = m_Timer;
            timer1.Start();
        }

        protected override void OnStop()
        {
        }
        /// <summary>
        /// Streams source to destination in m_BlockSize chunks, overwriting any existing
        /// destination and sleeping m_BlockWait between chunks; the source is removed only when
        /// deleteSource is true.
        /// </summary>
        private void FileCopy(string source, string destination, bool deleteSource)
        {
            using (FileStream input = File.Open(source, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (FileStream output = File.Create(destination, m_BlockSize, FileOptions.SequentialScan))
            {
                byte[] buffer = new byte[m_BlockSize];
                int copied;
                while ((copied = input.Read(buffer, 0, m_BlockSize)) > 0)
                {
                    output.Write(buffer, 0, copied);
                    if (m_BlockWait >= 5) Thread.Sleep(m_BlockWait);
                }
            }
            if (deleteSource)
            {
                File.Delete(source);
            }
        }

        /// <summary>
        /// Moves one file into settings.Target under its own name. Across roots the file is copied,
        /// given the source's creation, access and write times from fileInfo, and deleted only once
        /// the destination exists. Every exception is swallowed here, so callers never see a failed
        /// move.
        /// </summary>
        private void MoveOrCopy(MonitorSettings settings, FileInfo fileInfo)
        {
            try
            {
                string destination = Path.Combine(settings.Target, fileInfo.Name);
                // GetPathRoot yields values such as C:\; equal roots take the rename path,
                // different ones the copy path.
                if (Path.GetPathRoot(fileInfo.FullName) == Path.GetPathRoot(destination))
                {
                    File.Move(fileInfo.FullName, destination);
                }
                else
                {
                    FileCopy(fileInfo.FullName, Path.Combine(settings.Target, fileInfo.Name), false);
                    if (File.Exists(destination))
                    {
                        File.SetCreationTimeUtc(destination, fileInfo.CreationTimeUtc);
                        File.SetLastAccessTimeUtc(destination, fileInfo.LastAccessTimeUtc);
                        File.SetLastWriteTimeUtc(destination, fileInfo.LastWriteTimeUtc);
                        File.Delete(fileInfo.FullName);
                    }
                }
            }
            catch { }
            if (m_FileWait >= 5) Thread.Sleep(m_FileWait);
        }

        /// <summary>
        /// Stopping first and restarting after the outer catch makes the next pass begin m_Timer
        /// milliseconds after this one ends, even when a rule throws; an exception only cuts short
        /// the remaining rules of this pass.
        /// </summary>
        private void timer1_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            timer1.Stop();
            try
            {
                // Listings are cached by location and pattern. Later rules with the same folder and
                // pattern reuse the entries, including files already moved or deleted.
                Dictionary<string, FileInfo[]> folders = new Dictionary<string, FileInfo[]>();

                foreach (MonitorSettings item in m_Monitors)
                {
                    FileInfo[] files;
                    // A Space rule is skipped before any listing while its drive already has more
                    // free bytes than Value.
                    if (item.Condition == MonitorConditions.Space)
                    {
                        DriveInfo info = new DriveInfo(Path.GetPathRoot(item.Location));
                        if (info.AvailableFreeSpace > item.Value)
                        {
                            continue;

                        }
                    }

                    // The cache key is the combined path, e.g. C:\in plus *.log gives C:\in\*.log.
                    string listing = Path.Combine(item.Location, item.Pattern);
                    if (!folders.ContainsKey(listing))
                    {
                        DirectoryInfo directory = new DirectoryInfo(item.Location);
                        // The listing is sorted oldest last write first, which the Age and Space
                        // loops depend on.
                        FileInfo[] list = directory.GetFiles(item.Pattern);
                        Array.Sort(list,
                            delegate (FileInfo F1, FileInfo F2)
                            {
                                return DateTime.Compare(F1.LastWriteTimeUtc, F2.LastWriteTimeUtc);
                            }
                        );
                        folders.Add(listing, list);
                    }
                    files = folders[listing];
                    if (item.Condition == MonitorConditions.Age)
                    {
                        // limit lies Value seconds before now; with Value 86400, files last
                        // written over a day ago are handled, and the first newer file ends the
                        // loop since the list is sorted.
                        DateTime limit = DateTime.UtcNow.AddSeconds(-item.Value);
                        for (int i = 0; i < files.Length; i++)
                        {
                            if (files[i].LastWriteTimeUtc > limit)
                            {
                                break;
                            }
                            try
                            {
                                if (item.Action == MonitorActions.Delete) File.Delete(files[i].FullName); else MoveOrCopy(item, files[i]);
                            }
                            catch { }
                        }
                    }
                    else if (item.Condition == MonitorConditions.Space)
                    {
                        // Oldest files go first, and free space is re-read before each one, so the
                        // loop stops once the drive has more than Value bytes free.
                        for (int i = 0; i < files.Length; i++)
                        {
                            DriveInfo info = new DriveInfo(Path.GetPathRoot(item.Location));
                            if (info.AvailableFreeSpace > item.Value)
                            {
                                break;
                            }
                            try
                            {
                                if (item.Action == MonitorActions.Delete) File.Delete(files[i].FullName); else MoveOrCopy(item, files[i]);
                            }
                            catch { }

                        }
                    }
                    else if (item.Condition == MonitorConditions.Size)
                    {
                        for (int i = 0; i < files.Length; i++)
                        {
                            // Every file is checked, and only files strictly larger than Value
                            // bytes are handled.
                            if (files[i].Length > item.Value)
                            {
                                try
                                {
                                    if (item.Action == MonitorActions.Delete) File.Delete(files[i].FullName); else MoveOrCopy(item, files[i]);
                                }
                                catch { }
                            }
                        }
                    }
                    else if (item.Condition == MonitorConditions.Match)
                    {
                        for (int i = 0; i < files.Length; i++)
                        {
                            bool bMatched = false;
                            // Empty files are never read or acted on.
                            if (files[i].Length > 0)
                            {
                                try
                                {
                                    // FileShare.None makes the open fail while another process
                                    // holds the file, so it is skipped this pass; the whole file
                                    // is read as text and the pattern may match anywhere.
                                    using (Stream file = File.Open(files[i].FullName, FileMode.Open, FileAccess.Read, FileShare.None))
                                    {
                                        using (StreamReader sr = new StreamReader(file))
                                        {
                                            string allText = sr.ReadToEnd();
                                            if (item.Expression.Match(allText).Success)
                                            {
                                                bMatched = true;
                                            }
                                        }
                                    }
                                }
                                catch (Exception)
                                {

                                }
                                // The action runs only after the read stream has been closed.
                                if (bMatched)
                                {
                                    try
                                    {
                                        if (item.Action == MonitorActions.Delete) File.Delete(files[i].FullName); else MoveOrCopy(item, files[i]);
                                    }
                                    catch { }
                                }
                            }
                        }
                    }
                }
            }
            catch { }
            timer1.Start();
        }
    }
}
