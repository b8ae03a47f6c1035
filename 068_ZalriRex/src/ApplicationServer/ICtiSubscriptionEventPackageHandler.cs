/*
 * Base contract for subscription handlers, exposing only the name of their event package.
 */
namespace ZalriRex.ApplicationServer
{
    public interface ICtiSubscriptionEventPackageHandler
    {
        string EventPackageName { get; }
    }
}
