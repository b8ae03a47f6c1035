/*
 * Supplies the application server with a new SalesForceApplication per CreateInstance call and
 * reports that type through GetRealType, declaring no preloading, no authentication and no shared
 * handler.
 */
using ZalriRex;
using ZalriRex.ApplicationServer;
using System;

namespace Belnolia.Plugins
{
  public class SalesForceTypeFactory : IApplicationServerTypeFactory4, IApplicationServerTypeFactory3, IApplicationServerTypeFactory2, IApplicationServerTypeFactory
  {
    public bool MustPreload => false;

    public AuthenticationMode? MustAuthenticate => AuthenticationMode.None;

    public bool MustShareHandler => false;

    /// <summary>
    /// activationData is ignored; each call builds a separate instance.
    /// </summary>
    public object CreateInstance(object[] activationData)
    {
      return new SalesForceApplication();
    }

    public Type GetRealType()
    {
      return typeof(SalesForceApplication);
    }

    public void OnRegister()
    {
    }

    public void OnUnregister()
    {
    }
  }
}
