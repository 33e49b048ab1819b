/*
 * Shows the audit history of one cube cell, named by application, cube and element names. On load
 * it opens a waiting dialog, logs in if needed, starts an audit job on the server, then polls that
 * job once a second until it finishes, aborts or is cancelled. A finished job's audit result goes
 * to a hosted history control and the form is shown. On cancellation it calls the audit-return
 * endpoint again with a true flag and closes the form; other failures are logged, reported in a
 * message box and also close it. One cancellation source ties together the dialog, the polling
 * loop and the check after it.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Elrobex.API;
using Elrobex.API.Responses;
using Elrobex.API.Responses.Cube.Cell;
using DrateTra.Utility;

namespace DrateTra
{
    public partial class FormCellHistory : Form
    {
        readonly Instance _instance;
        readonly string _application;
        readonly string _cube;
        readonly string[] _elements;
        private CancellationTokenSource _cancelSource;

        public FormCellHistory(Instance instance, string application, string cube, string[] elements)
        {
            InitializeComponent();

            _instance = instance;
            _application = application;
            _cube = cube;
            _elements = elements;

            // Work starts on Load rather than in the constructor, after every field above is
            // assigned.
            Load += FormCellHistory_Load;
        }

        private async void FormCellHistory_Load(object sender, EventArgs e)
        {
            Text = "Cell History [" + string.Join(", ", _elements) + "]";

            _cancelSource = new CancellationTokenSource();
            // Written only inside the polling task, and only when the job reports "finished";
            // otherwise it stays null.
            AuditResult auditResult = null;

            using var frmWaiting = Forms.FormAwait.Create("Searching History", "Please Wait...", _cancelSource);

            frmWaiting.ShowAndAwaitTask(async delegate
            {
                // Stays empty until the server returns a job, so the cancel handler can skip its
                // server call when no job was created.
                string jobID = string.Empty;

                try
                {
                    var authResult = await _instance.LoginIfRequiredAsync(frmWaiting);

                    // The catch below compares this message case-insensitively to choose the login
                    // warning, so changing the text changes which box appears.
                    if (!authResult)
                        throw new Exception("Not Authenticated");

                    AuditReturn result;

                    var response = await Instance.ElrobexApi.Model.CubeCellAuditAsync(_application, _cube, "", _elements);

                    if (!response.Success)
                        throw new Exception("Not Successful.");

                    jobID = response.JobID;
                    frmWaiting.SetText("Searching History", "Waiting for Response...");

                    // The token only stops the task if it is already cancelled before it starts.
                    // After that, a cancel is noticed at the next loop check, up to about a second
                    // later, because the delay takes no token.
                    await Task.Run(async () =>
                    {
                        while (!_cancelSource.IsCancellationRequested)
                        {
                            result = await Instance.ElrobexApi.Model.CubeCellAuditReturnAsync(jobID);

                            if (!result.Success)
                            {
                                throw new Exception("Job does not exist.");
                            }
                            else
                            {
                                var jobStatus = result.Job.Status;

                                if (jobStatus == "aborted")
                                {
                                    frmWaiting.SetText("Searching History", "Error Aborted...");
                                    throw new Exception("Job aborted.");
                                }
                                else if (jobStatus == "finished")
                                {
                                    auditResult = result.Job.Audit;
                                    return;
                                }
                            }

                            await Task.Delay(1000);
                        }
                        // Reached only when the loop stops on cancellation; this routes control
                        // into the TaskCanceledException handler below.
                        throw new TaskCanceledException();
                    }, _cancelSource.Token);

                    // If a cancel arrives after the job finished but before this check, the result
                    // is not shown.
                    if (!_cancelSource.IsCancellationRequested)
                        this.InvokeWhenRequired(form => Present(auditResult));
                }
                catch (TaskCanceledException)
                {
                    frmWaiting.SetText("Searching History", "Cancelling...");

                    if (!string.IsNullOrEmpty(jobID))
                    {
                        // The result is ignored; Close is still routed through InvokeWhenRequired,
                        // so continuing off the UI thread here is fine.
                        await Instance.ElrobexApi.Model.CubeCellAuditReturnAsync(jobID, true).ConfigureAwait(false);
                    }

                    this.InvokeWhenRequired(form => Close());
                }
                catch (Exception ex)
                {
                    Logging.GetDefaultInstance().Error("Cell History", "Initialization", ex.Message);

                    if (ex.Message.ToLower() == "not authenticated")
                    {
                        this.InvokeWhenRequired(form => Forms.MsgBox.Show("Failed to authenticate with instance.", "ELROBEX Login Failed", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning));
                    }
                    else
                    {
                        this.InvokeWhenRequired(form => Forms.MsgBox.Show("There was an issue trying to get cell history.", "ELROBEX", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error));
                    }

                    this.InvokeWhenRequired(form => Close());
                }
            });
        }

        internal void CloseClick()
        {
            // Goes through InvokeWhenRequired, the same way the load path makes its UI calls.
            this.InvokeWhenRequired((frm) => { frm.Close(); });
        }
        private void Present(AuditResult response)
        {
            // The handler is attached before Child is set, so the size adjustment also runs for
            // this first child.
            elementHost1.ChildChanged += (object sender, System.Windows.Forms.Integration.ChildChangedEventArgs e) => { DrateTra.Utility.Utilities.AdjustFormSize(this); };
            elementHost1.Child = new Forms.CellHistoryControl();

            var historyCtrl = elementHost1.Child as Forms.CellHistoryControl;
            historyCtrl.Initialize(this, _instance, _application, _cube, _elements, response);

            ShowInTaskbar = true;
            Application.DoEvents();
            Show();
        }
    }
}
