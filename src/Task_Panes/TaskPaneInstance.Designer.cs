namespace DrateTra.Task_Panes
{
    partial class TaskPaneInstance
    {
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.elementHost1 = new System.Windows.Forms.Integration.ElementHost();
            this.instanceControl1 = new DrateTra.Task_Panes.WPF.InstanceControl();
            this.SuspendLayout();
            // 
            // elementHost1
            // 
            this.elementHost1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.elementHost1.Location = new System.Drawing.Point(0, 0);
            this.elementHost1.Name = "elementHost1";
            this.elementHost1.Size = new System.Drawing.Size(279, 600);
            this.elementHost1.TabIndex = 0;
            this.elementHost1.Child = this.instanceControl1;
            // 
            // TaskPaneInstance
            // 
            this.ClientSize = new System.Drawing.Size(279, 600);
            this.Controls.Add(this.elementHost1);
            this.Name = "TaskPaneInstance";
            this.Text = "ELROBEX Instances";
            this.Activated += new System.EventHandler(this.TaskPaneInstance_Activated);
            this.Load += new System.EventHandler(this.TaskPaneInstance_Load);
            this.ResumeLayout(false);
        }
    }
}
