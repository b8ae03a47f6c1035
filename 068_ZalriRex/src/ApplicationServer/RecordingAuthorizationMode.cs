namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// Whether a conversation may be recorded, and why recording stopped.
    /// </summary>
    public enum RecordingAuthorizationMode
    {
        None = 0,
        Allow = 1,
        Allowed = Allow,
        Deny = 2,
        Forbid = Deny,
        Forbidden = Deny,
        Suspend = 3,
        Suspended = Suspend,
        Cancelled = 4,
        ContactStop = 5,
        RecordRequested = 6,
        Targeted = 7,
        ToCustomer = 8,
        UserDisallowed = 9,
    }
}
