/*
 * Keeps the location of a calling cell block as a combined book-and-sheet string plus row and
 * column bounds, and compares by value so it can serve as a dictionary key. The constructor
 * derives the workbook and worksheet names from the combined string. ToRange uses those names to
 * find the block's top-left cell in the running Excel application.
 */
using System;
using Excel = Microsoft.Office.Interop.Excel;

namespace DrateTra
{
    public readonly struct CallerAddress
    {
        public readonly string BookAndSheet;
        public readonly string Worksheet;
        public readonly string Workbook;
        public readonly int Row1;
        public readonly int Row2;
        public readonly int Column1;
        public readonly int Column2;

        /// <summary>
        /// The string is split on ']': the first piece minus its leading character is the workbook
        /// and the second piece is the worksheet, so "[Book1.xlsx]Sheet1" gives "Book1.xlsx" and
        /// "Sheet1"; a string with no ']' makes parts[1] throw.
        /// </summary>
        public CallerAddress(string bookAndSheet, int row1, int column1, int row2, int column2)
        {
            BookAndSheet = bookAndSheet;
            string[] parts = bookAndSheet.Split(']');
            Worksheet = parts[1];
            Workbook = parts[0].Substring(1);
            Row1 = row1;
            Row2 = row2;
            Column1 = column1;
            Column2 = column2;
        }

        public override bool Equals(object obj)
        {
            return obj is CallerAddress && Equals((CallerAddress)obj);
        }

        /// <summary>
        /// Workbook and Worksheet are left out because both are derived from BookAndSheet; the
        /// string comparison is ordinal and case-sensitive.
        /// </summary>
        public bool Equals(CallerAddress other) { return (BookAndSheet == other.BookAndSheet && Row1 == other.Row1 && Row2 == other.Row2 && Column1 == other.Column1 && Column2 == other.Column2); }

        /// <summary>
        /// Hashes exactly the five fields Equals compares, so equal addresses hash alike.
        /// </summary>
        public override int GetHashCode() { return (BookAndSheet, Row1, Row2, Column1, Column2).GetHashCode(); }

        public static bool operator ==(CallerAddress lhs, CallerAddress rhs) => lhs.Equals(rhs);

        public static bool operator !=(CallerAddress lhs, CallerAddress rhs) => !(lhs == rhs);


        /// <summary>
        /// Returns only the cell at (Row1, Column1), not the whole block; any exception during the
        /// lookup is swallowed and gives null.
        /// </summary>
        public Excel.Range ToRange()
        {
            try
            {
                var excelApp = AddinModule.CurrentInstance.ExcelApp;
                var workbook = excelApp.Workbooks[this.Workbook];
                if(workbook != null)
                {
                    // The Sheets collection can also hold non-worksheet sheets, so the item is
                    // type-checked before the cast.
                    if(workbook.Sheets[this.Worksheet] is Excel.Worksheet)
                    {
                        var workSheet = (Excel.Worksheet)workbook.Sheets[this.Worksheet];
                        if (workSheet != null)
                        {
                            return (Excel.Range)workSheet.Cells[Row1, Column1];
                        }
                    }
                }
            }
            catch { }
            return null;
        }

    }
}
