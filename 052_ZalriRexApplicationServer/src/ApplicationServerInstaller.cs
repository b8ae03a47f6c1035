using System.ComponentModel;
using System.Configuration.Install;
using static ZalriRex.ApplicationServer.Diagnostics.PerformanceCounters;

namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// Renaming is excluded for this class, because installer tools locate it by reflection through
    /// RunInstaller.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true, Feature = "renaming")]
    [RunInstaller(true)]
    public class ApplicationServerInstaller : Installer
    {
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Adds the counter installers in one place, so installing or uninstalling this assembly
        /// registers or removes every performance counter category listed here.
        /// </summary>
        public ApplicationServerInstaller()
        {
            // This call is required by the Designer.
            InitializeComponent();

            // Add initialization code after the call to InitializeComponent
            Installers.Add(CommonCounters.Installer);
            Installers.Add(UdpCounters.Installer);
            Installers.Add(ChannelCounters.Installer);
            Installers.Add(AsyncChannelCounters.Installer);
            Installers.Add(ReportingCounters.Installer);
            Installers.Add(AcdCounters.Installer);
            Installers.Add(AcdWaitingCounters.Installer);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components is always null here because InitializeComponent adds nothing, so only the
            // base dispose runs.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
        }
    }
}
