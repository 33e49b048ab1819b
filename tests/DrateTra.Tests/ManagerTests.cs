/*
 * Checks Manager's static helpers for versions, worksheet names and number formats.
 */
using Xunit;

namespace DrateTra.Tests
{
    public class ManagerTests
    {
        [Fact]
        public void IsNewerVersionComparesPartByPart()
        {
            // Parts compare as numbers, not text, so 10 beats 3 and 10 beats 9. Equal versions are
            // not newer, and a trailing .0 counts as newer than a shorter version.
            Assert.True(Manager.IsNewerVersion("1.2.3.4", "1.2.10.0"));
            Assert.False(Manager.IsNewerVersion("1.10.0.0", "1.9.9.9"));
            Assert.False(Manager.IsNewerVersion("1.2.0.0", "1.2.0.0"));
            Assert.True(Manager.IsNewerVersion("1.2", "1.2.0"));
        }

        [Fact]
        public void WorksheetNamesAreMadeSafeAndUnused()
        {
            Assert.Equal("ab", Manager.MakeWorksheetNameSafe("a:/\\?*[]b"));
            // Forbidden sheet-name characters are dropped, and a 40-character name is cut to 29.
            Assert.Equal(29, Manager.MakeWorksheetNameSafe(new string('x', 40)).Length);

            var book = TestHost.Excel.Workbooks.Add();
            ((Microsoft.Office.Interop.Excel.Worksheet)book.Worksheets[1]).Name = "Plan";
            ((Microsoft.Office.Interop.Excel.Worksheet)book.Worksheets.Add()).Name = "Plan1";
            // Plan and Plan1 are taken, so the first free numbered name is Plan2; a name that is
            // free comes back unchanged.
            Assert.Equal("Plan2", Manager.FindUnusedName(book.Worksheets, "Plan"));
            Assert.Equal("Actual", Manager.FindUnusedName(book.Worksheets, "Actual"));
        }

        [Fact]
        public void NumberFormatsMapToExcelFormatsWithRedNegatives()
        {
            Assert.Equal("#,##0_);[Red]\"(\"#,##0\")\";\"-\"_)", Manager.ConvertNumberFormat("#,##0"));
            Assert.Equal("#,##0.0%_);[Red]\"(\"#,##0.0%\")\";\" - \"_)", Manager.ConvertNumberFormat("0.0%"));
            Assert.Equal(Manager.ConvertNumberFormat("#,##0.00"), Manager.ConvertNumberFormat("unknown"));
        }
    }
}
