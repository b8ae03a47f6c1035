using System;
using System.IO;

namespace ZalriRex.Statistics
{
    /// <summary>
    /// Watches a notifications file and hands on its text each time it is written: an operator writes
    /// a word into it ("pause" or "resume") to steer the supervisor's publishing.
    /// </summary>
    public class NotificationsFile
    {
        public delegate void NotificationDelegate(string text);

        public event NotificationDelegate Notification;

        private readonly FileSystemWatcher m_Watcher;
        private readonly string m_FileName;

        public NotificationsFile(string fileName)
        {
            m_FileName = Path.GetFullPath(fileName.Replace('\\', Path.DirectorySeparatorChar));
            string folder = Path.GetDirectoryName(m_FileName);
            if (Directory.Exists(folder))
            {
                m_Watcher = new FileSystemWatcher(folder, Path.GetFileName(m_FileName));
                m_Watcher.Changed += (sender, e) => Raise();
                m_Watcher.Created += (sender, e) => Raise();
                m_Watcher.EnableRaisingEvents = true;
            }
        }

        private void Raise()
        {
            try
            {
                Notification?.Invoke(File.ReadAllText(m_FileName));
            }
            catch (IOException)
            {
            }
        }
    }
}
