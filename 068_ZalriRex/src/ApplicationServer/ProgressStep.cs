namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// How far a party's outgoing call has progressed before it is answered.
    /// </summary>
    public enum ProgressStep
    {
        None = 0,
        SeenEarly,
        RemoteEarlyMedia,
        SeenFinal,
    }
}
