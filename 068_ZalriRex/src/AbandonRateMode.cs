namespace ZalriRex
{
    /// <summary>
    /// Which dials count when the dialer computes an outbound activity's abandon rate
    /// (EnumOutboundAbandonRateModes, Resources "AbandonRateMode...").
    /// </summary>
    public enum AbandonRateMode
    {
        Standard = 0,
        AnsweringMachineIncluded = 1,
        EveryDialedIncluded = 2,
    }
}
