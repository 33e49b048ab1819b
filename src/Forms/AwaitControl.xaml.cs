/*
 * WPF content for the waiting dialog. It shows a primary and a secondary line of text and an
 * optional cancel button, and it forwards a cancel click to the FormAwait that hosts it.
 * Initialize stores that owner and sets the first texts. Each text update is dispatched to the
 * control's UI thread, so callers can be on any thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace DrateTra.Forms
{
    /// <summary>
    /// Interaction logic for AwaitControl.xaml
    /// </summary>
    public partial class AwaitControl : UserControl
    {
        private FormAwait _owner;
        public AwaitControl()
        {
            InitializeComponent();
        }

        internal void Initialize(FormAwait owner, string primaryText, string secondaryText, bool canCancel)
        {
            _owner = owner;

            SetText(primaryText, secondaryText, canCancel);
        }

        internal void SetText(string primaryText, string secondaryText, bool canCancel)
        {
            // Dispatcher.Invoke runs the update synchronously on the control's own thread, so the
            // call returns only after the text has been applied.
            Dispatcher.Invoke(new Action(delegate
            {
                PrimaryText.Text = primaryText;
                SecondaryText.Text = secondaryText;
                ButtonCancel.Visibility = canCancel ? Visibility.Visible : Visibility.Collapsed;
            }));
        }

        /// <summary>
        /// The cancel button's visibility stays as the last three-argument call left it.
        /// </summary>
        internal void SetText(string primaryText, string secondaryText)
        {
            Dispatcher.Invoke(new Action(delegate
            {
                PrimaryText.Text = primaryText;
                SecondaryText.Text = secondaryText;
            }));
        }

        private void ButtonCancel_OnClick(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                // Disabling the button stops a second press. _owner is null only if Initialize was
                // never called, and then nothing is cancelled.
                ButtonCancel.IsEnabled = false;
            }));
            _owner?.Cancel();
        }
    }
}
