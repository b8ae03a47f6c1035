namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// Direction of a party's call as seen by the server.
    /// </summary>
    public enum PartyDirection
    {
        Unknown = 0,
        Inbound = 1,
        In = Inbound,
        PartyDirection_Inbound = Inbound,
        Outbound = 2,
    }
}
