/*
 * Shows a workview's dimensions in an Excel task pane as a drag-sortable list split into
 * selectable, row, column and hidden groups, and re-runs the workview when that layout changes.
 * UpdateWithDefinition finds the settings' model on the active instance's home modeller and fills
 * the list from the definition's positioning arrays. UpdateWorkview reads the list back in display
 * order, rewrites positioning and title defaults in the same settings object, and takes title
 * elements from the active sheet. It then executes the workview remotely and polls the job until
 * it finishes, is aborted or is cancelled. The settings field is the shared state, so
 * UpdateWithDefinition must run before a move or a button click can rebuild anything.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using AddinExpress.XL;
using ELROBEXControlLibrary;
using ELROBEXControlLibrary.Utility;
using DrateTra.Forms;
using DrateTra.Properties;
using DrateTra.Utility;
using DrateTra.Workviews;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Elrobex.API;
using Elrobex.API.Responses.Platform;
using Elrobex.API.Responses.Workview;
using Elrobex.API.Utility;
using Utilities = DrateTra.Utility.Utilities;
using Excel = Microsoft.Office.Interop.Excel;

namespace DrateTra
{
    /// <summary>
    /// The add-in Excel taskpane/ctp class.
    /// </summary>
    public class adxExcelTaskPivotPanel : ADXExcelTaskPane
    {
        /// <summary>
        /// Model ID copied from the last settings given to UpdateWithDefinition, even when no
        /// matching model is found; it is passed on to the set editor.
        /// </summary>
        private string _modelID;
        private SortableListing sortableListing;
        private Label labelError;
        /// <summary>
        /// Settings last given to UpdateWithDefinition; UpdateWorkview changes this object in place
        /// and throws while it is null.
        /// </summary>
        private WorkviewSettings settings = null;
        /// <summary>
        /// Model entry matched by ID in the last successful UpdateWithDefinition.
        /// </summary>
        private JObject model = null;

        /// <summary>
        /// The pane starts hidden at a fixed width, and starts disabled if Excel is already editing
        /// a cell when it is created.
        /// </summary>
        public adxExcelTaskPivotPanel()
        {
            InitializeComponent();
            ADXBeforeCellEdit += AdxExcelTaskPivotPanel_ADXBeforeCellEdit;
            ADXAfterCellEdit += AdxExcelTaskPivotPanel_ADXAfterCellEdit;
            if (Utilities.IsInEditMode(AddinModule.CurrentInstance.ExcelApp))
                Enabled = false;
            Visible = false;
            Width = 295;
        }
        /// <summary>
        /// Together with the before-edit handler below, this keeps the pane disabled while Excel
        /// edits a cell, so no layout change can start mid-edit.
        /// </summary>
        private void AdxExcelTaskPivotPanel_ADXAfterCellEdit(object sender, ADXAfterCellEditEventArgs e)
        {
            Enabled = true;
        }

        private void AdxExcelTaskPivotPanel_ADXBeforeCellEdit(object sender, ADXBeforeCellEditEventArgs e)
        {
            Enabled = false;
        }

        /// <summary>
        /// Appends one listing item per positioning entry, in array order, under the group added
        /// just before. "dimension" entries show the model's name for that ID with the tree icon;
        /// "header" entries get codes customerHeader0, customerHeader1 and so on, and the ref
        /// counter carries the number across all four sections so the codes stay unique. Any other
        /// Type is skipped. Each item's Tag is its PositioningData, which UpdateWorkview reads
        /// back.
        /// </summary>
        private void UpdateDimensionSection(JObject model, PositioningData[] positioningData, ref int customHeaderCount)
        {
            // Opaque light grey for items, unlike the fully transparent colour used for the group
            // rows.
            var color = Color.FromArgb(255, 243, 243, 243);
            for (var i = 0; i < positioningData.Length; i++)
            {
                var data = positioningData[i];
                switch (data.Type)
                {
                    case "dimension":
                        var dimension = Schema.DimensionForId(model, data.ID);
                        var nameToShow = (string)dimension["name"];
                        sortableListing.ItemAdd(data.ID, nameToShow, color, true, new[]
                        {
                            Resources.file_tree
                        }, data);
                        break;
                    case "header":
                        sortableListing.ItemAdd($"customerHeader{customHeaderCount++}", "Custom Header", color, true, new Image[0], data);
                        break;
                }
            }
        }

        /// <summary>
        /// Settings are stored before any check, so later handlers see them even when the error
        /// label ends up showing. The error label is shown when there is no active instance, no
        /// home modeller or no model with the settings' ID. Otherwise the list is rebuilt with four
        /// groups in a fixed order, and their display names are the exact keys UpdateWorkview
        /// switches on.
        /// </summary>
        public void UpdateWithDefinition(WorkviewSettings settings)
        {
            this.settings = settings;
            var white = Color.White;
            BackColor = white;
            sortableListing.BackColor = white;
            var transparent = Color.FromArgb(0, 255, 255, 255);
            var instance = Manager.GetActiveInstance();
            if (instance == null)
            {
                UpdateWithError();
                return;
            }
            var homeModeller = instance.GetHomeModeller();
            if (homeModeller == null)
            {
                UpdateWithError();
                return;
            }
            _modelID = settings.ModelID;
            var foundModel = false;
            var models = (JArray)homeModeller["models"];
            JObject model = null;
            // If no entry matches, model is left holding the last entry checked, which is why
            // foundModel and not a null test decides the outcome.
            for (var i = 0; i < models.Count; i++)
            {
                model = (JObject)models[i];
                var modelID = (string)model["id"];
                if (modelID == settings.ModelID)
                {
                    foundModel = true;
                    break;
                }
            }
            if (foundModel == false)
            {
                UpdateWithError();
                return;
            }
            this.model = model;
            labelError.Visible = false;
            sortableListing.Visible = true;
            sortableListing.BatchStart();
            // Clearing first drops the previous groups and items, so repeated calls do not pile up
            // sections.
            sortableListing.ItemsClear();
            var customHeaderCount = 0;
            // Every group gets the same code, "code"; UpdateWorkview tells groups apart by type
            // and display name only.
            sortableListing.GroupAdd("code", "Selectable Dimension", transparent, false, new Image[0], null);
            UpdateDimensionSection(model, settings.Definition.Positioning.Titles, ref customHeaderCount);
            sortableListing.GroupAdd("code", "On Rows", transparent, false, new Image[0], null);
            UpdateDimensionSection(model, settings.Definition.Positioning.Rows, ref customHeaderCount);
            sortableListing.GroupAdd("code", "On Columns", transparent, false, new Image[0], null);
            UpdateDimensionSection(model, settings.Definition.Positioning.Columns, ref customHeaderCount);
            sortableListing.GroupAdd("code", "Hidden Dimensions", transparent, false, new Image[0], null);
            UpdateDimensionSection(model, settings.Definition.Positioning.Hidden, ref customHeaderCount);
            sortableListing.BatchStop();
        }

        /// <summary>
        /// Only visibility changes; the listing keeps whatever items it held.
        /// </summary>
        private void UpdateWithError()
        {
            sortableListing.Visible = false;
            labelError.Visible = true;
        }

        /// <summary>
        /// A move ending at index 0 is cancelled so that no item can sit above the first group row.
        /// UpdateWorkview depends on this, because an item before any group would be looked up
        /// under the empty category key, which is never added.
        /// </summary>
        private void sortableListing_ItemMoveEnd(object sender, EventArgs e)
        {
            var moveEvent = (SortableListingItemMoveEndEventArgs)e;
            if(moveEvent.Index == 0)
            {
                moveEvent.Cancel = true;
                return;
            }
            // When this check returns true the rebuild is skipped, but the move itself is not
            // cancelled.
            if (Utilities.CheckAndAlertEditMode()) return;

            UpdateWorkview();
        }

        /// <summary>
        /// Opens the set editor for the clicked item and re-runs UpdateWorkview when it saves. The
        /// definition is looked up by the item's code among the definition's dimensions and is null
        /// when no key matches, as for the customerHeaderN codes.
        /// </summary>
        private async void sortableListing_ItemButtonClick(object sender, EventArgs e)
        {
            var buttonEvent = (SortableListingButtonEventArgs)e;
            var editor = new FormSetEditor();

            editor.OnSave += UpdateWorkview;
            // The editor is filled when it is shown, so it reads the settings as they are at that
            // moment.
            editor.OnShow += () =>
            {
                var definition = settings.Definition.Dimensions.FirstOrDefault(x => x.Key == buttonEvent.Item.getCode()).Value;
                editor.Update(settings, buttonEvent.Item.getCode(), buttonEvent.Item.getDisplayName(), _modelID, definition);
            };
            editor.ShowDialog();
        }

        /// <summary>
        /// Rebuilds positioning from the list order, completes the titles, adopts element choices
        /// written on the active sheet, then executes the workview behind a waiting form.
        /// </summary>
        private void UpdateWorkview()
        {
            if (settings == null || settings.Definition == null)
            {
                throw new Exception("Definition is empty");
            }
            // Each group row opens a category keyed by its display name, and every following
            // item's Tag is appended to it. For example, rows [Selectable Dimension, A, On Rows,
            // B, C, On Columns, Hidden Dimensions] give {Selectable Dimension: [A], On Rows: [B,
            // C], On Columns: [], Hidden Dimensions: []}.
            var sortableCategory = new OrderedDictionary<string, List<PositioningData>>();
            var currentCategory = "";
            for(int i = 0; i < sortableListing.Items.Count; i++)
            {
                var item = sortableListing.Items[i];
                if (item is SortableListingGroup)
                {
                    currentCategory = item.getDisplayName();
                    sortableCategory.Add(currentCategory, new List<PositioningData>());
                    continue;
                }
                sortableCategory[currentCategory].Add((PositioningData)item.Tag);
            }
            var jsonToken = JObject.FromObject(settings.Metadata);

            var rows = new List<PositioningData>();
            var columns = new List<PositioningData>();
            var titles = new List<PositioningData>();
            var hidden = new List<PositioningData>();
            // Starts from the definition's own titles; every metadata dimension without one gets a
            // new title listing all its element names, with the first as default. A dimension with
            // no elements makes namesList[0] throw.
            var dicTitle = new Dictionary<string, Title>();
            foreach (var titleEntry in settings.Definition.Titles)
            {
                dicTitle.Add(titleEntry.Key, titleEntry.Value);
            }
            foreach (var dimensionToken in (JArray)jsonToken["metadata"]["dimensions"])
            {
                var id = (string)dimensionToken["id"];
                if (!dicTitle.ContainsKey(id))
                {
                    var namesList = new List<TitleData>();
                    foreach (var element in (JArray)dimensionToken["elements"])
                    {
                        namesList.Add(new TitleData()
                        {
                            Name = (string)element["name"]
                        });
                    }
                    var title = new Title()
                    {
                        Default = namesList[0],
                        Elements = namesList,
                        Dimension = (string)dimensionToken["name"]
                    };
                    dicTitle.Add(id, title);
                }
            }

            // Only dimensions left in the Selectable Dimension group go into this map, which
            // replaces Definition.Titles, so titles of dimensions moved to other groups are
            // dropped.
            var selectableTitles = new OrderedDictionary<string, Title>();
            foreach (var kp in sortableCategory)
            {
                switch (kp.Key)
                {
                    case "Selectable Dimension":
                        foreach (var title in kp.Value)
                        {
                            titles.Add(title);
                            // Entries with a null ID keep their slot in the positioning arrays but
                            // change neither the titles nor the dimension positioning.
                            if (title.ID != null)
                            {
                                selectableTitles.Add(title.ID, dicTitle[title.ID]);
                                settings.Definition.Dimensions[title.ID].Positioning = "titles";
                            }
                        }
                        break;
                    case "On Rows":
                        foreach (var title in kp.Value)
                        {
                            rows.Add(title);
                            if (title.ID != null)
                                settings.Definition.Dimensions[title.ID].Positioning = "rows";
                        }
                        break;
                    case "On Columns":
                        foreach (var title in kp.Value)
                        {
                            columns.Add(title);
                            if (title.ID != null)
                                settings.Definition.Dimensions[title.ID].Positioning = "columns";
                        }
                        break;
                    case "Hidden Dimensions":
                        foreach (var title in kp.Value)
                        {
                            hidden.Add(title);
                            if (title.ID != null)
                                settings.Definition.Dimensions[title.ID].Positioning = "hidden";
                        }
                        break;
                }
            }

            // The arrays are replaced wholesale, so the stored positioning order is exactly the
            // list order.
            settings.Definition.Positioning.Hidden = hidden.ToArray();
            settings.Definition.Positioning.Columns = columns.ToArray();
            settings.Definition.Positioning.Rows = rows.ToArray();
            settings.Definition.Positioning.Titles = titles.ToArray();


            // For each selectable title, Default becomes the element named by its positioning
            // entry, falling back to the first element. With elements [North, South], "South"
            // gives default South; "West" gives default North and Element stays "West"; an empty
            // Element gives default North and Element is set to "North".
            foreach(PositioningData title in settings.Definition.Positioning.Titles)
            {
                foreach (var titleEntry in selectableTitles)
                {
                    if (titleEntry.Key == title.ID)
                    {
                        titleEntry.Value.Default = titleEntry.Value.Elements.FirstOrDefault(x => x.Name == title.Element);
                        if(titleEntry.Value.Default == null && titleEntry.Value.Elements.Count > 0)
                            titleEntry.Value.Default = titleEntry.Value.Elements[0];
                        if(string.IsNullOrEmpty(title.Element) && titleEntry.Value.Default != null)
                            title.Element = titleEntry.Value.Default.Name;
                    }
                }
            }
            settings.Definition.Titles = selectableTitles;

            // Construct the Workview

            var instance = Instance.GetElrobexInstance(false);
            // Without an instance the user gets an error box and nothing reaches the sheet or the
            // service, though the settings changes above remain.
            if(instance == null)
            {
                this.InvokeWhenRequired(form =>
                {
                    MsgBox.Show("There was an issue trying to retrieve this workview.",
                                "ELROBEX",
                                System.Windows.MessageBoxButton.OK,
                                System.Windows.MessageBoxImage.Error);
                });

                return;
            }


            // The active sheet's rows 7 to 29 are read as a title block, with a dimension label in
            // column A and a chosen element in column B.
            var excelApp = AddinModule.CurrentInstance.ExcelApp;
            var worksheet = (Excel.Worksheet)excelApp.ActiveSheet;

            if(worksheet != null)
            {
                var breakOut = false;
                for (var i = 0; i < settings.Definition.Positioning.Titles.Length; i++)
                {
                    var gotElementFromSelection = false;
                    // For example, A7 "Region:" and B7 "South" give the label "region", compared
                    // with the lower-cased dimension name of this title; if "south" matches an
                    // element regardless of case, Element is set to "South" as written in the
                    // cell. An empty A cell ends the whole scan for every remaining title, and an
                    // empty B cell skips only that row.
                    for (var j = 7; j < 30; j++)
                    {
                        var cellValue = ((Excel.Range)worksheet.Cells[j, 1]).Value?.ToString();
                        var elementValue = ((Excel.Range)worksheet.Cells[j, 2]).Value?.ToString();
                        if (string.IsNullOrEmpty(cellValue))
                        {
                            breakOut = true;

                            break;
                        }
                        if (string.IsNullOrEmpty(elementValue))
                            continue;
                        cellValue = cellValue.Replace(":", "").ToLower();
                        foreach (var title in dicTitle)
                        {
                            if (settings.Definition.Positioning.Titles[i].ID == title.Key && title.Value.Dimension.ToLower() == cellValue)
                            {
                                if(title.Value.Elements.Any(x => x.Name.ToLower() == elementValue.ToLower()))
                                {
                                    settings.Definition.Positioning.Titles[i].Element = elementValue;
                                }
                                // A matching label ends the row search for this title even when
                                // the element was not accepted, so later rows with the same label
                                // are not tried.
                                gotElementFromSelection = true;
                                break;
                            }
                        }
                        if(gotElementFromSelection)
                        {
                            break;
                        }
                    }
                    if(breakOut)
                    {
                        break;
                    }
                }
            }
            // Built only after all the changes above, so the executed workview uses the new
            // positioning, titles and sheet selections.
            var workview = Workview.CreateFromWorkviewSettings(settings);

            // The same source is handed to the waiting form and checked by the polling loop, which
            // is how a cancel there ends polling.
            var cancelSource = new CancellationTokenSource();
            using (var frmWaiting = FormAwait.Create(
                                $"Requesting Workview ({workview.Name})",
                                "Please Wait...",
                                cancelSource))
            {
                frmWaiting.ShowAndAwaitTask(async () =>
                {
                    string jobID = string.Empty;
                    try
                    {
                        // Authentication is checked on the form's thread; "Not Authenticated" is
                        // the exact text the handler below matches, lower-cased, to show the login
                        // warning instead of the generic error.
                        frmWaiting.InvokeWhenRequired(form =>
                        {
                            if (!instance.LoginIfRequired(false))
                                throw new Exception("Not Authenticated");
                        });
                        if (workview != null)
                        {
                            frmWaiting.SetText($"Requesting Workview ({workview.Name})", "Executing Workview...");

                            // ConfigureAwait(false) lets the rest run off the UI thread, which is
                            // why later sheet and interface work goes through InvokeWhenRequired.
                            jobID = await workview.ExecuteExAsync("model.service").ConfigureAwait(false);
                            if (string.IsNullOrEmpty(jobID)) throw new Exception("JobID is null");

                            // Metadata is refreshed only when settings.Time is five or more
                            // minutes before the current UTC time: 4 minutes old skips the
                            // refresh, 5 minutes old performs it.
                            if (DateTime.UtcNow >= settings.Time.AddMinutes(5))
                            {
                                frmWaiting.SetText($"Requesting Workview ({workview.Name})", "Updating Worksheet Metadata...");
                                await workview.RefreshMetaData();
                            }
                            frmWaiting.SetText($"Requesting Workview ({workview.Name})", "Waiting for Response...");

                            // Polls once a second. "aborted" throws, "finished" applies the
                            // response on the form's thread and returns, "started" reports
                            // progress, and any other status just waits. Once cancellation is
                            // requested the loop ends by throwing TaskCanceledException.
                            await Task.Run(async () =>
                            {
                                while (!cancelSource.IsCancellationRequested)
                                {
                                    var response = await Instance.ElrobexApi.Model.WorkviewExecuteReturnAsync(jobID, false, instance.WorkviewService).ConfigureAwait(false);
                                    // A failed lookup ends polling through the general handler,
                                    // which shows the generic error.
                                    if (response.Success == false)
                                    {
                                        throw new Exception("Job does not exist");
                                    }
                                    switch (response.Job.Status)
                                    {
                                        case "aborted":
                                            frmWaiting.SetText($"Requesting Workview ({workview.Name})", "Error Aborted...");
                                            throw new Exception("Job aborted");
                                        case "finished":
                                            frmWaiting.SetText($"Requesting Workview ({workview.Name})", "Creating Worksheet...");
                                            frmWaiting.InvokeWhenRequired(control =>
                                            {
                                                workview.ProcessResponse(response);
                                            });
                                            return;
                                        case "started":
                                            // Progress is measured in cells, so a 40-row by
                                            // 25-column job that has processed 312 shows "312 /
                                            // 1000 Loaded...".
                                            var totalCells = response.Job.Columns * response.Job.Rows;
                                            frmWaiting.SetText($"Requesting Workview ({workview.Name})", $"{response.Job.Processed} / {totalCells} Loaded...");
                                            break;
                                        default:
                                            break;
                                    }
                                    await Task.Delay(1000);
                                }
                                // Throwing here sends a cancel-ended loop into the cancellation
                                // handler, which releases the job on the service.
                                throw new TaskCanceledException();
                            }, cancelSource.Token);

                            // The workbook recalculation and interface refresh are skipped when
                            // the run was cancelled.
                            if(!cancelSource.IsCancellationRequested)
                                frmWaiting.InvokeWhenRequired(form =>
                                {
                                    Manager.Recalculate(true);
                                    AddinModule.CurrentInstance.HideExplore();
                                    var live = Manager.WorksheetCheckForLive(workview.Worksheet);
                                    AddinModule.CurrentInstance.UpdateUserInterface(live);
                                });
                        }
                    }
                    catch (TaskCanceledException)
                    {
                        frmWaiting.SetText($"Requesting Workview ({workview.Name})", "Cancelling...");
                        // If cancellation came before a job ID was returned there is no job to
                        // release; otherwise the same return call is sent with its flag set to
                        // true for that job.
                        if (String.IsNullOrEmpty(jobID) == false)
                        {
                            await Instance.ElrobexApi.Model.WorkviewExecuteReturnAsync(jobID, true, instance.WorkviewService).ConfigureAwait(false);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Messages are matched lower-cased against fixed texts, so a change to a
                        // thrown message's wording sends it to the default branch's generic error.
                        switch (ex.Message.ToLower())
                        {
                            case "workview missing columns or rows":
                                this.InvokeWhenRequired(form =>
                                {
                                    MsgBox.Show("Workview failed, has either no columns or no rows.",
                                            "ELROBEX Login Failed",
                                            System.Windows.MessageBoxButton.OK,
                                            System.Windows.MessageBoxImage.Warning);
                                });
                                break;
                            case "not authenticated":
                                this.InvokeWhenRequired(form =>
                                {
                                    MsgBox.Show("Failed to authenticate with instance.",
                                            "ELROBEX Login Failed",
                                            System.Windows.MessageBoxButton.OK,
                                            System.Windows.MessageBoxImage.Warning);
                                });
                                break;
                            default:
                                this.InvokeWhenRequired(form =>
                                {
                                    MsgBox.Show("There was an issue trying to retrieve this workview.",
                                                "ELROBEX",
                                                System.Windows.MessageBoxButton.OK,
                                                System.Windows.MessageBoxImage.Error);
                                });
                                break;
                        }
                        if (ex.Message.ToLower() != "not authenticated")
                        {
                            this.InvokeWhenRequired(form =>
                            {

                                MsgBox.Show("There was an issue trying to retrieve this workview.",
                                                        "ELROBEX",
                                                        System.Windows.MessageBoxButton.OK,
                                                        System.Windows.MessageBoxImage.Error);
                            });
                        }
                    }
                });
            }
        }

        #region WinForms AddIn Stuff

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose( bool disposing )
        {
            // Only the designer's component container is disposed here before the base class
            // cleans up.
            if( disposing )
                if (this.components != null)
                    this.components.Dispose();
            base.Dispose( disposing );
        }

        /// <summary>
        /// Designer container for non-visual components; InitializeComponent adds none, so it stays
        /// null.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(adxExcelTaskPivotPanel));
            this.labelError = new System.Windows.Forms.Label();
            this.sortableListing = new ELROBEXControlLibrary.SortableListing();
            this.SuspendLayout();
            //
            // labelError
            //
            this.labelError.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelError.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.labelError.Location = new System.Drawing.Point(12, 9);
            this.labelError.Name = "labelError";
            this.labelError.Size = new System.Drawing.Size(245, 133);
            this.labelError.TabIndex = 1;
            this.labelError.Text = "There is no active connection to this Workview. \r\n\r\nCheck that you are logged in" +
    ", have the correct instance set as active and have at least Analyst or Modeller " +
    "privileges.";
            this.labelError.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.labelError.Visible = false;
            //
            // sortableListing
            //
            this.sortableListing.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.sortableListing.BackColor = System.Drawing.Color.White;
            this.sortableListing.Location = new System.Drawing.Point(0, 0);
            this.sortableListing.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.sortableListing.Name = "sortableListing";
            this.sortableListing.Size = new System.Drawing.Size(269, 568);
            this.sortableListing.TabIndex = 0;
            this.sortableListing.ItemMoveEnd += new System.EventHandler(this.sortableListing_ItemMoveEnd);
            this.sortableListing.ItemButtonClick += new System.EventHandler(this.sortableListing_ItemButtonClick);
            //
            // adxExcelTaskPivotPanel
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(269, 570);
            this.Controls.Add(this.labelError);
            this.Controls.Add(this.sortableListing);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Location = new System.Drawing.Point(0, 0);
            this.Name = "adxExcelTaskPivotPanel";
            this.Text = "Workview";
            this.ResumeLayout(false);

        }

        #endregion
    }
}
