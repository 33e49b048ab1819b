/*
 * Shows a modal drop-down list and returns the picked entry. The private constructor fills the
 * combo box with display text and value pairs. The static ShowSelect builds the form, shows it,
 * and disposes it once it closes.
 */
using System.Drawing;
using System.Windows.Forms;
using DrateTra.Utility;

namespace DrateTra.Forms
{
    /// <summary>
    /// Asks the user to pick one item from a list.
    /// </summary>
    public class FormSelect : Form
    {
        private readonly ComboBox comboItems = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(12, 12), Width = 260 };

        private FormSelect(string title, string[] displayItems, string[] values)
        {
            var buttonOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(116, 44) };
            var buttonCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(197, 44) };
            // Display texts and values are paired by index, so values must be at least as long as
            // displayItems or indexing throws; extra values are ignored.
            for (int i = 0; i < displayItems.Length; i++)
                comboItems.Items.Add(new ComboBoxItem() { Text = displayItems[i], Value = values[i] });
            // Preselecting the first entry means OK yields an item whenever the list is non-empty;
            // with an empty list SelectedItem stays null.
            if (comboItems.Items.Count > 0) comboItems.SelectedIndex = 0;
            Controls.AddRange(new Control[] { comboItems, buttonOk, buttonCancel });
            AcceptButton = buttonOk;
            CancelButton = buttonCancel;
            ClientSize = new Size(284, 79);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = title;
        }

        /// <summary>
        /// Shows the list; returns the chosen item, or null when cancelled.
        /// </summary>
        internal static ComboBoxItem ShowSelect(string title, string[] displayItems, string[] values)
        {
            using (var form = new FormSelect(title, displayItems, values))
            {
                // The item is read before the using block disposes the form; Escape, Cancel or
                // closing the window gives null.
                return form.ShowDialog() == DialogResult.OK ? (ComboBoxItem)form.comboItems.SelectedItem : null;
            }
        }
    }
}
