using ZalriRex.ApplicationServer.Diagnostics;

namespace ZalriRex.Statistics
{
    public abstract partial class StateMachine
    {
        protected void MonitoringLog(string text)
        {
            MonitoringLog(text, MonitoringLevel.Information);
        }
    }
}
