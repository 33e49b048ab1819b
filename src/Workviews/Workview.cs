/*
 * Connects an Excel worksheet to a remote workview and renders its results there. A view is built
 * in one of two ways: Create fetches the definition and metadata in one batched request, and
 * CreateFromWorkviewSettings builds it from saved settings. Create registers views by UniqueID in
 * a shared concurrent dictionary. Each new sheet gets hidden identity rows from EnterHiddenData,
 * which FindWorksheet later reads back to rebind a view to its sheet. ExecuteExAsync starts a
 * server job from the current Titles and returns its job ID. ProcessResponse turns the finished
 * job into a grid and writes values, number formats, fills and formulas below the title selector
 * rows, raising the static s_processing flag while it works.
 */
namespace DrateTra.Workviews
{
	using System;
	using System.Linq;
	using System.Collections.Generic;
	using DrateTra.Utility;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using Excel = Microsoft.Office.Interop.Excel;
    using Elrobex.API.Data.Model;
    using Elrobex.API.Tasks.Workview;
    using Elrobex.API.Responses.Workview;
    using Elrobex.API.Utility;
    using DrateTra.Forms;
    using System.Linq.Expressions;
    using System.Collections.Concurrent;
    using Newtonsoft.Json.Linq;
    using Elrobex.API.Data.Workview;
    using Elrobex.API.Responses;
    using Elrobex.API.Tasks;
    using Elrobex.API.Responses.Model;
    using Title = Elrobex.API.Tasks.Workview.Title;
    using Extensions = DrateTra.Utility.Extensions;

    public class Workview
	{


        /// <summary>
        /// Separates a hierarchy name from an element name inside element strings, as in "Alt»Q1".
        /// Formulas rebuild that form as "Alt»"&amp;reference, and the plain-literal fallback keeps
        /// only the second segment.
        /// </summary>
        public const Char              ARROWS_DELIMITER                  = '»';

        /// <summary>
        /// Key in Workviews and the text that EnterHiddenData stores in cell B1. FindWorksheet
        /// matches a sheet to this view by comparing that cell with this value.
        /// </summary>
        public Guid                    UniqueID { get; private set; }
        public String                  ModelID { get; private set; }
        public String                  WorkviewID { get; set; }
        /// <summary>
        /// CreateWorksheet and FindWorksheet both return this unchanged when it is already set, so
        /// a view keeps the first sheet it was bound to.
        /// </summary>
        public Excel.Worksheet         Worksheet { get; private set; }
        public String                  Name { get; set; }
        public String                  ActivityID { get; private set; }
        public String                  ActivityName { get; private set; }
        public String                  CubeID { get; private set; }
        /// <summary>
        /// Create defaults to Values and CreateFromWorkviewSettings always uses Live.
        /// ProcessResponse reads it to choose between plain values and formulas, and whether to
        /// save settings.
        /// </summary>
        public OpenMode                Mode { get; private set; }
        /// <summary>
        /// Server layout of titles, rows and columns. ProcessResponse throws without it and uses
        /// its Positioning.Titles for the selector rows and for title references inside formulas.
        /// </summary>
        public Definition              Definition { get; private set; }
        public ElrobexTaskResponse       MetaData { get; private set; }
        /// <summary>
        /// Current element chosen for each title dimension, one entry per definition title.
        /// ExecuteExAsync sends them, and ProcessResponse writes one selector row for each entry
        /// whose ID matches a positioning title.
        /// </summary>
        public List<Title>             Titles { get; private set; } = new List<Title>();
        /// <summary>
        /// Set to true for the duration of ProcessResponse and set back to false in both its catch
        /// and finally blocks. It is public and volatile, so other threads read its latest value.
        /// </summary>
        public static volatile Boolean s_processing = false;

        /// <summary>
        /// Registry of views by UniqueID, shared by every thread. Create adds with TryAdd and fails
        /// on a duplicate key, while CreateFromWorkviewSettings reuses an entry that already
        /// exists.
        /// </summary>
        private static ConcurrentDictionary<Guid, Workview> s_workviews = new ConcurrentDictionary<Guid, Workview>();

        /// <summary>
        /// Hands out the registry object itself, so callers that change it change what Create and
        /// CreateFromWorkviewSettings see.
        /// </summary>
        public static ConcurrentDictionary<Guid, Workview> Workviews
        {
            get
            {
                return s_workviews;
            }
        }

        /// <summary>
        /// Starts a server-side execution of this view with the current ModelID, WorkviewID,
        /// ActivityID, Titles and Definition, and returns the job ID on success. That job's result
        /// is what ProcessResponse later renders. It throws when no instance is available or when
        /// the response reports failure. Because of ConfigureAwait(false), the continuation is not
        /// forced back onto the caller's synchronization context.
        /// </summary>
        public async Task<String> ExecuteExAsync(String service = "model.service")
        {
            // Serves only as a guard: the request itself goes through the static
            // Instance.ElrobexApi, not through this local.
            var instance = Instance.GetElrobexInstance(true);
            if (instance == null) throw new Exception("Instance object is null.");

            // Fixed execution options sent with every call: the disable-set-instructions flag as
            // the string "0", and empty expand and overrides collections.
            var options = JObject.Parse("{\"disable-set-instructions\":\"0\",\"expand\":[],\"overrides\":{}}");
            // The trailing true and the service name are passed straight to the API. A response
            // with Success false becomes an exception instead of a job ID.
            var executeResponse = await Instance.ElrobexApi.Model.WorkviewExecuteExAsync(ModelID, WorkviewID, ActivityID, Titles, Definition, options, true, service)
                .ConfigureAwait(false);
            if (!executeResponse.Success)
            {
                throw new Exception("Not successful.");
            }

            return executeResponse.JobID;
        }

        /// <summary>
        /// Rebuilds a view from saved settings. If a view with the settings' UniqueID is already
        /// registered, that object is reused and only a missing worksheet is looked up. Otherwise a
        /// new Live view is filled from the settings, and its sheet is found through the ID in cell
        /// B1. In both cases Definition and Titles are then replaced from the settings. It throws
        /// when there is no instance, no matching sheet, or a title with no elements, and
        /// Guid.Parse throws on a malformed UniqueID.
        /// </summary>
        public static Workview CreateFromWorkviewSettings(WorkviewSettings settings)
        {
            var instance = Instance.GetElrobexInstance(true);
            if (instance == null) throw new Exception("Instance is null.");

            Workview newView = null;
            if (s_workviews.TryGetValue(Guid.Parse(settings.UniqueID), out newView))
            {
                if (newView.Worksheet == null)
                {
                    newView.Worksheet = FindWorksheet(newView);
                }
            }
            else
            {
                newView                    = new Workview();
                newView.UniqueID           = Guid.Parse(settings.UniqueID);
                // UniqueID must already be set at this point, because FindWorksheet compares it
                // with cell B1 of each sheet.
                newView.Worksheet          = FindWorksheet(newView);
                newView.Mode               = Workview.OpenMode.Live;
                newView.ModelID            = settings.ModelID;
                newView.WorkviewID         = settings.WorkviewID;
                newView.ActivityID         = settings.ActivityID;
                newView.ActivityName       = settings.ActivityName;
                newView.CubeID             = settings.Definition.CubeID;
                newView.Name               = settings.Definition.Name;
                newView.MetaData           = settings.Metadata;
            }

            // Covers both paths: a reused view that still has no sheet, and a new view whose ID
            // was found in no sheet of the active workbook.
            if (newView.Worksheet == null)
            {
                throw new Exception("Worksheet is null.");
            }

            newView.Definition         = settings.Definition;
            // Titles is cleared before the rebuild so a reused view does not collect entries from
            // an earlier load.
            newView.Titles.Clear();
            foreach (var title in newView.Definition.Titles)
            {
                // A title with no elements has no fallback selection, so the whole load fails.
                if (title.Value.Elements == null || title.Value.Elements.Count == 0) throw new Exception("Workview elements should not be empty.");
                String selectedElement = null;
                // Scans every positioning title without stopping. If several entries share this ID
                // with a non-empty Element, the last one wins.
                foreach (var setting in newView.Definition.Positioning.Titles)
                {
                    if (setting.ID == title.Key)
                    {
                        if (!String.IsNullOrEmpty(setting.Element))
                        {
                            selectedElement = setting.Element;
                        }
                    }
                }
                // Element precedence is the saved positioning element, then the title's Default,
                // then the first element. Example: with no positioning entry, a null Default and
                // Elements [A, B], the result is A.
                newView.Titles.Add(new Title()
                {
                    ID                     = title.Key,
                    Type                   = "dimension",
                    Element                = (selectedElement != null) ? selectedElement : ((title.Value.Default != null) ? title.Value.Default.Name : title.Value.Elements[0].Name)
                });
            }
            return newView;
        }

        /// <summary>
        /// Re-fetches workview metadata and replaces MetaData only when the call succeeds. On
        /// failure it throws and the previous metadata stays.
        /// </summary>
        public async Task RefreshMetaData()
        {
            var response = await Instance.ElrobexApi.Model.WorkviewMetadataAsync(ModelID, WorkviewID)
                .ConfigureAwait(false);
            if (!response.Success)
            {
                throw new Exception("Could not update metadata.");
            }
            MetaData = response;
        }

        /// <summary>
        /// Creates and registers a new view from the server. Get and Metadata go out in one batched
        /// request, and their results are read by position, so the task order must match the casts
        /// below. After building Titles it creates a sheet and writes the hidden identity rows
        /// through invoker, then adds the view to Workviews. Any failure inside the try, including
        /// a duplicate UniqueID, is logged and shown to the user, and the method returns null; only
        /// the missing-instance check throws.
        /// </summary>
        public static async Task<Workview> Create(String modelID, String workviewID, String name, String activityID, String cubeID, Guid uniqueID = new Guid(), Control invoker = null, OpenMode mode = OpenMode.Values)
        {
            var instance = Instance.GetElrobexInstance(true);
            if (instance == null) throw new Exception("Instance is null.");

		    try
            {
                List<IElrobexTask> tasks = new List<IElrobexTask>();
                // This task's result is read back as index 0 and cast to Definition.
                tasks.Add(new Get() { ModelID = modelID, WorkviewID = workviewID, ActivityID = activityID});
                // This task's result is read back as index 1 and cast to ElrobexTaskResponse.
                tasks.Add(new Metadata() { ModelID = modelID, WorkviewID = workviewID, ActivityID = activityID});
                ElrobexRequest request = ElrobexRequest.Create(tasks);
                // Both tasks are posted together to the instance's workview service.
                ElrobexResponse responses = await request.PostAndGetElrobexResponseAsync(instance.WorkviewService, Instance.ElrobexApi.Request, true);
                // Exactly two results are required. Any other count, or any result without
                // Success, ends in the catch block.
                if (responses.Results.Count != 2) throw new Exception("Not successful.");
                for (int k = 0; k < responses.Results.Count; k++)
                {
                    if (!responses.Results[k].Success)
                    {
                        throw new Exception("Not successful, possible permissions issue.");
                    }
                }
                // These casts rely on the task order above: Get at index 0, Metadata at index 1.
                Definition response = (Definition)responses.Results[0];
                ElrobexTaskResponse metaData = (ElrobexTaskResponse)responses.Results[1];

                var newView            = new Workview();
                newView.ModelID        = modelID;
                newView.WorkviewID     = workviewID;
                newView.ActivityID     = activityID;
                newView.CubeID         = cubeID;
                newView.Name           = name;
                newView.Mode           = mode;
                // When no activity name is known, the ID is used instead. ActivityName is later
                // quoted into CubeGet formulas.
                newView.ActivityName   = instance.GetActivityName(newView.ActivityID);
                if (String.IsNullOrEmpty(newView.ActivityName)) newView.ActivityName = newView.ActivityID;

                // The default parameter new Guid() equals Guid.Empty, so a caller that passes
                // nothing gets a freshly generated ID.
                if (uniqueID == Guid.Empty) uniqueID       = Guid.NewGuid();
                newView.UniqueID       = uniqueID;

                foreach (var title in response.Titles)
                {
                    // A title with no elements cannot get a fallback selection, so creation fails.
                    if (title.Value.Elements == null || title.Value.Elements.Count == 0) throw new Exception("Workview elements should not be empty.");
                    // Unlike CreateFromWorkviewSettings, this takes the first positioning entry
                    // with this ID and a non-empty Element. The same precedence then applies:
                    // positioning element, then Default, then the first element.
                    var position           = response.Positioning.Titles.FirstOrDefault(p => p.ID == title.Key && !String.IsNullOrEmpty(p.Element));
                    newView.Titles.Add(new Title()
                    {
                        ID                 = title.Key,
                        Type               = "dimension",
                        Element            = (position != null) ? position.Element : ((title.Value.Default != null) ? title.Value.Default.Name : title.Value.Elements[0].Name)
                    });
                }


                Excel.Worksheet worksheet = null;
                // The view's Worksheet is still null here, so CreateWorksheet always adds a new
                // sheet. The result is checked afterwards, and a null sheet goes to the catch
                // block.
                invoker.InvokeWhenRequired(control => { worksheet = Workview.CreateWorksheet(newView); });
                if (worksheet == null) throw new Exception("Worksheet is null.");
                newView.Worksheet = worksheet;
                newView.Definition = response;
                newView.MetaData = metaData;


                // EnterHiddenData needs Worksheet, so it runs only after the assignment above. It
                // writes the identity rows that FindWorksheet and the SelectionSet formulas read.
                invoker.InvokeWhenRequired(form => { newView.EnterHiddenData(); });

                // Registration is the last step, so a view appears in Workviews only after its
                // sheet and hidden rows exist. A concurrent creation with the same UniqueID makes
                // TryAdd return false.
                if (!s_workviews.TryAdd(newView.UniqueID, newView))
                {
                    throw new Exception("Failed to add workview, possibly exists from another thread creation.");
                }

                return newView;
            } 
            catch (Exception ex)
            {
                // Errors stop here: the user sees a message, the exception is logged with its
                // text, and the caller receives null.
                invoker.InvokeWhenRequired(form => { MsgBox.Show("There was an issue trying to create this workview.", "ELROBEX", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand); Logging.GetDefaultInstance().LogException("Workview", "Create", "Failed: " + ex.Message, ex); });
            }
            return null;
        }
        #region Helpers

        /// <summary>
        /// Writes the block that ties a sheet to this view: labels in column A and values in column
        /// B. Rows 1 to 4 hold UniqueID, ModelID, ActivityID and WorkviewID and are hidden; row 5
        /// shows the name. FindWorksheet reads B1, and the SelectionSet formulas in ProcessResponse
        /// point at R2C2, R3C2 and R4C2, so these positions must not move. Screen updating is off
        /// while writing.
        /// </summary>
        public void                 EnterHiddenData()
        {
            var app                = AddinModule.CurrentInstance.ExcelApp;
            app.ScreenUpdating     = false;
            Excel.Range range      = null;

            range                  = (Excel.Range)Worksheet.Cells[1, 1];
            range.Value            = "Unique ID:";
            range                  = (Excel.Range)Worksheet.Cells[1, 2];
            range.Value            = UniqueID.ToString();
            range.EntireRow.Hidden = true;

            range                  = (Excel.Range)Worksheet.Cells[2, 1];
            range.Value            = "Model ID:";
            range                  = (Excel.Range)Worksheet.Cells[2, 2];
            range.Value            = ModelID;
            range.EntireRow.Hidden = true;

            range                  = (Excel.Range)Worksheet.Cells[3, 1];
            range.Value            = "App ID:";
            range                  = (Excel.Range)Worksheet.Cells[3, 2];
            range.Value            = ActivityID;
            range.EntireRow.Hidden = true;

            range                  = (Excel.Range)Worksheet.Cells[4, 1];
            range.Value            = "Workview ID:";
            range                  = (Excel.Range)Worksheet.Cells[4, 2];
            range.Value            = WorkviewID;
            range.EntireRow.Hidden = true;

            range                  = (Excel.Range)Worksheet.Cells[5, 1];
            range.Value            = "Workview:";
            // Autofits column A to its content after the last label is written.
            range.EntireColumn.AutoFit();
            range                  = (Excel.Range)Worksheet.Cells[5, 2];
            range.Value            = Name;

            app.ScreenUpdating     = true;
        }

        /// <summary>
        /// Returns the view's sheet if one is already set. Otherwise it adds a sheet to the active
        /// workbook, or to a new workbook when none is open. The sheet is named from the view's
        /// Name, made safe for a sheet name and unique among that workbook's sheets.
        /// </summary>
        public static Excel.Worksheet CreateWorksheet(Workview workview)
        {
            if (workview.Worksheet != null) return workview.Worksheet;
            var app        = AddinModule.CurrentInstance.ExcelApp;
            var workbook   = app.ActiveWorkbook;
            if (workbook == null) workbook = app.Workbooks.Add(Type.Missing);
            var sheet      = (Excel.Worksheet)workbook.Worksheets.Add(Type.Missing, Type.Missing, Type.Missing, Type.Missing);
            var newName    = Manager.MakeWorksheetNameSafe(workview.Name);
            var nameToUse  = Manager.FindUnusedName(workbook.Worksheets, newName);
            sheet.Name     = nameToUse;
            return sheet;
        
        }

        /// <summary>
        /// Looks for this view's sheet in the active workbook, opening a new workbook when none is
        /// active. A sheet matches when its used range has at least two rows and cell B1 holds the
        /// view's UniqueID text, as written by EnterHiddenData. The first match is returned, or
        /// null when none matches.
        /// </summary>
        public static Excel.Worksheet       FindWorksheet(Workview workview)
        {
            if (workview.Worksheet != null) return workview.Worksheet;
            var app        = AddinModule.CurrentInstance.ExcelApp;
            var workbook   = app.ActiveWorkbook;
            if (workbook == null) workbook = app.Workbooks.Add(Type.Missing);
            var uid        = workview.UniqueID.ToString();
            foreach (Excel.Worksheet worksheet in workbook.Worksheets)
            {
                var rows   = worksheet.UsedRange.Rows.Count;
                // A sheet with fewer than two used rows cannot hold the identity block, so it is
                // skipped without reading B1.
                if (rows < 2) continue;
                // The as-string cast gives null for a non-text cell, and null never equals the ID
                // text.
                var id     = ((Excel.Range)worksheet.Cells[1, 2]).Value as string;
                if (id == uid)
                {
                    return worksheet;
                }
            }
            return null;
        }

        #endregion
        #region Process Response
        /// <summary>
        /// Renders an executed job into the view's sheet. It clears everything from row 7 down and
        /// writes title selector rows from row 7, then leaves a blank row and lays out the
        /// transformed grid. Values and number formats go in as whole-range arrays, fills are
        /// painted as rectangles of equal colour, and formulas are written cell by cell last so
        /// they replace the placeholder values. Calculation and screen updating are suspended
        /// during the work and restored in finally; errors are logged and rethrown.
        /// </summary>
        public void                 ProcessResponse(Elrobex.API.Responses.Workview.ExecuteReturn response)
        {
            var instance = Instance.GetElrobexInstance(true);
            if (instance == null) throw new Exception("Instance is null.");

            if (Worksheet == null) throw new Exception("Worksheet does not exist.");
            if (Definition == null) throw new Exception("Worksheet data does not exist.");

            var app                          = AddinModule.CurrentInstance.ExcelApp;
            // Saved so the finally block can restore the user's calculation mode after it is
            // forced to manual below.
            var originalCalc                 = app.Calculation;

			try
			{
                s_processing                 = true;
                var workbook                 = app.ActiveWorkbook;
                app.ScreenUpdating           = false;
                Worksheet.EnableCalculation  = false;
                // Manual calculation, with the sheet's own calculation off, keeps Excel from
                // recalculating after each of the many cell writes that follow.
                if (originalCalc != Excel.XlCalculation.xlCalculationManual)     app.Calculation = Excel.XlCalculation.xlCalculationManual;
                var rows                     = Worksheet.UsedRange.Rows.Count;
                var cols                     = Worksheet.UsedRange.Columns.Count;
                // Rows 1 to 6 hold the identity block and are kept. From row 7 down, old title
                // rows and the old grid are cleared, values and formats alike. The row count is
                // taken as the last used row because row 1 is filled by the identity block.
                // Example: 40 used rows and 10 columns clears A7:J40.
                if (rows > 7)
                {
                    var usedRange            = Worksheet.Range[Worksheet.Cells[7, 1], Worksheet.Cells[rows, cols]];
                    usedRange.Clear();
                }

                // Style names from the model settings map to parsed CSS, and each colour string
                // used by those styles maps to its OLE value. Both are built once and then looked
                // up for every styled cell.
                Dictionary<String, int>      cssColors = new Dictionary<String, int>();
                Dictionary<String, CSS>      cssStyles = new Dictionary<String, CSS>();
                Model                        cubeSettings;
                if (instance.Models.TryGetValue(ModelID, out cubeSettings))
                {
                    if (cubeSettings.Styles != null && cubeSettings.Styles.Length > 0)
                    {
                        foreach (var style in cubeSettings.Styles)
                        {
                            var css = Elrobex.API.Utility.Utilities.ParseCSS(style.CSS);
                            if (css != null)
                            {
                                // The first style with a given name wins and later duplicates are
                                // ignored. Styles whose CSS does not parse are skipped.
                                if (!cssStyles.ContainsKey(style.Name))
                                {
                                    cssStyles.Add(style.Name, css);
                                    Stf_ProcessCSSColour(css.BackgroundColor, ref cssColors);
                                    Stf_ProcessCSSColour(css.BorderColor,     ref cssColors);
                                    Stf_ProcessCSSColour(css.FontColor,       ref cssColors);
                                }
                            }
                        }
                    }
                }
                // Fixed palette. Header cells get a dark fill with a light font, and consolidated
                // cells get a light grey fill with a dark font.
                int cellColorRed             = Extensions.OLEColorFromRGB(170, 68, 68);
                int cellColorGreen           = Extensions.OLEColorFromRGB(68, 170, 68);
                int cellColourConsolidation  = Extensions.OLEColorFromRGB(52, 52, 52);
                int headerColourString       = Extensions.OLEColorFromRGB(33, 36, 66);
                int headerColourNumber       = Extensions.OLEColorFromRGB(244, 244, 244);
                int cellColorRead            = Extensions.OLEColorFromRGB(238, 238, 238);
                int cellColourEditable       = Extensions.OLEColorFromRGB(255, 247, 171);

                // The transformed grid is indexed Cells[col, row], while the four arrays below are
                // [row, col]. Each array has one slot per grid cell and is later written to a
                // sheet range of the same size.
                var transformedWorkview      = TransformedWorkview.Transform(Definition, response.Job);
                var formulaArray             = new string[transformedWorkview.RowCount, transformedWorkview.ColumnCount];
                var valueArray               = new object[transformedWorkview.RowCount, transformedWorkview.ColumnCount];
                // Zero here means no fill. Only the palette and the parsed CSS colours, all
                // positive, are painted later.
                var cellColours              = new int[transformedWorkview.RowCount, transformedWorkview.ColumnCount];
                var formatArray              = new object[transformedWorkview.RowCount, transformedWorkview.ColumnCount];
                var cubeName                 = response.Job.Workview.CubeName;
                // Filled from grid row 0 only. removeSpacer_columns holds the spacer header
                // columns, which are narrowed to width 3 at the end. widen_columns holds the other
                // header columns, which get a minimum width of 13.
                var removeSpacer_columns     = new List<int>();
                var widen_columns            = new List<int>();

                // Only Live views save themselves to the workbook through SettingsManager, and
                // this happens before any grid cell is written.
                if (Mode == OpenMode.Live)
                {
                    var settingsManager      = new SettingsManager(workbook);
                    settingsManager.SaveWorkview(this);
                }

                Excel.Range range            = null;
                var padder                   = new System.Text.StringBuilder();
                // Title selector rows start at sheet row 7, just under the preserved block. The
                // title search in CubeGet formulas assumes the k-th positioning title sits on row
                // 7 + k.
                int myStartY                 = 7;

                // Walks the positioning titles in order and writes one row for each Titles entry
                // with the same ID. Column A gets the dimension name plus a colon, and column B
                // gets the selection. myStartY ends one past the last selector row.
                for (int k = 0; k < Definition.Positioning.Titles.Length; k++)
                {
                    PositioningData capture  = Definition.Positioning.Titles[k];

                    foreach (Title title in Titles)
                    {
                        if (title.ID == capture.ID)
                        {
                            string str       = Stf_DimensionIDToTitle(title.ID);
                            range            = (Excel.Range)Worksheet.Cells[myStartY, 1];
                            range.Value      = str + ":";
                            range            = (Excel.Range)Worksheet.Cells[myStartY, 2];

                            // Values mode writes the element itself. Other modes write a
                            // SelectionSet formula that reads the IDs from hidden cells B2 to B4,
                            // with double quotes doubled. Example: dimension Region and element
                            // North give =SelectionSet(R2C2,R3C2,R4C2,"Region","North").
                            if (Mode == OpenMode.Values)    range.Value     = capture.Element;
                            else                            range.Formula   = "=SelectionSet(R2C2,R3C2,R4C2,\"" + str?.Replace("\"", "\"\"") + "\",\"" + capture.Element?.Replace("\"", "\"\"") + "\")";
                            myStartY++;
                        }
                    }
                }
                // Leaves one blank row between the selectors and the grid, so grid row 0 lands on
                // sheet row myStartY + 1. With two title rows (7 and 8), myStartY becomes 10 and
                // grid row 0 goes to row 11.
                myStartY++;
                bool isFirstRow              = true;

                #region Create formulas

                for (var row = 0; row < transformedWorkview.RowCount; row++)
                {
                    for (var col = 0; col < transformedWorkview.ColumnCount; col++)
                    {
                        var cell = transformedWorkview.Cells[col, row];
                        // Every slot starts as an empty string, so empty or skipped grid cells
                        // overwrite old content when the arrays are written as a block.
                        valueArray[row, col] = string.Empty; formatArray[row, col] = string.Empty;
                        if (cell == null) continue;
                        // rangeX is the sheet row and rangeY the sheet column, both 1-based. With
                        // myStartY 10, grid cell (row 2, col 0) maps to row 13, column 1.
                        int rangeX           = (row + 1) + myStartY;
                        int rangeY           = (col + 1);
                        range                = (Excel.Range)Worksheet.Cells[rangeX, rangeY];

                        #region Create headers

                        if (cell.HeaderData != null)
                        {
                            // Spacer headers get no value. Their column is only recorded, from the
                            // first grid row, to be narrowed later.
                            if (cell.HeaderData.Spacer == 1)
                            {
                                if (isFirstRow)
                                {
                                    removeSpacer_columns.Add(col);
                                }
                                continue;
                            }
                            else
                            {
                                if (isFirstRow)
                                {
                                    widen_columns.Add(col);
                                }

                                string myHeader  = cell.HeaderData.Principal;
                                // Checked case by case, the label always ends up equal to
                                // HeaderData.Name. Principal survives only when it is non-empty,
                                // not Labeled and already equal to Name. An empty result skips the
                                // rest of this cell.
                                if (String.IsNullOrEmpty(myHeader) || cell.HeaderData.Labeled || (myHeader != cell.HeaderData.Name && cell.HeaderData.Labeled == false)) myHeader = cell.HeaderData.Name;
                                if (String.IsNullOrEmpty(myHeader)) continue;

                                // The leading apostrophe makes Excel store the label as text, so a
                                // header like 001 is not turned into a number.
                                valueArray[row, col] = "'" + myHeader;

                                // Default header look: a dark fill recorded in cellColours for
                                // later painting, an indent from the header level, and a light
                                // font. Matching CSS styles below can override the font, fill and
                                // borders.
                                cellColours[row, col]  = headerColourString;
                                range.IndentLevel      = cell.HeaderData.Level;
                                range.Font.Color       = headerColourNumber;

                                if (cell.HeaderData.StyleHeading != null)
                                {
                                    // StyleHeading may hold several style names separated by
                                    // spaces or bars. Each known name is applied in order, so
                                    // later styles override earlier ones. Unknown names and
                                    // colours not in cssColors are ignored, and any Excel error
                                    // while styling a cell is swallowed so rendering goes on.
                                    var header_styles = cell.HeaderData.StyleHeading.Split(new string[] { " ", "|" }, StringSplitOptions.RemoveEmptyEntries);
                                    for (int k = 0; k < header_styles.Length; k++)
                                    {
                                        CSS style;
                                        if (cssStyles.TryGetValue(header_styles[k], out style))
                                        {
                                            try
                                            {
                                                if (!String.IsNullOrEmpty(style.FontColor))
                                                {
                                                    int value;
                                                    if (cssColors.TryGetValue(style.FontColor, out value)) range.Font.Color = value;
                                                }

                                                // Only the exact value bold turns bold on. Other
                                                // weights leave the font as it is.
                                                if (style.FontWeight == "bold") range.Font.Bold = true;

                                                if (!String.IsNullOrEmpty(style.BackgroundColor))
                                                {
                                                    int value;
                                                    if (cssColors.TryGetValue(style.BackgroundColor, out value)) 
                                                        cellColours[row, col] = value;
                                                }
                                                    
                                                // Any non-empty border width turns on a continuous
                                                // line on that edge. The width value itself is not
                                                // used.
                                                if (!String.IsNullOrEmpty(style.BorderLeftWidth)) range.Borders[Excel.XlBordersIndex.xlEdgeLeft].LineStyle = Excel.XlLineStyle.xlContinuous;
                                                if (!String.IsNullOrEmpty(style.BorderRightWidth)) range.Borders[Excel.XlBordersIndex.xlEdgeRight].LineStyle = Excel.XlLineStyle.xlContinuous;
                                                if (!String.IsNullOrEmpty(style.BorderTopWidth)) range.Borders[Excel.XlBordersIndex.xlEdgeTop].LineStyle = Excel.XlLineStyle.xlContinuous;
                                                if (!String.IsNullOrEmpty(style.BorderBottomWidth)) range.Borders[Excel.XlBordersIndex.xlEdgeBottom].LineStyle = Excel.XlLineStyle.xlContinuous;
                                                if (!String.IsNullOrEmpty(style.BorderColor))
                                                {
                                                    int value;
                                                    if (cssColors.TryGetValue(style.BorderColor, out value))
                                                    {
                                                        range.Borders[Excel.XlBordersIndex.xlEdgeLeft].Color = value;
                                                        range.Borders[Excel.XlBordersIndex.xlEdgeRight].Color = value;
                                                        range.Borders[Excel.XlBordersIndex.xlEdgeTop].Color = value;
                                                        range.Borders[Excel.XlBordersIndex.xlEdgeBottom].Color = value;
                                                    }
                                                }
                                            }
                                            catch { }
                                        }
                                    }
                                }
                                // Header columns in the first grid row get width 13 here. The
                                // later AutoFit and minimum-width pass can still change it.
                                if (isFirstRow) range.EntireColumn.ColumnWidth = 13;
                            }
                        }

                        #endregion
                        #region Create cells

                        else
                        {
                            // Cells default to the job's cube. A cube named on the cell value
                            // replaces it and also enables the dimension override from References
                            // below.
                            string cubeNameAdjusted               = cubeName;
                            bool cubeFound                        = false;
                            if (cell.CellData.Value != null)
                            {
                                var cellValue = cell.CellData.Value;
                                if (!String.IsNullOrEmpty(cellValue.Cube))
                                {
                                    cubeNameAdjusted              = cellValue.Cube;
                                    cubeFound                     = true;
                                }

                                // Same style handling as for headers: names split on spaces or
                                // bars, later styles override earlier ones, and unknown names and
                                // styling errors are ignored.
                                if (cell.CellData.Styles != null)
                                {
                                    var styles = cell.CellData.Styles.Split(new string[] { " ", "|" }, StringSplitOptions.RemoveEmptyEntries);
                                    for (int k = 0; k < styles.Length; k++)
                                    {
                                        CSS style;
                                        if (cssStyles.TryGetValue(styles[k], out style))
                                        {
                                            try
                                            {
                                                if (!String.IsNullOrEmpty(style.FontColor))
                                                {
                                                    int value;
                                                    if (cssColors.TryGetValue(style.FontColor, out value)) range.Font.Color = value;
                                                }

                                                if (style.FontWeight == "bold") range.Font.Bold = true;

                                                if (!String.IsNullOrEmpty(style.BackgroundColor))
                                                {
                                                    int value;
                                                    if (cssColors.TryGetValue(style.BackgroundColor, out value)) cellColours[row, col] = value;
                                                }

                                                if (!String.IsNullOrEmpty(style.BorderLeftWidth)) range.Borders[Excel.XlBordersIndex.xlEdgeLeft].LineStyle = Excel.XlLineStyle.xlContinuous;
                                                if (!String.IsNullOrEmpty(style.BorderRightWidth)) range.Borders[Excel.XlBordersIndex.xlEdgeRight].LineStyle = Excel.XlLineStyle.xlContinuous;
                                                if (!String.IsNullOrEmpty(style.BorderTopWidth)) range.Borders[Excel.XlBordersIndex.xlEdgeTop].LineStyle = Excel.XlLineStyle.xlContinuous;
                                                if (!String.IsNullOrEmpty(style.BorderBottomWidth)) range.Borders[Excel.XlBordersIndex.xlEdgeBottom].LineStyle = Excel.XlLineStyle.xlContinuous;
                                                if (!String.IsNullOrEmpty(style.BorderColor))
                                                {
                                                    int value;
                                                    if (cssColors.TryGetValue(style.BorderColor, out value))
                                                    {
                                                        range.Borders[Excel.XlBordersIndex.xlEdgeLeft].Color = value;
                                                        range.Borders[Excel.XlBordersIndex.xlEdgeRight].Color = value;
                                                        range.Borders[Excel.XlBordersIndex.xlEdgeTop].Color = value;
                                                        range.Borders[Excel.XlBordersIndex.xlEdgeBottom].Color = value;
                                                    }
                                                }
                                            }
                                            catch { }
                                        }
                                    }
                                }
                                // Strings and numbers go into the value array. Consolidations also
                                // get a dark font and a light grey fill, and both numeric types
                                // get a number format converted from the cell's format. Any other
                                // type skips the rest of this cell, including its formula.
                                switch (cellValue.Type)
                                {
                                    case "string":
                                        valueArray[row, col]         = cellValue.String;
                                        break;
                                    case "number":
                                    case "consolidation":
                                        valueArray[row, col]         = cellValue.Number;
                                        if (cellValue.Type == "consolidation")
                                        {
                                            range.Font.Color    = cellColourConsolidation;
                                            cellColours[row, col]= cellColorRead;
                                        }
                                        formatArray[row, col]        = Manager.ConvertNumberFormat(cell.CellData.Format);
                                        break;
                                    default:
                                        continue;
                                }
                            }

                            // From here on only formulas are built. Values mode stops with the
                            // value already placed, and cells without an element list get no
                            // formula.
                            if (Mode == OpenMode.Values) continue;
                            if (cell.CellData.Elements == null) continue;
                            padder.Clear();
                            // A column formula compares two earlier data cells in the same row.
                            // Searching left from col - 1 to column 1 finds myR1, the nearest cell
                            // that has no row formula, no header and is not a data cell without a
                            // value. Searching on down to column 0 finds myR2. Example: col 4 with
                            // data in columns 3 and 2 gives myR1 = 3 and myR2 = 2, and
                            // relative.variance on sheet row 11 gives =IFERROR((R11C3 - R11C4),0).
                            if (cell.ColumnFormula != null && col > 1)
                            {
                                int myR1  = -1;
                                int myR2  = -1;

                                ///Search for CELLs
                                for (int k = col - 1; k > 0; k--)
                                {
                                    var cellSearch = transformedWorkview.Cells[k, row];
                                    if ((cellSearch.RowFormula == null) && (cellSearch.HeaderData == null) && !((cellSearch.CellData != null && cellSearch.CellData.Value == null)))
                                    {
                                        myR1 = k;
                                        break;
                                    }
                                }
                                if (myR1 > 0)
                                {
                                    //Search for CELLs
                                    for (int k = myR1 - 1; k > -1; k--)
                                    {
                                        var cellSearch = transformedWorkview.Cells[k, row];
                                        if ((cellSearch.RowFormula == null) && (cellSearch.HeaderData == null) && !((cellSearch.CellData != null && cellSearch.CellData.Value == null)))
                                        {
                                            myR2 = k;
                                            break;
                                        }
                                    }
                                }
                                if (myR1 > -1 && myR2 > -1)
                                {
                                    // relative.variance is farther (myR2) minus nearer (myR1), and
                                    // .rev is nearer minus farther. The percent form is (nearer -
                                    // farther) / farther, and percent.rev is (farther - nearer) /
                                    // nearer. IFERROR turns a division by zero into 0, and an
                                    // unknown formula name leaves the slot empty.
                                    switch (cell.ColumnFormula)
                                    {
                                        case "relative.variance":
                                            formulaArray[row, col] = $"=IFERROR((R{rangeX}C{myR2 + 1} - R{rangeX}C{myR1 + 1}),0)";
                                            break;

                                        case "relative.variance.rev":
                                            formulaArray[row, col] = $@"=IFERROR((R{rangeX}C{myR1 + 1} - R{rangeX}C{myR2 + 1}),0)";
                                            break;
                                        case "relative.variance.percent.rev":
                                            var myRelativeRangeRev0      = $"R{rangeX}C{myR2 + 1}";
                                            var myRelativeResultCellRev0 = $"R{rangeX}C{myR1 + 1}";
                                            formulaArray[row, col] = $@"=IFERROR((({myRelativeRangeRev0}-{myRelativeResultCellRev0}) / {myRelativeResultCellRev0}), 0)";
                                            break;
                                        case "relative.variance.percent":
                                            var myRelativeRange      = $"R{rangeX}C{myR1 + 1}";
                                            var myRelativeResultCell = $"R{rangeX}C{myR2 + 1}";
                                            formulaArray[row, col] = $@"=IFERROR((({myRelativeRange}-{myRelativeResultCell}) / {myRelativeResultCell}), 0)";
                                            break;
                                    }
                                }
                                else
                                {
                                    // With no two qualifying cells, this text is written. It does
                                    // not start with =, so Excel keeps it as plain text.
                                    formulaArray[row, col] = "*ERROR";
                                }
                            }
                            else if (cell.RowFormula != null && row > 1)
                            {
                                // A row formula compares two data cells above, in the same column.
                                // The search starts at row itself, but that cell has a RowFormula
                                // and is passed over, so myR1 is the nearest qualifying row above
                                // and myR2 the next one above that. Sheet rows add 1 + myStartY.
                                // Example: myStartY 10, myR1 = 4, myR2 = 3 in grid column 1 give
                                // =IFERROR((R14C2 - R15C2), 0).
                                int myR1  = -1;
                                int myR2  = -1;

                                ///Search for CELLs
                                for (int k = row; k > 0; k--)
                                {
                                    var cellSearch  = transformedWorkview.Cells[col, k];
                                    if ((cellSearch.RowFormula == null) && (cellSearch.HeaderData == null) && !((cellSearch.CellData != null && cellSearch.CellData.Value == null)))
                                    {
                                        myR1        = k;
                                        break;
                                    }
                                }
                                if (myR1 > 0)
                                {
                                    //Search for CELLs
                                    for (int k = myR1 - 1; k > -1; k--)
                                    {
                                        var cellSearch  = transformedWorkview.Cells[col, k];
                                        if ((cellSearch.RowFormula == null) && (cellSearch.HeaderData == null) && !((cellSearch.CellData != null && cellSearch.CellData.Value == null)))
                                        {
                                            myR2        = k;
                                            break;
                                        }
                                    }
                                }
                                if (myR1 > -1 && myR2 > -1)
                                {
                                    // The same four variants with the same meaning as for column
                                    // formulas, where farther means higher up.
                                    switch (cell.RowFormula)
                                    {
                                        case "relative.variance":

                                            formulaArray[row, col] = $"=IFERROR((R{myR2+1 + myStartY}C{col + 1} - R{myR1+1 + myStartY}C{col + 1}), 0)";
                                            break;
                                        case "relative.variance.rev":
                                            formulaArray[row, col] = $"=IFERROR((R{myR1+1 + myStartY}C{col + 1} - R{myR2+1 + myStartY}C{col + 1}), 0)";
                                            break;

                                        case "relative.variance.percent.rev":
                                            var myRelativeRangeRev0      = $@"R{myR1 + 1 + myStartY}C{col + 1}";
                                            var myRelativeResultCellRev0 = $@"R{myR2 + 1 + myStartY}C{col + 1}";
                                            formulaArray[row, col]  = $@"=IFERROR((({myRelativeResultCellRev0}-{myRelativeRangeRev0}) / {myRelativeRangeRev0}), 0)";
                                            break;

                                        case "relative.variance.percent":
                                            var myRelativeRange     = $"R{myR1+1 + myStartY}C{col + 1}";
                                            var myRelativeResultCell= $"R{myR2+1 + myStartY}C{col + 1}";
                                            formulaArray[row, col] = $@"=IFERROR((({myRelativeRange}-{myRelativeResultCell}) / {myRelativeResultCell}), 0)";
                                            break;
                                    }

                                }
                                else
                                {
                                    formulaArray[row, col] = "*ERROR";
                                }
                            }
                            else
                            {
                                // Otherwise a CubeGet formula is built in padder, with one
                                // comma-led argument for each element of the cell. Column header
                                // cells and row header cells named like the element are both
                                // searched, and each match adds a reference. Only when neither
                                // matched are the fallbacks tried in turn: the header position of
                                // the same dimension, then a title selector row, then the element
                                // name as a quoted literal.
                                for (var point = 0; point < cell.CellData.Elements.Count; point++)
                                {
                                    bool isFound    = false;
                                    padder.Append(",");
                                    // The dimension for this argument position comes from the
                                    // job's dimension list. For a cell from another cube, the
                                    // References list for that cube replaces it when that list has
                                    // an entry at this index.
                                    var myDimension = response.Job.Workview.Dimensions[point];
                                    if (cubeFound)
                                    {
                                        //Override the dimension name, if necessary.
                                        if (response.Job.Workview.References != null)
                                        {
                                            List<String>        dimensions;
                                            if (response.Job.Workview.References.TryGetValue(cubeNameAdjusted, out dimensions))
                                            {
                                                if (dimensions.InBounds(point)) myDimension = dimensions[point];
                                            }
                                        }
                                    }
                                    #region Search for Column Header Reference

                                    // Scans the column-header rows of this grid column. A header
                                    // cell named like the element yields an absolute row in the
                                    // same column: with myStartY 10 and the header in grid row 1,
                                    // the reference is R12C[0]. A non-default hierarchy is added
                                    // as a text prefix, as in "Alt»"&R12C[0].
                                    for (var colAfter = transformedWorkview.RowsBeforeHeader; colAfter < transformedWorkview.RowsBeforeHeader + transformedWorkview.ColumnHeaderCount; colAfter++)
                                    {
                                        var cellSearch       = transformedWorkview.Cells[col, colAfter];
                                        if (cellSearch.HeaderData != null && cellSearch.HeaderData.Name == cell.CellData.Elements[point])
                                        {
                                            int rangeRow1    = (myStartY) + colAfter + 1;
                                            Utility.Element e = new Utility.Element(cell.CellData.Elements[point]);
                                            if (String.IsNullOrEmpty(e.Hierarchy) || e.Hierarchy == "Default")
                                                padder.Append("R").Append(rangeRow1).Append("C[0]");
                                            else
                                                padder.Append("\"").Append(e.Hierarchy).Append(ARROWS_DELIMITER).Append("\"&R").Append(rangeRow1).Append("C[0]");
                                            isFound      = true;
                                        }
                                    }

                                    #endregion
                                    #region Search for Row Header Reference

                                    // Scans the row-header columns of this grid row. A match
                                    // yields the same row and an absolute column, R[0]C{rowAfter +
                                    // 1}, with the same hierarchy prefix rule.
                                    for (var rowAfter = transformedWorkview.ColumnsBeforeHeader; rowAfter < transformedWorkview.ColumnsBeforeHeader + transformedWorkview.RowHeaderCount; rowAfter++)
                                    {
                                        var cellSearch      = transformedWorkview.Cells[rowAfter, row];
                                        if (cellSearch.HeaderData != null && cellSearch.HeaderData.Name == cell.CellData.Elements[point])
                                        {
                                            Utility.Element e = new Utility.Element(cell.CellData.Elements[point]);
                                            if (String.IsNullOrEmpty(e.Hierarchy) || e.Hierarchy == "Default")
                                                padder.Append("R[0]C").Append(rowAfter + 1);
                                            else
                                                padder.Append("\"").Append(e.Hierarchy).Append(ARROWS_DELIMITER).Append("\"&R[0]C").Append(rowAfter + 1);
                                            isFound     = true;
                                        }
                                    }

                                    #endregion
                                    #region Search for Columns (Header Reference)

                                    // With no header cell named like the element, the
                                    // column-header row that positions this dimension is
                                    // referenced instead. Its sheet row is myStartY + 1 +
                                    // RowsBeforeHeader + upDown.
                                    if (!isFound)
                                    {
                                        for (var upDown = 0; upDown < transformedWorkview.ColumnHeaderCount; upDown++)
                                        {
                                            if (transformedWorkview.Definition.Positioning.Columns[upDown].ID == myDimension)
                                            {
                                                int rangeCol1 = myStartY + upDown + 1 + transformedWorkview.RowsBeforeHeader;
                                                Utility.Element e = new Utility.Element(cell.CellData.Elements[point]);
                                                if (String.IsNullOrEmpty(e.Hierarchy) || e.Hierarchy == "Default")
                                                    padder.Append("R").Append(rangeCol1).Append("C[0]");
                                                else
                                                    padder.Append("\"").Append(e.Hierarchy).Append(ARROWS_DELIMITER).Append("\"&R").Append(rangeCol1).Append("C[0]");
                                                isFound = true;
                                            }
                                        }
                                    }

                                    #endregion
                                    #region Search for Rows (Header Reference)

                                    // Likewise for row headers: the sheet column is
                                    // ColumnsBeforeHeader + leftRight + 1 for the row-header
                                    // column that positions this dimension.
                                    if (!isFound)
                                    {
                                        for (var leftRight = 0; leftRight < transformedWorkview.RowHeaderCount; leftRight++)
                                        {
                                            if (transformedWorkview.Definition.Positioning.Rows[leftRight].ID == myDimension)
                                            {
                                                int rangeRow1 = leftRight + 1 + transformedWorkview.ColumnsBeforeHeader;
                                                Utility.Element e = new Utility.Element(cell.CellData.Elements[point]);
                                                if (String.IsNullOrEmpty(e.Hierarchy) || e.Hierarchy == "Default")
                                                    padder.Append("R[0]C").Append(rangeRow1);
                                                else
                                                    padder.Append("\"").Append(e.Hierarchy).Append(ARROWS_DELIMITER).Append("\"&R[0]C").Append(rangeRow1);
                                                isFound = true;
                                            }
                                        }
                                    }
                                    #endregion

                                    #region Search for Titles

                                    // For a title dimension whose selected element matches by
                                    // short or full name, the argument points at the selector cell
                                    // in column B, row 7 + k, so the formula follows that cell.
                                    if (!isFound)
                                    {
                                        for (int k = 0; k < Definition.Positioning.Titles.Length; k++)
                                        {
                                            PositioningData capture = Definition.Positioning.Titles[k];
                                            Utility.Element e = new Utility.Element(cell.CellData.Elements[point]);
                                            if (capture.ID == myDimension && (capture.Element == e.Name || capture.Element == e.FullElement))
                                            {
                                                padder.Append("R").Append(7 + k).Append("C2");
                                                isFound = true;
                                            }
                                        }
                                    }
                                    
                                    #endregion

                                    #region Make plain

                                    // Last resort: the element name as a quoted literal with
                                    // quotes doubled. For a name containing », only the second
                                    // segment is used, so "Alt»Q1" becomes "Q1". A null name
                                    // leaves just the comma, an empty argument.
                                    if (!isFound)
                                    {
                                        string myElemName = cell.CellData.Elements[point];
                                        if (myElemName != null)
                                        {
                                            if (myElemName.Contains(ARROWS_DELIMITER))
                                            {
                                                var split     = myElemName.Split(ARROWS_DELIMITER);
                                                myElemName    = split[1];
                                            }
                                            padder.Append("\"").Append(myElemName.Replace("\"", "\"\"")).Append("\"");
                                        }
                                    }
                                    #endregion
                                    isFound = false;
                                }

                                // Example: activity Sales, cube Plan and padder
                                // ,R12C[0],R[0]C1,"Q1" give
                                // =CubeGet("Sales","Plan",R12C[0],R[0]C1,"Q1"). Quotes in the
                                // activity and cube names are doubled.
                                formulaArray[row, col] = $@"=CubeGet(""{ActivityName?.Replace("\"", "\"\"")}"",""{cubeNameAdjusted?.Replace("\"", "\"\"")}""{padder})";
                            }
                        }

                        #endregion

                    }
                    // isFirstRow turns false after grid row 0, so the spacer and width bookkeeping
                    // uses only that row.
                    isFirstRow = false;
                }
                #endregion

                #region Insert formulas/values

                // The grid starts on the sheet at column 1, row myStartY + 1. The stop bounds are
                // inclusive, so the range is exactly RowCount by ColumnCount cells and matches the
                // arrays.
                int startX                       = 1;
                int stopX                        = transformedWorkview.ColumnCount;
                int startY                       = myStartY + 1;
                int stopY                        = myStartY + transformedWorkview.RowCount;

                // Fills are painted one colour at a time, as rectangles of equal value found in
                // cellColours. Each block of same-coloured cells then takes one Excel call instead
                // of one per cell. Header colour goes first, then the read-only grey, then each
                // CSS colour.
                Stf_ApplyColoursToRange(headerColourString, startX, startY, ref cellColours);
                Stf_ApplyColoursToRange(cellColorRead,      startX, startY, ref cellColours);

                foreach (int colour_value in cssColors.Values)
                {
                    Stf_ApplyColoursToRange(colour_value, startX, startY, ref cellColours);
                }

                range                            = Worksheet.Range[Worksheet.Cells[startY, startX], Worksheet.Cells[stopY, stopX]];
                // Values and number formats each go in as a single array assignment over the whole
                // grid range.
                range.Value                      = valueArray;
                range.NumberFormat               = formatArray;

                // Formulas are written afterwards, one cell at a time and only where one was
                // built. Each replaces the value the array write put in that cell.
                for (var row = 0; row < transformedWorkview.RowCount; row++)
                {
                    for (var col = 0; col < transformedWorkview.ColumnCount; col++)
                    {
                        if (String.IsNullOrEmpty(formulaArray[row, col])) continue;
                        int rangeX               = (row + 1) + myStartY;
                        int rangeY               = (col + 1);
                        range                    = (Excel.Range)Worksheet.Cells[rangeX, rangeY];
                        range.Formula            = formulaArray[row, col];
                    }
                }

                #endregion
                #region Columns Width Adjust

                // Autofits the first row-header column, then every column from column 3 to the
                // last grid column.
                range                            = (Excel.Range)Worksheet.Cells[myStartY + 1, 1 + transformedWorkview.ColumnsBeforeHeader];
                range.EntireColumn.AutoFit();

                range                            = Worksheet.Range[Worksheet.Cells[startY, startX + 2], Worksheet.Cells[stopY, stopX]];
                range.EntireColumn.AutoFit();
                //Make sure no columns are too small
                for (var k = 0; k < widen_columns.Count; k++)
                {
                    // Header columns from the first grid row, except grid columns 0 and 1, are
                    // kept at least 13 wide after AutoFit.
                    int col                                 = widen_columns[k];
                    if (col > 1)
                    {
                        range                               = (Excel.Range)Worksheet.Cells[myStartY + 1, col + 1];
                        if ((Double)range.ColumnWidth < 13) range.ColumnWidth = 13;
                    }
                }
                //Stupid spacer columns
                foreach (int col in removeSpacer_columns)
                {
                    // Spacer columns are set to width 3 last, so neither AutoFit nor the minimum
                    // width above leaves them wide.
                    range                   = (Excel.Range)Worksheet.Cells[startY, col + 1];
                    range.EntireColumn.ColumnWidth = 3;
                }
                #endregion
            } catch (Exception ex)
            {
                // Logs the error with the view's name and ID, resets the flag and screen updating,
                // and rethrows so the caller sees the failure. The finally block still runs
                // afterwards.
                Logging.GetDefaultInstance().LogException("Workview", "ProcessResponse", "Failed: " + Name + "[" + UniqueID.ToString() + "]", ex);
                s_processing = false;
                app.ScreenUpdating = true;
                throw; 
            }
            finally
            {
                s_processing                = false;
                // Whether the render succeeded or not, this restores the saved calculation mode if
                // it changed and turns screen updating and the sheet's own calculation back on.
                if (app.Calculation != originalCalc) app.Calculation = originalCalc;
                app.ScreenUpdating          = true;
                Worksheet.EnableCalculation = true;
            }
        }
        /// <summary>
        /// OLEColor is reversed (BGR)
        /// </summary>
        private static void     Stf_ProcessCSSColour(string colourString, ref Dictionary<String, int> cssColors)
        {
            // Records the OLE value of a CSS colour string once. A string that converts to 0 or
            // less is not kept, so it is never looked up and never painted. Only the dictionary's
            // contents change, even though it is passed by ref.
            if (!String.IsNullOrEmpty(colourString))
            {
                int OLE = colourString.CSSColorToOLE();
                if (OLE > 0 && !cssColors.ContainsKey(colourString)) cssColors.Add(colourString, OLE);
            }
        }
        /// <summary>
        /// Maps a title ID to its dimension name from Definition.Titles. The name is used for the
        /// label in column A and as the SelectionSet argument, and an unknown ID is returned
        /// unchanged.
        /// </summary>
        private String          Stf_DimensionIDToTitle(String dimensionID)
        {
            foreach (var title in Definition.Titles)
            {
                if (title.Key == dimensionID) return title.Value.Dimension;
            }
            return dimensionID;
        }
        /// <summary>
        /// Paints each rectangle of cells holding colourValue with one Interior.Color call. X
        /// values are grid rows and Y values grid columns, with X2 and Y2 treated as exclusive,
        /// hence the - 1. Example: X1 0, X2 2, Y1 1, Y2 3 with startY 11 and startX 1 covers rows
        /// 11 to 12 and columns 2 to 3.
        /// </summary>
        private void            Stf_ApplyColoursToRange(int colourValue, int startX, int startY, ref int[,] cellColours)
        {
            var rectangles                       = DrateTra.Utility.Utilities.GetRectanglesIn2DArray(cellColours, colourValue);
            foreach (var rect in rectangles)
            {
                var range                        = Worksheet.Range[Worksheet.Cells[startY + rect.X1, startX + rect.Y1], Worksheet.Cells[startY + rect.X2 - 1, startX + rect.Y2 - 1]];
                range.Interior.Color             = colourValue;
            }
        }

        #endregion
        #region Enums

        /// <summary>
        /// Values writes plain results and selections. Formulas and Live write SelectionSet and
        /// CubeGet or variance formulas instead, and Live also saves the view to the workbook on
        /// each render.
        /// </summary>
        public enum OpenMode
        {
            Formulas,
            Values,
            Live
        };
        #endregion
    }
}
