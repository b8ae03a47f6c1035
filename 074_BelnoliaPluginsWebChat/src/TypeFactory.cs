/*
 * Maps the web chat app to HttpApplication, returning a new instance per CreateInstance call and
 * ignoring activation data.
 */
using System;
using ZalriRex.ApplicationServer;

namespace Belnolia.Plugins.WebChat
{
    public class TypeFactory : IApplicationServerTypeFactory
    {
        public Type GetRealType()
        {
            return typeof(HttpApplication);
        }

        public object CreateInstance(object[] activationData)
        {
            return new HttpApplication();
        }
    }
}
