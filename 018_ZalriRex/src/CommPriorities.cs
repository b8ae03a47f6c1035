namespace ZalriRex.Data
{
    /// <summary>The priority of a callback the call scripts ask of the dialer (@@DialerCallbackRequest).</summary>
    public enum CommPriorities
    {
        Scheduled = 0
    }
}
