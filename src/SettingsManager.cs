/*
 * Keeps workview settings on a very hidden worksheet, one row per workview, found by the UUID in
 * column 1. Columns 1 to 6 hold text fields and column 7 the save time in ticks. From column 8 on,
 * the Definition and then the MetaData are each stored as JSON, compressed, base64-encoded and
 * split into chunk cells behind a cell holding the chunk count. Both the writer and the reader
 * return the column of the last chunk, so the next block starts right after it.
 */
using System;
using System.Linq;
using System.Text;
using Excel = Microsoft.Office.Interop.Excel;
using Elrobex.API.Responses;
using Microsoft.Office.Interop.Excel;
using DrateTra.Workviews;
using Elrobex.API.Utility;
using AddinExpress.XL;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DrateTra
{
    /// <summary>
    /// Snapshot of one saved row as read back by EntryGet.
    /// </summary>
    public class WorkviewSettings
    {
        public string UniqueID { get; set; }
        public string BuildNumber { get; set; }
        public string ModelID { get; set; }
        public string ActivityID { get; set; }
        public string ActivityName { get; set; }
        public string WorkviewID { get; set; }
        public ElrobexTaskResponse Metadata { get; set; }
        public Elrobex.API.Responses.Workview.Definition Definition { get; set; }
        public DateTime Time { get; set; }
    }

    public class SettingsManager
    {
        /// <summary>
        /// The hidden add-in sheet, found or created by the constructor and used by every read and
        /// write.
        /// </summary>
        private Excel.Worksheet _sheet; //Excel Worksheet
        /// <summary>
        /// Number of base64 characters per chunk cell, which stays below the 32,767 characters an
        /// Excel cell can hold.
        /// </summary>
        private const int CHUNK_SIZE = 32766;
        public const string WORKSHEET_NAME = "ELROBEX Add-in Workviews";

        /// <summary>
        /// Uses the worksheet named WORKSHEET_NAME, skipping sheets that are not worksheets, or
        /// adds one with a header row. The sheet is set to very hidden on every construction, so it
        /// cannot be unhidden from Excel's own sheet menu.
        /// </summary>
        public SettingsManager(Workbook workbook)
        {

            //Check if ELROBEX Workview worksheet exists
            foreach (var sheet in workbook.Sheets)
            {
                if (sheet is Excel.Worksheet)
                {
                    //Worksheet exists, check if its the add in sheet
                    Excel.Worksheet ws = (Excel.Worksheet)sheet;

                    //Check if its the add-in worksheet
                    if (ws.Name == WORKSHEET_NAME)
                        _sheet = ws;
                }
            }


            if (_sheet == null)
            {
                //Workview does not exist, create worksheet
                _sheet = (Excel.Worksheet)workbook.Worksheets.Add();
                _sheet.Name = WORKSHEET_NAME;

                //Add Header
                WriteString(1, 1, "Workview UUID");
                WriteString(1, 2, "Build Number");
                WriteString(1, 3, "Model ID");
                WriteString(1, 4, "Application ID");
                WriteString(1, 5, "Application Name");
                WriteString(1, 6, "Workview ID");
                WriteString(1, 7, "Temp Data");
            }

            //Hide sheet
            _sheet.Visible = XlSheetVisibility.xlSheetVeryHidden;
        }

        /// <summary>
        /// Check if a UUID is loaded
        /// </summary>
        private bool EntryExists(string uniqueID, out int row)
        {
            // Row 1 is the header, so the scan starts at row 2 and runs to the used range's row
            // count. Rows cleared by RemoveEntry have an empty column 1 and are skipped.
            var lastrow = _sheet.UsedRange.Rows.Count;
            for (int i = 2; i <= lastrow; i++)
            {
                //Check if the cell is empty
                var c = (Microsoft.Office.Interop.Excel.Range)_sheet.Cells[i, 1];

                // Cells written by WriteString come back as strings without the leading
                // apostrophe, so they compare directly with the UUID text.
                var cellValue = (string)c.Value;

                if (string.IsNullOrEmpty(cellValue))
                    continue;

                if (cellValue == uniqueID)
                {
                    row = i;
                    return true;
                }
            }

            //No Entry found, return row 0
            row = 0;
            return false;
        }

        /// <summary>
        /// Overwrites the row that holds the same UUID, or appends a new row past the used range.
        /// Example: a sheet with the header and three entries has 4 used rows, so a new entry goes
        /// to row 5.
        /// </summary>
        public void SaveWorkview(Workview workview)
        {
            int row = 0;
            if (EntryExists(workview.UniqueID.ToString(), out row))
                SaveEntry(workview, row);
            else
                SaveEntry(workview, (_sheet.UsedRange.Rows.Count + 1));
        }
        
        /// <summary>
        /// The build number comes from Manager at save time, and the time is UtcNow in ticks. The
        /// Definition block starts at column 8, and the MetaData block starts one column after the
        /// last Definition chunk, so the reader finds the MetaData only through the Definition
        /// block's count.
        /// </summary>
        public void SaveEntry(Workview workview, int row)
        {
            WriteString(row, 1, workview.UniqueID.ToString());
            WriteString(row, 2, Manager.BuildNumber());
            WriteString(row, 3, workview.ModelID);
            WriteString(row, 4, workview.ActivityID);
            WriteString(row, 5, workview.ActivityName);
            WriteString(row, 6, workview.WorkviewID);
            WriteLong(row, 7, DateTime.UtcNow.Ticks);

            var i = WriteCompressedString(JsonConvert.SerializeObject(workview.Definition), row, 8);
            i = WriteCompressedString(JsonConvert.SerializeObject(workview.MetaData), row, i + 1);

        }

        /// <summary>
        /// Clears the row rather than deleting it, so later rows keep their numbers. It then drops
        /// the workview with the same UUID from Workview.Workviews.
        /// </summary>
        public void RemoveEntry(string uniqueID)
        {
            int row = 0;
            if (EntryExists(uniqueID, out row))
            {
                //Workview exists

                //Remove Entry
                var cell = (Microsoft.Office.Interop.Excel.Range)_sheet.Cells[row, 1];
                cell.EntireRow.Clear();

                //Remove Workview from Manager
                var uuid = Guid.Parse(uniqueID);
                Workview workview = null;
                Workview.Workviews.TryRemove(uuid, out workview); //We don't care if it truly exists
            }
        }

        /// <summary>
        /// Returns null when no row has the UUID. The MetaData block is read from one column past
        /// the end column that the Definition read returns. Time gets its ticks back but not its
        /// kind, so the UTC save time comes back with an unspecified kind.
        /// </summary>
        public WorkviewSettings EntryGet(string uniqueID)
        {
            if (EntryExists(uniqueID, out int row))
            {
                //Workview exists
                var def = ReadCompressedString(row, 8);
                var metadata = ReadCompressedString(row, def.Item2 + 1);

                return new WorkviewSettings()
                {
                    Definition = JsonConvert.DeserializeObject<Elrobex.API.Responses.Workview.Definition>(def.Item1),
                    Metadata = JsonConvert.DeserializeObject<ElrobexTaskResponse>(metadata.Item1),
                    UniqueID = ReadString(row, 1),
                    BuildNumber = ReadString(row, 2),
                    ModelID = ReadString(row, 3),
                    ActivityID = ReadString(row, 4),
                    ActivityName = ReadString(row, 5),
                    WorkviewID = ReadString(row, 6),
                    Time = new DateTime(ReadLong(row, 7))
                };
            }
            else
                return null;
        }

        /// <summary>
        /// Excel returns numeric cell values as double, so this cast only succeeds on cells that
        /// hold a number.
        /// </summary>
        public double ReadDouble(int row, int column)
        {
            return (double)((Microsoft.Office.Interop.Excel.Range)_sheet.Cells[row, column]).Value;
        }

        /// <summary>
        /// Convert.ToInt64 parses the text written by WriteLong, which Excel returns without its
        /// apostrophe.
        /// </summary>
        public long ReadLong(int row, int column)
        {
            return Convert.ToInt64(((Microsoft.Office.Interop.Excel.Range)_sheet.Cells[row, column]).Value);
        }

        public string ReadString(int row, int column)
        {
            return Convert.ToString(((Microsoft.Office.Interop.Excel.Range)_sheet.Cells[row, column]).Value);
        }
        /// <summary>
        /// Stored as text through WriteString, so tick values keep all their digits instead of
        /// becoming a rounded Excel number.
        /// </summary>
        public void WriteLong(int row, int column, long value)
        {
            WriteString(row, column, value.ToString());
        }

        /// <summary>
        /// The leading apostrophe makes Excel keep the value as literal text, so IDs that look like
        /// numbers or dates are not converted. Value reads the text back without the apostrophe.
        /// </summary>
        private void WriteString(int row, int column, string data)
        {
            var c = (Microsoft.Office.Interop.Excel.Range)_sheet.Cells[row, column];
            c.Value = "'" + data;
            c.WrapText = false;
        }

        /// <summary>
        /// Reads the count cell, joins that many following cells, then base64-decodes, decompresses
        /// and UTF-8-decodes the result. It returns the text and column + count, the column of the
        /// last chunk. Example: count 3 at column 8 reads columns 9 to 11 and returns 11.
        /// </summary>
        private (string, int) ReadCompressedString(int row, int column)
        {
            var r = (Microsoft.Office.Interop.Excel.Range)_sheet.Cells[row, column];
            // The count is stored as a number, which Excel returns as double, hence the cast to
            // double before int.
            int chunks = (int)(double)r.Value;

            //Check that we have valid range
            if (chunks == 0) throw new Exception("Invalid column range");

            string retval = string.Empty;
            for (int i = 0; i < chunks; i++)
            {
                r = (Microsoft.Office.Interop.Excel.Range)_sheet.Cells[row, i + column + 1];
                retval += (string)r.Value;
            }

            // An empty join, as written for empty data, is returned as an empty string without
            // decoding.
            if (!string.IsNullOrEmpty(retval))
            {
                retval = Encoding.UTF8.GetString(Utilities.Decompress(Convert.FromBase64String(retval)));
            }

            return (retval, column + chunks); //End Column
        }

        /// <summary>
        /// Write compressed string to excel
        /// </summary>
        private int WriteCompressedString(string data, int row, int column)
        {
            // Empty data gets count 1 and one empty chunk, the same layout the reader expects, and
            // the method returns column + 1.
            if (string.IsNullOrEmpty(data))
            {
                var r2 = (Microsoft.Office.Interop.Excel.Range)_sheet.Cells[row, column];
                r2.Value = 1;
                r2.WrapText = false;

                r2 = (Microsoft.Office.Interop.Excel.Range)_sheet.Cells[row, (column + 1)];
                r2.Value = "";
                r2.WrapText = false;

                return column + 1;
            }
            else
            {
                data = Convert.ToBase64String(Utilities.Compress(Encoding.UTF8.GetBytes(data)));

                // Example: 70,000 base64 characters give ceil(70000 / 32766) = 3 chunks of 32,766,
                // 32,766 and 4,468 characters, in column+1 to column+3.
                int chunks = (int)Math.Ceiling((double)data.Length / (double)CHUNK_SIZE);
                if (chunks <= 0) chunks = 1;

                Microsoft.Office.Interop.Excel.Range r = (Microsoft.Office.Interop.Excel.Range)_sheet.Cells[row, column];
                r.Value = chunks;
                r.WrapText = false;

                for (int i = 0; i < chunks; i++)
                {
                    int c = i * CHUNK_SIZE;
                    string chunk = string.Empty;
                    // The last chunk takes whatever remains. When the length is an exact multiple
                    // of CHUNK_SIZE, the final full chunk also goes through this branch.
                    if (c + CHUNK_SIZE >= data.Length)
                    {
                        //Last chunk
                        chunk = data.Substring(c);
                    }
                    else
                    {
                        //Normal Chunk
                        chunk = data.Substring(c, CHUNK_SIZE);
                    }

                    r = (Microsoft.Office.Interop.Excel.Range)_sheet.Cells[row, column + 1 + i];
                    r.Value = chunk;
                    r.WrapText = false;
                }

                // Returns the column of the last chunk, and callers start the next block one
                // column after it.
                return column + chunks;
            }
        }
    }
}
