namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// A request received by the server (HTTP, or another line protocol built the same way),
    /// as the applications see it. Reject and Redirect answer it at once; an asynchronous
    /// request (a long poll) is answered later through its Response.
    /// </summary>
    public interface IHttpRequest : IHttpPacket2
    {
        IHttpResponse Response { get; }

        /// <summary>
        /// The authenticated user, null when the request carries none.
        /// </summary>
        IUserCredentials User { get; }

        /// <summary>
        /// Waits at most timeout milliseconds until the whole body is received; false when it
        /// was not.
        /// </summary>
        bool WaitForCompletion(int timeout);

        /// <summary>
        /// How long an event request (long poll) may wait for events; zero leaves it to the session.
        /// </summary>
        System.TimeSpan Timeout { get; set; }

        void Reject(int statusCode);
        void Reject(int statusCode, string body);
        void Redirect(string location);

        bool IsAsync { get; }
        bool IsEventRequest { get; }
        void SetAsync(bool eventRequest);
    }
}
