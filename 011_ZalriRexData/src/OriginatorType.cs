namespace ZalriRex.Data
{
    /// <summary>
    /// What originated an overflow or a qualification. User is the agent of a script.
    /// </summary>
    public enum OriginatorType
    {
        Activity,
        Queue,
        Agent,
        User = Agent,
    }
}
