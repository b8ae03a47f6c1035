using System;
using System.Diagnostics;

namespace ZalriRex.ApplicationServer.Diagnostics
{
    /// <summary>
    /// The server's default monitoring: writes each item to System.Diagnostics.Trace, so the
    /// trace listeners of CrAppServer.exe.config decide where it goes.
    /// </summary>
    public class TraceMonitoring : BaseMonitoring
    {
        public TraceMonitoring()
        {
        }

        protected override void TraceItem(object[] logData)
        {
            // Non-alert items always go out. Alerts go out only while LogAlerts is true.
            if (!(bool)logData[LogData.IsAlert] || this.LogAlerts)
            {
                Trace.WriteLine(string.Format(m_LogFormat, logData[LogData.Time], logData[LogData.ThreadID],
                    logData[LogData.ContextString], logData[LogData.Text]));
            }
        }
    }
}
