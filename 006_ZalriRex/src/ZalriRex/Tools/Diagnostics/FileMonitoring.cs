/*
 * Writes formatted monitoring records to a log file that is replaced every m_LogSplitMinutes
 * minutes, and can also echo them to Trace. The static constructor reads the directory, file
 * prefix and split length from appSettings once. The open StreamWriter is static, so all instances
 * share one file and serialize on a lock of typeof(FileMonitoring). Every write first calls
 * CheckFileValidity, which opens the file for the period containing the write time.
 * BaseMonitoring's queue thread delivers records to TraceItem, while FileTraceListener calls Write
 * and WriteLine directly.
 */
using System;
using System.IO;
using System.Reflection;
using System.Configuration;

using System.Diagnostics;

namespace ZalriRex.Tools.Diagnostics
{
	/// <summary>
	/// Summary description for FileMonitoring.
	/// </summary>
	public class FileMonitoring: BaseMonitoring
	{
 		private static string m_LogPath;
        private static string m_LogPrefix;
        private static int m_LogSplitMinutes = 24 * 60;
        private static StreamWriter m_LogStream = null;
        /// <summary>
        /// Starts at 0, which never equals a present-day period number, so the first write opens a
        /// file.
        /// </summary>
        private static int m_LogLastSplit = 0;

        static FileMonitoring()
        {
            try
            {
                m_LogPath = ConfigurationManager.AppSettings["FileMonitoringPath"];

                // With no FileMonitoringPath setting, the entry assembly's directory is used. If
                // that lookup throws, the path ends up empty and files are created relative to the
                // current directory.
                if (string.IsNullOrEmpty(m_LogPath))
                    m_LogPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

            }
            catch { }
            if (m_LogPath == null)
                m_LogPath = string.Empty;

            try
            {
                m_LogPrefix = ConfigurationManager.AppSettings["FileMonitoringPrefix"];
            }
            catch { }
            if (m_LogPrefix == null)
                m_LogPrefix = string.Empty;

            try
            {
                // in minutes
                int tmp;
                // A non-numeric, zero or negative value keeps the default of one day (1440
                // minutes). A zero would otherwise divide by zero in CheckFileValidity.
                if (int.TryParse(ConfigurationManager.AppSettings["FileMonitoringDuration"], out tmp) && tmp > 0)
                    m_LogSplitMinutes = tmp;
            }
            catch { }
        }

        private bool m_LogTraceToo = true;
        private bool m_AutoFlush = true;

        public FileMonitoring()
        {
            try
            {
                bool tmp;
                if (bool.TryParse(ConfigurationManager.AppSettings["FileMonitoringTrace"], out tmp))
                    m_LogTraceToo = tmp;
            }
            catch { }
        }

        public FileMonitoring(bool traceToo, bool autoFlush)
        {
            m_LogTraceToo = traceToo;
            m_AutoFlush = autoFlush;
        }

        /// <summary>
        /// Numbers each period as whole minutes since DateTime's zero tick, divided by the split
        /// length. With 60-minute splits, a write at 14:37 falls in the period starting at 14:00,
        /// so the file is named prefix + yyyyMMdd-1400.log; with the default one-day length, names
        /// end in 0000. The check is repeated inside the lock so only one thread swaps the file. If
        /// opening fails, the stream stays null but the period is still recorded, so file writes
        /// are skipped until the next period.
        /// </summary>
        protected void CheckFileValidity(DateTime timeRef)
        {
            int minTime = (int)(timeRef.Ticks / TimeSpan.TicksPerMinute);
            int splitTime = minTime / m_LogSplitMinutes;
            if (splitTime != m_LogLastSplit)
            {
                lock (typeof(FileMonitoring))
                {
                    if (splitTime != m_LogLastSplit)
                    {
                        DateTime splitMinTime = new DateTime((long)splitTime * m_LogSplitMinutes * TimeSpan.TicksPerMinute);
                        if (m_LogStream != null)
                        {
                            m_LogStream.Close();
                            m_LogStream = null;
                        }
                        try
                        {
                            m_LogStream = new StreamWriter(File.Open(Path.Combine(m_LogPath, m_LogPrefix +
                                splitMinTime.ToString("yyyyMMdd-HHmm") + ".log"),
                                FileMode.Append, FileAccess.Write, FileShare.Read));
                            // Because the stream is shared, AutoFlush comes from whichever
                            // instance opened the file.
                            m_LogStream.AutoFlush = m_AutoFlush;
                        }
                        catch
                        { }
                        m_LogLastSplit = splitTime;
                    }
                }
            }
        }

        internal void Write(DateTime timeRef, string text)
        {
            CheckFileValidity(timeRef);
            lock (typeof(FileMonitoring))
            {
                if (m_LogStream != null)
                {
                    m_LogStream.Write(text);
                }
            }
            if (m_LogTraceToo)
            {
                Trace.Write(text);
            }
        }

        internal void WriteLine(DateTime timeRef, string text)
        {
            CheckFileValidity(timeRef);
            lock (typeof(FileMonitoring))
            {
                if (m_LogStream != null)
                {
                    m_LogStream.WriteLine(text);
                }
            }
            if (m_LogTraceToo)
            {
                Trace.WriteLine(text);
            }
        }

        internal void Flush()
        {
            try
            {
                if (m_LogStream != null)
                    m_LogStream.Flush();
            }
            catch { }
        }

        /// <summary>
        /// Alerts are written only while LogAlerts is true. The format arguments are time, thread
        /// id, context and text in that order, which differs from their LogData slot order.
        /// </summary>
        protected override void TraceItem(object[] logData)
        {
            if ((((bool)logData[LogData.IsAlert]) == false) || this.LogAlerts)
            {
                DateTime timeRef = (DateTime)logData[LogData.Time];
                string text = string.Format(m_LogFormat, logData[LogData.Time], logData[LogData.ThreadID],
                    logData[LogData.ContextString], logData[LogData.Text]);
                WriteLine(timeRef, text);
            }
        }
	}
}
