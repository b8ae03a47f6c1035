/*
 * Base class for client applications that lazily takes a context-data accessor from the Domain
 * under the key "ContextDataAccessor" and caches it. The load and start hooks do nothing and
 * report success, and unload does nothing.
 */
using ZalriRex.ApplicationServer;
using ZalriRex.ContextData;
using System.Runtime.CompilerServices;


namespace Belnolia.Applications
{
    public abstract class ClientBaseApplication : BaseApplication
    {
        IContextDataAccessor m_ContextData;

        protected ClientBaseApplication() { }

        public bool BaseLoad(string appID, IApplicationDefinition appDefinition)
        {
            return true;
        }

        public bool BaseStart()
        {
            return true;
        }

        public void BaseUnload()
        {
        }

        protected IContextDataAccessor ContextData
        {
            get
            {
                // A failed lookup or cast leaves the field null, so the next access asks the
                // Domain again.
                if (m_ContextData == null)
                {
                    m_ContextData = Domain["ContextDataAccessor"] as IContextDataAccessor;
                }
                return m_ContextData;
            }
        }
    }
}
