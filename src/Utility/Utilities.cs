/*
 * Collects static helpers for an Excel add-in: configuring a FastColoredTextBox as a formula
 * editor with regex highlighting, hover tooltips and autocomplete snippets, probing Excel's
 * cell-edit state and COM type names, splitting a 2D integer grid into rectangles of one value,
 * naming Excel columns, sizing forms around a hosted WPF element, and converting colors to OLE
 * integers. The editor pieces share static state: styles and regexes are created once,
 * SetupFormulaEditor fills the shared snippet and tooltip caches while the function list is not
 * marked loaded, and the attached event handlers read those caches for every configured editor.
 * The rectangle finder zeroes each rectangle in the caller's array after reporting it, so the next
 * scan finds the next one.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Drawing;
using System.Text.RegularExpressions;
using Excel = Microsoft.Office.Interop.Excel;
using System.Runtime.InteropServices;
using System.Linq;
using FastColoredTextBoxNS;

namespace DrateTra.Utility
{
    static class Utilities
    {
        #region Syntax Highlighting + Autocomplete

        /// <summary>
        /// Pipe-separated so it can be embedded directly as a regex alternation in _keywordRegex
        /// and also split into the fallback autocomplete word list.
        /// </summary>
        private const string KEYWORDS = "CONTINUE|STET|ABS|ALIAS|AND|AVERAGE|AVERAGENOZEROS|CEIL|CHILD|CHILDCOUNT|COLORLERP|COUNTSTATICVALUES|ELEMENT|ELEMENTBYPOSITION|ELEMENTEXISTS|ELEMENTHASANCESTOR|FIRSTDESCENDANTVALUE|FIRSTPOPULATEDDESCENDANTVALUE|FLOOR|FV|HASSTATICVALUE|IF|INT|IPMT|ISLEAF|ISLEVELZERO|LASTDESCENDANTVALUE|LASTPOPULATEDDESCENDANTVALUE|LEFT|LEN|LEVELSBETWEEN|LINK|LINKBY|LOWER|MAPPEDELEMENT|MAPPING|MAX|MEDIAN|MID|MIN|MODE|NPER|NUMBERFORMAT|OR|PARENT|PARENTCOUNT|PMT|POSITION|POW|PPMT|PV|RATE|REPLACE|RIGHT|ROUND|SEARCH|SEQUENCE|SPLIT|SQRT|SUBSTITUTE|SUMSTATICVALUES|TRIM|UPPER|CONSOLIDATEAVERAGE|CONSOLIDATEAVERAGENOZEROS|ELEMENTTYPE|NTHCOUNT|NUMBER|OFFSET|VARIABLE";

        /// <summary>
        /// Maps lower-cased function names to their descriptions; lower-casing on both insert and
        /// lookup makes hover tooltips case-insensitive.
        /// </summary>
        private static Dictionary<string, string> s_tooltips = new Dictionary<string, string>();
        /// <summary>
        /// Shared by every editor; filled by SetupFormulaEditor and exposed through Snippets.
        /// </summary>
        private static List<AutocompleteItem> s_snippets = new List<AutocompleteItem>();
        private static TextStyle s_stringStyle = new TextStyle(new SolidBrush(Color.FromArgb(255, 80, 161, 79)), null, FontStyle.Regular);
        private static TextStyle s_numberStyle = new TextStyle(new SolidBrush(Color.FromArgb(255, 152, 104, 1)), null, FontStyle.Regular);
        private static TextStyle s_keywordStyle = new TextStyle(new SolidBrush(Color.FromArgb(255, 64, 120, 242)), null, FontStyle.Regular);
        private static TextStyle s_commentStyle = new TextStyle(new SolidBrush(Color.FromArgb(255, 160, 161, 167)), null, FontStyle.Regular);
        private static MarkerStyle s_bracketStyle = new MarkerStyle(new SolidBrush(Color.FromArgb(80, 170, 170, 170)));

        /// <summary>
        /// Whole-word and case-insensitive, so "round" and "Round" both highlight but a longer word
        /// that merely contains a keyword does not.
        /// </summary>
        private static Regex _keywordRegex = new Regex(@"\b(" + KEYWORDS + ")\\b", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Matches either an empty pair of quotes or the shortest quoted run whose closing quote is
        /// not preceded by a backslash, so \" inside a string does not end it.
        /// </summary>
        private static Regex s_stringRegex = new Regex(@"""""|"".*?[^\\]""", RegexOptions.Compiled);
        /// <summary>
        /// Matches integers and decimals with an optional exponent, e.g. 42, 3.14 and 1.5e-3.
        /// </summary>
        private static Regex s_numberRegex = new Regex(@"\b\d+[\.]?\d*([eE]\-?\d+)?\b", RegexOptions.Compiled);
        private static Regex s_commentRegex1 = new Regex(@"//.*$", RegexOptions.Multiline | RegexOptions.Compiled);
        private static Regex s_commentRegex2 = new Regex(@"(/\*.*?\*/)|(/\*.*)", RegexOptions.Compiled | RegexOptions.Singleline);
        private static Regex s_commentRegex3 = new Regex(@"(/\*.*?\*/)|(.*\*/)", RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.RightToLeft);

        /// <summary>
        /// Gets the name of a COM object (ie. "Window").
        /// </summary>
        /// <param name="comObject"></param>
        /// <returns></returns>
        public static string GetComTypeName(this object comObject)
        {
            // Check null
            if (comObject == null || !Marshal.IsComObject(comObject)) { return null; }
            //Check dispatch support
            var dispatch = (IDispatch)comObject;
            if (dispatch == null) { return null; }
            //Get type from IDispatch
            System.Runtime.InteropServices.ComTypes.ITypeInfo typeInfo = null;
            try
            {
                // Index 0 and locale 0 request the object's own type information; the returned
                // HRESULT is not checked, so a failure leaves typeInfo null and the next call
                // throws into the catch.
                dispatch.GetTypeInfo(0, 0, out typeInfo);
                // Member id -1 (MEMBERID_NIL) asks for the documentation of the type itself rather
                // than one of its members; the other outputs are discarded.
                typeInfo.GetDocumentation(-1, out string name, out string _, out int _, out string _);
                return name;
            }
            catch
            {
                return null;
            }
            finally
            {
                // Releases the type-info wrapper on every path, including the failing ones.
                if (typeInfo != null) { Marshal.ReleaseComObject(typeInfo); }
            }
        }

        /// <summary>
        /// Gets a list of snippets for the autocomplete popup.
        /// </summary>
        public static List<AutocompleteItem> Snippets => s_snippets;

        /// <summary>
        /// Setup the Elrobex Formula Editor.
        /// </summary>
        public static void SetupFormulaEditor(FastColoredTextBox textBox)
        {
            // Set this here because if the workviewFunctions aren't yet defined yet we don't know what the right words are.
            textBox.ShowFoldingLines = false;
            // The Custom language turns off the control's built-in highlighting, so
            // TextBox_TextChanged is what styles the text.
            textBox.Language = Language.Custom;

            textBox.BackColor = Color.FromArgb(255, 255, 255, 255);
            textBox.ForeColor = Color.FromArgb(255, 56, 58, 66);
            textBox.SelectionColor = Color.FromArgb(60, 170, 170, 170);
            textBox.CaretColor = Color.FromArgb(255, 82, 111, 255);

            // Clears previously registered styles and applied style bits before the styles below
            // are registered, so repeating setup on the same box starts from an empty style list.
            textBox.ClearStylesBuffer();
            textBox.Range.ClearStyle(StyleIndex.All);

            textBox.LeftBracket = '(';
            textBox.RightBracket = ')';
            textBox.LeftBracket2 = '[';
            textBox.RightBracket2 = ']';

            textBox.IndentBackColor = Color.FromArgb(255, 250, 250, 250);
            textBox.LineNumberColor = Color.FromArgb(255, 157, 157, 157);

            textBox.BracketsHighlightStrategy = BracketsHighlightStrategy.Strategy1;
            textBox.BracketsStyle = s_bracketStyle;
            textBox.BracketsStyle2 = s_bracketStyle;

            textBox.AddStyle(s_stringStyle);
            textBox.AddStyle(s_numberStyle);
            textBox.AddStyle(s_keywordStyle);

            textBox.AutoIndent = false;
            textBox.AutoIndentChars = false;
            textBox.ReservedCountOfLineNumberChars = 2;

            // Handlers are added on every call, so setting up the same text box twice attaches
            // them twice.
            textBox.TextChanged += TextBox_TextChanged;
            textBox.ToolTipNeeded += TextBox_ToolTipNeeded;

            // The caches are static and shared by all editors; this guard rebuilds them only while
            // the function list is not marked loaded.
            if (!Workviews.WorkviewFunctions.Loaded)
            {
                s_snippets.Clear();
                s_tooltips.Clear();

                // Starts from every built-in keyword; names that also come with a defined function
                // are removed below so each appears once in the popup.
                List<string> keywords = KEYWORDS.Split('|').ToList();

                foreach (var func in Workviews.WorkviewFunctions.Functions)
                {
                    // Text before the first '(' is taken as the function name, e.g. "ROUND(x, 2)"
                    // gives "ROUND".
                    string[] parts = func.Function.Split('(');

                    if (parts.Length > 1)
                    {
                        string name = parts[0];
                        // List removal is case-sensitive, so only an exact match drops the plain
                        // keyword entry.
                        keywords.Remove(name);
                        // Dictionary.Add throws ArgumentException if two functions share a name
                        // ignoring case.
                        s_tooltips.Add(name.ToLower(), func.Description);

                        var snippet = new SnippetAutocompleteItem(func.Function)
                        {
                            ImageIndex = 0,
                            ToolTipText = func.Description,
                            ToolTipTitle = name
                        };

                        //MENU ITEM
                        s_snippets.Add(snippet);
                    }
                    else
                    {
                        // Entries without '(' still get a snippet but no tooltip, and their text
                        // stays in the keyword list.
                        s_snippets.Add(new SnippetAutocompleteItem(func.Function));
                    }
                }

                // Keywords without a matching function are offered as plain words rather than
                // snippets.
                foreach (var key in keywords)
                {
                    s_snippets.Add(new AutocompleteItem(key));
                }

                // Marks the caches as built, so later editors reuse them until the flag is
                // cleared.
                Workviews.WorkviewFunctions.Loaded = true;
            }
        }

        /// <summary>
        /// Handles the ToolTipNeeded event.
        /// </summary>
        private static void TextBox_ToolTipNeeded(object sender, ToolTipNeededEventArgs e)
        {
            if (string.IsNullOrEmpty(e.HoveredWord))
                return;

            // Lower-casing matches the keys written in SetupFormulaEditor.
            if (s_tooltips.TryGetValue(e.HoveredWord.ToLower(), out string tooltip))
            {
                e.ToolTipTitle = e.HoveredWord;
                e.ToolTipText = tooltip;
            }
        }

        /// <summary>
        /// Handles the TextChanged event.
        /// </summary>
        private static void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            //clear style of changed range
            Range r = (sender as FastColoredTextBox).Range;
            r.ClearStyle(s_stringStyle);
            r.ClearStyle(s_numberStyle);
            r.ClearStyle(s_keywordStyle);
            r.ClearStyle(s_commentStyle);
            //string highlighting
            r.SetStyle(s_stringStyle, s_stringRegex);
            //comment highlighting
            r.SetStyle(s_commentStyle, s_commentRegex1);
            r.SetStyle(s_commentStyle, s_commentRegex2);
            r.SetStyle(s_commentStyle, s_commentRegex3);
            //number highlighting
            r.SetStyle(s_numberStyle, s_numberRegex);
            //keyword highlighting
            r.SetStyle(s_keywordStyle, _keywordRegex);
        }

        /// <summary>
        /// Sets the text of the FastColouredTextBox and ClearUndo.
        /// </summary>
        public static void SetEditorText(this FastColoredTextBox textBox, string text)
        {
            textBox.Text = text;
            // Raises TextChanged so TextBox_TextChanged reapplies the highlighting styles for the
            // new text.
            textBox.OnTextChanged();
            textBox.OnSyntaxHighlight(new TextChangedEventArgs(textBox.Range));
            // Clearing the undo history after loading stops an undo from reverting to the editor's
            // previous content.
            textBox.ClearUndo();
        }

        #endregion

        /// <summary>
        /// Excel's InCellEditing property always returns "true" for me even when
        /// NOT in 'cell editing' mode. The only way to verify an Excel instance is
        /// in the edit mode is to try modifying its property and return false if the 
        /// instance is in that mode.
        /// </summary>
        public static bool IsInEditMode(this Excel._Application excelApplication)
        {
            try
            {
                // Self-assignment leaves the setting unchanged when it succeeds, so the probe has
                // no side effect outside edit mode.
                excelApplication.Interactive = excelApplication.Interactive;
            }
            catch
            {
                // Any exception, not only the edit-mode one, is reported as edit mode.
                return true;
            }
            return false;
        }

        public static bool CheckAndAlertEditMode() { 
            // Returns true after the user dismisses the message, letting callers abort their
            // action.
            if(AddinModule.CurrentInstance.ExcelApp.IsInEditMode()) {
                System.Windows.Forms.MessageBox.Show("Please exit edit cell mode.", "ELROBEX For Excel", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                return true;
            }
            return false;
        }

        #region Subarray Finding

        /// <summary>
        /// This magic function finds X,Y positions of 2d array with exactly of cValue value.
        /// </summary>
        /// <param name="array"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static List<RectangleRange> GetRectanglesIn2DArray(int[,] array, int value)
        {
            // The first dimension is treated as X (width) and the second as Y (height).
            int width = array.GetLength(0);

            int height = array.GetLength(1);

            List<RectangleRange> intervals = new List<RectangleRange>();

            // Total matching cells; the loop below stops once the reported rectangles cover this
            // many.
            int count = 0;

            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    if (array[i, j] == value)
                        count++;
                }
            }

            int currCount = 0;

            // Example: for a 3x2 array whose cells [0,0], [0,1] and [1,0] equal value, count is 3;
            // the first pass finds X 0..2, Y 0..1 (area 2), the second finds X 0..1, Y 1..2 (area
            // 1), and the loop ends with two rectangles.
            while (currCount < count)
            {
                RectangleRange range = findSubArray(array, width, height, value);
                intervals.Add(range);
                // Zeroing the found cells in the caller's array keeps findSubArray from returning
                // them again; the input stays modified afterwards.
                makeZeroInArea(range, array);
                // Bounds are half-open, so width times height is the exact number of cells
                // covered.
                currCount = currCount + (range.X2 - range.X1) * (range.Y2 - range.Y1);
            }

            return intervals;
        }

        /// <summary>
        /// X1 and Y1 are inclusive start indexes, X2 and Y2 exclusive ends; X indexes the array's
        /// first dimension.
        /// </summary>
        public struct RectangleRange
        {
            public int X1;
            public int X2;
            public int Y1;
            public int Y2;

            public RectangleRange(int x1, int x2, int y1, int y2)
            {
                X1 = x1;
                X2 = x2;
                Y1 = y1;
                Y2 = y2;
            }
        }

        private static void makeZeroInArea(RectangleRange rect, int[,] array)
        {
            for (int i = rect.X1; i < rect.X2; i++)
            {
                for (int j = rect.Y1; j < rect.Y2; j++)
                {
                    array[i, j] = 0;
                }
            }

            return;
        }

        /// <summary>
        /// Finds the first matching cell and grows a rectangle from it in which every cell equals
        /// value.
        /// </summary>
        private static RectangleRange findSubArray(int[,] array, int width, int height, int value)
        {
            bool flag = false;

            // Upper bounds start at the array size and only shrink as non-matching cells are met.
            RectangleRange range = new RectangleRange(0, width, 0, height);

            // X is the outer loop and Y the inner one, so the start is the lowest-Y match in the
            // lowest X column that has any match.
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    if (array[i, j] == value)
                    {

                        range.X1 = i;
                        range.Y1 = j;

                        flag = true;
                        break;
                    }
                }

                if (flag == true)
                {
                    break;
                }
            }

            // Extends along X while the cell in the starting row matches; each accepted column
            // also trims Y2 to its first mismatch, so earlier columns stay fully matching within
            // the shrunken height.
            for (int i = range.X1; i < range.X2; i++)
            {
                if (array[i, range.Y1] != value)
                {
                    // The first column whose starting cell differs ends the rectangle there.
                    range.X2 = i;
                    return range;
                }

                for (int j = range.Y1; j < range.Y2; j++)
                {
                    if (array[i, j] != value)
                    {
                        range.Y2 = j;
                        break;
                    }
                }

            }

            return range;
        }

        #endregion

        /// <summary>
        /// Gets the Excel column name using its index int value.
        /// </summary>
        /// <param name="column"></param>
        /// <returns></returns>
        public static string GetExcelColumnName(int column)
        {
            // Works in base 26 with no zero digit: 28 gives mod 1 ('B'), then column becomes 1,
            // giving mod 0 ('A'), so "AB"; 26 gives "Z"; zero or negative input returns an empty
            // string.
            string columnName = string.Empty;
            while (column > 0)
            {
                int mod = (column - 1) % 26;
                columnName = (char)('A' + mod) + columnName;
                // Integer division here equals (column - 1) / 26, dropping the letter just
                // emitted.
                column = (column - mod) / 26;
            }

            return columnName;
        }

        /// <summary>
        /// Resizes the form so that its client area fits the hosted WPF element.
        /// </summary>
        public static void AdjustFormSize(this Form form)
        {
            // Runs the resize on the thread that owns the form, marshalling the call when invoked
            // from another thread.
            form.InvokeWhenRequired(frm =>
            {
                // Only the first hosted WPF element is considered; a form without one is left
                // unchanged.
                var host = form.Controls.OfType<ElementHost>().FirstOrDefault();
                if (host == null)
                    return;

                // The gap between outer and client size is the border and title bar, e.g. a
                // 500-wide host in a 316-wide form with a 300-wide client makes the form 516 wide.
                form.Width = host.Width + (form.Width - form.ClientSize.Width);
                form.Height = host.Height + (form.Height - form.ClientSize.Height);
            });
        }

        /// <summary>  
        /// Get the COM IDispatch interface  
        /// https://docs.microsoft.com/en-us/previous-versions/office/troubleshoot/office-developer/automate-excel-from-c
        /// </summary>
        [ComImport, Guid("00020400-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IDispatch
        {
            /// <summary>
            /// The GUID is the standard IDispatch interface id; declaration order must match its
            /// vtable after the IUnknown slots, and PreserveSig returns HRESULTs instead of
            /// throwing.
            /// </summary>
            [PreserveSig]
            int GetTypeInfoCount(out int count);
            [PreserveSig]
            int GetTypeInfo([MarshalAs(UnmanagedType.U4)] int iTInfo, [MarshalAs(UnmanagedType.U4)] int lcid, out System.Runtime.InteropServices.ComTypes.ITypeInfo typeInfo);
            [PreserveSig]
            int GetIDsOfNames(ref Guid riid, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] rgsNames, int cNames, int lcid, [MarshalAs(UnmanagedType.LPArray)] int[] rgDispId);
            [PreserveSig]
            int Invoke(int dispIdMember, ref Guid riid, uint lcid, ushort wFlags, ref System.Runtime.InteropServices.ComTypes.DISPPARAMS pDispParams, out object pVarResult, ref System.Runtime.InteropServices.ComTypes.EXCEPINFO pExcepInfo, IntPtr[] pArgErr);
        }
    }

    internal static class Extensions
    {
        public static void InvokeWhenRequired<T>(this T control, Action<T> action) where T : Control
        {
            if (control.InvokeRequired)
            {
                // Control.Invoke blocks until the action finishes on the UI thread, so callers see
                // its effects once it returns.
                control.Invoke(new Action(() => action(control)));
            }
            else
            {
                action(control);
            }
        }

        /// <summary>
        /// Converts the instance to an OLE color. Alpha is not supported so it may not necessarily return an exact result.
        /// </summary>
        public static int ToOLE(this Color color)
        {
            // For ordinary colors the result packs red in the low byte, then green, then blue
            // (0x00BBGGRR), with alpha dropped; e.g. pure red gives 255.
            return ColorTranslator.ToOle(color);
        }

        /// <summary>
        /// Converts a RGB (0-255) value to an Excel OLE color. Does not support alpha so conversion might not be exact.
        /// </summary>
        public static int OLEColorFromRGB(int red, int green, int blue)
        {
            // Color.FromArgb throws ArgumentException for components outside 0-255.
            return Color.FromArgb(red, green, blue).ToOLE();
        }

        /// <summary>
        /// Converts a raw CSS color rgba(r,g,b,a) into an OLE color. Alpha is not preserved.
        /// </summary>
        public static int CSSColorToOLE(this string css)
        {
            // rgb(255, 255, 255)
            try
            {
                // Example: "rgba(10, 20, 30, 0.5)" splits into four parts; the first loses
                // "rgba(", the last loses ")", and only the first three are parsed, so alpha is
                // ignored.
                string[] parts = css.Split(',');
                if (parts.Length > 2)
                {
                    // Remove the leading 'rgb/rgba(' and trailing ')'.
                    parts[0] = parts[0].Substring(parts[0].IndexOf("(") + 1);
                    parts[parts.Length - 1] = parts[parts.Length - 1].Replace(")", "");
                    // Convert.ToInt32 tolerates the leading spaces left after splitting on commas.
                    return Extensions.OLEColorFromRGB(Convert.ToInt32(parts[0]), Convert.ToInt32(parts[1]), Convert.ToInt32(parts[2]));
                }
            }
            catch
            {
                // Malformed numbers and out-of-range components end here and yield 0, the same
                // value black converts to.
                return 0;
            }
            // Input with fewer than three comma-separated parts also yields 0.
            return 0;
        }
    }
}
