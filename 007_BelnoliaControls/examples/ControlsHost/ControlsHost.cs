using System;
using System.Windows.Forms;
using Belnolia.Controls.TaskRunner;
using Belnolia.Controls.Wizard;

namespace Belnolia.Controls.Examples
{
    /// <summary>
    /// A three-panel wizard (two option panels, then a finish panel holding a TaskRunnerControl).
    /// Once shown, it presses the wizard's buttons itself: Next, Previous, Next, Finish; Finish
    /// starts the task chain. Each step and the counters and rows of the runner are written to
    /// the console, then the form closes.
    /// </summary>
    public static class ControlsHost
    {
        [STAThread]
        public static int Main()
        {
            Form form = new Form { Text = "Controls host", Width = 640, Height = 420 };
            Panel host = new Panel { Dock = DockStyle.Fill };
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36 };
            Button previous = new Button { Text = "< Previous" }, next = new Button { Text = "Next >" }, finish = new Button { Text = "Finish" };
            buttons.Controls.AddRange(new Control[] { previous, next, finish });
            form.Controls.Add(host);
            form.Controls.Add(buttons);

            TaskRunnerControl runner = new TaskRunnerControl();
            // "Load" follows "Connect"; "Reload" runs "Load" again after the failing "Send".
            runner.AddTask("Connect", "connect", "load", p => Console.WriteLine("  task: connect to " + p), "127.0.0.1");
            runner.AddTask("Load", "load", null, p => Console.WriteLine("  task: load"), null);
            runner.AddTask("Send", "send", null, p => { throw new InvalidOperationException("the queue is full"); }, null);
            runner.AddTask("Reload", "reload", "load", p => Console.WriteLine("  task: reload"), null);

            WizardClass wizard = new WizardClass(next, previous, finish);
            wizard.ParentControl = host;
            wizard.AddPanel(new Panel { Name = "options" });
            wizard.AddPanel(new Panel { Name = "summary" });
            Panel run = new Panel { Name = "run" };
            runner.Dock = DockStyle.Fill;
            run.Controls.Add(runner);
            wizard.AddFinishPanel(run);
            wizard.ShowPanelEvent += id => Console.WriteLine("panel {0} ({1}): previous={2} next={3} finish={4}", id,
                wizard.PanelList[id].Name, previous.Enabled, next.Enabled, finish.Enabled);
            wizard.StartProcessEvent += () => { Console.WriteLine("start process"); runner.ExecuteTasks(); };

            form.Shown += (s, e) =>
            {
                wizard.Start();
                foreach (Button b in new[] { next, previous, next, finish })
                {
                    Console.WriteLine("click " + b.Text);
                    b.PerformClick();
                }
                Console.WriteLine("after finish: previous={0} next={1} finish={2}", previous.Enabled, next.Enabled, finish.Enabled);
                Report(runner);
                form.Close();
            };
            Application.Run(form);
            return 0;
        }

        private static void Report(Control control)
        {
            foreach (Control child in control.Controls)
            {
                if (child is Label)
                    Console.WriteLine("label: " + child.Text);
                else if (child is ProgressBar)
                    Console.WriteLine("progress: {0}/{1}", ((ProgressBar)child).Value, ((ProgressBar)child).Maximum);
                else if (child is ListView)
                    foreach (ListViewItem item in ((ListView)child).Items)
                        Console.WriteLine("row: {0} | {1} | {2}", item.Text, item.SubItems[1].Text, item.SubItems[2].Text);
                Report(child);
            }
        }
    }
}
