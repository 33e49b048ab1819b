/*
 * Modal dialog hosting a WPF settings page inside an ElementHost. Save asks that page to save
 * itself, then closes with OK; Cancel or Escape closes with Cancel.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace DrateTra.Forms
{
    /// <summary>
    /// The settings dialog: hosts the WPF workview settings page and saves it.
    /// </summary>
    public class FormSettings : Form
    {
        private ElementHost elementHost;
        private Settings.WorkviewSettings workviewSettings;
        private Button buttonSave;
        private Button buttonCancel;
        private IContainer components = null;

        public FormSettings()
        {
            InitializeComponent();
        }

        private void buttonSave_Click(object sender, EventArgs e)
        {
            // Save runs before DialogResult is set, so if it throws, the dialog stays open
            // unchanged.
            workviewSettings.Save();
            DialogResult = DialogResult.OK;
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FormSettings));
            this.elementHost = new ElementHost();
            this.workviewSettings = new Settings.WorkviewSettings();
            this.buttonSave = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();
            // 
            // elementHost
            // 
            this.elementHost.Dock = DockStyle.Top;
            this.elementHost.Name = "elementHost";
            this.elementHost.Size = new System.Drawing.Size(284, 90);
            this.elementHost.Child = this.workviewSettings;
            // 
            // buttonSave
            // 
            this.buttonSave.Location = new System.Drawing.Point(116, 100);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(75, 23);
            this.buttonSave.Text = "Save";
            this.buttonSave.Click += new EventHandler(this.buttonSave_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(197, 100);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.Text = "Cancel";
            // 
            // FormSettings
            // 
            this.AcceptButton = this.buttonSave;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(284, 135);
            this.Controls.Add(this.elementHost);
            this.Controls.Add(this.buttonSave);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormSettings";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "ELROBEX Settings";
            this.ResumeLayout(false);
        }
    }
}
