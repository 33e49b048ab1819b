/*
 * Parses a formula string into a tree of Expression nodes and turns that tree back into a string.
 * The constructor splits the text at top-level operators into child arguments. When there is no
 * such operator, it classifies the text as a number, quoted string, parenthesised group, range
 * reference, or function call whose arguments are split at commas, and it recurses for each child.
 * FindFirstFunctionOfTypes and HasELROBEXFunction walk the finished tree depth-first. Resolve
 * either joins '&'-linked children itself or passes the node's original text to Excel's Evaluate
 * through the add-in's application instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Excel = Microsoft.Office.Interop.Excel;

namespace DrateTra.Formula {
    /// <summary>
    /// One node of a parsed formula: an operator node holds N+1 arguments and N operator
    /// characters, while a node with IsConstant true holds a number, string, range, function call
    /// with its arguments, or a single parenthesised child.
    /// </summary>
    class Expression {

        /// <summary>
        /// Original text as passed in, before the &gt;= and &lt;= substitution; Resolve sends this
        /// to Excel, so Excel sees the untouched spelling.
        /// </summary>
        string expression;

        /// <summary>
        /// Enclosing node; every child built by this class receives the node that created it.
        /// </summary>
        Expression parent;

        /// <summary>
        /// Value Resolve returns for a leaf with no string, range or function, e.g. 12.5 for the
        /// text "12.5".
        /// </summary>
        double constNumber;
        /// <summary>
        /// True for every node that had no top-level operator, including function calls and
        /// parenthesised groups, not only literal values.
        /// </summary>
        bool constant = false;
        string constString = null;
        /// <summary>
        /// Set briefly during parsing and cleared again before the constructor returns, so it is
        /// null after construction.
        /// </summary>
        string constExpression = null;
        /// <summary>
        /// Lower-cased, trimmed name before the first '(' of a function call, e.g. "sum" for
        /// "SUM(A1,2)".
        /// </summary>
        string constFunction = null;
        /// <summary>
        /// Leaf text that is neither number, quoted string, group nor function call; Resolve sends
        /// such nodes to Excel.
        /// </summary>
        string constRange = null;

        /// <summary>
        /// One character per top-level split, in order: operators[k] sits between arguments[k] and
        /// arguments[k+1]; ≥ and ≤ stand for &gt;= and &lt;=.
        /// </summary>
        string operators = "";

        /// <summary>
        /// Children: operands of an operator node, the inner node of a parenthesised group, or a
        /// function's arguments.
        /// </summary>
        List<Expression> arguments = new List<Expression>();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="minicode">The expression to evaluate</param>
        /// <param name="parent">The parent expression if we encapsulated parentheses</param>
        public Expression(string minicode, Expression parent) {
            this.expression = minicode;
            this.parent = parent;
            // Blank or whitespace-only text becomes an empty-string constant, so the scan below
            // never runs on empty input.
            if (minicode.Trim() == "") {
                this.constant = true;
                this.constString = "";
            } else {
                // Collapsing the two-character comparisons into single characters lets the scanner
                // treat every operator as one char.
                if (minicode.Contains(">=")) {
                    minicode = minicode.Replace(">=", "≥");
                }

                if (minicode.Contains("<=")) {
                    minicode = minicode.Replace("<=", "≤");
                }

                // Scanner state: depth counts open '(' and '[' together, inSquare is toggled by
                // single quotes outside double-quoted text, and inString by double quotes; an
                // operator splits only when all three show top level.
                bool inSquare = false;
                bool inString = false;
                char chr = '\0';
                char depth = '\0';
                char currentParenthesis = '\0';
                int start = 0, end = 0, i = 0, line = 0;
                string lilCode = "";
                char[] chrs = minicode.ToCharArray();
                for (int pos = 0; pos < chrs.Length; pos++) {
                    end = pos;
                    chr = chrs[pos];
                    switch (chr) {
                        case '\n':
                            line++;
                            break;

                        case '%':
                        case '&':
                        case '*':
                        case '+':
                        case '-':
                        case '/':
                        case '<':
                        case '=':
                        case '>':
                        case '\\':
                        case '^':
                        case '|':
                        case '~':
                        case '\u2264':
                        case '\u2265':
                            if (depth == '\0' && !inSquare && !inString) {
                                lilCode = minicode.Substring(start, end - start);
                                // An empty left operand is allowed only for a sign: "-5" becomes
                                // arguments "0" and "5" with operator "-", while "*5" throws.
                                if (lilCode.Equals("")) {
                                    if (chr != '-' && chr != '+') {
                                        throw new Exception("Invalid argument before or after an operator \"" + chr.ToString() + "\".");
                                    }

                                    lilCode = "0";
                                }

                                // The operand is parsed recursively before its operator is
                                // recorded, keeping the arguments/operators alignment.
                                arguments.Add(new Expression(lilCode, this));
                                if (operators == null) {
                                    operators = "";
                                }

                                this.operators += minicode.Substring(pos, 1);
                                start = pos + 1;
                                line = 0;
                            }
                            break;

                        case ')':
                            depth--;
                            currentParenthesis--;
                            break;

                        case '(':
                            depth++;
                            currentParenthesis++;
                            break;

                        case ']':
                            depth--;
                            break;

                        case '[':
                            depth++;
                            break;
                        case '\'':
                            if (!inString) {
                                inSquare = !inSquare;
                            }
                            break;
                        case '"':
                            inString = !inString;
                            break;
                    }
                }
                // After at least one split, the text after the last operator becomes the final
                // operand; "1+2" yields arguments "1", "2" and operators "+".
                if (operators != null && arguments.Count > 0) {
                    lilCode = minicode.Substring(start, end + 1 - start);
                    arguments.Add(new Expression(lilCode, this));
                } else {
                    // No top-level operator: start is still 0 here, so span is the whole trimmed
                    // text, which is then classified as one kind of leaf.
                    string span = "";
                    if (i < minicode.Length) {
                        span = minicode.Substring(start, end + 1).Trim();
                    }
                    
                    if (span.Trim() == "") {
                        this.constNumber = 0;
                    } else if (span.IndexOf("(") == -1 && span.IndexOf("[") == -1 && span.IndexOf("'") == -1 && span.IndexOf("\"") == -1) {
                        if (Expression.IsNumeric(span) == false || !double.TryParse(span, NumberStyles.Float, CultureInfo.InvariantCulture, out this.constNumber))
                            constRange = span;
                    } else if (span.StartsWith("(") && span.EndsWith(")")) {
                        this.constExpression = span.Substring(1, span.Length - 2);
                        this.arguments.Add(new Expression(this.constExpression, this));
                        this.constExpression = null;
                    } else if ((span.StartsWith("'") && span.EndsWith("'")) || (span.StartsWith("\"") && span.EndsWith("\""))) {
                        this.constString = span.Substring(1, span.Length - 2);
                    } else if (span.IndexOf("(") != -1 && span.EndsWith(")")) {
                        this.constExpression = span.Substring(0, span.Length - 1);
                        span = this.constExpression.Substring( this.constExpression.IndexOf("(") + 1, this.constExpression.Length - 1 - this.constExpression.IndexOf("(") );
                        // The name must be set before functionArgumentsToExpressions runs, because
                        // that method reads constFunction.Length.
                        this.constFunction = this.constExpression.Substring(0, this.constExpression.IndexOf("(")).ToLower().Trim();
                        this.constExpression = null;
                        // This replaces the argument list rather than appending to it.
                        this.arguments = this.functionArgumentsToExpressions(span);
                    } else {
                        constRange = span;
                    }

                    this.constant = true;
                }
            }
        }

        /// <summary>
        /// Recursive function to find a ELROBEX function call
        /// </summary>
        /// <returns>Search result</returns>
        public Expression FindFirstFunctionOfTypes(string[] functions) {
            // Pre-order search: this node's name is compared case-insensitively first, then each
            // child in order, so the leftmost, outermost match wins; null if none. A leading '@'
            // is not stripped here as it is in IsELROBEXFunction.
            if (this.constFunction != null) {
                for (int i = 0; i < functions.Length; i++) {
                    if (this.constFunction.ToLower().Equals(functions[i].ToLower())) {
                        return this;
                    }
                }
            }
            for (int i = 0; i < this.arguments.Count; i++) {
                Expression result = this.arguments[i].FindFirstFunctionOfTypes(functions);
                if (result != null) {
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the operators found between the arguments of this expression
        /// </summary>
        /// <returns>The operators in the order they appear</returns>
        internal string GetOperators() {
            return this.operators;
        }

        /// <summary>
        /// Gets the expression which can differ from Resolve() output.
        /// </summary>
        /// <returns>The encapsulated expression.</returns>
        internal string GetExpression() {
            return this.expression;
        }

        /// <summary>
        /// True when every character is a digit, '%', '$', '.', ',' or '-'; an empty string returns
        /// true since no character fails. Only characters are checked, not their order, so the
        /// constructor pairs this with TryParse.
        /// </summary>
        public static bool IsNumeric(string s) {
            bool result = true;
            char[] chrs = s.ToCharArray();
            foreach (char chr in chrs) {
                result = result &&
                        (char.IsDigit(chr) ||
                        chr == '%' ||
                        chr == '$' ||
                        chr == '.' ||
                        chr == ',' ||
                        chr == '-');
            }
            return result;
        }

        /// <summary>
        /// Determines if the expression is a range
        /// </summary>
        /// <param name="expr">The expression</param>
        /// <returns>True if it is a range</returns>
        private bool IsRange(string expr) {
            expr = expr.Replace("$", "").ToUpper();
            char[] chrs = expr.ToCharArray();
            if (chrs[0] >= 'X' && chrs[0] < 'p') {
                if (chrs[chrs.Length - 1] >= 0x1E && chrs[chrs.Length - 1] <= '\'') {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Converts a function call into arguments on this expression  
        /// </summary>
        /// <param name="minicode">The function call</param>
        /// <returns>A list of Expressions holding the function arguments</returns>
        private List<Expression> functionArgumentsToExpressions(string minicode) {
            // Uses the same quote and bracket tracking as the constructor but splits only on
            // top-level commas, so "a,(b,c),'x,y'" yields three arguments.
            List<Expression> result = new List<Expression>();
            
            bool inSquare = false;
            bool inString = false;
            char c = '\0';
            char depth = '\0';
            char currentParenthesis = '\0';
            int start = 0, i = 0, end = 0, line = 0;
            string lilCode = "";
            char[] chrs = minicode.ToCharArray();
            for (int pos = 0; pos < chrs.Length; pos++) {
                
                end = pos;
                c = chrs[pos];
                switch (c) {
                    case '\n':
                        line++;
                        break;

                    case ',':
                        // Each piece keeps its surrounding spaces; the child constructor trims
                        // before classifying.
                        if (depth == '\0' && !inSquare && !inString) {
                            i = this.constFunction.Length + start  + 1;
                            lilCode = minicode.Substring(start, end - start);
                            result.Add(new Expression(lilCode, this));
                            start = pos + 1;
                            line = 0;
                        }
                        break;

                    case ')':
                        depth--;
                        currentParenthesis--;
                        break;

                    case '(':
                        depth++;
                        currentParenthesis++;
                        break;

                    case ']':
                        depth--;
                        break;
                    case '[':
                        depth++;
                        break;
                    case '\'':
                        if (!inString) {
                            inSquare = !inSquare;
                        }
                        break;
                    case '"':
                        inString = !inString;
                        break;
                }
            }

            // The last piece is added unless the list is empty, so "f()" has no arguments while
            // "f(a,)" ends with an empty-string constant.
            if(!minicode.Equals("")) {
                lilCode = minicode.Substring(start, end + 1 - start);
                i = this.constFunction.Length + start + 1;
                result.Add(new Expression(lilCode, this));
            }

            return result;
        }

        /// <summary>
        /// Returns whether this expression is a range to be resolved
        /// </summary>
        /// <returns>True or False</returns>
        internal bool IsRange() {
            return this.constRange != null;
        }

        /// <summary>
        /// Returns if this expression is not really an expression but a number, string, or range
        /// </summary>
        /// <returns>True if it is a constant value</returns>
        internal bool IsConstant() {
            return this.constant;
        }

        /// <summary>
        /// If IsRange returns true, then the Range could be passed to the cube functions
        /// </summary>
        /// <returns>Range as a string</returns>
        internal string GetRange() {
            return this.constRange;
        }

        /// <summary>
        /// Creates a string out of an Expression by resolving all underlying properties and functions
        /// </summary>
        /// <returns>It's value in a forumula</returns>
        internal string Resolve() {
            // String constants return their text directly, with no call to Excel.
            if (this.constString != null) {
                return this.constString;
            } else {
                // A node with a function, range or any operator other than '&' is handed whole to
                // Excel: a Range result yields its Value, a double or bool becomes text, and any
                // exception, including a failed string cast of another result type, becomes
                // "*IN_ERROR".
                if (this.constFunction != null || this.constRange != null || this.constExpression != null || this.operators.Replace("&", "") != "") {
                    Excel._Application excel = null;
                    try {
                        excel = AddinModule.CurrentInstance.ExcelApp;

                        object result = excel.Evaluate(this.expression);

                        if (result is Excel.Range) {
                            Excel.Range range = (Excel.Range)result;
                            return range.Value + "";
                        } else {
                            return result is double || result is bool ? result + "" : (string)result;
                        }

                    } catch (Exception) {
                        return "*IN_ERROR";
                    }
                } else {
                    // A numeric leaf returns constNumber formatted by the default double-to-string
                    // conversion of the current culture.
                    if (this.arguments.Count == 0) {
                        return this.constNumber + "";
                    }
                    // Only '&' operators reach here, so the children's resolved texts are joined
                    // in order: "'a'&'b'" gives "ab". For "(1+2)" the outer node has no operator
                    // and returns its child's result, which Excel computes as "3".
                    List<string> resultSet = new List<string>();
                    for (int i = 0; i < arguments.Count; i++) {
                        resultSet.Add(arguments[i].Resolve());
                    }

                    string result = resultSet[0];
                    for (int i = 1; i < resultSet.Count; i++) {
                        if (this.operators[i - 1] == '&') {
                            result += resultSet[i];
                        }
                    }
                    return result;
                }
            }
        }

        /// <summary>
        /// The Expression is a function
        /// </summary>
        /// <returns>Test if it is a function</returns>
        internal bool IsFunction() {
            return this.constFunction != null;
        }

        /// <summary>
        /// The Expression might contain a call to a ELROBEX function
        /// </summary>
        /// <returns>Test if it likely has a elrobex function call in it</returns>
        internal bool HasELROBEXFunction() {
            // Depth-first: true as soon as this node or any descendant calls one of the names
            // listed in IsELROBEXFunction.
            if (IsELROBEXFunction()) {
                return true;
            }
            for (int i = 0; i < arguments.Count; i++) {
                if (arguments[i].HasELROBEXFunction()) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Tests for the different functions
        /// </summary>
        /// <returns>True if this expression calls a ELROBEX function</returns>
        internal bool IsELROBEXFunction() {
            if (this.constFunction == null) {
                return false;
            }
            // A single leading '@' is dropped before comparing, so "@cubeget(...)" counts like
            // "cubeget(...)"; the name is then matched against twelve fixed names.
            string function = constFunction.ToLower();
            if (function.StartsWith("@")) {
                function = function.Substring(1);
            }
            if (function.Equals("cubeget")
                || function.Equals("cubesend")
                || function.Equals("variableget")
                || function.Equals("selectionset")
                || function.Equals("aliasget")
                || function.Equals("cubegetfirst")
                || function.Equals("childcount")
                || function.Equals("childget")
                || function.Equals("parentcount")
                || function.Equals("parentget")
                || function.Equals("elrobexlogfile")
                || function.Equals("elrobexcachecellscount")) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets the function
        /// </summary>
        internal string GetFunction() {
            return this.constFunction;
        }

        /// <summary>
        /// Gets the arguments
        /// </summary>
        internal List<Expression> GetArguments() {
            // Returns the node's own list, not a copy, so changes made by a caller alter this
            // tree.
            return this.arguments;
        }
    }
}
