/*
 * WPF body of the message box: a text block, an icon and four buttons (OK, Cancel, Yes and No).
 * Initialize stores the owning FormMessageBox and then, on the control's UI thread, fills in the
 * text, chooses which buttons show and picks the icon. Each button's click handler reports its
 * fixed DialogResult to the owner, which closes the form. The handlers rely on _owner having been
 * set by Initialize.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace DrateTra.Forms
{
    /// <summary>
    /// Interaction logic for MessageBoxControl.xaml
    /// </summary>
    public partial class MessageBoxControl : UserControl
    {
        private FormMessageBox _owner;

        /// <summary>
        /// Reads and writes the text of the message TextBlock directly.
        /// </summary>
        internal string Message
        {
            get => TextBlock_Message.Text;
            set => TextBlock_Message.Text = value;
        }

        public void Initialize(FormMessageBox owner, string message, MessageBoxButton buttons, MessageBoxImage messageBoxImage)
        {
            _owner = owner;

            Dispatcher.Invoke(new Action(delegate
            {
                Message = message;
                DisplayButtons(buttons);
                DisplayImage(messageBoxImage);
            }));
        }

        private void DisplayButtons(MessageBoxButton button)
        {
            // Unused buttons are Hidden rather than Collapsed, so they keep their layout space and
            // the visible buttons stay in place. Keyboard focus starts on the first visible button
            // of each set.
            switch (button)
            {
                case MessageBoxButton.OKCancel:
                    Button_OK.Visibility = Visibility.Visible;
                    Button_OK.Focus();
                    Button_Cancel.Visibility = Visibility.Visible;
                    Button_Yes.Visibility = Visibility.Hidden;
                    Button_No.Visibility = Visibility.Hidden;
                    break;

                case MessageBoxButton.YesNo:
                    Button_Yes.Visibility = Visibility.Visible;
                    Button_Yes.Focus();
                    Button_No.Visibility = Visibility.Visible;
                    Button_OK.Visibility = Visibility.Hidden;
                    Button_Cancel.Visibility = Visibility.Hidden;
                    break;

                // For YesNoCancel, keyboard focus starts on Yes, not Cancel.
                case MessageBoxButton.YesNoCancel:
                    Button_Yes.Visibility = Visibility.Visible;
                    Button_Yes.Focus();
                    Button_No.Visibility = Visibility.Visible;
                    Button_Cancel.Visibility = Visibility.Visible;
                    Button_OK.Visibility = Visibility.Hidden;
                    break;

                // This branch covers MessageBoxButton.OK and any other value: only OK is shown and
                // focused.
                default:
                    Button_OK.Visibility = Visibility.Visible;
                    Button_OK.Focus();
                    Button_Yes.Visibility = Visibility.Hidden;
                    Button_No.Visibility = Visibility.Hidden;
                    Button_Cancel.Visibility = Visibility.Hidden;
                    break;
            }
        }

        private void DisplayImage(MessageBoxImage image)
        {
            string uriString = "pack://application:,,,/ELROBEX for Excel;component/WPFResources/info.png";

            // Only Hand selects the error image. In the WPF enum, Error and Stop share Hand's
            // value, so they do too. Warning, Exclamation (the MsgBox.Show default), Information,
            // Question and None all get the info image.
            switch (image)
            {
                case MessageBoxImage.Hand:
                {
                    uriString = "pack://application:,,,/ELROBEX for Excel;component/WPFResources/error.png";
                    break;
                }
                default:
                {
                    uriString = "pack://application:,,,/ELROBEX for Excel;component/WPFResources/info.png";
                    break;
                }
            }

            // The icon is set directly, so DisplayImage must run on the control's thread, which
            // Initialize ensures.
            Image_Icon.Source = new BitmapImage(new Uri(uriString));
        }
        
        /// <summary>
        /// Each click handler passes its fixed result to the owner, which sets DialogResult and
        /// closes the form.
        /// </summary>
        private void Button_OK_Click(object sender, RoutedEventArgs e)
        {
            _owner.OnButtonClick(System.Windows.Forms.DialogResult.OK);
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            _owner.OnButtonClick(System.Windows.Forms.DialogResult.Cancel);
        }

        private void Button_Yes_Click(object sender, RoutedEventArgs e)
        {
            _owner.OnButtonClick(System.Windows.Forms.DialogResult.Yes);
        }

        private void Button_No_Click(object sender, RoutedEventArgs e)
        {
            _owner.OnButtonClick(System.Windows.Forms.DialogResult.No);
        }

        public MessageBoxControl()
        {
            InitializeComponent();
        }
    }
}
