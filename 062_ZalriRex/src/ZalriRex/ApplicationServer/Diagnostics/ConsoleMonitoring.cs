using System;

namespace ZalriRex.ApplicationServer.Diagnostics
{

  /// <summary>
  /// Writes monitoring output to the console.
  /// </summary>
  public class ConsoleMonitoring : BaseMonitoring
  {

    /// <summary>
    /// Initializes a new instance of the <see cref="ConsoleMonitoring"/> class.
    /// </summary>
    public ConsoleMonitoring()
    {
    }

    protected override void TraceItem(object[] logData)
    {
      // Non-alert items always print. Alerts print only while LogAlerts is true.
      if (!(bool)logData[LogData.IsAlert] || this.LogAlerts)
      {
        // Arguments follow the {0}–{3} order of m_LogFormat: time, thread id, context, text.
        Console.WriteLine(
          string.Format(
          m_LogFormat,
          logData[LogData.Time],
          logData[LogData.ThreadID],
          logData[LogData.ContextString],
          logData[LogData.Text]
          )
          );
      }
    }

  }
}
