namespace ZalriRex
{
    /// <summary>
    /// How often an information (estimated waiting time, position in queue) is given to a waiting
    /// caller. Stored as an int related to EnumFrequency.Id (Resources "Frequency..."); NoShow and
    /// Initial are the call handler's spellings of Never and Once.
    /// </summary>
    public enum Frequency
    {
        Never = 0,
        NoShow = Never,
        Once = 1,
        Initial = Once,
        WhenChanged = 2,
        Continuously = 3,
    }
}
