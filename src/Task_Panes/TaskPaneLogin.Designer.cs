namespace DrateTra.Task_Panes
{
    partial class TaskPaneLogin
    {
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.elementHost = new System.Windows.Forms.Integration.ElementHost();
            this.loginControl1 = new DrateTra.Task_Panes.WPF.LoginControl();
            this.SuspendLayout();
            // 
            // elementHost
            // 
            this.elementHost.Dock = System.Windows.Forms.DockStyle.Fill;
            this.elementHost.Location = new System.Drawing.Point(0, 0);
            this.elementHost.Name = "elementHost";
            this.elementHost.Size = new System.Drawing.Size(279, 600);
            this.elementHost.TabIndex = 0;
            this.elementHost.Child = this.loginControl1;
            // 
            // TaskPaneLogin
            // 
            this.ClientSize = new System.Drawing.Size(279, 600);
            this.Controls.Add(this.elementHost);
            this.Name = "TaskPaneLogin";
            this.Text = "ELROBEX Login";
            this.Activated += new System.EventHandler(this.TaskPaneLogin_Activated);
            this.Load += new System.EventHandler(this.TaskPaneLogin_Load);
            this.ResumeLayout(false);
        }
    }
}
