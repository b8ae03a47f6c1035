using ZalriRex.Admin;
using ZalriRex.ApplicationServer.Diagnostics;

namespace ZalriRex.Statistics
{
    public abstract partial class StateMachine
    {
        /// <summary>The admin configuration, as the handlers spell it.</summary>
        internal AdminAccess ab { get { return m_AdminAccess; } }

        protected void MonitoringLog(string text)
        {
            MonitoringLog(text, MonitoringLevel.Information);
        }
    }
}
