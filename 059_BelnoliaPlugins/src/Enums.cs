namespace Belnolia.Plugins
{
    /// <summary>
    /// What a bucket of the plan holds (its name in the plan is the lower-case member): the configuration,
    /// the live state, or a history of periods.
    /// </summary>
    public enum BucketRole
    {
        Config,
        Realtime,
        History
    }

    /// <summary>
    /// Where a field is written: both the realtime and history buckets (a string field's default), or one.
    /// </summary>
    public enum FieldScope
    {
        Both,
        RealtimeOnly,
        HistoryOnly
    }

    /// <summary>
    /// How a history period sums a field up: its last value only; last, minimum, maximum and average; last
    /// and the increase over the period; or last and the seconds it was true.
    /// </summary>
    public enum FieldTreatment
    {
        LastOnly,
        Aggregated,
        Cumulative,
        Flag
    }

    /// <summary>
    /// The line-protocol type a field is written as.
    /// </summary>
    public enum FieldType
    {
        Integer,
        Float,
        Boolean,
        String
    }
}
