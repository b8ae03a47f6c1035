/*
 * Installs the asynchronous channel performance counters as a versioned automatic update step. The
 * install's saved state is kept in a per-instance dictionary, so Commit and Rollback can pass back
 * what Install recorded. A static field marks the one instance whose Update installed, and only
 * that instance commits or rolls back.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Install;
using Belnolia.Install;

namespace ZalriRex.ApplicationServer.AutoUpdate
{
    using PerfmonCounters = ApplicationServer.Diagnostics.PerformanceCounters;
    

    [AutomaticUpdate("1.20.4.26")]
    public class UpdatePerfCounters : IUpdater
    {
        Installer PerfInstaller = PerfmonCounters.AsyncChannelCounters.Installer;
        /// <summary>
        /// The same dictionary must reach Install, Commit and Rollback, so that each later call
        /// sees the state the install recorded.
        /// </summary>
        Dictionary<string, object> PerfInstallerState = new Dictionary<string, object>();

        #region Perf moved to CRAppServerSettings

        #region IUpdater Members

        public void Commit(UpdateContext context, Version originalVersion, Version newVersion)
        {
            // Equals is not overridden, so this is a reference check: it is true only for the
            // instance whose Update set ValidInstance.
            if (Equals(UpdatePerfCounters.ValidInstance))
            {
                PerfInstaller.Commit(PerfInstallerState);
            }
        }

        public bool Prepare(UpdateContext context, Version originalVersion, Version newVersion)
        {
            PerfInstaller.Context = new InstallContext();
            return true;
        }

        public void Rollback(UpdateContext context, Version originalVersion, Version newVersion)
        {
            if (Equals(UpdatePerfCounters.ValidInstance))
            {
                PerfInstaller.Rollback(PerfInstallerState);
            }
        }

        /// <summary>
        /// This stays null until an Install succeeds. After that, Update on any instance skips
        /// installing.
        /// </summary>
        private static UpdatePerfCounters ValidInstance = null;

        public bool Update(UpdateContext context, Version originalVersion, Version newVersion)
        {
            try
            {
                if (ValidInstance == null)
                {
                    PerfInstaller.Install(PerfInstallerState);
                    ValidInstance = this;
                }
            }
            catch (Exception ex)
            {
                // On failure ValidInstance stays null, so a later Update can try again, and the
                // false return reports the failure to the caller.
                Console.WriteLine();
                Console.WriteLine(ex.ToString());
                Console.WriteLine();
                return false;
            }
            return true;
        }

        #endregion
        #endregion
    }
}
