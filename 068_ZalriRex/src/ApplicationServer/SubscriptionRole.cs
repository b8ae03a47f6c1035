namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// Side of a SUBSCRIBE/NOTIFY subscription the server plays.
    /// </summary>
    public enum SubscriptionRole
    {
        Subscriber = 0,
        Subscribing = Subscriber,
        Notifier = 1,
    }
}
