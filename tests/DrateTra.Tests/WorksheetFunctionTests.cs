/*
 * Tests the worksheet functions running inside the Excel object that TestHost builds. Each test
 * writes formulas into a new sheet and then reads back the cell values and the remote calls queued
 * in ELROBEXLib.CurrentInstance. Most tests connect to a freshly started server through
 * TestHost.Connect and dispose it when the using block ends. One test clears the registered
 * instance instead. RefreshWorkbook runs the whole cycle: gather the queued calls, send them, then
 * recalculate.
 */
using System.Linq;
using Xunit;
using Function = DrateTra.ELROBEXLib.XLLContainer.RemoteCall.Function;

namespace DrateTra.Tests
{
    public class WorksheetFunctionTests
    {
        const string CubeGetRevenue = "=CubeGet(\"Budget Planning\",\"Profit and Loss\",\"Actual\",\"Revenue\",A1)";

        /// <summary>
        /// BatchAll yields groups of calls, so they are flattened first. A call is kept only if it
        /// has the given function and it lives on this sheet, named as the workbook name in
        /// brackets followed by the sheet name. This stops calls left in other workbooks by earlier
        /// tests from being counted.
        /// </summary>
        static ELROBEXLib.XLLContainer.RemoteCall[] Queued(Microsoft.Office.Interop.Excel.Worksheet sheet, Function function) =>
            ELROBEXLib.CurrentInstance.BatchAll().SelectMany(calls => calls)
                .Where(call => call.GetFunction() == function && call.IsOnWorksheet("[" + ((Microsoft.Office.Interop.Excel.Workbook)sheet.Parent).Name + "]" + sheet.Name)).ToArray();

        [Fact]
        public void CubeGetQueuesOneRemoteCallForEveryCellWithTheSameArguments()
        {
            using (TestHost.Connect(out _))
            {
                var sheet = TestHost.NewSheet();
                sheet.Cell(1, 1).Value = "Jan";
                sheet.Cell(2, 1).Formula = CubeGetRevenue;
                sheet.Cell(3, 1).Formula = CubeGetRevenue;
                sheet.Cell(4, 1).Formula = "=CubeGet(\"Budget Planning\",\"Profit and Loss\",A2,\"Revenue\",\"Jan\")";

                // While its call is unanswered, a CubeGet shows "*RECALC". A4 takes its version
                // from A2, which still shows that text. The single-call assert below expects A4 to
                // add no call of its own.
                Assert.Equal("*RECALC", sheet.Cell(2, 1).Value);
                Assert.Equal("*RECALC", sheet.Cell(4, 1).Value);
                var call = Assert.Single(Queued(sheet, Function.CubeGet));
                // A2 and A3 resolve to the same arguments because A1 gives "Jan". They therefore
                // share one call that holds both addresses, with Row1 values 2 and 3. ToRange maps
                // the first address back to Excel row 2.
                Assert.Equal(new[] { 2, 3 }, call.Addresses.Select(address => address.Row1));
                Assert.Equal(2, call.Addresses[0].ToRange()?.Row);
                // GetElms gives only the element arguments: version, account and A1's value. The
                // model and cube names are not part of it.
                Assert.Equal(new[] { "Actual", "Revenue", "Jan" }, ((ELROBEXLib.XLLContainer.RemoteCallCubeGet)call).GetElms());
            }
        }

        [Fact]
        public void ChildCountIsMinusOneUntilItsCallIsSolved()
        {
            using (TestHost.Connect(out _))
            {
                var sheet = TestHost.NewSheet();
                sheet.Cell(1, 1).Formula = "=ChildCount(\"Budget Planning\",\"Time\",\"\",\"Q1\")";
                // ChildCount reads -1 while unanswered. SetValue stores the answer on the queued
                // call, and sheet.Calculate reruns the formula so that it reads 3.
                Assert.Equal(-1.0, sheet.Cell(1, 1).Value);

                Queued(sheet, Function.ChildCount).Single().SetValue(3);
                sheet.Calculate();
                Assert.Equal(3.0, sheet.Cell(1, 1).Value);
            }
        }

        [Fact]
        public void RefreshWorkbookShowsTheServersValuesAndSendsTheCubeSends()
        {
            using (var server = TestHost.Connect(out var instance))
            {
                var sheet = TestHost.NewSheet();
                sheet.Cell(1, 1).Value = "Jan";
                sheet.Cell(2, 1).Formula = CubeGetRevenue;
                sheet.Cell(3, 1).Formula = "=CubeGet(\"Budget Planning\",\"Profit and Loss\",\"Actual\",\"Total Costs\",\"Q1\")";
                sheet.Cell(4, 1).Formula = "=VariableGet(\"Budget Planning\",\"CurrentYear\")";
                sheet.Cell(5, 1).Formula = "=ChildCount(\"Budget Planning\",\"Time\",\"\",\"Q1\")";
                sheet.Cell(6, 1).Formula = "=CubeSend(1500,\"Budget Planning\",\"Profit and Loss\",\"Budget\",\"Revenue\",A1)";

                TestHost.RefreshWorkbook(instance);

                // These are the server's values for these arguments. VariableGet comes back as
                // text, while CubeGet and ChildCount come back as doubles.
                Assert.Equal(new object[] { 1000.0, 2120.0, "2024", 3.0 }, new[] { 2, 3, 4, 5 }.Select(row => sheet.Cell(row, 1).Value));
                // After the refresh, the CubeSend in A6 has written 1500 into the server's cube
                // cell keyed by version, account and month joined with "|".
                Assert.Equal(1500.0, (double)server.Data["models"][0]["cubes"][0]["cells"]["Budget|Revenue|Jan"]);
            }
        }

        [Fact]
        public void WithoutAnInstanceTheFunctionsAnswerAddinError()
        {
            // No Connect is made here. With the instance cleared, the data functions answer
            // "*ADDIN_ERR", but ELROBEXCacheCellsCount still answers 0.
            ELROBEXLib.CurrentInstance.RegisterInstance(null);
            var sheet = TestHost.NewSheet();
            sheet.Cell(2, 1).Formula = CubeGetRevenue;
            sheet.Cell(3, 1).Formula = "=VariableGet(\"Budget Planning\",\"CurrentYear\")";
            sheet.Cell(4, 1).Formula = "=ELROBEXCacheCellsCount()";

            Assert.Equal("*ADDIN_ERR", sheet.Cell(2, 1).Value);
            Assert.Equal("*ADDIN_ERR", sheet.Cell(3, 1).Value);
            Assert.Equal(0.0, sheet.Cell(4, 1).Value);
        }

        [Fact]
        public void DiagnosticFunctionsSwitchDebugLoggingAndReportTheLogAndTheQueue()
        {
            using (TestHost.Connect(out _))
            {
                var sheet = TestHost.NewSheet();
                // Each formula runs as it is entered. A1 turns debug logging on, so A2 then reads
                // TRUE. A3 gives the default log's file name, and A5 counts the single CubeGet
                // queued by A4. Rewriting A1 with FALSE reruns it, which turns logging off again.
                sheet.Cell(1, 1).Formula = "=ELROBEXSetDebugLogging(TRUE)";
                sheet.Cell(2, 1).Formula = "=ELROBEXIsDebugLogging()";
                sheet.Cell(3, 1).Formula = "=ELROBEXLogFile()";
                sheet.Cell(4, 1).Formula = CubeGetRevenue;
                sheet.Cell(5, 1).Formula = "=ELROBEXCacheCellsCount()";

                Assert.Equal(true, sheet.Cell(2, 1).Value);
                Assert.Equal(Utility.Logging.GetDefaultInstance().Filename, sheet.Cell(3, 1).Value);
                Assert.Equal(1.0, sheet.Cell(5, 1).Value);
                sheet.Cell(1, 1).Formula = "=ELROBEXSetDebugLogging(FALSE)";
                Assert.False(Utility.Logging.GetDefaultInstance().IsDebugging);
            }
        }
    }
}
