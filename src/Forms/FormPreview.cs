/*
 * Shows a block of text in a scrollable, read-only, fixed-width box; callers create the form, pass
 * the text through SetText, then show it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace DrateTra.Forms
{
    /// <summary>
    /// Shows a read-only text, such as the elements a set evaluates to.
    /// </summary>
    public class FormPreview : Form
    {
        private readonly TextBox textPreview = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Font = new Font("Consolas", 9.75F) };

        public FormPreview()
        {
            Controls.Add(textPreview);
            ClientSize = new Size(360, 480);
            StartPosition = FormStartPosition.CenterParent;
            Text = "Set Preview";
        }

        public void SetText(string text)
        {
            // A Windows Forms multiline TextBox breaks lines only at CRLF, so each bare LF is
            // widened to CRLF before display.
            textPreview.Text = text.Replace("\n", "\r\n");
        }
    }
}
