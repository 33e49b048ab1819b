/*
 * One row of the set editor. Its grip starts a WPF drag that carries the row itself, and the line
 * methods show or hide the markers above and below it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DrateTra.Forms.Set_Editor
{
    /// <summary>
    /// Interaction logic for SetItem.xaml: one instruction row of the SetEditorControl.
    /// </summary>
    public partial class SetItem : UserControl
    {
        private readonly SetEditorControl _owner;

        public SetItem(SetEditorControl owner)
        {
            InitializeComponent();
            _owner = owner;
        }

        public void EnableAboveLine() => AboveLine.Visibility = Visibility.Visible;
        /// <summary>
        /// Hidden rather than Collapsed keeps the marker's space, so rows don't shift as markers
        /// toggle.
        /// </summary>
        public void DisableAboveLine() => AboveLine.Visibility = Visibility.Hidden;
        public void EnableBelowLine() => BelowLine.Visibility = Visibility.Visible;
        public void DisableBelowLine() => BelowLine.Visibility = Visibility.Hidden;

        private void Grip_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
                return;

            // DoDragDrop blocks until the drop completes or is cancelled, so the owner resets the
            // lines after either outcome.
            DragDrop.DoDragDrop(this, this, DragDropEffects.Move);
            _owner.ResetInstructionsLines();
        }
    }
}
