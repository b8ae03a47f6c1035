using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using AppServer.Tests;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// bin/BelnoliaSecurity.exe run under Mono as a user runs it, with a key store of its own (HOME)
    /// and a working folder of its own.
    /// </summary>
    public sealed class KeyToolTests : IDisposable
    {
        private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "keytool-" + Guid.NewGuid().ToString("N"));

        public KeyToolTests()
        {
            Directory.CreateDirectory(m_Folder);
        }

        private string Run(string arguments, out int exitCode)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(ServerProcess.RepoRoot, "bin", "BelnoliaSecurity.exe") + "\" " + arguments);
            info.WorkingDirectory = m_Folder;
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            info.EnvironmentVariables["HOME"] = m_Folder;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(info))
            {
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                exitCode = process.ExitCode;
                return output;
            }
        }

        private string Run(string arguments)
        {
            int exitCode;
            string output = Run(arguments, out exitCode);
            Assert.True(exitCode == 0, output);
            return output;
        }

        private string KeyId()
        {
            Match id = Regex.Match(Run("-d test status"), "Key ID: +(\\S+)");
            return id.Success ? id.Groups[1].Value : null;
        }

        /// <summary>
        /// J3: init makes the domain's key, export writes it (with -p its private part), delete
        /// removes it and import brings the exported key back.
        /// </summary>
        [Fact]
        public void InitExportDeleteImport_BringBackTheSameKey()
        {
            Assert.Contains("No security context found for the test domain", Run("-d test status"));
            Assert.Contains("provider Belnolia.Domain.test initialized", Run("-d test init"));
            string id = KeyId();
            Assert.NotNull(id);

            Run("-d test -p export");
            Assert.True(File.Exists(Path.Combine(m_Folder, "test.keys")));
            Run("-d test -f delete");
            Assert.Null(KeyId());

            Assert.Contains("updated from test.keys", Run("-d test import"));
            Assert.Equal(id, KeyId());
        }

        /// <summary>
        /// L4: status -l prints the licensing manifest, with empty parts where the machine has no
        /// registry or firmware table; export -l writes it into the instance description.
        /// </summary>
        [Fact]
        public void TheLicensingManifestIsPrintedAndExported()
        {
            Run("-d test init");
            string status = Run("-d test -l status");
            Assert.Contains("Environment information", status);
            Assert.Contains("System key:       null", status);
            Assert.Contains("Interfaces:", status);

            Run("-d test -l export");
            string description = File.ReadAllText(Path.Combine(m_Folder, "test.json"));
            Assert.Contains("\"domainId\":\"test\"", description);
            Assert.Contains("\"manifest\":{", description);
        }

        [Fact]
        public void UnknownCommandsAndOptionsEndWithCode101()
        {
            int exitCode;
            Assert.Contains("Unknown command", Run("-d test rotate", out exitCode));
            Assert.Equal(101, exitCode);
            Assert.Contains("Missing option value", Run("status -d", out exitCode));
            Assert.Equal(101, exitCode);
        }

        public void Dispose()
        {
            try { Directory.Delete(m_Folder, true); } catch { }
        }
    }
}
