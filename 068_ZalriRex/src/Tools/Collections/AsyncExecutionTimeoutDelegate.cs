namespace ZalriRex.Tools.Collections
{
    /// <summary>
    /// Called by AsyncExecutionPool with the state given to Add when the call was not completed in
    /// time.
    /// </summary>
    public delegate void AsyncExecutionTimeoutDelegate(object state);
}
