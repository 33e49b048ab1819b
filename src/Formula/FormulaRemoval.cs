/*
 * Replaces calls to ELROBEX functions in Excel formulas with the values Excel computes for them,
 * for a whole workbook, one worksheet or one range. Each public entry point raises the shared
 * isStripping flag and switches off screen updating and automatic calculation. It then hands
 * ranges to StripRangeInner and restores all three in a finally block before reporting the count
 * in a message box. StripRangeInner reads a range's formulas in one call, parses each into an
 * Expression and has GenerateFormulaComponent rebuild it recursively, evaluating ELROBEX calls
 * through Excel and copying everything else back as text. Only cells whose text changed are
 * written back to the sheet.
 */
using DrateTra.Formula;
using System;
using System.Globalization;
using System.Linq;
using System.Text;

using Excel = Microsoft.Office.Interop.Excel;

namespace DrateTra.Utility
{
    class FormulaRemoval
    {
        /// <summary>
        /// Shared by all entry points and read through IsStripping; it is true from the start of a
        /// strip until that strip's finally block resets it.
        /// </summary>
        private static bool isStripping = false;
        public static bool IsStripping()
        {
            return isStripping;
        }
        /// <summary>
        /// Walks the sheets by 1-based index, skips chart sheets and any sheet that is not visible
        /// (hidden or very hidden), and strips the used range of each remaining one. The count is
        /// shown only when no exception escaped; on failure the message goes to the console and the
        /// exception is rethrown after the settings are restored.
        /// </summary>
        public static void StripWorkbook(Excel.Workbook workbook)
        {
            isStripping = true;
            workbook.Application.ScreenUpdating = false;
            Excel.XlCalculation savedCalcState = workbook.Application.Calculation; // Save the current calculation state
            // Manual calculation keeps each written formula from triggering a recalculation of the
            // workbook; the mode saved above is put back in the finally block.
            workbook.Application.Calculation = Excel.XlCalculation.xlCalculationManual;
            int count = 0;

            try
            {
                for (int j = 1; j <= workbook.Worksheets.Count; j++)
                {
                    // The Worksheets collection can also hold chart sheets, which are not
                    // Excel.Worksheet and have no used range to strip.
                    if (!(workbook.Worksheets[j] is Excel.Worksheet))
                    {
                        continue;
                    }
                    Excel.Worksheet worksheet = (Excel.Worksheet)workbook.Worksheets[j];

                    if (worksheet.Visible == Excel.XlSheetVisibility.xlSheetVisible)
                    {
                        worksheet.Activate();
                        // UsedRange need not start at A1, so its first row and column are the
                        // offsets from which the chunks below are built.
                        int USEDcolMin = worksheet.UsedRange.Column;
                        int USEDrowMin = worksheet.UsedRange.Row;
                        int USEDcols = worksheet.UsedRange.Columns.Count;
                        int USEDrows = worksheet.UsedRange.Rows.Count;
                        int chunkSize = 20000;

                        // Sheets with more than 20000 used rows are split into row blocks spanning
                        // all used columns, so each Formula read covers at most 20000 rows.
                        // Example: used rows 3 to 45002 (45000 rows) give blocks 3-20002,
                        // 20003-40002 and 40003-45002, the last end clipped by Math.Min.
                        if (USEDrows > chunkSize)
                        {
                            for (int chunkStart = USEDrowMin; chunkStart < USEDrowMin + USEDrows; chunkStart += chunkSize)
                            {
                                Excel.Range FirstCell = worksheet.Cells[chunkStart, USEDcolMin];
                                Excel.Range EndCell = worksheet.Cells[Math.Min(chunkStart + chunkSize - 1, USEDrowMin + USEDrows - 1), USEDcolMin + USEDcols - 1];
                                Excel.Range chunkRange = worksheet.Range[FirstCell, EndCell];
                                count += StripRangeInner(worksheet.Application, chunkRange);
                            }
                        }
                        else
                        {
                            count += StripRangeInner(worksheet.Application, worksheet.UsedRange);
                        }
                        // Runs only after the sheet's formulas have been replaced; its own
                        // failures are swallowed inside it.
                        RemoveFromLive(worksheet);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                throw;
            }
            finally
            {
                workbook.Application.ScreenUpdating = true;
                workbook.Application.Calculation = savedCalcState;
                isStripping = false;
            }
            PromptResults(count);
        }
            /// <summary>
            /// Same chunked strip as StripWorkbook for one sheet, but without the visibility check
            /// or activation. RemoveFromLive and the message run only if stripping raised no
            /// exception; passing promptMessage false suppresses just the message.
            /// </summary>
            public static void StripWorksheet(Excel.Worksheet worksheet, bool promptMessage = true)
            {
                isStripping = true;
                worksheet.Application.ScreenUpdating = false;
                Excel.XlCalculation savedCalcState = worksheet.Application.Calculation; // Save the current calculation state
                worksheet.Application.Calculation = Excel.XlCalculation.xlCalculationManual;
                int count = 0;
                try
                {
                    int USEDcolMin = worksheet.UsedRange.Column;
                    int USEDrowMin = worksheet.UsedRange.Row;
                    int USEDcols = worksheet.UsedRange.Columns.Count;
                    int USEDrows = worksheet.UsedRange.Rows.Count;
                    int chunkSize = 20000;

                    if (USEDrows > chunkSize)
                    {
                        for (int chunkStart = USEDrowMin; chunkStart < USEDrowMin + USEDrows; chunkStart += chunkSize)
                        {
                            Excel.Range FirstCell = worksheet.Cells[chunkStart, USEDcolMin];
                            Excel.Range EndCell = worksheet.Cells[Math.Min(chunkStart + chunkSize - 1, USEDrowMin + USEDrows - 1), USEDcolMin + USEDcols - 1];
                            Excel.Range chunkRange = worksheet.Range[FirstCell, EndCell];
                            count += StripRangeInner(worksheet.Application, chunkRange);
                        }
                    }
                    else
                    {
                        count += StripRangeInner(worksheet.Application, worksheet.UsedRange);
                    }
                }
                finally
                {
                    worksheet.Application.ScreenUpdating = true;
                    worksheet.Application.Calculation = savedCalcState;
                    isStripping = false;
                }

                RemoveFromLive(worksheet);
                if (promptMessage) PromptResults(count);
            }

            /// <summary>
            /// Takes the text in cell B1 (row 1, column 2) as a key and asks the workbook's
            /// SettingsManager to drop that entry. Any exception is swallowed, for example a number
            /// in B1 failing the string cast, so a sheet without such a key still strips without
            /// error.
            /// </summary>
            private static void RemoveFromLive(Excel.Worksheet worksheet)
            {
                try
                {
                    Excel.Range rUuid = worksheet.Cells[1, 2];
                    string uuid = (string)rUuid.Value;

                    Excel.Workbook workbook = (Excel.Workbook)worksheet.Parent;
                    SettingsManager sm = new SettingsManager(workbook);
                    sm.RemoveEntry(uuid);
                }
                catch
                {
                    return;
                }

            }
            /// <summary>
            /// Strips only the given range in a single Formula read, with no chunking, and leaves
            /// the sheet's settings entry in place.
            /// </summary>
            public static void StripRange(Excel.Worksheet worksheet, Excel.Range targetRange)
            {
                isStripping = true;
                worksheet.Application.ScreenUpdating = false;
                Excel.XlCalculation savedCalcState = worksheet.Application.Calculation; // Save the current calculation state
                worksheet.Application.Calculation = Excel.XlCalculation.xlCalculationManual;
                int count = 0;
                try
                {
                    count += StripRangeInner(worksheet.Application, targetRange);
                }
                finally
                {
                    worksheet.Application.ScreenUpdating = true;
                    worksheet.Application.Calculation = savedCalcState;
                    isStripping = false;
                }
                PromptResults(count);
            }
            /// <summary>
            /// Chooses the wording by count: 0 gives the "No ... were removed" sentence, 1 the
            /// singular sentence, and any other number is followed by the plural text.
            /// </summary>
            private static void PromptResults(int count)
            {
                string msg = count.ToString() + " ELROBEX functions were removed.";
                if (count == 0)
                {
                    msg = "No ELROBEX functions were removed.";
                }
                else if (count == 1)
                {
                    msg = "1 ELROBEX function was removed.";
                }

                Forms.MsgBox.Show(msg, "Strip Functions Result", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
            }

            /// <summary>
            /// Returns how many ELROBEX calls were evaluated in the range. If reading Formula runs
            /// out of memory, the range is logged, left unchanged and counted as 0. The formulas
            /// are cloned before editing so that the untouched array v can later be compared cell
            /// by cell.
            /// </summary>
            private static int StripRangeInner(Excel.Application app, Excel.Range targetRange)
            {
                int count = 0;
                int c = targetRange.Column;
                int r = targetRange.Row;
                int cc = targetRange.Columns.Count;
                int rc = targetRange.Rows.Count;
                object? v = null;
                try
                {
                    v = targetRange.Formula;
                }
                catch (OutOfMemoryException ex)
                {
                    Logging.GetDefaultInstance().LogException("FormulaRemoval", "StripRangeInner", "targetRange.Formula returns OOM", ex);
                    return 0;
                }
                object[,] arry = null;
                // A single cell's Formula is a plain string, while a larger range gives a 1-based
                // object[rows, cols] array; the string is wrapped in a 0-based 1x1 array, which is
                // why the indexes are shifted back to 0 below.
                if (cc == 1 && rc == 1)
                {
                    arry = new object[1, 1] { { (string)v } };
                }
                else
                {
                    arry = (object[,])((object[,])v).Clone(); // Should be [rows,cols]
                }
                bool updated = false;
                for (int cols = 0; cols < cc; cols++)
                {
                    for (int rows = 0; rows < rc; rows++)
                    {
                        // A1-style address built from the range's top-left corner plus the current
                        // offsets; it is passed down through GenerateNewFormula.
                        string address = Utilities.GetExcelColumnName(c + cols) + (r + rows);
                        int a = (cols + 1);
                        int rr = rows + 1;
                        if (cc == 1 && rc == 1)
                        {
                            a = cols;
                            rr = rows;
                        }
                        string fstring = (string)arry[rr, a];
                        // Null entries are skipped, and only text starting with "=" is treated as
                        // a formula, since Formula returns constants without it.
                        if (fstring == null)
                        {
                        }
                        else
                        {

                            if (fstring.StartsWith("="))
                            {
                                fstring = fstring.Substring(1);
                                try
                                {
                                    // The text is parsed without its leading "=". Any failure,
                                    // including an Excel error value from evaluation, is logged
                                    // and leaves the cloned formula for this cell as it was.
                                    Expression exp = new Expression(fstring, null);
                                    int found = 0;
                                    string NewFormula = GenerateNewFormula(app, address, exp, ref found);
                                    count += found;

                                    // When the whole formula is one ELROBEX call, the cell gets
                                    // the bare result instead of a formula. Numeric text becomes a
                                    // double; a quoted string such as "a""b" becomes 'a"b, the
                                    // apostrophe making Excel keep it as text; anything else (TRUE
                                    // or FALSE) is written as is.
                                    if (exp.IsELROBEXFunction())
                                    {
                                        updated = true;
                                        if (Expression.IsNumeric(NewFormula))
                                        {
                                            arry[rr, a] = double.Parse(NewFormula, CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            if (NewFormula.StartsWith("\"") && NewFormula.EndsWith("\""))
                                            {
                                                arry[rr, a] = "'" + NewFormula.Substring(1, NewFormula.Length - 2).Replace("\"\"", "\"");
                                            }
                                            else
                                            {
                                                arry[rr, a] = NewFormula;
                                            }
                                        }
                                    }
                                    else
                                    {

                                        // Nested ELROBEX calls are replaced inside the rebuilt
                                        // formula; otherwise the original text is restored, so the
                                        // entry still equals the one in v and is not rewritten.
                                        if (exp.HasELROBEXFunction()) //if something was updated
                                        {
                                            updated = true;
                                            arry[rr, a] = "=" + NewFormula;
                                        }
                                        else //nothing changed?
                                        {
                                            arry[rr, a] = "=" + fstring;
                                        }

                                    }
                                }
                                catch (Exception ex)
                                {
                                    Logging.GetDefaultInstance().LogException("FormulaRemoval", "StripRangeInner", "Expression processing exception: '" + fstring, ex);
                                }
                            }
                        }

                    }
                }
                if (updated) // Only assign values back to the worksheet if a ELROBEX function was replaced
                {
                    if (cc == 1 && rc == 1)
                    {
                        targetRange.Formula = arry[0, 0];
                    }
                    else
                    {
                        // Compared against the uncloned array v; a numeric result stored as a
                        // double never equals its old formula string, so that cell is written.
                        object[,] formulas = (object[,])v;
                        for (int cols = 1; cols <= cc; cols++)
                        {
                            for (int rows = 1; rows <= rc; rows++)
                            {
                                if (!Equals(arry[rows, cols], formulas[rows, cols])) // Only the cells that changed, so that others are not typed again
                                {
                                    ((Excel.Range)targetRange[rows, cols]).Formula = arry[rows, cols];
                                }
                            }
                        }
                    }

                }

                return count;
            }


            /// <summary>
            /// Rebuilds the formula text of exp without the leading "=", raising count by one for
            /// each ELROBEX call evaluated.
            /// </summary>
            private static string GenerateNewFormula(Excel.Application app, string address, Expression exp, ref int count)
            {
                StringBuilder sb = new StringBuilder(1000);
                GenerateFormulaComponent(app, ref sb, address, exp, ref count);
                return sb.ToString();


            }
            /// <summary>
            /// Emits Excel formula text for exp into str, recursing into arguments so that ELROBEX
            /// calls at any depth are replaced by their evaluated results while functions, ranges,
            /// constants and operators are copied as text.
            /// </summary>
            private static void GenerateFormulaComponent(Excel.Application app, ref StringBuilder str, string address, Expression exp, ref int count)
            {
                var args = exp.GetArguments();
                if (exp.IsELROBEXFunction()) // Execute ELROBEX function and put result to string
                {
                    object result = 0.0;
                    string expression = exp.GetExpression();
                    // Application.Evaluate accepts formulas of at most 255 characters, so longer
                    // ones are evaluated through a temporary defined name.
                    if (expression.Length < 250)
                    {
                        result = app.Evaluate(expression);
                    }
                    else
                    {
                        result = EvaluateLongFormula(app, expression);
                    }
                    if (result is double)
                    {
                        // The round-trip "R" format with invariant culture lets double.Parse in
                        // StripRangeInner read back exactly the same value, e.g. 0.1 stays 0.1.
                        str.Append(((double)result).ToString("R", CultureInfo.InvariantCulture));
                    }
                    else if (result is bool)
                    {
                        str.Append((bool)result ? "TRUE" : "FALSE");
                    }
                    else if (result is int) // An Excel error value: the cell keeps its formula
                    {
                        throw new Exception("Evaluation gave Excel error " + result + ": " + expression);
                    }
                    else
                    {
                        // Any other result becomes a quoted string literal with inner quotes
                        // doubled; a null result gives "".
                        str.Append("\"" + (result + "").Replace("\"", "\"\"") + "\"");
                    }
                    count++;

                }
                else if (exp.IsFunction()) // Built-in excel function (arguments may be ELROBEX freepane functions)
                {
                    str.Append(exp.GetFunction());
                    str.Append("(");
                    for (int a = 0; a < args.Count(); a++)
                    {
                        if (a > 0) str.Append(",");
                        Expression sexp = args[a];
                        GenerateFormulaComponent(app, ref str, address, sexp, ref count);
                    }
                    str.Append(")");
                }
                else if (exp.IsRange())
                {
                    str.Append(exp.GetExpression());
                }
                else if (exp.GetArguments().Count == 1 && exp.GetOperators().Length == 0) // Just braces
                {
                    // One argument with no operators is a bracketed expression, and its inner
                    // argument is emitted through the same recursion.
                    Expression sexp = exp.GetArguments()[0];
                    GenerateFormulaComponent(app, ref str, address, sexp, ref count);
                }
                else if (exp.IsConstant())
                {
                    str.Append(exp.GetExpression());
                }
                else
                {
                    // Operator chain: the arguments are joined with one operator character between
                    // each pair, ops[a-1] placed before args[a]. The parser's ≥ and ≤ are turned
                    // back into >= and <=, e.g. arguments A1 and 5 with ops "≥" give A1>=5.
                    string ops = exp.GetOperators();
                    for (int a = 0; a < args.Count(); a++)
                    {
                        if (a > 0)
                        {
                            string s = ops[a - 1].ToString();
                            if (s.Equals("≥"))
                            {
                                s = ">=";
                            }
                            else if (s.Equals("≤"))
                            {
                                s = "<=";
                            }
                            str.Append(s);
                        }
                        Expression sexp = args[a];
                        GenerateFormulaComponent(app, ref str, address, sexp, ref count);
                    }
                }

            }

            /// <summary>
            /// Evaluates a formula too long for a direct Evaluate by defining it as a name in the
            /// active workbook and evaluating that name, which carries the current time to the
            /// second. The finally block deletes the name whenever it was added, so a failing
            /// Evaluate leaves no name behind; errors from that deletion are ignored.
            /// </summary>
            public static object EvaluateLongFormula(Excel.Application excelApp, string formula)
            {
                if (!formula.StartsWith("="))
                {
                    formula = "=" + formula;
                }
                string tempName = "Temp_" + DateTime.Now.ToString("yyyyMMddHHmmss");
                Excel.Workbook activeWorkbook = excelApp.ActiveWorkbook;
                bool nameAdded = false;
                try
                {
                    // Add the name
                    activeWorkbook.Names.Add(tempName,
                        formula,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing);
                    nameAdded = true;

                    // Evaluate
                    object result = excelApp.Evaluate(tempName);

                    // Cleanup
                    activeWorkbook.Names.Item(tempName).Delete();

                    return result;
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    // Ensure cleanup happens even if an error occurs
                    try
                    {
                        if (nameAdded)
                        {
                            activeWorkbook.Names.Item(tempName).Delete();
                        }
                    }
                    catch
                    {
                        // Ignore cleanup errors
                    }
                }
            }

        
    }
}
