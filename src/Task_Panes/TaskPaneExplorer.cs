/*
 * Hosts the WPF ExploreControl inside an Excel task pane through an ElementHost and passes pane
 * events on to it. The constructor builds the controls and hooks the before- and after-cell-edit
 * events. Each handler then casts the hosted child back to ExploreControl and calls its matching
 * method. The Load and Activated handlers follow the same pattern.
 */
using AddinExpress.XL;
using System;
using System.ComponentModel;
using System.Windows.Forms;
using DrateTra.Task_Panes.WPF;
using Excel = Microsoft.Office.Interop.Excel;

namespace DrateTra.Task_Panes
{
    public partial class TaskPaneExplorer : AddinExpress.XL.ADXExcelTaskPane
    {
        /// <summary>
        /// Set by the constructor, so it holds the most recently created pane, and each new
        /// instance replaces it.
        /// </summary>
        public static Form? s_Form;
        private System.Windows.Forms.Integration.ElementHost elementHost;
        private ExploreControl exploreControl1;
        private IContainer components = null;

        /// <summary>
        /// Define custom pane to use to add control to a Task Pane
        /// </summary>
        public TaskPaneExplorer()
        {
            InitializeComponent();
            this.ADXBeforeCellEdit += new AddinExpress.XL.ADXBeforeCellEditEventHandler(TaskPaneExplorer_ADXBeforeCellEdit);
            this.ADXAfterCellEdit += new AddinExpress.XL.ADXAfterCellEditEventHandler(TaskPaneExplorer_ADXAfterCellEdit);
            Width = 295; // Needed to enable scroll on small screens if necessary.
            s_Form = this;
        }

        private void TaskPaneExplorer_ADXAfterCellEdit(object sender, AddinExpress.XL.ADXAfterCellEditEventArgs e)
        {
            // The cast assumes the hosted child is the ExploreControl; any other child type throws
            // InvalidCastException here.
            var control = (ExploreControl)elementHost.Child;
            control.AfterCellEdit();
        }

        private void TaskPaneExplorer_ADXBeforeCellEdit(object sender, AddinExpress.XL.ADXBeforeCellEditEventArgs e)
        {
            var control = (ExploreControl)elementHost.Child;
            control.BeforeCellEdit();
        }

        private void TaskPaneExplorer_Load(object sender, EventArgs e)
        {
            var control = (ExploreControl)elementHost.Child;
            control.OnLoad(); //load the model into tree view
        }

        private void TaskPaneExplorer_Activated(object sender, EventArgs e)
        {
            var control = (ExploreControl)elementHost.Child;
            control.OnActivated();
        }

        /// <summary>
        /// The components container is released only on an explicit dispose (disposing true), while
        /// the base pane is always disposed.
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
