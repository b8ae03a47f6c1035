using System;
using System.Diagnostics;
using System.IO;
using AppServer.Tests;
using Xunit;

namespace MigrateV2.Tests
{
    /// <summary>
    /// The servers the migration downloads from, on loopback: an FTP server (python3-pyftpdlib) on
    /// port 21, since the resources' FTP address names no port and the SFTP connection reuses its
    /// host, and OpenSSH's sshd on a free port, serving SFTP only, chrooted to a folder of the test
    /// under /srv (sshd takes no chroot with a folder on its path that others may write to, as a
    /// clone's path may have), to the account .ci/run makes (SftpUser, with its password). Without
    /// a DISPLAY, also an X display (Xvfb) for the window.
    /// </summary>
    public sealed class FileServers : IDisposable
    {
        public const string FtpUser = "belnolia", FtpPassword = "Ftp-Pass-1";
        public const string SftpUser = "belnolia-sftp", SftpPassword = "Sftp-Pass-1";
        public readonly string Folder = Path.Combine("/srv", "MigrateV2.Tests-" + Guid.NewGuid().ToString("N").Substring(0, 8));
        public readonly int SshPort = ServerProcess.FreePort();
        readonly ServerProcess m_Ftp, m_Ssh, m_Display;

        public string FtpRoot { get { return Path.Combine(Folder, "ftp"); } }
        public string SftpRoot { get { return Path.Combine(Folder, "sftp"); } }

        public FileServers()
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
            {
                m_Display = new ServerProcess("Xvfb", "-displayfd 1 -nolisten tcp", Path.GetTempPath());
                var number = new System.Text.RegularExpressions.Regex(@"^(\d+)\s*$", System.Text.RegularExpressions.RegexOptions.Multiline);
                Assert.True(ServerProcess.WaitFor(() => number.IsMatch(m_Display.Output), 60000), "Xvfb did not start: " + m_Display.Output);
                Environment.SetEnvironmentVariable("DISPLAY", ":" + number.Match(m_Display.Output).Groups[1].Value);
            }
            Directory.CreateDirectory(FtpRoot);
            Directory.CreateDirectory(SftpRoot);
            m_Ftp = new ServerProcess("/usr/bin/python3", string.Format("-m pyftpdlib -i 127.0.0.1 -p 21 -u {0} -P {1} -d {2}", FtpUser, FtpPassword, FtpRoot), Folder);
            Assert.True(m_Ftp.WaitForOutput("starting FTP server", 60000), "FTP server: " + m_Ftp.Output);

            Directory.CreateDirectory("/run/sshd");
            string key = Path.Combine(Folder, "hostkey");
            Run("ssh-keygen", "-q -t ed25519 -N \"\" -f " + key);
            File.WriteAllText(Path.Combine(Folder, "sshd_config"), string.Join("\n",
                "ListenAddress 127.0.0.1", "Port " + SshPort, "HostKey " + key, "PidFile " + Path.Combine(Folder, "sshd.pid"),
                "UsePAM no", "PasswordAuthentication yes", "KbdInteractiveAuthentication no", "PermitRootLogin no", "AllowUsers " + SftpUser,
                "Subsystem sftp internal-sftp", "ChrootDirectory " + SftpRoot, "ForceCommand internal-sftp", "") );
            m_Ssh = new ServerProcess("/usr/sbin/sshd", "-D -e -f " + Path.Combine(Folder, "sshd_config"), Folder);
            Assert.True(m_Ssh.WaitForOutput("listening on", 60000), "sshd: " + m_Ssh.Output);
            Assert.True(Run("id", SftpUser) == 0, "The SFTP account " + SftpUser + " is missing: .ci/run makes it (see README).");
        }

        static int Run(string file, string arguments)
        {
            using (var p = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        public void Dispose()
        {
            foreach (var server in new[] { m_Ftp, m_Ssh, m_Display })
                if (server != null)
                {
                    ServerProcess.Signal(server.Id, "TERM");
                    server.WaitForExit(5000);
                    server.Dispose();
                }
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
