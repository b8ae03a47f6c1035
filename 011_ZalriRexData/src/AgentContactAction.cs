namespace ZalriRex.Data
{
    /// <summary>
    /// The numbers are given explicitly, so existing members must keep their values.
    /// </summary>
    public enum AgentContactAction
    {
        Undefined = 0,
        Dialing = 1,
        OnLine = 2,
        OnHold = 3,
        WrapUp = 4,
        End = 5,
        ScriptPopUp = 6,
        Preview = 7,
        Monitoring = 8,
        AgentWaiting = 9,
        ContactActive = 10,
    }

}
