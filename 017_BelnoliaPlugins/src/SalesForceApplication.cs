using ZalriRex.ApplicationServer;

namespace Belnolia.Plugins
{
    /// <summary>
    /// The HTTP application of the SalesForce add-on (factory "SalesForce", no authentication). Its pages are
    /// not in the tree (the Salesforce softphone pages are served by the agent application, ClientApp), so it
    /// loads, logs under the add-on's context, and answers every request 404.
    /// </summary>
    public class SalesForceApplication : BaseApplication
    {
        public override bool Load(string appID, IApplicationDefinition appDefinition)
        {
            if (!base.Load(appID, appDefinition))
                return false;
            Monitoring.Log("Loaded " + appID + " (Salesforce REST API " + SalesForce.DefaultVersion + ")", SalesForce.LogContext);
            return true;
        }

        public override void ProcessRequest(IHttpRequest request)
        {
            request.Reject(404);
        }
    }
}
