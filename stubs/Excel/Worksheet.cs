// Stand-in for Excel's interop assembly, written for this project: worksheets, cells and ranges, in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    internal sealed class WorksheetClass : Worksheet
    {
        internal const int MaxRow = 1048576, MaxCol = 16384;
        internal const double StandardWidth = 8.43;

        internal readonly WorkbookClass book;
        internal readonly Dictionary<long, Cell> cells = new Dictionary<long, Cell>();
        internal readonly HashSet<int> hiddenRows = new HashSet<int>(), hiddenCols = new HashSet<int>();
        internal readonly Dictionary<int, double> widths = new Dictionary<int, double>();
        private XlSheetVisibility visible = XlSheetVisibility.xlSheetVisible;
        private bool enableCalculation = true;
        internal CellRange selection;

        public WorksheetClass(WorkbookClass book, string name)
        {
            this.book = book;
            Name = name;
            selection = new CellRange(this, 1, 1, 1, 1);
        }

        public string Name { get; set; }
        public object Parent => book;
        public Application Application => book.app;
        public Range Cells => new CellRange(this, 1, 1, MaxRow, MaxCol);
        public Range Range => Cells;
        public Range get_Range(object Cell1, [Optional] object Cell2) => Cells[Cell1, Cell2];

        /// <summary>Hiding the active sheet activates the next visible one; the last visible sheet can't be hidden.</summary>
        public XlSheetVisibility Visible
        {
            get => visible;
            set
            {
                if (value != XlSheetVisibility.xlSheetVisible && book.activeSheet == this)
                {
                    int i = book.sheets.IndexOf(this);
                    var next = book.sheets.Skip(i + 1).Concat(book.sheets.Take(i).Reverse())
                        .FirstOrDefault(s => s.visible == XlSheetVisibility.xlSheetVisible);
                    if (next == null) throw Errors.Com("Unable to set the Visible property of the Worksheet class");
                    book.ActivateSheet(next);
                }
                visible = value;
            }
        }

        /// <summary>Turning it back on recalculates the sheet (unless calculation is manual).</summary>
        public bool EnableCalculation
        {
            get => enableCalculation;
            set
            {
                bool turnedOn = value && !enableCalculation;
                enableCalculation = value;
                if (turnedOn && book.app.Calculation != XlCalculation.xlCalculationManual) Calculate();
            }
        }

        public Range UsedRange
        {
            get
            {
                int r1 = MaxRow, c1 = MaxCol, r2 = 0, c2 = 0;
                foreach (var pair in cells)
                {
                    if (pair.Value.IsBlank) continue;
                    int r = Row(pair.Key), c = Col(pair.Key);
                    r1 = Math.Min(r1, r); r2 = Math.Max(r2, r);
                    c1 = Math.Min(c1, c); c2 = Math.Max(c2, c);
                }
                return r2 == 0 ? new CellRange(this, 1, 1, 1, 1) : new CellRange(this, r1, c1, r2, c2);
            }
        }

        public void Activate() => book.ActivateSheet(this);

        /// <summary>Recalculates every formula cell, row by row, each with itself as the Caller.</summary>
        public void Calculate()
        {
            if (!enableCalculation) return;
            // Formulas are recalculated in row-major key order, and each reads its referenced
            // cells as they stand. A formula that depends on a formula further down or to the
            // right therefore gets that cell's earlier value. Excel orders recalculation by
            // dependencies.
            foreach (var key in cells.Where(p => p.Value.Formula != null).Select(p => p.Key).OrderBy(k => k).ToList())
            {
                if (cells.TryGetValue(key, out var cell) && cell.Formula != null) CalculateCell(Row(key), Col(key), cell);
            }
        }

        internal static long Key(int row, int col) => ((long)row << 16) | (uint)col;
        internal static int Row(long key) => (int)(key >> 16);
        internal static int Col(long key) => (int)(key & 0xFFFF);

        internal Cell Find(int row, int col) => cells.TryGetValue(Key(row, col), out var cell) ? cell : null;

        internal Cell Get(int row, int col)
        {
            long key = Key(row, col);
            if (!cells.TryGetValue(key, out var cell)) cells[key] = cell = new Cell();
            return cell;
        }

        internal double Width(int col) => widths.TryGetValue(col, out var w) ? w : StandardWidth;

        /// <summary>What typing the value into the cell does: "=..." is a formula, kept with its R1C1 references in A1 text
        /// and calculated at once unless calculation is off; "'..." is text, numeric-looking text and other numbers become double,
        /// "" and null empty the cell.</summary>
        internal void Enter(int row, int col, object value)
        {
            var cell = Get(row, col);
            if (value is string s && s.Length > 1 && s[0] == '=')
            {
                cell.Formula = Evaluator.ToA1(s, row, col);
                cell.Value = null;
                if (book.app.Calculation != XlCalculation.xlCalculationManual && enableCalculation) CalculateCell(row, col, cell);
                return;
            }
            cell.Formula = null;
            cell.Value = Cell.Normalize(value);
        }

        internal void CalculateCell(int row, int col, Cell cell)
        {
            var app = book.app;
            var previous = app.Caller;
            app.Caller = new CellRange(this, row, col, row, col);
            try
            {
                var result = Evaluator.Run(app, cell.Formula, this, row, col);
                cell.Value = result is CellRange range ? range.SingleValue() ?? 0.0 : result;
            }
            finally
            {
                app.Caller = previous;
            }
        }
    }

    internal sealed class Cell
    {
        private static readonly Dictionary<string, object> defaults = new Dictionary<string, object>
        {
            ["NumberFormat"] = "General", ["IndentLevel"] = 0, ["WrapText"] = false,
            ["Font.Color"] = 0.0, ["Font.Bold"] = false, ["Interior.Color"] = 16777215.0,
            ["Border.LineStyle"] = (int)XlLineStyle.xlLineStyleNone, ["Border.Color"] = 0.0
        };

        /// <summary>null, string, double, bool, or an error value (boxed int).</summary>
        public object Value;
        public string Formula;
        public Dictionary<string, object> Format;

        public bool IsBlank => Value == null && Formula == null && (Format == null || Format.Count == 0);

        public object GetFormat(string key) => Format != null && Format.TryGetValue(key, out var v) ? v : Default(key);

        public static object Default(string key) => defaults[key.StartsWith("Border") ? "Border." + key.Split('.')[1] : key];

        public void SetFormat(string key, object value)
        {
            (Format ??= new Dictionary<string, object>())[key] = value;
        }

        public static object Normalize(object value)
        {
            switch (value)
            {
                case null: return null;
                case string s:
                    if (s.Length == 0) return null;
                    if (s[0] == '\'') return s.Substring(1);
                    // Only invariant-culture numbers are converted here. Text such as "50%", "$5"
                    // or a date stays a string, whereas Excel turns it into a number as it does
                    // with typed input.
                    if (s.Any(char.IsDigit) && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d)) return d;
                    return s;
                default: return IsNumber(value) ? Convert.ToDouble(value, CultureInfo.InvariantCulture) : value;
            }
        }

        public static bool IsNumber(object value) =>
            value is IConvertible c && !(value is bool) && c.GetTypeCode() >= TypeCode.SByte && c.GetTypeCode() <= TypeCode.Decimal;

        /// <summary>How a value shows as text (joins, column widths).</summary>
        public static string Text(object value)
        {
            switch (value)
            {
                case null: return "";
                case double d: return d.ToString("G15", CultureInfo.InvariantCulture);
                case bool b: return b ? "TRUE" : "FALSE";
                case int error: return Errors.Text(error);
                default: return value.ToString();
            }
        }

        public string FormulaText()
        {
            if (Formula != null) return Formula;
            return Value is double d ? d.ToString("R", CultureInfo.InvariantCulture) : Text(Value);
        }
    }

    internal sealed class CellRange : Range
    {
        internal readonly WorksheetClass sheet;
        internal readonly int r1, c1, r2, c2;
        private readonly int countMode; // 0 cells, 1 rows, 2 columns

        public CellRange(WorksheetClass sheet, int r1, int c1, int r2, int c2, int countMode = 0)
        {
            if (r1 < 1 || c1 < 1 || r2 > WorksheetClass.MaxRow || c2 > WorksheetClass.MaxCol || r1 > r2 || c1 > c2)
                throw Errors.Com("Exception from HRESULT: 0x800A03EC");
            this.sheet = sheet;
            this.r1 = r1; this.c1 = c1; this.r2 = r2; this.c2 = c2;
            this.countMode = countMode;
        }

        public Range this[object RowIndex, object ColumnIndex]
        {
            get
            {
                if (RowIndex is CellRange a)
                {
                    var b = ColumnIndex as CellRange ?? (ColumnIndex == null || ColumnIndex == Type.Missing ? a : throw Errors.Com("Range expects two Ranges"));
                    if (a.sheet != b.sheet) throw Errors.Com("The two cells are on different sheets");
                    return new CellRange(a.sheet, Math.Min(a.r1, b.r1), Math.Min(a.c1, b.c1), Math.Max(a.r2, b.r2), Math.Max(a.c2, b.c2));
                }
                int r = r1 + Errors.ToInt(RowIndex) - 1, c = c1 + Errors.ToInt(ColumnIndex) - 1;
                return new CellRange(sheet, r, c, r, c);
            }
        }

        private bool IsSingle => r1 == r2 && c1 == c2;
        private int RowCount => r2 - r1 + 1;
        private int ColCount => c2 - c1 + 1;

        /// <summary>
        /// Here a whole-sheet range's count is capped at int.MaxValue. Excel raises an overflow
        /// error from Count in that case and offers CountLarge instead.
        /// </summary>
        public int Count => countMode == 1 ? RowCount : countMode == 2 ? ColCount : (int)Math.Min((long)RowCount * ColCount, int.MaxValue);
        public int Row => r1;
        public int Column => c1;
        public Worksheet Worksheet => sheet;
        public object Select()
        {
            // This stub activates the sheet first. Excel fails to select a range on a sheet that
            // is not active.
            sheet.Activate();
            sheet.selection = this;
            return true;
        }

        public Range EntireRow => new CellRange(sheet, r1, 1, r2, WorksheetClass.MaxCol);
        public Range EntireColumn => new CellRange(sheet, 1, c1, WorksheetClass.MaxRow, c2);
        public Range Rows => new CellRange(sheet, r1, c1, r2, c2, 1);
        public Range Columns => new CellRange(sheet, r1, c1, r2, c2, 2);

        /// <summary>One cell: its value. Several: a 1-based object[,].</summary>
        public object Value
        {
            get => IsSingle ? sheet.Find(r1, c1)?.Value : Grid(cell => cell?.Value);
            set => Put(value, (r, c, v) => sheet.Enter(r, c, v));
        }

        /// <summary>One cell: its formula text ("" if empty). Several: a 1-based object[,] of strings.</summary>
        public object Formula
        {
            get => IsSingle ? FormulaOf(sheet.Find(r1, c1)) : Grid(FormulaOf);
            set => Put(value, (r, c, v) => sheet.Enter(r, c, v));
        }

        public object FormulaArray
        {
            // Setting it enters the same formula separately into each cell, as Formula does. Excel
            // instead enters one array formula spanning the whole range.
            get => Formula;
            set => Formula = value;
        }

        /// <summary>One formula, or a grid as one per cell, with R1C1 references (Enter reads them).</summary>
        public object FormulaR1C1
        {
            set => Formula = value;
        }

        public object NumberFormat
        {
            get => GetFormat("NumberFormat");
            set => Put(value, (r, c, v) => sheet.Get(r, c).SetFormat("NumberFormat", Convert.ToString(v) is var f && f != "" ? f : "General"));
        }

        public object IndentLevel
        {
            get => GetFormat("IndentLevel");
            set => SetFormat("IndentLevel", Convert.ToInt32(value));
        }

        public object WrapText
        {
            get => GetFormat("WrapText");
            set => SetFormat("WrapText", Convert.ToBoolean(value));
        }

        public object ColumnWidth
        {
            // Gives the first column's width even when the range's columns differ. Excel returns
            // Null then.
            get => sheet.Width(c1);
            set
            {
                for (int c = c1; c <= c2; c++) sheet.widths[c] = Convert.ToDouble(value);
            }
        }

        /// <summary>Rows of an EntireRow range, else columns of an EntireColumn range.</summary>
        public object Hidden
        {
            // A range that is neither entire rows nor entire columns is treated as its rows here.
            // Excel only lets Hidden be set on entire rows or columns.
            get => IsEntireColumns ? sheet.hiddenCols.Contains(c1) : sheet.hiddenRows.Contains(r1);
            set
            {
                bool hide = Convert.ToBoolean(value);
                var set = IsEntireColumns ? sheet.hiddenCols : sheet.hiddenRows;
                int from = IsEntireColumns ? c1 : r1, to = IsEntireColumns ? c2 : r2;
                for (int i = from; i <= to; i++)
                {
                    if (hide) set.Add(i); else set.Remove(i);
                }
            }
        }

        private bool IsEntireColumns => r1 == 1 && r2 == WorksheetClass.MaxRow && !(c1 == 1 && c2 == WorksheetClass.MaxCol);

        public Font Font => new RangeFont(this);
        public Interior Interior => new RangeInterior(this);
        public Borders Borders => new RangeBorders(this);

        public string get_Address([Optional] object RowAbsolute, [Optional] object ColumnAbsolute)
        {
            bool rowAbs = !(RowAbsolute is bool rb) || rb, colAbs = !(ColumnAbsolute is bool cb) || cb;
            string Cell(int r, int c) => (colAbs ? "$" : "") + ColumnName(c) + (rowAbs ? "$" : "") + r;
            return IsSingle ? Cell(r1, c1) : Cell(r1, c1) + ":" + Cell(r2, c2);
        }

        /// <summary>Empties the cells and drops their formats.</summary>
        public object Clear()
        {
            foreach (var key in sheet.cells.Keys.Where(Contains).ToList()) sheet.cells.Remove(key);
            return true;
        }

        /// <summary>Fits each column of the range to the longest text in its visible rows.</summary>
        public object AutoFit()
        {
            // Considers every stored cell in the columns, not only the range's rows. It sizes by
            // character count plus 0.71 rather than by measured text. Excel fits a range's columns
            // to the cells inside the range. Columns with no text go back to the standard width
            // here.
            var longest = new Dictionary<int, int>();
            foreach (var pair in sheet.cells)
            {
                int r = WorksheetClass.Row(pair.Key), c = WorksheetClass.Col(pair.Key);
                if (c < c1 || c > c2 || sheet.hiddenRows.Contains(r)) continue;
                int length = Cell.Text(pair.Value.Value).Length;
                if (length > 0) longest[c] = Math.Max(length, longest.TryGetValue(c, out var l) ? l : 0);
            }
            for (int c = c1; c <= c2; c++)
            {
                if (longest.TryGetValue(c, out var l)) sheet.widths[c] = l + 0.71;
                else sheet.widths.Remove(c);
            }
            return true;
        }

        internal object SingleValue() => IsSingle ? sheet.Find(r1, c1)?.Value : Errors.Value;

        /// <summary>
        /// Reads only the top-left cell, so a range whose cells differ reports that cell's format.
        /// Excel returns Null (no single value) in that case.
        /// </summary>
        internal object GetFormat(string key)
        {
            var cell = sheet.Find(r1, c1);
            return cell != null ? cell.GetFormat(key) : Cell.Default(key);
        }

        internal void SetFormat(string key, object value)
        {
            for (int r = r1; r <= r2; r++)
                for (int c = c1; c <= c2; c++)
                    sheet.Get(r, c).SetFormat(key, value);
        }

        internal static string ColumnName(int col)
        {
            string name = "";
            for (; col > 0; col = (col - 1) / 26) name = (char)('A' + (col - 1) % 26) + name;
            return name;
        }

        private bool Contains(long key)
        {
            int r = WorksheetClass.Row(key), c = WorksheetClass.Col(key);
            return r >= r1 && r <= r2 && c >= c1 && c <= c2;
        }

        private static object FormulaOf(Cell cell) => cell?.FormulaText() ?? "";

        private object[,] Grid(Func<Cell, object> read)
        {
            var grid = (object[,])Array.CreateInstance(typeof(object), new[] { RowCount, ColCount }, new[] { 1, 1 });
            for (int r = r1; r <= r2; r++)
                for (int c = c1; c <= c2; c++)
                    grid[r - r1 + 1, c - c1 + 1] = read(sheet.Find(r, c));
            return grid;
        }

        /// <summary>A rank-2 array goes cell by cell from the top left, whatever its lower bounds; anything else goes to every cell.</summary>
        private void Put(object value, Action<int, int, object> write)
        {
            if (value is Array array && array.Rank == 2)
            {
                int lr = array.GetLowerBound(0), lc = array.GetLowerBound(1);
                // Cells beyond the array's size keep their contents. Excel fills them with #N/A.
                int rows = Math.Min(array.GetLength(0), RowCount), cols = Math.Min(array.GetLength(1), ColCount);
                for (int i = 0; i < rows; i++)
                    for (int j = 0; j < cols; j++)
                        write(r1 + i, c1 + j, array.GetValue(lr + i, lc + j));
                return;
            }
            for (int r = r1; r <= r2; r++)
                for (int c = c1; c <= c2; c++)
                    write(r, c, value);
        }
    }

    internal sealed class RangeFont : Font
    {
        private readonly CellRange range;
        public RangeFont(CellRange range) { this.range = range; }
        public object Color { get => range.GetFormat("Font.Color"); set => range.SetFormat("Font.Color", Convert.ToDouble(value)); }
        public object Bold { get => range.GetFormat("Font.Bold"); set => range.SetFormat("Font.Bold", Convert.ToBoolean(value)); }
    }

    internal sealed class RangeInterior : Interior
    {
        private readonly CellRange range;
        public RangeInterior(CellRange range) { this.range = range; }
        public object Color { get => range.GetFormat("Interior.Color"); set => range.SetFormat("Interior.Color", Convert.ToDouble(value)); }
    }

    internal sealed class RangeBorders : Borders
    {
        private readonly CellRange range;
        public RangeBorders(CellRange range) { this.range = range; }
        public Border this[XlBordersIndex Index] => new RangeBorder(range, "Border" + (int)Index);
    }

    internal sealed class RangeBorder : Border
    {
        private readonly CellRange range;
        private readonly string prefix;
        public RangeBorder(CellRange range, string prefix) { this.range = range; this.prefix = prefix; }
        public object LineStyle { get => range.GetFormat(prefix + ".LineStyle"); set => range.SetFormat(prefix + ".LineStyle", Convert.ToInt32(value)); }
        public object Color { get => range.GetFormat(prefix + ".Color"); set => range.SetFormat(prefix + ".Color", Convert.ToDouble(value)); }
    }
}
