namespace ZalriRex.ApplicationServer
{
    public abstract class BaseApplication2<T> : BaseApplication2
        where T : HttpApplicationCommonSettings
    {
        /// <summary>
        /// The application's plug-in settings: those of its definition (the plug-in's settings, or those
        /// HttpApplicationSettings makes from the application's element); null before Load.
        /// </summary>
        public T PluginSettings
        {
            get { return m_AppDefinition == null ? null : m_AppDefinition.PluginSettings as T; }
        }

        /// <summary>
        /// Typed settings-change hook; the default does nothing.
        /// </summary>
        public virtual void PluginSettingsChanged(T oldValue, T newValue)
        {
        }

        internal override void InternalPluginSettingsChanged(HttpApplicationCommonSettings oldValue, HttpApplicationCommonSettings newvalue)
        {
            PluginSettingsChanged(oldValue as T, newvalue as T);
        }
    }
}
