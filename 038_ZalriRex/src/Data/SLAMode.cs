namespace ZalriRex.Data
{
    /// <summary>The service level mode of an inbound activity (InboundActivity.SlaMode); None checks no SLA.</summary>
    public enum SLAMode
    {
        None = 0,
    }
}
