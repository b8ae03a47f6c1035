using System;
using System.Collections.Generic;
using System.Configuration.Install;

using Belnolia.Install;

using static ZalriRex.ApplicationServer.Diagnostics.PerformanceCounters;
using ZalriRex.Tools.Diagnostics;

namespace ZalriRex.ApplicationServer.AutoUpdate
{
    [AutomaticUpdateAttribute("1.20.4.8")]
    public class UpdatePerfCounters : IUpdater
    {
        private System.Configuration.Install.Installer PerfInstaller = HttpCounters.Installer;
        /// <summary>
        /// Install fills this with the state that Commit and Rollback need, so the same dictionary
        /// must reach all three calls.
        /// </summary>
        private Dictionary<string, object> PerfInstallerState = new Dictionary<string, object>();

        private System.Configuration.Install.Installer PerfUninstaller = HttpInstancesCounters.Installer;

        private Dictionary<string, object> PerfUninstallerState = new Dictionary<string, object>();

		/// <summary>
		/// Must stay above HttpInstancesCounters, because static fields initialize in textual order
		/// and moving it below would pass null. The empty list only names the category to remove.
		/// </summary>
		private static GlobalCounterInfo[] HttpInstancesCountersInfo = new GlobalCounterInfo[] { };
		public static CounterRegistration HttpInstancesCounters = new CounterRegistration(
			"ZalriRex HTTP Instances", "No help available", true,
			HttpInstancesCountersInfo
			);

        private static UpdatePerfCounters ValidInstance = null;

        public void Commit(UpdateContext context, Version originalVersion, Version newVersion)
        {
            // Only the instance whose Update ran the install commits. Any other instance, or one
            // whose install threw, does nothing here.
            if (this.Equals(ValidInstance))
            {
                // Commit the HTTP update install transaction
                PerfInstaller.Commit(PerfInstallerState);
                
                try
                {
                    PerfUninstaller.Commit(PerfUninstallerState);
                }
                catch
                {
                    // Ignore any exception, since we don't really cause any
                    // potential problem if these counters are now unknown
                }
            }
        }

        public bool Prepare(UpdateContext context, Version originalVersion, Version newVersion)
        {
            PerfInstaller.Context = new InstallContext();
            PerfUninstaller.Context = new InstallContext();

			return true;
        }

        public void Rollback(UpdateContext context, Version originalVersion, Version newVersion)
        {
            if (this.Equals(ValidInstance))
            {
                // Roll back the HTTP update install transaction
                PerfInstaller.Rollback(PerfInstallerState);
                
                try
                {
                    PerfUninstaller.Rollback(PerfUninstallerState);
                }
                catch
                {
                    // Ignore any exception, since we don't really cause any
                    // potential problem if these counters are still there and so not futher used.
                }
            }
        }

        public bool Update(UpdateContext context, Version originalVersion, Version newVersion)
        {
            try
            {
				if (ValidInstance == null)
				{
					// Create all Performance counters
                    PerfInstaller.Install(PerfInstallerState);

                    // This is set only after Install succeeds. If Install throws, it stays null,
                    // so a later instance retries and Commit and Rollback skip the installers.
                    ValidInstance = this;
					
					// Remove the old HTTP Server "global" counters
					try
					{
						PerfUninstaller.Uninstall(PerfUninstallerState);
					}
					catch
					{
						// Ignore any exception, since we don't really cause any
						// potential problem if these counters are still there and so not futher used.
					}
				}
			}
            catch (Exception e)
            {
                // Only Install can get here, since Uninstall failures are swallowed.
                Console.WriteLine();
                Console.WriteLine(e.ToString());
                Console.WriteLine();

                return false;
            }

            return true;
        }
    }
}
