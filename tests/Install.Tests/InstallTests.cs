using System;
using System.IO;
using System.Linq;
using System.Xml;
using AppServer.Tests;
using Xunit;

namespace Install.Tests
{
    /// <summary>
    /// The updater steps and the IIS handler as their hosts run them: bin/UpdaterHost.exe and
    /// bin/IISHost.exe (the examples of 069) on folders made for each test.
    /// </summary>
    public class InstallTests
    {
        readonly string m_Dir = Path.Combine(Path.GetTempPath(), "install-" + Guid.NewGuid().ToString("N"));

        string Run(string program, string arguments)
        {
            Directory.CreateDirectory(m_Dir);
            using (var process = new ServerProcess("mono", program + " " + arguments, Path.Combine(ServerProcess.RepoRoot, "bin")))
            {
                Assert.True(process.WaitForExit(60000), process.Output);
                return process.Output;
            }
        }

        /// <summary>
        /// The steps of 052 and 041 for an update from 1.20.0.0 to 1.20.5.0, in version order, each
        /// prepared with its installer context and updated over the folder's context (the ZenbeTix
        /// step traces to its log). Mono has no performance counter installation, so the steps
        /// that install counters fail there and the host rolls every step back.
        /// </summary>
        [Fact]
        public void UpdaterStepsRunOverTheFolder()
        {
            string output = Run("UpdaterHost.exe", m_Dir + " 1.20.0.0 1.20.5.0 CrAppServerSettings.dll CRHttpServer.dll");

            string[] prepared = output.Split('\n').Where(l => l.EndsWith(": prepare")).ToArray();
            Assert.Equal(new[] { "1.20.4.8 ZalriRex.ApplicationServer.AutoUpdate.UpdatePerfCounters: prepare",
                "1.20.4.26 ZalriRex.ApplicationServer.AutoUpdate.UpdatePerfCounters: prepare",
                "1.20.4.26 ZalriRex.ApplicationServer.AutoUpdate.UpdaterZenbeTix_1_20_2_16: prepare" }, prepared);
            Assert.Contains("1.20.4.8 ZalriRex.ApplicationServer.AutoUpdate.UpdatePerfCounters: update", output);
            Assert.Contains("3 step(s) rolled back", output);
            Assert.Contains("UpdaterZenbeTix_1_20_2_16: Performance counters installation rollback", File.ReadAllText(Path.Combine(m_Dir, "update.log")));

            Assert.Contains("0 step(s) done", Run("UpdaterHost.exe", m_Dir + " 1.20.4.26 1.20.5.0 CrAppServerSettings.dll CRHttpServer.dll"));
        }

        /// <summary>
        /// The version listing of a site folder, through the handler and the module of its web.config:
        /// every file under the requested folder with its version and size, sub-folders by their path
        /// from it, the site's own web.config and bin/ left out; a request for a file (the handler's
        /// own address) lists the file's folder.
        /// </summary>
        [Fact]
        public void HandlerListsTheVersions()
        {
            Directory.CreateDirectory(Path.Combine(m_Dir, "agent", "sub"));
            File.WriteAllText(Path.Combine(m_Dir, "agent", "readme.txt"), "hello");
            File.WriteAllText(Path.Combine(m_Dir, "agent", "sub", "x.txt"), "x");
            File.Copy(Path.Combine(ServerProcess.RepoRoot, "bin", "ZenbeTix.dll"), Path.Combine(m_Dir, "agent", "ZenbeTix.dll"));

            string output = Run("IISHost.exe", m_Dir + " / /agent /versions.axd");

            string[] answers = output.Split(new[] { "HTTP/1.1 " }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(3, answers.Length);
            Assert.StartsWith("200 OK", answers[0]);
            Assert.Contains("X-Belnolia-InstallerVersion: ", answers[0]);
            var site = Listing(answers[0]);
            Assert.Equal(new[] { "", "agent", "agent/sub" }, site.SelectNodes("/versionSettings/modules").Cast<XmlElement>().Select(m => m.GetAttribute("location")));
            var readme = (XmlElement)site.SelectSingleNode("//modules[@location='agent']/file[@name='readme.txt']");
            Assert.Equal("5", readme.GetAttribute("fileSize"));
            Assert.Equal("0.0.0.0", readme.GetAttribute("version"));
            Assert.NotNull(site.SelectSingleNode("//modules[@location='agent']/file[@name='ZenbeTix.dll']"));
            Assert.Null(site.SelectSingleNode("//file[@name='web.config']"));

            var agent = Listing(answers[1]);
            Assert.Equal(new[] { "", "sub" }, agent.SelectNodes("/versionSettings/modules").Cast<XmlElement>().Select(m => m.GetAttribute("location")));
            Assert.Equal(site.OuterXml, Listing(answers[2]).OuterXml);
        }

        static XmlDocument Listing(string answer)
        {
            var doc = new XmlDocument();
            doc.LoadXml(answer.Substring(answer.IndexOf("<?xml")).Trim());
            return doc;
        }
    }
}
