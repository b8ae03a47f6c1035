/*
 * Type factory for BlackListProvider that reports its type, builds it from activation data and,
 * through MustPreload, asks to be preloaded.
 */
using System;

using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Diagnostics;

namespace ZalriRex.ApplicationServer.Applications
{
  public class BlackListProviderTypeFactory : IApplicationServerTypeFactory2
	{
    public BlackListProviderTypeFactory()
		{
		}

    #region IApplicationServerTypeFactory Members

    public Type GetRealType()
    {
      return typeof(BlackListProvider); 
    }

    public object CreateInstance(object[] activationData)
    {
      // Expects the domain at index 0 and the HTTP domain settings at index 1; an entry of another
      // type arrives as null.
      return new BlackListProvider(activationData[0] as IDomain, activationData[1] as Configuration.HttpDomainSettings);
    }

    public void OnRegister()
    {
    }
    public void OnUnregister()
    {
    }

    #endregion

    #region IApplicationServerTypeFactory2 Members

    public bool MustPreload
    {
      get {return true;}
    }

    #endregion
  }
}
