/*
 * Embeds the WPF InstanceControl in an Excel task pane through an ElementHost and relays the
 * pane's lifecycle and cell-edit events to it. InitializeComponent runs before the edit events are
 * hooked, so the host exists when they fire. Every handler reads the host's child as an
 * InstanceControl and calls the matching method.
 */
using AddinExpress.XL;
using DrateTra.Task_Panes.WPF;
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;

namespace DrateTra.Task_Panes
{
    public partial class TaskPaneInstance : AddinExpress.XL.ADXExcelTaskPane
    {
        /// <summary>
        /// Overwritten by each constructed pane, so it points at the newest instance rather than
        /// any particular one.
        /// </summary>
        public static Form s_Form;
        private System.Windows.Forms.Integration.ElementHost elementHost1;
        private InstanceControl instanceControl1;
        private IContainer components = null;

        /// <summary>
        /// Define custom pane to use to add control to a Task Pane
        /// </summary>
        public TaskPaneInstance()
        {
            InitializeComponent();

            this.ADXBeforeCellEdit += new AddinExpress.XL.ADXBeforeCellEditEventHandler(TaskPaneInstance_ADXBeforeCellEdit);
            this.ADXAfterCellEdit += new AddinExpress.XL.ADXAfterCellEditEventHandler(TaskPaneInstance_ADXAfterCellEdit);
            Width = 295; // Needed to enable scroll on small screens if necessary.
            s_Form = this;

        }

        private void TaskPaneInstance_ADXAfterCellEdit(object sender, AddinExpress.XL.ADXAfterCellEditEventArgs e)
        {
            // Throws InvalidCastException if the host's child was replaced by a control other than
            // InstanceControl.
            var control = (InstanceControl)elementHost1.Child;
            control.AfterCellEdit();
        }

        private void TaskPaneInstance_ADXBeforeCellEdit(object sender, AddinExpress.XL.ADXBeforeCellEditEventArgs e)
        {
            var control = (InstanceControl)elementHost1.Child;
            control.BeforeCellEdit();
        }


        private void TaskPaneInstance_Activated(object sender, EventArgs e)
        {
            var control = (InstanceControl)elementHost1.Child;
            control.OnActivated();
        }


        private void TaskPaneInstance_Load(object sender, EventArgs e)
        {
            var control = (InstanceControl)elementHost1.Child;
            control.OnLoad();
        }

        /// <summary>
        /// Only an explicit dispose frees the designer components, and the base pane is disposed
        /// either way.
        /// </summary>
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
