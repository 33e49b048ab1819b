/*
 * Checks that the explorer pane's tree is filled from the connected test server.
 */
using System.Windows.Forms;
using Xunit;

namespace DrateTra.Tests
{
    // The older WinForms explorer (adxExcelTaskPaneExplore).
    public class ExplorePaneTests
    {
        [Fact]
        public void TheTreeListsTheHomeDirectorysModelsAndApplications()
        {
            using (TestHost.Connect(out _))
            using (var pane = new adxExcelTaskPaneExplore())
            {
                pane.LoadInstance();

                var tree = (TreeView)pane.Controls["treeView"];
                // Four levels down under the first root sits a workview whose tag leaves the
                // application part empty; under the second root the same workview carries
                // app-budget.
                var workview = tree.Nodes[0].Nodes[0].Nodes[0].Nodes[0];
                Assert.Equal("Profit by Month", workview.Text);
                Assert.Equal("workview:mdl-finance::cube-pl:wv-pl", workview.Tag);
                Assert.Equal("workview:mdl-finance:app-budget:cube-pl:wv-pl", tree.Nodes[1].Nodes[0].Nodes[0].Tag);
            }
        }
    }
}
