/*
 * A WinForms user control that lists tasks as ListView rows and runs them one after another on the
 * UI thread, counting totals, runs, successes and failures in four labels and a progress bar.
 * AddTask stores each TaskItem in a row's Tag under its Id, RunTask finds the row, calls the
 * task's delegate with its parameter, marks the row and, on success, recursively runs the task
 * named by NextTaskId. ExecuteTasks walks the rows and runs those whose result is still None. The
 * counters are shared by all these methods and go back to zero only in ClearTask, which the
 * constructor also calls.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Belnolia.Controls.TaskRunner
{
    public partial class TaskRunnerControl : UserControl
    {
        /// <summary>
        /// AddTask raises the total, RunTask raises the run count for every found id (chained
        /// re-runs included), and TaskFailed raises the failure count, including when outside code
        /// calls it.
        /// </summary>
        private int m_TaskInfoTotal = 0;
        private int m_TaskInfoRunned = 0;
        private int m_TaskInfoSucces = 0;
        private int m_TaskInfoFailed = 0;

        private bool m_AutoStart = false;
        private bool m_CheckAndRunNewTask = false;

        /// <summary>
        /// Each string is passed to String.Format with the count as {0}, so a format with a higher
        /// index throws FormatException at the next label update.
        /// </summary>
        private string m_TaskInfoTotalLabel = "Task to execute: {0}";
        private string m_TaskInfoRunnedLabel = "Executed: {0}";
        private string m_TaskInfoSuccesLabel = "Success: {0}";
        private string m_TaskInfoFailedLabel = "Failed: {0}";

        public TaskRunnerControl()
        {
            InitializeComponent();

            // Replaces the designer's sample label texts with the formatted zero counts and sets
            // the progress maximum to 1.
            this.ClearTask();
        }

        [Category("Behavior"), Description("Run all tasks at control load")]
        public bool AutoStart { get { return this.m_AutoStart; } set { this.m_AutoStart = value; } }

        /// <summary>
        /// Only ExecuteTasks reads this: when false it stops after a single pass over the rows.
        /// </summary>
        [Category("Behavior"), Description("Permit to add new task on execution when running. The new task are run automatictly at the end of all tasks, only when this feature is enable. Otherwise the new task are discarded")]
        public bool CheckAndRunNewTask { get { return this.m_CheckAndRunNewTask; } set { this.m_CheckAndRunNewTask = value; } }

        [Category("Appearance"), Description("Formatting Label that show the Total Number of task add"), DefaultValue("Task to execute: {0}")]
        public string TaskInfoTotalLabel { get { return this.m_TaskInfoTotalLabel; } set { this.m_TaskInfoTotalLabel = value; } }
        [Category("Appearance"), Description("Formatting Label that show the Total number of task executed"), DefaultValue("Executed: {0}")]
        public string TaskInfoRunnedLabel { get { return this.m_TaskInfoRunnedLabel; } set { this.m_TaskInfoRunnedLabel = value; } }
        [Category("Appearance"), Description("Formatting Label that show the Total number of task executed with succes"), DefaultValue("Success: {0}")]
        public string TaskInfoSuccesLabel { get { return this.m_TaskInfoSuccesLabel; } set { this.m_TaskInfoSuccesLabel = value; } }
        [Category("Appearance"), Description("Formatting Label that show the Total number of task executed with an error"), DefaultValue("Failed: {0}")]
        public string TaskInfoFailedLabel { get { return this.m_TaskInfoFailedLabel; } set { this.m_TaskInfoFailedLabel = value; } }

        /// <summary>
        /// Columns are indexed directly in the designer order Action, Status, Message.
        /// </summary>
        [Category("Appearance")]
        public int ColumnActionWidth { get { return this.lstTasks.Columns[0].Width; } set { this.lstTasks.Columns[0].Width = value; } }
        [Category("Appearance")]
        public int ColumnsStatusWidth { get { return this.lstTasks.Columns[1].Width; } set { this.lstTasks.Columns[1].Width = value; } }
        [Category("Appearance")]
        public int ColumnsMessageWidth { get { return this.lstTasks.Columns[2].Width; } set { this.lstTasks.Columns[2].Width = value; } }

        // add task to execute
        public void AddTask(string action, TaskFunction fn, object taskParameter)
        {
            this.AddTask(new TaskItem(action, fn, taskParameter));
        }

        public void AddTask(string action, string taskid, string nextTask, TaskFunction fn, object taskParameter)
        {
            this.AddTask(new TaskItem(taskid, action, nextTask, fn, taskParameter));
        }

        /// <summary>
        /// An Id of "-1" asks for the smallest unused numeric key, e.g. with keys "0", "1" and "3"
        /// the task gets "2"; any other Id is added even if a row already uses it, and later
        /// lookups by that key find the first such row.
        /// </summary>
        public void AddTask(TaskItem task)
        {
            if (task.Id == "-1")
            {
                int i = 0;
                bool ok = true;
                do
                {
                    if (this.lstTasks.Items.ContainsKey(i.ToString()))
                    {
                        i++;
                    }
                    else
                    {
                        task.Id = i.ToString();
                        ok = false;
                    }
                } while (ok);
            }

            ListViewItem lvi = new ListViewItem("");
            lvi.Name = task.Id;
            lvi.Text = task.Action;
            lvi.Tag = task;
            // Sub-items are named so RunTask and TaskFailed can reach them by name instead of by
            // position.
            lvi.SubItems.Add("").Name = "clhStatus";
            lvi.SubItems.Add("").Name = "clhMessage";

            this.lstTasks.Items.Add(lvi);

            m_TaskInfoTotal++;
            this.UpdateTaskLabels();
            // The maximum follows the total so that one successful run per task fills the bar; the
            // designer's minimum of 1 keeps the bar's range valid.
            this.pbTasks.Maximum = m_TaskInfoTotal;

            Application.DoEvents();
        }

        // If the task have pass parameter it given by the 'delegate' and not by 'this.taskParameter'
        // Why? Because when it run another task, the call of the fucntion with the this.TaskParameter wil replace the current parameter pass to the delegate

        public void RunTask(string taskId)
        {
            // An unknown id returns without counting; a found row counts as executed before its
            // Tag is checked, so an empty or wrong Tag counts as both executed and failed.
            Application.DoEvents();

            ListViewItem lvi;
            if (this.lstTasks.Items.ContainsKey(taskId))
                lvi = this.lstTasks.Items[taskId];
            else
                return;

            m_TaskInfoRunned++;
            this.UpdateTaskLabels();

            if (lvi.Tag == null)
            {
                this.TaskFailed(taskId, "No task to execute (Tag is null)");
            }
            else
            {
                lvi.EnsureVisible();
                // Image indexes 0, 1 and 2 mark running, failed and success rows.
                lvi.ImageIndex = 0;
                lvi.SubItems["clhStatus"].Text = "Running...";
                Application.DoEvents();

                TaskItem task;

                // The exact type is compared, so an instance of a class derived from TaskItem is
                // rejected here and skipped by ExecuteTasks.
                if (lvi.Tag.GetType() == typeof(TaskItem))
                    task = (TaskItem)lvi.Tag;
                else
                {
                    this.TaskFailed(taskId, "No task to execute (Tag is not of the correct type)");
                    return;
                }

                // Running is set before the call so that a chain leading back here is recognised
                // below and not followed.
                task.TaskResult = TaskItem.TaskResults.Running;
                try
                {
                    // exec del function
                    // envoyer 'task.TaskParameter' pour les références chargées dans le 'delegate'
                    task.Task(task.TaskParameter);

                    lvi.ImageIndex = 2;
                    lvi.SubItems["clhStatus"].Text = "Success";

                    m_TaskInfoSucces++;
                    this.UpdateTaskLabels();

                    // Set only on success, to the run count, so failures leave the bar behind
                    // until a later success; a task run again through a chain counts past the
                    // total, and the bar then stays full.
                    this.pbTasks.Value = Math.Min(m_TaskInfoRunned, this.pbTasks.Maximum);
                    this.pbTasks.Refresh();

                    Application.DoEvents();

                    // Autorun next task when success
                    if (!String.IsNullOrEmpty(task.NextTaskId))
                    {
                        // Example: A leads to B and B leads to A; A is still Running when B
                        // succeeds, so the chain stops. A finished task named as next is run again
                        // and counted again.
                        TaskItem next = this.lstTasks.Items.ContainsKey(task.NextTaskId) ? this.lstTasks.Items[task.NextTaskId].Tag as TaskItem : null;
                        // A task still running leads to this one: a chain back to it is not followed.
                        if (next == null || next.TaskResult != TaskItem.TaskResults.Running)
                            this.RunTask(task.NextTaskId);
                    }
                    // Success is set only after the whole chain has returned, since following
                    // chains nests RunTask calls on the stack.
                    task.TaskResult = TaskItem.TaskResults.Success;
                }
                catch (Exception ex)
                {
                    // A failed task keeps its NextTaskId unfollowed; exceptions from chained tasks
                    // are caught in their own RunTask call, not here.
                    this.TaskFailed(taskId, ex.Message);
                    task.TaskResult = TaskItem.TaskResults.Failed;
                }
            }
        }

        /// <summary>
        /// Marks a row failed without touching the run count; an unknown id is ignored.
        /// </summary>
        public void TaskFailed(string taskId, string msg)
        {
            ListViewItem lvi;
            if (this.lstTasks.Items.ContainsKey(taskId))
                lvi = this.lstTasks.Items[taskId];
            else
                return;

            lvi.ImageIndex = 1;
            lvi.SubItems["clhStatus"].Text = "Failed";
            lvi.SubItems["clhMessage"].Text = msg;

            m_TaskInfoFailed++;
            this.UpdateTaskLabels();

            Application.DoEvents();
        }

        /// <summary>
        /// Rows and all counters go back to empty; the labels are redrawn from the current format
        /// strings.
        /// </summary>
        public void ClearTask()
        {
            this.lstTasks.Items.Clear();
            m_TaskInfoFailed = 0;
            m_TaskInfoRunned = 0;
            m_TaskInfoSucces = 0;
            m_TaskInfoTotal = 0;
            this.pbTasks.Maximum = 1;
            this.UpdateTaskLabels();
        }

        private void UpdateTaskLabels()
        {
            this.lblTaksSucces.Text = String.Format(this.m_TaskInfoSuccesLabel, m_TaskInfoSucces);
            this.lblTaskExecute.Text = String.Format(this.m_TaskInfoTotalLabel, m_TaskInfoTotal);
            this.lblTaskFailed.Text = String.Format(this.m_TaskInfoFailedLabel, m_TaskInfoFailed);
            this.lblTaskRunned.Text = String.Format(this.m_TaskInfoRunnedLabel, m_TaskInfoRunned);
        }

        /// <summary>
        /// Rows run in list order; a task already run through a chain no longer has result None and
        /// is skipped when the loop reaches it.
        /// </summary>
        public void ExecuteTasks()
        {
            int count = this.lstTasks.Items.Count;
            bool r1 = true;

            do
            {
                // The count is taken at the start of each pass, so another pass runs only when
                // tasks were added during this one.
                count = this.lstTasks.Items.Count;
                r1 = false;

                foreach (ListViewItem lvi in this.lstTasks.Items)
                {
                    if (lvi.Tag != null)
                    {
                        if (lvi.Tag.GetType() == typeof(TaskItem))
                        {
                            TaskItem task = (TaskItem)lvi.Tag;
                            if (task.TaskResult == TaskItem.TaskResults.None)
                            {
                                this.RunTask(task.Id);
                                Application.DoEvents();
                            }
                        }
                    }
                }

                // Without this option one pass is made, and tasks added meanwhile wait for a later
                // call.
                if (!m_CheckAndRunNewTask)
                    break;
            } while ((r1 || count != this.lstTasks.Items.Count));
        }

        /// <summary>
        /// With AutoStart set, all tasks run during the Load event on the UI thread, and the caller
        /// waits until they finish, apart from the DoEvents calls.
        /// </summary>
        private void TaskRunnerControl_Load(object sender, EventArgs e)
        {
            if (m_AutoStart)
            {
                this.ExecuteTasks();
            }
        }
    }
}
