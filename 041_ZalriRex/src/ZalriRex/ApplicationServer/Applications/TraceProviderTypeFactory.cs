using System;

namespace ZalriRex.ApplicationServer.Applications
{
    /// <summary>
    /// Registers TraceProvider with the server's type system under "Trace".
    /// </summary>
    public class TraceProviderTypeFactory : IApplicationServerTypeFactory
    {
        public TraceProviderTypeFactory()
        {
        }

        #region IApplicationServerTypeFactory Members

        public Type GetRealType()
        {
            return typeof(TraceProvider);
        }

        public object CreateInstance(object[] activationData)
        {
            return new TraceProvider(activationData[0] as IDomain, activationData[1] as Configuration.HttpDomainSettings);
        }

        #endregion
    }
}
