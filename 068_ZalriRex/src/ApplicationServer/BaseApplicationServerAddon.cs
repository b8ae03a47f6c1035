/*
 * Adapts the add-on load call to a typed configuration. The four-argument OnLoad casts its extra
 * settings to T and records the runtime type name as the log category, then calls the derived
 * class's typed OnLoad.
 */
using System;
using ZalriRex.ApplicationServer.Diagnostics;

namespace ZalriRex.ApplicationServer
{
    public abstract class BaseApplicationServerAddon<T> : IApplicationServerAddOn3, IApplicationServerAddOn
        where T : class
    {
        static IMonitoring Monitoring = AppDomain.CurrentDomain.GetData("Monitoring") as IMonitoring;

        string m_AddonName = null;

        public abstract void OnLoad(IApplicationServer mainApplication, T config);

        public abstract void OnStart(IApplicationServer mainApplication);

        public abstract void OnStop(IApplicationServer mainApplication);

        protected void Log(string log)
        {
            Monitoring.Log(log, m_AddonName);
        }

        #region IApplicationServerAddOn3 Members

        public void OnLoad(IApplicationServer mainApplication, string[] args, string settings, object extraSettings)
        {
            // Null when extraSettings is null or not a T.
            T config = extraSettings as T;
            // Set before the typed OnLoad so that Log calls made inside it already carry the
            // add-on name.
            m_AddonName = this.GetType().Name;

            this.OnLoad(mainApplication, config);
        }

        /// <summary>
        /// Does nothing, so an add-on loaded this way keeps a null log category.
        /// </summary>
        public void OnLoad(IApplicationServer mainApplication, string[] args, string settings)
        {
        }

        #endregion

    }
}
