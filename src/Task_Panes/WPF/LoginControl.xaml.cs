/*
 * Signs in either with a cloud account by email or to an instance URL with a username, chosen by
 * the selected tab. Entries are restored from application settings on load and saved before each
 * attempt. The control disables itself while a login runs and is re-enabled by LoginSuccess or
 * LoginFail. Each UI change in the internal methods is wrapped in Utilities.InvokeOnDispatcher.
 */
using DrateTra.Forms;
using DrateTra.Utility;
using Elrobex.API.Http;
using System;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;

namespace DrateTra.Task_Panes.WPF
{
    /// <summary>
    /// Interaction logic for LoginControl.xaml: sign in with a cloud account or to an instance URL.
    /// </summary>
    public partial class LoginControl : UserControl
    {
        public LoginControl()
        {
            InitializeComponent();
        }

        internal void AfterCellEdit()
        {
            Utilities.Utilities.InvokeOnDispatcher(this, () => { IsEnabled = true; });
        }

        /// <summary>
        /// Disables the whole control, every tab and button included, until AfterCellEdit
        /// re-enables it.
        /// </summary>
        internal void BeforeCellEdit()
        {
            Utilities.Utilities.InvokeOnDispatcher(this, () => { IsEnabled = false; });
        }

        internal void OnActivated()
        {
            Utilities.Utilities.InvokeOnDispatcher(this, () => { TextStatus.Text = Manager.IsAuthenticated() ? "Logged in." : ""; });
        }

        internal void OnLoad()
        {
            Utilities.Utilities.InvokeOnDispatcher(this, () =>
            {
                var settings = Properties.Settings.Default;
                TextEmail.Text = settings.username;
                TextInstanceUrl.Text = settings.local;
                TextUsername.Text = settings.usernameLocal;
                // The instance tab opens only when an instance URL is saved and no cloud email is;
                // with both saved the default tab stays.
                if (!string.IsNullOrEmpty(settings.local) && string.IsNullOrEmpty(settings.username)) TabInstance.IsSelected = true;
            });
        }

        internal void LoginFail()
        {
            Utilities.Utilities.InvokeOnDispatcher(this, () =>
            {
                IsEnabled = true;
                TextStatus.Text = "Login failed.";
            });
        }

        internal void LoginSuccess()
        {
            Utilities.Utilities.InvokeOnDispatcher(this, () =>
            {
                IsEnabled = true;
                // Only success clears the password; after a failure it stays for a retry.
                TextPassword.Clear();
                TextStatus.Text = "Logged in.";
            });
        }

        private async void ButtonLogin_OnClick(object sender, RoutedEventArgs e)
        {
            // The pane, not this control, is passed to the manager and receives LoginFail.
            var pane = (TaskPaneLogin)TaskPaneLogin.s_Form;
            var settings = Properties.Settings.Default;
            IsEnabled = false;
            TextStatus.Text = "Logging in...";
            // The cloud branch has no try. Failure is detected by IsAuthenticated being false
            // after the await, and it returns before the instance settings are touched.
            if (!TabInstance.IsSelected)
            {
                settings.username = TextEmail.Text;
                settings.Save();
                await Manager.Login(TextEmail.Text, TextPassword.Password, pane);
                if (!Manager.IsAuthenticated()) pane.LoginFail();
                return;
            }

            // Saved before the attempt, so the URL and username persist even when login fails.
            settings.local = TextInstanceUrl.Text;
            settings.usernameLocal = TextUsername.Text;
            settings.Save();
            try
            {
                await Manager.LoginInstance(TextInstanceUrl.Text, TextUsername.Text, TextPassword.Password, pane);
            }
            catch (Exception ex)
            {
                // Connection errors and malformed URLs get their own warnings, HttpError gets none
                // here, and any other exception is logged with a generic warning. In every case
                // the pane's LoginFail then re-enables the control.
                if (ex is HttpRequestException)
                    MsgBox.Show("Unable to connect to server.", "ELROBEX Authentication", MessageBoxButton.OK, MessageBoxImage.Warning);
                else if (ex is UriFormatException)
                    MsgBox.Show("Check Instance URL, URI Format is invalid.", "ELROBEX Authentication", MessageBoxButton.OK, MessageBoxImage.Warning);
                else if (!(ex is HttpError))
                {
                    Logging.GetDefaultInstance().LogException("Login Instance", "Login Pane", "Failed to login", ex);
                    MsgBox.Show("An error occurred whilst trying to login.", "ELROBEX Authentication", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                pane.LoginFail();
            }
        }
    }
}
