using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using AppServer.Tests;
using Xunit;
using ZalriRex.Dialer;

namespace Dialer.Tests
{
    /// <summary>
    /// I3: the dialer's settings file (015 DialerSettings, the form of the shipped dialer.config)
    /// and the 1.20.2.9 updater step, run as the installer would by bin/UpdaterHost.exe (069's
    /// example) over a folder holding the server's configuration.
    /// </summary>
    public class SettingsTests : IDisposable
    {
        private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "dialer-update-" + Guid.NewGuid().ToString("N"));

        public SettingsTests()
        {
            Directory.CreateDirectory(m_Folder);
        }

        [Fact]
        public void I3_UpdaterStep_RewritesTheDecimalSeparatorsOfTheDialerSettings_WhichThenReadTheSameInEveryCulture()
        {
            // The shipped configuration, its dialer settings written with commas (as before 1.20.2.9).
            string bin = Path.Combine(ServerProcess.RepoRoot, "bin");
            foreach (string file in new[] { "CrAppServer.exe.config", "http.config" })
                File.Copy(Path.Combine(bin, file), Path.Combine(m_Folder, file));
            string settings = Path.Combine(m_Folder, "dialer.config");
            File.WriteAllText(settings, File.ReadAllText(Path.Combine(bin, "dialer.config"))
                .Replace("\"0.5\"", "\"0,5\"").Replace("\"5.0\"", "\"5,0\"").Replace("\"0.75\"", "\"0,75\"").Replace("\"-0.2\"", "\"-0,2\""));
            Assert.Contains("\"0,75\"", File.ReadAllText(settings));

            using (ServerProcess host = new ServerProcess("mono", "UpdaterHost.exe " + m_Folder + " 1.20.2.0 1.20.3.0 ZalriRex.Dialer.dll", bin))
            {
                Assert.True(host.WaitForExit(60000), host.Output);
                Assert.Contains("1.20.2.9 ZalriRex.Dialer.UpdaterDialerInterfaces_1_20_2_9: commit", host.Output);
                Assert.Contains("1 step(s) done", host.Output);
            }
            string updated = File.ReadAllText(settings);
            foreach (string value in new[] { "\"0.5\"", "\"5.0\"", "\"0.75\"", "\"-0.2\"" })
                Assert.Contains(value, updated);
            Assert.Contains("\"0,75\"", File.ReadAllText(Path.Combine(m_Folder, "backup", "dialer.config")));
            Assert.Contains("verifying decimal separator in IMInitialValue: updated to 0.75", File.ReadAllText(Path.Combine(m_Folder, "update.log")));

            // Read where the decimal separator is a comma, the values are those written.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-BE");
            try
            {
                DialerSettings dialer = new DialerSettings(settings, null, "dialer");
                Assert.Equal(0.75f, dialer.IMInitialValue);
                Assert.Equal(-0.2f, dialer.IMDecrementValue);
                Assert.Equal(5.0f, dialer.IMMaximumValue);
                Assert.Equal("RETRY_AT", dialer.BusyRule.Action);
                Assert.Equal(10, dialer.BusyRule.StartTime);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void Settings_ReadAgainOnlyWhenTheFileWasWritten()
        {
            string settings = Path.Combine(m_Folder, "dialer.config");
            File.WriteAllText(settings, "<configuration><appSettings><add key=\"Busy\" action=\"RETRY_AT\" startTime=\"10\" /></appSettings></configuration>");
            DateTime written = new DateTime(2026, 1, 1, 12, 0, 0);
            File.SetLastWriteTime(settings, written);
            DialerSettings dialer = new DialerSettings(settings, null, "dialer");
            Assert.Equal(10, dialer.BusyRule.StartTime);

            // The check comes every 30 seconds: past it, a file whose write time is the same is not
            // read again; one written since is.
            FieldInfo lastCheck = typeof(DialerSettings).GetField("m_LastCheck", BindingFlags.Instance | BindingFlags.NonPublic);
            File.WriteAllText(settings, "<configuration><appSettings><add key=\"Busy\" action=\"RETRY_AT\" startTime=\"20\" /></appSettings></configuration>");
            File.SetLastWriteTime(settings, written);
            lastCheck.SetValue(dialer, DateTime.MinValue);
            Assert.Equal(10, dialer.BusyRule.StartTime);
            File.SetLastWriteTime(settings, written.AddSeconds(5));
            lastCheck.SetValue(dialer, DateTime.MinValue);
            Assert.Equal(20, dialer.BusyRule.StartTime);
        }

        public void Dispose()
        {
            try { Directory.Delete(m_Folder, true); } catch { }
        }
    }
}
