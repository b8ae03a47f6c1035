using System;
using System.Collections.Generic;
using ZalriRex.Admin;

namespace A
{
    /// <summary>
    /// The context of one request of the agenda pages (CK.agendaManagerInfo): the request's commands and the
    /// selection it asks for, the appointments context and member shown, and the user.
    /// </summary>
    class AgendaManagerInfo
    {
        internal class SystemInfo
        {
            public SortedDictionary<string, string> UrlCommands = new SortedDictionary<string, string>();
            public string[] AppointmentIds = new string[0];
            public bool FilterOnDate;
            public DateTime SelectionFromDate = DateTime.Today;
            public DateTime SelectionToDate = DateTime.Today.AddDays(1);
            public string BaseLocation = string.Empty;
            public string CurrentLocation = string.Empty;
            public string Title = "Agenda";
        }

        internal class UserInfo
        {
            public string Name = string.Empty;
            public bool IsAdmin;
        }

        public SystemInfo System = new SystemInfo();
        public UserInfo User = new UserInfo();
        public AppointmentsContext Context;
        public AppointmentsMember Member;
    }

    /// <summary>The format of the dates of the agenda's HTTP headers (RFC 1123).</summary>
    static class DebugInfo
    {
        public const string DateFormat = "r";
    }

    /// <summary>
    /// The application whose database the monitoring views of the agenda read (its service id and
    /// the setting holding its connection): the admin application.
    /// </summary>
    static class ApplicationSettings
    {
        public const string SERVICE_ID = "admin";
        public const string SETTING_DBSESSION = "connection";
    }
}
