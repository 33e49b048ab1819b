/*
 * Windows Forms window that hosts the WPF DimensionControl through a docked ElementHost. The
 * control is created in the Load event, which sets the title and passes the form itself to
 * Initialize so the control can close the window and marshal dialogs onto it.
 */
using System;
using System.Threading;
using System.Windows;
using DrateTra.Utility;

namespace DrateTra.Forms
{
    /// <summary>
    /// A form hosting the dimension UI.
    /// </summary>
    public class FormDimension : System.Windows.Forms.Form
    {
        private readonly Instance _instance;
        private CancellationTokenSource _cancelSource;

        private readonly string _dimensionId;
        private readonly string _modelId;
        private readonly string _dimensionName;

        private System.Windows.Forms.Integration.ElementHost elementHost;
        private System.ComponentModel.IContainer components = null;

        public FormDimension(Instance instance, string modelId, string dimensionId, string dimensionName)
        {
            InitializeComponent();

            this._instance = instance;
            _dimensionId = dimensionId;
            _modelId = modelId;
            _dimensionName = dimensionName;

            this.Load += FormDimension_Load;
        }

        private void FormDimension_Load(object sender, EventArgs e)
        {
            this.Text = "Dimension - " + _dimensionName;

            _cancelSource = new CancellationTokenSource();

            DimensionControl userControlDimension = new DimensionControl();
            elementHost.Child = userControlDimension;
            userControlDimension.Initialize(this, _modelId, _dimensionId);
        }

        /// <summary>
        /// Called from the hosted control, possibly off the form's thread, so Close is marshalled
        /// through InvokeWhenRequired.
        /// </summary>
        internal void CloseClick()
        {
            this.InvokeWhenRequired(frm => {
                frm.Close();
            });
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The host fills a 434 by 506 client area, and the window starts centred and stays on top
        /// of other windows.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormDimension));
            this.elementHost = new System.Windows.Forms.Integration.ElementHost();
            this.SuspendLayout();
 
            //
            // elementHost
            // 
            this.elementHost.Dock = System.Windows.Forms.DockStyle.Fill;
            this.elementHost.Location = new System.Drawing.Point(0, 0);
            this.elementHost.Name = "elementHost";
            this.elementHost.Size = new System.Drawing.Size(434, 506);
            this.elementHost.TabIndex = 2;
            this.elementHost.Text = "elementHost";
            this.elementHost.Child = null;

            // 
            // FormDimension
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(434, 506);
            this.Controls.Add(this.elementHost);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormDimension";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Dimension";
            this.TopMost = true;
            this.ResumeLayout(false);
       
        }
    }
}
