namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// Call state of a party.
    /// </summary>
    public enum PartyState
    {
        Unknown = 0,
        None = Unknown,
        Idle,
        Dialing,
        Attempting = Dialing,
        Ringing,
        Alerting = Ringing,
        Queuing,
        Waiting,
        Announcing,
        Connected,
        Active = Connected,
        Secure,
        Held,
        Disconnected,
        Released = Disconnected,
    }
}
