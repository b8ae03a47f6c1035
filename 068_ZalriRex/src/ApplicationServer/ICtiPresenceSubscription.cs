/*
 * A presence handler whose State and AgentId can be read and written, while User and Station are
 * read-only.
 */
namespace ZalriRex.ApplicationServer
{
    public interface ICtiPresenceSubscription : ICtiSubscriptionEventPackageHandler
    {
        string State {
            set;
            get;
        }

        string User {
            
            get;
        }
        string Station {
            
            get;
        }
        string AgentId {
            set;
            get;
        }
    }
}
