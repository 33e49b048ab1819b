/*
 * Drives the variables form against the test server: listing, adding through input boxes, deleting
 * through a row's context menu, and refreshing after the server's data changes behind its back.
 * Dialogs are answered by a polling timer and the context menu is reached with real mouse clicks.
 * Meanwhile PumpUntil keeps the form's message loop running until the expected row shows up or
 * goes away.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DrateTra.Tests
{
    public class FormVariablesTests
    {
        // Types the answers into the InputBoxes the form opens, one answer per box, and presses Okay.
        static Timer Answer(params string[] answers)
        {
            var queue = new Queue<string>(answers);
            // Polls every 50 ms because each input box blocks inside its own modal loop, where the
            // timer's ticks still arrive. Disposing the returned timer at the end of a using block
            // stops it.
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                var box = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.Text == "ELROBEX Variables" && form.Visible);
                if (box == null || queue.Count == 0) return;
                box.Controls.OfType<Panel>().SelectMany(panel => panel.Controls.OfType<TextBox>()).Single().Text = queue.Dequeue();
                ((Button)box.AcceptButton).PerformClick();
            };
            timer.Start();
            return timer;
        }

        // A real mouse click under Xvfb, where the user would click, after a pause in which the form's message loop runs.
        static void Click(Point screen, int button, double afterSeconds = 0) =>
            Process.Start("sh", $"-c \"sleep {afterSeconds}; xdotool mousemove {screen.X} {screen.Y} click {button}\"");

        [Fact]
        public void ListsAddsDeletesAndRefreshesTheModelsVariables()
        {
            using (var server = TestHost.Connect(out _))
            using (var form = new FormVariables())
            {
                var variables = (JArray)server.Data["models"][0]["variables"];
                var list = form.Controls.OfType<ListView>().Single();
                string[] Listed() => list.Items.Cast<ListViewItem>().Select(item => item.Text + "=" + item.SubItems[1].Text).ToArray();
                var buttons = form.Controls.OfType<ToolStrip>().Single().Items;
                form.Show();
                Assert.Equal(new[] { "CurrentYear=2024", "PlanningNotes=<variable to long to display>", "PlanVersion=Budget" }, Listed());

                // Add opens two input boxes, the key first and then the value.
                using (Answer("Horizon", "3"))
                {
                    buttons["toolStripButtonAdd"].PerformClick();
                    TestHost.PumpUntil(() => Listed().Contains("Horizon=3"));
                }
                Assert.Contains(variables, v => (string)v["key"] == "Horizon" && (string)v["value"] == "3");

                var row = list.Items[0].Bounds;
                // Button 3 right-clicks the first row to open its context menu. Then, 1.5 seconds
                // later, button 1 left-clicks 30 pixels lower, where the test expects the item
                // that deletes the variable. Neither call waits, so PumpUntil runs the menu
                // meanwhile.
                Click(list.PointToScreen(new Point(row.X + 10, row.Y + row.Height / 2)), 3);
                Click(list.PointToScreen(new Point(row.X + 25, row.Y + row.Height / 2 + 30)), 1, 1.5);
                TestHost.PumpUntil(() => !Listed().Any(v => v.StartsWith("CurrentYear")));
                Assert.DoesNotContain(variables, v => (string)v["key"] == "CurrentYear");

                // Writing into the server's JSON stands for a change made elsewhere; only Refresh
                // brings it into the list.
                variables.Add(new JObject { { "key", "Added" }, { "value", "elsewhere" } });
                buttons["toolStripRefresh"].PerformClick();
                TestHost.PumpUntil(() => Listed().Contains("Added=elsewhere"));

                // With no models left the combo holds only a dash; selecting it empties the list but keeps its columns.
                ((JArray)server.Data["models"]).Clear();
                buttons["toolStripRefresh"].PerformClick();
                var combo = (ToolStripComboBox)buttons["comboModels"];
                TestHost.PumpUntil(() => combo.Items.Count == 1 && combo.Items[0] is string);
                combo.SelectedIndex = 0;
                Assert.Empty(list.Items);
                Assert.Equal(2, list.Columns.Count);
            }
        }
    }
}
