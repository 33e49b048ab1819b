/*
 * Builds the explorer task pane of an Excel add-in: a tree of models and applications with their
 * workviews, cubes, dimensions and variables, and the export of a double-clicked workview into a
 * new worksheet. When the pane is activated and the user is authenticated, LoadInstance rebuilds
 * the tree from the active instance's home data and encodes each node's identity in a
 * colon-separated Tag. A double-click on a workview node requests the workview's definition, turns
 * its titles into WorkviewTitle selections and passes them to ExportWorkview. ExportWorkview
 * executes the workview and calls CreateSlice with Excel calculation switched to manual.
 * CreateSlice writes hidden metadata, titles and column and row headers, then either static values
 * or SelectionSet and CubeGet formulas, depending on the slice checkbox.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using AddinExpress.XL;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DrateTra.Utility;
using Excel = Microsoft.Office.Interop.Excel;

namespace DrateTra
{
	public partial class adxExcelTaskPaneExplore : ADXExcelTaskPane
    {
		/// <summary>
		/// Because it is static, every instance of this pane shares it. SetParent stores it, and
		/// both the cancel button and CreateSlice (for the active workbook) read it, so SetParent
		/// has to run before either is used.
		/// </summary>
		private static AddinModule module;

        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.TreeView treeView;
        private System.Windows.Forms.Button buttonCancel;
        /// <summary>
        /// Supplies the tree icons by index. LoadInstance uses 0 for models and the Applications
        /// root, 1 for apps, 7 for workview leaves, 8 for the Workviews folder, 9 for variables, 10
        /// for cubes and 11 for dimensions.
        /// </summary>
        private System.Windows.Forms.ImageList imageList;

        /// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// When checked, CreateSlice writes static values into the sheet; when unchecked, it writes
        /// SelectionSet formulas for titles and CubeGet formulas for data cells instead.
        /// </summary>
        private CheckBox chkSlice;
        /// <summary>
        /// LoadInstance reassigns it for each model to the first activity's activityid, or to empty
        /// when the model has none, and embeds it in that model's workview tags. After loading it
        /// holds the value for the last model processed.
        /// </summary>
        public string defaultApp = "";

		/// <summary>
		/// Constructor.
		/// </summary>
		public adxExcelTaskPaneExplore()
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();
		}

		/// <summary>
		/// Overwrites the static module reference, so the last pane to call this decides which
		/// module all panes use.
		/// </summary>
		public void SetParent(AddinModule mod) { module = mod; }

        /// <summary>
        /// Applies the same opaque dark background that Activated reapplies.
        /// </summary>
        private void adxExcelTaskPaneExplore_Load(object sender, EventArgs e)
        {
            BackColor = System.Drawing.Color.FromArgb(255, 30, 36, 66);
        }

        /// <summary>
        /// Scans the model's cubes array in order and returns the name of the first cube whose id
        /// equals cubeId, or an empty string when none matches. cubeId must be non-null because
        /// Equals is called on it, and the model must carry a cubes array.
        /// </summary>
        private string nameForCubeId(JObject model, string cubeId)
        {
            JArray cubes = (JArray)model["cubes"];
            for (int i = 0; i < cubes.Count; i++)
            {
                JObject cube = (JObject)cubes[i];
                string cid = (string)cube["id"];
                string cname = (string)cube["name"];
                if (cubeId.Equals(cid))
                {
                    return cname;
                }
            }
            return "";
        }
        /// <summary>
        /// Runs on each activation, so while authenticated the tree is cleared and rebuilt from the
        /// active instance every time. Otherwise the tree is only disabled and keeps whatever nodes
        /// it had.
        /// </summary>
        private void adxExcelTaskPaneExplore_Activated(object sender, EventArgs e)
        {
            BackColor = System.Drawing.Color.FromArgb(255, 30, 36, 66);
            if (Manager.IsAuthenticated())
            {
                SetControls(true);
                LoadInstance();
            }
            else
            {
                SetControls(false);
            }
        }

        /// <summary>
        /// Only the tree is toggled; the cancel button and slice checkbox stay usable whatever the
        /// value.
        /// </summary>
        public void SetControls(bool enabled)
        {
            this.treeView.Enabled = enabled;
        }

        /// <summary>
        /// Asks the shared module to hide this pane. Any exception, including one from a module
        /// that was never set, is swallowed, so the click never surfaces an error.
        /// </summary>
        private void buttonCancel_Click(System.Object sender, System.EventArgs e)
        {
            try
            {
                module.HideExplore();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Opens a workview: reads the node's Tag, fetches the workview definition, converts its
        /// title dimensions into default selections and hands everything to ExportWorkview. Nodes
        /// without a Tag, such as the Models and Applications roots, are ignored.
        /// </summary>
        private void treeView_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            TreeNode node = e.Node;
            string type = (string)node.Tag;

            if (type != null)
            {
                // Folder nodes tagged "workviews:..." do not contain the substring "workview:", so
                // only workview leaves reach the request below.
                if (type.Contains("workview:"))
                {
                    string[] parentTagParts = ((string)node.Parent.Tag).Split(':');
                    // LoadInstance builds tags as workview:model:activity:cube:workview, so a tag
                    // like "workview:m1:a2:c3:w4" yields modelid m1, activityid a2, cubeId c3 and
                    // workviewid w4.
                    string[] tagParts = type.Split(':');
                    string modelid = tagParts[1];
                    string activityid = tagParts[2];
                    // A model without activities produces a tag like "workview:m1::c3:w4", whose
                    // empty third part becomes a null activity id for the request.
                    if (activityid.Equals("")) activityid = null;
                    string cubeId = tagParts[3];
                    string workviewid = tagParts[4];
                    string workviewName = node.Text;
                    Instance i = Manager.GetActiveInstance();
                    JObject q = new JObject();
                    JArray tasks = new JArray();
                    // The login task goes first in the batch, so the workview task's answer is
                    // expected at index 1 of the results.
                    tasks.Add(i.LoginTask());
                    tasks.Add(i.WorkviewGet(modelid, activityid, workviewid));
                    q.Add("tasks", tasks);
                    // A null result is treated as no response at all and reported as a connection
                    // issue in the else branch.
                    JObject result = i.RequestBlocking(Manager.Service.collaborator, q);
                    if (result != null)
                    {
                        JArray results = (JArray)result["results"];
                        // Index 0 answers the login task; the workview definition is the second
                        // result and carries a string result code plus its titles.
                        JObject task = (JObject)results[1];
                        string status = (string)task["result"];
                        switch (status)
                        {
                            // Only the code "1" counts as success; "0" and any other value,
                            // including a missing one, fall to the warning below.
                            case "1":
                                // We need to get the slices from here
                                JObject titlelist = (JObject)task["titles"];
                                List<WorkviewTitle> titlesList = new List<WorkviewTitle>();
                                // Each property of titles is one title dimension keyed by its
                                // title id. Its dimension field and the names of its permitted
                                // elements become one WorkviewTitle; only element names are kept.
                                foreach (KeyValuePair<string, JToken> pair in titlelist)
                                {
                                    string titleId = pair.Key;
                                    JObject titleTask = (JObject)pair.Value;
                                    string dimension = (string)titleTask["dimension"];
                                    List<string> elements = new List<string>();
                                    JArray titleElements = (JArray)titleTask["elements"];
                                    for (int j = 0; j < titleElements.Count; j++)
                                    {
                                        JObject element = (JObject)titleElements[j];
                                        string name = (string)element["name"];
                                        elements.Add(name);
                                    }
                                    // A title dimension with no accessible elements has no default
                                    // to select, so the whole export stops here after the warning
                                    // rather than building a partial title list.
                                    if (elements.Count == 0)
                                    {
                                        MessageBox.Show("You have no access to any of the elements in one of the title dimensions.", "Security Notice", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                                        return;
                                    }
                                    // The first element is the initial selection, for example
                                    // elements [Jan, Feb] select Jan; the full list is kept as the
                                    // choices.
                                    WorkviewTitle title = new WorkviewTitle(titleId, dimension, elements.ToArray(), elements[0]);
                                    titlesList.Add(title);
                                }
                                // The definition task object is passed on as well, because
                                // CreateSlice reads its positioning block and writes header
                                // positions back into it.
                                this.ExportWorkview(task, modelid, activityid, cubeId, workviewName, workviewid, titlesList);
                                break;
                            case "0":
                            default:
                                //We didn't load it, probably a connection issue
                                MessageBox.Show("There was an issue trying to retrieve this workview.", "Connection Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                                break;
                        }
                    }
                    else
                    {
                        // We didn't receive any http response maybe no connection
                        MessageBox.Show("There was an issue trying to retrieve this workview.", "Connection Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    }
                }
            }
        }

        /// <summary>
        /// Executes a workview with the chosen title selections and writes the result into a new
        /// worksheet through CreateSlice. If the Excel application cannot be reached, the failure
        /// is logged and the call ends without a message. A missing response or a non-success code
        /// is logged and reported in a message box. An exception inside CreateSlice is logged and
        /// reported without propagating.
        /// </summary>
        private void ExportWorkview(JObject definition, string modelId, string activityId, string cubeId, string workviewName, string workviewId, List<WorkviewTitle> titlesList)
        {

            Instance i = Manager.GetActiveInstance();

            Excel._Application xlApp = null;
            try
            {
                // The pane's own Excel application object is used here only for the calculation
                // mode; CreateSlice reaches the workbook through the shared module instead.
                xlApp = (Excel._Application)base.ExcelAppObj;
            }
            catch (Exception e)
            {
                Logging.GetDefaultInstance().LogException("adxExcelTaskPaneExplore", "RefreshWorkview", "Getting Application", e);
                return;
            }
            Logging.GetDefaultInstance().Debug("adxExcelTaskPaneExplore", "RefreshWorkview", "Displaying Workview: " + workviewName + " [" + workviewId + "]");
            JObject q = new JObject();
            JArray tasks = new JArray();
            tasks.Add(i.LoginTask());
            // The execute task carries the title selections, so the server evaluates the workview
            // for those slices. As in the definition request, the login task occupies result index
            // 0.
            tasks.Add(i.WorkviewExecute(modelId, activityId, workviewId, titlesList));
            q.Add("tasks", tasks);
            Logging.GetDefaultInstance().Debug("adxExcelTaskPaneExplore", "RefreshWorkview", "Running Workview Execute: " + workviewName + " [" + workviewId + "]");
            // A null result is treated as no response; it is logged and reported, and no sheet is
            // created.
            JObject result = i.RequestBlocking(Manager.Service.collaborator, q);
            if (result != null)
            {
                JArray results = (JArray)result["results"];
                // The executed workview task holds the cube name, activity name, header members,
                // dimension list and one entry per data cell, all of which CreateSlice reads.
                JObject task = (JObject)results[1];
                string status = (string)task["result"];
                switch (status)
                {
                    case "1":
                        Logging.GetDefaultInstance().Debug("adxExcelTaskPaneExplore", "RefreshWorkview", "Workview Executed Successfully: " + workviewName + " [" + workviewId + "]");
                        // Calculation is switched to manual while cells and formulas are written,
                        // so Excel does not recalculate during the export. The previous mode is
                        // remembered only to restore it afterwards.
                        Excel.XlCalculation before = xlApp.Calculation;
                        if (before != Excel.XlCalculation.xlCalculationManual)
                        {
                            xlApp.Calculation = Excel.XlCalculation.xlCalculationManual;
                        }
                        try
                        {
                            this.CreateSlice(definition, modelId, activityId, cubeId, workviewName, workviewId, task, titlesList);
                        }
                        catch (Exception e)
                        {
                            Logging.GetDefaultInstance().LogException("adxExcelTaskPaneExplore", "RefreshWorkview", "CreateSlice Failed: " + workviewName + "[" + workviewId + "]", e);
                            MessageBox.Show("The workview could not be written into the worksheet.", "Workview Notice", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                        }
                        finally
                        {
                            // The finally block restores the earlier mode even when CreateSlice
                            // throws. A workbook that was already in manual mode is left untouched
                            // because nothing was changed.
                            if (before != Excel.XlCalculation.xlCalculationManual)
                            {
                                xlApp.Calculation = before;
                            }
                        }
                        break;
                    case "0":
                    default:
                        // The whole task object goes into the log, so the server's failure details
                        // are kept alongside the workview name and id.
                        Logging.GetDefaultInstance().Error("adxExcelTaskPaneExplore", "RefreshWorkview", "Workview Execute Failed: " + task.ToString() + " - " + workviewName + "[" + workviewId + "]");
                        MessageBox.Show("The workview failed to execute. Contact your administrator with the workview name for support.", "Workview Notice", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                        break;
                }
            }
            else
            {
                Logging.GetDefaultInstance().Error("adxExcelTaskPaneExplore", "RefreshWorkview", "Workview Execute Failed: No Response: " + workviewName + " [" + workviewId + "]");
                MessageBox.Show("There was an issue trying to retrieve this workview.", "Connection Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
            }
        }

        /// <summary>
        /// For each dimension in a positioning array, records whether the executed task's header
        /// members lack a dimension entry with the same id: true when no match exists, false when
        /// one does. CreateSlice builds header references only for dimensions stored as false. Both
        /// calls share one dictionary and Add throws on a duplicate key, so a dimension id may
        /// appear only once across the column and row positioning.
        /// </summary>
        private void PopulateDimensionsVisible(ref Dictionary<string, bool> store, JArray members, JArray position)
        {
            for (int i = 0; i < position.Count; i++)
            {
                string dimId = (string)position[i]["id"];
                bool visible = false;
                // A null members array leaves visible false, so every dimension of that axis is
                // stored as true.
                for (int j = 0; members != null && j < members.Count; j++)
                {
                    JObject member = (JObject)members[j];
                    string type = (string)member["type"];
                    if (type.Equals("dimension"))
                    {
                        string id = (string)member["id"];
                        if (id == dimId)
                        {
                            visible = true;
                            break;
                        }
                    }
                }
                // Entries without an id are skipped instead of being added under a null key, which
                // Dictionary would reject.
                if (dimId != null)
                {
                    store.Add(dimId, !visible);
                }
            }
        }

        /// <summary>
        /// Returns the index of the first positioning entry whose id equals dimId, or -1 when there
        /// is none. On strings, == compares values, so two separately parsed ids match.
        /// </summary>
        private int FindDimensionPositionForId(JArray positions, string dimId)
        {
            for (int j = 0; j < positions.Count; j++)
            {
                string id = (string)positions[j]["id"];
                if (id == dimId)
                {
                    return j;
                }
            }
            return -1;
        }

        /// <summary>
        /// Lays the executed workview out on a new worksheet. Rows 1 to 3 hold the hidden model,
        /// app and workview ids, row 4 the workview name, and titles start at row 6. A blank row
        /// follows, then one header row per column dimension and one header column per row
        /// dimension; the data grid begins where both header blocks end. Header positions are
        /// written back into the definition's positioning entries so data formulas can reference
        /// them, and in formula mode the grid's formulas are assigned in one R1C1 call at the end.
        /// </summary>
        private void CreateSlice(JObject definition, string modelId, string activityId, string cubeId, string workviewName, string workviewId, JObject task, List<WorkviewTitle> titlesList)
        {
            // True produces a static snapshot of values; false produces formulas that reference
            // the metadata, title and header cells written below.
            bool createSlice = this.chkSlice.Checked;
            // Positioning Component
            JObject positioning = (JObject)definition["positioning"];
            // Column Dimensions
            JArray cols = (JArray)positioning["columns"];
            // Row Dimensions
            JArray rows = (JArray)positioning["rows"];
            // Titles
            JArray titles = (JArray)positioning["titles"];
            // Hidden Dimensions
            JArray hidden = (JArray)positioning["hidden"];
            // Required Task Info
            JArray dimnames = (JArray)task["dimensions"];
            // The cube and activity names become the first two CubeGet arguments for cells that do
            // not name a different cube.
            string cubeName = (string)task["cubeName"];
            string activityName = (string)task["activityName"];
            //
            // EXCEL OPERATIONS
            //
            Excel._Workbook book = module.ExcelApp.ActiveWorkbook;
            // Without an active workbook a new one is created; if that still yields nothing, the
            // export stops before any sheet is added.
            if (book == null) { book = module.ExcelApp.Workbooks.Add(); }
            if (book == null) return;
            Excel.Sheets worksheets = book.Worksheets;
            // A fresh worksheet is added on every export, so repeated exports of the same workview
            // accumulate sheets with distinct names.
            Excel.Worksheet worksheet = worksheets.Add() as Excel.Worksheet;
            if (worksheet == null) return;
            // Excel ranges take colours as OLE values, so the RGB colours are converted first.
            // btextcolor fills header cells, wcolor is their font colour, and consolidation shades
            // consolidated values in slice mode.
            int btextcolor = ColorTranslator.ToOle(Color.FromArgb(33, 36, 66));
            int wcolor = ColorTranslator.ToOle(Color.FromArgb(244, 244, 244));
            int consolidation = ColorTranslator.ToOle(Color.FromArgb(230, 230, 230));
            string safeName = Manager.MakeWorksheetNameSafe(workviewName);
            // The workview name is first made acceptable as a sheet name, then adjusted until no
            // existing sheet in this workbook uses it.
            string sheetName = Manager.FindUnusedName(worksheets, safeName);
            worksheet.Name = sheetName;
            Excel.Range c = null;
            // Metadata will go here
            c = (Excel.Range)worksheet.Cells[1, 1];
            c.Value = "Model ID:";
            c = (Excel.Range)worksheet.Cells[1, 2];
            c.Value = modelId;
            c.EntireRow.Hidden = true;
            c = (Excel.Range)worksheet.Cells[2, 1];
            c.Value = "App ID:";
            c = (Excel.Range)worksheet.Cells[2, 2];
            c.Value = activityId;
            c.EntireRow.Hidden = true;
            c = (Excel.Range)worksheet.Cells[3, 1];
            c.Value = "Workview ID:";
            c = (Excel.Range)worksheet.Cells[3, 2];
            c.Value = workviewId;
            c.EntireRow.Hidden = true;
            // Row 4 stays visible. Column A is fitted to its labels here and fitted again after
            // the headers are written, where its width is capped at 35.
            c = (Excel.Range)worksheet.Cells[4, 1];
            c.Value = "Workview:";
            c.EntireColumn.AutoFit();
            c = (Excel.Range)worksheet.Cells[4, 2];
            c.Value = workviewName;
            //
            // Print out title information
            //
            int y = 6;
            int x = 0;
            int firstRowY = 0;
            int firstColumnX = 0;
            // Titles are written in positioning order, not in the order of titlesList. Each
            // positioning title that matches a WorkviewTitle by dimension id gets one row, with
            // the dimension name in column A and the selection in column B.
            for (int j = 0; j < titles.Count; j++)
            {
                JObject obj = (JObject)titles[j];
                string dimId = (string)obj["id"];
                for (int k = 0; k < titlesList.Count; k++)
                {
                    x = 0;
                    WorkviewTitle title = titlesList[k];
                    if (title.GetDimensionId().Equals(dimId))
                    {
                        c = (Excel.Range)worksheet.Cells[y, 1];
                        c.Value = title.GetDimensionName() + ":";
                        c = (Excel.Range)worksheet.Cells[y, 2];
                        if (createSlice)
                        {
                            c.Value = title.GetSelection();
                        }
                        else
                        {
                            // The dimension name and selection become Excel string literals with
                            // every embedded double quote doubled, so a selection a"b is written
                            // as "a""b". The first three arguments point at the hidden id cells.
                            c.FormulaR1C1 = "=SelectionSet(R1C2,R2C2,R3C2,\"" + title.GetDimensionName()?.Replace("\"", "\"\"") + "\",\"" + title.GetSelection()?.Replace("\"", "\"\"") + "\")";
                        }
                        y++;
                    }
                }
            }
            // Leaves one empty row between the titles and the first column header row.
            y++;
            /*
             * NEXT PHASE
             * Create the Columns
             */
            JArray tcols = (JArray)task["columns"];
            JArray trows = (JArray)task["rows"];
            JObject ttitles = (JObject)task["titles"];
            List<int> columns = new List<int>();
            List<int> rowsX = new List<int>();
            Dictionary<string, bool> dimensionsVisible = new Dictionary<string, bool>();
            // Column positioning is checked against the executed column members and row
            // positioning against the row members, both into the same dictionary.
            this.PopulateDimensionsVisible(ref dimensionsVisible, tcols, cols);
            this.PopulateDimensionsVisible(ref dimensionsVisible, trows, rows);
            if (tcols != null)
            {
                for (int cly = 0; cly < tcols.Count; cly++)
                {
                    // Column headers start just right of the row header columns: with two row
                    // dimensions, the first column header lands in column 3.
                    x = (trows != null ? trows.Count : 0) + 1;
                    JObject columnX = (JObject)tcols[cly];
                    string type = (string)columnX["type"];
                    string columnDimId = (string)columnX["id"];
                    // If this column dimension's positioning entry is found, it receives the sheet
                    // row of its header so formulas can point at it later.
                    int depth = this.FindDimensionPositionForId(cols, columnDimId);
                    JObject dobj = null;
                    if (depth > -1)
                    {
                        dobj = (JObject)cols[depth];
                    }
                    JArray members = (JArray)columnX["members"];
                    // Each member becomes one header cell, moving one column right per member.
                    for (int clh = 0; clh < members.Count; clh++)
                    {
                        JObject member = (JObject)members[clh];
                        string memberName = (string)member["name"];
                        int memberLevel = (int)member["level"];
                        // When labeled is true the member shows its principal instead of its name;
                        // a missing labeled field keeps the name.
                        if (member["labeled"] != null)
                        {
                            if ((bool)member["labeled"] == true)
                            {
                                memberName = (string)member["principal"];
                            }
                        }
                        // Only the first column dimension supplies the data column indexes, one
                        // per member position. These indexes later form the task key of each data
                        // cell.
                        if (cly == 0)
                        {
                            int clm = (int)member["column"];
                            columns.Add(clm);
                        }
                        bool isSpacer = false;
                        // A member position counts as a spacer when any column dimension has a
                        // positive spacer value at the same index. The check runs only when the
                        // current entry's type is dimension, and every column dimension must have
                        // at least as many members as this one.
                        for (int cln = 0; cln < tcols.Count; cln++)
                        {
                            JObject column = (JObject)tcols[cln];
                            if (type.Equals("dimension"))
                            {
                                JArray mmbs = (JArray)column["members"];
                                JObject mmb = (JObject)mmbs[clh];
                                if (mmb.ContainsKey("spacer"))
                                {
                                    int spacer = (int)mmb["spacer"];
                                    if (spacer > 0)
                                    {
                                        isSpacer = true;
                                    }
                                }
                            }
                        }
                        // Set for every member with the same y, so it ends up holding this
                        // dimension's header row.
                        if (dobj != null)
                        {
                            dobj["position"] = y;
                        }
                        // Spacer positions are left blank and narrowed to width 3. Named members
                        // get width 13, and unnamed ones also get 3.
                        if (isSpacer)
                        {
                            c = (Excel.Range)worksheet.Cells[y, x];
                            c.EntireColumn.ColumnWidth = 3;
                        }
                        else
                        {
                            c = (Excel.Range)worksheet.Cells[y, x];
                            if (memberName != null)
                            {
                                // The leading apostrophe makes Excel store the member name as
                                // text, so names like 001 or 1/2 are not turned into numbers or
                                // dates. IndentLevel mirrors the member's hierarchy level.
                                c.Value = "'" + memberName;
                                c.IndentLevel = memberLevel;
                                c.Interior.Color = btextcolor;
                                c.Font.Color = wcolor;
                                c.EntireColumn.ColumnWidth = 13;
                            }
                            else
                            {
                                c.EntireColumn.ColumnWidth = 3;
                            }
                        }
                        x++;
                    }
                    y++;
                }
            }
            /*
             * NEXT PHASE
             * Create the Rows
             */
            firstRowY = y;
            // firstRowY marks the first data row. It sits directly below the last column header
            // row, or below the gap after the titles when there are no column dimensions.
            if (trows != null)
            {
                // The data grid starts in the column after the row headers, the same x at which
                // column headers began.
                firstColumnX = trows.Count + 1; // same as above
                for (int rwy = 0; rwy < trows.Count; rwy++)
                {
                    // Each row dimension owns one sheet column, filled downward from firstRowY;
                    // the first row dimension goes in column 1.
                    x = rwy + 1;
                    y = firstRowY;
                    JObject rowY = (JObject)trows[rwy];
                    string type = (string)rowY["type"];
                    string rowDimId = (string)rowY["id"];
                    int depth = this.FindDimensionPositionForId(rows, rowDimId);
                    JObject dobj = null;
                    if (depth > -1)
                    {
                        dobj = (JObject)rows[depth];
                    }
                    JArray members = (JArray)rowY["members"];
                    // Each member fills one cell, moving one row down per member.
                    for (int rwh = 0; rwh < members.Count; rwh++)
                    {
                        JObject member = (JObject)members[rwh];
                        string memberName = (string)member["name"];
                        int memberLevel = (int)member["level"];
                        if (member["labeled"] != null)
                        {
                            if ((bool)member["labeled"] == true)
                            {
                                memberName = (string)member["principal"];
                            }
                        }
                        // Only the first row dimension supplies the data row indexes, one per
                        // member position; they are paired with the column indexes to form cell
                        // keys.
                        if (rwy == 0)
                        {
                            int rwm = (int)member["row"];
                            rowsX.Add(rwm);
                        }
                        // Spacer detection mirrors the column case. Spacer rows get no label or
                        // formatting but still advance y, so they occupy a grid row.
                        bool isSpacer = false;
                        for (int rwl = 0; rwl < trows.Count; rwl++)
                        {
                            JObject row = (JObject)trows[rwl];
                            if (type.Equals("dimension"))
                            {
                                JArray mmbs = (JArray)row["members"];
                                JObject mmb = (JObject)mmbs[rwh];
                                if (mmb.ContainsKey("spacer"))
                                {
                                    int spacer = (int)mmb["spacer"];
                                    if (spacer > 0)
                                    {
                                        isSpacer = true;
                                    }
                                }
                            }
                        }
                        // Stores the sheet column of this row dimension's headers in its
                        // positioning entry; the data formulas read it as headerColumn.
                        if (dobj != null)
                        {
                            dobj["position"] = x;
                        }
                        if (isSpacer)
                        {
                            c = (Excel.Range)worksheet.Cells[y, x];
                        }
                        else
                        {
                            c = (Excel.Range)worksheet.Cells[y, x];
                            if (memberName != null)
                            {
                                c.Value = "'" + memberName;
                                c.IndentLevel = memberLevel;
                                c.Interior.Color = btextcolor;
                                c.Font.Color = wcolor;
                            }
                        }
                        y++;
                    }
                    y++;
                }
            }
            if (!createSlice)
            {
                Instance current = Manager.GetActiveInstance();
                if (current != null)
                {
                }
            }
            // Set out A1 to autofit
            y = firstRowY;
            x = firstColumnX;
            // Column A is autofitted after all labels are written and capped at width 35, so long
            // member names do not push the grid far to the right.
            c = (Excel.Range)worksheet.Cells[firstRowY, 1];
            c.EntireColumn.AutoFit();
            if ((double)c.EntireColumn.ColumnWidth > 35)
            {
                c.EntireColumn.ColumnWidth = 35;
            }
            // Indexed [row, column] to match the shape of the data range assigned at the end;
            // entries for cells that get no formula stay null.
            string[,] formulas = new string[rowsX.Count, columns.Count];
            // Because this is true, the R1C1 branches below build each reference, matching the
            // FormulaR1C1 assignment at the end.
            bool useR1C1 = true;
            bool checkR1C1 = false;
            // ry walks data columns and rx data rows. Each sheet cell is offset from the grid
            // origin, so ry 0, rx 0 is (firstRowY, firstColumnX).
            for (int ry = 0; ry < columns.Count; ry++)
            {
                for (int rx = 0; rx < rowsX.Count; rx++)
                {
                    y = firstRowY + rx;
                    x = firstColumnX + ry;
                    int col = columns[ry];
                    int row = rowsX[rx];
                    // Each data cell is looked up by its server column and row index: column 3 and
                    // row 5 give the key "c3r5". A missing key leaves the sheet cell and its
                    // formula entry untouched.
                    JObject cell = (JObject)task["c" + col + "r" + row];
                    if (cell != null)
                    {
                        bool external = false;
                        JObject value = (JObject)cell["value"];
                        object outputValue = null;
                        if (value != null)
                        {
                            string format = (string)cell["format"];
                            JArray elements = (JArray)cell["elements"];
                            string[] coords = new string[elements.Count];
                            string valueType = (string)value["type"];
                            string ncName = cubeName;
                            // A value that names its own cube comes from another cube. The formula
                            // then uses that cube's name and, further down, that cube's dimension
                            // list from references.
                            if (value["cube"] != null)
                            {
                                ncName = (string)value["cube"];
                                external = true;
                            }
                            c = (Excel.Range)worksheet.Cells[y, x];
                            // Output value or dependency mapping
                            double number = 0;
                            // Numbers and consolidations are read as doubles. In slice mode the
                            // value is written and consolidations are shaded; in either mode the
                            // server's format is converted to an Excel number format.
                            if (valueType.Equals("consolidation") || valueType.Equals("number"))
                            {
                                number = (double)value["number"];
                                outputValue = number;
                                if (createSlice)
                                {
                                    c.Value = number;
                                    if (valueType.Equals("consolidation"))
                                    {
                                        c.Interior.Color = consolidation;
                                    }
                                }
                                c.NumberFormat = Manager.ConvertNumberFormat(format);
                            }
                            else if (valueType.Equals("string"))
                            {
                                string sp = (string)value["string"];
                                if (createSlice) c.Value = sp;
                                outputValue = sp;
                            }
                            else
                            {
                                if (createSlice) c.Value = "";
                            }
                            // Only these three types get a CubeGet formula. Its argument list
                            // gains one entry per element of the cell, in the order of the task's
                            // dimensions.
                            if (valueType.Equals("string") || valueType.Equals("consolidation") || valueType.Equals("number"))
                            {
                                if (!createSlice)
                                {
                                    string cubeGetter = "";
                                    char replacementChar = Workviews.Workview.ARROWS_DELIMITER;
                                    // Each dimension adds a comma and then one reference: a column
                                    // header row, a row header column, a title cell or, when none
                                    // applies, the element name as a literal.
                                    for (int dimIndex = 0; dimIndex < elements.Count; dimIndex++)
                                    {
                                        cubeGetter += ",";
                                        bool found = false;
                                        // The dimension id comes from the task's dimensions at the
                                        // same index. For an external cube it is replaced by the
                                        // referenced cube's dimension at that index when
                                        // references lists one.
                                        string dim = (string)dimnames[dimIndex];
                                        if (external)
                                        {
                                            JObject references = (JObject)task["references"];
                                            if (references != null)
                                            {
                                                JArray referencedDims = (JArray)references[ncName];
                                                if (referencedDims != null)
                                                {
                                                    if (dimIndex >= 0 && dimIndex < referencedDims.Count)
                                                    {
                                                        dim = (string)referencedDims[dimIndex];
                                                    }
                                                }
                                            }
                                        }
                                        for (int itx = 0; itx < cols.Count; itx++)
                                        {
                                            JObject column = (JObject)cols[itx];
                                            string id = (string)column["id"];
                                            if (id != null)
                                            {
                                                // A matching column dimension that has a header cell
                                                // is referenced by its header row in the data cell's
                                                // own column.
                                                if (id.Equals(dim) && !dimensionsVisible[dim])
                                                {
                                                    int headerRow = (int)column["position"];
                                                    Element ele = new Element((string)elements[dimIndex]);
                                                    // The Hierarchy of the Element built from this
                                                    // cell's element name decides whether the reference
                                                    // needs a hierarchy prefix.
                                                    if (!string.IsNullOrEmpty(ele.Hierarchy))
                                                    {
                                                        if (ele.Hierarchy.Equals("Default"))
                                                        {
                                                            if (useR1C1)
                                                            {
                                                                // R with an absolute row and a bare C means the same
                                                                // column, so headerRow 8 gives R8C, and each cell of
                                                                // the range resolves it to its own column's header.
                                                                cubeGetter += "R" + headerRow + "C";
                                                            }
                                                            else
                                                            {
                                                                cubeGetter += Utilities.GetExcelColumnName(firstColumnX) + "$" + headerRow;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // Needs to be deconstructed into parts for r1c1 peice
                                                            if (useR1C1)
                                                            {
                                                                // For a hierarchy other than Default, the header
                                                                // reference is joined with & after a string literal
                                                                // of the hierarchy name and ARROWS_DELIMITER, so
                                                                // Excel assembles the qualified element name.
                                                                cubeGetter += "\"" + ele.Hierarchy + Workviews.Workview.ARROWS_DELIMITER + "\"&R" + headerRow + "C";
                                                            }
                                                            else
                                                            {
                                                                cubeGetter += "\"" + ele.Hierarchy + Workviews.Workview.ARROWS_DELIMITER + "\"&" + Utilities.GetExcelColumnName(firstColumnX) + "$" + headerRow;
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (useR1C1)
                                                        {
                                                            cubeGetter += "R" + headerRow + "C";
                                                        }
                                                        else
                                                        {
                                                            cubeGetter += Utilities.GetExcelColumnName(firstColumnX) + "$" + headerRow;
                                                        }
                                                    }
                                                    found = true;
                                                }
                                            }
                                        }
                                        // Dimensions not placed on columns are tried against row
                                        // dimensions, which reference the header column in the
                                        // data cell's own row.
                                        if (!found)
                                        {
                                            for (int rwz = 0; rwz < rows.Count; rwz++)
                                            {
                                                JObject rowObj = (JObject)rows[rwz];
                                                string id = (string)rowObj["id"];
                                                if (id != null)
                                                {
                                                    if (id.Equals(dim) && !dimensionsVisible[dim])
                                                    {
                                                        int headerColumn = (int)rowObj["position"];
                                                        Element ele = new Element((string)elements[dimIndex]);
                                                        if (!string.IsNullOrEmpty(ele.Hierarchy))
                                                        {
                                                            if (ele.Hierarchy.Equals("Default"))
                                                            {
                                                                if (useR1C1)
                                                                {
                                                                    // The expression reduces to headerColumn, so a
                                                                    // header in column 2 gives RC2: the current row,
                                                                    // absolute column 2.
                                                                    cubeGetter += "RC" + (firstRowY - (firstRowY - headerColumn));
                                                                }
                                                                else
                                                                {
                                                                    cubeGetter += "$" + Utilities.GetExcelColumnName(headerColumn) + firstRowY;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // Needs to be deconstructed into parts for r1c1 peice
                                                                if (useR1C1)
                                                                {
                                                                    cubeGetter += "\"" + ele.Hierarchy + Workviews.Workview.ARROWS_DELIMITER + "\"&RC" + (firstRowY - (firstRowY - headerColumn));
                                                                }
                                                                else
                                                                {
                                                                    cubeGetter += "\"" + ele.Hierarchy + Workviews.Workview.ARROWS_DELIMITER + "\"&$" + Utilities.GetExcelColumnName(headerColumn) + firstRowY;
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (useR1C1)
                                                            {
                                                                cubeGetter += "RC" + (firstRowY - (firstRowY - headerColumn));
                                                            }
                                                            else
                                                            {
                                                                cubeGetter += "$" + Utilities.GetExcelColumnName(headerColumn) + firstRowY;
                                                            }
                                                        }
                                                        found = true;
                                                    }
                                                }
                                            }
                                        }
                                        // Remaining dimensions are matched against titles, which
                                        // point at the selection cell in column B.
                                        if (!found)
                                        {
                                            for (int titx = 0; titx < titles.Count; titx++)
                                            {
                                                JObject title = (JObject)titles[titx];
                                                string id = (string)title["id"];
                                                if (id != null)
                                                {
                                                    if (id.Equals(dim))
                                                    {
                                                        // R1C2 R2C2 R3C2
                                                        if (useR1C1)
                                                        {
                                                            // Title index 0 maps to R6C2, index 1 to R7C2 and so
                                                            // on, following the rows where titles were written.
                                                            cubeGetter += "R" + (6 + titx) + "C2";
                                                        }
                                                        else
                                                        {
                                                            cubeGetter += "$B$" + (6 + titx);
                                                        }
                                                        found = true;
                                                    }
                                                }
                                            }
                                        }
                                        // A dimension with no header or title reference is written
                                        // as a quoted literal of the cell's own element name, with
                                        // embedded quotes doubled.
                                        if (!found)
                                        {
                                            string elementName = (string)elements[dimIndex];
                                            if (elementName != null)
                                            {
                                                // When the element name contains ARROWS_DELIMITER,
                                                // only the second segment after splitting is kept;
                                                // with exactly one delimiter, that is everything
                                                // after it.
                                                if (elementName.Contains(replacementChar.ToString()))
                                                {
                                                    string[] parts = elementName.Split(replacementChar);
                                                    // Use second part only
                                                    elementName = parts[1];
                                                }
                                            }
                                            cubeGetter += "\"" + elementName?.Replace("\"", "\"\"") + "\"";
                                            found = false;
                                        }
                                    }
                                    // Builds the call as activity name, cube name, then the
                                    // per-dimension arguments. For a cube with one column, one
                                    // row, one title and one unplaced dimension this gives, for
                                    // example, =CubeGet("App","Sales",R8C,RC2,R6C2,"Total").
                                    string formulaF = "=CubeGet(\"" + activityName?.Replace("\"", "\"\"") + "\",\"" + ncName?.Replace("\"", "\"\"") + "\"" + cubeGetter + ")";
                                    formulas[rx, ry] = formulaF;
                                }
                            }
                            else
                            {
                                // In formula mode, cells whose value type is not number,
                                // consolidation or string get an empty formula, which clears the
                                // cell when the array is assigned.
                                if (!createSlice)
                                {
                                    formulas[rx, ry] = "";
                                }
                            }
                        }
                        else
                        {
                            // A cell entry without a value object is blanked in slice mode and
                            // keeps a null formula entry.
                            c = (Excel.Range)worksheet.Cells[y, x];
                            if (createSlice) c.Value = "";
                        }
                    }
                }
            }
            // Formula mode writes the whole grid in one assignment rather than cell by cell.
            if (!createSlice)
            {
                Excel.Range cells = worksheet.Cells;
                Excel.Range topLeft = cells[firstRowY, firstColumnX] as Excel.Range;
                // The range spans rowsX.Count rows and columns.Count columns from the grid origin:
                // 4 rows and 3 columns starting at (10, 3) end at (13, 5).
                Excel.Range bottomRight = cells[(firstRowY + rowsX.Count) - 1, (firstColumnX + columns.Count) - 1] as Excel.Range;
                Excel.Range range = worksheet.get_Range(topLeft, bottomRight);
                // Assigning a two-dimensional array through FormulaR1C1 sets each cell from its
                // matching [row, column] entry, and the relative parts of each reference resolve
                // against that cell's own position.
                range.FormulaR1C1 = formulas;
            }
        }

        private void treeView_AfterSelect(object sender, TreeViewEventArgs e)
        {

        }

        private void adxExcelTaskPaneExplore_Shown(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Rebuilds the tree from the active instance: a Models branch for modellers and analysts,
        /// then an Applications branch for every role. Each leaf's Tag encodes its kind and ids
        /// separated by colons, and the double-click handler splits it to identify a workview.
        /// </summary>
        public void LoadInstance()
        {
            treeView.Nodes.Clear();
            Instance instance = Manager.GetActiveInstance();
            // With no instance or no authentication the tree is left empty, and these early
            // returns do not change its Enabled state.
            if (instance == null) { return; }
            if (!instance.IsAuthed) { return; }
            UserRole role = instance.Role;
            JObject home = instance.GetHomeCollaborator();
            // Only modellers and analysts see the Models branch; other roles get Applications
            // alone.
            if (role == UserRole.Modeller || role == UserRole.Analyst)
            {
                TreeNode tnModels = treeView.Nodes.Add("Models");
                // 0 : Model
                tnModels.ImageIndex = 0;
                tnModels.SelectedImageIndex = 0;
                JArray models = (JArray)home?["models"];
                if (models != null)
                {
                    for (int m = 0; m < models.Count; m++)
                    {
                        JObject model = (JObject)models[m];
                        string mid = (string)model["id"];
                        string mnm = (string)model["name"];
                        TreeNode tnModel = tnModels.Nodes.Add(mnm);
                        tnModel.ImageIndex = 0;
                        tnModel.SelectedImageIndex = 0;
                        // Select default app for model
                        JArray rac = (JArray)model["activities"];
                        // Reset for each model, so workview tags under different models carry
                        // their own model's first activity, or an empty slot when the model has
                        // none.
                        defaultApp = "";
                        if (rac != null && rac.Count > 0)
                        {
                            defaultApp = (string)((JObject)rac[0])["activityid"];
                        }
                        // Models have
                        // Workviews
                        TreeNode tnWorkviews = tnModel.Nodes.Add("Workviews");
                        // Folder tags such as "workviews:m1" carry the model id; the double-click
                        // handler does not react to them.
                        tnWorkviews.Tag = "workviews:" + mid;
                        // 8 : Workview
                        tnWorkviews.ImageIndex = 8;
                        tnWorkviews.SelectedImageIndex = 8;
                        //
                        TreeNode tnCubes = tnModel.Nodes.Add("Cubes");
                        tnCubes.Tag = "cubes:" + mid;
                        // 10 : Cube : 
                        tnCubes.ImageIndex = 10;
                        tnCubes.SelectedImageIndex = 10;
                        //
                        TreeNode tnDims = tnModel.Nodes.Add("Dimensions");
                        tnDims.Tag = "dimensions:" + mid;
                        // 11 : Dimension
                        tnDims.ImageIndex = 11;
                        tnDims.SelectedImageIndex = 11;
                        //
                        TreeNode tnVari = tnModel.Nodes.Add("Variables");
                        tnVari.Tag = "variables:" + mid;
                        // 9 : Variable
                        tnVari.ImageIndex = 9;
                        tnVari.SelectedImageIndex = 9;
                        // Populate Variables
                        JArray vars = (JArray)model["variables"];
                        // The key serves as both the label and the tag name, so a variable with
                        // key region and value EU shows as "region: EU".
                        for (int j = 0; j < vars.Count; j++)
                        {
                            JObject var = (JObject)vars[j];
                            string vni = (string)var["key"];
                            string vnm = (string)var["key"];
                            string vvl = (string)var["value"];
                            TreeNode tnVariable = tnVari.Nodes.Add(vnm + ": " + vvl);
                            tnVariable.ImageIndex = 9;
                            tnVariable.SelectedImageIndex = 9;
                            // Variable, cube and dimension tags repeat the model id in their
                            // second and third fields, for example "cube:m1:m1:c7".
                            tnVariable.Tag = "variable:" + mid + ":" + mid + ":" + vnm;
                        }
                        // Populate Cubes
                        JArray cubes = (JArray)model["cubes"];
                        for (int j = 0; j < cubes.Count; j++)
                        {
                            JObject cubeD = (JObject)cubes[j];
                            string cuid = (string)cubeD["id"];
                            string cunm = (string)cubeD["name"];
                            TreeNode tnCube = tnCubes.Nodes.Add(cunm);
                            tnCube.ImageIndex = 10;
                            tnCube.SelectedImageIndex = 10;
                            tnCube.Tag = "cube:" + mid + ":" + mid + ":" + cuid;
                        }
                        // Populate Dimensions
                        JArray dims = (JArray)model["dimensions"];
                        for (int j = 0; j < dims.Count; j++)
                        {
                            JObject dimD = (JObject)dims[j];
                            string dmid = (string)dimD["id"];
                            string dmnm = (string)dimD["name"];
                            TreeNode tnDim = tnDims.Nodes.Add(dmnm);
                            tnDim.ImageIndex = 11;
                            tnDim.SelectedImageIndex = 11;
                            tnDim.Tag = "dimension:" + mid + ":" + mid + ":" + dmid;
                        }
                        // Populate Workviews
                        JArray workviews = (JArray)model["workviews"];
                        for (int j = 0; j < workviews.Count; j++)
                        {
                            JObject wv = (JObject)workviews[j];
                            string wvid = (string)wv["id"];
                            string wvcb = (string)wv["cube"];
                            string wvnm = (string)wv["name"];
                            TreeNode tnWV = tnWorkviews.Nodes.Add(wvnm);
                            tnWV.ImageIndex = 7;
                            tnWV.SelectedImageIndex = 7;
                            // Workview tags under a model take their activity slot from
                            // defaultApp, so opening one from the Models branch uses that model's
                            // first activity.
                            tnWV.Tag = "workview:" + mid + ":" + defaultApp + ":" + wvcb + ":" + wvid;
                        }

                    }
                }
                tnModels.Expand();
            }
            // 00 : Apps
            TreeNode tnApps = treeView.Nodes.Add("Applications");
            tnApps.ImageIndex = 0;
            tnApps.SelectedImageIndex = 0;
            // The Applications root is added for every role and stays empty when the home data is
            // missing.
            if (home != null)
            {
                JArray apps = (JArray)home["activities"];
                // Apps are read from the home activities, and each app's workviews are tagged with
                // that app's own model id and app id.
                for (int i = 0; i < apps.Count; i++)
                {
                    JObject app = (JObject)apps[i];
                    string id = (string)app["id"];
                    string name = (string)app["name"];
                    string modelid = (string)app["modelid"];
                    TreeNode tnApp = tnApps.Nodes.Add(name);
                    tnApp.Tag = "app:" + id;
                    // 1 : App
                    tnApp.ImageIndex = 1;
                    tnApp.SelectedImageIndex = 1;
                    // Workviews
                    JArray wviews = (JArray)app["workviews"];
                    for (int j = 0; j < wviews.Count; j++)
                    {
                        JObject wview = (JObject)wviews[j];
                        string wid = (string)wview["id"];
                        string wcube = (string)wview["cube"];
                        string wname = (string)wview["name"];
                        TreeNode tnWV = tnApp.Nodes.Add(wname);
                        tnWV.ImageIndex = 7;
                        tnWV.SelectedImageIndex = 7;
                        // The tag layout matches the model workviews, for example
                        // "workview:m1:a2:c3:w4", so both branches open through the same
                        // double-click path.
                        tnWV.Tag = "workview:" + modelid + ":" + id + ":" + wcube + ":" + wid;
                    }

                }
            }
            tnApps.Expand();
            // The tree is enabled only after a full load, which makes it usable even if
            // SetControls disabled it earlier.
            treeView.Enabled = true;
        }

        #region Component Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Designer-owned components are disposed only when called from Dispose rather than a
            // finalizer; the base pane then releases its own resources.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
