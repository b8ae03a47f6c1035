using System;
using System.Collections.Generic;
using System.Text;

namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// Session shared by the requests of one client of an application: a bag of named values and
    /// a queue of numbered events, handed out to the pending event request (long poll) or into
    /// a text buffer. While LockEvents is held, events are queued only.
    /// </summary>
    public interface IHttpSession : IDictionary<string, object>, IDisposable
    {
        object SessionMaster { get; }
        string SessionGroup { get; }
        string SessionID { get; }
        TimeSpan Timeout { get; set; }
        DateTime LastRequestTime { get; set; }
        int MaxEventsListLength { get; set; }
        bool IsNewSession { get; set; }
        HttpSessionEventFormat SessionEventFormat { get; set; }

        event SessionEventDelegate SessionClosed;

        void RefreshTimeout();

        void AddEvent(IHttpSessionEvent sessionEvent);
        IHttpRequest EventRequest { get; }
        void ClearEventRequest();
        void SetEventRequest(IHttpRequest request, ulong lastKnownSequence, EventRequestHandler handler);

        int LockEvents();
        void ClearEvents();
        int ReleaseEvents();
        int ReleaseEvents(HttpSessionEventFormat sbFormat, StringBuilder sb);
    }

    /// <summary>
    /// Session notification, such as IHttpSession.SessionClosed.
    /// </summary>
    public delegate void SessionEventDelegate(IHttpSession session);
}
