// Stand-in for Excel's interop assembly, written for this project: the application, its workbooks, sheets and names, in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>An in-memory Excel. Starts with no workbook.</summary>
    public class ApplicationClass : Application
    {
        internal readonly List<WorkbookClass> books = new List<WorkbookClass>();
        private readonly Dictionary<string, Func<object[], object>> functions =
            new Dictionary<string, Func<object[], object>>(StringComparer.OrdinalIgnoreCase);
        private WorkbookClass activeBook;
        private int bookCount;
        private bool interactive = true;
        private bool editMode;
        private XlCalculation calculation = XlCalculation.xlCalculationAutomatic;

        public ApplicationClass()
        {
            Workbooks = new WorkbookList(this);
        }

        public event AppEvents_SheetActivateEventHandler SheetActivate;
        public event AppEvents_WorkbookActivateEventHandler WorkbookActivate;
        /// <summary>Raised when EditMode changes.</summary>
        public event Action<bool> EditModeChanged;

        public Workbook ActiveWorkbook => activeBook;
        public object ActiveSheet => activeBook?.activeSheet;
        public object Selection => activeBook?.activeSheet?.selection;
        public Range ActiveCell
        {
            get
            {
                var selection = activeBook?.activeSheet?.selection;
                return selection == null ? null : new CellRange(selection.sheet, selection.r1, selection.c1, selection.r1, selection.c1);
            }
        }
        public Workbooks Workbooks { get; }

        /// <summary>Setting it back from manual recalculates, as Excel does.</summary>
        public XlCalculation Calculation
        {
            get => calculation;
            set
            {
                bool resumed = calculation == XlCalculation.xlCalculationManual && value != XlCalculation.xlCalculationManual;
                calculation = value;
                if (resumed) Calculate();
            }
        }

        public bool ScreenUpdating { get; set; } = true;

        public bool Interactive
        {
            get => interactive;
            set
            {
                if (editMode) throw Errors.Com("Unable to set the Interactive property of the Application class");
                interactive = value;
            }
        }

        /// <summary>True while a cell is in edit mode (then setting Interactive throws).</summary>
        public bool EditMode
        {
            get => editMode;
            set
            {
                if (editMode == value) return;
                editMode = value;
                EditModeChanged?.Invoke(value);
            }
        }

        /// <summary>The cell whose formula is being calculated, else null.</summary>
        public Range Caller { get; internal set; }

        /// <summary>Registers a worksheet function (name is case-insensitive). It gets the evaluated arguments:
        /// string, double, bool, or a Range for a reference.</summary>
        public void RegisterFunction(string name, Func<object[], object> body)
        {
            functions[name] = body;
        }

        internal Func<object[], object> FindFunction(string name)
        {
            functions.TryGetValue(name, out var body);
            return body;
        }

        /// <summary>Evaluates a reference (returns the Range) or a call of a registered function (returns its value)
        /// on the active sheet, relative to the Caller if there is one, else to the active cell, which is then the Caller.</summary>
        public object Evaluate(object Name)
        {
            var previous = Caller;
            var caller = (CellRange)(Caller = Caller ?? ActiveCell);
            try
            {
                return Evaluator.Run(this, Convert.ToString(Name), activeBook?.activeSheet, caller?.r1 ?? 1, caller?.c1 ?? 1);
            }
            finally
            {
                Caller = previous;
            }
        }

        public void Calculate()
        {
            foreach (var book in books.ToList())
                foreach (var sheet in book.sheets.ToList())
                    sheet.Calculate();
        }

        internal WorkbookClass AddBook()
        {
            var book = new WorkbookClass(this, "Book" + (++bookCount));
            books.Add(book);
            ActivateBook(book);
            return book;
        }

        internal void ActivateBook(WorkbookClass book)
        {
            if (activeBook == book) return;
            activeBook = book;
            WorkbookActivate?.Invoke(book);
        }

        internal void OnSheetActivate(WorksheetClass sheet)
        {
            SheetActivate?.Invoke(sheet);
        }
    }

    internal sealed class WorkbookList : Workbooks
    {
        private readonly ApplicationClass app;

        public WorkbookList(ApplicationClass app)
        {
            this.app = app;
        }

        /// <summary>
        /// Template is ignored here. In Excel, a file name or a template type passed here chooses
        /// what the new workbook is based on.
        /// </summary>
        public Workbook Add([Optional] object Template) => app.AddBook();

        public int Count => app.books.Count;

        public Workbook this[object Index]
        {
            get
            {
                if (Index is string name)
                {
                    var book = app.books.FirstOrDefault(b => string.Equals(b.Name, name, StringComparison.OrdinalIgnoreCase));
                    return book ?? throw Errors.BadIndex();
                }
                int i = Errors.ToInt(Index);
                if (i < 1 || i > app.books.Count) throw Errors.BadIndex();
                return app.books[i - 1];
            }
        }
    }

    internal sealed class WorkbookClass : Workbook
    {
        internal readonly ApplicationClass app;
        internal readonly List<WorksheetClass> sheets = new List<WorksheetClass>();
        internal readonly NameList names = new NameList();
        internal WorksheetClass activeSheet;
        private readonly SheetList sheetList;
        private int sheetCount = 1;

        public WorkbookClass(ApplicationClass app, string name)
        {
            this.app = app;
            Name = name;
            sheetList = new SheetList(this);
            activeSheet = new WorksheetClass(this, "Sheet1");
            sheets.Add(activeSheet);
        }

        public string Name { get; }
        public Sheets Worksheets => sheetList;
        public Sheets Sheets => sheetList;
        public Names Names => names;
        public Application Application => app;

        /// <summary>A new sheet goes before the active one and becomes active, as in Excel.</summary>
        internal WorksheetClass AddSheet()
        {
            string name;
            do name = "Sheet" + (++sheetCount); while (FindSheet(name) != null);
            var sheet = new WorksheetClass(this, name);
            sheets.Insert(sheets.IndexOf(activeSheet), sheet);
            ActivateSheet(sheet);
            return sheet;
        }

        internal WorksheetClass FindSheet(string name) =>
            sheets.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));

        internal void ActivateSheet(WorksheetClass sheet)
        {
            app.ActivateBook(this);
            if (activeSheet == sheet) return;
            activeSheet = sheet;
            app.OnSheetActivate(sheet);
        }
    }

    internal sealed class SheetList : Sheets
    {
        private readonly WorkbookClass book;

        public SheetList(WorkbookClass book)
        {
            this.book = book;
        }

        /// <summary>
        /// All four arguments are ignored, and exactly one worksheet is added before the active
        /// sheet. Excel places the sheet by Before or After, adds Count sheets and can add other
        /// sheet types.
        /// </summary>
        public object Add([Optional] object Before, [Optional] object After, [Optional] object Count, [Optional] object Type) => book.AddSheet();

        public int Count => book.sheets.Count;

        public object this[object Index]
        {
            get
            {
                if (Index is string name) return book.FindSheet(name) ?? throw Errors.BadIndex();
                int i = Errors.ToInt(Index);
                if (i < 1 || i > book.sheets.Count) throw Errors.BadIndex();
                return book.sheets[i - 1];
            }
        }

        public IEnumerator GetEnumerator() => book.sheets.ToArray().GetEnumerator();
    }

    internal sealed class NameList : Names
    {
        internal readonly Dictionary<string, string> refersTo = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Only Name and RefersTo are used, stored as text with no check of either. Excel rejects
        /// an invalid name and also honours the other arguments.
        /// </summary>
        public Name Add([Optional] object Name, [Optional] object RefersTo, [Optional] object Visible, [Optional] object MacroType,
            [Optional] object ShortcutKey, [Optional] object Category, [Optional] object NameLocal, [Optional] object RefersToLocal,
            [Optional] object CategoryLocal, [Optional] object RefersToR1C1, [Optional] object RefersToR1C1Local)
        {
            var name = (string)Name;
            refersTo[name] = Convert.ToString(RefersTo);
            return new NameItem(this, name);
        }

        /// <summary>
        /// Only a string Index naming an existing entry is found here. Excel also accepts a 1-based
        /// number for Index and can look a name up by IndexLocal or RefersTo.
        /// </summary>
        public Name Item([Optional] object Index, [Optional] object IndexLocal, [Optional] object RefersTo)
        {
            if (Index is string name && refersTo.ContainsKey(name)) return new NameItem(this, name);
            throw Errors.Com("No name " + Index + " in this workbook");
        }
    }

    internal sealed class NameItem : Name
    {
        private readonly NameList list;
        private readonly string name;

        public NameItem(NameList list, string name)
        {
            this.list = list;
            this.name = name;
        }

        public void Delete()
        {
            if (!list.refersTo.Remove(name)) throw Errors.Com("The name " + name + " was deleted");
        }
    }

    /// <summary>Excel's error values (boxed ints, as Range.Value and Evaluate give them) and COM exceptions.</summary>
    internal static class Errors
    {
        public const int Ref = -2146826265;
        public const int Name = -2146826259;
        public const int Value = -2146826273;

        public static string Text(int code) =>
            code == Ref ? "#REF!" : code == Name ? "#NAME?" : code == Value ? "#VALUE!" : "#N/A";

        public static COMException Com(string message) => new COMException(message, unchecked((int)0x800A03EC));

        public static COMException BadIndex() => new COMException("Invalid index.", unchecked((int)0x8002000B));

        public static int ToInt(object o)
        {
            if (o is int i) return i;
            if (o is IConvertible && !(o is string)) return Convert.ToInt32(o);
            throw BadIndex();
        }
    }
}
