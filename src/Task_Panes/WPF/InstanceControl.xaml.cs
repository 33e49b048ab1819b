/*
 * A task-pane control that lists server code names and switches the active instance to the one the
 * user picks. OnActivated calls UpdateList, which rebuilds CodeNames on the dispatcher and
 * preselects the active instance's code name. The control is its own DataContext, so the list and
 * SelectedCodeName bind directly from XAML. ButtonSelect_OnClick shows a waiting form while it
 * awaits Manager.SetActiveByCodename, then hides the pane on success or logs out on failure.
 */
using DrateTra.Forms;
using DrateTra.Task_Panes.WPF.Utilities;
using DrateTra.Utility;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using static DrateTra.Task_Panes.WPF.Utilities.Utilities;

namespace DrateTra.Task_Panes.WPF
{
    /// <summary>
    /// Interaction logic for InstanceControl.xaml
    /// </summary>
    public partial class InstanceControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Being an ObservableCollection, each Clear and Add in UpdateList notifies the bound view,
        /// so it is only changed inside the dispatcher call.
        /// </summary>
        public ObservableCollection<string> CodeNames { get; } = new ObservableCollection<string>();

        public InstanceControl()
        {
            InitializeComponent();
            this.DataContext = this; // Data Binding
        }

        private string _selectedCodeName;
        public string SelectedCodeName
        {
            get { return _selectedCodeName; }
            set
            {
                _selectedCodeName = value;
                // The string must match the property name exactly, or bindings to SelectedCodeName
                // will not refresh.
                OnPropertyChanged("SelectedCodeName"); // Notify WPF about property changes
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Paired with BeforeCellEdit to re-enable the control once a cell edit ends; the
        /// dispatcher call allows either to be made from a non-UI thread.
        /// </summary>
        internal void AfterCellEdit()
        {
            InvokeOnDispatcher(this, () => { this.IsEnabled = true; });
        }

        internal void BeforeCellEdit()
        {
            InvokeOnDispatcher(this, () => { this.IsEnabled = false; });
        }

        internal void OnActivated()
        {
            UpdateList();
        }

        internal void OnLoad()
        {
        }

        /// <summary>
        /// Rebuilt from scratch on each call. For example, with server names c, a, b and b hidden,
        /// the list becomes a, c; if the active instance is b, the Contains check fails and
        /// SelectedCodeName keeps its earlier value.
        /// </summary>
        private void UpdateList()
        {
            InvokeOnDispatcher(this, () =>
            {
                CodeNames.Clear();

                // populate the list
                var _codeNames = Manager.serverCodeNames();
                // Sorting happens before filtering, so the visible names keep the sorted order.
                _codeNames.Sort();
                foreach (var _codename in _codeNames)
                {
                    if (!Manager.InstanceIsHidden(_codename)) CodeNames.Add(_codename);
                }

                // select the current instance
                Instance _instance = Manager.GetActiveInstance();
                // With no active instance, nothing is selected and the previous selection stays.
                if (_instance != null)
                {
                    // get the current codename
                    string _codename = _instance.GetCodename();
                    if (CodeNames.Contains(_codename)) SelectedCodeName = _codename;
                }
            });
        }

        private void CloseButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Hiding goes through the Windows Forms host on its own thread; if no host form
            // exists, nothing happens.
            TaskPaneInstance.s_Form?.InvokeWhenRequired(form =>
            {
                AddinModule.CurrentInstance?.HideInstance();
            });
        }

        private void ButtonSelect_OnClick(object sender, RoutedEventArgs e)
        {
            // Set by any catch block and read in finally to choose between logging out and hiding
            // the pane.
            bool thrown = false;
            using (FormAwait frmWaiting = FormAwait.Create("Switching Instances", "Please Wait..."))
            {
                frmWaiting.ShowAndAwaitTask(async () =>
                {
                    try
                    {
                        // Disabled for the whole switch so a second click cannot start another
                        // switch while one is running.
                        InvokeOnDispatcher(this, () => { this.IsEnabled = false; });
                        await Manager.SetActiveByCodename(this.SelectedCodeName, frmWaiting);
                    }
                    catch (System.Net.Http.HttpRequestException)
                    {
                        thrown = true;
                        frmWaiting.InvokeWhenRequired(form =>
                        {
                            MsgBox.Show("Unable to connect to server.", "ELROBEX Authentication", MessageBoxButton.OK, MessageBoxImage.Warning);
                        });
                    }
                    catch (UriFormatException)
                    {
                        thrown = true;
                        frmWaiting.InvokeWhenRequired(form =>
                        {
                            MsgBox.Show("Check Instance URL, URI Format is invalid.", "ELROBEX Authentication", MessageBoxButton.OK, MessageBoxImage.Warning);
                        });
                    }
                    catch (Exception ex)
                    {
                        thrown = true;
                        // These branches compare exact message text, so if the thrown message
                        // changes, the error falls through to the generic logged branch.
                        if (ex.Message == "No servers")
                            frmWaiting.InvokeWhenRequired(form => MsgBox.Show("You can not login due to having no servers accessable.", "ELROBEX Authentication", MessageBoxButton.OK, MessageBoxImage.Warning));
                        else if (ex.Message == "Could not get HomeDirectory")
                            frmWaiting.InvokeWhenRequired(form => MsgBox.Show("Could not access this server, check if you have appropriate access.", "ELROBEX Authentication", MessageBoxButton.OK, MessageBoxImage.Warning));
                        else
                        {
                            frmWaiting.InvokeWhenRequired(form =>
                            {
                                // Only unrecognised errors are written to the log; the known cases
                                // above show a message without logging.
                                Logging.GetDefaultInstance().LogException("Login Instance", "Instance Pane Login", "Failed to login", ex);
                                MsgBox.Show("An error occurred whilst trying to login.", "ELROBEX Authentication", MessageBoxButton.OK, MessageBoxImage.Warning);
                            });
                        }
                    }
                    finally
                    {
                        // Any failure logs the user out rather than leaving a half-switched
                        // instance; success closes the pane.
                        if (thrown)
                        {
                            TaskPaneInstance.s_Form?.InvokeWhenRequired(form =>
                            {
                                Manager.Logout();
                            });
                        }
                        else
                        {
                            TaskPaneInstance.s_Form?.InvokeWhenRequired(form =>
                            {
                                AddinModule.CurrentInstance?.HideInstance();
                            });
                        }
                        // Runs on both paths, so the control is always re-enabled after the switch
                        // attempt ends.
                        InvokeOnDispatcher(this, () => { this.IsEnabled = true; });
                    }
                });
            }
        }
    }
}
