/*
 * Checks the formula editor's layout and that cancelling it never hands a formula to the save
 * callback.
 */
using System.Linq;
using System.Windows.Forms;
using DrateTra.Forms;
using Xunit;

namespace DrateTra.Tests
{
    public class FormFormulaEditorTests
    {
        [Fact]
        public void OpenedNonModallyShowsItsButtonsAndCancelCloses()
        {
            string saved = null;
            using (var form = FormFormulaEditor.Open(false, "Sales * 2", formula => saved = formula))
            {
                var panel = form.Controls.OfType<Panel>().Single();
                Assert.All(panel.Controls.OfType<Button>(), button => Assert.True(panel.ClientRectangle.Contains(button.Bounds), button.Text + " at " + button.Bounds));

                ((Button)form.CancelButton).PerformClick();
                // Closing goes through the message loop, so the test pumps messages until the form
                // is hidden before checking that nothing was saved.
                TestHost.PumpUntil(() => !form.Visible);
                Assert.Null(saved);
            }
        }
    }
}
