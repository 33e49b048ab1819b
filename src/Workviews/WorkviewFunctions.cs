/*
 * Keeps a shared list of formula functions, each pairing a call signature with help text, and
 * fills it either from an API response or from a built-in JSON catalogue. LoadFromTask empties the
 * list first, then takes one of two paths. If the response or its content or groups are missing,
 * it swaps in the list parsed from WorkviewFunctionsJSON. Otherwise it walks every group and
 * function in order, builds a "NAME(Arg1, Arg2)" signature and a multi-line description, and
 * appends one entry per function. Both paths produce entries in the same text layout, so readers
 * of Functions can treat them alike.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DrateTra.Workviews
{
    /// <summary>
    /// Static holder, so one Functions list and one Loaded flag are shared by every caller in the
    /// process. Each LoadFromTask call rebuilds that shared state rather than returning a new
    /// result.
    /// </summary>
    public static class WorkviewFunctions
    {
        /// <summary>
        /// One catalogue entry. Its property names match the keys in WorkviewFunctionsJSON, which
        /// lets Newtonsoft.Json fill instances directly from that text on the fallback path.
        /// </summary>
        [Serializable]
        public class WorkviewFunction
        {
            /// <summary>
            /// Call signature text: the function name, then the argument names with spaces removed,
            /// comma-separated inside parentheses, e.g. "ROUND(NumbertoRound, DecimalPlaces)"; a
            /// function with no arguments gives "NAME()".
            /// </summary>
            public string Function { get; set; }
            /// <summary>
            /// Help text: the function's own description first, then one "\n"-separated line per
            /// argument in the form "Arg - text", with " (optional)" added for non-mandatory
            /// arguments on the API path.
            /// </summary>
            public string Description { get; set; }
        }

        /// <summary>
        /// Public mutable field holding the current catalogue. LoadFromTask either clears and
        /// refills this same instance (API path) or assigns a different instance (fallback path),
        /// so code that kept an earlier reference may not see fallback entries.
        /// </summary>
        public static List<WorkviewFunction> Functions = new List<WorkviewFunction>();

        /// <summary>
        /// Public static flag that LoadFromTask sets to false at the start of each load.
        /// </summary>
        public static bool Loaded = false;

        /// <summary>
        /// Rebuilds Functions from a formula listing. Groups are flattened: entries keep group
        /// order, then function order within each group, and group identity is not recorded. A null
        /// formula, null Content or null Groups selects the built-in catalogue instead.
        /// </summary>
        public static void LoadFromTask(Elrobex.API.Responses.Functions.List.Formula formula)
        {
            // Emptying the list before either path means repeated loads replace entries rather
            // than accumulating duplicates of the same functions.
            Functions.Clear();
            // Reset at the start so the flag reads false from the beginning of every rebuild.
            Loaded = false;

            // Each level is checked before the loop dereferences it; any one being null sends the
            // call to the fallback. A non-null but empty Groups collection does not match here, so
            // the loop runs zero times and Functions is left empty rather than filled from the
            // catalogue.
            if (formula == null || formula.Content == null || formula.Content.Groups == null)
            {
                // Parses the embedded JSON array into a new list and assigns it over the
                // just-cleared one, so after this call Functions holds the built-in entries
                // exactly as written in WorkviewFunctionsJSON, with no " (optional)" markers or
                // space stripping applied.
                Functions = Newtonsoft.Json.JsonConvert.DeserializeObject<List<WorkviewFunction>>(WorkviewFunctionsJSON);
                // Returning here keeps the loop below from running against the null content that
                // triggered the fallback.
                return;
            }

            // Description builder, created once and reused for every function; it is cleared at
            // the top of each iteration so text from one function never carries into the next.
            StringBuilder desc = new StringBuilder();
            // Signature builder, reused across iterations in the same way as desc.
            StringBuilder func = new StringBuilder();

            // Outer walk over groups; only the functions inside each group contribute entries.
            foreach (Elrobex.API.Responses.Functions.List.FormulaGroup group in formula.Content.Groups)
            {
                // Each function yields exactly one WorkviewFunction, whether or not it has
                // arguments.
                foreach (Elrobex.API.Responses.Functions.List.FormulaFunction function in group.Functions)
                {
                    // Both builders must be cleared here because they outlive a single iteration;
                    // without this, every signature would begin with the previous function's text.
                    desc.Clear();
                    // Same reset for the signature text.
                    func.Clear();

                    // Opens the signature; the matching ")" is added after the argument loop so
                    // both the no-argument and the with-argument cases close the same way.
                    func.Append(function.Name).Append("(");
                    // The function's own description is the first line of the help text; argument
                    // lines are appended after it with a leading "\n". StringBuilder.Append with a
                    // null string adds nothing, so a missing description leaves the argument lines
                    // starting the text with "\n".
                    desc.Append(function.Description);

                    // A null or empty Arguments array skips the loop entirely, leaving the
                    // signature as "NAME(" (closed below to "NAME()") and the description as the
                    // bare function text.
                    if (function.Arguments != null && function.Arguments.Length > 0)
                    {
                        // Position counter whose only job here is to tell the first argument from
                        // the rest, so that separators go between names and never before the first
                        // one.
                        int ifunc = 0;
                        // Arguments are written in array order, and the same order is used in both
                        // the signature and the description lines, keeping the two in step.
                        foreach (Elrobex.API.Responses.Functions.List.FormulaArgument argument in function.Arguments)
                        {
                            // Spaces are removed so each argument reads as one token in the
                            // signature, e.g. "Number to Round" becomes "NumbertoRound". The
                            // stripped form is used in the description line as well, so both
                            // places show the same name.
                            string parm = argument.Name.Replace(" ", "");
                            // First argument appends directly after "("; later ones get ", "
                            // first. With arguments A, B, C the signature grows "NAME(A", "NAME(A,
                            // B", "NAME(A, B, C" and is closed below.
                            if (ifunc == 0) func.Append(parm);
                            else func.Append(", ").Append(parm);

                            // Adds one help line per argument in the form "\nName - Description",
                            // matching the layout used by the embedded JSON entries.
                            desc.Append("\n").Append(parm).Append(" - ").Append(argument.Description);

                            // Only non-mandatory arguments get the marker. For example, a
                            // mandatory "Number to Round" and an optional "Decimal Places" give
                            // "...\nNumbertoRound - text\nDecimalPlaces - text (optional)".
                            if (!argument.Mandatory) desc.Append(" (optional)");

                            // Advancing after the first pass makes every later argument take the
                            // ", " branch above.
                            ifunc++;
                        }
                    }

                    // Closes the signature for every function, including ones with no arguments,
                    // which end up as "NAME()".
                    func.Append(")");
                    // The builders' current text is copied into new strings here, so clearing the
                    // builders on the next iteration does not alter entries already added to
                    // Functions.
                    Functions.Add(new WorkviewFunction() { Function = func.ToString(), Description = desc.ToString() });
                }
            }
        }

        /// <summary>
        /// Built-in catalogue read only on the fallback path of LoadFromTask. It is a JSON array of
        /// objects with "Function" and "Description" keys, written with doubled quotes for the
        /// verbatim string literal, and each description uses "\n" to separate the summary from
        /// per-argument lines, the same shape the API path builds. As a public static non-readonly
        /// field it can be reassigned, and the next fallback load will parse whatever text it then
        /// holds.
        /// </summary>
        public static string WorkviewFunctionsJSON = @"[
  {
    ""Function"": ""ABS(InputNumber)"",
    ""Description"": ""Returns the absolute value of a numeric argument. If the argument is not negative, the argument is returned unchanged. If the argument is negative, the negation of the argument is returned.\nInputNumber - The number to be processed""
  },
  {
    ""Function"": ""ACOS(InputNumber)"",
    ""Description"": ""Returns the arccosine of a number.\nInputNumber - The number to be processed""
  },
  {
    ""Function"": ""ALIAS(Dimension, Alias, Element)"",
    ""Description"": ""Returns the element for the specified dimension for the cell bring calculated\nDimension - The name of the dimension\nAlias - The name of the alias\nElement - The name of the element""
  },
  {
    ""Function"": ""AND(ConditionA, ConditionB, ConditionN, ...)"",
    ""Description"": ""Only if all conditions equate to true (1) then the AND function returns true (1) otherwise it returns false (0)\nConditionA - Condition to be evaluated\nConditionB - Condition to be evaluated\nConditionN - Condition to be evaluated""
  },
  {
    ""Function"": ""ASIN(InputNumber)"",
    ""Description"": ""Returns the arcsine of a number.\nInputNumber - The number to be processed""
  },
  {
    ""Function"": ""ATAN(InputNumber)"",
    ""Description"": ""Returns the arctangent of a number.\nInputNumber - The number to be processed""
  },
  {
    ""Function"": ""AVERAGE(InputA, InputB, InputN, ...)"",
    ""Description"": ""Returns the average value from a range of inputs\nInputA - Input to be evaluated\nInputB - Input to be evaluated\nInputN - Input to be evaluated""
  },
  {
    ""Function"": ""AVERAGENOZEROS(InputA, InputB, InputN, ...)"",
    ""Description"": ""Returns the average value from a range of inputs\nInputA - Input to be evaluated\nInputB - Input to be evaluated\nInputN - Input to be evaluated""
  },
  {
    ""Function"": ""CEIL(Number)"",
    ""Description"": ""Returns the smallest (closest to negative infinity) numeric value that is greater than or equal to the argument and has no decimal places\nNumber - The number to be processed""
  },
  {
    ""Function"": ""CHILD(Dimension, Hierarchy, Parent, ChildIndex)"",
    ""Description"": ""Returns the name of the child element within a specific parent element within a specified dimension hierarchy\nDimension - The name of the dimension\nHierarchy - The name of the hierarchy\nParent - The name of the parent element\nChildIndex - The index (number) of the child to return""
  },
  {
    ""Function"": ""CHILDCOUNT(Dimension, Hierarchy, Parent)"",
    ""Description"": ""Returns the number of children within a specific parent element within a specified dimension hierarchy\nDimension - The name of the dimension\nHierarchy - The name of the hierarchy\nParent - The name of the parent element""
  },
  {
    ""Function"": ""CHILDPOSITION(Dimension, Hierarchy, Parent, Child)"",
    ""Description"": ""Returns the position of the child element within a specific parent element within a specified dimension hierarchy\nDimension - The name of the dimension\nHierarchy - The name of the hierarchy\nParent - The name of the parent element\nChild - The name of the chil element""
  },
  {
    ""Function"": ""COLORLERP(InputNumber, ColorA, ColorB)"",
    ""Description"": ""Returns a Linear Interpolation between two colors by a fraction.\nInputNumber - The number to be processed\nColorA - The first color\nColorB - The second color""
  },
  {
    ""Function"": ""CONSOLIDATEAVERAGE(DimName)"",
    ""Description"": ""CONSOLIDATEAVERAGE will return the average of all child values for a given consolidation intersection. This function only works at a consolidated level.\nDimName - The dimension used to average children.""
  },
  {
    ""Function"": ""CONSOLIDATEAVERAGENOZEROS(DimName)"",
    ""Description"": ""CONSOLIDATEAVERAGE will return the average of all child values for a given consolidation intersection. This function only works at a consolidated level.\nDimName - The dimension used to average children.""
  },
  {
    ""Function"": ""CONTAINS(Haystack, Needle)"",
    ""Description"": ""Returns 1 if the haystack contains the needle. This function is case sensitive.\nHaystack - The string input (the haystack)\nNeedle - The string to be found (the needle)""
  },
  {
    ""Function"": ""COS(InputNumber)"",
    ""Description"": ""Returns the cosine of a number.\nInputNumber - The number to be processed""
  },
  {
    ""Function"": ""COSH(InputNumber)"",
    ""Description"": ""Returns the hyperbolic cosine of a value.\nInputNumber - The number to be processed""
  },
  {
    ""Function"": ""COUNTSTATICVALUES(CubeName, RelativeLocation) "",
    ""Description"": ""Returns true if the cell being calculated has a non-formula driven, non-zero value.\nCubeName - The cube to source information from\nRelativeLocation - The relative location in the target cube. The relative location needs to specify each of the elements of dimensions which exist in the source cube which do not exist in the destination cube""
  },
  {
    ""Function"": ""ELEMENT(Dimension)"",
    ""Description"": ""Returns the element for the specified dimension for the cell bring calculated\nDimension - The name of the dimension""
  },
  {
    ""Function"": ""ELEMENTBYPOSITION(Dimension, Hierarchy, Position)"",
    ""Description"": ""Returns the name of the element at a specified index (numeric position) in a specified dimension hierarchy\nDimension - The name of the dimension\nHierarchy - The name of the hierarchy\nPosition - The position to return""
  },
  {
    ""Function"": ""ELEMENTEXISTS(Dimension, Element)"",
    ""Description"": ""Returns 1 if the element exists in the specified dimension or 0.\nDimension - The name of the dimension\nElement - The name of the element""
  },
  {
    ""Function"": ""ELEMENTHASANCESTOR(Dimension, Ancestortocheck)"",
    ""Description"": ""Returns true (1) if the element from the specified dimension for the cell being evaluated is a descendant of the specified potential ancestor\nDimension - The name of the dimension\nAncestortocheck - The name of the potential anccestor""
  },
  {
    ""Function"": ""ELEMENTTYPE(Dimension)"",
    ""Description"": ""Returns S or N based on the element for the specified dimension for the cell bring calculated\nDimension - The name of the dimension""
  },
  {
    ""Function"": ""EXP(InputNumber)"",
    ""Description"": ""Returns Euler's number e raised to the power of a double value.\nInputNumber - The number to be processed""
  },
  {
    ""Function"": ""FIELD(FieldName)"",
    ""Description"": ""Returns the value of a field within the same record. This function is only available in process calculated fields.\nFieldName - The name of the field""
  },
  {
    ""Function"": ""FIRSTDESCENDANTVALUE(DimName)"",
    ""Description"": ""FIRSTDESCENDANTVALUE will return the first child value for a given consolidation intersection. This function only works at a consolidated level.\nDimName - The dimension used to identify the first descendant value.""
  },
  {
    ""Function"": ""FIRSTPOPULATEDDESCENDANTVALUE(DimName)"",
    ""Description"": ""FIRSTPOPULATEDDESCENDANTVALUE will return the first child with a value for a given consolidation intersection. This function only works at a consolidated level.\nDimName - The dimension used to identify the first descendant value.""
  },
  {
    ""Function"": ""FLOOR(Number)"",
    ""Description"": ""Returns the largest (closest to positive infinity) numeric value that is less than or equal to the argument and has no decimal places\nNumber - The number to be processed""
  },
  {
    ""Function"": ""FV(rate, nper, c, pv, type)"",
    ""Description"": ""Desccription\nrate -\nnper -\nc -\npv -\ntype -""
  },
  {
    ""Function"": ""HASSTATICVALUE()"",
    ""Description"": ""Returns true if the cell being calculated has a non-formula driven, non-zero value.""
  },
  {
    ""Function"": ""IF(Condition, ResultifTrue, ResultifFalse)"",
    ""Description"": ""Returns 1 if the cell being calculated has no elements which have children.\nCondition - Condition to be evaluated\nResultifTrue - Result if the condition evaluates to  1\nResultifFalse - Result if the condition evaluates to anything other than 1""
  },
  {
    ""Function"": ""INT(InputNumber)"",
    ""Description"": ""Rounds the given number to a given number of decimal places. An Alias for the FLOOR function\nInputNumber - The number to be processed""
  },
  {
    ""Function"": ""IPMT(rate, per, nper, pv, fv, type)"",
    ""Description"": ""Returns the interest payment for a given period for an investment based on periodic, constant payments and a constant interest rate.\nrate - The interest rate per period.\nper - Specifies the period\nnper - Total number of payment periods in an annuity.\npv - The present value, or the lump-sum amount that a series of future payments is worth right now. If pv is omitted, it is assumed to be 0 (zero), and you must include the pmt argument.\nfv - The future value of an investment\ntype - The number 0 or 1 and indicates when payments are due. If type is omitted, it is assumed to be 0.""
  },
  {
    ""Function"": ""ISLEAF(Cube)"",
    ""Description"": ""Returns true if the cell being calculated does not have any elements with children\nCube - The name of the cube (optional)""
  },
  {
    ""Function"": ""ISLEVELZERO(Dimension)"",
    ""Description"": ""Returns true if the element of the specified dimension for the cell being evaluated has no children\nDimension - The name of the dimension""
  },
  {
    ""Function"": ""LASTDESCENDANTVALUE(DimName)"",
    ""Description"": ""LASTDESCENDANTVALUE will return the first child value for a given consolidation intersection. This function only works at a consolidated level.\nDimName - The dimension used to identify the last descendant value.""
  },
  {
    ""Function"": ""LASTPOPULATEDDESCENDANTVALUE(DimName)"",
    ""Description"": ""LASTPOPULATEDDESCENDANTVALUE will return the first child with a value for a given consolidation intersection. This function only works at a consolidated level.\nDimName - The dimension used to identify the last descendant value.""
  },
  {
    ""Function"": ""LEFT(InputString, Length)"",
    ""Description"": ""Returns a portion of the input string for an input number of characters starting from the left\nInputString - The string input\nLength - The number of characters to keep""
  },
  {
    ""Function"": ""LEN(InputString)"",
    ""Description"": ""Returns the length of the input string\nInputString - The string input""
  },
  {
    ""Function"": ""LEVELSBETWEEN(Dimension, Ancestor, Descendant)"",
    ""Description"": ""Returns the number of steps from the Ancestor specified to the Descendant specified\nDimension -\nAncestor -\nDescendant -""
  },
  {
    ""Function"": ""LINK(CubeName, RelativeLocation)"",
    ""Description"": ""This function is used to link cubes. For example this function would be used in a Profit and Loss model to bring the Operating Expenditure from other cubes such as Travel, Salary and Wages, Capital Expenditure and Sales or Revenue Planning\nCubeName - The cube to source information from\nRelativeLocation - The relative location in the target cube. The relative location needs to specify each of the elements of dimensions which exist in the source cube which do not exist in the destination cube""
  },
  {
    ""Function"": ""LINKBY(CubeName, RelativeLocation, RelativeValueLocation, RelativeValueLocationSecond, RelativeValueLocationThird) "",
    ""Description"": ""This function is similar to the LINK function but also uses the value of a cell within the formula cube to further modify the location in the target cube. For example this function would be used in a Travel model to bring the Flight Costs from a rates cube, based on the destination which has been set in a relative cell\nCubeName - The cube to source information from\nRelativeLocation - The relative location in the source cube. The relative location needs to specify each of the elements of dimensions which exist in the source cube which do not exist in the destination cube\n{reference or mapping} RelativeValueLocation - A mapping or relative location from this (target) cube which will be evaluated and used as part of the location reference in the target cube\n{reference or mapping} RelativeValueLocationSecond - Another mapping or relative location from this (target) cube which will be evaluated and used as part of the location reference in the target cube\n{reference or mapping} RelativeValueLocationThird - Another mapping or relative location from this (target) cube which will be evaluated and used as part of the location reference in the target cube""
  },
  {
    ""Function"": ""LINKBYSOURCE(CubeName, RelativeLocation, RelativeValueLocation, RelativeValueLocationSecond, RelativeValueLocationThird) "",
    ""Description"": ""This function is similar to the LINK function but also uses the value of a cell within the formula cube to further modify the location in the target cube. For example this function would be used in a Travel model to bring the Flight Costs from a rates cube, based on the destination which has been set in a relative cell\nCubeName - The cube to source information from\nRelativeLocation - The relative location in the source cube. The relative location needs to specify each of the elements of dimensions which exist in the source cube which do not exist in the destination cube\nRelativeValueLocation - The relative location in the source cube which will be evaluated and used as part of the location reference in the target cube\nRelativeValueLocationSecond - Another relative location in the source cube which will be evaluated and used as part of the location reference in the target cube\nRelativeValueLocationThird - Another relative location in the source cube which will be evaluated and used as part of the location reference in the target cube""
  },
  {
    ""Function"": ""LINKDIM(DimName, RelativeLocation)"",
    ""Description"": ""This function is used with LINKDIM to ensure accurate calculation of LINKS. Provide this function with the name of the dimension which is being referenced and the relative location.\nDimName - The dimension which the reference is providing.\nRelativeLocation - The relative location in the source cube which will be evaluated and used as part of the location reference in the target cube""
  },
  {
    ""Function"": ""LOG(InputNumber)"",
    ""Description"": ""Returns the natural logarithm (base e) of a numeric value.\nInputNumber - The number to be processed""
  },
  {
    ""Function"": ""LOWER(InputString)"",
    ""Description"": ""Returns the input string converted to lowercase\nInputString - The string to be converted to lowercase""
  },
  {
    ""Function"": ""MAPPEDELEMENT(Mapping, Dimension, Direction)"",
    ""Description"": ""Returns the element for the specified dimension within a mapping entry.\nMapping - The name of the mapping\nDimension - The name of the dimension for which an element will be returned.\nDirection - The direction \""LR\"" or \""RL\"".""
  },
  {
    ""Function"": ""MAPPING(MappingName, MappingDirection):mapping;"",
    ""Description"": ""Processes the mapping in the specified direction. This function uses the cell intersection elements as parameters for the mapping process.\nMappingName - The number to be processed\nMappingDirection - Either \""LR\"" (Left to Right) or \""RL\"" (Right to Left)""
  },
  {
    ""Function"": ""MAX(InputA, InputB, InputN, InputN, InputN, InputN, InputN, InputN, InputN, InputN, InputN, InputN, InputN, InputN, InputN, InputN, InputN, InputN, InputN, InputN, InputN, InputN, InputN, InputN, InputN, InputN)"",
    ""Description"": ""Returns the maximum value from a range of inputs\nInputA - Input to be evaluated\nInputB - Input to be evaluated\nInputN - Input to be evaluated\nInputN - Input to be evaluated\nInputN - Input to be evaluated\nInputN - Input to be evaluated\nInputN - Input to be evaluated\nInputN - Input to be evaluated\nInputN - Input to be evaluated\nInputN - Input to be evaluated\nInputN - Input to be evaluated\nInputN - Input to be evaluated\nInputN - Input to be evaluated\nInputN - Input to be evaluated\nInputN - Input to be evaluated\nInputN - Input to be evaluated\nInputN - Input to be evaluated\nInputN - Input to be evaluated\nInputN - Input to be evaluated\nInputN - Input to be evaluated\nInputN - Input to be evaluated\nInputN - Input to be evaluated\nInputN - Input to be evaluated\nInputN - Input to be evaluated\nInputN - Input to be evaluated\nInputN - Input to be evaluated""
  },
  {
    ""Function"": ""MEDIAN(InputA, InputB, InputN, InputN, InputN, InputN, InputN, InputN, InputN, InputN, InputN, InputN)"",
    ""Description"": ""Returns the most frequent occuring or repetitive value from a range of inputs\nInputA - Input to be evaluated\nInputB - Input to be evaluated\nInputN - Input to be evaluated\nInputN - Input to be evaluated\nInputN - Input to be evaluated\nInputN - Input to be evaluated\nInputN - Input to be evaluated\nInputN - Input to be evaluated\nInputN - Input to be evaluated\nInputN - Input to be evaluated\nInputN - Input to be evaluated\nInputN - Input to be evaluated""
  },
  {
    ""Function"": ""MID(InputString, Start, Length)"",
    ""Description"": ""Returns a portion of the input string from an input position, for an input number of characters starting from the left\nInputString - The string input\nStart - The position to begin selecting characters (zero based)\nLength - The number of characters to keep""
  },
  {
    ""Function"": ""MIN(InputA, InputB, InputN, InputN, InputN, InputN, InputN, InputN, InputN, InputN)"",
    ""Description"": ""Returns the minimum value from a range of inputs\nInputA - Input to be evaluated\nInputB - Input to be evaluated\nInputN - Input to be evaluated\nInputN - Input to be evaluated\nInputN - Input to be evaluated\nInputN - Input to be evaluated\nInputN - Input to be evaluated\nInputN - Input to be evaluated\nInputN - Input to be evaluated\nInputN - Input to be evaluated""
  },
  {
    ""Function"": ""MODE(InputA, InputB, InputN, InputN, InputN, InputN, InputN, InputN, InputN, InputN, InputN, InputN, InputN)"",
    ""Description"": ""Returns the most frequent occuring or repetitive value from a range of inputs\nInputA - Input to be evaluated\nInputB - Input to be evaluated\nInputN - Input to be evaluated\nInputN - Input to be evaluated\nInputN - Input to be evaluated\nInputN - Input to be evaluated\nInputN - Input to be evaluated\nInputN - Input to be evaluated\nInputN - Input to be evaluated\nInputN - Input to be evaluated\nInputN - Input to be evaluated\nInputN - Input to be evaluated\nInputN - Input to be evaluated""
  },
  {
    ""Function"": ""MONTHDAYS(YearNumber, MonthNumber)"",
    ""Description"": ""Returns the number of days in the provided month\nYearNumber - The year\nMonthNumber - The month (1-12)""
  },
  {
    ""Function"": ""MONTHWORKDAYS(YearNumber, MonthNumber)"",
    ""Description"": ""Returns the number of working days in the provided month\nYearNumber - The year\nMonthNumber - The month (1-12)""
  },
  {
    ""Function"": ""NPER(rate, pmt, pv, fv, type)"",
    ""Description"": ""Description\nrate -\npmt -\npv -\nfv -\ntype -""
  },
  {
    ""Function"": ""NTHCOUNT(Dimension, Hierarchy, Parent)"",
    ""Description"": ""Returns the number of bottom most descendant elements within a specific parent element within a specified dimension hierarchy\nDimension - The name of the dimension\nHierarchy - The name of the hierarchy\nParent - The name of the parent element""
  },
  {
    ""Function"": ""NUMBER(InputString)"",
    ""Description"": ""Returns a numeric value from the input string\nInputString - The value to be converted to a number""
  },
  {
    ""Function"": ""NUMBERFORMAT(InputNumber, Format)"",
    ""Description"": ""Returns the provided number formatted based on the given format.\nInputNumber - The number to be processed\nFormat - The format to use""
  },
  {
    ""Function"": ""OCCURRENCES(Haystack, Needle)"",
    ""Description"": ""Returns the count of occurances of the needle in the haystack. This function is case sensitive.\nHaystack - The string input (the haystack)\nNeedle - The string to be found (the needle)""
  },
  {
    ""Function"": ""OFFSET(Dimension, Hierarchy, Element, Offset)"",
    ""Description"": ""Returns the name of the element at a specified index (numeric position) relative to the specifeid element in a specified dimension hierarchy\nDimension - The name of the dimension\nHierarchy - The name of the hierarchy\nElement - The name of the element\nOffset - The relative position to return""
  },
  {
    ""Function"": ""OR(ConditionA, ConditionB, ConditionN, ...)"",
    ""Description"": ""If any conditions equate to true (1) then the OR function returns true (1) otherwise it returns false (0)\nConditionA - Condition to be evaluated\nConditionB - Condition to be evaluated\nConditionN - Condition to be evaluated""
  },
  {
    ""Function"": ""PARENT(Dimension, Hierarchy, Child, ParentIndex)"",
    ""Description"": ""Returns the name of the parent element within a specific child element within a specified dimension hierarchy\nDimension - The name of the dimension\nHierarchy - The name of the hierarchy\nChild - The name of the parent element\nParentIndex - The index (number) of the child to return""
  },
  {
    ""Function"": ""PARENTCOUNT(Dimension, Hierarchy, Child)"",
    ""Description"": ""Returns the number of parent elements of a specific child element within a specified dimension hierarchy\nDimension - The name of the dimension\nHierarchy - The name of the hierarchy\nChild - The name of the parent element""
  },
  {
    ""Function"": ""PMT(rate, nper, pv, fv, type)"",
    ""Description"": ""Desccription\nrate -\nnper -\npv -\nfv -\ntype -""
  },
  {
    ""Function"": ""POSITION(Dimension, Hierarchy, Element)"",
    ""Description"": ""Returns the index (numeric position) of an element in a specified dimension hierarchy\nDimension - The name of the dimension\nHierarchy - The name of the hierarchy\nElement - The name of the element""
  },
  {
    ""Function"": ""POW(InputNumber, Exponent)"",
    ""Description"": ""Returns the input number raised to the power of the exponent provided\nInputNumber - The number to be processed\nExponent - The number to be processed""
  },
  {
    ""Function"": ""PPMT(rate, per, nper, pv, fv, type)"",
    ""Description"": ""Desccription\nrate -\nper -\nnper -\npv -\nfv -\ntype -""
  },
  {
    ""Function"": ""PV(rate, nper, pmt)"",
    ""Description"": ""Desccription\nrate -\nnper -\npmt -""
  },
  {
    ""Function"": ""RATE(nper, pmt, pv, fv, type)"",
    ""Description"": ""Desccription\nnper -\npmt -\npv -\nfv -\ntype -""
  },
  {
    ""Function"": ""REPLACE(Haystack, Needle, Replacement)"",
    ""Description"": ""Replaces instances of a string with another string\nHaystack - The string input (the haystack)\nNeedle - The string to be replace (the needle)\nReplacement - The string to be used when replacing occurances""
  },
  {
    ""Function"": ""RIGHT(InputString, Length)"",
    ""Description"": ""Returns a portion of the input string for an input number of characters starting from the right\nInputString - The string input\nLength - The number of characters to keep""
  },
  {
    ""Function"": ""ROUND(NumbertoRound, DecimalPlaces)"",
    ""Description"": ""Rounds the given number to a given number of decimal places\nNumbertoRound - The number to be processed\nDecimalPlaces - The number of decimal places to round to""
  },
  {
    ""Function"": ""SEARCH(Haystack, Needle, StartPosition)"",
    ""Description"": ""Returns a the position of the needle argument in the haystack string argument. Returns -1 if the needle is not found in the haystack. The result is a zero based position.\nHaystack - The string to search\nNeedle - The string to find\nStartPosition - The position to begin the search (zero based)""
  },
  {
    ""Function"": ""SECH(InputNumber)"",
    ""Description"": ""Returns the hyperbolic secant of a value.\nInputNumber - The number to be processed""
  },
  {
    ""Function"": ""SEQUENCE(Dimension, Hierarchy, SequencyShift, RelativeLocation) "",
    ""Description"": ""This funciton is typically used in rolling balance calculations. In example you might have a measures dimension tracking the number of subscribed customers which in any given period has an Opening Balance, New Subscriptions, Churning Subscriptions which added together results in a Closing Balance. You can use the SEQUENCE function on the Opening Balance element to make it equal to the prior periods Closing Balance\nDimension - The dimension to source the sequence from\nHierarchy - The hierarchy in the specified dimension to source the sequence from\nSequencyShift - A relative location from this cube which will be evaluated and used as part of the location reference in the target cube\nRelativeLocation - A relative location from this cube which will be evaluated and used as part of the location reference in the target cube""
  },
  {
    ""Function"": ""SIN(InputNumber)"",
    ""Description"": ""Returns the sine of a number.\nInputNumber - The number to be processed""
  },
  {
    ""Function"": ""SPLIT(Input, Delimeter, Index)"",
    ""Description"": ""Parses a string using a delimeter and returns a component based on an index (zero based).\nInput -\nDelimeter -\nIndex -""
  },
  {
    ""Function"": ""SQRT(InputNumber)"",
    ""Description"": ""Returns the positive square root of a numeric value\nInputNumber - The number to be processed""
  },
  {
    ""Function"": ""STDDEV(InputA, InputB, InputN ...)"",
    ""Description"": ""Returns the average value from a range of inputs\nInputA - Input to be evaluated\nInputB - Input to be evaluated\nInputN - Input to be evaluate""
  },
  {
    ""Function"": ""STRING(InputNumber)"",
    ""Description"": ""Returns a string value from the input number\nInputNumber - The value to be converted to a string""
  },
  {
    ""Function"": ""SUBSTITUTE(Haystack, Needle, Replacement)"",
    ""Description"": ""Replaces instances of a string with another string. Alias for the REPLACE function\nHaystack - The string input (the haystack)\nNeedle - The string to be replace (the needle)\nReplacement - The string to be used when replacing occurances""
  },
  {
    ""Function"": ""SUMSTATICVALUES(CubeName, RelativeLocation)"",
    ""Description"": ""Returns true if the cell being calculated has a non-formula driven, non-zero value.\nCubeName - The cube to source information from\nRelativeLocation - The relative location in the target cube. The relative location needs to specify each of the elements of dimensions which exist in the source cube which do not exist in the destination cube""
  },
  {
    ""Function"": ""TAN(InputNumber)"",
    ""Description"": ""Returns the tangent of a number.\nInputNumber - The number to be processed""
  },
  {
    ""Function"": ""TRIM(InputString)"",
    ""Description"": ""Returns the input string with all preceeding and subsequent whitespace removed\nInputString - The string to be trimmed""
  },
  {
    ""Function"": ""UPPER(InputString)"",
    ""Description"": ""Returns the input string converted to upper case\nInputString - The string to be converted to uppercase""
  },
  {
    ""Function"": ""URLDECODE(Dimension)"",
    ""Description"": ""Returns the input string after decoding URL entities\nDimension - The input to decode""
  },
  {
    ""Function"": ""URLENCODE(Dimension)"",
    ""Description"": ""Returns the input string after encoding URL entities\nDimension - The input to encode""
  },
  {
    ""Function"": ""VARIABLE(VariableName)"",
    ""Description"": ""Returns the value of a Model variable. Alias for the VARIABLE function\nVariableName - The name of the variable""
  }
]";
    }
}
