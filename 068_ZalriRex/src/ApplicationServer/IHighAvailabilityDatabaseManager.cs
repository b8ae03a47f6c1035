/*
 * Manages database log shipping between a primary and a secondary server. The settings call takes
 * both servers' names, connection strings, local paths and network paths. Shipping is then set up
 * or removed per database, and Failover takes no arguments.
 */
namespace ZalriRex.ApplicationServer
{
    public interface IHighAvailabilityDatabaseManager
    {
        void LogShippingSettings(string primaryServer, string secondaryServer, string primaryCS, string secondaryCS, string primaryLocalPath, string secondaryLocalPath, string primaryNetworkPath, string secondaryNetworkPath);
        void SetupLogShipping(string database);
        void RemoveLogShipping(string database);
        void Failover();
    }
}
