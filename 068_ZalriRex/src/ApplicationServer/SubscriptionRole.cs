namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// Side of a SUBSCRIBE/NOTIFY subscription the server plays.
    /// </summary>
    public enum SubscriptionRole
    {
        Subscriber = 0,
        Notifier = 1,
        /// <summary>The side that has subscribers and sends them NOTIFYs (the notifier).</summary>
        Subscribing = Notifier,
    }
}
