/*
 * Shows a resizable window with a formula text box filling the area above a Save/Cancel bar. Save
 * passes the current text to the caller's onSave callback and closes with DialogResult.OK; Cancel
 * and Escape close without calling it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DrateTra.Utility;
using FastColoredTextBoxNS;

namespace DrateTra.Forms
{
    /// <summary>
    /// Edits an ELROBEX formula with syntax highlighting; Save hands the text back.
    /// </summary>
    public class FormFormulaEditor : Form
    {
        private readonly FastColoredTextBox textFormula = new FastColoredTextBox { Dock = DockStyle.Fill };

        /// <summary>
        /// Private, so forms are made through Open.
        /// </summary>
        private FormFormulaEditor(string formula, Action<string> onSave)
        {
            var panelButtons = new Panel { Dock = DockStyle.Bottom, Height = 40, Width = 584 };
            var buttonSave = new Button { Text = "Save", Anchor = AnchorStyles.Top | AnchorStyles.Right, Location = new Point(416, 8) };
            // The buttons are anchored top-right so they follow the right edge when the window is
            // resized; their positions assume the 584-pixel width.
            var buttonCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Anchor = AnchorStyles.Top | AnchorStyles.Right, Location = new Point(497, 8) };
            buttonSave.Click += (s, e) =>
            {
                onSave(textFormula.Text);
                DialogResult = DialogResult.OK;
                Close();
            };
            buttonCancel.Click += (s, e) => Close();
            panelButtons.Controls.AddRange(new Control[] { buttonSave, buttonCancel });
            // The fill control is added before the bottom panel so it takes only the space the
            // panel leaves.
            Controls.Add(textFormula);
            Controls.Add(panelButtons);
            CancelButton = buttonCancel;
            ClientSize = new Size(584, 300);
            StartPosition = FormStartPosition.CenterParent;
            Text = "Formula Editor";
            Utilities.SetupFormulaEditor(textFormula);
            Utilities.SetEditorText(textFormula, formula);
        }

        /// <summary>
        /// Opens the editor, as a dialog when <paramref name="modal"/> is set.
        /// </summary>
        public static Form Open(bool modal, string formula, Action<string> onSave)
        {
            // With modal set, ShowDialog blocks and the returned form is already closed but, like
            // any ShowDialog form, not disposed. Otherwise Open returns at once and onSave may run
            // later.
            var form = new FormFormulaEditor(formula, onSave);
            if (modal) form.ShowDialog();
            else form.Show();
            return form;
        }
    }
}
