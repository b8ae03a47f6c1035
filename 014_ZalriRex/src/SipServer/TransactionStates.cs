namespace ZalriRex.SipServer
{
    /// <summary>States of an INVITE client transaction (RFC 3261 17.1.1).</summary>
    public enum ClientInviteTransactionState
    {
        None,
        Calling,
        Proceeding,
        Completed,
        Terminated
    }

    /// <summary>
    /// States of an INVITE server transaction (RFC 3261 17.2.1, with RFC 6026's Accepted). The
    /// transaction code spells the state it starts in and answers from both Start and Proceeding.
    /// </summary>
    public enum ServerInviteTransactionState
    {
        Start,
        Proceeding = Start,
        Completed,
        Confirmed,
        Accepted,
        Terminated
    }

    /// <summary>States of a non-INVITE client or server transaction (RFC 3261 17.1.2, 17.2.2).</summary>
    public enum NonInviteTransactionState
    {
        Trying,
        Proceeding,
        Completed,
        Terminated
    }

    /// <summary>Raised by the resource settings when a resource is added, changed or removed.</summary>
    public delegate void ResourceModifiedDelegate(ResourceSettings resource);
}
