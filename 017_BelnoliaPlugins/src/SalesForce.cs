/*
 * Registers a factory under the name "SalesForce" on load and holds one static HttpClient, created
 * by OnStart and disposed by OnStop, so the property is null outside that span.
 */
using ZalriRex.ApplicationServer;
using System.Net.Http;

namespace Belnolia.Plugins
{
  public class SalesForce : IApplicationServerAddOn
  {
    public static readonly string LogContext = "SalesForcePlugin";
    public static string DefaultVersion = "52.0";
    public static HttpClient HttpClient { get; private set; }

    public void OnLoad(IApplicationServer mainApplication, string[] args, string settings)
    {
      mainApplication.RegisterTypeFactory("SalesForce", new SalesForceTypeFactory());
    }

    public void OnStart(IApplicationServer mainApplication)
    {
      if (HttpClient == null)
      {
        HttpClient = new HttpClient();
      }
    }

    public void OnStop(IApplicationServer mainApplication)
    {
      if (HttpClient != null)
      {
        HttpClient.Dispose();
        // Clearing it lets a later OnStart build a new client rather than keep the disposed one.
        HttpClient = null;
      }
    }
  }
}
