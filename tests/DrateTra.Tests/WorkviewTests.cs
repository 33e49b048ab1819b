/*
 * Tests opening a workview from the test server into a new workbook in each OpenMode, then checks
 * several things: the sheet layout, the live settings stored for the sheet, the pivot panel, the
 * set editor and FormulaRemoval.StripWorksheet. The asserts show the layout. The model,
 * application and workview ids sit in B2:B4. The title selector is in row 7, the column headers
 * are in row 10, and the rows start at row 11 with their header in column A. Tests that edit the
 * server's data do so before opening or refreshing, so that the job reads the edited data.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DrateTra.Utility;
using DrateTra.Workviews;
using ELROBEXControlLibrary;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace DrateTra.Tests
{
    public class WorkviewTests
    {
        // Opens the stand-in's workview as the explorer does: create the sheet, execute, poll the job, write the response.
        static Workview Open(Instance instance, Workview.OpenMode mode)
        {
            // Each open starts in a new active workbook, so its sheet does not share a book with
            // sheets left by earlier tests.
            TestHost.Excel.Workbooks.Add();
            var workview = TestHost.Pump(Workview.Create("mdl-finance", "wv-pl", "Profit by Month", "app-budget", "cube-pl", Guid.Empty, TestHost.Invoker, mode));
            // ExecuteExAsync only starts the job and returns its id. The loop then polls until the
            // status is no longer "started". Each poll is bounded by Pump's 20-second timeout, but
            // the loop itself has no limit on the number of polls.
            var jobId = TestHost.Pump(workview.ExecuteExAsync(instance.WorkviewService));
            Elrobex.API.Responses.Workview.ExecuteReturn response;
            do response = TestHost.Pump(Instance.ElrobexApi.Model.WorkviewExecuteReturnAsync(jobId, false, instance.WorkviewService));
            while (response.Job.Status == "started");
            // ProcessResponse writes the finished job's grid into the workview's sheet.
            workview.ProcessResponse(response);
            return workview;
        }

        [Fact]
        public void FormulasModeWritesIdsTitlesHeadersAndCubeGets()
        {
            using (TestHost.Connect(out var instance))
            {
                var sheet = Open(instance, Workview.OpenMode.Formulas).Worksheet;

                Assert.Equal("Profit by Month", sheet.Name);
                // Rows 2 to 4 hold the ids in column B, and the asserts expect row 2 to be hidden.
                Assert.Equal(new object[] { "mdl-finance", "app-budget", "wv-pl" }, new[] { 2, 3, 4 }.Select(row => sheet.Cell(row, 2).Value));
                Assert.Equal(true, sheet.Cell(2, 1).EntireRow.Hidden);
                // The title cell's SelectionSet refers to the id cells with absolute references
                // and names the dimension and the chosen element.
                Assert.Equal("=SelectionSet($B$2,$B$3,$B$4,\"Version\",\"Actual\")", sheet.Cell(7, 2).Formula);
                Assert.Equal("Jan", sheet.Cell(10, 2).Value);
                Assert.Equal("Revenue", sheet.Cell(11, 1).Value);
                // The mixed references take the version from $B$7, the account from column A of
                // the cell's own row and the month from row 10 of its own column. Because of this,
                // the same formula shape works in every cube cell.
                Assert.Equal("=CubeGet(\"Budget Planning\",\"Profit and Loss\",$B$7,$A11,B$10)", sheet.Cell(11, 2).Formula);
            }
        }

        [Fact]
        public void ATitlePositionedAtAnotherElementIsShownReadAndReferencedAtThatElement()
        {
            using (var server = TestHost.Connect(out var instance))
            {
                // The first title is set to "Budget" before opening. The title cell therefore
                // names "Budget", and after the refresh C11 shows the Budget value for Revenue at
                // C10's element.
                server.Data["models"][0]["workviews"][0]["positioning"]["titles"][0]["element"] = "Budget";
                var sheet = Open(instance, Workview.OpenMode.Formulas).Worksheet;
                TestHost.RefreshWorkbook(instance);

                Assert.Equal("=SelectionSet($B$2,$B$3,$B$4,\"Version\",\"Budget\")", sheet.Cell(7, 2).Formula);
                Assert.Equal("=CubeGet(\"Budget Planning\",\"Profit and Loss\",$B$7,$A11,C$10)", sheet.Cell(11, 3).Formula);
                Assert.Equal(1320.0, sheet.Cell(11, 3).Value);
            }
        }

        [Fact]
        public void ValuesModeWritesTheCubeValues()
        {
            using (TestHost.Connect(out var instance))
            {
                var sheet = Open(instance, Workview.OpenMode.Values).Worksheet;

                // In Values mode, the title cell holds plain text instead of a SelectionSet, and
                // the cube cells hold numbers. B15 holds a text value from the job.
                Assert.Equal("Actual", sheet.Cell(7, 2).Formula);
                Assert.Equal(1000.0, sheet.Cell(11, 2).Value);
                Assert.Equal(1200.0, sheet.Cell(11, 3).Value);
                Assert.Equal("Opening month", sheet.Cell(15, 2).Value);
            }
        }

        [Fact]
        public void LiveModeIsSavedInTheWorkbookAndThePivotPanelFollowsItsSheet()
        {
            using (TestHost.Connect(out var instance))
            {
                var workview = Open(instance, Workview.OpenMode.Live);
                // GetLiveWorksheet reads back the settings stored for the sheet. Their UniqueID
                // matches the open workview. The definition's titles are keyed by dimension id,
                // and each title lists its elements.
                var settings = Manager.GetLiveWorksheet(workview.Worksheet);
                Assert.Equal(workview.UniqueID.ToString(), settings.UniqueID);
                Assert.Equal("Profit by Month", settings.Definition.Name);
                Assert.Equal(new[] { "Actual", "Budget" }, settings.Definition.Titles["dim-version"].Elements.Select(e => e.Name));

                // Adding a sheet makes it the active one. Activating the workview sheet again
                // shows the single pivot panel. It lists group headers and dimension names in that
                // order, and activating the other sheet hides the panel.
                var other = (Excel.Worksheet)workview.Worksheet.Application.ActiveWorkbook.Worksheets.Add();
                workview.Worksheet.Activate();
                var panel = Application.OpenForms.OfType<adxExcelTaskPivotPanel>().Single();
                Assert.True(panel.Visible);
                var listing = panel.Controls.OfType<SortableListing>().Single();
                Assert.Equal(new[] { "Selectable Dimension", "Version", "On Rows", "Account", "On Columns", "Time", "Hidden Dimensions" },
                    listing.Items.Select(item => item.getDisplayName()));
                other.Activate();
                Assert.False(panel.Visible);
            }
        }

        [Fact]
        public void ALiveWorkviewIsFoundAgainFromItsSavedEntry()
        {
            using (TestHost.Connect(out var instance))
            {
                var workview = Open(instance, Workview.OpenMode.Live);
                // The id is changed and saved before the workview is dropped from
                // Workview.Workviews. Because of this, the lookup below can only find it through
                // the saved settings, not through the in-memory registry.
                workview.WorkviewID = "0042";
                new SettingsManager(workview.Worksheet.Application.ActiveWorkbook).SaveWorkview(workview);
                workview.Worksheet.Activate();
                // A second sheet with content in B1 and A2 sits in the same workbook, and the
                // lookup must still return the workview's own sheet.
                var other = (Excel.Worksheet)workview.Worksheet.Application.ActiveWorkbook.Worksheets.Add();
                other.Cell(1, 2).Value = 2024;
                other.Cell(2, 1).Value = "Notes";
                Workview.Workviews.TryRemove(workview.UniqueID, out _);

                // CreateFromWorkviewSettings rebuilds the workview from the stored entry. It must
                // return the same sheet name and the saved "0042".
                var found = Workview.CreateFromWorkviewSettings(Manager.GetLiveWorksheet(workview.Worksheet));
                Assert.Equal(workview.Worksheet.Name, found.Worksheet.Name);
                Assert.Equal("0042", found.WorkviewID);
            }
        }

        [Fact]
        public void TheSetEditorListsTheLibraryAndSet0AndSavesTheEditedListIntoTheDefinition()
        {
            using (TestHost.Connect(out var instance))
            {
                var settings = Manager.GetLiveWorksheet(Open(instance, Workview.OpenMode.Live).Worksheet);
                var dimension = settings.Definition.Dimensions["dim-time"];
                // The time dimension is given its set 0 plus an empty set 1, so that the editor
                // has two sets to step between.
                dimension.Set = new[] { dimension.Set[0], new Elrobex.API.Responses.Workview.DimensionSet { Instructions = new Elrobex.API.Responses.Workview.SetInstruction[0] } };
                var saved = false;
                using (var editor = new FormSetEditor())
                {
                    // Update runs only once the form is shown. The test pumps messages until the
                    // editor becomes Enabled before it touches any controls.
                    editor.OnShow += () => editor.Update(settings, "dim-time", "Time", "mdl-finance", dimension);
                    editor.OnSave += () => saved = true;
                    editor.Show();
                    TestHost.PumpUntil(() => editor.Enabled);

                    var library = (ToolStripMenuItem)editor.Controls.OfType<MenuStrip>().Single().Items["libraryToolStripMenuItem"];
                    var groups = library.DropDownItems.Cast<ToolStripMenuItem>();
                    Assert.True(groups.Single(group => group.Text == "Time Functions").Enabled);
                    var listing = editor.Controls.Find("sortableListing", true).OfType<SortableListing>().Single();
                    // Set 0 appears as a single row whose display name lists the set's elements.
                    Assert.Equal("Set - [Default»Jan], [Default»Feb], [Default»Mar](x4)", listing.Items.Single().getDisplayName());

                    // Clicking "expand" adds an instruction to set 0, as the last assert shows.
                    groups.Single(group => group.Text == "Hierarchy Functions").DropDownItems.Cast<ToolStripItem>().Single(item => item.Text == "expand").PerformClick();
                    // The edits of set 0 are kept while set 1 is shown, and saved with it.
                    ((Button)editor.Controls["btnSetForward"]).PerformClick();
                    // Stepping forward shows set 1, which has no instructions.
                    Assert.Empty(listing.Items);
                    ((Button)editor.Controls["buttonSave"]).PerformClick();
                }
                Assert.True(saved);
                // Once saved, set 0 holds its original "set" instruction followed by the new
                // "expand".
                Assert.Equal(new[] { "set", "expand" }, dimension.Set[0].Instructions.Select(instruction => instruction.Action));
            }
        }

        [Fact]
        public void StripWorksheetReplacesElrobexCallsByValuesAndEndsTheLiveWorkview()
        {
            using (var server = TestHost.Connect(out var instance))
            {
                // This is set before opening so that the server returns 200.5 for the CubeGet in
                // E20.
                server.Data["models"][0]["cubes"][0]["cells"]["Actual|Rent|Mar"] = 200.5;
                var sheet = Open(instance, Workview.OpenMode.Live).Worksheet;
                // C7 wraps a SelectionSet inside string concatenation.
                sheet.Cell(7, 3).Formula = "=\"Version \"&SelectionSet(R2C2,R3C2,R4C2,\"Version\",\"Budget\")";
                // Row 20 covers one case per column. A20 is text with leading zeros. B20 is a
                // plain SelectionSet. C20 is a SelectionSet inside concatenation whose element
                // contains quotes. D20 is the same SelectionSet on its own. E20 is a CubeGet
                // joined to text. F20 is a SelectionSet whose argument calls an unknown function.
                sheet.Cell(20, 1).Formula = "'00123";
                sheet.Cell(20, 2).Formula = "=SelectionSet(\"\",\"\",\"\",\"Year\",\"2024\")";
                sheet.Cell(20, 3).Formula = "=\"Say \"&SelectionSet(\"\",\"\",\"\",\"Version\",\"\"\"Budget\"\"\")";
                sheet.Cell(20, 4).Formula = "=SelectionSet(\"\",\"\",\"\",\"Version\",\"\"\"Budget\"\"\")";
                sheet.Cell(20, 5).Formula = "=CubeGet(\"Budget Planning\",\"Profit and Loss\",\"Actual\",\"Rent\",\"Mar\")&\" EUR\"";
                sheet.Cell(20, 6).Formula = "=SelectionSet(\"\",\"\",\"\",\"Version\",NoSuchFunction())";
                TestHost.RefreshWorkbook(instance);
                // The cube cells are collected from B11:E15, keeping those whose formula starts
                // with "=CubeGet(", and their values after the refresh are kept for comparison.
                var cubeGets = Enumerable.Range(11, 5).SelectMany(row => Enumerable.Range(2, 4).Select(column => sheet.Cell(row, column)))
                    .Where(cell => ((string)cell.Formula).StartsWith("=CubeGet(")).ToArray();
                var refreshed = cubeGets.Select(cell => cell.Value).ToArray();

                var culture = Thread.CurrentThread.CurrentCulture;
                // StripWorksheet runs under de-DE, where the decimal separator is a comma. The
                // asserts on 1100, 3300 and "200.5 EUR" expect the output to be unaffected by the
                // thread culture. The previous culture is restored even if stripping throws.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                try
                {
                    FormulaRemoval.StripWorksheet(sheet, false);
                }
                finally
                {
                    Thread.CurrentThread.CurrentCulture = culture;
                }

                // B7 becomes its element as text. In C7, the SelectionSet becomes a quoted literal
                // inside the kept concatenation.
                Assert.Equal("Actual", sheet.Cell(7, 2).Formula);
                Assert.Equal("=\"Version \"&\"Budget\"", sheet.Cell(7, 3).Formula);
                Assert.Equal("Version Budget", sheet.Cell(7, 3).Value);
                Assert.Equal(new object[] { 1000.0, 1200.0, 1100.0, 3300.0 }, refreshed.Take(4));
                // Every cube cell keeps its refreshed value. A cell that now reads null is
                // compared as empty text.
                Assert.Equal(refreshed, cubeGets.Select(cell => cell.Value ?? ""));
                Assert.All(cubeGets, cell => Assert.DoesNotContain("CubeGet", (string)cell.Formula));
                // After stripping, the leading zeros and the inner quotes survive, and E20's
                // number is written as "200.5". F20 keeps its formula because its argument cannot
                // be evaluated. The sheet no longer has live settings.
                Assert.Equal(new object[] { "00123", "2024", "Say \"Budget\"", "\"Budget\"", "200.5 EUR" }, Enumerable.Range(1, 5).Select(column => sheet.Cell(20, column).Value));
                Assert.Equal("=SelectionSet(\"\",\"\",\"\",\"Version\",NoSuchFunction())", sheet.Cell(20, 6).Formula);
                Assert.Null(Manager.GetLiveWorksheet(sheet));
            }
        }

        [Fact]
        public void StripWorksheetInChunksReachesTheLastRowOfAUsedRangeThatBeginsBelowRowOne()
        {
            using (TestHost.Connect(out _))
            {
                var sheet = TestHost.NewSheet();
                // The used range begins at row 10000 and ends at row 34999. Its last row is
                // therefore far past its row count of 25000. All three cells must be stripped.
                var rows = new[] { 10000, 30001, 34999 };
                foreach (var row in rows) sheet.Cell(row, 1).Formula = "=SelectionSet(\"\",\"\",\"\",\"Version\",\"Budget\")";

                FormulaRemoval.StripWorksheet(sheet, false);

                Assert.All(rows, row => Assert.Equal("Budget", sheet.Cell(row, 1).Formula));
            }
        }
    }
}
