// The short example that plays Excel's part, written for this project: it creates the Excel stand-in (stubs/Excel) with an empty
// workbook, loads the worksheet-function module and the add-in module, and shows the add-in's ribbon.
using System;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;

namespace ExcelHost
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            var excel = new Excel.ApplicationClass();
            excel.Workbooks.Add();
            new DrateTra.ELROBEXLib().AutoOpen(excel);
            var addin = new DrateTra.AddinModule();
            addin.OnConnection(excel);
            Application.Run(addin.CreateRibbonWindow());
        }
    }
}
