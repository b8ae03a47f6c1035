/*
 * Tells the application server which admin HTTP application type to use, and builds instances of
 * it.
 */
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Configuration;
using System;

namespace Belnolia.Applications
{
    public class AdminAppTypeFactory : IApplicationServerTypeFactory
    {
        public Type GetRealType()
        {
            return typeof(CrAdminHttpApplication);
        }
        public object CreateInstance(object[] activationData)
        {
            // Indexes 0 and 1 must exist, and an element of the wrong type arrives as null.
            return new CrAdminHttpApplication(activationData[0] as IDomain, activationData[1] as HttpDomainSettings);
        }
    }
}
