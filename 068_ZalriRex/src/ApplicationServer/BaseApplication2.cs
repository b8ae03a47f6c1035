/*
 * Keeps the full application definition once Load succeeds and logs under the application ID. It
 * also gives the typed subclass a no-op hook to override for relaying plug-in settings changes.
 */
namespace ZalriRex.ApplicationServer
{
    public abstract class BaseApplication2 : BaseApplication
    {
        protected IApplicationDefinition m_AppDefinition;

        protected void Log(string log)
        {
            BaseApplication.Monitoring.Log(log, m_AppID);
        }

        public override bool Load(string appID, IApplicationDefinition appDefinition)
        {
            // The definition is stored only if the base Load succeeds; otherwise it stays null.
            if (base.Load(appID, appDefinition))
            {
                m_AppDefinition = appDefinition;

                return true;
            }
            return false;
        }

        internal virtual void InternalPluginSettingsChanged(HttpApplicationCommonSettings oldValue, HttpApplicationCommonSettings newvalue)
        {

        }
    }
}
