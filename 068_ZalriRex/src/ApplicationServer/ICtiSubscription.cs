/*
 * A subscription identified by a key and a role, carrying its event package handler, that can be
 * notified or terminated.
 */
namespace ZalriRex.ApplicationServer
{
    public interface ICtiSubscription
    {
        void Terminate();

        void Notify();

        SubscriptionRole Role { get; }

        string Key { get; }

        ICtiSubscriptionEventPackageHandler EventPackageHandler { get; }
    }
}
