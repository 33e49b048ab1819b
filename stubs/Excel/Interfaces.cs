// Stand-in for Excel's interop assembly, written for this project: the PIA-shaped types and members that src/ uses.
using System.Collections;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlCalculation
    {
        xlCalculationAutomatic = -4105,
        xlCalculationManual = -4135,
        xlCalculationSemiautomatic = 2
    }

    public enum XlSheetVisibility
    {
        xlSheetHidden = 0,
        xlSheetVeryHidden = 2,
        xlSheetVisible = -1
    }

    public enum XlBordersIndex
    {
        xlEdgeLeft = 7,
        xlEdgeTop = 8,
        xlEdgeBottom = 9,
        xlEdgeRight = 10
    }

    public enum XlLineStyle
    {
        xlContinuous = 1,
        xlLineStyleNone = -4142
    }

    public delegate void AppEvents_SheetActivateEventHandler(object Sh);
    public delegate void AppEvents_WorkbookActivateEventHandler(Workbook Wb);

    public interface _Application
    {
        Workbook ActiveWorkbook { get; }
        object ActiveSheet { get; }
        Range ActiveCell { get; }
        object Selection { get; }
        Workbooks Workbooks { get; }
        XlCalculation Calculation { get; set; }
        bool ScreenUpdating { get; set; }
        bool Interactive { get; set; }
        object Evaluate(object Name);
        void Calculate();
    }

    public interface Application : _Application
    {
        event AppEvents_SheetActivateEventHandler SheetActivate;
        event AppEvents_WorkbookActivateEventHandler WorkbookActivate;
    }

    public interface Workbooks
    {
        Workbook Add([Optional] object Template);
        int Count { get; }
        Workbook this[object Index] { get; }
    }

    public interface _Workbook
    {
        string Name { get; }
        Sheets Worksheets { get; }
        Sheets Sheets { get; }
        Names Names { get; }
        Application Application { get; }
    }

    public interface Workbook : _Workbook
    {
    }

    public interface Sheets : IEnumerable
    {
        object Add([Optional] object Before, [Optional] object After, [Optional] object Count, [Optional] object Type);
        int Count { get; }
        object this[object Index] { get; }
    }

    public interface Worksheet
    {
        string Name { get; set; }
        XlSheetVisibility Visible { get; set; }
        bool EnableCalculation { get; set; }
        Range UsedRange { get; }
        Range Cells { get; }
        /// <summary>Stands for the indexed property Range[Cell1, Cell2]: index it with two Ranges.</summary>
        Range Range { get; }
        object Parent { get; }
        Application Application { get; }
        void Activate();
        void Calculate();
        Range get_Range(object Cell1, [Optional] object Cell2);
    }

    public interface Range
    {
        /// <summary>Cells[row, column] (1-based, relative to this range) or Range[cell1, cell2] (two Ranges).</summary>
        Range this[object RowIndex, object ColumnIndex] { get; }
        object Value { get; set; }
        object Formula { get; set; }
        object FormulaArray { get; set; }
        /// <summary>Set only: the stand-in keeps formulas in A1 text.</summary>
        object FormulaR1C1 { set; }
        object NumberFormat { get; set; }
        object IndentLevel { get; set; }
        object ColumnWidth { get; set; }
        object Hidden { get; set; }
        object WrapText { get; set; }
        Font Font { get; }
        Interior Interior { get; }
        Borders Borders { get; }
        Range EntireRow { get; }
        Range EntireColumn { get; }
        Range Rows { get; }
        Range Columns { get; }
        int Count { get; }
        int Row { get; }
        int Column { get; }
        Worksheet Worksheet { get; }
        string get_Address([Optional] object RowAbsolute, [Optional] object ColumnAbsolute);
        object Clear();
        object AutoFit();
        object Select();
    }

    public interface Font
    {
        object Color { get; set; }
        object Bold { get; set; }
    }

    public interface Interior
    {
        object Color { get; set; }
    }

    public interface Borders
    {
        Border this[XlBordersIndex Index] { get; }
    }

    public interface Border
    {
        object LineStyle { get; set; }
        object Color { get; set; }
    }

    public interface Names
    {
        Name Add([Optional] object Name, [Optional] object RefersTo, [Optional] object Visible, [Optional] object MacroType,
            [Optional] object ShortcutKey, [Optional] object Category, [Optional] object NameLocal, [Optional] object RefersToLocal,
            [Optional] object CategoryLocal, [Optional] object RefersToR1C1, [Optional] object RefersToR1C1Local);
        Name Item([Optional] object Index, [Optional] object IndexLocal, [Optional] object RefersTo);
    }

    public interface Name
    {
        void Delete();
    }
}
