/*
 * Shows a modal, top-most waiting window while an async action runs, then closes it. Create builds
 * the form, hosts an AwaitControl with the given texts and keeps an optional
 * CancellationTokenSource; whether that source is present decides whether the cancel button shows.
 * ShowAndAwaitTask stores the action, hooks Load and blocks in ShowDialog. The Load handler starts
 * the action on the thread pool and closes the form when the action ends, so ShowAndAwaitTask
 * returns only after the action has finished. A cancel click travels from AwaitControl to Cancel,
 * which signals the token source.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using DrateTra.Utility;

namespace DrateTra.Forms
{
    public class FormAwait : Form
    {
        private CancellationTokenSource _cancelSource;

        private Func<Task> _action;

        private ElementHost elementHost1;

        private IContainer components = null;

        public FormAwait()
        {
            InitializeComponent();
        }

        public FormAwait ShowAndAwaitTask(Func<Task> action)
        {
            _action = action;

            Load += FormAwait_Load;

            this.InvokeWhenRequired(form =>
            {
                form.Invalidate();
                Application.DoEvents();

                ShowDialog();
            });

            return this;
        }

        private async void FormAwait_Load(object sender, EventArgs e)
        {
            this.InvokeWhenRequired(form =>
            {
                form.Invalidate();
                Application.DoEvents();
            });

            // The action runs on the thread pool after a 100 ms delay, which gives the dialog time
            // to paint. The returned Task is discarded, so nothing here awaits it.
            _ = Task.Run(async () =>
            {
                await Task.Delay(100);

                // Any exception from the action is swallowed, so the form still closes and the
                // blocked ShowDialog call returns.
                try
                {
                    await _action();
                }
                catch (Exception)
                {
                }

                this.InvokeWhenRequired(form =>
                {
                    Close();
                });
            });
        }

        public static FormAwait Create(string title, string subtitle, CancellationTokenSource cancelSource = null)
        {
            FormAwait frm = new FormAwait();
            AwaitControl awaitControl = new AwaitControl();

            frm.elementHost1.AutoSize = true;
            frm.AutoSizeMode = AutoSizeMode.GrowAndShrink;

            // This handler is subscribed before Child is assigned, so the assignment below already
            // triggers the first resize.
            frm.elementHost1.ChildChanged += (sender, e) =>
            {
                AdjustFormSize(frm);
            };

            frm.elementHost1.Child = awaitControl;
            
            frm.Text = "Waiting...";

            frm._cancelSource = cancelSource;
            awaitControl.Initialize(frm, title, subtitle, cancelSource != null);

            return frm;
        }

        private static void AdjustFormSize(Form form)
        {
            form.InvokeWhenRequired(frm => 
            {
                var elementHost = frm.Controls.OfType<ElementHost>().FirstOrDefault();

                if (elementHost == null) return;

                // The border size is the form size minus its client size. For example, a 456-wide
                // form with a 440-wide client has 16 px of border, so a 500-wide host gives a
                // 516-wide form.
                frm.Width = elementHost.Width + (frm.Width - frm.ClientSize.Width);
                frm.Height = elementHost.Height + (frm.Height - frm.ClientSize.Height);
            });
        }

        public void SetText(string title, string subtitle)
        {
            this.InvokeWhenRequired(form =>
            {
                ((AwaitControl)elementHost1.Child).SetText(title, subtitle);
            });
        }

        public void Cancel()
        {
            this.InvokeWhenRequired(form =>
            {
                // Only the first request reaches the source. With no source, the cancel button is
                // hidden and this does nothing.
                if (_cancelSource != null && !_cancelSource.IsCancellationRequested)
                {
                    _cancelSource.Cancel();
                }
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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FormAwait));
            elementHost1 = new ElementHost();
            SuspendLayout();

            elementHost1.Dock = DockStyle.Fill;
            elementHost1.Location = new Point(0, 0);
            elementHost1.Name = "elementHost1";
            elementHost1.Size = new Size(440, 254);
            elementHost1.TabIndex = 0;
            elementHost1.Text = "elementHost1";
            elementHost1.Child = null;

            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            ClientSize = new Size(440, 254);
            ControlBox = false;
            Controls.Add(elementHost1);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FormAwait";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Waiting...";
            TopMost = true;
            ResumeLayout(false);
        }
    }
}
