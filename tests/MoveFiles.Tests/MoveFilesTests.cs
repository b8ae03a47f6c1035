using System;
using System.IO;
using AppServer.Tests;
using Xunit;

namespace MoveFiles.Tests
{
    /// <summary>
    /// bin/MoveFiles.exe -console as a user runs it: a copy beside its own MoveFiles.xml, in a folder
    /// made for the test, watching folders below it.
    /// </summary>
    public class MoveFilesTests
    {
        readonly string m_Dir = Path.Combine(Path.GetTempPath(), "movefiles-" + Guid.NewGuid().ToString("N"));

        string File(string name, string content, double ageHours = 0)
        {
            string path = Path.Combine(m_Dir, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            System.IO.File.WriteAllText(path, content);
            System.IO.File.SetLastWriteTimeUtc(path, DateTime.UtcNow.AddHours(-ageHours));
            return path;
        }

        bool Exists(string name) { return System.IO.File.Exists(Path.Combine(m_Dir, name)); }

        /// <summary>
        /// Runs the monitor on the rules given until the condition holds (or 20 s pass), then ends it.
        /// </summary>
        string Run(string rules, Func<bool> until)
        {
            Directory.CreateDirectory(m_Dir);
            System.IO.File.Copy(Path.Combine(ServerProcess.RepoRoot, "bin", "MoveFiles.exe"), Path.Combine(m_Dir, "MoveFiles.exe"));
            System.IO.File.WriteAllText(Path.Combine(m_Dir, "MoveFiles.xml"), "<monitor timer=\"200\" fileWait=\"0\" blockWait=\"0\">" + rules + "</monitor>");
            using (var process = new ServerProcess("mono", "MoveFiles.exe -console", m_Dir))
            {
                ServerProcess.WaitFor(() => until() || !ServerProcess.IsRunning(process.Id), 20000);
                Assert.True(ServerProcess.IsRunning(process.Id), "MoveFiles ended: " + process.Output);
                ServerProcess.Signal(process.Id, "KILL");
                return process.Output;
            }
        }

        [Fact]
        public void MovesOldFilesAndDeletesMatchingOnes()
        {
            File("outbox/old.log", "old", 50);
            File("outbox/new.log", "new");
            File("outbox/discard.txt", "please DISCARD this");
            File("outbox/keep.txt", "keep this");
            Directory.CreateDirectory(Path.Combine(m_Dir, "archive"));

            Run("<folder location=\"outbox\" pattern=\"*.log\" condition=\"Age\" value=\"1d\" action=\"Move\" target=\"archive\" />" +
                "<folder location=\"outbox\" pattern=\"*.txt\" condition=\"Match\" value=\"DISCARD\" action=\"Delete\" />",
                () => Exists("archive/old.log") && !Exists("outbox/discard.txt"));

            Assert.True(Exists("archive/old.log"));
            Assert.False(Exists("outbox/old.log"));
            Assert.True(Exists("outbox/new.log"));
            Assert.False(Exists("outbox/discard.txt"));
            Assert.True(Exists("outbox/keep.txt"));
        }

        /// <summary>
        /// Each condition with its unit: Age in hours, Size in k (1024 bytes), Match with regex options
        /// and a pattern ending in a digit, Space (free space at or below the value) oldest first.
        /// </summary>
        [Fact]
        public void UnitsAndConditions()
        {
            File("age/two-hours.dat", "x", 2);
            File("age/half-hour.dat", "x", 0.5);
            File("size/big.dat", new string('x', 1100));
            File("size/small.dat", new string('x', 1000));
            File("match/lower.txt", "order discard 42");
            File("match/other.txt", "order 42");
            File("match/empty.txt", "");
            File("space/a.dat", "x", 2);
            File("space/b.dat", "x", 1);
            File("free/c.dat", "x", 2);
            Directory.CreateDirectory(Path.Combine(m_Dir, "moved"));

            Run("<folder location=\"age\" pattern=\"*.dat\" condition=\"Age\" value=\"1h\" action=\"Delete\" />" +
                "<folder location=\"size\" pattern=\"*.dat\" condition=\"Size\" value=\"1k\" action=\"Delete\" />" +
                "<folder location=\"match\" pattern=\"*.txt\" condition=\"Match\" value=\"DISCARD \\d2\" options=\"IgnoreCase\" action=\"Delete\" />" +
                "<folder location=\"space\" pattern=\"*.dat\" condition=\"Space\" value=\"999999g\" action=\"Move\" target=\"moved\" />" +
                "<folder location=\"free\" pattern=\"*.dat\" condition=\"Space\" value=\"1k\" action=\"Delete\" />",
                () => !Exists("age/two-hours.dat") && !Exists("size/big.dat") && !Exists("match/lower.txt") && Exists("moved/b.dat"));

            Assert.True(Exists("age/half-hour.dat"));
            Assert.True(Exists("size/small.dat"));
            Assert.True(Exists("match/other.txt"));
            Assert.True(Exists("match/empty.txt"));
            Assert.True(Exists("moved/a.dat"));
            Assert.True(Exists("free/c.dat"));
        }
    }
}
