namespace ZalriRex.ApplicationServer
{
    public abstract class BaseApplication2<T> : BaseApplication2
        where T : HttpApplicationCommonSettings
    {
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
