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
            ((Excel.Range)sheet.Cells[2, 2]).Value = "Actual";
            var call = new Expression("\"Total: \"&CubeGet(\"Sales, Plan\",\"Revenue\",B2&\"»Q1\",R2C2)", null)
                .FindFirstFunctionOfTypes(new[] { "CubeGetFirst", "CubeGet" });

            Assert.Equal("cubeget", call.GetFunction());
            Assert.Equal(new[] { "Sales, Plan", "Revenue", "Actual»Q1", "Actual" }, call.GetArguments().ConvertAll(a => a.Resolve()));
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
