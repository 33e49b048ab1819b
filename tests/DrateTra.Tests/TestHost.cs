using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DrateTra.Tests
{
    // Joins the program as stubs/ExcelHost does: the Excel stand-in with a workbook, the worksheet-function module and the add-in module loaded into it.
    static class TestHost
    {
        public static Excel.ApplicationClass Excel { get; } = new Excel.ApplicationClass();

        static TestHost()
        {
            Excel.Workbooks.Add();
            new ELROBEXLib().AutoOpen(Excel);
            new AddinModule().OnConnection(Excel);
        }

        // A new workbook, active, with its first sheet.
        public static Excel.Worksheet NewSheet()
        {
            var book = Excel.Workbooks.Add();
            return (Excel.Worksheet)book.Worksheets[1];
        }
    }
}
