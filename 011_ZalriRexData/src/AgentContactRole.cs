namespace ZalriRex.Data
{
    /// <summary>
    /// The numbers are given explicitly, so existing members must keep their values.
    /// </summary>
    public enum AgentContactRole
    {
        Undefined = 0,
        Control = 1,
        Consult = 2,
        Monitoring = 3,
    }

}
