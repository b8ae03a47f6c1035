namespace ZalriRex.Dialer
{
    /// <summary>
    /// Why a dialer activity does not dial: not paused (0), paused by a supervisor or the admin,
    /// or closed by its planning.
    /// </summary>
    public enum PausedReason
    {
        None = 0,
        Paused = 1,
        Closed = 2,
    }
}
