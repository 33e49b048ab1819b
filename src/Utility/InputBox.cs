/*
 * Shows a modal text-entry dialog as soon as it is constructed and stores the outcome in Result.
 * The text box content is kept only when the dialog ends with OK; any other ending leaves null.
 * The form stays referenced after closing so that Dispose can release it, which suits the using
 * pattern in the summary.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DrateTra.Utility
{
    /// <summary>
    /// Provides a customizable input dialog box with title, message, and default text options.
    /// Usage:
    /// using (var inputBox = new InputBox("Enter name", "Name Entry", "", 0, "icon_name")) // Adjusted optional parameter using ELROBEX Resource Icons (us the name as a string)
    ///   {
    ///       if (!string.IsNullOrEmpty(inputBox.Result))
    ///       {
    ///           // Handle result
    ///       }
    ///   }
    /// </summary>
    public class InputBox : IDisposable
    {
        /// <summary>
        /// Null only if ShowInputBox failed before creating the form, which is why Dispose checks
        /// it.
        /// </summary>
        private Form? _form { get; set; }
        public string? Result { get; }

        /// <summary>
        /// Blocks until the user closes the dialog because ShowDialog is modal, and Result never
        /// changes afterwards.
        /// </summary>
        public InputBox(string caption, string title, string defaultText = "", int maxLength = 0, string icon = null)
        {
            Result = ShowInputBox(caption, title, defaultText, maxLength, icon);
        }
        private string? ShowInputBox(string caption, string title, string defaultText = "", int maxLength = 0, string icon = null)
        {
            // Automatic scaling is off so the hard-coded pixel sizes and positions below keep
            // their layout.
            _form = new Form()
            {
                Width = 420,
                Height = 174,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                Text = title,
                StartPosition = FormStartPosition.CenterScreen,
                TopMost = true,
                MaximizeBox = false,
                MinimizeBox = false,
                AutoScaleMode = AutoScaleMode.None // Disable automatic scaling
            };
            Panel top = new Panel() { Dock = DockStyle.Top, Height = 89, BackColor = Color.White };
            Panel bottom = new Panel() { Dock = DockStyle.Bottom, Height = 47 };
            Label label = new Label()
            {
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
                TextAlign = ContentAlignment.MiddleLeft,
                Width = 380,
                Height = 40,
                AutoSize = false,
                Text = caption
            };
            TextBox textbox = new TextBox()
            {
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
                Width = 380,
                Text = defaultText
            };

            // A button's DialogResult becomes the value that ShowDialog returns, and that value
            // decides whether Result gets the text.
            Button okButton = new Button() { Text = "Okay", Width = 78, Height = 26, DialogResult = DialogResult.OK };
            okButton.Click += (sender, e) => { _form.Close(); };
            Button cancelButton = new Button() { Text = "Cancel", Width = 78, Height = 26, DialogResult = DialogResult.Cancel };
            cancelButton.Click += (sender, e) => { _form.Close(); };

            _form.Controls.Add(top);
            _form.Controls.Add(bottom);
            top.Controls.Add(textbox);
            top.Controls.Add(label);

            label.Location = new Point(12, 9);
            textbox.Location = new Point(12, 52);

            // Add Icon if it doesn't need to be null
            if (!string.IsNullOrEmpty(icon))
            {
                // The optional icon takes a 48-pixel column on the left, so the label and text box
                // move right by 48 and shrink by 48. For example, the text box goes from x 12 and
                // width 380 to x 60 and width 332, and its right edge stays at 392.
                PictureBox pb = new PictureBox()
                {
                    Width = 48,
                    Height = 48,
                    SizeMode = PictureBoxSizeMode.StretchImage,
                    Top = 10,
                    Left = 6
                };

                var resourceManager = Properties.Resources.ResourceManager;
                // The icon string is a resource name, and GetObject returns null for an unknown
                // name, which leaves the picture empty. A resource that is not a Bitmap makes the
                // cast throw.
                pb.Image = (Bitmap)resourceManager.GetObject(icon);
                top.Controls.Add(pb);
                pb.BringToFront();
                //Change main label and text box properties
                textbox.Left += 48;
                label.Left += 48;
                textbox.Width -= 48;
                label.Width -= 48;
            }

            // Zero means no limit is set here, so the TextBox keeps its default MaxLength.
            if (maxLength != 0) textbox.MaxLength = maxLength;

            bottom.Controls.Add(okButton);
            bottom.Controls.Add(cancelButton);

            // Each button is 78 wide, so OK spans 230 to 308 and Cancel spans 314 to 392, matching
            // the text box's right edge.
            okButton.Location = new Point(230, 10);
            cancelButton.Location = new Point(314, 10);

            // Enter presses OK and Escape presses Cancel.
            _form.AcceptButton = okButton;
            _form.CancelButton = cancelButton;
            // Closing from the title bar also returns Cancel and gives null. Pressing OK with an
            // empty box returns an empty string, not null.
            return _form.ShowDialog() == DialogResult.OK ? textbox.Text : null; // Return entered text or null if Cancel pressed
        }
        public void Dispose()
        {
            // The text was already copied into Result, so disposing the form does not affect it.
            if (_form != null) _form.Dispose();
        }
    }
}
