using System;

namespace ZalriRex.ApplicationServer.Diagnostics
{
    /// <summary>
    /// Log and alert sink shared by the server and its add-ons (AppDomain data "Monitoring").
    /// Items pass when their level shares a flag with LogLevel (AlertLevel for alerts); a context
    /// names the part that logs, and EnterLock/LeaveLock hold a thread's items back so they are
    /// written together.
    /// </summary>
    public interface IMonitoring
    {
        MonitoringLevel LogLevel { get; set; }
        MonitoringLevel AlertLevel { get; }
        bool LogAlerts { get; }

        void Log(string text);
        void Log(string text, MonitoringLevel level);
        void Log(string text, string context);
        void Log(string text, string context, MonitoringLevel level);
        void Log(object item);
        void Log(object item, MonitoringLevel level);
        void Log(object item, string context);
        void Log(object item, string context, MonitoringLevel level);
        void Log(byte[] data);
        void Log(byte[] data, MonitoringLevel level);
        void Log(byte[] data, string context);
        void Log(byte[] data, string context, MonitoringLevel level);
        void Log(Exception item);
        void Log(Exception item, MonitoringLevel level);
        void Log(Exception item, string context);
        void Log(Exception item, string context, MonitoringLevel level);

        void Alert(string text);
        void Alert(string text, MonitoringLevel level);
        void Alert(string text, string context);
        void Alert(string text, string context, MonitoringLevel level);
        void Alert(object item);
        void Alert(object item, MonitoringLevel level);
        void Alert(object item, string context);
        void Alert(object item, string context, MonitoringLevel level);
        void Alert(byte[] data);
        void Alert(byte[] data, MonitoringLevel level);
        void Alert(byte[] data, string context);
        void Alert(byte[] data, string context, MonitoringLevel level);
        void Alert(Exception item);
        void Alert(Exception item, MonitoringLevel level);
        void Alert(Exception item, string context);
        void Alert(Exception item, string context, MonitoringLevel level);

        void EnterContext(string context);
        void LeaveContext();
        string[] Context { get; }
        string ContextString { get; }

        int EnterLock();
        int EnterLock(string context);
        int LeaveLock();
    }
}
