/*
 * Shows a cell's audit history in a grid and fetches further pages on request. Initialize stores
 * the model, cube and cell coordinates and a first audit result on the UI thread. UpdateUI appends
 * that result's records and shows the request-more button only while the server reports more data.
 * RequestMore_Click logs in if needed, starts a server-side audit job, polls it once a second
 * until it finishes or aborts, and feeds the finished result back through UpdateUI. The control
 * stays disabled while a request runs, and the owner form is used for closing and for message
 * boxes.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Elrobex.API.Responses.Cube.Cell;
using DrateTra.Utility;

namespace DrateTra.Forms
{
    /// <summary>
    /// Interaction logic for CellHistoryControl.xaml
    /// </summary>
    public partial class CellHistoryControl : UserControl
    {
        /// <summary>
        /// Set as the grid's items source in the constructor, so records added here appear without
        /// rebinding; entries are only ever appended.
        /// </summary>
        public ObservableCollection<AuditRecord> AuditEntries { get; set; }

        private Instance _instance;
        private string _application;
        private string _cube;
        private string[] _elements;
        private AuditResult _lastResponse;
        private FormCellHistory _owner;

        public CellHistoryControl()
        {
            InitializeComponent();
            AuditEntries = new ObservableCollection<AuditRecord>();
            AuditDataGrid.ItemsSource = AuditEntries;
        }

        public void Initialize(FormCellHistory owner, Instance instance, string application, string cube, string[] elements, AuditResult response)
        {
            this.Dispatcher.Invoke(() => {
                _owner = owner;
                _instance = instance;
                _application = application;
                _cube = cube;
                _elements = elements;
                _lastResponse = response;

                UpdateUI();
            });
        }

        /// <summary>
        /// Appends rather than replaces, so each fetched page accumulates below earlier ones; when
        /// Records is null nothing changes, including the message text and button visibility.
        /// </summary>
        private void UpdateUI()
        {
            if (_lastResponse.Records != null)
            {
                TextBlock_Message.Text = "";

                foreach (var item in _lastResponse.Records)
                {
                    // The record is reformatted in place before it is added; timestamps that fail
                    // to parse are left as received.
                    if (DateTime.TryParse(item.Timestamp, out DateTime dateTime))
                    {
                        //Change Timestamp to be easier to read
                        item.Timestamp = dateTime.ToString("MMM dd, yyyy h:mm tt");
                    }

                    AuditEntries.Add(item);
                }

                if (_lastResponse.HasMore)
                {
                    // The message appears only when more data exists and the byte limit ended the
                    // page; it is cleared at the top of each update with records.
                    if (_lastResponse.ByteReadLimit)
                        TextBlock_Message.Text = "Maximum amount of read data per request read has been reached.";

                    Button_RequestMore.Visibility = Visibility.Visible;
                }
                else
                {
                    Button_RequestMore.Visibility = Visibility.Hidden;
                }
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            _owner.CloseClick();
        }

        private async void RequestMore_Click(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.Invoke(() => { this.IsEnabled = false; });

            AuditResult resultHistory = null;
            string jobId = string.Empty;

            CancellationTokenSource auditTaskCancelSource = new CancellationTokenSource();

            try
            {
                if (!await _instance.LoginIfRequiredAsync(_owner, false))
                    throw new Exception("Not Authenticated");

                // Passes the FileInfo of the last shown result; on the first click that comes from
                // the response given to Initialize.
                var response = await Instance.ElrobexApi.Model.CubeCellAuditAsync(_application, _cube, "", _elements, _lastResponse?.FileInfo, "collaborator.service");

                if (!response.Success)
                {
                    throw new Exception("Not Successful.");
                }

                jobId = response.JobID;

                // An unsuccessful poll throws and surfaces through this await into the general
                // catch. An aborted job leaves resultHistory null, so the grid stays as it is. Any
                // other status waits one second before polling again.
                await Task.Run(async () => {
                    while (!auditTaskCancelSource.IsCancellationRequested)
                    {
                        var auditReturn = await Instance.ElrobexApi.Model.CubeCellAuditReturnAsync(jobId, false, "collaborator.service");

                        if (!auditReturn.Success)
                        {
                            throw new Exception("Job does not exist.");
                        }

                        switch (auditReturn.Job.Status)
                        {
                            case "aborted":
                                return;
                            case "finished":
                                resultHistory = auditReturn.Job.Audit;
                                return;
                            default:
                                //Just wait
                                await Task.Delay(1000);
                                break;
                        }
                    }
                }, auditTaskCancelSource.Token);

                // Only a finished job's audit replaces _lastResponse, and the grid update is
                // marshalled back to the dispatcher.
                if (!auditTaskCancelSource.IsCancellationRequested)
                {
                    this.Dispatcher.Invoke(() => {
                        if (resultHistory != null)
                        {
                            _lastResponse = resultHistory;
                            UpdateUI();
                        }
                    });
                }
            }
            catch (TaskCanceledException)
            {
                //Ignore cancellation requests, but cancel request.
                if (!string.IsNullOrEmpty(jobId))
                {
                    // Unlike the polling call, this passes true as the second argument, and its
                    // result is not inspected.
                    await Instance.ElrobexApi.Model.CubeCellAuditReturnAsync(jobId, true, "collaborator.service").ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                Logging.GetDefaultInstance().Error("Cell History", "Initialization", ex.Message);

                this.Dispatcher.Invoke(() => { this.IsEnabled = true; });

                if (ex.Message.ToLower() == "not authenticated")
                {
                    _owner.InvokeWhenRequired(form => MsgBox.Show("Failed to authenticate with instance.", "MODLR Login Failed", MessageBoxButton.OK, MessageBoxImage.Exclamation));
                }
                else
                {
                    _owner.InvokeWhenRequired(form => MsgBox.Show("There was an issue trying to get cell history.", "MODLR", MessageBoxButton.OK, MessageBoxImage.Error));
                }
            }

            // Runs after success and after both handled failures, so every path that leaves the
            // try block re-enables the control.
            this.Dispatcher.Invoke(() => { this.IsEnabled = true; });
        }
    }
}
