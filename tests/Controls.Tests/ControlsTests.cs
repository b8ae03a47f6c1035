using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Belnolia.Controls.Wizard;
using AppServer.Tests;
using Xunit;

namespace Controls.Tests
{
    /// <summary>
    /// bin/ControlsHost.exe, the example host of README: a wizard driven through its panels whose
    /// finish panel runs a chain of tasks on a TaskRunnerControl. It needs an X display: the one of
    /// DISPLAY, else an Xvfb started for the test.
    /// </summary>
    public class ControlsTests : IDisposable
    {
        private Process m_Xvfb;

        public ControlsTests()
        {
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
                return;
            int display = 90;
            while (File.Exists("/tmp/.X" + display + "-lock")) display++;
            m_Xvfb = Process.Start(new ProcessStartInfo("Xvfb", ":" + display + " -nolisten tcp") { UseShellExecute = false, RedirectStandardError = true });
            Assert.True(ServerProcess.WaitFor(() => File.Exists("/tmp/.X11-unix/X" + display), 60000), "Xvfb did not start");
            Environment.SetEnvironmentVariable("DISPLAY", ":" + display);
        }

        [Fact]
        public void WizardEndsOnTaskChainWithCounters()
        {
            string output;
            using (ServerProcess host = new ServerProcess("mono", "ControlsHost.exe", Path.Combine(ServerProcess.RepoRoot, "bin")))
            {
                Assert.True(host.WaitForExit(60000), host.Output);
                output = host.Output;
            }
            // Next is off and Finish on from the panel before the finish panel; Previous goes back.
            Assert.Contains("panel 0 (options): previous=False next=True finish=False\nclick Next >\n" +
                "panel 1 (summary): previous=True next=False finish=True\nclick < Previous\n" +
                "panel 0 (options): previous=False next=True finish=False", output.Replace("\r", ""));
            Assert.Contains("panel 2 (run): previous=False next=False finish=False\nstart process", output.Replace("\r", ""));
            Assert.Contains("after finish: previous=True next=False finish=False", output);
            // Connect chains to Load, Send fails, Reload runs Load again: a task run twice stays a success.
            Assert.Contains("row: Connect | Success", output);
            Assert.Contains("row: Load | Success", output);
            Assert.Contains("row: Send | Failed | the queue is full", output);
            Assert.Contains("row: Reload | Success", output);
            Assert.Contains("label: Task to execute: 4", output);
            Assert.Contains("label: Executed: 5", output);
            Assert.Contains("label: Success: 4", output);
            Assert.Contains("label: Failed: 1", output);
            Assert.Contains("progress: 4/4", output);
        }

        /// <summary>
        /// Finish double-clicked: the second click waits in the queue while the first one runs, and
        /// finds the buttons off, so the wizard stays on its finish panel.
        /// </summary>
        [Fact]
        public void FinishDoubleClickedLandsOnceOnTheFinishPanel()
        {
            Exception failure = null;
            int index = -1, started = 0;
            var thread = new Thread(() =>
            {
                Application.ThreadException += (s, e) => failure = e.Exception;
                try
                {
                    using (Form form = new Form())
                    {
                        Panel host = new Panel();
                        Button previous = new Button(), next = new Button(), finish = new Button();
                        form.Controls.AddRange(new Control[] { host, previous, next, finish });
                        WizardClass wizard = new WizardClass(next, previous, finish) { ParentControl = host };
                        wizard.AddPanel(new Panel());
                        wizard.AddFinishPanel(new Panel());
                        wizard.StartProcessEvent += () => started++;
                        form.Show();
                        wizard.Start();
                        form.BeginInvoke(new Action(finish.PerformClick));
                        finish.PerformClick();
                        index = wizard.CurrentPanelIndex;
                    }
                }
                catch (Exception ex)
                {
                    failure = ex;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(thread.Join(60000), "the wizard did not return");
            Assert.Null(failure);
            Assert.Equal(1, index);
            Assert.Equal(1, started);
        }

        public void Dispose()
        {
            if (m_Xvfb == null) return;
            // TERM lets Xvfb remove its lock file.
            ServerProcess.Signal(m_Xvfb.Id, "TERM");
            m_Xvfb.WaitForExit(5000);
            Environment.SetEnvironmentVariable("DISPLAY", null);
        }
    }
}
