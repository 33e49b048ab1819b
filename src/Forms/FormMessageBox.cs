/*
 * A modal message box built from a WinForms form that hosts the WPF MessageBoxControl. MsgBox.Show
 * sets up the form, lets the control choose its buttons and icon, and blocks in ShowDialog. A
 * button press in the control calls OnButtonClick, which sets DialogResult and closes the form,
 * and that value is what Show returns. The form disposes itself as it closes.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using DrateTra.Utility;

namespace DrateTra.Forms
{
    public class FormMessageBox : Form
    {
        internal ElementHost ElementHost;
        internal MessageBoxControl messageBoxControl1;
        private IContainer components = null;

        public FormMessageBox()
        {
            InitializeComponent();
        }

        public void OnButtonClick(DialogResult result)
        {
            this.InvokeWhenRequired(form => {
                // DialogResult is set before Close so that ShowDialog returns the pressed button's
                // value.
                DialogResult = result;
                Close();
            });
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FormMessageBox));
            ElementHost = new ElementHost();
            messageBoxControl1 = new MessageBoxControl();
            SuspendLayout();

            ElementHost.Dock = DockStyle.Fill;
            ElementHost.Location = new Point(0, 0);
            ElementHost.Name = "ElementHost";
            ElementHost.Size = new Size(446, 145);
            ElementHost.TabIndex = 0;
            ElementHost.Text = "elementHost1";
            ElementHost.Child = messageBoxControl1;

            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            ClientSize = new Size(446, 145);
            Controls.Add(ElementHost);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FormMessageBox";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "ELROBEX";
            TopMost = true;
            ResumeLayout(false);
        }
    }
    
    public static class MsgBox
    {
        /// <summary>
        /// Shows a UI message box.
        /// </summary>
        /// <param name="message">The message text.</param>
        /// <param name="title">The title.</param>
        /// <param name="button">The buttons to show.</param>
        /// <param name="messageBoxImage">The message box image.</param>
        /// <returns>The value of the button the user pressed.</returns>
        public static DialogResult Show(string message, string title, System.Windows.MessageBoxButton button, System.Windows.MessageBoxImage messageBoxImage = System.Windows.MessageBoxImage.Exclamation)
        {
            FormMessageBox form = new FormMessageBox();
            form.FormClosing += (s, e) =>
            {
                ((FormMessageBox)s).Dispose();
            };

            form.Text = title;
            form.ElementHost.AutoSize = true;
            form.AutoSizeMode = AutoSizeMode.GrowAndShrink;

            // The designer sets the child to a MessageBoxControl. If it is anything else, Cancel
            // is returned without showing a window.
            if (form.ElementHost.Child is not MessageBoxControl messageBoxControl)
                return DialogResult.Cancel;
            
            // The designer assigned the child before this subscription, so this handler fires only
            // if the child is replaced later. That is why AdjustFormSize is also called explicitly
            // after Initialize.
            form.ElementHost.ChildChanged += (sender, e) =>
            {
                Utilities.AdjustFormSize(form);
            };

            messageBoxControl.Initialize(form, message, button, messageBoxImage);
            Utilities.AdjustFormSize(form);

            form.ShowInTaskbar = true;

            Application.DoEvents();
            return form.ShowDialog();
        }
    }
}
