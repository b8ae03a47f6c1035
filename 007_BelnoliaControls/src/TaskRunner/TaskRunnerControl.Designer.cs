namespace Belnolia.Controls.TaskRunner
{
    partial class TaskRunnerControl
    {
        /// <summary> 
        /// Variable nécessaire au concepteur.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Nettoyage des ressources utilisées.
        /// </summary>
        /// <param name="disposing">true si les ressources managées doivent être supprimées ; sinon, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Code généré par le Concepteur de composants

        /// <summary> 
        /// Méthode requise pour la prise en charge du concepteur - ne pas modifier 
        /// le contenu de cette méthode avec l'éditeur de code.
        /// </summary>
        private void InitializeComponent()
        {
            this.lstTasks = new System.Windows.Forms.ListView();
            this.clhAction = new System.Windows.Forms.ColumnHeader();
            this.clhStatus = new System.Windows.Forms.ColumnHeader();
            this.clhMessage = new System.Windows.Forms.ColumnHeader();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.lblTaskExecute = new System.Windows.Forms.Label();
            this.lblTaskRunned = new System.Windows.Forms.Label();
            this.lblTaksSucces = new System.Windows.Forms.Label();
            this.lblTaskFailed = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.pbTasks = new System.Windows.Forms.ProgressBar();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // lstTasks
            // 
            this.lstTasks.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.clhAction,
            this.clhStatus,
            this.clhMessage});
            this.tableLayoutPanel1.SetColumnSpan(this.lstTasks, 2);
            this.lstTasks.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstTasks.FullRowSelect = true;
            this.lstTasks.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lstTasks.Location = new System.Drawing.Point(0, 40);
            this.lstTasks.Margin = new System.Windows.Forms.Padding(0);
            this.lstTasks.Name = "lstTasks";
            this.lstTasks.Size = new System.Drawing.Size(479, 215);
            this.lstTasks.TabIndex = 11;
            this.lstTasks.UseCompatibleStateImageBehavior = false;
            this.lstTasks.View = System.Windows.Forms.View.Details;
            // 
            // clhAction
            // 
            this.clhAction.Text = "Action";
            this.clhAction.Width = 150;
            // 
            // clhStatus
            // 
            this.clhStatus.Text = "Status";
            this.clhStatus.Width = 70;
            // 
            // clhMessage
            // 
            this.clhMessage.Text = "Message";
            this.clhMessage.Width = 250;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Controls.Add(this.lstTasks, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.lblTaskExecute, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.lblTaskRunned, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.lblTaksSucces, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.lblTaskFailed, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.label5, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.pbTasks, 0, 4);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 5;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(479, 302);
            this.tableLayoutPanel1.TabIndex = 12;
            // 
            // lblTaskExecute
            // 
            this.lblTaskExecute.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblTaskExecute.Location = new System.Drawing.Point(3, 0);
            this.lblTaskExecute.Name = "lblTaskExecute";
            this.lblTaskExecute.Size = new System.Drawing.Size(233, 20);
            this.lblTaskExecute.TabIndex = 12;
            this.lblTaskExecute.Text = "Tasks to execute: 10";
            // 
            // lblTaskRunned
            // 
            this.lblTaskRunned.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblTaskRunned.Location = new System.Drawing.Point(3, 20);
            this.lblTaskRunned.Name = "lblTaskRunned";
            this.lblTaskRunned.Size = new System.Drawing.Size(233, 20);
            this.lblTaskRunned.TabIndex = 13;
            this.lblTaskRunned.Text = "Executed: 6";
            // 
            // lblTaksSucces
            // 
            this.lblTaksSucces.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblTaksSucces.Location = new System.Drawing.Point(242, 0);
            this.lblTaksSucces.Name = "lblTaksSucces";
            this.lblTaksSucces.Size = new System.Drawing.Size(234, 20);
            this.lblTaksSucces.TabIndex = 14;
            this.lblTaksSucces.Text = "Success: 3";
            // 
            // lblTaskFailed
            // 
            this.lblTaskFailed.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblTaskFailed.Location = new System.Drawing.Point(242, 20);
            this.lblTaskFailed.Name = "lblTaskFailed";
            this.lblTaskFailed.Size = new System.Drawing.Size(234, 20);
            this.lblTaskFailed.TabIndex = 15;
            this.lblTaskFailed.Text = "Failed: 3";
            // 
            // label5
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.label5, 2);
            this.label5.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label5.Location = new System.Drawing.Point(3, 255);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(473, 20);
            this.label5.TabIndex = 16;
            this.label5.Text = "Progress...";
            this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // pbTasks
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.pbTasks, 2);
            this.pbTasks.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pbTasks.Location = new System.Drawing.Point(20, 280);
            this.pbTasks.Margin = new System.Windows.Forms.Padding(20, 5, 20, 5);
            this.pbTasks.Minimum = 1;
            this.pbTasks.Name = "pbTasks";
            this.pbTasks.Size = new System.Drawing.Size(439, 17);
            this.pbTasks.TabIndex = 17;
            this.pbTasks.Value = 1;
            // 
            // TaskRunnerControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "TaskRunnerControl";
            this.Size = new System.Drawing.Size(479, 302);
            this.Load += new System.EventHandler(this.TaskRunnerControl_Load);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ListView lstTasks;
        private System.Windows.Forms.ColumnHeader clhAction;
        private System.Windows.Forms.ColumnHeader clhStatus;
        private System.Windows.Forms.ColumnHeader clhMessage;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Label lblTaskExecute;
        private System.Windows.Forms.Label lblTaskRunned;
        private System.Windows.Forms.Label lblTaksSucces;
        private System.Windows.Forms.Label lblTaskFailed;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ProgressBar pbTasks;
    }
}
