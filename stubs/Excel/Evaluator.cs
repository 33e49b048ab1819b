// Stand-in for Excel's interop assembly, written for this project: the little of Excel's formula evaluation the add-in needs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Evaluates a formula made of: "strings", numbers, TRUE/FALSE, references (A1 or R1C1 with R[n]C[m], optionally
    /// Sheet1! or 'Sheet name'!, optionally :second corner), workbook names, calls of registered functions, &amp; joins and + sums.
    /// Anything else gives an Excel error value: #NAME? for an unknown function or name, #VALUE! otherwise.
    /// </summary>
    internal sealed class Evaluator
    {
        private const string CellPattern = @"R(?:\[-?\d+\]|\d+)?C(?:\[-?\d+\]|\d+)?|\$?[A-Z]{1,3}\$?\d+";
        private static readonly Regex reference = new Regex(
            @"\G(?:(?<sheet>'(?:[^']|'')+'|[A-Z_][A-Z0-9_.]*)!)?(?<a>" + CellPattern + @")(?::(?<b>" + CellPattern + @"))?(?![A-Z0-9_.(!\[])",
            RegexOptions.IgnoreCase);
        private static readonly Regex a1 = new Regex(@"^\$?([A-Z]{1,3})\$?(\d+)$", RegexOptions.IgnoreCase);
        private static readonly Regex r1c1 = new Regex(@"^R(\[-?\d+\]|\d+)?C(\[-?\d+\]|\d+)?$", RegexOptions.IgnoreCase);
        private static readonly Regex identifier = new Regex(@"\G[A-Z_\\][A-Z0-9_.]*", RegexOptions.IgnoreCase);
        private static readonly Regex number = new Regex(@"\G-?(?:\d+\.?\d*|\.\d+)(?:E[+-]?\d+)?", RegexOptions.IgnoreCase);
        private static readonly Regex literalOrR1C1 = new Regex(
            @"""(?:[^""]|"""")*""|'(?:[^']|'')*'|(?<![A-Z0-9_.$])R(?<r>\[-?\d+\]|\d+)?C(?<c>\[-?\d+\]|\d+)?(?![A-Z0-9_.(!\[])", RegexOptions.IgnoreCase);

        private readonly ApplicationClass app;
        private readonly WorksheetClass sheet;
        private readonly int baseRow, baseCol;
        private readonly string text;
        private int pos;
        private bool dry; // parse only: call no function

        private Evaluator(ApplicationClass app, string text, WorksheetClass sheet, int baseRow, int baseCol)
        {
            this.app = app;
            this.text = text;
            this.sheet = sheet;
            this.baseRow = baseRow;
            this.baseCol = baseCol;
        }

        private sealed class SyntaxError : Exception
        {
        }

        /// <summary>A bare reference gives a Range; anything else a value (string, double, bool or error).
        /// The whole formula is parsed before any function is called.</summary>
        public static object Run(ApplicationClass app, string formula, WorksheetClass sheet, int row, int col)
        {
            var body = (formula ?? "").Trim();
            if (body.StartsWith("=")) body = body.Substring(1);
            try
            {
                new Evaluator(app, body, sheet, row, col) { dry = true }.Formula();
                return new Evaluator(app, body, sheet, row, col).Formula();
            }
            catch (SyntaxError)
            {
                return Errors.Value;
            }
        }

        /// <summary>The formula with its R1C1 references in A1 text as seen from its cell, as Excel reads it back
        /// (R2C2 is $B$2, R[0]C1 is $A11 and R10C[0] is B$10 in B11); strings and quoted sheet names stay.</summary>
        public static string ToA1(string formula, int row, int col) => literalOrR1C1.Replace(formula, m =>
        {
            if (m.Value[0] == '"' || m.Value[0] == '\'') return m.Value;
            string rowPart = m.Groups["r"].Value, colPart = m.Groups["c"].Value;
            int r = Part(rowPart, row), c = Part(colPart, col);
            if (r < 1 || c < 1 || r > WorksheetClass.MaxRow || c > WorksheetClass.MaxCol) return "#REF!";
            string Anchor(string part) => part == "" || part[0] == '[' ? "" : "$";
            return Anchor(colPart) + CellRange.ColumnName(c) + Anchor(rowPart) + r;
        });

        private object Formula()
        {
            var result = Expression();
            Skip();
            if (pos < text.Length) throw new SyntaxError();
            return result;
        }

        /// <summary>operand ( &amp; operand )* or operand ( + operand )*</summary>
        private object Expression()
        {
            var first = Operand();
            Skip();
            if (Peek('+')) return Sum(first);
            if (!Peek('&')) return first;
            var joined = new StringBuilder();
            object error = Join(first, joined);
            while (Peek('&'))
            {
                pos++;
                var next = Operand();
                error ??= Join(next, joined);
                Skip();
            }
            return error ?? joined.ToString();
        }

        /// <summary>Numbers added up (an empty cell counts 0); an error operand gives that error, any other value #VALUE!.</summary>
        private object Sum(object value)
        {
            double sum = 0;
            object error = null;
            while (true)
            {
                if (value is CellRange range) value = range.SingleValue();
                // Text and TRUE/FALSE give #VALUE! in a sum here, whereas Excel adds numeric text
                // and counts TRUE as 1.
                if (value is double d) sum += d;
                else if (value != null) error ??= value is int ? value : Errors.Value;
                Skip();
                if (!Peek('+')) return error ?? sum;
                pos++;
                value = Operand();
            }
        }

        private static object Join(object value, StringBuilder joined)
        {
            if (value is CellRange range) value = range.SingleValue();
            if (value is int) return value;
            joined.Append(Cell.Text(value));
            return null;
        }

        private object Operand()
        {
            Skip();
            if (pos >= text.Length) throw new SyntaxError();
            if (text[pos] == '"') return StringLiteral();
            var m = number.Match(text, pos);
            if (m.Success)
            {
                pos += m.Length;
                return double.Parse(m.Value, NumberStyles.Float, CultureInfo.InvariantCulture);
            }
            m = reference.Match(text, pos);
            if (m.Success)
            {
                var target = Reference(m);
                if (target != null)
                {
                    pos += m.Length;
                    return target;
                }
            }
            m = identifier.Match(text, pos);
            if (!m.Success) throw new SyntaxError();
            pos += m.Length;
            Skip();
            if (Peek('(')) return Call(m.Value);
            if (m.Value.Equals("TRUE", StringComparison.OrdinalIgnoreCase)) return true;
            if (m.Value.Equals("FALSE", StringComparison.OrdinalIgnoreCase)) return false;
            if (dry) return null;
            string refersTo = null;
            if (sheet == null || !sheet.book.names.refersTo.TryGetValue(m.Value, out refersTo)) return Errors.Name;
            return refersTo.StartsWith("=") ? Run(app, refersTo, sheet, baseRow, baseCol) : refersTo;
        }

        private object StringLiteral()
        {
            var s = new StringBuilder();
            for (pos++; pos < text.Length; pos++)
            {
                if (text[pos] != '"') s.Append(text[pos]);
                else if (pos + 1 < text.Length && text[pos + 1] == '"') s.Append(text[++pos]);
                else
                {
                    pos++;
                    return s.ToString();
                }
            }
            throw new SyntaxError();
        }

        /// <summary>name( [arg] (, [arg])* ); an empty argument is passed as null.</summary>
        private object Call(string name)
        {
            var body = app.FindFunction(name);
            bool wasDry = dry;
            dry |= body == null;
            pos++;
            var args = new List<object>();
            Skip();
            if (Peek(')')) pos++;
            else
            {
                while (true)
                {
                    Skip();
                    args.Add(Peek(',') || Peek(')') ? null : Expression());
                    Skip();
                    if (Peek(','))
                    {
                        pos++;
                        continue;
                    }
                    if (!Peek(')')) throw new SyntaxError();
                    pos++;
                    break;
                }
            }
            dry = wasDry;
            if (dry) return null;
            if (body == null) return Errors.Name;
            var error = args.FirstOrDefault(a => a is int);
            if (error != null) return error;
            try
            {
                return Result(body(args.ToArray()));
            }
            catch (Exception)
            {
                return Errors.Value;
            }
        }

        /// <summary>What a function returns, as Excel holds it: numbers become double, nothing becomes 0.</summary>
        private static object Result(object value)
        {
            if (value == null) return 0.0;
            if (Cell.IsNumber(value)) return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            return value is string || value is bool || value is Range ? value : Errors.Value;
        }

        /// <summary>The range a matched reference means, #REF! if it points off the sheet or to no sheet,
        /// or null if an A1-looking word is not a cell (then it's a name).</summary>
        private object Reference(Match m)
        {
            if (!Corner(m.Groups["a"].Value, out int ra, out int ca)) return null;
            int rb = ra, cb = ca;
            if (m.Groups["b"].Success && !Corner(m.Groups["b"].Value, out rb, out cb)) return null;
            var target = sheet;
            if (m.Groups["sheet"].Success)
            {
                var name = m.Groups["sheet"].Value;
                if (name.StartsWith("'")) name = name.Substring(1, name.Length - 2).Replace("''", "'");
                target = sheet?.book.FindSheet(name);
            }
            if (target == null || Math.Min(ra, rb) < 1 || Math.Min(ca, cb) < 1 ||
                Math.Max(ra, rb) > WorksheetClass.MaxRow || Math.Max(ca, cb) > WorksheetClass.MaxCol) return Errors.Ref;
            return new CellRange(target, Math.Min(ra, rb), Math.Min(ca, cb), Math.Max(ra, rb), Math.Max(ca, cb));
        }

        private bool Corner(string s, out int row, out int col)
        {
            var m = r1c1.Match(s);
            if (m.Success)
            {
                row = Part(m.Groups[1].Value, baseRow);
                col = Part(m.Groups[2].Value, baseCol);
                return true;
            }
            m = a1.Match(s);
            col = 0;
            foreach (char ch in m.Groups[1].Value.ToUpperInvariant()) col = col * 26 + ch - 'A' + 1;
            return int.TryParse(m.Groups[2].Value, out row) && row >= 1 && row <= WorksheetClass.MaxRow && col <= WorksheetClass.MaxCol;
        }

        private static int Part(string s, int origin)
        {
            if (s == "") return origin;
            if (s[0] == '[') return origin + int.Parse(s.Substring(1, s.Length - 2), CultureInfo.InvariantCulture);
            return int.Parse(s, CultureInfo.InvariantCulture);
        }

        private void Skip()
        {
            while (pos < text.Length && text[pos] == ' ') pos++;
        }

        private bool Peek(char c) => pos < text.Length && text[pos] == c;
    }
}
