/*
 * Hosts the WPF LoginControl inside an Excel task pane and relays pane events to it. The
 * constructor logs the configuration file path, subscribes to the pane's before and after cell
 * edit events and stores the instance in s_Form. Each handler, as well as LoginFail and
 * LoginSuccess, fetches the control from elementHost.Child and calls the matching method on it.
 * After a successful login the add-in's panes are closed through AddinModule.
 */
using AddinExpress.XL;
using DrateTra.Properties;
using DrateTra.Task_Panes.WPF;
using DrateTra.Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;

namespace DrateTra.Task_Panes
{
    public partial class TaskPaneLogin : AddinExpress.XL.ADXExcelTaskPane
    {
        /// <summary>
        /// Static reference to the most recently constructed pane, set near the end of the
        /// constructor.
        /// </summary>
        public static Form s_Form;
        private System.Windows.Forms.Integration.ElementHost elementHost;
        private LoginControl loginControl1;
        private IContainer components = null;

        /// <summary>
        /// Define custom pane to use to add control to a Task Pane
        /// </summary>
        public TaskPaneLogin()
        {
            InitializeComponent();

            Logging.GetDefaultInstance().Debug("TaskPaneLogin", "TaskPaneLogin", "Login frame displayed.");
            // A failure to read the configuration file path is only logged and does not stop the
            // pane from being built.
            try
            {
                string configPath = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
                Logging.GetDefaultInstance().Debug("TaskPaneLogin", "TaskPaneLogin", "Config Path: " + configPath);
            }
            catch (Exception)
            {
                Logging.GetDefaultInstance().Debug("TaskPaneLogin", "TaskPaneLogin", "Failed to find config path");
            }


            this.ADXBeforeCellEdit += new AddinExpress.XL.ADXBeforeCellEditEventHandler(TaskPaneLogin_ADXBeforeCellEdit);
            this.ADXAfterCellEdit += new AddinExpress.XL.ADXAfterCellEditEventHandler(TaskPaneLogin_ADXAfterCellEdit);
            s_Form = this;
            Width = 295; // Needed to enable scroll on small screens if necessary.
        }

        private void TaskPaneLogin_ADXAfterCellEdit(object sender, AddinExpress.XL.ADXAfterCellEditEventArgs e)
        {
            // The ElementHost child is cast to LoginControl; every relay here depends on the
            // hosted element being that control.
            var control = (LoginControl)elementHost.Child;
            control.AfterCellEdit();
        }

        private void TaskPaneLogin_ADXBeforeCellEdit(object sender, AddinExpress.XL.ADXBeforeCellEditEventArgs e)
        {
            var control = (LoginControl)elementHost.Child;
            control.BeforeCellEdit();
        }

        private void TaskPaneLogin_Activated(object sender, EventArgs e)
        {
            var control = (LoginControl)elementHost.Child;
            control.OnActivated();
        }

        private void TaskPaneLogin_Load(object sender, EventArgs e)
        {
            var control = (LoginControl)elementHost.Child;
            control.OnLoad();
        }

        internal void LoginFail()
        {
            var control = (LoginControl)elementHost.Child;
            control.LoginFail();
        }

        internal void LoginSuccess()
        {

            var control = (LoginControl)elementHost.Child;
            control.LoginSuccess();
            // Closing the panes goes through InvokeWhenRequired with this pane as target, after
            // the control has handled the success; if CurrentInstance is null, nothing is closed.
            this.InvokeWhenRequired((form) =>
            {
                AddinModule.CurrentInstance?.CloseAllPanes();
            });
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
    }
}
