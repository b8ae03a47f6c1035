/*
 * Replaces the asynchronous channel performance counters with the SIP instance counters during an
 * automatic update, logging each step through Trace. Update uninstalls the old counters, ignoring
 * any failure there, then installs the new ones into a saved-state dictionary. Commit and Rollback
 * later hand that same dictionary back to the same installer. Commit, Rollback and Update each
 * catch and trace their own exceptions, so none of them throws into the wider update.
 */
using System;
using System.Collections.Generic;
using Belnolia.Install;
using System.Diagnostics;

namespace ZalriRex.ApplicationServer.AutoUpdate
{
    using PerfmonCounters = ApplicationServer.Diagnostics.PerformanceCounters;

    [AutomaticUpdate("1.20.4.26")]
    public class UpdaterZenbeTix_1_20_2_16 : IUpdater
    {
        /// <summary>
        /// Prefixes the message with the class name and writes it to the console, and also to the
        /// update log when the context has one.
        /// </summary>
        private void Trace(UpdateContext context, string str)
        {
            const string format = "UpdaterZenbeTix_1_20_2_16: {0}";

            string msg = String.Format(format, str);
            Console.WriteLine(msg);

            if (context.Log != null)
                context.Log.WriteLine(msg);
        }


        PerformanceCounterInstaller PerfInstaller = PerfmonCounters.SipInstanceCounters.Installer;
        Dictionary<string, object> PerfInstallerState = new Dictionary<string, object>();

        #region IUpdater Members

        public void Commit(UpdateContext context, Version originalVersion, Version newVersion)
        {
            try
            {
                PerfInstaller.Commit(PerfInstallerState);
                Trace(context, String.Format("Performance counters installation commited"));
            }
            catch (Exception ex)
            {
                // The failure is only traced and not rethrown, so a commit error leaves the update
                // running.
                Trace(context, String.Format("Performance counters installation commit failed: {0}", ex.ToString()));
            }
        }

        public bool Prepare(UpdateContext context, Version originalVersion, Version newVersion)
        {
            // This is the only place the shown code gives PerfInstaller a context: a fresh one for
            // each Prepare call.
            PerfInstaller.Context = new System.Configuration.Install.InstallContext();
            return true;
        }

        public void Rollback(UpdateContext context, Version originalVersion, Version newVersion)
        {
            try
            {
                PerfInstaller.Rollback(PerfInstallerState);
                Trace(context, String.Format("Performance counters installation rolled back"));
            }
            catch (Exception ex)
            {
                Trace(context, String.Format("Performance counters installation rollback failed: {0}", ex.ToString()));
            }
        }

        public bool Update(UpdateContext context, Version originalVersion, Version newVersion)
        {
            try
            {
                System.Configuration.Install.Installer installer1;

                Trace(context, String.Format("Performance counters removal started"));
                try
                {
                    // The old counters are removed with their own context and a throwaway empty
                    // state, kept apart from PerfInstallerState. Any exception here is swallowed
                    // so the new install still runs.
                    installer1 = PerfmonCounters.AsyncChannelCounters.Installer;
                    installer1.Context = new System.Configuration.Install.InstallContext();
                    installer1.Uninstall(new Dictionary<string, object>());
                }
                catch { }


                Trace(context, String.Format("Performance counters installation started"));
                PerfInstaller.Install(PerfInstallerState);
            }
            catch (Exception ex)
            {
                Trace(context, String.Format("Performance counters update failed: {0}", ex.ToString()));
            }

            // Returns true even when the install threw and was only traced, so this step never
            // reports failure to its caller.
            return true;
        }

        #endregion
    }

}
