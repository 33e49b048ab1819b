/*
 * Checks how Expression parses formula text, finds calls to the add-in's own functions and
 * resolves their arguments against the test workbook.
 */
using DrateTra.Formula;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace DrateTra.Tests
{
    public class ExpressionTests
    {
        [Fact]
        public void FindsTheCubeGetAndResolvesItsArgumentsThroughExcel()
        {
            var sheet = TestHost.NewSheet();
            sheet.Name = "Plan 2024";
            ((Excel.Range)sheet.Cells[2, 2]).Value = "Actual";
            ((Excel.Range)sheet.Cells[3, 2]).Value = 2023.0;
            // Each argument resolves through the sheet: B2 gives Actual, B2&"»Q1" gives Actual»Q1,
            // R2C2 and 'Plan 2024'!B2 name the same cell, B3+1 is 2023+1, and TRUE comes back as
            // True. The call is found inside IFERROR and its name comes back lower-cased.
            var call = new Expression("IFERROR(\"Total: \"&CubeGet(\"Sales, Plan\",\"Revenue\",B2&\"»Q1\",R2C2,'Plan 2024'!B2,2024,B3+1,TRUE),\"\")", null)
                .FindFirstFunctionOfTypes(new[] { "CubeGetFirst", "CubeGet" });

            Assert.Equal("cubeget", call.GetFunction());
            Assert.Equal(new[] { "Sales, Plan", "Revenue", "Actual»Q1", "Actual", "Actual", "2024", "2024", "True" },
                call.GetArguments().ConvertAll(a => a.Resolve()));
            Assert.Null(new Expression("SUM(A1:A3)", null).FindFirstFunctionOfTypes(new[] { "CubeGet" }));
        }

        [Fact]
        public void TellsElrobexCallsFromFormulasThatOnlyContainOne()
        {
            Assert.True(new Expression("ParentCount(\"App\",\"Time\",\"Default\",\"2024\")", null).IsELROBEXFunction());
            var mixed = new Expression("SUM(A1)+ParentGet(\"App\",\"Time\",\"Default\",\"Q1\",1)", null);
            Assert.False(mixed.IsELROBEXFunction());
            Assert.True(mixed.HasELROBEXFunction());
            Assert.False(new Expression("SUM(A1)+1", null).HasELROBEXFunction());
        }
    }
}
