using System;

namespace ZalriRex.AgendaServer
{
    /// <summary>The agenda pages' log, through the server's monitoring (the host's "Monitoring").</summary>
    public static class Tools
    {
        public enum LogType
        {
            Info,
            Error
        }

        public static void Log(string text, LogType type)
        {
            IMonitoring monitoring = AppDomain.CurrentDomain.GetData("Monitoring") as IMonitoring;
            if (monitoring != null)
                monitoring.Log(text, "Agenda", type == LogType.Error ? MonitoringLevel.Error : MonitoringLevel.Information);
        }
    }
}
