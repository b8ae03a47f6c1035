using System;
using System.Resources;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Configuration;
using System.Xml.Serialization;

namespace Belnolia.Applications
{
#if false // Repeats the ChatAppTypeFactory of BelnoliaChatServer.cs; kept out of the build.
    public class ChatAppTypeFactory : ZalriRex.ApplicationServer.IApplicationServerTypeFactory3
    {
        public ChatAppTypeFactory()
        {
        }

        public Type GetRealType()
        {
            return typeof(ChatApp);
        }

        public object CreateInstance(object[] activationData)
        {
            // Expects the domain first, then its web settings; a wrongly typed item arrives as
            // null, and fewer than two items throws.
            return new ChatApp(activationData[0] as IDomain, activationData[1] as HttpDomainSettings);
        }

        public void OnRegister()
        {
        }

        public void OnUnregister()
        {
        }

        public bool MustPreload
        {
            // Asks the server to load the chat app at start.
            get { return true; }
        }

        public bool MustShareHandler
        {
            get { return false; }
        }
    }
#endif
}
