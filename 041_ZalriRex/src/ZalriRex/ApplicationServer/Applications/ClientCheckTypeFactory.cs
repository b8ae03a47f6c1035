/*
 * Exposes ClientCheck as the application server's real type and builds a new ClientCheck on every
 * CreateInstance call, ignoring the activation data.
 */
using System;

namespace ZalriRex.ApplicationServer.Applications
{
    public class ClientCheckTypeFactory : IApplicationServerTypeFactory
    {
        #region IApplicationServerTypeFactory Members

        public Type GetRealType()
        {
            return typeof(ClientCheck);
        }

        public object CreateInstance(object[] activationData)
        {
            return new ClientCheck();
        }

        #endregion
    }
}
